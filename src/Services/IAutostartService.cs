/*
 * Contract for reading and setting one enabled flag for autostart.
 */
namespace GalteTix.Services;

public interface IAutostartService
{
    bool IsEnabled { get; }
    void SetEnabled(bool enabled);
}
