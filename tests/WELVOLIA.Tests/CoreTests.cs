using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Reflection.Emit;
using System.Text;
using System.Threading;
using Bralavia.Database;
using WELVOLIA.Common;
using Xunit;

namespace WELVOLIA.Tests
{
  // The core of the common library: configuration file, general params, formatting of
  // amounts and points, CRC16-CCITT.
  [Collection("Core")]
  public class CoreTests
  {
    private static T InCulture<T>(String Name, Func<T> Body)
    {
      CultureInfo _old = Thread.CurrentThread.CurrentCulture;
      Thread.CurrentThread.CurrentCulture = new CultureInfo(Name);
      try
      {
        return Body();
      }
      finally
      {
        Thread.CurrentThread.CurrentCulture = _old;
      }
    }

    private static String TempFile(String Name)
    {
      String _dir = Path.Combine(Path.GetTempPath(), "welvolia-core-" + Guid.NewGuid().ToString("N"));
      Directory.CreateDirectory(_dir);
      return Path.Combine(_dir, Name);
    }

    [Fact]
    public void ConfigurationFileReadsTheDefaultXmlThenTheSavedFile()
    {
      String _file = TempFile("Example.cfg");
      String _defaults = "<Configuration><DBPrincipal>localhost</DBPrincipal><DBId>0</DBId></Configuration>";

      // No file named: the settings come from the default XML.
      Assert.True(Bralavia.CommonExtended.ConfigurationFile.Init(null, _defaults));
      Assert.Equal("localhost", Bralavia.CommonExtended.ConfigurationFile.GetSetting("DBPrincipal"));
      Assert.Equal("", Bralavia.CommonExtended.ConfigurationFile.GetSetting("DBMirror"));

      // A file that can't be read leaves the defaults in force.
      Assert.True(Bralavia.CommonExtended.ConfigurationFile.Init(_file + ".missing", _defaults));
      Assert.Equal("0", Bralavia.CommonExtended.ConfigurationFile.GetSetting("DBId"));

      // Saved, the file is written and read back.
      Assert.True(Bralavia.CommonExtended.ConfigurationFile.SaveConfigFile(_file, "<Configuration><DBPrincipal>127.0.0.1</DBPrincipal><DBId>7</DBId></Configuration>"));
      Assert.Contains("127.0.0.1", File.ReadAllText(_file));
      Assert.Equal("7", Bralavia.CommonExtended.ConfigurationFile.GetSetting("DBId"));
      Assert.True(Bralavia.CommonExtended.ConfigurationFile.Init(_file, _defaults));
      Assert.Equal("127.0.0.1", Bralavia.CommonExtended.ConfigurationFile.GetSetting("DBPrincipal"));

      // Bad XML is not saved.
      Assert.False(Bralavia.CommonExtended.ConfigurationFile.SaveConfigFile(_file, "<Configuration>"));
    }

    [Fact]
    public void WelvoliaConfigurationFileUsesDefaultsOnlyWithoutAFile()
    {
      String _file = TempFile("Service.cfg");

      Assert.True(WELVOLIA.Common.ConfigurationFile.Init("", "<Config><Port>13001</Port></Config>"));
      Assert.Equal("13001", WELVOLIA.Common.ConfigurationFile.GetSetting("Port"));
      Assert.Equal("", WELVOLIA.Common.ConfigurationFile.GetSetting("Server"));

      // Broken defaults are refused.
      Assert.False(WELVOLIA.Common.ConfigurationFile.Init(null, "<Config>"));

      Assert.True(WELVOLIA.Common.ConfigurationFile.SaveConfigFile(_file, "<Config><Server>localhost</Server></Config>"));
      Assert.Equal("localhost", WELVOLIA.Common.ConfigurationFile.GetSetting("Server"));
      // With a file, a tag the file lacks reads empty.
      Assert.Equal("", WELVOLIA.Common.ConfigurationFile.GetSetting("Port"));
    }

    [Fact]
    public void WelvoliaConfigurationFileReadsTheDefaultOfATagItsFileLacks()
    {
      String _file = TempFile("Service.cfg");

      File.WriteAllText(_file, "<Config><Server>localhost</Server></Config>");
      Assert.True(WELVOLIA.Common.ConfigurationFile.Init(_file, "<Config><Port>13001</Port><Server>default</Server></Config>"));
      Assert.Equal("localhost", WELVOLIA.Common.ConfigurationFile.GetSetting("Server"));
      Assert.Equal("13001", WELVOLIA.Common.ConfigurationFile.GetSetting("Port"));
    }

