//------------------------------------------------------------------------------
//
//   MODULE NAME: DrawTicket.cs
// 
//   DESCRIPTION: Classes to manage Draw Tickets
//
//------------------------------------------------------------------------------

using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using System.Text.RegularExpressions;

namespace WELVOLIA.Common
{
  public class DrawTicket
  {
    /// <summary>
    /// Upper bound on numbers per voucher. LockApplicableDraws takes the smaller of this and the
    /// draw's DR_LIMIT_PER_VOUCHER, so a configured 500 becomes 300 while 50 stays 50.
    /// </summary>
    public const int DEFAULT_MAX_NUMBERS_PER_VOUCHER = 300;

    private DateTime m_creation_date;

    private Int64 m_draw_id;
    private DrawType m_draw_type;

    /// <summary>
    /// Set to true when DR_AUTO_PRINT is above 0. m_draw_entry_type is filled from the same column.
    /// </summary>
    private Boolean m_draw_is_auto_print;
    private DrawEntryType m_draw_entry_type;
    private Int64 m_account_id;

    private Int64 m_first_draw_num;
    private Int64 m_last_draw_num;

    private DrawTicketLogic.GetTicketCodes m_code;

    private VoucherCardDraw m_voucher;

    private Int64 m_ticket_number;

    private String m_holder_name;
    private String m_track_data;

    private String m_draw_name;
    /// <summary>
    /// Per-day, per-player cap read from DR_LIMIT. LockApplicableDraws replaces it with
    /// Int32.MaxValue when the draw is not limited, so a count compared against it never reaches
    /// the cap.
    /// </summary>
    private Int32 m_limit;
    private Int32 m_limit_per_operation;
    /// <summary>
    /// Highest number the draw can hand out. Together with m_last_number or m_first_number it
    /// yields m_max_numbers_available.
    /// </summary>
    private Int64 m_max_number;

    private CardData m_card;
    private String m_header;
    private String m_footer;
    private String m_detail_1;
    private String m_detail_2;
    private String m_detail_3;

    private Decimal m_number_price;
    /// <summary>
    /// Points value taken from the DR_POINTS_LEVELn column chosen by account level. It is zero when
    /// LockApplicableDraws is called with a level of 0 or less.
    /// </summary>
    private Decimal m_number_points;
    /// <summary>
    /// Count of numbers still available, derived in LockApplicableDraws and never negative there.
    /// </summary>
    private Int64 m_max_numbers_available;

    private Decimal m_min_played_pct;
    private Decimal m_min_spent_pct;
    private Decimal m_min_cash_in;
    private Boolean m_first_cash_in_constrained;

    /// <summary>
    /// Last number recorded on the draw. LockApplicableDraws treats -1 as nothing issued yet and
    /// then counts availability from m_first_number inclusive.
    /// </summary>
    private Int64 m_last_number;
    private Int64 m_first_number;
    private Int64 m_max_numbers_per_voucher;

    private Int32 m_n;
    private Int32 m_m;
    private Int32 m_from1;
    private Int32 m_from2;
    private Int32 m_to1;
    private Int32 m_to2;

    private Boolean m_has_bingo_format;

    private Boolean m_is_vip;

    Int32 m_level_filter;
    DrawGenderFilter m_gender_filter;

    private String m_type_document;
    /// <summary>
    /// Stays false until LockApplicableDraws reads DR_FIRST_DOCUMENT.
    /// </summary>
    private Boolean m_first_document = false;

    /// <summary>
    /// Stores N, M and the two From/To pairs exactly as passed, with no range or order checks.
    /// </summary>
    public void SetOffer(Int32 DayMask, Int32 N, Int32 M, Int32 From, Int32 To, Int32 From2, Int32 To2)
    {
      m_n = N;
      m_m = M;
      m_from1 = From;
      m_from2 = From2;
      m_to1 = To;
      m_to2 = To2;
    }

    public String TypeDocument
    {
      get { return m_type_document; }
      set { m_type_document = value; }
    }

    public Boolean FirstDocument
    {
      get { return m_first_document; }
      set { m_first_document = value; }
    }

    public Int64 MaxNumbersPerVoucher
    {
      get { return m_max_numbers_per_voucher; }
      set { m_max_numbers_per_voucher = value; }
    }

    public Int64 FirstNumber
    {
      get { return m_first_number; }
      set { m_first_number = value; }
    }

    public Int64 LastNumber
    {
      get { return m_last_number; }
      set { m_last_number = value; }
    }

    public VoucherCardDraw Voucher
    {
      get { return m_voucher; }
      set { m_voucher = value; }
    }

    public DateTime CreationDate
    {
      get { return m_creation_date; }
      set { m_creation_date = value; }
    }

    public Int64 DrawId
    {
      get { return m_draw_id; }
      set { m_draw_id = value; }
    }

    public DrawType DrawType
    {
      get { return m_draw_type; }
      set { m_draw_type = value; }
    }

    public Boolean DrawIsAutoPrint
    {
      get { return m_draw_is_auto_print; }
      set { m_draw_is_auto_print = value; }
    }

    public DrawEntryType DrawEntryType
    {
      get { return m_draw_entry_type; }
      set { m_draw_entry_type = value; }
    }

    public Int64 AccountId
    {
      get { return m_account_id; }
      set { m_account_id = value; }
    }

