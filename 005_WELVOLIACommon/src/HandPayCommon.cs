/*
 * Holds one hand pay's data (account card, terminal, amounts, currencies, taxes, status) and
 * registers or cancels it in the database. Callers fill the properties and can run CheckPayment or
 * CheckCancellation first; Register and Cancel do not call these checks themselves. Both copy the
 * properties into a Handpays.HandpayRegisterOrCancelParameters object and run
 * Handpays.RegisterOrCancel inside one DB_TRX. For site jackpots they also update the winner's
 * notification status, then commit, and print any voucher only after the commit. Status changes go
 * through Handpays.ChangeStatus. DB_InsertHandpayPlaySession writes a play session row inside a
 * transaction the caller supplies.
 */
namespace WELVOLIA.Common
{
  public class HandPayCommon
  {
    private int m_terminal_id;
    private string m_terminal_name;
    private string m_terminal_provider;
    private decimal m_amount;
    private long m_movement_id;
    private CardData m_card;
    private System.DateTime m_datetime;
    private HANDPAY_TYPE m_type;
    private string m_type_text;
    private long m_play_session_id;
    private string m_site_jackpot_name;
    private int m_site_jackpot_awarded_on_terminal_id;
    private Currency m_session_played_amount;
    private string m_denomination_str;
    private string m_denomination_value;
    private int m_level;
    private long m_progressive_id;
    private long m_handpay_id;
    private int m_status;
    private int m_previous_status;
    private decimal m_tax_base_amount;
    private decimal m_tax_amount;
    private decimal m_tax_pct;
    private decimal m_partial_pay;
    private long m_account_operation_reason_id;
    private string m_account_operation_comment;
    private string m_ao_comment_handpays;
    private bool m_is_dispute;
    /// <summary>
    /// Amount/currency pairs: the amounts are stored as Currency but exposed as decimal through
    /// Amt0 and Amt1. Register sends both pairs, while Cancel sends only Amt0.
    /// </summary>
    private Currency m_amt_0;
    private string m_cur_0;
    private Currency m_amt_1;
    private string m_cur_1;
    private Handpays.HANDPAY_MSG m_handpay_error_msg;
    private string m_printer_name = "";
    /// <summary>
    /// Starts at zero, so OriginalAmount reads 0 until it is set.
    /// </summary>
    private Currency m_original_amount = (Currency)decimal.Zero;
    private Currency m_tax_1;
    private Currency m_tax_2;
    private Currency m_tax_3;

    /// <summary>
    /// Read by DB_InsertHandpayPlaySession (AccountId, CurrentBalance), by CheckPayment() and
    /// CheckCancellation (AccountId), and passed whole to RegisterOrCancel. The constructor stores
    /// whatever card it receives, and a null card makes those members throw.
    /// </summary>
    public CardData Card
    {
      get
      {
        return this.m_card;
      }
      set
      {
        this.m_card = value;
      }
    }

    public int TerminalId
    {
      get
      {
        return this.m_terminal_id;
      }
      set
      {
        this.m_terminal_id = value;
      }
    }

    public string TerminalName
    {
      get
      {
        return this.m_terminal_name;
      }
      set
      {
        this.m_terminal_name = value;
      }
    }

    public string TerminalProvider
    {
      get
      {
        return this.m_terminal_provider;
      }
      set
      {
        this.m_terminal_provider = value;
      }
    }

    /// <summary>
    /// Sent as HandpayAmount on both register and cancel. CheckCancellation compares it against the
    /// account's freshly read balance.
    /// </summary>
    public decimal Amount
    {
      get
      {
        return this.m_amount;
      }
      set
      {
        this.m_amount = value;
      }
    }

    /// <summary>
    /// Converted to and from Currency on every access, so values follow Currency's representation
    /// rather than plain decimal.
    /// </summary>
    public decimal OriginalAmount
    {
      get
      {
        return (decimal) this.m_original_amount;
      }
      set
      {
        this.m_original_amount = (Currency) value;
      }
    }

    /// <summary>
    /// Only Cancel reads this, sending it as CancelMovementId so the registered movement can be
    /// identified. The constructor sets it to 0.
    /// </summary>
    public long MovementId
    {
      get
      {
        return this.m_movement_id;
      }
      set
      {
        this.m_movement_id = value;
      }
    }

