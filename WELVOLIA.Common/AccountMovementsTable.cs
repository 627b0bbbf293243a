/*
 * Buffers account movement rows in an in-memory DataTable and writes them to ACCOUNT_MOVEMENTS
 * inside a transaction the caller supplies. A constructor fixes the cashier and terminal context.
 * Every Add overload funnels into the widest Add, which turns empty values into NULLs or defaults.
 * Save stamps track data and fills in missing terminal fields, then inserts every row through a
 * SqlDataAdapter whose output parameter writes the database id back into each row. Rows carry
 * negative temporary ids until they are saved, which is how Save and the id getters tell saved
 * rows from unsaved ones. After a full insert, Save also records a pending junket commission when
 * that feature is enabled.
 */
using System;
using System.Text;
using System.Data;
using System.Data.SqlClient;
using Bralavia.Enums;
using Bralavia.Logger;
using WELVOLIA.CommonA;

namespace WELVOLIA.Common
{
  public partial class AccountMovementsTable
  {
    #region Members
    /// <summary>
    /// Holds the pending rows. Its schema comes from InitSchema, which every constructor runs,
    /// either directly or through the constructor it chains to.
    /// </summary>
    DataTable m_table;
    /// <summary>
    /// Holds a copy of the caller's session, or null for the terminal-based constructors and for
    /// non gaming hall users. When it is null, Save builds a blank session to use in its place.
    /// </summary>
    CashierSessionInfo m_cashier_session_info;
    /// <summary>
    /// Terminal name and id that Save writes into rows whose own terminal fields are empty, but
    /// only when m_cashier_session_info is null.
    /// </summary>
    string m_terminal_name = "";
    int m_terminal_id = 0;
    /// <summary>
    /// Becomes the TerminalName of the blank session Save builds, and from there the cashier name.
    /// An empty value makes the cashier name NULL.
    /// </summary>
    string m_cashier_name = "";
    /// <summary>
    /// Default play session for rows added with PlaySessionId 0. It is read at the moment each row
    /// is added, so changing it later does not alter rows already in the table.
    /// </summary>
    long m_play_session_id = 0;
    /// <summary>
    /// Null means Save looks the track data up itself. Any other value, including "", is stamped as
    /// given into the rows of m_account_id.
    /// </summary>
    string m_track_data = null;
    long m_account_id;
    #endregion // Members

    #region Public Methods

    /// <summary>
    /// Only the first non-zero id sticks. A call with 0 leaves the field open, and a non-zero id
    /// given to a constructor blocks any change. Example: SetPlaySessionId(5) followed by
    /// SetPlaySessionId(9) keeps 5.
    /// </summary>
    public void SetPlaySessionId (Int64 PlaySessionId)
    {
      // only set PlaySessionId once.
      if (m_play_session_id != 0)
      {
        return;
      }

      m_play_session_id = PlaySessionId;
    }

    /// <summary>
    /// Null or empty track data stores "" and records AccountId, so Save then matches rows
    /// against that account id.
    /// </summary>
    public void SetAccountTrackData(Int64 AccountId, String TrackData)
    {
      // default value is null
      if (String.IsNullOrEmpty(TrackData))
      {
        // to ignore current db value when calling Save()
        m_track_data = "";
        m_account_id = AccountId;
        return;
      }

      m_track_data = TrackData;
      m_account_id = AccountId;
    }
    #endregion
    #region Private methods

