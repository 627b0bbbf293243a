using System;
using System.Text;
using System.Xml;
using System.Threading;
using Bralavia.Logger;

namespace WELVOLIA.Common
{
  public static class XML
  {
    #region "Common Functions to parse an XML document"

    // PURPOSE: With the given value get de double beetween the current culture info
    //
    //  PARAMS:
    //      - INPUT:
    //          - number
    //
    // RETURNS:
    //      - number with the correct culture
    //
    public static double ParseDouble(string number)
    {
      // For Micro we will replace the decimal separator with the one corresponding 
      // to the culture info
      number = number.Replace(".", System.Threading.Thread.CurrentThread.CurrentCulture.NumberFormat.NumberDecimalSeparator);

      return double.Parse(number);
    } /* ParseDouble */


    //------------------------------------------------------------------------------
    // PURPOSE: Converts a double number into the format used in Bralavia XML files.
    //          Bralavia always uses '.' (dot) as a decimal point.
    //
    //  PARAMS:
    //      - INPUT:
    //         - number: Number to convert
    //
    // RETURNS:
    //    - Converted number as a string
    //
    public static string DoubleToXmlValue(double number)
    {
      string aux;

      // Always two decimals, for example 3.456 becomes "3.46"; the culture separator is then
      // replaced by '.'.
      aux = number.ToString("0.00");
      aux = aux.Replace(Thread.CurrentThread.CurrentCulture.NumberFormat.NumberDecimalSeparator, ".");

      return aux;
    } // DoubleToXmlValue

    //------------------------------------------------------------------------------
    // PURPOSE: Removes non printable characters from attribute values of XML documents. e.g. "\n\r\t".
    //
    //  PARAMS:
    //      - INPUT:
    //         - AttributeValue: String originally equal to a value of an attribute of an XML tag.
    //
    // RETURNS:
    //    - String with control characters replaced by spaces
    //
    public static string CleanStringAttributeValue(string AttributeValue)
    {
      char _c;
      StringBuilder _sb;

      _sb = new StringBuilder(AttributeValue.Length);

      foreach (char c in AttributeValue)
      {
        _c = c;

        // Each control character becomes one space, so the length never changes.
        if (!char.IsControl(_c))
        {
          _sb.Append(_c);
        }
        else
        {
          _sb.Append(' ');
        }
      } // foreach

      return _sb.ToString();
    } // CleanStringAttributeValue

    public static string StringToXmlValue(string Value)
    {

      if (String.IsNullOrEmpty(Value))
      {
        return "";
      }

      // Removes non printable characters from attribute values of XML documents. e.g. "\n\r\t".
      return CleanStringAttributeValue(Value).Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;").Replace("\"", "&quot;").Replace("'", "&apos;");
    }

    public static Boolean TryParse(String Xml)
    {
      XmlDocument _xml;
      Boolean _is_valid;

      _is_valid = false;
      try
      {
        _xml = new XmlDocument();
        // A null XmlResolver keeps external entities from being resolved during validation.
        _xml.XmlResolver = null;
        _xml.LoadXml(Xml);
        _is_valid = true;
      }
      catch (Exception e)
      {
        Log.Exception(e);
      }

      return _is_valid;
    }

    public static XmlNode AppendChild(XmlNode Node, String Name, String Value)
    {
      XmlNode _n;

      // The element is created with no namespace.
      _n = Node.OwnerDocument.CreateNode(System.Xml.XmlNodeType.Element, Name, "");
      _n.InnerText = Value;
      Node.AppendChild(_n);

      return _n;
    }

    public static XmlNode InsertBefore(XmlNode Node, XmlNode RefChild, String Name, String Value)
    {
      XmlNode _n;

      _n = Node.OwnerDocument.CreateNode(System.Xml.XmlNodeType.Element, Name, "");
      _n.InnerText = Value;
      Node.InsertBefore(_n, RefChild);

      return _n;
    }

