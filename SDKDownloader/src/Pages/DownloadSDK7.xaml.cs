/*
 * Downloads an SDK zip into a folder under TMP, extracts it on a background worker, asks the user
 * whether to install, then launches the extracted installer and restarts the application once it
 * exits successfully. Control moves through events: Loaded starts the download, download
 * completion starts the unzip worker, worker completion shows the dialog, and StartInstall polls
 * the installer with a timer. The download, extraction and install steps all use the two static
 * paths set in the static constructor. Every status and progress update goes through
 * ReportProgress, which uses the Dispatcher because updates can come from worker and timer
 * threads.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Media;

using System.IO;
using System.Net;
using System.Diagnostics;
using Ionic.Zip;
using System.ComponentModel;
using Microsoft.Win32;
using Timer = System.Threading.Timer;
using FirstFloor.ModernUI.Windows.Controls;

namespace SDKDownloader.Pages
{
	/// <summary>
	/// Interaction logic for DownloadSDK7.xaml
	/// </summary>
    public partial class DownloadSDK7 : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// The last segment of this URL becomes the local zip file name in the static constructor.
        /// </summary>
        public const string DownloadUrl = "http://sdk-mirror.example/tools/wp/helper/WPSDK71.zip";
        /// <summary>
        /// The file StartInstall expects to find directly in the extraction folder after Unzip.
        /// </summary>
        public const string InstallerExeName = "WPSDK_en.msi";

        /// <summary>
        /// Created in Page_Loaded, and its completion event triggers the unzip stage.
        /// </summary>
        private WebClient downloader;
        /// <summary>
        /// Runs Unzip off the UI thread so extracting a large archive does not freeze the page.
        /// </summary>
        private BackgroundWorker unzipper;

        /// <summary>
        /// Set once in the static constructor and used as both the download target folder and the
        /// extraction folder.
        /// </summary>
        public static string FildDownloadedFolder;
        public static string FildDownloadedPath;
        /// <summary>
        /// Kept in a field so the polling callback can dispose of the timer itself once the
        /// installer has exited.
        /// </summary>
        private Timer timer;

        static DownloadSDK7()
        {
            // For example, with TMP set to C:\Temp this gives C:\Temp\SDKDownloadTmp.
            FildDownloadedFolder = Environment.GetEnvironmentVariable("TMP").ToString() + "\\" + "SDKDownloadTmp";
            // Continuing the example, this gives C:\Temp\SDKDownloadTmp\WPSDK71.zip.
            FildDownloadedPath = FildDownloadedFolder + "\\" + Path.GetFileName(DownloadUrl);
        }

        public DownloadSDK7()
        {
            InitializeComponent();

            // The work is deferred to Loaded so that the status text and progress bar exist before
            // the first update.
            this.Loaded += Page_Loaded;
        }

        /// <summary>
        /// 页面加载完成之后开始执行
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // Loaded comes again each time the page is shown; the download starts only once.
            this.Loaded -= Page_Loaded;
            // Both workers are wired before StartDownloading so their completion handlers are
            // attached before the asynchronous download can finish.
            unzipper = new BackgroundWorker();
            unzipper.WorkerReportsProgress = true;
            unzipper.DoWork += unzipper_DoWork;
            unzipper.ProgressChanged += unzipper_ProgressChanged;
            unzipper.RunWorkerCompleted += unzipper_RunWorkerCompleted;

            downloader = new WebClient();
            downloader.DownloadProgressChanged += new DownloadProgressChangedEventHandler(downloader_DownloadProgressChanged);
            downloader.DownloadFileCompleted += new System.ComponentModel.AsyncCompletedEventHandler(downloader_DownloadFileCompleted);

            StartDownloading();
        }

        /// <summary>
        /// 开始下载
        /// </summary>
        private void StartDownloading()
        {

            //  创建下载地址文件包
            if (!Directory.Exists(FildDownloadedFolder))
                Directory.CreateDirectory(FildDownloadedFolder);
            //  根据下载路径将文件下载到临时保存对应地址上
            downloader.DownloadFileAsync(new Uri(DownloadUrl), FildDownloadedPath);
            
        }

        /// <summary>
        /// 显示解压缩进度
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void unzipper_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            ReportProgress("Uncompressing...", e.ProgressPercentage);
        }

        /// <summary>
        /// 工作
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void unzipper_DoWork(object sender, DoWorkEventArgs e)
        {
            //  执行解压缩工作
            this.Unzip();
        }

        /// <summary>
        /// 解压工作
        /// </summary>
        private void Unzip()
        {
            // Runs on the worker thread, so it reports through ReportProgress rather than touching
            // controls directly.
            ReportProgress("Uncompressing...", 0);
            using (ZipFile archive = new ZipFile(FildDownloadedPath))
            {
                int total = archive.Entries.Count;
                // Counting starts at 1 so that the last entry reports 100. For example, 4 entries
                // give 25, 50, 75, 100. An empty archive skips the loop, so no division happens.
                int progress = 1;
                foreach (ZipEntry entry in archive.Entries)
                {
                    // Entries are extracted beside the zip, and files left by an earlier run are
                    // overwritten.
                    entry.Extract(FildDownloadedFolder, ExtractExistingFileAction.OverwriteSilently);
                    ReportProgress("Uncompressing...", (int)((double)progress / total * 100));
                    progress++;
                }
            }
        }

        /// <summary>
        /// 解压完毕
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void unzipper_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // An exception thrown inside Unzip, such as from a corrupt archive, arrives here in
            // e.Error instead of propagating.
            if (e.Error != null)
            {
                ReportError("解压缩失败:" + e.Error.Message);
            }
            else
            {
                ReportProgress("Uncompressed", 100);

                // Only the OK button makes result true and starts the install.
                bool? result = ModernDialog.ShowMessage("The SDK has been uncompressed. Start the installation now?", "Install", MessageBoxButton.OKCancel);
                if (result.Value)
                {
                    StartInstall();
                }
                else
                {
                    txtBlock_Status.Text = "Installation cancelled.";
                }
            }
        }

        /// <summary>
        /// 开始安装
        /// </summary>
        private void StartInstall()
        {
            try
            {
                ReportProgress("开始安装WPSDK", 100);

                // 安装
                var InstallerPath = FildDownloadedFolder + @"\" + InstallerExeName;
                // 校验签名，被篡改的安装包不执行
                InstallerSignature.Verify(InstallerPath);
                // 启动安装程序
                var installProcess = Process.Start(InstallerPath);

                // 启动定时器，安装完了就重启当前程序
                timer = new System.Threading.Timer(o =>
                {
                    if (!installProcess.HasExited)
                        return;

                    // 退出定时器
                    if (timer != null)
                    {
                        // Disposing and clearing the timer stops further polling once the result
                        // has been handled.
                        timer.Dispose();
                        timer = null;
                    }

                    // 重启
                    if (installProcess.ExitCode != 0)
                    {
                        ReportError("安装失败，请检查后重新安装!");
                    }
                    else
                    {
                        ReportProgress("安装完成", 100);
                        RestartApp();
                    }
                }, null, 0, 500);
            }
            catch (Exception ex)
            {
                ReportError("Install Error:" + ex.Message);
            }


        }

        /// <summary>
        /// 重启程序
        /// </summary>
        private void RestartApp()
        {
            ReportProgress("Restarting...", 100);

            // Kills the first running process with this name before a fresh copy is launched.
            var processes = Process.GetProcessesByName("WP8SDKHelper");
            if (processes != null && processes.Length > 0)
            {
                var current = processes[0];
                current.Kill();
            }

            try
            {
                //  重启自身
                string ModuleFolder = AppDomain.CurrentDomain.BaseDirectory;
                var NewProcessName = Path.Combine(ModuleFolder, "WP8SDKHelper.exe");
                // The new instance is started before Environment.Exit ends this process.
                Process.Start(NewProcessName);

                //  关闭自身
                Environment.Exit(0);
            }
            catch (Exception)
            {
                ReportError("App Restart Error");
            }
        }

        #region 下载HSDK
        private void downloader_DownloadFileCompleted(object sender, System.ComponentModel.AsyncCompletedEventArgs e)
        {
            // On failure, the method returns here, so extraction never starts on a missing or
            // partial file.
            if (e.Error != null)
            {
                ReportError("Download Error:" + e.Error.Message);
                return;
            }

            ReportProgress("Downloaded", 100);
            unzipper.RunWorkerAsync();
        }

        /// <summary>
        /// 显示下载进度
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void downloader_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            // Sizes are divided by 1,000,000. For example, 52,400,000 bytes is shown as 52.40 in a
            // culture that uses two decimal digits.
            ReportProgress(string.Format("Downloaded {0}MB of {1}MB", (e.BytesReceived / 1000000.0).ToString("F"), (e.TotalBytesToReceive / 1000000.0).ToString("F")), e.ProgressPercentage);
        }

        /// <summary>
        /// 在UI上显示进度
        /// </summary>
        /// <param name="msg"></param>
        /// <param name="progressPercentage"></param>
        private void ReportProgress(string msg, int progressPercentage)
        {
            // BeginInvoke queues the update without blocking the worker or timer thread, and
            // updates queued this way run in order.
            this.Dispatcher.BeginInvoke(new ThreadStart(() =>
            {
                txtBlock_Status.Text = msg;
                ProgressIndicator.Value = progressPercentage;
            }));
        }

        /// <summary>
        /// 在UI上显示错误信息
        /// </summary>
        /// <param name="msg"></param>
        private void ReportError(string msg)
        {
            // The text and full bar are queued first and the red colour after them, so an error
            // always leaves a full red bar.
            ReportProgress(msg, 100);
            this.Dispatcher.BeginInvoke(new ThreadStart(() =>
            {
                ProgressIndicator.Foreground = Brushes.Red;
            }));
        }
        #endregion
    }
}
