using Avalonia;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;

[assembly: AvaloniaTestApplication(typeof(AldeZa.Tests.TestApp))]
[assembly: CollectionBehavior(DisableTestParallelization = true)]
// One App, DI container and dispatcher for the whole run, as in the program (its servers are process-wide).
[assembly: AvaloniaTestIsolation(AvaloniaTestIsolationLevel.PerAssembly)]

namespace AldeZa.Tests;

/// <summary>
/// Runs the program's own App headless, with HOME and the config folders in a temporary
/// directory so settings, licence store and projects never touch the real home.
/// </summary>
public static class TestApp
{
    public static readonly string Home = Directory.CreateTempSubdirectory("aldeza-home-").FullName;

    public static AppBuilder BuildAvaloniaApp()
    {
        Environment.SetEnvironmentVariable("HOME", Home);
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Home, ".config"));
        Environment.SetEnvironmentVariable("XDG_DOCUMENTS_DIR", Home);
        return AppBuilder.Configure<App>().UseHeadless(new AvaloniaHeadlessPlatformOptions());
    }
}
