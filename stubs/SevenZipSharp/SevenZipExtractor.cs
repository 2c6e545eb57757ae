// Stand-in for SevenZipSharp (namespace SevenZip), which no registry serves here: the extractor
// Extracter calls, handing the archive work to SharpCompress.
using System;
using System.IO;
using System.Threading;
using System.Windows.Threading;
using SharpCompress.Archives;
using SharpCompress.Common;
using SharpCompress.Readers;

namespace SevenZip
{
    public class ProgressEventArgs : EventArgs
    {
        /// <summary>
        /// SevenZipSharp's ProgressEventArgs also carries PercentDone; this stub gives only
        /// PercentDelta, worked out from uncompressed entry sizes with the running percent capped
        /// at 100.
        /// </summary>
        public byte PercentDelta { get; set; }
    }

    public struct ArchiveFileInfo
    {
        public string FileName { get; set; }
    }

    public class FileInfoEventArgs : EventArgs
    {
        public ArchiveFileInfo FileInfo { get; set; }
    }

    public class FileOverwriteEventArgs : EventArgs
    {
        public string FileName { get; set; }
    }

    /// <summary>
    /// Extracts a 7z, zip, rar or tar archive, with or without a password.
    /// </summary>
    public class SevenZipExtractor : IDisposable
    {
        private readonly string archiveFullName;
        private readonly string password;
        private IArchive archive;

        public SevenZipExtractor(string archiveFullName)
            : this(archiveFullName, null)
        {
        }

        public SevenZipExtractor(string archiveFullName, string password)
        {
            this.archiveFullName = archiveFullName;
            this.password = password;
        }

        public event EventHandler<ProgressEventArgs> Extracting;

        public event EventHandler<FileInfoEventArgs> FileExtractionStarted;

        public event EventHandler<FileOverwriteEventArgs> FileExists;

        public event EventHandler<EventArgs> ExtractionFinished;

        /// <summary>
        /// Extracts on another thread; the events are raised through the caller's dispatcher at
        /// the given priority, ExtractionFinished last, also when the extraction fails.
        /// </summary>
        public void BeginExtractArchive(string directory, DispatcherPriority eventPriority)
        {
            Dispatcher dispatcher = Dispatcher.CurrentDispatcher;
            Action<Action> raise = action => dispatcher.BeginInvoke(eventPriority, action);
            new Thread(() =>
            {
                try
                {
                    Directory.CreateDirectory(directory);
                    archive = ArchiveFactory.Open(archiveFullName, new ReaderOptions { Password = password });
                    long total = Math.Max(archive.TotalUncompressSize, 1);
                    long done = 0;
                    byte percent = 0;
                    IReader reader = archive.ExtractAllEntries();
                    while (reader.MoveToNextEntry())
                    {
                        if (reader.Entry.IsDirectory)
                        {
                            continue;
                        }
                        string name = reader.Entry.Key;
                        raise(() => FileExtractionStarted?.Invoke(this, new FileInfoEventArgs { FileInfo = new ArchiveFileInfo { FileName = name } }));
                        if (File.Exists(Path.Combine(directory, name)))
                        {
                            // In SevenZipSharp a FileExists handler can cancel or rename through
                            // FileOverwriteEventArgs; here the event is only posted to the
                            // dispatcher, and the entry is overwritten below whatever the handler
                            // does.
                            raise(() => FileExists?.Invoke(this, new FileOverwriteEventArgs { FileName = name }));
                        }
                        reader.WriteEntryToDirectory(directory, new ExtractionOptions { ExtractFullPath = true, Overwrite = true });
                        done += reader.Entry.Size;
                        byte now = (byte)Math.Min(100, done * 100 / total);
                        byte delta = (byte)(now - percent);
                        percent = now;
                        raise(() => Extracting?.Invoke(this, new ProgressEventArgs { PercentDelta = delta }));
                    }
                }
                catch (Exception)
                {
                    // A wrong password or a missing archive ends the extraction here.
                }
                finally
                {
                    raise(() => ExtractionFinished?.Invoke(this, EventArgs.Empty));
                }
            }) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            if (archive != null)
            {
                archive.Dispose();
                archive = null;
            }
        }
    }
}
