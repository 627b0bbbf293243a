using System;
using System.Data;
using System.Data.SqlClient;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using System.ComponentModel;
using System.Threading;
using WELVOLIA.CommonA;
using Bralavia.Logger;
using Bralavia.Utilities;
using Bralavia.Database;

namespace WELVOLIA.Common
{
  /// <summary>
  /// Voucher printing entry point: lists, single vouchers, background jobs and stored voucher ids
  /// all end in the per-voucher Print(Voucher, Boolean).
  /// </summary>
  public class CommonPrint : IVoucherPrint
  {
    #region Members

    /// <summary>
    /// Holds the last list given to Print(list, true); the worker receives its own list as the
    /// work argument.
    /// </summary>
    private ArrayList m_vouchers_list;

    #endregion Members

    #region Public functions

    /// <summary>
    /// Generates a temp file to preview the vouchers
    /// </summary>
    /// <param name="VouchersList"></param>
    public string GenerateFileForPreview(ArrayList VouchersList)
    {
      string _html_to_print;
      string _html_start = "<table>\n";
      int _idx_voucher;
      _idx_voucher = 1;

      // A separator row goes between vouchers but not after the last, so N vouchers give N-1
      // separators.
      foreach (Voucher _voucher_instance in VouchersList)
      {
        _html_start += "<tr><td>\n" + _voucher_instance.VoucherHTML + "</td></tr>\n";
        
        if (_idx_voucher < VouchersList.Count)
        {
          _html_start += "<tr><td>\n<hr color='" + CashierStyle.Colors.HexConverter(CashierStyle.Colors.m_colors_dic[CashierStyle.Colors.ENUM_COLORS.HEX_E3E7E9]) + "' noshade size='12'>\n</td></tr>\n";
        }

        _idx_voucher++;
      }

      _html_start += "</table>";

      _html_to_print = WELVOLIA.CommonA.VoucherManager.FontSetupPreview(_html_start);

      // The combined preview is written to a file and its path is returned to the caller.
      return WELVOLIA.CommonA.VoucherManager.SaveHTMLVoucherOnFile("REPRINT", _html_to_print);
    }

    /// <summary>
    /// Prints a Voucher list
    /// </summary>
    /// <param name="VouchersList"></param>
    public virtual void Print(ArrayList VouchersList)
    {
      PrintParameters _print_params;

      _print_params = new PrintParameters();

      this.Print(VouchersList, ref _print_params);
    }

