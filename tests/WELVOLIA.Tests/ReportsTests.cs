using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using iTextSharp.text.pdf;
using WELVOLIA.Common;
using WELVOLIA.Common.GenericReport;
using WELVOLIA.Common.Utilities.Extensions;
using Xunit;

namespace WELVOLIA.Tests
{
  // Reports, documents, imports and mailing (issue 10): the document templates. A PDF form filled from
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

    // A generic report (GenericReport): its sheets rendered by ToolPDF into one PDF, a header row with
    // the texts of its columns, the numbers formatted by column type, and the header's parameter
    // variables replaced from the report's filter parameters. ToolPDF is internal: called through its
    // public entry point by reflection (ReportToolGetDataService.IsCreatePDF hands on to it).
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

      Type _tool = typeof(CreatePDFRequest).Assembly.GetType("WELVOLIA.Common.GenericReport.ToolPDF", true);
      Object _created = _tool.GetMethod("Create", BindingFlags.Public | BindingFlags.Static).Invoke(null, new Object[] { _request });

      Assert.Equal(true, _created);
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

    // A mailing report attachment (Mailing -> ExcelConversion): the data set read from the mail's XML
    // body written as a workbook, the header rows the mailing gives above the column names and rows;
    // the extension of the format written is given back for the attachment's file name.
    [Fact]
    public void MailingExcel_WritesTheHeaderRowsAndTheTableOfTheReport()
    {
      DataSet _data = new DataSet();
      DataTable _table = _data.Tables.Add("Birthdays");
      _table.Columns.Add("Account", typeof(Int64));
      _table.Columns.Add("Holder", typeof(String));
      _table.Rows.Add(1001L, "ANNA LEE");
      _table.Rows.Add(1002L, "JOHN SMITH");
      Dictionary<String, String> _header = new Dictionary<String, String>();
      _header.Add("SITE", "12 - Casino Norte");
      String _filename = NewFile("BIRTHDAY_REPORT");
      String _ext;

      Assert.True(ExcelConversion.DataSetToExcel(_data, _filename, _header, out _ext));

      Assert.Equal(".xlsx", _ext);
      SpreadsheetGear.IWorkbook _book = SpreadsheetGear.Factory.GetWorkbook(_filename + _ext);
      SpreadsheetGear.IRange _cells = _book.Worksheets[0].Cells;
      Assert.Equal("SITE", _cells["A1"].Text);
      Assert.Equal("12 - Casino Norte", _cells["B1"].Text);
      Assert.Equal("Account", _cells["A3"].Text);
      Assert.Equal("Holder", _cells["B3"].Text);
      Assert.Equal(1002.0, _cells["A5"].Value);
      Assert.Equal("JOHN SMITH", _cells["B5"].Text);
      _book.Close();
    }

    [Fact]
    public void MailingExcel_StatisticsGetTheirPeriodAndTheFileItsExtension()
    {
      DataSet _data = new DataSet();
      _data.Tables.Add("Games").Columns.Add("Game", typeof(String));
      _data.Tables.Add("Providers").Columns.Add("Provider", typeof(String));
      _data.Tables["Providers"].Rows.Add("ACME");
      String _filename = NewFile("GAME_STATISTICS");

      Assert.True(ExcelConversion.GameStatisticsToExcel(_data, new DateTime(2026, 3, 1, 8, 0, 0), new DateTime(2026, 3, 8, 8, 0, 0), ref _filename, new Dictionary<String, String>()));

      Assert.EndsWith(".xlsx", _filename);
      SpreadsheetGear.IWorkbook _book = SpreadsheetGear.Factory.GetWorkbook(_filename);
      SpreadsheetGear.IRange _cells = _book.Worksheets[0].Cells;
      Assert.Equal("From", _cells["A2"].Text);
      Assert.Equal("2026-03-01 08:00", _cells["B2"].Text);
      Assert.Equal("2026-03-08 08:00", _cells["B3"].Text);
      // Several tables: each under its own name.
      Assert.Equal("Games", _cells["A5"].Text);
      Assert.Equal("Providers", _cells["A8"].Text);
      Assert.Equal("ACME", _cells["A10"].Text);
      _book.Close();

      // Without data nothing is written.
      String _none = NewFile("EMPTY");
      Assert.False(ExcelConversion.GameStatisticsToExcel(null, DateTime.Today, DateTime.Today, ref _none, null));
      Assert.False(File.Exists(_none));
    }

