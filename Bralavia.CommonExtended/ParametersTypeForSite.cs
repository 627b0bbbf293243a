namespace Bralavia.CommonExtended
{
  /// <summary>
  /// How a site handles downloaded parameters; -1 means unassigned.
  /// </summary>
  public enum ParametersTypeForSite
  {
    NotAssigned = -1,
    NotDownload = 0,
    Download_Update = 1,
    Download_UpdatePriorityMultisite = 2,
    Download_UpdatePrioritySite = 3,
    // The names the tier levels, card price levels and bonus spin use: a local parameter is not
    // downloaded, a multisite or site one is downloaded with that side's priority, ALL is downloaded.
    Local = NotDownload,
    Multisite = Download_UpdatePriorityMultisite,
    Site = Download_UpdatePrioritySite,
    ALL = Download_Update,
    // Mail settings are the center's (multisite priority); the BI mode is downloaded either way.
    Center = Download_UpdatePriorityMultisite,
    Both = Download_Update,
  }
}
