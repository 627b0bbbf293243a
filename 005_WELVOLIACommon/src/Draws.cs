/*
 * Turns an account's play, spending, cash-ins and loyalty points into draw numbers, then writes
 * the resulting draw tickets and their vouchers. GenerateTicketsByPoints converts a points amount
 * into numbers for the first applicable draw. CommonGenerateTickets walks every applicable draw,
 * builds per-day amounts through GetSpentGroupByProviderHour with GetDrawParameters or
 * GetDrawParametersByCashIn, or through GetGroupByOperations with GetNumbersCashInPosteriori, and
 * subtracts the numbers the account already holds. Both split the numbers still to give into
 * near-equal chunks no larger than the draw's per-voucher maximum and pass each chunk to
 * CreateTicket. CreateTicket reserves a range from the draw's last-number counter, inserts the
 * DRAW_TICKETS row and saves the voucher. With OnlyCheck set, both stop after computing and roll
 * back a locally opened transaction; otherwise their writes run in the caller's SqlTransaction.
 */
using System;

using System.Collections.Generic;
using System.Text;
using System.Data.SqlClient;
using System.Data;
using WELVOLIA.Common.TITO;
using System.Linq;
using WELVOLIA.Common.AutoPrintDrawTicket;

namespace WELVOLIA.Common
{
    /// <summary>
    /// Stateless holder of static methods; the only shared value is the per-operation ticket cap
    /// below, and every database step runs in a transaction passed in or opened locally.
    /// </summary>
    public class Draws
    {
      /// <summary>
      /// Serves both as the fallback for the MaxTicketsPerOperation general parameter and as a hard
      /// ceiling on it, so one call of CommonGenerateTickets never creates more than 100 tickets.
      /// </summary>
      private const Int32 DEFAULT_MAX_TICKETS_PER_OPERATION = 100;

      /// <summary>
      /// Awards numbers in exchange for points on a single draw: it reads the numbers already held
      /// today, adds PointsToSpent / NumberPoints, applies the daily and availability caps, and
      /// reports the points actually consumed in SpentPoints. The out lists are filled even when a
      /// non-OK code is returned, so callers should read them only on OK. TicketList gets the
      /// tickets created with CreationCode OK; in check mode it stays empty.
      /// </summary>
      public static DrawTicketLogic.GetTicketCodes GenerateTicketsByPoints(long OperationId,
                                                                           CardData Card,
                                                                           decimal PointsToSpent,
                                                                           long DrawId,
                                                                           bool OnlyCheck,
                                                                           SqlTransaction SqlTrx,
                                                                           out DrawNumberList AwardedNumbersPerDraw,
                                                                           out Points SpentPoints,
                                                                           out List<DrawTicket> TicketList)
      {
        // Out parameters get empty values first so every early return leaves them defined.
        AwardedNumbersPerDraw = new DrawNumberList();
        TicketList = new List<DrawTicket>();
        SpentPoints = 0;

        try
        {
          using (DB_TRX DbTrx = new DB_TRX())
          {
            // In check mode the queries run in the locally opened transaction, which is rolled
            // back below; otherwise the caller's SqlTrx is used for all reads and writes and
            // committing it is left to the caller.
            SqlTransaction _sql_trx = DbTrx.SqlTransaction;
            DrawNumbers _draw_to_update = null;
            DateTime _awarded_day;
            long _ticket_index;
            long _num_to_assign;
            long _total_numbers_assigned;
            DrawNumberList _imaginary_ticket_list;
            List<DrawTicket> _ticket_list;

            _imaginary_ticket_list = new DrawNumberList();
            _ticket_list = new List<DrawTicket>();

            if (!OnlyCheck)
            {
              _sql_trx = SqlTrx;
            }

            // Get the account's draw numbers
            if (!DrawTicketLogic.GetAccountDrawNumbers(Card.AccountId, ref AwardedNumbersPerDraw, true, _sql_trx))
            {
              return DrawTicketLogic.GetTicketCodes.ERROR;
            }

            // Only one draw can be applicable per operation
            List<DrawTicket> _draw_list;
            // Only the first returned draw is used, so when DrawId is not specific the order
            // returned by LockApplicableDraws decides which draw receives the points.
            _draw_list = DrawTicketLogic.LockApplicableDraws(Card.PlayerTracking.CardLevel, DrawId, _sql_trx);
            if (OnlyCheck)
            {
              // In check mode the database work ends here; everything up to the OK return below is
              // computed in memory.
              DbTrx.Rollback();
            }

            if (_draw_list.Count <= 0)
            {
              return DrawTicketLogic.GetTicketCodes.NO_DRAW;
            }

            DrawTicket _draw;
            _draw = _draw_list[0];

            // draw is completely based on cashins
            if (_draw.NumberPoints <= 0)
            {
              return DrawTicketLogic.GetTicketCodes.NO_DRAW;
            }

            // Check if the level and gender is permitted
            if (!Misc.IsLevelAllowed(Card.PlayerTracking.CardLevel, _draw.LevelFilter))
            {
              return DrawTicketLogic.GetTicketCodes.NO_DRAW;
            }

            if (!Misc.IsGenderAllowed(Card.PlayerTracking.HolderGender, _draw.GenderFilter))
            {
              return DrawTicketLogic.GetTicketCodes.NO_DRAW;
            }

            if (!Misc.IsVIP(Card.PlayerTracking.HolderIsVIP, _draw.IsVIP))
            {
              return DrawTicketLogic.GetTicketCodes.NO_DRAW;
            }

            _awarded_day = Misc.TodayOpening();
            
            // Numbers already held by the account for this draw on today's opening day; the new
            // numbers are counted on top of these.
            _ticket_index = AwardedNumbersPerDraw.TotalNumbers(_draw.DrawId, _awarded_day);
            // Example: 3 numbers already held, PointsToSpent 500 and NumberPoints 100 give 3 + 5 =
            // 8; the cast truncates, so 550 points still give 5 new numbers.
            _num_to_assign = _ticket_index + (Int64) (PointsToSpent/_draw.NumberPoints);

            // Limit per day and player

            if (_draw.LimitPerDayAndPlayer < Int32.MaxValue)
            {
              // Has reached the limit
              if (_ticket_index >= _draw.LimitPerDayAndPlayer)
              {
                return DrawTicketLogic.GetTicketCodes.LIMIT_REACHED;
              }
            }
            // Continuing the example with a daily limit of 6: min(8, 6) = 6, and 6 becomes the
            // day's total, then 6 - 3 = 3 new numbers before the availability cap.
            _num_to_assign = Math.Min(_num_to_assign, _draw.LimitPerDayAndPlayer);

            _total_numbers_assigned = Math.Max(_num_to_assign, _ticket_index);

            _num_to_assign -= _ticket_index;
            // Clamps to zero in case the held count already exceeds the capped target, so a
            // negative count never reaches the split loop.
            _num_to_assign = Math.Max(0, _num_to_assign);
            _num_to_assign = Math.Min(_num_to_assign, _draw.MaxNumbersAvailable);

            // Zero also results when PointsToSpent is below one number's price (50 points at 100
            // per number) or when MaxNumbersAvailable is zero; all these report DRAW_MAX_REACHED.
            if (_num_to_assign == 0)
            {
              return DrawTicketLogic.GetTicketCodes.DRAW_MAX_REACHED;
            }

            // Records the new numbers as both pending and real in the caller-visible list, with
            // the day total computed above and zero per-points count passed.
            AwardedNumbersPerDraw.Update(_draw, _awarded_day, _num_to_assign, _num_to_assign, _total_numbers_assigned, 0);

            Int64 _voucher_count;
            _voucher_count = (_num_to_assign + _draw.MaxNumbersPerVoucher - 1) / _draw.MaxNumbersPerVoucher;
            // Points are charged only for whole numbers granted: 3 numbers at 100 cost 300 of the
            // 500 offered, and a cap lowers the charge accordingly.
            SpentPoints = _num_to_assign * _draw.NumberPoints;

            // Splits the numbers into near-equal voucher chunks. Example with 25 numbers and 10
            // per voucher: 3 vouchers, first chunk 25/3 = 8; then 17 left gives 2 vouchers and 8;
            // then 9 left gives 1 voucher and 9, so chunks are 8, 8, 9.
            while (_num_to_assign > 0)
            {
              _voucher_count = (_num_to_assign + _draw.MaxNumbersPerVoucher - 1) / _draw.MaxNumbersPerVoucher;
              Int64 _ticket_num;
              _ticket_num = _num_to_assign / _voucher_count;

              // Each chunk becomes a pending entry carrying the draw, the opening day and the
              // day's running total; CreateTicket later turns each one into one ticket.
              _draw_to_update = new DrawNumbers(_draw, _awarded_day, _ticket_num, _ticket_num, _total_numbers_assigned, 0);
              _imaginary_ticket_list.Add(_draw_to_update);

              _num_to_assign -= _ticket_num;
            }

            if (_imaginary_ticket_list.Count == 0)
            {
              return DrawTicketLogic.GetTicketCodes.NO_DRAW;
            }



            /*
             * **********************************************************************************
             *                            From here, create the tickets
             * **********************************************************************************
             *                     
             */

            if (OnlyCheck)
            {
              return DrawTicketLogic.GetTicketCodes.OK;
            }

            // Get the playsession id
            long _play_session_id;
            // Looked up once and stamped on every ticket created below.
            _play_session_id = Card.GetCurrentOrLastPlaySessionId();

            // Now, assign  numbers
            foreach (DrawNumbers _draw_number in _imaginary_ticket_list)
            {
              DrawTicket _ticket;
              _ticket = null;

              // Added OperationId and PlaySessionId
              if (!CreateTicket(_draw_number.Draw, _draw_number.AwardedDay, (int) _draw_number.PendingNumbers, Card, true, OperationId, _play_session_id, ref _ticket, _sql_trx))
              {
                              
                Log.Error(String.Format("GenerateTicketsByPoints() ==> CreateTicket(). OperationId: {0}; AccountId: {1} ", OperationId, Card.AccountId));
                return DrawTicketLogic.GetTicketCodes.ERROR;
              }

              // CreateTicket returns true only after setting CreationCode to OK, so every ticket
              // that reaches this check is added.
              if (_ticket.CreationCode == DrawTicketLogic.GetTicketCodes.OK)
              {
                _ticket_list.Add(_ticket);
              }  
            } // foreach (DrawNumbers _draw_number in _imaginary_ticket_list)

            TicketList = _ticket_list;
          } // using (DB_TRX DbTrx...

          return DrawTicketLogic.GetTicketCodes.OK;
        }
        catch (Exception _ex)
        {
          // Any exception is logged and the awarded list is emptied, so callers never see a
          // partially updated list alongside the ERROR code; SpentPoints and TicketList keep their
          // last values.
          Log.Exception(_ex);

          AwardedNumbersPerDraw = new DrawNumberList();
        }

        return DrawTicketLogic.GetTicketCodes.ERROR;
      }

