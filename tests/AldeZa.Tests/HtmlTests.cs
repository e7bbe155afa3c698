using System.Windows.Input;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.Media;
using Avalonia.Threading;
using Avalonia.VisualTree;
using CommunityToolkit.Mvvm.Input;
using AldeZa.Helpers;
using AldeZa.Models;
using AldeZa.Services;
using AldeZa.UserControls;
using AldeZa.ViewModels;
using AldeZa.Views;
using static AldeZa.Tests.TestSupport;

namespace AldeZa.Tests;

public class HtmlTests
{
    /// <summary>The main window with its HTML tab selected.</summary>
    private static (MainWindow Window, HTMLSetup View) OpenTab()
    {
        var window = OpenMain();
        var tabs = window.GetVisualDescendants().OfType<TabControl>().Single().Items.Cast<TabItem>().ToList();
        // The tab is found by its header, so this still works if the tab order changes.
        Get<MainWindowViewModel>().SelectedTabIndex = tabs.FindIndex(t => (string)t.Header! == "HTML");
        // Runs pending jobs so the tab's content exists before HTMLSetup is looked up.
        Dispatcher.UIThread.RunJobs();
        var view = window.GetVisualDescendants().OfType<HTMLSetup>().Single();
        Assert.IsType<HTMLSetupViewModel>(view.DataContext);
        return (window, view);
    }

    /// <summary>Runs the command of the tab's button bound to it.</summary>
    private static async Task Press(HTMLSetup view, ICommand command)
    {
        var button = view.GetVisualDescendants().OfType<Button>().First(b => b.Command == command);
        // Async commands are awaited so the test sees their result; the button's own parameter is
        // passed in both cases.
        if (command is IAsyncRelayCommand run) await run.ExecuteAsync(button.CommandParameter);
        else command.Execute(button.CommandParameter);
    }

    /// <summary>
    /// Single fails if two combo boxes share the same items source.
    /// </summary>
    private static ComboBox Combo(HTMLSetup view, object items) =>
        view.GetVisualDescendants().OfType<ComboBox>().Single(c => c.ItemsSource == items);

    /// <summary>Lets the view model's 400 ms history debounce run out.</summary>
    private static async Task Settle()
    {
        // 12 rounds of 50 ms give at least 600 ms, past the 400 ms debounce.
        for (int i = 0; i < 12; i++) { Dispatcher.UIThread.RunJobs(); await Task.Delay(50); }
    }

