/*
 * Builds the chips sale or chips purchase voucher from a ChipsOperation. The constructor loads the
 * template, and LoadVoucherResources fills the footer, general data and account info, then chooses
 * the title, CV_TYPE and gaming table name from the operation type. In TITO mode, when IsMico2Mode
 * is false, sales also show the initial fill amount and a missing or extra difference line;
 * otherwise those placeholders are emptied. A denomination table is built only under the
 * GamingTables and Cage parameters checked below. A rounding line appears only for non-TITO sales
 * with consumed rounding.
 */
using System.Data.SqlClient;
using System.Collections.Generic;
using WELVOLIA.Common;
using System.Data;
using System;
using System.Text;
using Bralavia.CommonExtended;
using Bralavia.Enums;

namespace WELVOLIA.Common
{

  /// <summary>
  /// Class for creating Cash Chips voucher
  /// </summary>
  public class VoucherChipsPurchaseSale : WELVOLIA.CommonA.Voucher
  {
    
    /// <summary>
    /// Convenience overload that forwards with an operation id of 0.
    /// </summary>
    public VoucherChipsPurchaseSale(String[] VoucherAccountInfo,
                                    TYPE_SPLITS Splits,
                                    FeatureChips.ChipsOperation ChipsOperation,
                                    PrintMode Mode,
                                    SqlTransaction Trx)
                                    : this(0,
                                           VoucherAccountInfo,
                                           Splits,
                                           ChipsOperation,
                                           Mode,
                                           Trx)
    {                          
    } 
    
    public VoucherChipsPurchaseSale(Int64 OperationId,
                                    String[] VoucherAccountInfo,
                                    TYPE_SPLITS Splits,
                                    FeatureChips.ChipsOperation ChipsOperation,
                                    PrintMode Mode,
                                    SqlTransaction Trx)
                                    : base(OperationId,
                                           Mode, 
                                           Trx)
    {
      // The template must be loaded before LoadVoucherResources writes its values.
      LoadVoucher("VoucherChipsPurchaseSale");
      LoadVoucherResources(VoucherAccountInfo,
                           Splits,
                           ChipsOperation);
    }