      /// <summary>
      /// Convenience overload for callers that are not generating auto-print draws; it forwards
      /// with IsAutoPrintDraw false.
      /// </summary>
      public static Boolean CommonGenerateTickets(CardData Card,
                                          Boolean OnlyCheck,
                                          DrawNumberList DrawsToGenerate,
                                          Int64 SessionId, 
                                          SqlTransaction SqlTrx,  
                                          out DrawNumberList AwardedNumbersPerDraw, 
                                          out List<DrawTicket> DrawTicketsList,
                                          out Int64 OperationId)
      {
        return CommonGenerateTickets(Card, OnlyCheck, DrawsToGenerate, SessionId, false, SqlTrx, out AwardedNumbersPerDraw, out DrawTicketsList, out OperationId);
      }

      /// <summary>
      /// Awards numbers on every applicable draw from the account's activity since the configured
      /// lookback start. Per draw it builds a dictionary of opening day to NumbersPerDay, converts
      /// amounts to numbers by draw type, removes numbers already awarded, applies caps, and queues
      /// voucher-sized chunks. In check mode it only fills AwardedNumbersPerDraw; otherwise it
      /// inserts one DRAW_TICKET operation and creates tickets up to the per-operation cap. Returns
      /// false on any failure, with OperationId zero if the operation was never inserted.
      /// </summary>
      public static Boolean CommonGenerateTickets(CardData Card,
                                          Boolean OnlyCheck,
                                          DrawNumberList DrawsToGenerate,
                                          Int64 SessionId,
                                          Boolean IsAutoPrintDraw,
                                          SqlTransaction SqlTrx,
                                          out DrawNumberList AwardedNumbersPerDraw,
                                          out List<DrawTicket> DrawTicketsList,
                                          out Int64 OperationId)
      {
        AwardedNumbersPerDraw = new DrawNumberList();
        DrawTicketsList = new List<DrawTicket>();

        OperationId = 0;
        List<DrawTicket> _draws_list;
        DataTable _dt_ParamsByProvider;
        DataTable _DtAllCashIn;
        DrawNumberList _drawnumber_list;
        DrawNumberList _awarded_numbers;

        _awarded_numbers = new DrawNumberList();

        try
        {
          _drawnumber_list = new DrawNumberList();

          using (DB_TRX DbTrx = new DB_TRX())
          {
             

            // Same transaction choice as in GenerateTicketsByPoints: local and rolled back in
            // check mode, the caller's SqlTrx otherwise.
            SqlTransaction _sql_trx = DbTrx.SqlTransaction;
            if (!OnlyCheck)
            {
              _sql_trx = SqlTrx;
            }

            // Get spents
            if (!GetSpentGroupByProviderHour(Card.AccountId, OnlyCheck, out _dt_ParamsByProvider, out _DtAllCashIn, _sql_trx))
            {
              return false;
            }

            // Get the account numbers
            if (!DrawTicketLogic.GetAccountDrawNumbers(Card.AccountId, ref _awarded_numbers, false, _sql_trx))
            {
              return false;
            }

            // Get the applicable draws, but don't lock the table!!!!!!!
            _draws_list = DrawTicketLogic.LockApplicableDraws(Card.PlayerTracking.CardLevel, 0, IsAutoPrintDraw, _sql_trx);

            // Only draws with TICKET_PRICE_ON_LEVEL_ACTIVATION:
            //                  * Change NumberPrice by value associated to level
            //                  * Delete the others draws
            if (TITO.Utils.IsTitoMode())
            {
              // Order matters: prices are replaced from the level table before filtering, and the
              // filter keeps a draw with an enabled level table only when it holds a positive
              // price for this level, so every such surviving draw carries its level price.
              SetNumberPrice(_draws_list, Card);
              _draws_list = OnlyDrawsWithLevelEqualToCardLevel(_draws_list, Card.PlayerTracking.CardLevel);
            }

            if (OnlyCheck)
            {
              // After this rollback the loop below works only on the in-memory tables, so check
              // mode never writes, and the alarm step above was already skipped for it.
              DbTrx.Rollback();
            }

            //Verify if _DrawsToGenerate is not null only draw is auto printing or ticket reprint draw, 
            //In cashin when draw auto printing we need by-pass over other draws without NULL.
            if (DrawsToGenerate != null)
            {
              DrawNumberList _new_draw_num_awarded = new DrawNumberList(); ;
              foreach (DrawNumbers _dn in _awarded_numbers)
              {
                if (DrawsToGenerate.Contains(_dn))
                {
                  _new_draw_num_awarded.Add(_dn);
                }
              }

              _awarded_numbers = _new_draw_num_awarded;

              List<DrawTicket> _new_draw_ticket_list = new List<DrawTicket>();
              foreach (DrawTicket _dt in _draws_list)
              {
                if (DrawsToGenerate.Contains(_dt))
                {
                  _new_draw_ticket_list.Add(_dt);
                }
              }

              _draws_list = _new_draw_ticket_list;
            }

            foreach (DrawTicket _draw in _draws_list)
            {
                // A draw failing the level, gender or VIP filter is skipped entirely and adds
                // nothing to the awarded list.
                if (!Misc.IsLevelAllowed(Card.PlayerTracking.CardLevel, _draw.LevelFilter))
                {
                  continue;
                }

                if (!Misc.IsGenderAllowed(Card.PlayerTracking.HolderGender, _draw.GenderFilter))
                {
                  continue;
                }

                if (!Misc.IsVIP(Card.PlayerTracking.HolderIsVIP, _draw.IsVIP))
                {
                  continue;
                }

                Dictionary<DateTime, NumbersPerDay> _dic_NumbersPerDay;
                NumbersPerDay _numbers_day;

                // Get Parameters
                _dic_NumbersPerDay = new Dictionary<DateTime, NumbersPerDay>();
                _numbers_day = new NumbersPerDay();



                // BY_CASH_IN needs the cash-in table with its OFFER column filled, which
                // GetDrawParametersByCashIn does per draw because each draw has its own offer
                // list. BY_CASH_IN_POSTERIORI builds its dictionary inside the switch, and every
                // other type uses the factor-weighted per-provider totals.
                if (_draw.DrawType == DrawType.BY_CASH_IN)
                {
                  GetDrawParametersByCashIn(Card.PlayerTracking.HolderGender, _draw.ProviderList, _draw.DrawOfferList, _dt_ParamsByProvider, _DtAllCashIn, out _dic_NumbersPerDay);
                }
                else if (_draw.DrawType != DrawType.BY_CASH_IN_POSTERIORI)
                {
                  GetDrawParameters(Card.PlayerTracking.HolderGender, _draw.ProviderList, _draw.DrawOfferList, _dt_ParamsByProvider, out _dic_NumbersPerDay);
                }

                switch (_draw.DrawType)
                {
                  case DrawType.BY_CASH_IN:
                    Currency _cashin;
                    decimal _offer;
                    DateTime _awarded_day;

                    // Each cash-in is judged on its own against the totals of its opening day; a
                    // cash-in on a day with no matching play starts from a fresh NumbersPerDay.
                    foreach (DataRow _rw in _DtAllCashIn.Rows)
                    {
                      _cashin = (Currency)(decimal)_rw["AMOUNT"];
                      _offer = (decimal)_rw["OFFER"];
                      _awarded_day = Misc.Opening((DateTime)_rw["DATETIME"]);
                      if (_dic_NumbersPerDay.ContainsKey(_awarded_day))
                      {
                        _numbers_day = _dic_NumbersPerDay[_awarded_day];
                      }
                      else
                      {
                        _numbers_day = new NumbersPerDay();
                      }

                      // Cash-ins below MinCashIn neither award numbers nor count as used cash-in,
                      // so they never raise the base the played and spent percentages are measured
                      // against.
                      if (_cashin >= _draw.MinCashIn)
                      {
                        // Modify the behavior of the minimum levels and redeem points.
                        Boolean _cond_met;
                        Boolean _check_ucih;
                        _cond_met = false;
                        _check_ucih = false;

                        // no minimum required
                        if (_draw.MinPlayedPct == 0 && _draw.MinSpentPct == 0)
                        {
                          _cond_met = true;
                        }
                        else
                        {
                          // Check the first cashin CONSTRAINED
                          if (_draw.FirstCashInConstrained && _numbers_day.UsedCashIn == 0)
                          {
                            _check_ucih = true;
                          }
                          else
                          {
                            // Use UsedCashIn for calculations
                            if (_draw.MinPlayedPct > 0 &&
                                _numbers_day.RedeemablePlayed >= ((Currency)_draw.MinPlayedPct * _numbers_day.UsedCashIn) / 100)
                            {
                              _cond_met = true;
                            }

                            if (_draw.MinSpentPct > 0 &&
                                _numbers_day.RedeemableSpent >= ((Currency)_draw.MinSpentPct * _numbers_day.UsedCashIn) / 100)
                            {
                              _cond_met = true;
                            }
                          }
                        }

                        if (_cond_met)
                        {
                          Int64 _total_numbers;

                          // Example: a cash-in of 250 at NumberPrice 100 gives 2 whole tickets;
                          // with offer factor 1.5 that is 3 numbers, cut to 2 if LimitPerOperation
                          // is 2. UsedCashIn then grows by 2 × 100 = 200, not 250, so the unpriced
                          // remainder does not count as used.
                          Int64 _ticket_quiantity = (Int64)((decimal)_cashin / _draw.NumberPrice);
                          if (_ticket_quiantity > 0)
                          {
                            _total_numbers = (Int64)((decimal)_ticket_quiantity * _offer);

                            // Limit the numbers per cash-in operation
                            if (_draw.LimitPerOperation > 0)
                            {
                              _numbers_day.NumNumbers += Math.Min(_total_numbers, _draw.LimitPerOperation);
                            }
                            else  //We don't limit the tickets because we don't use the generate by TICKET_PRICE_ON_LEVEL_ACTIVATION
                            {
                              _numbers_day.NumNumbers += _total_numbers;
                            }
                            _numbers_day.UsedCashIn += _ticket_quiantity * _draw.NumberPrice;
                          }
                        }
                        else if (_check_ucih)
                        {
                          // Only reached for a constrained first cash-in; it sets the base without
                          // awarding numbers.
                          _numbers_day.UsedCashIn += _cashin;
                        }
                      }

                      // Writes the entry back so a NumbersPerDay created for a new day is kept for
                      // later cash-ins of that day.
                      _dic_NumbersPerDay[_awarded_day] = _numbers_day;
                    }
                    break;

                  case DrawType.BY_CASH_IN_POSTERIORI:

                    DataTable _DtTracking;
                    // Gets each qualifying recharge with the play and spend that followed it, then
                    // converts those into per-day numbers, replacing the dictionary built before
                    // the switch.
                    _DtTracking = GetGroupByOperations(Card.AccountId, _draw);
                    _dic_NumbersPerDay = GetNumbersCashInPosteriori(_draw, Card.PlayerTracking, _DtTracking);
                    break;

                  case DrawType.BY_PLAYED_CREDIT:
                    // Assigning through the dictionary value updates the stored entry;
                    // NumbersPerDay has to be a class for this assignment to compile. Example:
                    // TotalPlayed 730 at price 100 gives 7 numbers, the fraction is dropped.
                    foreach (KeyValuePair<DateTime, NumbersPerDay> _kvp in _dic_NumbersPerDay)
                    {
                      _kvp.Value.NumNumbers = (Int64)((decimal)_kvp.Value.TotalPlayed / _draw.NumberPrice);
                    }
                    break;

                  case DrawType.BY_REDEEMABLE_SPENT:
                    foreach (KeyValuePair<DateTime, NumbersPerDay> _kvp in _dic_NumbersPerDay)
                    {
                      _kvp.Value.NumNumbers = (Int64)((decimal)_kvp.Value.RedeemableSpent / _draw.NumberPrice);
                    }
                    break;

                  case DrawType.BY_TITO_REDEEMABLE:
                    Currency _total_redeemable;
                    foreach (KeyValuePair<DateTime, NumbersPerDay> _kvp in _dic_NumbersPerDay)
                    {
                      _total_redeemable = _kvp.Value.RedeemableSpent;

                      // With a first-number price, the first day in this loop where the account
                      // has no ticket for this draw up to that day and enough redeemable spend
                      // gets one number at FirstNumberPrice, and the rest is priced normally.
                      // Example: 350 spent, first price 50, price 100 gives 1 + 3 = 4 numbers.
                      if (_draw.UseFirstNumberPrice
                          && IsFirstTicket(_draw.DrawId, Card.AccountId, _kvp.Key)
                          && _total_redeemable >= _draw.FirstNumberPrice)
                      {
                        _kvp.Value.NumNumbers = 1;
                        _total_redeemable -= _draw.FirstNumberPrice;
                        // Clearing the flag on the draw object means later days in this loop pay
                        // the normal price even if the database check would still find no ticket.
                        _draw.UseFirstNumberPrice = false; // Only once!
                      }
                      _kvp.Value.NumNumbers += (Int64)((decimal)_total_redeemable / _draw.NumberPrice);
                    }
                    break;

                  case DrawType.BY_TITO_NON_REDEEMABLE:
                    Currency _total_non_redeemable;
                    foreach (KeyValuePair<DateTime, NumbersPerDay> _kvp in _dic_NumbersPerDay)
                    {
                      _total_non_redeemable = _kvp.Value.NonRedeemableSpent;

                      // Same first-number pricing as the redeemable case, applied to
                      // non-redeemable spend.
                      if (_draw.UseFirstNumberPrice
                          && IsFirstTicket(_draw.DrawId, Card.AccountId, _kvp.Key)
                          && _total_non_redeemable >= _draw.FirstNumberPrice)
                      {
                        _kvp.Value.NumNumbers = 1;
                        _total_non_redeemable -= _draw.FirstNumberPrice;
                        _draw.UseFirstNumberPrice = false; // Only once!
                      }
                      _kvp.Value.NumNumbers += (Int64)((decimal)_total_non_redeemable / _draw.NumberPrice);
                    }
                    break;

                  case DrawType.BY_TOTAL_SPENT:
                    foreach (KeyValuePair<DateTime, NumbersPerDay> _kvp in _dic_NumbersPerDay)
                    {
                      _kvp.Value.NumNumbers = (Int64)((decimal)_kvp.Value.TotalSpent / _draw.NumberPrice);
                    }
                    break;

                  case DrawType.BY_TITO_TOTAL_COIN:
                    Currency _total_coin;
                    foreach (KeyValuePair<DateTime, NumbersPerDay> _kvp in _dic_NumbersPerDay)
                    {
                      _total_coin = _kvp.Value.TotalSpent;

                      // Same first-number pricing, applied to total spend.
                      if (_draw.UseFirstNumberPrice
                          && IsFirstTicket(_draw.DrawId, Card.AccountId, _kvp.Key)
                          && _total_coin >= _draw.FirstNumberPrice)
                      {
                        _kvp.Value.NumNumbers = 1;
                        _total_coin -= _draw.FirstNumberPrice;
                        _draw.UseFirstNumberPrice = false; // Only once!
                      }
                      _kvp.Value.NumNumbers += (Int64)((decimal)_total_coin / _draw.NumberPrice);
                    }
                    break;

                  case DrawType.BY_TITO_POINTS:
                    Currency _total_points;
                    foreach (KeyValuePair<DateTime, NumbersPerDay> _kvp in _dic_NumbersPerDay)
                    {
                      _total_points = _kvp.Value.AwardedPoints;

                      // Same first-number pricing, applied to points awarded, with NumberPrice
                      // read as a points price.
                      if (_draw.UseFirstNumberPrice
                          && IsFirstTicket(_draw.DrawId, Card.AccountId, _kvp.Key)
                          && _total_points >= _draw.FirstNumberPrice)
                      {
                        _kvp.Value.NumNumbers = 1;
                        _total_points -= _draw.FirstNumberPrice;
                        _draw.UseFirstNumberPrice = false; // Only once!
                      }

                      _kvp.Value.NumNumbers += (Int64)((decimal)_total_points / _draw.NumberPrice);
                    }
                    break;
                }

                DrawNumbers _dn;

                // Assign Numbers
                foreach (KeyValuePair<DateTime, NumbersPerDay> _kvp in _dic_NumbersPerDay)
                {
                  DateTime _awarded_date;
                  long _ticket_index;
                  long _total_numbers;
                  Int64 _total_numbers_per_points;
                  Int64 _voucher_count;

                  _awarded_date = _kvp.Key;
                  // Numbers already awarded on this draw and day, less the part bought with
                  // points, are what the activity-based count has already paid out. Example: 10
                  // earned today, 7 held of which 2 by points, gives 10 - 5 = 5 new numbers.
                  _ticket_index = _awarded_numbers.TotalNumbers(_draw.DrawId, _awarded_date);
                  _total_numbers = _ticket_index;
                  _total_numbers_per_points = _awarded_numbers.TotalNumbersPerPoints(_draw.DrawId, _awarded_date);
                  _ticket_index -= _total_numbers_per_points;

                  // Clamped at zero, since a day can already hold more activity-based numbers than
                  // the current totals earn.
                  _kvp.Value.NumNumbers = Math.Max(0, _kvp.Value.NumNumbers - _ticket_index);

                  // Limit per day and player
                  if (_draw.LimitPerDayAndPlayer < Int32.MaxValue)
                  {
                    // Exceeded the limit, so there isn't more numbers to assign.
                    if (_total_numbers >= _draw.LimitPerDayAndPlayer)
                    {
                      _kvp.Value.NumNumbers = 0;
                    }
                    else
                    {
                      _kvp.Value.NumNumbers = Math.Min(_kvp.Value.NumNumbers, _draw.LimitPerDayAndPlayer - _total_numbers);
                    }
                  }

                  // Store the real amount of numbers awarded.
                  _total_numbers += _kvp.Value.NumNumbers;
                  _kvp.Value.RealNumbers = _kvp.Value.NumNumbers;
                  // RealNumbers keeps the count earned after the daily limit, while the pending
                  // count is further capped by MaxNumbersAvailable; only the pending count is
                  // turned into tickets.
                  _kvp.Value.NumNumbers = Math.Min(_kvp.Value.NumNumbers, _draw.MaxNumbersAvailable);          // Pending
                  _total_numbers_per_points = _awarded_numbers.TotalNumbersPerPoints(_draw.DrawId, _awarded_date);

                  // Updates the entry when the account already has one for this draw and day,
                  // otherwise adds one, so the reported list shows every evaluated day, including
                  // those awarding zero.
                  if (_awarded_numbers.Contains(_draw, _awarded_date))
                  {
                    _awarded_numbers.Update(_draw, _awarded_date, _kvp.Value.NumNumbers, _kvp.Value.RealNumbers, _total_numbers, _total_numbers_per_points);
                  }
                  else
                  {
                    _awarded_numbers.Add(new DrawNumbers(_draw, _awarded_date, _kvp.Value.NumNumbers, _kvp.Value.RealNumbers, _total_numbers, _total_numbers_per_points));
                  }

                  // We don't assign numbers
                  if (_kvp.Value.NumNumbers == 0)
                  {
                    continue;
                  }

                  // Same even split into voucher-sized chunks as in the points path; 25 numbers at
                  // 10 per voucher become chunks of 8, 8 and 9.
                  while (_kvp.Value.NumNumbers > 0)
                  {
                    _voucher_count = (_kvp.Value.NumNumbers + _draw.MaxNumbersPerVoucher - 1) / _draw.MaxNumbersPerVoucher;
                    Int64 _ticket_num;

                    _ticket_num = _kvp.Value.NumNumbers / _voucher_count;

                    _dn = new DrawNumbers(_draw, _awarded_date, _ticket_num, _ticket_num, _total_numbers, 0);
                    _drawnumber_list.Add(_dn);

                    _kvp.Value.NumNumbers -= _ticket_num;
                  }

                }  // foreach (KeyValuePair<DateTime, NumbersPerDay> _kvp in _dic_NumbersPerDay) 
            }
            // Account draw numbers
            AwardedNumbersPerDraw = _awarded_numbers.GroupByDraw();

            // We don't assign numbers
            if (OnlyCheck)
            {
              // Check mode ends after filling the awarded list; no operation, ticket or voucher is
              // written.
              return true;
            }

            // Nothing to assign
            if (_drawnumber_list.Count == 0)
            {
              // No operation row is inserted when there are no chunks, so OperationId stays zero
              // in that case.
              return true;
            }

            // Insert OPERATION
            Operations.DB_InsertOperation(OperationCode.DRAW_TICKET, Card.AccountId, SessionId, 0, 0, 0, 0, 0, 0, String.Empty, out OperationId, _sql_trx);

            Int32 _max_tickets_per_op;


            // Set max tickets per operation
            _max_tickets_per_op = GeneralParam.GetInt32("Cashier.DrawTicket", "MaxTicketsPerOperation", DEFAULT_MAX_TICKETS_PER_OPERATION);
            _max_tickets_per_op = Math.Min(_max_tickets_per_op, DEFAULT_MAX_TICKETS_PER_OPERATION);          

            // Get the playsession id
            Int64 _play_session_id;
            _play_session_id = Card.GetCurrentOrLastPlaySessionId();

            // Now, assign  numbers
            foreach (DrawNumbers _draw_number in _drawnumber_list)
            {
              DrawTicket _ticket;

              _ticket = null;
              
              // Added OperationId and PlaySessionId
              if (!CreateTicket(_draw_number.Draw, _draw_number.AwardedDay, (int)_draw_number.PendingNumbers, Card, false, OperationId, IsAutoPrintDraw, _play_session_id, ref _ticket, _sql_trx))
              {
                Log.Error(String.Format("CommonGenerateTickets() ==> CreateTicket(). OperationId: {0}; AccountId: {1} ", OperationId, Card.AccountId));
                return false;
              }

              if (_ticket.CreationCode == DrawTicketLogic.GetTicketCodes.OK)
              {
                DrawTicketsList.Add(_ticket);
              }

              // Once the cap is reached, the remaining chunks get no ticket in this call, although
              // AwardedNumbersPerDraw already lists them.
              if ( DrawTicketsList.Count >= _max_tickets_per_op )
              {
                  break;
              }

            } // foreach (DrawNumbers _draw_number 
            // Commits the locally opened transaction; the ticket, voucher and operation writes
            // above went through the caller's SqlTrx.
            DbTrx.Commit();
          } // using (DB_TRX DbTrx...
        }
        catch (Exception _ex)
        {
          Log.Exception(_ex);

          // On an exception the awarded list is emptied so the false result is not paired with
          // partial numbers.
          AwardedNumbersPerDraw = new DrawNumberList();
          return false;
        }
        return true;

      }
      
