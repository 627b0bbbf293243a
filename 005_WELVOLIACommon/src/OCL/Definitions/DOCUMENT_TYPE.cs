namespace WELVOLIA.Common.OCL.Definitions
{
  /// <summary>
  /// Document type codes as three-character strings, so their leading zeros are preserved.
  /// </summary>
  public static class DOCUMENT_TYPE
  {
    public const string PASSPORT = "001";
  }
}
