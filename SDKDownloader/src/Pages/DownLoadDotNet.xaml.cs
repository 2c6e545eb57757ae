using System;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using FirstFloor.ModernUI.Windows;
using FirstFloor.ModernUI.Windows.Navigation;
using System.Diagnostics;
using FirstFloor.ModernUI.Windows.Controls;

namespace SDKDownloader.Pages
{
    /// <summary>
    ///     Interaction logic for DownLoadDotNet.xaml
    /// </summary>
    public partial class DownLoadDotNet : UserControl, IContent
    {
        /// <summary>
        /// Used only in the success message; the file itself is saved to FildDownloadedPath under a
        /// different name.
        /// </summary>
        public const string InstallerExeName = "dotnet.exe";
        /// <summary>
        /// Created once in Page_Loaded; its progress and completion events drive the status text,
        /// the progress bar and the install prompt.
        /// </summary>
        private WebClient downloader;
        /// <summary>
        /// Set by the string constructor or by a fragment; with the parameterless constructor it
        /// stays null, so StartDownloading reports an error instead of downloading.
        /// </summary>
        string DownloadUrl;
        public DownLoadDotNet()
        {
            InitializeComponent();
            Loaded += new RoutedEventHandler(Page_Loaded);
        }
        /// <summary>
        /// Built once per process from the AppData variable, so every instance downloads to the
        /// same file and a later download overwrites an earlier one.
        /// </summary>
        public static string FildDownloadedFolder = Environment.GetEnvironmentVariable("AppData") + "\\DotNet";
        public static string FildDownloadedPath = FildDownloadedFolder + "\\DotNet.exe";
        /// <summary>
        /// Only "NetFx40" and "NetFx45" choose a URL and status text; any other value leaves
        /// DownloadUrl null.
        /// </summary>
        public DownLoadDotNet(string pamars)
        {
            InitializeComponent();
            Loaded += new RoutedEventHandler(Page_Loaded);
            switch (pamars)
            {
                case "NetFx40":
                    txtBlock_Status.Text = "准备下载 .NET Framework 4.0";
                    DownloadUrl = "https://download.microsoft.com/download/1/B/E/1BE39E79-7E39-46A3-96FF-047F95396215/dotNetFx40_Full_setup.exe";
                    break;
                case "NetFx45":
                    txtBlock_Status.Text = "准备下载 .NET Framework 4.5";
                    DownloadUrl = "https://download.microsoft.com/download/B/A/4/BA4A7E71-2906-4B2D-A0E1-80CF16844F5F/dotNetFx45_Full_setup.exe";
                    break;
            }
        }
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // Loaded comes again each time the page is shown; the download starts only once.
            Loaded -= Page_Loaded;
            downloader = new WebClient();
            downloader.DownloadProgressChanged += new DownloadProgressChangedEventHandler(downloader_DownloadProgressChanged);
            downloader.DownloadFileCompleted += new AsyncCompletedEventHandler(downloader_DownloadFileCompleted);
            StartDownloading();
        }
        /// <summary>
        /// Matches "yes" and "No" exactly, case included; the URL it sets is used only if this runs
        /// before Page_Loaded calls StartDownloading, since the download is started just once.
        /// </summary>
        public void OnFragmentNavigation(FragmentNavigationEventArgs e)
        {
            switch (e.Fragment)
            {
                case "yes":
                    txtBlock_Status.Text = "驱动下载完成，自动安装程序将不会覆盖已有驱动";
                    DownloadUrl = "http://builds.example/dotnet/dotnet-win32-x64.exe"; break;
                case "No":
                    txtBlock_Status.Text = "您已放弃安装驱动";
                    DownloadUrl = "http://builds.example/dotnet/dotnet-setup.exe";
                    break;
            }
        }

        public void OnNavigatedFrom(NavigationEventArgs e)
        {
        }

        public void OnNavigatedTo(NavigationEventArgs e)
        {
        }

        public void OnNavigatingFrom(NavigatingCancelEventArgs e)
        {
        }

