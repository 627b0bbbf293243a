using System;
using System.Data.SqlClient;
using System.Globalization;
using System.Security.Cryptography;
using System.Xml;
using Bralavia.Logger;

namespace WELVOLIA.Common
{
  /// <summary>
  /// Clase para la entrada de datos
  /// </summary>
  public  class Elp01InputData
  {
    /// <summary>
    /// Tipo de peticion a solicitar
    /// </summary>
    public ELP01_Requests RequestType;

    /// <summary>
    /// Identificador unico de la cuenta de Bralavia
    /// </summary>
    public Int64 AccountId;
    /// <summary>
    /// Identificador unico de la peticion
    /// </summary>
    public string VoucherId;

    /// <summary>
    /// Identificador unico del terminal
    /// </summary>
    public int TerminalId;

    /// <summary>
    /// Identificador unico de la sesion de juego
    /// </summary>
    public Int64 PlaySessionId;

    /// <summary>
    /// Convierte el contenido del objeto actual a un documento xml donde cada campo pertenece atributo del xml
    /// utilizado para el modulo de ELP01
    /// </summary>
    /// <returns></returns>
    public String ToXml()
    {
      // Builds a single "data" element whose children carry the fields relevant to RequestType;
      // LoadXml must read the same tags in the same order.
      XmlDocument _xml_doc;
      XmlNode _node;

      _xml_doc = new XmlDocument();
      try
      {
        _node = _xml_doc.CreateNode(XmlNodeType.Element, "data", "");
        _xml_doc.AppendChild(_node);
        // Each request type writes only its own fields, so a reader must switch on
        // elp01_request_type first to know which tags follow.
        switch (this.RequestType)
        {
          // Request arming
          case ELP01_Requests.ELP01_REQUEST_QUERY_POINTS:
            // The request type is written first in every branch because LoadXml reads it before
            // any other tag to choose which fields to parse.
            XML.AppendChild(_node, "elp01_request_type", this.RequestType.ToString());
            XML.AppendChild(_node, "account_id", this.AccountId.ToString());
            XML.AppendChild(_node, "terminal_id", this.TerminalId.ToString());
            XML.AppendChild(_node, "play_session_id", this.PlaySessionId.ToString());

            break;
          case ELP01_Requests.ELP01_REQUEST_VOUCHER_REDEEM:
            XML.AppendChild(_node, "elp01_request_type", this.RequestType.ToString());
            XML.AppendChild(_node, "account_id", this.AccountId.ToString());
            // VoucherId is written as is; a null value goes to XML.AppendChild unchanged.
            XML.AppendChild(_node, "voucher_id", this.VoucherId);

            break;
          case ELP01_Requests.ELP01_REQUEST_CONFIRM_VOUCHER_REDEEM:
            XML.AppendChild(_node, "elp01_request_type", this.RequestType.ToString());
            XML.AppendChild(_node, "account_id", this.AccountId.ToString());
            XML.AppendChild(_node, "voucher_id", this.VoucherId);
            break;
          case ELP01_Requests.ELP01_REQUEST_UNKNOWN:
          // Unknown or unlisted request types serialize only the type, so the receiver gets no
          // account or voucher data for them.
          default:
            XML.AppendChild(_node, "elp01_request_type", this.RequestType.ToString());

            break;
        }
      }
      catch (Exception _ex)
      {
        // The exception is logged here and rethrown, so callers see the failure as well as the log
        // entry.
        Log.Exception(_ex);
        throw _ex;
      }

      return _xml_doc.InnerXml;
    }
    /// <summary>
    /// Carga los datos de un documento xml a una instancia del objeto actual,
    /// cada atributo del xml corresponde a una propiedad del objecto.
    /// utilizado para el modulo de ELP01
    /// </summary>
    /// <param name="XmlData"></param>
    public void LoadXml(string XmlData)
    {
      System.Xml.XmlReader _xml_reader;
      try
      {
        // Tags are read forward through one reader, so the reads below must follow the order ToXml
        // writes them; reordering either side breaks parsing.
        _xml_reader = System.Xml.XmlReader.Create(new System.IO.StringReader(XmlData));
        // Parsing ignores case; a value that names no ELP01_Requests member throws and is logged
        // and rethrown below.
        this.RequestType = (ELP01_Requests)Enum.Parse(typeof(ELP01_Requests), XML.ReadTagValue(_xml_reader, "elp01_request_type"), true);
        switch (this.RequestType)
        {
          // Request arming
          case ELP01_Requests.ELP01_REQUEST_QUERY_POINTS:
            // Int64.Parse uses the current culture and throws on empty or non-numeric text,
            // failing the whole load.
            this.AccountId = Int64.Parse(XML.ReadTagValue(_xml_reader, "account_id"));
            this.TerminalId = int.Parse(XML.ReadTagValue(_xml_reader, "terminal_id"));
            this.PlaySessionId = Int64.Parse(XML.ReadTagValue(_xml_reader, "play_session_id"));
            break;
          case ELP01_Requests.ELP01_REQUEST_VOUCHER_REDEEM:
            this.AccountId = Int64.Parse(XML.ReadTagValue(_xml_reader, "account_id")); ;
            this.VoucherId = XML.ReadTagValue(_xml_reader, "voucher_id");
            break;
          case ELP01_Requests.ELP01_REQUEST_CONFIRM_VOUCHER_REDEEM:
            this.AccountId = Int64.Parse(XML.ReadTagValue(_xml_reader, "account_id"));
            this.VoucherId = XML.ReadTagValue(_xml_reader, "voucher_id");
            break;
          // No fields are read for unknown requests; other request types fall out of the switch
          // the same way, keeping previous field values.
          case ELP01_Requests.ELP01_REQUEST_UNKNOWN:
            break;
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
        throw _ex;
      }
    }
  }
  /// <summary>
  /// Clase para la salida de datos
  /// </summary>
  public class Elp01OutputData
  {
    /// <summary>
    /// Tipo de resultado
    /// </summary>
    public ELP01_Requests RequestType;

