/*
 * Empty acknowledgement for a money event: ToXml writes a bare WCP_MsgMoneyEventReply element, and
 * LoadXml only checks that the reader sits on that element, throwing a format-error
 * WCPPlayerRequestException otherwise.
 */
using System.Xml;


namespace WELVOLIA.Common
{
  public class WCPPlayerRequestMsgMoneyEventReply : IPlayerRequestXml
  {
    public string ToXml()
    {
      XmlDocument doc;
      XmlNode root;

      doc = new XmlDocument();
      root = doc.CreateNode(XmlNodeType.Element, "WCP_MsgMoneyEventReply", "");
      doc.AppendChild(root);

      return doc.OuterXml;
    }

    public void LoadXml(XmlReader reader)
    {
      if (reader.Name != "WCP_MsgMoneyEventReply")
      {
        throw (new WCPPlayerRequestException(WCP_ResponseCodes.WCP_RC_MSG_FORMAT_ERROR, "Tag WCP_MsgMoneyEventReply not found in content area"));
      }
    }
  }
}
