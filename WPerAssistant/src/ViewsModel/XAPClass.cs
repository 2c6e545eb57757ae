using System;
using System.ComponentModel;

namespace WPerAssistant.ViewsModel
{
    /// <summary>
    /// A XAP package unpacked into the cache folder, with what its manifest says.
    /// </summary>
    public class XAPClass : INotifyPropertyChanged
    {
        private string status;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The product ID.
        /// </summary>
        public Guid Guid { get; set; }

        public string Name { get; set; }

        public string Genre { get; set; }

        /// <summary>
        /// The package's path.
        /// </summary>
        public string FileName { get; set; }

        /// <summary>
        /// The folder the package is unpacked into a subfolder of.
        /// </summary>
        public string CacheFolder { get; set; }

        /// <summary>
        /// The unpacked manifest.
        /// </summary>
        public string XMLPath { get; set; }

        /// <summary>
        /// The unpacked icon.
        /// </summary>
        public string IconPath { get; set; }

        /// <summary>
        /// The manifest's AppPlatformVersion.
        /// </summary>
        public string PlatformVersion { get; set; }

        public string Status
        {
            get { return status; }
            set
            {
                if (status != value)
                {
                    status = value;
                    PropertyChangedEventHandler handler = PropertyChanged;
                    if (handler != null)
                    {
                        handler(this, new PropertyChangedEventArgs("Status"));
                    }
                }
            }
        }
    }
}
