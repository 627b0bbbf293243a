/*
 * Exercises the barred-list and blacklist import and export of the entrances code, and the default
 * expiration of a reception record. Tests write scratch files under the temp folder or build
 * workbooks in memory, with a header row at index 0 and data rows below it. They feed these to the
 * rules and import classes and check both the entries returned and the counters collected in
 * ImportEventArgs or in the import's Response. The expiration class reloads the general params
 * with one key overridden before calling the helper, and shares the "Core" collection with the
 * draw tests, which also reload those params.
 */
using System;
using System.Collections.Generic;
using System.IO;
using WELVOLIA.Common;
using WELVOLIA.Common.Entrances;
using WELVOLIA.Common.Entrances.BarredListExtended;
using WELVOLIA.Common.Entrances.Enums;
using Bralavia.Constants.Legacy;
using Xunit;

namespace WELVOLIA.Tests
{
  public class EntrancesTests
  {
    /// <summary>
    /// Builds a temp path with a fresh GUID in "N" form (32 hex digits, no dashes), so each call
    /// gets its own file, and keeps Name as the suffix so the caller picks the extension; the text
    /// is written before the path is returned.
    /// </summary>
    private static String WriteFile(String Name, String Text)
    {
      String _path = Path.Combine(Path.GetTempPath(), "devent-" + Guid.NewGuid().ToString("N") + "-" + Name);
      File.WriteAllText(_path, Text);

      return _path;
    }

    // Import stops before the database when the file can't be read: one failed row, row 1.
    [Fact]
    public void ListFileThatIsNotXmlIsReportedAsOneFailedRow()
    {
      // The file exists and carries an .xml name, so only the parse of its content can fail.
      String _path = WriteFile("bad.xml", "this is not xml");
      OnuBlackListImport _import = new OnuBlackListImport();

      // Import reports through Response instead of throwing, so the test reads the counters
      // directly.
      _import.Import(_path);
      // The file-level failure counts as a row: 0 OK plus 1 error gives the row count of 1.
      Assert.Equal(1, _import.Response.RowCount);
      Assert.Equal(1, _import.Response.ProcessedErrors);
      Assert.Equal(0, _import.Response.ProcessedOk);
      Assert.Equal(1, _import.Response.ErrorsDetails[0].RowNumber);
    }

    // An optional number or date column whose element is present but empty is stored as NULL.
    [Fact]
    public void ListEmptyOptionalNumberOrDateElementIsNull()
    {
      OnuBlackListImport _import = new OnuBlackListImport();

      // The third argument is passed as null; the aliases only label the two definitions, one Int
      // and one DateTime.
      Assert.Equal(DBNull.Value, _import.GetValueFromCell(new ColumnDefinition { Alias = "a", ColumnType = System.Data.SqlDbType.Int }, "", null));
      Assert.Equal(DBNull.Value, _import.GetValueFromCell(new ColumnDefinition { Alias = "b", ColumnType = System.Data.SqlDbType.DateTime }, "", null));
    }

    /// <summary>
    /// Headers come from resource strings, so they match whatever texts the rules look up;
    /// WithAction adds the action header and is the only difference between the two books written.
    /// </summary>
    private static String WriteBarredListBook(Boolean WithAction)
    {
      SpreadsheetGear.IWorkbook _book = SpreadsheetGear.Factory.GetWorkbook();
      SpreadsheetGear.IRange _cells = _book.Worksheets[0].Cells;
      List<String> _headers = new List<String>
      {
        Resource.String("STR_FRM_BLACKLIST_IMPORT_FIRST_NAME"),
        Resource.String("STR_FRM_BLACKLIST_IMPORT_LAST_NAME"),
        Resource.String("STR_FRM_BLACKLIST_IMPORT_EXCLUSION_START_DATE"),
        Resource.String("STR_FRM_BLACKLIST_IMPORT_EXCLUSION_END_DATE"),
        Resource.String("STR_FRM_BLACKLIST_IMPORT_BAR_TYPE")
      };
      if (WithAction)
      {
        _headers.Add(Resource.String("STR_FRM_BLACKLIST_IMPORT_ACTION"));
      }
      for (int _col = 0; _col < _headers.Count; _col++)
      {
        _cells[0, _col].Value = _headers[_col];
      }
      // Only the name cells of the two data rows are filled, so the date, bar type and action
      // cells stay empty.
      _cells[1, 0].Value = "John";
      _cells[1, 1].Value = "Doe";
      _cells[2, 0].Value = "Ann";
      _cells[2, 1].Value = "Roe";
      String _path = Path.Combine(Path.GetTempPath(), "devent-" + Guid.NewGuid().ToString("N") + ".xlsx");
      // The book is saved as an OpenXML workbook and closed, so the test reads back from disk only
      // what the file holds.
      _book.SaveAs(_path, SpreadsheetGear.FileFormat.OpenXMLWorkbook);
      _book.Close();

      return _path;
    }

