//------------------------------------------------------------------------------
// 
//   MODULE NAME: CollectionAudit.cs
// 
//   DESCRIPTION: Classes to manage the collection_audit table
//
//------------------------------------------------------------------------------

#region USING

using System;
using System.Text;
using System.Data.SqlClient;
using WELVOLIA.Common.TITO;
using Bralavia.Logger;
using System.Collections.Generic;
using System.Data;

#endregion USING

namespace WELVOLIA.Common.TITO
{
  public partial class CollectionAudit
  {
    #region ENUM

    /// <summary>
    /// 
    /// This enum contains the available statuses of a collection.
    /// 
    /// </summary>
    public enum CollectionAuditStatus
    {
      /// <summary>
      /// Show when a file collection is processing
      /// </summary>
      FILE_COLLECTION = 1,

      /// <summary>
      /// This status is when the machine ran makes a automatic adjust of cash
      /// int will be only informed depending on the necessary cash box count
      /// </summary>
      CASH_MODIFICATION = 2,

      /// <summary>
      /// This status is when the user modify a ticket amount
      /// </summary>
      TICKET_MANUALLY_CHANGED = 3,

      /// <summary>
      /// This status is when the user move a ticket to another collection
      /// </summary>
      TICKET_MANUALLY_MOVED = 4,

      /// <summary>
      /// This status is when the user add a ticket of the machine on the next collection
      /// </summary>
      TICKET_MANUALLY_ADDED = 5,

      /// <summary>
      /// This status is when the user cancelled the full collection
      /// </summary>
      CANCELLED_COLLECTION = 6,

      /// <summary>
      /// This status is when the collection is manually generated
      /// </summary>
      MANUAL_COLLECTION = 7
    } // CollectionAuditStatus

    /// <summary>
    /// Names the three date kinds a report can use, numbered 1 to 3 explicitly so each member's
    /// integer value stays the same even if members are reordered.
    /// </summary>
    public enum CollectioAuditDateReportType
    {
      /// <summary>
      /// Explicit value 1.
      /// </summary>
      COLLECTION_DATE = 1,
      MODIFICATION_DATE = 2,
      LAST_ACTION_DATE = 3
    } // CollectioAuditDateReportType

    #endregion ENUM

    #region CLASSES

    /// <summary>
    /// This class contains the Bills detail of collectionAudit.
    /// </summary>
    public class CollectionAuditBill
    {
      #region PROPERTIES

      /// <summary>
      /// Backing store for Id; a private auto-property is used here instead of a field, so the
      /// public property below is only a pass-through with no checks.
      /// </summary>
      private Int64 m_Id { get; set; }

      private Int64 m_collectionAuditId { get; set; }

      /// <summary>
      /// Holds the denomination read from MCD_FACE_VALUE by DB_GetOriginalCollectedBillsData, and
      /// is written back to COLLECTION_AUDIT_BILLS as money.
      /// </summary>
      private decimal m_faceValue { get; set; }

      /// <summary>
      /// When filled by DB_GetOriginalCollectedBillsData, this holds an amount and not a count,
      /// because the query multiplies the count by the face value; for example, 5 notes of 20 are
      /// stored as 100.
      /// </summary>
      private decimal m_numCollected { get; set; }

      public Int64 Id
      {
        get { return m_Id; }
        set { m_Id = value; }
      }

      public Int64 CollectionAuditId
      {
        get { return m_collectionAuditId; }
        set { m_collectionAuditId = value; }
      }

      public decimal FaceValue
      {
        get { return m_faceValue; }
        set { m_faceValue = value; }
      }

      /// <summary>
      /// Sent as SqlDbType.Money by DB_CreateCollectionAuditBills, so it holds money values with up
      /// to four decimals.
      /// </summary>
      public decimal NumCollected
      {
        get { return m_numCollected; }
        set { m_numCollected = value; }
      }
      #endregion

    } // CollectionAuditBill

    #endregion CLASSES

    #region PROPERTIES

