/*
 * Serializes and parses the end-session reply: card balance in cents, holder name, points and
 * account balance. LoadXml reads the fields in the order ToXml writes them, and CardBalance must
 * parse or Int64.Parse throws.
 */
using System;
using System.Text;
using System.Xml;

namespace WELVOLIA.Common
{
  public class WCPPlayerRequestMsgEndSessionReply : IPlayerRequestXml
  {
    public long CardBalance;
    public MultiPromos.AccountBalance Balance = MultiPromos.AccountBalance.Zero;
    public String HolderName;
    public Int32 Points;

    public String ToXml()
    {
      StringBuilder _sb;

      _sb = new StringBuilder();
      _sb.AppendLine("<WCP_MsgEndSessionReply>");
      _sb.AppendLine("<CardBalance>" + CardBalance.ToString() + "</CardBalance>");
      // Only HolderName goes through StringToXmlValue; the numeric fields need no escaping.
      _sb.AppendLine("<HolderName>" + XML.StringToXmlValue(HolderName) + "</HolderName>");
      _sb.AppendLine("<Points>" + Points.ToString() + "</Points>");
      _sb.AppendLine("<Balance>");
      _sb.AppendLine(Balance.ToXml());
      _sb.AppendLine("</Balance>");
      _sb.AppendLine("</WCP_MsgEndSessionReply>");

      return _sb.ToString();
    }

    public void LoadXml(XmlReader Reader)
    {
      if (Reader.Name != "WCP_MsgEndSessionReply")
      {
        throw (new WCPPlayerRequestException(WCP_ResponseCodes.WCP_RC_MSG_FORMAT_ERROR, "Tag WCP_MsgEndSessionReply not found in content area"));
      }

      this.CardBalance = Int64.Parse(XML.GetValue(Reader, "CardBalance"));
      this.HolderName = XML.GetValue(Reader, "HolderName", true);
      // TryParse writes 0 into Points when the value is missing or unparsable.
      Int32.TryParse(XML.GetValue(Reader, "Points", true), out this.Points);
      Balance.LoadXml(Reader);

    } // LoadXml
  }
}
