/*
 * Imports a soft count from two comma-separated files, a currency file (File1) and a tickets file
 * (File2), in one of three column layouts set in general params. The constructor reads the layout,
 * machine id type and bill denominations; Validate reads each file, keeps acceptable lines in
 * m_validated_currency_lines or m_validated_ticket_lines at their file line index, and reports
 * problems; Import turns the kept lines into SoftCount entries of m_imported_softcounts, keyed by
 * machine id, and raises the whole set. Validate must run before Import, and a handler must be
 * attached to ImportedReadEvent, which is raised with no null check.
 */
using System;
using System.Collections.Generic;
using WELVOLIA.Common;
using System.Data;
using System.IO;
using System.Windows.Forms;

using Bralavia.Logger;
using Bralavia.Constants.Legacy;
using Bralavia.Constants.Legacy.FileCollection;
using Bralavia.Constants.Legacy.ImportInfo;

namespace WELVOLIA.Common.CollectionImport
{
  class Cummins : IImportCollectionFile
  {
    #region CONSTANTS

    /// <summary>
    /// Column of the stacker id in a currency line, for each layout.
    /// </summary>
    private const int POS_COLUMN_STACKER_ID_CD3 = 0;
    private const int POS_COLUMN_STACKER_ID_CD8 = 5;
    private const int POS_COLUMN_STACKER_ID_CD11 = 1;

    /// <summary>
    /// Column where the per-denomination values begin. With n denominations, a valid line has 1 + n
    /// fields in CD3, 6 + n in CD8 (fields 2 and 3 hold the currency code and BILL) and 5 + n in
    /// CD11.
    /// </summary>
    private const int POS_COLUMN_CURRENCY_CD3 = 1;
    private const int POS_COLUMN_CURRENCY_CD8 = 6;
    private const int POS_COLUMN_CURRENCY_CD11 = 5;

    /// <summary>
    /// Required in field 3 of a CD8 line, compared after ToUpper.
    /// </summary>
    private const String BILL = "BILL";


    #endregion

    #region ATRIBUTES
    /// <summary>
    /// Carries progress events, errors, warnings and, at the end of Import, the ImportedSoftCounts.
    /// </summary>
    public event ImportedReadEventHandler ImportedReadEvent;

    ImportInfo m_import_info;
    /// <summary>
    /// Number of configured denominations, which fixes how many value columns each currency line
    /// needs.
    /// </summary>
    int m_currency_num_items;
    decimal[] m_defined_denominations;
    /// <summary>
    /// Indexed by file line: a null entry marks a rejected line that the import loops skip, so the
    /// index + 1 they report is the line number in the file.
    /// </summary>
    String[] m_validated_currency_lines;
    String[] m_validated_ticket_lines;
    Bralavia.Constants.Legacy.FileCollection.ImportId m_imported_id_type;
    SoftCountImportFormat m_import_format;
    ImportedSoftCounts m_imported_softcounts;
    /// <summary>
    /// Set when reading the configuration throws; Validate then reports one configuration error and
    /// reads no file.
    /// </summary>
    bool m_error_gp;

    /// <summary>
    /// Compared exactly, case included, with field 2 of CD8 lines.
    /// </summary>
    private string m_currency_iso_code;

    SofCountData m_soft_count_data;
    
    #endregion

