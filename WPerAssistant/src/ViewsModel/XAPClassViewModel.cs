/*
 * Collects the XAP packages chosen for install. IsXAP accepts a file only when it is a zip holding
 * the manifest entry. LoadXAPData extracts each file into a cache subfolder, reads the manifest's
 * App element into an XAPClass and adds it to XAPItems, and RemoveItem drops one again.
 * ConfigurationManager must be set before LoadXAPData, which reads the cache folder through it.
 * XAPItems is an ObservableCollection, so bound views see each addition and removal.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Ionic.Zip;
using WperHelper.Core.Interface;

namespace WPerAssistant.ViewsModel
{
    /// <summary>
    /// The packages added for installing.
    /// </summary>
    public class XAPClassViewModel
    {
        public XAPClassViewModel()
        {
            XAPItems = new ObservableCollection<XAPClass>();
        }

        public ObservableCollection<XAPClass> XAPItems { get; private set; }

        public IConfigurationManager ConfigurationManager { get; set; }

        /// <summary>
        /// True for a zip that holds a manifest.
        /// </summary>
        public bool IsXAP(string filename)
        {
            if (!ZipFile.IsZipFile(filename))
            {
                return false;
            }
            using (ZipFile zip = ZipFile.Read(filename))
            {
                return zip.ContainsEntry(XmlPath.Manifest);
            }
        }

        /// <summary>
        /// Unpacks each package into the cache folder, in a subfolder named after the file without
        /// its extension, and adds it with what its manifest says.
        /// </summary>
        public void LoadXAPData(List<string> files)
        {
            // The last argument goes to the configuration lookup as the fallback, an UnZip folder
            // under the application's base directory.
            string cacheFolder = ConfigurationManager.GetPluginConfiguration<string>("WPerAssistant", "Setting", "CachedDir", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "UnZip"));
            foreach (string file in files)
            {
                // Files that share a name without extension, such as a\Game.xap and b\Game.xap,
                // share one folder, and the later extraction silently overwrites the earlier
                // files.
                string folder = Path.Combine(cacheFolder, Path.GetFileNameWithoutExtension(file));
                using (ZipFile zip = ZipFile.Read(file))
                {
                    zip.ExtractAll(folder, ExtractExistingFileAction.OverwriteSilently);
                }
                string manifest = Path.Combine(folder, XmlPath.Manifest);
                XDocument document = XDocument.Load(manifest);
                // First throws when the manifest has no App element, which stops the loop with the
                // earlier files already added.
                XElement app = document.Descendants("App").First();
                XElement icon = app.Element("IconPath");
                XAPItems.Add(new XAPClass
                {
                    Guid = new Guid((string)app.Attribute("ProductID")),
                    Name = (string)app.Attribute("Title"),
                    Genre = (string)app.Attribute("Genre"),
                    FileName = file,
                    CacheFolder = cacheFolder,
                    XMLPath = manifest,
                    IconPath = icon == null ? null : Path.Combine(folder, icon.Value),
                    PlatformVersion = (string)document.Root.Attribute("AppPlatformVersion")
                });
            }
        }

        public void RemoveItem(XAPClass xap)
        {
            XAPItems.Remove(xap);
        }
    }
}
