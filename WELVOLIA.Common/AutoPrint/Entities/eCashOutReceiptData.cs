/*
 * Holds the values of one cash-out receipt as settable properties with no logic of their own, so
 * whatever fills it decides every value. Date and Time are strings, not DateTime values, so their
 * format is chosen by the code that sets them.
 */
using System;

namespace WELVOLIA.Common.AutoPrint.Entities
{
  public class eCashOutReceiptData
  {
    public System.Int64 SessionId { get; set; }
    public Int32 Type { get; set; }
    public String Header { get; set; }
    public String Title { get; set; }
    public String CompanyName { get; set; }
    public String SiteName { get; set; }
    public String CashOutReceipt { get; set; }
    public String Date { get; set; }
    public String Time { get; set; }
    public Int64 ReceiptNumber { get; set; }
    public Int64 TransactionNumber { get; set; }
    public String Provider { get; set; }
    public String EGM { get; set; }
    /// <summary>
    /// The receipt amount is the only money field and uses the Currency type rather than a plain
    /// number.
    /// </summary>
    public Currency ReceiptValue { get; set; }
    public String PlayerName { get; set; }
    public String WorkStation { get; set; }
    public String Footer { get; set; }
    public Int32 TerminalID { get; set; }
    public String TerminalName { get; set; }
    public Int64 AccountId { get; set; }
  }
}
