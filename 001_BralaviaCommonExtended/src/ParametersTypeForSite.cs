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
  }
}
