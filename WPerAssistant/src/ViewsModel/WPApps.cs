using System;
using Ornithopter.WP7Lib.DeviceCore;

namespace WPerAssistant.ViewsModel
{
    /// <summary>
    /// An app installed on the phone, with the icon, name and version read from its store.
    /// </summary>
    public class WPApps
    {
        public Guid Guid { get; set; }

        public RemoteApplication WPapp { get; set; }

        /// <summary>
        /// The icon image; kept as object so that this class loads where WPF does not.
        /// </summary>
        public object Icon { get; set; }

        public string Name { get; set; }

        public string Version { get; set; }
    }
}
