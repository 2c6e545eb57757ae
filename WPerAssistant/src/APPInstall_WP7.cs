/*
 * A WPF plugin page that collects XAP packages into a list held by an XAPClassViewModel and
 * installs, updates or uninstalls them on the device in UnityHandler.device. Packages arrive by
 * drag-and-drop or a file dialog, and selecting a grid row sets SelectXAP for the single-item
 * actions. Each install or uninstall action first checks the device connection, offering a modal
 * connect dialog when no device exists. It then disables the page, shows a progress bar and runs
 * the work on a BackgroundWorker, whose Completed handler re-enables the page on the UI thread.
 * The host must set ConfigurationManager before calling Start, because Start passes that reference
 * to the model.
 */
namespace WPerAssistant
{
    using FirstFloor.ModernUI.Windows.Controls;
    using log4net;
    using Microsoft.Win32;
    using Ornithopter.WP7Lib.DeviceCore;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.IO;
    using System.Text;
    using System.Windows;
    using System.Windows.Controls;
    using WPerAssistant.Model;
    using WPerAssistant.ViewsModel;
    using WPerAssistant.Windows;
    using WperHelper.Core.Interface;
    using WperHelper.Core.Model;

    [PluginInfo(Name="APPInstall", DisplayName="应用安装", GroupName="WPerAssistant", GroupDisplayName="应用助手", Type=PluginType.WP7, MainVersion=1, SubVersion=1, BuildNumber=0, GroupIndex=3, DisplayIndex=2, IsDefault=false, Memo="WP 应用游戏安装类别组元")]
    public partial class APPInstall : UserControl, IPlugin
    {
        private List<string> ChlidXapList;
        /// <summary>
        /// Runs the single-item install and uninstall; its BgWorker is replaced on every such
        /// click.
        /// </summary>
        private UnityHandler handler;
        /// <summary>
        /// The non-modal connect window, kept so repeated clicks reuse one open instance.
        /// </summary>
        private ConnectWindow wind;
        private XAPClassViewModel model;
        /// <summary>
        /// Worker for the install-all and uninstall-all batches, created anew for each batch.
        /// </summary>
        private BackgroundWorker bgWorker;
        private int InstallCount;
        /// <summary>
        /// Holds one formatted line per package that failed during install-all; it is cleared
        /// before each run and read by InstallAllWorker_Completed.
        /// </summary>
        private StringBuilder ErrorMessage;
        /// <summary>
        /// Starts as an empty XAPClass rather than null, and is replaced whenever a grid row is
        /// selected.
        /// </summary>
        private XAPClass SelectXAP;

        public APPInstall()
        {
            this.SelectXAP = new XAPClass();
            this.ChlidXapList = new List<string>();
            this.handler = new UnityHandler();
            this.model = new XAPClassViewModel();
            this.ErrorMessage = new StringBuilder();
            this.InitializeComponent();
        }

        public ICore CoreServices { get; set; }

        public IConfigurationManager ConfigurationManager { get; set; }

        public ILog Logger { get; set; }

        /// <summary>
        /// Copies the ConfigurationManager reference into the model at this moment, so a later
        /// reassignment of the property does not reach the model.
        /// </summary>
        public void Start()
        {
            this.model.ConfigurationManager = this.ConfigurationManager;
            // Binding happens here rather than in the constructor, so the grid only sees the model
            // after it has its configuration.
            this.DataContext = this.model;
        }

        public void End()
        {
        }

        private void ConnectButton_Click(object sender, RoutedEventArgs e)
        {
            if (this.wind == null)
            {
                this.wind = new ConnectWindow(null);
                // Clearing the reference on close makes the next click build a new window, since a
                // closed WPF window cannot be shown again.
                this.wind.Closed += new EventHandler(this.ConnectWindow_Closed);
            }
            this.wind.Show();
            this.wind.Activate();
        }

        private void ConnectWindow_Closed(object sender, EventArgs e)
        {
            this.wind = null;
        }

        /// <summary>
        /// Keeps a dropped file only if its extension is exactly ".xap" (an ordinal comparison) and
        /// the model's IsXAP accepts it. For example, dropping a.xap, b.XAP and c.zip passes at
        /// most a.xap to LoadXAPData.
        /// </summary>
        private void DataGrid_Drop(object sender, DragEventArgs e)
        {
            Array files = (Array) e.Data.GetData(DataFormats.FileDrop);
            List<string> list = new List<string>();
            for (int i = 0; i < files.Length; i++)
            {
                string filename = files.GetValue(i).ToString();
                if (Path.GetExtension(filename) == ".xap" && this.model.IsXAP(filename))
                {
                    list.Add(filename);
                }
            }
            this.model.LoadXAPData(list);
        }

