/*
 * Validates an RSA-signed XML license read from the LICENCES table and reports status changes from
 * a background thread. StartLicenseChecker adds the caller's handler to one shared static event
 * and starts a thread. On each cycle that thread first copies the newest license row to the LPS
 * database through UpdateLicenseLPS, then calls CheckLicense, and raises the event when a
 * non-Error status differs from the previous one. CheckLicense verifies the signature with
 * VerifyXmlDoc, matches the site or this server's name and hardware, then checks the expiry date
 * and requested features. CheckLicenseFromFile only verifies the signature of a license file on
 * disk and returns its text and expiry date.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography.Xml;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using Bralavia.Enums;
using Bralavia.Logger;
using System.Threading;
using Bralavia.Database;
using WELVOLIA.Common;
using System.Data.SqlClient;
using System.IO;
using System.Data;

namespace Bralavia.CommonExtended
{
  public static class License
  {
    public delegate void LicenseStatusChangedDelegate(LicenseStatus LicenseStatus);
    /// <summary>
    /// Shared by every StartLicenseChecker call, so each running checker thread invokes every
    /// handler that has been added so far.
    /// </summary>
    private static event LicenseStatusChangedDelegate OnLicenseStatusChanged;

    /// <summary>
    /// UpdateLicenseLPS copies nothing unless this equals "WCP_Service", so it must be set before
    /// the checker thread's first cycle for that copy to happen.
    /// </summary>
    public static string m_service_name;

    /// <summary>
    /// Starts thread to check license validity.
    /// </summary>
    public static void StartLicenseChecker(LicenseStatusChangedDelegate LicenseStatusChangedHandler)
    {
      // An empty feature list and a false flag make CheckLicense match this machine by server
      // name, volume serial and MAC address, and skip the feature checks.
      StartLicenseChecker(LicenseStatusChangedHandler, false, new List<string>());
    } // StartLicenseChecker

    /// <summary>
    /// Starts thread to check license validity.
    /// </summary>
    public static void StartLicenseChecker(LicenseStatusChangedDelegate LicenseStatusChangedHandler, Boolean CheckOnlyValidDate, List<String> Features)
    {
      LicenseParameters Params;
      Thread _thread;

      Params = new LicenseParameters();
      Params.CheckOnlyValidDate = CheckOnlyValidDate;
      // The parameters reach the thread only as its start object, so each checker keeps its own
      // flag and feature list.
      Params.Features = Features;

      // Subscribing before the thread starts ensures the handler receives the first reported
      // status.
      OnLicenseStatusChanged += LicenseStatusChangedHandler;

      _thread = new Thread(LicenseCheckerThread);
      _thread.Name = "LicenseCheckerThread";

      _thread.Start(Params);
    } // StartLicenseChecker

    /// <summary>
    /// Thread that checks license validity every minute.
    /// </summary>
    private static void LicenseCheckerThread(Object LisenceParams)
    {
      LicenseParameters _params;
      Boolean _chk_only_valid_date;
      DateTime _license_not_valid_after;
      DateTime _current_datetime;
      LicenseStatus _prev_license_status;
      LicenseStatus _license_status;
      TimeSpan _difference;
      TimeSpan _span;
      List<String> _features;

      _params = (LicenseParameters)LisenceParams;
      _chk_only_valid_date = _params.CheckOnlyValidDate;
      _features = _params.Features;
      // Starting from Error makes the first non-Error result differ from the previous status, so
      // the handler always fires after the first successful check.
      _license_status = LicenseStatus.Error;
      // A zero span makes the first check run at once; later cycles default to one minute unless a
      // longer or shorter wait is computed below.
      _span = new TimeSpan();

      while (true)
      {
        Thread.Sleep(_span);
        _span = new TimeSpan(0, 1, 0);//1 minuts
        _current_datetime = WGDB.Now;        

        // Runs before every check, and its Boolean result is ignored, so a failed LPS copy never
        // stops the check.
        UpdateLicenseLPS();

        _prev_license_status = _license_status;

        _license_status = CheckLicense(_current_datetime, _chk_only_valid_date, _features, out _license_not_valid_after);

        // An Error result raises nothing but still becomes the previous status, so a Valid result
        // after a timeout is reported again.
        if (_license_status == LicenseStatus.Error)
        {
          // Check Again in 1 minute
        }
        else
        {
          if (_license_status != _prev_license_status)
          {
            OnLicenseStatusChanged(_license_status);
          }

          if (_license_status == LicenseStatus.Valid || _license_status == LicenseStatus.ExpiresSoon)
          {
            // This is the time left until midnight after the last valid day. Example: a license
            // valid through day D, checked at 18:00 on D-1, gives 30 hours.
            _difference = _license_not_valid_after.AddDays(1).Subtract(_current_datetime);

            if (_difference.Ticks > 0)
            {
              // With more than a day left, the next check runs in one day. In the example, 30
              // hours leads to a check at 18:00 on day D with 6 hours left.
              if (_difference.TotalDays > 1)
              {
                _span = new TimeSpan(1, 0, 0, 0); // 1 day before ExpiresSoon
              }
              else
              {
                // Halving the remaining time makes checks come closer together near expiry: 6
                // hours left gives 3, then 1.5, and so on. Once nothing is left, the one-minute
                // default applies.
                _span = new TimeSpan(_difference.Ticks / 2); // ExpiresSoon
              }
            }
          }
        }
      }
    } // LicenseCheckerThread

    /// <summary>
    /// Returns the license status.
    /// </summary>
    static LicenseStatus CheckLicense(DateTime CurrentDateTime, Boolean CheckOnlyValidDate, List<String> Features, out DateTime LicenseNotValidAfter)
    {
      RSACryptoServiceProvider RSAKey;

      XmlDocument doc = new XmlDocument();

      String str_key;
      String _query;

      TimeSpan _days_to_expiration;
      Int32 _days;
      LicenseStatus _license_status;

      // This value is returned by every exit taken before the site's date is parsed.
      LicenseNotValidAfter = DateTime.MinValue;

      // Public key parameters in the XML form FromXmlString expects. The same literal is repeated
      // in CheckLicenseFromFile, so both must change together.
      str_key = "<RSAKeyValue><Modulus>1jZt5vR4VWWog3xZkGdyNjI2i+1F8zvAirwpR4aSVN1qSiMi1u" +
                "Rk2fuVYsgKYlYUDqzaaKjAuGr6DmKYeTTZUhSQS+vkL/6iLxnR52+5adJCD40AgHGI" +
                "wm05lUegH8oWasVdNQXlIWEsVgiDSLLajA8clWUOXdFrdTLa07urppc=</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>";

      // The status rises one stage at a time (NotValid, NotAuthorized, Authorized, then Valid or
      // ExpiresSoon), so an early return shows which stage failed.
      _license_status = LicenseStatus.NotValid;

      try
      {
        RSAKey = new RSACryptoServiceProvider();

        RSAKey.FromXmlString(str_key);

        // Only the most recently inserted license row is checked.
        _query = "  SELECT TOP (1) WL_LICENCE " +
                 "    FROM LICENCES " +
                 "ORDER BY WL_INSERTION_DATE DESC";

        // GetConnectionIdentifier picks LPS only when it is installed and the main database is not
        // connected; otherwise it picks Main.
        using (SqlConnection _sql_conn = WGDB.Connection(LocalPaymentSystem.GetConnectionIdentifier()))
        {
          using (SqlCommand _sql_cmd = new SqlCommand(_query, _sql_conn))
          {
            XmlReader reader;
            using (SqlDataReader _reader = _sql_cmd.ExecuteReader())
            {
              
              if (_reader.HasRows)
              {
                _reader.Read();
                // The XmlReader wraps a copy of the string, so it stays usable after the data
                // reader is closed.
                reader = XmlReader.Create(new StringReader(_reader.GetString(0)));
              }
              else
              {
                Log.Message("*** License: DB Table not found or empty");
                return _license_status;
              }
            }
            

            doc = new XmlDocument();
            try
            {
              // A load failure is only logged. The empty document then has no Signature element,
              // so VerifyXmlDoc fails and NotValid is returned.
              doc.Load(reader);
            }
            catch
            {
              Log.Message("*** License: NOT FOUND");
            }

            if( !VerifyXmlDoc(doc, RSAKey))
            {
              Log.Message("*** License: NOT VALID");
              return _license_status;
            }
          }
        }

        _license_status = LicenseStatus.NotAuthorized;

        XmlNode xmlSite;
        XmlNodeList xmlSites;
        XmlNodeList xmlServers;
        XmlNode xmlServer;
        XmlNode xmlAttribute;

        // Site mode matches a SiteLicense element whose SiteId equals the general parameter
        // Site.Identifier, and does no hardware checks.
        if (CheckOnlyValidDate)
        {
          xmlSites = doc.GetElementsByTagName("SiteLicense");

          Int32 _site_id;

          if (!Int32.TryParse(Misc.ReadGeneralParams("Site", "Identifier"), out _site_id))
          {
            Log.Message("*** License: General Parameter 'Site.Identifier' not set.");
            return _license_status;
          }

          xmlSite = null;

          foreach (XmlNode site in xmlSites)
          {
            Int32 _site_id_found;
            
            // A SiteLicense without a SiteId attribute throws here. The general catch then returns
            // NotAuthorized.
            if (Int32.TryParse(site.Attributes.GetNamedItem("SiteId").Value, out _site_id_found)
              && _site_id_found == _site_id)
            {
              xmlSite = site;
              break;
            }
          }

          if (xmlSite == null)
          {
            Log.Message("*** License: SITE NOT AUTHORIZED (Not found)");
            return _license_status;
          }

        }
        else
        {
          // Server mode matches the first Server element whose Name equals this machine's name.
          xmlServers = doc.GetElementsByTagName("Server");

          xmlSite = null;
          xmlServer = null;

          foreach (XmlNode server in xmlServers)
          {
            if (server.Attributes.GetNamedItem("Name").Value == Environment.MachineName)
            {
              xmlServer = server;
              // The site is the grandparent of the Server element. Its LicenseNotValidAfter
              // attribute and Features child are read below.
              xmlSite = server.ParentNode.ParentNode;
              break;
            }
          }

          if (xmlSite == null || xmlServer == null)
          {
            Log.Message("*** License: SERVER NOT AUTHORIZED (Not found)");
            return _license_status;
          }

          GetInfo hWID;
          hWID = new GetInfo();

          // "ANY" accepts any volume. Otherwise, dashes are removed from the licensed value before
          // it is compared with drive C's serial reported by GetInfo.
          xmlAttribute = xmlServer.Attributes.GetNamedItem("VolumeSerialNumber");
          if (xmlAttribute.Value != "ANY" &&
              hWID.GetVolumeSerial("C") != xmlAttribute.Value.Replace("-", ""))
          {
            Log.Message("*** License: SERVER NOT AUTHORIZED (Volume Serial Number)");
            return _license_status;
          }

          xmlAttribute = xmlServer.Attributes.GetNamedItem("MacAddress");
          // "ANY" accepts any adapter. Otherwise, the licensed MAC only has to be present on this
          // machine.
          if (xmlAttribute.Value != "ANY" && !hWID.IsMACAddressPresent(xmlAttribute.Value))
          {
            Log.Message("*** License: SERVER NOT AUTHORIZED (MAC Address)");
            return _license_status;
          }
        }

        _license_status = LicenseStatus.Authorized;

        xmlAttribute = xmlSite.Attributes.GetNamedItem("LicenseNotValidAfter");

        // A missing attribute or an unparsable date throws, and the general catch then returns
        // Authorized.
        LicenseNotValidAfter = DateTime.Parse(xmlAttribute.Value);

        // The license covers the whole listed day and expires at midnight after it. At that point,
        // Authorized is returned with LicenseNotValidAfter already set.
        if (CurrentDateTime >= LicenseNotValidAfter.AddDays(1))
        {
          Log.Message("*** License: EXPIRED");
          return _license_status;
        }        

        // A requested feature fails only if an entry with its Name exists and its Enabled value is
        // not true. A requested name with no entry passes.
        if (Features.Count > 0)
        {
          foreach (String _feature in Features)
          {
            // There must be exactly one Features element directly under the site, or the check
            // stops with Authorized.
            XmlNodeList _features = xmlSite.SelectNodes("Features");
            if (_features.Count != 1)
            {
              Log.Message("*** License: NO FEATURES INSTALLED");
              return _license_status;
            }

            foreach (XmlNode _lic_feature in _features[0])
            {
              Boolean _enabled = false;
              if (_lic_feature.Attributes.GetNamedItem("Name").Value == _feature)
              {
                // An Enabled value that cannot be parsed leaves _enabled false, so that feature
                // counts as disabled.
                if (!Boolean.TryParse(_lic_feature.Attributes.GetNamedItem("Enabled").Value, out _enabled))
                {
                  Log.Message("*** License Enabled Parameter: not set");
                }

                if (!_enabled)
                {
                  Log.Message("*** License: DISABLED");
                  return _license_status;
                }
              }
            }
          }
        }

        _days_to_expiration = LicenseNotValidAfter.AddDays(1).Subtract(CurrentDateTime);
        // The cast truncates. For example, 6.9 days becomes 6 and gives ExpiresSoon, while 29.5
        // becomes 29 and triggers the log message below.
        _days = (Int32)_days_to_expiration.TotalDays;

        if (_days < 30)
        {
          string _str_msg;

          _str_msg = "Your license expires in " + _days + " days.";

          Log.Message("*** License: " + _str_msg);
        }

        _license_status = LicenseStatus.Valid;

        if (_days < 7) // Less than a week is a big badge!
        {
          _license_status = LicenseStatus.ExpiresSoon;
        }

      }
      catch (SqlException _sql_ex)
      {
        // Number -2 is a SqlClient timeout, and only it yields Error, so the thread retries in a
        // minute without raising the event. Other SQL errors return whatever stage was reached.
        if (_sql_ex.Number == -2)
        {
          Log.Warning(" *** Sql Database Timeout. License not validated.");
          _license_status = LicenseStatus.Error;
        }
        else
        {
          Log.Warning(" *** Sql Exception: Number: " + _sql_ex.Number + ". " + _sql_ex.Message + " *** Details: \r\n" + _sql_ex.StackTrace + "\r\n");
        }
      }
      catch (Exception ex)
      {
        // Any other exception returns the stage status reached so far.
        Log.Message("*** License: Validation failed");
        Log.Exception(ex);
      }

      return _license_status;
    } // CheckLicense

    /// <summary>
    /// Copies the newest LICENCES row (id, text, insertion and expiration dates) into the LPS
    /// database by calling sp_updateLPSLicense inside a DB_TRX transaction. It returns false only
    /// when an exception is caught.
    /// </summary>
    public static Boolean UpdateLicenseLPS()
    {
      int _id_license;
      String _licence;
      DateTime _insertion_date;
      DateTime _expiration_date;
      StringBuilder _sb;
      String _service_name;

      _id_license = 0;
      _licence = "";
      _insertion_date = DateTime.MinValue;
      _expiration_date = DateTime.MinValue;
      _service_name = m_service_name;

      // Does nothing and reports success unless LPS is installed, the main database is connected
      // and the service name is exactly "WCP_Service".
      if (!LocalPaymentSystem.Installed
        || !WGDB.IsMainDatabaseConnected
        || !(_service_name == "WCP_Service"))
      {
        return true;
      }

      try
      {
        _sb = new StringBuilder();
        _sb.AppendLine("  SELECT TOP(1) WL_ID              ");
        _sb.AppendLine("       , WL_LICENCE                ");
        _sb.AppendLine("       , WL_INSERTION_DATE         ");
        _sb.AppendLine("       , WL_EXPIRATION_DATE        ");
        _sb.AppendLine("    FROM LICENCES                  ");
        _sb.AppendLine("   ORDER BY WL_INSERTION_DATE DESC ");
        using (SqlConnection _sql_conn = WGDB.Connection())
        {
          using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), _sql_conn))
          {
            using (SqlDataReader _reader = _sql_cmd.ExecuteReader())
            {
              if (_reader.HasRows)
              {
                _reader.Read();
                _id_license = _reader.GetInt32(0);
                _licence = _reader.GetString(1);
                _insertion_date = _reader.GetDateTime(2);
                _expiration_date = _reader.GetDateTime(3);
              }
              else
              {
                // With an empty table, the procedure is still called, with id 0, an empty license
                // and null dates.
                Log.Message("*** License: DB Table not found or empty");
              }
            }
          }
        }

        using (DB_TRX _sql_trx = new DB_TRX(WGDB.DbConnection.LPS))
        {
          using (SqlCommand _sql_command = new SqlCommand("sp_updateLPSLicense", _sql_trx.SqlTransaction.Connection, _sql_trx.SqlTransaction))
          {
            _sql_command.CommandType = CommandType.StoredProcedure;
            _sql_command.Parameters.Add("@IdLicense", SqlDbType.Int).Value = _id_license;
            _sql_command.Parameters.Add("@License", SqlDbType.NVarChar).Value = _licence;
            
            // DateTime.MinValue marks a date that was not read, and it is sent as NULL.
            if (_insertion_date > DateTime.MinValue)
            {
              _sql_command.Parameters.Add("@InsertionDate", SqlDbType.DateTime).Value = _insertion_date;
            }
            else
            {
              _sql_command.Parameters.Add("@InsertionDate", SqlDbType.DateTime).Value = DBNull.Value;
            }

            if (_expiration_date > DateTime.MinValue)
            {
              _sql_command.Parameters.Add("@ExpirationDate", SqlDbType.DateTime).Value = _expiration_date;
            }
            else
            {
              _sql_command.Parameters.Add("@ExpirationDate", SqlDbType.DateTime).Value = DBNull.Value;
            }
            
            // Commit happens only when at least one row was affected; otherwise the transaction is
            // disposed without Commit.
            if (_sql_command.ExecuteNonQuery() < 1)
            {
              Log.Message("*** Insert/ Update LPS License failed *** ");
            }
            else
            {
              _sql_trx.Commit();
            }
          }
        }
      }
      catch (Exception _ex)
      {
        Log.Message("*** Update LPS database failed *** ");
        Log.Exception(_ex);
        return false;
      }

      return true;
    } //UpdateLicenseLPS

    /// <summary>
    /// Returns true/false if license is valid.
    /// </summary>
    public static Boolean CheckLicenseFromFile(String LicenceFile, out String LicenceText, out DateTime LicenseNotValidAfter)
    {
      RSACryptoServiceProvider RSAKey;
      XmlDocument doc;
      String          str_key;
      bool _licence_valid;
      DateTime _now;

      str_key = "<RSAKeyValue><Modulus>1jZt5vR4VWWog3xZkGdyNjI2i+1F8zvAirwpR4aSVN1qSiMi1u" +
                "Rk2fuVYsgKYlYUDqzaaKjAuGr6DmKYeTTZUhSQS+vkL/6iLxnR52+5adJCD40AgHGI" +
                "wm05lUegH8oWasVdNQXlIWEsVgiDSLLajA8clWUOXdFrdTLa07urppc=</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>";

      _licence_valid = false;

      _now = WGDB.Now;

      // Today's date stays the expiry result if the document has no Server elements.
      LicenseNotValidAfter = _now.Date;
      LicenceText = "";

      try
      {
        RSAKey = new RSACryptoServiceProvider();

        RSAKey.FromXmlString(str_key);

        doc = new XmlDocument();
        try
        {
          // A load failure is only logged, and the empty document then fails the signature check.
          doc.Load(LicenceFile);
        }
        catch
        {
          Log.Message("*** License: NOT FOUND");
        }

        if (!VerifyXmlDoc(doc, RSAKey))
        {
          Log.Message("*** License: NOT VALID");
          return _licence_valid;
        }

        // Each Server's grandparent date overwrites the previous one, so the last Server element
        // decides the returned expiry.
        foreach (XmlNode _node in doc.GetElementsByTagName("Server"))
        {
          XmlNode _attribute = _node.ParentNode.ParentNode.Attributes.GetNamedItem("LicenseNotValidAfter");

          LicenseNotValidAfter = DateTime.Parse(_attribute.Value);
        }

        LicenceText = doc.InnerXml;

        // True means only that the signature verified. No server, hardware, expiry or feature
        // checks are made here.
        _licence_valid = true;
      }
      catch (Exception ex)
      {
        Log.Message("*** License: Validation failed");
        Log.Exception(ex);
      }

      return _licence_valid;
    } // CheckLicenseFromFile

    /// <summary>
    /// Checks if a XmlDocument is signed using an specific RSA Key.
    /// </summary>
    public static Boolean VerifyXmlDoc(XmlDocument Doc, RSA Key)
    {
      // Create a new SignedXml object and pass it
      // the XML document class.
      SignedXml signedXml = new SignedXml(Doc);

      // Find the "Signature" node and create a new
      // XmlNodeList object.
      XmlNodeList nodeList = Doc.GetElementsByTagName("Signature");

      // Return false if no signature was found.
      if (nodeList.Count != 1)
      {
        // More than one Signature element also fails, not only a missing one.
        return false;
      }

      // Load the signature node.
      signedXml.LoadXml((XmlElement)nodeList[0]);

      // Check the signature and return the result.
      return signedXml.CheckSignature(Key);
    } // VerifyXmlDoc

  } //License
} //Bralavia.CommonExtended