    [Fact]
    public void GeneralParamsReadWithDefaultsAndClampedToTheirRanges()
    {
      TestGeneralParams.Set(new Dictionary<String, String>
      {
        { "CoreTests.Level", "500" },
        { "CoreTests.Text", "abc" },
        { "CoreTests.Flag", "2" },
        { "CoreTests.WordFlag", "true" },
        { "CoreTests.Amount", "1,234.5" },
        { "CoreTests.Range", "10%;20" },
        { "CoreTests.HalfRange", ";7" },
        { "CoreTests.Big", "9000000000" },
      });

      // A parsed value is clamped; a missing or bad one gives the default, unclamped.
      Assert.Equal(100, GeneralParam.GetInt32("CoreTests", "Level", 10, 0, 100));
      Assert.Equal(0, GeneralParam.GetInt32("CoreTests", "Level", 10, -5, 0));
      Assert.Equal(500, GeneralParam.GetInt32("CoreTests", "Missing", 500, 0, 100));
      Assert.Equal(10, GeneralParam.GetInt32("CoreTests", "Text", 10, 0, 100));
      Assert.Equal(500, GeneralParam.Get<Int32>("CoreTests", "Level", 1));

      // Any non-zero number is true; words are not numbers.
      Assert.True(GeneralParam.GetBoolean("CoreTests", "Flag"));
      Assert.False(GeneralParam.GetBoolean("CoreTests", "WordFlag", false));
      Assert.True(GeneralParam.GetBoolean("CoreTests", "Missing", true));

      // Decimals are read with en-US rules whatever the culture is.
      Assert.Equal(1234.5m, InCulture("es-ES", () => GeneralParam.GetDecimal("CoreTests", "Amount", 0)));
      Assert.Equal(1234.5m, (Decimal)GeneralParam.GetCurrency("CoreTests", "Amount", 0));
      Assert.Equal(9000000000L, GeneralParam.GetInt64("CoreTests", "Big", 0));
      Assert.Equal(3L, GeneralParam.GetInt64("CoreTests", "Text", 3));
      Assert.Equal("abc", GeneralParam.GetString("CoreTests", "Text", "x"));
      Assert.Equal("x", GeneralParam.GetString("CoreTests", "Missing", "x"));

      Decimal _low;
      Decimal _high;
      GeneralParam.GetDecimalRange("CoreTests", "Range", out _low, out _high, 1, 2);
      Assert.Equal(10m, _low);
      Assert.Equal(20m, _high);
      GeneralParam.GetDecimalRange("CoreTests", "HalfRange", out _low, out _high, 1, 2);
      Assert.Equal(1m, _low);
      Assert.Equal(7m, _high);
    }

    [Fact]
    public void GeneralParamDictionaryClampsAndFallsBack()
    {
      GeneralParamDictionary _dict = new GeneralParamDictionary();
      _dict.Add("Cashier.Retries", "9");
      _dict.Add("Cashier.Limit", "12.75");
      _dict.Add("Cashier.Name", "");

      Assert.Equal(4, _dict.GetInt32("Cashier", "Retries", 1, 0, 4));
      Assert.Equal(1, _dict.GetInt32("Cashier", "Missing", 1, 5, 10));
      Assert.Equal("", _dict.Value("Cashier", "Missing"));
      Assert.Equal("cashier", _dict.GetString("Cashier", "Name", "cashier"));
      Assert.Equal(12.75m, (Decimal)_dict.GetCurrency("Cashier", "Limit", 0));
      Assert.Equal(9L, _dict.GetInt64("Cashier", "Retries", 0));
      Assert.True(_dict.GetBoolean("Cashier", "Retries"));
    }

    [Fact]
    public void CurrencyPointsAndNumbersAreFormatted()
    {
      Bralavia.CommonExtended.Format.GetFormattedDecimalsDelegate _old = Currency.FormatGetFormattedDecimalsDelegate;
      try
      {
        InCulture("en-US", () =>
        {
          // Without a decimals source no cents are shown.
          Currency.FormatGetFormattedDecimalsDelegate = null;
          Assert.Equal("$1,235", ((Currency)1234.5m).ToString());

          Currency.FormatGetFormattedDecimalsDelegate = IsoCode => 2;
          Assert.Equal("$1,234.50", ((Currency)1234.5m).ToString());
          Assert.Equal("1,234.50", ((Currency)1234.5m).ToString(false));
          Assert.Equal("1234.50", ((Currency)1234.50m).ToStringWithoutSymbols());
          Assert.Equal("1,234.50 USD", Currency.Format(1234.5m, "USD"));
          Assert.Equal(1234.5m, Currency.Unformat("1,234.50 USD", "USD"));
          Assert.Equal(30m, (Decimal)((Currency)10m * 3));

          // Negative decimals: only the decimals the amount needs.
          Currency.FormatGetFormattedDecimalsDelegate = IsoCode => -2;
          Assert.Equal("$5", ((Currency)5.00m).ToString());
          Assert.Equal("$5.5", ((Currency)5.50m).ToString());

          Assert.Equal("1,235", ((Points)1234.6m).ToString());
          Assert.Equal("1,234,567", ((Number)1234567L).ToString());
          Assert.Equal("12.5%", Percentage.ToString(12.5m));
          Assert.Equal("5", WELVOLIA.Common.Format.CompactNumber(5.00m));
          Assert.Equal("5.5", WELVOLIA.Common.Format.CompactNumber((Currency)5.50m));
          Assert.Equal(1234.56m, WELVOLIA.Common.Format.ParseCurrency("$1,234.56"));
          Assert.Equal(0m, WELVOLIA.Common.Format.ParseCurrency("twelve"));
          Assert.Equal("1d 02:03", WELVOLIA.Common.Format.TimeSpanToString(new TimeSpan(1, 2, 3, 4), true));
          Assert.Equal("02:03:04", WELVOLIA.Common.Format.TimeSpanToString(new TimeSpan(0, 2, 3, 4), true));
          Assert.Equal("02:03", WELVOLIA.Common.Format.TimeSpanToString(new TimeSpan(0, 2, 3, 4), false));
          return 0;
        });

        // Numbers move between the local culture and the database's en-US text.
        Assert.Equal("1.5", InCulture("es-ES", () => WELVOLIA.Common.Format.LocalNumberToDBNumber("1,5")));
        Assert.Equal("1,5", InCulture("es-ES", () => WELVOLIA.Common.Format.DBNumberToLocalNumber("1.5")));
        Assert.Equal("0", InCulture("en-US", () => WELVOLIA.Common.Format.LocalNumberToDBNumber("n/a")));
      }
      finally
      {
        Currency.FormatGetFormattedDecimalsDelegate = _old;
      }
    }

