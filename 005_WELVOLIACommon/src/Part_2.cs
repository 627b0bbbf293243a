/*
 * Cancels a started card session, as a request and reply pair that implements IPlayerRequestXml.
 * The request follows the start request's layout: an optional TransactionId before Card, Track
 * children indexed from 0, and then a CancelledBalance block that is always written, with its
 * amounts multiplied by 100. LoadXml walks an XmlReader through the same order and ends by handing
 * the reader to AccountBalance.LoadXml. The reply carries no data. Its XML is the bare root
 * element, and its LoadXml only checks that the reader sits on that element, throwing
 * WCPPlayerRequestException otherwise.
 */
namespace WELVOLIA.Common
{
  public class WCPPlayerRequestMsgCancelStartSession : IPlayerRequestXml
  {
    /// <summary>
    /// Public and settable directly. ToXml writes it only when it is greater than 0, and LoadXml
    /// sets it only when the element is present.
    /// </summary>
    public long TransactionId;
    
    private System.Collections.ArrayList Track;
    
    /// <summary>
    /// Unlike the start request's balance, ToXml writes this one without checking any mode.
    /// </summary>
    private MultiPromos.AccountBalance CancelledBalance = MultiPromos.AccountBalance.Zero;
    
    /// <summary>
    /// Constructor
    /// </summary>
    public WCPPlayerRequestMsgCancelStartSession()
    {
      this.Track = new System.Collections.ArrayList();
    }
    
    /// <summary>
    /// Setter for Track data information
    /// </summary>
    /// <param name="TrackIndex"></param>
    /// <param name="TrackData"></param>
    public void SetTrackData(int TrackIndex, string TrackData)
    {
      
      // Pads with empty strings up to the index, so SetTrackData(1, "A") on an empty list stores
      // "", "A". A negative index fails in the ArrayList indexer with ArgumentOutOfRangeException.
      while ((this.Track.Count <= TrackIndex))
      {
        this.Track.Add("");
      }
      
      this.Track[TrackIndex] = TrackData;
    }
    
    /// <summary>
    /// Getter for Track data information'
    /// </summary>
    /// <param name="TrackIndex"></param>
    /// <returns></returns>
    public string GetTrackData(int TrackIndex)
    {
      // An index past the stored tracks returns "" instead of throwing.
      if ((this.Track.Count <= TrackIndex))
      {
        return "";
      }
      
      return this.Track[TrackIndex].ToString();
    }
    
    /// <summary>
    /// Getter for ouput cancelled balance
    /// </summary>
    /// <returns></returns>
    public MultiPromos.AccountBalance GetCancelledBalance()
    {
      
      return this.CancelledBalance;
    }
    
    /// <summary>
    /// Setter for ouput cancelled balance
    /// </summary>
    /// <param name="ValueCancelledBalance"></param>
    public void SetCancelledBalance(MultiPromos.AccountBalance ValueCancelledBalance)
    {
      this.CancelledBalance = ValueCancelledBalance;
    }
    
    #region IPlayerRequestXml Members
    
    /// <summary>
    /// Convert input message to XML format
    /// </summary>
    /// <returns></returns>
    public string ToXml()
    {
      System.Xml.XmlDocument _xml_doc;
      System.Xml.XmlNode _card_node;
      System.Xml.XmlNode _balance_node;
      System.Xml.XmlNode _track_node;
      int _track_idx;
      
      _xml_doc = new System.Xml.XmlDocument();
      _xml_doc.LoadXml("<WCP_MsgCancelStartSession><Card></Card></WCP_MsgCancelStartSession>");
      _card_node = _xml_doc.SelectSingleNode("WCP_MsgCancelStartSession/Card");
      
      // Inserting before Card makes TransactionId the first child, which is where LoadXml checks
      // for it immediately after the root.
      if ((this.TransactionId > 0))
      {
        XML.InsertBefore(_xml_doc.SelectSingleNode("WCP_MsgCancelStartSession"), _card_node, "TransactionId", this.TransactionId.ToString());
      }
      
      for (_track_idx = 0; (_track_idx < this.Track.Count); _track_idx++)
      {
        _track_node = _xml_doc.CreateNode(System.Xml.XmlNodeType.Element, "Track", "");
        _card_node.AppendChild(_track_node);
        XML.AppendChild(_track_node, "TrackIndex", _track_idx.ToString());
        XML.AppendChild(_track_node, "TrackData", this.Track[_track_idx].ToString());
      }
      
      // Switching to the root makes CancelledBalance a sibling after Card, which is where LoadXml
      // expects it once the Card end tag has been read.
      _card_node = _xml_doc.SelectSingleNode("WCP_MsgCancelStartSession");
      _balance_node = XML.AppendChild(_card_node, "CancelledBalance", "");
      
      // Multiplying by 100 and casting to long drops any fraction beyond that, so 5.678 is written
      // as 567.
      XML.AppendChild(_balance_node, "Redeemable", ((long)(this.CancelledBalance.Redeemable * 100)).ToString());
      XML.AppendChild(_balance_node, "PromoRedeemable", ((long)(this.CancelledBalance.PromoRedeemable * 100)).ToString());
      XML.AppendChild(_balance_node, "PromoNotRedeemable", ((long)(this.CancelledBalance.PromoNotRedeemable * 100)).ToString());
      
      return _xml_doc.OuterXml;
    }
    
