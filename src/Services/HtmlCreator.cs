/*
 * Regenerates a generated web project's index.html, style.css and JavaScript files by swapping the
 * text between paired start and end marker comments for fragments built from the shared AppState
 * settings. Most builders return a block that begins with its own start marker and ends with its
 * end marker, so a written block can be found again on the next run. EditHTML and EditHTMLBatch
 * find a marker pair, cut the span from the start marker through the end marker and write the new
 * block in its place. Other builders add menu entries to MenuItems or import lines to
 * AllMainAppImports, which only reach the page when SetMainMenu or WriteMainImports runs after
 * them. The class also minifies project files behind a backup and restore step, and switches
 * three.js between remote URLs and local npm packages, installing or unpacking node_modules as
 * needed.
 */
using Avalonia.Media;
using AldeZa.Helpers;
using AldeZa.Models;
using NUglify;
using NUglify.Css;
using NUglify.Html;
using NUglify.JavaScript;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading.Tasks;

namespace AldeZa.Services;

public class HtmlCreator : IHtmlCreator
{
    /// <summary>
    /// Supplies CurrentProject.FullPath, the root that every edited path is resolved against, and
    /// the FileCopy, FileDelete and DirectoryDelete helpers used for assets and package folders.
    /// </summary>
    private readonly IProjectCreator _projectCreator;
    /// <summary>
    /// Shared application state; every setting, menu entry and import line read or written here
    /// lives on this object, not on HtmlCreator.
    /// </summary>
    private readonly AppState _appState;
    /// <summary>
    /// These properties read through to AppState on each access, so a builder always sees the
    /// current project, model and HTML settings at call time, not the ones present at construction.
    /// </summary>
    public ModelConfig ModelConfig => _appState.CurrentModelState;
    public ProjectConfig CurrentProjectConfig => _appState.CurrentProjectConfig;
    public SceneRoot? ImportedModel => _appState.CurrentLoadedModel;
    public HtmlConfig CurrentHtml => _appState.CurrentHtml;
    public CamPointConfig CurrentPoi => _appState.CurrentCamPoiConfig;

