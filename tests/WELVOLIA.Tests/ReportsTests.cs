using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using iTextSharp.text.pdf;
using WELVOLIA.Common;
using WELVOLIA.Common.GenericReport;
using WELVOLIA.Common.Utilities.Extensions;
using Xunit;

namespace WELVOLIA.Tests
{
  // Reports, documents, imports and mailing: the document templates. A PDF form filled from
  // its template (TemplatePDF), an Excel template filled and read back (TemplateExcel, through the
  // SpreadsheetGear replacement on NPOI), and the Word template and Office version check against the
  // Office stand-in (Office is not installed: the code's own checks answer so).
  [Collection("Core")]
  public class ReportsTests
  {
    private static String NewFile(String Name)
    {
      String _dir = Path.Combine(TestFolder.Root, "reports-" + Guid.NewGuid().ToString("N"));
      Directory.CreateDirectory(_dir);
      return Path.Combine(_dir, Name);
    }

    // A one-page PDF form with the text fields given (multi-line).
    private static String WritePdfForm(params String[] FieldNames)
    {
      String _path = NewFile("form.pdf");
      using (FileStream _fs = new FileStream(_path, FileMode.Create))
      {
        iTextSharp.text.Document _doc = new iTextSharp.text.Document(iTextSharp.text.PageSize.A4);
        PdfWriter _writer = PdfWriter.GetInstance(_doc, _fs);
        _doc.Open();
        _doc.Add(new iTextSharp.text.Paragraph("Jackpot form"));
        Int32 _top = 760;
        foreach (String _name in FieldNames)
        {
          TextField _field = new TextField(_writer, new iTextSharp.text.Rectangle(100, _top - 40, 400, _top), _name);
          _field.Options = BaseField.MULTILINE;
          _writer.AddAnnotation(_field.GetTextField());
          _top -= 60;
        }
        _doc.Close();
      }
      return _path;
    }

    [Fact]
    public void TemplatePdf_ListsTheFormFieldsOfTheTemplate()
    {
      TemplatePDF _template = new TemplatePDF(WritePdfForm("NAME", "AMOUNT"));

      List<String> _fields = _template.Fields();

      Assert.Equal(2, _fields.Count);
      Assert.Contains("NAME", _fields);
      Assert.Contains("AMOUNT", _fields);
    }

    [Fact]
    public void TemplatePdf_FillsTheFieldsAndEndsEveryLineOfAMultiLineValue()
    {
      TemplatePDF _template = new TemplatePDF(WritePdfForm("NAME", "AMOUNT"));
      String _out = NewFile("filled.pdf");

      // One piece stays as it is; several pieces (CRLF, LF or a literal \n) each end in a new line.
      _template.SetField("AMOUNT", "1,250.00");
      _template.SetField("NAME", "JOHN\\nSMITH");
      _template.SaveAs(_out);

      // The filled form is flattened: no fields remain, the values are drawn on the page.
      PdfReader _reader = new PdfReader(_out);
      try
      {
        Assert.Empty(_reader.AcroFields.Fields);
        String _drawn = StreamTexts(_reader);
        Assert.Contains("(1,250.00)", _drawn);
        Assert.Contains("(JOHN)", _drawn);
        Assert.Contains("(SMITH)", _drawn);
        Assert.DoesNotContain("JOHN\\\\nSMITH", _drawn);
      }
      finally
      {
        _reader.Close();
      }
    }

    // The text of every content stream of the PDF (page contents and field appearances).
    private static String StreamTexts(PdfReader Reader)
    {
      System.Text.StringBuilder _sb = new System.Text.StringBuilder();
      for (Int32 _idx = 1; _idx < Reader.XrefSize; _idx++)
      {
        PrStream _stream = Reader.GetPdfObject(_idx) as PrStream;
        if (_stream != null)
        {
          _sb.Append(System.Text.Encoding.ASCII.GetString(PdfReader.GetStreamBytes(_stream)));
        }
      }
      return _sb.ToString();
    }

