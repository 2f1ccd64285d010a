using GalteTix.Services;

namespace GalteTix.Tests;

public class LocalMemeLibraryServiceTests
{
    [Fact]
    public async Task Library_imports_searches_removes_and_is_kept_across_runs()
    {
        var source = Path.Combine(Directory.CreateTempSubdirectory().FullName, "Funny Cat.PNG");
        await File.WriteAllBytesAsync(source, [1, 2, 3]);
        var library = new LocalMemeLibraryService();

        // A file that can't be read is left out; the readable one is still imported.
        var imported = await library.ImportAsync([source, source + ".missing"]);
        var file = Assert.Single(imported);
        var pasted = await library.ImportBytesAsync([4, 5], ".gif", "pasted.gif");
        Assert.Equal([1, 2, 3], await File.ReadAllBytesAsync(library.GetFullPath(file)));
        Assert.Equal([4, 5], await File.ReadAllBytesAsync(library.GetFullPath(pasted)));

        var reloaded = new LocalMemeLibraryService();
        Assert.Equal(pasted.Id, reloaded.GetAll()[0].Id);
        Assert.Equal(file.Id, Assert.Single(reloaded.Search(" funny cat ")).Id);
        Assert.Equal(reloaded.GetAll().Count, reloaded.Search(" ").Count);

        await reloaded.RemoveAsync(file);
        Assert.False(File.Exists(reloaded.GetFullPath(file)));
        Assert.DoesNotContain(new LocalMemeLibraryService().GetAll(), r => r.Id == file.Id);
    }

    [Fact]
    public void A_corrupt_index_is_an_empty_library()
    {
        var local = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
        var index = Path.Combine(local, "GalteTix", "Library", "index.json");
        Directory.CreateDirectory(Path.GetDirectoryName(index)!);
        File.WriteAllText(index, "{ not json");

        Assert.Empty(new LocalMemeLibraryService().GetAll());
    }
}
