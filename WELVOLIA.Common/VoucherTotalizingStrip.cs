//------------------------------------------------------------------------------
// 
//   MODULE NAME: VoucherTotalizingStrip.cs
// 
//   DESCRIPTION: Class to generate Totalizing Strip Voucher
// 
//-------------------------------------------------------------

using System;
using System.Drawing.Imaging;
using System.Data.SqlClient;
using System.Text;
using System.Data;
using WELVOLIA.Common;
using System.Web;
using Bralavia.Enums;

namespace WELVOLIA.Common
{
  /// <summary>
  /// Voucher that lists the pinpad card transactions of one cashier session in a four-column table:
  /// time, reference, amount and card.
  /// </summary>
  public class VoucherTotalizingStrip : WELVOLIA.CommonA.Voucher
  {
    #region Constructor
    /// <summary>
    /// The template is loaded before LoadVoucherResources writes anything into it.
    /// </summary>
    public VoucherTotalizingStrip(DataTable Pinpad_Trans, DateTime CashierSessionDatetime, PrintMode Mode, SqlTransaction Trx)
      : base(Mode, Trx)
    {
      LoadVoucher("VoucherTotalizingStrip");
      LoadVoucherResources(Pinpad_Trans, CashierSessionDatetime);
    }
    #endregion

    #region private

    /// <summary>
    /// Fills the general data, the movement type, the title, the session line and then the header
    /// and body tables. Pinpad_Trans must have the columns PT_CREATED, PT_REFERENCE,
    /// PT_TOTAL_AMOUNT and PT_CARD_NUMBER.
    /// </summary>
    private void LoadVoucherResources(DataTable Pinpad_Trans, DateTime CashierSessionDatetime)
    {
      StringBuilder _str_voucher_totalizing_header;
      StringBuilder _str_voucher_totalizing_body;
      String _str_total;
      
      _str_voucher_totalizing_header = new StringBuilder();
      _str_voucher_totalizing_body = new StringBuilder();

      _str_total = String.Empty;


      //
      // Load General voucher data
      //
      LoadVoucherGeneralData(true, false);
      // The movement type is set after the general data has been loaded.
      SetValue("CV_TYPE", CASHIER_MOVEMENT.TOTALIZING_STRIP);
      
      _str_total =  Resource.String("STR_CASHIER_TOTALIZING_STRIP");

      //title
      AddString("STR_TOTALIZING_STRIP_TITLE", _str_total);

      //Cashier Session Datetime
      AddString("STR_TOTALIZING_STRIP_SESSION_NAME", Resource.String("STR_VOUCHER_CASH_DESK_OPEN_TITLE") + ": " + CashierSessionDatetime.ToString("dd/MM/yyyy H:mm"));

      // The header is a single row of four localized column titles.
      _str_voucher_totalizing_header.AppendLine("	<tr>  ");
      _str_voucher_totalizing_header.AppendLine("    <td align='center' width='25%'>" + Resource.String("STR_FRM_CONTAINER_EVENTS_DATAGRID_HEADER_DATE") + "</td>");
      _str_voucher_totalizing_header.AppendLine("    <td align='center' width='30%'>" + Resource.String("STR_HEADER_VOUCHER_REFERENCE") + "</td>");
      _str_voucher_totalizing_header.AppendLine("    <td align='center' width='25%'>" + Resource.String("STR_HEADER_VOUCHER_AMOUNT") + "</td>");
      _str_voucher_totalizing_header.AppendLine("    <td align='center' width='25%'>" + Resource.String("STR_HEADER_VOUCHER_CARD") + "</td>");
      _str_voucher_totalizing_header.AppendLine("	</tr>  ");

      SetParameterValue("@VOUCHER_TOTALIZING_HEADER", _str_voucher_totalizing_header.ToString());
      
      // Writes one row per transaction. An empty table leaves the body as an empty string, so only
      // the header prints.
      foreach (DataRow _row in Pinpad_Trans.Rows)
      {
        _str_voucher_totalizing_body.AppendLine("	<tr>  ");
        // The created value is turned into text, passed through Format.DBDatetimeToLocalDateTime,
        // and printed as hour and minutes only, for example 14:05.
        _str_voucher_totalizing_body.AppendLine("    <td align='center' width='25%'>" + Format.DBDatetimeToLocalDateTime(_row["PT_CREATED"].ToString()).ToString("H:mm") + "</td>");
        _str_voucher_totalizing_body.AppendLine("    <td align='center' width='25%'>" + _row["PT_REFERENCE"] + "</td>");
        // The amount text is parsed with the current culture, rounded to two places with
        // Decimal.Round's default banker's rounding (12.345 becomes 12.34), and printed in the
        // current culture's currency format.
        _str_voucher_totalizing_body.AppendLine("    <td align='center' width='25%'>" + Decimal.Round(Decimal.Parse(_row["PT_TOTAL_AMOUNT"].ToString()), 2).ToString("C") + "</td>");
        // Every '*' is removed and the result is left-padded with '*' to eight characters. "1234"
        // and "****1234" both come out as "****1234", and a value of eight or more characters
        // keeps all its digits.
        _str_voucher_totalizing_body.AppendLine("    <td align='center' width='25%'>" + _row["PT_CARD_NUMBER"].ToString().Replace("*", String.Empty).PadLeft(8, '*') + "</td>");
        _str_voucher_totalizing_body.AppendLine("	</tr>  ");
      }
      

      SetParameterValue("@VOUCHER_TOTALIZING_BODY", _str_voucher_totalizing_body.ToString());
    } // LoadVoucherResources

    #endregion
  }
}