    /// <summary>
    /// Codigos de resultado
    /// </summary>
    #region Responses
    public ELP01_ResponseCodes ResponseCodes;
    /// <summary>
    /// Linea 1
    /// </summary>
    #endregion
    public string Line1;
    public string Line1B;

    /// <summary>
    /// Linea 2
    /// </summary>
    public string Line2;
    public string Line2B;

    /// <summary>
    /// Tiempo de visualizacion de las lineas
    /// </summary>
    public decimal TimeDisplay;

    /// <summary>
    /// Cantidad de puntos del beneficiario
    /// </summary>
    public Int64 Points;

    /// <summary>
    /// Monto redimible en centavos
    /// </summary>
    public Int64 AmountRedeemableCents;

    /// <summary>
    /// Monto no redimible en centavos
    /// </summary>
    public Int64 AmountNonRedeemableCents;

    /// <summary>
    /// Grupo al que esta restringido
    /// </summary>
    public Int32 RestrictedToGroupId;
    /// <summary>
    /// Convierte el contenido del objeto actual a un documento xml donde cada campo pertenece atributo del xml
    /// utilizado para el modulo de ELP01
    /// </summary>
    /// <returns></returns>
    public String ToXml()
    {
      // Serializes a reply; the fields written depend on RequestType and must match what LoadXml
      // reads for that type.
      XmlDocument _xml_doc;
      XmlNode _node;

      _xml_doc = new XmlDocument();
      try
      {
        _node = _xml_doc.CreateNode(XmlNodeType.Element, "data", "");
        _xml_doc.AppendChild(_node);

        XML.AppendChild(_node, "elp01_request_type", this.RequestType.ToString());

        switch (this.RequestType)
        {
          case ELP01_Requests.ELP01_REQUEST_QUERY_POINTS:
            XML.AppendChild(_node, "elp01_response_status_code", this.ResponseCodes.ToString());
            XML.AppendChild(_node, "points", this.Points.ToString());
            XML.AppendChild(_node, "line1", this.Line1);
            XML.AppendChild(_node, "line2", this.Line2);
            // Invariant culture keeps the decimal separator a dot so LoadXml parses the same value
            // on any machine, e.g. 2.5 stays "2.5".
            XML.AppendChild(_node, "timedisplay", this.TimeDisplay.ToString(CultureInfo.InvariantCulture));
            break;
          case ELP01_Requests.ELP01_REQUEST_VOUCHER_REDEEM:
            XML.AppendChild(_node, "elp01_response_status_code", this.ResponseCodes.ToString());
            XML.AppendChild(_node, "amount_non_redeemable", this.AmountNonRedeemableCents.ToString());
            XML.AppendChild(_node, "amount_redeemable", this.AmountRedeemableCents.ToString());
            XML.AppendChild(_node, "RestrictedToGroupId", this.RestrictedToGroupId.ToString());
            break;
          case ELP01_Requests.ELP01_REQUEST_CONFIRM_VOUCHER_REDEEM:
            XML.AppendChild(_node, "elp01_response_status_code", this.ResponseCodes.ToString());
            break;
          case ELP01_Requests.ELP01_REQUEST_UNKNOWN:
          default:
            XML.AppendChild(_node, "elp01_response_status_code", this.ResponseCodes.ToString());
            break;
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
        throw _ex;
      }
      return _xml_doc.InnerXml;
    }
    /// <summary>
    /// Carga los datos de un documento xml a una instancia del objeto actual,
    /// cada atributo del xml corresponde a una propiedad del objecto.
    /// utilizado para el modulo de ELP01
    /// </summary>
    /// <param name="XmlData"></param>
    public void LoadXml(string XmlData)
    {
      System.Xml.XmlReader _xml_reader;

      try
      {
        // Reads forward in ToXml order.
        _xml_reader = System.Xml.XmlReader.Create(new System.IO.StringReader(XmlData));

        this.RequestType = (ELP01_Requests)Enum.Parse(typeof(ELP01_Requests), XML.ReadTagValue(_xml_reader, "elp01_request_type"), true);
        switch (this.RequestType)
        {
          // Request arming
          case ELP01_Requests.ELP01_REQUEST_QUERY_POINTS:
            this.ResponseCodes = (ELP01_ResponseCodes)Enum.Parse(typeof(ELP01_ResponseCodes), XML.ReadTagValue(_xml_reader, "elp01_response_status_code"), true);
            this.Points = Int64.Parse(XML.ReadTagValue(_xml_reader, "points"));
            this.Line1 = XML.ReadTagValue(_xml_reader, "line1");
            this.Line2 = XML.ReadTagValue(_xml_reader, "line2");
            // Parsed with invariant culture to match ToXml; a comma-separated value such as "2,5"
            // would not round-trip.
            this.TimeDisplay = decimal.Parse(XML.ReadTagValue(_xml_reader, "timedisplay"), CultureInfo.InvariantCulture);
            break;
          case ELP01_Requests.ELP01_REQUEST_VOUCHER_REDEEM:
            this.ResponseCodes = (ELP01_ResponseCodes)Enum.Parse(typeof(ELP01_ResponseCodes), XML.ReadTagValue(_xml_reader, "elp01_response_status_code"), true);
            this.AmountNonRedeemableCents = Int64.Parse(XML.ReadTagValue(_xml_reader, "amount_non_redeemable"));
            this.AmountRedeemableCents = Int64.Parse(XML.ReadTagValue(_xml_reader, "amount_redeemable"));
            // RestrictedToGroupId is read with the extra flag and TryParse, so a missing or bad
            // value leaves it at 0 instead of throwing.
            int.TryParse(XML.ReadTagValue(_xml_reader, "RestrictedToGroupId", true), out this.RestrictedToGroupId);
            break;
          case ELP01_Requests.ELP01_REQUEST_CONFIRM_VOUCHER_REDEEM:
            this.ResponseCodes = (ELP01_ResponseCodes)Enum.Parse(typeof(ELP01_ResponseCodes), XML.ReadTagValue(_xml_reader, "elp01_response_status_code"), true);
            break;
          case ELP01_Requests.ELP01_REQUEST_UNKNOWN:
          // Any other request type still reads a status code, so every reply is expected to carry
          // one.
          default:
            this.ResponseCodes = (ELP01_ResponseCodes)Enum.Parse(typeof(ELP01_ResponseCodes), XML.ReadTagValue(_xml_reader, "elp01_response_status_code"), true);
            break;
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
        throw _ex;
      }
    }
  }
}
