using GalteTix.Models;

namespace GalteTix.Services;

/// <summary>
/// Fetches GIF files for search results, keeping full-size downloads in a local cache.
/// </summary>
public interface IGifCacheService
{
    /// <summary>
    /// Returns the local path of the cached GIF for this result, downloading it
    /// only if it isn't already in the cache.
    /// </summary>
    Task<string> GetOrDownloadAsync(GifSearchResult result, CancellationToken ct);

    /// <summary>
    /// Downloads the smaller preview file for this result into memory, without
    /// touching the full-size cache.
    /// </summary>
    Task<byte[]> DownloadPreviewAsync(GifSearchResult result, CancellationToken ct);
}
