/*
 * Two message classes for starting a card session, each turning itself into XML and back through
 * the IPlayerRequestXml pair ToXml and LoadXml. The request holds a transaction id, a growable
 * list of card track strings, a PIN, a transfer mode, a balance to transfer and a buckets flag.
 * ToXml writes these as WCP_MsgStartCardSession, and LoadXml reads them back in the same order
 * from an XmlReader that sits on that root element. The reply carries a session id, a balance, a
 * holder name, points, a cash-in flag and a full AccountBalance, and it builds its text with a
 * StringBuilder instead of an XmlDocument. Both LoadXml methods report a wrong root or bad content
 * by throwing WCPPlayerRequestException with WCP_RC_MSG_FORMAT_ERROR.
 */
namespace WELVOLIA.Common
{
  public class WCPPlayerRequestMsgStartCardSession : IPlayerRequestXml
  {
    
    private long TransactionId;
    
    /// <summary>
    /// Track strings by index. ToXml writes one Track element per entry, so a gap filled by
    /// SetTrackData is sent as an empty TrackData.
    /// </summary>
    private System.Collections.ArrayList Track;
    
    public string Pin = "";
    
    private int TransferMode;
    
    /// <summary>
    /// ToXml writes this balance, and LoadXml reads it, only when TransferMode differs from
    /// TRANSFER_NO_MODE.
    /// </summary>
    private MultiPromos.AccountBalance AccountBalanceToTranfer = MultiPromos.AccountBalance.Zero;
    
    private bool TransferWithBuckets;
    
    /// <summary>
    /// Constructor
    /// </summary>
    public WCPPlayerRequestMsgStartCardSession()
    {
      // The list starts empty, so a request with no tracks set is written with an empty Card
      // element.
      this.Track = new System.Collections.ArrayList();
    }
    
    /// <summary>
    /// Setter for Transaction id value
    /// </summary>
    /// <param name="Value"></param>
    public void SetTransactionId(long Value)
    {
      this.TransactionId = Value;
    }
    
    /// <summary>
    /// Setter for PIN value
    /// </summary>
    /// <param name="Value"></param>
    public void SetPin(string Value)
    {
      this.Pin = Value;
    }
    
    /// <summary>
    /// Setter for Track data information
    /// </summary>
    /// <param name="TrackIndex"></param>
    /// <param name="TrackData"></param>
    public void SetTrackData(int TrackIndex, string TrackData)
    {
      
      // Pads with empty strings until the index exists, so SetTrackData(2, "X") on an empty list
      // gives "", "", "X". A negative index skips the loop, and the ArrayList indexer then throws
      // ArgumentOutOfRangeException.
      while ((this.Track.Count <= TrackIndex))
      {
        this.Track.Add("");
      }
      
      this.Track[TrackIndex] = TrackData;
    }
    
    /// <summary>
    /// Getter for Transaction id value
    /// </summary>
    /// <returns></returns>
    public long GetTransactionId()
    {
      
      return this.TransactionId;
    }
    
    /// <summary>
    /// Getter for Track data information'
    /// </summary>
    /// <param name="TrackIndex"></param>
    /// <returns></returns>
    public string GetTrackData(int TrackIndex)
    {
      // An index past the end returns "" instead of throwing. With three stored tracks,
      // GetTrackData(5) yields "".
      if ((this.Track.Count <= TrackIndex))
      {
        return "";
      }
      
      return this.Track[TrackIndex].ToString();
    }
    
    /// <summary>
    /// Getter for transference mode
    /// </summary>
    /// <returns></returns>
    public int GetTranferMode()
    {
      return this.TransferMode;
    }
    
    /// <summary>
    /// Setter for transference mode
    /// </summary>
    /// <param name="Value"></param>
    public void SetTranferMode(int Value)
    {
      this.TransferMode = Value;
    }
    
    /// <summary>
    /// Getter for AccountBalance to transfer
    /// </summary>
    /// <returns></returns>
    public MultiPromos.AccountBalance GetBalanceToTransfer()
    {
      return this.AccountBalanceToTranfer;
    }
    
    /// <summary>
    /// Setter for AccountBalance to transfer
    /// </summary>
    /// <param name="ValueAccountBalanceToTranfer"></param>
    public void SetBalanceToTransfer(MultiPromos.AccountBalance ValueAccountBalanceToTranfer)
    {
      this.AccountBalanceToTranfer = ValueAccountBalanceToTranfer;
    }
    
    /// <summary>
    /// Getter for Transference of buckets
    /// </summary>
    /// <returns></returns>
    public bool IsTransferWithBuckets()
    {
      return this.TransferWithBuckets;
    }
    
