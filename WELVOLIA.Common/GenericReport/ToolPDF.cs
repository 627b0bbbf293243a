/*
 * Writes a Letter-size PDF file from HTML. The request's header, one table per data sheet and the
 * footer are joined into one string and parsed by iTextSharp's XMLWorker together with a fixed
 * stylesheet. When the filters ask for printing, placeholders in the header and footer are first
 * replaced with general-parameter values, current-user fields or formatted filter parameters.
 * GetFormat formats table cells by column type: numbers are right-aligned, and other values are
 * centred and escaped.
 */
using iTextSharp.text;
using iTextSharp.text.pdf;
using iTextSharp.tool.xml;
using System;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Text;

namespace WELVOLIA.Common.GenericReport
{
  internal static class ToolPDF
  {
    /// <summary>
    /// Create PDF Document 
    /// </summary>
    public static Boolean Create(CreatePDFRequest requestPDF)
    {
      StringBuilder _sb;
      MemoryStream _uiMs;
      MemoryStream _string_css_ms;

      _sb = new StringBuilder();

      using (Document _document = new Document(PageSize.Letter))
      {
        // FileMode.Create overwrites any existing file at FileName. The writer must be attached
        // before Open so that the document's output goes to it.
        PdfWriter _write_pdf = PdfWriter.GetInstance(_document, new FileStream(requestPDF.FileName, FileMode.Create));

        _document.Open();


        // Header, sheets and footer make one HTML string in that order; each sheet adds only its
        // DataReport table, with no title.
        _sb.Append(HTMLReplace(requestPDF.Header, requestPDF));
        foreach (ReportToolDesignSheetsDataDTO _sheet_with_data in requestPDF.Sheets)
        {
          _sb.Append(ToHTML(_sheet_with_data.DataReport));
        }

        _sb.Append(HTMLReplace(requestPDF.Footer, requestPDF));

        _uiMs = GetMemoryStream(_sb.ToString());
        _string_css_ms = GetMemoryStream(GetCSS());

        // Parsing must happen while the document is open. Leaving the using block closes the
        // document, which completes the file.
        XMLWorkerHelper.GetInstance().ParseXHtml(_write_pdf, _document, _uiMs, _string_css_ms);
        _uiMs.Dispose();
        _string_css_ms.Dispose();
      }
      // Returns true on every path that doesn't throw; failures surface as exceptions to the
      // caller.
      return true;
    }

    /// <summary>
    /// Renders one header row of column names and one row per DataRow, with each cell built by
    /// GetFormat. A table with no rows still yields the header row.
    /// </summary>
    private static String ToHTML(DataTable Data)
    {
      StringBuilder _sb;

      _sb = new StringBuilder();
      _sb.Append("<div>                                                                      ");
      _sb.Append("  <table>                                                                  ");
      _sb.Append("    <tr>                                                                   ");
      foreach (DataColumn _dc in Data.Columns)
      {
        // Column names are HTML-escaped, so characters such as '<' or '&' are shown as text.
        _sb.Append(String.Format("      <th>{0}</th>              ", System.Net.WebUtility.HtmlEncode(_dc.ColumnName)));
      }

      _sb.Append("    </tr>                                                                  ");


      foreach (DataRow _dr in Data.Rows)
      {
        _sb.Append("    <tr>                                                                 ");
        foreach (DataColumn _dc in Data.Columns)
        {
          _sb.Append(GetFormat(_dr, _dc));                                                    
        }
        _sb.Append("    </tr>                                                                ");
      }

      _sb.Append("  </table>                                                                 ");
      _sb.Append("</div>                                                                     ");

      return _sb.ToString();
    }