    [AvaloniaFact]
    public async Task Generate_WritesLookMenuAndUserCode_ReloadsPreview_JsParses_AndPageLoadsWithoutErrors()
    {
        var project = NewProject("Look");
        var (window, view) = OpenTab();
        var vm = Get<HTMLSetupViewModel>();
        var html = vm.CurrentHtml;
        Get<AppState>().CurrentProjectConfig.MenuItems.AddOrUpdate("Info", true, "", "", "<p>About us</p>");
        Get<AppState>().CurrentProjectConfig.AddRemoveAllHtml = true; // the page's HTML shown (Generate writes this rule too)
        await UseNpm();
        await NodeServerManager.StartNodeServerAsync(project.FullPath);
        var web = window.FindControl<NativeWebView>("WebViewControl")!;
        var errors = new List<string>();
        web.ConsoleMessage += (_, e) => { if (e.Level == "error") errors.Add(e.Message); };
        int reloads = 0;
        Action counted = () => reloads++;
        vm.RequestReload += counted;
        // A model whose "Seat" has a texture group: its menu panel is the flyout of the picked Seat.
        var model = Get<AppState>().CurrentModelState;
        var (modelPath, dir) = (model.Path, Directory.CreateTempSubdirectory("aldeza-model-").FullName);
        var seat = new AssignedTexture { Name = "P: Seat*M: Wood", Textures = { new TextureItem { Path = Path.Combine(dir, "wood.png") } } };
        // Flyout and tabs widths (%) for screens narrower than 768, 992, 1200 px, and wider.
        static string Band(string width, params int[] pcts) => pcts[new[] { 768, 992, 1200 }.Count(b => double.Parse(width) >= b)].ToString();
        try
        {
            model.Path = WriteObj(dir);
            model.AllTextures.Add(seat);
            await Get<IObjectCreator>().LoadObjToScene(true);
            Assert.True(await WebViewProvider.WaitForServerAsync("http://localhost:3000/", 20, 250));
            Get<ProjectSetupViewModel>().NavigatePreviewCommand.Execute(null);
            // Polls until the script returns exactly the wanted value.
            async Task<string?> Page(string script, string want) => await PageWhen(script, got => got == want);
            async Task<string?> PageWhen(string script, Func<string?, bool> ok)
            {
                string? got = null;
                // Up to 300 polls 200 ms apart, about 60 s. The last value is returned even when
                // it never matched, so the caller's assert shows it.
                for (int i = 0; i < 300 && !ok(got); i++) { await Task.Delay(200); got = await web.InvokeScript(script); }
                return got;
            }
            // Waits for the page's app and renderer before anything is changed or generated.
            Assert.Equal("true", await Page("String(!!(window.app && app.renderer))", "true"));

            html.MainColors.PrimaryColor = Color.Parse("#102030");
            html.Buttons.BtnNormalBckgColor = Color.Parse("#A1B2C3");
            html.Buttons.BtnBorderRadius = 7;
            html.Forms.FormBorderSize = 3;
            html.Loader.LoaderFontSize = 2.5;
            html.FlyoutMenu.FlyoutImgAnimDelay = 321;
            html.FlyoutMenu.FlyoutCloseBtnEnabled = true;
            html.MyTooltips.TooltipShowtimer = 555;
            html.FlyoutMenu.FlyoutRowImgCount = 2;
            html.FlyoutMenu.FlyoutBackColor = Color.Parse("#405060");
            html.FlyoutMenu.FlyoutCloseBtnColor = Color.Parse("#FF0000");
            (html.FlyoutSizes.FlyoutWidthSmall, html.FlyoutSizes.FlyoutWidthMedium, html.FlyoutSizes.FlyoutWidthLarge, html.FlyoutSizes.FlyoutWidthXLarge) = (60, 45, 35, 25);
            (html.FlyoutSizes.TabsWidthSmall, html.FlyoutSizes.TabsWidthMedium, html.FlyoutSizes.TabsWidthLarge, html.FlyoutSizes.TabsWidthXLarge) = (77, 66, 55, 44);
            html.UserHtml.LoaderDisableCb = true;
            html.UserHtml.UserHeaderCode = "<p id=\"userHeader\">Hello</p>";
            html.UserHtml.UserCssCode = "#userHeader { color: rgb(1, 2, 3); }";
            html.UserHtml.UserJsCode = "window.userCode = 42;";
            // easeOutBack is expected in the CSS as cubic-bezier(0.34, 1.56, 0.64, 1).
            Combo(view, vm.AnimEasing).SelectedItem = "easeOutBack";
            // Top-Right is expected as 'from-top-right' in Raycaster.js and as the flyout's class.
            Combo(view, vm.HtmlFlyOutFrom).SelectedItem = "Top-Right";

            // Every entry of the list, then back from tabs to an accordion.
            foreach (var pos in vm.HtmlMenuPos.Append("Left"))
            {
                Combo(view, vm.HtmlMenuPos).SelectedItem = pos;
                // This marker is wiped by a reload, so its absence proves the new page was loaded.
                await web.InvokeScript("window.beforeReload = 1");
                await Press(view, vm.UploadHtmlSetupCommand);
                Assert.Equal("true", await Page("String(window.beforeReload === undefined && !!window.app)", "true"));
                var index = Read(project, "index.html");
                bool tabs = pos is "Top" or "Bottom";
                // The list's first entry is expected to produce the div with id "right"; the other
                // entries use their lower-cased name.
                Assert.Contains($"<div id=\"{(pos == vm.HtmlMenuPos[0] ? "right" : pos.ToLowerInvariant())}\">", index);
                // Tab markup appears only for Top and Bottom; the other positions get an
                // accordion.
                Assert.True(tabs == index.Contains("openTab('info'"), pos);
                Assert.Contains(tabs ? "<div id=\"info\" class=\"tabContent\"" : "<h3 class=\"accordion\"  >Info</h3>", index);
                // The tab size controls are shown only when the menu is tabs.
                Assert.Equal(tabs, view.FindControl<DockPanel>("FlyoutTabSizes")!.IsVisible);
                if (tabs)
                {
                    // Measured once the opened panel is laid out.
                    var sizes = (await PageWhen($"(() => {{ document.getElementById('{pos.ToLowerInvariant()}').classList.add('open'); return innerWidth + '|' + Math.round(document.getElementById('tabSetup').offsetWidth / innerWidth * 100); }})()",
                        got => got?.EndsWith("|0") == false))!.Split('|');
                    Assert.Equal(Band(sizes[0], 77, 66, 55, 44), sizes[1]);
                }
            }
            // One reload per Generate: the loop runs once per list entry plus the extra Left.
            Assert.Equal(6, reloads);

            var css = Read(project, "css/style.css");
            // Colours are written with an alpha byte (#102030 becomes #102030FF), and sizes get
            // their px, em or % unit.
            foreach (var v in new[] { "--primaryColor: #102030FF;", "--btnNormalBckgColor: #A1B2C3FF;", "--btnBorderRadius: 7px;",
                         "--formBorderSize: 3px;", "--loaderFontSize: 2.5em;", "--tabsWidthSmall: 77%;", "--animEasing: cubic-bezier(0.34, 1.56, 0.64, 1);" })
                Assert.Contains(v, css);
            Assert.Contains("#userHeader { color: rgb(1, 2, 3); }", css);
            Assert.Contains("const flyMotion = 'from-top-right'; const animDelay = '321'; const showCloseBtn = true;", Read(project, "js/App/Raycaster.js"));
            Assert.Contains("const tooltipShowTimer = 555;", Read(project, "js/App/Raycaster.js"));
            await AssertModulesParse(project, "js/main.js", "js/App/Raycaster.js");

            // The preview shows the last generated page: the user's code runs, the look is applied.
            Assert.Equal("42", await Page("String(window.beforeReload === undefined && window.app && app.renderer && window.userCode)", "42"));
            Assert.Equal("rgb(1, 2, 3)", await web.InvokeScript("getComputedStyle(document.getElementById('userHeader')).color"));
            Assert.Equal("7px", await web.InvokeScript("getComputedStyle(document.querySelector('.tablink, .button')).borderRadius"));
            Assert.Equal("true", await web.InvokeScript("String(!!document.querySelector('#left h3.accordion') && !document.querySelector('#tabs'))"));
            // With the loader disabled, the loader text stays display none even after its hidden
            // class is removed.
            Assert.Equal("none", await web.InvokeScript("(() => { const l = document.getElementById('loaderText'); l.classList.remove('hidden'); return getComputedStyle(l).display; })()"));

            // A click on the Seat in the 3D view opens its texture group in the flyout, from the top
            // right, at the width set for the screen's width.
            const string flyout = """
                (() => { const f = document.getElementById('flyout'), r = f.getBoundingClientRect(), c = document.getElementById('flyoutContent');
                  return [f.className, Math.round(r.right) === innerWidth && Math.round(r.top) === 0, getComputedStyle(f).backgroundColor,
                    getComputedStyle(document.getElementById('flyoutClose')).color, getComputedStyle(c).gridTemplateColumns.split(' ').length,
                    c.querySelectorAll('img.texThumb').length, innerWidth, Math.round(r.width / innerWidth * 100)].join('|'); })()
                """;
            var widths = new List<string>();
            // The current width, then 1900, so the flyout is measured at two screen widths.
            foreach (var width in new[] { window.Width, 1900 })
            {
                window.Width = width;
                Dispatcher.UIThread.RunJobs();
                // Waits until the page reports a width not yet seen, i.e. the resize has reached
                // it.
                await PageWhen("String(innerWidth)", w => w != null && !widths.Contains(w));
                // Projects the centre of the Seat's first triangle to client coordinates; returns
                // '' until the object is loaded.
                var xy = (await PageWhen("""
                    (() => { const o = app.object?.getObjectByName('Seat'); if (!o) return '';
                      const p = o.geometry.attributes.position, v = o.position.clone().set(0, 0, 0);
                      for (let i = 0; i < 3; i++) v.add(o.position.clone().fromBufferAttribute(p, i));
                      v.divideScalar(3).applyMatrix4(o.matrixWorld).project(app.camera);
                      const r = app.renderer.domElement.getBoundingClientRect();
                      return (r.left + (v.x + 1) / 2 * r.width) + ',' + (r.top + (1 - v.y) / 2 * r.height); })()
                    """, v => v?.Contains(',') == true))!.Split(',');
                // Closed first so the click below has to open it again.
                await web.InvokeScript("document.getElementById('flyoutClose').click()");
                // The page point is in the web view's coordinates and is translated to the
                // window's.
                var at = web.TranslatePoint(new Point(double.Parse(xy[0]), double.Parse(xy[1])), window)!.Value;
                window.MouseDown(at, MouseButton.Left);
                window.MouseUp(at, MouseButton.Left);
                var got = (await PageWhen(flyout, v => v?.StartsWith("from-top-right open|true|") == true))!.Split('|');
                // The expected values in order: the flyout is open from the top right at the edge,
                // the background is #405060, the close button is red, there are 2 image columns,
                // and there is one thumbnail for the single texture. The last two fields, width
                // and percent, are checked on their own.
                Assert.Equal("from-top-right open|true|rgb(64, 80, 96)|rgb(255, 0, 0)|2|1", string.Join('|', got[..^2]));
                Assert.Equal(Band(got[^2], 60, 45, 35, 25), got[^1]);
                widths.Add(got[^2]);
            }
            // Different page widths show that the window resize reached the page.
            Assert.NotEqual(widths[0], widths[1]);
            Assert.Equal("false", await web.InvokeScript("document.getElementById('flyoutClose').click(); String(document.getElementById('flyout').classList.contains('open'))"));
        }
        finally
        {
            // The shared model, textures and menu are put back so later tests start from the same
            // state.
            vm.RequestReload -= counted;
            model.AllTextures.Remove(seat);
            model.Path = modelPath;
            Get<AppState>().CurrentProjectConfig.MenuItems.ClearCategory("TextureGroups");
            Get<AppState>().CurrentProjectConfig.MenuItems.Remove("Info");
            await Close(window);
        }
        // Checked after cleanup so errors logged until the window closed are counted too.
        Assert.Empty(errors);
    }

