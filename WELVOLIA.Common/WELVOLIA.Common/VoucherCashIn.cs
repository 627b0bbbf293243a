using System;
using System.Data.SqlClient;
using Bralavia.Constants.Legacy;
using Bralavia.Enums;
using WELVOLIA.Common.Junkets;
using WELVOLIA.Common.MultiPromos;
using Bralavia.Vouchers.Application.Common.Enums.VoucherBusinessLogic;

namespace WELVOLIA.Common
{
  // Cash in (card recharge) voucher of one company of the split: the amount put on the card, the card
  // price, the taxes of the split, and the balances before and after; VoucherBuilder.CashIn builds one
  // per company and movement.
  public class VoucherCashIn : WELVOLIA.CommonA.Voucher
  {
    // Amounts of the recharge that the cash in vouchers print.
    public class InputDetails
    {
      public PromoBalance InitialBalance;
      public PromoBalance FinalBalance;
      public Currency CashIn1;
      public Currency CashIn2;
      public Currency CashInSIG;
      public Currency CashInTaxSplit1;
      public Currency CashInTaxSplit2;
      public Currency CashInTaxCustody;
      public Currency CashInTaxBillIn;
      public Currency TotalBaseTaxSplit2;
      public Currency TotalTaxSplit2;
      public Currency CardPrice;
      public Currency CardAmount;
      public Currency CardCommission;
      public Currency ExchangeCommission;
      public Boolean IsIntegratedChipsSale;
      public Boolean IsIntegratedChipsSaleWinner;
      public Boolean IsChipsPurchaseWithCashOut;
      public Boolean IsPayingWithCreditCard;
      public Boolean WasForeingCurrency;
      public CurrencyExchangeType PaymentType;
      public String CardNumber;
      public String CardHolder;

      public InputDetails()
      {
        InitialBalance = PromoBalance.Zero;
        FinalBalance = PromoBalance.Zero;
        CardNumber = String.Empty;
        CardHolder = String.Empty;
      }
    } // InputDetails

    public VoucherCashIn(String[] VoucherAccountInfo,
                         Int64 AccountId,
                         TYPE_SPLITS SplitInformation,
                         InputDetails Details,
                         CASHIER_MOVEMENT MovementType,
                         OperationCode OperationCode,
                         PrintMode Mode,
                         SqlTransaction SQLTransaction,
                         JunketsBusinessLogic JunketInfo,
                         Int64 OperationId,
                         Boolean ShowPromotionalCouponLine = false)
      : base(OperationId, Mode, OperationCode, SQLTransaction)
    {
      TYPE_SPLIT_ELEMENT _company;
      Boolean _is_company_b;

      _is_company_b = IsCompanyBMovement(MovementType);
      _company = _is_company_b ? SplitInformation.company_b : SplitInformation.company_a;

      LoadVoucher("VoucherCashIn");

      LoadHeader(_company.header);
      LoadFooter(_company.footer, _company.footer_cashin);
      LoadVoucherGeneralData(true, false);

      LoadVoucherResources(VoucherAccountInfo, _company, Details, _is_company_b, MovementType, JunketInfo, ShowPromotionalCouponLine);
    } // VoucherCashIn

    // Company B vouchers: the B part of a recharge, the recharge given all to B, the B split of a card
    // replacement and the service charge of a chips sale.
    public static Boolean IsCompanyBMovement(CASHIER_MOVEMENT MovementType)
    {
      switch (MovementType)
      {
        case CASHIER_MOVEMENT.CASH_IN_COMPANY_B:
        case CASHIER_MOVEMENT.CASH_IN_ALL_COMPANY_B:
        case CASHIER_MOVEMENT.CASH_IN_SPLIT_B:
        case CASHIER_MOVEMENT.CHIP_SALE_SERVICE_CHARGE:
          return true;

        default:
          return false;
      }
    } // IsCompanyBMovement

