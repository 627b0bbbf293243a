/*
 * Works on the SERVICE_COMPONENTS table, whose rows are found by packet type. DB_ActivateComponent
 * reads the row's SC_ENABLE flag inside one transaction, sets it to 1 when it is 0 and commits,
 * and returns true when the component ends up enabled. DB_CheckInstalledWPK runs the
 * CheckInstalledWPK stored procedure, and the two message methods give log texts for the
 * SMIB_CONFIG and BIGINCREMENT packets.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using Bralavia.Database;
using Bralavia.Enums;
using Bralavia.Constants.Legacy;
using Bralavia.Logger;

namespace WELVOLIA.CommonExtended
{
  public class ServicesWPK
  {
    public static Boolean DB_CheckInstalledWPK()
    {
      try
      {
        using (DB_TRX _sql_trx = new DB_TRX())
        {
          using (SqlCommand _sqlcmd = new SqlCommand("CheckInstalledWPK", _sql_trx.SqlTransaction.Connection, _sql_trx.SqlTransaction))
          {
            _sqlcmd.CommandType = CommandType.StoredProcedure;

            // Nothing is read back from the procedure; the method returns true whenever it runs
            // without throwing.
            _sql_trx.ExecuteNonQuery(_sqlcmd);
          }
        }
      }
      catch (Exception _ex)
      {
        Log.Message(_ex.Message);
        return false;
      }

      return true;
    }

    public static Boolean DB_ActivateComponent(ENUM_TSV_PACKET TSV_PACKET)
    {

      try
      {
        using (DB_TRX db_trx = new DB_TRX(WGDB.DbConnection.ReadConn1))
        {
          // 1 means enabled, 0 disabled, -1 no matching row; -1 falls through to return false.
          int _is_enable = StatusComponent(db_trx, TSV_PACKET);

          if (_is_enable == 1)
          {
            return true;
          }

          if (_is_enable == 0)
          {
            if (EnableComponent(db_trx, TSV_PACKET))
            {
              // Commits only when exactly one row was updated; otherwise nothing is committed here
              // and false is returned.
              db_trx.Commit();
              Log.Message(GetMessageActiveComponet(TSV_PACKET));
              return true;
            }
          }
        }

        return false;
      }
      catch (Exception _ex)
      {
        Log.Error(_ex.Message);
        return false;
      }
    }

    public static String GetMessageActiveComponet(ENUM_TSV_PACKET TSV_PACKET)
    {
      string _message = "";

      switch (TSV_PACKET)
      {
        case ENUM_TSV_PACKET.SMIB_CONFIG:
          _message = "LPS: The LPSOperations component is already enabled in the SERVICE_COMPONENTS table"; 
          break;
        case ENUM_TSV_PACKET.BIGINCREMENT:
          _message = "DBVersion: The DBVersion component is already enabled in the SERVICE_COMPONENTS table";
          break;
        // Other packet types get an empty message.
        default:
          break;
      }

      return _message;
    }

    /// <summary>
    /// Gives the log text for a disabled or missing component; packet types other than these two
    /// get an empty string.
    /// </summary>
    public static String GetMessageIsDisabledComponet(ENUM_TSV_PACKET TSV_PACKET)
    {
      string _message = "";

      switch (TSV_PACKET)
      {
        case ENUM_TSV_PACKET.SMIB_CONFIG:
          _message = "LPS: LPSOperations component is disabled or does not exist in the SERVICE_COMPONENTS table";
          break;
        case ENUM_TSV_PACKET.BIGINCREMENT:
          _message = "DBVersion: DBVersion component is disabled or does not exist in the SERVICE_COMPONENTS table";
          break;
        default:
          break;
      }

      return _message;
    }

    private static Boolean EnableComponent(DB_TRX Trx, ENUM_TSV_PACKET TSV_PACKET)
    {
      using (SqlCommand _cmd = new SqlCommand(SetEnableComponent_Query(), Trx.SqlTransaction.Connection, Trx.SqlTransaction))
      {
        // The enum value is bound as a BigInt parameter, the same way in both queries.
        _cmd.Parameters.Add("@pTSV_PACKET_ID", SqlDbType.BigInt).Value = TSV_PACKET;

        if (_cmd.ExecuteNonQuery() == 1)
        {
          return true;
        }
      }

      return false;
    }

    private static int StatusComponent(DB_TRX Trx, ENUM_TSV_PACKET TSV_PACKET)
    {
      int _result = -1;

      using (SqlCommand _cmd = new SqlCommand(GetStatusComponent_Query(), Trx.SqlTransaction.Connection, Trx.SqlTransaction))
      {
        _cmd.Parameters.Add("@pTSV_PACKET_ID", SqlDbType.BigInt).Value = TSV_PACKET;

        using (SqlDataReader _rd = _cmd.ExecuteReader())
        {
          // Only the first returned row is read if several share the packet type.
          if (_rd.Read())
          {
            // SC_ENABLE is cast to bool, so a NULL value throws; DB_ActivateComponent catches
            // that, logs it and returns false.
            _result = (bool)_rd[0] ? 1 : 0;
            _rd.Close();
          }
        }

        return _result;
      }
    }

    private static String GetStatusComponent_Query()
    {
      StringBuilder _sb = new StringBuilder();
      _sb.AppendLine("     SELECT SC_ENABLE                         ");
      _sb.AppendLine("       FROM SERVICE_COMPONENTS                ");
      _sb.AppendLine("       WHERE SC_PACKET_TYPE = @pTSV_PACKET_ID ");

      return _sb.ToString();
    }

    private static String SetEnableComponent_Query()
    {
      StringBuilder _sb = new StringBuilder();
      _sb.AppendLine("    UPDATE SERVICE_COMPONENTS              ");
      _sb.AppendLine("       SET SC_ENABLE = 1                   ");
      _sb.AppendLine("    WHERE SC_PACKET_TYPE = @pTSV_PACKET_ID ");

      return _sb.ToString();
    }
  }
}
