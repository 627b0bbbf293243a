/*
 * Empty acknowledgement for ticket creation: ToXml writes open and close
 * WCP_TITO_MsgCreateTicketReply tags on separate lines, and LoadXml only checks that the reader
 * sits on that element, throwing a format-error WCPPlayerRequestException if not.
 */
using System.Text;
using System.Xml;

namespace WELVOLIA.Common
{
  public class WCPPlayerRequestTITO_MsgCreateTicketReply : IPlayerRequestXml
  {
    public WCPPlayerRequestTITO_MsgCreateTicketReply()
    {
    }

    public string ToXml()
    {
      StringBuilder _sb;

      _sb = new StringBuilder();
      _sb.AppendLine("<WCP_TITO_MsgCreateTicketReply>");
      _sb.AppendLine("</WCP_TITO_MsgCreateTicketReply>");

      return _sb.ToString();
    }

    public void LoadXml(XmlReader reader)
    {
      if (reader.Name != "WCP_TITO_MsgCreateTicketReply")
      {
        throw (new WCPPlayerRequestException(WCP_ResponseCodes.WCP_RC_MSG_FORMAT_ERROR, "Tag WCP_TITO_MsgCreateTicketReply not found in content area"));
      }
    }
  }
}
