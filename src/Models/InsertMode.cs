namespace GalteTix.Models;

/// <summary>
/// What happens after a picked meme is copied to the clipboard.
/// </summary>
public enum InsertMode
{
    CopyOnly,
    PasteIntoActiveWindow,
    PasteAndSend
}
