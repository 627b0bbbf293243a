/*
 * Renders a report to a letter-size PDF file by first building one HTML string and then letting
 * iTextSharp's XMLWorker lay it out with a fixed stylesheet. Create concatenates the header, one
 * table per sheet from ToHTML, and the footer. HTMLReplace substitutes printable variables into
 * header and footer, taking values from general parameters, the requesting user, or filter
 * SqlParameters. GetFormat decides how each cell is formatted and aligned from its column's data
 * type, using the td-right and td-center classes defined in GetCSS.
 */
using System;
using System.Linq;
using iTextSharp.text.pdf;
using iTextSharp.text;
using System.IO;
using System.Text;
using System.Data;
using System.Data.SqlClient;
using iTextSharp.tool.xml;


namespace WELVOLIA.Common.GenericReport
{
  static class ToolPDF
  {
    /// <summary>
    /// Creates the specified request PDF.
    /// </summary>
    /// <param name="requestPDF">The request PDF.</param>
    public static Boolean Create(CreatePDFRequest requestPDF)
    {
      // The whole document text is gathered here before parsing, because XMLWorker receives the
      // body as a single stream.
      StringBuilder _sb = new StringBuilder();

      // Disposing the Document at the end of the using block closes it, which finishes writing the
      // PDF to requestPDF.FileName; FileMode.Create overwrites any existing file of that name.
      using (Document _document = new Document(PageSize.LETTER))
      {
        // Step 2:  
        // we create a writer that listens to the document and directs a PDF-stream to a file
        PdfWriter _writer = PdfWriter.GetInstance(_document, new FileStream(requestPDF.FileName, FileMode.Create));

        // Step 3: Open the document
        _document.Open();

        // Header and footer go through HTMLReplace but sheet tables do not, so variable tokens are
        // substituted only in header and footer.
        _sb.Append(ToolPDF.HTMLReplace(requestPDF.Header, requestPDF));

        // The foreach casts each entry of Sheets to ReportToolDesignSheetsDataDTO, so every sheet
        // must carry a DataReport table; sheets are emitted in array order.
        foreach (ReportToolDesignSheetsDataDTO _sheet in requestPDF.Sheets)
        {
          _sb.Append(ToolPDF.ToHTML(_sheet.DataReport));
        }

        _sb.Append(ToolPDF.HTMLReplace(requestPDF.Footer, requestPDF));


        MemoryStream _msHtml = GetMemoryStream(_sb.ToString());
        MemoryStream _msCss = GetMemoryStream(ToolPDF.GetCSS());

        // XMLWorker reads the HTML and CSS streams and writes the parsed elements into the open
        // document through _writer; an exception here propagates out of Create, which otherwise
        // returns true.
        XMLWorkerHelper.GetInstance().ParseXHtml(_writer, _document, _msHtml, _msCss);

        _msHtml.Dispose();
        _msCss.Dispose();
      }

      return true;
    }// Create


    #region Private Functions
    /// <summary>
    /// Builds a table with one header cell per DataColumn and one row per DataRow, with each cell
    /// produced by GetFormat; the padding spaces in the literals only add whitespace between tags.
    /// </summary>
    private static String ToHTML(DataTable data)
    {

      StringBuilder _sb = new StringBuilder();

      _sb.Append("<div>                                                                      ");
      _sb.Append("  <table>                                                                  ");
      _sb.Append("    <tr>                                                                   ");
      foreach (DataColumn _column in data.Columns)
      {
        // Column names and cell text are HTML-escaped, so characters such as < or & are shown as
        // text.
        _sb.Append("      <th>" + System.Net.WebUtility.HtmlEncode(_column.ColumnName) + "</th>              ");
      }
      _sb.Append("    </tr>                                                                  ");
      foreach (DataRow _row in data.Rows)
      {
        _sb.Append("    <tr>                                                                 ");

        foreach (DataColumn _column in data.Columns)
        {
          _sb.Append(GetFormat(_row, _column));
        }
        _sb.Append("    </tr>                                                                ");
      }
      _sb.Append("  </table>                                                                 ");
      _sb.Append("</div>                                                                     ");

      return _sb.ToString();

    }

