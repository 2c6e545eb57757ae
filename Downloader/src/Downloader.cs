/*
 * Keeps a plugin page's download queue and runs the downloads one at a time. AddDownloadTask and
 * AddPrivateDownloadTask split a URL string into a DownloadTask, hook its finished event, append
 * it to ViewModel.Tasks and call StartNextTask. StartNextTask, under _taskLock, starts a waiting
 * download only when no task counts as active. When a task finishes, OnDownloadTaskFinished starts
 * the next one, queues a service call on the dispatcher, removes the task and sends a
 * notification. The button handlers act on the selected list item, and CoreServices,
 * ConfigurationManager and Logger must be assigned before Start or the add methods run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using FirstFloor.ModernUI.Windows.Controls;
using FirstFloor.ModernUI.Windows.Navigation;
using Utilities;
using WperHelper.Core.Interface;
using WperHelper.Core.Model;

namespace Downloader
{
    [PluginInfo(
        GroupDisplayName = "下载管理",
        GroupName = "Downloader",
        GroupIndex = 4,
        DisplayName = "下载任务列表",
        Name = "TaskList",
        DisplayIndex = 1,
        MainVersion = 2,
        SubVersion = 0,
        BuildNumber = 82,
        IsDefault = false,
        Memo = "下载任务列表",
        Type = WperHelper.Core.Model.PluginType.User)]
    public partial class Downloader : UserControl, IPlugin
    {

        public DownloadViewModel _viewModel;

        /// <summary>
        /// StartNextTask is entered both from the add methods and from each task's finished event,
        /// and this lock makes its check-then-start one step, so two callers cannot both see an
        /// idle queue and start two downloads.
        /// </summary>
        private object _taskLock;

        private ICore _coreServices;

        private IConfigurationManager _configurationManager;

        private log4net.ILog _logger;

        public DownloadViewModel ViewModel
        {
            get
            {
                // Created on first access, which is normally the constructor's DataContext
                // assignment, so the bound view and the code share one instance.
                if (_viewModel == null)
                {
                    _viewModel = new DownloadViewModel();
                }
                return _viewModel;
            }
        }

        public Downloader()
        {
            // Created before InitializeComponent so the lock exists before any task can be queued.
            _taskLock = new object();
            InitializeComponent();
            DataContext = ViewModel;
        }

        public ICore CoreServices
        {
            get
            {
                return _coreServices;
            }
            set
            {
                _coreServices = value;
            }
        }

        public IConfigurationManager ConfigurationManager
        {
            get
            {
                return _configurationManager;
            }
            set
            {
                _configurationManager = value;
            }
        }

        public log4net.ILog Logger
        {
            get
            {
                return _logger;
            }
            set
            {
                _logger = value;
            }
        }

        public void Start()
        {
            // ConfigurationManager must already be set here; End removes this same handler.
            ConfigurationManager.ConfigurationChanged += OnConfigurationChanged;
        }

        public void End()
        {
            ConfigurationManager.ConfigurationChanged -= OnConfigurationChanged;

            // Each queued task is stopped but stays in Tasks.
            foreach (DownloadTask current in ViewModel.Tasks)
            {
                current.Stop();
            }
        }

        private void OnConfigurationChanged(object sender, ConfigurationChangedEventArgs e)
        {
        }

        public SerializableDictionary<string, string> AddDownloadTask(string urls, string callbackTitle, string callbackServiceName, string callbackFunctionName, string callbackArgs, string romID)
        {
            // Empty pieces are dropped: "a|b||c" gives ["a","b","c"].
            List<string> source = urls.Split(new string[1]
            {"|"}, StringSplitOptions.RemoveEmptyEntries).ToList<string>();
            // With no download folder chosen on the settings page, the path is the empty string.
            DownloadTask task = new DownloadTask(source, null, ConfigurationManager.GetPluginConfiguration<string>("DownloadConfig", "DownloadFolder", "DownPath", ""), false, romID);
            task.RomID = romID;
            // FileName is the first URL; with no pieces, for example "" or "|", source is empty
            // and source[0] throws.
            task.FileName = source[0];
            task.Logger = Logger;
            task.HashChecker = CoreServices.HashCheck;
            // This subscription is what advances the queue and fires the completion callback when
            // the task ends.
            task.DownloadTaskFinished += new EventHandler<DownloadTaskFinishedEventArgs>(OnDownloadTaskFinished);
            task.CallbackTitle = callbackTitle;
            task.CallbackServiceName = callbackServiceName;
            task.CallbackFunctionName = callbackFunctionName;
            task.CallbackArgs = callbackArgs;
            ViewModel.Tasks.Add(task);
            // The new task is at the end of Tasks, so it starts now only if nothing is active and
            // no earlier task has the status text StartNextTask looks for.
            StartNextTask();
            // Success is reported as soon as the task is queued, whether or not it has started.
            return CoreServices.MakeServicesResult(true, "Download task added", new SerializableDictionary<string, string>());
        }

        public SerializableDictionary<string, string> AddPrivateDownloadTask(string urls, string downloadPath)
        {
            // Uses a different separator: "x@#~#@y" gives ["x","y"].
            List<string> source = urls.Split(new string[1]
            {"@#~#@"}, StringSplitOptions.RemoveEmptyEntries).ToList<string>();
            // RomID is "", so the show-info button stays hidden for this task and
            // BtnShowInfo_Click does nothing for it.
            DownloadTask task = new DownloadTask(source, null, downloadPath, false, "");
            task.FileName = source[0];
            task.Logger = Logger;
            task.HashChecker = CoreServices.HashCheck;
            task.DownloadTaskFinished += new EventHandler<DownloadTaskFinishedEventArgs>(OnDownloadTaskFinished);
            ViewModel.Tasks.Add(task);
            StartNextTask();
            return CoreServices.MakeServicesResult(true, "Download task added", new SerializableDictionary<string, string>());
        }

        public void StartNextTask()
        {
            bool lockWasTaken = false;
            object obj = _taskLock;
            try
            {
                // Enter with a ref flag, plus the check in finally, matches a lock statement: Exit
                // runs only if the lock was actually taken.
                Monitor.Enter(obj, ref lockWasTaken);
                // Any one active task blocks starting another, which is what keeps at most one
                // download running through this method.
                if (ViewModel.Tasks.Any<DownloadTask>(IsActiveTask))
                    return;
                foreach (DownloadTask current in ViewModel.Tasks)
                {

                    // Tasks are scanned in list order and only the first with this status text is
                    // started, one per call.
                    if (current.Status == "暂停中")
                    {
                        current.StartDownload();
                        return;
                    }
                }
            }
            finally
            {
                if (lockWasTaken)
                    Monitor.Exit(obj);
            }
        }

        private void OnDownloadTaskFinished(object sender, DownloadTaskFinishedEventArgs e)
        {
            // Runs while the finished task is still in Tasks, so IsActiveTask judges it by the
            // status it has at this moment.
            StartNextTask();
            DownloadTask currentTask = (DownloadTask)sender;
            Logger.Info("finished task filename : " + currentTask.FileName + " count : " + currentTask.FileCount + ProcessMemoryHelper.DecryptString(1270));
            // Queued on the dispatcher at DataBind priority, so the call runs later on the UI
            // thread; the lambda holds currentTask, which stays usable after removal below.
            Dispatcher.BeginInvoke(DispatcherPriority.DataBind, new Action(() =>
            {
                // Sends all six callback fields, including FileNames and RomID, to one service;
                // BtnRun_Click instead calls the task's own callback service with two arguments.
                CoreServices.GetPluginResult(ProcessMemoryHelper.DecryptString(4932), new ServiceArg()
                {
                    FunctionName = ProcessMemoryHelper.DecryptString(4984),
                    Parameters = new string[6]
                    {
                        currentTask.CallbackTitle,
                        currentTask.CallbackServiceName,
                        currentTask.CallbackFunctionName,
                        currentTask.CallbackArgs,
                        currentTask.FileNames,
                        currentTask.RomID
                    }
                });
            }));
            Logger.Info(ProcessMemoryHelper.DecryptString(1286) + currentTask.FileName + ProcessMemoryHelper.DecryptString(1336) + currentTask.FileCount + ProcessMemoryHelper.DecryptString(1344));
            // Removed only after the callback is queued and logged.
            ViewModel.Tasks.Remove(currentTask);
            CoreServices.SendNotification(this, "TaskList.DownloadFinished");
        }

        private void BtnStart_Click(object sender, RoutedEventArgs e)
        {
            if (LstDownloadTasks.SelectedItem == null)
                return;
            // The cast assumes every item in the list is a DownloadTask.
            DownloadTask task = (DownloadTask)LstDownloadTasks.SelectedItem;
            task.Resume();
            // These states match what SelectionChanged sets for a downloading task.
            btnStart.IsEnabled = false;
            btnPause.IsEnabled = true;
        }

        private void BtnPause_Click(object sender, RoutedEventArgs e)
        {
            if (LstDownloadTasks.SelectedItem == null)
                return;
            DownloadTask task = (DownloadTask)LstDownloadTasks.SelectedItem;
            task.Pause();
            // These states match what SelectionChanged sets for a paused task.
            btnStart.IsEnabled = true;
            btnPause.IsEnabled = false;
        }

        private void LstDownloadTasks_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (LstDownloadTasks.SelectedItem == null)
                return;
            DownloadTask task = (DownloadTask)LstDownloadTasks.SelectedItem;
            // Start is enabled only for Paused and Pause only for Downloading; Pausing and every
            // other status disable both.
            switch (task.GetStatus())
            {
                case DownLoadHelper.DownloadStatus.Downloading:
                    btnStart.IsEnabled = false;
                    btnPause.IsEnabled = true;
                    break;
                case DownLoadHelper.DownloadStatus.Pausing:
                    btnStart.IsEnabled = false;
                    btnPause.IsEnabled = false;
                    break;
                case DownLoadHelper.DownloadStatus.Paused:
                    btnStart.IsEnabled = true;
                    btnPause.IsEnabled = false;
                    break;
                default:
                    btnStart.IsEnabled = false;
                    btnPause.IsEnabled = false;
                    break;
            }
            // Only tasks with a non-empty RomID can show catalog details.
            btnShowInfo.Visibility = task.RomID != "" ? Visibility.Visible : Visibility.Collapsed;
        }

        private void BtnRun_Click(object sender, RoutedEventArgs e)
        {
            if (LstDownloadTasks.SelectedItem == null)
                return;
            DownloadTask task = (DownloadTask)LstDownloadTasks.SelectedItem;
            // A task with an empty CallbackTitle has no callback to run, so nothing happens.
            if (task.CallbackTitle != "")
            {
                Dispatcher.BeginInvoke(DispatcherPriority.DataBind, new Action(() =>
                {
                    // Passes only CallbackArgs and FileNames, unlike the six values sent when a
                    // task finishes.
                    CoreServices.GetPluginResult(task.CallbackServiceName, new ServiceArg()
                    {
                        FunctionName = task.CallbackFunctionName,
                        Parameters = new string[2]
                        {
                            task.CallbackArgs,
                            task.FileNames
                        }
                    });
                }));
                ModernFrame frame = NavigationHelper.FindFrame(null, this);
                // The frame URI is built from the same CallbackServiceName used as the service
                // name above.
                frame.Source = new Uri(task.CallbackServiceName, UriKind.RelativeOrAbsolute);
            }
        }

        private void BtnShowInfo_Click(object sender, RoutedEventArgs e)
        {
            if (LstDownloadTasks.SelectedItem == null)
                return;
            DownloadTask task = (DownloadTask)LstDownloadTasks.SelectedItem;
            if (task.RomID != "")
            {
                Dispatcher.BeginInvoke(DispatcherPriority.DataBind, new Action(() =>
                {
                    // The handler runs on the UI thread, so this queued request runs after the
                    // handler has returned and the frame's Source has been set.
                    CoreServices.GetPluginResult("Catalog.GameCatalog", new ServiceArg()
                    {
                        FunctionName = "GetRomDetail",
                        Parameters = new string[1]{ task.RomID }
                    });
                }));
                ModernFrame frame = NavigationHelper.FindFrame(null, this);
                frame.Source = new Uri("/DownloadingTaskInfo.xaml", UriKind.RelativeOrAbsolute);
            }
        }

        private static bool IsActiveTask(DownloadTask task)
        {
            // Completed, Canceled and Waiting tasks never block the queue; for example, a
            // Downloading or Paused task does block it, so StartNextTask returns without starting
            // anything.
            if (task.GetStatus() == DownLoadHelper.DownloadStatus.Completed
                || task.GetStatus() == DownLoadHelper.DownloadStatus.Canceled
                || task.GetStatus() == DownLoadHelper.DownloadStatus.Waiting)
                return false;
            // Any other status counts as active unless the Status text equals this one further
            // value.
            return task.Status != ProcessMemoryHelper.DecryptString(1542);
        }
        
    }
}