    public Int64 FirstDrawNum
    {
      get { return m_first_draw_num; }
      set { m_first_draw_num = value; }
    }

    public Int64 LastDrawNum
    {
      get { return m_last_draw_num; }
      set { m_last_draw_num = value; }
    }

    public Int64 TicketNumber
    {
      get { return m_ticket_number; }
      set { m_ticket_number = value; }
    }

    public String HolderName
    {
      get { return m_holder_name; }
      set { m_holder_name = value; }
    }

    public String TrackData
    {
      get { return m_track_data; }
      set { m_track_data = value; }
    }

    public String DrawName
    {
      get { return m_draw_name; }
      set { m_draw_name = value; }
    }

    public DrawTicketLogic.GetTicketCodes CreationCode
    {
      get { return m_code; }
      set { m_code = value; }
    }

    public Int32 LimitPerDayAndPlayer
    {
      get { return m_limit; }
      set { m_limit = value; }
    }

    public Int32 LimitPerOperation
    {
      get { return m_limit_per_operation; }
      set { m_limit_per_operation = value; }
    }

    public Int64 MaxNumber
    {
      get { return m_max_number; }
      set { m_max_number = value; }
    }

    public CardData Card
    {
      get { return m_card; }
      set { m_card = value; }
    }

    public String Header
    {
      get { return m_header; }
      set { m_header = value; }
    }

    public String Footer
    {
      get { return m_footer; }
      set { m_footer = value; }
    }

    public String Detail1
    {
      get { return m_detail_1; }
      set { m_detail_1 = value; }
    }

    public String Detail2
    {
      get { return m_detail_2; }
      set { m_detail_2 = value; }
    }

    public String Detail3
    {
      get { return m_detail_3; }
      set { m_detail_3 = value; }
    }

    public Decimal NumberPrice
    {
      get { return m_number_price; }
      set { m_number_price = value; }
    }

    /// <summary>
    /// Filled from DR_USE_FIRST_PRICE and DR_NUMBER_FIRST_PRICE. A null in either column arrives as
    /// false or 0.
    /// </summary>
    public Boolean UseFirstNumberPrice { get; set; }
    public Decimal FirstNumberPrice { get; set; }

    /// <summary>
    /// Null unless the draw row has DR_ENTRY_LEVELS_POINTS, whose string is passed to the
    /// LevelsList constructor.
    /// </summary>
    public LevelsList LevelsRequeriment { get; set; }

    public Decimal NumberPoints
    {
      get { return m_number_points; }
      set { m_number_points = value; }
    }

    public Int64 MaxNumbersAvailable
    {
      get { return m_max_numbers_available; }
      set { m_max_numbers_available = value; }
    }

    public Decimal MinPlayedPct
    {
      get { return m_min_played_pct; }
      set { m_min_played_pct = value; }
    }

    public Decimal MinSpentPct
    {
      get { return m_min_spent_pct; }
      set { m_min_spent_pct = value; }
    }

    public Boolean FirstCashInConstrained
    {
      get { return m_first_cash_in_constrained; }
      set { m_first_cash_in_constrained = value; }
    }

    public Decimal MinCashIn
    {
      get { return m_min_cash_in; }
      set { m_min_cash_in = value; }
    }

    public Int32 LevelFilter
    {
      get { return m_level_filter; }
      set { m_level_filter = value; }
    }

    public DrawGenderFilter GenderFilter
    {
      get { return m_gender_filter; }
      set { m_gender_filter = value; }
    }

    public Boolean HasBingoFormat
    {
      get { return m_has_bingo_format; }
      set { m_has_bingo_format = value; }
    }

    public Boolean IsVIP
    {
      get { return m_is_vip; }
      set { m_is_vip = value; }
    }

    /// <summary>
    /// Both lists are created with the ticket, so LockApplicableDraws can call FromXml on them
    /// directly without a null check.
    /// </summary>
    public ProviderList ProviderList = new ProviderList();
    public DrawOfferList DrawOfferList = new DrawOfferList();
  }

  public class DrawTicketLogic
  {
    /// <summary>
    /// Codes a ticket can carry through CreationCode. OK is 0 and the other values name the reason
    /// no ticket was produced.
    /// </summary>
    public enum GetTicketCodes
    {
      OK = 0,
      ERROR = 1,
      NO_SALES = 2,
      NO_DRAW = 3,
      LAST_NUMBER_ERROR = 4,
      NUMBERS_ERROR = 5,
      TICKET_ERROR = 6,
      LIMIT_REACHED = 7,
      DRAW_MAX_REACHED = 8,
      PRESELECTED_DRAW_CHANGED = 9,
      PLAYED_OR_SPENT_REACHED = 10,
      MIN_CASH_IN_REACHED = 11,

      CASHIER_SESSION_CLOSED = 12,
    }

    public enum DrawSearchType
    {
      BY_CREDITS = 0,
      BY_POINTS = 1,
      BY_CASH_IN = 2,
    }

