/*
 * Records customer entrances at reception and the visits they belong to, reading and writing SQL
 * tables through transactions. RecordEntry turns the reception data and the ticket into a
 * CustomerEntrance: it picks a payment method and invoice sequence, makes sure the customer
 * exists, then either attaches the entrance to the visit found for that date or creates a new
 * visit followed by its entrance. The static VenueId, set through SetVenueId, is the shared state
 * stamped on both existing and new visits. The other members read entrances, visits and cashier
 * movements back, cancel entrances, create automatic visits and answer reception settings
 * questions.
 */
#region Imports

using Newtonsoft.Json;
using System;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using Bralavia.Constants.Legacy;
using Bralavia.Customers.Application.BusinessLayer.Customers.Dtos;
using Bralavia.Customers.Application.Controllers;
using Bralavia.Customers.Application.Controllers.Interfaces;
using Bralavia.Database;
using Bralavia.Domain.BusinessLayer.Dtos;
using Bralavia.Enums;
using Bralavia.Logger;
using Bralavia.Vouchers.Application.Common.Enums.SharedDefinitions;
using Bralavia.Vouchers.Application.Common.Enums.VoucherBusinessLogic;
using Bralavia.Vouchers.Application.Common.VoucherBusinessLogic;
using Bralavia.Vouchers.Application.Entrances;
using Bralavia.Vouchers.Application.Enums.CommonDefinitions;
using Bralavia.Vouchers.Application.VoucherBusinessLogics;
using Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos;
using WELVOLIA.Common.Entrances.Entities.Persistence;
using WELVOLIA.Common.Entrances.Enums;
using WELVOLIA.Common.VoucherBusinessLogic.Factories;
using WELVOLIA.CommonA;
using WELVOLIA.CommonA.Utilities.Constants;
using Voucher = Bralavia.Vouchers.Application.VoucherBusinessLogics.Voucher;

#endregion

namespace WELVOLIA.Common.Entrances
{
  /// <summary>
  /// Static-only class; every member works on the supplied SqlTransaction or opens its own DB_TRX,
  /// so no instance is ever needed.
  /// </summary>
  public class Entrance
  {

    #region Constant

    /// <summary>
    /// Group key for the GeneralParam lookups of reception settings such as "Enabled",
    /// "BarcodeIdentification" and "VisitRegistered.AutomaticWithoutReception".
    /// </summary>
    public const String GP_RECEPTION_GROUP = "Reception";
    public const String GP_RECEPTION_MODE = "Mode";
    /// <summary>
    /// Average year length including the leap day, used to turn an age in days into years; 12000
    /// days / 365.25 = 32.85, truncated to 32 by the SByte cast.
    /// </summary>
    private const double DAYS_IN_YEAR = 365.25;
    /// <summary>
    /// Format of the agreement timestamp sent to Customers.UpdateAgreement: a 12-digit value with
    /// minute precision.
    /// </summary>
    public const String FORMTA_CUR_DATA_AGGRETMENT = "yyyyMMddHHmm";

    #endregion

    #region Properties

    /// <summary>
    /// Expression-bodied property: each access builds a new CustomersController with a fresh
    /// logger, so nothing is cached between calls.
    /// </summary>
    private static ICustomersController _customersController => new CustomersController(Log.GetLogger());

    #endregion

    #region Variable

    /// <summary>
    /// Process-wide static value shared by all callers; RecordEntry writes it to the existing visit
    /// through DB_UpdateVisits or to the new visit's VenueId.
    /// </summary>
    public static Int32 VenueId { get; set; }

    #endregion


    #region Public Methods

