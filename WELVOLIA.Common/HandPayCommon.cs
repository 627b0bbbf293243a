/*
 * Holds one hand pay's data (terminal, amounts, type, status, taxes) with the player's CardData
 * and the cashier session, and runs the checks and database work to register or cancel it. An
 * instance is built from a card and session, optionally filled from a HandpayDto by
 * MapCommonHandpay, or left empty for JSON. Register and Cancel copy the properties into
 * Handpays.HandpayRegisterOrCancelParameters, call Handpays.RegisterOrCancel and update any site
 * jackpot notice in one DB_TRX, commit, then print the returned voucher. The CheckPayment
 * overloads all end in one method that reads the account's lock and session flags, and static
 * helpers choose gross or net-of-tax ticket amounts.
 */
using System;
using System.Text;
using System.Data.SqlClient;
using WELVOLIA.Common.Entrances.Entities;
using Bralavia.Handpays.Application.BusinessLayer.Handpays.Common;
using Bralavia.Vouchers.Application.Common;
using Newtonsoft.Json;
using System.Data;
using Bralavia.Constants.Legacy;
using Bralavia.Constants;
using Bralavia.Logger;
using Bralavia.Database;
using Bralavia.Handpays.Application.BusinessLayer.Handpays.Dtos;
using Bralavia.Operations.Application.BusinessLayer.Utils;

namespace WELVOLIA.Common
{
  public partial class HandPayCommon
  {
    private int m_terminal_id;
    private String m_terminal_name;
    private String m_terminal_provider;
    private Decimal m_amount;
    /// <summary>
    /// Starts empty rather than null whichever constructor runs, so JackpotTaxFormPrinter yields an
    /// empty string until it is set.
    /// </summary>
    private String m_printer_name = "";
    private Int64 m_movement_id;
    private CardData m_card;
    private DateTime m_datetime;
    private DateTime m_effective_datetime;
    private HANDPAY_TYPE m_type;
    private String m_type_text;
    private Int64 m_play_session_id;
    private String m_site_jackpot_name;
    private Int32 m_site_jackpot_awarded_on_terminal_id;
    private Currency m_session_played_amount;
    private String m_denomination_str;
    private String m_denomination_value;
    private Int32 m_level;
    private Int64 m_progressive_id;
    private Int64 m_handpay_id;
    private Int32 m_status;
    private Int32 m_previous_status;
    private Decimal m_tax_base_amount;
    private Decimal m_tax_amount;
    private Decimal m_tax_pct;
    private Decimal m_partial_pay;
    private Currency m_original_amount = 0;
    private Int64 m_account_operation_reason_id;
    private string m_account_operation_comment;
    private string m_ao_comment_handpays;
    private Boolean m_is_dispute = false;
    private Currency m_amt_0;
    private String m_cur_0;
    private Currency m_amt_1;
    private String m_cur_1;
    private Handpays.HANDPAY_MSG m_handpay_error_msg;
    private Currency m_tax_1;
    private Currency m_tax_2;
    private Currency m_tax_3;
    private CashierSessionInfo m_cashierSession;
    private eRoundMode m_hp_rounding_mode;
    /// <summary>
    /// Readonly, so only constructors can set it: the two card-and-session constructors read it
    /// from general parameters, while the JSON constructor leaves it at the enum's default.
    /// </summary>
    private readonly HANDPAY_COMMENT_MODE m_comment_mode;

    /// <summary>
    /// Backed by m_authorization_user_id, declared below and starting at 0.
    /// </summary>
    public Int32 AuthorizedUserId
    {
      get { return m_authorization_user_id; }
      set { m_authorization_user_id = value; }
    }

    private bool m_past_payment;
    private Int32 m_authorization_user_id = 0;

    #region "Public Properties"

    public CardData Card
    {
      get { return m_card; }
      set { m_card = value; }
    }

    public Int32 TerminalId
    {
      get { return m_terminal_id; }
      set { m_terminal_id = value; }
    }

    public String TerminalName
    {
      get { return m_terminal_name; }
      set { m_terminal_name = value; }
    }

    public String TerminalProvider
    {
      get { return m_terminal_provider; }
      set { m_terminal_provider = value; }
    }

    public Decimal Amount
    {
      get { return m_amount; }
      set { m_amount = value; }
    }

    public Decimal OriginalAmount
    {
      get { return m_original_amount; }
      set { m_original_amount = value; }
    }

    public Int64 MovementId
    {
      get { return m_movement_id; }
      set { m_movement_id = value; }
    }

    public DateTime DateTime
    {
      get { return m_datetime; }
      set { m_datetime = value; }
    }

