/*
 * Represents one WCP player request as a header plus a typed content object, parsed from XML and
 * written back in the same envelope. CreateMessage(String) loads the header and builds the content
 * object chosen by the header's message type. It then advances the reader to the WCP_MsgContent
 * element and lets the content load itself. ToXml produces the WCP_Message wrapper around header
 * and content. Parse failures surface as WCPPlayerRequestException with a format-error code, while
 * an unknown message type gives null.
 */
using System;
using System.Data.SqlClient;
using System.Xml;
using System.IO;
using System.Net.Sockets;
using Bralavia.Logger;
using WELVOLIA.Common;
using Bralavia.Utilities;

namespace WELVOLIA.Common
{
  //------------------------------------------------------------------------------
  // PURPOSE : Define a WCP Player Request Message
  //
  public class WCPPlayerRequestMessage
  {
    /// <summary>
    /// Tick count taken when the instance is built.
    /// </summary>
    public Int32 m_created_tick;
    public WCPPlayerRequestMsgHeader MsgHeader;
    public IPlayerRequestXml MsgContent;


    /// <summary>
    /// Casts the content to the class for the header's type; types not listed return 0. The cast
    /// throws InvalidCastException if the content is not of that class, which CreateMessage ensures
    /// by building both from the same type.
    /// </summary>
    public Int64 TransactionId
    {
      get
      {
        switch (this.MsgHeader.MsgType)
        {
          case WCP_MsgTypes.WCP_MsgReportPlay:
            return ((WCP_Common.WCP_Messages.PlaySession.WCPPlayerRequestMsgReportPlay)MsgContent).TransactionId;

          case WCP_MsgTypes.WCP_MsgAddCredit:
            return ((WCP_Common.WCP_Messages.PlaySession.WCPPlayerRequestMsgAddCredit)MsgContent).TransactionId;

          case WCP_MsgTypes.WCP_MsgMobileBankCardTransfer:
            return ((WCP_Common.WCP_Messages.MobileBank.WCPPlayerRequestMsgMobileBankCardTransfer)MsgContent).TransactionId;

          case WCP_MsgTypes.WCP_MsgStartCardSession:
            return ((WCP_Common.WCP_Messages.PlaySession.WCPPlayerRequestMsgStartCardSession)MsgContent).GetTransactionId();

          case WCP_MsgTypes.WCP_MsgCancelStartSession:
            return ((WCP_Common.WCP_Messages.PlaySession.WCPPlayerRequestMsgCancelStartSession)MsgContent).TransactionId;

          case WCP_MsgTypes.WCP_MsgEndSession:
            return ((WCP_Common.WCP_Messages.PlaySession.WCPPlayerRequestMsgEndSession)MsgContent).TransactionId;

          case WCP_MsgTypes.WCP_MsgMoneyEvent:
            return ((WCP_Common.WCP_Messages.PlaySession.WCPPlayerRequestMsgMoneyEvent)MsgContent).TransactionId;

          // TITO Messages
          case WCP_MsgTypes.WCP_TITO_MsgCreateTicket:
            return ((WCP_Common.WCP_Messages.TITO.WCPPlayerRequestTITO_MsgCreateTicket)MsgContent).TransactionId;

          default:
            return 0;
        } // switch

      } // get
    } // TransactionId
    
    /// <summary>
    /// Private, so instances come only from the CreateMessage overloads, which also set header and
    /// content.
    /// </summary>
    private WCPPlayerRequestMessage()
    {
      m_created_tick = Tools.GetTickCount();
    }
    
