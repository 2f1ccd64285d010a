using System.Windows;
using GalteTix.Services;
using GalteTix.ViewModels;
using GalteTix.Views;
using H.NotifyIcon;
using Microsoft.Extensions.DependencyInjection;

namespace GalteTix;

public partial class App : Application
{
    private IServiceProvider? _services;
    private IGlobalHotkeyService? _hotkeyService;
    private ISettingsService? _settingsService;
    private PickerWindow? _pickerWindow;
    private SettingsWindow? _settingsWindow;
    private TaskbarIcon? _trayIcon;

    protected override void OnStartup(StartupEventArgs e)
    {
        base.OnStartup(e);

        // Everything lives in the tray for the app's whole lifetime - no default main window.
        // This must be switched BEFORE anything might show a dialog.
        ShutdownMode = ShutdownMode.OnExplicitShutdown;

        var services = new ServiceCollection();
        services.AddSingleton<ILocalMemeLibraryService, LocalMemeLibraryService>();
        services.AddSingleton<IClipboardService, ClipboardService>();
        services.AddSingleton<IGlobalHotkeyService, GlobalHotkeyService>();
        services.AddSingleton<ISettingsService, SettingsService>();
        services.AddSingleton<IAutoPasteService, AutoPasteService>();
        services.AddSingleton<IAutostartService, AutostartService>();
        services.AddSingleton<HttpClient>();
        services.AddSingleton<IGifCacheService, GifCacheService>();
        services.AddSingleton<IFavoritesService, FavoritesService>();
        services.AddSingleton<IGifProvider, GiphyGifProvider>();
        services.AddSingleton<PickerViewModel>();
        services.AddSingleton<PickerWindow>();
        services.AddSingleton<SettingsViewModel>();
        services.AddSingleton<SettingsWindow>();

        // Every service and both windows are singletons, so the picker and settings window are
        // created once and reused by hide and show.
        _services = services.BuildServiceProvider();
        _settingsService = _services.GetRequiredService<ISettingsService>();
        _pickerWindow = _services.GetRequiredService<PickerWindow>();
        _settingsWindow = _services.GetRequiredService<SettingsWindow>();

        // Create the picker's window handle up front, before it is shown for the first time.
        new System.Windows.Interop.WindowInteropHelper(_pickerWindow).EnsureHandle();

        _trayIcon = (TaskbarIcon)Resources["TrayIcon"];
        // The tray icon lives in resources rather than in a window, so it has to be created
        // explicitly to appear at all.
        _trayIcon.ForceCreate(false);

        // Clicking the tray icon shows or hides the picker, next to the right-click menu.
        _trayIcon.TrayLeftMouseUp += (_, _) => _pickerWindow!.ToggleVisibility();

        _hotkeyService = _services.GetRequiredService<IGlobalHotkeyService>();
        var settings = _settingsService.Current;

        // The handler is attached whatever the first registration returns, so a shortcut picked
        // later in Settings opens the picker too; until then the tray icon is the way in.
        _hotkeyService.HotkeyPressed += (_, _) =>
        {
            // The hotkey service may raise this event off the UI thread, so the toggle is
            // marshalled onto the dispatcher before touching the window.
            Dispatcher.Invoke(() => _pickerWindow!.ToggleVisibility());
        };
        if (!_hotkeyService.Register(settings.HotkeyModifiers, settings.HotkeyKey))
        {
            MessageBox.Show(
                $"Couldn't register the global hotkey ({HotkeyFormatter.Format(settings.HotkeyModifiers, settings.HotkeyKey)}) - it may already be in use by another application. "
                + "You can still open the picker from the tray icon, or pick a different shortcut in Settings.",
                "Dallaza's Meme Clipboard",
                MessageBoxButton.OK,
                MessageBoxImage.Warning);
        }
    }

    private void TrayOpenPicker_Click(object sender, RoutedEventArgs e) => _pickerWindow!.ShowNearCursor();

    private void TraySettings_Click(object sender, RoutedEventArgs e) => _settingsWindow!.ShowSettings();

    /// <summary>
    /// Shutdown is the only exit path, because ShutdownMode is OnExplicitShutdown and both windows
    /// cancel their own close.
    /// </summary>
    private void TrayExit_Click(object sender, RoutedEventArgs e) => Shutdown();

    /// <summary>
    /// Unregisters the global hotkey and removes the tray icon before the process ends.
    /// </summary>
    protected override void OnExit(ExitEventArgs e)
    {
        _hotkeyService?.Dispose();
        _trayIcon?.Dispose();

        base.OnExit(e);
    }
}
