/*
 * Downloads a URL into a file, possibly with several threads that each write their own byte range.
 * CheckUrl makes a HEAD request for the length and range support. BeginDownload splits the file
 * into ranges held in _starts, _ends and _positions, preallocates it and hands the unfinished
 * ranges to StartThreads, which runs Download on one background thread per range. Whichever thread
 * ends last runs EndThread to pick Completed, Paused or Canceled. _locker guards the status, the
 * thread count and the report fields, and events are raised outside it.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Mime;
using System.Threading;

namespace Downloader.DownLoadHelper
{
    /// <summary>
    /// Downloads one URL to DownloadPath over HTTP. When the server accepts byte ranges and gives
    /// the length, the file is split into DownloadThreadsCount ranges fetched side by side;
    /// otherwise one stream fetches it. Pause stops the threads where they are and BeginResume
    /// goes on from there (from the start when ranges are not accepted).
    /// </summary>
    public class MultiThreadedWebDownloader
    {
        /// <summary>
        /// Used as both the read size and the smallest share worth its own thread: BeginDownload
        /// allows at most TotalSize / BufferSize + 1 threads.
        /// </summary>
        private const int BufferSize = 64 * 1024;

        /// <summary>
        /// Guards _status, _runningThreads and the progress-report fields.
        /// </summary>
        private readonly object _locker = new object();

        private DownloadStatus _status = DownloadStatus.Initialized;

        /// <summary>
        /// The first byte of each range; ReceivedSize subtracts it from _positions.
        /// </summary>
        private long[] _starts;

        /// <summary>
        /// The byte just past each range, exclusive; the last range ends at TotalSize.
        /// </summary>
        private long[] _ends;

        /// <summary>
        /// The next byte to fetch in each range; each thread advances only its own slot, and a
        /// pause leaves it there for BeginResume.
        /// </summary>
        private long[] _positions;

        /// <summary>
        /// EndThread lets only the thread that brings this to zero decide the final status.
        /// </summary>
        private int _runningThreads;

        /// <summary>
        /// Lets BeginDownload skip a second HEAD request when the caller already ran CheckUrl.
        /// </summary>
        private bool _checked;

        /// <summary>
        /// Received bytes and time at the last report, the base for the next speed figure.
        /// </summary>
        private long _lastReportedSize;

        private DateTime _lastReportTime;

        public MultiThreadedWebDownloader(string url)
        {
            Url = new Uri(url);
            DownloadThreadsCount = 4;
        }

        public event EventHandler StatusChanged;

        public event EventHandler<DownloadProgressChangedEventArgs> DownloadProgressChanged;

        public event EventHandler<DownloadCompletedEventArgs> DownloadCompleted;

        public Uri Url { get; private set; }

        public WebProxy Proxy { get; set; }

        public string DownloadPath { get; set; }

        /// <summary>
        /// The threads to use; after BeginDownload, the threads the download uses.
        /// </summary>
        public int DownloadThreadsCount { get; set; }

        /// <summary>
        /// The file's length from the server, 0 while unknown.
        /// </summary>
        private long TotalSize { get; set; }

        private bool IsRangeSupported { get; set; }

        public DownloadStatus Status
        {
            get { return _status; }
        }

        /// <summary>
        /// Asks the server for the file's length, whether it accepts byte ranges and the name its
        /// Content-Disposition gives (null when none).
        /// </summary>
        public void CheckUrl(out string fileName)
        {
            HttpWebRequest request = CreateRequest();
            request.Method = "HEAD";
            using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
            {
                // ContentLength is -1 when no length is sent; clamping makes 0 the unknown marker
                // used throughout.
                TotalSize = Math.Max(response.ContentLength, 0);
                // Ranges are used only with a known length, so every range branch may assume
                // TotalSize > 0.
                IsRangeSupported = TotalSize > 0 && string.Equals(response.Headers["Accept-Ranges"], "bytes", StringComparison.OrdinalIgnoreCase);
                string disposition = response.Headers["Content-Disposition"];
                fileName = string.IsNullOrEmpty(disposition) ? null : new ContentDisposition(disposition).FileName;
            }
            _checked = true;
        }

        /// <summary>
        /// Starts the threads and returns.
        /// </summary>
        public void BeginDownload()
        {
            if (!_checked)
            {
                string fileName;
                CheckUrl(out fileName);
            }
            // Example: TotalSize 100,000 with 4 threads gives 100000 / 65536 + 1 = 2 threads;
            // without range support it is always one.
            int count = IsRangeSupported ? (int)Math.Max(1, Math.Min(DownloadThreadsCount, TotalSize / BufferSize + 1)) : 1;
            DownloadThreadsCount = count;
            _starts = new long[count];
            _ends = new long[count];
            _positions = new long[count];
            // Each range gets TotalSize / count bytes and the last also takes the remainder:
            // 100,000 over 2 gives [0, 50000) and [50000, 100000).
            long part = TotalSize / count;
            for (int i = 0; i < count; i++)
            {
                _starts[i] = _positions[i] = i * part;
                _ends[i] = i == count - 1 ? TotalSize : (i + 1) * part;
            }
            // FileMode.Create truncates any existing file, and SetLength preallocates it so each
            // thread can seek to its own offset.
            using (FileStream file = new FileStream(DownloadPath, FileMode.Create, FileAccess.Write))
            {
                file.SetLength(TotalSize);
            }
            _lastReportTime = DateTime.Now;
            StartThreads();
        }

        public void Pause()
        {
            // Threads see Pausing at their next read; the last to stop sets Paused.
            SetStatusIf(DownloadStatus.Downloading, DownloadStatus.Pausing);
        }

        /// <summary>
        /// Goes on from where Pause stopped.
        /// </summary>
        public void BeginResume()
        {
            lock (_locker)
            {
                if (_status != DownloadStatus.Paused)
                {
                    return;
                }
                // Without ranges the server sends from byte 0, so the single range restarts at 0
                // to keep stream and file aligned.
                if (!IsRangeSupported)
                {
                    _positions[0] = 0;
                }
            }
            StartThreads();
        }

        /// <summary>
        /// Stops the threads and deletes what was written.
        /// </summary>
        public void Cancel()
        {
            // From Downloading, the last thread deletes the file; from Paused no thread runs, so
            // it is deleted here; in any other status nothing happens.
            if (!SetStatusIf(DownloadStatus.Downloading, DownloadStatus.Canceling) && SetStatusIf(DownloadStatus.Paused, DownloadStatus.Canceled))
            {
                File.Delete(DownloadPath);
            }
        }

        private void StartThreads()
        {
            // Only ranges not yet full get a thread; with an unknown length the single range
            // always restarts.
            int[] open = Enumerable.Range(0, _positions.Length).Where(i => _positions[i] < _ends[i] || TotalSize == 0).ToArray();
            lock (_locker)
            {
                // Both are set before any thread starts, because each thread loops only while
                // Downloading and EndThread counts down from this number.
                _runningThreads = open.Length;
                _status = DownloadStatus.Downloading;
            }
            OnStatusChanged();
            foreach (int index in open)
            {
                new Thread(Download) { IsBackground = true }.Start(index);
            }
        }

        private void Download(object state)
        {
            int index = (int)state;
            bool failed = false;
            try
            {
                HttpWebRequest request = CreateRequest();
                if (IsRangeSupported)
                {
                    // AddRange's end is inclusive, hence the - 1.
                    request.AddRange(_positions[index], _ends[index] - 1);
                }
                using (WebResponse response = request.GetResponse())
                using (Stream stream = response.GetResponseStream())
                using (FileStream file = new FileStream(DownloadPath, FileMode.Open, FileAccess.Write, FileShare.ReadWrite))
                {
                    // FileShare.ReadWrite lets every thread keep the file open at once.
                    file.Position = _positions[index];
                    byte[] buffer = new byte[BufferSize];
                    int read;
                    // Stops on pause or cancel, at the range's end, or when the stream ends; each
                    // read is capped at the bytes left, so no thread writes into the next range.
                    while (_status == DownloadStatus.Downloading && (TotalSize == 0 || _positions[index] < _ends[index])
                        && (read = stream.Read(buffer, 0, (int)Math.Min(BufferSize, TotalSize == 0 ? BufferSize : _ends[index] - _positions[index]))) > 0)
                    {
                        file.Write(buffer, 0, read);
                        // Interlocked so ReceivedSize on other threads reads whole 64-bit values.
                        Interlocked.Add(ref _positions[index], read);
                        ReportProgress(false);
                    }
                }
            }
            catch (Exception)
            {
                // Unless the download is canceled, EndThread then leaves it Paused, since a range
                // is unfinished or, with an unknown length, failed is set.
                failed = true;
            }
            EndThread(failed);
        }

        /// <summary>
        /// The last thread to stop decides the status: a finished file (of unknown length: a stream
        /// read to its end) is Completed, a pause or a failure leaves it Paused, a cancel deletes it.
        /// </summary>
        private void EndThread(bool failed)
        {
            DownloadStatus next;
            lock (_locker)
            {
                if (--_runningThreads > 0)
                {
                    return;
                }
                // With a known length, completion means every range is full; with an unknown
                // length, the stream ended without error while still Downloading.
                if (_status == DownloadStatus.Canceling)
                {
                    next = DownloadStatus.Canceled;
                }
                else if (TotalSize == 0 ? !failed && _status == DownloadStatus.Downloading : Enumerable.Range(0, _positions.Length).All(i => _positions[i] >= _ends[i]))
                {
                    next = DownloadStatus.Completed;
                }
                else
                {
                    next = DownloadStatus.Paused;
                }
                _status = next;
            }
            if (next == DownloadStatus.Canceled)
            {
                // Every worker has closed its file stream by now.
                File.Delete(DownloadPath);
            }
            if (next == DownloadStatus.Completed)
            {
                // For an unknown length the received count becomes the length, so the final report
                // carries real totals.
                TotalSize = ReceivedSize();
                ReportProgress(true);
            }
            OnStatusChanged();
            if (next == DownloadStatus.Completed && DownloadCompleted != null)
            {
                DownloadCompleted(this, new DownloadCompletedEventArgs());
            }
        }

        private long ReceivedSize()
        {
            // Counts bytes fetched since each range's start; resetting _positions[0] for a resume
            // without ranges brings the count back to 0.
            return Enumerable.Range(0, _positions.Length).Sum(i => Interlocked.Read(ref _positions[i]) - _starts[i]);
        }

        /// <summary>
        /// Reports at most four times a second while the length is known, and always at the end.
        /// </summary>
        private void ReportProgress(bool last)
        {
            DownloadProgressChangedEventArgs args;
            lock (_locker)
            {
                DateTime now = DateTime.Now;
                double seconds = (now - _lastReportTime).TotalSeconds;
                if (!last && (seconds < 0.25 || TotalSize == 0))
                {
                    return;
                }
                long received = ReceivedSize();
                // Example: 500,000 bytes more than the last report after 0.5 s gives 1,000,000
                // bytes a second; a zero interval reports 0.
                long speed = seconds > 0 ? (long)((received - _lastReportedSize) / seconds) : 0;
                _lastReportedSize = received;
                _lastReportTime = now;
                args = new DownloadProgressChangedEventArgs(received, TotalSize, speed);
            }
            if (DownloadProgressChanged != null)
            {
                DownloadProgressChanged(this, args);
            }
        }

        /// <summary>
        /// Compare-and-set: StatusChanged fires only when the status changed, and the result tells
        /// the caller whether it did.
        /// </summary>
        private bool SetStatusIf(DownloadStatus current, DownloadStatus next)
        {
            lock (_locker)
            {
                if (_status != current)
                {
                    return false;
                }
                _status = next;
            }
            OnStatusChanged();
            return true;
        }

        private void OnStatusChanged()
        {
            if (StatusChanged != null)
            {
                StatusChanged(this, EventArgs.Empty);
            }
        }

        private HttpWebRequest CreateRequest()
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(Url);
            // Raises the per-host connection limit to at least the thread count plus one, so the
            // parallel range requests can open their own connections.
            request.ServicePoint.ConnectionLimit = Math.Max(request.ServicePoint.ConnectionLimit, DownloadThreadsCount + 1);
            if (Proxy != null)
            {
                request.Proxy = Proxy;
            }
            return request;
        }
    }
}
