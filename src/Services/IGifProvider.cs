using GalteTix.Models;

namespace GalteTix.Services;

/// <summary>
/// One online GIF source; check IsConfigured before searching, otherwise show NotConfiguredMessage.
/// </summary>
public interface IGifProvider
{
    MemeSource Source { get; }
    bool IsConfigured { get; }

    /// <summary>Message shown instead of results when this provider isn't configured.</summary>
    string NotConfiguredMessage { get; }

    /// <summary>Context-specific placeholder for this provider's search box.</summary>
    string SearchPlaceholder { get; }

    /// <summary>
    /// Limit and offset page through results, so later pages come from raising offset by limit.
    /// </summary>
    Task<IReadOnlyList<GifSearchResult>> SearchAsync(string query, int limit, int offset, CancellationToken ct);

    /// <summary>
    /// Whether this provider knows how to turn <paramref name="text"/> into one of
    /// its own GIFs, e.g. a media URL typed into the search box.
    /// </summary>
    bool CanResolveLink(string text);
    /// <summary>
    /// Call only when CanResolveLink returned true for the same text.
    /// </summary>
    Task<GifSearchResult?> ResolveLinkAsync(string text, CancellationToken ct);
}