    [Fact]
    public void TemplatePdf_CreateChoosesTheTemplateByExtension()
    {
      String _pdf = WritePdfForm("NAME");

      Assert.IsType<TemplatePDF>(Template.Create(_pdf));
      Assert.Null(Template.Create(NewFile("report.txt")));
    }

    // An xlsx template the test writes: a label in A1, the value cell B1 left empty.
    private static MemoryStream WriteExcelTemplate()
    {
      SpreadsheetGear.IWorkbook _book = SpreadsheetGear.Factory.GetWorkbook();
      _book.Worksheets[0].Cells["A1"].Value = "Customer";
      _book.Worksheets[0].Cells["A2"].Value = "Amount";
      MemoryStream _ms = new MemoryStream();
      _book.SaveToStream(_ms, SpreadsheetGear.FileFormat.OpenXMLWorkbook);
      _book.Close();
      _ms.Position = 0;
      return _ms;
    }

    [Fact]
    public void TemplateExcel_FillsTheCellsNamedByTheFieldsAndKeepsTheTemplate()
    {
      TemplateExcel _template = new TemplateExcel(WriteExcelTemplate());
      _template.m_template_ext = ".xlsx";

      _template.SetField("B1", "ANNA\nLEE");
      _template.SetField("B2", "300");
      Stream _result = _template.GetStream();

      Assert.NotNull(_result);
      String _path = NewFile("filled.xlsx");
      Template.Save(_result, _path);
      SpreadsheetGear.IWorkbook _book = SpreadsheetGear.Factory.GetWorkbook(_path);
      SpreadsheetGear.IWorksheet _sheet = _book.Worksheets[0];
      Assert.Equal("Customer", _sheet.Cells["A1"].Text);
      Assert.Equal("ANNA" + Environment.NewLine + "LEE" + Environment.NewLine, _sheet.Cells["B1"].Text);
      Assert.Equal("300", _sheet.Cells["B2"].Text);
      _book.Close();
    }

    [Fact]
    public void TemplateExcel_AddsTheImagesOfTheTemplate()
    {
      TemplateExcel _template = new TemplateExcel(WriteExcelTemplate());
      _template.m_template_ext = ".xlsx";
      Byte[] _png;
      using (Bitmap _bmp = new Bitmap(8, 8))
      using (MemoryStream _ms = new MemoryStream())
      {
        _bmp.Save(_ms, System.Drawing.Imaging.ImageFormat.Png);
        _png = _ms.ToArray();
      }

      _template.SetImage(_png, new Rectangle(10, 20, 40, 40));
      Stream _result = _template.GetStream();

      Assert.NotNull(_result);
      _result.Position = 0;
      NPOI.XSSF.UserModel.XSSFWorkbook _book = new NPOI.XSSF.UserModel.XSSFWorkbook(_result);
      Assert.Single(_book.GetAllPictures());
    }

    // An image set to scale to fit its rectangle is added too.
    [Fact]
    public void TemplateExcel_AddsAnImageSetToScaleToFit()
    {
      TemplateExcel _template = new TemplateExcel(WriteExcelTemplate());
      _template.m_template_ext = ".xlsx";
      Byte[] _png;
      using (Bitmap _bmp = new Bitmap(8, 8))
      using (MemoryStream _ms = new MemoryStream())
      {
        _bmp.Save(_ms, System.Drawing.Imaging.ImageFormat.Png);
        _png = _ms.ToArray();
      }

      _template.SetScaleImage(_png, new RectangleF(10, 20, 40, 40));
      Stream _result = _template.GetStream();

      Assert.NotNull(_result);
      _result.Position = 0;
      Assert.Single(new NPOI.XSSF.UserModel.XSSFWorkbook(_result).GetAllPictures());
    }

