/*
 * Holds a finished download's callback details and round-trips them through one text line, each
 * field escaped with Uri.EscapeDataString and joined with "|".
 */
using System;
using System.Linq;

namespace Downloader
{
    /// <summary>
    /// A finished download with the callback that runs its files.
    /// </summary>
    public class FinishedTask
    {
        public FinishedTask(string callbackTitle, string callbackServiceName, string callbackFunctionName,
                            string callbackArgs, string fileNames, string romID)
        {
            CallbackTitle = callbackTitle;
            CallbackServiceName = callbackServiceName;
            CallbackFunctionName = callbackFunctionName;
            CallbackArgs = callbackArgs;
            FileNames = fileNames;
            RomID = romID;
        }

        /// <summary>
        /// Reads back a line that GetInfoString wrote.
        /// </summary>
        public FinishedTask(string info)
        {
            // Splitting on "|" is safe because escaping turns any "|" inside a field into "%7C"; a
            // line with fewer than six fields throws IndexOutOfRangeException.
            string[] fields = info.Split('|').Select(Uri.UnescapeDataString).ToArray();
            CallbackTitle = fields[0];
            CallbackServiceName = fields[1];
            CallbackFunctionName = fields[2];
            CallbackArgs = fields[3];
            FileNames = fields[4];
            RomID = fields[5];
        }

        public string CallbackTitle { get; set; }

        public string CallbackServiceName { get; set; }

        public string CallbackFunctionName { get; set; }

        public string CallbackArgs { get; set; }

        public string FileNames { get; set; }

        public string RomID { get; set; }

        /// <summary>
        /// The six fields on one line, each escaped, separated by "|".
        /// </summary>
        public string GetInfoString()
        {
            // Example: title "a|b" is written as "a%7Cb"; a null field is written as "", so it
            // reads back as an empty string rather than null.
            return string.Join("|", new[] { CallbackTitle, CallbackServiceName, CallbackFunctionName, CallbackArgs, FileNames, RomID }
                .Select(field => Uri.EscapeDataString(field ?? "")));
        }

        public override string ToString()
        {
            // A list that shows the object directly shows its title.
            return CallbackTitle;
        }
    }
}
