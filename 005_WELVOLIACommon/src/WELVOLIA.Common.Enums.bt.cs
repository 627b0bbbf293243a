/*
 * Holds one fixed account holder name as a compile-time string constant.
 */
namespace WELVOLIA.Common
{
    public static class ELP01_DownloadSpaceAccount
    {
          public const string HOLDER_NAME = "SPACE - NUEVA ALTA";
    }
}
