// Stand-in for the obfuscator's string table that RomDownloader reads its texts through. The table's
// data is not in the sources and is not decoded: each text is "#" and the number asked for.
namespace StringLookup
{
    internal static class kwB4aOblWliAmfV0HE
    {
        internal static string aawjCbaml0(int index)
        {
            return "#" + index;
        }
    }
}
