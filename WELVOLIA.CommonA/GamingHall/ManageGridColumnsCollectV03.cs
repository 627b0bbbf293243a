/*
 * Holds constant tables for the collection grids: column widths, column key strings, column
 * positions in the full grid and in the select grid, and field positions in the SQL result row.
 * The tables are linked only by matching identifiers, not by values. Deposit, for example, is SQL
 * field 10, full-grid column 10 and select-grid column 9. So each index must come from the class
 * for the structure being read or written.
 */
using System;

namespace WELVOLIA.CommonA.GamingHall
{

  #region " width columns"

  /// <summary>
  /// Width of grid columns CollectV03
  /// </summary>
  public static class WidthGridColumnsCollect
  {
    //                Size
    public const Int32 GRID_COLUMN_ZERO_WIDTH = 0;
    /// <summary>
    /// Widths share their suffixes with the name and index constants, but not every column has one.
    /// TERMINAL_ID, WITHDRAWMONEY, REFILL, EXPECTED, REAL_EXPECTED_SEL, TERMINAL_STATUS,
    /// INITIAL_METERS and INITIAL_DATE have no width, and AMOUNT has no name or index constant.
    /// </summary>
    public const Int32 GRID_COLUMN_WIDTH_PROVIDER = 150;
    public const Int32 GRID_COLUMN_WIDTH_TERMINAL_NAME = 173;
    public const Int32 GRID_COLUMN_WIDTH_LAST_COLLECTION_DATE = 135;
    public const Int32 GRID_COLUMN_WIDTH_EXPECTED_BILLS = 125;
    public const Int32 GRID_COLUMN_WIDTH_EXPECTED_COINS = 125;
    public const Int32 GRID_COLUMN_WIDTH_EXPECTED_TOTAL = 125;
    /// <summary>
    /// The _SEL provider and terminal name columns use their own widths, 168 and 189, not the 150
    /// and 173 of the plain columns.
    /// </summary>
    public const Int32 GRID_COLUMN_WIDTH_PROVIDER_NAME_SEL = 168;
    public const Int32 GRID_COLUMN_WIDTH_TERMINAL_NAME_SEL = 189;
    public const Int32 GRID_COLUMN_WIDTH_METERS = 90;
    public const Int32 GRID_COLUMN_WIDTH_COLLECTED = 118;
    public const Int32 GRID_COLUMN_WIDTH_DEPOSIT = 118;
    public const Int32 GRID_COLUMN_WIDTH_RESULT = 118;
    public const Int32 GRID_COLUMN_WIDTH_MONEY_COLLECTION_STATUS = 100;
    public const Int32 GRID_COLUMN_WIDTH_MONEY_COLLECTION_ID = 110;
    public const Int32 GRID_COLUMN_WIDTH_FINAL_METERS = 120;
    public const Int32 GRID_COLUMN_WIDTH_COLLECTION_TYPE = 130;
    public const Int32 GRID_COLUMN_WIDTH_COLLECTION_ID = 110;
    public const Int32 GRID_COLUMN_WIDTH_TERMINALS_NUMBER = 110;
    public const Int32 GRID_COLUMN_WIDTH_CASH_ADDED = 110;
    public const Int32 GRID_COLUMN_WIDTH_TOTAL_RESULT = 110;
    public const Int32 GRID_COLUMN_WIDTH_USER_NAME = 110;
    /// <summary>
    /// This width constant lacks the WIDTH_ part of its name, so a search for the
    /// GRID_COLUMN_WIDTH_ prefix will not find it.
    /// </summary>
    public const Int32 GRID_COLUMN_REAL_EXPECTED = 118;
    public const Int32 GRID_COLUMN_WIDTH_AMOUNT = 110;
    public const Int32 GRID_COLUMN_WIDTH_DISPUTE = 118;

  }

  #endregion

  #region "Columns Name"

