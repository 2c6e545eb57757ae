// Stand-in for the host program's settings (WperHelper.exe): values by group, plug-in and key,
// kept in one XML file beside the exe.
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using WperHelper.Core.Interface;

namespace WperHelper
{
    public class HostConfiguration : IConfigurationManager
    {
        private readonly string file;
        private readonly XDocument document;

        public HostConfiguration(string file)
        {
            this.file = file;
            document = File.Exists(file) ? XDocument.Load(file) : new XDocument(new XElement("Configuration"));
        }

        public event ConfigurationChangedHandler ConfigurationChanged;

        public T GetPluginConfiguration<T>(string groupName, string pluginName, string key, T defaultValue)
        {
            XElement value = Find(groupName, pluginName, key);
            return value == null ? defaultValue : (T)Convert.ChangeType(value.Value, typeof(T));
        }

        /// <summary>
        /// Stores the value, saves the file and raises ConfigurationChanged.
        /// </summary>
        public void SetPluginConfiguration<T>(string groupName, string pluginName, string key, T value)
        {
            XElement element = Find(groupName, pluginName, key);
            if (element == null)
            {
                element = new XElement("Value", new XAttribute("Group", groupName), new XAttribute("Plugin", pluginName), new XAttribute("Key", key));
                document.Root.Add(element);
            }
            element.Value = Convert.ToString(value);
            document.Save(file);
            if (ConfigurationChanged != null)
            {
                ConfigurationChanged(this, new ConfigurationChangedEventArgs());
            }
        }

        private XElement Find(string groupName, string pluginName, string key)
        {
            return document.Root.Elements("Value").FirstOrDefault(e =>
                (string)e.Attribute("Group") == groupName && (string)e.Attribute("Plugin") == pluginName && (string)e.Attribute("Key") == key);
        }
    }
}
