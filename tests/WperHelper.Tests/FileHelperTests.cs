using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using WperSetup.Common;
using Xunit;

namespace WperHelper.Tests
{
    public class FileHelperTests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), "wpersetup-" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;

        public FileHelperTests()
        {
            Directory.CreateDirectory(folder);
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        private static FileNameType File(string name)
        {
            return new FileNameType(name, string.Format("WperSetup.Client.{0}", name), "");
        }

        private static byte[] Embedded(string name)
        {
            using (Stream stream = typeof(FileHelper).Assembly.GetManifestResourceStream("WperSetup.Client." + name))
            using (MemoryStream copy = new MemoryStream())
            {
                stream.CopyTo(copy);
                return copy.ToArray();
            }
        }

        [Fact]
        public void ReleaseFilesWritesEachFileAndReportsItsProgress()
        {
            FileHelper helper = new FileHelper(new List<FileNameType> { File("Downloader.lang.txt"), File("WperHelper.Core.dll") }, folder) { NeedReport = true };
            List<string> main = new List<string>();
            List<int> released = new List<int>();
            int completed = 0;
            helper.MainProcessing += (s, e) => main.Add(e.CurrentFileIndex + "/" + e.FileCount + " " + e.CurrentFile);
            helper.FileReleaseProcessing += (s, e) => released.Add(e.ReleasedSize);
            helper.FileReleaseCompleted += s => completed++;

            helper.ReleaseFiles();

            Assert.Equal(new[] { "1/2 Downloader.lang.txt", "2/2 WperHelper.Core.dll" }, main);
            Assert.Equal(Embedded("Downloader.lang.txt"), System.IO.File.ReadAllBytes(folder + "Downloader.lang.txt"));
            Assert.Equal(Embedded("WperHelper.Core.dll"), System.IO.File.ReadAllBytes(folder + "WperHelper.Core.dll"));
            Assert.Contains(Embedded("Downloader.lang.txt").Length, released);
            Assert.Equal(Embedded("WperHelper.Core.dll").Length, released.Last());
            Assert.Equal(1, completed);
        }

        [Fact]
        public void ReleaseFilesReportsNothingUnlessAskedAndStopsAtAMissingResource()
        {
            FileHelper quiet = new FileHelper(new List<FileNameType> { File("Downloader.lang.txt") }, folder);
            int events = 0, completed = 0;
            quiet.MainProcessing += (s, e) => events++;
            quiet.FileReleaseProcessing += (s, e) => events++;
            quiet.FileReleaseCompleted += s => completed++;
            quiet.ReleaseFiles();
            Assert.Equal(0, events);
            Assert.Equal(1, completed);

            FileHelper missing = new FileHelper(new List<FileNameType> { File("NoSuch.dll"), File("Downloader.lang.txt") }, folder + "second-");
            missing.FileReleaseCompleted += s => completed++;
            missing.ReleaseFiles();
            Assert.Equal(1, completed);
            Assert.False(System.IO.File.Exists(folder + "second-Downloader.lang.txt"));
        }
    }
}