    /// <summary>
    /// Load specific resources of VoucherChipsPurchaseSale
    /// </summary>
    private void LoadVoucherResources(String[] VoucherAccountInfo,
                                      TYPE_SPLITS Splits,
                                      FeatureChips.ChipsOperation ChipsOperation)
    {
      String _header;
      String _non_valued;
      String _result;
      String _column_header;
      String _hr_size_2;
      String _hr_size_4;
      StringBuilder _voucher_sale_purchase;
      StringBuilder _row_Denominations;
      WELVOLIA.CommonA.CurrencyExchange _chips_ISO_code;
      Bralavia.Enums.CageCurrencyType _cage_currency_type;

      _result = "";
      _column_header = "";
      _non_valued = "---";
      _header = "";
      _hr_size_2 = "";
      _hr_size_4 = "";
      _voucher_sale_purchase = new StringBuilder();
      _row_Denominations = new StringBuilder();
      _chips_ISO_code = new WELVOLIA.CommonA.CurrencyExchange();

      // Only the footer is loaded here; this voucher makes no LoadHeader call.
      LoadFooter(Splits.company_a.footer, Splits.company_a.footer_cashin);

      LoadVoucherGeneralData(true, false);

      // Account's id
      AddMultipleLineString("VOUCHER_ACCOUNT_INFO", VoucherAccountInfo);

      if (ChipsOperation.OperationType == FeatureChips.ChipsOperation.Operation.SALE)
      {
        SetValue("CV_TYPE", 8); //Sale Chips 

        // The table label is set only when both the type name and the table name are non-empty,
        // joined as "Type - Name"; otherwise an empty string blanks the placeholder.
        if (!string.IsNullOrEmpty(ChipsOperation.SelectedGamingTable.TypeName) && !string.IsNullOrEmpty(ChipsOperation.SelectedGamingTable.TableName))
        {
          AddString("VOUCHER_GAMING_TABLE_NAME", ChipsOperation.SelectedGamingTable.TypeName + " - " + ChipsOperation.SelectedGamingTable.TableName);
        }
        else
        {
          AddString("VOUCHER_GAMING_TABLE_NAME", "");
        }

        _header = Resource.String("STR_VOUCHER_CASH_CHIPS_SALE_TITLE");
      }
      else
      {
        SetValue("CV_TYPE", 9); //Purchase Chips 
        // Purchases always get an empty gaming table name.
        AddString("VOUCHER_GAMING_TABLE_NAME", "");
        _header = Resource.String("STR_VOUCHER_CASH_CHIPS_PURCHASE_TITLE");
      }
      AddString("STR_VOUCHER_CASH_CHIPS_TITLE", _header);

      // The same three-part condition is tested again for the refund line below, so the initial
      // amount and the difference appear together or not at all.
      if (TITO.Utils.IsTitoMode() && !WELVOLIA.CommonA.Misc.IsMico2Mode() && ChipsOperation.OperationType == FeatureChips.ChipsOperation.Operation.SALE)
      {
        _header = Resource.String("STR_VOUCHER_CASH_CHIPS_INITIAL_AMOUNT");
        AddString("VOUCHER_CASH_CHIPS_INITIAL_AMOUNT", Currency.Format(ChipsOperation.FillChipsAmount, ChipsOperation.IsoCode));
      }
      else
      {
        _header = "";
        AddString("VOUCHER_CASH_CHIPS_INITIAL_AMOUNT", "");
      }
      AddString("STR_VOUCHER_CASH_CHIPS_INITIAL_AMOUNT", _header);

      _header = Resource.String("STR_VOUCHER_CARD_REDEEM_TOTAL");
      AddString("STR_VOUCHER_CASH_CHIPS_TOTAL", _header);
      AddString("VOUCHER_CASH_CHIPS_TOTAL", Currency.Format(ChipsOperation.ChipsAmount, ChipsOperation.IsoCode));

      if (TITO.Utils.IsTitoMode() && !WELVOLIA.CommonA.Misc.IsMico2Mode() && ChipsOperation.OperationType == FeatureChips.ChipsOperation.Operation.SALE)
      {
        // Undo need or output required->'Devuelve'
        if (ChipsOperation.ChipsDifference >= 0)
        {
          // A difference of zero or more is printed as missing. A negative difference is negated
          // and printed as extra, e.g. -15 is shown as 15 under the extra label.
          _header = Resource.String("STR_VOUCHER_CASH_DESK_CLOSE_COLL_DIFF_MISSING");
          AddString("VOUCHER_CASH_CHIPS_REFUND", Currency.Format(ChipsOperation.ChipsDifference, ChipsOperation.IsoCode));
        }
        else
        {
          _header = Resource.String("STR_VOUCHER_CASH_DESK_CLOSE_COLL_DIFF_EXTRA");
          AddString("VOUCHER_CASH_CHIPS_REFUND", Currency.Format(-ChipsOperation.ChipsDifference, ChipsOperation.IsoCode));
        }
        AddString("STR_VOUCHER_CASH_CHIPS_REFUND", _header);
      }
      else
      {
        // Refund required amount
        AddString("STR_VOUCHER_CASH_CHIPS_REFUND", "");
        AddString("VOUCHER_CASH_CHIPS_REFUND", "");
      }

      // Purchases always qualify for the table. Sales qualify only when the GamingTables cashier
      // mode is off and the operation is not a chips sale register. The Cage parameter defaults to
      // 1, so the table is shown when that parameter is absent.
      if ((!GeneralParam.GetBoolean("GamingTables", "Cashier.Mode") && !ChipsOperation.IsChipsSaleRegister) || ChipsOperation.OperationType == FeatureChips.ChipsOperation.Operation.PURCHASE)
      {
        if (GeneralParam.GetInt32("Cage", "ShowDenominations", 1) != 0)
        {
          _cage_currency_type = FeatureChips.ConvertToCageCurrencyType(ChipsOperation.CurrencyExchangeType);
          // _chips_ISO_code receives the currency record for the operation's ISO code. Its
          // Description is used as the heading only when the cage type is not a chips type.
          WELVOLIA.CommonA.CurrencyExchange.ReadCurrencyExchange(CurrencyExchangeType.CURRENCY, ChipsOperation.IsoCode, out _chips_ISO_code);

          if (FeatureChips.IsCageCurrencyTypeChips(_cage_currency_type))
          {
            
            // Print the chip set: with decimals on chips the type is needed.
            _result = FeatureChips.GetChipTypeDescription(FeatureChips.ConvertToCurrencyExchangeType(_cage_currency_type), ChipsOperation.IsoCode);
          }
          else
          {
            _result = _chips_ISO_code.Description;
          }

          _column_header = VoucherBuilder.GetColumnHeaderByType(_cage_currency_type);

          // Only units with a positive count produce rows. A zero denomination shows the
          // placeholder, and its subtotal then formats as zero.
          foreach (KeyValuePair<FeatureChips.Chips.Chip, int> _item in ChipsOperation.ChipsItemsUnits)
          {
            if (_item.Value > 0)
            {
              _row_Denominations.AppendLine("	<tr>  ");

              if(_item.Key.Denomination != 0) 
              {
                _row_Denominations.AppendLine("    <td align='right'  width='30%'>" + Currency.Format(_item.Key.Denomination, _item.Key.IsoCode) + "</td> ");
              }
              else 
              {
                _row_Denominations.AppendLine("    <td align='right'  width='30%'>" + _non_valued + "</td> ");
              }

              _row_Denominations.AppendLine("    <td align='right' width='25%'>" + _item.Value + "</td> ");
              // The subtotal is denomination times units, e.g. 5 × 20 = 100, formatted with the
              // chip's own ISO code.
              _row_Denominations.AppendLine("    <td align='right' width='45%'>" + Currency.Format(_item.Key.Denomination * _item.Value, _item.Key.IsoCode) + "</td> ");
              _row_Denominations.AppendLine(" </tr> ");
            }
          }
          // The rules are set only when the table is built; otherwise they stay empty strings,
          // together with the heading, column header and rows.
          _hr_size_2 = "<hr noshade size='2'>";
          _hr_size_4 = "<hr noshade size='4'>";
        }
      }

      // All five parameters are set on every path and are empty when the denomination table was
      // skipped.
      SetParameterValue("@STR_HR_SIZE_4", _hr_size_4);
      SetParameterValue("@STR_HR_SIZE_2", _hr_size_2);
      SetParameterValue("@VOUCHER_CURRENCY_TYPE", _result);
      SetParameterValue("@VOUCHER_DESCRIPTION_CHIPS", _column_header);
      SetParameterValue("@VOUCHER_DENOMINATION_CHIPS", _row_Denominations.ToString());

      // The rounding line needs non-TITO mode, rounding enabled, a non-null RoundingSaleChips, a
      // sale, and a devolution above zero. The amount is always formatted in the national
      // currency.
      if (!TITO.Utils.IsTitoMode() && GamingTableBusinessLogic.IsEnableRoundingSaleChips() &&
        ChipsOperation.RoundingSaleChips != null && ChipsOperation.OperationType == FeatureChips.ChipsOperation.Operation.SALE &&
        ChipsOperation.DevolutionRoundingSaleChips > 0)
      {
        // The rounding is consumed
        SetParameterValue("@STR_VOUCHER_ROUNDED_AMOUNT", Resource.String("STR_VOUCHER_CASH_CHIPS_ACCUMULATED_CONSUMED"));
        SetParameterValue("@VOUCHER_ROUNDED_AMOUNT", Currency.Format(ChipsOperation.DevolutionRoundingSaleChips, CurrencyExchange.GetNationalCurrency()));
      }
      else
      {
        // Otherwise the rounding values are left empty.
        SetParameterValue("@STR_VOUCHER_ROUNDED_AMOUNT", "");
        SetParameterValue("@VOUCHER_ROUNDED_AMOUNT", "");
      }
    } 
  }
}
