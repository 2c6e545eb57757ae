using System.Collections.Generic;

namespace WPerAssistant
{
    /// <summary>
    /// The extension table UnityHandler.GetFileType builds on its first call.
    /// </summary>
    internal static class FileTypeTable
    {
        internal static Dictionary<string, int> Extensions;
    }
}