    public static String GetValue(XmlNode Node, String Name)
    {
      XmlNode _node_without_namespaces;

      _node_without_namespaces = Node.SelectSingleNode(Name);
      if (_node_without_namespaces != null)
      {
        // Returns InnerXml, so child markup and entities come back unchanged, for example "&amp;"
        // stays as it is.
        return _node_without_namespaces.InnerXml;
      }

      return "";
    }

    public static String GetValue(String XmlDoc, string FieldName)
    {
      XmlDocument _xml;
      XmlNode _node;

      try
      {
        _xml = new XmlDocument();
        _xml.XmlResolver = null;
        _xml.LoadXml(XmlDoc);
        _node = _xml.SelectSingleNode(FieldName);

        if (_node == null)
        {
          return "";

        }
        return _node.InnerXml;
      }
      catch (Exception ex)
      {
        Log.Exception(ex);
        return "";
      }
    }

    public static String GetValue(XmlReader XmlReader, String FieldName, Boolean IsOptional)
    {
      return GetValue(XmlReader, FieldName, IsOptional, false);
    }

    public static String ReadTagValue(XmlReader XmlReader, String FieldName, Boolean IsOptional)
    {
      return GetValue(XmlReader, FieldName, IsOptional, true);
    }

    public static String ReadTagValue(XmlReader XmlReader, String FieldName)
    {
      return ReadTagValue(XmlReader, FieldName, false);
    }

    public static String GetValue(XmlReader XmlReader, String FieldName, Boolean IsOptional, bool ReadEndTag)
    {
      String _returned;
      _returned = "";
      try
      {
        // Moves forward only; a field that lies before the reader's current position is never
        // found.
        while (XmlReader.Name != FieldName || XmlReader.NodeType != System.Xml.XmlNodeType.Element)
        {
          if (XmlReader.Read() == false)
          {
            if (IsOptional == false)
            {
              // A missing mandatory field throws, but the catch below logs it and returns "", so
              // callers cannot tell it from an empty value.
              throw new System.SystemException("Node not found -> FieldName: " + FieldName.ToString());
            }
            else
            {
              return _returned;
            }
          }
        }

        // Steps onto the text node; an empty element gives "" and leaves the reader on the end tag
        // or the next node.
        XmlReader.Read();
        if (XmlReader.HasValue == true)
        {
          _returned = XmlReader.Value;
          if (ReadEndTag)
          {
            // With ReadEndTag the reader is moved past the text onto the closing tag.
            XmlReader.Read();
          }
        }

        return _returned;
      }
      catch (Exception e)
      {
        Log.Warning("GetValue Node not found -> FieldName: " + FieldName.ToString());
        Log.Exception(e);

        return "";
      }
    } /* GetValue */

    public static String GetValue(XmlReader XmlReader, String FieldName)
    {
      return GetValue(XmlReader, FieldName, false);
    } /* GetValue */

    public static Int64 GetAsInt64(XmlReader XmlReader, String FieldName)
    {
      Int64 _result;
      String _value;

      _result = 0;

      // An empty or missing field gives 0; text that is not a number still makes Parse throw.
      if ((_value = GetValue(XmlReader, FieldName)) != "")
      {
        _result = Int64.Parse(_value);
      }

      return _result;
    } // GetAsInt64

    public static Int32 GetAsInt32(XmlReader XmlReader, String FieldName)
    {
      Int32 _result;
      String _value;

      _result = 0;

      if ((_value = GetValue(XmlReader, FieldName)) != "")
      {
        _result = Int32.Parse(_value);
      }

      return _result;
    } // GetAsInt32

    public static DateTime GetAsDateTime(XmlReader XmlReader, String FieldName)
    {
      String _value;

      _value = GetValue(XmlReader, FieldName);

      return DateTimeFromXmlDateTimeString(_value);
    } // GetAsDateTime

    public static DateTime GetAsDate(XmlReader XmlReader, String FieldName)
    {
      String _value;
      DateTime _formated_time;

      _value = GetValue(XmlReader, FieldName);

      // Needs at least 10 characters (yyyy-MM-dd); a shorter value makes Substring throw.
      _formated_time = DateTime.Parse(_value.Substring(0, 10));

      if (_formated_time.Year >= DateTime.MaxValue.Year)
        return DateTime.MaxValue;

      if (_formated_time.Year <= DateTime.MinValue.Year)
        return DateTime.MinValue;

      return _formated_time;

    } // GetAsDate