        /// <summary>
        /// The folder must exist before DownloadFileAsync writes into it.
        /// </summary>
        private void StartDownloading()
        {
            if (!Directory.Exists(FildDownloadedFolder))
            {
                Directory.CreateDirectory(FildDownloadedFolder);
            }
            // An unknown argument, or no fragment yet, names nothing to download.
            if (DownloadUrl == null)
            {
                ReportError("未指定下载地址");
                return;
            }
            // Returns at once; the result arrives later through the DownloadFileCompleted handler.
            downloader.DownloadFileAsync(new Uri(DownloadUrl), FildDownloadedPath);
        }

        void downloader_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            // A null Error means the file was fully written to FildDownloadedPath.
            if (e.Error == null)
            {
                ReportProgress("成功下载" + InstallerExeName + ".", "", 100);

                // The installer runs only when the user confirms; otherwise only the status text
                // changes.
                var DownLoadResult = ModernDialog.ShowMessage("驱动下载完成，是否现在执行安装？", "", MessageBoxButton.OKCancel);
                if (DownLoadResult.Value)
                {
                    StartInstall();
                }
                else
                {
                    txtBlock_Status.Text = "下载过程发生错误";
                }
            }
            else
            {
                ReportError("下载过程发生错误：" + e.Error.Message);
            }
        }

        void downloader_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            // Keeps the current status text and shows sizes in thousands of bytes, e.g. 1,500,000
            // of 3,000,000 bytes gives "1500.00k大小3000.00k" at 50%.
            ReportProgress(txtBlock_Status.Text, string.Format("{0}k大小{1}k", (e.BytesReceived /1000d).ToString("0.00"),(e.TotalBytesToReceive / 1000d).ToString("0.00")), e.ProgressPercentage);
        }
        /// <summary>
        /// Queues the update on the UI thread through the Dispatcher, so callers on the timer's
        /// thread pool thread can use it; the change appears later, not on return.
        /// </summary>
        void ReportProgress(string msg, string Progressmsg, int progressPercentage)
        {
            this.Dispatcher.BeginInvoke(new ThreadStart(() =>
                                                            {
                                                                txtBlock_Status.Text = msg;
                                                                txt_pb.Text = Progressmsg;
                                                                pgb.Value = progressPercentage;

                                                            }));
        }
        void StartInstall()
       {
            try
            {
                ReportProgress("执行安装过程", "", 100);
                // Any exception from verification, process start or timer creation lands in the
                // catch below, so the installer starts only if Verify returns normally.
                InstallerSignature.Verify(FildDownloadedPath);
                installProcess = Process.Start(FildDownloadedPath);
                // First tick fires immediately, then every 500 ms, on a thread pool thread.
                this.timer = new Timer(new TimerCallback(timer_Tick), null, 0, 500);
            }
            catch (Exception ex)
            {
                ReportError("执行安装过程出错" + ex.Message);
            }
        }
        Timer timer;
        Process installProcess;
        /// <summary>
        /// Does nothing until the installer exits; then it stops polling and reports by exit code,
        /// where 0 means success.
        /// </summary>
        void timer_Tick(object state)
        {
            if (installProcess.HasExited)
            {
                // The null check lets a tick that is already queued after disposal pass without
                // disposing twice.
                if (timer != null)
                {
                    timer.Dispose();
                    timer = null;
                }
                if (installProcess.ExitCode == 0)
                {
                    ReportProgress("关闭安装文件", "", 100);
                    // The dialog must be shown on the UI thread, which this tick does not run on.
                    this.Dispatcher.BeginInvoke(new ThreadStart(() =>
                    {
                        ModernDialog.ShowMessage("安装日志位于系统根目录下", "安装结束", MessageBoxButton.OK);
                    }));
                }
                else
                {
                    ReportError("安装结果出错");
                }
            }
        }
        /// <summary>
        /// Shows the message with a full bar, then turns the bar red; nothing here sets the colour
        /// back, so it stays red for later updates.
        /// </summary>
        private void ReportError(string msg)
        {
            ReportProgress(msg, "", 100);
            this.Dispatcher.BeginInvoke(new ThreadStart(() => { pgb.Foreground = Brushes.Red; }));
        }
    }
}