      /// <summary>
      /// For each draw with an enabled level table, overwrites NumberPrice with the first row whose
      /// level matches the card level and whose price is positive; other draws keep their price.
      /// The draw objects in the list are changed in place.
      /// </summary>
      private static void SetNumberPrice(List<DrawTicket> draws, CardData cardData)
      {
        foreach (DrawTicket _draw in draws)
        {
          if (_draw.LevelsRequeriment != null && _draw.LevelsRequeriment.Enabled)
          {
            foreach (DataRow _row in _draw.LevelsRequeriment.Values.Rows)
            {
              // The level table is read by position: column 0 holds the level as an int and column
              // 1 the price.
              if (cardData.PlayerTracking.CardLevel == (int)_row[0] && Convert.ToDecimal(_row[1]) > 0)
              {
                _draw.NumberPrice = Convert.ToDecimal(_row[1]);
                break;
              }
            }
          }
        }
      }

      // If the draws have filter levels we only use the draw with the same level like card level
      private static List<DrawTicket> OnlyDrawsWithLevelEqualToCardLevel(List<DrawTicket> draws, Int32 cardLevel)
      {
        // A card level of 0 bypasses the filter and keeps every draw, including those whose level
        // table has no entry for level 0.
        if (cardLevel == 0)
        {
          return draws;
        }

        List<DrawTicket> _result = new List<DrawTicket>();
        foreach (DrawTicket _draw in draws)
        {
          // We only take the draws that they are active for the card level
          if (_draw.LevelsRequeriment != null && _draw.LevelsRequeriment.Enabled)
          {
            foreach (DataRow _row in _draw.LevelsRequeriment.Values.Rows)
            {
              if (cardLevel == (int)_row[0] && Convert.ToDecimal(_row[1]) > 0)
              {
                _result.Add(_draw);
                break;
              }
            }
          }
          else
          {
            _result.Add(_draw);
          }
        }

        return _result;
      }

