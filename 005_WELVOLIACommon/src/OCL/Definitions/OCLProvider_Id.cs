/*
 * Provider identifiers; UNKNOWN is zero and the default.
 */
namespace WELVOLIA.Common.OCL.Definitions
{
  public enum OCLProvider_Id
  {
    UNKNOWN = 0,

    C2GO = 1,
  }
}
