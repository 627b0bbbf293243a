/*
 * Converts a List<T> to indented XML text and back through XmlSerializer and SerializableList,
 * which writes each element inside an "item" element under a "List" root. ListToXML copies the
 * list into a SerializableList before serializing. XMLToList parses the text with an XmlDocument
 * whose XmlResolver is null, deserializes it, then copies the elements back into a plain List in
 * document order.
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
  public static class XMLList
  {
    #region public methods
    /// <summary>
    /// Converts a C# List to an XML String thats serialized
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="List"></param>
    /// <returns></returns>
    public static String ListToXML<T>(List<T> List)
    {
      SerializableList<T> _serialiable_List;
      XmlSerializer _xml_serializer;
      String _xml_serialized_string;

      // A null List throws in the copy loop.
      _serialiable_List = ConvertListToSerializable(List);

      _xml_serializer = new XmlSerializer(typeof(SerializableList<T>));

      _xml_serialized_string = "";

      using (StringWriter _string_writer = new StringWriter())
      using (XmlTextWriter _xml_writer = new XmlTextWriter(_string_writer))
      {
        _xml_writer.Formatting = Formatting.Indented;
        _xml_serializer.Serialize(_xml_writer, _serialiable_List);
        _xml_writer.Flush();
        _xml_serialized_string = _string_writer.ToString();
      }

      return _xml_serialized_string;
    }

    /// <summary>
    /// Converts an XML String to a C# List
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="XMLString"></param>
    /// <returns></returns>
    public static List<T> XMLToList<T>(String XMLString)
    {
      XmlNodeReader _xml_reader = null;

      XmlSerializer _xml_serializer = new XmlSerializer(typeof(SerializableList<T>));

      XmlDocument _xml_document = new XmlDocument();
      _xml_document.XmlResolver = null;
      _xml_document.LoadXml(XMLString);

      // Reading starts at the root element, expected to be the "List" element that ListToXML
      // writes.
      _xml_reader = new XmlNodeReader(_xml_document.DocumentElement);

      return ConvertSerializableListToList((SerializableList<T>)_xml_serializer.Deserialize(_xml_reader));
    }
    #endregion

    #region Private methods
    /// <summary>
    /// Converts a List into a serializable List
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="List"></param>
    /// <returns></returns>
    private static SerializableList<T> ConvertListToSerializable<T>(List<T> List)
    {
      SerializableList<T> _serializable_List;

      _serializable_List = new SerializableList<T>();

      foreach (T _value in List)
      {
        _serializable_List.Add(_value);
      }

      return _serializable_List;
    } // ConvertListToSerializable

    /// <summary>
    /// Converts a serializable List into a normal one
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="SerializableList"></param>
    /// <returns></returns>
    private static List<T> ConvertSerializableListToList<T>(SerializableList<T> SerializableList)
    {
      List<T> _list;

      _list = new List<T>();

      foreach (T _value in SerializableList)
      {
        _list.Add(_value);
      }

      return _list;
    } // ConvertSerializableListToList
    #endregion
  }

  //Making the List serializable
  [XmlRoot("List")]
  public class SerializableList<TValue> : List<TValue>, IXmlSerializable
  {

    public void ReadXml(XmlReader reader)
    {
      XmlSerializer _value_serializer = new XmlSerializer(typeof(TValue));

      // Captured before Read moves past the start tag; an empty "<List />" has no end tag and
      // yields an empty list.
      bool _was_empty = reader.IsEmptyElement;

      reader.Read();

      if (_was_empty)
      {
        return;
      }

      while (reader.NodeType != System.Xml.XmlNodeType.EndElement)
      {
        // Each item holds the value's own serialized root directly, with no key or value wrapper,
        // for example an int element with 5 inside the item.
        reader.ReadStartElement("item");

        TValue _value = (TValue)_value_serializer.Deserialize(reader);
        // Closes the item element after the value serializer has consumed its content.
        reader.ReadEndElement();

        this.Add(_value);

        // Moves to the next item or to the wrapper's end tag, which ends the loop.
        reader.MoveToContent();
      }
      // Consumes the wrapper's end tag so the outer reader continues after this element.
      reader.ReadEndElement();
    }

    public void WriteXml(XmlWriter writer)
    {
      XmlSerializer _value_serializer = new XmlSerializer(typeof(TValue));

      foreach (TValue _value in this)
      {
        // Elements are written in list order, which ReadXml restores by appending.
        writer.WriteStartElement("item");
        _value_serializer.Serialize(writer, _value);
        writer.WriteEndElement();
      }
    }


    /// <summary>
    /// Returning null from GetSchema is the usual IXmlSerializable convention; the serializer does
    /// not use it for reading or writing.
    /// </summary>
    public System.Xml.Schema.XmlSchema GetSchema()
    {
      return null;
    }
  }
}