    /// <summary>
    /// Cancel sends this as the hand pay date. Register ignores it and uses its HandpayDate
    /// argument instead.
    /// </summary>
    public System.DateTime DateTime
    {
      get
      {
        return this.m_datetime;
      }
      set
      {
        this.m_datetime = value;
      }
    }

    /// <summary>
    /// The Type setter reads this when it builds TypeName. Set Level before Type, because changing
    /// Level afterwards does not refresh TypeName.
    /// </summary>
    public int Level
    {
      get
      {
        return this.m_level;
      }
      set
      {
        this.m_level = value;
      }
    }

    public long ProgressiveId
    {
      get
      {
        return this.m_progressive_id;
      }
      set
      {
        this.m_progressive_id = value;
      }
    }

    public long HandpayId
    {
      get
      {
        return this.m_handpay_id;
      }
      set
      {
        this.m_handpay_id = value;
      }
    }

    /// <summary>
    /// Kept as a plain int. The Set*Status methods replace it with whatever Handpays.ChangeStatus
    /// returns, and none of them touch PreviousStatus.
    /// </summary>
    public int Status
    {
      get
      {
        return this.m_status;
      }
      set
      {
        this.m_status = value;
      }
    }

    public int PreviousStatus
    {
      get
      {
        return this.m_previous_status;
      }
      set
      {
        this.m_previous_status = value;
      }
    }

    /// <summary>
    /// The constructor sets this to TAX_DEFAULT.
    /// </summary>
    public CashDeskDrawBusinessLogic.ENUM_TAX_TYPE TaxType { get; set; }

    public HANDPAY_TYPE Type
    {
      get
      {
        return this.m_type;
      }
      set
      {
        this.m_type = value;
        // Both progressive variants collapse to JACKPOT, so the getter never returns
        // JACKPOT_PROGRESSIVE or JACKPOT_PROGRESSIVE_40.
        if (this.m_type == HANDPAY_TYPE.JACKPOT_PROGRESSIVE_40 || this.m_type == HANDPAY_TYPE.JACKPOT_PROGRESSIVE)
          this.m_type = HANDPAY_TYPE.JACKPOT;
        // The name is derived from the already-normalized type and the current m_level.
        this.TypeName = Handpays.HandpayTypeString(this.m_type, this.m_level);
        if (!string.IsNullOrEmpty(this.TypeName))
          return;
        // When no name is found, the type falls back to UNKNOWN, but TypeName keeps the null or
        // empty value that was returned.
        this.m_type = HANDPAY_TYPE.UNKNOWN;
      }
    }

    public string TypeName
    {
      get
      {
        return this.m_type_text;
      }
      set
      {
        this.m_type_text = value;
      }
    }

    public string SiteJackpotName
    {
      get
      {
        return this.m_site_jackpot_name;
      }
      set
      {
        this.m_site_jackpot_name = value;
      }
    }

    public int SiteJackpotAwardedOnTerminalId
    {
      get
      {
        return this.m_site_jackpot_awarded_on_terminal_id;
      }
      set
      {
        this.m_site_jackpot_awarded_on_terminal_id = value;
      }
    }

    /// <summary>
    /// Cancel sends this as CancelPlaySessionId. The out value of DB_InsertHandpayPlaySession is
    /// returned separately and does not set this property.
    /// </summary>
    public long PlaySessionId
    {
      get
      {
        return this.m_play_session_id;
      }
      set
      {
        this.m_play_session_id = value;
      }
    }

    public Currency SessionPlayedAmount
    {
      get
      {
        return this.m_session_played_amount;
      }
      set
      {
        this.m_session_played_amount = value;
      }
    }

    public string DenominationStr
    {
      get
      {
        return this.m_denomination_str;
      }
      set
      {
        this.m_denomination_str = value;
      }
    }

    public string DenominationValue
    {
      get
      {
        return this.m_denomination_value;
      }
      set
      {
        this.m_denomination_value = value;
      }
    }

