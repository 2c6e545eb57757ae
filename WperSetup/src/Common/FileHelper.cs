/*
 * Copies files embedded in the running assembly into a target folder one after another and reports
 * progress through three events. A caller passes the file list and folder path to the constructor,
 * subscribes to the events, sets NeedReport and calls ReleaseFiles, usually on a worker thread, so
 * every handler runs on that thread. The per-file and per-chunk events fire only when NeedReport
 * is true. The completion event fires once after the last file, whatever NeedReport holds.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;

namespace WperSetup.Common
{
    public delegate void MainProcessingHandler(object sender, MainProcessEventArgs e);

    public delegate void FileReleaseProcessingHandler(object sender, FileReleaseProcessEventArgs e);

    public delegate void ProcessCompletedHandler(object sender);

    public class FileHelper
    {
        public event MainProcessingHandler MainProcessing;
        public event FileReleaseProcessingHandler FileReleaseProcessing;
        public event ProcessCompletedHandler FileReleaseCompleted;

        List<FileNameType> _files = new List<FileNameType>();

        /// <summary>
        /// Checked for every file and every chunk, so it controls both the progress events and the
        /// 120 ms pause per file.
        /// </summary>
        public bool NeedReport { get; set; }

        public string Path { get; protected set; }

        public FileHelper(List<FileNameType> files, string path)
        {
            _files = files;
            Path = path;//路径需要证明是以"\\"结尾的
        }

        protected void OnMainProcessing(MainProcessEventArgs e)
        {
            if (MainProcessing != null)
                MainProcessing(this, e);
        }

        protected void OnFileReleaseProcessing(FileReleaseProcessEventArgs e)
        {
            if (FileReleaseProcessing != null)
                FileReleaseProcessing(this, e);
        }

        protected void OnFileReleaseCompleted()
        {
            if (FileReleaseCompleted != null)
                FileReleaseCompleted(this);
        }

        public void ReleaseFiles()
        {
            int fileReaded;
            const int bufferSize = 10240;
            var fileCount = _files.Count;
            var fileIndex = 0;
            Assembly asm = Assembly.GetExecutingAssembly();
            foreach (var val in _files)
            {
                fileIndex++;
                if (NeedReport)
                {
                    // FileCount and the 1-based index let a listener show, for example, file 3 of
                    // 10 before that file is written.
                    OnMainProcessing(new MainProcessEventArgs(fileCount, fileIndex, val.Name));
                    // Slows the run by 120 ms per file while reporting, so ten files add 1.2
                    // seconds in total.
                    Thread.Sleep(120);
                }
                // Plain concatenation adds no separator, so Path must already end with a backslash
                // for the name to land inside the folder.
                var filePath = string.Format("{0}{1}", Path, val.Name);
                // A name such as "ROMFlasher\Icons\Nokia.jpg" goes into its own subfolder.
                Directory.CreateDirectory(System.IO.Path.GetDirectoryName(filePath));
                // FileMode.Create overwrites any existing file of the same name.
                var fs = new FileStream(filePath, FileMode.Create);
                var fileStream = new BufferedStream(fs, bufferSize);
                var sr = asm.GetManifestResourceStream(val.AssemblyFileName);
                var buffer = new byte[bufferSize];
                // A missing resource ends the whole run here, and no completion event is raised.
                // The file made for it is closed first.
                if (sr == null)
                {
                    fs.Close();
                    return;
                }
                var fileSize = (int)sr.Length;
                var releasedSize = 0;
                // Reads at most 10240 bytes at a time: a 25,000-byte resource gives chunks of
                // 10240, 10240 and 4520, and the events carry ReleasedSize 10240, 20480 and 25000
                // against FileSize 25000.
                while ((fileReaded = sr.Read(buffer, 0, bufferSize)) > 0)
                {
                    fileStream.Write(buffer, 0, fileReaded);
                    if (!NeedReport) continue;
                    // The running total is kept only while reporting, since nothing else reads it.
                    releasedSize += fileReaded;
                    OnFileReleaseProcessing(new FileReleaseProcessEventArgs(fileSize, releasedSize));
                }
                // Closing the BufferedStream first flushes its pending bytes into fs.
                fileStream.Close();
                fs.Close();
            }
            // Raised after every file is written, and also at once when the list is empty.
            OnFileReleaseCompleted();
        }
    }

    public class FileReleaseProcessEventArgs : EventArgs
    {
        public int FileSize { get; private set; }

        public int ReleasedSize { get; private set; }

        public FileReleaseProcessEventArgs(int fileSize, int releasedSize)
        {
            FileSize = fileSize;
            ReleasedSize = releasedSize;
        }
    }

    public class MainProcessEventArgs : EventArgs
    {
        public int CurrentFileIndex { get; private set; }

        public int FileCount { get; private set; }

        public string CurrentFile { get; private set; }

        public MainProcessEventArgs(int fileCount, int currentFileIndex, string currentFile)
        {
            FileCount = fileCount;
            CurrentFileIndex = currentFileIndex;
            CurrentFile = currentFile;
        }
    }
}
