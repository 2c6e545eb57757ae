/*
 * Shows a plugin page that toggles between a connection prompt and a device-information panel,
 * with data supplied by a bound view model. The Loaded handler, the load button and the disconnect
 * button each decide which of the two grids is visible, based on the connection state reported by
 * UnityHandler. A dispatcher timer started in the constructor steps a progress bar once per second
 * for as long as the page exists.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using log4net;
using WperHelper.Core.Interface;
using WperHelper.Core.Model;
using Ornithopter.WP7Lib.DeviceCore;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace WPerAssistant
{
    [PluginInfo(GroupDisplayName = "应用助手", GroupName = "WPerAssistant", GroupIndex = 3,
  DisplayName = "设备信息", Name = "DeviceInfo", DisplayIndex = 1,
  MainVersion = 1, SubVersion = 1, BuildNumber = 0, IsDefault = false,
  Memo = "展示设备简要信息", Type = PluginType.应用型
)]
    #region DeviceInfo

    public partial class DeviceInfo : IPlugin
    {
        private UnityHandler unityHandler;
        private ConnectWindow connectwindow;
        private ViewsModel.DeviceInfoViewModel _DeviceinfoViewModel;
        public bool IsConn;
        #region IPlugin Member
        public DeviceInfo()
        {
            unityHandler = new UnityHandler();
            _DeviceinfoViewModel = new ViewsModel.DeviceInfoViewModel();
            InitializeComponent();
            // The DataContext is set after InitializeComponent, so bindings declared in the markup
            // resolve against the view model.
            this.DataContext = _DeviceinfoViewModel;
            this.Loaded += ((sender, e) =>
            {
                // When no device object exists at all, nothing changes, and the grids keep the
                // visibility set in the markup.
                if (UnityHandler.device != null && !UnityHandler.device.IsConnected())
                {
                    Grid_first.Visibility = System.Windows.Visibility.Visible;
                    Grid_ConnShow.Visibility = System.Windows.Visibility.Collapsed;
                    txt_Connstatus.Text = "数据线未连接,请将手机通过数据线连接至电脑";
                }
            });
            // DispatcherTimer ticks on the UI thread, so timer_Tick can update change_progress
            // directly.
            DispatcherTimer timer = new DispatcherTimer();
            timer.Interval = new TimeSpan(0, 0, 1);
            timer.Tick += new EventHandler(timer_Tick);
            timer.Start();
        }
        void timer_Tick(object sender, EventArgs e)
        {
            // With a Maximum of 100, the value goes 0, 10, …, 100 and then wraps to 0; RangeBase
            // caps the value at Maximum, so the wrap also happens when Maximum is not a multiple
            // of 10.
            if (change_progress.Value != change_progress.Maximum)
                change_progress.Value = change_progress.Value + 10;
            else
                change_progress.Value = 0;
        }
        #endregion

        #region IApplet Member

        public ICore CoreServices { get; set; }
        public IConfigurationManager ConfigurationManager { get; set; }
        public ILog Logger { get; set; }
        public void Start()
        {
        }

        public void End()
        {
        }

        #endregion

        #region Windows event

        private void btn_Connection_Click(object sender, RoutedEventArgs e)
        { 
            // Only one ConnectWindow is kept; clearing the field on Closed makes the next click
            // build a new one, because a closed WPF window cannot be shown again.
            if (connectwindow == null)
            {
               connectwindow = new  ConnectWindow(this);
                connectwindow.Closed += delegate
                {
                    connectwindow = null;
                };
            }
            connectwindow.Show();
            // Activate brings an already open window to the front.
            connectwindow.Activate();
        }

        /// <summary>
        /// 载入设备信息
        /// </summary>
        public void LoadInfo()
        {
         
           Grid_first.Visibility = System.Windows.Visibility.Collapsed;
           Grid_ConnShow.Visibility=System.Windows.Visibility.Visible;               
            _DeviceinfoViewModel.LoadDeviceInfoData();

            
        }
        private void btn_Load_Click(object sender, RoutedEventArgs e)
        {
            if (unityHandler.IsConnected())
            {
                // LoadInfo runs synchronously on the UI thread, so the button is enabled again as
                // soon as loading returns.
                btn_Load.IsEnabled = false;
                Storyboard s = this.FindResource("LoadButtonPath") as Storyboard;
                s.Begin(this.image, true);
                LoadInfo();
                btn_Load.IsEnabled = true;
            }
            else 
            {
             
                Grid_ConnShow.Visibility = System.Windows.Visibility.Collapsed;
                Grid_first.Visibility = System.Windows.Visibility.Visible;
            }
        }
        private void btn_Disconnect_Click(object sender, RoutedEventArgs e)
        {
            Grid_ConnShow.Visibility = System.Windows.Visibility.Collapsed;
            // Disconnect is called only while connected; the grids switch back to the prompt
            // either way.
            if (unityHandler.IsConnected())
            {
                UnityHandler.device.Disconnect();
            }
            Grid_first.Visibility = System.Windows.Visibility.Visible;            
        }

        #endregion

    }
    #endregion
  
    
}
