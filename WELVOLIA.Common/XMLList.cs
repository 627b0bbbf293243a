//------------------------------------------------------------------------------
//
// MODULE :         XMLList.cs
//
// DESCRIPTION :    List to XML conversion methods
//
//------------------------------------------------------------------------------

using System;
using System.IO;
using System.Xml;
using System.Xml.XPath;
using System.Xml.Serialization;
using System.Collections.Generic;

using WELVOLIA.Common;

namespace WELVOLIA.Common
{
  /// <summary>
  /// Turns lists into indented XML text and back through SerializableList, keeping item order.
  /// </summary>
  public static class XMLList
  {
    // PURPOSE: convert a List to an xml string
    //          
    //  PARAMS:
    //      - INPUT: 
    //            - List
    //      - OUTPUT:
    //
    // RETURNS:     - String with XML
    // 
    //   NOTES:
    public static String ListToXML<T>(List<T> List)
    {
      SerializableList<T> _sdic;
      XmlSerializer _xs;

      _sdic = ConvertListToSerializable(List);
      _xs = new XmlSerializer(typeof(SerializableList<T>));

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
    } // ListToXML

    // PURPOSE: convert an xml string to a List
    //          
    //  PARAMS:
    //      - INPUT: 
    //            - XMLString
    //      - OUTPUT:
    //
    // RETURNS:     - List
    //
    //   NOTES:
    public static List<T> XMLToList<T>(String XMLString)
    {
      XmlNodeReader _written_document;
      XmlSerializer _xml_serializer;
      XmlDocument xmlDocument;
      SerializableList<T> result;
      _written_document = null;
      
      // Create a new serializer.
      _xml_serializer = new XmlSerializer(typeof(SerializableList<T>));

      // Create a new XmlDocument object.
      xmlDocument = new XmlDocument();
      // With no resolver, DTDs and external entities named in the text are not fetched.
      xmlDocument.XmlResolver = null;

      // Load data into the XML document from the string.
      xmlDocument.LoadXml(XMLString);

      // Create a new XmlNodeReader object that contains the root node of the 
      // document.
      _written_document = new XmlNodeReader(xmlDocument.DocumentElement);
      // The root element must be "List" as set by XmlRoot, or Deserialize throws.
      result = (SerializableList<T>)_xml_serializer.Deserialize(_written_document);

      return ConvertSerializableListToList(result);
    } // XMLToList

    private static SerializableList<T> ConvertListToSerializable<T>(List<T> List)
    {
      SerializableList<T> _sdic;

      _sdic = new SerializableList<T>();

      foreach (T _dicvalue in List)
      {
        _sdic.Add(_dicvalue);
      }

      return _sdic;
    } // ConvertListToSerializable

    private static List<T> ConvertSerializableListToList<T>(SerializableList<T> SerializableList)
    {
      List<T> _sdic;

      _sdic = new List<T>();

      foreach (T _dicvalue in SerializableList)
      {
        _sdic.Add(_dicvalue);
      }

      return _sdic;
    } // ConvertSerializableListToList

  } // XMLList

  /// <summary>
  /// Layout is &lt;List&gt;&lt;item&gt;…&lt;/item&gt;…&lt;/List&gt;. Each item holds the value as
  /// written by its own serializer, so a string "a" becomes
  /// &lt;item&gt;&lt;string&gt;a&lt;/string&gt;&lt;/item&gt;.
  /// </summary>
  [XmlRoot("List")]
  public class SerializableList<TValue>
      : List<TValue>, IXmlSerializable
  {
    public void ReadXml(XmlReader reader)
    {

      XmlSerializer valueSerializer;
      bool wasEmpty;
      TValue _value;

      valueSerializer = new XmlSerializer(typeof(TValue));

      // An empty list is written as <List />, which has no end tag to read.
      wasEmpty = reader.IsEmptyElement;
      reader.Read();

      if (wasEmpty)
        return;

      while (reader.NodeType != System.Xml.XmlNodeType.EndElement)
      {
        reader.ReadStartElement("item");

        _value = (TValue)valueSerializer.Deserialize(reader);
        reader.ReadEndElement();

        this.Add(_value);
                   
        // Skips the whitespace from indented output before the loop test.
        reader.MoveToContent();
      }
      // Consumes </List>, leaving the caller's reader past this element.
      reader.ReadEndElement();
    }

    /// <summary>
    /// XmlSerializer writes the List element itself; this writes only the items.
    /// </summary>
    public void WriteXml(XmlWriter writer)
    {
      XmlSerializer valueSerializer;

      valueSerializer = new XmlSerializer(typeof(TValue));

      foreach (TValue _value in this)
      {
        writer.WriteStartElement("item");

        valueSerializer.Serialize(writer, _value);
        writer.WriteEndElement();
      }
    }

    public System.Xml.Schema.XmlSchema GetSchema()
    {
      return null;
    }
  } //SerializableList 
}
