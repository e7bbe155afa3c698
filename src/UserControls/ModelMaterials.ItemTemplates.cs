/*
 * Builds, in code rather than markup, the controls for a material list: a row with an editable
 * name box and Edit and Remove buttons, plus a text-only label. Each button finds its command on
 * the DataContext of the nearest enclosing ListBox and passes its own row's item as the parameter.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using System.Runtime.CompilerServices;

namespace AldeZa.UserControls;

public partial class ModelMaterials : UserControl
{
    private static class MaterialTemplates
    {
        public static Control BuildMaterialItem(string namePath, string editCommand, string removeCommand)
        {
            var root = new StackPanel();

            var row = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Spacing = 5,
                Margin = new Thickness(0)
            };
            root.Children.Add(row);

            var nameBox = new TextBox { Width = 260 };
            // TwoWay binding writes each edit straight back to the entry's label (namePath).
            nameBox.Bind(TextBox.TextProperty, new Binding(namePath) { Mode = BindingMode.TwoWay });
            row.Children.Add(nameBox);

            var editButton = new Button { Content = "Edit" };
            editButton.Bind(Button.CommandProperty, ListBoxCommand(editCommand));
            // An empty binding passes the row's own item, so the command knows which entry to act
            // on.
            editButton.Bind(Button.CommandParameterProperty, new Binding());
            row.Children.Add(editButton);

            var removeButton = new Button { Content = "Remove" };
            removeButton.Bind(Button.CommandProperty, ListBoxCommand(removeCommand));
            removeButton.Bind(Button.CommandParameterProperty, new Binding());
            row.Children.Add(removeButton);

            return root;
        }

        public static Control BuildMaterialLabel()
        {
            var label = new TextBlock();
            // An empty binding displays the DataContext itself as text.
            label.Bind(TextBlock.TextProperty, new Binding());
            return label;
        }

        private static Binding ListBoxCommand(string commandName)
        {
            // Inside a row, the DataContext is the item, so the path climbs to the ListBox. For
            // example, "EditMaterial" becomes "DataContext.EditMaterial" on that ListBox.
            return new Binding("DataContext." + commandName)
            {
                RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor)
                {
                    AncestorType = typeof(ListBox)
                }
            };
        }
    }
}
