using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Text;
using WELVOLIA.Common;
using WELVOLIA.Common.NoteScanner;
using Xunit;
using KisanContext = WELVOLIA.Common.NoteScanner.Scanners.KisanNewton30.CommPointContext;
using KisanLogger = WELVOLIA.Common.NoteScanner.Scanners.KisanNewton30.Services.LoggerService;
using KisanError = WELVOLIA.Common.NoteScanner.ENUM_RETURN_ERROR;

namespace WELVOLIA.Tests
{
  public class DevicesTests
  {
    [Fact]
    public void CardSwipeTypedAsKeysIsSplitIntoTracksAndFields()
    {
      String _swipe = "%B4111111111111111^DOE/JOHN^2512101?;4111111111111111=2512101?";

      Assert.True(MagneticStripe.StartsWithTrackBeginMark(_swipe));
      Assert.True(MagneticStripe.EndsWithTrackEndMark(_swipe));

      String[] _tracks = MagneticStripe.SplitTracks(_swipe);
      Assert.Equal(2, _tracks.Length);
      Assert.Equal(new[] { "B4111111111111111", "DOE/JOHN", "2512101" }, MagneticStripe.SplitFields(_tracks[0]));
      Assert.Equal(new[] { "4111111111111111", "2512101" }, MagneticStripe.SplitFields(_tracks[1]));
      Assert.Empty(MagneticStripe.SplitTracks(null));
    }

    [Fact]
    public void KisanCounterOnAPortThatIsNotThereFailsToOpen()
    {
      KisanContext _context = new KisanContext(new KisanLogger(new StringBuilder()));
      _context.SetPortConfiguration("/dev/ttyDEVENT_NONE", 9600, 8, System.IO.Ports.Parity.None);

      Assert.False(_context.Manager.OpenConnection(1));

      // The port named in the settings is the one tried; the failure is logged and no reset is sent.
      Assert.Equal("/dev/ttyDEVENT_NONE", _context.SerialPort.PortName);
      Assert.Equal(KisanError.FAIL_OPEN_DEVICE, _context.ErrorCode);
      String _log = _context.LoggerService.StringBuilder.ToString();
      Assert.Contains("Command:'OpenSerialPort'", _log);
      Assert.DoesNotContain("ResetCommand", _log);
    }

    [Fact]
    public void KisanCounterClosedIsMarkedClosed()
    {
      // Closing the counter's port leaves the connection marked closed, not open.
      KisanContext _context = new KisanContext(new KisanLogger(new StringBuilder()));
      _context.SetPortConfiguration("/dev/ttyDEVENT_NONE", 9600, 8, System.IO.Ports.Parity.None);

      Assert.True(_context.Manager.CloseConnection());
      Assert.Equal(WELVOLIA.Common.NoteScanner.Scanners.KisanNewton30.Enums.ENUM_STATUS_CONNECTION.CLOSED, _context.StatusConnection);
    }

