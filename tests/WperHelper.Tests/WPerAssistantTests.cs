/*
 * Tests the WPerAssistant view models and UnityHandler against files in a per-test temporary
 * folder. XAP packages are built as zip files holding a manifest and an icon. They are loaded
 * through XAPClassViewModel with an in-memory configuration whose cache folder lies inside the
 * temp folder, then read back through XAPInfoClassViewModel. Device tests set WPERHELPER_PHONE to
 * the "phone" subfolder before connecting the first device, and check installed apps there as
 * folders named by Guid. Handler work runs on a BackgroundWorker that RunWorker waits for, and
 * Dispose clears the static UnityHandler.device.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Ionic.Zip;
using Ornithopter.WP7Lib.DeviceCore;
using WPerAssistant;
using WPerAssistant.ViewsModel;
using WperHelper.Core.Interface;
using Xunit;

namespace WperHelper.Tests
{
    /// <summary>
    /// Settings kept in memory, with the caller's default for a key never set.
    /// </summary>
    public class MemoryConfiguration : IConfigurationManager
    {
        /// <summary>
        /// Keys are "group/plugin/key", so the constructor's cache setting is stored under
        /// "WPerAssistant/Setting/CachedDir".
        /// </summary>
        public readonly Dictionary<string, object> Values = new Dictionary<string, object>();

        public event ConfigurationChangedHandler ConfigurationChanged;

        public T GetPluginConfiguration<T>(string groupName, string pluginName, string key, T defaultValue)
        {
            object value;
            // A missing key gives the caller's default. A stored value of another type makes the
            // cast throw.
            return Values.TryGetValue(groupName + "/" + pluginName + "/" + key, out value) ? (T)value : defaultValue;
        }

        public void SetPluginConfiguration<T>(string groupName, string pluginName, string key, T value)
        {
            Values[groupName + "/" + pluginName + "/" + key] = value;
        }
    }

    public class WPerAssistantTests : IDisposable
    {
        /// <summary>
        /// A WP7-style manifest: App has Version, Author, Description and Publisher and no
        /// BitsPerPixel. The xmlns="" keeps App and its children out of the deployment namespace.
        /// </summary>
        private const string Wp7Manifest = @"<?xml version=""1.0"" encoding=""utf-8""?>
<Deployment xmlns=""http://schemas.microsoft.com/windowsphone/2009/deployment"" AppPlatformVersion=""7.1"">
  <App xmlns="""" ProductID=""{6a3b1c2d-0000-4000-8000-000000000001}"" Title=""Demo"" Version=""1.2.0.0"" Genre=""apps.normal""
       Author=""Ann"" Description=""A demo"" Publisher=""Pub"">
    <IconPath IsRelative=""true"" IsResource=""false"">ApplicationIcon.png</IconPath>
    <ScreenResolutions><ScreenResolution Name=""ID_RESOLUTION_WVGA"" /></ScreenResolutions>
  </App>
</Deployment>";

        /// <summary>
        /// A WP8-style manifest with the 2012 namespace, a DefaultLanguage element, BitsPerPixel
        /// 32, a PublisherID and two resolutions.
        /// </summary>
        private const string Wp8Manifest = @"<?xml version=""1.0"" encoding=""utf-8""?>
<Deployment xmlns=""http://schemas.microsoft.com/windowsphone/2012/deployment"" AppPlatformVersion=""8.0"">
  <DefaultLanguage xmlns="""" code=""en-US"" />
  <App xmlns="""" ProductID=""{6a3b1c2d-0000-4000-8000-000000000002}"" Title=""Game"" Genre=""apps.games"" BitsPerPixel=""32""
       Story=""CPAPP"" PublisherID=""{11111111-2222-3333-4444-555555555555}"">
    <ScreenResolutions><ScreenResolution Name=""ID_RESOLUTION_WXGA"" /><ScreenResolution Name=""ID_RESOLUTION_HD720P"" /></ScreenResolutions>
  </App>
</Deployment>";

        /// <summary>
        /// There is no trailing separator here, so the paths below are built with Path.Combine.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "wper-" + Guid.NewGuid().ToString("N"));

        private readonly MemoryConfiguration configuration = new MemoryConfiguration();

        public WPerAssistantTests()
        {
            Directory.CreateDirectory(Path.Combine(folder, "phone"));
            // XAPs loaded with this configuration unpack under folder/cache.
            configuration.SetPluginConfiguration("WPerAssistant", "Setting", "CachedDir", Path.Combine(folder, "cache"));
        }

        public void Dispose()
        {
            // Clears the static device so a phone connected by one test is not seen by the next,
            // above all by the first, disconnected step of the install test.
            UnityHandler.device = null;
            Directory.Delete(folder, true);
        }

        private string MakeXap(string name, string manifest)
        {
            string path = Path.Combine(folder, name);
            using (ZipFile zip = new ZipFile())
            {
                // A minimal XAP holds only the manifest and a three-byte icon.
                zip.AddEntry("WMAppManifest.xml", manifest);
                zip.AddEntry("ApplicationIcon.png", new byte[] { 1, 2, 3 });
                zip.Save(path);
            }
            return path;
        }

        private XAPClass LoadXap(string name, string manifest)
        {
            XAPClassViewModel model = new XAPClassViewModel { ConfigurationManager = configuration };
            model.LoadXAPData(new List<string> { MakeXap(name, manifest) });
            // Single also checks that exactly one item was loaded for the one path.
            return model.XAPItems.Single();
        }

        private static object RunWorker(UnityHandler handler, DoWorkEventHandler work, Action run)
        {
            object result = null;
            ManualResetEvent done = new ManualResetEvent(false);
            // A fresh worker on each call, so no handler from an earlier call stays attached.
            handler.BgWorker = new BackgroundWorker();
            if (work != null)
            {
                handler.BgWorker.DoWork += work;
            }
            // Error is read first because RunWorkerCompletedEventArgs.Result throws when the work
            // failed, so the exception itself comes back as the result. The handler is subscribed
            // before run, so a fast completion is not missed.
            handler.BgWorker.RunWorkerCompleted += (s, e) => { result = e.Error ?? e.Result; done.Set(); };
            run();
            // Waits up to 20 seconds, so a stuck worker fails the test instead of hanging it.
            Assert.True(done.WaitOne(20000));
            return result;
        }

        private UnityHandler ConnectPhone()
        {
            // Set before the handler and its device list are created, so the first device found
            // keeps its apps under folder/phone, where the tests look.
            Environment.SetEnvironmentVariable("WPERHELPER_PHONE", Path.Combine(folder, "phone"));
            UnityHandler handler = new UnityHandler();
            UnityHandler.device = handler.platform.GetDevices().First();
            UnityHandler.device.Connect();
            return handler;
        }

        [Fact]
        public void IsXapAcceptsOnlyAZipHoldingAManifest()
        {
            XAPClassViewModel model = new XAPClassViewModel();
            string notZip = Path.Combine(folder, "a.xap");
            File.WriteAllText(notZip, "text");
            string noManifest = Path.Combine(folder, "b.xap");
            using (ZipFile zip = new ZipFile())
            {
                zip.AddEntry("AppManifest.xaml", "x");
                zip.Save(noManifest);
            }

            Assert.True(model.IsXAP(MakeXap("c.xap", Wp7Manifest)));
            // A plain text file is not a zip, so it is rejected.
            Assert.False(model.IsXAP(notZip));
            // A zip without WMAppManifest.xml is rejected even though it holds another manifest
            // entry.
            Assert.False(model.IsXAP(noManifest));
        }

        [Fact]
        public void LoadXapDataUnpacksIntoTheConfiguredCacheAndReadsTheManifest()
        {
            XAPClass xap = LoadXap("Demo.xap", Wp7Manifest);

            // The unpack folder is the cache folder plus the XAP name without its extension, so
            // Demo.xap unpacks to cache/Demo.
            string unpacked = Path.Combine(folder, "cache", "Demo");
            Assert.Equal(new Guid("6a3b1c2d-0000-4000-8000-000000000001"), xap.Guid);
            Assert.Equal("Demo", xap.Name);
            Assert.Equal("apps.normal", xap.Genre);
            Assert.Equal(Path.Combine(folder, "Demo.xap"), xap.FileName);
            Assert.Equal(Path.Combine(unpacked, "WMAppManifest.xml"), xap.XMLPath);
            // The icon matches the IconPath named in the manifest and lies inside the unpack
            // folder.
            Assert.Equal(Path.Combine(unpacked, "ApplicationIcon.png"), xap.IconPath);
            Assert.True(File.Exists(xap.XMLPath));
        }

        [Fact]
        public void LoadFileInfoReadsAWp7Manifest()
        {
            XAPInfoClassViewModel model = new XAPInfoClassViewModel();
            model.LoadFileInfo(LoadXap("Demo.xap", Wp7Manifest));
            XAPInfo info = model.XAPInfoItems;

            Assert.Equal(new[] { "Demo", "Pub", "1.2.0.0", "A demo", "Ann", "{6a3b1c2d-0000-4000-8000-000000000001}" },
                new[] { info.APPName, info.Publisher, info.Version, info.Description, info.Author, info.ProductID });
            // Each pair of flags is checked both ways, so only the expected one of each pair is
            // set.
            Assert.True(info.BitsPerPixel_16 && !info.BitsPerPixel_32);
            Assert.True(info.HubType_Default && !info.HubType_Setting);
            Assert.True(info.RESOLUTION_WVGA && !info.RESOLUTION_WXGA && !info.RESOLUTION_HD720P);
            Assert.True(info.APPType_Soft && !info.APPType_Game);
            Assert.False(info.ISWP8);
            // A WP7 manifest leaves PublisherID unset.
            Assert.Null(info.PublisherID);
        }

        [Fact]
        public void LoadFileInfoReadsAWp8ManifestWithItsOwnFields()
        {
            XAPInfoClassViewModel model = new XAPInfoClassViewModel();
            model.LoadFileInfo(LoadXap("Game.xap", Wp8Manifest));
            XAPInfo info = model.XAPInfoItems;

            Assert.True(info.BitsPerPixel_32 && !info.BitsPerPixel_16);
            Assert.True(info.HubType_Setting && !info.HubType_Default);
            Assert.True(info.RESOLUTION_WXGA && info.RESOLUTION_HD720P && !info.RESOLUTION_WVGA);
            Assert.True(info.APPType_Game && !info.APPType_Soft);
            Assert.True(info.ISWP8);
            Assert.Equal("{11111111-2222-3333-4444-555555555555}", info.PublisherID);
            // "en-US" appears only in the code attribute of the DefaultLanguage element.
            Assert.Equal("en-US", info.DefaultLanguage);
        }

        [Fact]
        public void GetPathCutsTheIsoRoot()
        {
            // Only the leading "%FOLDERID_APPID_ISOROOT%\" is removed; the rest of the path keeps
            // its backslashes.
            Assert.Equal("IsolatedStore\\a.txt", UnityHandler.GetPath("%FOLDERID_APPID_ISOROOT%\\IsolatedStore\\a.txt"));
            Assert.Equal("Shared\\Media", UnityHandler.GetPath("%FOLDERID_APPID_ISOROOT%\\Shared\\Media"));
        }

        [Fact]
        public void GetFileTypeNamesTheIconOfTheExtension()
        {
            // Found by reflection: its overload returns a BitmapImage, whose assembly Mono cannot
            // load, so neither a compiled call nor a lookup by signature reaches this one.
            MethodInfo getFileType = typeof(UnityHandler).GetMember("GetFileType").Cast<MethodInfo>().Single(method =>
            {
                try
                {
                    // Reading the parameters of the other overload fails to load its assembly, so
                    // that overload is skipped instead of breaking the search.
                    return method.GetParameters().Length == 1;
                }
                catch (FileNotFoundException)
                {
                    return false;
                }
            });
            Assert.Equal("notes@2x.png", getFileType.Invoke(null, new object[] { "notes.txt" }));
            Assert.Equal("photo.jpg", getFileType.Invoke(null, new object[] { "photo.jpg" }));
        }

        [Fact]
        public void InstallAndUninstallRunThroughTheWorkerHandlers()
        {
            XAPClass xap = LoadXap("Demo.xap", Wp7Manifest);
            UnityHandler handler = new UnityHandler();
            // No device has been connected yet, so the install fails. The result starts with
            // "ERROR:" followed by the XAP name, and Status becomes "Failed".
            Assert.StartsWith("ERROR:Demo", (string)RunWorker(handler, handler.InstallApp, () => handler.Run(xap)));
            Assert.Equal("Failed", xap.Status);

            handler = ConnectPhone();
            // An installed app is expected as a folder named by its Guid under the phone folder.
            string appFolder = Path.Combine(folder, "phone", xap.Guid.ToString());

            Assert.Equal("Demo is installed successfully", RunWorker(handler, handler.InstallApp, () => handler.Run(xap)));
            Assert.Equal("Installed", xap.Status);
            Assert.True(File.Exists(Path.Combine(appFolder, "WMAppManifest.xml")));

            // The same Run call as for the install; the DoWork handler attached by RunWorker
            // decides whether Run installs or uninstalls.
            Assert.Equal("Demo is uninstalled successfully", RunWorker(handler, handler.UninstallAppFromXAPClass, () => handler.Run(xap)));
            Assert.Equal("UnInstalled", xap.Status);
            Assert.False(Directory.Exists(appFolder));

            // A second uninstall finds no app, so it gives a different message and the status
            // "N/A".
            Assert.Equal("Demo isn,t installed", RunWorker(handler, handler.UninstallAppFromXAPClass, () => handler.Run(xap)));
            Assert.Equal("N/A", xap.Status);
        }

        [Fact]
        public void BackupThenRestoreGivesBackTheSameFiles()
        {
            XAPClass xap = LoadXap("Demo.xap", Wp7Manifest);
            UnityHandler handler = ConnectPhone();
            // Installed straight on the device without the handler, so only backup and restore are
            // under test here.
            RemoteApplication app = UnityHandler.device.InstallApplication(xap.Guid, xap.Guid, xap.Genre, "", xap.FileName);
            string save = Path.Combine(folder, "save.dat");
            File.WriteAllText(save, "level 3");
            app.GetIsolatedStore().SendFile(save, "save.dat", true);
            string backup = Path.Combine(folder, "backup");
            string appBackup = Path.Combine(backup, xap.Guid.ToString());
            Directory.CreateDirectory(appBackup);
            // A stale file already in the backup folder checks that a backup replaces the old
            // contents.
            File.WriteAllText(Path.Combine(appBackup, "old.dat"), "stale");
            List<WPApps> apps = new List<WPApps> { new WPApps { Guid = app.ProductID, WPapp = app, Name = "Demo" } };
            List<string> messages = new List<string>();
            handler.StatusMessage += (s, message) => messages.Add(message);

            // No DoWork handler is passed, because RunBackup sets up the work on the new worker
            // itself.
            RunWorker(handler, null, () => handler.RunBackup(apps, backup, ""));
            Assert.False(File.Exists(Path.Combine(appBackup, "old.dat")));
            Assert.Equal("level 3", File.ReadAllText(Path.Combine(appBackup, "save.dat")));
            // One start message per app, followed by an empty message.
            Assert.Equal(new[] { "Start backing up Demo", "" }, messages);

            // The save is removed from the phone, so the restore has to bring it back.
            app.GetIsolatedStore().DeleteFile("save.dat");
            // The restore runs on the worker the backup used, and the backup does not run again.
            messages.Clear();
            ManualResetEvent restored = new ManualResetEvent(false);
            // Subscribed before RunRestore, so the completion cannot be missed.
            handler.BgWorker.RunWorkerCompleted += (s, e) => restored.Set();
            handler.RunRestore(apps, backup, "");
            Assert.True(restored.WaitOne(20000));
            Assert.Equal(new[] { "Start restore Demo", "" }, messages);
            Assert.True(app.GetIsolatedStore().FileExists("save.dat"));
            // The restored file also appears on disk under the phone folder, not only through the
            // isolated store API.
            Assert.Equal("level 3", File.ReadAllText(Path.Combine(folder, "phone", xap.Guid.ToString(), "save.dat")));

            handler.RunDeleteBackupData(appBackup);
            // Only the contents are deleted; the folder itself stays, since listing it still
            // works.
            Assert.Empty(Directory.GetFileSystemEntries(appBackup));
        }
    }
}
