namespace WPerAssistant
{
    public static class XmlPath
    {
        /// <summary>
        /// The manifest a XAP package holds.
        /// </summary>
        public const string Manifest = "WMAppManifest.xml";
    }
}
