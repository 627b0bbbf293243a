/*
 * Reply to a reported play that carries only the session balance after the play. ToXml
 * concatenates the element by hand; LoadXml checks the tag name and then requires
 * SessionBalanceAfterPlay, so a bad value throws from Int64.Parse.
 */
using System;
using System.Xml;

namespace WELVOLIA.Common
{
  public class WCPPlayerRequestMsgReportPlayReply : IPlayerRequestXml
  {
    public Int64 SessionBalanceAfterPlay;

    public String ToXml()
    {
      return   "<WCP_MsgReportPlayReply>"
             + "<SessionBalanceAfterPlay>" + SessionBalanceAfterPlay.ToString() + "</SessionBalanceAfterPlay>"
             + "</WCP_MsgReportPlayReply>";
    }

    public void LoadXml(XmlReader reader)
    {
      if (reader.Name != "WCP_MsgReportPlayReply")
      {
        throw (new WCPPlayerRequestException(WCP_ResponseCodes.WCP_RC_MSG_FORMAT_ERROR, "Tag WCP_MsgReportPlayReply not found in content area"));
      }

      SessionBalanceAfterPlay = Int64.Parse(XML.GetValue(reader, "SessionBalanceAfterPlay"));
    }
  } // WCPPlayerRequestMsgReportPlayReply
}
