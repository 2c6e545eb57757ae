/*
 * Holds the phone's name, model, maker, memory, version, processor and OS for binding, raising
 * PropertyChanged with the property's name on every set, so bound views refresh when the view
 * model fills them in.
 */
using System.ComponentModel;

namespace WPerAssistant.ViewsModel
{
    /// <summary>
    /// The connected phone's system information that DeviceInfoViewModel fills.
    /// </summary>
    public class DeviceInfo : INotifyPropertyChanged
    {
        /// <summary>
        /// Backing fields for the properties below; each setter stores the new value and then
        /// raises PropertyChanged.
        /// </summary>
        private string deviceName;
        private string model;
        private string oem;
        private double availPhys;
        private double totalPhys;
        private string version;
        private string coreType;
        private int coreNum;
        private string os;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Each setter raises PropertyChanged even when the value is unchanged, and the name passed
        /// must match the property's name exactly or bound views will not refresh.
        /// </summary>
        public string DeviceName { get { return deviceName; } set { deviceName = value; OnPropertyChanged("DeviceName"); } }

        public string Model { get { return model; } set { model = value; OnPropertyChanged("Model"); } }

        public string OEM { get { return oem; } set { oem = value; OnPropertyChanged("OEM"); } }

        /// <summary>
        /// MB
        /// </summary>
        public double AvailPhys { get { return availPhys; } set { availPhys = value; OnPropertyChanged("AvailPhys"); } }

        /// <summary>
        /// MB
        /// </summary>
        public double TotalPhys { get { return totalPhys; } set { totalPhys = value; OnPropertyChanged("TotalPhys"); } }

        public string Version { get { return version; } set { version = value; OnPropertyChanged("Version"); } }

        public string CoreType { get { return coreType; } set { coreType = value; OnPropertyChanged("CoreType"); } }

        /// <summary>
        /// Stored as an int with no range check, so any value set here is shown as it is.
        /// </summary>
        public int CoreNum { get { return coreNum; } set { coreNum = value; OnPropertyChanged("CoreNum"); } }

        public string OS { get { return os; } set { os = value; OnPropertyChanged("OS"); } }

        private void OnPropertyChanged(string propertyName)
        {
            // Copied to a local so that a handler removed on another thread between the check and
            // the call cannot leave a null delegate to invoke.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
