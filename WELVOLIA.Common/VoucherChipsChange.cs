/*
 * Builds the chips change voucher, which lists the chips handed in and the chips given out in two
 * HTML tables, each with its own total. The constructor loads the template, and
 * LoadVoucherResources then fills company A's header and footer, the titles, the chip type
 * descriptions and a shared column header row. The rows and totals come from GetChipsValuesList.
 * GetChipTypeDescription and GetChipIsoCode both take their value from the first entry with a
 * positive count, so each side's type label and currency follow that entry. SetTotalAmount formats
 * a total as national currency or as a plain formatted number.
 */
using System.Data.SqlClient;
using System.Collections.Generic;
using WELVOLIA.Common;
using System;
using System.Text;
using Bralavia.CommonExtended;
using Bralavia.Enums;

namespace WELVOLIA.Common
{
  /// <summary>
  /// Class for creating Cash Chips voucher
  /// </summary>
  public class VoucherChipsChange : WELVOLIA.CommonA.Voucher
  {

    public VoucherChipsChange(TYPE_SPLITS Splits,
                              Dictionary<FeatureChips.Chips.Chip, int> ChipsIn,
                              Dictionary<FeatureChips.Chips.Chip, int> ChipsOut,
                              PrintMode Mode,
                              SqlTransaction Trx)
                                : base(Mode,
                                       Trx)
    {
      // The template is loaded first, and the resources are then written into it.
      LoadVoucher("VoucherChipsChange");
      LoadVoucherResources(Splits, ChipsIn, ChipsOut);
    }

    /// <summary>
    /// Load specific resources of VoucherChipsChange
    /// </summary>
    private void LoadVoucherResources(TYPE_SPLITS Splits,
                                      Dictionary<FeatureChips.Chips.Chip, int> ChipsIn,
                                      Dictionary<FeatureChips.Chips.Chip, int> ChipsOut)
    {
      String _enter_chips;
      String _output_chips;
      String _header;
      StringBuilder _open_chips_header;
      StringBuilder _enter_chips_values;
      StringBuilder _output_chips_values;
      Currency _initial_balance;
      String _initial_balance_iso_code;

      SetValue("CV_TYPE", 10);

      _enter_chips = "";
      _header = "";
      _enter_chips_values = new StringBuilder();
      _open_chips_header = new StringBuilder();
      _output_chips_values = new StringBuilder();
      _output_chips = string.Empty;
      // Both ISO codes start as the national currency and are replaced below by each dictionary's
      // first counted chip code. A code stays national when no chip has a positive count.
      _initial_balance_iso_code = CurrencyExchange.GetNationalCurrency();
      String _output_chips_iso_code = CurrencyExchange.GetNationalCurrency();

      LoadHeader(Splits.company_a.header);
      LoadFooter(Splits.company_a.footer, Splits.company_a.footer_cashin);

      LoadVoucherGeneralData(true, false);

      // Global header of voucher
      _header = Resource.String("STR_VOUCHER_CHIPS_CHANGE_TITLE");
      AddString("STR_VOUCHER_CASH_CHIPS_CHANGE_TITLE", _header);

      // Header of Open Chips
      _enter_chips = Resource.String("STR_VOUCHER_CHIPS_CHANGE_ENTER");
      AddString("STR_VOUCHER_ENTER_CHIPS", _enter_chips);
      
      // Header of Close Chips
      _output_chips = Resource.String("STR_VOUCHER_CHIPS_CHANGE_OUTPUT");
      AddString("STR_VOUCHER_OUTPUT_CHIPS", _output_chips);

      // Total for Open Chips (type information)
      _header = Resource.String("STR_VOUCHER_CARD_REDEEM_TOTAL");
      AddString("STR_VOUCHER_CASH_CHIPS_TOTAL", _header);

      _enter_chips = GetChipTypeDescription(ChipsIn);
      _initial_balance_iso_code = GetChipIsoCode(ChipsIn);
      _output_chips = GetChipTypeDescription(ChipsOut);
      _output_chips_iso_code = GetChipIsoCode(ChipsOut);

      // Description for initial type of chips for voucher
      SetParameterValue("@VOUCHER_CURRENCY_TYPE_ENTER_CHIPS", _enter_chips);
      SetParameterValue("@VOUCHER_CURRENCY_TYPE_OUTPUT_CHIPS", _output_chips);

      // One header row (denomination, quantity, subtotal) is built once and reused as the column
      // header of both the enter table and the output table.
      _open_chips_header.AppendLine("<tr>  ");
      _open_chips_header.AppendLine("   <td align='right' width='30%'>" + Resource.String("STR_VOUCHER_CARD_HANDPAY_SESSION_DENOMINATION") + "</td> ");
      _open_chips_header.AppendLine("   <td align='right' width='30%'>" + Resource.String("STR_VOUCHER_CASH_CHIPS_QUANTITY") + "</td> ");
      _open_chips_header.AppendLine("   <td align='right' width='40%'>" + Resource.String("STR_VOUCHER_CASH_CHIPS_SUBTOTAL") + "</td> ");
      _open_chips_header.AppendLine("</tr> ");

      // Description for chips amount for voucher
      SetParameterValue("@VOUCHER_DESCRIPTION_ENTER_CHIPS", _open_chips_header.ToString());
      SetParameterValue("@VOUCHER_DESCRIPTION_OUTPUT_CHIPS", _open_chips_header.ToString());

      // Printing Open Chips  
      _enter_chips_values = GetChipsValuesList(ChipsIn, out _initial_balance);
      // GetChipsValuesList returns the rows and, through the out parameter, the sum of their
      // subtotals, which is written as the enter total right away.
      SetParameterValue("@VOUCHER_DENOMINATION_ENTER_CHIPS", _enter_chips_values.ToString());
      SetTotalAmount(_initial_balance, _initial_balance_iso_code, "VOUCHER_CASH_CHIPS_ENTER_TOTAL");

      // Printing Close Chips 
      _output_chips_values = GetChipsValuesList(ChipsOut, out _initial_balance);
      SetParameterValue("@VOUCHER_DENOMINATION_OUTPUT_CHIPS", _output_chips_values.ToString());
      SetTotalAmount(_initial_balance, _output_chips_iso_code, "VOUCHER_CASH_CHIPS_OUTPUT_TOTAL");
    } 