    /// <summary>
    /// Backing stores for the audit record; their order and types follow the values of the
    /// COLLECTION_AUDIT insert in DB_CreateCollectionAudit, with Byte ids matching TinyInt columns
    /// and nullable amounts matching columns that may hold NULL.
    /// </summary>
    private Int64 m_Id { get; set; }
    private Int64 m_CollectionId { get; set; }
    private Int64 m_TerminalId { get; set; }
    private String m_TerminalName { get; set; }
    private DateTime m_WorkingDay { get; set; }
    private DateTime m_InsertionDate { get; set; }
    private DateTime m_ExtractionDate { get; set; }
    /// <summary>
    /// Not nullable here, while DB_CreateCollectionAudit takes a DateTime?; a default
    /// DateTime.MinValue passed to that method is stored as NULL.
    /// </summary>
    private DateTime m_CollectionDate { get; set; }
    private DateTime m_ActionDateTime { get; set; }
    /// <summary>
    /// StatusId and ActionId are Byte so they match the TinyInt parameters; the queries below
    /// compare CA_ACTION_ID with CollectionAuditStatus values cast to Int32.
    /// </summary>
    private Byte m_StatusId { get; set; }
    private Byte m_ActionId { get; set; }
    private Int32 m_UserId { get; set; }
    private String m_UserName { get; set; }
    /// <summary>
    /// The nullable amounts below become NULL in the database when null;
    /// DB_GetOriginalExpectedAndCollectedData never leaves them null, because it turns NULL columns
    /// into 0.
    /// </summary>
    private Decimal? m_BillsCollected { get; set; }
    private Decimal? m_BillsExpected { get; set; }
    private Decimal? m_BillsDifference { get; set; }
    /// <summary>
    /// Nullable because only ticket actions carry a ticket number; null is written as NULL.
    /// </summary>
    private Int64? m_TicketNumber { get; set; }
    private Decimal? m_TicketsCollected { get; set; }
    private Decimal? m_TicketsExpected { get; set; }
    private Decimal? m_TicketsDifference { get; set; }
    private String m_IsoCode { get; set; }
    /// <summary>
    /// Stays null until DB_GetOriginalCollectedBillsData runs, and DB_CreateCollectionAudit skips
    /// the bills insert when the list is null or empty.
    /// </summary>
    private IList<CollectionAuditBill> m_collectionAuditBills { get; set; }

    public Int64 Id
    {
      get { return m_Id; }
      set { m_Id = value; }
    }

    public Int64 CollectionId
    {
      get { return m_CollectionId; }
      set { m_CollectionId = value; }
    }

    public Int64 TerminalId
    {
      get { return m_TerminalId; }
      set { m_TerminalId = value; }
    }

    public String TerminalName
    {
      get { return m_TerminalName; }
      set { m_TerminalName = value; }
    }

    /// <summary>
    /// Sent as SqlDbType.DateTime, whose range starts in 1753, so an unset DateTime.MinValue here
    /// would fail the insert; only CollectionDate gets the MinValue-to-NULL mapping.
    /// </summary>
    public DateTime WorkingDay
    {
      get { return m_WorkingDay; }
      set { m_WorkingDay = value; }
    }

    public DateTime InsertionDate
    {
      get { return m_InsertionDate; }
      set { m_InsertionDate = value; }
    }

    public DateTime ExtractionDate
    {
      get { return m_ExtractionDate; }
      set { m_ExtractionDate = value; }
    }

    public DateTime CollectionDate
    {
      get { return m_CollectionDate; }
      set { m_CollectionDate = value; }
    }

    public DateTime ActionDateTime
    {
      get { return m_ActionDateTime; }
      set { m_ActionDateTime = value; }
    }

    public Byte StatusId
    {
      get { return m_StatusId; }
      set { m_StatusId = value; }
    }

    public Byte ActionId
    {
      get { return m_ActionId; }
      set { m_ActionId = value; }
    }

    public Int32 UserId
    {
      get { return m_UserId; }
      set { m_UserId = value; }
    }

    public String UserName
    {
      get { return m_UserName; }
      set { m_UserName = value; }
    }

    public Decimal? BillsCollected
    {
      get { return m_BillsCollected; }
      set { m_BillsCollected = value; }
    }

    public Decimal? BillsExpected
    {
      get { return m_BillsExpected; }
      set { m_BillsExpected = value; }
    }

    public Decimal? BillsDifference
    {
      get { return m_BillsDifference; }
      set { m_BillsDifference = value; }
    }

    /// <summary>
    /// Null means no single ticket is linked to this audit entry; the insert writes it as NULL.
    /// </summary>
    public Int64? TicketNumber
    {
      get { return m_TicketNumber; }
      set { m_TicketNumber = value; }
    }

    public Decimal? TicketsCollected
    {
      get { return m_TicketsCollected; }
      set { m_TicketsCollected = value; }
    }

    public Decimal? TicketsExpected
    {
      get { return m_TicketsExpected; }
      set { m_TicketsExpected = value; }
    }

