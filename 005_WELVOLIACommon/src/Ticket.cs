/*
 * Holds the data of one TITO ticket as a partial class: get/set properties over private fields,
 * plus a few computed flags that decide whether the ticket can still be redeemed. IsActive,
 * IsPendingCancel and IsAllowToAvoid read GeneralParam settings on each access, so a change to
 * those settings alters the result without rebuilding the object. No setter validates its value.
 */
using System;

namespace WELVOLIA.Common
{
  public partial class Ticket
  {
    /// <summary>
    /// Redeem has value 0, so an ENUM_PAYMENT_TYPE field left at its default reads as Redeem, not
    /// NONE.
    /// </summary>
    public enum ENUM_PAYMENT_TYPE
    {
      Redeem = 0,
      Ticket = 1,
      NONE = 2,
      NON_REDEEMABLE = 3
    }

    //
    // TITO Properties
    //
    private Int64 m_ticket_id;
    private TITO_VALIDATION_TYPE m_validation_type;
    private Int64 m_validation_number;
    private String m_formatted_ticket_number;
    private Int32 m_machine_ticket_number;
    private Decimal m_amount;
    private TITO_TICKET_STATUS m_status;
    private TITO_TICKET_TYPE m_ticket_type;
    private DateTime m_created_date_time;
    private Int32 m_created_terminal_id;
    private Int32 m_created_terminal_type;
    private DateTime m_expiration_datetime;
    private Int64 m_money_collection_id;
    private Int64 m_created_account_id;
    private Int32 m_last_action_terminal_id;
    private DateTime m_last_action_datetime;
    private Int64 m_last_action_account_id;
    private Int32 m_last_action_terminal_type;
    private Int64 m_promotion_id;
    private Int64 m_account_promotion_id;
    private Int64 m_collected_money_collection;
    private Int64 m_pool_id;
    private Int64 m_transaction_id;
    /// <summary>
    /// Protected, unlike the other fields, so derived classes can set it directly without going
    /// through CreatedPlaySessionId.
    /// </summary>
    protected Int64 m_created_play_session_id;
    private String m_created_terminal_name;
    private String m_last_action_terminal_name;
    private Int64 m_last_action_user_id;
    private Decimal m_amt_0;
    private String m_cur_0;
    private Decimal m_amt_1;
    private String m_cur_1;
    private Decimal m_tax_amount;
    private Decimal m_tax_pct;
    private String m_address_1;
    private String m_address_2;
    private Int64 m_account_operation_id;
    private Int32 m_venue_id;

    public Int64 TicketID
    {
      get { return m_ticket_id; }
      set { m_ticket_id = value; }
    }

    public Int64 ValidationNumber
    {
      get { return m_validation_number; }
      set { m_validation_number = value; }
    }

    public String FormattedTicketNumber
    {
      get { return m_formatted_ticket_number; }
      set { m_formatted_ticket_number = value; }
    }

    public Int32 MachineTicketNumber
    {
      get { return m_machine_ticket_number; }
      set { m_machine_ticket_number = value; }
    }


    public Int64 TransactionId
    {
      get { return m_transaction_id; }
      set { m_transaction_id = value; }
    }
    
    public Int64 CreatedPlaySessionId
    {
      get { return m_created_play_session_id; }
      set { m_created_play_session_id = value; }
    }

    public Int64 PoolID
    {
      get { return m_pool_id; }
      set { m_pool_id = value; }
    }

    public TITO_VALIDATION_TYPE ValidationType
    {
      get { return m_validation_type; }
      set { m_validation_type = value; }
    }

    public DateTime CreatedDateTime
    {
      get { return m_created_date_time; }
      set { m_created_date_time = value; }
    }

    public Int32 CreatedTerminalId
    {
      get { return m_created_terminal_id; }
      set { m_created_terminal_id = value; }
    }

    public Int32 CreatedTerminalType
    {
      get { return m_created_terminal_type; }
      set { m_created_terminal_type = value; }
    }

    public DateTime ExpirationDateTime
    {
      get { return m_expiration_datetime; }
      set { m_expiration_datetime = value; }
    }

    public Int64 MoneyCollectionID
    {
      get { return m_money_collection_id; }
      set { m_money_collection_id = value; }
    }

    public Int64 CreatedAccountID
    {
      get { return m_created_account_id; }
      set { m_created_account_id = value; }
    }

    public Int32 LastActionTerminalID
    {
      get { return m_last_action_terminal_id; }
      set { m_last_action_terminal_id = value; }
    }

    public DateTime LastActionDateTime
    {
      get { return m_last_action_datetime; }
      set { m_last_action_datetime = value; }
    }
    public Int64 LastActionAccountID
    {
      get { return m_last_action_account_id; }
      set { m_last_action_account_id = value; }
    }