    // An image given as a string turns back into the same bytes.
    [Fact]
    public void BralaviaImage_StringTurnsBackIntoTheImageBytes()
    {
      Byte[] _png;
      using (Bitmap _bmp = new Bitmap(7, 5))
      using (MemoryStream _ms = new MemoryStream())
      {
        _bmp.SetPixel(3, 2, Color.Red);
        _bmp.Save(_ms, System.Drawing.Imaging.ImageFormat.Png);
        _png = _ms.ToArray();
      }
      SetGeneralParams(new Dictionary<String, String>());
      BralaviaImage _image = new BralaviaImage(Image.FromStream(new MemoryStream(_png)));

      Assert.Equal(_image.imageToByteArray(), Convert.FromBase64String(_image.ImageToString()));
    }

    // A generic report (GenericReport): its sheets rendered by ToolPDF into one PDF, a header row with
    // the texts of its columns, the numbers formatted by column type, and the header's parameter
    // variables replaced from the report's filter parameters (ReportToolGetDataService.IsCreatePDF hands
    // on to the internal ToolPDF).
    [Fact]
    public void GenericReport_RendersItsSheetsToAPdfWithTheColumnTexts()
    {
      DataTable _data = new DataTable("Sessions");
      _data.Columns.Add("Terminal", typeof(String));
      _data.Columns.Add("Plays", typeof(Int32));
      _data.Columns.Add("NetWin", typeof(Decimal));
      _data.Rows.Add("EGM-001", 42, 1234.5m);
      _data.Rows.Add("EGM-002", DBNull.Value, 12.5m);
      ReportToolCustomFilter _filter = new ReportToolCustomFilter();
      _filter.ShowPrint = true;
      _filter.Variables = new VariableDTO[]
      {
        new VariableDTO { Name = "[FROM]", Type = VariableType.Parameter, MetaDataOne = "@pFrom", MetaDataTwo = "yyyy-MM-dd" },
        new VariableDTO { Name = "[USER]", Type = VariableType.CurrentUser, MetaDataOne = "UserName" },
      };
      _filter.dbParameters = new SqlParameter[] { new SqlParameter("@pFrom", new DateTime(2026, 3, 1)) };
      CreatePDFRequest _request = new CreatePDFRequest();
      _request.FileName = NewFile("report.pdf");
      _request.UserName = "OPERATOR";
      _request.Header = "<p>Daily report from [FROM] by [USER]</p>";
      _request.Footer = "<p>End of report</p>";
      _request.Filters = _filter;
      _request.Sheets = new List<ReportToolDesignSheetsDataDTO> { new ReportToolDesignSheetsDataDTO { DataReport = _data } };

      Assert.True(new ReportToolGetDataService().IsCreatePDF(_request));
      PdfReader _reader = new PdfReader(_request.FileName);
      try
      {
        Assert.Equal(1, _reader.NumberOfPages);
        String _drawn = StreamTexts(_reader);
        Assert.Contains("Daily report from 2026-03-01 by OPERATOR", _drawn);
        Assert.Contains("(Terminal)", _drawn);
        Assert.Contains("(NetWin)", _drawn);
        Assert.Contains("(EGM-002)", _drawn);
        // Integers as they are (a null as 0), decimals of 100 or more with group separators.
        Assert.Contains("(42)", _drawn);
        Assert.Contains("(0)", _drawn);
        Assert.Contains("(" + 1234.5m.ToString("0,0.00") + ")", _drawn);
        Assert.Contains("(12.50)", _drawn.Replace(",", "."));
        Assert.Contains("End of report", _drawn);
      }
      finally
      {
        _reader.Close();
      }
    }

    // The hourly coin in mail (MailingInstance CoinInReport): its HTML is the template of the resources with the
    // period, the column headers and one row a site from the statistics; the summary row (site 9999) shows no last
    // reported date, a site without a name takes the site name of the general params, the take out % is rounded.
    // Progressives import: with no handler on its row event, a read error is still
    // written to the log instead of throwing.
    [Fact]
    public void ProgressivesImport_LogsAReadErrorWithNoHandlerSubscribed()
    {
      String _log = NewFile("import.log");

      new ProgressivesJackpotImport(_log).setErrorEvent();

      Assert.True(File.Exists(_log));
    }

