using System;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using Bralavia.Logger;

namespace WELVOLIA.Common
{
  // TerminalStatusFlags: sets and clears the status bits a terminal keeps in its TERMINAL_STATUS row.
  public static partial class TerminalStatusFlags
  {
    // The bitmask columns of TERMINAL_STATUS
    public enum BITMASK_TYPE
    {
      Machine_status = 0
    } // BITMASK_TYPE

    // Bit positions within TS_MACHINE_FLAGS
    public enum MACHINE_STATUS_BIT_INDEX
    {
      MachineIllegalInAuthenticationMethod = 0
    } // MACHINE_STATUS_BIT_INDEX

    // The value of one bit of a bitmask
    private static Int32 GetBitmask(Int32 BitIndex)
    {
      if (BitIndex < 0 || BitIndex > 30)
      {
        throw new ArgumentOutOfRangeException("BitIndex");
      }

      return 1 << BitIndex;
    } // GetBitmask

    // The TERMINAL_STATUS column that holds a bitmask
    private static String GetColumnName(BITMASK_TYPE Type)
    {
      switch (Type)
      {
        case BITMASK_TYPE.Machine_status:
          return "TS_MACHINE_FLAGS";

        default:
          throw new ArgumentOutOfRangeException("Type");
      }
    } // GetColumnName

    public static Boolean DB_SetFlag(BITMASK_TYPE Type, Int32 TerminalId, Int32 BitIndex, SqlTransaction SqlTrx)
    {
      return DB_UpdateFlag(Type, TerminalId, BitIndex, true, SqlTrx);
    } // DB_SetFlag

    public static Boolean DB_UnsetFlag(BITMASK_TYPE Type, Int32 TerminalId, Int32 BitIndex, SqlTransaction SqlTrx)
    {
      return DB_UpdateFlag(Type, TerminalId, BitIndex, false, SqlTrx);
    } // DB_UnsetFlag

    // Sets or clears one bit; a terminal without a status row gets one when a bit is set
    private static Boolean DB_UpdateFlag(BITMASK_TYPE Type, Int32 TerminalId, Int32 BitIndex, Boolean Set, SqlTransaction SqlTrx)
    {
      StringBuilder _sql_txt;
      String _column;

      try
      {
        _column = GetColumnName(Type);

        _sql_txt = new StringBuilder();
        _sql_txt.AppendLine(" UPDATE   TERMINAL_STATUS ");
        if (Set)
        {
          _sql_txt.AppendLine("    SET   " + _column + " = ISNULL(" + _column + ", 0) | @pMask ");
        }
        else
        {
          _sql_txt.AppendLine("    SET   " + _column + " = ISNULL(" + _column + ", 0) & (~@pMask) ");
        }
        _sql_txt.AppendLine("  WHERE   TS_TERMINAL_ID = @pTerminalId ");

        if (Set)
        {
          _sql_txt.AppendLine(" IF @@ROWCOUNT = 0 ");
          _sql_txt.AppendLine("   INSERT INTO   TERMINAL_STATUS (TS_TERMINAL_ID, " + _column + ") ");
          _sql_txt.AppendLine("        VALUES   (@pTerminalId, @pMask) ");
        }

        using (SqlCommand _sql_cmd = new SqlCommand(_sql_txt.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _sql_cmd.Parameters.Add("@pTerminalId", SqlDbType.Int).Value = TerminalId;
          _sql_cmd.Parameters.Add("@pMask", SqlDbType.Int).Value = GetBitmask(BitIndex);

          _sql_cmd.ExecuteNonQuery();
        }

        return true;
      }
      catch (Exception _ex)
      {
        Log.Error("TerminalStatusFlags.DB_UpdateFlag. TerminalId: " + TerminalId + ", BitIndex: " + BitIndex);
        Log.Exception(_ex);
      }

      return false;
    } // DB_UpdateFlag
  } // TerminalStatusFlags
}