    /// <summary>
    /// Builds a new printable VoucherCardDraw from the ticket's account, card, ticket number,
    /// number range and draw texts, and stores it in DrawTicket.Voucher, replacing any earlier
    /// voucher. SaveVoucherId reads that voucher's Id, so this method must run first. Card is
    /// dereferenced and must already be set. The method reports no failure of its own; its result
    /// is whatever AddStringNumbers returns for the number block.
    /// </summary>
    public static Boolean VoucherGeneration(DrawTicket DrawTicket, SqlTransaction SqlTrx)
    {
      Boolean _is_manual_number_selection;
      Boolean _hide_borders;
      Boolean _show_document_id;

      // Create voucher
      DrawTicket.Voucher = new VoucherCardDraw(PrintMode.Print, SqlTrx);

      // Read from general parameters on each call, with false as the default argument. When true,
      // the border placeholder gets an empty string; otherwise it gets an inline CSS solid 2px
      // black border.
      _hide_borders = GeneralParam.GetBoolean("Cashier.DrawTicket", "BingoFormat.HideBorders", false);

      // Add data to Draw Voucher and print the Draw Voucher
      DrawTicket.Voucher.AddString("VOUCHER_CARD_DRAW_HIDE_BORDERS", _hide_borders ? "" : "border: solid 2px black;");
      DrawTicket.Voucher.AddString("VOUCHER_CARD_ACCOUNT_ID", DrawTicket.AccountId.ToString());
      DrawTicket.Voucher.AddString("VOUCHER_CARD_CARD_ID", DrawTicket.TrackData); // Track Number instead Card Id
      DrawTicket.Voucher.AddString("VOUCHER_CARD_ACCOUNT_NAME", DrawTicket.HolderName);

      // This flag is passed to Card.VoucherAccountInfo together with the whole ticket, and the
      // multi-line text returned fills the account info block.
      _show_document_id = GeneralParam.GetBoolean("Cashier.DrawTicket", "ShowDocumentId", false);
      DrawTicket.Voucher.AddMultipleLineString("VOUCHER_ACCOUNT_INFO", DrawTicket.Card.VoucherAccountInfo(_show_document_id, DrawTicket));

      DrawTicket.Voucher.AddString("VOUCHER_CARD_DRAW_TICKET_NUMBER", DrawTicket.TicketNumber.ToString());
      // The number block is built from FirstDrawNum through LastDrawNum, plus MaxNumber and the
      // bingo-format flag. Its Boolean result becomes this method's return value.
      _is_manual_number_selection = DrawTicket.Voucher.AddStringNumbers("VOUCHER_CARD_DRAW_NUMBERS", DrawTicket.FirstDrawNum, DrawTicket.LastDrawNum, DrawTicket.MaxNumber, DrawTicket.HasBingoFormat);

      DrawTicket.Voucher.AddMultipleLineString("VOUCHER_DRAW_HEADER", DrawTicket.Header);
      DrawTicket.Voucher.AddMultipleLineString("VOUCHER_DRAW_FOOTER", DrawTicket.Footer);

      DrawTicket.Voucher.AddMultipleLineString("VOUCHER_CARD_DRAW_DETAIL_1", DrawTicket.Detail1);
      DrawTicket.Voucher.AddMultipleLineString("VOUCHER_CARD_DRAW_DETAIL_2", DrawTicket.Detail2);
      DrawTicket.Voucher.AddMultipleLineString("VOUCHER_CARD_DRAW_DETAIL_3", DrawTicket.Detail3);

      return _is_manual_number_selection;
    } // VoucherGeneration


