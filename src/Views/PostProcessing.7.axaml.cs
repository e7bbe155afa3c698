using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;

namespace AldeZa.Views;

public partial class PostProcessing : Window
{
    public PostProcessing()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Builds the anti-aliasing group in code. Every control binds to a path under
    /// ViewModel.PostProcess, so the window's DataContext must expose that path or the bindings
    /// resolve to nothing.
    /// </summary>
    private Border BuildAntiAliasingGroup()
    {
        var antiAliasingGroup = new Border
        {
            Name = "antiAliasingGroup",
            Margin = new Thickness(5, 5, 5, 5)
        };
        antiAliasingGroup.Classes.Add("gb");

        var panel = new StackPanel();
        panel.Classes.Add("withSpacing");
        antiAliasingGroup.Child = panel;

        var header = new TextBlock { Text = "Anti-Aliasing" };
        header.Classes.Add("h1");
        panel.Children.Add(header);

        var useAA = new CheckBox
        {
            Name = "useAA",
            Content = "Use Anti-Aliasing"
        };
        useAA.Bind(ToggleButton.IsCheckedProperty, new Binding("ViewModel.PostProcess.UseAA"));
        AttachToolTip(useAA, "Smooths jagged edges on geometry by blending pixels. Improves visual clarity without affecting lighting.");
        panel.Children.Add(useAA);

        panel.Children.Add(new TextBlock { Text = "Select Ambient Occlusion Filter" });

        var aaCombo = new ComboBox
        {
            Name = "aaCombo",
            HorizontalAlignment = HorizontalAlignment.Stretch
        };
        // Index 0 is the "Please Select" placeholder, so AAIndex 1 to 4 map to FXAA, SMAA, TAA and
        // SSAA in the order the items are added below. Reordering the items changes what each
        // index means.
        aaCombo.Bind(SelectingItemsControl.SelectedIndexProperty, new Binding("ViewModel.PostProcess.AAIndex"));
        AttachToolTip(aaCombo, "- FXAA (Fast Approximate Anti-Aliasing) A lightweight shader-based method that softens edges quickly. It’s fast but can slightly blur fine details. - SMAA (Subpixel Morphological Anti-Aliasing) A more advanced technique that detects edges and applies targeted smoothing. Sharper than FXAA and great for UI-heavy scenes. - TAA (Temporal Anti-Aliasing) Blends samples across frames to smooth motion and edges. Produces clean results but may cause ghosting or blur if not tuned. Works best when the camera is static or moving slowly — otherwise ghosting may occur. - SSAA (Supersample Anti-Aliasing) Renders the scene at a higher resolution and downsamples it. Delivers crisp results but is computationally expensive.");
        AddItems(aaCombo,
            "Please Select",
            "FXAA - Fast Approximate Anti-Aliasing",
            "SMAA - Subpixel Morphological Anti-Aliasing",
            "TAA - Temporal Anti-Aliasing",
            "SSAA - Supersample Anti-Aliasing");
        panel.Children.Add(aaCombo);

        // The label's text comes from the settings, but the label itself stays visible even when
        // ShowSSAAOptions hides the level combo.
        var aaSSLabel = new TextBlock { Name = "aaSSLabel" };
        aaSSLabel.Bind(TextBlock.TextProperty, new Binding("ViewModel.PostProcess.SSAALabel"));
        aaSSLabel.IsVisible = true;
        panel.Children.Add(aaSSLabel);

        var aaSSCombo = new ComboBox
        {
            Name = "aaSSCombo",
            HorizontalAlignment = HorizontalAlignment.Stretch
        };
        // SSAAIndex is also offset by the placeholder: index 1 is Level 0 (1 sample) and index 6
        // is Level 5 (32 samples). The sample count doubles at each level.
        aaSSCombo.Bind(SelectingItemsControl.SelectedIndexProperty, new Binding("ViewModel.PostProcess.SSAAIndex"));
        aaSSCombo.Bind(Visual.IsVisibleProperty, new Binding("ViewModel.PostProcess.ShowSSAAOptions"));
        AttachToolTip(aaSSCombo, "Level 0 means no supersampling (fastest, lowest quality), while level 5 renders at much higher resolution (best edge smoothness, highest GPU cost). Extreme clarity, but almost unusable in real-time. Best option use something in between.");
        AddItems(aaSSCombo,
            "Please Select",
            "Level 0:  1 Sample",
            "Level 1:  2 Samples",
            "Level 2:  4 Samples",
            "Level 3:  8 Samples",
            "Level 4: 16 Samples",
            "Level 5: 32 Samples");
        panel.Children.Add(aaSSCombo);

        var clearColorLabel = new TextBlock();
        // The clear colour label and picker share the ShowSSAAOptions flag with the level combo,
        // so all three show and hide together.
        clearColorLabel.Bind(Visual.IsVisibleProperty, new Binding("ViewModel.PostProcess.ShowSSAAOptions"));
        clearColorLabel.Text = "Clear Color";
        panel.Children.Add(clearColorLabel);

        var clearColorPicker = new ColorPicker();
        clearColorPicker.Bind(Visual.IsVisibleProperty, new Binding("ViewModel.PostProcess.ShowSSAAOptions"));
        clearColorPicker.Bind(ColorView.ColorProperty, new Binding("ViewModel.PostProcess.ClearColor"));
        AttachToolTip(clearColorPicker, "Change buffer clear color.");
        panel.Children.Add(clearColorPicker);

        return antiAliasingGroup;
    }

    /// <summary>
    /// Registers the handler before setting the tip. Direct and Bubble together let
    /// OnToolTipOpening see the opening event raised on this control and any that bubble up from
    /// its children.
    /// </summary>
    private void AttachToolTip(Control control, string tip)
    {
        control.AddHandler(ToolTip.ToolTipOpeningEvent, OnToolTipOpening, RoutingStrategies.Direct | RoutingStrategies.Bubble);
        ToolTip.SetTip(control, tip);
    }

    /// <summary>
    /// Wraps each string in a ComboBoxItem and appends it in order, so an item's position is its
    /// bound index.
    /// </summary>
    private static void AddItems(ComboBox combo, params string[] items)
    {
        foreach (var item in items)
        {
            combo.Items.Add(new ComboBoxItem { Content = item });
        }
    }
}