  /// <summary>
  /// Column Names Collect
  /// </summary>
  public static class NameGridColumnCollect
  {
    /// <summary>
    /// Lookups through these constants use the string value, not the identifier, so
    /// GRID_COLUMN_PROVIDER_NAME gives "Provider" and GRID_COLUMN_TERMINALS_NUMBER gives
    /// "TerminalsCount".
    /// </summary>
    public const string GRID_COLUMN_TERMINAL_ID = "TerminalId";
    public const string GRID_COLUMN_PROVIDER_NAME = "Provider";
    public const string GRID_COLUMN_TERMINAL_NAME = "TerminalName";
    public const string GRID_COLUMN_LAST_COLLECTION_DATE = "LastCollectionDate";
    public const string GRID_COLUMN_EXPECTED_BILLS = "ExpectedBills";
    public const string GRID_COLUMN_EXPECTED_COINS = "ExpectedCoins";
    public const string GRID_COLUMN_EXPECTED_TOTAL = "ExpectedTotal";
    public const string GRID_COLUMN_METERS = "Meters";
    public const string GRID_COLUMN_COLLECTED = "Collected";
    public const string GRID_COLUMN_DEPOSIT = "Deposit";
    public const string GRID_COLUMN_RESULT = "Result";
    public const string GRID_COLUMN_MONEY_COLLECTION_STATUS = "CollectionStatus";
    public const string GRID_COLUMN_MONEY_COLLECTION_ID = "MoneyCollectionId";
    public const string GRID_COLUMN_FINAL_METERS = "FinalMeters";
    public const string GRID_COLUMN_COLLECTION_TYPE = "CollectionType";
    public const string GRID_COLUMN_COLLECTION_ID = "CollectionId";
    public const string GRID_COLUMN_TERMINALS_NUMBER = "TerminalsCount";
    public const string GRID_COLUMN_CASH_ADDED = "CashAdded";
    public const string GRID_COLUMN_TOTAL_RESULT = "TotalResult";
    /// <summary>
    /// The _SEL keys are strings distinct from their plain counterparts, so both columns can exist
    /// in one grid; the full index table puts PROVIDER_NAME at 1 and PROVIDER_NAME_SEL at 21.
    /// </summary>
    public const string GRID_COLUMN_PROVIDER_NAME_SEL = "ProviderNameSel";
    public const string GRID_COLUMN_TERMINAL_NAME_SEL = "TerminalNameSel";
    public const string GRID_COLUMN_USER_NAME = "UserName";
    public const string GRID_COLUMN_WITHDRAWMONEY = "WithdrawMoney";
    public const string GRID_COLUMN_REFILL = "Refill";
    public const string GRID_COLUMN_EXPECTED = "Expected";
    public const string GRID_COLUMN_REAL_EXPECTED = "RealExpected";
    public const string GRID_COLUMN_REAL_EXPECTED_SEL = "RealExpectedSel";
    public const string GRID_COLUMN_TERMINAL_STATUS = "TerminalStatus";
    public const string GRID_COLUMN_INITIAL_METERS = "InitialMeters";
    public const string GRID_COLUMN_INITIAL_DATE = "InitialDate";
    public const string GRID_COLUMN_DISPUTE = "Dispute";

  }
  #endregion

  #region "grid column c# "

  /// <summary>
  /// For code grid columns collect to manage anual gridview
  /// </summary>
  public static class IndexGridColumnCollect
  {
    // Index of each column in the DataGridView.
    // DO NOT CHANGE THIS ORDER INDEPENDENTLY FROM THE COLUMN 'INDEX' PROPERTY !!