    [Fact]
    public void Crc16CcittChecksumsFollowTheInitialValue()
    {
      Byte[] _data = Encoding.ASCII.GetBytes("123456789");

      Assert.Equal((UInt16)0x29B1, new Crc16Ccitt(Bralavia.Database.InitialCrcValue.NonZero1).ComputeChecksum(_data));
      Assert.Equal((UInt16)0x31C3, new Crc16Ccitt(Bralavia.Database.InitialCrcValue.Zeros).ComputeChecksum(_data));
      Assert.Equal((UInt16)0xE5CC, new Crc16Ccitt(Bralavia.Database.InitialCrcValue.NonZero2).ComputeChecksum(_data));
      Assert.Equal((UInt16)0xFFFF, new Crc16Ccitt(Bralavia.Database.InitialCrcValue.NonZero1).ComputeChecksum(new Byte[0]));
      Assert.Equal(new Byte[] { 0xB1, 0x29 }, new Crc16Ccitt(Bralavia.Database.InitialCrcValue.NonZero1).ComputeChecksumBytes(_data));
    }

    // Collects what Log writes.
    private class ListLogger : Bralavia.Logger.ILogger
    {
      public readonly List<String> Lines = new List<String>();
      public void WriteLine(String LogMsg) { lock (Lines) { Lines.Add(LogMsg); } }
      public void Close() { }
      public void Close(String CloseMsg) { }
      public Boolean Contains(String Text) { lock (Lines) { return Lines.Exists(_l => _l.Contains(Text)); } }
    }

    [Fact]
    public void ResourceTextsAreFoundByNameWithTheirParameters()
    {
      Resource.WGDBInitialized = false;
      Resource.Init("en-US");

      Boolean _found;
      Assert.Equal("twenty-one", Resource.StringNoVoucherMode("STR_NUMBERTOLETTER_TWENTY-ONE", out _found));
      Assert.True(_found);
      Assert.Equal("Ac import points account: 1234", Resource.String("STR_AC_IMPORT_POINTS_ACCOUNT", 1234L));
      Assert.Equal("Account points: a, b, @p2, @p3, @p4, @p5", Resource.String("STR_FRM_ACCOUNT_POINTS_031", "a", "b"));
      Assert.Equal("String 'STR_CORE_TESTS_NOTHING' not found.", Resource.String("STR_CORE_TESTS_NOTHING", out _found));
      Assert.False(_found);
      Assert.Equal(" thousand", Resource.String_En("STR_NUMBERTOLETTER_THOUSAND"));

      // With the database up and a voucher mode, a "Mnn-" text would win; without one the plain text stays.
      TestGeneralParams.Set(new Dictionary<String, String> { { "Cashier.Voucher.Mode", "2" } });
      Resource.WGDBInitialized = true;
      try
      {
        Assert.Equal("twenty-one", Resource.String("STR_NUMBERTOLETTER_TWENTY-ONE"));
      }
      finally
      {
        Resource.WGDBInitialized = false;
      }
    }

    [Fact]
    public void WgdbInitWithNoSqlServerFailsCleanly()
    {
      ListLogger _log = new ListLogger();
      Bralavia.Logger.Log.AddListener(_log);
      String _file = TempFile("Database.cfg");

      Assert.True(Bralavia.CommonExtended.ConfigurationFile.SaveConfigFile(_file, "<Configuration><DBPrincipal>localhost</DBPrincipal><DBMirror></DBMirror><DBId>0</DBId></Configuration>"));
      Int32 _id = Int32.Parse(Bralavia.CommonExtended.ConfigurationFile.GetSetting("DBId"));

      WGDB.Init(_id, Bralavia.CommonExtended.ConfigurationFile.GetSetting("DBPrincipal"), Bralavia.CommonExtended.ConfigurationFile.GetSetting("DBMirror"));

      Assert.False(WGDB.Initialized);
      Assert.False(WGDB.IsMainDatabaseConnected);
      Assert.Null(WGDB.ConnectionString());

      // No connection: the transaction is empty and nothing is committed.
      using (DB_TRX _trx = new DB_TRX("CheckIsPrincipal"))
      {
        Assert.Null(_trx.SqlTransaction);
        Assert.False(_trx.Commit());
      }
      using (DB_TRX _trx = new DB_TRX(WGDB.DbConnection.LPS))
      {
        Assert.Null(_trx.SqlTransaction);
      }
      Assert.False(WGDB.TestConnection(WGDB.DbConnection.LPS));
      Assert.True(_log.Contains("--> no connection string."));
    }

