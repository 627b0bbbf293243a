/*
 * Tracks one player's redemption of a gift. It sizes the request from the account's points, checks
 * stock, credit and period limits, and writes the GIFT_INSTANCES row with its operation, movements
 * and points-bucket debit; it can also reverse all of that. The instance methods share the public
 * fields: GiftBalance and CheckDrawNumbersGift set NumUnits, SpentPoints and the draw ceiling,
 * CheckGiftRequest validates them, and CommonRequest consumes them in the caller's transaction.
 * CommonRequest takes another path when m_gift_instance_id already names a stored row.
 * CancelInstance is static and relies on m_account_id, which among these methods only
 * DB_ReadInstaceAndGift fills. Other static helpers update single rows or list pending and
 * cancellable instances.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using Bralavia.Constants.Legacy;
using Bralavia.Database;
using Bralavia.Drawings.Application.BusinessLayer.Draws.Dtos;
using Bralavia.Drawings.Application.BusinessLayer.Dtos;
using Bralavia.Drawings.Application.Controllers;
using Bralavia.Drawings.Application.Controllers.Interfaces;
using Bralavia.Enums;
using Bralavia.Logger;
using Bralavia.Operations.Application.BusinessLayer.Operations.Dtos;
using Bralavia.Operations.Application.BusinessLayer.Operations.Factory;
using Bralavia.Operations.Application.BusinessLayer.Operations.Factory.Interface;
using Bralavia.Operations.Application.Controllers.Interfaces;
using Bralavia.Taxes.Application.BusinessLayer.Split.Dtos;
using Bralavia.Taxes.Application.Controllers;
using Bralavia.Taxes.Application.Controllers.Interfaces;
using Bralavia.Vouchers.Application.Common.Enums.VoucherBusinessLogic;
using Bralavia.Vouchers.Application.VoucherBusinessLogics;
using WELVOLIA.Common.DrawingFactory;
using WELVOLIA.Common.VoucherBusinessLogic.Factories;
using Convert = System.Convert;

namespace WELVOLIA.Common
{
  /// <summary>
  /// Holds the in-memory state of one gift instance. The parameterless constructor leaves m_card
  /// and m_gift null, so RelatedCard and RelatedGift must be assigned before calling methods that
  /// read them, such as GiftBalance, CheckGiftRequest or CommonRequest.
  /// </summary>
  public class GiftInstance
  {
    /// <summary>
    /// Format for points in exception texts: thousands are grouped and there are no decimals, so
    /// 12345.6 becomes 12,346 with the current culture's group separator.
    /// </summary>
    public const string  FORMAT_POINTS          = "#,##0";

    #region Attributes
    
    /// <summary>
    /// Barcode of the voucher. ClearGiftInstance sets it to null, and within this class only
    /// VoucherNumberOk reads it.
    /// </summary>
    public Barcode                    m_voucher_number;
    /// <summary>
    /// Account that owns a stored instance. DB_ReadInstaceAndGift is the only method here that
    /// fills it. CancelInstance uses it for the balance updates, the card reload and the ticket
    /// discard, while CommonRequest uses m_card.AccountId instead.
    /// </summary>
    public Int64                      m_account_id;
    public Int64                      m_gift_id;
    /// <summary>
    /// Request status as loaded from GIN_REQUEST_STATUS. CancelInstance accepts PENDING for any
    /// allowed type, but DELIVERED only for NOT_REDEEMABLE, REDEEMABLE and FUNCREDIT gifts.
    /// </summary>
    public GIFT_REQUEST_STATUS        m_status;
    /// <summary>
    /// Identity of the GIFT_INSTANCES row. Zero or less means nothing is stored yet, which is how
    /// CommonRequest tells a new request from a prize already recorded. DB_GiftInstanceRequest
    /// fills it from SCOPE_IDENTITY after the insert.
    /// </summary>
    public Int64                      m_gift_instance_id;
    /// <summary>
    /// Operation that created the request. CreateGiftInstance sets it just before the insert so the
    /// row carries it, and CancelGiftTicketPromo looks up the printed ticket through it.
    /// </summary>
    public Int64                      m_op_request_id;
    /// <summary>
    /// Delivery operation. The insert always writes NULL for it, and here only the
    /// DeliveryOperationId setter changes the field.
    /// </summary>
    public Int64                      m_op_delivery_id;
    public Boolean                    m_gift_delivered;

    /// <summary>
    /// Account card data. Its AccountId keys every operation, movement and bucket debit in
    /// CommonRequest, and its PlayerTracking points drive GiftBalance and the initial and final
    /// balances of the movements.
    /// </summary>
    public CardData                   m_card;
    /// <summary>
    /// Gift definition. Its Type selects the branch in the switches here (status on insert,
    /// counters, pricing, cancel rules), and its Source marks promotion and draw-winner prizes.
    /// </summary>
    public Gift                       m_gift;

    /// <summary>
    /// Units requested. Cashier paths take it as given, while GiftBalance and CheckDrawNumbersGift
    /// may lower it to what points or draw numbers allow. It is also the amount added to or removed
    /// from the gift counters.
    /// </summary>
    public Int32                      m_num_units;
    /// <summary>
    /// Points charged for the request. It is stored as money in GIN_SPENT_POINTS, subtracted from
    /// the redemption-points bucket and printed on the vouchers. Draw-number requests replace it
    /// with the total the ticket generator reports.
    /// </summary>
    public Decimal                    m_spent_points;
    /// <summary>
    /// Credit amount granted by NOT_REDEEMABLE, REDEEMABLE and FUNCREDIT gifts, used for the
    /// REDEEMABLE case too. CheckGiftRequest compares it with the redeemable limit, and
    /// CommonRequest passes it as the cash-in prize.
    /// </summary>
    public Currency                   m_not_redeemable_credits;
    public Boolean                    m_gift_ok;
    /// <summary>
    /// Request timestamp from GIN_REQUESTED. CancelInstance allows a cancel only within the
    /// TimeToCancel minutes that follow it.
    /// </summary>
    public DateTime                   m_datetime_requested;
    public DateTime                   m_datetime_expiration;
    /// <summary>
    /// Delivery timestamp, or DateTime.MinValue when GIN_DELIVERED is NULL, as it is for object and
    /// service requests still pending.
    /// </summary>
    public DateTime                   m_datetime_delivery;

    /// <summary>
    /// Value of GIN_DATA_01. For credit gifts, CommonRequest sets it to the ACP_UNIQUE_ID of the
    /// promotion row it created; DB_ReadInstaceAndGift joins that back to ACCOUNT_PROMOTIONS and
    /// CancelInstance uses it to find the promotion. A positive value on an object gift marks it as
    /// a promotion prize. For draw-number gifts it is passed to ticket generation and as the
    /// operation's promotion argument.
    /// </summary>
    private Int64                     m_external_identifier;

    /// <summary>
    /// Price of one draw number, copied from the gift's Points by CheckDrawNumbersGift.
    /// </summary>
    public Decimal                    m_draw_number_points_price;
    /// <summary>
    /// Draw numbers still available to the account, as summed by CheckDrawNumbersGift from the
    /// pending numbers of each draw.
    /// </summary>
    public Int32                      m_draw_numbers_available;
    /// <summary>
    /// Upper bound on points for a draw-number request: the price times the numbers available, so
    /// 50 per number with 4 available gives 200. GiftBalance treats 0 as no bound and replaces it
    /// with the points offered.
    /// </summary>
    public Decimal                    m_draw_max_points_to_spend;
    /// <summary>
    /// Draw ticket exposed through DrawTicket. Besides its setter, only ClearGiftInstance writes
    /// it, setting it to null.
    /// </summary>
    public DrawTicketDto              m_draw_ticket;

    /// <summary>
    /// Whether a cashier drives the request. GiftBalance then trusts NumUnits instead of deriving
    /// units from points. CheckGiftRequest takes its own IsCashier parameter, which hides this
    /// property inside that method.
    /// </summary>
    public Boolean                    m_is_cashier;

    /// <summary>
    /// Promotion id and name resolved from the external identifier for promotion-source gifts. Both
    /// fall back to 0 and an empty name when the lookup fails.
    /// </summary>
    public Int64                      m_promotion_id;
    public String                     m_promotion_name;

    /// <summary>
    /// Units still allowed under the gift's four period limits, set only by GetNumOfAvailableGifts.
    /// It holds Int32.MaxValue when no limit is configured, and it can be zero or negative once a
    /// limit is used up. GiftBalance applies it as a cap only when it is positive.
    /// </summary>
    public Int32                      m_num_available;

    /// <summary>
    /// Draw controller built once per instance with the shared logger. CheckDrawNumbersGift uses it
    /// for a trial ticket generation and CommonRequest for the real one.
    /// </summary>
    private readonly IDrawsController drawsController = new DrawsController(Log.GetLogger());

    #endregion

    #region Enums

    /// <summary>
    /// Outcome codes set by the checks, the request and the cancellation, and turned into text by
    /// GetMessage. OK shares the value 0 with UNKNOWN, so GetMessage treats both alike and returns
    /// false for them.
    /// </summary>
    public enum GIFT_INSTANCE_MSG
    {
      UNKNOWN                                = 0,
      DELIVERY_ERROR                         = 1,
      GIFT_EXPIRED                           = 2,
      NOT_ENOUGH_POINTS_TO_CONVERT_NRC       = 3,
      REQUEST_ERROR                          = 4,
      GIFT_NOT_FOUND                         = 5,
      DRAW_NOT_AVAILABLE                     = 6,
      DRAW_NUMBERS_NOT_AVAILABLE             = 7,
      DRAW_NUMBERS_NOT_AVAILABLE_ACCOUNT     = 8,
      DB_ERROR                               = 9,
      CANCEL_CARD_ERROR                      = 10,
      CANCEL_GIFT_ERROR                      = 11,
      CANCEL_STATUS_ERROR                    = 12,
      CANCEL_PROMOTION_NOT_FOUND             = 13,
      CANCEL_NOT_ENOUGH_CREDIT               = 14,
      STATUS_ERROR                           = 15,
      PLAYER_NOT_ALLOWED_TO_REDEEM_POINTS    = 16,
      NOT_CONNECTED_TO_MULTISITE             = 17,
      REDEEM_LIMIT_EXCEEDED                  = 18,
      AML_NO_IDENTIFICATION_LIMIT_EXCEEDED   = 19,
      PRINTER_PRINT_FAIL                     = 20,
      PRINTER_IS_NOT_READY                   = 21,
      TITO_TICKET_NOT_VALID                  = 22,
      RECHARGE_LIMIT_EXCEEDED                = 23,
      RECHARGE_OUT_GAMING_DAY                = 24,
      OK                                     = UNKNOWN // no message: the request has no error
    }

    #endregion

    #region constructor

    /// <summary>
    /// Leaves every field at its cleared value, including a null m_card and m_gift, so RelatedCard
    /// and RelatedGift must be set before any method that reads them.
    /// </summary>
    public GiftInstance()
    {
      ClearGiftInstance();
    }

    /// <summary>
    /// Keeps the gift and card given and copies the gift id and external identifier from the gift.
    /// For promotion-source gifts it also looks up the promotion id and name; when the lookup fails
    /// it uses 0 and an empty name instead of failing construction.
    /// </summary>
    public GiftInstance(Gift GiftItem, CardData CardToUse)
    {
      ClearGiftInstance();
      m_gift_id = GiftItem.GiftId;

      m_gift = new Gift();
      m_gift = GiftItem;
      m_external_identifier = m_gift.External_Identifier;

      if (GiftItem.Source == Gifts.GiftSource.PROMOTION)
      {
        if (!Promotion.GetPromoNameByUniqueId(m_external_identifier, out m_promotion_id, out m_promotion_name))
        {
          m_promotion_id = 0;
          m_promotion_name = String.Empty;
        }
      }

      m_card = new CardData();
      m_card = CardToUse;
    }
    #endregion

    #region properties

    public Int64 InstanceId
    {
      get { return m_gift_instance_id; }
      set { m_gift_instance_id = value; }
    }

    public Int64 RequestOperationId
    {
      get { return m_op_request_id; }
      set { m_op_request_id = value; }
    }

    public Int64 DeliveryOperationId
    {
      get { return m_op_delivery_id; }
      set { m_op_delivery_id = value; }
    }

    public DateTime RequestDateTime
    {
      get { return m_datetime_requested; }
      set { m_datetime_requested = value; }
    }

    public DateTime DeliveryDateTime
    {
      get { return m_datetime_delivery; }
      set { m_datetime_delivery = value; }
    }

    public Boolean Delivered
    {
      get { return m_gift_delivered; }
      set { m_gift_delivered = value; }
    }

    public DateTime ExpirationDateTime
    {
      get { return m_datetime_expiration; }
      set { m_datetime_expiration = value; }
    }

    public Boolean VoucherNumberOk
    {
      get { return m_voucher_number.ExternalCode != ""; }
    }

    public Boolean GiftOk
    {
      get { return m_gift_ok; }
      set { m_gift_ok = value; }
    }

    public Decimal SpentPoints
    {
      get { return m_spent_points; }
      set { m_spent_points = value; }
    }

    public Int64 ExternalIdentifier
    {
      get { return m_external_identifier; }
      set { m_external_identifier = value; }
    }
    
    public Decimal DrawNumberPointsPrice
    {
      get { return m_draw_number_points_price; }
      set { m_draw_number_points_price = value; }
    }

    public Decimal DrawMaxPointsToSpend
    {
      get { return m_draw_max_points_to_spend; }
      set { m_draw_max_points_to_spend = value; }
    }

    public DrawTicketDto DrawTicket
    {
      get { return m_draw_ticket; }
      set { m_draw_ticket = value; }
    }
    #endregion properties

    public int NumUnits
    {
      get { return m_num_units; }
      set { m_num_units = value; }
    }

    /// <summary>
    /// Read-only here: only GetNumOfAvailableGifts, directly or through DB_GetNumOfAvailableGifts,
    /// changes the backing field. Call one of them before GiftBalance if the period limits should
    /// cap the units.
    /// </summary>
    public int NumAvailable
    {
      get { return m_num_available; }
    }

    public Currency NotRedeemableCredits
    {
      get { return m_not_redeemable_credits; }
      set { m_not_redeemable_credits = value; }
    }

    public Gift RelatedGift
    {
      get { return m_gift; }
      set { m_gift = value; }
    }

    public CardData RelatedCard
    {
      get { return m_card; }
      set { m_card = value; }
    }

    public bool IsCashier
    {
      get { return m_is_cashier; }
      set { m_is_cashier = value; }
    }

    public GIFT_REQUEST_STATUS Status
    {
      get { return m_status; }
      set { m_status = value; }
    }

    public Int64 PromotionId
    {
      get { return m_promotion_id; }
      set { m_promotion_id = value; }
    }

    public String PromotionName
    {
      get { return m_promotion_name; }
      set { m_promotion_name = value; }
    }

    /// <summary>
    /// Loads one stored instance and its gift within the caller's transaction. It returns false
    /// when no row matches, when the gift cannot be loaded, or on any exception, which is swallowed
    /// without logging; fields read before the failure keep their new values. Columns are read by
    /// ordinal, so the SELECT list order and the reads below must change together.
    /// </summary>
    public Boolean DB_ReadInstaceAndGift(Int64 InstanceId, SqlTransaction Trx)
    {
      try
      {
        StringBuilder _sb = new StringBuilder();
        _sb.AppendLine("      SELECT   GIN_GIFT_INSTANCE_ID                                                                       ");
        _sb.AppendLine("             , GIN_ACCOUNT_ID                                                                             ");
        _sb.AppendLine("             , GIN_GIFT_ID                                                                                ");
        _sb.AppendLine("             , GIN_SPENT_POINTS                                                                           ");
        _sb.AppendLine("             , GIN_REQUESTED                                                                              ");
        _sb.AppendLine("             , GIN_DELIVERED                                                                              ");
        _sb.AppendLine("             , GIN_EXPIRATION                                                                             ");
        _sb.AppendLine("             , GIN_REQUEST_STATUS                                                                         ");
        _sb.AppendLine("             , GIN_NUM_ITEMS                                                                              ");
        _sb.AppendLine("             , GIN_DATA_01                                                                                ");
        _sb.AppendLine("             , GIN_CONVERSION_TO_NRC                                                                      ");
        _sb.AppendLine("             , GIN_POINTS                                                                                 ");
        _sb.AppendLine("             , GIN_OPER_REQUEST_ID                                                                        ");
        // TOTAL_PRIZE feeds m_not_redeemable_credits for credit gifts. Without a draw entry it is
        // the linked promotion's ACP_TOTAL_PRIZE. With no linked promotion it is spent points
        // times conversion over gift points, so 300 spent at conversion 10 with 100 points gives
        // 30. With a draw entry it is GIN_POINTS itself.
        _sb.AppendLine("             , CASE WHEN DEE_GIFT_INSTANCE_ID IS NULL THEN ISNULL( ACP_TOTAL_PRIZE,                       ");
        _sb.AppendLine("                      (GIN_SPENT_POINTS * ISNULL(GIN_CONVERSION_TO_NRC, 0)) / GIN_POINTS)                 ");
        _sb.AppendLine("                    ELSE GIN_POINTS                                                                       ");
        _sb.AppendLine("               END AS TOTAL_PRIZE                                                                         ");
        _sb.AppendLine("             , DEE_GIFT_INSTANCE_ID                                                                       ");
        _sb.AppendLine("        FROM   GIFT_INSTANCES                                                                             ");
        // GIN_DATA_01 links a promotion prize to its account promotion, and a row in
        // DRAWS_EXECUTIONS_ENTRIES marks the instance as a draw result. Only the first row of the
        // result is read.
        _sb.AppendLine("        LEFT JOIN   ACCOUNT_PROMOTIONS ON GIN_DATA_01 = ACP_UNIQUE_ID                                     ");
        _sb.AppendLine("        LEFT JOIN   DRAWS_EXECUTIONS_ENTRIES ON DEE_GIFT_INSTANCE_ID = GIN_GIFT_INSTANCE_ID               ");
        _sb.AppendLine("       WHERE   GIN_GIFT_INSTANCE_ID = @pGiftInstanceId                                                    ");

        using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          _cmd.Parameters.Add("@pGiftInstanceId", SqlDbType.BigInt).Value = InstanceId;

          using (SqlDataReader _sql_reader = _cmd.ExecuteReader())
          {
            if (!_sql_reader.Read())
            {
              return false;
            }

            m_gift_instance_id = _sql_reader.GetInt64(0);

            m_account_id       = _sql_reader.GetInt64(1);           
            m_gift_id          = _sql_reader.GetInt64(2);
                       
            // The gift is loaded before the type-specific columns because its Type decides which
            // of them apply. A failed load returns false with the instance, account and gift ids
            // already set.
            m_gift = new Gift();
            if (!m_gift.DB_GiftData(m_gift_id, m_account_id))
            {
              return false;
            }

            m_spent_points = _sql_reader.GetDecimal(3);
            m_datetime_requested = _sql_reader.GetDateTime(4);

            // A NULL delivery time is kept as DateTime.MinValue.
            if (_sql_reader.IsDBNull(5))
            {
              m_datetime_delivery = DateTime.MinValue;
            }
            else
            {
              m_datetime_delivery = _sql_reader.GetDateTime(5);
            }

            m_datetime_expiration     = _sql_reader.GetDateTime(6);
            m_status                  = (GIFT_REQUEST_STATUS)_sql_reader.GetInt32(7);
            m_num_units               = _sql_reader.GetInt32(8);            

            // The source is derived from the row. An object gift with a positive GIN_DATA_01 is a
            // promotion prize, and one with no promotion but a draw entry in column 14 is a
            // draw-winner prize. Draw-number gifts are always DRAWS. Other cases keep the source
            // DB_GiftData gave them.
            switch (m_gift.Type)
            {
              case GIFT_TYPE.OBJECT:
                m_external_identifier = _sql_reader.IsDBNull(9) ? 0 : _sql_reader.GetInt64(9);
                if (m_external_identifier > 0)
                {
                  m_gift.Source = Gifts.GiftSource.PROMOTION;
                }
                else if (!_sql_reader.IsDBNull(14))
                {
                  m_gift.Source = Gifts.GiftSource.DRAW_WINNERS;
                }

                // The stored GIN_POINTS replaces the catalog price. It is rounded to a whole
                // number by Convert.ToInt32, which rounds halves to even: 12.5 becomes 12 and 13.5
                // becomes 14.
                m_gift.Points = (Decimal)Convert.ToInt32(_sql_reader.GetDecimal(11));
                break;

              case GIFT_TYPE.NOT_REDEEMABLE:
              case GIFT_TYPE.REDEEMABLE:
              case GIFT_TYPE.FUNCREDIT:
                m_external_identifier   = _sql_reader.IsDBNull(9) ? 0 : _sql_reader.GetInt64(9);
                // Column 13 is TOTAL_PRIZE, the credits this request granted.
                m_not_redeemable_credits = _sql_reader.GetDecimal(13);
                break;
              
              case GIFT_TYPE.DRAW_NUMBERS:
                m_gift.Source           = Gifts.GiftSource.DRAWS;
                m_external_identifier   = _sql_reader.IsDBNull(9) ? 0 : _sql_reader.GetInt64(9);
                
                break;

              case GIFT_TYPE.SERVICES:
                break;

              default:
                break;
            }

            // Runs after the switch because the promotion source may only have been set there.
            if (m_gift.Source == Gifts.GiftSource.PROMOTION)
            {
              if (!Promotion.GetPromoNameByUniqueId(m_external_identifier, out m_promotion_id, out m_promotion_name))
              {
                m_promotion_id = 0;
                m_promotion_name = String.Empty;
              }
            }
            // Read last. A NULL request operation makes GetInt64 throw, and the catch turns that
            // into false.
            m_op_request_id = _sql_reader.GetInt64(12);
          }
        }
      }
      catch (Exception)
      {
        return false;
      }

      return true;
    } // DB_ReadInstaceAndGift

    /// <summary>
    /// Inserts the instance from the in-memory fields inside the given transaction and stores the
    /// new identity in m_gift_instance_id. Object and service requests start PENDING with no
    /// delivery time, while credit and draw-number requests start DELIVERED with GIN_DELIVERED set
    /// to now. Expiration is now plus the PlayerTracking GiftExpirationDays general parameter. Any
    /// failure is logged and returns false, which CreateGiftInstance turns into an exception.
    /// </summary>
    public Boolean DB_GiftInstanceRequest(SqlTransaction SqlTrx)
    {
      Int32    _num_rows_updated = 0;
      Currency _aux_currency1;
      SqlParameter _out_param;
      int      _expiration_days;

      try
      {
        StringBuilder _sb;

        _sb = new StringBuilder();
        _sb.AppendLine("INSERT INTO   GIFT_INSTANCES ");
        _sb.AppendLine("            ( GIN_OPER_REQUEST_ID ");
        _sb.AppendLine("            , GIN_OPER_DELIVERY_ID ");
        _sb.AppendLine("            , GIN_ACCOUNT_ID ");
        _sb.AppendLine("            , GIN_GIFT_ID ");
        _sb.AppendLine("            , GIN_GIFT_NAME ");
        _sb.AppendLine("            , GIN_GIFT_TYPE ");
        _sb.AppendLine("            , GIN_POINTS ");
        _sb.AppendLine("            , GIN_CONVERSION_TO_NRC ");
        _sb.AppendLine("            , GIN_SPENT_POINTS ");
        _sb.AppendLine("            , GIN_REQUESTED ");
        _sb.AppendLine("            , GIN_EXPIRATION ");
        _sb.AppendLine("            , GIN_DELIVERED ");
        _sb.AppendLine("            , GIN_REQUEST_STATUS ");
        _sb.AppendLine("            , GIN_NUM_ITEMS ");
        _sb.AppendLine("            , GIN_DATA_01 ");
        _sb.AppendLine("            ) ");
        _sb.AppendLine("     VALUES ");
        _sb.AppendLine("            ( @OperRequestId ");
        _sb.AppendLine("            , NULL ");
        _sb.AppendLine("            , @AccountId ");
        _sb.AppendLine("            , @GiftId ");
        _sb.AppendLine("            , @GiftName ");
        _sb.AppendLine("            , @GiftType ");
        _sb.AppendLine("            , @Points ");
        _sb.AppendLine("            , @ConversionToNrc ");
        _sb.AppendLine("            , @SpentPoints ");
        _sb.AppendLine("            , GETDATE () ");
        _sb.AppendLine("            , GETDATE () + @ExpirationDays ");
        // Delivery is stamped in SQL from the same @GiftType parameter, so the type list here has
        // to match the DELIVERED cases of the switch below.
        _sb.AppendLine("            , CASE WHEN (@GiftType = @GiftTypeNRC OR @GiftType = @GiftTypeRC OR @GiftType = @GiftTypeDrawNumbers OR @GiftType = @GiftTypeFunCredits) THEN GETDATE () ELSE NULL END");
        _sb.AppendLine("            , @RequestStatus ");
        _sb.AppendLine("            , @NumItems ");
        _sb.AppendLine("            , @ExtraData01 ");
        _sb.AppendLine("            ) ");
        // SCOPE_IDENTITY returns the identity created by this insert in this scope, not one
        // created by a trigger.
        _sb.AppendLine("SET         @GiftInstanceId = SCOPE_IDENTITY() ");

        using (SqlCommand _sql_command = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _sql_command.Parameters.Add("@OperRequestId", SqlDbType.BigInt).Value = m_op_request_id;
          _sql_command.Parameters.Add("@AccountId", SqlDbType.BigInt).Value = m_card.AccountId;
          _sql_command.Parameters.Add("@GiftId", SqlDbType.BigInt).Value = m_gift.GiftId;
          // The gift name goes into a 50-character NVarChar parameter.
          _sql_command.Parameters.Add("@GiftName", SqlDbType.NVarChar, 50).Value = m_gift.GiftName;
          // The enum is sent through a BigInt parameter and compared in SQL with the Int type
          // parameters that follow.
          _sql_command.Parameters.Add("@GiftType", SqlDbType.BigInt).Value = m_gift.Type;
          _sql_command.Parameters.Add("@GiftTypeNRC", SqlDbType.Int).Value = GIFT_TYPE.NOT_REDEEMABLE;
          _sql_command.Parameters.Add("@GiftTypeRC", SqlDbType.Int).Value = GIFT_TYPE.REDEEMABLE;
          _sql_command.Parameters.Add("@GiftTypeDrawNumbers", SqlDbType.Int).Value = GIFT_TYPE.DRAW_NUMBERS;
          _sql_command.Parameters.Add("@GiftTypeFunCredits", SqlDbType.Int).Value = GIFT_TYPE.FUNCREDIT;

          // Points and spent points pass through Currency to reach the Money parameters.
          _aux_currency1 = m_gift.Points;
          _sql_command.Parameters.Add("@Points", SqlDbType.Money).Value = _aux_currency1.SqlMoney;
          _sql_command.Parameters.Add("@ConversionToNrc", SqlDbType.Money).Value = m_gift.ConversionNRC;
          _aux_currency1 = SpentPoints;
          _sql_command.Parameters.Add("@SpentPoints", SqlDbType.Money).Value = _aux_currency1.SqlMoney;
          // A value Convert.ToInt32 cannot convert throws here; the catch logs it and the insert
          // does not run.
          _expiration_days = Convert.ToInt32(Misc.ReadGeneralParams("PlayerTracking", "GiftExpirationDays"));
          _sql_command.Parameters.Add("@ExpirationDays", SqlDbType.Int).Value = _expiration_days;
          _sql_command.Parameters.Add("@NumItems", SqlDbType.Int).Value = NumUnits;

          // Only the status and GIN_DATA_01 parameters depend on the type. An unlisted type adds
          // neither, so the statement fails for lack of those parameters and the method returns
          // false.
          switch (m_gift.Type)
          {
            case GIFT_TYPE.OBJECT:
              _sql_command.Parameters.Add("@RequestStatus", SqlDbType.Int).Value = GIFT_REQUEST_STATUS.PENDING;
              _sql_command.Parameters.Add("@ExtraData01", SqlDbType.BigInt).Value = m_external_identifier;
              break;

            case GIFT_TYPE.NOT_REDEEMABLE:
            case GIFT_TYPE.REDEEMABLE:
            case GIFT_TYPE.FUNCREDIT:
              _sql_command.Parameters.Add("@RequestStatus", SqlDbType.Int).Value = GIFT_REQUEST_STATUS.DELIVERED;
              _sql_command.Parameters.Add("@ExtraData01", SqlDbType.BigInt).Value = m_external_identifier;               
              break;

            case GIFT_TYPE.DRAW_NUMBERS:
              _sql_command.Parameters.Add("@RequestStatus", SqlDbType.Int).Value = GIFT_REQUEST_STATUS.DELIVERED;
              _sql_command.Parameters.Add("@ExtraData01", SqlDbType.BigInt).Value = m_external_identifier;

              break;

            case GIFT_TYPE.SERVICES:
              _sql_command.Parameters.Add("@RequestStatus", SqlDbType.Int).Value = GIFT_REQUEST_STATUS.PENDING;
              _sql_command.Parameters.Add("@ExtraData01", SqlDbType.BigInt).Value = m_external_identifier;
              break;

            default:
              break;
          }
          _out_param = _sql_command.Parameters.Add("@GiftInstanceId", SqlDbType.BigInt);
          _out_param.Direction = ParameterDirection.Output;

          _num_rows_updated = _sql_command.ExecuteNonQuery();
        }

        // Anything other than exactly one inserted row is raised with the operation, account, gift
        // and points for the log, then caught below, so the identity is never read.
        if (_num_rows_updated != 1)
        {
          throw new Exception("GiftInstance.Request. GIFT_INSTANCES INSERT. Operation Id: " + m_op_request_id + ", Card Id: " + m_card.AccountId + ", Gift: " + m_gift.GiftId + "-" + m_gift.GiftName
                                + ", Points: " + SpentPoints.ToString(FORMAT_POINTS));
        }

        // Output parameter values are available once ExecuteNonQuery has returned.
        m_gift_instance_id = (Int64)_out_param.Value;

        return true;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    } // DB_GiftInstanceRequest

    /// <summary>
    /// Runs a trial ticket generation with all of the account's truncated points inside a
    /// transaction that is rolled back, to learn how many draw numbers remain without issuing any.
    /// On success with numbers left, it lowers NumUnits and SpentPoints when the request asks for
    /// more than remain: 6 requested with 4 pending becomes 4 units at the points the trial spent.
    /// Whatever the outcome, the finally block records the price, the numbers available and the
    /// points ceiling for GiftBalance.
    /// </summary>
    public Boolean CheckDrawNumbersGift(out GIFT_INSTANCE_MSG Message)
    {
      IList<DrawNumbersDto> _list_awarded_numbers;
      Points                _spent_points;
      Int64                 _available_draw_numbers = 0;
      Bralavia.Constants.Legacy.DrawTicketLogic.GetTicketCodes _codes;

      Message = GIFT_INSTANCE_MSG.UNKNOWN;

      try
      { 
        _available_draw_numbers = 0;
        _codes                  = Bralavia.Constants.Legacy.DrawTicketLogic.GetTicketCodes.NotAvailableDraw;

        using (DB_TRX trx = new DB_TRX())
        using (DB_TRX newTrx = new DB_TRX())
        {
          // Operation id 0 is passed because no operation exists yet; m_external_identifier
          // selects the draw.
          GenerateTicketsByPointsRequestDto _requestDraw = GenerateTicketsByPointsFactory.Create(0, RelatedCard, (Decimal)RelatedCard.PlayerTracking.TruncatedPoints, m_external_identifier, true, true);

          // newTrx is the transaction rolled back right after; trx is never committed in this
          // method.
          var _responseDraw = drawsController.DrawsBusinessLogic.GenerateTicketsByPoints(_requestDraw, newTrx.SqlTransaction, trx.SqlTransaction);
            
          newTrx.Rollback();
            
          if (_responseDraw.Success)
          {
            _codes = _responseDraw.DataOut.GetTicketCodes;
            _list_awarded_numbers = _responseDraw.DataOut.AwardedNumbersPerDraw;
            _spent_points = _responseDraw.DataOut.SpentPoints;
            _ = _responseDraw.DataOut.TicketList;
          }
          else
          {
            // A failed response is handled the same way as a draw that is not available.
            _codes = Bralavia.Constants.Legacy.DrawTicketLogic.GetTicketCodes.NotAvailableDraw;
            _spent_points = (Points)Decimal.Zero;
            _list_awarded_numbers = new List<DrawNumbersDto>();
          }
        }

        // Generator codes map to messages: no numbers left for this account, no numbers left at
        // all, or draw not available for any other code.
        switch (_codes)
        {
          case Bralavia.Constants.Legacy.DrawTicketLogic.GetTicketCodes.NumberNotAvailableDraw:
            Message = GIFT_INSTANCE_MSG.DRAW_NUMBERS_NOT_AVAILABLE_ACCOUNT;
            break;

          case Bralavia.Constants.Legacy.DrawTicketLogic.GetTicketCodes.NumberNotAvailable:
            Message = GIFT_INSTANCE_MSG.DRAW_NUMBERS_NOT_AVAILABLE;
            break;

          case Bralavia.Constants.Legacy.DrawTicketLogic.GetTicketCodes.Ok:
            foreach (DrawNumbersDto _item in _list_awarded_numbers)
            {
              // The pending numbers of every draw in the response are added up.
              _available_draw_numbers += (Int64)_item.PendingNumbers;
            }
            if (this.NumUnits > _available_draw_numbers)
            {
              // With nothing pending, the request fails even though the code was Ok.
              if (_available_draw_numbers == 0)
              {
                Message = GIFT_INSTANCE_MSG.DRAW_NUMBERS_NOT_AVAILABLE;

                return false;
              }
              // Units and cost shrink to what the trial generated; when the request fits, both
              // keep their values.
              this.NumUnits = (Int32)_available_draw_numbers;
              this.SpentPoints = (Decimal)_spent_points;
            }

            return true;

          case Bralavia.Constants.Legacy.DrawTicketLogic.GetTicketCodes.NotAvailableDraw:
          default:
            Message = GIFT_INSTANCE_MSG.DRAW_NOT_AVAILABLE;
            break;
        }

        return false;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);

        return false;
      }
      finally
      {
        // Runs on every exit, including exceptions, so a failed check leaves 0 available and a 0
        // ceiling, which GiftBalance then replaces with the points offered. Example: a price of 25
        // with 8 numbers available gives a ceiling of 200.
        m_draw_number_points_price = RelatedGift.Points;
        m_draw_numbers_available = (Int32)_available_draw_numbers;
        m_draw_max_points_to_spend = m_draw_number_points_price * m_draw_numbers_available;
      }
    }

    /// <summary>
    /// Sizes a request from the points offered and the gift's price, setting NumUnits, SpentPoints
    /// and NotRedeemableCredits. It returns false when the offer exceeds the player's truncated
    /// points, when fewer than one unit fits for credit and draw gifts, for an unknown type, or
    /// when the final cost exceeds the balance. Cashier requests for objects, draws and services
    /// keep the caller's NumUnits and only price them.
    /// </summary>
    public Boolean GiftBalance(Decimal PointsToSpend)
    {
      // Both outputs are reset first, so an early rejection leaves them at zero.
      SpentPoints              = Decimal.Zero;
      NotRedeemableCredits = (Currency)Decimal.Zero;

      Decimal _player_points = (Decimal)m_card.PlayerTracking.TruncatedPoints;
      if (PointsToSpend > _player_points)
      {
        return false;
      }

      Decimal _num_items;
      Decimal _price = m_gift.Points;

      switch (m_gift.Type)
      {
        case GIFT_TYPE.OBJECT:
          if (this.IsCashier)
          {
            SpentPoints = _price * (Decimal)NumUnits;
            break;
          }
          // A zero price gives one unit at zero cost. Otherwise units are whole multiples: 1000
          // points at a price of 300 gives 3 units, and a positive NumAvailable of 2 trims that to
          // 2 units costing 600.
          _num_items = 1;
          if (_price > 0)
          {
            _num_items = Math.Truncate(PointsToSpend / _price);
          }
          if (NumAvailable > 0)
          {
            _num_items = Math.Min(_num_items, (Decimal)NumAvailable);
          }

          NumUnits = (Int32)_num_items;
          SpentPoints = _price * NumUnits;

          NotRedeemableCredits = (Currency)Decimal.Zero;
          break;

        case GIFT_TYPE.NOT_REDEEMABLE:
        case GIFT_TYPE.REDEEMABLE:
        case GIFT_TYPE.FUNCREDIT:
          // Credit gifts divide without a zero-price guard, so a zero price throws
          // DivideByZeroException, which this method does not catch.
          _num_items = Math.Truncate(PointsToSpend / _price);
          if (NumAvailable > 0)
          {
            _num_items = Math.Min(_num_items, (Decimal)NumAvailable);
            // The cashier's NumUnits caps the units only inside this block, so when NumAvailable
            // is zero or negative a cashier request is sized by points alone.
            if (IsCashier)
            {
              _num_items = Math.Min(_num_items, (Decimal)NumUnits);
            }
          }

          // Example: 250 points at a price of 300 truncates to 0 units, and the request fails.
          if (_num_items < 1)
          {
            return false;
          }

          NumUnits = (Int32)_num_items;
          SpentPoints = _num_items * _price;
          // Non-cashier requests use the total-points-redemption rate when the flag is 1, a
          // PointsToCreditId is set and that rate is positive. Otherwise credits are units times
          // ConversionNRC. Example: 3 units at a rate of 5 grant 15 credits.
          if(!IsCashier && m_gift.TotalPointsReedemptionEnabled == 1 && m_gift.PointsToCreditId > 0 && m_gift.ConversionNrcForTotalPointsReedemption > 0)
          {
            NotRedeemableCredits = (Currency)(_num_items * m_gift.ConversionNrcForTotalPointsReedemption);
          }
          else
          {
            NotRedeemableCredits = (Currency)(_num_items * m_gift.ConversionNRC);
          }

          break;

        case GIFT_TYPE.DRAW_NUMBERS:
          if (this.IsCashier)
          {
            SpentPoints = _price * (Decimal)NumUnits;

            break;
          }
          // A zero ceiling, as left when CheckDrawNumbersGift was not run or found nothing, is
          // replaced by the offer so it does not block the request.
          if (this.DrawMaxPointsToSpend == 0)
          {
            this.DrawMaxPointsToSpend = PointsToSpend;
          }
          // Example: an offer of 1000, a ceiling of 200 and a price of 50 give 4 units costing
          // 200.
          _num_items = Math.Truncate(Math.Min(PointsToSpend, this.DrawMaxPointsToSpend) / _price);
          if (NumAvailable > 0)
          {
            _num_items = Math.Min(_num_items, (Decimal)NumAvailable);
          }
          if (_num_items < 1)
          {
            return false;
          }

          NumUnits = (Int32)_num_items;
          SpentPoints = _num_items * _price;

          NotRedeemableCredits = (Currency)Decimal.Zero;
          break;

        case GIFT_TYPE.SERVICES:
          if (this.IsCashier)
          {
            SpentPoints = _price * (Decimal)NumUnits;

            break;
          }
          // Services follow the object rule, but without the zero-price case.
          _num_items = Math.Truncate(PointsToSpend / _price);
          if (NumAvailable > 0)
          {
            _num_items = Math.Min(_num_items, (Decimal)NumAvailable);
          }

          NumUnits = (Int32)_num_items;
          // Services charge units × price. For example, 1000 offered at price 300 records 3 units
          // and 900 spent. A zero price throws here as well.
          SpentPoints = _num_items * _price;

          NotRedeemableCredits = (Currency)Decimal.Zero;

          break;

        default:

          return false;
      }

      // Final guard for every path, including the cashier ones: 4 units at 300 on a 1000-point
      // balance cost 1200 and fail.
      if (_player_points < SpentPoints)
      {
        return false;
      }

      return true;
    } // GiftBalance

    /// <summary>
    /// Validates a request before CommonRequest and reports why it fails. Draw-number gifts from
    /// draws only run CheckDrawNumbersGift. Other gifts reload their definition, check buyable
    /// credit limits for redeemable and non-redeemable gifts, remaining stock for objects, the four
    /// period limits and finally the gift's own rules. MsgGift carries gift-level reasons; for
    /// cashiers, ParamGiftInstance receives the stock figures or which limits were hit.
    /// </summary>
    public Boolean CheckGiftRequest(Boolean     IsCashier, 
                                    out GIFT_INSTANCE_MSG MsgGiftInstance, 
                                    out Gift.GIFT_MSG     MsgGift,
                                    out GiftRequest.GIFT_REQUEST_INFO ParamGiftInstance)
    {
      MsgGift                   = Gift.GIFT_MSG.UNKNOWN;
      MsgGiftInstance           = GiftInstance.GIFT_INSTANCE_MSG.UNKNOWN;
      ParamGiftInstance         = new GiftRequest.GIFT_REQUEST_INFO();

      string _message;
      string _caption;
      System.Windows.Forms.MessageBoxIcon _icon;

      // Draws Tickets
      if (RelatedGift.Type == GIFT_TYPE.DRAW_NUMBERS && RelatedGift.Source == Gifts.GiftSource.DRAWS)
      {
        // The draw path returns here, so none of the checks below apply to it.
        Boolean _ok = CheckDrawNumbersGift(out MsgGiftInstance);
        if (!_ok)
        {
          GetMessage(MsgGiftInstance, out _message, out _caption, out _icon);
        }

        return _ok;
      }

      Int32 _current_and_pending_gifts_account_day;
      Int32 _current_and_pending_gifts_account_month;
      Int32 _current_and_pending_gifts_global_day;
      Int32 _current_and_third_gifts_global_month;
      Decimal _points_provision;

      // Saved before the reload so that promotion and draw-winner prizes keep the price they had
      // before it.
      _points_provision = RelatedGift.Points;

      if (!RelatedGift.DB_GiftData(RelatedGift.GiftId, RelatedCard.AccountId))
      {
        return false;
      }

      if (RelatedGift.Source == Gifts.GiftSource.PROMOTION || RelatedGift.Source == Gifts.GiftSource.DRAW_WINNERS)
      {
        RelatedGift.Points = _points_provision;
      }

      if (RelatedGift.Type == GIFT_TYPE.NOT_REDEEMABLE || RelatedGift.Type == GIFT_TYPE.REDEEMABLE)
      {
        Currency _redeemable_limit;
        Currency _notredeemable_limit;
        using (DB_TRX _trx = new DB_TRX())
        {
          // Limits are read in a transaction of their own. A failure is logged and returns false
          // with both messages left as UNKNOWN.
          if (!GiftRequest.MaxBuyableCredits(RelatedCard, out _redeemable_limit, out _notredeemable_limit, _trx.SqlTransaction))
          {
            Log.Error("CheckGiftRequest->MaxBuyableCredits: false - " + "AccountId: " + RelatedCard.AccountId.ToString() + ".");

            return false;
          }
        }

        if (RelatedGift.Type == GIFT_TYPE.NOT_REDEEMABLE)
        {
          // A zero limit means nothing can be bought. Example: a limit of 100 with 150 credits
          // requested fails with NOT_AVAILABLE.
          if (_notredeemable_limit == (Decimal)0 || (Decimal)NotRedeemableCredits > _notredeemable_limit)
          {
            MsgGift = Gift.GIFT_MSG.NOT_AVAILABLE;
            return false;
          }
        }

        if (RelatedGift.Type == GIFT_TYPE.REDEEMABLE)
        {
          if (_redeemable_limit == (Decimal)0 || (Decimal)NotRedeemableCredits > _redeemable_limit)
          {
            MsgGift = Gift.GIFT_MSG.NOT_AVAILABLE;
            return false;
          }
        }
      }

      // Stock Available
      if (RelatedGift.Type == GIFT_TYPE.OBJECT &&
          RelatedGift.Stock > 0 &&
          RelatedGift.Stock > RelatedGift.RequestedCounter &&
          NumUnits > (RelatedGift.Stock - RelatedGift.RequestedCounter))
      {
        // Objects with positive stock not yet exhausted fail when units exceed what remains: stock
        // 10, 7 already requested and 5 now gives 5 > 3, and cashiers get the remaining 3 and the
        // 5 requested for the message. When requests already reach the stock, the condition is
        // false and this check passes.
        MsgGift = Gift.GIFT_MSG.NOT_ENOUGH_STOCK;

        if (IsCashier && RelatedGift.Stock > 0)
        {
          // show Message with actual stock
          MsgGift = Gift.GIFT_MSG.NOT_ENOUGH_STOCK_FOR_ENTIRE_REQUEST;
          ParamGiftInstance.Stock = RelatedGift.Stock - RelatedGift.RequestedCounter;
          ParamGiftInstance.RequestedUnits = NumUnits;
        }
        return false;
      }

      // Player Daily and Montly Limits  & Global Daily and Monthly Limits
      using (DB_TRX _trx = new DB_TRX())
      {
        // Period limits use a fresh transaction. For cashiers, each flag is set when current plus
        // requested units exceed that limit: 4 used today, 2 more and a daily limit of 5 set the
        // working-day flag.
        if (!CheckGiftRequestedLimit(NumUnits, RelatedGift, RelatedCard.AccountId, _trx.SqlTransaction,
                                     out _current_and_pending_gifts_account_day,
                                     out _current_and_pending_gifts_account_month,
                                     out _current_and_pending_gifts_global_day,
                                     out _current_and_third_gifts_global_month))
        {
          if (IsCashier)
          {
            // Account day
            ParamGiftInstance.AccountLimitWorkingdayReached = NumUnits + _current_and_pending_gifts_account_day > RelatedGift.AccountDailyLimit;
            // Account month
            ParamGiftInstance.AccountLimitMontlylReached = NumUnits + _current_and_pending_gifts_account_month > RelatedGift.AccountMonthlyLimit;
            // Global day
            ParamGiftInstance.GlobalLimitWorkingdayReached = NumUnits + _current_and_pending_gifts_global_day > RelatedGift.GlobalDailyLimit;
            // Global month
            ParamGiftInstance.GlobalLimitMonthlyReached = NumUnits + _current_and_third_gifts_global_month > RelatedGift.GlobalMonthlyLimit;
          }
          MsgGift = Gift.GIFT_MSG.GIFT_REDEEM_LIMIT_EXCEEDED;
          return false;
        }
      }

      // Check configuration from gift
      return RelatedGift.CheckGiftRequest(RelatedCard, IsCashier, out MsgGift);
    } // CheckGiftRequest

    /// <summary>
    /// Counts units of this gift requested since the start of the month, excluding canceled and
    /// earned instances. The counts are split between this account and all accounts, each for the
    /// day and the month. It then checks requested plus counted against each limit, where a limit
    /// of 0 means no limit, and always returns the totals through the out parameters. A query
    /// failure is swallowed, the totals become 0, and the limits are judged on those zeros.
    /// </summary>
    public Boolean CheckGiftRequestedLimit(Int32 GiftRequestCount,
                                           Gift Gift,
                                           Int64 AccountId,
                                           SqlTransaction Trx,
                                           out Int32 AccountDayTot,
                                           out Int32 AccountMonthTot,
                                           out Int32 GlobalDayTot,
                                           out Int32 GlobalMonthTot)
    {
      Boolean _ret = false;
      Int32 _account_day_tot = 0;
      Int32 _account_month_tot = 0;
      Int32 _global_day_tot = 0;
      Int32 _global_month_tot = 0;

      try
      {
        DateTime _today_open;

        // The day starts at today's opening; the month starts on day 1 of the same month at the
        // opening's hour, minute and second.
        _today_open = WELVOLIA.CommonA.Misc.TodayOpening();

        DateTime _first_day_of_month = new DateTime(_today_open.Year, _today_open.Month, 1, _today_open.Hour, _today_open.Minute, _today_open.Second);

        // Day & Month Account Total                
        using (SqlCommand _sql_command = new SqlCommand(
            "SELECT   ISNULL(SUM(CASE WHEN GIN_REQUESTED >= @PeriodStartTime AND GIN_ACCOUNT_ID = @AccountId THEN GIN_NUM_ITEMS ELSE 0 END), 0) AS ACC_DAY "
          + "       , ISNULL(SUM(CASE WHEN GIN_ACCOUNT_ID = @AccountId								                                                        THEN GIN_NUM_ITEMS ELSE 0 END), 0) AS ACC_MONTH       "
          + "       , ISNULL(SUM(CASE WHEN GIN_REQUESTED >= @PeriodStartTime                                 THEN GIN_NUM_ITEMS ELSE 0 END), 0) AS GLOBAL_DAY      "
          + "       , ISNULL(SUM(GIN_NUM_ITEMS), 0)																		                                                        AS GLOBAL_MONTH   "
          + "  FROM   GIFT_INSTANCES                                                                                                               "
          + " WHERE   GIN_REQUESTED >= @FirstDayOfMonth                                                                                            "
          + "   AND   GIN_GIFT_ID    = @GiftId"
          + "   AND   GIN_REQUEST_STATUS NOT IN (@CancelStatus, @EarnedStatus)                                                                     ", Trx.Connection, Trx))
        {
          _sql_command.Parameters.Add("@AccountId", SqlDbType.BigInt).Value = AccountId;
          _sql_command.Parameters.Add("@PeriodStartTime", SqlDbType.DateTime).Value = _today_open;
          _sql_command.Parameters.Add("@GiftId", SqlDbType.Int).Value = Gift.GiftId;
          _sql_command.Parameters.Add("@FirstDayOfMonth", SqlDbType.DateTime).Value = _first_day_of_month;
          _sql_command.Parameters.Add("@CancelStatus", SqlDbType.Int).Value = GIFT_REQUEST_STATUS.CANCELED;
          _sql_command.Parameters.Add("@EarnedStatus", SqlDbType.Int).Value = GIFT_REQUEST_STATUS.EARNED;
          using (SqlDataReader _sql_reader = _sql_command.ExecuteReader())
          {
            // SUM without GROUP BY always returns one row, and ISNULL turns an empty month into
            // zeros.
            if (_sql_reader.Read())
            {
              _account_day_tot = _sql_reader.GetInt32(0);
              _account_month_tot = _sql_reader.GetInt32(1);
              _global_day_tot = _sql_reader.GetInt32(2);
              _global_month_tot = _sql_reader.GetInt32(3);
            }
          }
        }

      }
      catch
      {
        _ret = false;

        _account_day_tot = 0;
        _account_month_tot = 0;
        _global_day_tot = 0;
        _global_month_tot = 0;
      }
      finally
      {
        // Runs on both paths, so the out parameters are assigned before the limits are evaluated.
        AccountDayTot = _account_day_tot;
        AccountMonthTot = _account_month_tot;
        GlobalDayTot = _global_day_tot;
        GlobalMonthTot = _global_month_tot;
      }

      // Example: an account daily limit of 5 with 4 used passes a request of 1 and rejects 2. A
      // limit of 0 skips its level.
      if (_account_day_tot + GiftRequestCount <= Gift.AccountDailyLimit || Gift.AccountDailyLimit == 0)
      {
        if (_account_month_tot + GiftRequestCount <= Gift.AccountMonthlyLimit || Gift.AccountMonthlyLimit == 0)
        {
          if (_global_day_tot + GiftRequestCount <= Gift.GlobalDailyLimit || Gift.GlobalDailyLimit == 0)
          {
            if (_global_month_tot + GiftRequestCount <= Gift.GlobalMonthlyLimit || Gift.GlobalMonthlyLimit == 0)
            {
              _ret = true;
            }
          }
        }
      }

      return _ret;
    } // CheckGiftRequestedLimit

    /// <summary>
    /// Fills NumAvailable from the current counters. A request count of 0 leaves only the totals
    /// already used, and the boolean result is ignored. RelatedGift and RelatedCard must be set.
    /// </summary>
    public void DB_GetNumOfAvailableGifts()
    {
      Int32 _account_day_tot;
      Int32 _account_month_tot;
      Int32 _global_day_tot;
      Int32 _global_month_tot;

      using (DB_TRX _trx = new DB_TRX())
      {
        CheckGiftRequestedLimit(0, RelatedGift, RelatedCard.AccountId, _trx.SqlTransaction, out _account_day_tot, out _account_month_tot, out _global_day_tot, out _global_month_tot);
      }

      GetNumOfAvailableGifts(_account_day_tot, _account_month_tot, _global_day_tot, _global_month_tot);
    }

    /// <summary>
    /// Each positive limit contributes its limit minus the units used, and unset limits contribute
    /// Int32.MaxValue; the smallest wins. Example: global monthly 100 with 90 used gives 10,
    /// account daily 3 with 1 used gives 2, so 2 units remain.
    /// </summary>
    public void GetNumOfAvailableGifts(Int32 AccountDayRequestedGifts,
                                       Int32 AccountMonthRequestedGifts,
                                       Int32 GlobalDayRequestedGifts,
                                       Int32 GlobalMonthRequestedGifts)
    {
      Int32 _min_gifts;
      Int32 _acc_day;
      Int32 _acc_month;
      Int32 _gl_day;
      Int32 _gl_month;

      _gl_month = (RelatedGift.GlobalMonthlyLimit > 0) ? RelatedGift.GlobalMonthlyLimit - GlobalMonthRequestedGifts : Int32.MaxValue;
      _gl_day   = (RelatedGift.GlobalDailyLimit > 0) ? RelatedGift.GlobalDailyLimit - GlobalDayRequestedGifts : Int32.MaxValue;
      _acc_month = (RelatedGift.AccountMonthlyLimit > 0) ? RelatedGift.AccountMonthlyLimit - AccountMonthRequestedGifts : Int32.MaxValue;
      _acc_day   = (RelatedGift.AccountDailyLimit > 0) ? RelatedGift.AccountDailyLimit - AccountDayRequestedGifts : Int32.MaxValue;

      _min_gifts = Math.Min(_gl_month, _gl_day);
      _min_gifts = Math.Min(_min_gifts, _acc_month);
      _min_gifts = Math.Min(_min_gifts, _acc_day);

      m_num_available = _min_gifts;
    } // GetNumOfAvailableGifts

    /// <summary>
    /// Same as the full overload, with AddPlaySession set to true.
    /// </summary>
    public Boolean CommonRequest(Int64                 CashierSessionId,
                                 AccountMovementsTable AccountMovementsTable,
                                 CashierMovementsTable CashierMovementsTable,
                                 TerminalTypes         TerminalType,
                                 SqlTransaction        SqlTrx,
                                 out ArrayList         VoucherList,
                                 out GIFT_INSTANCE_MSG Msg,
                                 out WELVOLIA.CommonA.Ticket TitoTicket,
                                 out Int64             OperationId)
    {
      return CommonRequest(CashierSessionId, AccountMovementsTable, CashierMovementsTable, TerminalType, true, SqlTrx, out VoucherList, out Msg, out TitoTicket, out OperationId);
    }

    /// <summary>
    /// Runs a gift request inside the caller's transaction. A new request inserts the operation,
    /// queues the points movement, grants credits through a promotion and recharge or generates
    /// draw tickets, raises the gift counters, inserts the instance, debits the points bucket and
    /// updates bucket loyalty. A prize already stored is instead re-issued under a new GIFT_REQUEST
    /// operation, set PENDING and charged any spent points. Both paths build the gift vouchers. Msg
    /// starts as REQUEST_ERROR and only the multisite and recharge failures change it. Exceptions
    /// are logged and return false.
    /// </summary>
    public Boolean CommonRequest(Int64                 CashierSessionId,
                                 AccountMovementsTable AccountMovementsTable,
                                 CashierMovementsTable CashierMovementsTable,
                                 TerminalTypes         TerminalType,
                                 Boolean               AddPlaySession,
                                 SqlTransaction        SqlTrx,
                                 out ArrayList         VoucherList,
                                 out GIFT_INSTANCE_MSG Msg,
                                 out WELVOLIA.CommonA.Ticket TitoTicket,
                                 out Int64             OperationId)
    {
      Int64                      _promotion_id;
      Int64                      _account_promotion_id;
      OperationCode              _operation_code;

      RechargeInputParameters    _recharge_input_params;
      RechargeOutputParameters   _recharge_output_params;

      AccountPromotion           _account_promotion;
      DataTable                  _account_promotions;

      Currency                   _non_redeemable_prize;
      Currency                   _redeemable_prize;
      CardData                   _other_card_data;

      IList<DrawTicketDto>       _draw_tickets;
      ArrayList                  _gift_vouchers;
      TITO_TICKET_TYPE           _tito_title;
      CASHIER_MOVEMENT           _tito_movement;
      Currency                   _tito_ticket_amount;
      ParamsTicketOperation      _param_cashier_tito_ticket;
      WELVOLIA.CommonA.Ticket         _tito_ticket;
      Int32                      _offerpts_voucher;
      Int32                      _expiration_days;
      Boolean                    _has_offers_to_print;
      Boolean                    _is_promotion_gift;
      Boolean                    _show_document_id;
      Boolean                    _kiosk_prints_tito_ticket;
      Boolean                    _is_new_request;
      Barcode                    _sch_voucher_id;
      IOperationsController      _controller;
      IInsertOperationsFactory   _insert_operations_factory;

      _recharge_input_params     = null;
      _recharge_output_params    = null;
      TitoTicket                 = null;
      _has_offers_to_print       = false;
      _draw_tickets              = new List<DrawTicketDto>();
      VoucherList                = new ArrayList();
      OperationId                = 0;
      _is_promotion_gift         = false;
      _show_document_id          = false;
      Msg                        = GIFT_INSTANCE_MSG.REQUEST_ERROR;
      _param_cashier_tito_ticket = new ParamsTicketOperation();
      _account_promotions        = new DataTable();

      try
      {
        // Promotion and draw-winner prizes skip the points-status check; other gifts need the
        // status to be OK.
        if (m_gift.Source != Gifts.GiftSource.PROMOTION
          && m_gift.Source != Gifts.GiftSource.DRAW_WINNERS
          && m_card.PointsStatus != ACCOUNT_POINTS_STATUS.OK)
        {
          return false;
        }

        // A multisite member without a recent multisite link cannot request gifts.
        if (!Get_IsMultisiteConnected(SqlTrx))
        {
          Msg = GIFT_INSTANCE_MSG.NOT_CONNECTED_TO_MULTISITE;

          return false;
        }

        // Existing instances are prizes already written, so only their status, operation and cost
        // are updated below.
        _is_new_request = m_gift_instance_id <= 0;

        if (_is_new_request)                 
        {              
          _non_redeemable_prize    = 0;
          _recharge_input_params   = new RechargeInputParameters();
          _recharge_input_params.NoMoney = false;
          _recharge_input_params.GenerateVouchers = false;

          _redeemable_prize        = 0;

          switch (m_gift.Type)
          {
            case GIFT_TYPE.OBJECT:
              _operation_code = OperationCode.GIFT_REQUEST;
              _promotion_id   = 0;
              break;

            case GIFT_TYPE.NOT_REDEEMABLE:
              _operation_code      = OperationCode.GIFT_REQUEST_NON_REDEEMABLE;
              _promotion_id        = 0;
              _is_promotion_gift   = true;
              break;

            case GIFT_TYPE.REDEEMABLE:
              _operation_code       = OperationCode.GIFT_REQUEST_NON_REDEEMABLE;
              _promotion_id         = 0;
              // REDEEMABLE passes -0.0001 as the non-redeemable prize, the same value
              // CancelInstance sends for redeemable promotion gifts.
              _non_redeemable_prize = -0.0001m;
              _is_promotion_gift    = true;

              // Kiosk printing of a TITO ticket applies only to WIN terminals in TITO mode with
              // that kiosk option on, and it rules out the cash-in route below.
              _kiosk_prints_tito_ticket = GeneralParam.GetBoolean("BralaviaKiosk", "Promotions.RE.PrintTITOTicket", false)
                                          && TITO.Utils.IsTitoMode()
                                          && TerminalType == TerminalTypes.WIN;

              // As cash-in, the credits go through the recharge as redeemable money with vouchers.
              // No account promotion is then read or added, and the recharge vouchers are appended
              // to VoucherList at the end.
              if (GeneralParam.GetBoolean("Gifts.RedeemableCredits", "AsCashIn") && !_kiosk_prints_tito_ticket)
              {
                _operation_code = OperationCode.GIFT_REDEEMABLE_AS_CASHIN;
                _recharge_input_params.NoMoney = true;
                _recharge_input_params.GenerateVouchers = true;
                _redeemable_prize = NotRedeemableCredits;
              }
              break;

            case GIFT_TYPE.DRAW_NUMBERS:
              _operation_code = OperationCode.GIFT_REQUEST_DRAW_NUMBER;
              // For draw numbers, the external identifier goes into the operation's promotion
              // argument.
              _promotion_id = ExternalIdentifier;

              _show_document_id = GeneralParam.GetBoolean("Cashier.DrawTicket", "ShowDocumentId", false);
              break;

            case GIFT_TYPE.SERVICES:
              _operation_code = OperationCode.GIFT_REQUEST;
              _promotion_id   = 0;
              break;

            case GIFT_TYPE.FUNCREDIT:
              _operation_code      = OperationCode.GIFT_REQUEST_NON_REDEEMABLE;
              _promotion_id        = 0;
              _is_promotion_gift   = true;
              break;

            default:
              // Caught below, so an unknown type returns false with REQUEST_ERROR.
              throw new Exception("GiftInstance.Request. Wrong Gift Type = " + m_gift.Type);
          }

          // Receives the rows AddPromotionToAccount creates; the recharge, the gift-id update and
          // the promo-lost vouchers all read this table.
          _account_promotions = AccountPromotion.CreateAccountPromotionTable();
          _account_promotion = null;
          _account_promotion_id = 0;

          if (m_gift.Type == GIFT_TYPE.NOT_REDEEMABLE || m_gift.Type == GIFT_TYPE.REDEEMABLE || m_gift.Type == GIFT_TYPE.FUNCREDIT)
          {
            // Credit gifts need their promotion definition unless they go as cash-in, in which
            // case _account_promotion stays null and its id stays 0.
            if (_recharge_input_params.NoMoney == false)
            {
              _account_promotion = new AccountPromotion();

              if (!Promotion.ReadPromotionData(SqlTrx, m_gift.PromotionId, _account_promotion))
              {
                Log.Error("GiftInstance.Request. ReadPromotionData. AccountId: " + m_card.AccountId + ", Gift: "
                        + m_gift.GiftId + "-" + m_gift.GiftName);

                return false;
              }
              // The promotion's id travels with the operation as its account promotion argument.
              _account_promotion_id = _account_promotion.Id;
            }
          }

          // The account promotion id and the draw's external identifier travel with the operation
          // alongside the points and credits.
          InsertOperationRequestDto _request = OperationsBusiness.CommonOperationsFactory.Create(CashierSessionId).Create(_operation_code   //operation code
                                                                                                  , m_card.AccountId                //card id
                                                                                                  , CashierSessionId                //cashier session id
                                                                                                  , 0                               //amount
                                                                                                  , (Currency)SpentPoints           //SpentPoints
                                                                                                  , _account_promotion_id           //promotion_id
                                                                                                  , NotRedeemableCredits            //NotRedeemableCredits
                                                                                                  , _non_redeemable_prize
                                                                                                  , _promotion_id
                                                                                                  , 0
                                                                                                  , string.Empty);

          _controller = OperationsBusiness.InsertOperationFactory.GetOperationsController(Log.GetLogger());
          var _response = _controller.OperationsBusinessLogic.InsertOperation(_request, SqlTrx);
          OperationId = _response.DataOut;

          // A failed insert aborts through the catch below.
          if (!_response.Success)
          {
            throw new Exception("GiftInstance.Request. DB_InsertOperation Operation Code: " + _operation_code
                                + ", Card Id: " + m_card.AccountId
                                + ", Gift: " + m_gift.GiftId + "-" + m_gift.GiftName
                                + ", Points: " + SpentPoints.ToString(FORMAT_POINTS));
          }

          // Queued now and saved with the other movements near the end: 5000 points less 900 spent
          // gives a final balance of 4100.
          AccountMovementsTable.Add(OperationId                             //OperationId
                                     , m_card.AccountId                    //AccountId
                                     , MovementType.GiftRequestPoints      //Type
                                     , (Decimal)m_card.PlayerTracking.CurrentPoints  //InitialBalance
                                     , SpentPoints                          //Sub
                                     , 0                                    //Add
                                     , (Decimal)m_card.PlayerTracking.CurrentPoints - SpentPoints //FinalBalance
                                     );

          // Recharge: NR or RC prize. 
          _tito_movement       = CASHIER_MOVEMENT.TITO_TICKET_CASHIER_PRINTED_PROMO_NOT_REDEEMABLE;
          // Defaults used when no ticket is printed.
          _tito_title          = TITO_TICKET_TYPE.NONREDEEMABLE;
          _tito_ticket_amount  = 0;
          _param_cashier_tito_ticket = new ParamsTicketOperation();
          
          // Credit gifts go through a promotion and a recharge; objects, services and draws skip
          // this block.
          if (m_gift.Type == GIFT_TYPE.NOT_REDEEMABLE || m_gift.Type == GIFT_TYPE.REDEEMABLE || m_gift.Type == GIFT_TYPE.FUNCREDIT)
          {
            Boolean _is_special_promotion;
            Boolean _print_tito_ticket;

            _is_special_promotion = false;
            _print_tito_ticket = false;

            if (_recharge_input_params.NoMoney == false)
            {
              // Ticket printing is decided only for WIN terminals in TITO mode. REDEEMABLE prints
              // a promotional ticket and NOT_REDEEMABLE a non-redeemable one, each under its own
              // option.
              if (TITO.Utils.IsTitoMode() && TerminalType == TerminalTypes.WIN)
              {
                _is_special_promotion = m_gift.Type == GIFT_TYPE.REDEEMABLE && GeneralParam.GetBoolean("BralaviaKiosk", "Promotions.RE.PrintTITOTicket", false);
                _print_tito_ticket = m_gift.Type == GIFT_TYPE.NOT_REDEEMABLE && GeneralParam.GetBoolean("BralaviaKiosk", "Promotions.NR.PrintTITOTicket", false);
              }

              // Adds the gift's promotion to the account with the spent points and granted
              // credits, filling _account_promotions.
              if (!AccountPromotion.AddPromotionToAccount(OperationId,
                                                        m_card.AccountId,
                                                        m_card.PlayerTracking.CardLevel,
                                                        (Currency)0,
                                                        (Points)SpentPoints,
                                                        true,
                                                        NotRedeemableCredits,
                                                        _account_promotion,
                                                        _account_promotions))
              {
                Log.Error("GiftInstance.Request. AddPromotionToAccount. AccountId: " + m_card.AccountId + ", Gift: "
                          + m_gift.GiftId + "-" + m_gift.GiftName);

                return false;
              }
            }

            // The two flags come from different gift types, so at most one of them sets the ticket
            // data.
            if (_print_tito_ticket)
            {
              _has_offers_to_print = true;
              _tito_ticket_amount = NotRedeemableCredits;
              _tito_title = TITO_TICKET_TYPE.NONREDEEMABLE;
              _tito_movement = CASHIER_MOVEMENT.TITO_TICKET_CASHIER_PRINTED_PROMO_NOT_REDEEMABLE;
            }

            if (_is_special_promotion)
            {
              _has_offers_to_print = true;
              _tito_ticket_amount = NotRedeemableCredits;
              _tito_title = TITO_TICKET_TYPE.PROMOTIONAL;
              _tito_movement = CASHIER_MOVEMENT.TITO_TICKET_CASHIER_PRINTED_PROMO_REDEEMABLE;
            }

            // Ticket parameters are prepared and the cashier movement queued now, but the ticket
            // itself is created only at the end, after the movements are saved. _account_promotion
            // is set here because both flags require the non-cash-in path.
            if (_has_offers_to_print)
            {
              _other_card_data = new CardData();
              _other_card_data.TrackData = m_card.TrackData;
              _other_card_data.AccountId = m_card.AccountId;

              _param_cashier_tito_ticket.out_promotion_id = _account_promotion.Id;
              _param_cashier_tito_ticket.out_cash_amount = _tito_ticket_amount;
              _param_cashier_tito_ticket.ticket_type = _tito_title;

              _param_cashier_tito_ticket.in_account = _other_card_data;
              _param_cashier_tito_ticket.session_info = CashierMovementsTable.CashierSessionInfo;
              _param_cashier_tito_ticket.out_operation_id = OperationId;
              _param_cashier_tito_ticket.cashier_terminal_id = CashierMovementsTable.CashierSessionInfo.TerminalId;
              _param_cashier_tito_ticket.terminal_types = TerminalType;
              _param_cashier_tito_ticket.terminal_id = CashierMovementsTable.CashierSessionInfo.TerminalId;

              _param_cashier_tito_ticket.in_cash_amt_0 = _tito_ticket_amount;
              // Ticket currency comes from the regional ISO code parameter.
              _param_cashier_tito_ticket.in_cash_cur_0 = GeneralParam.GetString("RegionalOptions", "CurrencyISOCode");

              if (!CashierMovementsTable.Add(OperationId, _tito_movement, (Decimal)_tito_ticket_amount, _other_card_data.AccountId, _other_card_data.TrackData))
              {
                Log.Error("AccountAddCredit. Error Add cashier movement for TITO ticket printed from PromoBOX.");

                return false;
              }
            }

            // The recharge input describes the account, and the card counts as paid at a price of
            // 0.
            _recharge_input_params.AccountId = m_card.AccountId;
            _recharge_input_params.AccountLevel = m_card.PlayerTracking.CardLevel;
            _recharge_input_params.ExternalTrackData = m_card.TrackData;
            _recharge_input_params.VoucherAccountInfo = m_card.VoucherAccountInfo();
            _recharge_input_params.CardPaid = true;
            _recharge_input_params.CardPrice = (Currency)0;

            // Stamps the gift id on the new promotion rows before the recharge reads them.
            SetAccountPromotionGiftId(_account_promotions);

            // Recharge errors map to specific messages for the AML identification limit, the
            // recharge limit and the gaming day; any other error keeps REQUEST_ERROR.
            if (!Accounts.DB_Recharge(OperationId
                                      , _recharge_input_params           //RechargeInputParameters
                                      , _redeemable_prize                //_redeemable_prize
                                      , _account_promotions
                                      , _account_promotion
                                      , AccountMovementsTable
                                      , CashierMovementsTable
                                      , SqlTrx
                                      , out _recharge_output_params))
            {
              switch (_recharge_output_params.ErrorCode)
              {
                case RECHARGE_ERROR_CODE.MAX_ALLOWED_RECHARGE_LIMIT_EXCEEDED:
                  {
                    Msg = GIFT_INSTANCE_MSG.AML_NO_IDENTIFICATION_LIMIT_EXCEEDED;

                    break;
                  }
                case RECHARGE_ERROR_CODE.LIMIT_EXCEEDED:
                  {
                    Msg = GIFT_INSTANCE_MSG.RECHARGE_LIMIT_EXCEEDED;

                    break;
                  }
                case RECHARGE_ERROR_CODE.OUT_GAMING_DAY:
                  {
                    Msg = GIFT_INSTANCE_MSG.RECHARGE_OUT_GAMING_DAY;

                    break;
                  }
                default:
                  {
                    Msg = GIFT_INSTANCE_MSG.REQUEST_ERROR;

                    break;
                  }
              }

              Log.Error("GiftInstance.Request. DB_Recharge. AccountId: " + m_card.AccountId + ", Gift: "
                        + m_gift.GiftId + "-" + m_gift.GiftName);

              return false;
            }

            // With exactly one promotion row, its unique id becomes GIN_DATA_01, which later lets
            // a cancellation find the promotion.
            if (!_recharge_input_params.NoMoney && _account_promotions.Rows.Count == 1)
            {
              this.m_external_identifier = (Int64)_account_promotions.Rows[0]["ACP_UNIQUE_ID"];
            }
          }

          // Tickets are generated in a transaction of their own, committed once all ticket
          // movements are queued. An error code or zero points spent throws and aborts the
          // request.
          if (m_gift.Type == GIFT_TYPE.DRAW_NUMBERS)
          {
            using (DB_TRX _trx = new DB_TRX())
            {
              GenerateTicketsByPointsRequestDto _requestDraw = GenerateTicketsByPointsFactory.Create(OperationId, m_card, SpentPoints, ExternalIdentifier, false, AddPlaySession);

              var _responseDraw = drawsController.DrawsBusinessLogic.GenerateTicketsByPoints(_requestDraw, _trx.SqlTransaction, SqlTrx);

              Bralavia.Constants.Legacy.DrawTicketLogic.GetTicketCodes _get_tickets_code;
              IList<DrawNumbersDto> _list_awarded_numbers;
              Points _total_spent_points;

              if (_responseDraw.Success)
              {
                _get_tickets_code = _responseDraw.DataOut.GetTicketCodes;
                _list_awarded_numbers = _responseDraw.DataOut.AwardedNumbersPerDraw;
                _total_spent_points = _responseDraw.DataOut.SpentPoints;
                _draw_tickets = _responseDraw.DataOut.TicketList;
              }
              else
              {
                _get_tickets_code = Bralavia.Constants.Legacy.DrawTicketLogic.GetTicketCodes.NotAvailableDraw;
                _total_spent_points = (Points)Decimal.Zero;
              }

              if (_get_tickets_code != Bralavia.Constants.Legacy.DrawTicketLogic.GetTicketCodes.Ok || (Decimal)_total_spent_points <= 0)
              {
                throw new Exception("No draw tickets can be generated. SpentPoints: " + SpentPoints);
              }

              // The cost becomes what the generator actually charged, and the instance, bucket
              // debit and voucher use that figure: 200 asked and 150 generated records 150.
              SpentPoints = (Decimal)_total_spent_points;

              // Each ticket adds a zero-amount account movement, a ticket-out cashier movement,
              // and its voucher to VoucherList ahead of the gift vouchers.
              foreach (DrawTicketDto _dt in _draw_tickets)
              {
                AccountMovementsTable.Add(OperationId,
                                                  m_card.AccountId,
                                                  MovementType.TICKET_CREATION,
                                                  (Decimal)m_card.CurrentBalance,
                                                  0,
                                                  0,
                                                  (Decimal)m_card.CurrentBalance);

                CashierMovementsTable.Add(OperationId,
                                                  CASHIER_MOVEMENT.MOVEMENT_TICKET_OUT,
                                                  0,
                                                  m_card.AccountId,
                                                  m_card.TrackData);

                VoucherList.Add(_dt.Voucher);
              }

              _trx.Commit();
            }
          }

          // Counters rise before the instance row is written; an object with no free stock updates
          // no row and throws.
          Set_GiftyCounter(SqlTrx);

          // Create Gift Instance
          CreateGiftInstance(OperationId, _operation_code, SqlTrx);

          // Update customer bucket
          _insert_operations_factory = new InsertOperationsFactory();
          // The bucket controller reuses the operations controller from the insert above.
          Bralavia.Buckets.Application.BusinessLayer.Buckets.Interfaces.IBucketsBusinessLogic _customer_bucket_to_update = ((Bralavia.Buckets.Application.Controllers.Interfaces.IBucketsController)new Bralavia.Buckets.Application.Controllers.BucketsController(Log.GetLogger(), _controller, _insert_operations_factory)).BucketsBusinessLogic;

          // The gaming day is today's opening formatted as yyyyMMdd and parsed to an int.
          var responseUpdatedBucket = _customer_bucket_to_update.UpdateCustomerBucketLoyalty(new Bralavia.Buckets.Application.BusinessLayer.Dtos.UpdateCustomerBucketRequestDto
          {
            AccountId = m_card.AccountId,
            BucketId = Bralavia.Constants.Legacy.Buckets.BucketId.RedemptionPoints,
            InitialValue = null,
            Value = SpentPoints,
            Operation = Bralavia.Constants.Legacy.Buckets.BucketOperation.GIFT_REQUEST,
            UpdateCustomerBucketAmount = false,
            UpdateCustomerBucketByGamingDay = true,
            GamingDay = int.Parse(WELVOLIA.CommonA.Misc.TodayOpening().ToString("yyyyMMdd")),
            ParamBuckets = GeneralParam.GetBoolean("Buckets", "BRALAVIA-50229", false)

          }, SqlTrx);

          // A failed bucket update returns false with REQUEST_ERROR.
          if (!responseUpdatedBucket.Status)
          {
            return false;
          }
        }
        else
        {
          // Compatibility with GiftRequest
          InstanceId = m_gift_instance_id;

          // Counters rise by NumUnits for stored prizes too.
          Set_GiftyCounter(SqlTrx);

          // Create Gift Request Operation
          InsertOperationRequestDto _request = OperationsBusiness.CommonOperationsFactory.Create(CashierSessionId).Create(OperationCode.GIFT_REQUEST //operation code
                                                                                                  , m_card.AccountId        //card id   
                                                                                                  , CashierSessionId        //cashier session id   
                                                                                                  , 0                       //amount   
                                                                                                  , 0                       //SpentPoints   
                                                                                                  , 0                       //promotion_id   
                                                                                                  , 0                       //NotRedeemableCredits
                                                                                                  , 0
                                                                                                  , 0
                                                                                                  , 0
                                                                                                  , string.Empty
                                                                                                  );

          // Uses zero amounts because the prize's value is already recorded on the instance.
          _controller = OperationsBusiness.InsertOperationFactory.GetOperationsController(Log.GetLogger());
          var _response = _controller.OperationsBusinessLogic.InsertOperation(_request, SqlTrx);
          OperationId = _response.DataOut;

          if (!_response.Success)
          {
            return false;
          }

          // Set Request Operation Id In GiftInstance
          if (!DB_UpdateStatusGiftInstance(InstanceId,
                                           GIFT_REQUEST_STATUS.PENDING,
                                           OperationId,
                                           SqlTrx))
          {
            // Reached only if the status update threw; a missing row is only logged by that
            // helper.
            return false;
          }

          // Promotion prizes with a cost store it on the instance and save their points movement
          // right away, because the movement tables are saved later only for new requests.
          if (m_gift.Source == Gifts.GiftSource.PROMOTION)
          {
            if (SpentPoints > 0)
            {
              if (!DB_UpdateSpentPointsGiftInstance(InstanceId,
                                               SpentPoints,
                                               SqlTrx))
              {
                return false;
              }

              AccountMovementsTable.Add(OperationId                             //OperationId
                                       , m_card.AccountId                       //AccountId
                                       , MovementType.GiftRequestPoints         //Type
                                       , (Decimal)m_card.PlayerTracking.CurrentPoints  //InitialBalance
                                       , SpentPoints                            //Sub
                                       , 0                                    //Add
                                       , (Decimal)m_card.PlayerTracking.CurrentPoints -SpentPoints //FinalBalance
                                       );

              if (!AccountMovementsTable.Save(SqlTrx))
              {
                Log.Error("GiftInstance.Request. AccountsMovements.Save. AccountId: " + m_card.AccountId + ", Gift: "
                          + m_gift.GiftId + "-" + m_gift.GiftName);

                return false;
              }
            }
          }
          // Any cost is taken from the redemption-points bucket and then reported to the bucket
          // loyalty logic.
          if (SpentPoints > 0)
          {
            Int32 _num_rows_updated;
            SqlCommand _sql_command_acc;
            Currency _aux_currency1;

            UpdateCustomerBucketFromDraw(out _sql_command_acc, out _num_rows_updated, out _aux_currency1, SqlTrx);

            _insert_operations_factory = new InsertOperationsFactory();
            Bralavia.Buckets.Application.BusinessLayer.Buckets.Interfaces.IBucketsBusinessLogic _customer_bucket_to_update = ((Bralavia.Buckets.Application.Controllers.Interfaces.IBucketsController)new Bralavia.Buckets.Application.Controllers.BucketsController(Log.GetLogger(), _controller, _insert_operations_factory)).BucketsBusinessLogic;
                                   
            var responseUpdatedBucket = _customer_bucket_to_update.UpdateCustomerBucketLoyalty(new Bralavia.Buckets.Application.BusinessLayer.Dtos.UpdateCustomerBucketRequestDto
            {
              AccountId = m_card.AccountId,
              BucketId = Bralavia.Constants.Legacy.Buckets.BucketId.RedemptionPoints,
              InitialValue = null,
              Value = SpentPoints,
              Operation = Bralavia.Constants.Legacy.Buckets.BucketOperation.GIFT_REQUEST,
              UpdateCustomerBucketAmount = false,
              UpdateCustomerBucketByGamingDay = true,
              GamingDay = int.Parse(WELVOLIA.CommonA.Misc.TodayOpening().ToString("yyyyMMdd")),
              ParamBuckets = GeneralParam.GetBoolean("Buckets", "BRALAVIA-50229", false)

            }, SqlTrx);

            if (!responseUpdatedBucket.Status)
            {
              return false;
            }
          }          
        }

        // Create/Get Complete IdentifierBarcode
        if (CardData.ConfiguredSiteId == -1)
        {
          Int32.TryParse(Misc.ReadGeneralParams("Site", "Identifier"), out CardData.ConfiguredSiteId);
        }

        // The voucher barcode combines the Gift barcode type, the instance id and the site id. The
        // voucher's expiry below comes from the application clock plus GiftExpirationDays,
        // separately from the GIN_EXPIRATION set in SQL.
        _sch_voucher_id = Barcode.Create(BarcodeType.Gift, InstanceId, CardData.ConfiguredSiteId);

        // Get Expiration Days, need to generate the complete voucher.
        _expiration_days = Convert.ToInt32(Misc.ReadGeneralParams("PlayerTracking", "GiftExpirationDays"));

        // Voucher Creation
        _gift_vouchers = VoucherBuilder.GiftRequest(new VoucherGiftRequestFactory().Create(            //Request Data
                                                 OperationId,                                          //Operation ID
                                                 PrintMode.Print,                                      //Print it immediately after creation (Color Indifferent)

                                                 m_card.VoucherAccountInfo(_show_document_id),         //Account Data 

                                                 _sch_voucher_id.ExternalCode,                         //Voucher Id

                                                 m_gift.GiftName,                                      //Prize Name
                                                 (Decimal)NumUnits,                                    //Prize Quantity

                                                 m_card.PlayerTracking.TruncatedPoints,                //Player Points
                                                 (Points)SpentPoints,                                  //Cost In Points

                                                 m_gift.Type,
                                                 NotRedeemableCredits,
                                                 (m_gift.Source == Gifts.GiftSource.PROMOTION || m_gift.Source == Gifts.GiftSource.DRAW_WINNERS),
                                                 WGDB.Now.AddDays(_expiration_days),

                                                 SqlTrx), SqlTrx);

        // Only new requests add promo-lost vouchers and save both movement tables here.
        if (_is_new_request)
        {
          if (!_recharge_input_params.NoMoney)
          {
            if (_is_promotion_gift && _account_promotions != null && _account_promotions.Rows.Count > 0)
            {
              // A VoucherOnPromotionAwarded value above 0 enables promo-lost vouchers, and a value
              // of exactly 1 sets a flag passed to the builder. An unparsable value disables them.
              if (!Int32.TryParse(Misc.ReadGeneralParams("Cashier.Voucher", "VoucherOnPromotionAwarded"), out _offerpts_voucher))
              {
                _offerpts_voucher = 0;
              }

              if (_offerpts_voucher > 0)
              {
                ArrayList _promo_lost_vouchers;
                TypeSplitsDto _split_parameters;

                // Split parameters are required for those vouchers; a failure aborts with
                // REQUEST_ERROR.
                var _splits_response = ((ISplitController)new SplitController(Log.GetLogger())).SplitBusinessLogic.ReadSplitParameters();
                if (!_splits_response.Success)
                {
                  return false;
                }
                _split_parameters = _splits_response.DataOut;

                if (!VoucherBuilder.PromoLost(new VoucherBuilderPromoLostFactory().Create(                //Promo Lost Data
                                              OperationId,                                          //Operation ID
                                              PrintMode.Print,                                      //Print it immediately after creation (Color Indifferent)
                                              m_card.VoucherAccountInfo(),                          //Account Data 
                                              m_card.AccountId,
                                              _split_parameters,
                                              _offerpts_voucher == 1,
                                              _account_promotions,
                                              true,
                                              SqlTrx),
                                              SqlTrx,
                                              out _promo_lost_vouchers))
                {
                  return false;
                }

                foreach (Voucher _voucher in _promo_lost_vouchers)
                {
                  _gift_vouchers.Add(_voucher);
                }
              }
            }
          }

          // Saved after all movements are queued, so they share the caller's transaction with the
          // instance row.
          if (!AccountMovementsTable.Save(SqlTrx))
          {
            Log.Error("GiftInstance.Request. AccountsMovements.Save. AccountId: " + m_card.AccountId + ", Gift: "
                      + m_gift.GiftId + "-" + m_gift.GiftName);

            return false;
          }

          if (!CashierMovementsTable.Save(SqlTrx))
          {
            Log.Error("GiftInstance.Request. CashierMovements.Save. AccountId: " + m_card.AccountId + ", Gift: "
                      + m_gift.GiftId + "-" + m_gift.GiftName);

            return false;
          }
        }

        // VoucherList ends up holding the draw ticket vouchers, then the gift and promo-lost
        // vouchers, then any recharge vouchers.
        foreach (Voucher _voucher in _gift_vouchers)
        {
          VoucherList.Add(_voucher);
        }

        if (_is_new_request)
        {
          if (m_gift.Type == GIFT_TYPE.NOT_REDEEMABLE || m_gift.Type == GIFT_TYPE.REDEEMABLE || m_gift.Type == GIFT_TYPE.FUNCREDIT)
          {
            // Only the cash-in route asks the recharge for vouchers.
            if (_recharge_input_params.NoMoney)
            {
              foreach (Voucher _voucher in _recharge_output_params.VoucherList)
              {
                VoucherList.Add(_voucher);
              }
            }
          }

          // The TITO ticket is created last, after the cashier movement for it has been saved.
          if (_has_offers_to_print)
          {
            if (!Cashier.Common_CreateTicket(_param_cashier_tito_ticket
                                            , true
                                            , out _tito_ticket
                                            , SqlTrx))
            {
              Log.Error("AccountAddCredit: Common_createTicket. Error creating promotional ticket.");

              return false;
            }

            TitoTicket = _tito_ticket;
          }
        }

        return true;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    } // CommonRequest

    /// <summary>
    /// Returns a message to show, the icon and the caption. 
    /// </summary>
    /// <param name="MsgType">Will show a message type</param>
    /// <param name="Message">Message to be shown</param>
    /// <param name="Caption">Message's caption</param>
    /// <param name="MsgIcon">Icon to show with the message</param>
    /// <returns></returns>
    public Boolean GetMessage(GIFT_INSTANCE_MSG MsgType,
                              out string Message,
                              out string Caption,
                              out System.Windows.Forms.MessageBoxIcon MsgIcon)
    {
      // Six blank arguments are always passed. Each case fills only the placeholders its text
      // uses, so the rest stay empty.
      string[] _param = { "", "", "", "", "", "" };
      string _res;
      Boolean _ok;
      String _card;

      _ok = true;

      Message = "";
      Caption = "";
      MsgIcon = System.Windows.Forms.MessageBoxIcon.None;


      _card = "";
      // The card label is "account id - holder name", or just the id when the holder name is
      // empty; with no card it stays empty.
      if (m_card != null)
      {
        if (m_card.PlayerTracking.HolderName != "")
        {
          _card = m_card.AccountId + " - " + m_card.PlayerTracking.HolderName;
        }
        else
        {
          _card = m_card.AccountId.ToString();
        }
      }

      // Types without a case, which are UNKNOWN (and so OK) and RECHARGE_OUT_GAMING_DAY, return
      // false with an empty message.
      switch (MsgType)
      {
        case GIFT_INSTANCE_MSG.DELIVERY_ERROR:
        case GIFT_INSTANCE_MSG.GIFT_EXPIRED:
        case GIFT_INSTANCE_MSG.NOT_ENOUGH_POINTS_TO_CONVERT_NRC:
        case GIFT_INSTANCE_MSG.STATUS_ERROR:
        case GIFT_INSTANCE_MSG.NOT_CONNECTED_TO_MULTISITE:
          {
            _param[0] = _card;
            _param[1] = m_gift.GiftName;

            // These five types share the card and gift-name arguments and differ only in the
            // resource key; DELIVERY_ERROR takes the fallback.
            if (MsgType == GIFT_INSTANCE_MSG.NOT_ENOUGH_POINTS_TO_CONVERT_NRC)
            {
              _res = "STR_FRM_ACCOUNT_POINTS_016";
            }
            else if (MsgType == GIFT_INSTANCE_MSG.GIFT_EXPIRED)
            {
              _res = "STR_UC_GIFT_DELIVERY_018";
            }
            else if (MsgType == GIFT_INSTANCE_MSG.STATUS_ERROR)
            {
              _res = "STR_UC_GIFT_DELIVERY_024";
            }
            else if (MsgType == GIFT_INSTANCE_MSG.NOT_CONNECTED_TO_MULTISITE)
            {
              _res = "STR_UC_GIFT_DELIVERY_025";
            }
            else
            {
              _res = "STR_UC_GIFT_DELIVERY_017";
            }

            Message = Resource.String(_res, _param);
            // Resource texts may hold a backslash-r backslash-n pair as literal characters; this
            // turns it into a real line break.
            Message = Message.Replace("\\r\\n", "\r\n");
            MsgIcon = System.Windows.Forms.MessageBoxIcon.Exclamation;

            Caption = Resource.String("STR_APP_GEN_MSG_WARNING");
            break;
          }
        case GIFT_INSTANCE_MSG.GIFT_NOT_FOUND:
          {
            _res = "STR_UC_GIFT_DELIVERY_009";
            Message = Resource.String(_res, _param);
            Message = Message.Replace("\\r\\n", "\r\n");
            MsgIcon = System.Windows.Forms.MessageBoxIcon.Exclamation;

            Caption = Resource.String("STR_APP_GEN_MSG_WARNING");
            break;
          }
        case GIFT_INSTANCE_MSG.DRAW_NOT_AVAILABLE:
          {
            _param[0] = m_gift.GiftName;
            _res = "STR_UC_GIFT_DELIVERY_020";
            Message = Resource.String(_res, _param);
            Message = Message.Replace("\\r\\n", "\r\n");
            MsgIcon = System.Windows.Forms.MessageBoxIcon.Exclamation;

            Caption = Resource.String("STR_APP_GEN_MSG_WARNING");
            break;
          }
        case GIFT_INSTANCE_MSG.DRAW_NUMBERS_NOT_AVAILABLE_ACCOUNT:
          {
            _param[0] = _card;
            _res = "STR_UC_GIFT_DELIVERY_021";
            Message = Resource.String(_res, _param);
            Message = Message.Replace("\\r\\n", "\r\n");
            MsgIcon = System.Windows.Forms.MessageBoxIcon.Exclamation;

            Caption = Resource.String("STR_APP_GEN_MSG_WARNING");
            break;
          }
        case GIFT_INSTANCE_MSG.DRAW_NUMBERS_NOT_AVAILABLE:
          {
            _res = "STR_UC_GIFT_DELIVERY_022";
            Message = Resource.String(_res, _param);
            Message = Message.Replace("\\r\\n", "\r\n");
            MsgIcon = System.Windows.Forms.MessageBoxIcon.Exclamation;

            Caption = Resource.String("STR_APP_GEN_MSG_WARNING");
            break;
          }
        case GIFT_INSTANCE_MSG.REQUEST_ERROR:
          {
            _param[0] = _card;
            _param[1] = m_gift.GiftName;
            _res = "STR_FRM_ACCOUNT_POINTS_017";
            Message = Resource.String(_res, _param);
            Message = Message.Replace("\\r\\n", "\r\n");
            MsgIcon = System.Windows.Forms.MessageBoxIcon.Error;

            Caption = Resource.String("STR_APP_GEN_MSG_ERROR");

            // REQUEST_ERROR is also written to the log with the formatted text.
            Log.Error("GiftInstance.Register: " + Message);
            break;
          }
        case GIFT_INSTANCE_MSG.DB_ERROR:
          {
            _param[0] = m_gift.GiftName;
            _res = "STR_CANCEL_GIFT_001";
            Message = Resource.String(_res, _param);
            Message = Message.Replace("\\r\\n", "\r\n");
            MsgIcon = System.Windows.Forms.MessageBoxIcon.Exclamation;

            Caption = Resource.String("STR_APP_GEN_MSG_WARNING");
            break;
          }
        case GIFT_INSTANCE_MSG.CANCEL_CARD_ERROR:
          {
            _param[0] = m_gift.GiftName;
            _res = "STR_CANCEL_GIFT_002";
            Message = Resource.String(_res, _param);
            Message = Message.Replace("\\r\\n", "\r\n");
            MsgIcon = System.Windows.Forms.MessageBoxIcon.Exclamation;

            Caption = Resource.String("STR_FRM_ACCOUNT_POINTS_027");
            break;
          }
        case GIFT_INSTANCE_MSG.CANCEL_GIFT_ERROR:
          {
            _param[0] = m_gift.GiftName;
            _res = "STR_CANCEL_GIFT_003";
            Message = Resource.String(_res, _param);
            Message = Message.Replace("\\r\\n", "\r\n");
            MsgIcon = System.Windows.Forms.MessageBoxIcon.Exclamation;

            Caption = Resource.String("STR_FRM_ACCOUNT_POINTS_027");
            break;
          }
        case GIFT_INSTANCE_MSG.CANCEL_STATUS_ERROR:
          {
            _param[0] = m_gift.GiftName;
            _res = "STR_CANCEL_GIFT_004";
            Message = Resource.String(_res, _param);
            Message = Message.Replace("\\r\\n", "\r\n");
            MsgIcon = System.Windows.Forms.MessageBoxIcon.Exclamation;

            Caption = Resource.String("STR_FRM_ACCOUNT_POINTS_027");

            break;
          }
        case GIFT_INSTANCE_MSG.CANCEL_PROMOTION_NOT_FOUND:
          {
            _param[0] = m_gift.GiftName;
            _res = "STR_CANCEL_GIFT_006";
            Message = Resource.String(_res, _param);
            Message = Message.Replace("\\r\\n", "\r\n");
            MsgIcon = System.Windows.Forms.MessageBoxIcon.Exclamation;

            Caption = Resource.String("STR_FRM_ACCOUNT_POINTS_027");

            break;
          }
        case GIFT_INSTANCE_MSG.REDEEM_LIMIT_EXCEEDED:
          {
            _param[0] = m_gift.GiftName;
            _res = "STR_UC_GIFT_DELIVERY_026";
            Message = Resource.String(_res, _param);
            Message = Message.Replace("\\r\\n", "\r\n");
            MsgIcon = System.Windows.Forms.MessageBoxIcon.Exclamation;

            Caption = Resource.String("STR_APP_GEN_MSG_WARNING");
            break;
          }
        case GIFT_INSTANCE_MSG.CANCEL_NOT_ENOUGH_CREDIT:
          {
            _param[0] = m_gift.GiftName;
            _res = "STR_CANCEL_GIFT_006";
            Message = Resource.String(_res, _param);
            Message = Message.Replace("\\r\\n", "\r\n");
            MsgIcon = System.Windows.Forms.MessageBoxIcon.Exclamation;

            Caption = Resource.String("STR_APP_GEN_MSG_WARNING");

            break;
          }
        case GIFT_INSTANCE_MSG.PLAYER_NOT_ALLOWED_TO_REDEEM_POINTS:
          {
            Message = Resource.String("STR_FRM_ACCOUNT_POINTS_REDEEM_NOT_ALLOWED");
            MsgIcon = System.Windows.Forms.MessageBoxIcon.Exclamation;

            Caption = Resource.String("STR_APP_GEN_MSG_WARNING");

            break;
          }
        case GIFT_INSTANCE_MSG.AML_NO_IDENTIFICATION_LIMIT_EXCEEDED:
          {
            Message = Resource.String("STR_FRM_ACCOUNT_POINTS_032");
            Message = Message.Replace("\\r\\n", "\r\n");
            MsgIcon = System.Windows.Forms.MessageBoxIcon.Error;
            Caption = Resource.String("STR_APP_GEN_MSG_ERROR");

            break;
          }
        case GIFT_INSTANCE_MSG.RECHARGE_LIMIT_EXCEEDED:
          {
            Message = Resource.String("STR_FRM_ACCOUNT_POINTS_033");
            Message = Message.Replace("\\r\\n", "\r\n");
            MsgIcon = System.Windows.Forms.MessageBoxIcon.Error;
            Caption = Resource.String("STR_APP_GEN_MSG_ERROR");

            break;
          }
        case GiftInstance.GIFT_INSTANCE_MSG.PRINTER_PRINT_FAIL:
        case GiftInstance.GIFT_INSTANCE_MSG.PRINTER_IS_NOT_READY:
          {
            PrinterStatus _printer_status;
            // The message from GetStatus is replaced by the text for the printer status, and
            // PRINTER_PRINT_FAIL adds a line about cancelling the operation.
            TitoPrinter.GetStatus(out _printer_status, out Message);
            Message = WELVOLIA.CommonA.TitoPrinter.GetMsgError(_printer_status);
            MsgIcon = System.Windows.Forms.MessageBoxIcon.Error;
            Caption = Resource.String("STR_APP_GEN_MSG_ERROR");

            if (MsgType == GIFT_INSTANCE_MSG.PRINTER_PRINT_FAIL)
            {
              Message = Message
                        + "\r\n"
                        + Resource.String("STR_FRM_CONTAINER_EVENTS_DESC_PRINTER_CANCEL_OPERATION");
            }
          }
          break;

        case GiftInstance.GIFT_INSTANCE_MSG.TITO_TICKET_NOT_VALID:
          // Uses the overload that takes the gift name directly.
          Message = Resource.String("STR_CANCEL_GIFT_007", m_gift.GiftName);
          Message = Message.Replace("\\r\\n", "\r\n");
          MsgIcon = System.Windows.Forms.MessageBoxIcon.Error;
          Caption = Resource.String("STR_APP_GEN_MSG_ERROR");
          break;

        default:
          _ok = false;

          break;
      }

      return _ok;
    }

    /// <summary>
    /// Cancels a requested gift: returns the points, cancels the related promotion and updates counters and movements
    /// </summary>
    /// <param name="InstanceToCancel">Gift instance to cancel</param>
    /// <param name="CashierSession">Cashier session</param>
    /// <param name="VoucherList">Returns the Vouchers</param>
    /// <param name="InstanceMsg">Returns the message type when the cancellation fails</param>
    /// <param name="Trx">DB Transaction</param>
    /// <returns>Returns TRUE if everything is ok, and a VoucherList</returns>
    public static Boolean CancelInstance(GiftInstance InstanceToCancel,
                                         CashierSessionInfo CashierSession,
                                         out ArrayList VoucherList,
                                         out GIFT_INSTANCE_MSG InstanceMsg,
                                         SqlTransaction Trx)
    {
      StringBuilder _sb;
      Gift _gift;
      CardData _card_data;
      AccountMovementsTable _am_table;
      CashierMovementsTable _cm_table;
      DataTable _promotion_data;
      OperationCode _operation_code;
      Int64 _external_id;
      Int64 _promo_id;
      Int64 _operation_id;

      Decimal _available_for_gift;
      Currency _not_redeemable_credits;
      Int64 _new_balance_operation_id;
      Boolean _is_gift_promotion;
      Decimal _tax_returning;
      MultiPromos.AccountBalance _cancelation_balance;
      MultiPromos.AccountBalance _final_balance;
      Decimal _current_points;
      Decimal _final_points;
      ArrayList _vouchers;
      Int32 _offerpts_voucher;

      MultiPromos.PromoBalance _promo_balance;

      // Minutes after the request during which cancelling is allowed; with the default of 0, any
      // later moment is too late.
      Int32 TimeToCancel = GeneralParam.GetInt32("Gifts", "TimeToCancel", 0);

      InstanceMsg = GIFT_INSTANCE_MSG.UNKNOWN;

      VoucherList = new ArrayList();

      _gift = InstanceToCancel.m_gift;
      _am_table = new AccountMovementsTable(CashierSession);
      _cm_table = new CashierMovementsTable(CashierSession);

      _operation_code = OperationCode.GIFT_CANCEL_REQUEST;
      _external_id = 0;
      _promo_id = 0;
      _operation_id = 0;

      _tax_returning = 0;
      _is_gift_promotion = false;
      _vouchers = null;
      _promotion_data = null;
      // The points to return and the credits to take back come from the instance as loaded.
      _available_for_gift = InstanceToCancel.m_spent_points;
      _not_redeemable_credits = InstanceToCancel.m_not_redeemable_credits;

      _sb = new StringBuilder();

      // Credit gifts always count as promotion-backed, and an object counts only when its source
      // is PROMOTION. Draw numbers pass here but are refused after the card checks, and unknown
      // types stop before any database work.
      switch (_gift.Type)
      {
        case GIFT_TYPE.OBJECT:
          _is_gift_promotion = _gift.Source == Gifts.GiftSource.PROMOTION;
          break;

        case GIFT_TYPE.NOT_REDEEMABLE:
        case GIFT_TYPE.REDEEMABLE:
        case GIFT_TYPE.FUNCREDIT:
          _is_gift_promotion = true;
          break;

        case GIFT_TYPE.DRAW_NUMBERS:
        case GIFT_TYPE.SERVICES:
          break;

        default:
          InstanceMsg = GIFT_INSTANCE_MSG.GIFT_NOT_FOUND;

          return false;
      }

      try
      {
        // Applies a zero change in order to read back the account's balance and points; a failure
        // gives DB_ERROR.
        if (!WELVOLIA.CommonA.MultiPromos.Trx_UpdateAccountBalance(InstanceToCancel.m_account_id,
                                                              MultiPromos.AccountBalance.Zero,
                                                              out _cancelation_balance,
                                                              out _current_points,
                                                              out _new_balance_operation_id,
                                                              Trx))
        {
          InstanceMsg = GIFT_INSTANCE_MSG.DB_ERROR;
          Log.Error("GiftRequest.CancelInstance: Trx_UpdateAccountBalance AccountId: " + InstanceToCancel.m_account_id);

          return false;
        }

        _card_data = new CardData();
        // The card is reloaded by account id; a failure gives DB_ERROR.
        if (!CardData.DB_CardGetAllData(InstanceToCancel.m_account_id, _card_data))
        {
          InstanceMsg = GIFT_INSTANCE_MSG.DB_ERROR;

          return false;
        }

        // A locked or logged-in card cannot cancel.
        if (_card_data.IsLocked || _card_data.IsLoggedIn)
        {
          InstanceMsg = GIFT_INSTANCE_MSG.CANCEL_CARD_ERROR;

          return false;
        }

        if (_gift.Type == GIFT_TYPE.DRAW_NUMBERS)
        {
          InstanceMsg = GIFT_INSTANCE_MSG.CANCEL_GIFT_ERROR;

          return false;
        }

        // Example: with 15 minutes, a request made at 10:00 can be cancelled until 10:15.
        if (WGDB.Now > InstanceToCancel.RequestDateTime.AddMinutes(TimeToCancel))
        {
          InstanceMsg = GIFT_INSTANCE_MSG.CANCEL_STATUS_ERROR;

          return false;
        }

        // PENDING instances of any allowed type pass. DELIVERED passes only for NOT_REDEEMABLE,
        // REDEEMABLE and FUNCREDIT, so a delivered object fails.
        if (InstanceToCancel.Status != GIFT_REQUEST_STATUS.PENDING &&
            (InstanceToCancel.Status != GIFT_REQUEST_STATUS.DELIVERED ||
            (_gift.Type != GIFT_TYPE.NOT_REDEEMABLE && _gift.Type != GIFT_TYPE.REDEEMABLE && _gift.Type != GIFT_TYPE.FUNCREDIT)))
        {
          InstanceMsg = GIFT_INSTANCE_MSG.CANCEL_STATUS_ERROR;

          return false;
        }

        if (_is_gift_promotion && _gift.Type == GIFT_TYPE.REDEEMABLE)
        {
          // Decimal(1, 0, 0, true, 4) is 1 divided by 10^4 with the sign set, that is -0.0001.
          _tax_returning = (new Decimal(1, 0, 0, true, 4)); // -0,0001 
        }

        IOperationsController _controller;
        // Inserts the cancel operation with the points to return and the credits to remove; the
        // external id stays 0.
        InsertOperationRequestDto _request = OperationsBusiness.CommonOperationsFactory.Create(CashierSession.CashierSessionId).Create(_operation_code   //operation code
                                                                                                , _card_data.AccountId              //card id   
                                                                                                , CashierSession.CashierSessionId   //cashier session id   
                                                                                                , 0                                 //amount   
                                                                                                , (Currency)_available_for_gift     //SpentPoints   
                                                                                                , _gift.PromotionId                 //promotion_id   
                                                                                                , _not_redeemable_credits           //NotRedeemableCredits
                                                                                                , (Currency)_tax_returning
                                                                                                , _external_id
                                                                                                , 0
                                                                                                , string.Empty
                                                                                                );

        _controller = OperationsBusiness.InsertOperationFactory.GetOperationsController(Log.GetLogger());
        var _response = _controller.OperationsBusinessLogic.InsertOperation(_request, Trx);
            
        _operation_id = _response.DataOut;
        if (!_response.Success)
        {
          InstanceMsg = GIFT_INSTANCE_MSG.DB_ERROR;

          Log.Error("GiftRequest.CancelInstance: DB_InsertOperation AccountId: " + _card_data.AccountId);

          return false;
        }

        // Points come back: 4100 current plus 900 returned gives 5000.
        _am_table.Add(_operation_id                            // OperationId
                      , _card_data.AccountId                   // AccountId
                      , MovementType.GiftRequestCancelation    // MovementType
                      , (Decimal)_card_data.PlayerTracking.CurrentPoints    // InitialBalance
                      , 0                                      // Sub
                      , _available_for_gift                    // Add
                      , (Decimal)_card_data.PlayerTracking.CurrentPoints + _available_for_gift // Final
                      );

        // Only promotion-backed gifts have an account promotion to cancel.
        if (_is_gift_promotion)
        {
          // In TITO mode, catalog credit gifts other than FUNCREDIT must first have their single
          // ticket discarded. That helper commits its own transaction, so the discard stands even
          // if Trx is later rolled back.
          if (TITO.Utils.IsTitoMode()
            && InstanceToCancel.m_gift.Source != Gifts.GiftSource.PROMOTION
            && _gift.Type != GIFT_TYPE.FUNCREDIT
            && !CancelGiftTicketPromo(InstanceToCancel, CashierSession.TerminalId))
          {
            InstanceMsg = GIFT_INSTANCE_MSG.TITO_TICKET_NOT_VALID;

            return false;
          }

          // Cancel Promotion.      
          _sb.Length = 0;
          // Finds the account promotion by unique id when its status is one of the allowed ones
          // and it has no play session id; TITO mode also accepts CANCELLED_BY_PLAYER. No row
          // gives CANCEL_PROMOTION_NOT_FOUND.
          _sb.AppendLine("  SELECT   ACP_PROMO_NAME, ACP_BALANCE, ACP_CREDIT_TYPE, ACP_PLAYED, ACP_PROMO_TYPE ");
          _sb.AppendLine("    FROM   ACCOUNT_PROMOTIONS WITH(INDEX(PK_account_promotions)) ");
          _sb.AppendLine("   WHERE   ACP_UNIQUE_ID  = @pUniqueId  ");
          if (TITO.Utils.IsTitoMode())
          {
            _sb.AppendLine("     AND   ACP_STATUS     IN (@pStatusAwarded, @pStatusActive, @pStatusRedeemed, @pStatusCancelledByPlayer) ");
          }
          else
          {
            _sb.AppendLine("     AND   ACP_STATUS     IN (@pStatusAwarded, @pStatusActive, @pStatusRedeemed) ");
          }
          _sb.AppendLine("     AND   ACP_PLAY_SESSION_ID IS NULL  ");

          String _name;
          Decimal _balance;
          Int32 _credit_type;
          Decimal _played;
          Int32 _type;

          using (SqlCommand _cmd_tmp = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
          {
            _cmd_tmp.Parameters.Add("@pUniqueId", SqlDbType.BigInt).Value = InstanceToCancel.m_external_identifier;
            _cmd_tmp.Parameters.Add("@pStatusAwarded", SqlDbType.Int).Value = ACCOUNT_PROMO_STATUS.AWARDED;
            _cmd_tmp.Parameters.Add("@pStatusActive", SqlDbType.Int).Value = ACCOUNT_PROMO_STATUS.ACTIVE;
            _cmd_tmp.Parameters.Add("@pStatusRedeemed", SqlDbType.Int).Value = ACCOUNT_PROMO_STATUS.REDEEMED;
            _cmd_tmp.Parameters.Add("@pStatusCancelledByPlayer", SqlDbType.Int).Value = ACCOUNT_PROMO_STATUS.CANCELLED_BY_PLAYER;

            using (SqlDataReader _reader = _cmd_tmp.ExecuteReader())
            {
              if (!_reader.Read())
              {
                InstanceMsg = GIFT_INSTANCE_MSG.CANCEL_PROMOTION_NOT_FOUND;

                return false;
              }

              _name = _reader.GetString(0);
              _balance = _reader.GetDecimal(1);
              _credit_type = _reader.GetInt32(2);
              _played = _reader.GetDecimal(3);
              _type = _reader.GetInt32(4);
            }
          }

          // Check if there is enough credit.
          if (InstanceToCancel.m_gift.Source != Gifts.GiftSource.PROMOTION
            && InstanceToCancel.m_gift.Source != Gifts.GiftSource.DRAW_WINNERS)
          {
            // Catalog credit gifts cancel only while untouched: nothing played and the balance
            // still equal to the credits granted. So 50 granted with 40 left fails.
            if (_played > 0 || _balance != (Decimal)_not_redeemable_credits)
            {
              InstanceMsg = GIFT_INSTANCE_MSG.CANCEL_NOT_ENOUGH_CREDIT;

              return false;
            }
          }

          // A one-row table with the promotion being cancelled; ACP_PROMO_ID stays 0.
          _promotion_data = AccountPromotion.CreateAccountPromotionTable();
          var _row = _promotion_data.NewRow();

          _row["ACP_UNIQUE_ID"] = InstanceToCancel.m_external_identifier;
          _row["ACP_ACCOUNT_ID"] = InstanceToCancel.m_account_id;
          _row["ACP_PROMO_ID"] = _promo_id;

          _row["ACP_PROMO_NAME"] = _name;
          _row["ACP_PROMO_TYPE"] = _type;
          _row["ACP_BALANCE"] = _balance;
          _row["ACP_CREDIT_TYPE"] = _credit_type;
          _promotion_data.Rows.Add(_row);

          // The promotion cancel queues its movements into the same tables that are saved at the
          // end.
          if (!AccountPromotion.Trx_CancelByCashierPromotion(_row,
                                                             _am_table,
                                                             _cm_table,
                                                             null,
                                                             out _promo_balance,
                                                             Trx))
          {
            InstanceMsg = GIFT_INSTANCE_MSG.DB_ERROR;

            Log.Error("GiftRequest.CancelInstance: Trx_CancelByCashierPromotion AccountId: " + _card_data.AccountId);

            return false;
          }

          // Outside TITO mode, catalog gifts check that the cancelled balance matches the credits
          // exactly, then record that balance on the cancel operation.
          if (InstanceToCancel.m_gift.Source != Gifts.GiftSource.PROMOTION
            && InstanceToCancel.m_gift.Source != Gifts.GiftSource.DRAW_WINNERS
            && !TITO.Utils.IsTitoMode())
          {
            switch (_gift.Type)
            {
              case GIFT_TYPE.NOT_REDEEMABLE:
                if (_promo_balance.Balance.PromoNotRedeemable != (Decimal)_not_redeemable_credits)
                {
                  InstanceMsg = GIFT_INSTANCE_MSG.CANCEL_NOT_ENOUGH_CREDIT;

                  return false;
                }
                break;

              case GIFT_TYPE.REDEEMABLE:
                if (_promo_balance.Balance.PromoRedeemable != (Decimal)_not_redeemable_credits)
                {
                  InstanceMsg = GIFT_INSTANCE_MSG.CANCEL_NOT_ENOUGH_CREDIT;

                  return false;
                }
                break;

              case GIFT_TYPE.FUNCREDIT:
                break;

              default:
                InstanceMsg = GIFT_INSTANCE_MSG.GIFT_NOT_FOUND;

                return false;
            }

            if (!_controller.OperationsBusinessLogic.SetOperationBalance(_operation_id, _promo_balance.Balance, Trx))
            {
              InstanceMsg = GIFT_INSTANCE_MSG.DB_ERROR;

              Log.Error("GiftRequest.CancelInstance: Trx_SetOperationBalance AccountId: " + _card_data.AccountId);

              return false;
            }
          }
        }

        // Update Gift Instance STATUS
        _sb.Length = 0;
        // The update repeats the status rule in SQL and also requires a matching type and an
        // unexpired instance. Anything other than one row gives DB_ERROR, for example when the
        // instance expired after it was loaded.
        _sb.AppendLine(" UPDATE   GIFT_INSTANCES ");
        _sb.AppendLine("    SET   GIN_REQUEST_STATUS   = @pStatusCanceled ");
        _sb.AppendLine("  WHERE   GIN_GIFT_INSTANCE_ID = @pInstanceId ");
        _sb.AppendLine("    AND   GIN_GIFT_TYPE        = @pType ");
        _sb.AppendLine("    AND   GIN_EXPIRATION       > GETDATE() ");
        _sb.AppendLine("    AND   ( GIN_REQUEST_STATUS  = @pStatusPending ");
        _sb.AppendLine("     OR   ( GIN_REQUEST_STATUS  = @pStatusDelivered AND GIN_GIFT_TYPE IN (@pGiftTypeNR, @pGiftTypeRE, @pGiftTypeFunCredits)))");

        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          _sql_cmd.Parameters.Add("@pInstanceId", SqlDbType.BigInt).Value = InstanceToCancel.m_gift_instance_id;
          _sql_cmd.Parameters.Add("@pType", SqlDbType.Int).Value = _gift.Type;
          _sql_cmd.Parameters.Add("@pStatusPending", SqlDbType.Int).Value = GIFT_REQUEST_STATUS.PENDING;
          _sql_cmd.Parameters.Add("@pStatusDelivered", SqlDbType.Int).Value = GIFT_REQUEST_STATUS.DELIVERED;
          _sql_cmd.Parameters.Add("@pStatusCanceled", SqlDbType.Int).Value = GIFT_REQUEST_STATUS.CANCELED;

          _sql_cmd.Parameters.Add("@pGiftTypeNR", SqlDbType.Int).Value = GIFT_TYPE.NOT_REDEEMABLE;
          _sql_cmd.Parameters.Add("@pGiftTypeRE", SqlDbType.Int).Value = GIFT_TYPE.REDEEMABLE;
          _sql_cmd.Parameters.Add("@pGiftTypeFunCredits", SqlDbType.Int).Value = GIFT_TYPE.FUNCREDIT;

          if (_sql_cmd.ExecuteNonQuery() != 1)
          {
            InstanceMsg = GIFT_INSTANCE_MSG.DB_ERROR;
            Log.Error("GiftRequest.CancelInstance: Update GiftInstance status, Gift: "
                      + _gift.GiftId + "-" + _gift.GiftName);

            return false;
          }
        }

        // Update Gift Instance COUNTERS
        _sb.Length = 0;
        // Counters drop by the units, floored at zero, so a counter of 2 with 3 units becomes 0.
        // Objects and services lower the request counter; credit gifts lower the delivery counter.
        switch (_gift.Type)
        {
          case GIFT_TYPE.OBJECT:
            {
              _sb.AppendLine(" UPDATE   GIFTS ");
              _sb.AppendLine("    SET   GI_REQUEST_COUNTER = CASE WHEN GI_REQUEST_COUNTER > @pNumUnits THEN GI_REQUEST_COUNTER - @pNumUnits ELSE 0 END  ");
              _sb.AppendLine("  WHERE   GI_GIFT_ID = @pGiftId ");
            }
            break;

          case GIFT_TYPE.NOT_REDEEMABLE:
          case GIFT_TYPE.REDEEMABLE:
          case GIFT_TYPE.FUNCREDIT:
            {
              _sb.AppendLine(" UPDATE   GIFTS ");
              _sb.AppendLine("    SET   GI_DELIVERY_COUNTER = CASE WHEN GI_DELIVERY_COUNTER > @pNumUnits THEN GI_DELIVERY_COUNTER - @pNumUnits ELSE 0 END  ");
              _sb.AppendLine("  WHERE   GI_GIFT_ID = @pGiftId ");
            }
            break;

          case GIFT_TYPE.SERVICES:
            {
              _sb.AppendLine(" UPDATE   GIFTS ");
              _sb.AppendLine("    SET   GI_REQUEST_COUNTER = CASE WHEN GI_REQUEST_COUNTER > @pNumUnits THEN GI_REQUEST_COUNTER - @pNumUnits ELSE 0 END  ");
              _sb.AppendLine("  WHERE   GI_GIFT_ID = @pGiftId ");
            }
            break;

          case GIFT_TYPE.DRAW_NUMBERS:
          default:
            return false;
        }

        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          _sql_cmd.Parameters.Add("@pGiftId", SqlDbType.BigInt).Value = _gift.GiftId;
          _sql_cmd.Parameters.Add("@pNumUnits", SqlDbType.Int).Value = InstanceToCancel.NumUnits;

          if (_sql_cmd.ExecuteNonQuery() != 1)
          {
            InstanceMsg = GIFT_INSTANCE_MSG.DB_ERROR;
            Log.Error("GiftRequest.CancelInstance: Update gift counters: Gift: "
                        + _gift.GiftId + "-" + _gift.GiftName);

            return false;
          }
        }

        // Update Account Balance ( Fix Points )
        if (!WELVOLIA.CommonA.MultiPromos.Trx_UpdateAccountBalance(InstanceToCancel.m_account_id,
                                                              MultiPromos.AccountBalance.Zero,
                                                              InstanceToCancel.SpentPoints,
                                                              out _final_balance,
                                                              out _final_points,
                                                              Trx))
        {
          InstanceMsg = GIFT_INSTANCE_MSG.DB_ERROR;

          Log.Error("GiftRequest.CancelInstance: Trx_UpdateAccountBalance AccountId: " + _card_data.AccountId 
                    + ", Gift: " + _gift.GiftId + "-" + _gift.GiftName);

          return false;
        }

        // Cancellation vouchers are printed with an empty voucher id.
        _vouchers = VoucherBuilder.GiftCancellation(new VoucherGiftCancellationFactory().Create(      //Cancellation Data
                                              _operation_id,                                        //Operation ID    
                                              PrintMode.Print,                                      //Print it immediately after creation (Color Indifferent)
                                                                                                   
                                              _card_data.VoucherAccountInfo(),                      //Account Data 
                                                                    
                                              "",                                                   //Voucher Id
              
                                              _gift.GiftName,                                       //Prize Name
                                              (Decimal)InstanceToCancel.NumUnits,                   //Prize Quantity
                                                                     
                                              _card_data.PlayerTracking.TruncatedPoints,            //Player Points
                                              (Points)InstanceToCancel.SpentPoints,                 //Cost In Points
                                                                    
                                              _gift.Type,                                           //Identifies the request type (Points/NRC/Obj)
                                              _not_redeemable_credits,                              //NRC or RC Amount

                                              (InstanceToCancel.m_gift.Source == Gifts.GiftSource.PROMOTION || InstanceToCancel.m_gift.Source == Gifts.GiftSource.DRAW_WINNERS),

                                              Trx),

                                              Trx
                                             );

        if (_is_gift_promotion && _promotion_data != null && _promotion_data.Rows.Count > 0)
        {
          // VoucherOnPromotionCancelled works like its awarded counterpart: a value above 0 adds
          // promo-lost vouchers, and exactly 1 sets the flag.
          if (!Int32.TryParse(Misc.ReadGeneralParams("Cashier.Voucher", "VoucherOnPromotionCancelled"), out _offerpts_voucher))
          {
            _offerpts_voucher = 0;
          }
          if (_offerpts_voucher > 0)
          {
            ArrayList _promo_lost_vouchers;
            TypeSplitsDto _typeSplitsDto;

            var _splitResponse = ((ISplitController)new SplitController(Log.GetLogger())).SplitBusinessLogic.ReadSplitParameters();

            if (!_splitResponse.Success)
            {
              return false;
            }

            _typeSplitsDto = _splitResponse.DataOut;

            if (!VoucherBuilder.PromoLost(new VoucherBuilderPromoLostFactory().Create              //Promo Lost Data
                                        (_operation_id,                                            //Operation ID
                                        PrintMode.Print,                                           //Print it immediately after creation (Color Indifferent)
                                                                                                   
                                        _card_data.VoucherAccountInfo(),                           //Account Data 

                                        _card_data.AccountId,
                                        _typeSplitsDto,                                                                             
                                        _offerpts_voucher == 1,

                                        _promotion_data,
                                        false,
                                        Trx),
                                        Trx,
                                        out _promo_lost_vouchers))
            {
              Log.Error("GiftRequest.CancelInstance: VoucherBuilder.PromoLost AccountId: " + _card_data.AccountId
                        + ", Gift: " + _gift.GiftId + "-" + _gift.GiftName);

              return false;
            }

            foreach (Voucher _voucher in _promo_lost_vouchers)
            {
              _vouchers.Add(_voucher);
            }
          }
        }

        // Movement tables are saved last, so they include the movements queued by the promotion
        // cancel.
        if (!_am_table.Save(Trx))
        {
          InstanceMsg = GIFT_INSTANCE_MSG.DB_ERROR;
          Log.Error("GiftRequest.CancelInstance: AccountsMovements.Save AccountId: " + _card_data.AccountId
                    + ", Gift: " + _gift.GiftId + "-" + _gift.GiftName);

          return false;
        }

        if (!_cm_table.Save(Trx))
        {
          InstanceMsg = GIFT_INSTANCE_MSG.DB_ERROR;
          Log.Error("GiftRequest.CancelInstance: CashierMovements.Save. AccountId: " + _card_data.AccountId
                    + ", Gift: " + _gift.GiftId + "-" + _gift.GiftName);

          return false;
        }

        // VoucherList receives vouchers only on success; earlier returns leave the empty list
        // created at the start.
        VoucherList = _vouchers;
      }
      catch (Exception _ex)
      {
        InstanceMsg = GIFT_INSTANCE_MSG.DB_ERROR;
        Log.Exception(_ex);

        return false;
      }

      return true;
    } // CancelInstance

    /// <summary>
    /// Updates the status of a gift instance
    /// </summary>
    /// <param name="GiftInstanceId"></param>
    /// <param name="Status"></param>
    /// <param name="OperationId"></param>
    /// <param name="SqlTrx"></param>
    /// <returns></returns>
    public static Boolean DB_UpdateStatusGiftInstance(Int64 GiftInstanceId,
                                                      GIFT_REQUEST_STATUS Status,
                                                      Int64 OperationId,
                                                      SqlTransaction SqlTrx)
    {
      StringBuilder _sql_str;
      Int32 _num_rows_updated;
      // Expiration days are read before the try, so a value Convert.ToInt32 cannot convert throws
      // to the caller. PENDING also resets the request time, the request operation and the
      // expiration from now. DELIVERED stamps the delivery time, and other statuses change only
      // the status.
      int _exp_days = Convert.ToInt32(Misc.ReadGeneralParams("PlayerTracking", "GiftExpirationDays"));

      try
      {
        _sql_str = new StringBuilder();
        _sql_str.AppendLine("UPDATE	GIFT_INSTANCES                            ");
        _sql_str.AppendLine("SET	GIN_REQUEST_STATUS = @pStatus                 ");
        if (Status == GIFT_REQUEST_STATUS.PENDING)
        {
          _sql_str.AppendLine("  , GIN_REQUESTED = GETDATE()                     ");
          _sql_str.AppendLine("  , GIN_OPER_REQUEST_ID = @pOperationId           ");
          _sql_str.AppendLine("  , GIN_EXPIRATION = GETDATE() + @pExpirationDays ");
        }
        if (Status == GIFT_REQUEST_STATUS.DELIVERED)
        {
          _sql_str.AppendLine("  , GIN_DELIVERED = GETDATE()                     ");
        }
        _sql_str.AppendLine("WHERE GIN_GIFT_INSTANCE_ID = @pGiftInstance       ");

        using (SqlCommand _sql_cmd = new SqlCommand(_sql_str.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _sql_cmd.Parameters.Add("@pStatus", SqlDbType.Int).Value = Status;
          _sql_cmd.Parameters.Add("@pGiftInstance", SqlDbType.BigInt).Value = GiftInstanceId;
          if (Status == GIFT_REQUEST_STATUS.PENDING)
          {
            _sql_cmd.Parameters.Add("@pExpirationDays", SqlDbType.Int).Value = _exp_days;
            _sql_cmd.Parameters.Add("@pOperationId", SqlDbType.BigInt).Value = OperationId;

          }
          _num_rows_updated = _sql_cmd.ExecuteNonQuery();
        }

        // A count other than one is only logged. The method still returns true, and it returns
        // false only when an exception occurs.
        if (_num_rows_updated != 1)
        {
          Log.Error("UpdateStatusGiftInstance:: Could not update GiftInstance status");
        }

        return true;
      }
      catch (Exception _ex)
      {
        Log.Error("UpdateStatusGiftInstance:: Could not update GiftInstance status");
        Log.Exception(_ex);
      }

      return false;
    } // DB_UpdateStatusGiftInstance

    /// <summary>
    /// Updates the spent points of a gift instance
    /// </summary>
    /// <param name="GiftInstanceId"></param>
    /// <param name="SpentPoints"></param>
    /// <param name="SqlTrx"></param>
    /// <returns></returns>
    public static Boolean DB_UpdateSpentPointsGiftInstance(Int64 GiftInstanceId,
                                                           Decimal SpentPoints,
                                                           SqlTransaction SqlTrx)
    {
      // Overwrites GIN_SPENT_POINTS as money; CommonRequest calls it for promotion prizes whose
      // cost is set at request time.
      StringBuilder _sql_str;

      try
      {
        _sql_str = new StringBuilder();
        _sql_str.AppendLine("UPDATE	GIFT_INSTANCES                            ");
        _sql_str.AppendLine("SET	GIN_SPENT_POINTS = @pSpentPoints              ");
        _sql_str.AppendLine("WHERE GIN_GIFT_INSTANCE_ID = @pGiftInstance       ");

        Int32 _num_rows_updated;
        Currency _aux_currency1;

        using (SqlCommand _sql_cmd = new SqlCommand(_sql_str.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _sql_cmd.Parameters.Add("@pGiftInstance", SqlDbType.BigInt).Value = GiftInstanceId;
          _aux_currency1 = SpentPoints;
          _sql_cmd.Parameters.Add("@pSpentPoints", SqlDbType.Money).Value = _aux_currency1.SqlMoney;

          _num_rows_updated = _sql_cmd.ExecuteNonQuery();
        }

        // As with the status update, a count other than one is only logged, and false means an
        // exception.
        if (_num_rows_updated != 1)
        {
          Log.Error("UpdateSpentPointsGiftInstance:: Could not update GiftInstance spent points");
        }

        return true;
      }
      catch (Exception _ex)
      {
        Log.Error("UpdateSpentPointsGiftInstance:: Could not update GiftInstance spent points");
        Log.Exception(_ex);
      }

      return false;
    } // DB_UpdateSpentPointsGiftInstance

    /// <summary>
    /// Updates the status of the earned gift instance of an account with the given unique id
    /// </summary>
    /// <param name="UniqueId"></param>
    /// <param name="AccountId"></param>
    /// <param name="status"></param>
    /// <param name="SqlTrx"></param>
    /// <returns></returns>
    public static Boolean DB_GiftInstanceStatusByUniqueIdAccountId(Int64 UniqueId,
                                                            Int64 AccountId,
                                                            GIFT_REQUEST_STATUS status,
                                                            SqlTransaction SqlTrx)
    {
      // Moves only an EARNED instance of this account whose GIN_DATA_01 equals the unique id to
      // the given status. Zero or several matches are logged but still return true, and false
      // means an exception.
      StringBuilder _sb;
      Int32 _num_rows_updated;

      try
      {
        _sb = new StringBuilder();
        _sb.AppendLine("UPDATE	GIFT_INSTANCES                    ");
        _sb.AppendLine("SET	GIN_REQUEST_STATUS = @pNewStatus      ");
        _sb.AppendLine("WHERE GIN_DATA_01 = @pUniqueId            ");
        _sb.AppendLine("  AND GIN_REQUEST_STATUS = @pStatusEarned ");
        _sb.AppendLine("  AND GIN_ACCOUNT_ID = @pAccountId        ");

        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _sql_cmd.Parameters.Add("@pNewStatus", SqlDbType.Int).Value = status;
          _sql_cmd.Parameters.Add("@pStatusEarned", SqlDbType.Int).Value = GIFT_REQUEST_STATUS.EARNED;
          _sql_cmd.Parameters.Add("@pUniqueId", SqlDbType.BigInt).Value = UniqueId;
          _sql_cmd.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = AccountId;

          _num_rows_updated = _sql_cmd.ExecuteNonQuery();
        }

        if (_num_rows_updated != 1)
        {
          Log.Error("CancelGiftInstanceByUniqueIdAccountId:: Could not update GiftInstance status");
        }

        return true;
      }
      catch (Exception _ex)
      {
        Log.Error("CancelGiftInstanceByUniqueIdAccountId:: Could not update GiftInstance status");
        Log.Exception(_ex);
      }

      return false;
    } // DB_GiftInstanceStatusByUniqueIdAccountId

    /// <summary>
    /// Get the cancellable gift for account given
    /// </summary>
    /// <param name="accountId">AccountId of the customer</param>
    /// <param name="dbTrx">database transactions</param>
    /// <returns>Return the datatable with gifts</returns>
    public static DataTable GetCancellableGift(Int64 accountId, SqlTransaction dbTrx)
    {
      StringBuilder _sb;
      DataTable _dataTable = new DataTable();
      // Same cancel window as CancelInstance; with 0 the filter GIN_REQUESTED >= now keeps
      // practically no rows.
      Int32 TimeToCancel = GeneralParam.GetInt32("Gifts", "TimeToCancel", 0);
      try
      {
        _sb = new StringBuilder();
        // Returns at most the three newest cancellable instances of the account. The first half
        // takes instances without a winning draw entry, marking GIFT_SOURCE 1 when GIN_DATA_01 is
        // positive and 0 otherwise. The second half takes winners of a played draw execution with
        // GIFT_SOURCE 3. Constant zero columns fill fields this query does not compute.
        _sb.AppendLine("  SELECT TOP 3  *                                                                                                     ");
        _sb.AppendLine("  FROM                                                                                                                ");
        _sb.AppendLine("   (  SELECT                                                                                                          ");
        _sb.AppendLine("             GIN_GIFT_ID                                                                                              ");
        _sb.AppendLine("           , GIN_GIFT_TYPE                                                                                            ");
        _sb.AppendLine("           , GIN_GIFT_NAME                                                                                            ");
        _sb.AppendLine("           , GIN_SPENT_POINTS                                                                                         ");
        _sb.AppendLine("           , GIN_CONVERSION_TO_NRC                                                                                    ");
        _sb.AppendLine("           , 0 GI_EXTERNAL_IDENTIFIER                                                                                 ");
        _sb.AppendLine("           , GIN_GIFT_INSTANCE_ID                                                                                     ");
        _sb.AppendLine("           , 0 GI_CURRENT_STOCK                                                                                       ");
        _sb.AppendLine("           , 0 GI_REQUEST_COUNTER                                                                                     ");
        _sb.AppendLine("           , 0 TOT_REQUESTED_ACC_DAY                                                                                  ");
        _sb.AppendLine("           , 0 TOT_REQUESTED_ACC_MONTH                                                                                ");
        _sb.AppendLine("           , 0 TOT_REQUESTED_GLOBAL_DAY                                                                               ");
        _sb.AppendLine("           , 0 TOT_REQUESTED_GLOBAL_MONTH                                                                             ");
        _sb.AppendLine("           , 0 GI_ACCOUNT_DAILY_LIMIT                                                                                 ");
        _sb.AppendLine("           , 0 GI_ACCOUNT_MONTHLY_LIMIT                                                                               ");
        _sb.AppendLine("           , 0 GI_GLOBAL_DAILY_LIMIT                                                                                  ");
        _sb.AppendLine("           , 0 GI_GLOBAL_MONTHLY_LIMIT                                                                                ");
        _sb.AppendLine("           , GIN_REQUESTED                                                                                            ");
        _sb.AppendLine("           , CASE WHEN GIN_DATA_01 > 0                                                                                ");
        _sb.AppendLine("                  THEN 1 -- Promotion                                                                                 ");
        _sb.AppendLine("                  ELSE 0 -- Catalog                                                                                   ");
        _sb.AppendLine("             END AS GIFT_SOURCE                                                                                       ");
        _sb.AppendLine("      FROM   GIFT_INSTANCES                                                                                           ");
        // The join condition includes DEE_IS_WINNER, so only a winning entry excludes a row
        // through the IS NULL filter below; the DRAWS_EXECUTIONS join does not affect this half.
        _sb.AppendLine("      LEFT JOIN DRAWS_EXECUTIONS_ENTRIES ON DEE_GIFT_INSTANCE_ID = GIN_GIFT_INSTANCE_ID                               ");
        _sb.AppendLine("                                            AND DEE_IS_WINNER = 1                                                     ");
        _sb.AppendLine("      LEFT JOIN DRAWS_EXECUTIONS ON DE_ID = DEE_DRAW_EXECUTIONS_ID                                                    ");
        _sb.AppendLine("                              AND DE_STATUS = @pDrawExecutionStatus                                                   ");
        _sb.AppendLine("     WHERE   GIN_EXPIRATION > GETDATE()                                                                               ");
        // Pending objects and services qualify. Delivered non-redeemable and redeemable gifts
        // qualify in TITO mode only when the request operation's ticket has status 0, and
        // otherwise only when they carry a promotion unique id. Fun credits join when that feature
        // is enabled.
        _sb.AppendLine("       AND  ( ( GIN_REQUEST_STATUS  = @pStatusPending   AND GIN_GIFT_TYPE IN (@pGiftTypeObject, @pGiftTypeServices) ) ");
        _sb.AppendLine("          OR  ( GIN_REQUEST_STATUS  = @pStatusDelivered AND GIN_GIFT_TYPE IN (@pGiftTypeNRC, @pGiftTypeRC)            ");
        if (TITO.Utils.IsTitoMode())
        {
          _sb.AppendLine("               AND (SELECT TOP 1 TI_STATUS  FROM TICKETS WITH (INDEX (IX_ti_transaction_id_terminal_id_validation_number)) WHERE TI_TRANSACTION_ID = GIN_OPER_REQUEST_ID) = 0   ");
        }
        else
        {
          _sb.AppendLine("               AND GIN_DATA_01 > 0                                                                                  ");
        }
        _sb.AppendLine("               )                                                                                                      ");
        if (FeatureFunPlays.IsFeatureFunPlaysEnabled())
        {
        _sb.AppendLine("        OR ( GIN_REQUEST_STATUS  = @pStatusDelivered AND GIN_GIFT_TYPE IN (@GiftTypeFunCredits) )                   ");
        }
        _sb.AppendLine("            )                                                                                                         ");
        _sb.AppendLine("       AND   ( GIN_ACCOUNT_ID = @pAccountId )                                                                         ");
        _sb.AppendLine("       AND   GIN_REQUESTED  >= DATEADD(MI, -(@pCancelableMinutes), GETDATE())                                         ");
        _sb.AppendLine("       AND dee_gift_instance_id IS NULL                                                                               ");
        _sb.AppendLine("    UNION                                                                                                             ");
        _sb.AppendLine("      SELECT                                                                                                          ");
        _sb.AppendLine("             GIN_GIFT_ID                                                                                              ");
        _sb.AppendLine("           , GIN_GIFT_TYPE                                                                                            ");
        _sb.AppendLine("           , GIN_GIFT_NAME                                                                                            ");
        _sb.AppendLine("           , GIN_SPENT_POINTS                                                                                         ");
        _sb.AppendLine("           , GIN_CONVERSION_TO_NRC                                                                                    ");
        _sb.AppendLine("           , 0 GI_DRAW_ID                                                                                             ");
        _sb.AppendLine("           , GIN_GIFT_INSTANCE_ID                                                                                     ");
        _sb.AppendLine("           , 0 GI_CURRENT_STOCK                                                                                       ");
        _sb.AppendLine("           , 0 GI_REQUEST_COUNTER                                                                                     ");
        _sb.AppendLine("           , 0 TOT_REQUESTED_ACC_DAY                                                                                  ");
        _sb.AppendLine("           , 0 TOT_REQUESTED_ACC_MONTH                                                                                ");
        _sb.AppendLine("           , 0 TOT_REQUESTED_GLOBAL_DAY                                                                               ");
        _sb.AppendLine("           , 0 TOT_REQUESTED_GLOBAL_MONTH                                                                             ");
        _sb.AppendLine("           , 0 GI_ACCOUNT_DAILY_LIMIT                                                                                 ");
        _sb.AppendLine("           , 0 GI_ACCOUNT_MONTHLY_LIMIT                                                                               ");
        _sb.AppendLine("           , 0 GI_GLOBAL_DAILY_LIMIT                                                                                  ");
        _sb.AppendLine("           , 0 GI_GLOBAL_MONTHLY_LIMIT                                                                                ");
        _sb.AppendLine("           , GIN_REQUESTED                                                                                            ");
        _sb.AppendLine("           , 3 AS GIFT_SOURCE -- DrawingExecution                                                                     ");
        _sb.AppendLine("      FROM   GIFT_INSTANCES                                                                                           ");
        // Inner joins keep only winners of an execution whose status is Played.
        _sb.AppendLine("      INNER JOIN DRAWS_EXECUTIONS_ENTRIES ON DEE_GIFT_INSTANCE_ID = GIN_GIFT_INSTANCE_ID                              ");
        _sb.AppendLine("                                             AND DEE_IS_WINNER = 1                                                    ");
        _sb.AppendLine("      INNER JOIN DRAWS_EXECUTIONS ON DE_ID = DEE_DRAW_EXECUTIONS_ID                                                   ");
        _sb.AppendLine("                              AND DE_STATUS = @pDrawExecutionStatus                                                   ");
        _sb.AppendLine("     WHERE   GIN_EXPIRATION > GETDATE()                                                                               ");
        _sb.AppendLine("       AND  ( ( GIN_REQUEST_STATUS  = @pStatusPending   AND GIN_GIFT_TYPE IN (@pGiftTypeObject, @pGiftTypeServices) ) ");
        _sb.AppendLine("              OR  ( GIN_REQUEST_STATUS  = @pStatusDelivered AND GIN_GIFT_TYPE IN (@pGiftTypeNRC, @pGiftTypeRC)        ");
        if (TITO.Utils.IsTitoMode())
        {
          _sb.AppendLine("               AND (SELECT TOP 1 TI_STATUS  FROM TICKETS WITH (INDEX (IX_ti_transaction_id_terminal_id_validation_number)) WHERE TI_TRANSACTION_ID = GIN_OPER_REQUEST_ID) = 0   ");
        }
        else
        {
          _sb.AppendLine("               AND GIN_DATA_01 > 0                                                                                  ");
        }
        _sb.AppendLine("               )                                                                                                      ");
        if (FeatureFunPlays.IsFeatureFunPlaysEnabled())
        {
          _sb.AppendLine("        OR ( GIN_REQUEST_STATUS  = @pStatusDelivered AND GIN_GIFT_TYPE IN (@GiftTypeFunCredits) )                   ");
        }
        _sb.AppendLine("            )                                                                                                         ");
        _sb.AppendLine("       AND   ( GIN_ACCOUNT_ID = @pAccountId )                                                                         ");
        _sb.AppendLine("       AND   GIN_REQUESTED  >= DATEADD(MI, -(@pCancelableMinutes), GETDATE())                                         ");
        _sb.AppendLine("  ) AS GIFTS                                                                                                          ");
        // Newest first, so TOP 3 keeps the latest requests; any error returns an empty table.
        _sb.AppendLine("  ORDER BY  GIN_REQUESTED DESC                                                                                        ");
        using (SqlCommand dbCommand = new SqlCommand(_sb.ToString(), dbTrx.Connection, dbTrx))
        {
          dbCommand.Parameters.Add("@pStatusPending", SqlDbType.Int).Value = GIFT_REQUEST_STATUS.PENDING;
          dbCommand.Parameters.Add("@pStatusDelivered", SqlDbType.Int).Value = GIFT_REQUEST_STATUS.DELIVERED;
          dbCommand.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = accountId;
          dbCommand.Parameters.Add("@pGiftTypeObject", SqlDbType.Int).Value = GIFT_TYPE.OBJECT;
          dbCommand.Parameters.Add("@pGiftTypeNRC", SqlDbType.Int).Value = (Int32)GIFT_TYPE.NOT_REDEEMABLE;
          dbCommand.Parameters.Add("@pGiftTypeRC", SqlDbType.Int).Value = GIFT_TYPE.REDEEMABLE;
          dbCommand.Parameters.Add("@pGiftTypeServices", SqlDbType.Int).Value = GIFT_TYPE.SERVICES;
          dbCommand.Parameters.Add("@GiftTypeFunCredits", SqlDbType.Int).Value = GIFT_TYPE.FUNCREDIT;
          dbCommand.Parameters.Add("@pCancelableMinutes", SqlDbType.Int).Value = TimeToCancel;
          dbCommand.Parameters.Add("@pDrawExecutionStatus", SqlDbType.Int).Value = Bralavia.Constants.Legacy.ElectronicDrawing.ExecutionDrawStatus.Played;
          using (SqlDataReader dbReader = dbCommand.ExecuteReader())
          {
            _dataTable.Load(dbReader);
          }
        }
      }
      catch
      {
        _dataTable = new DataTable();
      }
      return _dataTable;
    }

    /// <summary>
    /// Gets Pending Gifts for the customer
    /// </summary>
    /// <param name="AccountId">Account Id</param>
    /// <param name="Trx">SqlTransaction</param>
    /// <returns>DataTable with the gifts list</returns>
    public static DataTable GetPendingGifts(Int64 AccountId, SqlTransaction Trx, Boolean fromApi = false)
    {
      // Lists the account's unexpired pending objects and services. When fromApi is false it adds
      // delivered non-redeemable and redeemable gifts under the same TITO or promotion rule as
      // GetCancellableGift. The inner join to CASHIER_VOUCHERS gives one row per voucher of the
      // request operation and drops instances with none. fromApi adds the request operation and
      // expiration columns. Errors return an empty table.
      StringBuilder _sb;

      DataTable _dataTable = new DataTable();

      try
      {
        _sb = new StringBuilder();
        _sb.AppendLine("  SELECT ");
        _sb.AppendLine("           GIN_GIFT_ID ");
        _sb.AppendLine("         , GIN_GIFT_TYPE ");
        _sb.AppendLine("         , GIN_GIFT_NAME ");
        _sb.AppendLine("         , GIN_SPENT_POINTS ");
        _sb.AppendLine("         , GIN_CONVERSION_TO_NRC ");
        _sb.AppendLine("         , 0 GI_EXTERNAL_IDENTIFIER ");
        _sb.AppendLine("         , GIN_GIFT_INSTANCE_ID ");
        _sb.AppendLine("         , 0 GI_ACCOUNT_DAILY_LIMIT  ");
        _sb.AppendLine("         , 0 GI_ACCOUNT_MONTHLY_LIMIT");
        _sb.AppendLine("         , 0 GI_GLOBAL_DAILY_LIMIT   ");
        _sb.AppendLine("         , 0 GI_GLOBAL_MONTHLY_LIMIT ");
        _sb.AppendLine("         , GIFTS.GI_DESCRIPTION ");
        _sb.AppendLine("         , GIFTS.GI_SMALL_RESOURCE_ID ");
        _sb.AppendLine("         , GIFTS.GI_LARGE_RESOURCE_ID ");
        _sb.AppendLine("         , GIFT_INSTANCES.GIN_REQUESTED ");
        _sb.AppendLine("         , GIFT_INSTANCES.GIN_NUM_ITEMS ");
        _sb.AppendLine("         , CASHIER_VOUCHERS.CV_HTML AS VOUCHER ");
        if (fromApi)
        {
          _sb.AppendLine("         , GIN_OPER_REQUEST_ID ");
          _sb.AppendLine("         , GIN_EXPIRATION ");
        }
        _sb.AppendLine("    FROM   GIFT_INSTANCES  ");
        _sb.AppendLine("    INNER JOIN   GIFTS ON  GIFT_INSTANCES.GIN_GIFT_ID = GIFTS.GI_GIFT_ID ");
        _sb.AppendLine("    INNER JOIN   CASHIER_VOUCHERS ON  GIFT_INSTANCES.GIN_OPER_REQUEST_ID = CASHIER_VOUCHERS.CV_OPERATION_ID ");
        _sb.AppendLine("   WHERE   GIN_EXPIRATION > GETDATE() ");
        _sb.AppendLine("     AND  ( ( GIN_REQUEST_STATUS  = @pStatusPending AND GIN_GIFT_TYPE IN (@pGiftTypeObject,@pGiftTypeServices) )");
        if (!fromApi)
        {
          _sb.AppendLine("            OR  ( GIN_REQUEST_STATUS  = @pStatusDelivered  AND GIN_GIFT_TYPE IN (@pGiftTypeNRC,@pGiftTypeRC) ");
          if (TITO.Utils.IsTitoMode()){
            _sb.AppendLine("               AND (SELECT TI_STATUS  FROM TICKETS WITH (INDEX (IX_ti_transaction_id_terminal_id_validation_number)) WHERE TI_TRANSACTION_ID = GIN_OPER_REQUEST_ID) = 0   ");
          }
          else
          {
            _sb.AppendLine("               AND GIN_DATA_01 > 0     ");
          }
          _sb.AppendLine("          )");
        }
        // Closes the status group opened above, before the account filter.
        _sb.AppendLine ( ")    AND   ( GIN_ACCOUNT_ID = @pAccountId ) ");
        _sb.AppendLine("ORDER BY   GIN_REQUESTED DESC ");
        using (SqlCommand _sql_command = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          _sql_command.Parameters.Add("@pStatusPending", SqlDbType.Int).Value = GIFT_REQUEST_STATUS.PENDING;
          _sql_command.Parameters.Add("@pStatusDelivered", SqlDbType.Int).Value = GIFT_REQUEST_STATUS.DELIVERED;
          _sql_command.Parameters.Add("@pStatusEarned", SqlDbType.Int).Value = GIFT_REQUEST_STATUS.EARNED;
          _sql_command.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = AccountId;
          _sql_command.Parameters.Add("@pGiftTypeObject", SqlDbType.Int).Value = (Int32)GIFT_TYPE.OBJECT;
          _sql_command.Parameters.Add("@pGiftTypeNRC", SqlDbType.Int).Value = (Int32)GIFT_TYPE.NOT_REDEEMABLE;
          _sql_command.Parameters.Add("@pGiftTypeRC", SqlDbType.Int).Value = (Int32)GIFT_TYPE.REDEEMABLE;
          _sql_command.Parameters.Add("@pGiftTypeServices", SqlDbType.Int).Value = GIFT_TYPE.SERVICES;
          // Create a SqlDataReader object to read the data.
          using (SqlDataReader _dataReader = _sql_command.ExecuteReader())
          {
            _dataTable.Load(_dataReader);
          }
        }
      }
      catch (Exception)
      {
        _dataTable = new DataTable();
      }
      // Return the DataTable object.
      return _dataTable;
    } // GetPendingGifts

    //------------------------------------------------------------------------------
    // PURPOSE: To cancel, if it is possible, a ticket of a gift promo delivered in Tito mode.
    //
    //  PARAMS:
    //      - INPUT: InstanceToCancel
    //               TerminalId
    //      - OUTPUT:
    //
    // RETURNS: TRUE: If the ticket was discarded.
    //          FALSE: Otherwise.
    //
    public static Boolean CancelGiftTicketPromo(GiftInstance InstanceToCancel, Int32 TerminalId)
    {
      // Discards the single ticket printed by the request operation, and outside TITO mode returns
      // false without doing anything. With PendingPrint.AllowToRedeem (default true) a re-printed
      // ticket also qualifies; otherwise only VALID ones do. Zero or several tickets, a failed
      // discard or an exception give false. The discard commits in its own transaction.
      List<Int64> _tickets_id_list;
      WELVOLIA.CommonA.Ticket _gift_ticket;
      Boolean _reprint_pending_allow_to_redeem;

      _reprint_pending_allow_to_redeem = GeneralParam.GetBoolean("TITO", "PendingPrint.AllowToRedeem", true);

      if (!TITO.Utils.IsTitoMode())
      {
        return false;
      }

      try
      {
        using (DB_TRX _trx = new DB_TRX())
        {
          if (!WELVOLIA.CommonA.Ticket.DB_GetTicketsFromOperation(InstanceToCancel.RequestOperationId, out _tickets_id_list, _trx.SqlTransaction))
          {
            return false;
          }

          if (_tickets_id_list.Count != 1)
          {
            return false;
          }

          _gift_ticket = WELVOLIA.CommonA.Ticket.LoadTicket(_tickets_id_list[0], _trx.SqlTransaction, false);

          if (_reprint_pending_allow_to_redeem)
          {
            if (_gift_ticket.Status != TITO_TICKET_STATUS.VALID &&
              _gift_ticket.Status != TITO_TICKET_STATUS.RE_PRINTED)
            {
              return false;
            }
          }
          else
          {
            if (_gift_ticket.Status != TITO_TICKET_STATUS.VALID)
            {
              return false;
            }
          }

          if (!WELVOLIA.CommonA.Ticket.Cashier_TicketDiscard(_gift_ticket, TerminalId, InstanceToCancel.m_account_id, _trx.SqlTransaction))
          {
            return false;
          }

          _trx.Commit();
        }

        return true;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);

        return false;
      }
    }

    #region Private Methods

    /// <summary>
    /// Runs only from the constructors, so the fields it skips, such as the status, the three
    /// timestamps and m_is_cashier, keep their default values.
    /// </summary>
    private void ClearGiftInstance()
    {
      m_voucher_number = null;

      m_gift_instance_id = 0;

      m_op_request_id = 0;
      m_op_delivery_id = 0;
      m_account_id = 0;

      m_card = null;
      m_gift = null;
      m_gift_id = 0;

      m_num_units = 0;
      m_spent_points = 0;
      m_not_redeemable_credits = 0;

      m_gift_ok = false;
      m_gift_delivered = false;

      m_external_identifier = 0;

      m_draw_number_points_price = 0;
      m_draw_numbers_available = 0;
      m_draw_max_points_to_spend = 0;
      m_draw_ticket = null;

      m_num_available = 0;

      m_promotion_id = 0;
      m_promotion_name = string.Empty;
    }

    /// <summary>
    /// Returns true when the site is not a multisite member. A member needs at least one WWP_STATUS
    /// row of type 1 and status 1 whose last message is under 180 seconds old, so one sent 200
    /// seconds ago does not count. A query error is logged and counts as not connected.
    /// </summary>
    private Boolean Get_IsMultisiteConnected(SqlTransaction SqlTrx)
    {
      if (GeneralParam.GetBoolean("Site", "MultiSiteMember", false))
      {
        Int32 _is_member = 0;
        try
        {
          StringBuilder _sb = new StringBuilder();
          _sb.AppendLine("SELECT   COUNT(*)");
          _sb.AppendLine("  FROM 	 WWP_STATUS");
          _sb.AppendLine(" WHERE 	 WWP_TYPE   = 1");
          _sb.AppendLine("   AND   WWP_STATUS = 1");
          _sb.AppendLine("   AND 	 DATEDIFF(SECOND, WWP_LAST_SENT_MSG, GETDATE()) < 180");

          using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
          {
            _is_member = (int)_cmd.ExecuteScalar();
          }
        }
        catch (Exception _ex)
        {
          Log.Exception(_ex);
        }

        if (_is_member <= 0)
        {
          return false;
        }
      }//if MultiSiteMember
      return true;
    }

    /// <summary>
    /// Raises the gift's counter by NumUnits. Objects raise the request counter only while stock is
    /// positive and the counter is below it, services raise it unconditionally, credit gifts raise
    /// the delivery counter, and draw numbers change nothing. Anything other than one updated row
    /// throws and aborts the request; for example, stock 10 with a counter of 10 updates nothing.
    /// </summary>
    private void Set_GiftyCounter(SqlTransaction SqlTrx)
    {
      string _gifty_cmd;

      if (m_gift.Type == GIFT_TYPE.OBJECT)
      {
        _gifty_cmd =
          "UPDATE   GIFTS                                           " +
          "   SET   GI_REQUEST_COUNTER = GI_REQUEST_COUNTER + @pNumUnits  " +
          " WHERE   GI_GIFT_ID = @GiftId                            " +
          "   AND   GI_CURRENT_STOCK > 0                            " +
          "   AND   GI_CURRENT_STOCK > GI_REQUEST_COUNTER       ";
      }
      else if (m_gift.Type == GIFT_TYPE.SERVICES)
      {
        _gifty_cmd =
          "UPDATE   GIFTS                                           " +
         "    SET   GI_REQUEST_COUNTER = GI_REQUEST_COUNTER + @pNumUnits  " +
         "  WHERE   GI_GIFT_ID = @GiftId                        ";
      }
      else if (m_gift.Type == GIFT_TYPE.NOT_REDEEMABLE || m_gift.Type == GIFT_TYPE.REDEEMABLE || m_gift.Type == GIFT_TYPE.FUNCREDIT)
      {
        _gifty_cmd =
          "UPDATE   GIFTS                                             " +
         "    SET   GI_DELIVERY_COUNTER = GI_DELIVERY_COUNTER + @pNumUnits  " +
         "  WHERE   GI_GIFT_ID = @GiftId                           ";
      }
      else
      {
        _gifty_cmd = "";
      }

      if (!String.IsNullOrEmpty(_gifty_cmd))
      {
        Int32 _num_rows_updated;
        using (SqlCommand _sql_command = new SqlCommand(_gifty_cmd, SqlTrx.Connection, SqlTrx))
        {
          _sql_command.Parameters.Add("@GiftId", SqlDbType.BigInt).Value = m_gift.GiftId;
          _sql_command.Parameters.Add("@pNumUnits", SqlDbType.Int).Value = NumUnits;

          _num_rows_updated = _sql_command.ExecuteNonQuery();
        }

        if (_num_rows_updated != 1)
        {
          throw new Exception("GiftInstance.Request. GIFT's stock or counters NOT updated.");
        }
      }
    } // Set_GiftyCounter

    /// <summary>
    /// Records the operation id, inserts the instance and then takes SpentPoints from the
    /// redemption-points bucket, throwing on either failure so that CommonRequest's catch returns
    /// false.
    /// </summary>
    private void CreateGiftInstance(Int64 OperationId,
                                    OperationCode OperationCode,
                                    SqlTransaction SqlTrx)
    {
      m_op_request_id = OperationId;
      if (!DB_GiftInstanceRequest(SqlTrx))
      {
        throw new Exception("GiftInstance.Request. DB_GiftInstanceRequest. Operation: " + OperationCode
                            + ", Operation Id: " + OperationId
                            + ", Card Id: " + m_card.AccountId
                            + ", Gift: " + m_gift.GiftId + "-" + m_gift.GiftName
                            + ", Points: " + SpentPoints.ToString(FORMAT_POINTS));
      }

      Int32 _num_rows_updated;
      SqlCommand _sql_command_acc;
      Currency _aux_currency1;

      UpdateCustomerBucketFromDraw(out _sql_command_acc, out _num_rows_updated, out _aux_currency1, SqlTrx);

      // Two rows are expected, because ExecuteNonQuery adds up the bucket update and the ACCOUNTS
      // touch that runs only after it. A bucket with 500 points and a cost of 900 matches no row,
      // gives 0 and throws; so does an account with no bucket row, even at zero cost.
      if (_num_rows_updated != 2)
      {
        String _msge = "GiftInstance.Request. ACCOUNT points + NRC not updated."
                               + "_num_rows_updated == " + _num_rows_updated
                               + "@PointsAmount == " + _aux_currency1.ToString()
                               + "@AccountId == " + m_card.AccountId
                               + "@pBucketId == " + Convert.ToInt32(Bralavia.Constants.Legacy.Buckets.BucketId.RedemptionPoints);
        Log.Error(_msge);

        throw new Exception(_msge);
      }
    } // CreateGiftInstance

    /// <summary>
    /// Sets the GiftId to each promotion record that is not a points promotion
    /// </summary>
    /// <param name="Promotions"></param>
    private void SetAccountPromotionGiftId(DataTable Promotions)
    {

      // The filter text becomes PM_PROMOGAME_ID > 1. Matching rows get the gift id in column
      // ordinal 29, which depends on the layout from CreateAccountPromotionTable.
      string _exp = string.Format("PM_PROMOGAME_ID > {0}", 1L);
      foreach (DataRow _fila in Promotions.Select(_exp))
      {
        _fila[29] = m_gift_id;
      }
    }

    /// <summary>
    /// Subtracts the spent points from the customer's redemption points bucket
    /// </summary>
    /// <param name="_sql_command_acc"></param>
    /// <param name="_num_rows_updated"></param>
    /// <param name="_aux_currency1"></param>
    /// <param name="SqlTrx"></param>
    private void UpdateCustomerBucketFromDraw(out SqlCommand _sql_command_acc,
                                                        out Int32 _num_rows_updated,
                                                        out Currency _aux_currency1,
                                                        SqlTransaction SqlTrx)
    {
      // The update succeeds only when the bucket holds at least the amount. The ACCOUNTS
      // statement, which sets a column to itself, runs only when the bucket row changed.
      // Exceptions are logged and leave the count at 0, and the out values give callers the count
      // and the amount for their own checks.
      String _update_query_account;

      _update_query_account = 
     " UPDATE   CUSTOMER_BUCKET" +
     "    SET   CBU_VALUE = CBU_VALUE - @PointsAmount" +
     "  WHERE   CBU_BUCKET_ID = @pBucketId" +
     "    AND   CBU_CUSTOMER_ID = @AccountId" +
     "    AND   CBU_VALUE >= @PointsAmount" +
     "                                                             " +
     " IF   @@ROWCOUNT = 1           " +
     "  BEGIN" +
     "                  UPDATE   ACCOUNTS" +
     "                     SET   AC_LAST_ACTIVITY = AC_LAST_ACTIVITY " +
     "                   WHERE   AC_ACCOUNT_ID = @AccountId" +
     "  END                       ";

      _num_rows_updated = 0;
      _sql_command_acc = null;
      // The amount passes through Currency to the Money parameter and is returned for the caller's
      // error text.
      _aux_currency1 = SpentPoints;

      try
      {
        using (_sql_command_acc = new SqlCommand(_update_query_account, SqlTrx.Connection, SqlTrx))
        {
          _sql_command_acc.Parameters.Add("@PointsAmount", SqlDbType.Money).Value = _aux_currency1.SqlMoney;          
          _sql_command_acc.Parameters.Add("@AccountId", SqlDbType.BigInt).Value = m_card.AccountId;
          _sql_command_acc.Parameters.Add("@pBucketId", SqlDbType.Int).Value = Convert.ToInt32(Bralavia.Constants.Legacy.Buckets.BucketId.RedemptionPoints);
          _num_rows_updated = _sql_command_acc.ExecuteNonQuery();
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }
    } // UpdateCustomerBucketFromDraw

    #endregion Private Methods
  }
}