    [Fact]
    public void BarcodeReadByTheNfcReaderReachesTheFocusedControl()
    {
      // The barcode rules read the general parameters, which wait until they are loaded.
      GeneralParam.SetDataAvaiable();
      String _folder = Path.Combine(Path.GetTempPath(), "devent-nfc-" + Guid.NewGuid().ToString("N"));
      Directory.CreateDirectory(_folder);
      // The virtual NFC reader (model 999) watches NFCCard.txt in the current folder.
      Environment.SetEnvironmentVariable("LKS_NFC_READER", "999");
      String _old_folder = Environment.CurrentDirectory;
      Environment.CurrentDirectory = _folder;
      KeyboardMessageFilter.Init();
      Environment.CurrentDirectory = _old_folder;

      using (System.Windows.Forms.Form _form = new System.Windows.Forms.Form())
      {
        System.Windows.Forms.TextBox _box = new System.Windows.Forms.TextBox();
        _form.Controls.Add(_box);
        _form.Show();
        _form.Activate();
        _box.Focus();
        KbdMsgEvent _event = KbdMsgEvent.EventReadEnd;
        Barcode _read = null;
        KeyboardMessageFilter.RegisterHandler(_box, BarcodeType.FilterAny, (KbdMsgEvent Event, Object Data) =>
        {
          _event = Event;
          _read = Data as Barcode;
        });

        Barcode _card = Barcode.Create(BarcodeType.Account, 123456, 42);
        File.WriteAllText(Path.Combine(_folder, "NFCCard.txt"), _card.ExternalCode);

        DateTime _until = DateTime.Now.AddSeconds(20);
        while (_read == null && DateTime.Now < _until)
        {
          System.Windows.Forms.Application.DoEvents();
          Thread.Sleep(50);
        }

        Assert.Equal(KbdMsgEvent.EventBarcode, _event);
        Assert.Equal(BarcodeType.Account, _read.Type);
        Assert.Equal(42, _read.SiteId);
        Assert.Equal(_card.ExternalCode, _read.ExternalCode);
        KeyboardMessageFilter.UnregisterHandler(_box, null);
      }
    }

    [Fact]
    public void KeyboardHandlerWithoutControlLetsOtherControlsRegister()
    {
      // A filter of its own, so the process-wide one that Init starts is left alone.
      Type _filter_type = typeof(KeyboardMessageFilter);
      Object _filter = Activator.CreateInstance(_filter_type, true);
      Type _listener_type = _filter_type.GetNestedType("KbdMsgFilterListener", BindingFlags.NonPublic);
      MethodInfo _push = _filter_type.GetMethod("PushHandler", BindingFlags.Instance | BindingFlags.NonPublic);
      KbdMsgFilterHandler _handler = (KbdMsgEvent Event, Object Data) => { };

      using (System.Windows.Forms.TextBox _box = new System.Windows.Forms.TextBox())
      {
        _push.Invoke(_filter, new Object[] { Activator.CreateInstance(_listener_type, BindingFlags.Instance | BindingFlags.NonPublic, null, new Object[] { null, BarcodeType.FilterAny, _handler, true }, null) });
        _push.Invoke(_filter, new Object[] { Activator.CreateInstance(_listener_type, BindingFlags.Instance | BindingFlags.NonPublic, null, new Object[] { _box, BarcodeType.FilterAny, _handler, true }, null) });
      }
    }

    [Fact]
    public void ScannerManagerPicksTheScannerFromItsSettings()
    {
      List<AcceptedCurrencies> _accepted = new List<AcceptedCurrencies>
      {
        new AcceptedCurrencies("X20", 20, 0, "MXN"),
        new AcceptedCurrencies("X50", 50, 0, "MXN"),
        new AcceptedCurrencies("U10", 10, 0, "USD"),
      };
      NoteCounterDummyScanInfo _info = new NoteCounterDummyScanInfo(null, _accepted, "MXN");
      _info.Model = NoteCounterModel.None;

      // Without the dummy scanner setting the model names the scanner class: None names none.
      SetDummyScanner("0");
      Assert.Throws<ArgumentNullException>(() => new ScannerManager(_info));

      // With it, the dummy scanner is used whatever the model: it keeps only the configured
      // currency and watches one file per kind of read.
      SetDummyScanner("1");
      ScannerManager _manager = new ScannerManager(_info);
      Assert.True(_manager.InitializeScanner());
      Assert.True(_manager.IsInitialized());
      Assert.Equal(2, _accepted.Count);
      Assert.DoesNotContain(_accepted, _a => _a.Currency != "MXN");
      String _folder = Path.GetDirectoryName(typeof(ScannerManager).Assembly.Location);
      foreach (ScannedType _type in Enum.GetValues(typeof(ScannedType)))
      {
        Assert.True(File.Exists(String.Format(@"{0}\DummyCounter\DummyCounter_{1}.txt", _folder, _type)));
      }
      _manager.CloseScanner();
      SetDummyScanner("0");
    }