    /// <summary>
    /// Prints a Voucher list with print control
    /// </summary>
    /// <param name="VouchersList"></param>
    public virtual void Print(ArrayList VouchersList, ref PrintParameters PrintParameters)
    {
      Int32 _idx_voucher;
      Boolean _print_voucher;
      Int32 _print_voucher_timeout;
      Voucher _voucher_instance;
      bool _first_print;

      if (PrintParameters == null)
      {
        PrintParameters = new PrintParameters();
      }

      try
      {
        // Callers can watch m_printing, m_total and m_current to track progress; m_current counts
        // printed copies, so it can exceed m_total when vouchers need several copies.
        PrintParameters.m_printing = true;
        PrintParameters.m_total = VouchersList.Count;
        PrintParameters.m_current = 0;

        // If the variable is missing or not a number, TryParse leaves the timeout at 0.
        Int32.TryParse(Environment.GetEnvironmentVariable("LKS_WITEK_WAIT_PRINTER"), out _print_voucher_timeout);
        _print_voucher = true;

        // Each pass prints at most one copy of each voucher, and passes repeat while any voucher
        // still has copies pending. With copies 2,1 the order is A,B then A.
        while (_print_voucher)
        {
          _print_voucher = false;
          _idx_voucher = 0;

          // The index is reset before each pass so every pass starts at the first voucher.
          for ( ; _idx_voucher < VouchersList.Count; _idx_voucher++)
          {
            _voucher_instance = (Voucher)VouchersList[_idx_voucher];

            // Pause mode ...
            while (PrintParameters.m_pause)
            {
              Thread.Sleep(10);
              // DoEvents keeps the UI responsive while paused so the user can resume or cancel.
              Application.DoEvents();

              // Cancel is also available ...
              if (PrintParameters.m_cancel)
              {
                // Return immediately !!
                return;
              }
            }

            // Print only NumPendingCopies vouchers ..
            if (_voucher_instance.NumPendingCopies > 0)
            {
              // A voucher counts as a copy unless its pending count still equals the configured
              // PrintCopy, so only the first print is treated as the original.
              _first_print = false;
              Print(_voucher_instance, !(_voucher_instance.NumPendingCopies == _voucher_instance.m_voucher_params.PrintCopy));

              PrintParameters.m_current = PrintParameters.m_current + 1;
              _voucher_instance.NumPendingCopies = _voucher_instance.NumPendingCopies - 1;

              // Add a delay to the print
              int _start_ticks;
              // Sleep 500 ms. Print!!
              _start_ticks = Tools.GetTickCount();
              // This wait of about 500 ms between copies also pumps UI messages and can still be
              // cancelled.
              while (Tools.GetElapsedTicks(_start_ticks) < 500)
              {
                Thread.Sleep(10);
                Application.DoEvents();

                // Cancel is also available ...
                if (PrintParameters.m_cancel)
                {
                  // Return immediately !!
                  return;
                }
              }
            }

            // Check again the NumPendingCopies !!
            if (_voucher_instance.NumPendingCopies > 0)
            {
              _print_voucher = true;
            }
          } // end for
        } // end while

        // Cancel returns from inside the loops, but the finally block still resets the flags.
        return;
      }
      catch (Exception _e)
      {
        Log.Exception(_e);
      }
      finally
      {
        // The flags are reset on every exit path, including errors, so the next job starts with no
        // pause or cancel left over.
        PrintParameters.m_printing = false;
        PrintParameters.m_pause = false;
        PrintParameters.m_cancel = false;
      }
    }

    /// <summary>
    /// Prints a single voucher instance
    /// </summary>
    /// <param name="VoucherInstance"></param>
    public virtual void Print(Voucher VoucherInstance)
    {
      ArrayList _list;

      _list = new ArrayList();
      _list.Add(VoucherInstance);

      this.Print(_list);
    }

    /// <summary>
    /// Prints a single voucher instance as copy
    /// </summary>
    /// <param name="VoucherInstance"></param>
    public virtual void Print(Voucher VoucherInstance, Boolean IsCopy)
    {
      String _original_html;
      WebBrowser _web_browser;

      // The operation-id placeholder is removed from the stored HTML before the PrintVoucher
      // check, so it stays removed even for vouchers that are not printed.
      VoucherInstance.VoucherHTML = VoucherInstance.VoucherHTML.Replace("@VOUCHER_OPERATION_ID<br>", "");

      if (!VoucherInstance.PrintVoucher)
      {
        return;
      }

      // Page setup runs before HTML is queued to the printer.
      WELVOLIA.CommonA.Voucher.PageSetup();

      // The HTML is restored in finally, so the reprint footer and font setup never change the
      // voucher object.
      _original_html = VoucherInstance.VoucherHTML;

      _web_browser = null;

      try
      {
        if (IsCopy)
        {
          String _footer_voucher_copy;
          // Adds reprint text
          _footer_voucher_copy = Misc.ReadGeneralParams("Cashier.Voucher", "ReprintText");

          // The reprint footer is added only when the ReprintText general parameter is set.
          if (!String.IsNullOrEmpty(_footer_voucher_copy)) // If string for reprint isn't empty
          {
            String _html_end; // HTML of the footer

            _html_end = "<table>\n<tr><td>\n" + VoucherInstance.VoucherHTML + "</td></tr>"; // Adds html table tag
            _html_end += "<tr><td align='center'><br/><b>" + _footer_voucher_copy + "</b></td></tr>\n</table>";

            // Sets the new voucher html value
            VoucherInstance.VoucherHTML = _html_end;
          }
        }      

        VoucherInstance.VoucherHTML = WELVOLIA.CommonA.VoucherManager.FontSetup(VoucherInstance.VoucherHTML);

        HtmlPrinter.AddHtml(VoucherInstance.VoucherHTML);

      }
      finally
      {
        if (_web_browser != null)
        {
          _web_browser = null;
        }

        VoucherInstance.VoucherHTML = _original_html;
      }
    }