    public DateTime EffectiveDateTime
    {
      get { return m_effective_datetime; }
      set { m_effective_datetime = value; }
    }

    public Boolean PastPayment
    {
      get { return m_past_payment; }
      set { m_past_payment = value; }
    }

    public Int32 Level
    {
      get { return m_level; }
      set { m_level = value; }
    }

    public Int64 ProgressiveId
    {
      get { return m_progressive_id; }
      set { m_progressive_id = value; }
    }

    public Int64 HandpayId
    {
      get { return m_handpay_id; }
      set { m_handpay_id = value; }
    }

    public Int32 Status
    {
      get { return m_status; }
      set { m_status = value; }
    }

    public Int32 PreviousStatus
    {
      get { return m_previous_status; }
      set { m_previous_status = value; }
    }

    public HANDPAY_TYPE Type
    {
      get { return m_type; }
      set
      {
        m_type = value;
        // SR_BIG_JACKPOT and SPECIAL_PROGRESSIVE are stored as TITO_TICKET, so the getter never
        // returns either of them.
        if (m_type  == HANDPAY_TYPE.SR_BIG_JACKPOT || m_type == HANDPAY_TYPE.SPECIAL_PROGRESSIVE)
        {
          m_type = HANDPAY_TYPE.TITO_TICKET;
        }

        // The name is built from Level as it stands now; changing Level afterwards does not
        // refresh TypeName, so Level has to be set first.
        TypeName = Handpays.HandpayTypeString(m_type, Level);

        // A type for which no name is found is stored as NO_TYPE, and TypeName stays empty.
        if (String.IsNullOrEmpty(this.TypeName))
        {

          m_type = HANDPAY_TYPE.NO_TYPE;
        }
      }
    }

    public String TypeName
    {
      get { return m_type_text; }
      set { m_type_text = value; }
    }

    public string SiteJackpotName
    {
      get { return m_site_jackpot_name; }
      set { m_site_jackpot_name = value; }
    }

    public int SiteJackpotAwardedOnTerminalId
    {
      get { return m_site_jackpot_awarded_on_terminal_id; }
      set { m_site_jackpot_awarded_on_terminal_id = value; }
    }

    public Int64 PlaySessionId
    {
      get { return m_play_session_id; }
      set { m_play_session_id = value; }
    }

    public Currency SessionPlayedAmount
    {
      get { return m_session_played_amount; }
      set { m_session_played_amount = value; }
    }

    public String DenominationStr
    {
      get { return m_denomination_str; }
      set { m_denomination_str = value; }
    }

    public String DenominationValue
    {
      get { return m_denomination_value; }
      set { m_denomination_value = value; }
    }

    public Decimal TaxBaseAmount
    {
      get { return m_tax_base_amount; }
      set { m_tax_base_amount = value; }
    }

    public Decimal TaxAmount
    {
      get { return m_tax_amount; }
      set { m_tax_amount = value; }
    }

    public Decimal TaxPct
    {
      get { return m_tax_pct; }
      set { m_tax_pct = value; }
    }

    public Decimal PartialPay
    {
      get { return m_partial_pay; }
      set { m_partial_pay = value; }
    }

    public ENUM_TAX_TYPE TaxType { get; set; }

    public Int64 AccountOperationReasonId
    {
      get { return m_account_operation_reason_id; }
      set { m_account_operation_reason_id = value; }
    }

    public String AccountOperationComment
    {
      get { return m_account_operation_comment; }
      set { m_account_operation_comment = value; }
    }

    public String AccountName { get; set; }

    public Decimal Amt0
    {
      get { return m_amt_0; }
      set { m_amt_0 = value; }
    }

    public String Cur0
    {
      get { return m_cur_0; }
      set { m_cur_0 = value; }
    }

    public Decimal Amt1
    {
      get { return m_amt_1; }
      set { m_amt_1 = value; }
    }

    public String Cur1
    {
      get { return m_cur_1; }
      set { m_cur_1 = value; }
    }

    public string AccountOperationCommentHandPays
    {
      get { return m_ao_comment_handpays; }
      set { m_ao_comment_handpays = value; }
    }

    public Boolean IsDispute
    {
      get { return m_is_dispute; }
      set { m_is_dispute = value; }
    }

    public Currency Tax1Amount
    {
      get { return m_tax_1; }
      set { m_tax_1 = value; }
    }

    /// <summary>
    /// Rounded with HpRoundingMode unless that mode is TRUNCATED, in which case the stored
    /// Tax1Amount is shown as is.
    /// </summary>
    public Currency PrintableTax1Amount
    {
      get 
      {
        return (HpRoundingMode == eRoundMode.TRUNCATED) ? Tax1Amount : TaxParameters.RoundValue(Tax1Amount, HpRoundingMode);
      }
    }

