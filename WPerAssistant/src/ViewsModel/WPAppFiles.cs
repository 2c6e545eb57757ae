using System;
using System.IO;
using System.Windows.Media.Imaging;
using Ornithopter.WP7Lib.DeviceCore;

namespace WPerAssistant.ViewsModel
{
    /// <summary>
    /// A file or folder in an app's isolated store.
    /// </summary>
    public class WPAppFiles
    {
        /// <summary>
        /// The path under the store root.
        /// </summary>
        public string FileName { get; set; }

        /// <summary>
        /// KB, 0 for a folder.
        /// </summary>
        public double FileSize { get; set; }

        public BitmapImage FileIco { get; set; }

        public DateTime LastAccessTime { get; set; }

        public FileAttributes FileAttributes { get; set; }

        public string FileType { get; set; }

        public bool IsDirectory { get; set; }

        public bool CanLoad { get; set; }

        /// <summary>
        /// The store the file is in.
        /// </summary>
        public RemoteIsolatedStorageFile ISOFile { get; set; }
    }
}