    [Fact]
    public void LicenceFilesWithoutTheProductSignatureAreRefused()
    {
      String _licence = "<License><SiteLicense SiteId=\"1\" LicenseNotValidAfter=\"2099-12-31\"><Servers><Server Name=\"SITE\" VolumeSerialNumber=\"ANY\" MacAddress=\"ANY\" /></Servers></SiteLicense></License>";
      String _unsigned = TempFile("unsigned.xml");
      String _signed = TempFile("signed.xml");
      String _text;
      DateTime _not_after;

      File.WriteAllText(_unsigned, _licence);
      Assert.False(Bralavia.CommonExtended.License.CheckLicenseFromFile(_unsigned, out _text, out _not_after));
      Assert.Equal("", _text);

      // Signed with a key of our own: a good signature, but not by the product key.
      using (System.Security.Cryptography.RSACryptoServiceProvider _key = new System.Security.Cryptography.RSACryptoServiceProvider(1024))
      {
        System.Xml.XmlDocument _doc = new System.Xml.XmlDocument();
        _doc.PreserveWhitespace = true;
        _doc.LoadXml(_licence);
        System.Security.Cryptography.Xml.SignedXml _signer = new System.Security.Cryptography.Xml.SignedXml(_doc);
        _signer.SigningKey = _key;
        System.Security.Cryptography.Xml.Reference _ref = new System.Security.Cryptography.Xml.Reference("");
        _ref.AddTransform(new System.Security.Cryptography.Xml.XmlDsigEnvelopedSignatureTransform());
        _signer.AddReference(_ref);
        _signer.ComputeSignature();
        _doc.DocumentElement.AppendChild(_doc.ImportNode(_signer.GetXml(), true));
        _doc.Save(_signed);

        Assert.True(Bralavia.CommonExtended.License.VerifyXmlDoc(_doc, _key));
      }

      Assert.False(Bralavia.CommonExtended.License.CheckLicenseFromFile(_signed, out _text, out _not_after));
      Assert.False(Bralavia.CommonExtended.License.CheckLicenseFromFile(TempFile("missing.xml"), out _text, out _not_after));
    }

    // The role of a service, polled by its checker (the first check after 10 s, then every 5 s): forced
    // (ForcedPrincipal.Service.<protocol>.ServerName) to another machine it stays secondary; forced to this one it turns
    // principal at the next check.
    [Fact]
    public void ServicePrincipalIsTheMachineTheServiceIsForcedTo()
    {
      Bralavia.CommonExtended.ServicePricipal _service;

      TestGeneralParams.Set(new Dictionary<String, String>
      {
        { "IsPrincipal.Secondary", "100" },
        { "IsPrincipal.Principal", "0" },
        // The checker keeps running: its memory watchdog must never end the test process.
        { "MemoryWatchdog.Service.CORETESTS.KillMode", "0" },
        { "ForcedPrincipal.Service.CORETESTS.ServerName", "OTHER-" + Environment.MachineName },
      });

      try
      {
        _service = new Bralavia.CommonExtended.ServicePricipal("CORETESTS");
        Assert.False(_service.WaitIsPrincipal(10500));

        TestGeneralParams.Set(new Dictionary<String, String> { { "ForcedPrincipal.Service.CORETESTS.ServerName", Environment.MachineName } });
        Assert.True(_service.WaitIsPrincipal(10000));
      }
      finally
      {
        TestGeneralParams.Set(new Dictionary<String, String>
        {
          { "IsPrincipal.Secondary", null },
          { "IsPrincipal.Principal", null },
          { "ForcedPrincipal.Service.CORETESTS.ServerName", null },
        });
      }
    }

    // A plain (no SSL) XML server: messages run from <WCP> to </WCP>; each one is answered.
    private class EchoServer : SecureTcpServer
    {
      public readonly List<String> Messages = new List<String>();
      public readonly ManualResetEvent Received = new ManualResetEvent(false);

      public EchoServer() : base(new System.Net.IPEndPoint(System.Net.IPAddress.Loopback, 0), false)
      {
        SetXmlServerParameters("<WCP>", "</WCP>", 64 * 1024, Encoding.UTF8);
      }

      public override void XmlMesageReceived(SecureTcpClient SecureClient, String XmlMessage)
      {
        lock (Messages)
        {
          Messages.Add(XmlMessage);
        }
        SecureClient.Send("<WCP>ack " + Messages.Count + "</WCP>");
        Received.Set();
      }
    }

    // The code's SecureTcpClient is the server's end of an accepted connection (its constructor is
    // internal and it has no Connect), so the far end is a plain socket; the server answers through
    // the SecureTcpClient and drops it when the far end closes.
    [Fact]
    public void SecureTcpServerAndClientTalkOverLoopback()
    {
      EchoServer _server = new EchoServer();
      _server.Start();
      using (System.Net.Sockets.TcpClient _client = new System.Net.Sockets.TcpClient())
      {
        _client.Connect(System.Net.IPAddress.Loopback, _server.LocalEndpoint.Port);
        System.Net.Sockets.NetworkStream _stream = _client.GetStream();
        _stream.ReadTimeout = 15000;
        Byte[] _out = Encoding.UTF8.GetBytes("noise<WCP>hello</WCP><WCP>par");
        _stream.Write(_out, 0, _out.Length);

        Assert.True(_server.Received.WaitOne(15000));
        Byte[] _in = new Byte[256];
        Int32 _read = _stream.Read(_in, 0, _in.Length);
        Assert.Equal("<WCP>ack 1</WCP>", Encoding.UTF8.GetString(_in, 0, _read));
        SecureTcpClient _accepted = (SecureTcpClient)_server.Clients[0];
        Assert.True(_server.IsConnected(_accepted));
        Assert.Equal(_client.Client.LocalEndPoint, _accepted.RemoteEndPoint);

        // The rest of a split message comes in the next packet.
        _server.Received.Reset();
        _out = Encoding.UTF8.GetBytes("t two</WCP>");
        _stream.Write(_out, 0, _out.Length);
        Assert.True(_server.Received.WaitOne(15000));
        lock (_server.Messages)
        {
          Assert.Equal(new[] { "<WCP>hello</WCP>", "<WCP>part two</WCP>" }, _server.Messages.ToArray());
        }

        // The far end closes: the server drops its client.
        _client.Close();
        for (Int32 _i = 0; _i < 150 && _server.Clients.Count > 0; _i++)
        {
          Thread.Sleep(100);
        }
        Assert.Empty(_server.Clients);
        Assert.False(_server.IsConnected(_accepted));
      }
    }

