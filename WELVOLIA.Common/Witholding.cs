/*
 * Decides from two configured prize thresholds which withholding evidence documents a major prize
 * needs, then builds, stores and files those documents. CheckWitholding and GetWitholdingDocuments
 * compare a prize against thresholds read by the getters in the General Params region.
 * DB_CreateWitholdingDoc selects either every queued prize or one operation, and reads each
 * prize's tax and player data. It asks CashierDocs for one document per required type, saves the
 * set through TableDocuments and writes the new document id back to ACCOUNT_MAJOR_PRIZES. It then
 * removes the processed operations from the queue table and commits its own DB_TRX transaction; an
 * exception is logged and yields an empty list.
 */
using System;
using System.Collections.Generic;
using System.Text;
using WELVOLIA.Common;
using System.Data.SqlClient;
using System.Data;
using System.IO;
using Bralavia.Logger;
using Bralavia.Database;
using Bralavia.Constants.Legacy;
using WELVOLIA.Common.OperationsBusiness;
using WELVOLIA.CommonA;

namespace WELVOLIA.Common
{
    /// <summary>
    /// Holds only static helpers plus one instance field; every shown method reads its settings
    /// from the "Witholding.Document" general-parameter group, so changing a key name there changes
    /// behaviour everywhere.
    /// </summary>
    public class Witholding
    {
        /// <summary>
        /// Default used by WitholdingDocumentThreadWaitSeconds when "Thread.WaitSeconds" is not
        /// configured.
        /// </summary>
        public const Int32 WAIT_FOR_GENERATE_WITHHOLDING = 60;  // Wait seconds for generate withholding document


        /// <summary>
        /// Values are produced by casting the integer "PrintMode" parameter, so the numbers must
        /// stay stable; BACKGROUND (0) is the default.
        /// </summary>
        public enum WITHHOLDING_PRINT_MODE
        {
            BACKGROUND = 0,   // Generate Withholding in background
            IMMEDIATE = 1     // Print immediate
        }

        public Int64 OperationId;

    // check prize amount for generate witholding document
    public static Boolean CheckWitholding(Currency PrizeAmount, out Boolean WithholdingRequired, out Boolean[] DocumentRequired)
    {
      // Outputs are reset before any early return, so callers always see defined flags even when
      // the method exits early or fails.
      WithholdingRequired = false;
      // Slot 0 is the first threshold, slot 1 the second, slot 2 is always false.
      DocumentRequired = new Boolean[3];
      DocumentRequired[0] = false;
      DocumentRequired[1] = false;
      DocumentRequired[2] = false;


      // The return value reports success, not whether withholding applies: it is true with all
      // flags false for a non-positive prize, disabled withholding or the Mexico route, and false
      // only after an exception.
      try
      {
        if (PrizeAmount <= 0)
        {
          return true;
        }

        if (!Witholding.Enabled())
        {
          return true;
        }

        // When the Mexico route is on, no threshold is checked and every flag stays false.
        if (WELVOLIA.CommonA.Misc.IsMexicoRouteEnabled())
        {
          return true;
        }
        
        // On Prize greater than _threshold_1
        Decimal _threshold_1 = Witholding.GetOnPrizeGreaterThan1();
        // Strict greater-than: with a threshold of 1000, a prize of 1000 gives false and 1000.01
        // gives true. With the default threshold of 0, any positive prize sets the flag.
        DocumentRequired[0] = decimal.Compare(PrizeAmount, _threshold_1) > 0;

        // On Prize greater than _threshold_2
        Decimal _threshold_2 = Witholding.GetOnPrizeGreaterThan2();
        DocumentRequired[1] = decimal.Compare(PrizeAmount, _threshold_2) > 0;

        // Reserved for future uses
        DocumentRequired[2] = false;

        // Withholding is required as soon as either threshold is exceeded.
        WithholdingRequired = (DocumentRequired[0] || DocumentRequired[1] || DocumentRequired[2]);

        return true;
      }
      catch (Exception ex)
      {
        Log.Exception(ex);
      } // try-catch
      return false;
    }