    public Decimal? TicketsDifference
    {
      get { return m_TicketsDifference; }
      set { m_TicketsDifference = value; }
    }

    public String IsoCode
    {
      get { return m_IsoCode; }
      set { m_IsoCode = value; }
    }

    /// <summary>
    /// The same list instance is returned, so adding to it changes this object's bills directly.
    /// </summary>
    public IList<CollectionAuditBill> CollectionAuditBills
    {
      get { return m_collectionAuditBills; }

      set { m_collectionAuditBills = value; }
    }

    #endregion PROPERTIES

    #region PUBLIC METHODS

    /// <summary>
    /// Leaves every member at its default: ids 0, dates DateTime.MinValue, amounts null and
    /// CollectionAuditBills null, until the DB_ loaders or setters fill them.
    /// </summary>
    public CollectionAudit()
    {

    } // CollectionAudit

    /// <summary>
    /// 
    /// This method obtains from the database the original values of the expected and collected money
    /// from the collection based on the collectionId
    /// 
    /// </summary>
    /// <param name="collectionId"></param>
    /// <param name="transaction"></param>
    /// <returns></returns>
    public Boolean DB_GetOriginalExpectedAndCollectedData(Int64 collectionId, SqlTransaction transaction)
    {
      Boolean _result;
      StringBuilder _sql_query;

      // Stays false unless a MONEY_COLLECTIONS row is found, so false means either no row or a
      // logged exception.
      _result = false;
      _sql_query = new StringBuilder();

      try
      {
        _sql_query.AppendLine("   SELECT  MC_EXPECTED_TICKET_AMOUNT         ");
        _sql_query.AppendLine("           , MC_COLLECTED_TICKET_AMOUNT      ");
        _sql_query.AppendLine("           , MC_EXPECTED_BILL_AMOUNT         ");
        _sql_query.AppendLine("           , MC_COLLECTED_BILL_AMOUNT        ");
        _sql_query.AppendLine("     FROM  MONEY_COLLECTIONS                 ");
        _sql_query.AppendLine("    WHERE  MC_COLLECTION_ID = @pCollectionId ");

        // transaction.Connection is read inside the try, so a null transaction raises an exception
        // that the catch below logs, and the method returns false.
        using (SqlCommand _sql_command = new SqlCommand(_sql_query.ToString(), transaction.Connection, transaction))
        {
          // Typed as BigInt to match the Int64 id, so the value is not sent with an inferred type.
          _sql_command.Parameters.Add("@pCollectionId", SqlDbType.BigInt).Value = collectionId;

          using (SqlDataReader _sql_reader = _sql_command.ExecuteReader())
          {
            var _ordinal = 0;

            // Only the first row is read; when there is no row, the four properties keep their
            // previous values and false is returned.
            if (_sql_reader.Read())
            {
              _ordinal = _sql_reader.GetOrdinal("MC_EXPECTED_TICKET_AMOUNT");
              // A NULL column becomes 0, so after success the four amounts are never null, and
              // later differences can be computed without null checks.
              TicketsExpected = _sql_reader.IsDBNull(_ordinal)? 0 : _sql_reader.GetDecimal(_ordinal);

              _ordinal = _sql_reader.GetOrdinal("MC_COLLECTED_TICKET_AMOUNT");
              TicketsCollected = _sql_reader.IsDBNull(_ordinal) ? 0 : _sql_reader.GetDecimal(_ordinal);

              _ordinal = _sql_reader.GetOrdinal("MC_EXPECTED_BILL_AMOUNT");
              BillsExpected = _sql_reader.IsDBNull(_ordinal) ? 0 : _sql_reader.GetDecimal(_ordinal);

              _ordinal = _sql_reader.GetOrdinal("MC_COLLECTED_BILL_AMOUNT");
              BillsCollected = _sql_reader.IsDBNull(_ordinal) ? 0 : _sql_reader.GetDecimal(_ordinal);

              _result = true;
            }
          }
        }
      }
      catch (Exception ex)
      {
        // Errors are logged and swallowed; if one occurs after some assignments, the properties
        // may be only partly updated while the result is false.
        Log.Exception(ex);
      }

      return _result;
    } // DB_GetOriginalExpectedAndCollectedData

