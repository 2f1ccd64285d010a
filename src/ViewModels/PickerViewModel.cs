/*
 * Drives a meme/GIF picker that lists either the local library or one remote provider's results in
 * Items, plus a Favorites strip for the active source. Changing SearchText or ActiveSource reruns
 * RefreshAsync. For remote sources, that run waits out a debounce, then either searches or
 * resolves a pasted link, and LoadMoreAsync appends further pages. _searchCts marks the current
 * remote search, so cancelled runs and late pages can tell they are stale by reference comparison.
 * Selecting a tile copies its local file to the clipboard, raises RequestClose, then may
 * auto-paste according to settings. File and clipboard imports go into the local library and
 * switch the view to Local.
 */
using System.Collections.ObjectModel;
using System.IO;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using GalteTix.Models;
using GalteTix.Services;
using Microsoft.Win32;

namespace GalteTix.ViewModels;

public partial class PickerViewModel : ObservableObject
{
	/// <summary>
	/// Each keystroke cancels the pending delay, so a remote request starts only after typing
	/// pauses for this long.
	/// </summary>
	private static readonly TimeSpan SearchDebounce = TimeSpan.FromMilliseconds(350);
	/// <summary>
	/// Page size for remote searches; a page shorter than this ends paging.
	/// </summary>
	private const int RemoteResultLimit = 50;
	private readonly ILocalMemeLibraryService _library;
	private readonly IClipboardService _clipboard;
	private readonly ISettingsService _settings;
	private readonly IAutoPasteService _autoPaste;
	private readonly IGifCacheService _gifCache;
	private readonly IFavoritesService _favorites;
	private readonly IReadOnlyList<IGifProvider> _providers;
	/// <summary>
	/// Belongs to the newest remote search run; it is null when the source is Local or no remote
	/// search is pending.
	/// </summary>
	private CancellationTokenSource? _searchCts;
	/// <summary>
	/// Count of remote results already in Items, passed as the offset for the next page.
	/// </summary>
	private int _remoteOffset;
	/// <summary>
	/// True only when the last remote page came back full.
	/// </summary>
	private bool _remoteHasMore;
	/// <summary>
	/// Stops overlapping LoadMoreAsync calls.
	/// </summary>
	private bool _isLoadingMore;
	/// <summary>
	/// Set when Items holds the single result of a resolved link, which has no further pages.
	/// </summary>
	private bool _showingResolvedLink;

	public PickerViewModel(
		ILocalMemeLibraryService library,
		IClipboardService clipboard,
		ISettingsService settings,
		IAutoPasteService autoPaste,
		IGifCacheService gifCache,
		IFavoritesService favorites,
		IEnumerable<IGifProvider> providers)
	{
		_library = library;
		_clipboard = clipboard;
		_settings = settings;
		_autoPaste = autoPaste;
		_gifCache = gifCache;
		_favorites = favorites;
		_providers = providers.ToList();

		// No property-change handler has fired yet, so both collections are filled directly here.
		RefreshLocalItems();
		RefreshFavorites();
	}

	public event EventHandler? RequestClose;

	public ObservableCollection<MemeTileViewModel> Items { get; } = new();
	public ObservableCollection<MemeTileViewModel> Favorites { get; } = new();

	[ObservableProperty] private string _searchText = string.Empty;
	[ObservableProperty] private string _statusMessage = string.Empty;
	[ObservableProperty] private bool _isBusy;
	[ObservableProperty] private bool _isDialogOpen;
	[ObservableProperty] private bool _hasFavorites;
	[ObservableProperty] private MemeSource _activeSource;

	public bool IsLocalSource => ActiveSource == MemeSource.Local;
	public bool IsGiphySource => ActiveSource == MemeSource.Giphy;
	public string SearchPlaceholder => IsLocalSource ? "Search your memes..." : ActiveProvider?.SearchPlaceholder ?? "Search...";

	/// <summary>
	/// Null when no provider matches; RefreshAsync then returns without touching Items.
	/// </summary>
	private IGifProvider? ActiveProvider => _providers.FirstOrDefault(p => p.Source == ActiveSource);

	/// <summary>Returns an image/GIF currently on the clipboard, or null.</summary>
	public ClipboardImportPayload? ReadClipboardImage()
	{
		try
		{
			// Any exception from the clipboard read is reported as null rather than thrown.
			return _clipboard.TryReadImage();
		}
		catch
		{
			return null;
		}
	}

