namespace WELVOLIA.Common
{
  public enum LicenseStatus
  {
    /// <summary>
    /// Zero is the default, so an unset status reads as not checked.
    /// </summary>
    NOT_CHECKED = 0,
    INVALID = 1,
    VALID = 2,
    NOT_AUTHORIZED = 3,
    EXPIRED = 4,
    VALID_EXPIRES_SOON = 5
  }
}