    /// <summary>
    /// 
    /// This method obtains from the database the original values of the collected bills
    /// from the collection based on the collectionId
    /// 
    /// </summary>
    /// <param name="collectionId"></param>
    /// <param name="transaction"></param>
    /// <returns></returns>
    public Boolean DB_GetOriginalCollectedBillsData(Int64 collectionId, SqlTransaction transaction)
    {
      Boolean _result;
      StringBuilder _sql_query;

      _result = false;
      _sql_query = new StringBuilder();

      try
      {
        _sql_query.AppendLine("   SELECT  MCD_FACE_VALUE                                              ");
        // The product reuses the alias MCD_NUM_COLLECTED, so the reader below gets an amount per
        // denomination under a count-like name; for example, face value 50 with 4 collected gives
        // 200.
        _sql_query.AppendLine("           , (MCD_NUM_COLLECTED * MCD_FACE_VALUE) AS MCD_NUM_COLLECTED ");
        _sql_query.AppendLine("     FROM  MONEY_COLLECTION_DETAILS                                    ");
        _sql_query.AppendLine("    WHERE  MCD_COLLECTION_ID = @pCollectionId                          ");

        using (SqlCommand _sql_command = new SqlCommand(_sql_query.ToString(), transaction.Connection, transaction))
        {
          _sql_command.Parameters.Add("@pCollectionId", SqlDbType.BigInt).Value = collectionId;

          using (SqlDataReader _sql_reader = _sql_command.ExecuteReader())
          {
            // The list is replaced before the first Read, so earlier bills are discarded even when
            // the collection has no detail rows, which leaves an empty list and a false result.
            CollectionAuditBills = new List<CollectionAuditBill>();

            // GetDecimal throws on a NULL column; the catch then logs it, and the list keeps only
            // the rows added before that row.
            while (_sql_reader.Read())
            {
              CollectionAuditBills.Add(new CollectionAuditBill
                                       {
                                         FaceValue = _sql_reader.GetDecimal(_sql_reader.GetOrdinal("MCD_FACE_VALUE")),
                                         NumCollected = _sql_reader.GetDecimal(_sql_reader.GetOrdinal("MCD_NUM_COLLECTED"))
                                       });

              // Set on each row, so the result is true only when at least one detail row exists.
              _result = true;
            }
          }
        }
      }
      catch (Exception ex)
      {
        Log.Exception(ex);
      }

      return _result;
    } // DB_GetOriginalCollectedBillsData

