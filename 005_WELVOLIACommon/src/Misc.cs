//
// Miscellaneous helper functions
//

using Microsoft.Win32;
using System;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using System.Windows.Forms;
using System.Diagnostics;
using System.Drawing.Drawing2D;
using System.IO;
using System.IO.Compression;
using System.IO.Ports;
using System.Xml;
using System.Xml.Serialization;
using WELVOLIA.Common;
using System.Text.RegularExpressions;
using Bralavia.Logger;
using Bralavia.Constants.Legacy;
using Bralavia.Constants;

namespace WELVOLIA.Common
{
  public static partial class Misc
  {
    private const string PREFIX_C2GO = "C2GO";

    /// <summary>
    /// Decodes Base64 and then raw Deflate, reading the stream in 64 KB chunks until it ends.
    /// </summary>
    public static void InflateString(String StringToInflate, out String InflatedString)
    {
      Byte[] deflate;
      Byte[] inflate;
      Int32 inflate_size;

      deflate = Convert.FromBase64String(StringToInflate);
      MemoryStream _ms;
      _ms = new MemoryStream(deflate);
      inflate = new Byte[0x10000];

      DeflateStream _stream;
      _stream = new DeflateStream(_ms, CompressionMode.Decompress, true);
      MemoryStream _out = new MemoryStream();
      while ((inflate_size = _stream.Read(inflate, 0, inflate.Length)) > 0)
      {
        _out.Write(inflate, 0, inflate_size);
      }
      _stream.Close();

      InflatedString = System.Text.Encoding.UTF8.GetString(_out.ToArray());
    }

    /// <summary>
    /// Builds a 16-digit id from four 4-digit groups of 1 to 9999: D and C come from the seconds
    /// since 1 Jan 2018, B and A from SeedId and the last three digits of MacId.
    /// </summary>
    public static Int64 RouteMexicoUniqueId(Int64 SeedId, Int64 MacId, out String UniqueIdStr, out String UniqueIdFormattedStr)
    {
      TimeSpan _offset;
      Int64 _aux;
      Int32 _start_year;

      _start_year = 2018;

      _offset = DateTime.Now - new DateTime(_start_year, 1, 1, 0, 0, 0);

      Int32 _A;
      Int32 _B;
      Int32 _C;
      Int32 _D;

      // Int64 multiplication wraps silently without a checked context, and a negative remainder
      // would give negative groups.
      _aux = (Int64)_offset.TotalSeconds;
      _aux *= 987658241;
      _aux %= 99979993;
      _D = (Int32)(1 + _aux % 9999);
      _aux /= 9999;

      _C = (Int32)(1 + _aux % 9999);
      _aux /= 9999;

      _aux = SeedId;
      _aux *= 987658253;
      _aux += (MacId % 1000) * 31622467;
      _aux %= 99979981;
      _B = (Int32)(1 + _aux % 9999);
      _aux /= 9999;

      _A = (Int32)(1 + _aux % 9999);

      // Each group is zero-padded to 4 digits, so the text is always 16 digits long while the
      // groups stay positive.
      UniqueIdFormattedStr = _D.ToString("0000") + "-" + _C.ToString("0000") + "-" + _B.ToString("0000") + "-" + _A.ToString("0000");
      UniqueIdStr = _D.ToString("0000") + _C.ToString("0000") + _B.ToString("0000") + _A.ToString("0000");

      return Int64.Parse(UniqueIdStr);
    }

    /// <summary>
    /// Re-inserts the dashes; PadLeft restores the leading zeros that the Int64 value drops.
    /// </summary>
    public static String RouteMexicoUniqueIdFormatted(Int64 UniqueId)
    {
      String _id_str;

      _id_str = UniqueId.ToString();
      _id_str = _id_str.PadLeft(16, '0');

      return _id_str.Substring(0, 4) + "-" + _id_str.Substring(4, 4) + "-" + _id_str.Substring(8, 4) + "-" + _id_str.Substring(12, 4);
    }

    // PURPOSE: Function to read one of the Generals Params
    public static string ReadGeneralParams(string Group, string Subject)
    {
      return GeneralParam.Value(Group, Subject);
    }

    //------------------------------------------------------------------------------
    // PURPOSE : Serialize dataset to xml
    //
    // RETURNS : Xml string
    //    
    public static string DataSetToXml(DataSet DataSet, XmlWriteMode WriteMode)
    {

      // DataSet to XML string 
      string DS = "";
      using (StringWriter _string_writer = new StringWriter())
      {
        DataSet.WriteXml(_string_writer, WriteMode);
        DS = _string_writer.ToString();
      }

      return DS;
    }

    //------------------------------------------------------------------------------
    // PURPOSE : Convert xml to dataset
    //    

    public static void DataSetFromXml(DataSet DataSet, String Xml, XmlReadMode ReadMode)
    {
      using (StringReader _string_reader = new StringReader(Xml))
      {
        DataSet.ReadXml(_string_reader, ReadMode);
      }
    }

