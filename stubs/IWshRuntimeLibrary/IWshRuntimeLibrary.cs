// Stand-in for IWshRuntimeLibrary, the Windows Script Host object model that is driven over COM.
// Plain stand-in: a shortcut is saved as a small text file at its path holding the target, the
// arguments and the icon, one "Name=value" line each. Only the members the client calls are here.
using System.IO;

namespace IWshRuntimeLibrary
{
    public interface IWshShortcut
    {
        string TargetPath { get; set; }
        string Arguments { get; set; }
        string IconLocation { get; set; }
        void Save();
    }

    public interface WshShell
    {
        object CreateShortcut(string PathLink);
    }

    public class WshShellClass : WshShell
    {
        public object CreateShortcut(string PathLink)
        {
            return new WshShortcut(PathLink);
        }
    }

    internal class WshShortcut : IWshShortcut
    {
        public WshShortcut(string fullName)
        {
            FullName = fullName;
        }

        public string FullName { get; }
        public string TargetPath { get; set; }
        public string Arguments { get; set; }
        public string IconLocation { get; set; }

        public void Save()
        {
            File.WriteAllLines(FullName, new[]
            {
                "TargetPath=" + TargetPath,
                "Arguments=" + Arguments,
                "IconLocation=" + IconLocation
            });
        }
    }
}
