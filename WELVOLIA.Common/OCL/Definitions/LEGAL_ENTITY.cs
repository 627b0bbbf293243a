/*
 * Single-letter codes for physical or legal persons; PHYSICAL shares its letter with
 * GENDER.FEMALE.
 */
namespace WELVOLIA.Common.OCL.Definitions
{
  public static class LEGAL_ENTITY
  {
    public const string PHYSICAL = "F";
    public const string LEGAL = "J";
  }
}