    //------------------------------------------------------------------------------
    // PURPOSE : Convert class to xml
    //
    //  PARAMS :
    //      - INPUT :
    //          - value
    //      - OUTPUT : Xml string
    //
    // RETURNS : True if the conversion succeeded
    //    

    public static bool ClassToXml<T>(Object value, out string XML)
    {
      XML = String.Empty;

      try
      {
        XmlSerializer xmlSerializer;
        StringBuilder sb;

        xmlSerializer = new XmlSerializer(typeof(T));
        sb = new StringBuilder();


        using (XmlWriter _xml = XmlWriter.Create(sb))
        {
          xmlSerializer.Serialize(_xml, value);
        }

        XML = sb.ToString();

        return true;
      }
      catch (Exception ex)
      {
        Log.Exception(ex);
        Log.Error("Misc.ToXML");
      }

      return false;

    } // ClassToXml

    //------------------------------------------------------------------------------
    // PURPOSE : Convert Xml to class
    //
    //  PARAMS :
    //      - INPUT :
    //          - value: Xml string
    //      - OUTPUT : ClassObject
    //
    // RETURNS : True if the conversion succeeded
    //    

    public static bool XmlToClass<T>(string value, out T ClassObject)
    {
      ClassObject = default(T);

      try
      {
        XmlSerializer xmlSerializer;

        xmlSerializer = new XmlSerializer(typeof(T));

        using (StringReader _message = new StringReader(value))
        {
          ClassObject = (T)xmlSerializer.Deserialize(_message);
        }

        return true;
      }
      catch (Exception ex)
      {
        Log.Exception(ex);
        Log.Error("Misc.XmlToClass");
      }

      return false;

    } // XmlToClass

    //------------------------------------------------------------------------------
    // PURPOSE : Registers an external ocx component
    //
    //  PARAMS : 
    //      - INPUT
    //         - OcxFile
    //
    // RETURNS : Bool
    //    
    
    public static Boolean InstallExternalComponent(String OcxFile)
    {
      try
      {
        // The /s switch runs regsvr32 silently; the path is quoted so spaces in it are kept.
        var _ocx_path = " /s \"" + Path.Combine(Environment.CurrentDirectory, OcxFile) + "\"";

        Process _registration_process = Process.Start("regsvr32", _ocx_path);

        // Waits up to 5 s for the process to finish and then checks its exit code.
        _registration_process.WaitForExit(5000);  // Wait max 5 seconds

        if (_registration_process.HasExited && _registration_process.ExitCode == 0)
        {
          return true;
        }

        Log.Warning("Not installed, file name: " + OcxFile);
      }
      catch (Exception ex)
      {
        Log.Error("InstallExternalComponent. Not installed ocx, file name: " + OcxFile);
        Log.Exception(ex);
      }

      return false;
    }

    //------------------------------------------------------------------------------
    // PURPOSE : Check if in general params the tito data is encrypted
    //
    // RETURNS : Bool
    //    
    public static Boolean IsTITOEncryptEnabled()
    {
      return GeneralParam.GetBoolean("TITO", "Encrypt.Enabled", false);
      
    } // IsTITOEncryptEnabled

    //------------------------------------------------------------------------------
    // PURPOSE : Check if the Cage is enabled
    //
    // RETURNS : Bool
    //    
    public static Boolean IsCageEnabled()
    {
      return GeneralParam.GetBoolean("Cage", "Enabled", false);
    }

    public static SYSTEM_MODE SystemMode()
    {
      Int32 _system_mode;

      // The range 0 to 4 clamps stored values; -1 marks an unset parameter, since the default is
      // not clamped.
      _system_mode = GeneralParam.GetInt32("Site", "SystemMode", -1, 0, 4);

      if (_system_mode < 0)
      {
        // Si no está informado Site.SystemMode, mirar TITO.Mode
        _system_mode = GeneralParam.GetInt32("TITO", "TITOMode", (int)SYSTEM_MODE.CASHLESS, 0, 2);
      }

      if (_system_mode == (int)SYSTEM_MODE.TITO)
      {
        // Si el system mode es TITO  pero no esta habilitada la caja forzar system mode cashlless
        if (!IsCageEnabled())
        {
          _system_mode = (int) SYSTEM_MODE.CASHLESS;
        }
      }

      return (SYSTEM_MODE)_system_mode;
    }

    /// <summary>
    /// Upper-cases the input; only values containing "C2GO" also lose every character outside 0-9
    /// and A-Z and one leading 'B'.
    /// </summary>
    public static String TrackDataCard2Go(String TrackData)
    {
      String _trackData;
      _trackData = String.Empty;

      if (!String.IsNullOrEmpty(TrackData))
      {
        _trackData = TrackData.ToUpper();
      }

      // Remove tags '[', ']' and prefix 'B' or additional letters added manually.
      if (_trackData.Contains(PREFIX_C2GO))
      {
        _trackData = Regex.Replace(_trackData, "[^0-9A-Z]", "");

        if (_trackData.StartsWith("B"))
        {
          // Only one leading 'B' is removed.
          _trackData = _trackData.Substring(1, _trackData.Length - 1);
        }
      }

      return _trackData;
    }