    [Fact]
    public void ExtendedBarredListRulesFindTheMandatoryColumnsAndReadTheRows()
    {
      String _good = WriteBarredListBook(true);
      String _no_action = WriteBarredListBook(false);
      ExcelBarredListRules _rules = new ExcelBarredListRules();

      SpreadsheetGear.IWorkbook _short = SpreadsheetGear.Factory.GetWorkbook(_no_action);
      // ExistData only sees that rows exist; a book can pass it and still fail the header check
      // below.
      Assert.True(_rules.ExistData(_short));
      // The action column is mandatory.
      Assert.False(_rules.ContainMandatoryFields(_rules.GetFields(_short)));
      _short.Close();

      // The rules read one entry per row under the header row.
      SpreadsheetGear.IWorkbook _book = SpreadsheetGear.Factory.GetWorkbook(_good);
      Assert.True(_rules.ContainMandatoryFields(_rules.GetFields(_book)));
      Int32 _notified = 0;
      // The callback runs once per data row, so counting its calls gives 2, matching the two
      // entries returned.
      IList<BarredList> _rows = _rules.GetData(_book, new ImportEventArgs(), (ImportEventArgs Args) => { _notified++; });
      _book.Close();

      Assert.Equal(2, _rows.Count);
      Assert.Equal("John", _rows[0].FirstName);
      Assert.Equal("Roe", _rows[1].LastName);
      // An empty action cell reads as Unknown, and the reason, which has no column in this book,
      // reads as an empty string.
      Assert.Equal(ActionExtendImport.Unknown, _rows[0].Action);
      Assert.Equal(String.Empty, _rows[0].ReasonDescription);
      Assert.Equal(2, _notified);
    }

    // The blacklist is exported to a workbook under ../Reports: one header row with the column
    // texts, one row per entry, nulls written as empty text, 1900-01-01 and 0; the reason number
    // is shown as its text ("other" when it is none of the reasons).
    [Fact]
    public void BlacklistIsExportedToAWorkbookWithOneRowPerEntry()
    {
      // The export writes to ../Reports relative to the current directory, so the current
      // directory is set to a "run" folder and the files land in its sibling "Reports".
      String _run = Path.Combine(TestFolder.Root, "run");
      String _reports = Path.Combine(_run, "..", "Reports");
      System.Data.DataTable _table = new System.Data.DataTable();
      // The table uses the column names the export reads; each column is typed Object so any cell
      // can hold DBNull.
      String[] _columns = { "blkf_reference", "blkf_name", "blkf_middle_name", "blkf_lastname_1", "blkf_lastname_2", "blkf_document_type",
                            "blkf_document", "bklf_exclusion_date", "bklf_reason_type", "bklf_reason_description", "bklf_exclusion_duration" };

      Directory.SetCurrentDirectory(_run);
      foreach (String _column in _columns)
      {
        _table.Columns.Add(_column, typeof(Object));
      }
      // Between them the two rows leave text, date and number columns null, covering each form the
      // export writes for a null.
      _table.Rows.Add("R-1", "John", DBNull.Value, "Doe", DBNull.Value, DBNull.Value, "X123", new DateTime(2024, 1, 31), DBNull.Value, "Court order", 30);
      _table.Rows.Add("R-2", "Jane", "M", "Roe", "Poe", DBNull.Value, DBNull.Value, DBNull.Value, DBNull.Value, DBNull.Value, DBNull.Value);

      // Its column titles are resource texts, whose voucher mode is a general param: no database here.
      GeneralParam.SetDataAvaiable();
      // The one-second slack lets a file stamped in the same second still count; only the newest
      // matching file written after this mark is taken, so older exports in the folder are
      // ignored.
      DateTime _before = DateTime.Now.AddSeconds(-1);
      BlacklistExport.Export(_table);

      FileInfo _file = null;
      foreach (FileInfo _candidate in new DirectoryInfo(_reports).GetFiles("bralavia_blacklist_export_*.xlsx"))
      {
        if (_candidate.LastWriteTime >= _before && (_file == null || _candidate.LastWriteTime > _file.LastWriteTime))
        {
          _file = _candidate;
        }
      }
      Assert.NotNull(_file);

      SpreadsheetGear.IWorkbook _book = SpreadsheetGear.Factory.GetWorkbook(_file.FullName);
      SpreadsheetGear.IWorksheet _sheet = _book.Worksheets[0];

      // Cells are checked by position in the table's column order: 0 reference, 1 name, 2 middle
      // name, 3 first last name, 6 document, 8 reason type.
      Assert.Equal(Resource.String("STR_FRM_BLACKLIST_IMPORT_NAME"), _sheet.Cells[0, 1].Text);
      Assert.Equal("R-1", _sheet.Cells[1, 0].Text);
      Assert.Equal("John", _sheet.Cells[1, 1].Text);
      Assert.Equal("", _sheet.Cells[1, 2].Text);
      Assert.Equal("X123", _sheet.Cells[1, 6].Text);
      // A null reason type is written as whatever GetBlockReasonType returns for null, so the test
      // compares with that call rather than a fixed text.
      Assert.Equal(BlacklistExport.GetBlockReasonType(null), _sheet.Cells[1, 8].Text);
      Assert.Equal("Roe", _sheet.Cells[2, 3].Text);
      Assert.Equal("", _sheet.Cells[2, 6].Text);
      _book.Close();

      Assert.Equal(Resource.String("STR_ENUM_BLACKLIST_REASON_OTHER"), BlacklistExport.GetBlockReasonType("not a reason"));
    }

