/*
 * Reads one TERMINALS row, joined to its bank and area, into a TerminalInfo. Each public reader
 * passes ReadTerminalInfo a WHERE piece and a delegate that binds that piece's parameters to the
 * shared SELECT. The other methods read single columns, link or unlink a terminal's current play
 * session, build the game meters stored procedure command, test SAS flag bits and form a venue's
 * general-param group key. The database methods run on the caller's transaction through
 * Trx.Connection. Those with a try block log any exception and return false instead of throwing.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using Bralavia.Logger;

namespace WELVOLIA.Common
{
  // Terminal: reads a terminal of TERMINALS (with its bank, area and provider) and keeps its session fields.
  public static class Terminal
  {
    // TerminalInfo: one terminal as the session, ticket and meter code sees it.
    public class TerminalInfo
    {
      public Int32 TerminalId;
      public String Name;
      public String ExternalId;
      public TerminalTypes TerminalType;
      public TerminalStatus Status;
      public Boolean Blocked;
      /// <summary>
      /// TE_PROV_ID, or 0 when that column is NULL.
      /// </summary>
      public Int32 ProviderId;
      public String ProviderName;
      public String CurrencyCode;
      /// <summary>
      /// 0 when TE_CURRENT_PLAY_SESSION_ID is NULL, meaning no session is linked.
      /// </summary>
      public Int64 CurrentPlaySessionId;
      public Int64 CurrentAccountId;
      public Int32 SASFlags;
      public Int32 BankId;
      public String BankName;
      /// <summary>
      /// BK_AREA_ID, or 0 when the terminal has no bank or the bank has no area, since both joins
      /// are LEFT joins.
      /// </summary>
      public Int32 AreaId;
      // The area of the terminal's bank (BK_AREA_ID) under the name MobiBank/MobileBank.cs reads.
      public Int32 BankAreaId { get { return AreaId; } }
      public String AreaName;
      /// <summary>
      /// 0 when there is no area or the area has no venue. GetGroupKey then returns the plain
      /// group.
      /// </summary>
      public Int32 VenueId;
      /// <summary>
      /// FloorId, Position and MachineId are null for a NULL column; otherwise they hold the
      /// column's text, whatever its SQL type.
      /// </summary>
      public String FloorId;
      public String Position;
      public String MachineId;
      /// <summary>
      /// TE_TITO_HOST_ID, with 0 for NULL. Trx_LoadTerminalInfoWithParams treats 0 as unset and
      /// fills it from the general params.
      /// </summary>
      public Int32 HostId;
      public Decimal PvPointsMultiplier;  // not read: no provider column for it in the library's SQL
      public Boolean PvSiteJackpot;  // not read: no provider column for it in the library's SQL
    } // TerminalInfo

    // CreditsPlayMode: the order in which a play spends the account's credits (MultiPromos.Trx_UpdatePlayedAndWon).
    public enum CreditsPlayMode
    {
      NotRedeemableLast = 0,
      PromotionalsFirst = 1
    } // CreditsPlayMode

    /// <summary>
    /// The LEFT JOINs keep a terminal that has no bank or area, leaving BK_NAME and AR_NAME null.
    /// Callers append their WHERE piece straight onto this text, so each piece starts with a space.
    /// There is no ORDER BY.
    /// </summary>
    private const String SQL_SELECT_TERMINAL_INFO =
        "   SELECT   TE_TERMINAL_ID                                         "
      + "          , TE_NAME                                                "
      + "          , TE_EXTERNAL_ID                                         "
      + "          , TE_TERMINAL_TYPE                                       "
      + "          , TE_STATUS                                              "
      + "          , ISNULL(TE_BLOCKED, 0)              AS TE_BLOCKED       "
      + "          , ISNULL(TE_PROV_ID, 0)              AS TE_PROV_ID       "
      + "          , TE_PROVIDER_ID                                         "
      + "          , TE_ISO_CODE                                            "
      + "          , ISNULL(TE_CURRENT_PLAY_SESSION_ID, 0) AS TE_CURRENT_PLAY_SESSION_ID "
      + "          , ISNULL(TE_CURRENT_ACCOUNT_ID, 0)   AS TE_CURRENT_ACCOUNT_ID "
      + "          , ISNULL(TE_SAS_FLAGS, 0)            AS TE_SAS_FLAGS     "
      + "          , ISNULL(TE_BANK_ID, 0)              AS TE_BANK_ID       "
      + "          , BK_NAME                                                "
      + "          , ISNULL(BK_AREA_ID, 0)              AS BK_AREA_ID       "
      + "          , AR_NAME                                                "
      + "          , ISNULL(AR_VENUE_ID, 0)             AS AR_VENUE_ID      "
      + "          , TE_FLOOR_ID                                            "
      + "          , TE_POSITION                                            "
      + "          , TE_MACHINE_ID                                          "
      + "          , ISNULL(TE_TITO_HOST_ID, 0)         AS TE_TITO_HOST_ID  "
      + "     FROM   TERMINALS                                              "
      + "LEFT JOIN   BANKS     ON BK_BANK_ID = TE_BANK_ID                   "
      + "LEFT JOIN   AREAS     ON AR_AREA_ID = BK_AREA_ID                   ";

    //------------------------------------------------------------------------------
    // PURPOSE: Reads a terminal by its id.
    //
    public static Boolean Trx_GetTerminalInfo(Int32 TerminalId, out TerminalInfo Info, SqlTransaction Trx)
    {
      // ReadTerminalInfo calls this delegate after it builds the command and before it executes
      // it, so @pTerminalId is bound in time.
      return ReadTerminalInfo(" WHERE TE_TERMINAL_ID = @pTerminalId ", delegate(SqlCommand Cmd)
      {
        Cmd.Parameters.Add("@pTerminalId", SqlDbType.Int).Value = TerminalId;
      }, out Info, Trx);
    } // Trx_GetTerminalInfo

    //------------------------------------------------------------------------------
    // PURPOSE: Reads a terminal by its name.
    //
    public static Boolean Trx_GetTerminalInfo(String TerminalName, out TerminalInfo Info, SqlTransaction Trx)
    {
      return ReadTerminalInfo(" WHERE TE_NAME = @pName ", delegate(SqlCommand Cmd)
      {
        Cmd.Parameters.Add("@pName", SqlDbType.NVarChar, 50).Value = TerminalName;
      }, out Info, Trx);
    } // Trx_GetTerminalInfo

    //------------------------------------------------------------------------------
    // PURPOSE: Reads a 3GS machine by vendor, serial number and machine number.
    //
    public static Boolean Trx_GetTerminalInfo(String VendorId, String SerialNumber, Int32 MachineNumber, out TerminalInfo Info, SqlTransaction Trx)
    {
      // TE_TERMINAL_TYPE is fixed to T3GS, so a non-3GS terminal with the same vendor and serial
      // number is not found.
      return ReadTerminalInfo(" WHERE TE_VENDOR_ID = @pVendorId AND TE_SERIAL_NUMBER = @pSerialNumber AND TE_MACHINE_ID = @pMachineId AND TE_TERMINAL_TYPE = @pTerminalType ", delegate(SqlCommand Cmd)
      {
        Cmd.Parameters.Add("@pVendorId", SqlDbType.NVarChar, 50).Value = VendorId;
        Cmd.Parameters.Add("@pSerialNumber", SqlDbType.NVarChar, 50).Value = SerialNumber;
        // TE_MACHINE_ID is matched as text, so the number is sent as its string; machine 7 is sent
        // as "7".
        Cmd.Parameters.Add("@pMachineId", SqlDbType.NVarChar, 50).Value = MachineNumber.ToString();
        Cmd.Parameters.Add("@pTerminalType", SqlDbType.Int).Value = (Int32)TerminalTypes.T3GS;
      }, out Info, Trx);
    } // Trx_GetTerminalInfo

    //------------------------------------------------------------------------------
    // PURPOSE: Reads a terminal by its external id.
    //
    public static Boolean Trx_GetTerminalInfoByExternalId(String ExternalId, out TerminalInfo Info, SqlTransaction Trx)
    {
      return ReadTerminalInfo(" WHERE TE_EXTERNAL_ID = @pExternalId ", delegate(SqlCommand Cmd)
      {
        Cmd.Parameters.Add("@pExternalId", SqlDbType.NVarChar, 50).Value = ExternalId;
      }, out Info, Trx);
    } // Trx_GetTerminalInfoByExternalId

    //------------------------------------------------------------------------------
    // PURPOSE: Reads a terminal by its id and the TITO parameters of its venue (host id and group).
    //
    public static Boolean Trx_LoadTerminalInfoWithParams(Int32 TerminalId, out TerminalInfo Info, SqlTransaction Trx)
    {
      // On false, Info is left null or partly filled, as ReadTerminalInfo leaves it.
      if (!Trx_GetTerminalInfo(TerminalId, out Info, Trx))
      {
        return false;
      }

      // A host id of 0 falls back to "Tickets.HostId" in the venue's TITO group, with a default of
      // 0. For venue 3 the group is "TITO.Venue3"; without a venue it is "TITO".
      if (Info.HostId == 0)
      {
        Info.HostId = GeneralParam.GetInt32(GetGroupKey(Info.VenueId, "TITO"), "Tickets.HostId", 0);
      }

      return true;
    } // Trx_LoadTerminalInfoWithParams

    //------------------------------------------------------------------------------
    // PURPOSE: Reads the terminal type of a terminal.
    //
    public static Boolean Trx_GetTerminalType(Int32 TerminalId, SqlTransaction Trx, out TerminalTypes Type)
    {
      Object _obj;

      // Type stays UNKNOWN on every false return.
      Type = TerminalTypes.UNKNOWN;

      try
      {
        using (SqlCommand _cmd = new SqlCommand("SELECT TE_TERMINAL_TYPE FROM TERMINALS WHERE TE_TERMINAL_ID = @pTerminalId", Trx.Connection, Trx))
        {
          _cmd.Parameters.Add("@pTerminalId", SqlDbType.Int).Value = TerminalId;
          _obj = _cmd.ExecuteScalar();
        }

        // No matching row gives null; a NULL TE_TERMINAL_TYPE gives DBNull. Both mean the type
        // can't be read.
        if (_obj == null || _obj == DBNull.Value)
        {
          return false;
        }

        Type = (TerminalTypes)Convert.ToInt32(_obj);

        return true;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    } // Trx_GetTerminalType

    //------------------------------------------------------------------------------
    // PURPOSE: True when the terminal is a 3GS terminal.
    //
    public static Boolean Trx_IsT3STerminal(Int32 TerminalId, SqlTransaction Trx)
    {
      TerminalTypes _type;

      // A terminal whose type can't be read is counted as not 3GS.
      if (!Trx_GetTerminalType(TerminalId, Trx, out _type))
      {
        return false;
      }

      return _type == TerminalTypes.T3GS;
    } // Trx_IsT3STerminal

    //------------------------------------------------------------------------------
    // PURPOSE: Reads how the SMIB talks to the machine and its SAS accounting denomination
    //          (in cents); a terminal of another type than the one given is not read.
    //
    public static Boolean Trx_GetTerminalSmibProtocol(Int32 TerminalId, TerminalTypes TerminalType, SqlTransaction Trx, out SMIB_COMMUNICATION_TYPE Protocol, out Int64 SasAccountingDenom)
    {
      // These defaults stay in place when no row matches or an exception occurs.
      Protocol = SMIB_COMMUNICATION_TYPE.NONE;
      SasAccountingDenom = 0;

      try
      {
        using (SqlCommand _cmd = new SqlCommand("SELECT ISNULL(TE_SMIB2EGM_COMM_TYPE, 0), ISNULL(TE_SAS_ACCOUNTING_DENOM, 0) FROM TERMINALS WHERE TE_TERMINAL_ID = @pTerminalId AND TE_TERMINAL_TYPE = @pTerminalType", Trx.Connection, Trx))
        {
          _cmd.Parameters.Add("@pTerminalId", SqlDbType.Int).Value = TerminalId;
          _cmd.Parameters.Add("@pTerminalType", SqlDbType.Int).Value = (Int32)TerminalType;

          using (SqlDataReader _reader = _cmd.ExecuteReader())
          {
            // No row comes back when the id is unknown or the terminal has a different type than
            // TerminalType.
            if (!_reader.Read())
            {
              return false;
            }

            Protocol = (SMIB_COMMUNICATION_TYPE)Convert.ToInt32(_reader[0]);
            // The column is multiplied by 100 to give cents, and NULL counts as 0. A stored 0.05
            // gives 5 and 1 gives 100.
            SasAccountingDenom = (Int64)Math.Round(Convert.ToDecimal(_reader[1]) * 100);
          }
        }

        return true;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    } // Trx_GetTerminalSmibProtocol

    //------------------------------------------------------------------------------
    // PURPOSE: Links the draw play session to the terminal while it is open and unlinks it when it closes.
    //
    public static Boolean UpdateCurrentDrawSessionId(Int64 TerminalId, Int64 PlaySessionId, PlaySessionStatus Status, SqlTransaction Trx)
    {
      StringBuilder _sb;

      _sb = new StringBuilder();
      _sb.AppendLine("UPDATE   TERMINALS                                     ");
      // Opening links the session unconditionally. Any other status clears the link only while it
      // still points at this session, so closing an old session never unlinks a newer one.
      if (Status == PlaySessionStatus.OPENED)
      {
        _sb.AppendLine("   SET   TE_CURRENT_PLAY_SESSION_ID = @pPlaySessionId ");
        _sb.AppendLine(" WHERE   TE_TERMINAL_ID             = @pTerminalId    ");
      }
      else
      {
        _sb.AppendLine("   SET   TE_CURRENT_PLAY_SESSION_ID = NULL            ");
        _sb.AppendLine(" WHERE   TE_TERMINAL_ID             = @pTerminalId    ");
        _sb.AppendLine("   AND   TE_CURRENT_PLAY_SESSION_ID = @pPlaySessionId ");
      }

      try
      {
        using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          _cmd.Parameters.Add("@pTerminalId", SqlDbType.Int).Value = TerminalId;
          _cmd.Parameters.Add("@pPlaySessionId", SqlDbType.BigInt).Value = PlaySessionId;

          // Returns true only when exactly one row changed. An unknown terminal, or a close while
          // another session is linked, gives false.
          return _cmd.ExecuteNonQuery() == 1;
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    } // UpdateCurrentDrawSessionId

    //------------------------------------------------------------------------------
    // PURPOSE: The command that adds delta game meters of a terminal; the caller sets its parameters
    //          (@pTerminalId, @pGameBaseName, @pDenomination, @pWcpSequenceId, @pDelta...).
    //
    public static SqlCommand GetGameMetersUpdateCommand(SqlTransaction Trx)
    {
      SqlCommand _cmd;

      // The caller owns and disposes of the returned command. This method has no try block, so any
      // exception here reaches the caller.
      _cmd = new SqlCommand("GameMetersUpdate", Trx.Connection, Trx);
      _cmd.CommandType = CommandType.StoredProcedure;

      return _cmd;
    } // GetGameMetersUpdateCommand

    //------------------------------------------------------------------------------
    // PURPOSE: True when the flag is set in the terminal's SAS flags (TERMINALS.TE_SAS_FLAGS).
    //
    public static Boolean SASFlagActived(Int32 SasFlags, SAS_FLAGS Flag)
    {
      // Every bit of Flag must be set, not just one. With SasFlags 5 and Flag 4, 5 AND 4 equals 4,
      // so the result is true; with Flag 6 it is 4, not 6, so false.
      return ((Int64)SasFlags & (Int64)Flag) == (Int64)Flag;
    } // SASFlagActived

    //------------------------------------------------------------------------------
    // PURPOSE: True when the flag is set in the SAS flags of the terminal; a terminal that can't be read has none.
    //
    public static Boolean SASFlagActived(SAS_FLAGS Flag, Int32 TerminalId, SqlTransaction Trx)
    {
      Object _obj;

      try
      {
        using (SqlCommand _cmd = new SqlCommand("SELECT ISNULL(TE_SAS_FLAGS, 0) FROM TERMINALS WHERE TE_TERMINAL_ID = @pTerminalId", Trx.Connection, Trx))
        {
          _cmd.Parameters.Add("@pTerminalId", SqlDbType.Int).Value = TerminalId;
          _obj = _cmd.ExecuteScalar();
        }

        // Only a missing terminal gives null here. A NULL column is already 0, which matches no
        // flag bits.
        if (_obj == null || _obj == DBNull.Value)
        {
          return false;
        }

        return SASFlagActived(Convert.ToInt32(_obj), Flag);
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    } // SASFlagActived

    //------------------------------------------------------------------------------
    // PURPOSE: The general-param group of a venue: the group itself when there is no venue.
    //
    public static String GetGroupKey(Int32 VenueId, String Group)
    {
      // Venue 2 and group "TITO" give "TITO.Venue2"; a venue id of 0 or below gives "TITO".
      if (VenueId <= 0)
      {
        return Group;
      }

      return String.Format("{0}.Venue{1}", Group, VenueId);
    } // GetGroupKey

    private static Boolean ReadTerminalInfo(String Where, Action<SqlCommand> SetParameters, out TerminalInfo Info, SqlTransaction Trx)
    {
      // Stays null unless a row is read.
      Info = null;

      try
      {
        using (SqlCommand _cmd = new SqlCommand(SQL_SELECT_TERMINAL_INFO + Where, Trx.Connection, Trx))
        {
          // SetParameters runs inside the try, so an exception it throws is logged and returns
          // false.
          SetParameters(_cmd);

          using (SqlDataReader _reader = _cmd.ExecuteReader())
          {
            // Only the first row is read, even when the WHERE piece matches several rows, as a
            // name or external id may.
            if (!_reader.Read())
            {
              return false;
            }

            // Info is assigned before the columns are read, so a conversion failure below returns
            // false with a partly filled Info.
            Info = new TerminalInfo();
            // The direct cast requires the column to come back as a SQL int; any other type throws
            // and is caught below.
            Info.TerminalId = (Int32)_reader["TE_TERMINAL_ID"];
            // The as operator turns a DBNull into null here and in the other string columns.
            Info.Name = _reader["TE_NAME"] as String;
            Info.ExternalId = _reader["TE_EXTERNAL_ID"] as String;
            Info.TerminalType = (TerminalTypes)Convert.ToInt32(_reader["TE_TERMINAL_TYPE"]);
            // A NULL TE_STATUS is read as ACTIVE.
            Info.Status = _reader["TE_STATUS"] == DBNull.Value ? TerminalStatus.ACTIVE : (TerminalStatus)Convert.ToInt32(_reader["TE_STATUS"]);
            // TE_BLOCKED is 0 when NULL, so such a terminal reads as not blocked.
            Info.Blocked = Convert.ToBoolean(_reader["TE_BLOCKED"]);
            Info.ProviderId = Convert.ToInt32(_reader["TE_PROV_ID"]);
            Info.ProviderName = _reader["TE_PROVIDER_ID"] as String;
            Info.CurrencyCode = _reader["TE_ISO_CODE"] as String;
            Info.CurrentPlaySessionId = Convert.ToInt64(_reader["TE_CURRENT_PLAY_SESSION_ID"]);
            Info.CurrentAccountId = Convert.ToInt64(_reader["TE_CURRENT_ACCOUNT_ID"]);
            Info.SASFlags = Convert.ToInt32(_reader["TE_SAS_FLAGS"]);
            Info.BankId = Convert.ToInt32(_reader["TE_BANK_ID"]);
            Info.BankName = _reader["BK_NAME"] as String;
            Info.AreaId = Convert.ToInt32(_reader["BK_AREA_ID"]);
            Info.AreaName = _reader["AR_NAME"] as String;
            Info.VenueId = Convert.ToInt32(_reader["AR_VENUE_ID"]);
            Info.FloorId = _reader["TE_FLOOR_ID"] == DBNull.Value ? null : _reader["TE_FLOOR_ID"].ToString();
            Info.Position = _reader["TE_POSITION"] == DBNull.Value ? null : _reader["TE_POSITION"].ToString();
            Info.MachineId = _reader["TE_MACHINE_ID"] == DBNull.Value ? null : _reader["TE_MACHINE_ID"].ToString();
            Info.HostId = Convert.ToInt32(_reader["TE_TITO_HOST_ID"]);
          }
        }

        return true;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    } // ReadTerminalInfo
  } // Terminal
}
