/*
 * Builds the project setup view in code. It is a scrolling grid that holds the setup group, an
 * expander of include and exclude options, and an update button. Each named input is registered in
 * one NameScope, which is attached to the control and completed only after every element has been
 * added. Text, toggle, numeric and color values bind to properties under the settings path of the
 * DataContext, and buttons bind to commands on it. The helpers at the end give each kind of
 * control the same naming, binding and tooltip wiring.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;

namespace AldeZa.UserControls
{
    public partial class ProjectSetup : UserControl
    {
        /// <summary>
        /// Every settings binding path is built from this prefix, so "ProjectName" becomes
        /// "CurrentProjConfig.ProjectName", resolved against the DataContext.
        /// </summary>
        private const string SettingsPath = "CurrentProjConfig.";

        /// <summary>
        /// The Enter key binding on the name box finds ProjectCreateCommand through the box's own
        /// DataContext, so Enter runs the same command as the Create Project button. Both radio
        /// buttons bind the one UseCdnOrNpm value through the equality converter, and each passes
        /// its own name as the converter parameter.
        /// </summary>
        private void InitializeComponent()
        {
            var names = new NameScope();

            var scrollViewer = new ScrollViewer { HorizontalContentAlignment = HorizontalAlignment.Left };
            Content = scrollViewer;

            var root = new Grid
            {
                Margin = new Thickness(10, 10, 10, 10),
                RowDefinitions = new RowDefinitions("Auto,Auto,Auto"),
                ColumnDefinitions = new ColumnDefinitions("*")
            };
            scrollViewer.Content = root;

            var setupBorder = new Border();
            setupBorder.Classes.Add("gb");
            Grid.SetRow(setupBorder, 0);
            root.Children.Add(setupBorder);

            var setupPanel = new StackPanel();
            setupPanel.Classes.Add("withSpacing");
            setupBorder.Child = setupPanel;

            setupPanel.Children.Add(CreateText("Project Setup", "h1"));
            setupPanel.Children.Add(CreateText("Project Name"));

            var projectName = Named(names, "ProjectName", new TextBox());
            setupPanel.Children.Add(projectName);
            projectName.Bind(TextBox.TextProperty, SettingsBinding("ProjectName", BindingMode.TwoWay));
            projectName.Margin = new Thickness(0, 0, 0, 8);
            WithToolTip(projectName, "Type your project name.");
            projectName.HorizontalAlignment = HorizontalAlignment.Stretch;
            var createOnEnter = new KeyBinding { Gesture = KeyGesture.Parse("Enter") };
            createOnEnter.Bind(KeyBinding.CommandProperty, new Binding("DataContext.ProjectCreateCommand") { Source = projectName });
            projectName.KeyBindings.Add(createOnEnter);

            setupPanel.Children.Add(CreateText("Server Root Folder( e.g C:\\my_server ) Click to change."));

            var folderGrid = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions("*,Auto"),
                ColumnSpacing = 8
            };
            setupPanel.Children.Add(folderGrid);

            var projectRootFolder = Named(names, "projectRootFolder", new TextBox());
            folderGrid.Children.Add(projectRootFolder);
            Grid.SetColumn(projectRootFolder, 0);
            projectRootFolder.Margin = new Thickness(0, 0, 0, 8);
            projectRootFolder.Watermark = "C:\\AldeZa or /User/AldeZa";
            projectRootFolder.Bind(TextBox.TextProperty, SettingsBinding("ProjectRootFolder"));
            projectRootFolder.IsReadOnly = true;
            projectRootFolder.HorizontalAlignment = HorizontalAlignment.Stretch;
            WithToolTip(projectRootFolder, "Selected folder where all your projects are stored. For custom web server, this must be the actual physical root folder of the server.");

            var folderButtons = CreateButtonRow();
            folderGrid.Children.Add(folderButtons);
            folderButtons.Children.Add(CreateButton(names, "pickProjFolder", "Pick Folder", "PickRootCommand",
                "Select main projects folder where you want to store your projects. Inside this folder all projects will be saved."));
            folderButtons.Children.Add(CreateButton(names, "openProjFolderbtn", "View Files", "ViewFilesCommand",
                "Open project folder to review your files."));

            setupPanel.Children.Add(CreateText("Enter the Server Root URL"));

            var serverGrid = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions("*,Auto"),
                ColumnSpacing = 8
            };
            setupPanel.Children.Add(serverGrid);

            var serverAddress = Named(names, "serverAddress", new TextBox());
            serverGrid.Children.Add(serverAddress);
            serverAddress.Watermark = "http://localhost:3000 or http://127.0.0.1:3000";
            serverAddress.Margin = new Thickness(0, 0, 0, 8);
            Grid.SetColumn(serverAddress, 0);
            serverAddress.Bind(TextBox.TextProperty, SettingsBinding("ServerAddress", BindingMode.TwoWay));
            serverAddress.HorizontalAlignment = HorizontalAlignment.Stretch;
            WithToolTip(serverAddress, CreateTipText(
                "If you're using a custom web server, enter the web address of your project.",
                "Address must be written in following format: Protocol(http/s)://yourdomain.com:Port(if any) E.g, https://yourdomain.com:3000 ",
                "This address will be loaded in the integrated browser for previewing your work.",
                "If Node.js is installed, the server will start automatically, and this field will be filled with the appropriate URL.",
                "By default, the Node server runs at http://localhost:3000"));

            var previewButtons = CreateButtonRow();
            serverGrid.Children.Add(previewButtons);
            previewButtons.Children.Add(CreateButton(names, "navigatePreview", "Navigate", "NavigatePreviewCommand",
                "Navigate to the server address url to preview in the web browser"));
            previewButtons.Children.Add(CreateButton(names, "refreshPreview", "Reload Preview", "RefreshPreviewCommand",
                "Reload preview in the web browser"));

            var projectButtons = new UniformGrid { Columns = 3 };
            setupPanel.Children.Add(projectButtons);

            var projectLoad = CreateButton(names, "projectLoad", "Open Project", "LoadProjectCommand", "Open saved project.");
            projectLoad.Classes.Add("outlineBtn");
            projectLoad.HorizontalAlignment = HorizontalAlignment.Stretch;
            projectButtons.Children.Add(projectLoad);

            var projectSave = CreateButton(names, "projectSave", "Save Project", "SaveProjectCommand", "Save project for later use.");
            projectSave.Classes.Add("outlineBtn");
            projectSave.HorizontalAlignment = HorizontalAlignment.Stretch;
            projectButtons.Children.Add(projectSave);

            var projectCreate = CreateButton(names, "projectCreate", "Create Project", "ProjectCreateCommand",
                "Enter a unique project name to get started—this field is required. This is the starting point for using the application.");
            projectCreate.Classes.Add("primaryBtn");
            projectCreate.HorizontalAlignment = HorizontalAlignment.Stretch;
            projectButtons.Children.Add(projectCreate);

            var sourcePanel = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Spacing = 20
            };
            setupPanel.Children.Add(sourcePanel);

            var cdnNpmRbGroup = Named(names, "cdnNpmRbGroup", new Border());
            cdnNpmRbGroup.Classes.Add("gb");
            sourcePanel.Children.Add(cdnNpmRbGroup);

            var sourceChoice = new StackPanel();
            cdnNpmRbGroup.Child = sourceChoice;

            sourceChoice.Children.Add(WithToolTip(CreateText("Use JavaScript Packages from", "h1"),
                "Select the source from which to load libraries. You must create a project before changing the source."));

            var sourceButtons = new UniformGrid { Columns = 2 };
            sourceChoice.Children.Add(sourceButtons);

            var equalityConverter = FindConverter("EqualityConverter");

            var rbFromCdn = WithToolTip(Named(names, "rbFromCdn", new RadioButton { Content = "CDN" }), "Use JavaScripts from CDN.");
            var cdnBinding = SettingsBinding("UseCdnOrNpm");
            cdnBinding.Converter = equalityConverter;
            cdnBinding.ConverterParameter = "rbFromCdn";
            rbFromCdn.Bind(ToggleButton.IsCheckedProperty, cdnBinding);
            sourceButtons.Children.Add(rbFromCdn);

            var rbFromNpm = WithToolTip(Named(names, "rbFromNpm", new RadioButton { Content = "NPM" }), "Use JavaScripts from NPM.");
            rbFromNpm.Bind(InputElement.IsEnabledProperty, new Binding("UseCdnEnabled"));
            var npmBinding = SettingsBinding("UseCdnOrNpm");
            npmBinding.Converter = equalityConverter;
            npmBinding.ConverterParameter = "rbFromNpm";
            rbFromNpm.Bind(ToggleButton.IsCheckedProperty, npmBinding);
            sourceButtons.Children.Add(rbFromNpm);

            var nodePanel = new StackPanel
            {
                VerticalAlignment = VerticalAlignment.Center,
                HorizontalAlignment = HorizontalAlignment.Center
            };
            sourcePanel.Children.Add(nodePanel);

            nodePanel.Children.Add(CreateText("Use Node.js Server"));

            var useNodeServer = Named(names, "UseNodeServer", new ToggleSwitch { HorizontalAlignment = HorizontalAlignment.Center });
            nodePanel.Children.Add(useNodeServer);
            useNodeServer.Bind(ToggleButton.IsCheckedProperty, SettingsBinding("UseNodeServer"));
            useNodeServer.Bind(InputElement.IsEnabledProperty, new Binding("IsNodeToggleEnabled"));
            WithToolTip(useNodeServer, CreateTipText(
                "This checkbox will be automatically checked if you have Node.js installed on your system.",
                "If you want to use other web server you can uncheck this setting and add your own path to server root in the field above."));

            var settingsExpander = new Expander { Header = "Include/Exclude Settings" };
            root.Children.Add(settingsExpander);
            Grid.SetRow(settingsExpander, 1);
            settingsExpander.Bind(Expander.IsExpandedProperty, new Binding("IsIncExcExpanded") { Mode = BindingMode.TwoWay });
            settingsExpander.Classes.Add("ggExpander");

            var incExcSetup = Named(names, "incExcSetup", new Border());
            incExcSetup.Classes.Add("gb");
            Grid.SetRow(incExcSetup, 1);
            settingsExpander.Content = incExcSetup;

            var settingsPanel = new StackPanel();
            incExcSetup.Child = settingsPanel;

            settingsPanel.Children.Add(CreateText("Include In Project Frontend Main Menu", "accent"));

            var menuOptions = new UniformGrid { Columns = 2 };
            settingsPanel.Children.Add(menuOptions);
            menuOptions.Children.Add(CreateCheckBox(names, "incLightSliders", "Include Light Sliders", "IncLightSliders", BindingMode.TwoWay,
                "Check this checkbox if you want to add controls for added scene lights. Intensity slider will be added to the frontend."));
            menuOptions.Children.Add(CreateCheckBox(names, "incExposureSlider", "Include Exposure Slider", "IncExposureSlider", BindingMode.TwoWay,
                "Check this checkbox if you want to add exposure slider to the frontend."));
            menuOptions.Children.Add(CreateCheckBox(names, "incMappingSetup", "Include Texture Setup", "IncMappingSetup", BindingMode.Default,
                "Check this checkbox if you want to add texture UV setup for your images."));
            menuOptions.Children.Add(CreateCheckBox(names, "incMatSetup", "Include Material Setup", "IncMatSetup", BindingMode.TwoWay,
                "Check this checkbox if you want to add material settings for 3d object when loading your textures."));
            menuOptions.Children.Add(CreateCheckBox(names, "addAnimations", "Include Animations", "AddAnimations", BindingMode.TwoWay,
                "Check this checkbox if you want to add animation controls for loaded 3d object."));
            menuOptions.Children.Add(CreateCheckBox(names, "incCameraPoints", "Include Camera Views", "IncCameraPoints", BindingMode.TwoWay,
                "Check this checkbox if you want to add camera view buttons to the frontend."));
            menuOptions.Children.Add(CreateCheckBox(names, "incSceneCameras", "Include Cameras", "IncSceneCameras", BindingMode.Default,
                "Check this checkbox if you want to add camera controls for loaded 3d object."));

            settingsPanel.Children.Add(CreateText("Include Helpers and Statistics", "accent"));

            var helperOptions = new UniformGrid { Columns = 3 };
            settingsPanel.Children.Add(helperOptions);
            helperOptions.Children.Add(CreateCheckBox(names, "addLightHelper", "Light Helpers", "AddLightHelper", BindingMode.Default,
                "Add light helper to visualize light position in 3d scene."));
            helperOptions.Children.Add(CreateCheckBox(names, "addObjectHelper", "Object Helper", "AddObjectHelper", BindingMode.Default,
                "Add object helper (Bounding Box) to 3d scene."));
            helperOptions.Children.Add(CreateCheckBox(names, "addAxisHelper", "Axis Helper", "AddAxisHelper", BindingMode.Default,
                "Add axis helper to visualize axis of the 3d scene. X axis - Red Y axis - Green Z axis - Blue"));
            helperOptions.Children.Add(CreateCheckBox(names, "addCameraHelper", "Camera Helper", "AddCameraHelper", BindingMode.Default,
                "Add Camera helper to 3d scene."));
            helperOptions.Children.Add(CreateCheckBox(names, "addGrid", "Add Grid", "AddGrid", BindingMode.Default,
                "Add grid to your 3d scene at zero x, y and z position."));
            helperOptions.Children.Add(CreateCheckBox(names, "arrowHelperRayCast", "Arrow Helper", "ArrowHelperRayCast", BindingMode.Default,
                "Add arrow helper to visualize raycaster. You will see arrow helper when moving mouse over imported 3d model. Raycasting feature is used, among other things, for mouse picking objects in the 3d scene."));
            helperOptions.Children.Add(CreateCheckBox(names, "addStats", "Add Statistics", "AddStats", BindingMode.Default,
                "Add FPS statistics to upper left corner in the HTML Frontend."));

            settingsPanel.Children.Add(CreateText("Helpers Setup", "accent"));

            var helperSetup = new UniformGrid { Columns = 2 };
            settingsPanel.Children.Add(helperSetup);

            var sizesPanel = new StackPanel();
            sizesPanel.Classes.Add("withSpacing");
            helperSetup.Children.Add(sizesPanel);

            var nullProtector = FindConverter("NullProtector");

            sizesPanel.Children.Add(CreateText("Light Helper Size"));
            sizesPanel.Children.Add(CreateNumericUpDown(names, "lightHelperSize", "LightHelperSize", 0.1m, "0.00", nullProtector,
                "Size of light helper."));
            sizesPanel.Children.Add(CreateText("Arrow Helper Size"));
            sizesPanel.Children.Add(CreateNumericUpDown(names, "arrowHelperSize", "ArrowHelperSize", 0.1m, "0.00", nullProtector,
                "Size of arrow helper."));
            sizesPanel.Children.Add(CreateText("Grid Size"));
            sizesPanel.Children.Add(CreateNumericUpDown(names, "gridSize", "GridSize", 1m, "0.", nullProtector,
                "Set size of the grid."));
            sizesPanel.Children.Add(CreateText("Grid Divisions"));
            sizesPanel.Children.Add(CreateNumericUpDown(names, "gridDivisions", "GridDivisions", 1m, "0.", nullProtector,
                "Set divisions of grid. Value of 10 will add 10 vertical and 10 horizontal lines."));

            var colorBorder = new Border { VerticalAlignment = VerticalAlignment.Center };
            colorBorder.Classes.Add("gb");
            helperSetup.Children.Add(colorBorder);

            var colorPanel = new StackPanel();
            colorPanel.Classes.Add("withSpacing");
            colorBorder.Child = colorPanel;

            colorPanel.Children.Add(CreateText("Object, Grid, Arrow Helper Color"));

            var setHelpersColor = Named(names, "setHelpersColor", new ColorPicker { HorizontalAlignment = HorizontalAlignment.Center });
            colorPanel.Children.Add(setHelpersColor);
            setHelpersColor.Bind(ColorView.ColorProperty, SettingsBinding("SetHelpersColor"));
            WithToolTip(setHelpersColor,
                "Set color of object, grid and arrow helpers. Light helpers get color from light. Axis and camera helpers have predefined colors.");

            settingsPanel.Children.Add(CreateText("Include HTML Elements", "accent"));

            var htmlOptions = new UniformGrid { Columns = 2 };
            settingsPanel.Children.Add(htmlOptions);
            htmlOptions.Children.Add(CreateCheckBox(names, "addRemoveAllHtml", "Include Main Menu", "AddRemoveAllHtml", BindingMode.Default,
                "This checkbox will show or hide main menu element on the frontend."));
            htmlOptions.Children.Add(CreateCheckBox(names, "incLogo", "Add Logo", "IncLogo", BindingMode.Default,
                "Add your logo to the frontend. You can choose your image on HTML setup page."));
            htmlOptions.Children.Add(CreateCheckBox(names, "incFullScreenButton", "Add Full Screen Button", "IncFullScreenButton", BindingMode.Default,
                "Add full screen button to the frontend."));
            htmlOptions.Children.Add(CreateCheckBox(names, "incFavicon", "Add Favicon", "IncFavicon", BindingMode.Default,
                "Add your favorite icon to the frontend. You can choose your image on HTML setup page."));
            htmlOptions.Children.Add(CreateCheckBox(names, "incCopyright", "Add Copyright Info", "IncCopyright", BindingMode.Default,
                "Add copyright text to the frontend of your document."));
            htmlOptions.Children.Add(CreateCheckBox(names, "incSceneExort", "Add Export Scene Button", "IncSceneExport", BindingMode.Default,
                "Add export scene button to your HTML page. Export your current scene as GLTF or GLB file. Exporter export ALL visible elements from scene, including grid, arrows and all helpers ..."));
            htmlOptions.Children.Add(CreateCheckBox(names, "incLoader", "Add Loader", "IncLoader", BindingMode.Default,
                "Add loading progress bar on the frontend. You can set your custom loader on HTML setup page."));
            htmlOptions.Children.Add(CreateCheckBox(names, "incHelp", "Add Help For Controls", "IncHelp", BindingMode.Default,
                "Add short help for navigation and movement through your scene."));

            var updateProjSettings = CreateButton(names, "updateProjSettings", "Update Settings", "UpdateProjectSettingsCommand", null);
            root.Children.Add(updateProjSettings);
            Grid.SetRow(updateProjSettings, 3);
            updateProjSettings.Classes.Add("mainButton");
            updateProjSettings.HorizontalAlignment = HorizontalAlignment.Right;

            NameScope.SetNameScope(this, names);
            names.Complete();
        }

        /// <summary>
        /// Sets Name and also registers the element in the scope, so lookups by name find it once
        /// the scope is attached. Returns the element so calls can be chained.
        /// </summary>
        private static T Named<T>(NameScope names, string name, T element) where T : StyledElement
        {
            element.Name = name;
            names.Register(name, element);
            return element;
        }

        private T WithToolTip<T>(T control, object tip) where T : Control
        {
            // Direct plus Bubble lets tooltip-opening events from the control itself and from its
            // children reach OnToolTipOpening.
            control.AddHandler(ToolTip.ToolTipOpeningEvent, OnToolTipOpening, RoutingStrategies.Direct | RoutingStrategies.Bubble);
            ToolTip.SetTip(control, tip);
            return control;
        }

        private static Binding SettingsBinding(string property, BindingMode mode = BindingMode.Default)
        {
            // For example, ("GridSize", TwoWay) gives the path "CurrentProjConfig.GridSize" in
            // two-way mode.
            return new Binding(SettingsPath + property) { Mode = mode };
        }

        private IValueConverter? FindConverter(string key)
        {
            object? value;
            // Searches from this control first and falls back to the application's resources.
            // Returns null when the key is missing or is not a converter, and a null converter
            // leaves the binding unconverted.
            if (!this.TryFindResource(key, out value))
            {
                Application.Current?.TryFindResource(key, out value);
            }
            return value as IValueConverter;
        }

        private static TextBlock CreateText(string text, string? styleClass = null)
        {
            var textBlock = new TextBlock { Text = text };
            if (styleClass != null)
            {
                textBlock.Classes.Add(styleClass);
            }
            return textBlock;
        }

        private static TextBlock CreateTipText(params string[] lines)
        {
            var textBlock = new TextBlock();
            // Puts a LineBreak between each pair of runs, so three lines give three runs and two
            // breaks. An empty array gives an empty block.
            for (int i = 0; i < lines.Length; i++)
            {
                if (i > 0)
                {
                    textBlock.Inlines!.Add(new LineBreak());
                }
                textBlock.Inlines!.Add(new Run(lines[i]));
            }
            return textBlock;
        }

        private static StackPanel CreateButtonRow()
        {
            var row = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Margin = new Thickness(0, 0, 0, 8)
            };
            // Column 1 places the row to the right of the stretching text box in a "*,Auto" grid.
            Grid.SetColumn(row, 1);
            row.Classes.Add("withSpacing");
            return row;
        }

        private Button CreateButton(NameScope names, string name, string content, string command, string? tip)
        {
            var button = Named(names, name, new Button { Content = content });
            button.Bind(Button.CommandProperty, new Binding(command));
            // A null tip leaves the button with no tooltip and no opening handler.
            if (tip != null)
            {
                WithToolTip(button, tip);
            }
            return button;
        }

        private CheckBox CreateCheckBox(NameScope names, string name, string content, string property, BindingMode mode, string tip)
        {
            var checkBox = Named(names, name, new CheckBox { Content = content });
            checkBox.Bind(ToggleButton.IsCheckedProperty, SettingsBinding(property, mode));
            return WithToolTip(checkBox, tip);
        }

        private NumericUpDown CreateNumericUpDown(NameScope names, string name, string property, decimal increment, string format, IValueConverter? converter, string tip)
        {
            var numeric = Named(names, name, new NumericUpDown());
            var binding = SettingsBinding(property, BindingMode.TwoWay);
            binding.Converter = converter;
            numeric.Bind(NumericUpDown.ValueProperty, binding);
            numeric.Increment = increment;
            // "0.00" shows two decimals, and "0." shows whole numbers. The value is kept within 0
            // to 100000.
            numeric.FormatString = format;
            numeric.Minimum = 0m;
            numeric.Maximum = 100000m;
            return WithToolTip(numeric, tip);
        }
    }
}
