using System.Runtime.InteropServices;

namespace WelvaZa;

/// <summary>
/// user32 window-style calls used to keep the orb from taking focus.
/// </summary>
internal static class NativeMethods
{
    [DllImport("user32.dll", EntryPoint = "GetWindowLongPtrW", SetLastError = true)]
    public static extern nint GetWindowLongPtr(nint hWnd, int nIndex);

    [DllImport("user32.dll", EntryPoint = "SetWindowLongPtrW", SetLastError = true)]
    public static extern nint SetWindowLongPtr(nint hWnd, int nIndex, nint dwNewLong);
}
