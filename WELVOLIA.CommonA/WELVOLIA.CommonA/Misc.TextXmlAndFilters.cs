using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using Bralavia.Constants.Legacy.Draws;
using Bralavia.Logger;

namespace WELVOLIA.CommonA
{
  // Misc: text, XML, file and filter helpers.
  public static partial class Misc
  {
    #region Text

    public static Boolean IsNullOrWhiteSpace(String Value)
    {
      return String.IsNullOrWhiteSpace(Value);
    } // IsNullOrWhiteSpace

    // Cuts a text into chunks of ChunkSize characters joined by Separator ("ABCDEF", 2, '-' gives "AB-CD-EF").
    public static String AddChunkSeparator(String Text, Int32 ChunkSize, Char Separator)
    {
      StringBuilder _sb;

      if (String.IsNullOrEmpty(Text) || ChunkSize <= 0)
      {
        return Text;
      }

      _sb = new StringBuilder();
      for (Int32 _idx = 0; _idx < Text.Length; _idx += ChunkSize)
      {
        if (_idx > 0)
        {
          _sb.Append(Separator);
        }
        _sb.Append(Text.Substring(_idx, Math.Min(ChunkSize, Text.Length - _idx)));
      }

      return _sb.ToString();
    } // AddChunkSeparator

    // The UTF-8 bytes of a text written as hexadecimal digits (how passwords are kept in general params).
    public static String StringToHex(String Value)
    {
      StringBuilder _sb;

      if (String.IsNullOrEmpty(Value))
      {
        return String.Empty;
      }

      _sb = new StringBuilder();
      foreach (Byte _byte in Encoding.UTF8.GetBytes(Value))
      {
        _sb.Append(_byte.ToString("X2"));
      }

      return _sb.ToString();
    } // StringToHex

    // The text back from its hexadecimal UTF-8 bytes; a value that is not hexadecimal is returned as it is.
    public static String HexToString(String HexValue)
    {
      Byte[] _bytes;

      if (String.IsNullOrEmpty(HexValue) || HexValue.Length % 2 != 0)
      {
        return HexValue ?? String.Empty;
      }

      try
      {
        _bytes = new Byte[HexValue.Length / 2];
        for (Int32 _idx = 0; _idx < _bytes.Length; _idx++)
        {
          _bytes[_idx] = Convert.ToByte(HexValue.Substring(_idx * 2, 2), 16);
        }

        return Encoding.UTF8.GetString(_bytes);
      }
      catch (FormatException)
      {
        return HexValue;
      }
    } // HexToString

    // Text read from the database in the default code page, given back as UTF-8.
    public static String EncodeStringToUTF8(String Value)
    {
      if (Value == null)
      {
        return null;
      }

      return Encoding.UTF8.GetString(Encoding.Default.GetBytes(Value));
    } // EncodeStringToUTF8

    // The address of a web service on a host: "http://Ip:Port/" (a host that already has a scheme keeps it).
    public static String GetIPAndPort(String Ip, String Port)
    {
      String _host;

      _host = Ip.Contains("://") ? Ip : "http://" + Ip;

      return _host.TrimEnd('/') + ":" + Port + "/";
    } // GetIPAndPort

    // The terminal's place as the reports show it: "Area / Bank / Position".
    public static String TerminalLocationString(String AreaName, String BankName, Object Position)
    {
      List<String> _parts;

      _parts = new List<String>();
      if (!String.IsNullOrEmpty(AreaName))
      {
        _parts.Add(AreaName);
      }
      if (!String.IsNullOrEmpty(BankName))
      {
        _parts.Add(BankName);
      }
      if (Position != null && Position != DBNull.Value && !String.IsNullOrEmpty(Position.ToString()))
      {
        _parts.Add(Position.ToString());
      }

      return String.Join(" / ", _parts.ToArray());
    } // TerminalLocationString

    // The location id of a terminal built from its area and bank external ids, its position and the smoking flag.
    public static String LocationIDFromExternalsID(String AreaExternalId, String BankExternalId, Int32? Position, Boolean Smoking)
    {
      return String.Format("{0}-{1}-{2}-{3}", AreaExternalId ?? String.Empty, BankExternalId ?? String.Empty,
                           Position.HasValue ? Position.Value.ToString("000") : String.Empty, Smoking ? "S" : "N");
    } // LocationIDFromExternalsID

    // Puts the site identifier in a URL given by a general param (its @SITE_ID placeholder).
    public static String ReplaceUrlParam(String Url)
    {
      if (String.IsNullOrEmpty(Url))
      {
        return String.Empty;
      }

      return Url.Replace("@SITE_ID", SiteIdentifier().ToString());
    } // ReplaceUrlParam