    [Fact]
    public void JetScanOpensTheSerialPortNamedInItsSettings()
    {
      SerialConfigParams _serial = new SerialConfigParams("/dev/ttyCORE_NONE", System.IO.Ports.Parity.None, NoteCounterDatabits.DATABITS_8,
                                                          System.IO.Ports.StopBits.One, NoteCounterBaudrate.BAUDRATE_9600);
      List<AcceptedCurrencies> _accepted = new List<AcceptedCurrencies> { new AcceptedCurrencies("X20", 20, 0, "MXN"), new AcceptedCurrencies("U10", 10, 0, "USD") };
      NoteCounterJetScan4091Info _info = new NoteCounterJetScan4091Info(_serial, _accepted, "MXN");
      _info.Model = NoteCounterModel.JetScan4091;
      _info.Communication = NoteCounterCommunication.Serial;

      // The model picks the JetScan, which talks through the serial link; the port in the settings is not
      // there, so the scanner does not start.
      SetDummyScanner("0");
      ScannerManager _manager = new ScannerManager(_info);
      Assert.Single(_accepted);
      Assert.False(_manager.InitializeScanner());
      Assert.False(_manager.IsInitialized());

      // The serial link on its own, on the same settings: the missing port is not opened.
      SerialCom _link = new SerialCom(_serial);
      Assert.False(_link.Initialize(new CommunicationParams()));
      Assert.False(_link.IsInitialized());
    }

    private static void SetDummyScanner(String Value)
    {
      GeneralParamDictionary _params = new GeneralParamDictionary();
      foreach (KeyValuePair<String, String> _pair in GeneralParam.m_params)
      {
        _params[_pair.Key] = _pair.Value;
      }
      _params["Cage.BillCounter.DummyScanner.Enabled"] = Value;
      GeneralParam.ReloadGPFromPromobox(_params);
      GeneralParam.SetDataAvaiable();
    }

    // The JetScan file link reads the counter's answers, one a line, from VirtualCounter.txt beside the assembly;
    // it cuts "file:/" off the assembly's URI, which on Mono leaves a path relative to the root folder, so the
    // tests run it from "/". Writes the answers there and gives that relative path.
    private static String WriteVirtualCounter(String Answers)
    {
      String _path = Path.GetDirectoryName(typeof(FileCom).Assembly.GetName().CodeBase) + "\\VirtualCounter.txt";
      _path = _path.Remove(0, 6);
      File.WriteAllText("/" + _path, Answers);

      return _path;
    }

    [Fact]
    public void JetScanAnswersAreParsedIntoNotesTicketsErrorsAndPowerUp()
    {
      String _old_folder = Environment.CurrentDirectory;
      Environment.CurrentDirectory = "/";
      String _path = WriteVirtualCounter("\u0002a3b2c1\u0003\n" + "__1234567890123456780000001500\n" + "H\n" + "M\n");
      List<AcceptedCurrencies> _accepted = new List<AcceptedCurrencies> { new AcceptedCurrencies("a", 20, 0, "MXN"), new AcceptedCurrencies("b", 50, 0, "MXN") };
      NoteCounterJetScan4091Info _info = new NoteCounterJetScan4091Info(null, _accepted, "MXN");
      _info.Communication = NoteCounterCommunication.File;
      JetScan4091 _scanner = new JetScan4091(_info);
      List<IScanned> _read = new List<IScanned>();
      _scanner.NoteCounterReceivedEvent += (IScanned _e) => { lock (_read) { _read.Add(_e); } };

      Assert.True(_scanner.Initialize());
      Environment.CurrentDirectory = _old_folder;
      DateTime _until = DateTime.Now.AddSeconds(10);
      while (_read.Count < 5 && DateTime.Now < _until)
      {
        Thread.Sleep(50);
      }
      _scanner.CloseConnection();
      File.Delete("/" + _path);

      // A label with no configured denomination is reported as "label-count"; the others are notes.
      Assert.Equal(5, _read.Count);
      InformationReceived _unknown = Assert.IsType<InformationReceived>(_read[0]);
      Assert.Equal(InformationType.UNDEFINED_CURRENCY, _unknown.InformationType);
      Assert.Equal("c-1", _unknown.Info);
      NotesReceived _notes = Assert.IsType<NotesReceived>(_read[1]);
      Assert.Equal("MXN", _notes.IsoCode);
      Assert.Equal(new[] { "20x3", "50x2" }, _notes.Notes.ConvertAll(_n => _n.Denomination.ToString("0") + "x" + _n.Quantity).ToArray());
      // A ticket: two marks, an 18-digit validation number and a 10-digit amount.
      TicketReceived _ticket = Assert.IsType<TicketReceived>(_read[2]);
      Assert.Equal(123456789012345678L, _ticket.ValidationNumber);
      Assert.Equal(1500L, _ticket.Amount);
      ErrorReceived _error = Assert.IsType<ErrorReceived>(_read[3]);
      Assert.Equal(Bralavia.Constants.Legacy.AlarmCode.Reader_Jam_Detected, _error.AlarmCode);
      Assert.Equal(InformationType.NOTECOUNTER_INITIALIZED, Assert.IsType<InformationReceived>(_read[4]).InformationType);
    }

