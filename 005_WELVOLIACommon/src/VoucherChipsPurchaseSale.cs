/*
 * Fills a chip sale or chip purchase voucher from a FeatureChips.ChipsOperation. The constructor
 * loads the template and then calls LoadVoucherResources, which branches on OperationType for
 * CV_TYPE, title and gaming-table name. The initial-amount and difference lines are filled only
 * for a sale in TITO mode when Misc.IsMico2Mode is false. A denomination table appears only when
 * general parameters allow it, and a rounding line only for a sale outside TITO mode. Each
 * parameter set here gets a value on every branch, an empty string where its section does not
 * apply.
 */
using System;
using System.Data.SqlClient;
using System.Text;


namespace WELVOLIA.Common
{
  public class VoucherChipsPurchaseSale : Voucher
  {
    #region Constructor

    /// <summary>
    /// Build Voucher for Chips sale or purchase voucher
    /// </summary>
    /// <param name="Splits"></param>
    /// <param name="ChipsOperation"></param>
    /// <param name="Trx"></param>
    public VoucherChipsPurchaseSale(string[] VoucherAccountInfo, TYPE_SPLITS Splits
                           , FeatureChips.ChipsOperation ChipsOperation
                           , PrintMode Mode
                           , SqlTransaction Trx)
          : base(Mode, Trx)
    {
      this.LoadVoucher("VoucherChipsPurchaseSale");
      LoadVoucherResources(VoucherAccountInfo, Splits, ChipsOperation);
    }// VoucherChipsPurchaseSale

    #endregion

    #region Private