    // Returns Withholding documents required in relation to prize amount
    public static List<EVIDENCE_TYPE> GetWitholdingDocuments(Int64 OperationId, Currency OperationPrize, EVIDENCE_TYPE FederalDoc, EVIDENCE_TYPE StatalDoc)
    {
      // Logs the inputs before any check, so a call is logged even when withholding is disabled.
      WELVOLIA.CommonA.Misc.WriteLog(string.Format("GetWitholdingDocuments BEGIN - OperationId: {0} Prize: {1}", OperationId, OperationPrize), Log.Type.Message);
      WELVOLIA.CommonA.Misc.WriteLog(string.Format("GetWitholdingDocuments - FederalDoc: {0}", FederalDoc.ToString()), Log.Type.Message);
      WELVOLIA.CommonA.Misc.WriteLog(string.Format("GetWitholdingDocuments - StatalDoc: {0}", StatalDoc.ToString()), Log.Type.Message);
      try
      {
        List<EVIDENCE_TYPE > _docs;
        decimal _threshold_1;
        decimal _threshold_2;

        _docs = new List<EVIDENCE_TYPE>();
        // Disabled withholding returns an empty list, the same result a prize below both
        // thresholds gives.
        if (!Witholding.Enabled())
        {
          WELVOLIA.CommonA.Misc.WriteLog(string.Format("GetWitholdingDocuments - Witholding not enabled"), Log.Type.Message);
          return _docs;
        }

        // Check if prize exceeds the threshold for Federal Document generation
        _threshold_1 = Witholding.GetOnPrizeGreaterThan1();
        WELVOLIA.CommonA.Misc.WriteLog(string.Format("GetWitholdingDocuments - _threshold_1: {0}", _threshold_1), Log.Type.Message);
        WELVOLIA.CommonA.Misc.WriteLog(string.Format("GetWitholdingDocuments - OperationPrize > _threshold_1: {0}", decimal.Compare(OperationPrize, _threshold_1) > 0), Log.Type.Message);
        // The federal document is added whenever the first threshold is exceeded, whatever its
        // value; DB_CreateWitholdingDoc passes UNKNOWN here, which GetTax maps to the first tax.
        if (decimal.Compare(OperationPrize, _threshold_1) > 0)
        {
          WELVOLIA.CommonA.Misc.WriteLog(string.Format("GetWitholdingDocuments - Add Federal Doc"), Log.Type.Message);
          _docs.Add(FederalDoc);
        }

        // Check if prize exceeds the threshold for Statal documrnt generation
        _threshold_2 = Witholding.GetOnPrizeGreaterThan2();
        WELVOLIA.CommonA.Misc.WriteLog(string.Format("GetWitholdingDocuments - _threshold_2: {0}", _threshold_2), Log.Type.Message);
        WELVOLIA.CommonA.Misc.WriteLog(string.Format("GetWitholdingDocuments - OperationPrize > _threshold_2: {0}", decimal.Compare(OperationPrize, _threshold_2) > 0), Log.Type.Message);
        // Example with thresholds 500 and 1000 and StatalDoc EXCEL_INFORMATIVO: a prize of 1200
        // gives FederalDoc, EXCEL_INFORMATIVO, ESTATAL; 800 gives only FederalDoc; 400 gives an
        // empty list.
        if (decimal.Compare(OperationPrize, _threshold_2) > 0)
        {
          // Generate Statal Doc if selected
          if (StatalDoc != EVIDENCE_TYPE.NONE)
          {
            WELVOLIA.CommonA.Misc.WriteLog(string.Format("GetWitholdingDocuments - Add Statal Doc"), Log.Type.Message);
            // NONE means no statal document is configured, so nothing is added for the second
            // threshold.
            _docs.Add(StatalDoc);
            
          }
          // Generate E-Statal if E-Statal selected
          if (StatalDoc == EVIDENCE_TYPE.EXCEL_INFORMATIVO)
          {
            // The spreadsheet mode yields two entries, the spreadsheet itself added just above
            // plus ESTATAL, in that order.
            WELVOLIA.CommonA.Misc.WriteLog(string.Format("GetWitholdingDocuments - Add CashierDocs.EVIDENCE_TYPE.ESTATAL"), Log.Type.Message);
            _docs.Add(EVIDENCE_TYPE.ESTATAL);
          }
        }
        WELVOLIA.CommonA.Misc.WriteLog(string.Format("GetWitholdingDocuments - END"), Log.Type.Message);
        return _docs;
      }
      catch (Exception ex)
      {
        Log.Exception(ex);
      } // try-catch

      // On an exception the caller gets an empty list, which it cannot tell apart from "no
      // documents required".
      return new List<EVIDENCE_TYPE>();
    }

    #region General Params

    // Get if withholding document is enabled
    public static bool Enabled()
    {
      Boolean _enabled;

      // Withholding counts as enabled when the parameter is absent.
      _enabled = GeneralParam.GetBoolean("Witholding.Document", "Enabled", true);

      return _enabled;
    }

    public static bool GenerateWitholdingDocument()
    {
      if (!Enabled())
      {
        return false;
      }

      // True only when withholding is enabled and a document mode other than NONE is configured.
      return GetGenerateDocumentMode() != EVIDENCE_TYPE.NONE;
    }

