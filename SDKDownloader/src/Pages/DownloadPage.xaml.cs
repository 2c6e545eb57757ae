/*
 * Picks which download view replaces this control's content, using a static string set before
 * construction, so one value applies to every later instance. The click handlers change which
 * options can be used.
 */
using System.Windows;
using System.Windows.Controls;

namespace SDKDownloader.Pages
{
    /// <summary>
    /// DownloadPage
    /// </summary>
    public partial class DownloadPage : UserControl
    {
        private static string _pamars;

        /// <summary>
        /// Set this before constructing the control; the constructor reads it only once, so later
        /// changes do not switch the view.
        /// </summary>
        public static string pamars
        {
            get { return _pamars; }
            set { _pamars = value; }
        }

        public DownloadPage()
        {
            InitializeComponent();
            if (!string.IsNullOrEmpty(pamars))
            {
                GoToPage();
            }
        }

        private void GoToPage()
        {
            string page = pamars;
            if (page == null)
            {
                return;
            }

            // Checks run in order and the first match wins; with no match, the XAML content stays.
            if (page == "")
            {
                Content = new DownloadSDK7();
            }
            else if (page == "")
            {
                Content = new DownloadSDK8();
            }
            else if (page == "")
            {
                Content = new DownLoadDotNet("");
            }
            else if (page == "")
            {
                Content = new DownLoadDotNet("");
            }
        }

        private void RadioButton_NET_Click(object sender, RoutedEventArgs e)
        {
            // IsChecked.Value throws if the button's state is null.
            rb_sdk8.IsEnabled = !rb_dotnet_4_0.IsChecked.Value;
        }

        private void RadioButton_Click(object sender, RoutedEventArgs e)
        {
            // Disables this control and all its children.
            IsEnabled = false;
        }
    }
}
