/*
 * Keeps a selection of terminal-grouping elements in one DataTable per element kind: groups,
 * providers, zones, areas, banks and terminals, plus warehouse, gaming hall, cemetery and venue
 * items when Misc.IsVenueEnabled() is true at construction. A one-row table beside them holds the
 * list mode. Callers add and remove elements by id and kind, and Contains answers membership by
 * that mode: All matches everything, Listed matches stored elements, NotListed matches elements
 * not stored. All tables share one DataSet, so the selection round-trips through ToXml and FromXml
 * as schema-less XML. FromXml resolves providers without a real id by name through a database
 * lookup, and the audit methods turn the same tables into readable text.
 */
using System;
using System.Data;
using System.Xml;
using System.Xml.Schema;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Data.SqlClient;

namespace WELVOLIA.Common
{
  public class TerminalList
  {
    //-------------------------
    #region Members

    private DataTable m_type;
    /// <summary>
    /// Provider rows; its Id column counts down from -1 (see Init), so a row created without an
    /// explicit id gets a negative one.
    /// </summary>
    private DataTable m_provider;
    private DataTable m_zone;
    private DataTable m_area;
    private DataTable m_bank;
    private DataTable m_terminal;
    private DataTable m_group;
    /// <summary>
    /// Venue-related tables; Init creates them only when Misc.IsVenueEnabled() returns true,
    /// otherwise they stay null.
    /// </summary>
    private DataTable m_warehouse_items;
    private DataTable m_gaming_hall_items;
    private DataTable m_cemetery_items;
    private DataTable m_venue;
    /// <summary>
    /// Holds the mode table and every element table; its table names become the XML element names
    /// that ToXml writes and FromXml reads.
    /// </summary>
    private DataSet m_ds;

    /// <summary>
    /// Column names shared by the element tables; Name is always column 0 and Id column 1, which
    /// AddElement and AuditStringList rely on by index.
    /// </summary>
    public const string COLUMN_ID = "Id";
    public const string COLUMN_NAME = "Name";
    public const string COLUMN_PARENT_ID = "ParentId";
    /// <summary>
    /// ParentId and VenueId exist only in the four venue tables.
    /// </summary>
    public const string COLUMN_VENUE_ID = "VenueId";

    #endregion Members

    //-------------------------
    #region Constructors

    /// <summary>
    /// Constructor definition without parameters
    /// </summary>
    public TerminalList()
    {
      // Init must run before any other member, since every method reads m_type.Rows[0] or one of
      // the element tables.
      Init();
    } // TerminalList

    #endregion Constructors

    //-------------------------
    #region Public properties

    public enum TerminalListType
    {
      /// <summary>
      /// Stored in row 0 of m_type; All means no filtering, Listed an include list, NotListed an
      /// exclude list.
      /// </summary>
      All = 0,
      Listed = 1,
      NotListed = 2,
    };

    /// <summary>
    /// Stores the mode from an int without clearing the element tables, unlike the ListType setter;
    /// an int outside 0..2 is stored as is, after which AuditString throws and Contains returns
    /// false.
    /// </summary>
    public void SetListType(int Type)
    {
      m_type.Rows[0][0] = (TerminalListType)Type;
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

        // Changing the mode through the property discards the current selection, so elements
        // chosen for an include list never carry over into an exclude list.
        CleanList();
      }
    }

    #endregion Public properties

    //-------------------------
    #region Public methods

    public string AuditString(string All, string Listed, string Excluded, string None)
    {
      string _elements;
      // For Listed with a group "north" and a terminal "t1" stored, the result is the Listed text
      // followed by ": NORTH, T1"; for All only the All text is returned and no table is read.
      switch ((TerminalListType)m_type.Rows[0][0])
      {

        case TerminalListType.All:
          return All;


        case TerminalListType.Listed:
          _elements = Listed;

          break;


        case TerminalListType.NotListed:
          _elements = Excluded;

          break;


        default:
          throw new Exception("Unknown TerminalListType: " + (int)m_type.Rows[0][0]);
      }

      StringBuilder _sb;


      _sb = new StringBuilder();
      // The order of these calls fixes the order of names in the text: groups, providers, zones,
      // areas, banks, terminals, then the venue tables.
      AuditStringList(m_group, _sb);
      AuditStringList(m_provider, _sb);
      AuditStringList(m_zone, _sb);
      AuditStringList(m_area, _sb);
      AuditStringList(m_bank, _sb);
      AuditStringList(m_terminal, _sb);
      if (Misc.IsVenueEnabled())
      {
        AuditStringList(m_warehouse_items, _sb);
        AuditStringList(m_gaming_hall_items, _sb);
        AuditStringList(m_cemetery_items, _sb);
        AuditStringList(m_venue, _sb);
      }

      // When no table holds a row, the None text replaces the list, giving the Excluded text, ": "
      // and then the None text.
      return _elements + ": " + (_sb.ToString() != string.Empty ? _sb.ToString() : None);
    } // AuditString

