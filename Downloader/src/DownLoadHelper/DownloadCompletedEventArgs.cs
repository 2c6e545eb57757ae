using System;

namespace Downloader.DownLoadHelper
{
    /// <summary>
    /// Raised once, when every byte of the file is written to DownloadPath.
    /// </summary>
    public class DownloadCompletedEventArgs : EventArgs
    {
    }
}
