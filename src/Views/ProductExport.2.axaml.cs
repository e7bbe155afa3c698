using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
namespace AldeZa.Views;

public partial class ProductExport : Window
{
    private static class ExportTemplates
    {
        /// <summary>
        /// Builds one export entry: heading bound to Title, a read-only box bound to Value, and
        /// Edit and Remove buttons. The service provider argument is unused.
        /// </summary>
        public static Border BuildExportItem(IServiceProvider _)
        {
            var border = new Border
            {
                Margin = new Thickness(0, 0, 0, 0)
            };
            // Look comes from the "gb" style class, not from properties set here.
            border.Classes.Add("gb");

            var content = new StackPanel();
            content.Classes.Add("withSpacing");
            border.Child = content;

            var heading = new TextBlock
            {
                [!TextBlock.TextProperty] = new Binding("Title"),
                Margin = new Thickness(0, 0, 0, 5)
            };
            heading.Classes.Add("h1");
            content.Children.Add(heading);

            var row = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Spacing = 5
            };
            content.Children.Add(row);

            var valueBox = new TextBox
            {
                [!TextBox.TextProperty] = new Binding("Value"),
                MinWidth = 195,
                IsReadOnly = true
            };
            row.Children.Add(valueBox);

            var editButton = new Button
            {
                Content = "Edit",
                [!Button.CommandProperty] = new Binding("DataContext.EditCommand")
                {
                    RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(ListBox) }
                },
                [!Button.CommandParameterProperty] = new Binding()
            };
            row.Children.Add(editButton);

            var removeButton = new Button
            {
                Content = "Remove",
                [!Button.CommandProperty] = new Binding("DataContext.RemoveCommand")
                {
                    RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(ListBox) }
                },
                [!Button.CommandParameterProperty] = new Binding()
            };
            removeButton.Classes.Add("RedBtn");
            row.Children.Add(removeButton);

            return border;
        }

        public static TextBlock BuildTextItem(IServiceProvider _)
        {
            var textBlock = new TextBlock
            {
                [!TextBlock.TextProperty] = new Binding()
            };
            return textBlock;
        }
    }
}