    // A character whose bytes come in two packets is read whole.
    [Fact]
    public void SecureTcpServerReadsACharacterSplitAcrossTwoPackets()
    {
      EchoServer _server = new EchoServer();
      _server.Start();
      using (System.Net.Sockets.TcpClient _client = new System.Net.Sockets.TcpClient())
      {
        _client.Connect(System.Net.IPAddress.Loopback, _server.LocalEndpoint.Port);
        for (Int32 _i = 0; _i < 150 && _server.Clients.Count == 0; _i++)
        {
          Thread.Sleep(100);
        }
        SecureTcpClient _accepted = (SecureTcpClient)_server.Clients[0];
        Byte[] _out = Encoding.UTF8.GetBytes("<WCP>\u00e9</WCP>");
        // "<WCP>" and the first of the two bytes of the accented letter; once they are read, the rest.
        _client.GetStream().Write(_out, 0, 6);
        for (Int32 _i = 0; _i < 150 && _accepted.StringBuffer.Length == 0; _i++)
        {
          Thread.Sleep(100);
        }
        _client.GetStream().Write(_out, 6, _out.Length - 6);

        Assert.True(_server.Received.WaitOne(15000));
        lock (_server.Messages)
        {
          Assert.Equal(new[] { "<WCP>\u00e9</WCP>" }, _server.Messages.ToArray());
        }
      }
      _server.Stop();
    }

    [Fact]
    public void HolderRfcIsCheckedAgainstTheNamesAndTheBirthDate()
    {
      DateTime _born = new DateTime(1956, 12, 31);

      // Letters of the surnames and name, birth date, homoclave and check digit; particles and a
      // missing second surname change the letters.
      Assert.Equal("GODE561231GR8", ValidateFormat.ExpectedRFC("Gómez", "Díaz", "Emma", _born));
      Assert.StartsWith("CRJU900715", ValidateFormat.ExpectedRFC("De la Cruz", "", "Juan", new DateTime(1990, 7, 15)));

      // Mode 2: the first ten characters must be the expected ones; the homoclave is not compared.
      TestGeneralParams.Set(new Dictionary<String, String> { { "Cashier.CheckHolderId", "2" } });
      Assert.True(ValidateFormat.CheckRFC("GODE561231ZZ9", "GOMEZ", "DIAZ", "EMMA", _born));
      Assert.False(ValidateFormat.CheckRFC("GODA561231GR8", "GOMEZ", "DIAZ", "EMMA", _born));

      // Mode 1: only the birth date is checked.
      TestGeneralParams.Set(new Dictionary<String, String> { { "Cashier.CheckHolderId", "1" } });
      Assert.True(ValidateFormat.CheckRFC("XXXX561231ABC", "GOMEZ", "DIAZ", "EMMA", _born));
      Assert.False(ValidateFormat.CheckRFC("GODE561230GR8", "GOMEZ", "DIAZ", "EMMA", _born));
      Assert.False(ValidateFormat.CheckRFC("GODE561231", "GOMEZ", "DIAZ", "EMMA", _born));
    }

    [Fact]
    public void NumberToLetterSpellsAmounts()
    {
      Resource.WGDBInitialized = false;
      Resource.Init("en-US");
      WELVOLIA.Common.CurrencyExchange _currency = WELVOLIA.Common.CurrencyExchange.Create();
      _currency.LanguageResource = new LanguageResources { PluralCurrency = "dollars", SingularCurrency = "dollar", PluralCents = "cents", SingularCents = "cent" };
      LanguageResource.NationalCurrencyData = _currency;
      try
      {
        TestGeneralParams.Set(new Dictionary<String, String> { { "RegionalOptions.CountryISOCode2", "US" } });
        Assert.Equal("One thousand two hundred thirty-four dollars and fifty-six cents", NumberToLetter.CurrencyString(1234.56m));
        Assert.Equal("One dollar", NumberToLetter.CurrencyString(1m));
        Assert.Equal("Minus two million of dollars and one cent", NumberToLetter.CurrencyString(-2000000.01m));
        Assert.Equal("THIRTY-ONE DOLLARS 05/100 M.N.", NumberToLetter.PaymentOrderCurrencyString(31.05m));

        // Mexico writes the cents as "NN/100 M.N.".
        TestGeneralParams.Set(new Dictionary<String, String> { { "RegionalOptions.CountryISOCode2", "MX" } });
        Assert.Equal("One hundred dollars 50/100 M.N.", NumberToLetter.CurrencyString(100.5m));
      }
      finally
      {
        LanguageResource.NationalCurrencyData = null;
      }
    }

    // Stop with an accept pending: the accept's callback finds no listener and the process goes on.
    [Fact]
    public void SecureTcpServerStopsWithAnAcceptPending()
    {
      EchoServer _server = new EchoServer();
      _server.Start();
      _server.Stop();
      Thread.Sleep(2000);

      EchoServer _other = new EchoServer();
      _other.Start();
      using (System.Net.Sockets.TcpClient _client = new System.Net.Sockets.TcpClient())
      {
        _client.Connect(System.Net.IPAddress.Loopback, _other.LocalEndpoint.Port);
        // The server reads before it lists the client, so the message is sent once it is listed.
        for (Int32 _i = 0; _i < 150 && _other.Clients.Count == 0; _i++)
        {
          Thread.Sleep(100);
        }
        Byte[] _out = Encoding.UTF8.GetBytes("<WCP>after stop</WCP>");
        _client.GetStream().Write(_out, 0, _out.Length);
        Assert.True(_other.Received.WaitOne(15000));
      }
    }

