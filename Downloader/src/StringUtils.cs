using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Downloader
{
    /// <summary>
    /// The part's texts, read from Downloader.lang.txt beside the assembly: one "KEY=text" a line.
    /// </summary>
    public static class StringUtils
    {
        private static Dictionary<string, string> _texts;

        /// <summary>
        /// The text of key; a key the file lacks comes back as it is.
        /// </summary>
        public static string ReadLang(string key)
        {
            if (_texts == null)
            {
                Dictionary<string, string> texts = new Dictionary<string, string>();
                string file = Path.Combine(Path.GetDirectoryName(typeof(StringUtils).Assembly.Location), "Downloader.lang.txt");
                foreach (string line in File.ReadAllLines(file, Encoding.UTF8))
                {
                    int index = line.IndexOf('=');
                    if (index > 0)
                    {
                        texts[line.Substring(0, index)] = line.Substring(index + 1);
                    }
                }
                _texts = texts;
            }
            string text;
            return _texts.TryGetValue(key, out text) ? text : key;
        }
    }
}
