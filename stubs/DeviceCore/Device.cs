// Stand-in for the phone and its connectivity service behind the managed device API
// (Ornithopter.WP7Lib.DeviceCore), which cannot be had here. The phone is a folder on this
// machine, named by the WPERHELPER_PHONE environment variable: one subfolder per installed app,
// named by its product GUID, is that app's isolated store, and systeminfo.txt ("Key=Value"
// lines) holds what GetSystemInfo answers.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Ionic.Zip;

namespace Ornithopter.WP7Lib.DeviceCore
{
    public class SmartDeviceException : Exception
    {
        public SmartDeviceException(string message)
            : base(message)
        {
        }
    }

    public class DatastoreManager
    {
        private readonly int lcid;

        public DatastoreManager(int lcid)
        {
            this.lcid = lcid;
        }

        public List<Platform> GetPlatforms()
        {
            // This gives a fixed single platform and never uses lcid, while the real
            // DatastoreManager lists the platforms found in the installed SDK datastore.
            return new List<Platform> { new Platform("Windows Phone 7") };
        }
    }

    public class Platform
    {
        public Platform(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }

        public List<Device> GetDevices()
        {
            return new List<Device> { new Device("Windows Phone Device", Environment.GetEnvironmentVariable("WPERHELPER_PHONE")) };
        }
    }

    public class SystemInfo
    {
        public int OSMajor { get; set; }

        public int OSMinor { get; set; }

        public int OSBuildNo { get; set; }

        public long AvailPhys { get; set; }

        public long TotalPhys { get; set; }

        public string ProcessorArchitecture { get; set; }

        public int NumberOfProcessors { get; set; }
    }

    public class Device
    {
        private readonly string folder;
        private bool connected;

        public Device(string name, string folder)
        {
            Name = name;
            this.folder = folder;
        }

        public string Name { get; private set; }

        public void Connect()
        {
            if (string.IsNullOrEmpty(folder) || !Directory.Exists(folder))
            {
                throw new SmartDeviceException("No phone is connected (WPERHELPER_PHONE names no folder).");
            }
            connected = true;
        }

        public void Disconnect()
        {
            connected = false;
        }

        public bool IsConnected()
        {
            return connected;
        }

        public SystemInfo GetSystemInfo()
        {
            Dictionary<string, string> values = File.ReadAllLines(Path.Combine(Folder(), "systeminfo.txt"))
                .Select(line => line.Split(new[] { '=' }, 2)).Where(pair => pair.Length == 2)
                .ToDictionary(pair => pair[0].Trim(), pair => pair[1].Trim());
            Func<string, long> number = key => values.ContainsKey(key) ? long.Parse(values[key]) : 0;
            return new SystemInfo
            {
                OSMajor = (int)number("OSMajor"),
                OSMinor = (int)number("OSMinor"),
                OSBuildNo = (int)number("OSBuildNo"),
                AvailPhys = number("AvailPhys"),
                TotalPhys = number("TotalPhys"),
                ProcessorArchitecture = values.ContainsKey("ProcessorArchitecture") ? values["ProcessorArchitecture"] : "",
                NumberOfProcessors = (int)number("NumberOfProcessors")
            };
        }

        public bool IsApplicationInstalled(Guid productId)
        {
            return Directory.Exists(AppFolder(productId));
        }

        public RemoteApplication GetApplication(Guid productId)
        {
            if (!IsApplicationInstalled(productId))
            {
                throw new SmartDeviceException(string.Format("{0} is not installed.", productId));
            }
            return new RemoteApplication(this, productId);
        }

        public List<RemoteApplication> GetInstalledApplications()
        {
            Guid productId;
            return Directory.GetDirectories(Folder())
                .Where(dir => Guid.TryParse(Path.GetFileName(dir), out productId))
                .Select(dir => new RemoteApplication(this, new Guid(Path.GetFileName(dir)))).ToList();
        }

        /// <summary>
        /// Unpacks the XAP into the app's folder.
        /// </summary>
        public RemoteApplication InstallApplication(Guid productId, Guid instanceId, string genre, string iconPath, string xapPath)
        {
            // Here genre, iconPath and instanceId are ignored and the XAP is only unpacked into a
            // folder, while the real call installs the app on the phone with them.
            using (ZipFile xap = ZipFile.Read(xapPath))
            {
                xap.ExtractAll(AppFolder(productId), ExtractExistingFileAction.OverwriteSilently);
            }
            return new RemoteApplication(this, productId);
        }

        /// <summary>
        /// The phone's folder; throws while the device is not connected.
        /// </summary>
        internal string Folder()
        {
            if (!connected)
            {
                throw new SmartDeviceException("The device is not connected.");
            }
            return folder;
        }

        internal string AppFolder(Guid productId)
        {
            return Path.Combine(Folder(), productId.ToString());
        }
    }

    public class RemoteApplication
    {
        private readonly Device device;

        internal RemoteApplication(Device device, Guid productId)
        {
            this.device = device;
            ProductID = productId;
        }

        public Guid ProductID { get; private set; }

        public void UpdateApplication(string genre, string iconPath, string xapPath)
        {
            device.InstallApplication(ProductID, ProductID, genre, iconPath, xapPath);
        }

        public void Uninstall()
        {
            Directory.Delete(device.GetApplication(ProductID).Folder, true);
        }

        public void Launch()
        {
            // Here this only checks that the app is installed and starts nothing, unlike the real
            // call, which launches the app on the phone.
            device.GetApplication(ProductID);
        }

        public void TerminateRunningInstances()
        {
            // Here this only checks that the app is installed, while the real call stops the app's
            // running instances on the phone.
            device.GetApplication(ProductID);
        }

        public RemoteIsolatedStorageFile GetIsolatedStore()
        {
            return new RemoteIsolatedStorageFile(this);
        }

        internal string Folder
        {
            get { return device.AppFolder(ProductID); }
        }
    }
}
