// Stand-in for the obfuscator's per-object hook that RomInfo's constructor calls. It is declared
// only, so the call to it is left out.
namespace Downloader
{
    public partial class RomInfo
    {
        static partial void InitializeInstance(object target);
    }
}
