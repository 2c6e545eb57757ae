/*
 * A WPF plugin page that searches for ROMs by a typed key, then either hands a chosen ROM to a
 * flashing-tool page or opens its details. The host sets CoreServices and ConfigurationManager and
 * then calls Start, which passes CoreServices to the view model and initializes it. End removes
 * the configuration handler that Start added. SearchRom checks the key and the network before
 * queuing the view model's search on the dispatcher. The download and info buttons send the
 * selected ROM's data to another plugin through CoreServices.GetPluginResult, then switch the
 * enclosing frame to that plugin's page.
 */
using System;
using System.Net.NetworkInformation;
using System.Windows;
using System.Windows.Controls;
using FirstFloor.ModernUI.Windows.Navigation;
using log4net;
using WperHelper;
using WperHelper.Core;
using WperHelper.Core.Interface;
using WperHelper.Core.Model;

namespace Downloader
{
    /// <summary>
    /// 机型查询控件
    /// </summary>
    [PluginInfo(GroupName = "RomFlasher",
        GroupDisplayName = "刷机助手",
        GroupIndex = 2,
        Name = "RomSearch",
        DisplayName = "ROM搜索",
        DisplayIndex = 1,
        IsDefault = false,
        MainVersion = 1,
        SubVersion = 2,
        BuildNumber = 146,
        Memo = "查询机型信息并下载ROM",
        Type = PluginType.Normal)]
    public partial class RomSearch : UserControl, IPlugin
    {
        /// <summary>
        /// 机型信息ViewModel
        /// </summary>
        public RomViewModel _viewModel;
        /// <summary>
        /// Created on first access; the constructor reads it, so the data context and Start use the
        /// same instance.
        /// </summary>
        public RomViewModel ViewModel => _viewModel ?? (_viewModel = new RomViewModel());

        public RomSearch()
        {
            InitializeComponent();
            // XAML bindings resolve against this instance, which Start initializes later.
            DataContext = ViewModel;
        }

        private void ConfigurationManager_ConfigurationChanged(object sender, ConfigurationChangedEventArgs e)
        {
        }

        #region IPlugin 成员

        public ICore CoreServices { get; set; }

        public IConfigurationManager ConfigurationManager { get; set; }

        public ILog Logger { get; set; }

        /// <summary>
        /// Needs CoreServices and ConfigurationManager to be set beforehand, since both are
        /// dereferenced here.
        /// </summary>
        public void Start()
        {
            ViewModel.CoreServices = CoreServices;
            ViewModel.Initialize();
            ConfigurationManager.ConfigurationChanged += new ConfigurationChangedHandler(ConfigurationManager_ConfigurationChanged);
        }

        public void End()
        {
            ConfigurationManager.ConfigurationChanged -= ConfigurationManager_ConfigurationChanged;
        }

        #endregion

        /// <summary>
        /// The box shows ConstValue.SearchKeyRules as hint text; focusing clears it only while the
        /// box still holds that hint.
        /// </summary>
        private void TxtSearchKey_GotFocus(object sender, RoutedEventArgs e)
        {
            if (TxtSearchKey.Text.Trim() == ConstValue.SearchKeyRules)
            {
                TxtSearchKey.Text = string.Empty;
            }
        }

        /// <summary>
        /// Puts the hint back when the box is left blank, so SearchRom sees either a real key or
        /// the hint.
        /// </summary>
        private void TxtSearchKey_LostFocus(object sender, RoutedEventArgs e)
        {
            if (TxtSearchKey.Text.Trim() == string.Empty)
            {
                TxtSearchKey.Text = ConstValue.SearchKeyRules;
            }
        }

