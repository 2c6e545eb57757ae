/*
 * Downloads a zip archive into a folder under TEMP, extracts it on a background worker, and, if
 * the user agrees, runs three installer packages one after another before launching a companion
 * executable and exiting. Page_Loaded wires the WebClient and BackgroundWorker events once and
 * starts the download. Each stage's completion handler starts the next: the download finishing
 * starts extraction, and extraction finishing shows the install prompt. Status text and the
 * progress bar are only changed through ReportProgress, which queues the change onto the UI
 * dispatcher, so any thread can report. An error at any stage stops the chain there and turns the
 * bar red.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using FirstFloor.ModernUI.Windows.Controls;
using FirstFloor.ModernUI.Windows.Navigation;
using System.Windows.Media;
using Ionic.Zip;

namespace SDKDownloader.Pages {
    /// <summary>
    /// DownloadSDK8.xaml 的逻辑
    /// </summary>
    public partial class DownloadSDK8 : UserControl {

        // INSTALLER FILE NAMES
        public const string InstallerWPSDK7 = "WPSDK7.msi";
        /// <summary>
        /// StartInstall joins these names straight onto the extraction folder, so the archive must
        /// hold them at its root, not in a subfolder.
        /// </summary>
        public const string InstallerWPSDK8 = "WPSDK8.msi";
        public const string InstallerWPSDKIMAGE = "WPSDKIMAGE.msi";
        public const string DownloadUrl = "http://downloads.example/tools/wp/helper/WPSDK80.zip";

        // DOWNLOADER
        WebClient downloader;
        // UNZIPPER
        BackgroundWorker unzipper;
        // LOCAL DOWNLOAD FOLDER TO EXTRACT
        public static string FildDownloadedFolder = Environment.GetEnvironmentVariable("TEMP").ToString() + @"\MyDownload\SDK.80";
        // LOCAL FOR SAVING ZIP FILE
        public static string FildDownloadedPath = FildDownloadedFolder + @"\SDK80.zip";
        // PROCESS TO LAUNCH
        Process installProcess;



        public DownloadSDK8() {
            InitializeComponent();
            this.Loaded += new RoutedEventHandler(Page_Loaded);
        }

       
        private void Page_Loaded(object sender, RoutedEventArgs e) {

            // Loaded comes again each time the page is shown; the download starts only once.
            this.Loaded -= Page_Loaded;
            downloader = new WebClient();
            unzipper = new BackgroundWorker();
            unzipper.WorkerReportsProgress = true;
           
            downloader.DownloadProgressChanged += new DownloadProgressChangedEventHandler(downloader_DownloadProgressChanged);
            downloader.DownloadFileCompleted += new AsyncCompletedEventHandler(downloader_DownloadFileCompleted);

            unzipper.DoWork += new DoWorkEventHandler(unzipper_DoWork);
            unzipper.ProgressChanged += new ProgressChangedEventHandler(unzipper_ProgressChanged);
            unzipper.RunWorkerCompleted += new RunWorkerCompletedEventHandler(unzipper_RunWorkerCompleted);
             
    
            // Called only after every handler is attached, so no progress or completion event is
            // raised without a listener.
            StartDownloading();
        
        }

        /// <summary>
        /// Both branches start the same download; the else branch first creates the folder because
        /// the target file's folder has to exist before the call. A zip left at that path from an
        /// earlier run is overwritten.
        /// </summary>
        public void StartDownloading() {

            if (Directory.Exists(FildDownloadedFolder)) {

                downloader.DownloadFileAsync(new Uri(DownloadUrl), FildDownloadedPath);  

            } else {

                Directory.CreateDirectory(FildDownloadedFolder);
                downloader.DownloadFileAsync(new Uri(DownloadUrl), FildDownloadedPath);

            }

           

        
        }

        void unzipper_ProgressChanged(object sender, ProgressChangedEventArgs e) {
            ReportProgress("Unzipping SDK", e.ProgressPercentage);
        }

        /// <summary>
        /// Runs on a thread-pool thread; an exception thrown in Unzip is not lost but arrives in
        /// unzipper_RunWorkerCompleted as e.Error.
        /// </summary>
        void unzipper_DoWork(object sender, DoWorkEventArgs e) {

            Unzip();
        }

        void Unzip() {

            using (ZipFile zip = new ZipFile(FildDownloadedPath)) {

                ReportProgress("Creating folder", 0);


                // Percent is i/total after each entry, e.g. 4 entries give 25, 50, 75, 100; the
                // double cast stops integer division from giving 0 until the last entry. An empty
                // archive skips the loop, so no division happens.
                int total = zip.Entries.Count;

                int i = 1;
                foreach (ZipEntry e in zip.Entries) {
                    // Overwriting silently lets a repeat run extract over files left by an earlier
                    // one without failing.
                    e.Extract(FildDownloadedFolder, ExtractExistingFileAction.OverwriteSilently);
                    ReportProgress("Extracting", (int)(((double)i / total) * 100));
                    i++;
                }


            }

        }

        /// <summary>
        /// Raised on the UI thread, which created the worker, so the dialog and the direct status
        /// write below are allowed here.
        /// </summary>
        void unzipper_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e) {

            if (e.Error == null) {
                // UPDATE
                ReportProgress("SDK Ready for Install", 100);
                // Modal; true means OK was pressed.
                bool? result = ModernDialog.ShowMessage("Do you want to install the SDK now ?", "Install", MessageBoxButton.OKCancel);
                if (result.Value) {
                    // The installers run one after another and are waited for, so off the UI thread.
                    ThreadPool.QueueUserWorkItem(o => StartInstall());
                } else {
                    txtBlock_Status.Text = "Install Cancelled";
                }
            
                // ELSE REPORT ERROR
            } else {
                ReportError("Exception:\n" + e.Error.Message);
            }
        }
        /// <summary>
        /// Runs on a pool thread and waits on each installer in turn; a non-zero exit code reports
        /// that package and skips the ones after it.
        /// </summary>
        private void StartInstall() {

            ReportProgress("Installing SDK", 100);
            
            string WPSDK7 = FildDownloadedFolder + @"\" + InstallerWPSDK7;
            string WPSDK8 = FildDownloadedFolder + @"\" + InstallerWPSDK8;
            string WPSDKIMAGE = FildDownloadedFolder + @"\" + InstallerWPSDKIMAGE;

            // Any exception from the signature checks or from starting a process lands in the
            // catch below, and no installer after that point runs.
            try {

                // 校验签名，被篡改的安装包不执行
                InstallerSignature.Verify(WPSDK7);
                InstallerSignature.Verify(WPSDK8);
                InstallerSignature.Verify(WPSDKIMAGE);

                ReportProgress("Windows Phone SDK 8.0", 100);

                // A new Process is created for each package; the field keeps only the last one.
                installProcess = new Process();
                installProcess.StartInfo.FileName = WPSDK7;
                installProcess.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                installProcess.Start();
                installProcess.WaitForExit();
                if (installProcess.ExitCode != 0) {
                    ReportError("WPSDK7.msi Failed");
                    return;
                }

                ReportProgress("SDK Builder", 100);
                installProcess = new Process();
                installProcess.StartInfo.FileName = WPSDK8;
                installProcess.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                installProcess.Start();
                installProcess.WaitForExit();
                if (installProcess.ExitCode != 0) {
                    ReportError("WPSDK8.msi Failed");
                    return;
                }

                installProcess = new Process();
                ReportProgress("WP8 Device Simulator with Custom Image", 100);
                installProcess.StartInfo.FileName = WPSDKIMAGE;
                installProcess.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                installProcess.Start();
                installProcess.WaitForExit();
                if (installProcess.ExitCode != 0) {
                    ReportError("WPSDKIMAGE.msi Failed");
                    return;
                }

                ReportProgress("Done", 100);
                RestartApp();



            } catch (Exception ex) {
                ReportError("Error Starting InstallmicrosoftXML\n"+ex.Message);
            }
        }

        /// <summary>
        /// Kills the first running process named VCSetup, if any, then starts ServiceLogin.exe from
        /// the application's base folder and ends this process with code 0.
        /// </summary>
        private void RestartApp()
        {
            ReportProgress("Install Complete", 100);
            Process[] prs = Process.GetProcessesByName("VCSetup");
            // Only the first match is killed; other processes with the same name keep running.
            Process pr = null;
            if (prs != null)
            {
                if (prs.Length > 0)
                    pr = prs[0];
            }
            if (pr != null)
                pr.Kill();
            try
            {
                string svcPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ServiceLogin.exe");
                Process.Start(svcPath);
                // Reached only if Process.Start did not throw; when it throws, the error is shown
                // and the application stays open.
                Environment.Exit(0);
            }
            catch (Exception)
            {
                ReportError("Error Start ServiceLogin");
            }
        }
        /// <summary>
        /// Raised on the UI thread; on error the chain ends here and extraction never starts.
        /// </summary>
        void downloader_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e) {
            // IF ERROR
            if (e.Error != null) {
                // STOP
                ReportError("Download Error:\n" + e.Error.Message);
                return;
            }
            // OTHERWISE
            ReportProgress("Download Complete", 100);
            // START UNZIPPING
            unzipper.RunWorkerAsync();
        }

        /// <summary>
        /// Sizes use 1,000,000 bytes per MB, e.g. 52,428,800 received bytes shows as "52.43".
        /// </summary>
        void downloader_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e) {
            // REPORT PROGRESS
            ReportProgress(string.Format("{0} of {1} MB Complete", ((double)e.BytesReceived / 1000000).ToString("0.00"), ((double)e.TotalBytesToReceive / 1000000).ToString("0.00")), e.ProgressPercentage);

        }

        /// <summary>
        /// BeginInvoke returns at once and the updates are queued in call order, so the last report
        /// made is the one left on screen.
        /// </summary>
        private void ReportProgress(string msg, int progressPercentage) {
            Dispatcher.BeginInvoke((ThreadStart)delegate {
                txtBlock_Status.Text = msg;
                ProgressIndicator.Value = progressPercentage;
            });

        }

        /// <summary>
        /// Sets the bar to 100 and red; nothing in this page turns it back, so later messages keep
        /// the red bar.
        /// </summary>
        private void ReportError(string msg) {
            // REPORT MESSAGE
            ReportProgress(msg, 100);

            // CHANGE COLOR TO RED
            Dispatcher.BeginInvoke((ThreadStart)delegate {
                ProgressIndicator.Foreground = Brushes.Red;
            });
        }





    }
}
