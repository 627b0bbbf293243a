/*
 * Keeps one numeric value per loyalty level in a "Levels" table (LevelId, Value), together with an
 * enabled flag and a money-format flag. It is serialized to and from XML through Misc. The level
 * count, names and colors come from the loyalty program levels controller, and both the parameters
 * and the tier list are fetched again on every property access. Value looks a value up by level,
 * while Description and Audits turn the table into readable text.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Xml.Serialization;
using System.Drawing;
using Bralavia.LoyaltyProgram.Application.BusinessLayer.Dtos;
using Bralavia.LoyaltyProgram.Application.Controllers.Interfaces;
using Bralavia.LoyaltyProgram.Application.Controllers;
using WELVOLIA.Common;
using System.Linq;

namespace WELVOLIA.Common
{
  [Serializable]
  public class LevelsList
  {

    /// <summary>
    /// Created for each instance and kept out of the XML, so a deserialized copy builds its own
    /// controller.
    /// </summary>
    [XmlIgnore]
    public ILoyaltyProgramLevelsController loyaltyProgramLevelsController = new LoyaltyProgramLevelsController(Bralavia.Logger.Log.GetLogger());

    #region Constructors

    /// <summary>
    /// With AddAnonymous the table gets a LevelId 0 row before levels 1..DefinedLevels; with 3
    /// defined levels the rows are 0, 1, 2, 3.
    /// </summary>
    public LevelsList(Boolean AddAnonymous)
    {
      this.Enabled = false;
      this.Values = new DataTable("Levels");
      this.FormatMoney = false;

      this.Values.Columns.Add("LevelId", typeof(Int32));
      this.Values.Columns.Add("Value", typeof(Double));

      m_num_levels = loyaltyProgramLevelsParams.DefinedLevels;

      DataRow _dr = null;
      if (AddAnonymous)
      {
        _dr = this.Values.NewRow();
        _dr["LevelId"] = 0;
        _dr["Value"] = 0;
        this.Values.Rows.Add(_dr);
      }

      for (int _idx_level = 1; _idx_level <= m_num_levels; _idx_level++)
      {
        _dr = this.Values.NewRow();
        _dr["LevelId"] = _idx_level;
        _dr["Value"] = 0;
        this.Values.Rows.Add(_dr);
      }
    }

    public LevelsList()
    {
      this.Enabled = false;
      this.Values = new DataTable("Levels");
      this.FormatMoney = false;

      this.Values.Columns.Add("LevelId", typeof(Int32));
      this.Values.Columns.Add("Value", typeof(Double));

      m_num_levels = loyaltyProgramLevelsParams.DefinedLevels;

      DataRow _dr;
      for (int _idx_level = 1; _idx_level <= m_num_levels; _idx_level++)
      {
        _dr = this.Values.NewRow();
        _dr["LevelId"] = _idx_level;
        _dr["Value"] = 0;
        this.Values.Rows.Add(_dr);
      }
    }

    /// <summary>
    /// Takes the caller's table itself rather than a copy, and renames it "Levels".
    /// </summary>
    public LevelsList(Boolean IsEnabled,
                      DataTable LevelsValues,
                      Boolean IsFormatMoney)
    {
      this.Enabled = IsEnabled;
      this.Values = LevelsValues;
      this.FormatMoney = IsFormatMoney;
      this.Values.TableName = "Levels";
      m_num_levels = loyaltyProgramLevelsParams.DefinedLevels;
    }

    /// <summary>
    /// Deserializes into a temporary instance and copies its fields; the level count is read again
    /// from the current parameters, not from the XML.
    /// </summary>
    public LevelsList(String FromXml)
    {
      WELVOLIA.Common.LevelsList _levels;
      WELVOLIA.Common.Misc.XmlToClass<LevelsList>(FromXml, out _levels);

      this.Enabled = _levels.Enabled;
      this.Values = _levels.Values;
      this.FormatMoney = _levels.FormatMoney;
      this.Values.TableName = "Levels";
      m_num_levels = loyaltyProgramLevelsParams.DefinedLevels;
    }

    #endregion // Constructors

    #region Properties

    public Boolean Enabled
    {
      get;
      set;
    } // Enabled

    public Boolean FormatMoney
    {
      get;
      set;
    }

    public DataTable Values
    {
      get;
      set;
    } // Values

    /// <summary>
    /// Holds DefinedLevels as it was at construction time.
    /// </summary>
    public Int32 m_num_levels { get; set; }

    /// <summary>
    /// Each access calls GetBralaviaGeneralParams again; nothing is cached.
    /// </summary>
    public GetBralaviaGeneralParamsDto loyaltyProgramLevelsParams
    { 
      get
      {
        return loyaltyProgramLevelsController.LoyaltyProgramLevelsBusinessLogic.GetBralaviaGeneralParams();
      }
    }

    public IList<TierLevelDto> initialTierLevelList
    {
      get
      {
        return loyaltyProgramLevelsController.LoyaltyProgramLevelsBusinessLogic.GetInitialTierLevelList();
      }
    }

    #endregion // Properties

    public Decimal Value(Int32 LevelId)
    {
      // Finds the row whose LevelId matches, so a level 0 row first does not shift the levels.
      // Otherwise falls back to row LevelId - 1.
      foreach (DataRow _dr in this.Values.Rows)
      {
        if (Convert.ToInt32(_dr[0]) == LevelId)
        {
          return Convert.ToDecimal(_dr[1]);
        }
      }
      // Fallback by position: LevelId 2 reads row 1, and LevelId 0 with no match indexes row -1,
      // which throws.
      return Convert.ToDecimal(this.Values.Rows[LevelId - 1][1]);
    } // Value

    public String Description(Int32 LevelId)
    {
      // Level 0 gets the anonymous card-holder text; every other LevelId is used directly as the
      // index into the tier list.
      if (LevelId == 0)         
        return Resource.String("STR_UC_CARD_CARD_HOLDER_ANONYMOUS");

      return this.initialTierLevelList[LevelId].Name;

    } // Description

    public Color Color(Int32 LevelId)
    {
     // No special case for level 0 here, so level 0 reads index 0 of the tier list.
     return this.initialTierLevelList[LevelId].Color;

    } // Color

    public String ToXml()
    {
      String _xml;

      WELVOLIA.Common.Misc.ClassToXml<LevelsList>(this, out _xml);

      return _xml;
    } // ToXml

    /// <summary>
    /// Joins the enabled flag and every level entry with " - ".
    /// </summary>
    public String Audit()
    {
      return String.Join(" - ", Audits());
    } // Audit

    public String[] Audits() 
    {
      // Slot 0 holds the enabled flag. Each row is written at the slot after its row position.
      String[] _audit_list = new String[this.Values.Rows.Count + 1];
      String _str_name;

      _str_name = Resource.String("STR_OPTIONS_BTN_OSK_ENABLE") + " = ";

      _str_name += this.Enabled ? Resource.String("STR_FORMAT_GENERAL_BUTTONS_YES") : Resource.String("STR_FORMAT_GENERAL_BUTTONS_NO");

      _audit_list[0] = _str_name;

      foreach (DataRow _dr in this.Values.Rows)
      {
        _str_name = this.Description(Convert.ToInt32(_dr[0])) + " = ";

        // Without money format the Double value is rounded to an integer with ties to even, so 2.5
        // prints as 2 and 3.5 as 4.
        _str_name += this.FormatMoney ? ((Currency)Convert.ToDecimal(_dr[1])).ToString() : Convert.ToInt32(_dr[1]).ToString();

        _audit_list[this.Values.Rows.IndexOf(_dr) + 1] = _str_name;
      }

      return _audit_list;
    } // Audits

    /// <summary>
    /// When the row count differs from m_num_levels, keeps only the first m_num_levels rows in a
    /// new table with the same columns; 5 rows and 3 levels keep rows 0..2. If there are fewer rows
    /// than levels, the import throws.
    /// </summary>
    private void VerifyNumLevels()
    {
      if ( m_num_levels == Values.Rows.Count)
        return;

      DataTable _dt_aux = new DataTable();
      _dt_aux = Values.Clone();

      for (int _idx = 1; _idx <= m_num_levels; _idx++)
      {
        _dt_aux.ImportRow(Values.Rows[_idx-1]);
      }

      Values = _dt_aux;
      Values.TableName = "Levels";
    }

  } // LevelsList
} // WELVOLIA.Common
