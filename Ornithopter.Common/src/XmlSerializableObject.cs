/*
 * Adds XML save and load helpers to a base class for serializable objects. Each instance save
 * method raises Serializing first and then Serialized in a finally block, so Serialized fires even
 * when serialization throws. The static loaders build an XmlSerializer for the requested type and
 * read from a file, a stream or a string. The generic loaders cast that result. Dispose(true)
 * clears both event handler lists before the base call suppresses finalization.
 */
using System;
using System.IO;
using System.Xml.Serialization;

namespace Ornithopter.Common {
    public class XmlSerializableObject : DisposableObject, IXmlSerializableAuto {
        public event EventHandler Serialized;
        public event EventHandler Serializing;
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (Serializing != null)
                {
                    // Dropping the handler lists releases this object's references to subscribers'
                    // delegates.
                    Serializing = null;
                }
                if (Serialized != null)
                {
                    Serialized = null;
                }
            }
            base.Dispose(disposing);
        }
        public string GenerateXmlText(){
            this.RaiseSerializingEvent();
            string xmlString;
            try
            {
                // GetType() makes the serializer cover the runtime derived type, not just this
                // base class.
                XmlSerializer xmlSerializer = new XmlSerializer(this.GetType());
                using (StringWriter textWriter = new StringWriter())
                {
                    xmlSerializer.Serialize(textWriter, this);
                    xmlString = textWriter.ToString();
                }
            }
            finally
            {
                // The Serialized event is raised here even when serialization fails, and any
                // exception still propagates afterwards.
                this.RaiseSerializedEvent();
            }
            return xmlString;
        }
        public static T LoadFromFile<T>(string fileName) {
            // The cast throws InvalidCastException if the XML held a type that is not T.
            return (T)XmlSerializableObject.LoadFromFile(typeof(T), fileName);
        }
        public static object LoadFromFile(Type objType, string fileName) {
            XmlSerializer xmlSerializer = new XmlSerializer(objType);
            // FileMode.Open throws if the file is missing, and the stream is closed once
            // deserialization returns.
            using (Stream stream = new FileStream(fileName, FileMode.Open, FileAccess.Read))
            {
                return xmlSerializer.Deserialize(stream);
            }
        }
        public static T LoadFromStream<T>(Stream stream){
            return (T)XmlSerializableObject.LoadFromStream(typeof(T), stream);
        }
        public static object LoadFromStream(Type objType, Stream stream)
        {
            XmlSerializer xmlSerializer = new XmlSerializer(objType);
            // The caller keeps ownership of the stream: it is read from its current position and
            // is not closed here.
            return xmlSerializer.Deserialize(stream);
        }
        public static T LoadFromXmlText<T>(string xmlText){
            return (T)XmlSerializableObject.LoadFromXmlText(typeof(T), xmlText);
        }
        public static object LoadFromXmlText(Type objType, string xmlText){
            XmlSerializer xmlSerializer = new XmlSerializer(objType);
            using (TextReader textReader = new StringReader(xmlText))
            {
                return xmlSerializer.Deserialize(textReader);
            }
        }
        private void RaiseSerializedEvent() {
            if (Serialized != null) {
                // Exceptions thrown by handlers are caught and ignored so that they cannot stop a
                // save, and the same applies to Serializing.
                try {
                    Serialized(this, new EventArgs());
                } catch {
                }
            }
        }
        private void RaiseSerializingEvent() {
            if (Serializing != null) {
                try {
                    Serializing(this, new EventArgs());
                } catch {
                }
            }
        }
        public void SaveToFile(string fileName)
        {
            this.RaiseSerializingEvent();
            try
            {
                XmlSerializer xmlSerializer = new XmlSerializer(this.GetType());
                // FileMode.Create overwrites an existing file.
                using (Stream stream = new FileStream(fileName, FileMode.Create))
                {
                    xmlSerializer.Serialize(stream, this);
                }
            }
            finally
            {
                this.RaiseSerializedEvent();
            }
        }
        public void SaveToStream(Stream stream) {
            this.RaiseSerializingEvent();
            try {
                XmlSerializer xmlSerializer = new XmlSerializer(this.GetType());
                // The stream is left open and positioned after the written XML.
                xmlSerializer.Serialize(stream, this);
            } finally {
                this.RaiseSerializedEvent();
            }
        }
    }
}