    /// <summary>
    /// Gets the format.
    /// </summary>
    /// <param name="row">The row.</param>
    /// <param name="column">The column.</param>
    private static String GetFormat(DataRow row, DataColumn column)
    {
      String _str_result;
      TypeCode _dataTypeCode;

      _str_result = String.Empty;
      // The column's declared DataType, not each value's runtime type, picks the branch, so every
      // cell of a column is formatted the same way.
      _dataTypeCode = Type.GetTypeCode(column.DataType);

      switch (_dataTypeCode)
      {
        case TypeCode.Int16:
        case TypeCode.Int32:
        case TypeCode.Int64:

          long _valueInt;
          // A database NULL arrives as DBNull, whose ToString is empty, so TryParse fails and the
          // cell prints 0; any unparsable text also becomes 0.
          if (row[column] == null)
          {
            _valueInt = 0;
          }
          if (!long.TryParse(row[column].ToString(), out _valueInt))
          {
            _valueInt = 0;
          }

          // Integers use the "0" format, so 1234 shows as 1234 with no group separator, right
          // aligned.
          _str_result = string.Format("<td class='td-right'>{0}</td>", _valueInt.ToString("0"));

          break;

        case TypeCode.Decimal:

          decimal _valueCurrency;
          if (row[column] == null)
          {
            _valueCurrency = 0;
          }
          if (!decimal.TryParse(row[column].ToString(), out _valueCurrency))
          {
            _valueCurrency = 0;
          }

          // Decimals use three formats: zero prints 0, magnitudes under 100 print two decimals
          // (12.5 becomes 12.50, -7 becomes -7.00), and larger ones add group separators (1234.5
          // becomes 1,234.50 in a culture using comma and period).
          if (_valueCurrency == 0)
          {
            _str_result = string.Format("<td class='td-right'>{0}</td>", _valueCurrency.ToString("0"));
          }
          else if (Math.Abs(_valueCurrency) < 100)
          {
            _str_result = string.Format("<td class='td-right'>{0}</td>", _valueCurrency.ToString("0.00"));
          }
          else
          {
            _str_result = string.Format("<td class='td-right'>{0}</td>", _valueCurrency.ToString("0,0.00"));
          }
          break;

        case TypeCode.Double:

          double _valuePercentage;
          if (row[column] == null)
          {
            _valuePercentage = 0;
          }
          if (!double.TryParse(row[column].ToString(), out _valuePercentage))
          {
            _valuePercentage = 0;
          }

          // Doubles follow the same three-way rule as decimals, so 0.5 becomes 0.50 and 2500
          // becomes 2,500.00 in such a culture.
          if (_valuePercentage == 0)
          {
            _str_result = string.Format("<td class='td-right'>{0}</td>", _valuePercentage.ToString("0"));
          }
          else if (Math.Abs(_valuePercentage) < 100)
          {
            _str_result = string.Format("<td class='td-right'>{0}</td>", _valuePercentage.ToString("0.00"));
          }
          else
          {
            _str_result = string.Format("<td class='td-right'>{0}</td>", _valuePercentage.ToString("0,0.00"));
          }
          break;

        // Any other type, including strings and dates, is shown centered as HTML-encoded ToString
        // text, so a DBNull value gives an empty cell.
        default:
          if (row[column] == null)
          {
            _str_result = String.Empty;
          }
          else
          {
            _str_result = System.Net.WebUtility.HtmlEncode(row[column].ToString());
          }

          _str_result = string.Format("<td class='td-center'>{0}</td>", _str_result);
          break;
      }

      return _str_result;
    }

    /// <summary>
    /// The stylesheet fixes 8px table text and defines the classes that GetFormat assigns; Create
    /// passes it to XMLWorker separately from the body HTML.
    /// </summary>
    static private String GetCSS()
    {
      String _css;

      _css = @"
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
      return _css;
    }

    private static MemoryStream GetMemoryStream(String uiHTML)
    {
      return new MemoryStream(Encoding.UTF8.GetBytes(uiHTML));
    }