    public static bool GenerateWitholdingDocumentExcel()
    {
      if (!Enabled())
      {
        return false;
      }
      
      // Same gate as GenerateWitholdingDocument, but true only for the spreadsheet mode.
      return GetGenerateDocumentMode() == EVIDENCE_TYPE.EXCEL_INFORMATIVO;
    }

    // Get Withholding document mode
    public static EVIDENCE_TYPE GetGenerateDocumentMode()
    {
      EVIDENCE_TYPE _generate_document_mode;

      // The stored integer is cast straight to the enum with no range check; an unset parameter
      // gives NONE.
      _generate_document_mode = (EVIDENCE_TYPE)GeneralParam.GetInt32("Witholding.Document", "GenerateDocument", (Int32)EVIDENCE_TYPE.NONE);

      return _generate_document_mode;
    }

    // Get seconds for generate Witholding document
    public static Int32 WitholdingDocumentThreadWaitSeconds()
    {
      // Falls back to 60 seconds when the parameter is absent.
      return GeneralParam.GetInt32("Witholding.Document", "Thread.WaitSeconds", Witholding.WAIT_FOR_GENERATE_WITHHOLDING);
    }

    // Get print mode : Background or Instance
    public static WITHHOLDING_PRINT_MODE WitholdingDocumentModeGenerate()
    {
      WITHHOLDING_PRINT_MODE _print_mode;

      // The stored integer is cast without a range check; an unset parameter gives BACKGROUND.
      _print_mode = (WITHHOLDING_PRINT_MODE)GeneralParam.GetInt32("Witholding.Document", "PrintMode", (Int32)WITHHOLDING_PRINT_MODE.BACKGROUND);

      return _print_mode;
    }

    public static Decimal GetOnPrizeGreaterThan1()
    {
      // A default of 0 means any positive prize exceeds the first threshold when it is not
      // configured.
      return GeneralParam.GetDecimal("Witholding.Document", "OnPrizeGreaterThan.1", (Decimal)0);
    }

    public static Decimal GetOnPrizeGreaterThan2()
    {
      // Same 0 default as the first threshold, so an unset second threshold also applies to every
      // positive prize.
      return GeneralParam.GetDecimal("Witholding.Document", "OnPrizeGreaterThan.2", (Decimal)0);
    }

    #endregion General Params

    #region Database

    /// <summary>
    /// Operation id 0 selects every queued prize; returns true when the returned list is non-empty.
    /// </summary>
    public static Boolean DB_CreateWitholdingDoc()
    {
      if (DB_CreateWitholdingDoc(0,null).Count > 0)
      {
        return true;
      }

      return false;
    }

