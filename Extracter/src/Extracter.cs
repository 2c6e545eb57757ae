/*
 * Unpacks a queue of archives one at a time into a fresh timestamped toolkit folder, then launches
 * whatever follows. ExtractAndExecute fills the queue from a "@#@"-separated string and calls
 * Extract, which starts a background 7-Zip extraction of the first entry. Its ExtractionFinished
 * handler drops that entry and calls Extract again, so archives are unpacked strictly in sequence.
 * Once the queue is empty, Execute lifts files out of first-level subfolders and then opens the
 * folder, hands off to another plugin, or runs a program. Start must run first, because it sets
 * both directory paths.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows.Threading;
using System.Windows.Controls;
using FirstFloor.ModernUI.Windows.Controls;
using FirstFloor.ModernUI.Windows.Navigation;
using log4net;
using SevenZip;
using System.IO;
using WperHelper.Core.Interface;
using WperHelper.Core.Model;
using System.Xaml;

namespace Extracter
{
    [PluginInfo(
      GroupName = "Downloader",
      GroupDisplayName = "下载管理",
      GroupIndex = 2,
      Name = "Extracter",
      DisplayName = "解压",
      DisplayIndex = 3,
      MainVersion = 1,
      SubVersion = 0,
      BuildNumber = 0,
      IsDefault = false,
      Memo = "解压ROM和工具包并启动刷机",
      Type = PluginType.AfterLoad
      )]
    public partial class Extracter : UserControl, IPlugin
    {
        private List<String> _files;
        private String _fileName;
        private String _wpDir;
        private String _toolkitDir;
        private Boolean _flag;
        private String _ex;


        public Extracter()
        {
            InitializeComponent();
        }

        #region IPlugin 成员

        public SerializableDictionary<string, string> ExtractAndExecute(string ExecuteFileName, string files)
        {
            // Each entry is an archive path relative to _wpDir, optionally followed by ":" and a
            // password. Empty segments are dropped, so an empty string leads straight to Execute.
            _files = files.Split(new String[] { "@#@" }, StringSplitOptions.RemoveEmptyEntries).ToList();
            _flag = true;
            _ex = ExecuteFileName;
            TxtLog.BBCode = "";
            Extract();
            // This returns success as soon as the first extraction has begun, not when all of them
            // have finished.
            return CoreServices.MakeServicesResult(true, "", new SerializableDictionary<string, string>());
        }

        private void Extract()
        {
            if (_files.Count != 0)
            {
                SevenZipExtractor extractor;
                _fileName = _files[0];
                // For example, "rom.7z:pw" gives arr[0] "rom.7z" and arr[1] "pw". The password is
                // trimmed before use.
                String[] arr = _fileName.Split(new String[] { ":" }, StringSplitOptions.RemoveEmptyEntries);
                TxtLog.BBCode += String.Format("Extracting: {0}{1}", arr[0], Environment.NewLine);
                if (arr.Length > 1)
                {
                    extractor = new SevenZipExtractor(_wpDir + arr[0], arr[1].Trim());
                }
                else
                {
                    extractor = new SevenZipExtractor(_wpDir + arr[0]);
                }
                extractor.Extracting += ExtractingProgressChanged;
                extractor.ExtractionFinished += ExtractionFinished;
                extractor.FileExists += FileExists;
                extractor.FileExtractionStarted += FileExtractionStarted;
                // Extraction runs in the background and its events come back through the
                // dispatcher. ExtractionFinished continues the chain.
                extractor.BeginExtractArchive(_toolkitDir, DispatcherPriority.Normal);
            }
            else if (_flag)
            {
                // Both bars are filled to show completion before the follow-up action runs.
                prbMain.Value = prbMain.Maximum;
                prbSub.Value = prbSub.Maximum;
                Execute();
            }
        }

        private void MoveExtractedFiles()
        {
            // Only one level is flattened: files directly inside each immediate subfolder move up
            // into _toolkitDir, and deeper folders stay where they are.
            String[] dirs = Directory.GetDirectories(_toolkitDir);
            if (dirs.Length <= 0)
                return;
            foreach (String dir in dirs)
            {
                TxtLog.BBCode += String.Format("Directory: {0}{1}", dir, Environment.NewLine);
                String[] fs = Directory.GetFiles(dir, "*.*");
                for (int i = 0; i < fs.Length; i++)
                {
                    String tstr = fs[i];
                    // For example, dir "T\tools" and file "T\tools\a.exe" give fn "a.exe". The +1
                    // skips the separator.
                    String fn = tstr.Substring(dir.Length + 1);
                    TxtLog.BBCode += String.Format("Move: {0}{1}", tstr, Environment.NewLine);
                    // A file with the same name in the target is deleted first, because File.Move
                    // does not overwrite.
                    if (File.Exists(_toolkitDir + fn))
                    {
                        File.Delete(_toolkitDir + fn);
                    }
                    File.Move(tstr, _toolkitDir + fn);
                }
            }
        }

        private void Execute()
        {
            String serviceName;
            String functionName;
            String args;
            MoveExtractedFiles();
            if (String.IsNullOrEmpty(_ex))
            {
                Process.Start("explorer.exe", _toolkitDir);
            }
            else if (_ex.StartsWith(@"Roms\"))
            {
                // For example, "Roms\Svc..\Run,." gives service "Svc", function "Run" and argument
                // ".". The "." argument is replaced by the toolkit folder.
                String[] arr = _ex.Replace(@"Roms\", "").Split(new String[] { "..\\" }, StringSplitOptions.None);
                serviceName = arr[0];
                String[] funcArr = arr[1].Split(new String[] { "," }, StringSplitOptions.None);
                functionName = funcArr[0];
                args = funcArr[1] == "." ? _toolkitDir : funcArr[1];
                // The plugin call is queued on the dispatcher, while the frame navigates to the
                // service page first.
                this.Dispatcher.BeginInvoke(DispatcherPriority.DataBind, (Action)delegate
               {
                   CoreServices.GetPluginResult(serviceName, new ServiceArg() { FunctionName = functionName, Parameters = new String[] { args } });
               });
                ModernFrame modernFrame = NavigationHelper.FindFrame(null, this);
                modernFrame.Source = new Uri(serviceName, UriKind.RelativeOrAbsolute);
            }
            else
            {
                // Otherwise _ex is a file name inside the toolkit folder. It is started through
                // the shell with that folder as its working directory.
                Process process = new Process();
                process.StartInfo.UseShellExecute = true;
                process.StartInfo.WorkingDirectory = _toolkitDir;
                process.StartInfo.FileName = _toolkitDir + _ex;
                process.Start();
            }
        }

        public void Start()
        {
            _files = new List<String>();
            _wpDir = ConfigurationManager.GetPluginConfiguration<string>("WpDir", "AppDirs", @".\Roms", "");
            // Ticks give each Start its own subfolder. The trailing separator lets file names be
            // appended directly.
            _toolkitDir = ConfigurationManager.GetPluginConfiguration<string>("ToolkitDir", "AppDirs", @".\Toolkis", "") + "\\" + DateTime.Now.Ticks + "\\";
        }

        public IConfigurationManager ConfigurationManager { get; set; }

        public ICore CoreServices { get; set; }

        public void End()
        {
        }

        #endregion

        public log4net.ILog Logger { get; set; }


        private void ExtractionFinished(object sender, EventArgs e)
        {
            // Both bars are reset for the next archive. prbSub counts started files and prbMain
            // adds up percent deltas.
            prbMain.Value = 0;
            prbSub.Value = 0;
            String[] arr = _fileName.Split(new String[] { ":" }, StringSplitOptions.RemoveEmptyEntries);
            TxtLog.BBCode += String.Format("Extracted: {0}{1}", arr[0], Environment.NewLine);
            ((SevenZipExtractor)sender).Dispose();
            // Remove deletes the first matching entry, which is the head just extracted, even if
            // the same entry appears more than once.
            _files.Remove(_fileName);
            Extract();
        }

        /// <summary>
        /// Only logs the clash. The overwrite decision is left to the event's own default.
        /// </summary>
        private void FileExists(object sender, FileOverwriteEventArgs e)
        {
            TxtLog.BBCode += String.Format("{0}{1}{2}", "File exist: ", e.FileName, Environment.NewLine);
        }

        private void FileExtractionStarted(object sender, FileInfoEventArgs e)
        {
            TxtLog.BBCode += String.Format("{0}{1}{2}", "File: ", e.FileInfo.FileName, Environment.NewLine);
            prbSub.Value += 1;
        }

        private void ExtractingProgressChanged(object sender, ProgressEventArgs e)
        {
            prbMain.Value += e.PercentDelta;
        }
    }
}
