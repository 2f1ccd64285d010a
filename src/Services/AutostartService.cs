/*
 * Turns launch-at-login on or off through a per-user Run registry value holding the running
 * executable's quoted path. It reports the feature as on only when that value contains the current
 * path.
 */
using Microsoft.Win32;

namespace GalteTix.Services;

public sealed class AutostartService : IAutostartService
{
    private const string RunKeyPath = @"Software\Microsoft\Windows\CurrentVersion\Run";
    private const string ValueName = "GalteTix";

    public bool IsEnabled
    {
        get
        {
            using var key = Registry.CurrentUser.OpenSubKey(RunKeyPath, false);
            // Contains rather than equality is used because the stored value is wrapped in quotes;
            // a missing key or a non-string value gives false.
            return key?.GetValue(ValueName) is string value
                   && value.Contains(ExecutablePath, StringComparison.OrdinalIgnoreCase);
        }
    }

    public void SetEnabled(bool enabled)
    {
        using var key = Registry.CurrentUser.OpenSubKey(RunKeyPath, true)
                        ?? Registry.CurrentUser.CreateSubKey(RunKeyPath, true);
        if (enabled)
        {
            key.SetValue(ValueName, $"\"{ExecutablePath}\"");
        }
        else
        {
            key.DeleteValue(ValueName, false);
        }
    }

    private static string ExecutablePath =>
        Environment.ProcessPath ?? string.Empty;
}
