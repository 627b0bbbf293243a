// FeatureChips.Chips (part of FeatureChips): the chips of the CHIPS table, with their chip set
// (CHIPS_SETS_CHIPS) and their stock (CHIPS_STOCK), looked up by chip id.
using System;
using System.Collections.Generic;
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
    /// Single-chip lookups by id. The overload without a transaction opens its own DB_TRX; the one
    /// with a transaction runs on the caller's transaction.
    /// </summary>
    public static class Chips
    {
      /// <summary>
      /// One chip as GetChip builds it. ChipSetId and Stock are 0 when the chip has no set row or
      /// no stock row, and Name and Drawing are empty when NULL.
      /// </summary>
      public class Chip
      {
        public Int64 ChipId { get; set; }
        public Int64 ChipSetId { get; set; }
        public String IsoCode { get; set; }
        public Decimal Denomination { get; set; }
        public ChipType Type { get; set; }
        public String Name { get; set; }
        public String Drawing { get; set; }
        public Int32 Color { get; set; }
        public Boolean Allowed { get; set; }
        public Int32 Stock { get; set; }

        // Keeps chip-id keys in ascending order
        public class SortComparer : IComparer<Int64>
        {
          /// <summary>
          /// Plain ascending order of the ids. For example, Compare(3, 7) is negative and
          /// Compare(7, 7) is 0.
          /// </summary>
          public Int32 Compare(Int64 X, Int64 Y)
          {
            return X.CompareTo(Y);
          } // Compare
        } // SortComparer
      } // Chip

      /// <summary>
      /// True when the CHIPS table holds the chip
      /// </summary>
      public static Boolean ContainsKey(Int64 ChipId)
      {
        // Costs a full chip read. A read that throws has already been logged by GetChip and comes
        // back as false, the same as a chip that does not exist.
        return GetChip(ChipId) != null;
      } // ContainsKey

      /// <summary>
      /// The chip with its chip set and its stock units; null when the chip does not exist or can't be read
      /// </summary>
      public static Chip GetChip(Int64 ChipId)
      {
        // Any exception, whether from opening the transaction or from the query, is logged and
        // turned into null, so null does not always mean the chip is missing.
        try
        {
          using (DB_TRX _db_trx = new DB_TRX())
          {
            return GetChip(ChipId, _db_trx.SqlTransaction);
          }
        }
        catch (Exception _ex)
        {
          Log.Exception(_ex);
        }

        return null;
      } // GetChip

      /// <summary>
      /// Runs on the caller's transaction and does not catch exceptions;
      /// ChipsOperation.ReadChipsUnits calls it this way inside its own transaction.
      /// </summary>
      public static Chip GetChip(Int64 ChipId, SqlTransaction SqlTrx)
      {
        StringBuilder _sb;
        Chip _chip;

        _sb = new StringBuilder();
        _sb.AppendLine("SELECT   TOP 1 CH_CHIP_ID                     ");
        _sb.AppendLine("       , ISNULL(CSC_SET_ID, 0)                ");
        _sb.AppendLine("       , CH_ISO_CODE                          ");
        _sb.AppendLine("       , CH_DENOMINATION                      ");
        _sb.AppendLine("       , CH_CHIP_TYPE                         ");
        _sb.AppendLine("       , ISNULL(CH_NAME, '')                  ");
        _sb.AppendLine("       , ISNULL(CH_DRAWING, '')               ");
        _sb.AppendLine("       , ISNULL(CH_COLOR, 0)                  ");
        _sb.AppendLine("       , CH_ALLOWED                           ");
        _sb.AppendLine("       , ISNULL(CHSK_QUANTITY, 0)             ");
        _sb.AppendLine("  FROM   CHIPS                                ");
        // The LEFT JOINs keep a chip that has no set or stock row. When the chip has several set
        // or stock rows, TOP 1 keeps one of them, and no ORDER BY decides which.
        _sb.AppendLine("  LEFT   JOIN CHIPS_SETS_CHIPS ON CSC_CHIP_ID = CH_CHIP_ID ");
        _sb.AppendLine("  LEFT   JOIN CHIPS_STOCK ON CHSK_CHIP_ID = CH_CHIP_ID     ");
        _sb.AppendLine(" WHERE   CH_CHIP_ID = @pChipId                ");

        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _sql_cmd.Parameters.Add("@pChipId", SqlDbType.BigInt).Value = ChipId;

          using (SqlDataReader _reader = _sql_cmd.ExecuteReader())
          {
            if (!_reader.Read())
            {
              return null;
            }

            _chip = new Chip();
            _chip.ChipId = Convert.ToInt64(_reader[0]);
            _chip.ChipSetId = Convert.ToInt64(_reader[1]);
            _chip.IsoCode = Convert.ToString(_reader[2]);
            _chip.Denomination = Convert.ToDecimal(_reader[3]);
            _chip.Type = (ChipType)Convert.ToInt32(_reader[4]);
            _chip.Name = Convert.ToString(_reader[5]);
            _chip.Drawing = Convert.ToString(_reader[6]);
            _chip.Color = Convert.ToInt32(_reader[7]);
            // A NULL CH_ALLOWED counts as allowed; ChipsSets reads a NULL CHS_ALLOWED the other
            // way.
            _chip.Allowed = _reader.IsDBNull(8) || Convert.ToBoolean(_reader[8]);
            _chip.Stock = Convert.ToInt32(_reader[9]);

            return _chip;
          }
        }
      } // GetChip
    } // Chips
  } // FeatureChips
}
