/*
 * Holds one SAS meter reading per instance and, statically, three lookup tables that map meter
 * codes to how each meter is stored in SQL. The ticket, bill-in and bill-out tables are built
 * lazily on first request and then reused for the life of the process; each per-code lookup calls
 * its builder first, so the tables need no explicit initialization. Each descriptor carries a bill
 * denomination, whether the meter counts an amount or a quantity, the column and parameter names,
 * the SQL and CLR types, and an In flag. A separate helper moves denominated rows out of a meter
 * DataTable into a second table.
 */
using System;
using System.Collections.Generic;

namespace WELVOLIA.Common
{
  public class SAS_Meter
  {
    /// <summary>
    /// Single-code meters: 8 is the coin entry of the bill-in table and 9 the coin entry of the
    /// bill-out table.
    /// </summary>
    public const Int32 TOTAL_COINS_ACCEPTED_METER = 8;
    public const Int32 TOTAL_CREDITS_PAID_HOPPER_METER = 9;
    public const Int32 TOTAL_CREDITS_BILLS_DISPENSED_HOPPER_METER = 110;


    /// <summary>
    /// The bill-in table holds every code from MIN_BILL_METER to MAX_BILL_METER (64 to 87), the
    /// bill-out table every code from 111 to 120, and the ticket table the codes 128 to 133.
    /// </summary>
    public const Int32 MIN_TICKET_METER = 128;
    public const Int32 MAX_TICKET_METER = 139;
    public const Int32 MIN_BILL_METER = 64;
    public const Int32 MAX_BILL_METER = 87;
    public const Int32 MIN_BILL_OUT_METER = 111;
    public const Int32 MAX_BILL_OUT_METER = 120;
    public const Int32 TOTAL_CREDITS_BILLS_ACCEPTED_METER = 11;
    public Int32 Code;
    public Int32 GameId;
    public Decimal DenomCents;
    public Int64 Value;
    public Int64 MaxValue;
    public Boolean IgnoreDeltas;
    public Int64 SequenceId;
    public System.DateTime TimeOfProcess;

    public SAS_Meter()
    {
    }

    /// <summary>
    /// Leaves IgnoreDeltas false, SequenceId zero and TimeOfProcess at DateTime.MinValue; those
    /// must be set separately.
    /// </summary>
    public SAS_Meter(Int32 Code, Int32 GameId, Decimal Denomination, Int64 Value, Int64 MaxValue)
    {
      this.Code = Code;
      this.GameId = GameId;
      // The Denomination argument is stored unchanged in DenomCents; no unit conversion is
      // applied.
      DenomCents = Denomination;
      this.Value = Value;
      this.MaxValue = MaxValue;
    }

    /// <summary>
    /// Lazily built caches, null until the matching Get...MetersProperties call fills them; once
    /// built, the same instance is returned every time, so a caller that edits a returned
    /// dictionary changes it for every later caller.
    /// </summary>
    private static System.Collections.Generic.Dictionary<Int32, MeterProperties> m_bills_meters_properties;

    private static System.Collections.Generic.Dictionary<Int32, MeterProperties> m_tickets_meters_properties;

    private static System.Collections.Generic.Dictionary<Int32, MeterProperties> m_bills_out_meters_properties;

