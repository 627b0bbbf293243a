/*
 * Three more message classes that convert themselves to and from XML through IPlayerRequestXml: a
 * transfer between a mobile bank card and a player card, its reply with the player's previous and
 * current balances, and an add-credit request. Each request keeps its track strings in ArrayLists
 * indexed from 0. Setters fill these lists and pad any gap with empty strings, and ToXml writes
 * each entry as a Track element holding TrackIndex and TrackData. The LoadXml methods read fields
 * in the fixed order that ToXml writes them and parse required numbers with long.Parse. They throw
 * WCPPlayerRequestException with WCP_RC_MSG_FORMAT_ERROR for a wrong root, a missing element or an
 * out-of-range TrackIndex.
 */
namespace WELVOLIA.Common
{
  using System;

  public class WCPPlayerRequestMsgMobileBankCardTransfer : IPlayerRequestXml
  {
    
    public long TransactionId;
    
    /// <summary>
    /// Tracks of the MobileBankCard. PlayerCard below keeps the player card's tracks the same way,
    /// and the two lists are written and read as separate elements.
    /// </summary>
    private System.Collections.ArrayList MobileBankCard;

    /// <summary>
    /// Not initialized, so it stays null until MBSetPin, direct assignment or LoadXml sets it.
    /// </summary>
    public string Pin;
    
    private System.Collections.ArrayList PlayerCard;
    
    /// <summary>
    /// Written and read as plain long text under an element of the same name.
    /// </summary>
    public long AmountToTransferx100;
    /// <summary>
    /// Constructor
    /// </summary>
    public WCPPlayerRequestMsgMobileBankCardTransfer()
    {
      this.MobileBankCard = new System.Collections.ArrayList();
      this.PlayerCard = new System.Collections.ArrayList();
    }

    /// <summary>
    /// Setter for Track data information
    /// </summary>
    /// <param name="TrackIndex"></param>
    /// <param name="TrackData"></param>
    public void PlayerSetTrackData(int TrackIndex, string TrackData)
    {
      // Pads with empty strings up to the index, so PlayerSetTrackData(2, "P") on an empty list
      // stores "", "", "P". A negative index fails in the ArrayList indexer with
      // ArgumentOutOfRangeException.
      while ((this.PlayerCard.Count <= TrackIndex))
      {
        this.PlayerCard.Add("");
      }
      
      this.PlayerCard[TrackIndex] = TrackData;
    }
    
    /// <summary>
    /// Getter for Track data information'
    /// </summary>
    /// <param name="TrackIndex"></param>
    /// <returns></returns>
    public string PlayerGetTrackData(int TrackIndex)
    {
      // An index past the stored tracks returns "" instead of throwing.
      if ((this.PlayerCard.Count <= TrackIndex))
      {
        return "";
      }
      
      return this.PlayerCard[TrackIndex].ToString();
    }
    
    /// <summary>
    /// Setter for Track data information
    /// </summary>
    /// <param name="TrackIndex"></param>
    /// <param name="TrackData"></param>
    public void MobileBankSetTrackData(int TrackIndex, string TrackData)
    {
      // The same padding applies here. MobileBankSetTrackData(3, "T") on a list with one entry
      // adds indexes 1 to 3 and stores "T" at index 3.
      while ((this.MobileBankCard.Count <= TrackIndex))
      {
        this.MobileBankCard.Add("");
      }
      
      this.MobileBankCard[TrackIndex] = TrackData;
    }
    
    /// <summary>
    /// Getter for Track data information'
    /// </summary>
    /// <param name="TrackIndex"></param>
    /// <returns></returns>
    public string MobileBankGetTrackData(int TrackIndex)
    {
      // Returns "" for an index past the end, as the player-card getter does.
      if ((this.MobileBankCard.Count <= TrackIndex))
      {
        return "";
      }
      
      return this.MobileBankCard[TrackIndex].ToString();
    }
    
    /// <summary>
    /// Setter for PIN
    /// </summary>
    /// <param name="Value"></param>
    public void MBSetPin(string Value)
    {
      this.Pin = Value;
    }

    /// <summary>
    /// Setter for AmountToTransferx100
    /// </summary>
    /// <param name="Value"></param>
    public void SetAmountToTransfer(long Value)
    {
      this.AmountToTransferx100 = Value;
    }
    #region IPlayerRequestXml Members
    