        private void TxtSearchKey_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Enter)
            {
                SearchRom();
            }
        }

        private void BtnSearch_Click(object sender, RoutedEventArgs e)
        {
            SearchRom();
        }

        private void SearchRom()
        {
            // Read once here, so the queued search uses the text as it was when the search was
            // triggered.
            string searchKey = TxtSearchKey.Text.Trim();

            Action action = new Action(()=>{
                ViewModel.SearchRom(searchKey);
            });

            // An empty key or the hint text does nothing and shows no message.
            if (searchKey.Length>0 && searchKey != ConstValue.SearchKeyRules)
            {
                if (!CoreServices.IsConnectInternet())
                {
                    FirstFloor.ModernUI.Windows.Controls.ModernDialog.ShowMessage(LanguageManager.GetLanguageMessage("PleaseCheckNet"), LanguageManager.GetLanguageMessage("NetError"), MessageBoxButton.OK);
                    // With no connection, the box and button are disabled until the network is
                    // available again.
                    BtnSearch.IsEnabled = false;
                    TxtSearchKey.IsEnabled = false;
                    // The handler below re-enables both controls and unsubscribes itself once the
                    // network returns.
                    NetworkChange.NetworkAvailabilityChanged += NetworkChange_NetworkAvailabilityChanged;
                }
                else
                {
                    // Queued at DataBind priority, so the search runs after this handler returns.
                    this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.DataBind, action);
                }
            }
        }

        private void NetworkChange_NetworkAvailabilityChanged(object sender, NetworkAvailabilityEventArgs e)
        {
            // Events that report a loss are ignored, and the handler stays subscribed until the
            // network is available.
            if (!e.IsAvailable)
            {
                return;
            }
            NetworkChange.NetworkAvailabilityChanged -= NetworkChange_NetworkAvailabilityChanged;
            // Raised on a thread of the system, so the controls are changed on the dispatcher.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                BtnSearch.IsEnabled = true;
                TxtSearchKey.IsEnabled = true;
            }));
        }

        private void BtnDownload_Click(object sender, RoutedEventArgs e)
        {
            RomInfo rom;
            if (LstRomList.SelectedItem == null)
            {
                return;
            }
            rom = (RomInfo)LstRomList.SelectedItem;
            // Builds the file list: the ROM entry from ConstValue.FormatForDownload, then the tool
            // entry appended after a '|'. With no ROM URL but a tool "t", password "p" and hash
            // "h", the result is "|t,p,h".
            string files = string.Empty;
            if (!string.IsNullOrEmpty(rom.RomDownloadURL))
            {
                files = string.Format(ConstValue.FormatForDownload, rom.RomDownloadURL, rom.RomPassword, rom.RomHashCode);
            }
            if (!string.IsNullOrEmpty(rom.ToolAttachment))
            {
                files = string.Format("{0}|{1},{2},{3}", files, rom.ToolAttachment, rom.ToolPassword, rom.ToolHashCode);
            }
            //改接口统计方式，只要点击就计数
            CoreServices.AddCount("FlashRom", rom.RomId.ToString());

            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.DataBind, new Action(() =>
            {
                // The parameters are the file list, three empty strings, the tool executable and
                // the ROM id.
                this.CoreServices.GetPluginResult("/Plugin_ChoiceRomTool", new WperHelper.Core.Interface.ServiceArg() { FunctionName = "RomList", Parameters = new string[] { files, "", "", "", rom.ToolEXE, rom.RomId.ToString() } }); 
            }));
            // This runs before the queued GetPluginResult call, which the dispatcher executes only
            // after this handler returns.
            FirstFloor.ModernUI.Windows.Controls.ModernFrame frame = FirstFloor.ModernUI.Windows.Navigation.NavigationHelper.FindFrame(null, this);
            frame.Source = new Uri("/Downloader;component/ChoiceRomTool.xaml", UriKind.RelativeOrAbsolute);
        }

        private void btnShowInfo_Click(object sender, RoutedEventArgs e)
        {
            if (LstRomList.SelectedItem == null)
            {
                return;
            }
            RomInfo rom = (RomInfo)LstRomList.SelectedItem;
            // Same pattern as the download button, but it asks the downloader plugin to show
            // information for this ROM id.
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.DataBind, new Action(() =>
            {
                this.CoreServices.GetPluginResult("/Plugin_Downloader", new WperHelper.Core.Interface.ServiceArg() { FunctionName = "ShowInfo", Parameters = new string[] { rom.RomId.ToString() } });
                }));
            // FindFrame locates the ModernFrame hosting this control, and setting its Source
            // navigates to the downloader page.
            FirstFloor.ModernUI.Windows.Controls.ModernFrame frame = FirstFloor.ModernUI.Windows.Navigation.NavigationHelper.FindFrame(null, this);
            frame.Source = new Uri("/Downloader;component/DownLoaderWindow.xaml", UriKind.RelativeOrAbsolute);
        }
    }
}
