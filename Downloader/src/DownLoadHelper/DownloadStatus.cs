/*
 * Download states; Pausing and Canceling last only until the running threads stop.
 */
namespace Downloader.DownLoadHelper
{
    /// <summary>
    /// 下载器的状态
    /// </summary>
    public enum DownloadStatus
    {
        Initialized,
        Waiting,
        Downloading,
        Pausing,
        Paused,
        Canceling,
        Canceled,
        Completed
    }
}
