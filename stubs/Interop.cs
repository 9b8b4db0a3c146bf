// Stand-in for the maker's Interop library: uxtheme's SetWindowTheme and user32's SendMessage
// don't exist under Mono on Linux, so these do nothing and let the form run.
using System;

namespace Interop
{
    public static class NativeMethods
    {
        public static int SetWindowTheme(IntPtr hWnd, string subAppName, string subIdList)
        {
            return 0;
        }

        public static IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam)
        {
            return IntPtr.Zero;
        }
    }
}
