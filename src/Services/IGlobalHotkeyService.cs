using System.Windows.Input;

namespace GalteTix.Services;

/// <summary>
/// One system-wide hotkey that raises HotkeyPressed while registered; dispose to release it.
/// </summary>
public interface IGlobalHotkeyService : IDisposable
{
    event EventHandler? HotkeyPressed;

    /// <summary>
    /// Returns false if the combination is already taken by another app or the
    /// system.
    /// </summary>
    bool Register(ModifierKeys modifiers, Key key);
    /// <summary>
    /// Releases the current combination so another can be registered.
    /// </summary>
    void Unregister();
}
