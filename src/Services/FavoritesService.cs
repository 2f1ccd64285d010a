/*
 * Keeps favorite records in memory, loaded once at construction from favorites.json under the
 * roaming app-data folder. After each add or remove that changes the list, the whole list is
 * rewritten to the file. Records are matched by source plus key.
 */
using GalteTix.Models;
using System.IO;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace GalteTix.Services;

public sealed class FavoritesService : IFavoritesService
{
    private readonly string _path;
    private readonly List<FavoriteRecord> _records;
    private readonly JsonSerializerOptions _jsonOptions = new()
    {
        WriteIndented = true,
        Converters = { new JsonStringEnumConverter() }
    };

    public FavoritesService()
    {
        var folder = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
            "GalteTix");
        Directory.CreateDirectory(folder);
        _path = Path.Combine(folder, "favorites.json");
        _records = Load();
    }

    /// <summary>
    /// Sorts newest first by DateAdded and returns a new list, so later adds or removes do not
    /// change a list already handed out.
    /// </summary>
    public IReadOnlyList<FavoriteRecord> GetForSource(MemeSource source) =>
        _records.Where(r => r.Source == source).OrderByDescending(r => r.DateAdded).ToList();

    public bool IsFavorite(MemeSource source, string key) =>
        _records.Any(r => r.Source == source && r.Key == key);

    public async Task AddAsync(FavoriteRecord record)
    {
        // A record with an existing source and key is ignored and nothing is written.
        if (IsFavorite(record.Source, record.Key)) return;
        _records.Add(record);
        await SaveAsync();
    }

    public async Task RemoveAsync(MemeSource source, string key)
    {
        var removed = _records.RemoveAll(r => r.Source == source && r.Key == key);
        if (removed > 0) await SaveAsync();
    }

    private List<FavoriteRecord> Load()
    {
        if (!File.Exists(_path)) return new List<FavoriteRecord>();
        try
        {
            // Invalid JSON or a literal null in the file gives an empty list, and the next save
            // replaces that content; I/O errors are not caught here.
            return JsonSerializer.Deserialize<List<FavoriteRecord>>(File.ReadAllText(_path), _jsonOptions)
                   ?? new List<FavoriteRecord>();
        }
        catch (JsonException)
        {
            return new List<FavoriteRecord>();
        }
    }

    private async Task SaveAsync()
    {
        var json = JsonSerializer.Serialize(_records, _jsonOptions);
        await File.WriteAllTextAsync(_path, json);
    }
}