    // Create Witholding ducument
    public static DocumentList DB_CreateWitholdingDoc(Int64 OperationId = 0, SqlTransaction SqlTrx = null)
    {
      WELVOLIA.CommonA.Misc.WriteLog(string.Format("DB_CreateWitholdingDoc - BEGIN"), Log.Type.Message);
      // A DB_TRX is opened even when the caller supplies a transaction, and the final commit
      // targets this DB_TRX transaction.
      using (DB_TRX _db_trx = new DB_TRX())
      {
        String _site_Identifier;
        WELVOLIA.CommonA.DocumentList _doc_list;
        Int32 _rows_affected;
        List<String> _operation_ids;

        _operation_ids = new List<String>();

        // Read once per run; every document and file name in the run carries the same site id.
        _site_Identifier = GetSiteId();
        WELVOLIA.CommonA.Misc.WriteLog(string.Format("DB_CreateWitholdingDoc - SiteId {0}", _site_Identifier), Log.Type.Message);
        _doc_list = new WELVOLIA.CommonA.DocumentList();

        try
        {
          DataSet _dataset;
          String _sql_major_prizes;
          StringBuilder _sql_str_query;
          SqlTransaction _sql_transaction;

          _dataset = new DataSet();
          // Queries use the caller's transaction when one is given, otherwise the DB_TRX one.
          _sql_transaction = SqlTrx != null ? SqlTrx : _db_trx.SqlTransaction;

          _sql_major_prizes = GetMajorPrizesSql(OperationId);
          WELVOLIA.CommonA.Misc.WriteLog(string.Format("DB_CreateWitholdingDoc - OperationId: {0}", OperationId), Log.Type.Message);

          using (SqlCommand _sql_cmd = new SqlCommand(_sql_major_prizes, _sql_transaction.Connection, _sql_transaction))
          {
            // The parameter is bound in both cases; only the single-operation query references it.
            _sql_cmd.Parameters.Add("@pOperationId", SqlDbType.BigInt).Value = OperationId;

            using (SqlDataAdapter _adapter = new SqlDataAdapter(_sql_cmd))
            {
              _adapter.Fill(_dataset);
            }
          }

          WELVOLIA.CommonA.Misc.WriteLog(string.Format("DB_CreateWitholdingDoc - Table: TOTAL {0}", _dataset.Tables.Count), Log.Type.Message);
          // Tables[0] is read without a count check, relying on Fill creating a result table.
          WELVOLIA.CommonA.Misc.WriteLog(string.Format("DB_CreateWitholdingDoc - Rows: TOTAL {0}", _dataset.Tables[0].Rows.Count), Log.Type.Message);

          // The returned list is reassigned per operation that needs documents, so after the loop
          // it holds the documents of the last such operation only.
          foreach (DataRow _row in _dataset.Tables[0].Rows)
          {
            //Get from Resultset
            Int64 _operation_id;
            Currency _operation_prize;
            EVIDENCE_TYPE _generate_mode;

            _operation_id = Convert.ToInt64(_row["mpg_operation_id"]);
            _operation_prize = (Currency)Convert.ToDecimal(_row["amp_prize"]);

            // The mode is re-read for each row rather than once per run.
            _generate_mode = GetGenerateDocumentMode();

            WELVOLIA.CommonA.Misc.WriteLog(string.Format("DB_CreateWitholdingDoc - FOREACH OperationId: {0} Prize: {1}", _operation_id, _operation_prize), Log.Type.Message);

            // Get withholding documents required in relation to prize amount
            List<EVIDENCE_TYPE> _doc_required;
            // UNKNOWN is passed as the federal document type, so first-threshold documents are
            // created as UNKNOWN and taxed with the first tax.
            _doc_required = GetWitholdingDocuments(_operation_id, _operation_prize, EVIDENCE_TYPE.UNKNOWN, _generate_mode);

            WELVOLIA.CommonA.Misc.WriteLog(string.Format("DB_CreateWitholdingDoc - FOREACH withholding documents count: {0}", _doc_required.Count), Log.Type.Message);

            if (_doc_required.Count == 0)
            {
              // Rows below both thresholds are skipped and never added to the processed ids, so
              // they stay in the queue table.
              continue;
            }

            #region Numerate Documents

            MemoryStream       _ms_pdf;
            // Three tax slots are read, but only the first two reach GetTax.
            Currency[]         _tax        = new Currency[3];
            DateTime           _prize_datetime = DateTime.MinValue;
            String             _player_id1 = "";
            String             _player_id2 = "";
            String             _player_name1 = "";
            String             _player_name2 = "";
            String             _player_name3 = "";
            String             _full_name = "";
            String             _business_id1 = "";
            String             _business_id2 = "";
            String             _business_name = "";
            String             _representative_id1 = "";
            String             _representative_id2 = "";
            String             _representative_name = "";
            Currency           _prize_amount = (Currency)decimal.Zero;
            String             _zip = "";
            Int64              _document_id = 0;
            int                _player_is_national = 0;
            String             _player_is_national_str = "";
            byte[]             _sign       = null;

            _sql_str_query = new StringBuilder();
            _sql_str_query.AppendLine(" SELECT AMP_WITHOLDING_TAX1               ");
            _sql_str_query.AppendLine("      , AMP_WITHOLDING_TAX2               ");
            _sql_str_query.AppendLine("      , AMP_WITHOLDING_TAX3               ");
            _sql_str_query.AppendLine("      , AMP_DATETIME                      ");
            _sql_str_query.AppendLine("      , AMP_PLAYER_ID1                    ");
            _sql_str_query.AppendLine("      , AMP_PLAYER_ID2                    ");
            _sql_str_query.AppendLine("      , AMP_PLAYER_NAME                   ");
            _sql_str_query.AppendLine("      , AMP_PRIZE                         ");
            _sql_str_query.AppendLine("      , AMP_BUSINESS_ID1                  ");
            _sql_str_query.AppendLine("      , AMP_BUSINESS_ID2                  ");
            _sql_str_query.AppendLine("      , AMP_BUSINESS_NAME                 ");
            _sql_str_query.AppendLine("      , AMP_REPRESENTATIVE_ID1            ");
            _sql_str_query.AppendLine("      , AMP_REPRESENTATIVE_ID2            ");
            _sql_str_query.AppendLine("      , AMP_REPRESENTATIVE_NAME           ");
            _sql_str_query.AppendLine("      , AMP_DOCUMENT_ID1                  ");
            _sql_str_query.AppendLine("      , AMP_PLAYER_NAME1                  ");
            _sql_str_query.AppendLine("      , AMP_PLAYER_NAME2                  ");
            _sql_str_query.AppendLine("      , AMP_PLAYER_NAME3                  ");
            _sql_str_query.AppendLine("      , AMP_PLAYER_ISNATIONAL             ");
            _sql_str_query.AppendLine("      , AMP_PLAYER_ZIP                    ");
            _sql_str_query.AppendLine("      , AMP_PLAYER_FISCALID               ");
            _sql_str_query.AppendLine("  FROM  ACCOUNT_MAJOR_PRIZES              ");
            _sql_str_query.AppendLine(" WHERE  AMP_OPERATION_ID = @pOperationId  ");

            WELVOLIA.CommonA.Misc.WriteLog(string.Format("DB_CreateWitholdingDoc - BEGIN SELECT ACCOUNT_MAJOR_PRIZES"), Log.Type.Message);

            using (SqlCommand _cmd = new SqlCommand(_sql_str_query.ToString(), _sql_transaction.Connection, _sql_transaction))
            {
              _cmd.Parameters.Add("@pOperationId", SqlDbType.BigInt).Value = _operation_id;

              using (SqlDataReader _sql_reader = _cmd.ExecuteReader())
              {
                // Only the first matching row is read; if none exists, the defaults above (empty
                // strings, MinValue date, zero amounts, null signature) are used.
                if (_sql_reader.Read())
                {
                  // Null tax columns become zero; the date, player ids and prize below are read
                  // without null checks.
                  _tax[0]         = _sql_reader.IsDBNull(0) ? (Currency)decimal.Zero : (Currency)_sql_reader.GetSqlMoney(0);
                  _tax[1]         = _sql_reader.IsDBNull(1) ? (Currency)decimal.Zero : (Currency)_sql_reader.GetSqlMoney(1);
                  _tax[2]         = _sql_reader.IsDBNull(2) ? (Currency)decimal.Zero : (Currency)_sql_reader.GetSqlMoney(2);
                  _prize_datetime = _sql_reader.GetDateTime(3);
                  _player_id1     = (String)_sql_reader.GetSqlString(4);
                  _player_id2     = (String)_sql_reader.GetSqlString(5);
                  _player_name1   = _sql_reader.IsDBNull(15) ? "" : (String)_sql_reader.GetSqlString(15);
                  _player_name2   = _sql_reader.IsDBNull(16) ? "" : (String)_sql_reader.GetSqlString(16);
                  _player_name3   = _sql_reader.IsDBNull(17) ? "" : (String)_sql_reader.GetSqlString(17);
                  // Names are passed as third, first, second to the NAME_1ST_SURNAME_2ND_SURNAME
                  // format.
                  _full_name      = CardData.FormatFullName(FULL_NAME_TYPE.NAME_1ST_SURNAME_2ND_SURNAME, _player_name3, _player_name1, _player_name2);
                  _prize_amount   = (Currency)_sql_reader.GetSqlMoney(7);
                  _business_id1 = _sql_reader.IsDBNull(8) ? "" : (String)_sql_reader.GetSqlString(8);
                  _business_id2 = _sql_reader.IsDBNull(9) ? "" : (String)_sql_reader.GetSqlString(9);
                  _business_name = _sql_reader.IsDBNull(10) ? "" : (String)_sql_reader.GetSqlString(10);
                  _representative_id1 = _sql_reader.IsDBNull(11) ? "" : (String)_sql_reader.GetSqlString(11);
                  _representative_id2 = _sql_reader.IsDBNull(12) ? "" : (String)_sql_reader.GetSqlString(12);
                  _representative_name = _sql_reader.IsDBNull(13) ? "" : (String)_sql_reader.GetSqlString(13);
                  // An existing document id is reused and passed by reference to
                  // TableDocuments.Save later; null gives 0.
                  _document_id = _sql_reader.IsDBNull(14) ? 0 : _sql_reader.GetInt64(14);
                  _player_is_national =  _sql_reader.IsDBNull(18) ? 0 : _sql_reader.GetInt32(18);
                  _player_is_national_str = _sql_reader.IsDBNull(19) ? "" : (String)_sql_reader.GetSqlString(19);
                  _zip = _sql_reader.IsDBNull(20) ? "" : (String)_sql_reader.GetSqlString(20);

                  if (_generate_mode == EVIDENCE_TYPE.EXCEL_INFORMATIVO)  //BUG-2723
                  {
                    // In spreadsheet mode every comma is removed from the full name.
                    _full_name = _full_name.ToString().Replace(",", "");
                  }
                }
              }
            }
              
            WELVOLIA.CommonA.Misc.WriteLog(string.Format("DB_CreateWitholdingDoc - END SELECT ACCOUNT_MAJOR_PRIZES"), Log.Type.Message);

            _doc_list = new WELVOLIA.CommonA.DocumentList();

            #region " Load digital signature certificado "

            WELVOLIA.CommonA.DocumentList _sign_doc_list;

            // The certificate is reloaded for each operation; the first entry's content becomes
            // the signature bytes, and with no entry the signature stays null.
            WELVOLIA.CommonA.TableDocuments.Load(DOCUMENT_TYPE.CERTIFICADO_RETENCIONES, out _sign_doc_list, _sql_transaction);

            if (_sign_doc_list.Count > 0)
            {
              _sign = _sign_doc_list[0].Content;
              WELVOLIA.CommonA.Misc.WriteLog(string.Format("DB_CreateWitholdingDoc - _sign", _sign), Log.Type.Message);
            }

            #endregion

            foreach (EVIDENCE_TYPE _doc_type in _doc_required)
            {
              String _output_file_name;
              OperationCode _operation_code;

              // The operation code is fetched inside the document loop, once per document type, on
              // the same transaction.
              _operation_code = InsertOperationFactory
                  .GetOperationsController(Log.GetLogger())
                  .OperationsBusinessLogic
                  .GetOperationCode(_operation_id, _sql_transaction)
                  .DataOut;

              // GetTax picks the first tax for EXCEL_INFORMATIVO and UNKNOWN and the second for
              // any other type; the output file name returned here is used as the file extension.
              _ms_pdf = CashierDocs.CreateDocumentEvidence(_doc_type,
                                                           _operation_id,
                                                           _operation_code,
                                                           _site_Identifier,
                                                           GetTax(_doc_type, _tax[0], _tax[1]),
                                                           _prize_datetime,
                                                           _player_id1,
                                                           _player_id2,
                                                           _full_name,
                                                           _player_name3,
                                                           _player_name1,
                                                           _player_name2,
                                                           _player_is_national,
                                                           _player_is_national_str,
                                                           _zip,
                                                           _prize_amount,
                                                           _business_id1,
                                                           _business_id2,
                                                           _business_name,
                                                           _representative_id1,
                                                           _representative_id2,
                                                           _representative_name,
                                                           _sign,
                                                           _document_id,
                                                           out _output_file_name,
                                                           _sql_transaction);

              // A failed document is logged and skipped; the remaining types for the same
              // operation are still generated.
              if (_ms_pdf == null)
              {
                Log.Error(String.Format("DB_CreateWitholdingDoc.CreateDocumentEvidence Tax={0} OpId={1}", _doc_type, _operation_id.ToString()));

                continue;
              }
              // Create file name
              String _filename;

              // The name mixes the prize date with the current minute and second, so reruns for
              // the same prize normally get different names.
              _filename = GetDocumentFilename(_doc_type, _prize_datetime, _player_id1, _output_file_name, _site_Identifier);

              WELVOLIA.CommonA.Misc.WriteLog(string.Format("DB_CreateWitholdingDoc - Add pdf document"), Log.Type.Message);
              // Add document to list
              _doc_list.Add(new WELVOLIA.CommonA.ReadOnlyDocument(_filename, _ms_pdf));

              WELVOLIA.CommonA.Misc.WriteLog(string.Format("DB_CreateWitholdingDoc - Dispose"), Log.Type.Message);
              _ms_pdf.Dispose();
            }

            // Nothing is saved or dequeued when every document for this operation failed.
            if (_doc_list.Count > 0)
            {
              WELVOLIA.CommonA.Misc.WriteLog(string.Format("DB_CreateWitholdingDoc - Save Documents"), Log.Type.Message);

              // Save may assign a new id through the reference, and that id is then written back
              // to the prize row.
              if (!WELVOLIA.CommonA.TableDocuments.Save(ref _document_id, DOCUMENT_TYPE.RETENCIONES, _doc_list, _sql_transaction))
              {
                // ERROR
                WELVOLIA.CommonA.Misc.WriteLog(string.Format("DB_CreateWitholdingDoc - Save Documents - Error"), Log.Type.Message);
              }
              else
              {
                // Only operations whose documents were saved are queued for deletion; a failed
                // save leaves the operation queued for a later run.
                _operation_ids.Add(_operation_id.ToString());

                WELVOLIA.CommonA.Misc.WriteLog(string.Format("DB_CreateWitholdingDoc - UPDATE   ACCOUNT_MAJOR_PRIZES"), Log.Type.Message);

                _sql_str_query = new StringBuilder();

                _sql_str_query.AppendLine("UPDATE   ACCOUNT_MAJOR_PRIZES               ");
                _sql_str_query.AppendLine("   SET   AMP_DOCUMENT_ID1 = @pDocumentId1   ");
                _sql_str_query.AppendLine(" WHERE   AMP_OPERATION_ID = @pOperationId   ");

                using (SqlCommand _sql_cmd = new SqlCommand(_sql_str_query.ToString(), _sql_transaction.Connection, _sql_transaction))
                {
                  _sql_cmd.Parameters.Add("@pOperationId", SqlDbType.BigInt).Value = _operation_id;
                  _sql_cmd.Parameters.Add("@pDocumentId1", SqlDbType.BigInt).Value = _document_id;

                  _rows_affected = _sql_cmd.ExecuteNonQuery();
                }

                // One row is expected per operation id; a different count is only logged, and the
                // operation stays in the deletion list added above.
                if (_rows_affected != 1)
                {
                  Log.Error("DB_CreateWitholdingDoc.UPDATE OpId=" + _operation_id.ToString());
                }
                else
                {
                  WELVOLIA.CommonA.Misc.WriteLog(string.Format("DB_CreateWitholdingDoc - UPDATE   ACCOUNT_MAJOR_PRIZES --> OK"), Log.Type.Message);
                  String _output_path;

                  // An empty OutputPath skips writing files to disk; the documents stay stored in
                  // the database only.
                  _output_path = GeneralParam.GetString("Witholding.Document", "OutputPath", "");

                  if (!String.IsNullOrEmpty(_output_path) && !_doc_list.Save(_output_path))
                  {
                    WELVOLIA.CommonA.Misc.WriteLog(string.Format("DB_CreateWitholdingDoc - Documents not saved to path: {0}", _output_path), Log.Type.Message);
                  }                    
                }

              }//if
            }//if
            #endregion Numerate Documents
          }//for

          // Queue cleanup runs on the same transaction as the inserts and updates, before the
          // commit.
          DB_DeleteMajorPrizes(_operation_ids, _sql_transaction);

          // Commits the DB_TRX transaction even when the work above ran on a caller-supplied
          // transaction.
          _db_trx.SqlTransaction.Commit();

          WELVOLIA.CommonA.Misc.WriteLog(string.Format("DB_CreateWitholdingDoc - END - return document"), Log.Type.Message);

          return _doc_list;
        }
        catch (Exception _ex)
        {
          // After an exception no commit is attempted; the DB_TRX is disposed as the using block
          // ends and an empty list is returned.
          Log.Exception(_ex);
        } // catch
      }

      WELVOLIA.CommonA.Misc.WriteLog(string.Format("DB_CreateWitholdingDoc - END - return empty document"), Log.Type.Message);

      return new DocumentList();
    }