    // A barred list template (BlackListFileType.XmlTemplate): the file settings, then one element per
    // BarredList property with its column, split, date format, default and value translations.
    private static String BarredListTemplate(Boolean WithAction)
    {
      // The Action element maps column I, which is index 8 counting A as 0, so it reads the ninth
      // cell of each row; external "A" translates to 0 and -1 is the default.
      String _action = WithAction
        ? "  <Action>\n    <column>I</column>\n    <default>-1</default>\n    <matchValues>\n      <value>\n        <externalValue>A</externalValue>\n        <bralaviaValue>0</bralaviaValue>\n      </value>\n    </matchValues>\n  </Action>\n"
        : "";

      // FirstName and MiddleInitial both read column A, at split positions 0 and 1, so one cell
      // feeds two properties; deleteAllBeforeImport "yes" is what DeleteAllBeforeImport reports as
      // true.
      return "<root>\n"
           + "  <fileList>\n    <extension>xlsx</extension>\n    <separator>;</separator>\n    <dataPosition>1</dataPosition>\n    <barTypeConcatReason>no</barTypeConcatReason>\n    <deleteAllBeforeImport>yes</deleteAllBeforeImport>\n  </fileList>\n"
           + "  <FirstName>\n    <column>A</column>\n    <split>yes</split>\n    <splitPosition>0</splitPosition>\n    <default>-</default>\n  </FirstName>\n"
           + "  <MiddleInitial>\n    <column>A</column>\n    <split>yes</split>\n    <splitPosition>1</splitPosition>\n    <default></default>\n  </MiddleInitial>\n"
           + "  <LastName>\n    <column>B</column>\n    <default>-</default>\n  </LastName>\n"
           + "  <BirthDate>\n    <column>C</column>\n    <inputDateFormat>yyyy-MM-dd</inputDateFormat>\n    <default>1900-01-01</default>\n  </BirthDate>\n"
           + "  <ExclusionStartDate>\n    <column>D</column>\n    <inputDateFormat>yyyy-MM-dd</inputDateFormat>\n    <default>2024-01-01</default>\n  </ExclusionStartDate>\n"
           + "  <ExclusionEndDate>\n    <column>E</column>\n    <inputDateFormat>yyyy-MM-dd</inputDateFormat>\n    <default>2024-12-31</default>\n  </ExclusionEndDate>\n"
           + "  <BarType>\n    <column>F</column>\n    <default>3</default>\n    <matchValues>\n      <value>\n        <externalValue>Self</externalValue>\n        <bralaviaValue>1</bralaviaValue>\n      </value>\n    </matchValues>\n  </BarType>\n"
           + "  <ReasonDescription>\n    <column>G</column>\n    <default></default>\n  </ReasonDescription>\n"
           + "  <DurationExclution>\n    <column>H</column>\n    <default>0</default>\n  </DurationExclution>\n"
           + _action
           + "</root>\n";
    }