    public decimal TaxBaseAmount
    {
      get
      {
        return this.m_tax_base_amount;
      }
      set
      {
        this.m_tax_base_amount = value;
      }
    }

    public decimal TaxAmount
    {
      get
      {
        return this.m_tax_amount;
      }
      set
      {
        this.m_tax_amount = value;
      }
    }

    public decimal TaxPct
    {
      get
      {
        return this.m_tax_pct;
      }
      set
      {
        this.m_tax_pct = value;
      }
    }

    public decimal PartialPay
    {
      get
      {
        return this.m_partial_pay;
      }
      set
      {
        this.m_partial_pay = value;
      }
    }

    public long AccountOperationReasonId
    {
      get
      {
        return this.m_account_operation_reason_id;
      }
      set
      {
        this.m_account_operation_reason_id = value;
      }
    }

    public string AccountOperationComment
    {
      get
      {
        return this.m_account_operation_comment;
      }
      set
      {
        this.m_account_operation_comment = value;
      }
    }

    public decimal Amt0
    {
      get
      {
        return (decimal) this.m_amt_0;
      }
      set
      {
        this.m_amt_0 = (Currency) value;
      }
    }

    public string Cur0
    {
      get
      {
        return this.m_cur_0;
      }
      set
      {
        this.m_cur_0 = value;
      }
    }

    public decimal Amt1
    {
      get
      {
        return (decimal) this.m_amt_1;
      }
      set
      {
        this.m_amt_1 = (Currency) value;
      }
    }

    public string Cur1
    {
      get
      {
        return this.m_cur_1;
      }
      set
      {
        this.m_cur_1 = value;
      }
    }

    public string AccountOperationCommentHandPays
    {
      get
      {
        return this.m_ao_comment_handpays;
      }
      set
      {
        this.m_ao_comment_handpays = value;
      }
    }

    public bool IsDispute
    {
      get
      {
        return this.m_is_dispute;
      }
      set
      {
        this.m_is_dispute = value;
      }
    }

    public Currency Tax1Amount
    {
      get
      {
        return this.m_tax_1;
      }
      set
      {
        this.m_tax_1 = value;
      }
    }

    public Currency Tax2Amount
    {
      get
      {
        return this.m_tax_2;
      }
      set
      {
        this.m_tax_2 = value;
      }
    }

    public Currency Tax3Amount
    {
      get
      {
        return this.m_tax_3;
      }
      set
      {
        this.m_tax_3 = value;
      }
    }

    public Handpays.HANDPAY_MSG HandpayErrorMsg
    {
      get
      {
        return this.m_handpay_error_msg;
      }
      set
      {
        this.m_handpay_error_msg = value;
      }
    }

    /// <summary>
    /// Starts as an empty string rather than null.
    /// </summary>
    public string JackpotTaxFormPrinter
    {
      get
      {
        return this.m_printer_name;
      }
      set
      {
        this.m_printer_name = value;
      }
    }

    /// <summary>
    /// Set only by the constructor and handed to every RegisterOrCancel call, so Register and
    /// Cancel run against the cashier session given at construction.
    /// </summary>
    private CashierSessionInfo m_cashierSession;
    public HandPayCommon(CardData RelatedCard, CashierSessionInfo CashierSession)
    {
      this.Card = RelatedCard;
      this.TerminalId = 0;
      this.TerminalName = "";
      this.TerminalProvider = "";
      this.Amount = new decimal(0);
      this.MovementId = 0L;
      // Goes through the Type setter, so TypeName is filled from HandpayTypeString(UNKNOWN, 0) at
      // construction.
      this.Type = HANDPAY_TYPE.UNKNOWN;
      this.PlaySessionId = 0L;
      this.AccountOperationReasonId = 0L;
      this.AccountOperationComment = "";
      this.AccountOperationCommentHandPays = "";
      this.m_cashierSession = CashierSession;
      this.TaxType = CashDeskDrawBusinessLogic.ENUM_TAX_TYPE.TAX_DEFAULT;
    }

    /// <summary>
    /// The four Set*Status methods differ only in the target state; ChangeStatus receives the
    /// current Status and its result replaces it.
    /// </summary>
    public void SetPaidStatus()
    {
      this.Status = Handpays.ChangeStatus(this.Status, HANDPAY_STATUS.PAID);
    }

