/*
 * Holds one draw ticket's settings, account and card data, print texts, pricing and eligibility
 * filters as mutable state with no validation. Most members are plain properties over private
 * fields, or auto-properties, that a caller fills one by one. The constructor records which method
 * created the instance, and ToString reports it. SetOffer stores six offer bounds in one call.
 * EventInDrawRange checks a timestamp against StartingDate and EndingDate, so those two must be
 * set first for the result to mean anything.
 */
using System;
using WELVOLIA.Common;
using Bralavia.Constants.Legacy;
using Bralavia.Constants.Legacy.Draws;
using Bralavia.Vouchers.Application.VoucherBusinessLogics;

namespace WELVOLIA.Common
{
  public class DrawTicket
  {
    /// <summary>
    /// Captures the calling method at construction time so that the instance can later say where it
    /// came from. This costs a stack inspection on every construction.
    /// </summary>
    public DrawTicket()
    {
      // Frame 0 is this constructor, so frame 1 is the method that ran the new expression. When
      // the JIT inlines that caller, the reported method can be a different one.
      var frame = new System.Diagnostics.StackFrame(1);
      var method = frame.GetMethod();
      var type = method.DeclaringType;
      var name = method.Name;

      // The type is formatted through its ToString, which gives the full type name. A Load method
      // on type X.Loader gives "X.Loader:Load".
      creator = string.Format("{0}:{1}", type, name);
    }

    /// <summary>
    /// Set only by the constructor and read only by ToString, so it describes the creator and not
    /// any later change.
    /// </summary>
    string creator;

    #region " Const "

    /// <summary>
    /// Nothing shown reads this constant. MaxNumbersPerVoucher does not take its value, so a new
    /// ticket starts at 0 there until a caller sets it.
    /// </summary>
    public const int DEFAULT_MAX_NUMBERS_PER_VOUCHER = 300;

    #endregion  // Const

    #region " Overrides "

    /// <summary>
    /// For the creator in the example above, this returns "DrawTicket::CreatedOn = X.Loader:Load".
    /// </summary>
    public override string ToString()
    {
      return "DrawTicket::CreatedOn = " + this.creator;
    }

    #endregion 

    #region " Members "


    /// <summary>
    /// None of these fields has an initializer. Numbers start at 0, bools at false, DateTimes at
    /// DateTime.MinValue, and references and strings at null until their property is set.
    /// </summary>
    private DateTime m_creation_date;
    private long m_draw_id;
    private DrawType m_draw_type;
    private bool m_draw_is_auto_print;
    private DrawEntryType m_draw_entry_type;
    private long m_account_id;
    private long m_first_draw_num;
    private long m_last_draw_num;
    private string m_draw_name;
    private Bralavia.Constants.Legacy.DrawTicketLogic.GetTicketCodes m_code;
    private int m_limit;
    private int m_limit_per_operation;
    private long m_max_number;
    private long m_ticket_number;
    private VoucherCardDraw m_voucher;
    private string m_holder_name;
    private string m_track_data;
    private CardData m_card;
    private string m_header;
    private string m_footer;
    private string m_detail_1;
    private string m_detail_2;
    private string m_detail_3;
    private decimal m_number_price;
    private decimal m_number_points;
    private long m_max_numbers_available;
    private decimal m_min_played_pct;
    private decimal m_min_spent_pct;
    private bool m_first_cash_in_constrained;
    private decimal m_min_cash_in;
    private long m_last_number;
    private long m_first_number;
    private long m_max_numbers_per_voucher;
    /// <summary>
    /// These six fields are written only by SetOffer, and no property exposes them.
    /// </summary>
    private int m_n;
    private int m_m;
    private int m_from1;
    private int m_from2;
    private int m_to1;
    private int m_to2;
    private bool m_has_bingo_format;
    private bool m_is_vip;
    private DRAW_OFFER_SOURCE m_origin;
    private int m_level_filter;
    private DrawGenderFilter m_gender_filter;
    private Promotion.PROMOTION_CREATED_ACCOUNT_FILTER m_created_account_filter;
    private Promotion.PROMOTION_BIRTHDAY_FILTER m_age_filter;
    private Promotion.PROMOTION_BIRTHDAY_FILTER m_birthday_filter;
    private int m_age_from;
    private int m_age_to;
    private bool m_all_accounts;
    private int m_working_days_included;
    private int m_anniversary_year_from;
    private int m_anniversary_year_to;
    private bool m_flag_require;
    private bool m_flag_require_type;
    private bool m_flag_assign_require;
    private bool m_has_period_of_study;
    private String m_type_document;
    private bool m_first_document;

