/*
 * Shows the settings window and records a new global hotkey from key presses. The key handler
 * swallows every key, waits past bare modifier presses, adds the Windows key to the held modifiers
 * and passes only combinations that include a modifier on to the view model. Closing hides the
 * window instead of destroying it.
 */
using System.Windows.Input;
using GalteTix.Services;
using GalteTix.ViewModels;

namespace GalteTix.Views;

public partial class SettingsWindow : System.Windows.Window
{
    private readonly SettingsViewModel _viewModel;

    public SettingsWindow(SettingsViewModel viewModel)
    {
        InitializeComponent();

        _viewModel = viewModel;
        DataContext = _viewModel;
    }

    public void ShowSettings()
    {
        // Refreshing before Show makes the window reflect the current settings each time it is
        // reopened.
        _viewModel.Refresh();
        Show();
        Activate();
    }

    private void HotkeyBox_OnPreviewKeyDown(object sender, KeyEventArgs e)
    {
        // The recorder box swallows all key input - it's just a capture target, not a text field.
        e.Handled = true;

        // While Alt is held, WPF reports Key.System and puts the real key in SystemKey; for
        // example, Ctrl+Alt+M arrives as Key.System with SystemKey M.
        var key = e.Key == Key.System ? e.SystemKey : e.Key;

        // Ignore bare modifier presses; wait for the actual trigger key.
        if (key is Key.LeftCtrl or Key.RightCtrl
            or Key.LeftAlt or Key.RightAlt or Key.System
            or Key.LeftShift or Key.RightShift
            or Key.LWin or Key.RWin)
        {
            return;
        }

        var modifiers = Keyboard.Modifiers;
        if (Keyboard.IsKeyDown(Key.LWin) || Keyboard.IsKeyDown(Key.RWin))
        {
            modifiers |= ModifierKeys.Windows;
        }

        // A plain key such as M with no modifier is rejected, so TrySetHotkey only ever receives
        // combinations.
        if (modifiers == ModifierKeys.None)
        {
            return;
        }

        _viewModel.TrySetHotkey(modifiers, key);
    }

    protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
    {
        // Cancelling keeps this single window instance alive so ShowSettings can show it again.
        e.Cancel = true;
        Hide();

        base.OnClosing(e);
    }
}
