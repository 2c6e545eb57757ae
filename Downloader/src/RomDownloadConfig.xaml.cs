/*
 * Shows and edits the ROM download folder stored under the DownloadConfig plugin configuration.
 * Start loads the saved path into the text box and subscribes to configuration changes, and End
 * removes that subscription. Picking a folder writes the path both to the box and to the
 * configuration, and later changes are read back into the box.
 */
namespace Downloader
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Forms;
    using FirstFloor.ModernUI.Windows.Controls;
    using log4net;
    using WperHelper.Core.Interface;
    using WperHelper.Core.Model;

    /// <summary>
    /// RomDownloadConfig.xaml 的交互逻辑
    /// </summary>
    [PluginInfo(
        DisplayName = "ROM下载设置",
        GroupDisplayName = "下载助手",
        Name = "RomDownloadConfig",
        GroupName = "RomFlasher",
        DisplayIndex = 1,
        GroupIndex = 4,
        IsDefault = false,
        Memo = "ROM下载设置页",
        Type = PluginType.Config,
        MainVersion = 1,
        SubVersion = 0,
        BuildNumber = 0)]
    public partial class RomDownloadConfig : System.Windows.Controls.UserControl, IPlugin
    {
        public RomDownloadConfig()
        {
            InitializeComponent();
        }

        public ICore CoreServices { get; set; }

        public IConfigurationManager ConfigurationManager { get; set; }

        public ILog Logger { get; set; }

        /// <summary>
        /// ConfigurationManager must be assigned before Start is called; if no path is stored, the
        /// box shows an empty string.
        /// </summary>
        public void Start()
        {
            ConfigurationManager.ConfigurationChanged += this.ConfigurationManager_SaveDownloadPathChanged;
            txtDownloadPath.Text = ConfigurationManager.GetPluginConfiguration<string>("DownloadConfig", "DownloadFolder", "DownPath", string.Empty);
        }

        public void End()
        {
            // Removing the handler stops the manager from updating this control after the plugin
            // has ended.
            ConfigurationManager.ConfigurationChanged -= this.ConfigurationManager_SaveDownloadPathChanged;
        }

        private void btnSelectFolder_Click(object sender, RoutedEventArgs e)
        {
            FolderBrowserDialog fldrDlg = new FolderBrowserDialog();
            // A cancelled dialog leaves both the box and the stored path unchanged.
            if (fldrDlg.ShowDialog() != DialogResult.OK)
            {
                return;
            }

            // A trailing backslash is added when missing, so "C:\Roms" becomes "C:\Roms\" while
            // "D:\" stays the same.
            txtDownloadPath.Text = fldrDlg.SelectedPath.EndsWith("\\") ? fldrDlg.SelectedPath : fldrDlg.SelectedPath + "\\";
            ConfigurationManager.SetPluginConfiguration("DownloadConfig", "DownloadFolder", "DownPath", txtDownloadPath.Text);
        }

        private void ConfigurationManager_SaveDownloadPathChanged(object sender, ConfigurationChangedEventArgs e)
        {
            // The event arguments are ignored, so any configuration change re-reads the path.
            // Invoke runs the update on the control's dispatcher thread, as WPF controls require.
            this.Dispatcher.Invoke(new Action(delegate
            {
                this.txtDownloadPath.Text = this.ConfigurationManager.GetPluginConfiguration<string>("DownloadConfig", "DownloadFolder", "DownPath", string.Empty);
            }));
        }
    }
}