    /// <summary>
    /// Each instance gets its own empty collections. Callers can add to them without a null check,
    /// and two tickets never share a list unless a caller replaces one.
    /// </summary>
    public TerminalList TerminalList = new TerminalList();
    public DrawOfferList DrawOfferList = new DrawOfferList();
    public DrawOfferCashInConditionList CashInConditionList = new DrawOfferCashInConditionList();
    /// <summary>
    /// A new DataTable has no columns. Whoever fills Flags must define its schema first.
    /// </summary>
    public System.Data.DataTable Flags = new System.Data.DataTable();
    public NationalityList NationalityList = new NationalityList();

    /// <summary>
    /// These bounds are read by EventInDrawRange. If both are left at DateTime.MinValue, that
    /// method returns false for every time.
    /// </summary>
    private DateTime m_starting_date;
    private DateTime m_ending_date;

    #endregion

    #region " Properties "

    public String TypeDocument
    {
      set { m_type_document = value; }
      get { return m_type_document; }
    }

    public Boolean FirstDocument
    {
      set { m_first_document = value; }
      get { return m_first_document; }
    }

    public long MaxNumbersPerVoucher
    {
      set { m_max_numbers_per_voucher = value; }
      get { return m_max_numbers_per_voucher; }
    }//MaxNumbersPerVoucher

    public long FirstNumber
    {
      set { m_first_number = value; }
      get { return m_first_number; }
    }//FirstNumber

    public long LastNumber
    {
      set { m_last_number = value; }
      get { return m_last_number; }
    }//LastNumber

    public VoucherCardDraw Voucher
    {
      set { m_voucher = value; }
      get { return m_voucher; }
    }//Voucher

    public DateTime CreationDate
    {
      set { m_creation_date = value; }
      get { return m_creation_date; }
    }

    public long DrawId
    {
      set { m_draw_id = value; }
      get { return m_draw_id; }
    }//DrawId

    public DrawType DrawType
    {
      set { m_draw_type = value; }
      get { return m_draw_type; }
    }//DrawType

    public bool DrawIsAutoPrint
    {
      set { m_draw_is_auto_print = value; }
      get { return m_draw_is_auto_print; }
    }//DrawIsAutoPrint

    public DrawEntryType DrawEntryType
    {
      set { m_draw_entry_type = value; }
      get { return m_draw_entry_type; }
    }

    public long AccountId
    {
      set { m_account_id = value; }
      get { return m_account_id; }
    }//AccountId 

    public long FirstDrawNum
    {
      set { m_first_draw_num = value; }
      get { return m_first_draw_num; }
    }//FirstDrawNum

    public long LastDrawNum
    {
      set { m_last_draw_num = value; }
      get { return m_last_draw_num; }
    }//LastDrawNum


    public long TicketNumber
    {
      set { m_ticket_number = value; }
      get { return m_ticket_number; }
    }//TicketNumber

    public DRAW_OFFER_SOURCE Origin
    {
      set { m_origin = value; }
      get { return m_origin; }
    }//Origin

    public string HolderName
    {
      set { m_holder_name = value; }
      get { return m_holder_name; }
    }//HolderName

    public string TrackData
    {
      set { m_track_data = value; }
      get { return m_track_data; }
    }//TrackData

    public string DrawName
    {
      set { m_draw_name = value; }
      get { return m_draw_name; }
    }//DrawName

    public Bralavia.Constants.Legacy.DrawTicketLogic.GetTicketCodes CreationCode
    {
      set { m_code = value; }
      get { return m_code; }
    }//CreationCode

    public int LimitPerDayAndPlayer
    {
      set { m_limit = value; }
      get { return m_limit; }
    }//LimitPerDayAndPlayer

    public int LimitPerOperation
    {
      set { m_limit_per_operation = value; }
      get { return m_limit_per_operation; }
    }//LimitPerOperation

    public long MaxNumber
    {
      set { m_max_number = value; }
      get { return m_max_number; }
    }//MaxNumber

    public CardData Card
    {
      set { m_card = value; }
      get { return m_card; }
    }//Card

    public string Header
    {
      set { m_header = value; }
      get { return m_header; }
    }//Header

    public string Footer
    {
      set { m_footer = value; }
      get { return m_footer; }
    }//Footer

    public string Detail1
    {
      set { m_detail_1 = value; }
      get { return m_detail_1; }
    }//Detail1

    public string Detail2
    {
      set { m_detail_2 = value; }
      get { return m_detail_2; }
    }//Detail2

    public string Detail3
    {
      set { m_detail_3 = value; }
      get { return m_detail_3; }
    }//Detail3

    public decimal NumberPrice
    {
      set { m_number_price = value; }
      get { return m_number_price; }
    }

    /// <summary>
    /// UseFirstNumberPrice and FirstNumberPrice are auto-properties that are not tied to
    /// NumberPrice. Nothing here switches between the two prices.
    /// </summary>
    public bool UseFirstNumberPrice { set; get; }

    public decimal FirstNumberPrice { set; get; }

    public LevelsList LevelsRequeriment { set; get; }

