// FeatureFunPlays: whether the fun plays feature is on, the general parameter Features / FunPlays.Enabled
// that MultiPromos also reads ("1" = on), and whether fun plays are switched on for operation.
using System;

namespace WELVOLIA.Common
{
  public static class FeatureFunPlays
  {
    public static Boolean IsFeatureFunPlaysEnabled()
    {
      return GeneralParam.GetBoolean("Features", "FunPlays.Enabled", false);
    } // IsFeatureFunPlaysEnabled

    // The operating switch beside the feature flag (as FeatureChips has both): the general parameter FunPlays / Enabled.
    public static Boolean IsFunPlaysEnabled()
    {
      return GeneralParam.GetBoolean("FunPlays", "Enabled", false);
    } // IsFunPlaysEnabled

  } // FeatureFunPlays
}
