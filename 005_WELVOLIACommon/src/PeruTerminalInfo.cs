/*
 * Reads per-terminal data for Peru reporting from TERMINALS inside the caller's transaction. Get
 * returns the site registration code from the ExternalProtocol general parameters, plus the
 * terminal's registration code, its external id (used as the MAC by the frame builders) and
 * whether it was reported before. GetMachineMeters loads meters for one or all eligible terminals
 * into a DataTable. Both log exceptions and return false instead of throwing.
 */
namespace WELVOLIA.Common
{
  using System;
  using System.Data;
  using System.Data.SqlClient;
  using System.Text;
  using WELVOLIA.Common.PeruMCYT;

  public static class PeruTerminalInfo
  {
    /// <summary>
    /// The outputs are set to empty or false first, so a false return leaves them that way, though
    /// SiteRegister may already hold the parameter. Returns false when the site code is blank, the
    /// terminal row is missing or the query fails.
    /// </summary>
    public static bool Get(Int32 TerminalId, out String SiteRegister, out String MachineRegister, out String EBoxMacAddress, out Boolean PreviouslyReported, SqlTransaction Trx)
    {
      MachineRegister = "";
      EBoxMacAddress = "";
      PreviouslyReported = false;

      SiteRegister = Misc.ReadGeneralParams("ExternalProtocol", "SiteRegistrationCode");
      SiteRegister = SiteRegister.Trim();
      if (string.IsNullOrEmpty(SiteRegister))
      {
        Log.Error("ExternalProtocol.SiteRegistrationCode is not defined.");
        return false;
      }

      StringBuilder _sql_sb;

      _sql_sb = new StringBuilder();
      _sql_sb.AppendLine("SELECT   ISNULL (TE_EXTERNAL_ID, '')       ");
      _sql_sb.AppendLine("       , ISNULL (TE_REGISTRATION_CODE, '') ");
      _sql_sb.AppendLine("       , TE_WXP_REPORTED                   ");
      _sql_sb.AppendLine("  FROM   TERMINALS ");
      _sql_sb.AppendLine(" WHERE   TE_TERMINAL_ID = @pTerminalId ");

      try
      {
        using (SqlCommand _sql_cmd = new SqlCommand(_sql_sb.ToString(), Trx.Connection, Trx))
        {
          _sql_cmd.Parameters.Add("@pTerminalId", SqlDbType.Int).Value = TerminalId;

          using (SqlDataReader _sql_reader = _sql_cmd.ExecuteReader())
          {
            if (!_sql_reader.Read())
            {
              return false;
            }

            // ISNULL turns null columns into "", which InsertTechnicalEvent and
            // InsertMachineMetersEvent treat as a terminal to skip.
            EBoxMacAddress = _sql_reader.GetString(0);
            MachineRegister = _sql_reader.GetString(1);
            // A null TE_WXP_REPORTED counts as not reported, which makes InsertMachineMetersEvent
            // send a first-time meters frame.
            PreviouslyReported = !_sql_reader.IsDBNull(2) && _sql_reader.GetBoolean(2);
          }
        }

        MachineRegister = MachineRegister.Trim();
        EBoxMacAddress = EBoxMacAddress.Trim();

        return true;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    } // Get

    /// <summary>
    /// Fills MachineMeters with terminals that have a registration code and are active, out of
    /// service, or retired within the last 5 days. A TerminalId of 0 or less returns all of them,
    /// ordered by provider and then name. Meters missing from MACHINE_METERS come back as 0. On an
    /// exception the table is replaced by an empty one and false is returned.
    /// </summary>
    public static Boolean GetMachineMeters(Int32 TerminalId, out DataTable MachineMeters, SqlTransaction Trx)
    {
      StringBuilder _sb;

      MachineMeters = new DataTable();

      try
      {
        _sb = new StringBuilder();
        _sb.AppendLine(" SELECT   TE_TERMINAL_ID               ");
        _sb.AppendLine("        , TE_PROVIDER_ID         ");
        _sb.AppendLine("        , TE_NAME         ");
        _sb.AppendLine("        , TE_REGISTRATION_CODE         ");
        _sb.AppendLine("        , ISNULL(MM_PLAYED_AMOUNT,  0) MM_PLAYED_AMOUNT  ");
        _sb.AppendLine("        , ISNULL(MM_WON_AMOUNT,     0) MM_WON_AMOUNT     ");
        _sb.AppendLine("        , ISNULL(MM_JACKPOT_AMOUNT, 0) MM_JACKPOT_AMOUNT ");
        _sb.AppendLine("   FROM   TERMINALS LEFT JOIN MACHINE_METERS ON TE_TERMINAL_ID = MM_TERMINAL_ID ");
        _sb.AppendLine("  WHERE  (        TE_STATUS = @pStatusActive ");
        _sb.AppendLine("              OR  TE_STATUS = @pOutOfService ");
        _sb.AppendLine("              OR (TE_STATUS = @pStatusRetired AND DATEDIFF(DAY, TE_RETIREMENT_DATE, GETDATE()) <= @pNumDays)) ");
        _sb.AppendLine("    AND   TE_REGISTRATION_CODE IS NOT NULL ");

        // Filtering on TE_TERMINAL_ID keeps the terminal when it has no meter row, as the join is
        // a left join.
        if (TerminalId > 0)
        {
          _sb.AppendLine("    AND   TE_TERMINAL_ID = @pTerminalId ");
        }

        _sb.AppendLine("  ORDER BY  TE_PROVIDER_ID, TE_NAME ");


        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          // The parameter is added only when the filter line was appended, which keeps the query
          // text and its parameters in step.
          if (TerminalId > 0)
          {
            _sql_cmd.Parameters.Add("@pTerminalId", SqlDbType.Int).Value = TerminalId;
          }

          _sql_cmd.Parameters.Add("@pStatusActive", SqlDbType.Int).Value = (Int32) TITO_TERMINAL_STATUS.ACTIVE;
          _sql_cmd.Parameters.Add("@pOutOfService", SqlDbType.Int).Value = (Int32) TITO_TERMINAL_STATUS.OUT_OF_SERVICE;
          _sql_cmd.Parameters.Add("@pStatusRetired", SqlDbType.Int).Value = (Int32) TITO_TERMINAL_STATUS.RETIRED;
          _sql_cmd.Parameters.Add("@pNumDays", SqlDbType.Int).Value = 5;

          using (SqlDataAdapter _sql_da = new SqlDataAdapter(_sql_cmd))
          {
            _sql_da.Fill(MachineMeters);
          }
        }

        return true;
      }
      catch (Exception _ex)
      {
        MachineMeters = new DataTable();

        Log.Exception(_ex);
      }

      return false;
    } // GetMachineMeters
    /// <summary>
    /// Passing 0 skips the terminal filter.
    /// </summary>
    public static Boolean GetMachineMeters(out DataTable MachineMeters, SqlTransaction Trx)
    {
      return GetMachineMeters(0, out MachineMeters, Trx);
    } // GetMachineMeters
  }
}
