// Stand-in for the phone's isolated store behind the managed device API
// (Ornithopter.WP7Lib.DeviceCore): an installed app's folder in the phone folder. Device paths
// are relative to that folder; both sides take "\" as well as this machine's separator.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Ornithopter.WP7Lib.DeviceCore
{
    public class RemoteFileInfo
    {
        internal RemoteFileInfo(FileSystemInfo info, string name)
        {
            Name = name;
            Length = info is FileInfo ? ((FileInfo)info).Length : 0;
            LastAccessTime = info.LastAccessTime;
            FileAttribute = info.Attributes;
        }

        /// <summary>
        /// The path under the app's store root, after "%FOLDERID_APPID_ISOROOT%\".
        /// </summary>
        public string Name { get; private set; }

        public long Length { get; private set; }

        public DateTime LastAccessTime { get; private set; }

        public FileAttributes FileAttribute { get; private set; }

        public bool IsDirectory()
        {
            return (FileAttribute & FileAttributes.Directory) != 0;
        }
    }

    public class RemoteIsolatedStorageFile
    {
        private const string IsoRootFolder = "%FOLDERID_APPID_ISOROOT%\\";

        private readonly RemoteApplication application;

        internal RemoteIsolatedStorageFile(RemoteApplication application)
        {
            this.application = application;
        }

        /// <summary>
        /// Copies a file of this machine into the store; an empty device path keeps its name at the root.
        /// </summary>
        public void SendFile(string desktopPath, string devicePath, bool overwrite)
        {
            string target = DevicePath(devicePath);
            if (Directory.Exists(target))
            {
                target = Path.Combine(target, Path.GetFileName(LocalPath(desktopPath)));
            }
            Directory.CreateDirectory(Path.GetDirectoryName(target));
            File.Copy(LocalPath(desktopPath), target, overwrite);
        }

        public void ReceiveFile(string devicePath, string desktopPath, bool overwrite)
        {
            string target = LocalPath(desktopPath);
            Directory.CreateDirectory(Path.GetDirectoryName(target));
            File.Copy(DevicePath(devicePath), target, overwrite);
        }

        public List<RemoteFileInfo> GetDirectoryListing(string devicePath)
        {
            string root = DevicePath("");
            string folder = DevicePath(devicePath);
            if (!Directory.Exists(folder))
            {
                throw new SmartDeviceException(string.Format("{0} does not exist.", devicePath));
            }
            return new DirectoryInfo(folder).GetFileSystemInfos()
                .Select(info => new RemoteFileInfo(info, IsoRootFolder + info.FullName.Substring(root.Length).TrimStart(Path.DirectorySeparatorChar).Replace(Path.DirectorySeparatorChar, '\\')))
                .ToList();
        }

        public void CreateDirectory(string devicePath)
        {
            Directory.CreateDirectory(DevicePath(devicePath));
        }

        public void DeleteDirectory(string devicePath)
        {
            Directory.Delete(DevicePath(devicePath), true);
        }

        public void DeleteFile(string devicePath)
        {
            File.Delete(DevicePath(devicePath));
        }

        public bool DirectoryExists(string devicePath)
        {
            return Directory.Exists(DevicePath(devicePath));
        }

        public bool FileExists(string devicePath)
        {
            return File.Exists(DevicePath(devicePath));
        }

        private string DevicePath(string devicePath)
        {
            return Path.Combine(application.Folder, LocalPath(devicePath ?? "").TrimStart(Path.DirectorySeparatorChar));
        }

        private static string LocalPath(string path)
        {
            return path.Replace('\\', Path.DirectorySeparatorChar);
        }
    }
}
