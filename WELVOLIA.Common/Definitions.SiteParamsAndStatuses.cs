namespace WELVOLIA.Common
{

  /// <summary>
  /// -1 marks a parameter type not set yet, apart from 0, which means no download.
  /// </summary>
  public enum ParamatersTypeForSite
  { 
    NotAssigned = -1,
    NotDownload = 0,
    Download_Update = 1,
    Download_UpdatePriorityMultisite = 2,
    Download_UpdatePrioritySite = 3
  }

  /// <summary>
  /// Staus TPV. Table TPV_RECHARGES
  /// </summary>
  public enum TPVRechargesStatus
  {
    // Operation realized
    Realized = 0,
    // Operation canceled
    Canceled = 1,
    // Name TPVRechargesCancel uses (Spanish for cancelled)
    Anulado = Canceled
  }

  /// <summary>
  /// Terminals status.
  /// </summary>
  public enum TerminalStatus
  {
    ACTIVE = 0,
    OUT_OF_SERVICE = 1,
    RETIRED = 2,
    /// <summary>
    /// Special state used only in initial configuration
    /// </summary>
    NOT_INSTALED = 3
  }
}