    /// <summary>
    /// Convert input message to XML format
    /// </summary>
    /// <returns></returns>
    public string ToXml()
    {
      System.Xml.XmlDocument _xml_doc;
      System.Xml.XmlNode _root_node;
      System.Xml.XmlNode _node;
      System.Xml.XmlNode _track_node;
      
      _xml_doc = new System.Xml.XmlDocument();
      _xml_doc.LoadXml("<WCP_MsgMobileBankCardTransfer></WCP_MsgMobileBankCardTransfer>");
      _root_node = _xml_doc.SelectSingleNode("WCP_MsgMobileBankCardTransfer");
      
      // Unlike the session messages, TransactionId is always written, even when it is 0, because
      // LoadXml here parses it as a required value.
      XML.AppendChild(_root_node, "TransactionId", this.TransactionId.ToString());

      // Tracks are added to the MobileBankCard node before it is attached to the root. Attaching
      // it after the loop still places it right after TransactionId.
      _node = _xml_doc.CreateNode(System.Xml.XmlNodeType.Element, "MobileBankCard", "");

      for (int i = 0; (i < this.MobileBankCard.Count); i++)
      {
        _track_node = _xml_doc.CreateNode(System.Xml.XmlNodeType.Element, "Track", "");
        _node.AppendChild(_track_node);

        XML.AppendChild(_track_node, "TrackIndex", i.ToString());
        XML.AppendChild(_track_node, "TrackData", this.MobileBankCard[i].ToString());
      }
      _root_node.AppendChild(_node);

      // Pin sits between the two card elements, which is where LoadXml reads it.
      XML.AppendChild(_root_node, "Pin", this.Pin);

      _node = _xml_doc.CreateNode(System.Xml.XmlNodeType.Element, "PlayerCard", "");

      for (int i = 0; (i < this.PlayerCard.Count); i++)
      {
        _track_node = _xml_doc.CreateNode(System.Xml.XmlNodeType.Element, "Track", "");
        _node.AppendChild(_track_node);

        XML.AppendChild(_track_node, "TrackIndex", i.ToString());
        XML.AppendChild(_track_node, "TrackData", this.PlayerCard[i].ToString());
      }
      _root_node.AppendChild(_node);

      // The amount is the last child, and LoadXml reads it after the PlayerCard end tag.
      XML.AppendChild(_root_node, "AmountToTransferx100", AmountToTransferx100.ToString());

      return _xml_doc.OuterXml;
    }
    
