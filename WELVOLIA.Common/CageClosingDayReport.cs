//------------------------------------------------------------------------------
// 
//   MODULE NAME: CageClosingDayReport.cs
// 
//   DESCRIPTION: Methods to initialize and read cage closing day report
// 
//------------------------------------------------------------------------------
using System;
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Text;
using WELVOLIA.Common.CSReports;
using WELVOLIA.Common;
using Bralavia.CommonExtended;
using Bralavia.Enums;
using Bralavia.Database;
using Bralavia.Logger;

namespace WELVOLIA.Common
{
  /// <summary>
  /// Holds no state of its own. Each call to ReadCageClosingDayReport builds and returns a separate
  /// TYPE_CAGE_CLOSINGDAY_REPORT, so reports for different date ranges never share tables or
  /// totals.
  /// </summary>
  public class CageClosingDayReport
  {
    /// <summary>
    /// Runs the stored procedure for the given date range and loads its result sets into a new
    /// report object. This method does not calculate any totals; Populate does that.
    /// </summary>
    public CageClosingDayReport.TYPE_CAGE_CLOSINGDAY_REPORT ReadCageClosingDayReport(DateTime fromDate, DateTime toDate)
    {
      // Fill adds one DataTable to this set for each result set the procedure returns, in the
      // order they are returned. That is why the tables can be picked out below by index.
      DataSet _dataset;
      // The report is created before the query runs, so the constructor's defaults stay in place
      // for anything the read does not set. From_date, To_date and User are never taken from the
      // parameters here; they keep the constructor's current time and empty string.
      CageClosingDayReport.TYPE_CAGE_CLOSINGDAY_REPORT _report_data = new TYPE_CAGE_CLOSINGDAY_REPORT();

      _dataset = new DataSet();

      try
      {
        // The command runs on the connection and transaction that DB_TRX exposes. The using block
        // disposes of it when the read finishes or throws, before the catch below runs.
        using (DB_TRX _db_trx = new DB_TRX())
        { 
          // The text is the procedure name, not a SQL statement. Setting CommandType to
          // StoredProcedure on the next line makes the provider call it with the named parameters
          // instead of running it as text.
          using (SqlCommand _sql_cmd = new SqlCommand("Cage_ClosingDayReportData", _db_trx.SqlTransaction.Connection, _db_trx.SqlTransaction))
          {
            _sql_cmd.CommandType = CommandType.StoredProcedure;
            // Both bounds are sent as SqlDbType.DateTime values exactly as the caller passed them.
            // Any rounding to whole days has to happen before this method is called.
            _sql_cmd.Parameters.Add("@pFromDate", SqlDbType.DateTime).Value = fromDate;
            _sql_cmd.Parameters.Add("@pToDate", SqlDbType.DateTime).Value = toDate;
         
            using (SqlDataAdapter _da = new SqlDataAdapter(_sql_cmd))
            {
              // The adapter works through every result set of the procedure into the dataset. A
              // result set with no rows still produces a table with columns, which is what lets
              // Populate test Rows.Count instead of failing on a missing table.
              _da.Fill(_dataset);

              // Tables are read by position, so the stored procedure must return its seven result
              // sets in exactly this order. If it returns fewer, the index throws an exception
              // that the SqlException handler does not catch.
              _report_data.Data_initial = _dataset.Tables[0];
              _report_data.Data_final = _dataset.Tables[1];
              _report_data.Data_summary = _dataset.Tables[2];
              // Data_adyen is read only at row 0 by Populate, for the card sales, card undo amount
              // and card undo commission columns. An empty table makes Populate return false.
              _report_data.Data_adyen = _dataset.Tables[3];
              // Data_custom rows carry FIELD_ID and AMOUNT pairs, which Populate maps onto report
              // fields and totals one row at a time.
              _report_data.Data_custom = _dataset.Tables[4];
              // Data_cash is not read by column name in this file. Its rows are passed whole to
              // the cashier session code, which fills the session balance and commission figures.
              _report_data.Data_cash = _dataset.Tables[5];
              // Data_custom_desc is used only by GetHTML, which reads rows 0 to 5 for the six
              // custom concept labels.
              _report_data.Data_custom_desc = _dataset.Tables[6];
            }
          }
        }
      }
      catch (SqlException _se)
      {
        // The SQL error is logged and not rethrown. The method still returns a report object with
        // empty tables, so the caller gets a value whether or not the read succeeded.
        Log.Exception(_se);
        // These resets match the constructor's defaults. Data_custom_desc is not among the tables
        // replaced here, so it keeps whatever value it held when the exception was raised.
        _report_data.From_date = DateTime.Now;
        _report_data.To_date = DateTime.Now;
        _report_data.User = "";
        _report_data.Data_initial = new DataTable();
        _report_data.Data_final = new DataTable();
        _report_data.Data_summary = new DataTable();
        _report_data.Data_custom = new DataTable();
        _report_data.Data_adyen = new DataTable();
        _report_data.Data_cash = new DataTable();
      }

     
      // The returned object holds only raw tables. Data_values and the totals stay unset until
      // Populate is called on it.
      return _report_data;
    }

    /// <summary>
    /// Holds the raw tables for the report, the formatted text values, and the running input and
    /// output totals. Call Populate before GetHTML so that the values and totals are filled.
    /// </summary>
    public class TYPE_CAGE_CLOSINGDAY_REPORT
    {
      #region MEMBERS
      private DateTime m_from_date;
      private DateTime m_to_date;
      private string m_user;
      /// <summary>
      /// Only row 0 is read, for its CASH_AMOUNT, CHIPS_AMOUNT and CHECKS_AMOUNT columns; any
      /// further rows are ignored. These give the opening stock values and the first terms of the
      /// input total.
      /// </summary>
      private DataTable m_data_initial;
      /// <summary>
      /// Row 0 gives the closing cash, chips and checks. Whether this table has a row decides if
      /// the output total is built from the summary or starts at zero.
      /// </summary>
      private DataTable m_data_final;
      /// <summary>
      /// Only row 0 is used, and Populate requires it. Most columns are cast straight to Decimal,
      /// so each of them must be present and non-null; only JACKPOT_AMOUNT is checked for DBNull.
      /// </summary>
      private DataTable m_data_summary;
      private DataTable m_data_adyen;
      /// <summary>
      /// Every row is visited in Populate's loop. A row writes its formatted amount into the
      /// REPORT_DATA field named after its FIELD_ID and adds the amount to one of the totals.
      /// </summary>
      private DataTable m_data_custom;
      private DataTable m_data_cash;
      /// <summary>
      /// GetHTML indexes rows 0 to 5 directly, so it throws if there are fewer than six rows.
      /// Populate does not read this table.
      /// </summary>
      private DataTable m_data_custom_desc;
      /// <summary>
      /// The sign flag that Totalize sets and GetNLS reads to choose the result label. Only -1, 0
      /// and 1 are assigned. It stays 0 until Totalize runs.
      /// </summary>
      private int m_total_result_value;
      /// <summary>
      /// The running input total. Populate assigns it, rather than adding to it, before the custom
      /// loop, so calling Populate again starts the sum from scratch instead of adding to the last
      /// run.
      /// </summary>
      private Currency m_total_in = 0;
      /// <summary>
      /// The running output total. Like the input total, Populate assigns it first on every call
      /// and then adds the custom, cashier difference and card amounts to it.
      /// </summary>
      private Currency m_total_out = 0;
      /// <summary>
      /// Every field holds text that has already been formatted. Its name must match a
      /// CAGE_CLOSINGDAY_FIELDS member, a resource key suffix, and the name passed to GetValue.
      /// </summary>
      public class REPORT_DATA
      {
        /// <summary>
        /// Each field stays null until Populate or the custom loop assigns it. GetValue then
        /// returns null, which string concatenation in GetHTML turns into an empty cell.
        /// </summary>
        public String Initial_cash_stock_in;
        public String Final_cash_stock_out;
        public String Checks_awaiting_remittance_in;
        public String Checks_awaiting_remittance_out;
        public String Initial_chips_stock_in;
        public String Final_chips_stock_out;
        /// <summary>
        /// Fields such as Reserve_fund_in receive text only from a custom row with the matching
        /// FIELD_ID, because Populate has no column of its own for them.
        /// </summary>
        public String Reserve_fund_in;
        public String Reserve_fund_out;
        public String Bank_delivery_in;
        public String Cash_deposited_in_bank_out;
        public String Cashio_issued_titos_in;
        public String Cashio_titos_out;
        public String Titos_collection_in;
        public String Titos_collection_out;
        public String Titos_issued_desk_in;
        public String Egm_jackpots_out;
        public String Tito_payments_out;
        public String Slot_machines_differences_in;
        public String Slot_machines_differences_out;
        public String Machine_cards_commission_in;
        public String Machine_cards_out;
        public String Refund_endowment_proofs_in;
        public String Endowment_proofs_out;
        public String Collection_reception_desks_in;
        public String Cashier_cash_promotion_in;
        public String Reception_cash_promotion_in;
        public String Cashier_differences_in;
        public String Cashier_differences_out;
        public String Differences_in;
        public String Differences_out;
        public String Transfers_in;
        public String Transfers_out;
        public String Deposits_in;
        public String Deposits_out;
        public String Deposits_casino_out;
        public String Casino_checks_issued_in;
        public String Casino_checks_recovered_out;
        public String Unpaid_checks_cashed_in;
        public String Customer_checks_sent_out;
        public String Tournament_transfers_registrations_out;
        public String Treasury_replenishment_out;
        public String Currency_sales_euro_out;
        public String Adyen_cards_commisions_in;
        public String Adyen_cards_sales_out;
        public String Adyen_cards_cancel_in;
        public String Credit_cards_commisions_out;
        public String Hospitality_income_in;
        public String Counterfeits_out;
        public String Orphans_in;
        public String Orphans_returned_out;
        public String Exchange_surplus_in;
        public String Exchange_deficit_out;
        public String Gaming_positive_result_in;
        public String Gaming_table_negative_result_out;
        public String Tips_in;
        public String Online_casino_in;
        public String Online_casino_out;
        public String Sport_bets_sales_in;
        public String Sport_bets_out;
        public String Commercial_activities_egm_out;
        public String Commercial_activities_out;
        public String Miscellaneous_in;
        public String Miscellaneous_out;
        public String Custom_concept_1_in;
        public String Custom_concept_1_out;
        public String Custom_concept_2_in;
        public String Custom_concept_2_out;
        public String Custom_concept_3_in;
        public String Custom_concept_3_out;
        /// <summary>
        /// Written only by Totalize, so these stay null when Populate fails before its last step.
        /// </summary>
        public String Total_in;
        public String Total_out;
        /// <summary>
        /// Holds the input total minus the output total. Its label suffix depends on the sign flag,
        /// not on this text.
        /// </summary>
        public String Result_out;
        public String Total_orphans_in;
        public String Customer_held_chips_out;
        public String Custody_out;
        public String Collection_cash_in;
        public String Credit_cards_commisions_refund_out;
        public String Cardnotprocessed_voidedpayment_out;
        public String Reception_desk_differences_in;
        public String Reception_desk_differences_out;
      }

