/*
 * Client type codes as strings; only the normal type is defined.
 */
namespace WELVOLIA.Common.OCL.Definitions
{
  public static class CLIENT_TYPE
  {
    public const string NORMAL = "1";
  }
}