    // PURPOSE: Verify if card is Card2Go
    //
    //  PARAMS:
    //      - INPUT:
    //         - CardNumber as String
    // RETURNS:
    //      - True: Card is Card2Go
    //      - False: Card is not Card2Go
    public static Boolean IsCardC2Go(String CardNumber)
    {
      // False whenever OpenCloseLoop.Enabled is off, whatever the card number.
      return IsOpenCloseLoopEnabled()
          && !String.IsNullOrEmpty(CardNumber)
          && TrackDataCard2Go(CardNumber).StartsWith(PREFIX_C2GO);
    } // IsCardC2Go

    // PURPOSE: Compares two card tracknumbers to verify if both are Card2Go
    //
    //  PARAMS:
    //      - INPUT:
    //         - OldTrackNumber as String
    //         - NewTrackNumber as String
    // RETURNS:
    //      - True: Both cards are Card2Go
    //      - False: One of the cards NOT is Card2Go
    public static Boolean IsCardC2Go (String OldTrackNumber, String NewTrackNumber)
    {
      return IsOpenCloseLoopEnabled()
          && !String.IsNullOrEmpty(OldTrackNumber)
          && !String.IsNullOrEmpty(NewTrackNumber)
          && ((Misc.IsCardC2Go(OldTrackNumber) && Misc.IsCardC2Go(NewTrackNumber)));
    } // IsCardC2Go

    // PURPOSE: Get only the account number of a Card2Go
    //
    //  PARAMS:
    //      - INPUT:
    //         - TrackData as String
    // RETURNS:
    //      - TrackData without prefix
    public static String GetC2GOAccount(String TrackData)
    {
      // Removes every "C2GO" occurrence, not just the prefix.
      return TrackDataCard2Go(TrackData).Replace(PREFIX_C2GO, "");
    } // GetC2GOAccount

    // PURPOSE: To know if Open Close Loop System is enabled in cashier general params (OpenCloseLoop.Enabled)
    //          This system allows players to manage funds through C2Go cards.
    //
    // RETURNS:
    //      - True: Enabled
    //      - False: Disabled / GP is not present
    public static Boolean IsOpenCloseLoopEnabled()
    {
      return GeneralParam.GetBoolean("OpenCloseLoop", "Enabled", false);
    } // IsOpenCloseLoopEnabled

    // PURPOSE: To get the "card2go name"  in cashier general params (OpenCloseLoop.Name).
    //
    // RETURNS:
    //      - String: c2go name
    //      - "Card2Go" if OpenCloseLoop.Name doesn´t exist.
    public static String OpenCloseLoopName()
    {
      return GeneralParam.GetString("OpenCloseLoop", "Name", "Card2Go");
    } // OpenCloseLoopName

    /// <summary>
    /// Check if floor dual currency enable and tito mode
    /// </summary>
    public static Boolean IsFloorDualCurrencyEnabled()
    {
      // Needs both the parameter and TITO mode.
      return (GeneralParam.GetBoolean("FloorDualCurrency", "Enabled", false) && TITO.Utils.IsTitoMode());
    }

    /// <summary>
    /// Check if gaming hall mode enable
    /// </summary>
    public static Boolean IsGamingHallModeEnabled()
    {
      return IsInVenueMode() && IsGamingHallMode();
    }

    /// <summary>
    /// Check if gaming hall mode is enabled.
    /// </summary>
    public static Boolean IsGamingHallMode()
    {
      return (SystemMode() == SYSTEM_MODE.GAMINGHALL);
    }

    public static Boolean IsInVenueMode()
    {
      return (GetSiteMode() == Bralavia.Constants.Legacy.SiteMode.SiteAndMobileAgency);
    } // IsInVenueMode
    
    /// <summary>
    /// Computed once and cached for the life of the process, so later parameter changes are not
    /// seen; unsynchronized, so threads racing here may compute it twice.
    /// </summary>
    public static SiteMode GetSiteMode()
    {
      if (CurrentSiteMode == SiteMode.Undefined)
      {
        EnumVenueStatus _venue_enabled;
        
        // Clamped into the Disabled to Enabled range of the enum.
        _venue_enabled = (EnumVenueStatus)GeneralParam.GetInt32("Site", "Venue.Enabled", (int)EnumVenueStatus.Disabled, (int)EnumVenueStatus.Disabled, (int)EnumVenueStatus.Enabled);
        
        if (_venue_enabled == EnumVenueStatus.Enabled)
        {
          // Venue takes precedence over the multisite center setting.
          CurrentSiteMode = SiteMode.SiteAndMobileAgency;
        }
        else if (GeneralParam.GetBoolean("MultiSite", "IsCenter", false))
        {
          CurrentSiteMode = SiteMode.MultiSiteMultiSite;
        }
        else
        {
          CurrentSiteMode = SiteMode.Site;
        }
      }

      return CurrentSiteMode;
    } // GetSiteMode

    private static SiteMode CurrentSiteMode = SiteMode.Undefined;

    public static Boolean IsSoftCountPartialClose()
    {
      return GeneralParam.GetBoolean("SoftCount", "PartialClose", false);
    }
  }
}
