using System.Windows;
using WPerAssistant.ViewContent;
using WPerAssistant.ViewsModel;

namespace WPerAssistant.Windows
{
    /// <summary>
    /// Shows and modifies one package's manifest.
    /// </summary>
    public partial class XapInfoPage : Window
    {
        public XapInfoPage(XAPClass xap)
        {
            // XAPInfoModify reads these when InitializeComponent builds it.
            XAPInfoModify.xap = xap;
            XAPInfoModify.xapinfopage = this;
            XAPInfoModify.XMLPath = xap.XMLPath;
            InitializeComponent();
        }
    }
}