      /// <summary>
      /// Reports whether the account has no ticket for the draw created at or before Date. It runs
      /// in its own local transaction, not the caller's, so tickets inserted in an uncommitted
      /// caller transaction may not be seen. If the query throws, the count stays zero and true is
      /// returned.
      /// </summary>
      private static Boolean IsFirstTicket(Int64 DrawId,
                                           Int64 AccountId,
                                           DateTime Date)
      {
        StringBuilder _db_sb;
        Int32 _ticket_count;

        _ticket_count = 0;

        _db_sb = new StringBuilder();
        _db_sb.AppendLine("SELECT COUNT(*)                                   ");
        // The index hint forces IX_draw_id for the count.
        _db_sb.AppendLine("FROM DRAW_TICKETS WITH (INDEX (IX_draw_id) )      ");
        _db_sb.AppendLine("WHERE DT_DRAW_ID = @pDrawID                       ");
        _db_sb.AppendLine("  AND DT_ACCOUNT_ID = @pAccountID                 ");
        _db_sb.AppendLine("  AND DT_CREATED <= @pDate                        ");

        try
        {
          using (DB_TRX _trx = new DB_TRX())
          {
            using (SqlCommand _cmd = new SqlCommand(_db_sb.ToString(), _trx.SqlConnection, _trx.SqlTransaction))
            {
              _cmd.Parameters.Add("@pDrawID", SqlDbType.BigInt).Value = DrawId;
              _cmd.Parameters.Add("@pAccountID", SqlDbType.BigInt).Value = AccountId;
              _cmd.Parameters.Add("@pDate", SqlDbType.DateTime).Value = Date;

              _ticket_count = (Int32)_cmd.ExecuteScalar();
            }
          }
        }
        catch (Exception _ex)
        {
          Log.Exception(_ex);
        }

        return (_ticket_count == 0);
      }