    public void SetAuthorizedStatus()
    {
      this.Status = Handpays.ChangeStatus(this.Status, HANDPAY_STATUS.AUTHORIZED);
    }

    public void SetPendingStatus()
    {
      this.Status = Handpays.ChangeStatus(this.Status, HANDPAY_STATUS.PENDING);
    }

    public void SetVoidedStatus()
    {
      this.Status = Handpays.ChangeStatus(this.Status, HANDPAY_STATUS.VOIDED);
    }

    /// <summary>
    /// Inserts a finished play session for the hand pay in the caller's transaction and does not
    /// commit. Played and cash figures are 0, started and finished are both GETDATE(), and the
    /// status column receives the literal 1. The final balance is the card balance plus the amount:
    /// for a balance of 100 and an amount of 50, the row gets initial 100 and final 150.
    /// </summary>
    public bool DB_InsertHandpayPlaySession(HANDPAY_TYPE Type, Currency HandpayAmount, out long PlaySessionId, System.Data.SqlClient.SqlTransaction SqlTrx)
    {
      // Callers see -1 whenever the insert throws.
      PlaySessionId = -1L;
      int num = 0;
      try
      {
        System.Data.SqlClient.SqlCommand sqlCommand = new System.Data.SqlClient.SqlCommand("INSERT INTO PLAY_SESSIONS ( PS_ACCOUNT_ID, PS_TERMINAL_ID, PS_TYPE, PS_INITIAL_BALANCE, PS_FINAL_BALANCE, PS_PLAYED_COUNT, PS_PLAYED_AMOUNT, PS_WON_COUNT, PS_WON_AMOUNT, PS_CASH_IN, PS_CASH_OUT, PS_STATUS, PS_STARTED, PS_FINISHED, PS_STAND_ALONE, PS_PROMO)VALUES ( @AccountId, @TerminalId, @Type, @InitialBalance, @FinalBalance, 0, 0, 0, @WonAmount, 0, 0, " + 1.ToString() + ", GETDATE(), GETDATE(), 1, 0) SET @PlaySessionId = SCOPE_IDENTITY()");
        sqlCommand.Connection = SqlTrx.Connection;
        sqlCommand.Transaction = SqlTrx;
        sqlCommand.Parameters.Add("@AccountId", System.Data.SqlDbType.BigInt, 8, "PS_ACCOUNT_ID").Value = (object) this.Card.AccountId;
        sqlCommand.Parameters.Add("@TerminalId", System.Data.SqlDbType.Int, 4, "PS_TERMINAL_ID").Value = (object) this.TerminalId;
        sqlCommand.Parameters.Add("@Type", System.Data.SqlDbType.Int, 4, "PS_TYPE").Value = (object) 0;
        sqlCommand.Parameters.Add("@InitialBalance", System.Data.SqlDbType.Money).Value = (object) (decimal) this.Card.CurrentBalance;
        sqlCommand.Parameters.Add("@FinalBalance", System.Data.SqlDbType.Money).Value = (object) ((decimal) this.Card.CurrentBalance + (decimal) HandpayAmount);
        decimal num1;
        // Only JACKPOT and SITE_JACKPOT record the amount as won; every other type records 0 won,
        // even though the final balance still includes the amount.
        switch (Type)
        {
          case HANDPAY_TYPE.JACKPOT:
          case HANDPAY_TYPE.SITE_JACKPOT:
            num1 = (decimal) HandpayAmount;
            break;
          default:
            num1 = (decimal) 0;
            break;
        }
        sqlCommand.Parameters.Add("@WonAmount", System.Data.SqlDbType.Money).Value = (object) num1;
        System.Data.SqlClient.SqlParameter sqlParameter = sqlCommand.Parameters.Add("@PlaySessionId", System.Data.SqlDbType.BigInt, 8, "PS_PLAY_SESSION_ID");
        sqlParameter.Direction = System.Data.ParameterDirection.Output;
        num = sqlCommand.ExecuteNonQuery();
        // The new row's SCOPE_IDENTITY comes back through the output parameter.
        PlaySessionId = (long) sqlParameter.Value;
        return true;
      }
      catch (System.Exception ex)
      {
        Log.Exception(ex);
        return false;
      }
      finally
      {
        // Runs on every exit. After an exception num is still 0, so the error line is logged
        // alongside the exception.
        if (num != 1)
          Log.Error("DB_InsertHandpayPlaySession. Play Session not inserted.");
      }
    }

