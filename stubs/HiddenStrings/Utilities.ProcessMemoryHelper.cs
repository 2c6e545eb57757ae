// Stand-in for the obfuscator's string table that Downloader reads its texts through. The table's
// data is not in the sources and is not decoded: each text is "#" and the number asked for.
namespace Utilities
{
    internal static class ProcessMemoryHelper
    {
        internal static string DecryptString(int index)
        {
            return "#" + index;
        }
    }
}
