/*
 * Turns cashier vouchers into HTML and sends them to print, or joins them into a single preview
 * file. The list printer loops round-robin over the vouchers: each pass prints one pending copy of
 * each voucher, then waits and checks for pause or cancel. It repeats until no copies remain. The
 * single-voucher printer adds reprint text to copies and passes the HTML to HtmlPrinter. Vouchers
 * can also be loaded by id from CASHIER_VOUCHERS, grouped by operation, or printed on a
 * BackgroundWorker through a shared static list.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Threading;
using System.Collections;
using System.ComponentModel;


namespace WELVOLIA.Common
{
  public static class VoucherPrint
  {
    /// <summary>
    /// Holds the list for the background worker between Print(list, true) and PrintVouchers; it is
    /// overwritten on every call to Print(list, bool).
    /// </summary>
    private static ArrayList m_vouchers_list = null;
    
    /// <summary>
    /// Puts each voucher's HTML in its own table row, with a separator row between vouchers but not
    /// after the last. For example, three vouchers give three rows and two separators. The HTML is
    /// saved under "REPRINT", and the returned file name comes from SaveHTMLVoucherOnFile.
    /// </summary>
    public static string GenerateFileForPreview(ArrayList VouchersList)
    {
      string _html;
      string _file_name;
      int _i;
      _html = "<table>\n";
      _i = 1;
      foreach (Voucher _vou in VouchersList)
      {
        _html += "<tr><td>\n";
        _html += _vou.VoucherHTML;
        _html += "</td></tr>\n";
        // _i counts from 1, so this is false only for the last voucher.
        if (_i < VouchersList.Count)
        {
          _html += "<tr><td>\n<hr color='" + CashierStyle.Colors.HexConverter(CashierStyle.Colors.m_colors_dic[CashierStyle.Colors.ENUM_COLORS.HEX_E3E7E9]) + "' noshade size='12'>\n</td></tr>\n";
        }
        _i++;
      }

      _html += "</table>";

      _html = VoucherManager.FontSetupPreview(_html);

      _file_name = VoucherManager.SaveHTMLVoucherOnFile("REPRINT", _html);

      return _file_name;
    }

    /// <summary>
    /// Make Voucher
    /// </summary>
    /// <param name="VouchersList">Vouchers List</param>

    public static void Print(ArrayList VouchersList)
    {
      PrintParameters _print_params = new PrintParameters();

      Print(VouchersList, ref _print_params);
    } // Print

    /// <summary>
    /// Make Voucher
    /// </summary>
    /// <param name="VouchersList">Vouchers List</param>
    /// <param name="PrintParameters">Print Parameters</param>

    public static void Print (ArrayList VouchersList, ref PrintParameters PrintParameters)
    {
      int _idx;
      bool _again;
      int _total_timeout = 0;
      bool _first_time;

      Voucher _voucher;

      _first_time = true;

      if ( PrintParameters == null )
      {
        PrintParameters = new PrintParameters();
      }

      try
      {
        PrintParameters.m_printing = true;
        // m_total is the number of vouchers, but m_current goes up once per printed copy.
        PrintParameters.m_total = VouchersList.Count;
        PrintParameters.m_current = 0;

        int.TryParse(Environment.GetEnvironmentVariable("LKS_WITEK_WAIT_PRINTER"), out _total_timeout);

        _again = true;

        // Each pass prints at most one copy per voucher, so copies come out interleaved. With A
        // needing 2 copies and B needing 1, the order is A, B, then A.
        while ( _again ) 
        {
          _again = false;
          for (_idx = 0; _idx < VouchersList.Count; _idx++) 
          {

            _voucher = (Voucher) VouchersList[_idx];

            // Application.DoEvents keeps the UI responsive while paused; a cancel during the pause
            // ends printing at once.
            while ( PrintParameters.m_pause )
            {
              Thread.Sleep (10);
              Application.DoEvents();

              if ( PrintParameters.m_cancel )
              {
                return;
              }
            }

            if ( _voucher.NumPendingCopies > 0 )
            {
              if ( _total_timeout > 0 )
              {
              }

              _first_time = false;

              // A copy counts as a reprint once NumPendingCopies is no longer equal to PrintCopy.
              // With PrintCopy 2, the first print sees 2 == 2 and is the original. The next pass
              // sees 1 and prints a reprint.
              Print (_voucher, _voucher.NumPendingCopies != _voucher.m_voucher_params.PrintCopy);
              PrintParameters.m_current++;

              _voucher.NumPendingCopies--;

              // Wait for printer reply!
              int _tick0;
              _tick0 = Misc.GetTickCount();

              // Waits about 500 ticks after each copy, still pumping messages and checking for
              // cancel.
              while ( Misc.GetElapsedTicks (_tick0) < 500 )
              {
                Thread.Sleep(10);
                Application.DoEvents();

                if ( PrintParameters.m_cancel )
                {
                  return;
                }
              }
            }

            // Any voucher with copies left forces another pass over the whole list.
            if ( _voucher.NumPendingCopies > 0 )
            {
              _again = true;
            }
          }
        } // While again

        return;
      }
      catch ( Exception Ex )
      {
        Log.Exception(Ex);

        return;
      }
      finally 
      {
        PrintParameters.m_printing = false;
        PrintParameters.m_pause = false;
        PrintParameters.m_cancel = false;
      }
    } //Print

    /// <summary>
    /// Make voucher
    /// </summary>
    /// <param name="VoucherInstance">Voucher Instance</param>
    public static void Print (Voucher VoucherInstance)
    {
      // Wraps the voucher in a one-item list, so it follows the same copy, pause and wait path
      // with a fresh PrintParameters.
      Print(new ArrayList { VoucherInstance });
    } // Print

    /// <summary>
    /// Make Voucher
    /// </summary>
    /// <param name="VoucherInstance">Voucher Instance</param>
    public static void Print (Voucher VoucherInstance, Boolean IsCopy)
    {
      string _formatted_voucher;
      // This removal happens before the original HTML is saved, so the finally block does not
      // restore the placeholder.
      VoucherInstance.VoucherHTML = VoucherInstance.VoucherHTML.Replace("@VOUCHER_OPERATION_ID<br>", "");

      if (!VoucherInstance.PrintVoucher)
      {
        return;
      }

      Voucher.PageSetup();

      string _voucher_html_original;

      WebBrowser _web_browser;
      string _reprint_text;

      // The unmodified HTML is kept so the reprint wrapper is not added again on each later copy.
      _voucher_html_original = VoucherInstance.VoucherHTML;
      _web_browser = null;

      try
      {
        // Changes in Reprint voucher {{
        if (IsCopy)
        {
          _reprint_text = Misc.ReadGeneralParams("Cashier.Voucher", "ReprintText");
          // An empty or missing ReprintText general parameter leaves copies looking like the
          // original.
          if (!string.IsNullOrEmpty(_reprint_text))
          {
            string _voucher_reprint;
              _voucher_reprint = "<table>\n<tr><td>\n" + VoucherInstance.VoucherHTML + "</td></tr>";
            _voucher_reprint += "<tr><td align='center'><br/><b>" + _reprint_text + "</b></td></tr>\n</table>";

            VoucherInstance.VoucherHTML = _voucher_reprint;
          }
        }
        // Changes in Reprint voucher }}

        _formatted_voucher = VoucherManager.FontSetup(VoucherInstance.VoucherHTML);
        HtmlPrinter.AddHtml(_formatted_voucher);

        
      }
      finally
      {
        if (_web_browser != null)
        {
          _web_browser = null;
        }

        // Restoring here keeps the voucher reusable even if FontSetup or AddHtml throws.
        VoucherInstance.VoucherHTML = _voucher_html_original;
      } // finally
    } //Print

    /// <summary>
    /// Print Vouchers
    /// </summary>
    /// <param name="VouchersList">Vouchers List</param>
    /// <param name="IsBackground">Is Background Flag</param>
    public static void Print(ArrayList VouchersList, Boolean IsBackground)
    {
      if (IsBackground)
      {
        // The worker reads the list through the static field, so a second call before it runs
        // replaces the list it prints.
        m_vouchers_list = VouchersList;
        BackgroundWorker _background_workers = new BackgroundWorker();
        _background_workers.DoWork += new DoWorkEventHandler(PrintVouchers);
        _background_workers.RunWorkerAsync();
      }
      else
      {
        // Clears the field so a later worker run finds nothing left from this call.
        m_vouchers_list = null;
        Print(VouchersList);
      } // is not background
    } // Print

    /// <summary>
    /// Execute the browser print method
    /// </summary>
    /// <param name="o"></param>
    /// <param name="e"></param>
    private static void PrintVouchers (Object o, DoWorkEventArgs e)
    {
      // A null list, set by a synchronous call in between, makes the worker do nothing.
      if (m_vouchers_list != null)
      {
        Print(m_vouchers_list);
      }

    } // PrintVouchers
    /// <summary>
    /// Prints a voucher by its id
    /// </summary>
    /// <param name="voucherID">Voucher ID</param>
    public static void Print(long voucherID)
    {
      Print(voucherID, OperationCode.NOT_SET);
    } // Print

    /// <summary>
    /// Prints a voucher by its id and operation code
    /// </summary>
    /// <param name="voucherID">Voucher ID</param>
    public static void Print(long voucherID, OperationCode operationCode)
    {
      StringBuilder _sb;
      DataTable _voucher_list = new DataTable();
      
      // Gets all the vouchers with the same operation id of the parameter Voucher Id

      _sb = new StringBuilder();

      using (DB_TRX _db_trx = new DB_TRX())
      {
        _sb.Append("SELECT CV_VOUCHER_ID                 ");
        _sb.Append("FROM CASHIER_VOUCHERS                ");
        _sb.Append("WHERE CV_OPERATION_ID =              ");
        _sb.Append("(SELECT MAX(CV_OPERATION_ID)         ");
        _sb.Append("FROM CASHIER_VOUCHERS                ");
        _sb.Append("WHERE CV_VOUCHER_ID = @pVoucherId)   ");
        _sb.Append("ORDER BY CV_VOUCHER_ID               ");

        using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), _db_trx.SqlTransaction.Connection, _db_trx.SqlTransaction))
        {
          _cmd.Parameters.Add("@pVoucherId", SqlDbType.BigInt).Value = voucherID;

          using (SqlDataAdapter _da = new SqlDataAdapter(_cmd))
          {
            _da.Fill(_voucher_list);
          }
        }
      }

      // Prints every voucher
      if (_voucher_list.Rows.Count > 0)
      {
        for (int i = 0; i < _voucher_list.Rows.Count; i++)
        {
          // Each id is loaded and printed on its own; PrintVoucher logs failures, so one bad
          // voucher does not stop the rest.
          PrintVoucher(Convert.ToInt64(_voucher_list.Rows[i].ItemArray[0].ToString()), operationCode);
        }
      }
    } // Print

    /// <summary>
    /// Print a voucher
    /// </summary>
    /// <param name="VoucherId"></param>
    /// <param name="operationCode"></param>
    private static void PrintVoucher(Int64 VoucherId, OperationCode operationCode)
    {
      Voucher _voucher_obj;

      try
      {
        // Ids of zero or less are skipped without a database call.
        if (VoucherId <= 0)
        {
          return;
        }

        _voucher_obj = null;
        // The transaction is disposed before printing, so no database work is held open during the
        // per-copy waits.
        using (DB_TRX _db_trx = new DB_TRX())
        {
          _voucher_obj = VoucherManager.GetVoucherObject(VoucherId, operationCode, _db_trx.SqlTransaction);

        } // using

        if (_voucher_obj != null)
        {
          // A null result from GetVoucherObject prints nothing and raises no error.
          VoucherPrint.Print(_voucher_obj);
        }
      }
      catch (Exception ex)
      {
        Log.Exception(ex);
      }
    }
  }

  /// <summary>
  /// Pairs voucher HTML with named decimal values in a public Dictionary field.
  /// </summary>
  public class VoucherPrintPreview
  {
    public String HTML;
    public Dictionary<String, Decimal> Fields;
  }

} // WELVOLIA.Common