    [AvaloniaFact]
    public async Task ThemePresets_ApplyBuiltIn_SaveListed_ReservedAndExistingNames_Delete()
    {
        var (window, view) = OpenTab();
        var vm = Get<HTMLSetupViewModel>();
        var file = Path.Combine(TestApp.Home, ".config", "AldeZa", "ThemePresets", "presets.json");

        Combo(view, vm.ThemePicker).SelectedItem = "Orange/Black";
        // Picking a built-in theme copies its colours into the current settings.
        Assert.Equal(ThemePreset.OrangeBlack.Buttons.BtnNormalBckgColor, vm.CurrentHtml.Buttons.BtnNormalBckgColor);
        Assert.Equal(ThemePreset.OrangeBlack.MainColors.PrimaryColor, vm.CurrentHtml.MainColors.PrimaryColor);

        vm.CurrentHtml.Buttons.BtnBorderRadius = 13;
        vm.CurrentHtml.Presets.PresetNameTBox = "Mine";
        await Press(view, vm.SavePresetCommand);
        Assert.Contains("Mine", Combo(view, vm.SavedPresets).Items.Cast<string>());
        Assert.Contains("\"Mine\"", File.ReadAllText(file));

        // Another theme, then the saved preset back.
        Combo(view, vm.ThemePicker).SelectedItem = "Cyan";
        // Applying Cyan resets the border radius away from the saved 13.
        Assert.NotEqual(13, vm.CurrentHtml.Buttons.BtnBorderRadius);
        Combo(view, vm.SavedPresets).SelectedItem = "Mine";
        Assert.Equal(13, vm.CurrentHtml.Buttons.BtnBorderRadius);
        // Loading a saved preset sets the theme picker back to its placeholder text.
        Assert.Equal("Select Color Sheme", vm.CurrentHtml.SelectedColorTheme);

        vm.CurrentHtml.Presets.PresetNameTBox = "Cyan";
        // A built-in theme name is reserved, and the single dialog is answered Ok.
        Assert.Contains("reserved", (await Answering(() => Press(view, vm.SavePresetCommand), "Ok")).Single());
        vm.CurrentHtml.Presets.PresetNameTBox = "Mine";
        vm.CurrentHtml.Buttons.BtnBorderRadius = 2;
        // An existing name asks before overwriting; answering No keeps the stored value.
        Assert.Contains("already exists", (await Answering(() => Press(view, vm.SavePresetCommand), "No")).Single());
        Assert.Equal(13, PresetStorageService.Load()["Mine"].Buttons.BtnBorderRadius);

        Combo(view, vm.SavedPresets).SelectedItem = "Mine";
        await Answering(() => Press(view, vm.DeletePresetCommand), "Yes");
        Assert.DoesNotContain("Mine", vm.SavedPresets);
        Assert.DoesNotContain("\"Mine\"", File.ReadAllText(file));
        await Close(window);
    }

