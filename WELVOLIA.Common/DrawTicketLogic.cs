/*
 * Turns draw definitions stored in DRAWS into DrawTicket objects, prints them as card-draw
 * vouchers, and checks and stores the account flags a draw requires or excludes. The three draw
 * loaders run a no-op UPDATE with an OUTPUT clause, so each row they return is also locked for as
 * long as the transaction they run in lasts. Every column is then read by position.
 * VoucherGeneration attaches a new voucher to a loaded ticket and fills its placeholders from the
 * ticket; SaveVoucherId then writes that voucher's Id back to DRAW_TICKETS. The only shared state
 * is a static pair caching the auto-print draw id and the tick of its last refresh. Flag
 * requirements travel as DataTables: ReadDrawingFlags and GetDrawFlags read DRAWING_FLAGS,
 * SaveDrawingFlags replaces a drawing's rows, and the Check methods compare such rows with an
 * account's active flags.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using Bralavia.Vouchers.Application.VoucherBusinessLogics;
using Bralavia.Database;
using Bralavia.Utilities;
using Bralavia.Logger;
using Bralavia.Constants.Legacy;
using Bralavia.Constants.Legacy.Draws;
using Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos;
using WELVOLIA.Common.VoucherBusinessLogic.Factories;

namespace WELVOLIA.Common
{
  /// <summary>
  /// Every member is static, so all callers in the process share the cached auto-print draw below,
  /// and no connection is kept between calls.
  /// </summary>
  public class DrawTicketLogic
  {
    #region " Members "
    /// <summary>
    /// Compared with Tools.GetElapsedTicks against the last refresh tick; until this much has
    /// elapsed, the auto-print lookup reuses GlobalDrawId instead of querying DRAWS again.
    /// </summary>
    private const  Int32 DRAW_CHECK_INTERVAL = 60000; // 1 minute

    /// <summary>
    /// Draw id chosen by the most recent overlap query, written directly as that query's out
    /// argument; it is -1 before the first lookup and whenever the lookup found no auto-print draw.
    /// </summary>
    private static Int64  GlobalDrawId       = -1;
    /// <summary>
    /// Starts one full interval in the past, so the first auto-print lookup finds the interval
    /// already elapsed and queries at once.
    /// </summary>
    private static Int32  GlobalDrawTick     = Tools.GetTickCount() - DRAW_CHECK_INTERVAL;

    #endregion


    #region " Voucher Generation "

    /// <summary>
    /// Generates voucher for the given ticket.
    /// </summary>
    /// <param name="DrawTicket">Ticket to process</param>
    /// <param name="SqlTrx">SQL transaction</param>
    /// <returns>true if created, false otherwise</returns>
    public static Boolean VoucherGeneration (DrawTicket DrawTicket, SqlTransaction SqlTrx)
    {
      // Delegates with an OperationId of 0, which the overload hands unchanged to
      // VoucherCardDrawFactory.Create.
      return VoucherGeneration(0, DrawTicket, SqlTrx);
    }

    /// <summary>
    /// Builds a preview card-draw voucher for the ticket and fills its placeholders from the
    /// ticket's account, draw numbers and draw texts. The ticket is changed in place: Voucher is
    /// replaced and Header is rewritten, so a caller reusing the ticket sees both changes. The
    /// returned flag is not computed here but passed through from Voucher.AddStringNumbers, and
    /// every other step runs whatever its value. DrawTicket.Card must be set, because its
    /// VoucherAccountInfo supplies the account lines.
    /// </summary>
    public static Boolean VoucherGeneration(Int64 OperationId, DrawTicket DrawTicket, SqlTransaction SqlTrx)
    {
      Boolean _hide_border;
      Boolean _show_document_id;
      VoucherCardDrawDto _voucher_card_draw_dto;

      VoucherCardDrawFactory _business_logic;

      _business_logic = new VoucherCardDrawFactory();
      // The factory assembles the voucher data in Preview print mode on the caller's transaction,
      // and that data seeds the VoucherCardDraw built next.
      _voucher_card_draw_dto = _business_logic.Create(OperationId, Bralavia.Vouchers.Application.Common.Enums.VoucherBusinessLogic.PrintMode.Preview, SqlTrx);

      // Overwrites any voucher already on the ticket; SaveVoucherId later reads the Id of this
      // object, so it has to run after this method.
      DrawTicket.Voucher = new Bralavia.Vouchers.Application.VoucherBusinessLogics.VoucherCardDraw(_voucher_card_draw_dto, SqlTrx);

      // With the general parameter off (its default), the placeholder gets an inline CSS border of
      // 2px solid black; with it on, the placeholder becomes an empty string and no border style
      // is emitted.
      _hide_border = GeneralParam.GetBoolean("Cashier.DrawTicket", "BingoFormat.HideBorders", false);
      DrawTicket.Voucher.AddString("VOUCHER_CARD_DRAW_HIDE_BORDERS", _hide_border ? "" : "border: solid 2px black;");
      DrawTicket.Voucher.AddString("VOUCHER_CARD_ACCOUNT_ID", DrawTicket.AccountId.ToString());
      DrawTicket.Voucher.AddString("VOUCHER_CARD_CARD_ID", DrawTicket.TrackData);
      DrawTicket.Voucher.AddString("VOUCHER_CARD_ACCOUNT_NAME", DrawTicket.HolderName);


      // Whether the account block includes the holder's document id comes from general parameters
      // and defaults to false; the false and -1 arguments go to VoucherAccountInfo as they stand.
      _show_document_id = GeneralParam.GetBoolean("Cashier.DrawTicket", "ShowDocumentId", false);
      DrawTicket.Voucher.AddMultipleLineString("VOUCHER_ACCOUNT_INFO", DrawTicket.Card.VoucherAccountInfo(_show_document_id, DrawTicket, false, -1));

      DrawTicket.Voucher.AddString("VOUCHER_CARD_DRAW_TICKET_NUMBER", DrawTicket.TicketNumber.ToString());

      // AddStringNumbers receives the range FirstDrawNum..LastDrawNum, the draw's MaxNumber and
      // the bingo-format switch, and its Boolean result is kept as this method's return value.
      Boolean _is_first_printable_ticket = DrawTicket.Voucher.AddStringNumbers("VOUCHER_CARD_DRAW_NUMBERS", DrawTicket.FirstDrawNum, DrawTicket.LastDrawNum, DrawTicket.MaxNumber, DrawTicket.HasBingoFormat);

      // Only the exact spellings <br> and <BR> become @BR@: for example "Win<br>today" turns into
      // "Win@BR@today", while "<Br>" is left untouched. A null header is stored back as an empty
      // string before it reaches AddMultipleLineString.
      if (DrawTicket.Header != null)
      {
        DrawTicket.Header = DrawTicket.Header.Replace("<br>", "@BR@");
        DrawTicket.Header = DrawTicket.Header.Replace("<BR>", "@BR@");
      }
      else
      {
        DrawTicket.Header = "";
      }

      DrawTicket.Voucher.AddMultipleLineString("VOUCHER_DRAW_HEADER", DrawTicket.Header);
      // Footer and detail texts go in unchanged, without the <br> rewrite the header gets; when
      // the ticket came from one of the draw loaders they were ISNULL-ed to empty strings.
      DrawTicket.Voucher.AddMultipleLineString("VOUCHER_DRAW_FOOTER", DrawTicket.Footer);
      DrawTicket.Voucher.AddMultipleLineString("VOUCHER_CARD_DRAW_DETAIL_1", DrawTicket.Detail1);
      DrawTicket.Voucher.AddMultipleLineString("VOUCHER_CARD_DRAW_DETAIL_2", DrawTicket.Detail2);
      DrawTicket.Voucher.AddMultipleLineString("VOUCHER_CARD_DRAW_DETAIL_3", DrawTicket.Detail3);

      return _is_first_printable_ticket;
    } // VoucherGeneration

    #endregion ' Voucher Generation '

    #region " Private Methods "

    /// <summary>
    /// Saves voucher id
    /// </summary>
    /// <param name="Ticket"></param>
    /// <param name="SqlTrx"></param>
    /// <returns></returns>
    public static Boolean SaveVoucherId (DrawTicket Ticket, SqlTransaction SqlTrx)
    {
      // Links the ticket row to its printed voucher by setting DT_VOUCHER_ID to Voucher.Id on the
      // DRAW_TICKETS row whose DT_ID equals the ticket's TicketNumber. Any exception is logged and
      // turns into false, including a null SqlTrx or a ticket whose Voucher was never assigned by
      // VoucherGeneration. Nothing is rolled back here; the caller's transaction decides.
      StringBuilder _sb;

      try
      {
        _sb = new StringBuilder();
        _sb.AppendLine("UPDATE   DRAW_TICKETS ");
        _sb.AppendLine("   SET   DT_VOUCHER_ID = @VoucherId ");
        _sb.AppendLine(" WHERE   DT_ID         = @TicketId ");

        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _sql_cmd.Parameters.Add("@VoucherId", SqlDbType.BigInt).Value = Ticket.Voucher.Id;
          // The ticket number serves as the row key DT_ID here.
          _sql_cmd.Parameters.Add("@TicketId", SqlDbType.BigInt).Value = Ticket.TicketNumber;

          // Exactly one row must change. Zero rows (no such ticket) and more than one both log an
          // error and return false, though any rows already updated stay changed inside the
          // transaction.
          if (_sql_cmd.ExecuteNonQuery() != 1)
          {
            Log.Error("DrawTicket. Error updating DRAW_TICKETS.");
            return false;
          }

          return true;
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);

        return false;
      }
    } // SaveVoucherId

    #endregion

    #region " Public Methods "

    /// <summary>
    /// This function has to be called inside a Sql Transaction and Database connection.
    /// </summary>
    /// <param name="SqlTrx"></param>
    /// <returns></returns>
    public static List<DrawTicket> LockApplicableDraws(Int32 AccountLevel, Int64 DrawId, SqlTransaction SqlTrx, Boolean IsPromoBox)
    {
      // Normal load, limited to promo-box draws when IsPromoBox is set; auto-print and schedule
      // filtering are off.
      return LockApplicableDraws(AccountLevel, DrawId, false, SqlTrx, IsPromoBox, false);
    } // LockApplicableDraws

    public static List<DrawTicket> LockApplicableDraws(Int32 AccountLevel, Int64 DrawId, SqlTransaction SqlTrx)
    {
      // Same as above with the promo-box filter off as well.
      return LockApplicableDraws(AccountLevel, DrawId, false, SqlTrx, false, false);
    } // LockApplicableDraws

    /// <summary>
    /// Reads every draw row matching the filters into a new DrawTicket and returns the list. The
    /// rows are locked through a no-op UPDATE on the given transaction or, when SqlTrx is null, on
    /// a local connection and transaction. A DrawId of 0 means any draw with a positive price and
    /// one of the nine bound credit types; a nonzero DrawId selects that draw only. Failures are
    /// logged and yield an empty list, so an empty result covers both no match and an error.
    /// </summary>
    public static List<DrawTicket> LockApplicableDraws(Int32 AccountLevel, Int64 DrawId, Boolean IsAutoPrintDraw, SqlTransaction SqlTrx, Boolean IsPromoBox, Boolean HasSchedule = false)
    {
      SqlTransaction _sql_trx;
      SqlConnection _sql_conn;
      StringBuilder _sb;
      DrawTicket _draw_t;
      List<DrawTicket> _list_draw_tickets;
      String _str_level_name;
      String _str_level_points;
      Int64 _available_draw_id;
      Int32 _get_draw_id;
      Promotion.PROMOTION_BIRTHDAY_FILTER _filter;
      Promotion.PROMOTION_BIRTHDAY_FILTER _filter_aux;
      Int32 _from;
      Int32 _to;
      Promotion.PROMOTION_CREATED_ACCOUNT_FILTER _filter_created_account;
      Int32 _workingDaysIncluded;
      Int32 _yearfrom;
      Int32 _yearto;
      Int64 _draw_shots;
      
      _draw_shots = 0;
      _get_draw_id = 0;
      _sb = null;
      _list_draw_tickets = new List<DrawTicket>();
      _sql_conn = null;
      _sql_trx = null;
      _str_level_name = "";
      // The fallback keeps output ordinal 20 present and money-typed, so GetSqlMoney(20) reads 0
      // when no account level is given.
      _str_level_points = "CAST(0 AS MONEY)";
      _available_draw_id = -1;

      // The level picks the points column by name: level 3 gives DR_POINTS_LEVEL3 and the output
      // expression ISNULL(DELETED.DR_POINTS_LEVEL3, 0). A level of 0 or below keeps the fallback
      // and also skips the per-level filter added for a specific DrawId.
      if (AccountLevel > 0)
      {
        _str_level_name = "DR_POINTS_LEVEL" + AccountLevel;
        _str_level_points = "ISNULL(DELETED." + _str_level_name + ", 0)";
      }

      try
      {
        // Without a caller transaction, the method opens its own connection and transaction, and
        // the locks taken below last only for this call.
        if (SqlTrx == null)
        {
          _sql_conn = WGDB.Connection();
          _sql_trx = _sql_conn.BeginTransaction();
        }
        else
        {
          _sql_trx = SqlTrx;
        }

        // For auto-print loads the cached overlap result is fetched first. A failed lookup is only
        // logged, and the load continues with -1, which keeps the OR DR_ID branch out of the
        // query.
        if (IsAutoPrintDraw)
        {
          if (!GetAutoPrintDrawTicketWithoutOverlap(_sql_trx, out _available_draw_id))
          {
            Log.Error("Error in AutoPrintDraw ==> GetAutoPrintDrawTicketWithoutOverlap())");
          }

          // A positive id makes the filter below also admit that draw by id. This is how a draw
          // with DR_AUTO_PRINT equal to 1 can be returned, since the auto-print branch otherwise
          // needs 2 or more.
          if (_available_draw_id > 0)
          {
            _get_draw_id = 1;
          }
        }
        _sb = new StringBuilder();
        // Setting DR_LAST_NUMBER to itself changes no data but locks every matched DRAWS row until
        // the transaction ends, so concurrent loads of the same draw wait. OUTPUT DELETED returns
        // the values as they were.
        _sb.AppendLine("UPDATE   DRAWS                                     ");
        _sb.AppendLine("   SET   DR_LAST_NUMBER = DR_LAST_NUMBER           ");
        // The reader below addresses these columns only by position, from 0 for DR_ID to 45 for
        // DR_FLAG_ASSIGN_REQUIRE, so inserting, removing or reordering an output column shifts
        // every later index.
        _sb.AppendLine("OUTPUT   DELETED.DR_ID                             ");
        _sb.AppendLine("       , DELETED.DR_CREDIT_TYPE                    ");
        _sb.AppendLine("       , DELETED.DR_NUMBER_PRICE                   ");
        _sb.AppendLine("       , DELETED.DR_LIMITED                        ");
        _sb.AppendLine("       , DELETED.DR_LIMIT                          ");
        _sb.AppendLine("       , DELETED.DR_LIMIT_PER_VOUCHER              ");
        _sb.AppendLine("       , DELETED.DR_MAX_NUMBER                     ");
        _sb.AppendLine("       , ISNULL(DELETED.DR_HEADER, '')             ");
        _sb.AppendLine("       , ISNULL(DELETED.DR_FOOTER, '')             ");
        _sb.AppendLine("       , ISNULL(DELETED.DR_DETAIL1, '')            ");
        _sb.AppendLine("       , ISNULL(DELETED.DR_DETAIL2, '')            ");
        _sb.AppendLine("       , ISNULL(DELETED.DR_DETAIL3, '')            ");
        _sb.AppendLine("       , DELETED.DR_LAST_NUMBER                    ");
        _sb.AppendLine("       , ISNULL(DELETED.DR_MIN_PLAYED_PCT, 0)      ");
        _sb.AppendLine("       , ISNULL(DELETED.DR_MIN_SPENT_PCT, 0)       ");
        _sb.AppendLine("       , ISNULL(DELETED.DR_MIN_CASH_IN, 0)         ");
        _sb.AppendLine("       , DELETED.DR_INITIAL_NUMBER                 ");
        _sb.AppendLine("       , DELETED.DR_PROVIDER_LIST                  ");
        _sb.AppendLine("       , DELETED.DR_OFFER_LIST                     ");
        _sb.AppendLine("       , DELETED.DR_NAME                           ");
        // Ordinal 20 holds the level points expression or the CAST fallback, and is read as
        // NumberPoints.
        _sb.AppendLine("       , " + _str_level_points                    );
        _sb.AppendLine("       , DELETED.DR_LEVEL_FILTER                   ");
        _sb.AppendLine("       , DELETED.DR_GENDER_FILTER                  ");
        _sb.AppendLine("       , DELETED.DR_FIRST_CASH_IN_CONSTRAINED      ");
        _sb.AppendLine("       , DELETED.DR_LIMIT_PER_OPERATION            ");
        _sb.AppendLine("       , DELETED.DR_BINGO_FORMAT                   ");
        _sb.AppendLine("       , ISNULL(DELETED.DR_VIP, 0)                 ");
        _sb.AppendLine("       , ISNULL(DELETED.DR_AUTO_PRINT, 0)          ");
        _sb.AppendLine("       , ISNULL(DELETED.DR_FIRST_DOCUMENT, 0)      ");
        _sb.AppendLine("       , DELETED.DR_TYPE_DOCUMENT                  ");
        _sb.AppendLine("       , ISNULL(DELETED.DR_USE_FIRST_PRICE, 0)     ");
        _sb.AppendLine("       , ISNULL(DELETED.DR_NUMBER_FIRST_PRICE, 0)  ");
        _sb.AppendLine("       , DELETED.DR_ENTRY_LEVELS_POINTS            ");
        _sb.AppendLine("       , ISNULL(DELETED.DR_TYPE_DOCUMENT, '')      ");
        _sb.AppendLine("       , ISNULL(DELETED.DR_FIRST_DOCUMENT, 0)      ");
        _sb.AppendLine("       , DELETED.DR_STARTING_DATE                  ");
        _sb.AppendLine("       , DELETED.DR_ENDING_DATE                    ");
        _sb.AppendLine("       , DELETED.DR_OFFER_CASH_IN_CONDITION        ");
        _sb.AppendLine("       , DELETED.DR_BIRTHDAY_FILTER                ");
        _sb.AppendLine("       , DELETED.DR_ALL_ACCOUNTS                   ");
        _sb.AppendLine("       , DELETED.DR_NATIONALITY_LIST               ");
        _sb.AppendLine("       , ISNULL(DELETED.DR_CREATED_ACCOUNT_FILTER, 0) ");
        _sb.AppendLine("       , DELETED.DR_FLAG_REQUIRE                   ");
        _sb.AppendLine("       , DELETED.DR_FLAG_REQUIRE_TYPE              ");
        _sb.AppendLine("       , DELETED.DR_HAS_SCHEDULE                   ");
        // Ordinal 45 exists only in this loader; LockApplicableDrawsNoDate and GetPoSPendingDraw
        // stop at 44.
        _sb.AppendLine("       , DELETED.DR_FLAG_ASSIGN_REQUIRE            ");
        // The auto-print branch applies only when no specific draw is asked for; an auto-print
        // call with a nonzero DrawId falls through to the schedule or default branch. Each branch
        // requires a start not after now, an end after now and DR_STATUS 0, and treats a NULL
        // DR_AUTO_PRINT as 0.
        if (IsAutoPrintDraw && DrawId == 0)
        {
          _sb.AppendLine(" WHERE   DR_STARTING_DATE <= GETDATE ()          ");
          _sb.AppendLine("   AND   DR_ENDING_DATE   >  GETDATE ()          ");
          _sb.AppendLine("   AND   DR_STATUS        =  0                   ");
          if (_get_draw_id == 1)
          {
            // Admits every draw with DR_AUTO_PRINT of 2 or more, plus the one chosen by the
            // overlap lookup; the parentheses keep the OR from escaping the surrounding ANDs.
            _sb.AppendLine("   AND   (ISNULL(DR_AUTO_PRINT, 0) >= 2 OR       ");
            _sb.AppendLine("          DR_ID = @pDrawId)                      ");
          }
          else
          {
            _sb.AppendLine("   AND   ISNULL(DR_AUTO_PRINT, 0) >= 2           ");
          }
        }
        else if (HasSchedule)
        {
          _sb.AppendLine(" WHERE   DR_STARTING_DATE <= GETDATE ()          ");
          _sb.AppendLine("   AND   DR_ENDING_DATE   >  GETDATE ()          ");
          _sb.AppendLine("   AND   DR_STATUS        =  0                   ");
          // Schedule loads take only draws whose DR_AUTO_PRINT is 0 or NULL, combined with the
          // DR_HAS_SCHEDULE = 1 condition appended below.
          _sb.AppendLine("   AND   (ISNULL(DR_AUTO_PRINT, 0) = 0 )     ");
        }
        else
        {
          _sb.AppendLine(" WHERE   DR_STARTING_DATE <= GETDATE ()          ");
          _sb.AppendLine("   AND   DR_ENDING_DATE   >  GETDATE ()          ");
          _sb.AppendLine("   AND   DR_STATUS        =  0                   ");
          // Default loads accept DR_AUTO_PRINT of 0 (or NULL) or of 2 and above, so draws with the
          // value 1 are never returned by this branch.
          _sb.AppendLine("   AND   (ISNULL(DR_AUTO_PRINT, 0) = 0  OR       ");
          _sb.AppendLine("          ISNULL(DR_AUTO_PRINT, 0) >= 2)   ");
        }
        // The promo-box and schedule conditions are ANDed onto whichever branch was chosen.
        if (IsPromoBox)
        {
          _sb.AppendLine("   AND   DR_VISIBLE_ON_PROMOBOX    =  1                   ");
        }
        if (HasSchedule)
        {
          _sb.AppendLine("   AND   DR_HAS_SCHEDULE   =  1                   ");
        }
        // For a specific draw, an account level above 0 also requires that draw's points column
        // for the level to be positive. Otherwise only DR_ID decides, and price and credit type
        // are not checked.
        if (DrawId != 0)
        {
          if (AccountLevel > 0)
          {
            _sb.AppendLine(" AND   " + _str_level_name + "  >  0 ");
          }
          _sb.AppendLine(" AND   DR_ID = @pDrawId ");
        }
        else
        {
          // Without a specific draw, a draw must have a positive number price and one of the nine
          // credit types bound below.
          _sb.AppendLine(" AND   DR_NUMBER_PRICE  >  0 ");
          _sb.AppendLine(" AND   DR_CREDIT_TYPE IN ( @pDrawType1, @pDrawType2, @pDrawType3, @pDrawType4, @pDrawType5, @pDrawType6, @pDrawType7, @pDrawType8, @pDrawType9 ) ");
        }

        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), _sql_trx.Connection, _sql_trx))
        {
          _sql_cmd.Parameters.Add("@pDrawType1", SqlDbType.Int).Value = DrawType.Counter;
          _sql_cmd.Parameters.Add("@pDrawType2", SqlDbType.Int).Value = DrawType.Opened;
          _sql_cmd.Parameters.Add("@pDrawType3", SqlDbType.Int).Value = DrawType.Shots;
          _sql_cmd.Parameters.Add("@pDrawType4", SqlDbType.Int).Value = DrawType.Round_Weekly;
          _sql_cmd.Parameters.Add("@pDrawType5", SqlDbType.Int).Value = DrawType.Round_Monthly;
          _sql_cmd.Parameters.Add("@pDrawType6", SqlDbType.Int).Value = DrawType.Ball_Bingo;
          _sql_cmd.Parameters.Add("@pDrawType7", SqlDbType.Int).Value = DrawType.Dripping;
          _sql_cmd.Parameters.Add("@pDrawType8", SqlDbType.Int).Value = DrawType.Counter_Shots;
          _sql_cmd.Parameters.Add("@pDrawType9", SqlDbType.Int).Value = DrawType.StudyControl;

          // @pDrawId carries the cached overlap id in the auto-print any-draw case, and the
          // caller's DrawId otherwise.
          if (IsAutoPrintDraw && DrawId == 0)
          {
            _sql_cmd.Parameters.Add("@pDrawId", SqlDbType.BigInt).Value = _available_draw_id;
          }
          else
          {
            _sql_cmd.Parameters.Add("@pDrawId", SqlDbType.BigInt).Value = DrawId;
          }

          using (SqlDataReader _reader = _sql_cmd.ExecuteReader())
          {
            while (_reader.Read())
            {
              _draw_t = new DrawTicket();
              // CreationDate is stamped from WGDB.Now at load time, not taken from the draw row.
              _draw_t.CreationDate = WGDB.Now;
              _draw_t.DrawId = _reader.GetInt64(0);
              _draw_t.DrawType = (DrawType)_reader.GetInt32(1);
              _draw_t.NumberPrice = (Decimal)_reader.GetSqlMoney(2);
              _draw_t.NumberPoints = (Decimal)_reader.GetSqlMoney(20);
              // When DR_LIMITED is false, the stored DR_LIMIT is ignored and the per-day limit
              // becomes Int32.MaxValue; for instance, limited false with DR_LIMIT 5 still yields
              // Int32.MaxValue.
              Boolean _lim_value = _reader.GetBoolean(3);
              _draw_t.LimitPerDayAndPlayer = _reader.GetInt32(4);
              if (!_lim_value)
              {
                _draw_t.LimitPerDayAndPlayer = Int32.MaxValue;
              }
              // For example, DR_LIMIT_PER_VOUCHER 500 gives 300, while 40 stays 40.
              _draw_t.MaxNumbersPerVoucher = Math.Min(_reader.GetInt32(5), 300);  // Maximum number of numbers assignable in 1 ticket.
              _draw_t.MaxNumber = _reader.GetInt64(6);

              _draw_t.Header = _reader.GetString(7);
              _draw_t.Footer = _reader.GetString(8);
              _draw_t.Detail1 = _reader.GetString(9);
              _draw_t.Detail2 = _reader.GetString(10);
              _draw_t.Detail3 = _reader.GetString(11);
              _draw_t.LastNumber = _reader.GetInt64(12);
              _draw_t.MinPlayedPct = _reader.GetDecimal(13);
              _draw_t.MinSpentPct = _reader.GetDecimal(14);
              _draw_t.MinCashIn = _reader.GetDecimal(15);
              _draw_t.FirstNumber = _reader.GetInt64(16);

              // With LastNumber set, the remaining count is MaxNumber minus LastNumber, floored at
              // 0: MaxNumber 1000 with LastNumber 250 gives 750, and with LastNumber 1200 gives 0.
              if (_draw_t.LastNumber != -1)
              {
                _draw_t.MaxNumbersAvailable = Math.Max(0, _draw_t.MaxNumber - _draw_t.LastNumber);
                _draw_t.MaxNumbersAvailable = Math.Max(0, _draw_t.MaxNumbersAvailable - _draw_shots);
              }
              else
              {
                // A LastNumber of -1 counts the whole inclusive range: FirstNumber 1 and MaxNumber
                // 1000 give 1000, and a FirstNumber above MaxNumber + 1 gives 0.
                _draw_t.MaxNumbersAvailable = Math.Max(0, _draw_t.MaxNumber - _draw_t.FirstNumber + 1);
              }

              String _xml;
              // A NULL XML column is handed to FromXml as null rather than as an empty string.
              _xml = _reader.IsDBNull(17) ? null : _reader.GetString(17);
              _draw_t.TerminalList.FromXml(_xml);

              _xml = _reader.IsDBNull(18) ? null : _reader.GetString(18);
              _draw_t.DrawOfferList.FromXml(_xml);

              _draw_t.DrawName = _reader.GetString(19);

              _draw_t.LevelFilter = _reader.GetInt32(21);
              _draw_t.GenderFilter = (DrawGenderFilter)_reader.GetInt32(22);

              // Enum.ToString yields a member name or, for an undefined value, its digits. When
              // that text is longer than one character, Promotion.DecodeBirthdayFilter splits the
              // raw value into an age filter, a birthday filter and an age range, and these
              // replace the direct cast.
              _draw_t.BirthdayFilter = (Promotion.PROMOTION_BIRTHDAY_FILTER)_reader.GetInt32(38);

              if (_draw_t.BirthdayFilter.ToString().Length > 1)
              {
                Promotion.DecodeBirthdayFilter(_reader.GetInt32(38), out _filter, out _filter_aux, out _from, out _to);
                _draw_t.AgeFilter = _filter;
                _draw_t.BirthdayFilter = _filter_aux;
                _draw_t.BirthdayAgeFrom = _from;
                _draw_t.BirthdayAgeTo = _to;
              }

              // DR_ALL_ACCOUNTS at ordinal 39 feeds AccountFiltered.
              _draw_t.AccountFiltered = _reader.GetBoolean(39);

              _xml = _reader.IsDBNull(40) ? null : _reader.GetString(40);
              // Each ticket gets a fresh NationalityList before parsing, so ticket objects never
              // share one.
              _draw_t.NationalityList = new NationalityList();
              _draw_t.NationalityList.FromXml(_xml);

              // Same decode pattern as the birthday filter: a text form longer than one character
              // sends the raw DR_CREATED_ACCOUNT_FILTER through DecodeCreatedAccountFilter, which
              // also yields the working-days value and the anniversary year range.
              _draw_t.CreatedAccountFilter = (Promotion.PROMOTION_CREATED_ACCOUNT_FILTER)_reader.GetInt32(41);
              if (_draw_t.CreatedAccountFilter.ToString().Length > 1)
              {
                Promotion.DecodeCreatedAccountFilter(_reader.GetInt32(41), out _filter_created_account, out _workingDaysIncluded, out _yearfrom, out _yearto);
                _draw_t.CreatedAccountFilter = _filter_created_account;
                _draw_t.WorkingDaysIncluded = _workingDaysIncluded;
                _draw_t.AnniversaryYearFrom = _yearfrom;
                _draw_t.AnniversaryYearTo = _yearto;
              }

              _draw_t.FlagRequire = _reader.GetBoolean(42);
              _draw_t.FlagRequireType = _reader.GetBoolean(43);
              _draw_t.FlagAssignRequire = _reader.GetBoolean(45);

              _draw_t.FirstCashInConstrained = _reader.GetBoolean(23);
              _draw_t.LimitPerOperation = _reader.GetInt32(24);
              _draw_t.HasBingoFormat = _reader.GetBoolean(25);
              _draw_t.IsVIP = _reader.GetBoolean(26);
              // Ordinal 27 (DR_AUTO_PRINT, NULL read as 0) feeds two properties: any value above 0
              // sets DrawIsAutoPrint, and the same value cast to DrawEntryType becomes the entry
              // type.
              _draw_t.DrawIsAutoPrint = _reader.GetInt32(27) > 0;
              _draw_t.DrawEntryType = (DrawEntryType)_reader.GetInt32(27);
              _draw_t.UseFirstNumberPrice = _reader.GetBoolean(30);
              _draw_t.FirstNumberPrice = _reader.IsDBNull(31) ? 0.0m : _reader.GetDecimal(31);

              // LevelsRequeriment is replaced only when DR_ENTRY_LEVELS_POINTS has a value;
              // otherwise the DrawTicket default is kept.
              if (!_reader.IsDBNull(32))
              {
                _draw_t.LevelsRequeriment = new LevelsList(_reader.GetString(32));
              }

              // The type and first-document values come from the ISNULL copies at ordinals 33 and
              // 34, so neither read meets a NULL.
              _draw_t.TypeDocument = _reader.GetString(33);
              _draw_t.FirstDocument = _reader.GetBoolean(34);
              _draw_t.StartingDate = _reader.GetDateTime(35);
              _draw_t.EndingDate = _reader.GetDateTime(36);
              _xml = _reader.IsDBNull(37) ? null : _reader.GetString(37);
              _draw_t.CashInConditionList.FromXml(_xml);

              // Flag rows are fetched only for draws that require or assign flags. GetDrawFlags
              // uses its own connection, outside this method's transaction. If that lookup fails,
              // Flags is left null and the ticket is still added.
              if (_draw_t.FlagRequire || _draw_t.FlagAssignRequire)
              {
                GetDrawFlags(_draw_t.DrawId, out _draw_t.Flags);
              }
              // HasPeriodOfStudy is read from DR_HAS_SCHEDULE at ordinal 44.
              _draw_t.HasPeriodOfStudy = _reader.GetBoolean(44);

              _list_draw_tickets.Add(_draw_t);
            }
          }
        }
      }
      catch (Exception _ex)
      {
        // Any exception, including a NULL in a column read without ISNULL, discards the tickets
        // already read, so callers get an empty list rather than a partial one.
        Log.Exception(_ex);
        _list_draw_tickets.Clear();
      }
      finally
      {
        // Only a locally created transaction and connection are released; a caller's transaction
        // is left open with its locks.
        if (SqlTrx == null)
        {
          if (_sql_trx != null)
          {
            // Disposing the uncommitted local transaction rolls it back, which ends the locks
            // taken by the UPDATE.
            _sql_trx.Dispose();
          }

          if (_sql_conn != null)
          {
            // Close errors are swallowed, so cleanup cannot replace the method's result.
            try { _sql_conn.Close(); }
            catch { }
          }
        }
      }

      return _list_draw_tickets;
    } // LockApplicableDraws

    /// <summary>
    /// Loads a single draw by id with the same column mapping as LockApplicableDraws, but with no
    /// date, status, auto-print, promo-box or price filter, so ended or inactive draws are returned
    /// too. The no-op UPDATE still locks the row on the given or a local transaction. With
    /// IsAutoPrintDraw set and DrawId 0, the cached overlap id is used instead of DrawId.
    /// </summary>
    public static List<DrawTicket> LockApplicableDrawsNoDate(Int32 AccountLevel, Int64 DrawId, Boolean IsAutoPrintDraw, SqlTransaction SqlTrx, Boolean IsPromoBox = false)
    {
      SqlTransaction _sql_trx;
      SqlConnection _sql_conn;
      StringBuilder _sb;
      DrawTicket _draw_t;
      List<DrawTicket> _list_draw_tickets;
      String _str_level_name;
      String _str_level_points;
      Int64 _available_draw_id;
      Promotion.PROMOTION_BIRTHDAY_FILTER _filter;
      Promotion.PROMOTION_BIRTHDAY_FILTER _filter_aux;
      Int32 _from;
      Int32 _to;
      Promotion.PROMOTION_CREATED_ACCOUNT_FILTER _filter_created_account;
      Int32 _workingDaysIncluded;
      Int32 _yearfrom;
      Int32 _yearto;
      _list_draw_tickets = new List<DrawTicket>();
      _sql_conn = null;
      _sql_trx = null;
      _str_level_name = "";
      _str_level_points = "CAST(0 AS MONEY)";
      _available_draw_id = -1;

      if (AccountLevel > 0)
      {
        _str_level_name = "DR_POINTS_LEVEL" + AccountLevel;
        _str_level_points = "ISNULL(DELETED." + _str_level_name + ", 0)";
      }

      try
      {
        if (SqlTrx == null)
        {
          _sql_conn = WGDB.Connection();
          _sql_trx = _sql_conn.BeginTransaction();
        }
        else
        {
          _sql_trx = SqlTrx;
        }

        // The overlap lookup runs only for auto-print calls, and its id is used below only when
        // DrawId is 0.
        if (IsAutoPrintDraw)
        {
          if (!GetAutoPrintDrawTicketWithoutOverlap(_sql_trx, out _available_draw_id))
          {
            Log.Error("Error in AutoPrintDraw ==> GetAutoPrintDrawTicketWithoutOverlap())");
          }
        }

        _sb = new StringBuilder();
        _sb.AppendLine("UPDATE   DRAWS                                     ");
        _sb.AppendLine("   SET   DR_LAST_NUMBER = DR_LAST_NUMBER           ");
        _sb.AppendLine("OUTPUT   DELETED.DR_ID                             ");
        _sb.AppendLine("       , DELETED.DR_CREDIT_TYPE                    ");
        _sb.AppendLine("       , DELETED.DR_NUMBER_PRICE                   ");
        _sb.AppendLine("       , DELETED.DR_LIMITED                        ");
        _sb.AppendLine("       , DELETED.DR_LIMIT                          ");
        _sb.AppendLine("       , DELETED.DR_LIMIT_PER_VOUCHER              ");
        _sb.AppendLine("       , DELETED.DR_MAX_NUMBER                     ");
        _sb.AppendLine("       , ISNULL(DELETED.DR_HEADER, '')             ");
        _sb.AppendLine("       , ISNULL(DELETED.DR_FOOTER, '')             ");
        _sb.AppendLine("       , ISNULL(DELETED.DR_DETAIL1, '')            ");
        _sb.AppendLine("       , ISNULL(DELETED.DR_DETAIL2, '')            ");
        _sb.AppendLine("       , ISNULL(DELETED.DR_DETAIL3, '')            ");
        _sb.AppendLine("       , DELETED.DR_LAST_NUMBER                    ");
        _sb.AppendLine("       , ISNULL(DELETED.DR_MIN_PLAYED_PCT, 0)      ");
        _sb.AppendLine("       , ISNULL(DELETED.DR_MIN_SPENT_PCT, 0)       ");
        _sb.AppendLine("       , ISNULL(DELETED.DR_MIN_CASH_IN, 0)         ");
        _sb.AppendLine("       , DELETED.DR_INITIAL_NUMBER                 ");
        _sb.AppendLine("       , DELETED.DR_PROVIDER_LIST                  ");
        _sb.AppendLine("       , DELETED.DR_OFFER_LIST                     ");
        _sb.AppendLine("       , DELETED.DR_NAME                           ");
        _sb.AppendLine("       , " + _str_level_points);
        _sb.AppendLine("       , DELETED.DR_LEVEL_FILTER                   ");
        _sb.AppendLine("       , DELETED.DR_GENDER_FILTER                  ");
        _sb.AppendLine("       , DELETED.DR_FIRST_CASH_IN_CONSTRAINED      ");
        _sb.AppendLine("       , DELETED.DR_LIMIT_PER_OPERATION            ");
        _sb.AppendLine("       , DELETED.DR_BINGO_FORMAT                   ");
        _sb.AppendLine("       , ISNULL(DELETED.DR_VIP, 0)                 ");
        _sb.AppendLine("       , ISNULL(DELETED.DR_AUTO_PRINT, 0)          ");
        _sb.AppendLine("       , ISNULL(DELETED.DR_FIRST_DOCUMENT, 0)      ");
        _sb.AppendLine("       , DELETED.DR_TYPE_DOCUMENT                  ");
        _sb.AppendLine("       , ISNULL(DELETED.DR_USE_FIRST_PRICE, 0)     ");
        _sb.AppendLine("       , ISNULL(DELETED.DR_NUMBER_FIRST_PRICE, 0)  ");
        _sb.AppendLine("       , DELETED.DR_ENTRY_LEVELS_POINTS            ");
        _sb.AppendLine("       , ISNULL(DELETED.DR_TYPE_DOCUMENT, '')      ");
        _sb.AppendLine("       , ISNULL(DELETED.DR_FIRST_DOCUMENT, 0)      ");
        _sb.AppendLine("       , DELETED.DR_STARTING_DATE                  ");
        _sb.AppendLine("       , DELETED.DR_ENDING_DATE                    ");
        _sb.AppendLine("       , DELETED.DR_OFFER_CASH_IN_CONDITION        ");
        _sb.AppendLine("       , DELETED.DR_BIRTHDAY_FILTER                ");
        _sb.AppendLine("       , DELETED.DR_ALL_ACCOUNTS                   ");
        _sb.AppendLine("       , DELETED.DR_NATIONALITY_LIST               ");
        // Unlike in LockApplicableDraws, DR_CREATED_ACCOUNT_FILTER is read without ISNULL here, so
        // a NULL in that column makes GetInt32(41) throw and the load return an empty list.
        _sb.AppendLine("       , DELETED.DR_CREATED_ACCOUNT_FILTER         ");
        _sb.AppendLine("       , DELETED.DR_FLAG_REQUIRE                   ");
        _sb.AppendLine("       , DELETED.DR_FLAG_REQUIRE_TYPE              ");
        _sb.AppendLine("       , DELETED.DR_HAS_SCHEDULE                   ");
        // Output ends at ordinal 44 with no DR_FLAG_ASSIGN_REQUIRE column, and the draw id is the
        // only filter.
        _sb.AppendLine(" WHERE   DR_ID  = @pDrawId         ");

        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), _sql_trx.Connection, _sql_trx))
        {
          _sql_cmd.Parameters.Add("@pDrawType1", SqlDbType.Int).Value = DrawType.Counter;
          _sql_cmd.Parameters.Add("@pDrawType2", SqlDbType.Int).Value = DrawType.Opened;
          _sql_cmd.Parameters.Add("@pDrawType3", SqlDbType.Int).Value = DrawType.Shots;
          _sql_cmd.Parameters.Add("@pDrawType4", SqlDbType.Int).Value = DrawType.Round_Weekly;
          _sql_cmd.Parameters.Add("@pDrawType5", SqlDbType.Int).Value = DrawType.Round_Monthly;
          _sql_cmd.Parameters.Add("@pDrawType6", SqlDbType.Int).Value = DrawType.Ball_Bingo;
          _sql_cmd.Parameters.Add("@pDrawType7", SqlDbType.Int).Value = DrawType.Dripping;
          _sql_cmd.Parameters.Add("@pDrawType8", SqlDbType.Int).Value = DrawType.Counter_Shots;
          _sql_cmd.Parameters.Add("@pDrawType9", SqlDbType.Int).Value = DrawType.StudyControl;

          if (IsAutoPrintDraw && DrawId == 0)
          {
            _sql_cmd.Parameters.Add("@pDrawId", SqlDbType.BigInt).Value = _available_draw_id;
          }
          else
          {
            _sql_cmd.Parameters.Add("@pDrawId", SqlDbType.BigInt).Value = DrawId;
          }

          using (SqlDataReader _reader = _sql_cmd.ExecuteReader())
          {
            while (_reader.Read())
            {
              _draw_t = new DrawTicket();
              _draw_t.CreationDate = WGDB.Now;
              _draw_t.DrawId = _reader.GetInt64(0);
              _draw_t.DrawType = (DrawType)_reader.GetInt32(1);
              _draw_t.NumberPrice = (Decimal)_reader.GetSqlMoney(2);
              _draw_t.NumberPoints = (Decimal)_reader.GetSqlMoney(20);
              Boolean _lim_value = _reader.GetBoolean(3);
              _draw_t.LimitPerDayAndPlayer = _reader.GetInt32(4);
              if (!_lim_value)
              {
                _draw_t.LimitPerDayAndPlayer = Int32.MaxValue;
              }
              _draw_t.MaxNumbersPerVoucher = Math.Min(_reader.GetInt32(5), 300);  // Maximum number of numbers assignable in 1 ticket.
              _draw_t.MaxNumber = _reader.GetInt64(6);
              _draw_t.Header = _reader.GetString(7);
              _draw_t.Footer = _reader.GetString(8);
              _draw_t.Detail1 = _reader.GetString(9);
              _draw_t.Detail2 = _reader.GetString(10);
              _draw_t.Detail3 = _reader.GetString(11);
              _draw_t.LastNumber = _reader.GetInt64(12);
              _draw_t.MinPlayedPct = _reader.GetDecimal(13);
              _draw_t.MinSpentPct = _reader.GetDecimal(14);
              _draw_t.MinCashIn = _reader.GetDecimal(15);
              _draw_t.FirstNumber = _reader.GetInt64(16);

              // Same remaining-number calculation as LockApplicableDraws: MaxNumber minus
              // LastNumber, or the inclusive FirstNumber..MaxNumber range when LastNumber is -1,
              // each floored at 0.
              if (_draw_t.LastNumber != -1)
              {
                _draw_t.MaxNumbersAvailable = Math.Max(0, _draw_t.MaxNumber - _draw_t.LastNumber);
              }
              else
              {
                _draw_t.MaxNumbersAvailable = Math.Max(0, _draw_t.MaxNumber - _draw_t.FirstNumber + 1);
              }

              String _xml;
              _xml = _reader.IsDBNull(17) ? null : _reader.GetString(17);
              _draw_t.TerminalList.FromXml(_xml);

              _xml = _reader.IsDBNull(18) ? null : _reader.GetString(18);
              _draw_t.DrawOfferList.FromXml(_xml);

              _draw_t.DrawName = _reader.GetString(19);

              _draw_t.LevelFilter = _reader.GetInt32(21);
              _draw_t.GenderFilter = (DrawGenderFilter)_reader.GetInt32(22);

              _draw_t.BirthdayFilter = (Promotion.PROMOTION_BIRTHDAY_FILTER)_reader.GetInt32(38);

              if (_draw_t.BirthdayFilter.ToString().Length > 1)
              {
                Promotion.DecodeBirthdayFilter(_reader.GetInt32(38), out _filter, out _filter_aux, out _from, out _to);
                _draw_t.AgeFilter = _filter;
                _draw_t.BirthdayFilter = _filter_aux;
                _draw_t.BirthdayAgeFrom = _from;
                _draw_t.BirthdayAgeTo = _to;
              }

              _draw_t.AccountFiltered = _reader.GetBoolean(39);

              _xml = _reader.IsDBNull(40) ? null : _reader.GetString(40);
              _draw_t.NationalityList = new NationalityList();
              _draw_t.NationalityList.FromXml(_xml);

              _draw_t.CreatedAccountFilter = (Promotion.PROMOTION_CREATED_ACCOUNT_FILTER)_reader.GetInt32(41);
              if (_draw_t.CreatedAccountFilter.ToString().Length > 1)
              {
                Promotion.DecodeCreatedAccountFilter(_reader.GetInt32(41), out _filter_created_account, out _workingDaysIncluded, out _yearfrom, out _yearto);
                _draw_t.CreatedAccountFilter = _filter_created_account;
                _draw_t.WorkingDaysIncluded = _workingDaysIncluded;
                _draw_t.AnniversaryYearFrom = _yearfrom;
                _draw_t.AnniversaryYearTo = _yearto;
              }

              _draw_t.FlagRequire = _reader.GetBoolean(42);
              _draw_t.FlagRequireType = _reader.GetBoolean(43);

              _draw_t.FirstCashInConstrained = _reader.GetBoolean(23);
              _draw_t.LimitPerOperation = _reader.GetInt32(24);
              _draw_t.HasBingoFormat = _reader.GetBoolean(25);
              _draw_t.IsVIP = _reader.GetBoolean(26);
              _draw_t.DrawIsAutoPrint = _reader.GetInt32(27) > 0;
              _draw_t.DrawEntryType = (DrawEntryType)_reader.GetInt32(27);
              _draw_t.UseFirstNumberPrice = _reader.GetBoolean(30);
              _draw_t.FirstNumberPrice = _reader.IsDBNull(31) ? 0.0m : _reader.GetDecimal(31);

              if (!_reader.IsDBNull(32))
              {
                _draw_t.LevelsRequeriment = new LevelsList(_reader.GetString(32));
              }

              _draw_t.TypeDocument = _reader.GetString(33);
              _draw_t.FirstDocument = _reader.GetBoolean(34);
              _draw_t.StartingDate = _reader.GetDateTime(35);
              _draw_t.EndingDate = _reader.GetDateTime(36);
              _xml = _reader.IsDBNull(37) ? null : _reader.GetString(37);
              _draw_t.CashInConditionList.FromXml(_xml);

              // Only FlagRequire triggers the flag lookup here, since this query returns no
              // assign-require column.
              if (_draw_t.FlagRequire)
              {
                GetDrawFlags(_draw_t.DrawId, out _draw_t.Flags);
              }
              _draw_t.HasPeriodOfStudy = _reader.GetBoolean(44);

              _list_draw_tickets.Add(_draw_t);
            }
          }
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
        _list_draw_tickets.Clear();
      }
      finally
      {
        if (SqlTrx == null)
        {
          if (_sql_trx != null)
          {
            _sql_trx.Dispose();
          }

          if (_sql_conn != null)
          {
            try { _sql_conn.Close(); }
            catch { }
          }
        }
      }

      return _list_draw_tickets;
    } // LockApplicableDrawsNoDate

    public static List<DrawTicket> GetPoSPendingDraw(Int64 DrawId, Int32 AccountLevel, SqlTransaction SqlTrx)
    {
      SqlTransaction _sql_trx;
      SqlConnection _sql_conn;
      StringBuilder _sb;
      DrawTicket _draw_t;
      List<DrawTicket> _list_draw_tickets;
      String _str_level_name;
      String _str_level_points;
      Promotion.PROMOTION_BIRTHDAY_FILTER _filter;
      Promotion.PROMOTION_BIRTHDAY_FILTER _filter_aux;
      Int32 _from;
      Int32 _to;
      Promotion.PROMOTION_CREATED_ACCOUNT_FILTER _filter_created_account;
      Int32 _workingDaysIncluded;
      Int32 _yearfrom;
      Int32 _yearto;

      _list_draw_tickets = new List<DrawTicket>();
      _sql_conn = null;
      _sql_trx = null;
      _str_level_name = "";
      _str_level_points = "CAST(0 AS MONEY)";

      if (AccountLevel > 0)
      {
        _str_level_name = "DR_POINTS_LEVEL" + AccountLevel;
        _str_level_points = "ISNULL(DELETED." + _str_level_name + ", 0)";
      }

      try
      {
        if (SqlTrx == null)
        {
          _sql_conn = WGDB.Connection();
          _sql_trx = _sql_conn.BeginTransaction();
        }
        else
        {
          _sql_trx = SqlTrx;
        }

        _sb = new StringBuilder();
        _sb.AppendLine("UPDATE   DRAWS                                     ");
        _sb.AppendLine("   SET   DR_LAST_NUMBER = DR_LAST_NUMBER           ");
        _sb.AppendLine("OUTPUT   DELETED.DR_ID                             ");
        _sb.AppendLine("       , DELETED.DR_CREDIT_TYPE                    ");
        _sb.AppendLine("       , DELETED.DR_NUMBER_PRICE                   ");
        _sb.AppendLine("       , DELETED.DR_LIMITED                        ");
        _sb.AppendLine("       , DELETED.DR_LIMIT                          ");
        _sb.AppendLine("       , DELETED.DR_LIMIT_PER_VOUCHER              ");
        _sb.AppendLine("       , DELETED.DR_MAX_NUMBER                     ");
        _sb.AppendLine("       , ISNULL(DELETED.DR_HEADER, '')             ");
        _sb.AppendLine("       , ISNULL(DELETED.DR_FOOTER, '')             ");
        _sb.AppendLine("       , ISNULL(DELETED.DR_DETAIL1, '')            ");
        _sb.AppendLine("       , ISNULL(DELETED.DR_DETAIL2, '')            ");
        _sb.AppendLine("       , ISNULL(DELETED.DR_DETAIL3, '')            ");
        _sb.AppendLine("       , DELETED.DR_LAST_NUMBER                    ");
        _sb.AppendLine("       , ISNULL(DELETED.DR_MIN_PLAYED_PCT, 0)      ");
        _sb.AppendLine("       , ISNULL(DELETED.DR_MIN_SPENT_PCT, 0)       ");
        _sb.AppendLine("       , ISNULL(DELETED.DR_MIN_CASH_IN, 0)         ");
        _sb.AppendLine("       , DELETED.DR_INITIAL_NUMBER                 ");
        _sb.AppendLine("       , DELETED.DR_PROVIDER_LIST                  ");
        _sb.AppendLine("       , DELETED.DR_OFFER_LIST                     ");
        _sb.AppendLine("       , DELETED.DR_NAME                           ");
        _sb.AppendLine("       , " + _str_level_points);
        _sb.AppendLine("       , DELETED.DR_LEVEL_FILTER                   ");
        _sb.AppendLine("       , DELETED.DR_GENDER_FILTER                  ");
        _sb.AppendLine("       , DELETED.DR_FIRST_CASH_IN_CONSTRAINED      ");
        _sb.AppendLine("       , DELETED.DR_LIMIT_PER_OPERATION            ");
        _sb.AppendLine("       , DELETED.DR_BINGO_FORMAT                   ");
        _sb.AppendLine("       , ISNULL(DELETED.DR_VIP, 0)                 ");
        _sb.AppendLine("       , ISNULL(DELETED.DR_AUTO_PRINT, 0)          ");
        _sb.AppendLine("       , ISNULL(DELETED.DR_FIRST_DOCUMENT, 0)      ");
        _sb.AppendLine("       , DELETED.DR_TYPE_DOCUMENT                  ");
        _sb.AppendLine("       , ISNULL(DELETED.DR_USE_FIRST_PRICE, 0)     ");
        _sb.AppendLine("       , ISNULL(DELETED.DR_NUMBER_FIRST_PRICE, 0)  ");
        _sb.AppendLine("       , DELETED.DR_ENTRY_LEVELS_POINTS            ");
        _sb.AppendLine("       , ISNULL(DELETED.DR_TYPE_DOCUMENT, '')      ");
        _sb.AppendLine("       , ISNULL(DELETED.DR_FIRST_DOCUMENT, 0)      ");
        _sb.AppendLine("       , DELETED.DR_STARTING_DATE                  ");
        _sb.AppendLine("       , DELETED.DR_ENDING_DATE                    ");
        _sb.AppendLine("       , DELETED.DR_OFFER_CASH_IN_CONDITION        ");
        _sb.AppendLine("       , DELETED.DR_BIRTHDAY_FILTER                ");
        _sb.AppendLine("       , DELETED.DR_ALL_ACCOUNTS                   ");
        _sb.AppendLine("       , DELETED.DR_NATIONALITY_LIST               ");
        _sb.AppendLine("       , DELETED.DR_CREATED_ACCOUNT_FILTER         ");
        _sb.AppendLine("       , DELETED.DR_FLAG_REQUIRE                   ");
        _sb.AppendLine("       , DELETED.DR_FLAG_REQUIRE_TYPE              ");
        _sb.AppendLine("       , DELETED.DR_HAS_SCHEDULE                   ");
        _sb.AppendLine(" WHERE   DR_ID  = @pDrawId         ");


        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), _sql_trx.Connection, _sql_trx))
        {
          _sql_cmd.Parameters.Add("@pDrawId", SqlDbType.BigInt).Value = DrawId;
          using (SqlDataReader _reader = _sql_cmd.ExecuteReader())
          {
            while (_reader.Read())
            {
              _draw_t = new DrawTicket();
              _draw_t.CreationDate = WGDB.Now;
              _draw_t.DrawId = _reader.GetInt64(0);
              _draw_t.DrawType = (DrawType)_reader.GetInt32(1);
              _draw_t.NumberPrice = (Decimal)_reader.GetSqlMoney(2);
              _draw_t.NumberPoints = (Decimal)_reader.GetSqlMoney(20);
              Boolean _lim_value = _reader.GetBoolean(3);
              _draw_t.LimitPerDayAndPlayer = _reader.GetInt32(4);
              if (!_lim_value)
              {
                _draw_t.LimitPerDayAndPlayer = Int32.MaxValue;
              }
              _draw_t.MaxNumbersPerVoucher = Math.Min(_reader.GetInt32(5), 300);  // Maximum number of numbers assignable in 1 ticket.
              _draw_t.MaxNumber = _reader.GetInt64(6);
              _draw_t.Header = _reader.GetString(7);
              _draw_t.Footer = _reader.GetString(8);
              _draw_t.Detail1 = _reader.GetString(9);
              _draw_t.Detail2 = _reader.GetString(10);
              _draw_t.Detail3 = _reader.GetString(11);
              _draw_t.LastNumber = _reader.GetInt64(12);
              _draw_t.MinPlayedPct = _reader.GetDecimal(13);
              _draw_t.MinSpentPct = _reader.GetDecimal(14);
              _draw_t.MinCashIn = _reader.GetDecimal(15);
              _draw_t.FirstNumber = _reader.GetInt64(16);

              if (_draw_t.LastNumber != -1)
              {
                _draw_t.MaxNumbersAvailable = Math.Max(0, _draw_t.MaxNumber - _draw_t.LastNumber);
              }
              else
              {
                _draw_t.MaxNumbersAvailable = Math.Max(0, _draw_t.MaxNumber - _draw_t.FirstNumber + 1);
              }

              String _xml;
              _xml = _reader.IsDBNull(17) ? null : _reader.GetString(17);
              _draw_t.TerminalList.FromXml(_xml);

              _xml = _reader.IsDBNull(18) ? null : _reader.GetString(18);
              _draw_t.DrawOfferList.FromXml(_xml);

              _draw_t.DrawName = _reader.GetString(19);

              _draw_t.LevelFilter = _reader.GetInt32(21);
              _draw_t.GenderFilter = (DrawGenderFilter)_reader.GetInt32(22);

              _draw_t.BirthdayFilter = (Promotion.PROMOTION_BIRTHDAY_FILTER)_reader.GetInt32(38);

              if (_draw_t.BirthdayFilter.ToString().Length > 1)
              {
                Promotion.DecodeBirthdayFilter(_reader.GetInt32(38), out _filter, out _filter_aux, out _from, out _to);
                _draw_t.AgeFilter = _filter;
                _draw_t.BirthdayFilter = _filter_aux;
                _draw_t.BirthdayAgeFrom = _from;
                _draw_t.BirthdayAgeTo = _to;
              }

              _draw_t.AccountFiltered = _reader.GetBoolean(39);

              _xml = _reader.IsDBNull(40) ? null : _reader.GetString(40);
              _draw_t.NationalityList = new NationalityList();
              _draw_t.NationalityList.FromXml(_xml);

              _draw_t.CreatedAccountFilter = (Promotion.PROMOTION_CREATED_ACCOUNT_FILTER)_reader.GetInt32(41);
              if (_draw_t.CreatedAccountFilter.ToString().Length > 1)
              {
                Promotion.DecodeCreatedAccountFilter(_reader.GetInt32(41), out _filter_created_account, out _workingDaysIncluded, out _yearfrom, out _yearto);
                _draw_t.CreatedAccountFilter = _filter_created_account;
                _draw_t.WorkingDaysIncluded = _workingDaysIncluded;
                _draw_t.AnniversaryYearFrom = _yearfrom;
                _draw_t.AnniversaryYearTo = _yearto;
              }

              _draw_t.FlagRequire = _reader.GetBoolean(42);
              _draw_t.FlagRequireType = _reader.GetBoolean(43);

              _draw_t.FirstCashInConstrained = _reader.GetBoolean(23);
              _draw_t.LimitPerOperation = _reader.GetInt32(24);
              _draw_t.HasBingoFormat = _reader.GetBoolean(25);
              _draw_t.IsVIP = _reader.GetBoolean(26);
              _draw_t.DrawIsAutoPrint = _reader.GetInt32(27) > 0;
              _draw_t.DrawEntryType = (DrawEntryType)_reader.GetInt32(27);
              _draw_t.UseFirstNumberPrice = _reader.GetBoolean(30);
              _draw_t.FirstNumberPrice = _reader.IsDBNull(31) ? 0.0m : _reader.GetDecimal(31);

              if (!_reader.IsDBNull(32))
              {
                _draw_t.LevelsRequeriment = new LevelsList(_reader.GetString(32));
              }

              _draw_t.TypeDocument = _reader.GetString(33);
              _draw_t.FirstDocument = _reader.GetBoolean(34);
              _draw_t.StartingDate = _reader.GetDateTime(35);
              _draw_t.EndingDate = _reader.GetDateTime(36);
              _xml = _reader.IsDBNull(37) ? null : _reader.GetString(37);
              _draw_t.CashInConditionList.FromXml(_xml);

              // Flags load only when FlagRequire is set, on a separate connection.
              if (_draw_t.FlagRequire)
              {
                GetDrawFlags(_draw_t.DrawId, out _draw_t.Flags);
              }
              _draw_t.HasPeriodOfStudy = _reader.GetBoolean(44);

              _list_draw_tickets.Add(_draw_t);
            }
          }
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
        _list_draw_tickets.Clear();
      }
      finally
      {
        if (SqlTrx == null)
        {
          if (_sql_trx != null)
          {
            _sql_trx.Dispose();
          }

          if (_sql_conn != null)
          {
            try { _sql_conn.Close(); }
            catch { }
          }
        }
      }

      return _list_draw_tickets;
    } // GetPoSPendingDraw

    /// <summary>
    /// Reads one drawing's DRAWING_FLAGS rows into a new table. Each call opens its own connection
    /// and transaction, independent of any transaction the caller holds, and disposes the
    /// transaction without committing, which changes nothing because the method only reads. On
    /// failure FlagsRequired is null and the method returns false.
    /// </summary>
    private static Boolean GetDrawFlags(Int64 DrawId, out DataTable FlagsRequired)
    {
      StringBuilder _sb;
      SqlTransaction _sql_trx;
      SqlConnection _sql_conn;
      DataTable _table;

      _table = new DataTable();
      _sql_conn = null;
      _sql_trx = null;
      try
      {
        _sql_conn = WGDB.Connection();
        _sql_trx = _sql_conn.BeginTransaction();
        _sb = new StringBuilder();
        _sb.AppendLine("SELECT   DF_FLAG_ID                ");
        _sb.AppendLine("       , DF_FLAG_COUNT             ");
        _sb.AppendLine("       , DF_FLAG_COUNT_EXCLUDED    ");
        _sb.AppendLine("       , DF_FLAG_COUNT_SPEND       ");
        _sb.AppendLine("       , DF_FLAG_COUNT_ASSIGN      ");
        _sb.AppendLine("       , DF_FLAG_PURPOSE_TYPE      ");
        _sb.AppendLine("  FROM   DRAWING_FLAGS             ");
        _sb.AppendLine(" WHERE   DF_DRAWING_ID = @pDrawID  ");

        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), _sql_trx.Connection, _sql_trx))
        {
          _sql_cmd.Parameters.Add("@pDrawId", SqlDbType.BigInt).Value = DrawId;
          using (SqlDataAdapter _adapter = new SqlDataAdapter(_sql_cmd))
            _adapter.Fill(_table);
        }

        // Copy returns a new table with the same schema and rows, detached from the local one.
        FlagsRequired = _table.Copy();

        return true;
      }
      catch (Exception ex)
      {
        Log.Exception(ex);
        FlagsRequired = null;
        return false;
      }
      finally
      {
        if (_sql_trx != null)
        {
          _sql_trx.Dispose();
        }

        if (_sql_conn != null)
        {
          try { _sql_conn.Close(); }
          catch { }
        }
      }
    } // GetDrawFlags
    
    /// <summary>
    /// Returns the auto-print draw id from the static cache, refreshing it through
    /// GetAutoPrintDrawTicketWithoutOverlap2 once DRAW_CHECK_INTERVAL has elapsed since the last
    /// successful refresh. Between refreshes it does not touch the database, and the transaction
    /// argument is not used.
    /// </summary>
    private static Boolean GetAutoPrintDrawTicketWithoutOverlap(SqlTransaction SqlTrans, out Int64 DrawId)
    {
      if (Tools.GetElapsedTicks(GlobalDrawTick) >= DRAW_CHECK_INTERVAL)
      {
        // The refresh writes straight into GlobalDrawId. On failure the tick is not advanced, so
        // the next call queries again, and this call reports -1 and false.
        if (!GetAutoPrintDrawTicketWithoutOverlap2(SqlTrans, out GlobalDrawId))
        {
          DrawId = -1;
          return false;
        }

        // Advanced only after a successful query, which starts the next interval of cached
        // answers.
        GlobalDrawTick = Tools.GetTickCount();
      }

      // Within the interval every caller gets the same cached id, including -1 when no auto-print
      // draw was found.
      DrawId = GlobalDrawId;

      return true;
    } // GetAutoPrintDrawTicketWithoutOverlap

    /// <summary>
    /// Chooses one auto-print draw among the currently open ones. It returns true even when there
    /// is none, with DrawId left at -1; false means the query threw and the error was logged.
    /// </summary>
    private static Boolean GetAutoPrintDrawTicketWithoutOverlap2(SqlTransaction SqlTrans, out Int64 DrawId)
    {
      DrawId = -1;
      StringBuilder _sb;
      _sb = new StringBuilder();
      DataTable _drawing_ticket;
      Boolean _possible_draw = true;
      DateTime _previous_start_date;
      Int64 _previous_draw_id;
      _previous_draw_id = -1;
      _previous_start_date = DateTime.MinValue;
      _drawing_ticket = new DataTable();

      try
      {
        _sb.AppendLine("  SELECT   DR_ID                           ");
        _sb.AppendLine("         , DR_STARTING_DATE                ");
        _sb.AppendLine("         , DR_ENDING_DATE                  ");
        _sb.AppendLine("    FROM   DRAWS                           ");
        _sb.AppendLine("   WHERE   DR_STARTING_DATE <= GETDATE ()  ");
        _sb.AppendLine("     AND   DR_ENDING_DATE   >  GETDATE ()  ");
        _sb.AppendLine("     AND   DR_STATUS        =  0           ");
        // Only draws with DR_AUTO_PRINT exactly 1 are candidates, sorted by start and, among equal
        // starts, earlier end first; the loop below depends on this order.
        _sb.AppendLine("     AND   DR_AUTO_PRINT    = 1            ");
        _sb.AppendLine("ORDER BY   DR_STARTING_DATE  ASC           ");
        _sb.AppendLine("         , DR_ENDING_DATE    ASC           ");

        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), SqlTrans.Connection, SqlTrans))
        {
          _sql_cmd.Parameters.Add("@pDrawType1", SqlDbType.Int).Value = DrawType.Counter;
          using (SqlDataAdapter sql_da = new SqlDataAdapter(_sql_cmd))
          {
            sql_da.Fill(_drawing_ticket);
            foreach (DataRow _dr in _drawing_ticket.Rows)
            {
              // The walk keeps the latest start seen, and the first row is always taken. A later
              // row with a strictly later start becomes the choice; a row whose start equals the
              // previous one ends the walk, and the previous row's id wins. For example, A 10:00,
              // B 11:00, C 11:00, D 12:00 returns B, while A, B, D with no tie returns D, the last
              // row.
              DrawId = (long)_dr["DR_ID"];
              if (_previous_start_date < (DateTime)_dr["DR_STARTING_DATE"] || _possible_draw)
              {
                _previous_start_date = (DateTime)_dr["DR_STARTING_DATE"];
              }
              else if (_previous_start_date == (DateTime)_dr["DR_STARTING_DATE"])
              {
                DrawId = _previous_draw_id;
                break;
              }
              else
              {
                break;
              }
              _previous_draw_id = (long)_dr["DR_ID"];
              _possible_draw = false;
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
    /// <summary>
    /// Reads Drawing Required flags.
    /// </summary>
    public static Boolean ReadDrawingFlags(Int64 drawingId, SqlTransaction SqlTrx, out DataTable required, Int32? purposeType = null)
    {
      // Reads a drawing's DRAWING_FLAGS rows on the caller's transaction, ordered by DF_FLAG_ID
      // and optionally limited to one purpose type. The columns come back in the order that
      // SaveDrawingFlags copies by position. On an exception the error is logged, false is
      // returned, and required stays the empty table created at the start.
      DataSet _ds;

      required = new DataTable();
      _ds = new DataSet();

      try
      {
        StringBuilder _sb;

        _sb = new StringBuilder();

        _sb.AppendLine("  SELECT  DF_FLAG_ID                      ");
        _sb.AppendLine("        , DF_FLAG_COUNT                   ");
        _sb.AppendLine("        , DF_FLAG_COUNT_EXCLUDED          ");
        _sb.AppendLine("        , DF_FLAG_COUNT_SPEND             ");
        _sb.AppendLine("        , DF_FLAG_COUNT_ASSIGN            ");
        _sb.AppendLine("        , DF_FLAG_PURPOSE_TYPE            ");
        _sb.AppendLine("    FROM  DRAWING_FLAGS                   ");
        _sb.AppendLine("   WHERE  DF_DRAWING_ID = @pDrawingId     ");
        // The purpose condition and its parameter are added under the same test, so the text and
        // the parameter list always agree.
        if (purposeType.HasValue)
        {
          _sb.AppendLine("  AND  DF_FLAG_PURPOSE_TYPE = @pPurposeType ");
        }
        _sb.AppendLine("ORDER BY  DF_FLAG_ID  ");

        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _sql_cmd.Parameters.Add("@pDrawingId", SqlDbType.BigInt).Value = drawingId;
          if (purposeType.HasValue)
          {
            _sql_cmd.Parameters.Add("@pPurposeType", SqlDbType.Int).Value = purposeType.Value;
          }

          using (SqlDataAdapter _sql_da = new SqlDataAdapter(_sql_cmd))
          {
            _sql_da.Fill(_ds);
          }

          // Fill puts the single SELECT result into the first table of the DataSet.
          required = _ds.Tables[0];
        }

        return true;
      }
      catch (Exception ex)
      {
        Log.Exception(ex);
      }

      return false;
    } // ReadDrawingFlags


    /// <summary>
    /// Inserts or updates drawing required flags.
    /// </summary>
    /// <param name="drawingId"></param>
    /// <param name="required"></param>
    /// <param name="purposeType"></param>
    /// <param name="SqlTrx"></param>
    /// <returns></returns>
    public static Boolean SaveDrawingFlags(Int64 drawingId, DataTable required, Int32 purposeType, SqlTransaction SqlTrx)
    {
      // Replaces the flags of one drawing and purpose type on the caller's transaction: the
      // existing rows for that pair are deleted, then every row of required is inserted. An empty
      // table leaves the pair with no flags. Returns true only when the insert count equals the
      // row count. The delete is not undone here if the insert fails, so the caller's rollback is
      // what restores the old rows.
      DataTable _dt_aux;

      // Clone copies only the schema, and the rows are re-added by position, so required must hold
      // the six columns in ReadDrawingFlags order. The primary key on DF_FLAG_ID rejects a
      // repeated flag id with a ConstraintException. This copy runs outside the try, so that
      // exception, or a null table, reaches the caller instead of returning false.
      _dt_aux = required.Clone();
      _dt_aux.PrimaryKey = new DataColumn[] { _dt_aux.Columns["DF_FLAG_ID"] };
      foreach (DataRow _dr in required.Rows)
      {
        // Rows.Add marks each copy as Added, which is what makes the adapter's Update run
        // InsertCommand for it.
        _dt_aux.Rows.Add(_dr[0], _dr[1], _dr[2], _dr[3], _dr[4], _dr[5]);
      }

      try
      {
        StringBuilder _sb;

        _sb = new StringBuilder();
        _sb.AppendLine("DELETE FROM  DRAWING_FLAGS                                ");
        _sb.AppendLine("      WHERE  DF_DRAWING_ID        = @pDrawingId           ");
        _sb.AppendLine("      AND    DF_FLAG_PURPOSE_TYPE = @pPurposeType         ");

        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _sql_cmd.Parameters.Add("@pDrawingId", SqlDbType.BigInt).Value = drawingId;
          _sql_cmd.Parameters.Add("@pPurposeType", SqlDbType.BigInt).Value = purposeType;

          _sql_cmd.ExecuteNonQuery();
        }

        if (_dt_aux.Rows.Count == 0)
        {
          return true;
        }

        // Reuses the builder for the insert text.
        _sb.Length = 0;
        _sb.AppendLine("INSERT INTO  DRAWING_FLAGS          ");
        _sb.AppendLine("           ( DF_DRAWING_ID          ");
        _sb.AppendLine("           , DF_FLAG_ID             ");
        _sb.AppendLine("           , DF_FLAG_COUNT          ");
        _sb.AppendLine("           , DF_FLAG_COUNT_EXCLUDED ");
        _sb.AppendLine("           , DF_FLAG_COUNT_SPEND    ");
        _sb.AppendLine("           , DF_FLAG_COUNT_ASSIGN   ");
        _sb.AppendLine("           , DF_FLAG_PURPOSE_TYPE   ");
        _sb.AppendLine("           )                        ");
        _sb.AppendLine("    VALUES ( @pDrawingId            ");
        _sb.AppendLine("           , @pFlagId               ");
        _sb.AppendLine("           , @pFlagCount            ");
        _sb.AppendLine("           , @pFlagCountExcluded    ");
        _sb.AppendLine("           , @pFlagCountSpend       ");
        _sb.AppendLine("           , @pFlagCountAssign      ");
        _sb.AppendLine("           , @pFlagPurposeType      ");
        _sb.AppendLine("           )                      ");

        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {
          // Only the drawing id is a fixed value; the other parameters are bound per row through
          // SourceColumn. Each inserted row therefore takes its purpose type from its own
          // DF_FLAG_PURPOSE_TYPE column, not from the purposeType argument.
          _sql_cmd.Parameters.Add("@pDrawingId", SqlDbType.Int).Value = drawingId;
          _sql_cmd.Parameters.Add("@pFlagId", SqlDbType.BigInt).SourceColumn = "DF_FLAG_ID";
          _sql_cmd.Parameters.Add("@pFlagCount", SqlDbType.Int).SourceColumn = "DF_FLAG_COUNT";
          _sql_cmd.Parameters.Add("@pFlagCountExcluded", SqlDbType.Int).SourceColumn = "DF_FLAG_COUNT_EXCLUDED";
          _sql_cmd.Parameters.Add("@pFlagCountSpend", SqlDbType.Int).SourceColumn = "DF_FLAG_COUNT_SPEND";
          _sql_cmd.Parameters.Add("@pFlagCountAssign", SqlDbType.Int).SourceColumn = "DF_FLAG_COUNT_ASSIGN";
          _sql_cmd.Parameters.Add("@pFlagPurposeType", SqlDbType.Int).SourceColumn = "DF_FLAG_PURPOSE_TYPE";

          _sql_cmd.UpdatedRowSource = UpdateRowSource.OutputParameters;
          using (SqlDataAdapter _adapter = new SqlDataAdapter())
          {
            _adapter.InsertCommand = _sql_cmd;
            // Update runs the insert once per Added row and returns how many rows changed;
            // anything short of the full count falls through to false.
            if (_adapter.Update(_dt_aux) == _dt_aux.Rows.Count)
            {
              return true;
            }
          }
        }
      }
      catch (Exception _ex)
      {
        // Only the exception message is logged, and the method then returns false.
        Log.Error(_ex.Message);
      }

      return false;
    } // SaveDrawingFlags

    /// <summary>
    /// Check Flags to be required to play and check the max of the flags to be given in one operation 
    /// </summary>
    /// <param name="accountId"></param>
    /// <param name="required"></param>
    /// <param name="flagRequireType"></param>
    /// <param name="transaction"></param>
    /// <returns></returns>
    public static Boolean CheckAccountFlagsDrawingFilter(Int64 accountId, DataTable required, Boolean flagRequireType, SqlTransaction transaction)
    {
      // The drawing's flag rows are split by which count is NULL: a NULL excluded count marks a
      // required flag, and a NULL required count marks an excluded one. A null or empty table
      // gives null arrays, and both checks then pass, as long as the account's flags can be read.
      DataRow[] _requiredRows = required != null && required.Rows.Count > 0 ? required.Select("DF_FLAG_COUNT_EXCLUDED IS NULL") : null;
      DataRow[] _excludedRows = required != null && required.Rows.Count > 0 ? required.Select("DF_FLAG_COUNT IS NULL") : null;
      DataTable _accountFlags = new DataTable();

      // Without the account's active flags neither check can run, so a read failure rejects the
      // account.
      if (!Promotion.GetActiveFlags(accountId, transaction, out _accountFlags))
      {
        Log.Warning("CommonDrawTicket.CheckAccountFlagsDrawingFilter  Error ocurred in reading from account_flags. AccountId:" + accountId + ".");

        return false;
      }

      // The excluded check runs only when the required check passes.
      return CheckAccountRequiredFlagsDrawingFilter(_requiredRows, _accountFlags, flagRequireType)
          && CheckAccountExcludedFlagsDrawingFilter(_excludedRows, _accountFlags);
    } // CheckAccountFlagsDrawingFilter

    /// <summary>
    /// Decides whether the account holds the required flags. With flagRequireType false, every
    /// required flag must be active with at least DF_FLAG_COUNT; with it true, one such flag is
    /// enough and missing flags are skipped. Example: required A:2 and B:1, account A:1 and B:3.
    /// With false the result is false at A; with true it is true at B.
    /// </summary>
    private static Boolean CheckAccountRequiredFlagsDrawingFilter(DataRow[] required, DataTable accountFlags, Boolean flagRequireType)
    {
      Int32 _accountFlagActive;
      Int32 _requiredNeededCount;

      if (required == null || required.Length == 0)
      {
        // Drawing don't have flags to be required
        return true;
      }

      // When flags are required and the account has none active, neither setting can be satisfied.
      if (accountFlags == null || accountFlags.Rows.Count == 0)
      {
        // The account has no active flags
        return false;
      }

      for (Int32 _index_req = 0; _index_req < required.Length; _index_req++)
      {
        // Finds the account's row for the flag by AF_FLAG_ID, and the second column of that row is
        // taken as the active count.
        DataRow[] _dr = accountFlags.Select("AF_FLAG_ID = " + required[_index_req]["DF_FLAG_ID"]);
        if (!flagRequireType && _dr.Length == 0)
        {
          return false;
        }
        else if (flagRequireType && _dr.Length == 0)
        {
          continue;
        }

        // Player have the flag
        _accountFlagActive = (Int32)_dr[0][1];
        _requiredNeededCount = (Int32)required[_index_req]["DF_FLAG_COUNT"];

        if (!flagRequireType && _accountFlagActive < _requiredNeededCount)
        {
          return false;
        }

        if (flagRequireType && _accountFlagActive >= _requiredNeededCount)
        {
          return true;
        }
      }

      // Reaching the end means every flag passed when flagRequireType is false, and that none
      // reached its count when it is true.
      if (!flagRequireType)
      {
        return true;
      }

      return false;
    } // CheckAccountRequiredFlagsDrawingFilter

    /// <summary>
    /// Fails as soon as the account holds an excluded flag at or above its DF_FLAG_COUNT_EXCLUDED;
    /// flags the account lacks are ignored. Example: excluded C:2 passes with the account at C:1
    /// and fails at C:2. No excluded rows, or no account flags at all, pass at once.
    /// </summary>
    private static Boolean CheckAccountExcludedFlagsDrawingFilter(DataRow[] excluded, DataTable accountFlags)
    {
      Int32 _accountFlagActive;
      Int32 _requiredForbiddenCount;

      if (excluded == null || excluded.Length == 0
        || accountFlags == null || accountFlags.Rows.Count == 0)
      {
        return true;
      }

      for (Int32 _index_req = 0; _index_req < excluded.Length; _index_req++)
      {
        DataRow[] _dr = accountFlags.Select("AF_FLAG_ID = " + excluded[_index_req]["DF_FLAG_ID"]);
        if (_dr.Length == 0)
        {
          continue;
        }

        // Player have the flag
        _accountFlagActive = (Int32)_dr[0][1];
        _requiredForbiddenCount = (Int32)excluded[_index_req]["DF_FLAG_COUNT_EXCLUDED"];
        if (_accountFlagActive >= _requiredForbiddenCount)
        {
          return false;
        }
      }

      return true;
    } // CheckAccountExcludedFlagsDrawingFilter

    /// <summary>
    /// Checks flags
    /// </summary>
    /// <param name="required"></param>
    /// <param name="accountFlags"></param>
    /// <param name="flagRequireType"></param>
    /// <param name="flagsToSpend"></param>
    /// <returns></returns>
    public static Boolean CheckRequiredDrawingFlags(DataTable required, DataTable accountFlags, Boolean flagRequireType, out DataTable flagsToSpend)
    {
      // Works like the required-flag check but on a table with PF_FLAG_ID, PF_FLAG_COUNT and
      // PF_FLAG_COUNT_EXCLUDED columns, and also reports the flag amounts to spend. flagsToSpend
      // stays null unless both tables have rows. An account with no active flags gives false even
      // when nothing is required; an empty required table with active account flags gives true and
      // a null flagsToSpend.
      Boolean _return;
      DataRow[] _rows;
      Int32 _accountFlagActive;
      Int32 _requiredNeededCount;
      Boolean _found_some_flag;

      _return = true;
      _found_some_flag = false;
      flagsToSpend = null;

      if (accountFlags == null || accountFlags.Rows.Count == 0)
      {
        _return = false;
      }

      if (required != null && required.Rows.Count > 0
        && accountFlags != null && accountFlags.Rows.Count > 0)
      {
        flagsToSpend = required.Clone();

        // The loop stops as soon as _return becomes false, which happens only when flagRequireType
        // is false.
        for (Int32 _index_req = 0; _index_req < required.Rows.Count && _return; _index_req++)
        {
          _rows = accountFlags.Select("AF_FLAG_ID = " + required.Rows[_index_req]["PF_FLAG_ID"]);
          if (!flagRequireType && _rows.Length == 0)
          {
            _return = false;
            continue;
          }
          else if (_rows.Length == 0)
          {
            continue;
          }

          _accountFlagActive = (Int32)_rows[0][1];
          _requiredNeededCount = (Int32)required.Rows[_index_req]["PF_FLAG_COUNT"];

          if (!flagRequireType && _accountFlagActive < _requiredNeededCount)
          {
            _return = false;
          }
          else if (flagRequireType && _accountFlagActive >= _requiredNeededCount)
          {
            _found_some_flag = true;
          }

          // With flagRequireType true, every flag the account holds gets a spend row. Below the
          // needed count, the row carries the account's own count; at or above it, the required
          // row is copied as is. Example: required A:3 and B:2 with an account at A:1 and B:5 give
          // spend rows A:1 and B:2.
          if (flagRequireType && _accountFlagActive < _requiredNeededCount)
          {
            // The new row sets only the flag id, the count and a NULL excluded count; any other
            // columns of the cloned schema keep their defaults.
            DataRow _new_spend_row = flagsToSpend.NewRow();

            _new_spend_row["PF_FLAG_ID"] = required.Rows[_index_req]["PF_FLAG_ID"];
            _new_spend_row["PF_FLAG_COUNT"] = _accountFlagActive;
            _new_spend_row["PF_FLAG_COUNT_EXCLUDED"] = DBNull.Value;

            flagsToSpend.Rows.Add(_new_spend_row);
          }
          else if (flagRequireType && _accountFlagActive >= _requiredNeededCount)
          {
            flagsToSpend.ImportRow(required.Rows[_index_req]);
          }
        }

        // With flagRequireType true and no flag meeting its count, the result is false and there
        // is no spend table.
        if (flagRequireType && !_found_some_flag)
        {
          _return = false;
          flagsToSpend = null;
        }
        else if (!flagRequireType)
        {
          // With flagRequireType false, a full pass returns the required table itself, not a copy,
          // as the spend list; on failure flagsToSpend is the empty clone.
          if (_return)
          {
            flagsToSpend = required;
          }
        }
      }

      return _return;
    } // CheckRequiredDrawingFlags

    /// <summary>
    /// Returns the draw numbers awarded to the AccountId since the lower limit opening
    /// </summary>
    /// <param name="AccountId"></param>
    /// <param name="AwardedNumbers"></param>
    /// <returns></returns>
    public static Boolean GetAccountDrawNumbers(Int64 AccountId, ref DrawNumberList AwardedNumbers, Boolean OnlyToday, SqlTransaction SqlTrx, Boolean IsPromoBox = false)
    {
      // Clear runs before the try, so a null list throws to the caller. The list is cleared again
      // if reading fails, so it never holds partial results.
      AwardedNumbers.Clear();

      try
      {
        Int32 _hour_draws_before_opening;
        DateTime _opening_time;

        _hour_draws_before_opening = 0;

        // The general parameter Draws.IgnoreOnlyToday overrides the caller and widens the window
        // whenever it is set.
        if (GeneralParam.GetBoolean("Cashier", "Draws.IgnoreOnlyToday", false))
        {
          OnlyToday = false;
        }
        // Without the today-only restriction, the window reaches back the configured number of
        // hours; with it, the offset stays 0.
        if (!OnlyToday)
        {
          _hour_draws_before_opening = GeneralParam.GetInt32("Cashier", "Draws.HoursBeforeTodayOpening");
        }
        // Today's opening is moved back by that many hours and then passed through Misc.Opening to
        // give the lower limit on award time; for example, 24 hours shifts the reference one day
        // back before Opening is applied.
        _opening_time = WELVOLIA.CommonA.Misc.Opening(WELVOLIA.CommonA.Misc.TodayOpening().AddHours(-_hour_draws_before_opening));

        // The stored procedure's rows are read by position with the same ordinal layout the query
        // in GetSpecificAccountDrawNumbers produces.
        using (SqlCommand _da_cmd = new SqlCommand("GetAccountDrawNumbers", SqlTrx.Connection, SqlTrx))
        {
          _da_cmd.CommandType = CommandType.StoredProcedure;
          _da_cmd.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = AccountId;
          _da_cmd.Parameters.Add("@pLowerLimitDatetime", SqlDbType.DateTime).Value = _opening_time;

          using (SqlDataReader _reader = _da_cmd.ExecuteReader())
          {
            while (_reader.Read())
            {
              // Each result row becomes its own DrawNumbers entry, and rows for the same draw are
              // not merged.
              DrawNumbers _draw_number = new DrawNumbers(new DrawTicket()
              {
                DrawId = _reader.GetInt64(0),
                DrawName = _reader.GetString(1),
                DrawType = (DrawType)_reader.GetInt32(3),
                IsVIP = _reader.GetBoolean(7),
                DrawIsAutoPrint = _reader.GetInt32(8) > 0,
                DrawEntryType = (DrawEntryType)_reader.GetInt32(10),
                HasPeriodOfStudy = _reader.GetBoolean(11)
              }, _reader.GetDateTime(2), 0, 0, _reader.GetInt64(4), _reader.GetInt64(6), 0, _reader.GetInt64(5));

              // Ordinal 4 is also copied to TotalPrintedNumbers after construction.
              _draw_number.TotalPrintedNumbers = _reader.GetInt64(4);

              AwardedNumbers.Add(_draw_number);
            }
          }
        }

        return true;
      }
      catch (Exception _ex)
      {
        // Entries added before the failure are dropped, so the list is empty when false is
        // returned.
        Log.Exception(_ex);
        AwardedNumbers.Clear();

        return false;
      }
    } // GetAccountDrawNumbers

    /// <summary>
    /// Returns the numbers of the given draw awarded to the AccountId since the lower limit opening
    /// </summary>
    /// <param name="AccountId"></param>
    /// <param name="AwardedNumbers"></param>
    /// <returns></returns>
    public static Boolean GetSpecificAccountDrawNumbers(Int64 AccountId, Int64 DrawId, ref DrawNumberList AwardedNumbers, Boolean OnlyToday, SqlTransaction SqlTrx, Boolean IsPromoBox)
    {
      // Same time window and result layout as GetAccountDrawNumbers, but built as inline SQL for
      // one draw and optionally limited to promo-box draws.
      AwardedNumbers.Clear();

      try
      {
        Int32 _hour_draws_before_opening;
        DateTime _opening_time;
        StringBuilder _sb;
        _hour_draws_before_opening = 0;

        if (GeneralParam.GetBoolean("Cashier", "Draws.IgnoreOnlyToday", false))
        {
          OnlyToday = false;
        }
        if (!OnlyToday)
        {
          _hour_draws_before_opening = GeneralParam.GetInt32("Cashier", "Draws.HoursBeforeTodayOpening");
        }
        _opening_time = WELVOLIA.CommonA.Misc.Opening(WELVOLIA.CommonA.Misc.TodayOpening().AddHours(-_hour_draws_before_opening));

        _sb = new StringBuilder();
        _sb.AppendLine("   SELECT   DT_DRAW_ID                                            ");
        _sb.AppendLine("          , DR_NAME                                               ");
        _sb.AppendLine("          , DT_AWARDED_DAY                                        ");
        _sb.AppendLine("          , DR_CREDIT_TYPE                                        ");
        // Ordinal 4 counts the numbers on issued tickets: a ticket holding 5 to 9 adds 9 - 5 + 1 =
        // 5. Ordinal 5 is 0 in this half, and ordinal 6 counts only the numbers granted per
        // points.
        _sb.AppendLine("          , SUM (DT_LAST_NUMBER - DT_FIRST_NUMBER + 1)            ");
        _sb.AppendLine("          , 0                                                     ");
        _sb.AppendLine("          , SUM (CASE WHEN DT_PER_POINTS = 1                      ");
        _sb.AppendLine("                      THEN DT_LAST_NUMBER - DT_FIRST_NUMBER + 1   ");
        _sb.AppendLine("                      ELSE 0 END)                                 ");
        _sb.AppendLine("          , ISNULL(DR_VIP, 0)          as  DR_VIP                 ");
        _sb.AppendLine("          , ISNULL(DR_AUTO_PRINT, 0)   as  DR_AUTO_PRINT          ");
        _sb.AppendLine("          , SUM (CASE WHEN dt_auto_print_status > 0               ");
        _sb.AppendLine("                      THEN 1                                      ");
        _sb.AppendLine("                      ELSE 0 END                                  ");
        _sb.AppendLine("                )                      as  NUM_AUTO_PRINT_PENDING ");
        // DR_AUTO_PRINT is selected a second time as ordinal 10, which becomes the entry type.
        _sb.AppendLine("          , ISNULL(DR_AUTO_PRINT, 0)   as  DR_ENTRY_TYPE          ");
        _sb.AppendLine("          , ISNULL(DR_HAS_SCHEDULE, 0)   as  DR_HAS_SCHEDULE         ");

        // Issued tickets count only from the lower-limit time on and are grouped per awarded day,
        // so one draw may give several rows.
        _sb.AppendLine("     FROM   DRAW_TICKETS WITH (INDEX (IX_draw_id) )               ");
        _sb.AppendLine("          , DRAWS                                                 ");
        _sb.AppendLine("    WHERE   DT_ACCOUNT_ID = @pAccountId                           ");
        _sb.AppendLine("      AND   DT_CREATED   >= @pLowerLimitDatetime                  ");
        _sb.AppendLine("      AND   DT_DRAW_ID    = DR_ID                                 ");
        _sb.AppendLine("      AND   DT_DRAW_ID    = @pDrawId                              ");

        if (IsPromoBox)
        {
          _sb.AppendLine("      AND   DR_VISIBLE_ON_PROMOBOX    = 1                       ");
        }
        _sb.AppendLine(" GROUP BY   DT_DRAW_ID                                            ");
        _sb.AppendLine("          , DR_NAME                                               ");
        _sb.AppendLine("          , DT_AWARDED_DAY                                        ");
        _sb.AppendLine("          , DR_CREDIT_TYPE                                        ");
        _sb.AppendLine("          , DR_VIP                                                ");
        _sb.AppendLine("          , DR_AUTO_PRINT                                         ");
        _sb.AppendLine("          , DR_HAS_SCHEDULE                                         ");
        // UNION ALL appends the pending tickets without removing duplicates, so an issued row and
        // a pending row for the same draw and day stay separate entries.
        _sb.AppendLine(" UNION ALL                                                        ");
        _sb.AppendLine("   SELECT   DTP_DRAW_ID AS DT_DRAW_ID                             ");
        _sb.AppendLine("          , DR_NAME                                               ");
        _sb.AppendLine("          , DTP_AWARDED_DAY AS DT_AWARDED_DAY                     ");
        _sb.AppendLine("          , DR_CREDIT_TYPE                                        ");
        _sb.AppendLine("          , 0                                                     ");
        // Pending tickets fill ordinal 5 with the summed DTP_NUMBER and leave ordinal 4 at 0.
        _sb.AppendLine("          , SUM (DTP_NUMBER)                                      ");
        _sb.AppendLine("          , SUM (CASE WHEN DTP_PER_POINTS = 1                     ");
        _sb.AppendLine("                      THEN DTP_NUMBER                             ");
        _sb.AppendLine("                      ELSE 0 END)                                 ");
        _sb.AppendLine("          , ISNULL(DR_VIP, 0)          as  DR_VIP                 ");
        _sb.AppendLine("          , ISNULL(DR_AUTO_PRINT, 0)   as  DR_AUTO_PRINT          ");
        _sb.AppendLine("          , SUM (CASE WHEN DTP_AUTO_PRINT_STATUS > 0               ");
        _sb.AppendLine("                      THEN 1                                      ");
        _sb.AppendLine("                      ELSE 0 END                                  ");
        _sb.AppendLine("                )                      as  NUM_AUTO_PRINT_PENDING ");
        _sb.AppendLine("          , ISNULL(DR_AUTO_PRINT, 0)   as  DR_ENTRY_TYPE          ");
        _sb.AppendLine("          , ISNULL(DR_HAS_SCHEDULE, 0)   as  DR_HAS_SCHEDULE         ");

        _sb.AppendLine("     FROM   DRAW_TICKETS_PENDING WITH (INDEX (IX_draw_pending_id) )       ");
        _sb.AppendLine("          , DRAWS                                                 ");
        // Pending tickets have no creation-time limit, so all of the account's pending numbers for
        // the draw are counted.
        _sb.AppendLine("    WHERE   DTP_ACCOUNT_ID = @pAccountId                          ");
        _sb.AppendLine("      AND   DTP_DRAW_ID    = DR_ID                                ");
        _sb.AppendLine("      AND   DTP_DRAW_ID    = @pDrawId                                ");
        
        if (IsPromoBox)
        {
          _sb.AppendLine("      AND   DR_VISIBLE_ON_PROMOBOX    = 1                       ");
        }
        _sb.AppendLine(" GROUP BY   DTP_DRAW_ID                                           ");
        _sb.AppendLine("          , DR_NAME                                               ");
        _sb.AppendLine("          , DTP_AWARDED_DAY                                       ");
        _sb.AppendLine("          , DR_CREDIT_TYPE                                        ");
        _sb.AppendLine("          , DR_VIP                                                ");
        _sb.AppendLine("          , DR_AUTO_PRINT                                         ");
        _sb.AppendLine("          , DR_HAS_SCHEDULE                                         ");
        using (SqlCommand _da_cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _da_cmd.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = AccountId;
          _da_cmd.Parameters.Add("@pDrawId", SqlDbType.BigInt).Value = DrawId;
          _da_cmd.Parameters.Add("@pLowerLimitDatetime", SqlDbType.DateTime).Value = _opening_time;

          using (SqlDataReader _reader = _da_cmd.ExecuteReader())
          {
            while (_reader.Read())
            {
              DrawTicket _draw_ticket = new DrawTicket();
              _draw_ticket.DrawId = _reader.GetInt64(0);
              _draw_ticket.DrawName = _reader.GetString(1);
              _draw_ticket.DrawType = (DrawType)_reader.GetInt32(3);
              _draw_ticket.IsVIP = _reader.GetBoolean(7);
              _draw_ticket.DrawIsAutoPrint = _reader.GetInt32(8) > 0;
              _draw_ticket.DrawEntryType = (DrawEntryType)_reader.GetInt32(10);
              _draw_ticket.HasPeriodOfStudy = _reader.GetBoolean(11);
              // Each row, issued or pending, is added as its own DrawNumbers entry.
              AwardedNumbers.Add(new DrawNumbers(_draw_ticket, _reader.GetDateTime(2), 0, 0, _reader.GetInt64(4), _reader.GetInt64(6), 0, _reader.GetInt64(5)));
            }
          }
        }

        return true;
      }
      catch (Exception _ex)
      {
        // Entries already added are dropped on failure, so false always comes with an empty list.
        Log.Exception(_ex);
        AwardedNumbers.Clear();

        return false;
      }
    } // GetSpecificAccountDrawNumbers
    #endregion
  } // DrawTicketLogic
} // WELVOLIA.Common