    public static Dictionary<Int32, MeterProperties> GetTicketsMetersProperties()
    {
      // Return the cached table once built; otherwise fill it with the six ticket meters,
      // alternating an amount entry stored as Money/Decimal and a count entry stored as
      // BigInt/Int64.
      if (m_tickets_meters_properties != null)
      {
        return m_tickets_meters_properties;
      }
      m_tickets_meters_properties = new System.Collections.Generic.Dictionary<Int32, MeterProperties>();
      // Ticket entries use denomination zero and the six-argument constructor, so In is true.
      m_tickets_meters_properties.Add(MIN_TICKET_METER, new MeterProperties(System.Decimal.Zero, METER_TYPE.AMOUNT, "MCM_CASHABLE_AMOUNT", "@pCashableAmount", System.Data.SqlDbType.Money, System.Type.GetType("System.Decimal")));
      m_tickets_meters_properties.Add(129, new MeterProperties(System.Decimal.Zero, METER_TYPE.QUANTITY, "MCM_CASHABLE_NUM", "@pCashableNum", System.Data.SqlDbType.BigInt, System.Type.GetType("System.Int64")));
      m_tickets_meters_properties.Add(130, new MeterProperties(System.Decimal.Zero, METER_TYPE.AMOUNT, "MCM_PROMO_NR_AMOUNT", "@pPromoNRAmount", System.Data.SqlDbType.Money, System.Type.GetType("System.Decimal")));
      m_tickets_meters_properties.Add(131, new MeterProperties(System.Decimal.Zero, METER_TYPE.QUANTITY, "MCM_PROMO_NR_NUM", "@pPromoNRNum", System.Data.SqlDbType.BigInt, System.Type.GetType("System.Int64")));
      m_tickets_meters_properties.Add(132, new MeterProperties(System.Decimal.Zero, METER_TYPE.AMOUNT, "MCM_PROMO_RE_AMOUNT", "@pPromoREAmount", System.Data.SqlDbType.Money, System.Type.GetType("System.Decimal")));
      m_tickets_meters_properties.Add(133, new MeterProperties(System.Decimal.Zero, METER_TYPE.QUANTITY, "MCM_PROMO_RE_NUM", "@pPromoRENum", System.Data.SqlDbType.BigInt, System.Type.GetType("System.Int64")));
      return m_tickets_meters_properties;
    }

