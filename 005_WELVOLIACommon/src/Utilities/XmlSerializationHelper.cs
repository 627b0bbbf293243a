/*
 * Converts objects to and from XML strings with XmlSerializer. Serialize writes a utf-8
 * declaration through Utf8StringWriter, and CleanSerialize writes indented XML with no
 * declaration. Both suppress the xsi/xsd namespace declarations, and Deserialize reads back from a
 * UTF-8 byte stream.
 */
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace WELVOLIA.Common.Utilities
{
  public class XmlSerializationHelper
  {
    public static string Serialize<T>(T Obj)
    {
      XmlSerializer XmlSerializer;
      XmlSerializerNamespaces XmlNamespaces;

      XmlSerializer = new XmlSerializer(typeof(T));
      XmlNamespaces = new XmlSerializerNamespaces();

      using (StringWriter StringWriter = new Utf8StringWriter())
      {

        // Mapping the empty prefix to the empty namespace keeps the serializer from adding
        // xmlns:xsi and xmlns:xsd to the root.
        XmlNamespaces.Add("", "");
        XmlSerializer.Serialize(StringWriter, Obj, XmlNamespaces);

        return StringWriter.ToString();
      }
    }

    internal static string CleanSerialize<T>(T obj)
    {
      XmlSerializerNamespaces emptyNamepsaces = new XmlSerializerNamespaces(new[] { XmlQualifiedName.Empty });
      // Uses the object's runtime type, so a derived instance is serialized as itself; a null obj
      // throws here.
      XmlSerializer serializer = new XmlSerializer(obj.GetType());
      XmlWriterSettings settings = new XmlWriterSettings();
      settings.Indent = true;
      settings.OmitXmlDeclaration = true;

      using (var stream = new StringWriter())
      using (var writer = XmlWriter.Create(stream, settings))
      {
        serializer.Serialize(writer, obj, emptyNamepsaces);
        return stream.ToString();
      }
    } // CleanSerialize

    public static T Deserialize<T>(string Xml)
    {
      XmlSerializer XmlSerializer;

      XmlSerializer = new XmlSerializer(typeof(T));

      // The string is encoded to UTF-8 bytes, which matches a utf-8 declaration written by
      // Serialize.
      using (MemoryStream MemoryStream = new MemoryStream(Encoding.UTF8.GetBytes(Xml)))
      {
        return (T)XmlSerializer.Deserialize(MemoryStream);
      }
    }

  }
}
