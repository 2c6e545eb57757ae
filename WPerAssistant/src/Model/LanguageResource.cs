/*
 * Holds the fixed Chinese texts shown while installing and uninstalling apps and reporting the
 * device connection; the entries with "{0}" are format strings taking one argument.
 */
namespace WPerAssistant.Model
{
    /// <summary>
    /// APPInstall 显示的文字
    /// </summary>
    public static class LanguageResource
    {
        public const string NoConnect = "未连接设备";
        public const string DeviceNotConnected = "设备未连接，请将手机通过数据线连接至电脑";
        public const string InstallForamt = "正在安装 {0}";
        public const string Installing = "安装中";
        public const string InstallOk = "安装成功";
        public const string InstallERROR = "安装失败";
        /// <summary>
        /// Ends with CRLF, so repeated uses stack one failure per line.
        /// </summary>
        public const string InstallappnameERROR = "{0} 安装失败\r\n";
        public const string InstallErrorList = "以下应用安装失败：\r\n{0}";
        public const string InstallAllOk = "全部安装成功";
        public const string UnIntallStart = "正在卸载 {0}";
        public const string UnIntalling = "卸载中";
        public const string UnintallOk = "卸载成功";
        public const string UnintallERROR = "卸载失败";
        public const string UnintallAllOk = "卸载完成";
        public const string NotInstalled = "未安装";
        public const string Tip = "提示";
    }
}
