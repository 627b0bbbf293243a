/*
 * Holds an end-of-session report whose money values travel as integer cents, and converts it three
 * ways. EndSessionInput turns cents into decimal units for the MultiPromos end-session logic,
 * ToXml writes the WCP_MsgEndSession element, and LoadXml reads it back from a reader positioned
 * on that element. The meter counters are optional on the wire: HasCounters records whether the
 * full set was parsed, and both EndSessionInput and ToXml copy or emit counters only when it is
 * true. LoadXml resets the counters first, so a message without a complete set leaves zeros and
 * HasCounters false.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Xml;
using System.Text;

namespace WELVOLIA.Common
{
  public class WCPPlayerRequestMsgEndSession : IPlayerRequestXml
  {
    public Int64          TransactionId;
    public Int64          CardSessionId;
    public Int64          CardBalance;
    /// <summary>
    /// Starts as AccountBalance.Zero; LoadXml fills it only when a Balance element is found,
    /// otherwise the previous value remains.
    /// </summary>
    public MultiPromos.AccountBalance     Balance = MultiPromos.AccountBalance.Zero;
    public Int64          PlayedCount;
    public Int64          PlayedCents;
    public Int64          WonCount;
    public Int64          WonCents;
    public Int64          JackpotCents;
    public Int64          PlayedReedemable;
    public Int64          PlayedNonRestrictedAmount;
    public Int64          PlayedRestrictedAmount;
    public Int64          HandpaysAmountCents;
    public Boolean        HasCounters;
    public Boolean        OnlyAddBalances;

    public MultiPromos.EndSessionInput EndSessionInput()
    {
      MultiPromos.EndSessionInput _input;
      
      _input = new MultiPromos.EndSessionInput();
      _input.TransactionId   = this.TransactionId;
      _input.PlaySessionId   = this.CardSessionId;
      // Cents to units: a CardBalance of 1234 becomes 12.34m. The cast to Decimal before dividing
      // keeps the fraction that integer division would drop.
      _input.BalanceFromGM   = (Decimal)CardBalance / 100 ;

      _input.HasMeters = HasCounters;
      // Counters are copied only when they were read; HasMeters tells the consumer whether Meters
      // holds real values.
      if (HasCounters)
      {
        _input.Meters.PlayedCount      = this.PlayedCount;
        _input.Meters.PlayedAmount     = (Decimal)PlayedCents / (Decimal)100;
        _input.Meters.WonCount         = this.WonCount;
        _input.Meters.WonAmount        = (Decimal)WonCents / (Decimal)100;
        _input.Meters.JackpotAmount    = (Decimal)JackpotCents / (Decimal)100;
        // The three Played* split amounts are neither written by ToXml nor read by LoadXml, so
        // they reach the input only when set directly on this object.
        _input.Meters.PlayedReedemable = (Decimal)PlayedReedemable / 100.00m;
        _input.Meters.PlayedNonRestrictedAmount = (Decimal)PlayedNonRestrictedAmount / 100.00m;
        _input.Meters.PlayedRestrictedAmount = (Decimal)PlayedRestrictedAmount / 100.00m;
        _input.Meters.HandpaysCancelledCreditsAmount = (Decimal)HandpaysAmountCents / (Decimal)100;
      }

      return _input;
    }

    public string ToXml()
    {
      StringBuilder _sb;
      
      _sb = new StringBuilder();

      _sb.AppendLine(   "<WCP_MsgEndSession>");
      // TransactionId is written only when positive; LoadXml treats the tag as optional.
      if (this.TransactionId > 0)
      {
        _sb.AppendLine( "<TransactionId>"              + this.TransactionId.ToString() + "</TransactionId>");
      }
      _sb.AppendLine(   "<CardSessionId>"              + this.CardSessionId.ToString() + "</CardSessionId>");
      _sb.AppendLine(   "<CardBalance>"                + this.CardBalance.ToString() + "</CardBalance>");
      _sb.AppendLine(   "<Balance>");
      _sb.AppendLine( Balance.ToXml());
      _sb.AppendLine(   "</Balance>");
      // Written as 1 or 0; LoadXml takes any positive integer as true.
      _sb.AppendLine(   "<OnlyAddBalances>"            + (this.OnlyAddBalances ? "1" : "0") + "</OnlyAddBalances>");
      // The counter tags are written in the order LoadXml expects them: five required ones, then
      // the optional HandpaysAmountCents.
      if ( HasCounters )
      {
      _sb.AppendLine(   "<PlayedCount>"                + this.PlayedCount.ToString() + "</PlayedCount>");
      _sb.AppendLine(   "<PlayedCents>"                + this.PlayedCents.ToString() + "</PlayedCents>");
      _sb.AppendLine(   "<WonCount>"                   + this.WonCount.ToString() + "</WonCount>");
      _sb.AppendLine(   "<WonCents>"                   + this.WonCents.ToString() + "</WonCents>");
      _sb.AppendLine(   "<JackpotCents>"               + this.JackpotCents.ToString() + "</JackpotCents>");
      _sb.AppendLine(   "<HandpaysAmountCents>"        + this.HandpaysAmountCents.ToString() + "</HandpaysAmountCents>");
      }
      _sb.AppendLine(   "</WCP_MsgEndSession>");

      return _sb.ToString();
    }

    public void LoadXml(XmlReader Reader)
    {
      Int64 _transactionId;
      Int64 _played_count;
      Int64 _played_cents;
      Int64 _won_count;
      Int64 _won_cents;
      Int64 _jackpot_cents;

      if (Reader.Name != "WCP_MsgEndSession")
      {
        throw (new WCPPlayerRequestException(WCP_ResponseCodes.WCP_RC_MSG_FORMAT_ERROR, "Tag WCP_MsgEndSession not found in content area"));
      }

      // Moves off the start tag; if that lands on a nameless node such as whitespace (Name is ""),
      // it reads once more.
      if (!Reader.Read()) // Go Received content
      {
        throw (new WCPPlayerRequestException(WCP_ResponseCodes.WCP_RC_MSG_FORMAT_ERROR, "Tag WCP_MsgEndSession CardSessionId element missing"));
      }
      if (Reader.Name == "")
      {
        if (!Reader.Read()) // Go Received content
        {
          throw (new WCPPlayerRequestException(WCP_ResponseCodes.WCP_RC_MSG_FORMAT_ERROR, "Tag WCP_MsgEndSession CardSessionId element missing"));
        }
      }

      // TransactionId is optional, but if present it must parse, otherwise a format error is
      // thrown.
      if (Reader.Name == "TransactionId")
      {
        if (Reader.NodeType.Equals(XmlNodeType.Element))
        {
          if (!Int64.TryParse(XML.GetValue(Reader, "TransactionId"), out _transactionId))
          {
            throw (new WCPPlayerRequestException(WCP_ResponseCodes.WCP_RC_MSG_FORMAT_ERROR, "Tag WCP_MsgEndSession TransactionId: Can't parse value"));
          }

          this.TransactionId = _transactionId;
        }
      }

      // Int64.Parse throws its own FormatException here, not a WCPPlayerRequestException.
      this.CardSessionId = Int64.Parse(XML.GetValue(Reader, "CardSessionId"));
      this.CardBalance = Int64.Parse(XML.GetValue(Reader, "CardBalance"));

      // From this version (23-MAR-2009) WCP_MsgEndSession could includes the fields PlayedCount, PlayedCents, WonCount and WonCents.
      // PlayedCount, PlayedCents, WonCount and WonCents are optional.
      while (Reader.Name != "Balance" && Reader.Name != "PlayedCount" && Reader.Name != "WCP_MsgEndSession")
      {
        // Skips nodes until Balance, PlayedCount or the WCP_MsgEndSession end tag; running out of
        // input throws.
        if (!Reader.Read()) // Go Received content
        {
          throw (new WCPPlayerRequestException(WCP_ResponseCodes.WCP_RC_MSG_FORMAT_ERROR, "Tag WCP_MsgEndSession Balance or PlayedCount element missing"));
        }
      } // while

      // Balance is optional: if the scan stopped on PlayedCount or the end tag, Balance keeps its
      // earlier value.
      if (Reader.Name == "Balance")
      {
        Balance.LoadXml(Reader);
      }

      Int32 _tmp = 0;
      // A missing or unparsable value leaves _tmp at 0, so OnlyAddBalances becomes false.
      Int32.TryParse(XML.ReadTagValue(Reader, "OnlyAddBalances", true), out _tmp);
      this.OnlyAddBalances = (_tmp > 0);

      // Reset before parsing so that an incomplete counter set leaves every counter at zero.
      this.HasCounters = false;
      this.PlayedCount = 0;
      this.PlayedCents = 0;
      this.WonCount = 0;
      this.WonCents = 0;
      this.JackpotCents = 0;
      this.HandpaysAmountCents = 0;
      Int64 _handpays_amounts = 0; // avoids warning

      // Each of the five required counters must parse; on the first failure the method returns
      // with HasCounters false and nothing committed, so the counters are all-or-nothing.
      if (!Int64.TryParse(XML.GetValue(Reader, "PlayedCount", true), out _played_count))
      {
        return;
      }
      if (!Int64.TryParse(XML.GetValue(Reader, "PlayedCents", true), out _played_cents))
      {
        return;
      }
      if (!Int64.TryParse(XML.GetValue(Reader, "WonCount", true), out _won_count))
      {
        return;
      }
      if (!Int64.TryParse(XML.GetValue(Reader, "WonCents", true), out _won_cents))
      {
        return;
      }
      if (!Int64.TryParse(XML.GetValue(Reader, "JackpotCents", true), out _jackpot_cents))
      {
        return;
      }

      // HandpaysAmounts are optional!!
      while (Reader.Name != "HandpaysAmountCents")
      {
        // Scape from EndElement nodes
        if (Reader.NodeType.Equals(XmlNodeType.Element) || Reader.EOF)
        {
          break;
        }

        // Skips end tags and whitespace left after JackpotCents; stopping at any element or at EOF
        // leaves a following tag unread when HandpaysAmountCents is absent.
        Reader.Read();
      }
      // If HandpaysAmountCents is absent, handpays stay 0 and the counters are still accepted; if
      // it is present but unparsable, the whole counter set is discarded.
      if (Reader.Name == "HandpaysAmountCents")
      {
        if (Reader.NodeType.Equals(XmlNodeType.Element))
        {
          if (!Int64.TryParse(XML.GetValue(Reader, "HandpaysAmountCents", true), out _handpays_amounts))
          {
            return;
          }
        }
      }

      // Counters read correctly!!
      this.HasCounters = true;
      // Commit point: fields are assigned only after every read above succeeded.
      this.PlayedCount = _played_count;
      this.PlayedCents = _played_cents;
      this.WonCount = _won_count;
      this.WonCents = _won_cents;
      this.JackpotCents = _jackpot_cents;
      this.HandpaysAmountCents = _handpays_amounts;
    } // LoadXml
  }
}