    /// <summary>
    /// 
    /// This method creates/updates a new collection audit with the given params
    /// 
    /// </summary>
    /// <param name="collectionId"></param>
    /// <param name="terminalId"></param>
    /// <param name="terminalName"></param>
    /// <param name="workingDay"></param>
    /// <param name="insertionDate"></param>
    /// <param name="extractionDate"></param>
    /// <param name="collectionDate"></param>
    /// <param name="actionDateTime"></param>
    /// <param name="statusId"></param>
    /// <param name="actionId"></param>
    /// <param name="userId"></param>
    /// <param name="userName"></param>
    /// <param name="billsCollected"></param>
    /// <param name="billsExpected"></param>
    /// <param name="billsDifference"></param>
    /// <param name="isoCode"></param>
    /// <param name="transaction"></param>
    /// <returns></returns>
    public static Boolean DB_CreateCollectionAudit(Int64 collectionId
                                                  , Int64 terminalId
                                                  , String terminalName
                                                  , DateTime workingDay
                                                  , DateTime insertionDate
                                                  , DateTime extractionDate
                                                  , DateTime? collectionDate
                                                  , DateTime actionDateTime
                                                  , Byte statusId
                                                  , Byte actionId
                                                  , Int32 userId
                                                  , String userName
                                                  , Decimal? billsCollected
                                                  , Decimal? billsExpected
                                                  , Decimal? billsDifference
                                                  , Int64? ticketNumber
                                                  , Decimal? ticketsCollected
                                                  , Decimal? ticketsExpected
                                                  , Decimal? ticketsDifference
                                                  , String isoCode
                                                  , IList<CollectionAuditBill> collectionAuditBills
                                                  , SqlTransaction transaction)
    {
      Boolean _result;
      StringBuilder _sql_query;
      SqlParameter _collection_audit_id;

      _result = false;
      _sql_query = new StringBuilder();

      try
      {
        // No column list is given, so the values must match every non-identity column of
        // COLLECTION_AUDIT in table order; adding or reordering a column in the table breaks this
        // insert.
        _sql_query.AppendLine(" INSERT INTO  COLLECTION_AUDIT                                                                        ");
        _sql_query.AppendLine("      VALUES  (@pCollectionId, @pTerminalId, @pTerminalName, @pWorkingDay, @pInsertionDate,           ");
        _sql_query.AppendLine("              @pExtractionDate, @pCollectionDate, @pActionDateTime, @pStatusId, @pActionId, @pUserId, ");
        _sql_query.AppendLine("              @pUserName, @pBillsCollected, @pBillsExpected, @pBillsDifference, @pTicketNumber,       ");
        _sql_query.AppendLine("              @pTicketsCollected, @pTicketsExpected, @pTicketsDifference, @pIsoCode)                  ");
        // SCOPE_IDENTITY returns the identity made by this INSERT in this batch, not one made by a
        // trigger; it reaches C# through the output parameter added below.
        _sql_query.AppendLine("         SET  @CollectionAuditId = SCOPE_IDENTITY()                                                   ");

        using (SqlCommand _sql_command = new SqlCommand(_sql_query.ToString(), transaction.Connection, transaction))
        {
          _sql_command.Parameters.Add("@pCollectionId", SqlDbType.BigInt).Value = collectionId;
          _sql_command.Parameters.Add("@pTerminalId", SqlDbType.BigInt).Value = terminalId;
          _sql_command.Parameters.Add("@pTerminalName", SqlDbType.NVarChar).Value = terminalName;
          _sql_command.Parameters.Add("@pWorkingDay", SqlDbType.DateTime).Value = workingDay;
          _sql_command.Parameters.Add("@pInsertionDate", SqlDbType.DateTime).Value = insertionDate;
          _sql_command.Parameters.Add("@pExtractionDate", SqlDbType.DateTime).Value = extractionDate;
          // Both null and DateTime.MinValue map to NULL; MinValue is also below the SQL datetime
          // range starting in 1753, so sending it would make the insert fail.
          _sql_command.Parameters.Add("@pCollectionDate", SqlDbType.DateTime).Value = collectionDate == null
                                                                                    || collectionDate == DateTime.MinValue ? DBNull.Value : (Object)collectionDate;
          _sql_command.Parameters.Add("@pActionDateTime", SqlDbType.DateTime).Value = actionDateTime;
          _sql_command.Parameters.Add("@pStatusId", SqlDbType.TinyInt).Value = statusId;
          _sql_command.Parameters.Add("@pActionId", SqlDbType.TinyInt).Value = actionId;
          _sql_command.Parameters.Add("@pUserId", SqlDbType.Int).Value = userId;
          _sql_command.Parameters.Add("@pUserName", SqlDbType.NVarChar).Value = userName;
          // A null Value on a SqlParameter counts as a parameter that was not supplied, so each
          // nullable amount is turned into DBNull.Value to store NULL.
          _sql_command.Parameters.Add("@pBillsCollected", SqlDbType.Money).Value = billsCollected == null ? DBNull.Value : (Object)billsCollected;
          _sql_command.Parameters.Add("@pBillsExpected", SqlDbType.Money).Value = billsExpected == null ? DBNull.Value : (Object)billsExpected;
          _sql_command.Parameters.Add("@pBillsDifference", SqlDbType.Money).Value = billsDifference == null ? DBNull.Value : (Object)billsDifference;
          _sql_command.Parameters.Add("@pTicketNumber", SqlDbType.BigInt).Value = ticketNumber == null ? DBNull.Value : (Object)ticketNumber;
          _sql_command.Parameters.Add("@pTicketsCollected", SqlDbType.Money).Value = ticketsCollected == null ? DBNull.Value : (Object)ticketsCollected;
          _sql_command.Parameters.Add("@pTicketsExpected", SqlDbType.Money).Value = ticketsExpected == null ? DBNull.Value : (Object)ticketsExpected;
          _sql_command.Parameters.Add("@pTicketsDifference", SqlDbType.Money).Value = ticketsDifference == null ? DBNull.Value : (Object)ticketsDifference;
          _sql_command.Parameters.Add("@pIsoCode", SqlDbType.NVarChar).Value = isoCode;
          // Output parameter that receives the new COLLECTION_AUDIT id after ExecuteNonQuery, and
          // then links the bill rows to this audit row.
          _collection_audit_id = _sql_command.Parameters.Add("@CollectionAuditId", SqlDbType.BigInt);
          _collection_audit_id.Direction = ParameterDirection.Output;

          // Any affected row counts as success; the bills insert needs the audit id, so it can
          // only run after this statement.
          if (_sql_command.ExecuteNonQuery() >= 1)
          {
            // With a null or empty bill list, the result is true and COLLECTION_AUDIT_BILLS is not
            // touched; this also keeps the bills insert from building a statement with no rows.
            if (collectionAuditBills != null && collectionAuditBills.Count > 0)
            {
              // The BigInt output value comes back boxed as Int64. If the bills insert fails,
              // false is returned but the audit row stays in the transaction, and this method does
              // not roll it back.
              _result = DB_CreateCollectionAuditBills((Int64) _collection_audit_id.Value, collectionAuditBills, transaction);
            }
            else
            {
              _result = true;
            }
          }
        }
      }
      catch (Exception ex)
      {
        // Any failure is logged and gives false; the caller decides whether to roll back the
        // shared transaction.
        Log.Exception(ex);
      }

      return _result;
    } // DB_CreateCollectionAudit

