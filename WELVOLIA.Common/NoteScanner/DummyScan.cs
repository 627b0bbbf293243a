/*
 * Simulates a note counter through text files. The constructor creates one file per ScannedType
 * value in a DummyCounter folder beside the executing assembly, and trims the accepted currencies
 * to the configured one. Initialize then starts a FileSystemWatcher on that folder. Each change to
 * one of those files runs OnChanged, which picks a case from the file's path, parses the
 * '|'-separated content and raises NoteCounterReceivedEvent with a notes, ticket, error or
 * information object. Read or parse failures are reported as an information object instead, and
 * PauseRead, ResumeRead and CloseConnection act on the same watcher.
 */
namespace WELVOLIA.Common.NoteScanner
{
  using System;
  using System.Collections.Generic;
  using System.IO;
  using System.IO.Ports;
  using System.Reflection;
  using Bralavia.Constants.Legacy;
  using Bralavia.Logger;
  using Bralavia.Utilities;
  using WELVOLIA.Entrances.BlackList.Model;

  public class DummyScan : IScanner
  {
    #region " Members"


    /// <summary>
    /// Null until Initialize runs and again after CloseConnection; IsInitialized reports whether it
    /// is set.
    /// </summary>
    private FileSystemWatcher m_file_watcher;
    #endregion

    public event NoteCounterReceivedEventHandler NoteCounterReceivedEvent;

    private const String DIRECTORY_DUMMY_TEMPLATE = @"{0}\DummyCounter\";
    /// <summary>
    /// {0} is the assembly directory and {1} a ScannedType name, giving for example
    /// DummyCounter_Tickets.txt.
    /// </summary>
    private const String FILES_BY_TYPE_DUMMY_TEMPLATE = @"{0}\DummyCounter\DummyCounter_{1}.txt";

    private List<AcceptedCurrencies> m_currencies_accepted;
    private String m_configured_currency;
    private String m_file_name;
    private String m_path_directory;

    #region Constructor

    public DummyScan(NoteCounterDummyScanInfo ConfigInfo)
    {
      // Directory and File will be create if not exists
      m_path_directory = String.Format(DIRECTORY_DUMMY_TEMPLATE, Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location));
      // Passing the literal "{0}" as the second argument leaves a placeholder in the result, so
      // m_file_name is itself a template that later calls format with a type name.
      m_file_name = String.Format(FILES_BY_TYPE_DUMMY_TEMPLATE, Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), @"{0}");

      if (!Directory.Exists(String.Format(m_path_directory)))
      {
        // Made before the loop below because File.Create fails when the directory is missing;
        // Initialize also relies on the directory existing.
        Directory.CreateDirectory(m_path_directory);
      }

      foreach (ScannedType _item in (ScannedType[])Enum.GetValues(typeof(ScannedType)))
      {
        String _new_file = String.Format(m_file_name, _item.ToString());
        if (!File.Exists(_new_file))
        {
          // Close releases the handle at once so other processes can write the file; an existing
          // file is left as it is, content included.
          File.Create(_new_file).Close();
        }
      }

      // This is the list held by ConfigInfo, not a copy, so the removals below also change what
      // ConfigInfo exposes.
      m_currencies_accepted = ConfigInfo.CurrenciesAccepted;
      m_configured_currency = ConfigInfo.ConfiguredCurrency;

