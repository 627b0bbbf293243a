// FeatureChips.ChipsSets (part of FeatureChips): the chip sets of CHIPS_SETS, the set a chip
// belongs to (CHIPS_SETS_CHIPS) and the currencies a gaming table accepts through its chip sets.
using System;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using Bralavia.Database;
using Bralavia.Enums;
using Bralavia.Logger;

namespace Bralavia.CommonExtended
{
  public static partial class FeatureChips
  {
    /// <summary>
    /// Chip set lookups. GetChipsSetByChip opens its own transaction and swallows errors;
    /// GetCurrenciesAccepted runs on the caller's transaction and lets errors through.
    /// </summary>
    public static class ChipsSets
    {
      /// <summary>
      /// One CHIPS_SETS row. Type is 0 when CHS_CHIP_TYPE is NULL, and Allowed is false when
      /// CHS_ALLOWED is NULL.
      /// </summary>
      public class ChipsSet
      {
        public Int64 ChipSetId { get; set; }
        public String Name { get; set; }
        public String IsoCode { get; set; }
        public ChipType Type { get; set; }
        public Boolean Allowed { get; set; }
      } // ChipsSet

      /// <summary>
      /// The chip set of the chip; null when the chip is in no set
      /// </summary>
      public static ChipsSet GetChipsSetByChip(Chips.Chip Chip)
      {
        // A null chip gives null, the same result as a chip in no set.
        if (Chip == null)
        {
          return null;
        }

        return GetChipsSetByChip(Chip.ChipId);
      } // GetChipsSetByChip

      /// <summary>
      /// A missing set row and a failed read both return null; in the failed case the exception is
      /// logged first.
      /// </summary>
      public static ChipsSet GetChipsSetByChip(Int64 ChipId)
      {
        StringBuilder _sb;
        ChipsSet _set;

        _sb = new StringBuilder();
        _sb.AppendLine("SELECT   TOP 1 CHS_CHIP_SET_ID          ");
        _sb.AppendLine("       , ISNULL(CHS_NAME, '')           ");
        _sb.AppendLine("       , CHS_ISO_CODE                   ");
        _sb.AppendLine("       , ISNULL(CHS_CHIP_TYPE, 0)       ");
        _sb.AppendLine("       , CHS_ALLOWED                    ");
        _sb.AppendLine("  FROM   CHIPS_SETS_CHIPS               ");
        // With the INNER JOIN, a set id that has no CHIPS_SETS row reads as no set. When the chip
        // belongs to several sets, TOP 1 returns one of them, and no ORDER BY decides which.
        _sb.AppendLine(" INNER   JOIN CHIPS_SETS ON CHS_CHIP_SET_ID = CSC_SET_ID ");
        _sb.AppendLine(" WHERE   CSC_CHIP_ID = @pChipId         ");

        try
        {
          using (DB_TRX _db_trx = new DB_TRX())
          {
            using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), _db_trx.SqlTransaction.Connection, _db_trx.SqlTransaction))
            {
              _sql_cmd.Parameters.Add("@pChipId", SqlDbType.BigInt).Value = ChipId;

              using (SqlDataReader _reader = _sql_cmd.ExecuteReader())
              {
                if (!_reader.Read())
                {
                  return null;
                }

                _set = new ChipsSet();
                _set.ChipSetId = Convert.ToInt64(_reader[0]);
                _set.Name = Convert.ToString(_reader[1]);
                _set.IsoCode = Convert.ToString(_reader[2]);
                _set.Type = (ChipType)Convert.ToInt32(_reader[3]);
                // Unlike Chip.Allowed, a NULL here means not allowed.
                _set.Allowed = !_reader.IsDBNull(4) && Convert.ToBoolean(_reader[4]);

                return _set;
              }
            }
          }
        }
        catch (Exception _ex)
        {
          Log.Exception(_ex);
        }

        return null;
      } // GetChipsSetByChip

      /// <summary>
      /// The currencies of the allowed chip sets of a gaming table, one row each: ISO_CODE, ORDEN (1, 2, ... by
      /// ISO code), MIN_BET and MAX_BET (GAMING_TABLE_BET of the table and currency, 0 when not set)
      /// </summary>
      public static DataTable GetCurrenciesAccepted(Int64 GamingTableId, SqlTransaction SqlTrx)
      {
        StringBuilder _sb;
        DataTable _table;

        // The GROUP BY gives one row per ISO code, so several allowed sets in one currency
        // collapse into one row, and MAX picks a single bet pair per code.
        _sb = new StringBuilder();
        _sb.AppendLine("SELECT   CHS_ISO_CODE                               AS ISO_CODE ");
        // The numbering runs after grouping; for example, two codes give ORDEN 1 and 2 in ISO code
        // order.
        _sb.AppendLine("       , ROW_NUMBER() OVER (ORDER BY CHS_ISO_CODE)  AS ORDEN    ");
        // ISNULL gives 0 to a currency with no GAMING_TABLE_BET row for the table, and CAST AS
        // MONEY makes both columns decimal in the DataTable.
        _sb.AppendLine("       , CAST(ISNULL(MAX(GTB_MIN_BET), 0) AS MONEY) AS MIN_BET  ");
        _sb.AppendLine("       , CAST(ISNULL(MAX(GTB_MAX_BET), 0) AS MONEY) AS MAX_BET  ");
        _sb.AppendLine("  FROM   GAMING_TABLE_CHIPS_SETS                                ");
        _sb.AppendLine(" INNER   JOIN CHIPS_SETS ON CHS_CHIP_SET_ID = GTCS_CHIPS_SET_ID ");
        _sb.AppendLine("  LEFT   JOIN GAMING_TABLE_BET ON GTB_GAMING_TABLE_ID = GTCS_GAMING_TABLE_ID ");
        _sb.AppendLine("                              AND GTB_ISO_CODE = CHS_ISO_CODE   ");
        _sb.AppendLine(" WHERE   GTCS_GAMING_TABLE_ID = @pGamingTableId                 ");
        // Sets not allowed, or with CHS_ALLOWED NULL, give no currency.
        _sb.AppendLine("   AND   CHS_ALLOWED = 1                                        ");
        _sb.AppendLine(" GROUP   BY CHS_ISO_CODE                                        ");

        _table = new DataTable("CURRENCIES_ACCEPTED");

        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _sql_cmd.Parameters.Add("@pGamingTableId", SqlDbType.BigInt).Value = GamingTableId;

          using (SqlDataAdapter _sql_da = new SqlDataAdapter(_sql_cmd))
          {
            // When the table has no allowed set, Fill still adds the four columns and leaves no
            // rows. Database errors reach the caller.
            _sql_da.Fill(_table);
          }
        }

        return _table;
      } // GetCurrenciesAccepted
    } // ChipsSets
  } // FeatureChips
}
