/*
 * The client type code is kept as text; NORMAL is the string 1, not an integer.
 */
namespace WELVOLIA.Common.OCL.Definitions
{
  public static class CLIENT_TYPE
  {
    public const string NORMAL = "1";
  }
}
