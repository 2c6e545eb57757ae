/*
 * Reads the application manifest unpacked into a XAP's cache folder and fills a fresh XAPInfo
 * exposed through XAPInfoItems. LoadFileInfo loads the XML once. It reads most fields from the
 * first App element, resolution flags from every ScreenResolution element and the platform version
 * from the root. Missing text attributes become empty strings, and 8.0 manifests also supply
 * PublisherID and DefaultLanguage.
 */
namespace WPerAssistant.ViewsModel
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Xml;
    using System.Xml.Linq;

    public class XAPInfoClassViewModel : INotifyPropertyChanged
    {
        public XAPInfo XAPInfoItems { get; set; }

        #region Public Method
        /// <summary>
        /// Parse AppMainfest.xml file
        /// </summary>
        /// <param name="xap">Target xapclass</param>
        public void LoadFileInfo(XAPClass xap)
        {
            // Each call starts a new XAPInfo, so the resolution flags, which are only ever set to
            // true, never carry over from a previously loaded file.
            this.XAPInfoItems = new XAPInfo();

            XDocument xdoc;
            // With the DTD ignored and no resolver, no external DTD or entity is fetched while the
            // manifest is parsed.
            XmlReaderSettings settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null };
            // For a file named "Game.xap", the path is CacheFolder, then a "Game" subfolder, then
            // XmlPath.Manifest.
            using (XmlReader reader = XmlReader.Create(System.IO.Path.Combine(xap.CacheFolder, System.IO.Path.GetFileNameWithoutExtension(xap.FileName), XmlPath.Manifest), settings))
            {
                xdoc = XDocument.Load(reader);
            }
            // Every ListDes[0] below assumes at least one App element; without one, the first
            // attribute read throws ArgumentOutOfRangeException.
            List<XElement> ListDes = xdoc.Descendants("App").ToList<XElement>();

            this.XAPInfoItems.APPName = ListDes[0].Attribute("Title") != null ? ListDes[0].Attribute("Title").Value : "";
            this.XAPInfoItems.Publisher = ListDes[0].Attribute("Publisher") != null ? ListDes[0].Attribute("Publisher").Value : "";
            this.XAPInfoItems.Version = ListDes[0].Attribute("Version") != null ? ListDes[0].Attribute("Version").Value : "";

            this.XAPInfoItems.Description = ListDes[0].Attribute("Description") != null ? ListDes[0].Attribute("Description").Value : "";
            this.XAPInfoItems.Author = ListDes[0].Attribute("Author") != null ? ListDes[0].Attribute("Author").Value : "";

            this.XAPInfoItems.ProductID = ListDes[0].Attribute("ProductID") != null ? ListDes[0].Attribute("ProductID").Value : "";

            // A missing attribute counts as 16-bit; any present value other than "16", such as
            // "32", sets BitsPerPixel_32.
            bool isBitsPerPixel16 = ListDes[0].Attribute("BitsPerPixel") == null || ListDes[0].Attribute("BitsPerPixel").Value == "16";
            this.XAPInfoItems.BitsPerPixel_16 = isBitsPerPixel16;
            this.XAPInfoItems.BitsPerPixel_32 = !isBitsPerPixel16;

            // A missing Story is treated as NONAPP. A value other than "", NONAPP or CPAPP matches
            // no case and leaves both hub flags at the new XAPInfo's values.
            string hubType = ListDes[0].Attribute("Story") != null ? ListDes[0].Attribute("Story").Value : "NONAPP";
            switch (hubType)
            {
                case "":
                case "NONAPP":
                    this.XAPInfoItems.HubType_Default = true;
                    this.XAPInfoItems.HubType_Setting = false;
                    break;
                case "CPAPP":
                    this.XAPInfoItems.HubType_Setting = true;
                    this.XAPInfoItems.HubType_Default = false;
                    break;
            }

            foreach (XElement resolution in xdoc.Descendants("ScreenResolution").ToList<XElement>())
            {
                // Name is read without a null check, so a ScreenResolution element without it
                // throws NullReferenceException. Several elements can set several flags.
                if (resolution.Attribute("Name").Value == "ID_RESOLUTION_WVGA")
                {
                    this.XAPInfoItems.RESOLUTION_WVGA = true;
                }
                else if (resolution.Attribute("Name").Value == "ID_RESOLUTION_WXGA")
                {
                    this.XAPInfoItems.RESOLUTION_WXGA = true;
                }
                else
                {
                    // Any name other than ID_RESOLUTION_WVGA or ID_RESOLUTION_WXGA sets the 720p flag.
                    this.XAPInfoItems.RESOLUTION_HD720P = true;
                }
            }

            // As with BitsPerPixel, only a present Genre other than "apps.normal" marks a game;
            // for example, "apps.games" sets APPType_Game.
            bool isSoft = ListDes[0].Attribute("Genre") == null || ListDes[0].Attribute("Genre").Value == "apps.normal";
            this.XAPInfoItems.APPType_Soft = isSoft;
            this.XAPInfoItems.APPType_Game = !isSoft;

            // Get WP8 or WP7
            this.XAPInfoItems.ISWP8 = xdoc.Root.Attribute("AppPlatformVersion").Value == "8.0";

            // The comparison above is exact, so "7.1" gives false, and a root without
            // AppPlatformVersion throws NullReferenceException.
            if (this.XAPInfoItems.ISWP8)
            {
                this.XAPInfoItems.PublisherID = ListDes[0].Attribute("PublisherID") != null ? ListDes[0].Attribute("PublisherID").Value : "";

                // Get the DefaultLanguage
                List<XElement> ListStatus = xdoc.Descendants(XName.Get("DefaultLanguage")).ToList<XElement>();
                // The language code comes from the first DefaultLanguage element; with none,
                // indexing it throws.
                this.XAPInfoItems.DefaultLanguage = ListStatus[0].Attribute("code") != null ? ListStatus[0].Attribute("code").Value : "";
            }
        }
        #endregion

        #region PropertyChanged
        // Declare the Property Changed event
        public event PropertyChangedEventHandler PropertyChanged;

        // Create the OnPropertyChanged method to raise the event
        private void OnPropertyChanged(string propertyName)
        {
            // if PropertyChanged isn't null then raise the event.
            if (this.PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion
    }
}
