/*
 * Turns a file or a string into a lowercase hex digest, using a hash algorithm chosen by name at
 * run time. HashFile passes an open file stream and HashString passes UTF-8 bytes to a HashData
 * overload, which creates the algorithm and throws when the name is unknown. The digest bytes then
 * go through ByteArrayToHexString.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace PelroRia.CheckClass
{
    public static class Hash
    {
        public static string HashFile(string fileName, string algName)
        {
            FileStream fs = new FileStream(fileName, FileMode.Open, FileAccess.Read);
            byte[] hashBytes = HashData(fs, algName);
            fs.Close();
            return ByteArrayToHexString(hashBytes);
        }

        public static string HashString(string text, string algName)
        {
            byte[] hashBytes = HashData(Encoding.UTF8.GetBytes(text), algName);
            return ByteArrayToHexString(hashBytes);
        }

        private static byte[] HashData(Stream stream, string algName)
        {
            // HashAlgorithm.Create returns null for a name it does not know, so a bad name becomes
            // an exception here instead of a null call below.
            HashAlgorithm alg = HashAlgorithm.Create(algName);
            if (alg == null)
            {
                throw new ApplicationException("Unknow hash algorithm specified");
            }
            return alg.ComputeHash(stream);
        }

        private static byte[] HashData(byte[] binaryData, string algName)
        {
            HashAlgorithm alg = HashAlgorithm.Create(algName);
            if (alg == null)
            {
                throw new ApplicationException("Unknow hash algorithm specified");
            }
            return alg.ComputeHash(binaryData);
        }

        public static string ByteArrayToHexString(byte[] ba)
        {
            // BitConverter.ToString writes bytes as "1A-2B"; removing the dashes and lowering the
            // case gives "1a2b", so MD5 yields 32 characters and SHA1 yields 40.
            return BitConverter.ToString(ba).Replace("-", "").ToLower();
        }
    }
}