    private void LoadVoucherResources(String[] VoucherAccountInfo,
                                      TYPE_SPLIT_ELEMENT Company,
                                      InputDetails Details,
                                      Boolean IsCompanyB,
                                      CASHIER_MOVEMENT MovementType,
                                      JunketsBusinessLogic JunketInfo,
                                      Boolean ShowPromotionalCouponLine)
    {
      String _title;
      Currency _cash_in;
      Currency _card_price;
      Currency _tax;
      Currency _total;

      AddMultipleLineString("VOUCHER_ACCOUNT_INFO", VoucherAccountInfo);

      _title = String.IsNullOrEmpty(Company.cash_in_voucher_title) ? Resource.String("STR_VOUCHER_CASH_IN_TITLE") : Company.cash_in_voucher_title;
      AddString("VOUCHER_CASH_IN_TITLE", _title);
      AddString("VOUCHER_COMPANY_NAME", Company.name);

      // Company A prints the amount put on the card; company B its part of the recharge (or the
      // service charge of a chips sale).
      _cash_in = IsCompanyB ? Details.CashIn2 : Details.CashIn1;
      _tax = IsCompanyB ? Details.CashInTaxSplit2 : Details.CashInTaxSplit1;

      AddString("STR_VOUCHER_CASH_IN_AMOUNT", Resource.String("STR_VOUCHER_CASH_IN_AMOUNT") + ":");
      AddCurrency("VOUCHER_CASH_IN_AMOUNT", _cash_in);

      // The card price goes on company A's voucher, or on company B's card voucher (CASH_IN_ALL_COMPANY_B)
      // when the card is paid to B.
      _card_price = IsCompanyB && MovementType != CASHIER_MOVEMENT.CASH_IN_ALL_COMPANY_B ? 0 : Details.CardPrice;
      AddString("STR_VOUCHER_CARD_ADD_CARD_DEPOSIT", _card_price == 0 ? "" : Misc.GetCardPlayerConceptName() + ":");
      AddStringIf("VOUCHER_CARD_PRICE", _card_price.ToString(), _card_price != 0);

      AddString("STR_VOUCHER_CASH_IN_TAX", _tax == 0 ? "" : (String.IsNullOrEmpty(Company.tax_name) ? Resource.String("STR_VOUCHER_CASH_IN_TAX") : Company.tax_name) + ":");
      AddStringIf("VOUCHER_CASH_IN_TAX", _tax.ToString(), _tax != 0);

      _total = _cash_in + _card_price;
      AddString("STR_VOUCHER_TOTAL_AMOUNT", Company.hide_total ? "" : Resource.String("STR_VOUCHER_TOTAL_AMOUNT") + ":");
      if (Company.hide_total)
      {
        AddString("VOUCHER_TOTAL_AMOUNT", "");
      }
      else
      {
        AddCurrency("VOUCHER_TOTAL_AMOUNT", _total, Company.total_in_letters);
      }

      // Balances of the account, on company A's voucher.
      AddString("STR_VOUCHER_BALANCE_INITIAL", IsCompanyB ? "" : Resource.String("STR_VOUCHER_BALANCE_INITIAL") + ":");
      AddStringIf("VOUCHER_BALANCE_INITIAL", ((Currency)Details.InitialBalance.Balance.TotalRedeemable).ToString(), !IsCompanyB);
      AddString("STR_VOUCHER_BALANCE_FINAL", IsCompanyB ? "" : Resource.String("STR_VOUCHER_BALANCE_FINAL") + ":");
      AddStringIf("VOUCHER_BALANCE_FINAL", ((Currency)Details.FinalBalance.Balance.TotalRedeemable).ToString(), !IsCompanyB);

      // Bank card payment: last digits and holder.
      AddStringIf("VOUCHER_CARD_NUMBER", Details.CardNumber, Details.IsPayingWithCreditCard);
      AddStringIf("VOUCHER_CARD_HOLDER", Details.CardHolder, Details.IsPayingWithCreditCard);

      AddStringIf("VOUCHER_JUNKET_TEXT", JunketInfo == null ? "" : JunketInfo.TextVoucher, JunketInfo != null && JunketInfo.PrintVoucher);
      AddStringIf("VOUCHER_PROMOTIONAL_COUPON", Resource.String("STR_VOUCHER_PROMOTIONAL_COUPON"), ShowPromotionalCouponLine);
    } // LoadVoucherResources
  } // VoucherCashIn
}
