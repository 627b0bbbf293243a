/*
 * Builds the body of a cash-desk withdrawal voucher from a delivered count, a requested count and
 * an amount. The constructor loads the named template first and then fills its placeholders. Each
 * label is its localized resource text with a colon appended; the counts are written as plain
 * integer text and the amount goes through the currency formatter.
 */
using System;

namespace WELVOLIA.Common
{
  
  public class VoucherCashDeskWithdrawCardBody : Voucher
  {
    #region Constructor

    public VoucherCashDeskWithdrawCardBody(int CountDelivered, int Count, decimal Amount)
      : base()
    {
      LoadVoucher("VoucherCashDeskWithdrawCardBody");
      LoadVoucherResources(CountDelivered, Count, Amount);
    }

    #endregion Constructor


    #region Private Methods

      /// <summary>
      /// Each title is stored under the same key as the resource it was read from, so template
      /// placeholders and resource keys share names.
      /// </summary>
      private void LoadVoucherResources(int CountDelivered, int Count, decimal Amount)
      {
        String _str_value;
        CurrencyExchange _currency_changeble;
        _currency_changeble = new CurrencyExchange();

        _str_value = CurrencyExchange.GetNationalCurrency();

        _str_value = Resource.String("STR_VOUCHER_CASH_DESK_WITHDRAWAL_COUNT_TITLE") + ":";
        AddString("STR_VOUCHER_CASH_DESK_WITHDRAWAL_COUNT_TITLE", _str_value);
        AddString("STR_VOUCHER_CASH_DESK_WITHDRAWAL_COUNT", Count.ToString());

        _str_value = Resource.String("STR_VOUCHER_CASH_DESK_WITHDRAWAL_AMOUNT_TITLE") + ":";
        AddString("STR_VOUCHER_CASH_DESK_WITHDRAWAL_AMOUNT_TITLE", _str_value);
        // AddCurrency is used instead of AddString so the amount gets the voucher's currency
        // formatting rather than decimal.ToString().
        AddCurrency("STR_VOUCHER_CASH_DESK_WITHDRAWAL_AMOUNT", Amount);

        _str_value = Resource.String("STR_VOUCHER_CASH_DESK_WITHDRAWAL_GIVEN_TITLE") + ":";
        AddString("STR_VOUCHER_CASH_DESK_WITHDRAWAL_GIVEN_TITLE", _str_value);
        // The GIVEN slot receives CountDelivered, while the COUNT slot above receives Count.
        AddString("STR_VOUCHER_CASH_DESK_WITHDRAWAL_GIVEN", CountDelivered.ToString());

        _str_value = Resource.String("STR_VOUCHER_CASH_DESK_WITHDRAWAL_FOOTER_SIGNATURE") + ":";
        AddString("STR_VOUCHER_CASH_DESK_WITHDRAWAL_FOOTER_SIGNATURE", _str_value);

        _str_value = Resource.String("STR_VOUCHER_CASH_DESK_WITHDRAWAL_FOOTER_ANFIT") + ":";
        AddString("STR_VOUCHER_CASH_DESK_WITHDRAWAL_FOOTER_ANFIT", _str_value);

        _str_value = Resource.String("STR_VOUCHER_CASH_DESK_WITHDRAWAL_FOOTER_CASHIER") + ":";
        AddString("STR_VOUCHER_CASH_DESK_WITHDRAWAL_FOOTER_CASHIER", _str_value);
      }


    #endregion Private Methods



  } // class 
  
} // namespace WELVOLIA.Common