    [Fact]
    public void JetScanChecksumIsTheTwoBytesAfterTheStartMark()
    {
      // The checksum holds when the two bytes after the start are "#1" each less 0x20.
      NoteCounterJetScan4091Info _info = new NoteCounterJetScan4091Info(null, new List<AcceptedCurrencies>(), "MXN");
      _info.Communication = NoteCounterCommunication.File;
      JetScan4091 _scanner = new JetScan4091(_info);

      Assert.True(_scanner.CheckSum("\u0002\u0003\u0011a1"));
      Assert.False(_scanner.CheckSum("\u0002#1a1"));
      Assert.False(_scanner.CheckSum("\u0002\u0003\u0011"));
    }

    [Fact]
    public void JetScanAnswerToACommandIsAcceptedOnlyWhenItIsAck()
    {
      // After a command the counter answers ACK (accepted), NACK (refused) or something else (refused);
      // an empty answer or no answer at all is refused too.
      String _old_folder = Environment.CurrentDirectory;
      Environment.CurrentDirectory = "/";
      String _path = WriteVirtualCounter("M\n" + "\u0006\n" + "\u0015\n" + "?\n" + "\n");
      NoteCounterJetScan4091Info _info = new NoteCounterJetScan4091Info(null, new List<AcceptedCurrencies>(), "MXN");
      _info.Communication = NoteCounterCommunication.File;
      JetScan4091 _scanner = new JetScan4091(_info);
      ManualResetEvent _powered_up = new ManualResetEvent(false);
      // The poller reads the power-up line, then is paused so the answers are left for the command.
      _scanner.NoteCounterReceivedEvent += (IScanned _e) => { _scanner.PauseRead(); _powered_up.Set(); };

      Boolean _started;
      try
      {
        _started = _scanner.Initialize();
      }
      finally
      {
        Environment.CurrentDirectory = _old_folder;
      }
      Assert.True(_started);
      Assert.True(_powered_up.WaitOne(10000));
      Boolean _ack = _scanner.ReceiveACKCommand();
      Boolean _nack = _scanner.ReceiveACKCommand();
      Boolean _other = _scanner.ReceiveACKCommand();
      Boolean _empty = _scanner.ReceiveACKCommand();
      Boolean _none = _scanner.ReceiveACKCommand();
      _scanner.CloseConnection();
      File.Delete("/" + _path);

      Assert.True(_ack);
      Assert.False(_nack);
      Assert.False(_other);
      Assert.False(_empty);
      Assert.False(_none);
    }

