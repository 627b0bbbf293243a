namespace WELVOLIA.Common
{
  // SoftwareValidationStatus: state of a terminal's software validation request (SOFTWARE_VALIDATIONS.SVAL_STATUS)
  public enum SoftwareValidationStatus
  {
    Pending = 0,
    CanceledTimeout = 1
  } // SoftwareValidationStatus
}
