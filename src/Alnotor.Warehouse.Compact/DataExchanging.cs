/*
 * XML serializer wrapper that maps root element names to an XmlSerializer for each known type, so
 * incoming text becomes the right object without the caller naming its type. The shared Serializer
 * knows only AppInstanceInfo. Serialize and the generic Deserialize build a new XmlSerializer from
 * a type on each call and do not use the map.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using Alnotor.Infrastructure;

namespace Alnotor.Warehouse.Compact
{
    /// <summary>
    /// XML exchange format (System.Xml.Serialization).
    /// </summary>
    public static class DataExchanging
    {
        public static readonly XmlDataSerializer Serializer = new XmlDataSerializer(typeof(AppInstanceInfo));

        public class XmlDataSerializer
        {
            private readonly Dictionary<string, XmlSerializer> _byRoot = new Dictionary<string, XmlSerializer>();

            public XmlDataSerializer(params Type[] knownTypes)
            {
                foreach (var type in knownTypes)
                {
                    var root = type.GetCustomAttributes(typeof(XmlRootAttribute), false).OfType<XmlRootAttribute>().FirstOrDefault();
                    // The key is the type's XmlRoot element name, or the type name without that
                    // attribute; a later type with the same key replaces an earlier one.
                    _byRoot[root?.ElementName ?? type.Name] = new XmlSerializer(type);
                }
            }

            public string Serialize(object value)
            {
                using (var writer = new Utf8StringWriter())
                {
                    new XmlSerializer(value.GetType()).Serialize(writer, value);
                    return writer.ToString();
                }
            }

            /// <summary>The object of the known type named by the root element.</summary>
            public object Deserialize(string xml)
            {
                string root;
                using (var reader = XmlReader.Create(new StringReader(xml)))
                {
                    // MoveToContent skips the declaration, comments and whitespace to the first
                    // element. Its local name is taken, so any namespace prefix is ignored.
                    reader.MoveToContent();
                    root = reader.LocalName;
                }
                XmlSerializer serializer;
                if (!_byRoot.TryGetValue(root, out serializer))
                    throw new InvalidOperationException("Unknown data: " + root);
                using (var reader = new StringReader(xml))
                {
                    return serializer.Deserialize(reader);
                }
            }

            private class Utf8StringWriter : StringWriter
            {
                /// <summary>
                /// StringWriter reports UTF-16 by default, which would be written into the XML
                /// declaration; this makes the declaration say utf-8.
                /// </summary>
                public override Encoding Encoding
                {
                    get { return Encoding.UTF8; }
                }
            }

            public T Deserialize<T>(string xml)
            {
                using (var reader = new StringReader(xml))
                {
                    // The root element must match what XmlSerializer expects for T, or Deserialize
                    // throws.
                    return (T)new XmlSerializer(typeof(T)).Deserialize(reader);
                }
            }
        }
    }
}
