/*
 * Holds one awarded site jackpot and converts it to and from XML with a fixed layout: a
 * SiteJackpotAwarded root containing Jackpot, Winner and Parameters sections. ToXml writes that
 * layout by building strings, and LoadXml reads the same element names back through XML.GetValue,
 * so the names must match in both methods. Both methods log exceptions and swallow them: ToXml
 * then returns an empty string, and LoadXml leaves unchanged the fields it had not yet reached.
 */
using System;
using System.Text;
using System.Security.Cryptography;
using System.Xml;
using Bralavia.Logger;

namespace WELVOLIA.Common
{
  public class SiteJackpotAwarded
  {
    #region Attributes

    public Int64 JackpotId;
    public String JackpotLevelName = "";
    public DateTime JackpotDatetime;
    public Int32 JackpotLevelId;
    public Int64 JackpotAmountCents;
    public String JackpotMachineName = "";

    public String WinnerTrackData = "";
    public String WinnerHolderName = "";

    public Int16 ParametersShowOnlyToWinner;
    public Int32 ParametersWinnerShowTimeSeconds;
    public Int32 ParametersNoWinnerShowTimeSeconds;

    #endregion Attributes

    public String ToXml()
    {
      StringBuilder _sb;

      try
      {
        _sb = new StringBuilder();
        _sb.AppendLine("<SiteJackpotAwarded>");

        _sb.AppendLine("<Jackpot>");
        _sb.AppendLine("<Id>" + JackpotId.ToString() + "</Id>");
        // The date is written as yyyy-MM-ddTHH:mm:ss with a ±hh:mm offset, which LoadXml reads
        // back with DateTime.TryParse.
        _sb.AppendLine("<Datetime>" + XML.XmlDateTimeString(JackpotDatetime) + "</Datetime>");
        _sb.AppendLine("<LevelId>" + JackpotLevelId.ToString() + "</LevelId>");
        // Text fields are escaped, so values holding '<' or '&' still give XML that parses back.
        _sb.AppendLine("<LevelName>" + System.Security.SecurityElement.Escape(JackpotLevelName) + "</LevelName>");
        _sb.AppendLine("<AmountCents>" + JackpotAmountCents.ToString() + "</AmountCents>");
        _sb.AppendLine("<MachineName>" + System.Security.SecurityElement.Escape(JackpotMachineName) + "</MachineName>");
        _sb.AppendLine("</Jackpot>");

        _sb.AppendLine("<Winner>");
        _sb.AppendLine("<Trackdata>" + System.Security.SecurityElement.Escape(WinnerTrackData) + "</Trackdata>");
        _sb.AppendLine("<HolderName>" + System.Security.SecurityElement.Escape(WinnerHolderName) + "</HolderName>");
        _sb.AppendLine("</Winner>");

        _sb.AppendLine("<Parameters>");
        _sb.AppendLine("<ShowOnlyToWinner>" + ParametersShowOnlyToWinner.ToString() + "</ShowOnlyToWinner>");
        _sb.AppendLine("<WinnerShowTimeSeconds>" + ParametersWinnerShowTimeSeconds.ToString() + "</WinnerShowTimeSeconds>");
        _sb.AppendLine("<NoWinnerShowTimeSeconds>" + ParametersNoWinnerShowTimeSeconds.ToString() + "</NoWinnerShowTimeSeconds>");
        _sb.AppendLine("</Parameters>");

        _sb.AppendLine("</SiteJackpotAwarded> ");
        return _sb.ToString();
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
        return String.Empty;
      }
    } // ToXml

    public void LoadXml(String XmlData)
    {
      XmlDocument _xml_document;
      XmlNode _section;

      _xml_document = new XmlDocument();
      // With no resolver set, external resources named in the input are not fetched.
      _xml_document.XmlResolver = null;
      try
      {
        // Fields are assigned in order. If a step throws, the earlier fields already hold the new
        // values and the later ones keep their old values.
        _xml_document.LoadXml(XmlData);

        // If a section is missing, the node is null and the GetValue call that follows throws,
        // which ends loading.
        _section = _xml_document.SelectSingleNode("SiteJackpotAwarded/Jackpot");
        // An absent element gives "", which makes Int64.Parse throw.
        JackpotId = Int64.Parse(XML.GetValue(_section, "Id"));
        // An unparsable date does not throw and leaves DateTime.MinValue.
        DateTime.TryParse(XML.GetValue(_section, "Datetime"), out JackpotDatetime);
        JackpotLevelId = Int32.Parse(XML.GetValue(_section, "LevelId"));
        // GetValue returns InnerXml, so text that ToXml escaped, such as "&amp;", comes back in
        // its escaped form.
        JackpotLevelName = XML.GetValue(_section, "LevelName");
        JackpotAmountCents = Int64.Parse(XML.GetValue(_section, "AmountCents"));
        JackpotMachineName = XML.GetValue(_section, "MachineName");

        _section = _xml_document.SelectSingleNode("SiteJackpotAwarded/Winner");
        WinnerTrackData = XML.GetValue(_section, "Trackdata");
        WinnerHolderName = XML.GetValue(_section, "HolderName");

        _section = _xml_document.SelectSingleNode("SiteJackpotAwarded/Parameters");
        // ShowOnlyToWinner must fit in Int16; a larger number throws OverflowException and stops
        // loading.
        ParametersShowOnlyToWinner = Int16.Parse(XML.GetValue(_section, "ShowOnlyToWinner"));
        ParametersWinnerShowTimeSeconds = Int32.Parse(XML.GetValue(_section, "WinnerShowTimeSeconds"));
        ParametersNoWinnerShowTimeSeconds = Int32.Parse(XML.GetValue(_section, "NoWinnerShowTimeSeconds"));
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }
    } // LoadXml

  } // SiteJackpotAwarded
}
