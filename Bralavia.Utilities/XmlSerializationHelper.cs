/*
 * Converts objects to and from XML strings with XmlSerializer. Serialize uses T's static type and
 * a Utf8StringWriter, with an empty namespace mapping so no xsi or xsd namespace declarations are
 * written. CleanSerialize uses the object's runtime type, indents the output and omits the XML
 * declaration. Deserialize parses the UTF-8 bytes of the string with DTDs prohibited and no
 * resolver, so a document containing a DTD raises an error.
 */
using System;
using System.Text;
using System.Xml.Serialization;
using System.Xml;
using System.IO;

namespace Bralavia.Utilities
{
  public class XmlSerializationHelper
  {



    public static string Serialize<T>(T Obj)
    {
      XmlSerializer _xml_serializer = new XmlSerializer(typeof(T));
      XmlSerializerNamespaces _namespaces = new XmlSerializerNamespaces();

      using (StringWriter _sww = new Utf8StringWriter())
      {
        _namespaces.Add("", "");
        _xml_serializer.Serialize(_sww, Obj, _namespaces);
        return _sww.ToString();
      }
    } // Serialize

    internal static string CleanSerialize<T>(T obj)
    {
      XmlSerializerNamespaces ns = new XmlSerializerNamespaces(
          new[] {XmlQualifiedName.Empty});

      // Using GetType makes a derived object serialize with its own members, and a null obj throws
      // here.
      XmlSerializer xs = new XmlSerializer(obj.GetType());
      var xws = new XmlWriterSettings();
      xws.Indent = true;
      xws.OmitXmlDeclaration = true;
      

      using (StringWriter sw = new StringWriter())
        using (XmlWriter xw = XmlWriter.Create(sw, xws))
        {
            xs.Serialize(xw, obj, ns);
            return sw.ToString();
        }
    }

    public static T Deserialize<T>(String Xml)
    {
      XmlSerializer _xml_serializer = new XmlSerializer(typeof(T));
      Byte[] _buffer = Encoding.UTF8.GetBytes(Xml);
      XmlReaderSettings _settings = new XmlReaderSettings();
      _settings.ProhibitDtd = true;
      _settings.XmlResolver = null;
      using (MemoryStream msReader = new MemoryStream(_buffer))
      using (XmlReader _reader = XmlReader.Create(msReader, _settings))
        return (T)_xml_serializer.Deserialize(_reader);

    } // Deserialize
  }
}
