/*
 * Reads database server settings and other configuration values from XML. DbConfig parses three
 * optional tags into a fresh instance and falls back to an empty one on any load error.
 * ConfigurationFile keeps process-wide static state. Init loads either the default XML, when no
 * file name is given, or the file. GetSetting looks a tag up in whichever document is loaded.
 * SaveConfigFile writes the default XML to a file and calls Init again, so later lookups read that
 * file.
 */
using System;
using System.Xml;
using System.IO;

namespace WELVOLIA.Common
{
  public class DbConfig
  {
    /// <summary>
    /// -1 means no database is set; it becomes 0 when DBPrincipal is found and is replaced by DBId
    /// when that tag parses.
    /// </summary>
    public Int32 DbId = -1;
    public String Server1;
    public String Server2;

    static public DbConfig CreateFromXml(String Xml)
    {
      DbConfig _entry;
      XmlDocument _xml_doc;

      _entry = new DbConfig();
      try
      {
        _xml_doc = new XmlDocument();
        // A null resolver stops the loader from fetching external entities or DTDs.
        _xml_doc.XmlResolver = null;
        _xml_doc.LoadXml(Xml);

        // Database
        try { _entry.Server1 = _xml_doc.GetElementsByTagName("DBPrincipal")[0].FirstChild.InnerText; _entry.DbId = 0; }
        catch { }
        // Each tag is read in its own try, so a missing tag only leaves its field at the default:
        // index 0 of an empty list gives null and the FirstChild access throws.
        try { _entry.Server2 = _xml_doc.GetElementsByTagName("DBMirror")[0].FirstChild.InnerText; }
        catch { }

        // Example: DBPrincipal alone gives DbId 0, while DBPrincipal plus a DBId of 5 gives 5.
        try { _entry.DbId = Int32.Parse(_xml_doc.GetElementsByTagName("DBId")[0].FirstChild.InnerText); }
        catch { }

        return _entry;
      }
      catch (Exception _ex)
      {
        Log.Error("Parsing XML: " + Xml);
        Log.Exception(_ex);

        return new DbConfig();
      }
    }

    /// <summary>
    /// A missing or unreadable file is logged and gives an empty DbConfig with DbId -1; XML parse
    /// errors are handled inside CreateFromXml.
    /// </summary>
    static public DbConfig CreateFromFile(String Filename)
    {
      try
      {
        return CreateFromXml(File.ReadAllText(Filename));
      }
      catch (Exception _ex)
      {
        Log.Error("Reading configuration file: " + Filename);
        Log.Exception(_ex);

        return new DbConfig();
      }
    }
    private DbConfig() { }
  }

  public class ConfigurationFile
  {
    static FileStream FStream;
    static XmlDocument XmlConfigFile;
    static XmlDocument XmlConfigDefault;
    static string FileConfigName;


    /// <summary>
    /// Init a File.
    /// </summary>
    /// <param name="InputFileName">File Path.</param>
    /// <param name="DefaultXML">String in format XML</param>
    /// <returns>
    /// true = Execute Ok
    /// false = Execute Error
    /// </returns>
    public static bool Init(string InputFileName, String DefaultXML)
    {
      // Both documents are cleared first, so after Init at most one of them is set and earlier
      // settings are dropped.
      XmlConfigDefault = null;
      XmlConfigFile = null;

      FileConfigName = InputFileName;

      if (String.IsNullOrEmpty(FileConfigName))
      {
        try
        {
          XmlConfigDefault = new XmlDocument();
          XmlConfigDefault.XmlResolver = null;
          XmlConfigDefault.LoadXml(DefaultXML);
        }
        catch (Exception _ex)
        {
          Log.Error("Reading configuration default values.");
          Log.Exception(_ex);

          return false;
        }
      }
      else
      {
        try
        {
          FStream = new FileStream(FileConfigName, FileMode.Open, FileAccess.Read);
          XmlConfigFile = new XmlDocument();
          XmlConfigFile.XmlResolver = null;
          XmlConfigFile.Load(FStream);
        }
        catch (Exception _ex)
        {
          Log.Error(" Reading configuration file values.");
          Log.Exception(_ex);

          return true;
        }
        finally
        {
          if (FStream != null)
          {
            FStream.Close();
          }
        }
      }

      return true;
    }


    public static string GetSetting(string TagValue)
    {
      XmlNodeList _XmlNode;
      XmlNodeList _XmlNodeDef;
      string _value;

      _value = "";

      // Get from Config Default
      try
      {
        // Default values are read first; a missing tag throws inside the try and leaves the value
        // empty.
        if (XmlConfigDefault != null)
        {
          _XmlNodeDef = XmlConfigDefault.GetElementsByTagName(TagValue);
          if (_XmlNodeDef != null)
          {
            _value = _XmlNodeDef[0].FirstChild.InnerText; ;
          }
        }
      }
      catch (Exception _ex)
      {
      }

      // Override with Configuration file
      try
      {
        // The loaded file overrides the default. When Init used the default XML, XmlConfigFile is
        // null, this line throws into the empty catch, and the default value stands.
        _XmlNode = XmlConfigFile.GetElementsByTagName(TagValue);
        if (_XmlNode != null && _XmlNode.Count > 0 && _XmlNode[0].HasChildNodes)
        {
          _value = _XmlNode[0].FirstChild.InnerText; ;
        }
      }
      catch (Exception _ex)
      {
      }

      return _value;
    }

    public static bool SaveConfigFile(String InputFileName, String DefaultXML)
    {
      FileStream _file_stream;

      if (File.Exists(InputFileName))
      {
        // A read-only file is refused before anything is touched.
        if ((new FileInfo(InputFileName).Attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
        {
          Log.Error("Configuration file: " + InputFileName + " has ReadOnly attribute.");

          return false;
        }
      }
      try
      {
        // Releases any stream still held from Init before the file is recreated.
        if (FStream != null)
        {
          FStream.Close();
          FStream.Dispose();
          FStream = null;
        }

        // FileMode.Create truncates an existing file, so its previous contents are replaced by
        // DefaultXML.
        _file_stream = new FileStream(InputFileName, FileMode.Create, FileAccess.Write);

        XmlDocument _doc = new XmlDocument();
        _doc.XmlResolver = null;

        _doc.LoadXml(DefaultXML);

        _doc.Save(_file_stream);

        _file_stream.Close();

        Init(InputFileName, DefaultXML);
      }
      catch (Exception _ex)
      {
        Log.Error(" Writing configuration file.");
        Log.Exception(_ex);

        return false;
      }

      return true;
    }

  }
}