    public virtual void Print(ArrayList VouchersList, Boolean IsBackground)
    {
      if (IsBackground)
      {
        m_vouchers_list = VouchersList;
        // The worker runs on a thread-pool thread. The list is passed as the work argument,
        // and exceptions there are logged by Print.
        BackgroundWorker _bw_print = new BackgroundWorker();
        _bw_print.DoWork += new DoWorkEventHandler(PrintVouchers);
        _bw_print.RunWorkerAsync(VouchersList);
      }
      else
      {
        // The field is cleared; a worker prints only the list it was given.
        m_vouchers_list = null;
        Print(VouchersList);
      }
    }

    /// <summary>
    /// Prints voucher id
    /// </summary>
    /// <param name="voucherID"></param>
    public virtual void Print(Int64 voucherID)
    {
      Print(voucherID, OperationCode.NOT_SET);
    }

    // This function search a voucherId in CASHIER_VOUCHERS
    public virtual void Print(Int64 voucherID, OperationCode operationCode)
    {
      StringBuilder _sb;
      DataTable _cashier_table = new DataTable();
      List<Int32> _pending_copies = new List<Int32>();

      _sb = new StringBuilder();

      // Search the last CV_OPERATION_ID related ti a CV_VOUCHER_ID and show all CV_VOUCHER_IDs Related of that CV_OPERATION_ID
      using (DB_TRX _db_trx = new DB_TRX())
      {
        // The subquery takes the latest operation that contains the voucher, and the outer query
        // returns every voucher of that operation in id order.
        _sb.Append("SELECT CV_VOUCHER_ID                 ");
        _sb.Append("FROM CASHIER_VOUCHERS                ");
        _sb.Append("WHERE CV_OPERATION_ID =              ");
        _sb.Append("(SELECT MAX(CV_OPERATION_ID)         ");
        _sb.Append("FROM CASHIER_VOUCHERS                ");
        _sb.Append("WHERE CV_VOUCHER_ID = @pVoucherId)   ");
        _sb.Append("ORDER BY CV_VOUCHER_ID               ");

        using (SqlCommand _sql_command = new SqlCommand(_sb.ToString(), _db_trx.SqlTransaction.Connection, _db_trx.SqlTransaction))
        {
          _sql_command.Parameters.Add("@pVoucherId", SqlDbType.BigInt).Value = voucherID;

          using (SqlDataAdapter _sql_commad_adapter = new SqlDataAdapter(_sql_command))
          {
            _sql_commad_adapter.Fill(_cashier_table);
          }
        }
      } // DB_TRX

      if (_cashier_table.Rows.Count > 0)
      {
        for (int i = 0; _cashier_table.Rows.Count > i; i++)
        {
          // Each voucher in the operation prints on its own; one failure is logged and does not
          // stop the rest.
          PrintVoucher(Convert.ToInt64(_cashier_table.Rows[i].ItemArray[0].ToString()), operationCode);
        }
      }
    }


    #endregion Public Functions

    #region Private functions

    /// <summary>
    /// Print Voucher
    /// </summary>
    /// <param name="Sender"></param>
    /// <param name="Args"></param>
    private void PrintVouchers (Object Sender, DoWorkEventArgs Args)
    {
      if (Args.Argument != null)
        Print((ArrayList)Args.Argument);
    }

    /// <summary>
    /// Print Voucher
    /// </summary>
    /// <param name="VoucherId"></param>
    private void PrintVoucher(Int64 VoucherId, OperationCode operationCode)
    {
      Voucher _voucher_instance;
      
      try
      {
        // Ids of zero or below are ignored without a database read.
        if (VoucherId <= 0)
        {
          return;
        }
     
        using (DB_TRX _db_trx = new DB_TRX())
        {
          _voucher_instance = WELVOLIA.CommonA.VoucherManager.GetVoucherObject(VoucherId, operationCode, _db_trx.SqlTransaction);
        }

        if (_voucher_instance != null)
        {
          VoucherPrint.Print(_voucher_instance);
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }
    }

    #endregion Private Functions
  }
}