    /// <summary>
    /// Convert XML input message to class
    /// </summary>
    /// <param name="Xmlreader"></param>
    /// <returns></returns>
    public void LoadXml(System.Xml.XmlReader Xmlreader)
    {
      long _transaction_id;
      bool _read_track_ended;
      
      int _track_index;
      string _track_data;

      // Validate message
      if ((Xmlreader.Name == "WCP_MsgCancelStartSession"))
      {
        
        // Skip root node
        if (!Xmlreader.Read())
        {
          throw new WCPPlayerRequestException(WCP_ResponseCodes.WCP_RC_MSG_FORMAT_ERROR, "Tag WCP_MsgCancelStartSession Card element missing");
        }
        
        // The id is optional and is recognised only as the first start element after the root.
        if ((Xmlreader.Name == "TransactionId"))
        {
          if (Xmlreader.NodeType.Equals(System.Xml.XmlNodeType.Element))
          {
            if (!long.TryParse(XML.GetValue(Xmlreader, "TransactionId"), out _transaction_id))
            {
              throw new WCPPlayerRequestException(WCP_ResponseCodes.WCP_RC_MSG_FORMAT_ERROR, "Tag WCP_MsgCancelStartSession TransactionId: Can't parse value");
            }
            this.TransactionId = _transaction_id;
          }
        }

        // The loop below skips nodes until it reaches a Card start element and throws if the
        // stream ends. The track loop then stops only when a Track end tag is followed directly by
        // the Card end tag.
        _read_track_ended = false;
        
        // Select Card
        while (((Xmlreader.Name != "Card")
                    || !Xmlreader.NodeType.Equals(System.Xml.XmlNodeType.Element)))
        {
          if (!Xmlreader.Read())
          {
            throw new WCPPlayerRequestException(WCP_ResponseCodes.WCP_RC_MSG_FORMAT_ERROR, "Tag WCP_MsgCancelStartSession Card element missing");
          }
        }

        // Read tracks, one to four
        while (!_read_track_ended)
        {
          
          if (!Xmlreader.Read())
          {
            throw new WCPPlayerRequestException(WCP_ResponseCodes.WCP_RC_MSG_FORMAT_ERROR, "Tag WCP_MsgCancelStartSession Track element missing");
          }
          
          // int.Parse raises its own exception, not WCPPlayerRequestException, for text that is
          // not an integer.
          _track_index = int.Parse(XML.GetValue(Xmlreader, "TrackIndex"));
          // The index may equal Count, so tracks must come in order. With one stored track, index
          // 1 appends a track and index 2 is rejected.
          if (_track_index < 0 || _track_index > this.Track.Count)
          {
            throw new WCPPlayerRequestException(WCP_ResponseCodes.WCP_RC_MSG_FORMAT_ERROR, "Tag WCP_MsgCancelStartSession TrackIndex: value out of range");
          }
          _track_data = XML.GetValue(Xmlreader, "TrackData");          
          this.SetTrackData(_track_index, _track_data);
          
          // Next two values are closing track node and space between track data
          Xmlreader.Read();
          Xmlreader.Read();

          if ((Xmlreader.Name == "Track"))
          {
            if (Xmlreader.NodeType.Equals(System.Xml.XmlNodeType.EndElement))
            {
              Xmlreader.Read();
              if ((Xmlreader.Name == "Card"))
              {
                if (Xmlreader.NodeType.Equals(System.Xml.XmlNodeType.EndElement))
                {
                  _read_track_ended = true;
                }
              }
            }
          }
        }

        // The balance is read from wherever the track loop left the reader, just after the Card
        // end tag.
        this.CancelledBalance.LoadXml(Xmlreader);

        return;
      }
      throw new WCPPlayerRequestException(WCP_ResponseCodes.WCP_RC_MSG_FORMAT_ERROR, "Tag WCP_MsgCancelStartSession not found in content area");
    }
    #endregion
  }
  
  public class WCPPlayerRequestMsgCancelStartSessionReply : IPlayerRequestXml
  {
    
    #region IPlayerRequestXml Members
    
    /// <summary>
    /// Convert output message to XML format
    /// </summary>
    /// <returns></returns>
    public string ToXml()
    {
      System.Xml.XmlDocument _xml_doc;
      System.Xml.XmlNode _root_node;

      _xml_doc = new System.Xml.XmlDocument();
      // The reply holds no fields, so its XML is just an empty root element.
      _root_node = _xml_doc.CreateNode(System.Xml.XmlNodeType.Element, "WCP_MsgCancelStartSessionReply", "");
      _xml_doc.AppendChild(_root_node);

      return _xml_doc.OuterXml;
    }

    /// <summary>
    /// Convert input message to class
    /// </summary>
    /// <param name="reader"></param>
    /// <returns></returns>
    public void LoadXml(System.Xml.XmlReader reader)
    {
      // LoadXml does nothing beyond this name check and leaves the reader where it was.
      if (reader.Name != "WCP_MsgCancelStartSessionReply")
      {
        throw new WCPPlayerRequestException(WCP_ResponseCodes.WCP_RC_MSG_FORMAT_ERROR, "Tag WCP_MsgCancelStartSessionReply not found in content area");
      }
    }

    #endregion
  }
}