        /// <summary>
        /// Accepts any file drop here; the drop handler does the filtering by extension and
        /// content.
        /// </summary>
        private void DataGrid_DragEnter(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                e.Effects = DragDropEffects.All;
            }
            else
            {
                e.Effects = DragDropEffects.None;
            }
        }

        private void InstallItem_Click(object sender, RoutedEventArgs e)
        {
            // With no device, a modal connect dialog blocks until it closes, and then the device
            // is checked again. A device that exists but is disconnected gets only a status
            // message, with no dialog.
            if (UnityHandler.device == null)
            {
                new ConnectWindow(null).ShowDialog();
                if (UnityHandler.device == null)
                {
                    this.txt_status.Text = LanguageResource.NoConnect;
                    return;
                }
            }
            else if (!UnityHandler.device.IsConnected())
            {
                this.txt_status.Text = LanguageResource.DeviceNotConnected;
                return;
            }
            if (this.SelectXAP == null)
            {
                return;
            }
            // Disabling the whole page blocks further clicks until InstallWorker_Completed enables
            // it again.
            this.IsEnabled = false;
            this.pb_showprogress.Visibility = Visibility.Visible;
            this.txt_status.Text = string.Format(LanguageResource.InstallForamt, this.SelectXAP.Name);
            this.SelectXAP.Status = LanguageResource.Installing;
            // A fresh worker per click means handlers from earlier clicks are not attached again
            // to the same worker.
            this.handler.BgWorker = new BackgroundWorker();
            this.handler.BgWorker.DoWork += new DoWorkEventHandler(this.handler.InstallApp);
            // InstallWorker_Completed shows e.Result as text, so the work run by
            // handler.InstallApp is expected to set a result.
            this.handler.BgWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(this.InstallWorker_Completed);
            this.handler.Run(this.SelectXAP);
        }

        private void UninstallItem_Click(object sender, RoutedEventArgs e)
        {
            if (UnityHandler.device == null)
            {
                new ConnectWindow(null).ShowDialog();
                if (UnityHandler.device == null)
                {
                    this.txt_status.Text = LanguageResource.NoConnect;
                    return;
                }
            }
            else if (!UnityHandler.device.IsConnected())
            {
                this.txt_status.Text = LanguageResource.DeviceNotConnected;
                return;
            }
            if (this.SelectXAP == null)
            {
                return;
            }
            this.IsEnabled = false;
            this.pb_showprogress.Visibility = Visibility.Visible;
            this.txt_status.Text = string.Format(LanguageResource.UnIntallStart, this.SelectXAP.Name);
            this.SelectXAP.Status = LanguageResource.UnIntalling;
            this.handler.BgWorker = new BackgroundWorker();
            // Same flow as the install click, but the worker runs
            // handler.UninstallAppFromXAPClass.
            this.handler.BgWorker.DoWork += new DoWorkEventHandler(this.handler.UninstallAppFromXAPClass);
            this.handler.BgWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(this.UninstallWorker_Completed);
            this.handler.Run(this.SelectXAP);
        }

