using System.Windows.Input;
using System.Windows.Interop;
using GalteTix.Native;

namespace GalteTix.Services;

public sealed class GlobalHotkeyService : IGlobalHotkeyService
{
    private const int HotkeyId = 0x4754;
    private const int WM_HOTKEY = 0x0312;
    // Holding the keys down raises the hotkey once instead of repeating.
    private const uint MOD_NOREPEAT = 0x4000;

    private readonly HwndSource _source;
    private bool _isRegistered;

    public event EventHandler? HotkeyPressed;

    public GlobalHotkeyService()
    {
        // A hidden window of its own receives WM_HOTKEY on the UI thread that created it.
        _source = new HwndSource(0, 0, 0, 0, 0, "GalteTix hotkey", IntPtr.Zero);
        _source.AddHook(WndProc);
    }

    public bool Register(ModifierKeys modifiers, Key key)
    {
        Unregister();
        // WPF's ModifierKeys flags (Alt 1, Control 2, Shift 4, Windows 8) equal Win32's MOD_* values.
        _isRegistered = NativeMethods.RegisterHotKey(
            _source.Handle, HotkeyId, (uint)modifiers | MOD_NOREPEAT, (uint)KeyInterop.VirtualKeyFromKey(key));
        return _isRegistered;
    }

    public void Unregister()
    {
        if (!_isRegistered) return;
        NativeMethods.UnregisterHotKey(_source.Handle, HotkeyId);
        _isRegistered = false;
    }

    public void Dispose()
    {
        Unregister();
        _source.RemoveHook(WndProc);
        _source.Dispose();
    }

    private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
    {
        if (msg == WM_HOTKEY && wParam.ToInt32() == HotkeyId)
        {
            HotkeyPressed?.Invoke(this, EventArgs.Empty);
            handled = true;
        }
        return IntPtr.Zero;
    }
}
