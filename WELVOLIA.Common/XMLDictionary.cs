//------------------------------------------------------------------------------
//
// MODULE :         XMLDictionary.cs
//
// DESCRIPTION :    Dictionary to XML conversion methods
//
//------------------------------------------------------------------------------

using System;
using System.IO;
using System.Xml;
using System.Xml.XPath;
using System.Xml.Serialization;
using System.Collections.Generic;

using WELVOLIA.Common;
using Bralavia.CommonExtended;

namespace WELVOLIA.Common
{
  /// <summary>
  /// Converts dictionaries to and from XML by copying them into SerializableDictionary, whose
  /// IXmlSerializable code writes and reads the item/key/value layout. The string methods throw on
  /// bad input instead of catching and returning a flag.
  /// </summary>
  public static class XMLDictionary
  {
    // PURPOSE: convert a dictionary to an xml string
    //          
    //  PARAMS:
    //      - INPUT: 
    //            - Dictionary
    //      - OUTPUT:
    //
    // RETURNS:     - String with XML
    // 
    //   NOTES:
    public static String DictionaryToXML<T1, T2>(Dictionary<T1, T2> Dictionary)
    {
      SerializableDictionary<T1, T2> _sdic;
      XmlSerializer _xs;

      // A null input throws when the converter enumerates it.
      _sdic = ConvertDictionaryToSerializable(Dictionary);
      _xs = new XmlSerializer(typeof(SerializableDictionary<T1, T2>));

      using (StringWriter _write = new StringWriter())
      {
        using (XmlTextWriter _xwr = new XmlTextWriter(_write))
        {
          _xwr.Formatting = Formatting.Indented;

          _xs.Serialize(_xwr, _sdic);
          // Flushing pushes buffered output into the StringWriter before its text is read.
          _xwr.Flush();
          return _write.ToString();
        }
      }
    } // DictionaryToXML

    // PURPOSE: convert an xml string to a dictionary
    //          
    //  PARAMS:
    //      - INPUT: 
    //            - XMLString
    //      - OUTPUT:
    //
    // RETURNS:     - dictionary
    //
    //   NOTES:
    public static Dictionary<T1, T2> XMLToDictionary<T1, T2>(String XMLString)
    {
      XmlNodeReader _written_document;
      XmlSerializer _xml_serializer;
      XmlDocument xmlDocument;
      SerializableDictionary<T1, T2> result;
      _written_document = null;
      // Create a new serializer.
      _xml_serializer = new XmlSerializer(typeof(SerializableDictionary<T1, T2>));

      // Create a new XmlDocument object.
      xmlDocument = new XmlDocument();
      // Without a resolver, loading never fetches external resources such as DTDs or entities
      // named in the input.
      xmlDocument.XmlResolver = null;

      // Load data into the XML document from the string.
      xmlDocument.LoadXml(XMLString);

      // Create a new XmlNodeReader object that contains the root node of the 
      // document.
      _written_document = new XmlNodeReader(xmlDocument.DocumentElement);
      // The root element must be the XmlRoot name "dictionary", or Deserialize throws
      // InvalidOperationException. Malformed text has already thrown XmlException in LoadXml.
      result = (SerializableDictionary<T1, T2>)_xml_serializer.Deserialize(_written_document);

      return ConvertSerializableDictionaryToDictionary(result);
    } // XMLToDictionary

    // PURPOSE: convert a sorted dictionary to an xml string
    //          
    //  PARAMS:
    //      - INPUT: 
    //            - FillAmount
    //      - OUTPUT:
    //
    // RETURNS:     - String with XML
    // 
    //   NOTES:
    public static String SortedDictionaryToXML(SortedDictionary<CurrencyIsoType, Decimal> FillAmount)
    {
      SerializableDictionary<CurrencyIsoType, Decimal> _sdic;
      XmlSerializer _xs;

      // Entries are copied in the sorted dictionary's comparer order.
      _sdic = ConvertSortedDictionaryToSerializable(FillAmount);
      _xs = new XmlSerializer(typeof(SerializableDictionary<CurrencyIsoType, Decimal>));

      using (StringWriter _write = new StringWriter())
      {
        using (XmlTextWriter _xwr = new XmlTextWriter(_write))
        {
          _xwr.Formatting = Formatting.Indented;

          _xs.Serialize(_xwr, _sdic);
          _xwr.Flush();
          return _write.ToString();
        }
      }
    } // SortedDictionaryToXML

    // PURPOSE: convert an xml string to a sorted dictionary
    //          
    //  PARAMS:
    //      - INPUT: 
    //            - XMLString
    //      - OUTPUT:
    //
    // RETURNS:     - sorted dictionary
    //
    //   NOTES:
    public static SortedDictionary<CurrencyIsoType, Decimal> XMLToSortedDictionary(String XMLString)
    {
      XmlNodeReader _written_document = null;
      XmlSerializer _xml_serializer;
      XmlDocument xmlDocument;
      SerializableDictionary<CurrencyIsoType, Decimal> result;

      // Create a new serializer.
      _xml_serializer = new XmlSerializer(typeof(SerializableDictionary<CurrencyIsoType, Decimal>));

      // Create a new XmlDocument object.
      xmlDocument = new XmlDocument();
      xmlDocument.XmlResolver = null;

      // Load data into the XML document from the string.
      xmlDocument.LoadXml(XMLString);

      // Create a new XmlNodeReader object that contains the root node of the 
      // document.
      _written_document = new XmlNodeReader(xmlDocument.DocumentElement);
      result = (SerializableDictionary<CurrencyIsoType, Decimal>)_xml_serializer.Deserialize(_written_document);

      return ConvertSerializableDictionaryToSorted(result);
    } // XMLToSortedDictionary