    #region CONSTRUCTY DESTRUCT
    public Cummins(ImportInfo Info)
    {
      m_import_info = Info;

      try
      {
        m_error_gp = false;

        m_currency_iso_code = GeneralParam.GetString("RegionalOptions", "CurrencyISOCode");



        m_import_format = (SoftCountImportFormat)GeneralParam.GetInt32("SoftCount", "Import.Format", 1);
        // The key uses the layout number padded to three digits, so layout 1 reads
        // Format001.Identifier and Format001.Denominations.
        m_imported_id_type = (Bralavia.Constants.Legacy.FileCollection.ImportId)GeneralParam.GetInt32("SoftCount", "Format" + ((int)m_import_format).ToString("000") + ".Identifier", 1);
        // Denominations are separated by ';' and their order is the order of value columns:
        // "20;50;100" gives three columns. An empty setting splits into one empty string, which
        // Decimal.Parse rejects, so m_error_gp is set.
        String[] _config_current_denominations = GeneralParam.GetString("SoftCount", "Format" + ((int)m_import_format).ToString("000") + ".Denominations", "").Split(';');
        m_currency_num_items = _config_current_denominations.Length;
        m_defined_denominations = new decimal[_config_current_denominations.Length];
        // ReadFileLines stores file contents here during Validate. If the constructor throws
        // before this line it stays null, but Validate then stops on m_error_gp.
        m_imported_softcounts = new ImportedSoftCounts(SoftCountStatus.WaitingMatches);
        m_soft_count_data = new SofCountData();

        for( int _idx = 0; _idx < _config_current_denominations.Length; _idx++ )
        {
          // Decimal.Parse uses the current culture, so the decimal separator in the setting must
          // match it.
          m_defined_denominations[_idx] = Decimal.Parse( _config_current_denominations[_idx] );
        }


      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
        m_error_gp = true;
      }

    } 
    #endregion

    #region INTERFACE METHODS

    public void Validate()
    {
      ImportedEvent _event;
      
      if (m_error_gp)
      {
        ImportedError _error = new ImportedError();
        _error.Line = 1;
        _error.Error = Resource.String("STR_SOFT_COUNT_CONFIGURATION_VALIDATION_ERROR");
        this.ImportedReadEvent(_error);

        return;
      }

      // Each file is checked on its own; its validated event is raised whenever the file could be
      // read, even if some lines were rejected.
      if (this.ValidateFile(m_import_info.File1, FileType.CURRENCY_FILE))
      {
        _event = new ImportedEvent();
        _event.ImportEvent = SoftCountDefinitions.ImportEvent.CurrencyFileValidated;
        
        this.ImportedReadEvent(_event);
      }

      if (this.ValidateFile(m_import_info.File2, FileType.TICKETS_FILE))
      {
        _event = new ImportedEvent();
        _event.ImportEvent = SoftCountDefinitions.ImportEvent.TicketsFileValidated;
        
        this.ImportedReadEvent(_event);
      }
    }

    public bool Import()
    {
      ImportedEvent _event;

      // When only the tickets file was uploaded before, tickets go first, otherwise currency
      // first; the second pass finds the SoftCount entries the first one created and refreshes
      // their target collection id.
      if (!m_import_info.File1AlreadyUploaded && m_import_info.File2AlreadyUploaded)
      {
        ImportTicketFile();
        // Stays null when this file was not validated, in which case ImportTicketFile did nothing
        // and no event is raised.
        if (m_validated_ticket_lines != null)
        {
          _event = new ImportedEvent();
          _event.ImportEvent = SoftCountDefinitions.ImportEvent.TicketsFileImported;
        
          this.ImportedReadEvent(_event);
        }

        ImportCurrencyFile();
        if (m_validated_currency_lines != null)
        {
          _event = new ImportedEvent();
          _event.ImportEvent = SoftCountDefinitions.ImportEvent.CurrencyFileImported;
        
          this.ImportedReadEvent(_event);
        }
      }
      else
      {
        ImportCurrencyFile();
        if (m_validated_currency_lines != null)
        {
          _event = new ImportedEvent();
          _event.ImportEvent = SoftCountDefinitions.ImportEvent.CurrencyFileImported;
        
          this.ImportedReadEvent(_event);
        }
        
        ImportTicketFile();
        if (m_validated_ticket_lines != null)
        {
          _event = new ImportedEvent();
          _event.ImportEvent = SoftCountDefinitions.ImportEvent.TicketsFileImported;
        
          this.ImportedReadEvent(_event);
        }
      }

      // The collected soft counts are raised even when both files were missing or every line
      // failed; Import returns true in every case.
      this.ImportedReadEvent(m_imported_softcounts);


      return true;
    }


