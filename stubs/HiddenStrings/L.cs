// Stand-in for the obfuscator's string table that WPerAssistant reads its texts through. The
// table's data is not in the sources and is not decoded: each text is "#" and the number asked for.
internal static class L
{
    internal static string u8720qL6KcJ(int index)
    {
        return "#" + index;
    }
}