      /// <summary>
      /// Sums each play row whose provider, upper-cased, is in the draw's provider list into the
      /// entry for the opening day of the session's finish time. Each amount is weighted by the
      /// offer factor for the gender and the session's start and finish: a factor of 2 turns 100
      /// played into 200. A null provider value would fail the string cast.
      /// </summary>
      private static void GetDrawParameters(Int32 AccountGender,
                                            ProviderList ProviderList,
                                            DrawOfferList DrawOfferList,
                                            DataTable ParamsByProvider,
                                            out Dictionary<DateTime, NumbersPerDay> DicNumbersPerDay)
      {
        DicNumbersPerDay = new Dictionary<DateTime, NumbersPerDay>();

        foreach (DataRow _dr in ParamsByProvider.Rows)
        {
          String _provider_id;
          decimal _factor;
          DateTime _date_day;
          NumbersPerDay _numbers_day;

          _provider_id = (String)_dr["TE_PROVIDER_ID"];
          if (ProviderList.Contains(_provider_id.ToUpper()))
          {
            _factor = DrawOfferList.GetFactor(AccountGender, (DateTime)_dr["STARTED"], (DateTime)_dr["FINISHED"]);
            _date_day = Misc.Opening((DateTime)_dr["FINISHED"]);

            if (DicNumbersPerDay.ContainsKey(_date_day))
            {
              _numbers_day = DicNumbersPerDay[_date_day];
            }
            else
            {
              _numbers_day = new NumbersPerDay();
            }

            _numbers_day.TotalPlayed = _numbers_day.TotalPlayed + _factor * (decimal)_dr["TOTAL_PLAYED"];
            _numbers_day.RedeemablePlayed = _numbers_day.RedeemablePlayed + _factor * (decimal)_dr["REDEEMABLE_PLAYED"];

            _numbers_day.TotalSpent = _numbers_day.TotalSpent + _factor * (decimal)_dr["TOTAL_SPENT"];
            _numbers_day.RedeemableSpent = _numbers_day.RedeemableSpent + _factor * (decimal)_dr["REDEEMABLE_SPENT"];
            _numbers_day.NonRedeemableSpent = _numbers_day.NonRedeemableSpent + _factor * (decimal)_dr["NON_REDEEMABLE_SPENT"];

            _numbers_day.AwardedPoints = _numbers_day.AwardedPoints + _factor * (decimal)_dr["AWARDED_POINTS"];
            DicNumbersPerDay[_date_day] = _numbers_day;

          } // if providerlist
        } // foreach _dr
      }

      /// <summary>
      /// Sums the same per-provider amounts without any offer factor, keyed by the opening day of
      /// the session start rather than its finish. The offer is instead written into each cash-in
      /// row's OFFER column, which the BY_CASH_IN branch reads, so this must run before that branch
      /// for each draw.
      /// </summary>
      private static void GetDrawParametersByCashIn(Int32 AccountGender,
                                                    ProviderList ProviderList,
                                                    DrawOfferList DrawOfferList,
                                                    DataTable ParamsByProvider,
                                                    DataTable AllCashIn,
                                                    out Dictionary<DateTime, NumbersPerDay> DicNumbersPerDay)
      {
        DicNumbersPerDay = new Dictionary<DateTime, NumbersPerDay>();

        foreach (DataRow _dr in ParamsByProvider.Rows)
        {
          String _provider_id;
          DateTime _date_day;
          NumbersPerDay _numbers_day;

          _provider_id = (String)_dr["TE_PROVIDER_ID"];
          if (ProviderList.Contains(_provider_id.ToUpper()))
          {
            _date_day = Misc.Opening((DateTime)_dr["STARTED"]);

            if (DicNumbersPerDay.ContainsKey(_date_day))
            {
              _numbers_day = DicNumbersPerDay[_date_day];
            }
            else
            {
              _numbers_day = new NumbersPerDay();
            }

            _numbers_day.TotalPlayed = _numbers_day.TotalPlayed + (decimal)_dr["TOTAL_PLAYED"];
            _numbers_day.RedeemablePlayed = _numbers_day.RedeemablePlayed + (decimal)_dr["REDEEMABLE_PLAYED"];

            _numbers_day.TotalSpent = _numbers_day.TotalSpent + (decimal)_dr["TOTAL_SPENT"];
            _numbers_day.RedeemableSpent = _numbers_day.RedeemableSpent + (decimal)_dr["REDEEMABLE_SPENT"];
            _numbers_day.NonRedeemableSpent = _numbers_day.NonRedeemableSpent + (decimal)_dr["NON_REDEEMABLE_SPENT"];

            _numbers_day.AwardedPoints = _numbers_day.AwardedPoints + (decimal)_dr["AWARDED_POINTS"];
            DicNumbersPerDay[_date_day] = _numbers_day;

          } // if providerlist
        } // foreach _dr

        // Calculate the offer to all cashin
        foreach (DataRow _dr in AllCashIn.Rows)
        {
          decimal _factor;
          // The cash-in time is passed as both ends of the interval, so the factor is the one in
          // force at that moment.
          _factor = DrawOfferList.GetFactor(AccountGender, (DateTime)_dr["DATETIME"], (DateTime)_dr["DATETIME"]);
          _dr["OFFER"] = _factor;
        }
      }