    /// <summary>
    /// Builds the column set that the Save insert reads from. Columns marked AllowDBNull false must
    /// be filled by Add; otherwise Rows.Add throws, and Add turns that into a false result.
    /// </summary>
    public void InitSchema()
    {
      // Create
      m_table = new DataTable();

      // COLUMNS
      DataColumn _column;
      // Temporary ids count down from -1 (-1, -2, -3 and so on), so an unsaved row never has a
      // positive id. Save replaces them with database ids, and LastSavedMovementId uses the sign
      // to detect a finished save.
      _column = m_table.Columns.Add("AM_MOVEMENT_ID", Type.GetType("System.Int64"));
      _column.AutoIncrement = true;
      _column.AutoIncrementSeed = -1;
      _column.AutoIncrementStep = -1;

      m_table.Columns.Add("AM_OPERATION_ID", Type.GetType("System.Int64"));
      m_table.Columns.Add("AM_ACCOUNT_ID", Type.GetType("System.Int64")).AllowDBNull = false;
      m_table.Columns.Add("AM_TYPE", Type.GetType("System.Int32")).AllowDBNull = false;
      m_table.Columns.Add("AM_INITIAL_BALANCE", Type.GetType("System.Decimal")).AllowDBNull = false;
      m_table.Columns.Add("AM_SUB_AMOUNT", Type.GetType("System.Decimal")).AllowDBNull = false;
      m_table.Columns.Add("AM_ADD_AMOUNT", Type.GetType("System.Decimal")).AllowDBNull = false;
      m_table.Columns.Add("AM_FINAL_BALANCE", Type.GetType("System.Decimal")).AllowDBNull = false;
      m_table.Columns.Add("AM_DETAILS", Type.GetType("System.String")).AllowDBNull = true;
      m_table.Columns.Add("AM_REASONS", Type.GetType("System.String")).AllowDBNull = true;
      m_table.Columns.Add("AM_TRACK_DATA", Type.GetType("System.String")).AllowDBNull = true;
      m_table.Columns.Add("AM_TERMINAL_ID", Type.GetType("System.Int32")).AllowDBNull = true;
      m_table.Columns.Add("AM_TERMINAL_NAME", Type.GetType("System.String")).AllowDBNull = true;

      m_table.Columns.Add("AM_PLAY_SESSION_ID", Type.GetType("System.String")).AllowDBNull = true;

      // Stays DBNull unless Add receives a bucket reason.
      m_table.Columns.Add("AM_MODIFIED_BUCKET_REASON", Type.GetType("System.Int32")).AllowDBNull = true;

      m_table.Columns.Add("AM_DATA_BEFORE", Type.GetType("System.String")).AllowDBNull = true;

      m_table.Columns.Add("AM_DATA_AFTER", Type.GetType("System.String")).AllowDBNull = true;
      // CONSTRAINTS
      m_table.PrimaryKey = new DataColumn[] { m_table.Columns["AM_MOVEMENT_ID"] };
    }

    #endregion

    #region Constructors

    /// <summary>
    /// Keeps a copy of the session so that later edits, such as the TerminalName override in the
    /// next constructor, never reach the caller's object. The terminal fields stay empty, so Save
    /// takes cashier data from the session and leaves row terminal fields as Add set them.
    /// </summary>
    public AccountMovementsTable (CashierSessionInfo CashierSessionInfo)
    {
      InitSchema();

      // Initialize Cashier Session Info: Always a copy.
      m_cashier_session_info = CashierSessionInfo.Copy();

      m_terminal_id = 0;
      m_terminal_name = "";
      m_play_session_id = 0;
      m_cashier_name = "";
    } // AccountMovementsTable


    public AccountMovementsTable(CashierSessionInfo CashierSessionInfo, Int32 TerminalId, String TerminalName)
      : this(CashierSessionInfo)
    {
      // A non-empty TerminalName replaces the session's name, on the copy only.
      if(!String.IsNullOrEmpty(TerminalName))
      {
        m_cashier_session_info.TerminalName = TerminalName;
      }

      // Gaming hall users keep the session, with any new name, and Save uses it. Every other user
      // type moves the terminal data into the fields and drops the session, so Save's blank
      // session sends a NULL cashier id and name. Example: authorized user "sup" at terminal "T1"
      // gives m_terminal_name "sup@T1".
      if ( m_cashier_session_info.UserType != GU_USER_TYPE.SYS_GAMING_HALL)
      {
        // Terminal data info comes from user data

        m_terminal_id = TerminalId;                                     // Cashier/Terminal Id.
        m_terminal_name = m_cashier_session_info.TerminalName;          // TerminalName.

        // If user is authorized, prepend operation user to the terminalname
        if ( !String.IsNullOrEmpty(m_cashier_session_info.AuthorizedByUserName))
        {
          m_terminal_name = m_cashier_session_info.AuthorizedByUserName + "@" + m_terminal_name;
        }
    
        // Discard CashierSessionInfo because we will user the user info: terminal id and terminal Name
        m_cashier_session_info = null;
      }

    } // AccountMovementsTable

    /// <summary>
    /// Same as the next constructor with an empty cashier name, which makes Save send a NULL
    /// cashier name.
    /// </summary>
    public AccountMovementsTable(Int32 TerminalId, String TerminalName, Int64 PlaySessionId)
      : this(TerminalId, TerminalName, PlaySessionId, "")
    {
    }
    /// <summary>
    /// Creates the table with no session info. Save therefore takes the cashier name from
    /// CashierName and fills empty row terminal fields from TerminalId and TerminalName.
    /// </summary>
    public AccountMovementsTable (Int32 TerminalId, String TerminalName, Int64 PlaySessionId, String CashierName)
    {
      InitSchema();

      m_cashier_session_info = null;
      m_terminal_id = TerminalId;
      m_terminal_name = TerminalName;
      m_play_session_id = PlaySessionId;
      m_cashier_name = CashierName;
    }

    #endregion // Constructors	

    #region Public Methods

