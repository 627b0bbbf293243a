namespace WELVOLIA.Common
{
  /// <summary> Account point status </summary>
  public enum ACCOUNT_POINTS_STATUS
  {
    /// <summary>
    /// Zero is the default, so an unset status allows redeeming.
    /// </summary>
    REDEEM_ALLOWED = 0, // 0. Application allows that points can be exchanged.
    REDEEM_NOT_ALLOWED = 1, // 1  Application does not allow that points can be exchanged.
    // The names CardData and the gifts use: a null status reads as INI, any other as END.
    INI = REDEEM_ALLOWED,
    END = REDEEM_NOT_ALLOWED,
    OK = REDEEM_ALLOWED,
    ALLOWED = REDEEM_ALLOWED,
  };


}