      /// <summary>
      /// Loads the data every activity-based draw type needs: per-provider spending since the
      /// lookback start, play sessions the stored procedure sets aside, and all cash-ins since the
      /// same start. With OnlyCheck false each set-aside session is logged and raised as a cashier
      /// alarm; a failed alarm registration returns false. Any exception is logged and returns
      /// false.
      /// </summary>
      public static Boolean GetSpentGroupByProviderHour(Int64 AccountId, 
                                                Boolean OnlyCheck, 
                                                out DataTable ParamsByProvider, 
                                                out DataTable AllCashIn,
                                                SqlTransaction SqlTrx)
      {
        ParamsByProvider = new DataTable("PARAMS_BY_PROVIDER");
        AllCashIn = new DataTable("CASH_IN");

        StringBuilder _sb = new StringBuilder();

        Int32 _ini_hours;
        DateTime _today_opening;
        DataSet _ds;
        DataTable _dt_bad_play_sesions;
        
        _ds = new DataSet();
        _dt_bad_play_sesions = new DataTable("WRONG_PLAY_SESIONS");

        try
        {
          _ini_hours = GeneralParam.GetInt32("Cashier", "Draws.HoursBeforeTodayOpening");

          // The lookback start is the opening of the moment the configured number of hours before
          // today's opening; the same start is used for the cash-in query below, so both tables
          // cover the same period.
          _today_opening = Misc.Opening(Misc.TodayOpening().AddHours(-_ini_hours));

          _sb.AppendLine("EXECUTE GetSpentGroupByTerminal");
          _sb.AppendLine("        @pAccountId");
          _sb.AppendLine("       ,@pLowerLimitDatetime");
          _sb.AppendLine("       ,@pPlaySessionOpened");

          using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
          {
            _cmd.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = AccountId;
            _cmd.Parameters.Add("@pLowerLimitDatetime", SqlDbType.DateTime).Value = _today_opening;
            // Passed as 0, the same value GetGroupByOperations uses for an open play session.
            _cmd.Parameters.Add("@pPlaySessionOpened", SqlDbType.Int).Value = 0;

            using (SqlDataAdapter _da = new SqlDataAdapter(_cmd))
            {
              // The procedure returns two result sets: first the per-provider totals, then the
              // sessions excluded from number calculation; the initially created empty tables are
              // replaced.
              _da.Fill(_ds);
              ParamsByProvider = _ds.Tables[0];
              _dt_bad_play_sesions = _ds.Tables[1];
            }

            StringBuilder _sb_Msg;
            Int64 _terminal_id = 0;
            string _terminal_name = "";
            string _user = "";
            string _app = "";

            _app = string.Empty;
            _terminal_id = CommonCashierInformation.TerminalId;
            _terminal_name = CommonCashierInformation.TerminalName;
            _user = CommonCashierInformation.UserName;
            // The alarm source text combines terminal name and user, both taken from the current
            // cashier context.
            _app = _terminal_name + "@" + _user;

            if (!OnlyCheck)
            {
              foreach (DataRow _dr in _dt_bad_play_sesions.Rows)
              {
                _sb_Msg = new StringBuilder();

                // The message is built by plain text replacement of the @p0 marker, not by SQL
                // parameters; the resource string supplies the heading.
                _sb_Msg.AppendLine(Resource.String("STR_PLAY_SESSION_DISCARDED_TO_GIVE_DRAW_NUMBERS").Replace("@p0", _dr["PS_PLAY_SESSION_ID"].ToString()));
                _sb_Msg.AppendLine("   Account id:            @p0".Replace("@p0", _dr["PS_ACCOUNT_ID"].ToString()));
                _sb_Msg.AppendLine("   Provider:              @p0".Replace("@p0", _dr["TE_PROVIDER_ID"].ToString()));
                _sb_Msg.AppendLine("   Terminal id:           @p0".Replace("@p0", _dr["TE_TERMINAL_ID"].ToString()));
                _sb_Msg.AppendLine("   Play session star:     @p0".Replace("@p0", _dr["PS_STARTED"].ToString()));
                _sb_Msg.AppendLine("   Play session finish:   @p0".Replace("@p0", _dr["PS_FINISHED"].ToString()));
                _sb_Msg.AppendLine("   Total played:          @p0".Replace("@p0", _dr["TOTAL_PLAYED"].ToString()));
                _sb_Msg.AppendLine("   Redeemable played:     @p0".Replace("@p0", _dr["REDEEMABLE_PLAYED"].ToString()));
                _sb_Msg.AppendLine("   Total spent:           @p0".Replace("@p0", _dr["TOTAL_SPENT"].ToString()));
                _sb_Msg.AppendLine("   Redeemable spent:      @p0".Replace("@p0", _dr["REDEEMABLE_SPENT"].ToString()));
                _sb_Msg.AppendLine("   Non Redeemable spent:  @p0".Replace("@p0", _dr["NON_REDEEMABLE_SPENT"].ToString()));
                _sb_Msg.AppendLine("   Awarded points:        @p0".Replace("@p0", _dr["AWARDED_POINTS"].ToString()));
                _sb_Msg.AppendLine("   Initial balance:       @p0".Replace("@p0", _dr["PS_INITIAL_BALANCE"].ToString()));
                _sb_Msg.AppendLine("   Final balance:         @p0".Replace("@p0", _dr["PS_FINAL_BALANCE"].ToString()));
                _sb_Msg.AppendLine("   Won amount:            @p0".Replace("@p0", _dr["PS_WON_AMOUNT"].ToString()));
                _sb_Msg.AppendLine("   Played count:          @p0".Replace("@p0", _dr["PS_PLAYED_COUNT"].ToString()));

                // Unbalance and average bet are included only when positive, keeping the message
                // short for ordinary sessions.
                if ((decimal)_dr["UNBALANCE"] > 0)
                {
                  _sb_Msg.AppendLine("   Unbalance:           @p0".Replace("@p0", _dr["UNBALANCE"].ToString()));
                }

                if ((decimal)_dr["AVG_BET"] > 0)
                {
                  _sb_Msg.AppendLine("   Avg bet:             @p0".Replace("@p0", _dr["AVG_BET"].ToString()));
                }

                Log.Warning(_sb_Msg.ToString());
                // Alarms are written in the same transaction as the rest of the calculation, so
                // they commit or roll back with it.
                if (!Alarm.Register(AlarmSourceCode.Cashier,
                                      _terminal_id,
                                      _app,
                                      262162u,
                                      _sb_Msg.ToString(),
                                      AlarmSeverity.Warning,
                                      DateTime.MinValue,
                                      SqlTrx))
                {
                  return false;
                }
              }
            }


            // Cash-ins since the lookback start; their OFFER column is filled later per draw by
            // GetDrawParametersByCashIn.
            Accounts.GetCashInFromDate(AccountId, _today_opening, out AllCashIn, SqlTrx);

            return true;

          } // using SqlCommand
        }
        catch (Exception _ex)
        {
          Log.Exception(_ex);
          return false;
        }
      }




      /// <summary>
      /// Overload without the auto-print flag; tickets created through it never get
      /// DT_AUTO_PRINT_STATUS set.
      /// </summary>
      public static Boolean CreateTicket(DrawTicket Draw, 
                                  DateTime AwardedDay,
                                  Int32 NumNumbers, 
                                  CardData Card, 
                                  Boolean PerPoints,
                                  Int64 OperationId,
                                  Int64 PlaySessionId,
                                  ref DrawTicket DrawTicket,
                                  SqlTransaction SqlTrx)
      {
        return CreateTicket(Draw, AwardedDay, NumNumbers, Card, PerPoints, OperationId, false, PlaySessionId, ref DrawTicket, SqlTrx);
      }

