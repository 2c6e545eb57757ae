// Stand-in for the Modern UI for WPF library (FirstFloor.ModernUI): frame navigation.
using System;
using System.Windows;
using System.Windows.Media;
using FirstFloor.ModernUI.Windows.Controls;

namespace FirstFloor.ModernUI.Windows.Navigation
{
    /// <summary>
    /// Content that a ModernFrame tells of navigation.
    /// </summary>
    public interface IContent
    {
        void OnFragmentNavigation(FragmentNavigationEventArgs e);

        void OnNavigatedFrom(NavigationEventArgs e);

        void OnNavigatedTo(NavigationEventArgs e);

        void OnNavigatingFrom(NavigatingCancelEventArgs e);
    }

    public class FragmentNavigationEventArgs : EventArgs
    {
        public string Fragment { get; set; }
    }

    public class NavigationEventArgs : EventArgs
    {
        public Uri Source { get; set; }
    }

    public class NavigatingCancelEventArgs : NavigationEventArgs
    {
    }

    public static class NavigationHelper
    {
        /// <summary>
        /// The nearest ModernFrame above context.
        /// </summary>
        public static ModernFrame FindFrame(string name, FrameworkElement context)
        {
            // Here name is ignored and the nearest frame is always returned, while Modern UI
            // chooses by name, such as "_top", "_parent" or a named frame.
            DependencyObject current = context;
            while (current != null)
            {
                current = VisualTreeHelper.GetParent(current) ?? LogicalTreeHelper.GetParent(current);
                ModernFrame frame = current as ModernFrame;
                if (frame != null)
                {
                    return frame;
                }
            }
            return null;
        }
    }
}