    public static Dictionary<Int32, MeterProperties> GetBillsMetersProperties()
    {
      if (m_bills_meters_properties != null)
      {
        return m_bills_meters_properties;
      }

      m_bills_meters_properties = new System.Collections.Generic.Dictionary<Int32, MeterProperties>();

      // The coin meter is an amount with denomination zero; each code from 64 to 87 counts bills
      // of one face value, with Denomination set to that value, so code 70 counts bills of 50 and
      // MAX_BILL_METER bills of 1000000.
      m_bills_meters_properties.Add(TOTAL_COINS_ACCEPTED_METER, new MeterProperties(System.Decimal.Zero, METER_TYPE.AMOUNT, "MCM_TOTAL_COIN_AMOUNT", "@pTotalCoins", System.Data.SqlDbType.Money, System.Type.GetType("System.Decimal")));
      // Bill counts are stored as Int/Int32, unlike the Int64 ticket counts.
      m_bills_meters_properties.Add(MIN_BILL_METER, new MeterProperties(System.Decimal.One, METER_TYPE.QUANTITY, "MCM_1_BILL_NUM", "@p1BillNum", System.Data.SqlDbType.Int, System.Type.GetType("System.Int32")));
      m_bills_meters_properties.Add(65, new MeterProperties(new System.Decimal(2), METER_TYPE.QUANTITY, "MCM_2_BILL_NUM", "@p2BillNum", System.Data.SqlDbType.Int, System.Type.GetType("System.Int32")));
      m_bills_meters_properties.Add(66, new MeterProperties(new System.Decimal(5), METER_TYPE.QUANTITY, "MCM_5_BILL_NUM", "@p5BillNum", System.Data.SqlDbType.Int, System.Type.GetType("System.Int32")));
      m_bills_meters_properties.Add(67, new MeterProperties(new System.Decimal(10), METER_TYPE.QUANTITY, "MCM_10_BILL_NUM", "@p10BillNum", System.Data.SqlDbType.Int, System.Type.GetType("System.Int32")));
      m_bills_meters_properties.Add(68, new MeterProperties(new System.Decimal(20), METER_TYPE.QUANTITY, "MCM_20_BILL_NUM", "@p20BillNum", System.Data.SqlDbType.Int, System.Type.GetType("System.Int32")));
      m_bills_meters_properties.Add(69, new MeterProperties(new System.Decimal(25), METER_TYPE.QUANTITY, "MCM_25_BILL_NUM", "@p25BillNum", System.Data.SqlDbType.Int, System.Type.GetType("System.Int32")));
      m_bills_meters_properties.Add(70, new MeterProperties(new System.Decimal(50), METER_TYPE.QUANTITY, "MCM_50_BILL_NUM", "@p50BillNum", System.Data.SqlDbType.Int, System.Type.GetType("System.Int32")));
      m_bills_meters_properties.Add(71, new MeterProperties(new System.Decimal(100), METER_TYPE.QUANTITY, "MCM_100_BILL_NUM", "@p100BillNum", System.Data.SqlDbType.Int, System.Type.GetType("System.Int32")));
      m_bills_meters_properties.Add(72, new MeterProperties(new System.Decimal(200), METER_TYPE.QUANTITY, "MCM_200_BILL_NUM", "@p200BillNum", System.Data.SqlDbType.Int, System.Type.GetType("System.Int32")));
      m_bills_meters_properties.Add(73, new MeterProperties(new System.Decimal(250), METER_TYPE.QUANTITY, "MCM_250_BILL_NUM", "@p250BillNum", System.Data.SqlDbType.Int, System.Type.GetType("System.Int32")));
      m_bills_meters_properties.Add(74, new MeterProperties(new System.Decimal(500), METER_TYPE.QUANTITY, "MCM_500_BILL_NUM", "@p500BillNum", System.Data.SqlDbType.Int, System.Type.GetType("System.Int32")));
      m_bills_meters_properties.Add(75, new MeterProperties(new System.Decimal(1000), METER_TYPE.QUANTITY, "MCM_1000_BILL_NUM", "@p1000BillNum", System.Data.SqlDbType.Int, System.Type.GetType("System.Int32")));
      m_bills_meters_properties.Add(76, new MeterProperties(new System.Decimal(2000), METER_TYPE.QUANTITY, "MCM_2000_BILL_NUM", "@p2000BillNum", System.Data.SqlDbType.Int, System.Type.GetType("System.Int32")));
      m_bills_meters_properties.Add(77, new MeterProperties(new System.Decimal(2500), METER_TYPE.QUANTITY, "MCM_2500_BILL_NUM", "@p2500BillNum", System.Data.SqlDbType.Int, System.Type.GetType("System.Int32")));
      m_bills_meters_properties.Add(78, new MeterProperties(new System.Decimal(5000), METER_TYPE.QUANTITY, "MCM_5000_BILL_NUM", "@p5000BillNum", System.Data.SqlDbType.Int, System.Type.GetType("System.Int32")));
      m_bills_meters_properties.Add(79, new MeterProperties(new System.Decimal(10000), METER_TYPE.QUANTITY, "MCM_10000_BILL_NUM", "@p10000BillNum", System.Data.SqlDbType.Int, System.Type.GetType("System.Int32")));
      m_bills_meters_properties.Add(80, new MeterProperties(new System.Decimal(20000), METER_TYPE.QUANTITY, "MCM_20000_BILL_NUM", "@p20000BillNum", System.Data.SqlDbType.Int, System.Type.GetType("System.Int32")));
      m_bills_meters_properties.Add(81, new MeterProperties(new System.Decimal(25000), METER_TYPE.QUANTITY, "MCM_25000_BILL_NUM", "@p25000BillNum", System.Data.SqlDbType.Int, System.Type.GetType("System.Int32")));
      m_bills_meters_properties.Add(82, new MeterProperties(new System.Decimal(50000), METER_TYPE.QUANTITY, "MCM_50000_BILL_NUM", "@p50000BillNum", System.Data.SqlDbType.Int, System.Type.GetType("System.Int32")));
      m_bills_meters_properties.Add(83, new MeterProperties(new System.Decimal(100000), METER_TYPE.QUANTITY, "MCM_100000_BILL_NUM", "@p100000BillNum", System.Data.SqlDbType.Int, System.Type.GetType("System.Int32")));
      m_bills_meters_properties.Add(84, new MeterProperties(new System.Decimal(200000), METER_TYPE.QUANTITY, "MCM_200000_BILL_NUM", "@p200000BillNum", System.Data.SqlDbType.Int, System.Type.GetType("System.Int32")));
      m_bills_meters_properties.Add(85, new MeterProperties(new System.Decimal(250000), METER_TYPE.QUANTITY, "MCM_250000_BILL_NUM", "@p250000BillNum", System.Data.SqlDbType.Int, System.Type.GetType("System.Int32")));
      m_bills_meters_properties.Add(86, new MeterProperties(new System.Decimal(500000), METER_TYPE.QUANTITY, "MCM_500000_BILL_NUM", "@p500000BillNum", System.Data.SqlDbType.Int, System.Type.GetType("System.Int32")));
      m_bills_meters_properties.Add(MAX_BILL_METER, new MeterProperties(new System.Decimal(1000000), METER_TYPE.QUANTITY, "MCM_1000000_BILL_NUM", "@p1000000BillNum", System.Data.SqlDbType.Int, System.Type.GetType("System.Int32")));

      return m_bills_meters_properties;
    }

