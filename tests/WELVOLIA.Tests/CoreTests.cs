using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading;
using Bralavia.Database;
using WELVOLIA.Common;
using Xunit;

namespace WELVOLIA.Tests
{
  // The core of the common library (issue 3): configuration file, general params, formatting of
  // amounts and points, CRC16-CCITT.
  [Collection("Core")]
  public class CoreTests
  {
    private static readonly Object m_gp_lock = new Object();

    // Adds the given "Group.Subject" values to the process-wide general params (keeping the others)
    // and opens the gate that GeneralParam readers wait on.
    private static void SetGeneralParams(IDictionary<String, String> Values)
    {
      lock (m_gp_lock)
      {
        GeneralParamDictionary _params = new GeneralParamDictionary();
        foreach (KeyValuePair<String, String> _pair in GeneralParam.m_params)
        {
          _params[_pair.Key] = _pair.Value;
        }
        foreach (KeyValuePair<String, String> _pair in Values)
        {
          _params[_pair.Key] = _pair.Value;
        }
        GeneralParam.ReloadGPFromPromobox(_params);
        GeneralParam.SetDataAvaiable();
      }
    }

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
    public void GeneralParamsReadWithDefaultsAndClampedToTheirRanges()
    {
      SetGeneralParams(new Dictionary<String, String>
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
  }
}
