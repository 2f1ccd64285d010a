namespace GalteTix.Services;

/// <summary>
/// Remembers the window that was active before the picker opened, and pastes into it.
/// </summary>
public interface IAutoPasteService
{
    void CaptureForegroundWindow();

    /// <summary>
    /// Refocuses the captured window and sends Ctrl+V, then Enter when pressEnter is true.
    /// </summary>
    Task PasteAsync(bool pressEnter);
}