    /// <summary>
    /// Resolved menu position written by SetMainMenu; it stays empty until that method has run
    /// once.
    /// </summary>
    private string menuPos = string.Empty;
    public HtmlCreator(IProjectCreator projectCreator, AppState appState)
    {
        _projectCreator = projectCreator;
        _appState = appState;
    }
    /// <summary>
    /// Regenerates the user-driven blocks in index.html, style.css and main.js, the style.css
    /// extras (Hide Loader Text), then the menu and the flyout constants. It returns true even when
    /// some of the edits failed.
    /// </summary>
    public async Task<bool> UpdateMainHtmlSetup()
    {
        // Each tuple holds a start marker, an end marker and a replacement that itself starts and
        // ends with the same two markers, so the markers survive the edit. All builders are
        // awaited here, before any file is touched, so a builder's error dialog appears before the
        // files change.
        var indexHtmlReplacements = new List<(string StartKey, string EndKey, string Replacement)>
        {
            ("<!--START_LOGO_IMG-->", "<!--END_LOGO_IMG-->", await SetHeaderLogo()),
            ("<!--START_FAVICON-->", "<!--END_FAVICON-->", await SetFavicon()),
            ("<!--START_USER_IMPORTS-->", "<!--END_USER_IMPORTS-->", await SetUserHeadImports()),
            ("<!--START_TITLE-->", "<!--END_TITLE-->", await SetDocTitle()),
            ("<!--START_COPYRIGHT-->", "<!--END_COPYRIGHT-->", await SetCopyrightText()),
            ("<!--START_USER_LOADER-->", "<!--END_USER_LOADER-->", await SetUserLoader()),
            ("<!--START_USERFOOTER-->", "<!--END_USERFOOTER-->", await SetUserFooter()),
            ("<!--START_USERHEADER-->", "<!--END_USERHEADER-->", await SetUserHeader()),
        };

        // Two blocks of style.css are rebuilt in one pass: the user CSS and the custom property
        // declarations from WriteCssVars.
        var cssReplacements = new List<(string StartKey, string EndKey, string Replacement)>
        {
            ("/*! START_USER_CSS */", "/*! END_USER_CSS */", await SetUserCssStyle()),
            ("/*! START_ROOT_VARS */", "/*! END_ROOT_VARS */", await WriteCssVars()),
        };

        // main.js has a single user code block; it is still run through the batch path so all
        // three files share one edit routine.
        var jsMainReplacements = new List<(string StartKey, string EndKey, string Replacement)>
        {
            ("/*! START_USER_CUSTOM_CODE */", "/*! END_USER_CUSTOM_CODE */", await SetUserJsCode()),
        };

        // Segments are relative to the project root and are joined and checked by
        // ResolveProjectPath; for example { "css", "style.css" } resolves to the style.css inside
        // the project's css folder.
        var jobs = new (string[] Segments, List<(string, string, string)> Reps)[]
        {
            (new[] { "index.html" }, indexHtmlReplacements),
            (new[] { "css", "style.css" }, cssReplacements),
            (new[] { "js", "main.js" }, jsMainReplacements)
        };

        // Each file is read once, all of its pairs are applied in memory and the file is written
        // once; a missing marker pair only skips that pair and the rest still land.
        foreach (var (segments, reps) in jobs)
        {
            await EditHTMLBatch(reps, segments);
        }
        // The extras block of style.css is written by a separate EditHTML call, so style.css is
        // read and written a second time after the batch above has saved it.
        await SetAllHtmlElements();

        // The menu is rendered from MenuItems, so builders such as SetHelpAndExport or
        // SetAnimations must have updated their entries before this call for the change to show.
        await SetMainMenu();
        // Rewrites the constants line of Raycaster.js, which lives outside the three marker-based
        // files handled above.
        await SetUserFlyOutandConstants();

        return true;
    }
    /// <summary>
    /// Replaces one marker span in one project file: it finds the first start marker and the first
    /// end marker, cuts the text from the start of the former to the end of the latter and
    /// substitutes textReplace. Problems are shown in a dialog and reported as false; true means
    /// the file was rewritten.
    /// </summary>
    public async Task<bool> EditHTML(string startString, string endString, string textReplace, params string[] relativeSegments)
    {
        // Path resolution runs before the try block, so a missing project root or a path that
        // leaves the project root throws to the caller instead of showing a dialog.
        string filePath = ResolveProjectPath(_projectCreator.CurrentProject.FullPath, relativeSegments);
        if (!File.Exists(filePath)) { await DialogHelper.ShowMessage("File not found: " + filePath, "File Error"); return false; }

        try
        {
            string fileText;
            using (StreamReader reader = new StreamReader(filePath))
            {
                fileText = await reader.ReadToEndAsync();
            }

            // Both searches start at the beginning of the text, so the end marker must appear
            // after the first start marker; an end marker that also occurs earlier in the file
            // makes end fall before start and the edit is refused.
            int start = fileText.IndexOf(startString, StringComparison.InvariantCulture);
            int end = fileText.IndexOf(endString, StringComparison.InvariantCulture);
            // Requires both markers and an end strictly after the start; nothing is written when
            // this check fails.
            if (start < 0 || end < 0 || end <= start)
            {
                await DialogHelper.ShowMessage($"Markers not found or invalid in {Environment.NewLine}{filePath}: {startString} to {endString}", "Block Replacement Error");
                return false;
            }

            // The span covers both markers: with start at 10, end at 40 and a 20 character end
            // marker, length is 40 + 20 - 10 = 50, so characters 10 through 59 are taken.
            var length = end + endString.Length - start;
            var rep = fileText.Substring(start, length);
            // string.Replace substitutes every occurrence of the cut span's exact text in the
            // file, not only the one located by the searches above.
            var updatedText = fileText.Replace(rep, textReplace);

            // A StreamWriter built from a path truncates the file and writes the whole updated
            // text back.
            using (StreamWriter writer = new StreamWriter(filePath))
            {
                await writer.WriteAsync(updatedText);
            }
        }
        catch (Exception ex)
        {
            // Any read, write or parsing exception is turned into a dialog and a false result
            // rather than propagating.
            await DialogHelper.ShowMessage("Edit file failed: " + ex.Message, "Error");
            return false;
        }

        return true;
    }
    /// <summary>
    /// Applies a list of marker pairs to one file in list order, each against the text already
    /// changed by the earlier pairs, so a later pair can match markers that an earlier replacement
    /// wrote. It returns false only for a missing file or an exception; skipped pairs still give
    /// true.
    /// </summary>
    public async Task<bool> EditHTMLBatch(List<(string StartMarker, string EndMarker, string Replacement)> replacements, params string[] relativeSegments)
    {
        // As in EditHTML, a bad project root or an escaping path throws here, before the try
        // block.
        string filePath = ResolveProjectPath(_projectCreator.CurrentProject.FullPath, relativeSegments);
        if (!File.Exists(filePath))
        {
            await DialogHelper.ShowMessage("File not found: " + filePath, "File Error");
            return false;
        }

        try
        {
            // Reads through a shared-access stream, so the file can be opened even when another
            // process holds it open for reading or writing.
            string updatedText = await SafeReadFromFile(filePath);

            foreach (var (startString, endString, textReplace) in replacements)
            {
                // Searches restart from the beginning for every pair, so pair order does not
                // affect which occurrence is found, only which text is searched.
                int start = updatedText.IndexOf(startString, StringComparison.CurrentCulture);
                int end = updatedText.IndexOf(endString, StringComparison.CurrentCulture);

                // An invalid pair raises a dialog but does not stop the loop; the remaining pairs
                // are still applied and the file is still written.
                if (start < 0 || end < 0 || end <= start)
                {
                    await DialogHelper.ShowMessage($"Markers not found or invalid in {Environment.NewLine}{filePath}: {startString} to {endString}", "Block Replacement Error");
                }
                else
                {
                    // Same span arithmetic as EditHTML: from the start marker's first character
                    // through the end marker's last character.
                    int length = end + endString.Length - start;
                    var rep = updatedText.Substring(start, length);
                    updatedText = updatedText.Replace(rep, textReplace);
                }
            }
            // One write for all pairs, so a file is never left with only part of the batch applied
            // unless the write itself fails.
            await SafeWriteToFile(filePath,updatedText);
        }
        catch (Exception ex)
        {
            await DialogHelper.ShowMessage("Batch edit failed: " + ex.Message, "Error");
            return false;
        }

        return true;
    }
    /// <summary>
    /// Replaces every occurrence of search with replace across a whole project file. Every read or
    /// write failure returns silently with no dialog and no result, so callers cannot tell whether
    /// anything changed.
    /// </summary>
    public async Task StringReplace(string search, string replace, params string[] relativeSegments)
    {
        string filePath = ResolveProjectPath(_projectCreator.CurrentProject.FullPath, relativeSegments);
        if (string.IsNullOrEmpty(filePath)) return;
        string fileText;
        try
        {
            // A missing or locked file throws inside this try and the method simply returns.
            using (StreamReader sr = new StreamReader(filePath))
            {
                fileText = await sr.ReadToEndAsync();
            }
        }
        catch
        {
            return;
        }

        // An empty file is left as it is and not rewritten.
        if (string.IsNullOrEmpty(fileText)) return;
        // string.Replace with two strings compares ordinally and case-sensitively, so search must
        // match the file text exactly.
        var updatedText = fileText.Replace(search, replace);


        try
        {
            using (StreamWriter outputFile = new StreamWriter(filePath))
            {
                await outputFile.WriteAsync(updatedText);
            }
        }
        catch
        {
            return;
        }
    }
    /// <summary>
    /// Rewrites a file line by line, replacing each whole line that contains search with replace
    /// and copying the rest. Empty lines are dropped on the way and line endings become
    /// Environment.NewLine. If replace ends with its own line break, as the flyout constants string
    /// does, AppendLine adds a blank line that the next pass removes again.
    /// </summary>
    public async Task ReplaceLine(string search, string replace, params string[] relativeSegments)
    {
        string filePath = ResolveProjectPath(_projectCreator.CurrentProject.FullPath, relativeSegments);
        if (string.IsNullOrEmpty(filePath)) return;
        StringBuilder sb = new StringBuilder();
        try
        {
            using (StreamReader sr = new StreamReader(filePath))
            {
                // Peek returns -1 at end of stream, so this reads every line until the file is
                // exhausted.
                while (sr.Peek() >= 0)
                {
                    string? fileLine = await sr.ReadLineAsync();
                    // Only truly empty lines are skipped; lines of spaces or tabs are kept because
                    // IsNullOrEmpty does not test whitespace.
                    if (!string.IsNullOrEmpty(fileLine))
                    {
                        // Contains is ordinal and case-sensitive, and every matching line is
                        // replaced, not only the first.
                        if (fileLine.Contains(search))
                        {
                            // The whole line is replaced, so any indentation the file had is lost
                            // unless replace carries its own, as the draco decoder path strings
                            // do.
                            sb.AppendLine(replace);
                        }
                        else
                        {
                            sb.AppendLine(fileLine);
                        }
                    }
                }
            }
        }
        catch
        {
            return;
        }

        try
        {
            // The file is rewritten even when no line matched, so empty lines are removed as a
            // side effect of every call.
            using (StreamWriter outputFile = new StreamWriter(filePath))
            {
                await outputFile.WriteAsync(sb.ToString());
            }
        }
        catch
        {
            return;
        }
    }
    /// <summary>
    /// Removes empty lines from a project file while keeping all other lines, including
    /// whitespace-only ones, in order. Failures to read or write end the method silently.
    /// </summary>
    public async Task CleanFileWhiteSpace(params string[] relativeSegments)
    {
        string filePath = ResolveProjectPath(_projectCreator.CurrentProject.FullPath, relativeSegments);
        if (string.IsNullOrEmpty(filePath)) return;
        StringBuilder sb = new StringBuilder();

        try
        {
            using (StreamReader sr = new StreamReader(filePath))
            {
                while (sr.Peek() >= 0)
                {
                    string? fileLine = await sr.ReadLineAsync();
                    if (!string.IsNullOrEmpty(fileLine))
                    {
                        sb.AppendLine(fileLine);
                    }
                }
            }
        }
        catch
        {
            return;
        }

        try
        {
            using (StreamWriter outputFile = new StreamWriter(filePath))
            {
                await outputFile.WriteAsync(sb.ToString());
            }
        }
        catch
        {
            return;
        }
    }
    /// <summary>
    /// FileMode.Create creates the file or truncates an existing one, FileShare.ReadWrite lets
    /// other handles stay open during the write, and GetBytes emits no byte order mark, so the file
    /// holds exactly the UTF-8 bytes of content.
    /// </summary>
    public static async Task SafeWriteToFile(string filePath, string content)
    {
        using (var sourceStream = new FileStream(filePath, FileMode.Create, FileAccess.Write, FileShare.ReadWrite, 4096, true))
        {
            var encodedText = UTF8Encoding.UTF8.GetBytes(content);
            await sourceStream.WriteAsync(encodedText);
        }
    }
    /// <summary>
    /// Reads a file as UTF-8 in 4096 byte chunks through shared access. One decoder instance is
    /// kept across reads so a multi-byte character split between two chunks is still decoded as one
    /// character, and the char buffer is sized by GetMaxCharCount so a full chunk always fits.
    /// </summary>
    public static async Task<string> SafeReadFromFile(string filePath)
    {
        FileStream? sourceStream = null;

        try
        {
            sourceStream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite, 4096, useAsync: true);
            var sb = new StringBuilder();
            byte[] buffer = new byte[4096];
            int bytesRead;
            var decoder = Encoding.UTF8.GetDecoder();
            char[] chars = new char[Encoding.UTF8.GetMaxCharCount(buffer.Length)];

            // ReadAsync returns 0 only at end of file; shorter reads are handled by decoding just
            // bytesRead bytes.
            while ((bytesRead = await sourceStream.ReadAsync(buffer, 0, buffer.Length)) != 0)
            {
                int charCount = decoder.GetChars(buffer, 0, bytesRead, chars, 0);
                sb.Append(chars, 0, charCount);
            }
            return sb.ToString();
        }
        finally
        {
            // The stream is disposed whether reading finished or threw; exceptions still propagate
            // to the caller, where EditHTMLBatch turns them into a dialog.
            if (sourceStream != null)
                await sourceStream.DisposeAsync();
        }
    }
    /// <summary>
    /// Builds the Extras menu panel from the scene export and help flags, registers or removes the
    /// menu entry, then rewrites the matching export code in MainApp.js. The panel only reaches
    /// index.html on the next SetMainMenu call.
    /// </summary>
    public async Task SetHelpAndExport()
    {
        StringBuilder sb = new();
        // The same condition is tested for the opening wrapper, the closing wrapper and the menu
        // decision, so the infoBox div is opened exactly when it is closed.
        if (CurrentProjectConfig.IncSceneExport || CurrentProjectConfig.IncHelp) sb.AppendLine(@"<div class=""infoBox"">");

        if (CurrentProjectConfig.IncSceneExport)
        {
            // The button ids exportUsdz and exportGltf are the ones SetExportJSLogic looks up with
            // getElementById, so they must change together.
            sb.AppendLine(@"
            <h4 title=""Export"" class=""accent"">Extras</h4>
            <button class=""button"" id=""exportUsdz"">Export Usdz</button>  
            <button class=""button"" id=""exportGltf"">Export Gltf</button>  
            <p><label for=""exportWholeScene"" title=""Export whole scene""><input type=""checkbox"" name=""exportWholeScene"" id=""exportWholeScene"">Export whole scene
            </label></p>
            <p><label for=""exportAsGlb"" title=""Export as binary GLB File""><input type=""checkbox"" name=""exportAsGlb"" id=""exportAsGlb"" checked>Export as binary GLB File
            </label></p>");
        }

        if (CurrentProjectConfig.IncHelp)
        {
            sb.AppendLine(@"
            <h4 title=""Help"" class=""accent"">Controls Help</h4>
            <div>
                <h4><strong>Combined Camera</strong></h4>
                <p>""O"" for Orthographic Camera</p>
                <p>""P"" for Perspective Camera</p>
            </div>
            <div>
                <h4><strong>Mouse Navigation</strong></h4>
                <p>LEFT Mouse for Rotation</p>
                <p>RIGHT Mouse for PAN/MOVE</p>
                <p>WHEEL Mouse for ZOOM</p>
            </div>
            <div>
                <h4><strong>Touch Navigation</strong></h4>
                <p>ONE Mouse for Rotation</p>
                <p>TWO Mouse for PAN/MOVE</p>
                <p>TWO Pinch Mouse for ZOOM</p>
            </div>");
        }

        if (CurrentProjectConfig.IncSceneExport || CurrentProjectConfig.IncHelp) sb.AppendLine("</div>");

        if (CurrentProjectConfig.IncSceneExport || CurrentProjectConfig.IncHelp)
        {
            // The markup is handed to MenuItems under the key Extras whenever at least one of the
            // two flags is set.
            CurrentProjectConfig.MenuItems.AddOrUpdate("Extras", true, "", "", sb.ToString(), "Default");
        }
        else
        {
            // With both flags off the entry is removed, so the next menu render drops the Extras
            // panel entirely.
            CurrentProjectConfig.MenuItems.Remove("Extras");
        }

        // Always runs, so the exporter imports and click handlers follow the export flag even when
        // only the help flag changed.
        await SetExportJSLogic();
    }
    /// <summary>
    /// Keeps MainApp.js in step with the scene export flag: it adds or removes the two exporter
    /// import lines in AllMainAppImports and writes either the click handlers or an empty block
    /// between the export markers.
    /// </summary>
    public async Task SetExportJSLogic()
    {
        var sb = new StringBuilder();
        sb.AppendLine("/*! START_EXPORT_SCENE */");
        if (CurrentProjectConfig.IncSceneExport)
        {
            // TryAdd leaves an existing entry untouched, so repeated runs do not add the same
            // import twice.
            _appState.AllMainAppImports.TryAdd("UsdzExporter", "import { exportAsUSDZ } from './App/usdzExporter.js';");
            _appState.AllMainAppImports.TryAdd("GltfExporter", "import { exportGltfScene } from './App/gltfExporter.js';");
            sb.AppendLine(@"
const usdzButton = document.getElementById('exportUsdz');
const gltfButton = document.getElementById('exportGltf');
usdzButton.addEventListener('click', async () => {
    await exportAsUSDZ();
});
gltfButton.addEventListener('click', async () => {
    await exportGltfScene();
});");
        }
        else
        {
            // Removing the keys drops the imports from the next WriteMainImports output, matching
            // the empty handler block written below.
            _appState.AllMainAppImports.Remove("UsdzExporter");
            _appState.AllMainAppImports.Remove("GltfExporter");
        }

        sb.Append("/*! END_EXPORT_SCENE */");
        // The block starts with the start marker and ends with the end marker, so the same span
        // can be found and replaced again on later runs.
        await EditHTML("/*! START_EXPORT_SCENE */", "/*! END_EXPORT_SCENE */", sb.ToString(), ["js", "MainApp.js"]);
    }
    /// <summary>
    /// Writes the full screen button into index.html when the flag is on and leaves an empty marker
    /// pair when it is off. Without a project path the method returns before any path is resolved,
    /// avoiding the exception ResolveProjectPath would throw.
    /// </summary>
    public async Task SetFullScreenButton()
    {
        if (string.IsNullOrEmpty(_projectCreator.CurrentProject.FullPath)) return;
        StringBuilder sb = new StringBuilder();
        sb.AppendLine("<!--START_FULLSCREEN_BUTTON-->");
        if (CurrentProjectConfig.IncFullScreenButton)
        {
            // The button calls goFullScreen and holds two icons, the exit one starting hidden,
            // which the page script is expected to swap.
            sb.AppendLine(@"
        <div class=""fullScreen"">
            <button class=""button"" id=""fullScreenButton"" onclick=""goFullScreen();"">
                <span class=""material-symbols-outlined fullscreen fsButtons"">fullscreen</span>
                <span class=""material-symbols-outlined fullscreen_exit fsButtons hidden"">fullscreen_exit</span>
            </button>
        </div>");
        }
        sb.AppendLine("<!--END_FULLSCREEN_BUTTON-->");
        await EditHTML("<!--START_FULLSCREEN_BUTTON-->", "<!--END_FULLSCREEN_BUTTON-->", sb.ToString(), "index.html");
    }
    /// <summary>
    /// Copies the favicon into the project through FileCopy and points both link tags at the value
    /// FileCopy returns. Only when a favicon path is set and IncFavicon is on; a copy failure shows
    /// a dialog and leaves just the two markers.
    /// </summary>
    public async Task<string> SetFavicon()
    {
        StringBuilder sb = new StringBuilder();
        sb.AppendLine("<!--START_FAVICON-->");

        if (!string.IsNullOrEmpty(CurrentHtml.HtmlSetup.ProjFavicon.Path) && CurrentProjectConfig.IncFavicon)
        {
            try
            {
                var faviconLocation = _projectCreator.FileCopy(CurrentHtml.HtmlSetup.ProjFavicon.Path, string.Empty);
                sb.AppendLine($@"<link rel=""shortcut icon"" type=""image/x-icon"" href=""{faviconLocation}"" />");
                sb.AppendLine($@"<link rel=""apple-touch-icon"" sizes=""180x180"" href=""{faviconLocation}"" />");
            }
            catch (Exception)
            {
                await DialogHelper.ShowMessage("Please try again.", "Error occurred");
            }
        }
        sb.Append("<!--END_FAVICON-->");
        return sb.ToString();
    }
    /// <summary>
    /// Always emits a title element with the project name, even when the name is empty, so the
    /// marker pair is never left bare.
    /// </summary>
    public async Task<string> SetDocTitle()
    {
        StringBuilder sb = new StringBuilder();
        sb.AppendLine("<!--START_TITLE-->");
        sb.AppendLine($@"<title>{CurrentProjectConfig.ProjectName}</title>");
        sb.Append("<!--END_TITLE-->");
        return sb.ToString();
    }
    /// <summary>
    /// Inserts the user's head imports verbatim between the markers; no line break is added after
    /// them, so the end marker follows the user text directly.
    /// </summary>
    public async Task<string> SetUserHeadImports()
    {
        StringBuilder sb = new StringBuilder();
        sb.AppendLine("<!--START_USER_IMPORTS-->");
        if (!string.IsNullOrEmpty(CurrentHtml.UserHtml.HeadUserImports))
        {
            try
            {
                sb.Append(CurrentHtml.UserHtml.HeadUserImports);
            }
            catch (Exception)
            {
                await DialogHelper.ShowMessage("Please try again.", "Error occurred");
            }
        }
        sb.Append("<!--END_USER_IMPORTS-->");
        return sb.ToString();
    }
    /// <summary>
    /// Copies the logo into the image folder taken from index 5 of ProjectCreator.FoldersToCopy and
    /// emits a linked img tag. The src is that folder name plus the copied file's name, while alt
    /// receives the full value FileCopy returned; for a folder entry of assets and a copy ending in
    /// logo.png, src becomes assets/logo.png.
    /// </summary>
    public async Task<string> SetHeaderLogo()
    {
        StringBuilder sb = new StringBuilder();
        sb.AppendLine("<!--START_LOGO_IMG-->");
        if (!string.IsNullOrEmpty(CurrentHtml.HtmlSetup.ProjLogo.Path) && CurrentProjectConfig.IncLogo)
        {
            try
            {
                var imgFolder = ProjectCreator.FoldersToCopy[5];
                var logoLocation = _projectCreator.FileCopy(CurrentHtml.HtmlSetup.ProjLogo.Path, imgFolder);
                var imgloc = imgFolder + "/" + Path.GetFileName(logoLocation);
                var imgw = CurrentHtml.HtmlSetup.ProjLogo.Width;
                var imgh = CurrentHtml.HtmlSetup.ProjLogo.Height;
                sb.AppendLine(@"<a class=""projectLink"" href=""#"" >");
                sb.AppendLine($@"<img id=""logo"" class=""imageLogo"" src=""{imgloc}"" alt=""{logoLocation}"" width=""{imgw}"" height=""{imgh}""/>");
                sb.AppendLine("</a>");
            }
            catch (Exception)
            {
                await DialogHelper.ShowMessage("Please try again.", "Error occurred");
            }
        }
        sb.Append("<!--END_LOGO_IMG-->");
        return sb.ToString();
    }
    /// <summary>
    /// Inserts the user header code with no emptiness check, so a null or empty value still yields
    /// an empty line between the markers.
    /// </summary>
    public async Task<string> SetUserHeader()
    {
        StringBuilder sb = new StringBuilder();
        sb.AppendLine("<!--START_USERHEADER-->");
        try
        {
            sb.AppendLine(CurrentHtml.UserHtml.UserHeaderCode);
        }
        catch (Exception)
        {
            await DialogHelper.ShowMessage("Please try again.", "Error occurred");
        }
        sb.Append("<!--END_USERHEADER-->");
        return sb.ToString();
    }
    /// <summary>
    /// Same shape as SetUserHeader, for the footer code.
    /// </summary>
    public async Task<string> SetUserFooter()
    {
        StringBuilder sb = new StringBuilder();
        sb.AppendLine("<!--START_USERFOOTER-->");
        try
        {
            sb.AppendLine(CurrentHtml.UserHtml.UserFooterCode);
        }
        catch (Exception)
        {
            await DialogHelper.ShowMessage("Please try again.", "Error occurred");
        }
        sb.Append("<!--END_USERFOOTER-->");
        return sb.ToString();
    }
    public async Task<string> SetCopyrightText()
    {
        StringBuilder sb = new StringBuilder();
        sb.AppendLine("<!--START_COPYRIGHT-->");
        try
        {
            if (CurrentProjectConfig.IncCopyright)
            {
                sb.AppendLine(CurrentHtml.UserHtml.ProjCopyrightText);
            }
        }
        catch (Exception)
        {
            await DialogHelper.ShowMessage("Please try again.", "Error occurred");
        }
        sb.Append("<!--END_COPYRIGHT-->");
        return sb.ToString();
    }
    /// <summary>
    /// Wraps non-empty loader HTML in a div with id customLoader; SetAllHtmlElements hides that id
    /// when the loader is turned off.
    /// </summary>
    public async Task<string> SetUserLoader()
    {
        StringBuilder sb = new StringBuilder();
        sb.AppendLine("<!--START_USER_LOADER-->");
        try
        {
            if (!string.IsNullOrEmpty(CurrentHtml.UserHtml.LoaderHtmlText))
            {
                sb.Append("<div id=\"customLoader\">");
                sb.AppendLine(CurrentHtml.UserHtml.LoaderHtmlText);
                sb.AppendLine("</div>");
            }
        }
        catch (Exception)
        {
            await DialogHelper.ShowMessage("Please try again.", "Error occurred");
        }
        sb.Append("<!--END_USER_LOADER-->");
        return sb.ToString();
    }
    /// <summary>
    /// Builds one JavaScript line declaring the flyout motion, image delay, close button flag,
    /// camera animation duration and tooltip timer, and swaps it in for the line of Raycaster.js
    /// that contains const flyMotion. Because the new line also begins with that text, the next run
    /// finds it again.
    /// </summary>
    public async Task SetUserFlyOutandConstants()
    {
        // Maps the dropdown labels to the motion names written into the script; the placeholder
        // label falls back to from-left, the same as Left.
        Dictionary<string, string> flyMotions = new() {
            { "Select Flyout Start Position","from-left" },
            { "Left","from-left" },
            { "Right","from-right" } ,
            { "Top" ,"from-top"} ,
            { "Bottom","from-bottom" } ,
            { "Top-Left","from-top-left" } ,
            { "Top-Right","from-top-right" } ,
            { "Bottom-Left","from-bottom-left"} ,
            { "Bottom-Right","from-bottom-right"} ,
            };
        // An unlisted label makes the indexer throw KeyNotFoundException here, outside the try
        // below, so the exception reaches the caller.
        string flyMotion = flyMotions[CurrentHtml.SelectedFlyOutFrom];
        // bool.ToString gives True or False; lowercasing yields the JavaScript literals true and
        // false.
        string showCloseBtn = CurrentHtml.FlyoutMenu.FlyoutCloseBtnEnabled.ToString().ToLowerInvariant();
        string camDur = $"const camAnimDur = {_appState.CurrentCamPoiConfig.TweenMeta.TweenDuration};";
        string toolTimer = $"const tooltipShowTimer = {CurrentHtml.MyTooltips.TooltipShowtimer};";
        try
        {
            // animDelay is written as a quoted string while the other values are bare, so the
            // script receives it as text.
            string flyoutVarString = $@"const flyMotion = '{flyMotion}'; const animDelay = '{CurrentHtml.FlyoutMenu.FlyoutImgAnimDelay}'; const showCloseBtn = {showCloseBtn}; {camDur} {toolTimer}
";
            await ReplaceLine("const flyMotion", flyoutVarString, ["js", "App", "Raycaster.js"]);
        }
        catch (Exception)
        {
            await DialogHelper.ShowMessage("Please try again.", "Error occurred");
        }
    }
    /// <summary>
    /// Puts the user CSS first and the loader CSS after it, each only when non-empty; the loader
    /// CSS has no trailing line break, so the end marker follows it directly.
    /// </summary>
    public async Task<string> SetUserCssStyle()
    {
        StringBuilder sb = new StringBuilder();
        sb.AppendLine("/*! START_USER_CSS */");
        try
        {
            if (!string.IsNullOrEmpty(CurrentHtml.UserHtml.UserCssCode))
            {
                sb.AppendLine(CurrentHtml.UserHtml.UserCssCode);
            }
            if (!string.IsNullOrEmpty(CurrentHtml.UserHtml.LoaderCustomCss))
            {
                sb.Append(CurrentHtml.UserHtml.LoaderCustomCss);
            }
        }
        catch (Exception)
        {
            await DialogHelper.ShowMessage("Please try again.", "Error occurred");
        }
        sb.Append("/*! END_USER_CSS */");
        return sb.ToString();
    }
    /// <summary>
    /// Inserts the user JavaScript when non-empty, otherwise leaves the block as just its two
    /// markers.
    /// </summary>
    public async Task<string> SetUserJsCode()
    {
        StringBuilder sb = new StringBuilder();
        sb.AppendLine("/*! START_USER_CUSTOM_CODE */");
        try
        {
            if (!string.IsNullOrEmpty(CurrentHtml.UserHtml.UserJsCode))
            {
                sb.AppendLine(CurrentHtml.UserHtml.UserJsCode);
            }
        }
        catch (Exception)
        {
            await DialogHelper.ShowMessage("Please try again.", "Error occurred");
        }
        sb.Append("/*! END_USER_CUSTOM_CODE */");
        return sb.ToString();
    }
    /// <summary>
    /// Returns the main menu start marker, an opening div whose id is pos and the panel toggle
    /// start marker, leaving the div unclosed; for pos left the div reads id="left". Ending with
    /// the toggle marker is what lets that marker serve as the end of the main menu span.
    /// </summary>
    private static string SetPanelPos(string pos)
    {
        StringBuilder sb = new StringBuilder();
        sb.AppendLine("<!--START_MAINMENU-->");
        sb.AppendLine($@"<div id=""{pos}"">");
        sb.Append("<!--START_PANEL_TOGGLE-->");
        return sb.ToString();
    }
    /// <summary>
    /// Returns the panel content start marker, an unclosed div with id cont and the mid panel
    /// marker, the same span SetMainMenu replaces with its Content part.
    /// </summary>
    private static string SetContHolder(string cont)
    {
        StringBuilder sb = new StringBuilder();
        sb.AppendLine("<!--START_PANEL_CONTENT-->");
        sb.AppendLine($@"<div id=""{cont}"">");
        sb.Append("<!--MID_PANEL_CONTENT-->");
        return sb.ToString();
    }
    /// <summary>
    /// Writes CSS rules into the extras block of style.css that hide the main content, the loader
    /// elements or only the loader text, based on three independent settings. With the loader off
    /// and the text disabled, #loaderText is hidden by two rules, which has the same effect as one.
    /// </summary>
    public async Task SetAllHtmlElements()
    {
        StringBuilder sb = new StringBuilder();
        sb.AppendLine("/*! START_EXTRAS */");
        try
        {
            // When AddRemoveAllHtml is off, the whole #mainContent container is hidden with
            // !important so no later rule can show it again.
            if (!CurrentProjectConfig.AddRemoveAllHtml)
            {
                sb.AppendLine($@"#mainContent {{");
                sb.AppendLine($@"    display: none !important;");
                sb.AppendLine($@"}}");
            }
            if (!CurrentProjectConfig.IncLoader)
            {
                sb.AppendLine($@"#loaderText, #customLoader {{");
                sb.AppendLine($@"    display: none !important;");
                sb.AppendLine($@"}}");
            }
            if (CurrentHtml.UserHtml.LoaderDisableCb)
            {
                sb.AppendLine($@"#loaderText {{");
                sb.AppendLine($@"    display: none !important;");
                sb.AppendLine($@"}}");
            }
        }
        catch (Exception)
        {
            await DialogHelper.ShowMessage("Please try again.", "Error occurred");
        }
        sb.Append("/*! END_EXTRAS */");
        await EditHTML("/*! START_EXTRAS */", "/*! END_EXTRAS */", sb.ToString(), ["css", "style.css"]);
    }
    /// <summary>
    /// Builds the texture settings form with fixed defaults and stores it as the Textures menu
    /// entry. The entry is stored whether IncMappingSetup is on or off; the flag is passed along
    /// with the markup rather than causing removal.
    /// </summary>
    public void SetMappingControls()
    {
        StringBuilder sb = new StringBuilder();

        sb.AppendLine(@"
 <h4 title=""Set texture parameters for loading images"">Set Texture</h4>
  <div class=""mySelect"">
      <select id=""wrapping"" class=""selectmenu"" title=""Configure texture options"">
        <option value=""0"">Clamp To Edge Wrapping</option>
        <option value=""1"" selected=""selected"">Repeat Wrapping</option>        
        <option value=""2"">Mirrored Repeat Wrapping</option>
      </select>
  </div>
  <p>
    <label for=""repeatX"" title=""How many repetitions on X axis"">Repeat X:</label>
    <br>
    <input type=""number"" id=""repeatX"" class=""spinner"" value=""1"" min=""0"" step=""0.01"">
  </p>
  <p>
    <label for=""repeatY"" title=""How many repetitions on Y axis"">Repeat Y:</label>
    <br>
    <input type=""number"" id=""repeatY"" class=""spinner"" value=""1"" min=""0"" step=""0.01"">
  </p>
  <p>
    <label for=""rotation"" title=""Angle of image rotation"">Rotate Image:</label>
    <br>
    <input type=""number"" id=""rotation"" class=""spinner"" value=""0"" min=""0"" step=""0.01"">
  </p>
  <p>
    <label for=""centerX"" title=""Anchor point on X axis for image rotation( left-right )"">Rotation Anchor X:</label>
    <br>
    <input type=""number"" id=""centerX"" class=""spinner"" value=""0.5"" min=""0"" max=""1"" step=""0.01"">
  </p>
  <p>
    <label for=""centerY"" title=""Anchor point on Y axis for image rotation( top-bottom )"">Rotation Anchor Y:</label>
    <br>
    <input type=""number"" id=""centerY"" class=""spinner"" value=""0.5"" min=""0"" max=""1"" step=""0.01"">
  </p>
  <p>
    <label for=""offsetX"" title=""Offset from the beginning of image, in X direction( left-right )"">Offset X:</label>
    <br>
    <input type=""number"" id=""offsetX"" class=""spinner"" value=""0"" min=""0"" max=""1"" step=""0.01"">
  </p>
  <p>
    <label for=""offsetY"" title=""Offset from the beginning of image, in Y direction( top-bottom )"">Offset Y:</label>
    <br>
    <input type=""number"" id=""offsetY"" class=""spinner"" value=""0"" min=""0"" max=""1"" step=""0.01"">
  </p>
  <p>
    <label for=""flipY"" title=""Flip an image on Y axis."">Mirror Image on Y axis</label>
    <input type=""checkbox"" name=""flipY"" id=""flipY"">
  </p>
");

        CurrentProjectConfig.MenuItems.AddOrUpdate("Textures", CurrentProjectConfig.IncMappingSetup,"","", sb.ToString(),"Default");
    }
    /// <summary>
    /// Builds the material form: each select option value equals the id of one fieldset, and only
    /// the appliedMaterial fieldset lacks the hidden class, so it is the one visible at first. The
    /// form is stored as the Materials entry together with IncMatSetup.
    /// </summary>
    public void SetMaterialControls()
    {
        StringBuilder sb = new StringBuilder();

        sb.AppendLine(@"
<h4 title=""Set material parameters for aplaing to 3d object."">Set Material</h4>
<div class=""mySelect"">
      <select id=""materialType"" class=""selectmenu"" title=""Select material type to apply"">
        <option value=""appliedMaterial"">Use Object material</option>
        <option value=""MeshPhongMaterial"">Phong Material</option>
        <option value=""MeshLambertMaterial"">Lambert Material</option>
        <option value=""MeshStandardMaterial"">Standard Material</option>
        <option value=""MeshPhysicalMaterial"">Physical Material</option>
        <option value=""MeshToonMaterial"">Toon Material</option>
      </select>
</div>

      <fieldset id=""appliedMaterial"" class=""matFieldset"">
        <legend>Object Material</legend>
        <p>
          <label for=""appliedMaterialColor"">Color:</label>
          <input type=""color"" id=""appliedMaterialColor"" class=""color"" name=""color"" value=""#ffffff"">
        </p>
      </fieldset>
      <fieldset id=""MeshPhongMaterial"" class=""matFieldset hidden"">
        <legend>Phong Material</legend>
        <p>
          <label for=""MeshPhongMaterialColor"">Color:</label>
          <input type=""color"" id=""MeshPhongMaterialColor"" class=""color"" name=""color"" value=""#ffffff"">
        </p>
        <p>
          <label for=""MeshPhongMaterialShininess"">Shininess:</label>
          <br>
          <input type=""number"" id=""MeshPhongMaterialShininess"" class=""spinner"" value=""30"" min=""0"" step=""0.1"">
        </p>
      </fieldset>
      <fieldset id=""MeshLambertMaterial"" class=""matFieldset hidden"">
        <legend>Lambert Material</legend>
        <p>
          <label for=""MeshLambertMaterialColor"">Color:</label>
          <input type=""color"" id=""MeshLambertMaterialColor"" class=""color"" name=""color"" value=""#ffffff"">
        </p>
      </fieldset>
      <fieldset id=""MeshStandardMaterial"" class=""matFieldset hidden"">
        <legend>Standard Material</legend>
        <p>
          <label for=""MeshStandardMaterialColor"">Color:</label>
          <input type=""color"" id=""MeshStandardMaterialColor"" class=""color"" name=""color"" value=""#ffffff"">
        </p>
        <p>
          <label for=""MeshStandardMaterialMetalness"">Metalness:</label>
          <br>
          <input type=""number"" id=""MeshStandardMaterialMetalness"" class=""spinner"" value=""0.75"" min=""0"" max=""1"" step=""0.1"">
        </p>
        <p>
          <label for=""MeshStandardMaterialRoughness"">Roughness:</label>
          <br>
          <input type=""number"" id=""MeshStandardMaterialRoughness"" class=""spinner"" value=""0.5"" min=""0"" max=""1"" step=""0.1"">
        </p>
        <p>
          <label for=""MeshStandardMaterialOpacity"">Opacity:</label>
          <br>
          <input type=""number"" id=""MeshStandardMaterialOpacity"" class=""spinner"" value=""1"" min=""0"" max=""1"" step=""0.1"">
        </p>
      </fieldset>
      <fieldset id=""MeshPhysicalMaterial"" class=""matFieldset hidden"">
        <legend>Physical Material</legend>
        <p>
          <label for=""MeshPhysicalMaterialColor"">Color:</label>
          <input type=""color"" id=""MeshPhysicalMaterialColor"" class=""color"" name=""color"" value=""#ffffff"">
        </p>
        <p>
          <label for=""MeshPhysicalMaterialMetalness"">Metalness:</label>
          <br>
          <input type=""number"" id=""MeshPhysicalMaterialMetalness"" class=""spinner"" value=""0.75"" min=""0"" max=""1"" step=""0.1"">
        </p>
        <p>
          <label for=""MeshPhysicalMaterialRoughness"">Roughness:</label>
          <br>
          <input type=""number"" id=""MeshPhysicalMaterialRoughness"" class=""spinner"" value=""0.5"" min=""0"" max=""1"" step=""0.1"">
        </p>
        <p>
          <label for=""MeshPhysicalMaterialOpacity"">Opacity:</label>
          <br>
          <input type=""number"" id=""MeshPhysicalMaterialOpacity"" class=""spinner"" value=""1"" min=""0"" max=""1"" step=""0.1"">
        </p>
      </fieldset>
      <fieldset id=""MeshToonMaterial"" class=""matFieldset hidden"">
        <legend>Toon Material</legend>
        <p>
          <label for=""MeshToonMaterialColor"">Color:</label>
          <input type=""color"" id=""MeshToonMaterialColor"" class=""color"" name=""color"" value=""#ffffff"">
        </p>
      </fieldset>
");

        CurrentProjectConfig.MenuItems.AddOrUpdate("Materials", CurrentProjectConfig.IncMatSetup, "","",sb.ToString(), "Default");
    }
    /// <summary>
    /// Returns the stats block for the generated app and keeps the Stats import registered only
    /// while AddStats is on, so WriteMainImports and this block agree.
    /// </summary>
    public string SetStatistics()
    {
        StringBuilder sb = new StringBuilder();
        sb.AppendLine("/*! START_STATS */");
        if (CurrentProjectConfig.AddStats)
        {
            _appState.AllMainAppImports.TryAdd("Stats", "import Stats from 'three/addons/libs/stats.module.js';");
            sb.AppendLine(@"
        this.stats = new Stats();
        document.body.appendChild(this.stats.dom);");
        }
        else
        {
            _appState.AllMainAppImports.Remove("Stats");
        }
        sb.Append("/*! END_STATS */");
        return sb.ToString();
    }
    /// <summary>
    /// Returns the ray-cast arrow helper block. The color comes from ToHex, so any alpha in the
    /// helper color is dropped. When the flag is off the block still declares arrowHelper as null,
    /// so the generated code declares that name in both cases.
    /// </summary>
    public string AddArrowHelper()
    {
        var color = ToHex(CurrentProjectConfig.SetHelpersColor);
        StringBuilder sb = new();
        // Unlike most builders, the start marker here is written without a line break and the end
        // marker with one.
        sb.Append("/*! START_ARROW_HELPER */");
        if (CurrentProjectConfig.ArrowHelperRayCast)
        {
            _appState.AllMainAppImports.TryAdd("ArrowHelper", "import { ArrowHelper } from 'three';");
            sb.AppendLine($@"
        const arrowHelper = new ArrowHelper(new Vector3(), new Vector3(), {CurrentProjectConfig.ArrowHelperSize.DtoJs()}, '{color}');
        arrowHelper.userData.xrVisible = false;
        this.scene.add(arrowHelper)");
        }
        else
        {
            _appState.AllMainAppImports.Remove("ArrowHelper");
            sb.AppendLine($@"        const arrowHelper = null;");
        }
        sb.AppendLine("/*! END_ARROW_HELPER */");
        return sb.ToString();
    }
    /// <summary>
    /// Returns the grid and axes helper block, registering or removing each helper's import with
    /// its own flag. The grid uses the helper color for both its centre and division lines and is
    /// lowered by 0.01 on the y axis.
    /// </summary>
    public string AddGridAndAxisHelper()
    {
        var color = ToHex(CurrentProjectConfig.SetHelpersColor);

        StringBuilder sb = new StringBuilder();
        sb.AppendLine("/*! START_HELPERS */");
        if (CurrentProjectConfig.AddGrid)
        {
            _appState.AllMainAppImports.TryAdd("GridHelper", "import { GridHelper } from 'three';");
            sb.AppendLine($@"
        const gridHelper = new GridHelper({CurrentProjectConfig.GridSize.DtoJs()}, {CurrentProjectConfig.GridDivisions.DtoJs()}, '{color}', '{color}');
        gridHelper.userData.xrVisible = false;
        gridHelper.position.set(0, -0.01, 0);
        this.scene.add(gridHelper);");
        }
        else
        {
            _appState.AllMainAppImports.Remove("GridHelper");
        }
        if (CurrentProjectConfig.AddAxisHelper)
        {
            _appState.AllMainAppImports.TryAdd("AxesHelper", "import { AxesHelper } from 'three';");
            // The axes helper size is fixed at 100 and does not follow GridSize.
            sb.AppendLine($@"
        const axesHelper = new AxesHelper(100);
        axesHelper.userData.xrVisible = false;
        this.scene.add(axesHelper);");
        }
        else
        {
            _appState.AllMainAppImports.Remove("AxesHelper");
        }
        sb.Append("/*! END_HELPERS */");
        return sb.ToString();
    }
    /// <summary>
    /// Returns a camera helper block bound to this.camera, with its import kept in step with
    /// AddCameraHelper.
    /// </summary>
    public string SetCameraHelper()
    {
        StringBuilder sb = new StringBuilder();
        sb.AppendLine("/*! START_CAMERA_HELPER */");
        if (_appState.CurrentProjectConfig.AddCameraHelper)
        {
            _appState.AllMainAppImports.TryAdd("CameraHelper", "import { CameraHelper } from 'three';");
            sb.AppendLine($@"
                 const camHelper = new CameraHelper( this.camera );     
                 camHelper.userData.xrVisible  = false;
                 this.scene.add( camHelper );");
        }
        else
        {
            _appState.AllMainAppImports.Remove("CameraHelper");
        }
        sb.AppendLine("/*! END_CAMERA_HELPER */");
        return sb.ToString();
    }
    /// <summary>
    /// Returns a box helper block that draws around object in the helper color; the generated lines
    /// use object and scene as bare names, so they must exist where the block is placed.
    /// </summary>
    public string AddObjHelper()
    {
        StringBuilder sb = new StringBuilder();
        sb.AppendLine("/*! START_OBJ_HELPER */");
        if (CurrentProjectConfig.AddObjectHelper)
        {
            string objecthelpercolor = ToHex(CurrentProjectConfig.SetHelpersColor);
            sb.AppendLine("    const box = new BoxHelper(object, '" + objecthelpercolor + "' );");
            sb.AppendLine("    box.userData.xrVisible = false;");
            sb.AppendLine("    scene.add( box );");
            sb.AppendLine("    box.update();");
        }

        sb.AppendLine("/*! END_OBJ_HELPER */");
        return sb.ToString();
    }
    /// <summary>
    /// Publishes the Animations menu entry when the loaded model has at least one animation and
    /// AddAnimations is on, otherwise removes it. Per-clip buttons are only added when there is
    /// more than one clip: one clip gives just the Pause/Play button, three clips give Pause/Play
    /// plus three named buttons. Without a loaded model nothing changes.
    /// </summary>
    public void SetAnimations()
    {
        if (ImportedModel == null)
        {
            return;
        }

        StringBuilder sb = new StringBuilder();
        var allAnims = ImportedModel.Stats.Animations;
        if (allAnims.Count > 0 && CurrentProjectConfig.AddAnimations)
        {
            sb.AppendLine(@"<h4 title=""Set Animations"">Animations</h4>");
            sb.AppendLine(@"<input type=""button"" onClick=""app.startStopAnimation()"" id=""stopAnim"" class=""button"" value=""Pause/Play"">");

            if (allAnims.Count > 1)
            {
                foreach (var a in allAnims)
                {
                    if (!string.IsNullOrEmpty(a))
                    {
                        // The clip name is used as button id, label and the argument to
                        // app.setAnimation, so the generated setAnimation matches clips by this
                        // exact name.
                        sb.AppendLine(@$"<input type=""button"" onClick=""app.setAnimation('{a}')"" id=""{a}"" class=""button"" value=""{a}"">");
                    }
                }
            }
            CurrentProjectConfig.MenuItems.AddOrUpdate("Animations", CurrentProjectConfig.AddAnimations, "", "", sb.ToString(), "Default");
        }
        else
        {
            CurrentProjectConfig.MenuItems.Remove("Animations");
        }
    }
    /// <summary>
    /// Returns the animation control code and the import for the chosen loop mode. The generated
    /// setAnimation finds the action whose clip name matches, fades the previous action out and the
    /// new one in over the crossfade duration, and plays it with the configured loop mode.
    /// </summary>
    public string SetAnimJsLogic()
    {
        var sb = new StringBuilder();
        sb.AppendLine("/*! START_ANIM_LOGIC */");
        if (ImportedModel.Stats.Animations.Count > 0 && CurrentProjectConfig.AddAnimations)
        {
            string loopMode = SetAnimLoop();
            string crossFadeDur = SetAnimCrossfade();
            // The import is removed and then added, because TryAdd alone would keep an import line
            // built for an earlier loop mode; for a loop mode of LoopRepeat the line becomes an
            // import of LoopRepeat from three.
            _appState.AllMainAppImports.Remove("AnimPlay");
            _appState.AllMainAppImports.TryAdd("AnimPlay", $"import {{ {loopMode} }} from 'three';");
            sb.AppendLine(@$"
	this.animActions.forEach((action) => {{
        if (action.paused === true) {{
            action.paused = false;
            if (action.time == action._clip.duration) {{
                action.time = 0;
            }}
        }} else {{
            action.paused = true;
        }}
	}});
}}
activateAllActions = () => {{
	this.animActions.forEach((action) => {{
		action.play();
	}});
}}
setAnimation = (animName, delay = 0, duration = {crossFadeDur}) => {{
        setTimeout(() => {{
            this.previousAction = this.activeAction;
            if (!this.previousAction) this.previousAction = this.animActions[0];
            
            this.animActions.forEach((action) => {{
                if (action._clip.name === animName) {{
                    this.activeAction = action;
                }}
            }});

            if (!this.activeAction) return; // no match found

            if (this.previousAction && this.previousAction !== this.activeAction) {{

                this.previousAction.fadeOut(duration);

            }}
            this.activeAction
                .reset()
                .setEffectiveTimeScale(1)
                .setEffectiveWeight(1)
                .setLoop({loopMode})
                .fadeIn(duration)
                .play();

        }}, delay);
    ");
        }
        else
        {
            _appState.AllMainAppImports.Remove("AnimPlay");
        }
        sb.Append("/*! END_ANIM_LOGIC */");

        return sb.ToString();
    }
    /// <summary>
    /// Returns the model's loop mode name, using an empty string when it is null.
    /// </summary>
    public string SetAnimLoop()
    {
        return ModelConfig.AnimationLoop ?? string.Empty;
    }
    /// <summary>
    /// Uses the DtoJs text of the crossfade value, falling back to 0.8 only when that text is null.
    /// </summary>
    public string SetAnimCrossfade()
    {
        return ModelConfig.Crossfade.DtoJs() ?? "0.8";
    }
    /// <summary>
    /// Publishes a Cameras menu entry with one button per named scene camera when the model has
    /// cameras and IncSceneCameras is on, otherwise removes it. Each button calls app.setCamera
    /// with the camera name.
    /// </summary>
    public void SetCameras()
    {
        StringBuilder sb = new StringBuilder();
        var allCams = ImportedModel.Stats.Cameras;
        if (allCams.Count > 0 && CurrentProjectConfig.IncSceneCameras)
        {
            sb.AppendLine(@"<h4 title=""Set Cameras"">Cameras</h4>");
            foreach (var c in allCams)
            {
                if (!string.IsNullOrEmpty(c))
                {
                    sb.AppendLine(@$"<input type=""button"" onClick=""app.setCamera('{c}')"" id=""{c}"" class=""button cameraButt"" value=""{c}"">");
                }
            }
            CurrentProjectConfig.MenuItems.AddOrUpdate("Cameras", CurrentProjectConfig.IncSceneCameras, "", "", sb.ToString(), "Default");
        }
        else
        {
            CurrentProjectConfig.MenuItems.Remove("Cameras");
        }
    }
    /// <summary>
    /// Returns code that copies lens settings, position, rotation and quaternion from sceneCam onto
    /// this.camera; updateProjectionMatrix must come last so three.js applies the changed fov,
    /// zoom, near and far values.
    /// </summary>
    public string SetCameraJsLogic()
    {
        StringBuilder sb = new StringBuilder();
        sb.AppendLine("/*! START_CAMERA_LOGIC */");
        if (ImportedModel.Stats.Cameras.Count > 0 && CurrentProjectConfig.IncSceneCameras)
        {
            sb.AppendLine(@"
	    this.camera.fov = sceneCam.fov;
	    this.camera.zoom = sceneCam.zoom;
	    this.camera.focus = sceneCam.focus;
	    this.camera.near = sceneCam.near;
	    this.camera.far = sceneCam.far;
	    this.camera.filmGauge = sceneCam.filmGauge;
	    this.camera.position.copy(sceneCam.position);
	    this.camera.rotation.copy(sceneCam.rotation);
	    this.camera.quaternion.copy(sceneCam.quaternion);
	    this.camera.updateProjectionMatrix();");

        }
        sb.Append("/*! END_CAMERA_LOGIC */");

        return sb.ToString();
    }
    /// <summary>
    /// Returns the import map block for the selected source: rbFromCdn maps three, its addons and
    /// tween.js to remote URLs, rbFromNpm maps them to paths under /node_modules. Any other value
    /// leaves only the two markers, with no import map.
    /// </summary>
    public string SetImportMap()
    {
        StringBuilder sb = new StringBuilder();
        sb.Append("<!--START_IMPORT_MAP-->");
        if (CurrentProjectConfig.UseCdnOrNpm == "rbFromCdn")
        {
            sb.AppendLine(@"
    <script type=""importmap"">
        {
          ""imports"": {
            ""three"": ""https://cdn.jsdelivr.net/npm/three@v0.185.0/build/three.module.js"",
            ""three/addons/"": ""https://cdn.jsdelivr.net/npm/three@v0.185.0/examples/jsm/"",
            ""@tweenjs/tween.js"": ""https://cdnjs.cloudflare.com/ajax/libs/tween.js/25.0.0/tween.esm.js""
          }
        }
    </script>");
        }
        else if (CurrentProjectConfig.UseCdnOrNpm == "rbFromNpm")
        {
            // These paths start at the site root, so the page must be served with node_modules
            // reachable at that root.
            sb.AppendLine(@"
    <script type=""importmap"">
        {
          ""imports"": {
            ""three"": ""/node_modules/three/build/three.module.js"",
            ""three/addons/"": ""/node_modules/three/examples/jsm/"",
            ""@tweenjs/tween.js"": ""/node_modules/@tweenjs/tween.js/dist/tween.esm.js""
          }
        }
    </script>");
        }
        sb.AppendLine("<!--END_IMPORT_MAP-->");
        return sb.ToString();
    }
    /// <summary>
    /// Rewrites the draco decoder path line in model.js: the local node_modules path for rbFromNpm,
    /// the remote path for every other value. It returns true whatever ReplaceLine did, since
    /// ReplaceLine reports nothing.
    /// </summary>
    public async Task<bool> SetDracoLoaderOnNpmChange()
    {
        string targetLine = "dracoLoader.setDecoderPath";
        string npmPath = "   dracoLoader.setDecoderPath( './node_modules/three/examples/jsm/libs/draco/' );";
        string cdnPath = "    dracoLoader.setDecoderPath( 'https://www.gstatic.com/draco/versioned/decoders/1.5.7/' );";

        if (CurrentProjectConfig.UseCdnOrNpm == "rbFromNpm")
        {
            await ReplaceLine(targetLine, npmPath, ["js", "App", "model.js"]);
        }
        else
        {
            await ReplaceLine(targetLine, cdnPath, ["js", "App", "model.js"]);
        }
        return true;
    }
    /// <summary>
    /// Renders the menu frame through a layout service chosen by position and writes its parts into
    /// index.html, then writes the menu items block. The placeholder label resolves to Right; Left
    /// and Right use the accordion, Top and Bottom the tab layout, and anything else throws.
    /// </summary>
    public async Task SetMainMenu()
    {
        menuPos = _appState.CurrentHtml.SelectedMenuPos == "Select Menu Position" ? "Right" : CurrentHtml.SelectedMenuPos;
        IMenuLayoutService service = menuPos switch
        {
            "Left" or "Right" => new AccordionLayoutService(),
            "Top" or "Bottom" => new AccordionLayoutService.TabLayoutService(),
            _ => throw new InvalidOperationException("Unknown position")
        };
        // The position is lowercased for the layout service, while the original casing in menuPos
        // is passed to RenderAllMenuItems below. Indexing the returned parts throws if Toggle,
        // MainMenu or Content is missing.
        var parts = service.RenderMainMenu(menuPos.ToLowerInvariant(), CurrentProjectConfig.MenuItems.Items.Values, CurrentPoi);
        // Apply all replacements in one call when possible
        var replacements = new List<(string StartKey, string EndKey, string Replacement)>
        {
            ("<!--START_PANEL_TOGGLE-->", "<!--END_PANEL_TOGGLE-->", parts["Toggle"]),
            ("<!--START_MAINMENU-->", "<!--START_PANEL_TOGGLE-->", parts["MainMenu"]),
            ("<!--START_PANEL_CONTENT-->", "<!--MID_PANEL_CONTENT-->", parts["Content"]),
        };

        // The accordion has no tabs bar: an empty holder replaces one a top or bottom menu wrote
        replacements.Add(("<!--START_TABS_MENU-->", "<!--END_TABS_MENU-->", parts.GetValueOrDefault("TabsMenu", "<!--START_TABS_MENU--><!--END_TABS_MENU-->")));

        // Order matters: the toggle span is replaced first, then the span from the main menu
        // marker up to the toggle start marker, so the MainMenu part must end with that toggle
        // marker or it is lost for later runs.
        await EditHTMLBatch(replacements, "index.html");

        var menuReplaceItemsString = CurrentProjectConfig.MenuItems.RenderAllMenuItems(menuPos, CurrentProjectConfig, CurrentPoi);
        // A null result leaves the existing menu block in index.html untouched.
        if (menuReplaceItemsString != null)
        {
            await EditHTML("<!--START_MENU-->", "<!--END_MENU-->", menuReplaceItemsString, "index.html");
        }
    }
    /// <summary>
    /// Joins every registered import line, one per line, between the import markers in the
    /// collection's enumeration order; with no imports the block holds only its markers.
    /// </summary>
    public string WriteMainImports()
    {
        StringBuilder sb = new StringBuilder();
        sb.AppendLine("/*! START_ALL_MAIN_IMPORTS */");

        foreach (KeyValuePair<string, string> item in _appState.AllMainAppImports)
        {
            sb.AppendLine(item.Value);
        }
        sb.Append("/*! END_ALL_MAIN_IMPORTS */");

        return sb.ToString();
    }
    private string SetConnectionPoint(string connKey)
    {
        var poiParams = connKey.Split('~',StringSplitOptions.None);
        string camParams = "";
        if (CurrentPoi.AllTweens.Count > 0)
        {
            foreach (var poi in CurrentPoi.AllTweens)
            {
                // Guid.Parse throws when the text before ~ is not a GUID; if several tweens share
                // the id, the last match wins.
                if (poi.Id == Guid.Parse(poiParams[0]))
                {
                    string[] splitIoData = poi.TweenIoData.ToString().Split("@@", StringSplitOptions.None);
                    var pos = splitIoData.ElementAt(0).Replace("Pos:", "");
                    var targ = splitIoData.ElementAt(2).Replace("Targ:", "");
                    camParams = $"app.moveCamera([{pos}],[{targ}]);";
                }
            }
        }
        // The animation call is appended only when a second part exists and names one of the
        // model's animations; with no matching tween the result then starts with a space.
        if (poiParams.Length > 1 && ImportedModel.Stats.Animations.Count > 0 && ImportedModel.Stats.Animations.Contains(poiParams[1]))
        {
            camParams = camParams + $" app.setAnimation('{poiParams[1]}', {CurrentPoi.AdvConnectionData.ObjAnimDelay})";
        }
        return camParams;
    }
    /// <summary>
    /// Backs up each file listed in ProjectCreator.FilesToCopy under _tempBackup, keeping its
    /// relative path, then overwrites the original with its minified text. Missing files are
    /// skipped, a failure on one file does not stop the others, and the result is always true.
    /// RestoreOriginalFiles copies the backups back.
    /// </summary>
    public async Task<bool> RunCodeMinification()
    {
        var projectRoot = _projectCreator.CurrentProject.FullPath;
        var tempBackupDir = Path.Combine(projectRoot, "_tempBackup");

        foreach (var rel in ProjectCreator.FilesToCopy)
        {
            string sourcePath = Path.Combine(projectRoot, rel);
            string ext = Path.GetExtension(sourcePath).ToLowerInvariant();
            if (File.Exists(sourcePath))
            {
                try
                {
                    // Backup
                    string backupFilePath = Path.Combine(tempBackupDir, rel);
                    Directory.CreateDirectory(Path.GetDirectoryName(backupFilePath)!);
                    // Overwrite is allowed, so an existing backup of the same file is replaced.
                    File.Copy(sourcePath, backupFilePath, true);

                    // Read, minify & overwrite
                    string raw = await File.ReadAllTextAsync(sourcePath);
                    // The extension was lowercased above, so .JS or .CSS files are minified too.
                    string minified = MinifyByExtension(raw, ext);
                    await File.WriteAllTextAsync(sourcePath, minified);
                }
                catch
                {
                    // continue on error
                }
            }
        }
        return true;
    }
    /// <summary>
    /// Copies every backed-up file from _tempBackup over its original path. It returns false only
    /// when no backup folder exists; files without a backup are skipped, copy errors are ignored,
    /// and the backup folder is left in place.
    /// </summary>
    public async Task<bool> RestoreOriginalFiles()
    {
        var projectRoot = _projectCreator.CurrentProject.FullPath;
        var tempBackupDir = Path.Combine(projectRoot, "_tempBackup");

        if (!Directory.Exists(tempBackupDir)) return false;
        foreach (var rel in ProjectCreator.FilesToCopy)
        {
            var backupPath = Path.Combine(tempBackupDir, rel);
            var original = Path.Combine(projectRoot, rel);
            if (File.Exists(backupPath))
            {
                try
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(original)!);
                    File.Copy(backupPath, original, true);
                }
                catch { }
            }
        }
        return true;
    }
    /// <summary>
    /// Picks the NUglify minifier by extension and returns the original text whenever the minifier
    /// reports errors, so a failed minification never replaces a file with broken output. Unknown
    /// extensions come back unchanged.
    /// </summary>
    private static string MinifyByExtension(string content, string ext)
    {
        UglifyResult result;

        switch (ext)
        {
            case ".js":
                var jsSettings = new CodeSettings
                {
                    EvalTreatment = EvalTreatment.MakeAllSafe,      // Keep scopes around eval safe
                    LocalRenaming = LocalRenaming.KeepAll,          // Preserve local variable names
                    PreserveFunctionNames = true,       // Keep function names
                    RemoveFunctionExpressionNames = false,// Keep function expression names
                    RemoveUnneededCode = false,// Keep unreachable code
                    ReorderScopeDeclarations = false,    // Keep `var` placement/order predictable
                    PreserveImportantComments = true,
                    QuoteObjectLiteralProperties = true
                };
                result = Uglify.Js(content, jsSettings); break;
            // CSS uses NUglify's default settings.
            case ".css": result = Uglify.Css(content); break;
            case ".html":
            case ".htm":
                // Comments are kept so the HTML marker comments survive minification; without them
                // later EditHTML calls on index.html would fail to find their spans.
                var htmlSettings = new HtmlSettings
                {
                    RemoveComments = false,
                    CollapseWhitespaces = true,
                    MinifyJs = true,
                    MinifyCss = true,
                    RemoveOptionalTags = false,
                };
                result = Uglify.Html(content, htmlSettings); break;
            default: return content;
        }

        return result.HasErrors ? content : result.Code;
    }
    /// <summary>
    /// Returns the block of CSS custom property declarations built from the HTML settings, with
    /// units appended as ms, px, % or em. Only declarations are written, so the markers must sit
    /// inside a rule in style.css. Colors pass through ToArgbHex, and the easing value comes from
    /// AnimationConstants.EasingTypes, whose indexer is used directly with the selected easing key.
    /// </summary>
    public async Task<string> WriteCssVars()
    {
        StringBuilder sb = new StringBuilder();
        sb.AppendLine("/*! START_ROOT_VARS */");
        // A key missing from EasingTypes throws here, and since no try surrounds this method, the
        // exception reaches UpdateMainHtmlSetup.
        sb.AppendLine($@"  --animEasing: {AnimationConstants.EasingTypes[CurrentHtml.SelectedAnimEasing]};");
        sb.AppendLine($@"  --animSpeed: {CurrentHtml.HtmlSetup.AnimSpeed}ms;");
        sb.AppendLine($@"  --linkHoverColor: {ToArgbHex(CurrentHtml.MainColors.LinkHoverColor)};");
        sb.AppendLine($@"  --linkColor: {ToArgbHex(CurrentHtml.MainColors.LinkColor)};");
        sb.AppendLine($@"  --formBorderSize: {CurrentHtml.Forms.FormBorderSize}px;");
        sb.AppendLine($@"  --formBorderRadius: {CurrentHtml.Forms.FormBorderRadius}px;");
        sb.AppendLine($@"  --formColorBorder: {ToArgbHex(CurrentHtml.Forms.FormColorBorder)};");
        sb.AppendLine($@"  --formBckgColor: {ToArgbHex(CurrentHtml.Forms.FormBckgColor)};");
        sb.AppendLine($@"  --formFontColor: {ToArgbHex(CurrentHtml.Forms.FormFontColor)};");
        sb.AppendLine($@"  --btnBorderHoverColor: {ToArgbHex(CurrentHtml.Buttons.BtnBorderHoverColor)};");
        sb.AppendLine($@"  --btnBorderSize: {CurrentHtml.Buttons.BtnBorderSize}px;");
        sb.AppendLine($@"  --btnBorderRadius: {CurrentHtml.Buttons.BtnBorderRadius}px;");
        sb.AppendLine($@"  --btnBorderColor: {ToArgbHex(CurrentHtml.Buttons.BtnBorderColor)};");
        sb.AppendLine($@"  --btnHoverBckgColor: {ToArgbHex(CurrentHtml.Buttons.BtnHoverBckgColor)};");
        sb.AppendLine($@"  --btnHoverFontColor: {ToArgbHex(CurrentHtml.Buttons.BtnHoverFontColor)};");
        sb.AppendLine($@"  --btnNormalFontColor: {ToArgbHex(CurrentHtml.Buttons.BtnNormalFontColor)};");
        sb.AppendLine($@"  --btnNormalBckgColor: {ToArgbHex(CurrentHtml.Buttons.BtnNormalBckgColor)};");
        sb.AppendLine($@"  --accentColor: {ToArgbHex(CurrentHtml.MainColors.AccentColor)};");
        sb.AppendLine($@"  --accentFontColor: {ToArgbHex(CurrentHtml.MainColors.AccentFontColor)};");
        sb.AppendLine($@"  --secondaryColor: {ToArgbHex(CurrentHtml.MainColors.SecondaryColor)};");
        sb.AppendLine($@"  --fontColor: {ToArgbHex(CurrentHtml.MainColors.FontColor)};");
        sb.AppendLine($@"  --primaryColor: {ToArgbHex(CurrentHtml.MainColors.PrimaryColor)};");
        sb.AppendLine($@"  --loaderOverayColor: {ToArgbHex(CurrentHtml.Loader.LoaderOverayColor)};");
        sb.AppendLine($@"  --loaderTextColor: {ToArgbHex(CurrentHtml.Loader.LoaderTextColor)};");
        sb.AppendLine($@"  --loaderFontSize: {CurrentHtml.Loader.LoaderFontSize.DtoJs()}em;");
        sb.AppendLine($@"  --flyoutImgAnimDuration: {CurrentHtml.FlyoutMenu.FlyoutImgAnimDuration}ms;");
        sb.AppendLine($@"  --flyoutImgAnimDelay: {CurrentHtml.FlyoutMenu.FlyoutImgAnimDelay}ms;");
        sb.AppendLine($@"  --flyoutBackColor: {ToArgbHex(CurrentHtml.FlyoutMenu.FlyoutBackColor)};");
        sb.AppendLine($@"  --flyoutCloseBtnColor: {ToArgbHex(CurrentHtml.FlyoutMenu.FlyoutCloseBtnColor)};");
        sb.AppendLine($@"  --flyoutRowImgCount: {CurrentHtml.FlyoutMenu.FlyoutRowImgCount};");
        sb.AppendLine($@"  --flyoutImgBorderSize: {CurrentHtml.FlyoutMenu.FlyoutImgBorderSize}px;");
        sb.AppendLine($@"  --flyoutImgBorderRadius: {CurrentHtml.FlyoutMenu.FlyoutImgBorderRadius}%;");
        sb.AppendLine($@"  --ttBackColor: {ToArgbHex(CurrentHtml.MyTooltips.TtBackColor)};");
        sb.AppendLine($@"  --ttFontSize: {CurrentHtml.MyTooltips.TtFontSize.DtoJs()}em;");
        sb.AppendLine($@"  --ttFontColor: {ToArgbHex(CurrentHtml.MyTooltips.TtFontColor)};");
        sb.AppendLine($@"  --ttBorderSize: {CurrentHtml.MyTooltips.TtBorderSize}px;");
        sb.AppendLine($@"  --ttBorderRadius: {CurrentHtml.MyTooltips.TtBorderRadius}px;");
        sb.AppendLine($@"  --flyoutWidthSmall: {CurrentHtml.FlyoutSizes.FlyoutWidthSmall}%;");
        sb.AppendLine($@"  --flyoutWidthMedium: {CurrentHtml.FlyoutSizes.FlyoutWidthMedium}%;");
        sb.AppendLine($@"  --flyoutWidthLarge: {CurrentHtml.FlyoutSizes.FlyoutWidthLarge}%;");
        sb.AppendLine($@"  --flyoutWidthXLarge: {CurrentHtml.FlyoutSizes.FlyoutWidthXLarge}%;");
        sb.AppendLine($@"  --tabsWidthSmall: {CurrentHtml.FlyoutSizes.TabsWidthSmall}%;");
        sb.AppendLine($@"  --tabsWidthMedium: {CurrentHtml.FlyoutSizes.TabsWidthMedium}%;");
        sb.AppendLine($@"  --tabsWidthLarge: {CurrentHtml.FlyoutSizes.TabsWidthLarge}%;");
        sb.AppendLine($@"  --tabsWidthXLarge: {CurrentHtml.FlyoutSizes.TabsWidthXLarge}%;");
        sb.AppendLine("/*! END_ROOT_VARS */");
        return sb.ToString();
    }
    /// <summary>
    /// Joins the project root and the segments into a full path and refuses any result outside the
    /// root; for example js and main.js resolve under the root, while a leading .. segment resolves
    /// to the root's parent and throws UnauthorizedAccessException. Null segments are treated as
    /// none.
    /// </summary>
    private static string ResolveProjectPath(string projectRoot, params string[] relativeSegments)
    {
        if (string.IsNullOrWhiteSpace(projectRoot))
            throw new ArgumentException("Project root required", nameof(projectRoot));

        // normalize
        var parts = new List<string> { projectRoot };
        if (relativeSegments != null) parts.AddRange(relativeSegments);
        var candidate = Path.GetFullPath(Path.Combine(parts.ToArray()));

        // A separator is appended before comparing, so a sibling folder whose name starts with the
        // root's name does not pass as inside it; the comparison ignores case.
        var normalizedRoot = Path.GetFullPath(projectRoot).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
        if (!candidate.StartsWith(normalizedRoot, StringComparison.OrdinalIgnoreCase))
            throw new UnauthorizedAccessException("Resolved path is outside the project root.");

        return candidate;
    }
    /// <summary>
    /// Formats a color as #RRGGBB and drops alpha; red 255, green 128, blue 0 gives #FF8000.
    /// </summary>
    private static string ToHex(Color color)
    {
        return $"#{color.R:X2}{color.G:X2}{color.B:X2}";
    }
    /// <summary>
    /// Formats a color as #RRGGBBAA with alpha last, the order CSS eight-digit hex colors use; red
    /// 16, green 32, blue 48, alpha 255 gives #102030FF.
    /// </summary>
    private static string ToArgbHex(Color color)
    {
        return $"#{color.R:X2}{color.G:X2}{color.B:X2}{color.A:X2}";
    }
    /// <summary>
    /// Switches the project between the remote and npm sources for three.js: it adjusts
    /// node_modules, rewrites the import map in index.html, and for glb or gltf models also
    /// rewrites the draco decoder path. Without a project path it only shows a dialog.
    /// </summary>
    public async Task FromCdnOrNPM()
    {
        if (string.IsNullOrEmpty(_projectCreator.CurrentProject.FullPath))
        {
            await DialogHelper.ShowMessage("Please create project first.", "Project not created");
            return;
        }

        await UseThreeCdnOrNpm();

        await EditHTML("<!--START_IMPORT_MAP-->", "<!--END_IMPORT_MAP-->", SetImportMap(), ["index.html"]);

        if (!string.IsNullOrEmpty(_appState.CurrentModelState.Path))
        {
            // The extension check ignores case, so .GLB and .Gltf also trigger the decoder path
            // update.
            if (Path.GetExtension(_appState.CurrentModelState.Path).Equals(".glb", StringComparison.OrdinalIgnoreCase) ||
            Path.GetExtension(_appState.CurrentModelState.Path).Equals(".gltf", StringComparison.OrdinalIgnoreCase))
            {
                await SetDracoLoaderOnNpmChange();
            }
        }
    }
    /// <summary>
    /// For rbFromCdn it deletes node_modules and the package files; for rbFromNpm it builds
    /// packages only when node_modules is absent, so an existing folder is kept as it is. Other
    /// values change nothing.
    /// </summary>
    private async Task UseThreeCdnOrNpm()
    {
        string nodeModulesPath = Path.Combine(_projectCreator.CurrentProject.FullPath, "node_modules");
        if (_appState.CurrentProjectConfig.UseCdnOrNpm == "rbFromCdn")
        {
            _projectCreator.DirectoryDelete(nodeModulesPath, false);
            _projectCreator.FileDelete("package.json", string.Empty);
            _projectCreator.FileDelete("package-lock.json", string.Empty);
        }
        else if (_appState.CurrentProjectConfig.UseCdnOrNpm == "rbFromNpm")
        {
            var directoryExists = new DirectoryInfo(nodeModulesPath).Exists;
            if (!directoryExists)
            {
                await BuildNodePackages(_projectCreator.CurrentProject.FullPath);
            }
        }
    }
    /// <summary>
    /// Installs three and tween.js with npm in the project folder, or unpacks the bundled
    /// node_modules archive when the network check reports offline and no node_modules folder
    /// exists. The result is true on both paths and after a failed process start.
    /// </summary>
    public async Task<bool> BuildNodePackages(string projectFullPath, bool fromBulkPage = false)
    {
        // ---- OFFLINE FALLBACK ----
        if (!await NetworkCheck.IsOnlineAsync() && !Path.Exists(Path.Combine(projectFullPath, "node_modules")))
        {
            // User notification
            if (!fromBulkPage) await DialogHelper.ShowMessage("No Internet connection. Please check network settings. AldeZa will unpack the existing distributed package so you can keep working without interruptions.", "Network Status");

            // Use cached package
            await UnpackZipFile();

            return true;
        }
        // The process is disposed when the method returns, after WaitForExitAsync has finished.
        using var p = new Process();
        try
        {
            p.StartInfo.WorkingDirectory = projectFullPath;
            p.StartInfo.RedirectStandardInput = true;
            p.StartInfo.UseShellExecute = false;
            p.StartInfo.CreateNoWindow = false;

            // This script auto-answers npm init and installs the packages.
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                // The && chain runs npm init, then the three install, then the tween.js install,
                // each only if the previous step succeeded.
                p.StartInfo.FileName = "cmd.exe";
                p.StartInfo.Arguments = "/c npm init -y && npm install --save three && npm install @tweenjs/tween.js";
                p.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
            }
            else if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux) || RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
            {
                // On any other operating system FileName stays unset, so Start throws and the
                // catch below shows the error.
                p.StartInfo.FileName = "/bin/bash";
                p.StartInfo.Arguments = "-c \"npm init -y && npm install --save three && npm install @tweenjs/tween.js\"";
            }

            p.Start();
            NotificationService.Status.Message = " | Unpacking ... Working";
            // The status messages bracket the wait, so the ready message appears only after npm
            // has exited.
            await p.WaitForExitAsync();
            NotificationService.Status.Message = " | All Done ... Ready";
        }
        catch (Exception ex)
        {
            await DialogHelper.ShowMessage("Could not finish process. " + ex.Message, "Error");
        }
        return true;
    }
    /// <summary>
    /// Extracts node_modules.zip from the application's Assets folder into the project root,
    /// replacing any existing node_modules folder and removing the package files first. The archive
    /// is extracted into the root, not into target, so its entries must carry the node_modules
    /// folder themselves to land there.
    /// </summary>
    private async Task<bool> UnpackZipFile()
    {
        await Task.WhenAll();

        try
        {
            NotificationService.Status.Message = " | Unpacking ... Working";

            var assets = Path.Combine(AppContext.BaseDirectory, "Assets");
            var zipPath = Path.Combine(assets, "node_modules.zip");

            var target = Path.Combine(_projectCreator.CurrentProject.FullPath, "node_modules");

            // A missing archive is reported and gives false without touching the project.
            if (!File.Exists(zipPath))
            {
                await DialogHelper.ShowMessage("Missing node_modules.zip in application folder.", "Unpack Error");
                return false;
            }

            // Clearing the old folder first matters because ExtractToDirectory without an
            // overwrite flag throws when a file it extracts already exists.
            if (Directory.Exists(target))
            {
                _projectCreator.DirectoryDelete(target, false);
                _projectCreator.FileDelete("package.json", string.Empty);
                _projectCreator.FileDelete("package-lock.json", string.Empty);
            }

            ZipFile.ExtractToDirectory(zipPath, _projectCreator.CurrentProject.FullPath);
            NotificationService.Status.Message = " | All Done ... Ready";
            return true;
        }
        catch (Exception ex)
        {
            // Any extraction failure is reported and gives false; files extracted before the
            // failure stay in place.
            await DialogHelper.ShowMessage("Failed to unpack node_modules.zip: " + ex.Message, "Unpack Error");
            return false;
        }
    }
}