    //------------------------------------------------------------------------------
    // PURPOSE: Converts string into DateTime. It handles out of range years in the input.
    // PARAMS:
    //      - INPUT:
    //          - string Value: XmlDateTimeString to be converted into DateTime.
    //
    // RETURNS:
    //      - DateTime object that results from string to DateTime mapping.
    // NOTES:
    //      - It has been added to avoid importing incorrect input.
    public static DateTime DateTimeFromXmlDateTimeString(string Value)
    {
      int _year;
      int _year_separator_index;

      if (!String.IsNullOrEmpty(Value))
      {
        // Out-of-range years are clamped before parsing, for example "9999-12-31T..." gives
        // MaxValue and "0001-..." gives MinValue.
        _year_separator_index = Value.IndexOf("-");

        // Check if Value has Year-Month-Day-Separator
        if ((_year_separator_index >= 0) && int.TryParse(Value.Substring(0, _year_separator_index), out _year))
        {
          if (_year >= DateTime.MaxValue.Year)
          {
            return DateTime.MaxValue;
          }

          if (_year <= DateTime.MinValue.Year)
          {
            return DateTime.MinValue;
          }
        }
      }

      // An empty or null value reaches DateTime.Parse and throws.
      return DateTime.Parse(Value);
    }

    //------------------------------------------------------------------------------
    // PURPOSE: Gets value of an attribute inside of a node.
    //
    //  PARAMS:
    //      - INPUT:
    //         - Node: Node into parse.
    //         - AtributeName: Name of attribute to seek.
    //
    // RETURNS:
    //    - Value of the searched attribute or empty string if attribute name is not found.
    //
    public static String GetAttributeValue(XmlNode Node, String AtributeName)
    {
      string _value;
      XmlNode _node_attribute;

      _value = "";

      // Throws when Node is not an element, because Attributes is then null.
      _node_attribute = Node.Attributes.GetNamedItem(AtributeName);
      if (_node_attribute != null)
      {
        _value = _node_attribute.InnerText;
      }

      return _value;
    }

    //------------------------------------------------------------------------------
    // PURPOSE: Converts a DateTime into the string format used in Bralavia XML files.
    // PARAMS:
    //      - INPUT:
    //         - DateTime: Date to convert.
    //
    public static String XmlDateTimeString(DateTime DateTime)
    {
      DateTime _utc_time;
      TimeSpan _utc_offset;
      string _value;

      _utc_time = DateTime.ToUniversalTime();
      // The local-minus-UTC offset; a value whose Kind is Utc gives +00:00.
      _utc_offset = DateTime.Subtract(_utc_time);

      // <YYYY-MM-DDTHH:mm:ss±hh:mm>
      _value = DateTime.ToString("yyyy") + "-";
      _value += DateTime.ToString("MM") + "-";
      _value += DateTime.ToString("dd") + "T";

      _value += DateTime.ToString("HH") + ":";
      _value += DateTime.ToString("mm") + ":";
      _value += DateTime.ToString("ss");

      // Non-negative offsets get an explicit "+", negative offsets a "-".
      if (_utc_offset.TotalMinutes >= 0)
      {
        _value += "+";
      }
      else
      {
        _value += "-";
      }

      _value += Math.Abs(_utc_offset.Hours).ToString("00") + ":";
      // Hours and minutes are written as absolute values after the sign, for example -03:30.
      _value += Math.Abs(_utc_offset.Minutes).ToString("00");

      return _value;
    }

    /// <summary>
    /// Date only, without offset; the value's Kind is ignored.
    /// </summary>
    public static String XmlDateString(DateTime DateTime)
    {
      string _value;

      // <YYYY-MM-DD>
      _value = DateTime.ToString("yyyy") + "-";
      _value += DateTime.ToString("MM") + "-";
      _value += DateTime.ToString("dd");

      return _value;
    }
    #endregion

  } // class XML
} // namespace
