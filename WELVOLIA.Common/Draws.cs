/*
 * Works out how many raffle numbers ("draw tickets") a player account has earned and issues them.
 * It also manages the reservations held in DRAW_TICKETS_PENDING. The main path runs from the
 * CommonGenerateTickets overloads into CommonGenerateTickets3. That method reads the account's
 * play and cash-in rows, locks the draws that apply, checks each draw's eligibility filters and
 * turns spending into numbers per gaming day. It then passes three lists (direct, pending,
 * activation) to CommonGenerateTickets3_CreateData, which calls CreateTicket or
 * CreatePendingTicket. The points-based, preassigned and POS-pending generators share a shorter
 * pattern: read awarded numbers, lock one draw, cap the count, split it into voucher-sized groups,
 * create tickets. CreateTicket takes a consecutive number range by advancing DRAWS.DR_LAST_NUMBER
 * inside the caller's transaction, so callers must supply a live transaction and normally commit
 * or roll it back themselves.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Collections.Generic;
using System.Text;
using WELVOLIA.Common;
using WELVOLIA.Common.Junkets;
using WELVOLIA.Common.TITO;
using Bralavia.Vouchers.Application;
using Bralavia.Constants.Legacy;
using Bralavia.Database;
using Bralavia.Logger;
using GetTicketCodes = Bralavia.Constants.Legacy.DrawTicketLogic.GetTicketCodes;
using DrawType = Bralavia.Constants.Legacy.Draws.DrawType;
using DrawEntryType = Bralavia.Constants.Legacy.Draws.DrawEntryType;
using DRAW_OFFER_SOURCE = Bralavia.Constants.Legacy.Draws.DRAW_OFFER_SOURCE;
using AutoPrintDrawTicketStatus = Bralavia.Constants.Legacy.AutoPrintDrawTickets.AutoPrintDrawTicketStatus;
using VoucherBusinessLogics = Bralavia.Vouchers.Application.VoucherBusinessLogics;

namespace WELVOLIA.Common
{
  /// <summary>
  /// Holds only static members and keeps no instance state. Everything that carries over between
  /// calls lives in the database, in the SqlTransaction passed in, or in the DrawTicket,
  /// DrawNumbers and GenerateTicketsAccountInfo objects that the methods mutate and pass to each
  /// other.
  /// </summary>
  public class Draws
  {
    #region " Constants "

    /// <summary>
    /// Hard ceiling on printed tickets per generation run. The general parameter
    /// Cashier.DrawTicket/MaxTicketsPerOperation can lower it, but both readers wrap the parameter
    /// in Math.Min with this constant. A configured 250 therefore still yields 100, while a
    /// configured 40 yields 40.
    /// </summary>
    private const Int32 DEFAULT_MAX_TICKETS_PER_OPERATION = 100;

    #endregion // Constants

    #region " Public Methods "

    /// <summary>
    ///   Generates the number of Draw tickets allowed, consuming the specific points amount
    /// </summary>
    /// <param name="Card"></param>
    /// <param name="PointsToSpent">Points to consume</param>
    /// <param name="DrawId">Draw Id</param>
    /// <param name="OnlyCheck">Only check and do not spend points. Requirements check</param>
    /// <param name="SqlTrx"></param>
    /// <param name="AwardedNumbersPerDraw"></param>
    /// <param name="SpentPoints"></param>
    /// <param name="TicketList"></param>
    /// <returns>GetTicketCodes</returns>
    public static GetTicketCodes GenerateTicketsByPoints(Int64 OperationId
                                                   , CardData Card
                                                   , Decimal PointsToSpent
                                                   , Int64 DrawId
                                               , Boolean OnlyCheck
                                               , SqlTransaction SqlTrx
                                               , out DrawNumberList AwardedNumbersPerDraw
                                               , out Points SpentPoints
                                               , out List<DrawTicket> TicketList)
    {
      // Convenience overload that forwards with AddPlaySession set to true. The main overload then
      // asks the card for its current or last play session id before it creates any ticket.
      return GenerateTicketsByPoints(OperationId,
                                      Card,
                                      PointsToSpent,
                                      DrawId,
                                      OnlyCheck,
                                      true,
                                      SqlTrx,
                                      out AwardedNumbersPerDraw,
                                      out SpentPoints,
                                      out TicketList);
    }

    /// <summary>
    /// Converts a points budget into numbers for one draw: floor(PointsToSpent / NumberPoints),
    /// capped by the draw's per-day-per-player limit and by MaxNumbersAvailable, then split into
    /// voucher-sized groups. Failures come back as GetTicketCodes values rather than exceptions. An
    /// unexpected exception is logged and reported as DB_ERROR with AwardedNumbersPerDraw reset to
    /// an empty list.
    /// </summary>
    public static GetTicketCodes GenerateTicketsByPoints(Int64 OperationId
                                   , CardData Card
                                   , Decimal PointsToSpent
                                   , Int64 DrawId
                                       , Boolean OnlyCheck
                                       , Boolean AddPlaySession
                                       , SqlTransaction SqlTrx
                                       , out DrawNumberList AwardedNumbersPerDraw
                                       , out Points SpentPoints
                                       , out List<DrawTicket> TicketList)
    {
      // All three out parameters get empty values first, so every early return below leaves the
      // caller with usable, empty results.
      AwardedNumbersPerDraw = new DrawNumberList();
      TicketList = new List<DrawTicket>();
      SpentPoints = (Points)0m;
      List<DrawTicket> _tickets;
      DrawTicket _draw_ticket;

      try
      {
        List<DrawTicket> _ticket_list;
        _ticket_list = new List<DrawTicket>();
        DrawNumberList _ticket_draw_numbers = new DrawNumberList();
        Int64 _max_numbers_draw;
        Int64 _tickets_num;
        Int64 _draw_num;
        // _awarded_till_today is what the account already holds for this draw today.
        // _assigned_till_today is the day's total after this grant, which is passed on to every
        // DrawNumbers created here.
        Int64 _awarded_till_today;
        Int64 _assigned_till_today;
        DateTime _today;
        Int64 _current_session_id;

        // A private DB_TRX is opened on every call but becomes the working transaction only in
        // check mode. A pure requirements check therefore never takes locks or writes through the
        // caller's SqlTrx.
        using (DB_TRX _db_trx = new DB_TRX())
        {
          SqlTransaction _trx = SqlTrx;
          // In check mode the private transaction replaces the caller's one for the reads and
          // locks below.
          if (OnlyCheck)
          {
            _trx = _db_trx.SqlTransaction;
          }

          // Get Numbers
          if (!DrawTicketLogic.GetAccountDrawNumbers(Card.AccountId, ref AwardedNumbersPerDraw, true, _trx))
          {
            // Awarded numbers could not be read, so no limit can be computed; nothing has been
            // written yet.
            return GetTicketCodes.DB_ERROR;
          }

          // Lock Draws related with this level
          _tickets = DrawTicketLogic.LockApplicableDraws(Card.PlayerTracking.CardLevel, DrawId, _trx);
          if (OnlyCheck)
          {
            // In check mode the locks taken by LockApplicableDraws are released at once. Nothing
            // later in a check writes to the database, so no open transaction is needed after this
            // point.
            _db_trx.Rollback();
          }
          if (_tickets.Count <= 0)
          {
            // No draw applies to this card level, or DrawId did not match one that
            // LockApplicableDraws returned.
            return GetTicketCodes.NO_DRAW;
          }

          // Only the first draw LockApplicableDraws returns is used, even if the list has more.
          _draw_ticket = _tickets[0];

          // Zero points per number is not allowed
          if (_draw_ticket.NumberPoints <= 0)
          {
            // NumberPoints is the divisor a few steps below. A zero or negative cost would divide
            // by zero or yield a negative count, so such a draw is treated as unavailable.
            return GetTicketCodes.NO_DRAW;
          }

          // Check CardLevel
          if (!WELVOLIA.CommonA.Misc.IsLevelAllowed(Card.PlayerTracking.CardLevel, _draw_ticket.LevelFilter))
          {
            // The level, gender and VIP checks run against the card's player tracking data. Any
            // mismatch makes the draw unavailable rather than an error.
            return GetTicketCodes.NO_DRAW;
          }

          // Check Holder Gender
          if (!WELVOLIA.CommonA.Misc.IsGenderAllowed(Card.PlayerTracking.HolderGender, _draw_ticket.GenderFilter))
          {
            return GetTicketCodes.NO_DRAW;
          }

          // Check Holder IsVIP
          if (!WELVOLIA.CommonA.Misc.IsVIP(Card.PlayerTracking.HolderIsVIP, _draw_ticket.IsVIP))
          {
            return GetTicketCodes.NO_DRAW;
          }

          // Gets Numbers awarded today (or between Opening Hour and Closing Hour)
          _today = WELVOLIA.CommonA.Misc.TodayOpening();

          // Numbers already awarded for this draw since today's opening, taken from the list
          // GetAccountDrawNumbers filled above.
          _awarded_till_today = AwardedNumbersPerDraw.TotalNumbers(_draw_ticket.DrawId, _today);

          // Target total for the day before any caps. With 3 numbers already held, 250 points and
          // a cost of 100 per number, this is 3 + 2 = 5. The integer cast drops the remaining 50
          // points, and they are not charged.
          _max_numbers_draw = _awarded_till_today + (Int64)(PointsToSpent / _draw_ticket.NumberPoints);

          // Check number of numbers per day         
          if (_draw_ticket.LimitPerDayAndPlayer < Int32.MaxValue)
          {
            if (_awarded_till_today >= _draw_ticket.LimitPerDayAndPlayer)
            {
              return GetTicketCodes.MAX_NUMBERS;
            }
          }


          // Clamps the day's total to the daily limit; without a limit the Int32.MaxValue marker
          // leaves it unchanged. With a limit of 4 the total of 5 from the example becomes 4.
          _max_numbers_draw = Math.Min(_max_numbers_draw, _draw_ticket.LimitPerDayAndPlayer);

          // The day's total after this grant, never below what was already held. In the example,
          // max(4, 3) = 4.
          _assigned_till_today = Math.Max(_max_numbers_draw, _awarded_till_today);

          // Turns the day's total into the count newly granted now. In the example, 4 - 3 = 1
          // number.
          _max_numbers_draw -= _awarded_till_today;

          // Check negatives
          _max_numbers_draw = Math.Max(0, _max_numbers_draw);

          // Check Draw.MaxNumbersAvailable
          _max_numbers_draw = Math.Min(_max_numbers_draw, _draw_ticket.MaxNumbersAvailable);

          // Check zero
          if (_max_numbers_draw == 0)
          {
            // Reached when nothing is left after the caps, for example when MaxNumbersAvailable is
            // 0 or the limit equals what is already held.
            return GetTicketCodes.DRAW_MAX_REACHED;
          }

          // Records the grant in the caller-visible list. The same count serves as both the
          // pending and the real figure, together with the new day total.
          AwardedNumbersPerDraw.Update(_draw_ticket, _today, _max_numbers_draw, _max_numbers_draw, _assigned_till_today, 0);

          _tickets_num = (_max_numbers_draw + _draw_ticket.MaxNumbersPerVoucher - 1) / _draw_ticket.MaxNumbersPerVoucher;

          // Points are charged only for numbers actually granted, so the capped single number
          // above costs 100 points even though 250 were offered.
          SpentPoints = (Points)(_max_numbers_draw * _draw_ticket.NumberPoints);

          // Splits the grant into near-equal groups of at most MaxNumbersPerVoucher, one group per
          // ticket. Each pass takes remaining / ceil(remaining / perVoucher). For 25 numbers with
          // 10 per voucher: 25/3 = 8, then 17/2 = 8, then 9/1 = 9, giving groups of 8, 8 and 9.
          // MaxNumbersPerVoucher must be positive or the ceiling division fails.
          while (_max_numbers_draw > 0)
          {
            _tickets_num = (_max_numbers_draw + _draw_ticket.MaxNumbersPerVoucher - 1) / _draw_ticket.MaxNumbersPerVoucher;

            _draw_num = _max_numbers_draw / _tickets_num;

            // Add ticket
            _ticket_draw_numbers.Add(new DrawNumbers(_draw_ticket, _today, _draw_num, _draw_num, _assigned_till_today, 0));

            // The loop ends when the last pass takes the whole remainder, because ceil(n /
            // perVoucher) is 1 once n fits in a single voucher.
            _max_numbers_draw -= _draw_num;
          }

          // Check add any
          if (_ticket_draw_numbers.Count == 0)
          {
            // No group was produced, so there is nothing to issue.
            return GetTicketCodes.NO_DRAW;
          }

          if (OnlyCheck)
          {
            // A check stops here with OK. AwardedNumbersPerDraw already shows what would be
            // granted, but no flag, ticket or voucher has been written.
            return GetTicketCodes.OK;
          }

          // Session id stays 0 unless AddPlaySession is set. CalculateSesssionId below may still
          // overwrite it for each group.
          _current_session_id = 0;
          if (AddPlaySession)
          {
            // Reads the card's current or last play session before flags are touched, so every
            // ticket in this run starts from the same session.
            _current_session_id = Card.GetCurrentOrLastPlaySessionId();
          }

          // Spend flags
          if (!SpendAccountFlags(Card.AccountId, _draw_ticket, _trx))
          {
            return GetTicketCodes.DB_ERROR;
          }

          // Assign flags
          if (!AssignAccountFlags(Card.AccountId, _draw_ticket, _trx))
          {
            return GetTicketCodes.DB_ERROR;
          }

          foreach (DrawNumbers _tn in _ticket_draw_numbers)
          {
            DrawTicket _draw_temp = null;

            // Multi-origin on draw tickets.
            _tn.Draw.Origin = CalculateSesssionId(Card, _tn.Draw.Origin, ref _current_session_id);

            // PerPoints true marks each ticket row as bought with points. The first failing group
            // aborts with DB_ERROR. Tickets already inserted in this loop remain in the
            // transaction until its owner commits or rolls back.
            if (!CreateTicket(_tn.Draw, _tn.AwardedDay, (Int32)_tn.PendingNumbers, Card, true, OperationId, _current_session_id, ref _draw_temp, _trx))
            {
              Log.Error(String.Format("GenerateTicketsByPoints() ==> CreateTicket(). OperationId: {0}; AccountId: {1} ", OperationId, Card.AccountId));

              return GetTicketCodes.DB_ERROR;
            }

            // Only tickets whose CreationCode is OK are returned in TicketList.
            if (_draw_temp.CreationCode == GetTicketCodes.OK)
            {
              _ticket_list.Add(_draw_temp);
            }
          }

          // TicketList is replaced only after every group was issued, so on an early return the
          // caller still holds the empty list from the start.
          TicketList = _ticket_list;
        }

        // The private DB_TRX is disposed without a commit. Outside check mode it was never used,
        // so all writes belong to the caller's transaction.
        return GetTicketCodes.OK;
      }
      catch (Exception _ex)
      {
        // Any unexpected exception is logged, and AwardedNumbersPerDraw is reset so the caller
        // does not show a partial grant.
        Log.Exception(_ex);
        AwardedNumbersPerDraw = new DrawNumberList();
      }

      return GetTicketCodes.DB_ERROR;

    } // GenerateTicketsByPoints

    /// <summary>
    ///   Generates the number of Draw tickets allowed, generating the specific entries (pppReserved)
    /// </summary>
    /// <param name="AccountId">Account ID</param>
    /// <param name="Entries">Entries</param>
    /// <param name="DrawId">Draw Id</param>
    /// <param name="OnlyCheck">Only check and do not spend points. Requirements check</param>
    /// <param name="SqlTrx"></param>
    /// <param name="AwardedNumbersPerDraw"></param>
    /// <param name="TicketList"></param>
    /// <returns>GetTicketCodes</returns>
    public static GetTicketCodes GeneratePreassignedTickets( Int64 OperationId
                                                           , Int64 AccountId
                                                           , Int64 Entries
                                                           , Int64 DrawId
                                                           , Boolean OnlyCheck
                                                           , SqlTransaction SqlTrx
                                                           , out DrawNumberList AwardedNumbersPerDraw
                                                           , out List<DrawTicket> TicketList )
    {
      // Issues a fixed number of entries (Entries) for one draw to an account loaded by id. There
      // are no level, gender, VIP or daily-limit checks; only the draw's MaxNumbersAvailable caps
      // the count. LockApplicableDrawsNoDate is used instead of the dated lock. Tickets are marked
      // as per-points and need no points or flags. InsertAccountSegment calls this for each
      // preassigned row.
      List<DrawTicket>  _tickets;
      DrawTicket        _draw_ticket;
      List<DrawTicket>  _ticket_list;
      DrawNumberList    _ticket_draw_numbers;
      Int64             _numbers;
      Int64             _max_numbers_draw;
      Int64             _tickets_num;
      Int64             _draw_num;
      Int64             _awarded_till_today;
      Int64             _assigned_till_today;
      DateTime          _today;
      CardData          _card_data;

      // The card is read by account id before the try block and without the transaction. Its
      // AccountId and card level drive the calls below.
      _card_data = new CardData();
      CardData.DB_CardGetAllData (AccountId, _card_data);

      AwardedNumbersPerDraw     = new DrawNumberList();
      TicketList                = new List<DrawTicket>();

      try
      {
        using ( DB_TRX _db_trx = new DB_TRX() )
        {
          SqlTransaction _trx = SqlTrx;

          // Same check-mode switch as the points generator: a check works on a private transaction
          // that is rolled back right after locking.
          if ( OnlyCheck )
          {
            _trx = _db_trx.SqlTransaction;
          }

          _ticket_list                      = new List<DrawTicket>();
          _ticket_draw_numbers              = new DrawNumberList();

          // Get Numbers
          if ( !DrawTicketLogic.GetAccountDrawNumbers( _card_data.AccountId, ref AwardedNumbersPerDraw, true, _trx) )
          {
            // Awarded numbers could not be read for the account.
            return GetTicketCodes.DB_ERROR;
          }

          // Lock Draws related with this level
          _tickets = DrawTicketLogic.LockApplicableDrawsNoDate(_card_data.PlayerTracking.CardLevel, DrawId, false, _trx);

          if ( OnlyCheck )
          {
            _db_trx.Rollback();
          }
          // No draw was found for DrawId at the account's level.
          if ( _tickets.Count <= 0 )
          {
            return GetTicketCodes.NO_DRAW;
          }

          _draw_ticket = _tickets[0];

          // Gets Numbers awarded today (or between after submitted day)
          _today = WELVOLIA.CommonA.Misc.TodayOpening();

          // Numbers this account already holds for the draw since today's opening.
          _awarded_till_today = AwardedNumbersPerDraw.TotalNumbers( _draw_ticket.DrawId, _today );

          // Get Numbers to assign
          _numbers = Entries;

          // No daily limit is applied to preassigned entries. With 2 already held and Entries 5,
          // the day total becomes 7 and _assigned_till_today is 7.
          _max_numbers_draw = _awarded_till_today + _numbers;
          _assigned_till_today = Math.Max( _max_numbers_draw, _awarded_till_today );
          // Back to the new count (7 - 2 = 5). It is then clamped to zero or more and capped at
          // MaxNumbersAvailable on the following lines.
          _max_numbers_draw   -= _awarded_till_today;

          // Check negatives
          _max_numbers_draw = Math.Max( 0, _max_numbers_draw );

          // Check Draw.MaxNumbersAvailable
          _max_numbers_draw = Math.Min( _max_numbers_draw, _draw_ticket.MaxNumbersAvailable );

          // Check zero
          if (_max_numbers_draw == 0)
          {
            // Entries of zero or less, or a draw with no numbers left, both end here.
            return GetTicketCodes.DRAW_MAX_REACHED;
          }

          // Records the grant in the caller-visible awarded list before the groups are built.
          AwardedNumbersPerDraw.Update( _draw_ticket, _today, _max_numbers_draw, _max_numbers_draw, _assigned_till_today, 0 );

          _tickets_num      = ( _max_numbers_draw + _draw_ticket.MaxNumbersPerVoucher - 1 ) / _draw_ticket.MaxNumbersPerVoucher;

          // Same even split as the points path. For example, 5 entries with 2 per voucher give
          // groups of 1, 2 and 2.
          while (_max_numbers_draw > 0)
          {
            _tickets_num      = ( _max_numbers_draw + _draw_ticket.MaxNumbersPerVoucher - 1 ) / _draw_ticket.MaxNumbersPerVoucher;

            _draw_num         = _max_numbers_draw / _tickets_num;

            _ticket_draw_numbers.Add( new DrawNumbers( _draw_ticket, _today, _draw_num, _draw_num, _assigned_till_today, 0 ) );

            _max_numbers_draw -= _draw_num;
          }

          // Check add any
          if (_ticket_draw_numbers.Count == 0)
          {
            // No group was produced, so there is nothing to issue.
            return GetTicketCodes.NO_DRAW;
          }

          if ( OnlyCheck )
          {
            // A check ends after the computation, with no ticket rows written.
            return GetTicketCodes.OK;
          }

          // Starts at 0; CalculateSesssionId fills it from the card for each group according to
          // the draw's origin.
          Int64 _current_session_id;
          _current_session_id = 0;
          foreach ( DrawNumbers _tn in _ticket_draw_numbers )
          {
            DrawTicket _draw_temp = null;

            // CalculateSesssionId may also change the draw's Origin, and the new Origin is stored
            // on the shared draw object used by later groups.
            _tn.Draw.Origin = CalculateSesssionId(_card_data, _tn.Draw.Origin, ref _current_session_id);

            // Tickets are created with PerPoints true and the caller's transaction. Any failure
            // aborts the remaining groups and returns DB_ERROR.
            if (!CreateTicket(_tn.Draw, _tn.AwardedDay, (Int32)_tn.PendingNumbers, _card_data, true, OperationId, _current_session_id, ref _draw_temp, _trx))
            {
              Log.Error(String.Format("GenerateTicketsByPoints() ==> CreateTicket(). OperationId: {0}; AccountId: {1} ", OperationId, _card_data.AccountId));

              return GetTicketCodes.DB_ERROR;
            }

            if ( _draw_temp.CreationCode == GetTicketCodes.OK )
            {
              _ticket_list.Add( _draw_temp );
            }
          }

          // TicketList is replaced only once the whole loop succeeds.
          TicketList = _ticket_list;
        }

        return GetTicketCodes.OK;
      }
      catch ( Exception _ex )
      {
        // Any exception becomes DB_ERROR with an emptied awarded list.
        Log.Exception(_ex);
        AwardedNumbersPerDraw = new DrawNumberList();
      }

      return GetTicketCodes.DB_ERROR;

    } // GeneratePreassignedTickets

    /// <summary>
    ///   Generates the number of Draw tickets allowed for provided POS pending reserved numbers
    /// </summary>
    /// <param name="AccountId">Accound ID</param>
    /// <param name="PosId">POS ID</param>
    /// <param name="Entries">Entries</param>
    /// <param name="DrawId">Draw Id</param>
    /// <param name="OnlyCheck">Only check and do not spend points. Requirements check</param>
    /// <param name="SqlTrx"></param>
    /// <param name="AwardedNumbersPerDraw"></param>
    /// <param name="TicketList"></param>
    /// <returns>GetTicketCodes</returns>
    public static GetTicketCodes ActivatePosPendingTickets( Int64 OperationId
                                                          , Int64 AccountId
                                                          , Int64 PosId
                                                          , Int64 Entries
                                                          , Int64 DrawId
                                                          , Boolean OnlyCheck
                                                          , SqlTransaction SqlTrx
                                                          , out DrawNumberList AwardedNumbersPerDraw
                                                          , out List<DrawTicket> TicketList )
    {
      // Issues tickets for the account's POS-pending numbers on one draw. The count comes from
      // AwardedNumbersPerDraw.NumPosPendingNumbers after the awarded numbers are read, not from
      // the Entries argument. Tickets are created with PerPoints false. Outside check mode the
      // working transaction is committed here, once all groups are created.
      List<DrawTicket>  _tickets;
      DrawTicket        _draw_ticket;
      List<DrawTicket>  _ticket_list;
      DrawNumberList    _ticket_draw_numbers;
      Int64             _numbers;
      Int64             _max_numbers_draw;
      Int64             _tickets_num;
      Int64             _draw_num;
      Int64             _awarded_till_today;
      Int64             _assigned_till_today;
      DateTime          _today;
      CardData          _card_data;

      // Loads the card by account id outside any transaction; its level decides which draws can be
      // locked.
      _card_data = new CardData();
      CardData.DB_CardGetAllData (AccountId, _card_data);

      AwardedNumbersPerDraw     = new DrawNumberList();
      TicketList                = new List<DrawTicket>();

      try
      {
        using ( DB_TRX _db_trx = new DB_TRX() )
        {
          SqlTransaction _trx = SqlTrx;

          // A check runs on the private transaction.
          if ( OnlyCheck )
          {
            _trx = _db_trx.SqlTransaction;
          }

          _ticket_list                      = new List<DrawTicket>();
          _ticket_draw_numbers              = new DrawNumberList();

          // Get Numbers
          if ( !DrawTicketLogic.GetAccountDrawNumbers( _card_data.AccountId, ref AwardedNumbersPerDraw, true, _trx) )
          {
            // Awarded numbers, including the POS-pending counter used below, could not be read.
            return GetTicketCodes.DB_ERROR;
          }

          // Lock Draws related with this level
          _tickets = DrawTicketLogic.LockApplicableDrawsNoDate( _card_data.PlayerTracking.CardLevel, DrawId, false, _trx);
          // No draw at this level matched DrawId.
          if ( _tickets.Count <= 0 )
          {
            return GetTicketCodes.NO_DRAW;
          }

          _draw_ticket = _tickets[0];

          // Gets Numbers awarded today (or between after submitted day)
          _today = WELVOLIA.CommonA.Misc.TodayOpening();

          // Numbers this account already holds for the draw since today's opening.
          _awarded_till_today = AwardedNumbersPerDraw.TotalNumbers( _draw_ticket.DrawId, _today );

          // Get Numbers to assign
          _numbers = (Int64)AwardedNumbersPerDraw.NumPosPendingNumbers;
          // The POS-pending total is read from the list GetAccountDrawNumbers just filled. With 4
          // pending and 1 already held, the day total is 5 and the new count is 4.
          _max_numbers_draw = _awarded_till_today + _numbers;
          _assigned_till_today = Math.Max( _max_numbers_draw, _awarded_till_today );
          _max_numbers_draw   -= _awarded_till_today;

          // Check negatives
          _max_numbers_draw = Math.Max( 0, _max_numbers_draw );

          // Check Draw.MaxNumbersAvailable
          _max_numbers_draw = Math.Min( _max_numbers_draw, _draw_ticket.MaxNumbersAvailable );

          // Check zero
          if (_max_numbers_draw == 0)
          {
            // No pending numbers, or no room left in the draw.
            return GetTicketCodes.DRAW_MAX_REACHED;
          }

          // Records the grant in the awarded list returned to the caller.
          AwardedNumbersPerDraw.Update( _draw_ticket, _today, _max_numbers_draw, _max_numbers_draw, _assigned_till_today, 0 );

          _tickets_num      = ( _max_numbers_draw + _draw_ticket.MaxNumbersPerVoucher - 1 ) / _draw_ticket.MaxNumbersPerVoucher;

          // Same even split into voucher-sized groups as the other generators.
          while (_max_numbers_draw > 0)
          {
            _tickets_num      = ( _max_numbers_draw + _draw_ticket.MaxNumbersPerVoucher - 1 ) / _draw_ticket.MaxNumbersPerVoucher;

            _draw_num         = _max_numbers_draw / _tickets_num;

            _ticket_draw_numbers.Add( new DrawNumbers( _draw_ticket, _today, _draw_num, _draw_num, _assigned_till_today, 0 ) );

            _max_numbers_draw -= _draw_num;
          }

          // Check add any
          if (_ticket_draw_numbers.Count == 0)
          {
            // Nothing was split, so nothing is issued.
            return GetTicketCodes.NO_DRAW;
          }

          if ( OnlyCheck )
          {
            // A check stops before any ticket is created.
            return GetTicketCodes.OK;
          }

          Int64 _current_session_id;
          _current_session_id = 0;

          foreach ( DrawNumbers _tn in _ticket_draw_numbers )
          {
            DrawTicket _draw_temp = null;

            _tn.Draw.Origin = CalculateSesssionId(_card_data, _tn.Draw.Origin, ref _current_session_id);

            // PerPoints false marks these tickets as earned, not bought with points.
            if (!CreateTicket(_tn.Draw, _tn.AwardedDay, (Int32)_tn.PendingNumbers, _card_data, false, OperationId, _current_session_id, ref _draw_temp, _trx))
            {
              Log.Error(String.Format("GenerateTicketsByPoints() ==> CreateTicket(). OperationId: {0}; AccountId: {1} ", OperationId, _card_data.AccountId));

              return GetTicketCodes.DB_ERROR;
            }

            if ( _draw_temp.CreationCode == GetTicketCodes.OK )
            {
              _ticket_list.Add( _draw_temp );
            }
          }

          // This method commits the working transaction itself, unlike the other generators.
          // Outside check mode that is the caller's SqlTrx, so the caller receives it already
          // committed.
          _trx.Commit();

          TicketList = _ticket_list;
        }

        return GetTicketCodes.OK;
      }
      catch ( Exception _ex )
      {
        // Any exception becomes DB_ERROR with an emptied awarded list.
        Log.Exception(_ex);
        AwardedNumbersPerDraw = new DrawNumberList();
      }

      return GetTicketCodes.DB_ERROR;

    } // ActivatePosPendingTickets

    /// <summary>
    ///   Generates the number of Draw tickets allowed, to pay for electronic pending reserved numbers
    /// </summary>
    /// <param name="AccountId">Accound ID</param>
    /// <param name="Entries">Entries</param>
    /// <param name="DrawId">Draw Id</param>
    /// <param name="SqlTrx"></param>
    /// <param name="AwardedNumbersPerDraw"></param>
    /// <param name="TicketList"></param>
    /// <returns>GetTicketCodes</returns>
    public static GetTicketCodes GeneratePendingElectronicTickets( Int64 OperationId
                                                                 , Int64 AccountId
                                                                 , Int64 Entries
                                                                 , Int64 DrawId
                                                                 , SqlTransaction SqlTrx
                                                                 , out DrawNumberList AwardedNumbersPerDraw
                                                                 , out List<DrawTicket> TicketList )
    {
      // Issues Entries numbers for one draw from POS-pending reservations straight through the
      // caller's SqlTrx. There is no check mode and no private transaction. The draw comes from
      // GetPoSPendingDraw, and the awarded list is created empty here rather than read from the
      // database. ActivatePendingTickets calls this once per pending row.
      List<DrawTicket>  _tickets;
      DrawTicket        _draw_ticket;
      List<DrawTicket>  _ticket_list;
      DrawNumberList    _ticket_draw_numbers;
      Int64             _numbers;
      Int64             _max_numbers_draw;
      Int64             _tickets_num;
      Int64             _draw_num;
      Int64             _awarded_till_today;
      Int64             _assigned_till_today;
      DateTime          _today;
      CardData          _card_data;

      // Card data is loaded by id; it supplies the level for GetPoSPendingDraw and the session
      // lookups for each ticket.
      _card_data = new CardData();
      CardData.DB_CardGetAllData (AccountId, _card_data);

      AwardedNumbersPerDraw     = new DrawNumberList();
      TicketList                = new List<DrawTicket>();

      try
      {
        _ticket_list                      = new List<DrawTicket>();
        _ticket_draw_numbers              = new DrawNumberList();

        // Lock Draws related with this level
        _tickets = DrawTicketLogic.GetPoSPendingDraw(DrawId, _card_data.PlayerTracking.CardLevel, SqlTrx);
        // No pending-capable draw matched DrawId at this level.
        if ( _tickets.Count <= 0 )
        {
          return GetTicketCodes.NO_DRAW;
        }

        _draw_ticket = _tickets[0];

        // Gets Numbers awarded today (or between after submitted day)
        _today = WELVOLIA.CommonA.Misc.TodayOpening();

        // Reads from the list created empty a few steps above, not from the database.
        _awarded_till_today = AwardedNumbersPerDraw.TotalNumbers( _draw_ticket.DrawId, _today );

        // Get Numbers to assign
        _numbers = Entries;
        // Entries is taken as-is; no daily-per-player limit applies to pending reservations being
        // paid out.
        _max_numbers_draw = _awarded_till_today + _numbers;
        _assigned_till_today = Math.Max( _max_numbers_draw, _awarded_till_today );
        _max_numbers_draw   -= _awarded_till_today;

        // Check negatives
        _max_numbers_draw = Math.Max( 0, _max_numbers_draw );

        // Check Draw.MaxNumbersAvailable
        _max_numbers_draw = Math.Min( _max_numbers_draw, _draw_ticket.MaxNumbersAvailable );

        // Check zero
        if (_max_numbers_draw == 0)
        {
          // Entries of zero or less, or a draw with no room left.
          return GetTicketCodes.DRAW_MAX_REACHED;
        }

        // Records the grant in the caller-visible awarded list.
        AwardedNumbersPerDraw.Update( _draw_ticket, _today, _max_numbers_draw, _max_numbers_draw, _assigned_till_today, 0 );

        _tickets_num      = ( _max_numbers_draw + _draw_ticket.MaxNumbersPerVoucher - 1 ) / _draw_ticket.MaxNumbersPerVoucher;

        // Even split into voucher-sized groups; MaxNumbersPerVoucher must be positive.
        while (_max_numbers_draw > 0)
        {
          _tickets_num      = ( _max_numbers_draw + _draw_ticket.MaxNumbersPerVoucher - 1 ) / _draw_ticket.MaxNumbersPerVoucher;

          _draw_num         = _max_numbers_draw / _tickets_num;

          _ticket_draw_numbers.Add( new DrawNumbers( _draw_ticket, _today, _draw_num, _draw_num, _assigned_till_today, 0 ) );

          _max_numbers_draw -= _draw_num;
        }

        // Check add any
        if (_ticket_draw_numbers.Count == 0)
        {
          // Nothing was split, so nothing is issued.
          return GetTicketCodes.NO_DRAW;
        }

        // Filled for each group by CalculateSesssionId from the card's session data.
        Int64 _current_session_id = 0;

        foreach ( DrawNumbers _tn in _ticket_draw_numbers )
        {
          DrawTicket _draw_temp = null;

          _tn.Draw.Origin = CalculateSesssionId(_card_data, _tn.Draw.Origin, ref _current_session_id);

          // PerPoints false. Tickets are written through the caller's SqlTrx, and any failure
          // aborts with DB_ERROR.
          if (!CreateTicket(_tn.Draw, _tn.AwardedDay, (Int32)_tn.PendingNumbers, _card_data, false, OperationId, _current_session_id, ref _draw_temp, SqlTrx))
          {
            Log.Error(String.Format("GeneratePendingTickets() ==> CreateTicket(). OperationId: {0}; AccountId: {1} ", OperationId, _card_data.AccountId));

            return GetTicketCodes.DB_ERROR;
          }

          if ( _draw_temp.CreationCode == GetTicketCodes.OK )
          {
            _ticket_list.Add( _draw_temp );
          }
        }

        // The issued tickets are handed back only after the loop completes.
        TicketList = _ticket_list;

        return GetTicketCodes.OK;
      }
      catch ( Exception _ex )
      {
        // Any exception becomes DB_ERROR with an emptied awarded list.
        Log.Exception(_ex);
        AwardedNumbersPerDraw = new DrawNumberList();
      }

      return GetTicketCodes.DB_ERROR;

    } // GeneratePendingElectronicTickets

    
    /// <summary>
    /// Overload used with a PromoBox flag; it fixes IsAutoPrintDraw to false.
    /// </summary>
    public static Boolean CommonGenerateTickets(CardData Card
                                              , Boolean OnlyCheck
                                              , DrawNumberList DrawsToGenerate
                                              , Int64 SessionId
                                              , SqlTransaction SqlTrx
                                              , out DrawNumberList AwardedNumbersPerDraw
                                              , out List<DrawTicket> DrawTicketsList
                                              , out Int64 OperationId
                                              , Boolean IsPromoBox)
    {
      return CommonGenerateTickets(Card
                                        , OnlyCheck
                                        , DrawsToGenerate
                                        , SessionId
                                        , false
                                        , SqlTrx
                                        , out AwardedNumbersPerDraw
                                        , out DrawTicketsList
                                        , out OperationId
                                        , IsPromoBox
                                       );
    }
    /// <summary>
    /// Plain cashier overload: IsAutoPrintDraw and IsPromoBox are both false.
    /// </summary>
    public static Boolean CommonGenerateTickets(CardData Card
                                        , Boolean OnlyCheck
                                        , DrawNumberList DrawsToGenerate
                                        , Int64 SessionId
                                        , SqlTransaction SqlTrx
                                        , out DrawNumberList AwardedNumbersPerDraw
                                        , out List<DrawTicket> DrawTicketsList
                                        , out Int64 OperationId)
    {
      return CommonGenerateTickets(Card, OnlyCheck, DrawsToGenerate, SessionId, false, SqlTrx,
                                   out AwardedNumbersPerDraw, out DrawTicketsList,
                                   out OperationId, false);
    }
    /// <summary>
    /// Builds the short account snapshot from the card, so the filters read level, gender, birthday
    /// and similar fields from one place.
    /// </summary>
    public static Boolean CommonGenerateTickets(CardData Card
                                              , Boolean OnlyCheck
                                              , DrawNumberList DrawsToGenerate
                                              , Int64 SessionId
                                              , Boolean IsAutoPrintDraw
                                              , SqlTransaction SqlTrx
                                              , out DrawNumberList AwardedNumbersPerDraw
                                              , out List<DrawTicket> DrawTicketsList
                                              , out Int64 OperationId
                                              , Boolean IsPromoBox)
    {
      GenerateTicketsAccountInfo _shortInfo = new GenerateTicketsAccountInfo(Card);
      return CommonGenerateTickets(_shortInfo, 
                                   Card, 
                                   OnlyCheck, 
                                   DrawsToGenerate,
                                   SessionId, 
                                   IsAutoPrintDraw, 
                                   SqlTrx,
                                   out AwardedNumbersPerDraw, 
                                   out DrawTicketsList,
                                   out OperationId,
                                   IsPromoBox);
    }
    /// <summary>
    /// Picks the transaction for CommonGenerateTickets3. A check gets a fresh DB_TRX, because
    /// CommonGenerateTickets3 calls Rollback on whatever transaction it receives in check mode. A
    /// real run uses the caller's SqlTrx and leaves the commit to the caller. Both branches pass
    /// FromCashier true.
    /// </summary>
    public static Boolean CommonGenerateTickets(GenerateTicketsAccountInfo shortInfo
                                              , CardData Card
                                              , Boolean OnlyCheck
                                              , DrawNumberList DrawsToGenerate
                                              , Int64 SessionId
                                              , Boolean IsAutoPrintDraw
                                              , SqlTransaction SqlTrx
                                              , out DrawNumberList AwardedNumbersPerDraw
                                              , out List<DrawTicket> DrawTicketsList
                                              , out Int64 OperationId
                                              , Boolean IsPromoBox)
    {
      if (OnlyCheck)
      {
        // The private transaction is only rolled back inside CommonGenerateTickets3, never
        // committed, so a check has no lasting effect.
        using (DB_TRX _db_trx = new DB_TRX())
        {
          return CommonGenerateTickets3(shortInfo,
                                        Card,
                                        OnlyCheck,
                                        DrawsToGenerate,
                                        SessionId,
                                        IsAutoPrintDraw,
                                        _db_trx.SqlTransaction,
                                        out AwardedNumbersPerDraw,
                                        out DrawTicketsList,
                                        out OperationId,
                                        IsPromoBox
                                        , true);
        }
      }
      else
      {
      return CommonGenerateTickets3(shortInfo
                                        , Card
                                        , OnlyCheck
                                        , DrawsToGenerate
                                        , SessionId
                                        , IsAutoPrintDraw
                                        , SqlTrx
                                        , out AwardedNumbersPerDraw
                                        , out DrawTicketsList
                                        , out OperationId
                                        , IsPromoBox
                                        , true);
      }
    }


    /// <summary>
    /// Pass/fail form of ValidateFilters. It starts from an empty awarded list and discards the
    /// computed ticket groups, so only the eligibility result reaches the caller.
    /// </summary>
    public static Boolean ValidateFilters(GenerateTicketsAccountInfo accountInfo, DrawTicket drawingInfo, SqlTransaction sqlTransaction)
    {
      DrawNumberList ticketDrawNumbers;
      DrawNumberList awardedNumbersPerDraw = new DrawNumberList();

      return ValidateFilters(accountInfo, drawingInfo, sqlTransaction, out ticketDrawNumbers, ref awardedNumbersPerDraw);
    }

    // Validates the filters and return the tickets and draw numbers group by days.
    public static Boolean ValidateFilters(GenerateTicketsAccountInfo accountInfo, DrawTicket drawingInfo
                                          , SqlTransaction sqlTransaction, 
                                          out DrawNumberList ticketDrawNumbers
                                          , ref DrawNumberList awardedNumbersPerDraw)
    {
      // Checks every eligibility filter of one draw against one account, then computes the numbers
      // earned per gaming day. On success, ticketDrawNumbers holds voucher-sized groups and
      // awardedNumbersPerDraw (passed by ref and grouped by draw at the end) includes this draw's
      // figures. It returns false at the first failed filter or failed read; on an exception both
      // lists are replaced with empty ones.
      Boolean _return_value = true;

      DataTable _spent_by_provider_hour;
      DataTable _tickets_info;

      try
      {
        // The out list is created first, inside the try, so it is assigned on every path.
        // GetSpentGroupByProviderHour is called with OnlyCheck true, so discarded sessions are
        // neither logged nor raised as bad-bet alarms from here.
        ticketDrawNumbers = new DrawNumberList();

        // Get Spent grouped by provider/hour
        if (!GetSpentGroupByProviderHour(accountInfo.AccountId, true, out _spent_by_provider_hour, out _tickets_info, sqlTransaction))
        {
          return false;
        }

        // Get Numbers
        if (!DrawTicketLogic.GetAccountDrawNumbers(accountInfo.AccountId, ref awardedNumbersPerDraw, false, sqlTransaction))
        {
          return false;
        }

        // In TITO mode the card level's own number price replaces NumberPrice first. The draw is
        // then rejected if its enabled level table has no positive price for this level.
        if (TITO.Utils.IsTitoMode())
        {
          SetIndividualNumberPrice(drawingInfo, accountInfo);

          if (EvaluateDrawLevelEqualToCardLevel(drawingInfo, accountInfo.CardLevel) == null)
          {
            return false;
          }
        }

        // Check CardLevel
        if (!WELVOLIA.CommonA.Misc.IsLevelAllowed(accountInfo.CardLevel, drawingInfo.LevelFilter))
        {
          // The standard level, gender and VIP filters run in the same order as in
          // CheckDrawFilters.
          return false;
        }

        // Check Holder Gender
        if (!WELVOLIA.CommonA.Misc.IsGenderAllowed(accountInfo.HolderGender, drawingInfo.GenderFilter))
        {
          return false;
        }

        // Check Holder IsVIP
        if (!WELVOLIA.CommonA.Misc.IsVIP(accountInfo.HolderIsVIP, drawingInfo.IsVIP))
        {
          return false;
        }

        // Check CardLevel with Draw Cash In offers
        if (!Load_draw_cash_in_condition_offers_level_allow(drawingInfo, accountInfo.CardLevel))
        {
          // This call both checks and rewrites the draw. When a cash-in condition row matches the
          // level, it overwrites NumberPrice, MinSpentPct, MinCashIn, MinPlayedPct and
          // FirstCashInConstrained. It must therefore run before any number calculation below.
          return false;
        }

        // Check birthday filter
        if (drawingInfo.BirthdayFilter != FilterOperation.None || drawingInfo.AgeFilter != FilterOperation.None)
        {
          // The birthday or age filter passes if any single day from StartingDate to EndingDate
          // inclusive satisfies it; the loop stops at the first match. If StartingDate is after
          // EndingDate, the loop never runs and the filter fails.
          Int32 _iteration_count = 0;

          for (DateTime _date_between = drawingInfo.StartingDate; _date_between.CompareTo(drawingInfo.EndingDate) <= 0; _date_between = _date_between.AddDays(1))
          {
            if (Promotion.IsDateBirthdayCompliant(_date_between, accountInfo.HolderBirthday, drawingInfo.BirthdayFilter, drawingInfo.AgeFilter,
                                                  drawingInfo.BirthdayAgeFrom, drawingInfo.BirthdayAgeTo))
            {
              _iteration_count++;
              break;
            }
          }

          if (_iteration_count == 0)
          {
            return false;
          }
        }

        // Filter by Account Creation date
        if (drawingInfo.CreatedAccountFilter != FilterOperation.None)
        {
          // The account-creation filter follows the same any-day rule over the draw's date range.
          Int32 _iteration_count = 0;

          for (DateTime _date_between = drawingInfo.StartingDate; _date_between.CompareTo(drawingInfo.EndingDate) <= 0; _date_between = _date_between.AddDays(1))
          {
            if (Promotion.IsCreatedAccountCompliant(_date_between, accountInfo.AccountCreationDate, drawingInfo.CreatedAccountFilter,
                                                    drawingInfo.WorkingDaysIncluded, drawingInfo.AnniversaryYearFrom, drawingInfo.AnniversaryYearTo))
            {
              _iteration_count++;
              break;
            }
          }

          if (_iteration_count == 0)
          {
            return false;
          }
        }


        // Check AccountId
        if (!drawingInfo.AccountFiltered && !IsAccountAllowed(sqlTransaction, accountInfo.AccountId, drawingInfo.DrawId))
        {
          // When AccountFiltered is false, the account must appear in DRAW_ACCOUNT_RESTRICTION for
          // this draw. A true value skips the lookup entirely.
          return false;
        }

        // Check Nationality
        if (drawingInfo.NationalityList.ListType != ItemList.ItemListType.NotUsed && !Promotion.CheckNationality(drawingInfo.NationalityList, accountInfo.HolderNationality))
        {
          // Nationality is checked only when the draw's list is in use.
          return false;
        }

        // Check flags
        if (drawingInfo.FlagRequire)
        {
          // Flag requirements are checked, not spent; spending happens only when tickets are
          // actually generated.
          if (!CheckAccountFlagsDrawingFilter(accountInfo.AccountId, drawingInfo.Flags, drawingInfo.FlagRequireType, sqlTransaction))
          {
            return false;
          }
        }


        // Keyed by gaming-day opening time, so sessions or cash-ins from the same gaming day add
        // up in one entry.
        Dictionary<DateTime, NumbersPerDay> _dic_numbers_per_day = new Dictionary<DateTime, NumbersPerDay>();
        NumbersPerDay _numbers_per_day = new NumbersPerDay();

        // CashIn draws gather per-day spending and also write an OFFER factor into each cash-in
        // row. CashInPosteriori builds its own dictionary in the switch below, so neither helper
        // runs for it. All other types get factor-weighted spending from GetDrawParameters.
        if (drawingInfo.DrawType == DrawType.CashIn)
        {
          GetDrawParametersByCashIn(accountInfo.HolderGender
                                   , accountInfo.CardLevel
                                   , drawingInfo.TerminalList
                                   , drawingInfo.DrawOfferList
                                   , _spent_by_provider_hour
                                   , _tickets_info
                                   , drawingInfo
                                   , out _dic_numbers_per_day);
        }
        else if (drawingInfo.DrawType != DrawType.CashInPosteriori)
        {
          GetDrawParameters(accountInfo.HolderGender
                           , accountInfo.CardLevel
                           , drawingInfo.TerminalList
                           , drawingInfo.DrawOfferList
                           , _spent_by_provider_hour
                           , drawingInfo
                           , out _dic_numbers_per_day);
        }


        // Holds the current cash-in amount in the CashIn case.
        Currency _spent_ant;

        switch (drawingInfo.DrawType)
        {
          // Each cash-in of at least MinCashIn earns floor(amount / NumberPrice) × OFFER numbers,
          // optionally capped by LimitPerOperation. Example: 250 with price 100 and offer 1.5
          // gives floor(2 × 1.5) = 3; with a limit of 2 the day gains 2 numbers and UsedCashIn
          // grows by 200.
          case DrawType.CashIn:
            _spent_ant = 0;

            DateTime _dt_day;
            Decimal _offer;
            Boolean _enough_bets;
            Boolean _update_used_cash_in;

            foreach (DataRow _row in _tickets_info.Rows)
            {
              _spent_ant = (Currency)((Decimal)_row["AMOUNT"]);
              _offer = (Decimal)_row["OFFER"];
              // Cash-ins are bucketed by the opening of the gaming day they fall in.
              _dt_day = WELVOLIA.CommonA.Misc.Opening((DateTime)_row["DATETIME"]);

              if (_dic_numbers_per_day.ContainsKey(_dt_day))
              {
                _numbers_per_day = _dic_numbers_per_day[_dt_day];
              }
              else
              {
                _numbers_per_day = new NumbersPerDay();
              }

              if ((Decimal)_spent_ant >= drawingInfo.MinCashIn)
              {
                _enough_bets = false;
                _update_used_cash_in = false;

                // With both percentages at zero, a qualifying cash-in earns numbers whatever was
                // played.
                if (drawingInfo.MinPlayedPct == 0 && drawingInfo.MinSpentPct == 0)
                {
                  _enough_bets = true;
                }
                else
                {
                  // With FirstCashInConstrained, the day's first qualifying cash-in earns nothing.
                  // It is only added to UsedCashIn, so later cash-ins are measured against it.
                  if (drawingInfo.FirstCashInConstrained && _numbers_per_day.UsedCashIn == 0)
                  {
                    _update_used_cash_in = true;
                  }
                  else
                  {
                    if (drawingInfo.MinPlayedPct > 0)
                    {

                      // Play since earlier cash-ins must reach the percentage of cash-in already
                      // used that day. With MinPlayedPct 50 and UsedCashIn 200, RedeemablePlayed
                      // must be at least 100. Passing either the played test or the spent test is
                      // enough.
                      if (_numbers_per_day.RedeemablePlayed >= ((Currency)drawingInfo.MinPlayedPct * _numbers_per_day.UsedCashIn) / 100)
                      {
                        _enough_bets = true;
                      }
                    }

                    if (drawingInfo.MinSpentPct > 0)
                    {
                      if (_numbers_per_day.RedeemableSpent >= ((Currency)drawingInfo.MinSpentPct * _numbers_per_day.UsedCashIn) / 100)
                      {
                        _enough_bets = true;
                      }
                    }
                  }
                }

                if (_enough_bets)
                {
                  Int64 _number_tickets;
                  // Number count from the amount at the draw's price, truncated.
                  _number_tickets = (Int64)(_spent_ant / drawingInfo.NumberPrice);

                  if (_number_tickets > 0)
                  {
                    if (drawingInfo.LimitPerOperation > 0)
                    {
                      _numbers_per_day.NumNumbers += Math.Min((Int64)(_number_tickets * _offer), drawingInfo.LimitPerOperation);
                    }
                    else
                    {
                      _numbers_per_day.NumNumbers += (Int64)(_number_tickets * _offer);
                    }

                    // Only the part of the cash-in that bought whole numbers is recorded as used.
                    // A 250 cash-in at price 100 adds 200.
                    _numbers_per_day.UsedCashIn += _number_tickets * drawingInfo.NumberPrice;
                  }
                }
                else if (_update_used_cash_in)
                {
                  // A constrained first cash-in is recorded in full even though it earned nothing.
                  _numbers_per_day.UsedCashIn += _spent_ant;
                }
              }

              // Written back, so days with no play rows still get an entry when a cash-in
              // qualifies.
              _dic_numbers_per_day[_dt_day] = _numbers_per_day;
            }
            break;

          // CashInPosteriori groups play after each cash-in via GetGroupByOperations, and
          // GetNumbersCashInPosteriori then turns each qualifying cash-in into numbers per day.
          case DrawType.CashInPosteriori:
            DataTable _dt_tracking;
            _dt_tracking = GetGroupByOperations(accountInfo.AccountId, drawingInfo);

            _dic_numbers_per_day = GetNumbersCashInPosteriori(drawingInfo, accountInfo, _dt_tracking);
            break;

          // Play-based types: numbers = floor(metric / NumberPrice) per day. TotalPlayed 530 at
          // price 100 gives 5.
          case DrawType.PlayPosterioriChips:
            foreach (KeyValuePair<DateTime, NumbersPerDay> _numbers_pd_day in _dic_numbers_per_day)
            {
              _numbers_pd_day.Value.NumNumbers = (Int64)(_numbers_pd_day.Value.TotalPlayed / drawingInfo.NumberPrice);
            }
            break;

          // Spent-chips draws use the day's redeemable spent amount.
          case DrawType.SpentPosterioriChips:

            foreach (KeyValuePair<DateTime, NumbersPerDay> _numbers_pd_day in _dic_numbers_per_day)
            {
              _numbers_pd_day.Value.NumNumbers = (Int64)(_numbers_pd_day.Value.RedeemableSpent / drawingInfo.NumberPrice);

            }
            break;

          case DrawType.RedeemableSpentPosterioriChips:

            foreach (KeyValuePair<DateTime, NumbersPerDay> _numbers_pd_day in _dic_numbers_per_day)
            {

              Currency _redeemable_spent = _numbers_pd_day.Value.RedeemableSpent;
              // When the draw offers a cheaper first number and the account has no ticket for it
              // up to this day, one number is bought at FirstNumberPrice and the rest at
              // NumberPrice. With 250 spent, first price 50 and price 100, the result is 1 +
              // floor(200 / 100) = 3. UseFirstNumberPrice is then cleared on the draw object, so
              // later days in the same run pay full price.
              if (drawingInfo.UseFirstNumberPrice && IsFirstTicket(drawingInfo.DrawId, accountInfo.AccountId, _numbers_pd_day.Key))
              {
                if (_redeemable_spent >= drawingInfo.FirstNumberPrice)
                {
                  _numbers_pd_day.Value.NumNumbers = 1;
                  _redeemable_spent -= drawingInfo.FirstNumberPrice;
                  drawingInfo.UseFirstNumberPrice = false;
                }
              }

              _numbers_pd_day.Value.NumNumbers += (Int64)(_redeemable_spent / drawingInfo.NumberPrice);

            }
            break;

          // The same first-number rule, applied to non-redeemable spending.
          case DrawType.NonRedeemableSpentPosterioriChips:
            foreach (KeyValuePair<DateTime, NumbersPerDay> _numbers_pd_day in _dic_numbers_per_day)
            {

              Currency _nonredeemable_spent = _numbers_pd_day.Value.NonRedeemableSpent;

              if (drawingInfo.UseFirstNumberPrice && IsFirstTicket(drawingInfo.DrawId, accountInfo.AccountId, _numbers_pd_day.Key))
              {
                if (_nonredeemable_spent >= drawingInfo.FirstNumberPrice)
                {
                  _numbers_pd_day.Value.NumNumbers = 1;
                  _nonredeemable_spent -= drawingInfo.FirstNumberPrice;
                  drawingInfo.UseFirstNumberPrice = false;
                }
              }
              _numbers_pd_day.Value.NumNumbers += (Int64)(_nonredeemable_spent / drawingInfo.NumberPrice);
            }
            break;

          // Total spent at full price, with no first-number discount.
          case DrawType.SpentPosteriori:
            foreach (KeyValuePair<DateTime, NumbersPerDay> _numbers_pd_day in _dic_numbers_per_day)
            {
              _numbers_pd_day.Value.NumNumbers = (Int64)(_numbers_pd_day.Value.TotalSpent / drawingInfo.NumberPrice);
            }

            break;
          // Total spent, with the first-number rule.
          case DrawType.TotalSpentPosterioriChips:
            foreach (KeyValuePair<DateTime, NumbersPerDay> _numbers_pd_day in _dic_numbers_per_day)
            {
              Currency _total_spent = _numbers_pd_day.Value.TotalSpent;

              if (drawingInfo.UseFirstNumberPrice && IsFirstTicket(drawingInfo.DrawId, accountInfo.AccountId, _numbers_pd_day.Key))
              {
                if (_total_spent >= drawingInfo.FirstNumberPrice)
                {
                  _numbers_pd_day.Value.NumNumbers = 1;
                  _total_spent -= drawingInfo.FirstNumberPrice;
                  drawingInfo.UseFirstNumberPrice = false;
                }
              }
              _numbers_pd_day.Value.NumNumbers += (Int64)(_total_spent / drawingInfo.NumberPrice);
            }
            break;

          // Awarded points are priced like money here, with the same first-number rule.
          case DrawType.PointsWonPosteriori:
            foreach (KeyValuePair<DateTime, NumbersPerDay> _numbers_pd_day in _dic_numbers_per_day)
            {
              Currency _points = _numbers_pd_day.Value.AwardedPoints;

              if (drawingInfo.UseFirstNumberPrice && IsFirstTicket(drawingInfo.DrawId, accountInfo.AccountId, _numbers_pd_day.Key))
              {
                if (_points >= drawingInfo.FirstNumberPrice)
                {
                  _numbers_pd_day.Value.NumNumbers = 1;
                  _points -= drawingInfo.FirstNumberPrice;
                  drawingInfo.UseFirstNumberPrice = false;
                }
              }

              _numbers_pd_day.Value.NumNumbers += (Int64)(_points / drawingInfo.NumberPrice);
            }

            break;
        }

        Int64 _awarded_till_today;
        Int64 _pending;
        Int64 _assigned_till_today;
        Int64 _tickets_num;

        // Reconciles each day's computed count with what the account already holds, applies the
        // daily limit and draw capacity, records the figures, and splits the remainder into ticket
        // groups.
        foreach (KeyValuePair<DateTime, NumbersPerDay> _numbers_pd_day in _dic_numbers_per_day)
        {
          DateTime _dt_day;
          _dt_day = _numbers_pd_day.Key;

          // The day's origin (slot, table or both) is copied onto the shared draw before it is
          // stored in the DrawNumbers entries below.
          drawingInfo.Origin = _numbers_pd_day.Value.Origin;

          // Get previous awarded and pending numbers.
          _awarded_till_today = awardedNumbersPerDraw.TotalNumbers(drawingInfo.DrawId, _dt_day);

          // Save this value before limitations
          _assigned_till_today = _awarded_till_today;

          // _pending starts as the day's total, then loses the part bought with points, leaving
          // the numbers already earned from spending.
          _pending = _awarded_till_today;

          // Get previous participations in draw (Only must be awarded, not pending).
          _awarded_till_today = awardedNumbersPerDraw.TotalNumbersPerPoints(drawingInfo.DrawId, _dt_day);

          // Pending ticket until today.
          _pending -= _awarded_till_today;
          // Numbers already earned from spending are not granted again. A day total of 6 with 2
          // from points leaves 4 earned, so a computed 10 becomes 6 new numbers.
          _numbers_pd_day.Value.NumNumbers = Math.Max(0, _numbers_pd_day.Value.NumNumbers - _pending);

          // Check number of numbers per day         
          if (drawingInfo.LimitPerDayAndPlayer < Int32.MaxValue)
          {
            // The daily limit counts everything the account holds that day, points included. With
            // a limit of 8 and 6 held, at most 2 more are allowed; at 8 or more, none.
            if (_assigned_till_today >= drawingInfo.LimitPerDayAndPlayer)
            {
              _numbers_pd_day.Value.NumNumbers = 0;
            }
            else
            {
              _numbers_pd_day.Value.NumNumbers = Math.Min(_numbers_pd_day.Value.NumNumbers, (drawingInfo.LimitPerDayAndPlayer - _assigned_till_today));
            }
          }

          _tickets_num = 0;

          // Reused to mean the day's total after this grant; it is stored with each group and
          // entry.
          _awarded_till_today = _assigned_till_today + _numbers_pd_day.Value.NumNumbers;

          // RealNumbers keeps the count before the capacity cap, so the awarded list can show both
          // the granted and the earned figure.
          _numbers_pd_day.Value.RealNumbers = _numbers_pd_day.Value.NumNumbers;

          // Caps the grant at the draw's remaining capacity.
          _numbers_pd_day.Value.NumNumbers = Math.Min(_numbers_pd_day.Value.NumNumbers, drawingInfo.MaxNumbersAvailable);
          // -----------------------------------------------------------------

          // Get the amount awarded by points conversion
          Int64 _awarded_by_points = awardedNumbersPerDraw.TotalNumbersPerPoints(drawingInfo.DrawId, _dt_day);

          // An existing entry for this draw and day is updated; otherwise a new one is added, with
          // the points-bought count carried along.
          if (awardedNumbersPerDraw.Contains(drawingInfo, _dt_day))
          {
            awardedNumbersPerDraw.Update(drawingInfo, _dt_day, _numbers_pd_day.Value.NumNumbers, _numbers_pd_day.Value.RealNumbers, _awarded_till_today, _awarded_by_points);
          }
          else
          {
            awardedNumbersPerDraw.Add(new DrawNumbers(drawingInfo, _dt_day, _numbers_pd_day.Value.NumNumbers, _numbers_pd_day.Value.RealNumbers, _awarded_till_today, _awarded_by_points));
          }

          // Days with nothing to grant still have their entry recorded above, but produce no
          // ticket group.
          if (_numbers_pd_day.Value.NumNumbers == 0)
          {
            continue;
          }

          // Same even split into groups of at most MaxNumbersPerVoucher; for example, 7 numbers
          // with 3 per voucher give 2, 2 and 3.
          while (_numbers_pd_day.Value.NumNumbers > 0)
          {
            Int64 _tickets_per_draw;
            Int64 _max_per_voucher;

            _max_per_voucher = Math.Abs(drawingInfo.MaxNumbersPerVoucher);
            _numbers_pd_day.Value.NumNumbers = Math.Abs(_numbers_pd_day.Value.NumNumbers);
            _tickets_num = (_numbers_pd_day.Value.NumNumbers + _max_per_voucher - 1) / _max_per_voucher;
            _tickets_per_draw = _numbers_pd_day.Value.NumNumbers / _tickets_num;

            ticketDrawNumbers.Add(new DrawNumbers(drawingInfo, _dt_day, _tickets_per_draw, _tickets_per_draw, _awarded_till_today, 0));

            _numbers_pd_day.Value.NumNumbers -= _tickets_per_draw;
          }
        }

        // Merges the per-day entries into one entry per draw for the caller.
        awardedNumbersPerDraw = awardedNumbersPerDraw.GroupByDraw();
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
        ticketDrawNumbers = new DrawNumberList();
        awardedNumbersPerDraw = new DrawNumberList();

        return false;
      }

      return _return_value;
    }    


    // Validates the filters and return the tickets and draw numbers group by days.
    public static Boolean CommonGenerateTickets2(GenerateTicketsAccountInfo ShortAccountInfo, CardData NullableCard, Boolean OnlyCheck, DrawNumberList DrawsToGenerate, Int64 SessionId,
                                                Boolean IsAutoPrintDraw, SqlTransaction SqlTrx, out DrawNumberList AwardedNumbersPerDraw, out List<DrawTicket> DrawTicketsList, out Int64 OperationId,
                                                Boolean IsPromoBox)
    {
      // Generator that validates each locked draw through ValidateFilters and issues only direct
      // tickets; it has no pending or activation lists. All tickets share one DRAWS_TICKET_NUMBERS
      // operation. Outputs are reset first so every return leaves them defined, and any exception
      // returns false with an emptied awarded list.
      AwardedNumbersPerDraw = new DrawNumberList();
      DrawTicketsList = new List<DrawTicket>();
      OperationId = 0;

      List<DrawTicket> _draw_tickets;
      DrawNumberList _awarded_numbers_per_draw_and_day;
      DrawNumberList _total_awarded_numbers_per_draw_and_day = new DrawNumberList();

      try
      {
        _awarded_numbers_per_draw_and_day = new DrawNumberList();

        // Get Draw tickets to be used
        _draw_tickets = DrawTicketLogic.LockApplicableDraws(ShortAccountInfo.CardLevel, 0, IsAutoPrintDraw, SqlTrx, IsPromoBox);

        // If this check is on, get draw tickets related with the draws passed as a parameter
        if (DrawsToGenerate != null)
        {
          DrawNumberList _draw_numbers = new DrawNumberList();

          foreach (DrawNumbers _draw in _total_awarded_numbers_per_draw_and_day)
          {
            if (DrawsToGenerate.Contains(_draw))
            {
              _draw_numbers.Add(_draw);
            }
          }

          _total_awarded_numbers_per_draw_and_day = _draw_numbers;

          // Keeps only the locked draws named in DrawsToGenerate.
          List<DrawTicket> _temp_draw_tickets = new List<DrawTicket>();
          foreach (DrawTicket _ticket in _draw_tickets)
          {
            if (DrawsToGenerate.Contains(_ticket))
            {
              _temp_draw_tickets.Add(_ticket);
            }
          }

          _draw_tickets = _temp_draw_tickets;
        }

        DrawNumberList _awarded_numbers_per_draw_and_day_to_clean = new DrawNumberList();
        DrawNumberList _ticket_draw_numbers_to_clean = new DrawNumberList();

        foreach (DrawTicket _draw_ticket in _draw_tickets)
        {
          // The awarded list is passed by ref and grows as each draw is validated. The groups
          // returned for each draw are collected for ticket creation.
          ValidateFilters(ShortAccountInfo, _draw_ticket, SqlTrx, out _awarded_numbers_per_draw_and_day, ref _total_awarded_numbers_per_draw_and_day);

          _ticket_draw_numbers_to_clean.AddRange(_awarded_numbers_per_draw_and_day);

          // Collects the first awarded entry of this draw not collected yet; the collected set
          // becomes AwardedNumbersPerDraw.
          foreach (DrawNumbers _draw_number in _total_awarded_numbers_per_draw_and_day)
          {
            if (_draw_ticket.DrawId == _draw_number.Draw.DrawId && !_awarded_numbers_per_draw_and_day_to_clean.Contains(_draw_number))
            {
              _awarded_numbers_per_draw_and_day_to_clean.Add(_draw_number);
              break;
            }
          }
        }

        // The per-draw output list is reused to hold every group gathered across all draws.
        _awarded_numbers_per_draw_and_day.Clear();
        _awarded_numbers_per_draw_and_day.AddRange(_ticket_draw_numbers_to_clean);

        AwardedNumbersPerDraw = _awarded_numbers_per_draw_and_day_to_clean.GroupByDraw();

        // In check mode the transaction received here is rolled back, so the caller must pass one
        // it is willing to lose.
        if (OnlyCheck)
        {
          SqlTrx.Rollback();
        }

        // Only checking
        if (OnlyCheck)
    {
      return true;
    }

        // No tickets to print
        if (_awarded_numbers_per_draw_and_day.Count == 0)
      {
        // Nothing to print counts as success, and no operation row is written.
        return true;
      }

        // A single operation row covers every ticket created in this call; its id is returned
        // through OperationId.
        Operations.DB_InsertOperation(OperationCode.DRAWS_TICKET_NUMBERS
                                    , ShortAccountInfo.AccountId
                                    , SessionId
                                    , 0
                                    , 0
                                    , 0
                                    , 0
                                    , 0
                                    , 0
                                    , ""
                                    , out OperationId
                                    , SqlTrx
                                    );

        // Get the max tickets per operation

        Int32 _max_tic_per_op;
        // Ticket cap for the run: the general parameter, never above
        // DEFAULT_MAX_TICKETS_PER_OPERATION.
        _max_tic_per_op = GeneralParam.GetInt32("Cashier.DrawTicket", "MaxTicketsPerOperation", DEFAULT_MAX_TICKETS_PER_OPERATION);
        _max_tic_per_op = Math.Min(_max_tic_per_op, DEFAULT_MAX_TICKETS_PER_OPERATION);
        

        // Create tickets
        CardData _card_data = null;
        // A card passed in is used as-is; otherwise it is loaded inside the transaction, and a
        // load failure stops the run.
        if (NullableCard != null)
        {
          _card_data = NullableCard;
        }
        else
          {
          _card_data = new CardData();
          if (!CardData.DB_CardGetAllData(ShortAccountInfo.AccountId, _card_data, false, SqlTrx))
          {
            Log.Error(String.Format("CommonGenerateTickets() ==> DB_CardGetAllData(). OperationId: {0}; AccountId: {1} ", OperationId, ShortAccountInfo.AccountId));
            return false;
          }
        }

        foreach (DrawNumbers _tn in _awarded_numbers_per_draw_and_day)
          {
          DrawTicket _draw_temp = null;

          // Passing ShortAccountInfo.PlaySessionId by ref means the session resolved for one group
          // stays on the account info for later groups and later calls.
          _tn.Draw.Origin = CalculateSesssionId(_card_data, _tn.Draw.Origin, ref ShortAccountInfo.PlaySessionId);

          // The AutoPendingPrint overload of CreateTicket adds the auto-print status column when
          // IsAutoPrintDraw is set. The first failing group stops the run with false.
          if (!CreateTicket(_tn.Draw, _tn.AwardedDay, (Int32)_tn.PendingNumbers, _card_data, false, OperationId, IsAutoPrintDraw, ShortAccountInfo.PlaySessionId, ref _draw_temp, SqlTrx))
            {
              Log.Error(String.Format("CommonGenerateTickets() ==> CreateTicket(). OperationId: {0}; AccountId: {1} ", OperationId, ShortAccountInfo.AccountId));
              return false;
            }

          if (_draw_temp.CreationCode == GetTicketCodes.OK)
            {
            DrawTicketsList.Add(_draw_temp);
          }

          // Stops once the cap is reached; groups not yet created are not issued in this run.
          if (DrawTicketsList.Count >= _max_tic_per_op)
          {
            break;
          }
        } // foreach
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
        AwardedNumbersPerDraw = new DrawNumberList();

        return false;
      }

      return true;
    }

    /// <summary>
    /// Computes two counters for one draw from the account's DRAW_TICKETS_PENDING rows, based on
    /// which schedule is active now. During activation, Print = earlier-day plus today's pending
    /// for the active schedule. During an earning period of a different schedule, Activation = the
    /// same two sums for that schedule. If neither case set them, Activation counts pending rows of
    /// every other schedule. It always returns true.
    /// </summary>
    public static Boolean GetCashierTotals(Int64 DrawId, Int64 AccountId, out Int64 Activation, out Int64 Print)
      {
      DrawScheduleList _schedule_list;
      Int64 _id;
      Int64 _curr_schedule = 0;
      Int64 _pending;
      Int64 _instant;      
      Boolean _earning = true;

      // Both outputs start at 0 and stay 0 when no schedule is active and nothing is pending.
      Activation = 0;
      Print = 0;
      _pending = 0;
      _schedule_list = new DrawScheduleList();
      // The schedule is loaded in its own short transaction, which is disposed without a commit.
      using (DB_TRX _db_trx = new DB_TRX())
      {
        _schedule_list.GetSchedule(DrawId, _db_trx.SqlTransaction);
      }

      // Calculate current period if there is any active
      if (_schedule_list.IsSchedule(WGDB.Now, ENUM_PERIOD_OF_STUDY.Activation, out _id))
      {
        // GetPendingEntries compares with today's opening, so the Prior=true call counts earlier
        // days and the Prior=false call counts today, both for the active schedule's POS id.
        _pending = GetPendingEntries(DrawId, _id, true, ref AccountId, WGDB.Now);
        _instant = GetPendingEntries(DrawId, _id, false, ref AccountId, WGDB.Now);
        // If it is activation period counter will include prior to today and current day numbers
        Print = _pending + _instant;
        // Remembers the activation schedule so an earning period of the same schedule does not
        // overwrite Activation below.
        _curr_schedule = _id;
        _earning = false;
      }

      // Runs even after the activation branch; _id is replaced with the earning schedule found
      // now.
      if (_schedule_list.IsSchedule(WGDB.Now, ENUM_PERIOD_OF_STUDY.Earning, out _id))
      {
        _pending = GetPendingEntries(DrawId, _id, true, ref AccountId, WGDB.Now);
        _instant = GetPendingEntries(DrawId, _id, false, ref AccountId, WGDB.Now);

        // When activation and earning belong to the same schedule, that schedule's totals are
        // counted only once, as Print.
        if (_curr_schedule != _id)
        {                            // If it is earning period counter will include prior to today numbers, not current day numbers
        Activation = _pending + _instant;
          _earning = false;
        }
      }

      // Reached only when neither branch above filled a counter. _id holds whatever the earning
      // IsSchedule call left in it.
      if (_earning)
      {
        // If only earning period, cashier message will be fill by prior to today pending numbers
        Int64 _posPending = GetPendingEntries(DrawId, _id, true, ref AccountId, WGDB.Now, true);
        // With ExcludeSchedule true, GetPendingEntries sums all days of every POS id except _id.
        Activation = _posPending;
      }

      return true;
    }
    /// <summary>
    ///   Validates de Filters and Generate tickets for a determinate (or all) draws by Origin AwardedDay
    /// </summary>
    /// <param name="OnlyCheck">Only check and do not give draw tickets. Requirements check</param>
    /// <param name="DrawsToGenerate">Draws</param>
    /// <param name="SqlTrx">SQL Transaction</param>
    /// <param name="AwardedNumbersPerDraw">Awarded numbers per Draw and Day</param>
    /// <param name="DrawTicketsList">Tickets List</param>
    /// <param name="OperationId">Operation Id</param>
    /// <returns></returns>
    public static Boolean CommonGenerateTickets3(GenerateTicketsAccountInfo ShortAccountInfo, CardData NullableCard, Boolean OnlyCheck, DrawNumberList DrawsToGenerate, Int64 SessionId,
                                                 Boolean IsAutoPrintDraw, SqlTransaction SqlTrx, out DrawNumberList AwardedNumbersPerDraw, out List<DrawTicket> DrawTicketsList, out Int64 OperationId,
                                                 Boolean IsPromoBox, Boolean FromCashier = true)
    {
      // Main generator. It reads spending and cash-ins, reads awarded numbers, locks the
      // applicable draws (optionally limited to DrawsToGenerate), then filters and computes each
      // draw. Results go into three lists: direct groups, pending groups for a future activation
      // period, and activation groups that pay out earlier reservations. A check fills cashier
      // counters and rolls back SqlTrx. A real run passes the lists to
      // CommonGenerateTickets3_CreateData within SqlTrx and leaves the commit to the caller.
      DataTable _spent_by_provider_hour;
      DataTable _tickets_info;
      DrawNumberList _ticket_draw_numbers;
      DrawNumberList _ticket_draw_numbers_pending;
      DrawNumberList _ticket_draw_numbers_activation;

      List<DrawTicket> _total_draw_tickets = new List<DrawTicket>();
      DrawNumberList _total_awarded_numbers_per_draw_and_day;

      // Outputs and working lists are created before the try, so every return path leaves them
      // defined.
      AwardedNumbersPerDraw = new DrawNumberList();
      DrawTicketsList = new List<DrawTicket>();
      OperationId = 0;
      _total_awarded_numbers_per_draw_and_day = new DrawNumberList();
      _ticket_draw_numbers = new DrawNumberList();
      _ticket_draw_numbers_pending = new DrawNumberList();
      _ticket_draw_numbers_activation = new DrawNumberList();

      try
      {
        SqlTransaction _trx;
        _trx = SqlTrx;

        // Get Spent grouped by provider/hour
        if (!GetSpentGroupByProviderHour(ShortAccountInfo.AccountId, OnlyCheck, out _spent_by_provider_hour, out _tickets_info, _trx))
      {
        // Spending or cash-in rows could not be read. Outside check mode that reader also
        // registers bad-bet alarms in this transaction.
        return false;
      }

        // Get Numbers
        if (!DrawTicketLogic.GetAccountDrawNumbers(ShortAccountInfo.AccountId, ref _total_awarded_numbers_per_draw_and_day, false, _trx, IsPromoBox))
        {
          // The awarded list, filtered by IsPromoBox, becomes the running record that the helper
          // calls below update for each draw.
          return false;
        }

        // Lock Draws related with this level
        CommonGenerateTickets3_GetDrawTickets(ref _total_draw_tickets, ref _total_awarded_numbers_per_draw_and_day
                                            , ShortAccountInfo, DrawsToGenerate
                                            , IsAutoPrintDraw, IsPromoBox
                                            , _trx);

        // Each locked draw is filtered, computed and then checked for pending or activation work,
        // in that order. The second step relies on the awarded entries the first one just updated.
        foreach (DrawTicket _draw_ticket in _total_draw_tickets)
        {
          // Reset for each draw. The helpers set it to the last voucher count they computed, so a
          // positive value means at least one ticket group was built for this draw.
          Int64 _numbers_tickets = 0;

          // Check draw filters
          if (CheckDrawFilters(ShortAccountInfo, _draw_ticket, _trx))
          {
            // Appends direct groups for this draw and refreshes its entries in the shared awarded
            // list.
            CommonGenerateTickets3_CalculateNumbersToAssign(ShortAccountInfo, _draw_ticket
                                                          , ref _total_awarded_numbers_per_draw_and_day
                                                          , _spent_by_provider_hour, _tickets_info
                                                          , ref _numbers_tickets
                                                          , ref _ticket_draw_numbers);

            // Appends pending and activation groups for this draw from its schedule and
            // POS-pending rows. In check mode or outside the cashier flow, activation groups may
            // be computed without being added.
            CommonGenerateTickets3_GetPendingAndActivationDraws(_draw_ticket, _total_awarded_numbers_per_draw_and_day
                                                              , ShortAccountInfo
                                                              , OnlyCheck, FromCashier
                                                              , ref _numbers_tickets
                                                              , ref _ticket_draw_numbers_pending, ref _ticket_draw_numbers_activation);

            // Flags are spent, then assigned, once per draw, only in a real run where this draw
            // produced groups. A failure returns false and leaves the transaction for the caller
            // to roll back.
            if ( !OnlyCheck && _numbers_tickets > 0 )
      {
              // Spend flags
              if (!SpendAccountFlags(ShortAccountInfo.AccountId, _draw_ticket, _trx))
        {
                Log.Error(String.Format("SpendAccountFlags() AccountId:{0}; DrawId{1}:", ShortAccountInfo.AccountId.ToString(), _draw_ticket.DrawId.ToString()));
          return false;
        }

              // Assign flags
              if (!AssignAccountFlags(ShortAccountInfo.AccountId, _draw_ticket, _trx))
        {
                Log.Error(String.Format("AssignAccountFlags() AccountId:{0}; DrawId{1}:", ShortAccountInfo.AccountId.ToString(), _draw_ticket.DrawId.ToString()));
          return false;
        }
      }
          }
        }

        //Awarded numbers per draw and day
        AwardedNumbersPerDraw = _total_awarded_numbers_per_draw_and_day.GroupByDraw();

        // Cashier numbers pending
        if (OnlyCheck)
      {
          // Check mode only: fills the cashier display fields on each grouped entry before the
          // transaction is rolled back.
          CommonGenerateTickets3_GenerateCashierNumbers(ref AwardedNumbersPerDraw, ShortAccountInfo.AccountId);
          SqlTrx.Rollback();
        }

        // Only checking
        if (OnlyCheck)
      {
        return true;
      }

        // No tickets to print
        if (_ticket_draw_numbers.Count == 0 && _ticket_draw_numbers_pending.Count == 0 && _ticket_draw_numbers_activation.Count == 0)
      {
        // All three lists empty means nothing to issue, which counts as success.
        return true;
      }

        //Create tickets
        if ( !CommonGenerateTickets3_CreateData(_ticket_draw_numbers, _ticket_draw_numbers_pending, _ticket_draw_numbers_activation, 
          ShortAccountInfo, NullableCard, SessionId, IsAutoPrintDraw,
          out DrawTicketsList, out OperationId, SqlTrx) )
        {
          // Creation failed in CommonGenerateTickets3_CreateData; whatever it wrote stays in
          // SqlTrx for the caller to roll back.
          return false;
        }
      }
      catch (Exception _ex)
      {
        // Any exception returns false with an emptied awarded list.
        Log.Exception(_ex);
        AwardedNumbersPerDraw = new DrawNumberList();

        return false;
      }

      return true;
    }

    /// <summary>
    /// Builds the expiry moment from the activation end date and ActivationTimeFinish, which is in
    /// seconds since midnight. A value of 79200 on the finish date gives 22:00 that day. Seconds
    /// are dropped.
    /// </summary>
    public static DateTime GetExpirationDateFromActivation(DrawSchedule _schedule)
    {
      TimeSpan _activation_end = TimeSpan.FromSeconds(_schedule.ActivationTimeFinish);
      return new DateTime(_schedule.ActivationDateFinish.Year, _schedule.ActivationDateFinish.Month, _schedule.ActivationDateFinish.Day,
        _activation_end.Hours, _activation_end.Minutes, 0);

    }

    /// <summary>
    ///   Validate filters to generates draw tickets
    /// </summary>
    /// <param name="ShortAccountInfo"></param>
    /// <param name="DrawTicket"></param>
    /// <param name="SqlTrx"></param>
    /// <returns></returns>
    public static Boolean CheckDrawFilters(GenerateTicketsAccountInfo ShortAccountInfo, DrawTicket DrawTicket, SqlTransaction SqlTrx)
    {
      // Eligibility filters shared with ValidateFilters, without its TITO level check and without
      // computing numbers. Load_draw_cash_in_condition_offers_level_allow can rewrite the draw's
      // price and thresholds, so calling this changes the DrawTicket passed in.
      DrawTicket _draw_ticket = DrawTicket;

      // Check Level
      if (!WELVOLIA.CommonA.Misc.IsLevelAllowed(ShortAccountInfo.CardLevel, _draw_ticket.LevelFilter))
      {
        return false;
      }

      // Check Gender
      if (!WELVOLIA.CommonA.Misc.IsGenderAllowed(ShortAccountInfo.HolderGender, _draw_ticket.GenderFilter))
      {
        return false;
      }

      // Check if it's VIP
      if (!WELVOLIA.CommonA.Misc.IsVIP(ShortAccountInfo.HolderIsVIP, _draw_ticket.IsVIP))
      {
        return false;
      }

      // Check Cash In + Available Level into Offers
      if (!Load_draw_cash_in_condition_offers_level_allow(_draw_ticket, ShortAccountInfo.CardLevel))
      {
        return false;
      }

      // Check birthday filter
      if (_draw_ticket.BirthdayFilter != FilterOperation.None || _draw_ticket.AgeFilter != FilterOperation.None)
      {
        // Any single day in the inclusive date range that satisfies the birthday or age filter is
        // enough.
        int _iteration_count = 0;
        for (DateTime _date_between = _draw_ticket.StartingDate; _date_between.CompareTo(_draw_ticket.EndingDate) <= 0; _date_between = _date_between.AddDays(1))
        {
          if (Promotion.IsDateBirthdayCompliant(_date_between, ShortAccountInfo.HolderBirthday, _draw_ticket.BirthdayFilter, _draw_ticket.AgeFilter, _draw_ticket.BirthdayAgeFrom, _draw_ticket.BirthdayAgeTo))
          {
            _iteration_count++;
            break;
          }
        }
        if (_iteration_count == 0)
        {
          return false;
        }
      }

      // Filter by Account Creation date
      if (_draw_ticket.CreatedAccountFilter != FilterOperation.None)
      {
        // Any single day in the range that satisfies the account-creation filter is enough.
        int _iteration_count = 0;
        for (DateTime _date_between = _draw_ticket.StartingDate; _date_between.CompareTo(_draw_ticket.EndingDate) <= 0; _date_between = _date_between.AddDays(1))
        {
          if (Promotion.IsCreatedAccountCompliant(_date_between, ShortAccountInfo.AccountCreationDate, _draw_ticket.CreatedAccountFilter, _draw_ticket.WorkingDaysIncluded, _draw_ticket.AnniversaryYearFrom, _draw_ticket.AnniversaryYearTo))
          {
            _iteration_count++;
            break;
          }
        }

        if (_iteration_count == 0)
        {
          return false;
        }
      }

      // Check AccountId
      if (!_draw_ticket.AccountFiltered && !IsAccountAllowed(SqlTrx, ShortAccountInfo.AccountId, _draw_ticket.DrawId))
      {
        // An account must be listed in DRAW_ACCOUNT_RESTRICTION unless the draw has
        // AccountFiltered set.
        return false;
      }

      // Check Nationality
      if (_draw_ticket.NationalityList.ListType != ItemList.ItemListType.NotUsed && !Promotion.CheckNationality(_draw_ticket.NationalityList, ShortAccountInfo.HolderNationality))
      {
        return false;
      }

      // Check flags
      if (_draw_ticket.FlagRequire)
      {
        // Only checks the account's flag counts; SpendAccountFlags does the spending later.
        if (!CheckAccountFlagsDrawingFilter(ShortAccountInfo.AccountId, _draw_ticket.Flags, _draw_ticket.FlagRequireType, SqlTrx))
        {
          return false;
        }
      }

      return true;
    }

    /// <summary>
    /// Creates one ticket for one group after resolving its origin and session. The ticket is
    /// appended to DrawTicketsList only when its CreationCode is OK, and false is returned on any
    /// creation failure.
    /// </summary>
    public static Boolean GenerateDrawTickets(DrawNumbers DrawNumbers, CardData CardData, GenerateTicketsAccountInfo ShortAccountInfo,
      Int64 OpId, Boolean IsAutoPrintDraw, SqlTransaction SqlTrx, ref List<DrawTicket> DrawTicketsList)
    {
      DrawTicket _draw_temp = null;

      // The resolved session is written back into ShortAccountInfo.PlaySessionId through ref, and
      // later groups start from it.
      DrawNumbers.Draw.Origin = CalculateSesssionId(CardData, DrawNumbers.Draw.Origin, ref ShortAccountInfo.PlaySessionId);

      if (!CreateTicket(DrawNumbers.Draw, DrawNumbers.AwardedDay, (Int32)DrawNumbers.PendingNumbers, CardData, false, OpId, IsAutoPrintDraw, ShortAccountInfo.PlaySessionId, ref _draw_temp, SqlTrx))
      {
        Log.Error(String.Format("CommonGenerateTickets() ==> CreateTicket(). OperationId: {0}; AccountId: {1} ", OpId, ShortAccountInfo.AccountId));

        return false;
      }

      if (_draw_temp.CreationCode == GetTicketCodes.OK)
      {
        DrawTicketsList.Add(_draw_temp);
      }

      return true;
    }

    /// <summary>
    ///   Get Cashier pending Tickets for provided DrawId
    /// </summary>
    /// <param name="DrawId"></param>
    /// <param name="PosPending"></param>
    /// <returns></returns>
    public static Boolean GetTicketsPOSPendingForDraw(Int64 DrawId, out Int64 PosPending)
    {
      // Sums DTP_NUMBER over all accounts for one draw in its own transaction. A NULL sum (no
      // rows) reads as 0. It returns true on success, and false only after logging an exception.
      StringBuilder _sb = new StringBuilder();
      PosPending = 0;

      try
      {
        using (DB_TRX _db_trx = new DB_TRX())
        {
          _sb.AppendLine("  SELECT   SUM(DTP_NUMBER)                 ");
          _sb.AppendLine("    FROM   DRAW_TICKETS_PENDING            ");
          _sb.AppendLine("   WHERE   DTP_DRAW_ID = @pDrawId  ");

          using (SqlCommand _sql_command = new SqlCommand(_sb.ToString(), _db_trx.SqlTransaction.Connection, _db_trx.SqlTransaction))
          {
            _sql_command.Parameters.Add("@pDrawId", SqlDbType.BigInt).Value = DrawId;

            using (SqlDataReader _sql_reader = _sql_command.ExecuteReader())
          {
              while (_sql_reader.Read())
              {
                // SUM returns a single row, so the loop runs once.
                PosPending = _sql_reader.IsDBNull(0) ? 0 : _sql_reader.GetInt64(0);
              }
          }
        }
      }
        return true;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }
      return false;
    }


    /// <summary>
    ///   Get paper pending Tickets for provided DrawId, PoSId and AccountId
    /// </summary>
    /// <param name="DrawId"></param>
    /// <param name="PosId"></param>
    /// <param name="AccountId"></param>
    /// <returns></returns>
    public static Int64 GetPaperPending(Int64 DrawId, Int64 PosId, Int64 AccountId)
    {
      // Total pending numbers for one draw, POS id and account. Only the first column is summed,
      // and zero rows give 0. An exception is logged and the amount summed so far is returned.
      Int64 _paper_pending = 0;

      try
      {
        StringBuilder _sb = new StringBuilder();
        _sb.AppendLine("SELECT   DTP_NUMBER");
        _sb.AppendLine("       , DTP_ID ");
        _sb.AppendLine("       , DTP_POS_ID ");
        _sb.AppendLine("FROM DRAW_TICKETS_PENDING");
        _sb.AppendLine("WHERE DTP_DRAW_ID = @pDrawId");
        _sb.AppendLine("  AND DTP_POS_ID = @pPosId");
        _sb.AppendLine("  AND DTP_ACCOUNT_ID = @pAccountId");

        using (DB_TRX _db_trx = new DB_TRX())
        {
          using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), _db_trx.SqlTransaction.Connection, _db_trx.SqlTransaction))
          {
            _cmd.Parameters.Add("@pDrawId", SqlDbType.BigInt).Value = DrawId;
            _cmd.Parameters.Add("@pPosId", SqlDbType.BigInt).Value = PosId;
            _cmd.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = AccountId;

            using (SqlDataReader _sql_reader = _cmd.ExecuteReader())
            {
              while (_sql_reader.Read())
              {
                _paper_pending += _sql_reader.GetInt64(0);
              }
            }
          }
        }

      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }
      return _paper_pending;
    }

    /// <summary>
    ///   Get paper pending Tickets for provided DrawId and AccountId
    /// </summary>
    /// <param name="DrawId"></param>
    /// <param name="AccountId"></param>
    /// <returns></returns>
    public static Int64 GetPaperPending(Int64 DrawId, ref Int64 AccountId)
    {
      // Same sum without the POS id filter; AccountId is passed by ref but only read.
      Int64 _paper_pending = 0;

      try
      {
        StringBuilder _sb = new StringBuilder();
        _sb.AppendLine("SELECT   DTP_NUMBER");
        _sb.AppendLine("       , DTP_ID ");
        _sb.AppendLine("       , DTP_POS_ID ");
        _sb.AppendLine("FROM DRAW_TICKETS_PENDING");
        _sb.AppendLine("WHERE DTP_DRAW_ID = @pDrawId");
        _sb.AppendLine("  AND DTP_ACCOUNT_ID = @pAccountId");

        using (DB_TRX _db_trx = new DB_TRX())
        {
          using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), _db_trx.SqlTransaction.Connection, _db_trx.SqlTransaction))
          {
            _cmd.Parameters.Add("@pDrawId", SqlDbType.BigInt).Value = DrawId;
            _cmd.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = AccountId;

            using (SqlDataReader _sql_reader = _cmd.ExecuteReader())
            {
              while (_sql_reader.Read())
              {
                _paper_pending += _sql_reader.GetInt64(0);
              }
            }
          }
        }

      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }
      return _paper_pending;
    }

    /// <summary>
    /// Get Account Pending for specific Draw and Day
    /// </summary>
    /// <param name="DrawId">Draw Identifier</param>
    /// <param name="AwardedDay">Day</param>
    /// <param name="AccountId">Account Identifier. 0 if none.</param>
    /// <returns></returns>
    public static Int64 GetPending(Int64 DrawId, DateTime AwardedDay, ref Int64 AccountId)
    {
      // Pending numbers for one draw and account awarded on exactly AwardedDay, which must match
      // the stored DTP_AWARDED_DAY value to the tick.
      Int64 _paper_pending = 0;

      try
      {
        StringBuilder _sb = new StringBuilder();
        _sb.AppendLine("SELECT   DTP_NUMBER");
        _sb.AppendLine("       , DTP_ID ");
        _sb.AppendLine("       , DTP_POS_ID ");
        _sb.AppendLine("FROM DRAW_TICKETS_PENDING");
        _sb.AppendLine("WHERE DTP_DRAW_ID = @pDrawId");
        _sb.AppendLine("  AND DTP_ACCOUNT_ID = @pAccountId");
        _sb.AppendLine("  AND DTP_AWARDED_DAY = @pAwardedDay");

        using (DB_TRX _db_trx = new DB_TRX())
        {
          using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), _db_trx.SqlTransaction.Connection, _db_trx.SqlTransaction))
          {
            _cmd.Parameters.Add("@pDrawId", SqlDbType.BigInt).Value = DrawId;
            _cmd.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = AccountId;
            _cmd.Parameters.Add("@pAwardedDay", SqlDbType.DateTime).Value = AwardedDay;

            using (SqlDataReader _sql_reader = _cmd.ExecuteReader())
            {
              while (_sql_reader.Read())
              {
                _paper_pending += _sql_reader.GetInt64(0);
              }
            }
          }
        }

      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }
      return _paper_pending;
    }

    /// <summary>
    ///   Get pending entries for a specific pos
    /// </summary>
    /// <param name="DrawId"></param>
    /// <param name="PosId"></param>
    /// <param name="Prior">Determines if its necessary to filter day</param>
    /// <param name="AccountId"></param>
    /// <returns></returns>
    public static Int64 GetPendingEntries(Int64 DrawId, Int64 PosId, Boolean Prior, ref Int64 AccountId, DateTime AwardedDay, Boolean ExcludeSchedule = false)
      {
      // Sums pending numbers for a draw and account in one of three ways. ExcludeSchedule true
      // counts rows whose POS id differs from PosId, for any day. Otherwise only rows for PosId
      // count: Prior true counts days before today's opening, Prior false counts today's opening
      // exactly. @pAwardedDay is bound to today's opening from TodayOpening.
      Int64 _paper_pending = 0;
      StringBuilder _sb;
      DateTime _today = WELVOLIA.CommonA.Misc.TodayOpening();
      try
        {
        _sb = new StringBuilder();
        _sb.AppendLine("SELECT   DTP_NUMBER");
        _sb.AppendLine("       , DTP_ID ");
        _sb.AppendLine("       , DTP_POS_ID ");
        _sb.AppendLine("FROM DRAW_TICKETS_PENDING");
        _sb.AppendLine("WHERE DTP_DRAW_ID = @pDrawId");
        _sb.AppendLine("  AND DTP_ACCOUNT_ID = @pAccountId");
        if (ExcludeSchedule)
        {
          // Rows of every other schedule. No day condition is appended below, so all days count.
          _sb.AppendLine("  AND DTP_POS_ID <> @pPosId");
        }
        else
        {
          _sb.AppendLine("  AND DTP_POS_ID = @pPosId");
        }

        // If pending reservation making an swapping between activation periods, obtain tickets < today else obtain ticket from current schedule
        if (!ExcludeSchedule)
        {
          if (Prior)
          {
            // Strictly before today's opening, so today's reservations are excluded.
            _sb.AppendLine("  AND DTP_AWARDED_DAY < @pAwardedDay");
          }
          else
          {
            _sb.AppendLine("  AND DTP_AWARDED_DAY = @pAwardedDay");
          }
        }

        using (DB_TRX _db_trx = new DB_TRX())
        {
          using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), _db_trx.SqlTransaction.Connection, _db_trx.SqlTransaction))
          {
            _cmd.Parameters.Add("@pDrawId", SqlDbType.BigInt).Value = DrawId;
            _cmd.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = AccountId;
            // The day boundary is always today's opening as computed at the start of this method.
            _cmd.Parameters.Add("@pAwardedDay", SqlDbType.DateTime).Value = _today;
            _cmd.Parameters.Add("@pPosId", SqlDbType.BigInt).Value = PosId;

            using (SqlDataReader _sql_reader = _cmd.ExecuteReader())
            {
              while (_sql_reader.Read())
              {
                _paper_pending += _sql_reader.GetInt64(0);
              }
            }
          }
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }
      return _paper_pending;
    }

    /// <summary>
    ///   Get entries scheduled for today
    /// </summary>
    /// <param name="DrawId"></param>
    /// <param name="AccountId"></param>
    /// <returns></returns>
    public static Int64 GetPendingEntriesToday(Int64 DrawId, ref Int64 AccountId)
    {
      // Pending numbers for a draw and account awarded at today's opening, across all POS ids.
      Int64 _paper_pending = 0;
      StringBuilder _sb;
      DateTime _today = WELVOLIA.CommonA.Misc.TodayOpening();
      try
      {
        _sb = new StringBuilder();
        _sb.AppendLine("SELECT   DTP_NUMBER");
        _sb.AppendLine("       , DTP_ID ");
        _sb.AppendLine("       , DTP_POS_ID ");
        _sb.AppendLine("FROM DRAW_TICKETS_PENDING");
        _sb.AppendLine("WHERE DTP_DRAW_ID = @pDrawId");
        _sb.AppendLine("  AND DTP_ACCOUNT_ID = @pAccountId");
        _sb.AppendLine("  AND DTP_AWARDED_DAY = @pAwardedDay");

        using (DB_TRX _db_trx = new DB_TRX())
        {
          using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), _db_trx.SqlTransaction.Connection, _db_trx.SqlTransaction))
          {
            _cmd.Parameters.Add("@pDrawId", SqlDbType.BigInt).Value = DrawId;
            _cmd.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = AccountId;
            _cmd.Parameters.Add("@pAwardedDay", SqlDbType.DateTime).Value = _today;

            using (SqlDataReader _sql_reader = _cmd.ExecuteReader())
            {
              while (_sql_reader.Read())
              {
                _paper_pending += _sql_reader.GetInt64(0);
              }
            }
          }
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }
      return _paper_pending;
    }

    /// <summary>
    ///   Get pending entries for a specific pos
    /// </summary>
    /// <param name="DrawId"></param>
    /// <param name="PosId"></param>
    /// <param name="AccountId"></param>
    /// <returns></returns>
    public static Int64 GetAllPendingEntriesForSchedule(Int64 DrawId, Int64 PosId, ref Int64 AccountId)
    {
      // All pending numbers for a draw, account and POS id, whatever the awarded day.
      Int64 _paper_pending = 0;

      try
      {
        StringBuilder _sb = new StringBuilder();
        _sb.AppendLine("SELECT   DTP_NUMBER");
        _sb.AppendLine("       , DTP_ID ");
        _sb.AppendLine("       , DTP_POS_ID ");
        _sb.AppendLine("FROM DRAW_TICKETS_PENDING");
        _sb.AppendLine("WHERE DTP_DRAW_ID = @pDrawId");
        _sb.AppendLine("  AND DTP_ACCOUNT_ID = @pAccountId");
        _sb.AppendLine("  AND DTP_POS_ID = @pPosId");
        

        using (DB_TRX _db_trx = new DB_TRX())
        {
          using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), _db_trx.SqlTransaction.Connection, _db_trx.SqlTransaction))
          {
            _cmd.Parameters.Add("@pDrawId", SqlDbType.BigInt).Value = DrawId;
            _cmd.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = AccountId;            
            _cmd.Parameters.Add("@pPosId", SqlDbType.BigInt).Value = PosId;

            using (SqlDataReader _sql_reader = _cmd.ExecuteReader())
            {
              while (_sql_reader.Read())
              {
                _paper_pending += _sql_reader.GetInt64(0);
              }
            }
          }
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }
      return _paper_pending;
    }

    /// <summary>
    /// Determine active period of study (Earning or Activation)
    /// </summary>
    /// <param name="DrawId"></param>
    /// <returns></returns>
    public static ENUM_PERIOD_OF_STUDY GetPosStudyPeriod(Int64 DrawId, out Int64 PosId)
    {
      // PosId starts at -1 and is set by CheckSchedule to the schedule matching now, alongside the
      // period type returned.
      ENUM_PERIOD_OF_STUDY _period = ENUM_PERIOD_OF_STUDY.None;
      PosId = -1L;
      using (DB_TRX _db_trx = new DB_TRX())
        {
        DrawScheduleList _dsl;

        _dsl = new DrawScheduleList();
        _dsl.GetSchedule(DrawId, _db_trx.SqlTransaction);

        _period = _dsl.CheckSchedule(WGDB.Now, out PosId);
      }

      return _period;
    }

    /// <summary>
    /// Transaction-owning wrapper: activates and deletes each pending pair, commits only if all of
    /// them succeed, and rolls back everything otherwise.
    /// </summary>
    public static Boolean ActivatePendingDraws(PendingDrawList PendingDrawsToActivate, Int64 AccountId)
    {
      using (DB_TRX _db_trx = new DB_TRX())
      {
        if (!ActivatePendingDraws(PendingDrawsToActivate, AccountId, _db_trx.SqlTransaction))
        {
          _db_trx.Rollback();

          return false;
        }

        _db_trx.Commit();
      }

      return true;
    }

    /// <summary>
    /// Pay all pending reserved numbers stored in table DRAW_TICKETS_PENDING
    /// for the account and draw included in account draw combination list (drawId, posId)
    /// </summary>
    /// <param name="PendingDrawList"></param>
    /// <param name="AccountId"></param>
    /// <returns></returns>
    public static Boolean ActivatePendingDraws(PendingDrawList PendingDrawsToActivate, Int64 AccountId, SqlTransaction SqlTrx)
    {
      // An empty list is a success with no work.
      if (PendingDrawsToActivate.Count == 0)
      {
        return true;
      }
        
      // For each (draw, POS) pair, tickets are issued first and the pending rows are deleted
      // afterwards. The first failure returns false without undoing earlier pairs; the transaction
      // owner must roll back.
      foreach (PendingDraw _single_combination in PendingDrawsToActivate)
      {
        if (!ActivatePendingTickets(_single_combination.Draw_id, _single_combination.Pos_id, AccountId, SqlTrx))
        {
          return false;
        }

        // Delete pendings that were activated
        if (!DeleteActivatedPendingTickets(_single_combination.Draw_id, _single_combination.Pos_id, AccountId, SqlTrx))
        {
          return false;
        }
      }
      return true;
    }

    /// <summary>
    /// Pay all pending reserved numbers stored in table DRAW_TICKETS_PENDING
    /// for the account and draw included in account draw combination list (drawId, posId)
    /// taking and spending draw flags
    /// </summary>
    /// <param name="DrawId">Draw identifier</param>
    /// <param name="PosId">Id of left draw schedule</param>
    /// <param name="AccountId">Account identifier</param>
    /// <param name="SqlTrx">DB_TRX</param>
    /// <returns></returns>
    public static Boolean ActivatePendingTickets(Int64 DrawId, Int64 PoSId, Int64 AccountId, SqlTransaction SqlTrx)
    {
      // Reads the pending rows of one draw, POS and account, then issues tickets for each row
      // through GeneratePendingElectronicTickets in SqlTrx. Only DB_ERROR counts as failure, so
      // NO_DRAW or DRAW_MAX_REACHED for a row does not stop the others. The rows themselves are
      // deleted by the caller.
      List<PendingDrawTicketItem> _pending_items;
      DrawNumberList _awarded_numbers_per_draw_and_day;
      List<DrawTicket> _ticket_list;

      _awarded_numbers_per_draw_and_day = new DrawNumberList();
      _ticket_list = new List<DrawTicket>();

      try
      {
        // The pending rows are read in a separate short transaction, not in SqlTrx.
        if (!GetPendingToGenerate(DrawId, PoSId, AccountId, out _pending_items))
        {
          return false;
        }
        // With no rows nothing is issued and the method still returns true.
        if (_pending_items.Count > 0)
        {
          for (int _pending_count = 0; _pending_count < _pending_items.Count; _pending_count++)
          {
            if (GeneratePendingElectronicTickets(0, AccountId, _pending_items[_pending_count].Draw_numbers, DrawId, SqlTrx, out _awarded_numbers_per_draw_and_day, out _ticket_list) == GetTicketCodes.DB_ERROR)
            {
              Log.Error(String.Format("Error: GeneratePendingElectronicTickets: AccountId: {0} - PoSId: {1} - DrawId: {2}", AccountId, PoSId, DrawId));
              return false;
            }
          }
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
        return false;
      }

      return true;
    }
    /// <summary>
    /// Get pending reserved numbers (with expiration date)
    /// for the tuple account draw pos
    /// </summary>
    /// <param name="DrawId"></param>
    /// <param name="PosId"></param>
    /// <param name="AccountId"></param>
    /// <param name="PendingTickets"></param>
    /// <returns></returns>
    public static Boolean GetPendingToGenerate(Int64 DrawId, Int64 PosId, Int64 AccountId, out List<PendingDrawTicketItem> PendingTickets)
    {
      // Loads (DTP_NUMBER, DTP_ID) pairs for one draw, POS and account into PendingDrawTicketItem
      // objects, in its own transaction. On an exception it logs and returns false, leaving
      // PendingTickets as the list filled so far.
      List<PendingDrawTicketItem> _items = new List<PendingDrawTicketItem>();
      PendingTickets = _items;
      try
      {
        StringBuilder _sb = new StringBuilder();
        _sb.AppendLine("SELECT   DTP_NUMBER");
        _sb.AppendLine("       , DTP_ID ");
        _sb.AppendLine("       , DTP_POS_ID ");        
        _sb.AppendLine("FROM DRAW_TICKETS_PENDING");
        _sb.AppendLine("WHERE DTP_DRAW_ID = @pDrawId");
        _sb.AppendLine("  AND DTP_POS_ID = @pPosId");
        _sb.AppendLine("  AND DTP_ACCOUNT_ID = @pAccountId");
        using (DB_TRX _db_trx = new DB_TRX())
        {
          using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), _db_trx.SqlTransaction.Connection, _db_trx.SqlTransaction))
          {
            _cmd.Parameters.Add("@pDrawId", SqlDbType.BigInt).Value = DrawId;
            _cmd.Parameters.Add("@pPosId", SqlDbType.BigInt).Value = PosId;
            _cmd.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = AccountId;

            using (SqlDataReader _sql_reader = _cmd.ExecuteReader())
            {
              while (_sql_reader.Read())
              {
                _items.Add(new PendingDrawTicketItem(_sql_reader.GetInt64(0), _sql_reader.GetInt64(1)));
              }
            }
          }
        }
      }
      catch (Exception _ex)
      {
        Log.Error("Error: GetPendingToGenerate: AccountId: " + AccountId.ToString() + " " + _ex);
        return false;
      }

      PendingTickets = _items;
      return true;
    }

    /// <summary>
    /// Deletes the pending rows of one draw, POS and account inside the caller's transaction and
    /// never commits. It returns true whether or not any row was deleted; false means an exception
    /// was logged.
    /// </summary>
    public static Boolean DeleteActivatedPendingTickets(Int64 DrawId, Int64 PoSId, Int64 AccountId, SqlTransaction SqlTrx)
    {
      try
      {
        StringBuilder _sb = new StringBuilder();
        _sb.AppendLine("DELETE DRAW_TICKETS_PENDING");
        _sb.AppendLine("WHERE DTP_DRAW_ID = @pDrawId");
        _sb.AppendLine("  AND DTP_POS_ID = @pPosId");
        _sb.AppendLine("  AND DTP_ACCOUNT_ID = @pAccountId");
          using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
          {
            _cmd.Parameters.Add("@pDrawId", SqlDbType.BigInt).Value = DrawId;
            _cmd.Parameters.Add("@pPosId", SqlDbType.BigInt).Value = PoSId;
            _cmd.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = AccountId;
            if (_cmd.ExecuteNonQuery() > 0)
            {
              return true;
            }
          }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
        return false;
      }
      return true;
      }

    /// <summary>
    /// Delete pending draw tickets 
    /// </summary>
    /// <param name="DrawId"></param>
    /// <param name="AccountId"></param>
    public static Boolean DeleteActivatedPendingTickets(Int64 DrawId, Int64 AccountId)
    {
      // Deletes every pending row of a draw for the account in its own transaction. It commits
      // only when at least one row went, and returns true when none existed.
      try
      {
        StringBuilder _sb = new StringBuilder();        
        _sb.AppendLine("DELETE DRAW_TICKETS_PENDING");
        _sb.AppendLine("WHERE DTP_DRAW_ID = @pDrawId");
        _sb.AppendLine("    AND  DTP_ACCOUNT_ID = @pAccountId");
        using (DB_TRX _db_trx = new DB_TRX())
        {
          using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), _db_trx.SqlTransaction.Connection, _db_trx.SqlTransaction))
          {
            _cmd.Parameters.Add("@pDrawId", SqlDbType.BigInt).Value = DrawId;
            _cmd.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = AccountId;            
            if (_cmd.ExecuteNonQuery() > 0)
            {
              _db_trx.Commit();
              return true;
            }
          }
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
        return false;
      }
      return true;
    }

    /// <summary>
    /// Same as the overload above, limited to one POS id; it commits only when rows were deleted.
    /// </summary>
    public static Boolean DeleteActivatedPendingTickets(Int64 DrawId, Int64 PosId, Int64 AccountId)
    {
      try
      {
        StringBuilder _sb = new StringBuilder();
        _sb.AppendLine("DELETE DRAW_TICKETS_PENDING");
        _sb.AppendLine("WHERE DTP_DRAW_ID = @pDrawId");
        _sb.AppendLine("    AND  DTP_ACCOUNT_ID = @pAccountId");
        _sb.AppendLine("    AND  DTP_POS_ID = @pPosId");
        using (DB_TRX _db_trx = new DB_TRX())
        {
          using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), _db_trx.SqlTransaction.Connection, _db_trx.SqlTransaction))
          {
            _cmd.Parameters.Add("@pDrawId", SqlDbType.BigInt).Value = DrawId;
            _cmd.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = AccountId;
            _cmd.Parameters.Add("@pPosId", SqlDbType.BigInt).Value = PosId;
            if (_cmd.ExecuteNonQuery() > 0)
            {
              _db_trx.Commit();
              return true;
            }
          }
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
        return false;
      }
      return true;
    }

    /// <summary>
    /// Consults for pending draw numbers available for electronic generation and
    /// allowed to this account, date, draw, pos and hour triplet combination
    /// </summary>
    /// <param name="AccountId"></param>
    /// <param name="DrawId"></param>
    /// <param name="Date"></param>
    /// <returns></returns>
    public static PendingDrawList GetPosPendingElecDrawsForDisplay(DateTime Date, Int64 DrawId, Int64 AccountId)
    {
      // Lists the (draw, POS) pairs for one account and draw whose draw has DR_AUTO_PRINT equal to
      // PosDraw and which have a period-of-study row. A pair is kept only if the draw's schedule
      // is in activation, earning or both right now and the active schedule's POS id equals the
      // row's POS id.
      PendingDrawList _pending_draws;
      StringBuilder _sb;
      DrawScheduleList _draw_schedule_list;
      ENUM_PERIOD_OF_STUDY _action = ENUM_PERIOD_OF_STUDY.None;
      _pending_draws = new PendingDrawList();

      _sb = new StringBuilder();
      _sb.AppendLine("SELECT DISTINCT  DTP_DRAW_ID          ");
      _sb.AppendLine("               , DTP_POS_ID           ");
      _sb.AppendLine("FROM DRAW_TICKETS_PENDING             ");
      
      // Join with DRAW_PERIOD_OF_STUDY for check pos distribution, if not any study period defined element will be removed
      _sb.AppendLine("INNER JOIN DRAW_PERIOD_OF_STUDY       ");
      _sb.AppendLine("ON DTP_POS_ID = DRPOS_ID              ");
     

      _sb.AppendLine("INNER JOIN DRAWS                      ");
      _sb.AppendLine("ON DTP_DRAW_ID = DR_ID                ");

      _sb.AppendLine("WHERE DTP_ACCOUNT_ID = @pAccountId    ");

      // To get just initial pending reservation (reserved numbers that were not used when win a prize for this draw)
      _sb.AppendLine("AND   DR_AUTO_PRINT = @pDrawEntryType    ");
      // The query is limited to the single draw requested.
      _sb.AppendLine("AND   DTP_DRAW_ID = @pDrawId    ");

      Int64 _pos_id;

      using (DB_TRX _db_trx = new DB_TRX())
      {
        using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), _db_trx.SqlTransaction.Connection, _db_trx.SqlTransaction))
        {
          _cmd.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = AccountId;
          _cmd.Parameters.Add("@pDrawId", SqlDbType.BigInt).Value = DrawId;
          _cmd.Parameters.Add("@pDrawEntryType", SqlDbType.Int).Value = (Int32)DrawEntryType.PosDraw;

          using (SqlDataReader _sql_reader = _cmd.ExecuteReader())
          {
            while (_sql_reader.Read())
            {
              // Get period of study (activation or earning) for draw and pos
              _draw_schedule_list = new DrawScheduleList();

              // The schedule is read in a separate transaction while the outer reader is still
              // open on the first one.
              using (DB_TRX _db_trx_task = new DB_TRX())
              {
                _draw_schedule_list.GetSchedule(_sql_reader.GetInt64(0), _db_trx_task.SqlTransaction);
              }
              _action = _draw_schedule_list.CheckSchedule(WGDB.Now, out _pos_id);

              // Period types other than Activation, Earning or Both, such as None, drop the row.
              if (_action == ENUM_PERIOD_OF_STUDY.Activation || _action == ENUM_PERIOD_OF_STUDY.Earning || _action == ENUM_PERIOD_OF_STUDY.Both)
              {
                // For Confronting multiple period of study on parallel we have to consult pos.
                if (_sql_reader.GetInt64(1) == _pos_id)
                {
                  // Add as combination draw id and pos id
                  _pending_draws.Add(new PendingDraw(_sql_reader.GetInt64(0), _sql_reader.GetInt64(1), AccountId));
                }
              }
            }
          }
        }
      }
      return _pending_draws;
    }

    /// <summary>
    /// Gets pending draws
    /// </summary>
    /// <returns></returns>
    public static PendingDrawList GetPendingDraws()
    {
      // Every distinct (draw, POS) pair with a period-of-study row, for all accounts and with no
      // schedule check.
      PendingDrawList _pending_draws = new PendingDrawList();

      StringBuilder _sb = new StringBuilder();
      _sb.AppendLine("SELECT DISTINCT  DTP_DRAW_ID          ");
      _sb.AppendLine("               , DTP_POS_ID           ");
      _sb.AppendLine("FROM DRAW_TICKETS_PENDING             ");

      // Join with DRAW_PERIOD_OF_STUDY for check pos distribution, if not any study period defined element will be removed
      _sb.AppendLine("INNER JOIN DRAW_PERIOD_OF_STUDY       ");
      _sb.AppendLine("ON DTP_POS_ID = DRPOS_ID              ");

      using (DB_TRX _db_trx = new DB_TRX())
      {
        using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), _db_trx.SqlTransaction.Connection, _db_trx.SqlTransaction))
        {
          using (SqlDataReader _sql_reader = _cmd.ExecuteReader())
          {
            while (_sql_reader.Read())
            {
              // Add as combination draw id and pos id
              _pending_draws.Add(new PendingDraw(_sql_reader.GetInt64(0), _sql_reader.GetInt64(1)));
            }
          }
        }
      }
      return _pending_draws;
    }

    /// <summary>
    /// Returns the account's (draw, POS) pairs of the given entry type that are in their activation
    /// period at Date and still hold at least one pending number for that schedule. Candidates are
    /// read first, and each is then checked against the draw's schedule on the same transaction.
    /// </summary>
    public static PendingDrawList GetDrawsForActivation(DateTime Date, Int64 AccountId, int EntryType = (Int32)DrawEntryType.PosDraw)
    {
      PendingDrawList _pending_draws;
      StringBuilder _sb;
      Int64 _for_give = 0;
 
      _pending_draws = new PendingDrawList();
      PendingDrawList _pending_draws_all = new PendingDrawList();

      _sb = new StringBuilder();
      _sb.AppendLine("SELECT DISTINCT  DTP_DRAW_ID          ");
      _sb.AppendLine("               , DTP_POS_ID           ");
      _sb.AppendLine("FROM DRAW_TICKETS_PENDING             ");
      
      // Join with DRAW_PERIOD_OF_STUDY for check pos distribution, if not any study period defined element will be removed
      _sb.AppendLine("INNER JOIN DRAW_PERIOD_OF_STUDY       ");
      _sb.AppendLine("ON DTP_POS_ID = DRPOS_ID              ");
     

      _sb.AppendLine("INNER JOIN DRAWS                      ");
      _sb.AppendLine("ON DTP_DRAW_ID = DR_ID                ");

      _sb.AppendLine("WHERE DTP_ACCOUNT_ID = @pAccountId    ");

      // To get just initial pending reservation (reserved numbers that were not used when win a prize for this draw)
      _sb.AppendLine("AND   DR_AUTO_PRINT = @pDrawEntryType    ");

      using (DB_TRX _db_trx = new DB_TRX())
      {
        using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), _db_trx.SqlTransaction.Connection, _db_trx.SqlTransaction))
        {
          _cmd.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = AccountId;
          _cmd.Parameters.Add("@pDrawEntryType", SqlDbType.Int).Value = EntryType;

          using (SqlDataReader _sql_reader = _cmd.ExecuteReader())
          {

            while (_sql_reader.Read())
            {
              // Add as combination draw id and pos id
              _pending_draws_all.Add(new PendingDraw(_sql_reader.GetInt64(0), _sql_reader.GetInt64(1), AccountId));
            }
            // The reader is closed before GetSchedule runs on the same transaction, because an
            // ADO.NET connection without multiple active result sets allows only one open reader.
            _sql_reader.Close();
            foreach (PendingDraw _pd in _pending_draws_all)
            {
              // Get period of study (activation or earning) for draw and pos
              DrawScheduleList _dsl = new DrawScheduleList();
              // Reset for each pair, so each pair's total is judged alone.
              _for_give = 0;
              _dsl.GetSchedule(_pd.Draw_id, _db_trx.SqlTransaction);
              
              // This IsSchedule form tests one specific POS id at Date instead of returning the
              // active one.
              if (_dsl.IsSchedule(Date,ENUM_PERIOD_OF_STUDY.Activation,_pd.Pos_id))
              {
                // Determine pending draws for the combination draw/pos
                _for_give += GetAllPendingEntriesForSchedule(_pd.Draw_id, _pd.Pos_id, ref AccountId);
                // A pair whose schedule is active but has no pending numbers left is skipped.
                if (_for_give > 0)
                {
                  _pending_draws.Add(new PendingDraw(_pd.Draw_id, _pd.Pos_id, AccountId));
                }
              }
            }
          }
        }
      }
      return _pending_draws;
    }

    /// <summary>
    /// Get summary for activation draws
    /// </summary>
    /// <param name="AccountId"></param>
    /// <returns></returns>
    public static DataTable GetDrawsActivationSummary(PendingDrawList ActivationList, Int64 AccountId, SqlTransaction SqlTrx)
    {
      // Totals pending numbers per draw for the account, restricted to the draw ids and POS ids in
      // ActivationList. The result has columns DTP_DRAW_ID, DR_NAME and ENTRIES.
      DataTable _dt_summary;
      StringBuilder _sb;
      String _draw_id = "DTP_DRAW_ID In (";
      String _pos_id = "DTP_POS_ID In (";

      _dt_summary = new DataTable();

      _sb = new StringBuilder();

      // Counts down so the last element closes the IN lists with a parenthesis instead of a comma.
      // Pairs (5,2) and (7,3) give "DTP_DRAW_ID In (5,7) " and "DTP_POS_ID In (2,3) ".
      Int32 _activation_count = ActivationList.Count;

      foreach (PendingDraw _val in ActivationList)
      {
        if (--_activation_count > 0)
        {
          _draw_id += _val.Draw_id + ",";
          _pos_id += _val.Pos_id + ",";
        }
        else
        {
          _draw_id += _val.Draw_id + ") ";
          _pos_id += _val.Pos_id + ") ";
        }
      }

      _sb.AppendLine("SELECT  DTP_DRAW_ID");
      _sb.AppendLine("      , DR_NAME");
      _sb.AppendLine("      , SUM(DTP_NUMBER) AS ENTRIES ");
      _sb.AppendLine("FROM DRAW_TICKETS_PENDING ");
      _sb.AppendLine("INNER JOIN DRAWS ");
      _sb.AppendLine("ON DTP_DRAW_ID = DR_ID ");
      _sb.AppendLine("WHERE DTP_ACCOUNT_ID = @pAccountId ");
      _sb.AppendLine("AND  " + _draw_id);
      _sb.AppendLine("AND  " + _pos_id);
      _sb.AppendLine("GROUP BY DTP_DRAW_ID, DR_NAME");

      using (DB_TRX _db_trx = new DB_TRX())
      {
        // The query runs on the caller's SqlTrx.
        using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _cmd.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = AccountId;

          using (SqlDataAdapter _sql_data_adp = new SqlDataAdapter(_cmd))
          {
            _sql_data_adp.Fill(_dt_summary);
          }
        }
      }

        return _dt_summary;
      }

    /// <summary>
    /// Total pending numbers of one draw for an account; a NULL sum (no rows) reads as 0.
    /// </summary>
    public static Int64 GetDrawPendingTotal(Int64 DrawId, Int64 AccountId)
      {
      StringBuilder _sb;
      Int64 _pending_entries = 0;
      _sb = new StringBuilder();

      _sb.AppendLine("SELECT  SUM(DTP_NUMBER)");
      _sb.AppendLine("FROM DRAW_TICKETS_PENDING ");
      _sb.AppendLine("INNER JOIN DRAWS ");
      _sb.AppendLine("ON DTP_DRAW_ID = DR_ID ");
      _sb.AppendLine("WHERE DTP_ACCOUNT_ID = @pAccountId ");
      _sb.AppendLine("AND  DTP_DRAW_ID = @pDrawId");

      using (DB_TRX _db_trx = new DB_TRX())
        {
        using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), _db_trx.SqlTransaction.Connection, _db_trx.SqlTransaction))
          {
          _cmd.Parameters.Add("@pDrawId", SqlDbType.BigInt).Value = DrawId;
          _cmd.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = AccountId;

          Object _obj;
          _obj = _cmd.ExecuteScalar();

          if (_obj == null || _obj == DBNull.Value)
          {
            _pending_entries = 0;
          }
          else
          {
            _pending_entries = (Int64)_cmd.ExecuteScalar();
          }
        }
      }

      return _pending_entries;
    }

    #endregion

    #region Private

    /// <summary>
    /// True when DRAW_ACCOUNT_RESTRICTION lists the account for the draw. No row, or any exception,
    /// gives false. The lookup runs in its own transaction.
    /// </summary>
    private static Boolean IsAccountAllowed(SqlTransaction SqlTrx, Int64 accountId, Int64 drawId)
    {
      try
      {
        using (DB_TRX _db_trx = new DB_TRX())
        {
          using (SqlCommand _sql_command = new SqlCommand(""
                                                        + "SELECT TOP 1 DACR_ACCOUNT_ID "
                                                        + "FROM   DRAW_ACCOUNT_RESTRICTION "
                                                        + "WHERE DACR_DRAW_ID = @pDrawId AND "
                                                        + "      DACR_ACCOUNT_ID = @pAccountId", _db_trx.SqlTransaction.Connection, _db_trx.SqlTransaction))
          {
            _sql_command.Parameters.Add("@pDrawId", SqlDbType.Int).Value = drawId;
            _sql_command.Parameters.Add("@pAccountId", SqlDbType.Int).Value = accountId;

            if (_sql_command.ExecuteScalar() == null)
            {
              return false;
            }

            return true;
          }
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    }

    /// <summary>
    /// Insert rows in DRAW_ACCOUNT_RESTRICTION table
    /// </summary>
    /// <param name="SqlTrx">Transaction to use</param>
    /// <param name="drawId">Draw identifier to be associated to this account cards</param>
    /// <param name="accounts">Account Identifier list</param>
    /// <param name="preassigned"></param>
    /// <returns></returns>
    public static Boolean InsertAccountSegment(SqlTransaction SqlTrx, Int64 drawId, Int64[] accounts, DataTable preassigned)
    {
      // Adds one restriction row per account, stopping with false at the first insert that affects
      // no row. Each preassigned row (PE_ACCOUNT_ID, PE_ENTRIES) then receives its entries through
      // GeneratePreassignedTickets in the same transaction. Any exception returns false, and the
      // caller must roll back.
      try
      {
        StringBuilder _sb = new StringBuilder();
        _sb.AppendLine("       INSERT INTO draw_account_restriction (dacr_draw_id, dacr_account_id) ");
        _sb.AppendLine("       VALUES (@pDrawId, @pAccountId) ");

        foreach (Int64 _account_id in accounts)
        {
          using (SqlCommand _sql_command = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {
            _sql_command.Parameters.Add("@pDrawId", SqlDbType.BigInt).Value = drawId;
            _sql_command.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = _account_id;

            // Each account gets its own command with fresh parameters.
            if (_sql_command.ExecuteNonQuery() <= 0)
            {
              return false;
            }
          }
        }

        // Get preassigned Numbers (Reserved)
        if (preassigned != null)
        {
          DrawNumberList _ticket_draw_numbers;
          List<DrawTicket> _valid_draw_tickets;

          foreach (DataRow _row in preassigned.Rows)
          {
            // Last two output parameters are not used from here.
            GeneratePreassignedTickets(0, (Int64)_row["PE_ACCOUNT_ID"], (Int64)_row["PE_ENTRIES"], drawId, false, SqlTrx, out _ticket_draw_numbers, out _valid_draw_tickets);
          }
        }

        return true;

      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
        return false;
      }
    }

    /// <summary>
    /// Removes every restriction row of the draw in the caller's transaction. Zero deleted rows is
    /// still a success; an exception returns false.
    /// </summary>
    public static Boolean DeleteAccountSegment(SqlTransaction SqlTrx, Int64 drawId)
    {
      try
      {
        StringBuilder _sb = new StringBuilder();
        _sb.AppendLine("        DELETE draw_account_restriction ");
        _sb.AppendLine("        WHERE dacr_draw_id = @pDrawId ");

        using (SqlCommand _sql_command = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
      {
          _sql_command.Parameters.Add("@pDrawId", SqlDbType.BigInt).Value = drawId;

          _sql_command.ExecuteNonQuery();

          return true;
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
    }

      return false;
    }

    private static Boolean Load_draw_cash_in_condition_offers_level_allow(
        DrawTicket draw_ticket
      , Int32 AcctLevel
      )
    {
      // With no cash-in condition rows the draw is allowed unchanged. Otherwise the draw is
      // allowed only if some row's level_Id text equals the account level. Every matching row
      // overwrites the draw's price, percentages, minimum cash-in and first-cash-in flag from the
      // values that parse, so the last matching row wins.
      Boolean _found_level;

      if (draw_ticket.CashInConditionList == null
        || draw_ticket.CashInConditionList.ToDataTable() == null
        || draw_ticket.CashInConditionList.ToDataTable().Rows.Count < 1)
      {
        return true; // No CashInCondition Offer defined
      }

      _found_level = false;
      foreach (DataRow _row in draw_ticket.CashInConditionList.ToDataTable().Rows)
      {
        // The level is compared as trimmed text, so "3" matches level 3.
        if (_row["level_Id"].ToString().Trim() == AcctLevel.ToString())
        {
          _found_level = true;

          // Number price
          decimal _item_dec;
          _item_dec = 0;

          // A "$" sign is stripped before parsing, so "$100" sets NumberPrice to 100. A value that
          // does not parse leaves the previous field unchanged.
          if (decimal.TryParse(_row["number_price"].ToString().Replace("$", "").Trim(), out _item_dec))
          {
            draw_ticket.NumberPrice = _item_dec;
          }

          //Min spent pct
          _item_dec = 0;
          if (decimal.TryParse(_row["min_spent_pct"].ToString().Replace("$", "").Trim(), out _item_dec))
          {
            draw_ticket.MinSpentPct = _item_dec;
          }

          //Min Cash In
          _item_dec = 0;
          if (decimal.TryParse(_row["min_cash_in"].ToString().Replace("$", "").Trim(), out _item_dec))
          {
            draw_ticket.MinCashIn = _item_dec;
          }

          // Min played pct
          _item_dec = 0;
          if (decimal.TryParse(_row["min_played_pct"].ToString().Replace("$", "").Trim(), out _item_dec))
          {
            draw_ticket.MinPlayedPct = _item_dec;
          }

          // First cash in
          Boolean _item_bool;
          _item_bool = false;
          // Boolean.TryParse accepts only true or false text, ignoring case.
          if (Boolean.TryParse(_row["first_cash_in"].ToString().Replace("$", "").Trim(), out _item_bool))
          {
            draw_ticket.FirstCashInConstrained = _item_bool;
          }
        }
      } // foreach _row

      return _found_level;
    }

    /// <summary>
    /// Search for draws that can be consulted, get the draws already awarded for the current day,
    /// consult spent by playsessions terminals and cash in.
    /// Get drawtickets structure filled.
    /// </summary>
    /// <param name="short_account_info">Account account_code, gender and level information to compare with filters</param>
    /// <param name="draw_tickets">Available drawtickets</param>
    /// <param name="awarded_numbers_per_draw_and_day">Awarded numbers per drawtickets and days</param>
    /// <param name="draws_to_generate">Only this draw's (by reference) tickets will be checked</param>
    /// <param name="is_auto_print_draw">True if we are in the Auto Printing loop</param>
    /// <param name="is_promobox">True if the auto printing has been made by a PromoBOX (Mobile Bank) </param>
    /// <param name="sql_trx">SQL Transaction to be used when retrieving the account/draw information</param>
    private static void CommonGenerateTickets3_GetDrawTickets(ref List<DrawTicket> draw_tickets 
                                                            , ref DrawNumberList awarded_numbers_per_draw_and_day
                                                            , GenerateTicketsAccountInfo short_account_info
                                                            , DrawNumberList draws_to_generate, Boolean is_auto_print_draw, Boolean is_promobox
                                                            , SqlTransaction sql_trx)
    {
      // Get Draw tickets to be used
      draw_tickets = DrawTicketLogic.LockApplicableDraws(short_account_info.CardLevel, 0, is_auto_print_draw, sql_trx, is_promobox);

      // In AutoPrintDraw process, also fixed draw tickets values must be included
      if (is_auto_print_draw)
      {
        // Auto-print runs also lock the fixed-value draws (last argument true) and append them to
        // the list.
        List<DrawTicket> _draw_tickets_fixd;
        _draw_tickets_fixd = DrawTicketLogic.LockApplicableDraws(short_account_info.CardLevel, 0, false, sql_trx, is_promobox, true);

        if (_draw_tickets_fixd.Count > 0)
        {
          draw_tickets.AddRange(_draw_tickets_fixd);
        }
      }

      // Check and update draw tickets number price when Tito offers are enabled
      if (TITO.Utils.IsTitoMode())
      {
        // TITO mode: the level price is applied to every draw, then draws without a positive price
        // for this card level are dropped.
        SetNumberPrice(draw_tickets, short_account_info);

        draw_tickets = OnlyDrawsWithLevelEqualToCardLevel(draw_tickets, short_account_info.CardLevel);
      }

      // If this check is on, get draw tickets related with the draws passed as a parameter
      if (draws_to_generate != null)
      {
        // With DrawsToGenerate given, both the awarded entries and the locked draws are narrowed
        // to the draws it contains.
        DrawNumberList _draw_numbers = new DrawNumberList();

        foreach (DrawNumbers _draw in awarded_numbers_per_draw_and_day)
        {
          if (draws_to_generate.Contains(_draw))
          {
            _draw_numbers.Add(_draw);
          }
        }

        awarded_numbers_per_draw_and_day = _draw_numbers;

          // Only locked draws found in DrawsToGenerate are kept.
          List<DrawTicket> _temp_draw_tickets = new List<DrawTicket>();

        foreach (DrawTicket _ticket in draw_tickets)
          {
          if (draws_to_generate.Contains(_ticket))
          {
            _temp_draw_tickets.Add(_ticket);
        }
      }

        draw_tickets = _temp_draw_tickets;
      }
    }

    private static void CommonGenerateTickets3_GetPendingAndActivationDraws(DrawTicket draw_ticket, DrawNumberList awarded_numbers_per_draw_and_day, GenerateTicketsAccountInfo short_account_info, 
                                                                            Boolean only_check, Boolean from_cashier, ref Int64 numbers_tickets
                                                                          , ref DrawNumberList ticket_draw_numbers_pending, ref DrawNumberList ticket_draw_numbers_activation)
    {
      // Builds activation and pending groups for one draw from the awarded entries of that draw.
      // _pend_activation accumulates over all those entries and stops further activation groups
      // once it reaches MaxNumbersAvailable. The method mutates draw_ticket.LastNumber and the
      // entries' PosPending fields as it goes.
      Int64 _pend_activation = 0;
      foreach (DrawNumbers _drawn_numbers in awarded_numbers_per_draw_and_day)
      {
        DrawScheduleList _dsl;
        Int64 _id = -1;
        Int64 _pending = 0;
        Int64 _num_for_give = 0;
        Int64 _numbers = 0;
        Int64 _last_number = 0;
        Int64 _scheduleid_activation = -1;
        Int64 _scheduleid_earning = -1;

        // Only entries belonging to this draw are considered.
        if (draw_ticket.DrawId == _drawn_numbers.Draw.DrawId)
        {
          _dsl = new DrawScheduleList();
          // The schedule is read in a separate short transaction.
          using (DB_TRX _db_trx_task = new DB_TRX())
          {
            _dsl.GetSchedule(draw_ticket.DrawId, _db_trx_task.SqlTransaction);
          }

          // Entries for earlier days: during activation, a draw with a period of study whose entry
          // type is DrawTicket or AutoPrint turns that day's POS-pending numbers into activation
          // groups.
          if (WELVOLIA.CommonA.Misc.TodayOpening().Ticks != _drawn_numbers.AwardedDay.Ticks)
          {
            if (draw_ticket.HasPeriodOfStudy &&
              (draw_ticket.DrawEntryType == DrawEntryType.DrawTicket || draw_ticket.DrawEntryType == DrawEntryType.AutoPrint))
            {
              if (_dsl.IsSchedule(WGDB.Now, ENUM_PERIOD_OF_STUDY.Activation, out _id))
              {
                _pending = _drawn_numbers.PosPendingNumbers;
                _numbers = _pending;

                // Limit until ticket one voucher
                _numbers = Math.Min(_numbers, (draw_ticket.MaxNumbersAvailable - Math.Max(0, draw_ticket.LastDrawNum)));
                // Running total on the draw, so the next entry's groups carry the cumulative
                // count.
                _last_number = _numbers;
                
                if (draw_ticket.LastNumber > 0)
                {
                  _last_number += draw_ticket.LastNumber;
                }

                while (_numbers > 0)
                {
                  Int64 _draw_num;

                  numbers_tickets = (_numbers + draw_ticket.MaxNumbersPerVoucher - 1) / draw_ticket.MaxNumbersPerVoucher;
                  _draw_num = _numbers / numbers_tickets;

                  // Activation groups are kept only in a real run, either from the cashier or for
                  // AutoPrint draws outside it. Otherwise the loop computes numbers_tickets
                  // without adding anything.
                  if ((!only_check & from_cashier)  ||
                    (!only_check & !from_cashier && draw_ticket.DrawEntryType == DrawEntryType.AutoPrint))
                  {
                    ticket_draw_numbers_activation.Add(new DrawNumbers(draw_ticket, _drawn_numbers.AwardedDay, _draw_num, _draw_num, _last_number, 0));
                    _pend_activation += _draw_num;
                  }

                  _numbers -= _draw_num;
                }

                // Stores the running total for later entries of the same draw.
                draw_ticket.LastNumber = _last_number;
              }
          }
          }
          else
          {
            // Schedule ids active now for each period; equal ids mean one schedule covers both
            // activation and earning.
            _scheduleid_activation = _dsl.GetScheduleId(WGDB.Now, ENUM_PERIOD_OF_STUDY.Activation);
            _scheduleid_earning = _dsl.GetScheduleId(WGDB.Now, ENUM_PERIOD_OF_STUDY.Earning);
          
            if (draw_ticket.HasPeriodOfStudy)
            {
              if (draw_ticket.DrawEntryType == DrawEntryType.DrawTicket ||
                draw_ticket.DrawEntryType == DrawEntryType.AutoPrint)
              {
                if (_dsl.IsSchedule(WGDB.Now, ENUM_PERIOD_OF_STUDY.Activation, out _id))
                {
                  // Earlier-day and today pending numbers of the active activation schedule for
                  // this account.
                  _pending = GetPendingEntries(draw_ticket.DrawId, _id, true, ref short_account_info.AccountId, WGDB.Now);
                  _num_for_give = GetPendingEntries(draw_ticket.DrawId, _id, false, ref short_account_info.AccountId, WGDB.Now);
                  _numbers = _num_for_give;

                  // Outside the cashier flow, DrawTicket draws subtract the POS-pending numbers
                  // already recorded on the entry.
                  if (draw_ticket.DrawEntryType == DrawEntryType.DrawTicket && !from_cashier)
                  {
                    _numbers -= _drawn_numbers.PosPendingNumbers;
                  }
                  // Skips the entry once activation groups for this draw have reached capacity.
                  if (_pend_activation >= draw_ticket.MaxNumbersAvailable)
                  {
                    continue;
                  }

                  // Limit until ticket one voucher
                  _numbers = Math.Min(_numbers, (draw_ticket.MaxNumbersAvailable - Math.Max(0, draw_ticket.LastDrawNum)));
                  _last_number = _numbers;
                  if (draw_ticket.LastNumber > 0)
                  {
                    _last_number += draw_ticket.LastNumber;
                  }
                  // Update values ---
                  _drawn_numbers.PosPendingPast = _pending;
                  // The pending figures are stored on the entry so callers can show what was
                  // counted.
                  _drawn_numbers.PosPendingToday = _num_for_give;
                  // -----------------

                  while (_numbers > 0)
                  {
                    Int64 _draw_num;

                    numbers_tickets = (_numbers + draw_ticket.MaxNumbersPerVoucher - 1) / draw_ticket.MaxNumbersPerVoucher;
                    _draw_num = _numbers / numbers_tickets;

                    if ((!only_check & from_cashier) ||
                      (!only_check & !from_cashier && draw_ticket.DrawEntryType == DrawEntryType.AutoPrint))
                    {
                      ticket_draw_numbers_activation.Add(new DrawNumbers(draw_ticket, _drawn_numbers.AwardedDay, _draw_num, _draw_num, _last_number, 0));
                      _pend_activation += _draw_num;
                    }

                    _numbers -= _draw_num;
                  }

                  // Running total kept for the next entry.
                  draw_ticket.LastNumber = _last_number;

                }

                if (_dsl.IsSchedule(WGDB.Now, ENUM_PERIOD_OF_STUDY.Earning, out _id))
                {
                  // From the cashier, an earning period on the same schedule as activation ends
                  // the whole method, leaving any remaining entries of the awarded list
                  // unprocessed.
                  if (_scheduleid_activation == _scheduleid_earning && from_cashier)
                  {
                    return;
                  }
                
                  _pending = GetPendingEntries(draw_ticket.DrawId, _id, true, ref short_account_info.AccountId, WGDB.Now);
                  _num_for_give = GetPendingEntries(draw_ticket.DrawId, _id, false, ref short_account_info.AccountId, WGDB.Now);

                  // Limit per day and player
                  if (draw_ticket.LimitPerDayAndPlayer < Int32.MaxValue)
                  {
                    // The daily limit counts today's pending numbers as already given. With a
                    // limit of 10, 4 pending today and 9 pending on the entry, min(9, 6) = 6
                    // become pending groups.
                    if (_num_for_give >= draw_ticket.LimitPerDayAndPlayer)
                    {
                      _numbers = 0;
                    }
                    else
                    {
                      _numbers = Math.Min(_drawn_numbers.PendingNumbers, (draw_ticket.LimitPerDayAndPlayer - _num_for_give));
                    }
                  }
                  else
                  {
                    _numbers = _drawn_numbers.PendingNumbers;
                  }
                  // Also capped by the draw's capacity.
                  _numbers = Math.Min(_numbers, draw_ticket.MaxNumbersAvailable);

                  // Update values ---
                  _drawn_numbers.PosPendingPast = _pending;
                  _drawn_numbers.PosPendingToday = _num_for_give;
                  // -----------------

                  while (_numbers > 0)
                  {
                    Int64 _draw_num;

                    numbers_tickets = (_numbers + draw_ticket.MaxNumbersPerVoucher - 1) / draw_ticket.MaxNumbersPerVoucher;
                    _draw_num = _numbers / numbers_tickets;

                    // Pending groups carry the draw's LastDrawNum (at least 0) as their awarded
                    // total.
                    ticket_draw_numbers_pending.Add(new DrawNumbers(draw_ticket, _drawn_numbers.AwardedDay, _draw_num, _draw_num, Math.Max(0, draw_ticket.LastDrawNum), 0));

                    _numbers -= _draw_num;
                  }
                }
              }
            }
          }
        }
      }
    }

    /// <summary>
    /// Validates that all draw tickets and the draw numbers are assigned correctly. 
    /// Updates draws and generates the tickets depending on the source:
    ///   * To generate the chips/cash in tickets are created at the end of the win. 
    ///   * To generate the POS pending the account must be already on the machine.
    ///   * To generate the Draw pending tickets are created in advance, at the beginning of the win.
    /// Auto Print Draw are also created at the same time to be able to know how many draw tickets are going to be printed.
    /// </summary>
    /// <param name="ticket_draw_numbers">Draw numbers for draw tickets</param>
    /// <param name="ticket_draw_numbers_pending">Draw numbers for pending</param>
    /// <param name="ticket_draw_numbers_activation">Draw numbers for Activation</param>
    /// <param name="short_account_info">Account information (Id, name, gender, ...)</param>
    /// <param name="nullable_card">Account data card (if it's not null, this object will be used)</param>
    /// <param name="session_id">Session Identifier (0 if none)</param>
    /// <param name="is_auto_print_draw">Identifies the origin of this call (Cashier or Auto Print Draw)</param>
    /// <param name="draw_ticket_list">List of valid draw tickets. These tickets can be successfully printed.</param>
    /// <param name="operation_id">Operation identifier</param>
    /// <param name="sql_trx">SQL Transaction to use when inserting data in database</param>
    private static Boolean CommonGenerateTickets3_CreateData(DrawNumberList ticket_draw_numbers, DrawNumberList ticket_draw_numbers_pending,
                                                                       DrawNumberList ticket_draw_numbers_activation, GenerateTicketsAccountInfo short_account_info,
                                                                       CardData nullable_card, Int64 session_id, Boolean is_auto_print_draw, out List<DrawTicket> draw_ticket_list, out Int64 operation_id,
                                                                       SqlTransaction sql_trx)
    {
      // Writes the three lists. Direct groups become tickets, or pending rows while a separate
      // earning period runs. Activation groups become tickets and then delete the pending rows of
      // their schedule. Pending groups become DRAW_TICKETS_PENDING rows expiring at the end of
      // activation. Each ticket gets its own DRAWS_TICKET_NUMBERS operation, and operation_id
      // returns the last one. Any failure returns false and leaves the rollback to the caller.
      operation_id = 0;
      draw_ticket_list = new List<DrawTicket>();
      // Ticket cap for the run: the parameter value, never above
      // DEFAULT_MAX_TICKETS_PER_OPERATION.
      Int32 _max_tic_per_op = GeneralParam.GetInt32("Cashier.DrawTicket", "MaxTicketsPerOperation", DEFAULT_MAX_TICKETS_PER_OPERATION);
      _max_tic_per_op = Math.Min(_max_tic_per_op, DEFAULT_MAX_TICKETS_PER_OPERATION);

      // Create tickets
      CardData _card_data = null;
      // A card passed in is used as-is; otherwise it is loaded inside sql_trx, and a load failure
      // ends the method.
      if (nullable_card != null)
      {
        _card_data = nullable_card;
      }
      else
      {
        _card_data = new CardData();
        if (!CardData.DB_CardGetAllData(short_account_info.AccountId, _card_data, false, sql_trx))
        {
          Log.Error(String.Format("CommonGenerateTickets() ==> DB_CardGetAllData(). operation_id: {0}; AccountId: {1} ", operation_id, short_account_info.AccountId));
          return false;
        }
      }

      foreach (DrawNumbers _tn in ticket_draw_numbers)
      {
        // Draws with a period of study are checked against the schedule active now.
        if (_tn.Draw.HasPeriodOfStudy)
        {
          DrawScheduleList _dsl = new DrawScheduleList();
          
          _dsl.GetSchedule(_tn.Draw.DrawId, sql_trx);
          Int64 _id;
          Int64 _scheduleid_activation = _dsl.GetScheduleId(WGDB.Now, ENUM_PERIOD_OF_STUDY.Activation);
          Int64 _scheduleid_earning = _dsl.GetScheduleId(WGDB.Now, ENUM_PERIOD_OF_STUDY.Earning);


          // During an earning period that is not also the activation schedule, the group is
          // deferred as a pending row instead of printed.
          if (_dsl.IsSchedule(WGDB.Now, ENUM_PERIOD_OF_STUDY.Earning,out _id) && _scheduleid_activation != _scheduleid_earning)
          {

            // The pending row expires when the earning schedule's activation window finishes.
            DateTime _draw_expiry_date = GetExpirationDateFromActivation(_dsl.GetSchedule(_id));
                
            if (!CreatePendingTicket(_tn.Draw.DrawId, _id, (Int32)_tn.PendingNumbers, (Int32)_tn.Draw.MaxNumbersPerVoucher, _card_data.AccountId, short_account_info.PlaySessionId, (Int32)_tn.Draw.Origin, is_auto_print_draw,_draw_expiry_date, sql_trx))
            {
              Log.Error(String.Format("CommonGenerateTickets() ==> CreatePendingTicket(). operation_id: {0}; AccountId: {1} ", operation_id, short_account_info.AccountId));
              return false;
            }
            }
          else
          {
            // Each printed ticket gets a new operation row.
            Operations.DB_InsertOperation(OperationCode.DRAWS_TICKET_NUMBERS
                                            , short_account_info.AccountId
                                            , session_id
                                            , 0
                                            , 0
                                            , 0
                                            , 0
                                            , 0
                                            , 0
                                            , ""
                                            , out operation_id
                                            , sql_trx
                                            );
            if (!GenerateDrawTickets(_tn, _card_data, short_account_info, operation_id, is_auto_print_draw, sql_trx, ref draw_ticket_list)) 
            {
              return false;
            }            
          }
        }
        else
        {
          Operations.DB_InsertOperation(OperationCode.DRAWS_TICKET_NUMBERS
                                          , short_account_info.AccountId
                                          , session_id
                                          , 0
                                          , 0
                                          , 0
                                          , 0
                                          , 0
                                          , 0
                                            , ""
                                          , out operation_id
                                          , sql_trx
                                          );

          if (!GenerateDrawTickets(_tn, _card_data, short_account_info, operation_id, is_auto_print_draw, sql_trx, ref draw_ticket_list))
          {
            return false;
          }


        }

        // Only printed tickets count toward the cap, and reaching it ends only this first loop.
        // The activation and pending loops below still run.
        if (draw_ticket_list.Count >= _max_tic_per_op)
        {
          break;
        }
      } // foreach

      // Activation groups are printed only while activation is active.
      foreach (DrawNumbers _tn in ticket_draw_numbers_activation)
      {
        Int64 _id;
        DrawScheduleList _dsl = new DrawScheduleList();
        _dsl.GetSchedule(_tn.Draw.DrawId, sql_trx);
        // Activation groups are printed only while activation is active. The pending rows for that
        // schedule are then deleted inside sql_trx.
        if (_dsl.IsSchedule(WGDB.Now, ENUM_PERIOD_OF_STUDY.Activation, out _id))
        {
          Operations.DB_InsertOperation(OperationCode.DRAWS_TICKET_NUMBERS
                                          , short_account_info.AccountId
                                          , session_id
                                          , 0
                                          , 0
                                          , 0
                                          , 0
                                          , 0
                                          , 0
                                          , ""
                                          , out operation_id
                                          , sql_trx
                                          );
          if (!GenerateDrawTickets(_tn, _card_data, short_account_info, operation_id, is_auto_print_draw, sql_trx, ref draw_ticket_list))
          {
            return false;
      }
          // Delete draw pending 
          if (!Draws.DeleteActivatedPendingTickets(_tn.Draw.DrawId, _id, short_account_info.AccountId, sql_trx))
          {
            // The pending rows are deleted right after their activation ticket is created, in the
            // same transaction.
            return false;
          }
      
      
          // The cap counts tickets from both printing loops together.
          if (draw_ticket_list.Count >= _max_tic_per_op)
          {
            break;
          }
        }
      } // foreach
      // Generate pending
      foreach (DrawNumbers _tn in ticket_draw_numbers_pending)
      {

        // Pending groups are written only while an earning period is active; otherwise they are
        // skipped.
        Int64 _scheduleid_earning;
        DrawScheduleList _dsl = new DrawScheduleList();
        _dsl.GetSchedule(_tn.Draw.DrawId, sql_trx);
        if (_dsl.IsSchedule(WGDB.Now, ENUM_PERIOD_OF_STUDY.Earning, out _scheduleid_earning))
        {
          // The expiry again comes from the earning schedule's activation finish.
          DateTime _draw_expiry_date = GetExpirationDateFromActivation(_dsl.GetSchedule(_scheduleid_earning));
          if (!CreatePendingTicket(_tn.Draw.DrawId, _scheduleid_earning, (Int32)_tn.PendingNumbers, (Int32)_tn.Draw.MaxNumbersPerVoucher, _card_data.AccountId, short_account_info.PlaySessionId, (Int32)_tn.Draw.Origin, is_auto_print_draw,_draw_expiry_date, sql_trx))
          {
            Log.Error(String.Format("CommonGenerateTickets() ==> CreatePendingTicket(). operation_id: {0}; AccountId: {1} ", operation_id, short_account_info.AccountId));
            return false;
          }
        }
      } // foreach

      return true;
    }

    /// <summary>
    /// Computes one draw's numbers per gaming day from spending or cash-ins, subtracts what the
    /// account already earned, applies the daily limit and capacity, and updates the shared awarded
    /// list. Direct ticket groups are appended to _ticket_draw_numbers. Draws without a period of
    /// study split immediately; PosDraw draws with one may swap in their pending entries first.
    /// _num_tickets is set to the last voucher count computed.
    /// </summary>
    private static void CommonGenerateTickets3_CalculateNumbersToAssign(GenerateTicketsAccountInfo ShortAccountInfo, 
                                                                         DrawTicket _draw_ticket, 
                                                                         ref DrawNumberList _awarded_numbers_per_draw_and_day, 
                                                                         DataTable _spent_by_provider_hour,
                                                                         DataTable _cash_in, 
                                                                         ref Int64 _num_tickets,
                                                                         ref DrawNumberList _ticket_draw_numbers)
    {
      // Same per-day accumulation as ValidateFilters: CashIn uses unweighted spending plus
      // per-cash-in offers, CashInPosteriori builds its own dictionary, and the rest use
      // factor-weighted spending.
      Dictionary<DateTime, NumbersPerDay> _dic_numbers_per_day = new Dictionary<DateTime, NumbersPerDay>();

      if (_draw_ticket.DrawType == DrawType.CashIn)
      {
        GetDrawParametersByCashIn(ShortAccountInfo.HolderGender,
                                  ShortAccountInfo.CardLevel,
                                  _draw_ticket.TerminalList,
                                  _draw_ticket.DrawOfferList,
                                  _spent_by_provider_hour,
                                  _cash_in,
                                  _draw_ticket,
                                  out _dic_numbers_per_day);

      } else if (_draw_ticket.DrawType != DrawType.CashInPosteriori)
      {
        GetDrawParameters(ShortAccountInfo.HolderGender,
                              ShortAccountInfo.CardLevel,
                              _draw_ticket.TerminalList,
                              _draw_ticket.DrawOfferList,
                              _spent_by_provider_hour,
                              _draw_ticket,
                              out _dic_numbers_per_day);
      }


      Currency _spent_ant;
      switch (_draw_ticket.DrawType)
      {
        case DrawType.CashIn:
          _spent_ant = 0;

          foreach (DataRow _row in _cash_in.Rows)
          {
            // A fresh object is created and then replaced by the existing one when the day is
            // already present.
            NumbersPerDay _numbers_per_day = new NumbersPerDay();

            _spent_ant = (Currency)((Decimal)_row["AMOUNT"]);
            Decimal _offer = (Decimal)_row["OFFER"];
            DateTime _dt_day = WELVOLIA.CommonA.Misc.Opening((DateTime)_row["DATETIME"]);

            if (_dic_numbers_per_day.ContainsKey(_dt_day))
            {
              _numbers_per_day = _dic_numbers_per_day[_dt_day];
            }
            else
            {
              _numbers_per_day = new NumbersPerDay();
            }

            // Cash-ins below MinCashIn are ignored, but the day still gets an entry written back.
            if ((Decimal)_spent_ant >= _draw_ticket.MinCashIn)
            {
              Boolean _enough_bets = false;
              Boolean _update_used_cash_in = false;

              if (_draw_ticket.MinPlayedPct == 0 && _draw_ticket.MinSpentPct == 0)
              {
                _enough_bets = true;
              }
              else
              {
                // The first qualifying cash-in of a constrained draw only sets UsedCashIn and
                // earns nothing.
                if (_draw_ticket.FirstCashInConstrained && _numbers_per_day.UsedCashIn == 0)
                {
                  _update_used_cash_in = true;
                }
                else
                {
                  if (_draw_ticket.MinPlayedPct > 0)
                  {

                    // The played test and the spent test are alternatives. With MinSpentPct 20 and
                    // UsedCashIn 500, RedeemableSpent must reach 100.
                    if (_numbers_per_day.RedeemablePlayed >= ((Currency)_draw_ticket.MinPlayedPct * _numbers_per_day.UsedCashIn) / 100)
                    {
                      _enough_bets = true;
                    }
                  }

                  if (_draw_ticket.MinSpentPct > 0)
                  {
                    if (_numbers_per_day.RedeemableSpent >= ((Currency)_draw_ticket.MinSpentPct * _numbers_per_day.UsedCashIn) / 100)
                    {
                      _enough_bets = true;
                    }
                  }
                }

              }

              if (_enough_bets)
              {
                Int64 _number_tickets;
                // Whole numbers the cash-in buys at NumberPrice.
                _number_tickets = (Int64)(_spent_ant / _draw_ticket.NumberPrice);

                if (_number_tickets > 0)
                {
                  if (_draw_ticket.LimitPerOperation > 0)
                  {
                    // OFFER, written into the row by GetDrawParametersByCashIn, multiplies the
                    // count before LimitPerOperation caps it.
                    _numbers_per_day.NumNumbers += Math.Min((Int64)(_number_tickets * _offer), _draw_ticket.LimitPerOperation);
                  }
                  else
                  {
                    _numbers_per_day.NumNumbers += (Int64)(_number_tickets * _offer);
                  }

                  _numbers_per_day.UsedCashIn += _number_tickets * _draw_ticket.NumberPrice;
                }
              }
              else if (_update_used_cash_in)
              {
                _numbers_per_day.UsedCashIn += _spent_ant;
              }
            }

            _dic_numbers_per_day[_dt_day] = _numbers_per_day;
          }
          break;

        // Cash-in-then-play grouping, as in ValidateFilters.
        case DrawType.CashInPosteriori:
          DataTable _dt_tracking;
          _dt_tracking = GetGroupByOperations(ShortAccountInfo.AccountId, _draw_ticket);

          _dic_numbers_per_day = GetNumbersCashInPosteriori(_draw_ticket, ShortAccountInfo, _dt_tracking);
          break;

        case DrawType.PlayPosterioriChips:
          foreach (KeyValuePair<DateTime, NumbersPerDay> _numbers_pd_day in _dic_numbers_per_day)
          {
            _numbers_pd_day.Value.NumNumbers = (Int64)(_numbers_pd_day.Value.TotalPlayed / _draw_ticket.NumberPrice);
          }
          break;

        case DrawType.SpentPosterioriChips:

          foreach (KeyValuePair<DateTime, NumbersPerDay> _numbers_pd_day in _dic_numbers_per_day)
          {
            _numbers_pd_day.Value.NumNumbers = (Int64)(_numbers_pd_day.Value.RedeemableSpent / _draw_ticket.NumberPrice);

          }
          break;

        case DrawType.RedeemableSpentPosterioriChips:

          foreach (KeyValuePair<DateTime, NumbersPerDay> _numbers_pd_day in _dic_numbers_per_day)
          {

            Currency _redeemable_spent = _numbers_pd_day.Value.RedeemableSpent;
            // First-number pricing, as in ValidateFilters: one discounted number for an account
            // with no earlier ticket, after which the flag is cleared on the draw.
            if (_draw_ticket.UseFirstNumberPrice && IsFirstTicket(_draw_ticket.DrawId, ShortAccountInfo.AccountId, _numbers_pd_day.Key))
            {
              if (_redeemable_spent >= _draw_ticket.FirstNumberPrice)
              {
                _numbers_pd_day.Value.NumNumbers = 1;
                _redeemable_spent -= _draw_ticket.FirstNumberPrice;
                _draw_ticket.UseFirstNumberPrice = false;
              }
            }

            _numbers_pd_day.Value.NumNumbers += (Int64)(_redeemable_spent / _draw_ticket.NumberPrice);

          }
          break;

        case DrawType.NonRedeemableSpentPosterioriChips:
          foreach (KeyValuePair<DateTime, NumbersPerDay> _numbers_pd_day in _dic_numbers_per_day)
          {

            Currency _nonredeemable_spent = _numbers_pd_day.Value.NonRedeemableSpent;

            if (_draw_ticket.UseFirstNumberPrice && IsFirstTicket(_draw_ticket.DrawId, ShortAccountInfo.AccountId, _numbers_pd_day.Key))
            {
              if (_nonredeemable_spent >= _draw_ticket.FirstNumberPrice)
              {
                _numbers_pd_day.Value.NumNumbers = 1;
                _nonredeemable_spent -= _draw_ticket.FirstNumberPrice;
                _draw_ticket.UseFirstNumberPrice = false;
              }
            }
            _numbers_pd_day.Value.NumNumbers += (Int64)(_nonredeemable_spent / _draw_ticket.NumberPrice);
          }
          break;

        case DrawType.SpentPosteriori:
          foreach (KeyValuePair<DateTime, NumbersPerDay> _numbers_pd_day in _dic_numbers_per_day)
          {
            _numbers_pd_day.Value.NumNumbers = (Int64)(_numbers_pd_day.Value.TotalSpent / _draw_ticket.NumberPrice);
          }

          break;
        case DrawType.TotalSpentPosterioriChips:
          foreach (KeyValuePair<DateTime, NumbersPerDay> _numbers_pd_day in _dic_numbers_per_day)
          {
            Currency _total_spent = _numbers_pd_day.Value.TotalSpent;

            if (_draw_ticket.UseFirstNumberPrice && IsFirstTicket(_draw_ticket.DrawId, ShortAccountInfo.AccountId, _numbers_pd_day.Key))
            {
              if (_total_spent >= _draw_ticket.FirstNumberPrice)
              {
                _numbers_pd_day.Value.NumNumbers = 1;
                _total_spent -= _draw_ticket.FirstNumberPrice;
                _draw_ticket.UseFirstNumberPrice = false;
              }
            }
            _numbers_pd_day.Value.NumNumbers += (Int64)(_total_spent / _draw_ticket.NumberPrice);
          }
          break;

        case DrawType.PointsWonPosteriori:
          foreach (KeyValuePair<DateTime, NumbersPerDay> _numbers_pd_day in _dic_numbers_per_day)
          {
            Currency _points = _numbers_pd_day.Value.AwardedPoints;

            if (_draw_ticket.UseFirstNumberPrice && IsFirstTicket(_draw_ticket.DrawId, ShortAccountInfo.AccountId, _numbers_pd_day.Key))
            {
              if (_points >= _draw_ticket.FirstNumberPrice)
              {
                _numbers_pd_day.Value.NumNumbers = 1;
                _points -= _draw_ticket.FirstNumberPrice;
                _draw_ticket.UseFirstNumberPrice = false;
              }
            }

            _numbers_pd_day.Value.NumNumbers += (Int64)(_points / _draw_ticket.NumberPrice);
          }

          break;
      }


      Int64 _awarded_today;
      foreach (KeyValuePair<DateTime, NumbersPerDay> _numbers_pd_day in _dic_numbers_per_day)
      {
        DateTime _dt_day;
        _dt_day = _numbers_pd_day.Key;

        _draw_ticket.Origin = _numbers_pd_day.Value.Origin;

        // Numbers already held that day, not counting pending ones, minus those bought with
        // points, gives what spending has already earned.
        _awarded_today = _awarded_numbers_per_draw_and_day.TotalNumbersWithoutPending(_draw_ticket.DrawId, _dt_day);
        Int64 _numbers_by_points = _awarded_numbers_per_draw_and_day.TotalNumbersPerPoints(_draw_ticket.DrawId, _dt_day);

        // Pending ticket until today - exclude converted numbers per points
        _awarded_today -= _numbers_by_points;

        Int64 _assigned_till_today;

        // If already earned exceeds today's computation, nothing is new. Computed 3 against 5
        // already earned gives 0 new and an assigned count of 3; computed 8 against 5 gives 3 new
        // and an assigned count of 5.
        if (_numbers_pd_day.Value.NumNumbers < _awarded_today)
        {
          _awarded_today -= _numbers_pd_day.Value.NumNumbers;
          _assigned_till_today = _numbers_pd_day.Value.NumNumbers;
          _numbers_pd_day.Value.NumNumbers = 0;

        }
        else
        {
          _assigned_till_today = _awarded_today;
          _numbers_pd_day.Value.NumNumbers = Math.Max(0, _numbers_pd_day.Value.NumNumbers - _awarded_today);
          _awarded_today = 0;
        }

        // Check number of numbers per day         
        if (_draw_ticket.LimitPerDayAndPlayer < Int32.MaxValue)
        {
          // The daily limit applies to the assigned count. With a limit of 6 and 5 assigned, at
          // most 1 is added.
          if (_assigned_till_today >= _draw_ticket.LimitPerDayAndPlayer)
          {
            _numbers_pd_day.Value.NumNumbers = 0;
          }
          else
          {
            _numbers_pd_day.Value.NumNumbers = Math.Min(_numbers_pd_day.Value.NumNumbers, (_draw_ticket.LimitPerDayAndPlayer - _assigned_till_today));
          }
        }

        // Day total after the grant, stored with the entry and the groups.
        Int64 _num_awarded = (_assigned_till_today + _numbers_pd_day.Value.NumNumbers);
        _numbers_pd_day.Value.RealNumbers = _numbers_pd_day.Value.NumNumbers;
        // RealNumbers keeps the uncapped count. The granted count is capped at capacity, and a
        // negative capacity counts as 0.
        _numbers_pd_day.Value.NumNumbers = Math.Min(_numbers_pd_day.Value.NumNumbers, Math.Max(0, _draw_ticket.MaxNumbersAvailable));

        Int64 _awarded_by_points = _awarded_numbers_per_draw_and_day.TotalNumbersPerPoints(_draw_ticket.DrawId, _dt_day);
        // Updates this draw and day if already listed; otherwise adds it with the points-bought
        // count.
        if (_awarded_numbers_per_draw_and_day.Contains(_draw_ticket, _dt_day))
        {
            _awarded_numbers_per_draw_and_day.Update(_draw_ticket, _dt_day, _numbers_pd_day.Value.NumNumbers, _numbers_pd_day.Value.RealNumbers, _num_awarded, _awarded_by_points);
        }
        else
        {
            _awarded_numbers_per_draw_and_day.Add(new DrawNumbers(_draw_ticket, _dt_day, _numbers_pd_day.Value.NumNumbers, _numbers_pd_day.Value.RealNumbers, _num_awarded, _awarded_by_points));
        }

        if (_numbers_pd_day.Value.NumNumbers != 0)
        {
          // Without a period of study, the grant becomes direct groups at once.
          if (!_draw_ticket.HasPeriodOfStudy)
          {
            while (_numbers_pd_day.Value.NumNumbers > 0)
            {
              _num_tickets = (_numbers_pd_day.Value.NumNumbers + _draw_ticket.MaxNumbersPerVoucher - 1) / _draw_ticket.MaxNumbersPerVoucher;
              Int64 _draw_num = _numbers_pd_day.Value.NumNumbers / _num_tickets;

              _ticket_draw_numbers.Add(new DrawNumbers(_draw_ticket, _dt_day, _draw_num, _draw_num, _num_awarded, 0));
              _numbers_pd_day.Value.NumNumbers -= _draw_num;
            }
          }
          // PosDraw with a period of study: while activation runs on a schedule separate from
          // earning, the count is replaced by that schedule's earlier-day plus today pending
          // entries. Otherwise the capped count stands, and either way it is split into direct
          // groups.
          if (_draw_ticket.HasPeriodOfStudy && _draw_ticket.DrawEntryType == DrawEntryType.PosDraw)
          {
            Int64 _activation_num_entries;
            Int64 _earning_num_entries;
            DrawScheduleList _dsl;
            Int64 _scheduleid_activation = -1;
            Int64 _scheduleid_earning = -1;
            Int64 _id;
            _dsl = new DrawScheduleList();
            // The schedule is read in its own short transaction.
            using (DB_TRX _db_trx_task = new DB_TRX())
            {
              _dsl.GetSchedule(_draw_ticket.DrawId, _db_trx_task.SqlTransaction);
            }
            _scheduleid_activation = _dsl.GetScheduleId(WGDB.Now, ENUM_PERIOD_OF_STUDY.Activation);
            _scheduleid_earning = _dsl.GetScheduleId(WGDB.Now, ENUM_PERIOD_OF_STUDY.Earning);


            if (_dsl.IsSchedule(WGDB.Now, ENUM_PERIOD_OF_STUDY.Activation, out _id) && _scheduleid_activation != _scheduleid_earning)
            {
              _activation_num_entries = GetPendingEntries(_draw_ticket.DrawId, _id, true, ref ShortAccountInfo.AccountId, WGDB.Now);
              _earning_num_entries = GetPendingEntries(_draw_ticket.DrawId, _id, false, ref ShortAccountInfo.AccountId, WGDB.Now);
              _numbers_pd_day.Value.NumNumbers = _activation_num_entries + _earning_num_entries;
            }

            while (_numbers_pd_day.Value.NumNumbers > 0)
            {
              _num_tickets = (_numbers_pd_day.Value.NumNumbers + _draw_ticket.MaxNumbersPerVoucher - 1) / _draw_ticket.MaxNumbersPerVoucher;
              Int64 _draw_num = _numbers_pd_day.Value.NumNumbers / _num_tickets;

              _ticket_draw_numbers.Add(new DrawNumbers(_draw_ticket, _dt_day, _draw_num, _draw_num, _num_awarded, 0));
              _numbers_pd_day.Value.NumNumbers -= _draw_num;
            }
          }
        }
      }

      // Pushes the draw's current state (price, origin, first-number flag) into every awarded
      // entry for this draw.
      foreach (DrawNumbers _drn in _awarded_numbers_per_draw_and_day)
      {
        if (_drn.Draw.DrawId == _draw_ticket.DrawId)
        {
          _drn.UpdateDraw(_draw_ticket);
        }
      }

    }

    /// <summary>
    /// Fills the cashier display fields of every awarded entry; CashierTotal = pending + POS
    /// pending + printed. Period-of-study draws take GetCashierTotals figures, capped by capacity
    /// minus LastDrawNum. Auto-print draws use the auto-print pending count. Other draws use their
    /// pending and real pending counts.
    /// </summary>
    private static void CommonGenerateTickets3_GenerateCashierNumbers(ref DrawNumberList awardedNumbersPerDraw, Int64 AccountId)
    {
      foreach (DrawNumbers _drawn_numbers in awardedNumbersPerDraw)
      {
        if (_drawn_numbers.Draw.HasPeriodOfStudy)
        {
          Int64 _activation;
          Int64 _earning;
          // GetCashierTotals returns (Activation, Print) into (_activation, _earning) here.
          GetCashierTotals(_drawn_numbers.Draw.DrawId, AccountId, out _activation, out _earning);
          // Capacity cap: with 1000 available, LastDrawNum 995 and Print 8, CashierPending is 5.
          _drawn_numbers.CashierPending = Math.Min(_earning, _drawn_numbers.Draw.MaxNumbersAvailable - Math.Max(0, _drawn_numbers.Draw.LastDrawNum));
          _drawn_numbers.CashierRealPending = _drawn_numbers.PosPendingNumbers;
          _drawn_numbers.CashierPosPending = Math.Min(_activation, _drawn_numbers.Draw.MaxNumbersAvailable - Math.Max(0, _drawn_numbers.Draw.LastDrawNum));
          _drawn_numbers.CashierPrinted = _drawn_numbers.TotalPrintedNumbers;
          // The print flag is raised only when GetCashierTotals reported numbers for Print.
          _drawn_numbers.CashierPrintFlag = _earning > 0;
        }
        else
        {
          if (_drawn_numbers.Draw.DrawIsAutoPrint)
          {
            _drawn_numbers.CashierPending = _drawn_numbers.AutoPrintPendingNumbers;
            // Real pending adds the POS-pending reservations to the auto-print ones.
            _drawn_numbers.CashierRealPending = _drawn_numbers.AutoPrintPendingNumbers + _drawn_numbers.PosPendingNumbers;
            _drawn_numbers.CashierPosPending = _drawn_numbers.PosPendingNumbers;
          }
          else
          {
        _drawn_numbers.CashierPending = _drawn_numbers.PendingNumbers;
            _drawn_numbers.CashierRealPending = _drawn_numbers.RealPendingNumbers + _drawn_numbers.PosPendingNumbers;
            _drawn_numbers.CashierPosPending = _drawn_numbers.PosPendingNumbers;            
          }
        _drawn_numbers.CashierPrinted = _drawn_numbers.TotalPrintedNumbers;
        // Any pending or POS-pending number allows printing.
        _drawn_numbers.CashierPrintFlag = _drawn_numbers.PendingNumbers > 0 || _drawn_numbers.PosPendingNumbers > 0;
        }
        // Update cashier total
        _drawn_numbers.CashierTotal = _drawn_numbers.CashierPending + _drawn_numbers.CashierPosPending + _drawn_numbers.CashierPrinted;
      }
    }
    /// <summary>
    /// Resolves the session id for a ticket from the draw origin. SLOT uses the current or last
    /// play session, and TABLE uses the current or last gaming session. Any other origin lets the
    /// card choose the session and possibly a new origin, which is returned.
    /// </summary>
    private static DRAW_OFFER_SOURCE CalculateSesssionId(CardData cardData, DRAW_OFFER_SOURCE drawOfferOrigin, ref Int64 PlaySessionId)
    {
      DRAW_OFFER_SOURCE _draw_offer_origin = drawOfferOrigin;

      if (drawOfferOrigin == DRAW_OFFER_SOURCE.SLOT)
      {
        PlaySessionId = cardData.GetCurrentOrLastPlaySessionId();
      }
      else if (drawOfferOrigin == DRAW_OFFER_SOURCE.TABLE)
      {
        PlaySessionId = cardData.GetCurrentOrLastGamingSessionId();
      }
      else
      {
        cardData.GetCurrentOrLastGameSessionId(ref PlaySessionId, ref _draw_offer_origin);
      }

      return _draw_offer_origin;
    }

    /// <summary>
    /// Set number price when TITO offers are enabled
    /// </summary>
    /// <param name="draws"></param>
    /// <param name="cardData"></param> 
    private static void SetNumberPrice(List<DrawTicket> draws, GenerateTicketsAccountInfo cardData)
    {
      // Applies the level price to each draw in place.
      foreach (DrawTicket _ticket in draws)
      {
        SetIndividualNumberPrice(_ticket, cardData);
      }
    }
    
    /// <summary>
    /// The first row whose column 0 equals the card level and whose column 1 price is positive sets
    /// NumberPrice, and the loop returns. Without an enabled requirement, or without such a row,
    /// the price stays unchanged.
    /// </summary>
    private static void SetIndividualNumberPrice(DrawTicket draw, GenerateTicketsAccountInfo cardData)
    {
      if (draw.LevelsRequeriment != null && draw.LevelsRequeriment.Enabled)
      {
        foreach (DataRow _row in draw.LevelsRequeriment.Values.Rows)
      {
          if (cardData.CardLevel == (Int32)_row[0] && Convert.ToDecimal(_row[1]) > 0)
        {
            draw.NumberPrice = Convert.ToDecimal(_row[1]);

          return;
        }
      }
    }
    }

    /// <summary>
    /// Return a list with only the draws that has equal to the account card level
    /// </summary>
    /// <param name="draws"></param>
    /// <param name="cardLevel"></param>
    /// <returns></returns>
    private static List<DrawTicket> OnlyDrawsWithLevelEqualToCardLevel(List<DrawTicket> draws, Int32 cardLevel)
    {
      // Level 0 keeps every draw.
      if (cardLevel == 0)
      {
        return draws;
      }

      List<DrawTicket> _drawsWithCardLevel = new List<DrawTicket>();

      foreach (DrawTicket draw in draws)
    {
        if (EvaluateDrawLevelEqualToCardLevel(draw, cardLevel) != null)
      {
          _drawsWithCardLevel.Add(draw);
      }
    }

      return _drawsWithCardLevel;
    }

    /// <summary>
    /// Evaluate if draw pass price and card level configuration
    /// </summary>
    /// <param name="draw"></param>
    /// <param name="cardLevel"></param>
    /// <returns></returns>
    private static DrawTicket EvaluateDrawLevelEqualToCardLevel(DrawTicket draw, Int32 cardLevel)
    {
      // Returns the draw when it is accepted and null when it is rejected. Level 0, or a draw
      // without an enabled level requirement, is always accepted; otherwise a positive price for
      // the level is required.
      if (cardLevel == 0)
      {
        return draw;
      }

      if (draw.LevelsRequeriment != null && draw.LevelsRequeriment.Enabled)
      {
        foreach (DataRow _row in draw.LevelsRequeriment.Values.Rows)
      {
          if (cardLevel == (Int32)_row[0] && Convert.ToDecimal(_row[1]) > 0)
        {
            return draw;
        }
      }
      }
      else
      {
        return draw;
      }

      return null;
    }

    /// <summary>
    /// true is the first draw ticket of the client at the specified date.
    /// </summary>
    /// <param name="DrawId">Draw Identifier</param>
    /// <param name="AccountId">Account Identifier</param>
    /// <param name="Date">Operation Date</param>
    /// <returns></returns>
    private static Boolean IsFirstTicket(Int64 DrawId, Int64 AccountId, DateTime Date)
    {
      // True when the account has no ticket in the draw created at or before Date. Callers pass
      // the gaming-day opening, so only tickets created up to that day's opening count. An
      // exception is logged and leaves the count at 0, so the method returns true.
      StringBuilder _sb;
      Int32 _num_items = 0;

      _sb = new StringBuilder();
      _sb.AppendLine("SELECT COUNT(*)                                   ");
      _sb.AppendLine("FROM DRAW_TICKETS WITH (INDEX (IX_draw_id) )      ");
      _sb.AppendLine("WHERE DT_DRAW_ID = @pDrawID                       ");
      _sb.AppendLine("  AND DT_ACCOUNT_ID = @pAccountID                 ");
      _sb.AppendLine("  AND DT_CREATED <= @pDate                        ");

      try
      {
        using (DB_TRX _db_trx = new DB_TRX())
        {
          using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), _db_trx.SqlConnection, _db_trx.SqlTransaction))
          {
            _sql_cmd.Parameters.Add("@pDrawID", SqlDbType.BigInt).Value = DrawId;
            _sql_cmd.Parameters.Add("@pAccountID", SqlDbType.BigInt).Value = AccountId;
            _sql_cmd.Parameters.Add("@pDate", SqlDbType.DateTime).Value = Date;

            _num_items = (Int32)_sql_cmd.ExecuteScalar();
          }
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return (_num_items == 0);
    }

    /// <summary>
    /// Gets the number of Draws per day
    /// </summary>
    /// <param name="AccountGender">Gender Id</param>
    /// <param name="AccountLevelTier"></param>
    /// <param name="TerminalsList">List of terminals</param>
    /// <param name="DrawOfferList">List of offers</param>
    /// <param name="ParamsByProvider">Spent per provider/hour</param>
    /// <param name="Draw">Draw</param>
    /// <param name="DicNumbersPerDay">Dictionnary of numbers per day</param>
    /// <returns></returns>
    private static void GetDrawParameters(Int32 AccountGender
      , Int32 AccountLevelTier
      , TerminalList TerminalsList
      , DrawOfferList DrawOfferList
      , DataTable ParamsByProvider
      , DrawTicket Draw
      , out Dictionary<DateTime, NumbersPerDay> DicNumbersPerDay)
    {
      // Sums factor-weighted play figures per gaming day for rows whose terminal or game type is
      // included in the draw's terminal list and whose finish time falls within the draw range.
      // Slot rows are keyed by terminal id and table rows by game type id. The origin of each day
      // depends on which sources have been seen so far.
      Decimal _factor;
      DateTime _dt_day;
      DateTime _finished;
      NumbersPerDay _numbers_per_day;

      DRAW_OFFER_SOURCE? _prev_source;
      DRAW_OFFER_SOURCE? _curr_source;
      DRAW_OFFER_SOURCE _ord_source;
      String _col;

      _prev_source = null;
      _curr_source = null;
      _ord_source = DRAW_OFFER_SOURCE.SLOT;
      _col = string.Empty;

      DicNumbersPerDay = new Dictionary<DateTime, NumbersPerDay>();
      // RefreshTerminals is true until the first row whose terminal is included, false for the
      // rest of the loop, and set true again when the method ends.
      GroupsService.RefreshTerminals = true;
      foreach (DataRow _draw_row in ParamsByProvider.Rows)
      {
        Int32 _elem_id;

        // A non-null provider id marks a slot row, matched on the terminal id column; otherwise
        // the row is a gaming-table row matched on its game type.
        if (!_draw_row.IsNull("TE_PROVIDER_ID"))
        {
          _prev_source = DRAW_OFFER_SOURCE.SLOT;
          _elem_id = (Int32)_draw_row["TE_TERMINAL_ID"];
          _col = "ID";

          _ord_source = DRAW_OFFER_SOURCE.SLOT;
        }
        else
        {
          _col = "GT_TYPE_ID";
          _elem_id = (Int32)_draw_row["GT_TYPE_ID"];
          _curr_source = DRAW_OFFER_SOURCE.TABLE;

          _ord_source = DRAW_OFFER_SOURCE.TABLE;
        }

        if (GroupsService.IsTerminalIncluded(TerminalsList, EXPLOIT_ELEMENT_TYPE.DRAWS, _col, _elem_id.ToString()))
      {
          GroupsService.RefreshTerminals = false;
          _finished = (DateTime)_draw_row["FINISHED"];

          // Rows finishing outside the draw's range are ignored.
          if (Draw.EventInDrawRange(_finished))
          {
            _dt_day = WELVOLIA.CommonA.Misc.Opening((DateTime)_draw_row["FINISHED"]);

            if (DicNumbersPerDay.ContainsKey(_dt_day))
            {
              _numbers_per_day = DicNumbersPerDay[_dt_day];
            }
            else
            {
              _numbers_per_day = new NumbersPerDay();
            }

            // Origin is set from the sources seen up to this row: no slot row yet gives TABLE,
            // slot rows only give SLOT, both give BUTH. A slot row followed by a table row on the
            // same day leaves that day with BUTH.
            if (!_prev_source.HasValue)
            {
              _numbers_per_day.Origin = DRAW_OFFER_SOURCE.TABLE;
            }
            else if (!_curr_source.HasValue)
            {
              _numbers_per_day.Origin = DRAW_OFFER_SOURCE.SLOT;

            }
            else
            {
              _numbers_per_day.Origin = DRAW_OFFER_SOURCE.BUTH;
            }
            // The offer factor depends on gender, session start and finish, source and level. A
            // factor of 2 on 100 played adds 200.
            _factor = DrawOfferList.GetFactor(AccountGender, (DateTime)_draw_row["STARTED"], (DateTime)_draw_row["FINISHED"], _ord_source, AccountLevelTier);


            _numbers_per_day.TotalPlayed += _factor * (Decimal)_draw_row["TOTAL_PLAYED"];
            _numbers_per_day.RedeemablePlayed += _factor * (Decimal)_draw_row["REDEEMABLE_PLAYED"];
            _numbers_per_day.TotalSpent += _factor * (Decimal)_draw_row["TOTAL_SPENT"];
            _numbers_per_day.RedeemableSpent += _factor * (Decimal)_draw_row["REDEEMABLE_SPENT"];
            _numbers_per_day.NonRedeemableSpent += _factor * (Decimal)_draw_row["NON_REDEEMABLE_SPENT"];
            _numbers_per_day.AwardedPoints += _factor * (Decimal)_draw_row["AWARDED_POINTS"];

            DicNumbersPerDay[_dt_day] = _numbers_per_day;
          }
        }
      }
      GroupsService.RefreshTerminals = true;
    }

    /// <summary>
    /// Gets the number of Draws per day group by CashIn
    /// </summary>
    /// <param name="AccountGender"></param>
    /// <param name="AccountLevelTier"></param>
    /// <param name="TerminalsList"></param>
    /// <param name="DrawOfferList"></param>
    /// <param name="ParamsByProvider"></param>
    /// <param name="AllCashIn"></param>
    /// <param name="Draw"></param>
    /// <param name="DicNumbersPerDay"></param>
    /// <returns></returns>
    private static void GetDrawParametersByCashIn(Int32 AccountGender
      , Int32 AccountLevelTier
      , TerminalList TerminalsList, DrawOfferList DrawOfferList
      , DataTable ParamsByProvider, DataTable AllCashIn
      , DrawTicket Draw
      , out Dictionary<DateTime, NumbersPerDay> DicNumbersPerDay)
    {
      // For CashIn draws, sums unweighted play per gaming day for included terminals within the
      // draw range. It also writes each cash-in's offer factor into the OFFER column of AllCashIn,
      // so the caller's table changes.
      DateTime _dt_day;
      DateTime _finished;
      Int32 _terminalid;

      NumbersPerDay _numbers_per_day;

      DicNumbersPerDay = new Dictionary<DateTime, NumbersPerDay>();
      foreach (DataRow _draw_row in ParamsByProvider.Rows)
      {
        // Rows without a terminal id, such as gaming-table rows, are skipped.
        if (!_draw_row.IsNull("TE_TERMINAL_ID"))
        {
          _terminalid = (Int32)_draw_row["TE_TERMINAL_ID"];

          if (GroupsService.IsTerminalIncluded(TerminalsList, EXPLOIT_ELEMENT_TYPE.DRAWS, "TE_TERMINAL_ID", _terminalid.ToString()))
          {
            _finished = (DateTime)_draw_row["FINISHED"];

            if (Draw.EventInDrawRange(_finished))
            {
              _dt_day = WELVOLIA.CommonA.Misc.Opening(_finished);

              if (DicNumbersPerDay.ContainsKey(_dt_day))
              {
                _numbers_per_day = DicNumbersPerDay[_dt_day];
              }
              else
              {
                _numbers_per_day = new NumbersPerDay();
              }

              _numbers_per_day.TotalPlayed += (Decimal)_draw_row["TOTAL_PLAYED"];
              _numbers_per_day.RedeemablePlayed += (Decimal)_draw_row["REDEEMABLE_PLAYED"];
              _numbers_per_day.TotalSpent += (Decimal)_draw_row["TOTAL_SPENT"];
              _numbers_per_day.RedeemableSpent += (Decimal)_draw_row["REDEEMABLE_SPENT"];
              _numbers_per_day.NonRedeemableSpent += (Decimal)_draw_row["NON_REDEEMABLE_SPENT"];
              _numbers_per_day.AwardedPoints += (Decimal)_draw_row["AWARDED_POINTS"];

              DicNumbersPerDay[_dt_day] = _numbers_per_day;
            }
          }
        }
      }

      // Offer by entrance
      foreach (DataRow _cashin_row in AllCashIn.Rows)
      {
        // The factor is evaluated at the moment of the cash-in, treated as a slot source.
        Decimal _factor = DrawOfferList.GetFactor(AccountGender, (DateTime)_cashin_row["DATETIME"], (DateTime)_cashin_row["DATETIME"], DRAW_OFFER_SOURCE.SLOT, AccountLevelTier);
        _cashin_row["OFFER"] = _factor;
      }
    }


    /// <summary>
    /// Gets the spent amount by provider and hour from PLAY_SESSIONS and TERMINALS
    /// </summary>
    /// <param name="AccountId">Account</param>
    /// <returns></returns>
    public static Boolean GetSpentGroupByProviderHour(Int64 AccountId
                                                , Boolean OnlyCheck 
                                                , out DataTable ParamsByProvider
                                                , out DataTable AllCashIn
                                                , SqlTransaction SqlTrx)
    {
      // Reads play grouped by terminal since a lower limit and the cash-ins since the same moment.
      // The stored procedure returns two result sets: usable play rows and discarded sessions.
      // Outside check mode, each discarded session is logged and raised as a bad-bet alarm in
      // SqlTrx, and a failed alarm returns false.
      ParamsByProvider = new DataTable("PARAMS_BY_PROVIDER");
      AllCashIn = new DataTable("CASH_IN");

      Int32 _days_before;
      DateTime _draw_start;
      DataSet _table_params;

      // USE BY AUDIT THE BADBET
      DataTable _dt_foul_play_table = new DataTable("WRONG_PLAY_SESIONS");

      _table_params = new DataSet();

      try
      {
        // The general parameter is in hours. With today's opening at 08:00 and a value of 24, the
        // limit is the opening of the previous day.
        _days_before = GeneralParam.GetInt32("Cashier", "Draws.HoursBeforeTodayOpening");
        _draw_start = WELVOLIA.CommonA.Misc.Opening(WELVOLIA.CommonA.Misc.TodayOpening().AddHours(-_days_before));

        StringBuilder _sb = new StringBuilder();
        _sb.AppendLine("EXECUTE GetSpentGroupByTerminal");
        _sb.AppendLine("        @pAccountId");
        _sb.AppendLine("       ,@pLowerLimitDatetime");
        _sb.AppendLine("       ,@pPlaySessionOpened");


        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _sql_cmd.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = AccountId;
          _sql_cmd.Parameters.Add("@pLowerLimitDatetime", SqlDbType.DateTime).Value = _draw_start;
          _sql_cmd.Parameters.Add("@pPlaySessionOpened", SqlDbType.Int).Value = (int)PlaySessionStatus.Opened;

          using (SqlDataAdapter _da = new SqlDataAdapter(_sql_cmd))
          {
            _da.Fill(_table_params);

            // The first result set feeds the per-day spending helpers; the second lists the
            // sessions left out.
            ParamsByProvider = _table_params.Tables[0];

            _dt_foul_play_table = _table_params.Tables[1];
          }

          // USE BY AUDIT THE BADBET
          string _user;
          long _terminal;
          string _user_terminal;

          _user_terminal = String.Empty;

          // The alarm is attributed to the current cashier terminal and user as "terminal@user".
          _terminal = CommonCashierInformation.TerminalId;
          _user = CommonCashierInformation.UserName;
          _user_terminal = CommonCashierInformation.TerminalName + "@" + _user;
          if (!OnlyCheck)
          {
            foreach (DataRow _sql_data_row in _dt_foul_play_table.Rows)
            {
              StringBuilder _sb2 = new StringBuilder();
              _sb2.AppendLine(Resource.String("STR_PLAY_SESSION_DISCARDED_TO_GIVE_DRAW_NUMBERS").Replace("@p0", _sql_data_row["PS_PLAY_SESSION_ID"].ToString()));

              _sb2.AppendLine("   Account id:            @p0".Replace("@p0", _sql_data_row["PS_ACCOUNT_ID"].ToString()));
              _sb2.AppendLine("   Provider:              @p0".Replace("@p0", _sql_data_row["TE_PROVIDER_ID"].ToString()));
              _sb2.AppendLine("   Terminal id:           @p0".Replace("@p0", _sql_data_row["TE_TERMINAL_ID"].ToString()));
              _sb2.AppendLine("   Play session star:     @p0".Replace("@p0", _sql_data_row["PS_STARTED"].ToString()));
              _sb2.AppendLine("   Play session finish:   @p0".Replace("@p0", _sql_data_row["PS_FINISHED"].ToString()));
              _sb2.AppendLine("   Total played:          @p0".Replace("@p0", _sql_data_row["TOTAL_PLAYED"].ToString()));
              _sb2.AppendLine("   Redeemable played:     @p0".Replace("@p0", _sql_data_row["REDEEMABLE_PLAYED"].ToString()));
              _sb2.AppendLine("   Total spent:           @p0".Replace("@p0", _sql_data_row["TOTAL_SPENT"].ToString()));
              _sb2.AppendLine("   Redeemable spent:      @p0".Replace("@p0", _sql_data_row["REDEEMABLE_SPENT"].ToString()));
              _sb2.AppendLine("   Non Redeemable spent:  @p0".Replace("@p0", _sql_data_row["NON_REDEEMABLE_SPENT"].ToString()));
              _sb2.AppendLine("   Awarded points:        @p0".Replace("@p0", _sql_data_row["AWARDED_POINTS"].ToString()));

              _sb2.AppendLine("   Initial balance:       @p0".Replace("@p0", _sql_data_row["PS_INITIAL_BALANCE"].ToString()));
              _sb2.AppendLine("   Final balance:         @p0".Replace("@p0", _sql_data_row["PS_FINAL_BALANCE"].ToString()));
              _sb2.AppendLine("   Won amount:            @p0".Replace("@p0", _sql_data_row["PS_WON_AMOUNT"].ToString()));
              _sb2.AppendLine("   Played count:          @p0".Replace("@p0", _sql_data_row["PS_PLAYED_COUNT"].ToString()));

              // Unbalance and average bet lines are added only when positive.
              if ((decimal)_sql_data_row["UNBALANCE"] > 0)
              {
                _sb2.AppendLine("   Unbalance:           @p0".Replace("@p0", _sql_data_row["UNBALANCE"].ToString()));
              }

              if ((decimal)_sql_data_row["AVG_BET"] > 0)
              {
                _sb2.AppendLine("   Avg bet:             @p0".Replace("@p0", _sql_data_row["AVG_BET"].ToString()));
              }
              Log.Warning(_sb2.ToString());

              if (!Alarm.Register(AlarmSourceCode.TerminalUser
                                  , _terminal
                                  , _user_terminal
                                  , (UInt32)AlarmCode.User_BadBet
                                  , _sb2.ToString()
                                  , AlarmSeverity.Warning, DateTime.MinValue, SqlTrx))
              {
                return false;
              }
            }
          }
        } // end using Sqlcmd

        // Cash-ins from the same lower limit feed the CashIn calculation.
        Accounts.GetCashInFromDate(AccountId, _draw_start, out AllCashIn, SqlTrx);

        return true;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
        return false;
      }

    }
    /// <summary>
    /// Gets max date of accumulated draw tickets
    /// </summary>
    /// <param name="AccountId">Account to look for</param>
    /// <param name="EarliestDate">Latest creation date of pending draw tickets</param>
    /// <param name="SqlTrx"></param>
    /// <returns></returns>
    public static Boolean GetEarliestPOSDate(Int64 AccountId, out Nullable<DateTime> EarliestDate, SqlTransaction SqlTrx)
    {
      // EarliestDate receives MAX(dtp_created) of the account's pending rows, or null when there
      // are none. It returns false only after logging an exception.
      EarliestDate = null;

      StringBuilder _sb = new StringBuilder();

      _sb.AppendLine("Select max(dtp_created) from draw_tickets_pending ");
      _sb.AppendLine("where dtp_account_id = @pAccountId");

      try
      {
        using (SqlCommand cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {
          cmd.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = AccountId;

          using (SqlDataReader _sql_reader = cmd.ExecuteReader())
          {
            while (_sql_reader.Read())
            {
              if (_sql_reader.IsDBNull(0))
              {
                EarliestDate = null;
              }
              else
              {
                EarliestDate = _sql_reader.GetDateTime(0);
              }
            }
          }

        } // using
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);

        return false;
      }

      return true;
    } // GetEarliestPOSDate

    /// <summary>
    /// Create Ticket. Change the number of the lost draw.
    /// </summary>
    /// <param name="Draw">Draw</param>
    /// <param name="AwardedDay">Day for which the ticket is awarded</param>
    /// <param name="NumNumbers">Number of numbers for the ticket</param>
    /// <param name="Card">Client card</param>
    /// <param name="PerPoints">True if it's purchased per points</param>
    /// <param name="OperationId">Operation ID</param>
    /// <param name="PlaySessionId">Play session ID (-1 if none)</param>
    /// <param name="DrawTicket">The draw ticket created</param>
    /// <param name="SqlTrx"></param>
    /// <returns>True: ticket created correctly. False: error</returns>
    public static Boolean CreateTicket(DrawTicket Draw
                                      , DateTime AwardedDay
                                      , Int32 NumNumbers
                                      , CardData Card
                                      , Boolean PerPoints
                                      , Int64 OperationId
                                      , Int64 PlaySessionId
                                      , ref DrawTicket DrawTicket
                                      , SqlTransaction SqlTrx)
    {
      // Forwards with AutoPendingPrint false, so no auto-print status column is written.
      return CreateTicket(Draw, AwardedDay, NumNumbers, Card, PerPoints, OperationId, false, PlaySessionId, ref DrawTicket, SqlTrx);
    }

    public static Boolean CreateTicket(DrawTicket Draw
                                     , DateTime AwardedDay
                                     , Int32 NumNumbers
                                     , CardData Card
                                     , Boolean PerPoints
                                     , Int64 OperationId
                                     , Boolean AutoPendingPrint
                                     , Int64 PlaySessionId
                                     , ref DrawTicket DrawTicket
                                     , SqlTransaction SqlTrx)
    {
      // Creates one ticket row for NumNumbers consecutive numbers. It advances DR_LAST_NUMBER,
      // reads back the range and the maximum, inserts DRAW_TICKETS, and for non-PosDraw draws
      // builds and saves a voucher. CreationCode records the stage reached, so a false return
      // tells the caller where it stopped. All writes use SqlTrx, which the caller must roll back
      // on failure.
      DrawTicket = new DrawTicket();
      DrawTicket.CreationCode = GetTicketCodes.DB_ERROR;
      DrawTicket.CreationDate = WGDB.Now;
      DrawTicket.DrawId = Draw.DrawId;
      DrawTicket.DrawType = Draw.DrawType;
      DrawTicket.AccountId = Card.AccountId;
      DrawTicket.FirstDrawNum = 0;
      DrawTicket.LastDrawNum = 0;
      DrawTicket.HolderName = Card.PlayerTracking.HolderName;
      DrawTicket.TrackData = Card.TrackData;
      DrawTicket.DrawName = Draw.DrawName;
      DrawTicket.Card = Card;

      // Draw info. Needed for building vouchers.
      DrawTicket.LimitPerDayAndPlayer = Draw.LimitPerDayAndPlayer;
      DrawTicket.MaxNumber = Draw.MaxNumber;
      DrawTicket.Detail1 = Draw.Detail1;
      DrawTicket.Detail2 = Draw.Detail2;
      DrawTicket.Detail3 = Draw.Detail3;
      DrawTicket.Footer = Draw.Footer;
      DrawTicket.Header = Draw.Header;
      DrawTicket.HasBingoFormat = Draw.HasBingoFormat;
      DrawTicket.TypeDocument = Draw.TypeDocument;
      DrawTicket.FirstDocument = Draw.FirstDocument;
      // Keep origin if any received
      DrawTicket.Origin = Draw.Origin;

      StringBuilder _sb;
      SqlParameter _out_num_ticket;
      Int64 _ticket_number_max;
      DrawEntryType _draw_type;

      _draw_type = Draw.DrawEntryType;

      try
      {
        // CreationCode moves through the stages UPDATE_DATA, MAX_CHECK, INSERT and OK as each step
        // succeeds.
        DrawTicket.CreationCode = GetTicketCodes.TICKET_UPDATE_DATA;

        //
        // UPDATE DRAWS TABLE
        //
        try
        {
          _sb = new StringBuilder();
          _sb.AppendLine("UPDATE   DRAWS ");
          // A last number of -1 means nothing has been issued yet, so counting starts from
          // DR_INITIAL_NUMBER - 1. Initial 1 with 5 numbers gives last 5; a following call with 3
          // gives last 8.
          _sb.AppendLine("   SET   DR_LAST_NUMBER = CASE WHEN DR_LAST_NUMBER = -1 ");
          _sb.AppendLine("                               THEN DR_INITIAL_NUMBER - 1 ");
          _sb.AppendLine("                               ELSE DR_LAST_NUMBER END + @NumNumbers ");
          _sb.AppendLine(" WHERE   DR_ID          = @DrawId ");

          using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
          {
            _sql_cmd.Parameters.Add("@NumNumbers", SqlDbType.BigInt).Value = NumNumbers;
            _sql_cmd.Parameters.Add("@DrawId", SqlDbType.BigInt).Value = DrawTicket.DrawId;

            // The update must affect exactly one draw; otherwise no range was reserved.
            if (_sql_cmd.ExecuteNonQuery() != 1)
            {
              Log.Error("CreateTicket. Cannot update DRAWS.DR_LAST_NUMBER with ID + " + DrawTicket.DrawId + " .");

              return false;
            }
          }
        } // try
        catch (Exception _ex)
        {
          Log.Exception(_ex);

          return false;
        } // catch

        DrawTicket.CreationCode = GetTicketCodes.TICKET_MAX_CHECK;

        //
        // CHECK MaxNumber
        //
        _ticket_number_max = Int64.MaxValue;
        try
        {
          _sb = new StringBuilder();
          _sb.AppendLine("SELECT   DR_MAX_NUMBER ");
          _sb.AppendLine("       , DR_LAST_NUMBER ");
          _sb.AppendLine("       , DR_AUTO_PRINT ");
          _sb.AppendLine("  FROM   DRAWS ");
          _sb.AppendLine(" WHERE   DR_ID = @DrawId ");

          using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
          {
            _sql_cmd.Parameters.Add("@DrawId", SqlDbType.BigInt).Value = DrawTicket.DrawId;

            using (SqlDataReader _sql_reader = _sql_cmd.ExecuteReader())
            {
              if (_sql_reader.Read())
              {
                _ticket_number_max = _sql_reader.GetInt64(0);
                DrawTicket.LastDrawNum = _sql_reader.GetInt64(1);
                // The range ends at the new last number. Last 8 with 3 numbers gives first 6.
                DrawTicket.FirstDrawNum = DrawTicket.LastDrawNum - NumNumbers + 1;
                // The entry type is reread from DR_AUTO_PRINT, replacing the value copied from
                // Draw, and decides below whether a voucher is made.
                _draw_type = (DrawEntryType)_sql_reader.GetInt32(2);
              }
            } // Using SqlDataReader
          } // Using SqlCommand
        } // try
        catch (Exception _ex)
        {
          Log.Exception(_ex);

          return false;
        }

        // Exceeding DR_MAX_NUMBER fails with DRAW_MAX_REACHED. The advanced DR_LAST_NUMBER stays
        // in the transaction until the caller rolls back.
        if (DrawTicket.LastDrawNum > _ticket_number_max)
        {
          DrawTicket.CreationCode = GetTicketCodes.DRAW_MAX_REACHED;

          Log.Error("CreateTicket. DRAW_MAX_REACHED " + DrawTicket.LastDrawNum + " > " + _ticket_number_max + " .");

          return false;
        }

        DrawTicket.CreationCode = GetTicketCodes.TICKET_INSERT;

        //
        // INSERT DRAWS_TICKET
        //
        try
        {

          _sb = new StringBuilder();
          _sb.AppendLine("INSERT INTO   DRAW_TICKETS ( DT_CREATED            ");
          _sb.AppendLine("                           , DT_DRAW_ID            ");
          _sb.AppendLine("                           , DT_ACCOUNT_ID         ");
          _sb.AppendLine("                           , DT_FIRST_NUMBER       ");
          _sb.AppendLine("                           , DT_LAST_NUMBER        ");
          _sb.AppendLine("                           , DT_PER_POINTS         ");
          _sb.AppendLine("                           , DT_AWARDED_DAY        ");
          _sb.AppendLine("                           , DT_PLAY_SESSION_ID    ");
          _sb.AppendLine("                           , DT_ORIGIN_DRAW        ");

          // Draw Auto Print with new status.
          if (AutoPendingPrint)
          {
            _sb.AppendLine("                         , DT_AUTO_PRINT_STATUS  ");
          }

          _sb.AppendLine("                           )                       ");
          _sb.AppendLine("                   VALUES  ( @CreationDate         ");
          _sb.AppendLine("                           , @DrawId               ");
          _sb.AppendLine("                           , @AccountId            ");
          _sb.AppendLine("                           , @FirstNumber          ");
          _sb.AppendLine("                           , @LastNumber           ");
          _sb.AppendLine("                           , @PerPoints            ");
          _sb.AppendLine("                           , @AwardedDay           ");
          _sb.AppendLine("                           , @PlaySessionId        ");
          _sb.AppendLine("                           , @OriginDraw           ");

          // Draw Auto Print with new status.
          if (AutoPendingPrint)
          {
            _sb.AppendLine("                         , @AutoPrintStatus      ");
          }

          _sb.AppendLine("                           )                       ");
          _sb.AppendLine("   SET       @TicketNumber = SCOPE_IDENTITY()      ");

          using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
          {
            _sql_cmd.Parameters.Add("@CreationDate", SqlDbType.DateTime).Value = DrawTicket.CreationDate;
            _sql_cmd.Parameters.Add("@DrawId", SqlDbType.BigInt).Value = DrawTicket.DrawId;
            _sql_cmd.Parameters.Add("@AccountId", SqlDbType.BigInt).Value = DrawTicket.AccountId;
            _sql_cmd.Parameters.Add("@FirstNumber", SqlDbType.BigInt).Value = DrawTicket.FirstDrawNum;
            _sql_cmd.Parameters.Add("@LastNumber", SqlDbType.BigInt).Value = DrawTicket.LastDrawNum;
            _sql_cmd.Parameters.Add("@PerPoints", SqlDbType.Bit).Value = PerPoints;
            _sql_cmd.Parameters.Add("@AwardedDay", SqlDbType.DateTime).Value = AwardedDay;

            // Draw Auto Print with new status.
            _sql_cmd.Parameters.Add("@AutoPrintStatus", SqlDbType.TinyInt).Value = AutoPrintDrawTicketStatus.Pending;

            // A session id of -1 is stored as NULL.
            if (PlaySessionId == -1)
            {
              _sql_cmd.Parameters.Add("@PlaySessionId", SqlDbType.BigInt).Value = DBNull.Value;
            }
            else
            {
              _sql_cmd.Parameters.Add("@PlaySessionId", SqlDbType.BigInt).Value = PlaySessionId;
            }
            _sql_cmd.Parameters.Add("@OriginDraw", SqlDbType.Int).Value = DrawTicket.Origin;

            // Receives SCOPE_IDENTITY of the inserted ticket.
            _out_num_ticket = _sql_cmd.Parameters.Add("@TicketNumber", SqlDbType.BigInt);
            _out_num_ticket.Direction = ParameterDirection.Output;

            if (_sql_cmd.ExecuteNonQuery() != 1)
            {
              Log.Error("DrawTickets. DRAW_TICKETS cannot be inserted");
              return false;
            }
          }
        } // try
        catch (Exception _ex)
        {
          Log.Exception(_ex);

          return false;
        }

        // PosDraw tickets are recorded without a voucher, and their TicketNumber is not read back.
        if (_draw_type != DrawEntryType.PosDraw)
        {
          DrawTicket.TicketNumber = (Int64)_out_num_ticket.Value;

          // Generation
          if (!DrawTicketLogic.VoucherGeneration(OperationId, DrawTicket, SqlTrx))
          {
            Log.Error("CreateTicket()==> VoucherGeneration(). TicketNumber:  + " + DrawTicket.TicketNumber + " .");

            return false;
          }

          // Save as vouchers
          if (!DrawTicket.Voucher.Save(OperationId, SqlTrx))
          {
            Log.Error("CreateTicket()==> Voucher.Save(). OperationId:  + " + OperationId + " .");

            return false;
          }

          if (!DrawTicketLogic.SaveVoucherId(DrawTicket, SqlTrx))
          {
            Log.Error("CreateTicket()==> Voucher.SaveVoucherId(). OperationId:  + " + OperationId + " .");

            return false;
          }
        }

        // OK is set only after every step succeeded, immediately before the true return.
        DrawTicket.CreationCode = GetTicketCodes.OK;

        return true;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    } // CreateTicket

    /// <summary>
    /// Create Pending Ticket. Change the number of the lost draw.
    /// </summary>
    /// <param name="DrawID">Draw ID</param>
    /// <param name="NumNumbers">Number of numbers for the ticket</param>
    /// <param name="DrawOrigin">Origin of the draw offer</param>
    /// <param name="ExpiryDate">Expiration Date</param>
    /// <param name="SqlTrx"></param>
    /// <returns>True: ticket created correctly. False: error</returns>
    public static Boolean CreatePendingTicket(Int64 DrawID
                              , Int64 PosID
                                      , Int32 NumNumbers
                              , Int32 NumberPerVoucher
                                      , Int64 AccountID
                              , Int64 PlaySessionId
                                      , Int32 DrawOrigin
                                      , Boolean AutoPendingPrint
                                      , DateTime ExpiryDate
                                      , SqlTransaction SqlTrx)
    {
      // Inserts one DRAW_TICKETS_PENDING row with the current time, today's opening as the awarded
      // day and the given expiry. NumberPerVoucher goes into DTP_NUMBERS_PER_VOUCHER through the
      // @NumberPrice parameter. A session id of -1 becomes NULL. The auto-print status column is
      // added only when AutoPendingPrint is set.
      try
      {
        StringBuilder _sb;
        //
        // INSERT DRAWS_TICKET_PENDING
        //
        _sb = new StringBuilder();
        _sb.AppendLine("INSERT INTO   DRAW_TICKETS_PENDING ( DTP_CREATED     ");
        _sb.AppendLine("                           , DTP_DRAW_ID            ");
        _sb.AppendLine("                           , DTP_POS_ID            ");
        _sb.AppendLine("                           , DTP_ACCOUNT_ID         ");
        _sb.AppendLine("                           , DTP_NUMBER            ");
        _sb.AppendLine("                           , DTP_NUMBERS_PER_VOUCHER      ");

        _sb.AppendLine("                           , DTP_PLAY_SESSION_ID    ");
        _sb.AppendLine("                           , DTP_ORIGIN_DRAW        ");
        _sb.AppendLine("                           , DTP_AWARDED_DAY       ");
        _sb.AppendLine("                           , DTP_EXPIRY_DATE       ");

        // Draw Auto Print with new status.
        if (AutoPendingPrint)
        {
          _sb.AppendLine("                           , DTP_AUTO_PRINT_STATUS  ");
        }

        _sb.AppendLine("                           )                       ");
        _sb.AppendLine("                   VALUES  ( @CreationDate         ");
        _sb.AppendLine("                           , @DrawId               ");
        _sb.AppendLine("                           , @PosId                ");
        _sb.AppendLine("                           , @AccountId            ");
        _sb.AppendLine("                           , @Number               ");
        _sb.AppendLine("                           , @NumberPrice          ");

        _sb.AppendLine("                           , @PlaySessionId        ");
        _sb.AppendLine("                           , @OriginDraw           ");
        _sb.AppendLine("                           , @AwardedDay           ");
        _sb.AppendLine("                           , @ExpiryDate           ");

        // Draw Auto Print with new status.
        if (AutoPendingPrint)
        {
          _sb.AppendLine("                         , @AutoPrintStatus      ");
        }

        _sb.AppendLine("                           )                       ");

        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _sql_cmd.Parameters.Add("@CreationDate", SqlDbType.DateTime).Value = WGDB.Now;
          _sql_cmd.Parameters.Add("@DrawId", SqlDbType.BigInt).Value = DrawID;
          _sql_cmd.Parameters.Add("@PosId", SqlDbType.BigInt).Value = PosID;
          _sql_cmd.Parameters.Add("@AccountId", SqlDbType.BigInt).Value = AccountID;
          _sql_cmd.Parameters.Add("@Number", SqlDbType.BigInt).Value = NumNumbers;
          _sql_cmd.Parameters.Add("@NumberPrice", SqlDbType.Int).Value = NumberPerVoucher;
          if (PlaySessionId == -1)
          {
            _sql_cmd.Parameters.Add("@PlaySessionId", SqlDbType.BigInt).Value = DBNull.Value;
          }
          else
          {
            _sql_cmd.Parameters.Add("@PlaySessionId", SqlDbType.BigInt).Value = PlaySessionId;
          }
          _sql_cmd.Parameters.Add("@OriginDraw", SqlDbType.Int).Value = DrawOrigin;

          _sql_cmd.Parameters.Add("@AwardedDay", SqlDbType.DateTime).Value = WELVOLIA.CommonA.Misc.TodayOpening();
          _sql_cmd.Parameters.Add("@ExpiryDate", SqlDbType.DateTime).Value = ExpiryDate;
          // Draw Auto Print with new status.
          _sql_cmd.Parameters.Add("@AutoPrintStatus", SqlDbType.TinyInt).Value = AutoPrintDrawTicketStatus.Pending;

          // Exactly one row must be inserted.
          if (_sql_cmd.ExecuteNonQuery() != 1)
          {
            Log.Error("DrawTickets. DRAW_TICKETS_PENDING cannot be inserted");
            return false;
          }
        }

        return true;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;

    } // Create pending Ticket

    public static Boolean RemoveExpiredPendingTicket(DateTime DateLimit)
    {
      // Deletes pending rows whose expiry is before DateLimit in its own transaction. It commits
      // only when rows were deleted and returns true otherwise; false means an exception was
      // logged.
      try
      {
        StringBuilder _sb;
        //
        // DELETE DRAWS_TICKET_PENDING
        //

        _sb = new StringBuilder();
        _sb.AppendLine("DELETE   DRAW_TICKETS_PENDING   ");
        _sb.AppendLine("WHERE    DTP_EXPIRY_DATE < @pDate");
        using (DB_TRX _db_trx = new DB_TRX())
        {
          using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), _db_trx.SqlConnection, _db_trx.SqlTransaction))
          {
            _sql_cmd.Parameters.Add("@pDate", SqlDbType.DateTime).Value = DateLimit;

            if (_sql_cmd.ExecuteNonQuery() > 0)
            {
              _db_trx.Commit();
              return true;
            }
          }
        }
        return true;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
        return false;
      }
    }

    public static DataTable GetGroupByOperations(Int64 CardId, DrawTicket Draw)
    {
      // Lists finished play sessions and qualifying cash-ins in time order, then folds them into
      // one row per cash-in. Each cash-in starts a row, and sessions on included terminals that
      // follow add their played and spent amounts to the latest row. Example: 500 at 10:00, a
      // session at 11:00 playing 300 and spending 120, then 200 at 12:00, give rows (500, 300,
      // 120) and (200, 0, 0).
      DataTable _dt_electronic = new DataTable();
      StringBuilder _sb;


      _sb = new StringBuilder();
      _sb.AppendLine(" SELECT * FROM ( ");
      _sb.AppendLine(" SELECT   PS_FINISHED [DATETIME] ");
      _sb.AppendLine("        , 0 RECHARGE ");
      _sb.AppendLine("        , PS_PLAYED_AMOUNT PLAYED ");
      // Spent is played minus won, floored at 0.
      _sb.AppendLine("        , CASE WHEN PS_PLAYED_AMOUNT > PS_WON_AMOUNT THEN PS_PLAYED_AMOUNT - PS_WON_AMOUNT ELSE 0 END SPENT ");
      _sb.AppendLine("        , TE_TERMINAL_ID TERMINAL_ID ");
      _sb.AppendLine("        , TE_PROVIDER_ID PROVIDER ");
      _sb.AppendLine("        , @TYPE_PLAYS [TYPE] ");
      _sb.AppendLine("   FROM   PLAY_SESSIONS INNER JOIN TERMINALS ON TE_TERMINAL_ID = PS_TERMINAL_ID ");
      _sb.AppendLine("  WHERE   PS_ACCOUNT_ID = @ACCOUNT_ID ");
      _sb.AppendLine("    AND   PS_FINISHED  >= @INI_DATE ");
      _sb.AppendLine("    AND   PS_STATUS    <> @PLAYSESSIONOPENED ");
      _sb.AppendLine(" UNION ");
      _sb.AppendLine(" SELECT   AO_DATETIME [DATETIME] ");
      _sb.AppendLine("        , AO_AMOUNT RECHARGE ");
      _sb.AppendLine("        , 0 PLAYED ");
      _sb.AppendLine("        , 0 SPEND ");
      _sb.AppendLine("        , NULL TERMINAL_ID ");
      _sb.AppendLine("        , NULL PROVIDER ");
      _sb.AppendLine("        , @TYPE_RECHARGE [TYPE] ");
      _sb.AppendLine("   FROM   ACCOUNT_OPERATIONS ");
      _sb.AppendLine("  WHERE   AO_ACCOUNT_ID = @ACCOUNT_ID ");
      _sb.AppendLine("    AND   AO_DATETIME  >= @INI_DATE ");
      _sb.AppendLine("    AND   AO_CODE      IN ( @pOpCashIn, @pOpCashInPromo, @pMBCashIn, @pMBCashInPromo, @pNACashIn, @pNACashInPromo ) ");
      _sb.AppendLine("    AND   ISNULL(AO_UNDO_STATUS, @pOperationUndoNone) = @pOperationUndoNone ");
      _sb.AppendLine("          ) AS X ");
      // Cash-ins below the draw's MinCashIn are dropped; all play rows are kept.
      _sb.AppendLine("  WHERE ( RECHARGE >= @MIN_RECHARGE AND [TYPE] = @TYPE_RECHARGE) ");
      _sb.AppendLine("          OR [TYPE] = @TYPE_PLAYS  ");
      _sb.AppendLine("ORDER BY [DATETIME] ");

      Int32 _days_before;
      DateTime _ini_date;

      using (DB_TRX _db_trx = new DB_TRX())
      {
        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), _db_trx.SqlTransaction.Connection))
        {
          // Same hours-before-opening start as GetSpentGroupByProviderHour.
          _days_before = GeneralParam.GetInt32("Cashier", "Draws.HoursBeforeTodayOpening");
          _ini_date = WELVOLIA.CommonA.Misc.Opening(WELVOLIA.CommonA.Misc.TodayOpening().AddHours(-_days_before));

          _sql_cmd.Transaction = _db_trx.SqlTransaction;
          _sql_cmd.Parameters.Add("@ACCOUNT_ID", SqlDbType.BigInt).Value = CardId;
          _sql_cmd.Parameters.Add("@INI_DATE", SqlDbType.DateTime).Value = _ini_date;
          _sql_cmd.Parameters.Add("@pOpCashIn", SqlDbType.Int).Value = (Int32)OperationCode.CASH_IN;
          _sql_cmd.Parameters.Add("@pOpCashInPromo", SqlDbType.Int).Value = (Int32)OperationCode.PROMOTION;
          _sql_cmd.Parameters.Add("@pMBCashIn", SqlDbType.Int).Value = (Int32)OperationCode.MB_CASH_IN;
          _sql_cmd.Parameters.Add("@pMBCashInPromo", SqlDbType.Int).Value = (Int32)OperationCode.MB_PROMOTION;
          _sql_cmd.Parameters.Add("@pNACashIn", SqlDbType.Int).Value = (Int32)OperationCode.NA_CASH_IN;
          _sql_cmd.Parameters.Add("@pNACashInPromo", SqlDbType.Int).Value = (Int32)OperationCode.NA_PROMOTION;
          _sql_cmd.Parameters.Add("@MIN_RECHARGE", SqlDbType.Decimal).Value = Draw.MinCashIn;
          _sql_cmd.Parameters.Add("@PLAYSESSIONOPENED", SqlDbType.Int).Value = (int)PlaySessionStatus.Opened;
          _sql_cmd.Parameters.Add("@TYPE_RECHARGE", SqlDbType.NVarChar).Value = "R";
          _sql_cmd.Parameters.Add("@TYPE_PLAYS", SqlDbType.NVarChar).Value = "P";
          _sql_cmd.Parameters.Add("@pOperationUndoNone", SqlDbType.Int).Value = (Int32)UndoStatus.None;

          using (SqlDataAdapter _sql_data_adp = new SqlDataAdapter(_sql_cmd))
          {
            _sql_data_adp.Fill(_dt_electronic);
          }
        }
      }


      DataTable _dt_tracking;

      _dt_tracking = new DataTable();
      _dt_tracking.Columns.Add("RECHARGE", Type.GetType("System.Decimal"));
      _dt_tracking.Columns.Add("PLAYED", Type.GetType("System.Decimal"));
      _dt_tracking.Columns.Add("SPENT", Type.GetType("System.Decimal"));
      _dt_tracking.Columns.Add("DATETIME", Type.GetType("System.DateTime"));

      DataRow _dr;
      _dr = null;
      foreach (DataRow _dr_all in _dt_electronic.Rows)
      {
        if ((String)_dr_all["TYPE"] == "R")
        {
          _dr = _dt_tracking.NewRow();
          _dr["RECHARGE"] = _dr_all["RECHARGE"];
          _dr["PLAYED"] = 0;
          _dr["SPENT"] = 0;
          _dr["DATETIME"] = _dr_all["DATETIME"];
          _dt_tracking.Rows.Add(_dr);
        }

        // Play before the first cash-in has no row to add to and is ignored.
        if ((String)_dr_all["TYPE"] == "P" && _dt_tracking.Rows.Count > 0)
        {
          if (GroupsService.IsTerminalIncluded(Draw.TerminalList, EXPLOIT_ELEMENT_TYPE.DRAWS, "TERMINAL_ID", ((Int32)_dr_all["TERMINAL_ID"]).ToString()))
        {
          _dr["PLAYED"] = (Decimal)_dr["PLAYED"] + (Decimal)_dr_all["PLAYED"];
          _dr["SPENT"] = (Decimal)_dr["SPENT"] + (Decimal)_dr_all["SPENT"];
        }
      }
      }

      return _dt_tracking;
    } // GetGroupByOperations


    /// <summary>
    /// Turns each tracked cash-in into numbers per gaming day. Thresholds are percentages of
    /// MinCashIn: MinCashIn 200 with MinPlayedPct 50 requires 100 played after that cash-in. Either
    /// the played or the spent threshold is enough.
    /// </summary>
    public static Dictionary<DateTime, NumbersPerDay> GetNumbersCashInPosteriori(DrawTicket Draw, GenerateTicketsAccountInfo Card, DataTable DtTracking)
    {
      Decimal _min_play;
      Decimal _min_spent;
      Int64 _tickets_num;
      Decimal _factor;
      DateTime _dt_day;

      Dictionary<DateTime, NumbersPerDay> _dic_numbers_per_day = new Dictionary<DateTime, NumbersPerDay>();

      _min_play = Draw.MinPlayedPct * Draw.MinCashIn / 100;
      _min_spent = Draw.MinSpentPct * Draw.MinCashIn / 100;

      NumbersPerDay _numbers_per_day;

      foreach (DataRow _dr_all in DtTracking.Rows)

      {
        _dt_day = WELVOLIA.CommonA.Misc.Opening((DateTime)_dr_all["DATETIME"]);

        // The offer factor is evaluated at the cash-in time as a slot source.
        _factor = Draw.DrawOfferList.GetFactor(Card.HolderGender, (DateTime)_dr_all["DATETIME"], (DateTime)_dr_all["DATETIME"], DRAW_OFFER_SOURCE.SLOT, Card.CardLevel);

        // With no played or spent percentage set, every tracked cash-in earns numbers.
        if ((Draw.MinPlayedPct == 0 && Draw.MinSpentPct == 0) ||
            (Draw.MinPlayedPct > 0 && (Decimal)_dr_all["PLAYED"] >= _min_play) || (Draw.MinSpentPct > 0 && (Decimal)_dr_all["SPENT"] >= _min_spent))
        {
          if (_dic_numbers_per_day.ContainsKey(_dt_day))
          {
            _numbers_per_day = _dic_numbers_per_day[_dt_day];
          }
          else
          {
            _numbers_per_day = new NumbersPerDay();
          }
          // Numbers = floor(recharge / price), then multiplied by the factor and truncated, then
          // capped per operation. A 450 cash-in at price 100 gives 4; a factor of 1.5 gives 6; a
          // limit of 5 gives 5.
          _tickets_num = (Int64)((Decimal)_dr_all["RECHARGE"] / Draw.NumberPrice);
          _tickets_num = (Int64)((Decimal)_tickets_num * _factor);

          if (Draw.LimitPerOperation > 0)
          {
            _tickets_num = Math.Min(_tickets_num, Draw.LimitPerOperation);
          }
          _numbers_per_day.NumNumbers += _tickets_num;

          _dic_numbers_per_day[_dt_day] = _numbers_per_day;
        }
      }

      return _dic_numbers_per_day;
    }

    /// <summary>
    /// Function to check if account has scecific flags and count to generate ticket
    /// </summary>
    /// <param name="accountId"></param>
    /// <param name="required"></param>
    /// <param name="flagRequireType"></param>
    /// <param name="transaction"></param>
    /// <returns></returns>
    public static Boolean CheckAccountFlagsDrawingFilter(Int64 accountId, DataTable required, Boolean flagRequireType, SqlTransaction transaction)
    {
      // Splits the draw's purpose-0 flag rows into required rows (no excluded count) and excluded
      // rows (no required count). Both checks must pass against the account's active flags.
      // Failure to read the flags returns false.
      DataRow[] _required = null;
      DataRow[] _excluded = null;

      if (required != null && required.Rows.Count > 0)
        {
          _required = required.Select("DF_FLAG_COUNT_EXCLUDED IS NULL AND DF_FLAG_PURPOSE_TYPE = 0");
          _excluded = required.Select("DF_FLAG_COUNT IS NULL AND DF_FLAG_PURPOSE_TYPE = 0");
        }

      DataTable _flags;

      _flags = new DataTable();

      if (!Promotion.GetActiveFlags(accountId, transaction, out _flags))
      {
        Log.Warning("CommonDrawTicket.CheckAccountFlagsDrawingFilter  Error ocurred in reading from account_flags. AccountId:" + accountId + ".");

        return false;
      }

      return CheckAccountRequiredFlagsDrawingFilter(_required, _flags, flagRequireType) && CheckAccountExcludedFlagsDrawingFilter(_excluded, _flags);
    }

    /// <summary>
    /// With flagRequireType false, every required flag must be held in at least its count; with
    /// true, one required flag meeting its count is enough. No required rows passes, and an account
    /// with no flags fails.
    /// </summary>
    private static Boolean CheckAccountRequiredFlagsDrawingFilter(DataRow[] required, DataTable accountFlags, Boolean flagRequireType)
    {
      if (required == null || required.Length == 0)
      {
        return true;
      }

      if (accountFlags == null || accountFlags.Rows.Count == 0)
      {
        return false;
      }

      foreach (DataRow _row in required)
      {
        DataRow[] _row_flags;

        // Matches the account flag by id; column 1 of the account row is its count.
        _row_flags = accountFlags.Select("AF_FLAG_ID = " + _row["DF_FLAG_ID"]);

        if (!flagRequireType && _row_flags.Length == 0)
        {
          return false;
        }

        if (flagRequireType && _row_flags.Length == 0)
        {
          continue;
        }

        Int32 _flag_count;
        Int32 _flag_req;

        _flag_count = (Int32)_row_flags[0][1];  // AF_FLAG_COUNT
        _flag_req = (Int32)_row["DF_FLAG_COUNT"];

        if (!flagRequireType)
        {
          if (_flag_count < _flag_req)
          {
            return false;
          }
        }
        else if (_flag_count >= _flag_req)
        {
          return true;
        }
      }


      if (!flagRequireType)
      {
        return true;
      }

      return false;
    }

    /// <summary>
    /// The account fails as soon as it holds an excluded flag at or above its exclusion count. No
    /// excluded rows, or no account flags, passes.
    /// </summary>
    private static Boolean CheckAccountExcludedFlagsDrawingFilter(DataRow[] excluded, DataTable accountFlags)
    {
      if (excluded == null || excluded.Length == 0 || accountFlags == null || accountFlags.Rows.Count == 0)
      {
        return true;
      }

      foreach (DataRow _row in excluded)
      {
        DataRow[] _row_flag;

        _row_flag = accountFlags.Select("AF_FLAG_ID = " + _row["DF_FLAG_ID"]);

        if (_row_flag.Length == 0)
        {
          continue;
        }

        Int32 _flag_count;
        Int32 _flag_excluded;

        _flag_count = (Int32)_row_flag[0][1];
        _flag_excluded = (Int32)_row["DF_FLAG_COUNT_EXCLUDED"];

        if (_flag_count >= _flag_excluded)
        {
          return false;
        }
      }

      return true;
    }

    /// <summary>
    /// Spends, through the junket logic, every purpose-0 flag with a positive spend count in the
    /// given transaction. The first failure or any exception returns false, and draws without a
    /// flag requirement pass untouched.
    /// </summary>
    private static Boolean SpendAccountFlags(Int64 AccountId, DrawTicket DrawTicket, SqlTransaction Trx)
    {
      try
      {
        if (DrawTicket.FlagRequire)
        {

          foreach (DataRow _row in DrawTicket.Flags.Rows)
        {
            // Purpose type 0: consume
            if (!_row.IsNull("DF_FLAG_COUNT_SPEND") && (Int32)_row["DF_FLAG_COUNT_SPEND"] > 0 && _row.IsNull("DF_FLAG_PURPOSE_TYPE") == false && (Int32)_row["DF_FLAG_PURPOSE_TYPE"] == 0)
          {
              if (!JunketsBusinessLogic.SpendFlags(AccountId, (Int64)_row["DF_FLAG_ID"], (Int32)_row["DF_FLAG_COUNT_SPEND"], Trx))
            {

                Log.Error(String.Format("SpendAccountFlags()=>Junkets.JunketsBusinessLogic.SpendFlags. AccountId:{0}; DrawId{1}:", AccountId.ToString(), DrawTicket.DrawId.ToString()));
              return false;
            }
          }
        }

        }

        return true;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    }

    /// <summary>
    /// For draws with FlagAssignRequire, adds one account flag per unit of each purpose-1 row's
    /// assign count, linked to the draw id. The first failed add returns false.
    /// </summary>
    private static Boolean AssignAccountFlags(Int64 AccountId, DrawTicket DrawTicket, SqlTransaction Trx)
    {
      if (DrawTicket.FlagAssignRequire)
      {
        // Assign flags
        foreach (DataRow _row in DrawTicket.Flags.Rows)
        {
            // Purpose type 1: assign
            if (!_row.IsNull("DF_FLAG_COUNT_ASSIGN") && (Int32)_row["DF_FLAG_COUNT_ASSIGN"] > 0 && _row.IsNull("DF_FLAG_PURPOSE_TYPE") == false && (Int32)_row["DF_FLAG_PURPOSE_TYPE"] == 1)
            {
              for (Int32 _index = 0; _index < (Int32)_row["DF_FLAG_COUNT_ASSIGN"]; _index++)
              {
                if (!Accounts.AddAccountFlag((Int64)_row["DF_FLAG_ID"], AccountId, Trx, -1, -1, DrawTicket.DrawId))
                {
                Log.Error(String.Format("AssignAccountFlags()=>Accounts.AddAccountFlag. AccountId:{0}; DrawId{1}:", AccountId.ToString(), DrawTicket.DrawId.ToString()));
                return false;
              }
              }
            }
        }
      }

      return true;
    }

    /// <summary>
    /// Checks required flags like CheckAccountRequiredFlagsDrawingFilter and also reports which
    /// flags to spend. In all-required mode a pass returns the whole required table. In any-one
    /// mode it returns the required rows that are met, plus rows holding the account's shortfall
    /// count for those that are not. A failure, or an empty account flag set, gives false with a
    /// null table.
    /// </summary>
    public static Boolean CheckRequiredDrawingFlags(DataTable required, DataTable accountFlags, Boolean flagRequireType, out DataTable flagsToSpend)
    {
      Boolean _result = true;
      Boolean _result2 = false;
      DataRow[] _row_flags;
      Int32 _flag_count, _flag_req;
      Int32 _i = 0;

      flagsToSpend = null;

      if (accountFlags == null || accountFlags.Rows.Count == 0)
      {
        _result = false;
      }

      if (required != null && required.Rows.Count > 0 && accountFlags != null && accountFlags.Rows.Count > 0)
      {

        flagsToSpend = required.Clone();
        // First check required flags...
        for (; _i < required.Rows.Count & _result; _i++)
    {
          _row_flags = accountFlags.Select("AF_FLAG_ID = " + required.Rows[_i]["DF_FLAG_ID"]);

          if (!flagRequireType && _row_flags.Length == 0)
          {
            _result = false;
          }
          else if (_row_flags.Length != 0)
          {

            _flag_count = (Int32)_row_flags[0][1];  // AF_FLAG_COUNT
            _flag_req = (Int32)required.Rows[_i]["DF_FLAG_COUNT"];

            if (!flagRequireType && _flag_count < _flag_req)
            {
              _result = false;
            }
            else if (flagRequireType && _flag_count >= _flag_req)
            {
              _result2 = true;
            }

            if (flagRequireType && _flag_count < _flag_req)
            {
              // In any-one mode an unmet flag is listed with the count the account actually has.
              DataRow _dr = flagsToSpend.NewRow();
              _dr["DF_FLAG_ID"] = required.Rows[_i]["DF_FLAG_ID"];
              _dr["DF_FLAG_COUNT"] = _flag_count;
              _dr["DF_FLAG_COUNT_EXCLUDED"] = DBNull.Value;
              flagsToSpend.Rows.Add(_dr);
            }

            if (flagRequireType && _flag_count >= _flag_req)
            {
              flagsToSpend.ImportRow(required.Rows[_i]);
            }
          }
        }

        if (flagRequireType && !_result2)
        {
          _result = false;
          flagsToSpend = null;
        } else if (!flagRequireType && _result)
        {
          flagsToSpend = required;
        }
      }

      return _result;
    }

    /// <summary>
    /// Saves notification information for the Pending Draw Tickets in DB.
    /// </summary>
    /// <param name="Notification">Notification object</param>
    /// <param name="SqlTrx"></param>
    /// <param name="NotificationId">Returns the unique Id in case of insertion</param>
    /// <returns></returns>
    public static Boolean SavePendingNotification(DrawPendingTicketsNotification Notification, SqlTransaction SqlTrx, out long NotificationId)
    {
      // Upserts the notification for one draw and account. An existing row keeps its id and gets
      // new entry counts; its name is not updated. A new row returns SCOPE_IDENTITY. Either way
      // NotificationId receives the id through the output parameter, and false means an exception
      // was logged.
      NotificationId = 0;
      SqlParameter _unique_id_param = new SqlParameter();
      try
      {
        StringBuilder _sb = new StringBuilder();
        _sb.AppendLine(" IF EXISTS ( SELECT   1                                    ");
        _sb.AppendLine("               FROM   DRAW_PENDING_TICKETS_NOTIFICATIONS  ");
        _sb.AppendLine("              WHERE   DPTN_DRAW_ID  = @pDrawId             ");
        _sb.AppendLine("                AND   DPTN_ACCOUNT_ID = @pAccountId)       ");
        _sb.AppendLine(" BEGIN                                                     ");
        _sb.AppendLine("   UPDATE   DRAW_PENDING_TICKETS_NOTIFICATIONS            ");
        _sb.AppendLine("      SET   @pUniqueId   = DPTN_ID                         ");
        _sb.AppendLine("      ,   DPTN_DRAW_NEW_ENTRIES   = @pDrawNewEntries     ");
        _sb.AppendLine("      ,   DPTN_DRAW_TOTAL_ENTRIES = @pDrawTotalEntries   ");
        _sb.AppendLine("    WHERE   DPTN_DRAW_ID = @pDrawId                     ");
        _sb.AppendLine("      AND   DPTN_ACCOUNT_ID  = @pAccountId              ");
        _sb.AppendLine(" END                                                    ");
        _sb.AppendLine(" ELSE                                                   ");
        _sb.AppendLine(" BEGIN                                                  ");
        _sb.AppendLine(" INSERT INTO   DRAW_PENDING_TICKETS_NOTIFICATIONS      ");
        _sb.AppendLine("             ( DPTN_ACCOUNT_ID                          ");
        _sb.AppendLine("             , DPTN_DRAW_ID                             ");
        _sb.AppendLine("             , DPTN_DRAW_NAME                           ");
        _sb.AppendLine("             , DPTN_DRAW_NEW_ENTRIES                    ");
        _sb.AppendLine("             , DPTN_DRAW_TOTAL_ENTRIES )                ");
        _sb.AppendLine(" VALUES                                                 ");
        _sb.AppendLine("             ( @pAccountId                              ");
        _sb.AppendLine("             , @pDrawId                                 ");
        _sb.AppendLine("             , @pDrawName                               ");
        _sb.AppendLine("             , @pDrawNewEntries                         ");
        _sb.AppendLine("             , @pDrawTotalEntries )                     ");
        _sb.AppendLine(" SET @pUniqueId = SCOPE_IDENTITY()                      ");
        _sb.AppendLine(" END                                                    ");
        using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _cmd.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = Notification.AccountId;
          _cmd.Parameters.Add("@pDrawId", SqlDbType.BigInt).Value = Notification.DrawId;
          _cmd.Parameters.Add("@pDrawName", SqlDbType.VarChar).Value = Notification.DrawName;
          _cmd.Parameters.Add("@pDrawNewEntries", SqlDbType.BigInt).Value = Notification.NewEntries;
          _cmd.Parameters.Add("@pDrawTotalEntries", SqlDbType.BigInt).Value = Notification.TotalEntries;
          _unique_id_param = _cmd.Parameters.Add("@pUniqueId", SqlDbType.BigInt);
          _unique_id_param.Direction = ParameterDirection.Output;

          _cmd.ExecuteNonQuery();

          NotificationId = (Int64)_unique_id_param.Value;

          return true;
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    }

    /// <summary>
    /// Returns the Pending Draw Tickets Notification for the specified identifier
    /// </summary>
    /// <param name="NotificationId"></param>
    /// <param name="SqlTrx"></param>
    /// <returns></returns>
    public static DrawPendingTicketsNotification GetDrawPendingTicketsNotification(Int64 NotificationId, SqlTransaction SqlTrx)
    {
      // Returns the notification with this id, or null when no row exists.
      DrawPendingTicketsNotification _notification = null;
      StringBuilder _sb = new StringBuilder();
      _sb.AppendLine(" SELECT TOP 1                 ");
      _sb.AppendLine("  DPTN_ID,                   ");
      _sb.AppendLine("  DPTN_ACCOUNT_ID,           ");
      _sb.AppendLine("  DPTN_DRAW_ID,              ");
      _sb.AppendLine("  DPTN_DRAW_NAME,            ");
      _sb.AppendLine("  DPTN_DRAW_NEW_ENTRIES,     ");
      _sb.AppendLine("  DPTN_DRAW_TOTAL_ENTRIES    ");
      _sb.AppendLine(" FROM DRAW_PENDING_TICKETS_NOTIFICATIONS             ");
      _sb.AppendLine(" WHERE  DPTN_ID = @pNotificationId     ");
      using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
      {
        _cmd.Parameters.Add("@pNotificationId", SqlDbType.BigInt).Value = NotificationId;
        using (SqlDataReader _sql_reader = _cmd.ExecuteReader())
        {
          if (_sql_reader.Read())
          {
            _notification = BuildDrawPendingTicketsNotification(_sql_reader);
          }
        }
      }
      return _notification;
    }


    /// <summary>
    /// Returns the next Pending Draw Tickets Notification for the specified account
    /// </summary>
    /// <param name="AccountId"></param>
    /// <returns></returns>
    public static DrawPendingTicketsNotification GetNextDrawPendingTicketsNotification(Int64 AccountId)
    {
      // Opens its own transaction for the lookup.
      using (DB_TRX _db_trx = new DB_TRX())
      {
        return GetNextDrawPendingTicketsNotification(AccountId, _db_trx.SqlTransaction);
      }
    }

    /// <summary>
    /// Returns the next Pending Draw Tickets Notification for the specified account
    /// </summary>
    /// <param name="AccountId"></param>
    /// <param name="SqlTrx"></param>
    /// <returns></returns>
    public static DrawPendingTicketsNotification GetNextDrawPendingTicketsNotification(Int64 AccountId, SqlTransaction SqlTrx)
    {
      // Returns one notification for the account, or null. With several rows, TOP 1 without ORDER
      // BY leaves the choice of row to the server.
      DrawPendingTicketsNotification _notification = null;
      StringBuilder _sb = new StringBuilder();
      _sb.AppendLine(" SELECT TOP 1                 ");
      _sb.AppendLine("  DPTN_ID,                   ");
      _sb.AppendLine("  DPTN_ACCOUNT_ID,           ");
      _sb.AppendLine("  DPTN_DRAW_ID,              ");
      _sb.AppendLine("  DPTN_DRAW_NAME,            ");
      _sb.AppendLine("  DPTN_DRAW_NEW_ENTRIES,     ");
      _sb.AppendLine("  DPTN_DRAW_TOTAL_ENTRIES    ");
      _sb.AppendLine(" FROM DRAW_PENDING_TICKETS_NOTIFICATIONS             ");
      _sb.AppendLine(" WHERE  DPTN_ACCOUNT_ID = @pAccountId     ");
      using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
      {
        _cmd.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = AccountId;
        using (SqlDataReader _sql_reader = _cmd.ExecuteReader())
        {
          if (_sql_reader.Read())
          {
            _notification = BuildDrawPendingTicketsNotification(_sql_reader);
          }
        }
      }
      return _notification;
    }


    /// <summary>
    /// Builds the Notification object from the DATAREADER having all the fields in the right order
    /// </summary>
    /// <param name="Reader">Data retrieved from de DB.</param>
    /// <returns></returns>
    private static DrawPendingTicketsNotification BuildDrawPendingTicketsNotification(SqlDataReader Reader)
    {
      // Column casts assume the columns are non-null; a NULL name or count would throw.
      return new DrawPendingTicketsNotification()
      {
        Id = (Int64)Reader["DPTN_ID"],
        AccountId = (Int64)Reader["DPTN_ACCOUNT_ID"],
        DrawId = (Int64)Reader["DPTN_DRAW_ID"],
        DrawName = (String)Reader["DPTN_DRAW_NAME"],
        NewEntries = (Int64)Reader["DPTN_DRAW_NEW_ENTRIES"],
        TotalEntries = (Int64)Reader["DPTN_DRAW_TOTAL_ENTRIES"],
      };
    }

    #endregion //Private
  }

}