    public bool CheckPayment()
    {
      return this.CheckPayment(this.Card.AccountId);
    }

    /// <summary>
    /// Reads the account again into a new CardData instead of trusting this.Card, so the checks use
    /// current database state. Virtual cards skip the locked, logged-in and blocked checks. A
    /// failed read or any exception returns false.
    /// </summary>
    public bool CheckPayment(long accountID)
    {
      try
      {
        CardData cardData = new CardData();
        if (!CardData.DB_CardGetAllData(accountID, cardData))
        {
          Log.Error("HandPay.CheckPayment: Error getting account data.");
          return false;
        }
        if (!cardData.IsVirtualCard)
        {
          if (cardData.IsLocked)
            return false;
          if (cardData.IsLoggedIn)
            return false;
          if (cardData.Blocked)
            return false;
        }
        return true;
      }
      catch (System.Exception ex)
      {
        Log.Error("HandPay.CheckPayment");
        Log.Exception(ex);
        return false;
      }
    }

    /// <summary>
    /// Runs in its own DB_TRX. RegisterOrCancel is called with CancelHandpay false and
    /// OperationCode.HANDPAY, and the date comes from the argument rather than the DateTime
    /// property. Exceptions are not caught here.
    /// </summary>
    public bool Register(System.DateTime HandpayDate)
    {
      using (DB_TRX db_trx = new DB_TRX())
      {
        Handpays.HandpayRegisterOrCancelParameters cancelParameters = new Handpays.HandpayRegisterOrCancelParameters();
        cancelParameters.CancelHandpay = false;
        cancelParameters.HandpayType = this.Type;
        cancelParameters.HandpayDate = HandpayDate;
        cancelParameters.HandpayAmount = this.Amount;
        cancelParameters.CardData = this.Card;
        cancelParameters.TerminalId = this.TerminalId;
        cancelParameters.TerminalProvider = this.TerminalProvider;
        cancelParameters.TerminalName = this.TerminalName;
        cancelParameters.SessionPlayedAmount = this.SessionPlayedAmount;
        cancelParameters.DenominationStr = this.DenominationStr;
        cancelParameters.DenominationValue = this.DenominationValue;
        cancelParameters.ProgressiveId = this.ProgressiveId;
        cancelParameters.HandpayId = this.HandpayId;
        cancelParameters.Level = this.Level;
        cancelParameters.HandpayAmt0 = this.Amt0;
        cancelParameters.HandpayCur0 = this.Cur0;
        cancelParameters.HandpayAmt1 = this.Amt1;
        cancelParameters.HandpayCur1 = this.Cur1;
        cancelParameters.AccountOperationCommentHandPay = this.AccountOperationCommentHandPays;
        short num;
        // On failure the method returns before Commit, so nothing from this transaction is
        // committed.
        if (!Handpays.RegisterOrCancel(cancelParameters, this.m_cashierSession, OperationCode.HANDPAY, out num, db_trx.SqlTransaction))
          return false;
        // The site jackpot winner is marked Notified in the same transaction, so that mark is
        // committed only together with the hand pay.
        if (cancelParameters.HandpayType == HANDPAY_TYPE.SITE_JACKPOT)
        {
          TYPE_SITE_JACKPOT_WINNER jackpot = new TYPE_SITE_JACKPOT_WINNER();
          jackpot.awarded_date = cancelParameters.HandpayDate;
          jackpot.awarded_on_terminal_id = cancelParameters.TerminalId;
          jackpot.amount = (Currency) cancelParameters.HandpayAmount;
          jackpot.awarded_to_account_id = cancelParameters.CardData.AccountId;
          CardData.UpdateJackpotNotifiedStatus(jackpot, SITE_JACKPOT_NOTIFICATION_STATUS.Notified, db_trx.SqlTransaction);
        }
        // Printing comes after the commit, so a voucher is only printed for a committed operation.
        db_trx.Commit();
        // The voucher is read back from the parameters object after RegisterOrCancel.
        if (cancelParameters.Voucher != null)
        {
          VoucherPrint.Print(cancelParameters.Voucher);
        }
      }
      return true;
    }

