/*
 * Keeps a filter of items, stored as a DataSet of two tables. ListType holds one row with the
 * filter type, and Items holds the ids and names of the items. Init must run before any other
 * member, because every method reads row 0 of the type table; NationalityList does this in its
 * constructor. AddItem, RemoveItem and Contains work on the Items table by Id. ToXml and FromXml
 * move the DataSet as XML, using null to stand for the All type.
 */
using System;
using System.Text;
using System.Data;
using WELVOLIA.Common;
using System.IO;

namespace WELVOLIA.Common
{
  public class ChkBoxItem
  {
    public String Name;
    public Int32 Id;
    public Boolean Enabled;

    public override string ToString()
    {
      return Name;
    }
  }

  public class ItemList
  {
    #region Public Properties

    /// <summary>
    /// All includes every item, Listed includes only the stored items, and NotListed includes every
    /// item except the stored ones.
    /// </summary>
    public enum ItemListType
    {
      All = 0,
      Listed = 1,
      NotListed = 2,
      // The names the draw and promotion filters use for a list that filters nothing (every item allowed).
      NotUsed = All,
      NOT_EVALUATE = All,
      FREE = All,
    }

    public ItemListType ListType
    {
      get
      {
        // The type lives in the single row of m_type, so this throws until Init has created that
        // row.
        return (ItemListType)m_type.Rows[0][0];
      }

      set
      {
        m_type.Rows[0][0] = value;
        // Changing the type drops every stored item, so switching from Listed to NotListed starts
        // with an empty list.
        m_items.Clear();
      }
    }

    #endregion Public Properties

    #region Public Methods

    public DataTable m_items;
    public DataTable m_type;
    public DataSet m_ds;

    public void Init()
    {
      DataRow _row;
      ItemList.ItemListType _default_type;

      _default_type = ItemListType.All;

      // The DataSet and table names become the XML element names that ToXml writes and FromXml
      // expects.
      m_ds = new DataSet("ItemList");
      m_type = new DataTable("ListType");
      m_type.Columns.Add("Type", _default_type.GetType());
      _row = m_type.NewRow();
      _row[0] = ItemListType.All;
      m_type.Rows.Add(_row);

      m_items = new DataTable("Items");
      m_items.Columns.Add("Id", Type.GetType("System.Int32"));
      m_items.Columns.Add("Name", Type.GetType("System.String"));
      // Id is the primary key, so adding a duplicate Id would throw; AddItem avoids this by
      // checking SeekItem first.
      m_items.PrimaryKey = new DataColumn[] { m_items.Columns[0] };

      m_ds.Tables.Add(m_type);
      m_ds.Tables.Add(m_items);
    }

    public void AddItem(ChkBoxItem Item)
    {
      DataRow _row;

      // Items are not stored while the type is All, because that type includes everything anyway.
      if ((ItemListType)m_type.Rows[0][0] == ItemListType.All)
      {
        return;
      }

      if (SeekItem(Item) != null)
      {
        return;
      }

      _row = m_items.NewRow();
      _row[0] = Item.Id;
      _row[1] = Item.Name;
      m_items.Rows.Add(_row);
    }

    public void RemoveItem(ChkBoxItem Item)
    {
      DataRow _row;

      _row = SeekItem(Item);
      if (_row != null)
      {
        // AcceptChanges removes the deleted row from Rows. Without it, SeekItem would read a
        // deleted row's values, which throws.
        _row.Delete();
        m_items.AcceptChanges();
      }
    }

    /// <summary>
    /// Matches on Id only; the Name is ignored.
    /// </summary>
    private DataRow SeekItem(ChkBoxItem Item)
    {
      foreach (DataRow _item in m_items.Rows)
      {
        if ((Int32)_item[0] == Item.Id)
        {
          return _item;
        }
      }

      return null;
    }

    /// <summary>
    /// For a Listed type with items "spain" and "mexico", this returns Listed + ": SPAIN, MEXICO".
    /// With no items it returns the label followed by ": " and None, and for All it returns All
    /// alone.
    /// </summary>
    public string AuditString(String All, String Listed, String Excluded, String None)
    {
      String _label;
      StringBuilder _sb;
      ItemListType _type;

      _type = (ItemListType)m_type.Rows[0][0];
      switch (_type)
      {
        case ItemListType.All:
          return All;

        case ItemListType.Listed:
          _label = Listed;
          break;

        case ItemListType.NotListed:
          _label = Excluded;
          break;

        default:
          // Reached only for a type value outside 0..2, such as one read in from XML.
          throw new System.Exception("Unknown ItemsListType: " + (int)m_type.Rows[0][0]);
      }

      _sb = new StringBuilder();
      foreach (DataRow _row in m_items.Rows)
      {
        if (_sb.Length > 0)
        {
          _sb.Append(", ");
        }
        _sb.Append(((String)_row[1]).ToUpper());
      }

      return _label + ": " + (_sb.ToString() != String.Empty ? _sb.ToString() : None);
    }

    public Boolean Contains(ChkBoxItem Item)
    {
      // An unknown type includes nothing; Listed and NotListed give opposite answers for the same
      // stored item.
      switch ((ItemListType)m_type.Rows[0][0])
      {
        case ItemListType.All:
          return true;


        case ItemListType.Listed:
          return SeekItem(Item) != null;

        case ItemListType.NotListed:
          return SeekItem(Item) == null;

        default:
          return false;
      }
    }

    // PURPOSE:           Serializes the object to an XML string.
    //
    // RETURNS:     XML in string form
    public String ToXml()
    {
      // All is written as null, and FromXml(null) sets All back, so an All list round-trips
      // without any XML.
      if ((ItemListType)m_type.Rows[0][0] == ItemListType.All)
      {
        return null;
      }

      // IgnoreSchema writes data only, so FromXml depends on the tables created by Init.
      return DataSetToXml(m_ds, XmlWriteMode.IgnoreSchema);
    }

    // PURPOSE:           De-serializes the object from an XML string.
    //
    //  PARAMS: 
    //      - INPUT 
    //         - Xml: The serialized string
    //
    // RETURNS     none
    public void FromXml(String Xml)
    {
      if (Xml == null)
      {
        ListType = ItemListType.All;
      }
      else
      {
        // ReadXml appends rows, so both tables are emptied first; otherwise ListType would end up
        // with two rows, and row 0 would keep the old type.
        m_type.Clear();
        m_items.Clear();
        DataSetFromXml(m_ds, Xml, XmlReadMode.IgnoreSchema);
      }
    }

    #endregion

    #region Private Methods

    private void DataSetFromXml(DataSet DataSet, String Xml, XmlReadMode ReadMode)
    {
      using (StringReader _string_reader = new StringReader(Xml))
      {
        DataSet.ReadXml(_string_reader, ReadMode);
      }
    }

    private String DataSetToXml(DataSet DataSet, XmlWriteMode WriteMode)
    {
      // DataSet to XML string 
      String DS = "";
      using (StringWriter _string_writer = new StringWriter())
      {
        DataSet.WriteXml(_string_writer, WriteMode);
        DS = _string_writer.ToString();
      }

      return DS;
    }
    #endregion

  } // class ItemList

  public class NationalityList : ItemList
  {
    /// <summary>
    /// Init runs here, so a new NationalityList is ready to use with type All.
    /// </summary>
    public NationalityList()
    {
      Init();
    } //NationalityList
  } //NationalityList
} // namespace WELVOLIA.Common