    public static MeterProperties GetBillsMeterProperties(Int32 MeterCode)
    {
      // Called only for its side effect of building the table, so the lookup below never sees a
      // null dictionary. Any code not in the bill-in table, including the ticket and bill-out
      // codes, returns null.
      GetBillsMetersProperties();

      if (m_bills_meters_properties.ContainsKey(MeterCode))
      {
        return m_bills_meters_properties[MeterCode];
      }

      return null;
    }

    public static Dictionary<Int32, MeterProperties> GetBillsOutMetersProperties()
    {
      if (m_bills_out_meters_properties != null)
      {
        return m_bills_out_meters_properties;
      }

      m_bills_out_meters_properties = new System.Collections.Generic.Dictionary<Int32, MeterProperties>();

      // Bill-out entries pass In as false; the codes 111 to 120 carry the denominations 1, 2, 5,
      // 10, 20, 50, 100, 200, 500 and 1000.
      m_bills_out_meters_properties.Add(TOTAL_CREDITS_PAID_HOPPER_METER, new MeterProperties(System.Decimal.Zero, METER_TYPE.AMOUNT, "MCMO_TOTAL_COIN_AMOUNT", "@pTotalCoins", System.Data.SqlDbType.Money, System.Type.GetType("System.Decimal"), false));
      m_bills_out_meters_properties.Add(MIN_BILL_OUT_METER, new MeterProperties(System.Decimal.One, METER_TYPE.QUANTITY, "MCMO_1_BILL_NUM", "@p1BillNum", System.Data.SqlDbType.Int, System.Type.GetType("System.Int32"), false));
      m_bills_out_meters_properties.Add(112, new MeterProperties(new System.Decimal(2), METER_TYPE.QUANTITY, "MCMO_2_BILL_NUM", "@p2BillNum", System.Data.SqlDbType.Int, System.Type.GetType("System.Int32"), false));
      m_bills_out_meters_properties.Add(113, new MeterProperties(new System.Decimal(5), METER_TYPE.QUANTITY, "MCMO_5_BILL_NUM", "@p5BillNum", System.Data.SqlDbType.Int, System.Type.GetType("System.Int32"), false));
      m_bills_out_meters_properties.Add(114, new MeterProperties(new System.Decimal(10), METER_TYPE.QUANTITY, "MCMO_10_BILL_NUM", "@p10BillNum", System.Data.SqlDbType.Int, System.Type.GetType("System.Int32"), false));
      m_bills_out_meters_properties.Add(115, new MeterProperties(new System.Decimal(20), METER_TYPE.QUANTITY, "MCMO_20_BILL_NUM", "@p20BillNum", System.Data.SqlDbType.Int, System.Type.GetType("System.Int32"), false));
      m_bills_out_meters_properties.Add(116, new MeterProperties(new System.Decimal(50), METER_TYPE.QUANTITY, "MCMO_50_BILL_NUM", "@p50BillNum", System.Data.SqlDbType.Int, System.Type.GetType("System.Int32"), false));
      m_bills_out_meters_properties.Add(117, new MeterProperties(new System.Decimal(100), METER_TYPE.QUANTITY, "MCMO_100_BILL_NUM", "@p100BillNum", System.Data.SqlDbType.Int, System.Type.GetType("System.Int32"), false));
      m_bills_out_meters_properties.Add(118, new MeterProperties(new System.Decimal(200), METER_TYPE.QUANTITY, "MCMO_200_BILL_NUM", "@p200BillNum", System.Data.SqlDbType.Int, System.Type.GetType("System.Int32"), false));
      m_bills_out_meters_properties.Add(119, new MeterProperties(new System.Decimal(500), METER_TYPE.QUANTITY, "MCMO_500_BILL_NUM", "@p500BillNum", System.Data.SqlDbType.Int, System.Type.GetType("System.Int32"), false));
      m_bills_out_meters_properties.Add(MAX_BILL_OUT_METER, new MeterProperties(new System.Decimal(1000), METER_TYPE.QUANTITY, "MCMO_1000_BILL_NUM", "@p1000BillNum", System.Data.SqlDbType.Int, System.Type.GetType("System.Int32"), false));


      return m_bills_out_meters_properties;
    }