    // The extended barred list read through an XML template: the mandatory fields are those the
    // template declares, the column letters count from A = 0, a name cell is split into first name
    // and the rest, unknown bar types take the default and a repeated row is a warning, not an entry.
    [Fact]
    public void ExtendedBarredListFromXmlTemplateReadsTheColumnsItMaps()
    {
      // The two templates differ only in the Action element.
      ExcelBarredListRulesFromXml _rules = new ExcelBarredListRulesFromXml(new BlackListFileType { XmlTemplate = BarredListTemplate(true) });
      ExcelBarredListRulesFromXml _no_action = new ExcelBarredListRulesFromXml(new BlackListFileType { XmlTemplate = BarredListTemplate(false) });

      // With a template, the mandatory check passes or fails on the template's own elements; the
      // header list passed in is empty in both calls.
      Assert.True(_rules.ContainMandatoryFields(new List<String>()));
      Assert.False(_no_action.ContainMandatoryFields(new List<String>()));
      Assert.True(_rules.DeleteAllBeforeImport);
      // Column letters read as base 26 with A as 1, then minus 1: "A" gives 1 - 1 = 0, and "aa"
      // gives 1*26 + 1 - 1 = 26, so case doesn't matter; an empty name gives -1.
      Assert.Equal(0, _rules.ExcelColumnNameToNumber("A"));
      Assert.Equal(26, _rules.ExcelColumnNameToNumber("aa"));
      Assert.Equal(-1, _rules.ExcelColumnNameToNumber(""));

      SpreadsheetGear.IWorkbook _book = SpreadsheetGear.Factory.GetWorkbook();
      SpreadsheetGear.IRange _cells = _book.Worksheets[0].Cells;
      String[] _headers = { "Name", "Surname", "Birth", "From", "To", "Type", "Reason", "Days", "Action" };
      for (Int32 _col = 0; _col < _headers.Length; _col++)
      {
        _cells[0, _col].Value = _headers[_col];
      }
      // The first two rows are identical, so the second is a repeat; "Court" has no matchValues
      // entry, so that row falls back to the BarType default, which the test sees as OTHER.
      String[][] _rows =
      {
        new String[] { "Ana Maria", "Lopez", "2000-01-31", "2024-02-01", "2024-03-02", "Self", "Own request", "30", "A" },
        new String[] { "Ana Maria", "Lopez", "2000-01-31", "2024-02-01", "2024-03-02", "Self", "Own request", "30", "A" },
        new String[] { "Luis", "Perez", "1980-05-06", "2024-04-01", "2024-04-11", "Court", "", "10", "A" },
      };
      for (Int32 _row = 0; _row < _rows.Length; _row++)
      {
        for (Int32 _col = 0; _col < _rows[_row].Length; _col++)
        {
          // The row index is offset by 1 because row 0 holds the headers.
          _cells[_row + 1, _col].Value = _rows[_row][_col];
        }
      }

      ImportEventArgs _args = new ImportEventArgs();
      IList<BarredList> _list = _rules.GetData(_book, _args, (ImportEventArgs Args) => { });
      _book.Close();

      // Three rows give two entries and one warning: the repeated row is counted but not kept.
      Assert.Equal(2, _list.Count);
      Assert.Equal(1, _args.ProcessedWarnings);
      Assert.Equal("Ana", _list[0].FirstName);
      Assert.Equal("Maria", _list[0].MiddleInitial);
      Assert.Equal("Lopez", _list[0].LastName);
      Assert.Equal(new DateTime(2000, 1, 31), _list[0].BirthDate);
      Assert.Equal(ENUM_BLACKLIST_REASON.COMPULSIVE_GAMBLER, _list[0].BarType);
      Assert.Equal(30, _list[0].DurationExclution);
      Assert.Equal("Luis", _list[1].FirstName);
      Assert.Equal(ENUM_BLACKLIST_REASON.OTHER, _list[1].BarType);
      Assert.Equal(new DateTime(2024, 4, 11), _list[1].ExclusionEndDate);
    }