    public Currency Tax2Amount
    {
      get { return m_tax_2; }
      set { m_tax_2 = value; }
    }

    public Currency Tax3Amount
    {
      get { return m_tax_3; }
      set { m_tax_3 = value; }
    }

    public Handpays.HANDPAY_MSG HandpayErrorMsg
    {
      get { return m_handpay_error_msg; }
      set { m_handpay_error_msg = value; }
    }

    public string JackpotTaxFormPrinter
    {
      get { return m_printer_name; }
      set { m_printer_name = value; }
    }
    /// <summary>
    /// Read from the card's player tracking holder address; returns 0 when there is no card or no
    /// player tracking data.
    /// </summary>
    public Int32 CountryId
    {
      get
      {
        if (m_card != null && m_card.PlayerTracking != null)
        {
          return m_card.PlayerTracking.HolderAddressCountry;
        }
        return 0;
      }
    }


    public eRoundMode HpRoundingMode
    {
      get { return m_hp_rounding_mode; }
      set { m_hp_rounding_mode = value; }
    }

    /// <summary>
    /// Rounds TaxBaseAmount with HpRoundingMode and casts to int, which drops any fraction the
    /// rounding leaves (10.75 would become 10) and throws OverflowException for values outside the
    /// int range.
    /// </summary>
    public int RoundedBase
    {
      get
      {
        var rounded_base = (Decimal)TaxParameters.RoundValue(TaxBaseAmount, HpRoundingMode);
        return ((int)rounded_base);
      }
    }

    /// <summary>
    /// Recomputes the tax as TaxBaseAmount times TaxPct instead of reading TaxAmount, then rounds
    /// and casts like RoundedBase; a base of 1000 with TaxPct 0.3 gives 300 before rounding.
    /// </summary>
    public int RoundedTax
    {
      get
      {
        var rounded_tax = (Decimal)TaxParameters.RoundValue(TaxBaseAmount * TaxPct, HpRoundingMode);
        return ((int)rounded_tax);
      }
    }

    /// <summary>
    /// In TRUNCATED mode the stored TaxAmount is printed; in any other mode the recomputed
    /// RoundedTax is, so the two can differ when TaxAmount was not derived from base times
    /// percentage.
    /// </summary>
    public Currency PrintableTax
    {
      get { return (HpRoundingMode == eRoundMode.TRUNCATED) ? TaxAmount : RoundedTax; }
    }

    /// <summary>
    /// In TRUNCATED mode this is Amount, not TaxBaseAmount; other modes use RoundedBase, which
    /// comes from TaxBaseAmount.
    /// </summary>
    public Currency PrintableBase
    {
      get { return (HpRoundingMode == eRoundMode.TRUNCATED) ? Amount : RoundedBase; }
    }

    /// <summary>
    /// Has no setter and is assigned only in InitObject, so an instance from the JSON constructor
    /// has no cashier session.
    /// </summary>
    public CashierSessionInfo CashierSession
    {
      get { return m_cashierSession; }
    }
    public Int64 Form1042sUFI { get; set; }

    public HANDPAY_COMMENT_MODE CommentMode
    {
      get { return m_comment_mode; }
    }

    #endregion

    #region "Constructor"

    /// <summary>
    /// Used for JSON deserialization; it skips InitObject and the general parameter read, so the
    /// cashier session and comment mode, which have no setters, stay at their defaults.
    /// </summary>
    [JsonConstructor]
    public HandPayCommon()
    {
    }

    /// <summary>
    /// Reads the comment mode from the Cashier.HandPays general parameter, defaulting to 0, then
    /// resets the working fields through InitObject.
    /// </summary>
    public HandPayCommon(CardData RelatedCard, CashierSessionInfo CashierSession)
    {
      m_comment_mode = (HANDPAY_COMMENT_MODE)GeneralParam.GetInt32("Cashier.HandPays", "CommentMode", 0);

      InitObject(RelatedCard, CashierSession);
    }

    /// <summary>
    /// Same as the two-argument constructor, then overlays the DTO's values; InitObject must run
    /// first because MapCommonHandpay may write to Card.AccountId.
    /// </summary>
    public HandPayCommon(CardData RelatedCard, CashierSessionInfo CashierSession, HandpayDto Handpay)
    {
      m_comment_mode = (HANDPAY_COMMENT_MODE)GeneralParam.GetInt32("Cashier.HandPays", "CommentMode", 0);

      InitObject(RelatedCard, CashierSession);

      MapCommonHandpay(Handpay);
    }

