/*
 * Keeps small data containers built on ADO.NET DataTables. PacinLadderList stores ladder steps
 * (id, limit, prize, all strings) in a one-table DataSet named "ladder". Callers can add, update,
 * remove and look up steps, and can round-trip the whole set through XML. GetLadderStep copies one
 * row into a LadderStep, whose values callers can only read. DataTableTerminalsGroups is a
 * DataTable whose columns depend on a venue setting and whose primary key depends on a constructor
 * flag, while INPUT_GROUP_PARAMS carries one group element and its parent.
 */
using System;
using System.Text;
using System.Data;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using System.IO.Compression;
using Bralavia.Constants.Legacy.Draws;

namespace WELVOLIA.Common
{
  public class LadderStep
  {
    /// <summary>
    /// The fields are internal so that PacinLadderList.GetLadderStep can fill them, while other
    /// callers read them only through the properties.
    /// </summary>
    internal string m_id;
    internal string m_limit;
    internal string m_prize;

    public String Id
    {
      get
      {
        return m_id;
      }
    }

    public String Limit
    {
      get
      {
        return m_limit;
      }
    }

    public String Prize
    {
      get
      {
        return m_prize;
      }
    }
  }

  public class PacinLadderList
  {
    private DataTable m_pacin;
    private DataSet m_ds;

    public DataTable GetDataTable
    {
      get { return m_pacin; }
    }

    public PacinLadderList()
    {
      Init();
    }

    public void AddStep(String id, String limit, String prize)
    {
      DataRow _step;

      // An existing id is updated in place rather than added again, because id is the table's
      // primary key and a second row with it would be rejected.
      if (SeekPacin(id) != null)
      {
        // Pin yet present, update values
        foreach (DataRow _row in m_pacin.Rows)
        {
          if ((String)_row["id"] == id)
          {
            _row["limit"] = limit;
            _row["prize"] = prize;

            return;
          }
        }
      }
      else
      {
        // Build new row and insert it
        _step = m_pacin.NewRow();
        _step["id"] = id;
        _step["limit"] = limit;
        _step["prize"] = prize;
        m_pacin.Rows.Add(_step);
      }
    }

    public void RemovePacin(String id)
    {
      DataRow _step;

      _step = SeekPacin(id);

      if (_step != null)
      {
        // Delete only marks the row, and AcceptChanges then removes it from Rows, so Count and
        // index lookups no longer include it.
        _step.Delete();
        m_pacin.AcceptChanges();
      }
    }

    public void RemoveAllPacin()
    {
      m_pacin.Rows.Clear();
    }

    public LadderStep GetLadderStep(Int32 Index)
    {
      DataRow _row;
      LadderStep _step;

      // Valid indexes run from 0 to Count - 1. Any index outside that range returns null instead
      // of throwing.
      if (Index >= m_pacin.Rows.Count || Index < 0)
      {
        return null;
      }

      _row = m_pacin.Rows[Index];

      _step = new LadderStep();

      _step.m_id = (String)_row["id"];
      _step.m_limit = (String)_row["limit"];
      _step.m_prize = (String)_row["prize"];

      return _step;
    }

    public Int32 Count
    {
      get
      {
        return m_pacin.Rows.Count;
      }
    }

    public Boolean Contains(String Pacin)
    {
      if (SeekPacin(Pacin) != null)
      {
        return true;
      }

      return false;
    }

    public String ToXml()
    {
      // IgnoreSchema writes data only. Because the columns are attribute-mapped, one step comes
      // out as <ladder><step id="1" limit="100" prize="5" /></ladder>.
      return DataSetToXml(m_ds, XmlWriteMode.IgnoreSchema);
    }

    public void FromXml(String Xml)
    {
      // The existing rows are cleared first, so the read replaces the steps instead of merging
      // with them. IgnoreSchema loads only data that matches the existing "step" table and its
      // columns.
      m_pacin.Clear();
      DataSetFromXml(m_ds, Xml, XmlReadMode.IgnoreSchema);
    }

