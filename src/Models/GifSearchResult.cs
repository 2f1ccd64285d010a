namespace GalteTix.Models;

public sealed class GifSearchResult
{
    public string Id { get; init; } = string.Empty;
    public string Title { get; init; } = string.Empty;
    public string PreviewUrl { get; init; } = string.Empty;
    public string FullUrl { get; init; } = string.Empty;
    public MemeSource Source { get; init; }
}
