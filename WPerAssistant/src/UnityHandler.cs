/*
 * Drives a connected phone through a static Device shared by every UnityHandler: it installs,
 * updates and uninstalls XAP packages, backs up and restores an application's isolated storage to
 * and from local folders, and maps file names to icon images. Long jobs run on the public
 * BgWorker, which must be assigned before use. The install, uninstall, backup and restore jobs are
 * DoWork handlers that are attached before RunWorkerAsync and detach themselves when they end, so
 * the same worker can take the next job. Results come back through e.Result, the Status field of
 * XAPClass and the StatusMessage event. Device paths from listings are shortened with GetPath
 * before they are reused as relative names on both the phone and the disk.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.ComponentModel;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Windows.Media.Imaging;

using Ornithopter.WP7Lib.DeviceCore;

namespace WPerAssistant
{
    /// <summary>
    /// handle the unity WPDataStore and WPerApps 
    /// </summary>
    public class UnityHandler
    {
        // cut the unnecessary path
        /// <summary>
        /// run in process
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public static string GetPath(string path)
        {
            // A path holding IsolatedStoreFolder anywhere is cut by a fixed count from its start,
            // the length of IsoRootFolder, not at the position where the folder name was found.
            if (path.Contains(IsolatedStoreFolder))
            {
                return path.Substring(isoRootFolderLength);
            }

            // Otherwise the cut starts after the prefix, so "%FOLDERID_APPID_ISOROOT%\Shared\Media"
            // becomes "Shared\Media".
            return path.Substring(path.IndexOf(IsoRootFolder) + isoRootFolderLength);
        }

        /// <summary>
        /// Source file name icon files
        /// </summary>
        /// <param name="file">true is dirtory,false is file</param>
        /// <param name="filename">source file name(full name)</param>
        /// <returns></returns>
        public static BitmapImage GetFileType(bool file, string filename)
        {
            // A true flag gets the same image resource as the null-extension and unknown-extension
            // cases below.
            if (file == true)
            {
                return new BitmapImage(new Uri("FileManager_26012003", UriKind.Relative));
            }

            // Path.GetExtension keeps the leading dot and returns null only for a null name; a
            // name without an extension finds no key in the table and gets the default image.
            string sel = Path.GetExtension(filename);
            if (filename == "FileManager_26012001")
            {
                return new BitmapImage(new Uri("FileManager_26012002", UriKind.Relative));
            }
            if (sel == null)
            {
                return new BitmapImage(new Uri("FileManager_26012003", UriKind.Relative));
            }

            // The extension table is built once on the first call and cached in
            // FileTypeTable.Extensions for every later call.
            if (FileTypeTable.Extensions == null)
            {
                FileTypeTable.Extensions = new Dictionary<string, int>(8) 
            {
               {".jpg",0},
                {".mp3",1},
                {".mp4",2},
                {".dll",3},
                {".xml",4},
                {".doc",5},
                {".htm",6},
                {".txt",7},
               
            };
            }

            int select;
            // The dictionary uses its default case-sensitive comparer: "photo.jpg" maps to index 0
            // and the first case below, while "PHOTO.JPG" finds no key and gets the default image.
            if (FileTypeTable.Extensions.TryGetValue(sel, out select))
            {
                // Indices 0 to 7 match the table entries one for one, each picking its own image
                // resource.
                switch (select)
                {
                    case 0:
                        return new BitmapImage(new Uri("FileManager_26012007", UriKind.Relative));
                    case 1:
                        return new BitmapImage(new Uri("FileManager_26012008", UriKind.Relative));
                    case 2:
                        return new BitmapImage(new Uri("FileManager_26012009", UriKind.Relative));
                    case 3:
                        return new BitmapImage(new Uri("FileManager_26012010", UriKind.Relative));
                    case 4:
                        return new BitmapImage(new Uri("FileManager_26012011", UriKind.Relative));
                    case 5:
                        return new BitmapImage(new Uri("FileManager_26012012", UriKind.Relative));
                    case 6:
                        return new BitmapImage(new Uri("FileManager_26012013", UriKind.Relative));
                    case 7:
                        return new BitmapImage(new Uri("FileManager_26012014", UriKind.Relative));
                }
            }

            return new BitmapImage(new Uri("FileManager_26012003", UriKind.Relative));
        }

        /// <summary>
        /// Source file name icon files
        /// </summary>
        /// <param name="type">(full name)</param>
        /// <returns></returns>
        public static string GetFileType(string type)
        {
            if (type.Contains(".xml"))
            {
                type = type.Replace(".xml", "@2x.png");
            }
            if (type.Contains(".txt"))
            {
                type = type.Replace(".txt", "@2x.png");
            }
            if (type.Contains(".doc"))
            {
                type = type.Replace(".doc", "@2x.png");
            }
            if (type.Contains(".htm"))
            {
                type = type.Replace(".htm", "@2x.png");
            }
            if (type.Contains(".pdf"))
            {
                type = type.Replace(".pdf", "@2x.png");
            }
            if (type.Contains(".rar"))
            {
                type = type.Replace(".rar", "@2x.png");
            }

            return type;
        }

        /// <summary>
        /// Determining the connection state
        /// </summary>
        /// <returns></returns>
        public bool IsConnected()
        {
            // With no static device assigned, the answer is false rather than an exception.
            if (device != null)
            {
                if (device.IsConnected())
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }


        //async recive message to show mouse waitting
        public delegate void BgWorkMessageEventHandler(object sender, string message);
        public delegate void FlashDllCallerMessageEventHandler(object sender, string message);
        /// <summary>
        /// RunBackup and RunRestore raise this from the worker thread without a null check, so a
        /// subscriber must be attached before either of them runs.
        /// </summary>
        public event BgWorkMessageEventHandler StatusMessage;
        //async install message  of state
        public delegate void DllProgressCallback(string str);
        public event DllProgressCallback DllProgressStatus; 



        private const string IsolatedStoreFolder = "IsolatedStore\\";

        private const string IsoRootFolder = "%FOLDERID_APPID_ISOROOT%\\";

        /// <summary>
        /// Created once per process from the locale id of the current UI culture, and shared by all
        /// instances; the platform property reads from it.
        /// </summary>
        private static readonly DatastoreManager datastoreManager = new DatastoreManager(System.Globalization.CultureInfo.CurrentUICulture.LCID);

        /// <summary>
        /// RunWorkerAsync throws InvalidOperationException while an earlier job is still busy, so
        /// jobs on this worker run one at a time.
        /// </summary>
        public BackgroundWorker BgWorker;

        private static int isolatedStoreFolderLength = IsolatedStoreFolder.Length;

        private static int isoRootFolderLength = IsoRootFolder.Length;

        public string Message;

        public bool InstallEnd;

        public string StrResult;

        /// <summary>
        /// The matching DoWork handler, InstallApp or UninstallAppFromXAPClass, has to be attached
        /// first; both read the XAPClass from e.Argument.
        /// </summary>
        public void Run(WPerAssistant.ViewsModel.XAPClass xap)
        {
            BgWorker.RunWorkerAsync(xap);
        }
        public void Run(Guid guid)
        {
            // The Guid travels as its string form and is parsed back in UninstallAppFromGuid.
            BgWorker.RunWorkerAsync(guid.ToString());
        }


        //Install  ---xapfile
        public void InstallApp(object sender, DoWorkEventArgs e)
        {
            WPerAssistant.ViewsModel.XAPClass xap = e.Argument as WPerAssistant.ViewsModel.XAPClass;
            try
            {
                // An installed app is updated in place and its icon and XML are sent again;
                // otherwise it is installed with the Guid as both the product id and the instance
                // id.
                if (device.IsApplicationInstalled((xap.Guid)))
                {
                    device.GetApplication(xap.Guid).UpdateApplication(xap.Genre, "", xap.FileName);
                    RemoteApplication remoteapp = device.GetApplication(xap.Guid);
                    this.SetAppInfo(remoteapp,
                     xap.IconPath, xap.XMLPath);
                }
                else
                {
                    RemoteApplication remoteapp = device.InstallApplication(xap.Guid, xap.Guid, xap.Genre, "", xap.FileName);
                    SetAppInfo(remoteapp,
                     xap.IconPath, xap.XMLPath);
                }
                xap.Status = "Installed";
                // e.Result becomes RunWorkerCompletedEventArgs.Result for the completion handler,
                // where text starting with "ERROR:" marks a failure.
                e.Result = string.Format("{0} is installed successfully", xap.Name);


            }
            catch (Exception ex)
            {
                xap.Status = "Failed";
                e.Result = string.Format("ERROR:{0} {1}", xap.Name, ex.Message);
            }
            // Removing a new delegate for the same method on the same instance detaches the one
            // added earlier, so the next job on the shared worker does not run this handler again.
            BgWorker.DoWork-=new DoWorkEventHandler(this.InstallApp);
        }

        //uninstall   by xap
        public void UninstallAppFromXAPClass(object sender, DoWorkEventArgs e)
        {
            WPerAssistant.ViewsModel.XAPClass xap = e.Argument as WPerAssistant.ViewsModel.XAPClass;
            try
            {
                if ((device.IsApplicationInstalled(xap.Guid)) == true)
                {
                    device.GetApplication(xap.Guid).Uninstall();
                    e.Result = string.Format("{0} is uninstalled successfully", xap.Name);
                    xap.Status = "UnInstalled";
                }
                else
                {
                    e.Result = string.Format("{0} isn,t installed", xap.Name);
                    xap.Status = "N/A";
                }
            }
            catch (Exception ex)
            {
                // Device errors during uninstall are reported as failures, as in InstallApp.
                e.Result = string.Format("ERROR:{0} {1}", xap.Name, ex.Message);
                xap.Status = "Failed";
            }

            BgWorker.DoWork-= new DoWorkEventHandler(this.UninstallAppFromXAPClass);
        }

        //uninstall   by guid
        public void UninstallAppFromGuid(object sender, DoWorkEventArgs e)
        {
            // The argument is parsed before the try, so text that is not a Guid ends the job with
            // an exception that reaches RunWorkerCompletedEventArgs.Error instead of one of the
            // messages below.
            Guid guid = new Guid(e.Argument.ToString());

            try
            {
                if ((device.IsApplicationInstalled(guid)) == true)
                {

                    device.GetApplication(guid).Uninstall();
                    e.Result = string.Format("{0} is uninstalled successfully", "UnInstalled");
                }
                else
                {
                    e.Result = string.Format("{0} isn,t installed", "UnInstalled");
                }
            }
            catch
            {

                // Any device error gives this one fixed message, and the exception itself is not
                // kept.
                e.Result = string.Format("{0} is emptiness or error", "Application ID");
            }

            BgWorker.DoWork -= new DoWorkEventHandler(this.UninstallAppFromGuid);
        }

        // backup  do not remote
        public void CopyToDisk(object sender, DoWorkEventArgs e)
        {

        }

        // delete

        public void CutToToDisk(object sender, DoWorkEventArgs e)
        {


        }

        // add files but not remote on the phone,call other forms to done ----fileform or add
        public void AddFiles(object sender, DoWorkEventArgs e)
        {

        }

        //set remoteapplication icon and  xml
        public void SetAppInfo(RemoteApplication irapp, string iconpath, string xmlpath)
        {
            // The store is fetched again for each send; both files overwrite any existing copy,
            // and the icon goes first.
            irapp.GetIsolatedStore().SendFile(iconpath, "", true);
            irapp.GetIsolatedStore().SendFile((xmlpath), "", true);

        }


        //fun for backup "datastore or WPerApps",your should notice three parameters in the pending,one of those is your January to save path,the second is a list that is convenient for record the backup information and show it,the third is the path of the backup are files    
        public void RunBackup(List<WPerAssistant.ViewsModel.WPApps> list, string savepath, string filepath)
        {
            // The work runs on the BackgroundWorker's thread, and StatusMessage is raised from
            // there. An empty message marks the end of one app. The job detaches itself at the
            // end, as the other handlers do, since BgWorker is shared.
            DoWorkEventHandler backup = null;
            // The anonymous method ignores its sender and arguments and works on the captured list
            // and paths, so the list passed to RunWorkerAsync is only carried along.
            backup = delegate
            {
                RemoteApplication app;
                foreach (WPerAssistant.ViewsModel.WPApps wp in list)
                {

                    if ((string.IsNullOrEmpty(wp.Name)) == false)
                    {
                        StatusMessage(this, string.Format("Start backing up {0}", wp.Name));//show mouse waitting
                    }
                    else
                    {
                        StatusMessage(this, string.Format("Start backing up {0}", wp.Guid));//show mouse waitting
                    }
                    string savepaths= Path.Combine(savepath, wp.Guid.ToString());

                    // The old backup of this app, a folder named after its Guid under savepath, is
                    // emptied before new files are received, so files since removed from the phone
                    // do not remain in it.
                    this.RunDeleteBackupData(savepaths);   //delete the old file

                    app = wp.WPapp;
                    // BackupFiles writes into savepath\<ProductID>, so the folder cleared above is
                    // the one refilled only when the Guid and the ProductID agree.
                    this.BackupFiles(app, savepath, filepath);// add file to save path to your save path (time)
                    StatusMessage(this, "");

                }
                BgWorker.DoWork -= backup;
            };
            BgWorker.DoWork += backup;
            BgWorker.RunWorkerAsync(list);
            // These fields are set after the worker has started and are not read by the job, which
            // uses its captured parameters.
            this.savePath = savepath;
            this.filePath = filepath;
        }

        //fun for restore "datastore or wperapps",your should notice three parameters in the pending,one of those is your January to save path,the second is a list that is convenient for record the backup information and show it,the third is the path of the backup are files    
        public void RunRestore(List<WPerAssistant.ViewsModel.WPApps> list, string savepath, string filepath)
        {
            DoWorkEventHandler restore = null;
            restore = delegate
            {

                foreach (WPerAssistant.ViewsModel.WPApps item in list)
                {

                    if ((string.IsNullOrEmpty(item.Name)) == false)
                    {
                        StatusMessage(this, string.Format("Start restore {0}", item.Name));
                    }
                    else
                    {
                        StatusMessage(this, string.Format("Start restore {0}", item.Guid));
                    }
                    // Nothing on the phone is cleared first: restored files overwrite files with
                    // the same name and any other files stay.
                    RestoreFile(item.WPapp, savepath, filepath);
                    StatusMessage(this, "");

                }
                BgWorker.DoWork -= restore;
            };
            BgWorker.DoWork += restore;
            BgWorker.RunWorkerAsync(list);
            this.savePath = savepath;
            this.filePath = filepath;

        }

        // Backup all documents in the directory
        public void BackupFiles(RemoteApplication app, string savepath, string filepath)
        {
            List<RemoteFileInfo> lis = new List<RemoteFileInfo>();
            try
            {
                // Any failure to list, such as a missing folder, ends this level quietly with
                // nothing copied.
                lis = app.GetIsolatedStore().GetDirectoryListing(filepath);
            }
            catch
            {
                return;
            }

            foreach (RemoteFileInfo file in lis)
            {
                if (file.IsDirectory())
                {
                    // Each device directory is mirrored under savepath\<ProductID>. A name
                    // "%FOLDERID_APPID_ISOROOT%\Shared\Media" gives "Shared\Media" from GetPath,
                    // so savepath\<ProductID>\Shared\Media is created before its contents are
                    // fetched.
                    Directory.CreateDirectory(string.Format("{0}\\{1}\\{2}", savepath, app.ProductID.ToString(), GetPath(file.Name)));
                    // The recursion takes the shortened relative path without a leading backslash,
                    // so the next listing is of "Shared\Media", and the depth of the recursion
                    // follows the folder depth on the phone.
                    BackupFiles(app, savepath, GetPath(file.Name).TrimStart(new char[] { '\\' }));

                }
                else
                {
                    // Files are received to the same relative position on disk, overwriting a
                    // local copy.
                    app.GetIsolatedStore().ReceiveFile(GetPath(file.Name), string.Format("{0}\\{1}\\{2}", savepath, app.ProductID.ToString(), GetPath(file.Name)), true);
                }
            }

        }

        // restore file
        public void RestoreFile(RemoteApplication app, string savepath, string filepath)
        {
            string savepaths = Path.Combine(savepath, app.ProductID.ToString());
            // With no backup folder for this ProductID, nothing is restored and no error is
            // raised.
            if (!Directory.Exists(savepaths))
            {
                return;
            }

            // Folders are handled before the files at this level, and each is created on the phone
            // before its contents are sent.
            string[] backfile = Directory.GetDirectories(Path.Combine(savepaths, filepath));
            foreach (string str in backfile)
            {
                // Cutting the savepaths prefix and the leading backslash turns
                // savepaths\Shared\Media into "Shared\Media", which serves as the device path and
                // as the filepath of the next call.
                string temp = str.Substring(savepaths.Length).TrimStart(new char[] { '\\' });
                app.GetIsolatedStore().CreateDirectory(temp);
                RestoreFile(app, savepath, temp);
            }


            string[] Backfiles = Directory.GetFiles(Path.Combine(savepaths, filepath));

            foreach (string str in Backfiles)
            {
                string temp = str.Substring(savepaths.Length).TrimStart(new char[] { '\\' });
                // Each file goes to the same relative path on the phone, overwriting an existing
                // file.
                app.GetIsolatedStore().SendFile(str, temp, true);
            }
        }

        /// <summary>
        /// Empties the folder at path but keeps the folder itself, and does nothing when the path
        /// is missing; RunBackup calls it on the old backup of an app.
        /// </summary>
        public void RunDeleteBackupData(string path)
        {


            if (Directory.Exists(path))
            {
                string[] paths = Directory.GetDirectories(path);
                foreach (string tp in paths)
                {
                    // Files in a leaf folder are set to Normal first because File.Delete refuses
                    // read-only files; deeper folders are emptied by recursion.
                    if (Directory.GetDirectories(tp).Length == 0)
                    {
                        string[] subFiles = Directory.GetFiles(tp);
                        foreach (string sub in subFiles)
                        {
                            File.SetAttributes(sub, FileAttributes.Normal);
                            File.Delete(sub);
                        }
                    }
                    else
                    {
                        RunDeleteBackupData(tp);
                    }
                    // The recursive Directory.Delete then removes the emptied folder.
                    Directory.Delete(tp, true);
                }


                string[] files = Directory.GetFiles(path);
                foreach (string str in files)
                {
                    // Only read-only or system files at the top level have their attributes reset
                    // before deletion.
                    if ((File.GetAttributes(str) & (FileAttributes.ReadOnly | FileAttributes.System)) != 0)
                    {
                        File.SetAttributes(str, FileAttributes.Normal);
                    }
                    File.Delete(str);
                }


            }


        }

        // get file list "Directory"
        public List<RemoteFileInfo> GetDirectoryListing(RemoteIsolatedStorageFile riso, string deviceDirPath, bool recursive)
        {
            try
            {
                // The listing is copied into a new list of the same size. A null listing gives an
                // empty list, and a COMException or any other exception reaches the caller.
                List<RemoteFileInfo> allFiles = riso.GetDirectoryListing(deviceDirPath);
                if (allFiles != null)
                {
                    int len = allFiles.Count;
                    List<RemoteFileInfo> retList = new List<RemoteFileInfo>(len);
                    for (int i = 0; i < len; i++)
                    {
                        RemoteFileInfo rfi = allFiles[i];
                        retList.Add(rfi);
                        if (recursive && rfi.IsDirectory())
                        {

                        }
                    }
                    return retList;
                }
            }
            catch (COMException ex)
            {
                throw ex;
            }
            return new List<RemoteFileInfo>();
        }

        //make sure platform
        public Platform platform
        {
            get
            {
                // First throws InvalidOperationException when the datastore reports no platforms.
                return datastoreManager.GetPlatforms().First();
            }

            private set
            {
            }
        }

        private static Device currentDevice;

        /// <summary>
        /// Static, so every UnityHandler and every job uses the same device; it must be set before
        /// a job runs, since the jobs call it without a null check.
        /// </summary>
        public static Device device
        {
            get { return currentDevice; }
            // Assigns only when value differs from the current device.
            set { if (currentDevice != value) { currentDevice = value; } }
        }
        private RemoteApplication remoteApplication;

        public RemoteApplication rapp
        {
            get { return remoteApplication; }
            set { remoteApplication = value; }
        }


        //hard encode the save path
        private string savePath = "";

        //file encode  the file path 
        private string filePath = "";

    }
}
