/*
 * Single-letter gender codes; the F of FEMALE also equals LEGAL_ENTITY.PHYSICAL, so the two must
 * not be mixed.
 */
namespace WELVOLIA.Common.OCL.Definitions
{
  public static class GENDER
  {
    public const string MALE = "M";
    public const string FEMALE = "F";
  }
}