    /// <summary>
    /// Stores the card and session and resets identifiers, amounts and texts to zero or empty, with
    /// no tax type.
    /// </summary>
    private void InitObject(CardData RelatedCard, CashierSessionInfo CashierSession)
    {

      Card = RelatedCard;
      TerminalId = 0;
      TerminalName = "";
      TerminalProvider = "";
      Amount = 0;
      MovementId = 0;
      // Goes through the Type setter, which also sets TypeName from the current Level, still 0 in
      // a new object.
      Type = HANDPAY_TYPE.NO_TYPE;
      PlaySessionId = 0;
      AccountOperationReasonId = 0;
      AccountOperationComment = "";
      AccountOperationCommentHandPays = "";
      m_cashierSession = CashierSession;
      TaxType = ENUM_TAX_TYPE.NO_TAX;
    }

    /// <summary>
    /// Copies a stored hand pay into this object; the derived values (Amount, Type, TaxBaseAmount)
    /// read fields assigned earlier in the method, so the statement order matters.
    /// </summary>
    public void MapCommonHandpay(HandpayDto Handpay)
    {
      TerminalId = Handpay.TerminalId;
      TerminalName = Handpay.TeName;
      TerminalProvider = Handpay.TeProviderId;
      // A zero DTO amount falls back to the original amount: Amount 0 with OriginalAmount 500
      // gives 500, while Amount 300 keeps 300.
      Amount = Handpay.Amount != 0 ? Handpay.Amount : Handpay.OriginalAmount;
      // Level is assigned before Type, so the type name here is built from the DTO's level.
      Level = Handpay.Level;
      Type = (HANDPAY_TYPE)Handpay.Type;
      DateTime = Handpay.Datetime;
      SiteJackpotName = Handpay.SiteJackpotName;
      SiteJackpotAwardedOnTerminalId = Handpay.SiteJackpotAwardedOnTerminalId;

      ProgressiveId = Handpay.ProgressiveId;
      HandpayId = Handpay.Id;
      Status = Handpay.Status;

      TaxAmount = Handpay.TaxAmount;
      // For a hand pay with the PENDING status activated the tax base is the Amount resolved
      // above, not the DTO's stored base, so Status and Amount must be assigned before this line.
      TaxBaseAmount = Handpays.StatusActivated(Status, HANDPAY_STATUS.PENDING) ? Amount : Handpay.TaxBaseAmount;
      TaxPct = Handpay.TaxPct;
      PartialPay = Handpay.PartialPay;
      Amt0 = Handpay.Amt0;
      Cur0 = Handpay.Cur0;
      Amt1 = Handpay.Amt1;
      Cur1 = Handpay.Cur1;
      TaxType = Handpay.TaxType;
      OriginalAmount = Handpay.OriginalAmount;
      PreviousStatus = Handpay.PreviousStatus;
      AccountName = Handpay.AccountName;

      // The card's account is overwritten only when the DTO carries one; otherwise the card passed
      // to the constructor keeps its own id. Card must not be null here.
      if (Handpay.AccountId.HasValue)
        Card.AccountId = Handpay.AccountId.Value;


    }


    #endregion

    #region "Public Functions"


    /// <summary>
    /// Each status setter passes the current status and the target to Handpays.ChangeStatus and
    /// keeps what it returns; PreviousStatus is not touched.
    /// </summary>
    public void SetPaidStatus()
    {
      m_status = Handpays.ChangeStatus(m_status, HANDPAY_STATUS.PAID);
    }

    public void SetAuthorizedStatus()
    {
      m_status = Handpays.ChangeStatus(m_status, HANDPAY_STATUS.AUTHORIZED);
    }

    public void SetPendingStatus()
    {
      m_status = Handpays.ChangeStatus(m_status, HANDPAY_STATUS.PENDING);
    }

    public void SetVoidedStatus()
    {
      m_status = Handpays.ChangeStatus(m_status, HANDPAY_STATUS.VOIDED);
    }

