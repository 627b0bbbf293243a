namespace WELVOLIA.Common.OCL.Definitions
{
  /// <summary>
  /// Single-letter gender codes, kept as string constants.
  /// </summary>
  public static class GENDER
  {
    public const string MALE = "M";
    public const string FEMALE = "F";
  }
}
