namespace GalteTix.Models;

/// <summary>
/// Where a meme comes from; Local, the user's own files, is the picker's default.
/// </summary>
public enum MemeSource
{
    Local,
    Giphy
}