    /// <summary>
    /// Same mode-to-label choice as AuditString, but without any element names.
    /// </summary>
    public string AuditStringType(string All, string Listed, string Excluded)
    {
      string _elements;
      switch ((TerminalListType)m_type.Rows[0][0])
      {

        case TerminalListType.All:
          return All;

        case TerminalListType.Listed:
          _elements = Listed;

          break;


        case TerminalListType.NotListed:
          _elements = Excluded;

          break;


        default:
          throw new Exception("Unknown TerminalListType: " + (int)m_type.Rows[0][0]);
      }
      return _elements;
    } // AuditStringType

    /// <summary>
    /// Appends the uppercased Name (column 0) of every row. The separator depends on List already
    /// holding text, so successive calls sharing one builder produce a single comma-separated list,
    /// and a builder passed in non-empty gets ", " before the first new name.
    /// </summary>
    public void AuditStringList(DataTable Dt, StringBuilder List)
    {
      foreach (DataRow _row in Dt.Rows)
      {
        if (List.Length > 0)
        {
          List.Append(", ");
        }
        List.Append(((String)_row[0]).ToUpper());
      }
    } // AuditStringList

    /// <summary>
    /// Text for one element kind only: its uppercased names joined by ", ", or None when that table
    /// has no rows.
    /// </summary>
    public string AuditStringList(GROUP_ELEMENT_TYPE Type, string None)
    {
      DataTable dtEl;

      switch (Type)
      {
        case GROUP_ELEMENT_TYPE.GROUP:
          dtEl = m_group;
          break;
        case GROUP_ELEMENT_TYPE.PROV:
          dtEl = m_provider;
          break;
        case GROUP_ELEMENT_TYPE.ZONE:
          dtEl = m_zone;
          break;
        case GROUP_ELEMENT_TYPE.AREA:
          dtEl = m_area;
          break;
        case GROUP_ELEMENT_TYPE.BANK:
          dtEl = m_bank;
          break;
        case GROUP_ELEMENT_TYPE.TERM:
          dtEl = m_terminal;
          break;
        case GROUP_ELEMENT_TYPE.WARE:
          dtEl = m_warehouse_items;
          break;
        case GROUP_ELEMENT_TYPE.GAMINGHALL:
          dtEl = m_gaming_hall_items;
          break;
        case GROUP_ELEMENT_TYPE.CEMETERY:
          dtEl = m_cemetery_items;
          break;
        case GROUP_ELEMENT_TYPE.VENUE:
          dtEl = m_venue;
          break;
        default:
          dtEl = null;
          break;
      }
      StringBuilder _sb;
      _sb = new StringBuilder();
      AuditStringList(dtEl, _sb);
      if (_sb.ToString() == string.Empty)
      {
        return None;
      }
      return _sb.ToString();
    }  // AuditStringList