    /// <summary>
    /// Picks the cell markup from the column's declared type, not from the value. Int16, Int32,
    /// Int64, Decimal and Double columns are right-aligned. Every other type, including Single,
    /// Byte and the unsigned integers, falls to the centred text case.
    /// </summary>
    private static String GetFormat(DataRow Row, DataColumn Column)
    {
      String _os_value;
      TypeCode _typecode;

      _os_value = String.Empty;

      _typecode = Type.GetTypeCode(Column.DataType);

      switch (_typecode)
      {
        case TypeCode.Int16:
        case TypeCode.Int32:
        case TypeCode.Int64:

          Int64 _int64;
          if (Row[Column] == null) { _int64 = 0; }
          // The value is round-tripped through its string. A DBNull gives an empty string, which
          // fails to parse, so the cell shows 0. Format 0 adds no grouping, so 1234567 prints as
          // 1234567.
          if (!Int64.TryParse(Row[Column].ToString(), out _int64)) { _int64 = 0; }
          _os_value = String.Format("<td class='td-right'>{0}</td>", _int64.ToString("0"));
          break;

        case TypeCode.Decimal:
          decimal _decimal;
          if (Row[Column] == null) { _decimal = 0; }
          if (!decimal.TryParse(Row[Column].ToString(), out _decimal)) { _decimal = 0; }

          // Three cases: zero prints as 0, magnitudes under 100 get two decimals (12.5 becomes
          // 12.50), and larger ones also get group separators (1234.5 becomes 1,234.50 with the
          // current culture's separators).
          if (_decimal == decimal.Zero)
          {
            _os_value = String.Format("<td class='td-right'>{0}</td>", _decimal.ToString("0"));
          }
          else if (Math.Abs(_decimal) < 100)
          {
            _os_value = String.Format("<td class='td-right'>{0}</td>", _decimal.ToString("0.00"));
          }
          else
          {
            _os_value = String.Format("<td class='td-right'>{0}</td>", _decimal.ToString("0,0.00"));
          }

          break;

        case TypeCode.Double:
          Double _double;
          if (Row[Column] == null) { _double = 0; }
          if (!Double.TryParse(Row[Column].ToString(), out _double)) { _double = 0; }

          // Same three ranges as for Decimal. For example, 99.999 is under 100 yet rounds to
          // 100.00 without a group separator.
          if (_double == 0)
          {
            _os_value = String.Format("<td class='td-right'>{0}</td>", _double.ToString("0"));
          }
          else if (Math.Abs(_double) < 100)
          {
            _os_value = String.Format("<td class='td-right'>{0}</td>", _double.ToString("0.00"));
          }
          else
          {
            _os_value = String.Format("<td class='td-right'>{0}</td>", _double.ToString("0,0.00"));
          }
          break;

        default:
          if (Row[Column] == null)
          {
            _os_value = String.Empty;
          }
          else
          {
            _os_value = System.Net.WebUtility.HtmlEncode(Row[Column].ToString());
          }
          // Non-numeric values are centred and HTML-escaped. DBNull renders as an empty cell.
          _os_value = String.Format("<td class='td-center'>{0}</td>", _os_value);
          break;
      }
      return _os_value;
    }

    /// <summary>
    /// The stylesheet XMLWorker applies to the whole HTML; it defines the td-right and td-center
    /// classes that GetFormat emits.
    /// </summary>
    private static String GetCSS()
    {
      String _os_css = @"
      <style type='text/css'>
          html {
            font-family:Lucida Sans Unicode;
           
          }         

          table {
            border-collapse: separate;
            border-spacing: 2px;
            width: 100%;
            border:none;           
          }

          th {
            border: 1px solid #d9d6d6;
            text-align :center;      
            font-weight:bold; 
            font-size:8px;
            padding: 5px;
            background-color :#d9d6d6;
          }

         td {                        
            font-size:8px;
            padding: 5px;
          }

          .td-right{
            text-align: right;
            border-bottom: 1px solid #ddd; 
          }

          .td-center{
            text-align: center;
            border-bottom: 1px solid #ddd; 
          }

          .td-left{
            text-align: left;
            border-bottom: 1px solid #ddd; 
          }

      </style>
      ";

      return _os_css;
    }

    private static MemoryStream GetMemoryStream(String uiHTML)
    {
      MemoryStream _memoryStream;

      // Wraps the string's UTF-8 bytes for XMLWorker; Create disposes the stream after parsing.
      _memoryStream = new System.IO.MemoryStream(Encoding.UTF8.GetBytes(uiHTML));

      return _memoryStream;
    }

