/*
 * Converts dictionaries to indented XML text and back through XmlSerializer and
 * SerializableDictionary, a Dictionary subclass that writes itself as item/key/value elements
 * under a "dictionary" root. One generic pair handles Dictionary<T1, T2>. A second pair handles
 * SortedDictionary<CurrencyIsoType, Decimal>, and its read side rebuilds the ordering with
 * CurrencyIsoType.SortComparer. The public methods copy entries into a SerializableDictionary
 * before serializing and out of one after deserializing. Parsing goes through an XmlDocument whose
 * XmlResolver is null, so no external resources are fetched while loading.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Collections.Concurrent;

namespace WELVOLIA.Common
{
  public static class XMLDictionary
  {
    #region public methods
    /// <summary>
    /// Converts a C# Dictionary to an XML String thats serialized
    /// </summary>
    /// <typeparam name="T1"></typeparam>
    /// <typeparam name="T2"></typeparam>
    /// <param name="Dictionary"></param>
    /// <returns></returns>
    public static String DictionaryToXML<T1, T2>(Dictionary<T1, T2> Dictionary)
    {
        SerializableDictionary<T1, T2> _serialiable_Dictionary;
        XmlSerializer _xml_serializer;
        String _xml_serialized_string;

        // A null Dictionary throws in the copy loop; nothing here catches it.
        _serialiable_Dictionary = ConvertDictionaryToSerializable(Dictionary);

        // The serializer sees the IXmlSerializable type, so the element layout comes from
        // SerializableDictionary.WriteXml, not from default reflection.
        _xml_serializer = new XmlSerializer(typeof(SerializableDictionary<T1, T2>));

        _xml_serialized_string = "";

        using (StringWriter _string_writer = new StringWriter())
        using (XmlTextWriter _xml_writer = new XmlTextWriter(_string_writer))
        {
            // Indented output is only for readability; ReadXml skips the whitespace between
            // elements.
            _xml_writer.Formatting = Formatting.Indented;
            _xml_serializer.Serialize(_xml_writer, _serialiable_Dictionary);
            _xml_writer.Flush();
            _xml_serialized_string = _string_writer.ToString();
        }

        return _xml_serialized_string;
    }

    /// <summary>
    /// Converts an XML String to a C# Dictionary
    /// </summary>
    /// <typeparam name="T1"></typeparam>
    /// <typeparam name="T2"></typeparam>
    /// <param name="XMLString"></param>
    /// <returns></returns>
    public static Dictionary<T1, T2> XMLToDictionary<T1, T2>(String XMLString)
    {
      XmlNodeReader _xml_reader = null;

      XmlSerializer _xml_serializer = new XmlSerializer(typeof(SerializableDictionary<T1, T2>));

      XmlDocument _xml_document = new XmlDocument();
      _xml_document.XmlResolver = null;
      // Malformed text makes LoadXml throw XmlException to the caller.
      _xml_document.LoadXml(XMLString);

      // Reading starts at the root element, which is expected to be the "dictionary" element that
      // DictionaryToXML writes.
      _xml_reader = new XmlNodeReader(_xml_document.DocumentElement);

      // A key repeated in the XML makes Add throw inside ReadXml, so the whole call fails instead
      // of keeping one value.
      return ConvertSerializableDictionaryToDictionary((SerializableDictionary<T1, T2>)_xml_serializer.Deserialize(_xml_reader));
    }

    /// <summary>
    /// Converts a CurrencyIsoType-amount C# Sorted Dictionary to an XML string that's serialized
    /// </summary>
    /// <param name="FillAmount"></param>
    /// <returns></returns>
    public static String SortedDictionaryToXML(SortedDictionary<CurrencyIsoType, Decimal> FillAmount)
    {
      SerializableDictionary<CurrencyIsoType, Decimal> _serialiable_Dictionary;
      XmlSerializer _xml_serializer;
      String _xml_serialized_string;

      // Convert the SortedDictionary to a serializable one
      _serialiable_Dictionary = ConvertSortedDictionaryToSerializable(FillAmount);

      // The XML layout matches DictionaryToXML, so either reader can parse text produced for these
      // key and value types.
      _xml_serializer = new XmlSerializer(typeof(SerializableDictionary<CurrencyIsoType, Decimal>));

      _xml_serialized_string = "";

      using (StringWriter _string_writer = new StringWriter())
      using (XmlTextWriter _xml_writer = new XmlTextWriter(_string_writer))
      {
        _xml_writer.Formatting = Formatting.Indented;
        _xml_serializer.Serialize(_xml_writer, _serialiable_Dictionary);
        _xml_writer.Flush();
        _xml_serialized_string = _string_writer.ToString();
      }

      return _xml_serialized_string;
    }

    /// <summary>
    /// Converts an XML String to a C# SortedDictionary of CurrencyIso-Amounts
    /// </summary>
    /// <param name="XMLString"></param>
    /// <returns></returns>
    public static SortedDictionary<CurrencyIsoType, Decimal> XMLToSortedDictionary(String XMLString)
    {
      XmlNodeReader _xml_reader = null;

      XmlSerializer _xml_serializer = new XmlSerializer(typeof(SerializableDictionary<CurrencyIsoType, Decimal>));

      XmlDocument _xml_document = new XmlDocument();
      _xml_document.XmlResolver = null;
      _xml_document.LoadXml(XMLString);

      _xml_reader = new XmlNodeReader(_xml_document.DocumentElement);

      // The result is ordered by CurrencyIsoType.SortComparer, not by the order of elements in the
      // XML.
      return ConvertSerializableDictionaryToSorted((SerializableDictionary<CurrencyIsoType, Decimal>)_xml_serializer.Deserialize(_xml_reader));
    }
    #endregion

    #region Private methods
    /// <summary>
    /// Converts a sorted dictionary of CurrencyIsoType-amounts into a serializable object
    /// </summary>
    /// <param name="SortedDictionary"></param>
    /// <returns></returns>
    private static SerializableDictionary<CurrencyIsoType, Decimal> ConvertSortedDictionaryToSerializable(SortedDictionary<CurrencyIsoType, Decimal> SortedDictionary)
    {
      SerializableDictionary<CurrencyIsoType, Decimal> _serializable_dictionary;

      _serializable_dictionary = new SerializableDictionary<CurrencyIsoType, Decimal>();

      // Enumerating a SortedDictionary yields keys in its comparer's order.
      foreach (KeyValuePair<CurrencyIsoType, Decimal> _pair in SortedDictionary)
      {
        _serializable_dictionary.Add(_pair.Key, _pair.Value);
      }

      return _serializable_dictionary;
    } // ConvertSortedDictionaryToSerializable

    /// <summary>
    /// Converts a serializable CurrencyIsoType-amount dictionary into a correctly sorted C#SortedDictionary of Isotypes-amounts
    /// </summary>
    /// <param name="SerializableDictionary"></param>
    /// <returns></returns>
    private static SortedDictionary<CurrencyIsoType, Decimal> ConvertSerializableDictionaryToSorted(SerializableDictionary<CurrencyIsoType, Decimal> SerializableDictionary)
    {
      SortedDictionary<CurrencyIsoType, Decimal> _sorted_dictionary;

      // The comparer is required here because the returned dictionary would otherwise fall back to
      // the key type's default ordering.
      _sorted_dictionary = new SortedDictionary<
        CurrencyIsoType,
        Decimal>(new CurrencyIsoType.SortComparer());

      foreach (KeyValuePair<CurrencyIsoType, Decimal> _pair in SerializableDictionary)
      {
        // Two keys that the comparer treats as equal make Add throw ArgumentException.
        _sorted_dictionary.Add(_pair.Key, _pair.Value);
      }

      return _sorted_dictionary;
    } // ConvertSerializableDictionaryToSorted

    /// <summary>
    /// Converts a dictionary into a serializable Dictionary
    /// </summary>
    /// <typeparam name="T1"></typeparam>
    /// <typeparam name="T2"></typeparam>
    /// <param name="Dictionary"></param>
    /// <returns></returns>
    private static SerializableDictionary<T1, T2> ConvertDictionaryToSerializable<T1, T2>(Dictionary<T1, T2> Dictionary)
    {
      SerializableDictionary<T1, T2> _serializable_dictionary;

      _serializable_dictionary = new SerializableDictionary<T1, T2>();

      foreach (KeyValuePair<T1, T2> _pair in Dictionary)
      {
        _serializable_dictionary.Add(_pair.Key, _pair.Value);
      }

      return _serializable_dictionary;
    } // ConvertDictionaryToSerializable

    /// <summary>
    /// Converts a serializable Dictionary into a normal one
    /// </summary>
    /// <typeparam name="T1"></typeparam>
    /// <typeparam name="T2"></typeparam>
    /// <param name="SerializableDictionary"></param>
    /// <returns></returns>
    private static Dictionary<T1, T2> ConvertSerializableDictionaryToDictionary<T1, T2>(SerializableDictionary<T1, T2> SerializableDictionary)
    {
      Dictionary<T1, T2> _dictionary;

      _dictionary = new Dictionary<T1, T2>();

      // Entries are added one by one with Add, so a duplicate key throws instead of overwriting.
      foreach (KeyValuePair<T1, T2> _pair in SerializableDictionary)
      {
        _dictionary.Add(_pair.Key, _pair.Value);
      }

      return _dictionary;
    } // ConvertSerializableDictionaryToDictionary
    #endregion
  }

  //Making the Dictionary serializable
  [XmlRoot("dictionary")]
  public class SerializableDictionary<TKey, TValue> : Dictionary<TKey, TValue>, IXmlSerializable
  {
    /// <summary>
    /// Returning null from GetSchema is the usual IXmlSerializable convention; the serializer does
    /// not use it for reading or writing.
    /// </summary>
    public XmlSchema GetSchema()
    {
      return null;
    }

    /// <summary>
    /// The reader arrives positioned on the wrapper element itself, and this method must consume
    /// that element through its end tag.
    /// </summary>
    public void ReadXml(XmlReader reader)
    {
      XmlSerializer _key_serializer = new XmlSerializer(typeof(TKey));
      XmlSerializer _value_serializer = new XmlSerializer(typeof(TValue));

      // Captured before Read, because Read moves past the start tag and the flag is lost: an empty
      // "<dictionary />" has no end tag to consume.
      bool _was_empty = reader.IsEmptyElement;

      reader.Read();

      if (_was_empty)
      {
        return;
      }
      // Each pass consumes one item element, and the loop stops at the wrapper's closing tag.
      while (reader.NodeType != System.Xml.XmlNodeType.EndElement)
      {

        // ReadStartElement first calls MoveToContent, so any whitespace before the item is
        // skipped.
        reader.ReadStartElement("item");

        reader.ReadStartElement("key");
        // The key element wraps the key's own serialized root, for example a string element for a
        // string key.
        TKey _key = (TKey)_key_serializer.Deserialize(reader);
        reader.ReadEndElement();

        reader.ReadStartElement("value");
        TValue _value = (TValue)_value_serializer.Deserialize(reader);
        reader.ReadEndElement();

        // Add throws on a duplicate key, which fails the whole deserialization.
        this.Add(_key, _value);

        // Closes the item; MoveToContent then lands on the next item or on the wrapper's end tag
        // that ends the loop.
        reader.ReadEndElement();
        reader.MoveToContent();
      }
      // Consumes the wrapper's end tag so the outer reader continues after this element.
      reader.ReadEndElement();
    }

    /// <summary>
    /// The serializer has already written the "dictionary" root, so only the items are written
    /// here.
    /// </summary>
    public void WriteXml(XmlWriter writer)
    {
      XmlSerializer _key_serializer = new XmlSerializer(typeof(TKey));
      XmlSerializer _value_serializer = new XmlSerializer(typeof(TValue));

      // Example: key "a" with value 1 for string and int becomes an item holding key/string "a"
      // and value/int 1.
      foreach (TKey _key in this.Keys)
      {
        writer.WriteStartElement("item");

        writer.WriteStartElement("key");
        _key_serializer.Serialize(writer, _key);
        writer.WriteEndElement();

        writer.WriteStartElement("value");
        // Each value is looked up by key; the output order follows Keys enumeration.
        TValue _value = this[_key];
        _value_serializer.Serialize(writer, _value);
        writer.WriteEndElement();

        writer.WriteEndElement();
      }
    }
  }
}
