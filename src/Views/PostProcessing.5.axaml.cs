using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Interactivity;
using Avalonia.Layout;

namespace AldeZa.Views
{
    public partial class PostProcessing : Window
    {
        public PostProcessing()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Builds the ambient occlusion block in code and returns it detached, so the caller must
        /// add it to the visual tree. The Name values are set so the controls can be found by name
        /// later.
        /// </summary>
        private Control BuildAmbientOcclusionGroup()
        {
            var ambOccGroup = new Border { Name = "ambOccGroup", Margin = new Thickness(5) };
            ambOccGroup.Classes.Add("gb");

            var panel = new StackPanel();
            panel.Classes.Add("withSpacing");
            ambOccGroup.Child = panel;

            panel.Children.Add(CreateHeader("Ambient Occlusion"));

            var useAO = new CheckBox
            {
                Name = "useAO",
                HorizontalAlignment = HorizontalAlignment.Stretch,
                Content = "Use Ambient Occlusion"
            };
            // Binds without an explicit mode, so the direction is whatever IsChecked uses by
            // default.
            useAO.Bind(ToggleButton.IsCheckedProperty, new Binding("Settings.AmbientOcclusion.UseAmbientOcclusion"));
            AttachToolTip(useAO, "Simulates soft shadows in corners and creases where light is partially blocked. Adds depth and realism to the scene.");
            panel.Children.Add(useAO);

            var aoCombo = new ComboBox { Name = "aoCombo", HorizontalAlignment = HorizontalAlignment.Stretch };
            // The selected index is the value stored in the settings, so the order of the items
            // below is part of that contract: 0 is the placeholder, 1 SSAO, 2 SAO, 3 GTAO.
            // Reordering or inserting items changes what a stored index means.
            aoCombo.Bind(ComboBox.SelectedIndexProperty, new Binding("Settings.AmbientOcclusion.AmbientOcclusionIndex"));
            AttachToolTip(aoCombo, "SSAO: Real-time ambient shading based on screen-space depth, fastest but can be noisy. SAO: Higher-quality ambient occlusion with smoother gradients, heavier on performance. GTAO: Ground-truth style occlusion for soft, realistic shadows, best quality, but very slow.");
            // Index 0 stands for no method chosen.
            aoCombo.Items.Add(new ComboBoxItem { Content = "Please Select" });
            aoCombo.Items.Add(new ComboBoxItem { Content = "SSAO (Screen Space Ambient Occlusion)" });
            aoCombo.Items.Add(new ComboBoxItem { Content = "SAO (Scalable Ambient Occlusion)" });
            aoCombo.Items.Add(new ComboBoxItem { Content = "GTAO (Ground Truth Ambient Occlusion)" });
            panel.Children.Add(aoCombo);

            // GTAO settings
            var gtaoGroup = CreateGroup("GtaoGroup", "GTAO", 2, "Settings.AmbientOcclusion.IsGtao", out var gtaoPanel);
            AddNumeric(gtaoPanel, "Radius", "gtaoRadius", "Settings.AmbientOcclusion.Gtao.Radius",
                0.0001m, "0.0000", 0m, 1m, "Reduces AO intensity near geometry edges. Helps avoid over-darkening.");
            AddNumeric(gtaoPanel, "Dist. Exponent", "gtaoExponent", "Settings.AmbientOcclusion.Gtao.DistanceExponent",
                0.0001m, "0.0000", 0m, 10m, "Controls overall strength of the AO effect.");
            AddNumeric(gtaoPanel, "Tickeness", "gtaoTickeness", "Settings.AmbientOcclusion.Gtao.Thickness",
                0.0001m, "0.0000", 0.1m, 10m, "Affects sampling radius.");
            AddNumeric(gtaoPanel, "Dist. FallOff", "gtaoFallOff", "Settings.AmbientOcclusion.Gtao.DistanceFallOff",
                0.0001m, "0.0000", 0m, 1m, "Determines how far AO samples reach.");
            AddNumeric(gtaoPanel, "Scale", "gtaoScale", "Settings.AmbientOcclusion.Gtao.Scale",
                0.0001m, "0.0000", 0m, 3m, "Sets minimum resolution for AO pass.");
            // Step 1 with format "0" keeps the sample count to whole numbers between 0 and 32.
            AddNumeric(gtaoPanel, "Samples", "gtaoSamples", "Settings.AmbientOcclusion.Gtao.Samples",
                1m, "0", 0m, 32m, "Sets sample count.");
            gtaoPanel.Children.Add(CreateResetButton("resetGtao", "ResetGtaoCommand"));
            panel.Children.Add(gtaoGroup);

            // SSAO settings
            var ssaoGroup = CreateGroup("SsaoGroup", "SSAO", 3, "Settings.AmbientOcclusion.IsSsao", out var ssaoPanel);
            AddNumeric(ssaoPanel, "Radius", "ssaoRadius", "Settings.AmbientOcclusion.Ssao.Radius",
                0.01m, "0.00", 0m, 100000m, "Controls how far the SSAO samples reach.");
            AddNumeric(ssaoPanel, "Min Distance", "ssaoMinDist", "Settings.AmbientOcclusion.Ssao.MinDistance",
                0.01m, "0.0000", 0m, 100000m, "Sets the nearest depth.");
            AddNumeric(ssaoPanel, "Max Distance", "ssaoMaxDist", "Settings.AmbientOcclusion.Ssao.MaxDistance",
                0.01m, "0.0000", 0m, 100000m, "Defines the farthest depth.");
            ssaoPanel.Children.Add(CreateResetButton("resetSsao", "ResetSsaoCommand"));
            panel.Children.Add(ssaoGroup);

            // SAO settings
            var saoGroup = CreateGroup("SaoGroup", "SAO", 4, "Settings.AmbientOcclusion.IsSao", out var saoPanel);
            AddNumeric(saoPanel, "SAO Bias", "saoBias", "Settings.AmbientOcclusion.Sao.Bias",
                0.0001m, "0.0000", -1m, 1m, "Reduces AO intensity near edges.");
            AddNumeric(saoPanel, "SAO Intensity", "saoIntensity", "Settings.AmbientOcclusion.Sao.Intensity",
                0.0001m, "0.0000", 0m, 1m, "Controls overall strength.");
            AddNumeric(saoPanel, "SAO Scale", "saoScale", "Settings.AmbientOcclusion.Sao.Scale",
                0.0001m, "0.0000", 0.1m, 10m, "Affects sampling radius.");
            AddNumeric(saoPanel, "Kernel Rad.", "saoKerRadius", "Settings.AmbientOcclusion.Sao.KernelRadius",
                0.01m, "0.0000", 0m, 100000m, "Determines AO sample reach.");
            AddNumeric(saoPanel, "Min Resolution", "saoMinRes", "Settings.AmbientOcclusion.Sao.MinResolution",
                0.0001m, "0.0000", 0m, 1m, "Sets minimum resolution.");
            saoPanel.Children.Add(CreateResetButton("resetSao", "ResetSaoCommand"));
            panel.Children.Add(saoGroup);

            return ambOccGroup;
        }

