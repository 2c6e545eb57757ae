/*
 * Makes Windows .lnk shortcuts by creating the WScript.Shell COM object late bound and saving a
 * shortcut through it. Both public creators go through Save, and GetDeskDir gives the desktop
 * folder for callers to build a shortcut path in.
 */
using System;
using System.IO;

namespace WperSetup.Common
{
    /// <summary>
    /// Creates shortcuts (.lnk) through the Windows shell.
    /// </summary>
    public static class Shortcut
    {
        public static string GetDeskDir()
        {
            return Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
        }

        public static void CreateShortcut(string shortcutPath, string targetPath, string workingDirectory, string description, string iconLocation)
        {
            Save(shortcutPath, targetPath, workingDirectory, description, iconLocation, null);
        }

        /// <summary>
        /// Creates the shortcut in the start menu's Programs folder, in a folder of its own.
        /// </summary>
        public static void CreateProgramsShortcut(string targetPath, string folderName, string shortcutName, string iconLocation, string arguments)
        {
            // Programs is the current user's Start menu Programs folder, and CreateDirectory does
            // nothing when the folder already exists.
            string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Programs), folderName);
            Directory.CreateDirectory(folder);
            // The working directory is the target's folder and the description is the shortcut
            // name; for example, target C:\Wper\Wper.exe with name Wper gives Wper.lnk in the new
            // folder, starting in C:\Wper.
            Save(Path.Combine(folder, shortcutName + ".lnk"), targetPath, Path.GetDirectoryName(targetPath), shortcutName, iconLocation, arguments);
        }

        private static void Save(string shortcutPath, string targetPath, string workingDirectory, string description, string iconLocation, string arguments)
        {
            // GetTypeFromProgID gives null when the ProgID is not registered, and Activator then
            // throws. Because the calls are dynamic, a misspelt member fails only when it runs.
            dynamic shell = Activator.CreateInstance(Type.GetTypeFromProgID("WScript.Shell"));
            dynamic link = shell.CreateShortcut(shortcutPath);
            link.TargetPath = targetPath;
            link.WorkingDirectory = workingDirectory;
            link.Description = description;
            link.IconLocation = iconLocation;
            // When arguments is null the property is left unset, so the shortcut is saved with no
            // arguments.
            if (arguments != null)
            {
                link.Arguments = arguments;
            }
            link.Save();
        }
    }
}
