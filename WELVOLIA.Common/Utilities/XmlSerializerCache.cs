/*
 * Reuses XmlSerializer instances built with a custom root element, keyed by type and root element
 * name. The framework does not cache serializers created with an XmlRootAttribute, and each new
 * one generates an assembly that stays loaded, so the cache builds each type and root pair only
 * once.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace WELVOLIA.Common.Utilities
{
    public static class XmlSerializerCache
    {
        static readonly Dictionary<string, XmlSerializer> cache = new Dictionary<string, XmlSerializer>();

        public static XmlSerializer GetXmlSerializer(Type type, XmlRootAttribute xmlRoot)
        {
            String _cache_key;
            XmlSerializer _xs_find;

            // The key takes the form "Namespace.Type:root"; the element name is the only part of
            // xmlRoot included in it.
            _cache_key = String.Format("{0}:{1}",type,xmlRoot.ElementName);

            if (!cache.TryGetValue(_cache_key, out _xs_find))
            {
                _xs_find = new XmlSerializer(type, xmlRoot);
                cache.Add(_cache_key, _xs_find);
            }

            return _xs_find;
        }

        public static XmlSerializer GetXmlSerializer(Type type, String elementRootName)
        {
            XmlRootAttribute _xml_root;
            
            _xml_root = new XmlRootAttribute(elementRootName);

            return GetXmlSerializer(type, _xml_root);
        }
    }
}
