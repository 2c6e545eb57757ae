// Stand-in for the obfuscator's string table that WPerAssistant reads its texts through. The table's
// data is not in the sources and is not decoded: each text is "#" and the number asked for.
namespace ProtectedStrings
{
    internal static class StringTable
    {
        internal static string Get(int index)
        {
            return "#" + index;
        }
    }
}