    public Int32 LastActionTerminalType
    {
      get { return m_last_action_terminal_type; }
      set { m_last_action_terminal_type = value; }
    }

    public Int64 PromotionID
    {
      get { return m_promotion_id; }
      set { m_promotion_id = value; }
    }

    public Int64 AccountPromoId
    {
      get { return m_account_promotion_id; }
      set { m_account_promotion_id = value; }
    }

    public Int64 CollectedMoneyCollection
    {
      get { return m_collected_money_collection; }
      set { m_collected_money_collection = value; }
    }

    public Decimal Amount
    {
      get { return m_amount; }
      set { m_amount = value; }
    }

    public TITO_TICKET_STATUS Status
    {
      get { return m_status; }
      set { m_status = value; }
    }

    public TITO_TICKET_TYPE TicketType
    {
      get { return m_ticket_type; }
      set { m_ticket_type = value; }
    }

    public String CreatedTerminalName
    {
      get { return m_created_terminal_name; }
      set { m_created_terminal_name = value; }
    }

    public String LastActionTerminalName
    {
      get { return m_last_action_terminal_name; }
      set { m_last_action_terminal_name = value; }
    }

    public Boolean IsActive
    {
      get
      {
        // Active means status VALID or PENDING_PRINT and not yet tied to a money collection
        // (CollectedMoneyCollection is zero), or pending cancel when that is allowed; the
        // pending-cancel branch ignores the collection. Example: a VALID ticket with
        // CollectedMoneyCollection 7 is inactive, while a PENDING_CANCEL ticket with the same
        // value is active if PendingCancel.AllowToRedeem is true.
        return ((m_status == TITO_TICKET_STATUS.VALID || m_status == TITO_TICKET_STATUS.PENDING_PRINT) && m_collected_money_collection == 0) || IsPendingCancel;
      }
    }
    /// <summary>
    /// Public static fields that any code can reassign, which changes the value for every user of
    /// Ticket in the process.
    /// </summary>
    public static Int64 MAX_TERMINAL_SEQUENCE_ID = 16767215;
    public static Int64 MAX_CASHIER_SEQUENCE_ID = 16767215;

    public Int64 LastActionUserId
    {
      get { return m_last_action_user_id; }
      set { m_last_action_user_id = value; }
    }

    public Boolean IsPendingCancel
    {
      get
      {
        // The setting defaults to false when absent, so pending-cancel tickets count as active
        // only when it is turned on; it is read again on every access.
        return ( GeneralParam.GetBoolean("TITO", "PendingCancel.AllowToRedeem", false) && m_status == TITO_TICKET_STATUS.PENDING_CANCEL);
      }
    }
    public Boolean IsRedeemable
    {
      get
      {
        // Only these four ticket types are redeemable; every other type fails this test regardless
        // of status.
        return (m_ticket_type == TITO_TICKET_TYPE.PROMO_REDEEM) || (m_ticket_type == TITO_TICKET_TYPE.CASHABLE) ||(m_ticket_type == TITO_TICKET_TYPE.HANDPAY) || (m_ticket_type == TITO_TICKET_TYPE.JACKPOT);
      }
    }

    public static Boolean IsAllowToAvoid
    {
      get
      {
        // Static, so it depends only on the TITO PendingCancel.AllowToVoid setting (false when
        // absent) and never on a ticket's own state.
        return (GeneralParam.GetBoolean("TITO", "PendingCancel.AllowToVoid", false));
      }
    }


    public Boolean AllowedRedemption
    {
      get
      {
        // Both checks must pass: a redeemable type fails once the ticket is collected, and an
        // active ticket fails if its type is not one of the four redeemable ones. Example: a VALID
        // CASHABLE ticket with no money collection returns true.
        return IsActive && IsRedeemable;
      }
    }

    public Decimal Amt_0
    {
      get { return m_amt_0; }
      set { m_amt_0 = value; }
    }

    public String Cur_0
    {
      get { return m_cur_0; }
      set { m_cur_0 = value; }
    }

    public Decimal Amt_1
    {
      get { return m_amt_1; }
      set { m_amt_1 = value; }
    }

    public String Cur_1
    {
      get { return m_cur_1; }
      set { m_cur_1 = value; }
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

    public String Address1
    {
      get { return m_address_1; }
      set { m_address_1 = value; }
    }

    public String Address2
    {
      get { return m_address_2; }
      set { m_address_2 = value; }
    }

    public Int64 AccountOperationId
    {
      get { return m_account_operation_id; }
      set { m_account_operation_id = value; }
    }

    public Int32 VenueId
    {
      get { return m_venue_id; }
      set { m_venue_id = value; }
    }

    /// <summary>
    /// Auto-properties without a field above; they start at their type defaults until set.
    /// </summary>
    public Boolean IsGrossAmount { get; set; }

    public Currency GrossAmount { get; set; }
  }
}