    private static string GetMajorPrizesSql(Int64 OperationId)
    {
      StringBuilder _sb = new StringBuilder();

      WELVOLIA.CommonA.Misc.WriteLog(string.Format("GetMajorPrizesSql BEGIN - OperationId {0}", OperationId), Log.Type.Message);

      // Zero reads every queued prize through MAJOR_PRIZES_TO_GENERATE; any other id reads that
      // prize directly, whether queued or not.
      if (OperationId == 0)
      {
        _sb.AppendLine(" SELECT MPG.mpg_operation_id,                       ");
        _sb.AppendLine("        AMP.amp_prize                               ");
        _sb.AppendLine("FROM MAJOR_PRIZES_TO_GENERATE MPG                   ");
        _sb.AppendLine(" INNER JOIN ACCOUNT_MAJOR_PRIZES AMP                ");
        _sb.AppendLine("   ON AMP.amp_operation_id = MPG.mpg_operation_id   ");
        // The inner join drops prizes whose account row is missing.
        _sb.AppendLine(" INNER JOIN ACCOUNTS AC                             ");
        _sb.AppendLine("   ON AC.ac_account_id = AMP.amp_account_id         ");
      }
      else
      {
        // The alias keeps the column name mpg_operation_id, so the caller reads the same column
        // from both queries.
        _sb.AppendLine(" SELECT AMP.amp_operation_id  as  mpg_operation_id, ");
        _sb.AppendLine("        AMP.amp_prize                               ");
        _sb.AppendLine(" FROM  ACCOUNT_MAJOR_PRIZES AMP                     ");
        _sb.AppendLine(" INNER JOIN ACCOUNTS AC                             ");
        _sb.AppendLine("     ON AC.ac_account_id = AMP.amp_account_id       ");        
        _sb.AppendLine(" WHERE AMP.amp_operation_id = @pOperationId");
      }

      WELVOLIA.CommonA.Misc.WriteLog(string.Format("GetMajorPrizesSql END"), Log.Type.Message);

      return _sb.ToString();
    }

