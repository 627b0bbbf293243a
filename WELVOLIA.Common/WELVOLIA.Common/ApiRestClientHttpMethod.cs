namespace WELVOLIA.Common
{
  // The HTTP method of an ApiRestClient request (its name is the method sent).
  public enum ApiRestClientHttpMethod
  {
    POST = 0,
    PUT = 1,
  }
}