    /// <summary>
    /// Stricter than CheckPayment for ordinary accounts, but also different: it has no virtual-card
    /// exemption and no Blocked check. The balance must also cover the amount: an amount of 50
    /// against a balance of 30 fails, while an equal amount passes.
    /// </summary>
    public bool CheckCancellation()
    {
      try
      {
        CardData cardData = new CardData();
        if (!CardData.DB_CardGetAllData(this.Card.AccountId, cardData))
        {
          Log.Error("HandPay.CheckCancellation: Error getting account data.");
          return false;
        }
        if (cardData.IsLocked)
          return false;
        if (cardData.IsLoggedIn)
          return false;
        if (this.Amount > (decimal) cardData.CurrentBalance)
        {
          Log.Error("HandPay.CheckCancellation: Not enough credit to subtract.");
          return false;
        }
        return true;
      }
      catch (System.Exception ex)
      {
        Log.Error("HandPay.CheckCancellation");
        Log.Exception(ex);
        return false;
      }
    }

    /// <summary>
    /// Mirrors Register with CancelHandpay true and OperationCode.HANDPAY_CANCELLATION. It
    /// identifies the original by MovementId and PlaySessionId, uses the stored DateTime, and does
    /// not send Cur0, Amt1, Cur1 or the comment.
    /// </summary>
    public bool Cancel()
    {
      using (DB_TRX db_trx = new DB_TRX())
      {
        Handpays.HandpayRegisterOrCancelParameters cancelParameters = new Handpays.HandpayRegisterOrCancelParameters();
        cancelParameters.CancelHandpay = true;
        cancelParameters.CancelMovementId = this.MovementId;
        cancelParameters.CancelPlaySessionId = this.PlaySessionId;
        cancelParameters.HandpayType = this.Type;
        cancelParameters.HandpayDate = this.DateTime;
        cancelParameters.HandpayAmount = this.Amount;
        cancelParameters.HandpayAmt0 = this.Amt0;
        cancelParameters.CardData = this.Card;
        cancelParameters.TerminalId = this.TerminalId;
        cancelParameters.TerminalProvider = this.TerminalProvider;
        cancelParameters.TerminalName = this.TerminalName;
        cancelParameters.SessionPlayedAmount = this.SessionPlayedAmount;
        cancelParameters.DenominationStr = this.DenominationStr;
        cancelParameters.DenominationValue = this.DenominationValue;
        cancelParameters.HandpayId = this.HandpayId;
        cancelParameters.Level = this.Level;
        cancelParameters.ProgressiveId = this.ProgressiveId;
        short num;
        if (!Handpays.RegisterOrCancel(cancelParameters, this.m_cashierSession, OperationCode.HANDPAY_CANCELLATION, out num, db_trx.SqlTransaction))
          return false;
        if (cancelParameters.HandpayType == HANDPAY_TYPE.SITE_JACKPOT)
        {
          TYPE_SITE_JACKPOT_WINNER jackpot = new TYPE_SITE_JACKPOT_WINNER();
          jackpot.awarded_date = cancelParameters.HandpayDate;
          jackpot.awarded_on_terminal_id = cancelParameters.TerminalId;
          jackpot.amount = (Currency) cancelParameters.HandpayAmount;
          jackpot.awarded_to_account_id = cancelParameters.CardData.AccountId;
          // Reverts the site jackpot winner to NotNotified inside the cancellation transaction.
          CardData.UpdateJackpotNotifiedStatus(jackpot, SITE_JACKPOT_NOTIFICATION_STATUS.NotNotified, db_trx.SqlTransaction);
        }
        db_trx.Commit();
        if (cancelParameters.Voucher != null)
        {
          VoucherPrint.Print(cancelParameters.Voucher);
        }
      }
      return true;
    }
  }
}
