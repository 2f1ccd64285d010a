/*
 * Exposes settings for editing and writes each change straight back. Insert mode and the API key
 * save through the settings service, autostart goes to the registry service, and a hotkey is saved
 * only after it registers. The three Is* booleans are radio-button views of InsertMode.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using GalteTix.Models;
using GalteTix.Services;
using System.Windows.Input;

namespace GalteTix.ViewModels;

public partial class SettingsViewModel : ObservableObject
{
    private readonly ISettingsService _settings;
    private readonly IGlobalHotkeyService _hotkeyService;
    private readonly IAutostartService _autostart;

    [ObservableProperty] private string _hotkeyDisplay = string.Empty;
    [ObservableProperty] private string _hotkeyError = string.Empty;
    [ObservableProperty] private InsertMode _insertMode;
    [ObservableProperty] private bool _autostartEnabled;
    [ObservableProperty] private string _giphyApiKey = string.Empty;

    /// <summary>
    /// Setting false does nothing; setting another option true changes InsertMode, and its change
    /// handler raises notifications for all three booleans.
    /// </summary>
    public bool IsCopyOnly { get => InsertMode == InsertMode.CopyOnly; set { if (value) InsertMode = InsertMode.CopyOnly; } }
    public bool IsPasteIntoActiveWindow { get => InsertMode == InsertMode.PasteIntoActiveWindow; set { if (value) InsertMode = InsertMode.PasteIntoActiveWindow; } }
    public bool IsPasteAndSend { get => InsertMode == InsertMode.PasteAndSend; set { if (value) InsertMode = InsertMode.PasteAndSend; } }

    public SettingsViewModel(ISettingsService settings, IGlobalHotkeyService hotkeyService, IAutostartService autostart)
    {
        _settings = settings;
        _hotkeyService = hotkeyService;
        _autostart = autostart;

        // Assigning the backing fields rather than the properties skips the change handlers, so
        // loading neither saves settings nor writes the registry.
        _insertMode = _settings.Current.InsertMode;
        _giphyApiKey = _settings.Current.GiphyApiKey ?? string.Empty;
        _hotkeyDisplay = HotkeyFormatter.Format(_settings.Current.HotkeyModifiers, _settings.Current.HotkeyKey);
        _autostartEnabled = _autostart.IsEnabled;
    }

    public void Refresh()
    {
        // This goes through the property, so if the value differs, SetEnabled is called with the
        // state just read.
        AutostartEnabled = _autostart.IsEnabled;
    }

    public void TrySetHotkey(ModifierKeys modifiers, Key key)
    {
        // Settings change only after Register accepts the new combination, so the saved hotkey is
        // one that registered.
        if (_hotkeyService.Register(modifiers, key))
        {
            _settings.Current.HotkeyModifiers = modifiers;
            _settings.Current.HotkeyKey = key;
            _settings.SaveAsync();
            HotkeyDisplay = HotkeyFormatter.Format(modifiers, key);
            HotkeyError = string.Empty;
        }
        else
        {
            // Registration failed (in use elsewhere) - restore whatever was working.
            _hotkeyService.Register(_settings.Current.HotkeyModifiers, _settings.Current.HotkeyKey);
            HotkeyError = "That shortcut is already in use - try a different one.";
        }
    }

    partial void OnInsertModeChanged(InsertMode value)
    {
        _settings.Current.InsertMode = value;
        _settings.SaveAsync();
        OnPropertyChanged(nameof(IsCopyOnly));
        OnPropertyChanged(nameof(IsPasteIntoActiveWindow));
        OnPropertyChanged(nameof(IsPasteAndSend));
    }

    partial void OnAutostartEnabledChanged(bool value) => _autostart.SetEnabled(value);

    partial void OnGiphyApiKeyChanged(string value)
    {
        // Blank or whitespace input stores null; anything else is trimmed, e.g. " abc " becomes
        // "abc".
        _settings.Current.GiphyApiKey = string.IsNullOrWhiteSpace(value) ? null : value.Trim();
        _settings.SaveAsync();
    }
}
