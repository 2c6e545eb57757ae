using System;
using System.IO;

namespace Ornithopter.Common {
    /// <summary>
    /// An object that writes itself as XML and tells its listeners before and after each write.
    /// </summary>
    public interface IXmlSerializableAuto {
        event EventHandler Serialized;
        event EventHandler Serializing;
        string GenerateXmlText();
        void SaveToFile(string fileName);
        void SaveToStream(Stream stream);
    }
}
