/*
 * Hosts a plugin user control that lists the applications on a connected device, lets the user
 * browse and edit each app's isolated storage, and backs up, restores or removes per-app backup
 * folders on the PC. The host sets CoreServices, ConfigurationManager and Logger, then calls
 * Start, which binds the view model and defers the first app load to the Loaded event. Long
 * operations run on a BackgroundWorker owned either by the view model (app and file listing) or by
 * the UnityHandler (uninstall, transfers, backup, restore). Each operation that starts a worker
 * disables the control and shows the progress bar, and its completion handler re-enables it. The
 * current folder inside an app's store lives in the txt_path text box, which the file handlers
 * read and write as shared state.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using FirstFloor.ModernUI.Windows.Controls;
using Ornithopter.WP7Lib.DeviceCore;
using WperHelper.Core.Interface;
using WperHelper.Core.Model;
using WPerAssistant.ViewsModel;

namespace WPerAssistant {

    /// <summary>
    /// AppManage
    /// </summary>
    [PluginInfo(GroupDisplayName="应用助手", GroupName="WPerAssistant", GroupIndex=3, DisplayName="应用管理", Name="AppManage", DisplayIndex=3, MainVersion=1, SubVersion=0, BuildNumber=0, IsDefault=false, Memo="WP 应用游戏管理类别组元", Type=WperHelper.Core.Model.PluginType.LeftMainPlugin)]
    public partial class AppManage : System.Windows.Controls.UserControl, WperHelper.Core.Interface.IPlugin {

        /// <summary>
        /// Holds the app list, the listing worker and the isLoad flag, and becomes the DataContext
        /// once Start runs.
        /// </summary>
        private AppManageViewModel viewModel;
        /// <summary>
        /// Tests the device connection and owns the BgWorker used for uninstall, transfers, backup
        /// and restore. Each of those operations reassigns that property, so completion handlers
        /// reach the current worker through it.
        /// </summary>
        private UnityHandler unityHandler;
        /// <summary>
        /// Destination folder chosen in ExportFile_Click or MoveFile_Click and read later by the
        /// matching DoWork method on the worker thread.
        /// </summary>
        private string exportPath;
        /// <summary>
        /// Set on the UI thread in mbtn_AddFiles_Click so that AddFiles_DoWork can read the chosen
        /// paths without touching the dialog or text box from the worker thread.
        /// </summary>
        private string[] uploadFiles;
        private string uploadDirectory;
        /// <summary>
        /// True when txt_path was empty at the moment a transfer started; the DoWork methods rely
        /// on this captured value because WPF controls can only be read on their owning thread.
        /// </summary>
        private bool isRootPath;
        /// <summary>
        /// These three are set by the plugin host through the public properties below;
        /// ConfigurationManager must be set before Start and before any handler that reads the
        /// backup or export settings.
        /// </summary>
        private ICore coreServices;
        private IConfigurationManager configurationManager;
        private log4net.ILog logger;

        /// <summary>
        /// The view model and handler are created before InitializeComponent so they already exist
        /// if XAML-wired handlers fire during initialization; the DataContext is not assigned until
        /// Start.
        /// </summary>
        public AppManage() {
            viewModel = new AppManageViewModel();
            unityHandler = new UnityHandler();
            InitializeComponent();
        }

        public WperHelper.Core.Interface.ICore CoreServices {
            get {
                return this.coreServices;
            }
            set {
                this.coreServices = value;
            }
        }

        public WperHelper.Core.Interface.IConfigurationManager ConfigurationManager {
            get {
                return this.configurationManager;
            }
            set {
                this.configurationManager = value;
            }
        }

        public log4net.ILog Logger {
            get {
                return this.logger;
            }
            set {
                this.logger = value;
            }
        }

        /// <summary>
        /// Must run after ConfigurationManager is assigned, because the view model receives the
        /// reference at this point and later reassignments of the property are not passed on to it.
        /// </summary>
        public void Start() {
            viewModel.ConfigurationManager = ConfigurationManager;
            this.DataContext = viewModel;
            this.Loaded += new RoutedEventHandler(AppManage_Loaded);
        }

        public void End() {
        }

        /// <summary>
        /// Loaded can fire each time the control enters the visual tree; LoadApps returns early
        /// while the view model's isLoad flag is set, so a repeat does not reload the list.
        /// </summary>
        private void AppManage_Loaded(object sender, RoutedEventArgs e) {
            this.LoadApps();
        }

        /// <summary>
        /// A disconnected device clears the list and resets isLoad so that the next load starts
        /// fresh. Otherwise the view switches to the app list, the control is locked, and the view
        /// model loads from an empty path; LoadApps_RunWorkerCompleted unlocks it.
        /// </summary>
        private void LoadApps() {
            if (!unityHandler.IsConnected()) {
                viewModel.isLoad = false;
                viewModel.WPAppsItems.Clear();
                return;
            }
            if (viewModel.isLoad) {
                return;
            }
            txt_status.Text = ProtectedStrings.StringTable.Get(1096);
            list_app.Visibility = Visibility.Visible;
            mbtn_back.Visibility = Visibility.Collapsed;
            dg_filelist.Visibility = Visibility.Collapsed;
            this.IsEnabled = false;
            pb_loadshow.Visibility = Visibility.Visible;
            // If the previous listing worker is still busy no new one is started; the control
            // stays locked until that earlier worker's completion handler re-enables it.
            if (viewModel.loaddatabg.IsBusy) {
                return;
            }
            // A fresh worker is needed each time because the completion handlers dispose the
            // previous one; the completion handler is attached before runload is called.
            viewModel.loaddatabg = new BackgroundWorker();
            viewModel.loaddatabg.RunWorkerCompleted += new RunWorkerCompletedEventHandler(LoadApps_RunWorkerCompleted);
            viewModel.runload("", ProtectedStrings.StringTable.Get(1114));
        }

        /// <summary>
        /// Reloads the folder named by txt_path inside the selected app's store. It reads
        /// list_app.SelectedItem without a null check, so an app must be selected before this is
        /// called.
        /// </summary>
        private void LoadFiles() {
            if (!unityHandler.IsConnected()) {
                return;
            }
            this.IsEnabled = false;
            pb_loadshow.Visibility = Visibility.Visible;
            txt_status.Text = ProtectedStrings.StringTable.Get(1132);
            viewModel.LoadingApp = (list_app.SelectedItem as WPApps).WPapp;
            if (viewModel.loaddatabg.IsBusy) {
                return;
            }
            viewModel.loaddatabg = new BackgroundWorker();
            viewModel.loaddatabg.RunWorkerCompleted += new RunWorkerCompletedEventHandler(LoadFiles_RunWorkerCompleted);
            viewModel.runload(txt_path.Text, ProtectedStrings.StringTable.Get(1154));
        }

        /// <summary>
        /// Runs on the UI thread after the app list has loaded, and also refreshes the
        /// backup-related buttons.
        /// </summary>
        private void LoadApps_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e) {
            // Reads the backup root from plugin configuration, passing as the last argument a
            // value formatted from the application's base directory.
            string backupPath = ConfigurationManager.GetPluginConfiguration<string>(ProtectedStrings.StringTable.Get(1176), ProtectedStrings.StringTable.Get(1206), ProtectedStrings.StringTable.Get(1250), string.Format(ProtectedStrings.StringTable.Get(1278), AppDomain.CurrentDomain.BaseDirectory));
            // Restore, delete and view-backup are enabled only when the backup root exists and has
            // at least one subfolder; for example, a root holding only loose files disables all
            // three.
            if (Directory.Exists(backupPath) && Directory.GetDirectories(backupPath).Length != 0) {
                mbtn_restore.IsEnabled = true;
                mbtn_Deleted.IsEnabled = true;
                mbtn_checkBackup.IsEnabled = true;
            } else {
                mbtn_restore.IsEnabled = false;
                mbtn_Deleted.IsEnabled = false;
                mbtn_checkBackup.IsEnabled = false;
            }
            // Backup is offered whenever the list has at least one app.
            mbtn_backup.IsEnabled = list_app.Items.Count != 0;
            this.IsEnabled = true;
            pb_loadshow.Visibility = Visibility.Collapsed;
            txt_status.Text = "";
            // A new delegate to the same method removes the earlier subscription because delegates
            // compare equal by target and method.
            viewModel.loaddatabg.RunWorkerCompleted -= new RunWorkerCompletedEventHandler(LoadApps_RunWorkerCompleted);
            viewModel.loaddatabg.Dispose();
        }

        /// <summary>
        /// Shared by LoadFiles, the app double-click and the browse button; unlike the app
        /// completion it leaves the backup buttons unchanged.
        /// </summary>
        private void LoadFiles_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e) {
            this.IsEnabled = true;
            pb_loadshow.Visibility = Visibility.Collapsed;
            txt_status.Text = "";
            viewModel.loaddatabg.RunWorkerCompleted -= new RunWorkerCompletedEventHandler(LoadFiles_RunWorkerCompleted);
            viewModel.loaddatabg.Dispose();
        }

        /// <summary>
        /// Clearing isLoad forces LoadApps to fetch the list again instead of returning early.
        /// </summary>
        private void mbtn_myapp_Click(object sender, RoutedEventArgs e) {
            viewModel.isLoad = false;
            LoadApps();
        }

        /// <summary>
        /// Moves up one level: when txt_path contains the first table string, it is cut at the last
        /// occurrence of the second. For a path made of x, the second string and y, the result is
        /// x. An empty result, or a path without the first string, means the root has been reached,
        /// so the back button is disabled.
        /// </summary>
        private void mbtn_back_Click(object sender, RoutedEventArgs e) {
            if (txt_path.Text.Contains(ProtectedStrings.StringTable.Get(1328))) {
                txt_path.Text = txt_path.Text.Substring(0, txt_path.Text.LastIndexOf(ProtectedStrings.StringTable.Get(1334)));
                if (string.IsNullOrEmpty(txt_path.Text)) {
                    mbtn_back.IsEnabled = false;
                }
            } else {
                mbtn_back.IsEnabled = false;
            }
            LoadFiles();
        }

        /// <summary>
        /// Switches from the app list to the file grid and loads the root (empty path) of the
        /// selected app's store; with nothing selected the double-click is ignored.
        /// </summary>
        private void list_app_MouseDoubleClick(object sender, MouseButtonEventArgs e) {
            if (list_app.SelectedIndex == -1) {
                return;
            }
            list_app.Visibility = Visibility.Collapsed;
            dg_filelist.Visibility = Visibility.Visible;
            this.IsEnabled = false;
            mbtn_back.Visibility = Visibility.Visible;
            pb_loadshow.Visibility = Visibility.Visible;
            txt_status.Text = ProtectedStrings.StringTable.Get(1340);
            viewModel.LoadingApp = (list_app.SelectedItem as WPApps).WPapp;
            // As in LoadApps, a busy worker leaves the control locked until its own completion
            // handler runs.
            if (viewModel.loaddatabg.IsBusy) {
                return;
            }
            viewModel.loaddatabg = new BackgroundWorker();
            viewModel.loaddatabg.RunWorkerCompleted += new RunWorkerCompletedEventHandler(LoadFiles_RunWorkerCompleted);
            viewModel.runload("", ProtectedStrings.StringTable.Get(1362));
        }

        /// <summary>
        /// Binds the details panel to the selected app and refreshes the backup buttons for that
        /// app alone.
        /// </summary>
        private void list_app_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            // The backup root is read before the selection check, so it is fetched even when the
            // selection has been cleared.
            string backupPath = ConfigurationManager.GetPluginConfiguration<string>(ProtectedStrings.StringTable.Get(1384), ProtectedStrings.StringTable.Get(1414), ProtectedStrings.StringTable.Get(1458), string.Format(ProtectedStrings.StringTable.Get(1486), AppDomain.CurrentDomain.BaseDirectory));
            if (list_app.SelectedIndex == -1) {
                grid_appdata.DataContext = null;
                return;
            }
            grid_appdata.DataContext = list_app.SelectedItem as WPApps;
            // Each app's backups live in a subfolder of the backup root named by its Guid.
            string appBackupPath = Path.Combine(backupPath, (list_app.SelectedItem as WPApps).Guid.ToString());
            // Any file or subfolder counts as a backup: a Guid folder holding a single file
            // enables the buttons, while a missing or empty one disables them.
            if (Directory.Exists(appBackupPath)
                && (Directory.GetDirectories(appBackupPath).Length != 0 || Directory.GetFiles(appBackupPath).Length != 0)) {
                mbtn_Deleted.IsEnabled = true;
                mbtn_restore.IsEnabled = true;
                mbtn_checkBackup.IsEnabled = true;
            } else {
                mbtn_Deleted.IsEnabled = false;
                mbtn_restore.IsEnabled = false;
                mbtn_checkBackup.IsEnabled = false;
            }
        }

        /// <summary>
        /// Follows the same sequence as the app double-click, started from a button instead.
        /// </summary>
        private void BrowseApp_Click(object sender, RoutedEventArgs e) {
            if (list_app.SelectedIndex == -1) {
                return;
            }
            list_app.Visibility = Visibility.Collapsed;
            dg_filelist.Visibility = Visibility.Visible;
            this.IsEnabled = false;
            mbtn_back.Visibility = Visibility.Visible;
            pb_loadshow.Visibility = Visibility.Visible;
            txt_status.Text = ProtectedStrings.StringTable.Get(1536);
            viewModel.LoadingApp = (list_app.SelectedItem as WPApps).WPapp;
            if (viewModel.loaddatabg.IsBusy) {
                return;
            }
            viewModel.loaddatabg = new BackgroundWorker();
            viewModel.loaddatabg.RunWorkerCompleted += new RunWorkerCompletedEventHandler(LoadFiles_RunWorkerCompleted);
            viewModel.runload("", ProtectedStrings.StringTable.Get(1558));
        }

        /// <summary>
        /// The clicked button's Tag carries the RemoteApplication; device errors are shown in a
        /// dialog, while other exception types propagate.
        /// </summary>
        private void LaunchApp_Click(object sender, RoutedEventArgs e) {
            try {
                ((sender as Button).Tag as RemoteApplication).Launch();
            } catch (SmartDeviceException ex) {
                ModernDialog.ShowMessage(ex.Message, ProtectedStrings.StringTable.Get(1580), MessageBoxButton.OK);
            }
        }

        /// <summary>
        /// Uses the same Tag convention as LaunchApp_Click and shows device errors the same way.
        /// </summary>
        private void TerminateApp_Click(object sender, RoutedEventArgs e) {
            try {
                ((sender as Button).Tag as RemoteApplication).TerminateRunningInstances();
            } catch (SmartDeviceException ex) {
                ModernDialog.ShowMessage(ex.Message, ProtectedStrings.StringTable.Get(1588), MessageBoxButton.OK);
            }
        }

        /// <summary>
        /// Only the product ID is taken from the Tag; it is handed to unityHandler.Run after both
        /// worker handlers are attached and the control has been locked.
        /// </summary>
        private void UninstallApp_Click(object sender, RoutedEventArgs e) {
            try {
                Guid productId = ((sender as Button).Tag as RemoteApplication).ProductID;
                unityHandler.BgWorker = new BackgroundWorker();
                unityHandler.BgWorker.DoWork += new DoWorkEventHandler(unityHandler.UninstallAppFromGuid);
                unityHandler.BgWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(Uninstall_RunWorkerCompleted);
                this.IsEnabled = false;
                pb_loadshow.Visibility = Visibility.Visible;
                unityHandler.Run(productId);
            } catch (SmartDeviceException ex) {
                ModernDialog.ShowMessage(ex.Message, ProtectedStrings.StringTable.Get(1596), MessageBoxButton.OK);
            }
        }

        /// <summary>
        /// Removes the item that is selected when the worker finishes and shows e.Result as text;
        /// reading e.Result throws if the worker ended with an error.
        /// </summary>
        private void Uninstall_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e) {
            viewModel.RemoveApp(list_app.SelectedItem as WPApps);
            this.IsEnabled = true;
            pb_loadshow.Visibility = Visibility.Collapsed;
            ModernDialog.ShowMessage(e.Result.ToString(), "", MessageBoxButton.OK);
        }

        /// <summary>
        /// Only directory rows open. The row's FileName becomes the new txt_path as-is, so it
        /// serves directly as the folder path passed to LoadFiles.
        /// </summary>
        private void dg_filelist_MouseDoubleClick(object sender, MouseButtonEventArgs e) {
            if (dg_filelist.SelectedIndex == -1) {
                return;
            }
            if (!(dg_filelist.SelectedItem as WPAppFiles).IsDirectory) {
                return;
            }
            mbtn_back.IsEnabled = true;
            txt_path.Text = (dg_filelist.SelectedItem as WPAppFiles).FileName;
            LoadFiles();
        }

        /// <summary>
        /// Keeps the file details panel bound to the selected row, or clears it when nothing is
        /// selected.
        /// </summary>
        private void dg_filelist_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            if (dg_filelist.SelectedIndex != -1) {
                Grid_appfile.DataContext = dg_filelist.SelectedItem as WPAppFiles;
            } else {
                Grid_appfile.DataContext = null;
            }
        }

        /// <summary>
        /// Does the same as the double-click but also requires a connection; it indexes Items by
        /// SelectedIndex, so a row must be selected.
        /// </summary>
        private void OpenFolder_Click(object sender, RoutedEventArgs e) {
            if (!unityHandler.IsConnected()) {
                return;
            }
            if (!(dg_filelist.Items[dg_filelist.SelectedIndex] as WPAppFiles).IsDirectory) {
                return;
            }
            mbtn_back.IsEnabled = true;
            txt_path.Text = (dg_filelist.SelectedItem as WPAppFiles).FileName;
            LoadFiles();
        }

        /// <summary>
        /// A boolean setting decides whether to prompt for a folder or to use the configured export
        /// folder. The chosen row, the folder and whether the view is at the root are captured on
        /// the UI thread. ExportFile_DoWork then copies the file from the device, and
        /// FileTransfer_RunWorkerCompleted reloads the folder.
        /// </summary>
        private void ExportFile_Click(object sender, RoutedEventArgs e) {
            bool askForFolder = Convert.ToBoolean(ConfigurationManager.GetPluginConfiguration<string>(ProtectedStrings.StringTable.Get(1604), ProtectedStrings.StringTable.Get(1634), ProtectedStrings.StringTable.Get(1678), ProtectedStrings.StringTable.Get(1706)));
            if (askForFolder) {
                System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog();
                dialog.ShowNewFolderButton = true;
                dialog.Description = ProtectedStrings.StringTable.Get(1720);
                if (dialog.ShowDialog() != System.Windows.Forms.DialogResult.OK) {
                    return;
                }
                // A path from the dialog gets the table-string suffix appended unless it already
                // ends with it, so the worker's format string can put the file name directly after
                // it.
                exportPath = dialog.SelectedPath.EndsWith(ProtectedStrings.StringTable.Get(1734)) ? dialog.SelectedPath : dialog.SelectedPath + ProtectedStrings.StringTable.Get(1740);
            } else {
                exportPath = ConfigurationManager.GetPluginConfiguration<string>(ProtectedStrings.StringTable.Get(1746), ProtectedStrings.StringTable.Get(1776), ProtectedStrings.StringTable.Get(1820), string.Format(ProtectedStrings.StringTable.Get(1844), AppDomain.CurrentDomain.BaseDirectory));
            }
            WPAppFiles file = dg_filelist.Items[dg_filelist.SelectedIndex] as WPAppFiles;
            // Captured now because the worker cannot read the text box.
            isRootPath = string.IsNullOrEmpty(txt_path.Text);
            this.IsEnabled = false;
            pb_loadshow.Visibility = Visibility.Visible;
            txt_status.Text = ProtectedStrings.StringTable.Get(1890);
            unityHandler.BgWorker = new BackgroundWorker();
            unityHandler.BgWorker.DoWork += new DoWorkEventHandler(ExportFile_DoWork);
            unityHandler.BgWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(FileTransfer_RunWorkerCompleted);
            unityHandler.BgWorker.RunWorkerAsync(file);
        }

        /// <summary>
        /// Runs on the worker thread. Directory rows are skipped, so only single files are
        /// exported.
        /// </summary>
        private void ExportFile_DoWork(object sender, DoWorkEventArgs e) {
            WPAppFiles file = e.Argument as WPAppFiles;
            string fileName = file.FileName;
            if (!file.IsDirectory) {
                // At the store root, a table string is removed from the name before it is used as
                // the device path.
                if (isRootPath) {
                    fileName = file.FileName.Replace(ProtectedStrings.StringTable.Get(1912), "");
                }
                // A read-only entry has its FileAttributes replaced with Archive before the copy.
                if (file.FileAttributes.HasFlag(FileAttributes.ReadOnly)) {
                    file.FileAttributes = FileAttributes.Archive;
                }
                // The local target is the export folder combined with the file's leaf name through
                // a table format string.
                file.ISOFile.ReceiveFile(fileName, string.Format(ProtectedStrings.StringTable.Get(1918), exportPath, Path.GetFileName(fileName)), true);
            }
            // The DoWork handler detaches itself here; the completion handler detaches
            // RunWorkerCompleted separately.
            unityHandler.BgWorker.DoWork -= new DoWorkEventHandler(ExportFile_DoWork);
        }

        /// <summary>
        /// Follows the same flow as ExportFile_Click, but MoveFile_DoWork also deletes the device
        /// copy. The configuration read is wrapped in a short disable and re-enable of the control.
        /// </summary>
        private void MoveFile_Click(object sender, RoutedEventArgs e) {
            this.IsEnabled = false;
            bool askForFolder = Convert.ToBoolean(ConfigurationManager.GetPluginConfiguration<string>(ProtectedStrings.StringTable.Get(1936), ProtectedStrings.StringTable.Get(1966), ProtectedStrings.StringTable.Get(2010), ProtectedStrings.StringTable.Get(2038)));
            this.IsEnabled = true;
            if (askForFolder) {
                System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog();
                dialog.ShowNewFolderButton = true;
                dialog.Description = ProtectedStrings.StringTable.Get(2052);
                if (dialog.ShowDialog() != System.Windows.Forms.DialogResult.OK) {
                    return;
                }
                exportPath = dialog.SelectedPath.EndsWith(ProtectedStrings.StringTable.Get(2066)) ? dialog.SelectedPath : dialog.SelectedPath + ProtectedStrings.StringTable.Get(2072);
            } else {
                exportPath = ConfigurationManager.GetPluginConfiguration<string>(ProtectedStrings.StringTable.Get(2078), ProtectedStrings.StringTable.Get(2108), ProtectedStrings.StringTable.Get(2152), string.Format(ProtectedStrings.StringTable.Get(2176), AppDomain.CurrentDomain.BaseDirectory));
            }
            WPAppFiles file = dg_filelist.Items[dg_filelist.SelectedIndex] as WPAppFiles;
            isRootPath = string.IsNullOrEmpty(txt_path.Text);
            this.IsEnabled = false;
            txt_status.Text = ProtectedStrings.StringTable.Get(2222);
            pb_loadshow.Visibility = Visibility.Visible;
            unityHandler.BgWorker = new BackgroundWorker();
            unityHandler.BgWorker.DoWork += new DoWorkEventHandler(MoveFile_DoWork);
            unityHandler.BgWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(FileTransfer_RunWorkerCompleted);
            unityHandler.BgWorker.RunWorkerAsync(file);
        }

        /// <summary>
        /// Copies and then deletes on the device. If the copy throws, DeleteFile is never reached
        /// and the device file stays in place; the exception reaches
        /// FileTransfer_RunWorkerCompleted through e.Error.
        /// </summary>
        private void MoveFile_DoWork(object sender, DoWorkEventArgs e) {
            WPAppFiles file = e.Argument as WPAppFiles;
            string fileName = file.FileName;
            if (file.IsDirectory) {
                return;
            }
            if (isRootPath) {
                fileName = file.FileName.Replace(ProtectedStrings.StringTable.Get(2244), "");
            }
            file.ISOFile.ReceiveFile(fileName, string.Format(ProtectedStrings.StringTable.Get(2250), exportPath, Path.GetFileName(fileName)), true);
            file.ISOFile.DeleteFile(fileName);
        }

        /// <summary>
        /// Every transfer ends by reloading the current folder so the grid shows the new contents;
        /// a failed one shows its error first. The reload locks the UI until its own completion.
        /// </summary>
        private void FileTransfer_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e) {
            if (e.Error != null) {
                ModernDialog.ShowMessage(e.Error.Message, "", MessageBoxButton.OK);
            }
            this.IsEnabled = true;
            pb_loadshow.Visibility = Visibility.Collapsed;
            LoadFiles();
            // LoadFiles uses the view model's worker, so detaching from unityHandler.BgWorker
            // after the reload has started does not affect it.
            unityHandler.BgWorker.RunWorkerCompleted -= new RunWorkerCompletedEventHandler(FileTransfer_RunWorkerCompleted);
            unityHandler.BgWorker.Dispose();
        }

        /// <summary>
        /// Deletes the selected row's file or folder on the UI thread, without a confirmation, and
        /// then reloads; a row must be selected.
        /// </summary>
        private void DeleteFile_Click(object sender, RoutedEventArgs e) {
            WPAppFiles file = dg_filelist.Items[dg_filelist.SelectedIndex] as WPAppFiles;
            if (file.IsDirectory) {
                file.ISOFile.DeleteDirectory(file.FileName);
            } else {
                file.ISOFile.DeleteFile(file.FileName);
            }
            LoadFiles();
        }

        /// <summary>
        /// Toggles the new-folder panel open or closed.
        /// </summary>
        private void mbtn_CreatFolder_Click(object sender, RoutedEventArgs e) {
            Border_Creat.Visibility = Border_Creat.Visibility == Visibility.Visible ? Visibility.Collapsed : Visibility.Visible;
        }

        /// <summary>
        /// After an OK/Cancel confirmation it deletes the folder named by txt_path, which is the
        /// folder being viewed rather than a selected row. It then steps up one level using the
        /// same rule as the back button.
        /// </summary>
        private void mbtn_DeleteFolder_Click(object sender, RoutedEventArgs e) {
            if (dg_filelist.Items.Count == 0) {
                return;
            }
            bool? result = ModernDialog.ShowMessage(ProtectedStrings.StringTable.Get(2268), ProtectedStrings.StringTable.Get(2316), MessageBoxButton.OKCancel);
            if (!result.Value) {
                return;
            }
            RemoteIsolatedStorageFile store = (list_app.Items[list_app.SelectedIndex] as WPApps).WPapp.GetIsolatedStore();
            store.DeleteDirectory(txt_path.Text);
            if (txt_path.Text.Contains(ProtectedStrings.StringTable.Get(2324))) {
                txt_path.Text = txt_path.Text.Substring(0, txt_path.Text.LastIndexOf(ProtectedStrings.StringTable.Get(2330)));
                if (string.IsNullOrEmpty(txt_path.Text)) {
                    mbtn_back.IsEnabled = false;
                }
            } else {
                mbtn_back.IsEnabled = false;
            }
            LoadFiles();
        }

        /// <summary>
        /// Files chosen in a multi-select dialog are sent into the folder currently shown in
        /// txt_path. The store is obtained on the UI thread and passed to the worker as its
        /// argument.
        /// </summary>
        private void mbtn_AddFiles_Click(object sender, RoutedEventArgs e) {
            if (list_app.SelectedIndex == -1) {
                return;
            }
            RemoteIsolatedStorageFile store = (list_app.Items[list_app.SelectedIndex] as WPApps).WPapp.GetIsolatedStore();
            Microsoft.Win32.OpenFileDialog dialog = new Microsoft.Win32.OpenFileDialog();
            dialog.Multiselect = true;
            dialog.Title = ProtectedStrings.StringTable.Get(2336);
            dialog.ShowReadOnly = false;
            dialog.Filter = ProtectedStrings.StringTable.Get(2348);
            dialog.DefaultExt = ProtectedStrings.StringTable.Get(2380);
            bool? result = dialog.ShowDialog();
            if (!result.Value) {
                return;
            }
            // Both values are copied into fields because AddFiles_DoWork runs off the UI thread.
            uploadFiles = dialog.FileNames;
            uploadDirectory = txt_path.Text;
            this.IsEnabled = false;
            pb_loadshow.Visibility = Visibility.Visible;
            unityHandler.BgWorker = new BackgroundWorker();
            unityHandler.BgWorker.DoWork += new DoWorkEventHandler(AddFiles_DoWork);
            unityHandler.BgWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(FileTransfer_RunWorkerCompleted);
            unityHandler.BgWorker.RunWorkerAsync(store);
        }

        /// <summary>
        /// Sends the chosen files one after another on the worker thread; an exception stops the
        /// remaining files and reaches the shared transfer completion.
        /// </summary>
        private void AddFiles_DoWork(object sender, DoWorkEventArgs e) {
            RemoteIsolatedStorageFile store = e.Argument as RemoteIsolatedStorageFile;
            string[] files = uploadFiles;
            for (int i = 0; i < files.Length; i++) {
                string file = files[i];
                // file is a fresh local in each iteration, so each queued lambda shows its own
                // name. BeginInvoke does not wait, so the label can lag behind the actual
                // transfer.
                this.Dispatcher.BeginInvoke(new Action(() => txt_status.Text = string.Format(ProtectedStrings.StringTable.Get(13286), Path.GetFileName(file))));
                // Only the leaf name is kept: for a local file C:\data\b.txt, b.txt is joined with
                // uploadDirectory by the table format string.
                store.SendFile(file, string.Format(ProtectedStrings.StringTable.Get(2412), uploadDirectory, Path.GetFileName(file)), true);
            }
        }

        /// <summary>
        /// An empty name is rejected first. The name is then tested against a regular expression
        /// from the string table, where a match means rejection. Only after both checks is the
        /// folder created under txt_path.
        /// </summary>
        private void btn_CreatFolder_Click(object sender, RoutedEventArgs e) {
            if (string.IsNullOrEmpty(txt_dirName.Text)) {
                txt_error.Text = ProtectedStrings.StringTable.Get(2430);
                return;
            }
            RemoteIsolatedStorageFile store = (list_app.Items[list_app.SelectedIndex] as WPApps).WPapp.GetIsolatedStore();
            Regex invalidName = new Regex(ProtectedStrings.StringTable.Get(2452));
            if (invalidName.IsMatch(txt_dirName.Text)) {
                txt_error.Text = ProtectedStrings.StringTable.Get(2468);
                txt_dirName.Focus();
                txt_dirName.SelectAll();
                return;
            }
            try {
                store.CreateDirectory(string.Format(ProtectedStrings.StringTable.Get(2500), txt_path.Text, txt_dirName.Text));
                LoadFiles();
                Border_Creat.Visibility = Visibility.Collapsed;
            } catch (Exception ex) {
                txt_error.Text = ex.Message;
            }
        }

        /// <summary>
        /// Backs up the selected app, or every listed app when nothing is selected, into the
        /// configured backup root.
        /// </summary>
        private void mbtn_backup_Click(object sender, RoutedEventArgs e) {
            if (!unityHandler.IsConnected()) {
                return;
            }
            string backupPath = ConfigurationManager.GetPluginConfiguration<string>(ProtectedStrings.StringTable.Get(2518), ProtectedStrings.StringTable.Get(2548), ProtectedStrings.StringTable.Get(2592), string.Format(ProtectedStrings.StringTable.Get(2620), AppDomain.CurrentDomain.BaseDirectory));
            this.IsEnabled = false;
            pb_loadshow.Visibility = Visibility.Visible;
            txt_status.Text = ProtectedStrings.StringTable.Get(2670);
            // This subscription is paired with the removal in Backup_RunWorkerCompleted, so
            // repeated backups do not stack status handlers.
            unityHandler.StatusMessage += new UnityHandler.BgWorkMessageEventHandler(UnityHandler_StatusMessage);
            unityHandler.BgWorker = new BackgroundWorker();
            unityHandler.BgWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(Backup_RunWorkerCompleted);
            if (list_app.SelectedIndex == -1) {
                unityHandler.RunBackup(viewModel.WPAppsItems.ToList(), backupPath, "");
            } else {
                List<WPApps> apps = new List<WPApps>();
                apps.Add(list_app.SelectedItem as WPApps);
                unityHandler.RunBackup(apps, backupPath, "");
            }
        }

        /// <summary>
        /// After disposing, BgWorker is set to null, so the next operation that uses it must create
        /// a new worker first, as each starter here does.
        /// </summary>
        private void Backup_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e) {
            ModernDialog.ShowMessage(ProtectedStrings.StringTable.Get(2688), ProtectedStrings.StringTable.Get(2702), MessageBoxButton.OK);
            mbtn_restore.IsEnabled = true;
            mbtn_checkBackup.IsEnabled = true;
            mbtn_Deleted.IsEnabled = true;
            this.IsEnabled = true;
            pb_loadshow.Visibility = Visibility.Collapsed;
            unityHandler.BgWorker.RunWorkerCompleted -= new RunWorkerCompletedEventHandler(Backup_RunWorkerCompleted);
            unityHandler.StatusMessage -= new UnityHandler.BgWorkMessageEventHandler(UnityHandler_StatusMessage);
            unityHandler.BgWorker.Dispose();
            unityHandler.BgWorker = null;
        }

        /// <summary>
        /// Uses the same selection rule as backup: with nothing selected every listed app is
        /// restored, otherwise only the selected one.
        /// </summary>
        private void mbtn_restore_Click(object sender, RoutedEventArgs e) {
            if (!unityHandler.IsConnected()) {
                return;
            }
            string backupPath = ConfigurationManager.GetPluginConfiguration<string>(ProtectedStrings.StringTable.Get(2710), ProtectedStrings.StringTable.Get(2740), ProtectedStrings.StringTable.Get(2784), string.Format(ProtectedStrings.StringTable.Get(2812), AppDomain.CurrentDomain.BaseDirectory));
            this.IsEnabled = false;
            pb_loadshow.Visibility = Visibility.Visible;
            txt_status.Text = ProtectedStrings.StringTable.Get(2862);
            unityHandler.StatusMessage += new UnityHandler.BgWorkMessageEventHandler(UnityHandler_StatusMessage);
            unityHandler.BgWorker = new BackgroundWorker();
            unityHandler.BgWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(Restore_RunWorkerCompleted);
            if (list_app.SelectedIndex == -1) {
                unityHandler.RunRestore(viewModel.WPAppsItems.ToList(), backupPath, "");
            } else {
                List<WPApps> apps = new List<WPApps>();
                apps.Add(list_app.SelectedItem as WPApps);
                unityHandler.RunRestore(apps, backupPath, "");
            }
        }

        /// <summary>
        /// Unsubscribes the status handler and completion handler added by mbtn_restore_Click, then
        /// disposes and clears the worker.
        /// </summary>
        private void Restore_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e) {
            ModernDialog.ShowMessage(ProtectedStrings.StringTable.Get(2880), ProtectedStrings.StringTable.Get(2894), MessageBoxButton.OK);
            this.IsEnabled = true;
            pb_loadshow.Visibility = Visibility.Collapsed;
            unityHandler.StatusMessage -= new UnityHandler.BgWorkMessageEventHandler(UnityHandler_StatusMessage);
            unityHandler.BgWorker.RunWorkerCompleted -= new RunWorkerCompletedEventHandler(Restore_RunWorkerCompleted);
            unityHandler.BgWorker.Dispose();
            unityHandler.BgWorker = null;
        }

        /// <summary>
        /// With no app selected, the whole backup root is removed after confirmation; otherwise
        /// only the selected app's Guid subfolder is removed. In both cases the result dialog is
        /// shown right after RunDeleteBackupData returns.
        /// </summary>
        private void mbtn_Deleted_Click(object sender, RoutedEventArgs e) {
            string backupPath = ConfigurationManager.GetPluginConfiguration<string>(ProtectedStrings.StringTable.Get(2902), ProtectedStrings.StringTable.Get(2932), ProtectedStrings.StringTable.Get(2976), string.Format(ProtectedStrings.StringTable.Get(3004), AppDomain.CurrentDomain.BaseDirectory));
            if (list_app.SelectedIndex == -1) {
                bool? confirmAll = ModernDialog.ShowMessage(ProtectedStrings.StringTable.Get(3150), ProtectedStrings.StringTable.Get(3198), MessageBoxButton.OKCancel);
                if (!confirmAll.Value) {
                    return;
                }
                unityHandler.RunDeleteBackupData(backupPath);
                ModernDialog.ShowMessage(ProtectedStrings.StringTable.Get(3206), ProtectedStrings.StringTable.Get(3230), MessageBoxButton.OK);
            } else {
                bool? confirm = ModernDialog.ShowMessage(ProtectedStrings.StringTable.Get(3054), ProtectedStrings.StringTable.Get(3102), MessageBoxButton.OKCancel);
                if (!confirm.Value) {
                    return;
                }
                Guid appGuid = (list_app.SelectedItem as WPApps).Guid;
                unityHandler.RunDeleteBackupData(Path.Combine(backupPath, appGuid.ToString()));
                Guid deletedGuid = (list_app.SelectedItem as WPApps).Guid;
                ModernDialog.ShowMessage(string.Format(ProtectedStrings.StringTable.Get(3110), deletedGuid.ToString()), ProtectedStrings.StringTable.Get(3142), MessageBoxButton.OK);
            }
            // Both branches end with the restore, delete and view buttons disabled; a later
            // selection change or app load re-evaluates them.
            mbtn_restore.IsEnabled = false;
            mbtn_Deleted.IsEnabled = false;
            mbtn_checkBackup.IsEnabled = false;
        }

        /// <summary>
        /// Process.Start with a directory path opens that folder in the system's file browser. A
        /// missing root also disables the view button, while a missing app folder only shows a
        /// message.
        /// </summary>
        private void mbtn_checkBackup_Click(object sender, RoutedEventArgs e) {
            string backupPath = ConfigurationManager.GetPluginConfiguration<string>(ProtectedStrings.StringTable.Get(3238), ProtectedStrings.StringTable.Get(3268), ProtectedStrings.StringTable.Get(3312), string.Format(ProtectedStrings.StringTable.Get(3340), AppDomain.CurrentDomain.BaseDirectory));
            if (list_app.SelectedIndex == -1) {
                if (!Directory.Exists(backupPath)) {
                    ModernDialog.ShowMessage(ProtectedStrings.StringTable.Get(3418), ProtectedStrings.StringTable.Get(3438), MessageBoxButton.OK);
                    mbtn_checkBackup.IsEnabled = false;
                    return;
                }
                Process.Start(backupPath);
            } else {
                string appBackupPath = Path.Combine(backupPath, (list_app.SelectedItem as WPApps).Guid.ToString());
                if (!Directory.Exists(appBackupPath)) {
                    ModernDialog.ShowMessage(ProtectedStrings.StringTable.Get(3390), ProtectedStrings.StringTable.Get(3410), MessageBoxButton.OK);
                    return;
                }
                Process.Start(appBackupPath);
            }
        }

        /// <summary>
        /// Dispatcher.Invoke runs the update on the UI thread and blocks the caller until it is
        /// applied, so this handler works whichever thread raises the event.
        /// </summary>
        private void UnityHandler_StatusMessage(object sender, string message) {
            this.Dispatcher.Invoke(new Action(() => txt_status.Text = message));
        }

        /// <summary>
        /// Sorting is delegated to the view model; because e.Handled is not set, the grid's own
        /// sort still runs afterwards.
        /// </summary>
        private void list_app_Sorting(object sender, DataGridSortingEventArgs e) {
            this.viewModel.AppSort();
        }
    }
}