    // Blacklist import with the default file type: the sheet is read with the spreadsheet layout (headers on
    // its first row) and its rows are counted before they are written (no database here to write them in).
    [Fact]
    public void BlacklistImport_WithTheDefaultFileTypeReadsTheSpreadsheetLayout()
    {
      String _path = NewFile("blacklist.xlsx");
      SpreadsheetGear.IWorkbook _book = SpreadsheetGear.Factory.GetWorkbook();
      _book.Worksheets[0].Cells["A1"].Value = "NOMBRE";
      _book.Worksheets[0].Cells["A2"].Value = "ANNA";
      _book.SaveAs(_path, SpreadsheetGear.FileFormat.OpenXMLWorkbook);
      _book.Close();
      SetGeneralParams(new Dictionary<String, String>());
      WELVOLIA.Common.Entrances.BlacklistImport _import = new WELVOLIA.Common.Entrances.BlacklistImport(null);
      Int32 _rows = -1;
      _import.OnRowUpdated += (Object Sender, ImportEventArgs E) => { _rows = E.RowCount; };

      try
      {
        _import.Import(_path);
      }
      catch (NullReferenceException)
      {
        // The transaction the rows are written in: none without a database.
      }
      Assert.Equal(1, _rows);
    }

    [Fact]
    public void CoinInReport_BuildsTheMailHtmlFromTheSiteStatistics()
    {
      SetGeneralParams(new Dictionary<String, String> { { "Site.Name", "Casino Norte" } });
      TYPE_MAILING_COIN_IN_REPORT _site = new TYPE_MAILING_COIN_IN_REPORT();
      _site.site_id = "12";
      _site.site_name = "Sala Sur";
      _site.date_from = new DateTime(2026, 3, 1, 8, 0, 0);
      _site.date_to = new DateTime(2026, 3, 1, 14, 0, 0);
      _site.last_reported_date = new DateTime(2026, 3, 1, 13, 55, 0);
      _site.take_out_percentage = 12.3456m;
      _site.head_count = 57;
      TYPE_MAILING_COIN_IN_REPORT _total = new TYPE_MAILING_COIN_IN_REPORT();
      _total.site_id = "9999";
      _total.last_reported_date = new DateTime(2026, 3, 1, 13, 0, 0);
      _total.head_count = 80;

      String _html = new CoinInReport(new List<TYPE_MAILING_COIN_IN_REPORT> { _site, _total }).GetHTML();

      Assert.Contains(_site.date_from.ToString("g") + " - " + _site.date_to.ToString("g"), _html);
      Assert.Contains("<th>Take Out %</th>", _html);
      Assert.DoesNotContain("@", _html);
      Assert.Contains("<b>Sala Sur</b>", _html);
      Assert.Contains("<b>" + _site.last_reported_date.ToString("g") + "</b>", _html);
      Assert.Contains("<td style=\"text-align:right\">12.35 %</td>", _html);
      Assert.Contains("<b>Casino Norte</b></td>" + Environment.NewLine + "<td style=\"text-align:left\"><b></b></td>", _html);
      Assert.DoesNotContain(_total.last_reported_date.ToString("g"), _html);
      Assert.Contains("<td style=\"text-align:right\">80</td>", _html);
    }

