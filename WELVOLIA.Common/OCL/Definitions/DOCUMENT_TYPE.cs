/*
 * Document type code, kept as a zero-padded three-character string for passports.
 */
namespace WELVOLIA.Common.OCL.Definitions
{
  public static class DOCUMENT_TYPE
  {
    public const string PASSPORT = "001";
  }
}