    // A date column of an XML template is read in the template's input date format (here yyyyMMdd,
    // which no culture's own parsing takes).
    [Fact]
    public void ExtendedBarredListFromXmlTemplateReadsDatesInTheTemplateFormat()
    {
      // Replace changes only the three inputDateFormat elements; the default dates don't contain
      // the format text and stay as they are.
      ExcelBarredListRulesFromXml _rules = new ExcelBarredListRulesFromXml(new BlackListFileType { XmlTemplate = BarredListTemplate(true).Replace("yyyy-MM-dd", "yyyyMMdd") });

      SpreadsheetGear.IWorkbook _book = SpreadsheetGear.Factory.GetWorkbook();
      SpreadsheetGear.IRange _cells = _book.Worksheets[0].Cells;
      String[] _row = { "Luis", "Perez", "19800506", "20240401", "20240411", "Court", "", "10", "A" };
      for (Int32 _col = 0; _col < _row.Length; _col++)
      {
        // The header texts are arbitrary, because with a template the columns are found by letter,
        // not by header name.
        _cells[0, _col].Value = "Column" + _col;
        _cells[1, _col].Value = _row[_col];
      }

      IList<BarredList> _list = _rules.GetData(_book, new ImportEventArgs(), (ImportEventArgs Args) => { });
      _book.Close();

      // Only the row under row 0 becomes an entry, so row 0 is skipped as the header row.
      Assert.Single(_list);
      Assert.Equal(new DateTime(1980, 5, 6), _list[0].BirthDate);
      Assert.Equal(new DateTime(2024, 4, 1), _list[0].ExclusionStartDate);
      Assert.Equal(new DateTime(2024, 4, 11), _list[0].ExclusionEndDate);
    }

    // A row of an XML template whose cell can't be read into its property (days that are not a
    // number) is an error, not a half-filled entry of the list to import.
    [Fact]
    public void ExtendedBarredListFromXmlTemplateCountsARowItCannotReadAsAnError()
    {
      ExcelBarredListRulesFromXml _rules = new ExcelBarredListRulesFromXml(new BlackListFileType { XmlTemplate = BarredListTemplate(true) });

      SpreadsheetGear.IWorkbook _book = SpreadsheetGear.Factory.GetWorkbook();
      SpreadsheetGear.IRange _cells = _book.Worksheets[0].Cells;
      // Here the header row is part of the array and is written at index 0 with no offset, so the
      // data rows are 1 and 2.
      String[][] _rows =
      {
        new String[] { "Name", "Surname", "Birth", "From", "To", "Type", "Reason", "Days", "Action" },
        new String[] { "Luis", "Perez", "1980-05-06", "2024-04-01", "2024-04-11", "Self", "", "ten", "A" },
        new String[] { "Ana", "Lopez", "2000-01-31", "2024-02-01", "2024-03-02", "Self", "", "30", "A" },
      };
      for (Int32 _row = 0; _row < _rows.Length; _row++)
      {
        for (Int32 _col = 0; _col < _rows[_row].Length; _col++)
        {
          _cells[_row, _col].Value = _rows[_row][_col];
        }
      }

      ImportEventArgs _args = new ImportEventArgs();
      IList<BarredList> _list = _rules.GetData(_book, _args, (ImportEventArgs Args) => { });
      _book.Close();

      // "ten" can't be read into DurationExclution, so that row is dropped and counted in
      // ProcessedErrors, and the next row is still read: one bad row doesn't stop the import.
      Assert.Single(_list);
      Assert.Equal("Ana", _list[0].FirstName);
      Assert.Equal(1, _args.ProcessedErrors);
    }