    public const int GRID_COLUMN_TERMINAL_ID = 0;
    /// <summary>
    /// The 31 positions run from 0 to 30 without gaps and match the 31 name constants one to one.
    /// REAL_EXPECTED at 8 and DISPUTE at 11 sit among the amount columns, so this order differs
    /// from the declaration order of the name table.
    /// </summary>
    public const int GRID_COLUMN_PROVIDER_NAME = 1;
    public const int GRID_COLUMN_TERMINAL_NAME = 2;
    public const int GRID_COLUMN_LAST_COLLECTION_DATE = 3;
    public const int GRID_COLUMN_EXPECTED_BILLS = 4;
    public const int GRID_COLUMN_EXPECTED_COINS = 5;
    public const int GRID_COLUMN_EXPECTED_TOTAL = 6;
    public const int GRID_COLUMN_METERS = 7;
    public const int GRID_COLUMN_REAL_EXPECTED = 8;
    public const int GRID_COLUMN_COLLECTED = 9;
    public const int GRID_COLUMN_DEPOSIT = 10;
    public const int GRID_COLUMN_DISPUTE = 11;
    public const int GRID_COLUMN_MONEY_COLLECTION_STATUS = 12;
    public const int GRID_COLUMN_MONEY_COLLECTION_ID = 13;
    public const int GRID_COLUMN_FINAL_METERS = 14;
    public const int GRID_COLUMN_COLLECTION_TYPE = 15;
    public const int GRID_COLUMN_RESULT = 16;
    public const int GRID_COLUMN_COLLECTION_ID = 17;
    public const int GRID_COLUMN_TERMINALS_NUMBER = 18;
    public const int GRID_COLUMN_CASH_ADDED = 19;
    public const int GRID_COLUMN_TOTAL_RESULT = 20;
    /// <summary>
    /// Apart from TERMINAL_ID at 0, the columns that have no width constant all sit at positions 24
    /// to 30.
    /// </summary>
    public const int GRID_COLUMN_PROVIDER_NAME_SEL = 21;
    public const int GRID_COLUMN_TERMINAL_NAME_SEL = 22;
    public const int GRID_COLUMN_USER_NAME = 23;
    public const int GRID_COLUMN_REAL_EXPECTED_SEL = 24;
    public const int GRID_COLUMN_WITHDRAWMONEY = 25;
    public const int GRID_COLUMN_REFILL = 26;
    public const int GRID_COLUMN_EXPECTED = 27;
    public const int GRID_COLUMN_TERMINAL_STATUS = 28;
    public const int GRID_COLUMN_INITIAL_METERS = 29;
    public const int GRID_COLUMN_INITIAL_DATE = 30;

  }

  #endregion

  #region "grid column C# Select"

  /// <summary>
  /// For code grid columns  SELECT collect to manage anual gridview
  /// </summary>
  public static class IndexGridColumnSelectCollect
  {
    // Index of each column in the DataGridView.
    // DO NOT CHANGE THIS ORDER INDEPENDENTLY FROM THE COLUMN 'INDEX' PROPERTY !!

    public const int GRID_COLUMN_TERMINAL_ID = 0;
    /// <summary>
    /// The select grid has its own 19 positions, 0 to 18 without gaps, in a different order from
    /// the full grid. COLLECTED is 8 here but 9 there, and DISPUTE moves from 11 to 18, so
    /// full-grid indices must not be used on this grid.
    /// </summary>
    public const int GRID_COLUMN_PROVIDER_NAME = 1;
    public const int GRID_COLUMN_TERMINAL_NAME = 2;
    public const int GRID_COLUMN_LAST_COLLECTION_DATE = 3;
    public const int GRID_COLUMN_EXPECTED_BILLS = 4;
    public const int GRID_COLUMN_EXPECTED_COINS = 5;
    public const int GRID_COLUMN_EXPECTED_TOTAL = 6;
    public const int GRID_COLUMN_METERS = 7;
    public const int GRID_COLUMN_COLLECTED = 8;
    public const int GRID_COLUMN_DEPOSIT = 9;
    public const int GRID_COLUMN_MONEY_COLLECTION_STATUS = 10;
    public const int GRID_COLUMN_MONEY_COLLECTION_ID = 11;
    public const int GRID_COLUMN_COLLECTION_TYPE = 12;
    public const int GRID_COLUMN_FINAL_METERS = 13;
    /// <summary>
    /// REFILL and WITHDRAWMONEY come in the reverse order from the full grid: 14 then 15 here,
    /// against 26 and 25 there.
    /// </summary>
    public const int GRID_COLUMN_REFILL = 14;
    public const int GRID_COLUMN_WITHDRAWMONEY = 15;
    public const int GRID_COLUMN_REAL_EXPECTED_SEL = 16;
    public const int GRID_COLUMN_TERMINAL_STATUS = 17;
    public const int GRID_COLUMN_DISPUTE = 18;
  }

