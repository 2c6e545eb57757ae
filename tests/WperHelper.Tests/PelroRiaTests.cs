/*
 * Checks the CRC32 class against the well-known CRC-32 check value for the ASCII digits 1 through
 * 9. It also checks Hash.HashFile against the MD5 and SHA-1 digests of "abc", which come back as
 * lowercase hex.
 */
using System;
using System.IO;
using System.Text;
using PelroRia.CheckClass;
using Xunit;

namespace WperHelper.Tests
{
    public class PelroRiaTests
    {
        [Fact]
        public void Crc32GivesTheStandardCheckValueAndRewindsTheStream()
        {
            MemoryStream stream = new MemoryStream(Encoding.ASCII.GetBytes("123456789"));

            Assert.Equal(0xCBF43926u, new CRC32().GetCrc32(stream));
            // GetCrc32 leaves the stream back at position 0, so it can be read again; an empty
            // stream gives 0.
            Assert.Equal(0, stream.Position);
            Assert.Equal(0u, new CRC32().GetCrc32(new MemoryStream()));
        }

        [Fact]
        public void HashFileGivesMd5AndSha1OfTheFile()
        {
            string path = Path.GetTempFileName();
            File.WriteAllText(path, "abc");
            try
            {
                Assert.Equal("900150983cd24fb0d6963f7d28e17f72", Hash.HashFile(path, "MD5"));
                Assert.Equal("a9993e364706816aba3e25717850c26c9cd0d89d", Hash.HashFile(path, "SHA1"));
                // An unknown algorithm name raises ApplicationException instead of returning a
                // value.
                Assert.Throws<ApplicationException>(() => Hash.HashFile(path, "NoSuchHash"));
            }
            finally
            {
                File.Delete(path);
            }
        }
    }
}
