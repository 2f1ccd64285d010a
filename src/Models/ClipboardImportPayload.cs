namespace GalteTix.Models;

/// <summary>
/// An image read off the clipboard: either image file paths, or encoded bytes with their extension.
/// </summary>
public sealed class ClipboardImportPayload
{
    public IReadOnlyList<string>? FilePaths { get; init; }
    public byte[]? Data { get; init; }
    public string? Extension { get; init; }

    public bool HasFiles => FilePaths is { Count: > 0 };
    public bool HasBytes => Data is { Length: > 0 } && !string.IsNullOrEmpty(Extension);
}