      /// <summary>
      /// Creates one ticket for NumNumbers consecutive numbers in SqlTrx: it advances the draw's
      /// last-number counter, reads back the new value to get the range, checks it against
      /// DR_MAX_NUMBER, inserts the DRAW_TICKETS row, then generates and saves the voucher.
      /// CreationCode is set before each stage, so after a false return it names the failed stage;
      /// it becomes OK only just before returning true. Earlier writes are left in SqlTrx on
      /// failure.
      /// </summary>
      public static Boolean CreateTicket(DrawTicket Draw, 
                                  DateTime AwardedDay,
                                  Int32 NumNumbers, 
                                  CardData Card, 
                                  Boolean PerPoints, 
                                  Int64 OperationId,
                                  Boolean AutoPendingPrint,
                                  Int64 PlaySessionId,
                                  ref DrawTicket DrawTicket,
                                  SqlTransaction SqlTrx)
      {
        StringBuilder _sb;
        Int64 _max_number;

        // A new DrawTicket replaces whatever the caller passed by ref, so a failed call still
        // returns an object whose CreationCode can be checked.
        DrawTicket = new DrawTicket();
        
        DrawTicket.CreationCode = DrawTicketLogic.GetTicketCodes.ERROR;
        DrawTicket.CreationDate = WELVOLIA.Common.WGDB.Now;
        DrawTicket.DrawId = Draw.DrawId;
        DrawTicket.DrawType = Draw.DrawType;
        DrawTicket.AccountId = Card.AccountId;
        DrawTicket.FirstDrawNum = 0;
        DrawTicket.LastDrawNum = 0;
        DrawTicket.HolderName = Card.PlayerTracking.HolderName;
        DrawTicket.TrackData = Card.TrackData;
        DrawTicket.DrawName = Draw.DrawName;
        DrawTicket.Card = Card;
        DrawTicket.LimitPerDayAndPlayer = Draw.LimitPerDayAndPlayer;
        DrawTicket.MaxNumber = Draw.MaxNumber;
        DrawTicket.Detail1 = Draw.Detail1;
        DrawTicket.Detail2 = Draw.Detail2;
        DrawTicket.Detail3 = Draw.Detail3;
        DrawTicket.Footer = Draw.Footer;
        DrawTicket.Header = Draw.Header;
        DrawTicket.HasBingoFormat = Draw.HasBingoFormat;
        // Draw type document
        DrawTicket.TypeDocument = Draw.TypeDocument;
        DrawTicket.FirstDocument = Draw.FirstDocument;

        //   - Update DRAWS.DR_LAST_NUMBER
        //   - Get the new. DRAW.DR_LAST_NUMBER
        //   - Get the number range from DrawTicket.FirstDrawNum
        //   - Insert Ticker in DRAW_TICKETS

        try
        {
          DrawTicket.CreationCode = DrawTicketLogic.GetTicketCodes.LAST_NUMBER_ERROR;
          SqlParameter _output_ticket_number;

          try
          {
            #region last number

            _sb = new StringBuilder();
            _sb.AppendLine("UPDATE   DRAWS ");
            // A counter of -1 means no number issued yet, so the range starts at
            // DR_INITIAL_NUMBER. Example: initial 1000, counter -1 and 8 numbers give 999 + 8 =
            // 1007; a later call for 5 gives 1012.
            _sb.AppendLine("   SET   DR_LAST_NUMBER = CASE WHEN DR_LAST_NUMBER = -1 ");
            _sb.AppendLine("                               THEN DR_INITIAL_NUMBER - 1 ");
            _sb.AppendLine("                               ELSE DR_LAST_NUMBER END + @NumNumbers ");
            _sb.AppendLine(" WHERE   DR_ID          = @DrawId ");

            using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
            {
              _cmd.Parameters.Add("@NumNumbers", SqlDbType.BigInt).Value = NumNumbers;
              _cmd.Parameters.Add("@DrawId", SqlDbType.BigInt).Value = DrawTicket.DrawId;

              // Exactly one DRAWS row must change; zero rows means the draw id is unknown.
              if (_cmd.ExecuteNonQuery() != 1)
              {
                Log.Error("CreateTicket. Cannot update DRAWS.DR_LAST_NUMBER with ID + " + DrawTicket.DrawId + " .");

                return false;
              }
            }
            #endregion
          }
          catch (Exception _ex)
          {
            Log.Exception(_ex);

            return false;
          }

          DrawTicket.CreationCode = DrawTicketLogic.GetTicketCodes.NUMBERS_ERROR;
          _max_number = Int64.MaxValue;

          try
          {
            _sb = new StringBuilder();
            _sb.AppendLine("SELECT   DR_MAX_NUMBER ");
            _sb.AppendLine("       , DR_LAST_NUMBER ");
            _sb.AppendLine("  FROM   DRAWS ");
            _sb.AppendLine(" WHERE   DR_ID = @DrawId ");

            // Read back after the update in the same transaction, so the range reflects this
            // update. Example: counter 1007 for 8 numbers gives the range 1000 to 1007.
            using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
            {
              _cmd.Parameters.Add("@DrawId", SqlDbType.BigInt).Value = DrawTicket.DrawId;

              using (SqlDataReader _reader = _cmd.ExecuteReader())
              {
                if (_reader.Read())
                {
                  _max_number = _reader.GetInt64(0);
                  DrawTicket.LastDrawNum = _reader.GetInt64(1);
                  DrawTicket.FirstDrawNum = DrawTicket.LastDrawNum - NumNumbers + 1;
                }
              }
            }
          }
          catch (Exception _ex)
          {
            Log.Exception(_ex);

            return false;
          }

          // The counter has already been advanced in SqlTrx when this check fails.
          if (DrawTicket.LastDrawNum > _max_number)
          {
            DrawTicket.CreationCode = DrawTicketLogic.GetTicketCodes.DRAW_MAX_REACHED;

            return false;
          }

          DrawTicket.CreationCode = DrawTicketLogic.GetTicketCodes.TICKET_ERROR;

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

            // The auto-print column and its value are added together only for auto-print tickets;
            // the @AutoPrintStatus parameter is always supplied and goes unused otherwise.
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

            if (AutoPendingPrint)
            {
              _sb.AppendLine("                         , @AutoPrintStatus      ");
            }

            _sb.AppendLine("                           )                       ");
            // SCOPE_IDENTITY returns the identity generated by this INSERT in this scope, which
            // becomes the ticket number through the output parameter.
            _sb.AppendLine("   SET       @TicketNumber = SCOPE_IDENTITY()      ");

            using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
            {
              _cmd.Parameters.Add("@CreationDate", SqlDbType.DateTime).Value = DrawTicket.CreationDate;
              _cmd.Parameters.Add("@DrawId", SqlDbType.BigInt).Value = DrawTicket.DrawId;
              _cmd.Parameters.Add("@AccountId", SqlDbType.BigInt).Value = DrawTicket.AccountId;
              _cmd.Parameters.Add("@FirstNumber", SqlDbType.BigInt).Value = DrawTicket.FirstDrawNum;
              _cmd.Parameters.Add("@LastNumber", SqlDbType.BigInt).Value = DrawTicket.LastDrawNum;
              _cmd.Parameters.Add("@PerPoints", SqlDbType.Bit).Value = PerPoints;
              _cmd.Parameters.Add("@AwardedDay", SqlDbType.DateTime).Value = AwardedDay;
              _cmd.Parameters.Add("@AutoPrintStatus", SqlDbType.TinyInt).Value = AutoPrintDrawTickets.AutoPrintDrawTicketStatus.PendingPrint;
              _cmd.Parameters.Add("@PlaySessionId", SqlDbType.BigInt).Value = PlaySessionId;

              _output_ticket_number = _cmd.Parameters.Add("@TicketNumber", SqlDbType.BigInt);
              _output_ticket_number.Direction = ParameterDirection.Output;

              // Any row count other than one is treated as a failed insert.
              if (_cmd.ExecuteNonQuery() != 1)
              {
                Log.Error("DrawTickets. DRAW_TICKETS cannot be inserted");

                return false;
              }
            }
          }
          catch (Exception _ex)
          {
            Log.Exception(_ex);

            return false;
          }

          DrawTicket.TicketNumber = (Int64)_output_ticket_number.Value;

          // The voucher needs the ticket number just assigned, so it is generated only after the
          // insert.
          if (!DrawTicketLogic.VoucherGeneration(DrawTicket, SqlTrx))
          {
            Log.Error("CreateTicket()==> VoucherGeneration(). TicketNumber:  + " + DrawTicket.TicketNumber + " .");

            return false;
          }

          // The voucher is saved under the caller's OperationId, which is zero when the points
          // path passes none.
          if (!DrawTicket.Voucher.Save(OperationId, SqlTrx))
          {
            Log.Error("CreateTicket()==> Voucher.Save(). OperationId:  + " + OperationId + " .");

            return false;
          }

          // Save the voucher to recover it in a re-print.
          if (!DrawTicketLogic.SaveVoucherId(DrawTicket, SqlTrx))
          {
            Log.Error("CreateTicket()==> Voucher.SaveVoucherId(). OperationId:  + " + OperationId + " .");

            return false;
          }

          DrawTicket.CreationCode = DrawTicketLogic.GetTicketCodes.OK;

          return true;
        }
        catch (Exception _ex)
        {
          Log.Exception(_ex);
        }

        return false;
      }  // CreateTicket