    /// <summary>
    /// Builds one entry per stored element, made of the TypeList prefix for its kind followed by
    /// its name as stored (not uppercased), sorted by kind, then Id, then Name.
    /// </summary>
    public List<string> AuditStringList(Dictionary<GROUP_ELEMENT_TYPE, string> TypeList)
    {
      List<string> _terminals = new List<string>();
      DataTable _all_ids = new DataTable();
      DataColumn _dc_type;

      // Type holds the element kind; the source tables have no such column, so it is filled from
      // DefaultValue during each merge below.
      _dc_type = _all_ids.Columns.Add("Type", System.Type.GetType("System.Int32"));
      _all_ids.Columns.Add(COLUMN_ID, System.Type.GetType("System.Int64"));
      _all_ids.Columns.Add(COLUMN_NAME, System.Type.GetType("System.String"));

      try
      {
        // Setting DefaultValue just before each Merge is what tags the incoming rows with that
        // kind, so every block must keep this assign-then-merge order.
        _dc_type.DefaultValue = GROUP_ELEMENT_TYPE.GROUP;
        _all_ids.Merge(m_group);

        _dc_type.DefaultValue = GROUP_ELEMENT_TYPE.PROV;
        _all_ids.Merge(m_provider);

        _dc_type.DefaultValue = GROUP_ELEMENT_TYPE.ZONE;
        _all_ids.Merge(m_zone);

        _dc_type.DefaultValue = GROUP_ELEMENT_TYPE.AREA;
        _all_ids.Merge(m_area);

        _dc_type.DefaultValue = GROUP_ELEMENT_TYPE.BANK;
        _all_ids.Merge(m_bank);

        _dc_type.DefaultValue = GROUP_ELEMENT_TYPE.TERM;
        _all_ids.Merge(m_terminal);

        if (Misc.IsVenueEnabled())
        {
          _dc_type.DefaultValue = GROUP_ELEMENT_TYPE.WARE;
          _all_ids.Merge(m_warehouse_items);

          _dc_type.DefaultValue = GROUP_ELEMENT_TYPE.GAMINGHALL;
          _all_ids.Merge(m_gaming_hall_items);

          _dc_type.DefaultValue = GROUP_ELEMENT_TYPE.CEMETERY;
          _all_ids.Merge(m_cemetery_items);

          _dc_type.DefaultValue = GROUP_ELEMENT_TYPE.VENUE;
          _all_ids.Merge(m_venue);
        }

        // An empty filter selects every row; sorting on Type first keeps the entries of one kind
        // together, ordered by Id within it.
        DataRow[] _find = _all_ids.Select("", "Type,Id,Name");
        foreach (DataRow _dr in _find)
        {
          // A kind missing from TypeList throws KeyNotFoundException, which the empty catch below
          // absorbs, so the caller then gets only the entries built before it.
          _terminals.Add(TypeList[(GROUP_ELEMENT_TYPE)_dr["Type"]] + (String)_dr[COLUMN_NAME]);
        }
      }
      catch
      {
        // DUMMY
      }

      return _terminals;
    }

    /// <summary>
    /// Stores Name and Id only; a second add of the same id and kind is ignored, and in All mode
    /// nothing is stored at all since every element already matches.
    /// </summary>
    public void AddElement(String ElementName, int ElementId, int ParentElementId, int VenueId, GROUP_ELEMENT_TYPE Type)
    {
      DataRow _row;
      DataTable _dt;

      // For compatibility with bug in versions 1.0.0.0 through 1.0.0.3, 1.0.2.x and 1.0.4.x
      if ((TerminalListType)m_type.Rows[0][0] == TerminalListType.All)
      {
        return;
      }

      // Lookup on the primary key (Id) of the kind's table; finding a row means the element is
      // already present.
      if (SeekByType(ElementId, Type) != null)
      {
        return;
      }

      switch (Type)
      {
        case GROUP_ELEMENT_TYPE.GROUP:
          _dt = m_group;
          break;
        case GROUP_ELEMENT_TYPE.PROV:
          _dt = m_provider;
          break;
        case GROUP_ELEMENT_TYPE.ZONE:
          _dt = m_zone;
          break;
        case GROUP_ELEMENT_TYPE.AREA:
          _dt = m_area;
          break;
        case GROUP_ELEMENT_TYPE.BANK:
          _dt = m_bank;
          break;
        case GROUP_ELEMENT_TYPE.TERM:
          _dt = m_terminal;
          break;
        case GROUP_ELEMENT_TYPE.WARE:
          _dt = m_warehouse_items;
          break;
        case GROUP_ELEMENT_TYPE.GAMINGHALL:
          _dt = m_gaming_hall_items;
          break;
        case GROUP_ELEMENT_TYPE.CEMETERY:
          _dt = m_cemetery_items;
          break;
        case GROUP_ELEMENT_TYPE.VENUE:
          _dt = m_venue;
          break;
        default:
          _dt = null;
          break;
      }

      if (_dt != null)
      {
        // On the provider table the explicit Id overrides the auto-increment value, so ids added
        // here keep their real value; venue tables leave ParentId and VenueId as DBNull.
        _row = _dt.NewRow();
        _row[0] = ElementName;
        _row[1] = ElementId;

        _dt.Rows.Add(_row);
      }
    } // AddElement