    /// <summary>
    /// Replaces each variable's Name wherever it occurs (ordinal, case-sensitive) with its value,
    /// in list order, so a value that contains a later variable's name is replaced as well. Nothing
    /// changes unless ShowPrint is set and Variables is non-null, and variable types other than the
    /// three handled are left as they are.
    /// </summary>
    private static String HTMLReplace(String source, CreatePDFRequest request)
    {
      String _string_html;

      _string_html = source;
      if (request.Filters.ShowPrint && request.Filters.Variables != null)
      {
        foreach (VariableDTO _variable in request.Filters.Variables)
        {
          switch (_variable.Type)
          {
            case VariableType.GeneralParam:
              _string_html = _string_html.Replace(_variable.Name, GetGPValue(_variable.MetaDataOne, _variable.MetaDataTwo));
              break;

            case VariableType.CurrentUser:
              _string_html = _string_html.Replace(_variable.Name, GetCurrentUserValue(_variable.MetaDataOne, request));
              break;

            case VariableType.Parameter:
              _string_html = _string_html.Replace(_variable.Name, GetParameterValue(_variable.MetaDataOne, _variable.MetaDataTwo, request));
              break;
          }
        }
      }
      return _string_html;
    }

    // General Param Values
    private static String GetGPValue(String group, String subject)
    {
      // Looks up the general parameter by group and subject, passing String.Empty as the third
      // argument.
      return GeneralParam.GetString(group, subject, String.Empty);
    }

    // Current User Values
    private static String GetCurrentUserValue(String property, CreatePDFRequest request)
    {
      String _os_result;

      _os_result = String.Empty;

      // Matching ignores case, so UserName and USERNAME both select request.UserName; any other
      // property gives an empty string.
      switch (property.ToLower())
      {
        case "username":
          _os_result = request.UserName;
          break;
        case "userfullname":
          _os_result = request.UserFullName;
          break;
      }

      return _os_result;
    }

    // Parameter Values
    private static String GetParameterValue(String nameParameter, String format, CreatePDFRequest request)
    {
      String _os_result;
      SqlParameter _dbParameter;

      _os_result = String.Empty;
      _dbParameter = null;

      // Filters must actually be a ReportToolCustomFilter, or this cast throws
      // InvalidCastException; the first parameter whose name matches exactly is used.
      foreach (SqlParameter _DBParameter in ((ReportToolCustomFilter)request.Filters).dbParameters)
      {

        if (_DBParameter.ParameterName == nameParameter)
        {
          _dbParameter = _DBParameter;
          break;
        }
      }

      // A missing parameter or a null value prints as an empty string.
      if (_dbParameter == null || _dbParameter.Value == null) { return _os_result; }

      TypeCode _typecode;

      // Formatting follows the runtime type of the value; types not handled below, such as DBNull
      // or Guid, print as empty.
      _typecode = Type.GetTypeCode(_dbParameter.Value.GetType());

      switch (_typecode)
      {
        case TypeCode.Int16:
        case TypeCode.Int32:
        case TypeCode.Int64:

          Int64 _int64;
          if (Int64.TryParse(_dbParameter.Value.ToString(), out _int64))
          {
            // Numbers are shown only when a format is given and are otherwise empty. For example,
            // Int32 1500 with format N0 gives 1,500 under an en-US culture.
            if (!String.IsNullOrEmpty(format))
            {
              _os_result = _int64.ToString(format);
            }
          }
          break;

        case TypeCode.Decimal:
          decimal _decimal;
          if (decimal.TryParse(_dbParameter.Value.ToString(), out _decimal))
          {
            if (!String.IsNullOrEmpty(format))
            {
              _os_result = _decimal.ToString(format);
            }
          }
          break;

        case TypeCode.Double:
          Double _double;
          if (Double.TryParse(_dbParameter.Value.ToString(), out _double))
          {
            if (!String.IsNullOrEmpty(format))
            {
              _os_result = _double.ToString(format);
            }
          }
          break;

        case TypeCode.String:
          // Strings are inserted unchanged, without HTML escaping and regardless of format.
          _os_result = _dbParameter.Value.ToString();
          break;

        case TypeCode.DateTime:
          DateTime _dt;
          // The date is re-parsed from its default current-culture string, so fractions of a
          // second are lost before the format is applied.
          if (DateTime.TryParse(_dbParameter.Value.ToString(), out _dt))
          {
            if (!String.IsNullOrEmpty(format))
            {
              _os_result = _dt.ToString(format);
            }
          }
          break;

        case TypeCode.Boolean:
          Boolean _bol;
          if (Boolean.TryParse(_dbParameter.Value.ToString(), out _bol))
          {
            // Booleans ignore the format and print as True or False.
            _os_result = _bol ? Boolean.TrueString : Boolean.FalseString;
          }
          break;
      }

      return _os_result;
    }



  }
}