    public static MeterProperties GetBillsOutMeterProperties(Int32 MeterCode)
    {
      // Builds the bill-out table if needed, then returns null for any code outside it, such as
      // the bill-in code 64.
      GetBillsOutMetersProperties();

      if (m_bills_out_meters_properties.ContainsKey(MeterCode))
      {
        return m_bills_out_meters_properties[MeterCode];
      }

      return null;
    }

    // Get the Ticket Meters Properties

    public static MeterProperties GetTicketsMeterProperties(Int32 MeterCode)
    {
      // Builds the ticket table if needed; any code other than the six ticket keys returns null.
      GetTicketsMetersProperties();

      if (m_tickets_meters_properties.ContainsKey(MeterCode))
      {
        return m_tickets_meters_properties[MeterCode];
      }

      return null;
    }

    // Get the denomination of a bill by its meter code

    public static Decimal GetBillDenomination(Int32 MeterCode)
    {
      // Zero comes back both for an unknown code and for the coin meter 8, whose denomination is
      // zero, so the result alone cannot tell them apart. Example: 70 gives 50, 64 gives 1, and
      // 111 gives zero because bill-out codes live in the other table.
      GetBillsMetersProperties();

      if (m_bills_meters_properties.ContainsKey(MeterCode))
      {
        return m_bills_meters_properties[MeterCode].Denomination;
      }

      return System.Decimal.Zero;
    }