    // The card number as shown on screen and vouchers.
    public static String VisibleTrackdata(String TrackData)
    {
      if (String.IsNullOrEmpty(TrackData))
      {
        return String.Empty;
      }

      return WELVOLIA.Common.Misc.TrackDataCard2Go(TrackData.Trim());
    } // VisibleTrackdata

    #endregion

    #region XML, files and tables

    public static String DataSetToXml(DataSet DataSet, XmlWriteMode WriteMode)
    {
      return WELVOLIA.Common.Misc.DataSetToXml(DataSet, WriteMode);
    } // DataSetToXml

    public static void DataSetFromXml(DataSet DataSet, String Xml, XmlReadMode ReadMode)
    {
      WELVOLIA.Common.Misc.DataSetFromXml(DataSet, Xml, ReadMode);
    } // DataSetFromXml

    public static Boolean ClassToXml<T>(Object Value, out String Xml)
    {
      return WELVOLIA.Common.Misc.ClassToXml<T>(Value, out Xml);
    } // ClassToXml

    public static Boolean XmlToClass<T>(String Value, out T ClassObject)
    {
      return WELVOLIA.Common.Misc.XmlToClass<T>(Value, out ClassObject);
    } // XmlToClass

    // An object of the given type read from its XML; when the XML does not fit, the serializer's
    // InvalidOperationException is logged and thrown on, as the callers look for it.
    public static Object DeserializeObject(String XmlContent, Type ObjectType)
    {
      XmlSerializer _serializer;

      try
      {
        _serializer = new XmlSerializer(ObjectType);
        using (StringReader _reader = new StringReader(XmlContent))
        {
          return _serializer.Deserialize(_reader);
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
        Log.Error("Misc.DeserializeObject: " + ObjectType.Name);

        throw;
      }
    } // DeserializeObject

    // Writes (replaces) a text file; false, logged, when it can't.
    public static Boolean WriteStringToFile(String PathFile, String Body)
    {
      try
      {
        File.WriteAllText(PathFile, Body ?? String.Empty);

        return true;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
        Log.Error("Misc.WriteStringToFile: " + PathFile);
      }

      return false;
    } // WriteStringToFile

    // A table with one column per public property of T and one row per item.
    public static DataTable ListToDataTable<T>(List<T> Items)
    {
      return Bralavia.Utilities.Tools.ConvertLinqResultToDatatable(Items ?? new List<T>());
    } // ListToDataTable

    // A date typed in a report filter ("" or a bad date gives DBNull for the SQL parameter).
    public static Object GetValueDateTimeReportTool(String Value)
    {
      DateTime _date;

      if (DateTime.TryParse(Value, out _date))
      {
        return _date;
      }

      return DBNull.Value;
    } // GetValueDateTimeReportTool

    #endregion

    #region Account filters

    // Whole years from the birth date to today.
    public static Int32 CalculateAge(DateTime BirthDate)
    {
      DateTime _today;
      Int32 _age;

      _today = DateTime.Today;
      _age = _today.Year - BirthDate.Year;
      if (BirthDate.Date > _today.AddYears(-_age))
      {
        _age--;
      }

      return _age;
    } // CalculateAge

    // Today is the birthday (29 February is celebrated on 28 February in other years).
    public static Boolean IsClientBirthday(DateTime Today, DateTime BirthDate)
    {
      if (BirthDate.Month == 2 && BirthDate.Day == 29 && !DateTime.IsLeapYear(Today.Year))
      {
        return Today.Month == 2 && Today.Day == 28;
      }

      return Today.Month == BirthDate.Month && Today.Day == BirthDate.Day;
    } // IsClientBirthday

    // The level filter is a bit mask: bit 0 anonymous, bit N level N.
    public static Boolean IsLevelAllowed(Int32 Level, Int32 LevelFilter)
    {
      return (LevelFilter & (1 << Level)) != 0;
    } // IsLevelAllowed

    // Gender 1 is a man, 2 a woman; a filter for men or women lets only that gender in.
    public static Boolean IsGenderAllowed(Int32 Gender, DrawGenderFilter GenderFilter)
    {
      switch (GenderFilter)
      {
        case DrawGenderFilter.MEN:
          return Gender == 1;

        case DrawGenderFilter.WOMEN:
          return Gender == 2;

        default:
          return true;
      }
    } // IsGenderAllowed

    // A filter for VIPs lets only VIP accounts in.
    public static Boolean IsVIP(Boolean IsVipAccount, Boolean OnlyVip)
    {
      return !OnlyVip || IsVipAccount;
    } // IsVIP

    #endregion
  } // Misc
}