    /// <summary>
    /// Convert input message to class
    /// </summary>
    /// <param name="reader"></param>
    /// <returns></returns>
    public void LoadXml(System.Xml.XmlReader reader)
    {
      int _card_track_index;
      string _card_track_data;
      bool _read_track_ended;
      
      if ((reader.Name != "WCP_MsgMobileBankCardTransfer"))
      {
        throw new WCPPlayerRequestException(WCP_ResponseCodes.WCP_RC_MSG_FORMAT_ERROR, "Tag WCP_MsgMobileBankCardTransfer not found in content area");
      }

      // The id is required, and long.Parse throws its own exception on missing or non-numeric
      // text.
      this.TransactionId = long.Parse(XML.GetValue(reader, "TransactionId"));      
      // The loop below reads forward while the current node is an element not named
      // MobileBankCard. It stops at MobileBankCard or at the first node that is not an element,
      // such as whitespace or an end tag, and throws if the stream ends.
      _read_track_ended = false;

      // Select MobileBankCard
      while (((reader.Name != "MobileBankCard")
                  && reader.NodeType.Equals(System.Xml.XmlNodeType.Element)))
      {
        if (!reader.Read())
        {
          throw new WCPPlayerRequestException(WCP_ResponseCodes.WCP_RC_MSG_FORMAT_ERROR, "Tag WCP_MsgMobileBankCardTransfer MobileBankCard element missing");
        }
      }

      // Read tracks, two to four
      while (!_read_track_ended)
      {

        if (!reader.Read())
        {
          throw new WCPPlayerRequestException(WCP_ResponseCodes.WCP_RC_MSG_FORMAT_ERROR, "Tag WCP_MsgMobileBankCardTransfer/MobileBankCard Track element missing");
        }

        // TrackIndex and TrackData are both read before the range check, so an out-of-range index
        // is reported only after its data has been read.
        _card_track_index = int.Parse(XML.GetValue(reader, "TrackIndex"));
        _card_track_data = XML.GetValue(reader, "TrackData");

        // The index may equal Count, so tracks must arrive in order. With one stored track, index
        // 1 appends a track and index 2 is rejected.
        if (_card_track_index < 0 || _card_track_index > this.MobileBankCard.Count)
        {
          throw new WCPPlayerRequestException(WCP_ResponseCodes.WCP_RC_MSG_FORMAT_ERROR, "Tag WCP_MsgMobileBankCardTransfer/MobileBankCard TrackIndex: value out of range");
        }

        this.MobileBankSetTrackData(_card_track_index, _card_track_data);

        // Next two values are closing track node and space between track data
        reader.Read();
        reader.Read();

        // The MobileBankCard list is complete only when a Track end tag is followed directly by
        // the MobileBankCard end tag; any other node starts another pass.
        if ((reader.Name == "Track"))
        {
          if (reader.NodeType.Equals(System.Xml.XmlNodeType.EndElement))
          {
            reader.Read();
            if ((reader.Name == "MobileBankCard"))
            {
              if (reader.NodeType.Equals(System.Xml.XmlNodeType.EndElement))
              {
                _read_track_ended = true;
              }
            }
          }
        }
      }

      // Pin is read once the reader has reached the MobileBankCard end tag.
      this.Pin = XML.GetValue(reader, "Pin");


      // Reset so that the second track loop runs for PlayerCard.
      _read_track_ended = false;

      // Select PlayerCard
      while (((reader.Name != "PlayerCard")
                  && reader.NodeType.Equals(System.Xml.XmlNodeType.Element)))
      {
        if (!reader.Read())
        {
          throw new WCPPlayerRequestException(WCP_ResponseCodes.WCP_RC_MSG_FORMAT_ERROR, "Tag WCP_MsgMobileBankCardTransfer PlayerCard element missing");
        }
      }

      // Read tracks, one to four
      while (!_read_track_ended)
      {

        if (!reader.Read())
        {
          throw new WCPPlayerRequestException(WCP_ResponseCodes.WCP_RC_MSG_FORMAT_ERROR, "Tag WCP_MsgMobileBankCardTransfer/PlayerCard Track element missing");
        }

        _card_track_index = int.Parse(XML.GetValue(reader, "TrackIndex"));
        _card_track_data = XML.GetValue(reader, "TrackData");

        // The same ordering rule applies to the player card's tracks: an index may equal the
        // current count but may not exceed it.
        if (_card_track_index < 0 || _card_track_index > this.PlayerCard.Count)
        {
          throw new WCPPlayerRequestException(WCP_ResponseCodes.WCP_RC_MSG_FORMAT_ERROR, "Tag WCP_MsgMobileBankCardTransfer/PlayerCard TrackIndex: value out of range");
        }

        this.PlayerSetTrackData(_card_track_index, _card_track_data);

        // Next two values are closing track node and space between track data
        reader.Read();
        reader.Read();

        // Ends the player-card list when a Track end tag is followed directly by the PlayerCard
        // end tag.
        if ((reader.Name == "Track"))
        {
          if (reader.NodeType.Equals(System.Xml.XmlNodeType.EndElement))
          {
            reader.Read();
            if ((reader.Name == "PlayerCard"))
            {
              if (reader.NodeType.Equals(System.Xml.XmlNodeType.EndElement))
              {
                _read_track_ended = true;
              }
            }
          }
        }
      }
      // Read after the PlayerCard end tag as the last value, and required, since long.Parse throws
      // on missing or non-numeric text.
      AmountToTransferx100 = long.Parse(XML.GetValue(reader, "AmountToTransferx100"));
    }

    #endregion
  }
  
  public class WCPPlayerRequestMsgMobileBankCardTransferReply : IPlayerRequestXml
  {
    
    /// <summary>
    /// Both balances are written as plain long text and are required by LoadXml, which throws from
    /// long.Parse if either one is missing or not a number.
    /// </summary>
    public long PlayerPreviousCardBalancex100;

    public long PlayerCurrentCardBalancex100;

