/*
 * Carries one reported play (balances before and after, game, denomination, played and won
 * amounts, payout percentage) and converts it to and from WCP_MsgReportPlay. ToXml builds the
 * element through an XmlDocument. LoadXml requires every field except PayoutPercentage, then
 * normalizes the payout from several text formats into a double between 0 and 100.
 */
using System;
using System.Xml;

namespace WELVOLIA.Common
{
  public class WCPPlayerRequestMsgReportPlay : IPlayerRequestXml
  {
    public Int64 TransactionId;
    public Int64 CardSessionId;
    public Int64 SessionBalanceBeforePlay;
    public Int64 SessionBalanceAfterPlay;
    public String GameId;
    public Int32 Denomination;
    public Int64 PlayedAmount;
    public Int64 WonAmount;
    public Double PayoutPercentage;
    
    public string ToXml()
    {
      XmlDocument _xml_doc;
      XmlNode _xml_node;

      _xml_doc = new XmlDocument();
      _xml_node = _xml_doc.CreateNode(XmlNodeType.Element, "WCP_MsgReportPlay", "");
      _xml_doc.AppendChild(_xml_node);

      XML.AppendChild(_xml_node, "TransactionId", TransactionId.ToString());
      XML.AppendChild(_xml_node, "CardSessionId", CardSessionId.ToString());
      XML.AppendChild(_xml_node, "SessionBalanceBeforePlay", SessionBalanceBeforePlay.ToString());
      XML.AppendChild(_xml_node, "SessionBalanceAfterPlay", SessionBalanceAfterPlay.ToString());
      XML.AppendChild(_xml_node, "GameId", GameId);
      XML.AppendChild(_xml_node, "Denomination", Denomination.ToString());
      XML.AppendChild(_xml_node, "PlayedAmount", PlayedAmount.ToString());
      XML.AppendChild(_xml_node, "WonAmount", WonAmount.ToString());
      XML.AppendChild(_xml_node, "PayoutPercentage", PayoutPercentage.ToString());

      return _xml_doc.OuterXml;
    }

    public void LoadXml(XmlReader reader)
    {
      if (reader.Name != "WCP_MsgReportPlay")
      {
        throw (new WCPPlayerRequestException(WCP_ResponseCodes.WCP_RC_MSG_FORMAT_ERROR, "Tag WCP_MsgReportPlay not found in content area"));
      }

      TransactionId = Int64.Parse(XML.GetValue(reader, "TransactionId"));
      CardSessionId = Int64.Parse(XML.GetValue(reader, "CardSessionId"));
      SessionBalanceBeforePlay = Int64.Parse(XML.GetValue(reader, "SessionBalanceBeforePlay"));
      SessionBalanceAfterPlay = Int64.Parse(XML.GetValue(reader, "SessionBalanceAfterPlay"));
      GameId = XML.GetValue(reader, "GameId");
      Denomination = Int32.Parse(XML.GetValue(reader, "Denomination"));
      PlayedAmount = Int64.Parse(XML.GetValue(reader, "PlayedAmount"));
      WonAmount = Int64.Parse(XML.GetValue(reader, "WonAmount"));
      // Stays 0 when the tag is empty or absent.
      PayoutPercentage = 0;
      String _str_aux;
      _str_aux = XML.GetValue(reader, "PayoutPercentage");
      if (!String.IsNullOrEmpty(_str_aux))
      {
        // For compatibility. Is an int Value ?
        if (_str_aux.Length == 4 && _str_aux.IndexOf('.') < 0)
        {        
          // Convert 9412 => 0.9412
          if (Double.TryParse(_str_aux, out PayoutPercentage))
          {
            // A four-character value without a dot, e.g. "9412", parses to 9412 and this division
            // makes it 94.12.
            PayoutPercentage = PayoutPercentage / 100;
          }
          else
          { 
            // Unparsable four-character text gives 0.
            PayoutPercentage = 0;
          }
        }
        else
        {
          Boolean _parsed;

          // Value Format is a two digits, e.g.: 96.54
          _parsed = double.TryParse(_str_aux, out PayoutPercentage);

          // A value outside 0..100 counts as a failed parse; "150" has no dot, so it ends as 0.
          if (PayoutPercentage > 100 || PayoutPercentage < 0)
          {
            _parsed = false;
            PayoutPercentage = 0;
          }
          
          // Fallback when the direct parse failed and the text has a dot after position 0: pad,
          // cut to two decimals and drop the dot. "98.7" becomes "98.70000", then "98.70", then
          // "9870", which divides to 98.7.
          if (!_parsed && _str_aux.IndexOf('.') > 0)
          {
            // Value of terminal has a format like 97.422 or 98.7
            _str_aux = _str_aux + "0000";
            _str_aux = _str_aux.Substring(0, _str_aux.IndexOf('.') + 3);
            _str_aux = _str_aux.Replace(".", "");
            
            // Convert 9412 => 0.9412
            _parsed = double.TryParse(_str_aux, out PayoutPercentage);

            // If the fallback parse fails, TryParse has already left PayoutPercentage at 0.
            if (_parsed)
              PayoutPercentage = PayoutPercentage / 100;
          }

          // Percentage Correct
          PayoutPercentage = Math.Max(0, PayoutPercentage);
          // Final clamp to the range 0 to 100.
          PayoutPercentage = Math.Min(100, PayoutPercentage);
        }
      }
      // EOF Payout Percentage
    }
  }
}
