// Stand-in for the obfuscator's string table that ROMFlasher reads its texts through. The table's
// data is not in the sources and is not decoded: each text is "#" and the number asked for.
namespace StringPool
{
    internal static class Strings
    {
        internal static string Get(int index)
        {
            return "#" + index;
        }
    }
}