        private void RemoveItem_Click(object sender, RoutedEventArgs e)
        {
            if (this.dg_list.SelectedIndex != -1 && this.SelectXAP != null)
            {
                // The item leaves the model's list first, and then its unpacked folder is deleted.
                // The folder is the configured CachedDir (default BaseDirectory\UnZip) plus the
                // package file name without its extension; for example, D:\pkg\Game.xap maps to
                // ...\UnZip\Game.
                this.model.RemoveItem(this.SelectXAP);
                string pluginConfiguration = this.ConfigurationManager.GetPluginConfiguration<string>("WPerAssistant", "Setting", "CachedDir", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "UnZip"));
                string folder = string.Format(@"{0}\{1}", pluginConfiguration, Path.GetFileNameWithoutExtension(this.SelectXAP.FileName));
                // As in Clear_Click, a folder never unpacked or already deleted is skipped.
                if (Directory.Exists(folder))
                {
                    Directory.Delete(folder, true);
                }
            }
            // The detail panel is cleared even when nothing was selected.
            this.grid_showmessage.DataContext = null;
        }

        private void InfoItem_Click(object sender, RoutedEventArgs e)
        {
            if (this.dg_list.SelectedIndex != -1)
            {
                new XapInfoPage(this.dg_list.SelectedItem as XAPClass).ShowDialog();
            }
        }

        /// <summary>
        /// When the selection becomes -1, for example after a removal, SelectXAP and the detail
        /// panel keep their previous item.
        /// </summary>
        private void DataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this.dg_list.SelectedIndex != -1)
            {
                this.SelectXAP = this.dg_list.SelectedItem as XAPClass;
                this.grid_showmessage.DataContext = this.SelectXAP;
            }
        }

        private void InstallAll_Click(object sender, RoutedEventArgs e)
        {
            // An empty list returns before any connection check, so no dialog appears.
            if (this.dg_list.Items.Count <= 0)
            {
                return;
            }
            if (UnityHandler.device == null)
            {
                new ConnectWindow(null).ShowDialog();
                if (UnityHandler.device == null)
                {
                    this.txt_status.Text = LanguageResource.NoConnect;
                    return;
                }
            }
            else if (!UnityHandler.device.IsConnected())
            {
                this.txt_status.Text = LanguageResource.DeviceNotConnected;
                return;
            }
            this.IsEnabled = false;
            this.InstallCount = 0;
            this.pb_showprogress.Visibility = Visibility.Visible;
            this.bgWorker = new BackgroundWorker();
            this.bgWorker.DoWork += new DoWorkEventHandler(this.InstallAllWorker_DoWork);
            this.bgWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(this.InstallAllWorker_Completed);
            // Clearing the message before the worker starts makes the summary list only this run's
            // failures.
            this.ErrorMessage.Clear();
            // No argument is passed: the worker reads the model's list directly.
            this.bgWorker.RunWorkerAsync();
        }

        private void UninstallAll_Click(object sender, RoutedEventArgs e)
        {
            if (this.dg_list.Items.Count <= 0)
            {
                return;
            }
            if (UnityHandler.device == null)
            {
                new ConnectWindow(null).ShowDialog();
                if (UnityHandler.device == null)
                {
                    this.txt_status.Text = LanguageResource.NoConnect;
                    return;
                }
            }
            else if (!UnityHandler.device.IsConnected())
            {
                this.txt_status.Text = LanguageResource.DeviceNotConnected;
                return;
            }
            this.IsEnabled = false;
            this.InstallCount = 0;
            this.pb_showprogress.Visibility = Visibility.Visible;
            this.bgWorker = new BackgroundWorker();
            this.bgWorker.DoWork += new DoWorkEventHandler(this.UninstallAllWorker_DoWork);
            this.bgWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(this.UninstallAllWorker_Completed);
            // Unlike install-all, this batch keeps no error text; results are recorded only in
            // each item's Status.
            this.bgWorker.RunWorkerAsync();
        }

        private void Clear_Click(object sender, RoutedEventArgs e)
        {
            // Resolves the same cache directory as RemoveItem_Click, so folders are found by the
            // same name rule.
            string str = this.ConfigurationManager.GetPluginConfiguration<string>("WPerAssistant", "Setting", "CachedDir", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "UnZip"));
            if (this.dg_list.Items.Count > 0)
            {
                foreach (object current in this.dg_list.Items)
                {
                    // Each grid item is treated as an XAPClass, because the grid is bound to the
                    // model's XAPClass list.
                    XAPClass xAPClass = current as XAPClass;
                    string folder = string.Format(@"{0}\{1}", str, Path.GetFileNameWithoutExtension(xAPClass.FileName));
                    if (Directory.Exists(folder))
                    {
                        Directory.Delete(folder, true);
                    }
                }
            }
            this.grid_showmessage.DataContext = null;
            // The list is emptied only after the folder names are read from its items.
            this.model.XAPItems.Clear();
        }

        private void Add_Click(object sender, RoutedEventArgs e)
        {
            // Multiselect lets one dialog add several packages; each file is still checked with
            // IsXAP.
            OpenFileDialog dialog = new OpenFileDialog
            {
                DefaultExt = ".xap",
                Filter = "XAP┬„Ė³╝ė £šå??(*.xap)|*.xap",
                Title = "jiti??xap",
                Multiselect = true
            };
            // ShowDialog returns false on cancel, and nothing is loaded then.
            if (!dialog.ShowDialog().Value)
            {
                return;
            }
            List<string> list = new List<string>();
            string[] fileNames = dialog.FileNames;
            for (int i = 0; i < fileNames.Length; i++)
            {
                string filename = fileNames[i];
                if (this.model.IsXAP(filename))
                {
                    list.Add(filename);
                }
            }
            this.model.LoadXAPData(list);
        }

        /// <summary>
        /// Runs on the worker thread. Items are handled in list order, and each one ends with its
        /// own Status of OK, error or not installed, so the grid shows the outcome per package.
        /// The packages are read from the model's list, which the grid shows: the grid's own items
        /// belong to the UI thread.
        /// </summary>
        private void InstallAllWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            for (int i = 0; i < this.model.XAPItems.Count; i++)
            {
                XAPClass xap = this.model.XAPItems[i];
                // Invoke is synchronous, so the status text changes on the UI thread before this
                // package's install begins.
                this.Dispatcher.Invoke(new Action(() => this.txt_status.Text = string.Format(LanguageResource.InstallForamt, xap.Name)));
                xap.Status = LanguageResource.Installing;
                try
                {
                    RemoteApplication application;
                    // An installed package is updated in place and then fetched again. A package
                    // that is not installed is installed new, with its Guid used for both
                    // identifiers.
                    if (UnityHandler.device.IsApplicationInstalled(xap.Guid))
                    {
                        UnityHandler.device.GetApplication(xap.Guid).UpdateApplication(xap.Genre, "", xap.FileName);
                        application = UnityHandler.device.GetApplication(xap.Guid);
                    }
                    else
                    {
                        application = UnityHandler.device.InstallApplication(xap.Guid, xap.Guid, xap.Genre, "", xap.FileName);
                    }
                    // Icon and manifest data are applied in both the update and the fresh-install
                    // case.
                    this.handler.SetAppInfo(application, xap.IconPath, xap.XMLPath);
                    xap.Status = LanguageResource.InstallOk;
                }
                catch
                {
                    xap.Status = LanguageResource.InstallERROR;
                    this.ErrorMessage.Append(string.Format(LanguageResource.InstallappnameERROR, xap.Name));
                }
            }
            this.bgWorker.DoWork -= new DoWorkEventHandler(this.InstallAllWorker_DoWork);
        }

        /// <summary>
        /// Runs on the UI thread after the loop has handled every item.
        /// </summary>
        private void InstallAllWorker_Completed(object sender, RunWorkerCompletedEventArgs e)
        {
            this.IsEnabled = true;
            this.pb_showprogress.Visibility = Visibility.Collapsed;
            this.txt_status.Text = "";
            string message;
            if (this.ErrorMessage.Length > 0)
            {
                // Any recorded failure turns the summary into the list of failed names; otherwise
                // the all-OK message is shown.
                message = string.Format(LanguageResource.InstallErrorList, this.ErrorMessage.ToString());
            }
            else
            {
                message = LanguageResource.InstallAllOk;
            }
            ModernDialog.ShowMessage(message, LanguageResource.Tip, MessageBoxButton.OK);
            this.bgWorker.RunWorkerCompleted -= new RunWorkerCompletedEventHandler(this.InstallWorker_Completed);
            // The worker is disposed here, and the next batch click creates a new one.
            this.bgWorker.Dispose();
        }

        private void UninstallAllWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            for (int i = 0; i < this.model.XAPItems.Count; i++)
            {
                XAPClass xap = this.model.XAPItems[i];
                this.Dispatcher.Invoke(new Action(() => this.txt_status.Text = string.Format(LanguageResource.UnIntallStart, xap.Name)));
                xap.Status = LanguageResource.UnIntalling;
                try
                {
                    // Each package ends in one of three states: uninstalled, not installed, or
                    // uninstall error.
                    if (UnityHandler.device.IsApplicationInstalled(xap.Guid))
                    {
                        UnityHandler.device.GetApplication(xap.Guid).Uninstall();
                        xap.Status = LanguageResource.UnintallOk;
                    }
                    else
                    {
                        xap.Status = LanguageResource.NotInstalled;
                    }
                }
                catch
                {
                    xap.Status = LanguageResource.UnintallERROR;
                }
            }
            this.bgWorker.DoWork -= new DoWorkEventHandler(this.UninstallAllWorker_DoWork);
        }

        /// <summary>
        /// The summary text is the same whatever each item's outcome; the per-package results are
        /// only in each item's Status.
        /// </summary>
        private void UninstallAllWorker_Completed(object sender, RunWorkerCompletedEventArgs e)
        {
            this.IsEnabled = true;
            this.txt_status.Text = LanguageResource.UnintallAllOk;
            this.pb_showprogress.Visibility = Visibility.Collapsed;
            ModernDialog.ShowMessage(LanguageResource.UnintallAllOk, LanguageResource.Tip, MessageBoxButton.OK);
            this.bgWorker.RunWorkerCompleted -= new RunWorkerCompletedEventHandler(this.UninstallWorker_Completed);
            this.bgWorker.Dispose();
        }

        /// <summary>
        /// Shows the worker's result text as both the status and its tooltip, so long text can be
        /// read in full.
        /// </summary>
        private void InstallWorker_Completed(object sender, RunWorkerCompletedEventArgs e)
        {
            this.IsEnabled = true;
            this.pb_showprogress.Visibility = Visibility.Collapsed;
            this.txt_status.Text = e.Result.ToString();
            this.txt_status.ToolTip = e.Result.ToString();
        }

        private void UninstallWorker_Completed(object sender, RunWorkerCompletedEventArgs e)
        {
            this.IsEnabled = true;
            this.pb_showprogress.Visibility = Visibility.Collapsed;
            this.txt_status.Text = e.Result.ToString();
            this.txt_status.ToolTip = e.Result.ToString();
        }
    }
}
