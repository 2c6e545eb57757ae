// Stand-in for the obfuscator's string table that PelroRia reads its texts through. The table's
// data is not in the sources and is not decoded: each text is "#" and the number asked for.
namespace Runtime2
{
    internal static class StringTable
    {
        internal static string Get(int index)
        {
            return "#" + index;
        }
    }
}