    /// <summary>
    /// Inserts, in the caller's transaction, a play session row with status 1, stand-alone flag 1,
    /// start and finish both at server time and zero play counts, cash in and cash out, and returns
    /// its id through the out parameter. The Type and PlaySessionId parameters hide the properties
    /// of the same names, so the PlaySessionId property is not set. Returns false after logging on
    /// any exception.
    /// </summary>
    public Boolean DB_InsertHandpayPlaySession(HANDPAY_TYPE Type, Currency HandpayAmount, out Int64 PlaySessionId, SqlTransaction SqlTrx)
    {
      StringBuilder _sb;
      SqlCommand _sql_cmd;
      SqlParameter _output_param;
      Int32 _inserted_rows;

      _inserted_rows = 0;
      // -1 is what callers see in PlaySessionId when the insert fails.
      PlaySessionId = -1;

      try
      {
        _sb = new StringBuilder();
        // Insert Play Session
        _sb.AppendLine(@"INSERT INTO PLAY_SESSIONS ( PS_ACCOUNT_ID ");
        _sb.AppendLine("                           , PS_TERMINAL_ID");
        _sb.AppendLine("                           , PS_TYPE");
        _sb.AppendLine("                           , PS_INITIAL_BALANCE ");
        _sb.AppendLine("                           , PS_FINAL_BALANCE ");
        _sb.AppendLine("                           , PS_PLAYED_COUNT ");
        _sb.AppendLine("                           , PS_PLAYED_AMOUNT ");
        _sb.AppendLine("                           , PS_WON_COUNT ");
        _sb.AppendLine("                           , PS_WON_AMOUNT ");
        _sb.AppendLine("                           , PS_CASH_IN ");
        _sb.AppendLine("                           , PS_CASH_OUT ");
        _sb.AppendLine("                           , PS_STATUS ");
        _sb.AppendLine("                           , PS_STARTED");
        _sb.AppendLine("                           , PS_FINISHED");
        _sb.AppendLine("                           , PS_STAND_ALONE ");
        _sb.AppendLine("                           , PS_PROMO) ");
        _sb.AppendLine("                    VALUES ( @AccountId");
        _sb.AppendLine("                           , @TerminalId");
        _sb.AppendLine("                           , @Type");
        _sb.AppendLine("                           , @InitialBalance");
        _sb.AppendLine("                           , @FinalBalance");
        _sb.AppendLine("                           , 0");
        _sb.AppendLine("                           , 0");
        _sb.AppendLine("                           , 0");
        _sb.AppendLine("                           , @WonAmount");
        _sb.AppendLine("                           , 0");
        _sb.AppendLine("                           , 0");
        _sb.AppendLine("                           , 1");
        _sb.AppendLine("                           , GETDATE()");
        _sb.AppendLine("                           , GETDATE()");
        _sb.AppendLine("                           , 1");
        _sb.AppendLine("                           , 0)");

        // Set the PlaySessionId 
        _sb.AppendLine("                      SET   @PlaySessionId = SCOPE_IDENTITY()");

        _sql_cmd = new SqlCommand(_sb.ToString());

        // Runs on the caller's connection and transaction; nothing here commits or rolls back.
        _sql_cmd.Connection = SqlTrx.Connection;
        _sql_cmd.Transaction = SqlTrx;

        _sql_cmd.Parameters.Add("@AccountId", SqlDbType.BigInt, 8, "PS_ACCOUNT_ID").Value = Card.AccountId;
        _sql_cmd.Parameters.Add("@TerminalId", SqlDbType.Int, 4, "PS_TERMINAL_ID").Value = TerminalId;
        _sql_cmd.Parameters.Add("@Type", SqlDbType.Int, 4, "PS_TYPE").Value = 0;
        _sql_cmd.Parameters.Add("@InitialBalance", SqlDbType.Money).Value = Card.CurrentBalance;
        // Balances come from Card, so it must be loaded: a current balance of 200 and a hand pay
        // of 50 give an initial balance of 200 and a final one of 250.
        _sql_cmd.Parameters.Add("@FinalBalance", SqlDbType.Money).Value = Card.CurrentBalance + HandpayAmount;

        // Only TITO_TICKET and SITE_JACKPOT record the hand pay as won amount; every other type
        // inserts 0, although the final balance still includes the amount.
        switch (Type)
        {

          case HANDPAY_TYPE.TITO_TICKET:
          case HANDPAY_TYPE.SITE_JACKPOT:
            _sql_cmd.Parameters.Add("@WonAmount", SqlDbType.Money).Value = HandpayAmount;
            break;

          default:
            _sql_cmd.Parameters.Add("@WonAmount", SqlDbType.Money).Value = 0;
            break;
        }

        _output_param = _sql_cmd.Parameters.Add("@PlaySessionId", SqlDbType.BigInt, 8, "PS_PLAY_SESSION_ID");
        _output_param.Direction = ParameterDirection.Output;

        _inserted_rows = _sql_cmd.ExecuteNonQuery();
        // The id comes back through the output parameter set by SCOPE_IDENTITY() in the same
        // batch, which returns the identity created by this insert.
        PlaySessionId = (Int64)_output_param.Value;

        return true;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);

        return false;
      }
      finally
      {
        // Runs on success and failure alike: an exception before ExecuteNonQuery leaves the count
        // at 0, so this error is logged in addition to the exception.
        if (_inserted_rows != 1)
        {
          Log.Error(@"DB_InsertHandpayPlaySession. Play Session not inserted.");
        }
      }
    }