    [AvaloniaFact]
    public async Task LogoAndFavicon_CopiedAndTagged_ReplacedAndRemovedFromTheirFolders()
    {
        var project = NewProject("Brand");
        var (window, view) = OpenTab();
        var vm = Get<HTMLSetupViewModel>();
        var dir = Directory.CreateTempSubdirectory("brand-").FullName;
        var png = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mP8z8BQDwAEhQGAhKmMIQAAAABJRU5ErkJggg==");
        File.WriteAllBytes(Path.Combine(dir, "my logo.png"), png);
        File.WriteAllBytes(Path.Combine(dir, "logo2.png"), png);
        File.WriteAllText(Path.Combine(dir, "fav.svg"), "<svg xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"0 0 8 8\"><rect width=\"8\" height=\"8\"/></svg>");
        string At(string relative) => Path.Combine(project.FullPath, relative);

        Picker.Next.Enqueue([Path.Combine(dir, "my logo.png")]);
        await Press(view, vm.LogoImageLoadCommand);
        Picker.Next.Enqueue([Path.Combine(dir, "fav.svg")]);
        await Press(view, vm.FavIconLoadCommand);
        Assert.NotNull(vm.ProjLogoImage);
        Assert.NotNull(vm.ProjFaviconImage);
        await Press(view, vm.UploadHtmlSetupCommand);
        // A space in the file name becomes an underscore in the copy, and the favicon goes to the
        // project root.
        Assert.True(File.Exists(At("images/my_logo.png")));
        Assert.True(File.Exists(At("fav.svg")));
        var index = Read(project, "index.html");
        Assert.Contains("<img id=\"logo\" class=\"imageLogo\" src=\"images/my_logo.png\" alt=\"my_logo.png\" width=\"1\" height=\"1\"/>", index);
        Assert.Contains("<link rel=\"shortcut icon\" type=\"image/x-icon\" href=\"fav.svg\" />", index);

        // Another logo takes the first one's place in images/.
        Picker.Next.Enqueue([Path.Combine(dir, "logo2.png")]);
        await Press(view, vm.LogoImageLoadCommand);
        // Loading another logo deletes the previous file from images/.
        Assert.False(File.Exists(At("images/my_logo.png")));

        await Press(view, vm.LogoImageRemoveCommand);
        await Press(view, vm.FavIconRemoveCommand);
        Assert.False(File.Exists(At("fav.svg")));
        Assert.Null(vm.ProjLogoImage);
        await Press(view, vm.UploadHtmlSetupCommand);
        index = Read(project, "index.html");
        Assert.DoesNotContain("imageLogo", index);
        Assert.DoesNotContain("shortcut icon", index);

        // A logo loaded after a removal still keeps its aspect (1:1 here) when the width changes.
        Picker.Next.Enqueue([Path.Combine(dir, "my logo.png")]);
        await Press(view, vm.LogoImageLoadCommand);
        // Only the width is set; the height follows the loaded image's aspect.
        vm.CurrentHtml.HtmlSetup.ProjLogo.Width = 100;
        Assert.Equal(100, vm.CurrentHtml.HtmlSetup.ProjLogo.Height);
        await Press(view, vm.LogoImageRemoveCommand);
        await Close(window);
    }

