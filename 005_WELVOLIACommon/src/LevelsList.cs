using System;
using System.Data;
using System.Drawing;

namespace WELVOLIA.Common
{
  /// <summary>
  /// Stores one numeric value per player level, in a DataTable named "Levels" with LevelId and
  /// Value columns, for XML storage and audit text.
  /// </summary>
  [Serializable()]
  public class LevelsList
  {
    /// <summary>
    /// Level count is read when the object is created, including when it is deserialized from XML.
    /// </summary>
    private int m_num_levels = Misc.GetNumberTotalLevels();

    public LevelsList(bool AddAnonymous)
    {
      this.Enabled = false;
      this.Values = new DataTable("Levels");
      this.FormatMoney = false;
      this.Values.Columns.Add("LevelId", typeof(Int32));
      this.Values.Columns.Add("Value", typeof(Double));

      DataRow _dr;
      // Anonymous is level 0 and goes first. Value(LevelId) looks rows up by their LevelId.
      if (AddAnonymous)
      {
        _dr = this.Values.NewRow();
        _dr["LevelId"] = 0;
        _dr["Value"] = 0;
        this.Values.Rows.Add(_dr);
      }

      for (int _i = 1; _i <= m_num_levels; _i++)
      {
        _dr = this.Values.NewRow();
        _dr["LevelId"] = _i;
        _dr["Value"] = 0;
        this.Values.Rows.Add(_dr);
      }
    } // LevelsList Constructor with parameter

    public LevelsList()
    {
      this.Enabled = false;
      this.Values = new DataTable("Levels");
      this.FormatMoney = false;
      this.Values.Columns.Add("LevelId", typeof(Int32));
      this.Values.Columns.Add("Value", typeof(Double));

      for (int _i = 1; _i <= m_num_levels; _i++)
      {
        DataRow _dr = this.Values.NewRow();
        _dr["LevelId"] = _i;
        _dr["Value"] = 0;
        this.Values.Rows.Add(_dr);
      }
    }

    public LevelsList(Boolean IsEnabled, DataTable LevelsValues, Boolean IsFormatMoney)
    {
      this.Enabled = IsEnabled;
      // Keeps the caller's table and renames it, so the change is visible to the caller.
      this.Values = LevelsValues;
      this.FormatMoney = IsFormatMoney;
      this.Values.TableName = "Levels";
    }

    public LevelsList(String FromXml)
    {
      LevelsList _levels_list;

      Misc.XmlToClass(FromXml, out _levels_list);

      this.Enabled = _levels_list.Enabled;
      this.Values = _levels_list.Values;
      this.FormatMoney = _levels_list.FormatMoney;
      this.Values.TableName = "Levels";
    }

    public Boolean Enabled { get; set; }

    public Boolean FormatMoney { get; set; }

    public DataTable Values { get; set; }

    #region Public Methods

    public Decimal Value(Int32 LevelId)
    {
      // Finds the row whose LevelId matches. Otherwise falls back to row order, e.g. level 3 is row
      // index 2.
      foreach (DataRow _dr in this.Values.Rows)
      {
        if (Convert.ToInt32(_dr[0]) == LevelId)
        {
          return Convert.ToDecimal(_dr[1]);
        }
      }
      return Convert.ToDecimal(this.Values.Rows[LevelId - 1][1]);
    } // Value

    /// <summary>
    /// Get Level description
    /// </summary>
    /// <param name="LevelId">Level ID</param>
    /// <returns>String level name</returns>
    public String Description(Int32 LevelId)
    {
      if (LevelId == 0)
      {
        // Level 0 is always shown as anonymous, not looked up in the general parameters.
        return Resource.String("STR_UC_CARD_CARD_HOLDER_ANONYMOUS");
      }

      // Parameter keys use two-digit levels, e.g. level 5 reads "Level05.Name", with "---" if
      // absent.
      return GeneralParam.GetString("PlayerTracking", string.Format("Level{0}.Name", LevelId.ToString().PadLeft(2, '0')), "---");
    } // Description

    public Color Color(Int32 LevelId)
    {
      return Misc.GetColorLevel(LevelId);
    }

    public String ToXml()
    {
      String _levels_list_xml;

      Misc.ClassToXml(this, out _levels_list_xml);

      return _levels_list_xml;
    }

    public String Audit()
    {
      return String.Join(" - ", this.Audits());
    }

    /// <summary>
    /// Generates an array with all current values split by level
    /// </summary>
    public String[] Audits()
    {
      // Slot 0 holds the enabled flag, and each row writes to the slot after its row position.
      String[] _audits = new String[this.Values.Rows.Count + 1];

      String _message = Resource.String("STR_OPTIONS_BTN_OSK_ENABLE") + " = ";
      _message += this.Enabled ? Resource.String("STR_FORMAT_GENERAL_BUTTONS_YES") : Resource.String("STR_FORMAT_GENERAL_BUTTONS_NO");
      _audits[0] = _message;

      foreach (DataRow _dr in this.Values.Rows)
      {
        _message = Description(Convert.ToInt32(_dr[0])) + " = ";
        // Non-money values are converted to Int32, so fractional values are rounded.
        _message += this.FormatMoney ? ((Currency)Convert.ToDecimal(_dr[1])).ToString() : Convert.ToInt32(_dr[1]).ToString();
        _audits[this.Values.Rows.IndexOf(_dr) + 1] = _message;
      }

      return _audits;
    }

    #endregion Public Methods

    #region Private Methods

    /// <summary>
    /// // IMPORTANT: If m_num_levels has diferent value of Values.Rows.Count, update Values with current data
    /// </summary>
    private void VerifyNumLevels()
    {
      // Keeps only the first m_num_levels rows. If the table has fewer rows than that, it fails
      // with an out-of-range row index.
      if (this.m_num_levels != this.Values.Rows.Count)
      {
        DataTable _dt_temp = new DataTable();
        _dt_temp = this.Values.Clone();
        
        for (int i = 1; i <= this.m_num_levels; i++)
        {
          _dt_temp.ImportRow(this.Values.Rows[i - 1]);
        }
        this.Values = _dt_temp;
        this.Values.TableName = "Levels";
      }
    }
    #endregion Private Methods
  }
}
