/*
 * Holds a package manifest's fields as XAPInfoModify shows and edits them. Text fields are
 * strings, and each choice is a bool, so bit depth, hub type, resolution and app type each arrive
 * as a group of flags, plus ISWP8.
 */
namespace WPerAssistant.ViewsModel
{
    /// <summary>
    /// What a package's manifest says, as XAPInfoModify shows and edits it.
    /// </summary>
    public class XAPInfo
    {
        public string APPName { get; set; }

        public string Publisher { get; set; }

        public string Version { get; set; }

        public string Description { get; set; }

        public string Author { get; set; }

        public string ProductID { get; set; }

        /// <summary>
        /// Nothing here keeps the flags of one group exclusive, so both bit depths, for example,
        /// can be true at once.
        /// </summary>
        public bool BitsPerPixel_16 { get; set; }

        public bool BitsPerPixel_32 { get; set; }

        public bool HubType_Default { get; set; }

        public bool HubType_Setting { get; set; }

        public bool RESOLUTION_WVGA { get; set; }

        public bool RESOLUTION_WXGA { get; set; }

        public bool RESOLUTION_HD720P { get; set; }

        public bool APPType_Soft { get; set; }

        public bool APPType_Game { get; set; }

        public bool ISWP8 { get; set; }

        public string PublisherID { get; set; }

        public string DefaultLanguage { get; set; }
    }
}
