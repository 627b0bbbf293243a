/*
 * Imports barred-list records from the first worksheet of a SpreadsheetGear workbook, using an XML
 * template that maps spreadsheet columns to BarredList properties. The constructor parses the file
 * type's template with MapXml into field items and file-level options, and every other method
 * reads that parsed template. GetData walks the data rows and fills a new BarredList for each one
 * by reflection in SetProperties. SetProperties takes raw cell text from GetValue, then converts
 * dates and enums and builds the reason text. Rows that fail are counted as errors on the supplied
 * import arguments, and repeated rows are counted as warnings.
 */
using SpreadsheetGear;
using System;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Xml;
using WELVOLIA.Common.Entrances.Enums;
using WELVOLIA.Common.Utilities;
using WELVOLIA.Common.Utilities.Extensions;
using Bralavia.Logger;

namespace WELVOLIA.Common.Entrances.BarredListExtended
{
  public class ExcelBarredListRulesFromXml : IExcelBarredListRules
  {

    /// <summary>
    /// BarredList property names that must be mapped; ContainMandatoryFields compares them
    /// case-sensitively against the template's field names.
    /// </summary>
    IList<String> m_mandatoryFields;
    /// <summary>
    /// Parsed template shared by all reading methods; set once in the constructor.
    /// </summary>
    protected BarredListXmlMapping templateXml;
    private Boolean deleteAllBeforeImport;

    public Boolean DeleteAllBeforeImport
    {
      get { return deleteAllBeforeImport; }
    }

    /// <summary>
    /// Parses the file type's template once, so each instance applies the rules of a single
    /// template.
    /// </summary>
    public ExcelBarredListRulesFromXml(BlackListFileType fileType)
    {
      templateXml = MapXml( fileType.XmlTemplate );
      m_mandatoryFields = new List<String> { "LastName", "FirstName", "BirthDate", "BarType", "ExclusionStartDate", "ExclusionEndDate","DurationExclution", "Action" };
      deleteAllBeforeImport = templateXml.FileList.DeleteAllBeforeImport;
    }

    #region "public methods"

    /// <summary>
    /// Looks only at the first worksheet; true means that sheet has a current region, not that it
    /// holds any data rows below a header.
    /// </summary>
    public Boolean ExistData( IWorkbook excel )
    {
      if (excel == null)
      {
        return false;
      }
      if (excel.Worksheets == null)
      {
        return false;
      }
      IWorksheet worksheet = excel.Worksheets[0];
      if (worksheet == null)
      {
        return false;
      }
      if (worksheet.UsedRange.CurrentRegion == null)
      {
        return false;
      }

      return true;
    }

    /// <summary>
    /// Reads the first row of the current region as column headers; an empty list means ExistData
    /// failed.
    /// </summary>
    public IList<String> GetFields( IWorkbook excel )
    {
      IRange cells;
      IList<String> allFields = new List<String>();

      if ( ExistData( excel ) )
      {
        cells = excel.Worksheets[0].UsedRange.CurrentRegion;
        Int32 iRowFirstRow = 0;
        for (Int32 iCol = 0; iCol < cells.ColumnCount; iCol++ )
        {
          // Trimmed and lowercased, so a header " Last Name" is returned as "last name".
          allFields.Add( cells[iRowFirstRow, iCol].Text.Trim().ToLowerInvariant() );
        }
      }

      return allFields;
    }

    /// <summary>
    /// Each mandatory name must appear among the template's field items; the first one that is
    /// absent returns false.
    /// </summary>
    public Boolean ContainMandatoryFields( IList<String> fields )
    {
      foreach ( var _item in m_mandatoryFields )
      {
        if (templateXml.FieldItems.Find(fi => fi.Name ==  _item) == null)
        {
          return false;
        }
      }

      return true;
    }

    public IList<String> GetMandatoryFields()
    {
      return m_mandatoryFields;
    }