    private static SerializableDictionary<CurrencyIsoType, Decimal> ConvertSortedDictionaryToSerializable(SortedDictionary<CurrencyIsoType, Decimal> SortedDictionary)
    {
      SerializableDictionary<CurrencyIsoType, Decimal> _sdic;

      _sdic = new SerializableDictionary<CurrencyIsoType, Decimal>();

      foreach (KeyValuePair<CurrencyIsoType, Decimal> _dicvalue in SortedDictionary)
      {
        _sdic.Add(_dicvalue.Key, _dicvalue.Value);
      }

      return _sdic;
    } // ConvertSortedDictionaryToSerializable

    private static SortedDictionary<CurrencyIsoType, Decimal> ConvertSerializableDictionaryToSorted(SerializableDictionary<CurrencyIsoType, Decimal> SerializableDictionary)
    {
      SortedDictionary<CurrencyIsoType, Decimal> _sdic;

      // The result's ordering comes from CurrencyIsoType.SortComparer, not from the element order
      // in the XML.
      _sdic = new SortedDictionary<CurrencyIsoType, Decimal>(new CurrencyIsoType.SortComparer());

      foreach (KeyValuePair<CurrencyIsoType, Decimal> _dicvalue in SerializableDictionary)
      {
        _sdic.Add(_dicvalue.Key, _dicvalue.Value);
      }

      return _sdic;
    } // ConvertSerializableDictionaryToSorted
	
    private static SerializableDictionary<T1, T2> ConvertDictionaryToSerializable<T1, T2>(Dictionary<T1, T2> Dictionary)
    {

      SerializableDictionary<T1, T2> _sdic;

      _sdic = new SerializableDictionary<T1, T2>();

      foreach (KeyValuePair<T1, T2> _dicvalue in Dictionary)
      {
        _sdic.Add(_dicvalue.Key, _dicvalue.Value);
      }

      return _sdic;
    } // ConvertDictionaryToSerializable

    private static Dictionary<T1, T2> ConvertSerializableDictionaryToDictionary<T1, T2>(SerializableDictionary<T1, T2> SerializableDictionary)
    {
      Dictionary<T1, T2> _sdic;

      _sdic = new Dictionary<T1, T2>();

      foreach (KeyValuePair<T1, T2> _dicvalue in SerializableDictionary)
      {
        _sdic.Add(_dicvalue.Key, _dicvalue.Value);
      }

      return _sdic;
    } // ConvertSerializableDictionaryToDictionary

  } // XMLDictionary

  /// <summary>
  /// Dictionary types are not handled by XmlSerializer directly, so this subclass supplies its own
  /// format through IXmlSerializable. XmlRoot names the outer element that XmlSerializer writes
  /// around WriteXml's output.
  /// </summary>
  [XmlRoot("dictionary")]
  public class SerializableDictionary<TKey, TValue>
      : Dictionary<TKey, TValue>, IXmlSerializable
  {
    public System.Xml.Schema.XmlSchema GetSchema()
    {
      // No schema is supplied; serialization relies only on ReadXml and WriteXml.
      return null;
    }

    public void ReadXml(XmlReader reader)
    {

      XmlSerializer keySerializer;
      XmlSerializer valueSerializer;
      bool wasEmpty;
      TKey _key;
      TValue _value;

      // Both serializers are built once per call and reused for every item.
      keySerializer = new XmlSerializer(typeof(TKey));
      valueSerializer = new XmlSerializer(typeof(TValue));

      // Emptiness must be read before Read moves past the start tag. An empty <dictionary/> has no
      // end tag, so the method returns without calling ReadEndElement.
      wasEmpty = reader.IsEmptyElement;
      reader.Read();

      if (wasEmpty)
        return;

      while (reader.NodeType != System.Xml.XmlNodeType.EndElement)
      {
        reader.ReadStartElement("item");

        reader.ReadStartElement("key");
        // The key serializer reads its own element nested inside <key>, for example <int>5</int>
        // when TKey is int.
        _key = (TKey)keySerializer.Deserialize(reader);
        reader.ReadEndElement();

        reader.ReadStartElement("value");
        _value = (TValue)valueSerializer.Deserialize(reader);
        reader.ReadEndElement();

        // A key that appears twice in the XML makes Add throw ArgumentException, so duplicate
        // input never deserializes.
        this.Add(_key, _value);

        reader.ReadEndElement();
        // MoveToContent skips the whitespace that indented output leaves between items. The loop
        // test therefore sees either the next <item> or the closing tag.
        reader.MoveToContent();
      }
      // Consumes </dictionary>, leaving the reader after this element as XmlSerializer expects.
      reader.ReadEndElement();
    }

    /// <summary>
    /// Writes no root element itself. For an entry 5 → "a" with int keys and string values, it
    /// emits
    /// &lt;item&gt;&lt;key&gt;&lt;int&gt;5&lt;/int&gt;&lt;/key&gt;&lt;value&gt;&lt;string&gt;a&lt;/string&gt;&lt;/value&gt;&lt;/item&gt;,
    /// which ReadXml reads back in the same order.
    /// </summary>
    public void WriteXml(XmlWriter writer)
    {
      XmlSerializer keySerializer;
      XmlSerializer valueSerializer;
      TValue _value;
     
      keySerializer = new XmlSerializer(typeof(TKey));
      valueSerializer = new XmlSerializer(typeof(TValue));
  
      foreach (TKey key in this.Keys)
      {
        writer.WriteStartElement("item");

        writer.WriteStartElement("key");
        keySerializer.Serialize(writer, key);
        writer.WriteEndElement();

        writer.WriteStartElement("value");
        _value = this[key];
        valueSerializer.Serialize(writer, _value);
        writer.WriteEndElement();

        writer.WriteEndElement();
      }
    }
  } //SerializableDictionary 
}