    /// <summary>
    /// Moves the rows with a denomination out of SasMeters, keeping in SasMetersDenom those with a delta value
    /// </summary>
    public static Boolean SplitDTMachineDenomMetersWithValue(ref System.Data.DataTable SasMeters, ref System.Data.DataTable SasMetersDenom)
    {
      Boolean _changed;
      System.Data.DataRow _row;

      _changed = false;

      // A table with no columns is replaced by a schema copy of SasMeters (Clone copies structure,
      // not rows), and because the parameter is ref the caller receives the new table. A table
      // that already has columns is reused and must match SasMeters column for column, since rows
      // are added from ItemArray.
      if (SasMetersDenom.Columns.Count == 0)
      {
        SasMetersDenom = SasMeters.Clone();
      }
      // Rows from an earlier call are discarded, so the output reflects only this call.
      SasMetersDenom.Rows.Clear();

      try
      {

        // Delete on an Added row removes it at once, while other rows stay in place as Deleted
        // until AcceptChanges runs. For Added rows, the index is stepped back after that removal,
        // so the row that shifts into its place is still visited.
        for (Int32 _idx_row = 0; _idx_row < SasMeters.Rows.Count; _idx_row++)
        {
          // Example: rows X (denomination 0), Y (denomination 5, delta 3) and Z (denomination 5,
          // delta 0); X stays, Y is copied and deleted, Z is deleted without a copy, so SasMeters
          // ends with X and SasMetersDenom with Y.
          _row = SasMeters.Rows[_idx_row];
          // Both casts unbox the cell, so TSM_DENOMINATION must hold a Decimal and TSM_DELTA_VALUE
          // an Int64; a DBNull or another type throws and ends in the catch with both tables
          // partly processed. A row already in Deleted state before the call also throws when
          // read.
          if ((Decimal)_row["TSM_DENOMINATION"] != System.Decimal.Zero)
          {
                if ((Int64)_row["TSM_DELTA_VALUE"] != 0) 
            {
              // ItemArray copies the values into a new row, so the copy is independent of the row
              // deleted next.
              SasMetersDenom.Rows.Add(_row.ItemArray);

            }
            _row.Delete();
            if (_row.RowState == System.Data.DataRowState.Detached)
            {
              _idx_row--;
            }
            // Any denominated row marks the table as changed, whether or not it was copied.
            _changed = true;
          }
        }

        // AcceptChanges removes rows left in Deleted state and also marks every remaining row
        // Unchanged, so pending Added or Modified states in SasMeters are lost; when nothing was
        // deleted it is skipped and those states stay intact.
        if (_changed)
        {
          SasMeters.AcceptChanges();
        }

        // True means the split finished, including the case where no row had a denomination.
        return true;
      }

      catch (Exception exc)
      {
        // The exception is logged and reported as false, not rethrown; AcceptChanges is not
        // reached, so rows deleted so far that were not Added remain in SasMeters in Deleted
        // state.
        Bralavia.Logger.Log.Exception(exc);
      }

      return false;
    }

    #region "Enums"

    /// <summary>
    /// Numbered from 2, so the default value 0 and the value 1 match no named member.
    /// </summary>
    public enum ENUM_METERS_TYPE
    {
      BILLS_AND_TICKETS = 2,
      ALL = 3,
      // The two meter queries of 006 CommonA.SAS_Meter.GetSasMeters; no SQL or comment gives their numbers
      BOTH = 4,
      PRE_METERS = 5,
    }

    /// <summary>
    /// As flags the values can be combined, but every table entry above uses exactly one of them.
    /// </summary>
    [Flags]
    public enum METER_TYPE
    {
      AMOUNT = 0x01,
      QUANTITY = 0x02,
    }

    #endregion

    #region "SubClasses"

    /// <summary>
    /// Describes how one meter code is stored: the face value for bill counts (zero otherwise),
    /// whether it is an amount or a count, the SQL column and parameter names, and the SQL and CLR
    /// types for the value.
    /// </summary>
    public class MeterProperties
    {

      public Decimal Denomination;
      public METER_TYPE MeterType;
      public String SqlColumn;
      public String SqlParameter;
      public System.Data.SqlDbType SqlType;
      public Type SystemType;
      /// <summary>
      /// True for the bill-in and ticket entries above, false for the bill-out entries.
      /// </summary>
      public Boolean In;

      public MeterProperties(Decimal Denomination, METER_TYPE MeterType, String SqlColumn, String SqlParameter, System.Data.SqlDbType SqlType, Type SystemType, Boolean In)
      {
        this.Denomination = Denomination;
        this.MeterType = MeterType;
        this.SqlColumn = SqlColumn;
        this.SqlParameter = SqlParameter;
        this.SqlType = SqlType;
        this.SystemType = SystemType;
        this.In = In;

      }

      /// <summary>
      /// Shorter overload whose entries default In to true.
      /// </summary>
      public MeterProperties(Decimal Denomination, METER_TYPE MeterType, String SqlColumn, String SqlParameter, System.Data.SqlDbType SqlType, Type SystemType)
      {
        this.Denomination = Denomination;
        this.MeterType = MeterType;
        this.SqlColumn = SqlColumn;
        this.SqlParameter = SqlParameter;
        this.SqlType = SqlType;
        this.SystemType = SystemType;
        this.In = true;

      }

    }

    #endregion
  }

}