	/// <summary>Imports an image-clipboard payload into the Local library via the shared import path.</summary>
	public async Task ImportClipboardAsync(ClipboardImportPayload payload)
	{
		try
		{
			// File payloads go through ImportPathsAsync, which does its own extension filtering
			// and switches to Local.
			if (payload.HasFiles)
			{
				await ImportPathsAsync(payload.FilePaths!);
				return;
			}
			if (!payload.HasBytes) return;
			// HH is a 24-hour clock, so 14:05:09 ends the name in 140509, followed by the
			// payload's extension.
			var name = $"pasted-{DateTime.Now:yyyy-MM-dd-HHmmss}{payload.Extension}";
			var record = await _library.ImportBytesAsync(payload.Data!, payload.Extension!, name);
			if (record == null)
			{
				StatusMessage = "Couldn't add that image.";
				return;
			}
			// If the source was already Local, no change event fires, so the explicit refresh
			// below is what shows the new item.
			ActiveSource = MemeSource.Local;
			RefreshLocalItems();
			StatusMessage = $"Pasted {name}";
		}
		catch (Exception ex)
		{
			StatusMessage = $"Couldn't paste image: {ex.Message}";
		}
	}

	/// <summary>
	/// The returned task is not awaited, so RefreshAsync handles its own errors.
	/// </summary>
	partial void OnSearchTextChanged(string value) => RefreshAsync();

	partial void OnActiveSourceChanged(MemeSource value)
	{
		OnPropertyChanged(nameof(IsLocalSource));
		OnPropertyChanged(nameof(IsGiphySource));
		OnPropertyChanged(nameof(SearchPlaceholder));
		// When the text was non-empty, this already starts a refresh; the RefreshAsync call below
		// cancels and replaces it.
		SearchText = string.Empty;
		RefreshFavorites();
		RefreshAsync();
	}

	[RelayCommand]
	private void SelectSource(MemeSource source) => ActiveSource = source;

	[RelayCommand]
	private async Task SelectItemAsync(MemeTileViewModel? tile)
	{
		if (tile == null) return;
		try
		{
			IsBusy = true;
			string path = await tile.EnsureLocalPathAsync();
			await _clipboard.CopyLocalFileAsync(path);
			StatusMessage = $"Copied {tile.DisplayName}";
			// Raised only once the copy succeeded. With any InsertMode other than the two below,
			// the file stays on the clipboard for a manual paste.
			RequestClose?.Invoke(this, EventArgs.Empty);

			switch (_settings.Current.InsertMode)
			{
				case InsertMode.PasteIntoActiveWindow:
					await _autoPaste.PasteAsync(pressEnter: false);
					break;
				case InsertMode.PasteAndSend:
					await _autoPaste.PasteAsync(pressEnter: true);
					break;
			}
		}
		catch (Exception ex)
		{
			// If the auto-paste step threw, RequestClose has already been raised by this point.
			StatusMessage = $"Couldn't insert {tile.DisplayName}: {ex.Message}";
		}
		finally
		{
			IsBusy = false;
		}
	}

	[RelayCommand]
	private async Task ToggleFavoriteAsync(MemeTileViewModel? tile)
	{
		if (tile == null) return;
		if (_favorites.IsFavorite(tile.Source, tile.FavoriteKey))
		{
			await _favorites.RemoveAsync(tile.Source, tile.FavoriteKey);
			StatusMessage = $"Removed {tile.DisplayName} from favourites";
		}
		else
		{
			await _favorites.AddAsync(new FavoriteRecord
			{
				Source = tile.Source,
				Key = tile.FavoriteKey,
				Title = tile.DisplayName,
				PreviewUrl = tile.RemoteResult?.PreviewUrl,
				FullUrl = tile.RemoteResult?.FullUrl,
				DateAdded = DateTimeOffset.Now
			});
			StatusMessage = $"Added {tile.DisplayName} to favourites";
		}
		RefreshFavorites();
		// Rebuilding the strip only marks its own tiles, so Items tiles need their IsFavorite
		// flags recomputed separately.
		SyncFavoriteFlags();
	}

