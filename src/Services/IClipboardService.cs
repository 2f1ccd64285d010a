using GalteTix.Models;

namespace GalteTix.Services;

/// <summary>
/// Moves images between the app and the system clipboard for pasting into chats.
/// </summary>
public interface IClipboardService
{
    /// <summary>
    /// Copies an image file (typically a cached GIF) to the clipboard so the
    /// user can paste it into a chat app via ctrl+v.
    /// </summary>
    Task CopyLocalFileAsync(string filePath);

    /// <summary>
    /// Reads an image from what's currently in the clipboard, if there is one.
    /// </summary>
    ClipboardImportPayload? TryReadImage();
}