    public String AuditString()
    {
      StringBuilder _sb = new StringBuilder();

      foreach (DataRow _row in m_pacin.Rows)
      {
        if (_sb.Length > 0)
        {
          _sb.Append(", ");
        }
        // Each entry starts with a space, so two steps give " id: 1 limit: 100 prize: 5,  id: 2
        // limit: 200 prize: 9", with two spaces after each comma.
        _sb.Append(" id: " + (String)_row["id"] + " limit: " + (String)_row["limit"] + " prize: " + (String)_row["prize"]);
      }

      return _sb.ToString();
    }

    private void Init()
    {
      DataColumn _dc;

      // DataSet
      m_ds = new DataSet("ladder");

      // Step table
      m_pacin = new DataTable("step");

      // Each column is created as Int32 and then switched to String, so the values are stored as
      // text. The (String) casts in the other methods depend on this.
      _dc = new DataColumn("id", typeof(Int32), "", MappingType.Attribute);
      _dc.DataType = System.Type.GetType("System.String");
      _dc.ColumnMapping = MappingType.Attribute;
      m_pacin.Columns.Add(_dc);

      _dc = new DataColumn("limit", typeof(Int32), "", MappingType.Attribute);
      _dc.DataType = System.Type.GetType("System.String");
      _dc.ColumnMapping = MappingType.Attribute;
      m_pacin.Columns.Add(_dc);

      _dc = new DataColumn("prize", typeof(Int32), "", MappingType.Attribute);
      _dc.DataType = System.Type.GetType("System.String");
      _dc.ColumnMapping = MappingType.Attribute;
      m_pacin.Columns.Add(_dc);

      // Making id the key enforces one row per id.
      m_pacin.PrimaryKey = new DataColumn[] { m_pacin.Columns[0] };

      m_ds.Tables.Add(m_pacin);

    }

    private DataRow SeekPacin(String Pacin)
    {
      foreach (DataRow _row in m_pacin.Rows)
      {
        // Matching is case-insensitive under the invariant culture, and the first matching row is
        // returned. A null argument throws NullReferenceException.
        if (Pacin.Equals((String)_row[0], StringComparison.InvariantCultureIgnoreCase))
        {
          return _row;
        }
      }

      return null;
    }

    private String DataSetToXml(DataSet DataSet, XmlWriteMode WriteMode)
    {
      String _xml;

      _xml = "";

      using (StringWriter _string_writer = new StringWriter())
      {
        DataSet.WriteXml(_string_writer, WriteMode);
        _xml = _string_writer.ToString();
      }

      return _xml;
    }

    private void DataSetFromXml(DataSet DataSet, String Xml, XmlReadMode ReadMode)
    {
      XmlReaderSettings _settings;

      _settings = new XmlReaderSettings();
      // A document containing a DTD makes the read throw XmlException, and a null resolver means
      // no external resources are fetched.
      _settings.DtdProcessing = DtdProcessing.Prohibit;
      _settings.XmlResolver = null;

      using (StringReader _txt_reader = new StringReader(Xml))
      using (XmlReader _xml_reader = XmlReader.Create(_txt_reader, _settings))
      {
        DataSet.ReadXml(_xml_reader, ReadMode);
      }
    }
  }

  public class DataTableTerminalsGroups : DataTable
  {
    public const String ELEMENTS_COLUMN_MASTER_ID = "MASTER_ID";
    public const String ELEMENTS_COLUMN_ID = "ID";
    public const String ELEMENTS_COLUMN_TYPE = "TYPE";
    public const String ELEMENTS_COLUMN_NAME = "NAME";
    public const String ELEMENTS_COLUMN_NODE_TYPE = "NODE_TYPE";
    public const String ELEMENTS_COLUMN_ENABLED = "ENABLED";
    public const String ELEMENTS_COLUMN_PARENT_ID = "PARENT_ID";
    public const String ELEMENTS_COLUMN_PARENT_TYPE = "PARENT_TYPE";
    public const String ELEMENTS_COLUMN_TERMINAL_ID = "TERMINAL_ID";
    public const String ELEMENTS_COLUMN_VENUE_ID = "VENUE_ID";
    public const String ELEMENTS_COLUMN_GAMING_TABLE_TYPE_ID = "GT_TYPE_ID";
    public const String GROUP_COLUMN_ID = "GROUP_ID";
    public const String GROUP_COLUMN_ENABLED = "GROUP_ENABLED";

