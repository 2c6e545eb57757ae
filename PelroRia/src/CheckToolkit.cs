/*
 * Lists files and computes each one's size, CRC32, MD5 and SHA1 on a background thread. Paths come
 * from the open dialog or a file drop. Selecting a path runs CopyBase and fills the text boxes.
 * The export button runs ExportReport over every listed path and writes one combined report to the
 * chosen file. Both jobs share one BackgroundWorker, so each is attached to DoWork just before
 * RunWorkerAsync and detached when it ends. FilePath and progressValue carry a selection's state
 * into CopyBase, and worker code sets the progress bar and text boxes through the Dispatcher.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Microsoft.Win32;
using PelroRia.CheckClass;
using WperHelper.Core.Interface;
using WperHelper.Core.Model;

namespace PelroRia
{
    [PluginInfo(GroupDisplayName = "Fabrikam工具",
        GroupName = "PelroRia",
        GroupIndex = 5,
        DisplayName = "档案校验",
        Name = "CheckToolkit",
        DisplayIndex = 1,
        MainVersion = 1,
        SubVersion = 0,
        BuildNumber = 0,
        IsDefault = false,
        Memo = "档案校验",
        Type = PluginType.Widget)]
    public partial class CheckToolkit : UserControl, IPlugin
    {
        /// <summary>
        /// One worker serves both jobs; work_RunWorkerCompleted, hooked once in the constructor,
        /// runs after either of them.
        /// </summary>
        private BackgroundWorker m_Worker = new BackgroundWorker();
        /// <summary>
        /// Set on the UI thread just before CopyBase starts and read by CopyBase on the worker
        /// thread.
        /// </summary>
        private string FilePath;
        private int progressValue;

        public CheckToolkit()
        {
            m_Worker.WorkerReportsProgress = true;
            m_Worker.RunWorkerCompleted += work_RunWorkerCompleted;
            InitializeComponent();
        }

        #region IPlugin 成员

        public ICore CoreServices { get; set; }

        public IConfigurationManager ConfigurationManager { get; set; }

        public log4net.ILog Logger { get; set; }


        public void Start()
        {

        }

        public void End()
        {

        }

        #endregion

        #region 拖拽与点击事件

        private void grid_Drop(object sender, DragEventArgs e)
        {
            // Effects starts as None so that any data other than a file drop is refused; a file
            // drop enables export and allows every effect.
            e.Effects = DragDropEffects.None;
            if (!e.Data.GetDataPresent(DataFormats.FileDrop))
                return;
            btn_out.IsEnabled = true;
            e.Effects = DragDropEffects.All;
        }

        private void grid_DragDrop(object sender, DragEventArgs e)
        {
            // FileDrop data is an array of paths, and each path becomes its own list row, so
            // dropping three files adds three rows, repeated paths included.
            int length = ((Array)e.Data.GetData(DataFormats.FileDrop)).Length;
            for (int i = 0; i < length; i++)
            {
                list_file.Items.Add(((Array)e.Data.GetData(DataFormats.FileDrop)).GetValue(i));
            }
        }

        private void btn_borwser_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog dialog = new OpenFileDialog {Filter = "档案|*.*", Multiselect = true};
            bool? nullable = dialog.ShowDialog();
            // Value is false when the dialog is cancelled, and nothing is added then.
            if (!nullable.Value)
            {
                return;
            }
            foreach (string fileName in dialog.FileNames)
            {
                list_file.Items.Add(fileName);
            }
        }

        private void Btn_out_OnClick(object sender, RoutedEventArgs e)
        {
            SaveFileDialog dialog = new SaveFileDialog {AddExtension = true};
            dialog.Title = "档案校验报告";
            dialog.Filter = "Excel文档(*.xlsx)|*.xlsx";
            dialog.DefaultExt = "*.xlsx";
            bool? nullable = dialog.ShowDialog();
            if (!nullable.Value)
            {
                return;
            }
            // The worker sets Value to the number of finished files, so 5 files give Maximum 5,
            // and the bar reaches 100% on the fifth.
            pb_show.Maximum = list_file.Items.Count;
            pb_show.Value = 0;
            // While the export runs, the button text comes from a numbered Runtime2.StringTable
            // entry; ResetAfterExport sets another entry back.
            btn_out.Content = Runtime2.StringTable.Get(808);
            // The list and buttons, clear included, stay disabled while the worker reads the list
            // items. They are restored by ResetAfterExport and work_RunWorkerCompleted.
            btn_out.IsEnabled = false;
            list_file.IsEnabled = false;
            btn_borwser.IsEnabled = false;
            btn_null.IsEnabled = false;
            // ExportReport is attached only for this run, so that a later selection starts
            // CopyBase alone.
            m_Worker.DoWork += ExportReport;
            // The chosen report path is passed as the worker argument and read back as e.Argument
            // in ExportReport.
            m_Worker.RunWorkerAsync(dialog.FileName);
        }

        private void Btn_null_OnClick(object sender, RoutedEventArgs e)
        {
            // Export stays off until a file drop or a finished job turns it on again.
            btn_out.IsEnabled = false;
            list_file.Items.Clear();
            ClearShowText();
        }

        #endregion

        #region 计算线程

        private void ExportReport(object sender, DoWorkEventArgs e)
        {
            StringBuilder reportText = new StringBuilder();
            // The list is disabled during the export, so the count read on each pass cannot change
            // partway through.
            for (int i = 0; i < list_file.Items.Count; i++)
            {
                string filePath = null;
                // Invoke waits for the UI thread, so filePath is set, and i is still current,
                // before the file is opened below.
                this.Dispatcher.Invoke(new Action(() => { filePath = list_file.Items[i].ToString(); }), DispatcherPriority.Send);
                // Each file's block is built from numbered StringTable entries; the format entries
                // take, in turn, the file name, length, CRC32, MD5 and SHA1.
                reportText.Append(Runtime2.StringTable.Get(308));
                reportText.Append(Runtime2.StringTable.Get(364));
                this.Dispatcher.Invoke(new Action(() =>
                {
                    reportText.Append(string.Format(Runtime2.StringTable.Get(1030), Path.GetFileName(filePath)));
                }));
                //实例计算类
                CRC32 crc32 = new CRC32();
                uint hash;
                // Each file is read three times: here for its length and CRC32, then by HashFile
                // once for MD5 and once for SHA1.
                using (FileStream fs = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read, 8192))
                {
                    //计算获取文件CRC32值
                    hash = crc32.GetCrc32(fs);
                    // Length does not depend on the read position, which GetCrc32 moves and then
                    // resets.
                    reportText.Append(string.Format(Runtime2.StringTable.Get(506), fs.Length));
                    reportText.Append(string.Format(Runtime2.StringTable.Get(542), hash));
                    fs.Close();
                }
                reportText.Append(string.Format(Runtime2.StringTable.Get(578), Hash.HashFile(filePath, "MD5")));
                reportText.Append(string.Format(Runtime2.StringTable.Get(614), Hash.HashFile(filePath, "SHA1")));
                reportText.Append(Runtime2.StringTable.Get(654));
                reportText.Append(Runtime2.StringTable.Get(674));
                reportText.Append(Runtime2.StringTable.Get(698));
                // i + 1 counts the files finished so far; with four files the bar reads 25% after
                // the first.
                this.Dispatcher.Invoke(new Action(() => { pb_show.Value = i + 1; }));
            }

            // Append is false, so any existing file at the chosen path is replaced by the whole
            // report text.
            using (StreamWriter writer = new StreamWriter(e.Argument.ToString(), false))
            {
                writer.Write(reportText.ToString());
                writer.Close();
            }

            // BeginInvoke queues the reset without waiting, and the handler is then removed from
            // the shared worker.
            this.Dispatcher.BeginInvoke(new Action(ResetAfterExport));
            m_Worker.DoWork -= ExportReport;
        }

        private void ResetAfterExport()
        {
            // Restores the idle text and buttons and empties the list and text boxes, so the next
            // export starts from a fresh list.
            btn_out.Content = Runtime2.StringTable.Get(928);
            btn_out.IsEnabled = true;
            btn_borwser.IsEnabled = true;
            btn_null.IsEnabled = true;
            list_file.Items.Clear();
            ClearShowText();
        }

        /// <summary>
        /// Runs on the UI thread after either job. It clears FilePath and the progress counter so
        /// the next selection starts from 0, and detaches both jobs, so a job that threw does not
        /// run again on the next selection. A job that threw is shown and the buttons come back.
        /// </summary>
        private void work_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            list_file.IsEnabled = true;
            FilePath = null;
            progressValue = 0;
            m_Worker.DoWork -= ExportReport;
            m_Worker.DoWork -= CopyBase;
            if (e.Error != null)
            {
                btn_out.Content = Runtime2.StringTable.Get(928);
                btn_out.IsEnabled = btn_null.IsEnabled = btn_borwser.IsEnabled = true;
                MessageBox.Show(e.Error.Message);
            }
        }

        #endregion

        #region 拷贝计算

        /// <summary>
        /// Runs on the worker thread for FilePath. It makes one pass for the length and CRC32, then
        /// separate HashFile passes for MD5 and SHA1, and then a single UI update with all four
        /// values.
        /// </summary>
        private void CopyBase(object sender, DoWorkEventArgs e)
        {
            string crc;
            string fileSize;
            using (FileStream fs = new FileStream(FilePath, FileMode.Open, FileAccess.Read, FileShare.Read, 8192))
            {
                CRC32 crc32 = new CRC32();
                uint hash = crc32.GetCrc32(fs);
                fileSize = string.Format("{0} Byte", fs.Length);
                // Each post-increment writes the old counter value, so the four updates set 0, 1,
                // 2 and 3; with Maximum 3, the last one shows 100%.
                this.Dispatcher.Invoke(new Action(() => { pb_show.Value = progressValue++; }));
                // The CRC32 text uses a StringTable format, while the size uses the fixed "{0}
                // Byte" pattern, so 1024 bytes shows as "1024 Byte".
                crc = string.Format(Runtime2.StringTable.Get(726), hash);
                this.Dispatcher.Invoke(new Action(() => { pb_show.Value = progressValue++; }));
                fs.Close();
            }
            var md5 = Hash.HashFile(FilePath, "MD5");
            this.Dispatcher.Invoke(new Action(() => { pb_show.Value = progressValue++; }));
            var sha1 = Hash.HashFile(FilePath, "SHA1");
            this.Dispatcher.Invoke(new Action(() => { pb_show.Value = progressValue++; }));
            // All results and the controls are applied together at Send priority; when the job
            // throws, this block is skipped and work_RunWorkerCompleted restores the controls
            // instead.
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                txt_CRC32.Text = crc;
                txt_FileSize.Text = fileSize;
                txt_MD5.Text = md5;
                txt_SHA1.Text = sha1;
                list_file.IsEnabled = true;
                btn_out.IsEnabled = true;
                btn_null.IsEnabled = true;
                btn_borwser.IsEnabled = true;
            }), DispatcherPriority.Send);
            m_Worker.DoWork -= CopyBase;
        }

        #endregion

        #region 界面改变

        private void list_file_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectedIndex is -1 when nothing is selected, as after the list is cleared, and no
            // job starts then.
            if (list_file.SelectedIndex == -1)
                return;
            ClearShowText();
            txt_FileName.Text = list_file.SelectedItem.ToString();
            pb_show.Value = 0;
            // Maximum 3 matches the counter values 0 to 3 that CopyBase writes.
            pb_show.Maximum = 3;
            // Locking the list and buttons prevents a second RunWorkerAsync while the worker is
            // busy, which BackgroundWorker rejects with an exception.
            list_file.IsEnabled = false;
            btn_out.IsEnabled = false;
            btn_null.IsEnabled = false;
            btn_borwser.IsEnabled = false;
            FilePath = list_file.SelectedItem.ToString();
            m_Worker.DoWork += CopyBase;
            m_Worker.RunWorkerAsync();
        }

        private void pb_show_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // The percentage is NewValue divided by Maximum, truncated to an integer; with Maximum
            // 3, a value of 2 shows 66%.
            txt_pshow.Text = string.Format("{0}%", (int) (e.NewValue / pb_show.Maximum * 100));
        }

        #endregion

        #region 清除文本属性值

        private void ClearShowText()
        {
            // Also clears the percentage text, which the next progress change fills in again.
            txt_FileName.Text = "";
            txt_SHA1.Text = "";
            txt_MD5.Text = "";
            txt_FileSize.Text = "";
            txt_CRC32.Text = "";
            txt_pshow.Text = "";
        }

        #endregion

    }
}
