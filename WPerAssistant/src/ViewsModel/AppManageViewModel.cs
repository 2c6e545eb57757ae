using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Media.Imaging;

using System.Xml;
using System.Xml.Linq;
using System.IO;
using Ionic.Zip;
using Ornithopter.WP7Lib.DeviceCore;
using System.Windows.Resources;
using System.ComponentModel;
using System.Windows.Threading;
using WperHelper.Core.Interface;

namespace WPerAssistant.ViewsModel
{
    public class AppManageViewModel : INotifyPropertyChanged
    {
        #region fields

        /// <summary>
        /// One worker serves both load modes. Each runload call attaches the handler for its mode,
        /// and that handler detaches itself at the end of its run, so a later call with the other
        /// mode does not fire both. Calling runload while the worker is still busy makes
        /// RunWorkerAsync throw InvalidOperationException.
        /// </summary>
        public BackgroundWorker loaddatabg = new BackgroundWorker();

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// This holds the direction for the next AppSort call. When it is false, the next sort is
        /// descending by Guid and the flag becomes true. When it is true, the next sort is
        /// ascending and the flag becomes false. It starts false, so the first sort after
        /// construction is descending.
        /// </summary>
        private bool isSort { get; set; }

        /// <summary>
        /// LoadData sets this to true after the app loop, once AppSort has been queued.
        /// </summary>
        private bool _isLoad; //判断数据是否加载完

        private ObservableCollection<WPApps> _WPAppsItems;//所有的app集合
        private ObservableCollection<WPAppFiles> _WPFilesItems;

        private IConfigurationManager configurationManager;

        public IConfigurationManager ConfigurationManager
        {
            get { return configurationManager; }
            set { configurationManager = value; }
        }

        /// <summary>
        /// LoadFiles reads from this app's isolated store, so it must be set before runload is
        /// called with "IsSection".
        /// </summary>
        private RemoteApplication loadingApp;
        #endregion
        public AppManageViewModel()
        {
            this.loaddatabg.WorkerReportsProgress = true;
            this.WPAppsItems = new ObservableCollection<WPApps>();
            this.WPFilesItems = new ObservableCollection<WPAppFiles>();
        }

        /// <summary>
        /// The setter raises no PropertyChanged, so AppSort raises it by hand after it swaps in a
        /// new collection.
        /// </summary>
        public ObservableCollection<WPApps> WPAppsItems
        {
            get { return this._WPAppsItems; }
            set
            {
                this._WPAppsItems = value;
            }
        }

        public ObservableCollection<WPAppFiles> WPFilesItems
        {
            get { return this._WPFilesItems; }
            set
            {
                this._WPFilesItems = value;
            }
        }

        public bool isLoad
        {
            get
            {
                return this._isLoad;
            }
            set
            {
                this._isLoad = value;
            }
        }

        public RemoteApplication LoadingApp
        {
            get { return loadingApp; }
            set { loadingApp = value; }
        }

        public void RemoveApp(WPApps app)
        {
            this.WPAppsItems.Remove(app);
        }

        /// <summary>
        /// The value argument is passed to RunWorkerAsync, and only the "IsSection" path reads it,
        /// as the directory to list. "IsAllApp" clears the app list on the calling thread before
        /// the worker starts. With any other mode no handler is attached, so the worker runs and
        /// does nothing.
        /// </summary>
        public void runload(string value, string mode)
        {
            if (mode == "IsAllApp")
            {
                this.WPAppsItems.Clear();
                this.loaddatabg.DoWork += new DoWorkEventHandler(this.LoadAllApp);
            }
            else if (mode == "IsSection")
            {
                this.loaddatabg.DoWork += new DoWorkEventHandler(this.LoadSectionApp);  
            }
            this.loaddatabg.RunWorkerAsync(value);
        }

        void LoadAllApp(object e, DoWorkEventArgs o)
        {
            this.LoadData();
            // The handler detaches only after LoadData returns normally. If LoadData throws, the
            // handler stays attached.
            this.loaddatabg.DoWork -= new DoWorkEventHandler(this.LoadAllApp);

        }
        void LoadSectionApp(object e, DoWorkEventArgs o)
        {
            // o.Argument is the value given to RunWorkerAsync, so a null value throws here.
            this.LoadFiles(o.Argument.ToString());
            this.loaddatabg.DoWork -= new DoWorkEventHandler(this.LoadSectionApp);
        }

