// Stand-in for the host program's plug-in contract (WperHelper.Core): the plug-in description
// and the result dictionary that services return.
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace WperHelper.Core.Model
{
    public enum PluginType
    {
        Normal,
        Widget,
        Page,
        Config,
        User,
        AfterLoad,
        PluginControl,
        MultipleUse,
        LeftMainPlugin,
        WP7,
        应用型
    }

    /// <summary>
    /// Marks a class that the host creates as a plug-in.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class PluginInfoAttribute : Attribute
    {
        public string Name { get; set; }
        public string DisplayName { get; set; }
        public int DisplayIndex { get; set; }
        public string GroupName { get; set; }
        public string GroupDisplayName { get; set; }
        public int GroupIndex { get; set; }
        public int MainVersion { get; set; }
        public int SubVersion { get; set; }
        public int BuildNumber { get; set; }
        public bool IsDefault { get; set; }
        public string Memo { get; set; }
        public PluginType Type { get; set; }
    }

    /// <summary>
    /// A dictionary that XmlSerializer can write: one item element with a key and a value each.
    /// </summary>
    public class SerializableDictionary<TKey, TValue> : Dictionary<TKey, TValue>, IXmlSerializable
    {
        public XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            XmlSerializer keySerializer = new XmlSerializer(typeof(TKey));
            XmlSerializer valueSerializer = new XmlSerializer(typeof(TValue));
            bool isEmpty = reader.IsEmptyElement;
            reader.Read();
            if (isEmpty)
                return;
            while (reader.NodeType != XmlNodeType.EndElement)
            {
                reader.ReadStartElement("item");
                reader.ReadStartElement("key");
                TKey key = (TKey)keySerializer.Deserialize(reader);
                reader.ReadEndElement();
                reader.ReadStartElement("value");
                TValue value = (TValue)valueSerializer.Deserialize(reader);
                reader.ReadEndElement();
                reader.ReadEndElement();
                this.Add(key, value);
                reader.MoveToContent();
            }
            reader.ReadEndElement();
        }

        public void WriteXml(XmlWriter writer)
        {
            XmlSerializer keySerializer = new XmlSerializer(typeof(TKey));
            XmlSerializer valueSerializer = new XmlSerializer(typeof(TValue));
            foreach (KeyValuePair<TKey, TValue> pair in this)
            {
                writer.WriteStartElement("item");
                writer.WriteStartElement("key");
                keySerializer.Serialize(writer, pair.Key);
                writer.WriteEndElement();
                writer.WriteStartElement("value");
                valueSerializer.Serialize(writer, pair.Value);
                writer.WriteEndElement();
                writer.WriteEndElement();
            }
        }
    }
}
