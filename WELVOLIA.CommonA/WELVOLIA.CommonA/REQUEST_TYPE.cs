namespace WELVOLIA.CommonA
{
  // REQUEST_TYPE: what a game gateway request does with the account's reserved credit (AC_RE_RESERVED)
  public enum REQUEST_TYPE
  {
    RequestReserveCredit = 0,
    RequestReleaseCredit = 1
  } // REQUEST_TYPE
}
