/*
 * Records handpay and TITO ticket events as LiveOperationDto rows, each stamped with the user,
 * cashier terminal and cashier session this object was built with. Each public Add wrapper picks a
 * private mapper, which serializes the source object to JSON and fills in reference ids and, for
 * most kinds, an XML creation tag. The wrapper then hands the DTO to a new LiveOperations inside
 * the caller's transaction. Every instance wrapper catches and logs exceptions and reports failure
 * as false, null or 0 instead of throwing. The static session helpers map a terminal or counter id
 * to its cashier terminal, rebuild a missing live-operation session from the open cashier session
 * when the main database is reachable, and save sessions in their own committed transaction.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using Bralavia.Logger;
using WELVOLIA.Common;
using static WELVOLIA.Common.Handpays;
using Bralavia.Database;
using Bralavia.CommonExtended;
using Bralavia.LPS;
using Bralavia.LPS.Domain;
using Bralavia.LPS.Domain.Dto;
using System.Linq;
using MultiPromos.Utils;
using Newtonsoft.Json;
using Bralavia.Logger.PerformanceLog;

namespace WELVOLIA.Common
{
  public class LiveOperation
  {
    private readonly int _userId;
    private readonly int _cashierTerminalId;
    private readonly long _cashierSessionId;

    /// <summary>
    /// Resolves the identity from the stored live-operation session, reading the id according to
    /// the terminal type found in the database. For a CASHIER type the id is a terminal id that
    /// gets mapped to its cashier terminal, and for COUNTER it is a counter id. Any other type
    /// takes the id as the cashier terminal id itself. Each path first makes sure a session row
    /// exists for the resolved cashier terminal.
    /// </summary>
    public LiveOperation(int cashierTerminalId, bool isEgmId = false)
    {
      // Without the local payment system installed, the three identity fields keep their default
      // of 0 and no database work is done.
      if (!LocalPaymentSystem.Installed)
      {
        return;
      }

      LiveOperationSessionDto liveOperationSession;
      
      // The type lookup and the session read share this one transaction, which is disposed here
      // without a Commit. Any session rebuild is saved in its own transaction by
      // DB_SaveLiveOperationsSessions.
      using (DB_TRX _db_trx = new DB_TRX(1, null))
      {
        TITO_TERMINAL_TYPE terminalType = GetTerminalTypeByTerminalId(cashierTerminalId, _db_trx.SqlTransaction);

        switch (terminalType)
        {
          case TITO_TERMINAL_TYPE.CASHIER:
            liveOperationSession = GetLiveOperationsSessionsByTerminalId(cashierTerminalId, _db_trx.SqlTransaction);
            break;
          case TITO_TERMINAL_TYPE.COUNTER:
            liveOperationSession = GetLiveOperationsSessionsByCountrId(cashierTerminalId, _db_trx.SqlTransaction);
            break;
          default:
            liveOperationSession = GetLiveOperationsSessionsByCashierTerminalId(cashierTerminalId, _db_trx.SqlTransaction);
            break;

        }
      }

      _userId = liveOperationSession.UserId;
      _cashierSessionId = liveOperationSession.CashierSessionId;
      _cashierTerminalId = liveOperationSession.CashierTerminalId;
    }

    /// <summary>
    /// Takes the identity directly, with no database access and no check that the local payment
    /// system is installed.
    /// </summary>
    public LiveOperation(int userId, int cashierTerminalId, long cashierSessionId)
    {
      _userId = userId;
      _cashierTerminalId = cashierTerminalId;
      _cashierSessionId = cashierSessionId;
    }

    #region LiveOperations Wrappers
    /// <summary>
    /// Maps the ticket as an OUTPUUT_TICKET operation, with its transaction id as OperationId and
    /// no voucher. Any exception from mapping or storing is logged with the ticket id and becomes
    /// false.
    /// </summary>
    public bool AddTicketLiveOperation(Ticket ticket, IDbTransaction dbTransaction)
    {
      try
      {
        return new LiveOperations().Add(MapTicket(ticket, dbTransaction), dbTransaction);
      }
      catch (Exception ex)
      {
        Log.Error(string.Format("AddTicketLiveOperation: TicketId: {0}", ticket.TicketID));
        Log.Exception(ex);
      }

      return false;
    }

    /// <summary>
    /// Same as above, but with the caller's sub-type, the voucher HTML in TxtData2 and the voucher
    /// id.
    /// </summary>
    public bool AddTicketLiveOperation(Ticket ticket, string voucherHtml, long voucherId, OperationSubType operationSubType,
      IDbTransaction dbTransaction)
    {
      try
      {
        return new LiveOperations().Add(MapTicket(ticket, voucherHtml, voucherId, operationSubType , dbTransaction), dbTransaction);
      }
      catch (Exception ex)
      {
        Log.Error(string.Format("AddTicketLiveOperation: TicketId: {0}", ticket.TicketID));
        Log.Exception(ex);
      }

      return false;
    }

    /// <summary>
    /// Adds the concept id as ReferenceId2 and tags the row with the cashier output concept
    /// creation tag.
    /// </summary>
    public bool AddTicketLiveOperation(Ticket ticket, long conceptId, OperationSubType operationSubType, string voucherHtml, long voucherId, IDbTransaction dbTransaction)
    {
      try
      {
        return new LiveOperations().Add(MapTicket(ticket, conceptId, operationSubType, voucherHtml, voucherId, dbTransaction), dbTransaction);
      }
      catch (Exception ex)
      {
        Log.Error(string.Format("AddTicketLiveOperation: TicketId: {0}", ticket.TicketID));
        Log.Exception(ex);
      }

      return false;
    }

    /// <summary>
    /// Tags the row CancelTicketFromEGM and leaves OperationId unset.
    /// </summary>
    public bool AddTicketLiveOperation(Ticket ticket, OperationSubType operationSubType, IDbTransaction dbTransaction)
    {
      try
      {
        return new LiveOperations().Add(MapTicket(ticket, operationSubType, dbTransaction), dbTransaction);
      }
      catch (Exception ex)
      {
        Log.Error(string.Format("AddTicketLiveOperation: TicketId: {0}", ticket.TicketID));
        Log.Exception(ex);
      }

      return false;
    }
    /// <summary>
    /// Stores the TCP client text in TxtData2 and the raw request in XmlData1, always under the
    /// OUTPUUT_TICKET sub-type.
    /// </summary>
    public bool AddTicketLiveOperation(Ticket ticket, string tcpClient, string request, IDbTransaction dbTransaction)
    {
      try
      {
        return new LiveOperations().Add(MapTicket(ticket, tcpClient, request, dbTransaction), dbTransaction);
      }
      catch (Exception ex)
      {
        Log.Error(string.Format("AddTicketLiveOperation: TicketId: {0}", ticket.TicketID));
        Log.Exception(ex);
      }

      return false;
    }

    /// <summary>
    /// Builds a Ticket from a status-change row, so a missing column or an unexpected column type
    /// ends here as false, with the row's TicketId in the log.
    /// </summary>
    public bool AddTicketLiveOperation(DataRow dataRow, OperationSubType operationSubType, IDbTransaction dbTransaction)
    {
      try
      {
        return new LiveOperations().Add(MapTicket(dataRow, operationSubType, dbTransaction), dbTransaction);
      }
      catch (Exception ex)
      {
        Log.Error(string.Format("AddTicketLiveOperation from Tito_ChangeTicketStatus: TicketId: {0}", dataRow["TicketId"]));
        Log.Exception(ex);
      }

      return false;
    }

    /// <summary>
    /// Stores the handpay under the given sub-type with no voucher: empty HTML and voucher id 0.
    /// </summary>
    public bool AddHandpayLiveOperation(HandPayCommon handPayCommon, OperationSubType operationSubType, IDbTransaction dbTransaction)
    {
      try
      {
        HandPayCommon _handPayCommon = handPayCommon;
        return new LiveOperations().Add(MapHandpay(_handPayCommon, dbTransaction, operationSubType, string.Empty, 0), dbTransaction);
      }
      catch (Exception ex)
      {
        Log.Error(string.Format("AddHandpayLiveOperation: HandpayId: {0}", handPayCommon.HandpayId));
        Log.Exception(ex);
      }

      return false;
    }

    /// <summary>
    /// Same as above, with sub-type NONE.
    /// </summary>
    public bool AddHandpayLiveOperation(HandPayCommon handPayCommon, IDbTransaction dbTransaction)
    {
      try
      {
        HandPayCommon _handPayCommon = handPayCommon;
        return new LiveOperations().Add(MapHandpay(_handPayCommon, dbTransaction, OperationSubType.NONE, string.Empty, 0), dbTransaction);
      }
      catch (Exception ex)
      {
        Log.Error(string.Format("AddHandpayLiveOperation: HandpayId: {0}", handPayCommon.HandpayId));
        Log.Exception(ex);
      }

      return false;
    }

    /// <summary>
    /// Same as above, with the voucher HTML and id supplied by the caller.
    /// </summary>
    public bool AddHandpayLiveOperation(HandPayCommon handPayCommon, OperationSubType operationSubType, string voucherHtml, long voucherId, IDbTransaction dbTransaction)
    {
      try
      {
        HandPayCommon _handPayCommon = handPayCommon;
        return new LiveOperations().Add(MapHandpay(_handPayCommon, dbTransaction, operationSubType, voucherHtml, voucherId), dbTransaction);
      }
      catch (Exception ex)
      {
        Log.Error(string.Format("AddHandpayLiveOperation: HandpayId: {0}", handPayCommon.HandpayId));
        Log.Exception(ex);
      }

      return false;
    }


    /// <summary>
    /// The mapper nulls CardData on the object it receives, which here is the result of Copy()
    /// rather than the argument itself. If Copy does not return a
    /// HandpayRegisterOrCancelParameters, the cast exception is logged and the method returns
    /// false.
    /// </summary>
    public bool AddHandpayLiveOperation(HandpayRegisterOrCancelParameters handpayRegisterOrCancelParameters, IDbTransaction dbTransaction, OperationSubType operationSubType, string voucherHtml, long voucherId)
    {
      try
      {
        var handpayRegisterOrCancelParametersCopy = (HandpayRegisterOrCancelParameters)handpayRegisterOrCancelParameters.Copy();
        return new LiveOperations().Add(MapHandpay(handpayRegisterOrCancelParametersCopy, dbTransaction, operationSubType, voucherHtml, voucherId),dbTransaction);
      }
      catch (Exception ex)
      {
        Log.Error(string.Format("AddHandpayLiveOperation: HandpayId: {0}", handpayRegisterOrCancelParameters.HandpayId));
        Log.Exception(ex);
      }

      return false;
    }

    /// <summary>
    /// Passes the condition text straight through to LiveOperations.GetByCondition and returns null
    /// on any exception, so a null result means failure rather than no matches.
    /// </summary>
    public List<LiveOperationDto> GetByCondition(string condition, IDbTransaction dbTransaction)
    {
      try
      {
        return new LiveOperations().GetByCondition(condition, dbTransaction);
      }
      catch (Exception ex)
      {
        Log.Error("Class: LiveOperation | Method: GetByCondition | Params: condition = " + condition);
        Log.Exception(ex);
      }

      return null;
    }

    /// <summary>
    /// Returns false both when the store reports no update and when it throws.
    /// </summary>
    public bool Update(LiveOperationDto liveOperationDto, IDbTransaction dbTransaction)
    {
      try
      {
        return new LiveOperations().Update(liveOperationDto, dbTransaction);
      }
      catch (Exception ex)
      {
        Log.Error("Class: LiveOperation | Method: Update | Params: liveOperationDto = " + liveOperationDto);
        Log.Exception(ex);
      }

      return false;
    }

    /// <summary>
    /// Returns 0 on failure, so a 0 cannot be told apart from a real id of 0.
    /// </summary>
    public long GetNextOperationId(IDbTransaction dbTransaction)
    {
      long result = 0;
      try
      {
        result = new LiveOperations().GetNextOperationId(dbTransaction);
      }
      catch (Exception ex)
      {
        Log.Error("Class: LiveOperation | Method: GetNextOperationId");
        Log.Exception(ex);
      }
      return result;
    }

    /// <summary>
    /// Looks up the operation id stored for this handpay and sub-type, or returns 0 on an
    /// exception.
    /// </summary>
    public long GetInsertedHandpayOperationId(long handpayId, OperationSubType operationSubType, IDbTransaction dbTransaction)
    {
      long result = 0;
      try
      {
        result = new LiveOperations().GetInsertedHandpayOperationId(handpayId, operationSubType, dbTransaction);
      }
      catch (Exception ex)
      {
        Log.Error("Class: LiveOperation | Method: GetInsertedHandpayOperationId");
        Log.Exception(ex);
      }

      return result;
    }

    /// <summary>
    /// Same lookup as above, keyed by the ticket's validation number.
    /// </summary>
    public long GetInsertedTicketOperationId(long validationNumber, OperationSubType operationSubType, IDbTransaction dbTransaction)
    {
      long result = 0;
      try
      {
        result = new LiveOperations().GetInsertedTicketOperationId(validationNumber, operationSubType, dbTransaction);
      }
      catch (Exception ex)
      {
        Log.Error("Class: LiveOperation | Method: GetInsertedTicketOperationId");
        Log.Exception(ex);
      }

      return result;

    }
    #endregion

    #region Mappers
    /// <summary>
    /// CurrentPlaySession is nulled on the handpay's card before serialization, so TxtData1 carries
    /// it as null; handPayCommon.Card must not be null. The handpay status number goes in
    /// ReferenceId2. The venue is looked up from the handpay's terminal in the caller's
    /// transaction, which must be a SqlTransaction or null for the cast to work.
    /// </summary>
    private LiveOperationDto MapHandpay(HandPayCommon handPayCommon, IDbTransaction dbTransaction, OperationSubType operationSubType, string voucherHtml, long voucherId)
    {
      handPayCommon.Card.CurrentPlaySession = null;

      var liveOperationDto = new LiveOperationDto
      {
        DateTime = handPayCommon.DateTime,
        VenueId = SharedFunctions.GetVenueID(handPayCommon.TerminalId, (SqlTransaction)dbTransaction),
        OperationType = Bralavia.LPS.OperationType.HANDPAY.ToString(),
        OperationSubType = operationSubType.ToString(),
        ReferenceId1 = handPayCommon.HandpayId,
        ReferenceId2 = (long)handPayCommon.Status,
        TxtData1 = SerializeObject(handPayCommon),
        TxtData2 = voucherHtml,
        UserId = _userId,
        CashierTerminalId = _cashierTerminalId,
        CashierSessionId = _cashierSessionId,
        VoucherId = voucherId
      };

      return liveOperationDto;
    }

    /// <summary>
    /// CardData is nulled first, so TxtData1 carries it as null. XmlData2 records how the ticket
    /// was created: with no TicketTito, or with one created on any terminal type other than
    /// COUNTER, the tag is CreateTicketFromCashierHandpayAsPayment. Only a TicketTito created on a
    /// COUNTER gets CreateTicketFromCountR. No ReferenceId2 is set here.
    /// </summary>
    private LiveOperationDto MapHandpay(HandpayRegisterOrCancelParameters handpayRegisterOrCancelParameters, IDbTransaction dbTransaction, OperationSubType operationSubType, string voucherHtml, long voucherId)
    {
      handpayRegisterOrCancelParameters.CardData = null;

      string xmlString = "";
      if (handpayRegisterOrCancelParameters.TicketTito == null)
      {
        xmlString = "<TicketCreation><CreateTicketFromCashierHandpayAsPayment/></TicketCreation>";
      }
      else
      {
        xmlString = handpayRegisterOrCancelParameters.TicketTito.CreatedTerminalType == (int)TITO_TERMINAL_TYPE.COUNTER ?
                                         "<TicketCreation><CreateTicketFromCountR/></TicketCreation>" :
                                         "<TicketCreation><CreateTicketFromCashierHandpayAsPayment/></TicketCreation>";
                          
      }
      var liveOperationDto = new LiveOperationDto
       {
         DateTime = handpayRegisterOrCancelParameters.HandpayDate,
         VenueId = SharedFunctions.GetVenueID(handpayRegisterOrCancelParameters.TerminalId, (SqlTransaction)dbTransaction),
         OperationType = Bralavia.LPS.OperationType.HANDPAY.ToString(),
         OperationSubType = operationSubType.ToString(),
         ReferenceId1 = handpayRegisterOrCancelParameters.HandpayId,
         TxtData1 = SerializeObject(handpayRegisterOrCancelParameters),
         TxtData2 = voucherHtml,
         XmlData2 = xmlString,
         UserId = _userId,
         CashierTerminalId = _cashierTerminalId,
         CashierSessionId = _cashierSessionId,
         VoucherId = voucherId
      };

      return liveOperationDto;
    }

    /// <summary>
    /// Plain ticket mapping: TITO type, OUTPUUT_TICKET sub-type, the validation number as
    /// ReferenceId1 and the transaction id as OperationId, with no XML tag and no voucher.
    /// </summary>
    private LiveOperationDto MapTicket(Ticket ticket, IDbTransaction dbTransaction)
    {
      var liveOperationDto = new LiveOperationDto
      {
        DateTime = ticket.CreatedDateTime,
        VenueId = SharedFunctions.GetVenueID(ticket.CreatedTerminalId, (SqlTransaction)dbTransaction),
        OperationType = Bralavia.LPS.OperationType.TITO.ToString(),
        OperationSubType = OperationSubType.OUTPUUT_TICKET.ToString(),
        ReferenceId1 = ticket.ValidationNumber,
        TxtData1 = SerializeObject(ticket),
        OperationId = ticket.TransactionId,
        UserId = _userId,
        CashierTerminalId = _cashierTerminalId,
        CashierSessionId = _cashierSessionId
      };

      return liveOperationDto;
    }

    /// <summary>
    /// Differs from the plain mapping only in the caller's sub-type, the voucher HTML in TxtData2
    /// and VoucherId.
    /// </summary>
    private LiveOperationDto MapTicket(Ticket ticket, string voucherHtml, long voucherId, OperationSubType operationSubType, IDbTransaction dbTransaction)
    {
      var liveOperationDto = new LiveOperationDto
      {
        DateTime = ticket.CreatedDateTime,
        VenueId = SharedFunctions.GetVenueID(ticket.CreatedTerminalId, (SqlTransaction)dbTransaction),
        OperationType = Bralavia.LPS.OperationType.TITO.ToString(),
        OperationSubType = operationSubType.ToString(),
        ReferenceId1 = ticket.ValidationNumber,
        TxtData2 = voucherHtml,
        TxtData1 = SerializeObject(ticket),
        OperationId = ticket.TransactionId,
        UserId = _userId,
        CashierTerminalId = _cashierTerminalId,
        CashierSessionId = _cashierSessionId,
        VoucherId = voucherId
      };

      return liveOperationDto;
    }

    /// <summary>
    /// Always uses the CreateTicketFromCashierOutputConcept tag, whatever terminal created the
    /// ticket.
    /// </summary>
    private LiveOperationDto MapTicket(Ticket ticket, long conceptId, OperationSubType operationSubType, string voucherHtml, long voucherId, IDbTransaction dbTransaction)
    {
      var liveOperationDto = new LiveOperationDto
      {
        DateTime = ticket.CreatedDateTime,
        VenueId = SharedFunctions.GetVenueID(ticket.CreatedTerminalId, (SqlTransaction)dbTransaction),
       OperationType = Bralavia.LPS.OperationType.TITO.ToString(),
       OperationSubType = operationSubType.ToString(),
       ReferenceId1 = ticket.ValidationNumber,
       ReferenceId2 = conceptId,
        TxtData2 = voucherHtml,
        TxtData1 = SerializeObject(ticket),
        OperationId = ticket.TransactionId,
        UserId = _userId,
        CashierTerminalId = _cashierTerminalId,
        CashierSessionId = _cashierSessionId,
        VoucherId = voucherId,
        XmlData2 = "<TicketCreation><CreateTicketFromCashierOutputConcept/></TicketCreation>"
        };

      return liveOperationDto;
    }



    /// <summary>
    /// OperationId is left at its default here, while the other ticket mappers copy TransactionId
    /// into it.
    /// </summary>
    private LiveOperationDto MapTicket(Ticket ticket, OperationSubType operationSubType, IDbTransaction dbTransaction)
    {
      var liveOperationDto = new LiveOperationDto
      {
        DateTime = ticket.CreatedDateTime,
        VenueId = SharedFunctions.GetVenueID(ticket.CreatedTerminalId, (SqlTransaction)dbTransaction),
        OperationType = Bralavia.LPS.OperationType.TITO.ToString(),
        OperationSubType = operationSubType.ToString(),
        ReferenceId1 = ticket.ValidationNumber,
        TxtData1 = SerializeObject(ticket),
        XmlData2 = "<TicketCreation><CancelTicketFromEGM/></TicketCreation>",
        UserId = _userId,
        CashierTerminalId = _cashierTerminalId,
        CashierSessionId = _cashierSessionId
      };

      return liveOperationDto;
    }

    /// <summary>
    /// For example, a ticket whose CreatedTerminalType equals (int)COUNTER gets
    /// CreateTicketFromCountR; any other type, cashier included, gets
    /// CreateTicketFromCashierHandpayAsPayment.
    /// </summary>
    private LiveOperationDto MapTicket(Ticket ticket, string tcpClient, string request, IDbTransaction dbTransaction)
    {
      var liveOperationDto = new LiveOperationDto
      {
        DateTime = ticket.CreatedDateTime,
        VenueId = SharedFunctions.GetVenueID(ticket.CreatedTerminalId, (SqlTransaction)dbTransaction),
        OperationType = Bralavia.LPS.OperationType.TITO.ToString(),
        OperationSubType = OperationSubType.OUTPUUT_TICKET.ToString(),
        ReferenceId1 = ticket.ValidationNumber,
        TxtData1 = SerializeObject(ticket),
        TxtData2 = tcpClient,
        XmlData1 = request,
        XmlData2 = ticket.CreatedTerminalType != (int)TITO_TERMINAL_TYPE.COUNTER ?
                                         "<TicketCreation><CreateTicketFromCashierHandpayAsPayment/></TicketCreation>" :
                                         "<TicketCreation><CreateTicketFromCountR/></TicketCreation>",
        UserId = _userId,
        CashierTerminalId = _cashierTerminalId,
        CashierSessionId = _cashierSessionId
      };

      return liveOperationDto;
    }

    /// <summary>
    /// The ticket rebuilt from the row has its CreatedDateTime set to the current database time.
    /// The DTO's DateTime is therefore the time of this call, not a time read from the row.
    /// </summary>
    private LiveOperationDto MapTicket(DataRow dataRow, OperationSubType operationSubType, IDbTransaction dbTransaction)
    {
      Ticket ticket = DataRowToTicket(dataRow);
      var ticketJson = JsonConvert.SerializeObject(ticket, new JsonSerializerSettings
      {
        ReferenceLoopHandling = ReferenceLoopHandling.Ignore
      });

      var liveOperationDto = new LiveOperationDto
      {
        DateTime = ticket.CreatedDateTime,
        VenueId = SharedFunctions.GetVenueID(ticket.CreatedTerminalId, (SqlTransaction)dbTransaction),
        OperationType = Bralavia.LPS.OperationType.TITO.ToString(),
        OperationSubType = operationSubType.ToString(),
        ReferenceId1 = ticket.ValidationNumber,
        TxtData1 = ticketJson,
        OperationId = ticket.TransactionId,
        UserId = _userId,
        CashierTerminalId = _cashierTerminalId,
        CashierSessionId = _cashierSessionId
      };

      return liveOperationDto;
    }

    /// <summary>
    /// Each column is copied only when it is not DBNull, otherwise the Ticket default stays. The
    /// unboxing casts need exact boxed types: long for TicketId and ValidationNumber, int for
    /// TerminalId, decimal for TicketAmount, and the enum's underlying type for NewStatus. A
    /// missing column throws.
    /// </summary>
    private static Ticket DataRowToTicket(DataRow dataRow)
    {
      var ticket = new Ticket();
      if(dataRow["TicketId"] != DBNull.Value) ticket.TicketID = (long)dataRow["TicketId"];
      if (dataRow["TerminalId"] != DBNull.Value)
      {
        // The row has a single terminal column, so it serves as both last-action and creating
        // terminal; the mapper uses the creating terminal for the venue lookup.
        ticket.LastActionTerminalID = (int)dataRow["TerminalId"];
        ticket.CreatedTerminalId = (int)dataRow["TerminalId"];
      }
      if (dataRow["ValidationNumber"] != DBNull.Value) ticket.ValidationNumber = (long)dataRow["ValidationNumber"];
      if (dataRow["NewStatus"] != DBNull.Value) ticket.Status = (TITO_TICKET_STATUS)dataRow["NewStatus"];
      if (dataRow["TicketAmount"] != DBNull.Value) ticket.Amount = (decimal)dataRow["TicketAmount"];
      if (dataRow["TicketExpiration"] != DBNull.Value) ticket.ExpirationDateTime = (DateTime)dataRow["TicketExpiration"];

      ticket.CreatedDateTime = WGDB.Now;

      return ticket;
    }

    /// <summary>
    /// With ReferenceLoopHandling.Ignore, Json.NET skips any property that refers back to an object
    /// already being written, instead of throwing on the loop.
    /// </summary>
    private string SerializeObject(object objectToSerialize)
    {
      return JsonConvert.SerializeObject(objectToSerialize, new JsonSerializerSettings
      {
        ReferenceLoopHandling = ReferenceLoopHandling.Ignore
      });
    }
    #endregion

    #region LiveOperationsSessions Wrappers
    /// <summary>
    /// Makes sure a session row exists for the cashier terminal, then reads it in the same
    /// transaction. If the row is missing and the main database is down, nothing is created, and
    /// the read gets whatever GetLiveOperationSession returns for a missing row.
    /// </summary>
    public static LiveOperationSessionDto GetLiveOperationsSessionsByCashierTerminalId(int cashierTerminalId, IDbTransaction dbTransaction)
    {
      LiveOperationSession liveOperationSession = new LiveOperationSession();

      EnsureExistsLiveOperationsSessions(cashierTerminalId, liveOperationSession, dbTransaction);

      return new LiveOperationSession().GetLiveOperationSession(cashierTerminalId, dbTransaction);
    }

    /// <summary>
    /// Maps an ordinary terminal id to its cashier terminal id, then follows the cashier-terminal
    /// path, which runs the existence check again.
    /// </summary>
    public static LiveOperationSessionDto GetLiveOperationsSessionsByTerminalId(int terminalId, IDbTransaction dbTransaction)
    {
      LiveOperationSession liveOperationSession = new LiveOperationSession();
      int cashierTerminalId = liveOperationSession.GetCashierTerminalIdFromTerminalId(terminalId, dbTransaction);

      EnsureExistsLiveOperationsSessions(cashierTerminalId, liveOperationSession, dbTransaction);

      return GetLiveOperationsSessionsByCashierTerminalId(cashierTerminalId, dbTransaction);
    }

    /// <summary>
    /// Same as above, for a counter id.
    /// </summary>
    public static LiveOperationSessionDto GetLiveOperationsSessionsByCountrId(int countrId, IDbTransaction dbTransaction)
    {
      LiveOperationSession liveOperationSession = new LiveOperationSession();
      int cashierTerminalId = liveOperationSession.GetCashierTerminalIdFromCountrId(countrId, dbTransaction);

      EnsureExistsLiveOperationsSessions(cashierTerminalId, liveOperationSession, dbTransaction);

      return GetLiveOperationsSessionsByCashierTerminalId(cashierTerminalId, dbTransaction);

    }

    /// <summary>
    /// Casts the stored type number straight to TITO_TERMINAL_TYPE; a number with no matching enum
    /// member still casts and falls into the constructor's default branch.
    /// </summary>
    public static TITO_TERMINAL_TYPE GetTerminalTypeByTerminalId(int terminalId, IDbTransaction dbTransaction)
    {

      LiveOperationSession liveOperationSession = new LiveOperationSession();

      return (TITO_TERMINAL_TYPE)liveOperationSession.GetTerminalTypeByTerminalId(terminalId, dbTransaction);
    }

    /// <summary>
    /// Does nothing unless the local payment system is installed, and the venue id is read before
    /// the transaction opens. The save is committed only when SetLiveOperationSession reports
    /// success; on failure the parameters are logged and the transaction is disposed without a
    /// commit.
    /// </summary>
    public static void DB_SaveLiveOperationsSessions(int TerminalId, int UserId, long SessionId)
    {
      using (PerformanceMeter _perf_meter = new PerformanceMeter("dbSaveLiveOperationsSessions"))
      {
        if (LocalPaymentSystem.Installed)
        {
          LiveOperationSession liveOperationSession = new LiveOperationSession();
          int venueId = Cashier.GetVenueIdFromCashierTerminal(TerminalId);

          using (DB_TRX db_trx = new DB_TRX(1, null))
          {
            if (!liveOperationSession.SetLiveOperationSession(TerminalId, UserId, SessionId, venueId, db_trx.SqlTransaction))
            {
              Log.Error(new StringBuilder()
              .AppendLine("DB_SaveLiveOperationsSessions:")
              .AppendLine($" - TerminalId: {TerminalId}\t\t")
              .AppendLine($" - UserId: {UserId}\t\t\t\t\t\t")
              .AppendLine($" - SessionId: {SessionId}\t\t\t")
              .AppendLine($" - VenueId: {venueId}\t\t\t\t\t")
              .ToString());

              return;
            }

            db_trx.Commit();
          }
        }
      }
    }

    /// <summary>
    /// Returns at once when a session row already exists. Otherwise, with the main database
    /// connected, it reads the terminal's open cashier session id in a separate transaction. It
    /// then saves a new session with user id 4 through DB_SaveLiveOperationsSessions, which commits
    /// on its own. Without that connection it only logs a warning.
    /// </summary>
    private static void EnsureExistsLiveOperationsSessions(int cashierTerminalId, LiveOperationSession liveOperationSession, IDbTransaction dbTransaction)
    {
      if (liveOperationSession.ExistsLiveOperationSession(cashierTerminalId, dbTransaction))
      {
        return;
      }

      if (WGDB.IsMainDatabaseConnected)
      {
        long cashierSessionId;

        using (DB_TRX db_trx = new DB_TRX(0, null))
        {
          cashierSessionId = liveOperationSession
                                    .GetOpenCashierSessionIdByCashierTerminalId(cashierTerminalId,
                                      db_trx.SqlTransaction);
        }

        DB_SaveLiveOperationsSessions(cashierTerminalId, 4, cashierSessionId);

        Log.Message(new StringBuilder()
            .Append("EnsureExistsLiveOperationsSessions :: ")
            .AppendLine($" LiveOperationSession for CashierTerminalId: {cashierTerminalId} ")
            .Append("has been rebuilt successfully.")
            .ToString());

      }
      else
      {
        Log.Warning(new StringBuilder()
            .Append("EnsureExistsLiveOperationsSessions :: ")
            .AppendLine($" LiveOperationSession not found for CashierTerminalId: {cashierTerminalId}.")
            .Append("And Main database connection is currently unavailable, when connection be recovered ")
            .Append("then LiveOperationSession will be rebuilt.")
            .ToString());
      }
    }

    #endregion

  }
}
