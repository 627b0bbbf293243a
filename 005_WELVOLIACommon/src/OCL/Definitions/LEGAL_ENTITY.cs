/*
 * Single-letter codes distinguishing physical entities from legal entities.
 */
namespace WELVOLIA.Common.OCL.Definitions
{
  public static class LEGAL_ENTITY
  {
    public const string PHYSICAL = "F";
    public const string LEGAL = "J";
  }
}