    // The terminal report columns of every cached terminal: with no table of its own the caller gets back a
    // new one, a row per terminal with its provider columns.
    [Fact]
    public void TerminalReport_BuildsATableOfEveryCachedTerminalForANullTable()
    {
      System.Reflection.FieldInfo _cache = typeof(TerminalReport).GetField("m_terminal_data", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);
      DataTable _terminals = new DataTable();
      DataTable _table = null;

      foreach (String _column in new String[] { "te_terminal_id", "pv_name", "te_vendor_id", "te_name", "te_floor_id", "te_iso_code" })
      {
        _terminals.Columns.Add(_column, typeof(String));
      }
      _terminals.Columns.Add("te_sas_accounting_denom", typeof(Decimal));
      _terminals.Rows.Add("15", "Provider A", "Vendor A", "EGM-015", "F1", "EUR", 0.01m);
      _terminals.Rows.Add("16", "Provider B", "Vendor B", "EGM-016", "F2", "EUR", DBNull.Value);
      _cache.SetValue(null, _terminals);
      try
      {
        Assert.True(TerminalReport.GetReportDataTable(ref _table, ReportType.Provider));

        Assert.NotNull(_table);
        Assert.Equal(2, _table.Rows.Count);
        Assert.Equal("16", _table.Rows[1]["te_terminal_id"]);
        Assert.Equal("EGM-016", _table.Rows[1]["te_name"]);
        Assert.Equal("Provider A", _table.Rows[0]["pv_name"]);
      }
      finally
      {
        _cache.SetValue(null, new DataTable());
      }
    }

    // In a multisite center each cached terminal gives one row of the table built for a null table, with its
    // site beside its terminal id, so the columns filled by position stay on its row.
    [Fact]
    public void TerminalReport_BuildsOneRowPerTerminalWithItsSiteInACenter()
    {
      System.Reflection.BindingFlags _static = System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static;
      System.Reflection.FieldInfo _cache = typeof(TerminalReport).GetField("m_terminal_data", _static);
      System.Reflection.FieldInfo _center = typeof(TerminalReport).GetField("m_is_center", _static);
      DataTable _terminals = new DataTable();
      DataTable _table = null;

      foreach (String _column in new String[] { "te_terminal_id", "te_site_id", "pv_name", "te_vendor_id", "te_name", "te_floor_id", "te_iso_code" })
      {
        _terminals.Columns.Add(_column, typeof(String));
      }
      _terminals.Columns.Add("te_sas_accounting_denom", typeof(Decimal));
      _terminals.Rows.Add("15", "3", "Provider A", "Vendor A", "EGM-015", "F1", "EUR", 0.01m);
      _terminals.Rows.Add("15", "4", "Provider B", "Vendor B", "EGM-415", "F2", "EUR", DBNull.Value);
      _cache.SetValue(null, _terminals);
      _center.SetValue(null, true);
      try
      {
        Assert.True(TerminalReport.GetReportDataTable(ref _table, ReportType.Provider));

        Assert.Equal(2, _table.Rows.Count);
        Assert.Equal("4", _table.Rows[1]["te_site_id"]);
        Assert.Equal("EGM-415", _table.Rows[1]["te_name"]);
      }
      finally
      {
        _center.SetValue(null, false);
        _cache.SetValue(null, new DataTable());
      }
    }

    // Two documents of the same name and bytes are equal, whichever arrays hold them; another name or
    // other bytes are not.
    [Fact]
    public void ReadOnlyDocuments_AreEqualByNameAndBytes()
    {
      WELVOLIA.CommonA.ReadOnlyDocument _doc = new WELVOLIA.CommonA.ReadOnlyDocument("a.txt", new Byte[] { 1, 2, 3 });

      Assert.True(_doc.Equals(new WELVOLIA.CommonA.ReadOnlyDocument("a.txt", new Byte[] { 1, 2, 3 })));
      Assert.False(_doc.Equals(new WELVOLIA.CommonA.ReadOnlyDocument("b.txt", new Byte[] { 1, 2, 3 })));
      Assert.False(_doc.Equals(new WELVOLIA.CommonA.ReadOnlyDocument("a.txt", new Byte[] { 1, 2, 4 })));
    }

    // Adds the given "Group.Subject" values to the process-wide general params (keeping the others), and the
    // English texts of the resources (no database).

    private static void SetGeneralParams(IDictionary<String, String> Values)
    {
      TestGeneralParams.Set(Values);
      Resource.WGDBInitialized = false;
      Resource.Init("en-US");
    }
  }
}