	[RelayCommand]
	private async Task RemoveItemAsync(MemeTileViewModel? tile)
	{
		// Only library tiles carry a Record, so remote tiles are ignored here.
		if (tile?.Record == null) return;
		await _library.RemoveAsync(tile.Record);
		// Drops any favourite that points at the removed record, keyed by the record Id.
		await _favorites.RemoveAsync(MemeSource.Local, tile.Record.Id);
		RefreshLocalItems();
		RefreshFavorites();
		StatusMessage = $"Removed {tile.DisplayName}";
	}

	[RelayCommand]
	private async Task ImportFilesAsync()
	{
		var dialog = new OpenFileDialog
		{
			Multiselect = true,
			Filter = "Images and GIFs|*.jpg;*.jpeg;*.png;*.gif",
			Title = "Add memes"
		};

		// The finally block resets this flag even if the dialog or the import throws.
		IsDialogOpen = true;
		try
		{
			if (dialog.ShowDialog() == true)
				await ImportPathsAsync(dialog.FileNames);
		}
		finally
		{
			IsDialogOpen = false;
		}
	}

	public async Task ImportPathsAsync(IEnumerable<string> paths)
	{
		var supported = paths.Where(p =>
		{
			// Lower-casing lets ".GIF" match, keeping this check in line with the dialog filter.
			var ext = Path.GetExtension(p).ToLowerInvariant();
			return ext is ".jpg" or ".jpeg" or ".png" or ".gif";
		}).ToList();

		if (supported.Count == 0)
		{
			StatusMessage = "No supported image/GIF files in that selection.";
			return;
		}

		var imported = await _library.ImportAsync(supported);
		ActiveSource = MemeSource.Local;
		RefreshLocalItems();
		// The count comes from the library, so it can be lower than the number of files passed in.
		StatusMessage = $"Added {imported.Count} meme(s).";
	}

	public void OnShown()
	{
		// Only a non-empty value triggers a refresh, so Local also reloads explicitly here to pick
		// up library changes made while hidden.
		SearchText = string.Empty;
		if (IsLocalSource)
			RefreshLocalItems();
		RefreshFavorites();
	}

	public async Task LoadMoreAsync()
	{
		if (IsLocalSource || _showingResolvedLink || !_remoteHasMore || _isLoadingMore) return;
		var provider = ActiveProvider;
		if (provider == null || !provider.IsConfigured) return;

		_isLoadingMore = true;
		var queryAtStart = SearchText;
		// The CTS reference identifies which search generation this page belongs to.
		var searchAtStart = _searchCts;
		try
		{
			// This request is not cancellable; results are discarded afterwards if the staleness
			// checks fail.
			var more = await provider.SearchAsync(queryAtStart, RemoteResultLimit, _remoteOffset, CancellationToken.None);
			if (!string.Equals(queryAtStart, SearchText, StringComparison.Ordinal)) return; // stale: the user typed while this page loaded
			if (!ReferenceEquals(searchAtStart, _searchCts)) return; // stale: the source changed or the search restarted

			foreach (var result in more)
			{
				var tile = new MemeTileViewModel(result, _gifCache);
				Items.Add(tile);
				// The thumbnail load is neither awaited nor tied to a token.
				tile.LoadThumbnailAsync();
			}

			_remoteOffset += more.Count;
			// With a limit of 50, a page of 50 keeps paging enabled and a page of 37 stops it.
			_remoteHasMore = more.Count >= RemoteResultLimit;
			SyncFavoriteFlags();
			StatusMessage = $"{Items.Count} result(s).";
		}
		catch (Exception ex)
		{
			StatusMessage = $"Couldn't load more: {ex.Message}";
			// Paging stays off after a failure until the next RefreshAsync resets it.
			_remoteHasMore = false;
		}
		finally
		{
			_isLoadingMore = false;
		}
	}