    /// <summary>
    /// Check if the payment can be done.
    /// </summary>
    /// <returns>Boolean</returns>
    public Boolean CheckPayment()
    {
      // Overloads without a transaction open their own DB_TRX only for the read and never commit
      // it; those without an account id use Card.AccountId, so Card must be set.
      Boolean _dummy;

      using (var _db_trx = new DB_TRX())
      {
        return CheckPayment(Card.AccountId, out _dummy, _db_trx.SqlTransaction);
      }
    }

    public Boolean CheckPayment(out Boolean IsLoggedIn)
    {
      IsLoggedIn = false;

      using (var _db_trx = new DB_TRX())
      {
        return CheckPayment(Card.AccountId, out IsLoggedIn, _db_trx.SqlTransaction);
      }
    }

    public Boolean CheckPayment(Int64 AccountID)
    {
      Boolean _dummy;

      using (var _db_trx = new DB_TRX())
      {
        return CheckPayment(AccountID, out _dummy, _db_trx.SqlTransaction);
      }
    }

    public Boolean CheckPayment(Int64 AccountID, out Boolean IsLoggedIn)
    {
      IsLoggedIn = false;

      using (var _db_trx = new DB_TRX())
      {
        return CheckPayment(AccountID, out IsLoggedIn, _db_trx.SqlTransaction);
      }
    }

    /// <summary>
    /// Discards the logged-in flag while reusing the caller's transaction.
    /// </summary>
    public Boolean CheckPayment(Int64 accountID, SqlTransaction Trx)
    {
      Boolean IsLoggedIn;

      return CheckPayment(accountID, out IsLoggedIn, Trx);
    }

    /// <summary>
    /// Check if the payment can be done.
    /// </summary>
    /// <returns>Boolean</returns>
    public Boolean CheckPayment(Int64 accountID, out Boolean IsLoggedIn, SqlTransaction Trx)
    {
      // IsLoggedIn is reported even when payment is refused, so callers can tell a logged-in
      // account from a locked or blocked one.
      IsLoggedIn = false;

      try
      {
        // When TITO Handpays.WhenInSessionDenyAnyOperation is 0 the account is never read, so
        // IsLoggedIn stays false.
        if (GeneralParam.GetInt32("TITO", "Handpays.WhenInSessionDenyAnyOperation") == 0)
        {
          // If generalparam set to false always return true
          return true;
        }

        // Instead of CardData.DB_CardGetAllData -> Slow! ...
        CardData Trx_card = new CardData();
        Boolean _account_exists;

        if (!CardData.DB_GetAccountCardDataLight(accountID, Trx_card, Trx, out _account_exists))
        {
          Log.Error("HandPay.CheckPayment: Error getting account data.");

          return false;
        }

        // A missing account is not a refusal: processing continues with whatever
        // DB_GetAccountCardDataLight left in Trx_card.
        if (!_account_exists)
        {
          Log.Warning("HandPay.CheckPayment: Account doesn't exists, payment will be pay on virtual account of terminal");
        }

        IsLoggedIn = Trx_card.IsLoggedIn;
        // Virtual cards always pass; any other card is refused if it is locked, logged in or
        // blocked.
        if (!Trx_card.IsVirtualCard)
        {
          if (Trx_card.IsLocked || Trx_card.IsLoggedIn || Trx_card.Blocked)
          {
            // It can not be paid...
            return false;
          }
        }

        return true;

      }
      catch (Exception _ex)
      {
        Log.Error("HandPay.CheckPayment");
        Log.Exception(_ex);

        return false;
      }
    }



