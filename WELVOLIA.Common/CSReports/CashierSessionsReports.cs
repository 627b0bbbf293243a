/*
 * Builds a per-session report table that pairs each cashier session row with its statistics
 * grouped by concept. The table-level overload walks the sessions, asks the single-session
 * overload for a TYPE_CASHIER_SESSION_STATS object, and adds a row only when one comes back. The
 * single-session overload filters movement rows by CM_SESSION_ID, fills the stats from them, and
 * then lays per-currency balances from the currency rows over them. The stats object is passed by
 * ref through the fill steps, so each step writes into the same instance.
 */
using System;
using System.Linq;
using System.Data;
using static WELVOLIA.Common.Cashier;
using WELVOLIA.Common;

namespace WELVOLIA.Common.CSReports
{
  public static partial class CashierSessionsReports
  {
    #region Private Methods

    /// <summary>
    /// Defines the empty output schema. SESS_INFORMATION stores the stats object itself, and its
    /// AllowDBNull is left at the DataColumn default of true.
    /// </summary>
    private static DataTable CreateByConceptDataTable()
    {
      DataTable _dt;
      _dt = new DataTable("CASHIER_MOVEMENTS_GROUPED");
      _dt.Columns.Add("SESS_ID", Type.GetType("System.Int64")).AllowDBNull = false;
      _dt.Columns.Add("SESS_VENUE_ID2", Type.GetType("System.String")).AllowDBNull = false;
      _dt.Columns.Add("SESS_VENUE_TYPE", Type.GetType("System.Int32")).AllowDBNull = false;   //WIGOSTITO-2285: Add venue type column.
      _dt.Columns.Add("SESS_NAME", Type.GetType("System.String")).AllowDBNull = false;
      _dt.Columns.Add("SESS_USER_ID", Type.GetType("System.Int32")).AllowDBNull = false;
      _dt.Columns.Add("SESS_FULL_NAME", Type.GetType("System.String")).AllowDBNull = false;
      _dt.Columns.Add("SESS_OPENING_DATE", Type.GetType("System.DateTime")).AllowDBNull = false;
      _dt.Columns.Add("SESS_CLOSING_DATE", Type.GetType("System.DateTime")).AllowDBNull = true;
      _dt.Columns.Add("SESS_CASHIER_ID", Type.GetType("System.Int32")).AllowDBNull = false;
      _dt.Columns.Add("SESS_CT_NAME", Type.GetType("System.String")).AllowDBNull = false;
      _dt.Columns.Add("SESS_STATUS", Type.GetType("System.Int32")).AllowDBNull = false;
      _dt.Columns.Add("SESS_CS_LIMIT_SALE", Type.GetType("System.Decimal")).AllowDBNull = true;
      _dt.Columns.Add("SESS_MB_LIMIT_SALE", Type.GetType("System.Decimal")).AllowDBNull = true;
      _dt.Columns.Add("SESS_COLLECTED_AMOUNT", Type.GetType("System.Decimal")).AllowDBNull = true;
      _dt.Columns.Add("CGS_CAGE_SESSION_ID", Type.GetType("System.Int64")).AllowDBNull = true;
      _dt.Columns.Add("CGS_SESSION_NAME", Type.GetType("System.String")).AllowDBNull = true;
      _dt.Columns.Add("SESS_GAMING_DAY", Type.GetType("System.DateTime")).AllowDBNull = true;
      _dt.Columns.Add("SESS_MONEY_RECHARGE_AMOUNT", Type.GetType("System.Decimal")).AllowDBNull = true;
      _dt.Columns.Add("SESS_BANK_CARD_RECHARGE_AMOUNT", Type.GetType("System.Decimal")).AllowDBNull = true;
      _dt.Columns.Add("SESS_TOTAL_VOUCHERS", Type.GetType("System.Int32")).AllowDBNull = true;
      _dt.Columns.Add("SESS_DELIVERED_VOUCHERS", Type.GetType("System.Int32")).AllowDBNull = true;
      _dt.Columns.Add("SESS_TOTAL_VOUCHERS_AMOUNT", Type.GetType("System.Decimal")).AllowDBNull = true;
      _dt.Columns.Add("SESS_INFORMATION", typeof(TYPE_CASHIER_SESSION_STATS));
      _dt.Columns.Add("SESS_VENUE_ID", Type.GetType("System.String")).AllowDBNull = false;
      _dt.Columns.Add("CGVA_NAME", Type.GetType("System.String")).AllowDBNull = true;
      // With SESS_ID as the primary key, a session id that appears twice in Sessions makes
      // Rows.Add throw a ConstraintException on the second row.
      _dt.PrimaryKey = new DataColumn[] { _dt.Columns["SESS_ID"] };

      return _dt;
    } // CreateByConceptDataTable

    #endregion