    /// <summary>
    /// Setter for Transference of buckets
    /// </summary>
    /// <param name="ValueTransferWithBuckets"></param>
    public void SetTransferWithBuckets(bool ValueTransferWithBuckets)
    {
      this.TransferWithBuckets = ValueTransferWithBuckets;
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
      int _track_idx;
      System.Xml.XmlNode _track_node;
      System.Xml.XmlNode _to_transfer_node;
      
      _xml_doc = new System.Xml.XmlDocument();
      // The template gives the root and an empty Card child, and every other element is placed
      // around Card.
      _xml_doc.LoadXml("<WCP_MsgStartCardSession><Card></Card></WCP_MsgStartCardSession>");
      _card_node = _xml_doc.SelectSingleNode("WCP_MsgStartCardSession/Card");
      
      // An id of zero or less is left out of the XML, and LoadXml then leaves TransactionId at its
      // default, so 0 survives a round trip. Inserting it before Card makes it the first child,
      // which is where LoadXml looks for it right after the root.
      if ((this.TransactionId > 0))
      {
        XML.InsertBefore(_xml_doc.SelectSingleNode("WCP_MsgStartCardSession"), _card_node, "TransactionId", this.TransactionId.ToString());
      }
      
      // TrackIndex is written as the list position, which lets LoadXml rebuild the list in the
      // same order under its range check.
      for (_track_idx = 0; (_track_idx < this.Track.Count); _track_idx++)
      {
        _track_node = _xml_doc.CreateNode(System.Xml.XmlNodeType.Element, "Track", "");
        _card_node.AppendChild(_track_node);
        XML.AppendChild(_track_node, "TrackIndex", _track_idx.ToString());
        XML.AppendChild(_track_node, "TrackData", this.Track[_track_idx].ToString());
      }
      
      // The variable now points at the root, so Pin, TransferMode and the later elements follow
      // Card as root children, in the order LoadXml reads them.
      _card_node = _xml_doc.SelectSingleNode("WCP_MsgStartCardSession");
      XML.AppendChild(_card_node, "Pin", this.Pin);
      XML.AppendChild(_card_node, "TransferMode", this.TransferMode.ToString());
      
      if ((this.TransferMode != (int)MultiPromos.TransferPromotionMode.TRANSFER_NO_MODE))
      {
        _to_transfer_node = XML.AppendChild(_card_node, "BalanceToTransfer", "");
        
        // Each amount is multiplied by 100 and cast to long, which drops any remaining fraction
        // toward zero. For example, 12.345 is written as 1234.
        XML.AppendChild(_to_transfer_node, "Redeemable", ((long)(this.AccountBalanceToTranfer.Redeemable * 100)).ToString());
        XML.AppendChild(_to_transfer_node, "PromoRedeemable", ((long)(this.AccountBalanceToTranfer.PromoRedeemable * 100)).ToString());
        XML.AppendChild(_to_transfer_node, "PromoNotRedeemable", ((long)(this.AccountBalanceToTranfer.PromoNotRedeemable * 100)).ToString());
      }
      
      // bool.ToString gives "True" or "False", which bool.TryParse in LoadXml accepts.
      XML.AppendChild(_card_node, "TransferWithBuckets", this.TransferWithBuckets.ToString());
      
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
      int _transfer_mode;

      // Validate message
      if ((Xmlreader.Name == "WCP_MsgStartCardSession"))
      {
        
        // Skip root node
        if (!Xmlreader.Read())
        {
          throw new WCPPlayerRequestException(WCP_ResponseCodes.WCP_RC_MSG_FORMAT_ERROR, "Tag WCP_MsgStartCardSession Card element missing");
        }
        
        // TransactionId is optional. It is read only when it is the very first node after the root
        // and is a start element; otherwise the field keeps its current value.
        if ((Xmlreader.Name == "TransactionId"))
        {
          if (Xmlreader.NodeType.Equals(System.Xml.XmlNodeType.Element))
          {
            if (!long.TryParse(XML.GetValue(Xmlreader, "TransactionId"), out _transaction_id))
            {
              throw new WCPPlayerRequestException(WCP_ResponseCodes.WCP_RC_MSG_FORMAT_ERROR, "Tag WCP_MsgStartCardSession TransactionId: Can't parse value");
            }
            
            this.SetTransactionId(_transaction_id);
          }
        }


        // The loop below skips nodes until it reaches a Card start element and throws if the
        // stream ends first. The track loop then ends only when a Track end tag is followed
        // directly by the Card end tag; otherwise it reads another track.
        _read_track_ended = false;
        
        // Select Card
        while (((Xmlreader.Name != "Card")
                    || !Xmlreader.NodeType.Equals(System.Xml.XmlNodeType.Element)))
        {
          if (!Xmlreader.Read())
          {
            throw new WCPPlayerRequestException(WCP_ResponseCodes.WCP_RC_MSG_FORMAT_ERROR, "Tag WCP_MsgStartCardSession Card element missing");
          }
        }

        // Read tracks, one to four
        while (!_read_track_ended)
        {
          
          if (!Xmlreader.Read())
          {
            throw new WCPPlayerRequestException(WCP_ResponseCodes.WCP_RC_MSG_FORMAT_ERROR, "Tag WCP_MsgStartCardSession Track element missing");
          }
          
          // int.Parse raises its own exception, not WCPPlayerRequestException, when the text is
          // not an integer.
          _track_index = int.Parse(XML.GetValue(Xmlreader, "TrackIndex"));
          // The index may equal Count, so tracks must arrive in order or repeat earlier indexes.
          // With two stored tracks, index 2 appends a track and index 3 is rejected.
          if (_track_index < 0 || _track_index > this.Track.Count)
          {
            throw new WCPPlayerRequestException(WCP_ResponseCodes.WCP_RC_MSG_FORMAT_ERROR, "Tag WCP_MsgStartCardSession TrackIndex: value out of range");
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
        
        this.Pin = XML.GetValue(Xmlreader, "Pin", true);
        
        // If TransferMode cannot be parsed, the field keeps its previous value, which is 0 on a
        // new instance.
        if (int.TryParse(XML.GetValue(Xmlreader, "TransferMode", true), out _transfer_mode))
        {
          TransferMode = _transfer_mode;
        }
        // The balance block is read under the same test that ToXml uses to write
        // BalanceToTransfer, so a message without that block must carry TRANSFER_NO_MODE.
        if (TransferMode != (int)MultiPromos.TransferPromotionMode.TRANSFER_NO_MODE)
        {
          AccountBalanceToTranfer.LoadXml(Xmlreader);
        }
        // A missing or unparsable value leaves the flag false.
        if (!bool.TryParse(XML.GetValue(Xmlreader, "TransferWithBuckets", true), out TransferWithBuckets))
        {
          TransferWithBuckets = false;
        }
        
        return;
      }
      // Reached only when the reader was not on the WCP_MsgStartCardSession element at entry.
      throw new WCPPlayerRequestException(WCP_ResponseCodes.WCP_RC_MSG_FORMAT_ERROR, "Tag WCP_MsgStartCardSession not found in content area");
    }
    #endregion
  }
  
  public class WCPPlayerRequestMsgStartCardSessionReply : IPlayerRequestXml
  {

    public long CardSessionId;

    public long CardBalance;

    public string HolderName;

    public int Points;

    public bool AllowCashIn;

    /// <summary>
    /// Written inside a Balance element through AccountBalance.ToXml, and read back by
    /// AccountBalance.LoadXml as the last step of LoadXml.
    /// </summary>
    public MultiPromos.AccountBalance Balance = MultiPromos.AccountBalance.Zero;

    /// <summary>
    /// Constructor
    /// </summary>
    public WCPPlayerRequestMsgStartCardSessionReply()
    {
    }
    
    #region IPlayerRequestXml Members
    
    /// <summary>
    /// Convert output message to XML format
    /// </summary>
    /// <returns></returns>
    public string ToXml()
    {
      System.Text.StringBuilder _output;

      _output = new System.Text.StringBuilder();
      _output.AppendLine("<WCP_MsgStartCardSessionReply>");
      _output.AppendLine("<CardSessionId>" + this.CardSessionId.ToString() + "</CardSessionId>");
      _output.AppendLine("<CardBalance>" + this.CardBalance.ToString() + "</CardBalance>");
      // Only HolderName passes through XML.StringToXmlValue. The other values are numbers or
      // booleans, whose text holds no markup characters.
      _output.AppendLine("<HolderName>" + XML.StringToXmlValue(this.HolderName) + "</HolderName>");
      _output.AppendLine("<Points>" + Points.ToString() + "</Points>");
      _output.AppendLine("<AllowCashIn>" + AllowCashIn.ToString() + "</AllowCashIn>");

      // Balace
      _output.AppendLine("<Balance>");
      // The balance XML is inserted as raw text, so its own elements become children of Balance.
      _output.AppendLine(this.Balance.ToXml());
      _output.AppendLine("</Balance>");

      _output.AppendLine("</WCP_MsgStartCardSessionReply>");

      return _output.ToString();
    }
    
    /// <summary>
    /// Convert input message to class
    /// </summary>
    /// <param name="reader"></param>
    /// <returns></returns>
    public void LoadXml(System.Xml.XmlReader reader)
    {
      if ((reader.Name != "WCP_MsgStartCardSessionReply"))
      {
        throw new WCPPlayerRequestException(WCP_ResponseCodes.WCP_RC_MSG_FORMAT_ERROR, "Tag WCP_MsgStartCardSessionReply not found in content area");
      }

      // CardSessionId and CardBalance are required, because long.Parse throws on missing or
      // non-numeric text. Points and AllowCashIn instead fall back to 0 and false.
      this.CardSessionId = long.Parse(XML.GetValue(reader, "CardSessionId"));
      this.CardBalance = long.Parse(XML.GetValue(reader, "CardBalance"));
      this.HolderName = XML.GetValue(reader, "HolderName");
      // int.TryParse sets Points to 0 when it fails, so a bad value becomes 0 without an error.
      int.TryParse(XML.GetValue(reader, "Points", true), out this.Points);
      if (!bool.TryParse(XML.GetValue(reader, "AllowCashIn", true), out AllowCashIn))
      {
        AllowCashIn = false;
      }
      this.Balance.LoadXml(reader);
    }
    #endregion
  }
}
