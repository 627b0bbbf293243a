/*
 * Builds database settings from XML text or from a file, taking the principal server, the mirror
 * server and an id from the first element of each name. Parse or read failures are logged, and an
 * empty config is returned.
 */
using System;
using System.Xml;
using System.IO;
using Bralavia.Logger;

namespace WELVOLIA.Common
{
  public class DbConfig
  {
    public string  Server1;
    public string  Server2;
    /// <summary>
    /// Stays -1 when no DBPrincipal element is read and no DBId value parses.
    /// </summary>
    public Int32   DbId = -1;

    private DbConfig()
    {
    }

    public static DbConfig CreateFromXml(string Xml)
    {
      DbConfig _conf;

      _conf = new DbConfig ();

      try
      {
        XmlDocument _doc;

        _doc = new XmlDocument();
        _doc.XmlResolver = null;
        _doc.LoadXml(Xml);

        try
        {
          _conf.Server1 = _doc.GetElementsByTagName("DBPrincipal")[0].FirstChild.InnerText;
          // Zero records that a principal was found; a parsable DBId read next replaces it.
          _conf.DbId = 0;
        }
        catch {}

        try
        {
          _conf.Server2 = _doc.GetElementsByTagName("DBMirror")[0].FirstChild.InnerText;
        }
        catch {}

        try
        {
          _conf.DbId = Int32.Parse (_doc.GetElementsByTagName("DBId")[0].FirstChild.InnerText);
        }
        catch { }

        return _conf;
      }
      catch (Exception ex)
      {
        Log.Error("Parsing XML: " + Xml);
        Log.Exception (ex);

        // Null servers and a DbId of -1, the same as a fresh instance.
        return new DbConfig();
      }
    }

    public static DbConfig CreateFromFile ( String Filename )
    {
      try
      {
        return CreateFromXml (System.IO.File.ReadAllText(Filename));
      }
      catch (Exception _ex)
      {
        Log.Error("Reading configuration file: " + Filename);
        Log.Exception (_ex);

        return new DbConfig ();
      }
    }
    
  } 
}