        private static TextBlock CreateHeader(string text)
        {
            var header = new TextBlock { Text = text };
            header.Classes.Add("h1");
            return header;
        }

        /// <summary>
        /// The row only takes effect if the group ends up inside a Grid. Visibility follows a
        /// boolean settings flag, so each method's panel shows only while that flag is true.
        /// </summary>
        private static Border CreateGroup(string name, string title, int row, string visiblePath, out StackPanel panel)
        {
            var group = new Border { Name = name };
            group.Classes.Add("gb");
            Grid.SetRow(group, row);
            group.Bind(Visual.IsVisibleProperty, new Binding(visiblePath));

            panel = new StackPanel();
            panel.Classes.Add("withSpacing");
            group.Child = panel;

            panel.Children.Add(CreateHeader(title));
            return group;
        }

        /// <summary>
        /// Adds a label and a two-way bound numeric field with its bounds and tooltip. The
        /// increment and the format are set separately, so the displayed decimals can differ from
        /// the step. For example, step 0.01 with format "0.0000" shows values such as 0.0100.
        /// </summary>
        private void AddNumeric(Panel panel, string label, string name, string path,
            decimal increment, string format, decimal minimum, decimal maximum, string tip)
        {
            panel.Children.Add(new TextBlock { Text = label });

            var numeric = new NumericUpDown { Name = name, HorizontalAlignment = HorizontalAlignment.Stretch };
            // Two-way, so edits write back into the settings object. The converter is looked up
            // when this method runs, from this window or the application resources. If the key is
            // not found, the cast yields null and the binding runs without a converter. The
            // field's value is a nullable decimal, so clearing the text can produce null.
            numeric.Bind(NumericUpDown.ValueProperty, new Binding(path)
            {
                Mode = BindingMode.TwoWay,
                Converter = this.FindResource("NullProtector") as IValueConverter
            });
            numeric.Increment = increment;
            numeric.FormatString = format;
            // Bounds the field to the range from minimum to maximum, so stepping and typing stay
            // inside it. For example, GTAO Thickness stays between 0.1 and 10.
            numeric.Minimum = minimum;
            numeric.Maximum = maximum;
            AttachToolTip(numeric, tip);
            panel.Children.Add(numeric);
        }

        private Button CreateResetButton(string name, string commandPath)
        {
            var button = new Button
            {
                Name = name,
                HorizontalAlignment = HorizontalAlignment.Right,
                Content = "Reset"
            };
            // The command comes from the data context, so the reset logic lives there and not in
            // the view.
            button.Bind(Button.CommandProperty, new Binding(commandPath));
            AttachToolTip(button, "Cancel and close the form.");
            return button;
        }

        private void AttachToolTip(Control control, string tip)
        {
            // Direct covers the event raised on the control itself, and Bubble covers it when it
            // rises from child elements. With both, the handler runs in either case.
            control.AddHandler(ToolTip.ToolTipOpeningEvent, OnToolTipOpening,
                RoutingStrategies.Direct | RoutingStrategies.Bubble);
            // The tip text is attached after the handler, so the first opening already goes
            // through it.
            ToolTip.SetTip(control, tip);
        }
    }
}