    /// <summary>
    /// Leaves details and terminal name empty and sets terminal id to -1, so the widest Add stores
    /// them as NULL. The row also takes the current default play session.
    /// </summary>
    public Boolean Add (Int64 OperationId
                      , Int64 AccountId
                      , MovementType Type
                      , Decimal InitialBalance
                      , Decimal SubAmount
                      , Decimal AddAmount
                      , Decimal FinalBalance
                      , String DataBefore = null
                      , String DataAfter = null
                      , Int32? MovementTypeId = null)
    {
      // Call overloaded method.
      return Add(OperationId
               , AccountId
               , Type, InitialBalance
               , SubAmount
               , AddAmount
               , FinalBalance
               , ""
               , -1
               , ""
               , DataBefore
               , DataAfter
               , MovementTypeId);
    }

    /// <summary>
    /// This is the only short overload that gives a row its own play session. Passing 0 still falls
    /// back to the default.
    /// </summary>
    public Boolean Add (Int64 OperationId
                      , Int64 AccountId
                      , MovementType Type
                      , Decimal InitialBalance
                      , Decimal SubAmount
                      , Decimal AddAmount
                      , Decimal FinalBalance
                      , Int64 PlaySessionId)
    {
      return Add(OperationId, AccountId, Type, InitialBalance, SubAmount, AddAmount, FinalBalance, "", -1, "", "", PlaySessionId, null);
    }

    /// <summary>
    /// Stores Details, while terminal id, terminal name and reasons all end up NULL.
    /// </summary>
    public Boolean Add (Int64 OperationId
                      , Int64 AccountId
                      , MovementType Type
                      , Decimal InitialBalance
                      , Decimal SubAmount
                      , Decimal AddAmount
                      , Decimal FinalBalance
                      , String Details)
    {
      // Call overloaded method.
      return Add(OperationId
               , AccountId
               , Type
               , InitialBalance
               , SubAmount
               , AddAmount
               , FinalBalance
               , Details
               , -1
               , ""
               , null);
    }

    /// <summary>
    /// Passes the current m_play_session_id and no bucket reason to the widest Add.
    /// </summary>
    public Boolean Add (Int64 OperationId
                      , Int64 AccountId
                      , MovementType Type
                      , Decimal InitialBalance
                      , Decimal SubAmount
                      , Decimal AddAmount
                      , Decimal FinalBalance
                      , String Details
                      , Int32 TerminalId
                      , String TerminalName
                      , String DataBefore = null
                      , String DataAfter = null
                      , Int32? MovementTypeId = null)
    {
      return Add(OperationId
               , AccountId
               , Type
               , InitialBalance
               , SubAmount
               , AddAmount
               , FinalBalance
               , Details
               , TerminalId
               , TerminalName
               , ""
               , m_play_session_id
               , null
               , DataBefore
               , DataAfter
               , MovementTypeId);
    }

    /// <summary>
    /// Like the overload above, but it stores Reasons and takes no before/after data or movement
    /// type id.
    /// </summary>
    public Boolean Add (Int64 OperationId
                      , Int64 AccountId
                      , MovementType Type
                      , Decimal InitialBalance
                      , Decimal SubAmount
                      , Decimal AddAmount
                      , Decimal FinalBalance
                      , String Details
                      , Int32 TerminalId
                      , String TerminalName
                      , String Reasons)
    {
      return Add(OperationId
               , AccountId
               , Type
               , InitialBalance
               , SubAmount
               , AddAmount
               , FinalBalance
               , Details
               , TerminalId
               , TerminalName
               , Reasons
               , m_play_session_id
               , null);
    }

    /// <summary>
    /// Used for bucket changes. The description goes into AM_DETAILS, the terminal fields become
    /// NULL, and play session 0 means the default is used.
    /// </summary>
    public Boolean Add(Int64 OperationId
                     , Int64 AccountId
                     , MovementType Type
                     , Decimal InitialBalance
                     , Decimal SubAmount
                     , Decimal AddAmount
                     , Decimal FinalBalance
                     , String ReasonDescription
                     , BucketsUpdateReason? BucketUpdateReason)
    {
      return Add(OperationId
               , AccountId
               , Type
               , InitialBalance
               , SubAmount
               , AddAmount
               , FinalBalance
               , ReasonDescription
               , -1
               , String.Empty
               , String.Empty
               , 0
               , BucketUpdateReason);
    }

