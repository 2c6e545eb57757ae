/*
 * Holds the fields of one ROM record and reports changes to them through INotifyPropertyChanged so
 * bound views can refresh. Most setters store a value only when it differs from the current one,
 * then raise PropertyChanged with a property name fetched by index from StringLookup.StringTable.
 * Brand, Catalog, HardwareVer and the password and hash fields store silently. Intro, SearchTitle
 * and SearchMemo are not stored: they are rebuilt on each read from the other properties through
 * the string.Format helpers at the end of the class. The constructor runs the program bootstrap
 * before InitializeInstance.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Downloader
{
    public partial class RomInfo : INotifyPropertyChanged
    {
        /// <summary>
        /// 名称
        /// </summary>
        public string Title
        {
            get { return _title; }
            set
            {
                // String != compares by value, so assigning equal text again stores nothing and
                // raises no event; the other string setters follow the same pattern.
                if (_title != value)
                {
                    _title = value;

                    // The name handed to listeners is read from the lookup table by index, so a
                    // binding only refreshes if it names whatever that entry holds.
                    OnPropertyChanged(StringLookup.StringTable.Get(408));
                }
            }
        }
        private string _title;

        /// <summary>
        /// rom版本
        /// </summary>
        public string Version
        {
            get { return _version; }
            set
            {
                if (_version != value)
                {
                    _version = value;

                   OnPropertyChanged(StringLookup.StringTable.Get(422));
                }
            }
        }
        private string _version;

        /// <summary>
        /// OS版本
        /// </summary>
        public string VersionOS
        {
            get { return _versionOS; }
            set
            {
                if (_versionOS != value)
                {
                    _versionOS = value;

                    OnPropertyChanged(StringLookup.StringTable.Get(440));
                }
            }
        }
        private string _versionOS;

        /// <summary>
        /// 驱动版本
        /// </summary>
        public string VersionDriver
        {
            get { return _versionDriver; }
            set
            {
                if (_versionDriver != value)
                {
                    _versionDriver = value;

                    OnPropertyChanged(StringLookup.StringTable.Get(462));
                }
            }
        }
        private string _versionDriver;

        /// <summary>
        /// 产品简介网址
        /// </summary>
        public string IntroUrl
        {
            get { return _introUrl; }
            set
            {
                if (_introUrl != value)
                {
                    _introUrl = value;

                    OnPropertyChanged(StringLookup.StringTable.Get(492));
                }
            }
        }
        private string _introUrl;

        /// <summary>
        /// 更新说明
        /// </summary>
        public string Updates
        {
            get
            {
                // Every Environment.NewLine in the stored text is replaced with the looked-up
                // string on each read, and the field keeps the raw text. The field starts as "",
                // as ClearField leaves it, so a new instance reads "".
                return ((string)ReplaceText(_updates, GetNewLine(), StringLookup.StringTable.Get(512)));
            }
            set
            {
                if (_updates != value)
                {
                    _updates = value;

                    OnPropertyChanged(StringLookup.StringTable.Get(536));
                }
            }
        }
        /// <summary>
        /// Starts as "" because the getter calls Replace on this field on every read.
        /// </summary>
        private string _updates = "";

        /// <summary>
        /// 工具附件（包含驱动及附加工具）
        /// </summary>
        public string ToolAttachment
        {
            get { return _toolAttachment; }
            set
            {
                if (_toolAttachment != value)
                {
                    _toolAttachment = value;

                    OnPropertyChanged(StringLookup.StringTable.Get(554));
                }
            }
        }
        private string _toolAttachment;

        /// <summary>
        /// 工具(驱动）启动项目
        /// </summary>
        public string ToolEXE
        {
            get { return _toolExe; }
            set
            {
                if (_toolExe != value)
                {
                    _toolExe = value;

                    OnPropertyChanged(StringLookup.StringTable.Get(586));
                }
            }
        }
        private string _toolExe;

        /// <summary>
        /// Rom下载地址
        /// </summary>
        public string RomDownloadURL
        {
            get { return _romDownloadUrl; }
            set
            {
                if (_romDownloadUrl != value)
                {
                    _romDownloadUrl = value;

                    OnPropertyChanged(StringLookup.StringTable.Get(604));
                }
            }
        }
        private string _romDownloadUrl;

        /// <summary>
        /// 本地存储地址
        /// </summary>
        public string RomPath
        {
            get { return _romPath; }
            set
            {
                if (_romPath != value)
                {
                    _romPath = value;

                    OnPropertyChanged(StringLookup.StringTable.Get(636));
                }
            }
        }
        private string _romPath;

        /// <summary>
        /// 系统
        /// </summary>
        public string OSTitle
        {
            get { return _osTitle; }
            set
            {
                if (_osTitle != value)
                {
                    _osTitle = value;

                    OnPropertyChanged(StringLookup.StringTable.Get(654));
                }
            }
        }
        private string _osTitle;

        /// <summary>
        /// OSID
        /// </summary>
        public int OSId
        {
            get { return _osId; }
            set
            {
                if (_osId != value)
                {
                    _osId = value;

                    OnPropertyChanged(StringLookup.StringTable.Get(672));
                }
            }
        }
        private int _osId;

        /// <summary>
        /// 产品简介
        /// </summary>
        public string Intro { get {return BuildIntro();  } set
        {
            // The assigned value is discarded: setting Intro only raises the notification, so
            // listeners re-read the text BuildIntro builds from the current fields.
            OnPropertyChanged(StringLookup.StringTable.Get(684));
        }
        }

        /// <summary>
        /// Romid
        /// </summary>
        public int RomId
        {
            get { return _romId; }
            set
            {
                if (_romId != value)
                {
                    _romId = value;

                    OnPropertyChanged(StringLookup.StringTable.Get(698));
                }
            }
        }
        private int _romId;

        /// <summary>
        /// 创建时间
        /// </summary>
        public DateTime CreateTime
        {
            get { return _createTime; }
            set
            {
                // DateTime.CompareTo compares ticks only, so a value with the same ticks but a
                // different Kind counts as equal and the stored Kind is kept.
                if (_createTime.CompareTo(value) != 0)
                {
                    _createTime = value;

                    OnPropertyChanged(StringLookup.StringTable.Get(712));
                }
            }
        }
        private DateTime _createTime;

        /// <summary>
        /// Unlike the properties above, this setter stores without comparing and raises no
        /// PropertyChanged; Catalog and HardwareVer behave the same.
        /// </summary>
        public string Brand
        {
            get { return _brand; }
            set { _brand = value; }
        }
        private string _brand;

        public string Catalog
        {
            get { return _catalog; }
            set { _catalog = value; }
        }
        private string _catalog;

        public string HardwareVer
        {
            get { return _hardwareVer; }
            set { _hardwareVer = value; }
        }
        private string _hardwareVer;

        public string SearchTitle
        {
            // Rebuilt on each read with no setter or notification of its own; string.Format
            // renders a null Title, Brand or Catalog as an empty string.
            get { return (string)FormatWithArgs(StringLookup.StringTable.Get(736), Title, Brand, Catalog); }
        }

        public string SearchMemo
        {
            // The four values go in one object[], so they fill format indexes 0 to 3 in the order
            // Version, HardwareVer, VersionDriver, VersionOS.
            get { return (string)FormatWithArray(StringLookup.StringTable.Get(814), new object[]{Version,HardwareVer,VersionDriver,VersionOS}); }
        }

        /// <summary>
        /// Rom解压密码
        /// </summary>
        public string RomPassword
        {
            // Like ToolPassword, RomHashCode and ToolHashCode below, this is a silent field:
            // assignments raise no PropertyChanged.
            get { return _romPassword; }
            set { _romPassword = value; }
        }
        private string _romPassword;

        /// <summary>
        /// 工具（驱动）压缩密码
        /// </summary>
        public string ToolPassword
        {
            get { return _toolPassword; }
            set { _toolPassword = value; }
        }
        private string _toolPassword;

        /// <summary>
        /// Rom哈希码
        /// </summary>
        public string RomHashCode
        {
            get { return _romHashCode; }
            set { _romHashCode = value; }
        }
        private string _romHashCode;

        /// <summary>
        /// 工具（驱动）哈希码
        /// </summary>
        public string ToolHashCode
        {
            get { return _toolHashCode; }
            set { _toolHashCode = value; }
        }
        private string _toolHashCode;

        /// <summary>
        /// 清理信息
        /// </summary>
        public void ClearField()
        {
            // Title gets a looked-up string rather than ""; each assignment goes through its
            // setter, so only fields whose value actually changes raise their own event.
            Title = StringLookup.StringTable.Get(1100);

            Version = "";

            VersionOS = "";

            VersionDriver = "";

            IntroUrl = "";

            // Setting "" rather than null keeps the Updates getter's Replace call on a real
            // string.
            Updates = "";

            // One more notification under a separate looked-up name follows the per-field ones.
            // ToolAttachment, ToolEXE, RomDownloadURL, RomPath, OSTitle, OSId, RomId, CreateTime
            // and the silent fields keep their values.
            OnPropertyChanged(StringLookup.StringTable.Get(1144));
        }

        /// <summary>
        /// 产品简介
        /// </summary>
        private string BuildIntro()
        {
            StringBuilder builder = new StringBuilder();
            // Each line passes its value as argument 0 and Environment.NewLine as argument 1, so
            // the format string from the table decides where the break falls.
            builder.Append(FormatLine(StringLookup.StringTable.Get(1158), Title, Environment.NewLine));
            // string.Format uses the current culture here, so the rendering of CreateTime depends
            // on the machine's culture unless the format string fixes it.
            builder.Append(FormatLine(StringLookup.StringTable.Get(1194), CreateTime, Environment.NewLine));
            builder.Append(FormatLine(StringLookup.StringTable.Get(1234), Version, Environment.NewLine));
            builder.Append(FormatLine(StringLookup.StringTable.Get(1272), VersionOS, Environment.NewLine));
            builder.Append(FormatLine(StringLookup.StringTable.Get(1312), VersionDriver, Environment.NewLine));
            builder.Append(FormatLine(StringLookup.StringTable.Get(1352), IntroUrl, Environment.NewLine));
            // Updates is read through its getter, so its newlines have already been replaced.
            builder.Append(FormatLine(StringLookup.StringTable.Get(1422), Updates, Environment.NewLine));

            return builder.ToString();
        }

        public event PropertyChangedEventHandler PropertyChanged;

       private void OnPropertyChanged(string propertyName)
        {
            // Copying the delegate to a local first means a handler removed between the null check
            // and the call cannot leave the invocation with null.
            var handler = PropertyChanged;
            // Handlers run synchronously on the setter's thread with this instance as sender, so
            // they observe the new value already stored.
            if (handler != null) RaisePropertyChanged (handler, this, new PropertyChangedEventArgs (propertyName));
        }

        /// <summary>
        /// InitializeStrings runs first, so ProgramBootstrap.Initialize has been called before
        /// InitializeInstance receives this instance.
        /// </summary>
        public RomInfo() { InitializeStrings (); InitializeInstance (this); }

        /// <summary>
        /// Casting both sides to string makes == and != compare text rather than object references.
        /// </summary>
        internal static bool StringNotEqual (object left, object right) { return (string) left != (string) right; }
        internal static bool StringEqual (object left, object right) { return (string) left == (string) right; }
        internal static bool AlwaysTrue () { return true; }
        internal static bool AlwaysFalse () { return false; }
        /// <summary>
        /// Environment.NewLine is "\r\n" on Windows, so when the Updates getter replaces it there,
        /// a lone "\n" in the stored text is left unchanged.
        /// </summary>
        internal static object GetNewLine () { return Environment.NewLine; }
        /// <summary>
        /// text is cast and dereferenced first, so this needs a non-null string; string.Replace
        /// throws ArgumentException when oldValue is empty.
        /// </summary>
        internal static object ReplaceText (object text, object oldValue, object newValue) { return ((string) text).Replace ((string) oldValue, (string) newValue); }
        internal static bool DateTimeNotEqual (System.DateTime left, System.DateTime right) { return left != right; }
        internal static bool DateTimeEqual (System.DateTime left, System.DateTime right) { return left == right; }
        /// <summary>
        /// These three wrap string.Format behind object parameters, and callers cast the result
        /// back to string.
        /// </summary>
        internal static object FormatWithArgs (object format, object arg0, object arg1, object arg2) { return string.Format ((string) format, arg0, arg1, arg2); }
        /// <summary>
        /// args must really be an object[]; the cast passes it as the params array, so its elements
        /// become format arguments 0, 1, 2 and so on.
        /// </summary>
        internal static object FormatWithArray (object format, object args) { return string.Format ((string) format, (object[]) args); }
        internal static object FormatLine (object format, object arg0, object arg1) { return string.Format ((string) format, arg0, arg1); }
        /// <summary>
        /// Returns the same StringBuilder after appending, so calls can be chained on the result.
        /// </summary>
        internal static object AppendText (object builder, object text) { return ((StringBuilder) builder).Append ((string) text); }
        /// <summary>
        /// Delegate.Combine returns a new delegate holding both invocation lists; if either side is
        /// null it returns the other.
        /// </summary>
        internal static object CombineHandlers (object source, object value) { return Delegate.Combine ((System.Delegate) source, (System.Delegate) value); }
        /// <summary>
        /// Delegate.Remove returns null once the last handler is removed, which is the case the
        /// null check in OnPropertyChanged covers.
        /// </summary>
        internal static object RemoveHandler (object source, object value) { return Delegate.Remove ((System.Delegate) source, (System.Delegate) value); }
        /// <summary>
        /// Invoke runs each handler in the invocation list in order; an exception from one stops
        /// the rest and propagates up into the property setter.
        /// </summary>
        internal static void RaisePropertyChanged (object handler, object sender, object args) { ((PropertyChangedEventHandler) handler).Invoke (sender, (PropertyChangedEventArgs) args); }
        internal static void InitializeStrings () { global::App.Bootstrap.ProgramBootstrap.Initialize (); }
    }
}
