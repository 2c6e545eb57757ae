namespace WperSetup.Common
{
    /// <summary>
    /// One "name|value" file line of the config.
    /// </summary>
    public class FileNameType
    {
        public FileNameType(string name, string assemblyFileName, string value)
        {
            Name = name;
            AssemblyFileName = assemblyFileName;
            Value = value;
        }

        /// <summary>
        /// The file's name in the install folder.
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// The name of the embedded resource that holds the file.
        /// </summary>
        public string AssemblyFileName { get; private set; }

        public string Value { get; private set; }
    }
}