	private async Task RefreshAsync()
	{
		// Cancelling ends the previous run's delay or search in its OperationCanceledException
		// handler.
		_searchCts?.Cancel();
		_searchCts?.Dispose();
		_searchCts = null;
		_remoteOffset = 0;
		_remoteHasMore = false;
		_showingResolvedLink = false;

		if (IsLocalSource)
		{
			RefreshLocalItems();
			return;
		}

		var provider = ActiveProvider;
		if (provider == null) return;

		if (!provider.IsConfigured)
		{
			Items.Clear();
			StatusMessage = provider.NotConfiguredMessage;
			return;
		}

		// The CTS is published before the first await so that a newer run can cancel it.
		var cts = new CancellationTokenSource();
		_searchCts = cts;
		try
		{
			await Task.Delay(SearchDebounce, cts.Token);
			IsBusy = true;

			if (provider.CanResolveLink(SearchText))
			{
				await ResolveLinkAsync(provider, cts.Token);
				return;
			}

			StatusMessage = "Searching...";
			var results = await provider.SearchAsync(SearchText, RemoteResultLimit, 0, cts.Token);
			// Catches a provider that finished without observing the token, before Items is
			// replaced.
			cts.Token.ThrowIfCancellationRequested();

			Items.Clear();
			foreach (var result in results)
			{
				var tile = new MemeTileViewModel(result, _gifCache);
				Items.Add(tile);
				tile.LoadThumbnailAsync(cts.Token);
			}

			_remoteOffset = results.Count;
			_remoteHasMore = results.Count >= RemoteResultLimit;
			SyncFavoriteFlags();
			StatusMessage = results.Count == 0 ? "No results." : $"{results.Count} result(s).";
		}
		catch (OperationCanceledException)
		{
			// Superseded by a newer keystroke - nothing to report.
		}
		catch (Exception ex)
		{
			StatusMessage = $"Search failed: {ex.Message}";
		}
		finally
		{
			// The run that still owns _searchCts clears IsBusy, and so does a superseded run that no
			// newer search replaced (eg. after a switch to Local). A superseded run finishing late
			// must not clear the busy flag set by the newer search.
			if (_searchCts == null || ReferenceEquals(_searchCts, cts)) IsBusy = false;
		}
	}

	/// <summary>
	/// Runs inside RefreshAsync's try block, so cancellation, errors and clearing IsBusy are all
	/// handled there.
	/// </summary>
	private async Task ResolveLinkAsync(IGifProvider provider, CancellationToken ct)
	{
		StatusMessage = "Opening link...";
		var result = await provider.ResolveLinkAsync(SearchText, ct);
		ct.ThrowIfCancellationRequested();

		// Cleared even on a null result, so earlier results don't linger under an invalid link.
		Items.Clear();
		if (result == null)
		{
			StatusMessage = "Couldn't find that GIF - check the link.";
			return;
		}

		var tile = new MemeTileViewModel(result, _gifCache);
		Items.Add(tile);
		tile.LoadThumbnailAsync(ct);
		_showingResolvedLink = true;
		SyncFavoriteFlags();
		StatusMessage = "Found 1 GIF from link.";
	}

	private void RefreshLocalItems()
	{
		// Whitespace-only text counts as empty and lists the whole library.
		var items = string.IsNullOrWhiteSpace(SearchText)
			? _library.GetAll()
			: _library.Search(SearchText);

		Items.Clear();
		foreach (var record in items)
		{
			var tile = new MemeTileViewModel(record, _library.GetFullPath(record));
			Items.Add(tile);
			tile.LoadThumbnailAsync();
		}
		SyncFavoriteFlags();
		// Wipes any leftover remote status such as "Searching...".
		StatusMessage = string.Empty;
	}

	private void RefreshFavorites()
	{
		Favorites.Clear();
		foreach (var fav in _favorites.GetForSource(ActiveSource))
		{
			MemeTileViewModel tile;
			if (fav.Source == MemeSource.Local)
			{
				// Scans the whole library for each favourite; favourites whose record no longer
				// exists are skipped.
				var record = _library.GetAll().FirstOrDefault(r => r.Id == fav.Key);
				if (record == null) continue;
				tile = new MemeTileViewModel(record, _library.GetFullPath(record));
			}
			else
			{
				// Remote favourites missing either URL cannot be rebuilt and are left out.
				if (fav.PreviewUrl == null || fav.FullUrl == null) continue;
				tile = new MemeTileViewModel(new GifSearchResult
				{
					Id = fav.Key,
					Title = fav.Title ?? "Favourite",
					PreviewUrl = fav.PreviewUrl,
					FullUrl = fav.FullUrl,
					Source = fav.Source
				}, _gifCache);
			}

			tile.IsFavorite = true;
			Favorites.Add(tile);
			tile.LoadThumbnailAsync();
		}
		HasFavorites = Favorites.Count > 0;
	}

	private void SyncFavoriteFlags()
	{
		// Favorites tiles are flagged in RefreshFavorites, so only Items needs this pass.
		foreach (var tile in Items)
			tile.IsFavorite = _favorites.IsFavorite(tile.Source, tile.FavoriteKey);
	}
}
