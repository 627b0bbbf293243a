// PlayerTracking_Mode: the player tracking mode of a site (general param MultiSite / PlayerTracking.Mode); the
// numbers are those of the PlayerTracking_Mode (Enums.cs), which CommonMultiSite.GetPlayerTrackingMode names
// under Bralavia.Constants.Legacy.CommonMultiSite.
namespace Bralavia.Constants.Legacy.CommonMultiSite
{
  public enum PlayerTracking_Mode
  {
    Multisite = 0,
    Site = 1,
    ByGroups = 2
  } // PlayerTracking_Mode
}
