/*
 * Fills a chip-change voucher template with two chip tables, one for chips handed in and one for
 * chips given out, each with its own total. The constructor loads the template by name and then
 * calls LoadVoucherResources, which sets the header, footer, general data and titles. For each
 * side it then takes the description and ISO code from the first dictionary entry with a positive
 * count, builds HTML rows and a summed total through GetChipsValuesList, and writes that total
 * through SetTotalAmount. Both tables share one column-header row.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Text;

namespace WELVOLIA.Common
{
    using Chip = FeatureChips.Chips.Chip;

    public class VoucherChipsChange : Voucher
    {
        #region Constructor

        /// <summary>
        /// Build Voucher for chips change
        /// </summary>
        /// <param name="Splits"></param>
        /// <param name="ChipsIn"></param>
        /// <param name="ChipsOut"></param>
        /// <param name="Mode"></param>
        /// <param name="Trx"></param>
        public VoucherChipsChange(TYPE_SPLITS Splits
                              , Dictionary<Chip, int> ChipsIn
                              , Dictionary<Chip, int> ChipsOut
                              , PrintMode Mode
                              , SqlTransaction Trx
                              )
            : base(Mode, Trx)
        {
            // LoadVoucher must run before LoadVoucherResources, because the values and parameters
            // set there go into the loaded "VoucherChipsChange" template.
            LoadVoucher("VoucherChipsChange");
            LoadVoucherResources(Splits, ChipsIn, ChipsOut);
        }// VoucherChipsChange

        #endregion

        #region Private

        /// <summary>
        /// Load resources
        /// </summary>
        /// <param name="Splits"></param>
        /// <param name="ChipsIn"></param>
        /// <param name="ChipsOut"></param>
        private void LoadVoucherResources(TYPE_SPLITS Splits, Dictionary<Chip, int> ChipsIn, Dictionary<Chip, int> ChipsOut)
        {
            String _str;
            StringBuilder _str_buffer;
            Currency _total_amount_enter;
            Currency _total_amount_output;

            // CV_TYPE stores the chip-change validation type as its Int32 enum value.
            SetValue("CV_TYPE", (Int32)VoucherValidationNumber.ValidationTypes.CHIP_CHANGE_VOUCHER);

            _total_amount_enter = 0.0m;
            _str = "";
            _str_buffer = new StringBuilder();

            StringBuilder _dummy_amount_enter_buffer;
            StringBuilder _dummy_amount_output_buffer;

            String _str_type_chip = string.Empty;
            String _str_type_chip_out = string.Empty;
            String _str_iso_code;
            String _str_iso_code_output;

            // Both codes start as the national currency and are overwritten below by
            // GetChipIsoCode, which also falls back to the national currency when no chip has a
            // positive count.
            _str_iso_code = CurrencyExchange.GetNationalCurrency();
            _str_iso_code_output = CurrencyExchange.GetNationalCurrency();

            LoadHeader(Splits.company_a.header);
            LoadFooter(Splits.company_a.footer, Splits.company_a.footer_cashin);
            LoadVoucherGeneralData(true);//Sets VOUCHER_NUMBER and VOUCHER_TIME on a voucher debit without parameters


            _str = Resource.String("STR_VOUCHER_CHIPS_CHANGE_TITLE");
            AddString("STR_VOUCHER_CASH_CHIPS_CHANGE_TITLE", _str);

            _str = Resource.String("STR_VOUCHER_CHIPS_CHANGE_ENTER");
            AddString("STR_VOUCHER_ENTER_CHIPS", _str);

            _str = Resource.String("STR_VOUCHER_CHIPS_CHANGE_OUTPUT");
            AddString("STR_VOUCHER_OUTPUT_CHIPS", _str);

            _str = Resource.String("STR_VOUCHER_CARD_REDEEM_TOTAL");
            AddString("STR_VOUCHER_CASH_CHIPS_TOTAL", _str);

            // Description and ISO code come only from the first entry with a positive count, so a
            // dictionary that mixes chip types shows just one description, chosen by enumeration
            // order.
            _str_type_chip = GetChipTypeDescription(ChipsIn);
            _str_iso_code = GetChipIsoCode(ChipsIn);
            _str_type_chip_out = GetChipTypeDescription(ChipsOut);
            _str_iso_code_output = GetChipIsoCode(ChipsOut);

            SetParameterValue("@VOUCHER_CURRENCY_TYPE_ENTER_CHIPS", _str_type_chip);
            SetParameterValue("@VOUCHER_CURRENCY_TYPE_OUTPUT_CHIPS", _str_type_chip_out);

            // One header row is built here and used for both the enter and the output table.
            _str_buffer.AppendLine("<tr>  ");
            _str_buffer.AppendLine("   <td align='right' width='30%'>" + Resource.String("STR_VOUCHER_CARD_HANDPAY_SESSION_DENOMINATION") + "</td> ");
            _str_buffer.AppendLine("   <td align='right' width='30%'>" + Resource.String("STR_VOUCHER_CASH_CHIPS_QUANTITY") + "</td> ");
            _str_buffer.AppendLine("   <td align='right' width='40%'>" + Resource.String("STR_VOUCHER_CASH_CHIPS_SUBTOTAL") + "</td> ");
            _str_buffer.AppendLine("</tr> ");

            SetParameterValue("@VOUCHER_DESCRIPTION_ENTER_CHIPS", _str_buffer.ToString());
            SetParameterValue("@VOUCHER_DESCRIPTION_OUTPUT_CHIPS", _str_buffer.ToString());
            // GetChipsValuesList returns only the data rows and passes the sum out; an empty
            // dictionary, or one with no positive counts, gives an empty table and a total of 0.
            _dummy_amount_enter_buffer = GetChipsValuesList(ChipsIn, out _total_amount_enter);
            SetParameterValue("@VOUCHER_DENOMINATION_ENTER_CHIPS", _dummy_amount_enter_buffer.ToString());
            // The ISO code chooses the total's format; for example, three national-currency chips
            // of 100 give a total of 300, which is added with AddCurrency.
            SetTotalAmount(_total_amount_enter, _str_iso_code, "VOUCHER_CASH_CHIPS_ENTER_TOTAL");

            _dummy_amount_output_buffer = GetChipsValuesList(ChipsOut, out _total_amount_output);
            SetParameterValue("@VOUCHER_DENOMINATION_OUTPUT_CHIPS", _dummy_amount_output_buffer.ToString());
            SetTotalAmount(_total_amount_output, _str_iso_code_output, "VOUCHER_CASH_CHIPS_OUTPUT_TOTAL");

        }// LoadVoucherResources

        /// <summary>
        /// Sets total amount depending if it is national currency or chips
        /// </summary>
        /// <param name="TotalAmount">Total amount</param>
        /// <param name="ChipIsoCode">Chip iso code</param>
        /// <param name="ParameterName">Name of parameter</param>
        private void SetTotalAmount(Currency TotalAmount,
                                           String ChipIsoCode,
                                           String ParameterName)
        {
            // When the code equals the national currency, the total is added as a currency value;
            // any other code, including chip codes, is formatted with Currency.Format and stored
            // as a plain string.
            if (ChipIsoCode == CurrencyExchange.GetNationalCurrency())
            {
                AddCurrency(ParameterName, TotalAmount);
            }
            else
            {
                AddString(ParameterName, Currency.Format(TotalAmount, ""));
            }
        } // SetTotalAmount

        /// <summary>
        /// Returns chip description
        /// </summary>
        /// <param name="ChipsList"></param>
        /// <returns>Returns chip description</returns>
        private String GetChipTypeDescription(Dictionary<Chip, int> ChipsList)
        {
            // Returns on the first entry with a positive count; zero or negative counts are
            // skipped, and an empty dictionary or all-zero counts give String.Empty.
            foreach (KeyValuePair<Chip, int> _item in ChipsList)
            {
                if (_item.Value > 0)
                {
                    return FeatureChips.GetChipTypeDescription(_item.Key.Type,_item.Key.IsoCode);
                }
            }

            return String.Empty;
        }// GetChipTypeDescription

        /// <summary>
        /// Returns chip iso code
        /// </summary>
        /// <param name="ChipsList"></param>
        /// <returns>Returns chip iso code</returns>
        private String GetChipIsoCode(Dictionary<Chip, int> ChipsList)
        {
            // Same scan as GetChipTypeDescription, so both pick the same entry; the
            // national-currency fallback keeps an empty side on the AddCurrency branch of
            // SetTotalAmount.
            foreach (KeyValuePair<Chip, int> _item in ChipsList)
            {
                if (_item.Value > 0)
                {
                    return _item.Key.IsoCode;
                }
            }

            return CurrencyExchange.GetNationalCurrency();
        }// GetChipIsoCode

        /// <summary>
        /// Get chips values list
        /// </summary>
        /// <param name="ChipsList"></param>
        /// <param name="TotalAmount"></param>
        /// <returns></returns>
        private StringBuilder GetChipsValuesList(Dictionary<Chip, int> ChipsList,
                                                 out Currency TotalAmount)
        {
            StringBuilder _output;
            String _str_chip_colour_value;

            // Placeholder shown in the value and subtotal cells of color chips.
            _str_chip_colour_value = "---";
            _output = new StringBuilder();

            TotalAmount = 0.0m;
            Currency _subtotal;

            foreach (KeyValuePair<Chip, int> _chip in ChipsList)
            {
                if (_chip.Value > 0)
                {
                    // Subtotal is denomination times count, e.g. 25 × 4 = 100; it is computed
                    // before the type checks, so color chips still add their subtotal to
                    // TotalAmount even though their cells show the placeholder.
                    _subtotal = _chip.Key.Denomination * _chip.Value;

                    _output.AppendLine("<tr>  ");

                    //VALUE
                    if (_chip.Key.Type == FeatureChips.ConvertToChipType(CurrencyExchangeType.CASINO_CHIP_COLOR))
                    {
                        //There is no value, show place holder
                        _output.AppendLine("   <td align='right' width='30%'>" + _str_chip_colour_value + "</td> ");
                    }
                    else
                    {
                        //If currency is National currency, but there is no national chips manage value as cash.
                        if (_chip.Key.IsoCode == CurrencyExchange.GetNationalCurrency())
                        {
                            // National-currency chips print through Currency.ToString, while other
                            // ISO codes go through Currency.Format, matching the split in
                            // SetTotalAmount.
                            _output.AppendLine("   <td align='right' width='30%'>" + ((Currency)_chip.Key.Denomination).ToString() + "</td> ");
                        }
                        else
                        {
                            _output.AppendLine("   <td align='right' width='30%'>" + Currency.Format(_chip.Key.Denomination, "") + "</td> ");
                        }
                    }
                    //QUANTITY
                    _output.AppendLine("   <td align='right' width='30%'>" + _chip.Value + "</td> ");
                    //TOTAL
                    if (_chip.Key.Type == FeatureChips.ConvertToChipType(CurrencyExchangeType.CASINO_CHIP_COLOR))
                    {
                        _output.AppendLine("   <td align='right' width='40%'>" + _str_chip_colour_value + "</td> ");
                    }
                    else if (_chip.Key.IsoCode == CurrencyExchange.GetNationalCurrency())
                    {
                        // The Currency subtotal is concatenated, so its ToString supplies the
                        // text.
                        _output.AppendLine("   <td align='right' width='40%'>" + _subtotal + "</td> ");
                    }
                    else
                    {
                        _output.AppendLine("   <td align='right' width='40%'>" + Currency.Format((decimal)_subtotal, "") + "</td> ");
                    }
                    _output.AppendLine("</tr> ");

                    TotalAmount += (Currency)_subtotal;
                }//if
            }//foreach
            // Only data rows are returned; the caller supplies the header row separately.
            return _output;
        }//GetChipsValuesList 

        #endregion
    }//VoucherChipsChange
}//WELVOLIA.Common
