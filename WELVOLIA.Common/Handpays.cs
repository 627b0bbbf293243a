/*
 * Holds one handpay record as plain properties and offers static helpers around it. The helpers
 * read payment-mode and cashier settings from GeneralParam, turn handpay type and status codes
 * into localized labels, and load a single HANDPAYS row by transaction id or by ticket id. Both
 * loaders run the same 33-column SELECT and apply the same defaults for NULL columns: -1 for ids,
 * empty strings, WGDB.Now for dates and zero for amounts. The transaction-id loader runs inside
 * the caller's SqlTransaction and passes amounts through dbo.ApplyExchange2 with 'EUR' as the
 * target. The ticket-id loader opens its own DB_TRX and uses the RegionalOptions currency code
 * instead.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Security.Cryptography;
using System.Text;
using Bralavia.Constants.Legacy;
using Bralavia.Database;
using Bralavia.Taxes.Application;

namespace WELVOLIA.Common
{
  public partial class Handpays
  {
    /// <summary>
    /// Terminal id from HP_TERMINAL_ID. The loaders store -1 when the column is NULL, so callers
    /// test for -1 rather than zero.
    /// </summary>
    private Int32 m_hp_terminal_id;
    private String m_hp_game_base_name;
    private DateTime m_hp_datetime;
    private DateTime m_hp_previous_meters;
    /// <summary>
    /// Amount as returned by dbo.ApplyExchange2 in the loaders. It starts from HP_AMT0 when
    /// present, otherwise HP_AMOUNT, so it can differ from the stored HP_AMOUNT column.
    /// </summary>
    private Currency m_hp_amount;
    /// <summary>
    /// Neither loader in this file fills this field, so after a load it keeps its default value.
    /// </summary>
    private Currency m_hp_original_amount;
    private String m_hp_te_name;
    private String m_hp_te_provider_id;
    private Int64 m_hp_movement_id;
    private Int32 m_hp_type;
    private Int64 m_hp_play_session_id;
    private Int32 m_hp_site_jackpot_index;
    private String m_hp_site_jackpot_name;
    private Int32 m_hp_site_jackpot_awarded_on_terminal_id;
    private Int64 m_hp_site_jackpot_awarded_to_account_id;
    private Int32 m_hp_status;
    private Boolean m_hp_site_jackpot_notified;
    private Int64 m_hp_ticket_id;
    private Int64 m_hp_transaction_id;
    private Int32 m_hp_previous_status;
    private Int64 m_hp_candidate_play_session_id;
    private Int64 m_hp_candidate_prev_play_session_id;
    private Int64 m_hp_progressive_id;
    private Int32 m_hp_level;
    private Int64 m_hp_id;
    private DateTime m_hp_status_changed;
    /// <summary>
    /// The three tax fields are copied as stored and become Decimal.Zero when the column is NULL.
    /// No tax is computed here.
    /// </summary>
    private Decimal m_hp_tax_base_amount;
    private Decimal m_hp_tax_amount;
    private Decimal m_hp_tax_pct;
    /// <summary>
    /// Partial payment in currency units. The loaders read it from the PartialPayCents XML
    /// attribute and divide it by 100.
    /// </summary>
    private Decimal m_hp_partial_pay;
    private Int64 m_hp_operation_id;
    /// <summary>
    /// HP_AMT0 as loaded, falling back to HP_AMOUNT in SQL. It is not exchanged, unlike
    /// m_hp_amount.
    /// </summary>
    private Currency m_hp_amt_0;
    private String m_hp_cur_0;
    private Currency m_hp_amt_1;
    private String m_hp_cur_1;
    private ENUM_TAX_TYPE m_hp_tax_type;
    /// <summary>
    /// Nullable account id with no NULL-to-sentinel convention. Neither loader sets it, so it stays
    /// null unless a caller assigns it.
    /// </summary>
    private Int64? m_account_id;


    public Int32 Hp_Terminal_Id
    {
      get { return m_hp_terminal_id; }
      set { m_hp_terminal_id = value; }
    }

    public String Hp_Game_Base_Name
    {
      get { return m_hp_game_base_name; }
      set { m_hp_game_base_name = value; }
    }

    public DateTime Hp_Datetime
    {
      get { return m_hp_datetime; }
      set { m_hp_datetime = value; }
    }

    /// <summary>
    /// Despite the name this holds a DateTime. The loaders store WGDB.Now when HP_PREVIOUS_METERS
    /// is NULL, so a missing value cannot be told apart from the load time.
    /// </summary>
    public DateTime Hp_Previous_Meters
    {
      get { return m_hp_previous_meters; }
      set { m_hp_previous_meters = value; }
    }

    public Currency Hp_Amount
    {
      get { return m_hp_amount; }
      set { m_hp_amount = value; }
    }

    public Currency Hp_Original_Amount
    {
      get { return m_hp_original_amount; }
      set { m_hp_original_amount = value; }
    }

    public String Hp_Te_Name
    {
      get { return m_hp_te_name; }
      set { m_hp_te_name = value; }
    }

    public String Hp_Te_Provider_Id
    {
      get { return m_hp_te_provider_id; }
      set { m_hp_te_provider_id = value; }
    }

    public Int64 Hp_Movement_Id
    {
      get { return m_hp_movement_id; }
      set { m_hp_movement_id = value; }
    }

    public Int32 Hp_Type
    {
      get { return m_hp_type; }
      set { m_hp_type = value; }
    }

    public Int64 Hp_Play_Session_Id
    {
      get { return m_hp_play_session_id; }
      set { m_hp_play_session_id = value; }
    }

    public Int32 Hp_Site_Jackpot_Index
    {
      get { return m_hp_site_jackpot_index; }
      set { m_hp_site_jackpot_index = value; }
    }

    public String Hp_Site_Jackpot_Name
    {
      get { return m_hp_site_jackpot_name; }
      set { m_hp_site_jackpot_name = value; }
    }

    public Int32 Hp_Site_Jackpot_Awarded_On_Terminal_Id
    {
      get { return m_hp_site_jackpot_awarded_on_terminal_id; }
      set { m_hp_site_jackpot_awarded_on_terminal_id = value; }
    }

    public Int64 Hp_Site_Jackpot_Awarded_To_Account_Id
    {
      get { return m_hp_site_jackpot_awarded_to_account_id; }
      set { m_hp_site_jackpot_awarded_to_account_id = value; }
    }

    public Int32 Hp_Status
    {
      get { return m_hp_status; }
      set { m_hp_status = value; }
    }

    public Int32 Hp_Previous_Status
    {
      get { return m_hp_previous_status; }
      set { m_hp_previous_status = value; }
    }

    public Boolean Hp_Site_Jackpot_Notified
    {
      get { return m_hp_site_jackpot_notified; }
      set { m_hp_site_jackpot_notified = value; }
    }

    public Int64 Hp_Ticket_Id
    {
      get { return m_hp_ticket_id; }
      set { m_hp_ticket_id = value; }
    }

    public Int64 Hp_Transaction_Id
    {
      get { return m_hp_transaction_id; }
      set { m_hp_transaction_id = value; }
    }

    public Int64 Hp_Candidate_Play_Session_Id
    {
      get { return m_hp_candidate_play_session_id; }
      set { m_hp_candidate_play_session_id = value; }
    }

    public Int64 Hp_Candidate_Prev_Play_Session_Id
    {
      get { return m_hp_candidate_prev_play_session_id; }
      set { m_hp_candidate_prev_play_session_id = value; }
    }

    public Int64 Hp_Progressive_Id
    {
      get { return m_hp_progressive_id; }
      set { m_hp_progressive_id = value; }
    }

    public Int32 Hp_Level
    {
      get { return m_hp_level; }
      set { m_hp_level = value; }
    }

    public Int64 Hp_Id
    {
      get { return m_hp_id; }
      set { m_hp_id = value; }
    }

    public DateTime Hp_Status_Changed
    {
      get { return m_hp_status_changed; }
      set { m_hp_status_changed = value; }
    }

    public Decimal Hp_Tax_Base_Amount
    {
      get { return m_hp_tax_base_amount; }
      set { m_hp_tax_base_amount = value; }
    }

    public Decimal Hp_Tax_Amount
    {
      get { return m_hp_tax_amount; }
      set { m_hp_tax_amount = value; }
    }

    public Decimal Hp_Tax_Pct
    {
      get { return m_hp_tax_pct; }
      set { m_hp_tax_pct = value; }
    }

    public Decimal Hp_Partial_Pay
    {
      get { return m_hp_partial_pay; }
      set { m_hp_partial_pay = value; }
    }

    public Int64 Hp_Operation_Id
    {
      get { return m_hp_operation_id; }
      set { m_hp_operation_id = value; }
    }

    public Currency Hp_Amt_0
    {
      get { return m_hp_amt_0; }
      set { m_hp_amt_0 = value; }
    }

    public String Hp_Cur_0
    {
      get { return m_hp_cur_0; }
      set { m_hp_cur_0 = value; }
    }

    public Currency Hp_Amt_1
    {
      get { return m_hp_amt_1; }
      set { m_hp_amt_1 = value; }
    }

    public String Hp_Cur_1
    {
      get { return m_hp_cur_1; }
      set { m_hp_cur_1 = value; }
    }

    public ENUM_TAX_TYPE Hp_Tax_Type
    {
      get { return m_hp_tax_type; }
      set { m_hp_tax_type = value; }
    }

    public Int64? Hp_Account_ID
    {
      get { return m_account_id; }
      set { m_account_id = value; }
    }
    /// <summary>
    /// Auto-property with no backing field among the m_ fields, and neither loader sets it.
    /// </summary>
    public String Hp_Account_Name { get; set; }

    /// <summary>
    /// Decides how site jackpots are paid from two SiteJackpot settings. Bonusing.Enabled wins:
    /// when it is true the result is BONUSING whatever PaymentMode holds. Otherwise PaymentMode
    /// equal to 1 gives AUTOMATIC and any other value gives MANUAL. For example, Bonusing.Enabled
    /// false with PaymentMode 2 gives MANUAL.
    /// </summary>
    public static HANDPAY_PAYMENT_MODE SiteJackpotPaymentMode
    {
      get
      {
        return GeneralParam.GetBoolean("SiteJackpot", "Bonusing.Enabled", false)
          ? HANDPAY_PAYMENT_MODE.BONUSING
            : (GeneralParam.GetInt32("SiteJackpot", "PaymentMode") == 1)
          ? HANDPAY_PAYMENT_MODE.AUTOMATIC
          : HANDPAY_PAYMENT_MODE.MANUAL;
      }
    }

    /// <summary>
    /// Reads Cashier.Handpays.DatetimeSelectorEnabled on each access and defaults to false when the
    /// setting is absent. Nothing is cached.
    /// </summary>
    public static Boolean AllowPastHandpayments
    {
      get
      {
        return GeneralParam.GetBoolean("Cashier.Handpays", "DatetimeSelectorEnabled", false);
      }
    }

    /// <summary>
    /// Builds the display label for a handpay type. Codes of 1000 and above are the manual variants
    /// of the base types: the code minus 1000 gives the base type, and the manual flag is set.
    /// Unknown types return an empty string, including manual codes whose base type is unknown.
    /// </summary>
    public static String HandpayTypeString(HANDPAY_TYPE HandpayType, Int32 Level)
    {
      Boolean _is_manual;
      String _tab;
      // The prefix stays empty unless the handpay is manual and the site country matches USA. Only
      // the JACKPOT and MANUAL cases use it.
      _tab = "";
      _is_manual = false;

      if ((Int32)HandpayType >= 1000)
      {
        // Manual
        HandpayType = HandpayType - 1000;
        // CANCELLED_CREDITS reads this flag to pick a separate label instead of using the prefix.
        _is_manual = true;

        // Compares the two-letter resource country code with the conversion of "USA". Sites in any
        // other country never get the prefix.
        if (Resource.CountryISOCode2 == Countries.ISO3toISO2("USA"))
        {
          _tab = Resource.String("STR_FRM_HANDPAYS_018") + " - ";
        }
      }

      switch (HandpayType)
      {
        case HANDPAY_TYPE.JACKPOT:
          // JACKPOT 
          return _tab + Resource.String("STR_FRM_HANDPAYS_017");

        // Level picks the label. Levels 1 to 32 share one string, 64 has its own, and any other
        // level falls through to the generic manual label. That includes 0, 33 to 63, and the -1
        // the loaders store for a NULL level.
        case HANDPAY_TYPE.MANUAL:
          // Manual (189)
          if (Level >= 1 && Level <= 32)
          {
            // 189 Level X  
            return _tab + Resource.String("STR_FRM_HANDPAYS_029");
          }
          else if (Level == 64)
          {
            return _tab + Resource.String("STR_FRM_HANDPAYS_046");
          }
          else
          {
            return _tab + Resource.String("STR_FRM_HANDPAYS_018");
          }
        // This case, CALL_ATTENDANT and SITE_JACKPOT return their label without the prefix, even
        // for manual codes.
        case HANDPAY_TYPE.SPECIAL_PROGRESSIVE:
          // Special progressive
          return Resource.String("STR_FRM_HANDPAYS_019");

        // A manual cancel-credits code, meaning the base value plus 1000, takes the first branch;
        // the plain code takes the second.
        case HANDPAY_TYPE.CANCELLED_CREDITS:
          // CANCEL CREDITS
          if (_is_manual)
          {
            // MANUAL - CANCEL CREDITS
            return Resource.String("STR_FRM_HANDPAYS_047");
          }
          else
          {
            // CANCEL CREDITS
            return Resource.String("STR_FRM_HANDPAYS_020");
          }

        case HANDPAY_TYPE.CALL_ATTENDANT:
          // CALL ATTENDANT
          return Resource.String("STR_FRM_HANDPAYS_026");

        case HANDPAY_TYPE.SITE_JACKPOT:
          // SITE Jackpot
          return Resource.String("STR_FRM_HANDPAYS_044");

        default:
          return "";
      }

    }

    /// <summary>
    /// Maps a status code to one label. The checks run in a fixed order and the first one
    /// StatusActivated accepts wins. So a code accepted for both CANCELED and PAYED shows as
    /// canceled, and PAYED is shown before AUTHORIZED or PENDING. Codes matching none of the checks
    /// return an empty string.
    /// </summary>
    public static String HandpayStatusString(Int32 Status)
    {
      if (StatusActivated(Status, HANDPAY_STATUS.CANCELED))
      {
        return Resource.String("STR_FRM_HANDPAYS_037");
      }
      else if (StatusActivated(Status, HANDPAY_STATUS.PAYED))
      {
        // Within PAYED, OVERFLOW_PAYED selects a more specific label. It is only checked after
        // PAYED matches.
        if (StatusActivated(Status, HANDPAY_STATUS.OVERFLOW_PAYED))
        {
          // OVERFLOW AND PAYED
          return Resource.String("STR_FRM_HANDPAYS_054");
        }
        else
        {
          // PAYED
          return Resource.String("STR_FRM_HANDPAYS_035");
        }
      }
      else if (StatusActivated(Status, HANDPAY_STATUS.AUTHORIZED))
      {
        return Resource.String("STR_FRM_HANDPAYS_038");
      }
      else if (StatusActivated(Status, HANDPAY_STATUS.PENDING))
      {
        return Resource.String("STR_FRM_HANDPAYS_034");
      }
      else if (StatusActivated(Status, HANDPAY_STATUS.CANCEL_PENDING))
      {
        return Resource.String("STR_FRM_HANDPAYS_036");
      }
      else if (StatusActivated(Status, HANDPAY_STATUS.VOIDED))
      {
        return Resource.String("STR_FRM_HANDPAYS_053");
      }
      else
      {
        return "";
      }
    }

    /// <summary>
    /// Loads the handpay with the given transaction id on the caller's transaction and connection,
    /// so it sees that transaction's uncommitted changes. It returns null when no row matches. Only
    /// the first row is read if several match.
    /// </summary>
    public static Handpays GetHandpayByTransactionId(Int64 TransactionId, SqlTransaction Trx)
    {
      Handpays _hp;
      StringBuilder _sb;

      _hp = null;

      _sb = new StringBuilder();
      _sb.AppendLine("SELECT   HP_TERMINAL_ID");
      _sb.AppendLine("       , HP_GAME_BASE_NAME");
      _sb.AppendLine("       , HP_DATETIME");
      _sb.AppendLine("       , HP_PREVIOUS_METERS");
      // Exchange input: HP_AMT0 with its currency HP_CUR0 when present, otherwise HP_AMOUNT
      // assumed to be 'EUR'. The result is requested in 'EUR', which is fixed here, unlike the
      // ticket-id loader.
      _sb.AppendLine("       , dbo.ApplyExchange2(ISNULL(HP_AMT0, HP_AMOUNT), ISNULL(HP_CUR0, 'EUR'), 'EUR') AS HP_AMOUNT ");
      _sb.AppendLine("       , HP_TE_NAME");
      _sb.AppendLine("       , HP_TE_PROVIDER_ID");
      _sb.AppendLine("       , HP_MOVEMENT_ID");
      _sb.AppendLine("       , HP_TYPE");
      _sb.AppendLine("       , HP_PLAY_SESSION_ID");
      _sb.AppendLine("       , HP_SITE_JACKPOT_INDEX");
      _sb.AppendLine("       , HP_SITE_JACKPOT_NAME");
      _sb.AppendLine("       , HP_SITE_JACKPOT_AWARDED_ON_TERMINAL_ID");
      _sb.AppendLine("       , HP_SITE_JACKPOT_AWARDED_TO_ACCOUNT_ID");
      _sb.AppendLine("       , HP_STATUS");
      _sb.AppendLine("       , HP_SITE_JACKPOT_NOTIFIED");
      _sb.AppendLine("       , HP_TICKET_ID");
      _sb.AppendLine("       , HP_TRANSACTION_ID");
      _sb.AppendLine("       , HP_CANDIDATE_PLAY_SESSION_ID");
      _sb.AppendLine("       , HP_CANDIDATE_PREV_PLAY_SESSION_ID");
      _sb.AppendLine("       , HP_PROGRESSIVE_ID");
      _sb.AppendLine("       , HP_LEVEL");
      _sb.AppendLine("       , HP_ID");
      _sb.AppendLine("       , HP_STATUS_CHANGED");
      _sb.AppendLine("       , HP_TAX_BASE_AMOUNT");
      _sb.AppendLine("       , HP_TAX_AMOUNT");
      _sb.AppendLine("       , HP_TAX_PCT");
      // Pulls the first PartialPayCents attribute from the stored XML as a bigint. ISNULL makes it
      // 0 when the XML or the attribute is missing.
      _sb.AppendLine("       , isnull (HP_LONG_POLL_1B_DATA.value('(/WCP_MsgEGMHandpays/Handpays/Handpay/@PartialPayCents)[1]', 'BigInt'), 0) AS HP_PARTIAL_PAY_CENTS");
      _sb.AppendLine("       , HP_OPERATION_ID");
      // HP_CUR0 is turned into an empty string rather than NULL, so Hp_Cur_0 is empty when no
      // currency was stored.
      _sb.AppendLine("       , ISNULL(HP_AMT0, HP_AMOUNT) AS HP_AMT0 ");
      _sb.AppendLine("       , ISNULL(HP_CUR0, '') AS HP_CUR0 ");
      _sb.AppendLine("       , HP_AMT1 ");
      _sb.AppendLine("       , HP_CUR1 ");
      _sb.AppendLine("  FROM   HANDPAYS");
      _sb.AppendLine(" WHERE   HP_TRANSACTION_ID = @pTransactionId");

      using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
      {
        _sql_cmd.Parameters.Add("@pTransactionId", SqlDbType.BigInt).Value = TransactionId;

        using (SqlDataReader _sql_reader = _sql_cmd.ExecuteReader())
        {
          if (_sql_reader.Read())
          {
            // The reader ordinals below follow the SELECT column order exactly. Adding, removing
            // or reordering a column in the query shifts every later index.
            _hp = new Handpays();
            _hp.Hp_Terminal_Id = _sql_reader.IsDBNull(0) ? -1 : _sql_reader.GetInt32(0);
            _hp.Hp_Game_Base_Name = _sql_reader.IsDBNull(1) ? String.Empty : _sql_reader.GetString(1);
            // Columns 2, 8, 15 and 22 are read without an IsDBNull check, so a NULL in
            // HP_DATETIME, HP_TYPE, HP_SITE_JACKPOT_NOTIFIED or HP_ID makes the read throw.
            _hp.Hp_Datetime = _sql_reader.GetDateTime(2);
            _hp.Hp_Previous_Meters = _sql_reader.IsDBNull(3) ? WGDB.Now : _sql_reader.GetDateTime(3);
            // The exchanged amount is cast to Currency. Hp_Original_Amount is not filled here.
            _hp.Hp_Amount = (Currency)_sql_reader.GetDecimal(4);
            _hp.Hp_Te_Name = _sql_reader.IsDBNull(5) ? String.Empty : _sql_reader.GetString(5);
            _hp.Hp_Te_Provider_Id = _sql_reader.IsDBNull(6) ? String.Empty : _sql_reader.GetString(6);
            _hp.Hp_Movement_Id = _sql_reader.IsDBNull(7) ? -1 : _sql_reader.GetInt64(7);
            _hp.Hp_Type = _sql_reader.GetInt32(8);
            _hp.Hp_Play_Session_Id = _sql_reader.IsDBNull(9) ? -1 : _sql_reader.GetInt64(9);
            _hp.Hp_Site_Jackpot_Index = _sql_reader.IsDBNull(10) ? -1 : _sql_reader.GetInt32(10);
            _hp.Hp_Site_Jackpot_Name = _sql_reader.IsDBNull(11) ? String.Empty : _sql_reader.GetString(11);
            _hp.Hp_Site_Jackpot_Awarded_On_Terminal_Id = _sql_reader.IsDBNull(12) ? -1 : _sql_reader.GetInt32(12);
            _hp.Hp_Site_Jackpot_Awarded_To_Account_Id = _sql_reader.IsDBNull(13) ? -1 : _sql_reader.GetInt64(13);
            _hp.Hp_Status = _sql_reader.IsDBNull(14) ? -1 : _sql_reader.GetInt32(14);
            _hp.Hp_Site_Jackpot_Notified = _sql_reader.GetBoolean(15);
            _hp.Hp_Ticket_Id = _sql_reader.IsDBNull(16) ? -1 : _sql_reader.GetInt64(16);
            _hp.Hp_Transaction_Id = _sql_reader.IsDBNull(17) ? -1 : _sql_reader.GetInt64(17);
            _hp.Hp_Candidate_Play_Session_Id = _sql_reader.IsDBNull(18) ? -1 : _sql_reader.GetInt64(18);
            _hp.Hp_Candidate_Prev_Play_Session_Id = _sql_reader.IsDBNull(19) ? -1 : _sql_reader.GetInt64(19);
            _hp.Hp_Progressive_Id = _sql_reader.IsDBNull(20) ? -1 : _sql_reader.GetInt64(20);
            _hp.Hp_Level = _sql_reader.IsDBNull(21) ? -1 : _sql_reader.GetInt32(21);
            _hp.Hp_Id = _sql_reader.GetInt64(22);
            _hp.Hp_Status_Changed = _sql_reader.IsDBNull(23) ? WGDB.Now : _sql_reader.GetDateTime(23);
            _hp.Hp_Tax_Base_Amount = _sql_reader.IsDBNull(24) ? Decimal.Zero : _sql_reader.GetDecimal(24);
            _hp.Hp_Tax_Amount = _sql_reader.IsDBNull(25) ? Decimal.Zero : _sql_reader.GetDecimal(25);
            _hp.Hp_Tax_Pct = _sql_reader.IsDBNull(26) ? Decimal.Zero : _sql_reader.GetDecimal(26);
            // The cast to decimal happens before the division, so the division is decimal, not
            // integer. For example, 1250 cents gives 12.50, and 5 cents gives 0.05.
            _hp.Hp_Partial_Pay = _sql_reader.IsDBNull(27) ? 0 : (decimal)_sql_reader.GetInt64(27) / 100;
            // The NULL default here is 0, not the -1 used for the other ids above.
            _hp.Hp_Operation_Id = _sql_reader.IsDBNull(28) ? 0 : _sql_reader.GetInt64(28);
            _hp.Hp_Amt_0 = _sql_reader.IsDBNull(29) ? 0 : _sql_reader.GetDecimal(29);
            _hp.Hp_Cur_0 = _sql_reader.IsDBNull(30) ? String.Empty : _sql_reader.GetString(30);
            _hp.Hp_Amt_1 = _sql_reader.IsDBNull(31) ? 0 : _sql_reader.GetDecimal(31);
            _hp.Hp_Cur_1 = _sql_reader.IsDBNull(32) ? String.Empty : _sql_reader.GetString(32);
          }
        }
      }

      // Null when nothing matched. Callers must check before use.
      return _hp;
    } //GetHandpayByTransactionId

    /// <summary>
    /// Loads the handpay with the given ticket id in its own DB_TRX rather than a caller's
    /// transaction. The out object is always a new instance, even when false is returned. On a miss
    /// it keeps default field values, so callers should rely on the Boolean result.
    /// </summary>
    public static Boolean GetHandpayFromTicketId(Int64 TicketId, out Handpays Handpays)
    {
      Handpays = new Handpays();
      Boolean _status = true;
      StringBuilder _sb;

      _sb = new StringBuilder();
      _sb.AppendLine("SELECT   HP_TERMINAL_ID");
      _sb.AppendLine("       , HP_GAME_BASE_NAME");
      _sb.AppendLine("       , HP_DATETIME");
      _sb.AppendLine("       , HP_PREVIOUS_METERS");
      // Same exchange as in GetHandpayByTransactionId, but the assumed source currency and the
      // target both come from @pNatCur.
      _sb.AppendLine("       , dbo.ApplyExchange2(ISNULL(HP_AMT0, HP_AMOUNT), ISNULL(HP_CUR0, @pNatCur), @pNatCur) AS HP_AMOUNT ");
      _sb.AppendLine("       , HP_TE_NAME");
      _sb.AppendLine("       , HP_TE_PROVIDER_ID");
      _sb.AppendLine("       , HP_MOVEMENT_ID");
      _sb.AppendLine("       , HP_TYPE");
      _sb.AppendLine("       , HP_PLAY_SESSION_ID");
      _sb.AppendLine("       , HP_SITE_JACKPOT_INDEX");
      _sb.AppendLine("       , HP_SITE_JACKPOT_NAME");
      _sb.AppendLine("       , HP_SITE_JACKPOT_AWARDED_ON_TERMINAL_ID");
      _sb.AppendLine("       , HP_SITE_JACKPOT_AWARDED_TO_ACCOUNT_ID");
      _sb.AppendLine("       , HP_STATUS");
      _sb.AppendLine("       , HP_SITE_JACKPOT_NOTIFIED");
      _sb.AppendLine("       , HP_TICKET_ID");
      _sb.AppendLine("       , HP_TRANSACTION_ID");
      _sb.AppendLine("       , HP_CANDIDATE_PLAY_SESSION_ID");
      _sb.AppendLine("       , HP_CANDIDATE_PREV_PLAY_SESSION_ID");
      _sb.AppendLine("       , HP_PROGRESSIVE_ID");
      _sb.AppendLine("       , HP_LEVEL");
      _sb.AppendLine("       , HP_ID");
      _sb.AppendLine("       , HP_STATUS_CHANGED");
      _sb.AppendLine("       , HP_TAX_BASE_AMOUNT");
      _sb.AppendLine("       , HP_TAX_AMOUNT");
      _sb.AppendLine("       , HP_TAX_PCT");
      _sb.AppendLine("       , isnull (HP_LONG_POLL_1B_DATA.value('(/WCP_MsgEGMHandpays/Handpays/Handpay/@PartialPayCents)[1]', 'BigInt'), 0) AS HP_PARTIAL_PAY_CENTS");
      _sb.AppendLine("       , HP_OPERATION_ID");
      _sb.AppendLine("       , ISNULL(HP_AMT0, HP_AMOUNT) AS HP_AMT0 ");
      _sb.AppendLine("       , ISNULL(HP_CUR0, '') AS HP_CUR0 ");
      _sb.AppendLine("       , HP_AMT1 ");
      _sb.AppendLine("       , HP_CUR1 ");
      _sb.AppendLine("  FROM   HANDPAYS");
      _sb.AppendLine(" WHERE   HP_TICKET_ID = @pHpId");

      // The early return below still disposes the reader, the command and this DB_TRX, because it
      // sits inside the using blocks.
      using (DB_TRX _db_trx = new DB_TRX())
      {
        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), _db_trx.SqlTransaction.Connection, _db_trx.SqlTransaction))
        {
          _sql_cmd.Parameters.Add("@pHpId", SqlDbType.BigInt).Value = TicketId;
          // The national currency comes from RegionalOptions.CurrencyISOCode, with an empty string
          // as the default when the setting is missing.
          _sql_cmd.Parameters.Add("@pNatCur", SqlDbType.NVarChar).Value = GeneralParam.GetString("RegionalOptions", "CurrencyISOCode", "");

          using (SqlDataReader _sql_reader = _sql_cmd.ExecuteReader())
          {
            // No row for this ticket id: report false and leave the out object unfilled.
            if (!_sql_reader.Read())
            {
              _status = false;

              return _status;
            }

            // Same ordinals and NULL defaults as GetHandpayByTransactionId. The two lists must be
            // changed together with their queries.
            Handpays.Hp_Terminal_Id = _sql_reader.IsDBNull(0) ? -1 : _sql_reader.GetInt32(0);
            Handpays.Hp_Game_Base_Name = _sql_reader.IsDBNull(1) ? String.Empty : _sql_reader.GetString(1);
            Handpays.Hp_Datetime = _sql_reader.GetDateTime(2);
            Handpays.Hp_Previous_Meters = _sql_reader.IsDBNull(3) ? WGDB.Now : _sql_reader.GetDateTime(3);
            Handpays.Hp_Amount = (Currency)_sql_reader.GetDecimal(4);
            Handpays.Hp_Te_Name = _sql_reader.IsDBNull(5) ? String.Empty : _sql_reader.GetString(5);
            Handpays.Hp_Te_Provider_Id = _sql_reader.IsDBNull(6) ? String.Empty : _sql_reader.GetString(6);
            Handpays.Hp_Movement_Id = _sql_reader.IsDBNull(7) ? -1 : _sql_reader.GetInt64(7);
            Handpays.Hp_Type = _sql_reader.GetInt32(8);
            Handpays.Hp_Play_Session_Id = _sql_reader.IsDBNull(9) ? -1 : _sql_reader.GetInt64(9);
            Handpays.Hp_Site_Jackpot_Index = _sql_reader.IsDBNull(10) ? -1 : _sql_reader.GetInt32(10);
            Handpays.Hp_Site_Jackpot_Name = _sql_reader.IsDBNull(11) ? String.Empty : _sql_reader.GetString(11);
            Handpays.Hp_Site_Jackpot_Awarded_On_Terminal_Id = _sql_reader.IsDBNull(12) ? -1 : _sql_reader.GetInt32(12);
            Handpays.Hp_Site_Jackpot_Awarded_To_Account_Id = _sql_reader.IsDBNull(13) ? -1 : _sql_reader.GetInt64(13);
            Handpays.Hp_Status = _sql_reader.IsDBNull(14) ? -1 : _sql_reader.GetInt32(14);
            Handpays.Hp_Site_Jackpot_Notified = _sql_reader.GetBoolean(15);
            Handpays.Hp_Ticket_Id = _sql_reader.IsDBNull(16) ? -1 : _sql_reader.GetInt64(16);
            Handpays.Hp_Transaction_Id = _sql_reader.IsDBNull(17) ? -1 : _sql_reader.GetInt64(17);
            Handpays.Hp_Candidate_Play_Session_Id = _sql_reader.IsDBNull(18) ? -1 : _sql_reader.GetInt64(18);
            Handpays.Hp_Candidate_Prev_Play_Session_Id = _sql_reader.IsDBNull(19) ? -1 : _sql_reader.GetInt64(19);
            Handpays.Hp_Progressive_Id = _sql_reader.IsDBNull(20) ? -1 : _sql_reader.GetInt64(20);
            Handpays.Hp_Level = _sql_reader.IsDBNull(21) ? -1 : _sql_reader.GetInt32(21);
            Handpays.Hp_Id = _sql_reader.GetInt64(22);
            Handpays.Hp_Status_Changed = _sql_reader.IsDBNull(23) ? WGDB.Now : _sql_reader.GetDateTime(23);
            Handpays.Hp_Tax_Base_Amount = _sql_reader.IsDBNull(24) ? Decimal.Zero : _sql_reader.GetDecimal(24);
            Handpays.Hp_Tax_Amount = _sql_reader.IsDBNull(25) ? Decimal.Zero : _sql_reader.GetDecimal(25);
            Handpays.Hp_Tax_Pct = _sql_reader.IsDBNull(26) ? Decimal.Zero : _sql_reader.GetDecimal(26);
            // Cents to currency units by decimal division. For example, 199 cents gives 1.99.
            Handpays.Hp_Partial_Pay = _sql_reader.IsDBNull(27) ? 0 : (decimal)_sql_reader.GetInt64(27) / 100;
            Handpays.Hp_Operation_Id = _sql_reader.IsDBNull(28) ? 0 : _sql_reader.GetInt64(28);
            Handpays.Hp_Amt_0 = _sql_reader.IsDBNull(29) ? 0 : _sql_reader.GetDecimal(29);
            Handpays.Hp_Cur_0 = _sql_reader.IsDBNull(30) ? String.Empty : _sql_reader.GetString(30);
            Handpays.Hp_Amt_1 = _sql_reader.IsDBNull(31) ? 0 : _sql_reader.GetDecimal(31);
            Handpays.Hp_Cur_1 = _sql_reader.IsDBNull(32) ? String.Empty : _sql_reader.GetString(32);
          }
        }
      }
      // True only when a row was read and copied into the out object.
      return _status;
    }
  }
}
