// Stand-in for the IWshRuntimeLibrary COM interop assembly ("Windows Script Host Object Model"),
// which `dotnet build` cannot import. A thin late-bound wrapper: on Windows it creates the
// registered WScript.Shell COM object by its ProgID and writes the .lnk shortcut through it.
using System;

namespace IWshRuntimeLibrary
{
    /// <summary>
    /// Only six properties and Save; the interop interface also has FullName, Hotkey, RelativePath
    /// and Load.
    /// </summary>
    public interface IWshShortcut
    {
        string Arguments { get; set; }
        string Description { get; set; }
        string IconLocation { get; set; }
        string TargetPath { get; set; }
        int WindowStyle { get; set; }
        string WorkingDirectory { get; set; }
        void Save();
    }

    public class WshShell
    {
        private readonly dynamic comObject = Activator.CreateInstance(Type.GetTypeFromProgID("WScript.Shell", true));

        public object CreateShortcut(string pathLink)
        {
            return new WshShortcut(comObject.CreateShortcut(pathLink));
        }

        private class WshShortcut : IWshShortcut
        {
            private readonly dynamic comObject;

            internal WshShortcut(dynamic comObject)
            {
                this.comObject = comObject;
            }

            public string Arguments { get { return comObject.Arguments; } set { comObject.Arguments = value; } }
            public string Description { get { return comObject.Description; } set { comObject.Description = value; } }
            public string IconLocation { get { return comObject.IconLocation; } set { comObject.IconLocation = value; } }
            public string TargetPath { get { return comObject.TargetPath; } set { comObject.TargetPath = value; } }
            public int WindowStyle { get { return comObject.WindowStyle; } set { comObject.WindowStyle = value; } }
            public string WorkingDirectory { get { return comObject.WorkingDirectory; } set { comObject.WorkingDirectory = value; } }

            public void Save()
            {
                comObject.Save();
            }
        }
    }
}