    #region Public Methods
    /// <summary>
    /// ByConcept is always a new table, so an empty Sessions table yields an empty result rather
    /// than null. Sessions with no matching movement rows are left out of the output.
    /// </summary>
    public static void BuildGroupByConcept(DataTable Sessions, DataTable MovementsGroupById, DataTable CurrenciesInfo, out DataTable ByConcept, String FloorDualCurrency = null)
    {

      ByConcept = CreateByConceptDataTable();
      TYPE_CASHIER_SESSION_STATS _concepts;
      DataRow _dr;

      foreach (DataRow _row in Sessions.Rows)
      {
        _concepts = null;
        BuildGroupByConcept((long)_row["SESS_ID"], MovementsGroupById, CurrenciesInfo, out _concepts, FloorDualCurrency);
        if (_concepts != null)
        {
          _dr = ByConcept.NewRow();
          _dr["SESS_ID"] = (long)_row["SESS_ID"];
          // In gaming hall mode SESS_VENUE_ID2 takes the venue name; otherwise it takes the source
          // SESS_VENUE_ID2. Both fall back to an empty string because the target column disallows
          // nulls.
          if (WELVOLIA.CommonA.Misc.IsGamingHallModeEnabled())
          {
            _dr["SESS_VENUE_ID2"] = (_row.IsNull("SESS_VENUE_NAME") ? "" : (string)_row["SESS_VENUE_NAME"]);
          }
          else
          {
            _dr["SESS_VENUE_ID2"] = (_row.IsNull("SESS_VENUE_ID2") ? "" : (string)_row["SESS_VENUE_ID2"]);
          }
          _dr["SESS_VENUE_TYPE"] = (_row.IsNull("SESS_VENUE_TYPE") ? 0 : (int)_row["SESS_VENUE_TYPE"]);   //WIGOSTITO-2285: Add venue type column.
          // These columns are cast directly, so a DBNull in any of them throws
          // InvalidCastException and stops the whole build.
          _dr["SESS_NAME"] = (string)_row["SESS_NAME"];
          _dr["SESS_USER_ID"] = (int)_row["SESS_USER_ID"];
          // The target column is a string, so the DataRow setter converts the value: a venue id of
          // 7 is stored as "7", and a null is stored as "0".
          _dr["SESS_VENUE_ID"] = (_row.IsNull("SESS_VENUE_ID") ? 0 : (int)_row["SESS_VENUE_ID"]);
          _dr["SESS_FULL_NAME"] = (string)_row["SESS_FULL_NAME"];
          _dr["SESS_OPENING_DATE"] = (DateTime)_row["SESS_OPENING_DATE"];
          _dr["SESS_CLOSING_DATE"] = _row.IsNull("SESS_CLOSING_DATE") ? (object)DBNull.Value : _row["SESS_CLOSING_DATE"];
          _dr["SESS_CASHIER_ID"] = (int)_row["SESS_CASHIER_ID"];
          _dr["SESS_CT_NAME"] = (string)_row["SESS_CT_NAME"];
          _dr["SESS_STATUS"] = (int)_row["SESS_STATUS"];
          _dr["SESS_CS_LIMIT_SALE"] = _row.IsNull("SESS_CS_LIMIT_SALE") ? (object)DBNull.Value : _row["SESS_CS_LIMIT_SALE"];
          _dr["SESS_MB_LIMIT_SALE"] = _row.IsNull("SESS_MB_LIMIT_SALE") ? (object)DBNull.Value : _row["SESS_MB_LIMIT_SALE"];
          _dr["SESS_COLLECTED_AMOUNT"] = _row.IsNull("SESS_COLLECTED_AMOUNT") ? (object)DBNull.Value : _row["SESS_COLLECTED_AMOUNT"];
          // The cage id and name are written as a pair. When the id is present the name is cast
          // too, so a null name next to a non-null id throws.
          if (_row.IsNull("CGS_CAGE_SESSION_ID"))
          {
            _dr["CGS_CAGE_SESSION_ID"] = DBNull.Value;
            _dr["CGS_SESSION_NAME"] = DBNull.Value;
          }
          else
          {
            _dr["CGS_CAGE_SESSION_ID"] = (long)_row["CGS_CAGE_SESSION_ID"];
            _dr["CGS_SESSION_NAME"] = (string)_row["CGS_SESSION_NAME"];
          }
          _dr["SESS_GAMING_DAY"] = _row.IsNull("SESS_GAMING_DAY") ? (object)DBNull.Value : _row["SESS_GAMING_DAY"];
          // Recharge amounts and voucher counts default to zero, while the limits and collected
          // amount above keep DBNull.
          _dr["SESS_MONEY_RECHARGE_AMOUNT"] = _row.IsNull("SESS_MONEY_RECHARGE_AMOUNT") ? 0 : _row["SESS_MONEY_RECHARGE_AMOUNT"];
          _dr["SESS_BANK_CARD_RECHARGE_AMOUNT"] = _row.IsNull("SESS_BANK_CARD_RECHARGE_AMOUNT") ? 0 : _row["SESS_BANK_CARD_RECHARGE_AMOUNT"];
          _dr["SESS_TOTAL_VOUCHERS"] = _row.IsNull("SESS_TOTAL_VOUCHERS") ? 0 : _row["SESS_TOTAL_VOUCHERS"];
          _dr["SESS_DELIVERED_VOUCHERS"] = _row.IsNull("SESS_DELIVERED_VOUCHERS") ? 0 : _row["SESS_DELIVERED_VOUCHERS"];
          _dr["SESS_TOTAL_VOUCHERS_AMOUNT"] = _row.IsNull("SESS_TOTAL_VOUCHERS_AMOUNT") ? 0 : _row["SESS_TOTAL_VOUCHERS_AMOUNT"];
          _dr["SESS_INFORMATION"] = _concepts;
          _dr["CGVA_NAME"] = _row.IsNull("CGVA_NAME") ? "" : _row["CGVA_NAME"];

          ByConcept.Rows.Add(_dr);
        }
      }

    } // BuildGroupByConcept

