/*
 * Holds the report-style mailing kinds. Most follow the same flow: the constructor or Execute sets
 * a report window in m_date_from and m_date_to, a loader reads raw rows through a statistics
 * helper or a new DB_TRX and copies them into a table with localized columns, and Execute
 * serializes the dataset to m_body as XML. TITOHoldvsWin and CoinInReport render HTML instead. The
 * generic report tool kind resolves its configuration and default filters at run time,
 * HourlyScoreReport builds 25 groups of hour columns, and the chip stock report builds one table
 * per chip set. Where Execute returns false, it does so before m_body is set.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using WELVOLIA.CommonA;
using WELVOLIA.Common.GenericReport;
using Bralavia.Logger;
using Bralavia.Constants.Legacy;
using Bralavia.Database;
using System.Linq;
using WELVOLIA.Common.TITO;
using WELVOLIA.Common.WinUp;

namespace WELVOLIA.Common
{
  internal partial class MailingInstance
  {

    /// <summary>
    /// Ticket-out summary for the business day that ends at the last closing time;
    /// LoadFormattedData is public and static and takes its window as arguments.
    /// </summary>
    public class TITOTicketOutReport : MailingInstance
    {
      #region Constants

      /// <summary>
      /// Column positions in the formatted table, in the same order as the thirteen columns added
      /// in LoadFormattedData.
      /// </summary>
      const int FORMATTED_DATETIME = 0;
      const int FORMATTED_PREVIOUS_CREATED_COUNT = 1;
      const int FORMATTED_PREVIOUS_CREATED_AMOUNT = 2;
      const int FORMATTED_PREVIOUS_CASHED_COUNT = 3;
      const int FORMATTED_PREVIOUS_CASHED_AMOUNT = 4;
      const int FORMATTED_PREVIOUS_EXPIRED_COUNT = 5;
      const int FORMATTED_PREVIOUS_EXPIRED_AMOUNT = 6;
      const int FORMATTED_PREVIOUS_VALID_COUNT = 7;
      const int FORMATTED_PREVIOUS_VALID_AMOUNT = 8;
      const int FORMATTED_CURRENT_NOT_CASHED_COUNT = 9;
      const int FORMATTED_CURRENT_NOT_CASHED_AMOUNT = 10;
      const int FORMATTED_CURRENT_VALID_COUNT = 11;
      const int FORMATTED_CURRENT_VALID_AMOUNT = 12;

      #endregion // Constants

      internal TITOTicketOutReport(Int64 MailingInstanceId, String Name, DateTime DateSched, MAILING_PROGRAMMING_TYPE Type, String Subject)
      {
        m_mailing_instance_id = MailingInstanceId;
        m_name = Name;
        m_scheduled = DateSched;
        m_type = Type;
        m_subject = Subject;
        m_body = "";

        // The window is one business day ending at today's closing time: with ClosingTime 6 and
        // ClosingTimeMinutes 30 it runs from yesterday 06:30 to today 06:30. It is fixed when the
        // instance is created, from the database clock rather than from m_scheduled.
        m_date_from = WGDB.Now.Date.AddDays(-1); // Now - 1 Day
        m_date_from = m_date_from.AddHours(GeneralParam.GetInt32("BralaviaGUI", "ClosingTime")); // Add Closing Time Hours.
        m_date_from = m_date_from.AddMinutes(GeneralParam.GetInt32("BralaviaGUI", "ClosingTimeMinutes")); // Add Closing Time Minutes.
        m_date_to = m_date_from.AddDays(1); // Closing Time to + 1 Day

        m_site_id = "";
        m_site_name = "";
      }

      public override Boolean Execute(SqlTransaction SqlTrx)
      {
        DataSet _dataSet;

        // If the load fails, the body stays empty and Process saves the run as failed.
        if (!LoadFormattedData(out _dataSet, m_date_from, m_date_to))
        {
          return false;
        }

        m_body = Misc.DataSetToXml(_dataSet, XmlWriteMode.IgnoreSchema);

        return true;
      } // Execute

      /// <summary>
      /// Reads the raw ticket rows for the window and returns a one-table dataset with localized
      /// column names; if the read fails it returns false with an empty dataset.
      /// </summary>
      public static bool LoadFormattedData(out DataSet DsTicketOutReport, DateTime DateFrom, DateTime DateTo)
      {
        DsTicketOutReport = new DataSet();
        DataTable _raw_data;

        if (!TicketsReports.GetTicketOutReport(DateFrom, DateTo, out _raw_data))
        {
          return false;
        }

        DataRow _row;
        Int32 _count;
        Decimal _amount;

        // Creating Formated DataTable.
        DataTable _dt_formatted_data = new DataTable(Resource.String("STR_MAILING_TICKET_OUT_REPORT_TITLE"));
        _dt_formatted_data.Columns.Add(Resource.String("STR_MAILING_TICKET_OUT_REPORT_COLUMN_00"), Type.GetType("System.DateTime"));
        _dt_formatted_data.Columns.Add(Resource.String("STR_MAILING_TICKET_OUT_REPORT_COLUMN_01"), Type.GetType("System.Int32"));
        _dt_formatted_data.Columns.Add(Resource.String("STR_MAILING_TICKET_OUT_REPORT_COLUMN_02"), Type.GetType("System.Decimal"));
        _dt_formatted_data.Columns.Add(Resource.String("STR_MAILING_TICKET_OUT_REPORT_COLUMN_03"), Type.GetType("System.Int32"));
        _dt_formatted_data.Columns.Add(Resource.String("STR_MAILING_TICKET_OUT_REPORT_COLUMN_04"), Type.GetType("System.Decimal"));
        _dt_formatted_data.Columns.Add(Resource.String("STR_MAILING_TICKET_OUT_REPORT_COLUMN_05"), Type.GetType("System.Int32"));
        _dt_formatted_data.Columns.Add(Resource.String("STR_MAILING_TICKET_OUT_REPORT_COLUMN_06"), Type.GetType("System.Decimal"));
        _dt_formatted_data.Columns.Add(Resource.String("STR_MAILING_TICKET_OUT_REPORT_COLUMN_07"), Type.GetType("System.Int32"));
        _dt_formatted_data.Columns.Add(Resource.String("STR_MAILING_TICKET_OUT_REPORT_COLUMN_08"), Type.GetType("System.Decimal"));
        _dt_formatted_data.Columns.Add(Resource.String("STR_MAILING_TICKET_OUT_REPORT_COLUMN_09"), Type.GetType("System.Int32"));
        _dt_formatted_data.Columns.Add(Resource.String("STR_MAILING_TICKET_OUT_REPORT_COLUMN_10"), Type.GetType("System.Decimal"));
        _dt_formatted_data.Columns.Add(Resource.String("STR_MAILING_TICKET_OUT_REPORT_COLUMN_11"), Type.GetType("System.Int32"));
        _dt_formatted_data.Columns.Add(Resource.String("STR_MAILING_TICKET_OUT_REPORT_COLUMN_12"), Type.GetType("System.Decimal"));

        // Raw columns are read by position: 0 is the timestamp, 1 to 6 are the previous created,
        // cashed and expired count/amount pairs, and 7 to 10 are the current pairs. The explicit
        // casts require Int32 and Decimal values, so a null cell throws.
        foreach (DataRow _raw_row in _raw_data.Rows)
        {
          _row = _dt_formatted_data.NewRow();
          _row[FORMATTED_DATETIME] = (DateTime)_raw_row[0];
          _row[FORMATTED_PREVIOUS_CREATED_COUNT] = (Int32)(_raw_row[1]);
          _row[FORMATTED_PREVIOUS_CREATED_AMOUNT] = (Decimal)(_raw_row[2]);
          _row[FORMATTED_PREVIOUS_CASHED_COUNT] = _raw_row[3];
          _row[FORMATTED_PREVIOUS_CASHED_AMOUNT] = _raw_row[4];
          _row[FORMATTED_PREVIOUS_EXPIRED_COUNT] = _raw_row[5];
          _row[FORMATTED_PREVIOUS_EXPIRED_AMOUNT] = _raw_row[6];

          // Previous tickets still valid are created minus cashed minus expired, e.g. 10 − 6 − 1 =
          // 3; the amount below follows the same rule.
          _count = (Int32)(_raw_row[1]) - (Int32)(_raw_row[3]) - (Int32)(_raw_row[5]);
          _row[FORMATTED_PREVIOUS_VALID_COUNT] = _count;

          _amount = (Decimal)(_raw_row[2]) - (Decimal)(_raw_row[4]) - (Decimal)(_raw_row[6]);
          _row[FORMATTED_PREVIOUS_VALID_AMOUNT] = _amount;

          _row[FORMATTED_CURRENT_NOT_CASHED_COUNT] = _raw_row[7];
          _row[FORMATTED_CURRENT_NOT_CASHED_AMOUNT] = _raw_row[8];

          // Current valid count is raw 7 minus raw 9, and the amount is raw 8 minus raw 10; raw
          // columns 9 and 10 are not copied into columns of their own.
          _count = (Int32)(_raw_row[7]) - (Int32)(_raw_row[9]);
          _row[FORMATTED_CURRENT_VALID_COUNT] = _count;

          _amount = (Decimal)(_raw_row[8]) - (Decimal)(_raw_row[10]);
          _row[FORMATTED_CURRENT_VALID_AMOUNT] = _amount;

          _dt_formatted_data.Rows.Add(_row);
        }

        DsTicketOutReport.Tables.Add(_dt_formatted_data);

        return true;
      } // LoadFormattedData

    } // TITOTicketOutReport

    /// <summary>
    /// Machine-and-game report for the day before the opening of the scheduled time, read from a
    /// stored procedure and relabeled with localized texts.
    /// </summary>
    private class MachineAndGameReport : MailingInstance
    {

      internal MachineAndGameReport(Int64 MailingInstanceId, String Name, DateTime DateSched, MAILING_PROGRAMMING_TYPE Type, String Subject)
      {
        m_mailing_instance_id = MailingInstanceId;
        m_name = Name;
        m_scheduled = DateSched;
        m_type = Type;
        m_subject = Subject;
        m_body = "";
        m_date_from = Bralavia.Database.WGDB.Now.Date;
        m_date_to = DateTime.MaxValue;
        m_site_id = "";
        m_site_name = "";
      } // MachineAndGameReport

      public override Boolean Execute(SqlTransaction SqlTrx)
      {

        DataTable _dt_data;
        DataSet _dataSet;
        DataRow _dataR;

        DateTime _now;
        _now = WELVOLIA.CommonA.Misc.Opening(m_scheduled);

        // The window is exactly one day, ending at the opening returned for m_scheduled.
        m_date_from = _now.AddDays(-1);
        m_date_to = _now;

        StringBuilder _sql_sb;
        DataTable _dt_MachineAndGameReport = new DataTable();
        try
        {

          _sql_sb = new StringBuilder();
          // The stored procedure receives the two dates and a literal 1 as its third argument.
          _sql_sb.AppendLine("EXEC MachineAndGameReport @pDateFrom, @pDateTo, 1");

          // The read runs in a DB_TRX created here rather than in the caller's SqlTrx; any
          // exception while filling is logged and returns false.
          using (DB_TRX _sql_trx = new DB_TRX())
          {
            using (SqlCommand _sql_cmd = new SqlCommand(_sql_sb.ToString(), _sql_trx.SqlTransaction.Connection, _sql_trx.SqlTransaction))
            {
              _sql_cmd.Parameters.Add("@pDateFrom", SqlDbType.DateTime).Value = m_date_from;
              _sql_cmd.Parameters.Add("@pDateTo", SqlDbType.DateTime).Value = m_date_to;

              using (SqlDataAdapter _sql_da = new SqlDataAdapter(_sql_cmd))
              {
                _sql_da.Fill(_dt_MachineAndGameReport);
              }
            }
          }
        }
        catch (Exception _ex)
        {
          Log.Exception(_ex);

          return false;
        }

        // The output has three text columns followed by four decimal columns, filled by position
        // from raw columns 0 to 6.
        _dt_data = new DataTable(Resource.String("STR_MAILING_MACHINE_AND_GAME_REPORT_TITLE"));
        _dt_data.Columns.Add(Resource.String("STR_MAILING_MACHINE_AND_GAME_REPORT_COLUMN_01"), Type.GetType("System.String"));
        _dt_data.Columns.Add(Resource.String("STR_MAILING_MACHINE_AND_GAME_REPORT_COLUMN_02"), Type.GetType("System.String"));
        _dt_data.Columns.Add(Resource.String("STR_MAILING_MACHINE_AND_GAME_REPORT_COLUMN_03"), Type.GetType("System.String"));
        _dt_data.Columns.Add(Resource.String("STR_MAILING_MACHINE_AND_GAME_REPORT_COLUMN_04"), Type.GetType("System.Decimal"));
        _dt_data.Columns.Add(Resource.String("STR_MAILING_MACHINE_AND_GAME_REPORT_COLUMN_05"), Type.GetType("System.Decimal"));
        _dt_data.Columns.Add(Resource.String("STR_MAILING_MACHINE_AND_GAME_REPORT_COLUMN_06"), Type.GetType("System.Decimal"));
        _dt_data.Columns.Add(Resource.String("STR_MAILING_MACHINE_AND_GAME_REPORT_COLUMN_07"), Type.GetType("System.Decimal"));

        foreach (DataRow _row in _dt_MachineAndGameReport.Rows)
        {
          _dataR = _dt_data.NewRow();

          _dataR[0] = (String)_row[0];
          // Row type code 1, 2 or 3 maps to the by-machine, by-game or total label, and any other
          // code leaves the cell empty. Raw column 1 must be an Int32 and column 0 a non-null
          // string; otherwise the cast throws outside the try and the exception reaches Process.
          switch ((Int32)_row[1])
          {
            case 1:
              _dataR[1] = Resource.String("STR_MAILING_MACHINE_AND_GAME_REPORT_BYMACHINE");
              break;
            case 2:
              _dataR[1] = Resource.String("STR_MAILING_MACHINE_AND_GAME_REPORT_BYGAME");
              break;
            case 3:
              _dataR[1] = Resource.String("STR_MAILING_MACHINE_AND_GAME_REPORT_TOTAL");
              break;
            default:
              _dataR[1] = "";
              break;
          }

          _dataR[2] = _row[2];
          _dataR[3] = _row[3];
          _dataR[4] = _row[4];
          _dataR[5] = _row[5];
          _dataR[6] = _row[6];

          _dt_data.Rows.Add(_dataR);
        }

        _dataSet = new DataSet();
        _dataSet.Tables.Add(_dt_data);

        m_body = Misc.DataSetToXml(_dataSet, XmlWriteMode.IgnoreSchema);

        return true;
      } // Execute

    } // class

    /// <summary>
    /// Hold-versus-win HTML report for the day that ends at the opening of the scheduled time.
    /// </summary>
    private class TITOHoldvsWin : MailingInstance
    {
      internal TITOHoldvsWin(Int64 MailingInstanceId, String Name, DateTime DateSched, MAILING_PROGRAMMING_TYPE Type, String Subject)
      {
        m_mailing_instance_id = MailingInstanceId;
        m_name = Name;
        m_scheduled = DateSched;
        m_type = Type;
        m_subject = Subject;
        m_body = "";
        m_date_from = DateTime.MinValue;
        m_date_to = DateTime.MaxValue;
        m_site_id = "";
        m_site_name = "";
      } // TITOHoldvsWin

      public override Boolean Execute(SqlTransaction SqlTrx)
      {
        TYPE_MAILING_HOLDVSWIN _rpt_data;

        _rpt_data = new TYPE_MAILING_HOLDVSWIN();
        _rpt_data.site_name = m_site_id + " - " + m_site_name;

        // FIXED DATES WITH THE PROGRAMMING MAILING DATE UNTIL IT IS MODIFIED
        _rpt_data.date_to = WELVOLIA.CommonA.Misc.Opening(m_scheduled);
        // The start is one day before that opening, giving a 24-hour window.
        _rpt_data.date_from = _rpt_data.date_to.AddDays(-1);

        // The window is stored before the reads, so the subject shows the same window as the data.
        m_date_from = _rpt_data.date_from;
        m_date_to = _rpt_data.date_to;

        #region Reception Data

        // Reception data is read without a date range; cashier data uses the whole window, and
        // game data uses only the start.
        Cashier.ReadHoldvsWinReceptionData(SqlTrx, ref _rpt_data.reception_data);

        #endregion

        #region Cashier Data

        Cashier.ReadHoldvsWinCashierData(m_date_from, m_date_to, SqlTrx, ref _rpt_data.cashier_data);

        #endregion

        #region Game Data

        Cashier.ReadHoldvsWinData(m_date_from, SqlTrx, ref _rpt_data);
        #endregion

        #region Generate HTML Report


        HoldvsWinReport _rpt;
        _rpt = new HoldvsWinReport(_rpt_data);

        // The HTML is rendered from the filled structure; this Execute has no failure path and
        // always returns true.
        m_body = _rpt.GetHTML();


        #endregion

        return true;
      } // Execute

    } // class

    /// <summary>
    /// Runs a report defined in the report tool configuration, with the report id derived from the
    /// mailing type, and sends the report's data plus a parameters table as XML with schema.
    /// </summary>
    private class MailingForReportToolGeneric : MailingInstance
    {
      internal MailingForReportToolGeneric(Int64 MailingInstanceId, String Name, DateTime DateSched, MAILING_PROGRAMMING_TYPE Type, String Subject)
      {
        m_mailing_instance_id = MailingInstanceId;
        m_name = Name;
        m_scheduled = DateSched;
        m_type = Type;
        m_subject = Subject;
        m_body = "";
        m_date_from = DateTime.MinValue;
        m_date_to = DateTime.MaxValue;
        m_site_id = "";
        m_site_name = "";
      } // MailingForReportToolGeneric

      /// <summary>
      /// This method generate the report with the extension def_prg:report_tool_design.
      /// </summary>
      /// <param name="SqlTrx"></param>
      /// <returns></returns>
      public override Boolean Execute(SqlTransaction SqlTrx)
      {
        #region VARIABLES

        DataSet _dataSet;
        DataTable _dt_data;
        DataRow _dataR;
        ReportToolGetDataResponse _response = null;
        ReportToolFilterType _typeFilter;
        String _nameReport;

        #endregion

        #region INITIALIZE VARIABLE

        // The report id is the type's integer value minus 100; GetReportData also fixes the window
        // and the filter type. When it returns null, reading Success below throws and the
        // exception goes up to Process.
        _response = GetReportData((Int32)m_type - 100
                                 , out _nameReport
                                 , out _typeFilter
                                 , out m_date_from
                                 , out m_date_to);

        #endregion

        #region GENERATE DATASET

        // Check if the request was successfully made
        if (_response.Success)
        {
          // Convert the request to dataset
          _dataSet = _response.MetaDatas[0].DataReport.DataSet;

          // A parameters_report table of name/value strings is appended to the report's dataset,
          // describing the filter that was applied.
          _dt_data = new DataTable("parameters_report");
          _dt_data.Columns.Add("parameter", Type.GetType("System.String"));
          _dt_data.Columns.Add("value", Type.GetType("System.String"));

          _dataR = _dt_data.NewRow();
          _dataR[0] = "nameReport";
          _dataR[1] = _nameReport;
          _dt_data.Rows.Add(_dataR);

          _dataR = _dt_data.NewRow();
          _dataR[0] = "typeFilter";
          // The filter type is written as the string of its GetHashCode value.
          _dataR[1] = _typeFilter.GetHashCode().ToString();
          _dt_data.Rows.Add(_dataR);

          // Month/year and custom filters store Month from the start date and Year from the end
          // date; GetReportData sets both from the same opening, so they describe one month.
          if (_typeFilter == ReportToolFilterType.MonthYear || _typeFilter == ReportToolFilterType.CustomFilters)
          {
            _dataR = _dt_data.NewRow();
            _dataR[0] = "Month";
            _dataR[1] = m_date_from.Month.ToString();
            _dt_data.Rows.Add(_dataR);

            _dataR = _dt_data.NewRow();
            _dataR[0] = "Year";
            _dataR[1] = m_date_to.Year.ToString();
            _dt_data.Rows.Add(_dataR);

          }
          else
          {
            // All other filters store both bounds formatted as yyyy-MM-dd HH:mm:ss.
            _dataR = _dt_data.NewRow();
            _dataR[0] = "dateFrom";
            _dataR[1] = m_date_from.ToString("yyyy-MM-dd HH:mm:ss");
            _dt_data.Rows.Add(_dataR);

            _dataR = _dt_data.NewRow();
            _dataR[0] = "dateTo";
            _dataR[1] = m_date_to.ToString("yyyy-MM-dd HH:mm:ss");
            _dt_data.Rows.Add(_dataR);
          }

          // The parameters table is added to the dataset taken from the response, so it comes
          // after the report's own tables.
          _dataSet.Tables.Add(_dt_data);

          m_body = Misc.DataSetToXml(_dataSet, XmlWriteMode.WriteSchema);
        }
        else
        {
          return false;
        }

        return true;

        #endregion

      } // Execute

      /// <summary>
      /// This method configure the report to execute a query with dates custom. 
      /// </summary>
      /// <returns></returns>
      private ReportToolGetDataResponse GetReportData(Int32 reportId, out String _nameReport, out ReportToolFilterType _typeFilter, out DateTime _fromDate, out DateTime _toDate)
      {
        #region VARIABLES

        // GetReportData loads the configuration for reportId, takes the entry with that id,
        // replaces its filter with default values and asks the data service for the report. The
        // outputs default to FromToDate, MinValue, MaxValue and an empty name. It returns null
        // when the configuration call fails, when no entry matches, or when a custom default
        // cannot be converted.
        SqlParameter[] _db_parameters;
        GetDataBaseReportRequest _request;
        ReportToolMonthYearFilter _filter_moth_year;
        ReportToolFromToDateFilter _filter_from_to_date;
        ReportToolCustomFilter _filter_custom;
        ReportToolConfigResponse _get_all;

        _request = new GetDataBaseReportRequest();

        #endregion

        #region INITIALIZE VARIABLES

        // The config service is disposed as soon as the configuration has been read; the data
        // service created below is used later.
        using (ReportToolConfigService _config = new ReportToolConfigService())
        {
          IReportToolConfigService _config_service = _config;
          _get_all = _config_service.GetReportToolConfig(reportId);
        }
        IReportToolGetDataService _getdata_service = new ReportToolGetDataService();

        _typeFilter = ReportToolFilterType.FromToDate;
        _fromDate = DateTime.MinValue;
        _toDate = DateTime.MaxValue;
        _nameReport = "";


        #endregion

        #region GET ONLY ONE CONFIGURATION AND INITIALIZE DEFAULT VALUE

        if (_get_all.Success)
        {
          // Only the first entry whose ReportID equals reportId is used, because the method
          // returns inside the loop.
          foreach (ReportToolConfigDTO _report_item in _get_all.ReportToolConfigs)
          {
            if (_report_item.ReportID == reportId)
            {
              _request.Report = _report_item;
              _nameReport = _report_item.ReportName;

              switch (_report_item.Filters.FilterType)
              {
                case ReportToolFilterType.MonthYear:
                  // Month/year reports use the month and year of today's opening.
                  _fromDate = WELVOLIA.CommonA.Misc.TodayOpening();
                  _toDate = WELVOLIA.CommonA.Misc.TodayOpening();

                  _filter_moth_year = new ReportToolMonthYearFilter();
                  _filter_moth_year.FilterType = _request.Report.Filters.FilterType;
                  _filter_moth_year.Month = _fromDate.Month;
                  _filter_moth_year.Year = _toDate.Year;

                  _typeFilter = ReportToolFilterType.MonthYear;

                  _request.Report.Filters = _filter_moth_year;

                  break;
                case ReportToolFilterType.FromToDate:
                  // From/to reports cover the day from yesterday's opening to today's opening.
                  _fromDate = WELVOLIA.CommonA.Misc.TodayOpening().AddDays(-1);
                  _toDate = WELVOLIA.CommonA.Misc.TodayOpening();

                  _filter_from_to_date = new ReportToolFromToDateFilter();
                  _filter_from_to_date.FilterType = _request.Report.Filters.FilterType;
                  _filter_from_to_date.From = _fromDate;
                  _filter_from_to_date.To = _toDate;

                  _typeFilter = ReportToolFilterType.FromToDate;

                  _request.Report.Filters = _filter_from_to_date; ;

                  break;
                case ReportToolFilterType.CustomFilters:
                  _fromDate = WELVOLIA.CommonA.Misc.TodayOpening();
                  _toDate = WELVOLIA.CommonA.Misc.TodayOpening();

                  // Check for each Parameter and initialize the DefaultValue.
                  _db_parameters = new SqlParameter[_request.Report.Filters.Filters.Length];
                  // The parameter array has one slot per designed filter. A filter with a blank
                  // default logs a warning and leaves its slot null, but _length still advances so
                  // the other parameters keep their positions.
                  try
                  {
                    Int32 _length = 0;
                    foreach (ReportToolDesignFilter _filter_item in _request.Report.Filters.Filters)
                    {
                      if (_filter_item.Value.Trim() == "")
                      {
                        Log.Warning("The value default for parameter " + _filter_item.TextControl.Label + " is empty.");
                      }
                      else
                      {
                        _db_parameters[_length] = new SqlParameter();
                        _db_parameters[_length].ParameterName = _filter_item.ParameterStoredProcedure.Name;
                        _db_parameters[_length].SqlDbType = _filter_item.ParameterStoredProcedure.Type;
                        
                        // Default values are converted by control type: radio buttons and check
                        // boxes to Boolean, combos to Int32, date pickers through
                        // GetValueDateTimeReportTool, and entry fields and site selectors stay as
                        // strings. Any other control leaves Value unset. A value that cannot be
                        // converted throws, and the method then returns null.
                        switch (_filter_item.TypeControl)
                        {
                          case ReportToolTypeControl.RadioButton:
                          case ReportToolTypeControl.CheckBox:
                            _db_parameters[_length].Value = Convert.ToBoolean(_filter_item.Value);

                            break;
                          case ReportToolTypeControl.uc_combo:
                            _db_parameters[_length].Value = Convert.ToInt32(_filter_item.Value);

                            break;
                          case ReportToolTypeControl.uc_date_picker:
                            _db_parameters[_length].Value = WELVOLIA.CommonA.Misc.GetValueDateTimeReportTool(_filter_item.Value);

                            break;
                          case ReportToolTypeControl.uc_entry_field:
                            _db_parameters[_length].Value = _filter_item.Value;

                            break;
                          case ReportToolTypeControl.uc_sites_sel:
                            _db_parameters[_length].Value = _filter_item.Value;
                            
                            break;
                          default:
                            break;
                        }
                      }

                      ++_length;
                    }

                    _filter_custom = new ReportToolCustomFilter();
                    _filter_custom.FilterType = _request.Report.Filters.FilterType;
                    _filter_custom.dbParameters = _db_parameters;

                    _typeFilter = ReportToolFilterType.CustomFilters;

                    _request.Report.Filters = _filter_custom;
                  }
                  catch (Exception _ex)
                  {
                    Log.Exception(_ex);

                    return null;
                  }

                  break;
                default:
                  break;
              }

              // The request carries the report with its filter replaced by the default one built
              // above.
              return _getdata_service.GetDataBaseReport(_request);
            }
          }
        }

        #endregion

        return null;
      }
    }

    /// <summary>
    /// WinUp feedback report for the same closing-time day as the ticket-out report; its five text
    /// columns are copied directly from the raw feedback rows.
    /// </summary>
    public class WINUPFeedbackReport : MailingInstance
    {
      #region Constants

      /// <summary>
      /// Positions of name, email, telephone, subject and message in the formatted table.
      /// </summary>
      const int FORMATTED_NAME = 0;
      const int FORMATTED_EMAIL = 1;
      const int FORMATTED_TELEPHONE = 2;
      const int FORMATTED_SUBJECT = 3;
      const int FORMATTED_MESSAGE = 4;

      #endregion // Constants

      internal WINUPFeedbackReport(Int64 MailingInstanceId, String Name, DateTime DateSched, MAILING_PROGRAMMING_TYPE Type, String Subject)
      {
        m_mailing_instance_id = MailingInstanceId;
        m_name = Name;
        m_scheduled = DateSched;
        m_type = Type;
        m_subject = Subject;
        m_body = "";

        // Same window rule as TITOTicketOutReport: from yesterday at closing time to today at
        // closing time, fixed at construction.
        m_date_from = WGDB.Now.Date.AddDays(-1); // Now - 1 Day
        m_date_from = m_date_from.AddHours(GeneralParam.GetInt32("BralaviaGUI", "ClosingTime")); // Add Closing Time Hours.
        m_date_from = m_date_from.AddMinutes(GeneralParam.GetInt32("BralaviaGUI", "ClosingTimeMinutes")); // Add Closing Time Minutes.
        m_date_to = m_date_from.AddDays(1); // Closing Time to + 1 Day

        m_site_id = "";
        m_site_name = "";
      }

      public override Boolean Execute(SqlTransaction SqlTrx)
      {
        DataSet _dataSet;

        if (!LoadFormattedData(out _dataSet, m_date_from, m_date_to))
        {
          return false;
        }

        m_body = Misc.DataSetToXml(_dataSet, XmlWriteMode.IgnoreSchema);

        return true;
      } // Execute

      public static bool LoadFormattedData(out DataSet DsFeedbackReport, DateTime DateFrom, DateTime DateTo)
      {
        DsFeedbackReport = new DataSet();
        DataTable _raw_data;

        // If the read fails, the method returns false with an empty dataset.
        if (!FeedbackReports.GetFeedbackReport(DateFrom, DateTo, out _raw_data))
        {
          return false;
        }

        DataRow _row;

        // Creating Formated DataTable.
        DataTable _dt_formatted_data = new DataTable(Resource.String("STR_MAILING_WIN_UP_FEEDBACK_REPORT_TITLE"));
        _dt_formatted_data.Columns.Add(Resource.String("STR_MAILING_WIN_UP_FEEDBACK_COLUMN_00"), Type.GetType("System.String"));
        _dt_formatted_data.Columns.Add(Resource.String("STR_MAILING_WIN_UP_FEEDBACK_COLUMN_01"), Type.GetType("System.String"));
        _dt_formatted_data.Columns.Add(Resource.String("STR_MAILING_WIN_UP_FEEDBACK_COLUMN_02"), Type.GetType("System.String"));
        _dt_formatted_data.Columns.Add(Resource.String("STR_MAILING_WIN_UP_FEEDBACK_COLUMN_03"), Type.GetType("System.String"));
        _dt_formatted_data.Columns.Add(Resource.String("STR_MAILING_WIN_UP_FEEDBACK_COLUMN_04"), Type.GetType("System.String"));

        // Raw columns 0 to 4 are copied by position, and null cells stay DBNull.
        foreach (DataRow _raw_row in _raw_data.Rows)
        {
          _row = _dt_formatted_data.NewRow();
          _row[FORMATTED_NAME] = _raw_row[0];
          _row[FORMATTED_EMAIL] = _raw_row[1];
          _row[FORMATTED_TELEPHONE] = _raw_row[2];
          _row[FORMATTED_SUBJECT] = _raw_row[3];
          _row[FORMATTED_MESSAGE] = _raw_row[4];

          _dt_formatted_data.Rows.Add(_row);
        }

        DsFeedbackReport.Tables.Add(_dt_formatted_data);

        return true;
      } // LoadFormattedData

    } // WINUPFeedbackReport

    /// <summary>
    /// Hourly score report for gaming tables: fixed session columns followed by 25 groups of hour
    /// columns named by time of day.
    /// </summary>
    public class HourlyScoreReport : MailingInstance
    {
      /// <summary>
      /// Number of hour column groups: 24 hours starting at the opening hour, plus one extra group
      /// labelled 9999.
      /// </summary>
      private const int NUM_DINAMICAL_GROUP_HOURS = 25;

      internal HourlyScoreReport(Int64 MailingInstanceId, String Name, DateTime DateSched, MAILING_PROGRAMMING_TYPE Type, String Subject)
      {
        m_mailing_instance_id = MailingInstanceId;
        m_name = Name;
        m_scheduled = DateSched;
        m_type = Type;
        m_subject = Subject;
        m_body = "";

        // The window runs from today's opening to the scheduled time; Execute passes only the
        // start to the loaders.
        m_date_from = WELVOLIA.CommonA.Misc.TodayOpening();
        m_date_to = m_scheduled;

        m_site_id = "";
        m_site_name = "";
      }

      public override Boolean Execute(SqlTransaction SqlTrx)
      {
        DataSet _dataSet;

        //Check mode
        if (GeneralParam.GetInt32("GamingTables", "HourlyScoreReport.Mode") == 1)
        {
          // A value of 1 in GamingTables.HourlyScoreReport.Mode selects the generic layout; any
          // other value uses the standard one.
          if (!LoadFormattedDataGeneric(out _dataSet, m_date_from))
          {
            return false;
          }
        }
        else
        {
          if (!LoadFormattedData(out _dataSet, m_date_from))
          {
            return false;
          }
        }

        m_body = Misc.DataSetToXml(_dataSet, XmlWriteMode.IgnoreSchema);

        return true;
      } // Execute

      /// <summary>
      /// Reads the hourly rows in a new DB_TRX and copies them into a table with nine session
      /// columns and four columns per hour group. Any exception returns false without being logged.
      /// </summary>
      public static bool LoadFormattedData(out DataSet DsHourlyScoreReport, DateTime DateFrom)
      {
        DsHourlyScoreReport = new DataSet();
        DataTable _raw_data;
        DataRow _row;

        // Creating Formated DataTable.
        DataTable _dt_formated_data;

        Int32 _opening_hour;
        // The opening hour becomes an HHMM-style number by appending "00": hour 8 gives "800",
        // i.e. 800, which is later padded to "0800".
        Int32.TryParse((WELVOLIA.CommonA.Misc.TodayOpening().Hour.ToString() + "00"), out _opening_hour);

        try
        {
          using (DB_TRX _sql_trx = new DB_TRX())
          {
            //SQL OPERATION
            SqlStatistics.GetHourlyScoreReport(_sql_trx.SqlTransaction, DateFrom, out _raw_data);
            //CREATE TABLE
            _dt_formated_data = new DataTable(Resource.String("STR_MAILING_HOURLY_SCORE_REPORT"));
            _dt_formated_data.Columns.Add("TYPE_NAME", Type.GetType("System.String"));
            _dt_formated_data.Columns.Add("TABLE_NAME", Type.GetType("System.String"));
            _dt_formated_data.Columns.Add("OPENING_DATE", Type.GetType("System.DateTime"));
            _dt_formated_data.Columns.Add("CLOSING_DATE", Type.GetType("System.DateTime"));
            _dt_formated_data.Columns.Add("GAMING_TABLE_SESSION_ID", Type.GetType("System.Int32"));
            _dt_formated_data.Columns.Add("SESION_NAME", Type.GetType("System.String"));
            _dt_formated_data.Columns.Add("INITIAL_BALANCE", Type.GetType("System.Decimal"));
            _dt_formated_data.Columns.Add("FINAL_BALANCE", Type.GetType("System.Decimal"));
            _dt_formated_data.Columns.Add("NUM_SEATS_IN_TABLE", Type.GetType("System.Int32"));

            // For opening hour 8 the groups are 0800, 0900, … 2300, 0000, … 0700 and finally 9999,
            // because after 2300 the counter wraps to 0 and otherwise it adds 100.
            for (Int32 _i = 1; _i <= NUM_DINAMICAL_GROUP_HOURS; _i++)
            {
              if (_i == 25)
              {
                _opening_hour = 9999;
              }

              _dt_formated_data.Columns.Add(_opening_hour.ToString().PadLeft(4,'0') + "-GT_DROP", Type.GetType("System.Decimal"));
              _dt_formated_data.Columns.Add(_opening_hour.ToString().PadLeft(4, '0') + "-GT_WIN_LOSS", Type.GetType("System.Decimal"));
              _dt_formated_data.Columns.Add(_opening_hour.ToString().PadLeft(4, '0') + "-GT_HOLD", Type.GetType("System.Decimal"));
              _dt_formated_data.Columns.Add(_opening_hour.ToString().PadLeft(4, '0') + "-GT_OCCUPATION_NUMBER", Type.GetType("System.Decimal"));

              if (_opening_hour == 2300)
              {
                _opening_hour = 0;
              }
              else
              {
                _opening_hour = _opening_hour + 100;
              }
            }

            // The column loop left the counter at 9999, so it is reset here and the row loop
            // starts again from the opening hour.
            Int32.TryParse((WELVOLIA.CommonA.Misc.TodayOpening().Hour.ToString() + "00"), out _opening_hour);

            //POPULATE TABLE
            foreach (DataRow _raw_row in _raw_data.Rows)
            {
              _row = _dt_formated_data.NewRow();

              _row["TYPE_NAME"] = _raw_row["TYPE_NAME"];
              _row["TABLE_NAME"] = _raw_row["TABLE_NAME"];
              _row["OPENING_DATE"] = _raw_row["OPENING_DATE"];
              _row["CLOSING_DATE"] = _raw_row["CLOSING_DATE"];
              _row["GAMING_TABLE_SESSION_ID"] = _raw_row["GAMING_TABLE_SESSION_ID"];
              _row["SESION_NAME"] = _raw_row["SESION_NAME"];
              _row["INITIAL_BALANCE"] = _raw_row["INITIAL_BALANCE"];
              _row["FINAL_BALANCE"] = _raw_row["FINAL_BALANCE"];
              _row["NUM_SEATS_IN_TABLE"] = _raw_row["NUM_SEATS_IN_TABLE"];

              // The row is added before its hour cells are filled; the later assignments still go
              // to the same row object.
              _dt_formated_data.Rows.Add(_row);

              for (Int32 _i = 1; _i <= NUM_DINAMICAL_GROUP_HOURS; _i++)
              {
                if (_i == 25)
                {
                  _opening_hour = 9999;
                }

                // Each hour cell is copied by column name, so the raw table must contain every
                // generated name such as 0800-GT_DROP; a missing one throws, and the method
                // returns false.
                _row[_opening_hour.ToString().PadLeft(4, '0') + "-GT_DROP"] = _raw_row[_opening_hour.ToString().PadLeft(4, '0') + "-GT_DROP"];
                _row[_opening_hour.ToString().PadLeft(4, '0') + "-GT_WIN_LOSS"] = _raw_row[_opening_hour.ToString().PadLeft(4, '0') + "-GT_WIN_LOSS"];
                _row[_opening_hour.ToString().PadLeft(4, '0') + "-GT_HOLD"] = _raw_row[_opening_hour.ToString().PadLeft(4, '0') + "-GT_HOLD"];
                _row[_opening_hour.ToString().PadLeft(4, '0') + "-GT_OCCUPATION_NUMBER"] = _raw_row[_opening_hour.ToString().PadLeft(4, '0') + "-GT_OCCUPATION_NUMBER"];

                if (_opening_hour == 2300)
                {
                  _opening_hour = 0;
                }
                else
                {
                  _opening_hour = _opening_hour + 100;
                }

                // After the 9999 group the counter is reset, so the next raw row starts again at
                // the opening hour.
                if(_i == 25)
                {
                  Int32.TryParse((WELVOLIA.CommonA.Misc.TodayOpening().Hour.ToString() + "00"), out _opening_hour);
                }
              }
            }
          }
          //ADD TO DATASET
          DsHourlyScoreReport.Tables.Add(_dt_formated_data);
        }
        catch (Exception)
        {
          return false;
        }

        return true;
      } // LoadFormattedData

      /// <summary>
      /// Builds the table the same way as LoadFormattedData, but with INITIAL_BANK and seven
      /// columns per hour group. The gaming table id list is read in one DB_TRX and the report in a
      /// second one. Exceptions are logged and return false.
      /// </summary>
      public static bool LoadFormattedDataGeneric(out DataSet DsHourlyScoreReport, DateTime DateFrom)
      {
        DsHourlyScoreReport = new DataSet();
        DataTable _raw_data;
        DataRow _row;

        // Creating Formated DataTable.
        DataTable _dt_formated_data;
        String _list_ids;

        Int32 _opening_hour;
        Int32.TryParse((WELVOLIA.CommonA.Misc.TodayOpening().Hour.ToString() + "00"), out _opening_hour);

        try
        {
          //GET ALL IDS
          using (DB_TRX _sql_trx = new DB_TRX())
          {
            // The ids come back as a single string, which is passed unchanged to the report query.
            SqlStatistics.GetGamingTableIds(_sql_trx.SqlTransaction, out _list_ids);
          }

          using (DB_TRX _sql_trx = new DB_TRX())
          {
            //SQL OPERATION
            SqlStatistics.GetHourlyScoreReportGeneric(_sql_trx.SqlTransaction, DateFrom, _list_ids, out _raw_data);
            //CREATE TABLE
            _dt_formated_data = new DataTable(Resource.String("STR_MAILING_HOURLY_SCORE_REPORT"));
            _dt_formated_data.Columns.Add("TYPE_NAME", Type.GetType("System.String"));
            _dt_formated_data.Columns.Add("TABLE_NAME", Type.GetType("System.String"));
            _dt_formated_data.Columns.Add("OPENING_DATE", Type.GetType("System.DateTime"));
            _dt_formated_data.Columns.Add("CLOSING_DATE", Type.GetType("System.DateTime"));
            _dt_formated_data.Columns.Add("GAMING_TABLE_SESSION_ID", Type.GetType("System.Int32"));
            _dt_formated_data.Columns.Add("SESION_NAME", Type.GetType("System.String"));
            _dt_formated_data.Columns.Add("INITIAL_BANK", Type.GetType("System.Decimal"));

            for (Int32 _i = 1; _i <= NUM_DINAMICAL_GROUP_HOURS; _i++)
            {
              if (_i == 25)
              {
                _opening_hour = 9999;
              }

              _dt_formated_data.Columns.Add(_opening_hour.ToString().PadLeft(4, '0') + "-GT_DROP", Type.GetType("System.Decimal"));
              _dt_formated_data.Columns.Add(_opening_hour.ToString().PadLeft(4, '0') + "-GT_BANK", Type.GetType("System.Decimal"));
              _dt_formated_data.Columns.Add(_opening_hour.ToString().PadLeft(4, '0') + "-GT_FILL", Type.GetType("System.Decimal"));
              _dt_formated_data.Columns.Add(_opening_hour.ToString().PadLeft(4, '0') + "-GT_CREDIT", Type.GetType("System.Decimal"));
              _dt_formated_data.Columns.Add(_opening_hour.ToString().PadLeft(4, '0') + "-GT_WIN_LOSS", Type.GetType("System.Decimal"));
              _dt_formated_data.Columns.Add(_opening_hour.ToString().PadLeft(4, '0') + "-GT_DROP_ACC", Type.GetType("System.Decimal"));
              _dt_formated_data.Columns.Add(_opening_hour.ToString().PadLeft(4, '0') + "-GT_WIN_LOSS_ACC", Type.GetType("System.Decimal"));

              if (_opening_hour == 2300)
              {
                _opening_hour = 0;
              }
              else
              {
                _opening_hour = _opening_hour + 100;
              }
            }

            Int32.TryParse((WELVOLIA.CommonA.Misc.TodayOpening().Hour.ToString() + "00"), out _opening_hour);

            //POPULATE TABLE
            foreach (DataRow _raw_row in _raw_data.Rows)
            {
              _row = _dt_formated_data.NewRow();

              _row["TYPE_NAME"] = _raw_row["TYPE_NAME"];
              _row["TABLE_NAME"] = _raw_row["TABLE_NAME"];
              _row["OPENING_DATE"] = _raw_row["OPENING_DATE"];
              _row["CLOSING_DATE"] = _raw_row["CLOSING_DATE"];
              _row["GAMING_TABLE_SESSION_ID"] = _raw_row["GAMING_TABLE_SESSION_ID"];
              _row["SESION_NAME"] = _raw_row["SESION_NAME"];
              _row["INITIAL_BANK"] = _raw_row["INITIAL_BANK"];

              _dt_formated_data.Rows.Add(_row);

              for (Int32 _i = 1; _i <= NUM_DINAMICAL_GROUP_HOURS; _i++)
              {
                if (_i == 25)
                {
                  _opening_hour = 9999;
                }

                // Copies drop, bank, fill, credit and win/loss, plus the two accumulated columns,
                // for each hour group by name.
                _row[_opening_hour.ToString().PadLeft(4, '0') + "-GT_DROP"] = _raw_row[_opening_hour.ToString().PadLeft(4, '0') + "-GT_DROP"];
                _row[_opening_hour.ToString().PadLeft(4, '0') + "-GT_BANK"] = _raw_row[_opening_hour.ToString().PadLeft(4, '0') + "-GT_BANK"];
                _row[_opening_hour.ToString().PadLeft(4, '0') + "-GT_FILL"] = _raw_row[_opening_hour.ToString().PadLeft(4, '0') + "-GT_FILL"];
                _row[_opening_hour.ToString().PadLeft(4, '0') + "-GT_CREDIT"] = _raw_row[_opening_hour.ToString().PadLeft(4, '0') + "-GT_CREDIT"];
                _row[_opening_hour.ToString().PadLeft(4, '0') + "-GT_WIN_LOSS"] = _raw_row[_opening_hour.ToString().PadLeft(4, '0') + "-GT_WIN_LOSS"];
                _row[_opening_hour.ToString().PadLeft(4, '0') + "-GT_DROP_ACC"] = _raw_row[_opening_hour.ToString().PadLeft(4, '0') + "-GT_DROP_ACC"];
                _row[_opening_hour.ToString().PadLeft(4, '0') + "-GT_WIN_LOSS_ACC"] = _raw_row[_opening_hour.ToString().PadLeft(4, '0') + "-GT_WIN_LOSS_ACC"];

                if (_opening_hour == 2300)
                {
                  _opening_hour = 0;
                }
                else
                {
                  _opening_hour = _opening_hour + 100;
                }

                if (_i == 25)
                {
                  Int32.TryParse((WELVOLIA.CommonA.Misc.TodayOpening().Hour.ToString() + "00"), out _opening_hour);
                }
              }
            }
          }
          //ADD TO DATASET
          DsHourlyScoreReport.Tables.Add(_dt_formated_data);
        }
        catch (Exception ex)
        {
          Log.Exception(ex);
          return false;
        }

        return true;
      } // LoadFormattedDataGeneric
    } // HourlyScoreReport

    /// <summary>
    /// Coin-in report rendered as HTML from a single record that a stored procedure returns.
    /// </summary>
    public class CoinInReport : MailingInstance
    {
      internal CoinInReport(Int64 MailingInstanceId, String Name, DateTime DateSched, MAILING_PROGRAMMING_TYPE Type, String Subject)
      {
        m_mailing_instance_id = MailingInstanceId;
        m_name = Name;
        m_scheduled = DateSched;
        m_type = Type;
        m_subject = Subject;
        m_body = "";
        m_date_from = DateTime.MinValue;
        m_date_to = DateTime.MaxValue;
        m_site_id = "";
        m_site_name = "";
      } //CoinInReport

      public override Boolean Execute(SqlTransaction SqlTrx)
      {
        TYPE_MAILING_COIN_IN_REPORT _rpt_data;
        List<TYPE_MAILING_COIN_IN_REPORT> _list_coinin_report = new List<TYPE_MAILING_COIN_IN_REPORT>();

        _rpt_data = new TYPE_MAILING_COIN_IN_REPORT();

        if (!LoadFormattedData(ref _rpt_data))
        {
          return false;
        }

        // When a row is returned, the loader sets both dates to MinValue, so the subject's date
        // placeholders print that value; with no rows they keep their initial values.
        m_date_from = _rpt_data.date_from;
        m_date_to = _rpt_data.date_to;
        
        _list_coinin_report.Add(_rpt_data);
        
        // The list passed to the HTML report holds exactly one record.
        WELVOLIA.Common.CoinInReport _report = new WELVOLIA.Common.CoinInReport(_list_coinin_report);

        m_body = _report.GetHTML();

        return true;
      } // Execute

    /// <summary>
    /// Runs SP_TakeOutMail for today's gaming day and the configured site and copies the first
    /// result row into the record. With no rows the record keeps its initial values apart from
    /// last_reported_date, and the method still returns true. Exceptions are logged and return
    /// false.
    /// </summary>
    public static bool LoadFormattedData(ref TYPE_MAILING_COIN_IN_REPORT CoininData)
    {
      DataTable _raw_data = null;
      String _sp = "SP_TakeOutMail";

      // Set before the query so that it has a value even when no row comes back.
      CoininData.last_reported_date = WGDB.Now;
      StringBuilder _sql;
      _sql = new StringBuilder();
       
      try
      {
        using (DB_TRX _sql_trx = new DB_TRX())
        {
          // The command is created with empty text and turned into a stored procedure call below,
          // where it is also bound to the DB_TRX transaction.
          using (SqlCommand _sql_cmd = new SqlCommand(_sql.ToString(), _sql_trx.SqlTransaction.Connection))
          {
            using (SqlDataAdapter _sql_da = new SqlDataAdapter())
            {
              _raw_data = new DataTable("TakeReport");
              
                _sql_cmd.CommandType = CommandType.StoredProcedure;
                // The procedure may run for up to 60 seconds.
                _sql_cmd.CommandTimeout = 60;
                // The gaming day is today's local date in yyyyMMdd format parsed as an integer,
                // giving an eight-digit number; it uses DateTime.Now, not the database clock.
                _sql_cmd.Parameters.Add("@gaming_day", SqlDbType.Int).Value = int.Parse(DateTime.Now.ToString("yyyyMMdd"));
                
                _sql_cmd.Parameters.Add("@site_id", SqlDbType.Int).Value = GeneralParam.GetInt32("Site", "Identifier");

                _sql_cmd.Transaction = _sql_trx.SqlTransaction;
                _sql_cmd.CommandText = _sp;


                _sql_da.SelectCommand = _sql_cmd;
                _sql_da.Fill(_raw_data);
            }
          }
        }

        if (_raw_data != null && _raw_data.Rows.Count > 0)
        {
          // Fields are read by position from 0 to 15; null numeric cells become 0 and null text
          // cells become the string "0".
          CoininData.gaming_day = Convert.ToString(_raw_data.Rows[0].ItemArray[0] == DBNull.Value ? 0 : _raw_data.Rows[0].ItemArray[0]);
          CoininData.site_id = Convert.ToString(_raw_data.Rows[0].ItemArray[1] == DBNull.Value ? 0 : _raw_data.Rows[0].ItemArray[1]);
          CoininData.site_name = Convert.ToString(_raw_data.Rows[0].ItemArray[2] == DBNull.Value ? 0 : _raw_data.Rows[0].ItemArray[2]);
          CoininData.coinin = Convert.ToDecimal(_raw_data.Rows[0].ItemArray[3] == DBNull.Value ? (decimal)0 : _raw_data.Rows[0].ItemArray[3]);
          CoininData.take_out_percentage = Convert.ToDecimal(_raw_data.Rows[0].ItemArray[4] == DBNull.Value ? 0 : _raw_data.Rows[0].ItemArray[4]);
          CoininData.take_out_win = Convert.ToDecimal(_raw_data.Rows[0].ItemArray[5] == DBNull.Value ? (decimal)0 : _raw_data.Rows[0].ItemArray[5]);
          CoininData.take_out_win_per_unit = Convert.ToDecimal(_raw_data.Rows[0].ItemArray[6] == DBNull.Value ? (decimal)0 : _raw_data.Rows[0].ItemArray[6]);
          CoininData.free_play = Convert.ToDecimal(_raw_data.Rows[0].ItemArray[7] == DBNull.Value ? (decimal)0 : _raw_data.Rows[0].ItemArray[7]);
          CoininData.head_count_female = Convert.ToInt32(_raw_data.Rows[0].ItemArray[8] == DBNull.Value ? 0 : _raw_data.Rows[0].ItemArray[8]);
          CoininData.head_count_male = Convert.ToInt32(_raw_data.Rows[0].ItemArray[9] == DBNull.Value ? 0 : _raw_data.Rows[0].ItemArray[9]);
          CoininData.head_count_anonymous = Convert.ToInt32(_raw_data.Rows[0].ItemArray[10] == DBNull.Value ? 0 : _raw_data.Rows[0].ItemArray[10]);
          CoininData.head_count_carded = Convert.ToInt32(_raw_data.Rows[0].ItemArray[11] == DBNull.Value ? 0 : _raw_data.Rows[0].ItemArray[11]);
          CoininData.head_count_uncarded = Convert.ToInt32(_raw_data.Rows[0].ItemArray[12] == DBNull.Value ? 0 : _raw_data.Rows[0].ItemArray[12]);
          CoininData.head_count = Convert.ToInt32(_raw_data.Rows[0].ItemArray[13] == DBNull.Value ? 0 : _raw_data.Rows[0].ItemArray[13]);
          CoininData.egms = Convert.ToInt32(_raw_data.Rows[0].ItemArray[14] == DBNull.Value ? 0 : _raw_data.Rows[0].ItemArray[14]);
          CoininData.date_from = DateTime.MinValue;
          CoininData.date_to = DateTime.MinValue;
          // A null last reported date falls back to the database clock.
          CoininData.last_reported_date = Convert.ToDateTime(_raw_data.Rows[0].ItemArray[15] == DBNull.Value ? (object)WGDB.Now : _raw_data.Rows[0].ItemArray[15]);
        }
      }
        catch (Exception ex)
        {
          Log.Exception(ex);
          return false;
        }

        return true;
      } // LoadFormattedData
    } // CoinInReport

    /// <summary>
    /// Current chip stock on the floor: one table per chip set, where each row is a gaming table
    /// session with initial and closing chip counts and a float mode, followed by a totals row.
    /// </summary>
    public class CurrentChipStockOnFloorReport : MailingInstance
    {
      internal CurrentChipStockOnFloorReport(Int64 MailingInstanceId, String Name, DateTime DateSched, MAILING_PROGRAMMING_TYPE Type, String Subject)
      {
        m_mailing_instance_id = MailingInstanceId;
        m_name = Name;
        m_scheduled = DateSched;
        m_type = Type;
        m_subject = Subject;
        m_body = "";
        m_date_from = DateTime.MinValue;
        m_date_to = DateTime.MaxValue;
        m_site_id = "";
        m_site_name = "";
      } //CurrentChipStockOnFloorReport

      public override Boolean Execute(SqlTransaction SqlTrx)
      {
        DataSet _dataset;
        DataTable _dt_current_chip_stock_on_floor;
        DataTable _dt_selected_chips;
        _dataset = new DataSet();

        // The window is the single scheduled instant, so the subject's from and to dates are
        // equal.
        m_date_from = m_scheduled;
        m_date_to = m_date_from;

        Int32 _columns_count_og;

        // Each chip set returned by GetChipsSets gives one table, named after chs_name and added
        // to the dataset in that order.
        foreach (DataRow drChipSet in GamingTableBusinessLogic.GetChipsSets().Rows)
        {
          _dt_current_chip_stock_on_floor = new DataTable();
          _dt_current_chip_stock_on_floor.Columns.Add(Resource.String("STR_FRM_AMOUNT_INPUT_PROMO_027"), Type.GetType("System.String"));
          _dt_current_chip_stock_on_floor.Columns.Add(Resource.String("STR_TERMINAL_REPORT_NAME"), Type.GetType("System.String"));
          _dt_current_chip_stock_on_floor.Columns.Add(Resource.String("STR_HANDPAY_ACTION_11"), Type.GetType("System.String"));
          _dt_current_chip_stock_on_floor.Columns.Add(Resource.String("STR_VOUCHER_CARD_HANDPAY_SESSION_CURRENCY_TYPE"), Type.GetType("System.String"));
          _dt_current_chip_stock_on_floor.Columns.Add("gt_cashier_id", Type.GetType("System.Int64"));
          _dt_current_chip_stock_on_floor.Columns.Add("cs_session_id", Type.GetType("System.Int64"));
          _dt_current_chip_stock_on_floor = GamingTableBusinessLogic.GetLastSessionsGamingTables((Int64)drChipSet["chs_chip_set_id"]);
          _dt_current_chip_stock_on_floor.TableName = drChipSet["chs_name"].ToString();
          _dt_current_chip_stock_on_floor.Columns.Add(Resource.String("STR_MAILING_FLOAT_MODE"), Type.GetType("System.String"));
          // Column count after the float mode column is added: the initial chip columns start at
          // this index, and the closing ones start at this index plus the chip count plus one.
          _columns_count_og = _dt_current_chip_stock_on_floor.Columns.Count;

          _dt_selected_chips = GamingTableBusinessLogic.GetSelectedChipsDenominations((Int64)drChipSet["chs_chip_set_id"]);

          if (_dt_current_chip_stock_on_floor == null)
          {
            Log.Error(" Mailing.CurrentChipStockOnFloor: Can't obtain CurrentChipStockOnFloor.");

            return false;
          }

          // The order matters: initial columns are appended and filled first, then the closing
          // columns, so the offsets computed from _columns_count_og point at the right cells.
          LoadInitialColumns(_dt_current_chip_stock_on_floor, _dt_selected_chips);

          LoadInitialData(_dt_current_chip_stock_on_floor, _dt_selected_chips, _columns_count_og, drChipSet);

          LoadClosingColumns(_dt_current_chip_stock_on_floor, _dt_selected_chips);

          LoadClosingData(_dt_current_chip_stock_on_floor, _dt_selected_chips, _columns_count_og, drChipSet);

          // The float type lookup and the closing data both read gt_cashier_id, so the two id
          // columns are removed only after these calls.
          LoadFloatType(_dt_current_chip_stock_on_floor);

          _dt_current_chip_stock_on_floor.Columns.Remove("gt_cashier_id");
          _dt_current_chip_stock_on_floor.Columns.Remove("cs_session_id");

          // Totals are added last so that the float type lookup never meets the totals row, which
          // has no cashier id, and so that the id columns are already gone when the totals offsets
          // are applied.
          LoadTotals(_dt_current_chip_stock_on_floor, _dt_selected_chips);

          _dataset.Tables.Add(_dt_current_chip_stock_on_floor);
        }

        m_body = Misc.DataSetToXml(_dataset, XmlWriteMode.IgnoreSchema);

        return true;
      } // Execute

      /// <summary>
      /// Appends one row with the total label in column 4 and, from column 5 onwards, the sums of
      /// the columns above.
      /// </summary>
      private void LoadTotals(DataTable dt_current_chip_stock_on_floor, DataTable dt_selected_chips)
      {
        Int32 _index;
        Int32 _columns_count_final;

        _index = 4;
        // The number of summed columns equals what LoadInitialColumns and LoadClosingColumns add
        // together, chips plus one each; with 3 chips, 8 columns at indexes 5 to 12 are summed.
        _columns_count_final = (dt_selected_chips.Rows.Count * 2) + 2;

        DataRow _dr_totals;

        _dr_totals = dt_current_chip_stock_on_floor.NewRow();
        _dr_totals[0] = String.Empty;
        _dr_totals[1] = String.Empty;
        _dr_totals[2] = String.Empty;
        _dr_totals[3] = String.Empty;
        _dr_totals[_index] = Resource.String("STR_VOUCHER_CARD_REDEEM_TOTAL");


        _index = _index + 1;
        for (Int32 _i = 0; _i < _columns_count_final; _i++)
        {
          Int32 _total = 0;
          foreach (DataRow dr in dt_current_chip_stock_on_floor.Rows)
          {
            // Every cell is converted with Convert.ToInt32, so the sums are integers; a DBNull
            // cell makes the conversion throw.
            _total += Convert.ToInt32(dr[_index + _i]);
          }

          _dr_totals[_index + _i] = _total;
        }

        dt_current_chip_stock_on_floor.Rows.Add(_dr_totals);
      }
      /// <summary>
      /// Writes a float mode label for each row from the row's closing stock type; types other than
      /// free, fixed and rolling leave the cell empty.
      /// </summary>
      private void LoadFloatType(DataTable dt_current_chip_stock_on_floor)
      {
        foreach (DataRow _dr_current_chip_stock_on_floor in dt_current_chip_stock_on_floor.Rows)
        {
          // The cashier id cell is unboxed as an int before widening, so it must hold an Int32.
          ClosingStocks _closing_stocks = new ClosingStocks((Int64)(int)_dr_current_chip_stock_on_floor["gt_cashier_id"]);

          switch (_closing_stocks.Type)
          {
            case ClosingStockType.FreeFloat:
              _dr_current_chip_stock_on_floor[Resource.String("STR_MAILING_FLOAT_MODE")] = Resource.String("STR_GAMING_TABLE_FREE_FLOAT");
              break;
            case ClosingStockType.FixedFloat:
              _dr_current_chip_stock_on_floor[Resource.String("STR_MAILING_FLOAT_MODE")] = Resource.String("STR_GAMING_TABLE_FIXED_FLOAT");
              break;
            case ClosingStockType.RollingFloat:
              _dr_current_chip_stock_on_floor[Resource.String("STR_MAILING_FLOAT_MODE")] = Resource.String("STR_GAMING_TABLE_ROLLING_FLOAT");
              break;
          }
        }
      }
      /// <summary>
      /// Fills the closing chip count columns and the closing total of each session row. Counts are
      /// taken only for rows whose status text equals the GUI_600_Close resource and that have
      /// closing stocks; all other rows get zeros.
      /// </summary>
      private static void LoadClosingData(DataTable _dt_current_chip_stock_on_floor, DataTable _dt_selected_chips, Int32 _columns_count_og, DataRow drChipSet)
      {
        Int32 _columns_count;
        decimal _total_fill;

        foreach (DataRow _row in _dt_current_chip_stock_on_floor.Rows)
        {
          // Skips past the initial chip columns and the initial total: with an original count of 7
          // and 3 chips, the closing columns start at index 11.
          _columns_count = _columns_count_og + _dt_selected_chips.Rows.Count + 1;
          _total_fill = 0;

          ClosingStocks _closing_stocks = new ClosingStocks((Int64)(int)_row["gt_cashier_id"]);

          // Chip sets of type 1003 are sorted and matched by CHIP_ID; other sets are matched by
          // denomination and currency type.
          if ((int)drChipSet["chs_chip_type"] == 1003)
          {
            _closing_stocks.CurrenciesStocks.DefaultView.Sort = "CHIP_ID ASC";
          }
          else
          {
            _closing_stocks.CurrenciesStocks.DefaultView.Sort = "DENOMINATION ASC";
          }

          DataTable _dt_closing_chips_stocks = _closing_stocks.CurrenciesStocks.DefaultView.ToTable();
          if (_dt_closing_chips_stocks.Rows.Count > 0 && _row[Resource.String("STR_HANDPAY_ACTION_11")].ToString() == Resource.String("GUI_600_Close"))
          {
            foreach (DataRow _selected_chip in _dt_selected_chips.Rows)
            {
              DataRow[] _closing_chips_stocks;
              if ((int)drChipSet["chs_chip_type"] == 1003)
              {
                _closing_chips_stocks = _dt_closing_chips_stocks.Select("CHIP_ID = " + _selected_chip["ch_chip_id"]);
              }
              else
              {
                _closing_chips_stocks = _dt_closing_chips_stocks.Select("DENOMINATION = " + _selected_chip["ch_denomination"] + " AND CAGE_CURRENCY_TYPE = " + _selected_chip["ch_chip_type"]);
              }


              // Only the first matching stock row is used; a missing match or a null quantity
              // writes 0, and a null TOTAL adds nothing.
              if (_closing_chips_stocks.Length != 0)
              {
                if (_closing_chips_stocks[0]["QUANTITY"] is DBNull)
                {
                  _row[_columns_count] = 0;
                }
                else
                {
                  _row[_columns_count] = _closing_chips_stocks[0]["QUANTITY"];
                }


                if (_closing_chips_stocks[0]["TOTAL"] is DBNull)
                {
                  _total_fill += 0;
                }
                else
                {
                  _total_fill += (decimal)_closing_chips_stocks[0]["TOTAL"];
                }
              }
              else
              {
                _row[_columns_count] = 0;
              }

              _columns_count++;
            }
            // The closing total cell is 0 for type 1003 sets; otherwise it holds the sum of the
            // matched TOTAL values.
            if ((int)drChipSet["chs_chip_type"] == 1003)
            { 
              _row[_columns_count] = 0;
            }
            else
            {
              _row[_columns_count] = _total_fill;
            }
          }
          else
          {
            foreach (DataRow _selected_chip in _dt_selected_chips.Rows)
            {
              _row[_columns_count] = 0;
              _columns_count++;
            }

            if ((int)drChipSet["chs_chip_type"] == 1003)
            {
              _row[_columns_count] = 0;
            }
            else
            {
              _row[_columns_count] = _total_fill;
            }
          }

        }
      }
      /// <summary>
      /// Fills the initial chip count columns and the initial total of each session row from that
      /// session's initial float, passing column 5 of the row as the session argument.
      /// </summary>
      private static void LoadInitialData(DataTable _dt_current_chip_stock_on_floor, DataTable _dt_selected_chips, Int32 _columns_count_og, DataRow drChipSet)
      {
        Int32 _columns_count;
        DataTable dt_chips_stock;
        decimal _total_fill;

        foreach (DataRow _row in _dt_current_chip_stock_on_floor.Rows)
        {
          _columns_count = _columns_count_og;
          _total_fill = 0;

          if ((int)drChipSet["chs_chip_type"] == 1003)
          {
            // Type 1003 sets read per-chip initial floats and match them by chip name, which is
            // quoted into the filter expression.
            dt_chips_stock = GamingTableBusinessLogic.GetInitialFloatChipColor((Int64)drChipSet["chs_chip_set_id"], (Int64)_row[5]);

            if (dt_chips_stock.Rows.Count > 0)
            {
              foreach (DataRow _selected_chip in _dt_selected_chips.Rows)
              {
                DataRow[] _chips_stock = dt_chips_stock.Select("CHIP_NAME = '" + _selected_chip["ch_name"] + "'");
                if (_chips_stock.Length != 0)
                {
                  // Column 1 of the match is the quantity, which is both written to the cell and
                  // added to the running total.
                  _row[_columns_count] = _chips_stock[0][1];
                  _total_fill += (decimal)Convert.ToDecimal(_chips_stock[0][1]);
                }
                else
                {
                  _row[_columns_count] = 0;
                }
                _columns_count++;
              }

              if ((int)drChipSet["chs_chip_type"] == 1003)
              {
                _row[_columns_count] = 0;
              }
              else
              {
                _row[_columns_count] = _total_fill;
              }
            }
            else
            {
              foreach (DataRow _selected_chip in _dt_selected_chips.Rows)
              {
                _row[_columns_count] = 0;
                _columns_count++;
              }

              if ((int)drChipSet["chs_chip_type"] == 1003)
              {
                _row[_columns_count] = 0;
              }
              else
              {
                _row[_columns_count] = _total_fill;
              }
            }
          }
          else
          {
            // Other sets read the initial float by denomination and match it against the first
            // column of the selected chip.
            dt_chips_stock = GamingTableBusinessLogic.GetInitialFloat((Int64)drChipSet["chs_chip_set_id"], (Int64)_row[5]);

            if (dt_chips_stock.Rows.Count > 0)
            {
              foreach (DataRow _selected_chip in _dt_selected_chips.Rows)
              {
                DataRow[] _chips_stock = dt_chips_stock.Select("DENOMINATION = " + _selected_chip[0]);
                if (_chips_stock.Length != 0)
                {
                  _row[_columns_count] = _chips_stock[0][1];
                  decimal _denominacion_value = (decimal)_chips_stock[0][0];
                  decimal _quantity_value = Convert.ToDecimal((int)_chips_stock[0][1]);
                  // The total adds denomination times quantity, e.g. 3 chips of 25 add 75; column
                  // 0 must hold a decimal and column 1 an int.
                  _total_fill += _denominacion_value * _quantity_value;
                }
                else
                {
                  _row[_columns_count] = 0;
                }
                _columns_count++;
              }

              if ((int)drChipSet["chs_chip_type"] == 1003)
              {
                _row[_columns_count] = 0;
              }
              else
              {
                _row[_columns_count] = _total_fill;
              }
            }
            else
            {
              foreach (DataRow _selected_chip in _dt_selected_chips.Rows)
              {
                _row[_columns_count] = 0;
                _columns_count++;
              }

              if ((int)drChipSet["chs_chip_type"] == 1003)
              {
                _row[_columns_count] = 0;
              }
              else
              {
                _row[_columns_count] = _total_fill;
              }
            }
          }
        }
      }
      /// <summary>
      /// Appends one Int64 column per selected chip, named with the closing prefix and either the
      /// chip name (type 1003) or the whole-number denomination, followed by a closing total
      /// column.
      /// </summary>
      private static void LoadClosingColumns(DataTable _dt_current_chip_stock_on_floor, DataTable _dt_selected_chips)
      {
        foreach (DataRow _row in _dt_selected_chips.Rows)
        {
          if ((int)_row["ch_chip_type"] == 1003)
          {
            _dt_current_chip_stock_on_floor.Columns.Add(string.Format("{0} {1}", Resource.String("STR_MAILING_CLOSING"), _row["ch_name"]), Type.GetType("System.Int64"));
          }
          else
          {
            _dt_current_chip_stock_on_floor.Columns.Add(string.Format("{0} {1}", Resource.String("STR_MAILING_CLOSING"), Convert.ToInt64(_row["ch_denomination"]).ToString()), Type.GetType("System.Int64"));
          }
        }

        _dt_current_chip_stock_on_floor.Columns.Add(string.Format("{0} {1}", Resource.String("STR_MAILING_CLOSING"), Resource.String("STR_VOUCHER_CARD_REDEEM_TOTAL")), Type.GetType("System.Int64"));
      }
      /// <summary>
      /// Same layout with the initial prefix; the prefix keeps these names distinct from the
      /// closing columns, since DataTable column names must be unique.
      /// </summary>
      private static void LoadInitialColumns(DataTable _dt_current_chip_stock_on_floor, DataTable _dt_selected_chips)
      {
        foreach (DataRow _row in _dt_selected_chips.Rows)
        {
          if ((int)_row["ch_chip_type"] == 1003)
          {
            _dt_current_chip_stock_on_floor.Columns.Add(string.Format("{0} {1}", Resource.String("STR_MAILING_INITIAL"), _row["ch_name"]), Type.GetType("System.Int64"));
          }
          else
          {
            _dt_current_chip_stock_on_floor.Columns.Add(string.Format("{0} {1}", Resource.String("STR_MAILING_INITIAL"), Convert.ToInt64(_row["ch_denomination"]).ToString()), Type.GetType("System.Int64"));
          }
        }

        _dt_current_chip_stock_on_floor.Columns.Add(string.Format("{0} {1}", Resource.String("STR_MAILING_INITIAL"), Resource.String("STR_VOUCHER_CARD_REDEEM_TOTAL")), Type.GetType("System.Int64"));
      }
    }
  } // class
} // namespace
