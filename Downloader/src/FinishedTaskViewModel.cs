/*
 * Keeps the finished tasks in an ObservableCollection, so bound views update as entries are added
 * or removed.
 */
using System.Collections.ObjectModel;

namespace Downloader
{
    /// <summary>
    /// 已完成的任务列表
    /// </summary>
    public class FinishedTaskViewModel
    {
        public FinishedTaskViewModel()
        {
            Tasks = new ObservableCollection<FinishedTask>();
        }

        public ObservableCollection<FinishedTask> Tasks { get; private set; }
    }
}
