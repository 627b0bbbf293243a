/*
 * Carries one operation's card, cash-in, tax and exchange figures from the voucher code that sets
 * them to the code that reads them. It has no logic, so every property reads its type default (0,
 * false or null) until assigned.
 */
using Bralavia.Enums;
using WELVOLIA.Common;

namespace Bralavia.Vouchers.Application.Common.VoucherBusinessLogic
{
  // Voucher model: input details, as the voucher code fills and reads it.
  public class InputDetails
  {
    public decimal CardAmount { get; set; }
    public decimal CardCommission { get; set; }
    public string CardHolder { get; set; }
    public string CardNumber { get; set; }
    /// <summary>
    /// CardPrice, CashIn1, CashIn2 and both CashInTaxSplit values are int, while the amounts beside
    /// them are decimal. An explicit cast from decimal truncates toward zero, so 12.75m stored here
    /// reads back as 12.
    /// </summary>
    public int CardPrice { get; set; }
    public int CashIn1 { get; set; }
    public int CashIn2 { get; set; }
    public decimal CashInSIG { get; set; }
    public decimal CashInTaxBillIn { get; set; }
    public decimal CashInTaxCustody { get; set; }
    public int CashInTaxSplit1 { get; set; }
    public int CashInTaxSplit2 { get; set; }
    public Currency ExchangeCommission { get; set; }
    public decimal FinalBalance { get; set; }
    public decimal InitialBalance { get; set; }
    public bool IsChipsPurchaseWithCashOut { get; set; }
    public bool IsIntegratedChipsSale { get; set; }
    public bool IsIntegratedChipsSaleWinner { get; set; }
    public bool IsPayingWithCreditCard { get; set; }
    public CurrencyExchangeType PaymentType { get; set; }
    public Currency TotalBaseTaxSplit2 { get; set; }
    public Currency TotalTaxSplit2 { get; set; }
    public bool WasForeingCurrency { get; set; }
  } // InputDetails
}
