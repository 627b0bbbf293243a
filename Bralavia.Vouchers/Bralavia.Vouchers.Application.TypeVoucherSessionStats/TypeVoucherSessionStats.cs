/*
 * Holds the totals of one cashier session as flat properties that voucher code fills and then
 * reads, with no logic of its own. Most figures are decimal amounts, and some are paired with an
 * int count. Per-currency figures are SortedDictionary maps keyed by CurrencyIsoType, and two
 * TYPE_LIABILITIES sets and a ClosingStocks value hang off it. Every property starts at its type
 * default: 0, false, or null for the maps, strings and nested objects.
 */
namespace Bralavia.Vouchers.Application.TypeVoucherSessionStats
{
  // Cashier session totals as the voucher code reads them (TypeVoucherSessionStats).
  public class TypeVoucherSessionStats
  {
    /// <summary>
    /// The A and B stems run in parallel: ATotalIn and ATotalDev sit beside BTotalIn and BTotalDev,
    /// while BTotalCashOut and BTotalDevOnlyA exist only on the B side. Each is set on its own, and
    /// no property here is computed from another.
    /// </summary>
    public decimal ATotalDev { get; set; }
    public decimal ATotalIn { get; set; }
    public decimal AddAmountToCollectFromCashier { get; set; }
    public decimal AddWithdrawmoneyAmountToCashier { get; set; }
    public decimal BTotalCashOut { get; set; }
    public decimal BTotalDev { get; set; }
    public decimal BTotalDevOnlyA { get; set; }
    public decimal BTotalIn { get; set; }
    /// <summary>
    /// The OnlyA and OnlyB figures come in pairs of separate values: bank card, bank transfer,
    /// check, currency exchange, C2go recharge, points as cash-in and final balance. FinalBalance
    /// is stored apart from FinalBalanceOnlyA and FinalBalanceOnlyB, and nothing here keeps it
    /// equal to their sum.
    /// </summary>
    public decimal BankCardAmountOnlyA { get; set; }
    public decimal BankCardAmountOnlyB { get; set; }
    public decimal BankTransferAmountOnlyA { get; set; }
    public decimal BankTransferAmountOnlyB { get; set; }
    public decimal C2goAmountCardReplacement { get; set; }
    public decimal C2goNetAmountRechargeOnlyA { get; set; }
    public decimal C2goNetAmountRechargeOnlyB { get; set; }
    public decimal C2goNetAmountWithdrawalExternal { get; set; }
    public decimal C2goNetAmountWithdrawalInternal { get; set; }
    public decimal C2goTotalCommissions { get; set; }
    public decimal CancelPromoNr { get; set; }
    public decimal CancelPromoRe { get; set; }
    public decimal CardEncode { get; set; }
    public decimal CardEncodeCreditCard { get; set; }
    public decimal CardPrint { get; set; }
    public decimal CardsUsage { get; set; }
    public decimal CardsUsageB { get; set; }
    /// <summary>
    /// Each CashAdvance kind (bank transfer, check, credit card, debit card, generic card) has an
    /// amount and a commission figure. The CompanyB-prefixed properties further down hold
    /// commission figures under the same stems as separate values.
    /// </summary>
    public decimal CashAdvanceBankTransfer { get; set; }
    public decimal CashAdvanceBankTransferComissions { get; set; }
    public decimal CashAdvanceCheck { get; set; }
    public decimal CashAdvanceCheckComissions { get; set; }
    public decimal CashAdvanceCreditCard { get; set; }
    public decimal CashAdvanceCreditCardComissions { get; set; }
    public decimal CashAdvanceDebitCard { get; set; }
    public decimal CashAdvanceDebitCardComissions { get; set; }
    public decimal CashAdvanceGenericCard { get; set; }
    public decimal CashAdvanceGenericCardComissions { get; set; }
    public decimal CashInCurrencyExchange { get; set; }
    public decimal CashInTaxSplit1 { get; set; }
    public decimal CashInTaxSplit2 { get; set; }
    public decimal CashOutHandpay { get; set; }
    public decimal CheckAmountOnlyA { get; set; }
    public decimal CheckAmountOnlyB { get; set; }
    /// <summary>
    /// ChipsPurchase, ChipsSale and the other SortedDictionary maps stay null until one is
    /// assigned. Once set, a map enumerates in the order of CurrencyIsoType's default comparer. Add
    /// with a key already present throws ArgumentException, while the indexer setter overwrites.
    /// The indexer getter throws KeyNotFoundException for a missing currency, so TryGetValue is the
    /// way to read an optional entry.
    /// </summary>
    public System.Collections.Generic.SortedDictionary<WELVOLIA.Common.CurrencyIsoType, decimal> ChipsPurchase { get; set; }
    public System.Collections.Generic.SortedDictionary<WELVOLIA.Common.CurrencyIsoType, decimal> ChipsSale { get; set; }
    public decimal ChipsSaleRegisterTotal { get; set; }
    public Bralavia.Vouchers.Application.ClosingStocks ClosingStock { get; set; }
    public decimal CollectAmountToCage { get; set; }
    public decimal CollectAmountToCashier { get; set; }
    /// <summary>
    /// Collected and CollectedDiff are separate maps, and a currency key present in one need not be
    /// present in the other. A reader pairing them therefore looks up each key in both.
    /// </summary>
    public System.Collections.Generic.SortedDictionary<WELVOLIA.Common.CurrencyIsoType, decimal> Collected { get; set; }
    public System.Collections.Generic.SortedDictionary<WELVOLIA.Common.CurrencyIsoType, decimal> CollectedDiff { get; set; }
    public decimal CommissionsBankCard { get; set; }
    public decimal CommissionsCheck { get; set; }
    public decimal CommissionsCurrencyExchange { get; set; }
    public decimal CompanyBCashAdvanceBankTransferComissions { get; set; }
    public decimal CompanyBCashAdvanceCheckComissions { get; set; }
    public decimal CompanyBCashAdvanceCreditCardComissions { get; set; }
    public decimal CompanyBCashAdvanceDebitCardComissions { get; set; }
    public decimal CompanyBCashAdvanceGenericCardComissions { get; set; }
    public decimal CompanyBCommissionsBankCard { get; set; }
    public decimal CompanyBCommissionsCheck { get; set; }
    public decimal CompanyBCommissionsCreditCard { get; set; }
    public decimal CompanyBCommissionsCurrencyExchange { get; set; }
    public decimal CompanyBCommissionsDebitCard { get; set; }
    /// <summary>
    /// The concepts and entrances figures come twice: as a single decimal total, such as
    /// ConceptsInput, and as a per-currency map, such as ConceptsCurrencyInput. The class does not
    /// derive either one from the other.
    /// </summary>
    public System.Collections.Generic.SortedDictionary<WELVOLIA.Common.CurrencyIsoType, decimal> ConceptsCurrencyInput { get; set; }
    public System.Collections.Generic.SortedDictionary<WELVOLIA.Common.CurrencyIsoType, decimal> ConceptsCurrencyOutput { get; set; }
    public decimal ConceptsInput { get; set; }
    public decimal ConceptsOutput { get; set; }
    public System.Collections.Generic.SortedDictionary<WELVOLIA.Common.CurrencyIsoType, decimal> CurrenciesBalance { get; set; }
    public System.Collections.Generic.SortedDictionary<WELVOLIA.Common.CurrencyIsoType, decimal> CurrencyCashIn { get; set; }
    public System.Collections.Generic.SortedDictionary<WELVOLIA.Common.CurrencyIsoType, decimal> CurrencyCashInCardDeposit { get; set; }
    /// <summary>
    /// CurrencyCashInCardDepositSplit1 and CurrencyCashInCardDepositSplit2 are plain decimals
    /// beside the CurrencyCashInCardDeposit map, with no currency key of their own.
    /// </summary>
    public decimal CurrencyCashInCardDepositSplit1 { get; set; }
    public decimal CurrencyCashInCardDepositSplit2 { get; set; }
    public System.Collections.Generic.SortedDictionary<WELVOLIA.Common.CurrencyIsoType, decimal> CurrencyCashInCommissions { get; set; }
    public System.Collections.Generic.SortedDictionary<WELVOLIA.Common.CurrencyIsoType, decimal> CurrencyCashInExchange { get; set; }
    public decimal CurrencyExchangeAmountOnlyA { get; set; }
    public decimal CurrencyExchangeAmountOnlyB { get; set; }
    public System.Collections.Generic.SortedDictionary<WELVOLIA.Common.CurrencyIsoType, decimal> CurrencyExchangeCashIn { get; set; }
    public System.Collections.Generic.SortedDictionary<WELVOLIA.Common.CurrencyIsoType, decimal> CurrencyExchangeCashOut { get; set; }
    public System.Collections.Generic.SortedDictionary<WELVOLIA.Common.CurrencyIsoType, decimal> CurrencyGameProfit { get; set; }
    public decimal CurrentCardWithdrawalTotal { get; set; }
    public decimal DecimalRounding { get; set; }
    public decimal Deposits { get; set; }
    public System.Collections.Generic.SortedDictionary<WELVOLIA.Common.CurrencyIsoType, decimal> EntrancesCurrencyInput { get; set; }
    public decimal EntrancesInput { get; set; }
    public decimal ExternalKioskTotal { get; set; }
    public System.Collections.Generic.SortedDictionary<WELVOLIA.Common.CurrencyIsoType, decimal> FillInBalance { get; set; }
    public System.Collections.Generic.SortedDictionary<WELVOLIA.Common.CurrencyIsoType, decimal> FillOutBalance { get; set; }
    public decimal FinalBalance { get; set; }
    public decimal FinalBalanceOnlyA { get; set; }
    public decimal FinalBalanceOnlyB { get; set; }
    public decimal GtTournamentsEnrollIn { get; set; }
    public decimal GtTournamentsPaymentPrizes { get; set; }
    public decimal GtTournamentsRebuyIn { get; set; }
    /// <summary>
    /// The handpay figures are independent decimals. HandpayTicketPaymentGrossAmountCancelation is
    /// stored apart from HandpayTicketPaymentGrossAmount and is not subtracted from it here.
    /// </summary>
    public decimal HandpayCanceled { get; set; }
    public decimal HandpayManualTicketPayment { get; set; }
    public decimal HandpayPayment { get; set; }
    public decimal HandpayTicketPayment { get; set; }
    public decimal HandpayTicketPaymentGrossAmount { get; set; }
    public decimal HandpayTicketPaymentGrossAmountCancelation { get; set; }
    public decimal InitialAmount { get; set; }
    public decimal KioskRefill { get; set; }
    public decimal KioskWithdrawal { get; set; }
    /// <summary>
    /// LiabilitiesFrom and LiabilitiesTo are two TYPE_LIABILITIES instances, each null until
    /// assigned. Any difference between them has to be computed by the reader, field by field.
    /// </summary>
    public TYPE_LIABILITIES LiabilitiesFrom { get; set; }
    public TYPE_LIABILITIES LiabilitiesTo { get; set; }
    /// <summary>
    /// The bool flags here are MCashierSessionHasPinpadOperations, ShowShortOver and SplitEnabledB,
    /// and each reads false until set.
    /// </summary>
    public bool MCashierSessionHasPinpadOperations { get; set; }
    public decimal MbDepositAmount { get; set; }
    public decimal MbPending { get; set; }
    public decimal MbTotalBalanceLost { get; set; }
    public decimal NationalGameProfit { get; set; }
    public decimal NotRedeemableExpired { get; set; }
    public decimal OperationalDeposits { get; set; }
    public System.Collections.Generic.SortedDictionary<WELVOLIA.Common.CurrencyIsoType, decimal> OverCurrency { get; set; }
    public decimal ParticipationInDraw { get; set; }
    public decimal PaymentOrders { get; set; }
    public decimal PointsAsCashin { get; set; }
    public decimal PointsAsCashinOnlyA { get; set; }
    public decimal PointsAsCashinOnlyB { get; set; }
    /// <summary>
    /// The prize figures are PrizeGross and PrizeGrossOther; four other PrizePayment values with
    /// PrizePayment_Total beside them; and PrizeTaxes with three numbered taxes, each carrying a
    /// string name. PrizePayment_Total is stored, not computed, so it matches the other values only
    /// if the code filling it sets it that way.
    /// </summary>
    public decimal PrizeGross { get; set; }
    public decimal PrizeGrossOther { get; set; }
    public decimal PrizePayment { get; set; }
    public decimal PrizePayment_Chips_Purchase { get; set; }
    public decimal PrizePayment_Handpays { get; set; }
    public decimal PrizePayment_Total { get; set; }
    public decimal PrizePayment_Withdrawal_Card { get; set; }
    public decimal PrizeTaxes { get; set; }
    public decimal PrizeTaxes1 { get; set; }
    public string PrizeTaxes1Name { get; set; }
    public decimal PrizeTaxes2 { get; set; }
    public string PrizeTaxes2Name { get; set; }
    public decimal PrizeTaxes3 { get; set; }
    public string PrizeTaxes3Name { get; set; }
    public decimal PromoNr { get; set; }
    public decimal PromoNrToRe { get; set; }
    public decimal PromoRe { get; set; }
    public decimal PsaAdjustment { get; set; }
    public decimal RedeemableDevExpired { get; set; }
    public decimal RedeemablePrizeExpired { get; set; }
    public decimal RefillAmountToCage { get; set; }
    public decimal RefillAmountToCashier { get; set; }
    public decimal RefundCardsUsage { get; set; }
    public decimal ResultCashier { get; set; }
    public decimal ServiceCharge { get; set; }
    public decimal ServiceChargeA { get; set; }
    public decimal ServiceChargeB { get; set; }
    public decimal SessionTransfersInput { get; set; }
    public decimal SessionTransfersOutput { get; set; }
    public decimal SettlementNewtin { get; set; }
    public decimal SettlementVenueNewtin { get; set; }
    /// <summary>
    /// ShortCurrency pairs with OverCurrency above. Both are maps that may hold different currency
    /// keys, and both stand apart from the single TotalCashOver decimal.
    /// </summary>
    public System.Collections.Generic.SortedDictionary<WELVOLIA.Common.CurrencyIsoType, decimal> ShortCurrency { get; set; }
    public bool ShowShortOver { get; set; }
    /// <summary>
    /// The split names are strings that stay null until set, so code reading SplitBName or
    /// SplitBCompanyName when nothing assigned them gets null.
    /// </summary>
    public string SplitACompanyName { get; set; }
    public string SplitAName { get; set; }
    public string SplitBCompanyName { get; set; }
    public string SplitBName { get; set; }
    public decimal SplitConceptA { get; set; }
    public bool SplitEnabledB { get; set; }
    public decimal TaxBillIn { get; set; }
    public decimal TaxCustody { get; set; }
    public decimal TaxCustodyReturn { get; set; }
    public decimal TaxReturningOnPrizeCoupon { get; set; }
    /// <summary>
    /// Most Tickets figures pair a decimal amount with an int count of the same stem, such as
    /// TicketsCreatedAmount with TicketsCreatedCount. A count past int.MaxValue (2147483647) wraps
    /// in an unchecked context. The three TicketsExpired amounts carry no count.
    /// </summary>
    public decimal TicketsCancelledAmount { get; set; }
    public int TicketsCancelledCount { get; set; }
    public decimal TicketsCancelledRedeemableHandpay { get; set; }
    public int TicketsCancelledRedeemableHandpayCount { get; set; }
    public decimal TicketsCancelledRedeemableJackpot { get; set; }
    public int TicketsCancelledRedeemableJackpotCount { get; set; }
    public decimal TicketsCashierExpiredRedeemed { get; set; }
    public int TicketsCashierExpiredRedeemedCount { get; set; }
    public decimal TicketsCashierPaidCashable { get; set; }
    public int TicketsCashierPaidCashableCount { get; set; }
    public decimal TicketsCashierPaidPromoRedeemable { get; set; }
    public int TicketsCashierPaidPromoRedeemableCount { get; set; }
    public decimal TicketsCashierPrintedCashable { get; set; }
    public int TicketsCashierPrintedCashableCount { get; set; }
    public decimal TicketsCashierPrintedPromoNoRedeemable { get; set; }
    public int TicketsCashierPrintedPromoNoRedeemableCount { get; set; }
    public decimal TicketsCashierPrintedPromoRedeemable { get; set; }
    public int TicketsCashierPrintedPromoRedeemableCount { get; set; }
    public decimal TicketsCreatedAmount { get; set; }
    public int TicketsCreatedCount { get; set; }
    public decimal TicketsExpiredPromoNoRedeemable { get; set; }
    public decimal TicketsExpiredPromoRedeemable { get; set; }
    public decimal TicketsExpiredRedeemable { get; set; }
    public decimal TicketsMachinePlayedCashable { get; set; }
    public int TicketsMachinePlayedCashableCount { get; set; }
    public decimal TicketsMachinePlayedPromoNoRedeemable { get; set; }
    public int TicketsMachinePlayedPromoNoRedeemableCount { get; set; }
    public decimal TicketsMachinePlayedPromoRedeemable { get; set; }
    public int TicketsMachinePlayedPromoRedeemableCount { get; set; }
    public decimal TicketsMachinePrintedCashable { get; set; }
    public int TicketsMachinePrintedCashableCount { get; set; }
    public decimal TicketsMachinePrintedPromoNoRedeemable { get; set; }
    public int TicketsMachinePrintedPromoNoRedeemableCount { get; set; }
    public decimal TicketsSwapChips { get; set; }
    public int TicketsSwapChipsCount { get; set; }
    /// <summary>
    /// The Total figures, such as TotalCashIn and TotalCashOut, are stored values like the rest.
    /// This class does not sum any of them from the detail properties.
    /// </summary>
    public decimal TotalBankCard { get; set; }
    public decimal TotalBankCreditCard { get; set; }
    public decimal TotalBankDebitCard { get; set; }
    public decimal TotalBuffetAmount { get; set; }
    public decimal TotalCashIn { get; set; }
    public decimal TotalCashOut { get; set; }
    public decimal TotalCashOver { get; set; }
    public decimal TotalCheck { get; set; }
    public decimal TotalCommissionBankCard { get; set; }
    public decimal TotalCommissionCheck { get; set; }
    public decimal TotalCommissionCurrencyExchange { get; set; }
    public decimal TotalCreditLineMarker { get; set; }
    public decimal TotalCreditLinePayback { get; set; }
    public decimal TotalCurrencyExchange { get; set; }
    public decimal TotalInB { get; set; }
    /// <summary>
    /// TotalTax1 to TotalTax3 follow the same numbering as PrizeTaxes1 to PrizeTaxes3, but carry no
    /// name strings of their own.
    /// </summary>
    public decimal TotalTax1 { get; set; }
    public decimal TotalTax2 { get; set; }
    public decimal TotalTax3 { get; set; }
    public decimal TotalTransfer { get; set; }
    /// <summary>
    /// The Unr and Ure figures form a grid. For each of the two stems and each of K1 and K2 there
    /// is a Gross amount and three taxes, sixteen decimals in all, each set independently.
    /// </summary>
    public decimal UnrK1Gross { get; set; }
    public decimal UnrK1Tax1 { get; set; }
    public decimal UnrK1Tax2 { get; set; }
    public decimal UnrK1Tax3 { get; set; }
    public decimal UnrK2Gross { get; set; }
    public decimal UnrK2Tax1 { get; set; }
    public decimal UnrK2Tax2 { get; set; }
    public decimal UnrK2Tax3 { get; set; }
    public decimal UreK1Gross { get; set; }
    public decimal UreK1Tax1 { get; set; }
    public decimal UreK1Tax2 { get; set; }
    public decimal UreK1Tax3 { get; set; }
    public decimal UreK2Gross { get; set; }
    public decimal UreK2Tax1 { get; set; }
    public decimal UreK2Tax2 { get; set; }
    public decimal UreK2Tax3 { get; set; }
    /// <summary>
    /// VouchersDelivered and VouchersNoDelivered are decimal, so they accept fractional values.
    /// VouchersDeliveredAmount is a separate figure beside them.
    /// </summary>
    public decimal VouchersDelivered { get; set; }
    public decimal VouchersDeliveredAmount { get; set; }
    public decimal VouchersNoDelivered { get; set; }
    public decimal Withdraws { get; set; }
  } // TypeVoucherSessionStats
}
