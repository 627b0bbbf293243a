// FeatureFunPlays: whether the fun plays feature is on, the general parameter Features / FunPlays.Enabled
// that MultiPromos also reads ("1" = on).
using System;

namespace WELVOLIA.Common
{
  public static class FeatureFunPlays
  {
    public static Boolean IsFeatureFunPlaysEnabled()
    {
      return GeneralParam.GetBoolean("Features", "FunPlays.Enabled", false);
    } // IsFeatureFunPlaysEnabled

  } // FeatureFunPlays
}
