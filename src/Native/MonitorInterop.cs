using System.Runtime.InteropServices;

namespace GalteTix.Native;

/// <summary>
/// Per-monitor DPI, so positions in physical pixels can be turned into WPF units.
/// </summary>
internal static class MonitorInterop
{
    private const uint MONITOR_DEFAULTTONEAREST = 2;
    private const int MDT_EFFECTIVE_DPI = 0;

    /// <summary>
    /// The DPI scale (DPI / 96) of the monitor under the point; 1.0 when it can't be read.
    /// </summary>
    public static double GetDpiScaleForPoint(System.Drawing.Point point)
    {
        var monitor = MonitorFromPoint(new POINT { X = point.X, Y = point.Y }, MONITOR_DEFAULTTONEAREST);
        if (monitor == IntPtr.Zero || GetDpiForMonitor(monitor, MDT_EFFECTIVE_DPI, out var dpiX, out _) != 0)
            return 1.0;
        return dpiX / 96.0;
    }

    [StructLayout(LayoutKind.Sequential)]
    private struct POINT
    {
        public int X;
        public int Y;
    }

    [DllImport("user32.dll")]
    private static extern IntPtr MonitorFromPoint(POINT pt, uint dwFlags);

    [DllImport("shcore.dll")]
    private static extern int GetDpiForMonitor(IntPtr hmonitor, int dpiType, out uint dpiX, out uint dpiY);
}
