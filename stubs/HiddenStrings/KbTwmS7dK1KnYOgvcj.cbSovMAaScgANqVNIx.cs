// Stand-in for the obfuscator's string table that WPerAssistant reads its texts through. The table's
// data is not in the sources and is not decoded: each text is "#" and the number asked for.
namespace KbTwmS7dK1KnYOgvcj
{
    internal static class cbSovMAaScgANqVNIx
    {
        internal static string L5u5qjex87(int index)
        {
            return "#" + index;
        }
    }
}
