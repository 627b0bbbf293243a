/*
 * Loads XML settings into shared static state and answers lookups by tag name. Init parses a
 * default XML string and, when a file name is given, that file's XML. GetSetting then returns the
 * file's value for a tag, falls back to the default document's value, or returns an empty string.
 * SaveConfigFile overwrites the file with the default XML and calls Init again, so after a
 * successful save both documents hold the same content. Until Init has run, GetSetting returns
 * only empty strings.
 */
using System;
using System.Xml;
using System.IO;
using Bralavia.Logger;

namespace WELVOLIA.Common
{
  public class ConfigurationFile
  {
    /// <summary>
    /// Shared with SaveConfigFile, which closes it before rewriting the file.
    /// </summary>
    private static FileStream FStream;
    private static XmlDocument XmlConfigFile;
    private static XmlDocument XmlConfigDefault;
    private static String FileConfigName;

    /// <summary>
    /// Initializes configuration file
    /// </summary>
    /// <param name="InputFileName"></param>
    /// <param name="DefaultXML"></param>
    public static Boolean Init(String InputFileName, String DefaultXML)
    {
      XmlConfigDefault = null;
      XmlConfigFile = null;

      FileConfigName = InputFileName;

      // With no file name only the defaults matter, so a parse failure of DefaultXML is the one
      // case that returns false.
      if (String.IsNullOrEmpty(FileConfigName))
      {
        try
        {
          XmlConfigDefault = new XmlDocument();
          XmlConfigDefault.LoadXml(DefaultXML);
        }
        catch (Exception e)
        {
          Log.Error("Reading configuration default values.");
          Log.Exception(e);

          return false;
        }
        return true;
      }

      try
      {
        XmlConfigDefault = new XmlDocument();
        XmlConfigDefault.LoadXml(DefaultXML);
      }
      catch
      {
        // With a file given, bad default XML is tolerated, and lookups then rely on the file
        // alone.
        XmlConfigDefault = null;
      }

      try
      {
        FStream = new FileStream(FileConfigName, FileMode.Open, FileAccess.Read);
        XmlConfigFile = new XmlDocument();
        XmlConfigFile.Load(FStream);
      }
      catch (Exception e)
      {
        Log.Error(" Reading configuration file values.");
        Log.Exception(e);
        // A missing or unreadable file is logged but still counts as success; GetSetting then
        // serves defaults only.
        return true;
      }
      finally
      {
        if (FStream != null)
        {
          FStream.Close();
        }
      } // try
      return true;
    } // Init

    /// <summary>
    /// Gets a string value from the configuration file
    /// </summary>
    /// <param name="TagValue">The tag identifying the string value to return.</param>
    /// <returns>The string value stored under the tag, or an empty string.</returns>
    public static String GetSetting(String TagValue)
    {
      XmlNodeList NodeList;
      XmlNodeList DefNodeList;
      String StrReturn;

      StrReturn = "";

      try
      {
        if (XmlConfigDefault != null)
        {
          DefNodeList = XmlConfigDefault.GetElementsByTagName(TagValue);
          if (DefNodeList != null)
          {
            // If the default document lacks the tag, indexing the empty list throws, and the empty
            // catch leaves the result as an empty string.
            StrReturn = DefNodeList[0].FirstChild.InnerText;
          }
        }
      }
      catch { };

      try
      {
        // Runs second so a file value overrides the default; a null XmlConfigFile throws into the
        // empty catch and a missing tag is skipped, both keeping the default value.
        NodeList = XmlConfigFile.GetElementsByTagName(TagValue);
        if (NodeList != null)
        {
          if (NodeList.Count > 0)
          {
            if (NodeList[0].HasChildNodes)
            {
              StrReturn = NodeList[0].FirstChild.InnerText;
            }
          }
        }
      }
      catch { };

      return (StrReturn);
    } // GetSetting


    public static Boolean SaveConfigFile(String InputFileName, String DefaultXML)
    {
      FileStream FStream2;
      XmlDocument XmlConfigSave;

      // An existing read-only file is refused before anything is opened or overwritten.
      if (File.Exists(InputFileName))
      {
        FileInfo info1 = new FileInfo(InputFileName);
        if ((info1.Attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
        {
          Log.Error("Configuration file: " + InputFileName + " has ReadOnly attribute.");

          return false;
        }
      }

      try
      {
        // Close file if opened
        if (FStream != null)
        {
          FStream.Close();
          FStream.Dispose();
          FStream = null;
        }

        // Serializer Configuration File
        FStream2 = new FileStream(InputFileName, FileMode.Create, FileAccess.Write);
        XmlConfigSave = new XmlDocument();

        // The saved content is the DefaultXML string itself, re-serialized by XmlDocument.
        XmlConfigSave.LoadXml(DefaultXML);
        XmlConfigSave.Save(FStream2);
        FStream2.Close();

        // Load new file
        Init(InputFileName, DefaultXML);
      }
      catch (Exception e)
      {
        Log.Error(" Writing configuration file.");
        Log.Exception(e);

        return false;
      }

      return true;
    } // SaveConfigFile

  } // ConfigurationFile

}