    /// <summary>
    /// Removes the element by id and kind; an element that is not stored is a no-op.
    /// </summary>
    public void RemoveElement(int Element, int ParentElementId, GROUP_ELEMENT_TYPE Type)
    {
      DataRow row;

      row = SeekByType(Element, ParentElementId, Type);
      if (row != null)
      {
        // A row in Unchanged state only becomes Deleted here and stays in Rows; AcceptChanges on
        // its table removes it, so ExistsElements sees the lower count and AuditStringList does
        // not read a deleted row's values, which would throw.
        row.Delete();
        switch (Type)
        {
          case GROUP_ELEMENT_TYPE.GROUP:
            m_group.AcceptChanges();
            break;
          case GROUP_ELEMENT_TYPE.PROV:
            m_provider.AcceptChanges();
            break;
          case GROUP_ELEMENT_TYPE.ZONE:
            m_zone.AcceptChanges();
            break;
          case GROUP_ELEMENT_TYPE.AREA:
            m_area.AcceptChanges();
            break;
          case GROUP_ELEMENT_TYPE.BANK:
            m_bank.AcceptChanges();
            break;
          case GROUP_ELEMENT_TYPE.TERM:
            m_terminal.AcceptChanges();
            break;
          case GROUP_ELEMENT_TYPE.WARE:
            m_warehouse_items.AcceptChanges();
            break;
          case GROUP_ELEMENT_TYPE.GAMINGHALL:
            m_gaming_hall_items.AcceptChanges();
            break;
          case GROUP_ELEMENT_TYPE.CEMETERY:
            m_cemetery_items.AcceptChanges();
            break;
          case GROUP_ELEMENT_TYPE.VENUE:
            m_venue.AcceptChanges();
            break;
        }
      }
    } // RemoveElement

    /// <summary>
    /// Empties every element table but leaves the mode row in m_type; venue tables are cleared only
    /// when venues are enabled, matching when Init creates them.
    /// </summary>
    public void CleanList()
    {
      m_group.Clear();
      m_provider.Clear();
      m_zone.Clear();
      m_area.Clear();
      m_bank.Clear();
      m_terminal.Clear();
      if(Misc.IsVenueEnabled())
      { 
        m_warehouse_items.Clear();
        m_gaming_hall_items.Clear();
        m_cemetery_items.Clear();
        m_venue.Clear(); 
      }
    } // CleanList

    /// <summary>
    /// All returns true without a lookup, Listed true when the id is stored, NotListed true when it
    /// is not. With NotListed and terminal 7 stored, terminal 7 gives false and terminal 8 gives
    /// true.
    /// </summary>
    public bool Contains(int ElementId, int ParentElementId, GROUP_ELEMENT_TYPE Type)
    {
      switch ((TerminalList.TerminalListType)m_type.Rows[0][0])
      {
        case TerminalListType.All:
          return true;

        case TerminalListType.Listed:
          return SeekByType(ElementId, ParentElementId, Type) != null;

        case TerminalListType.NotListed:
          return SeekByType(ElementId, ParentElementId, Type) == null;

        default:
          return false;
      }
    } // Contains

    /// <summary>
    /// True when the kind's table holds at least one row; an unknown kind gives false.
    /// </summary>
    public bool ExistsElements(GROUP_ELEMENT_TYPE Type)
    {
      switch (Type)
      {
        case GROUP_ELEMENT_TYPE.GROUP:
          return m_group.Rows.Count > 0;
        case GROUP_ELEMENT_TYPE.PROV:
          return m_provider.Rows.Count > 0;
        case GROUP_ELEMENT_TYPE.ZONE:
          return m_zone.Rows.Count > 0;
        case GROUP_ELEMENT_TYPE.AREA:
          return m_area.Rows.Count > 0;
        case GROUP_ELEMENT_TYPE.BANK:
          return m_bank.Rows.Count > 0;
        case GROUP_ELEMENT_TYPE.TERM:
          return m_terminal.Rows.Count > 0;
        case GROUP_ELEMENT_TYPE.WARE:
          return m_warehouse_items.Rows.Count > 0;
        case GROUP_ELEMENT_TYPE.GAMINGHALL:
          return m_gaming_hall_items.Rows.Count > 0;
        case GROUP_ELEMENT_TYPE.CEMETERY:
          return m_cemetery_items.Rows.Count > 0;
        case GROUP_ELEMENT_TYPE.VENUE:
          return m_venue.Rows.Count > 0;
        default:
          return false;
      }
    }

