/*
 * Stores the first command-line argument at startup in a static property for the main window to
 * read; further arguments are ignored.
 */
using System.Windows;
using System.Windows.Threading;
using FirstFloor.ModernUI.Presentation;
using FirstFloor.ModernUI.Windows.Controls;
using FirstFloor.ModernUI.Windows;

namespace SDKDownloader {
    /// <summary>
    /// App
    /// </summary>
    public partial class App : Application {
        /// <summary>
        /// Stays null when the app starts without arguments.
        /// </summary>
        public static string pamars { get; set; }

        protected override void OnStartup(StartupEventArgs e)
        {
            if (e.Args.Length>0)
            {
                App.pamars=e.Args[0];
            }
        }
    }
}
