/*
 * Builds the voucher for a card recharge or cash advance paid by bank card, check or foreign
 * currency. In commission-only mode it instead builds the company B voucher that shows just the
 * commission of a cash advance. The constructor chooses a template from the mode and exchange type
 * and fills the header and footer from the company A or B split. It then adds general data and
 * account lines, and fills the amount fields from the CurrencyExchangeResult, with currency codes
 * when the money was foreign. LoadVoucherResources runs last to add the title and field labels.
 * The commission-only test is repeated at three points, so all three must stay in step.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using Bralavia.Enums;
using WELVOLIA.CommonA;

namespace WELVOLIA.Common
{
  public class VoucherCardAddCurrencyExchange : WELVOLIA.CommonA.Voucher
  {

    /// <summary>
    /// Set to true at the start of the constructor; nothing in this class changes it afterwards.
    /// </summary>
    public Boolean Show { get; set; }

    public VoucherCardAddCurrencyExchange(
        String[] VoucherAccountInfo,
        Int64 AccountId,
        TYPE_SPLITS Splits,
        CurrencyExchangeResult ExchangeResult,
        CurrencyExchangeType ExchangeType,
        String NationalCurrency,
        OperationCode Operation,
        PrintMode Mode,
        Boolean ShowOnlyComission,
        SqlTransaction Trx,
        Int64 OperationId)
        : base(OperationId, Mode, Trx)
    {
      Show = true;

      String _htmlSource = String.Empty;
      String _voucherFileName;
      String _documentNumber = String.Empty;
      String _holderName = String.Empty;
      string _str_tax = String.Empty;
      string _str_b = String.Empty;
      string _str_b2 = string.Empty;
      string _str_variable = string.Empty;

      _voucherFileName = "";

      // Commission-only mode needs both the flag and CURRENCY_CASH_IN; with any other operation
      // the flag alone changes nothing.
      if (ShowOnlyComission && Operation == OperationCode.CURRENCY_CASH_IN)
      {
        _voucherFileName = "Voucher.B.CashIn";
      }
      else
      {
        switch (ExchangeType)
        {
          case CurrencyExchangeType.BANKCARD:
            _voucherFileName = "VoucherCardAddBankCard";
            break;

          case CurrencyExchangeType.CHECK:
            _voucherFileName = "VoucherCardAddCheck";
            break;

          case CurrencyExchangeType.CURRENCY:
            _voucherFileName = "VoucherCardAddCurrencyExchange";
            break;

          // Any other exchange type, such as CHIPS, returns here with no template loaded. So
          // LoadVoucherResources, including its CHIPS title, is reached for such types only in
          // commission-only mode.
          default:
            return;
        }
      }

      LoadVoucher(_voucherFileName);
      this.SetValue("CV_ACCOUNT_ID", AccountId);

      // Commission-only branch: the company B header and footer, a configurable title per exchange
      // type that falls back to the split's cash-in title, the commission concept and CV_TYPE 2.
      if (ShowOnlyComission && Operation == OperationCode.CURRENCY_CASH_IN)
      {
        LoadHeader(Splits.company_b.header);
        LoadFooter(Splits.company_b.footer, Splits.company_b.footer_cashin);

        switch (ExchangeType)
        {
          case CurrencyExchangeType.BANKCARD:
            AddString("VOUCHER_SPLIT_NAME", GeneralParam.GetString("Cashier.PaymentMethod"
                                                                  , "CommissionToCompanyB.BankCard.VoucherTitle"
                                                                  , Splits.company_b.cash_in_voucher_title));
            break;
          case CurrencyExchangeType.CHECK:
            AddString("VOUCHER_SPLIT_NAME", GeneralParam.GetString("Cashier.PaymentMethod"
                                                                   , "CommissionToCompanyB.Check.VoucherTitle"
                                                                  , Splits.company_b.cash_in_voucher_title));

            break;
          case CurrencyExchangeType.CURRENCY:
            AddString("VOUCHER_SPLIT_NAME", GeneralParam.GetString("Cashier.PaymentMethod"
                                                                   , "CommissionToCompanyB.Currency.VoucherTitle"
                                                                   , Splits.company_b.cash_in_voucher_title));
            break;
        }

        // A per-type title set just above has already filled VOUCHER_SPLIT_NAME, so the plain
        // cash-in title fills it only for an exchange type the switch does not list.
        AddString("VOUCHER_SPLIT_NAME", Splits.company_b.cash_in_voucher_title);
        AddString("VOUCHER_CONCEPT", Resource.String("STR_FRM_LAST_MOVEMENTS_COMMISSION"));

        this.SetValue("CV_TYPE", 2);

        // The tax label is set empty here and set again, with its configured text, after the
        // general data is loaded on this same path.
        AddString("STR_VOUCHER_CASH_IN_TAX", string.Empty);
        AddString("VOUCHER_CASH_IN_TAX", string.Empty);

        // The inserted total block carries the @VOUCHER_CARD_ADD_TOTAL_AMOUNT placeholder, which
        // the next line fills with the commission, so this line runs before that one.
        this.SetParameterValue("@VOUCHER_CARD_ADD_TEXT_TOTAL_AMOUNT", "<table border=\"0\" cellpadding=\"0\" cellspacing=\"0\"><tr><td align=\"center\">TOTAL</td></tr><tr><td align=\"center\"><B>@VOUCHER_CARD_ADD_TOTAL_AMOUNT</B></td></tr></table><hr noshade size=\"4\">");

        AddCurrency("VOUCHER_CARD_ADD_TOTAL_AMOUNT", ExchangeResult.Comission, Splits.company_b.total_in_letters);
      }
      else
      {
        // In voucher mode 1 the company A footer placeholders are replaced before LoadFooter is
        // called. The footer string is passed at that call, so a replacement made after it would
        // not reach this voucher.
        if (WELVOLIA.CommonA.Misc.GetVoucherMode() == 1)
        {
          _documentNumber = ExchangeResult.BankTransactionData.DocumentNumber;
          _holderName = ExchangeResult.BankTransactionData.HolderName;

          // Padding to four characters lets the Substring below always take the last four. "42"
          // becomes "  42" and is printed as is, while "1234567890" gives "7890". An empty number
          // also pads to four spaces, so it prints blanks; only a null number gets the underline.
          if (_documentNumber != null)
            _documentNumber = _documentNumber.PadLeft(4, ' ');

          Splits.company_a.footer = Splits.company_a.footer.Replace("@OPERATION_NUMBER", OperationId.ToString());

          if (!string.IsNullOrEmpty(_documentNumber))
            Splits.company_a.footer = Splits.company_a.footer.Replace("@CARD_LAST_4_DIGITS", _documentNumber.Substring(_documentNumber.Length - 4, 4));
          else
            Splits.company_a.footer = Splits.company_a.footer.Replace("@CARD_LAST_4_DIGITS", "_____");

          // A null or empty holder name is replaced by an underline in the footer.
          if (!string.IsNullOrEmpty(_holderName))
            Splits.company_a.footer = Splits.company_a.footer.Replace("@CARD_HOLDER", _holderName);
          else
            Splits.company_a.footer = Splits.company_a.footer.Replace("@CARD_HOLDER", "_________________________");
        }

        LoadHeader(Splits.company_a.header);
        LoadFooter(Splits.company_a.footer, Splits.company_a.footer_cashin);
      }

      LoadVoucherGeneralData(true, false);

      AddMultipleLineString("VOUCHER_ACCOUNT_INFO", VoucherAccountInfo);

      // The commission-only voucher shows the commission as the amount to add. Its tax label comes
      // from the CashInTax.VoucherText setting, falling back to the movement-type resource text.
      if (ShowOnlyComission && Operation == OperationCode.CURRENCY_CASH_IN)
      {
        AddCurrency("VOUCHER_CARD_ADD_AMOUNT_TO_ADD", ExchangeResult.Comission);
        _str_tax = GeneralParam.GetString("Cashier", "CashInTax.VoucherText", Resource.String("STR_MOVEMENT_TYPE_CASH_IN_TAX")) + ":";
        AddString("STR_VOUCHER_CASH_IN_TAX", _str_tax);
      }
      else
      {
        // Foreign currency: the incoming amount is formatted in its own currency code and every
        // other amount in the national currency. An extra row shows the applied rate for the
        // incoming code.
        if (ExchangeResult.WasForeingCurrency)
        {
          _str_b = Resource.String("STR_VOUCHER_APPLIED_EXCHANGE");
          this.SetParameterValue("@VOUCHER_CHANGE_APPLIED", "<tr>"
                                                           + "<td align=\"left\"  width=\"35%\">" + _str_b + " " + ExchangeResult.InCurrencyCode + ":" + "</td>"
                                                           + "<td align=\"right\" width=\"65%\">" + WELVOLIA.CommonA.CurrencyExchange.ChangeRateFormat(ExchangeResult.ChangeRate) + " " + NationalCurrency + "</td>"
                                                           + "</tr>");
          AddString("VOUCHER_EQUIVAL_CHANGE_AMOUNT", Currency.Format(ExchangeResult.GrossAmount, NationalCurrency));
          _str_b = Resource.String("STR_FRM_AMOUNT_INPUT_EQUALS");
          AddString("STR_VOUCHER_EQUIVAL_CHANGE", _str_b);

          AddString("VOUCHER_IN_AMOUNT", Currency.Format(ExchangeResult.InAmount, ExchangeResult.InCurrencyCode));
          AddString("VOUCHER_CARD_PRICE_AMOUNT", Currency.Format(ExchangeResult.CardPrice, NationalCurrency));
          AddString("VOUCHER_COMISSION_AMOUNT", Currency.Format(ExchangeResult.Comission, NationalCurrency));

          // Here the NR2 line depends only on promotions being enabled; the domestic branch below
          // also requires CURRENCY_EXCHANGE.
          if (ExchangeResult.ArePromotionsEnabled)
          {
            AddString("VOUCHER_NR2_AMOUNT", Currency.Format(ExchangeResult.NR2Amount, NationalCurrency));
            _str_variable = Resource.String("STR_VOUCHER_NR2") + ":";
          }
          else
          {
            AddString("VOUCHER_NR2_AMOUNT", "");
            _str_variable = "";
          }

          AddString("STR_VOUCHER_NR2", _str_variable);

          AddString("VOUCHER_TOTAL_AMOUNT", Currency.Format(ExchangeResult.NetAmount, NationalCurrency));
        }
        else
        {
          // Domestic payment: the exchange-rate fields are cleared, and amounts use Currency's
          // ToString with no currency code.
          this.AddString("VOUCHER_CHANGE_APPLIED", "");
          this.AddString("VOUCHER_EQUIVAL_CHANGE_AMOUNT", "");
          this.AddString("STR_VOUCHER_EQUIVAL_CHANGE", "");

          AddString("VOUCHER_IN_AMOUNT", ((Currency)ExchangeResult.InAmount).ToString());
          AddString("VOUCHER_CARD_PRICE_AMOUNT", ((Currency)ExchangeResult.CardPrice).ToString());
          AddString("VOUCHER_COMISSION_AMOUNT", ((Currency)ExchangeResult.Comission).ToString());

          // So a domestic cash advance with promotions enabled shows no NR2 amount or label, while
          // a foreign one would show both.
          if (ExchangeResult.ArePromotionsEnabled
                 && Operation == OperationCode.CURRENCY_EXCHANGE)
          {
            AddString("VOUCHER_NR2_AMOUNT", ((Currency)ExchangeResult.NR2Amount).ToString());
            _str_variable = Resource.String("STR_VOUCHER_NR2") + ":";
          }
          else
          {
            AddString("VOUCHER_NR2_AMOUNT", "");
            _str_variable = "";
          }

          AddString("STR_VOUCHER_NR2", _str_variable);

          AddString("VOUCHER_TOTAL_AMOUNT", ((Currency)ExchangeResult.NetAmount).ToString());
        }
      }

      // For the currency-exchange template the CURRENCY_ total label and amount are always left
      // empty.
      if (_voucherFileName == "VoucherCardAddCurrencyExchange")
      {
        AddString("CURRENCY_STR_VOUCHER_TOTAL_AMOUNT", "");

        AddString("CURRENCY_VOUCHER_TOTAL_AMOUNT", "");
      }

      // Runs last. Its false result for an unknown exchange type is not checked, so the voucher
      // keeps whatever was filled above.
      LoadVoucherResources(ExchangeType, Operation);
    }

    /// <summary>
    /// Adds the voucher title and field labels. For an exchange type it does not list, it logs and
    /// returns false, and then no labels are added.
    /// </summary>
    private Boolean LoadVoucherResources(CurrencyExchangeType ExchangeType, OperationCode Operation)
    {
      String _voucherTitle = "";

      switch (ExchangeType)
      {
        case CurrencyExchangeType.CURRENCY:

          // A configured title is used when present; a null or empty setting falls back to the
          // resource string. Bank card and check titles follow the same pattern.
          _voucherTitle = GeneralParam.GetString("Cashier.Voucher"
                                                , "PaymentMethod.Currency.Title");

          if (string.IsNullOrEmpty(_voucherTitle))
            _voucherTitle = Resource.String("STR_VOUCHER_CURRENCY_EXCHANGE");

          AddString("STR_VOUCHER_TITLE", _voucherTitle);

          break;

        case CurrencyExchangeType.BANKCARD:

          // Bank card and check titles depend on the operation. For any operation other than
          // CURRENCY_EXCHANGE or CURRENCY_CASH_IN the title stays empty but is still added.
          switch (Operation)
          {
            case OperationCode.CURRENCY_EXCHANGE:

              _voucherTitle = GeneralParam.GetString("Cashier.Voucher"
                                                , "PaymentMethod.BankCard.Title");

              if (string.IsNullOrEmpty(_voucherTitle))
                _voucherTitle = Resource.String("STR_VOUCHER_CURRENCY_CARD_EXCHANGE");
              break;

            case OperationCode.CURRENCY_CASH_IN:

              _voucherTitle = GeneralParam.GetString("Cashier.Voucher"
                                                , "PaymentMethod.CashAdvance.BankCard.Title");

              if (string.IsNullOrEmpty(_voucherTitle))
                _voucherTitle = Resource.String("STR_VOUCHER_CURRENCY_CARD_CASH_ADVANCE");

              break;
          }

          AddString("STR_VOUCHER_TITLE", _voucherTitle);

          break;

        case CurrencyExchangeType.CHECK:

          switch (Operation)
          {
            case OperationCode.CURRENCY_EXCHANGE:

              _voucherTitle = GeneralParam.GetString("Cashier.Voucher"
                                                , "PaymentMethod.Check.Title");

              if (string.IsNullOrEmpty(_voucherTitle))
                _voucherTitle = Resource.String("STR_VOUCHER_CURRENCY_CHECK_EXCHANGE");
              break;

            case OperationCode.CURRENCY_CASH_IN:

              _voucherTitle = GeneralParam.GetString("Cashier.Voucher"
                                                , "PaymentMethod.CashAdvance.Check.Title");

              if (string.IsNullOrEmpty(_voucherTitle))
                _voucherTitle = Resource.String("STR_VOUCHER_CURRENCY_CHECK_CASH_ADVANCE");

              break;
          }

          AddString("STR_VOUCHER_TITLE", _voucherTitle);

          break;

        case CurrencyExchangeType.CHIPS:
          AddString("STR_VOUCHER_TITLE", Resource.String("STR_VOUCHER_CASINO_CHIPS_EXCHANGE"));
          break;

        default:
          Bralavia.Logger.Log.Error("VoucherCardAddCurrencyExchange. ExchangeType not valid: " + ExchangeType.ToString());
          return false;
      }

      String _str_empty = "";

      _str_empty = Resource.String("STR_VOUCHER_SITE_ID") + ":";
      AddString("STR_VOUCHER_SITE_ID", _str_empty);

      _str_empty = Resource.String("STR_VOUCHER_TERMINAL_USERNAME") + ":";
      AddString("STR_VOUCHER_TERMINAL_USERNAME", _str_empty);

      _str_empty = Resource.String("STR_VOUCHER_AUTHORIZED_BY") + ":";
      AddString("STR_VOUCHER_AUTHORIZED_BY", _str_empty);

      _str_empty = Resource.String("STR_VOUCHER_TERMINAL_ID") + ":";
      AddString("STR_VOUCHER_TERMINAL_ID", _str_empty);

      _str_empty = Resource.String("STR_VOUCHER_VOUCHER_ID") + ":";
      AddString("STR_VOUCHER_VOUCHER_ID", _str_empty);

      // The incoming-amount slot uses the STR_VOUCHER_IN_CHARGED text, and the card-price slot
      // uses the configured card player concept name.
      _str_empty = Resource.String("STR_VOUCHER_IN_CHARGED") + ":";
      AddString("STR_VOUCHER_IN_AMOUNT", _str_empty);

      _str_empty = WELVOLIA.CommonA.Misc.GetCardPlayerConceptName() + ":";
      AddString("STR_VOUCHER_CARD_PRICE", _str_empty);

      _str_empty = Resource.String("STR_VOUCHER_COMISSION") + ":";
      AddString("STR_VOUCHER_COMISSION", _str_empty);

      // The total label names the operation: recharge, cash advance or credit line payback. Any
      // other operation, including CURRENCY_EXCHANGE with an unlisted type, gets an empty label.
      switch (Operation)
      {
        case OperationCode.CURRENCY_EXCHANGE:
          _str_empty = Resource.String("STR_VOUCHER_RECHARGE") + ":";
          break;
        case OperationCode.CURRENCY_CASH_IN:
          _str_empty = Resource.String("STR_VOUCHER_CASH_ADVANCE") + ":";
          break;
        case OperationCode.CASH_ADVANCE_REPAY:
          _str_empty = Resource.String("STR_FRM_ACTION_CREDITLINE_PAYBACK") + ":";
          break;
        default:
          _str_empty = "";
          break;
      }
      AddString("STR_VOUCHER_TOTAL_AMOUNT", _str_empty);

      return true;
    }

  }
}
