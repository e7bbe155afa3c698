using Avalonia;
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindings;
using Avalonia.Markup.Xaml.Templates;
using Avalonia.Markup.Xaml.XamlIl.Runtime;
using Avalonia.Media;
using CompiledAvaloniaXaml;
using AldeZa.Models;
using System;
using System.Collections;

namespace AldeZa.Views
{
    public partial class ProductExport : Window
    {
        private partial class XamlClosure_10
        {
            /// <summary>
            /// Builds the attribute section: a bordered panel holding a heading, a row of three
            /// option check boxes and a list of terms. Every child is added to its parent before
            /// its own properties and bindings are set, and each PushParent is matched by a
            /// PopParent, so the context's parent stack is back at its starting depth when the root
            /// is returned.
            /// </summary>
            public static unsafe object Build_4(IServiceProvider param)
            {
                // The context carries the parent stack and the target property that markup
                // extensions read while they resolve, so it must exist before any binding is
                // created.
                XamlIlContext.Context<ProductExport> context2 = CreateContext(param);
                // Stored as IntermediateRoot so that nested extensions can reach the root while
                // the tree is still being initialised.
                context2.IntermediateRoot = new Border();
                object intermediateRoot = context2.IntermediateRoot;
                ((System.ComponentModel.ISupportInitialize)intermediateRoot).BeginInit();
                // The cast cannot fail because IntermediateRoot was assigned a new Border just
                // above.
                Border obj = (Border)intermediateRoot;
                context2.PushParent(obj);
                Border border = obj;
                ((StyledElement)border).Classes.Add("gb");
                ((Layoutable)border).Margin = default(Thickness);
                ((Decorator)border).Padding = new Thickness(5.0, 5.0, 5.0, 5.0);
                // Several locals point at the same control; they are aliases, not copies, so a
                // property set through any of them lands on the one Border.
                Border border2 = border;
                StackPanel stackPanel = new StackPanel();
                StackPanel stackPanel2 = stackPanel;
                ((System.ComponentModel.ISupportInitialize)stackPanel).BeginInit();
                ((Decorator)border2).Child = (Control)stackPanel;
                StackPanel arg2 = stackPanel2;
                StackPanel stackPanel3 = arg2;
                // The stack panel is pushed as parent so that bindings on its children resolve
                // against the correct ancestor chain.
                context2.PushParent(stackPanel3);
                StackPanel stackPanel4 = stackPanel3;
                ((StyledElement)stackPanel4).Classes.Add("withSpacing");
                Controls children = ((Panel)stackPanel4).Children;
                TextBlock textBlock = new TextBlock();
                TextBlock textBlock2 = textBlock;
                ((System.ComponentModel.ISupportInitialize)textBlock).BeginInit();
                ((AvaloniaList<Control>)children).Add((Control)textBlock);
                TextBlock arg3 = textBlock2;
                TextBlock textBlock3 = arg3;
                context2.PushParent(textBlock3);
                TextBlock textBlock4 = textBlock3;
                TextBlock textBlock5 = textBlock3;
                AvaloniaProperty<string> textProperty = TextBlock.TextProperty;
                // Compiled binding for the heading text; the path is resolved through an
                // INotifyPropertyChanged accessor, so the heading follows later changes of the
                // bound property.
                CompiledBindingExtension val24 = new CompiledBindingExtension(new CompiledBindingPathBuilder().Property(XamlIlHelpers.hvd(), PropertyInfoAccessorFactory.CreateInpcPropertyAccessor).Build());
                XamlIlContext.Context<ProductExport> context3 = context2;
                // ProvideTargetProperty is set only for the duration of ProvideValue and cleared
                // right after, so the next extension never sees a stale target.
                context2.ProvideTargetProperty = TextBlock.TextProperty;
                CompiledBinding val25 = val24.ProvideValue((IServiceProvider)context3);
                context2.ProvideTargetProperty = null;
                ((AvaloniaObject)textBlock5).Bind(textProperty, val25);
                ((StyledElement)textBlock4).Classes.Add("h1");
                ((Layoutable)textBlock4).Margin = new Thickness(0.0, 0.0, 0.0, 5.0);
                // Pop before EndInit so that the parent stack is balanced by the time the text
                // block finishes initialising.
                context2.PopParent();
                ((System.ComponentModel.ISupportInitialize)textBlock2).EndInit();
                Controls children2 = ((Panel)stackPanel4).Children;
                StackPanel stackPanel5 = new StackPanel();
                StackPanel stackPanel6 = stackPanel5;
                ((System.ComponentModel.ISupportInitialize)stackPanel5).BeginInit();
                ((AvaloniaList<Control>)children2).Add((Control)stackPanel5);
                StackPanel arg4 = stackPanel6;
                // The stackPanel3 local is reused here for the inner horizontal row; from this
                // point it no longer refers to the outer panel.
                stackPanel3 = arg4;
                context2.PushParent(stackPanel3);
                // Horizontal with 5 units of spacing, so the three check boxes sit side by side.
                stackPanel3.Orientation = Orientation.Horizontal;
                stackPanel3.Spacing = 5.0;
                StackPanel stackPanel7 = stackPanel3;
                StackPanel stackPanel8 = stackPanel3;
                Controls children3 = ((Panel)stackPanel3).Children;
                CheckBox checkBox = new CheckBox();
                CheckBox checkBox2 = checkBox;
                ((System.ComponentModel.ISupportInitialize)checkBox).BeginInit();
                ((AvaloniaList<Control>)children3).Add((Control)checkBox);
                CheckBox arg5 = checkBox2;
                CheckBox checkBox3 = arg5;
                context2.PushParent(checkBox3);
                ((ContentControl)checkBox3).Content = "AsArchive";
                CheckBox checkBox4 = checkBox3;
                // IsChecked is a bool?, so a null source value shows the check box in its
                // indeterminate state.
                AvaloniaProperty<bool?> isCheckedProperty = ToggleButton.IsCheckedProperty;
                CompiledBindingExtension val26 = new CompiledBindingExtension(new CompiledBindingPathBuilder().Property(XamlIlHelpers.hvg(), PropertyInfoAccessorFactory.CreateInpcPropertyAccessor).Build());
                XamlIlContext.Context<ProductExport> context4 = context2;
                context2.ProvideTargetProperty = ToggleButton.IsCheckedProperty;
                CompiledBinding val27 = val26.ProvideValue((IServiceProvider)context4);
                context2.ProvideTargetProperty = null;
                ((AvaloniaObject)checkBox4).Bind(isCheckedProperty, val27);
                context2.PopParent();
                ((System.ComponentModel.ISupportInitialize)checkBox2).EndInit();
                Controls children4 = ((Panel)stackPanel7).Children;
                CheckBox checkBox5 = new CheckBox();
                CheckBox checkBox6 = checkBox5;
                ((System.ComponentModel.ISupportInitialize)checkBox5).BeginInit();
                ((AvaloniaList<Control>)children4).Add((Control)checkBox5);
                checkBox3 = checkBox6;
                context2.PushParent(checkBox3);
                ((ContentControl)checkBox3).Content = "IsVisible";
                CheckBox checkBox7 = checkBox3;
                AvaloniaProperty<bool?> isCheckedProperty2 = ToggleButton.IsCheckedProperty;
                CompiledBindingExtension val28 = new CompiledBindingExtension(new CompiledBindingPathBuilder().Property(XamlIlHelpers.hvj(), PropertyInfoAccessorFactory.CreateInpcPropertyAccessor).Build());
                XamlIlContext.Context<ProductExport> context5 = context2;
                context2.ProvideTargetProperty = ToggleButton.IsCheckedProperty;
                CompiledBinding val29 = val28.ProvideValue((IServiceProvider)context5);
                context2.ProvideTargetProperty = null;
                ((AvaloniaObject)checkBox7).Bind(isCheckedProperty2, val29);
                context2.PopParent();
                ((System.ComponentModel.ISupportInitialize)checkBox6).EndInit();
                Controls children5 = ((Panel)stackPanel8).Children;
                CheckBox checkBox8 = new CheckBox();
                CheckBox checkBox9 = checkBox8;
                ((System.ComponentModel.ISupportInitialize)checkBox8).BeginInit();
                ((AvaloniaList<Control>)children5).Add((Control)checkBox8);
                checkBox3 = checkBox9;
                context2.PushParent(checkBox3);
                ((ContentControl)checkBox3).Content = "UsedForVariations";
                CheckBox checkBox10 = checkBox3;
                AvaloniaProperty<bool?> isCheckedProperty3 = ToggleButton.IsCheckedProperty;
                CompiledBindingExtension val30 = new CompiledBindingExtension(new CompiledBindingPathBuilder().Property(XamlIlHelpers.hvm(), PropertyInfoAccessorFactory.CreateInpcPropertyAccessor).Build());
                XamlIlContext.Context<ProductExport> context6 = context2;
                context2.ProvideTargetProperty = ToggleButton.IsCheckedProperty;
                CompiledBinding val31 = val30.ProvideValue((IServiceProvider)context6);
                context2.ProvideTargetProperty = null;
                ((AvaloniaObject)checkBox10).Bind(isCheckedProperty3, val31);
                context2.PopParent();
                ((System.ComponentModel.ISupportInitialize)checkBox9).EndInit();
                // Closes the horizontal row; the list box that follows is added to the outer
                // stackPanel4 and not to the row.
                context2.PopParent();
                ((System.ComponentModel.ISupportInitialize)stackPanel6).EndInit();
                Controls children6 = ((Panel)stackPanel4).Children;
                ListBox listBox = new ListBox();
                ListBox listBox2 = listBox;
                ((System.ComponentModel.ISupportInitialize)listBox).BeginInit();
                ((AvaloniaList<Control>)children6).Add((Control)listBox);
                ListBox arg6 = listBox2;
                ListBox listBox3 = arg6;
                context2.PushParent(listBox3);
                ListBox listBox4 = listBox3;
                ListBox listBox5 = listBox3;
                // ItemsSource is bound with change notification on the property, so assigning a
                // new collection refreshes the list; changes within a collection show only if that
                // collection raises its own notifications.
                AvaloniaProperty<IEnumerable> itemsSourceProperty = ItemsControl.ItemsSourceProperty;
                CompiledBindingExtension val32 = new CompiledBindingExtension(new CompiledBindingPathBuilder().Property(XamlIlHelpers.hvp(), PropertyInfoAccessorFactory.CreateInpcPropertyAccessor).Build());
                XamlIlContext.Context<ProductExport> context7 = context2;
                context2.ProvideTargetProperty = ItemsControl.ItemsSourceProperty;
                CompiledBinding val33 = val32.ProvideValue((IServiceProvider)context7);
                context2.ProvideTargetProperty = null;
                ((AvaloniaObject)listBox5).Bind(itemsSourceProperty, val33);
                ((TemplatedControl)listBox4).Padding = new Thickness(0.0, 0.0, 0.0, 0.0);
                ((Layoutable)listBox4).Margin = default(Thickness);
                ListBox listBox6 = listBox4;
                AvaloniaProperty<CornerRadius> cornerRadiusProperty = TemplatedControl.CornerRadiusProperty;
                // A DynamicResource, unlike a static lookup, keeps following GlobalCornerRadius if
                // the resource is replaced at run time. If no resource of that key is found, the
                // control keeps its default corner radius.
                DynamicResourceExtension val34 = new DynamicResourceExtension((object)"GlobalCornerRadius");
                XamlIlContext.Context<ProductExport> context8 = context2;
                context2.ProvideTargetProperty = TemplatedControl.CornerRadiusProperty;
                BindingBase val35 = val34.ProvideValue((IServiceProvider)context8);
                context2.ProvideTargetProperty = null;
                ((AvaloniaObject)listBox6).Bind(cornerRadiusProperty, val35);
                ListBox listBox7 = listBox4;
                DataTemplate dataTemplate = new DataTemplate();
                DataTemplate dataTemplate2 = dataTemplate;
                context2.PushParent(dataTemplate2);
                // DataType limits the template to WooTerms items; items of any other type do not
                // match it.
                dataTemplate2.DataType = typeof(WooTerms);
                // The item content is deferred: Build_5 runs once for every realised item rather
                // than here, and it receives this context as the parent service provider.
                dataTemplate2.Content = (object)XamlIlRuntimeHelpers.DeferredTransformationFactoryV3<Control>((nint)(delegate*<IServiceProvider, object>)(&Build_5), (IServiceProvider)context2);
                context2.PopParent();
                ((ItemsControl)listBox7).ItemTemplate = (IDataTemplate)dataTemplate;
                context2.PopParent();
                ((System.ComponentModel.ISupportInitialize)listBox).EndInit();
                context2.PopParent();
                ((System.ComponentModel.ISupportInitialize)stackPanel).EndInit();
                // Last pop, which balances the first PushParent of the Border root.
                context2.PopParent();
                ((System.ComponentModel.ISupportInitialize)intermediateRoot).EndInit();
                return intermediateRoot;
            }

