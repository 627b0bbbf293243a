/*
 * Holds one handpay as HandpaysBusinessLogic.ReadHandpay fills it from a HANDPAYS row and its
 * account's holder name. Each NULL column is turned into a default rather than left null, except
 * AccountId.
 */
using System;
using Bralavia.Constants.Legacy;

namespace Bralavia.Handpays.Application.BusinessLayer.Handpays.Dtos
{
  // HandpayDto: one row of HANDPAYS as the handpay business layer gives it (HandPayCommon maps it)
  public class HandpayDto
  {
    public Int64 Id { get; set; }
    public Int32 TerminalId { get; set; }
    public String TeName { get; set; }
    public String TeProviderId { get; set; }
    public Decimal Amount { get; set; }
    public Decimal OriginalAmount { get; set; }
    public Int32 Type { get; set; }
    public DateTime Datetime { get; set; }
    public String SiteJackpotName { get; set; }
    public Int32 SiteJackpotAwardedOnTerminalId { get; set; }
    public Int32 Level { get; set; }
    public Int64 ProgressiveId { get; set; }
    public Int32 Status { get; set; }
    public Int32 PreviousStatus { get; set; }
    public Decimal TaxBaseAmount { get; set; }
    public Decimal TaxAmount { get; set; }
    public Decimal TaxPct { get; set; }
    public ENUM_TAX_TYPE TaxType { get; set; }
    /// <summary>
    /// In currency units: the machine's partial pay in cents divided by 100, and 0 when the long
    /// poll data has none.
    /// </summary>
    public Decimal PartialPay { get; set; }
    /// <summary>
    /// Holds Amount when HP_AMT0 is NULL.
    /// </summary>
    public Decimal Amt0 { get; set; }
    public String Cur0 { get; set; }
    public Decimal Amt1 { get; set; }
    public String Cur1 { get; set; }
    public Int64? AccountId { get; set; }
    public String AccountName { get; set; }
  } // HandpayDto
}
