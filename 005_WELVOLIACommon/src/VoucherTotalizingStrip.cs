/*
 * Builds the cashier totalizing strip, listing the pinpad card transactions of one cashier
 * session. The constructor loads the template, and LoadVoucherResources fills the general data,
 * the voucher type, the title, and a session line with the session's start time. It then sets two
 * HTML parameters: a fixed header row and one body row per transaction row in the DataTable.
 */
namespace WELVOLIA.Common
{
  using System;
  using System.Data;
  using System.Data.SqlClient;
  using System.Text;

  public class VoucherTotalizingStrip : Voucher
  {
    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="Pinpad_Trans"></param>
    /// <param name="CashierSessionDatetime"></param>
    /// <param name="Mode"></param>
    /// <param name="Trx"></param>
    public VoucherTotalizingStrip(DataTable Pinpad_Trans, DateTime CashierSessionDatetime, PrintMode Mode, SqlTransaction Trx)
      : base(Mode, Trx)
    {
      LoadVoucher("VoucherTotalizingStrip");
      LoadVoucherResources(Pinpad_Trans, CashierSessionDatetime);
    }

    /// <summary>
    /// Loads voucher's resources.
    /// </summary>
    /// <param name="Pinpad_Trans"></param>
    /// <param name="CashierSessionDatetime"></param>
    private void LoadVoucherResources(DataTable Pinpad_Trans, DateTime CashierSessionDatetime)
    {
      String _str_tmp;
      StringBuilder _header;
      StringBuilder _body;
      String _voucher_title;

      _str_tmp = string.Empty;
      _header = new StringBuilder();
      _body = new StringBuilder();
      

      // General data is loaded before CV_TYPE is set, so that value is the one left on the
      // voucher.
      LoadVoucherGeneralData(true);

      
      // The base constructor here takes no voucher type, so the type is set explicitly as
      // Totalizing.
      SetValue("CV_TYPE", (Int32)CashierVoucherType.Totalizing);

      _str_tmp = Resource.String("STR_CASHIER_TOTALIZING_STRIP");
      AddString("STR_TOTALIZING_STRIP_TITLE", _str_tmp);

      // The format "dd/MM/yyyy H:mm" gives a zero-padded day and month, a four-digit year and an
      // unpadded 24-hour hour, for example "07:05" at 7:05 shown as "7:05".
      _voucher_title = Resource.String("STR_VOUCHER_CASH_DESK_OPEN_TITLE") + ": " + CashierSessionDatetime.ToString("dd/MM/yyyy H:mm");

      AddString("STR_TOTALIZING_STRIP_SESSION_NAME", _voucher_title);

      // The header cells are localized captions for date, reference, amount and card, in the same
      // column order as the body rows.
      _header.AppendLine("	<tr>  ");
      _header.AppendLine("    <td align='center' width='25%'>" + Resource.String("STR_FRM_CONTAINER_EVENTS_DATAGRID_HEADER_DATE") + "</td>");
      _header.AppendLine("    <td align='center' width='30%'>" + Resource.String("STR_HEADER_VOUCHER_REFERENCE") + "</td>");
      _header.AppendLine("    <td align='center' width='25%'>" + Resource.String("STR_HEADER_VOUCHER_AMOUNT") + "</td>");
      _header.AppendLine("    <td align='center' width='25%'>" + Resource.String("STR_HEADER_VOUCHER_CARD") + "</td>");
      _header.AppendLine("	</tr>  ");

      //Set Totalizing Header

      this.SetParameterValue("@VOUCHER_TOTALIZING_HEADER", _header.ToString());


      // An empty table gives an empty body, and the header alone is printed.
      foreach (DataRow _row in Pinpad_Trans.Rows)
      {
        _body.AppendLine("	<tr>  ");
        // PT_CREATED goes through its string form, is converted to local time, and only the hour
        // and minute are shown.
        _body.AppendLine("    <td align='center' width='25%'>" + Format.DBDatetimeToLocalDateTime(_row["PT_CREATED"].ToString()).ToString("H:mm") + "</td>");
        _body.AppendLine("    <td align='center' width='25%'>" + _row["PT_REFERENCE"] + "</td>");
        // The amount is parsed from its string form and rounded to two places with the default
        // to-even rule, so 12.345 becomes 12.34 and 12.355 becomes 12.36. It is then shown in the
        // current culture's currency format.
        _body.AppendLine("    <td align='center' width='25%'>" + decimal.Round(decimal.Parse(_row["PT_TOTAL_AMOUNT"].ToString()), 2).ToString("C") + "</td>");
        // Any asterisks are removed and the digits are left-padded with '*' to eight characters,
        // so "****1234" prints as "****1234" and "123456" as "**123456". Values of eight or more
        // digits print unmasked.
        _body.AppendLine("    <td align='center' width='25%'>" + _row["PT_CARD_NUMBER"].ToString().Replace("*", string.Empty).PadLeft(8, '*') + "</td>");
        _body.AppendLine("	</tr>  ");
      }
            
      //Set Totalizing Body
      this.SetParameterValue("@VOUCHER_TOTALIZING_BODY", _body.ToString());
    } // LoadVoucherResources
  }
}
