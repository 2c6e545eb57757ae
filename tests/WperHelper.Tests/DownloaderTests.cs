/*
 * Tests the downloader library against an in-process TestHttpServer that serves a fixed random
 * payload, built with range support on or off and a second number that is either 0 or 20.
 * MultiThreadedWebDownloader runs on its own threads, so each test starts it, polls Status or an
 * event counter with a 20-second limit, and only then checks the bytes on disk and the server's
 * counters Gets, RangeGets and Sent. DownloadTask is checked with URLs that cannot be fetched, and
 * FinishedTask is checked by a round trip through its one-line info string. Each test deletes its
 * temp file or folder afterwards.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Downloader;
using Downloader.DownLoadHelper;
using Xunit;

namespace WperHelper.Tests
{
    public class DownloaderTests
    {
        /// <summary>
        /// 1024 * 1024 + 17 gives 1,048,593 bytes. Seed 7 yields the same bytes on every run, so a
        /// failed comparison can be reproduced.
        /// </summary>
        private static byte[] MakeFile()
        {
            byte[] data = new byte[1024 * 1024 + 17];
            new Random(7).NextBytes(data);
            return data;
        }

        [Fact]
        public void DownloadsTheWholeFileOverSeveralRangesOnce()
        {
            byte[] data = MakeFile();
            string path = Path.GetTempFileName();
            using (TestHttpServer server = new TestHttpServer(data, true, 0))
            {
                // The handler may run on a download thread rather than the test's thread, so the
                // count is raised with Interlocked.
                int completed = 0;
                MultiThreadedWebDownloader downloader = new MultiThreadedWebDownloader(server.Url) { DownloadPath = path };
                string name;
                // CheckUrl is called before BeginDownload and returns the name through its out
                // parameter. The completion handler is attached only after it.
                downloader.CheckUrl(out name);
                downloader.DownloadCompleted += (s, e) => Interlocked.Increment(ref completed);
                downloader.BeginDownload();

                // SpinUntil returns false once 20000 ms pass, so a stalled download fails this
                // assert instead of hanging the test run.
                Assert.True(SpinWait.SpinUntil(() => downloader.Status == DownloadStatus.Completed, 20000));
                // The pause gives a second DownloadCompleted time to arrive if one were raised,
                // before completed is compared with 1.
                Thread.Sleep(200);
                Assert.Equal("rom v2.zip", name);
                Assert.Equal(data, File.ReadAllBytes(path));
                Assert.Equal(1, completed);
                Assert.True(downloader.DownloadThreadsCount > 1);
                // Equal counts mean each thread's range was requested exactly once, with no
                // retries or overlaps.
                Assert.Equal(downloader.DownloadThreadsCount, server.RangeGets);
            }
            File.Delete(path);
        }

        [Fact]
        public void DownloadsWithOneStreamWhenRangesAreRefused()
        {
            byte[] data = MakeFile();
            string path = Path.GetTempFileName();
            using (TestHttpServer server = new TestHttpServer(data, false, 0))
            {
                MultiThreadedWebDownloader downloader = new MultiThreadedWebDownloader(server.Url) { DownloadPath = path };
                downloader.BeginDownload();

                Assert.True(SpinWait.SpinUntil(() => downloader.Status == DownloadStatus.Completed, 20000));
                Assert.Equal(data, File.ReadAllBytes(path));
                Assert.Equal(1, downloader.DownloadThreadsCount);
                Assert.Equal(1, server.Gets);
            }
            File.Delete(path);
        }

        [Fact]
        public void PauseThenResumeGoesOnWhereThePauseStopped()
        {
            byte[] data = MakeFile();
            string path = Path.GetTempFileName();
            using (TestHttpServer server = new TestHttpServer(data, true, 20))
            {
                MultiThreadedWebDownloader downloader = new MultiThreadedWebDownloader(server.Url) { DownloadPath = path };
                ManualResetEvent progressed = new ManualResetEvent(false);
                // The first progress report shows that bytes are flowing, so the pause below lands
                // in the middle of a transfer.
                downloader.DownloadProgressChanged += (s, e) => progressed.Set();
                downloader.BeginDownload();
                Assert.True(progressed.WaitOne(20000));

                downloader.Pause();
                Assert.True(SpinWait.SpinUntil(() => downloader.Status == DownloadStatus.Paused, 20000));
                // Gets is read once the status is Paused. Requests numbered above this snapshot
                // belong to the resume, which the Sent sum below relies on.
                int gets = server.Gets;
                downloader.BeginResume();

                Assert.True(SpinWait.SpinUntil(() => downloader.Status == DownloadStatus.Completed, 20000));
                Assert.Equal(data, File.ReadAllBytes(path));
                // With the 1,048,593-byte payload, the range check below passes only if the resume
                // sent between 1 and 1,048,592 bytes: some data, but never the whole file again.
                Assert.True(server.Gets > gets);
                // Only what the pause left was fetched again.
                Assert.InRange(server.Sent.Where(p => p.Key > gets).Sum(p => p.Value), 1, data.Length - 1);
            }
            File.Delete(path);
        }

        [Fact]
        public void DownloadOfUnknownLengthStaysPausedThenCompletesWithTheServersBytes()
        {
            byte[] data = MakeFile();
            string path = Path.GetTempFileName();
            using (TestHttpServer server = new TestHttpServer(data, false, 20) { SendLength = false })
            {
                MultiThreadedWebDownloader downloader = new MultiThreadedWebDownloader(server.Url) { DownloadPath = path };
                List<long> totals = new List<long>();
                int completed = 0;
                downloader.DownloadProgressChanged += (s, e) => totals.Add(e.TotalSize);
                downloader.DownloadCompleted += (s, e) => Interlocked.Increment(ref completed);
                downloader.BeginDownload();
                // Waiting until the file on disk is non-empty ensures some bytes were written
                // before Pause, so the pause really happens mid-stream.
                Assert.True(SpinWait.SpinUntil(() => new FileInfo(path).Length > 0, 20000));

                downloader.Pause();
                Assert.True(SpinWait.SpinUntil(() => downloader.Status == DownloadStatus.Paused, 20000));
                // Status is checked again after 300 ms, so a download that leaves Paused or
                // completes by itself fails here.
                Thread.Sleep(300);
                Assert.Equal(DownloadStatus.Paused, downloader.Status);
                Assert.Equal(0, completed);
                downloader.BeginResume();

                // completed is written on another thread, so it is read with Volatile.Read to see
                // the latest value.
                Assert.True(SpinWait.SpinUntil(() => Volatile.Read(ref completed) == 1, 20000));
                Assert.Equal(DownloadStatus.Completed, downloader.Status);
                // The last assertion compares totals item by item with a one-element array: the
                // whole run must report progress exactly once, with TotalSize 1,048,593.
                Assert.Equal(data, File.ReadAllBytes(path));
                // DownloadTask divides by the total: every report it gets carries one.
                Assert.Equal(new long[] { data.Length }, totals);
            }
            File.Delete(path);
        }

        [Fact]
        public void FilesThatCannotStartAreSkippedAndTheTaskEnds()
        {
            // A fresh GUID folder per run. The trailing separator is needed because the test
            // builds paths below it by string concatenation.
            string folder = Path.Combine(Path.GetTempPath(), "dl-" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
            System.Net.Sockets.TcpListener probe = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            probe.Start();
            // The probe binds a free loopback port and then stops, so nothing is listening there
            // when the task tries this URL.
            string refused = string.Format("http://127.0.0.1:{0}/roms/a.zip", ((System.Net.IPEndPoint)probe.LocalEndpoint).Port);
            probe.Stop();
            try
            {
                // Started at once, before any logger is set: the server cannot be reached.
                DownloadTask now = new DownloadTask(new List<string> { refused }, null, folder, true, "");
                // A file that cannot start is reported in Status as the failure prefix followed by
                // its URL.
                Assert.Equal("无法下载：" + refused, now.Status);
                // A failed start leaves the task in Waiting rather than any failed or completed
                // state.
                Assert.Equal(DownloadStatus.Waiting, now.GetStatus());

                // The second file's name is taken by a folder, so its download cannot begin.
                using (TestHttpServer server = new TestHttpServer(MakeFile(), true, 0))
                {
                    // The directory sits at the path the second file's download would be written
                    // to, so creating that file fails before any request.
                    Directory.CreateDirectory(folder + "roms_rom v2.zip.download");
                    DownloadTask task = new DownloadTask(new List<string> { refused, server.Url }, null, folder, false, "");
                    int finished = 0;
                    task.DownloadTaskFinished += (s, e) => finished++;
                    task.StartDownload();

                    // DownloadTaskFinished fires once even though neither file downloaded. Status
                    // names the last URL that failed.
                    Assert.Equal(1, finished);
                    Assert.Equal(DownloadStatus.Waiting, task.GetStatus());
                    Assert.Equal("无法下载：" + server.Url, task.Status);
                    // Zero GETs shows the second file failed before contacting the server.
                    Assert.Equal(0, server.Gets);
                }
            }
            finally
            {
                // Deleted recursively, because the folder holds the directory made above.
                if (Directory.Exists(folder)) Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void FinishedTaskInfoLineReadsBackTheSixFields()
        {
            FinishedTask task = new FinishedTask("运行", "NokiaFlasher", "FlashReady", "a|b", "file:ftp#890<x#890#02>rom\r\n", "12");
            FinishedTask read = new FinishedTask(task.GetInfoString());
            Assert.DoesNotContain("\n", task.GetInfoString());
            Assert.Equal(new[] { "运行", "NokiaFlasher", "FlashReady", "a|b", "file:ftp#890<x#890#02>rom\r\n", "12" },
                new[] { read.CallbackTitle, read.CallbackServiceName, read.CallbackFunctionName, read.CallbackArgs, read.FileNames, read.RomID });

            // Six empty fields must still read back as six empty strings, not as fewer fields or
            // nulls.
            FinishedTask empty = new FinishedTask(new FinishedTask("", "", "", "", "", "").GetInfoString());
            Assert.Equal(new[] { "", "", "", "", "", "" },
                new[] { empty.CallbackTitle, empty.CallbackServiceName, empty.CallbackFunctionName, empty.CallbackArgs, empty.FileNames, empty.RomID });
        }
    }
}
