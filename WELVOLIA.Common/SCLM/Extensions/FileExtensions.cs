/*
 * Serializes an SCLM report to XML bytes, UTF-8 without a byte order mark, using the caller's
 * namespace prefixes.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Serialization;

namespace WELVOLIA.Common.SCLM.Extensions
{
    public static class FileExtensions
    {
        public static Byte[] Serialize(this SCLM objectToSerialize, XmlSerializerNamespaces namespaces)
        {
            XmlSerializer serializer = new XmlSerializer(objectToSerialize.GetType());

            using (var ms = new MemoryStream())
            using (var sw = new StreamWriter(ms))
            {
                serializer.Serialize(sw, objectToSerialize, namespaces);
                // Without Flush the writer's buffer never reaches the stream, leaving ToArray
                // short or empty.
                sw.Flush();
                return ms.ToArray();
            }
        }
    }
}
