/*
 * Models the WCP_MsgHeader of a message: protocol version, compression method, timestamp with time
 * zone, server and terminal identities and session ids, message type, sequence id, content size
 * and response code. A new header gets defaults from Init. ReplyHeader or PrepareReply copy the
 * routing fields from a request and derive the reply type as the request type plus one. LoadXml
 * parses the fields in fixed order and derives a time-zone offset in minutes from the SystemTime
 * text. The two ToXml overloads write the header either as a string or as the first child of a
 * WCP_Message node.
 */
using System;
using System.Text;
using System.Xml;
using System.IO.Compression;


namespace WELVOLIA.Common
{
  public class WCPPlayerRequestMsgHeader
  {
    /// <summary>
    /// Init writes this into each new header; LoadXml overwrites it with the received value.
    /// </summary>
    public const string PROTOCOL_VERSION = "1.0.0.6";
    private const string COMPRESSION_METHOD = "NONE";

    public enum WCPPlayerRequestCompressionMethod
    {
      NONE = 0,
    } ;

    public string GetProtocolVersion
    {
      get
      {
        return ProtocolVersion;
      }
    }

    /// <summary>
    /// Private and always NONE; the public CompressionMethod string is what gets serialized.
    /// </summary>
    private WCPPlayerRequestCompressionMethod GetCompressionMethod
    {
      get
      {
        return WCPPlayerRequestCompressionMethod.NONE;
      }
    }

    /// <summary>
    /// MinValue marks an unset time: LoadXml leaves MinValue when SystemTime fails to parse, and
    /// the string ToXml replaces it with the current time.
    /// </summary>
    private DateTime SystemTime = DateTime.MinValue;

    public DateTime GetSystemTime
    {
      get
      {
        return SystemTime;
      }
    }

    /// <summary>
    /// Offset in minutes taken from the SystemTime suffix, e.g. +01:30 gives 90.
    /// </summary>
    private int TimeZone;

    public int GetTimeZone
    {
      get
      {
        return TimeZone;
      }
    }

    private string ProtocolVersion;
    public string CompressionMethod;
    public string ServerId;
    public string TerminalId;
    public Int64 ServerSessionId;
    public Int64 TerminalSessionId;
    public WCP_MsgTypes MsgType;
    public Int64 SequenceId;
    public Int32 MsgContentSize;
    public WCP_ResponseCodes ResponseCode;
    public string ResponseCodeText;

    public WCPPlayerRequestMsgHeader()
    {
      Init();
    }

    private void Init()
    {
      ProtocolVersion = PROTOCOL_VERSION;
      CompressionMethod = COMPRESSION_METHOD;
      SystemTime = System.DateTime.Now;
      ServerId = "";
      TerminalId = "";
      ServerSessionId = 0;
      TerminalSessionId = 0;
      MsgType = WCP_MsgTypes.WCP_MsgUnknown;
      SequenceId = 0;
      MsgContentSize = 0;
      ResponseCode = WCP_ResponseCodes.WCP_RC_OK;
      ResponseCodeText = "";
    } // Init


    public WCPPlayerRequestMsgHeader ReplyHeader(WCP_ResponseCodes ResponseCode)
    {
      WCPPlayerRequestMsgHeader Reply;

      Reply                     = new WCPPlayerRequestMsgHeader();

      Reply.ServerId            = this.ServerId;
      Reply.TerminalId          = this.TerminalId;
      Reply.ServerSessionId     = this.ServerSessionId;
      Reply.TerminalSessionId   = this.TerminalSessionId;
      // The reply type is the enum value one above the request's, so it relies on WCP_MsgTypes
      // placing each reply directly after its request.
      Reply.MsgType             = (WCP_MsgTypes)this.MsgType + 1;
                                     
      Reply.SequenceId          = this.SequenceId;
                                     
      Reply.ResponseCode        = ResponseCode;
      // The response text is cleared; the caller sets it if needed.
      Reply.ResponseCodeText    = "";

      return Reply;
    } // ReplyHeader