    /// <summary>
    /// 
    /// This method obtains from database the tickets expected of a collection
    /// based on collectionId param
    /// 
    /// </summary>
    /// <param name="collectionId"></param>
    /// <param name="transaction"></param>
    /// <returns></returns>
    public static Decimal DB_GetTicketsExpected(Int64 collectionId, SqlTransaction transaction)
    {
      Decimal _result;
      StringBuilder _sql_query;

      _result = 0;
      _sql_query = new StringBuilder();

      try
      {
        // A batch: @value stays NULL when no row matches, and the final SELECT always returns
        // exactly one row.
        _sql_query.AppendLine("  DECLARE  @value AS MONEY                      ");
        // TOP 1 with ORDER BY CA_ACTION_DATETIME DESC assigns the CA_TICKETS_DIFFERENCE of the
        // most recent matching action.
        _sql_query.AppendLine("   SELECT  TOP 1 @value = CA_TICKETS_DIFFERENCE ");
        _sql_query.AppendLine("     FROM  COLLECTION_AUDIT                     ");
        _sql_query.AppendLine("    WHERE  CA_COLLECTION_ID = @pCollectionId    ");
        // With the enum values, this builds "AND CA_ACTION_ID IN (1,7, 5,3, 4)", meaning file,
        // manual, added, changed and moved tickets; cash modifications (2) and cancellations (6)
        // are left out.
        _sql_query.AppendLine(String.Format("     AND  CA_ACTION_ID IN ({0},", (Int32)CollectionAuditStatus.FILE_COLLECTION)
                            + String.Format("{0}, {1},", (Int32)CollectionAuditStatus.MANUAL_COLLECTION, (Int32)CollectionAuditStatus.TICKET_MANUALLY_ADDED)
                            + String.Format("{0}, {1})", (Int32)CollectionAuditStatus.TICKET_MANUALLY_CHANGED, (Int32)CollectionAuditStatus.TICKET_MANUALLY_MOVED));
        _sql_query.AppendLine(" ORDER BY  CA_ACTION_DATETIME DESC              ");
        _sql_query.AppendLine("   SELECT  @value AS VALUE                      ");

        using (SqlCommand _sql_command = new SqlCommand(_sql_query.ToString(), transaction.Connection, transaction))
        {
          _sql_command.Parameters.Add("@pCollectionId", SqlDbType.BigInt).Value = collectionId;

          using (SqlDataReader _sql_reader = _sql_command.ExecuteReader())
          {
            if (_sql_reader.Read())
            {
              // When no audit row matched, VALUE is NULL and GetDecimal throws; the catch logs it
              // and the method returns 0.
              _result = _sql_reader.GetDecimal(_sql_reader.GetOrdinal("VALUE"));
            }
          }
        }
      }
      catch (Exception ex)
      {
        // Errors are logged and 0 is returned, so a caller cannot tell a real zero from a failure
        // or a missing row.
        Log.Exception(ex);
      }

      return _result;
    } // DB_GetTicketsExpected

