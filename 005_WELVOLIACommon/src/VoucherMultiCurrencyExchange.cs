/*
 * Builds the voucher for a currency exchange from a filled CurrencyExchangeVoucher. The
 * constructor loads the "VoucherCardAddCurrencyExchange" template and general data, then fills the
 * exchange values. The title depends on the direction of the cashier movement. Amounts received
 * are formatted with InIsoCode, and amounts delivered, the equivalent and the commission with
 * OutIsoCode.
 */
using System;
using System.Data.SqlClient;
using Bralavia.Logger;
using Bralavia.Enums;

namespace WELVOLIA.Common
{
  /// <summary>
  /// Derives from the Voucher in WELVOLIA.CommonA, whose constructor takes only the print mode and
  /// transaction, with no cashier voucher type.
  /// </summary>
  public class VoucherMultiCurrencyExchange : WELVOLIA.CommonA.Voucher
  {
    #region Constructors

    public VoucherMultiCurrencyExchange(CurrencyExchangeVoucher CurrencyExchange, PrintMode Mode, SqlTransaction SQLTransaction)
      : base(Mode, SQLTransaction)
    {
      this.LoadVoucher("VoucherCardAddCurrencyExchange");

      // Load General Data
      this.LoadVoucherGeneralData(true); /* LoadMultiCurrencyResources must be loaded after LoadVoucherGeneralData() */

      this.LoadMultiCurrencyResources(CurrencyExchange);
    }

    #endregion

    #region Private Functions

    private void LoadMultiCurrencyResources(CurrencyExchangeVoucher CurrencyExchangeVoucher)
    {
      string _str;
      string _set_description_id;
      string _tokens_amount;

      _set_description_id = "STR_VOUCHER_TITLE";
      // Only the two exchange movements get a title. Any other movement leaves the title empty and
      // logs a warning, and the voucher is still built.
      switch (CurrencyExchangeVoucher.CashierMovement)
      {
        case CASHIER_MOVEMENT.CURRENCY_EXCHANGE_TO_NATIONAL_CURRENCY:
          _str = Resource.String("STR_VOUCHER_MULTI_EXCHANGE");
          break;
        case CASHIER_MOVEMENT.CURRENCY_EXCHANGE_TO_FOREIGN_CURRENCY:
          _str = Resource.String("STR_VOUCHER_MULTI_EXCHANGE_DEVOLUTION");
          break;
        default:
          _str = "";
          Log.Warning("Voucher.LoadMultiCurrencyResources: Not movement definet");
          break;

      }

      this.AddString(_set_description_id, _str);

      AddMultipleLineString("VOUCHER_ACCOUNT_INFO", CurrencyExchangeVoucher.AccountInfo);

      _str = Resource.String("STR_VOUCHER_APPLIED_EXCHANGE");

      // Writes the rate row as inline HTML in the form "label IN:" followed by the formatted rate
      // and the OUT code. The rate is formatted by the static CurrencyExchange.ChangeRateFormat
      // helper.
      SetParameterValue("@VOUCHER_CHANGE_APPLIED", "<tr><td align=\"left\" >" + _str + " " + CurrencyExchangeVoucher.InIsoCode + ":</td><td align=\"right\" >"
                                                   + CurrencyExchange.ChangeRateFormat(CurrencyExchangeVoucher.ChangeRate) + " "
                                                   + CurrencyExchangeVoucher.OutIsoCode + "</td></tr>");

      _str = Resource.String("STR_VOUCHER_IN_CHARGED") + ":";
      this.AddString("STR_VOUCHER_IN_AMOUNT", _str);

      _str = Resource.String("STR_VOUCHER_COMISSION") + ":";
      this.AddString("STR_VOUCHER_COMISSION", _str);

      _str = Resource.String("STR_FRM_AMOUNT_INPUT_EQUALS");
      this.AddString("STR_VOUCHER_EQUIVAL_CHANGE", _str);

      this.AddString("STR_VOUCHER_NR2", "");
      this.AddString("VOUCHER_NR2_AMOUNT", "");


      _str = Resource.String("STR_VOUCHER_MULTI_EXCHANGE_DELIVERED") + ":";
      this.AddString("CURRENCY_STR_VOUCHER_TOTAL_AMOUNT", _str);
      this.AddString("CURRENCY_VOUCHER_TOTAL_AMOUNT", Currency.Format(CurrencyExchangeVoucher.TotalAmount, CurrencyExchangeVoucher.OutIsoCode));


      // The devolution row appears only for a positive NetAmountDevolution, formatted in the
      // incoming currency. It reuses the delivered-amount label. A zero or negative value sets
      // both the label and the value to empty.
      if (CurrencyExchangeVoucher.NetAmountDevolution > 0)
      {
        this.AddString("STR_VOUCHER_TOTAL_AMOUNT", _str);
        this.AddString("VOUCHER_TOTAL_AMOUNT", Currency.Format(CurrencyExchangeVoucher.NetAmountDevolution, CurrencyExchangeVoucher.InIsoCode));

      }
      else
      {
        this.AddString("VOUCHER_TOTAL_AMOUNT", "");
        this.AddString("STR_VOUCHER_TOTAL_AMOUNT", "");
      }

      // The amount received is formatted in the incoming currency. The next lines format the
      // equivalent and the commission in the outgoing currency, and set the card price and NR2
      // fields to empty.
      _tokens_amount = Currency.Format(CurrencyExchangeVoucher.Amount, CurrencyExchangeVoucher.InIsoCode);
      this.AddString("VOUCHER_IN_AMOUNT", _tokens_amount);

      this.AddString("VOUCHER_EQUIVAL_CHANGE_AMOUNT", Currency.Format(CurrencyExchangeVoucher.EquivalChange, CurrencyExchangeVoucher.OutIsoCode));

      this.AddString("VOUCHER_CARD_PRICE_AMOUNT", "");
      this.AddString("VOUCHER_COMISSION_AMOUNT", Currency.Format(CurrencyExchangeVoucher.Comission, CurrencyExchangeVoucher.OutIsoCode));

      this.AddString("STR_VOUCHER_CARD_PRICE", "");
    }

    #endregion
  }
}
