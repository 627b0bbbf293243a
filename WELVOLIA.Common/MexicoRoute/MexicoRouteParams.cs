/*
 * Holds the settings as plain get/set properties with no logic of their own: one switch for the
 * whole feature, three named prize withholding taxes each with a percentage and a threshold, the
 * service charge settings, and the cash-in tax settings.
 */
using System;

namespace WELVOLIA.Common.MexicoRoute
{
  public class MexicoRouteParams
  {
    #region Properties

    public Boolean MexicoRouteEnabled { get; set; }

    #region withholding

    public String TaxOnPrize1Name { get; set; }
    /// <summary>
    /// Percentages and thresholds are whole numbers, and this class neither checks their range nor
    /// applies them.
    /// </summary>
    public Int32 TaxOnPrize1Pct { get; set; }
    public Int32 TaxOnPrize1Threshold { get; set; }

    public String TaxOnPrize2Name { get; set; }
    public Int32 TaxOnPrize2Pct { get; set; }
    public Int32 TaxOnPrize2Threshold { get; set; }

    public String TaxOnPrize3Name { get; set; }
    public Int32 TaxOnPrize3Pct { get; set; }
    public Int32 TaxOnPrize3Threshold { get; set; }

    #endregion

    #region Service charge

    public String ServiceChargeName { get; set; }
    public Boolean ServiceChargeEnabled { get; set; }
    /// <summary>
    /// This mode is a plain integer, while the cash-in tax mode below is typed as the
    /// CashInTaxSplitMode enum.
    /// </summary>
    public Int32 ServiceChargeMode { get; set; }
    public Int32 ServiceChargeOnLoserRefundPct { get; set; }
    public Int32 ServiceChargeOnWinnerRefundPct { get; set; }
    public Int32 ServiceChargeOnWinnerPrizePct { get; set; }

    #endregion

    #region Cash-In tax

    public Boolean CashInTaxEnabled { get; set; }
    public String CashInTaxName { get; set; }
    public CashInTaxSplitMode CashInTaxMode { get; set; }
    public Int32 CashInTaxPct { get; set; }

    #endregion
    #endregion
  }
}
