/*
 * Edits the application manifest inside a XAP package and writes it back into the package. The
 * static xap, xapinfopage and XMLPath properties are shared by every instance; xap must be set
 * before the constructor runs, because the view model is loaded from it, and xapinfopage must be
 * set before saving. On save, ChangeAppInfo copies the form fields onto the manifest's App
 * element, rebuilds the Resolutions list through CheckNode, RemoveNode and SetAttributeValue when
 * the platform version is 7.10, saves the manifest in the cache folder and then updates that entry
 * in the zip file.
 */
namespace WPerAssistant.ViewContent
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Xml.Linq;
    using Ionic.Zip;
    using System.IO;
    using WPerAssistant.Windows;
    using WPerAssistant.ViewsModel;
    
    
    public partial class XAPInfoModify : UserControl
    {
        private XAPInfoClassViewModel viewmodel = new XAPInfoClassViewModel();
        
        public static XapInfoPage xapinfopage
        {
            get;
            set;
        }

        public static XAPClass xap
        {
            get;
            set;
        }

        public static string XMLPath
        {
            get;
            set;
        }

        /// <summary>
        /// Binds the form to the view model, then fills it from the static xap, so a null xap
        /// reaches LoadFileInfo unchanged.
        /// </summary>
        public XAPInfoModify()
        {
            this.InitializeComponent();
            this.DataContext = this.viewmodel;
            this.viewmodel.LoadFileInfo(xap);
        }

        /// <summary>
        /// The manifest and package are written before the host page closes.
        /// </summary>
        private void btn_save_Click(object sender, RoutedEventArgs e)
        {
            this.ChangeAppInfo();
            xapinfopage.Close();
        }

        private void ChangeAppInfo()
        {
            // The manifest is read from CacheFolder, then the package name without extension, then
            // XmlPath.Manifest; for a FileName of game.xap the middle folder is "game".
            XDocument xElement = XDocument.Load(Path.Combine(xap.CacheFolder, Path.GetFileNameWithoutExtension(xap.FileName), XmlPath.Manifest));
            List<XElement> templist = xElement.Descendants(XName.Get("App")).ToList<XElement>();
            // Only the first App element is edited. Title is written through Attribute, so it must
            // already exist, while SetAttributeValue below adds any other attribute that is
            // missing.
            templist[0].Attribute(XName.Get("Title")).Value = this.txt_appname.Text;
            templist[0].SetAttributeValue(XName.Get("Publisher"), this.txt_Publisher.Text); 
            templist[0].SetAttributeValue(XName.Get("Version"), this.txt_Version.Text);
            templist[0].SetAttributeValue(XName.Get("Description"), this.txt_Description.Text);
            templist[0].SetAttributeValue(XName.Get("Author"), this.txt_Author.Text);
            templist[0].SetAttributeValue(XName.Get("ProductID"), this.txt_ProductID.Text);
            templist[0].SetAttributeValue(XName.Get("BitsPerPixel"), this.rb_BitsPerPixel_16.IsChecked == true ? "16" : "32");
            // Default maps to "0", and any other hub choice maps to "5".
            templist[0].SetAttributeValue(XName.Get("HubType"), this.rb_HubType_Default.IsChecked == true ? "0" : "5");
            templist[0].SetAttributeValue(XName.Get("Genre"), this.rb_APPType_Soft.IsChecked == true ? "apps.normal" : "apps.games");
            // Resolutions are only touched when PlatformVersion equals the exact string "7.10".
            if (xap.PlatformVersion == "7.10")
            { 
                templist[0].SetAttributeValue(XName.Get("PublisherID"), this.txt_PublisherID.Text);

                // The list holds the live Resolution elements of the first Resolutions node, so
                // the helpers edit the document's own elements.
                List<XElement> resolutionlist = xElement.Descendants(XName.Get("Resolutions")).ToList()[0].Elements(XName.Get("Resolution")).ToList<XElement>();
 
                // Each checkbox keeps or appends its capability when checked and removes it when
                // cleared. For example, if only WVGA is present and WXGA is checked, a new WXGA
                // element is appended to the end of the list.
                if (this.cb_WVGA.IsChecked == true)
                {
                    resolutionlist = CheckNode(resolutionlist, "ID_CAP_WVGA") == true ? SetAttributeValue(resolutionlist, "ID_CAP_WVGA", true) : SetAttributeValue(resolutionlist, "ID_CAP_WVGA", false);
                }
                else
                {                    
                    resolutionlist = RemoveNode(resolutionlist, "ID_CAP_WVGA");
                }
                if (this.cb_WXGA.IsChecked == true)                
                {
                    resolutionlist = CheckNode(resolutionlist, "ID_CAP_WXGA") == true ? SetAttributeValue(resolutionlist, "ID_CAP_WXGA", true) : SetAttributeValue(resolutionlist, "ID_CAP_WXGA", false);                    
                }
                else
                {                    
                    resolutionlist = RemoveNode(resolutionlist, "ID_CAP_WXGA");
                }
                if (this.cb_720P.IsChecked == true)
                {
                    if (CheckNode(resolutionlist, "ID_CAP_HD720P") == true)
                    {
                        resolutionlist = SetAttributeValue(resolutionlist, "ID_CAP_HD720P", true);
                    }
                    else
                    {
                        resolutionlist = SetAttributeValue(resolutionlist, "ID_CAP_HD720P", false);
                    }
                }
                else
                {                    
                    resolutionlist = RemoveNode(resolutionlist, "ID_CAP_HD720P");
                }

                // Clearing and then re-adding leaves Resolutions holding exactly the list's
                // entries, in list order.
                xElement.Descendants(XName.Get("Resolutions")).ToList()[0].RemoveNodes();
                xElement.Descendants(XName.Get("Resolutions")).ToList()[0].Add(resolutionlist);
            }

            xElement.Save(Path.Combine(xap.CacheFolder, Path.GetFileNameWithoutExtension(xap.FileName), XmlPath.Manifest));
            using (ZipFile file = new ZipFile(xap.FileName))
            {
                // An empty archive directory places the updated manifest at the root of the zip.
                file.UpdateFile(Path.Combine(xap.CacheFolder, Path.GetFileNameWithoutExtension(xap.FileName), XmlPath.Manifest), "");
                file.Save(xap.FileName);
            }
            
        }

        /// <summary>
        /// Returns true on the first element whose Capability attribute matches, and false for an
        /// empty list. Every element must carry a Capability attribute.
        /// </summary>
        public static bool CheckNode(List<XElement> ll, string nodevalue)
        {
            foreach (var item in ll)
            {
                if (item.Attribute("Capability").Value == nodevalue)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Removes only the first match and returns the same list instance. The break ends the loop
        /// right after the Remove, before the enumerator can step over the changed list.
        /// </summary>
        public static List<XElement> RemoveNode(List<XElement> ll, string nodevalue)
        {
            foreach (var item in ll)
            {
                if (item.Attribute("Capability").Value == nodevalue)
                {
                    ll.Remove(item);
                    break;
                }
            }
            return ll;
        }

        /// <summary>
        /// When IsExists is true, it writes nodevalue to the Capability attribute of the first
        /// element that already holds that value. Otherwise it appends a new element whose
        /// Capability attribute is nodevalue.
        /// </summary>
        public static List<XElement> SetAttributeValue(List<XElement> ll, string nodevalue, bool IsExists)
        {
            if (IsExists == true)
            {
                foreach (var item in ll)
                {
                    if (item.Attribute("Capability").Value == nodevalue)
                    {
                        item.SetAttributeValue("Capability", nodevalue);
                        break;
                    }
                }
            }
            else
            {
                XElement xe = new XElement("Capabitily");
                // The appended element ends up named Capability, like the existing entries.
                xe.Name = "Capability";
                xe.SetAttributeValue("Capability", nodevalue);
                ll.Add(xe);
            }
            return ll;
        }

        /// <summary>
        /// Choosing game forces the Default hub and locks both hub buttons, so a game always saves
        /// HubType "0".
        /// </summary>
        private void rb_APPType_Game_Click(object sender, RoutedEventArgs e)
        {
            this.rb_HubType_Default.IsChecked = true;
            this.rb_HubType_Setting.IsEnabled = this.rb_HubType_Default.IsEnabled = false;
            
        }

        /// <summary>
        /// Choosing software unlocks the hub buttons again but leaves the current choice in place.
        /// </summary>
        private void rb_APPType_Soft_Click(object sender, RoutedEventArgs e)
        {
            this.rb_HubType_Setting.IsEnabled = this.rb_HubType_Default.IsEnabled = true;
        }
    }
}
