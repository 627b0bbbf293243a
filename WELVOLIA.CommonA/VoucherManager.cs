/*
 * Shows, prints and audits cashier vouchers whose HTML is stored in the CASHIER_VOUCHERS table,
 * extending the common VoucherManager. For on-screen preview, LoadVouchers reads the rows with
 * GetVouchersFromId, joins them with GetVoucherHTML, rescales fonts and widths with
 * FontSetupPreview, and writes the result to a temp file that the WebBrowser opens. For printing,
 * Print wraps each row's HTML on its own, adapts it with FontSetup, and feeds it to HtmlPrinter
 * one item at a time. While it runs, it keeps progress and pause/cancel state in the shared
 * m_print_parameters. Audit records which vouchers were handled, and GetVoucherObject builds a
 * Voucher from one stored row.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Text;
using WELVOLIA.Common;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Forms;
using System.Threading;
using System.Drawing.Printing;
using Bralavia.Utilities;
using System.Collections.Generic;
using Bralavia.Database;
using Bralavia.Constants.Legacy;
using Bralavia.Logger;

namespace WELVOLIA.CommonA
{
  public class VoucherManager: WELVOLIA.Common.VoucherManager
  {

    #region Constants

    /// <summary>
    /// Queue limit for Print: it waits until HtmlPrinter holds fewer than this many items, so with
    /// 1 it waits for an empty queue before adding the next voucher.
    /// </summary>
    private const int PRINTER_MAX_QUEUE_ITEMS = 1;

    /// <summary>
    /// Base added to each ID_ constant in Audit to form the audit message id, e.g. 16000 + 1850 =
    /// 17850.
    /// </summary>
    private const Int32 COMMON_MODULE_GUI_PLAYER_TRACKING = 16000;

    private const Int32 ID_REPRINT_LIST = 1849;
    private const Int32 ID_CURRENT_VOUCHER = 1850;
    private const Int32 ID_VOUCHER_WITH_OPERATION = 1851;
    private const Int32 ID_VOUCHER = 1852;

    #endregion

    /// <summary>
    /// Load vouchers in WebBrowser.
    /// </summary>
    /// <param name="VoucherSourceP"></param>
    /// <param name="Ident"></param>
    /// <param name="CashierSource"></param>
    /// <param name="WebBrowser">WebBrowser where the vouchers are shown</param>
    /// <returns>OK</returns>
    public static Boolean LoadVouchers(VoucherSource VoucherSourceP, Int64 Ident, Boolean CashierSource, WebBrowser WebBrowser)
    {
      Boolean _ok;
      DataTable _vouchers;
      String _html;
      String _file_name;

      try
      {
        // The voucher query runs inside this transaction, and Commit is reached only on the path
        // that builds and shows the HTML.
        using (DB_TRX _trx = new DB_TRX())
        {
          _vouchers = VoucherManager.GetVouchersFromId(VoucherSourceP, Ident, _trx.SqlTransaction);
          // GetVouchersFromId returns null on a database error or an unknown source, and that is
          // reported as failure.
          if (_vouchers == null)
          {
            return false;
          }

          // An operation with no stored vouchers still counts as success; the browser shows a
          // centred notice instead of a file.
          if (_vouchers.Rows.Count == 0)
          {
            WebBrowser.DocumentText =
              @"<div style=""font: normal 14px arial"" width=""270"" align=""center""><B>" +
              Resource.String("STR_FRM_VOUCHER_REPRINT_OPERATION_WITHOUT_TICKETS") +
              @"</B></div>";

            return true;
          }

          _html = VoucherManager.GetVoucherHTML(_vouchers, CashierSource);
          _html = VoucherManager.FontSetupPreview(_html);
          // The prefix picks a fixed file name, so each call overwrites the previous preview of
          // the same kind, e.g. REPRINTVoucher.html for cashier previews.
          _file_name = VoucherManager.SaveHTMLVoucherOnFile(CashierSource ? "REPRINT" : "GUI_VB_", _html);

          // Navigate receives the path returned by SaveHTMLVoucherOnFile; if saving failed, that
          // path still points to the intended file name.
          WebBrowser.Navigate(_file_name);

          _trx.Commit();
        }

        return true;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;

    } //LoadVouchers

    /// <summary>
    /// Save HTML Voucher in temporal file
    /// </summary>
    /// <param name="Prefix"></param>
    /// <param name="VoucherHTML"></param>
    /// <returns></returns>
    public static String SaveHTMLVoucherOnFile(String Prefix, String VoucherHTML)
    {
      StreamWriter _sw;
      String _voucher_temp_file;
      String _file_prefix;
      String _path;

      _sw = null;
      // The name has no unique part, so repeated calls with the same prefix reuse one file in the
      // user's temp folder.
      _file_prefix = Prefix + "Voucher.html";
      _voucher_temp_file = _file_prefix;
      _path = Path.GetTempPath();
      // The helper file is created in the same temp folder as the HTML, before the HTML is
      // written.
      WELVOLIA.Common.VoucherManager.CreateJSFile(_path);

      try
      {
        _voucher_temp_file = Path.Combine(_path, _file_prefix);
        // FileMode.Create truncates an existing file, so no content from an older, longer voucher
        // remains.
        _sw = new StreamWriter(new FileStream(_voucher_temp_file, FileMode.Create, FileAccess.Write));
        _sw.BaseStream.Seek(0, SeekOrigin.Begin);
        _sw.Write(VoucherHTML);
      }
      catch (Exception _ex)
      {
        // Write errors are only logged; the caller still gets the full path and cannot tell that
        // the write failed.
        Log.Exception(_ex);
      }
      finally
      {
        // Close files
        if (_sw != null)
        {
          _sw.Close();
        }
      }

      // On success this is the full temp path; it is also returned unchanged when an exception
      // occurs after Path.Combine.
      return _voucher_temp_file;

    } // SaveHTMLVoucherOnFile

    /// <summary>
    /// Retrieve the HTML code of vouchers
    /// </summary>
    /// <param name="Ident"></param>
    /// <returns></returns>
    public static DataTable GetVouchersFromId(VoucherSource VoucherSourceP, Int64 Ident, SqlTransaction SqlTrx)
    {
      try
      {
        StringBuilder _sql;
        DataTable _dt_vouchers;
       
        _dt_vouchers = new DataTable("VOUCHERS");

        // Retrieve the HTML code of vouchers
        _sql = new StringBuilder();

        // Both queries put CV_HTML in the second column, and GetVoucherHTML and Print rely on that
        // by reading the HTML as row[1] and the id as row[0].
        switch (VoucherSourceP)
        {
          case VoucherSource.FROM_OPERATION:
            _sql.AppendLine("SELECT   CV_VOUCHER_ID ");
            _sql.AppendLine("       , CV_HTML ");
            _sql.AppendLine("       , CV_TYPE ");
            _sql.AppendLine("       , CV_SEQUENCE ");
            _sql.AppendLine("       , CV_M01_DEV ");
            _sql.AppendLine("       , CV_M01_BASE ");
            _sql.AppendLine("       , CV_M01_TAX1 ");
            _sql.AppendLine("       , CV_M01_TAX2 ");
            _sql.AppendLine("       , CV_M01_FINAL ");
            _sql.AppendLine("  FROM   CASHIER_VOUCHERS ");
            _sql.AppendLine(" WHERE   CV_OPERATION_ID = @pIdent ");
            // ORDER BY 1 sorts by CV_VOUCHER_ID, so an operation's vouchers come back in ascending
            // id order.
            _sql.AppendLine("ORDER BY 1 ");
            break;

          case VoucherSource.FROM_VOUCHER:
            _sql.AppendLine("SELECT   CV_VOUCHER_ID ");
            _sql.AppendLine("       , CV_HTML ");
            _sql.AppendLine("       , CV_SEQUENCE ");
            _sql.AppendLine("  FROM   CASHIER_VOUCHERS ");
            // This form selects only three columns, which is enough for GetVoucherObject, which
            // reads CV_HTML only.
            _sql.AppendLine(" WHERE   CV_VOUCHER_ID = @pIdent ");
            break;

          default:
            // Any other source value yields null, which callers treat the same as a query failure.
            return null;
        }

        using (SqlCommand _cmd = new SqlCommand(_sql.ToString(), SqlTrx.Connection, SqlTrx))
        {
          // Ident is bound as a BIGINT parameter rather than concatenated into the SQL text.
          _cmd.Parameters.Add("@pIdent", SqlDbType.BigInt).Value = Ident;

          using (SqlDataAdapter _da = new SqlDataAdapter(_cmd))
          {
            _da.Fill(_dt_vouchers);
          }
        }

        return _dt_vouchers;
      }
      catch (Exception ex)
      {
        Log.Exception(ex);
      }

      // Reached only after an exception, which has already been logged; a query with no matches
      // returns an empty table instead.
      return null;
    } //GetVouchersFromId

    /// <summary>
    /// Retrieve the vouchers by id, for printed and reprinted.
    /// </summary>
    /// <param name="voucherId"></param>
    /// <param name="SqlTrx"></param>
    /// <returns></returns>
    public static DataTable GetVoucherById(Int64 voucherId, SqlTransaction SqlTrx)
    {
      try
      {
        StringBuilder _sql;
        DataTable _dt_vouchers;

        _dt_vouchers = new DataTable("VOUCHERS");

        // Retrieve the voucher information.
        _sql = new StringBuilder();

        // TOP 1 with no ORDER BY returns a single row, and which row is not defined if several
        // share the id.
        _sql.AppendLine("SELECT TOP 1  cv_voucher_id                  "); 
        _sql.AppendLine("             ,cv_datetime                    ");
        _sql.AppendLine("             ,cv_session_id                  ");
        _sql.AppendLine("             ,cv_user_id                     ");
        _sql.AppendLine("             ,cv_cashier_id                  ");
        _sql.AppendLine("             ,cv_user_name                   ");
        _sql.AppendLine("             ,cv_cashier_name                ");
        _sql.AppendLine("             ,cv_html                        ");
        _sql.AppendLine("             ,cv_type                        ");
        _sql.AppendLine("             ,cv_amount                      ");
        _sql.AppendLine("             ,cv_account_id                  ");
        _sql.AppendLine("             ,cv_operation_id                ");
        _sql.AppendLine("             ,cv_sequence                    ");
        _sql.AppendLine("             ,cv_mode                        ");
        _sql.AppendLine("             ,cv_m01_dev                     ");
        _sql.AppendLine("             ,cv_m01_base                    ");
        _sql.AppendLine("             ,cv_m01_tax1                    ");
        _sql.AppendLine("             ,cv_m01_tax2                    ");
        _sql.AppendLine("             ,cv_m01_final                   ");
        _sql.AppendLine("             ,cv_m01_cancelled_sequence      ");
        _sql.AppendLine("             ,cv_m01_tax3                    ");
        _sql.AppendLine("             ,cv_m01_tax4                    ");
        _sql.AppendLine("             ,cv_m01_tax5                    ");
        _sql.AppendLine("             ,cv_venue_id                    ");                       
        _sql.AppendLine("FROM CASHIER_VOUCHERS                        ");
        _sql.AppendLine("WHERE CV_VOUCHER_ID = @voucherId             ");

        using (SqlCommand _cmd = new SqlCommand(_sql.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _cmd.Parameters.Add("@voucherId", SqlDbType.BigInt).Value = voucherId;

          using (SqlDataAdapter _da = new SqlDataAdapter(_cmd))
          {
            _da.Fill(_dt_vouchers);
          }

          // If no row matches, this returns an empty table with the selected columns; null is
          // returned only after an exception.
          return _dt_vouchers;
        }
        
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return null;
    } //GetVoucherById

    /// <summary>
    /// Merge DataTable vouchers in a HTML string
    /// </summary>
    /// <param name="Vouchers"></param>
    /// <param name="CashierSource"></param>
    /// <returns></returns>
    private static String GetVoucherHTML(DataTable Vouchers, Boolean CashierSource)
    {
      string _final_html;
      int _count;  
      string _color;

      // Separators are invisible in cashier previews and drawn in black otherwise, using the same
      // 12-pixel rule.
      _color = CashierSource ? "Transparent" : "Black";

      try
      {
        _final_html = "<table>\n";
        _count = 1;

        foreach(DataRow _row in Vouchers.Rows)
        {
          // Rows whose HTML is DBNull, null or empty produce no output, but they still advance
          // _count below.
          if (_row[1] != DBNull.Value && _row[1] != null && (string)_row[1] != "")
          {
            _final_html += "<tr><td>\n" + _row[1] + "</td></tr>\n";
 
            // A separator follows every non-empty voucher except the one in the last row. For
            // example, with 3 rows the separators follow rows 1 and 2. If row 3 is empty, the
            // separator after row 2 still appears with nothing after it.
            if (_count < Vouchers.Rows.Count)
            {
              _final_html += "<tr><td>\n" + "<hr color='" + _color + "' noshade size='12'>\n" + "</td></tr>\n";
            }
          }
          _count = _count + 1;
        }
        _final_html += "</table>";

        return _final_html;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return null;

    } //GetVoucherHTML

    /// <summary>
    /// Print a list of vouchers
    /// </summary>
    /// <param name="Vouchers"></param>
    /// <param name="LastPrintedVoucherId"></param>
    /// <param name="VoucherBrowser"></param>
    /// <param name="PrintParams"></param>
    /// <param name="Trx"></param>
    /// <returns></returns>
    public static void Print(DataTable Vouchers,
                             Int64 LastPrintedVoucherId,
                             WebBrowser VoucherBrowser,
                             ref PrintParameters PrintParams,
                             SqlTransaction Trx)
    {
      // Callers that omit the flag are treated as reprints, so the reprint text may be added.
      Print(Vouchers, LastPrintedVoucherId, VoucherBrowser, ref PrintParams, Trx, true);
    }

    public static void Print(DataTable Vouchers, 
                             Int64 LastPrintedVoucherId, 
                             WebBrowser VoucherBrowser, 
                             ref PrintParameters PrintParams,
                             SqlTransaction Trx, 
                             Boolean Reprint)
    {
      // Printing is skipped only when the voucher-print setting is off and this is not an allowed
      // reprint. For example, with printing off, Reprint true and Cashier.Voucher/Reprint true, it
      // proceeds.
      if (!VoucherBusinessLogic.GetPrintVoucher() && (!Reprint || !GeneralParam.GetBoolean("Cashier.Voucher", "Reprint", true)))
      {
        return;
      }

      Int64 _id;
      String _voucher;
      String _path;
      WebBrowser _wb;
      String _html;
      String _html_body;
      String _hidden_reprint_text;
      int _ticks;

      _wb = null;
      _path = "";

      // The caller's parameters become the shared state that pause and cancel requests are read
      // from while the loop below yields to the UI.
      m_print_parameters = PrintParams;
      Voucher.PageSetup();

      try
      {
        m_print_parameters.m_printing  = true;
        // The total counts every row, including empty ones and those skipped as already printed,
        // so m_current can finish below m_total.
        m_print_parameters.m_total     = Vouchers.Rows.Count;
        m_print_parameters.m_current   = 0;

        foreach (DataRow _row in Vouchers.Rows)
        {
          // Column 0 must hold a non-null Int64 voucher id; this matches the CV_VOUCHER_ID column
          // of the queries above.
          _id      = (Int64)_row[0];
          _voucher = _row[1] as String;

          if (!String.IsNullOrEmpty(_voucher))
          {
            // The caller's last-printed id allows resuming. For example, with LastPrintedVoucherId
            // 10 and ids 9, 10 and 11, only 11 is printed; 0 or below prints all rows.
            if (LastPrintedVoucherId > 0 && _id <= LastPrintedVoucherId)
            { 
              continue;
            }

            // While paused, the UI keeps pumping messages; a cancel issued during the pause ends
            // the method, and the finally block clears the flags.
            while (m_print_parameters.m_pause)
            {
              Thread.Sleep(10);
              Application.DoEvents();

              if (m_print_parameters.m_cancel)
              {
                return;
              }
            }

            _wb = new WebBrowser();

            _html = "<table>\n";
            _html += "<tr><td>\n" + _voucher + "</td></tr>\n";

            // For reprints, the configured text fills the HIDDEN_REPRINT_TEXT placeholder when the
            // voucher has one; otherwise it is appended as an extra row.
            if (Reprint)
            {
              // Html Encode the reprint text.
              _hidden_reprint_text = Misc.ReadGeneralParams("Cashier.Voucher", "ReprintText");
              if (!String.IsNullOrEmpty(_hidden_reprint_text))
              {
                if (_html.Contains("<div id=\"HIDDEN_REPRINT_TEXT\"></div>"))
                {
                  _html_body = "<table border=\"0\" cellpadding=\"0\" cellspacing=\"0\" width=\"100%\">\n";
                  // Only this branch HTML-encodes the text before inserting it; the appended-row
                  // branch below inserts it as it is read.
                  _html_body += "<tr><td align=\"center\"><br/><b>" + System.Web.HttpUtility.HtmlEncode(_hidden_reprint_text) + "</b><br/><br/></td></tr>\n";
                  _html_body += "</table>";

                  _html = _html.Replace("<div id=\"HIDDEN_REPRINT_TEXT\"></div>", _html_body);
                }
                else
                {
                  _html += "<tr><td align='center'><br/><b>" + _hidden_reprint_text + "</b></td></tr>\n";
                }
              }
            }

            _html += "</table>";

            // Font and width rewriting depends on the default printer's name; see FontSetup.
            _html = FontSetup(_html);

            HtmlPrinter.AddHtml(_html);

            m_print_parameters.m_current = m_print_parameters.m_current + 1;

            // CHECK: MinTime + Queued Items
            _ticks = Tools.GetTickCount();
            // Each voucher waits at least 500 ticks, as measured by Tools, and until the printer
            // queue drops below PRINTER_MAX_QUEUE_ITEMS. Messages keep being pumped and cancel is
            // checked on every pass.
            while (Tools.GetElapsedTicks(_ticks) < 500 || HtmlPrinter.EnqueuedItems() >= PRINTER_MAX_QUEUE_ITEMS)
            {
              Thread.Sleep(10);
              Application.DoEvents();

              if (m_print_parameters.m_cancel)
              {
                return;
              }
            }              
          }
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }
      finally
      {
        if (_wb != null)
        {
          _wb = null;
        }
        // The flags are reset on normal end, on cancel and on error alike, so the next Print
        // starts unpaused and uncancelled.
        m_print_parameters.m_printing = false;
        m_print_parameters.m_pause    = false;
        m_print_parameters.m_cancel   = false;

        try
        {
          // Any exception from the delete is ignored.
          File.Delete(_path);
        }
        catch
        {
        }
      }

    } //Print

    public static String FontSetup(String HtmlDoc)
    {
      string _font = "";
      String _printer_name;
      String _html;
      Int32 _font_size = 12;
      Int32 _font_width = 255;

      _html = HtmlDoc;

      try
      {
        PrintDocument _pd = new PrintDocument();
        // The name of the default printer is upper-cased so the comparisons below are
        // case-insensitive.
        _printer_name = _pd.PrinterSettings.PrinterName.ToUpper();

        // FW 2020E Printer doesn't accept double size, so put a new way to choose the correct font size and width.
        if (_printer_name.Contains("CUSTOM_SIZE"))
        {
          _font_size  = GeneralParam.GetInt32("Cashier.Voucher", "PrinterCustomSize.Size", 12);
          _font_width = GeneralParam.GetInt32("Cashier.Voucher", "PrinterCustomSize.Width", 255);
        }

        // HTML for printers not in this list is returned unchanged.
        if (_printer_name == "VENDOR THERMAL PRINTER" ||
            _printer_name == "POS-X THERMAL PRINTER" ||
            _printer_name.Contains("TSP100") ||
            _printer_name.Contains("CUSTOM_SIZE"))
        {
          _font = "table {font: normal " + _font_size.ToString() + "px arial}";
          // Only the exact 14px and width-270 spellings are replaced, in both the one-line and the
          // CRLF-indented CSS forms; other sizes pass through unchanged.
          _html = _html.Replace("table {font: normal 14px arial}", _font);

          _font = "table {\r\n        font: normal " + _font_size.ToString() + "px arial;\r\n";
          _html = _html.Replace("table {\r\n        font: normal 14px arial;\r\n", _font);

          _font = "width=\"" + _font_width.ToString() + "\"";
          _html = _html.Replace("width=\"270\"", _font);

          _font = "width='" + _font_width.ToString() + "'";
          _html = _html.Replace("width='270'", _font);
        }

      }
      catch
      {
      }

      return _html;
    } //FontSetup

    public static String FontSetupPreview(String HtmlDoc)
    {
      StringBuilder _html;
      Int32 _font_size = 12;
      Int32 _font_width = 255;

      _html = new StringBuilder(HtmlDoc);

      try
      {
        // Unlike FontSetup, the preview always uses the configured size and width, whatever the
        // default printer is.
        _font_size = GeneralParam.GetInt32("Cashier.Voucher", "PrinterCustomSize.Size", 12);
        _font_width = GeneralParam.GetInt32("Cashier.Voucher", "PrinterCustomSize.Width", 255);

        // The 14, 11 and 12 px one-line rules are all set to the configured size, e.g. 12 with the
        // defaults.
        _html.Replace("table {font: normal 14px arial}", "table {font: normal " + _font_size.ToString() + "px arial}");
        _html.Replace("table {font: normal 11px arial}", "table {font: normal " + _font_size.ToString() + "px arial}");
        _html.Replace("table {font: normal 12px arial}", "table {font: normal " + _font_size.ToString() + "px arial}");
        
        // Multi-line rules are matched by exact indentation, and three indent widths are covered;
        // any other spacing is left unchanged.
        _html.Replace("table {\r\n        font: normal 14px arial", "table {\r\n        font: normal " + _font_size.ToString() + "px arial");
        _html.Replace("table {\r\n      font: normal 14px arial", "table {\r\n      font: normal " + _font_size.ToString() + "px arial");
        _html.Replace("table {\r\n            font: normal 14px arial", "table {\r\n            font: normal " + _font_size.ToString() + "px arial");
        
        // The 270, 265 and 255 widths, in double- or single-quoted form, all become the configured
        // width.
        _html.Replace("width=\"270\"", "width=\"" + _font_width.ToString() + "\"");
        _html.Replace("width='270'", "width='" + _font_width.ToString() + "'");
        _html.Replace("width=\"265\"", "width=\"" + _font_width.ToString() + "\"");
        _html.Replace("width=\"255\"", "width=\"" + _font_width.ToString() + "\"");
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      // After an error, the text is returned with whichever replacements had already run.
      return _html.ToString();
    } //FontSetupPreview

    /// <summary>
    /// Save a list of vouchers to audit
    /// </summary>
    /// <param name="Vouchers"></param>
    /// <param name="GuiId"></param>
    /// <param name="UserId"></param>
    /// <param name="UserName"></param>
    /// <param name="ComputerName"></param>
    /// <returns></returns>
    public static Boolean Audit(List<AuditInfo> Vouchers, ENUM_GUI GuiId, Int32 UserId, String UserName, String ComputerName)
    {

      Auditor _curr_audit;
      Int32 _values_description;
      String _voucher_id;
      String _account_id;

      // An empty list writes no audit and returns false.
      if (Vouchers.Count < 1)
      {
        return false;
      }

      // One Auditor collects every entry, and Notify sends them together at the end.
      _curr_audit = new Auditor(41);

      // A single voucher becomes the audit name itself; several vouchers become one field each,
      // under a reprint-list name.
      if (Vouchers.Count == 1)
      {
        _values_description = ID_CURRENT_VOUCHER;
        _voucher_id = Vouchers[0].Id.ToString();
        _account_id = Vouchers[0].AccountId.ToString();
        
        // The message id depends on the data. With an operation name it is ID_CURRENT_VOUCHER.
        // Without one it is ID_VOUCHER_WITH_OPERATION, or ID_VOUCHER when AccountId is 0, in which
        // case the account is blanked. For example, no name and account 0 gives 16000 + 1852 =
        // 17852.
        if (String.IsNullOrEmpty(Vouchers[0].OperationName))
        {
          _values_description = ID_VOUCHER_WITH_OPERATION;
          if (Vouchers[0].AccountId == 0)
          {
            _values_description = ID_VOUCHER;
            _account_id = string.Empty;
          }
        }
        _curr_audit.SetName(COMMON_MODULE_GUI_PLAYER_TRACKING + _values_description, _voucher_id, _account_id, Vouchers[0].OperationName, "", "");
      }
      else
      {
        foreach (AuditInfo _voucher in Vouchers)
        {
          _values_description = ID_CURRENT_VOUCHER;
          _voucher_id = _voucher.Id.ToString();
          _account_id = _voucher.AccountId.ToString();
          
          if (String.IsNullOrEmpty(_voucher.OperationName))
          {
            _values_description = ID_VOUCHER_WITH_OPERATION;
            if (_voucher.AccountId == 0)
            {
              _values_description = ID_VOUCHER;
              _account_id = string.Empty;
            }
          }
          // Each voucher is added as a field using the same id selection as the single-voucher
          // case.
          _curr_audit.SetField(COMMON_MODULE_GUI_PLAYER_TRACKING + _values_description, _voucher_id, _account_id, _voucher.OperationName, "", "");
        }

        // The list entry carries no values of its own; the voucher details are in the fields added
        // above.
        _curr_audit.SetName(COMMON_MODULE_GUI_PLAYER_TRACKING + ID_REPRINT_LIST, "", "", "","","");
      }

      // The result of Notify is returned as the outcome of the whole audit.
      return _curr_audit.Notify(GuiId, UserId, UserName, ComputerName);
    } // Audit

    /// <summary>
    /// Build Voucher object using the voucher id
    /// </summary>
    /// <param name="VoucherId"></param>
    /// <param name="Trx"></param>
    /// <returns></returns>
    public static Voucher GetVoucherObject(Int64 VoucherId, SqlTransaction Trx)
    {
      // With no operation code given, the voucher is built with OperationCode.NOT_SET.
      return GetVoucherObject(VoucherId, OperationCode.NOT_SET, Trx);
    }

    /// <summary>
    /// Build Voucher object using the voucher id
    /// </summary>
    /// <param name="VoucherId"></param>
    /// <param name="operationCode"></param>
    /// <param name="Trx"></param>
    /// <returns></returns>
    public static Voucher GetVoucherObject(Int64 VoucherId, OperationCode operationCode, SqlTransaction Trx)
    {
      DataTable _dt_vouchers = new DataTable();
      Voucher _voucher;
      // The Voucher is created before the lookup with PrintMode.Print and the given transaction.
      _voucher = new Voucher(PrintMode.Print, operationCode, Trx);

      try
      {
        // This lookup uses the short voucher query, which is enough because only CV_HTML is copied
        // into the object.
        _dt_vouchers = GetVouchersFromId(VoucherSource.FROM_VOUCHER, VoucherId, Trx);

        //If we have found the voucher...
        if (_dt_vouchers.Rows.Count == 1)
        {
          // Only the stored HTML is loaded into the object; other voucher columns are not read
          // here.
          _voucher.VoucherHTML = _dt_vouchers.Rows[0]["CV_HTML"].ToString();
          return _voucher;
        }

      }
      catch (Exception ex)
      {
        // Errors are logged, and null is returned just as when the voucher is not found.
        Log.Exception(ex);
      }

      return null;
    }

  }
}
