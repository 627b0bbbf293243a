/*
 * Loads the cash lines of one cage movement from SQL Server and merges them into the
 * TableCurrencies grid table, with one row per ISO code, type and denomination or chip, holding
 * counted, theoretical and difference columns. GetCashierCashing and GetRequestCashing each build
 * a query keyed on MovementID, run it through GetTableUsingSQL inside the caller's transaction and
 * pass the result to SetCashierCashingData. That method first removes some rows through
 * HideC2GoConcept and sets the shared TOTAL_COLUMN and CURRENCY_TYPE_COLUMN fields. It then
 * updates each matching row through UpdateTableCurrencies or appends a new one, and ends with
 * CheckForZero on every row. SetRowMoneyValue applies a single detail row in a similar way. Both
 * paths use OpenMode, OperationType, m_status and general parameters to pick which column pair
 * holds the counted side.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using Bralavia.Enums;
using Bralavia.Logger;
using Constants = Bralavia.Constants.Legacy;

namespace WELVOLIA.Common
{
  public partial class Cage_gui
  {
    public const int COUNTR_ID_OFFSET = 100000;

    #region COLUMNS

    private const int ISO_CODE_COLUMN = 0;
    /// <summary>
    /// Indexes the rows read from the cashier and detail queries, not TableCurrencies. Both queries
    /// put the denomination at position 1, so UpdateTableCurrencies can read it the same way
    /// whichever query produced the row.
    /// </summary>
    private const int DENOMINATION_COLUMN = 1;
    private const int QUANTITY_COLUMN = 3;

    /// <summary>
    /// These positions follow the column order of the SELECT in GetCashierCashing: add amount at 2,
    /// sub amount at 3, initial balance at 4 and movement type at 5. SetCashierCashingData reads
    /// position 5 of the first row and picks one of 2, 3 or 4 as TOTAL_COLUMN.
    /// </summary>
    private const int CM_ADD_AMOUNT = 2;
    private const int CM_SUB_AMOUNT = 3;
    private const int CM_INITIAL_BALANCE = 4;
    private const int CM_TYPE = 5;

    /// <summary>
    /// Terminal ID
    /// </summary>
    private const Int32 SQL_COLUMN_COLLECTION_TERMINAL_ID_EDIT_MODE = 0;

    /// <summary>
    /// Terminal Name
    /// </summary>
    private const Int32 SQL_COLUMN_COLLECTION_TERMINAL_NAME_EDIT_MODE = 1;

    /// <summary>
    /// Inserted DateTime
    /// </summary>
    private const Int32 SQL_COLUMN_COLLECTION_INSERTED_DATE_TIME_EDIT_MODE = 2;

    /// <summary>
    /// Extraction DateTime
    /// </summary>
    private const Int32 SQL_COLUMN_COLLECTION_EXTRACTION_DATE_TIME_EDIT_MODE = 3;

    /// <summary>
    /// Tickets Count
    /// </summary>
    private const Int32 SQL_COLUMN_COLLECTION_TICKETS_COUNT_EDIT_MODE = 4;

    /// <summary>
    /// Amount In Tickets
    /// </summary>
    private const Int32 SQL_COLUMN_COLLECTION_AMOUNT_IN_TICKETS_EDIT_MODE = 5;

    /// <summary>
    /// Bills Count
    /// </summary>
    private const Int32 SQL_COLUMN_COLLECTION_BILLS_COUNT_EDIT_MODE = 6;

    /// <summary>
    /// Amount
    /// </summary>
    private const Int32 SQL_COLUMN_COLLECTION_AMOUNT_IN_BILLS_EDIT_MODE = 7;

    /// <summary>
    /// Collection ID
    /// </summary>
    private const Int32 SQL_COLUMN_COLLECTION_COLLECTION_ID_EDIT_MODE = 8;

    /// <summary>
    /// Status
    /// </summary>
    private const Int32 SQL_COLUMN_COLLECTION_STATUS_EDIT_MODE = 9;

    /// <summary>
    /// Stacker ID
    /// </summary>
    private const Int32 SQL_COLUMN_COLLECTION_STACKER_ID_EDIT_MODE = 10;

    /// <summary>
    /// Expected Coin Collected
    /// </summary>
    private const Int32 SQL_COLUMN_COLLECTION_EXPECTED_COIN_COLLECTION_EDIT_MODE = 11;

    /// <summary>
    /// Coin Collected
    /// </summary>
    private const Int32 SQL_COLUMN_COLLECTION_COIN_COLLECTION_EDIT_MODE = 12;

    /// <summary>
    /// Terminal ID By PromoBox
    /// </summary>
    private const Int32 SQL_COLUMN_COLLECTION_TERMINAL_ID_ByPROMOBOX_EDIT_MODE = 13;

    /// <summary>
    /// Cashier Session
    /// </summary>
    private const Int32 SQL_COLUMN_COLLECTION_CASHIER_SESSION_EDIT_MODE = 14;

    /// <summary>
    /// ISO Code
    /// </summary>
    private const Int32 SQL_COLUMN_COLLECTION_TERMINAL_ISO_CODE_EDIT_MODE = 15;

    /// <summary>
    /// Continues the edit-mode collection sequence: each constant is a zero-based cell index, so
    /// moving a grid column means renumbering the constants after it.
    /// </summary>
    private const Int32 SQL_COLUMN_COLLECTION_TERMINAL_FLOOR_ID_EDIT_MODE = 16;

    /// <summary>
    /// Coin Collected
    /// </summary>
    private const Int32 SQL_COLUMN_COLLECTION_COLLECTED_COIN_COLLECTION_EDIT_MODE = 17;

    /// <summary>
    /// Working Day
    /// </summary>
    private const Int32 SQL_COLUMN_COLLECTION_WORKING_DAY_EDIT_MODE = 18;

    // Columns of the GridView 'Details'
    private const Int32 SQL_COLUMN_TICKET_OR_NOTE_EDIT_MODE = 0;
    /// <summary>
    /// Zero-based positions 0 to 13 of the 'Details' grid, which mix ticket cells and note cells in
    /// one row layout.
    /// </summary>
    private const Int32 SQL_COLUMN_TICKET_NUMBER_EDIT_MODE = 1;
    private const Int32 SQL_COLUMN_TICKET_THEORETICAL_VALUE_EDIT_MODE = 2;
    private const Int32 SQL_COLUMN_DENOMINATION_EDIT_MODE = 3;
    private const Int32 SQL_COLUMN_THEORETICAL_QUANTITY_EDIT_MODE = 4;
    private const Int32 SQL_COLUMN_TICKET_THEORETICAL_MONEY_COLLECTION_ID = 5;
    private const Int32 SQL_COLUMN_TICKET_VALIDATION_TYPE_EDIT_MODE = 6;
    private const Int32 SQL_COLUMN_TICKET_ID = 7;
    private const Int32 SQL_COLUMN_TICKET_REAL_MONEY_COLLECTION_ID = 8;
    private const Int32 SQL_COLUMN_TICKET_TYPE = 9;
    private const Int32 SQL_COLUMN_TICKET_STATUS = 10;
    private const Int32 SQL_COLUMN_TICKET_CAGE_MOVEMENT_ID = 11;
    private const Int32 SQL_COLUMN_TICKET_AMOUNT_ISSUE = 12;
    private const Int32 SQL_COLUMN_TICKET_CURRENCY_ISSUE = 13;

    /// <summary>
    /// User Name
    /// </summary>
    private const Int32 SQL_COLUMN_COLLECTION_USER_NAME = 0;

    /// <summary>
    /// Terminal Name
    /// </summary>
    private const Int32 SQL_COLUMN_COLLECTION_TERMINAL_NAME = 1;

    /// <summary>
    /// Total
    /// </summary>
    private const Int32 SQL_COLUMN_COLLECTION_THEORETICAL_TICKET_SUM = 2;

    /// <summary>
    /// Theoretical Bills Amount
    /// </summary>
    private const Int32 SQL_COLUMN_COLLECTION_THEORETICAL_BILLS_SUM = 3;

    /// <summary>
    /// Real Amount
    /// </summary>
    private const Int32 SQL_COLUMN_COLLECTION_REAL_BILLS_SUM = 4;

    /// <summary>
    /// Bills Count
    /// </summary>
    private const Int32 SQL_COLUMN_COLLECTION_REAL_BILLS_COUNT = 5;

    /// <summary>
    /// Tickets Amount
    /// </summary>
    private const Int32 SQL_COLUMN_COLLECTION_REAL_TICKET_SUM = 6;

    /// <summary>
    /// Ticket Count
    /// </summary>
    private const Int32 SQL_COLUMN_COLLECTION_REAL_TICKET_COUNT = 7;

    /// <summary>
    /// Collection ID
    /// </summary>
    private const Int32 SQL_COLUMN_COLLECTION_COLLECTION_ID = 8;

    /// <summary>
    /// Inserted DateTime
    /// </summary>
    private const Int32 SQL_COLUMN_COLLECTION_INSERTED_DATE_TIME = 9;

    /// <summary>
    /// Terminal Id
    /// </summary>
    private const Int32 SQL_COLUMN_COLLECTION_TERMINAL_ID = 10;

    /// <summary>
    /// User Id
    /// </summary>
    private const Int32 SQL_COLUMN_COLLECTION_USER_ID = 11;

    /// <summary>
    /// Notes
    /// </summary>
    private const Int32 SQL_COLUMN_COLLECTION_NOTES = 12;

    /// <summary>
    /// Stacker Id
    /// </summary>
    private const Int32 SQL_COLUMN_COLLECTION_STACKER_ID = 13;

    /// <summary>
    /// User Insertion Id
    /// </summary>
    private const Int32 SQL_COLUMN_COLLECTION_USER_INSERTION_ID = 14;

    /// <summary>
    /// Collection Date Time
    /// </summary>
    private const Int32 SQL_COLUMN_COLLECTION_COLLECTED_DATE_TIME = 15;
    /// <summary>
    /// Sits between the collected date at 15 and the status at 17, so the sequence stays
    /// contiguous.
    /// </summary>
    private const Int32 SQL_COLUMN_COLLECTION_EXTRACTION_DATE_TIME = 16;

    /// <summary>
    /// Status
    /// </summary>
    private const Int32 SQL_COLUMN_COLLECTION_STATUS = 17;

    /// <summary>
    /// Cashier Session
    /// </summary>
    private const Int32 SQL_COLUMN_COLLECTION_CASHIER_SESSION = 18;
    // ReSharper disable once InconsistentNaming
    private const Int32 SQL_COLUMN_COLLECTION_EXPECTED_COINS_COLLECTION = 19;
    // ReSharper disable once InconsistentNaming
    private const Int32 SQL_COLUMN_COLLECTION_COINS_COLLECTION = 20;

    /// <summary>
    /// SQL Column For Events
    /// </summary>
    private const Int32 SQL_COLUMN_COLLECTION_EVENTS = 21;

    /// <summary>
    /// Positions 22 to 25 follow the events column at 21 in the same collection row layout.
    /// </summary>
    private const Int32 SQL_COLUMN_COLLECTION_TERMINAL_ISO_CODE = 22;
    private const Int32 SQL_COLUMN_COLLECTION_TERMINAL_FLOOR_ID = 23;
    private const Int32 SQL_COLUMN_COLLECTION_WORKING_DAY = 24;
    private const Int32 SQL_COLUMN_COLLECTION_PARTIAL_TYPE = 25;

    // Columns of the GridView 'Collection detail by bill'
    private const Int32 SQL_COLUMN_COLLECTION_DETAILS_TYPE = 0;
    /// <summary>
    /// Zero-based positions 0 to 17 of the 'Collection detail by bill' grid; positions 7 and 8 are
    /// the formatted and the raw validation number of the same ticket.
    /// </summary>
    private const Int32 SQL_COLUMN_COLLECTION_DETAILS_MONEY_COLLECTION_ID = 1;
    private const Int32 SQL_COLUMN_COLLECTION_DETAILS_TICKET_AMOUNT = 2;
    private const Int32 SQL_COLUMN_COLLECTION_DETAILS_BILL_DENOM = 3;
    private const Int32 SQL_COLUMN_COLLECTION_DETAILS_BILLS_REAL_COUNT = 4;
    private const Int32 SQL_COLUMN_COLLECTION_DETAILS_BILLS_THEO_COUNT = 5;
    private const Int32 SQL_COLUMN_COLLECTION_DETAILS_BILLS_REAL_VS_THEO_COUNT = 6;
    private const Int32 SQL_COLUMN_COLLECTION_DETAILS_TICKET_VALIDATION_NUMBER_FORMATED = 7;    // Ticket número
    private const Int32 SQL_COLUMN_COLLECTION_DETAILS_TICKET_VALIDATION_NUMBER = 8;    // Ticket número
    private const Int32 SQL_COLUMN_COLLECTION_DETAILS_COLLECTED_TICKET_COLLECTION = 9;
    private const Int32 SQL_COLUMN_COLLECTION_DETAILS_TICKET_VALIDATION_TYPE = 10;
    private const Int32 SQL_COLUMN_COLLECTION_DETAILS_TICKET_CM_ID = 11;
    private const Int32 SQL_COLUMN_COLLECTION_DETAILS_CURRENCY_TYPE = 12;
    private const Int32 SQL_COLUMN_COLLECTION_DETAILS_TICKET_AMOUNT_ISSUE = 13;
    private const Int32 SQL_COLUMN_COLLECTION_DETAILS_TICKET_CURRENCY_ISSUE = 14;
    private const Int32 SQL_COLUMN_COLLECTION_DETAILS_TICKET_ID = 15;
    private const Int32 SQL_COLUMN_COLLECTION_DETAILS_TICKET_TERMINAL = 16;
    private const Int32 SQL_COLUMN_COLLECTION_DETAILS_TICKET_STATUS = 17;
    #endregion

    #region MEMBERS


    /// <summary>
    /// Key of both queries: GetCashierCashing compares it with CGM_MOVEMENT_ID of the relation
    /// table, and GetRequestCashing compares it with CGM_RELATED_MOVEMENT_ID. It is set before
    /// either is called.
    /// </summary>
    private Int64 MovementID;
    private Int64 m_terminal_cage_id;
    private Int64 TerminalCashierID;
    private String m_user_cage_id;
    private Int64 CashierSessionId;
    private String UserCashierID;
    private String m_user_custom_id;
    private Constants.CageMeters.CageSourceTargetType TargetType;
    private Int32 m_gaming_table_id;
    private Decimal m_gaming_table_visits;
    private Int32 m_money_collection_id;
    /// <summary>
    /// FromCustomer changes which TableCurrencies pair is counted (13/14 instead of 10/11), the
    /// sign of the difference, and which query columns give total and type.
    /// </summary>
    private Constants.Cages.CageOperationType OperationType;
    private DateTime m_movement_datetime;
    /// <summary>
    /// UpdateTableCurrencies reads it in the cancel modes to decide whether the expected columns
    /// are copied over the counted ones. SetRowMoneyValue checks it for Pending.
    /// </summary>
    private Constants.Cages.CageStatus m_status;
    /// <summary>
    /// Only read in the -200 branch of UpdateTableCurrencies, where it can force the difference to
    /// zero.
    /// </summary>
    private Boolean m_new_collection_mode;
    private Int64 m_cage_session_id;
    private Int32 m_cage_session_status;
    private String m_user_cage_id_last_modification;
    private DateTime m_movement_datetime_last_modification;
    /// <summary>
    /// Grid table, addressed by name (ISO_CODE, DENOMINATION, TYPE, CHIP_ID) and by index 9 to 16.
    /// SetCashierCashingData may swap in a new sorted table, so any earlier reference to it points
    /// to the old one.
    /// </summary>
    private DataTable TableCurrencies;
    private DataTable m_table_currencies_copy;
    private Constants.CageMeters.CageSystemSourceTarget m_source_target_id;
    /// <summary>
    /// Selects how UpdateTableCurrencies fills its cells. Also the only input of
    /// IsPromoboxOrAcceptor.
    /// </summary>
    private OPEN_MODE OpenMode;
    private Int32 m_movement_type;
    private Boolean IsCountR;
    private Int32 m_countR_id;
    private Boolean m_is_fill_out_movement;
    private String m_national_currency;
    private Int32 m_white_spaces;
    private DataTable m_table_theoric_values;
    /// <summary>
    /// Set on each SetCashierCashingData call and read by UpdateTableCurrencies on the source row.
    /// It must be set before any update runs. For the check movement types it keeps whatever value
    /// it held before.
    /// </summary>
    private Int32 TOTAL_COLUMN;
    /// <summary>
    /// Index of the currency type in the source row: 4 for the detail query and 6 for the cashier
    /// query.
    /// </summary>
    private Int32 CURRENCY_TYPE_COLUMN;
    private String TerminalIsoCode;
    private Int64 m_session_id;

    private Boolean m_is_cancel_mode;
    private ClosingStocks ClosingStocks;
    private Boolean m_IsStockError;

    private Int32 m_cage_vault_id;
    private Int64 m_user_id;

    private string m_username;

    private TYPE_NEW_COLLECTION m_type_new_collection;

    #endregion

    #region PUBLIC METHODS

    /// <summary>
    /// Thin wrapper over Format.LocalNumberToDBNumber. Its result is pasted into DataTable.Select
    /// filter text in SetCashierCashingData and SetRowMoneyValue.
    /// </summary>
    public String GUI_LocalNumberToDBNumber(String LocalNumber)
    {
      return Format.LocalNumberToDBNumber(LocalNumber);
    }

    /// <summary>
    /// Is promobox or acceptor.
    /// </summary>
    /// <returns>Promobox or acceptor.</returns>
    public Boolean IsPromoboxOrAcceptor()
    {
      // True only for the two promobox or acceptor modes, recollect and cancel. Every other mode
      // gives false.
      if (this.OpenMode == OPEN_MODE.RECOLECT_FROM_PROMOBOX_OR_ACCEPTOR || this.OpenMode == OPEN_MODE.CANCEL_MOVEMENT_FROM_PROMOBOX_OR_ACCEPTOR)
      {
        return true;
      }

      return false;
    } // IsPromoboxOrAcceptor


    // PURPOSE: Get the value of a data table cell
    //
    //  PARAMS:
    //     - INPUT:
    //           - Value
    //
    //     - OUTPUT:
    //
    // RETURNS:
    //     Object
    public Object GetRowValue(Object Value, Boolean ReturnNothing = false)
    {
      // Starts at 0 so that Convert.ToDecimal callers get zero for empty cells. With ReturnNothing
      // the fallback is null instead. For example, DBNull.Value or "" gives 0, while 5m comes back
      // as 5m.
      Object row = 0;

      if (ReturnNothing)
      {
        row = null;
      }

      // A cell counts as empty when it is DBNull or its text form is an empty string. Any other
      // value is returned unchanged.
      if (Value != DBNull.Value && !String.IsNullOrEmpty(Value.ToString()))
      {
        row = Value;
      }

      return row;
    } // GetRowValue


    /// <summary>
    /// Always returns true unless an exception is logged. Callers treat false as a failure.
    /// </summary>
    private Boolean HideC2GoConcept(DataTable TableCashier)
    {
      String _denomination_col_description;

      try
      {
        // The detail query aliases its denomination as CMD_DENOMINATION, while the cashier query
        // keeps CM_CURRENCY_DENOMINATION. The table name set by each caller picks the right one.
        if (TableCashier != null && TableCashier.TableName == "CAGE_MOVEMENT_DETAILS")
        {
          _denomination_col_description = "CMD_DENOMINATION";
        }
        else
        {
          _denomination_col_description = "CM_CURRENCY_DENOMINATION";
        }

        // Rows are removed only when the open/close loop is disabled and the source has no row
        // with denomination -6, or the source is null or empty.
        if (!Misc.IsOpenCloseLoopEnabled())
        {
          if (TableCashier == null || TableCashier.Rows.Count <= 0 ||
              TableCashier.Select(string.Format("{0} = {1}", _denomination_col_description, -6)).Length == 0)
          {
            // Select returns an array snapshot, so removing rows from the table inside this loop
            // doesn't disturb the iteration.
            foreach (DataRow _row in this.TableCurrencies.Select(string.Format("DENOMINATION = {0}", -6)))
            {
              this.TableCurrencies.Rows.Remove(_row);
            }
          }
        }

        return true;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
        return false;
      }
    } // HideC2GoConcept

    /// <summary>
    /// Works in place on the row passed in. The ref only lets the caller hand over its loop
    /// variable.
    /// </summary>
    public void CheckForZero(ref DataRow RowCurrency)
    {
      Decimal _theo_quantity;
      Decimal _theoric_quantity;
      Decimal _expected_counter;
      Decimal _coins_expected;

      // Columns 10, 11, 13 and 14 are converted to Decimal, so the values are read whatever
      // numeric type the cells hold, and empty cells read as zero.
      _theoric_quantity = Convert.ToDecimal(GetRowValue(RowCurrency[10], false));
      _theo_quantity = Convert.ToDecimal(GetRowValue(RowCurrency[11], false));
      _expected_counter = Convert.ToDecimal(GetRowValue(RowCurrency[13], false));
      _coins_expected = Convert.ToDecimal(GetRowValue(RowCurrency[14], false));

      // The four cells are summed, not tested one by one. Values such as 5 and -5 cancel out, and
      // all four cells are then cleared.
      if (_theoric_quantity + _theo_quantity + _expected_counter + _coins_expected == 0)
      {
        RowCurrency[10] = DBNull.Value;
        RowCurrency[11] = DBNull.Value;
        RowCurrency[13] = DBNull.Value;
        RowCurrency[14] = DBNull.Value;
      }
    } // CheckForZero

    /// <summary>
    /// Merges one source row into an existing TableCurrencies row. It writes the counted pair, the
    /// theoretical cells and the two difference strings in columns 15 and 16. It relies on
    /// TOTAL_COLUMN having been set by SetCashierCashingData.
    /// </summary>
    private void UpdateTableCurrencies(ref DataRow RowCurrency, ref DataRow RowCashier)
    {
      const Decimal WARNING_OUT_BOUND = 1m;
      Decimal _amount_bill;
      Decimal _total;
      Decimal _quantity;
      Decimal _quantity_expected_coins;
      Decimal _diff;
      Boolean _hide_cm_coloumns;

      Decimal _total_theo;
      Decimal _diff_count_theo;
      Boolean _suggest_denner;

      _amount_bill = 0;
      _total = 0;
      _quantity = 0;
      _quantity_expected_coins = 0;
      _diff = 0;
      _diff_count_theo = 0;
      _total_theo = 0;

      // Read from general parameters on every call, with false as the default.
      _suggest_denner = GeneralParam.GetBoolean("Cage", "Collection.SuggestDenominationAmounts", false);

      // In the recollect modes the copy follows the parameter. In the cancel modes expected values
      // are copied unless the status is Canceled or one of the two imbalance states. In any other
      // mode nothing is copied.
      switch (OpenMode)
      {
        case OPEN_MODE.RECOLECT_MOVEMENT:
        case OPEN_MODE.RECOLECT_FROM_PROMOBOX_OR_ACCEPTOR:
          _hide_cm_coloumns = _suggest_denner;
          break;
        case OPEN_MODE.CANCEL_MOVEMENT:
        case OPEN_MODE.CANCEL_MOVEMENT_FROM_GAMINGTABLES:
          switch ((Constants.Cages.CageStatus)m_status)
          {
            case Constants.Cages.CageStatus.Canceled:
            case Constants.Cages.CageStatus.OkAmountImbalance:
            case Constants.Cages.CageStatus.OkDenominationImbalance:
              _hide_cm_coloumns = false;
              break;
            default:
              _hide_cm_coloumns = true;
              break;
          }
          break;
        default:
          _hide_cm_coloumns = false;
          break;
      }

      // FromCustomer keeps the counted values in 13/14. Other operations keep them in 10/11 and
      // read column 14 as the expected coins, which the non-positive branches add to the total.
      if (OperationType == Bralavia.Constants.Legacy.Cages.CageOperationType.FromCustomer)
      {
        _amount_bill = Convert.ToDecimal(GetRowValue(RowCurrency[13], false));
        _quantity = Convert.ToDecimal(GetRowValue(RowCurrency[14], false));
        _total = Convert.ToDecimal(RowCashier[TOTAL_COLUMN]);
      }
      else
      {
        _amount_bill = Convert.ToDecimal(GetRowValue(RowCurrency[10], false));
        _quantity = Convert.ToDecimal(GetRowValue(RowCurrency[11], false));
        _total = Convert.ToDecimal(RowCashier[TOTAL_COLUMN]);
        _quantity_expected_coins = Convert.ToDecimal(GetRowValue(RowCurrency[14], false));
      }
      // For a positive denomination the theoretical piece count is total over denomination. For
      // example, total 500 at denomination 100 gives 5. With 3 counted, a non-customer difference
      // is 3 - 5 = -2, and a customer difference is 5 - 3 = +2.
      if (Convert.ToInt32(RowCashier[DENOMINATION_COLUMN]) > 0)
      {
        _total_theo = _total / Convert.ToDecimal(RowCashier[DENOMINATION_COLUMN]);

        if (OperationType == Bralavia.Constants.Legacy.Cages.CageOperationType.FromCustomer)
        {
          _diff = _total_theo - _amount_bill;
        }
        else
        {
          _diff = _amount_bill - _total_theo;
        }

        // The difference has already been computed, so when expected values replace the counted
        // ones, column 15 still shows -2 from the example while the count difference becomes 0.
        if (_hide_cm_coloumns)
        {
          _amount_bill = _total_theo;
          _quantity = _total;
        }
        _diff_count_theo = _quantity - _total;
      }
      else
      {
        switch (Convert.ToInt32(RowCashier[DENOMINATION_COLUMN]))
        {
          // Amount-only line: expected coins are added to the total. With total 300 and coins 20
          // the target is 320, and a count of 310 gives -10. The total and the count difference
          // are zeroed.
          case -200:
            _total_theo = _total + _quantity_expected_coins;
            _diff = _amount_bill - _total_theo;
            _total = _diff_count_theo = 0;

            // With the TITO tickets-collection parameter at 0 in new collection mode, the counted
            // amount is set to the target and the difference to zero.
            if (GeneralParam.GetInt32("TITO", "Cashier.TicketsCollection") == 0 && m_new_collection_mode)
            {
              _diff = 0;
              _amount_bill = _total_theo;
            }
            break;
          // Compares amounts directly: the theoretical value is the total itself and the
          // difference is counted minus total, whatever the operation.
          case 0:
            _total_theo = _total;
            _diff = _amount_bill - _total_theo;
            if (_hide_cm_coloumns)
            {
              _amount_bill = _total_theo;
              _quantity = _total;
            }
            _diff_count_theo = _quantity - _total;
            break;
          // Any other non-positive denomination is compared against the constant 1. A count of 1
          // gives 0 and a count of 0 gives -1. The count difference is set to the same value.
          default:
            _total_theo = _total + _quantity_expected_coins;
            if (_hide_cm_coloumns)
            {
              _amount_bill = WARNING_OUT_BOUND;
              _quantity = _total_theo;
            }
            _total_theo = WARNING_OUT_BOUND;
            _diff = _amount_bill - WARNING_OUT_BOUND;
            _diff_count_theo = _diff;
            break;
        }
      }

      // FromCustomer stores the theoretical side in 10/11. Otherwise the counted pair goes to
      // 10/11 and the theoretical to 13, and the total is added to column 14. Column 14 therefore
      // accumulates over repeated source rows: 20 plus 300 gives 320.
      if (OperationType == Bralavia.Constants.Legacy.Cages.CageOperationType.FromCustomer)
      {
        RowCurrency[10] = _total_theo;
        RowCurrency[11] = _total;
      }
      else
      {
        RowCurrency[10] = _amount_bill;
        RowCurrency[11] = _quantity;
        RowCurrency[13] = _total_theo;
        RowCurrency[14] = (Convert.ToDecimal(GetRowValue(RowCurrency[14], false)) + _total);
      }

      // Positive differences get an explicit plus sign, so 2 becomes "+2". Zero and negative
      // values use plain ToString, as in "-2".
      RowCurrency[15] = _diff > 0 ? "+" + _diff.ToString() : _diff.ToString();
      RowCurrency[16] = _diff_count_theo > 0 ? "+" + _diff_count_theo : _diff_count_theo.ToString();
    } // UpdateTableCurrencies

    // SetCashierCashingData: Set the cashier cashing data
    //
    //  PARAMS:
    //      - INPUT:
    //          - DataTable TableCashier
    //      - OUTPUT
    //
    // RETURNS
    //     - Boolean
    //  
    private Boolean SetCashierCashingData(DataTable TableCashier)
    {
      // Matches every source row against TableCurrencies, updating or appending, and then blanks
      // all-zero rows. It returns true for a null or empty input and false if HideC2GoConcept
      // fails or any exception is thrown.
      DataRow[] FoundRows;
      String IsoCode;
      Boolean ResultBool;
      Object[] RowCurrencies;
      Boolean bDenomNotFound;

      // One value slot per DT_COLUMN_CURRENCY member, reused for every appended row. Rows.Add
      // copies the values into a new row each time.
      RowCurrencies = new Object[Enum.GetValues(typeof(DT_COLUMN_CURRENCY)).Length];
      ResultBool = false;
      IsoCode = "";
      bDenomNotFound = false;

      try
      {
        // Runs before matching, so rows removed here can't receive updates.
        if (!HideC2GoConcept(TableCashier))
        {
          Log.Error("Cage_gui SetCashierCashingData Error calling function HideC2GoConcept()");
          return false;
        }

        if (TableCashier != null && TableCashier.Rows.Count > 0)
        {
          // In the detail query the total is at 3 and the type at 4. For the cashier query the
          // type is at 6, and the total column depends on the movement type of the first row only,
          // which is then applied to all rows.
          if (OperationType == Bralavia.Constants.Legacy.Cages.CageOperationType.FromCustomer)
          {
            TOTAL_COLUMN = 3;
            CURRENCY_TYPE_COLUMN = 4;
          }
          else
          {
            switch ((CASHIER_MOVEMENT)TableCashier.Rows[0][5])
            {
              case CASHIER_MOVEMENT.OPEN_CASH_DAY:
                TOTAL_COLUMN = 2;

                break;

              case CASHIER_MOVEMENT.FILLER_IN_CLOSING_STOCK:
              case CASHIER_MOVEMENT.CLOSE_STOCK:
              case CASHIER_MOVEMENT.CASH_ADVANCE:
              case CASHIER_MOVEMENT.CHIPS_PURCHASE:
              case CASHIER_MOVEMENT.CHIPS_SALE:
                TOTAL_COLUMN = 3;

                break;

              case CASHIER_MOVEMENT.CLOSE_CASH:
                TOTAL_COLUMN = 4;

                break;

              case CASHIER_MOVEMENT.CASH_ADVANCE_CHECK_PAYMENT:
              case CASHIER_MOVEMENT.DEV_CHECK:
              case CASHIER_MOVEMENT.DEV_CHECK_AGAINST_CASH_SPLIT:
                break;
            }
            CURRENCY_TYPE_COLUMN = 6;
          }
          // Clone copies only the schema. Processed rows are imported into it one by one.
          DataTable new_TableCashier = TableCashier.Clone();

          // Loop through collection's currencies
          foreach (DataRow _cashier_row in TableCashier.Rows)
          {
            DataRow _row = _cashier_row;
            // Falls back to Bill when the type cell is null or isn't a CageCurrencyType.
            CageCurrencyType _type = _row.ItemArray[this.CURRENCY_TYPE_COLUMN] as CageCurrencyType? ?? CageCurrencyType.Bill;
            // Lines with zero denomination are skipped unless they are colour chips. Skipped lines
            // are neither merged nor imported.
            if ((Decimal)_row[1] == 0 && (Int32)_type != (Int32)CageCurrencyType.ChipsColor)
            {
              continue;
            }
            if (IsoCode != (String)_row[0])
            {
              IsoCode = (String)_row[0];
            }
            // Chip lines match on ISO code, type and chip id. Other lines match on ISO code,
            // denomination and type. Only the first match is updated.
            if ((Int32)_type == (Int32)CageCurrencyType.ChipsRedimible || (Int32)_type == (Int32)CageCurrencyType.ChipsNoRedimible || (Int32)_type == (Int32)CageCurrencyType.ChipsColor)
            {
              FoundRows = TableCurrencies.Select(string.Format("ISO_CODE = '{0}' AND TYPE = {1} AND CHIP_ID = {2}", _row[0], _row[CURRENCY_TYPE_COLUMN], _row["CHIP_ID"]));
            }
            else
            {
              FoundRows = TableCurrencies.Select(string.Format("ISO_CODE = '{0}' AND DENOMINATION = {1} AND TYPE = {2}", _row[0], this.GUI_LocalNumberToDBNumber(Convert.ToString(_row[1])), _row[CURRENCY_TYPE_COLUMN]));
            }

            if (FoundRows.Length != 0)
            {
              // Do update
              UpdateTableCurrencies(ref FoundRows[0], ref _row);
            }
            else
            {
              // Do add
              Int32 _quantity = 0;
              Decimal _denomination = 0;

              if (_row.ItemArray.Length >= 10)
              {
                _quantity = (Int32) _row[10];
              }
              // Non-positive denominations are stored as 0 in the appended row.
              if ((Decimal)_row[1] > 0)
              {
                _denomination = (Decimal) _row[1];
              }

              RowCurrencies[0] = _row[0];
              RowCurrencies[1] = _denomination;
              RowCurrencies[2] = _row[2];
              RowCurrencies[9] = _denomination;
              RowCurrencies[10] = 0;
              RowCurrencies[11] = 0;
              RowCurrencies[12] = 0;

              if (_denomination > 0)
              {
                // Column 13 gets the quantity divided by the denomination, so 500 at 100 gives 5.
                // For a zero denomination it gets 0.
                RowCurrencies[13] = (Decimal)_quantity / _denomination;
              }
              else
              {
                RowCurrencies[13] = 0;
              }
              RowCurrencies[14] = _quantity;
              RowCurrencies[15] = RowCurrencies[6];
              RowCurrencies[16] = RowCurrencies[7];
              TableCurrencies.Rows.Add(RowCurrencies);
              // Any append marks the table for re-sorting below.
              bDenomNotFound = true;
            }
            new_TableCashier.ImportRow(_row);
          }
          TableCashier = new_TableCashier;
          if (bDenomNotFound)
          {
            DataView aux_table = TableCurrencies.DefaultView;

            // ISO code, then type ascending, then denomination descending. ToTable builds a new
            // table, which replaces TableCurrencies before AddExpectedColumnInCurrencies runs on
            // it.
            aux_table.Sort = "ISO_CODE, TYPE ASC, DENOMINATION DESC";
            TableCurrencies = aux_table.ToTable();
            AddExpectedColumnInCurrencies();
          }

          DataTable new_TableCashier_aux = TableCashier.Clone();
          foreach (DataRow _currency_row in TableCurrencies.Rows)
          {
            DataRow _row = _currency_row;
            // Each TableCurrencies row is modified in place. The import only feeds a local copy.
            CheckForZero(ref _row);
            new_TableCashier_aux.ImportRow(_row);

          }
          TableCashier = new_TableCashier_aux;
          ResultBool = true;
        }
        else
        {
          ResultBool = true;
        }
      }
      catch (Exception Ex)
      {
        Log.Exception(Ex);

        return false;
      }

      return ResultBool;
    } // SetCashierCashingData

    // GetCashierCashing: Read from database the current cashier cashing
    //
    //  PARAMS:
    //      - INPUT:
    //          - SqlTransaction Trx
    //      - OUTPUT
    //
    // RETURNS
    //     - Boolean
    //  
    private Boolean GetCashierCashing(SqlTransaction Trx)
    {
      // Reads the cashier movement amounts tied to MovementID, excluding four check and tax
      // movement types, and passes them to SetCashierCashingData. It returns false on any logged
      // exception or merge failure.
      StringBuilder _str_bld = new StringBuilder();
      DataTable _table_cage_content;
      Boolean _ok;

      _ok = true;

      // A null or 'X01' ISO code is replaced by the regional currency parameter. Single quotes in
      // it are doubled so it stays one SQL literal.
      _str_bld.AppendLine("    SELECT     CASE WHEN CM_CURRENCY_ISO_CODE IS NULL OR CM_CURRENCY_ISO_CODE = 'X01' THEN '" + (GeneralParam.GetString("RegionalOptions", "CurrencyISOCode", "MXN") ?? String.Empty).Replace("'", "''") + "'");
      _str_bld.AppendLine("                    ELSE CM_CURRENCY_ISO_CODE END AS CM_CURRENCY_ISO_CODE ");
      _str_bld.AppendLine("             , CM_CURRENCY_DENOMINATION ");
      _str_bld.AppendLine("             , CM_ADD_AMOUNT ");
      _str_bld.AppendLine("             , CM_SUB_AMOUNT ");
      _str_bld.AppendLine("             , CM_INITIAL_BALANCE ");
      _str_bld.AppendLine("             , CM_TYPE ");
      // TYPE is the ChipsRedimible value for 'X01', the stored cage currency type (or 0) for
      // positive denominations or chip lines, and 99 otherwise.
      _str_bld.AppendLine("             , CASE WHEN CM_CURRENCY_ISO_CODE = 'X01' THEN '" + Convert.ToString((Int32)CageCurrencyType.ChipsRedimible) + "'");
      _str_bld.AppendLine("                    WHEN (CM_CURRENCY_DENOMINATION > 0 OR CM_CHIP_ID IS NOT NULL) THEN ISNULL(CM_CAGE_CURRENCY_TYPE,0) ");
      _str_bld.AppendLine("                    ELSE 99 END AS TYPE ");
      _str_bld.AppendLine("             , CM_CHIP_ID AS CHIP_ID");
      _str_bld.AppendLine("       FROM    CASHIER_MOVEMENTS ");
      _str_bld.AppendLine(" INNER JOIN    CAGE_CASHIER_MOVEMENT_RELATION ");
      _str_bld.AppendLine("         ON    CASHIER_MOVEMENTS.CM_MOVEMENT_ID = CAGE_CASHIER_MOVEMENT_RELATION.CM_MOVEMENT_ID ");
      // MovementID is an Int64, so only its digits are appended to the query text.
      _str_bld.AppendLine("      WHERE    CAGE_CASHIER_MOVEMENT_RELATION.CGM_MOVEMENT_ID = " + MovementID);

      // Remove this movements because the next query is for CAGE_MOVEMENT_DETAILS.
      _str_bld.AppendLine("        AND    CM_TYPE <> " + (Int32)CASHIER_MOVEMENT.CASH_ADVANCE_TAX_RETURNING);
      _str_bld.AppendLine("        AND    CM_TYPE <> " + (Int32)CASHIER_MOVEMENT.CASH_ADVANCE_CHECK_PAYMENT);
      _str_bld.AppendLine("        AND    CM_TYPE <> " + (Int32)CASHIER_MOVEMENT.DEV_CHECK);
      _str_bld.AppendLine("        AND    CM_TYPE <> " + (Int32)CASHIER_MOVEMENT.DEV_CHECK_AGAINST_CASH_SPLIT);

      _str_bld.AppendLine("   ORDER BY    CM_CURRENCY_ISO_CODE ");
      _str_bld.AppendLine("             , CM_CURRENCY_DENOMINATION ");

      try
      {
        _table_cage_content = GetTableUsingSQL(_str_bld.ToString(), Trx);
        // The name must differ from "CAGE_MOVEMENT_DETAILS" so that HideC2GoConcept filters on
        // CM_CURRENCY_DENOMINATION.
        _table_cage_content.TableName = "CASHIER_MOVEMENTS";

        if (!SetCashierCashingData(_table_cage_content))
        {
          _ok = false;
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);

        return false;
      }

      return _ok;
    } // GetCashierCashing

    /// <summary>
    /// Only DBNull counts as null here. A C# null returns true.
    /// </summary>
    private Boolean IsCellNotNull(Object Value)
    {
      Boolean bResult = true;
      if (Value == DBNull.Value)
      {
        bResult = false;
      }
      return bResult;
    }

    /// <summary>
    /// Writes one detail row into TableCurrencies. The row must have ISO_CODE, QUANTITY,
    /// DENOMINATION, TYPE, CMD_CHIP_ID and CMD_CAGE_CURRENCY_TYPE columns. SortDatatable is set to
    /// true when a new row had to be added.
    /// </summary>
    private void SetRowMoneyValue(ref DataRow Row, ref Boolean SortDatatable)
    {
      try
      {
        DataRow[] _fr;
        String _isocode = Row["ISO_CODE"].ToString();
        Decimal _qty = Convert.ToDecimal(GetRowValue(Row["QUANTITY"], false));
        Decimal _denom = Convert.ToDecimal(Row["DENOMINATION"]);
        DataRow _row;
        Int32 _column;
        Int32 _column2;
        Boolean _hide_cm_coloumns;
        CageCurrencyType _type = (CageCurrencyType)Row["TYPE"];
        String _filter;
        Int32 _chip_id = -1;

        // Chip id stays -1 when the cell is DBNull. The same -1 is then used both in the filter
        // and in any new row.
        if (IsCellNotNull(Row["CMD_CHIP_ID"]))
        {
          _chip_id = Convert.ToInt32(Row["CMD_CHIP_ID"]);
        }

        ChipType _cage_currency_type = (ChipType)Convert.ToInt32(Row["CMD_CAGE_CURRENCY_TYPE"]);
        // 'X01' rows are moved to the national currency and forced to the RE chip type and
        // ChipsRedimible.
        if (_isocode == "X01")
        { 
          _isocode = CurrencyExchange.GetNationalCurrency();
          _cage_currency_type = ChipType.RE; 
          _type = CageCurrencyType.ChipsRedimible; 
        }

        if ((Int32)_cage_currency_type == (Int32)ChipType.RE || (Int32)_cage_currency_type == (Int32)ChipType.NR1 || (Int32)_cage_currency_type == (Int32)ChipType.NR2)
        {
          // RE, NR1 and NR2 chips match on chip id. Other lines leave the filter open so that the
          // denomination value can be appended.
          _filter = string.Format("ISO_CODE = '{0}' AND TYPE = {1} AND CHIP_ID = {2} ", _isocode, Convert.ToInt32(_type), _chip_id);
        }
        else
        {
          _filter = string.Format("ISO_CODE = '{0}' AND TYPE = {1} AND DENOMINATION = ", _isocode, Convert.ToInt32(_type));
        }

        // The same column pairs as in UpdateTableCurrencies: FromCustomer fills 13/14, while the
        // copy of expected values into 10/11 depends on the parameter. Other operations fill
        // 10/11.
        if (OperationType == Bralavia.Constants.Legacy.Cages.CageOperationType.FromCustomer)
        {
          _column = 13;
          _column2 = 14;
          _hide_cm_coloumns = GeneralParam.GetBoolean("Cage", "Collection.SuggestDenominationAmounts", false);
        }
        else
        {
          _column = 10;
          _column2 = 11;
          _hide_cm_coloumns = false;
        }

        if ((Int32)_cage_currency_type == (Int32)ChipType.RE || (Int32)_cage_currency_type == (Int32)ChipType.NR1 || (Int32)_cage_currency_type == (Int32)ChipType.NR2)
        {
          _fr = TableCurrencies.Select(_filter); ;
        }
        else if (_qty < 0)
        {
          _fr = TableCurrencies.Select(_filter + GUI_LocalNumberToDBNumber(_qty.ToString()));
        }
        else
        {
          _fr = TableCurrencies.Select(_filter + GUI_LocalNumberToDBNumber(_denom.ToString()));
        }
        if (_fr.Length != 0)
        {
          // For a negative grid denomination, -200 stores the denomination in the first column and
          // 0 in the second. Other negative values store 1 and the value of Row[1].
          if (Convert.ToDecimal(_fr[0][1]) < 0)
          {
            if (Convert.ToDecimal(_fr[0][1]) == -200)
            {
              _fr[0][_column] = _denom;
              _fr[0][_column2] = 0;
            }
            else
            {
              _fr[0][_column] = 1;
              _fr[0][_column2] = Convert.ToDecimal(Row[1]);
            }
          }
          else
          {
            // For positive denominations the second column is quantity times Row[1]. For example,
            // 4 at 50 gives 200. For 'X02' it is the quantity itself.
            _fr[0][_column] = GetRowValue(Row["QUANTITY"], false);

            if (_isocode == "X02")
            {
              _fr[0][_column2] = _fr[0][_column];
            }
            else
            {
              _fr[0][_column2] = Convert.ToDecimal(_fr[0][_column]) * Convert.ToDecimal(Row[1]);
            }
          }

          // Columns 15 and 16 copy the pair just written. These are the cells that
          // UpdateTableCurrencies fills with difference strings.
          _fr[0][15] = _fr[0][_column];
          _fr[0][16] = _fr[0][_column2];

          // FromCustomer with the suggest parameter on and a Pending status mirrors 13/14 into
          // 10/11.
          if (_hide_cm_coloumns && this.m_status == Bralavia.Constants.Legacy.Cages.CageStatus.Pending)
          {
            _fr[0][10] = _fr[0][13];
            _fr[0][11] = _fr[0][14];
          }
        }
        else
        {
          // New row: a negative quantity becomes the denomination and the total is quantity times
          // denomination, also copied to column 12. The opposite pair is zeroed.
          _row = TableCurrencies.NewRow();
          _row["ISO_CODE"] = _isocode;
          _row["DENOMINATION"] = _qty < 0 ? _qty : _denom;
          _row["TYPE"] = _type;
          _row["CHIP_ID"] = _chip_id;
          _row[9] = _denom;
          _row[_column] = _qty;
          _row[_column2] = _qty * _denom;
          _row[12] = _row[_column2];
          if (OperationType == Bralavia.Constants.Legacy.Cages.CageOperationType.FromCustomer)
          {
            _row[10] = 0;
            _row[11] = 0;
          }
          else
          {
            _row[13] = 0;
            _row[14] = 0;
          }
          _row[15] = _row[10];
          _row[16] = _row[11];

          TableCurrencies.Rows.Add(_row);
          SortDatatable = true;
          // Do Add
          SetRowMoneyValue(ref Row, ref SortDatatable);
        }
      }
      catch (Exception e)
      {
        // Exceptions are logged and swallowed, so callers can't detect a failed write.
        Log.Message("Cage_Control.SetRowMoneyValue: " + e.Message);
      }
    }

    /// <summary>
    /// Reads the cage movement detail lines of movements related to MovementID and merges them
    /// through SetCashierCashingData. It returns false on a logged exception or a merge failure.
    /// </summary>
    private Boolean GetRequestCashing(SqlTransaction Trx)
    {
      StringBuilder _str_bld = new StringBuilder();
      DataTable _table_cage_content;
      Boolean _ok;

      _ok = true;

      // No default is passed for the regional ISO code. A null result becomes an empty literal.
      _str_bld.AppendLine("    SELECT     CASE WHEN CMD_ISO_CODE IS NULL THEN '" + (GeneralParam.GetString("RegionalOptions", "CurrencyISOCode") ?? String.Empty).Replace("'", "''") + "'");
      _str_bld.AppendLine("                    ELSE CMD_ISO_CODE END AS CMD_ISO_CODE                             ");
      // A negative quantity swaps the denomination and quantity columns. TOTAL is then the
      // denomination, equals the quantity when the denomination is 0, and is otherwise the
      // product, so 3 at 100 gives 300.
      _str_bld.AppendLine("             , CASE WHEN CMD_QUANTITY < 0 THEN CMD_QUANTITY                           ");
      _str_bld.AppendLine("                    ELSE CMD_DENOMINATION END AS CMD_DENOMINATION                     ");
      _str_bld.AppendLine("             , CASE WHEN CMD_QUANTITY < 0 THEN CMD_DENOMINATION                       ");
      _str_bld.AppendLine("                    ELSE CMD_QUANTITY  END AS CMD_QUANTITY                            ");
      _str_bld.AppendLine("             , CASE WHEN CMD_QUANTITY < 0 THEN CMD_DENOMINATION                       ");
      _str_bld.AppendLine("                    WHEN CMD_DENOMINATION = 0 THEN CMD_QUANTITY                       ");
      _str_bld.AppendLine("                    ELSE CMD_QUANTITY * CMD_DENOMINATION END AS TOTAL                 ");
      // Lines with a quantity of zero or less get TYPE 99. Others get the stored cage currency
      // type, or 0 when it is missing.
      _str_bld.AppendLine("             , CASE WHEN CMD_QUANTITY > 0 THEN ISNULL(CMD_CAGE_CURRENCY_TYPE,0)       ");
      _str_bld.AppendLine("                    ELSE 99 END AS TYPE                                               ");
      _str_bld.AppendLine("             , CMD_CHIP_ID AS CHIP_ID                                                 ");
      _str_bld.AppendLine("       FROM    CAGE_MOVEMENT_DETAILS                                                  ");
      _str_bld.AppendLine(" INNER JOIN    CAGE_MOVEMENTS                                                         ");
      _str_bld.AppendLine("         ON    CAGE_MOVEMENT_DETAILS.CMD_MOVEMENT_ID = CAGE_MOVEMENTS.CGM_MOVEMENT_ID ");
      _str_bld.AppendLine("      WHERE    CAGE_MOVEMENTS.CGM_RELATED_MOVEMENT_ID = " + MovementID);
      _str_bld.AppendLine("   ORDER BY    CMD_ISO_CODE                                                           ");
      _str_bld.AppendLine("             , CMD_DENOMINATION                                                       ");

      try
      {
        _table_cage_content = GetTableUsingSQL(_str_bld.ToString(), Trx);
        // This exact name makes HideC2GoConcept filter on CMD_DENOMINATION.
        _table_cage_content.TableName = "CAGE_MOVEMENT_DETAILS";

        if (!SetCashierCashingData(_table_cage_content))
        {
          _ok = false;
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);

        return false;
      }

      return _ok;
    } // GetRequestCashing
    #endregion PUBLIC METHODS
  }
}