  #endregion

  #region "grid sql column c# "

  /// <summary>
  /// Reordering the query's output columns shifts every position below. METERS is field 8 but
  /// column 7 in both grids, and REAL_EXPECTED_SEL is field 7 but column 24 in the full grid and 16
  /// in the select grid.
  /// </summary>
  public static class IndexSqlColumnCollect
  {
    // Index of each column in the SQL result.
    public const int GRID_SQL_COLUMN_TERMINAL_ID = 0;
    public const int GRID_SQL_COLUMN_PROVIDER_NAME = 1;
    public const int GRID_SQL_COLUMN_TERMINAL_NAME = 2;
    public const int GRID_SQL_COLUMN_LAST_COLLECTION_DATE = 3;
    public const int GRID_SQL_COLUMN_EXPECTED_BILLS = 4;
    public const int GRID_SQL_COLUMN_EXPECTED_COINS = 5;
    public const int GRID_SQL_COLUMN_EXPECTED_TOTAL = 6;
    public const int GRID_SQL_COLUMN_REAL_EXPECTED_SEL = 7;
    public const int GRID_SQL_COLUMN_METERS = 8;
    public const int GRID_SQL_COLUMN_COLLECTED = 9;
    public const int GRID_SQL_COLUMN_DEPOSIT = 10;
    public const int GRID_SQL_COLUMN_MONEY_COLLECTION_STATUS = 11;
    public const int GRID_SQL_COLUMN_MONEY_COLLECTION_ID = 12;
    public const int GRID_SQL_COLUMN_FINAL_METERS = 13;
    public const int GRID_SQL_COLUMN_COLLECTION_TYPE = 14;
    public const int GRID_SQL_COLUMN_WITHDRAWMONEY = 14;
    /// <summary>
    /// HOPPER, OUT_BILLS, OUT_COINS, CASHIER_SESSION_ID, VENUE_NAME and MC_COMMENTS have no
    /// matching name, width or grid index constant.
    /// </summary>
    public const int GRID_SQL_COLUMN_HOPPER = 15;
    public const int GRID_SQL_COLUMN_TERMINAL_STATUS = 16;
    public const int GRID_SQL_COLUMN_OUT_BILLS = 17;
    public const int GRID_SQL_COLUMN_OUT_COINS = 18;
    public const int GRID_SQL_COLUMN_CASHIER_SESSION_ID = 19;
    public const int GRID_SQL_COLUMN_INITIAL_METERS = 20;
    public const int GRID_SQL_COLUMN_INITIAL_DATE = 21;
    public const int GRID_SQL_COLUMN_VENUE_NAME = 22;
    public const int GRID_SQL_COLUMN_MC_COMMENTS = 23;
    /// <summary>
    /// WITHDRAW at 24 is a separate field from WITHDRAWMONEY at 14, and only WITHDRAWMONEY has a
    /// grid name.
    /// </summary>
    public const int GRID_SQL_COLUMN_WITHDRAW = 24;
    public const int GRID_SQL_COLUMN_REFILL = 25;
    public const int GRID_SQL_COLUMN_HANDPAY = 26;
    public const int GRID_SQL_COLUMN_ERRORCOLLECTID = 27;
    public const int GRID_SQL_COLUMN_DISPUTE = 28;
    /// <summary>
    /// EXTRACTION_DATE at 29 is the highest position, so a result row needs at least 30 fields for
    /// every constant here to be a valid index.
    /// </summary>
    public const int GRID_SQL_COLUMN_EXTRACTION_DATE = 29; 
  }
  #endregion
}
