/*
 * Declares an empty Flag class whose nested enums name flag kinds and related item types.
 */
namespace WELVOLIA.Common
{
  public class Flag
  {
    public Flag() { }

    #region Nested Classes

    public enum FlagTypes
    {
      Manual = 0,
      Automatic = 1
    }

    public enum RelatedTypes
    {
      NONE = 0,
      FLYER = 1
    }

    #endregion Nested Classes
  }
}
