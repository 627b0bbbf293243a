namespace WELVOLIA.Common
{
  /// <summary> Account scaned owner </summary>
  public enum ACCOUNT_SCANNED_OWNER
  {
    /// <summary>
    /// NONE is zero, the default for an unassigned field.
    /// </summary>
    NONE         = 0,
    HOLDER       = 1,
    BENEFICIARY  = 2, 
    // the name CardData.cs uses
    Holder       = HOLDER
  }
}