    /// <summary>
    /// RecordEntry
    /// </summary>
    /// <param name="AccountsReceptionInfo"></param>
    /// <param name="Ticket"></param>
    /// <param name="_entrance"></param>
    /// <param name="_trx"></param>
    /// <returns></returns>
    public static Boolean RecordEntry(AccountsReceptionDto AccountsReceptionInfo, TicketData Ticket, out CustomerEntrance _entrance, SqlTransaction _trx)
    {
      // Any failure is logged and rethrown, so the method never returns false; it either returns
      // true or throws.
      try
      {
        Int64 _accountId = AccountsReceptionInfo.AccountId;
        Int32 _documentType = AccountsReceptionInfo.DocumentType;
        String _documentNumber = AccountsReceptionInfo.Document;
        Decimal _priceDifference;
        _priceDifference = 0;

        // The visit found for the reception data's date decides the branch below: null leads to
        // creating a new visit.
        CustomerVisitDto _visit = new CustomerVisitDto();
        var controller = new CustomersController(Log.GetLogger());
        _visit = controller.CustomersBusinessLogic.GetVisitByDate(AccountsReceptionInfo, _trx);

        // Assigned before any call that can throw, which satisfies the out parameter on every path
        // that reaches the return.
        _entrance = new CustomerEntrance();
        _entrance.EntranceDate = WGDB.Now;
        _entrance.DocumentType = _documentType;
        _entrance.DocumentNumber = _documentNumber;
        // Cashier session, user and terminal come from the static CommonCashierInformation, so the
        // entrance is attributed to the cashier currently held there.
        _entrance.CashierSessionId = CommonCashierInformation.SessionId;
        _entrance.CashierUserId = CommonCashierInformation.UserId;
        _entrance.TerminalId = CommonCashierInformation.TerminalId;
        // Block reasons are null and descriptions empty, so every entrance written here is stored
        // as not blocked.
        _entrance.EntranceBlockDescription = String.Empty;
        _entrance.EntranceBlockReason = null;
        _entrance.EntranceBlockReason2 = null;
        _entrance.EntranceBlockDescription = String.Empty;
        _entrance.Remarks = String.Empty;

        // Ticket
        _entrance.TicketEntryId = Ticket.EntryId;
        _entrance.TicketPriceReal = Ticket.PriceReal;
        _entrance.TicketPricePaid = Ticket.PricePaid;

        _entrance.PriceDescription = Ticket.priceDescription;
        _entrance.AccountingPrice = Ticket.AccountingPrice;
        _entrance.InvoiceNumber = Ticket.InvoiceNumber;

        // TicketEntrance is the default sequence; OTHERS cases leave it untouched but never draw a
        // number from it.
        SequenceId _seq_id = SequenceId.TicketEntrance;
        // A paid ticket takes its payment method from the exchange's input type; a ticket with no
        // exchange result counts as OTHERS.
        if (Ticket.PricePaid > 0)
        {
          if (Ticket.ExchangeResult != null)
          {
            switch (Ticket.ExchangeResult.InType)
            {
              case CurrencyExchangeType.CASH:
                _entrance.PaymentMethod = ENUM_RECEPTION_PAYMENT_METHOD.CASH;
                _seq_id = SequenceId.TicketEntrance;
                break;

              case CurrencyExchangeType.CURRENCY:
                _entrance.PaymentMethod = ENUM_RECEPTION_PAYMENT_METHOD.CURRENCY;
                _seq_id = SequenceId.TicketEntranceCurrency;
                break;

              case CurrencyExchangeType.CARD:
                // Multi-day tickets count as credit, single-day as debit: ValidGamingDays 3 gives
                // CARD_CREDIT, 1 gives CARD_DEBIT.
                _entrance.PaymentMethod = Ticket.ValidGamingDays > 1 ? ENUM_RECEPTION_PAYMENT_METHOD.CARD_CREDIT : ENUM_RECEPTION_PAYMENT_METHOD.CARD_DEBIT;
                _seq_id = SequenceId.TicketEntranceReceptionCard;
                break;

              default:
                _entrance.PaymentMethod = ENUM_RECEPTION_PAYMENT_METHOD.OTHERS;
                break;
            }
          }
          else
          {
            _entrance.PaymentMethod = ENUM_RECEPTION_PAYMENT_METHOD.OTHERS;
          }
        }
        else
        {
          // A price paid of zero or less is still classified as card, with the same credit/debit
          // rule and the reception-card sequence.
          _entrance.PaymentMethod = Ticket.ValidGamingDays > 1 ? ENUM_RECEPTION_PAYMENT_METHOD.CARD_CREDIT : ENUM_RECEPTION_PAYMENT_METHOD.CARD_DEBIT;
          _seq_id = SequenceId.TicketEntranceReceptionCard;
        }

        Int64 _sequence;
        // A new invoice number is drawn only when the ticket carried none and the method is not
        // OTHERS; OTHERS entrances keep whatever invoice number the ticket had, possibly null.
        if (!_entrance.InvoiceNumber.HasValue && _entrance.PaymentMethod != ENUM_RECEPTION_PAYMENT_METHOD.OTHERS)
        {
          // A failed sequence read throws, is logged by the catch below and reaches the caller.
          if (!Sequences.GetValue(_trx, _seq_id, out _sequence))
          {
            throw new Exception("Error obtaining Sequence number for InvoiceNumber");
          }
          _entrance.InvoiceNumber = _sequence;
        }

        // Both prices must be set, since .Value on an empty nullable throws. Real 150 and paid 100
        // give 50; real 100 and paid 150 give -50, stored as 50 after Math.Abs, so the sign is not
        // kept.
        _priceDifference = _entrance.TicketPriceReal.Value - _entrance.TicketPricePaid.Value;

        _entrance.TicketPriceDiff = Math.Abs(_priceDifference);

        // Voucher
        _entrance.VoucherId = Ticket.VoucherId;
        _entrance.Coupon = Ticket.Coupon;
        _entrance.VoucherSeq = Ticket.Sequence;

        // Calculate Expiration Date
        _entrance.ExpirationDate = GetExpirationDate(Ticket.ValidGamingDays);

          // A failed existence check throws rather than being treated as "customer missing".
          ResponseDto<bool> ExistCustomer = controller.CustomersBusinessLogic.ExistCustomer(_accountId, _trx);

          if (!ExistCustomer.Success)
          {
            throw new InvalidOperationException("Entrance --> RecordEntry() --> ExistCustomer operation was not successful.");
          }

          // An unknown account is created from the reception data. A known account that has
          // accepted the agreement gets its agreement timestamp refreshed instead.
          if (!ExistCustomer.DataOut)
          {
            ResponseDto<long> CreateCustomer = controller.CustomersBusinessLogic.CreateCustomer(AccountsReceptionInfo, false, _trx);

            if (!CreateCustomer.Success)
            {
              throw new InvalidOperationException("Entrance --> RecordEntry() --> CreateCustomer operation was not successful.");
            }
          }
          else if (AccountsReceptionInfo.AceptedAgreement)
          {
            Customers.UpdateAgreement(AccountsReceptionInfo.AccountId, WGDB.Now.ToString(FORMTA_CUR_DATA_AGGRETMENT), _trx);
          }

          // The blacklist flags are copied as given; nothing here blocks the entrance when they
          // are set.
          _entrance.InBlackList = AccountsReceptionInfo.InBlackList;
        _entrance.OpAcknowledgedBlackList = AccountsReceptionInfo.OpAcknowledgedBlackList;

          // The entrance is attached to the found visit only when gaming hall mode is off; in
          // gaming hall mode a new visit is always created, even if one was found.
          if (_visit != null && !Misc.IsGamingHallModeEnabled())
          {
            // VisitId must be set before DB_InsertEntrance, which first calls UpdateEntrance for
            // that visit and then stores it as the row's foreign key.
            _entrance.VisitId = _visit.VisitId;

            if (!DB_InsertEntrance(_entrance, _trx))
            {
              throw new Exception("DB_InsertEntrance: Can't insert entrance");
            }

            //Update visit information for identification
            DB_UpdateVisits(_visit.VisitId, VenueId, _trx);
          }
          else
          {
            // The new visit takes a snapshot of the VIP flag, level, age and gender from the account's
            // personal data at entrance time.
            int venueId = VenueId;
            // Personal data is read within the same transaction; if it cannot be read the method
            // throws and no visit is written.
            CardData _card_data = new CardData();

            if (!CardData.DB_CardGetPersonalData(_accountId, _card_data, _trx))
            {
              throw new Exception("DB_CardGetPersonalData: Can't get account data");
            }

            // GamingDay is today's opening as an int in yyyyMMdd form. Age is 0 when no birth date
            // is stored (DateTime.MinValue); otherwise days since birth / 365.25, truncated.
            CustomerVisit _visit_aux = new CustomerVisit()
            {
              CustomerId = _accountId,
              GamingDay = int.Parse(Misc.TodayOpening().ToString("yyyyMMdd")),
              IsVip = _card_data.PlayerTracking.HolderIsVIP,
              Level = (Int16)_card_data.PlayerTracking.CardLevel,
              Age = _card_data.PlayerTracking.HolderBirthDate == DateTime.MinValue ? (SByte)0 : (SByte)((WGDB.Now - _card_data.PlayerTracking.HolderBirthDate).TotalDays / DAYS_IN_YEAR),
              Gender = (SByte)_card_data.PlayerTracking.HolderGender,
              VenueId = venueId
            };

            // CreateVisit inserts the visit first, then the entrance with the new VisitId; failure
            // of either step surfaces here as an exception.
            if (!CreateVisit(_visit_aux, _entrance, _trx))
            {
              throw new Exception("DB_InsertVisit: Can't insert visit");
            }
          }

        return true;
      }
      catch (Exception ex)
      {
        Log.Exception(ex);
        throw ex;
      }
    }