    [AvaloniaFact]
    public async Task ColourChange_UndoAndRedo_AlsoAfterAThemeAndAProjectLoad()
    {
        var project = NewProject("Undo");
        var (window, view) = OpenTab();
        var main = Get<MainWindowViewModel>();
        var vm = Get<HTMLSetupViewModel>();

        async Task UndoRedo(string colour)
        {
            var before = vm.CurrentHtml.Buttons.BtnNormalBckgColor;
            vm.CurrentHtml.Buttons.BtnNormalBckgColor = Color.Parse(colour);
            // Waits out the debounce so the change is a history entry before it is undone.
            await Settle();
            main.UndoCommand.Execute(null);
            Assert.Equal(before, vm.CurrentHtml.Buttons.BtnNormalBckgColor);
            main.RedoCommand.Execute(null);
            Assert.Equal(Color.Parse(colour), vm.CurrentHtml.Buttons.BtnNormalBckgColor);
        }

        Combo(view, vm.ThemePicker).SelectedItem = "Blue";
        // Lets the theme's changes settle into their own entry so they are not merged with the
        // colour change.
        await Settle();
        await UndoRedo("#123456");

        var file = Path.Combine(project.FullPath, "Undo.3proj");
        ProjectPersistence.SaveProject(Get<AppState>(), file);
        // Replacing the state with a loaded project must not break undo and redo.
        Get<AppState>().CopyFrom(ProjectPersistence.LoadProject(file));
        await Settle();
        await UndoRedo("#654321");

        // Two settings changed together are two entries, each undone with its own value.
        var buttons = vm.CurrentHtml.Buttons;
        var (colour, size) = (buttons.BtnNormalBckgColor, buttons.BtnBorderSize);
        buttons.BtnNormalBckgColor = Color.Parse("#0A0B0C");
        buttons.BtnBorderSize = size + 2;
        await Settle();
        main.UndoCommand.Execute(null);
        // The first undo reverts only the later size change.
        Assert.Equal((Color.Parse("#0A0B0C"), size), (buttons.BtnNormalBckgColor, buttons.BtnBorderSize));
        main.UndoCommand.Execute(null);
        Assert.Equal((colour, size), (buttons.BtnNormalBckgColor, buttons.BtnBorderSize));
        await Close(window);
    }
}
