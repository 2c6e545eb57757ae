// Stand-in for the Modern UI for WPF library (FirstFloor.ModernUI): the application's appearance.
using System;
using System.Windows;
using System.Windows.Media;

namespace FirstFloor.ModernUI.Presentation
{
    public enum FontSize
    {
        Large,
        Small
    }

    /// <summary>
    /// The theme, accent colour and font size of the whole application.
    /// </summary>
    public class AppearanceManager
    {
        private static readonly AppearanceManager current = new AppearanceManager();

        private ResourceDictionary theme;

        public static AppearanceManager Current
        {
            get { return current; }
        }

        public Uri ThemeSource
        {
            get { return theme == null ? null : theme.Source; }
            set
            {
                // Unlike Modern UI's AppearanceManager, this one raises no PropertyChanged when
                // the theme, accent colour or font size is set.
                ResourceDictionary next = new ResourceDictionary { Source = value };
                if (theme != null)
                {
                    Application.Current.Resources.MergedDictionaries.Remove(theme);
                }
                Application.Current.Resources.MergedDictionaries.Add(next);
                theme = next;
            }
        }

        public Color AccentColor
        {
            get { return (Color)Application.Current.Resources["AccentColor"]; }
            set
            {
                Application.Current.Resources["AccentColor"] = value;
                Application.Current.Resources["Accent"] = new SolidColorBrush(value);
            }
        }

        public FontSize FontSize
        {
            get { return Application.Current.Resources["DefaultFontSize"] as double? == 11D ? FontSize.Small : FontSize.Large; }
            set { Application.Current.Resources["DefaultFontSize"] = value == FontSize.Small ? 11D : 13D; }
        }
    }
}