    /// <summary>
    /// Links the ticket row to its voucher by writing Voucher.Id into DT_VOUCHER_ID of the
    /// DRAW_TICKETS row whose DT_ID equals TicketNumber. It runs inside the caller's transaction,
    /// which must not be null. Any exception is logged and gives false, including a Voucher that
    /// VoucherGeneration never created, so the caller decides whether to roll back.
    /// </summary>
    public static Boolean SaveVoucherId(DrawTicket Ticket, SqlTransaction SqlTrx)
    {
      StringBuilder _str_sql;

      try
      {

        _str_sql = new StringBuilder();
        _str_sql.AppendLine("UPDATE   DRAW_TICKETS ");
        _str_sql.AppendLine("   SET   DT_VOUCHER_ID = @VoucherId ");
        _str_sql.AppendLine(" WHERE   DT_ID         = @TicketId ");

        using (SqlCommand _cmd = new SqlCommand(_str_sql.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _cmd.Parameters.Add("@VoucherId", SqlDbType.BigInt).Value = Ticket.Voucher.Id;
          _cmd.Parameters.Add("@TicketId", SqlDbType.BigInt).Value = Ticket.TicketNumber;

          // ExecuteNonQuery returns the affected row count. Exactly one row is required: an
          // unknown TicketNumber gives 0 and returns false.
          if (_cmd.ExecuteNonQuery() != 1)
          {
            Log.Error("DrawTicket. Error updating DRAW_TICKETS.");

            return false;
          }

          return true;
        }
      } // end try
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;


    } // SaveVoucherId

    /// <summary>
    /// Non-auto-print shortcut. With IsAutoPrintDraw false, draws whose DR_AUTO_PRINT equals 1 are
    /// never returned.
    /// </summary>
    public static List<DrawTicket> LockApplicableDraws(Int32 AccountLevel, Int64 DrawId, SqlTransaction SqlTrx)
    {
      return LockApplicableDraws(AccountLevel, DrawId, false, SqlTrx);
    }

    /// <summary>
    /// Returns one filled DrawTicket per active draw matching the filters, and locks those draw
    /// rows by running a no-op UPDATE with an OUTPUT clause. With a caller transaction, the locks
    /// last until that transaction ends. With SqlTrx null, the method opens its own connection and
    /// transaction and releases both before returning. DrawId 0 means every priced draw of the
    /// listed credit types; a nonzero DrawId limits the result to that draw. Errors are logged and
    /// give an empty list, which is also the result when no draw matches.
    /// </summary>
    public static List<DrawTicket> LockApplicableDraws(Int32 AccountLevel, Int64 DrawId, Boolean IsAutoPrintDraw, SqlTransaction SqlTrx)
    {
      SqlTransaction _sql_trx;
      SqlConnection _conn;
      StringBuilder _str_sql;
      DrawTicket _draw_ticket;
      List<DrawTicket> _tickets;
      String _col_limit;
      String _col_pointst;
      Int64 _draw_id;
      Int32 _active_auto_print_draw;

      _active_auto_print_draw = 0;
      _str_sql = null;
      _tickets = new List<DrawTicket>();
      _conn = null;
      _sql_trx = null;
      _col_limit = "";
      _col_pointst = "CAST(0 AS MONEY)";
      _draw_id = -1;

      // The column name is built from the level integer, so level 3 gives DR_POINTS_LEVEL3, read
      // through ISNULL so a null counts as 0 points. For levels 0 or below, a constant money zero
      // is used instead, which keeps column 20 a money value for GetSqlMoney.
      if (AccountLevel > 0)
      {
        _col_limit = "DR_POINTS_LEVEL" + AccountLevel;
        _col_pointst = "ISNULL(DELETED." + _col_limit + ", 0)";
      }

      try
      {

        // A local connection is opened only when no transaction is passed in. The finally block
        // disposes both only in that case, leaving a caller's transaction untouched.
        if (SqlTrx == null)
        {
          _conn = WGDB.Connection();
          _sql_trx = _conn.BeginTransaction();
        }
        else
        {
          _sql_trx = SqlTrx;
        }

        // In auto-print mode, the helper picks at most one draw whose DR_AUTO_PRINT is 1. A helper
        // failure is only logged and the query still runs. An id above 0 enables the extra DR_ID
        // clause below.
        if (IsAutoPrintDraw)
        {
          if (!GetAutoPrintDrawTicketWithoutOverlap(_sql_trx, out _draw_id))
          {
            Log.Error("Error in AutoPrintDraw ==> GetAutoPrintDrawTicketWithoutOverlap())");
          } // if
          if (_draw_id > 0)
          {
            _active_auto_print_draw = 1;
          }
        }

        // Setting DR_LAST_NUMBER to itself changes no data, but as an UPDATE it locks every
        // matched row, while OUTPUT DELETED returns the row values. The reader loop depends on
        // this exact column order, so adding or moving a column here means changing the ordinal
        // used below.
        _str_sql = new StringBuilder();
        _str_sql.AppendLine("UPDATE   DRAWS                                     ");
        _str_sql.AppendLine("   SET   DR_LAST_NUMBER = DR_LAST_NUMBER           ");
        _str_sql.AppendLine("OUTPUT   DELETED.DR_ID                             ");
        _str_sql.AppendLine("       , DELETED.DR_CREDIT_TYPE                    ");
        _str_sql.AppendLine("       , DELETED.DR_NUMBER_PRICE                   ");
        _str_sql.AppendLine("       , DELETED.DR_LIMITED                        ");
        _str_sql.AppendLine("       , DELETED.DR_LIMIT                          ");
        _str_sql.AppendLine("       , DELETED.DR_LIMIT_PER_VOUCHER              ");
        _str_sql.AppendLine("       , DELETED.DR_MAX_NUMBER                     ");
        _str_sql.AppendLine("       , ISNULL(DELETED.DR_HEADER, '')             ");
        _str_sql.AppendLine("       , ISNULL(DELETED.DR_FOOTER, '')             ");
        _str_sql.AppendLine("       , ISNULL(DELETED.DR_DETAIL1, '')            ");
        _str_sql.AppendLine("       , ISNULL(DELETED.DR_DETAIL2, '')            ");
        _str_sql.AppendLine("       , ISNULL(DELETED.DR_DETAIL3, '')            ");
        _str_sql.AppendLine("       , DELETED.DR_LAST_NUMBER                    ");
        _str_sql.AppendLine("       , ISNULL(DELETED.DR_MIN_PLAYED_PCT, 0)      ");
        _str_sql.AppendLine("       , ISNULL(DELETED.DR_MIN_SPENT_PCT, 0)       ");
        _str_sql.AppendLine("       , ISNULL(DELETED.DR_MIN_CASH_IN, 0)         ");
        _str_sql.AppendLine("       , DELETED.DR_INITIAL_NUMBER                 ");
        _str_sql.AppendLine("       , DELETED.DR_PROVIDER_LIST                  ");
        _str_sql.AppendLine("       , DELETED.DR_OFFER_LIST                     ");
        _str_sql.AppendLine("       , DELETED.DR_NAME                           ");
        // Column 20 is either the level points value or the constant zero chosen above.
        _str_sql.AppendLine("       , " + _col_pointst);
        _str_sql.AppendLine("       , DELETED.DR_LEVEL_FILTER                   ");
        _str_sql.AppendLine("       , DELETED.DR_GENDER_FILTER                  ");
        _str_sql.AppendLine("       , DELETED.DR_FIRST_CASH_IN_CONSTRAINED      ");
        _str_sql.AppendLine("       , DELETED.DR_LIMIT_PER_OPERATION            ");
        _str_sql.AppendLine("       , DELETED.DR_BINGO_FORMAT                   ");
        _str_sql.AppendLine("       , ISNULL(DELETED.DR_VIP, 0)                 ");
        _str_sql.AppendLine("       , ISNULL(DELETED.DR_AUTO_PRINT, 0)          ");
        _str_sql.AppendLine("       , ISNULL(DELETED.DR_FIRST_DOCUMENT, 0)      ");
        _str_sql.AppendLine("       , DELETED.DR_TYPE_DOCUMENT                  ");
        _str_sql.AppendLine("       , ISNULL(DELETED.DR_USE_FIRST_PRICE, 0)     ");
        _str_sql.AppendLine("       , ISNULL(DELETED.DR_NUMBER_FIRST_PRICE, 0)  ");
        _str_sql.AppendLine("       , DELETED.DR_ENTRY_LEVELS_POINTS            ");
        _str_sql.AppendLine("       , ISNULL(DELETED.DR_TYPE_DOCUMENT, '')      ");
        _str_sql.AppendLine("       , ISNULL(DELETED.DR_FIRST_DOCUMENT, 0)      ");

        // Auto-print search with no given draw: draws with DR_AUTO_PRINT of 2 or more, plus the
        // single draw found by the helper when there is one. Every other call excludes
        // DR_AUTO_PRINT equal to 1, with null counting as 0.
        if (IsAutoPrintDraw && DrawId == 0)
        {
          _str_sql.AppendLine(" WHERE   DR_STARTING_DATE <= GETDATE ()          ");
          _str_sql.AppendLine("   AND   DR_ENDING_DATE   >  GETDATE ()          ");
          _str_sql.AppendLine("   AND   DR_STATUS        =  0                   ");
          if (_active_auto_print_draw == 1)
          {
            _str_sql.AppendLine("   AND   (ISNULL(DR_AUTO_PRINT, 0) >= 2 OR       ");
            _str_sql.AppendLine("          DR_ID = @pDrawId)                      ");
          }
          else
          {
            _str_sql.AppendLine("   AND   ISNULL(DR_AUTO_PRINT, 0) >= 2           ");
          }
        }
        else // DR_AUTO_PRINT = { NULL | 0 | 2 }
        {
          _str_sql.AppendLine(" WHERE   DR_STARTING_DATE <= GETDATE ()          ");
          _str_sql.AppendLine("   AND   DR_ENDING_DATE   >  GETDATE ()          ");
          _str_sql.AppendLine("   AND   DR_STATUS        =  0                   ");
          _str_sql.AppendLine("   AND   (ISNULL(DR_AUTO_PRINT, 0) = 0  OR       ");
          _str_sql.AppendLine("          ISNULL(DR_AUTO_PRINT, 0) >= 2)   ");
        }

        // A given draw is matched by id; with a positive account level it must also have a
        // positive level points column. Without a draw id, the draw needs a positive price and one
        // of the nine credit types bound below.
        if (DrawId != 0)
        {
          if (AccountLevel > 0)
          {
            _str_sql.AppendLine(" AND   " + _col_limit + "  >  0 ");
          }

          _str_sql.AppendLine(" AND   DR_ID = @pDrawId ");
        }
        else
        {
          _str_sql.AppendLine(" AND   DR_NUMBER_PRICE  >  0 ");
          _str_sql.AppendLine(" AND   DR_CREDIT_TYPE IN ( @pDrawType1, @pDrawType2, @pDrawType3, @pDrawType4, @pDrawType5, @pDrawType6, @pDrawType7, @pDrawType8, @pDrawType9 ) ");
        }

        // All nine credit type parameters are bound on every call, even when the WHERE clause for
        // a given draw id does not use them.
        using (SqlCommand _cmd = new SqlCommand(_str_sql.ToString(), _sql_trx.Connection, _sql_trx))
        {
          _cmd.Parameters.Add("@pDrawType1", SqlDbType.Int).Value = DrawType.BY_REDEEMABLE_SPENT;
          _cmd.Parameters.Add("@pDrawType2", SqlDbType.Int).Value = DrawType.BY_PLAYED_CREDIT;
          _cmd.Parameters.Add("@pDrawType3", SqlDbType.Int).Value = DrawType.BY_TOTAL_SPENT;
          _cmd.Parameters.Add("@pDrawType4", SqlDbType.Int).Value = DrawType.BY_CASH_IN;
          _cmd.Parameters.Add("@pDrawType5", SqlDbType.Int).Value = DrawType.BY_CASH_IN_POSTERIORI;
          _cmd.Parameters.Add("@pDrawType6", SqlDbType.Int).Value = DrawType.BY_TITO_TOTAL_COIN;
          _cmd.Parameters.Add("@pDrawType7", SqlDbType.Int).Value = DrawType.BY_TITO_REDEEMABLE;
          _cmd.Parameters.Add("@pDrawType8", SqlDbType.Int).Value = DrawType.BY_TITO_NON_REDEEMABLE;
          _cmd.Parameters.Add("@pDrawType9", SqlDbType.Int).Value = DrawType.BY_TITO_POINTS;

          // @pDrawId carries the helper's draw in the auto-print search and the caller's DrawId
          // otherwise. In the auto-print search it is -1 when the helper found nothing, and the
          // clause using it is then not in the text.
          if (IsAutoPrintDraw && DrawId == 0)
          {
            _cmd.Parameters.Add("@pDrawId", SqlDbType.BigInt).Value = _draw_id;
          }
          else
          {
            _cmd.Parameters.Add("@pDrawId", SqlDbType.BigInt).Value = DrawId;
          }
          using (SqlDataReader _reader = _cmd.ExecuteReader())
          {
            while (_reader.Read())
            {
              // CreationDate is stamped from WGDB.Now as each row is read.
              _draw_ticket = new DrawTicket();
              _draw_ticket.CreationDate = WGDB.Now;
              _draw_ticket.DrawId = _reader.GetInt64(0);
              _draw_ticket.DrawType = (DrawType)_reader.GetInt32(1);
              _draw_ticket.NumberPrice = _reader.GetSqlMoney(2).Value;
              _draw_ticket.NumberPoints = _reader.GetSqlMoney(20).Value;

              Boolean _limited;

              // An unlimited draw gets Int32.MaxValue in place of the DR_LIMIT value read just
              // before.
              _limited = _reader.GetBoolean(3);
              _draw_ticket.LimitPerDayAndPlayer = _reader.GetInt32(4);
              if (!_limited)
              {
                _draw_ticket.LimitPerDayAndPlayer = int.MaxValue;
              }

              // Capped at DEFAULT_MAX_NUMBERS_PER_VOUCHER, whatever the draw row allows.
              _draw_ticket.MaxNumbersPerVoucher = Math.Min(_reader.GetInt32(5), DrawTicket.DEFAULT_MAX_NUMBERS_PER_VOUCHER);
              _draw_ticket.MaxNumber = _reader.GetInt64(6);
              _draw_ticket.Header = _reader.GetString(7);
              _draw_ticket.Footer = _reader.GetString(8);
              _draw_ticket.Detail1 = _reader.GetString(9);
              _draw_ticket.Detail2 = _reader.GetString(10);
              _draw_ticket.Detail3 = _reader.GetString(11);
              _draw_ticket.LastNumber = _reader.GetInt64(12);

              _draw_ticket.MinPlayedPct = _reader.GetDecimal(13);
              _draw_ticket.MinSpentPct = _reader.GetDecimal(14);
              _draw_ticket.MinCashIn = _reader.GetDecimal(15);

              _draw_ticket.FirstNumber = _reader.GetInt64(16);

              // Example: MaxNumber 1000 with LastNumber 950 gives 50. LastNumber -1 with
              // FirstNumber 1 gives 1000 - 1 + 1 = 1000. A LastNumber above MaxNumber gives 0
              // rather than a negative count.
              if (_draw_ticket.LastNumber != -1)
              {
                _draw_ticket.MaxNumbersAvailable = Math.Max(0, _draw_ticket.MaxNumber - _draw_ticket.LastNumber);
              }
              else
              {
                _draw_ticket.MaxNumbersAvailable = Math.Max(0, _draw_ticket.MaxNumber - _draw_ticket.FirstNumber + 1);
              }
              // Providers & Offers
              String _xml_data;

              // A null XML column is passed to FromXml as null rather than skipped.
              _xml_data = _reader.IsDBNull(17) ? null : _reader.GetString(17);
              _draw_ticket.ProviderList.FromXml(_xml_data);
              _xml_data = _reader.IsDBNull(18) ? null : _reader.GetString(18);
              _draw_ticket.DrawOfferList.FromXml(_xml_data);

              _draw_ticket.DrawName = _reader.GetString(19);

              _draw_ticket.LevelFilter = _reader.GetInt32(21);
              _draw_ticket.GenderFilter = (DrawGenderFilter)_reader.GetInt32(22);
              _draw_ticket.FirstCashInConstrained = _reader.GetBoolean(23);
              _draw_ticket.LimitPerOperation = _reader.GetInt32(24);
              _draw_ticket.HasBingoFormat = _reader.GetBoolean(25);
              _draw_ticket.IsVIP = _reader.GetBoolean(26);

              // Both the auto-print flag and the entry type come from the DR_AUTO_PRINT value at
              // column 27, with null read as 0. For example, 2 makes DrawIsAutoPrint true and
              // casts 2 to DrawEntryType, while 0 gives false and entry type 0.
              _draw_ticket.DrawIsAutoPrint = _reader.GetInt32(27) > 0;

              _draw_ticket.DrawEntryType = (DrawEntryType)_reader.GetInt32(27);

              // A null first price is mapped to 0 twice: by the ISNULL in the query and by the
              // IsDBNull check.
              _draw_ticket.UseFirstNumberPrice = _reader.GetBoolean(30);
              _draw_ticket.FirstNumberPrice = _reader.IsDBNull(31) ? 0 : _reader.GetDecimal(31);

              // Levels distribution for awards
              if (!_reader.IsDBNull(32)) 
              {
                // LevelsRequeriment stays null for draws without DR_ENTRY_LEVELS_POINTS.
                _draw_ticket.LevelsRequeriment = new LevelsList(_reader.GetString(32));
              }

              // Get column data
              _draw_ticket.TypeDocument = _reader.GetString(33);
              // TypeDocument and FirstDocument are read from the ISNULL copies at columns 33 and
              // 34, so nulls arrive as an empty string and false.
              _draw_ticket.FirstDocument = _reader.GetBoolean(34);

              _tickets.Add(_draw_ticket);
            }
          }
        }

        // The return runs inside the try, so finally still runs. For a local transaction,
        // disposing it without commit rolls it back and releases the locks. No data is lost,
        // because the update wrote back the same values.
        return _tickets;
      } // end try
      catch (Exception _ex)
      {
        // Partial results are discarded, so a failed read never yields half a list. The cleared
        // list is returned after finally.
        Log.Exception(_ex);
        _tickets.Clear();
      }
      finally
      {
        if (SqlTrx == null)
        {
          if (_sql_trx != null)
          {
            _sql_trx.Dispose();
          }

          if (_conn != null)
          {
            try
            {
              _conn.Close();
            }
            catch
            { }
          }
        }
      }

      return _tickets;
    } // LockApplicableDraws

    /// <summary>
    /// Chooses one active draw whose DR_AUTO_PRINT is exactly 1, walking the draws by start date
    /// and then end date. It keeps advancing while start dates strictly increase, so with distinct
    /// starts the latest-started draw wins. On the first tie it returns the earlier row of the tied
    /// pair and stops: for A at 10:00, B at 11:00 and C at 11:00, DrawId goes A, then B, then C,
    /// and is set back to B. With no rows, DrawId stays -1 and the method still returns true; it
    /// returns false only after logging an exception.
    /// </summary>
    private static Boolean GetAutoPrintDrawTicketWithoutOverlap(SqlTransaction SqlTrans, out Int64 DrawId)
    {
      StringBuilder _sb;
      Boolean _is_first;
      DataTable _sl_dt;
      DateTime _previous_incio;
      Int64 _previous_draw_aux;

      DrawId = -1;
      _sb = new StringBuilder();
      _is_first = true;

      _previous_draw_aux = -1;
      _previous_incio = DateTime.MinValue;
      _sl_dt = new DataTable();
      try
      {
        _sb.AppendLine("  SELECT   DR_ID                           ");
        _sb.AppendLine("         , DR_STARTING_DATE                ");
        _sb.AppendLine("         , DR_ENDING_DATE                  ");
        _sb.AppendLine("    FROM   DRAWS                           ");
        _sb.AppendLine("   WHERE   DR_STARTING_DATE <= GETDATE ()  ");
        _sb.AppendLine("     AND   DR_ENDING_DATE   >  GETDATE ()  ");
        _sb.AppendLine("     AND   DR_STATUS        =  0           ");
        _sb.AppendLine("     AND   DR_AUTO_PRINT    = 1            ");
        _sb.AppendLine("ORDER BY   DR_STARTING_DATE  ASC           ");
        _sb.AppendLine("         , DR_ENDING_DATE    ASC           ");

        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), SqlTrans.Connection, SqlTrans))
        {

          _sql_cmd.Parameters.Add("@pDrawType1", SqlDbType.Int).Value = DrawType.BY_REDEEMABLE_SPENT;

          using (SqlDataAdapter _sl_da = new SqlDataAdapter(_sql_cmd))
          {
            _sl_da.Fill(_sl_dt);

            foreach (DataRow _dr_draw in _sl_dt.Rows)
            {

              DrawId = (Int64)_dr_draw["DR_ID"];

              // The first row is always accepted, even if its start date equaled
              // DateTime.MinValue.
              if (_previous_incio < (DateTime)_dr_draw["DR_STARTING_DATE"] || _is_first)
              {
                _previous_incio = (DateTime)_dr_draw["DR_STARTING_DATE"];
              }
              else if (_previous_incio == (DateTime)_dr_draw["DR_STARTING_DATE"])
              {
                DrawId = _previous_draw_aux;
                break;
              }
              else
              {
                break;
              }

              // Id of the row just accepted, used when the next row ties with it on start date.
              _previous_draw_aux = (Int64)_dr_draw["DR_ID"];
              _is_first = false;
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
    /// Replaces the contents of AwardedNumbers with one DrawNumbers entry per draw and awarded day,
    /// covering the account's tickets created since a lower time bound. Each entry carries the
    /// total numbers issued, the numbers on points tickets and the count of pending auto-print
    /// tickets. The list is cleared first and again on failure, so after a false return it is
    /// empty. The caller's transaction must not be null.
    /// </summary>
    public static Boolean GetAccountDrawNumbers(Int64 AccountId, ref DrawNumberList AwardedNumbers, Boolean OnlyToday, SqlTransaction SqlTrx)
    {
      StringBuilder _sql_txt;
      DateTime _from;
      Int32 _hours_before;
      AwardedNumbers.Clear();

      try
      {
        // Set hours back according to mode
        _hours_before = 0;
        // With OnlyToday the shift is 0 hours. Otherwise the configured
        // Draws.HoursBeforeTodayOpening hours are subtracted from today's opening before
        // Misc.Opening is applied; for example, 24 moves that moment one day back.
        if (!OnlyToday)
        {
          _hours_before = GeneralParam.GetInt32("Cashier", "Draws.HoursBeforeTodayOpening");
        }
        // The resulting bound is compared against DT_CREATED, inclusive.
        _from = Misc.Opening(Misc.TodayOpening().AddHours(-_hours_before));

        _sql_txt = new StringBuilder();
        _sql_txt.AppendLine("   SELECT   DT_DRAW_ID                                            ");
        _sql_txt.AppendLine("          , DR_NAME                                               ");
        _sql_txt.AppendLine("          , DT_AWARDED_DAY                                        ");
        _sql_txt.AppendLine("          , DR_CREDIT_TYPE                                        ");
        // Each ticket covers an inclusive number range, so tickets 1–10 and 21–25 count 10 + 5 =
        // 15 numbers in their group.
        _sql_txt.AppendLine("          , SUM (DT_LAST_NUMBER - DT_FIRST_NUMBER + 1)            ");
        // Calculate number of per points if set
        _sql_txt.AppendLine("          , SUM (CASE WHEN DT_PER_POINTS = 1                      "); // Add column for check of points
        // Same count, limited to tickets with DT_PER_POINTS = 1. In the example above, if only the
        // second ticket came from points, this gives 5.
        _sql_txt.AppendLine("                      THEN DT_LAST_NUMBER - DT_FIRST_NUMBER + 1   ");
        _sql_txt.AppendLine("                      ELSE 0 END)                                 ");
        _sql_txt.AppendLine("          , ISNULL(DR_VIP, 0)          as  DR_VIP                 ");
        _sql_txt.AppendLine("          , ISNULL(DR_AUTO_PRINT, 0)   as  DR_AUTO_PRINT          ");
        // Counts tickets, not numbers, whose dt_auto_print_status is above 0.
        _sql_txt.AppendLine("          , SUM (CASE WHEN dt_auto_print_status > 0               ");
        _sql_txt.AppendLine("                      THEN 1                                      ");
        _sql_txt.AppendLine("                      ELSE 0 END                                  ");
        _sql_txt.AppendLine("                )                      as  NUM_AUTO_PRINT_PENDING ");
        // DR_ENTRY_TYPE is DR_AUTO_PRINT under a second alias, so entry type and auto-print flag
        // come from one value, as in LockApplicableDraws.
        _sql_txt.AppendLine("          , ISNULL(DR_AUTO_PRINT, 0)   as  DR_ENTRY_TYPE          ");
        // The table hint forces SQL Server to use the IX_draw_id index on DRAW_TICKETS. The query
        // fails if that index does not exist.
        _sql_txt.AppendLine("     FROM   DRAW_TICKETS WITH (INDEX (IX_draw_id) )               ");
        _sql_txt.AppendLine("          , DRAWS                                                 ");
        _sql_txt.AppendLine("    WHERE   DT_ACCOUNT_ID = @pAccountId                           ");
        _sql_txt.AppendLine("      AND   DT_CREATED   >= @pLowerLimitDatetime                  ");
        _sql_txt.AppendLine("      AND   DT_DRAW_ID    = DR_ID                                 ");
        // Group by draw id and day
        _sql_txt.AppendLine(" GROUP BY   DT_DRAW_ID                                            ");
        // Every non-aggregated column in the SELECT appears in this list, as SQL Server requires
        // for GROUP BY.
        _sql_txt.AppendLine("          , DR_NAME                                               ");
        _sql_txt.AppendLine("          , DT_AWARDED_DAY                                        ");
        _sql_txt.AppendLine("          , DR_CREDIT_TYPE                                        ");
        _sql_txt.AppendLine("          , DR_VIP                                                ");
        _sql_txt.AppendLine("          , DR_AUTO_PRINT                                         ");

        using (SqlCommand _cmd = new SqlCommand(_sql_txt.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _cmd.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = AccountId;
          _cmd.Parameters.Add("@pLowerLimitDatetime", SqlDbType.DateTime).Value = _from;

          using (SqlDataReader _reader = _cmd.ExecuteReader())
          {
            while (_reader.Read())
            {
              DrawTicket _dr = new DrawTicket();
              _dr.DrawId = _reader.GetInt64(0);
              _dr.DrawName = _reader.GetString(1);
              _dr.DrawType = (DrawType)_reader.GetInt32(3);
              _dr.IsVIP = _reader.GetBoolean(6);
              _dr.DrawIsAutoPrint = _reader.GetInt32(7) > 0;
              _dr.DrawEntryType = (DrawEntryType)_reader.GetInt32(9);

              // Level and specific counts are passed as 0. Total, per-points and pending counts
              // come from the grouped sums at columns 4, 5 and 8.
              AwardedNumbers.Add(new DrawNumbers(_dr,
                                                 _reader.GetDateTime(2), // Day
                                                 0, //Level
                                                 0, // Speficic
                                                 _reader.GetInt64(4), // Total
                                                 _reader.GetInt64(5), // Per points
                                                 _reader.GetInt32(8))); // NUM_AUTO_PRINT_PENDING
            }
          }
        }

        return true;
      } // end try
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }
      // Clearing again drops any entries added before the exception.
      AwardedNumbers.Clear();

      return false;
    }
  }
}