      /// <summary>
      /// Populate writes this instance by field name, and GetValue reads it back the same way.
      /// Replacing it between Populate and GetHTML would lose every formatted value.
      /// </summary>
      public REPORT_DATA Data_values;
      #endregion
      #region PROPERTIES
      public DateTime From_date
      {
        get { return m_from_date; }

        set { m_from_date = value; }
      }

      public DateTime To_date
      {
        get { return m_to_date; }

        set { m_to_date = value; }
      }

      public String User
      {
        get { return m_user; }

        set { m_user = value; }
      }

      /// <summary>
      /// The tables are plain settable properties. A null table makes Populate's first Rows.Count
      /// check throw, which is logged, and Populate returns false.
      /// </summary>
      public DataTable Data_initial
      {
        get { return m_data_initial; }

        set { m_data_initial = value; }
      }

      public DataTable Data_final
      {
        get { return m_data_final; }

        set { m_data_final = value; }
      }

      public DataTable Data_summary
      {
        get { return m_data_summary; }

        set { m_data_summary = value; }
      }

      public DataTable Data_adyen
      {
        get { return m_data_adyen; }

        set { m_data_adyen = value; }
      }

      public DataTable Data_custom
      {
        get { return m_data_custom; }

        set { m_data_custom = value; }
      }

      public DataTable Data_cash
      {
        get { return m_data_cash; }
        
        set { m_data_cash = value; }
      }

      public DataTable Data_custom_desc
      {
        get { return m_data_custom_desc; }
        
        set { m_data_custom_desc = value; }
      }
      #endregion

      #region CONSTRUCTORS
      /// <summary>
      /// Every table starts empty rather than null, so the row-count checks in Populate are valid
      /// even before data is loaded.
      /// </summary>
      public TYPE_CAGE_CLOSINGDAY_REPORT()
      {
        // The dates default to the moment of construction.
        m_from_date = DateTime.Now;
        m_to_date = DateTime.Now;
        m_user = "";
        m_total_result_value = 0;
        m_total_in = 0;
        m_total_out = 0;
        m_data_initial = new DataTable();
        m_data_final = new DataTable();
        m_data_summary = new DataTable();
        m_data_adyen = new DataTable();
        m_data_custom = new DataTable();
        m_data_cash = new DataTable();
        m_data_custom_desc = new DataTable();
        // A REPORT_DATA instance always exists after construction, so the reflection calls in
        // Populate and GetValue always have an object to read and write, even when the strings
        // inside it are still null.
        Data_values = new REPORT_DATA();
      }
      #endregion

      #region PUBLIC METHODS