        /// <summary>
        /// 从设备加载所有的WP应用程序
        /// </summary>
        public void LoadData()
        {
            // The cache root comes from plugin configuration, and the base directory plus
            // "CacheFiles" is the fallback.
            string CacheFolder= this.ConfigurationManager.GetPluginConfiguration<string>("CacheFolder", "AppFile", "Cache", AppDomain.CurrentDomain.BaseDirectory + "CacheFiles");

            foreach (RemoteApplication app in UnityHandler.device.GetInstalledApplications())
            {
                WPApps wpapp = new WPApps();
                wpapp.Guid = app.ProductID;
                wpapp.WPapp = app;

                // Invoke is synchronous, so the worker waits on each app. Apps are added in the
                // order the device returns them, and each store read runs on the UI thread.
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    if (app.GetIsolatedStore().DirectoryExists("Shared\\Media"))
                    {
                        if (app.GetIsolatedStore().FileExists(string.Format("{0}\\_default.jpg", "Shared\\Media")))
                        {
                            app.GetIsolatedStore().ReceiveFile(string.Format("{0}\\_default.jpg", "Shared\\Media"), @"" + CacheFolder + "/" + app.ProductID.ToString() + "/" + "_default.jpg", true);

                            byte[] data;

                            // The file is read into a byte array and decoded from a MemoryStream,
                            // so the image does not hold the cached file open once the reader
                            // closes.
                            using (BinaryReader reader = new BinaryReader(File.Open(@"" + CacheFolder + "/" + app.ProductID.ToString() + "/" + "_default.jpg", FileMode.Open)))
                            {
                                FileInfo file = new FileInfo(@"" + CacheFolder + "/" + app.ProductID.ToString() + "/" + "_default.jpg");

                                // The length is cast to int, so the whole file is read in one
                                // call.
                                data = reader.ReadBytes((int)file.Length);

                                reader.Close();

                                BitmapImage image = new BitmapImage();

                                image.BeginInit();

                                image.StreamSource = new MemoryStream(data);

                                image.EndInit();

                                image.CacheOption = BitmapCacheOption.OnLoad;

                                wpapp.Icon = image;
                            }
                        }

                        if (app.GetIsolatedStore().FileExists(string.Format("{0}\\WMAppManifest.xml", "Shared\\Media")))
                        {
                            app.GetIsolatedStore().ReceiveFile(string.Format("{0}\\WMAppManifest.xml", "Shared\\Media"), @"" + CacheFolder + "/" + app.ProductID.ToString() + "/" + "WMAppManifest.xml", true);

                            if (File.Exists(@"" + CacheFolder + "/" + app.ProductID.ToString() + "/" + "WMAppManifest.xml"))
                            {
                                XmlReaderSettings settings = new XmlReaderSettings();
                                // DTDs are ignored and no resolver is set, so parsing the copied
                                // manifest fetches nothing outside the file.
                                settings.DtdProcessing = DtdProcessing.Ignore;
                                settings.XmlResolver = null;

                                XDocument document;
                                using (XmlReader xmlReader = XmlReader.Create(@"" + CacheFolder + "/" + app.ProductID.ToString() + "/" + "WMAppManifest.xml", settings))
                                {
                                    document = XDocument.Load(xmlReader);
                                }
                                // Only the first App element is used. A manifest with no App
                                // element makes element[0] throw inside the Invoke call, and that
                                // stops the loop.
                                List<XElement> element = document.Descendants("App").ToList();

                                // A missing Title or Version attribute becomes an empty string
                                // rather than null.
                                wpapp.Name = (element[0].Attribute("Title") != null) ? element[0].Attribute("Title").Value : "";
                                wpapp.Version = (element[0].Attribute("Version") != null) ? element[0].Attribute("Version").Value : "";
                            }
                        }
                    }

                    // The app is added even when its store has no media folder. In that case Name,
                    // Version and Icon are left unset and only Guid and WPapp are filled.
                    this.WPAppsItems.Add(wpapp);
                }));
            }

            // The sort is queued with BeginInvoke, so isLoad may be true before the sorted
            // collection has replaced the unsorted one.
            AppSort();
            this.isLoad = true;
        }

        /// <summary>
        /// 从该设备的应用程序中加载所有的文件
        /// </summary>
        /// <param name="FileName"></param>
        public void LoadFiles(string FileName)
        {
            // The clear is queued before any add in this call. Same-priority dispatcher operations
            // run in order, so the adds land in an empty list.
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                this.WPFilesItems.Clear()
            ));

            List<RemoteFileInfo> files=new List<RemoteFileInfo>();

            try
            {
               // Any failure leaves the list empty, including a null LoadingApp or a bad path, and
               // the view then shows no files.
               files = this.LoadingApp.GetIsolatedStore().GetDirectoryListing(FileName);
            }
            catch { }

            foreach (RemoteFileInfo fileinfo in files)
            {
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    // FileSize is in kilobytes, rounded to two places; for example, 1536 bytes
                    // becomes 1.5. Directories get 0 and CanLoad false, and plain files get
                    // CanLoad true.
                    this.WPFilesItems.Add(new WPAppFiles()
                    {
                        FileName = UnityHandler.GetPath(fileinfo.Name),
                        FileSize = (fileinfo.IsDirectory()) ? 0.0 : Math.Round((double)fileinfo.Length / 1024.0, 2),
                        FileIco = UnityHandler.GetFileType(fileinfo.IsDirectory(), fileinfo.Name),
                        LastAccessTime = fileinfo.LastAccessTime,
                        FileAttributes = fileinfo.FileAttribute,
                        FileType = UnityHandler.GetFileType(fileinfo.FileAttribute.ToString()),
                        IsDirectory = fileinfo.IsDirectory(),
                        CanLoad = !fileinfo.IsDirectory(),
                        ISOFile = this.LoadingApp.GetIsolatedStore()
                    });
                }));
            }
        }

         /// <summary>
         /// 排序
         /// </summary>
        public void AppSort()
        {
            if (this.isSort)
            {
                Dispatcher dispatcher = Application.Current.Dispatcher;
                dispatcher.BeginInvoke(new Action(() =>
                {
                    // A new collection instance replaces the old one, so bindings only see it
                    // through the PropertyChanged raised on the next line. The flag flips inside
                    // the queued action, so two quick calls both read the old direction.
                    this.WPAppsItems = new ObservableCollection<WPApps>(this.WPAppsItems.OrderBy(e => e.Guid));
                    this.RaisePropertyChanged("WPAppsItems");
                    this.isSort = false;
                }));
            }
            else
            {
                Dispatcher dispatch = Application.Current.Dispatcher;
                dispatch.BeginInvoke(new Action(() =>
                {
                    this.WPAppsItems = new ObservableCollection<WPApps>(this.WPAppsItems.OrderByDescending(e => e.Guid));
                    this.RaisePropertyChanged("WPAppsItems");
                    this.isSort = true;
                }));
            }
        }

        private void RaisePropertyChanged(string propertyName)
        {
            // The handler is copied to a local first, so a subscriber removed between the null
            // check and the call cannot cause a null invocation.
            PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
