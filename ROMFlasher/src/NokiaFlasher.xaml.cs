/*
 * A WPF plugin control that drives a ROM flash through a FlashDllCaller. FlashReady loads a
 * package folder and wires up the status and progress events. UpdateClicked either flashes at once
 * or first reboots the device through ShowProgress. Each phase runs on the caller's BgWorker, and
 * InitializeBgWorker picks which completion handler follows it: the reboot handler goes on into
 * StartFlashing, and the flash handler either retries or reboots again. The fields _nofallback,
 * _next and _flashcount carry state between these handlers and decide which branch the next
 * completion takes.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Windows.Controls;
using ROMFlasher.NokiaLib;
using WperHelper.Core.Interface;
using WperHelper.Core.Model;
using log4net;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using FirstFloor.ModernUI.Windows.Controls;

namespace ROMFlasher
{
    /// <summary>
    /// 诺基亚刷机控件
    /// </summary>
    [PluginInfo(GroupDisplayName = "刷机助手",
        GroupName = "RomFlasher",
        GroupIndex = 2,
        DisplayName = "诺基亚刷机",
        Name = "NokiaFlasher",
        DisplayIndex = 3,
        MainVersion = 1, SubVersion = 0, BuildNumber = 6,
        IsDefault = false,
        Memo = "诺基亚WP8 ROM刷机组件",
        Type = PluginType.MultipleUse)]
    public partial class NokiaFlasher : IPlugin
    {
        /// <summary>
        /// Set after a successful flash, so the reboot that follows lands in the finished branch of
        /// BgWorker_RunWorkerCompleted instead of starting another flash; cleared when a flash is
        /// started from the button with a reboot.
        /// </summary>
        private bool _nofallback;
        /// <summary>
        /// Retries left after a failed flash: counts down on each failure and goes back to 3 once
        /// it has reached 0.
        /// </summary>
        private int _flashcount = 3;
        /// <summary>
        /// Set when retries run out, so the reboot that follows unloads the package instead of
        /// flashing it.
        /// </summary>
        private bool _next;
        private string _romPath;
        /// <summary>
        /// Filled from a progress message during the flash; whether it is empty decides which
        /// success dialog is shown.
        /// </summary>
        private string _flashTime;
        /// <summary>
        /// Start of the current wait or flash, used to report elapsed minutes and seconds.
        /// </summary>
        public DateTime time;
        public FlashDllCaller flasher;
        #region IPlugin Members
        public NokiaFlasher()
        {
            InitializeComponent();

            Loaded += OnLoaded;

            flasher = new FlashDllCaller();
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            image.Source =
                   new BitmapImage(new Uri(AppDomain.CurrentDomain.BaseDirectory + "/ROMFlasher/Icons/Nokia.jpg"));//图标
        }

        public ICore CoreServices { get; set; }

        public IConfigurationManager ConfigurationManager { get; set; }

        public ILog Logger { get; set; }

        public void Start()
        {
        }

        /// <summary>
        /// Deletes the package folder and everything under it when the plugin ends.
        /// </summary>
        public void End()
        {
            if (Directory.Exists(flasher.FolderPath))
            {
                Directory.Delete(flasher.FolderPath, true);
            }
        }

        public SerializableDictionary<string, string> FlashReady(string path)//读取列表
        {
            // Only the file name of the returned list path is shown and passed on as FileXml1.
            _romPath = flasher.InitializeFileList(path, "全选");
            txtRomPath.Text = Path.GetFileName(_romPath);
            flasher.FileXml1 = Path.GetFileName(_romPath);
            flasher.FolderPath = path;

            // File.SetAttributes replaces all attributes of the package path with Hidden alone.
            File.SetAttributes(path, FileAttributes.Hidden);

            flasher.Initialize();

            btn_Flash.IsEnabled = true;

            // Removed first, so a second package does not attach the handler twice.
            flasher.StatusMessage -= OnStatusMessage;
            flasher.StatusMessage += OnStatusMessage;
            // Existing progress handlers are cleared so that only this control's handler gets
            // progress.
            flasher.ClearDllProgressStatusHandler();
            flasher.DllProgressStatus += OnDllProgressStatus;

            return CoreServices.MakeServicesResult(true, "载入成功", new SerializableDictionary<string, string>());
        }

        private void OnDllProgressStatus(string message)
        {
            Logger.Info(message);//写入日志

            // These lines touch controls, so they run through Dispatcher.Invoke; because Invoke
            // waits, the bar and _flashTime are updated before the notification below is sent.
            Action action = () =>
            {
                pb_Process.Value = FlashMessgeHandler.getProgressNum(message);
                if (message.Contains(StringPool.Strings.Get(4856)))
                {
                    _flashTime = FlashMessgeHandler.GetFlashTime(message);
                }
            };

            Dispatcher.Invoke(action);

            message = FlashMessgeHandler.ConvertMessage(message);//转中文显示
            CoreServices.SendNotification(this, message);//打印日志

            // Leaves this method as the sole progress handler after each message.
            flasher.ClearDllProgressStatusHandler();
            flasher.DllProgressStatus += OnDllProgressStatus;
        }
        #endregion

        /// <summary>
        /// 刷机按钮
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UpdateClicked(object sender, RoutedEventArgs e)
        {
            // ShowMessage returns a nullable bool; Cancel or closing the dialog both abort.
            if (ModernDialog.ShowMessage("需要将object 插上 USB线，且显示 紫色框框 时 才开始刷机，点击OK开始刷，点击cancel取消", "提示", MessageBoxButton.OKCancel) !=
                true)//弹窗
            {
                return;
            }

            // Skipping the reboot goes straight to flashing, without the wait and without clearing
            // _nofallback.
            if (cb_skipreboot.IsChecked == true)
            {
                StartFlashing();
                return;
            }

            _nofallback = false;

            Logger.Info(string.Format("[{0}]开始刷机", DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss")));

            // The value is in milliseconds and becomes flasher.WaitTime; the reboot's completion
            // handler then starts the flash.
            ShowProgress(26000);//固定等待26秒再刷机
        }

        /// <summary>
        /// 开始刷机
        /// </summary>
        private void StartFlashing()
        {
            time = DateTime.Now;
            pb_Process.Maximum = 100;
            btn_Flash.IsEnabled = false;
            btn_Flash.Content = StringPool.Strings.Get(906);
            // Mode 1 attaches BgWorker_FlashComplete before StartFlash, so the flash result
            // reaches it.
            InitializeBgWorker(1);
            flasher.OptionsString = "";
            flasher.AbortIfDPPFormat = true;
            // State is saved after the option string and the DPP flag are set.
            flasher.SaveState();//存储状态
            pb_border.Visibility = Visibility.Visible;
            CoreServices.SendNotification(this, StringPool.Strings.Get(918));
            img_show.Source = new BitmapImage(new Uri(StringPool.Strings.Get(936), UriKind.RelativeOrAbsolute));
            flasher.StartFlash();
        }

        /// <summary>
        /// 带进度条显示 以及等待
        /// </summary>
        /// <param name="waitTime">等待时间</param>
        private void ShowProgress(int waitTime)
        {
            // Called with 0 after a flash ends, so those reboots do not wait.
            flasher.WaitTime = waitTime;
            time = DateTime.Now;
            border_show.Visibility = Visibility.Visible;
            txt_messageshow.Text = "等待数据线连接设备";
            btn_Flash.Content = StringPool.Strings.Get(992);
            InitializeBgWorker(0);

            var data = StringPool.Strings.Get(1004);
            // The separator and options are appended only when the option string is not empty.
            if (!String.IsNullOrEmpty(flasher.OptionsString))
            {
                data = data + StringPool.Strings.Get(1038) + flasher.OptionsString;
            }

            btn_Flash.IsEnabled = false;
            OnStatusMessage(this, "正在搜索端口");
            // Mode 0 was attached above, so this reboot ends in BgWorker_RunWorkerCompleted.
            flasher.ReBoot(flasher.ComPort, data);
        }

        /// <summary>
        /// 线程方法
        /// </summary>
        /// <param name="mode">0:重启完成处理，其他:刷机完成处理</param>
        public void InitializeBgWorker(int mode)
        {
            // Handlers are added with +=, so every call adds one subscription; each handler
            // removes one with -= at its end.
            if (mode == 0)
            {
                flasher.BgWorker.RunWorkerCompleted += BgWorker_RunWorkerCompleted;
            }
            else
            {
                flasher.BgWorker.RunWorkerCompleted += BgWorker_FlashComplete;
            }
        }

        /// <summary>
        /// 重启完成后的方法
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BgWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Branches are checked in order: failed reboot, finished after success, unload after
            // running out of retries, and otherwise start flashing.
            if (flasher.RBootResult != 0)
            {
                CoreServices.SendNotification(this, string.Format(StringPool.Strings.Get(1256), flasher.StrResult));
                btn_Flash.IsEnabled = true;
                btn_Flash.Content = StringPool.Strings.Get(1278);
                img_show.Source = new BitmapImage(new Uri(StringPool.Strings.Get(1286), UriKind.RelativeOrAbsolute));
            }
            else if (_nofallback)
            {
                CoreServices.SendNotification(this, string.Format(StringPool.Strings.Get(1186)));
                btn_Flash.IsEnabled = false;
                img_show.Source = new BitmapImage(new Uri(StringPool.Strings.Get(1210), UriKind.RelativeOrAbsolute));
                btn_Flash.Content = StringPool.Strings.Get(1248);
            }
            else if (_next)
            {
                // Used once: the next package loaded is flashed again.
                _next = false;
                txtRomPath.Text = "";
                btn_Flash.IsEnabled = false;
                if (Directory.Exists(flasher.FolderPath))
                {
                    Directory.Delete(flasher.FolderPath, true);
                }
            }
            else
            {
                btn_Flash.IsEnabled = false;
                img_show.Source = new BitmapImage(new Uri(StringPool.Strings.Get(1078), UriKind.RelativeOrAbsolute));
                CoreServices.SendNotification(this, string.Format(StringPool.Strings.Get(1116)));

                var timeSpan = DateTime.Now - time;
                Logger.Info(string.Format(StringPool.Strings.Get(1140), timeSpan.Minutes, timeSpan.Seconds));

                StartFlashing();
            }

            border_show.Visibility = Visibility.Collapsed;
            // Unsubscribes so a later BgWorker completion does not run the reboot logic again.
            flasher.BgWorker.RunWorkerCompleted -= BgWorker_RunWorkerCompleted;
        }

        /// <summary>
        /// 刷机结束方法
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BgWorker_FlashComplete(object sender, RunWorkerCompletedEventArgs e)
        {
            CoreServices.SendNotification(this, flasher.StrResult);

            // Example: failures show 3, 2 and 1 in turn, and the count falls to 0; the next
            // failure resets it to 3, sets _next and reboots with no wait.
            if (flasher.FlashResult != 0) //刷机结果非0
            {
                if (_flashcount == 0) //刷机次数限制了
                {
                    btn_Flash.Content = "再刷一次";
                    ModernDialog.ShowMessage("您次数不够了，请联系工具人员", "错误", MessageBoxButton.OK);
                    _flashcount = 3;//次数重置
                    _next = true;
                    pb_border.Visibility = Visibility.Collapsed;
                    pb_Process.Value = 0;
                    ShowProgress(0);
                }
                else
                {
                    btn_Flash.Content = string.Format("刷机({0})", _flashcount);
                    ModernDialog.ShowMessage(string.Format(StringPool.Strings.Get(1544), _flashcount), "错误", MessageBoxButton.OK);
                    // StartFlashing adds another subscription of this handler, and the -= at the
                    // end removes one, so exactly one remains for the retry.
                    StartFlashing();
                    --_flashcount;
                }
            }
            else //刷机结果0 成功
            {
                img_show.Source = new BitmapImage(new Uri("/ROMFlasher/Icons/4.jpg", UriKind.RelativeOrAbsolute));//提示刷机成功图片

                // A reported flash time is shown in the dialog; otherwise the elapsed time
                // measured from time is shown.
                if (_flashTime != "")
                {
                    ModernDialog.ShowMessage(string.Format(StringPool.Strings.Get(1362), _flashTime), StringPool.Strings.Get(1416), MessageBoxButton.OK);
                    txtRomPath.Text = "";
                    _nofallback = true;
                    btn_Flash.IsEnabled = false;
                    if (Directory.Exists(flasher.FolderPath))
                    {
                        Directory.Delete(flasher.FolderPath, true);
                    }
                    // With _nofallback set, this reboot's completion shows the finished state
                    // instead of flashing again.
                    ShowProgress(0);
                }
                else
                {
                    txtRomPath.Text = "";
                    _nofallback = true;
                    var timeSpan = DateTime.Now - time;
                    ModernDialog.ShowMessage(string.Format("刷机完成，用时{0}分{1}秒 亲，此版本时间已过，请联系工具人员获取最新版本信息  https://pan.example/s/latest", timeSpan.Minutes, timeSpan.Seconds),
                        "成功", MessageBoxButton.OK);
                    ShowProgress(0);
                    if (Directory.Exists(flasher.FolderPath))
                    {
                        Directory.Delete(flasher.FolderPath, true);
                    }
                }

                pb_border.Visibility = Visibility.Collapsed;
                pb_Process.Value = 0;
            }

            flasher.BgWorker.RunWorkerCompleted -= BgWorker_FlashComplete;
        }

        /// <summary>
        /// Forwards flasher status to the core notifications; ShowProgress also calls it directly.
        /// </summary>
        public void OnStatusMessage(object sender, string message)
        {
            CoreServices.SendNotification(this, message);
        }

        /// <summary>
        /// Opens a fixed web address with the system's default handler.
        /// </summary>
        private void OpenLink(object sender, MouseButtonEventArgs e)
        {
            Process.Start("http://rom.example/rom/?dir=Q50_C213/");
        }
    }
}