    /// <summary>
    /// Registers this hand pay in one transaction. The date comes from registerIn, not from the
    /// DateTime property, and a false return from RegisterOrCancel leaves the method without
    /// calling Commit.
    /// </summary>
    public Boolean Register(HandPayRegisterIn registerIn)
    {
      Handpays.HandpayRegisterOrCancelParameters _hp_prms;
      Int16 _operation_id;

      using (DB_TRX _db_trx = new DB_TRX())
      {
        _hp_prms = new Handpays.HandpayRegisterOrCancelParameters();
        _hp_prms.CancelHandpay = false;
        _hp_prms.HandpayType = Type;
        _hp_prms.HandpayDate = registerIn.Register;
        _hp_prms.HandpayAmount = Amount;
        _hp_prms.CardData = Card;
        _hp_prms.TerminalId = TerminalId;
        _hp_prms.TerminalProvider = TerminalProvider;
        _hp_prms.TerminalName = TerminalName;
        _hp_prms.SessionPlayedAmount = SessionPlayedAmount;
        _hp_prms.DenominationStr = DenominationStr;
        _hp_prms.DenominationValue = DenominationValue;
        _hp_prms.ProgressiveId = ProgressiveId;
        _hp_prms.HandpayId = HandpayId;
        _hp_prms.Level = Level;
        _hp_prms.HandpayAmt0 = Amt0;
        _hp_prms.HandpayCur0 = Cur0;
        _hp_prms.HandpayAmt1 = Amt1;
        _hp_prms.HandpayCur1 = Cur1;
        _hp_prms.AccountOperationCommentHandPay = AccountOperationCommentHandPays;
        _hp_prms.WorkMeHow = registerIn.WorkMeHow;
        _hp_prms.AccountId = Card.AccountId;
        // Uses OperationCode.HANDPAY; Cancel calls the same helper with HANDPAY_CANCELLATION.
        if (!Handpays.RegisterOrCancel(_hp_prms, m_cashierSession, OperationCode.HANDPAY, out _operation_id, _db_trx.SqlTransaction))
        {
          return false;
        }

        // For API sessions the id held in the parameters after RegisterOrCancel is copied back to
        // HandpayId.
        if (CommonCashierInformation.IsSessionFromApi)
        {
          HandpayId = _hp_prms.HandpayId;
        }

        // Runs inside the same transaction, so the jackpot is marked notified only if the whole
        // registration commits.
        if (_hp_prms.HandpayType == HANDPAY_TYPE.SITE_JACKPOT)
        {
          // Update Site Jackpot Status as notified when a Site Jackpot is registered as a HandPay
          CardData.UpdateJackpotNotifiedStatus(new TYPE_SITE_JACKPOT_WINNER
          {
            awarded_date = _hp_prms.HandpayDate,
            awarded_on_terminal_id = _hp_prms.TerminalId,
            amount = _hp_prms.HandpayAmount,
            awarded_to_account_id = _hp_prms.CardData.AccountId

          }, SITE_JACKPOT_NOTIFICATION_STATUS.NOTIFIED, _db_trx.SqlTransaction);
        }

        _db_trx.Commit();

        // The voucher is printed after Commit, so a printing failure cannot undo the registration.
        if (_hp_prms.Voucher != null)
        {
          Bralavia.Vouchers.Application.VoucherBusinessLogics.VoucherPrint.Print(_hp_prms.Voucher);
        }
      }

      return true;
    }

    /// <summary>
    /// Unlike CheckPayment, this loads full card data without a transaction and checks locked and
    /// logged-in but not blocked, with no exemption for virtual cards.
    /// </summary>
    public Boolean CheckCancellation()
    {
      try
      {
        CardData Trx_card = new CardData();
        if (!CardData.DB_CardGetAllData(Card.AccountId, Trx_card))
        {
          Log.Error("HandPay.CheckCancellation: Error getting account data.");

          return false;
        }

        if (Trx_card.IsLocked || Trx_card.IsLoggedIn)
        {
          // It can not be paid...
          return false;
        }

        // Check balance to avoid negative balances.
        if (this.Amount > Trx_card.CurrentBalance)
        {
          // An amount above the balance is refused: Amount 150 against a balance of 100 returns
          // false, while exactly 100 passes.
          Log.Error("HandPay.CheckCancellation: Not enough credit to subtract.");

          return false;
        }

        return true;

      }
      catch (Exception _ex)
      {
        Log.Error("HandPay.CheckCancellation");
        Log.Exception(_ex);

        return false;
      }
    }

