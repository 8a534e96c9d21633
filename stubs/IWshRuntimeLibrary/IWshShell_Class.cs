// Stand-in for the Windows Script Host COM class (IWshRuntimeLibrary.IWshShell_Class, "Windows Script Host
// Object Model"), which does not exist off Windows. CreateShortcut gives a shortcut object whose Save
// writes the target path into the link file.
using System.IO;

namespace IWshRuntimeLibrary
{
    public class IWshShell_Class
    {
        public virtual object CreateShortcut(string PathLink)
        {
            return new WshShortcut_Class { FullName = PathLink };
        }
    }

    public class WshShortcut_Class
    {
        public string FullName { get; set; }

        public string TargetPath { get; set; }

        public void Save()
        {
            File.WriteAllText(FullName, TargetPath ?? string.Empty);
        }
    }
}
