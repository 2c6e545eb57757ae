/*
 * A settings panel plugin that shows and edits three folder paths and one checkbox, all stored
 * under plugin group "WPerAssistant", section "Setting". Start calls Init, which reads each value
 * on the UI thread. If a value is not stored, Init uses a default folder under the application
 * base directory. Each folder button opens a folder dialog, makes sure the chosen path ends in a
 * backslash, shows it and saves it right away. The checkbox turns the copy-folder text box and
 * button on or off and saves its state as a string.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using WperHelper.Core.Interface;
using System.Windows.Forms;
using WperHelper.Core.Model;
using log4net;


namespace WPerAssistant
{
    [PluginInfo(GroupName = "WPerAssistant", GroupDisplayName = "威智助手",
                GroupIndex = 3, DisplayIndex = 1,
                    DisplayName = "应用助手设置", Name = "WPerAssistantSetting",
                    IsDefault = false, Memo = "WP 应用游戏管理类别组元",
                    Type = PluginType.Config, MainVersion = 1, SubVersion = 0,
                    BuildNumber = 0)]
    public partial class WPerAssistantSetting : System.Windows.Controls.UserControl, IPlugin
    {
        #region Private

        /// <summary>
        /// These fields back the IPlugin properties. The host fills them in. This class never sets
        /// them itself.
        /// </summary>
        private ICore _coreServices;
        private IConfigurationManager _configurationManager;
        private ILog _logger;
        #endregion

        #region Public

        #endregion

        #region Constructs

        public WPerAssistantSetting()
        {
            InitializeComponent();
        }

        #endregion

        #region IPlugin Members

        public ICore CoreServices
        {
            get { return _coreServices; }
            set { _coreServices = value; }
        }
        public IConfigurationManager ConfigurationManager
        {
            get { return _configurationManager; }
            set { _configurationManager = value; }
        }
        public ILog Logger
        {
            get { return _logger; }
            set { _logger = value; }
        }

        /// <summary>
        /// ConfigurationManager must be set before Start is called, because Init uses it with no
        /// null check.
        /// </summary>
        public void Start()
        {
            Init();
        }
        public void End()
        {
        }
        #endregion

        #region Init

        private void Init()
        {
            // Invoke runs the body synchronously on the control's own thread. This keeps the UI
            // changes valid even if Start is called from a worker thread.
            this.Dispatcher.Invoke(new Action(() =>
            {
                // The last argument is the default value passed to GetPluginConfiguration, built
                // by GetDefaultDirectory.
                txt_cachedir.Text = ConfigurationManager.GetPluginConfiguration<string>("WPerAssistant", "Setting", "CachedDir",
                                     GetDefaultDirectory("CachedDir"));

                //应用备份转移目录
                txt_Copydir.Text = ConfigurationManager.GetPluginConfiguration<string>("WPerAssistant", "Setting", "CopyDir",
                                      GetDefaultDirectory("CopyDir"));

                //是否直接选择备份转移目录
                cb_isselectdir.IsChecked = Convert.ToBoolean(ConfigurationManager.GetPluginConfiguration<string>(
                    "WPerAssistant", "Setting", "CopyDirMode", "false"));
                // When the checkbox is checked, the copy folder is chosen directly, so the fixed
                // path text and its button are turned off. chbCopyDir_Click applies the same rule
                // when the user clicks.
                txt_Copydir.IsEnabled = btn_copydir.IsEnabled = !cb_isselectdir.IsChecked.Value;

                //应用存档备份目录
                txt_backupdir.Text = ConfigurationManager.GetPluginConfiguration<string>("WPerAssistant", "Setting", "BackupDir",
                    GetDefaultDirectory("BackupDir"));
            }));
        }

        /// <summary>
        /// 获取默认目录
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        private string GetDefaultDirectory(string key)
        {
            // With a base directory of C:\App\, "CachedDir" gives C:\App\WperCached\ and
            // "BackupDir" gives C:\App\Wper\备份. Any other key returns just the base directory.
            switch (key)
            {
                case "CachedDir":
                    return string.Format(@"{0}WperCached\", System.AppDomain.CurrentDomain.BaseDirectory);
                case "CopyDir":
                    return string.Format(@"{0}Wper", System.AppDomain.CurrentDomain.BaseDirectory);
                case "BackupDir":
                    return string.Format(@"{0}Wper\备份", System.AppDomain.CurrentDomain.BaseDirectory);
                default:
                    return string.Format(@"{0}", System.AppDomain.CurrentDomain.BaseDirectory);
            }
        }

        #endregion
        #region Event

        /// <summary>
        /// 修改应用游戏缓存目录
        /// </summary>
        /// <param name="e"></param>
        /// <param name="o"></param>
        private void btn_cachedir_Click(object e, RoutedEventArgs o)
        {
            var dlg = new FolderBrowserDialog { Description = "请选择 WPer 应用游戏缓存目录", ShowNewFolderButton = true };
            // If the dialog is cancelled, the text box and the saved value stay unchanged.
            if (dlg.ShowDialog() != DialogResult.OK) return;
            // A chosen path of D:\Games becomes D:\Games\. A drive root such as D:\ already ends
            // in a backslash, so it is kept as is.
            txt_cachedir.Text = dlg.SelectedPath.EndsWith(@"\") ? dlg.SelectedPath : dlg.SelectedPath + @"\";
            // The value is saved as soon as it is chosen. There is no separate save step.
            ConfigurationManager.SetPluginConfiguration<string>("WPerAssistant", "Setting", "CachedDir", txt_cachedir.Text);
        }

        /// <summary>
        /// 修改应用游戏备份转移目录
        /// </summary>
        /// <param name="e"></param>
        /// <param name="o"></param>
        private void btn_copydir_Click(object e, RoutedEventArgs o)
        {
            var dlg = new FolderBrowserDialog { Description = "请选择 WPer 应用游戏备份转移目录", ShowNewFolderButton = true };
            if (dlg.ShowDialog() != DialogResult.OK) return;
            txt_Copydir.Text = dlg.SelectedPath.EndsWith(@"\") ? dlg.SelectedPath : dlg.SelectedPath + @"\";
            ConfigurationManager.SetPluginConfiguration<string>("WPerAssistant", "Setting", "CopyDir", txt_Copydir.Text);
        }

        /// <summary>
        /// Works the same way as the cache and copy handlers, but for the save-data backup folder.
        /// </summary>
        private void btn_backupdir_Click(object e, RoutedEventArgs o)
        {
            var dlg = new FolderBrowserDialog { Description = "请选择 WPer 应用存档备份目录", ShowNewFolderButton =true };
            if (dlg.ShowDialog() != DialogResult.OK) return;
            txt_backupdir.Text = dlg.SelectedPath.EndsWith(@"\") ? dlg.SelectedPath : dlg.SelectedPath + @"\";
            ConfigurationManager.SetPluginConfiguration<string>("WPerAssistant", "Setting", "BackupDir", txt_backupdir.Text);
        }


        /// <summary>
        /// 直接选择转移目录
        /// </summary>
        /// <param name="e"></param>
        /// <param name="o"></param>
        private void chbCopyDir_Click(object e, RoutedEventArgs o)
        {
            var txt = txt_Copydir;
            // Uses the same rule as Init so the controls always match the checkbox.
            txt.IsEnabled = btn_copydir.IsEnabled = !cb_isselectdir.IsChecked.Value;

            // bool.ToString() writes "True" or "False". Init reads this back with
            // Convert.ToBoolean, which accepts either case.
            ConfigurationManager.SetPluginConfiguration<string>("WPerAssistant", "Setting", "CopyDirMode", cb_isselectdir.IsChecked.Value.ToString());
        }

        #endregion
    }
}