    #endregion

    #region PRIVATE METHODS

    private void ImportTicketFile()
    {
      // Nothing to do when ValidateFile never filled the array, for example when File2 has no path
      // or could not be read.
      if (m_validated_ticket_lines == null ) return;

      String[] _line_contents;
      SoftCount _softcount;
      ImportedTicketNumber _imported_ticket_number;
      ImportedError _imported_error;
      ImportedEvent _event = new ImportedEvent();
      _event.ImportEvent = SoftCountDefinitions.ImportEvent.ImportingTickets;

      this.ImportedReadEvent(_event);


      ImportedWarning _imported_warning;
      List<String> _stackers_with_error = new List<string>();

      if (m_imported_softcounts == null)
      {
        m_imported_softcounts = new ImportedSoftCounts(SoftCountStatus.WaitingMatches);
      }

      // Each kept ticket line has exactly two fields: the stacker id, then the ticket number.
      for(long _idx = 0; _idx < m_validated_ticket_lines.Length; _idx++)
      {
        if (String.IsNullOrEmpty(m_validated_ticket_lines[_idx])) continue;

        _imported_ticket_number = new ImportedTicketNumber();
        _line_contents = m_validated_ticket_lines[_idx].Split(',');
        
        // The number is parsed before the TOTAL check, so a TOTAL line whose second field is not a
        // whole number is reported as a parse error.
        if (!long.TryParse(_line_contents[1], out _imported_ticket_number.Number))
        {
          _imported_error = new ImportedError();
          _imported_error.Line = _idx + 1;
          _imported_error.Error = Resource.String("STR_SOFT_COUNT_TICKET_PARSER_ERROR");
          this.ImportedReadEvent(_imported_error);
          
          continue;
        }

        // Summary rows named TOTAL, in any case and with surrounding spaces, are not tickets.
        if (_line_contents[0].Trim().ToUpper() == "TOTAL")
        {
          continue;
        }

        // Found means the currency pass already made an entry for this stacker; its target
        // collection id is looked up again on every ticket line.
        if (m_imported_softcounts.GetSoftCount(_line_contents[0], out _softcount))
        {
          if (_softcount != null)
          {
            _softcount.m_target_collection_id = m_soft_count_data.GetTargetMoneyCollectionId(m_import_info.SoftCountId, _line_contents[0]);
          }

          // In a partial collection after a currency upload, a stacker whose target collection id
          // is 0 gets no tickets; it is listed once for the warning below.
          if (m_import_info.PartialType != PartialCollectionType.NONE && m_import_info.File1AlreadyUploaded &&
              _softcount != null && _softcount.m_target_collection_id == 0)
          {
            if (!_stackers_with_error.Contains(_line_contents[0]))
            {
              _stackers_with_error.Add(_line_contents[0]);
            }
          }
          else
          {
            if (_softcount != null)
            {
              _softcount.AddTicket(_imported_ticket_number);
            }
          }
        }
        else 
        {
          // A stacker with no entry is ignored the same way in a partial collection after a
          // currency upload; otherwise a new SoftCount is built from the ticket alone with the
          // configured id type.
          if (m_import_info.PartialType != PartialCollectionType.NONE && m_import_info.File1AlreadyUploaded)
          {
            if (!_stackers_with_error.Contains(_line_contents[0]))
            {
              _stackers_with_error.Add(_line_contents[0]);
            }
          }
          else
          {
            _softcount = new SoftCount();
            _softcount.m_soft_sount_machine_id_type = m_imported_id_type;
            _softcount.m_soft_count_machine_id = _line_contents[0];
            _softcount.AddTicket(_imported_ticket_number);

            m_imported_softcounts.AddOrUpdateSoftCount(_softcount, _softcount.m_soft_count_machine_id);    
          }
        }


      }

      // Ignored stackers are warned about once each, after all lines, and only in partial
      // collections.
      if (m_import_info.PartialType != PartialCollectionType.NONE)
      {
        foreach (String _stacker in _stackers_with_error)
        {
          _imported_warning = new ImportedWarning();
          _imported_warning.Warning = String.Format("[{0}] {1}", _stacker, Resource.String("STR_FRM_COLLECTION_FILE_IMPORT_STACKER_IGNORED_MESSAGE"));
          this.ImportedReadEvent(_imported_warning);
        }

      }

    }