    public static Boolean DB_CreateWitholdingDoc(Int64 OperationId, SqlTransaction SqlTrx, ref DocumentList ListWitholding)
    {

      // Overwrites whatever list the caller passed in, even when the result is empty.
      ListWitholding = Witholding.DB_CreateWitholdingDoc(OperationId, SqlTrx);

      if (ListWitholding.Count > 0)
      {
        return true;
      }
      return false;
    }
    #region " Private "


    private static void DB_DeleteMajorPrizes(List<String> OperationIds, SqlTransaction SqlTrx)
    {
      StringBuilder _sb = new StringBuilder();

      // A null or empty list issues no statement.
      if (OperationIds != null && OperationIds.Count > 0)
      {
        List<String> _ids = new List<String>();
        Int64 _id;

        foreach (String _operation_id in OperationIds)
        {
          // Each id is re-parsed so only integer text reaches the concatenated IN list; ids that
          // fail to parse are dropped. Example: "12" and "34" give "IN (12,34)".
          if (Int64.TryParse(_operation_id, out _id))
          {
            _ids.Add(_id.ToString());
          }
        }

        if (_ids.Count == 0)
        {
          return;
        }

        _sb.AppendLine(" DELETE   FROM MAJOR_PRIZES_TO_GENERATE ");
        _sb.AppendLine("  WHERE  MPG_OPERATION_ID IN (" + string.Join(",", _ids.ToArray()) + ")");

        // Uses the given transaction, so the delete commits or is discarded together with the
        // document inserts.
        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _sql_cmd.ExecuteNonQuery();
        }
      }
    }
    