    // A password with accented letters comes back whole from the stored (encrypted) form.
    [Fact]
    public void WgdbUserPasswordsKeepTheirNonAsciiLetters()
    {
      System.Reflection.BindingFlags _flags = System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static;
      Byte[] _stored = (Byte[])typeof(WGDB).GetMethod("EncryptUserPassword", _flags).Invoke(null, new Object[] { 7, "Contraseña-Café" });
      String _read = (String)typeof(WGDB).GetMethod("DecryptUserPassword", _flags).Invoke(null, new Object[] { 7, _stored });

      Assert.Equal("Contraseña-Café", _read);
    }

    // Currency without symbols: with three decimals a fraction that starts with two zeros keeps its
    // separator and digits; a whole amount with two decimals still drops its ".00".
    [Fact]
    public void CurrencyWithoutSymbolsKeepsAFractionStartingWithTwoZeros()
    {
      Bralavia.CommonExtended.Format.GetFormattedDecimalsDelegate _old = Currency.FormatGetFormattedDecimalsDelegate;
      try
      {
        InCulture("en-US", () =>
        {
          Currency.FormatGetFormattedDecimalsDelegate = IsoCode => 3;
          Assert.Equal("1000.005", ((Currency)1000.005m).ToStringWithoutSymbols());

          Currency.FormatGetFormattedDecimalsDelegate = IsoCode => 2;
          Assert.Equal("5", ((Currency)5m).ToStringWithoutSymbols());
          return 0;
        });
      }
      finally
      {
        Currency.FormatGetFormattedDecimalsDelegate = _old;
      }
    }

    // Commands made with no transaction: with no transaction passed and no ambient one, the command
    // still carries the query it was given.
    [Fact]
    public void CommandMadeWithoutTransactionKeepsItsQuery()
    {
      using (System.Data.IDbCommand _cmd = WELVOLIA.Common.ExtentionMethods.ExtentionMethods.CreateIDbCommand(null, "SELECT 1"))
      {
        Assert.Equal("SELECT 1", _cmd.CommandText);
      }
    }

    // A range param with one part (or none) takes the second default for its second value; parts after the
    // second are dropped.
    [Fact]
    public void DecimalRangeFillsTheMissingSecondValueAndDropsExtraParts()
    {
      Decimal _low;
      Decimal _high;

      TestGeneralParams.Set(new Dictionary<String, String>
      {
        { "CoreTests.OneRange", "5" },
        { "CoreTests.LongRange", "3;4;9" },
      });

      try
      {
        GeneralParam.GetDecimalRange("CoreTests", "OneRange", out _low, out _high, 1, 2);
        Assert.Equal(5m, _low);
        Assert.Equal(2m, _high);
        GeneralParam.GetDecimalRange("CoreTests", "MissingRange", out _low, out _high, 1, 2);
        Assert.Equal(1m, _low);
        Assert.Equal(2m, _high);
        GeneralParam.GetDecimalRange("CoreTests", "LongRange", out _low, out _high, 1, 2);
        Assert.Equal(3m, _low);
        Assert.Equal(4m, _high);
      }
      finally
      {
        TestGeneralParams.Set(new Dictionary<String, String>
        {
          { "CoreTests.OneRange", null },
          { "CoreTests.LongRange", null },
        });
      }
    }

    // A reload of the general params that can't read the database (none here) keeps the params in memory.
    [Fact]
    public void ReloadingTheGeneralParamsWithNoDatabaseKeepsThem()
    {
      TestGeneralParams.Set(new Dictionary<String, String> { { "CoreTests.Reloaded", "kept" } });

      try
      {
        Bralavia.CommonExtended.GeneralParamService.ReloadGP();
        Assert.Equal("kept", GeneralParam.GetString("CoreTests", "Reloaded", "lost"));

        WELVOLIA.Common.GeneralParamService.ReloadGP();
        Assert.Equal("kept", GeneralParam.GetString("CoreTests", "Reloaded", "lost"));
      }
      finally
      {
        TestGeneralParams.Set(new Dictionary<String, String> { { "CoreTests.Reloaded", null } });
      }
    }

    // Runs a program whose Main is the given body (the code of each start it calls): true when the program ends on
    // its own (within 30 s) once its Main returns; a program still running then is killed.
    private static Boolean ProgramEndsWhenItsMainReturns(Action<ILGenerator> Body)
    {
      String _dir = Path.GetDirectoryName(TempFile("Program.exe"));
      AssemblyBuilder _assembly = AppDomain.CurrentDomain.DefineDynamicAssembly(new AssemblyName("Program"), AssemblyBuilderAccess.Save, _dir);
      TypeBuilder _type = _assembly.DefineDynamicModule("Program", "Program.exe").DefineType("Program", TypeAttributes.Public);
      MethodBuilder _main = _type.DefineMethod("Main", MethodAttributes.Public | MethodAttributes.Static, typeof(void), Type.EmptyTypes);
      ILGenerator _il = _main.GetILGenerator();
      Body(_il);
      _il.Emit(OpCodes.Ret);
      _type.CreateType();
      _assembly.SetEntryPoint(_main, PEFileKinds.ConsoleApplication);
      _assembly.Save("Program.exe");

      ProcessStartInfo _start = new ProcessStartInfo("mono", "\"" + Path.Combine(_dir, "Program.exe") + "\"");
      _start.UseShellExecute = false;
      _start.EnvironmentVariables["MONO_PATH"] = AppDomain.CurrentDomain.BaseDirectory;
      using (Process _program = Process.Start(_start))
      {
        if (_program.WaitForExit(30000))
        {
          return _program.ExitCode == 0;
        }
        _program.Kill();

        return false;
      }
    }

