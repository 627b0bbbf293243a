/*
 * Carries a ticket-creation request (validation data, amount in cents, expiration, pool, terminal
 * type, ticket type, play session) and converts it to and from WCP_TITO_MsgCreateTicket. ToXml
 * starts from a parsed empty root and appends each field, writing Date with its time and
 * ExpirationDate as a date only. LoadXml reads the same fields in the same order and closes the
 * reader at the end, so the caller cannot read further from it.
 */
using System;
using System.Xml;
using System.Data;
using System.Data.SqlClient;



namespace WELVOLIA.Common
{
  public class WCPPlayerRequestTITO_MsgCreateTicket : IPlayerRequestXml
  {
    /// <summary>
    /// LoadXml treats any expiration earlier than this as no expiration and stores
    /// DateTime.MinValue.
    /// </summary>
    protected static DateTime MIN_VALID_DATE_EXPIRATION = new DateTime(2010, 1, 1);

    public Int64 TransactionId;
    public Int32 ValidationType;
    public DateTime Date;
    public Int64 ValidationNumberSequence;
    public Int32 MachineTicketNumber;
    public Int64 AmountCents;
    public Int32 SystemId;
    public DateTime ExpirationDate;
    public Int64 PoolId;
    public Int64 PlaySessionId;
    public String TerminalID;
    public Int32 TerminalType;
    public Int64 CreatedAccountID;
    public Int32 TicketType;

    public WCPPlayerRequestTITO_MsgCreateTicket()
    {
    }

    public string ToXml()
    {
      XmlDocument doc;
      XmlNode root;

      doc = new XmlDocument();
      doc.LoadXml("<WCP_TITO_MsgCreateTicket></WCP_TITO_MsgCreateTicket>");

      root = doc.SelectSingleNode("WCP_TITO_MsgCreateTicket");
      XML.AppendChild(root, "TransactionId", TransactionId.ToString());
      XML.AppendChild(root, "ValidationType", ValidationType.ToString());
      XML.AppendChild(root, "Date", XML.XmlDateTimeString(Date));
      XML.AppendChild(root, "ValidationNumberSequence", ValidationNumberSequence.ToString());
      XML.AppendChild(root, "MachineTicketNumber", MachineTicketNumber.ToString());
      XML.AppendChild(root, "AmountCents", AmountCents.ToString());
      XML.AppendChild(root, "SystemId", SystemId.ToString());
      // Written as a date only, so any time of day is lost on the round trip.
      XML.AppendChild(root, "ExpirationDate", XML.XmlDateString(ExpirationDate));
      XML.AppendChild(root, "PoolId", PoolId.ToString());
      XML.AppendChild(root, "TerminalType", TerminalType.ToString());
      XML.AppendChild(root, "TicketType", TicketType.ToString());
      XML.AppendChild(root, "PlaySessionId", PlaySessionId.ToString());

      return doc.OuterXml;
    }

    public void SetDatetime(Int64 FileTime)
    {
      Date = DateTime.FromFileTime(FileTime);
    } // SetDatetime

    public void SetExpirationDatetime(Int64 FileTime)
    {
      // Zero or a negative file time means no expiration, stored as MinValue.
      if (FileTime > 0)
      {
        ExpirationDate = DateTime.FromFileTime(FileTime);
      }
      else
      {
        ExpirationDate = DateTime.MinValue;
      }
    } // SetExpirationDatetime


    public void LoadXml(XmlReader Reader)
    {
      if (Reader.Name != "WCP_TITO_MsgCreateTicket")
      {
        throw (new WCPPlayerRequestException(WCP_ResponseCodes.WCP_RC_MSG_FORMAT_ERROR, "Tag WCP_TITO_MsgCreateTicket not found in content area"));
      }

      TransactionId = XML.GetAsInt64(Reader, "TransactionId");
      ValidationType = Int32.Parse(XML.GetValue(Reader, "ValidationType"));
      Date = XML.GetAsDateTime(Reader, "Date");
      ValidationNumberSequence = Int64.Parse(XML.GetValue(Reader, "ValidationNumberSequence"));
      MachineTicketNumber = Int32.Parse(XML.GetValue(Reader, "MachineTicketNumber"));
      AmountCents = Int64.Parse(XML.GetValue(Reader, "AmountCents"));
      SystemId = Int32.Parse(XML.GetValue(Reader, "SystemId"));
      ExpirationDate = XML.GetAsDate(Reader, "ExpirationDate");
      // A received date in 2009, for example, becomes MinValue, the same as a missing expiration.
      if (ExpirationDate < MIN_VALID_DATE_EXPIRATION) { ExpirationDate = DateTime.MinValue; }
      PoolId = Int64.Parse(XML.GetValue(Reader, "PoolId"));
      TerminalType = Int32.Parse(XML.GetValue(Reader, "TerminalType"));
      TicketType = Int32.Parse(XML.GetValue(Reader, "TicketType"));
      PlaySessionId = XML.GetAsInt64(Reader, "PlaySessionId");

      // Closes the reader the caller passed in; nothing can be read from it afterwards.
      Reader.Close();
    }
  }
}