    /// <summary>
    /// Returns null for an unknown message type. A missing content element or any other error
    /// throws WCPPlayerRequestException with WCP_RC_MSG_FORMAT_ERROR, keeping the original
    /// exception as inner when it wraps one.
    /// </summary>
    public static WCPPlayerRequestMessage CreateMessage(String Xml)
    {
      WCPPlayerRequestMessage _message;

      XmlReader _xml_reader;
      StringReader _string_reader;
      Boolean _content_found;

      _message = null;
      _xml_reader = null;
      _string_reader = null;
      _content_found = false;

      try
      {
        WCPPlayerRequestMsgHeader _header;

        _header = new WCPPlayerRequestMsgHeader();

        _string_reader = new StringReader(Xml);
        _xml_reader = XmlReader.Create(_string_reader);

        // LOAD HEADER

        _header.LoadXml(_xml_reader);

        if (_header.MsgType == WCP_MsgTypes.WCP_MsgUnknown)
        {
          return null;
        }

        // The content object is created before its XML is read, so its class must be resolvable
        // from the header alone.
        _message = CreateMessage(_header);

        // Read until find tag WCP_MsgContent
        while (_xml_reader.Read() && !_content_found)
        {
          // Read runs before the flag is tested, so after the element is found one more node is
          // read, and LoadXml starts on the node after the WCP_MsgContent start tag.
          if (_xml_reader.Name == "WCP_MsgContent")
          {
            if (_xml_reader.NodeType.Equals(XmlNodeType.Element))
            {
              _content_found = true;
            }
          }
        }

        if (_content_found)
        {
          _message.MsgContent.LoadXml(_xml_reader);

          if (_message.MsgContent == null)
          {
            throw new WCPPlayerRequestException(WCP_ResponseCodes.WCP_RC_MSG_FORMAT_ERROR,
                                  "Tag not found: " + _message.MsgHeader.MsgType.ToString());
          }
        }
        else
        {
          throw new WCPPlayerRequestException(WCP_ResponseCodes.WCP_RC_MSG_FORMAT_ERROR,
                                "Tag not found: " + _message.MsgHeader.MsgType.ToString());
        }

      }
      catch (WCPPlayerRequestException _ex)
      {
        // Rethrown as is, so its response code is not replaced by the general wrapper below.
        throw _ex;
      }
      catch (Exception _ex)
      {
        throw new WCPPlayerRequestException(WCP_ResponseCodes.WCP_RC_MSG_FORMAT_ERROR, _ex.Message, _ex);
      }
      finally
      {
        if (_xml_reader != null)
        {
          _xml_reader.Close();
        }

        if (_string_reader != null)
        {
          _string_reader.Close();
          _string_reader.Dispose();
        }
      }

      return _message;
    } // CreateMessage

    /// <summary>
    /// Maps the message type to a content class by name. ReportPlay is built directly; other types
    /// are looked up as WELVOLIA.WCP.&lt;type name&gt; in this assembly, and four meter types fall
    /// back to the WELVOLIA.WCP.WCP_Messages.Meters namespace. The class needs a public
    /// parameterless constructor. If no class or constructor is found, the call throws, which
    /// CreateMessage(String) reports as a format error.
    /// </summary>
    private static WCPPlayerRequestMessage CreateMessage(WCPPlayerRequestMsgHeader Header)
    {
      WCPPlayerRequestMessage _message;
      IPlayerRequestXml _msg_content = null;
      WCP_MsgTypes _msg_type;
      System.Reflection.Assembly _executing_assambly;
      String _msg_type_str;
      Type _content_type;
      
      _msg_type = Header.MsgType;
      _message = new WCPPlayerRequestMessage();

      _message.MsgHeader = Header;

      if (_msg_type == WCP_MsgTypes.WCP_MsgReportPlay)
      {
        _message.MsgContent = new WCP_Common.WCP_Messages.PlaySession.WCPPlayerRequestMsgReportPlay();
        return _message;
      }

      // Search in the executing assembly
      _msg_type_str = "WELVOLIA.WCP." + _msg_type.ToString();
      _executing_assambly = System.Reflection.Assembly.GetExecutingAssembly();
      _content_type = _executing_assambly.GetType(_msg_type_str);

      // Search in the meters messages
      if (_content_type == null)
      {
        if ( _msg_type == WCP_MsgTypes.WCP_MsgSasMeters
          || _msg_type == WCP_MsgTypes.WCP_MsgSasMetersReply
          || _msg_type == WCP_MsgTypes.WCP_MsgPlaySessionMeters
          || _msg_type == WCP_MsgTypes.WCP_MsgPlaySessionMetersReply)
        {
          _msg_type_str = "WELVOLIA.WCP.WCP_Messages.Meters." + _msg_type.ToString();
          _content_type = _executing_assambly.GetType(_msg_type_str);
        }
      }

      _msg_content = (IPlayerRequestXml)_content_type.GetConstructor(new Type[0]).Invoke(null);

      _message.MsgContent = _msg_content;

      return _message;
    }

    /// <summary>
    /// Builds an empty message of the given type for the caller to fill. Lookup failures throw
    /// directly here, since no wrapper catches them.
    /// </summary>
    public static WCPPlayerRequestMessage CreateMessage(WCP_MsgTypes MsgType)
    {
      return CreateMessage(new WCPPlayerRequestMsgHeader() { MsgType = MsgType });
    }

    /// <summary>
    /// Produces the envelope CreateMessage(String) parses: the header, then the content inside
    /// WCP_MsgContent, all within WCP_Message. Both MsgHeader and MsgContent must be set.
    /// </summary>
    public String ToXml()
    {
      String _str_content;
      String _str_header;
      String _str_msg;

      _str_content = "";
      _str_msg  = "";

      _str_header = this.MsgHeader.ToXml();
      _str_content     = this.MsgContent.ToXml();

      _str_msg +=     "<WCP_Message>";
      _str_msg +=       _str_header;
      _str_msg +=       "<WCP_MsgContent>";
      _str_msg +=         _str_content;
      _str_msg +=       "</WCP_MsgContent>";
      _str_msg +=     "</WCP_Message>";

      return _str_msg;
    } // ToXml

  } // WCPPlayerRequestMessage
}
