/*
 * Builds the light editor window in code rather than markup. Each light type gets a bordered group
 * bound to its own sub-object of the data context (SpotLight, PointLight and so on). That group is
 * visible only while SelectedLight, passed through the EqualityConverter with the type's display
 * name, matches. Position, target, spot map and action controls bind straight to the window's data
 * context. Named controls are registered in a local NameScope, which is attached to the window and
 * completed only after every control is built.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Avalonia.Platform;

namespace AldeZa.Views;

public partial class LightsControl : Window
{
    /// <summary>
    /// Filled by InitializeComponent and registered under matching names, so the scope and the
    /// fields refer to the same instances.
    /// </summary>
    internal Border spotGroup;
    internal ColorPicker spotColor;
    internal NumericUpDown spotIntensity;
    internal CheckBox spotCastShadow;
    internal NumericUpDown spotDistance;
    internal NumericUpDown spotAngle;
    internal NumericUpDown spotPenumbra;
    internal NumericUpDown spotDecay;
    internal Border hemiGroup;
    internal ColorPicker hemiSkyColor;
    internal ColorPicker hemiGroundColor;
    internal NumericUpDown hemiIntensity;
    internal Border directionalGroup;
    internal ColorPicker directColor;
    internal NumericUpDown directIntensity;
    internal CheckBox directCastShadow;
    internal Border pointGroup;
    internal ColorPicker pointColor;
    internal NumericUpDown pointIntensity;
    internal CheckBox pointCastShadow;
    internal NumericUpDown pointDistance;
    internal NumericUpDown pointDecay;
    internal Border ambGroup;
    internal ColorPicker ambientColor;
    internal NumericUpDown ambientIntensity;
    internal Border rectGroup;
    internal ColorPicker rectColor;
    internal NumericUpDown rectIntensity;
    internal NumericUpDown rectWidth;
    internal NumericUpDown rectHeight;
    internal Border spotMapGroup;
    internal Button removeSpotMapImg;
    internal Image spotImgPath;
    internal Button writeLightPosition;
    internal Button addGizmoControl;

    /// <summary>
    /// Both converters come from resources; if a lookup fails, the "as" cast gives null and those
    /// bindings run without a converter.
    /// </summary>
    private void InitializeComponent()
    {
        var nameScope = new NameScope();
        var equalityConverter = this.FindResource("EqualityConverter") as IValueConverter;
        var nullProtector = this.FindResource("NullProtector") as IValueConverter;

        Width = 500;
        Height = 720;
        TransparencyLevelHint = new[] { OperatingSystem.IsLinux() ? WindowTransparencyLevel.None : WindowTransparencyLevel.Mica };
        Background = new ImmutableSolidColorBrush(OperatingSystem.IsLinux() ? 0xFFFFFFFFu : 0x00FFFFFFu);
        CanMaximize = false;
        CanMinimize = false;
        CanResize = false;
        Topmost = true;
        ZIndex = 1;
        Icon = new WindowIcon(AssetLoader.Open(new Uri("avares://AldeZa/Assets/Images/AldeZa.ico")));
        WindowStartupLocation = WindowStartupLocation.CenterOwner;
        this.Bind(TitleProperty, new Binding("Title"));

        // Spot light
        spotColor = WithTip(Register(nameScope, "spotColor", CreateColorPicker("SpotColor")), "Light color. Click to edit.");
        spotIntensity = WithTip(Register(nameScope, "spotIntensity", CreateNumber("SpotIntensity", nullProtector, 0.1m, 0m, 100000m)),
            "Light strength/intensity. Measured in candela (cd).");
        spotCastShadow = WithTip(Register(nameScope, "spotCastShadow", CreateCheckBox("SpotCastShadow", "Cast Shadows")),
            "If this box is checked, light will cast shadows. Render Shadows in Scene Setup also must to be checked.");
        spotDistance = WithTip(Register(nameScope, "spotDistance", CreateNumber("SpotDistance", nullProtector, 0.1m, 0m, 10000m)),
            "Distance from the light source where the intensity is 0. When this is set to 0, then the light never stops. Light will attenuate linearly from maximum intensity at the light's position down to zero at this distance from the light.");
        spotAngle = WithTip(Register(nameScope, "spotAngle", CreateNumber("SpotAngle", nullProtector, 0.01m, 0m, 1.57m)),
            "Maximum cone of the spotlight beam, from its direction. Limit for this value is Math.Pi/2.");
        spotPenumbra = WithTip(Register(nameScope, "spotPenumbra", CreateNumber("SpotPenumbra", nullProtector, 0.01m, 0m, 1m)),
            "Percent of the spotlight cone that is attenuated due to penumbra. Takes values between 0 and 1. The default is 0.");
        spotDecay = WithTip(Register(nameScope, "spotDecay", CreateNumber("SpotDecay", nullProtector, 0.1m, 0m, 100m)),
            "Reduce intensity of light over the distance. If Render Physically Correct Lights (Scene Setup/WebGL) is checked, Light Decay value set to 2 leads to physically realistic light falloff. The default is 2.");

        var spotSettings = new WrapPanel { ItemSpacing = 10 };
        spotSettings.Children.AddRange(new Control[] { Label("Light Color"), spotColor, Label("Light Intensity"), spotIntensity, spotCastShadow });

        var spotRanges = new UniformGrid { Columns = 2 };
        spotRanges.Children.AddRange(new Control[]
        {
            Label("Light Distance"), Label("Light Angle"), spotDistance, spotAngle,
            Label("Light Penumbra"), Label("Light Decay"), spotPenumbra, spotDecay
        });

        var spotBody = new StackPanel { Orientation = Orientation.Vertical, Spacing = 10 };
        spotBody.Children.AddRange(new Control[] { spotSettings, spotRanges });

        var spotPanel = new StackPanel();
        spotPanel.Bind(DataContextProperty, new Binding("SpotLight"));
        spotPanel.Children.AddRange(new Control[] { Heading("Spot Light"), spotBody });

        spotGroup = Register(nameScope, "spotGroup", CreateGroup(0, LightTypeIs("Spot Light", equalityConverter), spotPanel));

        // Hemisphere light
        hemiSkyColor = WithTip(Register(nameScope, "hemiSkyColor", CreateColorPicker("HemiSkyColor")), "Light sky color. Click to edit.");
        hemiGroundColor = WithTip(Register(nameScope, "hemiGroundColor", CreateColorPicker("HemiGroundColor")), "Light ground color. Click to edit.");
        hemiIntensity = WithTip(Register(nameScope, "hemiIntensity", CreateNumber("HemiIntensity", nullProtector, 0.1m, 0m, 100000m)),
            "Light strength/intensity.");

        var hemiColors = new WrapPanel { ItemSpacing = 10 };
        hemiColors.Children.AddRange(new Control[] { Label("Sky Color"), hemiSkyColor, Label("Ground Color"), hemiGroundColor });

        var hemiPanel = new StackPanel { Spacing = 8 };
        hemiPanel.Bind(DataContextProperty, new Binding("HemisphereLight"));
        hemiPanel.Children.AddRange(new Control[] { Heading("Hemisphere Light"), hemiColors, Label("Light Intensity"), hemiIntensity });

        hemiGroup = Register(nameScope, "hemiGroup", CreateGroup(1, LightTypeIs("Hemisphere Light", equalityConverter), hemiPanel));

        // Directional light
        directColor = WithTip(Register(nameScope, "directColor", CreateColorPicker("DirectColor")), "Light color. Click to edit.");
        directIntensity = WithTip(Register(nameScope, "directIntensity", CreateNumber("DirectIntensity", nullProtector, 0.1m, 0m, 100000m)),
            "Light strength/intensity.");
        directCastShadow = WithTip(Register(nameScope, "directCastShadow", CreateCheckBox("DirectCastShadow", "Cast Shadows")),
            "If this box is checked, light will cast shadows.");

        var directSettings = new WrapPanel { ItemSpacing = 10 };
        directSettings.Children.AddRange(new Control[] { Label("Light Color"), directColor, Label("Light Intensity"), directIntensity });

        var directPanel = new StackPanel { Spacing = 8 };
        directPanel.Bind(DataContextProperty, new Binding("DirectionalLight"));
        directPanel.Children.AddRange(new Control[] { Heading("Directional Light"), directSettings, directCastShadow });

        directionalGroup = Register(nameScope, "directionalGroup", CreateGroup(2, LightTypeIs("Directional Light", equalityConverter), directPanel));

        // Point light
        pointColor = WithTip(Register(nameScope, "pointColor", CreateColorPicker("PointColor")), "Light color. Click to edit.");
        pointIntensity = WithTip(Register(nameScope, "pointIntensity", CreateNumber("PointIntensity", nullProtector, 0.1m, 0m, 100000m)),
            "Light strength/intensity. Measured in candela (cd).");
        pointCastShadow = WithTip(Register(nameScope, "pointCastShadow", CreateCheckBox("PointCastShadow", "Cast Shadows")),
            "If this box is checked, light will cast shadows.");
        pointDistance = WithTip(Register(nameScope, "pointDistance", CreateNumber("PointDistance", nullProtector, 0.1m, 0m, 100m)),
            "Distance from the light source where the intensity is 0. When this is set to 0, then the light never stops.");
        pointDecay = WithTip(Register(nameScope, "pointDecay", CreateNumber("PointDecay", nullProtector, 0.1m, 0m, 100m)),
            "Reduce intensity of light over the distance. Default is 1. For physically correct lighting, set this to 2.");

        var pointSettings = new WrapPanel { ItemSpacing = 10 };
        pointSettings.Children.AddRange(new Control[] { Label("Light Color"), pointColor, Label("Light Intensity"), pointIntensity });

        var pointRanges = new UniformGrid { Rows = 2 };
        pointRanges.Children.AddRange(new Control[] { Label("Light Distance"), Label("Light Decay"), pointDistance, pointDecay });

        var pointPanel = new StackPanel { Spacing = 8 };
        pointPanel.Bind(DataContextProperty, new Binding("PointLight"));
        pointPanel.Children.AddRange(new Control[] { Heading("Point Light"), pointSettings, pointCastShadow, pointRanges });

        pointGroup = Register(nameScope, "pointGroup", CreateGroup(3, LightTypeIs("Point Light", equalityConverter), pointPanel));

        // Ambient light
        ambientColor = WithTip(Register(nameScope, "ambientColor", CreateColorPicker("AmbientColor")), "Light color. Click to edit.");
        ambientIntensity = WithTip(Register(nameScope, "ambientIntensity", CreateNumber("AmbientIntensity", nullProtector, 0.1m, 0m, 100m)),
            "Light strength/intensity.");

        var ambientSettings = new WrapPanel { ItemSpacing = 10 };
        ambientSettings.Children.AddRange(new Control[] { Label("Light Color"), ambientColor, Label("Light Intensity"), ambientIntensity });

        var ambientPanel = new StackPanel();
        ambientPanel.Bind(DataContextProperty, new Binding("AmbientLight"));
        ambientPanel.Children.AddRange(new Control[] { Heading("Ambient Light"), ambientSettings });

        ambGroup = Register(nameScope, "ambGroup", CreateGroup(4, LightTypeIs("Ambient Light", equalityConverter), ambientPanel));

        // Rectangular area light
        rectColor = WithTip(Register(nameScope, "rectColor", CreateColorPicker("RectColor")), "Light color. Click to edit.");
        rectIntensity = WithTip(Register(nameScope, "rectIntensity", CreateNumber("RectIntensity", nullProtector, 0.1m, 0m, 100000m)),
            "Light strength/intensity. Measured in nits (cd/m^2)");
        rectWidth = WithTip(Register(nameScope, "rectWidth", CreateNumber("RectWidth", nullProtector, 0.1m, 0m, 100000m)),
            "Width of light plane.");
        rectHeight = WithTip(Register(nameScope, "rectHeight", CreateNumber("RectHeight", nullProtector, 0.1m, 0m, 100000m)),
            "Height of light plane.");

        var rectSettings = new WrapPanel { ItemSpacing = 10 };
        rectSettings.Children.AddRange(new Control[] { Label("Light Color"), rectColor, Label("Light Intensity"), rectIntensity });

        var rectSize = new UniformGrid { Columns = 2 };
        rectSize.Children.AddRange(new Control[] { Label("Light Width"), Label("Light Height"), rectWidth, rectHeight });

        var rectPanel = new StackPanel();
        rectPanel.Bind(DataContextProperty, new Binding("RectangularLight"));
        rectPanel.Children.AddRange(new Control[] { Heading("Rectangular Area Light"), rectSettings, rectSize });

        rectGroup = Register(nameScope, "rectGroup", CreateGroup(5, LightTypeIs("Rectangular Light", equalityConverter), rectPanel));

        // Light and target position
        var positionPanel = new StackPanel { Spacing = 4 };
        positionPanel.Children.AddRange(new Control[]
        {
            Heading("Light Position"),
            Label("Position X"), CreateNumber("CurrentLight.Position.X", nullProtector, 0.1m),
            Label("Position Y"), CreateNumber("CurrentLight.Position.Y", nullProtector, 0.1m),
            Label("Position Z"), CreateNumber("CurrentLight.Position.Z", nullProtector, 0.1m)
        });
        var positionBorder = CreateGroup(6, new Binding("ShowPosition"), positionPanel);

        var targetPanel = new StackPanel { Spacing = 4 };
        targetPanel.Children.AddRange(new Control[]
        {
            Heading("Light Target Position"),
            Label("Target X"), CreateNumber("CurrentLightTarget.Target.X", nullProtector, 0.1m),
            Label("Target Y"), CreateNumber("CurrentLightTarget.Target.Y", nullProtector, 0.1m),
            Label("Target Z"), CreateNumber("CurrentLightTarget.Target.Z", nullProtector, 0.1m),
            CreateCheckBox("CurrentLightTarget.Target.LookAt", "Add Light Target")
        });
        var targetBorder = CreateGroup(null, new Binding("ShowTarget"), targetPanel);

        var positionColumns = new UniformGrid { Columns = 2 };
        positionColumns.Children.AddRange(new Control[] { positionBorder, targetBorder });

        var positionOuter = new StackPanel();
        positionOuter.Children.AddRange(new Control[] { Heading("Light Position"), positionColumns });

        var positionGroup = CreateGroup(6, new Binding("ShowPosition"), positionOuter);

        // Spot light map
        var loadButton = new Button { Content = "Load Light Image" };
        loadButton.Bind(Button.CommandProperty, new Binding("LoadSpotMapImgCommand"));

        removeSpotMapImg = Register(nameScope, "removeSpotMapImg", new Button { Content = "Remove" });
        removeSpotMapImg.Bind(Button.CommandProperty, new Binding("RemoveSpotMapImgCommand"));

        var mapFileName = new TextBlock { TextWrapping = TextWrapping.Wrap };
        mapFileName.Bind(DataContextProperty, new Binding("SpotLight"));
        mapFileName.Bind(TextBlock.TextProperty, new Binding("SpotImgPath.Path") { Mode = BindingMode.TwoWay });

        var mapButtons = new WrapPanel { ItemSpacing = 5 };
        mapButtons.Children.AddRange(new Control[] { loadButton, removeSpotMapImg, mapFileName });

        spotImgPath = Register(nameScope, "spotImgPath", new Image
        {
            HorizontalAlignment = HorizontalAlignment.Stretch,
            Stretch = Stretch.Uniform,
            Width = 200,
            Height = 150
        });
        spotImgPath.Bind(Image.SourceProperty, new Binding("SpotMapImg") { Mode = BindingMode.TwoWay });

        var imageBackground = new Grid { Height = 150, Margin = new Thickness(0), HorizontalAlignment = HorizontalAlignment.Stretch };
        imageBackground.Classes.Add("imgBckg");
        imageBackground.Children.Add(spotImgPath);

        var mapColumns = new UniformGrid { Columns = 2, Margin = new Thickness(0, 10, 0, 0) };
        mapColumns.Children.AddRange(new Control[] { mapButtons, imageBackground });

        var mapPanel = new StackPanel();
        mapPanel.Children.AddRange(new Control[] { Heading("Light map"), mapColumns });

        spotMapGroup = Register(nameScope, "spotMapGroup", new Border { Child = mapPanel });
        spotMapGroup.Classes.Add("gb");

        var spotMapExpander = new Expander
        {
            VerticalAlignment = VerticalAlignment.Top,
            HorizontalAlignment = HorizontalAlignment.Stretch,
            Margin = new Thickness(0, 5, 0, 20),
            Header = "Spot Light Map",
            Content = spotMapGroup
        };
        spotMapExpander.Classes.Add("ggExpander");
        Grid.SetRow(spotMapExpander, 7);
        spotMapExpander.Bind(IsVisibleProperty, LightTypeIs("Spot Light", equalityConverter));

        var content = new Grid
        {
            Margin = new Thickness(10),
            RowDefinitions = new RowDefinitions("Auto,Auto,Auto,Auto,Auto,Auto,Auto,Auto,40"),
            ColumnDefinitions = new ColumnDefinitions("*")
        };
        content.Children.AddRange(new Control[]
        {
            spotGroup, hemiGroup, directionalGroup, pointGroup, ambGroup, rectGroup, positionGroup, spotMapExpander
        });

        var scroll = new ScrollViewer { HorizontalContentAlignment = HorizontalAlignment.Left, Content = content };
        Grid.SetColumn(scroll, 0);
        Grid.SetRow(scroll, 0);

        // Action buttons
        writeLightPosition = WithTip(Register(nameScope, "writeLightPosition", CreateButton("Write Data", "LightDataFromBrowserCommand", "outlineBtn")),
            "Once you've finished fine-tuning the light, click 'Write Data' to add the positions to the Light Control Form. To make your changes visible in the preview browser, you also need to click the 'Add/Update Lights' button. ");
        writeLightPosition.Bind(IsVisibleProperty, new Binding("ShowLightManipulateButtons"));

        addGizmoControl = WithTip(Register(nameScope, "addGizmoControl", CreateButton("Manipulate in browser", "AddGizmoControlCommand", "outlineBtn")),
            "Manipulate this light in the browser. If the light has a target, you can manipulate the target as well. Once you've finished fine-tuning the light, click 'Write Data' to add the positions to the Light Control Form.");
        addGizmoControl.Bind(IsVisibleProperty, new Binding("ShowLightManipulateButtons"));

        var cancelButton = WithTip(CreateButton("Cancel", "CancelCommand", "outlineBtn"), "Cancel operation.");
        var storeButton = WithTip(CreateButton("Store Light", "SaveLightCommand", "primaryBtn"), "Store light values.");

        var actions = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            HorizontalAlignment = HorizontalAlignment.Right,
            Spacing = 5,
            Margin = new Thickness(16, 0, 16, 0)
        };
        Grid.SetRow(actions, 1);
        Grid.SetColumn(actions, 0);
        actions.Children.AddRange(new Control[] { writeLightPosition, addGizmoControl, cancelButton, storeButton });

        var root = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*"),
            RowDefinitions = new RowDefinitions("*,50")
        };
        root.Children.AddRange(new Control[] { scroll, actions });
        Content = root;

        NameScope.SetNameScope(this, nameScope);
        nameScope.Complete();
    }

    /// <summary>
    /// Sets Name and registers the control under that same string, so a lookup by name in the
    /// window's scope returns this instance.
    /// </summary>
    private static T Register<T>(INameScope scope, string name, T control) where T : Control
    {
        control.Name = name;
        scope.Register(name, control);
        return control;
    }

    /// <summary>
    /// The tooltip opening event goes to OnToolTipOpening from both the control itself (Direct) and
    /// its descendants (Bubble).
    /// </summary>
    private T WithTip<T>(T control, string tip) where T : Control
    {
        control.AddHandler(ToolTip.ToolTipOpeningEvent, OnToolTipOpening, RoutingStrategies.Direct | RoutingStrategies.Bubble);
        ToolTip.SetTip(control, tip);
        return control;
    }

    /// <summary>
    /// For example, LightTypeIs("Point Light", ...) passes "Point Light" as the parameter, so the
    /// bound value is the converter's verdict on SelectedLight against that name.
    /// </summary>
    private static Binding LightTypeIs(string lightType, IValueConverter? converter) =>
        new Binding("SelectedLight") { Converter = converter, ConverterParameter = lightType };

    /// <summary>
    /// A null row leaves Grid.Row unset, which suits groups placed inside a UniformGrid rather than
    /// the main content grid.
    /// </summary>
    private static Border CreateGroup(int? row, IBinding isVisible, Control child)
    {
        var border = new Border { Child = child };
        border.Classes.Add("gb");
        if (row.HasValue)
            Grid.SetRow(border, row.Value);
        border.Bind(IsVisibleProperty, isVisible);
        return border;
    }

    private static TextBlock Label(string text) => new TextBlock { Text = text };

    private static TextBlock Heading(string text)
    {
        var heading = Label(text);
        heading.Classes.Add("h1");
        return heading;
    }

    private static ColorPicker CreateColorPicker(string path)
    {
        var picker = new ColorPicker();
        picker.Bind(ColorView.ColorProperty, new Binding(path) { Mode = BindingMode.TwoWay });
        return picker;
    }

    /// <summary>
    /// Minimum and Maximum change only when supplied, so the position and target fields keep
    /// NumericUpDown's own limits.
    /// </summary>
    private static NumericUpDown CreateNumber(string path, IValueConverter? converter, decimal increment, decimal? minimum = null, decimal? maximum = null)
    {
        var number = new NumericUpDown();
        number.Bind(NumericUpDown.ValueProperty, new Binding(path) { Mode = BindingMode.TwoWay, Converter = converter });
        number.Increment = increment;
        number.FormatString = "0.00";
        if (minimum.HasValue)
            number.Minimum = minimum.Value;
        if (maximum.HasValue)
            number.Maximum = maximum.Value;
        return number;
    }

    private static CheckBox CreateCheckBox(string path, string content)
    {
        var box = new CheckBox();
        box.Bind(ToggleButton.IsCheckedProperty, new Binding(path) { Mode = BindingMode.TwoWay });
        box.Content = content;
        return box;
    }

    /// <summary>
    /// The class name is added as a style class, so styles decide the look ("outlineBtn" or
    /// "primaryBtn").
    /// </summary>
    private static Button CreateButton(string content, string commandPath, string cssClass)
    {
        var button = new Button { Content = content };
        button.Classes.Add(cssClass);
        button.Bind(Button.CommandProperty, new Binding(commandPath));
        return button;
    }
}