    // A program that starts the general params (both copies of the service) and returns from its Main ends: the
    // refresh thread, which waits here for a database forever, does not keep the process alive.
    [Fact]
    public void AProgramThatStartsTheGeneralParamsEndsWhenItsMainReturns()
    {
      Assert.True(ProgramEndsWhenItsMainReturns(_il =>
      {
        _il.Emit(OpCodes.Call, typeof(WELVOLIA.Common.GeneralParamService).GetMethod("Init"));
        _il.Emit(OpCodes.Pop);
        _il.Emit(OpCodes.Call, typeof(Bralavia.CommonExtended.GeneralParamService).GetMethod("Init"));
        _il.Emit(OpCodes.Pop);
      }));
    }

    // A program that starts the batch insert of terminal messages and returns from its Main ends: the insert
    // thread, which waits here for a database forever, does not keep the process alive.
    [Fact]
    public void AProgramThatStartsTheBatchMessagesEndsWhenItsMainReturns()
    {
      Assert.True(ProgramEndsWhenItsMainReturns(_il =>
      {
        _il.Emit(OpCodes.Ldstr, "WCP");
        _il.Emit(OpCodes.Call, typeof(WELVOLIA.Common.BatchUpdate.Messages).GetMethod("Init"));
      }));
    }

    // Terminal messages queued for the batch insert leave the queue once an insert pass has taken them (no database
    // here: the thread that inserts them is stopped, and the pass, given no transaction, fails to insert).
    [Fact]
    public void BatchMessagesTakenByAnInsertPassLeaveTheQueue()
    {
      Type _messages = typeof(WELVOLIA.Common.BatchUpdate.Messages);

      WELVOLIA.Common.BatchUpdate.Messages.Init("WCP");
      ((Thread)_messages.GetField("m_thread", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Abort();

      Assert.True(WELVOLIA.Common.BatchUpdate.Messages.AddMessage(8, 9101, 1, false, "<a/>"));
      Assert.True(WELVOLIA.Common.BatchUpdate.Messages.AddMessage(8, 9101, 2, false, "<b/>"));
      Assert.False(WELVOLIA.Common.BatchUpdate.Messages.Update(null));

      Assert.Equal(0, ((System.Data.DataTable)_messages.GetField("m_dt_messages", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Rows.Count);
    }

    // An OCL site request read from DATACENTER_SITE_REQUESTS whose details are not a request's XML fails as the
    // deserialization error on which the factory deletes the row (no database here to delete it from).
    [Fact]
    public void OclRequestWithUnreadableDetailsFailsAsADeserializationError()
    {
      // The request reads its defaults from the general params: open the gate (the defaults apply).
      TestGeneralParams.Set(new Dictionary<String, String>());

      System.Data.DataTable _table = new System.Data.DataTable();
      foreach (String _column in new String[] { "ID", "SEQ", "ACCOUNT", "CREATED", "UPDATED", "TYPE", "STATUS", "DETAILS", "PRIORITY", "TRIES" })
      {
        _table.Columns.Add(_column);
      }
      _table.Rows.Add(1, 500, 77, DateTime.Now, DateTime.Now, (Int32)WELVOLIA.Common.OCL.Definitions.OCLSiteRequest_Type.ACCOUNT_ACTIVATION,
                      (Int32)WELVOLIA.Common.OCL.Definitions.OCLSiteRequest_Status.PENDING, "<Activation>",
                      (Int32)WELVOLIA.Common.OCL.Definitions.OCLSiteRequest_Priority.HIGH, 3);

      Assert.Throws<InvalidOperationException>(() => WELVOLIA.Common.OCL.Implementation.OCLSiteRequestsFactory.CreateRequestFromDataRow(_table.Rows[0], null));
    }

    // The terminal cache (its tables as the refresh thread reads them; no database here): the cashiers filtered by
    // a WHERE clause and sorted by their base name (the second column, unnamed in the cashier query), and the
    // provider tree with one header row per provider.
    [Fact]
    public void TerminalCacheFiltersTheCashiersAndBuildsTheProviderTree()
    {
      System.Data.DataSet _cache = new System.Data.DataSet("TerminalCache");
      System.Data.DataTable _cashiers = _cache.Tables.Add(Bralavia.CommonExtended.TerminalCache.TABLE_NAME.CASHIER_TERMINALS);
      _cashiers.Columns.Add("Column1", typeof(Int64));
      _cashiers.Columns.Add("Column2", typeof(String));
      _cashiers.Columns.Add("TE_STATUS", typeof(Int32));
      _cashiers.Rows.Add(1L, "CASHIER-B", 0);
      _cashiers.Rows.Add(2L, "CASHIER-A", 0);
      _cashiers.Rows.Add(3L, "CASHIER-C", 1);

      System.Data.DataTable _tree = _cache.Tables.Add(Bralavia.CommonExtended.TerminalCache.TABLE_NAME.FILTER_PROVIDERS_TERMINALS);
      foreach (String _column in new String[] { "CHECKED", "TIPUS", "TE_PROVIDER_ID", "TLC_BASE_NAME", "PM_MODEL" })
      {
        _tree.Columns.Add(_column, typeof(String));
      }
      _tree.Rows.Add("X", "T", "PROV-1", "EGM-2", "M1");
      _tree.Rows.Add("X", "T", "PROV-1", "EGM-1", "M1");
      _tree.Rows.Add("X", "P", "PROV-1", "PROV-1", null);

      System.Reflection.BindingFlags _static = System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static;
      typeof(Bralavia.CommonExtended.TerminalCache).GetField("terminalCacheDataSet", _static).SetValue(null, _cache);
      typeof(Bralavia.CommonExtended.TerminalCache).GetField("terminalCacheLock", _static).SetValue(null, new ReaderWriterLock());

      System.Data.DataTable _result = Bralavia.CommonExtended.TerminalCache.GetCashiers("WHERE TE_STATUS = 0");
      Assert.Equal(2, _result.Rows.Count);
      Assert.Equal("CASHIER-A", _result.Rows[0][1]);
      Assert.Equal("CASHIER-B", _result.Rows[1][1]);

      _result = Bralavia.CommonExtended.TerminalCache.GetFiltersTerminals("");
      Assert.Equal(3, _result.Rows.Count);
      Assert.Equal("P", _result.Rows[0]["TIPUS"]);
      Assert.Equal("EGM-1", _result.Rows[1]["TLC_BASE_NAME"]);
      Assert.Equal("EGM-2", _result.Rows[2]["TLC_BASE_NAME"]);
    }

    // A terminal list's zones (smoking or not) are matched on the smoking flag of the terminal's area.
    [Fact]
    public void TerminalListZoneIsMatchedOnTheAreaSmokingFlag()
    {
      // The list reads whether venues are on, a general param: no database here.
      GeneralParam.SetDataAvaiable();
      TerminalList _list = new TerminalList();
      _list.ListType = TerminalList.TerminalListType.Listed;
      _list.AddElement("Smoking", 1, 0, 0, GROUP_ELEMENT_TYPE.ZONE);

      Assert.Equal("(AR.AR_SMOKING IN (1))", GroupsService.ListCondition(_list));
    }

    // The REST client: a PUT sends a valid JSON object (no trailing comma, quotes escaped), and a
    // compact one-line answer gives its Success and Value.
    [Fact]
    public void RestClientSendsValidJsonAndReadsACompactAnswer()
    {
      Int32 _port;
      System.Net.Sockets.TcpListener _free = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
      _free.Start();
      _port = ((System.Net.IPEndPoint)_free.LocalEndpoint).Port;
      _free.Stop();

      String _body = null;
      using (System.Net.HttpListener _listener = new System.Net.HttpListener())
      {
        _listener.Prefixes.Add("http://localhost:" + _port + "/");
        _listener.Start();
        Thread _server = new Thread(() =>
        {
          try
          {
            System.Net.HttpListenerContext _context = _listener.GetContext();
            using (StreamReader _reader = new StreamReader(_context.Request.InputStream))
            {
              _body = _reader.ReadToEnd();
            }
            Byte[] _answer = Encoding.UTF8.GetBytes("{\"Success\":true,\"Value\":\"done\"}");
            _context.Response.ContentLength64 = _answer.Length;
            _context.Response.OutputStream.Write(_answer, 0, _answer.Length);
            _context.Response.Close();
          }
          catch (Exception)
          {
          }
        });
        _server.Start();

        ApiRestClient _client = new ApiRestClient("http://localhost:" + _port + "/");
        Dictionary<String, String> _data = new Dictionary<String, String> { { "Id", "5" }, { "Name", "say \"hi\"" } };
        ApiRestClientResponse _response = _client.Send(_data, ApiRestClientHttpMethod.PUT, "items");
        Assert.True(_server.Join(10000));

        Assert.DoesNotMatch(",\\s*}", _body);
        Newtonsoft.Json.Linq.JObject _sent = Newtonsoft.Json.Linq.JObject.Parse(_body);
        Assert.Equal("5", (String)_sent["Id"]);
        Assert.Equal("say \"hi\"", (String)_sent["Name"]);
        Assert.True(_response.Success);
        Assert.Equal("done", _response.Data);
      }
    }

    // A terminal command whose data holds markup characters is still well-formed XML and gives the
    // data back as sent.
    [Fact]
    public void GenericCommandDataWithMarkupReadsBackAsSent()
    {
      System.Xml.XmlDocument _doc = new System.Xml.XmlDocument();

      _doc.LoadXml(GenericExecuteCommand.MakeXMLGenericExecuteCommand(TYPE_GENERIC_REQUEST.NOTIFY_WINNER, "a & b < c"));
      Assert.Equal("a & b < c", _doc.DocumentElement["Data"].InnerText);
    }

    // A missing value given to the length validator gets the format error of an empty field.
    [Fact]
    public void LengthValidatorGivesTheFormatErrorForAMissingValue()
    {
      Assert.Throws<FormatException>(() => TypeValidator.ValidateLengthString(null, "Name"));
    }

    // With the DNI check on, a DNI with a leading minus sign is refused; a right one still passes.
    [Fact]
    public void DniWithALeadingMinusSignIsRefused()
    {
      TestGeneralParams.Set(new Dictionary<String, String> { { "Features.ValidateDNI", "1" } });
      Assert.True(ValidateFormat.ManagementCheckDocumentIdentifier(Bralavia.Constants.Legacy.ACCOUNT_HOLDER_ID_TYPE.ORDINARY_TAX_IDENTIFIER, "12345678Z"));
      Assert.False(ValidateFormat.ManagementCheckDocumentIdentifier(Bralavia.Constants.Legacy.ACCOUNT_HOLDER_ID_TYPE.ORDINARY_TAX_IDENTIFIER, "-1234567X"));
    }
  }
}