    // The hourly coin in mail (MailingInstance CoinInReport): its HTML is the template of the resources with the
    // period, the column headers and one row a site from the statistics; the summary row (site 9999) shows no last
    // reported date, a site without a name takes the site name of the general params, the take out % is rounded.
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

    // Adds the given "Group.Subject" values to the process-wide general params (keeping the others), and the
    // English texts of the resources (no database).

    private static void SetGeneralParams(IDictionary<String, String> Values)
    {
      TestGeneralParams.Set(Values);
      Resource.WGDBInitialized = false;
      Resource.Init("en-US");
    }

    // The EGMs Excel import (EGMsImport): a workbook the test writes is read through the SpreadsheetGear
    // replacement (used range, R1C1 address, values by row and column) into one row a sheet row under the
    // headers. Without SQL Server the terminals table gives no columns, so every data row is reported with its
    // sheet row number (2, 3, ...) and none is taken; a missing file is refused.
    [Fact]
    public void EgmsImport_ReadsTheWorkbookAndReportsEachBadRowWithItsSheetRow()
    {
      String _path = NewFile("egms.xlsx");
      SpreadsheetGear.IWorkbook _book = SpreadsheetGear.Factory.GetWorkbook();
      SpreadsheetGear.IRange _cells = _book.Worksheets[0].Cells;
      _cells["A1"].Value = "Terminal";
      _cells["B1"].Value = "External id";
      _cells["C1"].Value = "Name";
      _cells["A2"].Value = 101;
      _cells["C2"].Value = "slot a";
      _cells["A3"].Value = 102;
      _cells["C3"].Value = "slot b";
      _book.SaveAs(_path, SpreadsheetGear.FileFormat.OpenXMLWorkbook);
      _book.Close();
      SetGeneralParams(new Dictionary<String, String> { { "EGM.MachineId.Name", "" } });

      EGMsImport _import = new EGMsImport(NewFile("egms.log"));
      DataSet _egms;
      DataTable _doc_warnings;

      Assert.True(_import.ExcelGetEgms(_path, new DataTable(), out _egms, out _doc_warnings, "en-US"));

      Assert.Empty(_egms.Tables["egms"].Rows);
      Assert.Empty(_egms.Tables["duplicate"].Rows);
      DataTable _errors = _egms.Tables["errors"];
      Assert.Equal(2, _errors.Rows.Count);
      Assert.Equal(2, (Int32)_errors.Rows[0]["row"]);
      Assert.Equal(3, (Int32)_errors.Rows[1]["row"]);
      Assert.Equal("WarningsInDocumentType", _doc_warnings.TableName);

      Assert.False(_import.ExcelGetEgms(NewFile("missing.xlsx"), new DataTable(), out _egms, out _doc_warnings));
      Assert.Null(_egms);
    }

    // The progressive jackpot amounts import (ProgressivesJackpotImport): each line of the file is a
    // progressive code and its level amounts. A code that is not a known progressive (without SQL Server no
    // progressive is known) is reported with its line number and code, and none of its amounts is taken.
    [Fact]
    public void ProgressivesJackpotImport_ReportsALineWhoseProgressiveIsUnknown()
    {
      String _file = NewFile("amounts.csv");
      File.WriteAllLines(_file, new String[] { "P1,100.00,250.00", "XX9,10.00" });
      SetGeneralParams(new Dictionary<String, String>());
      ProgressivesJackpotImport _import = new ProgressivesJackpotImport(NewFile("progressives.log"));
      DataSet _amounts;

      Assert.True(_import.ValidateFile(_file, out _amounts));

      Assert.Empty(_amounts.Tables["Amounts"].Rows);
      DataTable _errors = _amounts.Tables["Errors"];
      Assert.Equal(2, _errors.Rows.Count);
      Assert.Equal(1, (Int32)_errors.Rows[0]["row"]);
      Assert.Contains("P1", (String)_errors.Rows[0]["message"]);
      Assert.Equal(2, (Int32)_errors.Rows[1]["row"]);
      Assert.Contains("XX9", (String)_errors.Rows[1]["message"]);

      // No file: nothing read.
      Assert.False(_import.ValidateFile("", out _amounts));
      Assert.Null(_amounts);
    }
  }
}
