// GamingTableBusinessLogic: gaming table settings, seats and their player tracking play sessions, and the chips data the mailings read.
using System;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using Bralavia.Buckets.Application.BusinessLayer.Buckets.Dtos;
using Bralavia.Buckets.Application.BusinessLayer.Dtos;
using Bralavia.CommonExtended;
using Bralavia.Constants.Legacy.Buckets;
using Bralavia.Constants.Legacy.Cages;
using Bralavia.Database;
using Bralavia.Logger;

namespace WELVOLIA.Common
{
  /// <summary>
  /// Static helpers for gaming tables. The seat and play session methods run inside the caller's
  /// SqlTransaction, so committing or rolling back is up to the caller. The chip queries and the
  /// rounding denomination open their own DB_TRX instead.
  /// </summary>
  public static class GamingTableBusinessLogic
  {
    /// <summary>
    /// ERROR_GENERIC covers both an exception and an update guarded by status that did not touch
    /// exactly one row.
    /// </summary>
    public enum GT_RESPONSE_CODE
    {
      OK = 0,
      ERROR_GENERIC = 1,
    } // GT_RESPONSE_CODE

    #region General params

    /// <summary>
    /// Delegates to FeatureChips, so the switches here and there can't disagree.
    /// </summary>
    public static Boolean IsGamingTablesEnabled()
    {
      return FeatureChips.IsGamingTablesEnabled();
    } // IsGamingTablesEnabled

    public static Boolean IsFeaturesGamingTablesEnabled()
    {
      return FeatureChips.IsFeaturesGamingTablesEnabled();
    } // IsFeaturesGamingTablesEnabled

    public static Boolean IsEnableCashDeskDealerTicketsValidation()
    {
      return Misc_Database.IsEnableCashDeskDealerTicketsValidation();
    } // IsEnableCashDeskDealerTicketsValidation

    public static Boolean IsEnabledGTPlayerTracking()
    {
      // Needs both conditions: player tracking is off whenever gaming tables are off, whatever
      // GamingTable.PlayerTracking / Enabled says.
      return IsGamingTablesEnabled() && GeneralParam.GetBoolean("GamingTable.PlayerTracking", "Enabled", false);
    } // IsEnabledGTPlayerTracking

    public static Boolean IsEnabledGTWinLoss()
    {
      // Same pattern as player tracking: win/loss also depends on gaming tables being enabled.
      return IsGamingTablesEnabled() && GeneralParam.GetBoolean("GamingTables", "WinLoss.Enabled", false);
    } // IsEnabledGTWinLoss

    public static Boolean IsEnableRoundingSaleChips()
    {
      return GeneralParam.GetBoolean("GamingTables", "Chips.Sales.RoundingToMinimumDenomination", false);
    } // IsEnableRoundingSaleChips

    public static Boolean IsEnableManualConciliation()
    {
      return GeneralParam.GetBoolean("GamingTables", "ManualConciliation.Enabled", false);
    } // IsEnableManualConciliation

    public static Int32 GetDealerCopyTicketsExpirationDays()
    {
      // 0 when the parameter is not set.
      return GeneralParam.GetInt32("GamingTables", "Cashier.Mode.DealerCopy.ExpirationDays", 0);
    } // GetDealerCopyTicketsExpirationDays

    //------------------------------------------------------------------------------
    // PURPOSE: The denomination chip sales are rounded to: the lowest allowed redeemable chip of the
    //          national currency (CHIPS); 0 when there is none or it can't be read.
    //
    public static Currency GetDefaultMinimumDenominationForRoundingSaleChips()
    {
      StringBuilder _sb;
      Object _value;

      _sb = new StringBuilder();
      // MIN over no matching rows still returns one row holding NULL. The DBNull check below turns
      // that into the result 0, as does any exception.
      _sb.AppendLine("SELECT   MIN(CH_DENOMINATION)          ");
      _sb.AppendLine("  FROM   CHIPS                         ");
      _sb.AppendLine(" WHERE   CH_ALLOWED    = 1             ");
      _sb.AppendLine("   AND   CH_ISO_CODE   = @pIsoCode     ");
      _sb.AppendLine("   AND   CH_CHIP_TYPE  = @pChipType    ");
      _sb.AppendLine("   AND   CH_DENOMINATION > 0           ");

      try
      {
        // Its own DB_TRX, so this read does not join any transaction the caller holds.
        using (DB_TRX _db_trx = new DB_TRX())
        {
          using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), _db_trx.SqlTransaction.Connection, _db_trx.SqlTransaction))
          {
            _cmd.Parameters.Add("@pIsoCode", SqlDbType.NVarChar, 3).Value = CurrencyExchange.GetNationalCurrency();
            // Only chips of type RE count toward the rounding denomination.
            _cmd.Parameters.Add("@pChipType", SqlDbType.Int).Value = (Int32)Bralavia.Enums.ChipType.RE;

            _value = _cmd.ExecuteScalar();

            if (_value != null && _value != DBNull.Value)
            {
              return Convert.ToDecimal(_value);
            }
          }
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return 0;
    } // GetDefaultMinimumDenominationForRoundingSaleChips