    /// <summary>
    /// 
    /// This method obtains from database the bills expected of a collection
    /// based on collectionId param
    /// 
    /// </summary>
    /// <param name="collectionId"></param>
    /// <param name="transaction"></param>
    /// <returns></returns>
    public static Decimal DB_GetBillsExpected(Int64 collectionId, SqlTransaction transaction)
    {
      Decimal _result;
      StringBuilder _sql_query;

      _result = 0;
      _sql_query = new StringBuilder();

      try
      {
        _sql_query.AppendLine("  DECLARE  @value AS MONEY                    ");
        // Reads CA_BILLS_DIFFERENCE of the latest matching action, chosen by the ORDER BY below.
        _sql_query.AppendLine("   SELECT  TOP 1 @value = CA_BILLS_DIFFERENCE ");
        _sql_query.AppendLine("     FROM  COLLECTION_AUDIT                   ");
        _sql_query.AppendLine("    WHERE  CA_COLLECTION_ID = @pCollectionId  ");
        // With the enum values, this builds "AND CA_ACTION_ID IN (1, 7, 2)", meaning file
        // collection, manual collection and cash modification; ticket actions do not change the
        // bills value.
        _sql_query.AppendLine(String.Format("     AND  CA_ACTION_ID IN ({0}, ", (Int32)CollectionAuditStatus.FILE_COLLECTION)
                            + String.Format("{0}, {1})", (Int32)CollectionAuditStatus.MANUAL_COLLECTION, (Int32)CollectionAuditStatus.CASH_MODIFICATION));
        _sql_query.AppendLine(" ORDER BY  CA_ACTION_DATETIME DESC            ");
        _sql_query.AppendLine("   SELECT  @value AS VALUE                    ");

        using (SqlCommand _sql_command = new SqlCommand(_sql_query.ToString(), transaction.Connection, transaction))
        {
          _sql_command.Parameters.Add("@pCollectionId", SqlDbType.BigInt).Value = collectionId;

          using (SqlDataReader _sql_reader = _sql_command.ExecuteReader())
          {
            if (_sql_reader.Read())
            {
              // NULL @value (no matching row) makes GetDecimal throw; the catch logs it and 0 is
              // returned.
              _result = _sql_reader.GetDecimal(_sql_reader.GetOrdinal("VALUE"));
            }
          }
        }
      }
      catch (Exception ex)
      {
        Log.Exception(ex);
      }

      return _result;
    } // DB_GetBillsExpected

    /// <summary>
    ///   Insert into database the collection audit bills
    ///   from the given collection audit id
    /// </summary>
    /// <param name="collectionAuditId"></param>
    /// <param name="collectionAuditBills"></param>
    /// <param name="transaction"></param>
    /// <returns></returns>
    private static Boolean DB_CreateCollectionAuditBills(Int64 collectionAuditId
                                                        , IList<CollectionAuditBill> collectionAuditBills
                                                        , SqlTransaction transaction)
    {
      Boolean _result;
      StringBuilder _sql_query;

      // Times the whole bills insert; the meter is disposed, and its measurement ends, when the
      // using block closes, after any exception has been logged.
      using (PerformanceLog.PerformanceMeter _perf = new PerformanceLog.PerformanceMeter("dbCreateCollectionAuditBills", false, true))
      {
        _result = false;
        _sql_query = new StringBuilder();

        try
        {
          // All bills go in one multi-row INSERT without a column list, so each tuple must follow
          // the table's non-identity column order: audit id, face value, amount.
          _sql_query.AppendLine(" INSERT INTO  COLLECTION_AUDIT_BILLS ");
          _sql_query.AppendLine("      VALUES  ");

          // Needs a non-empty list, which DB_CreateCollectionAudit makes sure of. Each bill uses
          // three parameters, and SQL Server allows at most 2100 per command and 1000 rows per
          // VALUES list, which caps the number of bills.
          for (int i = 0; i < collectionAuditBills.Count; i++)
          {
            // Parameter names carry the index so they stay unique; for two bills this appends
            // "(@pCollectionAuditId0, @pFaceValue0, @pNumCollected0),(@pCollectionAuditId1,
            // @pFaceValue1, @pNumCollected1),".
            _sql_query.Append("(@pCollectionAuditId" + i + ", @pFaceValue" + i + ", @pNumCollected" + i + "),");
          }
          // Drops the trailing comma left by the loop, so the statement ends after the last tuple.
          _sql_query.Remove(_sql_query.Length - 1, 1);

          using (SqlCommand _sql_command = new SqlCommand(_sql_query.ToString(), transaction.Connection, transaction))
          {
            // Adds the parameters in the same index order as the text above, so each placeholder
            // has a value; every row gets the same audit id.
            for (int i = 0; i < collectionAuditBills.Count; i++)
            {
              _sql_command.Parameters.Add("@pCollectionAuditId" + i, SqlDbType.BigInt).Value = collectionAuditId;
              _sql_command.Parameters.Add("@pFaceValue" + i, SqlDbType.Money).Value = collectionAuditBills[i].FaceValue;
              _sql_command.Parameters.Add("@pNumCollected" + i, SqlDbType.Money).Value = collectionAuditBills[i].NumCollected;
            }

            // Success needs at least one inserted row; with a multi-row VALUES list, the statement
            // either inserts all rows or fails.
            if (_sql_command.ExecuteNonQuery() >= 1)
            {
              _result = true;
            }
          }
        }
        catch (Exception _ex)
        {
          Log.Exception(_ex);
        }
      }

      return _result;
    } // DB_CreateCollectionAuditBills 

