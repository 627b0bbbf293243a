/*
 * Loads a gaming table's configuration, its seats and each seated player's account and play
 * session from a SqlDataReader whose columns are read by fixed position. ReadGamingTableData fills
 * table-level fields. ReadSeatTableData finds or creates the Seat for the row's position and gives
 * it a fresh TablePlaySession. ReadSeatAccountTableData then fills account fields and calls
 * ReadPlaySession, which writes into that new play session, so it must follow ReadSeatTableData
 * for the same seat. GetOpenedSessionData should run before seats are read, because
 * ReadSeatTableData copies the open session id only when one is loaded. All readers assume the
 * same column layout, and some columns, such as 23, 45, 49 and 53, are read by more than one
 * method.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using WELVOLIA.CommonA;
using Bralavia.Database;
using Bralavia.Logger;

namespace WELVOLIA.Common
{
  /// <summary>
  /// GamingTableLight class was defined with a subset of functions from Gaming Table for a quick read
  /// uses Dictionary to Seats
  /// </summary>
  public class GamingTableLight : WELVOLIA.Common.GamingTable
  {
    /// <summary>
    /// Seats is created here because ReadSeatTableData calls ContainsKey and Add on it without a
    /// null check.
    /// </summary>
    public GamingTableLight()
    {
      this.Seats = new Dictionary<Int64, Seat>();
    }

    #region METHODS

    /// <summary>
    /// Copies table, seat and virtual terminal ids from the seat, then maps reader columns onto the
    /// play session. NULL columns fall back to 0, zero amounts, Medium skill and speed, Playing
    /// status, false, null dates, or the default currency ISO code.
    /// </summary>
    private void ReadPlaySession(System.Data.SqlClient.SqlDataReader _reader, Seat seat)
    {
      seat.PlaySession.GamingTableId = seat.GamingTableId;
      seat.PlaySession.SeatId = seat.SeatId;
      seat.PlaySession.TerminalId = seat.VirtualTerminalId;

      seat.PlaySession.PlaySessionId = _reader.IsDBNull(6) ? 0 : (Int64)_reader.GetInt64(6);
      seat.PlaySession.AccountId = _reader.IsDBNull(7) ? 0 : (Int64)_reader.GetInt64(7);
      if (!_reader.IsDBNull(8)) seat.PlaySession.Started = (DateTime)_reader.GetDateTime(8);
      seat.PlaySession.PlayedAmount = (Currency)(_reader.IsDBNull(9) ? Decimal.Zero : (Decimal)_reader.GetDecimal(9));
      seat.PlaySession.PlayedMin = (Currency)(_reader.IsDBNull(10) ? Decimal.Zero : (Decimal)_reader.GetDecimal(10));
      seat.PlaySession.PlayedMax = (Currency)(_reader.IsDBNull(11) ? Decimal.Zero : (Decimal)_reader.GetDecimal(11));
      seat.PlaySession.PlayedAvg = (Currency)(_reader.IsDBNull(12) ? Decimal.Zero : (Decimal)_reader.GetDecimal(12));
      seat.PlaySession.Walk = _reader.IsDBNull(13) ? 0 : (Int64)_reader.GetInt64(13);
      seat.PlaySession.NetWin = (Currency)(_reader.IsDBNull(16) ? Decimal.Zero : (Decimal)_reader.GetDecimal(16));
      // Column 18 fills AwardedPoints and column 22 fills AwardedPointsCalculated; they are
      // separate values.
      seat.PlaySession.AwardedPoints = (Points)(_reader.IsDBNull(18) ? Decimal.Zero : (Decimal)_reader.GetDecimal(18));
      seat.PlaySession.AwardedPointsCalculated = (Points)(_reader.IsDBNull(22) ? Decimal.Zero : (Decimal)_reader.GetDecimal(22));
      seat.PlaySession.PlayerSkill = (GTPlaySessionPlayerSkill)(_reader.IsDBNull(19) ? GTPlaySessionPlayerSkill.Medium : (GTPlaySessionPlayerSkill)_reader.GetInt32(19));
      seat.PlaySession.PlayerSpeed = (GTPlayerTrackingSpeed)(_reader.IsDBNull(20) ? GTPlayerTrackingSpeed.Medium : (GTPlayerTrackingSpeed)_reader.GetInt32(20));
      if (!_reader.IsDBNull(21)) seat.PlaySession.Started_walk = (DateTime)_reader.GetDateTime(21);
      else seat.PlaySession.Started_walk = null;
      seat.PlaySession.Sequence = _reader.IsDBNull(24) ? 0 : (Int64)_reader.GetInt64(24);
      seat.PlaySession.CurrentBet = (Currency)(_reader.IsDBNull(28) ? Decimal.Zero : (Decimal)_reader.GetDecimal(28));
      seat.PlaySession.TotalSellChips = (Currency)(_reader.IsDBNull(29) ? Decimal.Zero : (Decimal)_reader.GetDecimal(29));
      seat.PlaySession.ChipsOut = (Currency)(_reader.IsDBNull(30) ? Decimal.Zero : (Decimal)_reader.GetDecimal(30));
      seat.PlaySession.ChipsIn = (Currency)(_reader.IsDBNull(31) ? Decimal.Zero : (Decimal)_reader.GetDecimal(31));
      if (!_reader.IsDBNull(32)) seat.PlaySession.Updated = (DateTime)_reader.GetDateTime(32);
      else seat.PlaySession.Updated = null;
      seat.PlaySession.LastPlayedAmount = (Currency)(_reader.IsDBNull(33) ? Decimal.Zero : (Decimal)_reader.GetDecimal(33));
      seat.PlaySession.LastPlaysCount = _reader.IsDBNull(34) ? 0 : (Int64)_reader.GetInt64(34);
      // Column 49 is also read as the table-wide Plays in ReadGamingTableData, so both get the
      // same value from the same row.
      seat.PlaySession.TablePlays = _reader.IsDBNull(49) ? 0 : (Int64)_reader.GetInt64(49);
      seat.PlaySession.Status = (GTPlaySessionStatus)(_reader.IsDBNull(50) ? GTPlaySessionStatus.Playing : (GTPlaySessionStatus)_reader.GetInt32(50));
      seat.PlaySession.AutoAction = _reader.IsDBNull(51) ? false : _reader.GetBoolean(51);
      seat.CounterUpdateBet = _reader.IsDBNull(53) ? 0 : (Int32)_reader.GetInt32(53);

      if (!_reader.IsDBNull(35)) seat.PlaySession.UpdatedPlayedCurrent = (DateTime)_reader.GetDateTime(35);
      else seat.PlaySession.UpdatedPlayedCurrent = null;

      seat.PlaySession.PlaysCount = _reader.IsDBNull(17) ? 0 : (Int64)_reader.GetInt64(17);
      seat.PlaySession.PlayerIsoCode = _reader.IsDBNull(46) ? GamingTableBusinessLogic.GetCurrencyISOCode() : (String)_reader.GetString(46);
      seat.PlaySession.InitialPlayInTable = _reader.IsDBNull(52) ? 0 : (Int64)_reader.GetInt64(52);

      // 23 - Selected speed 24 - min , 25 normal 26 - max
      seat.PlaySession.CurrentTableSpeed = (_reader.IsDBNull(23) || _reader.GetInt32(23) <= 0) ? GamingTableBusinessLogic.GetDefaultTimeOfAHand() : _reader.GetInt32(23);

    } // ReadPlaySession

    /// <summary>
    /// A row with NULL in column 0 leaves the object unchanged. Columns 1, 2, 45 and 55 are read
    /// without NULL checks, so a NULL there throws; the exception is logged and rethrown to the
    /// caller.
    /// </summary>
    public void ReadGamingTableData(System.Data.SqlClient.SqlDataReader _reader)
    {
      if (_reader.IsDBNull(0)) return;

      try
      {
        this.GamingTableId = (Int32)_reader.GetInt32(0);
        this.GamingTableName = (String)_reader.GetString(1);
        this.GamingTableType = (Int32)_reader.GetInt32(2);
        // The limit is taken from column 10 or 11, and from column 26 or 27 when that one is
        // NULL.
        this.BetMin = (Currency)(_reader.IsDBNull(10) ? _reader.GetDecimal(26) : _reader.GetDecimal(10));
        this.BetMax = (Currency)(_reader.IsDBNull(11) ? _reader.GetDecimal(27) : _reader.GetDecimal(11));
        this.TheoricHold = (Decimal)_reader.GetDecimal(45);
        this.GamingTableCode = (String)_reader.GetString(55);

        // A new dictionary is built on every call with Slow, Medium and Fast keys, and a missing
        // speed is stored as 0. The CurrentSpeed getter looks up SelectedSpeed in this dictionary,
        // so these three keys are the only selected speeds it can resolve.
        this.TableSpeeds = new Dictionary<GTPlayerTrackingSpeed, int>();
        this.TableSpeeds.Add(GTPlayerTrackingSpeed.Slow, _reader.IsDBNull(36) ? 0 : _reader.GetInt32(36));
        this.TableSpeeds.Add(GTPlayerTrackingSpeed.Medium, _reader.IsDBNull(23) ? 0 : _reader.GetInt32(23));
        this.TableSpeeds.Add(GTPlayerTrackingSpeed.Fast, _reader.IsDBNull(37) ? 0 : _reader.GetInt32(37));
        this.SelectedSpeed = (GTPlayerTrackingSpeed)(_reader.IsDBNull(38) ? 0 : _reader.GetInt32(38));

        // A NULL or 0 idle-play count falls back to the business-logic default for current-bet
        // warning plays.
        if (_reader.IsDBNull(43) || (_reader.IsDBNull(43) ? 0 : _reader.GetInt32(43)) == 0)
          this.TableIdlePlays = GamingTableBusinessLogic.GetCurrentBetWarningElapsedPlays();
        else
          this.TableIdlePlays = _reader.GetInt32(43);

        // Paused is true only when column 39 is non-NULL and true.
        if (_reader.IsDBNull(39)) this.GamingTablePaused = false;
        else if (_reader.GetBoolean(39)) this.GamingTablePaused = true;
        else this.GamingTablePaused = false;

        // A NULL cashier becomes 0 rather than null, so CashierId is never null after this call.
        this.CashierId = _reader.IsDBNull(42) ? (int?)0 : (int?)_reader.GetInt32(42);
        this.Sequence = _reader.IsDBNull(41) ? 0 : _reader.GetInt64(41);
        this.IsIntegrated = !_reader.IsDBNull(44) && _reader.GetBoolean(44);
        this.PlaysToAutoPause = _reader.IsDBNull(47) ? 0 : _reader.GetInt32(47);
        this.PlaysToAutoExcluded = _reader.IsDBNull(48) ? 0 : _reader.GetInt32(48);
        this.Plays = _reader.IsDBNull(49) ? 0 : _reader.GetInt64(49);
        this.MaxPlayersAllowed = _reader.IsDBNull(54) ? 0 : _reader.GetInt32(54);
        this.PlayerMustEnterInPauseMode = !_reader.IsDBNull(62) && _reader.GetBoolean(62);
        this.PlaysNeedsToHaveBuyChipsIn = !_reader.IsDBNull(63) && _reader.GetBoolean(63);
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
        throw;
      }

    } //ReadGamingTableData

    /// <summary>
    /// Returns null when column 3 (the seat position key) is NULL. Otherwise the same Seat object
    /// is reused for repeated keys, so later rows update it instead of adding duplicates.
    /// </summary>
    public Seat ReadSeatTableData(System.Data.SqlClient.SqlDataReader _reader)
    {
      if (_reader.IsDBNull(3))
        return null;

      Seat aux_seat;
      Int64 position_key = _reader.GetInt64(3);

      // Return an specific seat or , create a new seat 
      if (Seats.ContainsKey(position_key))
      {
        aux_seat = Seats[position_key];
      }
      else
      {
        aux_seat = new Seat();
        aux_seat.SeatId = position_key;
        Seats.Add(position_key, aux_seat);
      }

      aux_seat.VirtualTerminalId = (Int32)_reader.GetInt32(5);
      aux_seat.GamingTableId = (Int32)_reader.GetInt32(0);
      aux_seat.TheoricHold = (Decimal)_reader.GetDecimal(45);
      aux_seat.SeatPosition = _reader.IsDBNull(25) ? 0 : (Int32?)_reader.GetInt32(25);
      // Each call replaces the play session with an empty one, discarding any values from an
      // earlier row for the same seat.
      aux_seat.PlaySession = new TablePlaySession();

      if (GamingTableSession != null)
      {
        aux_seat.GamingTableSessionId = this.GamingTableSession.GamingTableSessionId;
      }

      return aux_seat;
    } //ReadSeatTableData

    /// <summary>
    /// Fills the seat's visible track data from the AC_TRACK_DATA column, then reads account,
    /// holder and play session data only when column 56 is non-NULL.
    /// </summary>
    public void ReadSeatAccountTableData(System.Data.SqlClient.SqlDataReader _reader, Seat seat)
    {
      String _track_data = _reader["AC_TRACK_DATA"].ToString();

      // Recycled track data is replaced through a lookup in a new transaction of its own,
      // independent of any caller transaction. That lookup uses seat.AccountId as it stands before
      // column 56 is assigned below.
      if (_track_data.Contains("-RECYCLED-"))
      {
        using (DB_TRX _db_trx = new DB_TRX())
        {
          if (Misc.IsOpenCloseLoopEnabled() && CardData.GetTrackDataC2Go(seat.AccountId, out _track_data, _db_trx.SqlTransaction))
          {
            seat.TrackData = WELVOLIA.CommonA.Misc.VisibleTrackdata(_track_data);
          }
          else
          {
            // When the lookup is disabled or fails, a fixed placeholder is shown instead of track
            // data.
            seat.TrackData = "----------";
          }
        }
      }
      else
      {
        // A failed conversion only logs a warning, and whatever _track_data holds is still made
        // visible.
        if (!CardNumber.TrackDataToExternal(out _track_data, _track_data, 0))
        {
          Log.Warning(String.Format("TrackData is incorrect for AccountId = {0}", seat.AccountId));
        }
        seat.TrackData = WELVOLIA.CommonA.Misc.VisibleTrackdata(_track_data);
      }

      if (!_reader.IsDBNull(56))
      {
        seat.AccountId = (Int64)_reader.GetSqlInt64(56);
        seat.PlayerType = (GTPlayerType)_reader.GetInt32(14);
        seat.VirtualTerminalName = _reader.GetString(15);
        seat.CounterUpdateBet = _reader.IsDBNull(53) ? 0 : (Int32)_reader.GetInt32(53);

        // Holder Name may be Customer Name, Player or Mobilebank name or null
        seat.HolderName = _reader["AC_HOLDER_NAME"].ToString();
        // An empty holder name gets a label by player type: Registered keeps it empty, Provisional
        // and any other type get a resource string, and FirstName becomes the empty original.
        if (seat.HolderName == "")
        {
          switch (seat.PlayerType)
          {
            case GTPlayerType.Registered:
              seat.FirstName = "";
              break;

            case GTPlayerType.Provisional:
              seat.FirstName = seat.HolderName;
              seat.HolderName = Resource.String("STR_CASHIER_GAMING_TABLE_PLAYER_UNKNOWN_BUTTON");
              break;

            default:
              seat.FirstName = seat.HolderName;
              seat.HolderName = Resource.String("STR_UC_CARD_CARD_HOLDER_ANONYMOUS");
              break;
          }
        }
        else
        {
          seat.FirstName = _reader["AC_HOLDER_NAME3"].ToString();
        }

        seat.HolderLevel = _reader.GetInt32(58);
        // Points are truncated toward zero, so 12.9 becomes 12.
        seat.Points = (Points)Math.Truncate(_reader.GetDecimal(60));
        ReadPlaySession(_reader, seat);
      }
    } // ReadSeatAccountTableData

    /// <summary>
    /// Loads the table's open session into GamingTableSession; when none is found, the previous
    /// value is kept and the method returns false.
    /// </summary>
    public Boolean GetOpenedSessionData(System.Data.SqlClient.SqlTransaction trx)
    {
      GamingTablesSessions _opened_session;

      if (GamingTablesSessions.GetOpenedSession(this.GamingTableId, out _opened_session, trx))
      {
        this.GamingTableSession = _opened_session;

        return true;
      }

      return false;
    } // GetOpenedSessionData

    /// <summary>
    /// Function that get the limits configured in a gaming table
    /// </summary>
    /// <param name="trx"></param>
    public void GetTableLimits(System.Data.SqlClient.SqlTransaction trx)
    {
      // Replaces the accepted ISO code limits on each call, using GamingTableId, so that id must
      // be set first.
      this.TableAceptedIsoCode = new TableLimitsDictionary(this.GamingTableId , trx);
    }
    #endregion

  }//class gaming Table Seat Light
}//namespace WELVOLIA.Common
