/*
 * Exposes the current app settings and an asynchronous save for persisting them.
 */
using GalteTix.Models;

namespace GalteTix.Services;

public interface ISettingsService
{
    AppSettings Current { get; }
    Task SaveAsync();
}
