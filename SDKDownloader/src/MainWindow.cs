/*
 * Prepares the main window before its XAML content is built: it hides the loading panel, sets the
 * starting size, applies the light Modern UI theme, accent color and large font, and passes any
 * startup argument on to the download page.
 */
using System.Windows;
using SDKDownloader.Pages;
using FirstFloor.ModernUI.Windows.Navigation;
using FirstFloor.ModernUI.Presentation;
using FirstFloor.ModernUI.Windows.Controls;

namespace SDKDownloader {
    using System;
    
    /// <summary>
    /// MainWindow
    /// </summary>
    public partial class MainWindow : ModernWindow {

        public MainWindow() {

            LoadingPanelVisable = Visibility.Collapsed;
            this.Width = 0;
            this.Height = 130;

            AppearanceManager.Current.ThemeSource = new Uri("/FirstFloor.ModernUI;component/Assets/ModernUI.Light.xaml", UriKind.Relative);
            AppearanceManager.Current.AccentColor = System.Windows.Media.Color.FromRgb(27, 161, 226);
            AppearanceManager.Current.FontSize = FirstFloor.ModernUI.Presentation.FontSize.Large;
            // An empty or missing argument leaves DownloadPage.pamars unchanged.
            if (!string.IsNullOrEmpty(App.pamars))
            {
                SDKDownloader.Pages.DownloadPage.pamars = App.pamars;
            }

            InitializeComponent();
        }

    }
}
