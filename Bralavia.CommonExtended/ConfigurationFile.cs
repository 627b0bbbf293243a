/*
 * Keeps one XML configuration string in static fields and serves single values from it. Init sets
 * the string from a file, or from the given default when no file name is passed or reading fails;
 * SaveConfigFile writes the default XML to disk and then calls Init. GetSetting parses the stored
 * string on every call and logs each lookup with thread and calling method unless logging was
 * turned off through ActivateLog. Before Init runs the string is null, so GetSetting returns an
 * empty string and logs nothing.
 */
using System;
using System.IO;
using System.Xml;
using Bralavia.Logger;
using System.Threading;
using System.Diagnostics;

namespace Bralavia.CommonExtended
{
  public class ConfigurationFile
  {
    private static String xmlString = null;
    private static String FileConfigName;
    private static Boolean LogConfigCalls = true;

    /// <summary>
    /// Activates the log of every call to configuration
    /// </summary>
    /// <param name="activate"></param>
    public static void ActivateLog(Boolean activate)
    {
      LogConfigCalls = activate;
    }

    /// <summary>
    /// Initialice configuration file read from configuration file
    /// </summary>
    /// <param name="InputFileName"></param>
    /// <param name="DefaultXML"></param>
    /// <returns></returns>
    public static Boolean Init(String InputFileName, String DefaultXML)
    {
      FileConfigName = InputFileName;
      // Set before reading so the default stays in effect if the file cannot be read.
      xmlString = DefaultXML;

      try
      {
        if (!String.IsNullOrEmpty(FileConfigName))
        {
          // Load xml file in memory
          xmlString = File.ReadAllText(FileConfigName);
        }
        else
        {
          // Placeholder shown as the source in GetSetting's log lines.
          FileConfigName = "<Default>";
        }
      }
      catch (Exception _ex)
      {
        Log.Error(" Reading configuration file: " + FileConfigName);
        Log.Exception(_ex);

        return true;
      }

      return true;
    }

    /// <summary>
    /// Accessor from configuration file values
    /// </summary>
    /// <param name="TagValue"></param>
    /// <returns></returns>
    public static String GetSetting(String TagValue)
    {
      XmlDocument _xmldoc;
      XmlNodeList _elemList;
      String _value;

      _value = "";
      try
      {
        _xmldoc = new XmlDocument();
        // Stops the parser from resolving external resources referenced by the XML.
        _xmldoc.XmlResolver = null;

        if (xmlString != null)
        {
          _xmldoc.LoadXml(xmlString);
          _elemList = _xmldoc.GetElementsByTagName(TagValue);

          if ((_elemList != null) && _elemList.Count > 0)
          {
            if (_elemList[0].HasChildNodes)
            {
              // Only the first element with the tag is used, and only its first child's text:
              // <Port>8080</Port> gives "8080", while an empty element gives an empty string.
              _value = _elemList[0].FirstChild.InnerText;
            }
          }
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }
      finally
      {
        _elemList = null;
        _xmldoc = null;
      }

      String _caller = "Unknown";
      String _thread = "Unknown";
      try
      {
        _thread = Thread.CurrentThread.Name;

        StackTrace _stack_trace = new StackTrace();
        if (_stack_trace.FrameCount > 1)
        {
          // Frame 0 is GetSetting itself; frame 1 is the method that asked for the setting.
          _caller = _stack_trace.GetFrame(1).GetMethod().Name;
        }
      }
      catch
      {
      }

      if (LogConfigCalls && xmlString != null)
      {
        Log.Message("ConfigurationFile --> Config.Setting " + TagValue + " = " + _value + ", Source = " + FileConfigName + ", Thread = " + _thread + ", Caller = " + _caller);
      }

      return _value;
    } // GetSetting

    /// <summary>
    /// Check configuration file and update values
    /// </summary>
    /// <param name="InputFileName"></param>
    /// <param name="DefaultXML"></param>
    /// <returns></returns>
    public static Boolean SaveConfigFile(String InputFileName, String DefaultXML)
    {
      // A read-only file is rejected before it is opened, so its contents are left as they were.
      if ((File.Exists(InputFileName))
        && ((new FileInfo(InputFileName).Attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly))
      {
        Log.Error("Configuration file: " + InputFileName + " has ReadOnly attribute.");

        return false;
      }

      // Create the file in WRITE mode.
      try
      {
        // FileMode.Create truncates an existing file before the XML is saved.
        using (FileStream _fs = new FileStream(InputFileName, FileMode.Create, FileAccess.Write))
        {
          XmlDocument _doc = new XmlDocument();
          _doc.XmlResolver = null;
          _doc.LoadXml(DefaultXML);
          _doc.Save(_fs);
          _fs.Close();
        }

        // Load XML file to configuration array.
        Init(InputFileName, DefaultXML);
      }
      catch (Exception _ex)
      {
        Log.Error(" Writing configuration file.");
        Log.Exception(_ex);

        return false;
      }

      return true;
    } // SaveConfigFile
  } // ConfigFile
}
