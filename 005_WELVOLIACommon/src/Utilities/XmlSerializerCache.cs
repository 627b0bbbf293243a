using System.Collections.Generic;
using System.Globalization;
using System.Xml.Serialization;

namespace WELVOLIA.Common.Utilities
{
  /// <summary>
  /// Keeps one XmlSerializer per type and root element name, so repeated calls with the same pair
  /// reuse it instead of building a new serializer each time.
  /// </summary>
  public static class XmlSerializerCache
  {
    private static readonly Dictionary<string, XmlSerializer> cache = new Dictionary<string, XmlSerializer>();

    public static XmlSerializer GetXmlSerializer(System.Type type, XmlRootAttribute xmlRoot)
    {
      // Only the type and ElementName form the key, e.g. "MyNs.Item:Items", so roots that differ
      // only in namespace share the first serializer built.
      string tag = string.Format(CultureInfo.InvariantCulture, "{0}:{1}", type, xmlRoot.ElementName);

      XmlSerializer result;
      if (!cache.TryGetValue(tag, out result))
      {
        result = new XmlSerializer(type, xmlRoot);
        cache.Add(tag, result);
      }

      return result;
    }
    public static XmlSerializer GetXmlSerializer(System.Type type, string elementRootName)
    {
      return GetXmlSerializer(type, new XmlRootAttribute(elementRootName));
    }
  }
}
