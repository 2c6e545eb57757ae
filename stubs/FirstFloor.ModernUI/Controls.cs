// Stand-in for the Modern UI for WPF library (FirstFloor.ModernUI), which no registry serves here:
// the controls the parts use, built on the plain WPF controls.
using System;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using FirstFloor.ModernUI.Windows.Navigation;

[assembly: XmlnsDefinition("http://firstfloorsoftware.com/ModernUI", "FirstFloor.ModernUI.Windows.Controls")]

namespace FirstFloor.ModernUI.Windows.Controls
{
    /// <summary>
    /// A TextBlock that shows BBCode text without its tags.
    /// </summary>
    public class BBCodeBlock : TextBlock
    {
        private static readonly Regex Tags = new Regex(@"\[/?(b|i|u|color|url|size)(=[^\]]*)?\]", RegexOptions.IgnoreCase);

        private string bbCode;

        public string BBCode
        {
            get { return bbCode; }
            set
            {
                bbCode = value;
                Text = value == null ? null : Tags.Replace(value, "");
            }
        }
    }

    public class ModernButton : Button
    {
    }

    public class ModernWindow : Window
    {
        public Visibility LoadingPanelVisable { get; set; }
    }

    public static class ModernDialog
    {
        /// <summary>
        /// True when the user answers OK or Yes.
        /// </summary>
        public static bool? ShowMessage(string text, string title, MessageBoxButton button)
        {
            MessageBoxResult result = MessageBox.Show(text, title, button);
            return result == MessageBoxResult.OK || result == MessageBoxResult.Yes;
        }
    }

    /// <summary>
    /// Loads a content Uri.
    /// </summary>
    public interface IContentLoader
    {
        object LoadContent(Uri uri);
    }

    /// <summary>
    /// Loads the XAML component a Uri names.
    /// </summary>
    public class DefaultContentLoader : IContentLoader
    {
        public object LoadContent(Uri uri)
        {
            return Application.LoadComponent(uri);
        }
    }

    /// <summary>
    /// Shows the content its Source names; a fragment goes to the current content.
    /// </summary>
    public class ModernFrame : ContentControl
    {
        private Uri source;

        public ModernFrame()
        {
            ContentLoader = new DefaultContentLoader();
        }

        public IContentLoader ContentLoader { get; set; }

        public Uri Source
        {
            get { return source; }
            set
            {
                string text = value.OriginalString;
                int index = text.IndexOf('#');
                IContent current = Content as IContent;
                if (index == 0)
                {
                    if (current != null)
                    {
                        current.OnFragmentNavigation(new FragmentNavigationEventArgs { Fragment = text.Substring(1) });
                    }
                    return;
                }
                source = value;
                Uri page = index > 0 ? new Uri(text.Substring(0, index), UriKind.RelativeOrAbsolute) : value;
                object content;
                try
                {
                    content = ContentLoader.LoadContent(page);
                }
                catch (Exception e)
                {
                    content = e.Message;
                }
                if (current != null)
                {
                    current.OnNavigatedFrom(new NavigationEventArgs { Source = value });
                }
                Content = content;
                IContent next = content as IContent;
                if (next != null)
                {
                    next.OnNavigatedTo(new NavigationEventArgs { Source = value });
                    if (index > 0)
                    {
                        next.OnFragmentNavigation(new FragmentNavigationEventArgs { Fragment = text.Substring(index + 1) });
                    }
                }
            }
        }
    }
}
