/*
 * Turns the camera-view configuration kept in AppState into files inside the current project
 * folder: numbered PNG marker images, a menu entry, and blocks of generated JavaScript spliced
 * between start/end marker comments. UpdateCameraPointsAsync is the guarded entry point and hands
 * work to FillProject. FillProject renders the images, rebuilds the menu entry, and builds each
 * code block eagerly. It then passes the blocks with their marker pairs to the HTML creator file
 * by file, rewrites single constant lines in Raycaster.js, and finally refreshes the main menu.
 * Sprite image names, sprite calls and menu buttons are all derived from the same AllTweens list,
 * so their order must stay aligned.
 */
using Avalonia.Media;
using Avalonia.Media.Imaging;
using AldeZa.Helpers;
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace AldeZa.Services {
    /// <summary>
    /// All settings are read through CamPoints on each access, so every generator reflects the
    /// configuration held in AppState at the moment it runs; nothing is cached between calls.
    /// </summary>
    public class CamPoiCreator : ICamPoiCreator
    {
        /// <summary>
        /// Collaborators supplied by the constructor; the HTML creator performs every file edit,
        /// and the project creator supplies the project path and copies files into it.
        /// </summary>
        private readonly IProjectCreator _projectCreator;
        private readonly IHtmlCreator _htmlCreator;
        private readonly IObjectCreator _objectCreator;
        private readonly AppState _appState;

        /// <summary>
        /// Not a stored copy: each read returns whatever camera-point configuration AppState
        /// currently holds, so replacing it in AppState changes what every method below sees.
        /// </summary>
        public Models.CamPointConfig CamPoints => _appState.CurrentCamPoiConfig;

        public CamPoiCreator(IProjectCreator projectCreator, IHtmlCreator htmlCreator, AppState appState, IObjectCreator objectCreator)
        {
            _projectCreator = projectCreator;
            _htmlCreator = htmlCreator;
            _appState = appState;
            _objectCreator = objectCreator;
        }

        /// <summary>
        /// Refuses to write anything without a project path or in stereo mode, showing a dialog
        /// instead. Otherwise it regenerates the project output, reapplies object textures, and
        /// updates the scene statistics label.
        /// </summary>
        public async Task UpdateCameraPointsAsync()
        {
            // IsNullOrEmpty covers both a null path and an empty one, so a project that was never
            // saved stops here before any file is touched.
            if (string.IsNullOrEmpty(_projectCreator.CurrentProject.FullPath))
            {
                await Helpers.DialogHelper.ShowMessage("Please create project first.", "Project not created");
                return;
            }

            int cam3dEffectType = _appState.CurrentCameraConfig.Cam3dEffType;
            // Camera type 4 with effect type 3 is the stereo effect (CameraCreator's numbering).
            // Markers are refused in that mode and nothing is written.
            if (_appState.CurrentCameraConfig.CamType == 4 && cam3dEffectType == 3)
            {
                await Helpers.DialogHelper.ShowMessage("Please change 3d effect type of your camera.", "Camera points do not work with Stereo Effect.");
                return;
            }

            // FillProject finishes all of its file edits before object textures are set, so
            // SetTexturesForObject runs against already-updated project files.
            await FillProject();
            await _objectCreator.SetTexturesForObject();
            // The label uses the live tween count, for example three camera views give "Camera
            // Views: 3".
            _appState.CurrentProjectConfig.SceneStats.LabelSceneCamPoi = $"Camera Views: {_appState.CurrentCamPoiConfig.AllTweens.Count}";
        }

        /// <summary>
        /// Has no project-path check of its own and relies on UpdateCameraPointsAsync for it.
        /// Images and the menu entry are produced first, then the four files are edited in turn,
        /// then Raycaster.js constants, then the main menu.
        /// </summary>
        public async Task FillProject()
        {
            // Images are rendered before any script edit, so the spriteImg_N.png names written
            // into sprites.js already match files on disk.
            await GenerateSpriteImages();
            // Changes the "Camera Views" entry in the project config's menu items before
            // SetMainMenu is called at the end of this method.
            SetCamTweenPointsMenu();

            // Define the actions and their respective tag pairs
            var tweenTags = new List<(string Start, string End, string Content)>
                {
                    ("/*! START_TWEEN_CLASS */", "/*! END_TWEEN_CLASS */", SetAllTweens())
                };

            // Each Content value is computed right here when the list is built, so every generator
            // runs before any file is edited; the generated strings carry their own start and end
            // markers.
            var spriteTags = new List<(string Start, string End, string Content)>
                {
                    ("/*! START_SPRITE_LOGIC */", "/*! END_SPRITE_LOGIC */", SetSpriteObjects())
                };

            // List elements are evaluated in order, so SetTweensLogic has already added or removed
            // its import entries in AppState when WriteMainImports is called.
            var mainAppTags = new List<(string Start, string End, string Content)>
                {
                    ("/*! START_TWEENS_LOGIC */", "/*! END_TWEENS_LOGIC */", SetTweensLogic()),
                    ("/*! START_ALL_MAIN_IMPORTS */", "/*! END_ALL_MAIN_IMPORTS */", _htmlCreator.WriteMainImports()),
                };

            var htmlIndex = new List<(string Start, string End, string Content)>();

            // Each entry pairs path segments with the marker pairs to replace in that file.
            var filesToProcess = new[]
            {
                (Paths: new[] { "index.html" }, Actions: htmlIndex),
                (Paths: new[] { "js", "App", "TweenClass.js" }, Actions: tweenTags),
                (Paths: new[] { "js", "App", "sprites.js" }, Actions: spriteTags),
                (Paths: new[] { "js", "MainApp.js" }, Actions: mainAppTags),
            };

            // Run the batch edit for each configuration
            foreach (var file in filesToProcess)
            {
                // Awaited one file at a time, so the edits never overlap and follow the order of
                // the array.
                await _htmlCreator.EditHTMLBatch(file.Actions, file.Paths);
            }

            await AddRemoveSpriteOverlayColor();
            await AddRemoveObjectOverlayColor();

            // The line starting with this declaration is swapped for one carrying the current
            // overlay multiplier, converted with the DtoJs helper.
            var targetLine = "const emissiveIntensity";
            var newLine = $"const emissiveIntensity = {CamPoints.TweenMeta.OverlayColorMultiply.DtoJs()};";
            await _htmlCreator.ReplaceLine(targetLine, newLine, ["js", "App", "Raycaster.js"]);

            await _htmlCreator.SetMainMenu();
        }

        /// <summary>
        /// Only writes when a project path is set, and returns true either way. AppendLine leaves a
        /// trailing newline and leading spaces on the replacement line.
        /// </summary>
        private async Task<bool> AddRemoveObjectOverlayColor()
        {
            // Check if the string is not null or empty
            if (!string.IsNullOrEmpty(_projectCreator.CurrentProject.FullPath))
            {
                var targetLine = "const useObjOverlay";
                var newLineBuilder = new System.Text.StringBuilder();

                // Chooses between two fixed JavaScript literals from one flag, so the generated
                // value is always exactly true or false.
                newLineBuilder.AppendLine(CamPoints.TweenMeta.ObjOverlayRaycast ? "     const useObjOverlay = true;" : "     const useObjOverlay = false;");

                await _htmlCreator.ReplaceLine(targetLine, newLineBuilder.ToString(), ["js", "App", "Raycaster.js"]);
            }

            return true;
        }

        /// <summary>
        /// Rewrites three constants in Raycaster.js, one at a time: hover colour, sprite-overlay
        /// switch and advanced-connection switch. It has no path check and always returns true.
        /// </summary>
        private async Task<bool> AddRemoveSpriteOverlayColor()
        {
            var hoverColorLine = "const objHoverColor";
            // ToHex is called without alpha, so only RGB is written; for example R=255, G=128, B=0
            // gives "#FF8000" and any transparency is dropped.
            var newHoverColorLine = $"const objHoverColor = new Color('{ToHex(CamPoints.TweenMeta.SpriteMatHoverColor)}');";
            await _htmlCreator.ReplaceLine(hoverColorLine, newHoverColorLine, ["js", "App", "Raycaster.js"]);

            var spriteOverlayLine = "const useSpriteOverlay";
            var newSpriteOverlayLine = CamPoints.TweenMeta.UseSpriteOverlay ? "const useSpriteOverlay = true;" : "const useSpriteOverlay = false;";
            await _htmlCreator.ReplaceLine(spriteOverlayLine, newSpriteOverlayLine, ["js", "App", "Raycaster.js"]);

            var advConnLine = "const useAdvConnOnObjects";
            var newAdvConnLine = CamPoints.AdvConnectionData.UseConnOnObj ? "const useAdvConnOnObjects = true;" : "const useAdvConnOnObjects = false;";
            await _htmlCreator.ReplaceLine(advConnLine, newAdvConnLine, ["js", "App", "Raycaster.js"]);

            return true;
        }

        /// <summary>
        /// Runs on a thread-pool thread and writes one PNG per tween into the project's images
        /// folder, but only if that folder already exists.
        /// </summary>
        public async Task GenerateSpriteImages()
        {
            await Task.Run(() =>
            {
                string imagesPath = Path.Combine(_projectCreator.CurrentProject.FullPath, ProjectCreator.FoldersToCopy[5]);

                if (Directory.Exists(imagesPath))
                {
                    // Numbering is 1-based to match the 'spriteImg_{index + 1}.png' names written
                    // by GetAllPointsAsString for the tween at list position index.
                    for (int i = 1; i <= CamPoints.AllTweens.Count; i++)
                    {
                        // Any exception while drawing or writing one image is swallowed, so that
                        // image is skipped and the loop moves on to the next index.
                        try
                        {
                            // Get the Avalonia bitmap
                            using var bitmap = CreateSpriteImage(i);

                            // Construct full file path
                            string filePath = Path.Combine(imagesPath, $"spriteImg_{i}.png");

                            // Write atomically to avoid partial files while JS fetches them
                            string tempPath = filePath + ".tmp";
                            // FileShare.None keeps other readers off the temporary file until it
                            // is fully written and closed.
                            using (var fs = File.Open(tempPath, FileMode.Create, FileAccess.Write, FileShare.None))
                            {
                                bitmap.Save(fs);
                            }

                            // Atomically replace final file
                            if (File.Exists(filePath))
                            {
                                // File.Replace with a null backup path swaps the finished temp
                                // file over the old image without keeping a copy of the old one.
                                File.Replace(tempPath, filePath, null); // atomic overwrite
                            }
                            else
                            {
                                File.Move(tempPath, filePath); // no existing file
                            }

                        }
                        catch { }
                    }
                }
            });
        }

        /// <summary>
        /// Draws the marker at twice the final resolution, 1200 px square, and scales it down to
        /// 600 px for smooth edges. The result is returned as an Avalonia Bitmap decoded from PNG
        /// bytes, which the caller must dispose.
        /// </summary>
        public Bitmap CreateSpriteImage(int index)
        {
            // Both checks are exact string matches; any other shape value draws a square and any
            // other enumeration value draws numbers.
            bool isCircle = CamPoints.TweenImage.SpriteShape == "Ellipse";
            bool isAlphabetical = CamPoints.TweenImage.SpriteEnumeration == "Alphabetic";

            Color frontColor = CamPoints.TweenImage.SpriteImageFrontColor;
            Color backColor = CamPoints.TweenImage.SpriteImageBackColor;

            // Convert Avalonia colors to SKColor
            var skFront = new SKColor(frontColor.R, frontColor.G, frontColor.B, frontColor.A);
            var skBack = new SKColor(backColor.R, backColor.G, backColor.B, backColor.A);


            int scale = 2; // supersampling factor for smoothness
            int size = 600 * scale;

            using var skBitmap = new SKBitmap(new SKImageInfo(size, size, SKColorType.Bgra8888, SKAlphaType.Premul));
            using var canvas = new SKCanvas(skBitmap);

            // --- Clear background ---
            canvas.Clear(SKColors.Transparent);

            // --- Prepare the number text ---
            string label = isAlphabetical ? GetAlphabetLabel(index) : index.ToString();

            // --- Prepare paint ---
            using var fillPaint = new SKPaint
            {
                IsAntialias = true,
                Style = SKPaintStyle.Fill,
                Color = skBack
            };

            // The shape fills the whole 1200 px canvas, so the ellipse is a full-size circle
            // touching all four edges.
            if (isCircle)
                canvas.DrawOval(new SKRect(0, 0, size, size), fillPaint);
            else
                canvas.DrawRect(0, 0, size, size, fillPaint);

            // --- Draw aligned border inside (no clipping) ---
            int outerStroke = (int)(size * CamPoints.TweenImage.SpriteBorderFrom / 100);
            // Border limits are percentages of the supersampled size, truncated to whole pixels;
            // for example From 5 and To 10 give outerStroke 60 and innerStroke 120.
            int innerStroke = (int)(size * CamPoints.TweenImage.SpriteBorderTo / 100);
            bool addBorder = CamPoints.TweenImage.AddBorder;
            bool isTransparent = CamPoints.TweenImage.SpriteTransparent;
            // Using the absolute difference makes the order of the two limits irrelevant for the
            // opaque border; equal limits draw no border.
            int borderDiff = Math.Abs(outerStroke - innerStroke);
            if (addBorder && borderDiff > 0)
            {
                if (!isTransparent)
                {
                    // A stroke is centred on its path, so the square is shrunk by half the band on
                    // each side. With outer 60 and inner 120: diff 60, rectSize 1200-120-60 =
                    // 1020, offset 90, so the 60 px stroke covers 60 to 120 px from each edge.
                    int rectSize = size - (outerStroke * 2) - borderDiff;
                    int offset = (size - rectSize) / 2;

                    using var strokePaint = new SKPaint
                    {
                        IsAntialias = true,
                        Style = SKPaintStyle.Stroke,
                        StrokeWidth = borderDiff,
                        Color = skFront
                    };

                    if (isCircle)
                        canvas.DrawOval(new SKRect(offset, offset, offset + rectSize, offset + rectSize), strokePaint);
                    else
                        canvas.DrawRect(new SKRect(offset, offset, offset + rectSize, offset + rectSize), strokePaint);
                }
                else
                {
                    // In transparent mode the band is erased instead of drawn, and only when
                    // innerStroke is larger than outerStroke. With the limits swapped, nothing is
                    // cut out.
                    int outerRectSize = size - (outerStroke * 2);
                    int innerRectSize = size - (innerStroke * 2);

                    if (innerStroke > outerStroke)
                    {
                        // Even-odd filling treats the second, smaller shape as a hole, so only the
                        // ring between the outer and inner outlines is covered; with 60 and 120
                        // that is the band 60 to 120 px in from each edge.
                        using var path = new SKPath { FillType = SKPathFillType.EvenOdd };

                        if (isCircle)
                        {
                            path.AddOval(new SKRect(outerStroke, outerStroke, outerStroke + outerRectSize, outerStroke + outerRectSize)); // outer
                            path.AddOval(new SKRect(innerStroke, innerStroke, innerStroke + innerRectSize, innerStroke + innerRectSize)); // inner (hole)
                        }
                        else
                        {
                            path.AddRect(new SKRect(outerStroke, outerStroke, outerStroke + outerRectSize, outerStroke + outerRectSize));
                            path.AddRect(new SKRect(innerStroke, innerStroke, innerStroke + innerRectSize, innerStroke + innerRectSize));
                        }

                        // Clear blend mode sets the covered pixels to fully transparent instead of
                        // painting over them, which cuts the ring out of the background fill.
                        using var erasePaint = new SKPaint
                        {
                            BlendMode = SKBlendMode.Clear,
                            IsAntialias = true
                        };
                        canvas.DrawPath(path, erasePaint);
                    }
                }
            }

            // --- Draw text ---
            using var typeface = SKTypeface.FromFamilyName("Segoe UI", SKFontStyle.Bold);
            // Text height is half the canvas, 600 px before downscaling.
            using var font = new SKFont(typeface, size * 0.5f, 1, 0);
            using var textPaint = new SKPaint
            {
                IsAntialias = true,
                Color = skFront
            };

            // Measure text size for centering
            font.MeasureText(label, out var textBounds, textPaint);

            // Bounds are relative to the text origin, and Top is negative above the baseline.
            // Subtracting Left and Top centres the glyph box itself; for example Height 430 and
            // Top -430 give y = 385 + 430 = 815 as the baseline.
            float x = (size - textBounds.Width) / 2f - textBounds.Left;
            float y = (size - textBounds.Height) / 2f - textBounds.Top;

            // Opaque mode paints the label in the front colour; transparent mode punches it out of
            // the background so the scene shows through the characters.
            if (!isTransparent)
            {
                // Draw text normally
                canvas.DrawText(label, x, y, SKTextAlign.Left, font, textPaint);
            }
            else
            {
                // Draw with cut-out effect (clear behind text)
                using var textErasePaint = new SKPaint
                {
                    BlendMode = SKBlendMode.Clear,
                    IsAntialias = true
                };

                // Drawing with the clearing paint makes the glyph pixels transparent rather than
                // coloured.
                canvas.DrawText(label, x, y, SKTextAlign.Left, font, textErasePaint);
            }

            // --- Downscale for antialiasing ---
            var resampling = new SKSamplingOptions(SKFilterMode.Linear, SKMipmapMode.Linear);
            // Linear filtering with linear mipmaps averages the 2x pixels down to 600 px, which
            // produces the antialiasing.
            using var finalBitmap = skBitmap.Resize(new SKImageInfo(600, 600), resampling);

            // --- Convert to Avalonia Bitmap ---
            using var image = SKImage.FromBitmap(finalBitmap);
            using var data = image.Encode(SKEncodedImageFormat.Png, 100);
            using var ms = new MemoryStream(data.ToArray());
            return new Bitmap(ms); // Avalonia.Media.Imaging.Bitmap
        }

        /// <summary>
        /// Bijective base-26 numbering with no zero digit: 1 gives A, 26 gives Z, 27 gives AA. For
        /// 28, index becomes 27, 27 % 26 = 1 gives B, index becomes 1, then 0 gives A, so the
        /// result is "AB". Zero or negative input returns an empty string.
        /// </summary>
        private static string GetAlphabetLabel(int index) // A, B, ..., Z, AA, AB, ...
        {
            if (index <= 0) return string.Empty;
            string result = string.Empty;

            while (index > 0)
            {
                index--; // make it 0-based
                char letter = (char)('A' + (index % 26));
                result = letter + result;
                index /= 26;
            }

            return result;
        }

        public string SetAllTweens()
        {
            // The start and end markers are part of the returned text, so the HTML creator's
            // replacement keeps the markers in the file for the next run.
            var sb = new System.Text.StringBuilder();
            sb.AppendLine($"/*! START_TWEEN_CLASS */");

            var easing = GetEasingType();
            // The dropdown placeholder text and an empty value both fall back to Quadratic,
            // because the value is pasted into Easing.{easing}.InOut and must name a tween.js
            // easing group.
            if (easing == "Select easing function" || string.IsNullOrEmpty(easing)) easing = "Quadratic";

            // The duration string is used both as the tween end value and as the tween duration in
            // the generated code.
            string camTime = GetCamAnimDuration();

            if (CamPoints.AllTweens.Count > 0)
            {
                // The generated class moves the camera along a cubic Bezier whose inner control
                // points are pushed out by half the start-end midpoint. The end position is scaled
                // by 0.99, and nothing happens if rounded positions and targets already match.
                // Sprites are hidden and raycasting is off while the move runs. The orbit target
                // has its own tween, always with Quadratic easing.
                sb.AppendLine($@"
        class TweenClass {{
        	constructor(camera, controls, allSprites) {{
        		this.camera = camera;
        		this.controls = controls;
        		this.allSprites = allSprites;
        		this.tweenGroup = new Group();
                this.raycastEnabled = true;
        	}}
            disableRaycast() {{
                this.raycastEnabled = false;
            }}

            enableRaycast() {{
                this.raycastEnabled = true;
            }}

            isRaycastEnabled() {{
                return this.raycastEnabled;
            }}
        	moveMe(startObject, endObject, ticks, time) {{
        		let tempA = new Vector3();
        		let tempB = new Vector3();

        		let trajectory = new CubicBezierCurve3(
        			new Vector3(),
        			new Vector3(),
        			new Vector3(),
        			new Vector3()
        		);
        		let t = ticks;

        		let normal = new Vector3();
        		normal.addVectors(endObject, startObject).divideScalar(2);
        		normal.set(normal.x, Math.abs(normal.y), normal.z);

        		tempA.copy(startObject).addScaledVector(normal, 1 / 2);
        		tempB.copy(endObject).addScaledVector(normal, 1 / 2);

        		trajectory.v0.copy(startObject);
        		trajectory.v1.copy(tempA);
        		trajectory.v2.copy(tempB);
        		trajectory.v3.copy(endObject);

        		if (ticks < time) {{
        			trajectory.getPoint(t / time, this.camera.position);
        			this.camera.updateProjectionMatrix();
        		}}
        	}}

        	moveCamera(goToPos, endTargetPos) {{
                this.disableRaycast();
        		let p = [];
        		if (Array.isArray(goToPos)) {{
        			p = [...goToPos];
        		}} else {{
        			p.push(goToPos.x, goToPos.y, goToPos.z);
        		}}
        		let startPos = new Vector3(this.camera.position.x, this.camera.position.y, this.camera.position.z);
        		let endPos = new Vector3(Number.parseFloat(p[0] * 0.99), Number.parseFloat(p[1] * 0.99), Number.parseFloat(p[2] * 0.99));
        		let cen = new Vector3(0, 0, 0);
        		let targStart = this.controls.target;

        		let t = [...endTargetPos];
        		let targEnd = new Vector3(Number.parseFloat(t[0]), Number.parseFloat(t[1]), Number.parseFloat(t[2]));

                if (targStart.clone().round().equals(targEnd.clone().round()) && startPos.clone().round().equals(endPos.clone().round())) {{
                    this.enableRaycast();
                    return;
                }}

        		let sCenPos = new Vector3();
        		sCenPos.addVectors(startPos, endPos).divideScalar(2);
        		let cenPos = new Vector3();
        		cenPos.addVectors(sCenPos, cen).divideScalar(2);

        		let d = sCenPos.distanceTo(cen);
        		sCenPos.addVectors(sCenPos, cenPos);
        		let ticks = 0;
        		let time = {camTime};
        		let tweenPos = new Tween({{ v: ticks }}).to({{ v: time }}, time).easing(Easing.{easing}.InOut)
        			.onUpdate((ticks) => {{
        				if (ticks.v < time) {{
        					this.moveMe(startPos, endPos, ticks.v, time);
        				}}
        			}})
        			.onStart(() => {{
        				this.allSprites.forEach((sprite) => sprite.material.opacity = 0);
        			}})
        			.onComplete(() => {{
        				this.allSprites.forEach((sprite) => sprite.material.opacity = 1);
                        this.enableRaycast();
        			}})
        			.start();
        		this.tweenGroup.add(tweenPos);

        		if (!targStart.equals(targEnd)) {{
        			let tweenTargetPos = new Tween(this.controls.target).to({{ x: targEnd.x, y: targEnd.y, z: targEnd.z }}, time).easing(Easing.Quadratic.InOut).start();
        			this.tweenGroup.add(tweenTargetPos);
        		}}

        		return this.tweenGroup;
        	}}
        }}");
            }
            else
            {
                // Without camera views an empty class is still emitted, so the file keeps
                // exporting the TweenClass name.
                sb.AppendLine($@"class TweenClass {{}}");
            }

            // Append instead of AppendLine, so the returned text ends exactly at the end marker.
            sb.Append($"/*! END_TWEEN_CLASS */");
            return sb.ToString();
        }

        /// <summary>
        /// Builds or removes the "Camera Views" menu entry. It builds one only when there is at
        /// least one tween and the project includes camera points; in every other case the entry is
        /// removed.
        /// </summary>
        public void SetCamTweenPointsMenu()
        {
            var sb = new System.Text.StringBuilder();
            if (CamPoints.AllTweens.Count > 0 && _appState.CurrentProjectConfig.IncCameraPoints)
            {
                sb.AppendLine("<h4 title=\"Camera Views\">Camera Views</h4>");
                sb.AppendLine("<div id=\"menu-targets\">");
                if (CamPoints.AllTweens.Count > 0)
                {
                    foreach (var tween in CamPoints.AllTweens)
                    {
                        // Stripping the prefix leaves the comma list pasted into a JavaScript
                        // array literal, so "Pos:1,2,3" becomes [1,2,3] in the onClick call.
                        string posArray = tween.TweenIoData.Position.Replace("Pos:", "");
                        string targArray = tween.TweenIoData.Target.Replace("Targ:", "");
                        string name = tween.Name;
                        // "nameEmpty" marks an unnamed tween, and its Id is used as the button
                        // label; only the label is HTML-encoded.
                        if (name == "nameEmpty")
                        {
                            name = tween.Id.ToString();
                        }
                        sb.AppendLine($"<input type=\"button\" class=\"button camPointBtn\" value=\"{System.Net.WebUtility.HtmlEncode(name)}\" onClick=\"app.moveCamera([{posArray}],[{targArray}]);\">");
                    }
                }
                sb.AppendLine("</div>");
                // AddOrUpdate keyed by "Camera Views" replaces the previous markup, so repeated
                // runs keep a single entry.
                _appState.CurrentProjectConfig.MenuItems.AddOrUpdate("Camera Views", _appState.CurrentProjectConfig.IncCameraPoints, "", "", sb.ToString());
                return;
            }

            _appState.CurrentProjectConfig.MenuItems.Remove("Camera Views");
        }

        /// <summary>
        /// Emits a createSprites function whose body comes from SetSprite, followed by a points
        /// array of awaited calls, one per tween. With no tweens only the two markers are returned.
        /// </summary>
        public string SetSpriteObjects()
        {
            var sb = new System.Text.StringBuilder();
            sb.AppendLine($"/*! START_SPRITE_LOGIC */");
            string allMapObjects = GetAllPointsAsString();
            if (CamPoints.AllTweens.Count > 0)
            {
                sb.AppendLine($@"
            async function createSprites(point, pos, target, tooltip, name, imageName = null) {{");
                sb.AppendLine(SetSprite());
                sb.AppendLine($@"
            return allSprites;
        	}}
            const points = [{allMapObjects}];");
            }

            sb.AppendLine($"/*! END_SPRITE_LOGIC */");
            return sb.ToString();
        }

        public string SetSprite()
        {
            string spriteBuilderTxt = string.Empty;
            double aspectVal = 1;
            string bckgImage = CamPoints.TweenImage.TweenBckgPath;
            bool useSprites = CamPoints.TweenMeta.UseSpritePoints;
            string spriteSize = CamPoints.TweenMeta.TweenSpriteSize.DtoJs();
            bool autoGenImages = CamPoints.TweenImage.SpriteAutoGenImages;
            if (useSprites)
            {
                if (autoGenImages)
                {

                    spriteBuilderTxt = $@"
        const spriteMap = new TextureLoader().load('images/' + imageName);";

                    aspectVal = 1;
                }
                else if (!string.IsNullOrEmpty(bckgImage))
                {
                    // The image path in the script uses the name returned by FileCopy, while the
                    // pixel size is read from the original source file.
                    string copyFileName = _projectCreator.FileCopy(bckgImage, ProjectCreator.FoldersToCopy[5]);

                    using (var img = new Avalonia.Media.Imaging.Bitmap(bckgImage))
                    {
                        // Width over height keeps the image's proportions; an 800x400 background
                        // gives aspect 2, so the sprite is twice as wide as spriteSize.
                        aspectVal = (double)img.PixelSize.Width / img.PixelSize.Height;
                    }

                    spriteBuilderTxt = $@"
        const spriteMap = new TextureLoader().load('images/{copyFileName}');";
                }

                if (autoGenImages || !string.IsNullOrEmpty(bckgImage))
                {
                    // When SpriteUnlitOrNot is false, the texture is marked sRGB and the material
                    // excluded from tone mapping; when true, both lines are left out.
                    if (!CamPoints.TweenMeta.SpriteUnlitOrNot)
                    {
                        spriteBuilderTxt += $@"
        spriteMap.colorSpace = SRGBColorSpace;";
                    }
                    spriteBuilderTxt += $@"
        const spriteMaterial = new SpriteMaterial({{ map: spriteMap }});";

                    if (!CamPoints.TweenMeta.SpriteUnlitOrNot)
                    {
                        spriteBuilderTxt += $@"
        spriteMaterial.toneMapped = false;";
                    }

                    spriteBuilderTxt += $@"
        const sprite = new Sprite(spriteMaterial);";
                }
                else
                {
                    spriteBuilderTxt = $@"
        const sprite = new Sprite();";
                }

                // InvariantCulture keeps a point as the decimal separator, so 1.5 is written as
                // 1.5 and never as 1,5 inside the script.
                spriteBuilderTxt += $@"
        const aspect = {aspectVal.ToString(CultureInfo.InvariantCulture)};
        const spriteSize = {spriteSize};
        sprite.scale.set(spriteSize * aspect, spriteSize, 1);
        sprite.userData.poiId = point;
        sprite.userData.poiPos = pos;
        sprite.userData.poiTarget = target;
        sprite.userData.toolTip = tooltip;
        sprite.userData.poiName = name;
        sprite.userData.raycast = true;
        sprite.userData.xrVisible = false;

        allSprites.push(sprite);

        sprite.position.set(pos[0], pos[1], pos[2]);
        sprite.addEventListener('click', function onPosClick(event) {{
            moveCamera(pos, target);
        }});";
            }
            else
            {
                spriteBuilderTxt = $"const sprite = '';";

            }

            return spriteBuilderTxt;
        }

        /// <summary>
        /// Registers or removes the two main-app imports together with the wiring code. TryAdd
        /// leaves an existing entry unchanged on repeated runs, and with no tweens tweenGroup is
        /// set to undefined.
        /// </summary>
        public string SetTweensLogic()
        {
            var sb = new System.Text.StringBuilder();
            sb.AppendLine($"/*! START_TWEENS_LOGIC */");
            if (CamPoints.AllTweens.Count > 0)
            {
                _appState.AllMainAppImports.TryAdd("Sprites", "import { allSprites } from './App/sprites.js';");
                _appState.AllMainAppImports.TryAdd("Tweens", "import { TweenClass } from './App/TweenClass.js';");

                sb.AppendLine($@"
        allSprites.forEach((x) => this.scene.add(x));
        allSprites.forEach((x) => this.objects.push(x));
        
        this.tweenClass = new TweenClass(this.camera, this.controls, allSprites);
        this.tweenGroup = this.tweenClass.tweenGroup;        
        
        this.moveCamera = (goToPos, endTargetPos) => {{
            this.tweenClass.moveCamera(goToPos, endTargetPos);
        }};");
            }
            else
            {
                _appState.AllMainAppImports.Remove("Sprites");
                _appState.AllMainAppImports.Remove("Tweens");

                sb.AppendLine($"this.tweenGroup = undefined;");
            }
            sb.Append($"/*! END_TWEENS_LOGIC */");
            return sb.ToString();
        }

        public string GetEasingType()
        {
            return CamPoints.TweenMeta.TweenEasing;
        }

        public string GetCamAnimDuration()
        {
            return CamPoints.TweenMeta.TweenDuration.ToString();
        }

        /// <summary>
        /// One awaited createSprites call per tween, in list order, with a comma after each call
        /// except the last; two tweens produce two lines, the first ending in a comma. Id, tooltip
        /// and name are escaped, while positions and targets are pasted as raw array contents.
        /// </summary>
        public string GetAllPointsAsString()
        {
            if (CamPoints.AllTweens.Count == 0) return string.Empty;

            var sb = new System.Text.StringBuilder();
            int index = 0;
            foreach (var tween in CamPoints.AllTweens)
            {
                string id = tween.Id.ToString();
                string posArray = tween.TweenIoData.Position.Replace("Pos:", "");
                string targArray = tween.TweenIoData.Target.Replace("Targ:", "");
                string tooltip = tween.Tooltip;
                string name = tween.Name;
                if(name == "nameEmpty")
                {
                    name = id;
                }
                string comma = index == CamPoints.AllTweens.Count - 1 ? "" : ",";
                sb.AppendLine($"await createSprites('{PrepareForJavaScript(id)}', [{posArray}], [{targArray}], '{PrepareForJavaScript(tooltip)}', '{PrepareForJavaScript(name)}', 'spriteImg_{index + 1}.png'){comma}");
                index++;
            }
            return sb.ToString();
        }

        // JavaScript-safe method to prepare text
        public static string PrepareForJavaScript(string text)
        {
            // Null becomes an empty string. Backslashes are escaped before any escape is added so
            // they are not doubled. Environment.NewLine is replaced before the single characters,
            // so on Windows "\r\n" becomes one \n escape, not two; "a'b" becomes a\'b.
            if (text == null) return string.Empty;

            // Replace backslashes first to avoid double escaping
            text = text.Replace(@"\", @"\\");

            // Escape single and double quotes
            text = text.Replace("\"", "\\\"");
            text = text.Replace("'", "\\'");

            // Replace each type of newline
            text = text.Replace(Environment.NewLine, "\\n");
            text = text.Replace("\r\n", "\\n");
            text = text.Replace("\n", "\\n");
            text = text.Replace("\r", "\\n");

            return text;
        }

        /// <summary>
        /// Converts an Avalonia Color to a Hex string (e.g. "#FF0000").
        /// </summary>
        /// <param name="color">Avalonia Color.</param>
        /// <param name="includeAlpha">Whether to include alpha in the hex string.</param>
        /// <returns>Hex formatted color string.</returns>
        public static string ToHex(Avalonia.Media.Color color, bool includeAlpha = false)
        {
            // With alpha the order is ARGB, so A=128 and pure red give "#80FF0000"; without alpha
            // alpha is omitted.
            return includeAlpha
                ? $"#{color.A:X2}{color.R:X2}{color.G:X2}{color.B:X2}"
                : $"#{color.R:X2}{color.G:X2}{color.B:X2}";
        }

    }
}
