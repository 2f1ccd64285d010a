namespace GalteTix.Models;

/// <summary>
/// A favourite, keyed by Source plus Key; remote favourites keep their URLs to rebuild the tile.
/// </summary>
public sealed class FavoriteRecord
{
    public MemeSource Source { get; init; }
    public string Key { get; init; } = string.Empty;
    public string? Title { get; init; }
    public string? PreviewUrl { get; init; }
    public string? FullUrl { get; init; }
    public DateTimeOffset DateAdded { get; init; }
}