    [Fact]
    public void PinPadExternSwitchesTheBanorteDriverInTheCurrentFolder()
    {
      // The active driver BanortePinPadSeguro.dll is first kept as the 1812 version, then replaced by the
      // version asked for; a version that isn't there is refused and leaves the active driver as it was.
      String _folder = Path.Combine(TestFolder.Root, "pinpad-" + Guid.NewGuid().ToString("N"));
      Directory.CreateDirectory(_folder);
      File.WriteAllText(Path.Combine(_folder, "BanortePinPadSeguro.dll"), "driver 1812");
      File.WriteAllText(Path.Combine(_folder, "BanortePinPadSeguro2209.dll"), "driver 2209");
      String _old_folder = Environment.CurrentDirectory;
      Boolean _to_2209;
      Boolean _to_1812;
      Boolean _missing;
      try
      {
        Environment.CurrentDirectory = _folder;
        _to_2209 = WELVOLIA.Common.PinPad.PinPadExtern.ChangeBanorteDLL(PinPadType.BANORTE_2209);
        String _after_2209 = File.ReadAllText(Path.Combine(_folder, "BanortePinPadSeguro.dll"));
        _to_1812 = WELVOLIA.Common.PinPad.PinPadExtern.ChangeBanorteDLL(PinPadType.BANORTE_1812);
        File.Delete(Path.Combine(_folder, "BanortePinPadSeguro2209.dll"));
        _missing = WELVOLIA.Common.PinPad.PinPadExtern.ChangeBanorteDLL(PinPadType.BANORTE_2209);

        Assert.True(_to_2209);
        Assert.Equal("driver 2209", _after_2209);
        Assert.Equal("driver 1812", File.ReadAllText(Path.Combine(_folder, "BanortePinPadSeguro1812.dll")));
      }
      finally
      {
        Environment.CurrentDirectory = _old_folder;
      }
      Assert.True(_to_1812);
      Assert.False(_missing);
      Assert.Equal("driver 1812", File.ReadAllText(Path.Combine(_folder, "BanortePinPadSeguro.dll")));
    }

    [Fact]
    public void PinPadExternRechargeWithoutCardDataIsNotSaved()
    {
      // Only a recharge with an account and a card's last number is saved (with its operation id); without
      // them nothing is written and the answer is still true.
      CurrencyExchangeResult _result = new CurrencyExchangeResult();
      _result.TPVRechargeData.AccountId = 5;
      _result.TPVRechargeData.CreditCardLastNumber = 0;

      Assert.True(WELVOLIA.Common.PinPad.PinPadExtern.SaveTPVRechargePinPadExtern(_result, 77, null));
      Assert.Equal(0, _result.TPVRechargeData.OperationId);
      Assert.True(WELVOLIA.Common.PinPad.PinPadExtern.SaveTPVRechargePinPadExtern(null, 77, null));
    }

    // Note counter settings: a denominations entry missing a value, such as its limit, is left out and
    // the other entries still load.
    [Fact]
    public void NoteCounterDenominationMissingAValueIsLeftOut()
    {
      List<AcceptedCurrencies> _currencies;

      _currencies = CommonScannerFunctions.CurrenciesFromXml("<CurrenciesList>"
        + "<Currencies><ISO_CODE>MXN</ISO_CODE><CurrencyId>X20</CurrencyId><Denomination>20</Denomination><Limit>5</Limit></Currencies>"
        + "<Currencies><ISO_CODE>MXN</ISO_CODE><CurrencyId>X50</CurrencyId><Denomination>50</Denomination></Currencies>"
        + "</CurrenciesList>");

      Assert.Single(_currencies);
      Assert.Equal(20m, _currencies[0].Denomination);
    }

