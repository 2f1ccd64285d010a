namespace GalteTix.Models;

/// <summary>
/// One file in the local library; FileName is relative to the library folder.
/// </summary>
public sealed class LocalMemeRecord
{
    public string Id { get; init; } = string.Empty;
    public string FileName { get; init; } = string.Empty;
    public string OriginalFileName { get; init; } = string.Empty;
    public DateTimeOffset DateAdded { get; init; }
}