      /// <summary>
      /// Fills the formatted report values from the loaded tables and then calculates the totals.
      /// Returns false and logs the error if any step throws; in that case the values are only
      /// partly filled.
      /// </summary>
      public Boolean Populate()
      {
        // Sums the displayed card commissions. Custom commission-in rows add to it, custom credit
        // card commission rows subtract from it, and card-type currency commissions from the
        // cashier session add to it after the loop.
        Decimal _adyen_commissions;
        Decimal _adyen_undo_amount;
        // Starts at the summary's card sales, then custom card sales rows add to it and custom
        // card cancel rows subtract from it. Only the display uses the result; the totals are
        // adjusted separately.
        Decimal _adyen_sales;
        Decimal _bank_card_undo_commission;
        // _tito_new_amount and _tito_new_amount1 start from TITO_CASHIO_IN and TITO_CASHIO_OUT,
        // and the matching custom rows add to them. They are written out as the issued and paid
        // ticket lines after the loop.
        Decimal _tito_new_amount;
        Decimal _tito_new_amount1;
        Decimal _tito_payments_out;
        Decimal _ticket_pay_cashier;
        Decimal _stacker_titos;
        Decimal _collection_in;
        Currency _total_diff;
        Decimal _collection_out;
        Decimal _jackpot_amount;
        Decimal _collected_in;
        Decimal _collected_out;

        // Only this accumulator is set before the try. Every other local here is assigned from a
        // table column before it is first read, so each one is initialized by the time it is used.
        _adyen_commissions = 0;
        try
        {
          if (Data_initial.Rows.Count > 0)
          {
            // The cast with as turns DBNull into a null decimal, and ?? 0 maps that to zero. An
            // empty opening cell therefore shows as a zero amount instead of throwing.
            Data_values.Initial_cash_stock_in = ((Currency)((Data_initial.Rows[0]["CASH_AMOUNT"] as decimal?) ?? 0)).ToString(false);
            Data_values.Initial_chips_stock_in = ((Currency)((Data_initial.Rows[0]["CHIPS_AMOUNT"] as decimal?) ?? 0)).ToString(false);
            Data_values.Checks_awaiting_remittance_in = ((Currency)((Data_initial.Rows[0]["CHECKS_AMOUNT"] as decimal?) ?? 0)).ToString(false);
          }
          else
          {
            // With no opening row, the three opening lines still show a formatted zero rather than
            // a blank. The input total below is forced to zero in this case too.
            Data_values.Initial_cash_stock_in = ((Currency)0).ToString(false);
            Data_values.Initial_chips_stock_in = ((Currency)0).ToString(false);
            Data_values.Checks_awaiting_remittance_in = ((Currency)0).ToString(false);
          }
          if (Data_final.Rows.Count > 0)
          {
            // The closing values are read the same null-tolerant way as the opening ones. A custom
            // row with the same FIELD_ID later replaces this text, because the loop runs after
            // this point.
            Data_values.Final_cash_stock_out = ((Currency)((Data_final.Rows[0]["CASH_AMOUNT"] as decimal?) ?? 0)).ToString(false);
            Data_values.Final_chips_stock_out = ((Currency)((Data_final.Rows[0]["CHIPS_AMOUNT"] as decimal?) ?? 0)).ToString(false);
            Data_values.Checks_awaiting_remittance_out = ((Currency)((Data_final.Rows[0]["CHECKS_AMOUNT"] as decimal?) ?? 0)).ToString(false);
            // Customer-held chips are the final chip stock minus the initial chip stock. The
            // initial value is 0 when there is no initial row. Example: final 5000 and initial
            // 4200 give 800.
            Data_values.Customer_held_chips_out = ((Currency)(((Data_final.Rows[0]["CHIPS_AMOUNT"] as decimal?) ?? 0) - (Data_initial.Rows.Count > 0 ? ((Data_initial.Rows[0]["CHIPS_AMOUNT"] as decimal?) ?? 0) : 0))).ToString(false);
          }
          else
          {
            Data_values.Final_cash_stock_out = ((Currency)0).ToString(false);
            Data_values.Final_chips_stock_out = ((Currency)0).ToString(false);
            Data_values.Checks_awaiting_remittance_out = ((Currency)0).ToString(false);
            Data_values.Customer_held_chips_out = ((Currency)0).ToString(false);
          }

          // The summary and card tables must each contain at least one row. If either is empty,
          // the Rows[0] lookups throw and Populate returns false. Non-nullable columns are cast
          // directly, so a DBNull value also throws.
          Data_values.Custody_out = ((Currency)((Decimal)Data_summary.Rows[0]["SAFE_KEEPING_AMOUNT"])).ToString(false);

          // A gaming table result of zero or more appears only in the input column; a negative
          // result appears only in the output column, with its sign flipped. The other column is
          // left blank.
          if ((Currency)(Decimal)Data_summary.Rows[0]["GAMING_TABLES_AMOUNT"] >= 0)
          {
            Data_values.Gaming_positive_result_in = ((Currency)((Decimal)Data_summary.Rows[0]["GAMING_TABLES_AMOUNT"])).ToString(false);
          }
          else
          {
            Data_values.Gaming_positive_result_in = "";
          }
          if ((Currency)(Decimal)Data_summary.Rows[0]["GAMING_TABLES_AMOUNT"] < 0)
          {
            // Multiplying by -1 shows the loss as a positive figure. Example: GAMING_TABLES_AMOUNT
            // of -250 shows 250 under the negative result and leaves the positive result cell
            // blank.
            Data_values.Gaming_table_negative_result_out = ((Currency)((Decimal)Data_summary.Rows[0]["GAMING_TABLES_AMOUNT"]) * -1).ToString(false);
          }
          else
          {
            Data_values.Gaming_table_negative_result_out = "";
          }

          // This is written before the custom loop. A custom Collection_reception_desks_in row
          // therefore replaces the displayed text, while both the summary amount and the custom
          // amount still reach the input total.
          Data_values.Collection_reception_desks_in = ((Currency)((Decimal)Data_summary.Rows[0]["RECEPTION_AMOUNT"])).ToString(false);
          // These two summary values are only starting points. The custom loop can raise them, and
          // the combined figures are displayed after the loop.
          _tito_new_amount = (Decimal)Data_summary.Rows[0]["TITO_CASHIO_IN"];
          _tito_new_amount1 = (Decimal)Data_summary.Rows[0]["TITO_CASHIO_OUT"];

          // JACKPOT_AMOUNT may be DBNull, in which case it is treated as 0 here. The output total
          // below also omits the jackpot term in that case.
          if (Data_summary.Rows[0]["JACKPOT_AMOUNT"] == DBNull.Value)
          {
            _jackpot_amount = 0;
          }
          else
          {
            _jackpot_amount = (Decimal)Data_summary.Rows[0]["JACKPOT_AMOUNT"];
          }

          // Column-to-field mapping used after the loop: TITOS_CASHIER_PAID feeds
          // Tito_payments_out, TITOS_CASHIER_PRINTED feeds Titos_issued_desk_in, and
          // STACKER_CASH_COLLECTED feeds Collection_cash_in.
          _tito_payments_out = (Decimal)Data_summary.Rows[0]["TITOS_CASHIER_PAID"];
          _ticket_pay_cashier = (Decimal)Data_summary.Rows[0]["TITOS_CASHIER_PRINTED"];
          _stacker_titos = (Decimal)Data_summary.Rows[0]["STACKER_CASH_COLLECTED"];
          // Both collection figures start from the same STACKER_TITOS_COLLECTED column. One
          // collected amount therefore appears in both columns and is added to both totals. Custom
          // rows can then adjust each side on its own.
          _collection_in = (Decimal)Data_summary.Rows[0]["STACKER_TITOS_COLLECTED"];
          _collection_out = (Decimal)Data_summary.Rows[0]["STACKER_TITOS_COLLECTED"];
          
          // Converting through Currency before storing the value as Decimal applies Currency's
          // conversion to the raw column value.
          _adyen_undo_amount = (Decimal)(Currency)(Decimal)Data_adyen.Rows[0]["ADYEN_BANK_CARD_UNDO_AMOUNT"];

          // Unlike the undo amount and the undo commission, the sales column tolerates DBNull,
          // which it reads as 0. The output total reads it the same way.
          _adyen_sales = (Decimal)(Currency)((Data_adyen.Rows[0]["ADYEN_BANK_CARD_SALES"] as Decimal?) ?? 0);

          // This value is displayed as Credit_cards_commisions_out. Custom rows with that FIELD_ID
          // change _adyen_commissions instead, so they do not alter this number.
          _bank_card_undo_commission = (Decimal)(Currency)(Decimal)Data_adyen.Rows[0]["BANK_CARD_UNDO_COMMISSION"];

          // The input total is built only when an initial stock row exists. Without one, it starts
          // at 0 even if the summary has amounts, and only the custom, cashier and card additions
          // below are added to it.
          if (Data_initial.Rows.Count > 0)
          {
            // The input total starts as opening cash, chips and checks plus the non-negative
            // gaming result and the listed summary and card columns. Example: 1000 + 500 + 0 +
            // gaming 300 + reception 200 + ticket in 100 + printed 50 + stacker cash 400 + stacker
            // tickets 150 + card undo 20 gives 2720. A negative gaming result contributes 0 here.
            m_total_in = ((Currency)((Currency)((Data_initial.Rows[0]["CASH_AMOUNT"] as Decimal?) ?? 0) +
                                            (Currency)((Data_initial.Rows[0]["CHIPS_AMOUNT"] as Decimal?) ?? 0) +
                                            (Currency)((Data_initial.Rows[0]["CHECKS_AMOUNT"] as Decimal?) ?? 0) +

                                            (Currency)((((Currency)(Decimal)Data_summary.Rows[0]["GAMING_TABLES_AMOUNT"]) >= 0) ? (Currency)(Decimal)Data_summary.Rows[0]["GAMING_TABLES_AMOUNT"] : 0) +
                                            (Currency)(Decimal)Data_summary.Rows[0]["RECEPTION_AMOUNT"] +
                                            (Currency)(Decimal)Data_summary.Rows[0]["TITO_CASHIO_IN"] +
                                            (Currency)(Decimal)Data_summary.Rows[0]["TITOS_CASHIER_PRINTED"] +
                                            (Currency)(Decimal)Data_summary.Rows[0]["STACKER_CASH_COLLECTED"] +
                                            (Currency)(Decimal)Data_summary.Rows[0]["STACKER_TITOS_COLLECTED"] +

                                            (Currency)(Decimal)Data_adyen.Rows[0]["ADYEN_BANK_CARD_UNDO_AMOUNT"]));
          }
          else
          {
            m_total_in = 0;
          }

          // The output total likewise starts at 0 when there is no final stock row. Both branches
          // are the same sum except for the jackpot term.
          if (Data_final.Rows.Count > 0)
          {
            // The two branches below differ only in whether JACKPOT_AMOUNT is added. Casting a
            // DBNull jackpot to Decimal would throw, so the branch without it is taken in that
            // case.
            if (Data_summary.Rows[0]["JACKPOT_AMOUNT"] == DBNull.Value)
            {
              // Example without jackpot: closing cash 900 + chips 600 + checks 0 + the gaming loss
              // of -100 flipped to 100 + ticket out 80 + cashier paid 70 + stacker tickets 150 +
              // card sales null as 0 + undo commission 5 gives 1905.
              m_total_out = ((Currency)((Currency)((Data_final.Rows[0]["CASH_AMOUNT"] as Decimal?) ?? 0) +
                                             (Currency)((Data_final.Rows[0]["CHIPS_AMOUNT"] as Decimal?) ?? 0) +
                                             (Currency)((Data_final.Rows[0]["CHECKS_AMOUNT"] as Decimal?) ?? 0) +

                                             (Currency)((((Currency)(Decimal)Data_summary.Rows[0]["GAMING_TABLES_AMOUNT"])) < 0 ? (Currency)(Decimal)Data_summary.Rows[0]["GAMING_TABLES_AMOUNT"] * -1 : 0) +
                                             (Currency)(Decimal)Data_summary.Rows[0]["TITO_CASHIO_OUT"] +
                                             (Currency)(Decimal)Data_summary.Rows[0]["TITOS_CASHIER_PAID"] +
                                             (Currency)(Decimal)Data_summary.Rows[0]["STACKER_TITOS_COLLECTED"] +

                                             (Currency)((Data_adyen.Rows[0]["ADYEN_BANK_CARD_SALES"] as Decimal?) ?? 0) +

                                             (Currency)(Decimal)Data_adyen.Rows[0]["BANK_CARD_UNDO_COMMISSION"]));
            }
            else
            {
              // Same sum as the branch above, plus the summary jackpot. With the figures of that
              // example and a jackpot of 300, the output total is 2205.
              m_total_out = ((Currency)((Currency)((Data_final.Rows[0]["CASH_AMOUNT"] as Decimal?) ?? 0) +
                                             (Currency)((Data_final.Rows[0]["CHIPS_AMOUNT"] as Decimal?) ?? 0) +
                                             (Currency)((Data_final.Rows[0]["CHECKS_AMOUNT"] as Decimal?) ?? 0) +

                                             (Currency)((((Currency)(Decimal)Data_summary.Rows[0]["GAMING_TABLES_AMOUNT"])) < 0 ? (Currency)(Decimal)Data_summary.Rows[0]["GAMING_TABLES_AMOUNT"] * -1 : 0) +
                                             (Currency)(Decimal)Data_summary.Rows[0]["TITO_CASHIO_OUT"] +
                                             (Currency)(Decimal)Data_summary.Rows[0]["JACKPOT_AMOUNT"] +
                                             (Currency)(Decimal)Data_summary.Rows[0]["TITOS_CASHIER_PAID"] +
                                             (Currency)(Decimal)Data_summary.Rows[0]["STACKER_TITOS_COLLECTED"] +

                                             (Currency)((Data_adyen.Rows[0]["ADYEN_BANK_CARD_SALES"] as Decimal?) ?? 0) +

                                             (Currency)(Decimal)Data_adyen.Rows[0]["BANK_CARD_UNDO_COMMISSION"]));
            }
          }
          else
          {
            m_total_out = 0;
          }

          // Rows are handled in table order. Two rows with the same FIELD_ID each add to the
          // totals, but only the text of the last one stays in the field, unless a post-loop write
          // replaces it.
          foreach (DataRow _dr in Data_custom.Rows)
          {
            // FIELD_ID is unboxed straight to Int32, so the column must hold int values. Any other
            // type throws InvalidCastException, and Populate returns false.
            Int32 _field_Id = (Int32)_dr["FIELD_ID"];
            // AMOUNT must not be null. A null value throws here, and Populate then logs the error
            // and returns false.
            Currency _field_amount = (Currency)(_dr["AMOUNT"] as Nullable<Decimal>).Value;

            // Enum.GetName returns null for a value that has no member. The Substring call on the
            // next line then throws NullReferenceException.
            string _str_field_id = Enum.GetName(typeof(CAGE_CLOSINGDAY_FIELDS), _field_Id);
            // The direction comes from the name's last three characters: a name ending in "_in"
            // adds to the input total, and any other ending adds to the output total. The checks
            // below override this for the card fields.
            bool _is_input = _str_field_id.Substring(_str_field_id.Length - 3) == "_in";
            // This is the amount that actually goes into a total. It differs from _field_amount
            // only for the two card fields that are negated below.
            decimal _field_amount2 = _field_amount;

            // Each custom row's FIELD_ID is turned into its enum name and written by reflection
            // into the REPORT_DATA field of the same name, so every enum member name must match a
            // REPORT_DATA field exactly, including case. An id with no enum member gives a null
            // name and the loop throws.
            Data_values.GetType().GetField(_str_field_id).SetValue(Data_values, _field_amount.ToString(false));

            // input fields with minus
            if (_field_Id == (Int32)CAGE_CLOSINGDAY_FIELDS.Adyen_cards_commisions_in)
            {
              _adyen_commissions += _field_amount;
              _is_input = true;
            }
            // The credit card commission row is moved to the input side with its sign flipped.
            // Example: a commission-in row of 30 and a credit card commission row of 10 leave the
            // commissions display at 20 and raise the input total by 30 - 10 = 20.
            if (_field_Id == (Int32)CAGE_CLOSINGDAY_FIELDS.Credit_cards_commisions_out)
            {
              _adyen_commissions -= _field_amount;
              _is_input = true;
              _field_amount2 *= -1;
            }

            // output fields with minus
            if (_field_Id == (Int32)CAGE_CLOSINGDAY_FIELDS.Adyen_cards_sales_out)
            {
              _adyen_sales += _field_amount;
              _is_input = false;
            }
            // Although its name ends in "_in", the cancel row is treated as output and negated.
            // Example: a cancel row of 40 lowers the sales display by 40 and lowers the output
            // total by 40.
            if (_field_Id == (Int32)CAGE_CLOSINGDAY_FIELDS.Adyen_cards_cancel_in)
            {
              _adyen_sales -= _field_amount;
              _is_input = false;
              _field_amount2 *= -1;
            }

            // The following accumulators add manual custom amounts to the figures read from the
            // summary table. The combined values are written back to Data_values after the loop,
            // which replaces the text the reflection line set for these fields.
            if (_field_Id == (Int32)CAGE_CLOSINGDAY_FIELDS.Cashio_issued_titos_in)
            {
              _tito_new_amount += _field_amount;
            }

            if (_field_Id == (Int32)CAGE_CLOSINGDAY_FIELDS.Cashio_titos_out)
            {
              _tito_new_amount1 += _field_amount;
            }

            // Custom jackpots raise the displayed jackpot figure. They reach the output total
            // through the generic addition at the end of the loop, whichever jackpot branch was
            // taken above.
            if (_field_Id == (Int32)CAGE_CLOSINGDAY_FIELDS.Egm_jackpots_out)
            {
              _jackpot_amount += _field_amount;
            }

            if (_field_Id == (Int32)CAGE_CLOSINGDAY_FIELDS.Tito_payments_out)
            {
              _tito_payments_out += _field_amount;
            }

            if (_field_Id == (Int32)CAGE_CLOSINGDAY_FIELDS.Titos_issued_desk_in)
            {
              _ticket_pay_cashier += _field_amount;
            }

            if (_field_Id == (Int32)CAGE_CLOSINGDAY_FIELDS.Collection_cash_in)
            {
              _stacker_titos += _field_amount;
            }

            if (_field_Id == (Int32)CAGE_CLOSINGDAY_FIELDS.Titos_collection_in)
            {
              // Each custom collection row adjusts only its own side. A custom Titos_collection_in
              // of 50 raises the input display and the input total by 50 but leaves the output
              // figure alone.
              _collection_in += _field_amount;
            }

            if (_field_Id == (Int32)CAGE_CLOSINGDAY_FIELDS.Titos_collection_out)
            {
              _collection_out += _field_amount;
            }

            // Total_orphans_in and Customer_held_chips_out are shown on the report but never added
            // to either total.
            if (_is_input)
            {
              // ignore field 73
              if (_field_Id != (Int32)CAGE_CLOSINGDAY_FIELDS.Total_orphans_in)
                m_total_in += _field_amount2;
            }
            else
            {
              // ignore field 74
              if (_field_Id != (Int32)CAGE_CLOSINGDAY_FIELDS.Customer_held_chips_out)
                m_total_out += _field_amount2;
            }
          }

          // The stats object is passed by reference and filled by the cashier session code. Only
          // final_balance, currencies_balance and currency_cash_in_commissions are read from it
          // below.
          Cashier.TYPE_CASHIER_SESSION_STATS _session_stats = new Cashier.TYPE_CASHIER_SESSION_STATS();
          // The cashier session stats are filled from the cash table's rows so that the final
          // balance and per-currency commissions can be used below.
          CashierSessionsReports.FillCashierSessionDataFromDt(Data_cash.Select(), ref _session_stats, null);

          // COLLECTED_IN and COLLECTED_OUT are only displayed and are not added to either total;
          // the totals use COLLECTED through the difference below. Because this runs after the
          // loop, custom rows for these two fields lose their text but keep their share of the
          // totals.
          _collected_in = (Decimal)Data_summary.Rows[0]["COLLECTED_IN"];
          Data_values.Cashier_differences_in = ((Currency)_collected_in).ToString(false);
          _collected_out = (Decimal)Data_summary.Rows[0]["COLLECTED_OUT"];
          Data_values.Cashier_differences_out = ((Currency)_collected_out).ToString(false);

          // The cashier difference is the collected amount minus the session final balance. A
          // positive result goes to the input total and a negative one goes to the output total as
          // a positive amount. Example: collected 1000 and balance 1030 give -30, which adds 30 to
          // the output total.
          _total_diff = (Currency)(Decimal)Data_summary.Rows[0]["COLLECTED"] - _session_stats.final_balance;

          // Only one of these two additions can be nonzero. A difference of exactly 0 adds nothing
          // to either total.
          m_total_in += (Currency)(_total_diff >= 0 ? _total_diff : 0);
          m_total_out += (Currency)(_total_diff < 0 ? _total_diff * -1 : 0);

          // Kept separate from _adyen_commissions, which already contains custom amounts that were
          // added to m_total_in inside the loop. Adding only this sum avoids counting those custom
          // amounts twice.
          Decimal _adyen_coms = 0;
          // Card-type currency commissions are added to the displayed card commissions. m_total_in
          // receives _adyen_coms after the loop, which holds the sum over all card currencies, or
          // 0 if there is none.
          foreach (var _kvp in _session_stats.currencies_balance)
          {
            // Only currencies whose exchange type is CARD contribute. Other currency balances in
            // the session are skipped.
            if (_kvp.Key.Type == CurrencyExchangeType.CARD)
            {
              // A card currency with no entry in the commission dictionary contributes 0 instead
              // of throwing KeyNotFoundException.
              Decimal _currency_coms = _session_stats.currency_cash_in_commissions.ContainsKey(_kvp.Key) ? _session_stats.currency_cash_in_commissions[_kvp.Key] : 0;
              _adyen_coms += _currency_coms;
              _adyen_commissions += _currency_coms;
            }
          }
          m_total_in += (Currency)_adyen_coms;

          Data_values.Adyen_cards_commisions_in = ((Currency)_adyen_commissions).ToString(false);
          // This shows the summary undo amount, which custom cancel rows never change, because
          // they reduce _adyen_sales instead. A custom cancel row's own text is therefore replaced
          // here.
          Data_values.Adyen_cards_cancel_in = ((Currency)_adyen_undo_amount).ToString(false);
          Data_values.Adyen_cards_sales_out = ((Currency)_adyen_sales).ToString(false);
          Data_values.Credit_cards_commisions_out = ((Currency)_bank_card_undo_commission).ToString(false);
          // From here on, the combined summary-plus-custom figures overwrite whatever the
          // reflection line wrote for these fields during the loop.
          Data_values.Cashio_issued_titos_in = ((Currency)_tito_new_amount).ToString(false);
          Data_values.Cashio_titos_out = ((Currency)_tito_new_amount1).ToString(false);
          Data_values.Egm_jackpots_out = ((Currency)_jackpot_amount).ToString(false);
          Data_values.Tito_payments_out = ((Currency)_tito_payments_out).ToString(false);
          Data_values.Titos_issued_desk_in = ((Currency)_ticket_pay_cashier).ToString(false);
          Data_values.Collection_cash_in = ((Currency)_stacker_titos).ToString(false);
          Data_values.Titos_collection_in = ((Currency)_collection_in).ToString(false);
          Data_values.Titos_collection_out = ((Currency)_collection_out).ToString(false);

          // Totalize must run last because it formats the totals after every adjustment above has
          // been applied.
          Totalize();
        }
        catch (Exception _ex)
        {
          // The whole exception text is logged as a message, including the stack trace.
          Log.Message(_ex.ToString());

          // Totalize has not run at this point, so Total_in, Total_out and Result_out keep their
          // earlier values (null on a first call), and the sign flag keeps its previous value.
          return false;
        }

        return true;
      }
      /// <summary>
      /// Builds a fixed six-column HTML table. The first and last columns are side captions or
      /// spacers, and the middle four hold input label, input amount, output label and output
      /// amount.
      /// </summary>
      public string GetHTML()
      {
        // The whole page is built in memory and returned as one string. Nothing here reads
        // Populate's success flag, so the caller must check it.
        StringBuilder sb = new StringBuilder();
        string _currency_iso_code = WELVOLIA.Common.GeneralParam.GetString("RegionalOptions", "CurrencyISOCode");

        sb.AppendLine("<html>");
        sb.AppendLine("<body id=\"CONTENT\" style =\"background-color:#EEEEEE; font-family: Arial, Helvetica, sans-serif; font-size:6px;    \" >");
        // The table width equals the sum of the six column widths: 119 + 255 + 232 + 263 + 102 +
        // 119 = 1090. Changing one width without the others breaks that match.
        sb.AppendLine("<table border=0 cellpadding=0 cellspacing=0 width=1090>");
        sb.AppendLine("<col width=119>");
        sb.AppendLine("<col width=255>");
        sb.AppendLine("<col width=232  align=\"right\" >");
        sb.AppendLine("<col width=263  align=\"right\" >");
        sb.AppendLine("<col width=102  align=\"right\" >");
        sb.AppendLine("<col width=119  align=\"right\" >");
        // The first row repeats the column widths on empty cells, and the next row is a blank
        // spacer before the header.
        sb.AppendLine("<tr>");
        sb.AppendLine("<td width=119></td>");
        sb.AppendLine("<td width=255></td>");
        sb.AppendLine("<td width=232></td>");
        sb.AppendLine("<td width=263></td>");
        sb.AppendLine("<td width=102></td>");
        sb.AppendLine("<td width=119></td>");
        sb.AppendLine("</tr>");
        sb.AppendLine("<tr>");
        sb.AppendLine("<td></td>");
        sb.AppendLine("<td></td>");
        sb.AppendLine("<td></td>");
        sb.AppendLine("<td></td>");
        sb.AppendLine("<td></td>");
        sb.AppendLine("<td></td>");
        sb.AppendLine("</tr>");
        // Header row: the concept caption appears twice, once over the input labels and once over
        // the output labels, with the input and output amount headings beside them.
        sb.AppendLine("<tr  style=\"background-color:#CCCCCC;\">");
        sb.AppendLine("<td></td>");
        // GetNLS upper-cases its argument, so this looks up STR_CLOSINGDAY_REPORT_TITLE_CONCEPT.
        sb.AppendLine("<td>" + this.GetNLS("title_concept") + "</td>");
        sb.AppendLine("<td>" + this.GetNLS("title_entradas") + "</td>");
        sb.AppendLine("<td>" + this.GetNLS("title_concept") + "</td>");
        sb.AppendLine("<td>" + this.GetNLS("title_salidas") + "</td>");
        sb.AppendLine("<td></td>");
        sb.AppendLine("</tr>");
        sb.AppendLine("<tr>");
        sb.AppendLine("<td></td>");
        // Each standard row follows the same pattern: a label and an amount for an input field,
        // then a label and an amount for an output field. A field that Populate never set gives an
        // empty amount cell.
        sb.AppendLine("<td>" + GetNLS("Initial_cash_stock_in") + "</td>");
        sb.AppendLine("<td>" + GetValue("Initial_cash_stock_in") + "</td>");
        sb.AppendLine("<td>" + GetNLS("Final_cash_stock_out") + "</td>");
        sb.AppendLine("<td>" + GetValue("Final_cash_stock_out") + "</td>");
        sb.AppendLine("<td></td>");
        sb.AppendLine("</tr>");
        sb.AppendLine("<tr>");
        sb.AppendLine("<td></td>");
        sb.AppendLine("<td>" + GetNLS("Checks_awaiting_remittance_in") + "</td>");
        sb.AppendLine("<td>" + GetValue("Checks_awaiting_remittance_in") + "</td>");
        sb.AppendLine("<td>" + GetNLS("Checks_awaiting_remittance_out") + "</td>");
        sb.AppendLine("<td>" + GetValue("Checks_awaiting_remittance_out") + "</td>");
        sb.AppendLine("<td></td>");
        sb.AppendLine("</tr>");
        sb.AppendLine("<tr>");
        sb.AppendLine("<td></td>");
        sb.AppendLine("<td>" + GetNLS("Initial_chips_stock_in") + "</td>");
        sb.AppendLine("<td>" + GetValue("Initial_chips_stock_in") + "</td>");
        sb.AppendLine("<td>" + GetNLS("Final_chips_stock_out") + "</td>");
        sb.AppendLine("<td>" + GetValue("Final_chips_stock_out") + "</td>");
        sb.AppendLine("<td></td>");
        sb.AppendLine("</tr>");
        sb.AppendLine("<tr>");
        sb.AppendLine("<td></td>");
        sb.AppendLine("<td>" + GetNLS("Reserve_fund_in") + "</td>");
        sb.AppendLine("<td>" + GetValue("Reserve_fund_in") + "</td>");
        sb.AppendLine("<td>" + GetNLS("Reserve_fund_out") + "</td>");
        sb.AppendLine("<td>" + GetValue("Reserve_fund_out") + "</td>");
        sb.AppendLine("<td></td>");
        sb.AppendLine("</tr>");
        sb.AppendLine("<tr >");
        sb.AppendLine("<td></td>");
        sb.AppendLine("<td>" + GetNLS("Bank_delivery_in") + "</td>");
        sb.AppendLine("<td>" + GetValue("Bank_delivery_in") + "</td>");
        sb.AppendLine("<td>" + GetNLS("Cash_deposited_in_bank_out") + "</td>");
        sb.AppendLine("<td>" + GetValue("Cash_deposited_in_bank_out") + "</td>");
        sb.AppendLine("<td></td>");
        sb.AppendLine("</tr>");
        sb.AppendLine("<tr>");
        // The rowspan of 8 must equal the number of rows in the slot machine block that follows.
        // If a row is added or removed in that block, both rowspans need to change.
        sb.AppendLine("<td rowspan=8 height=152 width=119 style=\"background-color:#CCCCCC;\" >" + this.GetNLS("Slots_machines") + "</td>");
        sb.AppendLine("<td>" + GetNLS("Cashio_issued_titos_in") + "</td>");
        sb.AppendLine("<td>" + GetValue("Cashio_issued_titos_in") + "</td>");
        sb.AppendLine("<td>" + GetNLS("Cashio_titos_out") + "</td>");
        sb.AppendLine("<td>" + GetValue("Cashio_titos_out") + "</td>");
        // The caption cells on the left and the right fill the first and last columns for this row
        // and the next seven. Those seven rows therefore write only four cells each.
        sb.AppendLine("<td rowspan=8 width=119  style=\"background-color:#CCCCCC;\"  >" + this.GetNLS("Slots_machines") + "</td>");
        sb.AppendLine("</tr>");
        // This row has an input side only. The two empty cells keep the four middle columns
        // aligned.
        sb.AppendLine("<tr>");
        sb.AppendLine("<td>" + GetNLS("Collection_cash_in") + "</td>");
        sb.AppendLine("<td>" + GetValue("Collection_cash_in") + "</td>");
        sb.AppendLine("<td></td>");
        sb.AppendLine("<td></td>");
        sb.AppendLine("</tr>");
        sb.AppendLine("<tr>");
        sb.AppendLine("<td>" + GetNLS("Titos_collection_in") + "</td>");
        sb.AppendLine("<td>" + GetValue("Titos_collection_in") + "</td>");
        sb.AppendLine("<td>" + GetNLS("Titos_collection_out") + "</td>");
        sb.AppendLine("<td>" + GetValue("Titos_collection_out") + "</td>");
        sb.AppendLine("</tr>");
        sb.AppendLine("<tr>");
        sb.AppendLine("<td>" + GetNLS("Titos_issued_desk_in") + "</td>");
        sb.AppendLine("<td>" + GetValue("Titos_issued_desk_in") + "</td>");
        sb.AppendLine("<td>" + GetNLS("Tito_payments_out") + "</td>");
        sb.AppendLine("<td>" + GetValue("Tito_payments_out") + "</td>");
        sb.AppendLine("</tr>");
        // The jackpot row has an output side only, so its input label and amount cells are empty.
        sb.AppendLine("<tr>");
        sb.AppendLine("<td></td>");
        sb.AppendLine("<td></td>");
        sb.AppendLine("<td>" + GetNLS("Egm_jackpots_out") + "</td>");
        sb.AppendLine("<td>" + GetValue("Egm_jackpots_out") + "</td>");
        sb.AppendLine("</tr>");
        sb.AppendLine("<tr>");
        sb.AppendLine("<td>" + GetNLS("Slot_machines_differences_in") + "</td>");
        sb.AppendLine("<td>" + GetValue("Slot_machines_differences_in") + "</td>");
        sb.AppendLine("<td>" + GetNLS("Slot_machines_differences_out") + "</td>");
        sb.AppendLine("<td>" + GetValue("Slot_machines_differences_out") + "</td>");
        sb.AppendLine("</tr>");
        sb.AppendLine("<tr>");
        sb.AppendLine("<td>" + GetNLS("Machine_cards_commission_in") + "</td>");
        sb.AppendLine("<td>" + GetValue("Machine_cards_commission_in") + "</td>");
        sb.AppendLine("<td>" + GetNLS("Machine_cards_out") + "</td>");
        sb.AppendLine("<td>" + GetValue("Machine_cards_out") + "</td>");
        sb.AppendLine("</tr>");
        sb.AppendLine("<tr>");
        sb.AppendLine("<td>" + GetNLS("Refund_endowment_proofs_in") + "</td>");
        sb.AppendLine("<td>" + GetValue("Refund_endowment_proofs_in") + "</td>");
        sb.AppendLine("<td>" + GetNLS("Endowment_proofs_out") + "</td>");
        sb.AppendLine("<td>" + GetValue("Endowment_proofs_out") + "</td>");
        sb.AppendLine("</tr>");
        // After the slot block, rows again write all six cells, with empty side columns.
        sb.AppendLine("<tr>");
        sb.AppendLine("<td></td>");
        sb.AppendLine("<td>" + GetNLS("Collection_reception_desks_in") + "</td>");
        sb.AppendLine("<td>" + GetValue("Collection_reception_desks_in") + "</td>");
        sb.AppendLine("<td></td>");
        sb.AppendLine("<td></td>");
        sb.AppendLine("<td></td>");
        sb.AppendLine("</tr>");
        sb.AppendLine("<tr>");
        sb.AppendLine("<td></td>");
        sb.AppendLine("<td>" + GetNLS("Reception_desk_differences_in") + "</td>");
        sb.AppendLine("<td>" + GetValue("Reception_desk_differences_in") + "</td>");
        sb.AppendLine("<td>" + GetNLS("Reception_desk_differences_out") + "</td>");
        sb.AppendLine("<td>" + GetValue("Reception_desk_differences_out") + "</td>");
        sb.AppendLine("<td></td>");
        sb.AppendLine("</tr>");
        sb.AppendLine("<tr>");
        sb.AppendLine("<td></td>");
        sb.AppendLine("<td>" + GetNLS("Cashier_cash_promotion_in") + "</td>");
        sb.AppendLine("<td>" + GetValue("Cashier_cash_promotion_in") + "</td>");
        sb.AppendLine("<td></td>");
        sb.AppendLine("<td></td>");
        sb.AppendLine("<td></td>");
        sb.AppendLine("</tr>");
        sb.AppendLine("<tr>");
        sb.AppendLine("<td></td>");
        sb.AppendLine("<td>" + GetNLS("Reception_cash_promotion_in") + "</td>");
        sb.AppendLine("<td>" + GetValue("Reception_cash_promotion_in") + "</td>");
        sb.AppendLine("<td></td>");
        sb.AppendLine("<td></td>");
        sb.AppendLine("<td></td>");
        sb.AppendLine("</tr>");
        sb.AppendLine("<tr>");
        sb.AppendLine("<td></td>");
        sb.AppendLine("<td>" + GetNLS("Cashier_differences_in") + "</td>");
        sb.AppendLine("<td>" + GetValue("Cashier_differences_in") + "</td>");
        sb.AppendLine("<td>" + GetNLS("Cashier_differences_out") + "</td>");
        sb.AppendLine("<td>" + GetValue("Cashier_differences_out") + "</td>");
        sb.AppendLine("<td></td>");
        sb.AppendLine("</tr>");
        sb.AppendLine("<tr>");
        sb.AppendLine("<td></td>");
        sb.AppendLine("<td>" + GetNLS("Differences_in") + "</td>");
        sb.AppendLine("<td>" + GetValue("Differences_in") + "</td>");
        sb.AppendLine("<td>" + GetNLS("Differences_out") + "</td>");
        sb.AppendLine("<td>" + GetValue("Differences_out") + "</td>");
        sb.AppendLine("<td></td>");
        sb.AppendLine("</tr>");
        sb.AppendLine("<tr>");
        sb.AppendLine("<td></td>");
        sb.AppendLine("<td>" + GetNLS("Transfers_in") + "</td>");
        sb.AppendLine("<td>" + GetValue("Transfers_in") + "</td>");
        sb.AppendLine("<td>" + GetNLS("Transfers_out") + "</td>");
        sb.AppendLine("<td>" + GetValue("Transfers_out") + "</td>");
        sb.AppendLine("<td></td>");
        sb.AppendLine("</tr>");
        sb.AppendLine("<tr>");
        sb.AppendLine("<td></td>");
        sb.AppendLine("<td>" + GetNLS("Deposits_in") + "</td>");
        sb.AppendLine("<td>" + GetValue("Deposits_in") + "</td>");
        sb.AppendLine("<td>" + GetNLS("Deposits_out") + "</td>");
        sb.AppendLine("<td>" + GetValue("Deposits_out") + "</td>");
        sb.AppendLine("<td></td>");
        sb.AppendLine("</tr>");
        // Output-only rows like this one leave the input label and amount empty so that the output
        // values stay in columns four and five.
        sb.AppendLine("<tr>");
        sb.AppendLine("<td></td>");
        sb.AppendLine("<td></td>");
        sb.AppendLine("<td></td>");
        sb.AppendLine("<td>" + GetNLS("Deposits_casino_out") + "</td>");
        sb.AppendLine("<td>" + GetValue("Deposits_casino_out") + "</td>");
        sb.AppendLine("<td></td>");
        sb.AppendLine("</tr>");
        sb.AppendLine("<tr>");
        sb.AppendLine("<td></td>");
        sb.AppendLine("<td>" + GetNLS("Casino_checks_issued_in") + "</td>");
        sb.AppendLine("<td>" + GetValue("Casino_checks_issued_in") + "</td>");
        sb.AppendLine("<td>" + GetNLS("Casino_checks_recovered_out") + "</td>");
        sb.AppendLine("<td>" + GetValue("Casino_checks_recovered_out") + "</td>");
        sb.AppendLine("<td></td>");
        sb.AppendLine("</tr>");
        sb.AppendLine("<tr>");
        sb.AppendLine("<td></td>");
        sb.AppendLine("<td>" + GetNLS("Unpaid_checks_cashed_in") + "</td>");
        sb.AppendLine("<td>" + GetValue("Unpaid_checks_cashed_in") + "</td>");
        sb.AppendLine("<td>" + GetNLS("Customer_checks_sent_out") + "</td>");
        sb.AppendLine("<td>" + GetValue("Customer_checks_sent_out") + "</td>");
        sb.AppendLine("<td></td>");
        sb.AppendLine("</tr>");
        sb.AppendLine("<tr>");
        sb.AppendLine("<td></td>");
        sb.AppendLine("<td></td>");
        sb.AppendLine("<td></td>");
        sb.AppendLine("<td>" + GetNLS("Tournament_transfers_registrations_out") + "</td>");
        sb.AppendLine("<td>" + GetValue("Tournament_transfers_registrations_out") + "</td>");
        sb.AppendLine("<td></td>");
        sb.AppendLine("</tr>");
        sb.AppendLine("<tr>");
        sb.AppendLine("<td></td>");
        sb.AppendLine("<td></td>");
        sb.AppendLine("<td></td>");
        sb.AppendLine("<td>" + GetNLS("Treasury_replenishment_out") + "</td>");
        sb.AppendLine("<td>" + GetValue("Treasury_replenishment_out") + "</td>");
        sb.AppendLine("<td></td>");
        sb.AppendLine("</tr>");
        sb.AppendLine("<tr>");
        sb.AppendLine("<td></td>");
        sb.AppendLine("<td></td>");
        sb.AppendLine("<td></td>");
        sb.AppendLine("<td>" + GetNLS("Currency_sales_euro_out") + "</td>");
        sb.AppendLine("<td>" + GetValue("Currency_sales_euro_out") + "</td>");
        sb.AppendLine("<td></td>");
        sb.AppendLine("</tr>");
        sb.AppendLine("<tr>");
        sb.AppendLine("<td></td>");
        // The card commissions and card sales shown here are the combined figures that Populate
        // writes after its custom loop.
        sb.AppendLine("<td>" + GetNLS("Adyen_cards_commisions_in") + "</td>");
        sb.AppendLine("<td>" + GetValue("Adyen_cards_commisions_in") + "</td>");
        sb.AppendLine("<td>" + GetNLS("Adyen_cards_sales_out") + "</td>");
        sb.AppendLine("<td>" + GetValue("Adyen_cards_sales_out") + "</td>");
        sb.AppendLine("<td></td>");
        sb.AppendLine("</tr>");
        sb.AppendLine("<tr>");
        sb.AppendLine("<td></td>");
        sb.AppendLine("<td>" + GetNLS("Hospitality_income_in") + "</td>");
        sb.AppendLine("<td>" + GetValue("Hospitality_income_in") + "</td>");
        sb.AppendLine("<td>" + GetNLS("Counterfeits_out") + "</td>");
        sb.AppendLine("<td>" + GetValue("Counterfeits_out") + "</td>");
        sb.AppendLine("<td></td>");
        sb.AppendLine("</tr>");
        sb.AppendLine("<tr>");
        sb.AppendLine("<td></td>");
        sb.AppendLine("<td>" + GetNLS("Orphans_in") + "</td>");
        sb.AppendLine("<td>" + GetValue("Orphans_in") + "</td>");
        sb.AppendLine("<td>" + GetNLS("Orphans_returned_out") + "</td>");
        sb.AppendLine("<td>" + GetValue("Orphans_returned_out") + "</td>");
        sb.AppendLine("<td></td>");
        sb.AppendLine("</tr>");
        sb.AppendLine("<tr>");
        sb.AppendLine("<td></td>");
        sb.AppendLine("<td>" + GetNLS("Exchange_surplus_in") + "</td>");
        sb.AppendLine("<td width=232>" + GetValue("Exchange_surplus_in") + "</td>");
        sb.AppendLine("<td>" + GetNLS("Exchange_deficit_out") + "</td>");
        sb.AppendLine("<td>" + GetValue("Exchange_deficit_out") + "</td>");
        sb.AppendLine("<td></td>");
        sb.AppendLine("</tr>");
        sb.AppendLine("<tr>");
        sb.AppendLine("<td></td>");
        sb.AppendLine("<td>" + GetNLS("Gaming_positive_result_in") + "</td>");
        sb.AppendLine("<td>" + GetValue("Gaming_positive_result_in") + "</td>");
        sb.AppendLine("<td>" + GetNLS("Gaming_table_negative_result_out") + "</td>");
        sb.AppendLine("<td>" + GetValue("Gaming_table_negative_result_out") + "</td>");
        sb.AppendLine("<td></td>");
        sb.AppendLine("</tr>");
        sb.AppendLine("<tr>");
        sb.AppendLine("<td></td>");
        sb.AppendLine("<td>" + GetNLS("Tips_in") + "</td>");
        sb.AppendLine("<td>" + GetValue("Tips_in") + "</td>");
        sb.AppendLine("<td>" + GetNLS("Credit_cards_commisions_refund_out") + "</td>");
        sb.AppendLine("<td>" + GetValue("Credit_cards_commisions_refund_out") + "</td>");
        sb.AppendLine("<td></td>");
        sb.AppendLine("</tr>");
        sb.AppendLine("<tr>");
        sb.AppendLine("<td></td>");
        sb.AppendLine("<td></td>");
        sb.AppendLine("<td></td>");
        sb.AppendLine("<td>" + GetNLS("Cardnotprocessed_voidedpayment_out") + "</td>");
        sb.AppendLine("<td>" + GetValue("Cardnotprocessed_voidedpayment_out") + "</td>");
        sb.AppendLine("<td></td>");
        sb.AppendLine("</tr>");
        sb.AppendLine("<tr>");
        sb.AppendLine("<td></td>");
        sb.AppendLine("<td>" + GetNLS("Online_casino_in") + "</td>");
        sb.AppendLine("<td>" + GetValue("Online_casino_in") + "</td>");
        sb.AppendLine("<td>" + GetNLS("Online_casino_out") + "</td>");
        sb.AppendLine("<td>" + GetValue("Online_casino_out") + "</td>");
        sb.AppendLine("<td></td>");
        sb.AppendLine("</tr>");
        sb.AppendLine("<tr>");
        sb.AppendLine("<td></td>");
        sb.AppendLine("<td>" + GetNLS("Sport_bets_sales_in") + "</td>");
        sb.AppendLine("<td>" + GetValue("Sport_bets_sales_in") + "</td>");
        sb.AppendLine("<td>" + GetNLS("Sport_bets_out") + "</td>");
        sb.AppendLine("<td>" + GetValue("Sport_bets_out") + "</td>");
        sb.AppendLine("<td></td>");
        sb.AppendLine("</tr>");
        sb.AppendLine("<tr>");
        sb.AppendLine("<td></td>");
        sb.AppendLine("<td></td>");
        sb.AppendLine("<td></td>");
        sb.AppendLine("<td>" + GetNLS("Commercial_activities_egm_out") + "</td>");
        sb.AppendLine("<td>" + GetValue("Commercial_activities_egm_out") + "</td>");
        sb.AppendLine("<td></td>");
        sb.AppendLine("</tr>");
        sb.AppendLine("<tr>");
        sb.AppendLine("<td></td>");
        sb.AppendLine("<td></td>");
        sb.AppendLine("<td></td>");
        sb.AppendLine("<td>" + GetNLS("Commercial_activities_out") + "</td>");
        sb.AppendLine("<td>" + GetValue("Commercial_activities_out") + "</td>");
        sb.AppendLine("<td></td>");
        sb.AppendLine("</tr>");
        sb.AppendLine("<tr>");
        sb.AppendLine("<td></td>");
        sb.AppendLine("<td>" + GetNLS("Miscellaneous_in") + "</td>");
        sb.AppendLine("<td>" + GetValue("Miscellaneous_in") + "</td>");
        sb.AppendLine("<td>" + GetNLS("Miscellaneous_out") + "</td>");
        sb.AppendLine("<td>" + GetValue("Miscellaneous_out") + "</td>");
        sb.AppendLine("<td></td>");
        sb.AppendLine("</tr>");
        sb.AppendLine("<tr>");
        sb.AppendLine("<td></td>");
        // Data_custom_desc must have at least six rows, in the order concept 1 in and out, then
        // concept 2 in and out, then concept 3 in and out. A non-empty description replaces the
        // localized label and is written into the HTML unchanged.
        if (Data_custom_desc.Rows[0]["RF_CUSTOM_DESCRIPTION"] == DBNull.Value || String.IsNullOrEmpty(Data_custom_desc.Rows[0]["RF_CUSTOM_DESCRIPTION"].ToString()))
        {
          sb.AppendLine("<td>" + GetNLS("Custom_concept_1_in") + "</td>");
        }
        else
        {
          sb.AppendLine(String.Format("<td>{0}</td>", Data_custom_desc.Rows[0]["RF_CUSTOM_DESCRIPTION"]));
        }
        sb.AppendLine("<td>" + GetValue("Custom_concept_1_in") + "</td>");
        // Row 1 is the output label for concept 1. Rows 2 to 5 continue in the same in-then-out
        // order for concepts 2 and 3.
        if (Data_custom_desc.Rows[1]["RF_CUSTOM_DESCRIPTION"] == DBNull.Value || String.IsNullOrEmpty(Data_custom_desc.Rows[1]["RF_CUSTOM_DESCRIPTION"].ToString()))
        {
          sb.AppendLine("<td>" + GetNLS("Custom_concept_1_out") + "</td>");
        }
        else
        {
          sb.AppendLine(String.Format("<td>{0}</td>", Data_custom_desc.Rows[1]["RF_CUSTOM_DESCRIPTION"]));
        }
        sb.AppendLine("<td>" + GetValue("Custom_concept_1_out") + "</td>");
        sb.AppendLine("<td></td>");
        sb.AppendLine("</tr>");
        sb.AppendLine("<tr>");
        sb.AppendLine("<td></td>");
        if (Data_custom_desc.Rows[2]["RF_CUSTOM_DESCRIPTION"] == DBNull.Value || String.IsNullOrEmpty(Data_custom_desc.Rows[2]["RF_CUSTOM_DESCRIPTION"].ToString()))
        {
          sb.AppendLine("<td>" + GetNLS("Custom_concept_2_in") + "</td>");
        }
        else
        {
          sb.AppendLine(String.Format("<td>{0}</td>", Data_custom_desc.Rows[2]["RF_CUSTOM_DESCRIPTION"]));
        }
        sb.AppendLine("<td>" + GetValue("Custom_concept_2_in") + "</td>");
        if (Data_custom_desc.Rows[3]["RF_CUSTOM_DESCRIPTION"] == DBNull.Value || String.IsNullOrEmpty(Data_custom_desc.Rows[3]["RF_CUSTOM_DESCRIPTION"].ToString()))
        {
          sb.AppendLine("<td>" + GetNLS("Custom_concept_2_out") + "</td>");
        }
        else
        {
          sb.AppendLine(String.Format("<td>{0}</td>", Data_custom_desc.Rows[3]["RF_CUSTOM_DESCRIPTION"]));
        }
        sb.AppendLine("<td>" + GetValue("Custom_concept_2_out") + "</td>");
        sb.AppendLine("<td></td>");
        sb.AppendLine("</tr>");
        sb.AppendLine("<tr>");
        sb.AppendLine("<td></td>");
        if (Data_custom_desc.Rows[4]["RF_CUSTOM_DESCRIPTION"] == DBNull.Value || String.IsNullOrEmpty(Data_custom_desc.Rows[4]["RF_CUSTOM_DESCRIPTION"].ToString()))
        {
          sb.AppendLine("<td>" + GetNLS("Custom_concept_3_in") + "</td>");
        }
        else
        {
          sb.AppendLine(String.Format("<td>{0}</td>", Data_custom_desc.Rows[4]["RF_CUSTOM_DESCRIPTION"]));
        }
        sb.AppendLine("<td>" + GetValue("Custom_concept_3_in") + "</td>");
        if (Data_custom_desc.Rows[5]["RF_CUSTOM_DESCRIPTION"] == DBNull.Value || String.IsNullOrEmpty(Data_custom_desc.Rows[5]["RF_CUSTOM_DESCRIPTION"].ToString()))
        {
          sb.AppendLine("<td>" + GetNLS("Custom_concept_3_out") + "</td>");
        }
        else
        {
          sb.AppendLine(String.Format("<td>{0}</td>", Data_custom_desc.Rows[5]["RF_CUSTOM_DESCRIPTION"]));
        }
        sb.AppendLine("<td>" + GetValue("Custom_concept_3_out") + "</td>");
        sb.AppendLine("<td></td>");
        sb.AppendLine("</tr>");
        // The totals row reads the text that Totalize wrote. If Populate failed before Totalize
        // ran, these cells show the earlier values or stay empty.
        sb.AppendLine("<tr style=\"background-color:#F90;\" >");
        sb.AppendLine("<td></td>");
        sb.AppendLine("<td>" + GetNLS("Total_in") + "</td>");
        sb.AppendLine("<td>" + GetValue("Total_in") + "</td>");
        sb.AppendLine("<td>" + GetNLS("Total_out") + "</td>");
        sb.AppendLine("<td>" + GetValue("Total_out") + "</td>");
        sb.AppendLine("<td></td>");
        sb.AppendLine("</tr>");
        sb.AppendLine("<tr>");
        sb.AppendLine("<td></td>");
        sb.AppendLine("<td></td>");
        sb.AppendLine("<td></td>");
        // The result cell spans this row and the next one, so the next row has only four cells
        // instead of six.
        sb.AppendLine("<td rowspan=2>" + GetNLS("Result_out") + "</td>");
        sb.AppendLine("<td rowspan=2>" + this.GetValue("Result_out") + "</td>");
        sb.AppendLine("<td></td>");
        sb.AppendLine("</tr>");
        // Columns four and five are covered by the result cells above, so this row's four cells
        // fill columns one to three and column six.
        sb.AppendLine("<tr>");
        sb.AppendLine("<td></td>");
        sb.AppendLine("<td></td>");
        sb.AppendLine("<td></td>");
        sb.AppendLine("<td></td>");
        sb.AppendLine("</tr>");
        // Both figures on this row are displayed but kept out of the totals by the custom loop.
        // Customer_held_chips_out also has its own calculation in Populate.
        sb.AppendLine("<tr>");
        sb.AppendLine("<td></td>");
        sb.AppendLine("<td>" + GetNLS("Total_orphans_in") + "</td>");
        sb.AppendLine("<td>" + GetValue("Total_orphans_in") + "</td>");
        sb.AppendLine("<td>" + GetNLS("Customer_held_chips_out") + "</td>");
        sb.AppendLine("<td>" + GetValue("Customer_held_chips_out") + "</td>");
        sb.AppendLine("<td></td>");
        sb.AppendLine("</tr>");
        sb.AppendLine("<tr>");
        sb.AppendLine("<td></td>");
        sb.AppendLine("<td></td>");
        sb.AppendLine("<td></td>");
        // The custody amount comes straight from SAFE_KEEPING_AMOUNT and is not part of either
        // total.
        sb.AppendLine("<td>" + GetNLS("Custody_out") + "</td>");
        sb.AppendLine("<td>" + GetValue("Custody_out") + "</td>");
        sb.AppendLine("<td></td>");
        sb.AppendLine("</tr>");
        sb.AppendLine("<tr>");
        sb.AppendLine("<td></td>");
        sb.AppendLine("<td></td>");
        sb.AppendLine("<td></td>");
        sb.AppendLine("<td></td>");
        sb.AppendLine("<td></td>");
        sb.AppendLine("<td></td>");
        sb.AppendLine("</tr>");
        sb.AppendLine();
        // The zero-height row repeats the column widths at the bottom of the table.
        sb.AppendLine("<tr height=0>");
        sb.AppendLine("<td width=119></td>");
        sb.AppendLine("<td width=255></td>");
        sb.AppendLine("<td width=232></td>");
        sb.AppendLine("<td width=263></td>");
        sb.AppendLine("<td width=102></td>");
        sb.AppendLine("<td width=119></td>");
        sb.AppendLine("</tr>");
        sb.AppendLine();
        sb.AppendLine("</table>");
        sb.AppendLine();
        sb.AppendLine("</body>");
        sb.AppendLine();
        sb.AppendLine("</html>");
        // The returned string is a complete HTML document. Any localized text or custom
        // description is inserted as it stands.
        return sb.ToString();
      }
      /// <summary>
      /// Maps a field or caption name to its localized text. Example: "Tips_in" looks up
      /// STR_CLOSINGDAY_REPORT_TIPS_IN. An empty or null name returns an empty string without a
      /// lookup.
      /// </summary>
      public String GetNLS(String name)
      {
        if (String.IsNullOrEmpty(name))
        {
          return "";
        }

        try
        {
          String _value;

          String _resource_str_name;

          // Resource keys are "STR_CLOSINGDAY_REPORT_" plus the upper-cased field name, so
          // renaming a REPORT_DATA field also changes its resource key.
          _resource_str_name = "STR_CLOSINGDAY_REPORT_" + name.ToUpper();
          // Only the result label gets a suffix, chosen from the flag that Totalize sets. If
          // GetHTML is called before Populate, the flag is 0 and the zero suffix is used.
          if (_resource_str_name == "STR_CLOSINGDAY_REPORT_RESULT_OUT")
          {

            // The suffix is appended directly, with no separator. Example: with the flag at -1,
            // the label is the RESULT_OUT text immediately followed by the RESULT_NEGATIVE text.
            _value = Resource.String(_resource_str_name) + (m_total_result_value == 1 ? Resource.String("STR_CLOSINGDAY_REPORT_RESULT_POSITIVE") : m_total_result_value == -1 ? Resource.String("STR_CLOSINGDAY_REPORT_RESULT_NEGATIVE") : Resource.String("STR_CLOSINGDAY_REPORT_RESULT_ZERO"));
          }
          else
          {
            // Every other name is looked up as it is, with no suffix.
            _value = Resource.String(_resource_str_name);
          }
          return _value;
        }
        catch (Exception _ex)
        {
          // Any failure to look up a resource returns a marker string instead of an exception, so
          // one missing label does not stop the report from being built.
          return "RESOURCE_NOT_FOUND";
        }

      }
      /// <summary>
      /// Returns the formatted text stored in the Data_values field with this exact name. An empty
      /// or null name returns an empty string.
      /// </summary>
      public String GetValue(String fieldName)
      {
        if (String.IsNullOrEmpty(fieldName))
        {
          return "";
        }

        try
        {
          String _value;

          // Values are read by field name through reflection. A name with no matching field, or a
          // field that was never set, produces an empty cell.
          _value = (String)Data_values.GetType().GetField(fieldName).GetValue(Data_values);


          // A field that exists but was never assigned returns null here, not an empty string;
          // GetHTML's concatenation treats the two the same way.
          return _value;
        }
        catch (Exception _ex)
        {
          return "";
        }

      }
      #endregion

