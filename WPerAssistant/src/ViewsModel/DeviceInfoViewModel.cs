/*
 * Fills a DeviceInfo with facts about the connected phone. Memory, processor and OS version come
 * from the SystemInfo returned by UnityHandler.device, while name, model and maker come from a WMI
 * query over Win32_OperatingSystem. The constructor builds the searcher and an empty DeviceInfo,
 * and LoadDeviceInfoData then does all the filling. The class also carries a lock-free
 * PropertyChanged event.
 */
using System;
using System.ComponentModel;
using System.Management;
using System.Threading;
using Ornithopter.WP7Lib.DeviceCore;

namespace WPerAssistant.ViewsModel
{
    public class DeviceInfoViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Version at or above which the reported OS is labelled "Windows Phone 8".
        /// </summary>
        private static readonly Version targetVersion;

        private ManagementObjectSearcher objSearcher;

        private PropertyChangedEventHandler propertyChanged;
        private DeviceInfo rDeviceInfo;

        static DeviceInfoViewModel()
        {
            targetVersion = new Version(7, 10, 8858);
        }

        public DeviceInfoViewModel()
        {
            objSearcher = new ManagementObjectSearcher("Select * from Win32_OperatingSystem");

            deviceInfo = new DeviceInfo();
        }

        public DeviceInfo deviceInfo
        {
            get { return rDeviceInfo; }
            set { rDeviceInfo = value; }
        }

        public void LoadDeviceInfoData()
        {
            SystemInfo systemInfo = UnityHandler.device.GetSystemInfo();
            var version =
                systemInfo.OSMajor + "." +
                systemInfo.OSMinor + "." +
                systemInfo.OSBuildNo;

            // These stay empty strings when no WMI row passes the caption filter below, and
            // DeviceInfo receives them that way.
            var deviceName = "";
            var model = "";
            var oem = "";

            ManagementObjectCollection coll = objSearcher.Get();
            // Only rows whose Caption exactly equals one of the two strings get past the filter;
            // if several do, the last one's values are kept.
            foreach (ManagementObject obj in coll)
            {
                if (Convert.ToString(obj["Caption"]) != "Microsoft Windows 8 Platform Manifest" &&
                    Convert.ToString(obj["Caption"]) != "Windows Phone")
                    continue;

                if (obj["Caption"].ToString().Contains("Windows 7"))
                    continue;

                deviceName = obj["Caption"].ToString();
                model = obj["Description"].ToString();
                oem = obj["Manufacturer"].ToString();
            }
            objSearcher.Dispose();

            deviceInfo.DeviceName = deviceName;
            deviceInfo.Model = model;
            deviceInfo.OEM = oem;

            // Byte counts become megabytes rounded to two places, so 536870912 bytes gives 512.
            deviceInfo.AvailPhys =
                Math.Round(systemInfo.AvailPhys / 1024.0 / 1024.0, 2);
            deviceInfo.TotalPhys =
                Math.Round(systemInfo.TotalPhys / 1024.0 / 1024.0, 2);

            deviceInfo.Version = version;

            deviceInfo.CoreType = systemInfo.ProcessorArchitecture.ToString();

            deviceInfo.CoreNum = systemInfo.NumberOfProcessors;

            // Versions compare by major, then minor, then build: 7.10.8858 or above gives "Windows
            // Phone 8", while 7.10.8107 falls below and gives "Windows Phone 7".
            deviceInfo.OS = new Version(systemInfo.OSMajor,
                systemInfo.OSMinor,
                systemInfo.OSBuildNo) >= targetVersion
                ? "Windows Phone 8"
                : "Windows Phone 7";
        }

        public event PropertyChangedEventHandler PropertyChanged
        {
            add
            {
                PropertyChangedEventHandler newHandler;
                PropertyChangedEventHandler originalValue;

                newHandler = propertyChanged;

                // Lock-free add: combine with the handler list last read and publish it only if
                // the field still holds that list. Otherwise retry with the value CompareExchange
                // returned, so concurrent subscribers are not lost.
                while (true)
                {
                    originalValue = newHandler;
                    var combined = (PropertyChangedEventHandler) Delegate.Combine(originalValue,
                        value);
                    newHandler = Interlocked.CompareExchange(ref propertyChanged, combined, originalValue);

                    if ((object) newHandler == originalValue)
                        break;
                }
            }
            remove
            {
                PropertyChangedEventHandler newHandler;
                PropertyChangedEventHandler originalValue;

                newHandler = propertyChanged;

                // Same retry loop as add, removing the handler instead of combining it.
                while (true)
                {
                    originalValue = newHandler;
                    var remaining = (PropertyChangedEventHandler) Delegate.Remove(originalValue,
                        value);
                    newHandler = Interlocked.CompareExchange(ref propertyChanged, remaining, originalValue);

                    if ((object) newHandler == originalValue)
                        break;
                }
            }
        }

        private void OnPropertyChanged(string propertyName)
        {
            // Copying to a local keeps an unsubscribe on another thread from nulling the field
            // between the null check and the call.
            var changed = propertyChanged;
            changed?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