      /// <summary>
      /// Builds the per-recharge history used by cash-in-after-the-fact draws: qualifying cash-ins
      /// since the lookback start, each followed by the play and net spend of later closed sessions
      /// from the draw's providers until the next cash-in. It reads in its own local transaction,
      /// not the caller's. Columns of the result are RECHARGE, PLAYED, SPENT and DATETIME.
      /// </summary>
      public static DataTable GetGroupByOperations(Int64 CardId, DrawTicket Draw)
      {
        DataTable _Dt = new DataTable();
        StringBuilder _sb = new StringBuilder();

        _sb.AppendLine(" SELECT * FROM ( ");
        _sb.AppendLine(" SELECT   PS_FINISHED [DATETIME] ");
        _sb.AppendLine("        , 0 RECHARGE ");
        _sb.AppendLine("        , PS_PLAYED_AMOUNT PLAYED ");
        // Spend per session is played minus won, floored at zero, so a winning session adds
        // nothing to SPENT.
        _sb.AppendLine("        , CASE WHEN PS_PLAYED_AMOUNT > PS_WON_AMOUNT THEN PS_PLAYED_AMOUNT - PS_WON_AMOUNT ELSE 0 END SPENT ");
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
        _sb.AppendLine("        , NULL PROVIDER ");
        _sb.AppendLine("        , @TYPE_RECHARGE [TYPE] ");
        _sb.AppendLine("   FROM   ACCOUNT_OPERATIONS ");
        _sb.AppendLine("  WHERE   AO_ACCOUNT_ID = @ACCOUNT_ID ");
        _sb.AppendLine("    AND   AO_DATETIME  >= @INI_DATE ");
        // Only cash-in operations with these operation codes and no undo status are counted as
        // recharges.
        _sb.AppendLine("    AND   AO_CODE      IN ( @pOpCashIn, @pOpCashInPromo, @pMBCashIn, @pMBCashInPromo, @pNACashIn, @pNACashInPromo ) ");
        _sb.AppendLine("    AND   ISNULL(AO_UNDO_STATUS, @pOperationUndoNone) = @pOperationUndoNone ");
        _sb.AppendLine("          ) AS X ");
        // Recharges below the draw's MinCashIn are dropped here, while every play row passes and
        // is filtered by provider in the loop below.
        _sb.AppendLine("  WHERE ( RECHARGE >= @MIN_RECHARGE AND [TYPE] = @TYPE_RECHARGE) ");
        _sb.AppendLine("          OR [TYPE] = @TYPE_PLAYS  ");
        _sb.AppendLine("ORDER BY [DATETIME] ");

        Int32 _ini_hours;
        DateTime _today_opening;

        using (DB_TRX _trx = new DB_TRX())
        {
          using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), _trx.SqlTransaction.Connection))
          {
            // Same lookback start as GetSpentGroupByProviderHour, so both views of the account
            // cover the same period.
            _ini_hours = GeneralParam.GetInt32("Cashier", "Draws.HoursBeforeTodayOpening");           

            _today_opening = Misc.Opening(Misc.TodayOpening().AddHours(-_ini_hours));

            _cmd.Transaction = _trx.SqlTransaction;
            _cmd.Parameters.Add("@ACCOUNT_ID", SqlDbType.BigInt).Value = CardId;
            _cmd.Parameters.Add("@INI_DATE", SqlDbType.DateTime).Value = _today_opening;
            _cmd.Parameters.Add("@pOpCashIn", SqlDbType.Int).Value = 1;
            _cmd.Parameters.Add("@pOpCashInPromo", SqlDbType.Int).Value = 3;
            _cmd.Parameters.Add("@pMBCashIn", SqlDbType.Int).Value = 4;
            _cmd.Parameters.Add("@pMBCashInPromo", SqlDbType.Int).Value = 5;
            _cmd.Parameters.Add("@pNACashIn", SqlDbType.Int).Value = 109;
            _cmd.Parameters.Add("@pNACashInPromo", SqlDbType.Int).Value = 110;
            _cmd.Parameters.Add("@MIN_RECHARGE", SqlDbType.Decimal).Value = Draw.MinCashIn;
            _cmd.Parameters.Add("@PLAYSESSIONOPENED", SqlDbType.Int).Value = 0;
            _cmd.Parameters.Add("@TYPE_RECHARGE", SqlDbType.NVarChar).Value = "R";
            _cmd.Parameters.Add("@TYPE_PLAYS", SqlDbType.NVarChar).Value = "P";
            _cmd.Parameters.Add("@pOperationUndoNone", SqlDbType.Int).Value = 0;

            using (SqlDataAdapter _da = new SqlDataAdapter(_cmd))
            {
              _da.Fill(_Dt);
            }
          }
        }

        DataTable _Tx = new DataTable();

        _Tx.Columns.Add("RECHARGE", Type.GetType("System.Decimal"));
        _Tx.Columns.Add("PLAYED", Type.GetType("System.Decimal"));
        _Tx.Columns.Add("SPENT", Type.GetType("System.Decimal"));
        _Tx.Columns.Add("DATETIME", Type.GetType("System.DateTime"));

        // preparar la salida
        DataRow _Dr = null;
        // Rows arrive ordered by time, so each recharge opens a new output row and later play rows
        // add to the most recent one. Plays before the first recharge are dropped by the row-count
        // check, and plays from providers outside the draw's list are ignored.
        foreach (DataRow _Dw in _Dt.Rows)
        {
          if ((string)_Dw["TYPE"] == "R")
          {
            _Dr = _Tx.NewRow();
            _Dr["RECHARGE"] = _Dw["RECHARGE"];
            _Dr["PLAYED"] = 0;
            _Dr["SPENT"] = 0;
            _Dr["DATETIME"] = _Dw["DATETIME"];
            _Tx.Rows.Add(_Dr);
          }

          // The provider cast is reached only for play rows, whose provider comes from the
          // terminal; recharge rows carry a null provider.
          if ((string)_Dw["TYPE"] == "P" && _Tx.Rows.Count > 0 && Draw.ProviderList.Contains(((string)_Dw["PROVIDER"]).ToUpper()))
          {
            _Dr["PLAYED"] = (decimal)_Dr["PLAYED"] + (decimal)_Dw["PLAYED"];
            _Dr["SPENT"] = (decimal)_Dr["SPENT"] + (decimal)_Dw["SPENT"];
          }
        }

        return _Tx;
      }

      /// <summary>
      /// Converts each recharge row into numbers for the opening day of its time: RECHARGE /
      /// NumberPrice whole numbers, scaled by the offer factor at that moment and capped by
      /// LimitPerOperation. A recharge counts only when no minimums are set, or when the play or
      /// spend after it reaches the percentage of MinCashIn.
      /// </summary>
      public static Dictionary<DateTime, NumbersPerDay> GetNumbersCashInPosteriori(DrawTicket Draw,
                                                                                  CardData.PlayerTrackingData Card,
                                                                                  DataTable DtTracking)
      {
        decimal _min_playedAmount;
        decimal _min_spentAmount;
        Dictionary<DateTime, NumbersPerDay> _NumbersPerDay = new Dictionary<DateTime, NumbersPerDay>();

        // The thresholds are percentages of MinCashIn, not of the recharge: MinPlayedPct 50 with
        // MinCashIn 200 requires 100 played after the recharge.
        _min_playedAmount = (decimal)Draw.MinPlayedPct * (decimal)Draw.MinCashIn / 100;
        _min_spentAmount = (decimal)Draw.MinSpentPct * (decimal)Draw.MinCashIn / 100;

        foreach (DataRow _dr in DtTracking.Rows)
        {
          DateTime _date = Misc.Opening((DateTime)_dr["DATETIME"]);
          decimal _offer = Draw.DrawOfferList.GetFactor(Card.HolderGender, (DateTime)_dr["DATETIME"], (DateTime)_dr["DATETIME"]);

          if (((decimal)Draw.MinPlayedPct == 0 && (decimal)Draw.MinSpentPct == 0) ||
              ((decimal)Draw.MinPlayedPct > 0 && (decimal)_dr["PLAYED"] >= _min_playedAmount) ||
              ((decimal)Draw.MinSpentPct > 0 && (decimal)_dr["SPENT"] >= _min_spentAmount))
          {

            NumbersPerDay _numbers_Day;

            if (_NumbersPerDay.ContainsKey(_date))
            {
              _numbers_Day = _NumbersPerDay[_date];
            }
            else
            {
              _numbers_Day = new NumbersPerDay();
            }
            Int64 _numbers;
            // Example: recharge 450 at price 100 gives 4; offer 1.5 gives 6; LimitPerOperation 5
            // cuts it to 5. Each cast truncates, so fractions are lost at both steps.
            _numbers = (Int64)((decimal)_dr["RECHARGE"] / (decimal)Draw.NumberPrice);
            _numbers = (Int64)((decimal)_numbers * _offer);

            // Limit the numbers per operation
            if (Draw.LimitPerOperation > 0)
            {
              _numbers = Math.Min(_numbers, Draw.LimitPerOperation);
            }
            // Several recharges on the same opening day add up in one entry; the daily limit is
            // applied later in CommonGenerateTickets.
            _numbers_Day.NumNumbers += _numbers;

            _NumbersPerDay[_date] = _numbers_Day;
          }
        }

        return _NumbersPerDay;
      }


    }

}