    private void ImportCurrencyFile()
    {

      if (m_validated_currency_lines == null ) return;

      SoftCount _softcount;
      ImportedError _imported_error;
      String _line_contents;
      ImportedEvent _event = new ImportedEvent();
      _event.ImportEvent = SoftCountDefinitions.ImportEvent.ImportingCurrencies;

      this.ImportedReadEvent(_event);


      ImportedWarning _imported_warning;
      List<String> _stackers_with_error = new List<string>();
      bool _is_softcount_found;

      if (m_imported_softcounts == null)
      {
        m_imported_softcounts = new ImportedSoftCounts(SoftCountStatus.WaitingMatches);
      }

      String[] _linecontents;
      for (long _idx = 0; _idx < m_validated_currency_lines.Length; _idx++)
      {
        _line_contents = m_validated_currency_lines[_idx];
        if (String.IsNullOrEmpty(_line_contents)) continue;
        _linecontents = _line_contents.Split(',');


        // The entry is looked up by the first field of the line.
        _is_softcount_found = m_imported_softcounts.GetSoftCount(_linecontents[0], out _softcount);

        if (_softcount != null)
        {
          _softcount.m_target_collection_id = m_soft_count_data.GetTargetMoneyCollectionId(m_import_info.SoftCountId, _linecontents[0]);
        }

        // When the tickets file was uploaded before, a stacker with no entry, or with target
        // collection id 0, is listed for the ignored warning and its line skipped in a partial
        // collection.
        if (m_import_info.File2AlreadyUploaded)
        {
          if (!_is_softcount_found || (_is_softcount_found && _softcount != null && _softcount.m_target_collection_id == 0))
          {

            if (m_import_info.PartialType != PartialCollectionType.NONE && !_stackers_with_error.Contains(_linecontents[0]))
            {
              _stackers_with_error.Add(_linecontents[0]);

              continue;
            }
          }

        }

        // A line for a new stacker gets a fresh SoftCount; ParseCurrencyLine sets its id and id
        // type.
        if (_softcount == null)
        {
          _softcount = new SoftCount();
        }

        if (!ParseCurrencyLine(_line_contents, ref _softcount))
        {
          _imported_error = new ImportedError();
          _imported_error.Line = _idx + 1;
          // The machine id is set by ParseCurrencyLine before it reads any value, so the message
          // names the stacker even when parsing fails.
          _imported_error.Error = Resource.String("STR_SOFT_COUNT_CURRENCY_PARSER_ERROR", _softcount.m_soft_count_machine_id);
          this.ImportedReadEvent(_imported_error);
          
          continue;
        }

        // AddOrUpdateSoftCount returning false is reported as a duplicated collection for that
        // stacker.
        if (!m_imported_softcounts.AddOrUpdateSoftCount(_softcount, _softcount.m_soft_count_machine_id))
        {
          _imported_error = new ImportedError();
          _imported_error.Line = _idx + 1;
          _imported_error.Error = Resource.String("STR_SOFT_COUNT_DUPLICATED_COLLECTION_ERROR", _softcount.m_soft_count_machine_id);
          this.ImportedReadEvent(_imported_error);
          
          _imported_error = new ImportedError();

          continue;
        }

      }

      if (m_import_info.PartialType != PartialCollectionType.NONE)
      {
        foreach (String _str in _stackers_with_error)
        {
          _imported_warning = new ImportedWarning();
          _imported_warning.Warning = String.Format("[{0}] {1}", _str, Resource.String("STR_FRM_COLLECTION_FILE_IMPORT_STACKER_IGNORED_MESSAGE"));
          this.ImportedReadEvent(_imported_warning);
        }

      }

    }

