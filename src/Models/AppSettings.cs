using System.Windows.Input;

namespace GalteTix.Models;

public sealed class AppSettings
{
    // The default hotkey is registered at start, so a fresh install can open the picker at once.
    public ModifierKeys HotkeyModifiers { get; set; } = ModifierKeys.Control | ModifierKeys.Shift;
    public Key HotkeyKey { get; set; } = Key.G;
    public InsertMode InsertMode { get; set; } = InsertMode.CopyOnly;
    public string? GiphyApiKey { get; set; }
}
