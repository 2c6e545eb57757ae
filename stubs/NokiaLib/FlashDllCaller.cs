// Stand-in for the wrapper of the Nokia flashing DLL and the phone behind it (ROMFlasher.NokiaLib),
// which cannot be had here: it goes through the flash steps on the package folder and reports
// them in the DLL's message forms, without a phone.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;

namespace ROMFlasher.NokiaLib
{
    public class FlashDllCaller
    {
        public delegate void FlashDllCallerMessageEventHandler(object sender, string message);

        public delegate void DllProgressCallback(string str);

        public event FlashDllCallerMessageEventHandler StatusMessage;

        public event DllProgressCallback DllProgressStatus;

        /// <summary>
        /// Runs ReBoot and StartFlash; callers attach RunWorkerCompleted before either starts.
        /// </summary>
        public BackgroundWorker BgWorker = new BackgroundWorker();

        public string FileXml1;

        public string FolderPath;

        public string ComPort;

        public string OptionsString;

        public bool AbortIfDPPFormat;

        /// <summary>
        /// Milliseconds ReBoot waits for the phone.
        /// </summary>
        public int WaitTime;

        public int RBootResult;

        public int FlashResult;

        public string StrResult;

        private List<string> fileList = new List<string>();

        private List<string> savedFileList = new List<string>();

        private DoWorkEventHandler work;

        /// <summary>
        /// Lists the package's files and returns the ROM image, the largest of them.
        /// </summary>
        public string InitializeFileList(string path, string selection)
        {
            fileList = Directory.GetFiles(path).OrderByDescending(f => new FileInfo(f).Length).ToList();
            return fileList.First();
        }

        /// <summary>
        /// Checks the package and finds the phone's port.
        /// </summary>
        public void Initialize()
        {
            if (!File.Exists(Path.Combine(FolderPath, FileXml1)))
            {
                throw new FileNotFoundException(FileXml1);
            }
            ComPort = "USB";
        }

        public void ClearDllProgressStatusHandler()
        {
            DllProgressStatus = null;
        }

        /// <summary>
        /// Keeps the files and options that the next StartFlash flashes.
        /// </summary>
        public void SaveState()
        {
            savedFileList = fileList.Where(f => !AbortIfDPPFormat || !Path.GetFileName(f).StartsWith("dpp", StringComparison.OrdinalIgnoreCase)).ToList();
        }

        /// <summary>
        /// Waits WaitTime for the phone on the port, then reboots it into flash mode; fails when
        /// no package was loaded.
        /// </summary>
        public void ReBoot(string comPort, string data)
        {
            Run((sender, e) =>
            {
                if (string.IsNullOrEmpty(FolderPath))
                {
                    RBootResult = 1;
                    StrResult = "No package loaded";
                    return;
                }
                OnStatus(string.Format("Waiting for the phone on {0}", comPort));
                Thread.Sleep(WaitTime);
                OnStatus(string.Format("Reboot {0}", data));
                RBootResult = 0;
                StrResult = "Reboot done";
            });
        }

        /// <summary>
        /// Sends each saved file with its progress, then the time used; a file that cannot be read
        /// fails the flash with its message.
        /// </summary>
        public void StartFlash()
        {
            Run((sender, e) =>
            {
                try
                {
                    DateTime start = DateTime.Now;
                    OnProgress("Start cmd: flash " + FileXml1);
                    foreach (string file in savedFileList)
                    {
                        for (int percent = 0; percent <= 100; percent += 25)
                        {
                            OnProgress(string.Format("Sending '{0}' partition: [{1}] ({2}%)", Path.GetFileName(file), new FileInfo(file).Length, percent));
                        }
                    }
                    OnProgress(string.Format(CultureInfo.InvariantCulture, "Finish cmd. Time Use [{0:0.0}s]", (DateTime.Now - start).TotalSeconds));
                    FlashResult = 0;
                    StrResult = string.Format("Flashed {0} files", savedFileList.Count);
                }
                catch (Exception exception)
                {
                    FlashResult = 1;
                    StrResult = exception.Message;
                }
            });
        }

        private void Run(DoWorkEventHandler next)
        {
            if (work != null)
            {
                BgWorker.DoWork -= work;
            }
            work = next;
            BgWorker.DoWork += work;
            BgWorker.RunWorkerAsync();
        }

        private void OnStatus(string message)
        {
            FlashDllCallerMessageEventHandler handler = StatusMessage;
            if (handler != null)
            {
                handler(this, message);
            }
        }

        private void OnProgress(string message)
        {
            DllProgressCallback handler = DllProgressStatus;
            if (handler != null)
            {
                handler(message);
            }
        }
    }
}
