namespace WELVOLIA.CommonA
{
  // REQUEST_TYPE_RESPONSE: the answer to a game gateway request on the reserved credit
  public enum REQUEST_TYPE_RESPONSE
  {
    OK = 0,
    ERROR = 1
  } // REQUEST_TYPE_RESPONSE
}