    /// <summary>
    /// This method obtain if the given collectionId ever was audited
    /// 
    /// </summary>
    /// <param name="collectionId"></param>
    /// <param name="transaction"></param>
    /// <returns></returns>
    public static Boolean DB_CollectionWasPreviouslyAudited(Int64 collectionId, SqlTransaction transaction)
    {
      Boolean _result;
      StringBuilder _sql_query;

      _result = false;
      _sql_query = new StringBuilder();

      try
      {
        // EXISTS stops at the first match, and any audit row for the collection counts, whatever
        // its action.
        _sql_query.AppendLine("   SELECT  CASE WHEN EXISTS                                                         ");
        _sql_query.AppendLine("           (SELECT 1 FROM COLLECTION_AUDIT WHERE CA_COLLECTION_ID = @pCollectionId) ");
        _sql_query.AppendLine("     THEN  1                                                                        ");
        _sql_query.AppendLine("     ELSE  0                                                                        ");
        _sql_query.AppendLine("   END AS  VALUE                                                                    ");

        using (SqlCommand _sql_command = new SqlCommand(_sql_query.ToString(), transaction.Connection, transaction))
        {
          _sql_command.Parameters.Add("@pCollectionId", SqlDbType.BigInt).Value = collectionId;

          using (SqlDataReader _sql_reader = _sql_command.ExecuteReader())
          {
            if (_sql_reader.Read())
            {
              // The CASE returns integer literals, so the column is read as Int32; on an exception
              // the result stays false, as if never audited.
              _result = _sql_reader.GetInt32(_sql_reader.GetOrdinal("VALUE")) == 1;
            }
          }
        }
      }
      catch (Exception ex)
      {
        Log.Exception(ex);
      }

      return _result;
    } // DB_CollectionWasPreviouslyAudited

    /// <summary>
    /// 
    /// This method obtains the initial status for the audit table depending if the 
    /// collection is manually made or generated by the collection file
    /// 
    /// </summary>
    /// <param name="collectionId"></param>
    /// <param name="transaction"></param>
    /// <returns></returns>
    public static CollectionAuditStatus DB_GetCollectionAuditInitialStatusToInsert(Int64 collectionId, SqlTransaction transaction)
    {
      CollectionAuditStatus _result;
      StringBuilder _sql_query;

      // MANUAL_COLLECTION is the default, so it is also returned when the query fails, after the
      // error is logged.
      _result = CollectionAuditStatus.MANUAL_COLLECTION;
      _sql_query = new StringBuilder();

      try
      {
        _sql_query.AppendLine("   SELECT  CASE WHEN EXISTS                                                                        ");
        _sql_query.AppendLine("           (SELECT TOP 1 SC_ID FROM SOFT_COUNTS                                                    ");
        // Searches the soft-count text for the exact element "<long>id</long>"; the closing tag
        // stops prefix matches, so for id 12 a row holding "<long>123</long>" does not match. The
        // cast lets LIKE scan the column as text.
        _sql_query.AppendLine("          WHERE CAST(SC_MONEY_COLLECTIONS AS NVARCHAR(MAX)) LIKE '%<long>' + CAST(@pCollectionId AS NVARCHAR(20)) + '</long>%') ");
        _sql_query.AppendLine("     THEN  1                                                                                       ");
        _sql_query.AppendLine("     ELSE  0                                                                                       ");
        _sql_query.AppendLine("   END AS  VALUE                                                                                   ");

        using (SqlCommand _sql_command = new SqlCommand(_sql_query.ToString(), transaction.Connection, transaction))
        {
          _sql_command.Parameters.Add("@pCollectionId", SqlDbType.BigInt).Value = collectionId;

          using (SqlDataReader _sql_reader = _sql_command.ExecuteReader())
          {
            if (_sql_reader.Read())
            {
              // A match in any soft count means the collection came from a file, which gives
              // FILE_COLLECTION; otherwise it was made by hand.
              _result = _sql_reader.GetInt32(_sql_reader.GetOrdinal("VALUE")) == 1 ?
                        CollectionAuditStatus.FILE_COLLECTION : CollectionAuditStatus.MANUAL_COLLECTION;
            }
          }
        }
      }
      catch (Exception ex)
      {
        Log.Exception(ex);
      }

      return _result;
    } // DB_GetCollectionAuditInitialStatusToInsert

    #endregion PUBLIC METHODS
  } // CollectionAudit
} // WELVOLIA.Common.TITO
