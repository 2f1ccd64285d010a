/*
 * Caches full GIFs in a local app-data folder, naming each file from the source and a
 * letters-and-digits-only id. A download happens only when no non-empty cached file exists;
 * previews are fetched every time without caching.
 */
using GalteTix.Models;
using System.IO;
using System.Net.Http;

namespace GalteTix.Services;

public sealed class GifCacheService : IGifCacheService
{
    private readonly HttpClient _http;
    private readonly string _cacheRoot;

    public GifCacheService(HttpClient http)
    {
        _http = http;
        var local = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
        _cacheRoot = Path.Combine(local, "GalteTix", "GifCache");
        Directory.CreateDirectory(_cacheRoot);
    }

    public async Task<string> GetOrDownloadAsync(GifSearchResult result, CancellationToken ct)
    {
        // Dropping every other character keeps the id usable in a file name, e.g. "ab/c-1" becomes
        // "abc1".
        var safeId = new string(result.Id.Where(char.IsLetterOrDigit).ToArray());
        var fileName = $"{result.Source}_{safeId}.gif";
        var path = Path.Combine(_cacheRoot, fileName);

        if (File.Exists(path) && new FileInfo(path).Length > 0)
            return path;

        var bytes = await _http.GetByteArrayAsync(result.FullUrl, ct);
        // Writing to a .partial file first and then moving it keeps a cancelled or failed write
        // from leaving a truncated file at the cache path.
        var tempPath = path + ".partial";
        await File.WriteAllBytesAsync(tempPath, bytes, ct);
        File.Move(tempPath, path, overwrite: true);
        return path;
    }

    public Task<byte[]> DownloadPreviewAsync(GifSearchResult result, CancellationToken ct) =>
        _http.GetByteArrayAsync(result.PreviewUrl, ct);
}
