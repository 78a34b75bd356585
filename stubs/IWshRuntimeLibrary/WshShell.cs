// Stand-in for the Windows Script Host shortcut object (IWshRuntimeLibrary, a Windows COM
// library): CreateShortcut gives a shortcut whose Save writes its fields to the .lnk path as text
// lines (Name=value) instead of a binary shell link.
using System.IO;

namespace IWshRuntimeLibrary
{
    public interface IWshShortcut
    {
        string TargetPath { get; set; }
        string Arguments { get; set; }
        string Description { get; set; }
        string IconLocation { get; set; }
        void Save();
    }

    public class WshShellClass
    {
        public object CreateShortcut(string PathLink)
        {
            return new WshShortcut(PathLink);
        }
    }

    class WshShortcut : IWshShortcut
    {
        private string _PathLink;

        public WshShortcut(string pathLink)
        {
            _PathLink = pathLink;
        }

        public string TargetPath { get; set; }
        public string Arguments { get; set; }
        public string Description { get; set; }
        public string IconLocation { get; set; }

        public void Save()
        {
            // Windows paths use backslashes; here they become the host's separator.
            string file = _PathLink.Replace('\\', Path.DirectorySeparatorChar);
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllLines(file, new string[] { "TargetPath=" + TargetPath, "Arguments=" + Arguments, "Description=" + Description, "IconLocation=" + IconLocation });
        }
    }
}
