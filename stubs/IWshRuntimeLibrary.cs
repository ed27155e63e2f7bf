// Stand-in for the Windows Script Host object model (COM, IWshRuntimeLibrary), which exists only
// on Windows. It keeps a shortcut as a small text file at the shortcut's path holding its
// target, arguments, description, icon and working folder.
using System.IO;

namespace IWshRuntimeLibrary
{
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

    public interface IWshShortcut
    {
        string TargetPath { get; set; }
        string Description { get; set; }
        string Arguments { get; set; }
        string IconLocation { get; set; }
        string WorkingDirectory { get; set; }
        void Save();
    }

    internal class WshShortcut : IWshShortcut
    {
        private readonly string _path;

        public WshShortcut(string path)
        {
            _path = path;
        }

        public string TargetPath { get; set; }
        public string Description { get; set; }
        public string Arguments { get; set; }
        public string IconLocation { get; set; }
        public string WorkingDirectory { get; set; }

        public void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(_path));
            File.WriteAllLines(_path, new[]
            {
                "TargetPath=" + TargetPath,
                "Arguments=" + Arguments,
                "Description=" + Description,
                "IconLocation=" + IconLocation,
                "WorkingDirectory=" + WorkingDirectory
            });
        }
    }
}