    /// <summary>
    /// Marks the visit's entrances from Date on as cancelled. It never throws: a failed update or
    /// an exception is logged where raised and returns false.
    /// </summary>
    public static Boolean RecordCancel(Int64 VisitId, DateTime Date, long UserId, long VoucherId, Int64? InvoiceNumber, SqlTransaction _trx)
    {
      try
      {
        if (!DB_CancelEntrance(VisitId, Date, UserId, VoucherId, InvoiceNumber, _trx))
        {
          return false;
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
    /// Returns price and payment data for the visit's entrance dated on or after Date, or null when
    /// none is found. Only the first row is read and the query has no ORDER BY, so with several
    /// matches the server picks which one.
    /// </summary>
    public static CustomerEntrance DB_GetEntrance(Int64 VisitId, DateTime Date, System.Data.SqlClient.SqlTransaction SqlTrx)
    {
      StringBuilder _sb;
      CustomerEntrance _entrance = null;

      _sb = new StringBuilder();

      _sb.AppendLine("  SELECT  CUE_TICKET_ENTRY_PRICE_REAL, ");
      _sb.AppendLine("          CUE_TICKET_ENTRY_PRICE_PAID, ");
      _sb.AppendLine("          CUE_TICKET_ENTRY_PRICE_DIFFERENCE, ");
      _sb.AppendLine("          CUE_PAYMENT_METHOD ");
      _sb.AppendLine("  FROM    CUSTOMER_ENTRANCES  ");
      _sb.AppendLine("  WHERE   CUE_VISIT_ID = @pVisitId  ");
      _sb.AppendLine("    AND   CUE_ENTRANCE_DATETIME >= @pDate  ");

      try
      {
        // Runs on the transaction's own connection, so it sees rows written earlier in the same
        // transaction.
        using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {

          _cmd.Parameters.Add("@pVisitId", SqlDbType.BigInt).Value = VisitId;
          _cmd.Parameters.Add("@pDate", SqlDbType.DateTime).Value = Date;

          using (SqlDataReader _reader = _cmd.ExecuteReader())
          {
            // A row whose real price is NULL is treated the same as no row, giving null.
            if (_reader.Read() && !_reader.IsDBNull(0))
            {
              _entrance = Entrance.BuildEntranceData(_reader);
            }
          }
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
        throw _ex;
      }

      return _entrance;
    }

    /// <summary>
    /// Convenience overload that opens its own DB_TRX for the read and disposes it; nothing is
    /// committed.
    /// </summary>
    public static CustomerEntrance DB_GetEntrance(Int64 VisitId, DateTime Date)
    {
      try
      {
        using (DB_TRX _db_trx = new DB_TRX())
        {
          return Entrance.DB_GetEntrance(VisitId, Date, _db_trx.SqlTransaction);
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
        throw _ex;
      }
    }

    /// <summary>
    /// Returns the type of the latest cashier movement linked through operation and voucher to the
    /// visit's entrance, or ENTRANCE when no such movement exists.
    /// </summary>
    public static CASHIER_MOVEMENT DB_GetEntranceCashierMovement(Int64 VisitId, System.Data.SqlClient.SqlTransaction SqlTrx)
    {
      StringBuilder _sb;
      CASHIER_MOVEMENT _entrance = CASHIER_MOVEMENT.ENTRANCE;

      _sb = new StringBuilder();

      _sb.AppendLine("  SELECT TOP(1) CM_TYPE ");
      _sb.AppendLine("  FROM CASHIER_MOVEMENTS ");
      _sb.AppendLine("  INNER JOIN ACCOUNT_OPERATIONS ON AO_OPERATION_ID = CM_OPERATION_ID ");
      _sb.AppendLine("  INNER JOIN CASHIER_VOUCHERS ON CV_OPERATION_ID = AO_OPERATION_ID ");
      _sb.AppendLine("  INNER JOIN CUSTOMER_ENTRANCES ON CUE_VOUCHER_ID = CV_VOUCHER_ID ");
      _sb.AppendLine("  WHERE CUE_VISIT_ID = @pVisitId  ORDER BY CM_DATE DESC");
      try
      {
        using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _cmd.Parameters.Add("@pVisitId", SqlDbType.BigInt).Value = VisitId;

          using (SqlDataReader _reader = _cmd.ExecuteReader())
          {
            if (_reader.Read() && !_reader.IsDBNull(0))
            {
              // The unboxing cast needs the column's stored type to match the enum's underlying
              // type.
              _entrance = (CASHIER_MOVEMENT)_reader["CM_TYPE"];
            }
          }
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
        throw _ex;
      }

      return _entrance;
    }

    /// <summary>
    /// Maps the four selected columns with direct casts, so a NULL in any of them throws
    /// InvalidCastException; only the real price is checked for NULL by the caller.
    /// </summary>
    private static CustomerEntrance BuildEntranceData(System.Data.SqlClient.SqlDataReader Reader)
    {
      CustomerEntrance _entrance;

      _entrance = new CustomerEntrance();

      _entrance.TicketPriceReal = (Decimal)Reader["CUE_TICKET_ENTRY_PRICE_REAL"];
      _entrance.TicketPricePaid = (Decimal)Reader["CUE_TICKET_ENTRY_PRICE_PAID"];
      _entrance.TicketPriceDiff = (Decimal)Reader["CUE_TICKET_ENTRY_PRICE_DIFFERENCE"];
      _entrance.PaymentMethod = (ENUM_RECEPTION_PAYMENT_METHOD)Reader["CUE_PAYMENT_METHOD"];

      return _entrance;
    }

    /// <summary>
    /// Loads one visit by id, or null when no row exists; errors are logged and rethrown.
    /// </summary>
    public static CustomerVisit DB_GetVisit(Int64 VisitId, System.Data.SqlClient.SqlTransaction SqlTrx)
    {
      StringBuilder _sb;
      CustomerVisit _visit = null;

      _sb = new StringBuilder();

      _sb.AppendLine("  SELECT  CUT_VISIT_ID, ");
      _sb.AppendLine("          CUT_GAMING_DAY, ");
      _sb.AppendLine("          CUT_CUSTOMER_ID, ");
      _sb.AppendLine("          CUT_LEVEL, ");
      _sb.AppendLine("          CUT_IS_VIP, ");
      _sb.AppendLine("          CUT_SITE_ID ");
      _sb.AppendLine("  FROM    CUSTOMER_VISITS  ");
      _sb.AppendLine("  WHERE   CUT_VISIT_ID = @pVisitId  ");

      try
      {
        using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {

          _cmd.Parameters.Add("@pVisitId", SqlDbType.BigInt).Value = VisitId;

          using (SqlDataReader _reader = _cmd.ExecuteReader())
          {
            if (_reader.Read() && !_reader.IsDBNull(0))
            {
              _visit = Entrance.BuildVisitData(_reader);
            }
          }
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
        throw _ex;
      }

      return _visit;
    }

    /// <summary>
    /// Opens its own DB_TRX for the read, then disposes it without committing.
    /// </summary>
    public static CustomerVisit DB_GetVisit(Int64 VisitId)
    {
      try
      {
        using (DB_TRX _db_trx = new DB_TRX())
        {
          return Entrance.DB_GetVisit(VisitId, _db_trx.SqlTransaction);
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
        throw _ex;
      }
    }

    /// <summary>
    /// Every column is cast directly, so each must be non-null and of the matching SQL type
    /// (bigint, int or bit).
    /// </summary>
    private static CustomerVisit BuildVisitData(System.Data.SqlClient.SqlDataReader Reader)
    {
      CustomerVisit _visit;

      _visit = new CustomerVisit();

      _visit.VisitId = (Int64)Reader["CUT_VISIT_ID"];
      _visit.GamingDay = (Int32)Reader["CUT_GAMING_DAY"];
      _visit.CustomerId = (Int64)Reader["CUT_CUSTOMER_ID"];
      _visit.Level = (Int32)Reader["CUT_LEVEL"];
      _visit.IsVip = (Boolean)Reader["CUT_IS_VIP"];
      _visit.SiteId = (Int32)Reader["CUT_SITE_ID"];

      return _visit;
    }

    /// <summary>
    /// First updates the visit through UpdateEntrance; if that fails nothing is inserted. Returns
    /// false instead of throwing on SQL errors, and RecordEntry turns that false into an exception.
    /// </summary>
    private static Boolean DB_InsertEntrance(CustomerEntrance EntranceInfo, System.Data.SqlClient.SqlTransaction SqlTrx)
    {
      if (!_customersController.CustomersBusinessLogic.UpdateEntrance(EntranceInfo.VisitId, SqlTrx))
      {
        return false;
      }

      StringBuilder _sql_sb = new StringBuilder();

      _sql_sb.AppendLine("  INSERT INTO   CUSTOMER_ENTRANCES                ");
      _sql_sb.AppendLine("              ( CUE_ENTRANCE_DATETIME             ");
      _sql_sb.AppendLine("              , CUE_VISIT_ID                      ");
      _sql_sb.AppendLine("              , CUE_CASHIER_SESSION_ID            ");
      _sql_sb.AppendLine("              , CUE_CASHIER_USER_ID               ");
      _sql_sb.AppendLine("              , CUE_CASHIER_TERMINAL_ID           ");
      _sql_sb.AppendLine("              , CUE_ENTRANCE_BLOCK_REASON         ");
      _sql_sb.AppendLine("              , CUE_ENTRANCE_BLOCK_REASON2        ");
      _sql_sb.AppendLine("              , CUE_ENTRANCE_BLOCK_DESCRIPTION    ");
      _sql_sb.AppendLine("              , CUE_REMARKS                       ");
      _sql_sb.AppendLine("              , CUE_TICKET_ENTRY_ID               ");
      _sql_sb.AppendLine("              , CUE_TICKET_ENTRY_PRICE_REAL       ");
      _sql_sb.AppendLine("              , CUE_DOCUMENT_TYPE                 ");
      _sql_sb.AppendLine("              , CUE_DOCUMENT_NUMBER               ");
      _sql_sb.AppendLine("              , CUE_VOUCHER_ID                    ");
      _sql_sb.AppendLine("              , CUE_COUPON                        ");
      _sql_sb.AppendLine("              , CUE_VOUCHER_SEQUENCE              ");
      _sql_sb.AppendLine("              , CUE_ENTRANCE_EXPIRATION           ");
      _sql_sb.AppendLine("              , CUE_TICKET_ENTRY_PRICE_PAID       ");
      _sql_sb.AppendLine("              , CUE_TICKET_ENTRY_PRICE_DIFFERENCE ");
      _sql_sb.AppendLine("              , CUT_INCLUDED_IN_BLACK_LIST        ");
      _sql_sb.AppendLine("              , CUT_OP_ACKNOWLEDGED_BLACK_LIST    ");
      _sql_sb.AppendLine("              , CUE_PRICE_DESCRIPTION             ");
      _sql_sb.AppendLine("              , CUE_ACCOUNTING_PRICE              ");
      _sql_sb.AppendLine("              , CUE_INVOICE_NUMBER                ");
      _sql_sb.AppendLine("              , CUE_PAYMENT_METHOD)               ");
      _sql_sb.AppendLine("      VALUES                                      ");
      _sql_sb.AppendLine("              ( @pEntranceDatetime                ");
      _sql_sb.AppendLine("              , @pVisitId                         ");
      _sql_sb.AppendLine("              , @pCashierSessionId                ");
      _sql_sb.AppendLine("              , @pCashierUserId                   ");
      _sql_sb.AppendLine("              , @pCashierTerminalId               ");
      _sql_sb.AppendLine("              , @pEntranceBlockReason             ");
      _sql_sb.AppendLine("              , @pEntranceBlockReason2            ");
      _sql_sb.AppendLine("              , @pEntranceBlockReasonDescription  ");
      _sql_sb.AppendLine("              , @pRemarks                         ");
      _sql_sb.AppendLine("              , @pTicketEntryId                   ");
      _sql_sb.AppendLine("              , @pTicketPriceReal                 ");
      _sql_sb.AppendLine("              , @pDocumentType                    ");
      _sql_sb.AppendLine("              , @pDocumentNumber                  ");
      _sql_sb.AppendLine("              , @pVoucherId                       ");
      _sql_sb.AppendLine("              , @pCoupon                          ");
      _sql_sb.AppendLine("              , @pVoucherSeq                      ");
      _sql_sb.AppendLine("              , @pEntranceExpiration              ");
      _sql_sb.AppendLine("              , @pTicketPricePaid                 ");
      _sql_sb.AppendLine("              , @pTicketPriceDifference\t          ");
      _sql_sb.AppendLine("              , @pIsInBlackList                   ");
      _sql_sb.AppendLine("              , @pHasReadBlackList                ");
      _sql_sb.AppendLine("              , @pPriceDescription                ");
      _sql_sb.AppendLine("              , @pAccountingPrice                 ");
      _sql_sb.AppendLine("              , @pInvoiceNumber                   ");
      _sql_sb.AppendLine("              , @pPaymentMethod  )                ");

      try
      {
        using (SqlCommand _sql_cmd = new SqlCommand(_sql_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _sql_cmd.Parameters.Add("@pEntranceDatetime", SqlDbType.DateTime).Value = EntranceInfo.EntranceDate;
          _sql_cmd.Parameters.Add("@pVisitId", SqlDbType.BigInt).Value = EntranceInfo.VisitId;

          // Each nullable value without a value is sent as DBNull so the column stores NULL.
          _sql_cmd.Parameters.Add("@pCashierSessionId", SqlDbType.BigInt).Value = EntranceInfo.CashierSessionId.HasValue ? (Object)EntranceInfo.CashierSessionId : DBNull.Value;
          _sql_cmd.Parameters.Add("@pCashierUserId", SqlDbType.BigInt).Value = EntranceInfo.CashierUserId.HasValue ? (Object)EntranceInfo.CashierUserId : DBNull.Value;
          _sql_cmd.Parameters.Add("@pCashierTerminalId", SqlDbType.BigInt).Value = EntranceInfo.TerminalId.HasValue ? (Object)EntranceInfo.TerminalId : DBNull.Value;
          _sql_cmd.Parameters.Add("@pEntranceBlockReason", SqlDbType.Int).Value = EntranceInfo.EntranceBlockReason.HasValue ? (Object)EntranceInfo.EntranceBlockReason : DBNull.Value;
          _sql_cmd.Parameters.Add("@pEntranceBlockReason2", SqlDbType.Int).Value = EntranceInfo.EntranceBlockReason2.HasValue ? (Object)EntranceInfo.EntranceBlockReason2 : DBNull.Value;
          // Sent as-is, with no DBNull mapping; RecordEntry sets both to empty strings, so they
          // are never null on that path.
          _sql_cmd.Parameters.Add("@pEntranceBlockReasonDescription", SqlDbType.VarChar).Value = EntranceInfo.EntranceBlockDescription;
          _sql_cmd.Parameters.Add("@pRemarks", SqlDbType.VarChar).Value = EntranceInfo.Remarks;

          _sql_cmd.Parameters.Add("@pTicketEntryId", SqlDbType.BigInt).Value = EntranceInfo.TicketEntryId.HasValue ? (Object)EntranceInfo.TicketEntryId : DBNull.Value;
          _sql_cmd.Parameters.Add("@pTicketPriceReal", SqlDbType.Decimal).Value = EntranceInfo.TicketPriceReal.HasValue ? (Object)EntranceInfo.TicketPriceReal : DBNull.Value;

          _sql_cmd.Parameters.Add("@pDocumentType", SqlDbType.Int).Value = EntranceInfo.DocumentType.HasValue ? (Object)EntranceInfo.DocumentType : DBNull.Value;
          _sql_cmd.Parameters.Add("@pDocumentNumber", SqlDbType.VarChar).Value = (Object)EntranceInfo.DocumentNumber ?? DBNull.Value;

          _sql_cmd.Parameters.Add("@pVoucherId", SqlDbType.BigInt).Value = EntranceInfo.VoucherId.HasValue ? (Object)EntranceInfo.VoucherId : DBNull.Value;
          _sql_cmd.Parameters.Add("@pCoupon", SqlDbType.VarChar).Value = (Object)EntranceInfo.Coupon ?? DBNull.Value;
          _sql_cmd.Parameters.Add("@pVoucherSeq", SqlDbType.BigInt).Value = EntranceInfo.VoucherSeq.HasValue ? (Object)EntranceInfo.VoucherSeq : DBNull.Value;
          

          _sql_cmd.Parameters.Add("@pTicketPricePaid", SqlDbType.Decimal).Value = EntranceInfo.TicketPricePaid.HasValue ? (Object)EntranceInfo.TicketPricePaid : DBNull.Value;
          _sql_cmd.Parameters.Add("@pTicketPriceDifference", SqlDbType.Decimal).Value = EntranceInfo.TicketPriceDiff.HasValue ? (Object)EntranceInfo.TicketPriceDiff : DBNull.Value;

          // The blacklist flag goes out as an Int while the acknowledgement goes out as a Bit.
          _sql_cmd.Parameters.Add("@pIsInBlackList", SqlDbType.Int).Value = EntranceInfo.InBlackList;
          _sql_cmd.Parameters.Add("@pHasReadBlackList", SqlDbType.Bit).Value = EntranceInfo.OpAcknowledgedBlackList;
          _sql_cmd.Parameters.Add("@pAccountingPrice", SqlDbType.Decimal).Value = EntranceInfo.AccountingPrice.HasValue ? (Object)EntranceInfo.AccountingPrice : DBNull.Value;
          _sql_cmd.Parameters.Add("@pInvoiceNumber", SqlDbType.BigInt).Value = EntranceInfo.InvoiceNumber.HasValue ? (Object)EntranceInfo.InvoiceNumber : DBNull.Value;
          _sql_cmd.Parameters.Add("@pPaymentMethod", SqlDbType.Int).Value = (Int32)EntranceInfo.PaymentMethod;

          // A null or empty description is stored as NULL, never as an empty string.
          if (String.IsNullOrEmpty(EntranceInfo.PriceDescription))
          {
            _sql_cmd.Parameters.Add("@pPriceDescription", SqlDbType.VarChar).Value = DBNull.Value;
          }
          else
          {
            _sql_cmd.Parameters.Add("@pPriceDescription", SqlDbType.VarChar).Value = EntranceInfo.PriceDescription;
          }

          // DateTime.MinValue marks "no expiration" and is stored as NULL, which also keeps an
          // out-of-range date away from SqlDbType.DateTime.
          if (EntranceInfo.ExpirationDate == DateTime.MinValue)
          {
            _sql_cmd.Parameters.Add("@pEntranceExpiration", SqlDbType.DateTime).Value = DBNull.Value;
          }
          else
          {
            _sql_cmd.Parameters.Add("@pEntranceExpiration", SqlDbType.DateTime).Value = EntranceInfo.ExpirationDate;
          }

          _sql_cmd.ExecuteNonQuery();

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
    /// Stamps the venue on one visit. Returns true even when no row matched; false only when an
    /// exception was logged.
    /// </summary>
    private static Boolean DB_UpdateVisits(long VisitID, int VenueIdUpdate, System.Data.SqlClient.SqlTransaction SqlTrx)
    {
      StringBuilder _sb;

      try
      {
        _sb = new StringBuilder();
        _sb.AppendLine(" UPDATE   CUSTOMER_VISITS   \t\t\t              ");
        _sb.AppendLine("    SET   CUT_VENUE_ID = @pVenueIdUpdate\t      ");
        _sb.AppendLine("  WHERE   CUT_VISIT_ID = @pVisitID\t            ");

        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _sql_cmd.Parameters.Add("@pVenueIdUpdate", SqlDbType.Int).Value = VenueIdUpdate;
          _sql_cmd.Parameters.Add("@pVisitID", SqlDbType.BigInt).Value = VisitID;

          _sql_cmd.ExecuteNonQuery();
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
    /// Cancels every uncancelled entrance of the visit dated on or after Date. Rows already
    /// cancelled are skipped, so a second call does not overwrite the first cancellation. The
    /// cancellation time is the server's current time, not Date. Returns true even when no row
    /// matched.
    /// </summary>
    private static Boolean DB_CancelEntrance(Int64 VisitId, DateTime Date, long UserId, long VoucherId, Int64? InvoiceNumber, System.Data.SqlClient.SqlTransaction SqlTrx)
    {
      StringBuilder _sb;

      try
      {
        _sb = new StringBuilder();
        _sb.AppendLine(" UPDATE   CUSTOMER_ENTRANCES\t\t\t   ");
        _sb.AppendLine("    SET   CUE_CANCELLATION_DATETIME = @pNow\t ");
        _sb.AppendLine("        , CUE_CANCELLATION_USER_ID = @pUserId ");
        _sb.AppendLine("        , CUE_CANCELLATION_VOUCHER_ID = @pVoucherId ");
        _sb.AppendLine("        , CUE_CANCELLATION_INVOICE_NUMBER = @pInvoiceNumber ");
        _sb.AppendLine("  WHERE   CUE_VISIT_ID = @pVisitId  ");
        _sb.AppendLine("    AND   CUE_ENTRANCE_DATETIME >= @pDate  ");
        _sb.AppendLine("    AND   CUE_CANCELLATION_DATETIME IS NULL  ");

        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {
          // WGDB.Now supplies the cancellation timestamp, so the caller's Date is used only as the
          // filter.
          _sql_cmd.Parameters.Add("@pNow", SqlDbType.DateTime).Value = WGDB.Now;
          _sql_cmd.Parameters.Add("@pUserId", SqlDbType.BigInt).Value = UserId;
          _sql_cmd.Parameters.Add("@pVoucherId", SqlDbType.BigInt).Value = VoucherId;
          _sql_cmd.Parameters.Add("@pVisitId", SqlDbType.BigInt).Value = VisitId;
          _sql_cmd.Parameters.Add("@pDate", SqlDbType.DateTime).Value = Date;

          _sql_cmd.Parameters.Add("@pInvoiceNumber", SqlDbType.BigInt).Value = InvoiceNumber.HasValue ? (Object)InvoiceNumber : DBNull.Value;
          _sql_cmd.ExecuteNonQuery();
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
    /// The order matters: the visit must be inserted first so its identity can become the
    /// entrance's VisitId. If the entrance insert fails, the inserted visit remains in the
    /// transaction for the caller to handle.
    /// </summary>
    private static Boolean CreateVisit(CustomerVisit VisitInfo, CustomerEntrance EntranceInfo, System.Data.SqlClient.SqlTransaction SqlTrx)
    {
      if (!DB_InsertVisit(VisitInfo, SqlTrx))
      {
        return false;
      }

      EntranceInfo.VisitId = VisitInfo.VisitId;
      if (!DB_InsertEntrance(EntranceInfo, SqlTrx))
      {
        return false;
      }

      return true;
    }

    /// <summary>
    /// With reception off ("Enabled" 0) and AutomaticWithoutReception 1, a visit is registered by
    /// stored procedure in its own committed transaction and true is returned. With reception on,
    /// the result is the stored procedure's check for today's visit. Reception off and automatic
    /// off gives false, as does a failed automatic insert.
    /// </summary>
    public static bool CreateVisitAutomatic(Int64 CustomerId, Int32 GamingDay, OperationType operation)
    {
      if (GeneralParam.GetInt32(GP_RECEPTION_GROUP, "Enabled") == 0 && GeneralParam.GetInt32(GP_RECEPTION_GROUP, "VisitRegistered.AutomaticWithoutReception") == 1)
      {
        // Commit is reached only after the stored procedure succeeds; on failure the method falls
        // through to the reception check below.
        using (DB_TRX _db_trx = new DB_TRX())
        {
          SqlTransaction _sql_trx = _db_trx.SqlTransaction;

          if (DB_InsertVisitAutomatic(CustomerId, GamingDay, _sql_trx))
          {
            _db_trx.Commit();
            return true;
          }
        }
      }

      if (GeneralParam.GetBoolean(GP_RECEPTION_GROUP, "Enabled"))
      {
        //The update is allowed if the customer has made an admission today
        return CheckTodayHasRegisteredVisit(CustomerId, operation);
      }
      return false;
    }

    // DB_InsertVisit

    private static Boolean DB_InsertVisit(CustomerVisit VisitInfo, System.Data.SqlClient.SqlTransaction SqlTrx)
    {
      StringBuilder _sql_sb;

      _sql_sb = new StringBuilder();
      _sql_sb.AppendLine("  DECLARE @SITEID       AS INT      ");
      _sql_sb.AppendLine("  SET @SITEID = (SELECT GP_KEY_VALUE FROM GENERAL_PARAMS WHERE GP_GROUP_KEY = 'Site' AND GP_SUBJECT_KEY = 'Identifier');      ");
      _sql_sb.AppendLine("  INSERT INTO  CUSTOMER_VISITS      ");
      _sql_sb.AppendLine("          ( CUT_GAMING_DAY          ");
      _sql_sb.AppendLine("          , CUT_CUSTOMER_ID         ");
      _sql_sb.AppendLine("          , CUT_LEVEL               ");
      _sql_sb.AppendLine("          , CUT_IS_VIP              ");
      _sql_sb.AppendLine("          , CUT_AGE                 ");
      _sql_sb.AppendLine("          , CUT_GENDER              ");
      _sql_sb.AppendLine("          , CUT_SITE_ID             ");
      _sql_sb.AppendLine("          , CUT_VENUE_ID)           ");
      _sql_sb.AppendLine("  VALUES                            ");
      _sql_sb.AppendLine("          ( @pGamingDay             ");
      _sql_sb.AppendLine("          , @pCustomerId            ");
      _sql_sb.AppendLine("          , @pLevel                 ");
      _sql_sb.AppendLine("          , @pIsVip                 ");
      _sql_sb.AppendLine("          , @pAge                   ");
      _sql_sb.AppendLine("          , @pGender                ");
      _sql_sb.AppendLine("          , @SITEID                 ");
      _sql_sb.AppendLine("          , @pVenueId )             ");
      _sql_sb.AppendLine("  SET @pOutputId = SCOPE_IDENTITY() ");

      try
      {
        using (SqlCommand _sql_cmd = new SqlCommand(_sql_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _sql_cmd.Parameters.Add("@pGamingDay", SqlDbType.Int).Value = VisitInfo.GamingDay;
          _sql_cmd.Parameters.Add("@pCustomerId", SqlDbType.BigInt).Value = VisitInfo.CustomerId;
          _sql_cmd.Parameters.Add("@pLevel", SqlDbType.Int).Value = VisitInfo.Level;
          _sql_cmd.Parameters.Add("@pIsVip", SqlDbType.Bit).Value = VisitInfo.IsVip;
          // Age goes out as TinyInt, so only values 0 to 255 fit.
          _sql_cmd.Parameters.Add("@pAge", SqlDbType.TinyInt).Value = VisitInfo.Age;
          _sql_cmd.Parameters.Add("@pGender", SqlDbType.Int).Value = VisitInfo.Gender;
          _sql_cmd.Parameters.Add("@pVenueId", SqlDbType.Int).Value = VisitInfo.VenueId;

          SqlParameter _param_id = _sql_cmd.Parameters.Add("@pOutputId", SqlDbType.BigInt, 8, "CUT_VISIT_ID");
          _param_id.Direction = ParameterDirection.Output;

          _sql_cmd.ExecuteNonQuery();

          // The generated identity is written back into VisitInfo, which is how CreateVisit learns
          // the new visit's id.
          VisitInfo.VisitId = (Int64)_param_id.Value;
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
    /// Registers an automatic visit through a stored procedure in the caller's transaction; false
    /// only when an exception was logged.
    /// </summary>
    private static bool DB_InsertVisitAutomatic(Int64 CustomerId, Int32 GamingDay, SqlTransaction SqlTrx)
    {
      var sb = new StringBuilder();
      sb.Append("SP_Reception_RegisterAutomaticVisit");
      try
      {
        using (var sqlCmd = new SqlCommand(sb.ToString(), SqlTrx.Connection, SqlTrx))
        {
          sqlCmd.CommandType = CommandType.StoredProcedure;

          sqlCmd.Parameters.Add("@pCustomerId", SqlDbType.BigInt).Value = CustomerId;
          sqlCmd.Parameters.Add("@pGamingDay", SqlDbType.Int).Value = GamingDay;

          sqlCmd.ExecuteNonQuery();
        }
      }
      catch (Exception ex)
      {
        Log.Exception(ex);
        return false;
      }

      return true;
    }

    /// <summary>
    /// Asks the stored procedure whether the customer has a registered visit for the gaming day and
    /// operation. A positive scalar means yes; errors, including a NULL scalar failing the Int32
    /// cast, are logged and give false.
    /// </summary>
    private static Boolean DB_CheckTodayHasRegisteredVisit(Int64 CustomerId, Int32 GamingDay, OperationType Operation, System.Data.SqlClient.SqlTransaction SqlTrx)
    {
      StringBuilder _sb;
      Boolean _result = false;
      _sb = new StringBuilder();

      _sb.Append("SP_Reception_CheckTodayHasRegisteredVisit");

      try
      {
        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _sql_cmd.CommandType = CommandType.StoredProcedure;
          _sql_cmd.Parameters.Add("@pCustomerId", SqlDbType.BigInt).Value = CustomerId;
          _sql_cmd.Parameters.Add("@pGamingDay", SqlDbType.Int).Value = GamingDay;
          _sql_cmd.Parameters.Add("@pOperation", SqlDbType.SmallInt).Value = (Int16)Operation;

          _result = ((Int32)_sql_cmd.ExecuteScalar() > 0);
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }
      return _result;
    }

    /// <summary>
    /// True when any visit row exists for the customer on today's gaming day, computed from today's
    /// opening as yyyyMMdd; any error is logged and gives false.
    /// </summary>
    public static Boolean CustomerHasVisitedToday(Int64 CustomerId)
    {
      try
      {
        using (DB_TRX trx = new DB_TRX())
        {
          StringBuilder _sql_sb = new StringBuilder();
          _sql_sb.AppendLine("SELECT TOP 1  CUT_VISIT_ID                    ");
          _sql_sb.AppendLine("  FROM        CUSTOMER_VISITS                 ");
          _sql_sb.AppendLine(" WHERE        CUT_CUSTOMER_ID = @pCustomerId  ");
          _sql_sb.AppendLine("   AND        CUT_GAMING_DAY  = @pGamingDay   ");

          using (SqlCommand _sql_cmd = new SqlCommand(_sql_sb.ToString(), trx.SqlTransaction.Connection, trx.SqlTransaction))
          {
            _sql_cmd.Parameters.Add("@pCustomerId", SqlDbType.BigInt).Value = CustomerId;

            _sql_cmd.Parameters.Add("@pGamingDay", SqlDbType.Int).Value = int.Parse(Misc.TodayOpening().ToString("yyyyMMdd"));

            using (SqlDataReader _reader = _sql_cmd.ExecuteReader())
            {
              if (_reader.Read())
              {
                return true;
              }
            }
          }
        }
      }
      catch (Exception ex)
      {
        Log.Exception(ex);
      }
      return false;
    }

    /// <summary>
    /// Derives today's gaming day from the opening time and runs the check in its own DB_TRX, which
    /// is disposed without a commit because the check only reads.
    /// </summary>
    public static Boolean CheckTodayHasRegisteredVisit(Int64 CustomerId, OperationType Operation)
    {
      Int32 _gamingDay = int.Parse(Misc.TodayOpening().ToString("yyyyMMdd"));
      Boolean _result = false;

      using (DB_TRX _db_trx = new DB_TRX())
      {
        SqlTransaction _sql_trx = _db_trx.SqlTransaction;
        _result = DB_CheckTodayHasRegisteredVisit(CustomerId, _gamingDay, Operation, _sql_trx);
      }

      return _result;
    }








    // Entrances

    // PURPOSE : Get Last Entrance Voucher
    //          
    //  PARAMS :
    //      - INPUT: 
    //          - VoucherId
    //      - OUTPUT : 
    //          - Voucher
    //
    // RETURNS :
    //      - void
    //

    public static void GetLastEntranceVoucher(Int64 VoucherId, out Voucher Voucher)
    {
      // Set before anything can throw, so the caller gets null if the layout or voucher cannot be
      // built.
      Voucher = null;

      try
      {
        DataTable _dt;

        using (DB_TRX _db_trx = new DB_TRX())
        {
          //Define Layout
          VoucherFactory voucherFactory = new VoucherFactory();
          // Builds the entrance voucher layout in preview mode inside the same transaction used to
          // read the stored voucher rows.
          VoucherDto voucherDto = voucherFactory.Create(PrintMode.Preview,CashierVoucherType.Entrance,_db_trx.SqlTransaction);

          //Create Voucher
          Voucher = new Bralavia.Vouchers.Application.VoucherBusinessLogics.Voucher(voucherDto, _db_trx.SqlTransaction);
          // The stored voucher fields below are written through this WELVOLIA.Common.Voucher
          // reference to the voucher just created.
          WELVOLIA.Common.Voucher _voucher_data = Voucher;

          _dt = WELVOLIA.CommonA.VoucherManager.GetVouchersFromId(VoucherSource.FROM_VOUCHER, VoucherId, _db_trx.SqlTransaction);
          if (_dt != null)
          {
            // Columns are read by position as id, HTML and sequence number; with several rows each
            // one overwrites the last, so the final row wins.
            foreach (DataRow _dr in _dt.Rows)
            {
              _voucher_data.VoucherId = (Int64)_dr[0];
              _voucher_data.VoucherHTML = (String)_dr[1];
              _voucher_data.VoucherSeqNumber = (Int64)_dr[2];
            }
          }
        }
      }
      catch (Exception _ex)
      {
        // Errors are only logged, so Voucher may be returned null or with only its layout filled.
        Log.Exception(_ex);
      }
    }  // GetLastEntranceVoucher


    /// <summary>
    /// Counts from today's opening time: 0 days gives today's opening, 1 gives the same time on the
    /// next day.
    /// </summary>
    public static DateTime GetExpirationDate(int ValidGamingDays)
    {
      return Misc.TodayOpening().AddDays(ValidGamingDays);
    }

    public static ENUM_RECEPTION_MODE GetReceptionMode()
    {
      return Misc.GetReceptionMode();
    }    // GetReceptionMode

    /// <summary>
    /// Writes the shared static VenueId used by all later RecordEntry calls in the process.
    /// </summary>
    public static void SetVenueId(int venueId)
    {
      VenueId = venueId;
    }

    /// <summary>
    /// Checks to see if the entrance printing with barcode option is enabled
    /// </summary>
    public static bool AllowVoucherReceptionBarcode()
    {
      // A missing "Enabled" setting defaults to false, which disables barcode printing.
      if (!GeneralParam.GetBoolean(GP_RECEPTION_GROUP, "Enabled", false))
      {
        return false;
      }

      ENUM_RECEPTION_MODE receptionMode = Entrance.GetReceptionMode();
      // True only in the ALL or VOLUNTARY reception modes and only when "BarcodeIdentification" is
      // also set.
      return (receptionMode == ENUM_RECEPTION_MODE.ALL || receptionMode == ENUM_RECEPTION_MODE.VOLUNTARY) && GeneralParam.GetBoolean(GP_RECEPTION_GROUP, "BarcodeIdentification");
    }
    #endregion

    #region PublicMethods

    /// <summary>
    /// A customer with no id, or with no row in CUSTOMER_VISITS, counts as new; any visit row means
    /// not new. Database errors are logged and also give true.
    /// </summary>
    public static Boolean IsNewCustomer(Int64? CustomerId)
    {
      StringBuilder _sql_sb;

      if (!CustomerId.HasValue)
      {
        return true;
      }

      _sql_sb = new StringBuilder();
      _sql_sb.AppendLine("  SELECT  TOP 1 CUT_CUSTOMER_ID                 ");
      _sql_sb.AppendLine("   FROM         CUSTOMER_VISITS                 ");
      _sql_sb.AppendLine("  WHERE         CUT_CUSTOMER_ID = @pCustomerId  ");

      try
      {
        using (DB_TRX _db_trx = new DB_TRX())
        {
          using (SqlCommand _cmd = new SqlCommand(_sql_sb.ToString(), _db_trx.SqlConnection, _db_trx.SqlTransaction))
          {
            _cmd.Parameters.Add("@pCustomerId", SqlDbType.BigInt).Value = CustomerId;

            using (SqlDataReader _reader = _cmd.ExecuteReader())
            {
              if (_reader.Read() && !_reader.IsDBNull(0))
              {
                return false;
              }
            }
          }
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return true;
    }

    #endregion
  }
}