    /// <summary>
    /// Every other Add ends here. It builds one new row and returns false instead of throwing when
    /// the row cannot be built or added.
    /// </summary>
    public Boolean Add(Int64 OperationId
                     , Int64 AccountId
                     , MovementType Type
                     , Decimal InitialBalance
                     , Decimal SubAmount
                     , Decimal AddAmount
                     , Decimal FinalBalance
                     , String Details
                     , Int32 TerminalId
                     , String TerminalName
                     , String Reasons
                     , Int64 PlaySessionId
                     , BucketsUpdateReason? BucketsUpdateReason
                     , String DataBefore = null
                     , String DataAfter = null
                     , Int32? MovementTypeId = null)
    {
      try
      {

        DataRow _dr;

        _dr = m_table.NewRow();

        // Parameters Info
        _dr["AM_OPERATION_ID"] = OperationId;
        _dr["AM_ACCOUNT_ID"] = AccountId;
        _dr["AM_INITIAL_BALANCE"] = InitialBalance;
        _dr["AM_SUB_AMOUNT"] = SubAmount;
        _dr["AM_ADD_AMOUNT"] = AddAmount;
        _dr["AM_FINAL_BALANCE"] = FinalBalance;

        // A movement type id, when given, is stored in place of the enum value. Example:
        // MovementTypeId 42 stores 42 whatever Type is.
        if (!MovementTypeId.HasValue)
        {
          _dr["AM_TYPE"] = Type;
        }
        else
        {
          _dr["AM_TYPE"] = Convert.ToInt32(MovementTypeId);
        }

        if (String.IsNullOrEmpty(Details))
        {
          _dr["AM_DETAILS"] = DBNull.Value;
        }
        else
        {
          _dr["AM_DETAILS"] = Details;
        }

        if (String.IsNullOrEmpty(Reasons))
        {
          _dr["AM_REASONS"] = DBNull.Value;
        }
        else
        {
          _dr["AM_REASONS"] = Reasons;
        }

        // -1 marks "no terminal" and is stored as NULL. A 0 is stored as 0 here, but Save later
        // replaces it with m_terminal_id when no session info is kept.
        if (TerminalId != -1)
        {
          _dr["AM_TERMINAL_ID"] = TerminalId;
        }
        else
        {
          _dr["AM_TERMINAL_ID"] = DBNull.Value;
        }

        if (String.IsNullOrEmpty(TerminalName))
        {
          _dr["AM_TERMINAL_NAME"] = DBNull.Value;
        }
        else
        {
          _dr["AM_TERMINAL_NAME"] = TerminalName;
        }

        // 0 means "use the default". If the default is 0 too, the insert turns the value into
        // NULL.
        if (PlaySessionId != 0)
        {
          _dr["AM_PLAY_SESSION_ID"] = PlaySessionId;
        }
        else
        {
          _dr["AM_PLAY_SESSION_ID"] = m_play_session_id;
        }

        if (BucketsUpdateReason.HasValue)
        {
          _dr["AM_MODIFIED_BUCKET_REASON"] = BucketsUpdateReason;
        }

        // Only null becomes DBNull here, so an empty string is stored as empty text. Details and
        // Reasons behave differently: an empty string becomes NULL.
        if (DataBefore != null)
        {
          _dr["AM_DATA_BEFORE"] = DataBefore;
        }
        else
        {
          _dr["AM_DATA_BEFORE"] = DBNull.Value;
        }

        if (DataAfter != null)
        {
          _dr["AM_DATA_AFTER"] = DataAfter;
        }
        else
        {
          _dr["AM_DATA_AFTER"] = DBNull.Value;
        }

        // Adding the row assigns the next negative temporary id.
        this.m_table.Rows.Add(_dr);

        return true;

      }
      catch
      {; }

      // Reached only after the catch above swallows an exception.
      return false;
    } // AddMovement

    /// <summary>
    /// Returns the account's external track data: the linked player card's CA_TRACKDATA when one
    /// exists, otherwise AC_TRACK_DATA converted by dbo.TrackDataToExternal. A missing account row,
    /// a NULL result and any exception all give "", so empty data and a failure look the same to
    /// callers.
    /// </summary>
    public static String ExternalTrackData(Int64 AccountId, SqlTransaction Trx)
    {
      StringBuilder _sb;
      Object _obj;
      String _track_data;

      _track_data = "";

      _sb = new StringBuilder();

      try
      {
        _sb.AppendLine(" SELECT CASE WHEN CA_TRACKDATA IS NULL THEN dbo.TrackDataToExternal(AC_TRACK_DATA) ELSE CA_TRACKDATA END ");
        _sb.AppendLine(" FROM ACCOUNTS ");
        _sb.AppendLine(" LEFT JOIN CARDS ON CA_LINKED_ID = AC_ACCOUNT_ID AND CA_LINKED_TYPE = @pLinkedType ");
        _sb.AppendLine(" WHERE AC_ACCOUNT_ID = @pAccountId ");
        // Runs on the caller's transaction, so the query sees changes made earlier in it.
        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {

          _sql_cmd.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = AccountId;
          _sql_cmd.Parameters.Add("@pLinkedType", SqlDbType.Int).Value = (Int32)WCP_CardTypes.CARD_TYPE_PLAYER;

          // ExecuteScalar keeps only the first column of the first row, so if the join yields
          // several card rows just one of them is used.
          _obj = _sql_cmd.ExecuteScalar();

        }
        if ((_obj != null) && (_obj != DBNull.Value))
        {
          _track_data = (String)_obj;
        }
      }
      catch (Exception)
      {
      }

      return _track_data;
    }

