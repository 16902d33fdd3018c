using System.Runtime.InteropServices;

namespace DanceWizard
{
    // Win32 RECT, passed by reference to SendMessage (EM_GETRECT / EM_SETRECTNP)
    [StructLayout(LayoutKind.Sequential)]
    public struct RECT
    {
        public int Left;
        public int Top;
        public int Right;
        public int Bottom;
    }
}
