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
        /// <summary>
        /// Builds the bloom settings group as a Border that owns its own name scope, so the control
        /// names registered here resolve within this group.
        /// </summary>
        private Control BuildBloomGroup()
        {
            var nameScope = new NameScope();

            var bloomGroup = new Border();
            // The scope is attached to the Border before any names are registered, so every later
            // Register call lands in the scope this group owns.
            NameScope.SetNameScope(bloomGroup, nameScope);
            bloomGroup.Name = "bloomGroup";
            nameScope.Register("bloomGroup", bloomGroup);
            bloomGroup.Classes.Add("gb");
            bloomGroup.Margin = new Thickness(5, 5, 5, 5);

            var panel = new StackPanel();
            bloomGroup.Child = panel;
            panel.Classes.Add("withSpacing");

            var title = new TextBlock();
            panel.Children.Add(title);
            title.Text = "Bloom Effect";
            title.Classes.Add("h1");

            var useBloomEffect = new CheckBox();
            panel.Children.Add(useBloomEffect);
            useBloomEffect.Name = "useBloomEffect";
            // Registering a name twice in one scope fails, so each control name must be unique
            // within this group.
            nameScope.Register("useBloomEffect", useBloomEffect);
            useBloomEffect.Content = "Use bloom effect on overlay";
            useBloomEffect.Bind(ToggleButton.IsCheckedProperty, new Binding("Settings.PostProcessing.UseBloomEffect"));
            AttachToolTip(useBloomEffect, "Add a bloom effect to your scene.");

            AddLabel(panel, "Color Intensity");
            // Binds to a setting outside PostProcessing, so this value is shared with the Color
            // Intensity control on the Camera Views tab.
            AddNumericInput(panel, nameScope, "overlayColorMultiply", "Settings.OverlayColorMultiply", "0.00",
                "Set overlay color intensity. This value is synchronized with the Color Intensity setting on the Camera Views tab.");

            AddLabel(panel, "Bloom Strength");
            AddNumericInput(panel, nameScope, "bloomStrenght", "Settings.PostProcessing.BloomStrength", "0.0000",
                "Set bloom strength value.");

            AddLabel(panel, "Bloom Radius");
            AddNumericInput(panel, nameScope, "bloomRadius", "Settings.PostProcessing.BloomRadius", "0.0000",
                "Set bloom radius value.");

            AddLabel(panel, "Bloom Threshold");
            AddNumericInput(panel, nameScope, "bloomThreshold", "Settings.PostProcessing.BloomThreshold", "0.0000",
                "Set the Bloom Threshold value.");

            var resetBloom = new Button();
            panel.Children.Add(resetBloom);
            resetBloom.Name = "resetBloom";
            nameScope.Register("resetBloom", resetBloom);
            resetBloom.HorizontalAlignment = HorizontalAlignment.Right;
            resetBloom.Content = "Reset";
            resetBloom.Bind(Button.CommandProperty, new Binding("ResetBloomCommand"));
            AttachToolTip(resetBloom, "Cancel and close the form.");

            return bloomGroup;
        }

        private static void AddLabel(StackPanel panel, string text)
        {
            var label = new TextBlock();
            panel.Children.Add(label);
            label.Text = text;
        }

        /// <summary>
        /// Adds a two-way bound NumericUpDown limited to 0 to 100000 in steps of 0.01; formatString
        /// only changes how the value is shown.
        /// </summary>
        private void AddNumericInput(StackPanel panel, NameScope nameScope, string name, string bindingPath, string formatString, string tip)
        {
            var input = new NumericUpDown();
            panel.Children.Add(input);
            input.Name = name;
            nameScope.Register(name, input);
            input.HorizontalAlignment = HorizontalAlignment.Left;
            input.Bind(NumericUpDown.ValueProperty, new Binding(bindingPath)
            {
                Mode = BindingMode.TwoWay,
                Converter = this.FindResource("NullProtector") as IValueConverter
            });
            input.Increment = 0.01m;
            input.FormatString = formatString;
            input.Minimum = 0m;
            input.Maximum = 100000m;
            AttachToolTip(input, tip);
        }

        private void AttachToolTip(Control control, string tip)
        {
            // The handler is added for direct and bubbling events and skips events that are
            // already handled, so the tooltip opening is only seen while it is still unhandled.
            control.AddHandler(ToolTip.ToolTipOpeningEvent, OnToolTipOpening, RoutingStrategies.Direct | RoutingStrategies.Bubble, false);
            ToolTip.SetTip(control, tip);
        }
    }
}