    /// <summary>
    /// Id of the last row: -1 for an empty table, negative before Save, and the database id after
    /// it. Save treats a positive value as proof that the table was already written.
    /// </summary>
    public Int64 LastSavedMovementId
    {
      get
      {
        if (this.m_table.Rows.Count > 0)
        {
          return (Int64)this.m_table.Rows[this.m_table.Rows.Count - 1]["AM_MOVEMENT_ID"];
        }

        return -1;
      }
    }
    
    /// <summary>
    /// Empties the rows but keeps the schema, so the same instance can collect and save a new
    /// batch.
    /// </summary>
    public void Clear()
    {
      this.m_table.Clear();
    }

    /// <summary>
    /// Id of the row at Index, or -1 for an empty table or an out-of-range index. The id is
    /// positive only after Save.
    /// </summary>
    public Int64 SavedMovementsId(Int32 Index)
    {
      if (this.m_table.Rows.Count > 0 && Index >= 0 && Index < m_table.Rows.Count)
      {
        return (Int64)this.m_table.Rows[Index]["AM_MOVEMENT_ID"];
      }

      return -1;
    }

    /// <summary>
    /// Returns true when there is nothing to do or every row was inserted. It returns false when
    /// the insert is incomplete, the commission insert fails or an exception is logged. The caller
    /// owns the transaction, so after a false result, rolling back is up to the caller.
    /// </summary>
    public Boolean Save(SqlTransaction Trx)
    {
      StringBuilder _sql_str;
      Boolean _is_multisite_center;
      Int64 _account_id;
      String _track_data;
      CashierSessionInfo _cashier_session_info;

      // Center sites take movement ids from the SEQUENCES table instead of the identity column.
      // That choice changes both the column list and the way @pMovementId is set.
      _is_multisite_center = GeneralParam.GetBoolean("MultiSite", "IsCenter");

      try
      {
        if (this.m_table.Rows.Count == 0)
        {
          return true;
        }

        // A positive last id means the rows already reached the database, so saving again does
        // nothing and returns true.
        if (this.LastSavedMovementId > 0)
        {
          return true;
        }

        // Without preset track data, only the first row's account is looked up, and only rows of
        // that account receive the result. Rows for other accounts keep NULL, and the SQL looks up
        // their data row by row.
        if (m_track_data == null)
        {
          // SQL Seems not to be able to use TOP 1, we'll use the first AccountId in the table (should be the only one unless the caller has screwed up big time)
          _account_id = (Int64)m_table.Rows[0]["AM_ACCOUNT_ID"];
          _track_data = ExternalTrackData(_account_id, Trx);
        }
        else
        {
          // if caller set track data for the account, we'll update the rows for that account (should also be the only one)
          _track_data = m_track_data;
          _account_id = m_account_id;
        }

        // Example: rows for accounts 7, 7 and 8, with account 7 chosen. The two rows for 7 get the
        // track data, and the row for 8 keeps NULL.
        foreach (DataRow _dr in m_table.Rows)
        {
          if (_account_id == (Int64)_dr["AM_ACCOUNT_ID"])
          {
            _dr["AM_TRACK_DATA"] = _track_data;
          }
        }

        _sql_str = new StringBuilder();

        // For each row, a NULL @pCardData makes SQL read the account's own converted track data,
        // and a result still equal to '' is replaced by @pCardData. A row stamped with ""
        // therefore skips the ACCOUNTS read and stores ''. That happens after SetAccountTrackData
        // with empty data or an empty lookup result.
        _sql_str.AppendLine(" DECLARE   @_trackdata AS NVARCHAR(50) ");
        _sql_str.AppendLine(" SET       @_trackdata = '' ");
        _sql_str.AppendLine(" IF @pCardData IS NULL ");
        _sql_str.AppendLine("   SELECT  @_trackdata = dbo.TrackDataToExternal(AC_TRACK_DATA) FROM ACCOUNTS WHERE AC_ACCOUNT_ID = @pAccountId ");
        _sql_str.AppendLine(" IF @_trackdata = '' ");
        _sql_str.AppendLine("   SET     @_trackdata = @pCardData ");

        if (_is_multisite_center)
        {
          // Reads and increments the sequence row chosen by @pSeqId12 in the same batch, and uses
          // the value before the increment as the new movement id. The UPDATE locks that row
          // inside the caller's transaction, so concurrent savers wait instead of reading the same
          // value.
          _sql_str.AppendLine("DECLARE   @pSequence12Value AS BIGINT ");
          _sql_str.AppendLine(" ");
          _sql_str.AppendLine("UPDATE   SEQUENCES ");
          _sql_str.AppendLine("   SET   SEQ_NEXT_VALUE = SEQ_NEXT_VALUE + 1 ");
          _sql_str.AppendLine(" WHERE   SEQ_ID         = @pSeqId12; ");
          _sql_str.AppendLine(" ");
          _sql_str.AppendLine("SELECT   @pSequence12Value = SEQ_NEXT_VALUE - 1 FROM SEQUENCES WHERE SEQ_ID = @pSeqId12; ");
          _sql_str.AppendLine(" ");
        }

        _sql_str.AppendLine("INSERT INTO   ACCOUNT_MOVEMENTS                 ");
        _sql_str.AppendLine("            ( AM_ACCOUNT_ID                     ");
        _sql_str.AppendLine("            , AM_TYPE                           ");
        _sql_str.AppendLine("            , AM_INITIAL_BALANCE                ");
        _sql_str.AppendLine("            , AM_SUB_AMOUNT                     ");
        _sql_str.AppendLine("            , AM_ADD_AMOUNT                     ");
        _sql_str.AppendLine("            , AM_FINAL_BALANCE                  ");
        _sql_str.AppendLine("            , AM_DATETIME                       ");
        _sql_str.AppendLine("            , AM_CASHIER_ID                     ");
        _sql_str.AppendLine("            , AM_CASHIER_NAME                   ");
        _sql_str.AppendLine("            , AM_OPERATION_ID                   ");       
        _sql_str.AppendLine("            , AM_PLAY_SESSION_ID                ");
        _sql_str.AppendLine("            , AM_TERMINAL_ID                    ");
        _sql_str.AppendLine("            , AM_TERMINAL_NAME                  ");
        _sql_str.AppendLine("            , AM_DETAILS                        ");
        _sql_str.AppendLine("            , AM_REASONS                        ");
        _sql_str.AppendLine("            , AM_TRACK_DATA                     ");
        
        // The column list and the VALUES list below must stay in step. Center sites add the
        // movement id and drop the before/after data in both lists.
        if (_is_multisite_center)
        {
          _sql_str.AppendLine("            , AM_MOVEMENT_ID                  ");
        }

        _sql_str.AppendLine("            , AM_MODIFIED_BUCKET_REASON         ");

        if (!_is_multisite_center)
        {
          _sql_str.AppendLine("            , AM_DATA_BEFORE                    ");
          _sql_str.AppendLine("            , AM_DATA_AFTER                     ");
        }

        _sql_str.AppendLine(") ");
        _sql_str.AppendLine("     VALUES ( @pAccountId                       ");
        _sql_str.AppendLine("            , @pType                            ");
        _sql_str.AppendLine("            , @pInitialBalance                  ");
        _sql_str.AppendLine("            , @pSubAmount                       ");
        _sql_str.AppendLine("            , @pAddAmount                       ");
        _sql_str.AppendLine("            , @pFinalBalance                    ");
        _sql_str.AppendLine("            , GETDATE()                         ");
        _sql_str.AppendLine("            , @pCashierId                       ");
        _sql_str.AppendLine("            , @pCashierName                     ");
        _sql_str.AppendLine("            , @pOperationId                     ");
        // A play session of 0 or NULL is stored as NULL.
        _sql_str.AppendLine("            , CASE WHEN ISNULL(@pPlaySessionId,0) = 0 THEN NULL ELSE @pPlaySessionId END  ");
        _sql_str.AppendLine("            , @pTerminalId                      ");
        _sql_str.AppendLine("            , @pTerminalName                    ");
        _sql_str.AppendLine("            , @pDetails                         ");
        _sql_str.AppendLine("            , @pReasons                         ");
        _sql_str.AppendLine("            , @_trackdata                       ");
        
        if (_is_multisite_center)
        {
          _sql_str.AppendLine("            , @pSequence12Value               ");
        }

        _sql_str.AppendLine("            , @pModifiedBucketReason            ");

        if (!_is_multisite_center)
        {
          _sql_str.AppendLine("            , @pDataBefore                      ");
          _sql_str.AppendLine("            , @pDataAfter                       ");
        }

        _sql_str.AppendLine(") ");
        
        // The output parameter receives the sequence value on center sites and the new identity
        // value elsewhere.
        if (_is_multisite_center)
        {
          _sql_str.AppendLine(" SET @pMovementId = @pSequence12Value");
        }
        else
        {
          _sql_str.AppendLine(" SET @pMovementId = SCOPE_IDENTITY()");
        }

        using (SqlCommand _sql_cmd = new SqlCommand(_sql_str.ToString(), Trx.Connection, Trx))
        {

          // Parameters with a SourceColumn take their value from each row as the adapter inserts
          // it. Parameters set through Value, such as the cashier ones below, are the same for
          // every row.
          _sql_cmd.Parameters.Add("@pOperationId", SqlDbType.BigInt).SourceColumn = "AM_OPERATION_ID";
          _sql_cmd.Parameters.Add("@pAccountId", SqlDbType.BigInt).SourceColumn = "AM_ACCOUNT_ID";
          _sql_cmd.Parameters.Add("@pType", SqlDbType.Int).SourceColumn = "AM_TYPE";
          _sql_cmd.Parameters.Add("@pInitialBalance", SqlDbType.Money).SourceColumn = "AM_INITIAL_BALANCE";
          _sql_cmd.Parameters.Add("@pSubAmount", SqlDbType.Money).SourceColumn = "AM_SUB_AMOUNT";
          _sql_cmd.Parameters.Add("@pAddAmount", SqlDbType.Money).SourceColumn = "AM_ADD_AMOUNT";
          _sql_cmd.Parameters.Add("@pFinalBalance", SqlDbType.Money).SourceColumn = "AM_FINAL_BALANCE";
          _sql_cmd.Parameters.Add("@pDetails", SqlDbType.NVarChar, 256).SourceColumn = "AM_DETAILS";
          _sql_cmd.Parameters.Add("@pReasons", SqlDbType.NVarChar, 64).SourceColumn = "AM_REASONS";
          _sql_cmd.Parameters.Add("@pCardData", SqlDbType.NVarChar, 50).SourceColumn = "AM_TRACK_DATA";

          // Without kept session info, a blank session stands in. Its TerminalId of 0 makes
          // @pCashierId NULL, its TerminalName is m_cashier_name, and rows lacking terminal data
          // take the constructor's terminal values.
          _cashier_session_info = m_cashier_session_info;

          if (_cashier_session_info == null)
          {
            _cashier_session_info = new CashierSessionInfo();
            _cashier_session_info.TerminalId = 0;
            _cashier_session_info.TerminalName = m_cashier_name;

            foreach (DataRow _row in this.m_table.Rows)
            {
              // Example: a row added with terminal id -1 (stored as NULL) or 0 and an empty name
              // gets m_terminal_id and m_terminal_name. A row that has its own terminal keeps it.
              if (_row["AM_TERMINAL_NAME"] == DBNull.Value || _row["AM_TERMINAL_NAME"].ToString() == String.Empty)
              {
                _row["AM_TERMINAL_NAME"] = m_terminal_name;
              }

              if (_row["AM_TERMINAL_ID"] == DBNull.Value || (Int32)_row["AM_TERMINAL_ID"] == 0)
              {
                _row["AM_TERMINAL_ID"] = m_terminal_id;
              }
            } // Rows
          }

          if (_cashier_session_info.TerminalId > 0)
          {
            _sql_cmd.Parameters.Add("@pCashierId", SqlDbType.Int).Value = _cashier_session_info.TerminalId;
          }
          else
          {
            _sql_cmd.Parameters.Add("@pCashierId", SqlDbType.Int).Value = DBNull.Value;
          }

          // The cashier name is the terminal name, prefixed with the authorizing user when there
          // is one, otherwise with the user name. Example: UserName "op", no authorizer and
          // TerminalName "T1" give "op@T1". An empty TerminalName sends NULL.
          if (!String.IsNullOrEmpty(_cashier_session_info.TerminalName))
          {
            if (String.IsNullOrEmpty(_cashier_session_info.AuthorizedByUserName) && String.IsNullOrEmpty(_cashier_session_info.UserName))
            {
              _sql_cmd.Parameters.Add("@pCashierName", SqlDbType.NVarChar, 50).Value = _cashier_session_info.TerminalName;
            }
            else
            {
              _sql_cmd.Parameters.Add("@pCashierName", SqlDbType.NVarChar, 50).Value = String.IsNullOrEmpty(_cashier_session_info.AuthorizedByUserName) ?
                                                                                       _cashier_session_info.UserName + "@" + _cashier_session_info.TerminalName :
                                                                                       _cashier_session_info.AuthorizedByUserName + "@" + _cashier_session_info.TerminalName;
            }
          }
          else
          {
            _sql_cmd.Parameters.Add("@pCashierName", SqlDbType.Int).Value = DBNull.Value;
          }

          // The adapter reads these columns only when Update runs, so the values filled in by the
          // loop above are the ones inserted.
          _sql_cmd.Parameters.Add("@pTerminalId", SqlDbType.Int).SourceColumn = "AM_TERMINAL_ID";
          _sql_cmd.Parameters.Add("@pTerminalName", SqlDbType.NVarChar, 50).SourceColumn = "AM_TERMINAL_NAME";
          _sql_cmd.Parameters.Add("@pPlaySessionId", SqlDbType.BigInt).SourceColumn = "AM_PLAY_SESSION_ID";
          _sql_cmd.Parameters.Add("@pModifiedBucketReason", SqlDbType.Int).SourceColumn = "AM_MODIFIED_BUCKET_REASON";

          if (!_is_multisite_center)
          {
            _sql_cmd.Parameters.Add("@pDataBefore", SqlDbType.NVarChar).SourceColumn = "AM_DATA_BEFORE";
            _sql_cmd.Parameters.Add("@pDataAfter", SqlDbType.NVarChar).SourceColumn = "AM_DATA_AFTER";
          }

          if (_is_multisite_center)
          {
            _sql_cmd.Parameters.Add("@pSeqId12", SqlDbType.Int).Value = 12;
          }

          SqlParameter _output_param;
          // An output parameter combined with UpdatedRowSource.OutputParameters makes the adapter
          // copy the new database id into each row's AM_MOVEMENT_ID after its insert, replacing
          // the negative temporary id.
          _output_param = _sql_cmd.Parameters.Add("@pMovementId", SqlDbType.BigInt);
          _output_param.SourceColumn = "AM_MOVEMENT_ID";
          _output_param.Direction = ParameterDirection.Output;

          _sql_cmd.UpdatedRowSource = UpdateRowSource.OutputParameters;

          using (SqlDataAdapter _sql_da = new SqlDataAdapter())
          {
            _sql_da.InsertCommand = _sql_cmd;

            // Success requires Update's result to equal the number of rows. Otherwise an error is
            // logged and Save returns false. The commission insert covers only the account chosen
            // during the track data step.
            if (_sql_da.Update(m_table) == m_table.Rows.Count)
            {
              if (!InsertCommissionPending(_account_id, Trx))
              {
                return false;
              }
              
              return true;
            }

            Log.Error("Error - Some records could not be inserted into the table 'ACCOUNT_MOVEMENTS'");
          } // SqlDataAdapter
        } // SqlCommand

      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    } // Save

    /// <summary>
    /// Returns the live table, not a copy, so changes made through it affect what Save inserts.
    /// </summary>
    public DataTable getTable()
    {
      return this.m_table;
    }

    /// <summary>
    /// Merges Dt's rows into this table, matching on the AM_MOVEMENT_ID key. Rows with a new id are
    /// added, and rows with an existing id take Dt's values.
    /// </summary>
    public void setTable(DataTable Dt)
    {
      this.m_table.Merge(Dt);
    }
    #endregion // Public Methods

    #region Private Methods

    /// <summary>
    /// Inserts the account into junkets commissions pending
    ///     if the account has previously received a junket
    /// </summary>
    private Boolean InsertCommissionPending(Int64 AccountId, SqlTransaction SqlTrx)
    {
      String _junkets_enabled;
      TimeSpan _interval;

      try
      {
        // Gets the value of the general parameter "Junkets.Enable" to determine whether or not to insert a record
        _junkets_enabled = WELVOLIA.CommonA.MultiPromos.ReadGeneralParams("Junkets", "Enabled", SqlTrx);

        // Any value other than "1" counts as disabled and returns true, so Save still succeeds.
        if(_junkets_enabled != "1")
        {
          return true;
        }

        // _interval is an empty TimeSpan, so the stored time equals the local DateTime.Now.
        _interval = new TimeSpan();

        // Query to insert a record inside JUNKETS_COMMISSIONS_PENDING
        StringBuilder _sb = new StringBuilder();
        _sb.AppendLine("   INSERT INTO   JUNKETS_COMMISSIONS_PENDING   ");
        _sb.AppendLine("               ( JCP_ACCOUNT_ID                ");
        _sb.AppendLine("   			       , JCP_DATETIME                  ");
        _sb.AppendLine("   			       )                               ");
        _sb.AppendLine("       VALUES                                  ");
        _sb.AppendLine("               ( @pAccountId                   ");
        _sb.AppendLine("   			       , @pDatetime                    ");
        _sb.AppendLine("   			       )                               ");

        using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _cmd.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = AccountId;
          _cmd.Parameters.Add("@pDatetime", SqlDbType.DateTime).Value = DateTime.Now.Subtract(_interval);

          // Exactly one inserted row counts as success. A false result here makes Save return
          // false, and a swallowed exception yields false as well.
          if (_cmd.ExecuteNonQuery() != 1)
          {
            return false;
          }
        }

        return true;
      }
      catch
      { ; }

      return false;
    }

    #endregion // Private Methods

  }
}