    // Seconds a hand lasts when the table has no speed of its own.
    public static Int32 GetDefaultTimeOfAHand()
    {
      // 60 seconds when the parameter is not set.
      return GeneralParam.GetInt32("GamingTable.PlayerTracking", "DefaultTimeOfAHand", 60);
    } // GetDefaultTimeOfAHand

    public static Int32 GetCurrentBetWarningElapsedPlays()
    {
      return GeneralParam.GetInt32("GamingTable.PlayerTracking", "CurrentBetWarningElapsedPlays", 5);
    } // GetCurrentBetWarningElapsedPlays

    public static String GetCurrencyISOCode()
    {
      // No default is passed, unlike the other parameters read here.
      return GeneralParam.GetString("RegionalOptions", "CurrencyISOCode");
    } // GetCurrencyISOCode

    #endregion

    #region Seats and play sessions

    //------------------------------------------------------------------------------
    // PURPOSE: Reads a seat of a table with its player and the play session not yet closed on it.
    //          The seat is always given back initialized, even when the read fails.
    //          GT_SEATS has no seat id column in the library's SQL (GTS_GAMING_TABLE_ID, GTS_TERMINAL_ID,
    //          GTS_ACCOUNT_ID): the seat is found by its play session (GTPS_SEAT_ID), and its GT_SEATS row
    //          (virtual terminal) by the table and the player's account. No open play session: false.
    //
    public static Boolean ReadSeat(Int32 GamingTableId, Int64 SeatId, Int64 GamingTableSessionId, SqlTransaction Trx, out Seat Seat)
    {
      StringBuilder _sb;

      // The seat is created and given its ids before the query, so a caller gets a usable Seat
      // even when the method returns false.
      Seat = new Seat();
      Seat.Init();
      Seat.SeatId = SeatId;
      Seat.GamingTableId = GamingTableId;
      Seat.GamingTableSessionId = GamingTableSessionId;

      _sb = new StringBuilder();
      // TOP 1 with ORDER BY GTPS_STARTED DESC: when more than one session that is not closed
      // matches, the most recently started one is used.
      _sb.AppendLine("SELECT   TOP 1 GTS_TERMINAL_ID                            ");
      _sb.AppendLine("       , GTPS_PLAY_SESSION_ID                             ");
      _sb.AppendLine("       , GTPS_ACCOUNT_ID                                  ");
      _sb.AppendLine("       , GTPS_STARTED                                     ");
      _sb.AppendLine("       , GTPS_PLAYS                                       ");
      _sb.AppendLine("       , GTPS_PLAYED_AMOUNT                               ");
      _sb.AppendLine("       , GTPS_BET_MIN                                     ");
      _sb.AppendLine("       , GTPS_BET_MAX                                     ");
      _sb.AppendLine("       , GTPS_PLAYED_AVERAGE                              ");
      _sb.AppendLine("       , GTPS_WALK                                        ");
      _sb.AppendLine("       , GTPS_START_WALK                                  ");
      _sb.AppendLine("       , GTPS_CURRENT_BET                                 ");
      _sb.AppendLine("       , GTPS_STATUS                                      ");
      _sb.AppendLine("       , GTPS_ISO_CODE                                    ");
      _sb.AppendLine("       , GTPS_AUTO_ACTION                                 ");
      _sb.AppendLine("       , GTPS_COUNTER_UPDATE_BET                          ");
      _sb.AppendLine("       , AC_HOLDER_NAME                                   ");
      _sb.AppendLine("       , AC_HOLDER_LEVEL                                  ");
      _sb.AppendLine("  FROM   GT_PLAY_SESSIONS                                 ");
      // LEFT JOINs: the session is still read when no GT_SEATS row or account matches. A missing
      // terminal then becomes 0 and a missing holder name becomes empty.
      _sb.AppendLine("  LEFT   JOIN GT_SEATS ON GTS_GAMING_TABLE_ID = GTPS_GAMING_TABLE_ID ");
      _sb.AppendLine("                    AND GTS_ACCOUNT_ID      = GTPS_ACCOUNT_ID      ");
      _sb.AppendLine("  LEFT   JOIN ACCOUNTS ON AC_ACCOUNT_ID = GTPS_ACCOUNT_ID ");
      _sb.AppendLine(" WHERE   GTPS_GAMING_TABLE_ID = @pGamingTableId           ");
      _sb.AppendLine("   AND   GTPS_SEAT_ID         = @pSeatId                  ");
      _sb.AppendLine("   AND   GTPS_STATUS         <> @pStatusClosed            ");
      // A GamingTableSessionId of 0 matches any table session.
      _sb.AppendLine("   AND   (@pGamingTableSessionId = 0 OR GTPS_GAMING_TABLE_SESSION_ID = @pGamingTableSessionId) ");
      _sb.AppendLine(" ORDER   BY GTPS_STARTED DESC                             ");

      try
      {
        using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          _cmd.Parameters.Add("@pGamingTableId", SqlDbType.Int).Value = GamingTableId;
          _cmd.Parameters.Add("@pSeatId", SqlDbType.BigInt).Value = SeatId;
          _cmd.Parameters.Add("@pGamingTableSessionId", SqlDbType.BigInt).Value = GamingTableSessionId;
          _cmd.Parameters.Add("@pStatusClosed", SqlDbType.Int).Value = (Int32)GTPlaySessionStatus.Closed;

          using (SqlDataReader _reader = _cmd.ExecuteReader())
          {
            // No open session: false, and the seat holds only its ids.
            if (!_reader.Read())
            {
              return false;
            }

            Seat.VirtualTerminalId = _reader.IsDBNull(0) ? 0 : _reader.GetInt32(0);
            Seat.PlaySession.GamingTableId = GamingTableId;
            Seat.PlaySession.SeatId = SeatId;
            Seat.PlaySession.TerminalId = Seat.VirtualTerminalId;

            // A null session id returns true with only the terminal fields filled in.
            if (_reader.IsDBNull(1))
            {
              return true;
            }

            Seat.PlaySession.PlaySessionId = _reader.GetInt64(1);
            Seat.AccountId = _reader.IsDBNull(2) ? 0 : _reader.GetInt64(2);
            Seat.PlaySession.AccountId = Seat.AccountId;
            if (!_reader.IsDBNull(3)) Seat.PlaySession.Started = _reader.GetDateTime(3);
            // Convert.ToInt64 takes the value whether the column is int or bigint.
            Seat.PlaySession.PlaysCount = _reader.IsDBNull(4) ? 0 : Convert.ToInt64(_reader[4]);
            Seat.PlaySession.PlayedAmount = _reader.IsDBNull(5) ? 0 : _reader.GetDecimal(5);
            Seat.PlaySession.PlayedMin = _reader.IsDBNull(6) ? 0 : _reader.GetDecimal(6);
            Seat.PlaySession.PlayedMax = _reader.IsDBNull(7) ? 0 : _reader.GetDecimal(7);
            Seat.PlaySession.PlayedAvg = _reader.IsDBNull(8) ? 0 : _reader.GetDecimal(8);
            Seat.PlaySession.Walk = _reader.IsDBNull(9) ? 0 : Convert.ToInt64(_reader[9]);
            Seat.PlaySession.Started_walk = _reader.IsDBNull(10) ? (DateTime?)null : _reader.GetDateTime(10);
            Seat.PlaySession.CurrentBet = _reader.IsDBNull(11) ? 0 : _reader.GetDecimal(11);
            // A null status is read as Opened and a null currency as the RegionalOptions currency.
            Seat.PlaySession.Status = _reader.IsDBNull(12) ? GTPlaySessionStatus.Opened : (GTPlaySessionStatus)_reader.GetInt32(12);
            Seat.PlaySession.PlayerIsoCode = _reader.IsDBNull(13) ? GetCurrencyISOCode() : _reader.GetString(13);
            Seat.PlaySession.AutoAction = !_reader.IsDBNull(14) && _reader.GetBoolean(14);
            Seat.CounterUpdateBet = _reader.IsDBNull(15) ? 0 : _reader.GetInt32(15);
            Seat.HolderName = _reader.IsDBNull(16) ? String.Empty : _reader.GetString(16);
            Seat.HolderLevel = _reader.IsDBNull(17) ? 0 : _reader.GetInt32(17);
            // The speed always comes from the DefaultTimeOfAHand parameter, never from the row.
            Seat.PlaySession.CurrentTableSpeed = GetDefaultTimeOfAHand();
          }
        }

        return true;
      }
      catch (Exception _ex)
      {
        // On an exception the seat keeps whatever fields were already assigned and the method
        // returns false.
        Log.Exception(_ex);
      }