      /// <summary>
      /// The numeric values are the FIELD_IDs that the custom table returns, and each name must
      /// equal a REPORT_DATA field name.
      /// </summary>
      private enum CAGE_CLOSINGDAY_FIELDS : int
      {
        Initial_cash_stock_in = 1,
        Final_cash_stock_out = 2,
        Checks_awaiting_remittance_in = 3,
        Checks_awaiting_remittance_out = 4,
        Initial_chips_stock_in = 5,
        Final_chips_stock_out = 6,
        Reserve_fund_in = 7,
        Reserve_fund_out = 8,
        Bank_delivery_in = 9,
        Cash_deposited_in_bank_out = 10,
        Cashio_issued_titos_in = 11,
        Cashio_titos_out = 12,
        Titos_collection_in = 13,
        Titos_collection_out = 14,
        Titos_issued_desk_in = 15,
        Egm_jackpots_out = 16,
        Tito_payments_out = 17,
        Slot_machines_differences_in = 18,
        Slot_machines_differences_out = 19,
        Machine_cards_commission_in = 20,
        Machine_cards_out = 21,
        Refund_endowment_proofs_in = 22,
        Endowment_proofs_out = 23,
        Collection_reception_desks_in = 24,
        Cashier_cash_promotion_in = 25,
        Reception_cash_promotion_in = 26,
        Cashier_differences_in = 27,
        Cashier_differences_out = 28,
        Differences_in = 29,
        Differences_out = 30,
        Transfers_in = 31,
        Transfers_out = 32,
        Deposits_in = 33,
        Deposits_out = 34,
        Deposits_casino_out = 35,
        Casino_checks_issued_in = 36,
        Casino_checks_recovered_out = 37,
        Unpaid_checks_cashed_in = 38,
        Customer_checks_sent_out = 39,
        Tournament_transfers_registrations_out = 40,
        Treasury_replenishment_out = 41,
        Currency_sales_euro_out = 42,
        /// <summary>
        /// Ids 43 to 46 are the card fields that Populate handles specially. Their direction and
        /// sign in the totals come from Populate's checks, not from the name ending.
        /// </summary>
        Adyen_cards_commisions_in = 43,
        Adyen_cards_sales_out = 44,
        Adyen_cards_cancel_in = 45,
        Credit_cards_commisions_out = 46,
        Hospitality_income_in = 47,
        Counterfeits_out = 48,
        Orphans_in = 49,
        Orphans_returned_out = 50,
        Exchange_surplus_in = 51,
        Exchange_deficit_out = 52,
        Gaming_positive_result_in = 53,
        Gaming_table_negative_result_out = 54,
        Tips_in = 55,
        Online_casino_in = 56,
        Online_casino_out = 57,
        Sport_bets_sales_in = 58,
        Sport_bets_out = 59,
        Commercial_activities_egm_out = 60,
        Commercial_activities_out = 61,
        Miscellaneous_in = 62,
        Miscellaneous_out = 63,
        /// <summary>
        /// Ids 64 to 69 are the custom concept amounts. Their labels come from Data_custom_desc
        /// rows 0 to 5 in this same order.
        /// </summary>
        Custom_concept_1_in = 64,
        Custom_concept_1_out = 65,
        Custom_concept_2_in = 66,
        Custom_concept_2_out = 67,
        Custom_concept_3_in = 68,
        Custom_concept_3_out = 69,
        /// <summary>
        /// A custom row with id 70, 71 or 72 writes its text by reflection, but Totalize overwrites
        /// it afterwards. Its amount still goes into a total by the name-ending rule.
        /// </summary>
        Total_in = 70,
        Total_out = 71,
        Result_out = 72,
        /// <summary>
        /// Ids 73 and 74 are the two that the custom loop keeps out of the totals while still
        /// displaying them.
        /// </summary>
        Total_orphans_in = 73,
        Customer_held_chips_out = 74,
        Custody_out = 75,
        Collection_cash_in = 76,
        Credit_cards_commisions_refund_out = 77,
        Cardnotprocessed_voidedpayment_out = 78,
        Reception_desk_differences_in = 79,
        Reception_desk_differences_out = 80,
      }



      /// <summary>
      /// Writes the total and result text and sets the sign flag used by the result label.
      /// </summary>
      private void Totalize()
      {
        // _a holds the same difference that is formatted into Result_out and is used only to set
        // the sign flag.
        Currency _a = 0;

        // The totals are formatted only here, after every adjustment in Populate. Reading Total_in
        // earlier returns the previous text, or null.
        Data_values.Total_in = m_total_in.ToString(false);
        Data_values.Total_out = m_total_out.ToString(false);

        // The result is the input total minus the output total. Example: 12000 in and 11500 out
        // give 500.
        Data_values.Result_out = ((Currency)(m_total_in - m_total_out)).ToString(false);

        // Result
        _a = (Currency)(m_total_in - m_total_out);

        // The result flag is 1 when the input total is below the output total, -1 when it is
        // above, and 0 when they are equal. GetNLS uses this flag to choose the label suffix for
        // the result line.
        m_total_result_value = _a > 0 ? -1 : _a < 0 ? 1 : 0;
      }

    }


  }
}