    /// <summary>
    /// Returns the table held by this list itself, so rows the caller adds or deletes change the
    /// selection; an unknown kind gives null.
    /// </summary>
    public DataTable GetElementsList(GROUP_ELEMENT_TYPE Type)
    {
      switch (Type)
      {
        case GROUP_ELEMENT_TYPE.GROUP:
          return m_group;
        case GROUP_ELEMENT_TYPE.PROV:
          return m_provider;
        case GROUP_ELEMENT_TYPE.ZONE:
          return m_zone;
        case GROUP_ELEMENT_TYPE.AREA:
          return m_area;
        case GROUP_ELEMENT_TYPE.BANK:
          return m_bank;
        case GROUP_ELEMENT_TYPE.TERM:
          return m_terminal;
        case GROUP_ELEMENT_TYPE.WARE:
          return m_warehouse_items;
        case GROUP_ELEMENT_TYPE.GAMINGHALL:
          return m_gaming_hall_items;
        case GROUP_ELEMENT_TYPE.CEMETERY:
          return m_cemetery_items;
        case GROUP_ELEMENT_TYPE.VENUE:
          return m_venue;
        default:
          return null;
      }
    }

    /// <summary>
    /// All mode yields null instead of XML, so two lists in All mode compare equal in Equals
    /// whatever their tables hold.
    /// </summary>
    public String ToXml()
    {
      // For compatibility with bug in versions 1.0.0.0 through 1.0.0.3, 1.0.2.x and 1.0.4.x
      if ((TerminalListType)m_type.Rows[0][0] == TerminalListType.All)
      {
        return null;
      }

      // IgnoreSchema writes only rows, the ListType row included, under the ProviderList root
      // element.
      return DataSetToXml(m_ds, XmlWriteMode.IgnoreSchema);
    } // ToXml

    /// <summary>
    /// Serializes regardless of mode, so an All list produces XML whose ListType row says All
    /// rather than null.
    /// </summary>
    public String ToXmlWithAll()
    {
      return DataSetToXml(m_ds, XmlWriteMode.IgnoreSchema);
    }

    /// <summary>
    /// Replaces the whole state from XML as written by ToXml; null or empty text means All with no
    /// elements.
    /// </summary>
    public void FromXml(String Xml)
    {
      DataRow[] rows;

      if (String.IsNullOrEmpty(Xml))
      {
        this.ListType = TerminalListType.All;

        return;
      }

      // The mode row is cleared so the ListType row from the XML becomes row 0 instead of being
      // appended after the old one.
      m_type.Clear();
      CleanList();
      // IgnoreSchema loads rows only into tables that already exist, matched by name; data for
      // other names is discarded, such as venue rows when venue tables were not created.
      DataSetFromXml(m_ds, Xml, XmlReadMode.IgnoreSchema);

      // Provider rows read without an Id receive -1, -2, ... from the auto-increment column; these
      // and any other negative ids are resolved by name below.
      rows = m_provider.Select("Id < 0");
      if (rows.Length > 0)
      {
        int _prov_id;
        using (DB_TRX _db_trx = new DB_TRX())
        {
          foreach (DataRow _dr in rows)
          {
            // One transaction serves all lookups; a name that is not found drops its row, and a
            // found one replaces the negative id with the id from the database.
            if (!Groups.GetProviderId((String)_dr[COLUMN_NAME], out _prov_id, _db_trx.SqlTransaction))
            {
              _dr.Delete();
            }
            else
            {
              _dr[COLUMN_ID] = _prov_id;
            }
          }
        }
        // Commits the deletions and id changes so that deleted rows leave Rows and the table holds
        // only resolved providers.
        m_provider.AcceptChanges();
      }
    } // FromXml

