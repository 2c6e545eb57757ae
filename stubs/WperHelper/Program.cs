// Stand-in for the host program (WperHelper.exe) that loads the plug-ins, which is not part of
// this project. It is the start of every plug-in and does the host's part and no more.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using FirstFloor.ModernUI.Windows.Controls;
using log4net;
using log4net.Appender;
using log4net.Config;
using log4net.Layout;
using WperHelper.Core.Interface;
using WperHelper.Core.Model;

namespace WperHelper
{
    public static class Program
    {
        [STAThread]
        public static void Main()
        {
            // The plug-ins read and write their data relative to the working directory.
            Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;
            PatternLayout layout = new PatternLayout("%date %-5level %logger - %message%newline");
            layout.ActivateOptions();
            FileAppender appender = new FileAppender { File = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "WperHelper.log"), Layout = layout };
            appender.ActivateOptions();
            BasicConfigurator.Configure(appender);
            new Application { ShutdownMode = ShutdownMode.OnMainWindowClose }.Run(new HostWindow());
        }
    }

    /// <summary>
    /// Creates every [PluginInfo] class of the assemblies beside the exe, starts it and shows it in
    /// a ModernFrame, one tab a plug-in, grouped by GroupDisplayName; ends them all on close.
    /// </summary>
    public class HostWindow : ModernWindow
    {
        private readonly List<IPlugin> plugins = new List<IPlugin>();

        public HostWindow()
        {
            Title = "WperHelper";
            Width = 1000;
            Height = 700;
            HostCore core = new HostCore();
            HostConfiguration configuration = new HostConfiguration(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "WperHelper.config.xml"));
            TabControl groups = new TabControl();
            foreach (var group in FindPlugins().GroupBy(p => p.Info.GroupDisplayName).OrderBy(g => g.Min(p => p.Info.GroupIndex)))
            {
                TabControl pages = new TabControl();
                foreach (var found in group.OrderBy(p => p.Info.DisplayIndex))
                {
                    IPlugin plugin = (IPlugin)Activator.CreateInstance(found.Type);
                    plugin.CoreServices = core;
                    plugin.ConfigurationManager = configuration;
                    plugin.Logger = LogManager.GetLogger(found.Type);
                    core.Plugins[found.Info.Name] = plugin;
                    plugins.Add(plugin);
                    ModernFrame frame = new ModernFrame { Content = plugin };
                    frame.ContentLoader = new HostContentLoader(core, frame.ContentLoader, frame);
                    pages.Items.Add(new TabItem { Header = found.Info.DisplayName, Content = frame });
                }
                groups.Items.Add(new TabItem { Header = group.Key, Content = pages });
            }
            Content = groups;
            foreach (IPlugin plugin in plugins)
            {
                plugin.Start();
            }
            Closed += (sender, e) => plugins.ForEach(plugin => plugin.End());
        }

        private static IEnumerable<FoundPlugin> FindPlugins()
        {
            foreach (string file in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory, "*.dll"))
            {
                foreach (Type type in Assembly.LoadFrom(file).GetExportedTypes())
                {
                    PluginInfoAttribute info = type.GetCustomAttribute<PluginInfoAttribute>();
                    if (info != null && typeof(IPlugin).IsAssignableFrom(type))
                    {
                        yield return new FoundPlugin { Type = type, Info = info };
                    }
                }
            }
        }

        private class FoundPlugin
        {
            public Type Type;

            public PluginInfoAttribute Info;
        }
    }

    /// <summary>
    /// A Uri that names a loaded plug-in brings that plug-in's tab and its group's tab to the front
    /// and leaves the frame as it is; other Uris load as Modern UI loads them.
    /// </summary>
    public class HostContentLoader : IContentLoader
    {
        private readonly HostCore core;
        private readonly IContentLoader next;
        private readonly ModernFrame frame;

        public HostContentLoader(HostCore core, IContentLoader next, ModernFrame frame)
        {
            this.core = core;
            this.next = next;
            this.frame = frame;
        }

        public object LoadContent(Uri uri)
        {
            IPlugin plugin;
            if (uri.IsAbsoluteUri || !core.Plugins.TryGetValue(uri.OriginalString.TrimStart('/'), out plugin))
            {
                return next.LoadContent(uri);
            }
            for (DependencyObject item = (DependencyObject)plugin; item != null; item = LogicalTreeHelper.GetParent(item))
            {
                TabItem tab = item as TabItem;
                if (tab != null)
                {
                    tab.IsSelected = true;
                }
            }
            return frame.Content;
        }
    }
}