    /// <summary>
    /// In-place form of ReplyHeader. MsgType is derived only while it is still WCP_MsgUnknown, so a
    /// type set beforehand is kept.
    /// </summary>
    public void PrepareReply(WCPPlayerRequestMsgHeader RequestHeader)
    {
      this.ServerId = RequestHeader.ServerId;
      this.TerminalId = RequestHeader.TerminalId;
      this.ServerSessionId = RequestHeader.ServerSessionId;
      this.TerminalSessionId = RequestHeader.TerminalSessionId;

      this.SequenceId = RequestHeader.SequenceId;

      // Response Message Type is 1 greater than Request
      if (MsgType == WCP_MsgTypes.WCP_MsgUnknown)
      {
        this.MsgType = (WCP_MsgTypes)RequestHeader.MsgType + 1;
      }
    } // PrepareReply

    /// <summary>
    /// Matches str exactly and case-sensitively against the enum's member names; no match,
    /// including null or numeric text, returns defaultValue. defaultValue must be an enum value, or
    /// Enum.GetNames throws ArgumentException.
    /// </summary>
    public static object Decode(string str, object defaultValue)
    {

      foreach (string Name in Enum.GetNames(defaultValue.GetType()))
      {
        if (Name.Equals(str))
        {
          return Enum.Parse(defaultValue.GetType(), Name);
        }
      }

      return defaultValue;
    }

    public void LoadXml(XmlReader reader)
    {
      // Fields are read in the same order ToXml writes them.
      ProtocolVersion = XML.GetValue(reader, "ProtocolVersion");
      CompressionMethod = XML.GetValue(reader, "CompressionMethod");
      string stime = XML.GetValue(reader, "SystemTime");
      DateTime.TryParse(stime, out SystemTime);
      // Takes the last six characters as a "+HH:MM" suffix. For "...T10:00:00-05:30", strHours is
      // "-05" and strMinutes is "30". A value shorter than six characters throws
      // ArgumentOutOfRangeException.
      string strHours = stime.Substring(stime.Length - 6, 3);
      string strMinutes = stime.Substring(stime.Length - 2, 2);
      Int32.TryParse(strHours, out TimeZone);                   //Hours
      Int32 intMinutes;
      Int32.TryParse(strMinutes, out intMinutes);               //Minutes
      // Hours to minutes, then the minutes are added with the hour's sign: -05:30 gives -300 - 30
      // = -330.
      TimeZone *= 60;
      if (TimeZone >= 0) { TimeZone += intMinutes; } else { TimeZone -= intMinutes; }
      ServerId = XML.GetValue(reader, "ServerId");
      TerminalId = XML.GetValue(reader, "TerminalId");
      // Failed numeric parses leave 0.
      Int64.TryParse(XML.GetValue(reader, "ServerSessionId"), out ServerSessionId);
      Int64.TryParse(XML.GetValue(reader, "TerminalSessionId"), out TerminalSessionId);
      // Unknown names fall back to WCP_MsgUnknown, and to WCP_RC_UNKNOWN for ResponseCode below.
      MsgType = (WCP_MsgTypes)Decode(XML.GetValue(reader, "MsgType"), WCP_MsgTypes.WCP_MsgUnknown);
      Int64.TryParse(XML.GetValue(reader, "SequenceId"), out SequenceId);
      Int32.TryParse(XML.GetValue(reader, "MsgContentSize"), out MsgContentSize);
      ResponseCode = (WCP_ResponseCodes)Decode(XML.GetValue(reader, "ResponseCode"), WCP_ResponseCodes.WCP_RC_UNKNOWN);
      ResponseCodeText = XML.GetValue(reader, "ResponseCodeText");
    }

