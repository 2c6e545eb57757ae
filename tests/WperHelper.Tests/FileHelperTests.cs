/*
 * Checks that FileHelper copies embedded resources to disk. Each test builds FileNameType entries
 * whose resource name is "WperSetup.Client." plus the file name, then passes them with a target
 * folder to FileHelper. It subscribes to MainProcessing, FileReleaseProcessing and
 * FileReleaseCompleted and calls ReleaseFiles. The written files are compared with bytes read
 * straight from FileHelper's assembly through Embedded. Each test instance gets its own temporary
 * folder, which the constructor creates and Dispose deletes with everything in it.
 */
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
        /// <summary>
        /// The trailing separator lets targets be built by plain concatenation, as in folder +
        /// "install" + separator. xUnit makes a new instance for each test, so each test gets a
        /// fresh Guid folder.
        /// </summary>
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
            // The resource name is the file name with the "WperSetup.Client." prefix, the same
            // rule ConfigFiles applies to each config line.
            return new FileNameType(name, string.Format("WperSetup.Client.{0}", name), "");
        }

        private static byte[] Embedded(string name)
        {
            using (Stream stream = typeof(FileHelper).Assembly.GetManifestResourceStream(name))
            using (MemoryStream copy = new MemoryStream())
            {
                // A name with no matching resource gives a null stream, so the copy throws here
                // rather than returning an empty array.
                stream.CopyTo(copy);
                return copy.ToArray();
            }
        }

        /// <summary>
        /// Every "name|value" line of the embedded config.cfg, as the setup window reads it. A name
        /// holds Windows separators; the build on this machine writes its own separator into the
        /// resource name, and the file name takes it too.
        /// </summary>
        private static List<FileNameType> ConfigFiles()
        {
            List<FileNameType> files = new List<FileNameType>();
            using (StreamReader reader = new StreamReader(typeof(FileHelper).Assembly.GetManifestResourceStream("WperSetup.config.cfg")))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    // Lines starting with ';' are skipped. A line without '|' is taken whole as a
                    // name.
                    if (line.StartsWith(";")) continue;
                    // Only the part before the first '|' is kept. On a system whose separator is
                    // '/', "Images\a.jpg|x" becomes "Images/a.jpg", and the resource name takes
                    // the same converted path.
                    string name = line.Split('|')[0].Replace('\\', Path.DirectorySeparatorChar);
                    files.Add(new FileNameType(name, "WperSetup.Client." + name, ""));
                }
            }
            return files;
        }

        [Fact]
        public void ReleaseFilesWritesEveryConfigFileIntoANewFolderAndReportsItsProgress()
        {
            List<FileNameType> files = ConfigFiles();
            string install = folder + "install" + Path.DirectorySeparatorChar;
            // NeedReport turns on the progress events; the second test shows none fire without it.
            FileHelper helper = new FileHelper(files, install) { NeedReport = true };
            List<string> main = new List<string>();
            List<int> released = new List<int>();
            int completed = 0;
            // Records index, count and name so that order and numbering can be compared below.
            helper.MainProcessing += (s, e) => main.Add(e.CurrentFileIndex + "/" + e.FileCount + " " + e.CurrentFile);
            helper.FileReleaseProcessing += (s, e) => released.Add(e.ReleasedSize);
            helper.FileReleaseCompleted += s => completed++;

            helper.ReleaseFiles();

            // Confirms the config holds at least one nested entry whose separator was converted,
            // so writing into a subfolder is exercised.
            Assert.Contains(files, f => f.Name.EndsWith("Nokia.jpg") && f.Name.Contains(Path.DirectorySeparatorChar));
            // Expects one MainProcessing per file, in list order and numbered from 1. For three
            // files that is "1/3 a", "2/3 b", "3/3 c".
            Assert.Equal(files.Select((f, i) => (i + 1) + "/" + files.Count + " " + f.Name), main);
            foreach (FileNameType file in files)
            {
                byte[] bytes = Embedded(file.AssemblyFileName);
                Assert.Equal(bytes, System.IO.File.ReadAllBytes(install + file.Name));
                // The sub bar reaches each file's size; an empty file reports nothing.
                Assert.True(bytes.Length == 0 || released.Contains(bytes.Length));
            }
            // FileReleaseCompleted fires once for the whole batch, not once per file.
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

            // "second-" acts as a name prefix inside folder, so the file would land at folder +
            // "second-Downloader.lang.txt". The missing first resource stops the run before that
            // file is written, and no completion event is raised.
            FileHelper missing = new FileHelper(new List<FileNameType> { File("NoSuch.dll"), File("Downloader.lang.txt") }, folder + "second-");
            missing.FileReleaseCompleted += s => completed++;
            missing.ReleaseFiles();
            Assert.Equal(1, completed);
            Assert.False(System.IO.File.Exists(folder + "second-Downloader.lang.txt"));
        }
    }
}
