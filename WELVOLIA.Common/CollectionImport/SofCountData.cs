/*
 * Pairs an imported soft count with stored money collections, builds the review grid and
 * per-collection detail, and writes collect, cancel, delete and status changes. The first read of
 * MergedCollectionSoftCount runs GetSoftCountCollections, which joins file rows to collections and
 * numbers them by IMPORT_INDEX, and then FillSoftCountMoneyCollectionDetail, whose expected rows
 * GetSoftCountCollectionsDetail layers with stored partial data and file rows. CollectSoftCounts
 * runs its steps in a fixed order inside the caller's transaction and stops at the first failure;
 * the other write methods open their own DB_TRX. The steps share instance state: the terminal
 * snapshot, the detail cache, two adapters and the user fields.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using Bralavia.Database;
using Bralavia.Enums;
using Bralavia.Logger;
using Constants = Bralavia.Constants;
using SoftCountDefinitions = Bralavia.Constants.Legacy.SoftCountDefinitions;
using MB_USER_TYPE = WELVOLIA.Common.MB_USER_TYPE;
using MBMovementType = Bralavia.Constants.Legacy.MBMovementType;

namespace WELVOLIA.Common.CollectionImport
{
  #region Class SofCountData
  /// <summary>
  /// Holds one imported soft count, the money collections it is matched against, and the merged
  /// grid built from both. It also performs the collect, cancel, delete and status changes for that
  /// soft count. Instances carry state between calls: the grid, the detail cache and the adapters.
  /// </summary>
  public class SofCountData
  {
    #region Members

    /// <summary>
    /// The key used for detail lookups. MachineIdType decides which field is read: StackerId for
    /// Stacker, TerminalId for Terminal_EGM and Floor. ImportIndex keys the display cache.
    /// </summary>
    public struct SOFT_COUNT_DATA_DETAIL
    {
      public Int64 StackerId;
      public Int32 TerminalId;
      /// <summary>
      /// CollectionId filters the cached expected detail in
      /// GetSoftCountMoneyCollectionDetailDataTable. It is also the collection that matched ticket
      /// rows and leftover file rows are written under. That makes it the id
      /// InsertMoneyCollectionDetails and UpdateCollectedTickets later store.
      /// </summary>
      public Int64 CollectionId;
      /// <summary>
      /// ImportIndex is read only in display mode (RemoveWithOutCollectionId false), where it keys
      /// SoftCountObject.m_merged_details. Calculation calls such as GetAllCollectionDetails leave
      /// it at 0, because they never touch the cache.
      /// </summary>
      public Int32 ImportIndex;
    }

    public struct SOFT_COUNT_PARAMETERS
    {
      public SoftCountDefinitions.COLLECTION_MODE CollectionMode;
      public String Xml;
      public DateTime SessionDay;
      public Int64 CageSessionId;
      public String CageSessionName;
      public Int64 SoftCountId;
      public String SoftCountName;
      public Int64 File1;
      public Int64 File2;
    }

    #endregion //Members

    #region Constants

    /// <summary>
    /// These names must match the aliases in the SQL below and the columns of the import tables.
    /// Rows are read by string, so a rename on one side only fails at run time.
    /// </summary>
    public const string SQL_COLUMN_COLLECTION_ID = "COLLECTION_ID";
    public const string SQL_COLUMN_STACKER_ID = "STACKER_ID";
    public const string SQL_COLUMN_TERMINAL_ID = "TERMINAL_ID";
    public const string SQL_COLUMN_FLOOR_ID = "FLOOR_ID";
    public const string SQL_COLUMN_COLLECTED_BILLS = "COLLECTED_BILLS";
    public const string SQL_COLUMN_COLLECTED_TICKETS = "COLLECTED_TICKETS";
    public const string SQL_COLUMN_EXPECTED_BILLS = "EXPECTED_BILLS";
    public const string SQL_COLUMN_EXPECTED_TICKETS = "EXPECTED_TICKETS";
    /// <summary>
    /// In the merged grid NON_IMPORT carries STATUS_DATA_CENTRAL values (NO_IMPORTED, UPDATE_EQUAL,
    /// UPDATE_NOTEQUAL, DELETED) rather than a plain flag. EditSoftCountMergedRows and
    /// CheckToDeleteIfOnlyFileAndZeroValue read it back by casting to that enum.
    /// </summary>
    public const string SQL_COLUMN_NON_IMPORT = "NON_IMPORT";
    public const string SQL_COLUMN_CHECKED = "CHECKED";
    /// <summary>
    /// IMPORT_INDEX is the grid's row identity. GetSoftCountCollections numbers rows from 0,
    /// EditSoftCountMergedRows and CheckToDeleteIfOnlyFileAndZeroValue find rows by it, and
    /// GetSoftCountCollectionsDetail uses it as the detail cache key.
    /// </summary>
    public const string SQL_COLUMN_IMPORT_INDEX = "IMPORT_INDEX";
    /// <summary>
    /// TYPE separates detail rows. The queries emit 0 for ticket rows and 1 for bill rows, and the
    /// partial query can add a TYPE -1 row. The display total row uses TYPE_ROW_TICKET_BILL.TOTAL,
    /// and CheckBalanceUnBalanceDetail and GetAllSumCollectionDenom compare TYPE as the strings "0"
    /// and "1".
    /// </summary>
    public const string SQL_COLUMN_TYPE = "TYPE";
    public const string SQL_COLUMN_BASE_NAME = "BASE_NAME";
    public const string SQL_COLUMN_DENOMINATION = "DENOMINATION";
    /// <summary>
    /// DENOMINATION_NUMERIC is the face value that bill rows are matched on, sorted by and inserted
    /// as MCD_FACE_VALUE. Ticket rows get -200 in it, so all tickets of a collection collapse into
    /// one detail face value.
    /// </summary>
    public const string SQL_COLUMN_DENOMINATION_NUMERIC = "DENOMINATION_NUMERIC";
    public const string SQL_COLUMN_COLLECTED_BILLS_QUANTITY = "COLLECTED_BILLS_DENOMINATION_QUANTITY";
    public const string SQL_COLUMN_COLLECTED_BILLS_TOTAL = "COLLECTED_BILLS_TOTAL_AMOUNT";
    /// <summary>
    /// COLLECTED_MODIFIED is 0 on every row the detail query returns. GetSoftCountCollectionsDetail
    /// sets it when stored partial data replaced a row's collected values, and only such rows then
    /// read from the stored table instead of the imported file.
    /// </summary>
    public const string SQL_COLUMN_COLLECTED_MODIFIED = "COLLECTED_MODIFIED";
    public const string SQL_COLUMN_EXPECTED_BILLS_QUANTITY = "EXPECTED_BILLS_DENOMINATION_QUANTITY";
    public const string SQL_COLUMN_TICKET_NUMBER = "TICKET_NUMBER";
    public const string SQL_COLUMN_TICKET_NUMBER_TO_SHOW = "TICKET_NUMBER_TO_SHOW";
    public const string SQL_COLUMN_TICKET_COLLECTED = "TICKET_COLLECTED";
    public const string SQL_COLUMN_TICKET_STATUS = "TICKET_STATUS";
    public const string SQL_COLUMN_TICKET_VALIDATION_TYPE = "TICKET_VALIDATION_TYPE";
    public const string SQL_COLUMN_EXPECTED_BILL_COUNT = "EXPECTED_BILL_COUNT";
    public const string SQL_COLUMN_EXPECTED_TICKET_COUNT = "EXPECTED_TICKET_COUNT";
    public const string SQL_COLUMN_EXPECTED_RE_TICKET_AMOUNT = "EXPECTED_RE_TICKET_AMOUNT";
    public const string SQL_COLUMN_EXPECTED_RE_TICKET_COUNT = "EXPECTED_RE_TICKET_COUNT";
    public const string SQL_COLUMN_EXPECTED_PROMO_RE_TICKET_AMOUNT = "EXPECTED_PROMO_RE_TICKET_AMOUNT";
    public const string SQL_COLUMN_EXPECTED_PROMO_RE_TICKET_COUNT = "EXPECTED_PROMO_RE_TICKET_COUNT";
    public const string SQL_COLUMN_EXPECTED_PROMO_NR_TICKET_AMOUNT = "EXPECTED_PROMO_NR_TICKET_AMOUNT";
    public const string SQL_COLUMN_EXPECTED_PROMO_NR_TICKET_COUNT = "EXPECTED_PROMO_NR_TICKET_COUNT";
    public const string SQL_COLUMN_COLLECTED_BILL_AMOUNT = "COLLECTED_BILL_AMOUNT";
    public const string SQL_COLUMN_COLLECTED_BILL_COUNT = "COLLECTED_BILL_COUNT";
    public const string SQL_COLUMN_COLLECTED_TICKET_AMOUNT = "COLLECTED_TICKET_AMOUNT";
    public const string SQL_COLUMN_COLLECTED_TICKET_COUNT = "COLLECTED_TICKET_COUNT";
    public const string SQL_COLUMN_COLLECTED_RE_TICKET_AMOUNT = "COLLECTED_RE_TICKET_AMOUNT";
    public const string SQL_COLUMN_COLLECTED_RE_TICKET_COUNT = "COLLECTED_RE_TICKET_COUNT";
    public const string SQL_COLUMN_COLLECTED_PROMO_RE_TICKET_AMOUNT = "COLLECTED_PROMO_RE_TICKET_AMOUNT";
    public const string SQL_COLUMN_COLLECTED_PROMO_RE_TICKET_COUNT = "COLLECTED_PROMO_RE_TICKET_COUNT";
    public const string SQL_COLUMN_COLLECTED_PROMO_NR_TICKET_AMOUNT = "COLLECTED_PROMO_NR_TICKET_AMOUNT";
    public const string SQL_COLUMN_COLLECTED_PROMO_NR_TICKET_COUNT = "COLLECTED_PROMO_NR_TICKET_COUNT";
    public const string SQL_COLUMN_ISO_CODE = "ISO_CODE";
    public const string SQL_COLUMN_QUANTITY = "QUANTITY";
    public const string SQL_COLUMN_TICKET_ID = "TICKET_ID";
    public const string SQL_COLUMN_TICKET_AMOUNT = "TICKET_AMOUNT";
    public const string SQL_COLUMN_EXPECTED_BILLS_TOTAL_AMOUNT = "EXPECTED_BILLS_TOTAL_AMOUNT";
    public const string SQL_COLUMN_CAGE_MOVEMENT_ID = "CAGE_MOVEMENT_ID";
    public const string SQL_COLUMN_COLLECTION_STATUS = "COLLECTION_STATUS";
    /// <summary>
    /// The PARTIAL_* columns hold what MONEY_COLLECTIONS already records as collected, read through
    /// ISNULL so a NULL reads as 0. GetCollectedSoftCountWithStatus and ProcessMoneyCollections
    /// copy them over the file values for the side that a partial collection keeps.
    /// </summary>
    public const string SQL_COLUMN_PARTIAL_TYPE = "PARTIAL_TYPE";
    public const string SQL_COLUMN_PARTIAL_COLLECTED_BILL_AMOUNT = "PARTIAL_COLLECTED_BILL_AMOUNT";
    public const string SQL_COLUMN_PARTIAL_COLLECTED_BILL_COUNT = "PARTIAL_COLLECTED_BILL_COUNT";
    public const string SQL_COLUMN_PARTIAL_COLLECTED_TICKETS_AMOUNT = "PARTIAL_COLLECTED_TICKETS_AMOUNT";
    public const string SQL_COLUMN_PARTIAL_COLLECTED_TICKETS_COUNT = "PARTIAL_COLLECTED_TICKETS_COUNT";
    public const string SQL_COLUMN_PARTIAL_COLLECTED_RE_TICKETS_AMOUNT = "PARTIAL_COLLECTED_RE_TICKETS_AMOUNT";
    public const string SQL_COLUMN_PARTIAL_COLLECTED_RE_TICKETS_COUNT = "PARTIAL_COLLECTED_RE_TICKETS_COUNT";
    public const string SQL_COLUMN_PARTIAL_COLLECTED_PROMO_RE_TICKETS_AMOUNT = "PARTIAL_COLLECTED_PROMO_RE_TICKETS_AMOUNT";
    public const string SQL_COLUMN_PARTIAL_COLLECTED_PROMO_RE_TICKETS_COUNT = "PARTIAL_COLLECTED_PROMO_RE_TICKETS_COUNT";
    public const string SQL_COLUMN_PARTIAL_COLLECTED_PROMO_NR_TICKETS_AMOUNT = "PARTIAL_COLLECTED_PROMO_NR_TICKETS_AMOUNT";
    public const string SQL_COLUMN_PARTIAL_COLLECTED_PROMO_NR_TICKETS_COUNT = "PARTIAL_COLLECTED_PROMO_NR_TICKETS_COUNT";

    #endregion // Constants

    #region Attributes

    /// <summary>
    /// Holds the deserialized soft counts keyed by machine id text (stacker id, base name or floor
    /// id), the per-row detail cache, the partial type and both file ids. Most methods read and
    /// change this object in place, and the delete and cancel paths serialize it back.
    /// </summary>
    ImportedSoftCounts m_imported_soft_count_obj = null;
    /// <summary>
    /// Expected tickets and bills for every candidate collection, filled by
    /// FillSoftCountMoneyCollectionDetail. GetSoftCountMoneyCollectionDetailDataTable filters it
    /// per collection. While it is null every detail request returns false.
    /// </summary>
    DataTable m_soft_counts_detail = null;
    /// <summary>
    /// Terminal snapshot with TERMINAL_ID, FLOOR_ID and BASE_NAME, filled once by the constructor.
    /// It is the only source for the id and name lookups used while reading the file and building
    /// detail.
    /// </summary>
    DataTable m_soft_counts_terminals = null;
    /// <summary>
    /// Raw result of the last GetSoftCountMoneyCollection query. Callers get a Copy, so edits made
    /// to the grid never reach this table.
    /// </summary>
    DataTable m_soft_counts_money_collection = null;
    /// <summary>
    /// Set from the first imported entry in GetSoftCountImportFile. Until then it stays Stacker,
    /// and it decides MergedField, the dictionary key form and the columns every machine id lookup
    /// reads.
    /// </summary>
    Constants.Legacy.FileCollection.ImportId m_machine_id_type = Constants.Legacy.FileCollection.ImportId.Stacker;
    /// <summary>
    /// Backing field of MergedCollectionSoftCount. Null means the next read of the property
    /// rebuilds the grid and the expected detail.
    /// </summary>
    DataTable m_merged_collection_soft_count = null;

    string m_soft_counts_xml;
    /// <summary>
    /// Consolidated or separated mode. Every query builder reads it to choose the status and
    /// partial filters, so it must be set before the grid is first read, because the lazy build
    /// queries with it.
    /// </summary>
    SoftCountDefinitions.COLLECTION_MODE m_mode_collected;
    /// <summary>
    /// Soft count id from the constructor. It is passed to Deserialization when the import file is
    /// read.
    /// </summary>
    Int64 m_soft_count_id;
    /// <summary>
    /// Collection ids kept in the grid by the last GetSoftCountCollections, matched or not. Rows
    /// without a join value and UPDATE_NOTEQUAL rows are left out. Consolidated mode passes the
    /// list to FillSoftCountMoneyCollectionDetail, which only checks whether it is empty.
    /// </summary>
    List<Int64> m_money_collection_central;
    /// <summary>
    /// GetSoftCountCollections reads this field to filter collections the way separated mode does
    /// when it is Both. Detail building switches on SoftCountObject.m_partial_type instead, a
    /// separate value.
    /// </summary>
    Constants.Legacy.FileCollection.PartialCollectionType m_partial_type = Constants.Legacy.FileCollection.PartialCollectionType.FullCollection;

    /// <summary>
    /// Created in GetSoftCountCageMovements and reused for the update commands of both cage
    /// movements and money collections.
    /// </summary>
    SqlDataAdapter m_da_cage_movements;
    SqlDataAdapter m_da_money_collections;
    /// <summary>
    /// Set by CollectSoftCounts and read by the update commands and CloseCashierSession.
    /// </summary>
    Int32 m_user_id;
    String m_user_name;
    Int64 m_cage_session;

    #endregion // Attributes

    #region Properties

    /// <summary>
    /// Built on first read. GetSoftCountCollections must run before the detail fill because it
    /// fills m_money_collection_central. Failures are only logged, so a reader can get an empty or
    /// partial table; assigning null forces a rebuild on the next read.
    /// </summary>
    public DataTable MergedCollectionSoftCount
    {
      get
      {
        if (m_merged_collection_soft_count == null)
        {
          // Both steps run even if this one fails. In that case the detail fill below still
          // queries, but the grid stays the empty table assigned at the start of
          // GetSoftCountCollections.
          if (!this.GetSoftCountCollections(PartialType))
          {
            Log.Message("An error occurred in constructor SofCountData (GetSoftCountCollections).");
          }

          // Any CollectionMode outside these two cases leaves m_soft_counts_detail unfilled. Every
          // later call to GetSoftCountCollectionsDetail then returns false.
          switch (this.CollectionMode)
          {
            case SoftCountDefinitions.COLLECTION_MODE.COLLECTION_CONSOLIDATED:
              if (!this.FillSoftCountMoneyCollectionDetail(m_money_collection_central))
              {
                Log.Message("An error occurred in constructor SofCountData (GetSoftCountMoneyCollectionDetail).");
              }
              break;
            case SoftCountDefinitions.COLLECTION_MODE.COLLECTION_SEPARATED:
              // Separated mode passes the imported object's own collection list instead of
              // m_money_collection_central. The fill only tests whether that list is empty, so its
              // ids never reach the SQL.
              if (!this.FillSoftCountMoneyCollectionDetail(this.m_imported_soft_count_obj.m_money_collection))
              {
                Log.Message("An error occurred in constructor SofCountData (GetSoftCountMoneyCollectionDetail).");
              }
              break;
            default:
              break;
          }
        }
        // After a failed build the field already holds the empty table set by
        // GetSoftCountCollections. Because it is no longer null, later reads return that table
        // without trying again until someone assigns null.
        return m_merged_collection_soft_count;
      }

      set
      {
        m_merged_collection_soft_count = value;
      }
    }

    public ImportedSoftCounts SoftCountObject
    {
      get
      {
        return m_imported_soft_count_obj;
      }

      set
      {
        m_imported_soft_count_obj = value;
      }
    }

    public SoftCountDefinitions.COLLECTION_MODE CollectionMode
    {
      get
      {
        return m_mode_collected;
      }

      set
      {
        m_mode_collected = value;
      }
    }

    /// <summary>
    /// This is the column that joins import rows to collection rows. Terminal_EGM and Floor both
    /// join on TERMINAL_ID because the import resolves their names to a terminal id. An unknown
    /// type gives an empty name, and filters built from it throw.
    /// </summary>
    public string MergedField
    {
      get
      {
        switch (this.MachineIdType)
        {
          case Constants.Legacy.FileCollection.ImportId.Stacker:
            return SQL_COLUMN_STACKER_ID;

          case Constants.Legacy.FileCollection.ImportId.Terminal_EGM:
          case Constants.Legacy.FileCollection.ImportId.Floor:
            return SQL_COLUMN_TERMINAL_ID;

          default:
            return String.Empty;
        }
      }
    }

    public Constants.Legacy.FileCollection.ImportId MachineIdType
    {
      get
      {
        return m_machine_id_type;
      }

      set
      {
        m_machine_id_type = value;
      }
    }

    /// <summary>
    /// Read by GetSoftCountCollections (through m_partial_type), DeleteSoftCount, CancelSoftCount
    /// and UpdateMoneyCollections. CollectSoftCounts has its own PartialType argument, but
    /// UpdateMoneyCollections, called during a collect, still reads this property.
    /// </summary>
    public Constants.Legacy.FileCollection.PartialCollectionType PartialType
    {
      get
      {
        return m_partial_type;
      }

      set
      {
        m_partial_type = value;
      }
    }

    #endregion // Properties

    #region Public

    /// <summary>
    /// Class SofCountData Constructor
    /// </summary>
    public SofCountData()
    {

    }

    /// <summary>
    /// The terminal table is loaded once here. Every terminal id, base name and floor id lookup
    /// reads this snapshot, and if loading fails the lookups return 0 or empty strings.
    /// </summary>
    public SofCountData(String SoftCountsXml, Int64 SoftCountId)
    {
      // Variables init
      SoftCountObject = new ImportedSoftCounts(SoftCountId);
      // The detail cache starts empty. GetSoftCountCollectionsDetail adds an entry per ImportIndex
      // in display mode, and EditSoftCountMergedRows removes entries when rows are swapped.
      SoftCountObject.m_merged_details = new Dictionary<Int32, DataTable>();
      // Created empty here so GetSoftCountCollections can Clear and refill it on every build.
      m_money_collection_central = new List<Int64>();
      MachineIdType = Constants.Legacy.FileCollection.ImportId.Stacker;

      m_soft_counts_xml = SoftCountsXml;
      m_soft_count_id = SoftCountId;

      // Terminals are loaded before the file is read, because GetSoftCountImportFile resolves
      // Terminal_EGM and Floor entries to terminal ids through this snapshot.
      if (!FillSoftCountAllTerminals())
      {
        Log.Message("An error occurred in constructor SofCountData (FillSoftCountAllTerminals).");
      }
    }

    /// <summary>
    /// Get Soft Count Import File.
    /// </summary>
    /// <param name="SoftCountData"></param>
    /// <returns></returns>
    bool GetSoftCountImportFile(out DataTable SoftCountData)
    {
      DataRow _NewRow;
      Boolean created_import_id;
      Int64 _terminal_id;

      // Builds one row per imported soft count with the same column names the money collection
      // query uses, so GetSoftCountCollections can copy values between the two tables by name.
      // Expected amounts are set to 0 here; the database side supplies them.
      SoftCountData = new DataTable();

      try
      {
        created_import_id = true;
        _terminal_id = 0;

        // Column types matter for the filters built later. STACKER_ID as Int64 and TERMINAL_ID as
        // Int32 let GetSoftCountCollections compare them with unquoted numbers taken from the
        // collection rows.
        SoftCountData.Columns.Add(SQL_COLUMN_STACKER_ID, System.Type.GetType("System.Int64"));
        SoftCountData.Columns.Add(SQL_COLUMN_FLOOR_ID, System.Type.GetType("System.String"));
        SoftCountData.Columns.Add(SQL_COLUMN_TERMINAL_ID, System.Type.GetType("System.Int32"));
        SoftCountData.Columns.Add(SQL_COLUMN_BASE_NAME, System.Type.GetType("System.String"));
        SoftCountData.Columns.Add(SQL_COLUMN_COLLECTED_BILLS, System.Type.GetType("System.Decimal"));
        SoftCountData.Columns.Add(SQL_COLUMN_COLLECTED_TICKETS, System.Type.GetType("System.Decimal"));
        SoftCountData.Columns.Add(SQL_COLUMN_EXPECTED_BILLS, System.Type.GetType("System.Decimal"));
        SoftCountData.Columns.Add(SQL_COLUMN_EXPECTED_TICKETS, System.Type.GetType("System.Decimal"));
        SoftCountData.Columns.Add(SQL_COLUMN_COLLECTION_ID, System.Type.GetType("System.Int64"));
        SoftCountData.Columns.Add(SQL_COLUMN_NON_IMPORT, System.Type.GetType("System.Boolean"));
        SoftCountData.Columns.Add(SQL_COLUMN_CHECKED, System.Type.GetType("System.Boolean"));
        SoftCountData.Columns.Add(SQL_COLUMN_IMPORT_INDEX, System.Type.GetType("System.Int32"));

        SoftCountData.Columns.Add(SQL_COLUMN_EXPECTED_BILL_COUNT, System.Type.GetType("System.Int32"));
        SoftCountData.Columns.Add(SQL_COLUMN_EXPECTED_TICKET_COUNT, System.Type.GetType("System.Int32"));
        SoftCountData.Columns.Add(SQL_COLUMN_EXPECTED_RE_TICKET_AMOUNT, System.Type.GetType("System.Decimal"));
        SoftCountData.Columns.Add(SQL_COLUMN_EXPECTED_RE_TICKET_COUNT, System.Type.GetType("System.Int32"));
        SoftCountData.Columns.Add(SQL_COLUMN_EXPECTED_PROMO_RE_TICKET_AMOUNT, System.Type.GetType("System.Decimal"));
        SoftCountData.Columns.Add(SQL_COLUMN_EXPECTED_PROMO_RE_TICKET_COUNT, System.Type.GetType("System.Int32"));
        SoftCountData.Columns.Add(SQL_COLUMN_EXPECTED_PROMO_NR_TICKET_AMOUNT, System.Type.GetType("System.Decimal"));
        SoftCountData.Columns.Add(SQL_COLUMN_EXPECTED_PROMO_NR_TICKET_COUNT, System.Type.GetType("System.Int32"));

        SoftCountData.Columns.Add(SQL_COLUMN_COLLECTED_BILL_COUNT, System.Type.GetType("System.Int32"));
        SoftCountData.Columns.Add(SQL_COLUMN_COLLECTED_TICKET_COUNT, System.Type.GetType("System.Int32"));
        SoftCountData.Columns.Add(SQL_COLUMN_COLLECTED_RE_TICKET_AMOUNT, System.Type.GetType("System.Decimal"));
        SoftCountData.Columns.Add(SQL_COLUMN_COLLECTED_RE_TICKET_COUNT, System.Type.GetType("System.Int32"));
        SoftCountData.Columns.Add(SQL_COLUMN_COLLECTED_PROMO_RE_TICKET_AMOUNT, System.Type.GetType("System.Decimal"));
        SoftCountData.Columns.Add(SQL_COLUMN_COLLECTED_PROMO_RE_TICKET_COUNT, System.Type.GetType("System.Int32"));
        SoftCountData.Columns.Add(SQL_COLUMN_COLLECTED_PROMO_NR_TICKET_AMOUNT, System.Type.GetType("System.Decimal"));
        SoftCountData.Columns.Add(SQL_COLUMN_COLLECTED_PROMO_NR_TICKET_COUNT, System.Type.GetType("System.Int32"));
        SoftCountData.Columns.Add(SQL_COLUMN_COLLECTION_STATUS, System.Type.GetType("System.Int32"));

        SoftCountObject.Deserialization(m_soft_count_id);

        foreach (KeyValuePair<String, SoftCount> _current_soft_count in SoftCountObject.m_soft_count)
        {

          // The first entry's machine id type is applied to the whole file.
          if (created_import_id)
          {
            MachineIdType = _current_soft_count.Value.m_soft_sount_machine_id_type;
            created_import_id = false;
          }

          _NewRow = SoftCountData.NewRow();
          switch (MachineIdType)
          {
            case Constants.Legacy.FileCollection.ImportId.Stacker:
              // For stackers the machine id goes straight into STACKER_ID, while TERMINAL_ID,
              // FLOOR_ID and BASE_NAME stay DBNull. STACKER_ID is then the only join column, as
              // MergedField returns.
              _NewRow[SQL_COLUMN_STACKER_ID] = _current_soft_count.Value.m_soft_count_machine_id;
              break;

            case Constants.Legacy.FileCollection.ImportId.Floor:
            case Constants.Legacy.FileCollection.ImportId.Terminal_EGM:
              // Terminal_EGM entries are resolved by base name and Floor entries by floor id. An
              // unresolved name gives terminal id 0, and a lookup error gives -1.
              if (MachineIdType == Constants.Legacy.FileCollection.ImportId.Terminal_EGM)
              {
                _terminal_id = this.GetSoftCountOneTerminalId(String.Empty, _current_soft_count.Value.m_soft_count_machine_id);
                _NewRow[SQL_COLUMN_BASE_NAME] = _current_soft_count.Key;
              }
              else
              {
                _terminal_id = this.GetSoftCountOneTerminalId(_current_soft_count.Value.m_soft_count_machine_id, String.Empty);
              }
              // FLOOR_ID receives the raw machine id in both branches. For Terminal_EGM it
              // therefore holds the base name text, which GetSoftCountCollections later reads as
              // the dictionary key through _collection_by_column.
              _NewRow[SQL_COLUMN_FLOOR_ID] = _current_soft_count.Value.m_soft_count_machine_id;
              // TERMINAL_ID is the column MergedField joins on for both Floor and Terminal_EGM. A
              // 0 or -1 from an unresolved entry joins only a collection that carries that same
              // terminal id.
              _NewRow[SQL_COLUMN_TERMINAL_ID] = _terminal_id;
              break;

            default:
              break;
          }

          // COLLECTION_ID is the target collection already recorded in the soft count. In
          // consolidated mode it becomes the collection id of a leftover row that matched no
          // collection.
          _NewRow[SQL_COLUMN_COLLECTION_ID] = _current_soft_count.Value.m_target_collection_id;
          // Totals come from the SoftCount and its TicketList. The RE and promo amounts and counts
          // are copied field by field into the matching COLLECTED_* columns.
          _NewRow[SQL_COLUMN_COLLECTED_BILLS] = _current_soft_count.Value.TotalBillsAmount;
          _NewRow[SQL_COLUMN_COLLECTED_BILL_COUNT] = _current_soft_count.Value.TotalBillsCount;
          _NewRow[SQL_COLUMN_COLLECTED_TICKETS] = _current_soft_count.Value.TicketList.m_total_tickets_amount;
          _NewRow[SQL_COLUMN_COLLECTED_TICKET_COUNT] = _current_soft_count.Value.TicketList.m_total_tickets_count;
          _NewRow[SQL_COLUMN_COLLECTED_RE_TICKET_AMOUNT] = _current_soft_count.Value.TicketList.m_total_ticket_re_amount;
          _NewRow[SQL_COLUMN_COLLECTED_RE_TICKET_COUNT] = _current_soft_count.Value.TicketList.m_total_ticket_re_count;
          _NewRow[SQL_COLUMN_COLLECTED_PROMO_RE_TICKET_AMOUNT] = _current_soft_count.Value.TicketList.m_total_ticket_promo_re_amount;
          _NewRow[SQL_COLUMN_COLLECTED_PROMO_RE_TICKET_COUNT] = _current_soft_count.Value.TicketList.m_total_ticket_promo_re_count;
          _NewRow[SQL_COLUMN_COLLECTED_PROMO_NR_TICKET_AMOUNT] = _current_soft_count.Value.TicketList.m_total_ticket_promo_nr_amount;
          _NewRow[SQL_COLUMN_COLLECTED_PROMO_NR_TICKET_COUNT] = _current_soft_count.Value.TicketList.m_total_ticket_promo_nr_count;
          // Only these two expected columns are set. The expected count columns stay DBNull, and
          // leftover consolidated rows copy only EXPECTED_BILLS and EXPECTED_TICKETS from here.
          _NewRow[SQL_COLUMN_EXPECTED_BILLS] = 0;
          _NewRow[SQL_COLUMN_EXPECTED_TICKETS] = 0;
          SoftCountData.Rows.Add(_NewRow);
        }

        return true;
      }
      catch (Exception _ex)
      {
        // Any exception ends with false. SoftCountData may then hold the rows added before the
        // failure, and MachineIdType may already have been changed.
        Log.Exception(_ex);
      }

      return false;
    }

    /// <summary>
    /// Get Soft Count Money Collection.
    /// </summary>
    /// <param name="MoneyCollection"></param>
    /// <returns></returns>
    bool GetSoftCountMoneyCollection(out DataTable MoneyCollection)
    {
      StringBuilder _sb;

      // Both tables are replaced on each call. On failure the caller gets an empty table, and the
      // cached m_soft_counts_money_collection is empty too.
      MoneyCollection = new DataTable();
      m_soft_counts_money_collection = new DataTable();

      try
      {
        _sb = new StringBuilder();
        // Every alias matches a SQL_COLUMN_* constant. The COLLECTED_* values are literal zeros
        // that GetSoftCountCollections overwrites from matched import rows; unmatched collections
        // keep them.
        _sb.AppendLine("    SELECT   MC_STACKER_ID AS STACKER_ID                                                                 ");
        _sb.AppendLine("           , TE_FLOOR_ID AS FLOOR_ID                                                                     ");
        _sb.AppendLine("           , MC_TERMINAL_ID AS TERMINAL_ID                                                               ");
        _sb.AppendLine("           , TE_BASE_NAME AS BASE_NAME                                                                   ");
        _sb.AppendLine("           , 0.00 AS COLLECTED_BILLS                                                                     ");
        _sb.AppendLine("           , 0.00 AS COLLECTED_TICKETS                                                                   ");
        _sb.AppendLine("           , MC_EXPECTED_BILL_AMOUNT AS EXPECTED_BILLS                                                   ");
        _sb.AppendLine("           , MC_EXPECTED_TICKET_AMOUNT AS EXPECTED_TICKETS                                               ");
        _sb.AppendLine("           , MC_COLLECTION_ID AS COLLECTION_ID                                                           ");
        // NON_IMPORT 0 and CHECKED 1 mean every row starts as matched and selected.
        // GetSoftCountCollections switches rows off when no file row or an unsuitable one is
        // found.
        _sb.AppendLine("           , 0 AS NON_IMPORT                                                                             ");
        _sb.AppendLine("           , 1 AS CHECKED                                                                                ");
        _sb.AppendLine("           , 0 AS IMPORT_INDEX                                                                           ");

        _sb.AppendLine("           , MC_EXPECTED_BILL_COUNT AS EXPECTED_BILL_COUNT                                               ");
        _sb.AppendLine("           , MC_EXPECTED_TICKET_COUNT AS EXPECTED_TICKET_COUNT                                           ");
        _sb.AppendLine("           , MC_EXPECTED_RE_TICKET_AMOUNT AS EXPECTED_RE_TICKET_AMOUNT                                   ");
        _sb.AppendLine("           , MC_EXPECTED_RE_TICKET_COUNT AS EXPECTED_RE_TICKET_COUNT                                     ");
        _sb.AppendLine("           , MC_EXPECTED_PROMO_RE_TICKET_AMOUNT AS EXPECTED_PROMO_RE_TICKET_AMOUNT                       ");
        _sb.AppendLine("           , MC_EXPECTED_PROMO_RE_TICKET_COUNT AS EXPECTED_PROMO_RE_TICKET_COUNT                         ");
        _sb.AppendLine("           , MC_EXPECTED_PROMO_NR_TICKET_AMOUNT AS EXPECTED_PROMO_NR_TICKET_AMOUNT                       ");
        _sb.AppendLine("           , MC_EXPECTED_PROMO_NR_TICKET_COUNT AS EXPECTED_PROMO_NR_TICKET_COUNT                         ");

        _sb.AppendLine("           , 0 AS COLLECTED_BILL_COUNT                                                                   ");
        _sb.AppendLine("           , 0 AS COLLECTED_TICKET_COUNT                                                                 ");
        _sb.AppendLine("           , 0.00 AS COLLECTED_RE_TICKET_AMOUNT                                                          ");
        _sb.AppendLine("           , 0 AS COLLECTED_RE_TICKET_COUNT                                                              ");
        _sb.AppendLine("           , 0.00 AS COLLECTED_PROMO_RE_TICKET_AMOUNT                                                    ");
        _sb.AppendLine("           , 0 AS COLLECTED_PROMO_RE_TICKET_COUNT                                                        ");
        _sb.AppendLine("           , 0.00 AS COLLECTED_PROMO_NR_TICKET_AMOUNT                                                    ");
        _sb.AppendLine("           , 0 AS COLLECTED_PROMO_NR_TICKET_COUNT                                                        ");
        _sb.AppendLine("           , MC_STATUS AS COLLECTION_STATUS                                                              ");
        // A NULL partial type reads as 0 so GetSoftCountCollections can cast PARTIAL_TYPE to Int32
        // and compare it with FullCollection. The PARTIAL_COLLECTED_* values are the amounts
        // already stored on the collection.
        _sb.AppendLine("           , ISNULL(MC_PARTIAL_TYPE, 0) AS PARTIAL_TYPE                                                  ");
        _sb.AppendLine("           , ISNULL(MC_COLLECTED_BILL_COUNT, 0) AS PARTIAL_COLLECTED_BILL_COUNT                          ");
        _sb.AppendLine("           , ISNULL(MC_COLLECTED_BILL_AMOUNT, 0) AS PARTIAL_COLLECTED_BILL_AMOUNT                        ");
        _sb.AppendLine("           , ISNULL(MC_COLLECTED_TICKET_COUNT, 0) AS PARTIAL_COLLECTED_TICKETS_COUNT                     ");
        _sb.AppendLine("           , ISNULL(MC_COLLECTED_TICKET_AMOUNT, 0) AS PARTIAL_COLLECTED_TICKETS_AMOUNT                   ");
        _sb.AppendLine("           , ISNULL(MC_COLLECTED_RE_TICKET_AMOUNT, 0) AS PARTIAL_COLLECTED_RE_TICKETS_AMOUNT             ");
        _sb.AppendLine("           , ISNULL(MC_COLLECTED_RE_TICKET_COUNT, 0) AS PARTIAL_COLLECTED_RE_TICKETS_COUNT               ");
        _sb.AppendLine("           , ISNULL(MC_COLLECTED_PROMO_RE_TICKET_AMOUNT, 0) AS PARTIAL_COLLECTED_PROMO_RE_TICKETS_AMOUNT ");
        _sb.AppendLine("           , ISNULL(MC_COLLECTED_PROMO_RE_TICKET_COUNT, 0) AS PARTIAL_COLLECTED_PROMO_RE_TICKETS_COUNT   ");
        _sb.AppendLine("           , ISNULL(MC_COLLECTED_PROMO_NR_TICKET_AMOUNT, 0) AS PARTIAL_COLLECTED_PROMO_NR_TICKETS_AMOUNT ");
        _sb.AppendLine("           , ISNULL(MC_COLLECTED_PROMO_NR_TICKET_COUNT, 0) AS PARTIAL_COLLECTED_PROMO_NR_TICKETS_COUNT   ");

        _sb.AppendLine("      FROM   MONEY_COLLECTIONS                                                                           ");
        // The INNER JOIN drops collections whose terminal has no TERMINALS row, so such
        // collections never enter the grid in either mode.
        _sb.AppendLine("INNER JOIN   TERMINALS                                                                                   ");
        _sb.AppendLine("        ON   MONEY_COLLECTIONS.MC_TERMINAL_ID = TE_TERMINAL_ID                                           ");
        // Consolidated mode takes open full collections plus non-open collections left half done
        // as a bills-only or tickets-only partial. Separated mode takes open, closed and
        // closed-unbalanced collections.
        if (CollectionMode == SoftCountDefinitions.COLLECTION_MODE.COLLECTION_CONSOLIDATED)
        {
          _sb.AppendLine("   WHERE (MC_STATUS =  @pStatus AND (MC_PARTIAL_TYPE IS NULL OR MC_PARTIAL_TYPE = @pPartialType0) ) ");
          _sb.AppendLine("      OR (MC_STATUS <> @pStatus AND (MC_PARTIAL_TYPE = @pPartialType1 OR MC_PARTIAL_TYPE = @pPartialType2) ) ");
        }
        else
        {
          _sb.AppendLine("   WHERE   MC_STATUS IN (@pStatus, @pStatus1, @pStatus2)                            ");
        }
        // This order fixes the IMPORT_INDEX sequence assigned in GetSoftCountCollections.
        _sb.AppendLine("  ORDER BY   MC_COLLECTION_ID ASC                                                       ");

        using (DB_TRX _trx = new DB_TRX())
        {
          using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), _trx.SqlTransaction.Connection, _trx.SqlTransaction))
          {
            _cmd.Parameters.Add("@pStatus", SqlDbType.Int).Value = TITO_MONEY_COLLECTION_STATUS.OPEN;
            if (CollectionMode == SoftCountDefinitions.COLLECTION_MODE.COLLECTION_CONSOLIDATED)
            {
              _cmd.Parameters.Add("@pStatus1", SqlDbType.Int).Value = TITO_MONEY_COLLECTION_STATUS.OPEN;
            }
            else
            {
              _cmd.Parameters.Add("@pStatus1", SqlDbType.Int).Value = TITO_MONEY_COLLECTION_STATUS.CLOSED;
              _cmd.Parameters.Add("@pStatus2", SqlDbType.Int).Value = TITO_MONEY_COLLECTION_STATUS.CLOSED_UNBALANCED;
            }

            _cmd.Parameters.Add("@pPartialType0", SqlDbType.Int).Value = Constants.Legacy.FileCollection.PartialCollectionType.FullCollection;
            _cmd.Parameters.Add("@pPartialType1", SqlDbType.Int).Value = Constants.Legacy.FileCollection.PartialCollectionType.KeepImporteBillOnlyTickets;
            _cmd.Parameters.Add("@pPartialType2", SqlDbType.Int).Value = Constants.Legacy.FileCollection.PartialCollectionType.KeepImporteTicketOnlyBills;
            _cmd.Parameters.Add("@pPartialType3", SqlDbType.Int).Value = Constants.Legacy.FileCollection.PartialCollectionType.Both;

            using (SqlDataAdapter _da_merged = new SqlDataAdapter(_cmd))
            {
              // This read runs in its own DB_TRX, separate from any transaction a caller may hold.
              // The filled table is cached and a copy is handed out.
              _da_merged.Fill(m_soft_counts_money_collection);
              MoneyCollection = m_soft_counts_money_collection.Copy();
            }
          }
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
    /// Loads what MONEY_COLLECTIONS already stores for one collection: ticket rows (TYPE 0), bill
    /// denominations (TYPE 1), or a single TYPE -1 row when the detail counts are zero. Nothing
    /// comes back when the stored partial type is not above 0 and KeepingImportData is
    /// FullCollection, because the IF guards every SELECT. GetSoftCountCollectionsDetail merges the
    /// result over the expected rows.
    /// </summary>
    bool GetSoftCountPartialMoneyCollectionDetails(Int64 CollectionId, out DataTable MoneyCollection, Constants.Legacy.FileCollection.PartialCollectionType KeepingImportData)
    {
      StringBuilder _sb;
      DataTable _fill_table;

      _fill_table = new DataTable();
      MoneyCollection = new DataTable();

      try
      {

        _sb = new StringBuilder();

        _sb.AppendLine("    DECLARE   @PartialType INT                                                                       ");
        _sb.AppendLine("    DECLARE   @HasExpected INT                                                                       ");
        _sb.AppendLine("    DECLARE   @HasCollected INT                                                                      ");
        // With no matching collection row the SELECT assigns nothing. These zero defaults then
        // make the IF skip, and the call returns an empty table with no columns.
        _sb.AppendLine("        SET   @PartialType = 0                                                                       ");
        _sb.AppendLine("        SET   @HasExpected = 0                                                                       ");
        _sb.AppendLine("        SET   @HasCollected = 0                                                                      ");
        _sb.AppendLine("                                                                                                     ");
        // One collection id gives a single group, so the variables take its partial type and
        // summed detail counts. A NULL stored partial type assigns NULL, and NULL > 0 is not true,
        // so only the KeepingImportData override below can open the IF.
        _sb.AppendLine("     SELECT   @PartialType = MC_PARTIAL_TYPE                                                         ");
        // Rows with face value -200 are left out of both sums.
        _sb.AppendLine("            , @HasExpected = SUM(CASE WHEN MCD_FACE_VALUE <> -200 THEN MCD_NUM_EXPECTED ELSE 0 END)  ");
        _sb.AppendLine("            , @HasCollected = SUM(CASE WHEN MCD_FACE_VALUE <> -200 THEN MCD_NUM_COLLECTED ELSE 0 END)");
        _sb.AppendLine("       FROM   MONEY_COLLECTIONS                                                                      ");
        _sb.AppendLine("  LEFT JOIN   MONEY_COLLECTION_DETAILS ON MC_COLLECTION_ID = MCD_COLLECTION_ID                       ");
        _sb.AppendLine("      WHERE   MC_COLLECTION_ID = @pCollectionId                                                      ");
        _sb.AppendLine("   GROUP BY   MC_PARTIAL_TYPE                                                                        ");
        // A chosen side overrides the stored partial type. The enum's numeric value is written
        // into the text, not user input.
        if (KeepingImportData != Constants.Legacy.FileCollection.PartialCollectionType.FullCollection)
        {
          _sb.AppendLine("      SET   @PartialType = " + Convert.ToInt16(KeepingImportData).ToString());
        }
        _sb.AppendLine("                                                                                                     ");
        _sb.AppendLine("         IF   @PartialType > 0                                                                       ");
        _sb.AppendLine("         BEGIN                                                                                       ");
        _sb.AppendLine("                 SELECT   0                                    TYPE                                  ");
        _sb.AppendLine("                        , DBO.DECRYPT(TI_VALIDATION_NUMBER)    TICKET_NUMBER                         ");
        _sb.AppendLine("                        , TI_AMOUNT                            TICKET_AMOUNT                         ");
        _sb.AppendLine("                        , TI_VALIDATION_TYPE                   TICKET_VALIDATION_TYPE                ");
        _sb.AppendLine("                        , NULL                                 TICKET_STATUS                         ");
        _sb.AppendLine("                        , ''                                   DENOMINATION                          ");
        _sb.AppendLine("                        , NULL                                 COLLECTED_BILLS_DENOMINATION_QUANTITY ");
        _sb.AppendLine("                        , 1                                    COLLECTED_BILLS_TOTAL_AMOUNT          ");
        _sb.AppendLine("                        , NULL                                 EXPECTED_BILLS_DENOMINATION_QUANTITY  ");
        _sb.AppendLine("                        , NULL                                 EXPECTED_BILLS_TOTAL_AMOUNT           ");
        _sb.AppendLine("                        , TI_MONEY_COLLECTION_ID               COLLECTION_ID                         ");
        _sb.AppendLine("                        , NULL                                 STACKER_ID                            ");
        _sb.AppendLine("                        , NULL                                 DENOMINATION_NUMERIC                  ");
        _sb.AppendLine("                        , TI_COLLECTED_MONEY_COLLECTION        TICKET_COLLECTED                      ");
        _sb.AppendLine("                        , TI_TICKET_ID                         TICKET_ID                             ");
        _sb.AppendLine("                        , NULL                                 CAGE_MOVEMENT_ID                      ");
        _sb.AppendLine("                   FROM   TICKETS                                                                    ");
        // For this side, tickets are read through TI_SAVED_MONEY_COLLECTION_ID rather than the
        // collecting collection.
        if (KeepingImportData == Constants.Legacy.FileCollection.PartialCollectionType.KeepImporteTicketOnlyBills)
        {
          _sb.AppendLine("                WHERE   TICKETS.TI_SAVED_MONEY_COLLECTION_ID = @pCollectionId                      ");
        }
        else
        {
          _sb.AppendLine("                WHERE   TICKETS.TI_COLLECTED_MONEY_COLLECTION = @pCollectionId                     ");
        }
        // UNION, not UNION ALL, collapses rows that are identical in every column. Ticket rows
        // differ by TICKET_ID, so only repeated bill detail rows could merge.
        _sb.AppendLine("                  UNION                                                                              ");
        _sb.AppendLine("                 SELECT   1                                    TYPE                                  ");
        _sb.AppendLine("                        , NULL                                 TICKET_NUMBER                         ");
        _sb.AppendLine("                        , NULL                                 TICKET_AMOUNT                         ");
        _sb.AppendLine("                        , NULL                                 TICKET_VALIDATION_TYPE                ");
        _sb.AppendLine("                        , NULL                                 TICKET_STATUS                         ");
        // DENOMINATION is the face value as text. The caller puts it unquoted into a DataTable
        // filter, for example face value 20.00 gives DENOMINATION_NUMERIC = 20.00 against the
        // expected rows.
        _sb.AppendLine("                        , CAST(MCD_FACE_VALUE AS NVARCHAR(50)) DENOMINATION                          ");
        _sb.AppendLine("                        , MCD_NUM_COLLECTED                    COLLECTED_BILLS_DENOMINATION_QUANTITY ");
        // Totals are face value times count. Example: face value 20 with 5 collected and 6
        // expected gives 100 collected and 120 expected.
        _sb.AppendLine("                        , MCD_FACE_VALUE * MCD_NUM_COLLECTED   COLLECTED_BILLS_TOTAL_AMOUNT          ");
        _sb.AppendLine("                        , MCD_NUM_EXPECTED                     EXPECTED_BILLS_DENOMINATION_QUANTITY  ");
        _sb.AppendLine("                        , MCD_FACE_VALUE * MCD_NUM_EXPECTED    EXPECTED_BILLS_TOTAL_AMOUNT           ");
        _sb.AppendLine("                        , NULL                                 COLLECTION_ID                         ");
        _sb.AppendLine("                        , NULL                                 STACKER_ID                            ");
        _sb.AppendLine("                        , MCD_FACE_VALUE                       DENOMINATION_NUMERIC                  ");
        _sb.AppendLine("                        , NULL                                 TICKET_COLLECTED                      ");
        _sb.AppendLine("                        , NULL                                 TICKET_ID                             ");
        _sb.AppendLine("                        , NULL                                 CAGE_MOVEMENT_ID                      ");
        _sb.AppendLine("                   FROM   MONEY_COLLECTION_DETAILS                                                   ");
        _sb.AppendLine("                  WHERE   MCD_FACE_VALUE <> -200                                                     ");
        _sb.AppendLine("                    AND   MCD_COLLECTION_ID = @pCollectionId                                         ");
        // When the collection has no detail rows at all, the LEFT JOIN sums are NULL. Neither this
        // branch nor the TYPE -1 branch below then emits a row, so only tickets come back.
        _sb.AppendLine("                    AND   (@HasExpected > 0 OR @HasCollected > 0)                                    ");
        _sb.AppendLine("                  UNION                                                                              ");
        _sb.AppendLine("                 SELECT   -1                                   TYPE                                  ");
        _sb.AppendLine("                        , NULL                                 TICKET_NUMBER                         ");
        _sb.AppendLine("                        , NULL                                 TICKET_AMOUNT                         ");
        _sb.AppendLine("                        , NULL                                 TICKET_VALIDATION_TYPE                ");
        _sb.AppendLine("                        , NULL                                 TICKET_STATUS                         ");
        _sb.AppendLine("                        , ''                                   DENOMINATION                          ");
        _sb.AppendLine("                        , 0                                    COLLECTED_BILLS_DENOMINATION_QUANTITY ");
        _sb.AppendLine("                        , 0                                    COLLECTED_BILLS_TOTAL_AMOUNT          ");
        _sb.AppendLine("                        , 0                                    EXPECTED_BILLS_DENOMINATION_QUANTITY  ");
        _sb.AppendLine("                        , 0                                    EXPECTED_BILLS_TOTAL_AMOUNT           ");
        _sb.AppendLine("                        , NULL                                 COLLECTION_ID                         ");
        _sb.AppendLine("                        , NULL                                 STACKER_ID                            ");
        _sb.AppendLine("                        , 0                                    DENOMINATION_NUMERIC                  ");
        _sb.AppendLine("                        , NULL                                 TICKET_COLLECTED                      ");
        _sb.AppendLine("                        , NULL                                 TICKET_ID                             ");
        _sb.AppendLine("                        , NULL                                 CAGE_MOVEMENT_ID                      ");
        // The TYPE -1 row appears only when both sums are exactly 0. GetSoftCountCollectionsDetail
        // then sets the flag that zeroes imported collected quantities.
        _sb.AppendLine("                  WHERE   (@HasExpected = 0 AND @HasCollected = 0)                                   ");
        _sb.AppendLine("         END                                                                                         ");


        using (DB_TRX _trx = new DB_TRX())
        {
          using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), _trx.SqlTransaction.Connection, _trx.SqlTransaction))
          {
            _cmd.Parameters.Add("@pCollectionId", SqlDbType.Int).Value = CollectionId;

            using (SqlDataAdapter _sql_adap = new SqlDataAdapter(_cmd))
            {
              _sql_adap.Fill(_fill_table);
              MoneyCollection = _fill_table.Copy();
            }
          }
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
    /// Get Soft Count Import File.
    /// </summary>
    /// <param name="DataDetailEntry"></param>
    /// <param name="SoftCountDataDetail"></param>
    /// <returns></returns>
    bool GetSoftCountImportFileDetail(SOFT_COUNT_DATA_DETAIL DataDetailEntry, out DataTable SoftCountDataDetail, out SoftCount ProcessedSoftCount)
    {
      Int64 terminal_id;
      String base_name;
      String floor_id;
      String machine_id;
      SoftCountDataDetail = new DataTable();

      terminal_id = 0;
      base_name = string.Empty;
      floor_id = string.Empty;
      machine_id = string.Empty;

      // Finds the imported SoftCount for one grid row and returns a copy of its detail table. The
      // dictionary key is rebuilt from the row: the stacker id as text, or the terminal's base
      // name or floor id from the terminal snapshot. ProcessedSoftCount is the dictionary's own
      // object when found and a fresh one otherwise.
      ProcessedSoftCount = new SoftCount();

      try
      {
        switch (MachineIdType)
        {
          case Constants.Legacy.FileCollection.ImportId.Stacker:
            // Int64.ToString gives the stacker key form. For example, stacker 1234 looks up key
            // "1234".
            machine_id = DataDetailEntry.StackerId.ToString();
            break;
          case Constants.Legacy.FileCollection.ImportId.Terminal_EGM:
            terminal_id = DataDetailEntry.TerminalId;
            if (GetSoftCountOneTerminalBaseNameFloorId(terminal_id, out base_name, out floor_id))
            {
              machine_id = base_name;
            }
            break;
          case Constants.Legacy.FileCollection.ImportId.Floor:
            terminal_id = DataDetailEntry.TerminalId;
            if (GetSoftCountOneTerminalBaseNameFloorId(terminal_id, out base_name, out floor_id))
            {
              machine_id = floor_id;
            }
            break;
        }

        // A MachineIdType not handled by the switch also leaves machine_id empty and ends up here.
        if (!SoftCountObject.m_soft_count.TryGetValue(machine_id, out ProcessedSoftCount))
        {
          ProcessedSoftCount = new SoftCount();
          SoftCountDataDetail = ProcessedSoftCount.CreateSoftCountDetailsDatatable();
          return false;
        }

        // Copy keeps the removals made by GetSoftCountCollectionsDetail out of the SoftCount's own
        // table.
        SoftCountDataDetail = ProcessedSoftCount.SoftCountDetails.Copy();

        return true;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    }

    /// <summary>
    /// Get Soft Count Money Collection Detail.
    /// </summary>
    /// <param name="CollectionId"></param>
    /// <param name="SoftCountDetail"></param>
    /// <returns></returns>
    bool GetSoftCountMoneyCollectionDetailDataTable(Int64 CollectionId, out DataTable SoftCountDetail)
    {
      // Copies one collection's expected rows out of m_soft_counts_detail into a new table with
      // the same schema. The copy is value by value, so callers can edit and add rows without
      // touching the shared table. It returns false while the fill has not run, or ran without
      // producing a COLLECTION_ID column.
      SoftCountDetail = new DataTable();

      try
      {
        if (this.m_soft_counts_detail == null)
        {
          return false;
        }

        if (!this.m_soft_counts_detail.Columns.Contains(SofCountData.SQL_COLUMN_COLLECTION_ID))
        {
          return false;
        }

        DataRow _new_row;
        DataTable _dt_clone = this.m_soft_counts_detail.Clone();
        _dt_clone.Rows.Clear();

        // CollectionId goes unquoted into the filter, for example COLLECTION_ID = 9. Bill rows
        // from CASHIER_TERMINAL_MONEY with no collection have DBNull there and match no id.
        foreach (DataRow _row in this.m_soft_counts_detail.Select(SofCountData.SQL_COLUMN_COLLECTION_ID + " = " + CollectionId))
        {
          _new_row = _dt_clone.NewRow();
          for (Int32 _j = 0; _j < this.m_soft_counts_detail.Columns.Count; _j++)
          {
            _new_row[_j] = _row[_j];
          }
          _dt_clone.Rows.Add(_new_row);
        }

        SoftCountDetail = _dt_clone;

        return true;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    }

    /// <summary>
    /// An empty list leaves the TICKETS copy below with no WHERE clause at all, and switches the
    /// bill filter to the OPEN-or-partial form.
    /// </summary>
    bool FillSoftCountMoneyCollectionDetail()
    {
      return this.FillSoftCountMoneyCollectionDetail(new List<Int64>());
    }
    /// <summary>
    /// Fill Soft Count Money Collection Detail.
    /// </summary>
    /// <returns></returns>
    bool FillSoftCountMoneyCollectionDetail(List<Int64> MoneyCollections)
    {
      // Loads expected tickets and expected bill denominations for every candidate collection into
      // m_soft_counts_detail in one batch. The MoneyCollections list only switches filters by
      // being empty or not, and its ids never enter the SQL. Ticket rows come from TICKETS through
      // a temp table of collection ids; bill rows come from CASHIER_TERMINAL_MONEY grouped by
      // denomination, quantity and collection.
      StringBuilder _sb_command;
      _sb_command = new StringBuilder();
      // The table is replaced before the try. A failure therefore leaves an empty table without a
      // COLLECTION_ID column, and detail requests then return false.
      m_soft_counts_detail = new DataTable();

      try
      {
        _sb_command = new StringBuilder();
        _sb_command.AppendLine("     SELECT   MC_COLLECTION_ID                                                                          ");
        _sb_command.AppendLine("       INTO   #TEMP_COLLECTION                                                                          ");
        _sb_command.AppendLine("       FROM   MONEY_COLLECTIONS                                                                         ");
        // Only collections bound to a terminal go into the temp table that the ticket copy filters
        // on.
        _sb_command.AppendLine("      WHERE   MC_TERMINAL_ID IS NOT NULL                                                                ");
        if (CollectionMode == SoftCountDefinitions.COLLECTION_MODE.COLLECTION_CONSOLIDATED)
        {
          // In consolidated mode a collection qualifies when it is OPEN, or when it is a
          // bills-only or tickets-only partial whatever its status.
          _sb_command.AppendLine("      AND ( MC_STATUS = @pStatus                                                                      ");
          _sb_command.AppendLine("       OR   MC_PARTIAL_TYPE IN (@pPartialType1, @pPartialType2) )                                     ");
        }
        else
        {
          _sb_command.AppendLine("      AND   MC_STATUS IN (@pStatus, @pStatus1, @pStatus2)                                             ");
        }
        _sb_command.AppendLine("     SELECT   TI_TICKET_ID                                                                              ");
        _sb_command.AppendLine("            , DBO.DECRYPT(TI_VALIDATION_NUMBER) AS TI_VALIDATION_NUMBER                                 ");
        _sb_command.AppendLine("            , TI_AMOUNT                                                                                 ");
        _sb_command.AppendLine("            , TI_VALIDATION_TYPE                                                                        ");
        _sb_command.AppendLine("            , TI_MONEY_COLLECTION_ID                                                                    ");
        _sb_command.AppendLine("            , TI_COLLECTED_MONEY_COLLECTION                                                             ");
        _sb_command.AppendLine("       INTO   #TEMP_TICKETS                                                                             ");
        _sb_command.AppendLine("       FROM   TICKETS                                                                                   ");
        // With an empty list there is no WHERE, so every ticket in TICKETS is copied into
        // #TEMP_TICKETS and returned as a TYPE 0 row.
        if (MoneyCollections.Count > 0)
        {
          _sb_command.AppendLine("    WHERE   TICKETS.TI_MONEY_COLLECTION_ID IN (SELECT MC_COLLECTION_ID FROM #TEMP_COLLECTION)         ");
          _sb_command.AppendLine("       OR   TICKETS.TI_COLLECTED_MONEY_COLLECTION IN (SELECT  MC_COLLECTION_ID FROM #TEMP_COLLECTION) ");
        }

        // TICKET_STATUS starts NULL on every expected ticket. GetSoftCountCollectionsDetail
        // computes a status only where it finds this value still empty.
        _sb_command.AppendLine("     SELECT   0                             AS TYPE                                                     ");
        _sb_command.AppendLine("            , TI_VALIDATION_NUMBER          AS TICKET_NUMBER                                            ");
        _sb_command.AppendLine("            , TI_AMOUNT                     AS TICKET_AMOUNT                                            ");
        _sb_command.AppendLine("            , TI_VALIDATION_TYPE            AS TICKET_VALIDATION_TYPE                                   ");
        _sb_command.AppendLine("            , NULL                          AS TICKET_STATUS                                            ");
        _sb_command.AppendLine("            , ''                            AS DENOMINATION                                             ");
        _sb_command.AppendLine("            , NULL                          AS COLLECTED_BILLS_DENOMINATION_QUANTITY                    ");
        _sb_command.AppendLine("            , NULL                          AS COLLECTED_BILLS_TOTAL_AMOUNT                             ");
        _sb_command.AppendLine("            , NULL                          AS EXPECTED_BILLS_DENOMINATION_QUANTITY                     ");
        _sb_command.AppendLine("            , NULL                          AS EXPECTED_BILLS_TOTAL_AMOUNT                              ");
        _sb_command.AppendLine("            , TI_MONEY_COLLECTION_ID        AS COLLECTION_ID                                            ");
        _sb_command.AppendLine("            , NULL                          AS STACKER_ID                                               ");
        _sb_command.AppendLine("            , NULL                          AS DENOMINATION_NUMERIC                                     ");
        _sb_command.AppendLine("            , TI_COLLECTED_MONEY_COLLECTION AS TICKET_COLLECTED                                         ");
        _sb_command.AppendLine("            , TI_TICKET_ID                  AS TICKET_ID                                                ");
        _sb_command.AppendLine("            , NULL                          AS CAGE_MOVEMENT_ID                                         ");
        _sb_command.AppendLine("            , 0                             AS COLLECTED_MODIFIED                                       ");

        _sb_command.AppendLine("       FROM   #TEMP_TICKETS                                                                             ");

        _sb_command.AppendLine("      UNION                                                                                             ");

        _sb_command.AppendLine("     SELECT   1                       AS TYPE                                                           ");
        _sb_command.AppendLine("            , NULL                    AS TICKET_NUMBER                                                  ");
        _sb_command.AppendLine("            , NULL                    AS TICKET_AMOUNT                                                  ");
        _sb_command.AppendLine("            , NULL                    AS TICKET_VALIDATION_TYPE                                         ");
        _sb_command.AppendLine("            , NULL                    AS TICKET_STATUS                                                  ");
        _sb_command.AppendLine("            , CAST(CTM_DENOMINATION AS NVARCHAR(50)) AS DENOMINATION                                    ");
        _sb_command.AppendLine("            , NULL                    AS COLLECTED_BILLS_DENOMINATION_QUANTITY                          ");
        _sb_command.AppendLine("            , NULL                    AS COLLECTED_BILLS_TOTAL_AMOUNT                                   ");
        // Expected bills come from CTM_QUANTITY. The collected columns stay NULL until the detail
        // build matches them against the file or the stored partial data.
        _sb_command.AppendLine("            , CTM_QUANTITY            AS EXPECTED_BILLS_DENOMINATION_QUANTITY                           ");
        // Example: denomination 50 with quantity 4 gives an expected total of 200.
        _sb_command.AppendLine("            , CTM_DENOMINATION * CTM_QUANTITY AS EXPECTED_BILLS_TOTAL_AMOUNT                            ");
        _sb_command.AppendLine("            , CTM_MONEY_COLLECTION_ID AS COLLECTION_ID                                                  ");
        _sb_command.AppendLine("            , NULL                    AS STACKER_ID                                                     ");
        _sb_command.AppendLine("            , CTM_DENOMINATION        AS DENOMINATION_NUMERIC                                           ");
        _sb_command.AppendLine("            , NULL                    AS TICKET_COLLECTED                                               ");
        _sb_command.AppendLine("            , NULL                    AS TICKET_ID                                                      ");
        _sb_command.AppendLine("            , NULL                    AS CAGE_MOVEMENT_ID                                               ");
        _sb_command.AppendLine("            , 0                       AS COLLECTED_MODIFIED                                             ");
        _sb_command.AppendLine("       FROM   CASHIER_TERMINAL_MONEY                                                                    ");
        // The LEFT JOIN keeps CASHIER_TERMINAL_MONEY rows that have no collection. The
        // non-separated WHERE keeps them through CTM_MONEY_COLLECTION_ID IS NULL, and such rows
        // carry DBNull COLLECTION_ID.
        _sb_command.AppendLine("  LEFT JOIN   MONEY_COLLECTIONS ON  CTM_MONEY_COLLECTION_ID = MC_COLLECTION_ID                          ");
        // Only separated mode with a non-empty list uses the three-status filter. Consolidated
        // mode, and separated mode with an empty list, fall to the OPEN-or-partial filter.
        if (CollectionMode == SoftCountDefinitions.COLLECTION_MODE.COLLECTION_SEPARATED && MoneyCollections.Count > 0)
        {
          _sb_command.AppendLine("    WHERE   MC_STATUS IN (@pStatus, @pStatus1, @pStatus2)                                             ");
        }
        else
        {
          _sb_command.AppendLine("    WHERE   MC_STATUS = @pStatus                                                                      ");
          _sb_command.AppendLine("       OR   MC_PARTIAL_TYPE IN (@pPartialType1, @pPartialType2)                                       ");
          _sb_command.AppendLine("       OR   CTM_MONEY_COLLECTION_ID IS NULL                                                           ");
        }
        // GROUP BY with no aggregate removes repeats. Example: two rows of denomination 20,
        // quantity 3, collection 9 come back as a single expected row.
        _sb_command.AppendLine("   GROUP BY   CTM_DENOMINATION, CTM_QUANTITY, CTM_MONEY_COLLECTION_ID                                   ");


        // The temp tables are dropped in the same batch, so a later call on the same connection
        // can create them again.
        _sb_command.AppendLine(" DROP TABLE   #TEMP_TICKETS                                                                             ");
        _sb_command.AppendLine(" DROP TABLE   #TEMP_COLLECTION                                                                          ");

        using (DB_TRX _trx = new DB_TRX())
        {
          using (SqlCommand _cmd = new SqlCommand(_sb_command.ToString(), _trx.SqlTransaction.Connection, _trx.SqlTransaction))
          {
            // Parameters are bound the same way whichever WHERE text was emitted. A parameter the
            // text does not reference has no effect on the batch.
            _cmd.Parameters.Add("@pStatus", SqlDbType.Int).Value = TITO_MONEY_COLLECTION_STATUS.OPEN;
            if (CollectionMode == SoftCountDefinitions.COLLECTION_MODE.COLLECTION_CONSOLIDATED)
            {
              _cmd.Parameters.Add("@pStatus1", SqlDbType.Int).Value = TITO_MONEY_COLLECTION_STATUS.OPEN;
            }
            else
            {
              _cmd.Parameters.Add("@pStatus1", SqlDbType.Int).Value = TITO_MONEY_COLLECTION_STATUS.CLOSED;
              _cmd.Parameters.Add("@pStatus2", SqlDbType.Int).Value = TITO_MONEY_COLLECTION_STATUS.CLOSED_UNBALANCED;
            }
            _cmd.Parameters.Add("@pPartialType1", SqlDbType.Int).Value = Constants.Legacy.FileCollection.PartialCollectionType.KeepImporteBillOnlyTickets;
            _cmd.Parameters.Add("@pPartialType2", SqlDbType.Int).Value = Constants.Legacy.FileCollection.PartialCollectionType.KeepImporteTicketOnlyBills;

            using (SqlDataAdapter _da_merged = new SqlDataAdapter(_cmd))
            {
              _da_merged.Fill(m_soft_counts_detail);
            }
          }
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
    /// Fill Soft Count All Terminals.
    /// </summary>
    /// <returns></returns>
    bool FillSoftCountAllTerminals()
    {
      StringBuilder _sb_command;
      // Reads every terminal listed in TERMINALS_LAST_CHANGED with its floor id and base name. The
      // table is replaced before the query, so a failure leaves it with no columns; the lookups
      // then throw inside their try blocks and return -1 or false.
      m_soft_counts_terminals = new DataTable();

      try
      {
        _sb_command = new StringBuilder();
        _sb_command.AppendLine("      SELECT    TLC.TLC_TERMINAL_ID     AS TERMINAL_ID    ");
        _sb_command.AppendLine("              , TE.TE_FLOOR_ID          AS FLOOR_ID       ");
        _sb_command.AppendLine("              , TLC.TLC_BASE_NAME       AS BASE_NAME      ");
        _sb_command.AppendLine("        FROM    TERMINALS_LAST_CHANGED  AS TLC            ");
        _sb_command.AppendLine("  INNER JOIN    TERMINALS               AS TE             ");
        _sb_command.AppendLine("             ON TE.TE_TERMINAL_ID = TLC.TLC_TERMINAL_ID   ");
        // Lookups take element [0] of their Select result, and the rows were filled in terminal id
        // order.
        _sb_command.AppendLine("    ORDER BY    TE.TE_TERMINAL_ID                         ");


        using (DB_TRX _trx = new DB_TRX())
        {
          using (SqlCommand _cmd = new SqlCommand(_sb_command.ToString(), _trx.SqlTransaction.Connection, _trx.SqlTransaction))
          {
            using (SqlDataAdapter _da_merged = new SqlDataAdapter(_cmd))
            {
              _da_merged.Fill(m_soft_counts_terminals);
            }
          }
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
    /// Floor id is tried before base name. Quotes are doubled for DataTable expression syntax. It
    /// returns 0 when neither matches or both are empty, and -1 on error.
    /// </summary>
    Int64 GetSoftCountOneTerminalId(String FloorId, String BaseName)
    {
      DataRow[] _data_rows;

      try
      {

        if (FloorId != String.Empty)
        {
          // Example: floor id A'1 becomes the filter FLOOR_ID = 'A''1'. A floor match returns at
          // once, so the base name is tried only when the floor id is empty or unmatched.
          _data_rows = m_soft_counts_terminals.Select("FLOOR_ID = '" + FloorId.Replace("'", "''") + "'");
          if (_data_rows != null && _data_rows.Length > 0)
          {
            // The unboxing cast needs TERMINAL_ID stored as Int32. The value widens to Int64 on
            // return.
            return (Int32)_data_rows[0][SQL_COLUMN_TERMINAL_ID];
          }
        }

        if (BaseName != String.Empty)
        {
          _data_rows = m_soft_counts_terminals.Select("BASE_NAME = '" + BaseName.Replace("'", "''") + "'");
          if (_data_rows != null && _data_rows.Length > 0)
          {
            return (Int32)_data_rows[0][SQL_COLUMN_TERMINAL_ID];
          }
        }

        return 0;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return -1;
    }

    /// <summary>
    /// Returns true even when the terminal is unknown; the out values are then empty, and an empty
    /// machine id matches no soft count.
    /// </summary>
    public Boolean GetSoftCountOneTerminalBaseNameFloorId(Int64 TerminalId, out String BaseName, out String FloorId)
    {
      DataRow[] _data_rows;

      BaseName = String.Empty;
      FloorId = String.Empty;

      try
      {
        // TerminalId is numeric and goes unquoted. A 0 or -1 from an unresolved import entry finds
        // no row, and both out values stay empty.
        _data_rows = m_soft_counts_terminals.Select("TERMINAL_ID = " + TerminalId);

        if (_data_rows != null && _data_rows.Length > 0)
        {
          // Each column is read only when non-null, so a terminal without a floor id still yields
          // its base name, and the reverse.
          if (!_data_rows[0].IsNull(SQL_COLUMN_FLOOR_ID))
          {
            FloorId = (String)_data_rows[0][SQL_COLUMN_FLOOR_ID];
          }

          if (!_data_rows[0].IsNull(SQL_COLUMN_BASE_NAME))
          {
            BaseName = (String)_data_rows[0][SQL_COLUMN_BASE_NAME];
          }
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
    /// True when any imported soft count targets this collection id.
    /// </summary>
    Boolean IsMoneyCollectionCollected(Int64 MoneyCollectionId)
    {
      try
      {
        // This scans every soft count on each call. GetSoftCountCollections calls it once per
        // candidate collection in separated or Both mode.
        foreach (KeyValuePair<String, SoftCount> _current_soft_count in SoftCountObject.m_soft_count)
        {
          if (_current_soft_count.Value.m_target_collection_id == MoneyCollectionId)
          {
            return true;
          }
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    }

    /// <summary>
    /// Decides a ticket's status for CollectionId from COLLECTION_ID (the collection it was
    /// assigned to) and TICKET_COLLECTED (the collection that collected it). Example with
    /// CollectionId 9: COLLECTION_ID 9 with TICKET_COLLECTED DBNull gives OK when
    /// TicketsAlreadyCollected is false and ALREADY_COLLECTED when it is true. COLLECTION_ID 7 with
    /// TICKET_COLLECTED DBNull gives INFO_NOT_AVAILABLE.
    /// </summary>
    SoftCountDefinitions.STATUS_TICKET GetStatusTicket(DataRow DrDetailTicket, Int64 CollectionId, Boolean TicketsAlreadyCollected)
    {
      try
      {
        // A ticket tied to no collection at all is accepted.
        if (DrDetailTicket.IsNull(SQL_COLUMN_COLLECTION_ID) && DrDetailTicket.IsNull(SQL_COLUMN_TICKET_COLLECTED))
        {
          return SoftCountDefinitions.STATUS_TICKET.OK;
        }
        // A ticket already collected into this same collection is accepted whatever the flag says.
        if (!DrDetailTicket.IsNull(SQL_COLUMN_TICKET_COLLECTED) && (Int64)DrDetailTicket[SQL_COLUMN_TICKET_COLLECTED] == CollectionId)
        {
          return SoftCountDefinitions.STATUS_TICKET.OK;
        }
        if (!DrDetailTicket.IsNull(SQL_COLUMN_COLLECTION_ID) && (Int64)DrDetailTicket[SQL_COLUMN_COLLECTION_ID] == CollectionId)
        {
          // With the flag off, a ticket assigned here and not collected anywhere is OK. With the
          // flag on, the same ticket does not pass this test and reaches the ALREADY_COLLECTED
          // branch below.
          if ((!TicketsAlreadyCollected && DrDetailTicket.IsNull(SQL_COLUMN_TICKET_COLLECTED)) ||
            (TicketsAlreadyCollected && !DrDetailTicket.IsNull(SQL_COLUMN_TICKET_COLLECTED) && (Int64)DrDetailTicket[SQL_COLUMN_TICKET_COLLECTED] == CollectionId))
          {
            return SoftCountDefinitions.STATUS_TICKET.OK;
          }
        }
        // Only with TicketsAlreadyCollected does a ticket assigned here, but collected nowhere or
        // elsewhere, count as already collected.
        if (TicketsAlreadyCollected && !DrDetailTicket.IsNull(SQL_COLUMN_COLLECTION_ID) &&
          (Int64)DrDetailTicket[SQL_COLUMN_COLLECTION_ID] == CollectionId)
        {
          // Example with CollectionId 9 and the flag on: COLLECTION_ID 9 with TICKET_COLLECTED 7
          // gives ALREADY_COLLECTED. COLLECTION_ID DBNull with TICKET_COLLECTED 7 matches none of
          // the branches and gives INFO_NOT_AVAILABLE.
          if (DrDetailTicket.IsNull(SQL_COLUMN_TICKET_COLLECTED) ||
          (!DrDetailTicket.IsNull(SQL_COLUMN_TICKET_COLLECTED) && (Int64)DrDetailTicket[SQL_COLUMN_TICKET_COLLECTED] != CollectionId))
          {
            return SoftCountDefinitions.STATUS_TICKET.ALREADY_COLLECTED;
          }
        }

        // Anything not matched above, such as a ticket assigned to another collection, ends here.
        return SoftCountDefinitions.STATUS_TICKET.INFO_NOT_AVAILABLE;
      }
      catch (Exception _ex)
      {
        // The Int64 unboxing casts throw if these columns hold another type; the status then falls
        // back to INFO_NOT_AVAILABLE.
        Log.Exception(_ex);
      }

      return SoftCountDefinitions.STATUS_TICKET.INFO_NOT_AVAILABLE; ;
    }

    /// <summary>
    /// Returns false when the collection does not exist. A DBNull session id makes GetInt64 throw,
    /// which also ends in false.
    /// </summary>
    public bool GetCashierSessionId(Int64 MoneyCollectionId, out Int64 CashierSessionId)
    {
      CashierSessionId = 0;
      try
      {
        StringBuilder _sb;
        _sb = new StringBuilder();
        _sb.AppendLine("    SELECT   MC_CASHIER_SESSION_ID                  ");
        _sb.AppendLine("      FROM   MONEY_COLLECTIONS                      ");
        _sb.AppendLine("     WHERE   MC_COLLECTION_ID = @pMoneyCollectionId ");

        using (DB_TRX _trx = new DB_TRX())
        {
          using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), _trx.SqlTransaction.Connection, _trx.SqlTransaction))
          {
            _cmd.Parameters.Add("@pMoneyCollectionId", SqlDbType.BigInt).Value = MoneyCollectionId;

            using (SqlDataReader _reader = _cmd.ExecuteReader())
            {
              if (!_reader.Read())
              {
                return false;
              }

              CashierSessionId = _reader.GetInt64(0);
            }
          }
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
    /// Get Soft Count Collections Detail.
    /// </summary>
    /// <param name="DataDetailEntry"></param>
    /// <param name="RemoveWithOutCollectionId"></param>
    /// <param name="SoftCountDataBillsTicketsDetail"></param>
    /// <param name="SoftCountStatus"></param>
    /// <param name="KeepingImportData"></param>
    /// <returns></returns>
    public bool GetSoftCountCollectionsDetail(SOFT_COUNT_DATA_DETAIL DataDetailEntry, Boolean RemoveWithOutCollectionId, ref DataTable SoftCountDataBillsTicketsDetail, Constants.Legacy.FileCollection.SoftCountStatus SoftCountStatus, Constants.Legacy.FileCollection.PartialCollectionType KeepingImportData = Constants.Legacy.FileCollection.PartialCollectionType.FullCollection)
    {

      DataTable _importBillsTicketsDetailData;
      DataRow[] _dr_detail;
      DataRow _dr;
      SoftCount _processed_soft_count;
      DataTable _treated_collection_detail_data;
      DataTable _treated_collection_detail_total;
      Int64 tickets_counter;
      Int64 _num_denominations;
      decimal _denomination;
      Boolean _new_row;
      Boolean _removeTicketRecords;
      Boolean _removeBillRecords;
      Boolean _isSelectedClosedWithoutCoin;
      Boolean _isSelectedClosedWithoutBillsPending;
      Boolean _billRowsChanged;
      Boolean _ticketsAlreadyCollected;

      try
      {
        // Builds one collection's detail by layering three sources: its expected rows, the stored
        // partial data when SoftCountObject has a partial type, and the imported file rows. Bills
        // are matched by face value and tickets by ticket number, and every matched file row is
        // removed; whatever remains is appended. RemoveWithOutCollectionId true gives the
        // calculation layout used by collecting, with no total row and no caching, while false
        // gives the cached display layout.
        SoftCountDataBillsTicketsDetail = new DataTable();
        tickets_counter = 0;
        _num_denominations = 0;
        _new_row = false;
        _removeTicketRecords = false;
        _removeBillRecords = false;
        _isSelectedClosedWithoutCoin = false;
        _isSelectedClosedWithoutBillsPending = false;
        _billRowsChanged = false;
        _ticketsAlreadyCollected = false;

        // The import detail is read before the cache check because the partial and import loops
        // below remove rows from it. The return value is ignored: when no soft count matches, an
        // empty table with the detail schema comes back, and every expected row ends up unmatched.
        GetSoftCountImportFileDetail(DataDetailEntry, out _importBillsTicketsDetailData, out _processed_soft_count);

        // Display mode returns the cached table itself, not a copy, so changes a caller makes to
        // it persist in m_merged_details. EditSoftCountMergedRows drops the entries of both
        // swapped rows so they are rebuilt.
        if (!RemoveWithOutCollectionId &&
          SoftCountObject.m_merged_details.TryGetValue(DataDetailEntry.ImportIndex, out SoftCountDataBillsTicketsDetail))
        {
          return true;
        }

        // A failure here, including m_soft_counts_detail not being filled, aborts before anything
        // is cached. On a display-mode cache miss TryGetValue has already written null into the
        // ref parameter, so the caller then gets null and false.
        if (!GetSoftCountMoneyCollectionDetailDataTable(DataDetailEntry.CollectionId, out _treated_collection_detail_data))
        {
          Log.Message("An error occurred in function GetSoftCountCollectionsDetail (GetSoftCountMoneyCollectionDetailDataTable).");
          return false;
        }

        // Counts the expected TICKET rows of this collection, not bill denominations. The count
        // becomes the expected quantity on ticket rows and on the total row.
        _num_denominations = _treated_collection_detail_data.Select(
          SofCountData.SQL_COLUMN_TYPE + " = " + (int)SoftCountDefinitions.TYPE_ROW_TICKET_BILL.TICKET).Length;

        // SoftCountObject.m_partial_type, not this class's PartialType property, turns the partial
        // merge on.
        if (SoftCountObject.m_partial_type != Constants.Legacy.FileCollection.PartialCollectionType.FullCollection)
        {
          // KeepingImportData overrides the stored partial type inside the query. With
          // FullCollection and a NULL stored type the query returns nothing, and the merge below
          // runs over an empty table.
          if (!GetSoftCountPartialMoneyCollectionDetails(DataDetailEntry.CollectionId,
            out _treated_collection_detail_total, KeepingImportData))
          {
            Log.Message("An error occurred in function GetSoftCountCollectionsDetail (GetSoftCountPartialMoneyCollectionDetails).");
            return false;
          }

          // The lower non-zero file id decides which part of the stored partial data is replaced.
          // Example: file1 = 12 and file2 = 0, or file1 = 12 and file2 = 15, drop the stored
          // ticket rows. Example: file1 = 0 and file2 = 8, or file1 = 20 and file2 = 8, drop the
          // stored bill rows. When both ids are 0, or both are equal, neither branch runs and all
          // stored rows are kept.
          if (SoftCountObject.m_file1_id > 0 && (SoftCountObject.m_file2_id == 0 || SoftCountObject.m_file1_id < SoftCountObject.m_file2_id))
          {
            // In this branch _removeBillRecords stays false, so the TicketsAlreadyCollected
            // argument later passed to GetStatusTicket is false whatever _ticketsAlreadyCollected
            // holds.
            _removeTicketRecords = true;
            // Only when file2 is absent and the soft count is still PENDING are tickets judged
            // with TicketsAlreadyCollected semantics later on.
            _ticketsAlreadyCollected = SoftCountObject.m_file2_id == 0 && SoftCountStatus == Constants.Legacy.FileCollection.SoftCountStatus.PENDING;
          }
          else if (SoftCountObject.m_file2_id > 0 && (SoftCountObject.m_file1_id == 0 || SoftCountObject.m_file2_id < SoftCountObject.m_file1_id))
          {
            _removeBillRecords = true;
            // True when file1 exists but the stored partial data holds no ticket rows at all.
            // Every matched ticket is then reported ALREADY_COLLECTED instead of going through
            // GetStatusTicket.
            _isSelectedClosedWithoutBillsPending = SoftCountObject.m_file1_id > 0 && (_treated_collection_detail_total.Rows.Count == 0 || _treated_collection_detail_total.Select(SQL_COLUMN_TYPE + " = " + (int)SoftCountDefinitions.TYPE_ROW_TICKET_BILL.TICKET).Length == 0);
            // The GetStatusTicket argument is _removeBillRecords && !_ticketsAlreadyCollected &&
            // the chosen side is not tickets-only. Example: file1 0, file2 8, PENDING sets this
            // flag, so the argument is false. With file1 20 and file2 8 the flag is false, and the
            // argument is true unless KeepingImportData is KeepImporteTicketOnlyBills.
            _ticketsAlreadyCollected = SoftCountObject.m_file1_id == 0 && SoftCountStatus == Constants.Legacy.FileCollection.SoftCountStatus.PENDING;
          }

          if (_removeTicketRecords | _removeBillRecords)
          {
            // Rows are gathered first and removed in a second loop. Removing from Rows while a
            // foreach enumerates it raises InvalidOperationException.
            List<DataRow> _list_records2_delete = new List<DataRow>();
            foreach (DataRow _dr_total in _treated_collection_detail_total.Rows)
            {
              if (_removeTicketRecords && (SoftCountDefinitions.TYPE_ROW_TICKET_BILL)_dr_total[SofCountData.SQL_COLUMN_TYPE] == SoftCountDefinitions.TYPE_ROW_TICKET_BILL.TICKET)
              {
                _list_records2_delete.Add(_dr_total);
              }
              if (_removeBillRecords && (SoftCountDefinitions.TYPE_ROW_TICKET_BILL)_dr_total[SofCountData.SQL_COLUMN_TYPE] == SoftCountDefinitions.TYPE_ROW_TICKET_BILL.BILL)
              {
                _list_records2_delete.Add(_dr_total);
              }
            }
            foreach (DataRow _dr_remove_records in _list_records2_delete)
            {
              _treated_collection_detail_total.Rows.Remove(_dr_remove_records);
            }
          }

          // Each remaining stored row is merged into the expected rows. A match is overwritten
          // when its values differ and is flagged COLLECTED_MODIFIED; a stored row with no
          // expected counterpart is appended as a new modified row.
          foreach (DataRow _dr_total in _treated_collection_detail_total.Rows)
          {
            _dr_detail = null;

            // Stored tickets are matched by TICKET_ID. Stored bills are matched by comparing their
            // DENOMINATION text with the numeric DENOMINATION_NUMERIC of the expected rows.
            switch ((SoftCountDefinitions.TYPE_ROW_TICKET_BILL)_dr_total[SofCountData.SQL_COLUMN_TYPE])
            {
              case SoftCountDefinitions.TYPE_ROW_TICKET_BILL.TICKET:
                // TICKET_ID goes unquoted into the filter, and stored ticket rows always carry
                // TI_TICKET_ID.
                _dr_detail = _treated_collection_detail_data.Select(
                  SofCountData.SQL_COLUMN_TICKET_ID + " = " + _dr_total[SofCountData.SQL_COLUMN_TICKET_ID]);
                break;

              case SoftCountDefinitions.TYPE_ROW_TICKET_BILL.BILL:
                _dr_detail = _treated_collection_detail_data.Select(
                  SofCountData.SQL_COLUMN_DENOMINATION_NUMERIC + " = " + _dr_total[SofCountData.SQL_COLUMN_DENOMINATION]);
                break;

              // Only the TYPE -1 placeholder reaches this branch. The partial query emits it when
              // the collection has neither expected nor collected counts. It sets the flag that
              // later zeroes imported quantities.
              default:
                _isSelectedClosedWithoutCoin = true;
                continue;
            }

            if (_dr_detail != null && _dr_detail.Length > 0)
            {
              // The partial query puts 1 in COLLECTED_BILLS_TOTAL_AMOUNT for ticket rows, while
              // the expected ticket rows carry DBNull there. A matched stored ticket therefore
              // always falls into the changed branch.
              if (_dr_detail[0][SofCountData.SQL_COLUMN_COLLECTED_BILLS_QUANTITY].Equals(_dr_total[SofCountData.SQL_COLUMN_COLLECTED_BILLS_QUANTITY])
                && _dr_detail[0][SofCountData.SQL_COLUMN_COLLECTED_BILLS_TOTAL].Equals(_dr_total[SofCountData.SQL_COLUMN_COLLECTED_BILLS_TOTAL]))
              {
                // Equal quantity and total means the stored data adds nothing. The row stays
                // unmodified and keeps reading its collected values from the imported file.
                _dr_detail[0][SofCountData.SQL_COLUMN_COLLECTED_MODIFIED] = false;
              }
              else
              {
                // When stored bills were dropped, a changed ticket keeps a zero total instead of
                // the stored value.
                if (_removeBillRecords && (SoftCountDefinitions.TYPE_ROW_TICKET_BILL)_dr_total[SofCountData.SQL_COLUMN_TYPE] == SoftCountDefinitions.TYPE_ROW_TICKET_BILL.TICKET)
                {
                  _dr_detail[0][SofCountData.SQL_COLUMN_COLLECTED_BILLS_TOTAL] = 0;
                }
                else
                {
                  _dr_detail[0][SofCountData.SQL_COLUMN_COLLECTED_BILLS_TOTAL] = _dr_total[SofCountData.SQL_COLUMN_COLLECTED_BILLS_TOTAL];
                }
                // Every ticket and link column is overwritten from the stored row. For a bill row
                // these ticket columns carry the NULLs the partial query emits.
                _dr_detail[0][SofCountData.SQL_COLUMN_COLLECTED_BILLS_QUANTITY] = _dr_total[SofCountData.SQL_COLUMN_COLLECTED_BILLS_QUANTITY];
                _dr_detail[0][SofCountData.SQL_COLUMN_TICKET_NUMBER] = _dr_total[SofCountData.SQL_COLUMN_TICKET_NUMBER];
                _dr_detail[0][SofCountData.SQL_COLUMN_TICKET_AMOUNT] = _dr_total[SofCountData.SQL_COLUMN_TICKET_AMOUNT];
                _dr_detail[0][SofCountData.SQL_COLUMN_TICKET_VALIDATION_TYPE] = _dr_total[SofCountData.SQL_COLUMN_TICKET_VALIDATION_TYPE];
                _dr_detail[0][SofCountData.SQL_COLUMN_TICKET_COLLECTED] = _dr_total[SofCountData.SQL_COLUMN_TICKET_COLLECTED];
                _dr_detail[0][SofCountData.SQL_COLUMN_TICKET_ID] = _dr_total[SofCountData.SQL_COLUMN_TICKET_ID];
                _dr_detail[0][SofCountData.SQL_COLUMN_CAGE_MOVEMENT_ID] = _dr_total[SofCountData.SQL_COLUMN_CAGE_MOVEMENT_ID];
                _dr_detail[0][SofCountData.SQL_COLUMN_COLLECTION_ID] = _dr_total[SofCountData.SQL_COLUMN_COLLECTION_ID];
                _dr_detail[0][SofCountData.SQL_COLUMN_TICKET_STATUS] = _dr_total[SofCountData.SQL_COLUMN_TICKET_STATUS];
                _dr_detail[0][SofCountData.SQL_COLUMN_COLLECTED_MODIFIED] = true;

                // Marks that stored bill data differs from the expected data. Together with
                // _removeTicketRecords, this makes the import loop zero the collected quantities
                // of imported rows.
                if (_removeTicketRecords && (SoftCountDefinitions.TYPE_ROW_TICKET_BILL)_dr_total[SofCountData.SQL_COLUMN_TYPE] == SoftCountDefinitions.TYPE_ROW_TICKET_BILL.BILL)
                {
                  _billRowsChanged = true;
                }
              }
            }
            else
            {
              _dr = _treated_collection_detail_data.NewRow();

              // The status is written to the source row before it is copied, so the new row
              // carries INFO_NOT_AVAILABLE for tickets that had no expected entry.
              if (_dr_total[SofCountData.SQL_COLUMN_TICKET_NUMBER] != DBNull.Value)
              {
                _dr_total[SofCountData.SQL_COLUMN_TICKET_STATUS] = SoftCountDefinitions.STATUS_TICKET.INFO_NOT_AVAILABLE;
              }

              _dr[SofCountData.SQL_COLUMN_COLLECTED_BILLS_QUANTITY] = _dr_total[SofCountData.SQL_COLUMN_COLLECTED_BILLS_QUANTITY];
              _dr[SofCountData.SQL_COLUMN_COLLECTED_BILLS_TOTAL] = _dr_total[SofCountData.SQL_COLUMN_COLLECTED_BILLS_TOTAL];

              _dr[SofCountData.SQL_COLUMN_DENOMINATION] = _dr_total[SofCountData.SQL_COLUMN_DENOMINATION];
              _dr[SofCountData.SQL_COLUMN_TYPE] = _dr_total[SofCountData.SQL_COLUMN_TYPE];
              _dr[SofCountData.SQL_COLUMN_TICKET_NUMBER] = _dr_total[SofCountData.SQL_COLUMN_TICKET_NUMBER];
              _dr[SofCountData.SQL_COLUMN_TICKET_AMOUNT] = _dr_total[SofCountData.SQL_COLUMN_TICKET_AMOUNT];
              _dr[SofCountData.SQL_COLUMN_TICKET_VALIDATION_TYPE] = _dr_total[SofCountData.SQL_COLUMN_TICKET_VALIDATION_TYPE];
              _dr[SofCountData.SQL_COLUMN_TICKET_STATUS] = _dr_total[SofCountData.SQL_COLUMN_TICKET_STATUS];

              _dr[SofCountData.SQL_COLUMN_EXPECTED_BILLS_QUANTITY] = _dr_total[SofCountData.SQL_COLUMN_EXPECTED_BILLS_QUANTITY];
              _dr[SofCountData.SQL_COLUMN_EXPECTED_BILLS_TOTAL_AMOUNT] = _dr_total[SofCountData.SQL_COLUMN_EXPECTED_BILLS_TOTAL_AMOUNT];
              _dr[SofCountData.SQL_COLUMN_COLLECTION_ID] = _dr_total[SofCountData.SQL_COLUMN_COLLECTION_ID];
              _dr[SofCountData.SQL_COLUMN_STACKER_ID] = _dr_total[SofCountData.SQL_COLUMN_STACKER_ID];
              _dr[SofCountData.SQL_COLUMN_DENOMINATION_NUMERIC] = _dr_total[SofCountData.SQL_COLUMN_DENOMINATION_NUMERIC];
              _dr[SofCountData.SQL_COLUMN_TICKET_COLLECTED] = _dr_total[SofCountData.SQL_COLUMN_TICKET_COLLECTED];
              _dr[SofCountData.SQL_COLUMN_TICKET_ID] = _dr_total[SofCountData.SQL_COLUMN_TICKET_ID];
              _dr[SofCountData.SQL_COLUMN_CAGE_MOVEMENT_ID] = _dr_total[SofCountData.SQL_COLUMN_CAGE_MOVEMENT_ID];
              // Marking the appended row modified makes the import loop read its collected values
              // from the stored table rather than from the file.
              _dr[SofCountData.SQL_COLUMN_COLLECTED_MODIFIED] = true;
              if (_removeTicketRecords && (SoftCountDefinitions.TYPE_ROW_TICKET_BILL)_dr_total[SofCountData.SQL_COLUMN_TYPE] == SoftCountDefinitions.TYPE_ROW_TICKET_BILL.BILL)
              {
                _billRowsChanged = true;
              }
              _treated_collection_detail_data.Rows.Add(_dr);
            }

            // A bill taken from the stored partial data removes the imported row with the same
            // face value. That denomination is then not added a second time by the import loop,
            // and the stored value wins over the file.
            if ((SoftCountDefinitions.TYPE_ROW_TICKET_BILL)_dr_total[SofCountData.SQL_COLUMN_TYPE] == SoftCountDefinitions.TYPE_ROW_TICKET_BILL.BILL)
            {
              _dr_detail = _importBillsTicketsDetailData.Select(
                SofCountData.SQL_COLUMN_DENOMINATION_NUMERIC + " = " + _dr_total[SofCountData.SQL_COLUMN_DENOMINATION]);

              if (_dr_detail != null && _dr_detail.Length > 0)
              {
                _importBillsTicketsDetailData.Rows.Remove(_dr_detail[0]);
              }
            }
          }
        }
        else
        {
          // Reading this as null is avoided: with a full collection _new_row is always false, so
          // the ticket and bill lookups below never touch it.
          _treated_collection_detail_total = null;
        }

        // tickets_counter counts expected tickets found in the file or stored data plus leftover
        // file tickets. It becomes the collected figure on the display total row.
        tickets_counter = 0;
        // Expected rows are edited in place, and matching file rows are consumed. An expected bill
        // with no match keeps its expected values and DBNull collected columns.
        foreach (DataRow _dr_total in _treated_collection_detail_data.Rows)
        {
          // A row marked COLLECTED_MODIFIED in partial mode takes its collected values from the
          // stored partial data. Every other row takes them from the imported file.
          _new_row = SoftCountObject.m_partial_type != Constants.Legacy.FileCollection.PartialCollectionType.FullCollection ?
            Convert.ToBoolean(_dr_total[SofCountData.SQL_COLUMN_COLLECTED_MODIFIED]) : false;

          if ((SoftCountDefinitions.TYPE_ROW_TICKET_BILL)_dr_total[SofCountData.SQL_COLUMN_TYPE] == SoftCountDefinitions.TYPE_ROW_TICKET_BILL.TICKET)
          {
            // A modified row looks in the stored partial table and every other row in the file.
            // The ticket number goes unquoted into either filter.
            _dr_detail = _new_row ?
              _treated_collection_detail_total.Select(
              SofCountData.SQL_COLUMN_TICKET_NUMBER + " = " + _dr_total[SofCountData.SQL_COLUMN_TICKET_NUMBER])
              : _importBillsTicketsDetailData.Select(
                SofCountData.SQL_COLUMN_TICKET_NUMBER + " = " + _dr_total[SofCountData.SQL_COLUMN_TICKET_NUMBER]);

            if (_dr_detail != null && _dr_detail.Length > 0)
            {
              if (String.IsNullOrEmpty(_dr_total[SofCountData.SQL_COLUMN_TICKET_STATUS].ToString()))
              {
                // The status is computed only when none was set earlier. A status already placed
                // by the partial merge is kept.
                _dr_total[SofCountData.SQL_COLUMN_TICKET_STATUS] = _isSelectedClosedWithoutBillsPending ? SoftCountDefinitions.STATUS_TICKET.ALREADY_COLLECTED : GetStatusTicket(_dr_total, DataDetailEntry.CollectionId,
                      _removeBillRecords && !_ticketsAlreadyCollected && KeepingImportData != Constants.Legacy.FileCollection.PartialCollectionType.KeepImporteTicketOnlyBills);
              }
              // Matched tickets are pinned to this collection, so InsertMoneyCollectionDetails and
              // UpdateCollectedTickets write them under it.
              _dr_total[SofCountData.SQL_COLUMN_COLLECTION_ID] = DataDetailEntry.CollectionId;
              // Setting -200 in both denomination columns makes every ticket share one face value
              // when details are inserted and when GetAllSumCollectionDenom sums them.
              _dr_total[SofCountData.SQL_COLUMN_DENOMINATION] = -200;
              _dr_total[SofCountData.SQL_COLUMN_DENOMINATION_NUMERIC] = -200;
              // Display rows show 1 expected and the expected ticket count as collected.
              // Calculation rows store the reverse, and that is what InsertMoneyCollectionDetails
              // writes.
              if (!RemoveWithOutCollectionId)
              {
                _dr_total[SofCountData.SQL_COLUMN_EXPECTED_BILLS_QUANTITY] = 1;
                _dr_total[SofCountData.SQL_COLUMN_COLLECTED_BILLS_QUANTITY] = _num_denominations;
              }
              else
              {
                _dr_total[SofCountData.SQL_COLUMN_EXPECTED_BILLS_QUANTITY] = _num_denominations;
                _dr_total[SofCountData.SQL_COLUMN_COLLECTED_BILLS_QUANTITY] = 1;
              }
              // A row matched against stored partial data still removes its twin from the imported
              // file, so the ticket is not appended again as unmatched.
              if (_new_row)
              {
                _dr_detail = _importBillsTicketsDetailData.Select(
                            SofCountData.SQL_COLUMN_TICKET_NUMBER + " = " + _dr_total[SofCountData.SQL_COLUMN_TICKET_NUMBER]);
              }
              if (_dr_detail != null &&
                     _dr_detail.Length > 0)
              {
                _importBillsTicketsDetailData.Rows.Remove(_dr_detail[0]);
              }
              tickets_counter++;
            }
            else
            {
              // An expected ticket absent from the file is flagged ALREADY_COLLECTED. In display
              // mode its collected quantity shows 0.
              _dr_total[SofCountData.SQL_COLUMN_TICKET_STATUS] = SoftCountDefinitions.STATUS_TICKET.ALREADY_COLLECTED;
              // The expected count is written in both layouts. In calculation mode the collected
              // quantity is left as read, DBNull for a plain expected ticket, so
              // GetAllSumCollectionDenom adds nothing for it. ALREADY_COLLECTED rows are also
              // excluded by InsertMoneyCollectionDetails and UpdateCollectedTickets, which select
              // only OK and INFO_NOT_AVAILABLE tickets.
              _dr_total[SofCountData.SQL_COLUMN_EXPECTED_BILLS_QUANTITY] = _num_denominations;
              if (!RemoveWithOutCollectionId)
              {
                _dr_total[SofCountData.SQL_COLUMN_COLLECTED_BILLS_QUANTITY] = 0;
              }
              _dr_total[SofCountData.SQL_COLUMN_DENOMINATION] = -200;
              _dr_total[SofCountData.SQL_COLUMN_DENOMINATION_NUMERIC] = -200;
            }
          }

          // The numeric denomination is passed through Format.LocalNumberToDBNumber before
          // parsing. A row that fails to parse keeps only its expected values.
          if ((SoftCountDefinitions.TYPE_ROW_TICKET_BILL)_dr_total[SofCountData.SQL_COLUMN_TYPE] == SoftCountDefinitions.TYPE_ROW_TICKET_BILL.BILL &&
            Decimal.TryParse(Format.LocalNumberToDBNumber(_dr_total[SofCountData.SQL_COLUMN_DENOMINATION_NUMERIC].ToString()), out _denomination))
          {
            // DENOMINATION is overwritten with the parsed decimal, replacing the text the detail
            // query produced.
            _dr_total[SofCountData.SQL_COLUMN_DENOMINATION] = _denomination;
            _dr_detail = _new_row ?
              _treated_collection_detail_total.Select(
              SQL_COLUMN_DENOMINATION_NUMERIC + " = " + _denomination) :
              _importBillsTicketsDetailData.Select(
                SofCountData.SQL_COLUMN_DENOMINATION_NUMERIC + " = " + _denomination);

            if (_dr_detail != null &&
                   _dr_detail.Length > 0)
            {
              // After matching, the imported row is consumed, so only imported denominations and
              // tickets with no expected counterpart reach the loop below.
              _dr_total[SofCountData.SQL_COLUMN_DENOMINATION_NUMERIC] = _dr_detail[0][SofCountData.SQL_COLUMN_DENOMINATION_NUMERIC];
              // The matched row's quantity and total replace the collected columns. The expected
              // columns keep the queried values, so the row now holds both sides for comparison.
              _dr_total[SofCountData.SQL_COLUMN_COLLECTED_BILLS_QUANTITY] = _dr_detail[0][SofCountData.SQL_COLUMN_COLLECTED_BILLS_QUANTITY];
              _dr_total[SofCountData.SQL_COLUMN_COLLECTED_BILLS_TOTAL] = _dr_detail[0][SofCountData.SQL_COLUMN_COLLECTED_BILLS_TOTAL];
              _dr_total[SofCountData.SQL_COLUMN_COLLECTION_ID] = DataDetailEntry.CollectionId;
              // When the values came from the stored table, the file row with the same face value
              // is looked up separately so that it is still consumed.
              if (_new_row)
              {
                _dr_detail = _importBillsTicketsDetailData.Select(
                          SofCountData.SQL_COLUMN_DENOMINATION_NUMERIC + " = " + _denomination);
              }
              if (_dr_detail != null &&
                      _dr_detail.Length > 0)
              {
                _importBillsTicketsDetailData.Rows.Remove(_dr_detail[0]);
              }
            }
          }
        }

        // Leftover file rows are denominations or tickets with no expected counterpart. Each one
        // is appended, or skipped under the condition below.
        foreach (DataRow _dr_fil in _importBillsTicketsDetailData.Rows)
        {
          // The && binds tighter than ||. Once stored bill rows have been dropped, leftover
          // imported tickets are skipped if file1 exists or the soft count is already COLLECTED;
          // leftover bills are always added.
          if (!_removeBillRecords || (SoftCountObject.m_file1_id <= 0 && SoftCountStatus != Constants.Legacy.FileCollection.SoftCountStatus.COLLECTED || (Int32)_dr_fil[SofCountData.SQL_COLUMN_TYPE] != (Int32)SoftCountDefinitions.TYPE_ROW_TICKET_BILL.TICKET))
          {
            // The non-short-circuit & evaluates both sides. COLLECTION_ID 0 is replaced only in
            // calculation mode: with collection 9 a leftover row becomes 9 there, while display
            // rows keep 0.
            if (Convert.ToInt64(_dr_fil[SofCountData.SQL_COLUMN_COLLECTION_ID]) == 0 & RemoveWithOutCollectionId)
            {
              _dr_fil[SofCountData.SQL_COLUMN_COLLECTION_ID] = DataDetailEntry.CollectionId;
            }

            // The copy goes by position. The first Columns.Count columns of the imported detail
            // table must sit at the same positions as in the expected detail table.
            _dr = _treated_collection_detail_data.NewRow();
            for (int j = 0; j < _importBillsTicketsDetailData.Columns.Count; j++)
            {
              _dr[j] = _dr_fil[j];
            }


            if ((Int32)_dr_fil[SofCountData.SQL_COLUMN_TYPE] == (Int32)SoftCountDefinitions.TYPE_ROW_TICKET_BILL.TICKET)
            {
              // An imported ticket with no expected row is added with its own status. Its expected
              // quantity is the ticket total from the file, and its collected quantity is 1.
              _dr[SofCountData.SQL_COLUMN_TICKET_STATUS] = GetStatusTicket(_dr, DataDetailEntry.CollectionId,
                    _removeBillRecords && !_ticketsAlreadyCollected && KeepingImportData != Constants.Legacy.FileCollection.PartialCollectionType.KeepImporteTicketOnlyBills);
              _dr[SofCountData.SQL_COLUMN_TICKET_VALIDATION_TYPE] = TITO_VALIDATION_TYPE.NONE;
              _dr[SofCountData.SQL_COLUMN_DENOMINATION] = -200;
              _dr[SofCountData.SQL_COLUMN_DENOMINATION_NUMERIC] = -200;
              _dr[SofCountData.SQL_COLUMN_EXPECTED_BILLS_QUANTITY] = _processed_soft_count.TicketList.m_total_tickets_count;
              _dr[SofCountData.SQL_COLUMN_COLLECTED_BILLS_QUANTITY] = 1;

              tickets_counter++;
            }

            // The | binds tighter than &&, so this reads as _removeTicketRecords &&
            // (_isSelectedClosedWithoutCoin | _billRowsChanged).
            if (_removeTicketRecords && _isSelectedClosedWithoutCoin | _billRowsChanged)
            {
              // Example: a leftover bill with quantity 3 and total 60 becomes 0 and 0 and is
              // flagged modified. A row already at 0 stays unflagged.
              if (Convert.ToInt64(_dr[SofCountData.SQL_COLUMN_COLLECTED_BILLS_QUANTITY]) != 0
                || Convert.ToDecimal(_dr[SofCountData.SQL_COLUMN_COLLECTED_BILLS_TOTAL]) != Decimal.Zero)
              {
                _dr[SofCountData.SQL_COLUMN_COLLECTED_BILLS_QUANTITY] = 0;
                _dr[SofCountData.SQL_COLUMN_COLLECTED_BILLS_TOTAL] = 0;
                _dr[SofCountData.SQL_COLUMN_COLLECTED_MODIFIED] = true;
              }
            }

            _treated_collection_detail_data.Rows.Add(_dr);
          }
        }

        // The total row exists only for display. DENOMINATION holds the localized label and
        // DENOMINATION_NUMERIC stays DBNull.
        if (!RemoveWithOutCollectionId)
        {
          _dr = _treated_collection_detail_data.NewRow();
          _dr[SofCountData.SQL_COLUMN_TYPE] = SoftCountDefinitions.TYPE_ROW_TICKET_BILL.TOTAL;
          _dr[SofCountData.SQL_COLUMN_DENOMINATION] = Resource.String("STR_TITO_FILE_COLLECTION_TOTAL_TICKETS");
          _dr[SofCountData.SQL_COLUMN_COLLECTED_BILLS_QUANTITY] = tickets_counter;
          _dr[SofCountData.SQL_COLUMN_EXPECTED_BILLS_QUANTITY] = _num_denominations;
          _dr[SofCountData.SQL_COLUMN_COLLECTION_ID] = DataDetailEntry.CollectionId;
          _treated_collection_detail_data.Rows.Add(_dr);
        }

        // DataView ranks DBNull below every value, so a descending sort gives bills from the
        // highest face value down, then tickets at -200, then the total row. Example: 100, 50, 20,
        // -200, total.
        _treated_collection_detail_data.DefaultView.Sort = SofCountData.SQL_COLUMN_DENOMINATION_NUMERIC + " DESC";
        // ToTable returns a new table in sorted order. The cached and returned table is this
        // sorted copy, not the one rows were added to.
        _treated_collection_detail_data = _treated_collection_detail_data.DefaultView.ToTable();

        if (!RemoveWithOutCollectionId)
        {
          // The cache check above already returned for an existing key, and it tests the same
          // flag, so this Add never meets a duplicate ImportIndex.
          SoftCountObject.m_merged_details.Add(DataDetailEntry.ImportIndex, _treated_collection_detail_data);
        }

        // In calculation mode the table goes only to the caller. The next request for the same row
        // builds it again from scratch.
        SoftCountDataBillsTicketsDetail = _treated_collection_detail_data;

        return true;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    }

    /// <summary>
    /// Get Soft Count Collections.
    /// </summary>
    /// <param name="PartialType"></param>
    /// <returns></returns>
    public bool GetSoftCountCollections(Constants.Legacy.FileCollection.PartialCollectionType PartialType)
    {
      // Builds the merged grid. It reads the file rows and the candidate collections, pairs each
      // collection with the file row that shares its join value, marks the unmatched ones, and in
      // consolidated mode appends the leftover file rows. It also assigns IMPORT_INDEX and refills
      // m_money_collection_central, both of which later calls depend on.
      DataTable _money_collections;
      DataTable _import_money_collections;
      DataRow[] _dr_import;
      DataRow _dr;
      SoftCount _processed_soft_count = new SoftCount();
      String _filter_column_update;
      String _collection_by_column;
      String _imported_data_by_column = String.Empty;
      Int32 _import_index;

      // This goes through the setter, so the lazy getter does not re-enter this method.
      MergedCollectionSoftCount = new DataTable();
      _filter_column_update = this.MergedField;
      _collection_by_column = String.Empty;
      _import_index = 0;

      try
      {
        // Get Soft Count
        if (!GetSoftCountImportFile(out _import_money_collections))
        {
          Log.Message("An error occurred in function GetSoftCountCollections (GetSoftCountImportFile).");
          return false;
        }

        // Get Money Collections
        if (!GetSoftCountMoneyCollection(out _money_collections))
        {
          Log.Message("An error occurred in function GetSoftCountCollections (GetSoftCountMoneyCollection).");
          return false;
        }

        // Match the soft count data with the money_collections data
        _filter_column_update = this.MergedField;
        // The list is rebuilt on every call. It feeds FillSoftCountMoneyCollectionDetail in
        // consolidated mode, so this method must run before that one.
        m_money_collection_central.Clear();

        // _collection_by_column names the import column whose value is the dictionary key:
        // STACKER_ID, BASE_NAME for Terminal_EGM, or FLOOR_ID, which GetSoftCountImportFile filled
        // with the raw machine id.
        switch (this.MachineIdType)
        {
          case Constants.Legacy.FileCollection.ImportId.Stacker:
            _collection_by_column = SQL_COLUMN_STACKER_ID;
            break;
          case Constants.Legacy.FileCollection.ImportId.Terminal_EGM:
            _collection_by_column = SQL_COLUMN_BASE_NAME;
            break;
          case Constants.Legacy.FileCollection.ImportId.Floor:
            _collection_by_column = SQL_COLUMN_FLOOR_ID;
            break;
        }

        // Each collection row ends in one of four states. It is deleted (separated or Both mode,
        // not targeted); NO_IMPORTED (no join value or no file row); UPDATE_NOTEQUAL (partial
        // collection targeted elsewhere); or matched with collected values copied in. Only
        // unmatched and matched rows with a join value go into m_money_collection_central.
        foreach (DataRow _dr_central in _money_collections.Rows)
        {
          // In separated mode, and for a Both partial type, only collections targeted by some
          // imported soft count are kept.
          if (this.CollectionMode == SoftCountDefinitions.COLLECTION_MODE.COLLECTION_SEPARATED || m_partial_type == Constants.Legacy.FileCollection.PartialCollectionType.Both)
          {
            if (!IsMoneyCollectionCollected((Int64)_dr_central[SofCountData.SQL_COLUMN_COLLECTION_ID]))
            {
              // Delete only marks rows that came from Fill, so the enumeration is not disturbed.
              // The row takes no IMPORT_INDEX, and ToTable on the default view leaves it out.
              _dr_central.Delete();
              continue;
            }
          }

          // Indexes follow the ORDER BY of GetSoftCountMoneyCollection, which is ascending
          // collection id, and stay contiguous because deleted rows are skipped.
          _dr_central[SofCountData.SQL_COLUMN_IMPORT_INDEX] = _import_index;
          _import_index++;

          // A collection with no value in the join column cannot match any import row. It is shown
          // unchecked and is not added to m_money_collection_central.
          if (_dr_central.IsNull(_filter_column_update))
          {
            _dr_central[SofCountData.SQL_COLUMN_NON_IMPORT] = SoftCountDefinitions.STATUS_DATA_CENTRAL.NO_IMPORTED;
            _dr_central[SofCountData.SQL_COLUMN_CHECKED] = false;

            continue;
          }

          // The value goes into the filter unquoted, so the join column must be numeric
          // (STACKER_ID or TERMINAL_ID).
          _dr_import = _import_money_collections.Select(_filter_column_update + " = " + _dr_central[_filter_column_update]);
          // Example: a collection on stacker 1234 is matched with the filter STACKER_ID = 1234,
          // and the first file row found is used.
          if (_dr_import != null && _dr_import.Length > 0)
          {

            // A collection already partly collected accepts an import only when the soft count for
            // that machine targets exactly this collection id. Otherwise the import row is
            // consumed and the collection is left unchecked.
            if ((Int32)_dr_central[SofCountData.SQL_COLUMN_PARTIAL_TYPE] > (Int32)Constants.Legacy.FileCollection.PartialCollectionType.FullCollection)
            {
              // Example: collection 9 with a partial type above FullCollection, whose file row
              // belongs to a soft count targeting 12, becomes UPDATE_NOTEQUAL and unchecked. The
              // file row is removed so it does not come back as a leftover.
              if (!SoftCountObject.m_soft_count.TryGetValue(_dr_import[0][_collection_by_column].ToString(), out _processed_soft_count) || _processed_soft_count == null || _processed_soft_count.m_target_collection_id != (Int64)_dr_central[SofCountData.SQL_COLUMN_COLLECTION_ID])
              {
                _dr_central[SofCountData.SQL_COLUMN_NON_IMPORT] = SoftCountDefinitions.STATUS_DATA_CENTRAL.UPDATE_NOTEQUAL;
                _dr_central[SofCountData.SQL_COLUMN_CHECKED] = false;
                _import_money_collections.Rows.Remove(_dr_import[0]);
                continue;
              }
            }

            // Amounts and counts are copied column by column. The expected columns keep the
            // database values, so the grid sets file collected values against database expected
            // ones.
            _dr_central[SofCountData.SQL_COLUMN_COLLECTED_BILLS] = _dr_import[0][SofCountData.SQL_COLUMN_COLLECTED_BILLS];
            _dr_central[SofCountData.SQL_COLUMN_COLLECTED_TICKETS] = _dr_import[0][SofCountData.SQL_COLUMN_COLLECTED_TICKETS];

            _dr_central[SofCountData.SQL_COLUMN_COLLECTED_BILL_COUNT] = _dr_import[0][SofCountData.SQL_COLUMN_COLLECTED_BILL_COUNT];
            _dr_central[SofCountData.SQL_COLUMN_COLLECTED_TICKET_COUNT] = _dr_import[0][SofCountData.SQL_COLUMN_COLLECTED_TICKET_COUNT];
            _dr_central[SofCountData.SQL_COLUMN_COLLECTED_RE_TICKET_AMOUNT] = _dr_import[0][SofCountData.SQL_COLUMN_COLLECTED_RE_TICKET_AMOUNT];
            _dr_central[SofCountData.SQL_COLUMN_COLLECTED_RE_TICKET_COUNT] = _dr_import[0][SofCountData.SQL_COLUMN_COLLECTED_RE_TICKET_COUNT];
            _dr_central[SofCountData.SQL_COLUMN_COLLECTED_PROMO_RE_TICKET_AMOUNT] = _dr_import[0][SofCountData.SQL_COLUMN_COLLECTED_PROMO_RE_TICKET_AMOUNT];
            _dr_central[SofCountData.SQL_COLUMN_COLLECTED_PROMO_RE_TICKET_COUNT] = _dr_import[0][SofCountData.SQL_COLUMN_COLLECTED_PROMO_RE_TICKET_COUNT];
            _dr_central[SofCountData.SQL_COLUMN_COLLECTED_PROMO_NR_TICKET_AMOUNT] = _dr_import[0][SofCountData.SQL_COLUMN_COLLECTED_PROMO_NR_TICKET_AMOUNT];
            _dr_central[SofCountData.SQL_COLUMN_COLLECTED_PROMO_NR_TICKET_COUNT] = _dr_import[0][SofCountData.SQL_COLUMN_COLLECTED_PROMO_NR_TICKET_COUNT];

            // Removing the matched import row means one import row fills at most one collection.
            // With several collections on one stacker, the lowest collection id takes it.
            _import_money_collections.Rows.Remove(_dr_import[0]);
          }
          else
          {
            _dr_central[SofCountData.SQL_COLUMN_NON_IMPORT] = SoftCountDefinitions.STATUS_DATA_CENTRAL.NO_IMPORTED;
            _dr_central[SofCountData.SQL_COLUMN_CHECKED] = false;
          }

          // Register money collection as imported
          m_money_collection_central.Add((Int64)_dr_central[SofCountData.SQL_COLUMN_COLLECTION_ID]);
        }

        // Import rows left over in consolidated mode become grid rows with no collection behind
        // them (UPDATE_NOTEQUAL), so staff can reassign them. Their PARTIAL columns are zeroed
        // because GetCollectedSoftCountWithStatus reads them.
        if (this.CollectionMode == SoftCountDefinitions.COLLECTION_MODE.COLLECTION_CONSOLIDATED)
        {
          foreach (DataRow _dr_import2 in _import_money_collections.Rows)
          {
            _dr = _money_collections.NewRow();

            _dr[SofCountData.SQL_COLUMN_COLLECTION_ID] = _dr_import2[SofCountData.SQL_COLUMN_COLLECTION_ID];
            _dr[SofCountData.SQL_COLUMN_STACKER_ID] = _dr_import2[SofCountData.SQL_COLUMN_STACKER_ID];
            _dr[SofCountData.SQL_COLUMN_FLOOR_ID] = _dr_import2[SofCountData.SQL_COLUMN_FLOOR_ID];
            _dr[SofCountData.SQL_COLUMN_TERMINAL_ID] = _dr_import2[SofCountData.SQL_COLUMN_TERMINAL_ID];

            _dr[SofCountData.SQL_COLUMN_COLLECTED_BILLS] = _dr_import2[SofCountData.SQL_COLUMN_COLLECTED_BILLS];
            _dr[SofCountData.SQL_COLUMN_COLLECTED_BILL_COUNT] = _dr_import2[SofCountData.SQL_COLUMN_COLLECTED_BILL_COUNT];
            _dr[SofCountData.SQL_COLUMN_COLLECTED_TICKETS] = _dr_import2[SofCountData.SQL_COLUMN_COLLECTED_TICKETS];
            _dr[SofCountData.SQL_COLUMN_COLLECTED_TICKET_COUNT] = _dr_import2[SofCountData.SQL_COLUMN_COLLECTED_TICKET_COUNT];

            _dr[SofCountData.SQL_COLUMN_EXPECTED_BILLS] = _dr_import2[SofCountData.SQL_COLUMN_EXPECTED_BILLS];
            _dr[SofCountData.SQL_COLUMN_EXPECTED_TICKETS] = _dr_import2[SofCountData.SQL_COLUMN_EXPECTED_TICKETS];

            _dr[SofCountData.SQL_COLUMN_COLLECTION_ID] = _dr_import2[SofCountData.SQL_COLUMN_COLLECTION_ID];
            _dr[SofCountData.SQL_COLUMN_NON_IMPORT] = SoftCountDefinitions.STATUS_DATA_CENTRAL.UPDATE_NOTEQUAL;
            _dr[SofCountData.SQL_COLUMN_CHECKED] = false;
            _dr[SofCountData.SQL_COLUMN_PARTIAL_TYPE] = Constants.Legacy.FileCollection.PartialCollectionType.FullCollection;
            _dr[SofCountData.SQL_COLUMN_PARTIAL_COLLECTED_BILL_COUNT] = 0;
            _dr[SofCountData.SQL_COLUMN_PARTIAL_COLLECTED_BILL_AMOUNT] = 0;
            _dr[SofCountData.SQL_COLUMN_PARTIAL_COLLECTED_TICKETS_COUNT] = 0;
            _dr[SofCountData.SQL_COLUMN_PARTIAL_COLLECTED_TICKETS_AMOUNT] = 0;
            _dr[SofCountData.SQL_COLUMN_PARTIAL_COLLECTED_RE_TICKETS_COUNT] = 0;
            _dr[SofCountData.SQL_COLUMN_PARTIAL_COLLECTED_RE_TICKETS_AMOUNT] = 0;
            _dr[SofCountData.SQL_COLUMN_PARTIAL_COLLECTED_PROMO_RE_TICKETS_COUNT] = 0;
            _dr[SofCountData.SQL_COLUMN_PARTIAL_COLLECTED_PROMO_RE_TICKETS_AMOUNT] = 0;
            _dr[SofCountData.SQL_COLUMN_PARTIAL_COLLECTED_PROMO_NR_TICKETS_COUNT] = 0;
            _dr[SofCountData.SQL_COLUMN_PARTIAL_COLLECTED_PROMO_NR_TICKETS_AMOUNT] = 0;

            // Leftover rows continue the numbering after the collections. Example: five
            // collections take 0 to 4, and two leftovers take 5 and 6, so IMPORT_INDEX stays
            // unique.
            _dr[SofCountData.SQL_COLUMN_IMPORT_INDEX] = _import_index;
            _import_index++;

            _money_collections.Rows.Add(_dr);
          }
        }
        else
        {
          // Separated mode drops the rows deleted above for good.
          _money_collections.AcceptChanges();
        }

        // The grid shows the highest stacker first and, within a stacker, the highest collection
        // id.
        _money_collections.DefaultView.Sort = SofCountData.SQL_COLUMN_STACKER_ID + " DESC, " + SofCountData.SQL_COLUMN_COLLECTION_ID + " DESC";
        // This replaces, through the setter, the empty table assigned at entry.
        MergedCollectionSoftCount = _money_collections.DefaultView.ToTable();

        return true;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    }

    /// <summary>
    /// Get Soft Count Status
    /// </summary>
    /// <param name="IdSoftCount"></param>
    /// <returns></returns>
    public Constants.Legacy.FileCollection.SoftCountStatus GetSoftCountStatus(Int64 IdSoftCount, out String Xml)
    {
      StringBuilder _sb;

      // Reads SC_STATUS and the SC_DATA XML for one soft count. A missing row, any failure and a
      // deleted soft count all return DELETED.
      Xml = String.Empty;

      try
      {
        _sb = new StringBuilder();

        _sb.AppendLine("   SELECT   SC_STATUS    ");
        _sb.AppendLine("          , SC_DATA      ");
        _sb.AppendLine("     FROM   SOFT_COUNTS  ");
        _sb.AppendLine("    WHERE   SC_ID = @pId ");

        using (DB_TRX _sql_trx = new DB_TRX())
        {
          using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), _sql_trx.SqlTransaction.Connection, _sql_trx.SqlTransaction))
          {
            _sql_cmd.Parameters.Add("@pId", SqlDbType.BigInt).Value = IdSoftCount;

            using (SqlDataReader _sql_reader = _sql_cmd.ExecuteReader())
            {
              if (_sql_reader.Read())
              {
                // GetString throws on a NULL SC_DATA, which also ends in DELETED. Because Xml is
                // read first, that case leaves Xml empty.
                Xml = _sql_reader.GetString(1);
                return (Constants.Legacy.FileCollection.SoftCountStatus)_sql_reader.GetInt32(0);

              }
            }
          }
        }

      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return Constants.Legacy.FileCollection.SoftCountStatus.DELETED;
    }

    /// <summary>
    /// Reads the target collection for MachineId from the XML stored in SC_DATA, returning 0 when
    /// no entry matches. If several entries carry the same machine id, the variable keeps one of
    /// them, and the query does not fix which.
    /// </summary>
    public Int64 GetTargetMoneyCollectionId(Int64 SoftCountId, String MachineId)
    {
      StringBuilder _sb;
      Int64 id;

      id = 0;

      try
      {
        _sb = new StringBuilder();
        // Each SoftCount node yields its machine id as varchar(100) and its target id as bigint,
        // and MachineId is compared to that text.
        _sb.Append(@"   
								DECLARE @XML XML
								DECLARE @MoneyCollectionId BIGINT
								SELECT @XML = sc_data FROM soft_counts WHERE sc_id = @pId

								SELECT @MoneyCollectionId = MC FROM
								(
									SELECT
										T.N.value('m_soft_count_machine_id[1]', 'varchar(100)') AS EGM,
										T.N.value('m_target_collection_id[1]', 'bigint') AS MC
									FROM @XML.nodes('/ArrayOfSoftCount/SoftCount') as T(N)
								) A
								WHERE EGM = @pMachineId

						SELECT ISNULL(@MoneyCollectionId, 0)
				");

        using (DB_TRX _sql_trx = new DB_TRX())
        {
          using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), _sql_trx.SqlTransaction.Connection, _sql_trx.SqlTransaction))
          {
            _sql_cmd.Parameters.Add("@pId", SqlDbType.BigInt).Value = SoftCountId;
            _sql_cmd.Parameters.Add("@pMachineId", SqlDbType.VarChar).Value = MachineId;

            using (SqlDataReader _sql_reader = _sql_cmd.ExecuteReader())
            {
              if (_sql_reader.Read())
              {
                // ISNULL makes the scalar 0 when nothing matched, so GetInt64 never meets NULL.
                id = _sql_reader.GetInt64(0);
                return id;
              }
            }
          }
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }
      return id;
    }

    /// <summary>
    /// Delete Soft Count.
    /// </summary>
    /// <param name="IdSoftCount"></param>
    /// <returns></returns>
    public bool DeleteSoftCount(Int64 IdSoftCount, Int64 File1, Int64 File2, int CurrentUserId, ImportedSoftCounts SoftCounts)
    {
      StringBuilder _sb;
      Int32 _num_rows_updated = 0;

      try
      {
        // Deletes a soft count or, for a partial one with both files loaded, strips only the side
        // of the higher file id. The in-memory SoftCounts is changed first and then serialized
        // into SC_DATA, so the caller's object keeps the cleared lists even when the update
        // returns false.
        _sb = new StringBuilder();

        if (PartialType > Constants.Legacy.FileCollection.PartialCollectionType.FullCollection)
        {
          // With only one file loaded, the whole soft count is marked deleted.
          if (File1 == 0 || File2 == 0)
          {
            _sb.AppendLine("    UPDATE    SOFT_COUNTS                                               ");
            _sb.AppendLine("       SET    SC_STATUS = @pStatusDeleted                               ");
            _sb.AppendLine("            , SC_DELETE_DATETIME = GETDATE()                            ");
            _sb.AppendLine("            , SC_DELETE_USER_ID = @pScrDeletedUserId                    ");
            _sb.AppendLine("     WHERE    SC_ID = @pScrId                                           ");
          }
          else if (File1 > File2)
          {
            // Example: File1 20 and File2 8 clear the bills. Totals are zeroed, the bill list is
            // emptied, SC_FILE1_ID goes NULL, the partial type becomes the tickets-only value and
            // the status becomes COLLECTED.
            foreach (KeyValuePair<String, SoftCount> _current_soft_count in SoftCounts.m_soft_count)
            {
              _current_soft_count.Value.TotalBillsAmount = 0;
              _current_soft_count.Value.TotalBillsCount = 0;
              _current_soft_count.Value.m_bills_list = new List<DenominationCount>();
            }
            _sb.AppendLine("    UPDATE    SOFT_COUNTS                                               ");
            _sb.AppendLine("       SET    SC_STATUS = @pStatusCollected                             ");
            _sb.AppendLine("            , SC_TOTAL_BILLS = 0                                        ");
            _sb.AppendLine("            , SC_FILE1_ID = NULL                                        ");
            _sb.AppendLine("            , SC_PARTIAL_TYPE = @pPartialCollectionTypeOnlyTickets      ");
            _sb.AppendLine("            , SC_DATA = @pData                                          ");
            _sb.AppendLine("     WHERE    SC_ID = @pScrId                                           ");
          }
          else if (File1 < File2)
          {
            // Example: File1 8 and File2 20 clear the tickets instead. The ticket lists are
            // emptied, SC_TOTAL_TICKETS goes to 0, SC_FILE2_ID goes NULL and the partial type
            // becomes the bills-only value.
            foreach (KeyValuePair<String, SoftCount> _current_soft_count in SoftCounts.m_soft_count)
            {
              _current_soft_count.Value.m_tickets_list = new List<ImportedTicketNumber>();
            }
            _sb.AppendLine("    UPDATE    SOFT_COUNTS                                               ");
            _sb.AppendLine("       SET    SC_STATUS = @pStatusCollected                             ");
            _sb.AppendLine("            , SC_TOTAL_TICKETS = 0                                      ");
            _sb.AppendLine("            , SC_FILE2_ID = NULL                                        ");
            _sb.AppendLine("            , SC_PARTIAL_TYPE = @pPartialCollectionTypeOnlyCash         ");
            _sb.AppendLine("            , SC_DATA = @pData                                          ");
            _sb.AppendLine("     WHERE    SC_ID = @pScrId                                           ");
          }
        }
        else
        {
          _sb.AppendLine("    UPDATE    SOFT_COUNTS                                                 ");
          _sb.AppendLine("       SET    SC_STATUS = @pStatusDeleted                                 ");
          _sb.AppendLine("            , SC_DELETE_DATETIME = GETDATE()                              ");
          _sb.AppendLine("            , SC_DELETE_USER_ID = @pScrDeletedUserId                      ");
          _sb.AppendLine("     WHERE    SC_ID = @pScrId                                             ");
          // A full soft count can be deleted only while it is PENDING or IMPORTED.
          _sb.AppendLine("       AND  ( SC_STATUS = @pStatusPrev1                                   ");
          _sb.AppendLine("        OR    SC_STATUS = @pStatusPrev2 )                                 ");
        }

        using (DB_TRX _sql_trx = new DB_TRX())
        {
          using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), _sql_trx.SqlTransaction.Connection, _sql_trx.SqlTransaction))
          {
            _sql_cmd.Parameters.Add("@pScrId", SqlDbType.BigInt).Value = IdSoftCount;
            _sql_cmd.Parameters.Add("@pStatusDeleted", SqlDbType.Int).Value = Constants.Legacy.FileCollection.SoftCountStatus.DELETED;
            _sql_cmd.Parameters.Add("@pStatusCollected", SqlDbType.Int).Value = Constants.Legacy.FileCollection.SoftCountStatus.COLLECTED;
            _sql_cmd.Parameters.Add("@pScrDeletedUserId", SqlDbType.Int).Value = CurrentUserId;
            _sql_cmd.Parameters.Add("@pStatusPrev1", SqlDbType.Int).Value = Constants.Legacy.FileCollection.SoftCountStatus.PENDING;
            _sql_cmd.Parameters.Add("@pStatusPrev2", SqlDbType.Int).Value = Constants.Legacy.FileCollection.SoftCountStatus.IMPORTED;
            _sql_cmd.Parameters.Add("@pPartialCollectionTypeOnlyCash", SqlDbType.Int).Value = Constants.Legacy.FileCollection.PartialCollectionType.KeepImporteBillOnlyTickets;
            _sql_cmd.Parameters.Add("@pPartialCollectionTypeOnlyTickets", SqlDbType.Int).Value = Constants.Legacy.FileCollection.PartialCollectionType.KeepImporteTicketOnlyBills;
            // SC_DATA is serialized after the loops above, so it carries the cleared bill or
            // ticket lists.
            _sql_cmd.Parameters.Add("@pData", SqlDbType.Xml).Value = SoftCounts.SerializationSoftCount(SoftCounts.m_soft_count);
            _num_rows_updated = _sql_cmd.ExecuteNonQuery();
          }

          // The change is committed only when exactly one row was updated. Otherwise the
          // transaction is left uncommitted and false is returned.
          if (_num_rows_updated == 1)
          {
            _sql_trx.Commit();
            return true;
          }
        }

      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    }

    /// <summary>
    /// Cancel Soft Count.
    /// </summary>
    /// <param name="IdSoftCount"></param>
    /// <returns></returns>
    public bool CancelSoftCount(Int64 IdSoftCount, Int64 File1, Int64 File2, ImportedSoftCounts SoftCounts)
    {
      StringBuilder _sb;
      Int32 _num_rows_updated = 0;
      List<Int64> _money_collections;

      try
      {
        // Returns a collected soft count to PENDING. Full soft counts, and partial ones with a
        // single file, lose every target link in the object and have their collection fields
        // cleared. With both files loaded, only the total on the higher file's side is zeroed,
        // targets are kept, and no status condition is applied.
        _sb = new StringBuilder();
        _money_collections = new List<Int64>();

        if (PartialType > Constants.Legacy.FileCollection.PartialCollectionType.FullCollection)
        {
          if (File1 == 0 || File2 == 0)
          {
            foreach (KeyValuePair<String, SoftCount> _current_soft_count in SoftCounts.m_soft_count)
            {
              _current_soft_count.Value.m_target_collection_id = 0;
              _current_soft_count.Value.m_target_terminal_id = 0;
              _current_soft_count.Value.m_target_stacker_id = 0;
              // This branch also clears m_target_floor_id; the full-collection branch below leaves
              // it as it was.
              _current_soft_count.Value.m_target_floor_id = null;
            }
            _sb.AppendLine("    UPDATE   SOFT_COUNTS                                ");
            _sb.AppendLine("       SET   SC_STATUS              = @pStatus          ");
            _sb.AppendLine("           , SC_COLLECTION_DATETIME = NULL              ");
            _sb.AppendLine("           , SC_COLLECTION_USER_ID  = NULL              ");
            _sb.AppendLine("           , SC_TOTAL_BILLS         = NULL              ");
            _sb.AppendLine("           , SC_TOTAL_TICKETS       = NULL              ");
            _sb.AppendLine("           , SC_CAGE_SESSION_ID     = NULL              ");
            _sb.AppendLine("           , SC_DATA                = @pData            ");
            _sb.AppendLine("           , SC_MONEY_COLLECTIONS   = @pMoney           ");
            _sb.AppendLine("     WHERE   SC_ID = @pIdSoftCount                      ");
            // The COLLECTED guard means cancelling a soft count in any other status updates no row
            // and returns false.
            _sb.AppendLine("       AND   SC_STATUS = @pStatusPrev                   ");
          }
          else if (File1 > File2)
          {
            // Example: File1 20 and File2 8 zero SC_TOTAL_BILLS. File1 8 and File2 20 zero
            // SC_TOTAL_TICKETS in the next branch.
            _sb.AppendLine("    UPDATE   SOFT_COUNTS                                ");
            _sb.AppendLine("       SET   SC_STATUS              = @pStatus          ");
            _sb.AppendLine("           , SC_TOTAL_BILLS         = 0                 ");
            _sb.AppendLine("           , SC_DATA                = @pData            ");
            _sb.AppendLine("     WHERE   SC_ID = @pIdSoftCount                      ");
          }
          else if (File1 < File2)
          {
            _sb.AppendLine("    UPDATE    SOFT_COUNTS                               ");
            _sb.AppendLine("       SET   SC_STATUS              = @pStatus          ");
            _sb.AppendLine("           , SC_TOTAL_TICKETS       = 0                 ");
            _sb.AppendLine("           , SC_DATA                = @pData            ");
            _sb.AppendLine("     WHERE   SC_ID = @pIdSoftCount                      ");
          }

        }
        else
        {
          foreach (KeyValuePair<String, SoftCount> _current_soft_count in SoftCounts.m_soft_count)
          {
            _current_soft_count.Value.m_target_collection_id = 0;
            _current_soft_count.Value.m_target_terminal_id = 0;
            _current_soft_count.Value.m_target_stacker_id = 0;
          }

          _sb.AppendLine("    UPDATE   SOFT_COUNTS                       ");
          _sb.AppendLine("       SET   SC_STATUS              = @pStatus ");
          _sb.AppendLine("           , SC_DATA                = @pData   ");
          _sb.AppendLine("           , SC_COLLECTION_DATETIME = NULL     ");
          _sb.AppendLine("           , SC_COLLECTION_USER_ID  = NULL     ");
          _sb.AppendLine("           , SC_TOTAL_BILLS         = NULL     ");
          _sb.AppendLine("           , SC_TOTAL_TICKETS       = NULL     ");
          _sb.AppendLine("           , SC_CAGE_SESSION_ID     = NULL     ");
          _sb.AppendLine("           , SC_MONEY_COLLECTIONS   = @pMoney  ");
          _sb.AppendLine("     WHERE   SC_ID = @pIdSoftCount             ");
          _sb.AppendLine("       AND   SC_STATUS = @pStatusPrev          ");
        }

        using (DB_TRX _sql_trx = new DB_TRX())
        {
          using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), _sql_trx.SqlTransaction.Connection, _sql_trx.SqlTransaction))
          {
            _sql_cmd.Parameters.Add("@pIdSoftCount", SqlDbType.BigInt).Value = IdSoftCount;
            _sql_cmd.Parameters.Add("@pStatus", SqlDbType.Int).Value = Constants.Legacy.FileCollection.SoftCountStatus.PENDING;
            // SC_DATA is serialized after the target ids were reset above.
            _sql_cmd.Parameters.Add("@pData", SqlDbType.Xml).Value = SoftCounts.SerializationSoftCount(SoftCounts.m_soft_count);
            // _money_collections is never filled, so SC_MONEY_COLLECTIONS receives an empty
            // serialized list.
            _sql_cmd.Parameters.Add("@pMoney", SqlDbType.Xml).Value = SoftCounts.Serialize(_money_collections);
            _sql_cmd.Parameters.Add("@pStatusPrev", SqlDbType.Int).Value = Constants.Legacy.FileCollection.SoftCountStatus.COLLECTED;
            _num_rows_updated = _sql_cmd.ExecuteNonQuery();
          }
          if (_num_rows_updated == 1)
          {
            _sql_trx.Commit();
            return true;
          }
        }

      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    }

    /// <summary>
    /// Update Soft Count.
    /// </summary>
    /// <param name="IdSoftCount"></param>
    /// <returns></returns>
    public bool UpdateSoftCount(Int64 IdSoftCount, ImportedSoftCounts SoftCounts)
    {
      StringBuilder _sb;
      Int32 _num_rows_updated = 0;

      try
      {
        // Only the serialized dictionary is written to SC_DATA, with no status condition. The
        // change commits only when exactly one row has the id.
        _sb = new StringBuilder();

        _sb.AppendLine("    UPDATE   SOFT_COUNTS             ");
        _sb.AppendLine("       SET   SC_DATA = @pData        ");
        _sb.AppendLine("     WHERE   SC_ID   = @pIdSoftCount ");

        using (DB_TRX _sql_trx = new DB_TRX())
        {
          using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), _sql_trx.SqlTransaction.Connection, _sql_trx.SqlTransaction))
          {
            _sql_cmd.Parameters.Add("@pIdSoftCount", SqlDbType.BigInt).Value = IdSoftCount;
            _sql_cmd.Parameters.Add("@pData", SqlDbType.Xml).Value = SoftCounts.SerializationSoftCount(SoftCounts.m_soft_count);
            _num_rows_updated = _sql_cmd.ExecuteNonQuery();
          }
          if (_num_rows_updated == 1)
          {
            _sql_trx.Commit();
            return true;
          }

        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    }

    /// <summary>
    /// Set Soft Count To Pending.
    /// </summary>
    /// <param name="IdSoftCount"></param>
    /// <returns></returns>
    public bool SetSoftCountToPending(Int64 IdSoftCount)
    {
      StringBuilder _sb;
      Int32 _num_rows_updated = 0;

      try
      {
        // Moves IMPORTED to PENDING. Any other current status matches no row, so the method
        // returns false and leaves the transaction uncommitted.
        _sb = new StringBuilder();
        _sb.AppendLine("    UPDATE   SOFT_COUNTS                   ");
        _sb.AppendLine("       SET   SC_STATUS = @pNewStatus       ");
        _sb.AppendLine("     WHERE   SC_ID = @pIdSoftCount         ");
        _sb.AppendLine("       AND   SC_STATUS = @pPreviousStatus  ");

        using (DB_TRX _sql_trx = new DB_TRX())
        {
          using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), _sql_trx.SqlTransaction.Connection, _sql_trx.SqlTransaction))
          {
            _sql_cmd.Parameters.Add("@pIdSoftCount", SqlDbType.BigInt).Value = IdSoftCount;
            _sql_cmd.Parameters.Add("@pNewStatus", SqlDbType.Int).Value = Constants.Legacy.FileCollection.SoftCountStatus.PENDING;
            _sql_cmd.Parameters.Add("@pPreviousStatus", SqlDbType.Int).Value = Constants.Legacy.FileCollection.SoftCountStatus.IMPORTED;
            _num_rows_updated = _sql_cmd.ExecuteNonQuery();
          }
          if ((_num_rows_updated == 1))
          {
            _sql_trx.Commit();
            return true;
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
    /// Edits Soft Count Merged Rows.
    /// </summary>
    /// <param name="NewSoftCountId"></param>
    /// <param name="Index"></param>
    /// <param name="DtResult"></param>
    /// <returns></returns>
    public SoftCountDefinitions.SOFTCOUNT_EDIT_RESULT EditSoftCountMergedRows(String NewSoftCountId, Int32 Index, out DataTable DtResult)
    {
      DataTable _dt_temp;
      DataRow _dr_old;
      DataRow _dr_new;
      DataRow[] _dr_array;
      DataRow[] _new_row;
      String _new_stacker_or_terminal;
      Boolean _is_edit;

      // Swaps the collection side of two grid rows: the row whose join value equals NewSoftCountId
      // and the row at IMPORT_INDEX Index. Each takes the other's expected amounts, terminal,
      // floor, collection id and join value, while collected values stay with their row. Each row
      // gets a recomputed status and loses its cached detail, and the dictionary is rekeyed to
      // match. DtResult returns the two changed rows.
      DtResult = new DataTable();
      _dt_temp = new DataTable();
      SoftCountDefinitions.STATUS_DATA_CENTRAL _status_collection = SoftCountDefinitions.STATUS_DATA_CENTRAL.UPDATE_EQUAL;
      _is_edit = false;

      try
      {
        _dr_old = null;
        _dr_new = null;
        _new_row = null;
        _new_stacker_or_terminal = String.Empty;

        // Sorting by collection id first makes the Select below pick the lowest collection id when
        // several rows share the machine id.
        this.MergedCollectionSoftCount.DefaultView.Sort = "COLLECTION_ID ASC";
        // ToTable rebuilds the grid as a new table, so row references taken before this line no
        // longer point into MergedCollectionSoftCount.
        this.MergedCollectionSoftCount = this.MergedCollectionSoftCount.DefaultView.ToTable();

        _dt_temp = this.MergedCollectionSoftCount.Clone();
        // NewSoftCountId goes into the filter unquoted, so it must be numeric text.
        _dr_array = this.MergedCollectionSoftCount.Select(this.MergedField + " = " + NewSoftCountId);

        if (_dr_array != null && _dr_array.Length > 0)
        {
          // ImportRow copies the row into _dt_temp, so _dr_new and _dr_old are snapshots. The
          // writes to the live rows below would otherwise overwrite values that are still needed.
          _dt_temp.ImportRow(_dr_array[0]);
          _dr_new = _dt_temp.Rows[0];
          // Re-sorting by IMPORT_INDEX creates another new table. The live rows edited below are
          // found again by IMPORT_INDEX in it.
          this.MergedCollectionSoftCount.DefaultView.Sort = SQL_COLUMN_IMPORT_INDEX + " ASC"; ;
          this.MergedCollectionSoftCount = this.MergedCollectionSoftCount.DefaultView.ToTable();

          _dr_array = this.MergedCollectionSoftCount.Select(SQL_COLUMN_IMPORT_INDEX + " = " + Index);

          if (_dr_array != null && _dr_array.Length > 0 && !_dr_array[0].IsNull(this.MergedField))
          {
            _dt_temp.ImportRow(_dr_array[0]);
            _dr_old = _dt_temp.Rows[1];

            //Si el dr new no existe, solo se ha leido y no existe en el MC
            if ((SoftCountDefinitions.STATUS_DATA_CENTRAL)_dr_new[SQL_COLUMN_NON_IMPORT] == SoftCountDefinitions.STATUS_DATA_CENTRAL.UPDATE_NOTEQUAL
             && (SoftCountDefinitions.STATUS_DATA_CENTRAL)_dr_old[SQL_COLUMN_NON_IMPORT] == SoftCountDefinitions.STATUS_DATA_CENTRAL.UPDATE_NOTEQUAL)
            {
              // Two UPDATE_NOTEQUAL rows are refused, so ERROR comes back before anything changes.
              return SoftCountDefinitions.SOFTCOUNT_EDIT_RESULT.ERROR;
            }

            // Holds the old row's machine id for the dictionary rekey.
            _new_stacker_or_terminal = _dr_old[this.MergedField].ToString();

            Int32 _new_index = (Int32)_dr_new[SQL_COLUMN_IMPORT_INDEX];

            DtResult = this.MergedCollectionSoftCount.Clone();

            // The live row at the old row's index receives the new row's collection side, read
            // from the snapshot.
            _new_row = this.MergedCollectionSoftCount.Select(SQL_COLUMN_IMPORT_INDEX + " = " + _dr_old[SQL_COLUMN_IMPORT_INDEX]);
            _new_row[0][SQL_COLUMN_EXPECTED_BILLS] = _dr_new[SQL_COLUMN_EXPECTED_BILLS];
            _new_row[0][SQL_COLUMN_EXPECTED_TICKETS] = _dr_new[SQL_COLUMN_EXPECTED_TICKETS];
            _new_row[0][SQL_COLUMN_TERMINAL_ID] = _dr_new[SQL_COLUMN_TERMINAL_ID];
            _new_row[0][SQL_COLUMN_FLOOR_ID] = _dr_new[SQL_COLUMN_FLOOR_ID];
            _new_row[0][SQL_COLUMN_COLLECTION_ID] = _dr_new[SQL_COLUMN_COLLECTION_ID];
            _new_row[0][this.MergedField] = _dr_new[this.MergedField];
            // This status is computed before EditSoftCountObj rekeys the dictionary, while the
            // second row's status is computed after it. Moving either call changes what the
            // dictionary lookup in GetNewStatusCollection finds.
            _status_collection = this.GetNewStatusCollection(_dr_new[this.MergedField].ToString(), _dr_new[SQL_COLUMN_COLLECTION_ID].ToString(),
              (SoftCountDefinitions.STATUS_DATA_CENTRAL)_dr_new[SQL_COLUMN_NON_IMPORT]);
            _new_row[0][SQL_COLUMN_NON_IMPORT] = _status_collection;
            _new_row[0][SQL_COLUMN_CHECKED] = _status_collection == SoftCountDefinitions.STATUS_DATA_CENTRAL.UPDATE_EQUAL ? true : false;

            // The cached detail of both rows is dropped, so their details are rebuilt with the new
            // pairing.
            SoftCountObject.m_merged_details.Remove((Int32)_dr_old[SQL_COLUMN_IMPORT_INDEX]);

            DtResult.ImportRow(_new_row[0]);

            // The live row at the new row's index receives the old row's collection side, also
            // read from the snapshot.
            _new_row = this.MergedCollectionSoftCount.Select(SQL_COLUMN_IMPORT_INDEX + " = " + _dr_new[SQL_COLUMN_IMPORT_INDEX]);
            _new_row[0][SQL_COLUMN_EXPECTED_BILLS] = _dr_old[SQL_COLUMN_EXPECTED_BILLS];
            _new_row[0][SQL_COLUMN_EXPECTED_TICKETS] = _dr_old[SQL_COLUMN_EXPECTED_TICKETS];
            _new_row[0][SQL_COLUMN_TERMINAL_ID] = _dr_old[SQL_COLUMN_TERMINAL_ID];
            _new_row[0][SQL_COLUMN_FLOOR_ID] = _dr_old[SQL_COLUMN_FLOOR_ID];
            _new_row[0][SQL_COLUMN_COLLECTION_ID] = _dr_old[SQL_COLUMN_COLLECTION_ID];
            _new_row[0][this.MergedField] = _dr_old[this.MergedField];
            // Here PreviousId is the old row's machine id. Both entries are swapped when both
            // exist; when only the old one exists, it is renamed to NewSoftCountId.
            if (this.EditSoftCountObj(_new_stacker_or_terminal, NewSoftCountId))
            {
              _is_edit = true;
            }

            _status_collection = this.GetNewStatusCollection(_dr_old[this.MergedField].ToString(), _dr_old[SQL_COLUMN_COLLECTION_ID].ToString(),
              (SoftCountDefinitions.STATUS_DATA_CENTRAL)_dr_old[SQL_COLUMN_NON_IMPORT]);
            _new_row[0][SQL_COLUMN_NON_IMPORT] = _status_collection;
            _new_row[0][SQL_COLUMN_CHECKED] = _status_collection == SoftCountDefinitions.STATUS_DATA_CENTRAL.UPDATE_EQUAL ? true : false;
            SoftCountObject.m_merged_details.Remove((Int32)_dr_new[SQL_COLUMN_IMPORT_INDEX]);

            DtResult.ImportRow(_new_row[0]);

            // Restores the grid order set by GetSoftCountCollections.
            this.MergedCollectionSoftCount.DefaultView.Sort = "STACKER_ID DESC, COLLECTION_ID DESC";
            this.MergedCollectionSoftCount = this.MergedCollectionSoftCount.DefaultView.ToTable();

            if (_is_edit)
            {
              // Rows left UPDATE_NOTEQUAL with no money on either side are removed from the grid
              // before OK is returned.
              this.CheckToDeleteIfOnlyFileAndZeroValue(DtResult);
              return SoftCountDefinitions.SOFTCOUNT_EDIT_RESULT.OK;
            }
          }

          // Reached when the row at Index is missing or has no machine id, or when the dictionary
          // rekey failed.
          return SoftCountDefinitions.SOFTCOUNT_EDIT_RESULT.COLUMN_EMPTY;
        }

        // ERROR is returned when no grid row has NewSoftCountId as its join value.
        return SoftCountDefinitions.SOFTCOUNT_EDIT_RESULT.ERROR;
      }
      catch (Exception ex)
      {
        Log.Exception(ex);
      }

      return SoftCountDefinitions.SOFTCOUNT_EDIT_RESULT.COLUMN_EMPTY;
    }

    /// <summary>
    /// Edits Soft Count Object.
    /// </summary>
    /// <param name="PreviousId"></param>
    /// <param name="NewId"></param>
    /// <returns></returns>
    public Boolean EditSoftCountObj(String PreviousId, String NewId)
    {
      try
      {
        // Each SoftCount's m_soft_count_machine_id is rewritten together with its key, so every
        // entry's stored id matches the key it sits under.
        SoftCount _new = new SoftCount();
        SoftCount _old = new SoftCount();

        // Example: keys 1234 and 5678 both present, PreviousId 1234, NewId 5678. The object that
        // was under 5678 moves to 1234, and the other way round.
        if (SoftCountObject.m_soft_count.TryGetValue(NewId, out _new) && SoftCountObject.m_soft_count.TryGetValue(PreviousId, out _old))
        {
          _new.m_soft_count_machine_id = PreviousId;
          _old.m_soft_count_machine_id = NewId;

          // Both keys are removed before either Add; adding first would throw for a duplicate key.
          SoftCountObject.m_soft_count.Remove(NewId);
          SoftCountObject.m_soft_count.Remove(PreviousId);

          SoftCountObject.m_soft_count.Add(NewId, _old);
          SoftCountObject.m_soft_count.Add(PreviousId, _new);
        }
        else if (SoftCountObject.m_soft_count.TryGetValue(PreviousId, out _new))
        {
          _new.m_soft_count_machine_id = NewId;
          SoftCountObject.m_soft_count.Remove(PreviousId);
          SoftCountObject.m_soft_count.Add(NewId, _new);
        }

        // True is also returned when neither key exists, with the dictionary unchanged.
        return true;
      }
      catch (Exception ex)
      {
        Log.Exception(ex);
      }

      return false;
    }

    /// <summary>
    /// Get the new Status Collection of the Soft Count File
    /// </summary>
    /// <param name="FileId"></param>
    /// <param name="CollectionId"></param>
    /// <param name="StatusOld"></param>
    /// <returns></returns>
    private SoftCountDefinitions.STATUS_DATA_CENTRAL GetNewStatusCollection(String FileId, String CollectionId, SoftCountDefinitions.STATUS_DATA_CENTRAL StatusOld)
    {
      // A DBNull collection id arrives as an empty string and gives UPDATE_NOTEQUAL. A row
      // previously not imported becomes UPDATE_EQUAL. Otherwise the row is UPDATE_EQUAL only if
      // its machine id is still a dictionary key.
      try
      {
        if (String.IsNullOrEmpty(CollectionId))
        {
          return SoftCountDefinitions.STATUS_DATA_CENTRAL.UPDATE_NOTEQUAL;
        }

        if (StatusOld == SoftCountDefinitions.STATUS_DATA_CENTRAL.NO_IMPORTED)
        {
          return SoftCountDefinitions.STATUS_DATA_CENTRAL.UPDATE_EQUAL;
        }

        SoftCount _new = new SoftCount();
        if (SoftCountObject.m_soft_count.TryGetValue(FileId, out _new))
        {
          return SoftCountDefinitions.STATUS_DATA_CENTRAL.UPDATE_EQUAL;
        }
      }
      catch (Exception ex)
      {
        Log.Exception(ex);
      }

      // A machine id with no dictionary entry and an exception both end here with NO_IMPORTED.
      return SoftCountDefinitions.STATUS_DATA_CENTRAL.NO_IMPORTED;
    }

    /// <summary>
    /// DtResult holds copies. Its rows are given status DELETED, while the grid row with the same
    /// IMPORT_INDEX is the one actually deleted.
    /// </summary>
    private void CheckToDeleteIfOnlyFileAndZeroValue(DataTable DtResult)
    {
      DataRow[] _dr_array_aux = null;
      try
      {
        // If only a row was loaded (no machine was edited), zero value record doesn't exist in DB.
        // Don't show in grid
        foreach (DataRow _dr in DtResult.Rows)
        {
          // Example: collected 0 + 0 and expected 0 + 0 sum to 0, so a row with no collection
          // behind it is dropped.
          if ((SoftCountDefinitions.STATUS_DATA_CENTRAL)_dr[SQL_COLUMN_NON_IMPORT] == SoftCountDefinitions.STATUS_DATA_CENTRAL.UPDATE_NOTEQUAL
           && Convert.ToDecimal(_dr[SQL_COLUMN_COLLECTED_BILLS]) + Convert.ToDecimal(_dr[SQL_COLUMN_COLLECTED_TICKETS])
           + Convert.ToDecimal(_dr[SQL_COLUMN_EXPECTED_BILLS]) + Convert.ToDecimal(_dr[SQL_COLUMN_EXPECTED_TICKETS]) <= 0)
          {
            _dr[SQL_COLUMN_NON_IMPORT] = SoftCountDefinitions.STATUS_DATA_CENTRAL.DELETED;
            _dr_array_aux = this.MergedCollectionSoftCount.Select("IMPORT_INDEX = " + _dr[SQL_COLUMN_IMPORT_INDEX].ToString());
            if (_dr_array_aux != null && _dr_array_aux.Length > 0)
            {
              // Delete keeps the row as Deleted until AcceptChanges; Select and the default view
              // already leave it out.
              _dr_array_aux[0].Delete();
            }
          }
        }
      }
      catch (Exception ex)
      {
        Log.Exception(ex);
      }
    }

    /// <summary>
    /// Get Collected Soft Count With Status.
    /// </summary>
    /// <param name="CollectionIdList"></param>
    /// <param name="SoftCountStatus"></param>
    /// <param name="CollectionForCollect"></param>
    /// <returns></returns>
    public Boolean GetCollectedSoftCountWithStatus(List<Int64> CollectionIdList, Constants.Legacy.FileCollection.SoftCountStatus SoftCountStatus, out Dictionary<Int64, Constants.Legacy.Cages.CageStatus> CollectionForCollect)
    {
      DataRow[] _dr_array_denom;
      SOFT_COUNT_DATA_DETAIL _data_detail;
      SoftCount _processed_soft_count = new SoftCount();
      Constants.Legacy.Cages.CageStatus _statusForCollection;
      String _machine_id = String.Empty;

      // Decides the cage status each requested collection closes with. Totals are compared first,
      // and only when bill and ticket amounts both agree is the detail rebuilt and checked by
      // CheckBalanceUnBalanceDetail. Ids not found in the grid are left out of the dictionary, and
      // ProcessCageMovements and ProcessMoneyCollections treat a missing id as failure.
      CollectionForCollect = new Dictionary<Int64, Constants.Legacy.Cages.CageStatus>();

      try
      {
        _data_detail = new SOFT_COUNT_DATA_DETAIL();

        foreach (Int64 _collection_id in CollectionIdList)
        {
          // The id is narrowed to Int32 before it goes into the filter text.
          Int32 _collection = (Int32)_collection_id;
          _statusForCollection = Constants.Legacy.Cages.CageStatus.OK;

          //Obtenemos el DataRow con los datos del Soft Count para el Money Collection Id.
          _dr_array_denom = this.MergedCollectionSoftCount.Select(SofCountData.SQL_COLUMN_COLLECTION_ID + " = " + _collection);

          //Lo ha encontrado?
          if (_dr_array_denom != null && _dr_array_denom.Length > 0)
          {
            _data_detail.CollectionId = Convert.ToInt64(_dr_array_denom[0][SofCountData.SQL_COLUMN_COLLECTION_ID]);
            _data_detail.StackerId = Convert.ToInt64(_dr_array_denom[0].IsNull(SofCountData.SQL_COLUMN_STACKER_ID) ? 0 : _dr_array_denom[0][SofCountData.SQL_COLUMN_STACKER_ID]);
            // Convert.ToInt32 throws on a DBNull TERMINAL_ID, which ends the whole call with
            // false.
            _data_detail.TerminalId = Convert.ToInt32(_dr_array_denom[0][SofCountData.SQL_COLUMN_TERMINAL_ID]);
            _machine_id = _dr_array_denom[0][this.MergedField].ToString();

            // For a partial collection, the side kept from the earlier file replaces the grid's
            // collected value in the live merged row. This change stays in
            // MergedCollectionSoftCount.
            if ((Constants.Legacy.FileCollection.PartialCollectionType)_dr_array_denom[0][SofCountData.SQL_COLUMN_PARTIAL_TYPE] == Constants.Legacy.FileCollection.PartialCollectionType.KeepImporteBillOnlyTickets)
            {
              _dr_array_denom[0][SofCountData.SQL_COLUMN_COLLECTED_BILLS] = _dr_array_denom[0][SofCountData.SQL_COLUMN_PARTIAL_COLLECTED_BILL_AMOUNT];
            }
            else if ((Constants.Legacy.FileCollection.PartialCollectionType)_dr_array_denom[0][SofCountData.SQL_COLUMN_PARTIAL_TYPE] == Constants.Legacy.FileCollection.PartialCollectionType.KeepImporteTicketOnlyBills)
            {
              _dr_array_denom[0][SofCountData.SQL_COLUMN_COLLECTED_TICKETS] = _dr_array_denom[0][SofCountData.SQL_COLUMN_PARTIAL_COLLECTED_TICKETS_AMOUNT];
            }

            // Example: collected bills 500 against expected 480 gives ClosedWithDifferences
            // without any denomination check.
            if (Convert.ToDecimal(_dr_array_denom[0][SofCountData.SQL_COLUMN_COLLECTED_BILLS]) != Convert.ToDecimal(_dr_array_denom[0][SofCountData.SQL_COLUMN_EXPECTED_BILLS])
            || Convert.ToDecimal(_dr_array_denom[0][SofCountData.SQL_COLUMN_COLLECTED_TICKETS]) != Convert.ToDecimal(_dr_array_denom[0][SofCountData.SQL_COLUMN_EXPECTED_TICKETS]))
            {
              _statusForCollection = Constants.Legacy.Cages.CageStatus.ClosedWithDifferences;
            }
            else if (!this.CheckBalanceUnBalanceDetail(_data_detail, SoftCountStatus, out _statusForCollection))
            {
              Log.Message("An error occurred in CheckBalanceUnBalanceByDenomination() function.");
              return false;
            }

            // CheckBalanceUnBalanceDetail either leaves OK or sets
            // ClosedWithDenominationDifferences. Add throws on an id repeated in CollectionIdList,
            // ending the call with false.
            CollectionForCollect.Add(_collection, _statusForCollection);
          }
        }

        return true;
      }
      catch (Exception ex)
      {
        Log.Exception(ex);
      }

      return false;
    }

    /// <summary>
    /// Check Balance Un Balance Detail.
    /// </summary>
    /// <param name="SoftCountDataDetail"></param>
    /// <returns></returns>
    private bool CheckBalanceUnBalanceDetail(SOFT_COUNT_DATA_DETAIL SoftCountDataDetail, Constants.Legacy.FileCollection.SoftCountStatus SoftCountStatus, out Constants.Legacy.Cages.CageStatus _status_collection)
    {
      // Rebuilds the calculation layout of one collection and flags denomination differences. A
      // difference is a bill row with only one quantity set and above 0, a bill row whose
      // collected quantity is positive and differs from expected, or any ticket row not OK. If the
      // rebuild fails, true is still returned with status OK.
      _status_collection = Constants.Legacy.Cages.CageStatus.OK;
      DataTable _treated_collection_detail_total = new DataTable();

      try
      {
        // Calculation mode is requested with KeepingImportData left at FullCollection, so no side
        // override reaches the partial query.
        if (this.GetSoftCountCollectionsDetail(SoftCountDataDetail, true, ref _treated_collection_detail_total, SoftCountStatus))
        {
          foreach (DataRow _dr in _treated_collection_detail_total.Rows)
          {
            if (_dr[SofCountData.SQL_COLUMN_TYPE].ToString().Equals("1"))
            {
              if ((_dr.IsNull(SofCountData.SQL_COLUMN_EXPECTED_BILLS_QUANTITY) && !_dr.IsNull(SofCountData.SQL_COLUMN_COLLECTED_BILLS_QUANTITY) && Convert.ToInt32(_dr[SofCountData.SQL_COLUMN_COLLECTED_BILLS_QUANTITY]) > 0) ||
               (_dr.IsNull(SofCountData.SQL_COLUMN_COLLECTED_BILLS_QUANTITY) && !_dr.IsNull(SofCountData.SQL_COLUMN_EXPECTED_BILLS_QUANTITY) && Convert.ToInt32(_dr[SofCountData.SQL_COLUMN_EXPECTED_BILLS_QUANTITY]) > 0))
              {
                _status_collection = Constants.Legacy.Cages.CageStatus.ClosedWithDenominationDifferences;
                return true;
              }

              // Example: expected 5 and collected 4 of face 20 give
              // ClosedWithDenominationDifferences. Collected 0 with expected 5 passes, because
              // only a positive collected quantity is compared.
              if (Convert.ToInt32(_dr[SofCountData.SQL_COLUMN_COLLECTED_BILLS_QUANTITY]) > 0 && !Convert.ToInt32(_dr[SofCountData.SQL_COLUMN_COLLECTED_BILLS_QUANTITY])
                .Equals(Convert.ToInt32(_dr[SofCountData.SQL_COLUMN_EXPECTED_BILLS_QUANTITY])))
              {
                _status_collection = Constants.Legacy.Cages.CageStatus.ClosedWithDenominationDifferences;
                return true;
              }
            }

            // Any ticket status other than OK, including ALREADY_COLLECTED and INFO_NOT_AVAILABLE,
            // marks the collection with denomination differences.
            if (_dr[SofCountData.SQL_COLUMN_TYPE].ToString().Equals("0") && (SoftCountDefinitions.STATUS_TICKET)_dr[SofCountData.SQL_COLUMN_TICKET_STATUS]
              != SoftCountDefinitions.STATUS_TICKET.OK)
            {
              _status_collection = Constants.Legacy.Cages.CageStatus.ClosedWithDenominationDifferences;
              return true;
            }
          }
        }

        return true;
      }
      catch (Exception ex)
      {
        Log.Exception(ex);
      }

      return false;
    }

    /// <summary>
    /// Get Stacker By MC
    /// </summary>
    /// <param name="MoneyCollectionID"></param>
    /// <returns></returns>
    private String GetStackerByMC(Int64 MoneyCollectionID)
    {
      try
      {
        DataRow[] _dr_mc;
        // The text returned is the dictionary key for the current MachineIdType: stacker id, base
        // name or floor id. It is "-1" when the id is not in the grid exactly once, and empty
        // after an exception.
        String _machine_id = "-1";

        _dr_mc = this.MergedCollectionSoftCount.Select(SQL_COLUMN_COLLECTION_ID + " = " + MoneyCollectionID);
        if (_dr_mc.Length == 1)
        {
          switch (MachineIdType)
          {
            case Constants.Legacy.FileCollection.ImportId.Stacker:
              _machine_id = _dr_mc[0][SQL_COLUMN_STACKER_ID].ToString();
              break;

            case Constants.Legacy.FileCollection.ImportId.Terminal_EGM:
              _machine_id = _dr_mc[0][SQL_COLUMN_BASE_NAME].ToString();
              break;

            case Constants.Legacy.FileCollection.ImportId.Floor:
              _machine_id = _dr_mc[0][SQL_COLUMN_FLOOR_ID].ToString();
              break;

            default:
              _machine_id = "-1";
              break;
          }

          return _machine_id;
        }

        return _machine_id;

      }
      catch (Exception ex)
      {
        Log.Exception(ex);
      }

      return String.Empty;
    }

    /// <summary>
    /// Get Terminal Id By MC
    /// </summary>
    /// <param name="MoneyCollectionID"></param>
    /// <returns></returns>
    private Int32 GetTerminalIdByMC(Int64 MoneyCollectionID)
    {
      try
      {
        DataRow[] _dr_mc;

        _dr_mc = this.MergedCollectionSoftCount.Select(SQL_COLUMN_COLLECTION_ID + " = " + MoneyCollectionID);
        if (_dr_mc.Length == 1)
        {
          return Convert.ToInt32(_dr_mc[0][SQL_COLUMN_TERMINAL_ID]);
        }

        return -1;

      }
      catch (Exception ex)
      {
        Log.Exception(ex);
      }

      return -1;
    }

    /// <summary>
    /// Get All Collection Details.
    /// </summary>
    /// <param name="Moneycollections"></param>
    /// <param name="CollectionDetails"></param>
    /// <param name="CageStock"></param>
    /// <returns></returns>
    public bool GetAllCollectionDetails(List<Int64> Moneycollections, out DataTable CollectionDetails, out DataTable CageStock, Constants.Legacy.FileCollection.SoftCountStatus SoftCountStatus, Constants.Legacy.FileCollection.PartialCollectionType KeepingImportData = Constants.Legacy.FileCollection.PartialCollectionType.FullCollection)
    {
      SOFT_COUNT_DATA_DETAIL _data_detail;
      DataTable _dt_tito_detail;

      CollectionDetails = new DataTable();
      // _data_detail is reused across iterations. Fields not set for the current type keep earlier
      // values, and ImportIndex stays 0, which calculation mode never reads.
      _data_detail = new SOFT_COUNT_DATA_DETAIL();
      _dt_tito_detail = new DataTable();
      CageStock = null;

      try
      {
        foreach (Int64 _collection_id in Moneycollections)
        {
          _data_detail.CollectionId = _collection_id;

          switch (this.MachineIdType)
          {
            case Constants.Legacy.FileCollection.ImportId.Stacker:
              // A collection missing from the grid gives "-1", which converts to -1. The empty
              // string returned after an exception makes this conversion throw.
              _data_detail.StackerId = Convert.ToInt64(this.GetStackerByMC(_collection_id));
              break;

            case Constants.Legacy.FileCollection.ImportId.Terminal_EGM:
            case Constants.Legacy.FileCollection.ImportId.Floor:
              _data_detail.TerminalId = this.GetTerminalIdByMC(_collection_id);
              break;

            default:
              _data_detail.StackerId = -1;
              _data_detail.TerminalId = -1;
              break;
          }

          // Get detail values.
          if (!this.GetSoftCountCollectionsDetail(_data_detail, true, ref _dt_tito_detail, SoftCountStatus, KeepingImportData))
          {
            Log.Message("An error occurred in function GetSoftCountCollectionsDetail().");
            return false;
          }

          // CageStock is passed by ref and created on the first call, so quantities accumulate
          // across all collections in the list.
          if (!this.GetAllSumCollectionDenom(_dt_tito_detail, ref CageStock))
          {
            Log.Message("An error occurred in function GetAllSumCollectionDenom().");
            return false;
          }

          // The first Merge also gives CollectionDetails its schema.
          CollectionDetails.Merge(_dt_tito_detail);
        }

        return true;
      }
      catch (Exception ex)
      {
        Log.Exception(ex);
      }

      return false;
    }

    /// <summary>
    /// Get All Sum Collection Denom
    /// </summary>
    /// <param name="Denominations">Denominations</param>
    /// <param name="SumDenominations">Sum Of Denominations At Soft COunt</param>
    /// <returns></returns>
    private bool GetAllSumCollectionDenom(DataTable Denominations, ref DataTable SumDenominations)
    {
      try
      {
        DataRow[] _dr_where;
        DataRow _new_row;
        Int32 _index;
        Int32 _quantity;
        decimal _denomination_decimal;

        // Adds one collection's collected quantities into a running table keyed by face value,
        // with tickets under -200. Example: collection A has 5 of 20 and 2 tickets, and collection
        // B has 3 of 20. The table ends with 20 at 8 and -200 at 2.
        _denomination_decimal = 0;
        _quantity = 0;

        if (SumDenominations == null)
        {
          SumDenominations = new DataTable();
          SumDenominations.Columns.Add(SofCountData.SQL_COLUMN_ISO_CODE, System.Type.GetType("System.String"));
          SumDenominations.Columns.Add(SofCountData.SQL_COLUMN_DENOMINATION, System.Type.GetType("System.Decimal"));
          SumDenominations.Columns.Add(SofCountData.SQL_COLUMN_QUANTITY, System.Type.GetType("System.Decimal"));
        }

        foreach (DataRow _dr in Denominations.Rows)
        {
          // Only TYPE 1 and TYPE 0 rows are summed; the total and placeholder rows are skipped.
          if (_dr[SofCountData.SQL_COLUMN_TYPE].ToString() != "1" && _dr[SofCountData.SQL_COLUMN_TYPE].ToString() != "0")
          {
            _quantity = 0;
            continue;
          }

          // The ticket side always parses the literal -200, so only a bill whose
          // DENOMINATION_NUMERIC does not parse can reach the error.
          if (_dr[SofCountData.SQL_COLUMN_TYPE].ToString() == "1" &&
                !Decimal.TryParse(Format.LocalNumberToDBNumber(_dr[SofCountData.SQL_COLUMN_DENOMINATION_NUMERIC].ToString()), out _denomination_decimal)
            || _dr[SofCountData.SQL_COLUMN_TYPE].ToString() == "0" &&
                !Decimal.TryParse(Format.LocalNumberToDBNumber("-200"), out _denomination_decimal))
          {
            Log.Message("An error occurred in GetAllSumCollectionDenom().");
            return false;
          }

          _dr_where = SumDenominations.Select(SofCountData.SQL_COLUMN_DENOMINATION +
            " = " + _denomination_decimal);
          if (_dr_where != null &&
                 _dr_where.Length > 0)
          {
            _index = SumDenominations.Rows.IndexOf(_dr_where[0]);
          }
          else
          {
            _new_row = SumDenominations.NewRow();
            // Every new row takes the configured currency ISO code. Rows are looked up by face
            // value alone.
            _new_row[SofCountData.SQL_COLUMN_ISO_CODE] = GeneralParam.GetString("RegionalOptions", "CurrencyISOCode");
            _new_row[SofCountData.SQL_COLUMN_DENOMINATION] = _denomination_decimal;
            _new_row[SofCountData.SQL_COLUMN_QUANTITY] = 0;
            SumDenominations.Rows.Add(_new_row);
          }

          // The row is looked up again so that a new row and an existing one go through the same
          // update path.
          _dr_where = SumDenominations.Select(SofCountData.SQL_COLUMN_DENOMINATION +
            " = " + _denomination_decimal);
          if (_dr_where != null &&
                  _dr_where.Length > 0)
          {
            _index = SumDenominations.Rows.IndexOf(_dr_where[0]);

            // Both branches add COLLECTED_BILLS_DENOMINATION_QUANTITY, and a NULL quantity adds
            // nothing.
            if (_dr[SofCountData.SQL_COLUMN_TYPE].ToString() == "1")
            {
              _quantity = Convert.ToInt32(SumDenominations.Rows[_index][SofCountData.SQL_COLUMN_QUANTITY]);

              if (!_dr.IsNull(SofCountData.SQL_COLUMN_COLLECTED_BILLS_QUANTITY))
              {
                _quantity += Convert.ToInt32(_dr[SofCountData.SQL_COLUMN_COLLECTED_BILLS_QUANTITY]);
              }
            }
            else
            {
              _quantity = Convert.ToInt32(SumDenominations.Rows[_index][SofCountData.SQL_COLUMN_QUANTITY]);

              if (!_dr.IsNull(SofCountData.SQL_COLUMN_COLLECTED_BILLS_QUANTITY))
              {
                _quantity += Convert.ToInt32(_dr[SofCountData.SQL_COLUMN_COLLECTED_BILLS_QUANTITY]);
              }
            }

            SumDenominations.Rows[_index][SofCountData.SQL_COLUMN_QUANTITY] = _quantity;
          }

          _quantity = 0;
        }

        return true;
      }
      catch (Exception ex)
      {
        Log.Exception(ex);
      }

      return false;
    }

    /// <summary>
    /// Collect Soft Counts
    /// </summary>
    /// <param name="MoneyCollections"></param>
    /// <param name="UserID"></param>
    /// <param name="UserName"></param>
    /// <param name="CageSessionID"></param>
    /// <param name="TicketErrors"></param>
    /// <param name="_trx"></param>
    /// <returns></returns>
    public Boolean CollectSoftCounts(List<Int64> MoneyCollections, Int32 UserID, String UserName, Int64 CageSessionID, out DataTable TicketErrors, DB_TRX _trx, Constants.Legacy.FileCollection.PartialCollectionType PartialType, Constants.Legacy.FileCollection.PartialCollectionType KeepingImportData, Int64 File1, Int64 File2)
    {
      DataTable _dt_money_collection_detail;
      DataTable _dt_cage_movements;
      DataTable _dt_cage_stock;

      // Runs the collect of the selected collections inside the caller's transaction, where later
      // steps use earlier results. The cage movement table stamps a movement id on the detail
      // rows, and the detail table feeds both the detail insert and the ticket update. Nothing is
      // committed here; on false the earlier writes stay pending in the caller's transaction.
      TicketErrors = new DataTable();

      m_user_id = UserID;
      m_user_name = UserName;
      m_cage_session = CageSessionID;

      // The status is captured before SetCollectedStatus runs, so every later step judges tickets
      // against the status the soft count had on entry.
      Constants.Legacy.FileCollection.SoftCountStatus _soft_count_status = (Constants.Legacy.FileCollection.SoftCountStatus)SoftCountObject.m_status;

      // Update Soft_Count_Class
      if (!this.UpdateSoftCountClass(MoneyCollections))
      {
        Log.Message("An error occurred in CollectSoftCounts() -UpdateSoftCountClass()-");
        return false;
      }

      // UpdateSoftCountClass has already written the chosen collection, stacker, terminal and
      // floor into each SoftCount, so SetCollectedStatus receives objects that carry their
      // targets.
      if (!this.m_imported_soft_count_obj.SetCollectedStatus(_trx.SqlTransaction, UserID, CageSessionID, MoneyCollections, KeepingImportData, PartialType))
      {
        Log.Message("An error occurred in CollectSoftCounts() -SetCollectedStatus()-");
        return false;
      }
      // Update Cage_Movements
      if (!this.UpdateCageMovements(MoneyCollections, out _dt_cage_movements, _soft_count_status, _trx))
      {
        Log.Message("An error occurred in CollectSoftCounts() -UpdateCageMovements()-");
        return false;
      }
      // Update Soft Counts Money Collections
      if (!this.UpdateSoftCountsMoneyCollections(MoneyCollections, _trx, PartialType, KeepingImportData, File1, File2, _soft_count_status))
      {
        Log.Message("An error occurred in CollectSoftCounts() -UpdateSoftCountsMoneyCollections()-");
        return false;
      }

      // Get All Collection Details.

      if (!GetAllCollectionDetails(MoneyCollections, out _dt_money_collection_detail, out _dt_cage_stock, _soft_count_status, KeepingImportData))
      {
        Log.Message("An error occurred in CollectSoftCounts() -GetAllCollectionDetails()-");
        return false;
      }

      // Insert Money collection Details
      if (!this.InsertMoneyCollectionDetails(_dt_money_collection_detail, _trx.SqlTransaction))
      {
        Log.Message("An error occurred in CollectSoftCounts() -InsertMoneyCollectionDetails()-");
        return false;
      }

      // Update Collected Tickets
      if (!this.UpdateCollectedTickets(_dt_money_collection_detail, _dt_cage_movements, _trx.SqlTransaction, out TicketErrors))
      {
        // TicketErrors lists detail rows that already carried TICKET_COLLECTED. It is filled
        // before the update and handed back even when the update succeeds.
        if (TicketErrors.Rows.Count > 0)
        {
          Log.Message("An error occurred in CollectSoftCounts() -UpdateCollectedTickets()-  Some tickets are allready Claimed");
        }
        else
        {
          Log.Message("An error occurred in CollectSoftCounts() -UpdateCollectedTickets()- ");
        }
        return false;
      }

      // Update Cage Stock
      if (!this.UpdateCageStock(_dt_cage_stock, _trx.SqlTransaction))
      {
        Log.Message("An error occurred in CollectSoftCounts() -UpdateCageStock()-");
        return false;
      }

      // Update money collection amounts
      if (!this.UpdateMobileBankCashierMovementsAndCageMeters(MoneyCollections, _trx.SqlTransaction))
      {
        Log.Message("An error occurred in CollectSoftCounts() -UpdateMobileBankCashierMovementsAndCageMeters()-");
        return false;
      }

      return true;
    }

    /// <summary>
    /// Updates Soft Count Class
    /// </summary>
    /// <param name="MoneyCollections"></param>
    /// <returns></returns>
    private bool UpdateSoftCountClass(List<Int64> MoneyCollections)
    {
      try
      {
        DataRow[] _dr_mc;
        String _machine_id;
        SoftCount _soft_count;

        foreach (Int64 _mc_id in MoneyCollections)
        {
          // Each id must appear exactly once in the grid. A missing or repeated id stops the loop
          // with false, after earlier SoftCounts were already changed.
          _dr_mc = this.MergedCollectionSoftCount.Select(SofCountData.SQL_COLUMN_COLLECTION_ID + " = " + _mc_id);
          if (_dr_mc.Length != 1)
          {
            return false;
          }

          _machine_id = GetStackerByMC(Convert.ToInt64(_dr_mc[0][SofCountData.SQL_COLUMN_COLLECTION_ID]));
          m_imported_soft_count_obj.GetSoftCount(_machine_id, out _soft_count);

          _soft_count.m_target_collection_id = Convert.ToInt64(_dr_mc[0][SofCountData.SQL_COLUMN_COLLECTION_ID]);
          _soft_count.m_target_stacker_id = Convert.ToInt64(_dr_mc[0].IsNull(SofCountData.SQL_COLUMN_STACKER_ID) ? 0 : _dr_mc[0][SofCountData.SQL_COLUMN_STACKER_ID]);
          _soft_count.m_target_terminal_id = Convert.ToInt64(_dr_mc[0][SofCountData.SQL_COLUMN_TERMINAL_ID]);
          // ToString turns a DBNull FLOOR_ID into an empty string.
          _soft_count.m_target_floor_id = _dr_mc[0][SofCountData.SQL_COLUMN_FLOOR_ID].ToString();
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
    /// Updates Cage Movements
    /// </summary>
    /// <param name="MoneyCollections"></param>
    /// <param name="CageMovements"></param>
    /// <param name="_trx"></param>
    /// <returns></returns>
    private bool UpdateCageMovements(List<Int64> MoneyCollections, out DataTable CageMovements, Constants.Legacy.FileCollection.SoftCountStatus SoftCountStatus, DB_TRX _trx)
    {
      // The three calls run in order and stop at the first false.
      if (this.GetSoftCountCageMovements(MoneyCollections, out CageMovements, _trx.SqlTransaction)
        && ProcessCageMovements(CageMovements, MoneyCollections, SoftCountStatus)
        && this.UpdateCageMovements(CageMovements, _trx.SqlTransaction))
      {
        return true;
      }

      return false;
    }

    /// <summary>
    /// Get Soft Count Cage Movements
    /// </summary>
    /// <param name="MoneyCollections"></param>
    /// <param name="CageMovements"></param>
    /// <param name="_sql_trx"></param>
    /// <returns></returns>
    private bool GetSoftCountCageMovements(List<Int64> MoneyCollections, out DataTable CageMovements, SqlTransaction _sql_trx)
    {
      CageMovements = new DataTable();
      StringBuilder _sb;
      _sb = new StringBuilder();
      // The LEFT JOIN keeps collections without a movement. Their CGM_MOVEMENT_ID is DBNull and
      // CGM_STATUS reads -1, which the update command treats as an insert.
      _sb.AppendLine("    SELECT   MC_COLLECTION_ID                        ");
      _sb.AppendLine("           , CGM_MOVEMENT_ID                         ");
      _sb.AppendLine("           , MC_CASHIER_SESSION_ID                   ");
      _sb.AppendLine("           , MC_TERMINAL_ID                          ");
      _sb.AppendLine("           , ISNULL( CGM_STATUS, -1) AS CGM_STATUS   ");
      // NEW_STATUS starts at -1 and is set for every row by ProcessCageMovements.
      _sb.AppendLine("           , -1 AS NEW_STATUS                        ");
      _sb.AppendLine("      FROM   MONEY_COLLECTIONS                       ");
      _sb.AppendLine(" LEFT JOIN   CAGE_MOVEMENTS                          ");
      _sb.AppendLine("        ON   CGM_MC_COLLECTION_ID = MC_COLLECTION_ID ");
      _sb.AppendLine("     WHERE   MC_COLLECTION_ID IN (                   ");


      try
      {
        using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), _sql_trx.Connection, _sql_trx))
        {
          int _index = 0;
          // One parameter is added per id. Example: ids 7 and 9 give IN ( @pMoneyCollection0,
          // @pMoneyCollection1 ).
          foreach (long _id in MoneyCollections)
          {
            if (_index > 0)
            {
              _sb.Append(", ");
            }

            _sb.Append(String.Format("@pMoneyCollection{0}", _index));
            _cmd.Parameters.Add(String.Format("@pMoneyCollection{0}", _index), System.Data.SqlDbType.BigInt).Value = _id;

            _index++;
          }

          _sb.AppendLine(" ) ");
          // The command was created before the list was appended, so its text is replaced here.
          _cmd.CommandText = _sb.ToString();

          // The adapter is kept in a field because UpdateCageMovements and then
          // UpdateMoneyCollections each give it a new UpdateCommand.
          m_da_cage_movements = new SqlDataAdapter();
          m_da_cage_movements.SelectCommand = _cmd;
          m_da_cage_movements.Fill(CageMovements);

          return true;
        }
      }
      catch (Exception ex)
      {
        Log.Exception(ex);

        return false;
      }
    }

    /// <summary>
    /// Process Cage Movements
    /// </summary>
    /// <param name="CageMovements"></param>
    /// <param name="MoneyCollections"></param>
    /// <returns></returns>
    private bool ProcessCageMovements(System.Data.DataTable CageMovements, List<Int64> MoneyCollections, Constants.Legacy.FileCollection.SoftCountStatus SoftCountStatus)
    {
      Dictionary<Int64, Constants.Legacy.Cages.CageStatus> _id_collection;
      // The filter accepts open and closed movement statuses and -1 for a missing movement. One
      // row outside these fails the whole collect before any status is set.
      String _filter_error = " CGM_STATUS IN ( " + (Int32)CageSessionStatus.Open + " , " + (Int32)CageSessionStatus.Closed + ", -1) ";

      try
      {
        if (CageMovements.Select(_filter_error).Length != CageMovements.Rows.Count)
        {
          return false;
        }

        if (!GetCollectedSoftCountWithStatus(MoneyCollections, SoftCountStatus, out _id_collection))
        {
          return false;
        }

        Constants.Legacy.Cages.CageStatus _status_collection;

        foreach (DataRow _row in CageMovements.Rows)
        {
          // Every movement row needs a status for its collection. A collection with several
          // movements gives each of them the same status.
          if (_id_collection.TryGetValue((Int64)_row["MC_COLLECTION_ID"], out _status_collection))
          {
            _row["NEW_STATUS"] = _status_collection;
            continue;
          }

          return false;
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
    /// Update Cage Movements
    /// </summary>
    /// <param name="Movements"></param>
    /// <param name="SqlTrx"></param>
    /// <returns></returns>
    private bool UpdateCageMovements(DataTable Movements, SqlTransaction SqlTrx)
    {
      StringBuilder _sb_commandText;
      _sb_commandText = new StringBuilder();

      // One command covers both cases per row. An existing movement gets the new status under the
      // current cage session and is removed from CAGE_PENDING_MOVEMENTS; a missing one is inserted
      // and its new id comes back through @pMovementId.
      _sb_commandText.AppendLine(" IF (EXISTS( SELECT 1 FROM CAGE_MOVEMENTS WHERE CGM_MOVEMENT_ID = @pMovementId)) ");
      _sb_commandText.AppendLine(" BEGIN                                                          ");

      _sb_commandText.AppendLine("UPDATE   CAGE_MOVEMENTS                                         ");
      _sb_commandText.AppendLine("   SET   CGM_STATUS = @pStatus                                  ");
      _sb_commandText.AppendLine("       , CGM_USER_CAGE_ID = @pUserCage                          ");
      _sb_commandText.AppendLine("       , CGM_CAGE_SESSION_ID = @pCageSessionId                  ");
      _sb_commandText.AppendLine("       , CGM_MC_COLLECTION_ID = @pMcCollectionId                ");
      _sb_commandText.AppendLine("       , CGM_CANCELLATION_USER_ID = @pUserCage                  ");
      _sb_commandText.AppendLine("       , CGM_CANCELLATION_DATETIME = @pMovementDateTime         ");
      _sb_commandText.AppendLine(" WHERE   CGM_MOVEMENT_ID = @pMovementId                         ");
      // CGM_STATUS = @pOldStatus updates the movement only if it still has the status that was
      // read.
      _sb_commandText.AppendLine("   AND   CGM_STATUS = @pOldStatus                               ");
      _sb_commandText.AppendLine("DELETE   FROM CAGE_PENDING_MOVEMENTS                            ");
      _sb_commandText.AppendLine(" WHERE   CPM_MOVEMENT_ID = @pMovementId                         ");

      _sb_commandText.AppendLine(" END                                                            ");
      _sb_commandText.AppendLine(" ELSE ");
      _sb_commandText.AppendLine(" BEGIN ");
      _sb_commandText.AppendLine(" INSERT INTO   CAGE_MOVEMENTS           ");
      _sb_commandText.AppendLine("             ( CGM_USER_CAGE_ID         ");
      _sb_commandText.AppendLine("             , CGM_USER_CASHIER_ID      ");
      _sb_commandText.AppendLine("             , CGM_TERMINAL_CASHIER_ID  ");
      _sb_commandText.AppendLine("             , CGM_TYPE                 ");
      _sb_commandText.AppendLine("             , CGM_MOVEMENT_DATETIME    ");
      _sb_commandText.AppendLine("             , CGM_STATUS               ");
      _sb_commandText.AppendLine("             , CGM_CAGE_SESSION_ID      ");
      _sb_commandText.AppendLine("             , CGM_CASHIER_SESSION_ID   ");
      _sb_commandText.AppendLine("             , CGM_MC_COLLECTION_ID     ");
      _sb_commandText.AppendLine("             )                          ");
      _sb_commandText.AppendLine("      VALUES (                          ");
      _sb_commandText.AppendLine("               @pUserCage               ");
      _sb_commandText.AppendLine("             , @pUserCashier            ");
      _sb_commandText.AppendLine("             , @pTerminalCashier        ");
      _sb_commandText.AppendLine("             , @pOperationType          ");
      _sb_commandText.AppendLine("             , @pMovementDateTime       ");
      _sb_commandText.AppendLine("             , @pStatus                 ");
      _sb_commandText.AppendLine("             , @pCageSessionId          ");
      _sb_commandText.AppendLine("             , @pCashierSessionId       ");
      _sb_commandText.AppendLine("             , @pMcCollectionId         ");
      _sb_commandText.AppendLine("             )                          ");
      // SCOPE_IDENTITY is written back into the row's CGM_MOVEMENT_ID through the InputOutput
      // parameter, and AddCageMovementToCollectedTickets reads that id later.
      _sb_commandText.AppendLine(" SET @pMovementId = SCOPE_IDENTITY()    ");
      _sb_commandText.AppendLine(" END ");



      try
      {
        // Every row is sent, because ProcessCageMovements set NEW_STATUS on each one and left it
        // Modified.
        m_da_cage_movements.UpdateCommand = new SqlCommand(_sb_commandText.ToString(), SqlTrx.Connection, SqlTrx);
        m_da_cage_movements.UpdateCommand.Parameters.Add("@pMcCollectionId", System.Data.SqlDbType.BigInt).SourceColumn = "MC_COLLECTION_ID";
        m_da_cage_movements.UpdateCommand.Parameters.Add("@pUserCage", System.Data.SqlDbType.Int).Value = m_user_id;
        m_da_cage_movements.UpdateCommand.Parameters.Add("@pUserCashier", System.Data.SqlDbType.Int).Value = m_user_id;
        m_da_cage_movements.UpdateCommand.Parameters.Add("@pTerminalCashier", System.Data.SqlDbType.BigInt).SourceColumn = "MC_TERMINAL_ID";
        m_da_cage_movements.UpdateCommand.Parameters.Add("@pOperationType", System.Data.SqlDbType.Int).Value = Constants.Legacy.Cages.CageOperationType.FromTerminal;
        // WGDB.Now is read once, so every movement in this update gets the same timestamp.
        m_da_cage_movements.UpdateCommand.Parameters.Add("@pMovementDateTime", System.Data.SqlDbType.DateTime).Value = WGDB.Now;
        m_da_cage_movements.UpdateCommand.Parameters.Add("@pStatus", System.Data.SqlDbType.BigInt).SourceColumn = "NEW_STATUS";
        m_da_cage_movements.UpdateCommand.Parameters.Add("@pCageSessionId", System.Data.SqlDbType.BigInt).Value = m_cage_session;
        m_da_cage_movements.UpdateCommand.Parameters.Add("@pCashierSessionId", System.Data.SqlDbType.BigInt).SourceColumn = "MC_CASHIER_SESSION_ID";
        m_da_cage_movements.UpdateCommand.Parameters.Add("@pMovementId", System.Data.SqlDbType.BigInt).SourceColumn = "CGM_MOVEMENT_ID";
        // For a missing movement @pOldStatus is the -1 from ISNULL, used only by the EXISTS
        // branch, which that row does not take.
        m_da_cage_movements.UpdateCommand.Parameters.Add("@pOldStatus", System.Data.SqlDbType.Int).SourceColumn = "CGM_STATUS";
        m_da_cage_movements.UpdateCommand.Parameters["@pMovementId"].Direction = ParameterDirection.InputOutput;

        m_da_cage_movements.Update(Movements);

        return true;
      }
      catch (DBConcurrencyException _ex_concurrency)
      {
        Log.Exception(_ex_concurrency);
      }
      catch (Exception ex)
      {
        Log.Exception(ex);
      }

      return false;
    }

    /// <summary>
    /// Update Soft Counts Money Collections
    /// </summary>
    /// <param name="MoneyCollections"></param>
    /// <param name="_trx"></param>
    /// <returns></returns>
    private bool UpdateSoftCountsMoneyCollections(List<Int64> MoneyCollections, DB_TRX _trx, Constants.Legacy.FileCollection.PartialCollectionType PartialType, Constants.Legacy.FileCollection.PartialCollectionType KeepingImportData, Int64 File1, Int64 File2, Constants.Legacy.FileCollection.SoftCountStatus SoftCountStatus)
    {
      System.Data.DataTable _dt_money_collections;

      // Get Money Collections
      if (this.GetSoftCountMoneyCollections(MoneyCollections, out _dt_money_collections, _trx.SqlTransaction)
        && ProcessMoneyCollections(MoneyCollections, _dt_money_collections, PartialType, KeepingImportData, SoftCountStatus)
        && UpdateMoneyCollections(_dt_money_collections, KeepingImportData, File1, File2, _trx.SqlTransaction))
      {
        return true;
      }

      return false;
    }

    /// <summary>
    /// Get Soft Count Money Collections
    /// </summary>
    /// <param name="MoneyCollections"></param>
    /// <param name="DTMoneyCollections"></param>
    /// <param name="_sql_trx"></param>
    /// <returns></returns>
    private bool GetSoftCountMoneyCollections(List<Int64> MoneyCollections, out DataTable DTMoneyCollections, SqlTransaction _sql_trx)
    {
      DTMoneyCollections = new DataTable();

      // DataTable Money collections
      StringBuilder _sb;
      _sb = new StringBuilder();
      _sb.AppendLine(" SELECT   MC_COLLECTION_ID                    ");
      _sb.AppendLine("        , MC_USER_ID                          ");
      _sb.AppendLine("        , MC_COLLECTION_DATETIME              ");
      _sb.AppendLine("        , MC_STATUS                           ");
      _sb.AppendLine("        , MC_CASHIER_SESSION_ID               ");
      _sb.AppendLine("        , MC_COLLECTED_BILL_AMOUNT            ");
      _sb.AppendLine("        , MC_COLLECTED_BILL_COUNT             ");
      _sb.AppendLine("        , MC_COLLECTED_TICKET_AMOUNT          ");
      _sb.AppendLine("        , MC_COLLECTED_TICKET_COUNT           ");
      _sb.AppendLine("        , MC_COLLECTED_RE_TICKET_AMOUNT       ");
      _sb.AppendLine("        , MC_COLLECTED_RE_TICKET_COUNT        ");
      _sb.AppendLine("        , MC_COLLECTED_PROMO_RE_TICKET_AMOUNT ");
      _sb.AppendLine("        , MC_COLLECTED_PROMO_RE_TICKET_COUNT  ");
      _sb.AppendLine("        , MC_COLLECTED_PROMO_NR_TICKET_AMOUNT ");
      _sb.AppendLine("        , MC_COLLECTED_PROMO_NR_TICKET_COUNT  ");
      // NEW_STATUS 0 is overwritten per row by ProcessMoneyCollections.
      _sb.AppendLine("        , 0 AS NEW_STATUS                     ");
      _sb.AppendLine("        , MC_PARTIAL_TYPE                     ");
      _sb.AppendLine("   FROM   MONEY_COLLECTIONS                   ");
      _sb.AppendLine("  WHERE   MC_COLLECTION_ID IN (               ");

      try
      {
        using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), _sql_trx.Connection, _sql_trx))
        {
          int _index = 0;
          foreach (long _id in MoneyCollections)
          {
            if (_index > 0)
            {
              _sb.Append(", ");
            }

            _sb.Append(String.Format("@pMoneyCollection{0}", _index));
            _cmd.Parameters.Add(String.Format("@pMoneyCollection{0}", _index), System.Data.SqlDbType.BigInt).Value = _id;

            _index++;
          }

          _sb.AppendLine(" ) ");
          _cmd.CommandText = _sb.ToString();

          m_da_money_collections = new SqlDataAdapter();
          m_da_money_collections.SelectCommand = _cmd;
          m_da_money_collections.Fill(DTMoneyCollections);

          return true;
        }
      }
      catch (Exception ex)
      {
        Log.Exception(ex);

        return false;
      }
    }

    /// <summary>
    /// Process Money Collections
    /// </summary>
    /// <param name="MoneyCollectionIds"></param>
    /// <param name="MoneyCollections"></param>
    /// <returns></returns>
    private bool ProcessMoneyCollections(List<Int64> MoneyCollectionIds, System.Data.DataTable MoneyCollections, Constants.Legacy.FileCollection.PartialCollectionType PartialType, Constants.Legacy.FileCollection.PartialCollectionType KeepingImportData, Constants.Legacy.FileCollection.SoftCountStatus SoftCountStatus)
    {
      DataRow[] _dr_mc;
      SoftCount _softcount;
      String _machine_id;
      Dictionary<Int64, Constants.Legacy.Cages.CageStatus> _id_collection;
      Constants.Legacy.Cages.CageStatus _status_collection;
      Constants.Legacy.FileCollection.PartialCollectionType _partial_type;

      decimal _collected_bill_amount = 0;
      Int64 _collected_bill_count = 0;

      decimal _collected_ticket_amount = 0;
      decimal _collected_ticket_count = 0;

      String _filter_error = " MC_STATUS = " + (Int32)TITO_MONEY_COLLECTION_STATUS.OPEN;

      try
      {
        // Every collection must still be OPEN. Any other status fails the whole collect before a
        // row is changed.
        if (MoneyCollections.Select(_filter_error).Length != MoneyCollections.Rows.Count)
        {
          return false;
        }

        // Get collected softcounts
        if (!GetCollectedSoftCountWithStatus(MoneyCollectionIds, SoftCountStatus, out _id_collection))
        {
          return false;
        }

        foreach (DataRow _row in MoneyCollections.Rows)
        {
          _dr_mc = this.MergedCollectionSoftCount.Select(SofCountData.SQL_COLUMN_COLLECTION_ID + " = " + _row["MC_COLLECTION_ID"]);
          // A NULL stored partial type reads as FullCollection.
          _partial_type = _row.IsNull("MC_PARTIAL_TYPE") ? Constants.Legacy.FileCollection.PartialCollectionType.FullCollection : (Constants.Legacy.FileCollection.PartialCollectionType)_row["MC_PARTIAL_TYPE"];

          if (_dr_mc.Length == 0)
          {
            return false;
          }

          switch (this.m_machine_id_type)
          {
            case Constants.Legacy.FileCollection.ImportId.Stacker:
              _machine_id = _dr_mc[0][SofCountData.SQL_COLUMN_STACKER_ID].ToString();
              break;

            case Constants.Legacy.FileCollection.ImportId.Terminal_EGM:
              _machine_id = _dr_mc[0][SofCountData.SQL_COLUMN_BASE_NAME].ToString();
              break;

            case Constants.Legacy.FileCollection.ImportId.Floor:
              _machine_id = _dr_mc[0][SofCountData.SQL_COLUMN_FLOOR_ID].ToString();
              break;

            default:
              return false;
          }

          // The key into the soft count dictionary is the stacker id, base name or floor id,
          // matching MachineIdType.
          if (!this.m_imported_soft_count_obj.GetSoftCount(_machine_id, out _softcount))
          {
            return false;
          }

          if (!_id_collection.TryGetValue((Int64)_row["MC_COLLECTION_ID"], out _status_collection))
          {
            return false;
          }

          // By default the amounts come from the imported file totals; the partial branch below
          // can replace one side with stored values.
          _collected_bill_amount = _softcount.TotalBillsAmount;
          _collected_bill_count = _softcount.TotalBillsCount;

          _collected_ticket_amount = _softcount.TicketList.m_total_tickets_amount;
          _collected_ticket_count = _softcount.TicketList.m_total_tickets_count;

          // The partial logic runs only when partial close is enabled and this collect is partial.
          // Otherwise the file totals are written unchanged.
          if (WELVOLIA.CommonA.Misc.IsSoftCountPartialClose() && PartialType != Constants.Legacy.FileCollection.PartialCollectionType.FullCollection)
          {
            // Select the better type of collection
            _partial_type = KeepingImportData != Constants.Legacy.FileCollection.PartialCollectionType.FullCollection ? KeepingImportData : _partial_type;

            switch (_partial_type)
            {
              // With no override and no stored type, the side the file actually holds decides the
              // type. Bills only gives the bills-only value and tickets only gives the
              // tickets-only value; both or neither keep FullCollection.
              case Constants.Legacy.FileCollection.PartialCollectionType.FullCollection: // Both files were loaded
                // found stacker selected and file 2 loaded. Collection type bills
                if (_softcount.m_bills_list.Count > 0 && _softcount.m_tickets_list.Count == 0)
                {
                  _partial_type = Constants.Legacy.FileCollection.PartialCollectionType.KeepImporteBillOnlyTickets;
                }
                // Found stacker selected but file 1 loaded. collection type tickets
                else if (_softcount.m_bills_list.Count == 0 && _softcount.m_tickets_list.Count > 0)
                {
                  _partial_type = Constants.Legacy.FileCollection.PartialCollectionType.KeepImporteTicketOnlyBills;
                }
                break;
              // On this side the stored bill amount and count replace the file totals. TryParse
              // writes 0 when the text does not parse.
              case Constants.Legacy.FileCollection.PartialCollectionType.KeepImporteBillOnlyTickets: // User choose only file 2. Collection type bills
                // Without a user choice, a collection already partial on this side becomes Both
                // once the other file arrives.
                _partial_type = KeepingImportData == Constants.Legacy.FileCollection.PartialCollectionType.FullCollection ? Constants.Legacy.FileCollection.PartialCollectionType.Both : _partial_type;
                //User choose bills, but collection of stacke contains only tickets -> set caharacteristics of stacker
                decimal.TryParse(_dr_mc[0][SofCountData.SQL_COLUMN_PARTIAL_COLLECTED_BILL_AMOUNT].ToString(), out _collected_bill_amount);
                Int64.TryParse(_dr_mc[0][SofCountData.SQL_COLUMN_PARTIAL_COLLECTED_BILL_COUNT].ToString(), out _collected_bill_count);
                break;
              // On this side the stored ticket amount and count replace the file totals, and
              // TryParse writes 0 for text that does not parse.
              case Constants.Legacy.FileCollection.PartialCollectionType.KeepImporteTicketOnlyBills: // User choose only file 1. Collection type tickets
                _partial_type = KeepingImportData == Constants.Legacy.FileCollection.PartialCollectionType.FullCollection ? Constants.Legacy.FileCollection.PartialCollectionType.Both : _partial_type;
                // User choose tickets, but collection of stacker contains only bills -> set characteristics of stacker
                decimal.TryParse(_dr_mc[0][SofCountData.SQL_COLUMN_PARTIAL_COLLECTED_TICKETS_AMOUNT].ToString(), out _collected_ticket_amount);
                decimal.TryParse(_dr_mc[0][SofCountData.SQL_COLUMN_PARTIAL_COLLECTED_TICKETS_COUNT].ToString(), out _collected_ticket_count);
                // These TryParse calls write straight into the SoftCount's TicketList, so the
                // stored partial values replace the file values in the shared object too.
                decimal.TryParse(_dr_mc[0][SofCountData.SQL_COLUMN_PARTIAL_COLLECTED_RE_TICKETS_AMOUNT].ToString(), out _softcount.TicketList.m_total_ticket_re_amount);
                decimal.TryParse(_dr_mc[0][SofCountData.SQL_COLUMN_PARTIAL_COLLECTED_RE_TICKETS_COUNT].ToString(), out _softcount.TicketList.m_total_ticket_re_count);
                decimal.TryParse(_dr_mc[0][SofCountData.SQL_COLUMN_PARTIAL_COLLECTED_PROMO_RE_TICKETS_AMOUNT].ToString(), out _softcount.TicketList.m_total_ticket_promo_re_amount);
                decimal.TryParse(_dr_mc[0][SofCountData.SQL_COLUMN_PARTIAL_COLLECTED_PROMO_RE_TICKETS_COUNT].ToString(), out _softcount.TicketList.m_total_ticket_promo_re_count);
                decimal.TryParse(_dr_mc[0][SofCountData.SQL_COLUMN_PARTIAL_COLLECTED_PROMO_NR_TICKETS_AMOUNT].ToString(), out _softcount.TicketList.m_total_ticket_promo_nr_amount);
                decimal.TryParse(_dr_mc[0][SofCountData.SQL_COLUMN_PARTIAL_COLLECTED_PROMO_NR_TICKETS_COUNT].ToString(), out _softcount.TicketList.m_total_ticket_promo_nr_count);
                break;
            }
          }

          _row["MC_USER_ID"] = m_user_id;
          _row["MC_COLLECTION_DATETIME"] = WGDB.Now;
          // The mapping is OK to CLOSED, the two difference statuses to CLOSED_UNBALANCED, and
          // anything else to OPEN.
          _row["NEW_STATUS"] = (Int32)ConvertCageStatusToMoneyCollectionStatus(_status_collection);

          _row["MC_COLLECTED_BILL_AMOUNT"] = _collected_bill_amount;
          _row["MC_COLLECTED_BILL_COUNT"] = _collected_bill_count;
          _row["MC_COLLECTED_TICKET_AMOUNT"] = _collected_ticket_amount;
          _row["MC_COLLECTED_TICKET_COUNT"] = _collected_ticket_count;
          _row["MC_COLLECTED_RE_TICKET_AMOUNT"] = _softcount.TicketList.m_total_ticket_re_amount;
          _row["MC_COLLECTED_RE_TICKET_COUNT"] = _softcount.TicketList.m_total_ticket_re_count;
          _row["MC_COLLECTED_PROMO_RE_TICKET_AMOUNT"] = _softcount.TicketList.m_total_ticket_promo_re_amount;
          _row["MC_COLLECTED_PROMO_RE_TICKET_COUNT"] = _softcount.TicketList.m_total_ticket_promo_re_count;
          _row["MC_COLLECTED_PROMO_NR_TICKET_AMOUNT"] = _softcount.TicketList.m_total_ticket_promo_nr_amount;
          _row["MC_COLLECTED_PROMO_NR_TICKET_COUNT"] = _softcount.TicketList.m_total_ticket_promo_nr_count;

          // This value is what UpdateMoneyCollections sends as @pPartialCollectionType.
          _row["MC_PARTIAL_TYPE"] = (Int32)_partial_type;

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
    /// Convert Cage Status To Money Collection Status
    /// </summary>
    /// <param name="_cage_status"></param>
    /// <returns></returns>
    private TITO_MONEY_COLLECTION_STATUS ConvertCageStatusToMoneyCollectionStatus(Constants.Legacy.Cages.CageStatus _cage_status)
    {
      switch (_cage_status)
      {
        case Constants.Legacy.Cages.CageStatus.OK:
          return TITO_MONEY_COLLECTION_STATUS.CLOSED;
        case Constants.Legacy.Cages.CageStatus.ClosedWithDenominationDifferences:
        case Constants.Legacy.Cages.CageStatus.ClosedWithDifferences:
          return TITO_MONEY_COLLECTION_STATUS.CLOSED_UNBALANCED;
        default:
          return TITO_MONEY_COLLECTION_STATUS.OPEN;
      }
    }

    /// <summary>
    /// Writes the rows prepared by ProcessMoneyCollections, guarded by the status read earlier. For
    /// a completed partial collection with a chosen side, a second statement then zeroes the side
    /// of the higher file id.
    /// </summary>
    private bool UpdateMoneyCollections(DataTable MoneyCollections, Constants.Legacy.FileCollection.PartialCollectionType KeepingImportData, Int64 File1, Int64 File2, SqlTransaction SqlTrx)
    {
      StringBuilder _sb;
      _sb = new StringBuilder();
      _sb.AppendLine("   SELECT   MC_COLLECTION_ID                                                                                         ");
      _sb.AppendLine("          , MC_TERMINAL_ID                                                                                           ");
      _sb.AppendLine("          , MC_CASHIER_SESSION_ID                                                                                    ");
      _sb.AppendLine("     FROM   MONEY_COLLECTIONS                                                                                        ");
      _sb.AppendLine("    WHERE   MC_COLLECTION_ID = @pCollectionId                                                                        ");
      _sb.AppendLine("      AND   MC_STATUS = @pOldStatus                                                                                  ");

      _sb.AppendLine("   UPDATE   MONEY_COLLECTIONS                                                                                        ");
      _sb.AppendLine("      SET   MC_USER_ID = @pUserId                                                                                    ");
      _sb.AppendLine("          , MC_COLLECTION_DATETIME = @pCollectionDateTime                                                            ");
      _sb.AppendLine("          , MC_STATUS = @pNewStatus                                                                                  ");
      _sb.AppendLine("          , MC_COLLECTED_BILL_AMOUNT = @pBillAmount                                                                  ");
      _sb.AppendLine("          , MC_COLLECTED_BILL_COUNT = @pBillCount                                                                    ");
      _sb.AppendLine("          , MC_COLLECTED_TICKET_AMOUNT = @pTicketAmount                                                              ");
      _sb.AppendLine("          , MC_COLLECTED_TICKET_COUNT = @pTicketCount                                                                ");
      _sb.AppendLine("          , MC_COLLECTED_RE_TICKET_AMOUNT =  @pReTicketAmount                                                        ");
      _sb.AppendLine("          , MC_COLLECTED_RE_TICKET_COUNT = @pReTicketCount                                                           ");
      _sb.AppendLine("          , MC_COLLECTED_PROMO_RE_TICKET_AMOUNT = @pPromoReTicketAmount                                              ");
      _sb.AppendLine("          , MC_COLLECTED_PROMO_RE_TICKET_COUNT = @pPromoReTicketCount                                                ");
      _sb.AppendLine("          , MC_COLLECTED_PROMO_NR_TICKET_AMOUNT = @pPromoNRTicketAmount                                              ");
      _sb.AppendLine("          , MC_COLLECTED_PROMO_NR_TICKET_COUNT = @pPromoNRTicketCount                                                ");
      _sb.AppendLine("          , MC_PARTIAL_TYPE = @pPartialCollectionType                                                                ");
      _sb.AppendLine("    WHERE   MC_COLLECTION_ID = @pCollectionId                                                                        ");
      _sb.AppendLine("      AND   MC_STATUS = @pOldStatus                                                                                  ");

      // When the partial collection is complete and a side was chosen, a second statement zeroes
      // the newer file's side and re-derives the status.
      if (PartialCollection.IsPartialCollectionComplete(PartialType) && KeepingImportData != Constants.Legacy.FileCollection.PartialCollectionType.FullCollection)
      {
        _sb.AppendLine(" UPDATE   MONEY_COLLECTIONS                                                                                        ");
        _sb.AppendLine("    SET                                                                                                            ");
        // SET expressions in one UPDATE see the values from before that statement, so the CASE
        // tests the bill amounts just written by the first UPDATE. Example: bills of 250.00 were
        // written, so the row is set to CLOSED_UNBALANCED and its bills become 0.
        if (File1 > File2)
        {
          _sb.AppendLine("        MC_STATUS = CASE							                                        " +
                                                        "			" + @"
		                                                              WHEN MC_COLLECTED_BILL_AMOUNT = 0 AND MC_COLLECTED_BILL_COUNT = 0 THEN @pStatusClosedBalanced		" +
                                                        "			" + @"
		                                                              ELSE @pStatusClosedImbalance	END															");
          _sb.AppendLine("      , MC_PARTIAL_TYPE = @pPartialCollectionTypeOnlyTickets                                                     ");
          _sb.AppendLine("      , MC_COLLECTED_BILL_AMOUNT = 0                                                                             ");
          _sb.AppendLine("      , MC_COLLECTED_BILL_COUNT = 0                                                                              ");
        }
        else if (File1 < File2)
        {
          // Same rule for tickets: the row ends CLOSED only if the ticket and RE ticket amounts
          // and counts written just before were all zero.
          _sb.AppendLine("        MC_STATUS = CASE							                                        " +
                                                        "			" + @"
		                                                              WHEN MC_COLLECTED_TICKET_AMOUNT = 0 AND MC_COLLECTED_TICKET_COUNT = 0 " + @"
		                                                              AND MC_COLLECTED_RE_TICKET_AMOUNT = 0 AND MC_COLLECTED_RE_TICKET_COUNT = 0 THEN @pStatusClosedBalanced		" +
                                                        "			" + @"
		                                                              ELSE @pStatusClosedImbalance	END															");
          _sb.AppendLine("      , MC_PARTIAL_TYPE = @pPartialCollectionTypeOnlyCash                                                        ");
          _sb.AppendLine("      , MC_COLLECTED_TICKET_AMOUNT = 0                                                                           ");
          _sb.AppendLine("      , MC_COLLECTED_TICKET_COUNT = 0                                                                            ");
          _sb.AppendLine("      , MC_COLLECTED_RE_TICKET_AMOUNT =  0                                                                       ");
          _sb.AppendLine("      , MC_COLLECTED_RE_TICKET_COUNT = 0                                                                         ");
        }

        // This WHERE has no status guard. It runs straight after the first UPDATE on the same row.
        _sb.AppendLine("  WHERE   MC_COLLECTION_ID = @pCollectionId                                                                        ");
      }

      try
      {
        // This reuses the adapter created in GetSoftCountCageMovements with a new UpdateCommand,
        // so UpdateCageMovements must run first. Only rows changed in ProcessMoneyCollections are
        // sent.
        m_da_cage_movements.UpdateCommand = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx);
        m_da_cage_movements.UpdateCommand.Parameters.Add("@pUserId", System.Data.SqlDbType.Int).Value = m_user_id;
        // @pCollectionDateTime is WGDB.Now read again here, not the MC_COLLECTION_DATETIME that
        // ProcessMoneyCollections set on the row.
        m_da_cage_movements.UpdateCommand.Parameters.Add("@pCollectionDateTime", System.Data.SqlDbType.DateTime).Value = WGDB.Now;
        m_da_cage_movements.UpdateCommand.Parameters.Add("@pNewStatus", System.Data.SqlDbType.Int).SourceColumn = "NEW_STATUS";

        m_da_cage_movements.UpdateCommand.Parameters.Add("@pBillAmount", System.Data.SqlDbType.Decimal).SourceColumn = "MC_COLLECTED_BILL_AMOUNT";
        m_da_cage_movements.UpdateCommand.Parameters.Add("@pBillCount", System.Data.SqlDbType.Int).SourceColumn = "MC_COLLECTED_BILL_COUNT";
        m_da_cage_movements.UpdateCommand.Parameters.Add("@pTicketAmount", System.Data.SqlDbType.Decimal).SourceColumn = "MC_COLLECTED_TICKET_AMOUNT";
        m_da_cage_movements.UpdateCommand.Parameters.Add("@pTicketCount", System.Data.SqlDbType.Int).SourceColumn = "MC_COLLECTED_TICKET_COUNT";
        m_da_cage_movements.UpdateCommand.Parameters.Add("@pReTicketAmount", System.Data.SqlDbType.Decimal).SourceColumn = "MC_COLLECTED_RE_TICKET_AMOUNT";
        m_da_cage_movements.UpdateCommand.Parameters.Add("@pReTicketCount", System.Data.SqlDbType.Int).SourceColumn = "MC_COLLECTED_RE_TICKET_COUNT";
        m_da_cage_movements.UpdateCommand.Parameters.Add("@pPromoReTicketAmount", System.Data.SqlDbType.Decimal).SourceColumn = "MC_COLLECTED_PROMO_RE_TICKET_AMOUNT";
        m_da_cage_movements.UpdateCommand.Parameters.Add("@pPromoReTicketCount", System.Data.SqlDbType.Int).SourceColumn = "MC_COLLECTED_PROMO_RE_TICKET_COUNT";
        m_da_cage_movements.UpdateCommand.Parameters.Add("@pPromoNRTicketAmount", System.Data.SqlDbType.Decimal).SourceColumn = "MC_COLLECTED_PROMO_NR_TICKET_AMOUNT";
        m_da_cage_movements.UpdateCommand.Parameters.Add("@pPromoNRTicketCount", System.Data.SqlDbType.Int).SourceColumn = "MC_COLLECTED_PROMO_NR_TICKET_COUNT";

        m_da_cage_movements.UpdateCommand.Parameters.Add("@pCollectionId", System.Data.SqlDbType.BigInt).SourceColumn = "MC_COLLECTION_ID";
        m_da_cage_movements.UpdateCommand.Parameters.Add("@pOldStatus", System.Data.SqlDbType.Int).SourceColumn = "MC_STATUS";
        m_da_cage_movements.UpdateCommand.Parameters.Add("@pPartialCollectionType", System.Data.SqlDbType.Int).SourceColumn = "MC_PARTIAL_TYPE";
        m_da_cage_movements.UpdateCommand.Parameters.Add("@pPartialCollectionTypeBoth", System.Data.SqlDbType.Int).Value = Constants.Legacy.FileCollection.PartialCollectionType.Both;
        m_da_cage_movements.UpdateCommand.Parameters.Add("@pPartialCollectionTypeOnlyTickets", System.Data.SqlDbType.Int).Value = Constants.Legacy.FileCollection.PartialCollectionType.KeepImporteTicketOnlyBills;
        m_da_cage_movements.UpdateCommand.Parameters.Add("@pPartialCollectionTypeOnlyCash", System.Data.SqlDbType.Int).Value = Constants.Legacy.FileCollection.PartialCollectionType.KeepImporteBillOnlyTickets;
        m_da_cage_movements.UpdateCommand.Parameters.Add("@pStatusClosedImbalance", System.Data.SqlDbType.BigInt).Value = (Int32)TITO_MONEY_COLLECTION_STATUS.CLOSED_UNBALANCED;
        m_da_cage_movements.UpdateCommand.Parameters.Add("@pStatusClosedBalanced", System.Data.SqlDbType.BigInt).Value = (Int32)TITO_MONEY_COLLECTION_STATUS.CLOSED;

        m_da_cage_movements.Update(MoneyCollections);

        return true;
      }
      catch (DBConcurrencyException _ex_concurrency)
      {
        Log.Exception(_ex_concurrency);

        return false;
      }
      catch (Exception ex)
      {
        Log.Exception(ex);

        return false;
      }
    }


    /// <summary>
    /// Insert Money Collection Details.
    /// </summary>
    /// <param name="CollectionDetails"></param>
    /// <returns></returns>
    private bool InsertMoneyCollectionDetails(DataTable CollectionDetails, SqlTransaction _sql_trx)
    {
      String _sb_insert_commandText;
      StringBuilder _sb_update_commandText;
      SqlDataAdapter _data_adapter;
      DataRow[] _dr;
      StringBuilder _sb_delete_commandText;

      // Replaces the MONEY_COLLECTION_DETAILS of every collection present in CollectionDetails.
      // Old details are deleted and tickets saved under those collections are released; then bills
      // and accepted tickets are written one detail row per face value.
      try
      {
        // Delete the selects
        DataView _view = new DataView(CollectionDetails);
        // Example: detail rows for collections 7, 7 and 9 give two rows, 7 and 9, and each one
        // deletes its collection's details once.
        DataTable _mc_values = _view.ToTable(true, new String[] { SQL_COLUMN_COLLECTION_ID });

        _sb_delete_commandText = new StringBuilder();
        _sb_delete_commandText.AppendLine(" DELETE   MONEY_COLLECTION_DETAILS                           ");
        _sb_delete_commandText.AppendLine("  WHERE   MCD_COLLECTION_ID = @pMoneyCollectionId            ");

        _sb_delete_commandText.AppendLine("                                                             ");
        // This clears TI_SAVED_MONEY_COLLECTION_ID, the column the partial query reads tickets
        // through for the tickets-only side.
        _sb_delete_commandText.AppendLine(" UPDATE   TICKETS                                            ");
        _sb_delete_commandText.AppendLine("    SET   TI_SAVED_MONEY_COLLECTION_ID = NULL                ");
        _sb_delete_commandText.AppendLine("  WHERE   TI_SAVED_MONEY_COLLECTION_ID = @pMoneyCollectionId ");

        _data_adapter = new SqlDataAdapter();
        // The delete is placed in InsertCommand because Update runs InsertCommand for rows in the
        // Added state.
        _data_adapter.InsertCommand = new SqlCommand(_sb_delete_commandText.ToString(), _sql_trx.Connection, _sql_trx);
        _data_adapter.InsertCommand.Parameters.Add("@pMoneyCollectionId", SqlDbType.Int).SourceColumn = SofCountData.SQL_COLUMN_COLLECTION_ID;
        _data_adapter.Update(_mc_values);

        _sb_update_commandText = new StringBuilder();
        // The old details were deleted above, so the first row per face value inserts and every
        // later row with that face value adds 1. Example: three ticket rows at -200 with collected
        // quantity 1 end as MCD_NUM_COLLECTED 3.
        _sb_update_commandText.AppendLine(" IF (EXISTS (SELECT 1 FROM MONEY_COLLECTION_DETAILS WHERE MCD_COLLECTION_ID = @pMoneyCollectionId AND MCD_FACE_VALUE = @pFaceValue )) ");
        _sb_update_commandText.AppendLine(" UPDATE   MONEY_COLLECTION_DETAILS                      ");
        _sb_update_commandText.AppendLine("    SET   MCD_NUM_COLLECTED = MCD_NUM_COLLECTED + 1     ");
        _sb_update_commandText.AppendLine("  WHERE   MCD_COLLECTION_ID = @pMoneyCollectionId AND MCD_FACE_VALUE = @pFaceValue ");

        _sb_update_commandText.AppendLine(" ELSE                                                   ");
        _sb_update_commandText.AppendLine(" INSERT INTO   MONEY_COLLECTION_DETAILS ");
        _sb_update_commandText.AppendLine("             ( MCD_COLLECTION_ID        ");
        _sb_update_commandText.AppendLine("             , MCD_FACE_VALUE           ");
        _sb_update_commandText.AppendLine("             , MCD_NUM_EXPECTED         ");
        _sb_update_commandText.AppendLine("             , MCD_NUM_COLLECTED        ");
        _sb_update_commandText.AppendLine("             , MCD_CAGE_CURRENCY_TYPE   ");
        _sb_update_commandText.AppendLine("             )                          ");
        _sb_update_commandText.AppendLine("      VALUES ( @pMoneyCollectionId      ");
        _sb_update_commandText.AppendLine("             , @pFaceValue              ");
        // ISNULL turns a NULL quantity into 0 on insert. Example: three expected tickets in
        // calculation mode insert expected 3 and collected 1, and the next two ticket rows add 1
        // each.
        _sb_update_commandText.AppendLine("             , ISNULL(@pExpected,0)     ");
        _sb_update_commandText.AppendLine("             , ISNULL(@pCollected,0)    ");
        _sb_update_commandText.AppendLine("             , @pType                   ");
        _sb_update_commandText.AppendLine("             )                          ");

        _sb_insert_commandText = _sb_update_commandText.ToString();

        _data_adapter = new SqlDataAdapter();
        _data_adapter.InsertCommand = new SqlCommand(_sb_insert_commandText, _sql_trx.Connection, _sql_trx);

        _data_adapter.InsertCommand.Parameters.Add("@pMoneyCollectionId", SqlDbType.Int).SourceColumn = SofCountData.SQL_COLUMN_COLLECTION_ID;
        _data_adapter.InsertCommand.Parameters.Add("@pFaceValue", SqlDbType.Decimal).SourceColumn = SofCountData.SQL_COLUMN_DENOMINATION_NUMERIC;
        _data_adapter.InsertCommand.Parameters.Add("@pExpected", SqlDbType.Int).SourceColumn = SofCountData.SQL_COLUMN_EXPECTED_BILLS_QUANTITY;
        _data_adapter.InsertCommand.Parameters.Add("@pCollected", SqlDbType.Int).SourceColumn = SofCountData.SQL_COLUMN_COLLECTED_BILLS_QUANTITY;
        _data_adapter.InsertCommand.Parameters.Add("@pType", SqlDbType.Int).Value = MONEY_COLLECTION_DETAIL_TYPE.MAIN;

        // Only bills and tickets with status OK or INFO_NOT_AVAILABLE are written.
        // ALREADY_COLLECTED tickets and any total row are skipped.
        _dr = (CollectionDetails).Select(" ( (TYPE = " + (int)SoftCountDefinitions.TYPE_ROW_TICKET_BILL.BILL + ") OR" +
                           " (TYPE = " + (int)SoftCountDefinitions.TYPE_ROW_TICKET_BILL.TICKET + " AND TICKET_STATUS IN ("
                                                                                        + (int)SoftCountDefinitions.STATUS_TICKET.OK + ","
                                                                                        + (int)SoftCountDefinitions.STATUS_TICKET.INFO_NOT_AVAILABLE + "))" +
                           " )");

        // Update on a row array sends each row by its state, so InsertCommand runs for each Added
        // row.
        _data_adapter.Update(_dr);

        return true;
      }
      catch (DBConcurrencyException _ex_concurrency)
      {
        Log.Exception(_ex_concurrency);

        return false;
      }
      catch (Exception ex)
      {
        Log.Exception(ex);

        return false;
      }
    }

    /// <summary>
    /// Every detail row, bills included, needs a movement for its collection. A second movement row
    /// for the same collection makes Add throw, and the method returns false.
    /// </summary>
    private bool AddCageMovementToCollectedTickets(DataTable Tickets, DataTable CageMovements)
    {
      Dictionary<Int64, Int64> _cage_movements;
      _cage_movements = new Dictionary<Int64, Int64>();

      try
      {
        // Create the dictionary with mc_id, AND   cage_movement_id
        foreach (DataRow _row in CageMovements.Rows)
        {
          _cage_movements.Add((Int64)_row["MC_COLLECTION_ID"], (Int64)_row["CGM_MOVEMENT_ID"]);
        }

        Int64 _movement_id;
        foreach (DataRow _row in Tickets.Rows)
        {
          if (!_cage_movements.TryGetValue((Int64)_row[SofCountData.SQL_COLUMN_COLLECTION_ID], out _movement_id))
          {
            return false;
          }

          _row[SofCountData.SQL_COLUMN_CAGE_MOVEMENT_ID] = _movement_id;
        }

        return true;
      }
      catch (Exception ex)
      {
        Log.Exception(ex);
      }

      return false;
    }

    /// <summary>
    /// Update Collected Tickets
    /// </summary>
    /// <param name="Tickets"></param>
    /// <param name="CageMovements"></param>
    /// <returns></returns>
    private bool UpdateCollectedTickets(DataTable Tickets, DataTable CageMovements, SqlTransaction _sql_trx, out DataTable TicketErrors)
    {
      // Stamps each accepted ticket with its collecting collection and cage movement, only where
      // TI_COLLECTED_MONEY_COLLECTION is still NULL.
      TicketErrors = Tickets.Clone();

      try
      {
        DataRow[] _update;
        StringBuilder _commandText;
        SqlDataAdapter _data_adapter_cashier;

        // Get Tickets already collected
        foreach (DataRow _row in Tickets.Select("ISNULL(TICKET_COLLECTED,0) >0"))
        {
          // TicketErrors takes every detail row with a non-zero TICKET_COLLECTED, and collecting
          // them does not stop the update.
          TicketErrors.ImportRow(_row);
        }

        if (!this.AddCageMovementToCollectedTickets(Tickets, CageMovements))
        {
          return false;
        }

        _commandText = new StringBuilder();
        _commandText.AppendLine("UPDATE   TICKETS                                                   ");
        _commandText.AppendLine("   SET   TI_COLLECTED_MONEY_COLLECTION = @CollectedMoneyCollection ");
        _commandText.AppendLine("       , TI_CAGE_MOVEMENT_ID = @pMovementId                        ");
        _commandText.AppendLine(" WHERE   TI_TICKET_ID = @pTicketId                                 ");
        _commandText.AppendLine("   AND   TI_COLLECTED_MONEY_COLLECTION IS NULL                     ");

        _data_adapter_cashier = new SqlDataAdapter();

        // The same statement serves as InsertCommand and UpdateCommand, so detail rows are written
        // whether they are Added or Modified.
        _data_adapter_cashier.InsertCommand = new SqlCommand(_commandText.ToString(), _sql_trx.Connection, _sql_trx);
        _data_adapter_cashier.InsertCommand.Parameters.Add("@CollectedMoneyCollection", SqlDbType.Int).SourceColumn = SofCountData.SQL_COLUMN_COLLECTION_ID;
        _data_adapter_cashier.InsertCommand.Parameters.Add("@pMovementId", SqlDbType.Decimal).SourceColumn = SofCountData.SQL_COLUMN_CAGE_MOVEMENT_ID;
        _data_adapter_cashier.InsertCommand.Parameters.Add("@pTicketId", SqlDbType.Int).SourceColumn = SofCountData.SQL_COLUMN_TICKET_ID;

        _data_adapter_cashier.UpdateCommand = new SqlCommand(_commandText.ToString(), _sql_trx.Connection, _sql_trx);
        _data_adapter_cashier.UpdateCommand.Parameters.Add("@CollectedMoneyCollection", SqlDbType.Int).SourceColumn = SofCountData.SQL_COLUMN_COLLECTION_ID;
        _data_adapter_cashier.UpdateCommand.Parameters.Add("@pMovementId", SqlDbType.Decimal).SourceColumn = SofCountData.SQL_COLUMN_CAGE_MOVEMENT_ID;
        _data_adapter_cashier.UpdateCommand.Parameters.Add("@pTicketId", SqlDbType.Int).SourceColumn = SofCountData.SQL_COLUMN_TICKET_ID;

        _update = Tickets.Select("TYPE = " + (int)SoftCountDefinitions.TYPE_ROW_TICKET_BILL.TICKET +
                                     " AND TICKET_STATUS IN ("
                                                          + (int)SoftCountDefinitions.STATUS_TICKET.OK + ","
                                                          + (int)SoftCountDefinitions.STATUS_TICKET.INFO_NOT_AVAILABLE + ")");

        // A ticket whose TI_COLLECTED_MONEY_COLLECTION is already set affects 0 rows.
        // SqlDataAdapter reports that as DBConcurrencyException, and the method returns false with
        // TicketErrors filled.
        _data_adapter_cashier.Update(_update);
      }
      catch (DBConcurrencyException _ex_concurrency)
      {
        Log.Exception(_ex_concurrency);

        return false;
      }
      catch (Exception ex)
      {
        Log.Exception(ex);

        return false;
      }

      return true;
    }

    /// <summary>
    /// Update Cage Stoc
    /// </summary>
    /// <param name="CageStock"></param>
    /// <returns></returns>
    private bool UpdateCageStock(DataTable CageStock, SqlTransaction _sql_trx)
    {
      StringBuilder _commandText;
      SqlDataAdapter _data_adapter_cashier;

      _commandText = new StringBuilder();

      // Stock is kept per ISO code, denomination and currency type. Each summed row adds its
      // quantity to an existing entry or creates one.
      _commandText.AppendLine(" IF EXISTS ( SELECT   1                                         ");
      _commandText.AppendLine("               FROM   CAGE_STOCK                                ");
      _commandText.AppendLine("              WHERE   CGS_ISO_CODE       = @pIsoCode            ");
      _commandText.AppendLine("                AND   CGS_DENOMINATION       = @pDenomination   ");
      _commandText.AppendLine("                AND   CGS_CAGE_CURRENCY_TYPE = @pCurrencyType ) ");
      _commandText.AppendLine("  UPDATE   CAGE_STOCK                                           ");
      _commandText.AppendLine("     SET  CGS_QUANTITY        = CGS_QUANTITY + @pQuantity       ");
      _commandText.AppendLine("   WHERE  CGS_ISO_CODE        = @pIsoCode                       ");
      _commandText.AppendLine("     AND  CGS_DENOMINATION    = @pDenomination                  ");
      _commandText.AppendLine("     AND  CGS_CAGE_CURRENCY_TYPE = @pCurrencyType               ");
      _commandText.AppendLine(" ELSE                                                           ");
      _commandText.AppendLine("     INSERT INTO   CAGE_STOCK                                   ");
      _commandText.AppendLine("                 ( CGS_ISO_CODE                                 ");
      _commandText.AppendLine("                 , CGS_DENOMINATION                             ");
      _commandText.AppendLine("                 , CGS_QUANTITY                                 ");
      _commandText.AppendLine("                 , CGS_CAGE_CURRENCY_TYPE                       ");
      _commandText.AppendLine("                 )                                              ");
      _commandText.AppendLine("          VALUES                                                ");
      _commandText.AppendLine("                 ( @pIsoCode                                    ");
      _commandText.AppendLine("                 , @pDenomination                               ");
      _commandText.AppendLine("                 , @pQuantity                                   ");
      _commandText.AppendLine("                 , @pCurrencyType                               ");
      _commandText.AppendLine("                 )                                              ");

      try
      {
        _data_adapter_cashier = new SqlDataAdapter();
        _data_adapter_cashier.InsertCommand = new SqlCommand(_commandText.ToString(), _sql_trx.Connection, _sql_trx);
        _data_adapter_cashier.InsertCommand.Parameters.Add("@pIsoCode", SqlDbType.NVarChar).SourceColumn = SofCountData.SQL_COLUMN_ISO_CODE;
        _data_adapter_cashier.InsertCommand.Parameters.Add("@pDenomination", SqlDbType.Decimal).SourceColumn = SofCountData.SQL_COLUMN_DENOMINATION;
        _data_adapter_cashier.InsertCommand.Parameters.Add("@pCurrencyType", SqlDbType.Int).Value = CageCurrencyType.Bill; ;
        _data_adapter_cashier.InsertCommand.Parameters.Add("@pQuantity", SqlDbType.Decimal).SourceColumn = SofCountData.SQL_COLUMN_QUANTITY;

        // CageStock rows are all Added, so InsertCommand runs once per denomination, the -200
        // ticket row included.
        _data_adapter_cashier.Update(CageStock);
      }
      catch (DBConcurrencyException _ex_concurrency)
      {
        Log.Exception(_ex_concurrency);

        return false;
      }
      catch (Exception ex)
      {
        Log.Exception(ex);

        return false;
      }


      return true;
    }

    /// <summary>
    /// Deposits and meters are written before the cashier sessions are closed.
    /// </summary>
    private bool UpdateMobileBankCashierMovementsAndCageMeters(List<Int64> MoneyCollectionsIds, SqlTransaction Trx)
    {
      DataTable _money_collections;

      if (!GetMBAndCMAndCageMetersData(MoneyCollectionsIds, out _money_collections, Trx))
      {
        return false;
      }

      if (!this.FillMBAndCMData(_money_collections))
      {
        return false;
      }

      if (!this.InsertMBAndCashierMovements(_money_collections, Trx))
      {
        return false;
      }

      if (!this.UpdateCageMeters(_money_collections, Trx))
      {
        return false;
      }

      if (!this.CloseAllCollectedCashierSessions(_money_collections, Trx))
      {
        return false;
      }

      return true;
    }

    /// <summary>
    /// Sum money collection details by session id.
    /// </summary>
    /// <param name="MoneyCollecionIds"></param>
    /// <returns></returns>
    public bool GetMBAndCMAndCageMetersData(List<Int64> MoneyCollecionIds, out DataTable MBCMAndCageMetersData, SqlTransaction Trx)
    {
      String _collections_id_list;

      // Builds one row per collection with its cashier session, terminal and cashier user type.
      // Ids go into the IN list as plain numbers; for example ids 7 and 9 give IN (7,9).
      _collections_id_list = "";
      MBCMAndCageMetersData = new DataTable();

      // An empty id list skips the query and returns true with an empty table.
      if (MoneyCollecionIds.Count > 0)
      {
        foreach (Int64 _id in MoneyCollecionIds.ToArray())
        {
          if (String.IsNullOrEmpty(_collections_id_list))
          {
            _collections_id_list = _id.ToString();
          }
          else
          {
            _collections_id_list += "," + _id.ToString();
          }
        }

        try
        {
          StringBuilder _sb;

          _sb = new StringBuilder();
          _sb.AppendLine("   SELECT   CS_SESSION_ID    AS SESSION_ID ");
          _sb.AppendLine("          , MC_TERMINAL_ID   AS TERMINAL_ID ");
          _sb.AppendLine("          , GU_USER_TYPE     AS USER_TYPE ");
          _sb.AppendLine("          , MC_COLLECTION_ID AS COLLECTION_ID ");
          _sb.AppendLine("          , 0.0              AS AMOUNT_TO_DEPOSIT ");
          _sb.AppendLine("          , 0.0              AS COLLECTED_BILL_AMOUNT");
          _sb.AppendLine("          , 0.0              AS COLLECTED_TICKET_AMOUNT ");
          _sb.AppendLine("   FROM MONEY_COLLECTIONS");
          // The LEFT JOINs keep a collection with no session or user, leaving SESSION_ID and
          // USER_TYPE NULL. The unboxing casts in later steps then throw.
          _sb.AppendLine("        LEFT JOIN CASHIER_SESSIONS ON CS_SESSION_ID = MC_CASHIER_SESSION_ID");
          _sb.AppendLine("        LEFT JOIN GUI_USERS ON GU_USER_ID = CS_USER_ID");
          _sb.AppendLine("   WHERE   MC_COLLECTION_ID IN (" + _collections_id_list + ")");

          using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
          {
            using (SqlDataAdapter _da = new SqlDataAdapter(_cmd))
            {
              _da.Fill(MBCMAndCageMetersData);
            }
          }

          // A row count that differs from the id count returns false. Example: ids 7, 7 yield one
          // row for two ids.
          if (MBCMAndCageMetersData.Rows.Count != MoneyCollecionIds.Count)
          {
            return false;
          }
        }
        catch (Exception _ex)
        {
          Log.Exception(_ex);
          return false;
        }
      }

      return true;
    }

    /// <summary>
    /// Amounts come from the SoftCount totals, not from the values written by
    /// ProcessMoneyCollections.
    /// </summary>
    private bool FillMBAndCMData(DataTable MBAndCMData)
    {
      SoftCount _soft_count;

      foreach (DataRow _row in MBAndCMData.Rows)
      {
        // The key comes from GetStackerByMC, so it follows the current MachineIdType. A collection
        // not in the grid gives "-1" as the key.
        if (!this.m_imported_soft_count_obj.GetSoftCount(this.GetStackerByMC((Int64)_row[SQL_COLUMN_COLLECTION_ID]), out _soft_count))
        {
          return false;
        }
        // AMOUNT_TO_DEPOSIT equals the bill total; ticket amounts are recorded but not deposited.
        _row["AMOUNT_TO_DEPOSIT"] = _soft_count.TotalBillsAmount;
        _row[SQL_COLUMN_COLLECTED_BILL_AMOUNT] = _soft_count.TotalBillsAmount;
        _row[SQL_COLUMN_COLLECTED_TICKET_AMOUNT] = _soft_count.TicketList.m_total_tickets_amount;
      }

      return true;
    }

    /// <summary>
    /// Insert Movements For Mobile Bank And Cashier
    /// </summary>
    /// <param name="CollectionTotals"></param>
    /// <param name="Trx"></param>
    /// <returns></returns>
    private bool InsertMBAndCashierMovements(DataTable CollectionTotals, SqlTransaction Trx)
    {
      try
      {
        Int64 _cashier_session_id;
        Int32 _terminal_id;
        GU_USER_TYPE _user_type;
        Currency _amount_to_deposit;

        foreach (DataRow _mbm in CollectionTotals.Rows)
        {
          // These unboxing casts need exact types: Int64, Int32, Int16 and decimal. A DBNull
          // session throws, and the whole loop returns false.
          _cashier_session_id = (long)_mbm["SESSION_ID"];
          _terminal_id = (int)_mbm[SQL_COLUMN_TERMINAL_ID];
          _user_type = (GU_USER_TYPE)((short)_mbm["USER_TYPE"]);
          _amount_to_deposit = (decimal)_mbm["AMOUNT_TO_DEPOSIT"];

          if (!NACashDeposit(_cashier_session_id, _terminal_id, _user_type, _amount_to_deposit, Trx))
          {
            return false;
          }
        }

        return true;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
        return false;
      }
    }

    /// <summary>
    /// Make the cash deposit movements on Mobile Bank and cashier.
    /// </summary>
    /// <param name="CashierSessionId"></param>
    /// <param name="TerminalId"></param>
    /// <param name="UserType"></param>
    /// <param name="AmountToDeposit"></param>
    /// <param name="Trx"></param>
    /// <returns></returns>
    private bool NACashDeposit(Int64 CashierSessionId, Int32 TerminalId, GU_USER_TYPE UserType, Currency AmountToDeposit, SqlTransaction Trx)
    {
      CashierMovementsTable _cashier_movements;
      CashierSessionInfo _session_info;

      Int64 _mb_mov_id;
      Int32 _cashier_id;
      String _cashier_name;
      String _terminal_name;

      Int32 _mb_user_id;
      String _mb_user_name;
      MB_USER_TYPE _mb_user_type;

      Currency _initial_balance;
      Int64 _mb_id;
      String _mb_external_id;

      try
      {
        // Records a cash deposit of the bill total on the mobile bank account that
        // ReadMobileBankNoteUser returns for the user type. It then adds a matching MB_DEPOSIT
        // cashier movement to the collection's cashier session.
        _terminal_name = "";
        // A terminal id of 0 or below skips the name lookup and uses an empty name.
        if (TerminalId > 0)
        {
          if (!WELVOLIA.CommonA.Misc.GetTerminalName(TerminalId, out _terminal_name, Trx))
          {
            return false;
          }
        }

        // SYS_ACCEPTOR and SYS_TITO map to the matching MB_USER_TYPE, and every other user type
        // maps to SYS_SYSTEM.
        switch (UserType)
        {
          case GU_USER_TYPE.SYS_ACCEPTOR:
            _mb_user_type = MB_USER_TYPE.SYS_ACCEPTOR;
            break;
          case GU_USER_TYPE.SYS_TITO:
            _mb_user_type = MB_USER_TYPE.SYS_TITO;
            break;
          default:
            _mb_user_type = MB_USER_TYPE.SYS_SYSTEM;
            break;
        }

        if (!Cashier.ReadMobileBankNoteUser(Trx, _mb_user_type, out _mb_id, out _mb_external_id, out _mb_mov_id, _terminal_name))
        {
          return false;
        }

        if (!Cashier.GetCashierInfoBySession(CashierSessionId, Trx, out _mb_user_id, out _mb_user_name, out _cashier_id, out _cashier_name, out _initial_balance))
        {
          return false;
        }

        // Each deposit is written as starting from a zero balance, so the final balance equals the
        // deposit.
        MobileBank.DB_InsertMBCardMovement(new MBMovementData
        {
          CashierId = _cashier_id,
          CardId = _mb_id,
          Type = MBMovementType.CashDeposit,
          CashierSessionId = CashierSessionId,
          InitialBalance = 0,
          SubAmount = 0,
          AddAmount = AmountToDeposit,
          FinalBalance = AmountToDeposit,
          CashierName = _terminal_name
        }, out _mb_mov_id, Trx);

        // The session info takes the session's cashier terminal and user, and that same user is
        // recorded as the one authorizing.
        _session_info = new CashierSessionInfo();
        _session_info.CashierSessionId = CashierSessionId;
        _session_info.TerminalId = _cashier_id;
        _session_info.UserId = _mb_user_id;
        _session_info.TerminalName = _cashier_name;
        _session_info.UserName = _mb_user_name;

        _session_info.AuthorizedByUserId = _session_info.UserId;
        _session_info.AuthorizedByUserName = _session_info.UserName;

        _cashier_movements = new CashierMovementsTable(_session_info);
        _cashier_movements.Add(0,
                               CASHIER_MOVEMENT.MB_DEPOSIT,
                               AmountToDeposit, _mb_id, _mb_external_id);

        if (!_cashier_movements.Save(Trx))
        {
          return false;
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
    /// Updates Cage Meters.
    /// </summary>
    /// <param name="MoneyCollections"></param>
    /// <param name="Trx"></param>
    /// <returns></returns>
    private bool UpdateCageMeters(DataTable MoneyCollections, SqlTransaction Trx)
    {
      decimal _final_value;
      decimal _chips_value_dummy;

      try
      {
        foreach (DataRow _row in MoneyCollections.Rows)
        {
          // A positive bill total updates two meters, CashIn and CashInOutF, and a positive ticket
          // total updates CashIn and CashInOutA. Example: bills 500 and tickets 0 make two calls,
          // both for 500.
          if ((decimal)_row[SQL_COLUMN_COLLECTED_BILL_AMOUNT] > 0)
          {
            // Bills
            if (!CageMeters.UpdateCageMeters((decimal)_row[SQL_COLUMN_COLLECTED_BILL_AMOUNT], 0, (Int64)_row["SESSION_ID"], (Int64)CageMeters.CageSourceTarget.Terminals, (int)CageMeters.CageConcepts.CashIn, GeneralParam.GetString("RegionalOptions", "CurrencyISOCode"), CageCurrencyType.Bill,
              Constants.Legacy.CageMeters.UpdateCageMetersOperationType.CageTableCommit, Constants.Legacy.CageMeters.UpdateCageMetersgetGetSessionMode.Min, out _final_value, out _chips_value_dummy, Trx))
            {
              return false;
            }

            // Send to Safe Operations (Bills)
            if (!CageMeters.UpdateCageMeters((decimal)_row[SQL_COLUMN_COLLECTED_BILL_AMOUNT], 0, (Int64)_row["SESSION_ID"], (Int64)CageMeters.CageSourceTarget.Terminals, (int)CageMeters.CageConcepts.CashInOutF, GeneralParam.GetString("RegionalOptions", "CurrencyISOCode"), CageCurrencyType.Bill,
              Constants.Legacy.CageMeters.UpdateCageMetersOperationType.CageTableCommit, Constants.Legacy.CageMeters.UpdateCageMetersgetGetSessionMode.Min, out _final_value, out _chips_value_dummy, Trx))
            {
              return false;
            }
          }

          if ((decimal)_row[SQL_COLUMN_COLLECTED_TICKET_AMOUNT] > 0)
          {
            // Cash
            if (!CageMeters.UpdateCageMeters((decimal)_row[SQL_COLUMN_COLLECTED_TICKET_AMOUNT], 0, (Int64)_row["SESSION_ID"], (Int64)CageMeters.CageSourceTarget.Terminals, (int)CageMeters.CageConcepts.CashIn, GeneralParam.GetString("RegionalOptions", "CurrencyISOCode"), CageCurrencyType.Bill,
              Constants.Legacy.CageMeters.UpdateCageMetersOperationType.CageTableCommit, Constants.Legacy.CageMeters.UpdateCageMetersgetGetSessionMode.Min, out _final_value, out _chips_value_dummy, Trx))
            {
              return false;
            }

            // Send to Safe Operations (Cash)
            if (!CageMeters.UpdateCageMeters((decimal)_row[SQL_COLUMN_COLLECTED_TICKET_AMOUNT], 0, (Int64)_row["SESSION_ID"], (Int64)CageMeters.CageSourceTarget.Terminals, (int)CageMeters.CageConcepts.CashInOutA, GeneralParam.GetString("RegionalOptions", "CurrencyISOCode"), CageCurrencyType.Bill,
              Constants.Legacy.CageMeters.UpdateCageMetersOperationType.CageTableCommit, Constants.Legacy.CageMeters.UpdateCageMetersgetGetSessionMode.Min, out _final_value, out _chips_value_dummy, Trx))
            {
              return false;
            }
          }
        }

        return true;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
        return false;
      }
    }

    /// <summary>
    /// Closes All Collected Cashier Sessions.
    /// </summary>
    /// <param name="CashierSessions"></param>
    /// <param name="Trx"></param>
    /// <returns></returns>
    private bool CloseAllCollectedCashierSessions(DataTable CashierSessions, SqlTransaction Trx)
    {
      // Sessions are closed one by one. The first failure stops the loop, and earlier closes stay
      // pending in Trx.
      foreach (DataRow _row in CashierSessions.Rows)
      {
        if (!this.CloseCashierSession((Int64)_row["SESSION_ID"], Trx))
        {
          return false;
        }
      }

      return true;
    }

    /// <summary>
    /// Close a cashier session and do a cashier session_close movement.
    /// </summary>
    /// <param name="CashierSessionId"></param>
    /// <param name="Trx"></param>
    /// <returns></returns>
    private Boolean CloseCashierSession(Int64 CashierSessionId, SqlTransaction Trx)
    {
      CashierSessionInfo _cashier_session_info;
      String _terminal_name;
      Int32 _terminal_id;
      CashierMovementsTable _cashier_movements_by_session;

      try
      {
        // The closing terminal is this machine, looked up by Environment.MachineName. An
        // unregistered machine gives 0, and the close fails.
        _terminal_name = Environment.MachineName;
        _terminal_id = Cashier.ReadTerminalId(Trx, _terminal_name, GU_USER_TYPE.USER);

        if (_terminal_id == 0)
        {
          return false;
        }

        // CashierSessionInfo is read right after SetCashierInformation and reflects this session
        // and the collecting user.
        CommonCashierInformation.SetCashierInformation(CashierSessionId, m_user_id, m_user_name, _terminal_id, _terminal_name);
        _cashier_session_info = CommonCashierInformation.CashierSessionInfo();
        _cashier_session_info.UserType = GU_USER_TYPE.SYS_TITO;
        _cashier_movements_by_session = new CashierMovementsTable(_cashier_session_info);

        // A CLOSE_SESSION movement with zero amount is saved before the session itself is closed.
        _cashier_movements_by_session.Add(0, CASHIER_MOVEMENT.CLOSE_SESSION, 0, 0, "");
        if (!_cashier_movements_by_session.Save(Trx))
        {
          return false;
        }

        if (!Cashier.CashierSessionCloseById(CashierSessionId, _terminal_id, _terminal_name, Trx))
        {
          return false;
        }
      }
      catch (Exception ex)
      {
        Log.Exception(ex);
        return false;
      }

      return true;
    }

    #endregion //Methods
  }
  #endregion // Class SofCountData
}
