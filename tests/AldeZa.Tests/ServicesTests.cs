using Avalonia.Headless.XUnit;
using AldeZa.Helpers;
using AldeZa.Services;
using static AldeZa.Tests.TestSupport;

namespace AldeZa.Tests;

public class ServicesTests
{
    [AvaloniaFact]
    public async Task IntegrityCheck_AcceptsANewProject_AndRefusesAMissingFile()
    {
        var project = NewProject();
        ProjectPersistence.CreateProjectSignatureFile(project);
        var checker = new ProjectIntegrityChecker(project.FullPath, Get<AppState>());
        Assert.True(await checker.RunIntegrityCheck(project.Id));

        // Removing one template file must fail the check and name that file in its single message
        // box.
        File.Delete(Path.Combine(project.FullPath, "js/App/lights.js"));
        // Starts true so the assertion proves the check returned false.
        bool ok = true;
        var texts = await Answering(async () => ok = await checker.RunIntegrityCheck(project.Id), "Ok");
        Assert.False(ok);
        Assert.Contains("lights.js", texts.Single());
    }
}
