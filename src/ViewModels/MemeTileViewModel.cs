/*
 * Wraps either a locally stored meme record or a remote search result as a bindable tile that
 * exposes its name, source, favourite key and a decoded thumbnail. Local tiles decode from the
 * file path given at construction. Remote tiles fetch preview bytes through the cache service and
 * download the full file only when asked, keeping the path it returns.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using GalteTix.Models;
using GalteTix.Services;
using System.Windows.Media.Imaging;

namespace GalteTix.ViewModels;

public partial class MemeTileViewModel : ObservableObject
{
    private const int ThumbnailPixelWidth = 240;

    private readonly IGifCacheService _cache;

    [ObservableProperty]
    private BitmapSource? _thumbnail;

    private string? _localPath;

    [ObservableProperty]
    private bool _isFavorite;

    public LocalMemeRecord? Record { get; }

    public GifSearchResult? RemoteResult { get; }

    public bool IsLocal => Record is not null;

    public string DisplayName => Record?.OriginalFileName ?? RemoteResult?.Title ?? "Meme";

    /// <summary>
    /// Each constructor sets exactly one of Record and RemoteResult, so a null Record means
    /// RemoteResult is present.
    /// </summary>
    public MemeSource Source => Record is not null ? MemeSource.Local : RemoteResult!.Source;

    public string FavoriteKey => Record?.Id ?? RemoteResult!.Id;

    public string FavoriteActionLabel => IsFavorite ? "Remove from favourites" : "Add to favourites";

    public MemeTileViewModel(LocalMemeRecord record, string fullPath)
    {
        Record = record;
        _localPath = fullPath;
    }

    public MemeTileViewModel(GifSearchResult remoteResult, IGifCacheService cache)
    {
        RemoteResult = remoteResult;
        _cache = cache;
    }

    public async Task<string> EnsureLocalPathAsync(CancellationToken ct = default)
    {
        if (_localPath is not null)
            return _localPath;
        // Storing the path means later calls return at once without downloading again.
        _localPath = await _cache.GetOrDownloadAsync(RemoteResult!, ct);
        return _localPath;
    }

    public async Task LoadThumbnailAsync(CancellationToken ct = default)
    {
        // Any failure, cancellation included, is swallowed and leaves Thumbnail as it was.
        try
        {
            if (IsLocal)
            {
                var path = _localPath!;
                // Decoding runs on the thread pool to keep the caller's thread free.
                Thumbnail = await Task.Run(() => ImageDecoding.DecodeFirstFrame(path, ThumbnailPixelWidth), ct);
            }
            else
            {
                var bytes = await _cache.DownloadPreviewAsync(RemoteResult!, ct);
                Thumbnail = await Task.Run(() => ImageDecoding.DecodeFirstFrameFromBytes(bytes, ThumbnailPixelWidth), ct);
            }
        }
        catch (OperationCanceledException)
        {
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// FavoriteActionLabel is computed from IsFavorite, so its change notification must be raised
    /// here by hand.
    /// </summary>
    partial void OnIsFavoriteChanged(bool value) => OnPropertyChanged(nameof(FavoriteActionLabel));
}
