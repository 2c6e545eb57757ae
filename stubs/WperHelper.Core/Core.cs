// Stand-in for the host program's plug-in contract (WperHelper.Core): its constants and texts.
namespace WperHelper.Core
{
    public static class ConstValue
    {
        /// <summary>
        /// The search box's placeholder text.
        /// </summary>
        public const string SearchKeyRules = "输入机型或ROM名称";

        /// <summary>
        /// One download entry: location, password and hash.
        /// </summary>
        public const string FormatForDownload = "{0},{1},{2}";
    }
}

namespace WperHelper
{
    public static class LanguageManager
    {
        /// <summary>
        /// The host's message for a key; a key it has no text for comes back as it is.
        /// </summary>
        public static string GetLanguageMessage(string key)
        {
            switch (key)
            {
                case "PleaseCheckNet":
                    return "请检查网络连接";
                case "NetError":
                    return "网络错误";
            }
            return key;
        }
    }
}