    // Note counter counts: the counts the device hands back through the ref variant reach the
    // context, not the zeroed buffer sent in.
    [Fact]
    public void GloryCounterCountsAreTheOnesTheDeviceReturned()
    {
      CommPointContext _context = new CommPointContext(new WELVOLIA.Common.NoteScanner.Scanners.Glory.Services.LoggerService(new StringBuilder()));

      _context.LoggerService.Call("GetDenomiCount", (Int32 Handle, ref Object Counts, ref Int32 State) => { Counts = new Int32[] { 5, 0, 2 }; return 0; });

      Assert.Equal(new Int32[] { 5, 0, 2 }, (Int32[])_context.DenomiCount);
    }

    [Fact]
    public void KisanCounterCountsAreTheOnesTheDeviceReturned()
    {
      KisanContext _context = new KisanContext(new KisanLogger(new StringBuilder()));

      _context.LoggerService.Call("GetDenomiCount", (Int32 Handle, ref Object Counts, ref Int32 State) => { Counts = new Int32[] { 5, 0, 2 }; return 0; });

      Assert.Equal(new Int32[] { 5, 0, 2 }, (Int32[])_context.DenomiCount);
    }

    // Alarm patterns: an alarm that a NO_ORDER pattern already open for its terminal would start again
    // still starts the other patterns that begin with it.
    [Fact]
    public void AlarmStartsTheOtherPatternsWhenANoOrderOneIsAlreadyOpen()
    {
      Dictionary<Int64, PatternTemplate> _templates;
      Dictionary<String, PendingPattern> _open;
      Stack<String> _ordered;
      PendingPattern _pending;
      System.Data.DataTable _alarms;
      DateTime _now;

      _now = DateTime.Now;
      _templates = new Dictionary<Int64, PatternTemplate>();
      _templates.Add(1, new PatternTemplate { pattern_id = 1, pattern_type = Patterns.PATTERN_TYPE.NO_ORDER, pattern_elements = new Int64[] { 100, 200 }, life_time = 60 });
      _templates.Add(2, new PatternTemplate { pattern_id = 2, pattern_type = Patterns.PATTERN_TYPE.CONSECUTIVE, pattern_elements = new Int64[] { 100, 300 }, life_time = 60 });

      _pending = new PendingPattern { pattern_id = 1, pattern_type = (Int32)Patterns.PATTERN_TYPE.NO_ORDER, pattern_elements = new Int64[] { 100, 200 },
                                      element_values = new Int64[] { 50, 0 }, element_identifier = 7, first_element_time = _now, last_element_time = _now };
      _pending.State = (Int32)Patterns.PATTERN_STATE.CREATED;
      _pending.CreateKey(1, 7, 50);
      _open = new Dictionary<String, PendingPattern> { { _pending.Key, _pending } };

      _alarms = new System.Data.DataTable();
      _alarms.Columns.Add("ALARM_ID", typeof(Int64));
      _alarms.Columns.Add("ELEMENT_IDENTIFIER", typeof(Int64));
      _alarms.Columns.Add("ELEMENT_IDENTIFIER_NAME", typeof(String));
      _alarms.Columns.Add("ALARM_CODE", typeof(Int32));
      _alarms.Columns.Add("ALARM_DATETIME", typeof(DateTime));
      _alarms.Rows.Add(51L, 7L, "Terminal 7", 100, _now);

      _ordered = null;
      Assert.True(Patterns.PatternLookUp(_alarms, _templates, ref _open, ref _ordered));

      Assert.Equal(2, _open.Count);
      Assert.True(_open.ContainsKey("2-7-51"));
      Assert.Equal(new Int64[] { 51, 0 }, _open["2-7-51"].element_values);
    }

