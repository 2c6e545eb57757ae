/*
 * Presents a plugin page where the user narrows down a phone model through cascading selectors and
 * hands a chosen ROM to another plugin for download. The host sets CoreServices,
 * ConfigurationManager and Logger, then calls Start, which prepares the view model and, when
 * online, queues the first brand fetch. End undoes Start's event subscription. Each selector
 * change queues a view-model query on the dispatcher for the next level and shows a red progress
 * message, and the download button passes the chosen ROM's file data to the installer plugin.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using log4net;
using WperHelper.Core.Interface;
using WperHelper.Core.Model;
using FirstFloor.ModernUI.Windows.Navigation;
using FirstFloor.ModernUI.Windows.Controls;

namespace Downloader
{
    [PluginInfo(
        GroupDisplayName = "刷机助手",
        GroupName = "RomFlasher",
        GroupIndex = 2,
        DisplayName = "ROM下载",
        Name = "RomDownload",
        DisplayIndex = 1,
        MainVersion = 1,
        SubVersion = 4,
        BuildNumber = 167,
        IsDefault = false,
        Memo = "查询机型信息并下载ROM",
        Type = PluginType.PluginControl
        )]
    public partial class RomDownloader : UserControl, IPlugin
    {
        /// <summary>
        /// Backing store for ViewModel, created on the first read of the property, which the
        /// constructor already triggers.
        /// </summary>
        public RomViewModel _viewModel = null;
        public RomViewModel ViewModel
        {
            get
            {
                if (_viewModel == null)
                {
                    _viewModel = new RomViewModel();
                }
                return _viewModel;
            }
        }

        public RomDownloader()
        {
            InitializeComponent();
            // Binding the context here forces the lazy creation, so Start and every handler work
            // on this same instance.
            this.DataContext = ViewModel;
        }

        private void ConfigurationManager_ConfigurationChanged(object o, ConfigurationChangedEventArgs e)
        {}

        #region 核心服务

        public ICore CoreServices
        {
            get;
            set;
        }

        public IConfigurationManager ConfigurationManager
        {
            get;
            set;
        }

        public ILog Logger { get; set; }

        #endregion

        #region 插件接口

        /// <summary>
        /// CoreServices and ConfigurationManager must be assigned first, since both are used
        /// without a null check.
        /// </summary>
        public void Start()
        {
            // The view model receives the services before Initialize and before any query is
            // queued.
            ViewModel.CoreServices = CoreServices;
            ViewModel.Initialize();

            // When the view model already reports loaded data, neither the fetch nor the offline
            // lockout runs, and only the subscription below happens.
            if (this.ViewModel.IsLoaded == false)
            {
                // Offline, all four selectors and the ROM list are disabled, so the cascade of
                // queries can never start.
                if (this.CoreServices.IsConnectInternet())
                {
                    //连接互联网
                    //获取品牌列表
                    Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.DataBind, new Action(() => { ViewModel.GetBrand(); }));
                }
                else
                {
                    //呈现无网络界面
                    this.TxtIntro.BBCode = "[color=red][b]未检测到互联网连接！\r[/b][/color]";
                    //禁用厂商选择框
                    CmbBrand.IsEnabled = false;
                    //禁用子项选择框
                    CmbCatalog.IsEnabled = false;
                    //禁用硬件选择框
                    CmbHardwareVer.IsEnabled = false;
                    //禁用操作系统选择框
                    CmbOS.IsEnabled = false;
                    //禁用ROM列表
                    LstRomList.IsEnabled = false;
                }
            }
            // Each Start adds one handler and End removes one, so the calls must be paired or a
            // second Start leaves a duplicate subscription.
            ConfigurationManager.ConfigurationChanged += new ConfigurationChangedHandler(ConfigurationManager_ConfigurationChanged);
        }

        public void End()
        {
            ConfigurationManager.ConfigurationChanged -= ConfigurationManager_ConfigurationChanged;
        }

        #endregion

        /// <summary>
        /// Queues the lookup and returns at once, so the result is always a success wrapper around
        /// an empty dictionary, and the ROM data reaches the page only through the view model.
        /// </summary>
        public WperHelper.Core.Model.SerializableDictionary<string,string> ShowRomInfo(string romID)
        {
            Logger.Info("正在获取ID为" + romID + "的ROM数据");
            this.Dispatcher.BeginInvoke(DispatcherPriority.DataBind, new Action(() =>
            {
                ViewModel.GetRomByID(romID);
            }));
            // The queued lookup runs only after this method returns on the UI thread, so this
            // message shows while the lookup is pending.
            TxtIntro.BBCode = "[color=red]正在获取ROM数据……[/color]";
            return this.CoreServices.MakeServicesResult(true, "获取ROM简介", new WperHelper.Core.Model.SerializableDictionary<string, string>());
        }

        #region 菜单事件

        private void CmbBrand_SelectionChanged(object o, SelectionChangedEventArgs e)
        {
            //根据品牌ID获取子项列表
            if (this.CmbBrand.SelectedItem != null)
            {
                ComboBox sender = (ComboBox)(o);
                // The lambda reads sender.SelectedItem when it runs, not when the event fired.
                this.Dispatcher.BeginInvoke(DispatcherPriority.DataBind, new Action(() => { ViewModel.GetCatalog(((FilterModel)sender.SelectedItem).Id); }));
                TxtIntro.BBCode = "[color=red]正在获取子项总数……[/color]";
            }
        }

        private void CmbCatalog_SelectionChanged(object o, SelectionChangedEventArgs e)
        {
            if (this.CmbCatalog.SelectedItem!=null)
            {
                //根据子项ID获取硬件型号
                ComboBox sender = (ComboBox)(o);
                this.Dispatcher.BeginInvoke(DispatcherPriority.DataBind, new Action(() => { ViewModel.GetHardwareVer(((FilterModel)sender.SelectedItem).Id); }));
                TxtIntro.BBCode = "[color=red]正在获取硬件列表……[/color]";
            }
        }

        private void CmbHardwareVer_SelectionChanged(object o, SelectionChangedEventArgs e)
        {
            // The ROM list query needs both ids, so clearing either selection, for example while
            // the cascade reloads, skips the query.
            if (CmbCatalog.SelectedItem != null && this.CmbHardwareVer.SelectedItem!=null)
            {
                //根据子项ID和硬件ID获取文件列表
                int catalogId = ((FilterModel)this.CmbCatalog.SelectedItem).Id;
                // The ids are copied into locals so the queued call uses the values from event
                // time.
                int hardwareVerId = ((FilterModel)this.CmbHardwareVer.SelectedItem).Id;
                this.Dispatcher.BeginInvoke(DispatcherPriority.DataBind, new Action(() => { ViewModel.GetRomList(catalogId, hardwareVerId); }));
                TxtIntro.BBCode = "[color=red]正在获取ROM列表……[/color]";
                
            }
        }

        private void CmbOS_SelectionChanged(object o, SelectionChangedEventArgs e)
        {
            //根据子项ID和硬件ID获取文件列表
            if (CmbCatalog.SelectedItem != null && CmbHardwareVer.SelectedItem != null && CmbOS.SelectedItem != null)
            {
                int catalogId = ((FilterModel)CmbCatalog.SelectedItem).Id;
                int hardwareVerId = ((FilterModel)CmbHardwareVer.SelectedItem).Id;
                int osId = ((FilterModel)CmbOS.SelectedItem).Id;
                // Same query as in the hardware handler, with the OS id added as a third filter.
                this.Dispatcher.BeginInvoke(DispatcherPriority.DataBind, new Action(() => { ViewModel.GetRomList(catalogId, hardwareVerId, osId); }));
                TxtIntro.BBCode = "[color=red]正在获取ROM列表……[/color]";
                
            }
        }

        private void LstRomList_SelectionChanged(object o, SelectionChangedEventArgs e)
        {
            if (this.LstRomList.SelectedItem != null)
            {
                // List items are RomInfo objects, and the intro text is BBCode that replaces any
                // progress message.
                var rom = (RomInfo)LstRomList.SelectedItem;
                this.TxtIntro.BBCode = rom.Intro;
            }
        }

        private void BtnDownload_Click(object o, RoutedEventArgs e)
        {
            if (this.LstRomList.SelectedItem != null)
            {
                //获取文件服务器链接
                var rom =(RomInfo)this.LstRomList.SelectedItem;
                // The fields are pipe-joined. With URL a.zip, password p, hash h and tool t.exe,
                // q, g, files becomes a.zip|p|h|t.exe|q|g.
                var files = string.Empty;
                if (!string.IsNullOrEmpty(rom.RomDownloadURL))
                {
                    files = string.Format("{0}|{1}|{2}", rom.RomDownloadURL, rom.RomPassword, rom.RomHashCode);
                }
                if(!string.IsNullOrEmpty(rom.ToolAttachment))
                {
                    files = string.Format("{0}|{1}|{2}|{3}", files, rom.ToolAttachment, rom.ToolPassword, rom.ToolHashCode);
                }
                // The count is recorded before the installer call is queued, so it does not depend
                // on that call's outcome.
                this.CoreServices.AddCount("RomDownloader", rom.RomId.ToString());
                this.Dispatcher.BeginInvoke(DispatcherPriority.DataBind, new Action(() =>
                    {
                        // The packed files string, three fixed strings, the tool executable and
                        // the ROM id go to the installer plugin's DownloadAndInstall function.
                        this.CoreServices.GetPluginResult("RomInstaller", new ServiceArg()
                        {
                            FunctionName = "DownloadAndInstall",
                            Parameters = new string[] { 
                        files,
                        "5",
                        "\\RomFiles",
                        "1",
                        rom.ToolEXE,
                        rom.RomId.ToString()}
                        });
                    }
                ));
                // Navigation happens immediately, without waiting for the queued installer call.
                var frm=NavigationHelper.FindFrame(null, this);
                frm.Source = new Uri("/RomDownloader;component/Pages/Final.xaml", UriKind.RelativeOrAbsolute);
            }
        }

        private void BtnCopy_Click(object o, RoutedEventArgs e)
        {
            // Whitespace-only text is ignored, but any non-blank text is copied untrimmed.
            if (TxtIntro.Text.Trim() == "")
            {
                return;
            }
            Clipboard.SetText(TxtIntro.Text);
        }

        #endregion
    }
}