    /// <summary>
    /// Load resources
    /// </summary>
    /// <param name="Splits"></param>
    private void LoadVoucherResources(string[] VoucherAccountInfo, TYPE_SPLITS Splits
                        , FeatureChips.ChipsOperation ChipsOperation)
    {
      String _str;
      String _str_hr_size_2;
      String _str_hr_size_4;
      String _str_chip_colour_value;
      String _str_type_chip;
      String _str_chips_value;
      StringBuilder _str_buffer;
      CurrencyExchange _currency;
      CageCurrencyType _cage_type;

      _currency = new CurrencyExchange();
      _str_hr_size_2 = "";
      _str_hr_size_4 = "";
      _str_chip_colour_value = "---";
      _str_type_chip = "";
      _str_chips_value = "";
      _str_buffer = new StringBuilder();

      // Load this VOUCHER
      LoadFooter(Splits.company_a.footer, Splits.company_a.footer_cashin);
      LoadVoucherGeneralData(true);//Sets VOUCHER_NUMBER and VOUCHER_TIME on a voucher debit without parameters

      // The account info array is written as a multi-line value.
      AddMultipleLineString("VOUCHER_ACCOUNT_INFO", VoucherAccountInfo);

      if (ChipsOperation.OperationType == FeatureChips.ChipsOperation.Operation.SALE)
      {
        SetValue("CV_TYPE", (Int32)VoucherValidationNumber.ValidationTypes.CHIP_SALE_VOUCHER);

        // The table name is shown as "Type - Table" only when both names are non-empty; otherwise
        // the field is blank.
        if (!String.IsNullOrEmpty(ChipsOperation.SelectedGamingTable.TypeName) &&
             !String.IsNullOrEmpty(ChipsOperation.SelectedGamingTable.TableName))
        {
          AddString("VOUCHER_GAMING_TABLE_NAME", ChipsOperation.SelectedGamingTable.TypeName + " - " + ChipsOperation.SelectedGamingTable.TableName);
        }
        else
        {
          AddString("VOUCHER_GAMING_TABLE_NAME", "");
        }

        _str = Resource.String("STR_VOUCHER_CASH_CHIPS_SALE_TITLE");
      }
      else
      {
        // Any operation type other than SALE lands here and is printed as a purchase.
        SetValue("CV_TYPE", (Int32)VoucherValidationNumber.ValidationTypes.CHIP_PURCHASE_VOUCHER);
        AddString("VOUCHER_GAMING_TABLE_NAME", "");
        _str = Resource.String("STR_VOUCHER_CASH_CHIPS_PURCHASE_TITLE");
      }

      AddString("STR_VOUCHER_CASH_CHIPS_TITLE", _str);

      // The same condition is used again for the difference line; the initial amount is
      // FillChipsAmount formatted in the operation's ISO code.
      if (TITO.Utils.IsTitoMode()
        && !Misc.IsMico2Mode()
        && ChipsOperation.OperationType == FeatureChips.ChipsOperation.Operation.SALE
        )
      {
        _str = Resource.String("STR_VOUCHER_CASH_CHIPS_INITIAL_AMOUNT");
        AddString("VOUCHER_CASH_CHIPS_INITIAL_AMOUNT", Currency.Format(ChipsOperation.FillChipsAmount, ChipsOperation.IsoCode));
      }
      else
      {
        _str = "";
        AddString("VOUCHER_CASH_CHIPS_INITIAL_AMOUNT", "");
      }

      // When the initial amount is not shown, the label is set to "" as well, so label and value
      // are both blank.
      AddString("STR_VOUCHER_CASH_CHIPS_INITIAL_AMOUNT", _str);

      _str = Resource.String("STR_VOUCHER_CARD_REDEEM_TOTAL");
      AddString("STR_VOUCHER_CASH_CHIPS_TOTAL", _str);
      // The total is ChipsAmount formatted in the operation's ISO code.
      AddString("VOUCHER_CASH_CHIPS_TOTAL", Currency.Format(ChipsOperation.ChipsAmount, ChipsOperation.IsoCode));

      if (TITO.Utils.IsTitoMode() && !Misc.IsMico2Mode()
        && ChipsOperation.OperationType == FeatureChips.ChipsOperation.Operation.SALE)
      {
        // Zero or positive differences are labelled missing; negative ones are labelled extra and
        // negated, so -15 prints as extra 15.
        if (ChipsOperation.ChipsDifference >= 0)
        {
          _str = Resource.String("STR_VOUCHER_CASH_DESK_CLOSE_COLL_DIFF_MISSING");
          AddString("VOUCHER_CASH_CHIPS_REFUND", Currency.Format((decimal)ChipsOperation.ChipsDifference, ChipsOperation.IsoCode));
        }
        else
        {
          _str = Resource.String("STR_VOUCHER_CASH_DESK_CLOSE_COLL_DIFF_EXTRA");
          AddString("VOUCHER_CASH_CHIPS_REFUND", Currency.Format(-(decimal)ChipsOperation.ChipsDifference, ChipsOperation.IsoCode));
        }
        AddString("STR_VOUCHER_CASH_CHIPS_REFUND", _str);
      }
      else
      {
        AddString("STR_VOUCHER_CASH_CHIPS_REFUND", "");
        AddString("VOUCHER_CASH_CHIPS_REFUND", "");
      }
      //If print denominations of chips is enable
      if (((!GeneralParam.GetBoolean("GamingTables", "Cashier.Mode") && !ChipsOperation.IsChipsSaleRegister) || (ChipsOperation.OperationType == FeatureChips.ChipsOperation.Operation.PURCHASE)) &&
           GeneralParam.GetInt32("Cage", "ShowDenominations", 1) != 0)
      {
        // Reached only when Cage ShowDenominations is non-zero (default 1), and either the
        // operation is a purchase, or the GamingTables Cashier.Mode flag is off and the sale is
        // not a chips sale register.
        _cage_type = FeatureChips.ConvertToCageCurrencyType(ChipsOperation.CurrencyExchangeType);

        // Loads the currency-exchange record for the ISO code; its Description is used when the
        // cage type is not a chips type.
        CurrencyExchange.ReadCurrencyExchange(CurrencyExchangeType.CURRENCY, ChipsOperation.IsoCode, out _currency);

        if (FeatureChips.IsCageCurrencyTypeChips(_cage_type))
        {
          _str_type_chip = FeatureChips.GetChipTypeDescription(FeatureChips.ConvertToCurrencyExchangeType(_cage_type), ChipsOperation.IsoCode);
        }
        else
        {
          _str_type_chip = _currency.Description;
        }

        // The column header text depends on the cage currency type.
        _str_chips_value = VoucherBuilder.GetColumnHeaderByType(_cage_type);

        foreach (var _chip in ChipsOperation.ChipsItemsUnits)
        {
          // Only positive counts get a row; a zero denomination shows the placeholder value and a
          // subtotal of 0.
          if (_chip.Value > 0)
          {
            _str_buffer.AppendLine("\t<tr>  ");

            //DENOMINATION||VALUE
            if (_chip.Key.Denomination != 0)
            {
              _str_buffer.AppendLine("    <td align='right'  width='30%'>" + Currency.Format(_chip.Key.Denomination, _chip.Key.IsoCode) + "</td> ");
            }
            else
            {
              _str_buffer.AppendLine("    <td align='right'  width='30%'>" + _str_chip_colour_value + "</td> ");
            }
            //QUANTITY
            _str_buffer.AppendLine("    <td align='right' width='25%'>" + _chip.Value + "</td> ");
            //SUB TOTAL
            _str_buffer.AppendLine("    <td align='right' width='45%'>" + Currency.Format((_chip.Key.Denomination * (decimal)_chip.Value), _chip.Key.IsoCode) + "</td> ");
            _str_buffer.AppendLine(" </tr> ");
          }
        }//chips_items

        // The rules are filled only when the table is printed, so without a table the template
        // gets empty rule parameters.
        _str_hr_size_2 = "<hr noshade size='2'>";
        _str_hr_size_4 = "<hr noshade size='4'>";

      }//if

      SetParameterValue("@STR_HR_SIZE_4", _str_hr_size_4);
      SetParameterValue("@STR_HR_SIZE_2", _str_hr_size_2);
      SetParameterValue("@VOUCHER_CURRENCY_TYPE", _str_type_chip);
      SetParameterValue("@VOUCHER_DESCRIPTION_CHIPS", _str_chips_value);

      SetParameterValue("@VOUCHER_DENOMINATION_CHIPS", _str_buffer.ToString());

      // All five conditions must hold; the amount is formatted in the national currency, not in
      // the operation's ISO code.
      if (!TITO.Utils.IsTitoMode()
        && GamingTableBusinessLogic.IsEnableRoundingSaleChips()
        && ChipsOperation.RoundingSaleChips != null
        && ChipsOperation.OperationType == FeatureChips.ChipsOperation.Operation.SALE
        && ChipsOperation.DevolutionRoundingSaleChips > 0.0m)
      {
        SetParameterValue("@STR_VOUCHER_ROUNDED_AMOUNT",
          Resource.String("STR_VOUCHER_CASH_CHIPS_ACCUMULATED_CONSUMED"));

        SetParameterValue("@VOUCHER_ROUNDED_AMOUNT",
          Currency.Format(ChipsOperation.DevolutionRoundingSaleChips, CurrencyExchange.GetNationalCurrency()));
      }
      else
      {
        // Otherwise the rounded amount label and value are left empty.
        SetParameterValue("@STR_VOUCHER_ROUNDED_AMOUNT", "");
        SetParameterValue("@VOUCHER_ROUNDED_AMOUNT", "");
      }
    }//LoadVoucherResources

    #endregion
  }//VoucherChipsPurchaseSale
}//WELVOLIA.Common