    private static Currency GetTax(EVIDENCE_TYPE WithHoldingType, Currency Tax1, Currency Tax2)
    {
      // EXCEL_INFORMATIVO and UNKNOWN take Tax1; every other type, including ESTATAL, takes Tax2.
      switch (WithHoldingType)
      {
        case EVIDENCE_TYPE.EXCEL_INFORMATIVO:
        case EVIDENCE_TYPE.UNKNOWN:
          return Tax1;
      }
      return Tax2;
    }

    // Returns the site identifier
    private static String GetSiteId()
    {
      int _siteIdInt;
      string _siteIdString;

      // Site identifier
      _siteIdString = Misc.ReadGeneralParams("Site", "Identifier");

      // A non-integer site id logs a warning and returns "XXXX" instead of a padded number.
      if (!Int32.TryParse(_siteIdString, out _siteIdInt))
      {
        //If is not integer return String
        Log.Warning("Witholding.GetSiteId does not obtain an integer");
        return "XXXX";
      }

      // Pads to at least four digits: "7" gives "0007", while 12345 stays "12345".
      return _siteIdInt.ToString("0000");
    }

    // Returns the withholding document folio
    private static String GetFolio(String SiteId, String TipoOperacion, String NumeroRecibo)
    {
      // Joins the parts with no separator: "0007", "A", "15" gives "0007A15".
      return String.Format("{0}{1}{2}", SiteId, TipoOperacion, NumeroRecibo);
    }

