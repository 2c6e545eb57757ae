/*
 * Holds one progress snapshot for DownloadProgressChanged handlers; the values are fixed by the
 * constructor and cannot be changed by a handler.
 */
using System;

namespace Downloader.DownLoadHelper
{
    public class DownloadProgressChangedEventArgs : EventArgs
    {
        /// <summary>
        /// The downloader builds one of these per report, with the speed worked out from the bytes
        /// received since the previous report.
        /// </summary>
        public DownloadProgressChangedEventArgs(long receivedSize, long totalSize, long downloadSpeed)
        {
            ReceivedSize = receivedSize;
            TotalSize = totalSize;
            DownloadSpeed = downloadSpeed;
        }

        /// <summary>
        /// 已经下载的字节数
        /// </summary>
        public long ReceivedSize { get; private set; }

        /// <summary>
        /// 文件的总字节数，未知时为0
        /// </summary>
        public long TotalSize { get; private set; }

        /// <summary>
        /// 每秒下载的字节数
        /// </summary>
        public long DownloadSpeed { get; private set; }
    }
}
