/*
 * Reconciles a soft count import, held in an ImportedSoftCounts object keyed by stacker id,
 * terminal base name or floor id, against the money collections stored in the database, and then
 * commits or undoes that reconciliation. The constructor loads a terminal lookup table. The first
 * read of MergedCollectionSoftCount builds the merged summary and then loads ticket and bill
 * detail rows into m_soft_counts_detail, which GetSoftCountCollectionsDetail matches against the
 * file and caches per import index. CollectSoftCounts writes cage movements, collection totals and
 * details, tickets, cage stock, mobile bank deposits, cage meters and session closes inside a
 * caller-owned transaction, in an order where later steps read ids and statuses made by earlier
 * ones. Other public methods read, delete, cancel or rewrite the SOFT_COUNTS row and swap the
 * collections of two merged rows.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml;
using System.Data;
using System.Data.SqlClient;
using System.Xml.Serialization;
using System.Text;
using WELVOLIA.Common.TITA;
using WELVOLIA.Common.Cashdesk;
using WELVOLIA.Common.Cashdesk.DenominationImages;

namespace WELVOLIA.Common.CollectionImport
{
  public class SofCountData
  {
    #region Constants

    /// <summary>
    /// Column names of the in-memory DataTables. The SQL aliases in the queries below are written
    /// out as literal text that must equal these strings, so renaming a constant means renaming the
    /// matching alias as well, or the merges and Select filters stop finding their columns.
    /// </summary>
    public const String SQL_COLUMN_COLLECTION_ID                = "COLLECTION_ID";
    public const String SQL_COLUMN_STACKER_ID                   = "STACKER_ID";
    public const String SQL_COLUMN_TERMINAL_ID                  = "TERMINAL_ID";
    public const String SQL_COLUMN_FLOOR_ID                     = "FLOOR_ID";
    public const String SQL_COLUMN_COLLECTED_BILLS              = "COLLECTED_BILLS";
    public const String SQL_COLUMN_COLLECTED_TICKETS            = "COLLECTED_TICKETS";
    public const String SQL_COLUMN_EXPECTED_BILLS               = "EXPECTED_BILLS";
    public const String SQL_COLUMN_EXPECTED_TICKETS             = "EXPECTED_TICKETS";
    public const String SQL_COLUMN_NON_IMPORT                   = "NON_IMPORT";
    public const String SQL_COLUMN_CHECKED                      = "CHECKED";
    public const String SQL_COLUMN_IMPORT_INDEX                 = "IMPORT_INDEX";
    public const String SQL_COLUMN_TYPE                         = "TYPE";
    public const String SQL_COLUMN_BASE_NAME                    = "BASE_NAME";
    public const String SQL_COLUMN_DENOMINATION                 = "DENOMINATION";
    public const String SQL_COLUMN_DENOMINATION_NUMERIC         = "DENOMINATION_NUMERIC";
    /// <summary>
    /// The collected and expected quantity columns are shared by bill rows, where they count notes
    /// of one denomination, and by ticket rows, where GetSoftCountCollectionsDetail fills them with
    /// ticket counts.
    /// </summary>
    public const String SQL_COLUMN_COLLECTED_BILLS_QUANTITY     = "COLLECTED_BILLS_DENOMINATION_QUANTITY";
    public const String SQL_COLUMN_COLLECTED_BILLS_TOTAL        = "COLLECTED_BILLS_TOTAL_AMOUNT";
    public const String SQL_COLUMN_EXPECTED_BILLS_QUANTITY      = "EXPECTED_BILLS_DENOMINATION_QUANTITY";
    public const String SQL_COLUMN_TICKET_NUMBER                = "TICKET_NUMBER";
    public const String SQL_COLUMN_TICKET_NUMBER_TO_SHOW        = "TICKET_NUMBER_TO_SHOW";
    public const String SQL_COLUMN_TICKET_COLLECTED             = "TICKET_COLLECTED";
    public const String SQL_COLUMN_TICKET_STATUS                = "TICKET_STATUS";
    public const String SQL_COLUMN_TICKET_VALIDATION_TYPE       = "TICKET_VALIDATION_TYPE";
    public const String SQL_COLUMN_EXPECTED_BILL_COUNT          = "EXPECTED_BILL_COUNT";
    public const String SQL_COLUMN_EXPECTED_TICKET_COUNT        = "EXPECTED_TICKET_COUNT";
    public const String SQL_COLUMN_EXPECTED_RE_TICKET_AMOUNT    = "EXPECTED_RE_TICKET_AMOUNT";
    public const String SQL_COLUMN_EXPECTED_RE_TICKET_COUNT     = "EXPECTED_RE_TICKET_COUNT";
    public const String SQL_COLUMN_EXPECTED_PROMO_RE_TICKET_AMOUNT = "EXPECTED_PROMO_RE_TICKET_AMOUNT";
    public const String SQL_COLUMN_EXPECTED_PROMO_RE_TICKET_COUNT = "EXPECTED_PROMO_RE_TICKET_COUNT";
    public const String SQL_COLUMN_EXPECTED_PROMO_NR_TICKET_AMOUNT = "EXPECTED_PROMO_NR_TICKET_AMOUNT";
    public const String SQL_COLUMN_EXPECTED_PROMO_NR_TICKET_COUNT = "EXPECTED_PROMO_NR_TICKET_COUNT";
    public const String SQL_COLUMN_COLLECTED_BILL_AMOUNT        = "COLLECTED_BILL_AMOUNT";
    public const String SQL_COLUMN_COLLECTED_BILL_COUNT         = "COLLECTED_BILL_COUNT";
    public const String SQL_COLUMN_COLLECTED_TICKET_AMOUNT      = "COLLECTED_TICKET_AMOUNT";
    public const String SQL_COLUMN_COLLECTED_TICKET_COUNT       = "COLLECTED_TICKET_COUNT";
    public const String SQL_COLUMN_COLLECTED_RE_TICKET_AMOUNT   = "COLLECTED_RE_TICKET_AMOUNT";
    public const String SQL_COLUMN_COLLECTED_RE_TICKET_COUNT    = "COLLECTED_RE_TICKET_COUNT";
    public const String SQL_COLUMN_COLLECTED_PROMO_RE_TICKET_AMOUNT = "COLLECTED_PROMO_RE_TICKET_AMOUNT";
    public const String SQL_COLUMN_COLLECTED_PROMO_RE_TICKET_COUNT = "COLLECTED_PROMO_RE_TICKET_COUNT";
    public const String SQL_COLUMN_COLLECTED_PROMO_NR_TICKET_AMOUNT = "COLLECTED_PROMO_NR_TICKET_AMOUNT";
    public const String SQL_COLUMN_COLLECTED_PROMO_NR_TICKET_COUNT = "COLLECTED_PROMO_NR_TICKET_COUNT";
    public const String SQL_COLUMN_ISO_CODE                     = "ISO_CODE";
    public const String SQL_COLUMN_QUANTITY                     = "QUANTITY";
    public const String SQL_COLUMN_TICKET_ID                    = "TICKET_ID";
    public const String SQL_COLUMN_TICKET_AMOUNT                = "TICKET_AMOUNT";
    public const String SQL_COLUMN_EXPECTED_BILLS_TOTAL_AMOUNT  = "EXPECTED_BILLS_TOTAL_AMOUNT";
    public const String SQL_COLUMN_CAGE_MOVEMENT_ID             = "CAGE_MOVEMENT_ID";
    public const String SQL_COLUMN_COLLECTION_STATUS            = "COLLECTION_STATUS";



    #endregion // Constants

    #region Members

    /// <summary>
    /// Deserialized soft count file: m_soft_count maps the machine key string to one SoftCount, and
    /// m_merged_details caches view-mode detail tables by import index.
    /// </summary>
    private ImportedSoftCounts m_imported_soft_count_obj;
    /// <summary>
    /// Ticket and bill detail rows loaded by FillSoftCountMoneyCollectionDetail;
    /// GetSoftCountMoneyCollectionDetailDataTable slices it by collection id. It stays null until
    /// that load runs.
    /// </summary>
    private DataTable m_soft_counts_detail;
    /// <summary>
    /// Terminal id, floor id and base name lookup, loaded once by the parameterized constructor;
    /// the default constructor leaves it null, so the terminal lookups below need the parameterized
    /// one.
    /// </summary>
    private DataTable m_soft_counts_terminals;
    /// <summary>
    /// Database collections from the last GetSoftCountMoneyCollection call; callers receive a copy,
    /// so edits to the merged table never reach this one.
    /// </summary>
    private DataTable m_soft_counts_money_collection;
    /// <summary>
    /// Key kind of the import. The constructor sets StackerId and GetSoftCountImportFile overwrites
    /// it with the kind of the first file entry; MergedField, key rebuilding and detail matching
    /// all switch on it.
    /// </summary>
    private ImportId m_machine_id_type;
    private DataTable m_merged_collection_soft_count;
    private String m_soft_counts_xml;
    private COLLECTION_MODE m_mode_collected;
    /// <summary>
    /// Id passed to Deserialization when the file summary table is built.
    /// </summary>
    private Int64 m_soft_count_id;

    /// <summary>
    /// Ids of every collection that had a merge key in the last merge, matched or not; rebuilt by
    /// GetSoftCountCollections and handed to the detail load in collected mode.
    /// </summary>
    private List<Int64> m_money_collection_central;

    /// <summary>
    /// Kept by GetSoftCountCageMovements so its update command can be set later;
    /// UpdateMoneyCollections also sets its command on this adapter, so both need
    /// GetSoftCountCageMovements to have run on this instance.
    /// </summary>
    private SqlDataAdapter m_da_cage_movements;
    /// <summary>
    /// Holds the select command used to read the collections being collected.
    /// </summary>
    private SqlDataAdapter m_da_money_collections;

    /// <summary>
    /// User, user name and cage session of the current CollectSoftCounts call; they feed the SQL
    /// parameters and the cashier session close.
    /// </summary>
    Int32 m_user_id;
    String m_user_name;
    Int64 m_cage_session;

    #endregion // Members

    #region Public Functions

    /// <summary>
    /// Built lazily: the first read runs GetSoftCountCollections and then the detail load. Failures
    /// are only logged. GetSoftCountCollections assigns an empty table before anything else, so
    /// after a failure this property holds an empty table and later reads do not rebuild it.
    /// </summary>
    public DataTable MergedCollectionSoftCount
    {
      get
      {
        if ( m_merged_collection_soft_count == null )
        {
          // Because GetSoftCountCollections writes through the setter first, the backing field is
          // already non-null when it runs and this getter is not re-entered.
          if ( !this.GetSoftCountCollections() )
          {
            Log.Message("An error occurred in constructor SofCountData (GetSoftCountCollections).");
          }

          // Collected mode passes the ids gathered during the merge; cancel mode passes the list
          // stored in the imported object. Only whether the list is empty changes the query. Any
          // other mode loads no detail, and detail lookups then return false.
          switch ( this.CollectionMode )
          {
            case COLLECTION_MODE.MODE_COLLECTED:
              if ( !FillSoftCountMoneyCollectionDetail(m_money_collection_central) )
              {
                Log.Message("An error occurred in constructor SofCountData (GetSoftCountMoneyCollectionDetail).");
              }
              break;

            case COLLECTION_MODE.MODE_CANCEL:
              if ( !FillSoftCountMoneyCollectionDetail(m_imported_soft_count_obj.m_money_collection) )
              {
                Log.Message("An error occurred in constructor SofCountData (GetSoftCountMoneyCollectionDetail).");
              }
              break;
          }
        }

        return m_merged_collection_soft_count;
      }
      set
      {
        m_merged_collection_soft_count = value;
      }
    }

    public ImportedSoftCounts SoftCountObject
    {
      get { return m_imported_soft_count_obj; }
      set { m_imported_soft_count_obj = value; }
    }

    /// <summary>
    /// Chooses between collecting pending collections and cancelling; the status filters of both
    /// queries and the merge branch read it, so it must be set before the first read of
    /// MergedCollectionSoftCount.
    /// </summary>
    public COLLECTION_MODE CollectionMode
    {
      get { return m_mode_collected; }
      set { m_mode_collected = value; }
    }

    /// <summary>
    /// Name of the merged column that links a file entry to a collection: the stacker id for
    /// stacker imports, the terminal id for both EGM key kinds, and empty for any other kind.
    /// </summary>
    public String MergedField
    {
      get
      {
        switch ( m_machine_id_type )
        {
          case ImportId.StackerId:
            return SQL_COLUMN_STACKER_ID;

          case ImportId.EGMFloorId:
          case ImportId.EGMBaseName:
            return SQL_COLUMN_TERMINAL_ID;

          default:
            return String.Empty;
        }
      }
    }

    public ImportId MachineIdType
    {
      get { return m_machine_id_type; }
      set { m_machine_id_type = value; }
    }

    /// <summary>
    /// Identifies one merged row when its detail is requested. StackerId or TerminalId is used to
    /// rebuild the file key depending on MachineIdType, CollectionId selects database rows, and
    /// ImportIndex is the key of the view-mode detail cache.
    /// </summary>
    public struct SOFT_COUNT_DATA_DETAIL
    {
      public Int64 StackerId;
      public Int32 TerminalId;
      public Int64 CollectionId;
      public Int32 ImportIndex;
    }

    /// <summary>
    /// Bundles the collection mode, file XML, session day, cage session and soft count ids and
    /// names as plain fields.
    /// </summary>
    public struct SOFT_COUNT_PARAMETERS
    {
      public COLLECTION_MODE CollectionMode;
      public String          Xml;
      public DateTime        SessionDay;
      public Int64           CageSessionId;
      public String          CageSessionName;
      public Int64           SoftCountId;
      public String          SoftCountName;
    }
    #endregion // Public Functions

    #region  Public Constructor
    /// <summary>
    /// Public constructor
    /// </summary>
    public SofCountData()
    {

    }
    #endregion

    #region Constructor

    /// <summary>
    /// Creates the imported object with an empty detail cache, starts in stacker mode and loads the
    /// terminal lookup. No merge happens here; it runs on the first read of
    /// MergedCollectionSoftCount.
    /// </summary>
    public SofCountData(String SoftCountsXml, Int64 SoftCountId)
    {
      this.SoftCountObject = new ImportedSoftCounts(SoftCountId);
      this.SoftCountObject.m_merged_details = new Dictionary<Int32, DataTable>();
      this.m_money_collection_central = new List<Int64>();
      this.MachineIdType = ImportId.StackerId;
      this.m_soft_counts_xml = SoftCountsXml;
      this.m_soft_count_id = SoftCountId;

      if ( !this.FillSoftCountAllTerminals() )
      {
        Log.Message("An error occurred in constructor SofCountData (FillSoftCountAllTerminals).");
      }
    }
    #endregion // Constructor

    #region Functions

    /// <summary>
    /// Generates the sofcount table with the data from the import file
    /// </summary>
    /// <param name="SoftCountData"></param>
    /// <returns></returns>
    private Boolean GetSoftCountImportFile(out DataTable SoftCountData)
    {
      DataRow _dr;
      // Builds one summary row per soft count in the file, with the same column names as the rows
      // of GetSoftCountMoneyCollection so values can be copied across. Expected amounts are zero;
      // COLLECTION_ID, NON_IMPORT and CHECKED stay null.
      SoftCountData = new DataTable();
      Boolean _bl_mid = true;
      Int64 _tid = 0;

      try
      {
        SoftCountData.Columns.Add(SQL_COLUMN_STACKER_ID, Type.GetType("System.Int64"));
        SoftCountData.Columns.Add(SQL_COLUMN_FLOOR_ID, Type.GetType("System.String"));
        SoftCountData.Columns.Add(SQL_COLUMN_TERMINAL_ID, Type.GetType("System.Int32"));
        SoftCountData.Columns.Add(SQL_COLUMN_COLLECTED_BILLS, Type.GetType("System.Decimal"));
        SoftCountData.Columns.Add(SQL_COLUMN_COLLECTED_TICKETS, Type.GetType("System.Decimal"));
        SoftCountData.Columns.Add(SQL_COLUMN_EXPECTED_BILLS, Type.GetType("System.Decimal"));
        SoftCountData.Columns.Add(SQL_COLUMN_EXPECTED_TICKETS, Type.GetType("System.Decimal"));
        SoftCountData.Columns.Add(SQL_COLUMN_COLLECTION_ID, Type.GetType("System.Int64"));
        SoftCountData.Columns.Add(SQL_COLUMN_NON_IMPORT, Type.GetType("System.Boolean"));
        SoftCountData.Columns.Add(SQL_COLUMN_CHECKED, Type.GetType("System.Boolean"));
        SoftCountData.Columns.Add(SQL_COLUMN_IMPORT_INDEX, Type.GetType("System.Int32"));
        SoftCountData.Columns.Add(SQL_COLUMN_EXPECTED_BILL_COUNT, Type.GetType("System.Int32"));
        SoftCountData.Columns.Add(SQL_COLUMN_EXPECTED_TICKET_COUNT, Type.GetType("System.Int32"));
        SoftCountData.Columns.Add(SQL_COLUMN_EXPECTED_RE_TICKET_AMOUNT, Type.GetType("System.Decimal"));
        SoftCountData.Columns.Add(SQL_COLUMN_EXPECTED_RE_TICKET_COUNT, Type.GetType("System.Int32"));
        SoftCountData.Columns.Add(SQL_COLUMN_EXPECTED_PROMO_RE_TICKET_AMOUNT, Type.GetType("System.Decimal"));
        SoftCountData.Columns.Add(SQL_COLUMN_EXPECTED_PROMO_RE_TICKET_COUNT, Type.GetType("System.Int32"));
        SoftCountData.Columns.Add(SQL_COLUMN_EXPECTED_PROMO_NR_TICKET_AMOUNT, Type.GetType("System.Decimal"));
        SoftCountData.Columns.Add(SQL_COLUMN_EXPECTED_PROMO_NR_TICKET_COUNT, Type.GetType("System.Int32"));
        SoftCountData.Columns.Add(SQL_COLUMN_COLLECTED_BILL_COUNT, Type.GetType("System.Int32"));
        SoftCountData.Columns.Add(SQL_COLUMN_COLLECTED_TICKET_COUNT, Type.GetType("System.Int32"));
        SoftCountData.Columns.Add(SQL_COLUMN_COLLECTED_RE_TICKET_AMOUNT, Type.GetType("System.Decimal"));
        SoftCountData.Columns.Add(SQL_COLUMN_COLLECTED_RE_TICKET_COUNT, Type.GetType("System.Int32"));
        SoftCountData.Columns.Add(SQL_COLUMN_COLLECTED_PROMO_RE_TICKET_AMOUNT, Type.GetType("System.Decimal"));
        SoftCountData.Columns.Add(SQL_COLUMN_COLLECTED_PROMO_RE_TICKET_COUNT, Type.GetType("System.Int32"));
        SoftCountData.Columns.Add(SQL_COLUMN_COLLECTED_PROMO_NR_TICKET_AMOUNT, Type.GetType("System.Decimal"));
        SoftCountData.Columns.Add(SQL_COLUMN_COLLECTED_PROMO_NR_TICKET_COUNT, Type.GetType("System.Int32"));
        SoftCountData.Columns.Add(SQL_COLUMN_COLLECTION_STATUS, Type.GetType("System.Int32"));
        // Loads m_soft_count from the stored data of this soft count id before the loop reads it.
        this.SoftCountObject.Deserialization(m_soft_count_id);

        foreach ( KeyValuePair<String, SoftCount> _soft_count_pair in this.SoftCountObject.m_soft_count )
        {
          // Only the first entry sets MachineIdType, and every later entry is read with that kind.
          // With an empty file no row is added and MachineIdType keeps its previous value.
          if ( _bl_mid )
          {
            this.MachineIdType = _soft_count_pair.Value.m_soft_sount_machine_id_type;
            _bl_mid = false;
          }
          _dr = SoftCountData.NewRow();

          switch ( this.MachineIdType )
          {
            case ImportId.StackerId:
              // The machine key string is stored in an Int64 column, so the DataTable converts it;
              // a key that cannot be converted throws, is logged below and the method returns
              // false.
              _dr[SQL_COLUMN_STACKER_ID] = _soft_count_pair.Value.m_soft_count_machine_id;
              break;

            case ImportId.EGMBaseName:
            case ImportId.EGMFloorId:
              // Base name imports resolve the terminal by base name only and floor id imports by
              // floor id only, both against m_soft_counts_terminals. An unknown key yields
              // terminal id 0 and a lookup exception -1, and either is stored as is.
              if ( this.MachineIdType == ImportId.EGMBaseName )
              {
                _tid = GetSoftCountOneTerminalId(String.Empty, _soft_count_pair.Value.m_soft_count_machine_id);
              }
              else //EGMFloorId
              {
                _tid = GetSoftCountOneTerminalId(_soft_count_pair.Value.m_soft_count_machine_id, String.Empty);
              }

              // FLOOR_ID receives the raw machine key even for base name imports.
              _dr[SQL_COLUMN_FLOOR_ID] = _soft_count_pair.Value.m_soft_count_machine_id;
              _dr[SQL_COLUMN_TERMINAL_ID] = _tid;
              break;

          }

          // Collected bill and ticket totals, including the RE and promo splits, come straight
          // from the SoftCount; GetSoftCountCollections copies them onto the matching database
          // row.
          _dr[SQL_COLUMN_COLLECTED_BILLS] = _soft_count_pair.Value.TotalBillsAmount; 
          _dr[SQL_COLUMN_COLLECTED_BILL_COUNT] = _soft_count_pair.Value.TotalBillsCount;
          _dr[SQL_COLUMN_COLLECTED_TICKETS] = _soft_count_pair.Value.TicketList.m_total_tickets_amount; 
          _dr[SQL_COLUMN_COLLECTED_TICKET_COUNT] = _soft_count_pair.Value.TicketList.m_total_tickets_count;
          _dr[SQL_COLUMN_COLLECTED_RE_TICKET_AMOUNT] = _soft_count_pair.Value.TicketList.m_total_ticket_re_amount;
          _dr[SQL_COLUMN_COLLECTED_RE_TICKET_COUNT] = _soft_count_pair.Value.TicketList.m_total_ticket_re_count;
          _dr[SQL_COLUMN_COLLECTED_PROMO_RE_TICKET_AMOUNT] = _soft_count_pair.Value.TicketList.m_total_ticket_promo_re_amount;
          _dr[SQL_COLUMN_COLLECTED_PROMO_RE_TICKET_COUNT] = _soft_count_pair.Value.TicketList.m_total_ticket_promo_re_count;
          _dr[SQL_COLUMN_COLLECTED_PROMO_NR_TICKET_AMOUNT] = _soft_count_pair.Value.TicketList.m_total_ticket_promo_nr_amount;
          _dr[SQL_COLUMN_COLLECTED_PROMO_NR_TICKET_COUNT] = _soft_count_pair.Value.TicketList.m_total_ticket_promo_nr_count;
          _dr[SQL_COLUMN_EXPECTED_BILLS] = 0;
          _dr[SQL_COLUMN_EXPECTED_TICKETS] = 0;

          SoftCountData.Rows.Add(_dr);
        }

        return true;
      }
      catch ( Exception _ex )
      {
        Log.Exception(_ex);
      }

      return false;
    }

    /// <summary>
    /// Generates the money collection detail table with the data from the center
    /// </summary>
    /// <param name="MoneyCollection"></param>
    /// <returns></returns>
    private Boolean GetSoftCountMoneyCollection(out DataTable MoneyCollection)
    {
      StringBuilder _sci_select;
      _sci_select = new StringBuilder();

      // Returns the collections of the wanted statuses shaped as merged rows: expected figures
      // from the database, collected figures set to zero for the file values, NON_IMPORT 0,
      // CHECKED 1 and IMPORT_INDEX 0 until GetSoftCountCollections renumbers them.
      MoneyCollection = new DataTable();
      m_soft_counts_money_collection = new DataTable();

      try
      {
        _sci_select = new StringBuilder();
        _sci_select.AppendLine ("    SELECT   MC_STACKER_ID AS STACKER_ID                                              ");
        _sci_select.AppendLine ("           , TE_FLOOR_ID AS FLOOR_ID                                                  ");
        _sci_select.AppendLine ("           , MC_TERMINAL_ID AS TERMINAL_ID                                            ");
        _sci_select.AppendLine ("           , 0.00 AS COLLECTED_BILLS                                                  ");
        _sci_select.AppendLine ("           , 0.00 AS COLLECTED_TICKETS                                                ");
        _sci_select.AppendLine ("           , MC_EXPECTED_BILL_AMOUNT AS EXPECTED_BILLS                                ");
        _sci_select.AppendLine ("           , MC_EXPECTED_TICKET_AMOUNT AS EXPECTED_TICKETS                            ");
        _sci_select.AppendLine ("           , MC_COLLECTION_ID AS COLLECTION_ID                                        ");
        _sci_select.AppendLine ("           , 0 AS NON_IMPORT                                                          ");
        _sci_select.AppendLine ("           , 1 AS CHECKED                                                             ");
        _sci_select.AppendLine ("           , 0 AS IMPORT_INDEX                                                        ");
        _sci_select.AppendLine ("           , MC_EXPECTED_BILL_COUNT AS EXPECTED_BILL_COUNT                            ");
        _sci_select.AppendLine ("           , MC_EXPECTED_TICKET_COUNT AS EXPECTED_TICKET_COUNT                        ");
        _sci_select.AppendLine ("           , MC_EXPECTED_RE_TICKET_AMOUNT AS EXPECTED_RE_TICKET_AMOUNT                ");
        _sci_select.AppendLine ("           , MC_EXPECTED_RE_TICKET_COUNT AS EXPECTED_RE_TICKET_COUNT                  ");
        _sci_select.AppendLine ("           , MC_EXPECTED_PROMO_RE_TICKET_AMOUNT AS EXPECTED_PROMO_RE_TICKET_AMOUNT    ");
        _sci_select.AppendLine ("           , MC_EXPECTED_PROMO_RE_TICKET_COUNT AS EXPECTED_PROMO_RE_TICKET_COUNT      ");
        _sci_select.AppendLine ("           , MC_EXPECTED_PROMO_NR_TICKET_AMOUNT AS EXPECTED_PROMO_NR_TICKET_AMOUNT    ");
        _sci_select.AppendLine ("           , MC_EXPECTED_PROMO_NR_TICKET_COUNT AS EXPECTED_PROMO_NR_TICKET_COUNT      ");
        _sci_select.AppendLine ("           , 0 AS COLLECTED_BILL_COUNT                                                ");
        _sci_select.AppendLine ("           , 0 AS COLLECTED_TICKET_COUNT                                              ");
        _sci_select.AppendLine ("           , 0.00 AS COLLECTED_RE_TICKET_AMOUNT                                       ");
        _sci_select.AppendLine ("           , 0 AS COLLECTED_RE_TICKET_COUNT                                           ");
        _sci_select.AppendLine ("           , 0.00 AS COLLECTED_PROMO_RE_TICKET_AMOUNT                                 ");
        _sci_select.AppendLine ("           , 0 AS COLLECTED_PROMO_RE_TICKET_COUNT                                     ");
        _sci_select.AppendLine ("           , 0.00 AS COLLECTED_PROMO_NR_TICKET_AMOUNT                                 ");
        _sci_select.AppendLine ("           , 0 AS COLLECTED_PROMO_NR_TICKET_COUNT                                     ");
        _sci_select.AppendLine ("           , MC_STATUS AS COLLECTION_STATUS                                           ");
        _sci_select.AppendLine ("      FROM   MONEY_COLLECTIONS                                                        ");
        _sci_select.AppendLine ("INNER JOIN   TERMINALS                                                                ");
        _sci_select.AppendLine ("        ON   MONEY_COLLECTIONS.MC_TERMINAL_ID = TE_TERMINAL_ID                        ");

        // Collected mode reads only pending collections; every other mode also reads closed
        // balanced and closed in imbalance ones. The parameter values are bound below under the
        // same switch, so both switches must change together.
        switch ( this.CollectionMode )
        {
          case COLLECTION_MODE.MODE_COLLECTED:
            _sci_select.AppendLine ("     WHERE   MC_STATUS = @pStatus1                                                  ");
            break;

          default:
            _sci_select.AppendLine ("     WHERE   MC_STATUS IN (@pStatus, @pStatus1, @pStatus2)                          ");
            break;
        }

        // Ascending id order decides which collection takes a file entry when several share a
        // merge key: GetSoftCountCollections gives it to the first one.
        _sci_select.AppendLine ("  ORDER BY   MC_COLLECTION_ID ASC                                                     ");
        using (DB_TRX _db_trx = new DB_TRX())
        {
          using (SqlCommand _cmd = new SqlCommand(_sci_select.ToString(), _db_trx.SqlTransaction.Connection, _db_trx.SqlTransaction))
          {

            // @pStatus is bound in every mode; in collected mode the text does not reference it
            // and @pStatus1, set to PENDING, does the filtering.
            _cmd.Parameters.Add("@pStatus", SqlDbType.Int).Value = TITO_MONEY_COLLECTION_STATUS.PENDING;

            switch ( this.CollectionMode )
            {
              case COLLECTION_MODE.MODE_COLLECTED:
                _cmd.Parameters.Add("@pStatus1", SqlDbType.Int).Value = TITO_MONEY_COLLECTION_STATUS.PENDING;
                break;

              default:

                _cmd.Parameters.Add("@pStatus1", SqlDbType.Int).Value = TITO_MONEY_COLLECTION_STATUS.CLOSED_BALANCED;
                _cmd.Parameters.Add("@pStatus2", SqlDbType.Int).Value = TITO_MONEY_COLLECTION_STATUS.CLOSED_IN_IMBALANCE;
                break;
            }

            using (SqlDataAdapter _sci_data_adapter = new SqlDataAdapter(_cmd))
            {
              _sci_data_adapter.Fill(m_soft_counts_money_collection);
              // The caller gets a copy, so deleting or editing its rows leaves
              // m_soft_counts_money_collection as filled.
              MoneyCollection = m_soft_counts_money_collection.Copy();
            }

          }
        }

        return true;
      }
      catch ( Exception _ex )
      {
        Log.Exception(_ex);
      }

      return false;
    }

    /// <summary>
    /// Returns a datatable with the specific soft count detail
    /// </summary>
    /// <param name="DataDetailEntry"></param>
    /// <param name="SoftCountDataDetail"></param>
    /// <returns></returns>
    private Boolean GetSoftCountImportFileDetail (SOFT_COUNT_DATA_DETAIL DataDetailEntry, out DataTable SoftCountDataDetail, out SoftCount ProcessedSoftCount)
    {
      // Finds the file SoftCount for one merged row and returns a copy of its detail. The
      // dictionary key is rebuilt from the row: the stacker id as text, or the base name or floor
      // id read for its terminal from the lookup table.
      SoftCountDataDetail = new DataTable();
      Int64 _terminal_id = 0;
      String _base_name = String.Empty;
      String _floor_id = String.Empty;
      String _index = String.Empty;
      ProcessedSoftCount = new SoftCount();
      try
      {
        switch ( MachineIdType ) 
        {
          case ImportId.StackerId:
            _index = DataDetailEntry.StackerId.ToString();
            break;
          case ImportId.EGMBaseName:
            _terminal_id = DataDetailEntry.TerminalId;
            // A terminal without a lookup row leaves both names empty, and the empty string is
            // then looked up as the key.
            if ( GetSoftCountOneTerminalBaseNameFloorId(_terminal_id, out _base_name, out _floor_id) )
            {
              _index = _base_name;
            }
            break;
          case ImportId.EGMFloorId:
            _terminal_id = DataDetailEntry.TerminalId;
            if ( GetSoftCountOneTerminalBaseNameFloorId(_terminal_id, out _base_name, out _floor_id) )
            {
              _index = _floor_id;
            }
            break;
        }
        
        // On a miss the caller still gets a non-null SoftCount and an empty table with the file
        // detail schema, so it can go on with no file data; the false result is the only signal.
        if ( !SoftCountObject.m_soft_count.TryGetValue(_index, out ProcessedSoftCount) )
        {
          ProcessedSoftCount = new SoftCount();
          SoftCountDataDetail = ProcessedSoftCount.CreateSoftCountDetailsDatatable();

          return false;
        }

        // A copy is returned because GetSoftCountCollectionsDetail removes matched rows from it;
        // the SoftCount's own table is left intact.
        SoftCountDataDetail = ProcessedSoftCount.SoftCountDetails.Copy();

        return true;
      }
      catch ( Exception _ex )
      {
        Log.Exception(_ex);
      }

      return false;
    }

    /// <summary>
    /// Gets the money collection detail for an specific money collection id as a form of datatable
    /// </summary>
    /// <param name="CollectionId"></param>
    /// <param name="SoftCountDetail"></param>
    /// <returns></returns>
    private Boolean GetSoftCountMoneyCollectionDetailDataTable(Int64 CollectionId, out DataTable SoftCountDetail)
    {
      // Cuts the database detail rows of one collection out of m_soft_counts_detail into a new
      // table with the same schema. Returns false before the detail is loaded or when it lacks
      // COLLECTION_ID; a collection with no rows gives true and an empty table.
      SoftCountDetail = new DataTable();
      DataRow _dr;
      DataTable _dt_tmp;

      try
      {

        if ( m_soft_counts_detail == null ) { return false; }
        if ( !m_soft_counts_detail.Columns.Contains(SQL_COLUMN_COLLECTION_ID) ) { return false; }

        _dt_tmp = m_soft_counts_detail.Clone();

        _dt_tmp.Rows.Clear();

        // The id is appended unquoted, giving a numeric test such as COLLECTION_ID = 57; values
        // are then copied by column position, which matches because the target is a clone of the
        // source.
        DataRow[] _dr_array = m_soft_counts_detail.Select(SQL_COLUMN_COLLECTION_ID + " = " + CollectionId);
        foreach ( DataRow _data_row in _dr_array )
        {
          _dr = _dt_tmp.NewRow();
          for ( Int32 _i = 0; _i < m_soft_counts_detail.Columns.Count; _i++ )
          {
            _dr[_i] = _data_row[_i];
          }

          _dt_tmp.Rows.Add(_dr);
        }

        SoftCountDetail = _dt_tmp;

        return true;
      }
      catch ( Exception _ex )
      {
        Log.Exception(_ex);
      }

      return false;
    }

    /// <summary>
    /// Generates the money collection detail table with the data given
    /// </summary>
    /// <returns></returns>
    private Boolean FillSoftCountMoneyCollectionDetail()
    {
      // Passes an empty list, so the detail query reads every ticket rather than only those of the
      // temporary collection list.
      return FillSoftCountMoneyCollectionDetail(new List<Int64>());
    }

    /// <summary>
    /// Loads ticket and bill detail rows into m_soft_counts_detail in one batch. Only the count of
    /// MoneyCollections is read: a non-empty list restricts tickets to the temporary collections
    /// and, in cancel mode, switches the bill filter; the ids themselves are not sent.
    /// </summary>
    private Boolean FillSoftCountMoneyCollectionDetail(List<Int64> MoneyCollections)
    {
      StringBuilder _sci_select;
      _sci_select = new StringBuilder();
  
      m_soft_counts_detail = new DataTable();

      try
      {
        _sci_select = new StringBuilder();

        // #TEMP_COLLECTION holds the ids of collections in the wanted statuses, using the same
        // status switch and parameters as GetSoftCountMoneyCollection.
        _sci_select.AppendLine("  SELECT MC_COLLECTION_ID     ");
        _sci_select.AppendLine("  INTO #TEMP_COLLECTION	      ");
        _sci_select.AppendLine("  FROM MONEY_COLLECTIONS      ");

        switch ( this.CollectionMode )
        {
          case COLLECTION_MODE.MODE_COLLECTED:
            _sci_select.AppendLine("WHERE   MC_STATUS = @pStatus1");
            break;

          default:
            _sci_select.AppendLine("WHERE   MC_STATUS IN (@pStatus, @pStatus1, @pStatus2)");
            break;
        }

        // Tickets are copied with the validation number decrypted by the database function; that
        // value becomes TICKET_NUMBER, which GetSoftCountCollectionsDetail matches against the
        // file detail.
        _sci_select.AppendLine("SELECT	TI_TICKET_ID                                                ");
        _sci_select.AppendLine("			, DBO.DECRYPT(TI_VALIDATION_NUMBER)	AS TI_VALIDATION_NUMBER   ");
        _sci_select.AppendLine("			, TI_AMOUNT                                                   ");
        _sci_select.AppendLine("			, TI_VALIDATION_TYPE                                          ");
        _sci_select.AppendLine("			, TI_MONEY_COLLECTION_ID                                      ");
        _sci_select.AppendLine("			, TI_COLLECTED_MONEY_COLLECTION                               ");
        _sci_select.AppendLine("INTO #TEMP_TICKETS	                                                ");
        _sci_select.AppendLine("FROM  TICKETS                                                       ");

        // Without this filter every row of TICKETS is read; with it, only tickets assigned to or
        // already collected in one of the temporary collections.
        if ( MoneyCollections.Count > 0 )
        {
          _sci_select.AppendLine("WHERE TICKETS.TI_MONEY_COLLECTION_ID IN (SELECT MC_COLLECTION_ID FROM #TEMP_COLLECTION)         ");
          _sci_select.AppendLine("   OR TICKETS.TI_COLLECTED_MONEY_COLLECTION IN (SELECT  MC_COLLECTION_ID FROM #TEMP_COLLECTION) ");
        }

        // Ticket rows are tagged TYPE 0 and bill rows TYPE 1, the same literals
        // CheckBalanceUnBalanceDetail tests. Both halves return the same sixteen columns in the
        // same order, and GetSoftCountCollectionsDetail copies file detail rows into this shape by
        // column position.
        _sci_select.AppendLine("SELECT  0                             AS TYPE                                     ");
        _sci_select.AppendLine("      , TI_VALIDATION_NUMBER          AS TICKET_NUMBER                            ");
        _sci_select.AppendLine("      , TI_AMOUNT                     AS TICKET_AMOUNT                            ");
        _sci_select.AppendLine("      , TI_VALIDATION_TYPE            AS TICKET_VALIDATION_TYPE                   ");
        _sci_select.AppendLine("      , NULL                          AS TICKET_STATUS                            ");
        _sci_select.AppendLine("      , ''                            AS DENOMINATION                             ");
        _sci_select.AppendLine("      , NULL                          AS COLLECTED_BILLS_DENOMINATION_QUANTITY    ");
        _sci_select.AppendLine("      , NULL                          AS COLLECTED_BILLS_TOTAL_AMOUNT             ");
        _sci_select.AppendLine("      , NULL                          AS EXPECTED_BILLS_DENOMINATION_QUANTITY     ");
        _sci_select.AppendLine("      , NULL                          AS EXPECTED_BILLS_TOTAL_AMOUNT              ");
        // COLLECTION_ID is the collection the ticket is assigned to and TICKET_COLLECTED the
        // collection it was collected in; GetStatusTicket compares both with the collection being
        // processed.
        _sci_select.AppendLine("      , TI_MONEY_COLLECTION_ID        AS COLLECTION_ID                            ");
        _sci_select.AppendLine("      , NULL                          AS STACKER_ID                               ");
        _sci_select.AppendLine("      , NULL                          AS DENOMINATION_NUMERIC                     ");
        _sci_select.AppendLine("      , TI_COLLECTED_MONEY_COLLECTION AS TICKET_COLLECTED                         ");
        _sci_select.AppendLine("      , TI_TICKET_ID                  AS TICKET_ID                                ");
        _sci_select.AppendLine("      , NULL                          AS CAGE_MOVEMENT_ID                         ");
        _sci_select.AppendLine("FROM   #TEMP_TICKETS");
       
        // UNION rather than UNION ALL, so fully identical result rows are returned once.
        _sci_select.AppendLine("         UNION                                                                               ");
        _sci_select.AppendLine("        SELECT   1                       AS TYPE                                             ");
        _sci_select.AppendLine("               , NULL                    AS TICKET_NUMBER                                    ");
        _sci_select.AppendLine("               , NULL                    AS TICKET_AMOUNT                                    ");
        _sci_select.AppendLine("               , NULL                    AS TICKET_VALIDATION_TYPE                           ");
        _sci_select.AppendLine("               , NULL                    AS TICKET_STATUS                                    ");
        _sci_select.AppendLine("               , CAST(CTM_DENOMINATION AS NVARCHAR(50)) AS DENOMINATION                      ");
        _sci_select.AppendLine("               , NULL                    AS COLLECTED_BILLS_DENOMINATION_QUANTITY            ");
        _sci_select.AppendLine("               , NULL                    AS COLLECTED_BILLS_TOTAL_AMOUNT                     ");
        _sci_select.AppendLine("               , CTM_QUANTITY            AS EXPECTED_BILLS_DENOMINATION_QUANTITY             ");
        // Expected total per denomination is denomination times quantity, for example 20 × 15 =
        // 300.
        _sci_select.AppendLine("               , CTM_DENOMINATION * CTM_QUANTITY AS EXPECTED_BILLS_TOTAL_AMOUNT              ");
        _sci_select.AppendLine("               , CTM_MONEY_COLLECTION_ID AS COLLECTION_ID                                    ");
        _sci_select.AppendLine("               , NULL                    AS STACKER_ID                                       ");
        _sci_select.AppendLine("               , CTM_DENOMINATION        AS DENOMINATION_NUMERIC                             ");
        _sci_select.AppendLine("               , NULL                    AS TICKET_COLLECTED                                 ");
        _sci_select.AppendLine("               , NULL                    AS TICKET_ID                                        ");
        _sci_select.AppendLine("               , NULL                    AS CAGE_MOVEMENT_ID                                 ");
        _sci_select.AppendLine("          FROM   CASHIER_TERMINAL_MONEY                                                      ");
        _sci_select.AppendLine("     LEFT JOIN   MONEY_COLLECTIONS ON  CTM_MONEY_COLLECTION_ID = MC_COLLECTION_ID            ");

        // Cancel mode with a non-empty list reads the expected bills of collections in any of the
        // three statuses; otherwise only pending collections plus terminal money rows that have no
        // collection.
        if (this.CollectionMode == COLLECTION_MODE.MODE_CANCEL && MoneyCollections.Count > 0)
          _sci_select.AppendLine("       WHERE MC_STATUS IN (@pStatus, @pStatus1, @pStatus2)                                 ");

        else
        {
          _sci_select.AppendLine("        WHERE   MC_STATUS = @pStatus                                                       ");
          _sci_select.AppendLine("           OR   CTM_MONEY_COLLECTION_ID IS NULL                                            ");
        }

        // Grouping on denomination, quantity and collection id leaves one row per distinct
        // combination.
        _sci_select.AppendLine("      GROUP BY   CTM_DENOMINATION, CTM_QUANTITY, CTM_MONEY_COLLECTION_ID                     ");

        // The temporary tables are dropped at the end of the batch, so a later batch on the same
        // connection can create them again.
        _sci_select.AppendLine("DROP TABLE #TEMP_TICKETS");
        _sci_select.AppendLine("DROP TABLE #TEMP_COLLECTION");

        using (DB_TRX _db_trx = new DB_TRX())
        {
          using (SqlCommand _cmd = new SqlCommand(_sci_select.ToString(), _db_trx.SqlTransaction.Connection, _db_trx.SqlTransaction))
          {

            _cmd.Parameters.Add("@pStatus", SqlDbType.Int).Value = TITO_MONEY_COLLECTION_STATUS.PENDING;

            switch ( this.CollectionMode )
            {
              case COLLECTION_MODE.MODE_COLLECTED:
                _cmd.Parameters.Add("@pStatus1", SqlDbType.Int).Value = TITO_MONEY_COLLECTION_STATUS.PENDING;
                break;

              default:

                _cmd.Parameters.Add("@pStatus1", SqlDbType.Int).Value = TITO_MONEY_COLLECTION_STATUS.CLOSED_BALANCED;
                _cmd.Parameters.Add("@pStatus2", SqlDbType.Int).Value = TITO_MONEY_COLLECTION_STATUS.CLOSED_IN_IMBALANCE;
                break;
            }

            using (SqlDataAdapter _sci_data_adapter = new SqlDataAdapter(_cmd))
            {
              _sci_data_adapter.Fill(m_soft_counts_detail);
            }
          }
        }

        return true;
      }
      catch ( Exception _ex )
      {
        Log.Exception(_ex);
      }

      return false;

    }

    /// <summary>
    /// Fills the datatable with all content from terminals table TLC_TERMINAL_ID AND TLC_BASE_NAME
    /// And calculates the BaseName for an specific FloorId
    /// </summary>
    /// <returns></returns>
    private Boolean FillSoftCountAllTerminals()
    {
      StringBuilder _sci_select;
      _sci_select = new StringBuilder();

      // Loads terminal id, floor id and base name for every terminal listed in
      // TERMINALS_LAST_CHANGED, ordered by terminal id. Both lookup methods search only this
      // in-memory copy, so terminals added after construction are not seen.
      m_soft_counts_terminals = new DataTable();

      try
      {

        _sci_select = new StringBuilder();
        _sci_select.AppendLine("      SELECT    TLC.TLC_TERMINAL_ID     AS TERMINAL_ID    ");
        _sci_select.AppendLine("              , TE.TE_FLOOR_ID          AS FLOOR_ID       ");
        _sci_select.AppendLine("              , TLC.TLC_BASE_NAME       AS BASE_NAME      ");
        _sci_select.AppendLine("        FROM    TERMINALS_LAST_CHANGED  AS TLC            ");
        _sci_select.AppendLine("  INNER JOIN    TERMINALS               AS TE             ");
        _sci_select.AppendLine("             ON TE.TE_TERMINAL_ID = TLC.TLC_TERMINAL_ID   ");
        _sci_select.AppendLine("    ORDER BY    TE.TE_TERMINAL_ID                         ");

        using ( DB_TRX _db_trx = new DB_TRX() )
        using ( SqlCommand _cmd = new SqlCommand(_sci_select.ToString(), _db_trx.SqlTransaction.Connection, _db_trx.SqlTransaction) )
        {

          using ( SqlDataAdapter _sci_duplicated_data_adapter = new SqlDataAdapter(_cmd) )
          {
            _sci_duplicated_data_adapter.Fill(m_soft_counts_terminals);
          }
        }

        return true;
      }
      catch ( Exception _ex )
      {
        Log.Exception(_ex);
      }

      return false;
    }

    /// <summary>
    /// Gets one TERMINAL ID from FLOORID founded in terminals
    /// </summary>
    /// <param name="FloorId"></param>
    /// <param name="BaseName"></param>
    /// <returns></returns>
    private Int64 GetSoftCountOneTerminalId(String FloorId, String BaseName)
    {

      // Resolves a terminal id by floor id first and by base name second; an empty argument skips
      // that search. Single quotes are doubled for the Select expression, so floor id A'1 becomes
      // FLOOR_ID = 'A''1'. The first matching row wins; no match gives 0 and an exception gives
      // -1.
      try
      {
        DataRow[] _terminal_row;
        if ( FloorId != String.Empty )
        {
          _terminal_row = m_soft_counts_terminals.Select("FLOOR_ID = '" + (FloorId ?? String.Empty).Replace("'", "''") + "'");

          if ( _terminal_row != null && _terminal_row.Length > 0 )
          {
            return (Int32)_terminal_row[0][SQL_COLUMN_TERMINAL_ID];
          }
        }

        if ( BaseName != String.Empty )
        {
          _terminal_row = m_soft_counts_terminals.Select("BASE_NAME = '" + (BaseName ?? String.Empty).Replace("'", "''") + "'");

          if ( _terminal_row != null && _terminal_row.Length > 0 )
          {
            return (Int32)_terminal_row[0][SQL_COLUMN_TERMINAL_ID];
          }
        }

        return 0;
      }
      catch ( Exception _ex )
      {
        Log.Exception(_ex);
      }

      return -1;
    }

    /// <summary>
    /// Gets the terminal data for one id
    /// </summary>
    /// <param name="TerminalId"></param>
    /// <param name="BaseName"></param>
    /// <param name="FloorId"></param>
    /// <returns></returns>
    public Boolean GetSoftCountOneTerminalBaseNameFloorId(Int64 TerminalId, out String BaseName, out String FloorId)
    {

      // Reads base name and floor id of one terminal from the lookup table. An unknown terminal or
      // a null column leaves the empty string and still returns true; only an exception returns
      // false.
      BaseName = String.Empty;
      FloorId = String.Empty;
      try
      {
        DataRow[] _terminal_row = m_soft_counts_terminals.Select(SQL_COLUMN_TERMINAL_ID + " = " + TerminalId);
        if ( _terminal_row != null && _terminal_row.Length > 0 )
        {
          if ( !_terminal_row[0].IsNull(SQL_COLUMN_FLOOR_ID) )
          {
            FloorId = (String)_terminal_row[0][SQL_COLUMN_FLOOR_ID];
          }
          
          if ( !_terminal_row[0].IsNull(SQL_COLUMN_BASE_NAME) )
          {
            BaseName = (String)_terminal_row[0][SQL_COLUMN_BASE_NAME];
          }
        }

        return true;
      }
      catch ( Exception _ex )
      {
        Log.Exception(_ex);
      }

      return false;
    }

    /// <summary>
    /// Checks if this money collection is going to be collected or not
    /// </summary>
    /// <param name="MoneyCollectionId"></param>
    /// <returns></returns>
    private Boolean IsMoneyCollectionCollected(Int64 MoneyCollectionId)
    {
      // True when any SoftCount of the file targets this collection id. In cancel mode this
      // decides which database collections stay in the merge: only those this soft count was
      // applied to.
      try
      {
        foreach ( KeyValuePair<String, SoftCount> _soft_count_pair in this.SoftCountObject.m_soft_count )
        {
          if ( _soft_count_pair.Value.m_target_collection_id == MoneyCollectionId )
          {
            return true;
          }
        }
      }
      catch ( Exception _ex )
      {
        Log.Exception(_ex);
      }


      return false;
    }

    /// <summary>
    /// Checks the object imported and the database
    /// </summary>
    /// <param name="DrDetailTicket"></param>
    /// <param name="CollectionId"></param>
    /// <returns></returns>
    private STATUS_TICKET GetStatusTicket(DataRow DrDetailTicket, Int64 CollectionId)
    {
      // Decides whether a ticket listed in the database and found in the file may be collected
      // into CollectionId, reading both ticket columns as loaded. Example: TICKET_COLLECTED 42
      // with CollectionId 57 matches none of the OK cases and returns an error.
      try
      {
        // It is not collected
        if ( DrDetailTicket.IsNull(SQL_COLUMN_COLLECTION_ID) && DrDetailTicket.IsNull(SQL_COLUMN_TICKET_COLLECTED) )
        {
          return STATUS_TICKET.TICKET_STATUS_OK;
        }

        // Already marked as collected into this same collection is accepted.
        if ( !DrDetailTicket.IsNull(SQL_COLUMN_TICKET_COLLECTED)
           && (Int64)DrDetailTicket[SQL_COLUMN_TICKET_COLLECTED] == CollectionId)
        {
          return STATUS_TICKET.TICKET_STATUS_OK;
        }

        // Ticket had been collected but it is getting collected now
        if ( !DrDetailTicket.IsNull(SQL_COLUMN_COLLECTION_ID)
        && (Int64)DrDetailTicket[SQL_COLUMN_COLLECTION_ID] == CollectionId
        && DrDetailTicket.IsNull(SQL_COLUMN_TICKET_COLLECTED) )
        {
          // Assigned to this collection and not collected yet.
          return STATUS_TICKET.TICKET_STATUS_OK;
        }

        // Ticket had been collected and it is not getting collected now
        // Ticket had been collected but is getting collected in a different collection
        return STATUS_TICKET.TICKET_STATUS_ERROR;
      }
      catch ( Exception _ex )
      {
        Log.Exception(_ex);
      }

      // An exception, such as a column value that does not unbox to Int64, also reports an error.
      return STATUS_TICKET.TICKET_STATUS_ERROR;
    }

    /// <summary>
    /// Gets the cashier session id given the money collection id
    /// </summary>
    /// <param name="MoneyCollectionId"></param>
    /// <param name="CashierSessionId"></param>
    /// <returns></returns>
    public Boolean GetCashierSessionId(Int64 MoneyCollectionId, out Int64 CashierSessionId)
    {
      // Reads the cashier session of one collection in its own transaction. A missing collection
      // returns false; a null session id makes GetInt64 throw, which is logged and also returns
      // false.
      CashierSessionId = 0;

      try
      {
        StringBuilder _sci_select = new StringBuilder();

        _sci_select.AppendLine("    SELECT   MC_CASHIER_SESSION_ID                  ");
        _sci_select.AppendLine("      FROM   MONEY_COLLECTIONS                      ");
        _sci_select.AppendLine("     WHERE   MC_COLLECTION_ID = @pMoneyCollectionId ");

        using ( DB_TRX _db_trx = new DB_TRX() )
        using ( SqlCommand _cmd = new SqlCommand(_sci_select.ToString(), _db_trx.SqlTransaction.Connection, _db_trx.SqlTransaction) )
        {
          _cmd.Parameters.Add("@pMoneyCollectionId", SqlDbType.BigInt).Value = MoneyCollectionId;

          using ( SqlDataReader _sql_reader = _cmd.ExecuteReader() )
          {
            if ( !_sql_reader.Read() )
            {
              return false;
            }

            CashierSessionId = _sql_reader.GetInt64(0);
          }
        }

        return true;
      }
      catch ( Exception _ex )
      {
        Log.Exception(_ex);
      }

      return false;
    }
        
    #region MergeSoftCountMoneyCollection

    /// <summary>
    /// Gets the soft count data from one money collection
    /// </summary>
    /// <param name="DataDetailEntry"></param>
    /// <param name="RemoveWithOutCollectionId"></param>
    /// <param name="SoftCountDataBillsTicketsDetail"></param>
    /// <returns></returns>
    public Boolean GetSoftCountCollectionsDetail(SOFT_COUNT_DATA_DETAIL DataDetailEntry, Boolean RemoveWithOutCollectionId, ref DataTable SoftCountDataBillsTicketsDetail)
    {
      try
      {
        // Matches the database detail of one collection with the file detail of its SoftCount and
        // returns ticket, bill and total rows. RemoveWithOutCollectionId false is view and
        // balance-check mode: results are cached per import index and a ticket total row is added.
        // True is collect mode, used by GetAllCollectionDetails: the cache is neither read nor
        // written.
        SoftCountDataBillsTicketsDetail = new DataTable();
        DataTable _soft_count_file;
        DataTable _money_collection_detail;
        DataRow[] _drs_found;
        DataRow _dr;
        SoftCount _sc;

        Int64 _expected_tickets = 0;
        Int64 _collected_tickets = 0;

        // The result is not checked: with no file entry the file table is empty, so every database
        // ticket becomes pending and no bill row receives collected quantities.
        GetSoftCountImportFileDetail(DataDetailEntry, out _soft_count_file, out _sc);

        // A cached table is returned as is; EditSoftCountMergedRows removes entries to force a
        // rebuild. A cache miss sets the ref argument to null until the final assignment, so a
        // false return after this point leaves it null.
        if ( !RemoveWithOutCollectionId && SoftCountObject.m_merged_details.TryGetValue(DataDetailEntry.ImportIndex, out SoftCountDataBillsTicketsDetail) )
        {
          return true;
        }

        if ( !GetSoftCountMoneyCollectionDetailDataTable(DataDetailEntry.CollectionId, out _money_collection_detail) )
        {
          Log.Message("An error occurred in function GetSoftCountCollectionsDetail (GetSoftCountMoneyCollectionDetailDataTable).");

          return false;
        }

        // Number of ticket rows the database expects for this collection, for example 12; it is
        // written into ticket rows and the total row.
        _expected_tickets = _money_collection_detail.Select(SQL_COLUMN_TYPE + " = " + (Int32)TYPE_ROW_TICKET_BILL.TICKET).Length;

        foreach ( DataRow _dr_detail in _money_collection_detail.Rows )
        {

          if ( (TYPE_ROW_TICKET_BILL)_dr_detail[SQL_COLUMN_TYPE] == TYPE_ROW_TICKET_BILL.TICKET )
          {

            // The ticket number is appended unquoted. A found file row is removed so it cannot
            // match again, and whatever remains in the file table afterwards is treated as extra.
            _drs_found = _soft_count_file.Select(SQL_COLUMN_TICKET_NUMBER + " = " + _dr_detail[SQL_COLUMN_TICKET_NUMBER]);
            if ( _drs_found != null && _drs_found.Length > 0 )
            {
              // GetStatusTicket must read COLLECTION_ID before the next line replaces it with the
              // collection being processed.
              _dr_detail[SQL_COLUMN_TICKET_STATUS] = GetStatusTicket(_dr_detail, DataDetailEntry.CollectionId);
              _dr_detail[SQL_COLUMN_COLLECTION_ID] = DataDetailEntry.CollectionId;
              // Ticket rows carry the NOT_COLLECTED value as denomination, so all tickets of a
              // collection share one face value in InsertMoneyCollectionDetails and one sentinel
              // row in GetAllSumCollectionDenom.
              _dr_detail[SQL_COLUMN_DENOMINATION] = (Int32)TITA_INTERNAL_DENOMINATION.NOT_COLLECTED;
              _dr_detail[SQL_COLUMN_DENOMINATION_NUMERIC] = (Int32)TITA_INTERNAL_DENOMINATION.NOT_COLLECTED;

              // Collect mode stores expected as the ticket total and collected as 1, which is the
              // collected value InsertMoneyCollectionDetails inserts for the first ticket of a
              // collection; view mode fills the two columns the other way round.
              if ( !RemoveWithOutCollectionId )
              {
                _dr_detail[SQL_COLUMN_EXPECTED_BILLS_QUANTITY] = 1;
                _dr_detail[SQL_COLUMN_COLLECTED_BILLS_QUANTITY] = _expected_tickets;
              }
              else
              {
                _dr_detail[SQL_COLUMN_EXPECTED_BILLS_QUANTITY] = _expected_tickets;
                _dr_detail[SQL_COLUMN_COLLECTED_BILLS_QUANTITY] = 1;
              }

              _soft_count_file.Rows.Remove(_drs_found[0]);

              _collected_tickets++;
            }
            else
            {
              // A database ticket absent from the file stays PENDING; CheckBalanceUnBalanceDetail
              // turns that into a denomination imbalance and the collect step does not write it.
              _dr_detail[SQL_COLUMN_TICKET_STATUS] = STATUS_TICKET.TICKET_STATUS_PENDING;
              _dr_detail[SQL_COLUMN_EXPECTED_BILLS_QUANTITY] = _expected_tickets;
              if ( !RemoveWithOutCollectionId )
              {
                _dr_detail[SQL_COLUMN_COLLECTED_BILLS_QUANTITY] = 0;
              }
              _dr_detail[SQL_COLUMN_DENOMINATION] = (Int32)TITA_INTERNAL_DENOMINATION.NOT_COLLECTED;
              _dr_detail[SQL_COLUMN_DENOMINATION_NUMERIC] = (Int32)TITA_INTERNAL_DENOMINATION.NOT_COLLECTED;
            }

          }
          decimal _collected_cell;
          // The numeric denomination is read as text, converted from the local number format and
          // parsed; a value that does not parse leaves the bill row without file data.
          if ( (TYPE_ROW_TICKET_BILL)_dr_detail[SQL_COLUMN_TYPE] == TYPE_ROW_TICKET_BILL.BILL
             && Decimal.TryParse(Format.LocalNumberToDBNumber(_dr_detail[SQL_COLUMN_DENOMINATION_NUMERIC].ToString()), out _collected_cell) )
          {
            _dr_detail[SQL_COLUMN_DENOMINATION] = _collected_cell;
            // The file row with the same numeric denomination supplies collected quantity and
            // total and is removed, so each file denomination fills at most one database row.
            // Example: expected 20 × 15 and file 20 × 14 gives a row with expected 15 and
            // collected 14.
            _drs_found = _soft_count_file.Select(SQL_COLUMN_DENOMINATION_NUMERIC + " = " + _collected_cell);

            if ( _drs_found != null && _drs_found.Length > 0 )
            {
              _dr_detail[SQL_COLUMN_DENOMINATION_NUMERIC] = _drs_found[0][SQL_COLUMN_DENOMINATION_NUMERIC];
              _dr_detail[SQL_COLUMN_COLLECTED_BILLS_QUANTITY] = _drs_found[0][SQL_COLUMN_COLLECTED_BILLS_QUANTITY];
              _dr_detail[SQL_COLUMN_COLLECTED_BILLS_TOTAL] = _drs_found[0][SQL_COLUMN_COLLECTED_BILLS_TOTAL];
              _dr_detail[SQL_COLUMN_COLLECTION_ID] = DataDetailEntry.CollectionId;

              _soft_count_file.Rows.Remove(_drs_found[0]);
            }
          }
        }


        // What remains had no database counterpart: extra tickets, and bills of denominations the
        // collection did not expect.
        foreach ( DataRow _sofr_count_dr in _soft_count_file.Rows )
        {
          // In collect mode a file row whose collection id converts to 0 is given this collection,
          // so it is written together with the others.
          if ( Convert.ToInt64(_sofr_count_dr[SQL_COLUMN_COLLECTION_ID]) == 0 && RemoveWithOutCollectionId )
          {
            _sofr_count_dr[SQL_COLUMN_COLLECTION_ID] = DataDetailEntry.CollectionId;
          }

          //Put not collected ticket to list
          _dr = _money_collection_detail.NewRow();
          // Copies by position over the file table's columns, which relies on the SoftCount detail
          // table having the same leading column order as the detail query.
          for ( Int32 _i = 0; _i < _soft_count_file.Columns.Count; _i++ )
          {
            _dr[_i] = _sofr_count_dr[_i];
          }

          // An extra ticket is accepted as OK with validation type SYSTEM; its expected quantity
          // is the SoftCount's ticket count and it counts as collected.
          if ( (Int32)_sofr_count_dr[SQL_COLUMN_TYPE] == (Int32)TYPE_ROW_TICKET_BILL.TICKET )
          {
            _dr[SQL_COLUMN_TICKET_STATUS] = STATUS_TICKET.TICKET_STATUS_OK;
            _dr[SQL_COLUMN_TICKET_VALIDATION_TYPE] = TITO_VALIDATION_TYPE.SYSTEM;
            _dr[SQL_COLUMN_DENOMINATION] = (Int32)TITA_INTERNAL_DENOMINATION.NOT_COLLECTED;
            _dr[SQL_COLUMN_DENOMINATION_NUMERIC] = (Int32)TITA_INTERNAL_DENOMINATION.NOT_COLLECTED;
            _dr[SQL_COLUMN_EXPECTED_BILLS_QUANTITY] = _sc.TicketList.m_total_tickets_count;
            _dr[SQL_COLUMN_COLLECTED_BILLS_QUANTITY] = 1;
            _collected_tickets++;
          }

          _money_collection_detail.Rows.Add(_dr);
        }

        // View mode appends a summary row comparing collected tickets, matched plus extra, with
        // expected tickets, for example 11 against 12.
        if ( !RemoveWithOutCollectionId )
        {
          _dr = _money_collection_detail.NewRow();
          _dr[SQL_COLUMN_TYPE] = TYPE_ROW_TICKET_BILL.TOTAL_TICKET;
          _dr[SQL_COLUMN_DENOMINATION] = Resource.String("STR_TITO_FILE_COLLECTION_TOTAL_TICKETS");
          _dr[SQL_COLUMN_COLLECTED_BILLS_QUANTITY] = _collected_tickets;
          _dr[SQL_COLUMN_EXPECTED_BILLS_QUANTITY] = _expected_tickets;
          _dr[SQL_COLUMN_COLLECTION_ID] = DataDetailEntry.CollectionId;
          _money_collection_detail.Rows.Add(_dr);
        }

        // Make sure the money collection detail is sorted by denomination
        _money_collection_detail.DefaultView.Sort = SQL_COLUMN_DENOMINATION_NUMERIC + " DESC";
        // ToTable builds a new sorted table, so the returned and cached object is separate from
        // the slice taken from m_soft_counts_detail.
        _money_collection_detail = _money_collection_detail.DefaultView.ToTable();

        if ( !RemoveWithOutCollectionId )
        {
          // Reached only after a cache miss for this index, so Add does not find the key already
          // present.
          SoftCountObject.m_merged_details.Add(DataDetailEntry.ImportIndex, _money_collection_detail);
        }

        SoftCountDataBillsTicketsDetail = _money_collection_detail;

        return true;

      }
      catch ( Exception _ex )
      {
        Log.Exception(_ex);
      }

      return false;
    }

    /// <summary>
    /// Merges the data from the import file with the money collections from the center
    /// </summary>
    /// <returns></returns>
    public Boolean GetSoftCountCollections()
    {
      DataTable _soft_count_file;
      DataTable _money_collection;
      DataRow[] _drs_found;
      DataRow _dr;
      String _field = String.Empty;
      Int32 _import_index = 0;

      // Builds the merged summary: one row per database collection, with the file's collected
      // figures copied in when a file entry has the same merge key, then, in collected mode, one
      // row per unmatched file entry. Assigning through the setter first also keeps the lazy
      // getter from calling back into this method.
      MergedCollectionSoftCount = new DataTable();

      try
      {
        // The file must be read first: it sets MachineIdType, which MergedField reads below.
        if ( !GetSoftCountImportFile(out _soft_count_file) )
        {
          Log.Message("An error occurred in function GetSoftCountCollections (GetSoftCountImportFile).");

          return false;
        }

        if ( !GetSoftCountMoneyCollection(out _money_collection) )
        {
          Log.Message("An error occurred in function GetSoftCountCollections (GetSoftCountMoneyCollection).");

          return false;
        }

        _field = this.MergedField;
        // The list is rebuilt on every merge; ids are added only for rows that have a merge key.
        m_money_collection_central.Clear();

        foreach ( DataRow _mc_dr in _money_collection.Rows )
        {
          // In cancel mode, collections no SoftCount targets are marked deleted. Filled rows are
          // Unchanged, so Delete only marks them and the loop can continue; AcceptChanges below
          // removes them.
          if ( this.CollectionMode == COLLECTION_MODE.MODE_CANCEL && !IsMoneyCollectionCollected((Int64)_mc_dr[SQL_COLUMN_COLLECTION_ID]) )
          {
            _mc_dr.Delete();

            continue;
          }

          // Import indexes are consecutive over the rows kept: with three collections where the
          // second is dropped they become 0 and 1, and file-only rows continue the count.
          _mc_dr[SQL_COLUMN_IMPORT_INDEX] = _import_index;
          _import_index++;

          // A collection with no value in the key column, such as no stacker id in a stacker
          // import, cannot match any file entry and is shown as database only, unchecked.
          if ( _mc_dr.IsNull(_field) )
          {
            _mc_dr[SQL_COLUMN_NON_IMPORT] = STATUS_DATA_CENTRAL.STATUS_DATA_CENTRAL_NOT_IN_XML_IN_DB;
            _mc_dr[SQL_COLUMN_CHECKED] = false;

            continue;
          }

          // The key is appended unquoted, so numeric ids compare as numbers. The file entry is
          // removed once taken, so a later collection with the same key ends up database only.
          _drs_found = _soft_count_file.Select(_field + " = " + _mc_dr[_field]);
          if ( _drs_found != null && _drs_found.Length > 0 )
          {
            _mc_dr[SQL_COLUMN_COLLECTED_BILLS] = _drs_found[0][SQL_COLUMN_COLLECTED_BILLS];
            _mc_dr[SQL_COLUMN_COLLECTED_TICKETS] = _drs_found[0][SQL_COLUMN_COLLECTED_TICKETS];
            _mc_dr[SQL_COLUMN_COLLECTED_BILL_COUNT] = _drs_found[0][SQL_COLUMN_COLLECTED_BILL_COUNT];
            _mc_dr[SQL_COLUMN_COLLECTED_TICKET_COUNT] = _drs_found[0][SQL_COLUMN_COLLECTED_TICKET_COUNT];
            _mc_dr[SQL_COLUMN_COLLECTED_RE_TICKET_AMOUNT] = _drs_found[0][SQL_COLUMN_COLLECTED_RE_TICKET_AMOUNT];
            _mc_dr[SQL_COLUMN_COLLECTED_RE_TICKET_COUNT] = _drs_found[0][SQL_COLUMN_COLLECTED_RE_TICKET_COUNT];
            _mc_dr[SQL_COLUMN_COLLECTED_PROMO_RE_TICKET_AMOUNT] = _drs_found[0][SQL_COLUMN_COLLECTED_PROMO_RE_TICKET_AMOUNT];
            _mc_dr[SQL_COLUMN_COLLECTED_PROMO_RE_TICKET_COUNT] = _drs_found[0][SQL_COLUMN_COLLECTED_PROMO_RE_TICKET_COUNT];
            _mc_dr[SQL_COLUMN_COLLECTED_PROMO_NR_TICKET_AMOUNT] = _drs_found[0][SQL_COLUMN_COLLECTED_PROMO_NR_TICKET_AMOUNT];
            _mc_dr[SQL_COLUMN_COLLECTED_PROMO_NR_TICKET_COUNT] = _drs_found[0][SQL_COLUMN_COLLECTED_PROMO_NR_TICKET_COUNT];

            _soft_count_file.Rows.Remove(_drs_found[0]);
          }
          else
          {
            _mc_dr[SQL_COLUMN_NON_IMPORT] = STATUS_DATA_CENTRAL.STATUS_DATA_CENTRAL_NOT_IN_XML_IN_DB;
            _mc_dr[SQL_COLUMN_CHECKED] = false;
          }

          // Every keyed collection is recorded, matched or not; this list drives the detail load
          // in collected mode.
          m_money_collection_central.Add((Int64)_mc_dr[SQL_COLUMN_COLLECTION_ID]);
        }

        // Only collected mode lists file entries without a collection; they take COLLECTION_ID
        // from the file row, where it was never set, and are marked file only.
        if ( this.CollectionMode == COLLECTION_MODE.MODE_COLLECTED )
        {
          // Entries of the file without money collection in the center
          foreach ( DataRow _file_dr in _soft_count_file.Rows )
          {
            _dr = _money_collection.NewRow();
            _dr[SQL_COLUMN_STACKER_ID] = _file_dr[SQL_COLUMN_STACKER_ID];
            _dr[SQL_COLUMN_FLOOR_ID] = _file_dr[SQL_COLUMN_FLOOR_ID];
            _dr[SQL_COLUMN_TERMINAL_ID] = _file_dr[SQL_COLUMN_TERMINAL_ID];
            _dr[SQL_COLUMN_COLLECTED_BILLS] = _file_dr[SQL_COLUMN_COLLECTED_BILLS];
            _dr[SQL_COLUMN_COLLECTED_TICKETS] = _file_dr[SQL_COLUMN_COLLECTED_TICKETS];
            _dr[SQL_COLUMN_EXPECTED_BILLS] = _file_dr[SQL_COLUMN_EXPECTED_BILLS];
            _dr[SQL_COLUMN_EXPECTED_TICKETS] = _file_dr[SQL_COLUMN_EXPECTED_TICKETS];
            _dr[SQL_COLUMN_COLLECTION_ID] = _file_dr[SQL_COLUMN_COLLECTION_ID];
            _dr[SQL_COLUMN_NON_IMPORT] = STATUS_DATA_CENTRAL.STATUS_DATA_CENTRAL_NOT_IN_DB_IN_XML;
            _dr[SQL_COLUMN_CHECKED] = false;
            _dr[SQL_COLUMN_IMPORT_INDEX] = _import_index;
            _import_index++;

            _money_collection.Rows.Add(_dr);
          }
        }
        else
        {
          // Cancel mode accepts the changes, which removes the rows deleted above from the table.
          _money_collection.AcceptChanges();
        }

        // Final order is stacker id then collection id, both descending; import indexes, not
        // positions, identify rows from here on.
        _money_collection.DefaultView.Sort = SQL_COLUMN_STACKER_ID + " DESC, " + SQL_COLUMN_COLLECTION_ID + " DESC";
        MergedCollectionSoftCount = _money_collection.DefaultView.ToTable();

        return true;
      }
      catch ( Exception _ex )
      {
        Log.Exception(_ex);
      }

      return false;
    }

    /// <summary>
    /// Collect the specified money collections in the specified cage session.
    /// </summary>
    /// <param name="MoneyCollections"></param>
    /// <param name="UserID"></param>
    /// <param name="UserName"></param>
    /// <param name="CageSessionID"></param>
    /// <param name="TicketErrors"></param>
    /// <param name="_trx"></param>
    /// <returns></returns>
    public Boolean CollectSoftCounts(List<Int64> MoneyCollections, Int32 UserID, String UserName, Int64 CageSessionID, out DataTable TicketErrors, DB_TRX _trx)
    {
      // Collects the chosen collections of this soft count. Every write uses the caller's
      // transaction, which this method neither commits nor rolls back; a false return stops at the
      // first failing step. Reads of the merged and detail tables use data built by
      // MergedCollectionSoftCount beforehand.
      TicketErrors = new DataTable();
      m_user_id = UserID;
      m_user_name = UserName;
      m_cage_session = CageSessionID;

      // Target collection, stacker, terminal and floor are set on each SoftCount before
      // SetCollectedStatus stores them.
      if ( !UpdateSoftCountClass(MoneyCollections) )
      {
        Log.Message("An error occurred in CollectSoftCounts() -UpdateSoftCountClass()-");
        return false;
      }

      if ( !m_imported_soft_count_obj.SetCollectedStatus(_trx.SqlTransaction, UserID, CageSessionID, MoneyCollections) )
      {
        Log.Message("An error occurred in CollectSoftCounts() -SetCollectedStatus()-");
        return false;
      }

      DataTable _cage_mov;

      // Cage movements come before tickets: UpdateCollectedTickets reads the movement id of each
      // collection, including ids just created by the insert branch.
      if ( !UpdateCageMovements(MoneyCollections, out _cage_mov, _trx) )
      {
        Log.Message("An error occurred in CollectSoftCounts() -UpdateCageMovements()-");
        return false;
      }

      if ( !UpdateSoftCountsMoneyCollections(MoneyCollections,_trx) )
      {
        Log.Message("An error occurred in CollectSoftCounts() -UpdateSoftCountsMoneyCollections()-");
        return false;
      }

      DataTable _collection_details;
      DataTable _cage_stock;
      // Builds collect-mode detail rows and the per-denomination stock totals in one pass over the
      // collections.
      if ( !GetAllCollectionDetails(MoneyCollections, out _collection_details, out _cage_stock) )
      {
        Log.Message("An error occurred in CollectSoftCounts() -GetAllCollectionDetails()-");
        return false;
      }

      if ( !InsertMoneyCollectionDetails(_collection_details, _trx.SqlTransaction) )
      {
        Log.Message("An error occurred in CollectSoftCounts() -InsertMoneyCollectionDetails()-");
        return false;
      }

      // TicketErrors holds tickets already marked as collected; the caller receives it even on
      // success, and here it only changes the log text when this step fails.
      if ( !UpdateCollectedTickets(_collection_details, _cage_mov, _trx.SqlTransaction, out TicketErrors) )
      {
        if(TicketErrors.Rows.Count > 0)
          Log.Message("An error occurred in CollectSoftCounts() -UpdateCollectedTickets()-  Some tickets are allready Claimed");
        else
          Log.Message("An error occurred in CollectSoftCounts() -UpdateCollectedTickets()- ");

        return false;
      }

      if ( !UpdateCageStock(_cage_stock, _trx.SqlTransaction) )
      {
        Log.Message("An error occurred in CollectSoftCounts() -UpdateCageStock()-");
        return false;
      }
      
      // Deposits, cage meters and session closes run last and read the file totals by collection.
      if ( !UpdateMobileBankCashierMovementsAndCageMeters(MoneyCollections, _trx.SqlTransaction) )
      {
        Log.Message("An error occurred in CollectSoftCounts() -UpdateMobileBankCashierMovementsAndCageMeters()-");
        return false;
      }

      return true;
    }
    private Boolean UpdateSoftCountClass(List<Int64> MoneyCollections)
    {
      // Copies each collection's target ids from its merged row onto the SoftCount found by
      // GetStackerByMC; a null stacker id is stored as 0. Each id must match exactly one merged
      // row, otherwise false is returned and SoftCounts handled earlier keep the values already
      // set.
      try
      {
        SoftCount _sc;
        DataRow[] _drs;
        String _key;
        foreach ( Int64 _money_collection in MoneyCollections )
        {
          _drs = MergedCollectionSoftCount.Select("COLLECTION_ID = " + _money_collection);
          if ( _drs.Length != 1 )
          {
            return false;
          }
          _key = GetStackerByMC((Int64)_drs[0][SQL_COLUMN_COLLECTION_ID]);

          this.m_imported_soft_count_obj.GetSoftCount(_key, out _sc);

          _sc.m_target_collection_id = (Int64)_drs[0][SQL_COLUMN_COLLECTION_ID];
          _sc.m_target_stacker_id = Convert.ToInt64(_drs[0].IsNull(SQL_COLUMN_STACKER_ID) ? 0 : _drs[0][SQL_COLUMN_STACKER_ID]);
          _sc.m_target_terminal_id = Convert.ToInt64(_drs[0][SQL_COLUMN_TERMINAL_ID]);
          _sc.m_target_floor_id = _drs[0][SQL_COLUMN_FLOOR_ID].ToString();
        }
      }
      catch ( Exception _ex )
      {
        Log.Exception(_ex);
        return false;
      }

      return true;
    }
    /// <summary>
    /// Reads the cage movements, gives each a new status from the balance check, then writes them;
    /// the &amp;&amp; chain stops at the first false.
    /// </summary>
    private Boolean UpdateCageMovements(List<Int64> MoneyCollections, out DataTable CageMovements, DB_TRX _trx)
    {
      if ( GetSoftCountCageMovements(MoneyCollections, out CageMovements, _trx.SqlTransaction)
      && ProcessCageMovements(CageMovements, MoneyCollections)
      && UpdateCageMovements(CageMovements, _trx.SqlTransaction) )
      {
        return true;
      }

      return false;
    }
    private Boolean GetSoftCountCageMovements(List<Int64> MoneyCollections, out DataTable CageMovements, SqlTransaction _sql_trx)
    {
      // Reads one row per collection and cage movement, where a collection without movement gives
      // a null movement id and CGM_STATUS -1. The IN list uses one parameter per id: ids 5 and 9
      // give IN (@pMoneyCollection0, @pMoneyCollection1).
      CageMovements = new DataTable();
      StringBuilder _str_bld = new StringBuilder();

      _str_bld.AppendLine("    SELECT   MC_COLLECTION_ID                        ");
      _str_bld.AppendLine("           , CGM_MOVEMENT_ID                         ");
      _str_bld.AppendLine("           , MC_CASHIER_SESSION_ID                   ");
      _str_bld.AppendLine("           , MC_TERMINAL_ID                          ");
      _str_bld.AppendLine("           , ISNULL( CGM_STATUS, -1) AS CGM_STATUS   ");
      // NEW_STATUS is a separate column so CGM_STATUS keeps the value read, which the write uses
      // as its old-status guard.
      _str_bld.AppendLine("           , -1 AS NEW_STATUS                        ");
      _str_bld.AppendLine("      FROM   MONEY_COLLECTIONS                       ");
      _str_bld.AppendLine(" LEFT JOIN   CAGE_MOVEMENTS                          ");
      _str_bld.AppendLine("        ON   CGM_MC_COLLECTION_ID = MC_COLLECTION_ID ");
      _str_bld.AppendLine("     WHERE   MC_COLLECTION_ID IN (                   ");

      try
      {
        using ( SqlCommand _sql_cmd = new SqlCommand(_str_bld.ToString(), _sql_trx.Connection, _sql_trx) )
        {
          Int32 _i;
          _i = 0;
          // The text is completed after the command exists, so CommandText is reassigned below. An
          // empty list leaves IN ( ), the query fails and false is returned.
          foreach ( Int64 _id in MoneyCollections )
          {
            if ( _i > 0 )
            {
              _str_bld.Append(", ");
            }
            _str_bld.Append(String.Format("@pMoneyCollection{0}", _i));
            _sql_cmd.Parameters.Add(String.Format("@pMoneyCollection{0}", _i), SqlDbType.BigInt).Value = _id;
            _i++;
          }

          _str_bld.AppendLine(" ) ");

          _sql_cmd.CommandText = _str_bld.ToString();
          m_da_cage_movements = new SqlDataAdapter();
          m_da_cage_movements.SelectCommand = _sql_cmd;
          m_da_cage_movements.Fill(CageMovements);
          return true;
        }
      }
      catch ( Exception _ex )
      {
        Log.Exception(_ex);
        return false;
      }
    }
    private Boolean ProcessCageMovements(DataTable CageMovements, List<Int64> MoneyCollections)
    {
      // Every movement row must be in status None, OK or PendingClose; one row outside these
      // statuses stops the whole step before anything is written.
      String _filter = " CGM_STATUS IN ( " + (Int32)Cage.CageStatus.None + " , " + (Int32)Cage.CageStatus.OK + ", " + (Int32)Cage.CageStatus.PendingClose + ") ";
      try
      {
        if ( CageMovements.Select(_filter).Length != CageMovements.Rows.Count )
        {
          // The number of movements with correct status does not match the number of rows
          // It means something wrong
          return false;
        }

        Dictionary<Int64, Cage.CageStatus> _status;
        // Runs the same balance grading that ProcessMoneyCollections runs again later for the
        // money collections.
        if ( !GetCollectedSoftCountWithStatus(MoneyCollections, out _status) )
        {
          return false;
        }

        Cage.CageStatus _aux_status;
        foreach ( DataRow _row in CageMovements.Rows )
        {
          // Each row takes the cage status of its collection as NEW_STATUS; a collection missing
          // from the grading result stops with false.
          if ( _status.TryGetValue((Int64)_row["MC_COLLECTION_ID"], out _aux_status) )
          {
            _row["NEW_STATUS"] = (Int64)(_aux_status);
          }

          else
          {
            return false;
          }
        }

      }
      catch ( Exception _ex )
      {
        Log.Exception(_ex);
        return false;
      }

      return true;
    }
   
    private Boolean UpdateCageMovements(DataTable Movements, SqlTransaction SqlTrx)
    {
      // Writes each movement with one batch: an existing movement gets the new status, this user
      // and cage session and the cancellation fields, guarded by its old status, and its pending
      // row is removed; a missing one is inserted and SCOPE_IDENTITY returns through @pMovementId.
      StringBuilder _sb;

      _sb = new StringBuilder();
      _sb.AppendLine(" IF (EXISTS( SELECT 1 FROM CAGE_MOVEMENTS WHERE CGM_MOVEMENT_ID = @pMovementId)) ");
      _sb.AppendLine(" BEGIN                                                          ");
      _sb.AppendLine("UPDATE   CAGE_MOVEMENTS                                         ");
      _sb.AppendLine("   SET   CGM_STATUS = @pStatus                                  ");
      _sb.AppendLine("       , CGM_USER_CAGE_ID = @pUserCage                          ");
      _sb.AppendLine("       , CGM_CAGE_SESSION_ID = @pCageSessionId                  ");
      _sb.AppendLine("       , CGM_MC_COLLECTION_ID = @pMcCollectionId                ");
      _sb.AppendLine("       , CGM_CANCELLATION_USER_ID = @pUserCage                  ");
      _sb.AppendLine("       , CGM_CANCELLATION_DATETIME = @pMovementDateTime         ");
      _sb.AppendLine(" WHERE   CGM_MOVEMENT_ID = @pMovementId                         ");
      _sb.AppendLine("   AND   CGM_STATUS = @pOldStatus                               ");
      _sb.AppendLine("DELETE   FROM CAGE_PENDING_MOVEMENTS                            ");
      _sb.AppendLine(" WHERE   CPM_MOVEMENT_ID = @pMovementId                         ");
      _sb.AppendLine(" END                                                            ");
      _sb.AppendLine(" ELSE ");
      _sb.AppendLine(" BEGIN ");
      _sb.AppendLine(" INSERT INTO   CAGE_MOVEMENTS           ");
      _sb.AppendLine("             ( CGM_USER_CAGE_ID         ");
      _sb.AppendLine("             , CGM_USER_CASHIER_ID      ");
      _sb.AppendLine("             , CGM_TERMINAL_CASHIER_ID  ");
      _sb.AppendLine("             , CGM_TYPE                 ");
      _sb.AppendLine("             , CGM_MOVEMENT_DATETIME    ");
      _sb.AppendLine("             , CGM_STATUS               ");
      _sb.AppendLine("             , CGM_CAGE_SESSION_ID      ");
      _sb.AppendLine("             , CGM_CASHIER_SESSION_ID   ");
      _sb.AppendLine("             , CGM_MC_COLLECTION_ID     ");
      _sb.AppendLine("             )                          ");
      _sb.AppendLine("      VALUES (                          ");
      _sb.AppendLine("               @pUserCage               ");
      _sb.AppendLine("             , @pUserCashier            ");
      _sb.AppendLine("             , @pTerminalCashier        ");
      _sb.AppendLine("             , @pOperationType          ");
      _sb.AppendLine("             , @pMovementDateTime       ");
      _sb.AppendLine("             , @pStatus                 ");
      _sb.AppendLine("             , @pCageSessionId          ");
      _sb.AppendLine("             , @pCashierSessionId       ");
      _sb.AppendLine("             , @pMcCollectionId         ");
      _sb.AppendLine("             )                          ");
      _sb.AppendLine(" SET @pMovementId = SCOPE_IDENTITY()    ");
      _sb.AppendLine(" END ");

      try
      {
        // The adapter uses UpdateCommand for rows in the Modified state, which rows changed by
        // ProcessCageMovements are in.
        m_da_cage_movements.UpdateCommand = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx);
        m_da_cage_movements.UpdateCommand.Parameters.Add("@pMcCollectionId", SqlDbType.BigInt).SourceColumn = "MC_COLLECTION_ID";
        m_da_cage_movements.UpdateCommand.Parameters.Add("@pUserCage", SqlDbType.Int).Value = this.m_user_id;
        m_da_cage_movements.UpdateCommand.Parameters.Add("@pUserCashier", SqlDbType.Int).Value = this.m_user_id;
        m_da_cage_movements.UpdateCommand.Parameters.Add("@pTerminalCashier", SqlDbType.BigInt).SourceColumn = "MC_TERMINAL_ID";
        m_da_cage_movements.UpdateCommand.Parameters.Add("@pOperationType", SqlDbType.Int).Value = Cage.CageOperationType.FromTerminal;
        m_da_cage_movements.UpdateCommand.Parameters.Add("@pMovementDateTime", SqlDbType.DateTime).Value = WGDB.Now;
        m_da_cage_movements.UpdateCommand.Parameters.Add("@pStatus", SqlDbType.BigInt).SourceColumn = "NEW_STATUS";
        m_da_cage_movements.UpdateCommand.Parameters.Add("@pCageSessionId", SqlDbType.BigInt).Value = this.m_cage_session;
        m_da_cage_movements.UpdateCommand.Parameters.Add("@pCashierSessionId", SqlDbType.BigInt).SourceColumn = "MC_CASHIER_SESSION_ID";
        // InputOutput lets the identity of an inserted movement flow back into the row's
        // CGM_MOVEMENT_ID, where AddCageMovementToCollectedTickets reads it.
        m_da_cage_movements.UpdateCommand.Parameters.Add("@pMovementId", SqlDbType.BigInt).SourceColumn = "CGM_MOVEMENT_ID";
        m_da_cage_movements.UpdateCommand.Parameters.Add("@pOldStatus", SqlDbType.Int).SourceColumn = "CGM_STATUS";
        m_da_cage_movements.UpdateCommand.Parameters["@pMovementId"].Direction = ParameterDirection.InputOutput;
        // When a row's command reports no affected rows the adapter raises DBConcurrencyException,
        // which is logged and returned as false.
        m_da_cage_movements.Update(Movements);
        return true;
      }
      catch ( DBConcurrencyException _dbce )
      {
        Log.Exception(_dbce);
      }
      catch ( Exception _ex )
      {
        Log.Exception(_ex);
      }
      return false;
    }
    private Boolean UpdateSoftCountsMoneyCollections(List<Int64> MoneyCollections, DB_TRX _trx)
    {
      DataTable _money_collections;
      // Reads the collections, fills their new status and collected totals from the file, then
      // writes them; the chain stops at the first false.
      if ( GetSoftCountMoneyCollections(MoneyCollections, out _money_collections, _trx.SqlTransaction)
      && ProcessMoneyCollections(MoneyCollections, _money_collections)
      && UpdateMoneyCollections(_money_collections, _trx.SqlTransaction) )
      {
        return true;
      }

      return false;

    }
    private Boolean GetSoftCountMoneyCollections(List<Int64> MoneyCollections, out DataTable DTMoneyCollections, SqlTransaction _sql_trx)
    {
      // Same one-parameter-per-id IN list as GetSoftCountCageMovements; NEW_STATUS is separate so
      // MC_STATUS keeps the value read for the old-status guard.
      DTMoneyCollections = new DataTable();
      StringBuilder _str_bld = new StringBuilder();
      _str_bld.AppendLine(" SELECT   MC_COLLECTION_ID                    ");
      _str_bld.AppendLine("        , MC_USER_ID                          ");
      _str_bld.AppendLine("        , MC_COLLECTION_DATETIME              ");
      _str_bld.AppendLine("        , MC_STATUS                           ");
      _str_bld.AppendLine("        , MC_CASHIER_SESSION_ID               ");
      _str_bld.AppendLine("        , MC_COLLECTED_BILL_AMOUNT            ");
      _str_bld.AppendLine("        , MC_COLLECTED_BILL_COUNT             ");
      _str_bld.AppendLine("        , MC_COLLECTED_TICKET_AMOUNT          ");
      _str_bld.AppendLine("        , MC_COLLECTED_TICKET_COUNT           ");
      _str_bld.AppendLine("        , MC_COLLECTED_RE_TICKET_AMOUNT       ");
      _str_bld.AppendLine("        , MC_COLLECTED_RE_TICKET_COUNT        ");
      _str_bld.AppendLine("        , MC_COLLECTED_PROMO_RE_TICKET_AMOUNT ");
      _str_bld.AppendLine("        , MC_COLLECTED_PROMO_RE_TICKET_COUNT  ");
      _str_bld.AppendLine("        , MC_COLLECTED_PROMO_NR_TICKET_AMOUNT ");
      _str_bld.AppendLine("        , MC_COLLECTED_PROMO_NR_TICKET_COUNT  ");
      _str_bld.AppendLine("        , 0 AS NEW_STATUS                     ");
      _str_bld.AppendLine("   FROM   MONEY_COLLECTIONS                   ");
      _str_bld.AppendLine("  WHERE   MC_COLLECTION_ID IN (               ");

      try
      {
        using ( SqlCommand _sql_cmd = new SqlCommand(_str_bld.ToString(), _sql_trx.Connection, _sql_trx) )
        {
          Int32 _i;
          _i = 0;
          foreach ( Int64 _id in MoneyCollections )
          {
            if ( _i > 0 )
            {
              _str_bld.Append(", ");
            }
            _str_bld.Append(String.Format("@pMoneyCollection{0}", _i));
            _sql_cmd.Parameters.Add(String.Format("@pMoneyCollection{0}", _i), SqlDbType.BigInt).Value = _id;
            _i++;
          }

          _str_bld.AppendLine(" ) ");

          _sql_cmd.CommandText = _str_bld.ToString();

          m_da_money_collections = new SqlDataAdapter();
          m_da_money_collections.SelectCommand = _sql_cmd;
          m_da_money_collections.Fill(DTMoneyCollections);

          return true;
        }
      }
      catch ( Exception _ex )
      {
        Log.Exception(_ex);
        return false;
      }
    }
    private Boolean ProcessMoneyCollections(List<Int64> MoneyCollectionIds, DataTable MoneyCollections)
    {
      // All rows must still be PENDING; a single other status stops the step before any row is
      // filled.
      String _filter = " MC_STATUS = " + (Int32)TITO_MONEY_COLLECTION_STATUS.PENDING;

      try
      {
        DataRow[] _Rows;
        if ( MoneyCollections.Select(_filter).Length != MoneyCollections.Rows.Count )
        {
          // The number of movements with correct status does not match the number of rows
          // It means something wrong
          return false;
        }

        Dictionary<Int64, Cage.CageStatus> _status;
        if ( !GetCollectedSoftCountWithStatus(MoneyCollectionIds, out _status) )
        {
          return false;
        }

        String _key;
        SoftCount _sc;
        Cage.CageStatus _aux_status;

        foreach ( DataRow _dr in MoneyCollections.Rows )
        {
          // For each row the merged row gives the file key, its SoftCount supplies the totals and
          // the grading gives the status; any lookup miss or unknown key kind returns false.
          _Rows = MergedCollectionSoftCount.Select("COLLECTION_ID = " + _dr["MC_COLLECTION_ID"]);
          if ( _Rows.Length == 0 )
          {
            return false;
          }

          switch ( m_machine_id_type )
          {
            case ImportId.StackerId:
              _key = _Rows[0][SQL_COLUMN_STACKER_ID].ToString();
              break;

            case ImportId.EGMBaseName:
              String _floor_id;
              // Base name imports key SoftCounts by the terminal's base name, read from the
              // terminal lookup.
              GetSoftCountOneTerminalBaseNameFloorId(Convert.ToInt64(_Rows[0][SQL_COLUMN_TERMINAL_ID]), out _key, out _floor_id);
              break;

            case ImportId.EGMFloorId:
              _key = _Rows[0][SQL_COLUMN_FLOOR_ID].ToString();
              break;

            default:
              return false;
          }

          if ( !m_imported_soft_count_obj.GetSoftCount(_key, out _sc) )
          {
            return false;
          }

          if ( !_status.TryGetValue((Int64)_dr["MC_COLLECTION_ID"], out _aux_status) )
          {
            return false;
          }

          // MC_USER_ID and the date are set on the row, but UpdateMoneyCollections binds user and
          // date as fixed values, not from these columns.
          _dr["MC_USER_ID"] = this.m_user_id;
          _dr["MC_COLLECTION_DATETIME"] = WGDB.Now;
          _dr["NEW_STATUS"] = (Int32)ConvertCageStatusToMoneyCollectionStatus(_aux_status);
          _dr["MC_COLLECTED_BILL_AMOUNT"] = _sc.TotalBillsAmount;
          _dr["MC_COLLECTED_BILL_COUNT"] = _sc.TotalBillsCount;
          _dr["MC_COLLECTED_TICKET_AMOUNT"] = _sc.TicketList.m_total_tickets_amount;
          _dr["MC_COLLECTED_TICKET_COUNT"] = _sc.TicketList.m_total_tickets_count;
          _dr["MC_COLLECTED_RE_TICKET_AMOUNT"] = _sc.TicketList.m_total_ticket_re_amount;
          _dr["MC_COLLECTED_RE_TICKET_COUNT"] = _sc.TicketList.m_total_ticket_re_count;
          _dr["MC_COLLECTED_PROMO_RE_TICKET_AMOUNT"] = _sc.TicketList.m_total_ticket_promo_re_amount;
          _dr["MC_COLLECTED_PROMO_RE_TICKET_COUNT"] = _sc.TicketList.m_total_ticket_promo_re_count;
          _dr["MC_COLLECTED_PROMO_NR_TICKET_AMOUNT"] = _sc.TicketList.m_total_ticket_promo_nr_amount;
          _dr["MC_COLLECTED_PROMO_NR_TICKET_COUNT"] = _sc.TicketList.m_total_ticket_promo_nr_count;
        }

        return true;

      }
      catch ( Exception _ex )
      {
        Log.Exception(_ex);
        return false;
      }
    }
    /// <summary>
    /// Maps the grading onto a money collection status; every status other than OK and the two
    /// imbalance kinds maps to PENDING.
    /// </summary>
    private TITO_MONEY_COLLECTION_STATUS ConvertCageStatusToMoneyCollectionStatus(Cage.CageStatus _cage_status)
    {
      switch ( _cage_status )
      {
        case Cage.CageStatus.OK:
          return TITO_MONEY_COLLECTION_STATUS.CLOSED_BALANCED;
        case Cage.CageStatus.OkAmountImbalance:
        case Cage.CageStatus.OkDenominationImbalance:
          return TITO_MONEY_COLLECTION_STATUS.CLOSED_IN_IMBALANCE;
        default:
          return TITO_MONEY_COLLECTION_STATUS.PENDING;
      }
    }
    private Boolean UpdateMoneyCollections(DataTable MoneyCollections, SqlTransaction SqlTrx)
    {
      // Writes user, date, new status and every collected total, only where MC_STATUS still equals
      // the value read, so a collection changed meanwhile raises DBConcurrencyException and
      // returns false.
      StringBuilder _str_bld;

      _str_bld = new StringBuilder();
      _str_bld.AppendLine(" SELECT   MC_COLLECTION_ID                                            ");
      _str_bld.AppendLine("        , MC_TERMINAL_ID                                              ");
      _str_bld.AppendLine("        , MC_CASHIER_SESSION_ID                                       ");
      _str_bld.AppendLine("   FROM   MONEY_COLLECTIONS                                           ");
      _str_bld.AppendLine("  WHERE   MC_COLLECTION_ID = @pCollectionId                           ");
      _str_bld.AppendLine("    AND   MC_STATUS = @pOldStatus                                     ");

      _str_bld.AppendLine(" UPDATE   MONEY_COLLECTIONS                                           ");
      _str_bld.AppendLine("    SET   MC_USER_ID = @pUserId                                       ");
      _str_bld.AppendLine("        , MC_COLLECTION_DATETIME = @pCollectionDateTime               ");
      _str_bld.AppendLine("        , MC_STATUS = @pNewStatus                                     ");
      _str_bld.AppendLine("        , MC_COLLECTED_BILL_AMOUNT = @pBillAmount                     ");
      _str_bld.AppendLine("        , MC_COLLECTED_BILL_COUNT = @pBillCount                       ");
      _str_bld.AppendLine("        , MC_COLLECTED_TICKET_AMOUNT = @pTicketAmount                 ");
      _str_bld.AppendLine("        , MC_COLLECTED_TICKET_COUNT = @pTicketCount                   ");
      _str_bld.AppendLine("        , MC_COLLECTED_RE_TICKET_AMOUNT =  @pReTicketAmount           ");
      _str_bld.AppendLine("        , MC_COLLECTED_RE_TICKET_COUNT = @pReTicketCount              ");
      _str_bld.AppendLine("        , MC_COLLECTED_PROMO_RE_TICKET_AMOUNT = @pPromoReTicketAmount ");
      _str_bld.AppendLine("        , MC_COLLECTED_PROMO_RE_TICKET_COUNT = @pPromoReTicketCount   ");
      _str_bld.AppendLine("        , MC_COLLECTED_PROMO_NR_TICKET_AMOUNT = @pPromoNRTicketAmount ");
      _str_bld.AppendLine("        , MC_COLLECTED_PROMO_NR_TICKET_COUNT = @pPromoNRTicketCount   ");
      _str_bld.AppendLine("  WHERE   MC_COLLECTION_ID = @pCollectionId                           ");
      _str_bld.AppendLine("    AND   MC_STATUS = @pOldStatus                                     ");

      try
      {
        // The command is set on m_da_cage_movements, so GetSoftCountCageMovements must have run
        // first on this instance; m_da_money_collections is not used for the write.
        m_da_cage_movements.UpdateCommand = new SqlCommand(_str_bld.ToString(), SqlTrx.Connection, SqlTrx);
        m_da_cage_movements.UpdateCommand.Parameters.Add("@pUserId", SqlDbType.Int).Value = this.m_user_id;
        m_da_cage_movements.UpdateCommand.Parameters.Add("@pCollectionDateTime", SqlDbType.DateTime).Value = WGDB.Now;
        m_da_cage_movements.UpdateCommand.Parameters.Add("@pNewStatus", SqlDbType.Int).SourceColumn = "NEW_STATUS";
        m_da_cage_movements.UpdateCommand.Parameters.Add("@pBillAmount", SqlDbType.Decimal).SourceColumn = "MC_COLLECTED_BILL_AMOUNT";
        m_da_cage_movements.UpdateCommand.Parameters.Add("@pBillCount", SqlDbType.Int).SourceColumn = "MC_COLLECTED_BILL_COUNT";
        m_da_cage_movements.UpdateCommand.Parameters.Add("@pTicketAmount", SqlDbType.Decimal).SourceColumn = "MC_COLLECTED_TICKET_AMOUNT";
        m_da_cage_movements.UpdateCommand.Parameters.Add("@pTicketCount", SqlDbType.Int).SourceColumn = "MC_COLLECTED_TICKET_COUNT";
        m_da_cage_movements.UpdateCommand.Parameters.Add("@pReTicketAmount", SqlDbType.Decimal).SourceColumn = "MC_COLLECTED_RE_TICKET_AMOUNT";
        m_da_cage_movements.UpdateCommand.Parameters.Add("@pReTicketCount", SqlDbType.Int).SourceColumn = "MC_COLLECTED_RE_TICKET_COUNT";
        m_da_cage_movements.UpdateCommand.Parameters.Add("@pPromoReTicketAmount", SqlDbType.Decimal).SourceColumn = "MC_COLLECTED_PROMO_RE_TICKET_AMOUNT";
        m_da_cage_movements.UpdateCommand.Parameters.Add("@pPromoReTicketCount", SqlDbType.Int).SourceColumn = "MC_COLLECTED_PROMO_RE_TICKET_COUNT";
        m_da_cage_movements.UpdateCommand.Parameters.Add("@pPromoNRTicketAmount", SqlDbType.Decimal).SourceColumn = "MC_COLLECTED_PROMO_NR_TICKET_AMOUNT";
        m_da_cage_movements.UpdateCommand.Parameters.Add("@pPromoNRTicketCount", SqlDbType.Int).SourceColumn = "MC_COLLECTED_PROMO_NR_TICKET_COUNT";
        m_da_cage_movements.UpdateCommand.Parameters.Add("@pCollectionId", SqlDbType.BigInt).SourceColumn = "MC_COLLECTION_ID";
        m_da_cage_movements.UpdateCommand.Parameters.Add("@pOldStatus", SqlDbType.Int).SourceColumn = "MC_STATUS";
        m_da_cage_movements.Update(MoneyCollections);
        return true;
      }
      catch ( DBConcurrencyException _dbce )
      {
        Log.Exception(_dbce);
        return false;
      }
      catch ( Exception _ex )
      {
        Log.Exception(_ex);
        return false;
      }
    }
    private Boolean InsertMoneyCollectionDetails(DataTable CollectionDetails, SqlTransaction _sql_trx)
    {
      StringBuilder _str_bld;

      // Writes detail rows per collection and face value. A new pair is inserted with its expected
      // and collected quantities, null as 0; an existing pair only has its collected count raised
      // by one.
      _str_bld = new StringBuilder();

      _str_bld.AppendLine(" IF (EXISTS (SELECT 1 FROM MONEY_COLLECTION_DETAILS WHERE MCD_COLLECTION_ID = @pMoneyCollectionId AND MCD_FACE_VALUE = @pFaceValue )) ");
      _str_bld.AppendLine(" UPDATE   MONEY_COLLECTION_DETAILS                      ");
      _str_bld.AppendLine("    SET   MCD_NUM_COLLECTED = MCD_NUM_COLLECTED + 1     ");
      _str_bld.AppendLine("  WHERE   MCD_COLLECTION_ID = @pMoneyCollectionId AND MCD_FACE_VALUE = @pFaceValue  ");
      _str_bld.AppendLine(" ELSE                                                   ");
      _str_bld.AppendLine(" INSERT INTO   MONEY_COLLECTION_DETAILS ");
      _str_bld.AppendLine("             ( MCD_COLLECTION_ID        ");
      _str_bld.AppendLine("             , MCD_FACE_VALUE           ");
      _str_bld.AppendLine("             , MCD_NUM_EXPECTED         ");
      _str_bld.AppendLine("             , MCD_NUM_COLLECTED        ");
      _str_bld.AppendLine("             , MCD_CAGE_CURRENCY_TYPE   ");
      _str_bld.AppendLine("             )                          ");
      _str_bld.AppendLine("      VALUES ( @pMoneyCollectionId      ");
      _str_bld.AppendLine("             , @pFaceValue              ");
      _str_bld.AppendLine("             , ISNULL(@pExpected,0)     ");
      _str_bld.AppendLine("             , ISNULL(@pCollected,0)    ");
      _str_bld.AppendLine("             , @pType                   ");
      _str_bld.AppendLine("             )                          ");

      try
      {
        SqlDataAdapter _adap = new SqlDataAdapter();

        // Only an InsertCommand is set, so the rows must reach here in the Added state.
        _adap.InsertCommand = new SqlCommand(_str_bld.ToString(), _sql_trx.Connection, _sql_trx);
        _adap.InsertCommand.Parameters.Add("@pMoneyCollectionId", SqlDbType.Int).SourceColumn = SofCountData.SQL_COLUMN_COLLECTION_ID;
        _adap.InsertCommand.Parameters.Add("@pFaceValue", SqlDbType.Decimal).SourceColumn = SofCountData.SQL_COLUMN_DENOMINATION_NUMERIC;
        _adap.InsertCommand.Parameters.Add("@pExpected", SqlDbType.Int).SourceColumn = SofCountData.SQL_COLUMN_EXPECTED_BILLS_QUANTITY;
        _adap.InsertCommand.Parameters.Add("@pCollected", SqlDbType.Int).SourceColumn = SofCountData.SQL_COLUMN_COLLECTED_BILLS_QUANTITY;
        _adap.InsertCommand.Parameters.Add("@pType", SqlDbType.Int).Value = 0;

        // Only bills and OK tickets are written. Tickets share the NOT_COLLECTED face value, so
        // three OK tickets of one collection insert collected 1 and then raise it to 3.
        DataRow[] _rows = CollectionDetails.Select("( (TYPE = " + (Int32)TYPE_ROW_TICKET_BILL.BILL +
                                                   ") OR (TYPE = " + (Int32)TYPE_ROW_TICKET_BILL.TICKET + " AND TICKET_STATUS = " + (Int32)STATUS_TICKET.TICKET_STATUS_OK + "))");
        _adap.Update(_rows);
        return true;
      }
      catch ( DBConcurrencyException _dbce )
      {
        Log.Exception(_dbce);
        return false;
      }
      catch ( Exception _ex )
      {
        Log.Exception(_ex);
        return false;
      }
    }
    private Boolean AddCageMovementToCollectedTickets(DataTable Tickets, DataTable CageMovements)
    {
      // Maps each collection to its cage movement and stamps that id on every detail row. A
      // collection joined to two movements makes Add throw, logged and returned as false; a row
      // whose collection has no movement returns false.
      Dictionary<Int64, Int64> _movements = new Dictionary<Int64, Int64>();
      try
      {
        Int64 _id;
        foreach ( DataRow _row in CageMovements.Rows )
        {
          _movements.Add((Int64)_row["MC_COLLECTION_ID"], (Int64)_row["CGM_MOVEMENT_ID"]);
        }

        foreach ( DataRow _row in Tickets.Rows )
        {
          if ( !_movements.TryGetValue((Int64)_row[SQL_COLUMN_COLLECTION_ID], out _id) )
          {
            return false;
          }
          _row[SQL_COLUMN_CAGE_MOVEMENT_ID] = _id;

        }

        return true;
      }
      catch ( Exception _ex )
      {
        Log.Exception(_ex);
        return false;
      }
    }

    private Boolean UpdateCollectedTickets(DataTable Tickets, DataTable CageMovements, SqlTransaction _sql_trx, out DataTable TicketErrors)
    {
      // Returns in TicketErrors a copy of every row with a positive TICKET_COLLECTED, then marks
      // OK tickets as collected with their cage movement.
      TicketErrors = Tickets.Clone();
      try
      {
        StringBuilder _str_bld;
        SqlDataAdapter _adap;
        DataRow[] _drs;
        // Add tickets that was already collected
        foreach (DataRow _row in Tickets.Select("ISNULL(" + SQL_COLUMN_TICKET_COLLECTED + ",0) >0"))
        {
          TicketErrors.ImportRow(_row);
        }

        // Add Cage MovementId To Collected tickets
        if ( !AddCageMovementToCollectedTickets(Tickets, CageMovements) )
        {
          return false;
        }

        _str_bld = new StringBuilder();
        _str_bld.AppendLine("UPDATE   TICKETS                                                   ");
        _str_bld.AppendLine("   SET   TI_COLLECTED_MONEY_COLLECTION = @CollectedMoneyCollection ");
        _str_bld.AppendLine("       , TI_CAGE_MOVEMENT_ID = @pMovementId                        ");
        // The IS NULL guard leaves an already collected ticket unchanged; its command then affects
        // no row, the adapter raises DBConcurrencyException and false is returned, which
        // CollectSoftCounts reports together with TicketErrors.
        _str_bld.AppendLine(" WHERE   TI_TICKET_ID = @pTicketId                                 ");
        _str_bld.AppendLine("   AND   TI_COLLECTED_MONEY_COLLECTION IS NULL                     ");

        _adap = new SqlDataAdapter();
        _adap.InsertCommand = new SqlCommand(_str_bld.ToString(), _sql_trx.Connection, _sql_trx);
        _adap.InsertCommand.Parameters.Add("@CollectedMoneyCollection", SqlDbType.Int).SourceColumn = SofCountData.SQL_COLUMN_COLLECTION_ID;
        _adap.InsertCommand.Parameters.Add("@pMovementId", SqlDbType.Decimal).SourceColumn = SofCountData.SQL_COLUMN_CAGE_MOVEMENT_ID;
        _adap.InsertCommand.Parameters.Add("@pTicketId", SqlDbType.Int).SourceColumn = SofCountData.SQL_COLUMN_TICKET_ID;

        // Insert and update commands share one statement, so each row runs it whether it is Added
        // or Modified.
        _adap.UpdateCommand = new SqlCommand(_str_bld.ToString(), _sql_trx.Connection, _sql_trx);
        _adap.UpdateCommand.Parameters.Add("@CollectedMoneyCollection", SqlDbType.Int).SourceColumn = SofCountData.SQL_COLUMN_COLLECTION_ID;
        _adap.UpdateCommand.Parameters.Add("@pMovementId", SqlDbType.Decimal).SourceColumn = SofCountData.SQL_COLUMN_CAGE_MOVEMENT_ID;
        _adap.UpdateCommand.Parameters.Add("@pTicketId", SqlDbType.Int).SourceColumn = SofCountData.SQL_COLUMN_TICKET_ID;

        // Bill rows and tickets that are pending or in error are skipped.
        _drs = Tickets.Select(SQL_COLUMN_TYPE + " = " + (Int32)TYPE_ROW_TICKET_BILL.TICKET + " AND " + SQL_COLUMN_TICKET_STATUS + " =" + (Int32)STATUS_TICKET.TICKET_STATUS_OK);
        _adap.Update(_drs);

      }
      catch ( DBConcurrencyException _dbce )
      {
        Log.Exception(_dbce);
        return false;
      }
      catch ( Exception _ex )
      {
        Log.Exception(_ex);
        return false;
      }
      return true;
    }
    private Boolean UpdateCageStock(DataTable CageStock, SqlTransaction _sql_trx)
    {
      StringBuilder _str_bld;

      // Adds each denomination quantity to the stock row of the same ISO code, denomination and
      // Bill currency type, creating it when missing. Ticket totals arrive under the NOT_COLLECTED
      // denomination and are stored the same way.
      _str_bld = new StringBuilder();

      _str_bld.AppendLine(" IF EXISTS ( SELECT   1                                         ");
      _str_bld.AppendLine("               FROM   CAGE_STOCK                                ");
      _str_bld.AppendLine("              WHERE   CGS_ISO_CODE       = @pIsoCode            ");
      _str_bld.AppendLine("                AND   CGS_DENOMINATION       = @pDenomination   ");
      _str_bld.AppendLine("                AND   CGS_CAGE_CURRENCY_TYPE = @pCurrencyType ) ");
      _str_bld.AppendLine("  UPDATE   CAGE_STOCK                                           ");
      _str_bld.AppendLine("     SET  CGS_QUANTITY        = CGS_QUANTITY + @pQuantity       ");
      _str_bld.AppendLine("   WHERE  CGS_ISO_CODE        = @pIsoCode                       ");
      _str_bld.AppendLine("     AND  CGS_DENOMINATION    = @pDenomination                  ");
      _str_bld.AppendLine("     AND  CGS_CAGE_CURRENCY_TYPE = @pCurrencyType               ");
      _str_bld.AppendLine(" ELSE                                                           ");
      _str_bld.AppendLine("     INSERT INTO   CAGE_STOCK                                   ");
      _str_bld.AppendLine("                 ( CGS_ISO_CODE                                 ");
      _str_bld.AppendLine("                 , CGS_DENOMINATION                             ");
      _str_bld.AppendLine("                 , CGS_QUANTITY                                 ");
      _str_bld.AppendLine("                 , CGS_CAGE_CURRENCY_TYPE                       ");
      _str_bld.AppendLine("                 )                                              ");
      _str_bld.AppendLine("          VALUES                                                ");
      _str_bld.AppendLine("                 ( @pIsoCode                                    ");
      _str_bld.AppendLine("                 , @pDenomination                               ");
      _str_bld.AppendLine("                 , @pQuantity                                   ");
      _str_bld.AppendLine("                 , @pCurrencyType                               ");
      _str_bld.AppendLine("                 )                                              ");

      try
      {
        SqlDataAdapter _adap = new SqlDataAdapter();

        _adap.InsertCommand = new SqlCommand(_str_bld.ToString(), _sql_trx.Connection, _sql_trx);
        _adap.InsertCommand.Parameters.Add("@pIsoCode", SqlDbType.NVarChar).SourceColumn = SofCountData.SQL_COLUMN_ISO_CODE;
        _adap.InsertCommand.Parameters.Add("@pDenomination", SqlDbType.Decimal).SourceColumn = SofCountData.SQL_COLUMN_DENOMINATION;
        _adap.InsertCommand.Parameters.Add("@pCurrencyType", SqlDbType.Int).Value = CageCurrencyType.Bill;
        _adap.InsertCommand.Parameters.Add("@pQuantity", SqlDbType.Decimal).SourceColumn = SofCountData.SQL_COLUMN_QUANTITY;
        _adap.Update(CageStock);

        return true;
      }
      catch ( DBConcurrencyException _dbce )
      {
        Log.Exception(_dbce);
        return false;
      }
      catch ( Exception _ex )
      {
        Log.Exception(_ex);
        return false;
      }
    }
    private Boolean UpdateMobileBankCashierMovementsAndCageMeters(List<Int64> MoneyCollectionsIds, SqlTransaction Trx)
    {
      // Five steps in order: read session, terminal and user type per collection, fill amounts
      // from the file, deposit to mobile bank with cashier movements, raise cage meters, then
      // close the sessions. FillMBAndCMData and this chain catch nothing, so their exceptions
      // reach the caller of CollectSoftCounts.
      DataTable _dt;
      if ( !GetMBAndCMAndCageMetersData(MoneyCollectionsIds, out _dt, Trx) )
      {
        return false;
      }
      if ( !FillMBAndCMData(_dt) )
      {
        return false;
      }
      if ( !InsertMBAndCashierMovements(_dt, Trx) )
      {
        return false;
      }
      if ( !UpdateCageMeters(_dt, Trx) )
      {
        return false;
      }
      if ( !CloseAllCollectedCashierSessions(_dt, Trx) )
      {
        return false;
      }

      return true;
    }

    public Boolean GetMBAndCMAndCageMetersData(List<Int64> MoneyCollecionIds, out DataTable MBCMAndCageMetersData, SqlTransaction Trx)
    {
      String _list_id = "";

      // Reads one row per collection with its cashier session, terminal and the session user's
      // type, plus three amount columns at 0.0 for FillMBAndCMData. An empty list returns true
      // with an empty table; otherwise the row count must equal the id count.
      MBCMAndCageMetersData = new DataTable();

      if ( MoneyCollecionIds.Count > 0 )
      {
        foreach ( Int64 _id in MoneyCollecionIds.ToArray() )
        {
          // Ids are joined as plain numbers, so ids 5 and 9 give 5,9 inside IN ( ).
          _list_id = String.IsNullOrEmpty(_list_id) ? _id.ToString() : _list_id + "," + _id.ToString();
        }
        try
        {

          StringBuilder _sb = new StringBuilder();

          _sb.AppendLine("   SELECT   CS_SESSION_ID    AS SESSION_ID ");
          _sb.AppendLine("          , MC_TERMINAL_ID   AS TERMINAL_ID ");
          _sb.AppendLine("          , GU_USER_TYPE     AS USER_TYPE ");
          _sb.AppendLine("          , MC_COLLECTION_ID AS COLLECTION_ID ");
          _sb.AppendLine("          , 0.0              AS AMOUNT_TO_DEPOSIT ");
          _sb.AppendLine("          , 0.0              AS COLLECTED_BILL_AMOUNT");
          _sb.AppendLine("          , 0.0              AS COLLECTED_TICKET_AMOUNT ");
          _sb.AppendLine("   FROM MONEY_COLLECTIONS");
          // The LEFT JOINs keep collections that have no session or user, with nulls in those
          // columns.
          _sb.AppendLine("        LEFT JOIN CASHIER_SESSIONS ON CS_SESSION_ID = MC_CASHIER_SESSION_ID");
          _sb.AppendLine("        LEFT JOIN GUI_USERS ON GU_USER_ID = CS_USER_ID");
          _sb.AppendLine("   WHERE   MC_COLLECTION_ID IN (" + _list_id + ")");

          using ( SqlCommand _cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx) )
          {
            using ( SqlDataAdapter _sda = new SqlDataAdapter(_cmd) )
            {
              _sda.Fill(MBCMAndCageMetersData);
            }
          }

          if ( MBCMAndCageMetersData.Rows.Count != MoneyCollecionIds.Count )
          {
            return false;
          }
        }
        catch ( Exception _ex )
        {
          Log.Exception(_ex);
          return false;
        }
      }

      return true;
    }
    private Boolean FillMBAndCMData(DataTable MBAndCMData)
    {
      // Looks up each collection's SoftCount by its file key and writes its bill total as both
      // deposit and collected bill amount and its ticket total as collected ticket amount. A key
      // not found returns false.
      SoftCount _sc;
      foreach ( DataRow _row in MBAndCMData.Rows )
      {
        if ( !m_imported_soft_count_obj.GetSoftCount(GetStackerByMC((Int64)_row[SQL_COLUMN_COLLECTION_ID]), out _sc) )
        {
          return false;
        }
        _row["AMOUNT_TO_DEPOSIT"] = _sc.TotalBillsAmount;
        _row[SQL_COLUMN_COLLECTED_BILL_AMOUNT] = _sc.TotalBillsAmount;
        _row[SQL_COLUMN_COLLECTED_TICKET_AMOUNT] = _sc.TicketList.m_total_tickets_amount;
      }

      return true;
    }
    
    private Boolean InsertMBAndCashierMovements(DataTable CollectionTotals, SqlTransaction Trx)
    {
      try
      {
        // Deposits each collection's bill total for its session; the casts expect SESSION_ID as
        // Int64, TERMINAL_ID as Int32 and USER_TYPE as Int16, and a null value throws into the
        // catch.
        foreach ( DataRow _row in CollectionTotals.Rows )
        {
          if ( !NACashDeposit((Int64)_row["SESSION_ID"], (Int32)_row[SQL_COLUMN_TERMINAL_ID], (GU_USER_TYPE)(Int16)_row["USER_TYPE"], (Currency)(Decimal)(_row["AMOUNT_TO_DEPOSIT"]), Trx) )
          {
            return false;
          }
        }
      }
      catch ( Exception _ex )
      {
        Log.Exception(_ex);
        return false;
      }

      return true;
    }

    private Boolean NACashDeposit(Int64 CashierSessionId, Int32 TerminalId, GU_USER_TYPE UserType, Currency AmountToDeposit, SqlTransaction Trx)
    {
      // Records one deposit: resolves the terminal name, picks the mobile bank user kind from the
      // GUI user type, reads that user's card, then writes a mobile bank card movement and an
      // MB_CASH_IN cashier movement for the session.
      Int64 _operation_id = 0;
      Int32 _user_id = 0;
      String _user_name = "";
      Int32 _cashier_id = 0;
      String _cashier_name = "";
      Currency _cashier_balance = 0;
      String _terminal_name = "";
      Int64 _card_id = 0;
      String _trackdata = "";
      Int64 _mb_user_id;

      try
      {
        //Get terminal name.
        if ( TerminalId > 0 && !Misc.GetTerminalName(TerminalId, out _terminal_name, Trx) )
        {
          return false;
        }

        // Get card data.
        MB_USER_TYPE _MbUserType;
        // SYS_ACCEPTOR and SYS_TITO map to the same mobile bank kind; every other user type uses
        // SYS_PROMOBOX.
        switch ( UserType )
        {
          case GU_USER_TYPE.SYS_ACCEPTOR:
            _MbUserType = MB_USER_TYPE.SYS_ACCEPTOR;
            break;
          case GU_USER_TYPE.SYS_TITO:
            _MbUserType = MB_USER_TYPE.SYS_TITO;
            break;
          default:
            _MbUserType = MB_USER_TYPE.SYS_PROMOBOX;
            break;
        }

        // The card is looked up for that user kind and terminal name; a terminal id of 0 or less
        // leaves the name empty.
        if ( !Cashier.ReadMobileBankNoteUser(Trx, _MbUserType, out _card_id, out _trackdata, out _mb_user_id, _terminal_name) )
        {
          return false;
        }

        // Get cashier data.
        if ( !Cashier.GetCashierInfoBySession(CashierSessionId, Trx, out _user_id, out _user_name, out _cashier_id, out _cashier_name, out _cashier_balance) )
        {
          return false;
        }

        // Deposit cash amount to Mobile Bank Card.
        MobileBank.DB_InsertMBCardMovement(new MBMovementData
        {
          CashierId = _cashier_id,
          CardId = _card_id,
          Type = MBMovementType.DepositCash,
          CashierSessionId = CashierSessionId,
          InitialBalance = 0,
          SubAmount = 0,
          AddAmount = AmountToDeposit,
          FinalBalance = AmountToDeposit,
          CashierName = _terminal_name
        }, out _operation_id, Trx);

        //Create cashier movement.
        CashierSessionInfo _cashier_session_info = new CashierSessionInfo
        {
          CashierSessionId = CashierSessionId,
          TerminalId = _cashier_id,
          UserId = _user_id,
          TerminalName = _cashier_name,
          UserName = _user_name
        };

        // The card movement starts from balance 0, so its final balance equals the deposit; the
        // session's own user is also recorded as authorizer.
        _cashier_session_info.AuthorizedByUserId = _cashier_session_info.UserId;
        _cashier_session_info.AuthorizedByUserName = _cashier_session_info.UserName;

        CashierMovementsTable _mov_table = new CashierMovementsTable(_cashier_session_info);

        _mov_table.Add(0, CASHIER_MOVEMENT.MB_CASH_IN, AmountToDeposit, _card_id, _trackdata);

        if ( !_mov_table.Save(Trx) )
        {
          return false;
        }
      }
      catch ( Exception _ex )
      {
        Log.Exception(_ex);
        return false;
      }

      return true;
    }

    private Boolean UpdateCageMeters(DataTable MoneyCollections, SqlTransaction Trx)
    {
      // Raises cage meters of the session for each positive amount, two calls per amount that
      // differ only in the meter code argument. Code 0 gets both amounts: bills 100 and tickets 40
      // give code 0 +100 then +40, code 10 +100 and code 9 +40.
      try
      {
        Decimal _initial_balance;
        Decimal _final_balance;

        foreach ( DataRow _row in MoneyCollections.Rows )
        {
          // Collected Bill
          if ( (Decimal)_row[SQL_COLUMN_COLLECTED_BILL_AMOUNT] > 0 )
          {
            // The currency ISO code is read from the general parameters on each call.
            if ( !CageMeters.UpdateCageMeters((Decimal)_row[SQL_COLUMN_COLLECTED_BILL_AMOUNT], 0, (Int64)_row["SESSION_ID"],   // Amount, Num, SessionId
                                          12, 0,                                                                        // Automatic Payout/Fill Id, MeterCode
                                          GeneralParam.GetString("RegionalOptions", "CurrencyISOCode"),                 // ISO Code
                                          CageCurrencyType.Bill,                                                        // Currency Type
                                          CageMeters.UpdateCageMetersOperationType.Increment,                           // Operation Type
                                          CageMeters.UpdateCageMetersgetGetSessionMode.FromParameter,                   // Session Mode
                                          out _initial_balance,                                                         // Initial Balance
                                          out _final_balance,                                                           // Final Balance
                                          Trx) )
            {
              return false;
            }
            if ( !CageMeters.UpdateCageMeters((Decimal)_row[SQL_COLUMN_COLLECTED_BILL_AMOUNT], 0, (Int64)_row["SESSION_ID"],   // Amount, Num, SessionId
                                          12, 10,                                                                       // Automatic Payout/Fill Id, MeterCode
                                          GeneralParam.GetString("RegionalOptions", "CurrencyISOCode"),                 // ISO Code
                                          CageCurrencyType.Bill,                                                        // Currency Type
                                          CageMeters.UpdateCageMetersOperationType.Increment,                           // Operation Type
                                          CageMeters.UpdateCageMetersgetGetSessionMode.FromParameter,                   // Session Mode
                                          out _initial_balance,                                                         // Initial Balance
                                          out _final_balance,                                                           // Final Balance
                                          Trx) )
            {
              return false;
            }
          }

          // Collected Ticket
          if ( (Decimal)_row[SQL_COLUMN_COLLECTED_TICKET_AMOUNT] > 0 )
          {
            // Ticket amounts are also passed with CageCurrencyType.Bill.
            if ( !CageMeters.UpdateCageMeters((Decimal)_row[SQL_COLUMN_COLLECTED_TICKET_AMOUNT], 0, (Int64)_row["SESSION_ID"],  // Amount, Num, SessionId
                                          12, 0,                                                                        // Automatic Payout/Fill Id, MeterCode
                                          GeneralParam.GetString("RegionalOptions", "CurrencyISOCode"),                 // ISO Code
                                          CageCurrencyType.Bill,                                                        // Currency Type
                                          CageMeters.UpdateCageMetersOperationType.Increment,                           // Operation Type
                                          CageMeters.UpdateCageMetersgetGetSessionMode.FromParameter,                   // Session Mode
                                          out _initial_balance,                                                         // Initial Balance
                                          out _final_balance,                                                           // Final Balance
                                          Trx) )
            {
              return false;
            }
            if ( !CageMeters.UpdateCageMeters((Decimal)_row[SQL_COLUMN_COLLECTED_TICKET_AMOUNT], 0, (Int64)_row["SESSION_ID"],  // Amount, Num, SessionId
                                          12, 9,                                                                        // Automatic Payout/Fill Id, MeterCode
                                          GeneralParam.GetString("RegionalOptions", "CurrencyISOCode"),                 // ISO Code
                                          CageCurrencyType.Bill,                                                        // Currency Type
                                          CageMeters.UpdateCageMetersOperationType.Increment,                           // Operation Type
                                          CageMeters.UpdateCageMetersgetGetSessionMode.FromParameter,                   // Session Mode
                                          out _initial_balance,                                                         // Initial Balance
                                          out _final_balance,                                                           // Final Balance
                                          Trx) )
            {
              return false;
            }
          }
        }
        return true;
      }
      catch ( Exception _ex )
      {
        Log.Exception(_ex);
        return false;
      }
    }

    private Boolean CloseAllCollectedCashierSessions(DataTable CashierSessions, SqlTransaction Trx)
    {
      // Closes the session of each collection in turn; the first failure stops the loop and leaves
      // later sessions open within the caller's transaction.
      foreach ( DataRow _row in CashierSessions.Rows )
      {
        if ( !CloseCashierSession((Int64)_row["SESSION_ID"], Trx) )
        {
          return false;
        }
      }
      return true;
    }

    private Boolean CloseCashierSession(Int64 CashierSessionId, SqlTransaction Trx)
    {
      try
      {
        // Update cashier session parameters
        String _terminal_name;
        // Closes one session on behalf of this machine: reads the terminal id for the machine
        // name, sets the shared cashier information to the session and current user, saves a
        // CLOSE_SESSION movement, and only then closes the session.
        Int32 _terminal_id;

         _terminal_name = Environment.MachineName;

        _terminal_id = Cashier.ReadTerminalId(Trx, _terminal_name, GU_USER_TYPE.USER);

        // A machine without a terminal id stops before anything is written.
        if ( _terminal_id == 0 )
        {
          return false;
        }

        // SetCashierInformation fills the information that CashierSessionInfo reads back on the
        // next line, so the two calls must stay together and in this order.
        CommonCashierInformation.SetCashierInformation(CashierSessionId, this.m_user_id, this.m_user_name, _terminal_id, _terminal_name, null);

        CashierSessionInfo _cashier_session_info = CommonCashierInformation.CashierSessionInfo();
        // The close movement is attributed to user type SYS_TITO.
        _cashier_session_info.UserType = GU_USER_TYPE.SYS_TITO;

        // Create cashier movement.
        CashierMovementsTable _mov_table = new CashierMovementsTable(_cashier_session_info);

        _mov_table.Add(0, CASHIER_MOVEMENT.CLOSE_SESSION, 0, 0, "");

        if ( !_mov_table.Save(Trx) )
        {
          return false;
        }

        if ( !Cashier.CashierSessionCloseById(CashierSessionId, _terminal_id, _terminal_name, Trx) )
        {
          return false;
        }
      }
      catch ( Exception _ex )
      {
        Log.Exception(_ex);
        return false;
      }

      return true;
    }

    #endregion //MergeSoftCountMoneyCollection

    #region Cancel SoftCount

    /// <summary>
    /// Gets the soft count and money collections status for a specific soft count id
    /// </summary>
    /// <param name="IdSoftCount"></param>
    /// <param name="Xml"></param>
    /// <returns></returns>
    public SoftCountStatus GetSoftCountStatus(Int64 IdSoftCount, out String Xml)
    {
      // Reads status and stored XML of one soft count. A missing row, a null XML or any error
      // returns Deleted with Xml empty, so callers cannot tell a read error from a deleted soft
      // count.
      Xml = String.Empty;
      StringBuilder _sci_select = new StringBuilder();

      try
      {
        _sci_select = new StringBuilder();
        _sci_select.AppendLine("   SELECT   SC_STATUS    ");
        _sci_select.AppendLine("          , SC_DATA      ");
        _sci_select.AppendLine("     FROM   SOFT_COUNTS  ");
        _sci_select.AppendLine("    WHERE   SC_ID = @pId ");

        using ( DB_TRX _db_trx = new DB_TRX() )
        {
          using ( SqlCommand _cmd = new SqlCommand(_sci_select.ToString(), _db_trx.SqlTransaction.Connection, _db_trx.SqlTransaction) )
          {
            _cmd.Parameters.Add("@pId", SqlDbType.BigInt).Value = IdSoftCount;
            using ( SqlDataReader _sql_reader = _cmd.ExecuteReader() )
            {
              if ( _sql_reader.Read() )
              {
                Xml = _sql_reader.GetString(1);
                return (SoftCountStatus)_sql_reader.GetInt32(0);
              }
            }
          }
        }
      }
      catch ( Exception _ex )
      {
        Log.Exception(_ex);
      }

      return SoftCountStatus.Deleted;
    }

    /// <summary>
    /// Update the real status in db in order to remove the file from the system
    /// </summary>
    /// <param name="IdSoftCount"></param>
    /// <param name="CurrentUserId"></param>
    /// <returns></returns>
    public Boolean DeleteSoftCount(Int64 IdSoftCount, Int32 CurrentUserId)
    {
      SqlCommand _sql_cmd;
      StringBuilder _sci_select = new StringBuilder();
      // Marks a soft count deleted, with date and user, only while it is PendingCollection; the
      // change is committed only when exactly one row changed, otherwise nothing is committed and
      // false is returned.
      Int32 _result = 0;

      _sci_select = new StringBuilder();
      _sci_select.AppendLine("    UPDATE    SOFT_COUNTS                             ");
      _sci_select.AppendLine("       SET    SC_STATUS = @pStatus                    ");
      _sci_select.AppendLine("            , SC_DELETE_DATETIME = GETDATE()          ");
      _sci_select.AppendLine("            , SC_DELETE_USER_ID = @pScrDeletedUserId  ");
      _sci_select.AppendLine("     WHERE    SC_ID = @pScrId                         ");
      _sci_select.AppendLine("       AND    SC_STATUS = @pStatusPrev                ");

      try
      {
        using ( DB_TRX _db_trx = new DB_TRX() )
        {
          using ( _sql_cmd = new SqlCommand(_sci_select.ToString(), _db_trx.SqlTransaction.Connection, _db_trx.SqlTransaction) )
          {
            _sql_cmd.Parameters.Add("@pScrId", SqlDbType.BigInt).Value = IdSoftCount;
            _sql_cmd.Parameters.Add("@pStatus", SqlDbType.Int).Value = SoftCountStatus.Deleted;
            _sql_cmd.Parameters.Add("@pScrDeletedUserId", SqlDbType.Int).Value = CurrentUserId;
            _sql_cmd.Parameters.Add("@pStatusPrev", SqlDbType.Int).Value = SoftCountStatus.PendingCollection;

            _result = _sql_cmd.ExecuteNonQuery();
          }

          if ( _result == 1 )
          {
            _db_trx.Commit();
            return true;
          }
        }
      }
      catch ( Exception _ex )
      {
        Log.Exception(_ex);
      }
      return false;
    }

    /// <summary>
    /// Update the real status in db in order to cancel the cage session given and the money collections from the file.
    /// </summary>
    /// <param name="IdSoftCount"></param>
    /// <param name="SoftCounts"></param>
    /// <returns></returns>
    public Boolean CancelSoftCount(Int64 IdSoftCount, ImportedSoftCounts SoftCounts)
    {
      SqlCommand _sql_cmd;
      StringBuilder _str_bld;
      Int32 _result;
      List<Int64> _collections_collected;

      // Clears collection, terminal and stacker targets of every SoftCount in memory before
      // serializing, so the stored data no longer links to collections; they stay cleared even
      // when the update fails.
      foreach ( KeyValuePair<String, SoftCount> _opair in SoftCounts.m_soft_count )
      {
        _opair.Value.m_target_collection_id = 0;
        _opair.Value.m_target_terminal_id = 0;
        _opair.Value.m_target_stacker_id = 0;
      }

      _str_bld = new StringBuilder();
      _result = 0;
      _collections_collected = new List<Int64>();

      // Returns the soft count to PendingCollection, clears its collection fields and stores an
      // empty collections list, only when it is currently Collected; committed only when exactly
      // one row changed.
      _str_bld.AppendLine("    UPDATE   SOFT_COUNTS                       ");
      _str_bld.AppendLine("       SET   SC_STATUS              = @pStatus ");
      _str_bld.AppendLine("           , SC_DATA                = @pData   ");
      _str_bld.AppendLine("           , SC_COLLECTION_DATETIME = NULL     ");
      _str_bld.AppendLine("           , SC_COLLECTION_USER_ID  = NULL     ");
      _str_bld.AppendLine("           , SC_TOTAL_BILLS         = NULL     ");
      _str_bld.AppendLine("           , SC_TOTAL_TICKETS       = NULL     ");
      _str_bld.AppendLine("           , SC_CAGE_SESSION_ID     = NULL     ");
      _str_bld.AppendLine("           , SC_MONEY_COLLECTIONS   = @pMoney  ");
      _str_bld.AppendLine("     WHERE   SC_ID = @pIdSoftCount             ");
      _str_bld.AppendLine("       AND   SC_STATUS = @pStatusPrev          ");

      try
      {
        using ( DB_TRX _db_trx = new DB_TRX() )
        {
          using ( _sql_cmd = new SqlCommand(_str_bld.ToString(), _db_trx.SqlTransaction.Connection, _db_trx.SqlTransaction) )
          {
            _sql_cmd.Parameters.Add("@pIdSoftCount", SqlDbType.BigInt).Value = IdSoftCount;
            _sql_cmd.Parameters.Add("@pStatus", SqlDbType.Int).Value = SoftCountStatus.PendingCollection;
            _sql_cmd.Parameters.Add("@pData", SqlDbType.Xml).Value = SoftCounts.SerializationSoftCount(SoftCounts.m_soft_count);
            _sql_cmd.Parameters.Add("@pMoney", SqlDbType.Xml).Value = SoftCounts.Serialize(_collections_collected);
            _sql_cmd.Parameters.Add("@pStatusPrev", SqlDbType.Int).Value = SoftCountStatus.Collected;
            _result = _sql_cmd.ExecuteNonQuery();
          }

          if ( _result == 1 )
          {
            _db_trx.Commit();
            return true;
          }
        }
      }
      catch ( Exception _ex )
      {
        Log.Exception(_ex);
      }
      return false;
    }

    /// <summary>
    /// Updates the stored data of the soft count.
    /// </summary>
    /// <param name="IdSoftCount"></param>
    /// <param name="SoftCounts"></param>
    /// <returns></returns>
    public Boolean UpdateSoftCount(Int64 IdSoftCount, ImportedSoftCounts SoftCounts)
    {
      SqlCommand _sql_cmd;
      StringBuilder _str_bld;
      Int32 _result;

      _str_bld = new StringBuilder();
      _result = 0;

      // Rewrites only the stored data of a soft count, whatever its status; committed only when
      // exactly one row changed.
      _str_bld.AppendLine("    UPDATE   SOFT_COUNTS             ");
      _str_bld.AppendLine("       SET   SC_DATA = @pData        ");
      _str_bld.AppendLine("     WHERE   SC_ID   = @pIdSoftCount ");

      try
      {
        using ( DB_TRX _db_trx = new DB_TRX() )
        {
          using ( _sql_cmd = new SqlCommand(_str_bld.ToString(), _db_trx.SqlTransaction.Connection, _db_trx.SqlTransaction) )
          {
            _sql_cmd.Parameters.Add("@pIdSoftCount", SqlDbType.BigInt).Value = IdSoftCount;
            _sql_cmd.Parameters.Add("@pData", SqlDbType.Xml).Value = SoftCounts.SerializationSoftCount(SoftCounts.m_soft_count);
            _result = _sql_cmd.ExecuteNonQuery();
          }

          if ( _result == 1 )
          {
            _db_trx.Commit();
            return true;
          }
        }
      }
      catch ( Exception _ex )
      {
        Log.Exception(_ex);
      }
      return false;
    }
    #endregion //Cancel SofCount

    #region Edit SofCount
    
    /// <summary>
    /// Function that swap two rows data
    /// </summary>
    /// <param name="NewSoftCountId"></param>
    /// <param name="Index"></param>
    /// <param name="DtResult"></param>
    /// <returns></returns>
    public SOFTCOUNT_EDIT_RESULT EditSoftCountMergedRows(String NewSoftCountId, Int32 Index, out DataTable DtResult)
    {
      // Swaps the collection side of two merged rows: the row whose merge key equals
      // NewSoftCountId and the row at import index Index. Collected figures stay at their import
      // index, while expected amounts, terminal, floor, collection id and key are exchanged, and
      // EditSoftCountObj swaps the SoftCount entries so each file entry follows its row. DtResult
      // returns both changed rows.
      DtResult = new DataTable();
      DataTable _dt = new DataTable();
      DataRow _dr_move_id;
      DataRow _dr_move_to;
      DataRow[] _drs;
      DataRow[] _drs_result;
      String _previous_id;
      STATUS_DATA_CENTRAL _new_status = STATUS_DATA_CENTRAL.STATUS_DATA_CENTRAL_OK;
      Boolean _edited = false;
      try
      {
        _dr_move_id = null;
        _dr_move_to = null;
        _drs = null;
        _previous_id = String.Empty;
        // Sorting and ToTable rebuild the merged table, so DataRows taken from it earlier no
        // longer belong to it.
        MergedCollectionSoftCount.DefaultView.Sort = SQL_COLUMN_COLLECTION_ID + " ASC";
        MergedCollectionSoftCount = MergedCollectionSoftCount.DefaultView.ToTable();
        _dt = MergedCollectionSoftCount.Clone();
        String _field;

        _field = this.MergedField;

        // NewSoftCountId is appended unquoted, so it must be numeric, such as a stacker or
        // terminal id; no matching row returns EDIT_STATUS_ID_NOT_EXISTS.
        _drs = MergedCollectionSoftCount.Select(_field + " = " + NewSoftCountId);
        if ( _drs != null && _drs.Length > 0 )
        {
          // Copies are taken before any change because the live rows below are overwritten in
          // turn, and the second half of the swap must read the original values.
          _dt.ImportRow(_drs[0]);
          _dr_move_to = _dt.Rows[0];

          MergedCollectionSoftCount.DefaultView.Sort = SQL_COLUMN_IMPORT_INDEX + " ASC";
          MergedCollectionSoftCount = MergedCollectionSoftCount.DefaultView.ToTable();
          _drs = MergedCollectionSoftCount.Select(SQL_COLUMN_IMPORT_INDEX + " = " + Index);

          // The row at Index must have a key; a keyless or missing row falls through to
          // EDIT_STATUS_ERROR.
          if ( _drs != null && _drs.Length > 0 && !_drs[0].IsNull(_field) )
          {
            _dt.ImportRow(_drs[0]);
            _dr_move_id = _dt.Rows[1];

            // Two file-only rows have no collection to exchange.
            if ( (STATUS_DATA_CENTRAL)_dr_move_to[SQL_COLUMN_NON_IMPORT] == STATUS_DATA_CENTRAL.STATUS_DATA_CENTRAL_NOT_IN_DB_IN_XML
              && (STATUS_DATA_CENTRAL)_dr_move_id[SQL_COLUMN_NON_IMPORT] == STATUS_DATA_CENTRAL.STATUS_DATA_CENTRAL_NOT_IN_DB_IN_XML )
            {
              return SOFTCOUNT_EDIT_RESULT.EDIT_STATUS_ID_NOT_EXISTS;
            }

            _previous_id = _dr_move_id[_field].ToString();

            DtResult = MergedCollectionSoftCount.Clone();

            _drs_result = MergedCollectionSoftCount.Select(SQL_COLUMN_IMPORT_INDEX + " = " + _dr_move_id[SQL_COLUMN_IMPORT_INDEX]);
            // Select returns live rows, so these writes change the merged table directly; DtResult
            // only receives copies.
            _drs_result[0][SQL_COLUMN_EXPECTED_BILLS] = _dr_move_to[SQL_COLUMN_EXPECTED_BILLS];
            _drs_result[0][SQL_COLUMN_EXPECTED_TICKETS] = _dr_move_to[SQL_COLUMN_EXPECTED_TICKETS];
            _drs_result[0][SQL_COLUMN_TERMINAL_ID] = _dr_move_to[SQL_COLUMN_TERMINAL_ID];
            _drs_result[0][SQL_COLUMN_FLOOR_ID] = _dr_move_to[SQL_COLUMN_FLOOR_ID];
            _drs_result[0][SQL_COLUMN_COLLECTION_ID] = _dr_move_to[SQL_COLUMN_COLLECTION_ID];
            _drs_result[0][_field] = _dr_move_to[_field];

            // Status from the values moved in: no collection id gives file only, a previously
            // database-only row becomes OK, otherwise OK only if the key is in the file. CHECKED
            // follows OK.
            _new_status = GetNewStatusCollection(_dr_move_to[_field].ToString(), _dr_move_to[SQL_COLUMN_COLLECTION_ID].ToString(), (STATUS_DATA_CENTRAL)_dr_move_to[SQL_COLUMN_NON_IMPORT]);
            _drs_result[0][SQL_COLUMN_NON_IMPORT] = _new_status;
            _drs_result[0][SQL_COLUMN_CHECKED] = (_new_status == STATUS_DATA_CENTRAL.STATUS_DATA_CENTRAL_OK) ? true : false;

            // Delete detail of money collection moved
            SoftCountObject.m_merged_details.Remove(Int32.Parse(_dr_move_id[SQL_COLUMN_IMPORT_INDEX].ToString()));
            // Removing the cached detail of both indexes makes the next detail request rebuild
            // against the new collection.
            DtResult.ImportRow(_drs_result[0]);

            _drs_result = MergedCollectionSoftCount.Select(SQL_COLUMN_IMPORT_INDEX + " = " + _dr_move_to[SQL_COLUMN_IMPORT_INDEX]);
            _drs_result[0][SQL_COLUMN_EXPECTED_BILLS] = _dr_move_id[SQL_COLUMN_EXPECTED_BILLS];
            _drs_result[0][SQL_COLUMN_EXPECTED_TICKETS] = _dr_move_id[SQL_COLUMN_EXPECTED_TICKETS];
            _drs_result[0][SQL_COLUMN_TERMINAL_ID] = _dr_move_id[SQL_COLUMN_TERMINAL_ID];
            _drs_result[0][SQL_COLUMN_FLOOR_ID] = _dr_move_id[SQL_COLUMN_FLOOR_ID];
            _drs_result[0][SQL_COLUMN_COLLECTION_ID] = _dr_move_id[SQL_COLUMN_COLLECTION_ID];
            _drs_result[0][_field] = _dr_move_id[_field];

            // With stacker 100 on the Index row and 200 on the other, the SoftCount under 100
            // moves to key 200, which the Index row now carries, so its collected figures and file
            // entry stay paired.
            if ( EditSoftCountObj(_previous_id, NewSoftCountId) )
            {
              _edited = true;
            }

            // Runs after EditSoftCountObj, so its key lookup sees the swapped dictionary, unlike
            // the first call.
            _new_status = GetNewStatusCollection(_dr_move_id[_field].ToString(), _dr_move_id[SQL_COLUMN_COLLECTION_ID].ToString(), (STATUS_DATA_CENTRAL)_dr_move_id[SQL_COLUMN_NON_IMPORT]);
            _drs_result[0][SQL_COLUMN_NON_IMPORT] = _new_status;
            _drs_result[0][SQL_COLUMN_CHECKED] = (_new_status == STATUS_DATA_CENTRAL.STATUS_DATA_CENTRAL_OK) ? true : false;

            // Delete detail of money collection moved
            SoftCountObject.m_merged_details.Remove(Int32.Parse(_dr_move_to[SQL_COLUMN_IMPORT_INDEX].ToString()));
            DtResult.ImportRow(_drs_result[0]);

            // Restores the usual stacker and collection descending order before returning.
            MergedCollectionSoftCount.DefaultView.Sort = SQL_COLUMN_STACKER_ID + " DESC, " + SQL_COLUMN_COLLECTION_ID + " DESC";
            MergedCollectionSoftCount = MergedCollectionSoftCount.DefaultView.ToTable();

            if ( _edited )
            {
              // Only after a successful swap: a moved file-only row with nothing collected or
              // expected is dropped.
              CheckToDeleteIfOnlyFileAndZeroValue(DtResult);

              return SOFTCOUNT_EDIT_RESULT.EDIT_STATUS_OK;
            }
          }

          return SOFTCOUNT_EDIT_RESULT.EDIT_STATUS_ERROR;
        }

        return SOFTCOUNT_EDIT_RESULT.EDIT_STATUS_ID_NOT_EXISTS;
      }
      catch ( Exception _ex )
      {
        Log.Exception(_ex);
      }

      return SOFTCOUNT_EDIT_RESULT.EDIT_STATUS_ERROR;
    }

    /// <summary>
    /// Function that swap two entries in the import data structure
    /// </summary>
    /// <param name="PreviousId"></param>
    /// <param name="NewId"></param>
    /// <returns></returns>
    public Boolean EditSoftCountObj(String PreviousId, String NewId)
    {
      try
      {
        // With both keys present each entry takes the other's key; with only PreviousId present
        // its entry is renamed to NewId. When PreviousId is absent nothing changes and true is
        // still returned. Equal ids make the second Add throw, logged, false.
        SoftCount _sc_switch = new SoftCount();
        SoftCount _sc_id = new SoftCount();

        if ( SoftCountObject.m_soft_count.TryGetValue(NewId, out _sc_switch)
          && this.SoftCountObject.m_soft_count.TryGetValue(PreviousId, out _sc_id) )
        {
          _sc_switch.m_soft_count_machine_id = PreviousId;
          _sc_id.m_soft_count_machine_id = NewId;

          SoftCountObject.m_soft_count.Remove(NewId);
          SoftCountObject.m_soft_count.Remove(PreviousId);
          SoftCountObject.m_soft_count.Add(NewId, _sc_id);
          SoftCountObject.m_soft_count.Add(PreviousId, _sc_switch);
        }
        else if ( SoftCountObject.m_soft_count.TryGetValue(PreviousId, out _sc_switch) )
        {
          _sc_switch.m_soft_count_machine_id = NewId;

          SoftCountObject.m_soft_count.Remove(PreviousId);
          SoftCountObject.m_soft_count.Add(NewId, _sc_switch);
        }

        return true;

      }
      catch ( Exception _ex )
      {
        Log.Exception(_ex);
      }
      return false;
    }

    /// <summary>
    /// This function gets the new collection status
    /// </summary>
    /// <param name="FileId"></param>
    /// <param name="CollectionId"></param>
    /// <param name="StatusOld"></param>
    /// <returns></returns>
    private STATUS_DATA_CENTRAL GetNewStatusCollection(String FileId, String CollectionId, STATUS_DATA_CENTRAL StatusOld)
    {
      SoftCount _sc_key = new SoftCount();

      try
      {
        // A null collection id arrives here as the empty string from ToString.
        if ( String.IsNullOrEmpty(CollectionId) )
        {
          return STATUS_DATA_CENTRAL.STATUS_DATA_CENTRAL_NOT_IN_DB_IN_XML;
        }

        if ( StatusOld == STATUS_DATA_CENTRAL.STATUS_DATA_CENTRAL_NOT_IN_XML_IN_DB )
        {
          return STATUS_DATA_CENTRAL.STATUS_DATA_CENTRAL_OK;
        }

        if ( SoftCountObject.m_soft_count.TryGetValue(FileId, out _sc_key) )
        {
          return STATUS_DATA_CENTRAL.STATUS_DATA_CENTRAL_OK;
        }
      }
      catch ( Exception _ex )
      {
        Log.Exception(_ex);
      }

      return STATUS_DATA_CENTRAL.STATUS_DATA_CENTRAL_NOT_IN_XML_IN_DB;
    }

    /// <summary>
    /// This function hides or deletes the row in destination if no data is mapped
    /// </summary>
    /// <param name="DtResult"></param>
    private void CheckToDeleteIfOnlyFileAndZeroValue(DataTable DtResult)
    {
      DataRow[] _drs = null;
      try
      {
        foreach ( DataRow dataRow in DtResult.Rows )
        {
          if ( (STATUS_DATA_CENTRAL)dataRow[SQL_COLUMN_NON_IMPORT] == STATUS_DATA_CENTRAL.STATUS_DATA_CENTRAL_NOT_IN_DB_IN_XML
            && (Convert.ToDecimal(dataRow[SQL_COLUMN_COLLECTED_BILLS]) + Convert.ToDecimal(dataRow[SQL_COLUMN_COLLECTED_TICKETS])
              + Convert.ToDecimal(dataRow[SQL_COLUMN_EXPECTED_BILLS]) + Convert.ToDecimal(dataRow[SQL_COLUMN_EXPECTED_TICKETS]) <= 0 ) )
          {
            dataRow[SQL_COLUMN_NON_IMPORT] = STATUS_DATA_CENTRAL.STATUS_DELETED_ROW;

            _drs = MergedCollectionSoftCount.Select("IMPORT_INDEX = " + dataRow[SQL_COLUMN_IMPORT_INDEX].ToString());
            if ( _drs != null && _drs.Length > 0 )
            {
              // Delete only marks the row; later Select and ToTable calls skip rows marked
              // deleted.
              _drs[0].Delete();
            }
          }
        }
      }
      catch ( Exception _ex )
      {
        Log.Exception(_ex);
      }
    }
    #endregion //Edit SofCount

    #region Locks

    /// <summary>
    /// Checks one to one the soft count with the collection and in case that the denominations are not balance update the status
    /// </summary>
    /// <param name="CollectionIdList"></param>
    /// <param name="CollectionForCollect"></param>
    /// <returns></returns>
    public Boolean GetCollectedSoftCountWithStatus(List<Int64> CollectionIdList, out Dictionary<Int64, Cage.CageStatus> CollectionForCollect)
    {
      CollectionForCollect = new Dictionary<Int64, Cage.CageStatus>();
      try
      {
        DataRow[] _terminal_row;
        SoftCount _sc_key = new SoftCount();
        String _key = String.Empty;
        SOFT_COUNT_DATA_DETAIL _data_entry = new SOFT_COUNT_DATA_DETAIL();
        Cage.CageStatus _data_collection_status = Cage.CageStatus.OK;

        foreach ( Int64 _collection_id in CollectionIdList )
        {
          int col_id = (int)_collection_id;
          _terminal_row = MergedCollectionSoftCount.Select(SQL_COLUMN_COLLECTION_ID + " = " + col_id);

          if ( _terminal_row != null && _terminal_row.Length > 0 )
          {
            _data_entry.CollectionId = Convert.ToInt64(_terminal_row[0][SQL_COLUMN_COLLECTION_ID]);
            _data_entry.StackerId = Convert.ToInt64(_terminal_row[0].IsNull(SQL_COLUMN_STACKER_ID) ? 0 : _terminal_row[0][SQL_COLUMN_STACKER_ID]);
            _data_entry.TerminalId = Convert.ToInt32(_terminal_row[0][SQL_COLUMN_TERMINAL_ID]);
            _data_entry.ImportIndex = Convert.ToInt32(_terminal_row[0][SQL_COLUMN_IMPORT_INDEX]);
            _key = _terminal_row[0][this.MergedField].ToString();

            // First check amounts
            if ( Convert.ToDecimal(_terminal_row[0][SQL_COLUMN_COLLECTED_BILLS]) != Convert.ToDecimal(_terminal_row[0][SQL_COLUMN_EXPECTED_BILLS])
              || Convert.ToDecimal(_terminal_row[0][SQL_COLUMN_COLLECTED_TICKETS]) != Convert.ToDecimal(_terminal_row[0][SQL_COLUMN_EXPECTED_TICKETS]) )
            {
              // Example: collected bills 500 against expected 480 is an amount imbalance without
              // checking denominations.
              _data_collection_status = Cage.CageStatus.OkAmountImbalance;
            }

            else if ( !CheckBalanceUnBalanceDetail(_data_entry, out _data_collection_status) )
            {
              // A failed denomination check aborts the whole grading with false.
              Log.Message("An error occurred in CheckBalanceUnBalanceByDenomination() function.");

              return false;
            }

            // Add to the list to be set as imbalance
            CollectionForCollect.Add(col_id, _data_collection_status);
          }
        }

        return true;
      }
      catch ( Exception _ex )
      {
        Log.Exception(_ex);
      }

      return false;
    }

    /// <summary>
    /// Checks the balance/unbalance by denominations
    /// </summary>
    /// <param name="SoftCountDataDetail"></param>
    /// <param name="_status_collection"></param>
    /// <returns></returns>
    private Boolean CheckBalanceUnBalanceDetail(SOFT_COUNT_DATA_DETAIL SoftCountDataDetail, out Cage.CageStatus _status_collection)
    {
      DataTable _soft_count_tmp = new DataTable();
      _status_collection = Cage.CageStatus.OK;
      // Uses the view-mode detail, cached per import index, and reports OkDenominationImbalance at
      // the first mismatching bill row or ticket not OK; otherwise OK. If the detail cannot be
      // built the status stays OK and true is returned.
      try
      {
        if ( GetSoftCountCollectionsDetail(SoftCountDataDetail, false, ref _soft_count_tmp) )
        {
          foreach ( DataRow _dr in _soft_count_tmp.Rows )
          {
            // DenominationImbalance
            if ( _dr[SQL_COLUMN_TYPE].ToString() == "1" )
            {
              // One quantity null while the other is positive is an imbalance, such as expected 5
              // of a denomination that the file never counted.
              if ( (_dr.IsNull(SQL_COLUMN_EXPECTED_BILLS_QUANTITY) && !_dr.IsNull(SQL_COLUMN_COLLECTED_BILLS_QUANTITY) && Convert.ToInt32(_dr[SQL_COLUMN_COLLECTED_BILLS_QUANTITY]) > 0)
                || (_dr.IsNull(SQL_COLUMN_COLLECTED_BILLS_QUANTITY) && !_dr.IsNull(SQL_COLUMN_EXPECTED_BILLS_QUANTITY) && Convert.ToInt32(_dr[SQL_COLUMN_EXPECTED_BILLS_QUANTITY]) > 0) )
              {
                _status_collection = Cage.CageStatus.OkDenominationImbalance;
                return true;
              }

              // Both present: a positive collected count different from expected is an imbalance,
              // for example 4 against 5. A collected count of 0 passes this test.
              if ( Convert.ToInt32(_dr[SQL_COLUMN_COLLECTED_BILLS_QUANTITY]) > 0 && Convert.ToInt32(_dr[SQL_COLUMN_COLLECTED_BILLS_QUANTITY]) != Convert.ToInt32(_dr[SQL_COLUMN_EXPECTED_BILLS_QUANTITY]) )
              {
                _status_collection = Cage.CageStatus.OkDenominationImbalance;
                return true;
              }
            }

            // Ticket imbalance
            if ( _dr[SQL_COLUMN_TYPE].ToString() == "0" && (STATUS_TICKET)_dr[SQL_COLUMN_TICKET_STATUS] != STATUS_TICKET.TICKET_STATUS_OK )
            {
              // Pending tickets, listed in the database but absent from the file, and tickets in
              // error both make it a denomination imbalance.
              _status_collection = Cage.CageStatus.OkDenominationImbalance;
              return true;
            }
          }
        }

        return true;
      }
      catch ( Exception _ex )
      {
        Log.Exception(_ex);
      }

      return false;
    }
    #endregion //Locks

    #region Collect SoftCount

    /// <summary>
    /// Function that obtains the stacker, terminal or floor id of a money collection from the structure
    /// </summary>
    /// <returns></returns>
    private String GetStackerByMC(Int64 MoneyCollectionID)
    {
      try
      {
        // Returns the file key of a collection's merged row: stacker id text, terminal base name
        // or floor id. Not exactly one merged row or an unknown key kind gives "-1", an exception
        // the empty string; callers pass the result straight to SoftCount lookups.
        DataRow[] _drs;
        String _stacker_terminalid_floorid;

        _stacker_terminalid_floorid = "-1";
        _drs = MergedCollectionSoftCount.Select(SQL_COLUMN_COLLECTION_ID + " = " + MoneyCollectionID);

        if ( _drs.Length != 1 )
        {
          return _stacker_terminalid_floorid;
        }

        switch ( this.MachineIdType )
        {
          case ImportId.StackerId:
            _stacker_terminalid_floorid = _drs[0][SQL_COLUMN_STACKER_ID].ToString();
            break;
          case ImportId.EGMBaseName:
            // Base-name import keys the soft counts by the base name of the terminal.
            String _floor_id;
            GetSoftCountOneTerminalBaseNameFloorId(Convert.ToInt64(_drs[0][SQL_COLUMN_TERMINAL_ID]), out _stacker_terminalid_floorid, out _floor_id);
            break;
          case ImportId.EGMFloorId:
            _stacker_terminalid_floorid = _drs[0][SQL_COLUMN_FLOOR_ID].ToString();
            break;
          default:
            _stacker_terminalid_floorid = "-1";
            break;
        }

        return _stacker_terminalid_floorid;
      }
      catch ( Exception _ex )
      {
        Log.Exception(_ex);
      }

      return String.Empty;
    }

    /// <summary>
    /// Find terminal_id for MoneyCollectionId
    /// </summary>
    /// <param name="MoneyCollectionID"></param>
    /// <returns></returns>
    private Int32 GetTerminalIdByMC(Int64 MoneyCollectionID)
    {
      try
      {
        // -1 when the collection is not exactly one merged row or on error.
        DataRow[] _terminal_row = MergedCollectionSoftCount.Select(SQL_COLUMN_COLLECTION_ID + " = " + MoneyCollectionID);

        if ( _terminal_row.Length != 1 )
        {
          return -1;
        }

        return Convert.ToInt32(_terminal_row[0][SQL_COLUMN_TERMINAL_ID]);
      }
      catch ( Exception _ex )
      {
        Log.Exception(_ex);
      }

      return -1;
    }

    /// <summary>
    /// Gets all the Money collections details and prepares the cage stock data.
    /// </summary>
    /// <param name="Moneycollections"></param>
    /// <param name="CollectionDetails"></param>
    /// <param name="CageStock"></param>
    /// <returns></returns>
    public Boolean GetAllCollectionDetails(List<Int64> Moneycollections, out DataTable CollectionDetails, out  DataTable CageStock)
    {
      CollectionDetails = new DataTable();
      SOFT_COUNT_DATA_DETAIL _key;
      _key = new SOFT_COUNT_DATA_DETAIL();
      DataTable _dt_aux = new DataTable();
      CageStock = null;

      // Builds collect-mode detail for every collection, merges it into one table and sums bill
      // quantities per denomination into CageStock. ImportIndex is not set, which collect mode
      // does not read. With an empty list CageStock is returned as null.
      try
      {
        foreach ( Int64 _collection_id in Moneycollections )
        {
          _key.CollectionId = _collection_id;

          switch ( MachineIdType )
          {
            case ImportId.StackerId:
              // A missing collection gives "-1", which converts to stacker id -1.
              _key.StackerId = Convert.ToInt64(GetStackerByMC(_collection_id));
              break;
            case ImportId.EGMBaseName:
            case ImportId.EGMFloorId:
              _key.TerminalId = GetTerminalIdByMC(_collection_id);
              break;
            default:
              _key.StackerId = -1;
              _key.TerminalId = -1;
              break;
          }

          if ( !GetSoftCountCollectionsDetail(_key, true, ref _dt_aux) )
          {
            Log.Message("An error occurred in function GetSoftCountCollectionsDetail().");

            return false;
          }

          if ( !GetAllSumCollectionDenom(_dt_aux, ref CageStock) )
          {
            Log.Message("An error occurred in function GetAllSumCollectionDenom().");

            return false;
          }

          // Merge appends each collection's rows to the combined table.
          CollectionDetails.Merge(_dt_aux);
        }

        return true;
      }
      catch ( Exception _ex )
      {
        Log.Exception(_ex);
      }

      return false;
    }

    /// <summary>
    /// Gets a summary of total amount in bills grouped by denomination.
    /// </summary>
    /// <param name="Denominations"></param>
    /// <param name="SumDenominations"></param>
    /// <returns></returns>
    private Boolean GetAllSumCollectionDenom(DataTable Denominations, ref DataTable SumDenominations)
    {
      DataRow[] _filter;
      DataRow _new_row;
      Int32 _index;
      Int32 _suma = 0;
      Decimal _denomination = 0;

      // Accumulates into SumDenominations across calls, creating it with ISO code, denomination
      // and quantity on the first call. Bills add their collected quantity to the row of their
      // denomination: 20 × 3 and later 20 × 1 from another collection give 20 → 4.
      try
      {
        if ( SumDenominations == null )
        {
          SumDenominations = new DataTable();
          SumDenominations.Columns.Add(SQL_COLUMN_ISO_CODE, Type.GetType("System.String"));
          SumDenominations.Columns.Add(SQL_COLUMN_DENOMINATION, Type.GetType("System.Decimal"));
          SumDenominations.Columns.Add(SQL_COLUMN_QUANTITY, Type.GetType("System.Decimal"));
        }

        foreach ( DataRow row in Denominations.Rows )
        {
          if ( row[SQL_COLUMN_TYPE].ToString() == ((Int32)TYPE_ROW_TICKET_BILL.BILL).ToString()
            || row[SQL_COLUMN_TYPE].ToString() == ((Int32)TYPE_ROW_TICKET_BILL.TICKET).ToString() )
          {
            // A few divisas have "." in the denominations.
            if ( row[SQL_COLUMN_TYPE].ToString() == ((Int32)TYPE_ROW_TICKET_BILL.BILL).ToString() )
            {
              // The numeric denomination is read as text and converted from the local number
              // format before parsing; a value that fails stops the whole sum with false.
              if ( !Decimal.TryParse(Format.LocalNumberToDBNumber(row[SQL_COLUMN_DENOMINATION_NUMERIC].ToString()), out _denomination) )
              {
                Log.Message("An error occurred in GetAllSumCollectionDenom().");
                return false;
              }
            }
            else
            {
              // Every ticket is summed under the NOT_COLLECTED value.
              if ( !Decimal.TryParse(Format.LocalNumberToDBNumber(((Int32)TITA_INTERNAL_DENOMINATION.NOT_COLLECTED).ToString()), out _denomination) )
              {
                Log.Message("An error occurred in GetAllSumCollectionDenom().");
                return false;
              }
            }

            // The first Select only decides if a row must be created; the second fetches the row,
            // new or existing, to update.
            _filter = SumDenominations.Select(SQL_COLUMN_DENOMINATION + " = " + _denomination);
            if ( _filter != null && _filter.Length > 0 )
            {
              _index = SumDenominations.Rows.IndexOf(_filter[0]);
            }
            else
            {
              _new_row = SumDenominations.NewRow();
              _new_row[SQL_COLUMN_ISO_CODE] = GeneralParam.GetString("RegionalOptions", "CurrencyISOCode");
              _new_row[SQL_COLUMN_DENOMINATION] = _denomination;
              _new_row[SQL_COLUMN_QUANTITY] = 0;
              SumDenominations.Rows.Add(_new_row);
            }

            _filter = SumDenominations.Select(SQL_COLUMN_DENOMINATION + " = " + _denomination);
            if ( _filter != null && _filter.Length > 0 )
            {
              _index = SumDenominations.Rows.IndexOf(_filter[0]);

              if ( row[SQL_COLUMN_TYPE].ToString() == ((Int32)TYPE_ROW_TICKET_BILL.BILL).ToString() )
              {
                _suma = Convert.ToInt32(SumDenominations.Rows[_index][SQL_COLUMN_QUANTITY]);
                // A bill row with no collected quantity adds nothing but still creates its
                // denomination row at 0.
                if ( !row.IsNull(SQL_COLUMN_COLLECTED_BILLS_QUANTITY) )
                {
                  _suma += Convert.ToInt32(row[SQL_COLUMN_COLLECTED_BILLS_QUANTITY]);
                }
              }
              else
              {
                // For a ticket row the stored quantity is read and written back unchanged, so the
                // sentinel row keeps the quantity it was created with.
                _suma += Convert.ToInt32(SumDenominations.Rows[_index][SQL_COLUMN_QUANTITY]);
              }

              SumDenominations.Rows[_index][SQL_COLUMN_QUANTITY] = _suma;
            }
          }

          // Reset so the next row starts from zero.
          _suma = 0;
        }

        return true;
      }
      catch ( Exception _ex )
      {
        Log.Exception(_ex);
      }

      return false;
    }

    #endregion Collect SofCount

    #endregion

  }
}