      for (int i = 0; i <= m_currencies_accepted.Count - 1; i++)
      {
        if (m_currencies_accepted[i].Currency != ConfigInfo.ConfiguredCurrency)
        {
          // Stepping i back after RemoveAt rechecks the slot the next element shifted into; with
          // entries A, B, A and configured A, B is removed and the second A is still examined and
          // kept.
          m_currencies_accepted.RemoveAt(i);
          i--;
        }
      }
    }

    #endregion

    #region Public Methods(Manager)

    public bool Initialize()
    {
      try
      {
        m_file_watcher = new FileSystemWatcher(m_path_directory);
        // LastWrite is what usually raises Changed on save; file and directory name changes raise
        // Created, Deleted or Renamed events, which are not subscribed here.
        m_file_watcher.NotifyFilter = NotifyFilters.LastAccess | NotifyFilters.LastWrite
                             | NotifyFilters.FileName | NotifyFilters.DirectoryName;

        // Only .txt names get through; GetFileByType then narrows events to the per-type files.
        m_file_watcher.Filter = "*.txt";

        // Add event handlers.
        m_file_watcher.Changed += new FileSystemEventHandler(OnChanged);

        // Begin watching.
        m_file_watcher.EnableRaisingEvents = true;

        return true;
      }
      catch (Exception ex)
      {
        Log.Exception(ex);
      }

      return false;
    }

    /// <summary>
    /// Runs on the thread the watcher raises events on, not on the caller's thread.
    /// </summary>
    private void OnChanged(object source, FileSystemEventArgs e)
    {
      IScanned _value_received = null;
      // Set before the try so the catch can name the file even if the failure happens before the
      // path is rebuilt.
      String _filename = Path.GetFileName(e.FullPath);
      try
      {
        ScannedType? _fileType = GetFileByType(e.FullPath);
        if (!_fileType.HasValue)
          return;

        // Rebuilds the same path that GetFileByType just matched exactly.
        _filename = String.Format(m_file_name, _fileType.ToString());
        // If the file is still locked or unreadable, the exception goes to the catch below and
        // becomes an information message.
        String _value_from_file = File.ReadAllText(_filename);

        // Currency content has the form "A,20,3|B,50,1", one id,denomination,quantity entry per
        // segment.
        String[] _values = _value_from_file.Split(new char[] { '|' });

        switch (_fileType.Value)
        {
          case ScannedType.Currencies:
            _value_received = new NotesReceived();
            ((NotesReceived)_value_received).IsoCode = m_configured_currency;
            List<NoteReceived> _notes = new List<NoteReceived>();
            // Entries are filtered first; every rejected entry raises its own UNDEFINED_CURRENCY
            // event before the notes event is raised.
            _values = CheckAcceptedCurrencies(_values);

            foreach (String note in _values)
            {
              String[] _line_amount_type = note.Split(new char[] { ',' });
              // Exactly three comma fields are required. The first field is used only for
              // filtering, and one bad entry throws, so the whole file yields an error message and
              // no notes.
              if (_line_amount_type.Length == 3)
              {
                NoteReceived _note_value = new NoteReceived
                {
                  Denomination = decimal.Parse(_line_amount_type[1]),
                  Quantity = int.Parse(_line_amount_type[2])
                };

                _notes.Add(_note_value);
              }
              else
              {
                throw new Exception(String.Format("Error format in currency '{0}'", note));
              }
            } // foreach(note)
            ((NotesReceived)_value_received).Notes = _notes;
            break;
          // Content "123|500" gives validation number 123 and amount 500; a missing second field
          // throws and is reported by the catch.
          case ScannedType.Tickets:
            _value_received = new TicketReceived();
            ((TicketReceived)_value_received).ValidationNumber = long.Parse(_values[0]);
            ((TicketReceived)_value_received).Amount = long.Parse(_values[1]);
            break;
          // The file's content is ignored; any change raises the same generic error alarm.
          case ScannedType.Error:
            _value_received = new ErrorReceived();
            // Acción genérica
            ((ErrorReceived)_value_received).AlarmCode = AlarmCode.NoteCounter_Generic_Error; 
            ((ErrorReceived)_value_received).Severity = AlarmSeverity.Error;
            break;
          // The raw text is passed on without splitting.
          case ScannedType.Information:
            _value_received = new InformationReceived();
            ((InformationReceived)_value_received).InformationType = InformationType.DIRECT_MESSAGE;
            ((InformationReceived)_value_received).Info = _value_from_file;
            break;
        }
      }
      catch (Exception ex)
      {
        // The message is cut to its first 250 characters, so a 300-character exception text
        // arrives truncated.
        _value_received = new InformationReceived();
        ((InformationReceived)_value_received).InformationType = InformationType.DIRECT_MESSAGE;
        ((InformationReceived)_value_received).Info = string.Format("Error file '{0}': {1}", 
                                                                        Path.GetFileName(_filename),
                                                                        !string.IsNullOrEmpty(ex.Message) && ex.Message.Length >= 250 ? ex.Message.Substring(0, 250) : ex.Message);
      }

      // Null only when the switch has no case for the file's type.
      if (_value_received != null)
      {
        NoteCounterReceivedEvent(_value_received);
      }

    }

    /// <summary>
    /// Keeps, in order, the entries whose first field equals the Id of a remaining accepted
    /// currency. For "A,20,3|B,50,1" with accepted Id A, "A,20,3" is returned and an
    /// UNDEFINED_CURRENCY event with Info "B-1" is raised, built from the first and third fields.
    /// </summary>
    private String[] CheckAcceptedCurrencies(String[] currencies)
    {
      String _iso_code;
      String _currency_code;
      List<String> _list_currencies_accepted = new List<String>();
      String _currency_valid = "";
      Boolean _is_valid=false;

      for (int i = 0; i < currencies.Length; i++)
      {
        _is_valid = false;
        _iso_code = currencies[i].Split(new char[] { ',' })[0];
        // An entry with fewer than three comma fields throws here. An empty file also throws,
        // because it splits into one empty entry, so OnChanged reports it as an error message.
        _currency_code = currencies[i].Split(new char[] { ',' })[2];
        for (int j = 0; j < m_currencies_accepted.Count; j++)
        {
          _currency_valid = m_currencies_accepted[j].Id;
          if ( _iso_code == _currency_valid)
          {
            _list_currencies_accepted.Add(currencies[i]);
            _is_valid = true;
          }
          // Stops at the first match, so an Id listed twice still adds the entry once.
          if (_is_valid)
            break;
        }
        if (!_is_valid)
        {
          InformationReceived _info = new InformationReceived();
          _info.Info = string.Format("{0}-{1}", _iso_code, _currency_code);
          _info.InformationType=InformationType.UNDEFINED_CURRENCY;
          NoteCounterReceivedEvent(_info);
        }
      }
      return _list_currencies_accepted.ToArray();
    }

    /// <summary>
    /// Compares the full path as an exact, case-sensitive string against each type's file; any
    /// other .txt file returns null and is ignored.
    /// </summary>
    private ScannedType? GetFileByType(String FullPath)
    {
      foreach (ScannedType _item in (ScannedType[])Enum.GetValues(typeof(ScannedType)))
      {
        if (FullPath == String.Format(m_file_name, _item.ToString()))
        {
          return _item;
        }
      }

      return null;
    }

    public void PauseRead()
    {
      // Changes made while paused are not replayed when reading resumes.
      m_file_watcher.EnableRaisingEvents = false;
    }

    public void ResumeRead()
    {
      m_file_watcher.EnableRaisingEvents = true;
    }

    public void ResetScanner()
    {

    }

    public bool IsInitialized()
    {
      return m_file_watcher != null;
    }

    /// <summary>
    /// Always returns true; afterwards IsInitialized is false and Initialize can create a new
    /// watcher.
    /// </summary>
    public bool CloseConnection()
    {
      if (m_file_watcher != null)
      {
        m_file_watcher.Dispose();
        m_file_watcher = null;
      }
      return true;
    }


    #endregion

  }


}
