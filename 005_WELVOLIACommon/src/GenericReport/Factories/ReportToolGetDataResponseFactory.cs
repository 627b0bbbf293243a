/*
 * Turns the DataSet returned by a report stored procedure into a ReportToolGetDataResponse,
 * pairing the i-th result table with the i-th configured sheet. Each table has its columns renamed
 * to localized labels and takes the sheet name as its table name. It is then wrapped together with
 * the sheet's column and language definitions. Tables with one column and no rows are left out of
 * the response and detached from their DataSet. The parameterless and message-only Create
 * overloads build failure responses with no sheet data.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using WELVOLIA.Common;

namespace WELVOLIA.Common.GenericReport.Factories
{
    /// <summary>
    /// factory that builds the ReportToolGetDataResponse entity 
    /// </summary>
    class ReportToolGetDataResponseFactory
    {
        /// <summary>
        /// Create the entity with datagrid data of report 
        /// </summary>
        /// <param name="request"></param>
        /// <param name="dts"></param>
        /// <returns></returns>
        internal static ReportToolGetDataResponse Create(GetDataBaseReportRequest request, DataSet dts)
        {
            ReportToolGetDataResponse _response = new ReportToolGetDataResponse();
            _response.MetaDatas = new List<ReportToolDesignSheetsDataDTO>();

            // The pairing is by position, so a procedure that returns more or fewer tables than
            // configured sheets is rejected before anything is built. A null Sheets array is
            // rejected the same way.
            if(request.Report.Sheets == null || dts.Tables.Count != request.Report.Sheets.Length)
                throw new IndexOutOfRangeException("The number of sheets is different to the result of the store");

            for (int i = 0; i < dts.Tables.Count; i++)
            {
                ReportToolDesignSheetsDataDTO _metaData = new ReportToolDesignSheetsDataDTO();
                _metaData.DataReport = dts.Tables[i];
                SetLanguageColumns(request.Report.Sheets[i].Columns, _metaData.DataReport);
                // Table names must be unique within a DataSet, so two sheets with the same name
                // make this assignment throw.
                _metaData.DataReport.TableName = request.Report.Sheets[i].SheetName;
                _metaData.Columns = request.Report.Sheets[i].Columns;
                _metaData.LanguageResources = request.Report.Sheets[i].LanguageResources;
                // A table with exactly one column and zero rows is still renamed but not added. A
                // table with one column and some rows, or with several columns and no rows, is
                // kept.
                if (!(dts.Tables[i].Columns.Count == 1 && dts.Tables[i].Rows.Count == 0))
                {
                    _response.MetaDatas.Add(_metaData);
                }
            }

            // All the tables belong to one DataSet, so the first pass removes every single-column
            // empty table from it and later passes find none.
            foreach (ReportToolDesignSheetsDataDTO _metaData in _response.MetaDatas)
            {
                List<DataTable> _removeTables = new List<DataTable>();
                
                foreach (DataTable _dataTable in _metaData.DataReport.DataSet.Tables)
                {
                    if (_dataTable.Columns.Count == 1 && _dataTable.Rows.Count == 0)
                    {
                        _removeTables.Add(_dataTable);
                    }
                }

                foreach (DataTable _dataTable in _removeTables)
                {
                    _metaData.DataReport.DataSet.Tables.Remove(_dataTable);
                }
            }

            _response.Code = 1;
            _response.Success = true;
            _response.Message = "It was successfully obtained information";
            return _response;
        }

        /// <summary>
        /// Create the entity without datagrid data of report 
        /// </summary>
        /// <returns></returns>
        internal static ReportToolGetDataResponse Create()
        {
            // Code 7763 is what the service returns after a SqlException. MetaDatas is null here,
            // so callers must check Success before reading it.
            return new ReportToolGetDataResponse()
            {
                Code = 7763,
                Success = false,
                MetaDatas = null,
                Message = ""
            };
        }

        /// <summary>
        /// Create the entity without datagrid data of report 
        /// </summary>
        /// <returns></returns>
        internal static ReportToolGetDataResponse Create(string Message)
        {
            // Code 7764 is used when the procedure returned no result sets. Message carries the
            // informational messages collected from the connection.
            return new ReportToolGetDataResponse()
            {
                Code = 7764,
                Success = false,
                MetaDatas = null,
                Message = Message
            };
        }

        /// <summary>
        /// Without column definitions, the procedure's column names are kept as they are.
        /// </summary>
        private static void SetLanguageColumns(ReportToolDesignColumn[] columns, DataTable dt)
        {
            if (columns == null) { return; }

            foreach (DataColumn _column in dt.Columns)
            {
                // Column names must stay unique within a table, so two columns that resolve to the
                // same label make this assignment throw.
                _column.ColumnName = SearchLabel(_column.ColumnName, columns);
            }
        }

        /// <summary>
        /// Returns the name unchanged when no definition matches, and skips definitions that lack
        /// LanguageResources or either the NLS09 or NLS10 text. The first matching definition wins.
        /// Contains matches case-sensitively and replaces only the matched part, so code TOTAL with
        /// label Sum turns TOTAL_IN into Sum_IN. Equality, and any other match type, compares the
        /// whole name case-insensitively and replaces all of it.
        /// </summary>
        private static string SearchLabel(string code, ReportToolDesignColumn[] columns)
        {
            string _result = code;
            bool _isChange = false;
            foreach (ReportToolDesignColumn column in columns)
            {
                if (column.LanguageResources != null && column.LanguageResources.NLS09 != null && column.LanguageResources.NLS10 != null)
                {
                    switch (column.EquityMatchType)
                    {
                        case EquityMatchType.Contains:
                            if (code.Contains(column.Code))
                            {
                                _result = _result.Replace(column.Code, column.LanguageResources.GetLabel());
                                _isChange = true;
                            }
                            break;
                        case EquityMatchType.Equality:
                        default:
                            if (code.ToLower() == column.Code.ToLower())
                            {
                                _result = column.LanguageResources.GetLabel();
                                _isChange = true;
                            }
                            break;
                    }

                    if (_isChange == true)
                    {
                        _isChange = false;
                        break;
                    }
                }
            }

            return _result;
        }
    }
}
