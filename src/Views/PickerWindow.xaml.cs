using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using GalteTix.Native;
using GalteTix.Services;
using GalteTix.ViewModels;

namespace GalteTix.Views;

public partial class PickerWindow : Window
{
    private readonly PickerViewModel _viewModel;
    private readonly IAutoPasteService _autoPaste;
    private bool _isContextMenuOpen;

    public PickerWindow(PickerViewModel viewModel, IAutoPasteService autoPaste)
    {
        InitializeComponent();

        _viewModel = viewModel;
        _autoPaste = autoPaste;
        DataContext = _viewModel;

        _viewModel.RequestClose += (_, _) => Hide();
        _viewModel.PropertyChanged += ViewModel_OnPropertyChanged;
    }

    public void ShowNearCursor()
    {
        // The foreground window is captured before Show and Activate, which would otherwise make
        // the picker itself the foreground window.
        _autoPaste.CaptureForegroundWindow();
        PositionNearCursor();
        _viewModel.OnShown();
        Show();
        Activate();
        SearchBox.Focus();
    }

    public void ToggleVisibility()
    {
        if (IsVisible)
        {
            Hide();
            return;
        }

        ShowNearCursor();
    }

    private void PositionNearCursor()
    {
        var cursor = System.Windows.Forms.Cursor.Position;
        var workingArea = System.Windows.Forms.Screen.FromPoint(cursor).WorkingArea;
        var dpi = MonitorInterop.GetDpiScaleForPoint(cursor);

        // Cursor and working area are in physical pixels; dividing by the DPI scale gives WPF
        // units, e.g. cursor X 1500 at scale 1.5 gives Left 1000.
        var targetLeft = cursor.X / dpi;
        var targetTop = cursor.Y / dpi;

        var maxLeft = workingArea.Right / dpi - Width;
        var maxTop = workingArea.Bottom / dpi - Height;
        var minLeft = workingArea.Left / dpi;
        var minTop = workingArea.Top / dpi;

        // The upper bound is raised to at least the lower bound so Math.Clamp gets a valid range
        // even when the window is larger than the working area, in which case it is pinned to the
        // top-left edge.
        Left = Math.Clamp(targetLeft, minLeft, Math.Max(minLeft, maxLeft));
        Top = Math.Clamp(targetTop, minTop, Math.Max(minTop, maxTop));
    }

    private void DragHandle_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        // DragMove throws unless the left button is down, so the state is checked first.
        if (e.LeftButton == MouseButtonState.Pressed)
        {
            DragMove();
        }
    }

    private void ViewModel_OnPropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        // Once a dialog opened from the picker closes, reactivate the picker so it has keyboard focus
        // again. The IsVisible check keeps this from pulling an already-hidden window back onto the screen.
        if (e.PropertyName == nameof(PickerViewModel.IsDialogOpen) && !_viewModel.IsDialogOpen && IsVisible)
        {
            Activate();
        }
    }

    private void PickerWindow_OnDeactivated(object? sender, EventArgs e)
    {
        // While a dialog or a context menu is open, focus moves elsewhere without the picker being
        // dismissed - the IsDialogOpen listener above reactivates once such a dialog closes.
        if (_viewModel.IsDialogOpen || _isContextMenuOpen)
        {
            return;
        }

        Hide();
    }

    private void ResultsScrollViewer_OnScrollChanged(object sender, ScrollChangedEventArgs e)
    {
        // With nothing to scroll there is no bottom to approach, so no extra page is requested.
        if (sender is not ScrollViewer scrollViewer || scrollViewer.ScrollableHeight <= 0)
        {
            return;
        }

        // Loading starts once the view is within 250 units of the bottom; ScrollChanged may fire
        // repeatedly in that zone, so LoadMoreAsync is called more than once.
        if (scrollViewer.VerticalOffset >= scrollViewer.ScrollableHeight - 250)
        {
            _ = _viewModel.LoadMoreAsync();
        }
    }

    private void PickerWindow_OnContextMenuOpening(object sender, ContextMenuEventArgs e)
    {
        // A context menu belongs to this window, but using it moves focus to a popup window -
        // which would otherwise fire Deactivated and dismiss the picker before the click is processed.
        _isContextMenuOpen = true;
    }

    private void PickerWindow_OnContextMenuClosing(object sender, ContextMenuEventArgs e)
    {
        _isContextMenuOpen = false;
    }

    private void PickerWindow_OnKeyDown(object sender, KeyEventArgs e)
    {
        if (e.Key == Key.Escape)
        {
            Hide();
        }
    }

    protected override void OnPreviewKeyDown(KeyEventArgs e)
    {
        // Ctrl+V anywhere in the picker imports an image from the clipboard, independent of which
        // control happens to hold keyboard focus. Without an image on the clipboard the key passes through.
        if (e.Key == Key.V
            && (Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control
            && _viewModel.ReadClipboardImage() is { } payload)
        {
            e.Handled = true;
            _ = _viewModel.ImportClipboardAsync(payload);
        }

        base.OnPreviewKeyDown(e);
    }

    private void PickerWindow_OnDragOver(object sender, DragEventArgs e)
    {
        // Only file drops are accepted; other data shows the no-drop cursor.
        e.Effects = e.Data.GetDataPresent(DataFormats.FileDrop) ? DragDropEffects.Copy : DragDropEffects.None;
        e.Handled = true;
    }

    private async void PickerWindow_OnDrop(object sender, DragEventArgs e)
    {
        if (e.Data.GetData(DataFormats.FileDrop) is string[] paths)
        {
            await _viewModel.ImportPathsAsync(paths);
        }
    }

    protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
    {
        // The picker is a resident tray utility - closing it just dismisses it.
        e.Cancel = true;
        Hide();

        base.OnClosing(e);
    }
}