    /// <summary>
    /// Returns if the given TerminalId has GameGateway functionality enabled
    /// </summary>
    public bool IsGameGatewayTerminalEnabled(int TerminalId)
    {
      // Reads the database directly, independent of this list's tables: true when TERMINAL_GROUPS
      // has a row with the GAMEGATEWAY element type for TerminalId, false when none does or when
      // the query fails, in which case the exception is logged.
      try
      {
        StringBuilder _sb;

        _sb = new StringBuilder();

        _sb.AppendLine(" SELECT   TG_TERMINAL_ID                  ");
        _sb.AppendLine("   FROM   TERMINAL_GROUPS                 ");
        _sb.AppendLine("  WHERE   TG_ELEMENT_TYPE = @pElementType ");
        _sb.AppendLine("    AND   TG_TERMINAL_ID  = @pTerminalId  ");

        using (DB_TRX _db_trx = new DB_TRX())
        {
          using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), _db_trx.SqlTransaction.Connection, _db_trx.SqlTransaction))
          {
            _cmd.Parameters.Add("@pElementType", SqlDbType.Int).Value = (Int32)GROUP_ELEMENT_TYPE.GAMEGATEWAY;
            _cmd.Parameters.Add("@pTerminalId", SqlDbType.Int).Value = TerminalId;

            using (SqlDataReader _sql_reader = _cmd.ExecuteReader())
            {
              // One row is enough; the selected column value is never read.
              if (_sql_reader.Read())
              {
                return true;
              }
            }
          }
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    } // IsGameGatewayTerminalEnabled

    /// <summary>
    /// Compares the ToXml text of both lists, and rows are written in table order, so the same
    /// elements added in a different order compare unequal. A null argument throws inside the try,
    /// is logged and gives false.
    /// </summary>
    public bool Equals(TerminalList terminalList)
    {
      bool _bEqual = false;

      try
      {
        _bEqual = this.ToXml() == terminalList.ToXml() ? true : false;
      }
      catch (Exception _ex)
      {
        _bEqual = false;
        Log.Exception(_ex);
      }

      return _bEqual;
    } // Equals

    #endregion Public methods

    //-------------------------
    #region Private methods

    private void Init()
    {
      // Builds the schema: the mode row starting as All, then one table per kind keyed on Id
      // (column 1) so SeekByType can use Rows.Find.
      DataRow _row;
      TerminalListType _init_type;

      _init_type = TerminalListType.All;
      m_ds = new DataSet("ProviderList");

      m_type = new DataTable("ListType");
      // The column's type is the enum type, so row 0 holds a boxed TerminalListType that the
      // getters cast back directly.
      m_type.Columns.Add("Type", _init_type.GetType());
      _row = m_type.NewRow();
      _row[0] = TerminalListType.All;
      m_type.Rows.Add(_row);

      m_provider = new DataTable("Provider");
      m_provider.Columns.Add(COLUMN_NAME, System.Type.GetType("System.String"));
      DataColumn _column;
      // Progressive provider has -1 id.
      // We don't want collisions with Providers inserted by the enterprise link that may have 1, 2, 3... as primary key,
      // so we set -1 as base increment for provider ids
      _column = m_provider.Columns.Add(COLUMN_ID, System.Type.GetType("System.Int64"));
      _column.AutoIncrement = true;
      _column.AutoIncrementSeed = -1;
      _column.AutoIncrementStep = -1;
      // The primary key on Id is what Rows.Find searches in SeekByType, and every table below gets
      // the same key.
      m_provider.PrimaryKey = new DataColumn[] { m_provider.Columns[1] };

      m_terminal = new DataTable("Terminal");
      m_terminal.Columns.Add(COLUMN_NAME, System.Type.GetType("System.String"));
      m_terminal.Columns.Add(COLUMN_ID, System.Type.GetType("System.Int64"));
      m_terminal.PrimaryKey = new DataColumn[] { m_terminal.Columns[1] };

      m_zone = new DataTable("Zone");
      m_zone.Columns.Add(COLUMN_NAME, System.Type.GetType("System.String"));
      m_zone.Columns.Add(COLUMN_ID, System.Type.GetType("System.Int64"));
      m_zone.PrimaryKey = new DataColumn[] { m_zone.Columns[1] };

      m_area = new DataTable("Area");
      m_area.Columns.Add(COLUMN_NAME, System.Type.GetType("System.String"));
      m_area.Columns.Add(COLUMN_ID, System.Type.GetType("System.Int64"));
      m_area.PrimaryKey = new DataColumn[] { m_area.Columns[1] };

      m_bank = new DataTable("Bank");
      m_bank.Columns.Add(COLUMN_NAME, System.Type.GetType("System.String"));
      m_bank.Columns.Add(COLUMN_ID, System.Type.GetType("System.Int64"));
      m_bank.PrimaryKey = new DataColumn[] { m_bank.Columns[1] };

      // New "Group" type terminal
      m_group = new DataTable("Group");
      m_group.Columns.Add(COLUMN_NAME, System.Type.GetType("System.String"));
      m_group.Columns.Add(COLUMN_ID, System.Type.GetType("System.Int64"));
      m_group.PrimaryKey = new DataColumn[] { m_group.Columns[1] };

      // Venues
      if(Misc.IsVenueEnabled())
      { 
        // Venue tables also carry ParentId and VenueId columns, which AddElement never fills.
        m_warehouse_items = new DataTable("Warehouse");
        m_warehouse_items.Columns.Add(COLUMN_NAME, System.Type.GetType("System.String"));
        m_warehouse_items.Columns.Add(COLUMN_ID, System.Type.GetType("System.Int64"));
        m_warehouse_items.Columns.Add(COLUMN_PARENT_ID, System.Type.GetType("System.Int64"));
        m_warehouse_items.Columns.Add(COLUMN_VENUE_ID, System.Type.GetType("System.Int64"));        
        m_warehouse_items.PrimaryKey = new DataColumn[] { m_warehouse_items.Columns[1] };

        m_gaming_hall_items = new DataTable("GamingHall");
        m_gaming_hall_items.Columns.Add(COLUMN_NAME, System.Type.GetType("System.String"));
        m_gaming_hall_items.Columns.Add(COLUMN_ID, System.Type.GetType("System.Int64"));
        m_gaming_hall_items.Columns.Add(COLUMN_PARENT_ID, System.Type.GetType("System.Int64"));
        m_gaming_hall_items.Columns.Add(COLUMN_VENUE_ID, System.Type.GetType("System.Int64"));        
        m_gaming_hall_items.PrimaryKey = new DataColumn[] { m_gaming_hall_items.Columns[1] };

        m_cemetery_items = new DataTable("Cemetery");
        m_cemetery_items.Columns.Add(COLUMN_NAME, System.Type.GetType("System.String"));
        m_cemetery_items.Columns.Add(COLUMN_ID, System.Type.GetType("System.Int64"));        
        m_cemetery_items.Columns.Add(COLUMN_PARENT_ID, System.Type.GetType("System.Int64"));
        m_cemetery_items.Columns.Add(COLUMN_VENUE_ID, System.Type.GetType("System.Int64"));        
        m_cemetery_items.PrimaryKey = new DataColumn[] { m_cemetery_items.Columns[1] };

        m_venue = new DataTable("Venue");
        m_venue.Columns.Add(COLUMN_NAME, System.Type.GetType("System.String"));
        m_venue.Columns.Add(COLUMN_ID, System.Type.GetType("System.Int64"));
        m_venue.Columns.Add(COLUMN_PARENT_ID, System.Type.GetType("System.Int64"));
        m_venue.Columns.Add(COLUMN_VENUE_ID, System.Type.GetType("System.Int64"));
        m_venue.PrimaryKey = new DataColumn[] { m_venue.Columns[1] };
      }
      
      // Table order here sets the order of elements in ToXml output, and with it the text that
      // Equals compares.
      m_ds.Tables.Add(m_type);
      m_ds.Tables.Add(m_provider);
      m_ds.Tables.Add(m_terminal);
      m_ds.Tables.Add(m_zone);
      m_ds.Tables.Add(m_area);
      m_ds.Tables.Add(m_bank);
      m_ds.Tables.Add(m_group);

      // Venue
      if(Misc.IsVenueEnabled())
      { 
        // Venue tables join the DataSet only when enabled, so their rows are written by ToXml and
        // read back by FromXml only in that configuration.
        m_ds.Tables.Add(m_warehouse_items);
        m_ds.Tables.Add(m_venue);
        m_ds.Tables.Add(m_gaming_hall_items);
        m_ds.Tables.Add(m_cemetery_items);
      }
    } // Init

    /// <summary>
    /// Finds a stored element by kind and id, returning null when the kind is unknown or no row has
    /// that id.
    /// </summary>
    private DataRow SeekByType(int ElementId, int ParentElementId, GROUP_ELEMENT_TYPE Type)
    {
      DataTable _dt;
      object[] values;

      switch (Type)
      {
        case GROUP_ELEMENT_TYPE.GROUP:
          _dt = m_group;
          break;
        case GROUP_ELEMENT_TYPE.PROV:
          _dt = m_provider;
          break;
        case GROUP_ELEMENT_TYPE.ZONE:
          _dt = m_zone;
          break;
        case GROUP_ELEMENT_TYPE.AREA:
          _dt = m_area;
          break;
        case GROUP_ELEMENT_TYPE.BANK:
          _dt = m_bank;
          break;
        case GROUP_ELEMENT_TYPE.TERM:
          _dt = m_terminal;
          break;
        case GROUP_ELEMENT_TYPE.WARE:
          _dt = m_warehouse_items;
          break;
        case GROUP_ELEMENT_TYPE.GAMINGHALL:
          _dt = m_gaming_hall_items;
          break;
        case GROUP_ELEMENT_TYPE.CEMETERY:
          _dt = m_cemetery_items;
          break;
        case GROUP_ELEMENT_TYPE.VENUE:
          _dt = m_venue;
          break;
        default:
          return null;
      }

      // The primary key of every table holds only the element id
      values = new object[] { ElementId };

      return _dt.Rows.Find(values);
    }

    /// <summary>
    /// Same lookup as the three-argument overload; AddElement uses this one to reject duplicates.
    /// </summary>
    private DataRow SeekByType(int ElementId, GROUP_ELEMENT_TYPE Type)
    {
      DataTable _dt;
      object[] values;

      switch (Type)
      {
        case GROUP_ELEMENT_TYPE.GROUP:
          _dt = m_group;
          break;
        case GROUP_ELEMENT_TYPE.PROV:
          _dt = m_provider;
          break;
        case GROUP_ELEMENT_TYPE.ZONE:
          _dt = m_zone;
          break;
        case GROUP_ELEMENT_TYPE.AREA:
          _dt = m_area;
          break;
        case GROUP_ELEMENT_TYPE.BANK:
          _dt = m_bank;
          break;
        case GROUP_ELEMENT_TYPE.TERM:
          _dt = m_terminal;
          break;
        case GROUP_ELEMENT_TYPE.WARE:
          _dt = m_warehouse_items;
          break;
        case GROUP_ELEMENT_TYPE.GAMINGHALL:
          _dt = m_gaming_hall_items;
          break;
        case GROUP_ELEMENT_TYPE.CEMETERY:
          _dt = m_cemetery_items;
          break;
        case GROUP_ELEMENT_TYPE.VENUE:
          _dt = m_venue;
          break;
        default:
          return null;
      }

      values = new object[] { ElementId };

      // Find returns null when no row holds this id.
      return _dt.Rows.Find(values);
    }


    #region DataSetToXml

    // Mantis 0001055: Sas 6.03 - El modo de prueba no funciona correctamente en un terminal
    // Mantis 0001028: SAS 6.03: Para el modo de prueba el Round_Bets y Bonus aumentan como si fuese a un modo de juego normal
    // Bug on reading 1.0.4.x DataSets Xml with PlaySession Closing Process
    // Change WriteMode from XmlWriteMode.WriteSchema to XmlWriteMode.IgnoreSchema

    public string DataSetToXml(DataSet DataSet, XmlWriteMode WriteMode)
    {
      // Writes the DataSet into an in-memory string; with IgnoreSchema only data appears, so
      // reading it back depends on the target DataSet already having matching tables, as Init
      // provides.
      string _xml = "";

      using (StringWriter _sw = new StringWriter())
      {
        DataSet.WriteXml(_sw, WriteMode);
        _xml = _sw.ToString();
      }

      return _xml;
    } // DataSetToXml

    /// <summary>
    /// Reads XML text into an existing DataSet; with IgnoreSchema, as FromXml passes, the DataSet's
    /// own schema decides which data is kept.
    /// </summary>
    private void DataSetFromXml(DataSet DataSet, string Xml, XmlReadMode ReadMode)
    {
      // Load Xml into the DataSet
      using (StringReader _sr = new StringReader(Xml))
      {
        DataSet.ReadXml(_sr, ReadMode);
      }
    } // DataSetFromXml

    #endregion DataSetToXml

    #endregion Private methods

  }

}
