/*
 * Holds the download tasks in an ObservableCollection, so bound views update as tasks are added or
 * removed.
 */
using System.Collections.ObjectModel;

namespace Downloader
{
    /// <summary>
    /// 下载任务列表
    /// </summary>
    public class DownloadViewModel
    {
        public DownloadViewModel()
        {
            Tasks = new ObservableCollection<DownloadTask>();
        }

        public ObservableCollection<DownloadTask> Tasks { get; private set; }
    }
}
