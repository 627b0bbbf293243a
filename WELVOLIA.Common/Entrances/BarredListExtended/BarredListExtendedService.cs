/*
 * Imports a barred list from a SpreadsheetGear workbook into BLACKLIST_FILE_IMPORTED. It reads the
 * workbook with either fixed Excel rules or rules built from an XML template for a file type. A
 * caller first runs a layout check, which opens the workbook and stores the barred type and the
 * log path, then calls GetData to turn rows into BarredList items, then Process to write them, and
 * last Dispose to close the workbook. Process either matches each item and adds, updates or
 * deletes it inside one transaction, or, when the XML rules ask to delete everything first, swaps
 * the whole set: existing rows are retagged with a marker type, the new rows are bulk copied in
 * slices of 1000, and the marked rows are then deleted, or retagged back if the copy fails. One
 * ImportEventArgs carries counters and messages through every step and goes to OnRowUpdated
 * subscribers, while text lines are appended to the output file.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Text;

namespace WELVOLIA.Common.Entrances.BarredListExtended
{
    using Bralavia.Database;
    using Bralavia.Logger;
    using Constants = Bralavia.Constants;

    /// <summary>
    /// Holds the state of an import: the open workbook, the barred type, the log path, the running
    /// row index and the shared response. The counters and row index are never reset, so they add
    /// up over every call made on the same instance.
    /// </summary>
    public class BarredListExtendedService : Entrances.BarredListExtended.IBarredListExtendedService, System.IDisposable
    {

        //--------------------------------------------------
        // Variables
        //--------------------------------------------------
        IExcelBarredListRules m_rules;

        /// <summary>
        /// Set only by the file-type constructor. The default constructor leaves it null, and
        /// Process and the CRUD methods take null to mean the row-by-row path.
        /// </summary>
        IExcelBarredListRules m_rules_xml ;

        /// <summary>
        /// Returns the IDs of existing rows that match an item for the current barred type, inside
        /// the caller's transaction; Process hands them to Add, Update or Delete.
        /// </summary>
        IMatchBarredList m_match;
        IBarredListRepository m_repository;

        /// <summary>
        /// Running row number used in warnings and errors. It is incremented before each row is
        /// checked, so the first row reports 1.
        /// </summary>
        int m_index;

        /// <summary>
        /// Opened by either layout check; GetData reads from it and Dispose closes it.
        /// </summary>
        SpreadsheetGear.IWorkbook m_excel;

        /// <summary>
        /// True while no workbook is open. The constructors start it true so Dispose does nothing
        /// before a layout check, and the layout check sets it false.
        /// </summary>
        bool m_disposed;
        /// <summary>
        /// BLKF_ID_TYPE of the list being imported, set by the layout check. Inserts, updates and
        /// the delete-all swap all work on rows of this type.
        /// </summary>
        int m_barred_type;

        /// <summary>
        /// Path appended to by WriteLog. It stays null until a layout check runs, and WriteLog only
        /// logs the exception that AppendText raises on a null path.
        /// </summary>
        string m_fileOut;

        /// <summary>
        /// Created once for the whole life of the instance. Every step adds counters, errors or
        /// warnings to it, and it is the argument of every OnRowUpdated call.
        /// </summary>
        ImportEventArgs m_response;

        /// <summary>
        /// Chooses which rule set GetData and ContainMandatoryFields use; true only with the
        /// file-type constructor.
        /// </summary>
        bool m_is_From_Xml;

        /// <summary>
        /// BLKF_ID_TYPE values used as markers. Add writes 7000 when the XML rules ask for
        /// delete-all, and existing rows carry 8000 between MarkForDelete and DeleteMarked. Both
        /// must differ from any real barred type, or the swap could not tell old rows from new
        /// ones.
        /// </summary>
        private int m_barred_type_mark_insert = 7000;
        private int m_barred_type_mark_delete = 8000;

        //--------------------------------------------------
        // Propertys
        //--------------------------------------------------
        public ImportEventArgs Response
        {
            get { return m_response; }
        }


        /// <summary>
        /// Template fields that failed CheckXmlTemplate in the file-type constructor.
        /// IsValidLayoutFromXml reports each one as an error; the default constructor leaves this
        /// null.
        /// </summary>
        List<FieldItem> incorrect_Xml_fields;

        //--------------------------------------------------
        // Constructor
        //--------------------------------------------------
        public BarredListExtendedService()
        {
            // Sets up only the fixed Excel rules, so m_rules_xml stays null.
            m_rules = new ExcelBarredListRules();
            m_repository = new BarredListRepository();
            m_match = new MatchBarredList();
            m_disposed = true;
            m_index = 0;
            m_response = ImportEventArgsFactory.Create();
            m_is_From_Xml = false;

        }

        public BarredListExtendedService(BlackListFileType fileType)
        {
            // The rules are built for the file type and the template is checked at once, so
            // template problems are known before any workbook is opened.
            m_rules_xml = new ExcelBarredListRulesFromXml(fileType);
            
            incorrect_Xml_fields = ((ExcelBarredListRulesFromXml)m_rules_xml).CheckXmlTemplate();

            m_repository = new BarredListRepository();
            m_match = new MatchBarredList();
            m_disposed = true;
            m_index = 0;
            m_response = ImportEventArgsFactory.Create();

            m_is_From_Xml = true;
        }
   
        //--------------------------------------------------
        // Delegates
        //--------------------------------------------------
        public event RowUpdatedExtendedEvent OnRowUpdated;
 
        //--------------------------------------------------
        // Methods
        //--------------------------------------------------
        public BarredListResult<Constants.Legacy.ValidLayoutResult> IsValidLayoutFromXml(string path, int barredType, string fileOut)
        {
            // Starts as VALID_LAYOUT and is kept only when no check returns early. Early returns
            // give INVALID_DATA or INVALID_LAYOUT with true as the second argument; only the catch
            // gives false.
            BarredListResult<Constants.Legacy.ValidLayoutResult> result;
            DateTime init = DateTime.Now;
            try
            {
                // Set Valid Layout result
                result = BarredListResultFactory<Constants.Legacy.ValidLayoutResult>.Create(Constants.Legacy.ValidLayoutResult.VALID_LAYOUT, true);

                // Opening the workbook also stores the barred type and log path that GetData,
                // Process and WriteLog use later. A failure here goes to the catch below.
                m_excel = SpreadsheetGear.Factory.GetWorkbook(path);
                // From here Dispose will close the workbook.
                m_disposed = false;
                m_barred_type = barredType;
                m_fileOut = fileOut;


                // m_rules_xml is set only by the file-type constructor. After the default
                // constructor this call throws and the method returns EXCEPTION. When ExistData
                // reports no data, the layout checks below are skipped.
                if (!m_rules_xml.ExistData(m_excel))
                {

                    // Each failure path records one error on row 0, stamps the elapsed time and
                    // notifies subscribers. It writes the response text to both the output file
                    // and the general log before returning.
                    AddError(ErrorDetailFactory.Create(Resource.String("STR_FRM_EXTENDEDBARREDLIST_IMPORT_DATA_ERROR"),
                                                       0));
                    m_response.Elapsed = DateTime.Now - init;
                    NotifyRowUpdated(m_response);
                    WriteLog(m_response.ToString());
                    Log.Message(m_response.ToString());

                    return BarredListResultFactory<Constants.Legacy.ValidLayoutResult>.Create(Constants.Legacy.ValidLayoutResult.INVALID_DATA, true);
                }

                // The XML path checks the template's own mandatory field list, while IsValidLayout
                // checks the field names read from the workbook.
                IList<string> mandatoryFields = m_rules_xml.GetMandatoryFields();
                if (!m_rules_xml.ContainMandatoryFields(mandatoryFields))
                {
                    AddError(ErrorDetailFactory.Create(Resource.String("STR_FRM_EXTENDEDBARREDLIST_FROM_XML_IMPORT_LAYOUT_ERROR"),
                                                       0));
                    m_response.Elapsed = DateTime.Now - init;
                    NotifyRowUpdated(m_response);
                    WriteLog(m_response.ToString());
                    Log.Message(m_response.ToString());

                    return BarredListResultFactory<Constants.Legacy.ValidLayoutResult>.Create(Constants.Legacy.ValidLayoutResult.INVALID_LAYOUT, true);

                }

                // Template problems are reported only here, one error per field, after the data
                // and mandatory checks pass. For example, two bad fields add two errors and raise
                // ProcessedErrors by 2.
                if (incorrect_Xml_fields.Count > 0)
                {
                    foreach (FieldItem column in incorrect_Xml_fields)
                    {
                        AddError(ErrorDetailFactory.Create(

                        string.Format(Resource.String("STR_FRM_EXTENDEDBARREDLIST_FROM_XML_INCORRECT_FIELD"), column.Name), 0));
                    }

                    m_response.Elapsed = DateTime.Now - init;
                    NotifyRowUpdated(m_response);
                    WriteLog(m_response.ToString());
                    Log.Message(m_response.ToString());

                    return BarredListResultFactory<Constants.Legacy.ValidLayoutResult>.Create(Constants.Legacy.ValidLayoutResult.INVALID_LAYOUT, true);
                }


            }
            catch (Exception ex)
            {

                // Any exception, including one from opening the workbook, becomes one error
                // carrying its message and an EXCEPTION result.
                AddError(ErrorDetailFactory.Create(ex.Message,
                                                    0));

                m_response.Elapsed = DateTime.Now - init;
                NotifyRowUpdated(m_response);
                WriteLog(m_response.ToString());
                Log.Message(m_response.ToString());
                result = BarredListResultFactory<Constants.Legacy.ValidLayoutResult>.Create(Constants.Legacy.ValidLayoutResult.EXCEPTION, false);
                Log.Exception(ex);
            }
            return result;
        } // IsValidLayoutFromXml

        public BarredListResult<Constants.Legacy.ValidLayoutResult> IsValidLayout(string path, int barredType, string fileOut)
        {
            BarredListResult<Constants.Legacy.ValidLayoutResult> result;
            DateTime init = DateTime.Now;
            try
            {
                // Set Valid Layout result
                result = BarredListResultFactory<Constants.Legacy.ValidLayoutResult>.Create(Constants.Legacy.ValidLayoutResult.VALID_LAYOUT, true);

                // Same setup as the XML check: it opens the workbook, marks it for Dispose and
                // stores the barred type and log path.
                m_excel = SpreadsheetGear.Factory.GetWorkbook(path);
                m_disposed = false;
                m_barred_type = barredType;
                m_fileOut = fileOut;


                if (!m_rules.ExistData(m_excel))
                {

                    AddError(ErrorDetailFactory.Create(Resource.String("STR_FRM_EXTENDEDBARREDLIST_IMPORT_DATA_ERROR"),
                                                       0));
                    m_response.Elapsed = DateTime.Now - init;
                    NotifyRowUpdated(m_response);
                    WriteLog(m_response.ToString());
                    Log.Message(m_response.ToString());

                    return BarredListResultFactory<Constants.Legacy.ValidLayoutResult>.Create(Constants.Legacy.ValidLayoutResult.INVALID_DATA, true);
                }

                // The field names come from the workbook itself and must include the mandatory
                // ones.
                IList<string> mandatoryFields = m_rules.GetFields(m_excel);
                if (!m_rules.ContainMandatoryFields(mandatoryFields))
                {
                    AddError(ErrorDetailFactory.Create(Resource.String("STR_FRM_EXTENDEDBARREDLIST_IMPORT_LAYOUT_ERROR"),
                                                       0));
                    m_response.Elapsed = DateTime.Now - init;
                    NotifyRowUpdated(m_response);
                    WriteLog(m_response.ToString());
                    Log.Message(m_response.ToString());

                    return BarredListResultFactory<Constants.Legacy.ValidLayoutResult>.Create(Constants.Legacy.ValidLayoutResult.INVALID_LAYOUT, true);

                }

            }
            catch (Exception ex)
            {

                // As in the XML check, the exception message becomes a row-0 error and the result
                // is EXCEPTION with false.
                AddError(ErrorDetailFactory.Create(ex.Message,
                                                    0));

                m_response.Elapsed = DateTime.Now - init;
                NotifyRowUpdated(m_response);
                WriteLog(m_response.ToString());
                Log.Message(m_response.ToString());
                result = BarredListResultFactory<Constants.Legacy.ValidLayoutResult>.Create(Constants.Legacy.ValidLayoutResult.EXCEPTION, false);
                Log.Exception(ex);
            }
            return result;
        } // IsValidLayout

        /// <summary>
        /// Gets de data from excel
        /// </summary>
        /// <returns></returns>
        public IList<BarredList> GetData()
        {
            // Needs a layout check first, because m_excel is only opened there. The rule set gets
            // the shared response and NotifyRowUpdated, so it can report progress and problems in
            // each row while reading.
            IList<BarredList> result;
            if (m_is_From_Xml)
            {
                result = m_rules_xml.GetData(m_excel, m_response, NotifyRowUpdated);
            } else
            {
                 result = m_rules.GetData(m_excel, m_response, NotifyRowUpdated);
            }
           
            
            return result;
        } // GetData

        /// <summary>
        /// Process the data
        /// </summary>
        /// <param name="barredList"></param>
        public bool Process(IList<BarredList> barredList)
        {
            // Replaced for each row by the IDs found for that row.
            IList<int> matchIDs;
            string MINIMUM_REQUIRED_FIELDS_ERROR;
            DateTime init;
            bool resultOK = false;

            bool markedInserted = false;

            init = DateTime.Now;
            resultOK = false;

            // A null list is refused before any counter or event changes.
            if (barredList == null)
            {
                return false;
            }

            MINIMUM_REQUIRED_FIELDS_ERROR = Resource.String("STR_FRM_EXTENDEDBARREDLIST_IMPORT_MANDATORY_FIELDS_ERROR");

            // Waiting process start
            m_response.ProcessType = ImportEventArgs.EnumImportProcesType.IMPORTING;
            // Any warnings already counted on the response are added to the total. For example, 95
            // items and 5 earlier warnings give RowCount 100 and PendingRows 95.
            m_response.RowCount = barredList.Count + m_response.ProcessedWarnings;
            m_response.PendingRows = barredList.Count;
            NotifyRowUpdated(m_response);

            matchIDs = new List<int>();

            // Runs the row-by-row path unless the XML rules ask for delete-all. With the default
            // constructor m_rules_xml is null, so this path is always taken.
            if (m_rules_xml == null || !m_rules_xml.DeleteAllBeforeImport)
            {
                // All rows share one transaction. A thrown exception rolls back every change made
                // by this call, but rows that only add warnings or errors do not stop the commit.
                using (DB_TRX trx = new DB_TRX())
                {
                    try
                    {
                        foreach (BarredList item in barredList)
                        {
                            // Incremented before the checks, so this row's warnings and errors
                            // carry its number.
                            m_index++;

                            // First check: Mandatory fields
                            if (!ContainMandatoryFields(item))
                            {
                                // A row missing a mandatory field gets a warning and is skipped:
                                // no match lookup and no write.
                                AddWarning(WarningFactory.Create(MINIMUM_REQUIRED_FIELDS_ERROR, m_index));

                            }
                            else
                            {
                                // The lookup runs in the same transaction, so rows written earlier
                                // in this loop can match later rows.
                                matchIDs = m_match.IsFoundMatch(item, m_barred_type, trx.SqlTransaction);

                                // Second check: CRUD
                                Process(matchIDs, item, trx.SqlTransaction);
                            }

                            // Progress moves by one row whatever the outcome for that row.
                            m_response.PendingRows--;
                            NotifyRowUpdated(m_response);
                        }


                        // AddWarning also raises ProcessedErrors, so any warning, or any error
                        // counted before this call, leaves resultOK false. The details then go to
                        // the output file.
                        if (m_response.ProcessedErrors > 0)
                        {
                            foreach (ErrorDetail errorDetail in m_response.ErrorsDetails)
                            {
                                WriteLog(errorDetail.RowNumber + " ERROR - " + errorDetail.DescriptionError);
                            }
                            foreach (Warning warningDetail in m_response.WarningList)
                            {
                                WriteLog(warningDetail.RowNumber + " Warning - " + warningDetail.Message);
                            }
                        }
                        else
                        {
                            resultOK = true;
                        }


                        // The commit happens whatever the counters say; only an exception leads to
                        // the rollback below.
                        trx.Commit();
                        //Commit
                    }
                    catch (Exception ex)
                    {
                        // After the rollback the method returns false at once and skips the
                        // elapsed time and final notification below.
                        WriteLog(ex.Message);
                        //Rollback
                        trx.Rollback();
                        Log.Exception(ex);
                        return false;
                    }
                }

            }
            else
            {
                // Delete-all swap, step one: existing rows of m_barred_type are retagged with the
                // 8000 marker, so the new rows can go in under the real type while the old ones
                // can still be told apart.
                if (m_rules_xml.DeleteAllBeforeImport && MarkForDelete(false))
                {
                    markedInserted = true;

                }

                // Step two runs only if the retagging finished. An empty list makes
                // BulkInsertProcess return false, which also leads to the restore below.
                if (markedInserted && BulkInsertProcess(barredList))
                {
                    // Replaces the totals that BulkInsertProcess added slice by slice with the
                    // list size.
                    m_response.ProcessedOk = barredList.Count;
                    m_response.PendingRows = 0;
                    resultOK = true;
                }
                else
                {
                    markedInserted = false;
                    resultOK = false;
                }

                // Step three: on success the marked old rows are deleted. Otherwise
                // MarkForDelete(true) moves every 8000 row back to m_barred_type.
                if (markedInserted)
                {
                    DeleteMarked(3);
                }
                else
                {
                    MarkForDelete(true);
                }
            }

            // Both paths end by stamping the elapsed time, notifying subscribers and writing the
            // summary to both logs.
            m_response.Elapsed = DateTime.Now - init;
            NotifyRowUpdated(m_response);
            WriteLog(m_response.ToString());
            Log.Message(m_response.ToString());



            return resultOK;



        } // Process

        /// <summary>
        /// Reads up to 1000 BLKF_ID values of one BLKF_ID_TYPE as strings, ready to join into an IN
        /// list. Callers loop on it, because each of their passes retypes or removes the rows it
        /// read. With Tries at 3, a thrown exception allows up to three more attempts before the
        /// method logs, sets Selected to null and returns false.
        /// </summary>
        private bool SelectForDelete( int IdType, out List<string> Selected, int Tries = 3)
        {
            List<string> Ids = new List<string>();
            StringBuilder sb = new StringBuilder();
            bool retry = false;

            try
            {

                using (DB_TRX trx = new DB_TRX())
                {
                    // TOP 1000 caps each pass. For example, 2500 rows of the type take reads of
                    // 1000, 1000 and 500 in the callers' loops, plus a last read that returns
                    // none.
                    sb.AppendLine(string.Format("SELECT TOP 1000 BLKF_ID FROM BLACKLIST_FILE_IMPORTED WHERE BLKF_ID_TYPE = {0}", IdType));
                    using (SqlCommand cmd = new SqlCommand(sb.ToString(), trx.SqlConnection, trx.SqlTransaction))
                    {
                        // A closed connection counts as a failed attempt: nothing is read, and the
                        // method calls itself again below while Tries is above 0.
                        if (trx.SqlConnection.State == System.Data.ConnectionState.Closed)
                        {
                            retry = true;
                            Tries--;
                        }
                        else
                        {
                            using (SqlDataReader reader = cmd.ExecuteReader())
                            {
                                while (reader.Read())
                                {
                                    Ids.Add(reader.GetInt32(0).ToString());
                                }
                            }
                        }


                    }


                    Selected = Ids;
                }

                if (retry && Tries>0)
                {
                    SelectForDelete(IdType, out Selected, Tries);
                }
            }

            catch (Exception ex)
            {
                if (Tries > 0)
                {
                    Tries--;
                    SelectForDelete(IdType, out Selected, Tries);
                }
                else
                {
                    WriteLog("SelectForDelete failed: " + ex.Message);
                    Log.Exception(ex);


                    Selected = null;
                    return false;

                }
                
            }
            return true;
        }


        /// <summary>
        /// Builds one DataTable from the items and bulk copies it in slices of 1000 rows, each in
        /// its own transaction. It returns false on an empty list or on the first slice that fails,
        /// and slices copied before that stay committed.
        /// </summary>
        private bool BulkInsertProcess(IList<BarredList> barredList)
        {
            bool resultOK = false;

            DataTable ResultTable = new DataTable();

            if (barredList.Count == 0)
            {
                return false;
            }

            // Columns come from the first item's fields, so every item must give the same column
            // names. Fields without a column name are left out.
            foreach (WELVOLIA.Common.Utilities.DataBaseFieldResource dataBaseField in WELVOLIA.Common.Utilities.ObjectHelper.GetFields<BarredList>(barredList[0]))
            {
                if (dataBaseField.ColumnName != null && !string.IsNullOrEmpty(dataBaseField.ColumnName))
                {
                    ResultTable.Columns.Add(dataBaseField.ColumnName);
                }
            }

            // blkf_id_type is not one of the item's fields, so it is added here and set to
            // m_barred_type on every row.
            ResultTable.Columns.Add("blkf_id_type");

            foreach (BarredList item in barredList)
            {
                DataRow row = ResultTable.NewRow();

                foreach (WELVOLIA.Common.Utilities.DataBaseFieldResource dataBaseField in WELVOLIA.Common.Utilities.ObjectHelper.GetFields<BarredList>(item))
                {
                    if (dataBaseField.ColumnName != null && !string.IsNullOrEmpty(dataBaseField.ColumnName))
                    {
                        // The blacklist reason enum is stored as its int value, or null when it is
                        // unset. Other fields go in unchanged, with null turned into DBNull.
                        if(dataBaseField.DataType == typeof(Entrances.Enums.ENUM_BLACKLIST_REASON))
                        {
                            row[dataBaseField.ColumnName] = 
                            (dataBaseField.ObjectValue!= null) ?
                            (int)(WELVOLIA.Common.Entrances.Enums.ENUM_BLACKLIST_REASON)dataBaseField.ObjectValue : (int?)null;

                        }
                        else
                        {
                            row[dataBaseField.ColumnName] = (dataBaseField.ObjectValue == null) ? DBNull.Value : dataBaseField.ObjectValue;

                        }

                        
                    }
                }

                row["blkf_id_type"] = m_barred_type;
                ResultTable.Rows.Add(row);
            }

            // hardcoding the 1000 rows batches
            int BatchTotal = ResultTable.Rows.Count / 1000;
            int LastBatchRows = ResultTable.Rows.Count % 1000;

            DataTable dataTableToBulk;
            // Clone copies only the columns, so one slice table is filled, sent and emptied on
            // each pass.
            dataTableToBulk = ResultTable.Clone();

            int i, j = 0, works;

            for (i = 0; i <= BatchTotal; ++i)
            {
                j = i * 1000;
                if (i == BatchTotal)
                {
                    works = LastBatchRows;
                }
                else
                {
                    works = 1000;
                }

                for (int h = j; h < (j + works); h++)
                {
                    dataTableToBulk.ImportRow(ResultTable.Rows[h]);
                }

                // Progress moves by the slice size only after that slice commits. The loop stops
                // at the first failure.
                resultOK = InsertBatch(dataTableToBulk, i, 3);
                if (resultOK)
                {
                    m_response.PendingRows -= works;
                    m_response.ProcessedOk += works;
                    NotifyRowUpdated(m_response);
                }
                else
                {
                    break;
                }


                // Cleanup for the next batch
                dataTableToBulk.Rows.Clear();
            }

            return resultOK;
        }

        /// <summary>
        /// Bulk copies one slice into BLACKLIST_FILE_IMPORTED with KeepIdentity, then commits.
        /// After a failure it calls itself again while Tries is above 0, so the default of 3 allows
        /// up to four attempts before it logs and returns false.
        /// </summary>
        private bool InsertBatch(DataTable DtBatch, int i, int Tries = 3)
        {
            try
            {
                using (DB_TRX trx = new DB_TRX())
                {
                    using (SqlBulkCopy insertToBlackList = new SqlBulkCopy(trx.SqlConnection, SqlBulkCopyOptions.KeepIdentity, trx.SqlTransaction))
                    {
                        insertToBlackList.BatchSize = 1000;
                        insertToBlackList.DestinationTableName = "BLACKLIST_FILE_IMPORTED";

                        foreach (DataColumn item in DtBatch.Columns)
                        {
                            // Columns are mapped by name, so the DataTable's column order does not
                            // matter, but each name must exist in the table.
                            insertToBlackList.ColumnMappings.Add(item.ColumnName, item.ColumnName);
                        }

                        insertToBlackList.WriteToServer(DtBatch);
                        trx.Commit();

                    }
                    return true;
                }
            }
            catch (Exception ex)
            {
                if (Tries > 0)
                {
                    Tries--;
                    return InsertBatch(DtBatch, i, Tries);
                }
                else
                {
                    Log.Exception(ex);

                    WriteLog("BulkInsert failed: " + ex.Message);

                }

                return false;
            }
        }


        /// <summary>
        /// Deletes all rows tagged with the 8000 marker, up to 1000 per pass, each pass in its own
        /// transaction. It reads the next set after each delete until a read comes back empty.
        /// </summary>
        private bool DeleteMarked(int Tries = 3)
        {            
            List<string> Ids = new List<string>();
            int iter = 0;

            try
            {

                SelectForDelete(m_barred_type_mark_delete, out Ids);

                // If SelectForDelete gives up and hands back null, this Count check throws and
                // lands in the catch below.
                while (Ids.Count > 0)
                {
                    iter++;

                    using (DB_TRX trx = new DB_TRX())
                    {
                        // The IN list is built from the IDs just read, and the type condition is
                        // kept so only marker rows are removed.
                        using (SqlCommand cmd = new SqlCommand(
                            string.Format("DELETE FROM BLACKLIST_FILE_IMPORTED WHERE BLKF_ID_TYPE = {0}", m_barred_type_mark_delete)
                            + " AND BLKF_ID IN(" + String.Join(",", Ids.ToArray()) + ")", trx.SqlConnection, trx.SqlTransaction))
                        {


                            cmd.ExecuteNonQuery();
                            trx.Commit();

                        }
                    }
                    
                    Ids.Clear();
                    SelectForDelete(m_barred_type_mark_delete, out Ids);
                }
                return true;

            }
            catch (Exception ex)
            {
                // Retries by calling itself with one try fewer. Once tries run out, the failure
                // goes only to the output file.
                if (Tries > 0)
                {
                    Tries--;
                    DeleteMarked(Tries);
                }
                else
                {
                    WriteLog("Exception thrown when removing rows: " + ex.Message);
                }

                
                return false;

            }

        }

        /// <summary>
        /// Moves rows between types in passes of up to 1000. With Reverse false, rows of
        /// m_barred_type go to the 8000 marker; with Reverse true, marker rows go back to
        /// m_barred_type. Each pass commits on its own, so a failure partway leaves some rows
        /// moved. On an exception it calls itself again while tries is above 0 and returns that
        /// result.
        /// </summary>
        private bool MarkForDelete(bool Reverse= false, int tries = 3)
        {
            int iter = 0;
            List<string> Ids = new List<string>();
            try
            {              

                // The source type is read again after every pass. Because the update retyped the
                // rows just read, the next read returns other rows, and the loop ends on an empty
                // read.
                SelectForDelete(((Reverse) ? m_barred_type_mark_delete : m_barred_type),out Ids);

                while (Ids.Count > 0)
                {
                    iter++;

                    using (DB_TRX trx = new DB_TRX())
                    {


                        using (SqlCommand cmd = new SqlCommand(

                            $"UPDATE BLACKLIST_FILE_IMPORTED SET BLKF_ID_TYPE = " 
                            + string.Format("{0}", (Reverse ? m_barred_type : m_barred_type_mark_delete )) 
                            + " WHERE BLKF_ID_TYPE = " 
                            +  string.Format("{0}", (Reverse ? m_barred_type_mark_delete : m_barred_type)) 
                            + "  AND BLKF_ID IN(" + String.Join(",", Ids.ToArray()) + ")", trx.SqlConnection, trx.SqlTransaction))
                        {
                            cmd.ExecuteNonQuery();
                            trx.Commit();

                        }
                    }
                    Ids.Clear();
                    SelectForDelete((Reverse) ? m_barred_type_mark_delete : m_barred_type, out Ids);

                }
                return true;

            }
            catch (Exception ex)
            {
                if (tries>0)
                {
                    tries--;
                    return MarkForDelete(Reverse, tries);
                }
                else
                {
                    WriteLog("Exception thrown when marking for delete: " + ex.Message);
                }
                
                return false;

            }

        }
        /// <summary>
        /// Call to event
        /// </summary>
        /// <param name="eventArgs"></param>
        public void NotifyRowUpdated(ImportEventArgs eventArgs)
        {
            // Raises OnRowUpdated with this service as sender and does nothing when there are no
            // subscribers. The rule sets' GetData also receives this method.
            if (OnRowUpdated != null)
            {
                OnRowUpdated(this, eventArgs);
            }
        }

        /// <summary>
        /// Opens, appends one line to and closes m_fileOut on each call. Any failure goes only to
        /// Log.Exception, so writing the log never stops an import.
        /// </summary>
        public void WriteLog(string logLine)
        {
            try
            {
              
                using (StreamWriter file = File.AppendText(m_fileOut))
                {
                    file.WriteLine(logLine);
                }
            }
            catch (Exception ex)
            {

                Log.Exception(ex);
            }
        }

        /// <summary>
        /// Assign Errors
        /// </summary>
        /// <param name="errorDetail"></param>
        private void AddError(ErrorDetail errorDetail)
        {
            // Each error adds one to ProcessedErrors; a single item can add several errors.
            m_response.ProcessedErrors++;

            m_response.ErrorsDetails.Add(errorDetail);
        }

        /// <summary>
        /// Asigna Warnings
        /// </summary>
        /// <param name="warning"></param>
        private void AddWarning(Warning warning)
        {
            // Warnings are also counted in ProcessedErrors, which is why a warning alone makes
            // Process return false on the row-by-row path.
            m_response.ProcessedErrors++;

            m_response.WarningList.Add(warning);
        }

        private void AddOK(string message)
        {
            // Each success adds one to ProcessedOk and replaces Message, so Message holds only the
            // latest success text.
            m_response.ProcessedOk++;
            m_response.Message = message ;
        }

        #region CRUD
        private void Process(IList<int> matchIDs, BarredList item, IDbTransaction trx)
        {
           



            // Under delete-all every row is added, whatever its Action. Otherwise Action picks the
            // operation, and any value other than Add, Update or Delete writes and records
            // nothing.
            if (m_rules_xml != null && m_rules_xml.DeleteAllBeforeImport)
            {
                Add(matchIDs, item, trx);
            } else
            {
                switch (item.Action)
                {


                    case ActionExtendImport.Add:
                        {
                            Add(matchIDs, item, trx);

                            break;
                        }
                    case ActionExtendImport.Update:
                        {
                            Update(matchIDs, item, trx);
                            break;
                        }
                    case ActionExtendImport.Delete:
                        {
                            Delete(matchIDs, item, trx);
                            break;
                        }
                }
            }
            
        }

        /// <summary>
        /// Create new object
        /// </summary>
        /// <param name="matchIDs"></param>
        /// <param name="item"></param>
        private void Add(IList<int> matchIDs, BarredList item, IDbTransaction trx)
        {
            // If matches, warning
            if (matchIDs.Count > 0)
            {
                // A row that already has a match is not inserted again; it gets a warning, which
                // Process counts against the result.
                AddWarning(WarningFactory.Create(Resource.String("STR_FRM_EXTENDEDBARREDLIST_IMPORT_ADD_WARNING"), m_index));
                return;
            }

            if(m_rules_xml != null && m_rules_xml.DeleteAllBeforeImport)
            {
                // Under delete-all the row is written with the 7000 marker type instead of
                // m_barred_type.
                if (!m_repository.Insert(m_barred_type_mark_insert, item, trx))
                {
                    AddError(ErrorDetailFactory.Create(Resource.String("STR_FRM_EXTENDEDBARREDLIST_IMPORT_ADD_ERROR"), m_index));
                    return;
                }
            } else
            {
                if (!m_repository.Insert(m_barred_type, item, trx))
                {
                    AddError(ErrorDetailFactory.Create(Resource.String("STR_FRM_EXTENDEDBARREDLIST_IMPORT_ADD_ERROR"), m_index));
                    return;
                }
            }

            // The account is blocked only after a successful insert, in the same transaction, so a
            // rollback undoes both.
            m_repository.BlockUnlockAccount(item, true, trx);

            AddOK(Resource.String("STR_FRM_EXTENDEDBARREDLIST_IMPORT_ADD_OK"));
        }

        /// <summary>
        /// Update object
        /// </summary>
        /// <param name="matchIDs"></param>
        /// <param name="item"></param>
        private void Update(IList<int> matchIDs, BarredList item, IDbTransaction trx)
        {
            string message;
            bool blocked = false;

            // If not exisit, warning
            if (matchIDs.Count == 0)
            {
                // Update needs at least one existing match; with none, the row gets a warning and
                // nothing is written.
                AddWarning(WarningFactory.Create(Resource.String("STR_FRM_EXTENDEDBARREDLIST_IMPORT_UPDATE_WARNING"), m_index));
                return;
            }


            // Each matching row is updated on its own, so one item can record several successes
            // and errors. For example, three matches with one failure give two OKs and one error.
            foreach (int matchID in matchIDs)
            {
                if (!m_repository.Update(matchID, m_barred_type, item, trx))
                {
                    message = String.Format(Resource.String("STR_FRM_EXTENDEDBARREDLIST_IMPORT_UPDATE_ERROR"), matchID);
                    AddError(ErrorDetailFactory.Create(message, m_index));
                    continue;
                }
                else
                {
                    blocked = true;
                    message = String.Format(Resource.String("STR_FRM_EXTENDEDBARREDLIST_IMPORT_UPDATE_OK"), matchID);
                    AddOK(message);
                    continue;
                }
            }

            // The account is blocked once if at least one update succeeded, even when other
            // matches failed.
            if (blocked)
            {
                m_repository.BlockUnlockAccount(item, true, trx);
            }
            
        }

        /// <summary>
        /// Delete object
        /// </summary>
        /// <param name="matchIDs"></param>
        /// <param name="item"></param>
        private void Delete(IList<int> matchIDs, BarredList item, IDbTransaction trx)
        {
            string message;
            bool unblock = false;

            // If no match, warning
            if (matchIDs.Count == 0)
            {
                AddWarning(WarningFactory.Create(Resource.String("STR_FRM_EXTENDEDBARREDLIST_IMPORT_DELETE_WARNING"), m_index));
                return;
            }

            // Process
            foreach (int matchID in matchIDs)
            {
                // Each match is deleted on its own; a failed delete records an error and the loop
                // goes on to the next ID.
                if (!m_repository.Delete(matchID, trx))
                {
                    message = String.Format(Resource.String("STR_FRM_EXTENDEDBARREDLIST_IMPORT_DELETE_ERROR"), matchID);
                    AddError(ErrorDetailFactory.Create(message, m_index));
                    continue;
                }
                else
                {
                    unblock = true;
                    message = String.Format(Resource.String("STR_FRM_EXTENDEDBARREDLIST_IMPORT_DELETE_OK"), matchID);
                    AddOK(message);
                    continue;
                }

            }

            if (unblock)
            {
                // The account is unblocked, with false, once at least one matching row was
                // removed.
                m_repository.BlockUnlockAccount(item, false, trx);
            }
        }
        #endregion

        #region mandatory
        /// <summary>
        /// Chek mandatory fields
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        private bool ContainMandatoryFields(BarredList item)
        {
            // Stays true only when every mandatory field has a value.
            bool containsMandatory = true;

            if (m_is_From_Xml)
            {
                // The XML rules name mandatory fields by property name. A name with no such
                // property on BarredList reads as null and fails the check. Every field is
                // examined, while the Excel branch stops at the first failure, but both give the
                // same answer.
                foreach (string field in m_rules_xml.GetMandatoryFields())
                {
                    // Extracted the value of the field using reflection from the properties of this class.
                    var attributeValue = item.GetType().GetProperty(field)?.GetValue(item, null)?.ToString();
                    if (string.IsNullOrEmpty(attributeValue))
                    {
                        containsMandatory = false;
                    }
                }
            }
            else
            {

                foreach (string field in m_rules.GetMandatoryFields())
                {
                    // The Excel branch asks the item itself whether a field is missing or invalid.
                    if (item.IsNullOrInvalid(field))
                    {
                        containsMandatory = false;
                        break;
                    }
                }

            }
            return containsMandatory;
        }


        #endregion

        #region dispose

        protected virtual void Dispose(
            bool disposing)
        {
            // The workbook is closed only once, and only after a layout check opened it, since
            // m_disposed is true until then.
            if (!m_disposed)
            {
                if (disposing)
                {
                    m_excel.Close();
                    // destroy
                    m_excel = null;

                }

                // Mark it as disposed to prevent double execution
                m_disposed = true;
            }
        }

        /// <summary>
        /// Clean up
        /// </summary>
        public void Dispose()
        {
            // Release unmanaged resources. If disposing is false,
            // only the following code is executed.

            Dispose(true);

            // This object will be cleaned up by the Dispose method.
            // Therefore, you should call GC.SupressFinalize to
            // take this object off the finalization queue
            // and prevent finalization code for this object
            // from executing a second time.

            GC.SuppressFinalize(this);
        }
        #endregion

    }
}
