/*
 * Runs the installer window: it loads a settings-and-file list and an intro text embedded in the
 * assembly, lets the user choose a target folder, and on Install hands the file list to FileHelper
 * on a separate thread. FileHelper raises its events on that thread, and each handler here queues
 * its UI work back onto the window's dispatcher. Completion fills the progress bars, creates the
 * shortcuts and turns the Cancel button into a finish button that exits the application.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using WperSetup.Common;

namespace WperSetup
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow
    {
        private string _title = string.Empty;
        private string _version = string.Empty;
        /// <summary>
        /// Relative name of the program to launch, taken from the "run" setting and joined to the
        /// install folder for the shortcuts.
        /// </summary>
        private string _exeFileName = string.Empty;
        private bool _working;
        private FileHelper _fileHelper;
        private readonly List<FileNameType> _fileList = new List<FileNameType>();
            
        public MainWindow()
        {
            InitializeComponent();
            TxtInstallPath.Text = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles) + "\\WperHelper\\";
            GetConfig();//读取配置文件
            GetIntro();//读取安装说明
            TxtTitle.Text = _title;
            TxtVersion.Text = _version;
        }

        private void GetConfig()
        {
            Assembly asm = Assembly.GetExecutingAssembly();
            var reader = new StreamReader(asm.GetManifestResourceStream("WperSetup.config.cfg"));
            string line;
            while ((line = reader.ReadLine()) != null)
            {
                // Lines starting with ";" are settings whose keys match in any letter case: every
                // ";" is removed and the rest is split at "=", so ";Title=Foo" sets _title to
                // "Foo". Only the text between the first and second "=" is kept, and unknown keys
                // are ignored.
                if (line.StartsWith(";"))
                {
                    var res = Regex.Split(line.Replace(";", ""), "=", RegexOptions.IgnoreCase);
                    switch (res[0].ToLower())
                    {
                        case "title":
                            _title = res[1];
                            break;
                        case "ver":
                            _version = res[1];
                            break;
                        case "run":
                            _exeFileName = res[1];
                            break;
                    }
                    continue;
                }
                // Any other line is a file entry "name|value". The name also forms the resource
                // name under the "WperSetup.Client." prefix. A line without "|", including an
                // empty one, throws when listRes[1] is read.
                var listRes = line.Split(new[] { "|" }, StringSplitOptions.None);
                _fileList.Add(new FileNameType(listRes[0], string.Format("WperSetup.Client.{0}", listRes[0]), listRes[1]));
            }
            reader.Close();
        }

        private void GetIntro()
        {
            Assembly asm = Assembly.GetExecutingAssembly();
            var reader = new StreamReader(asm.GetManifestResourceStream("WperSetup.readme.txt"));
            var line = String.Empty;
            while ((line = reader.ReadLine()) != null)
            {
                TxtInfo.Text += string.Format("{0}{1}", line, Environment.NewLine);
            }
            reader.Close();
        }

        private void CheckInstallPath(string path)
        {
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
        }

        private string GetInstallPath()
        {
            var installPath = TxtInstallPath.Text.Trim();
            // FileHelper joins this path and each file name with no separator, so the trailing
            // backslash is what puts the files inside the folder.
            if (!installPath.EndsWith("\\"))
            {
                installPath += "\\";
            }
            return installPath;
        }

        private void CreateShortcut()
        {
            // Reads the text box when installation completes, so the shortcuts point at whatever
            // path it shows then.
            var installPath = GetInstallPath();
            Shortcut.CreateShortcut(Shortcut.GetDeskDir() + "\\威智刷机助手.lnk", installPath + _exeFileName, installPath, "威智刷机助手", installPath + _exeFileName);
            Shortcut.CreateProgramsShortcut(installPath + _exeFileName, "威智刷机助手", "威智刷机助手", installPath + _exeFileName, null);
        }

        #region events

        private void MainWindow_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        // ReSharper disable RedundantDelegateCreation
        private void MainProcess(object sender, MainProcessEventArgs e)
        {
            // FileHelper raises this on its worker thread, and WPF controls may only be touched on
            // the thread that owns them, so the update is queued on the dispatcher without
            // waiting.
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.DataBind, new Action(() =>
            {
                lblProcessInfo.Content = string.Format("{1}{0}", e.CurrentFile, "正在安装：");
                prbMain.Maximum = e.FileCount;
                prbMain.Minimum = 0;
                prbMain.Value = e.CurrentFileIndex;
            }));
        }

        private void FileReleaseProcessing(object sender, FileReleaseProcessEventArgs e)
        {
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.DataBind, new Action(() =>
            {
                // Rescaled on every chunk to the current file's size, so the bar drops back near
                // zero when the next file starts.
                prbSub.Maximum = e.FileSize;
                prbSub.Minimum = 0;
                prbSub.Value = e.ReleasedSize;
            }));
        }

        private void FileReleaseCompleted(object sender)
        {
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.DataBind, new Action(() =>
            {
                prbMain.Value = prbMain.Maximum;
                prbSub.Value = prbSub.Maximum;
                // Runs on the UI thread after all files exist.
                CreateShortcut();
                lblProcessInfo.Content = "安装完成。";
                BtnInstall.Visibility = Visibility.Collapsed;
                // Cancel is re-enabled here, and its handler shuts the application down, so after
                // installation it acts as a finish button.
                BtnCancel.Content = "完成";
                BtnCancel.IsEnabled = true;
            }));
        }
        // ReSharper restore RedundantDelegateCreation

        private void BtnInstall_Click(object sender, RoutedEventArgs e)
        {
            // Both buttons stay disabled during the copy; once the copy has started, only the
            // completion handler turns Cancel back on.
            BtnInstall.IsEnabled = false;
            BtnCancel.IsEnabled = false;
            var installPath = GetInstallPath();
            // The folder must exist before FileHelper creates files in it. A folder that cannot be
            // made (no rights, an invalid path) is reported and the buttons come back.
            try
            {
                CheckInstallPath(installPath);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, _title);
                BtnInstall.IsEnabled = true;
                BtnCancel.IsEnabled = true;
                return;
            }
            // Each click makes a new FileHelper with fresh subscriptions over the same _fileList
            // loaded at startup.
            _fileHelper = new FileHelper(_fileList, installPath);
            _fileHelper.MainProcessing += MainProcess;
            _fileHelper.FileReleaseProcessing += FileReleaseProcessing;
            _fileHelper.FileReleaseCompleted += FileReleaseCompleted;
            _fileHelper.NeedReport = true;
            // Runs on its own thread so the window keeps handling input and the queued progress
            // updates while files are written.
            var trdReleaseFiles = new Thread(_fileHelper.ReleaseFiles);
            trdReleaseFiles.Start();
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            Application.Current.Shutdown();
        }

        private void BtnBrowser_Click(object sender, RoutedEventArgs e)
        {
            var folder = new System.Windows.Forms.FolderBrowserDialog();
            var rs = folder.ShowDialog();
            // Any result other than Cancel is taken as a folder choice.
            if (rs == System.Windows.Forms.DialogResult.Cancel)
            {
                return;
            }
            var installPath = folder.SelectedPath.Trim();
            if (!installPath.EndsWith("\\"))
            {
                installPath += "\\";
            }

            TxtInstallPath.Text = installPath;
        }
        #endregion
    }
}
