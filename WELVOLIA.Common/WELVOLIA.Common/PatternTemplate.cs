using System;
using System.Collections.Generic;
using System.Data;
using System.Xml;
using Bralavia.Constants.Legacy;

namespace WELVOLIA.Common
{
  // One active pattern of the PATTERNS table, as Patterns reads it: the alarm codes it waits for
  // (PT_PATTERN, "<Pattern><Element><Id>code</Id></Element>...</Pattern>"), the alarm it raises, its
  // time window and terminals.
  public class PatternTemplate
  {
    public Int64 pattern_id;
    public String pattern_name;
    public Int64[] pattern_elements;
    public Int32 alarm_code;
    public String alarm_name;
    public String alarm_description;
    public AlarmSeverity alarm_severity;
    public Patterns.PATTERN_TYPE pattern_type;
    public Int32 life_time;
    public Int32 time_from;
    public Int32 time_to;
    public Int32 terminal_list_type;
    public DataTable terminal_list;
    public Boolean mailing_enabled;
    public String mailing_address;
    public String mailing_subject;

    // The element codes of a PT_PATTERN XML, in order; an element without a numeric Id is skipped.
    public Int64[] toArray(String PatternXml)
    {
      XmlDocument _doc;
      List<Int64> _elements;
      Int64 _code;

      _elements = new List<Int64>();
      _doc = new XmlDocument();
      _doc.XmlResolver = null;
      _doc.LoadXml(PatternXml);

      foreach (XmlNode _id in _doc.SelectNodes("/Pattern/Element/Id"))
      {
        if (Int64.TryParse(_id.InnerText.Trim(), out _code))
        {
          _elements.Add(_code);
        }
      }

      return _elements.ToArray();
    } // toArray
  } // PatternTemplate
}