    /// <summary>
    /// Fills SC from one currency line: id type, machine id and one DenominationCount per
    /// configured denomination, added through AddBillDenomination. Returns false when a value
    /// column is not a decimal or, in CD3, not a whole multiple of its denomination.
    /// </summary>
    private bool ParseCurrencyLine(String Line, ref SoftCount SC)
    {
      String[] _linecontents = Line.Split(',');
      SC.m_soft_sount_machine_id_type = m_imported_id_type;

      try
      {
        decimal _amount;
        DenominationCount _denomination;

        switch (m_import_format)
        {
          // CD3 columns hold amounts: each must be an exact multiple of its denomination and the
          // count is amount divided by denomination. With 20;50;100, "S1,40,0,300" gives counts 2,
          // 0 and 3, while 30 in the 20 column leaves 10 and fails the line.
          case SoftCountImportFormat.CD3:
            SC.m_soft_count_machine_id = _linecontents[POS_COLUMN_STACKER_ID_CD3];
            for (int _idx = 0; _idx < m_currency_num_items; _idx++)
            {
              if (!Decimal.TryParse( _linecontents[_idx + POS_COLUMN_CURRENCY_CD3], out _amount)) return false;
              if (_amount%m_defined_denominations[_idx] > 0) return false;

              _denomination = new DenominationCount();
              _denomination.Denomination = m_defined_denominations[_idx];
              _denomination.Count = Convert.ToInt64(_amount / m_defined_denominations[_idx]); 
              SC.AddBillDenomination(_denomination);
            }
            break;
          // CD8 and CD11 columns already hold counts; Convert.ToInt64 rounds a fraction to the
          // nearest whole number, halves to even, so 2.5 becomes 2.
          case SoftCountImportFormat.CD8:
            SC.m_soft_count_machine_id = _linecontents[POS_COLUMN_STACKER_ID_CD8];
            for (int _idx = 0; _idx < m_currency_num_items; _idx++)
            {
              if (!Decimal.TryParse(_linecontents[_idx + POS_COLUMN_CURRENCY_CD8], out _amount)) return false;
              _denomination = new DenominationCount();
              _denomination.Denomination = m_defined_denominations[_idx];
              _denomination.Count = Convert.ToInt64(_amount);
              SC.AddBillDenomination(_denomination);
            }
            break;
          case SoftCountImportFormat.CD11:
            SC.m_soft_count_machine_id = _linecontents[POS_COLUMN_STACKER_ID_CD11];
            for (int _idx = 0; _idx < m_currency_num_items; _idx++)
            {
              if (!Decimal.TryParse(_linecontents[_idx + POS_COLUMN_CURRENCY_CD11], out _amount)) return false;
              _denomination = new DenominationCount();
              _denomination.Denomination = m_defined_denominations[_idx];
              _denomination.Count = Convert.ToInt64(_amount);
              SC.AddBillDenomination(_denomination);
            }
            break;
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return true;

    }

    private bool ValidateFile( String FilePath, FileType Filetype )
    {
      ImportedError _imported_event;
      ImportedEvent _event;
      String[] _lines;
      List<String> _file_lines = new List<String>();

      // No path means this file is not part of the import: no event, no error, and its array stays
      // null.
      if (String.IsNullOrEmpty(FilePath)) return false;

      if (Filetype == FileType.CURRENCY_FILE)
      {
        _event = new ImportedEvent();
        _event.ImportEvent = SoftCountDefinitions.ImportEvent.ReadingCurrencyFile;
        
        this.ImportedReadEvent(_event);
      }
      
      if (Filetype == FileType.TICKETS_FILE)
      {
        _event = new ImportedEvent();
        _event.ImportEvent = SoftCountDefinitions.ImportEvent.ReadingTicketsFile;

        this.ImportedReadEvent(_event);
      }


      // A read failure raises the reading-error event for this file type and returns false,
      // leaving the lines array null.
      if (!ReadFileLines(FilePath, Filetype, out _lines))
      {
        _event = new ImportedEvent();
        _event.ImportEvent = SoftCountDefinitions.ImportEvent.TicketsFileReadingError;
        if (Filetype == FileType.CURRENCY_FILE)
        {
          _event.ImportEvent = SoftCountDefinitions.ImportEvent.CurrencyFileReadingError;
        }
        
        this.ImportedReadEvent(_event);

        return false;
      }

      // Sized to the file so kept lines sit at their own index and rejected ones stay null.
      if (Filetype == FileType.CURRENCY_FILE) m_validated_currency_lines = new String[_lines.Length];
      else m_validated_ticket_lines = new String[_lines.Length];

      int _position;

      for (int _line_idx = 0; _line_idx < _lines.Length; _line_idx++)
      {
        _position = -1;

        if (Filetype == FileType.CURRENCY_FILE)
        {
          // ValidateFormat checks and stores currency lines and raises its own errors.
          ValidateFormat(_lines, _line_idx);
        }
        else
        {
          if (!ValidateTicketLine(_lines[_line_idx]))
          {
            _imported_event = new ImportedError();
            _imported_event.Line = _line_idx + 1;
            _imported_event.Error = Resource.String("STR_SOFT_COUNT_TICKET_VALIDATION_ERROR");
            this.ImportedReadEvent(_imported_event);
          }
          else
          {
            // The key is everything after the first comma, the ticket number. A number already
            // seen in an earlier kept line raises an error with both lines, yet this line is still
            // kept.
            _position = _file_lines.IndexOf(_lines[_line_idx].Substring(_lines[_line_idx].IndexOf(",") + 1)); 
            if (_position >= 0)
            {
              _imported_event = new ImportedError();
              _imported_event.Line = _line_idx + 1;
              _imported_event.Error = String.Format(Resource.String("STR_SOFT_COUNT_TICKET_VALIDATION_WARNING"),_lines[_line_idx],_lines[_position]);
              this.ImportedReadEvent(_imported_event);
            }

            m_validated_ticket_lines[_line_idx] = _lines[_line_idx];
            _file_lines.Add(_lines[_line_idx].Substring(_lines[_line_idx].IndexOf(",") + 1));
          }
        }

      }

      // True once the file was read, however many of its lines were rejected.
      return true;

    }

    private void ValidateFormat( String[] Lines, int _idx )
    {
      ImportedError _err;
      bool _type_error;
      // Stores the line in m_validated_currency_lines only when it passes the checks of the
      // configured layout.
      String[] _line_contents = Lines[ _idx ].Split(',');

      switch( m_import_format )
      {
        case SoftCountImportFormat.CD3:
          
          if (!ValidateCurrencyLine(Lines[_idx]))
          {
            // A CD3 line with the wrong field count is an error unless it is the last line and
            // contains TOTAL; that line is dropped with no error. With three denominations, a last
            // line "TOTAL,120,50" has three fields, not four, and is skipped.
            if (_idx != Lines.Length - 1 || (_idx == Lines.Length - 1 && !IsTotalLine(Lines[_idx])))
            {
              _err = new ImportedError();
              _err.Line = _idx + 1;
              _err.Error = Resource.String("STR_SOFT_COUNT_CURRENCY_VALIDATION_ERROR");
              this.ImportedReadEvent(_err);
              
              return;
            }

            return;

          }

          m_validated_currency_lines[_idx] = Lines[_idx];

          break;
        case SoftCountImportFormat.CD8:

          // CD8 checks run in order and stop at the first failure, so a bad line raises one error
          // and is not stored.
          _type_error = false;

          if (!ValidateCurrencyLine(Lines[_idx]))
          {
            _err = new ImportedError();
            _err.Line = _idx + 1;
            _err.Error = Resource.String("STR_SOFT_COUNT_FILE_VALIDATION_ERROR");
            this.ImportedReadEvent(_err);
            
            _type_error = true;
          }

          if (!_type_error && _line_contents[2] != m_currency_iso_code)
          {
            _err = new ImportedError();
            _err.Line = _idx + 1;
            _err.Error = Resource.String("STR_SOFT_COUNT_FILE_VALIDATION_ERROR");
            this.ImportedReadEvent(_err);
            
            _type_error = true;
          }

          if (!_type_error && _line_contents[3].ToUpper() != BILL)
          {
            _err = new ImportedError();
            _err.Line = _idx + 1;
            _err.Error = Resource.String("STR_SOFT_COUNT_FILE_VALIDATION_ERROR");
            this.ImportedReadEvent(_err);
            
            _type_error = true;
          }

          if (!_type_error)
          {
            m_validated_currency_lines[_idx] = Lines[_idx];
          }

          break;
        case SoftCountImportFormat.CD11:
          
          // CD11 checks only the field count.
          if (!ValidateCurrencyLine(Lines[_idx]))
          {
            _err = new ImportedError();
            _err.Line = _idx + 1;
            _err.Error = Resource.String("STR_SOFT_COUNT_FILE_VALIDATION_ERROR");
            this.ImportedReadEvent(_err);
            
            _type_error = false;

            return;
          }

          m_validated_currency_lines[_idx] = Lines[_idx];

          break;
      }

    }

    private bool IsTotalLine( String Line )
    {
      try
      {
        // Case-sensitive match anywhere in the line, so "Total" is not found.
        if (Line.Contains("TOTAL"))
        {
          return true;
        }
      }
      catch(Exception _ex)
      {
        Log.Exception(_ex);
      }


      return false;
    }

    private bool ValidateCurrencyLine( String Line )
    {

      try
      {
        switch (m_import_format)
        {
          case SoftCountImportFormat.CD3:
            // With three denominations, valid lines have 4 fields in CD3, 9 in CD8 and 8 in CD11;
            // any other layout never passes.
            if (Line.Split(',').Length == 1 + m_currency_num_items) return true;
            break;
          case SoftCountImportFormat.CD8:
            if (Line.Split(',').Length == 6 + m_currency_num_items) return true;
            break;
          case SoftCountImportFormat.CD11:
            if (Line.Split(',').Length == 5 + m_currency_num_items) return true;
            break;
        }

      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;

    }

    private bool ValidateTicketLine(String Line)
    {
      try
      {
        // Exactly one comma: "S1,123" passes, "S1,123," has three fields and fails.
        if (Line.Split(',').Length == 2) return true;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }
      
      return false;
    }

    private bool ReadFileLines( String Path, FileType Filetype, out String[] Lines )
    {
      Lines = null;

      try
      {
        // The file is read twice: as lines to check, and as bytes kept with its name in
        // m_imported_softcounts, in the file1 slot for currency and file2 for tickets.
        Lines = File.ReadAllLines(Path);

        if (Filetype == FileType.CURRENCY_FILE)
        {
          m_imported_softcounts.m_file1_binary = File.ReadAllBytes(Path);
          m_imported_softcounts.m_file1_name = System.IO.Path.GetFileName(Path);
        }
        else
        {
          m_imported_softcounts.m_file2_binary = File.ReadAllBytes(Path);
          m_imported_softcounts.m_file2_name = System.IO.Path.GetFileName(Path);
        }

        return true;
      }
      catch (Exception _ex)
      {
        // Any read error is logged and reported as false, with Lines left null.
        Log.Exception(_ex);
      }

      return false;

    }

    #endregion
  }
}
