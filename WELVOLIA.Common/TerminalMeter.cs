/*
 * Holds one meter reading of a terminal, as filled from the database by ReadTerminalMeters, with
 * catalog description, optional group name and accounting denomination.
 */
using System;

namespace WELVOLIA.Common
{
  public class TerminalMeter
  {
    #region Properties

    public Int32 TerminalId { get; set; }
    public DateTime LastReported { get; set; }
    public DateTime? LastModified { get; set; }
    public Int32 MeterCode { get; set; }
    public String GroupName { get; set; }
    public String CatalogDescription { get; set; }
    public Int64 MeterValue { get; set; }
    public Int64 MeterMaxValue { get; set; }
    public Decimal MeterSasAccountDenom { get; set; }


    #endregion
  }
}