      return false;
    } // ReadSeat

    public static GT_RESPONSE_CODE EndGTPlaySession(Seat Seat, Int32 UserId, Int64 TerminalId, String TerminalName, SqlTransaction Trx, GamingTable GamingTable)
    {
      // Shorthand: the action is manual (not automatic) and the seat is released.
      return EndGTPlaySession(Seat, UserId, TerminalId, TerminalName, false, Trx, GamingTable, true);
    } // EndGTPlaySession

    //------------------------------------------------------------------------------
    // PURPOSE: Closes the play session of a seat: status Closed, finish date and user, and the time
    //          the player was away added to the walk. With ReleaseSeat the seat is left free.
    //          A seat without a play session has nothing to end.
    //
    public static GT_RESPONSE_CODE EndGTPlaySession(Seat Seat, Int32 UserId, Int64 TerminalId, String TerminalName, Boolean IsAutoAction,
                                                    SqlTransaction Trx, GamingTable GamingTable, Boolean ReleaseSeat)
    {
      StringBuilder _sb;

      // A seat without a play session gives OK with no change, where UpdateSeatWalk gives
      // ERROR_GENERIC.
      if (Seat == null || Seat.PlaySession == null || Seat.PlaySession.PlaySessionId == 0)
      {
        return GT_RESPONSE_CODE.OK;
      }

      _sb = new StringBuilder();
      _sb.AppendLine("UPDATE   GT_PLAY_SESSIONS                                  ");
      _sb.AppendLine("   SET   GTPS_STATUS           = @pStatusClosed            ");
      _sb.AppendLine("       , GTPS_FINISHED         = GETDATE()                 ");
      _sb.AppendLine("       , GTPS_FINISHED_USER_ID = @pUserId                  ");
      _sb.AppendLine("       , GTPS_UPDATED_USER_ID  = @pUserId                  ");
      _sb.AppendLine("       , GTPS_AUTO_ACTION      = @pAutoAction              ");
      // Time still away is added to the walk in seconds. For example, away from 10:00:00 and
      // closed at 10:05:30 adds 330 to GTPS_WALK; GTPS_START_WALK is then cleared.
      _sb.AppendLine("       , GTPS_WALK             = ISNULL(GTPS_WALK, 0) + CASE WHEN GTPS_START_WALK IS NULL THEN 0 ELSE DATEDIFF(SECOND, GTPS_START_WALK, GETDATE()) END ");
      _sb.AppendLine("       , GTPS_START_WALK       = NULL                      ");
      _sb.AppendLine(" WHERE   GTPS_PLAY_SESSION_ID  = @pPlaySessionId           ");
      // The status guard makes a second close match no row. That gives ERROR_GENERIC, so the
      // finish date and user of an already closed session are never overwritten.
      _sb.AppendLine("   AND   GTPS_STATUS          <> @pStatusClosed            ");

      try
      {
        using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          _cmd.Parameters.Add("@pStatusClosed", SqlDbType.Int).Value = (Int32)GTPlaySessionStatus.Closed;
          _cmd.Parameters.Add("@pUserId", SqlDbType.Int).Value = UserId;
          _cmd.Parameters.Add("@pAutoAction", SqlDbType.Bit).Value = IsAutoAction;
          _cmd.Parameters.Add("@pPlaySessionId", SqlDbType.BigInt).Value = Seat.PlaySession.PlaySessionId;

          if (_cmd.ExecuteNonQuery() != 1)
          {
            Log.Error(String.Format("EndGTPlaySession: play session {0} not open. Terminal: {1} - {2}", Seat.PlaySession.PlaySessionId, TerminalId, TerminalName));

            return GT_RESPONSE_CODE.ERROR_GENERIC;
          }
        }

        if (ReleaseSeat)
        {
          // Frees the table's GT_SEATS row held by the seat's account; the number of rows changed
          // is not checked.
          _sb = new StringBuilder();
          _sb.AppendLine("UPDATE   GT_SEATS                             ");
          _sb.AppendLine("   SET   GTS_ACCOUNT_ID      = NULL           ");
          _sb.AppendLine(" WHERE   GTS_GAMING_TABLE_ID = @pGamingTableId ");
          _sb.AppendLine("   AND   GTS_ACCOUNT_ID      = @pAccountId     ");

          using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
          {
            _cmd.Parameters.Add("@pGamingTableId", SqlDbType.Int).Value = Seat.GamingTableId;
            _cmd.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = Seat.AccountId;
            _cmd.ExecuteNonQuery();
          }
        }

        // The in-memory seat changes only after the database writes have succeeded.
        Seat.PlaySession.Status = GTPlaySessionStatus.Closed;
        Seat.PlaySession.AutoAction = IsAutoAction;

        if (ReleaseSeat)
        {
          // Init runs before the lookup, so the key used is the SeatId the object holds after
          // Init. The object is stored in GamingTable.Seats only when that key already exists.
          Seat.Init();
          if (GamingTable != null && GamingTable.Seats != null && GamingTable.Seats.ContainsKey(Seat.SeatId))
          {
            GamingTable.Seats[Seat.SeatId] = Seat;
          }
        }

        return GT_RESPONSE_CODE.OK;
      }
      catch (Exception _ex)
      {
        // Any failure gives ERROR_GENERIC with the caller's transaction left as it is, for the
        // caller to roll back.
        Log.Exception(_ex);
      }

      return GT_RESPONSE_CODE.ERROR_GENERIC;
    } // EndGTPlaySession

    //------------------------------------------------------------------------------
    // PURPOSE: Sends the player of a seat away (pause): status Away from now. An away player comes
    //          back (status Opened, the time away added to the walk) only when ToggleWalk is set.
    //
    public static GT_RESPONSE_CODE UpdateSeatWalk(Seat Seat, Int32 UserId, Int64 TerminalId, Boolean IsAutoAction, SqlTransaction Trx, Boolean ToggleWalk)
    {
      StringBuilder _sb;
      Boolean _back_from_walk;

      // There is no session to update without a PlaySessionId, so this is an error.
      if (Seat == null || Seat.PlaySession == null || Seat.PlaySession.PlaySessionId == 0)
      {
        return GT_RESPONSE_CODE.ERROR_GENERIC;
      }

      // The player comes back only with ToggleWalk while the in-memory status is Away; every other
      // call moves Opened to Away. So with ToggleWalk false on an Away seat, the update expects
      // Opened, matches no row and fails.
      _back_from_walk = ToggleWalk && Seat.PlaySession.Status == GTPlaySessionStatus.Away;

      _sb = new StringBuilder();
      _sb.AppendLine("UPDATE   GT_PLAY_SESSIONS                             ");
      _sb.AppendLine("   SET   GTPS_STATUS          = @pNewStatus           ");
      _sb.AppendLine("       , GTPS_UPDATED_USER_ID = @pUserId              ");
      _sb.AppendLine("       , GTPS_AUTO_ACTION     = @pAutoAction          ");
      if (_back_from_walk)
      {
        _sb.AppendLine("       , GTPS_WALK          = ISNULL(GTPS_WALK, 0) + CASE WHEN GTPS_START_WALK IS NULL THEN 0 ELSE DATEDIFF(SECOND, GTPS_START_WALK, GETDATE()) END ");
        _sb.AppendLine("       , GTPS_START_WALK    = NULL                  ");
      }
      else
      {
        // ISNULL keeps an existing start time, so sending an already timed player away again does
        // not reset the clock.
        _sb.AppendLine("       , GTPS_START_WALK    = ISNULL(GTPS_START_WALK, GETDATE()) ");
      }
      _sb.AppendLine(" WHERE   GTPS_PLAY_SESSION_ID = @pPlaySessionId       ");
      // The old status must still be in the database. If the in-memory status is stale, no row
      // changes and the call fails without touching the seat object.
      _sb.AppendLine("   AND   GTPS_STATUS          = @pOldStatus           ");

      try
      {
        using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          _cmd.Parameters.Add("@pNewStatus", SqlDbType.Int).Value = (Int32)(_back_from_walk ? GTPlaySessionStatus.Opened : GTPlaySessionStatus.Away);
          _cmd.Parameters.Add("@pOldStatus", SqlDbType.Int).Value = (Int32)(_back_from_walk ? GTPlaySessionStatus.Away : GTPlaySessionStatus.Opened);
          _cmd.Parameters.Add("@pUserId", SqlDbType.Int).Value = UserId;
          _cmd.Parameters.Add("@pAutoAction", SqlDbType.Bit).Value = IsAutoAction;
          _cmd.Parameters.Add("@pPlaySessionId", SqlDbType.BigInt).Value = Seat.PlaySession.PlaySessionId;

          if (_cmd.ExecuteNonQuery() != 1)
          {
            Log.Error(String.Format("UpdateSeatWalk: play session {0} not in the expected status. Terminal: {1}", Seat.PlaySession.PlaySessionId, TerminalId));

            return GT_RESPONSE_CODE.ERROR_GENERIC;
          }
        }

        Seat.PlaySession.Status = _back_from_walk ? GTPlaySessionStatus.Opened : GTPlaySessionStatus.Away;
        Seat.PlaySession.AutoAction = IsAutoAction;

        return GT_RESPONSE_CODE.OK;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return GT_RESPONSE_CODE.ERROR_GENERIC;
    } // UpdateSeatWalk

    #endregion

    #region Points

    //------------------------------------------------------------------------------
    // PURPOSE: Adds the points a player earned at a table to the account and records the account
    //          movement of the given type.
    //
    public static Boolean UpdateAccountPoints(Int64 OperationId, Int64 AccountId, String HolderName, Decimal Points, CashierSessionInfo SessionInfo,
                                              String TerminalName, String Details, MovementType MovementType, SqlTransaction Trx)
    {
      MultiPromos.AccountBalance _final_balance;
      Decimal _final_points;
      AccountMovementsTable _account_movements;

      try
      {
        // Balance unchanged (AccountBalance.Zero) and Points added; the points after the update
        // come back in _final_points.
        if (!WELVOLIA.CommonA.MultiPromos.Trx_UpdateAccountBalance(AccountId, MultiPromos.AccountBalance.Zero, Points, out _final_balance, out _final_points, Trx))
        {
          Log.Error(String.Format("UpdateAccountPoints: account {0} ({1}) not updated", AccountId, HolderName));

          return false;
        }

        if (SessionInfo != null)
        {
          // Terminal data comes from the cashier session when there is one; otherwise only
          // TerminalName is passed, with 0 for the ids.
          _account_movements = new AccountMovementsTable(SessionInfo, SessionInfo.TerminalId, SessionInfo.TerminalName);
        }
        else
        {
          _account_movements = new AccountMovementsTable(0, TerminalName, 0);
        }

        // The initial value is derived from the result. For example, final 150 with 30 points
        // earned records initial 120, added 30, final 150.
        if (!_account_movements.Add(OperationId, AccountId, MovementType, _final_points - Points, 0, Points, _final_points, Details, null))
        {
          return false;
        }

        // Saved in the same transaction as the balance update, so both commit or roll back
        // together with the caller's Trx.
        return _account_movements.Save(Trx);
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    } // UpdateAccountPoints

    //------------------------------------------------------------------------------
    // PURPOSE: Points a player earns at a table for the amount played: the played amount by the
    //          bucket multiplier of the table's virtual terminal at the account's level
    //          (DefaultMultiplier when the terminal has none), put in the won buckets.
    //
    public static Boolean Get_CalculateBuckets(Int64 TerminalId, Int64 AccountId, Currency PlayedAmount, Decimal DefaultMultiplier, Int64 PlaySessionId,
                                               ref WonBucketDictResponseDto WonBuckets, SqlTransaction Trx)
    {
      Int32 _level;
      Decimal _multiplier;
      WonBucketDto _won;
      WonBucketDictRequestDto _request;

      try
      {
        _level = BucketsUpdate.GetAccountLevel(AccountId, Trx);
        // The multiplier is looked up per terminal (cast to Int32), bucket and account level; 0
        // means none is set, and the default then applies.
        _multiplier = BucketsUpdate.GetBucketMultiplier((Int32)TerminalId, BucketId.GamingTableComputedPoints, _level);
        if (_multiplier == 0)
        {
          _multiplier = DefaultMultiplier;
        }

        _won = new WonBucketDto();
        _won.AccountId = AccountId;
        _won.TerminalId = TerminalId;
        _won.PlaySessionId = PlaySessionId;
        // Rounded to two decimals, midpoints away from zero. For example, 125.55 played × 0.015 =
        // 1.88325, which gives 1.88.
        _won.WonValue = Math.Round((Decimal)PlayedAmount * _multiplier, 2, MidpointRounding.AwayFromZero);
        // Only a positive value is marked to be awarded.
        _won.ValueHaveToBeAwarded = _won.WonValue > 0;

        _request = new WonBucketDictRequestDto();
        // The existing dictionary is passed on so the new won bucket is added to what earlier
        // calls gathered; a null WonBuckets starts from a null dictionary.
        _request.Dict = WonBuckets == null ? null : WonBuckets.Dict;
        // WonBuckets is replaced by the response. On an exception before this line it keeps its
        // old value.
        WonBuckets = new Bralavia.Buckets.Application.BusinessLayer.Buckets.BucketsBusinessLogic(Log.GetLogger()).AddWonBucketToDict(_request, _won, BucketId.GamingTableComputedPoints);

        return true;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    } // Get_CalculateBuckets

    #endregion

    #region Chips

    // Chip sets in use: chs_chip_set_id, chs_name, chs_chip_type.
    public static DataTable GetChipsSets()
    {
      StringBuilder _sb;

      _sb = new StringBuilder();
      _sb.AppendLine("SELECT   CHS_CHIP_SET_ID AS chs_chip_set_id ");
      _sb.AppendLine("       , CHS_NAME        AS chs_name        ");
      _sb.AppendLine("       , CHS_CHIP_TYPE   AS chs_chip_type   ");
      _sb.AppendLine("  FROM   CHIPS_SETS                         ");
      // @pAllowed is always set to true by ReadTable, so only allowed sets are listed.
      _sb.AppendLine(" WHERE   CHS_ALLOWED = @pAllowed            ");
      _sb.AppendLine(" ORDER   BY CHS_CHIP_SET_ID                 ");

      // No ids are needed, so neither optional parameter is added.
      return ReadTable(_sb.ToString(), "CHIPS_SETS", null, null);
    } // GetChipsSets

    // Chips of a set: ch_denomination (first), ch_chip_id, ch_name, ch_chip_type.
    public static DataTable GetSelectedChipsDenominations(Int64 ChipSetId)
    {
      StringBuilder _sb;

      _sb = new StringBuilder();
      _sb.AppendLine("SELECT   CH_DENOMINATION AS ch_denomination ");
      _sb.AppendLine("       , CH_CHIP_ID      AS ch_chip_id      ");
      _sb.AppendLine("       , CH_NAME         AS ch_name         ");
      _sb.AppendLine("       , CH_CHIP_TYPE    AS ch_chip_type    ");
      _sb.AppendLine("  FROM   CHIPS_SETS_CHIPS                   ");
      // INNER JOIN: a set entry whose chip has no CHIPS row is left out.
      _sb.AppendLine(" INNER   JOIN CHIPS ON CH_CHIP_ID = CSC_CHIP_ID ");
      _sb.AppendLine(" WHERE   CSC_SET_ID = @pChipSetId           ");
      _sb.AppendLine(" ORDER   BY CH_DENOMINATION, CH_CHIP_ID     ");

      return ReadTable(_sb.ToString(), "CHIPS", ChipSetId, null);
    } // GetSelectedChipsDenominations

    // Last cashier session of each enabled table that uses the chip set: four text columns (table
    // type, table, session, currency), then gt_cashier_id and cs_session_id.
    public static DataTable GetLastSessionsGamingTables(Int64 ChipSetId)
    {
      StringBuilder _sb;

      _sb = new StringBuilder();
      _sb.AppendLine("SELECT   ISNULL(GTT_NAME, '')  AS TABLE_TYPE     ");
      _sb.AppendLine("       , GT_NAME               AS TABLE_NAME     ");
      _sb.AppendLine("       , ISNULL(CS_NAME, '')   AS SESSION_NAME   ");
      _sb.AppendLine("       , CHS_ISO_CODE          AS ISO_CODE       ");
      _sb.AppendLine("       , GT_CASHIER_ID         AS gt_cashier_id  ");
      _sb.AppendLine("       , CS_SESSION_ID         AS cs_session_id  ");
      _sb.AppendLine("  FROM   GAMING_TABLES                           ");
      _sb.AppendLine(" INNER   JOIN GAMING_TABLE_CHIPS_SETS ON GTCS_GAMING_TABLE_ID = GT_GAMING_TABLE_ID ");
      _sb.AppendLine(" INNER   JOIN CHIPS_SETS ON CHS_CHIP_SET_ID = GTCS_CHIPS_SET_ID ");
      _sb.AppendLine("  LEFT   JOIN GAMING_TABLES_TYPES ON GTT_GAMING_TABLE_TYPE_ID = GT_TYPE_ID ");
      // The last session is the highest CS_SESSION_ID of the table's cashier. The INNER JOIN
      // leaves out tables whose cashier has no session.
      _sb.AppendLine(" INNER   JOIN CASHIER_SESSIONS ON CS_SESSION_ID = (SELECT MAX(CS_SESSION_ID) FROM CASHIER_SESSIONS WHERE CS_CASHIER_ID = GT_CASHIER_ID) ");
      _sb.AppendLine(" WHERE   GT_ENABLED = 1                          ");
      _sb.AppendLine("   AND   GTCS_CHIPS_SET_ID = @pChipSetId         ");
      _sb.AppendLine(" ORDER   BY GT_NAME                              ");

      return ReadTable(_sb.ToString(), "GAMING_TABLES", ChipSetId, null);
    } // GetLastSessionsGamingTables

    // Initial float of a session by denomination: DENOMINATION, QUANTITY.
    public static DataTable GetInitialFloat(Int64 ChipSetId, Int64 CashierSessionId)
    {
      StringBuilder _sb;

      _sb = new StringBuilder();
      _sb.AppendLine("SELECT   CMD_DENOMINATION  AS DENOMINATION ");
      _sb.AppendLine("       , SUM(CMD_QUANTITY) AS QUANTITY     ");
      // The shared FROM/WHERE goes between the select list and the GROUP BY, so both float queries
      // filter the same movements.
      _sb.Append(InitialFloatFrom());
      // Quantities of every matching movement are summed per denomination.
      _sb.AppendLine(" GROUP   BY CMD_DENOMINATION               ");

      return ReadTable(_sb.ToString(), "INITIAL_FLOAT", ChipSetId, CashierSessionId);
    } // GetInitialFloat

    // Initial float of a session by chip (colour chips): CHIP_NAME, QUANTITY.
    public static DataTable GetInitialFloatChipColor(Int64 ChipSetId, Int64 CashierSessionId)
    {
      StringBuilder _sb;

      _sb = new StringBuilder();
      _sb.AppendLine("SELECT   CH_NAME           AS CHIP_NAME    ");
      _sb.AppendLine("       , SUM(CMD_QUANTITY) AS QUANTITY     ");
      _sb.Append(InitialFloatFrom());
      _sb.AppendLine(" GROUP   BY CH_NAME                        ");

      return ReadTable(_sb.ToString(), "INITIAL_FLOAT", ChipSetId, CashierSessionId);
    } // GetInitialFloatChipColor

    // The chips of the set the cage sent to the table's session.
    private static String InitialFloatFrom()
    {
      StringBuilder _sb;

      _sb = new StringBuilder();
      _sb.AppendLine("  FROM   CAGE_MOVEMENTS                      ");
      _sb.AppendLine(" INNER   JOIN CAGE_MOVEMENT_DETAILS ON CMD_MOVEMENT_ID = CGM_MOVEMENT_ID ");
      // Joining on the set restricts the details to chips of ChipSetId.
      _sb.AppendLine(" INNER   JOIN CHIPS_SETS_CHIPS ON CSC_CHIP_ID = CMD_CHIP_ID AND CSC_SET_ID = @pChipSetId ");
      _sb.AppendLine(" INNER   JOIN CHIPS ON CH_CHIP_ID = CMD_CHIP_ID ");
      _sb.AppendLine(" WHERE   CGM_CASHIER_SESSION_ID = @pCashierSessionId ");
      // Only cage movements of type ToGamingTable count as initial float.
      _sb.AppendLine("   AND   CGM_TYPE = @pToGamingTable         ");

      return _sb.ToString();
    } // InitialFloatFrom

    private static DataTable ReadTable(String Sql, String TableName, Int64? ChipSetId, Int64? CashierSessionId)
    {
      DataTable _table;

      _table = new DataTable(TableName);

      try
      {
        using (DB_TRX _db_trx = new DB_TRX())
        {
          using (SqlCommand _cmd = new SqlCommand(Sql, _db_trx.SqlTransaction.Connection, _db_trx.SqlTransaction))
          {
            _cmd.Parameters.Add("@pAllowed", SqlDbType.Bit).Value = true;
            _cmd.Parameters.Add("@pToGamingTable", SqlDbType.Int).Value = (Int32)CageOperationType.ToGamingTable;
            if (ChipSetId.HasValue)
            {
              _cmd.Parameters.Add("@pChipSetId", SqlDbType.BigInt).Value = ChipSetId.Value;
            }
            if (CashierSessionId.HasValue)
            {
              _cmd.Parameters.Add("@pCashierSessionId", SqlDbType.BigInt).Value = CashierSessionId.Value;
            }

            using (SqlDataAdapter _da = new SqlDataAdapter(_cmd))
            {
              _da.Fill(_table);
            }
          }
        }
      }
      catch (Exception _ex)
      {
        // A failure is logged and the table is still returned, possibly empty, so a caller sees no
        // difference from a query that found no rows.
        Log.Exception(_ex);
      }

      return _table;
    } // ReadTable

    #endregion
  } // GamingTableBusinessLogic
}