    /// <summary>
    /// Builds one BarredList per data row and updates the error and warning counters on response as
    /// it goes.
    /// </summary>
    public IList<BarredList> GetData( IWorkbook excel, ImportEventArgs response, ExcelBarredListRules.NotifyRowUpdated rowupdated )
    {
      IList<BarredList> barreds = new List<BarredList>();

      if ( ExistData( excel ) )
      {

        IRange cells = excel.Worksheets[0].UsedRange.CurrentRegion;

        // The row index is zero-based within the current region, so a FirstPositionData of 1 skips
        // a single header row.
        for ( Int32 i = templateXml.FileList.FirstPositionData; i < cells.RowCount; i++ )
        {
          BarredList barred = BarredListFactory.Create();
          // A row whose cells can't all be mapped is counted as an error and not imported.
          if (!SetProperties( barred, i, cells, templateXml ))
          {
            response.ProcessedErrors++;
            continue;
          }
          barred.Set();
          // A row for which Contains finds an equal entry already collected is dropped and counted
          // as a warning instead.
          if (!barreds.Contains(barred))
          {
            barreds.Add(barred);
          }
          else
          {
            response.ProcessedWarnings++;
          }
        }
      }

      return barreds;
    }

    /// <summary>
    /// Matches each public BarredList property to the template field of the same name and assigns
    /// the converted cell value; properties without a field are left untouched. Any exception is
    /// logged and turns into false, which GetData counts as a row error.
    /// </summary>
    private Boolean SetProperties(BarredList barred, int row, IRange range, BarredListXmlMapping templateXml)
    {
      try
      {
        PropertyInfo[] properties = typeof(BarredList).GetProperties();

        for (int i = 0; i < properties.Length; i++)
        {
          PropertyInfo property = properties[i];
          FieldItem field = templateXml.FieldItems.Find(fi => fi.Name == property.Name);
          
          if (field != null)
          {
            Object value = GetValue(field, row, range);

            if (property.PropertyType == typeof(DateTime?))
            {
              // A date property is parsed only when the template gives an input date format. The
              // declared format is tried first, then the current culture; without it, the date becomes null.
              if(!string.IsNullOrEmpty(field.InputDateFormat)) 
              { 
                if (DateTime.TryParseExact(value?.ToString(), field.InputDateFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime result)
                  || DateTime.TryParse(value?.ToString(), CultureInfo.CurrentCulture, DateTimeStyles.None, out result))
                {
                  value = result;
                  // Dates earlier than the smallest SQL Server datetime value fall back to the
                  // field default.
                  if (DateTime.TryParse(SqlDateTime.MinValue.ToString(), out DateTime sqlMinValue))
                  {
                    if (result < sqlMinValue)
                      value = field.DefaultValue;
                  }
                }
                else
                {
                  value = field.DefaultValue;
                } 
              }
              else
              {
                value = null;
              }
            }

            if (property.PropertyType.IsEnum)
            {
              int intVal;
              // Only a numeric value that names a defined member goes through the switch; other
              // text keeps its value when ObjectHelper resolves it as an enum value, or takes the
              // field default when it does not.
              if ( int.TryParse( value.ToString(), out intVal ) && Enum.IsDefined( property.PropertyType, intVal ) )
              {
                switch(property.PropertyType.Name)
                {
                  case "ENUM_BLACKLIST_REASON":
                    value = intVal;
                    break;
                  case "ActionExtendImport":
                    value = Enum.GetName(property.PropertyType, intVal);
                    // The number is turned into its member name and then into that member's
                    // description resource, so the stored value is display text.
                    value = (Enum.Parse(property.PropertyType, value.ToString()) as Enum).GetDescriptionResource();
                    break;
                  default:
                    // For any other enum type the empty string makes the final Set below store the
                    // field default.
                    value = string.Empty;
                    break;
                }

              }
              else // Default value
                if (ObjectHelper.GetEnumValue(property.PropertyType, value.ToString()) == null)
              {
                value = field.DefaultValue;
              }
            }

            if (templateXml.FileList.BarTypeConcatReason && property.Name == "ReasonDescription")
            {
              // Uses the BarType already stored on barred, so the result depends on BarType having
              // been assigned before ReasonDescription in this loop.
              String strReasonBarType = Enum.GetName(barred.BarType.GetType(), barred.BarType);
              strReasonBarType = (Enum.Parse(barred.BarType.GetType(), strReasonBarType) as Enum).GetDescriptionResource();
              // For example, a cell "Fraud" gives "<bar type description>(Fraud)"; an empty cell
              // uses the default in the parentheses, or the bare description when there is no
              // default.
              value = String.IsNullOrEmpty(value.ToString()) ? (String.IsNullOrEmpty(field.DefaultValue) ? strReasonBarType : strReasonBarType + "(" + field.DefaultValue + ")") : strReasonBarType + "(" + value.ToString() + ")";
            }
            if (property.Name == "BarType")
            {
              // The bar type is parsed from the number or member name this value holds. Other
              // properties fall back to the field default when their text is empty.
              barred.BarType = (ENUM_BLACKLIST_REASON)Enum.Parse(typeof(ENUM_BLACKLIST_REASON), value.ToString());
            }
            else
              barred.Set(property.Name, (String.IsNullOrEmpty(value?.ToString())) ? field.DefaultValue : value);
          }
        }

        return true;
      }
      catch(Exception ex)
      {
        Log.Exception(ex);
      }

      return false;
    }