    /// <summary>
    /// Returns null in SessionByConcept when the session has no movement rows. When CurrenciesInfo
    /// is null, the stats hold only the movement data.
    /// </summary>
    public static void BuildGroupByConcept(Int64 SessionId, DataTable MovementsGroupById, DataTable CurrenciesInfo, out TYPE_CASHIER_SESSION_STATS SessionByConcept, String FloorDualCurrency = null)
    {
      DataRow[] _concepts;
      SessionByConcept = null;

      // The filter is built by concatenating the id. For id 42 the expression is "CM_SESSION_ID =
      // 42".
      _concepts = MovementsGroupById.Select("CM_SESSION_ID = " + SessionId.ToString());

      if (_concepts.Length == 0)
      {
        return;
      }

      SessionByConcept = new TYPE_CASHIER_SESSION_STATS();

      // Movement data is filled before currency data, so currency rows overwrite any entries
      // already present for the same currency key.
      FillCashierSessionDataFromDt(_concepts, ref SessionByConcept, FloorDualCurrency);

      if (CurrenciesInfo == null)
      {
        return;
      }

      FillCashierSessionCurrenciesDataFromDt(CurrenciesInfo.Select("CSC_SESSION_ID = " + SessionId.ToString()), ref SessionByConcept);
    } // BuildGroupByConcept

    #endregion

    #region Private Methods

    /// <summary>
    /// Inserts or replaces balance, collected and difference entries for each currency row. It
    /// returns early when there are no rows or the stats object is null.
    /// </summary>
    private static void FillCashierSessionCurrenciesDataFromDt(DataRow[] SessionCurrenciesData, ref TYPE_CASHIER_SESSION_STATS CashierSessionData)
    {
      CurrencyIsoType _type_currency;

      if (SessionCurrenciesData.Length == 0
        || CashierSessionData == null)
      {
        return;
      }

      foreach (DataRow _row in SessionCurrenciesData)
      {
        // Each row is keyed by its ISO code and exchange type. If two rows share a key, the later
        // row's values win.
        _type_currency = new CurrencyIsoType();
        _type_currency.IsoCode = (String)_row["CSC_ISO_CODE"];
        _type_currency.Type = (Bralavia.Enums.CurrencyExchangeType)_row["CSC_TYPE"];
        if (CashierSessionData.currencies_balance.ContainsKey(_type_currency))
        {
          CashierSessionData.currencies_balance[_type_currency] = (Decimal)_row["CSC_BALANCE"];
        }
        else
        {
          CashierSessionData.currencies_balance.Add(_type_currency, (Decimal)_row["CSC_BALANCE"]);
        }
        if (CashierSessionData.collected.ContainsKey(_type_currency))
        {
          CashierSessionData.collected[_type_currency] = (Decimal)_row["CSC_COLLECTED"];
        }
        else
        {
          CashierSessionData.collected.Add(_type_currency, (Decimal)_row["CSC_COLLECTED"]);
        }
        if (CashierSessionData.collected_diff.ContainsKey(_type_currency))
        {
          // The difference is collected minus balance. For example, 120 collected against a
          // balance of 100 stores 20, and a shortfall gives a negative value.
          CashierSessionData.collected_diff[_type_currency] = (Decimal)_row["CSC_COLLECTED"] - (Decimal)_row["CSC_BALANCE"];
        }
        else
        {
          CashierSessionData.collected_diff.Add(_type_currency, (Decimal)_row["CSC_COLLECTED"] - (Decimal)_row["CSC_BALANCE"]);
        }

      }
    }

    #endregion
  }
}