    /// <summary>
    /// Build a string with the Amount and ISOCode, if the last one is is the city's currency
    /// </summary>
    private void SetTotalAmount(Currency TotalAmount, string ChipIsoCode, string ParameterName)
    {
      // Totals in the national currency go through AddCurrency. Any other code is formatted by
      // Currency.Format with an empty ISO code and added as a string, so a foreign total is not
      // printed with national currency formatting.
      if (ChipIsoCode == CurrencyExchange.GetNationalCurrency())
      {
        // The value is in the city's currency
        this.AddCurrency(ParameterName, TotalAmount);
      }
      else
      {
        // The value isn't in the city's currency
        this.AddString(ParameterName, Currency.Format(TotalAmount, string.Empty));
      }
    } 

    /// <summary>
    /// Get the Type Chip description 
    /// </summary>
    private String GetChipTypeDescription(Dictionary<FeatureChips.Chips.Chip, int> ChipsList) 
    
    {
      // Returns the description of the first entry with a positive count, in the dictionary's
      // enumeration order. An empty dictionary, or one with only zero counts, yields an empty
      // string.
      foreach (var _item in ChipsList) 
      {
        if (_item.Value > 0) 
        {
          return FeatureChips.GetChipTypeDescription(_item.Key.Type, _item.Key.IsoCode); 
        }
      }
      return string.Empty;
    } 

    /// <summary>
    /// Get the Chip Iso Code
    /// </summary>
    private string GetChipIsoCode(Dictionary<FeatureChips.Chips.Chip, int> ChipsList)
    {
      // Uses the same selection as GetChipTypeDescription, but falls back to the national currency
      // when no count is positive, so SetTotalAmount then uses AddCurrency for a total of 0.
      foreach (var _item in ChipsList)
      {
        if (_item.Value > 0)
        {
          return _item.Key.IsoCode;
        } 
      } 
      return CurrencyExchange.GetNationalCurrency();
    }


    /// <summary>
    /// Get de chips values that have a value greater than 0.
    /// </summary>
    private StringBuilder GetChipsValuesList(Dictionary<FeatureChips.Chips.Chip, int> ChipsList, out Currency TotalAmount)
    {
      StringBuilder _result;
      string _non_valued;

      _non_valued = "---";
      _result = new StringBuilder();
      // Only entries with a positive count produce a row and add to TotalAmount. An empty
      // dictionary yields an empty builder and a total of 0.
      TotalAmount = 0;

      Currency _subTotal; 

      foreach (var _item in ChipsList)
      {
        if (_item.Value > 0)
        {
          //Calculate the subtotal by chip
          _subTotal = _item.Key.Denomination * _item.Value;

          _result.AppendLine("<tr>  ");
          // Chips of the type mapped from UNKNOWN show the placeholder in the denomination and
          // subtotal cells, but their subtotal is still added to TotalAmount after the branches.
          if (_item.Key.Type == FeatureChips.ConvertToChipType(CurrencyExchangeType.UNKNOWN)) 
          {
            _result.AppendLine("   <td align='right' width='30%'>" + _non_valued + "</td> ");
            _result.AppendLine("   <td align='right' width='30%'>" + _item.Value + "</td> ");
            _result.AppendLine("   <td align='right' width='40%'>" + _non_valued + "</td> ");
          }
          else if (_item.Key.IsoCode == CurrencyExchange.GetNationalCurrency())
          {
            // National currency chips print Currency values directly, while the else branch
            // formats other currencies with Currency.Format and an empty ISO code.
            _result.AppendLine("   <td align='right' width='30%'>" + (Currency)_item.Key.Denomination + "</td> ");
            _result.AppendLine("   <td align='right' width='30%'>" + _item.Value + "</td> ");
            _result.AppendLine("   <td align='right' width='40%'>" + _subTotal + "</td> ");
          }
          else
          {
            _result.AppendLine("   <td align='right' width='30%'>" + Currency.Format(_item.Key.Denomination, string.Empty) + "</td> ");
            _result.AppendLine("   <td align='right' width='30%'>" + _item.Value + "</td> ");
            _result.AppendLine("   <td align='right' width='40%'>" + Currency.Format(_subTotal, string.Empty) + "</td> ");
          }
          _result.AppendLine("</tr> ");
          
          // Printing Total initial value
          TotalAmount += _subTotal;
        }
      }
      return _result;
    }


  }
}
