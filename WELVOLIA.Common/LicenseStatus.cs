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
    VALID_EXPIRES_SOON = 5,

    // The names License.CheckLicense reports with: each gate passed raises the status.
    NotValid = INVALID,
    NotAuthorized = NOT_AUTHORIZED,
    Authorized = 6,
    Valid = VALID,
    ExpiresSoon = VALID_EXPIRES_SOON,
    // A database timeout: the status is not known.
    Error = 7,
  }
}
