/*
 * Provides a WPF page plug-in that keeps a list of finished download tasks and lets the user run a
 * selected task's callback or open its ROM info. Start subscribes to configuration changes and
 * loads saved tasks, AddTask appends a task and saves, and End unsubscribes and saves again. Tasks
 * are persisted as one encrypted info string per line in a data file, whose path is a configured
 * prefix joined to a fixed relative path. Selection changes set the buttons' state, and each
 * button queues a service call on the dispatcher and then points the enclosing frame at the target
 * plug-in.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using log4net;
using log4net.Config;
using WperHelper.Core.Interface;
using WperHelper.Core.Model;

namespace Downloader
{
	[PluginInfo(
		GroupDisplayName = "下载管理",
		GroupName = "Downloader",
		GroupIndex = 4,

		DisplayName = "已完成的任务",
		Name = "FinishedTasks",
		DisplayIndex = 2,

		BuildNumber = 1059,
		MainVersion = 1,
		IsDefault = false,
		SubVersion = 1,
		Memo = "下载任务列表",
		Type = PluginType.Page
		)]
	public partial class FinishedTasks : UserControl, IPlugin
	{
		public FinishedTasks()
		{
			InitializeComponent();
			// The ViewModel getter creates the view model lazily, so binding and the task methods
			// share one instance unless the public _viewModel field is replaced.
			DataContext = ViewModel;
		}

		public ICore CoreServices { get; set; }

		public IConfigurationManager ConfigurationManager { get; set; }

		public ILog Logger { get; set; }

		#region Public interface implemetation

		/// <summary>
		/// 当被实例化后立刻开始执行
		/// </summary>
		public void Start()
		{
			// ConfigurationManager and CoreServices must be assigned before Start, because
			// LoadConfiguration reads the path from one and decrypts lines with the other.
			ConfigurationManager.ConfigurationChanged += EvtConfigurationChanged;

			LoadConfiguration();
		}

		/// <summary>
		/// 当服务器被停止时执行
		/// </summary>
		public void End()
		{
			ConfigurationManager.ConfigurationChanged -= EvtConfigurationChanged;
			SaveConfiguration();
		}

		public FinishedTaskViewModel ViewModel
		{
			get
			{
				if (_viewModel == null)
				{
					_viewModel = new FinishedTaskViewModel();
				}
				return _viewModel;
			}
		}

		public FinishedTaskViewModel _viewModel;

		/// <summary>
		/// 当插件被手动调用时执行
		/// </summary>
		public SerializableDictionary<string, string> AddTask(string callbackTitle, string callbackServiceName, string callbackFunctionName,
		                                                      string callbackArgs,
		                                                      string files, string romID)
		{
			Logger.Info("开始添加已完成的任务");

			var newTask = new FinishedTask(callbackTitle, callbackServiceName, callbackFunctionName, callbackArgs, files,
				romID);
			newTask.RomID = romID;
			ViewModel.Tasks.Add(newTask);

			Logger.Info("添加已完成的任务完毕，开始保存");

			// Every added task rewrites the whole data file from the current list.
			SaveConfiguration();

			return CoreServices.MakeServicesResult(true, "任务添加成功", new SerializableDictionary<string, string>());
		}

		/// <summary>
		/// 更新按钮的状态
		/// </summary>
		private void UpdateButtonState()
		{
			if (LstDownloadTasks.SelectedItem != null)
			{
				var task = (FinishedTask) LstDownloadTasks.SelectedItem;
				btnRun.Content = task.CallbackTitle;
				// The Run button shows the callback title as its text and is hidden when the title
				// is empty; with no selection, both buttons keep their previous state.
				btnRun.Visibility = task.CallbackTitle != "" ? Visibility.Visible : Visibility.Collapsed;
				btnShowInfo.Visibility = task.RomID != "" ? Visibility.Visible : Visibility.Collapsed;
			}
		}

		#endregion

		#region Configuration handlers

		/// <summary>
		/// 保存配置
		/// </summary>
		private void SaveConfiguration()
		{
			// With an empty list nothing is written, and any existing data file is left untouched.
			if (ViewModel.Tasks.Count <= 0)
				return;

			// The prefix is joined by plain concatenation, so it needs its own trailing separator;
			// with the empty default, the path is relative to the current directory.
			var dataFile = ConfigurationManager.GetPluginConfiguration("Downloader", "FinishedTasks", "DataFile", "") +
				"service/downloader/data/downloader_tasks_finished.data";
			if (File.Exists(dataFile))
			{
				// Deleting first means OpenOrCreate starts from an empty file, so no bytes from a
				// longer earlier file remain after the new lines.
				File.Delete(dataFile);
			}

			var fStream = new FileStream(dataFile, FileMode.OpenOrCreate, FileAccess.Write);

			var sw = new StreamWriter(fStream);

			foreach (var task in ViewModel.Tasks)
			{
				sw.WriteLine(CoreServices.Encrypter.Encrypt(task.GetInfoString()));
			}
			sw.Close();
			fStream.Close();
		}

		/// <summary>
		/// 加载配置
		/// </summary>
		private void LoadConfiguration()
		{
			var dataFile = ConfigurationManager.GetPluginConfiguration("Downloader", "FinishedTasks", "DataFile", "") +
				"service/downloader/data/downloader_tasks_finished.data";

			if (!File.Exists(dataFile))
				return;

			var fStream = new FileStream(dataFile, FileMode.Open, FileAccess.Read);
			var sw = new StreamReader(fStream);
			sw.BaseStream.Seek(0, SeekOrigin.Begin);

			string line;

			// Each decrypted line is parsed into a task and appended to whatever Tasks already
			// holds, so loading twice yields duplicate entries.
			while ((line = sw.ReadLine()) != null)
			{
				var task = new FinishedTask(CoreServices.Encrypter.Decrypt(line));

				ViewModel.Tasks.Add(task);
			}

			sw.Close();
			fStream.Close();
		}

		/// <summary>
		/// 配置被修改时调用的方法
		/// </summary>
		private void EvtConfigurationChanged(object sender, ConfigurationChangedEventArgs args)
		{
		}

		#endregion

		#region Page Event Handlers

		private void LstDownloadTasksSelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			UpdateButtonState();
		}

		private void btnRun_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			if (LstDownloadTasks.SelectedItem != null)
			{
				var task = (FinishedTask)LstDownloadTasks.SelectedItem;
				if (task.CallbackTitle != "")
				{
					// The service call is only queued at DataBind priority, so the frame's Source
					// below is set before the call runs; the frame is sent to a URI named after
					// the callback service.
					this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.DataBind, new Action(() =>
						{
							// The callback receives two parameters: the stored callback arguments,
							// then the task's file names.
							CoreServices.GetPluginResult(task.CallbackServiceName, new ServiceArg() { FunctionName = task.CallbackFunctionName, Parameters = new[] { task.CallbackArgs, task.FileNames } });
						}));
					var frame = FirstFloor.ModernUI.Windows.Navigation.NavigationHelper.FindFrame(null, this);
					frame.Source = new Uri(task.CallbackServiceName, UriKind.RelativeOrAbsolute);
				}
			}
		}

		private void btnShowInfo_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			if (LstDownloadTasks.SelectedItem != null)
			{
				var task = (FinishedTask)LstDownloadTasks.SelectedItem;
				if (task.RomID != "")
				{
					this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.DataBind, new Action(() =>
						{
							CoreServices.GetPluginResult("RomDownload", new ServiceArg() { FunctionName = "ShowRomInfo", Parameters = new[] { task.RomID } });
						}));
					var frame = FirstFloor.ModernUI.Windows.Navigation.NavigationHelper.FindFrame(null, this);
					// RomDownload shows the ROM's info, so the frame goes to that plug-in.
					frame.Source = new Uri("RomDownload", UriKind.RelativeOrAbsolute);
				}
			}
		}

		private void btnOpenDownloadDir_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			// Explorer opens on the configured download folder; if none is set, the empty default
			// is passed as its argument.
			System.Diagnostics.Process.Start("explorer", ConfigurationManager.GetPluginConfiguration("DownloadConfig", "DownloadFolder", "DownPath", ""));
		}

		#endregion
	}
}
