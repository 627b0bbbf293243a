/*
 * Groups the shapes that voucher code shares as public types nested in a static class: split
 * company texts, a cash redeem breakdown, a card replacement, cage denominations, cancellable
 * operations and safe-keeping fill parameters. The static class itself cannot be instantiated, and
 * callers reach its types through it, as in CommonDefinitions.TypeSplits. The types hold data only
 * and nest in one another: TypeSplits carries three TypeSplitElement, TypeCardReplacement carries
 * a TypeSplits, and TypeCashRedeem carries a list of CancellableOperation.
 */
using System.Collections.Generic;
using System.Data;
using WELVOLIA.Common;
using WELVOLIA.CommonA;

namespace Bralavia.Vouchers.Application.Structs
{
  // Shared voucher definitions: the split, redeem and card replacement shapes and the cage keys.
  public static class CommonDefinitions
  {
    public class TypeSplits
    {
      /// <summary>
      /// CompanyA, CompanyB and SplitConcept are separate references and stay null until assigned,
      /// so a reader checks each one before reading its texts.
      /// </summary>
      public TypeSplitElement CompanyA { get; set; }
      public TypeSplitElement CompanyB { get; set; }
      public bool EnabledB { get; set; }
      public bool HidePromo { get; set; }
      public bool PrizeCoupon { get; set; }
      public string PrizeCouponText { get; set; }
      public bool PromoAndCoupon { get; set; }
      public TypeSplitElement SplitConcept { get; set; }
      public string TextPromo { get; set; }
      public string TextPromoAndCoupon { get; set; }
    } // TypeSplits

    public class TypeSplitElement
    {
      public string CashInVoucherTitle { get; set; }
      public string CashOutVoucherTitle { get; set; }
      public string Footer { get; set; }
      public string FooterCancel { get; set; }
      public string FooterCashIn { get; set; }
      public string FooterDev { get; set; }
      public string Header { get; set; }
      public bool HideCurrencySymbol { get; set; }
      public bool HideTotal { get; set; }
      public string Name { get; set; }
      public string TaxName { get; set; }
      public decimal TaxPct { get; set; }
      public bool TotalInLetters { get; set; }
    } // TypeSplitElement

    public class TypeCashRedeem
    {
      /// <summary>
      /// CancellableOperations stays null until a list is assigned. A null list and an empty list
      /// are different states for any reader that enumerates it.
      /// </summary>
      public List<CancellableOperation> CancellableOperations { get; set; }
      public decimal Cancellation { get; set; }
      public decimal CardDeposit { get; set; }
      /// <summary>
      /// DecimalRounding and TaxReturn each sit beside an Enabled flag, but nothing in this class
      /// links them, so the amount reads back whatever the flag holds.
      /// </summary>
      public decimal DecimalRounding { get; set; }
      public bool DecimalRoundingEnabled { get; set; }
      public decimal Devolution { get; set; }
      public Currency DevolutionCustody { get; set; }
      public bool IsDeposit { get; set; }
      public WELVOLIA.Common.MultiPromos.PromoBalance LostBalance { get; set; }
      public decimal Prize { get; set; }
      public decimal ServiceCharge { get; set; }
      public decimal ServiceChargeOnPrize { get; set; }
      public decimal ServiceChargeOnRefund { get; set; }
      /// <summary>
      /// Tax1 to Tax3 each come as an amount, a name and a percentage. The three triples are
      /// independent fields, not a collection, so a fourth tax would need new properties.
      /// </summary>
      public decimal Tax1 { get; set; }
      public string Tax1Name { get; set; }
      public decimal Tax1Pct { get; set; }
      public decimal Tax2 { get; set; }
      public string Tax2Name { get; set; }
      public decimal Tax2Pct { get; set; }
      public decimal Tax3 { get; set; }
      public string Tax3Name { get; set; }
      public decimal Tax3Pct { get; set; }
      public decimal TaxReturn { get; set; }
      public bool TaxReturnEnabled { get; set; }
      public decimal TotalCashIn { get; set; }
    } // TypeCashRedeem

    public class TypeCardReplacement
    {
      public string[] AccountInfo { get; set; }
      public Currency CardReplacementPrice { get; set; }
      public CurrencyExchangeResult ExchangeResult { get; set; }
      public string NewTrackData { get; set; }
      public string OldTrackData { get; set; }
      public TypeSplits Splits { get; set; }
      public Currency TotalBaseTaxSplit2 { get; set; }
      public Currency TotalTaxSplit2 { get; set; }
    } // TypeCardReplacement

    public class CageDenominationKey
    {
      /// <summary>
      /// CageDenominationKey overrides neither Equals nor GetHashCode. Used as a dictionary key,
      /// two instances with the same ISOCode and Type are therefore different keys. Type is object,
      /// so a value-type value stored in it is boxed.
      /// </summary>
      public string ISOCode { get; set; }
      public object Type { get; set; }
    } // CageDenominationKey

    public class CageDenominationsItem
    {
      public bool AllowedFillOut { get; set; }
      public bool HasTicketsTito { get; set; }
      public DataTable ItemAmounts { get; set; }
      public decimal TotalAmount { get; set; }
      public decimal TotalTaxes { get; set; }
      public decimal TotalTips { get; set; }
      public int TotalUnits { get; set; }
    } // CageDenominationsItem

    public class CancellableOperation
    {
      public WELVOLIA.Common.MultiPromos.AccountBalance Balance { get; set; }
      public decimal CashInTaxAmount { get; set; }
      public decimal CommissionToBAmount { get; set; }
      public bool IsTerminalDraw { get; set; }
      public decimal OperationAmount { get; set; }
      public long OperationId { get; set; }
    } // CancellableOperation

    public class VoucherSafeKeepingFillInFillOutInputParams
    {
      public decimal AmountFillInOut { get; set; }
      /// <summary>
      /// CageSession, GuiUser and TypeFillInOutOperation are object, so a reader casts them back,
      /// and a cast to the wrong type throws InvalidCastException.
      /// </summary>
      public object CageSession { get; set; }
      public decimal CurrentBalance { get; set; }
      public object GuiUser { get; set; }
      public long HolderId { get; set; }
      public string HolderName { get; set; }
      public object TypeFillInOutOperation { get; set; }
    } // VoucherSafeKeepingFillInFillOutInputParams

    public enum ReportCageTypeEnum
    {
      /// <summary>
      /// Casting an int outside these members to the enum gives an unnamed value without an
      /// exception, so a switch on it needs a default case.
      /// </summary>
      GAMING_TABLES_CAGE = 0,
      EGM_CAGE = 1
    } // ReportCageTypeEnum

    public enum AccountIdentificationTypes
    {
      RFC = 0,
      CURP = 1
    } // AccountIdentificationTypes
  } // CommonDefinitions
}
