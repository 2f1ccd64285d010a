using GalteTix.Models;
using System.IO;
using System.Text.Json;

namespace GalteTix.Services;

public sealed class LocalMemeLibraryService : ILocalMemeLibraryService
{
    private readonly string _libraryFolder;
    private readonly string _indexPath;
    private readonly List<LocalMemeRecord> _records;
    private readonly JsonSerializerOptions _jsonOptions = new() { WriteIndented = true };

    public LocalMemeLibraryService()
    {
        // The library lives in local AppData beside the GIF cache; the index sits with the files.
        var local = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
        _libraryFolder = Path.Combine(local, "GalteTix", "Library");
        Directory.CreateDirectory(_libraryFolder);
        _indexPath = Path.Combine(_libraryFolder, "index.json");
        _records = Load();
    }

    public IReadOnlyList<LocalMemeRecord> GetAll() =>
        _records.OrderByDescending(r => r.DateAdded).ToList();

    public IReadOnlyList<LocalMemeRecord> Search(string query)
    {
        if (string.IsNullOrWhiteSpace(query)) return GetAll();
        var trimmed = query.Trim();
        return GetAll()
            .Where(r => r.OriginalFileName.Contains(trimmed, StringComparison.OrdinalIgnoreCase))
            .ToList();
    }

    public string GetFullPath(LocalMemeRecord record) => Path.Combine(_libraryFolder, record.FileName);

    public async Task<IReadOnlyList<LocalMemeRecord>> ImportAsync(IEnumerable<string> sourceFilePaths)
    {
        var imported = new List<LocalMemeRecord>();
        foreach (var sourcePath in sourceFilePaths)
        {
            var record = NewRecord(Path.GetExtension(sourcePath), Path.GetFileName(sourcePath));
            try
            {
                await using var source = File.OpenRead(sourcePath);
                await using var target = File.Create(GetFullPath(record));
                await source.CopyToAsync(target);
            }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
            {
                // A file that can't be read is left out, so the others are still imported.
                File.Delete(GetFullPath(record));
                continue;
            }
            _records.Add(record);
            imported.Add(record);
        }

        if (imported.Count > 0) await SaveAsync();
        return imported;
    }

    public async Task<LocalMemeRecord> ImportBytesAsync(byte[] data, string extension, string originalFileName)
    {
        var record = NewRecord(extension, originalFileName);
        await File.WriteAllBytesAsync(GetFullPath(record), data);
        _records.Add(record);
        await SaveAsync();
        return record;
    }

    public async Task RemoveAsync(LocalMemeRecord record)
    {
        // File.Delete ignores a file that is already gone, so the record is removed either way.
        File.Delete(GetFullPath(record));
        _records.RemoveAll(r => r.Id == record.Id);
        await SaveAsync();
    }

    /// <summary>
    /// Files are stored under their id, so two imports with the same original name never collide.
    /// </summary>
    private static LocalMemeRecord NewRecord(string extension, string originalFileName)
    {
        var id = Guid.NewGuid().ToString("N");
        return new LocalMemeRecord
        {
            Id = id,
            FileName = id + extension.ToLowerInvariant(),
            OriginalFileName = originalFileName,
            DateAdded = DateTimeOffset.Now
        };
    }

    private List<LocalMemeRecord> Load()
    {
        if (!File.Exists(_indexPath)) return new List<LocalMemeRecord>();
        try
        {
            return JsonSerializer.Deserialize<List<LocalMemeRecord>>(File.ReadAllText(_indexPath), _jsonOptions)
                   ?? new List<LocalMemeRecord>();
        }
        catch (JsonException)
        {
            return new List<LocalMemeRecord>();
        }
    }

    private async Task SaveAsync()
    {
        var json = JsonSerializer.Serialize(_records, _jsonOptions);
        await File.WriteAllTextAsync(_indexPath, json);
    }
}
