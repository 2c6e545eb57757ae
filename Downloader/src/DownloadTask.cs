/*
 * Downloads a queue of URLs one file at a time and exposes its progress through change-notifying
 * properties for WPF binding. The head of UrlList is always the current entry. StartDownloadNow
 * parses it, builds a MultiThreadedWebDownloader and starts it. The downloader's callbacks are
 * marshalled to the UI thread. DownloadCompleted renames the temporary file, checks the optional
 * hash, removes the entry and starts the next one, while SkipFile drops an entry that cannot be
 * fetched. When the list runs empty, DownloadTaskFinished is raised so an outer queue can move on.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Linq;
using WperHelper.Core.Interface;
using log4net;
using System.Windows;
using System.Windows.Threading;
using WperHelper.Core;
using WperHelper;
using Downloader.DownLoadHelper;

namespace Downloader
{
    public class DownloadTask : INotifyPropertyChanged
    {
        #region   属性  
        /// <summary>  
        /// 当前下载的文件名称  
        /// </summary>  
        public string FileName
        {
            get
            {
                return __fileName;
            }
            // Every notifying property in this class works the same way: the setter raises
            // PropertyChanged only when the new value differs, so assigning an equal value sends
            // no notification.
            set
            {
                if (value != __fileName)
                {
                    __fileName = value;
                    OnPropertyChanged("FileName");
                }
            }
        }

        /// <summary>  
        /// 文件计数  
        /// </summary>  
        public string FileCount
        {
            get
            {
                return __fileCount;
            }
            set
            {
                if (value != __fileCount)
                {
                    __fileCount = value;
                    OnPropertyChanged("FileCount");
                }
            }
        }

        /// <summary>  
        /// 已经下载的字节数  
        /// </summary>  
        public double Received
        {
            get
            {
                return __receivedSize;
            }
            set
            {
                // Received is an overall percentage across all files, not a byte count, because
                // TotalSize is fixed at 100 by the constructor.
                if (value != __receivedSize)
                {
                    __receivedSize = value;
                    OnPropertyChanged("Received");
                }
            }
        }

        /// <summary>  
        /// 下载的总共的字节数  
        /// </summary>  
        public double TotalSize
        {
            get
            {
                return __totalSize;
            }
            set
            {
                if (value != __totalSize)
                {
                    // TotalSize stays at 100 unless a caller changes it, and DownloadCompleted
                    // copies it into Received to show a full bar at the end.
                    __totalSize = value;
                    OnPropertyChanged("TotalSize");
                }
            }
        }

        /// <summary>  
        /// 下载的进度百分比  
        /// </summary>  
        public string RateOfProgress
        {
            get
            {
                return __progressText;
            }
            set
            {
                if (value != __progressText)
                {
                    __progressText = value;
                    OnPropertyChanged("RateOfProgress");
                }
            }
        }

        /// <summary>  
        /// 当前的速度KB/秒  
        /// </summary>  
        public string Speed
        {
            get
            {
                return __speed;
            }
            set
            {
                if (value != __speed)
                {
                    __speed = value;
                    OnPropertyChanged("Speed");
                }
            }
        }

        /// <summary>  
        /// 使用的线程数  
        /// </summary>  
        public int Threads
        {
            get
            {
                return __threadCount;
            }
            set
            {
                if (value != __threadCount)
                {
                    __threadCount = value;
                    OnPropertyChanged("Threads");
                }
            }
        }
        /// <summary>  
        /// 当前的状态  
        /// </summary>  
        public string Status
        {
            get
            {
                return __strStatus;
            }
            set
            {
                if (value != __strStatus)
                {
                    __strStatus = value;
                    OnPropertyChanged("Status");
                }
            }
        }
        /// <summary>  
        /// 日志  
        /// </summary>  
        public ILog Logger
        {
            get { return __logger; }
            // Replacing the logger only affects messages written after the call; until then the
            // class logger created in the field initialiser is used.
            set { __logger = value; }
        }

        public string RomID
        {
            get { return __romID; }
            set { __romID = value; }
        }

        public string CallbackTitle
        {
            get { return __callbackTitle; }
            set { __callbackTitle = value; }
        }

        public string CallbackServiceName
        {
            get { return __callbackServiceName; }
            set { __callbackServiceName = value; }
        }

        public string CallbackFunctionName
        {
            get { return __callbackFunctionName; }
            set { __callbackFunctionName = value; }
        }

        public string CallbackArgs
        {
            get { return __callbackArgs; }
            set { __callbackArgs = value; }
        }

        /// <summary>
        /// FileNames and HashCodes grow by one record per file on its first attempt, and they are
        /// appended together so their records stay in the same order.
        /// </summary>
        public string FileNames
        {
            get { return __fileNames; }
            set { __fileNames = value; }
        }
        public string HashCodes
        {
            get { return __hashCodes; }
            set { __hashCodes = value; }
        }

        public IHashCheck HashChecker
        {
            // This must be set before any entry that carries a hash code finishes, because
            // DownloadCompleted calls CheckFile on it without a null test.
            get { return __hashChecker; }
            set { __hashChecker = value; }
        }

        #endregion
        /// <summary>
        /// Raised when UrlList runs empty, either from DownloadCompleted after the last file or
        /// from SkipFile when the last remaining entries could not be fetched.
        /// </summary>
        public event EventHandler<DownloadTaskFinishedEventArgs> DownloadTaskFinished;

        public event PropertyChangedEventHandler PropertyChanged;

        #region   变量  
        /// <summary>  
        /// 文件URL集合  
        /// </summary>  
        private List<string> __urlList;

        /// <summary>
        /// Index 0 is the file in progress. An entry is removed only once it has been verified, has
        /// needed no check, or has been skipped.
        /// </summary>
        private List<string> UrlList
        {
            get { return __urlList; }
            set { __urlList = value; }
        }
        #endregion

        #region  成员变量  
        /// <summary>  
        /// 当前下载的文件名称  
        /// </summary>  
        private string __fileName;

        private string __fileCount;

        /// <summary>  
        /// 已经下载的字节数  
        /// </summary>  
        private double __receivedSize = 0;

        /// <summary>  
        /// 下载的总共的字节数  
        /// </summary>  
        private double __totalSize;

        /// <summary>  
        /// 下载的进度字符串  
        /// </summary>  
        private string __progressText;

        /// <summary>  
        /// 下载的速度  
        /// </summary>  
        private string __speed;

        /// <summary>  
        /// 使用的线程数  
        /// </summary>  
        private int __threadCount = 0;

        /// <summary>  
        /// 状态  
        /// </summary>  
        private string __strStatus;

        /// <summary>  
        /// 多线程下载器  
        /// </summary>  
        private MultiThreadedWebDownloader __webDownloader = null;

        /// <summary>  
        /// 总文件数  
        /// </summary>  
        private int __fileTotalCount = 0;

        /// <summary>  
        /// 完成的文件数  
        /// </summary>  
        private int __currentCount = 0;

        /// <summary>  
        /// 代理  
        /// </summary>  
        private System.Net.WebProxy __proxy;

        /// <summary>  
        /// 下载路径  
        /// </summary>  
        private string __downloadPath;

        /// <summary>  
        /// 是否为校验失败后的重新下载  
        /// </summary>  
        private bool __bVerifyRetry;

        /// <summary>  
        /// 上次刷新 速度  
        /// </summary>  
        private DateTime __lastRefreshDate;
        /// <summary>  
        /// 当前下载的URL条目  
        /// </summary>  
        private string __currentUrlEntry;

        /// <summary>  
        /// MD5校验码  
        /// </summary>  
        private string __md5Code;

        /// <summary>  
        /// 日志；调用者设置之前写入本类的日志  
        /// </summary>  
        private ILog __logger = LogManager.GetLogger(typeof(DownloadTask));

        /// <summary>  
        /// 当前文件校验失败的次数  
        /// </summary>  
        private int __verifyFailures;

        /// <summary>  
        /// 校验失败后重新下载的最多次数  
        /// </summary>  
        private const int MaxVerifyRetries = 3;


        private string __romID;

        private string __callbackTitle;

        private string __callbackServiceName;

        private string __callbackFunctionName;

        private string __callbackArgs;

        private string __fileNames;
        private string __hashCodes;
        private IHashCheck __hashChecker;
        #endregion

        #region 构造函数  


     
        /// <summary>  
        /// 构造函数  
        /// </summary>  
        /// <param name="urls">文件资源URL集合</param>  
        /// <param name="proxy">代理</param>  
        public DownloadTask(List<string> urls, System.Net.WebProxy proxy, string downloadPath, bool StartNow,string romID)
        {
            // The caller's list is stored as the same reference, not a copy, so entries removed
            // here also disappear from the caller's list.
            __urlList = urls;
            // Setting TotalSize to 100 turns Received into a percentage.
            TotalSize = 100;
            Status = StringUtils.ReadLang("TXT_STAUS_WAITING_DOW");
            RomID = romID;
            // The total is fixed at construction, so FileCount keeps showing the original count
            // (for example "3/5") while UrlList shrinks.
            this.__fileTotalCount = __urlList.Count;
            this.__currentCount = 0;
            this.__proxy = proxy;
            this.__downloadPath = downloadPath;
            this.__bVerifyRetry = false;
            // The folder is made first, so a download started now has somewhere to go.
            if (!System.IO.Directory.Exists(downloadPath))
            {
                System.IO.Directory.CreateDirectory(downloadPath);
            }
            // With StartNow false, the task waits until StartDownload is called. Until then
            // GetStatus reports Waiting because no downloader exists yet.
            if (StartNow)
            {
                StartDownloadNow();
            }
        }
        #endregion

        public void StartDownload()
        {
            // The bool result is discarded, so an empty list starts nothing and raises no event
            // here.
            StartDownloadNow();
        }

        public DownloadStatus GetStatus()
        {
            // A null downloader means nothing has started yet, or SkipFile has just cleared it,
            // and both cases count as Waiting.
            if (this.__webDownloader == null)
            {
                return DownloadStatus.Waiting;
            }
            return __webDownloader.Status;
        }

        public void Pause()
        {
            // These status guards make Pause and Resume do nothing when the state does not fit,
            // including before any downloader exists.
            if (GetStatus() == DownloadStatus.Downloading)
                __webDownloader.Pause();
        }

        public void Resume()
        {
            if (GetStatus() == DownloadStatus.Paused)
                __webDownloader.BeginResume();
        }

        public void Stop()
        {
            // Stop only cancels the current file. UrlList is left untouched.
            if (__webDownloader != null)
                __webDownloader.Cancel();
        }


        private bool StartDownloadNow()
        {
            // False tells the callers (DownloadCompleted and SkipFile) that the queue is empty and
            // the task is finished.
            if (this.UrlList.Count <= 0)
            {
                return false;
            }
            Logger.Info("开始下载");

            string downloadFile = this.UrlList[0];
            string[] urlinfo = downloadFile.Split(new string[] { "***" }, StringSplitOptions.RemoveEmptyEntries);

            string url = urlinfo[0];
            string strName = "";
            if (urlinfo.Length>1)
            {
                strName = urlinfo[1];
            }
            string code = "";
            if (urlinfo.Length > 2)
            {
               code = urlinfo[2];
            }

            // The exact entry string is kept so that UrlList.Remove later deletes this entry
            // rather than whatever is at the head.
            __currentUrlEntry = UrlList[0];
            __md5Code = code;

            //创建下载器  
            __webDownloader = new MultiThreadedWebDownloader(url);
            // Every file, including a verify retry, gets a new downloader with the task's proxy
            // and its own handler subscriptions.
            __webDownloader.Proxy = __proxy;

            __webDownloader.StatusChanged += new EventHandler(StatusChanged);
            __webDownloader.DownloadProgressChanged += new EventHandler<DownloadProgressChangedEventArgs>(DownloadProgressChanged);
            __webDownloader.DownloadCompleted += new EventHandler<DownloadCompletedEventArgs>(DownloadCompleted);

            try
            {
                string szFileMame = "";
                // CheckUrl contacts the server before the download starts. If it throws, or the
                // name cannot be built, the catch below skips the entry.
                __webDownloader.CheckUrl(out szFileMame);
                //如果服务器没有给出文件名,使用URL中的文件名  
                if (string.IsNullOrEmpty(szFileMame))
                {
                    FileName = __webDownloader.Url.Segments[__webDownloader.Url.Segments.Length - 2].Replace("/", "_") + __webDownloader.Url.Segments.Last();
                }
                else
                {
                    // GetFileName keeps only the last part of the name the server sent, so any
                    // directory parts in it cannot leave downloadPath.
                    FileName = __webDownloader.Url.Segments[__webDownloader.Url.Segments.Length - 2].Replace("/", "_") + System.IO.Path.GetFileName(szFileMame);
                }

                // On a verify retry the record already exists, so nothing is appended again and
                // each file is listed only once.
                if (!this.__bVerifyRetry)
                {
                    FileNames = FileNames + "file:ftp#890<" + FileName + "#890#02#df#6d#28#cf#87#89#42#01#d0#f4#99#49#7b#72>" + strName;

                    // HashCodes starts out null, and string concatenation treats null as empty, so
                    // the first append simply yields "#890#" plus the code.
                    HashCodes = HashCodes + "#890#"+code;
                }
            }
            catch
            {
                // CheckUrl or the name derivation failed. FileName now holds the message text, and
                // the file is skipped.
                FileName = string.Format( StringUtils.ReadLang("TXT_CANT_DOWNLOADED"), __currentUrlEntry);
                Logger.Error(StringUtils.ReadLang("TXT_CANT_DOWNLOADED") + __currentUrlEntry);
                return SkipFile();
            }
            Logger.Info("正在下载:" + FileName);

            try
            {
                // Files left at both the final and the temporary name are removed first. File.Move
                // in DownloadCompleted would throw if the final name already existed.
                if (System.IO.File.Exists(__downloadPath + FileName))
                {
                    System.IO.File.Delete(__downloadPath + FileName);
                }
                if (System.IO.File.Exists(__downloadPath + FileName + StringUtils.ReadLang("TXT_CHANGE_ENABLED")))
                {
                    System.IO.File.Delete(__downloadPath + FileName + StringUtils.ReadLang("TXT_CHANGE_ENABLED"));
                }
                // Data is written under the final name plus a suffix from the language file, and
                // it gets the plain name only after it finishes. downloadPath is joined by plain
                // concatenation, so it must end with a path separator.
                __webDownloader.DownloadPath = __downloadPath + FileName + StringUtils.ReadLang("TXT_CHANGE_ENABLED");
                //启动下载  
                __webDownloader.BeginDownload();
            }
            catch (Exception ex)
            {
                FileName = ex.Message;
                Logger.Error("下载失败:" + ex.Message);
                return SkipFile();
            }

            // __currentCount counts files started, not files finished, so a retry of the same file
            // neither counts again nor resets its failure tally.
            if (!this.__bVerifyRetry)
            {
                __currentCount++;
                __verifyFailures = 0;
            }
            // The retry flag covers exactly one start, so the next file is treated as new.
            this.__bVerifyRetry = false;

            //开始计数  
            FileCount = StringUtils.ReadLang("TXT_FILE_DOW") + __currentCount + "/" + __fileTotalCount;

            return true;
        }

        /// <summary>
        /// The head entry cannot be downloaded: it is counted, shown in Status, dropped from UrlList
        /// and the next entry starts. With none left the task ends and raises DownloadTaskFinished,
        /// so the queue goes on. Always returns true, as the task has been dealt with.
        /// </summary>
        private bool SkipFile()
        {
            // A file that was already counted, and is now skipped during a verify retry, is not
            // counted a second time.
            if (!this.__bVerifyRetry)
            {
                __currentCount++;
            }
            this.__bVerifyRetry = false;
            Status = string.Format(StringUtils.ReadLang("TXT_CANT_DOWNLOADED"), __currentUrlEntry);
            UrlList.Remove(__currentUrlEntry);
            // No downloader counts as Waiting, so this task no longer holds the queue.
            __webDownloader = null;
            // This recursion walks through failing entries until one starts or the list is empty.
            // Since SkipFile returns true, a caller's StartDownloadNow also returns true, so only
            // this place raises the finished event in that case.
            if (!StartDownloadNow() && DownloadTaskFinished != null)
            {
                DownloadTaskFinished(this, new DownloadTaskFinishedEventArgs());
            }
            return true;
        }

        /// <summary>
        /// The result is a number with two decimals and no unit. For 1,572,864 bytes, the value is
        /// above 1024², giving 1.5 MB, which is returned as "1.50". 512 bytes is returned as "512".
        /// </summary>
        private  string FormatFileSize(long bytes)
        {
            double tempFile;
            const double KB = 1024d;
            if (bytes > Math.Pow(KB, 3))               //if per Gb  
            {
                double tempGb = bytes / Math.Pow(KB, 3);
               
                // Above 1024 GB the value is divided once more, so 2048 GB becomes "2.00".
                if (tempGb > KB)
                {
                    tempFile = tempGb / KB;
                   
                    
                    return tempFile.ToString("f2");
                   
                }
                else
                {
                    tempFile = tempGb;
                    return tempFile.ToString("f2");
                }                                           //save 2 decimal value    
            }
            if (bytes > Math.Pow(KB, 2))               //if per Mb  
            {
                double tempMb = bytes / Math.Pow(KB, 2);
                if (tempMb > KB)
                {
                    tempFile = tempMb / KB;


                    return tempFile.ToString("f2");
                }
                else
                {
                    tempFile = tempMb;
                    return tempFile.ToString("f2");
                }                  //per byte is Mb                                
            }
            if (bytes > KB)           //if pre byte is Kb                      
            {
                return (bytes / KB).ToString("f2");
            }
            return bytes.ToString();
        }

        private void OnPropertyChanged(string propertyName)
        {
            // Taking a local copy of the delegate means a handler removed after the null check
            // cannot cause a null call.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #region 事件处理方法  

        /// <summary>  
        /// 从 Internet 接收下一批数据时引发  
        /// </summary>  
        /// <param name="sender">引发该事件的对象</param>  
        /// <param name="e">包含事件数据的对象</param>  
        void DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            // Invoke runs the update on the UI thread and blocks the downloader's thread until it
            // finishes. Updates are limited to one per second, and because the first timestamp is
            // DateTime.MinValue the first event always updates. Received works out overall
            // progress: with file 2 of 4 half done it is ((2-1)/4 + 50/(4·100))·100 = 37.5, and
            // ToInt32 rounds that to 38.
            System.Windows.Application.Current.Dispatcher.Invoke(new System.Action(() =>
            {
                //每秒刷新一次  
                if (System.DateTime.Now > __lastRefreshDate.AddSeconds(1))
                {
                    //计算进度和速度  
                    Received = Convert.ToInt32(((Convert.ToDouble(__currentCount) - 1) / Convert.ToDouble(__fileTotalCount) + Convert.ToDouble(e.ReceivedSize) / Convert.ToDouble(__fileTotalCount * e.TotalSize)) * 100);

                    // The speed in KB; the unit text comes from the language file.
                    Speed = (e.DownloadSpeed / 1024d).ToString("f2") + StringUtils.ReadLang("TXT_LAB_SPEED_KB");

                    // Shows bytes of the current file only, for example "1.50/3.00".
                    RateOfProgress = FormatFileSize(e.ReceivedSize) + "/" + FormatFileSize(e.TotalSize);

                    // Shows the thread count as the downloader reports it right now.
                    Threads = __webDownloader.DownloadThreadsCount;

                    __lastRefreshDate = System.DateTime.Now;
                }
            }));
        }  

        /// <summary>  
        /// 下载文件完毕引发  
        /// </summary>  
        /// <param name="sender">引发该事件的对象</param>  
        /// <param name="e">包含事件数据的对象</param>  
        void DownloadCompleted(object sender, DownloadCompletedEventArgs e)//Event用来下载文件完成后调用
        {
            System.Windows.Application.Current.Dispatcher.Invoke(new System.Action(() =>
            {
                // The finished temporary file gets its final name before the check, so the hash is
                // computed on the final file.
                System.IO.File.Move(__downloadPath + FileName + StringUtils.ReadLang("TXT_CHANGE_ENABLED"), __downloadPath + FileName);

                Logger.Info("Complete Unify" + FileName + "!");

                // With no code in the entry, no check is done and the file counts as done.
                if (__md5Code.Trim() != "")
                {
                    Status = StringUtils.ReadLang("TXT_DOWN_END_UNIFY");
                    // On success, removing the entry moves the head of the list to the next file.
                    if (HashChecker.CheckFile(__downloadPath + FileName, __md5Code))
                    {
                        Status = StringUtils.ReadLang("TXT_MD5VALIDATE_SUCCESS");
                        Logger.Info("File " + FileName + " verified.");
                        UrlList.Remove(__currentUrlEntry);
                    }
                    else
                    {
                        Status = StringUtils.ReadLang("TXT_MD5VALIDATE_FAILED");
                        Logger.Warn( FileName + "Verification failed:");
                        //校验失败,重新下载当前文件  
                        __bVerifyRetry = true;
                        // After MaxVerifyRetries downloads that all fail the check, the file is
                        // given up and the queue goes on.
                        if (++__verifyFailures > MaxVerifyRetries)
                        {
                            // The failure tally is raised before the comparison, so failures 1 to
                            // 3 trigger new downloads and the fourth failure skips the file: at
                            // most four attempts in total.
                            SkipFile();
                            return;
                        }
                        // The entry stays at the head with the retry flag set, so StartDownloadNow
                        // downloads the same file again without counting it twice.
                        StartDownloadNow();
                        return;
                    }
                }
                else
                {
                    // The file is accepted without a check.
                    UrlList.Remove(__currentUrlEntry);
                }

                //如果全部下载完  
                if (!StartDownloadNow())
                {
                    // Fills the progress to 100 once no entry remains, whatever the last throttled
                    // update showed.
                    Received = TotalSize;
                    Status = StringUtils.ReadLang("TXT_DOWN_ALL_FILE");
                    Logger.Info("End:" + FileName);
                    // The event is raised here only when the last file finished normally. Skips
                    // that empty the list raise it from SkipFile instead.
                    if (DownloadTaskFinished != null)
                    {
                        DownloadTaskFinished(this, new DownloadTaskFinishedEventArgs());
                    }
                }
            }));
        }  

        /// <summary>  
        /// 状态改变时引发(下载->暂停->取消->下载完成)  
        /// </summary>  
        /// <param name="sender">引发该事件的对象</param>  
        /// <param name="e">包含事件数据的对象</param>  
        void StatusChanged(object sender, EventArgs e)
        {
            System.Windows.Application.Current.Dispatcher.Invoke(new System.Action(() =>
            {
                string strStatus = string.Empty;
                // Each downloader state maps to a text from the language file. A state not listed
                // leaves the status text empty.
                switch (__webDownloader.Status)
                {
                    case DownloadStatus.Downloading:
                        strStatus =StringUtils.ReadLang("TXT_STAUS_DOWN");
                        break;
                    case DownloadStatus.Paused:
                        strStatus = StringUtils.ReadLang("TXT_STAUS_PAUSED");
                        break;
                    case DownloadStatus.Waiting:
                        strStatus = StringUtils.ReadLang("TXT_STAUS_WAITING_DOW");
                        break;
                    case DownloadStatus.Canceled:
                        strStatus =StringUtils.ReadLang("TXT_STAUS_CANCEL");
                        break;
                    case DownloadStatus.Initialized:
                        strStatus = StringUtils.ReadLang("TXT_STAUS_INIT");
                        break;
                    case DownloadStatus.Completed:
                        strStatus = StringUtils.ReadLang("TXT_STAUS_COMPLETED");
                        break;
                    case DownloadStatus.Canceling:
                        strStatus = StringUtils.ReadLang("TXT_STAUS_CANCELLING");
                        break;
                    case DownloadStatus.Pausing:
                        strStatus = StringUtils.ReadLang("TXT_STAUS_PAUSING");
                        break;
                }
                // The log line is built from language-file texts, the file name and the new state
                // text.
                Logger.Info(StringUtils.ReadLang("TXT_TST") + FileName + " ]" + StringUtils.ReadLang("TXT_TST_STATE") + strStatus);
                // Status receives the mapped text. Because the setter ignores unchanged values,
                // repeated events with the same state send no new notification.
                Status = strStatus;
            }));
        }  


        #endregion
    }
}