    // Returns the Name of the file to save the document from parameters
    private static String GetDocumentFilename(EVIDENCE_TYPE WihtHoldingType, DateTime PrizeDatetime, String PlayerId, String FileExtension, String SiteId)
    {
      WELVOLIA.CommonA.Misc.WriteLog(string.Format("Witholding.GetDocumentFilename - BEGIN"), Log.Type.Message);

      String _filename;

      // Layout is Evidence_site_player_ then year, two-digit month and day of the prize, then the
      // current minute and second, then _TAX_ with the enum name and a dot before the extension.
      // Example: month 3 becomes "03".
      _filename = String.Format("Evidence_{0}_{1}_{2}{3}{4}{5}{6}_TAX_{7}.{8}",
                                SiteId,                       // Site Identifier
                                PlayerId,                     // PlayerID (preferred CURP else RFC)
                                PrizeDatetime.Year.ToString(),  // Year
                                PrizeDatetime.Month.ToString("00"),  // Month
                                PrizeDatetime.Day.ToString("00"),  // Day
                                DateTime.Now.Minute.ToString("00"),  // Minute
                                DateTime.Now.Second.ToString("00"),  // Second
                                WihtHoldingType,           // Doc Type
                                FileExtension                // Extension
                                );

      WELVOLIA.CommonA.Misc.WriteLog(string.Format("Witholding.GetDocumentFilename - END Document_file_name: {0}", _filename), Log.Type.Message);

      return _filename;
    }

    #endregion Private

    #endregion Database
  }
}