            /// <summary>
            /// Builds one row of the terms list: a 70 by 70 thumbnail frame followed by a column
            /// with an editable name box and a disabled second box. Bindings resolve against the
            /// item, which is expected to be a WooTerms.
            /// </summary>
            public static object Build_5(IServiceProvider param)
            {
                XamlIlContext.Context<ProductExport> context2 = CreateContext(param);
                context2.IntermediateRoot = new StackPanel();
                object intermediateRoot = context2.IntermediateRoot;
                ((System.ComponentModel.ISupportInitialize)intermediateRoot).BeginInit();
                // The cast cannot fail because IntermediateRoot was assigned a new StackPanel just
                // above.
                StackPanel stackPanel = (StackPanel)intermediateRoot;
                context2.PushParent(stackPanel);
                stackPanel.Orientation = Orientation.Horizontal;
                StackPanel stackPanel2 = stackPanel;
                Controls children = ((Panel)stackPanel).Children;
                Border border = new Border();
                Border border2 = border;
                ((System.ComponentModel.ISupportInitialize)border).BeginInit();
                ((AvaloniaList<Control>)children).Add((Control)border);
                Border arg3 = border2;
                Border border3 = arg3;
                context2.PushParent(border3);
                Border border4 = border3;
                ((StyledElement)border4).Classes.Add("imgBckg");
                ((Layoutable)border4).Width = 70.0;
                ((Layoutable)border4).Height = 70.0;
                ((Layoutable)border4).HorizontalAlignment = HorizontalAlignment.Left;
                Border border5 = border4;
                Image image = new Image();
                Image image2 = image;
                ((System.ComponentModel.ISupportInitialize)image).BeginInit();
                ((Decorator)border5).Child = (Control)image;
                Image arg4 = image2;
                Image image3 = arg4;
                context2.PushParent(image3);
                Image image4 = image3;
                Image image5 = image3;
                // Source expects an IImage; a null value leaves the frame empty instead of
                // throwing.
                AvaloniaProperty<IImage> sourceProperty = Image.SourceProperty;
                CompiledBindingExtension val18 = new CompiledBindingExtension(new CompiledBindingPathBuilder().Property(XamlIlHelpers.hvr(), PropertyInfoAccessorFactory.CreateInpcPropertyAccessor).Build());
                XamlIlContext.Context<ProductExport> context3 = context2;
                context2.ProvideTargetProperty = Image.SourceProperty;
                CompiledBinding val19 = val18.ProvideValue((IServiceProvider)context3);
                context2.ProvideTargetProperty = null;
                ((AvaloniaObject)image5).Bind(sourceProperty, val19);
                ((Layoutable)image4).Width = 66.0;
                ((Layoutable)image4).Height = 66.0;
                context2.PopParent();
                ((System.ComponentModel.ISupportInitialize)image2).EndInit();
                context2.PopParent();
                ((System.ComponentModel.ISupportInitialize)border2).EndInit();
                Controls children2 = ((Panel)stackPanel2).Children;
                StackPanel stackPanel3 = new StackPanel();
                StackPanel stackPanel4 = stackPanel3;
                ((System.ComponentModel.ISupportInitialize)stackPanel3).BeginInit();
                ((AvaloniaList<Control>)children2).Add((Control)stackPanel3);
                StackPanel arg5 = stackPanel4;
                // The stackPanel local is reused for the text column, so the root reference
                // survives only in intermediateRoot and stackPanel2.
                stackPanel = arg5;
                context2.PushParent(stackPanel);
                stackPanel.Spacing = 5.0;
                ((Layoutable)stackPanel).Margin = new Thickness(10.0, 0.0, 0.0, 0.0);
                StackPanel stackPanel5 = stackPanel;
                StackPanel stackPanel6 = stackPanel;
                Controls children3 = ((Panel)stackPanel).Children;
                TextBox textBox = new TextBox();
                TextBox textBox2 = textBox;
                ((System.ComponentModel.ISupportInitialize)textBox).BeginInit();
                ((AvaloniaList<Control>)children3).Add((Control)textBox);
                TextBox arg6 = textBox2;
                TextBox textBox3 = arg6;
                context2.PushParent(textBox3);
                TextBox textBox4 = textBox3;
                TextBox textBox5 = textBox3;
                // First box: a TextBox Text binding defaults to two-way, so edits are written back
                // to the term.
                AvaloniaProperty<string> textProperty = TextBox.TextProperty;
                CompiledBindingExtension val20 = new CompiledBindingExtension(new CompiledBindingPathBuilder().Property(XamlIlHelpers.hvu(), PropertyInfoAccessorFactory.CreateInpcPropertyAccessor).Build());
                XamlIlContext.Context<ProductExport> context4 = context2;
                context2.ProvideTargetProperty = TextBox.TextProperty;
                CompiledBinding val21 = val20.ProvideValue((IServiceProvider)context4);
                context2.ProvideTargetProperty = null;
                ((AvaloniaObject)textBox5).Bind(textProperty, val21);
                ((Layoutable)textBox4).Width = 220.0;
                context2.PopParent();
                ((System.ComponentModel.ISupportInitialize)textBox2).EndInit();
                Controls children4 = ((Panel)stackPanel6).Children;
                TextBox textBox6 = new TextBox();
                TextBox textBox7 = textBox6;
                ((System.ComponentModel.ISupportInitialize)textBox6).BeginInit();
                ((AvaloniaList<Control>)children4).Add((Control)textBox6);
                textBox3 = textBox7;
                context2.PushParent(textBox3);
                TextBox textBox8 = textBox3;
                TextBox textBox9 = textBox3;
                AvaloniaProperty<string> textProperty2 = TextBox.TextProperty;
                CompiledBindingExtension val22 = new CompiledBindingExtension(new CompiledBindingPathBuilder().Property(XamlIlHelpers.hvx(), PropertyInfoAccessorFactory.CreateInpcPropertyAccessor).Build());
                XamlIlContext.Context<ProductExport> context5 = context2;
                context2.ProvideTargetProperty = TextBox.TextProperty;
                CompiledBinding val23 = val22.ProvideValue((IServiceProvider)context5);
                context2.ProvideTargetProperty = null;
                ((AvaloniaObject)textBox9).Bind(textProperty2, val23);
                ((Layoutable)textBox8).Width = 220.0;
                ((InputElement)textBox8).IsEnabled = false;
                context2.PopParent();
                ((System.ComponentModel.ISupportInitialize)textBox7).EndInit();
                context2.PopParent();
                ((System.ComponentModel.ISupportInitialize)stackPanel4).EndInit();
                // Balances the PushParent of the row root before EndInit completes the item.
                context2.PopParent();
                ((System.ComponentModel.ISupportInitialize)intermediateRoot).EndInit();
                return intermediateRoot;
            }
        }
    }
}