    /// <summary>
    /// Cancel
    /// </summary>
    /// <returns>Success/Error code</returns>
    public Boolean Cancel()
    {
      // Passes the original movement and play session for reversal and takes the date from
      // DateTime; unlike Register it sends no currencies, Amt1, comment or account id.
      Handpays.HandpayRegisterOrCancelParameters _hp_prms;
      Int16 _operation_id;

      using (DB_TRX _db_trx = new DB_TRX())
      {
        _hp_prms = new Handpays.HandpayRegisterOrCancelParameters();
        _hp_prms.CancelHandpay = true;
        _hp_prms.CancelMovementId = MovementId;
        _hp_prms.CancelPlaySessionId = PlaySessionId;
        _hp_prms.HandpayType = Type;
        _hp_prms.HandpayDate = DateTime;
        _hp_prms.HandpayAmount = Amount;
        _hp_prms.HandpayAmt0 = Amt0;
        _hp_prms.CardData = Card;
        _hp_prms.TerminalId = TerminalId;
        _hp_prms.TerminalProvider = TerminalProvider;
        _hp_prms.TerminalName = TerminalName;
        _hp_prms.SessionPlayedAmount = SessionPlayedAmount;
        _hp_prms.DenominationStr = DenominationStr;
        _hp_prms.DenominationValue = DenominationValue;
        _hp_prms.HandpayId = HandpayId;
        _hp_prms.Level = Level;
        _hp_prms.ProgressiveId = ProgressiveId;

        if (!Handpays.RegisterOrCancel(_hp_prms, m_cashierSession, OperationCode.HANDPAY_CANCELLATION, out _operation_id, _db_trx.SqlTransaction))
        {
          return false;
        }

        // Puts the site jackpot back to pending notification in the same transaction, reversing
        // what Register set.
        if (_hp_prms.HandpayType == HANDPAY_TYPE.SITE_JACKPOT)
        {

          // Update Site Jackpot Status as pending when a Site Jackpot is cancelled as a HandPay
          CardData.UpdateJackpotNotifiedStatus(new TYPE_SITE_JACKPOT_WINNER
          {
            awarded_date = _hp_prms.HandpayDate,
            awarded_on_terminal_id = _hp_prms.TerminalId,
            amount = _hp_prms.HandpayAmount,
            awarded_to_account_id = _hp_prms.CardData.AccountId

          }, SITE_JACKPOT_NOTIFICATION_STATUS.PENDING_NOTIFICATION, _db_trx.SqlTransaction);
        }

        _db_trx.Commit();

        // As in Register, the voucher prints only after Commit.
        if (_hp_prms.Voucher != null)
        {
          Bralavia.Vouchers.Application.VoucherBusinessLogics.VoucherPrint.Print(_hp_prms.Voucher);
        }
      }
      return true;
    }
    #endregion

    /// <summary>
    /// Returns if according to the handpay type gross amount has to be taken.
    /// </summary>
    /// <param name="HandpayType"></param>
    /// <returns></returns>
    public static bool IsInGrossAmount(HANDPAY_TYPE HandpayType)
    {
      // Each type group follows its own general setting: system wins and canceled TITO credits use
      // one, jackpot types another, and any other type is never gross. SPECIAL_PROGRESSIVE and
      // SR_BIG_JACKPOT are covered for raw values, though the Type property never holds them.
      bool _is_in_gross_amount;

      switch (HandpayType)
      {
        case HANDPAY_TYPE.SYSTEM_WIN:
        case HANDPAY_TYPE.TITO_CANCELED_CREDIT:
          _is_in_gross_amount = WELVOLIA.CommonA.Misc.IsTITOCanceledCreditsGrossAmountEnabled();
          break;
        case HANDPAY_TYPE.TITO_TICKET:
        case HANDPAY_TYPE.MACHINE_JACKPOT:
        case HANDPAY_TYPE.SITE_JACKPOT:
        case HANDPAY_TYPE.MANUAL_JACKPOT:
        case HANDPAY_TYPE.SPECIAL_PROGRESSIVE:
        case HANDPAY_TYPE.SR_BIG_JACKPOT:
          _is_in_gross_amount = WELVOLIA.CommonA.Misc.IsTITOJackpotsGrossAmountEnabled();
          break;
        default:
          _is_in_gross_amount = false;
          break;
      }
      return _is_in_gross_amount;
    }

    /// <summary>
    /// Calculates the ticket amount according to if it is a gross amount or a normal amount.
    /// </summary>
    /// <param name="Amount"></param>
    /// <param name="TaxAmount"></param>
    /// <param name="IsPaymentTicketGrossAmount"></param>
    /// <returns></returns>
    public static Currency GetTicketAmount(decimal Amount, decimal TaxAmount, bool IsPaymentTicketGrossAmount)
    {
      // No clamping: a tax larger than the amount yields a negative ticket amount.
      decimal _ticket_amount;

      if (IsPaymentTicketGrossAmount)
      {
        _ticket_amount = Amount;
      }
      else
      {
        // Net case: an amount of 1000 with 250 tax gives a ticket of 750; the gross case keeps
        // 1000.
        _ticket_amount = Amount - TaxAmount;
      }

      return _ticket_amount;
    }

    /// <summary>
    /// Returns the gross flag together with the ticket amount, so callers know which rule produced
    /// it.
    /// </summary>
    public static WELVOLIA.Common.VoucherValidationNumber GetTicketAmountFromHandpay(decimal Amount, decimal TaxAmount, HANDPAY_TYPE HandPayType)
    {
      bool _is_gross_amount;

      _is_gross_amount = IsInGrossAmount(HandPayType);

      WELVOLIA.Common.VoucherValidationNumber _result = new WELVOLIA.Common.VoucherValidationNumber();
      _result.IsGrossAmount = _is_gross_amount;
      _result.Amount = GetTicketAmount(Amount, TaxAmount, _is_gross_amount);

      return _result;
    }
  }
}