    /// <summary>
    /// Clear followed by Merge replaces the rows with those of Dt. Merge matches rows on the
    /// primary key, and with its default options it adds any columns of Dt that this table lacks.
    /// </summary>
    public void SetDatatable(DataTable Dt)
    {
      this.Clear();
      this.Merge(Dt);

    }

    public DataTableTerminalsGroups()
      : this(false)
    {
    }

    public DataTableTerminalsGroups(Boolean MasterIdAsPK)
    {

      this.Columns.Add(ELEMENTS_COLUMN_MASTER_ID, System.Type.GetType("System.Int64"));
      this.Columns.Add(ELEMENTS_COLUMN_ID, System.Type.GetType("System.Int64"));
      this.Columns.Add(ELEMENTS_COLUMN_TYPE, System.Type.GetType("System.Int32"));
      this.Columns.Add(ELEMENTS_COLUMN_NODE_TYPE, System.Type.GetType("System.Int32"));
      this.Columns.Add(ELEMENTS_COLUMN_NAME, System.Type.GetType("System.String"));
      this.Columns.Add(ELEMENTS_COLUMN_ENABLED, System.Type.GetType("System.Boolean"));
      this.Columns.Add(ELEMENTS_COLUMN_PARENT_ID, System.Type.GetType("System.Int64"));
      this.Columns.Add(ELEMENTS_COLUMN_PARENT_TYPE, System.Type.GetType("System.Int32"));
      this.Columns.Add(ELEMENTS_COLUMN_TERMINAL_ID, System.Type.GetType("System.Int32"));

      // VENUE_ID exists only when this check is true at construction, so code that reads it must
      // first check that the column is present.
      if (WELVOLIA.CommonA.Misc.IsVenueEnabled())
      {
        this.Columns.Add(ELEMENTS_COLUMN_VENUE_ID, System.Type.GetType("System.Int32"));
      }

      this.Columns.Add(ELEMENTS_COLUMN_GAMING_TABLE_TYPE_ID, System.Type.GetType("System.Int32"));

      // With the flag set, MASTER_ID joins the key, so the same (ID, TYPE, PARENT_ID) can appear
      // once per master. Otherwise that triple must be unique.
      if (MasterIdAsPK)
      {
        this.PrimaryKey = new DataColumn[] {
                                              this.Columns[ELEMENTS_COLUMN_MASTER_ID], 
                                              this.Columns[ELEMENTS_COLUMN_ID],
                                              this.Columns[ELEMENTS_COLUMN_TYPE],
                                              this.Columns[ELEMENTS_COLUMN_PARENT_ID],
                                           };
      }
      else
      {
        this.PrimaryKey = new DataColumn[] {
                                              this.Columns[ELEMENTS_COLUMN_ID],
                                              this.Columns[ELEMENTS_COLUMN_TYPE],
                                              this.Columns[ELEMENTS_COLUMN_PARENT_ID],
                                           };
      }
    }
  }

  public class INPUT_GROUP_PARAMS
  {
    public Int64 ParentId;
    public GROUP_ELEMENT_TYPE ParentType;
    public Int64 ElementId;
    public GROUP_ELEMENT_TYPE ElementType;
    public Boolean ElementEnabled;

    /// <summary>
    /// ParentId and ParentType are not set here and keep their default values of zero.
    /// </summary>
    public INPUT_GROUP_PARAMS()
    {
      ElementId = 0;
      ElementType = 0;
      ElementEnabled = false;
    }
  }
}