    public decimal NumberPoints
    {
      set { m_number_points = value; }
      get { return m_number_points; }
    }

    public long MaxNumbersAvailable
    {
      set { m_max_numbers_available = value; }
      get { return m_max_numbers_available; }
    }

    public decimal MinPlayedPct
    {
      set { m_min_played_pct = value; }
      get { return m_min_played_pct; }
    }

    public decimal MinSpentPct
    {
      set { m_min_spent_pct = value; }
      get { return m_min_spent_pct; }
    }

    public bool FirstCashInConstrained
    {
      set { m_first_cash_in_constrained = value; }
      get { return m_first_cash_in_constrained; }
    }

    public decimal MinCashIn
    {
      set { m_min_cash_in = value; }
      get { return m_min_cash_in; }
    }

    public int LevelFilter
    {
      set { m_level_filter = value; }
      get { return m_level_filter; }
    }

    public DrawGenderFilter GenderFilter
    {
      set { m_gender_filter = value; }
      get { return m_gender_filter; }
    }

    /// <summary>
    /// BirthdayFilter and AgeFilter share an enum type but keep separate fields, so setting one
    /// does not change the other.
    /// </summary>
    public Promotion.PROMOTION_BIRTHDAY_FILTER BirthdayFilter
    {
      set { m_birthday_filter = value; }
      get { return m_birthday_filter; }
    }

    public Promotion.PROMOTION_BIRTHDAY_FILTER AgeFilter
    {
      set { m_age_filter = value; }
      get { return m_age_filter; }
    }

    /// <summary>
    /// Backed by m_all_accounts. The property name and the field name differ, so go by which one
    /// the calling code reads.
    /// </summary>
    public bool AccountFiltered
    {
      set { m_all_accounts = value; }
      get { return m_all_accounts; }
    }

    /// <summary>
    /// BirthdayAgeFrom and BirthdayAgeTo store into m_age_from and m_age_to. No check is made that
    /// From is at most To.
    /// </summary>
    public int BirthdayAgeFrom
    {
      set { m_age_from = value; }
      get { return m_age_from; }
    }

    public int BirthdayAgeTo
    {
      set { m_age_to = value; }
      get { return m_age_to; }
    }

    public Promotion.PROMOTION_CREATED_ACCOUNT_FILTER CreatedAccountFilter
    {
      set { m_created_account_filter = value; }
      get { return m_created_account_filter; }
    }

    public int WorkingDaysIncluded
    {
      set { m_working_days_included = value; }
      get { return m_working_days_included; }
    }

    public int AnniversaryYearFrom
    {
      set { m_anniversary_year_from = value; }
      get { return m_anniversary_year_from; }
    }

    public int AnniversaryYearTo
    {
      set { m_anniversary_year_to = value; }
      get { return m_anniversary_year_to; }
    }

    public bool FlagRequire
    {
      set { m_flag_require = value; }
      get { return m_flag_require; }
    }

    public bool FlagRequireType
    {
      set { m_flag_require_type = value; }
      get { return m_flag_require_type; }
    }

    public bool FlagAssignRequire
    {
      set { m_flag_assign_require = value; }
      get { return m_flag_assign_require; }
    }

    public bool HasBingoFormat
    {
      set { m_has_bingo_format = value; }
      get { return m_has_bingo_format; }
    }

    public bool HasPeriodOfStudy
    {
      set { m_has_period_of_study = value; }
      get { return m_has_period_of_study; }
    }

    public bool IsVIP
    {
      set { m_is_vip = value; }
      get { return m_is_vip; }
    }

    public DateTime StartingDate
    {
      get { return m_starting_date; }
      set { m_starting_date = value; }
    }

    public DateTime EndingDate
    {
      get { return m_ending_date; }
      set { m_ending_date = value; }
    }
    #endregion

    #region Methods

    /// <summary>
    /// Only N, M and the four bounds are stored. Repeated calls overwrite all six fields together.
    /// </summary>
    public void SetOffer(int DayMask, int N, int M, int From, int To, int From2, int To2)
    {
      m_n = N;
      m_m = M;
      // The parameter order is From, To, From2, To2, while the fields take them as m_from1, m_to1,
      // m_from2, m_to2. Swapping the arguments puts a bound in the wrong field without any error.
      m_from1 = From;
      m_from2 = From2;
      m_to1 = To;
      m_to2 = To2;
    }//SetOffer

    /// <summary>
    /// Tests a half-open range: StartingDate is included and EndingDate is excluded.
    /// </summary>
    public Boolean EventInDrawRange(DateTime eventDateTime)
    {
      // With a start of 10:00 and an end of 12:00, the time 10:00 gives true, 11:59 gives true and
      // 12:00 gives false. DateTime comparison uses ticks only, so values of different Kind are
      // compared as they stand.
      return (StartingDate <= eventDateTime && eventDateTime < EndingDate);
    }
    #endregion
  }
}
