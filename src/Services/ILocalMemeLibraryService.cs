using GalteTix.Models;

namespace GalteTix.Services;

/// <summary>
/// The user's own meme files, stored by the app and found through records.
/// </summary>
public interface ILocalMemeLibraryService
{
    IReadOnlyList<LocalMemeRecord> GetAll();
    IReadOnlyList<LocalMemeRecord> Search(string query);
    /// <summary>
    /// Records hold no absolute path; resolve the file on disk through this.
    /// </summary>
    string GetFullPath(LocalMemeRecord record);

    /// <summary>
    /// Copies the given files into the library and returns a record for each one imported.
    /// </summary>
    Task<IReadOnlyList<LocalMemeRecord>> ImportAsync(IEnumerable<string> sourceFilePaths);

    /// <summary>
    /// Imports a file that's already in memory (e.g. one just downloaded from a
    /// provider) rather than one copied in.
    /// </summary>
    Task<LocalMemeRecord> ImportBytesAsync(byte[] data, string extension, string originalFileName);

    Task RemoveAsync(LocalMemeRecord record);
}