    /// <summary>
    /// Return distinct value by column and row
    /// </summary>
    private Object GetValue(FieldItem itemField, Int32 row, IRange range)
    {
      // A Column of -1 means the template named no column, so the field always yields its default.
      Object rValue = null;
      if (itemField.Column > -1)
      {
        // handles multiples cases 
        if (itemField.MatchValues != null && itemField.MatchValues.Count > 0)
        {
          string valueToCompare = range[row,itemField.Column].Text.Trim();
          // Maps spreadsheet text to the numeric value of the first exact match; text with no
          // match yields null and so the default.
          rValue = itemField.MatchValues.Find(mv => mv.ExternalValue == valueToCompare)?.BralaviaValue;
        }
        else
        {
          if (itemField.Splitted && itemField.SplitPosition > -1)
          {
            // Splits on single spaces; position 0 takes the first word, and any position above 0
            // takes everything after the first word.
            var splitted = range[row, itemField.Column].Text.Trim().Split(' ');

            // Join the remaining fields
            if (itemField.SplitPosition > 0)
            {
              // For example, "Smith John Paul" with position 1 returns "John Paul". These split
              // results skip the default fallback at the end.
              return range[row, itemField.Column].Text.Remove(0, splitted[0].Length).Trim();
            }
            else
            {
              return splitted[itemField.SplitPosition].Trim();
            }
          }
          else
          {
            rValue = String.IsNullOrEmpty(range[row, itemField.Column].Text) ? null : range[row, itemField.Column].Text.Trim();
          }
        }
      }

      // Empty cells and unmatched values fall back to the template default, which may itself be
      // null.
      return rValue ?? itemField.DefaultValue;
    }

