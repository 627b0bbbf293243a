/*
 * Plain data classes that describe a generic report: its sheets and columns, filter controls,
 * printable variables and header and footer text, with user-visible names resolved through a
 * LanguageResources instance. Label-style getters such as Label, ColumnName, SheetName and
 * ReportName compute their text on each read from the current GUI language, so the same object
 * shows different text after the language changes. ToolPDF consumes these objects: it renders
 * ReportToolDesignSheetsDataDTO tables, substitutes VariableDTO tokens into header and footer, and
 * reads SqlParameter values from a ReportToolCustomFilter.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace WELVOLIA.Common.GenericReport
{

  public class ReportToolFormat
  {
    public Int32 Width { get; set; }
    public ReportToolFormatAlignment Alignment { get; set; }
    public ReportToolFormatType DataType { get; set; }
  }

  public class ReportToolDesignFilter
  {
    public ReportToolTypeControl TypeControl { get; set; }
    public ReporToolTextControl TextControl { get; set; }
    public ReportToolParameterStoredProcedure ParameterStoredProcedure { get; set; }
    
    public Property[] Propertys { get; set; }
    public Method[] Methods { get; set; }
    public TypeSourceItems TypeSource { get; set; }
    public string Query { get; set; }
    public Item[] Items { get; set; }
    
    public string Value { get; set; }
  }

  public class ReporToolTextControl
  {
    /// <summary>
    /// Reading Label requires LanguageResources to be assigned, because the getter calls it
    /// directly with no null check.
    /// </summary>
    public string Label
    {
      get
      {
        return LanguageResources.GetLabel();
      }
    }

    public LanguageResources LanguageResources { get; set; }
  }

  public class ReportToolParameterStoredProcedure
  {
    public String Name { get; set;}
    public SqlDbType Type { get; set; }
  }

  public class Property
  {
    public String Name { get; set; }
    public String Value { get; set; }
  }

  public class Method
  {
    public String Name { get; set; }
    public String Parameters { get; set; }
  }

  public class Item
  {
    public int Id { get; set; }
    public ReporToolItemText Text { get; set; }
  }

  public class ReporToolItemText
  {
    public string Label
    {
      get
      {
        return LanguageResources.GetLabel();
      }
    }

    public LanguageResources LanguageResources { get; set; }
  }

  public class ReportToolDesignColumn
  {
    public string ColumnName
    {
      get
      {
        return LanguageResources.GetLabel();
      }
    }

    public string Code { get; set; }

    public LanguageResources LanguageResources { get; set; }

    public ReportToolFormat Format { get; set; }
    public EquityMatchType EquityMatchType { get; set; }
  }

  public class ReportToolDesignSheetsDTO
  {
    public string SheetName
    {
      get
      {
        return this.LanguageResources.GetLabel();
      }
    }

    public LanguageResources LanguageResources { get; set; }
    public ReportToolDesignColumn[] Columns { get; set; }
  }

  public class ReportToolFilterText
  {
    public string Label
    {
      get
      {
        return LanguageResources.GetLabel();
      }
    }

    public LanguageResources LanguageResources { get; set; }
  }

  public class ReportToolDesignFilterDTO
  {
    public Boolean ShowPrint { get; set; }
    public VariableDTO[] Variables { get; set; }

    public ReportToolFilterType FilterType { get; set; }
    public ReportToolDesignFilter[] Filters { get; set; }
    public ReportToolFilterText FilterText { get; set; }

  }

  /// <summary>
  /// How MetaDataOne and MetaDataTwo are read depends on Type in ToolPDF.HTMLReplace: GeneralParam
  /// uses them as group and subject, CurrentUser uses MetaDataOne as the property name, and
  /// Parameter uses them as SqlParameter name and format string.
  /// </summary>
  public class VariableDTO
  {
    public String Name { get; set; }
    public VariableType Type { get; set; }
    public String MetaDataOne { get; set; }
    public String MetaDataTwo { get; set; }
  }

  public class ReportToolMonthYearFilter : ReportToolCustomFilter
  {
    public int Month { get; set; }
    public int Year { get; set; }
  }

  public class ReportToolFromToDateFilter : ReportToolCustomFilter
  {
    public DateTime From { get; set; }
    public DateTime To { get; set; }
  }

  /// <summary>
  /// ToolPDF.GetParameterValue searches dbParameters by exact ParameterName, and the runtime type
  /// of each Value, not its SqlDbType, decides how it is printed.
  /// </summary>
  public class ReportToolCustomFilter : ReportToolDesignFilterDTO
  {
    public SqlParameter[] dbParameters { get; set; }
  }

  public class ReportToolConfigDTO
  {
    #region Properties
    public int ReportID { get; set; }
    public int FormID { get; set; }

    /// <summary>
    /// ReportName reads the label through Language, so Language must be set before the name is
    /// read.
    /// </summary>
    public string ReportName { get { return Language.GetLabel(); } }

    public String StoreName { get; set; }

    public LocationMenu LocationMenu { get; set; }
    public LocationMenuMultiSite LocationMenuMultiSite { get; set; }

    public LanguageResources Language { get; set; }

    public ReportToolDesignSheetsDTO[] Sheets { get; set; }
    public ReportToolDesignFilterDTO Filters { get; set; }

    public ENUM_FEATURES ModeType { get; set; }
    public bool IsExecute { get; set; }

    public String Header { get; set; }
    public String Footer { get; set; }
    #endregion
  }

  /// <summary>
  /// DataReport carries the rows rendered as one HTML table per sheet, and the header cells printed
  /// come from the DataTable's column names, not from Columns.
  /// </summary>
  public class ReportToolDesignSheetsDataDTO : ReportToolDesignSheetsDTO
  {
    public DataTable DataReport { get; set; }
  }

}
