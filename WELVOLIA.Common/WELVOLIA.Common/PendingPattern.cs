using System;
using System.Text;
using System.Xml;

namespace WELVOLIA.Common
{
  // A pattern that has started on one element (terminal, account, user): the alarm codes still
  // awaited and the values (alarm ids) already met. Patterns keeps the open ones keyed by Key and
  // saves them as XML in PATTERNS_INFORMATION, so it is a plain serializable class.
  public class PendingPattern
  {
    public Int64 pattern_id;
    public Int32 alarm_code;
    public String alarm_name;
    public String alarm_description;
    public Int32 alarm_severity;
    public Int32 pattern_type;
    public Int64[] pattern_elements;
    public Int64[] element_values;
    public Int64 element_identifier;
    public String element_identifier_name;
    public DateTime creation_time;
    public DateTime first_element_time;
    public DateTime last_element_time;
    public Int64 temp_alarm_id;
    public Int64 alarm_id;
    public Boolean alarm_mailing_enabled;
    public String alarm_mailing_address;
    public String alarm_mailing_subject;
    public String alarm_mailing_body;

    // A Patterns.PATTERN_STATE.
    public Int32 State { get; set; }

    public String Key { get; set; }

    // The key of a pattern started on one element by one value: "pattern-element-value".
    public void CreateKey(Int64 PatternId, Int64 Identifier, Int64 CodeValue)
    {
      Key = PatternId.ToString() + "-" + Identifier.ToString() + "-" + CodeValue.ToString();
    } // CreateKey

    // The awaited codes with the values met, as saved in HISTORICAL_GENERATED_PATTERNS:
    // "<Pattern><Element><Id>code</Id><Value>value</Value></Element>...</Pattern>".
    public String ElementValuesToXML()
    {
      StringBuilder _xml;
      XmlWriterSettings _settings;
      Int32 _idx;

      _xml = new StringBuilder();
      _settings = new XmlWriterSettings();
      _settings.OmitXmlDeclaration = true;

      using (XmlWriter _writer = XmlWriter.Create(_xml, _settings))
      {
        _writer.WriteStartElement("Pattern");
        for (_idx = 0; pattern_elements != null && _idx < pattern_elements.Length; _idx++)
        {
          _writer.WriteStartElement("Element");
          _writer.WriteElementString("Id", pattern_elements[_idx].ToString());
          if (element_values != null && _idx < element_values.Length)
          {
            _writer.WriteElementString("Value", element_values[_idx].ToString());
          }
          _writer.WriteEndElement();
        }
        _writer.WriteEndElement();
      }

      return _xml.ToString();
    } // ElementValuesToXML
  } // PendingPattern
}
