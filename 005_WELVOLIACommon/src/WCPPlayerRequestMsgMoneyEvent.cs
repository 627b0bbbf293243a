/*
 * Carries a money event (source, target, amount, status, transaction, card session and stacker
 * ids) plus a list of card track strings, and converts it to and from the WCP_MsgMoneyEvent
 * element. SetTrackData pads Track with empty strings up to the index, GetTrackData returns ""
 * beyond the end, and ToXml writes each entry with its index under a Card element. LoadXml reads
 * the scalar fields in ToXml's order, then walks the Track children of Card, which must arrive in
 * index order.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Collections;
using System.Xml;

namespace WELVOLIA.Common
{
  public class WCPPlayerRequestMsgMoneyEvent : IPlayerRequestXml
  {
    public Int32 LktMoneyEventId;
    public DateTime LocalDatetime;
    public ENUM_MONEY_SOURCE Source;
    public ENUM_MONEY_TARGET Target;
    public Int64 Amount;
    public ENUM_ACCEPTED_MONEY_STATUS Status;
    public Int64 TransactionId;
    public Int64 CardSessionId;
    public Int64 StackerId;
  
    /// <summary>
    /// Track strings stored by track number; gaps hold "".
    /// </summary>
    private ArrayList Track;

    public void SetLocalDatetime(Int64 FileTime)
    {
      // FileTime is a Windows file time; FromFileTime converts it to local time.
      LocalDatetime = DateTime.FromFileTime(FileTime);
    } // SetLocalDatetime

    public WCPPlayerRequestMsgMoneyEvent()
    {
      Track = new ArrayList();
      LocalDatetime = DateTime.Now;
    } // WCPPlayerRequestMsgMoneyEvent

    public void SetTrackData(Int32 TrackIndex, String TrackData)
    {
      // Make sure the list is long enough
      while (Track.Count <= TrackIndex)
      {
        // Padding example: setting index 2 on an empty list adds three empty entries (0, 1, 2),
        // then entry 2 is overwritten.
        Track.Add("");
      }
      Track[TrackIndex] = TrackData;
    } // SetTrackData

    public String GetTrackData(Int32 TrackIndex)
    {
      // An index past the end returns "" instead of throwing; a negative index reaches the indexer
      // and throws ArgumentOutOfRangeException.
      if (Track.Count <= TrackIndex)
      {
        return "";
      }

      return Track[TrackIndex].ToString();
    } // GetTrackData

    public string ToXml()
    {
      XmlDocument doc;
      XmlNode root;
      XmlNode card;
      XmlNode track_node;

      doc = new XmlDocument();
      root = doc.CreateNode(XmlNodeType.Element, "WCP_MsgMoneyEvent", "");
      doc.AppendChild(root);

      XML.AppendChild(root, "LktMoneyEventId", LktMoneyEventId.ToString());
      XML.AppendChild(root, "LocalDatetime", XML.XmlDateTimeString(LocalDatetime));
      // Enums are written by name; LoadXml parses them back ignoring case.
      XML.AppendChild(root, "Source", Source.ToString());
      XML.AppendChild(root, "Target", Target.ToString());
      XML.AppendChild(root, "Amount", Amount.ToString());
      XML.AppendChild(root, "Status", Status.ToString());
      XML.AppendChild(root, "TransactionId", TransactionId.ToString());
      XML.AppendChild(root, "CardSessionId", CardSessionId.ToString());
      XML.AppendChild(root, "StackerId", StackerId.ToString());

      // Card is always written, even when it is empty; LoadXml detects that case through
      // IsEmptyElement.
      card = doc.CreateNode(XmlNodeType.Element, "Card", "");
      root.AppendChild(card);

      for (Int32 i = 0; i < Track.Count; i++)
      {
        track_node = doc.CreateNode(XmlNodeType.Element, "Track", "");
        card.AppendChild(track_node);
        XML.AppendChild(track_node, "TrackIndex", i.ToString());
        XML.AppendChild(track_node, "TrackData", Track[i].ToString());
      }

      return doc.OuterXml;
    } // ToXml

    public void LoadXml(XmlReader reader)
    {
      if (reader.Name != "WCP_MsgMoneyEvent")
      {
        throw (new WCPPlayerRequestException(WCP_ResponseCodes.WCP_RC_MSG_FORMAT_ERROR, "Tag WCP_MsgMoneyEvent not found in content area"));
      }

      LktMoneyEventId = Int32.Parse(XML.GetValue(reader, "LktMoneyEventId"));
      // LocalDatetime becomes DateTime.MinValue if the text fails to parse.
      DateTime.TryParse(XML.GetValue(reader, "LocalDatetime"), out LocalDatetime);
      
      String _val;


      _val = XML.GetValue(reader, "Source");
      // Unknown names make Enum.Parse throw ArgumentException, not the WCP exception.
      Source = (ENUM_MONEY_SOURCE) Enum.Parse(typeof(ENUM_MONEY_SOURCE), _val, true);

      _val = XML.GetValue(reader, "Target");
      Target = (ENUM_MONEY_TARGET) Enum.Parse(typeof(ENUM_MONEY_TARGET), _val, true);
      
      Amount = Int64.Parse(XML.GetValue(reader, "Amount"));
      
      _val = XML.GetValue(reader, "Status");
      Status = (ENUM_ACCEPTED_MONEY_STATUS) Enum.Parse(typeof(ENUM_ACCEPTED_MONEY_STATUS), _val, true);

      TransactionId = Int64.Parse(XML.GetValue(reader, "TransactionId"));
      CardSessionId = Int64.Parse(XML.GetValue(reader, "CardSessionId"));
      StackerId = Int64.Parse(XML.GetValue(reader, "StackerId"));

      Int32 _track_idx;
      String _track_data;
      Boolean _eod;

      _eod = false;

      // Skips forward to the Card element; throws if the input ends first.
      while (reader.Name != "Card")
      {
        if (!reader.Read())
        {
          throw (new WCPPlayerRequestException(WCP_ResponseCodes.WCP_RC_MSG_FORMAT_ERROR, "Tag WCP_MsgMoneyEvent Card element missing"));
        }
      }

      // An empty <Card/> means no tracks, so the loop is skipped.
      _eod = reader.IsEmptyElement;

      while (!_eod)
      {
        _track_idx = Int32.Parse(XML.GetValue(reader, "TrackIndex"));
        // The index may not exceed the current count, so tracks must come in order. With one track
        // loaded, index 1 appends and index 0 overwrites, but index 3 is rejected.
        if (_track_idx < 0 || _track_idx > Track.Count)
        {
          throw (new WCPPlayerRequestException(WCP_ResponseCodes.WCP_RC_MSG_FORMAT_ERROR, "Tag WCP_MsgMoneyEvent TrackIndex out of range"));
        }
        _track_data = XML.GetValue(reader, "TrackData");

        SetTrackData(_track_idx, _track_data);

        // Advances to the next node named Track, either the end of the current Track or the start
        // of the next.
        while (reader.Name != "Track")
        {
          if (!reader.Read())
          {
            throw (new WCPPlayerRequestException(WCP_ResponseCodes.WCP_RC_MSG_FORMAT_ERROR, "Tag WCP_MsgMoneyEvent Track element missing"));
          }
        }
        // After </Track>, one read looks at the next node; if it is </Card>, all tracks are done,
        // otherwise the loop looks for the next TrackIndex.
        if (reader.NodeType.Equals(XmlNodeType.EndElement))
        {
          reader.Read();
          if (reader.Name == "Card")
          {
            if (reader.NodeType.Equals(XmlNodeType.EndElement))
            {
              _eod = true;
            }
          }
        }
      } // while

    } // LoadXml
  }
}
