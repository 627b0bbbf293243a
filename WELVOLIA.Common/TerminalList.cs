/*
 * Keeps a selection of gaming elements (groups, providers, zones, areas, banks, terminals, gaming
 * tables and, when venues are enabled, warehouse, gaming hall, cemetery and venue items) together
 * with a mode: everything, only the listed items, everything but them, only EGMs, or only GTs.
 * Each kind lives in its own DataTable of Name and Id keyed on Id. All the tables sit in one
 * DataSet that ToXml writes and FromXml reads back, so a selection can be stored as text.
 * GetElementsList maps a GROUP_ELEMENT_TYPE to its table, and AddElement, RemoveElement, Contains
 * and ExistsElements all go through it. Changing the mode through ListType or FromXml empties
 * every list, so elements must be added after the mode is set; IsTerminalIncluded turns the lists
 * into an SQL filter and asks the database whether one terminal passes it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using System.Xml;
using System.IO;
using WELVOLIA.Common.Entrances;
using System.Data.SqlClient;
using Bralavia.Database;
using Bralavia.Logger;
using Bralavia.Constants.Legacy.Draws;
using WELVOLIA.CommonA;

namespace WELVOLIA.Common
{
  //  TerminalList to mange the terminals, providers, area, banks, terminals and types list to include
  // or exclude in data base queries
  public class TerminalList
  {
    #region Enums

    // Declare enum type TerminalListType
    public enum  TerminalListType
    {
      All = 0,
      Listed = 1,
      NotListed = 2,
      /// <summary>
      /// The values 3 and 4 must stay as they are: FromXml recognises these modes by searching the
      /// XML text for &lt;Type&gt;3&lt;/Type&gt; and &lt;Type&gt;4&lt;/Type&gt;.
      /// </summary>
      OnlyEGMs = 3,
      OnlyGTs = 4,
      // The name the hot seat executions use.
      ALL_TERMINALS = All,
     } ;

    #endregion // Enums

    #region Members

    /// <summary>
    /// Single-row, single-column table holding the current TerminalListType; every reader uses
    /// Rows[0][0], so that row must exist whenever the mode is read.
    /// </summary>
    private DataTable   m_type;
    private DataTable   m_provider;
    private DataTable   m_zone;
    private DataTable   m_area;
    private DataTable   m_bank;
    private DataTable   m_terminal;
    private DataTable   m_group;
    /// <summary>
    /// The warehouse, gaming hall, cemetery and venue tables are created only when venues are
    /// enabled; otherwise these fields stay null and GetElementsList returns null for those types.
    /// </summary>
    private DataTable   m_warehouse_items;
    private DataTable   m_gaming_hall_items;
    private DataTable   m_cemetery_items;
    private DataTable   m_venue;
    private DataTable   m_gaming_table;
    private DataTable   m_gaming_table_detail;
    /// <summary>
    /// Holds every created table; its content, mode row included, is what ToXml writes and FromXml
    /// fills.
    /// </summary>
    private DataSet     m_ds;

    /// <summary>
    /// Column names shared by all element tables; Init always adds Name first and Id second, so
    /// code that reads by index relies on Name at 0 and Id at 1.
    /// </summary>
    public const String COLUMN_ID = "Id";
    public const String COLUMN_NAME = "Name";
    public const String COLUMN_PARENT_ID = "ParentId";
    public const String COLUMN_VENUE_ID = "VenueId";

    #endregion // Members

    #region Constructor

    // Constructor 
    public TerminalList()
    {
      // Builds the tables and sets the mode to All, so a new list selects everything and holds no
      // elements.
      Init();
    }

    #endregion // Constructor


    #region Public

    // Indicate ListType (if Type=0 the list is ignored)
    public void SetListType(Int32 Type)
    {
      // Casts the integer to TerminalListType as is and, unlike the ListType setter, keeps the
      // current elements; a value outside the enum is stored and later reaches the default branch
      // of the audit switches, which throw.
      m_type.Rows[0][0] = (TerminalList.TerminalListType)Type;
    }

    public TerminalListType ListType
    {
      get
      {
        return (TerminalListType)m_type.Rows[0][0];
      }

      set
      {
        m_type.Rows[0][0] = value;
        // Any assignment, even of the current value, empties all element lists, so elements added
        // before the mode is set are lost.
        CleanList();
      }
    } // ListType

    // PURPOSE: Get a string representation for whole list for auditing purposes.
    public String AuditString(String All, String Listed, String Excluded, String None, String OnlyEGms = "", String OnlyGTs = "")
    {
      String type;

      // All, OnlyEGMs and OnlyGTs return their label alone; Listed and NotListed break out to have
      // the element names appended.
      switch ((TerminalListType)m_type.Rows[0][0])
      {
        case TerminalListType.All:
          return All;

        case TerminalListType.OnlyEGMs:
          return OnlyEGms;

        case TerminalListType.OnlyGTs:
          return OnlyGTs;

        case TerminalListType.Listed:
          type = Listed;
          break;

        case TerminalListType.NotListed:
          type = Excluded;
          break;

        default:
          throw new Exception("Unknown TerminalListType: " + m_type.Rows[0][0]);
      }

      StringBuilder list = new StringBuilder();

      // Names from all tables go into one builder in this fixed order, groups first; a Listed list
      // with group g1 and provider p2, given Listed as "Listed", yields "Listed: G1, P2".
      AuditStringList(m_group, list);
      AuditStringList(m_provider, list);
      AuditStringList(m_zone, list);
      AuditStringList(m_area, list);
      AuditStringList(m_bank, list);
      AuditStringList(m_terminal, list);
      AuditStringList(m_warehouse_items, list);
      AuditStringList(m_gaming_hall_items, list);
      AuditStringList(m_cemetery_items, list);
      AuditStringList(m_venue, list);
      AuditStringList(m_gaming_table, list);
      AuditStringList(m_gaming_table_detail, list);

      // When no table has a row, the None text follows the colon, e.g. "Excluded: None" for an
      // empty NotListed list given those labels.
      return type + ": " + (list.ToString() != string.Empty ? list.ToString() : None);
    } // AuditString

    //Get only the type string for auditing purposes. The list contents are not added.
    public String AuditStringType(String All, String Listed, String Excluded, String OnlyEGms = "", String OnlyGTs = "")
    {
      String type;

      // Unlike AuditString, OnlyEGMs and OnlyGTs break out and are returned from the end of the
      // method; the label returned is the one passed in either way.
      switch ((TerminalListType)m_type.Rows[0][0])
      {
        case TerminalListType.All:
          return All;

        case TerminalListType.Listed:
          type = Listed;
          break;

        case TerminalListType.NotListed:
          type = Excluded;
          break;

        case TerminalListType.OnlyEGMs:
          type = OnlyEGms;
          break;

        case TerminalListType.OnlyGTs:
          type = OnlyGTs;
          break;

        default:
          throw new Exception("Unknown TerminalListType: " + m_type.Rows[0][0]);
      }

      return type;
    } // AuditString

    /// <summary>
    /// Appends the first column of each row (Name in every table Init builds) in upper case. A
    /// comma is added whenever the builder already holds text, so repeated calls on one builder
    /// chain into a single comma-separated list. A null table adds nothing, which covers the venue
    /// tables when venues are disabled.
    /// </summary>
    public void AuditStringList(DataTable Dt, StringBuilder List)
    {
      if (Dt != null)
      {
        foreach (DataRow Dr in Dt.Rows)
        {
          if (List.Length > 0)
          {
            List.Append(", ");
          }

          List.Append(((String)Dr[0]).ToUpper());
        }
      }
    } // AuditString

    // PURPOSE: Get a string representation for a specified type for auditing purposes.
    public String AuditStringList(GROUP_ELEMENT_TYPE Type, String None)
    {
      DataTable dt;

      // An unknown type, or a venue type with venues disabled, gives a null table, which produces
      // the None text just as an empty table does.
      dt = GetElementsList(Type);

      StringBuilder list = new StringBuilder();

      AuditStringList(dt, list);

      if (list.ToString() == string.Empty)
      {
        return None;
      }

      return list.ToString();
    } // AuditStringList

    //PURPOSE: Get a list with pair {type, Value}
    public List<String> AuditStringList(Dictionary<GROUP_ELEMENT_TYPE, String> TypeList)
    {
      List<String> _rows;
      DataColumn _type_column;
      DataTable _aux_dt;

      // Builds one line per element across every list; each line is the text TypeList holds for
      // the element's type followed by the element's name.
      _rows = new List<string>();

      // Merge all the structures
      _aux_dt = new DataTable();
      // The Type column exists only in this scratch table; the element tables have no such column,
      // so each row's type comes from the DefaultValue set before its Merge.
      _type_column = _aux_dt.Columns.Add("Type", typeof(System.Int32));
      _aux_dt.Columns.Add(COLUMN_ID, typeof(System.Int64));
      _aux_dt.Columns.Add(COLUMN_NAME, typeof(System.String));

      try
      {
        _type_column.DefaultValue = GROUP_ELEMENT_TYPE.GROUP;
        // Merge adds the source rows, and the missing Type column of each row takes the current
        // DefaultValue. The default must be set before each Merge call. The venue tables exist
        // only when venues are enabled, so they are merged only then.
        _aux_dt.Merge(m_group);

        _type_column.DefaultValue = GROUP_ELEMENT_TYPE.PROVIDER;
        _aux_dt.Merge(m_provider);

        _type_column.DefaultValue = GROUP_ELEMENT_TYPE.ZONE;
        _aux_dt.Merge(m_zone);

        _type_column.DefaultValue = GROUP_ELEMENT_TYPE.AREA;
        _aux_dt.Merge(m_area);

        _type_column.DefaultValue = GROUP_ELEMENT_TYPE.BANK;
        _aux_dt.Merge(m_bank);

        _type_column.DefaultValue = GROUP_ELEMENT_TYPE.TERMINAL;
        _aux_dt.Merge(m_terminal);

        if (WELVOLIA.CommonA.Misc.IsVenueEnabled())
        {
          _type_column.DefaultValue = GROUP_ELEMENT_TYPE.WAREHOUSE;
          _aux_dt.Merge(m_warehouse_items);

          _type_column.DefaultValue = GROUP_ELEMENT_TYPE.GAMING_HALL;
          _aux_dt.Merge(m_gaming_hall_items);

          _type_column.DefaultValue = GROUP_ELEMENT_TYPE.CEMETERY;
          _aux_dt.Merge(m_cemetery_items);

          _type_column.DefaultValue = GROUP_ELEMENT_TYPE.VENUE;
          _aux_dt.Merge(m_venue);
        }

        _type_column.DefaultValue = GROUP_ELEMENT_TYPE.GAMING_TABLES;
        _aux_dt.Merge(m_gaming_table);

        _type_column.DefaultValue = GROUP_ELEMENT_TYPE.GAMING_TABLES_DETAIL;
        _aux_dt.Merge(m_gaming_table_detail);

        // Get string list
        foreach (DataRow _row in _aux_dt.Select("", "Type,Id,Name"))
        {
          // Rows sort by the numeric value of their GROUP_ELEMENT_TYPE, then Id, then Name, not by
          // merge order. A type missing from TypeList throws KeyNotFoundException; that, or any
          // failure in the merges, lands in the empty catch below, and the lines built so far are
          // returned.
          _rows.Add(TypeList[(GROUP_ELEMENT_TYPE)_row["Type"]] + (string)_row[COLUMN_NAME]);
        }
      }
      catch { }

      return _rows;
    }

    public void AddElement(String ElementName, Int32 ElementId, Int32 ParentElementId, Int32 VenueId, GROUP_ELEMENT_TYPE Type)
    {
      // In All mode nothing is stored, since everything is selected anyway; set the mode first,
      // then add elements.
      if (ListType == TerminalListType.All)
      {
        return;
      }

      // Duplicates are detected by Id within the type's table only; the name is not compared, so a
      // second add with the same Id and a new name keeps the old name.
      if (SeekByType(ElementId, Type) != null)
      {
        return;
      }

      DataRow _dr;
      DataTable _dt;

      _dt = GetElementsList(Type);
      if (_dt != null)
      {
        // Only Name and Id are written; ParentElementId and VenueId are not stored, so in the
        // venue tables ParentId and VenueId stay null. An unknown type, or a venue type with
        // venues disabled, adds nothing.
        _dr = _dt.NewRow();
        _dr[0] = ElementName;
        _dr[1] = ElementId;

        _dt.Rows.Add(_dr);
      }

    } // AddElement

    // Remove the element (Type) into the TerminalList
    public void RemoveElement(int Element, int ParentElementId, GROUP_ELEMENT_TYPE Type)
    {
      DataRow row;
      DataTable dt;

      // Lookup is by Id only: the tables are keyed on Id alone and ParentElementId takes no part
      // in the match, so any row with that Id in the type's table is removed.
      row = SeekByType(Element, ParentElementId, Type);

      if (row == null)    // doesn't exist
      {
        return;
      }

      // Delete removes an Added row at once but only marks any other row as Deleted; the
      // AcceptChanges below commits that, and also commits any other pending change in the same
      // table.
      row.Delete();

      dt = GetElementsList(Type);
      if (dt != null)
      {
        // remove rows
        dt.AcceptChanges();
      }
    }//RemoveElement

    /// <summary>
    /// Empties every element table but not the mode row; the venue tables are touched only when
    /// venues are enabled, since otherwise they were never created.
    /// </summary>
    public void CleanList()
    {
      m_group.Clear();
      m_provider.Clear();
      m_zone.Clear();
      m_area.Clear();
      m_bank.Clear();
      m_terminal.Clear();
      m_gaming_table.Clear();
      m_gaming_table_detail.Clear();

      if (WELVOLIA.CommonA.Misc.IsVenueEnabled())
      {
        m_warehouse_items.Clear();
        m_gaming_hall_items.Clear();
        m_cemetery_items.Clear();
        m_venue.Clear();
      }

    }//CleanList

    // Check if the Element (Type) is in the TerminalList. If the list is empty or ListType is all return ok
    public Boolean Contains(int ElementId, int ParentElementId, GROUP_ELEMENT_TYPE Type)
    {
      // OnlyEGMs, OnlyGTs and any other value fall to default and return false. With Listed, an
      // empty table means nothing matches; with NotListed, it means everything does.
      switch (ListType)
      {
        case TerminalListType.All:
          return true;

        // Check the contents of lis depending the ListType  
        case TerminalListType.Listed:
          return SeekByType(ElementId, ParentElementId, Type) != null;

        case TerminalListType.NotListed:
          return SeekByType(ElementId, ParentElementId, Type) == null;

        default:
          return false;

      }//switch
    }//Contains

    // Check if the list has terminals, providers, area, or banks
    public Boolean ExistsElements(GROUP_ELEMENT_TYPE Type)
    {
      DataTable dt;

      // Get table list for the selected Type
      dt = GetElementsList(Type);
      // A null table comes from an unknown type or from a venue type while venues are disabled.
      if (dt == null)
      {
        return false;
      }

      if (dt.Rows.Count == 0)
      {
        return false;
      }

      return true;
    }//ExistsElements

    // Get a DataTable with the elements given type list
    public DataTable GetElementsList(GROUP_ELEMENT_TYPE Type)
    {
      // Return the table list for the selected Type
      switch (Type)
      {
        // Each type maps to exactly one field; the venue-related fields may be null, so callers
        // that use the result directly must handle null.
        case GROUP_ELEMENT_TYPE.GROUP:
          return m_group;

        case GROUP_ELEMENT_TYPE.PROVIDER:
          return m_provider;

        case GROUP_ELEMENT_TYPE.ZONE:
          return m_zone;

        case GROUP_ELEMENT_TYPE.AREA:
          return m_area;

        case GROUP_ELEMENT_TYPE.BANK:
          return m_bank;

        case GROUP_ELEMENT_TYPE.TERMINAL:
          return m_terminal;

        case GROUP_ELEMENT_TYPE.WAREHOUSE:
          return m_warehouse_items;

        case GROUP_ELEMENT_TYPE.GAMING_HALL:
          return m_gaming_hall_items;

        case GROUP_ELEMENT_TYPE.CEMETERY:
          return m_cemetery_items;

        case GROUP_ELEMENT_TYPE.VENUE:
          return m_venue;

        case GROUP_ELEMENT_TYPE.GAMING_TABLES:
          return m_gaming_table;

        case GROUP_ELEMENT_TYPE.GAMING_TABLES_DETAIL:
          return m_gaming_table_detail;

        default:
          return null;
      }//switch
    }//GetElementsList

    // PURPOSE: Returns a string with the XML representation of the terminals/providers in the TerminalList
    public String ToXml()
    {
      // A stored null reads back through FromXml as All, and Equals treats any two All lists as
      // equal, since both give null.
      if (ListType == TerminalListType.All)
      {
        return null;
      }

      // IgnoreSchema writes the rows only; FromXml relies on the tables already built by Init to
      // give them their columns and types.
      return DataSetToXml(m_ds, XmlWriteMode.IgnoreSchema);

    }//ToXml

    // PURPOSE: Returns a string with the XML representation of the whole TerminalList
    public String ToXmlWithAll()
    {
      // Writes the same XML as ToXml, but also in All mode, where ToXml returns null.
      return DataSetToXml(m_ds, XmlWriteMode.IgnoreSchema);
    }//ToXml

    // PURPOSE: Returns the mode of TerminalList (All, Listed, NotListed, OnlyEGMs, OnlyGTs)
    public TerminalListType GetSelectionType()
    {
      return (TerminalListType)m_type.Rows[0][0];
    }//GetSelectionType


    // PURPOSE: Load the xml in the DataTables and DataSet
    //
    //  PARAMS:
    //      - INPUT: 
    //          - Xml: string with xml content
    // 
    public void FromXml(String Xml)
    {
      DataRow[] _rows;
      DataRow[] _row_empty;
      int _provider_id;

      // Null or empty text, which ToXml produces for All, resets the list to All through the
      // ListType setter, which also empties all tables.
      if (String.IsNullOrEmpty(Xml))
      {
        ListType = TerminalListType.All;

        return;
      }

      // Plain text search made before any parsing: a Type element of 3 or 4 anywhere in the text
      // selects OnlyEGMs or OnlyGTs, and every element row in the XML is ignored.
      if (Xml.Contains("<Type>3</Type>"))
      {
        ListType = TerminalListType.OnlyEGMs;

        return;
      }

      if (Xml.Contains("<Type>4</Type>"))
      {
        ListType = TerminalListType.OnlyGTs;

        return;
      }

      // Clear tables
      m_type.Clear();
      // The mode row was just removed and ReadXml refills it from the text, so the XML must carry
      // its ListType row, or later reads of Rows[0][0] find none.
      CleanList();
      // With IgnoreSchema only data matching tables and columns defined by Init is loaded; venue
      // rows are dropped when venues are disabled, since those tables are not in the DataSet.
      DataSetFromXml(m_ds, Xml, XmlReadMode.IgnoreSchema);

      //
      // Correct providers Ids if not correct
      //

      _rows = m_provider.Select("Id < 0");
      // A negative Id marks a provider row whose Id was absent and came from the negative
      // auto-increment in Init, or was written as negative in the XML; these rows are resolved by
      // name below.
      if (_rows == null || _rows.Length == 0)
      {
        // Nothing to do
        return;
      }

      // One database transaction serves every name lookup in the loop.
      using (DB_TRX _db_trx = new DB_TRX())
      {
        foreach (DataRow _row in _rows)
        {
          // A name that GetProviderId does not resolve drops the row.
          if (!Groups.GetProviderId((String)_row[COLUMN_NAME], out _provider_id, _db_trx.SqlTransaction))
          {
            _row.Delete();

            continue;
          }

          // If the provider id exists, remove the entry simply.
          _row_empty = m_provider.Select("Id=" + _provider_id.ToString());

          // Worked case: rows (A, -1) and (A, -2), with A resolving to 12 and no row 12 yet. The
          // first row gets Id 12; the second then finds row 12 and is deleted, so the provider is
          // kept once. Checking before assigning keeps the primary key from clashing.
          if (_row_empty == null || _row_empty.Length == 0)
          {
            _row[COLUMN_ID] = _provider_id;
          }
          else
          {
            _row.Delete();
          }
        }
      }
      // Commits the deletions and Id changes made above; it is reached only when some provider had
      // a negative Id.
      m_provider.AcceptChanges();
    }//FromXml

    #endregion // Public

    #region Private

    // Initialize the DataTables and DataSet
    private void Init()
    {
      DataRow _dr;

      //
      // Create datatables and add to Data Set
      //

      // Create the DataSet
      m_ds = new DataSet("ProviderList");

      // Create the DataTable that indicates the kind of list
      m_type = new DataTable("ListType");
      TerminalListType tlt_type;
      tlt_type = TerminalListType.All;
      // The Type column is typed as TerminalListType itself, which is why readers cast Rows[0][0]
      // straight to the enum.
      m_type.Columns.Add("Type", tlt_type.GetType());
      _dr = m_type.NewRow();
      _dr[0] = TerminalListType.All;
      m_type.Rows.Add(_dr);

      // providers
      m_provider = new DataTable("Provider");
      m_provider.Columns.Add(COLUMN_NAME, System.Type.GetType("System.String"));
      DataColumn dc = m_provider.Columns.Add(COLUMN_ID, System.Type.GetType("System.Int64"));
      // Only providers get an auto-increment Id, counting down from -1, so rows created without an
      // Id never take a non-negative value and FromXml can find them by sign.
      dc.AutoIncrement = true;
      dc.AutoIncrementSeed = -1;
      dc.AutoIncrementStep = -1;
      // Columns[1] is Id; every table is keyed on Id alone, which is what the Find calls in
      // SeekByType depend on.
      m_provider.PrimaryKey = new DataColumn[] { m_provider.Columns[1] };

      // terminals
      m_terminal = new DataTable("Terminal");
      m_terminal.Columns.Add(COLUMN_NAME, System.Type.GetType("System.String"));
      m_terminal.Columns.Add(COLUMN_ID, System.Type.GetType("System.Int64"));
      m_terminal.PrimaryKey = new DataColumn[] { m_terminal.Columns[1] };
      // zone
      m_zone = new DataTable("Zone");
      m_zone.Columns.Add(COLUMN_NAME, System.Type.GetType("System.String"));
      m_zone.Columns.Add(COLUMN_ID, System.Type.GetType("System.Int64"));
      m_zone.PrimaryKey = new DataColumn[] { m_zone.Columns[1] };

      // area
      m_area = new DataTable("Area");
      m_area.Columns.Add(COLUMN_NAME, System.Type.GetType("System.String"));
      m_area.Columns.Add(COLUMN_ID, System.Type.GetType("System.Int64"));
      m_area.PrimaryKey = new DataColumn[] { m_area.Columns[1] };

      // banks
      m_bank = new DataTable("Bank");
      m_bank.Columns.Add(COLUMN_NAME, System.Type.GetType("System.String"));
      m_bank.Columns.Add(COLUMN_ID, System.Type.GetType("System.Int64"));
      m_bank.PrimaryKey = new DataColumn[] { m_bank.Columns[1] };

      // group
      m_group = new DataTable("Group");
      m_group.Columns.Add(COLUMN_NAME, System.Type.GetType("System.String"));
      m_group.Columns.Add(COLUMN_ID, System.Type.GetType("System.Int64"));
      m_group.PrimaryKey = new DataColumn[] { m_group.Columns[1] };

      //gaming_table
      m_gaming_table = new DataTable("GamingTables");
      m_gaming_table.Columns.Add(COLUMN_NAME, System.Type.GetType("System.String"));
      m_gaming_table.Columns.Add(COLUMN_ID, System.Type.GetType("System.Int64"));
      m_gaming_table.PrimaryKey = new DataColumn[] { m_gaming_table.Columns[1] };

      //gaming_table_detail
      m_gaming_table_detail = new DataTable("GamingTablesDetail");
      m_gaming_table_detail.Columns.Add(COLUMN_NAME, System.Type.GetType("System.String"));
      m_gaming_table_detail.Columns.Add(COLUMN_ID, System.Type.GetType("System.Int64"));
      m_gaming_table_detail.PrimaryKey = new DataColumn[] { m_gaming_table_detail.Columns[1] };

      // The four venue tables add ParentId and VenueId columns, but their key is still Id alone.
      if (WELVOLIA.CommonA.Misc.IsVenueEnabled())
      {
        // Warehouse
        m_warehouse_items = new DataTable("Warehouse");
        m_warehouse_items.Columns.Add(COLUMN_NAME, System.Type.GetType("System.String"));
        m_warehouse_items.Columns.Add(COLUMN_ID, System.Type.GetType("System.Int64"));
        m_warehouse_items.Columns.Add(COLUMN_PARENT_ID, System.Type.GetType("System.Int64"));
        m_warehouse_items.Columns.Add(COLUMN_VENUE_ID, System.Type.GetType("System.Int64"));
        m_warehouse_items.PrimaryKey = new DataColumn[] { m_warehouse_items.Columns[1] };

        // Gaming hall
        m_gaming_hall_items = new DataTable("GamingHall");
        m_gaming_hall_items.Columns.Add(COLUMN_NAME, System.Type.GetType("System.String"));
        m_gaming_hall_items.Columns.Add(COLUMN_ID, System.Type.GetType("System.Int64"));
        m_gaming_hall_items.Columns.Add(COLUMN_PARENT_ID, System.Type.GetType("System.Int64"));
        m_gaming_hall_items.Columns.Add(COLUMN_VENUE_ID, System.Type.GetType("System.Int64"));
        m_gaming_hall_items.PrimaryKey = new DataColumn[] { m_gaming_hall_items.Columns[1] };

        // Cemetery
        m_cemetery_items = new DataTable("Cemetery");
        m_cemetery_items.Columns.Add(COLUMN_NAME, System.Type.GetType("System.String"));
        m_cemetery_items.Columns.Add(COLUMN_ID, System.Type.GetType("System.Int64"));
        m_cemetery_items.Columns.Add(COLUMN_PARENT_ID, System.Type.GetType("System.Int64"));
        m_cemetery_items.Columns.Add(COLUMN_VENUE_ID, System.Type.GetType("System.Int64"));
        m_cemetery_items.PrimaryKey = new DataColumn[] { m_cemetery_items.Columns[1] };

        // Venue
        m_venue = new DataTable("Venue");
        m_venue.Columns.Add(COLUMN_NAME, System.Type.GetType("System.String"));
        m_venue.Columns.Add(COLUMN_ID, System.Type.GetType("System.Int64"));
        m_venue.Columns.Add(COLUMN_PARENT_ID, System.Type.GetType("System.Int64"));
        m_venue.Columns.Add(COLUMN_VENUE_ID, System.Type.GetType("System.Int64"));
        m_venue.PrimaryKey = new DataColumn[] { m_venue.Columns[1] };
      }

      // Add tables to dataSet
      m_ds.Tables.Add(m_type);
      // The DataSet and table names (ProviderList, ListType, Provider, Terminal and so on) become
      // the XML element names, so renaming one changes the stored format that FromXml reads.
      m_ds.Tables.Add(m_provider);
      m_ds.Tables.Add(m_terminal);
      m_ds.Tables.Add(m_zone);
      m_ds.Tables.Add(m_area);
      m_ds.Tables.Add(m_bank);
      m_ds.Tables.Add(m_group);

      // Venue tables join the DataSet only when they were created, so their rows appear in ToXml
      // only then.
      if (WELVOLIA.CommonA.Misc.IsVenueEnabled())
      {
        // Warehouse
        m_ds.Tables.Add(m_warehouse_items);
        m_ds.Tables.Add(m_venue);
        m_ds.Tables.Add(m_gaming_hall_items);
        m_ds.Tables.Add(m_cemetery_items);
      }

      m_ds.Tables.Add(m_gaming_table);
      m_ds.Tables.Add(m_gaming_table_detail);

    }//Init
    
    // Search by Id the rows in the table list to add, remove, etc. keeping in mind the type and parent id
    private DataRow SeekByType(int ElementId, int ParentElementId, GROUP_ELEMENT_TYPE Type)
    {
      DataTable dt;

      dt = GetElementsList(Type);
      if (dt == null)
      {
        return null;
      }

      // Every primary key is Id alone.
      Object[] key = { ElementId };

      // Find returns null when no row has that Id; ParentElementId plays no part in the match.
      return dt.Rows.Find(key);
    }//SeekByType

    // Search by Id the rows in the table list to add, remove, etc. keeping in mind the type
    private DataRow SeekByType(int ElementId, GROUP_ELEMENT_TYPE Type)
    {
      DataTable dt;

      dt = GetElementsList(Type);
      if (dt == null)
      {
        return null;
      }

      Object[] key = { ElementId };

      // Returns null for an unknown type, for a venue type with venues disabled, or when the Id is
      // absent.
      return dt.Rows.Find(key);

    }//SeekByType

    // Transform the dataSet in Xml string
    public String DataSetToXml(DataSet DataSet, XmlWriteMode WriteMode)
    {
      String _xml;

      _xml = "";

      // Write the dataset in Xml string
      using (StringWriter _string_writer = new StringWriter())
      {
        // WriteXml writes one document whose root element is the DataSet name, ProviderList for
        // this class.
        DataSet.WriteXml(_string_writer, WriteMode);
        _xml = _string_writer.ToString();
      }

      return _xml;
    }//DataSetToXml 

    // Read the xml from Xml string
    private void DataSetFromXml(DataSet DataSet, String Xml, XmlReadMode ReadMode)
    {
      XmlReaderSettings _settings;

      _settings = new XmlReaderSettings();
      // DTDs are refused, with an XmlException thrown if one appears, and with no resolver no
      // external resource is fetched while reading.
      _settings.DtdProcessing = DtdProcessing.Prohibit;
      _settings.XmlResolver = null;

      // Read the dataset from Xml string
      using (StringReader _string_reader = new StringReader(Xml))
      {
        using (XmlReader _xml_reader = XmlReader.Create(_string_reader, _settings))
        {
          DataSet.ReadXml(_xml_reader, ReadMode);
        }
      }
    }//DataSetFromXml

    /// <summary>
    /// Indicates if the Equipment or Virtual terminal is included in the TerminalList
    /// </summary>
    public Boolean IsTerminalIncluded(Int32 terminalId, TerminalTypes terminalType)
    {
      String _from;
      StringBuilder _sql_from;
      StringBuilder _sql_where;

      // Stays false on any error: exceptions are logged and the method falls through to return it.
      Boolean _is_included = false;

      try
      {
        _sql_from = new StringBuilder();
        _sql_where = new StringBuilder();

        // Banks and areas are inner-joined, so a terminal without a bank, or whose bank has no
        // area, never matches; the left join keeps terminals that belong to no group.
        _sql_from.AppendLine("  SELECT   TE.TE_TERMINAL_ID                                                       ");
        _sql_from.AppendLine("  FROM   TERMINALS AS TE                                                           ");
        _sql_from.AppendLine("    LEFT JOIN   TERMINAL_GROUPS AS TG ON TG.TG_TERMINAL_ID = TE.TE_TERMINAL_ID     ");
        _sql_from.AppendLine("    INNER JOIN   BANKS AS BK ON BK.BK_BANK_ID = TE.TE_BANK_ID                      ");
        _sql_from.AppendLine("    INNER JOIN   AREAS AS AR ON AR.AR_AREA_ID = BK.BK_AREA_ID                      ");
        _sql_from.AppendLine("  WHERE 1=1                                                                        ");

        // Each non-empty list adds an IN filter, joined by OR: a terminal under any listed element
        // matches. GenerateElementsIn closes the parenthesis of the IN.
        if (GetElementsList(GROUP_ELEMENT_TYPE.PROVIDER).Rows.Count > 0)
        {
          _sql_where.AppendLine(String.Format("  OR TE.TE_PROV_ID IN ({0}  ", GenerateElementsIn(GROUP_ELEMENT_TYPE.PROVIDER)));
        }

        if (GetElementsList(GROUP_ELEMENT_TYPE.BANK).Rows.Count > 0)
        {
          _sql_where.AppendLine(String.Format("  OR TE.TE_BANK_ID IN ({0}  ", GenerateElementsIn(GROUP_ELEMENT_TYPE.BANK)));
        }

        if (GetElementsList(GROUP_ELEMENT_TYPE.AREA).Rows.Count > 0)
        {
          _sql_where.AppendLine(String.Format("  OR BK.BK_AREA_ID IN ({0}  ", GenerateElementsIn(GROUP_ELEMENT_TYPE.AREA)));
        }

        if (GetElementsList(GROUP_ELEMENT_TYPE.ZONE).Rows.Count > 0)
        {
          // The zone filter compares the zone Ids against the area's AR_SMOKING column.
          _sql_where.AppendLine(String.Format("  OR AR.AR_SMOKING IN ({0}  ", GenerateElementsIn(GROUP_ELEMENT_TYPE.ZONE)));
        }

        if (GetElementsList(GROUP_ELEMENT_TYPE.GROUP).Rows.Count > 0)
        {
          _sql_where.AppendLine(String.Format("  OR TG.TG_ELEMENT_ID IN ({0}  ", GenerateElementsIn(GROUP_ELEMENT_TYPE.GROUP)));
        }

        // Worked case: providers 5 and 7 and bank 2 give AND (1 = 0 OR TE.TE_PROV_ID IN (5,7) OR
        // TE.TE_BANK_ID IN (2) ). With no elements the block is skipped and only the fixed
        // conditions below apply. The mode in ListType is not consulted, and terminal and gaming
        // table lists are not part of the filter.
        if (!String.IsNullOrEmpty(_sql_where.ToString()))
        {
          _sql_from.AppendLine(String.Format("  AND (1 = 0 {0})", _sql_where.ToString()));
        }

        _sql_from.AppendLine("        AND   TE_TYPE = 1                                                     ");
        _sql_from.AppendLine("        AND   ISNULL(TE_SERVER_ID, 0) =  0                                    ");
        _sql_from.AppendLine("        AND   TE_BLOCKED = 0                                                  ");
        _sql_from.AppendLine("        AND   TE_TERMINAL_TYPE = @pTerminalType                               ");
        // The fixed conditions narrow the query to the one requested terminal, so a single
        // returned row means it is included.
        _sql_from.AppendLine("        AND   TE_TERMINAL_ID = @pTerminalId                                   ");

        _from = _sql_from.ToString();

        using (DB_TRX _db_trx = new DB_TRX())
        {
          using (SqlCommand _cmd = new SqlCommand(_from, _db_trx.SqlTransaction.Connection, _db_trx.SqlTransaction))
          {
            _cmd.Parameters.Add("@pTerminalType", SqlDbType.Int).Value = (Int32)terminalType;
            _cmd.Parameters.Add("@pTerminalId", SqlDbType.Int).Value = terminalId;            

            using (SqlDataReader _reader = _cmd.ExecuteReader())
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

      return _is_included;
    }

    public string GenerateElementsIn(GROUP_ELEMENT_TYPE groupElement)
    {
      string _sql;

      _sql = string.Empty;

      foreach (DataRow _row in GetElementsList(groupElement).Rows)
      {
        // Ids are written into the SQL text, each followed by a comma; the last comma is then
        // replaced by the closing parenthesis, e.g. rows 5 and 7 give "5,7)".
        _sql += _row[COLUMN_ID] + ",";
      }
      // Requires at least one row: with none, _sql is empty and Substring gets length -1, which
      // throws; IsTerminalIncluded calls this only after checking Rows.Count.
      _sql = _sql.Substring(0, _sql.Length - 1);
      _sql += ")";

      return _sql;
    }

    public Boolean IsGameGatewayTerminalEnabled(Int32 TerminalId)
    {
      String _select;
      StringBuilder _sql_select;

      try
      {
        _sql_select = new StringBuilder();

        // True when the terminal has any TERMINAL_GROUPS row whose element type is VENUE; the
        // list's own contents are not used, and errors are logged and give false.
        _sql_select.AppendLine(" SELECT   TG_TERMINAL_ID                  ");
        _sql_select.AppendLine("   FROM   TERMINAL_GROUPS                 ");
        _sql_select.AppendLine("  WHERE   TG_ELEMENT_TYPE = @pElementType ");
        _sql_select.AppendLine("    AND   TG_TERMINAL_ID  = @pTerminalId  ");

        _select = _sql_select.ToString();

        using (DB_TRX _db_trx = new DB_TRX())
        {
          using (SqlCommand _cmd = new SqlCommand(_select, _db_trx.SqlTransaction.Connection, _db_trx.SqlTransaction))
          {
            _cmd.Parameters.Add("@pElementType", SqlDbType.Int).Value = (Int32)GROUP_ELEMENT_TYPE.VENUE;
            _cmd.Parameters.Add("@pTerminalId", SqlDbType.Int).Value = TerminalId;

            using (SqlDataReader _reader = _cmd.ExecuteReader())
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
    } // IsGameGatewayTerminalEnabled

    public bool Equals(TerminalList terminalList)
    {
      bool _equals = false;
      try
      {
        // Compares the ToXml text, so the mode and every row, in row order, must match; two All
        // lists both give null and compare equal. A null argument throws inside the try and yields
        // false after logging.
        _equals = this.ToXml() == terminalList.ToXml();
      }
      catch (Exception ex)
      {
        _equals = false;
        Log.Exception(ex);
      }
      return _equals;
    }
    #endregion // Private
  }//TerminalList
}//WELVOLIA.Common
