using GalteTix.Models;
using GalteTix.Services;

namespace GalteTix.Tests;

public class FavoritesServiceTests
{
    [Fact]
    public async Task Favourites_are_added_once_removed_and_kept_across_runs()
    {
        var favorites = new FavoritesService();
        var record = new FavoriteRecord { Source = MemeSource.Giphy, Key = "abc123", Title = "Cat", DateAdded = DateTimeOffset.Now };
        await favorites.AddAsync(record);
        await favorites.AddAsync(record);

        var reloaded = new FavoritesService();
        Assert.Single(reloaded.GetForSource(MemeSource.Giphy), f => f.Key == "abc123");
        Assert.False(reloaded.IsFavorite(MemeSource.Local, "abc123"));

        await reloaded.RemoveAsync(MemeSource.Giphy, "abc123");
        Assert.False(new FavoritesService().IsFavorite(MemeSource.Giphy, "abc123"));
    }
}
