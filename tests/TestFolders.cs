using System.Runtime.CompilerServices;

namespace GalteTix.Tests;

/// <summary>
/// Points ApplicationData and LocalApplicationData (XDG_CONFIG_HOME and XDG_DATA_HOME on Linux)
/// at a fresh temporary folder before any service reads them.
/// </summary>
internal static class TestFolders
{
    [ModuleInitializer]
    internal static void Initialize()
    {
        var root = Path.Combine(Path.GetTempPath(), "GalteTix.Tests", Guid.NewGuid().ToString("N"));
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Directory.CreateDirectory(Path.Combine(root, "config")).FullName);
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", Directory.CreateDirectory(Path.Combine(root, "data")).FullName);
    }
}