    public string ToXml()
    {
      StringBuilder _sb;
      string _str_date;

      _sb = new StringBuilder(1024);

      // The time is filled only when unset; the XmlDocument overload always stamps the current
      // time instead.
      if (SystemTime == DateTime.MinValue)
      {
        SystemTime = System.DateTime.Now;
      }
      _str_date = XML.XmlDateTimeString(SystemTime);

      // Tags are concatenated without whitespace. Enums are written by name so Decode can read
      // them back, and ServerId, TerminalId and ResponseCodeText are escaped.
      _sb.Append("<" + "WCP_MsgHeader" + ">");

      _sb.Append("<" + "ProtocolVersion" + ">");
      _sb.Append(ProtocolVersion);
      _sb.Append("</" + "ProtocolVersion" + ">");

      _sb.Append("<" + "CompressionMethod" + ">");
      _sb.Append(CompressionMethod);
      _sb.Append("</" + "CompressionMethod" + ">");

      _sb.Append("<" + "SystemTime" + ">");
      _sb.Append(_str_date);
      _sb.Append("</" + "SystemTime" + ">");

      _sb.Append("<" + "ServerId" + ">");
      _sb.Append(XML.StringToXmlValue(ServerId));
      _sb.Append("</" + "ServerId" + ">");

      _sb.Append("<" + "TerminalId" + ">");
      _sb.Append(XML.StringToXmlValue(TerminalId));
      _sb.Append("</" + "TerminalId" + ">");

      _sb.Append("<" + "ServerSessionId" + ">");
      _sb.Append(ServerSessionId);
      _sb.Append("</" + "ServerSessionId" + ">");

      _sb.Append("<" + "TerminalSessionId" + ">");
      _sb.Append(TerminalSessionId);
      _sb.Append("</" + "TerminalSessionId" + ">");

      _sb.Append("<" + "MsgType" + ">");
      _sb.Append(MsgType);
      _sb.Append("</" + "MsgType" + ">");

      _sb.Append("<" + "SequenceId" + ">");
      _sb.Append(SequenceId);
      _sb.Append("</" + "SequenceId" + ">");

      _sb.Append("<" + "MsgContentSize" + ">");
      _sb.Append(MsgContentSize);
      _sb.Append("</" + "MsgContentSize" + ">");

      _sb.Append("<" + "ResponseCode" + ">");
      _sb.Append(ResponseCode);
      _sb.Append("</" + "ResponseCode" + ">");

      _sb.Append("<" + "ResponseCodeText" + ">");
      _sb.Append(XML.StringToXmlValue(ResponseCodeText));
      _sb.Append("</" + "ResponseCodeText" + ">");

      _sb.Append("</" + "WCP_MsgHeader" + ">");

      return _sb.ToString();
    } // ToXml

    /// <summary>
    /// Insert WCP_MsgHeader in <WCP_Message></WCP_Message>
    /// </summary>
    /// <param name="XmlWcpMessage"></param>
    public void ToXml(System.Xml.XmlDocument XmlWcpMessage)
    {
      string _str_date;
      XmlNode _wcp_message;
      XmlNode _new_node;
      XmlNode _old_node;

      // Uses the current time, not the SystemTime field.
      _str_date = XML.XmlDateTimeString(System.DateTime.Now);

      // Expects a top-level WCP_Message element; if there is none, SelectSingleNode returns null
      // and the later calls on _wcp_message throw NullReferenceException.
      _wcp_message = XmlWcpMessage.SelectSingleNode("WCP_Message");

      // No need to create XML Document. We want to create a node.
      _new_node = XmlWcpMessage.CreateNode(XmlNodeType.Element, "", "WCP_MsgHeader", "");

      XML.AppendChild(_new_node, "ProtocolVersion",      this.ProtocolVersion);
      XML.AppendChild(_new_node, "CompressionMethod",    this.CompressionMethod);
      XML.AppendChild(_new_node, "SystemTime",           _str_date);
      XML.AppendChild(_new_node, "ServerId",             this.ServerId);
      XML.AppendChild(_new_node, "TerminalId",           this.TerminalId);
      XML.AppendChild(_new_node, "ServerSessionId",      this.ServerSessionId.ToString());
      XML.AppendChild(_new_node, "TerminalSessionId",    this.TerminalSessionId.ToString());
      XML.AppendChild(_new_node, "MsgType",              this.MsgType.ToString());
      XML.AppendChild(_new_node, "SequenceId",           this.SequenceId.ToString());
      XML.AppendChild(_new_node, "MsgContentSize",       this.MsgContentSize.ToString());
      XML.AppendChild(_new_node, "ResponseCode",         this.ResponseCode.ToString());
      XML.AppendChild(_new_node, "ResponseCodeText",     this.ResponseCodeText);

      // An existing header is removed so the message ends up with exactly one.
      _old_node = _wcp_message.SelectSingleNode("WCP_MsgHeader");
      if (_old_node != null)
      {
        _wcp_message.RemoveChild(_old_node);
      }

      // The new header is placed first, ahead of any content already in WCP_Message.
      if (_wcp_message.FirstChild != null)
      {
        _wcp_message.InsertBefore(_new_node, _wcp_message.FirstChild);
      }
      else
      {
        _wcp_message.AppendChild(_new_node);
      }

      return;
    } // ToXml


  }

}