    /// <summary>
    /// Substitution happens only when Filters.ShowPrint is true and Variables is set; otherwise
    /// source is returned unchanged. Each variable's Name is replaced as literal text at every
    /// occurrence, in array order, so a replacement containing a later variable's Name is replaced
    /// again. For example, a header containing {USER}, with a CurrentUser variable named {USER} and
    /// MetaDataOne "UserName", gets request.UserName in its place.
    /// </summary>
    private static String HTMLReplace(String source, CreatePDFRequest request)
    {
      String _target;

      _target = source;

      if (request.Filters.ShowPrint && request.Filters.Variables != null)
      {
        foreach (VariableDTO _variable in request.Filters.Variables)
        {
          switch (_variable.Type)
          {
            case VariableType.GeneralParam:
              _target = _target.Replace(_variable.Name, ToolPDF.GetGPValue(_variable.MetaDataOne, _variable.MetaDataTwo));
              break;

            case VariableType.CurrentUser:
              _target = _target.Replace(_variable.Name, ToolPDF.GetCurrentUserValue(_variable.MetaDataOne, request));
              break;

            case VariableType.Parameter:
              _target = _target.Replace(_variable.Name, ToolPDF.GetParameterValue(_variable.MetaDataOne, _variable.MetaDataTwo, request));
              break;

            default:
              break;
          }
        }
      }

      return _target;
    }

    /// <summary>
    /// Reads the general parameter for the given group and subject, with an empty string as the
    /// default.
    /// </summary>
    private static String GetGPValue(String group, String subject)
    {
      return GeneralParam.GetString(group, subject, string.Empty);
    }

    /// <summary>
    /// Matching is case-insensitive via ToLower, so "UserName" and "username" both give
    /// request.UserName; unknown property names yield an empty string.
    /// </summary>
    private static String GetCurrentUserValue(String property, CreatePDFRequest request)
    {
      String _value;

      _value = string.Empty;

      switch (property.ToLower())
      {
        case "username":
          _value = request.UserName;
          break;

        case "userfullname":
          _value = request.UserFullName;
          break;

        default:
          break;
      }

      return _value;
    }

    /// <summary>
    /// Expects request.Filters to be a ReportToolCustomFilter, otherwise the cast throws. The first
    /// SqlParameter whose ParameterName equals nameParameter exactly is used, and a missing
    /// parameter or a null Value gives an empty string.
    /// </summary>
    private static String GetParameterValue(String nameParameter, String format, CreatePDFRequest request)
    {
      String _value;
      SqlParameter _parameter;
      Type _dataType;
      TypeCode _dataTypeCode;

      long _valueInt;
      decimal _valueCurrency;
      double _valuePercentage;
      DateTime _valueDateTime;
      bool _valueBool;

      _value = string.Empty;

      _parameter = null;

      foreach (SqlParameter _p in ((ReportToolCustomFilter)request.Filters).dbParameters)
      {
        if (_p.ParameterName == nameParameter)
        {
          _parameter = _p;
          break;
        }
      }

      if (_parameter == null || _parameter.Value == null)
      {
        return _value;
      }

      // The Value's runtime type chooses the branch. Numbers and dates need a non-empty format or
      // the result stays empty, so an Int32 5 with format "000" gives 005. Strings print as they
      // are, booleans as True or False, and DBNull or other types give an empty string.
      _dataType = _parameter.Value.GetType();
      _dataTypeCode = Type.GetTypeCode(_dataType);
      switch (_dataTypeCode)
      {
        case TypeCode.Int16:
        case TypeCode.Int32:
        case TypeCode.Int64:

          if (long.TryParse(_parameter.Value.ToString(), out _valueInt) && !String.IsNullOrEmpty(format))
          {
            _value = _valueInt.ToString(format);
          }
          break;

        case TypeCode.Decimal:

          if (decimal.TryParse(_parameter.Value.ToString(), out _valueCurrency) && !String.IsNullOrEmpty(format))
          {
            _value = _valueCurrency.ToString(format);
          }
          break;
        case TypeCode.Double:
          if (double.TryParse(_parameter.Value.ToString(), out _valuePercentage) && !String.IsNullOrEmpty(format))
          {
            _value = _valuePercentage.ToString(format);
          }
          break;

        case TypeCode.String:
          _value = _parameter.Value.ToString();
          break;

        case TypeCode.DateTime:
          if (DateTime.TryParse(_parameter.Value.ToString(), out _valueDateTime) && !String.IsNullOrEmpty(format))
          {
            _value = _valueDateTime.ToString(format);
          }
          break;

        case TypeCode.Boolean:
          if (bool.TryParse(_parameter.Value.ToString(), out _valueBool))
          {
            if (_valueBool)
            {
              _value = bool.TrueString;
            }
            else
            {
              _value = bool.FalseString;
            }
          }
          break;

        default:
          break;
      }

      return _value;
    }

    #endregion
  }// ToolPDF
} // WELVOLIA.Common.GenericReport
