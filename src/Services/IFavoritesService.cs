/*
 * Contract for favorite records grouped by meme source, each favorite identified by its source and
 * key.
 */
using GalteTix.Models;

namespace GalteTix.Services;

public interface IFavoritesService
{
    IReadOnlyList<FavoriteRecord> GetForSource(MemeSource source);
    bool IsFavorite(MemeSource source, string key);
    Task AddAsync(FavoriteRecord record);
    Task RemoveAsync(MemeSource source, string key);
}
