/*
 * Lets the user pick a device and connect to it, switching LayoutRoot between pending, progress
 * and error visual states. The connect button starts a BackgroundWorker. It first kills running
 * processes whose lowercased name matches one table string. It then starts a bundled helper chosen
 * by the bitness of Windows and waits up to a minute for it, and finally connects the selected
 * device through the static UnityHandler.device. On success the device passed to the constructor,
 * if any, reloads its info and the window closes; on failure the button is re-enabled and the
 * exception message is shown.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Diagnostics;

namespace WPerAssistant
{
	public partial class ConnectWindow : Window
	{
		bool isPending = true;
		WPerAssistant.ViewsModel.DeviceViewModel _deviceData = new WPerAssistant.ViewsModel.DeviceViewModel();
		UnityHandler _unityHandler = new UnityHandler();
        /// <summary>
        /// Device given to the constructor; it stays null only when null was passed, and the
        /// success path then skips LoadInfo.
        /// </summary>
        private DeviceInfo device;
        System.ComponentModel.BackgroundWorker worker = new System.ComponentModel.BackgroundWorker();

        #region Properties
        private bool IsPending
        {
            get 
            { 
              return this.isPending; 
            }

            set
            {
                // Only a change of value plays a storyboard, so assigning the current value again
                // does nothing.
                if (value != this.isPending)
                {
                    this.isPending = value;

                    if (this.isPending) {
                        // BeginInvoke queues the state change on the UI thread instead of running
                        // it inline, so the setter returns without waiting for it.
                        LayoutRoot.Dispatcher.BeginInvoke((Action)delegate {
                            VisualStateManager.GoToElementState(LayoutRoot, "showDialogContainerStoryboard", true);
                        });
                    } else {
                        LayoutRoot.Dispatcher.BeginInvoke((Action)delegate {
                            VisualStateManager.GoToElementState(LayoutRoot, "hideDialogContainerStoryboard", true);
                        });
                    }
                }
            }
        }
        #endregion

		public ConnectWindow(DeviceInfo uc)
		{
            #region Init Data Context & Default Setting

            if (uc!=null) device = uc;
			this.InitializeComponent();

            // The backing field starts true, so this assignment counts as a change and plays
            // hideDialogContainerStoryboard once at startup.
            IsPending=false;
            DataContext = _deviceData;
            this.Topmost = true;
            this.Loaded += new RoutedEventHandler(ConnectWindow_Loaded);

            #endregion
		}

        #region Event Handlers

        /// <summary>
        /// Window Loaded Event
        /// </summary>
        private void ConnectWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Device data is loaded again while no device is selected. Setting SelectedIndex to 0
            // then picks the first entry, if there is one.
            if (cb_devices.SelectedItem == null)
            {
                this._deviceData.LoadDeviceData();
                cb_devices.SelectedIndex = 0;
            }
        }//eof

        /// <summary>
        /// Window drag move
        /// </summary>
        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
                this.DragMove();
        }//eof

        /// <summary>
        /// Toggle pending state
        /// </summary>
        private void button_Click(object sender, RoutedEventArgs e)
        {
          this.IsPending = !this.IsPending;
        }//eof 

        /// <summary>
        /// Set state
        /// </summary>
        /// <param name="stateName"></param>
        /// <param name="useTransition"></param>
        private void GoToState(string stateName, bool useTransition)
        {
            // Pending is cleared first, then the requested state is entered; both run later on the
            // UI thread, so worker code can call this too.
            Dispatcher.BeginInvoke((Action)delegate
            {
                this.IsPending = false;
                VisualStateManager.GoToElementState(LayoutRoot, stateName, useTransition);
            });
        }//eof

        private void download_Click(object sender, RoutedEventArgs e)
        {
            GoToState(ProtectedStrings.StringTable.Get(180), true);
         }//eof

        /// <summary>
        /// Connection Button
        /// </summary>
        private void btn_conn_Click(object sender, RoutedEventArgs e)
        {
            GoToState(ProtectedStrings.StringTable.Get(210), true);

            // Disabled so a second click can't call RunWorkerAsync on a busy worker; the error
            // path turns it back on.
            this.btn_conn.IsEnabled = false;

            // Detaching before attaching keeps exactly one worker_DoWork subscription however many
            // times the button is clicked.
            worker.DoWork -= new System.ComponentModel.DoWorkEventHandler(worker_DoWork);
            worker.DoWork += new System.ComponentModel.DoWorkEventHandler(worker_DoWork);
            // The selected item becomes e.Argument, which worker_DoWork casts to Devices.
            worker.RunWorkerAsync(cb_devices.SelectedItem);
        }//eof

        /// <summary>
        /// Close Button
        /// </summary>
        private void btn_close_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }//eof

        #region BackgroundWorker
        /// <summary>
        /// Runs on the worker thread, so every control access goes through the Dispatcher. The
        /// order matters: the leftover helper is stopped first, the bundled helper runs to
        /// completion, and only then is the connection attempted. A failure of any step shows the
        /// error state.
        /// </summary>
        private void worker_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            try
            {
                this.windowsClear();
                this.runHelperProcess();

                // A null selection or an item that isn't Devices makes this throw, so the catch
                // shows the error state instead of connecting.
                UnityHandler.device = (e.Argument as WPerAssistant.ViewsModel.Devices).Device;
                UnityHandler.device.Connect();

                // Invoke blocks the worker until the delegate has run, and Send priority puts it
                // ahead of other queued UI work.
                this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Send, (Action)delegate
                {
                    if (device != null)
                        device.LoadInfo();
                    this.Close();
                });
            }
            catch (Exception ex)
            {
                // The exception is captured by the delegate so its message can be shown on the UI
                // thread.
                this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Send, (Action)delegate
                {
                    this.btn_conn.IsEnabled = true;
                    GoToState(ProtectedStrings.StringTable.Get(240), true);
                    this.txt_errorMessage.Text = ex.Message;
                });
            }

            this.worker.Dispose();
        }
        #endregion

        private void runHelperProcess()
        {
            Process process;
            string file;

            // This depends on the bitness of the operating system, not of this process.
            if (Environment.Is64BitOperatingSystem)
            {
                this.Dispatcher.Invoke((Action)delegate
                {
                    this.txt_connstatus.Text = ProtectedStrings.StringTable.Get(270);
                });
                // The helper path is the application base directory joined to a table string by
                // plain concatenation.
                file = System.AppDomain.CurrentDomain.BaseDirectory + ProtectedStrings.StringTable.Get(300);
            }
            else
            {
                this.Dispatcher.Invoke((Action)delegate
                {
                    this.txt_connstatus.Text = ProtectedStrings.StringTable.Get(6634);
                });
                file = System.AppDomain.CurrentDomain.BaseDirectory + ProtectedStrings.StringTable.Get(6360);
            }

            process = new Process();
            // With UseShellExecute false the file is started directly as an executable, and
            // CreateNoWindow keeps it from opening a console window.
            process.StartInfo.UseShellExecute = false;
            process.StartInfo.FileName = file;
            process.StartInfo.CreateNoWindow = true;
            process.Start();

            // Blocks the worker thread until the helper exits, for one minute at most; a helper
            // still running then shows the error state.
            process.WaitForExit(60000);

            // A helper still running after the wait is left running. Only the timeout state and
            // message are shown. Nothing is thrown, so worker_DoWork goes on to Connect.
            if (!process.HasExited)
            {
                this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Send, (Action)delegate
                {
                    GoToState(ProtectedStrings.StringTable.Get(6678), true);
                    this.txt_errorMessage.Text = ProtectedStrings.StringTable.Get(6708);
                });
            }
        }

        private void windowsClear()
        {
            Process process;
            Process[] explorers;

            //清理exe进程
            explorers = Process.GetProcesses();
            for (int i = 0; i < explorers.Length; i++)
            {
                process = explorers[i];
                // ProcessName has no extension and is lowercased before comparing. Every matching
                // process is killed, not only the first.
                if (process.ProcessName.ToLower() == ProtectedStrings.StringTable.Get(350))
                {
                    // If this throws, for example when access to the process is denied,
                    // worker_DoWork jumps to its error state before the helper is started.
                    process.Kill();
                }
            }
        }
        #endregion
	}
}