    // A barred-list entry: an account whose primary document is empty still matches on its
    // secondary document, and an item built with the types table takes the list type name and
    // message from that table's row, not from the person's names.
    [Fact]
    public void BarredListItemMatchesTheSecondDocumentAndReadsItsTypeFromTheTypesTable()
    {
      BarredListItem _item = new BarredListItem();
      _item.DocumentType = (Int32)ACCOUNT_HOLDER_ID_TYPE.PASSPORT;
      _item.Document = "X1234";
      // The exclusion starts yesterday and runs 30 days, so the present lies within it.
      _item.ExclusionDate = DateTime.Now.AddDays(-1);
      _item.ExclusionDuration = 30;

      CardData.PlayerTrackingData _account = new CardData.PlayerTrackingData();
      _account.HolderIdType = ACCOUNT_HOLDER_ID_TYPE.PASSPORT;
      // The primary id is null and the secondary differs in letter case and has spaces around it;
      // the match still holds, so the comparison tolerates both.
      _account.HolderId = null;
      _account.HolderId1Type = ACCOUNT_HOLDER_ID_TYPE.PASSPORT;
      _account.HolderId1 = " x1234 ";
      Assert.True(_item.CompareElement(_account));

      // The row constructor reads cells by position: 21 Object columns, with index 0 the Int64 id,
      // 1 and 2 the names and 13 the type id 3; every other cell stays null.
      System.Data.DataTable _rows = new System.Data.DataTable();
      for (Int32 _col = 0; _col < 21; _col++)
      {
        _rows.Columns.Add("C" + _col, typeof(Object));
      }
      Object[] _values = new Object[21];
      _values[0] = 7L;
      _values[1] = "Ana";
      _values[2] = "Maria";
      _values[13] = 3;
      _rows.Rows.Add(_values);

      System.Data.DataTable _types = new System.Data.DataTable();
      _types.Columns.Add("BKLT_ID_TYPE", typeof(Int32));
      _types.Columns.Add("BKLT_NAME", typeof(String));
      _types.Columns.Add("BKLT_MESSAGE", typeof(String));
      // Two types are given, so the lookup has to pick the row whose BKLT_ID_TYPE is 3, not simply
      // the first row.
      _types.Rows.Add(2, "Court", "Court order");
      _types.Rows.Add(3, "Self", "Own request");

      BarredListItem _typed = new BarredListItem(_rows.Rows[0], _types);
      Assert.Equal("Ana", _typed.Name);
      Assert.Equal("Self", _typed.ListTypeName);
      Assert.Equal("Own request", _typed.ListMessage);
    }
  }

  // Reception: the default expiration of a customer's record (Customers.UpdateRecordExpiration stores
  // CashierInfo.GetDefaultExpirationDate of the document's date): the earlier of now + Reception
  // "Record.ExpirationDays" (default 90) and the document's expiration.
  [Collection("Core")]
  public class EntrancesRecordExpirationTests
  {
    /// <summary>
    /// Copies the current params first, so every other key keeps its value in the reloaded set, and
    /// only the expiration days change; SetDataAvaiable then lets readers use the reloaded params.
    /// </summary>
    private static void SetExpirationDays(String Days)
    {
      GeneralParamDictionary _params = new GeneralParamDictionary();
      foreach (KeyValuePair<String, String> _pair in GeneralParam.m_params)
      {
        _params[_pair.Key] = _pair.Value;
      }
      _params["Reception.Record.ExpirationDays"] = Days;
      GeneralParam.ReloadGPFromPromobox(_params);
      GeneralParam.SetDataAvaiable();
    }

    [Fact]
    public void RecordExpiresAfterTheConfiguredDaysOrEarlierWithTheDocument()
    {
      SetExpirationDays("30");
      // _before is taken before the call and WGDB.Now after it, so InRange brackets now + 30 days
      // at whatever instant the helper read the clock.
      DateTime _before = Bralavia.Database.WGDB.Now;

      DateTime _no_document = Bralavia.CommonExtended.CashierInfo.GetDefaultExpirationDate(null);
      Assert.InRange(_no_document, _before.AddDays(30), Bralavia.Database.WGDB.Now.AddDays(30));

      // A document that expires sooner than the record bounds it.
      DateTime _document = _before.AddDays(10);
      // The result equals the document date exactly, because 10 days is earlier than the 30-day
      // bound.
      Assert.Equal(_document, Bralavia.CommonExtended.CashierInfo.GetDefaultExpirationDate(_document));

      // A document that expires later does not lengthen it.
      DateTime _late = Bralavia.CommonExtended.CashierInfo.GetDefaultExpirationDate(_before.AddDays(400));
      Assert.InRange(_late, _before.AddDays(30), Bralavia.Database.WGDB.Now.AddDays(30));
    }
  }
}