    // Alarm patterns: in an ordered, non-consecutive pattern a later element that comes
    // before an earlier one does not fill its slot, so the pattern can't complete out of order.
    [Fact]
    public void OrderedPatternIgnoresAnElementThatComesBeforeItsTurn()
    {
      Dictionary<Int64, PatternTemplate> _templates;
      Dictionary<String, PendingPattern> _open;
      Stack<String> _ordered;
      PendingPattern _pending;
      System.Data.DataTable _alarms;
      DateTime _now;

      _now = DateTime.Now;
      _templates = new Dictionary<Int64, PatternTemplate>();
      _templates.Add(1, new PatternTemplate { pattern_id = 1, pattern_type = Patterns.PATTERN_TYPE.NO_CONSECUTIVE_WITH_ORDER, pattern_elements = new Int64[] { 100, 200, 300 }, life_time = 60 });

      _pending = new PendingPattern { pattern_id = 1, pattern_type = (Int32)Patterns.PATTERN_TYPE.NO_CONSECUTIVE_WITH_ORDER, pattern_elements = new Int64[] { 100, 200, 300 },
                                      element_values = new Int64[] { 50, 0, 0 }, element_identifier = 7, first_element_time = _now, last_element_time = _now };
      _pending.State = (Int32)Patterns.PATTERN_STATE.CREATED;
      _pending.CreateKey(1, 7, 50);
      _open = new Dictionary<String, PendingPattern> { { _pending.Key, _pending } };

      _alarms = new System.Data.DataTable();
      _alarms.Columns.Add("ALARM_ID", typeof(Int64));
      _alarms.Columns.Add("ELEMENT_IDENTIFIER", typeof(Int64));
      _alarms.Columns.Add("ELEMENT_IDENTIFIER_NAME", typeof(String));
      _alarms.Columns.Add("ALARM_CODE", typeof(Int32));
      _alarms.Columns.Add("ALARM_DATETIME", typeof(DateTime));
      _alarms.Rows.Add(51L, 7L, "Terminal 7", 300, _now);
      _alarms.Rows.Add(52L, 7L, "Terminal 7", 200, _now);

      _ordered = null;
      Assert.True(Patterns.PatternLookUp(_alarms, _templates, ref _open, ref _ordered));

      Assert.Equal(new Int64[] { 50, 52, 0 }, _pending.element_values);
      Assert.Equal((Int32)Patterns.PATTERN_STATE.CREATED, _pending.State);
    }

    [Fact]
    public void MetersOfAFormattedMessageAndOfConsecutiveDenominatedRowsAreAllKept()
    {
      // A PCDMeters message laid out on several lines keeps every meter, not only the first.
      PCD_UpdatePCDMeters _pcd = new PCD_UpdatePCDMeters();
      _pcd.LoadXml("<PCDMeters>\r\n  <Meter Code=\"1\" Value=\"100\" Action=\"0\"/>\r\n  <Meter Code=\"2\" Value=\"200\" Action=\"1\"/>\r\n</PCDMeters>");

      Assert.Equal(2, _pcd.UpdatablePCDMeterList.Count);
      Assert.Equal(2, _pcd.UpdatablePCDMeterList[1].Code);
      Assert.Equal(200L, _pcd.UpdatablePCDMeterList[1].Value);

      // Two new denominated meter rows one after the other both leave the machine meters; only the one with a
      // delta is kept apart.
      System.Data.DataTable _meters = new System.Data.DataTable();
      System.Data.DataTable _denom_meters = new System.Data.DataTable();
      _meters.Columns.Add("TSM_DENOMINATION", typeof(Decimal));
      _meters.Columns.Add("TSM_DELTA_VALUE", typeof(Int64));
      _meters.Rows.Add(0m, 5L);
      _meters.Rows.Add(0.01m, 7L);
      _meters.Rows.Add(0.05m, 0L);
      _meters.Rows.Add(0m, 9L);

      Assert.True(SAS_Meter.SplitDTMachineDenomMetersWithValue(ref _meters, ref _denom_meters));
      Assert.Equal(2, _meters.Rows.Count);
      Assert.Equal(0m, (Decimal)_meters.Rows[1]["TSM_DENOMINATION"]);
      Assert.Equal(1, _denom_meters.Rows.Count);
      Assert.Equal(7L, (Int64)_denom_meters.Rows[0]["TSM_DELTA_VALUE"]);
    }
  }
}
