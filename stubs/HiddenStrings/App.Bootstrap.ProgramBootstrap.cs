// Stand-in for the obfuscator's start-up hook that RomDownloader calls before it reads its texts.
// The string tables it would load are not in the sources, so there is nothing to load.
namespace App.Bootstrap
{
    internal static class ProgramBootstrap
    {
        internal static void Initialize()
        {
        }
    }
}