    /// <summary>
    /// Streams the template and tracks the field item and match value currently being built.
    /// File-level elements fill FileList, and field sub-elements fill the current item. Any
    /// exception is logged and yields null.
    /// </summary>
    public BarredListXmlMapping MapXml(string xmlTemplate)
    {
      try
      {
        BarredListXmlMapping newTemplateXml = new BarredListXmlMapping();
        newTemplateXml.FieldItems = new List<FieldItem>();

        StringReader stream = new StringReader( xmlTemplate.Trim() );

        FieldItem itemField = new FieldItem();
        MatchValue matchValue = new MatchValue();

        Boolean isMatch = false;

        XmlReader reader = XmlReader.Create( stream );

        while (reader.Read())
        {
          if (reader.IsStartElement())
          {
            switch (reader.Name)
            {
              case "fileList":
                newTemplateXml.FileList = new FileList();
                break;

              case "extension":
                // ReadInnerXml consumes the element through its end tag, so the loop resumes after
                // it.
                newTemplateXml.FileList.Extension = reader.ReadInnerXml();
                break;

              case "separator":
                newTemplateXml.FileList.Separator = reader.ReadInnerXml();
                break;

              case "dataPosition":
                newTemplateXml.FileList.FirstPositionData = Int32.Parse(reader.ReadInnerXml());
                break;

              case "barTypeConcatReason":
                newTemplateXml.FileList.BarTypeConcatReason = (reader.ReadInnerXml() == "yes");
                break;
              
              case "deleteAllBeforeImport":
                newTemplateXml.FileList.DeleteAllBeforeImport = (reader.ReadInnerXml() == "yes");
                break;

              case "column":
                // Column letters become a zero-based index, so "C" is stored as 2.
                itemField.Column = ExcelColumnNameToNumber(reader.ReadInnerXml()) ;
                break;

              case "split":
                itemField.Splitted = reader.ReadInnerXml() == "yes";
                break;
              
              case "splitPosition":
                String strSplitPos = reader.ReadInnerXml();
                Boolean bSplitPos = Int32.TryParse(strSplitPos, out int iSplitPos);
                // Empty or non-numeric split positions become -1, which disables splitting in
                // GetValue.
                itemField.SplitPosition = !String.IsNullOrEmpty(strSplitPos) && bSplitPos ? iSplitPos : -1;
                break;

              case "default":
                itemField.DefaultValue = reader.ReadInnerXml();
                break;

              case "matchValues":
                itemField.MatchValues = new List<MatchValue>();
                isMatch = true;
                break;

              case "value":
                matchValue = new MatchValue();
                isMatch = true;
                break;

              case "externalValue":
                matchValue.ExternalValue = reader.ReadInnerXml();
                isMatch = true;
                break;

              case "bralaviaValue":
                String strBralaviaValue = reader.ReadInnerXml();
                Boolean bBralaviaValue = Int32.TryParse(strBralaviaValue, out int iBralaviaValue);
                // Empty or non-numeric values map to 0.
                matchValue.BralaviaValue = !String.IsNullOrEmpty(strBralaviaValue) && bBralaviaValue ? iBralaviaValue : 0;
                isMatch = true;
                break;

              case "inputDateFormat":
                itemField.InputDateFormat = reader.ReadInnerXml();
                break;

              default:
                // Any element not listed above, other than root, starts a new field item named
                // after the element, and that name is matched against BarredList property names.
                if (reader.Name != "root")
                {
                  itemField = new FieldItem();
                  itemField.Name = reader.Name;
                }
                break;
            }
          }
          else if (!String.IsNullOrEmpty(itemField.Name))
          {
            // A non-start node after match-related elements appends the current match value and
            // clears the flag; otherwise it registers the current field item, once.
            if (isMatch)
            {
              itemField.MatchValues.Add(matchValue);
              isMatch = false;
            }
            else if (!newTemplateXml.FieldItems.Contains(itemField))
            {
              newTemplateXml.FieldItems.Add(itemField);
            }
          }
        }
        return newTemplateXml;
      }
      catch(Exception ex)
      {
        Log.Exception(ex);
        return null;
      }
    }

    /// <summary>
    /// Reports which mapped value-type properties lack a default in the template; it is separate
    /// from import and does not read a workbook.
    /// </summary>
    public List<FieldItem> CheckXmlTemplate()
    {
      List<FieldItem> lstValuesToReview = new List<FieldItem>();
      PropertyInfo[] properties = typeof(BarredList).GetProperties();

      for (int i = 0; i < properties.Length; i++)
      {
        PropertyInfo property = properties[i];
        FieldItem field = templateXml.FieldItems.Find(fi => fi.Name == property.Name);
        // Mapped value-type properties with no default are returned for review, since an empty cell would
        // leave them without a value.
        if (property.PropertyType.IsValueType && field != null)
        {
          if (field.DefaultValue == null || String.IsNullOrEmpty(field.DefaultValue.ToString()))
            lstValuesToReview.Add(field);
        }      
      }

      return lstValuesToReview;
    }
    /// <summary>
    ///  Converts excel column letter to number
    ///  I.E. A=>0, P=15, AA=26, etc
    /// </summary>  
    public int ExcelColumnNameToNumber(string columnName)
    {
      // An empty name returns -1, the same "no column" marker that GetValue checks.
      if (string.IsNullOrEmpty(columnName)) return -1;

      columnName = columnName.ToUpperInvariant();

      int sum = 0;

      for (int i = 0; i < columnName.Length; i++)
      {
        // Reads the letters as base-26 digits from A=1 to Z=26 and subtracts 1 at the end. For
        // example, "AB" gives 1, then 1*26+2=28, and returns 27.
        sum *= 26;
        sum += (columnName[i] - 'A' + 1);
      }

      return sum - 1;
    }
    #endregion

  }
}
