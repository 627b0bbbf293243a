/*
 * Builds the HTML voucher printed when an operation is undone. It starts from the given voucher
 * HTML and fills two placeholder divs before handing the result to the base voucher. The undo
 * placeholder becomes a header with date/time and cashier tokens and a title from
 * GetUndoVoucherTitle. The reprint placeholder keeps its marker and gains a table holding the
 * configured undone text.
 */
using System;
using System.Text;
using WELVOLIA.Common;
using System.Data.SqlClient;

namespace WELVOLIA.Common
{
  public partial class VoucherUndoOperation : WELVOLIA.CommonA.Voucher
  {
    #region Constructor

    /// <summary>
    /// Creates and saves the voucher for the UndoOperation operation.
    /// </summary>
    /// <param name="VoucherHtml"></param>
    /// <param name="OperationCodeToUndo"></param>
    /// <param name="OperationCode"></param>
    /// <param name="Mode"></param>
    /// <param name="Trx"></param>
    public VoucherUndoOperation(String VoucherHtml, OperationCode OperationCodeToUndo, OperationCode OperationCode, PrintMode Mode, SqlTransaction Trx)
      : this(0, VoucherHtml, OperationCodeToUndo, OperationCode, Mode, Trx)
    { }

    /// <summary>
    /// The shorter constructor forwards here with OperationId 0.
    /// </summary>
    public VoucherUndoOperation(Int64 OperationId, String VoucherHtml, OperationCode OperationCodeToUndo, OperationCode OperationCode, PrintMode Mode, SqlTransaction Trx)
      : base(OperationId, Mode, OperationCode, Trx)
    {
      // Reopening a session takes its voucher parameters and copy count from the
      // SESSION_REOPEN_REQUEST entry instead.
      if (OperationCode == OperationCode.SESSION_REOPEN)
      {
        m_voucher_params = WELVOLIA.CommonA.OperationVoucherParams.OperationVoucherDictionary.GetParameters(OperationCode.SESSION_REOPEN_REQUEST);
        NumPendingCopies = m_voucher_params.PrintCopy;
      }

      String _common_part_text;
      String _undone_part_text;

      if (VoucherHtml.Contains("<div id=\"HIDDEN_UNDO_OPERATION_TEXT\"></div>"))
      {
        String _titulo;
        // Depende del código de la operación a deshacer es el título diferente
        _titulo = GetUndoVoucherTitle(OperationCodeToUndo);
        
        // The @-prefixed tokens are left in the HTML as placeholders and are not filled in here.
        _common_part_text  = "<div align=\"right\">@VOUCHER_DATE_TIME</div>\n";
        _common_part_text += "@VOUCHER_CASHIER_INFO\n";
        _common_part_text += "<div align=\"center\"><br/><b>" + _titulo + "</b><br/><br/></div>\n";
        VoucherHtml = VoucherHtml.Replace("<div id=\"HIDDEN_UNDO_OPERATION_TEXT\"></div>", _common_part_text);
      }

      if (VoucherHtml.Contains("<div id=\"HIDDEN_REPRINT_TEXT\"></div>"))
      {
        // The marker div is written back at the start of the replacement, so it stays in the HTML
        // ahead of the undone text.
        _undone_part_text = "<div id=\"HIDDEN_REPRINT_TEXT\"></div>";
        _undone_part_text += "<table border=\"0\" cellpadding=\"0\" cellspacing=\"0\" width=\"100%\">\n";
        _undone_part_text += "<tr><td align=\"center\"><br/><b>" + GeneralParam.GetString("Cashier.Voucher", "OperationUndo.UndoneText") + "</b><br/><br/></td></tr>\n";
        _undone_part_text += "</table>";
        // Insert the id 'DO NOT PRINT'
        VoucherHtml = VoucherHtml.Replace("<div id=\"HIDDEN_REPRINT_TEXT\"></div>", _undone_part_text);
      }

      VoucherHTML = VoucherHtml;

      LoadVoucherGeneralData(true, false);
    }

    /// <summary>
    /// Gets the title of the voucher depending on the operationCode that is going to be undone
    /// </summary>
    /// <param name="OperationCodeToUndo"></param>
    /// <returns></returns>
    private string GetUndoVoucherTitle(OperationCode OperationCodeToUndo)
    {
      string _return_value;
      // Both session-close variants get the reopen-session title from resources; every other
      // operation uses the title configured in general params.
      if (   OperationCodeToUndo == OperationCode.SESSION_CLOSE
          || OperationCodeToUndo == OperationCode.SESSION_CLOSE_DENOMINATIONS)
      {
        _return_value = Resource.String("STR_REOPEN_SESSION_VOUCHER_TITLE");
      }
      else
      {
        _return_value = GeneralParam.GetString("Cashier.Voucher", "OperationUndo.Title");
      }
      return _return_value;
    }
    #endregion
  }
}