    /// <summary>
    /// Constructor
    /// </summary>
    public WCPPlayerRequestMsgMobileBankCardTransferReply()
    {
    }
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
      // The root is created directly instead of loaded from a template string, and the two
      // balances are its only children.
      _root_node = _xml_doc.CreateNode(System.Xml.XmlNodeType.Element, "WCP_MsgMobileBankCardTransferReply", "");
      _xml_doc.AppendChild(_root_node);

      XML.AppendChild(_root_node, "PlayerPreviousCardBalancex100", PlayerPreviousCardBalancex100.ToString());
      XML.AppendChild(_root_node, "PlayerCurrentCardBalancex100", PlayerCurrentCardBalancex100.ToString());

      return _xml_doc.OuterXml;
    }
    
    /// <summary>
    /// Convert input message to class
    /// </summary>
    /// <param name="reader"></param>
    /// <returns></returns>
    public void LoadXml(System.Xml.XmlReader reader)
    {
      if ((reader.Name != "WCP_MsgMobileBankCardTransferReply"))
      {
        throw new WCPPlayerRequestException(WCP_ResponseCodes.WCP_RC_MSG_FORMAT_ERROR, "Tag WCP_MsgMobileBankCardTransferReply not found in content area");
      }
      
      PlayerPreviousCardBalancex100 = long.Parse(XML.GetValue(reader, "PlayerPreviousCardBalancex100"));
      PlayerCurrentCardBalancex100 = long.Parse(XML.GetValue(reader, "PlayerCurrentCardBalancex100"));
    }
    #endregion
  }


  /// <summary>
  /// Class for credit amount in session
  /// </summary>
  public class WCPPlayerRequestMsgAddCredit : IPlayerRequestXml
  {

    #region Members

    public long TransactionId;
    public long CardSessionId; 
    public long AmountToAdd;
    /// <summary>
    /// The constructor sets this to "" so that ToXml writes an empty Currency element when none was
    /// set.
    /// </summary>
    public string Currency;
    /// <summary>
    /// Written through XML.XmlDateTimeString and read back with DateTime.TryParse, which leaves
    /// DateTime.MinValue when the text does not parse.
    /// </summary>
    public DateTime AcceptedTime;
    public long StackerId;
    private System.Collections.ArrayList Track;

    #endregion Members

    #region Constructors
    public WCPPlayerRequestMsgAddCredit()
      : base()
    {
      this.Track = new System.Collections.ArrayList();
      this.Currency = "";
    }
    #endregion Constructors

    #region Setters and getters
    /// <summary>
    /// Setter for Track data information
    /// </summary>
    /// <param name="TrackIndex"></param>
    /// <param name="TrackData"></param>
    public void SetTrackData(int TrackIndex, string TrackData)
    {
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
      if ((this.Track.Count <= TrackIndex))
      {
        return "";
      }

      return this.Track[TrackIndex].ToString();
    }

    /// <summary>
    /// DateTime.FromFileTime converts a Windows file time, counted in 100-nanosecond intervals from
    /// the file-time epoch, to local time. A negative value throws ArgumentOutOfRangeException.
    /// </summary>
    public void SetAcceptedTime(long FileTime)
    {
      AcceptedTime = DateTime.FromFileTime(FileTime);
    }
    #endregion Setters and getters

    #region IPlayerRequestXml Members

    /// <summary>
    /// Convert output message to XML format
    /// </summary>
    /// <returns></returns>
    public string ToXml()
    {
      System.Xml.XmlDocument _xml_doc;
      System.Xml.XmlNode _root_node;
      System.Xml.XmlNode _card_node;
      int _card_track_index;
      System.Xml.XmlNode _track_node;
      
      _xml_doc = new System.Xml.XmlDocument();
      _root_node = _xml_doc.CreateNode(System.Xml.XmlNodeType.Element, "WCP_MsgAddCredit", "");
      _xml_doc.AppendChild(_root_node);

      XML.AppendChild(_root_node, "TransactionId", this.TransactionId.ToString());

      // Card is attached to the root before its tracks are added, so it follows TransactionId and
      // comes before CardSessionId.
      _card_node = _xml_doc.CreateNode(System.Xml.XmlNodeType.Element, "Card", "");
      _root_node.AppendChild(_card_node);
      for (_card_track_index = 0; (_card_track_index < this.Track.Count); _card_track_index++)
      {
        _track_node = _xml_doc.CreateNode(System.Xml.XmlNodeType.Element, "Track", "");
        _card_node.AppendChild(_track_node);

        XML.AppendChild(_track_node, "TrackIndex", _card_track_index.ToString());
        XML.AppendChild(_track_node, "TrackData", this.Track[_card_track_index].ToString());
      }
      
      XML.AppendChild(_root_node, "CardSessionId", CardSessionId.ToString());
      XML.AppendChild(_root_node, "AmountToAdd", AmountToAdd.ToString());
      XML.AppendChild(_root_node, "Currency", Currency);
      // The written form comes from XML.XmlDateTimeString, and LoadXml must parse it back with
      // DateTime.TryParse.
      XML.AppendChild(_root_node, "AcceptedTime", XML.XmlDateTimeString(AcceptedTime));
      XML.AppendChild(_root_node, "StackerId", StackerId.ToString());
      
      return _xml_doc.OuterXml;
    }

    /// <summary>
    /// Convert input message to class
    /// </summary>
    /// <param name="reader"></param>
    /// <returns></returns>
    public void LoadXml(System.Xml.XmlReader reader)
    {
      int _track_index;
      string _track_data;
      bool _read_track_ended;


      if ((reader.Name != "WCP_MsgAddCredit"))
      {
        throw new WCPPlayerRequestException(WCP_ResponseCodes.WCP_RC_MSG_FORMAT_ERROR, "Tag WCP_MsgAddCredit not found in content area");
      }

      // The id is required here; long.Parse throws its own exception when it is missing or not a
      // number.
      TransactionId = long.Parse(XML.GetValue(reader, "TransactionId"));

      // The Card search below compares only the name, so it stops at any node named Card, whether
      // start or end tag, and throws if the stream ends.
      _read_track_ended = false;

      // Select Card
      while ((reader.Name != "Card"))
      {
        if (!reader.Read())
        {
          throw new WCPPlayerRequestException(WCP_ResponseCodes.WCP_RC_MSG_FORMAT_ERROR, "Tag WCP_MsgAddCredit Card element missing");
        }

      }

      // Read tracks, one to four
      while (!_read_track_ended)
      {
        // No Read happens before the first TrackIndex lookup; it starts from the node where the
        // Card search stopped.
        _track_index = int.Parse(XML.GetValue(reader, "TrackIndex"));
        _track_data = XML.GetValue(reader, "TrackData");

        // The index may equal Count, so tracks must arrive in order. With two stored tracks, index
        // 2 appends a track and index 3 is rejected.
        if (_track_index < 0 || _track_index > this.Track.Count)
        {
          throw new WCPPlayerRequestException(WCP_ResponseCodes.WCP_RC_MSG_FORMAT_ERROR, "Tag WCP_MsgAddCredit TrackIndex: value out of range");
        }

        this.SetTrackData(_track_index, _track_data);
        // After storing a track, the reader skips forward to the next node named Track. An end tag
        // there means that track is finished, and the following node is checked for the Card end
        // tag; a start tag leaves the flag false, so another pass begins.
        while ((reader.Name != "Track"))
        {
          if (!reader.Read())
          {
            throw new WCPPlayerRequestException(WCP_ResponseCodes.WCP_RC_MSG_FORMAT_ERROR, "Tag WCP_MsgAddCredit Track element missing");
          }
        }

        if (reader.NodeType.Equals(System.Xml.XmlNodeType.EndElement))
        {
          reader.Read();
          if ((reader.Name == "Card"))
          {
            if (reader.NodeType.Equals(System.Xml.XmlNodeType.EndElement))
            {
              _read_track_ended = true;
            }
          }
        }
      }


      // After the tracks, the remaining fields are read in ToXml's order. CardSessionId,
      // AmountToAdd and StackerId are required numbers, Currency is taken as it is, and an
      // unparsable AcceptedTime becomes DateTime.MinValue.
      CardSessionId = long.Parse(XML.GetValue(reader, "CardSessionId"));
      AmountToAdd = long.Parse(XML.GetValue(reader, "AmountToAdd"));
      Currency = XML.GetValue(reader, "Currency");
      DateTime.TryParse(XML.GetValue(reader, "AcceptedTime"), out AcceptedTime);
      StackerId = long.Parse(XML.GetValue(reader, "StackerId"));
    }
    #endregion
  }
}
