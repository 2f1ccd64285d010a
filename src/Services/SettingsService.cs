using GalteTix.Models;
using System.IO;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace GalteTix.Services;

public sealed class SettingsService : ISettingsService
{
    private readonly string _path;
    private readonly SemaphoreSlim _saveLock = new(1, 1);
    private readonly JsonSerializerOptions _jsonOptions = new()
    {
        WriteIndented = true,
        Converters = { new JsonStringEnumConverter() }
    };

    public SettingsService()
    {
        // Settings live in roaming AppData beside the favourites.
        var folder = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
            "GalteTix");
        Directory.CreateDirectory(folder);
        _path = Path.Combine(folder, "settings.json");
        Current = Load();
    }

    public AppSettings Current { get; }

    public async Task SaveAsync()
    {
        // Callers don't await, so saves can overlap: each waits its turn and serializes Current
        // only then, so the last one to run writes the latest values.
        await _saveLock.WaitAsync();
        try
        {
            var json = JsonSerializer.Serialize(Current, _jsonOptions);
            await File.WriteAllTextAsync(_path, json);
        }
        finally
        {
            _saveLock.Release();
        }
    }

    private AppSettings Load()
    {
        if (!File.Exists(_path)) return new AppSettings();
        try
        {
            return JsonSerializer.Deserialize<AppSettings>(File.ReadAllText(_path), _jsonOptions)
                   ?? new AppSettings();
        }
        catch (JsonException)
        {
            return new AppSettings();
        }
    }
}
