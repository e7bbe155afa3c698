#pragma warning disable CS9113 // Parameter is unread.
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Data.Core;
using Avalonia.Data.Core.Plugins;
using Avalonia.Markup.Xaml;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindings;
using Avalonia.Markup.Xaml.Styling;
using Avalonia.Markup.Xaml.Templates;
using Avalonia.Markup.Xaml.XamlIl.Runtime;
using Avalonia.Styling;
using Avalonia.Xaml.Interactivity;
using CommunityToolkit.Mvvm.ComponentModel;
using CompiledAvaloniaXaml;
using Avalonia.Input;

namespace AldeZa.Views {
    public partial class PostProcessing : Window {
        /// <summary>
        /// Builds the PostProcessing window's content, bindings, key gestures and name scope onto
        /// an existing instance. Every control is wrapped in a BeginInit/EndInit pair, and every
        /// PushParent is matched by a PopParent, so the parent stack is empty again before the name
        /// scope is completed at the end.
        /// </summary>
        private static unsafe void uh(IServiceProvider async, PostProcessing asp) {
            // The context carries the service provider and the resource path that relative URIs
            // such as the icon path are resolved against. Parent and target-property lookups made
            // during the build go through this context.
            XamlIlContext.Context<PostProcessing> context = new XamlIlContext.Context<PostProcessing>(async, new object[] { np.ok.Singleton }, "avares://AldeZa/Views/PostProcessing.axaml");
            context.RootObject = asp;
            context.IntermediateRoot = asp;
            PostProcessing trait1 = asp;
            PostProcessing trait2 = asp;
            PostProcessing windowLeft = asp;
            ((global::System.ComponentModel.ISupportInitialize)windowLeft).BeginInit();
            PostProcessing window = windowLeft;
            // Pushing the window makes it the current parent, so markup extensions evaluated below
            // can find the enclosing element through the context.
            context.PushParent(window);
            ((global::Avalonia.Layout.Layoutable)window).Width = 860.0;
            ((global::Avalonia.Layout.Layoutable)window).Height = 680.0;
            // Topmost together with CanResize, CanMaximize and CanMinimize all false gives a
            // fixed-size 860 by 680 dialog that stays above other windows.
            window.Topmost = true;
            window.CanMaximize = false;
            window.CanResize = false;
            window.CanMinimize = false;
            ((global::Avalonia.Visual)window).ZIndex = 1;
            window.Icon = (global::Avalonia.Controls.WindowIcon)new global::Avalonia.Markup.Xaml.Converters.IconTypeConverter().ConvertFrom(context, global::System.Globalization.CultureInfo.InvariantCulture, "/Assets/Images/AldeZa.ico");
            PostProcessing windowTransparWin = window;
            PostProcessing transparencyWin = window;
            OnPlatformExtension onPlatformWindowPostp = new OnPlatformExtension();
            // Linux gets no transparency hint, and every other platform asks for Mica. The hint is
            // a list with exactly one entry.
            transparencyWin.TransparencyLevelHint = (global::System.Collections.Generic.IReadOnlyList<global::Avalonia.Controls.WindowTransparencyLevel>)(new global::Avalonia.Controls.WindowTransparencyLevel[] { OnPlatformExtension.ShouldProvideOption("LINUX") ? global::Avalonia.Controls.WindowTransparencyLevel.None : global::Avalonia.Controls.WindowTransparencyLevel.Mica });
            PostProcessing bgWin = windowTransparWin;
            OnPlatformExtension onPlatformBgWin = new OnPlatformExtension();
            ((global::Avalonia.Controls.Primitives.TemplatedControl)bgWin).Background = (global::Avalonia.Media.IBrush)(OnPlatformExtension.ShouldProvideOption("LINUX") ? new global::Avalonia.Media.Immutable.ImmutableSolidColorBrush(uint.MaxValue) : new global::Avalonia.Media.Immutable.ImmutableSolidColorBrush(16777215U));
            windowTransparWin.WindowStartupLocation = global::Avalonia.Controls.WindowStartupLocation.CenterOwner;
            windowTransparWin.Title = "Post Processing Settings";
            PostProcessing thirdInit = windowTransparWin;
            // Two key bindings are added to the window's own KeyBindings list, so the gestures
            // fire whenever focus is anywhere inside this window.
            global::System.Collections.Generic.List<global::Avalonia.Input.KeyBinding> ninthTrait = ((global::Avalonia.Input.InputElement)thirdInit).KeyBindings;
            KeyBinding eighth = new KeyBinding();
            KeyBinding secondKeyBinding = eighth;
            context.PushParent(secondKeyBinding);
            KeyBinding eigh = secondKeyBinding;
            KeyBinding seventh = secondKeyBinding;
            global::Avalonia.StyledProperty<global::System.Windows.Input.ICommand> commandProp = KeyBinding.CommandProperty;
            // The command is resolved through a compiled binding against the window's data
            // context. The property-changed accessor means the key binding follows the command
            // when the view model raises change notification for it.
            CompiledBindingExtension bindingCommand = new CompiledBindingExtension(new CompiledBindingPathBuilder().Property(XamlIlHelpers.hmc(), new global::System.Func<global::System.WeakReference<object>, global::Avalonia.Data.Core.IPropertyInfo, global::Avalonia.Data.Core.Plugins.IPropertyAccessor>(PropertyInfoAccessorFactory.CreateInpcPropertyAccessor)).Build());
            XamlIlContext.Context<PostProcessing> context1 = context;
            // ProvideTargetProperty is set only while ProvideValue runs and is cleared straight
            // after. That way the value left over from one binding is never seen by the next
            // markup extension.
            context.ProvideTargetProperty = global::Avalonia.Input.KeyBinding.CommandProperty;
            CompiledBinding binding = bindingCommand.ProvideValue(context1);
            context.ProvideTargetProperty = null;
            ((global::Avalonia.AvaloniaObject)seventh).Bind(commandProp, binding);
            OnPlatformExtension onPlatformExtension = new OnPlatformExtension();
            // The gesture is chosen once, when the window is built: Meta+Z on macOS and Ctrl+Z
            // everywhere else. The redo binding below follows the same rule with Y.
            eigh.Gesture = OnPlatformExtension.ShouldProvideOption("OSX") ? global::Avalonia.Input.KeyGesture.Parse("Meta+Z") : global::Avalonia.Input.KeyGesture.Parse("Ctrl+Z");
            context.PopParent();
            // The binding is added to the list only after its command and gesture are set and its
            // parent has been popped.
            ninthTrait.Add(secondKeyBinding);
            global::System.Collections.Generic.List<global::Avalonia.Input.KeyBinding> sixth = ((global::Avalonia.Input.InputElement)thirdInit).KeyBindings;
            KeyBinding fifth = new KeyBinding();
            // The variable is reused for the second binding. From here on it refers to the new
            // KeyBinding, not the first one.
            secondKeyBinding = fifth;
            context.PushParent(secondKeyBinding);
            KeyBinding fift = secondKeyBinding;
            KeyBinding fourth = secondKeyBinding;
            global::Avalonia.StyledProperty<global::System.Windows.Input.ICommand> commandProp1 = KeyBinding.CommandProperty;
            CompiledBindingExtension bindingCommand1 = new CompiledBindingExtension(new CompiledBindingPathBuilder().Property(XamlIlHelpers.hme(), new global::System.Func<global::System.WeakReference<object>, global::Avalonia.Data.Core.IPropertyInfo, global::Avalonia.Data.Core.Plugins.IPropertyAccessor>(PropertyInfoAccessorFactory.CreateInpcPropertyAccessor)).Build());
            XamlIlContext.Context<PostProcessing> context2 = context;
            context.ProvideTargetProperty = global::Avalonia.Input.KeyBinding.CommandProperty;
            global::Avalonia.Data.CompiledBinding binding1 = bindingCommand1.ProvideValue(context2);
            context.ProvideTargetProperty = null;
            ((global::Avalonia.AvaloniaObject)fourth).Bind(commandProp1, binding1);
            OnPlatformExtension onPlatformExtension1 = new OnPlatformExtension();
            fift.Gesture = OnPlatformExtension.ShouldProvideOption("OSX") ? global::Avalonia.Input.KeyGesture.Parse("Meta+Y") : global::Avalonia.Input.KeyGesture.Parse("Ctrl+Y");
            context.PopParent();
            sixth.Add(secondKeyBinding);
            PostProcessing thirdCtor = windowTransparWin;
            ScrollViewer outerScroll = new ScrollViewer();
            ScrollViewer scrollViewer = outerScroll;
            ((global::System.ComponentModel.ISupportInitialize)outerScroll).BeginInit();
            // A scroll viewer wraps the whole layout, so content taller than the fixed 680-pixel
            // height scrolls instead of being clipped.
            thirdCtor.Content = scrollViewer;
            ScrollViewer s = scrollViewer;
            ScrollViewer thirdScroll = s;
            context.PushParent(thirdScroll);
            ((global::Avalonia.Controls.ContentControl)thirdScroll).HorizontalContentAlignment = global::Avalonia.Layout.HorizontalAlignment.Left;
            ScrollViewer thirdWindow = s;
            ScrollViewer trait = s;
            Grid second = new Grid();
            Grid grid = second;
            ((global::System.ComponentModel.ISupportInitialize)second).BeginInit();
            ((global::Avalonia.Controls.ContentControl)trait).Content = grid;
            Grid grid1 = grid;
            Grid thirdCtor1 = grid1;
            context.PushParent(thirdCtor1);
            Grid grid2 = grid1;
            Grid fourthTrait = grid1;
            ColumnDefinitions colArgs = new ColumnDefinitions();
            ((global::Avalonia.Collections.AvaloniaList<global::Avalonia.Controls.ColumnDefinition>)colArgs).Capacity = 1;
            ((global::Avalonia.Collections.AvaloniaList<global::Avalonia.Controls.ColumnDefinition>)colArgs).Add(new global::Avalonia.Controls.ColumnDefinition(new global::Avalonia.Controls.GridLength(1.0, global::Avalonia.Controls.GridUnitType.Star)));
            fourthTrait.ColumnDefinitions = colArgs;
            Grid colGrid = grid2;
            // Three rows: a header sized to its content, the list taking all remaining space, and
            // a footer fixed at 50 pixels. Grid.SetRow below places elements at 0, 1 and 2, which
            // must stay in line with this count.
            RowDefinitions rowArgs = new RowDefinitions();
            ((global::Avalonia.Collections.AvaloniaList<global::Avalonia.Controls.RowDefinition>)rowArgs).Capacity = 3;
            ((global::Avalonia.Collections.AvaloniaList<global::Avalonia.Controls.RowDefinition>)rowArgs).Add(new global::Avalonia.Controls.RowDefinition(new global::Avalonia.Controls.GridLength(0.0, global::Avalonia.Controls.GridUnitType.Auto)));
            ((global::Avalonia.Collections.AvaloniaList<global::Avalonia.Controls.RowDefinition>)rowArgs).Add(new global::Avalonia.Controls.RowDefinition(new global::Avalonia.Controls.GridLength(1.0, global::Avalonia.Controls.GridUnitType.Star)));
            ((global::Avalonia.Collections.AvaloniaList<global::Avalonia.Controls.RowDefinition>)rowArgs).Add(new global::Avalonia.Controls.RowDefinition(new global::Avalonia.Controls.GridLength(50.0, global::Avalonia.Controls.GridUnitType.Pixel)));
            colGrid.RowDefinitions = rowArgs;
            // Row spacing is zero, so the only gaps between rows come from the margins on the
            // header and footer panels.
            grid2.RowSpacing = 0.0;
            Controls controlsChildren = ((global::Avalonia.Controls.Panel)grid2).Children;
            StackPanel firstStack = new StackPanel();
            StackPanel stackPanel = firstStack;
            ((global::System.ComponentModel.ISupportInitialize)firstStack).BeginInit();
            ((global::Avalonia.Collections.AvaloniaList<global::Avalonia.Controls.Control>)controlsChildren).Add(stackPanel);
            StackPanel componentBase1 = stackPanel;
            StackPanel thirdPanel = componentBase1;
            context.PushParent(thirdPanel);
            global::Avalonia.Controls.Grid.SetColumn(thirdPanel, 0);
            global::Avalonia.Controls.Grid.SetRow(thirdPanel, 0);
            ((global::Avalonia.Layout.Layoutable)thirdPanel).Margin = new global::Avalonia.Thickness(10.0, 5.0, 10.0, 5.0);
            StackPanel visualPanel = componentBase1;
            StackPanel fourthStack = componentBase1;
            Controls visualStack = ((global::Avalonia.Controls.Panel)thirdPanel).Children;
            global::Avalonia.Controls.TextBlock textBlock = new global::Avalonia.Controls.TextBlock();
            global::Avalonia.Controls.TextBlock secondText = textBlock;
            ((global::System.ComponentModel.ISupportInitialize)textBlock).BeginInit();
            ((global::Avalonia.Collections.AvaloniaList<global::Avalonia.Controls.Control>)visualStack).Add(textBlock);
            global::Avalonia.Controls.TextBlock textBlock1 = secondText;
            secondText.Text = "Visual Feedback Enhancements";
            ((global::Avalonia.StyledElement)secondText).Classes.Add("h1");
            ((global::System.ComponentModel.ISupportInitialize)textBlock1).EndInit();
            Controls controlsLayers = ((global::Avalonia.Controls.Panel)visualPanel).Children;
            global::Avalonia.Controls.CheckBox checkBox = new global::Avalonia.Controls.CheckBox();
            global::Avalonia.Controls.CheckBox secondCheck = checkBox;
            ((global::System.ComponentModel.ISupportInitialize)checkBox).BeginInit();
            ((global::Avalonia.Collections.AvaloniaList<global::Avalonia.Controls.Control>)controlsLayers).Add(checkBox);
            global::Avalonia.Controls.CheckBox checkBox1 = secondCheck;
            global::Avalonia.Controls.CheckBox checkBoxThird = checkBox1;
            context.PushParent(checkBoxThird);
            global::Avalonia.Controls.CheckBox checkBox2 = checkBox1;
            ((global::Avalonia.StyledElement)checkBox1).Name = "enablePostProcessing";
            object value = checkBoxThird;
            context.AvaloniaNameScope.Register("enablePostProcessing", value);
            ((global::Avalonia.Controls.ContentControl)checkBox2).Content = "Enable Post Processing";
            global::Avalonia.Controls.CheckBox checkBox3 = checkBox2;
            global::Avalonia.StyledProperty<global::System.Nullable<bool>> isCheckedProp = global::Avalonia.Controls.Primitives.ToggleButton.IsCheckedProperty;
            // The path has two steps, a property and then a member of that property. The IsChecked
            // binding therefore updates when either step raises change notification.
            CompiledBindingExtension bindingIsChecked = new CompiledBindingExtension(new CompiledBindingPathBuilder().Property(XamlIlHelpers.hmh(), new global::System.Func<global::System.WeakReference<object>, global::Avalonia.Data.Core.IPropertyInfo, global::Avalonia.Data.Core.Plugins.IPropertyAccessor>(PropertyInfoAccessorFactory.CreateInpcPropertyAccessor)).Property(XamlIlHelpers.hmk(), new global::System.Func<global::System.WeakReference<object>, global::Avalonia.Data.Core.IPropertyInfo, global::Avalonia.Data.Core.Plugins.IPropertyAccessor>(PropertyInfoAccessorFactory.CreateInpcPropertyAccessor)).Build());
            XamlIlContext.Context<PostProcessing> context3 = context;
            context.ProvideTargetProperty = global::Avalonia.Controls.Primitives.ToggleButton.IsCheckedProperty;
            CompiledBinding bindingIsChecked1 = bindingIsChecked.ProvideValue(context3);
            context.ProvideTargetProperty = null;
            ((global::Avalonia.AvaloniaObject)checkBox3).Bind(isCheckedProp, bindingIsChecked1);
            ((global::Avalonia.Interactivity.Interactive)secondCheck).AddHandler<global::Avalonia.Interactivity.CancelRoutedEventArgs>(global::Avalonia.Controls.ToolTip.ToolTipOpeningEvent, new global::System.EventHandler<global::Avalonia.Interactivity.CancelRoutedEventArgs>(context.RootObject.OnToolTipOpening), global::Avalonia.Interactivity.RoutingStrategies.Direct | global::Avalonia.Interactivity.RoutingStrategies.Bubble);
            // Tooltip text is set after the handler is attached, so OnToolTipOpening runs for this
            // tip. The handler receives CancelRoutedEventArgs, which lets it cancel the tooltip.
            global::Avalonia.Controls.ToolTip.SetTip(secondCheck, "Visual effects may lower performance depending on device and scene complexity, Apply with care.");
            context.PopParent();
            ((global::System.ComponentModel.ISupportInitialize)checkBoxThird).EndInit();
            context.PopParent();
            ((global::System.ComponentModel.ISupportInitialize)fourthStack).EndInit();
            Controls controlsArrow = ((global::Avalonia.Controls.Panel)grid2).Children;
            global::Avalonia.Controls.ListBox listBox = new global::Avalonia.Controls.ListBox();
            global::Avalonia.Controls.ListBox itemsControl = listBox;
            ((global::System.ComponentModel.ISupportInitialize)listBox).BeginInit();
            ((global::Avalonia.Collections.AvaloniaList<global::Avalonia.Controls.Control>)controlsArrow).Add(itemsControl);
            global::Avalonia.Controls.ListBox innerList = itemsControl;
            global::Avalonia.Controls.ListBox innerStack = innerList;
            context.PushParent(innerStack);
            global::Avalonia.Controls.ListBox listBox1 = innerList;
            ((global::Avalonia.StyledElement)innerList).Name = "MyListBox";
            value = innerStack;
            context.AvaloniaNameScope.Register("MyListBox", value);
            global::Avalonia.Controls.ListBox listBox2 = innerList;
            global::Avalonia.StyledProperty<global::System.Collections.IEnumerable> itemsSourceProp = global::Avalonia.Controls.ItemsControl.ItemsSourceProperty;
            // The list gets its items from the view model. Which group template each row uses
            // depends on the runtime type of the item, not on its position in the list.
            CompiledBindingExtension bindingItemsSource = new CompiledBindingExtension(new CompiledBindingPathBuilder().Property(XamlIlHelpers.hmn(), new global::System.Func<global::System.WeakReference<object>, global::Avalonia.Data.Core.IPropertyInfo, global::Avalonia.Data.Core.Plugins.IPropertyAccessor>(PropertyInfoAccessorFactory.CreateInpcPropertyAccessor)).Build());
            XamlIlContext.Context<PostProcessing> context4 = context;
            context.ProvideTargetProperty = global::Avalonia.Controls.ItemsControl.ItemsSourceProperty;
            CompiledBinding bindingItemsSource1 = bindingItemsSource.ProvideValue(context4);
            context.ProvideTargetProperty = null;
            ((global::Avalonia.AvaloniaObject)listBox2).Bind(itemsSourceProp, bindingItemsSource1);
            ((global::Avalonia.StyledElement)innerList).Classes.Add("ggListWithControls");
            global::Avalonia.Controls.Grid.SetColumn(innerList, 0);
            global::Avalonia.Controls.Grid.SetRow(innerList, 1);
            ((global::Avalonia.Controls.ItemsControl)innerList).ItemsPanel = new ItemsPanelTemplate { Content = XamlIlRuntimeHelpers.DeferredTransformationFactoryV3<global::Avalonia.Controls.Control>((nint)(delegate*<global::System.IServiceProvider, object>)&XamlClosure_9.Build_1, context) };
            Styles controlStyles = ((global::Avalonia.StyledElement)innerList).Styles;
            Style thirdFifth = new Style { Selector = global::Avalonia.Styling.Selectors.OfType(null, typeof(global::Avalonia.Controls.ListBoxItem)) };
            // The style targets every ListBoxItem in this list and gives each item its own
            // behavior collection through the template.
            thirdFifth.Add(new Setter { Property = global::Avalonia.Xaml.Interactivity.Interaction.BehaviorsProperty, Value = new BehaviorCollectionTemplate { Content = XamlIlRuntimeHelpers.DeferredTransformationFactoryV3<global::Avalonia.Xaml.Interactivity.BehaviorCollection>((nint)(delegate*<global::System.IServiceProvider, object>)&XamlClosure_9.Build_2, context) } });
            controlStyles.Add(thirdFifth);
            global::Avalonia.Controls.ListBox templateListBox = innerList;
            global::Avalonia.Controls.Templates.DataTemplates templateHosts = ((global::Avalonia.Controls.Control)templateListBox).DataTemplates;
            DataTemplate dataTemplate = new DataTemplate();
            DataTemplate ninth = dataTemplate;
            context.PushParent(ninth);
            // Four data templates are keyed by item type: outline, bloom, ambient occlusion and
            // anti-aliasing. An item of any other type finds no template here. Each template's
            // content is deferred until an item of that type is shown.
            ninth.DataType = typeof(global::AldeZa.ViewModels.OutlineGroupItem);
            ninth.Content = XamlIlRuntimeHelpers.DeferredTransformationFactoryV3<global::Avalonia.Controls.Control>((nint)(delegate*<global::System.IServiceProvider, object>)&XamlClosure_9.Build_3, context);
            context.PopParent();
            ((global::Avalonia.Collections.AvaloniaList<global::Avalonia.Controls.Templates.IDataTemplate>)templateHosts).Add(dataTemplate);
            global::Avalonia.Controls.Templates.DataTemplates controlTemplates = ((global::Avalonia.Controls.Control)templateListBox).DataTemplates;
            DataTemplate dataTemplate1 = new DataTemplate();
            // The template variable is reused. Each new DataTemplate is pushed and popped on its
            // own before it is added to the list's DataTemplates.
            ninth = dataTemplate1;
            context.PushParent(ninth);
            ninth.DataType = typeof(global::AldeZa.ViewModels.BloomGroupItem);
            ninth.Content = XamlIlRuntimeHelpers.DeferredTransformationFactoryV3<global::Avalonia.Controls.Control>((nint)(delegate*<global::System.IServiceProvider, object>)&XamlClosure_9.Build_5, context);
            context.PopParent();
            ((global::Avalonia.Collections.AvaloniaList<global::Avalonia.Controls.Templates.IDataTemplate>)controlTemplates).Add(dataTemplate1);
            global::Avalonia.Controls.Templates.DataTemplates systemTemplates = ((global::Avalonia.Controls.Control)templateListBox).DataTemplates;
            DataTemplate dataTemplate2 = new DataTemplate();
            ninth = dataTemplate2;
            context.PushParent(ninth);
            ninth.DataType = typeof(global::AldeZa.ViewModels.AmbOccGroupItem);
            ninth.Content = XamlIlRuntimeHelpers.DeferredTransformationFactoryV3<global::Avalonia.Controls.Control>((nint)(delegate*<global::System.IServiceProvider, object>)&XamlClosure_9.Build_7, context);
            context.PopParent();
            ((global::Avalonia.Collections.AvaloniaList<global::Avalonia.Controls.Templates.IDataTemplate>)systemTemplates).Add(dataTemplate2);
            global::Avalonia.Controls.Templates.DataTemplates safeTemplates = ((global::Avalonia.Controls.Control)templateListBox).DataTemplates;
            DataTemplate dataTemplate3 = new DataTemplate();
            ninth = dataTemplate3;
            context.PushParent(ninth);
            ninth.DataType = typeof(global::AldeZa.ViewModels.AntiAliasingGroupItem);
            ninth.Content = XamlIlRuntimeHelpers.DeferredTransformationFactoryV3<global::Avalonia.Controls.Control>((nint)(delegate*<global::System.IServiceProvider, object>)&XamlClosure_9.Build_9, context);
            context.PopParent();
            ((global::Avalonia.Collections.AvaloniaList<global::Avalonia.Controls.Templates.IDataTemplate>)safeTemplates).Add(dataTemplate3);
            context.PopParent();
            ((global::System.ComponentModel.ISupportInitialize)innerStack).EndInit();
            Controls bottomRowControls = ((global::Avalonia.Controls.Panel)grid2).Children;
            StackPanel thirdStack = new StackPanel();
            StackPanel stackPanel1 = thirdStack;
            ((global::System.ComponentModel.ISupportInitialize)thirdStack).BeginInit();
            ((global::Avalonia.Collections.AvaloniaList<global::Avalonia.Controls.Control>)bottomRowControls).Add(stackPanel1);
            StackPanel footerPanel = stackPanel1;
            thirdPanel = footerPanel;
            context.PushParent(thirdPanel);
            // Footer buttons are laid out in a horizontal row, aligned to the right with 4-pixel
            // spacing. Their order in Children sets their order on screen: Close, then Apply, then
            // Apply and Close.
            thirdPanel.Orientation = global::Avalonia.Layout.Orientation.Horizontal;
            ((global::Avalonia.Layout.Layoutable)thirdPanel).HorizontalAlignment = global::Avalonia.Layout.HorizontalAlignment.Right;
            thirdPanel.Spacing = 4.0;
            global::Avalonia.Controls.Grid.SetColumn(thirdPanel, 0);
            global::Avalonia.Controls.Grid.SetRow(thirdPanel, 2);
            ((global::Avalonia.Layout.Layoutable)thirdPanel).Margin = new global::Avalonia.Thickness(10.0, 5.0, 10.0, 5.0);
            StackPanel footerBaseline = footerPanel;
            StackPanel footerStack = footerPanel;
            Controls rightButtons = ((global::Avalonia.Controls.Panel)thirdPanel).Children;
            global::Avalonia.Controls.Button button = new global::Avalonia.Controls.Button();
            global::Avalonia.Controls.Button thirdBtn = button;
            ((global::System.ComponentModel.ISupportInitialize)button).BeginInit();
            ((global::Avalonia.Collections.AvaloniaList<global::Avalonia.Controls.Control>)rightButtons).Add(thirdBtn);
            global::Avalonia.Controls.Button button1 = thirdBtn;
            global::Avalonia.Controls.Button btnCancel = button1;
            context.PushParent(btnCancel);
            global::Avalonia.Controls.Button button2 = button1;
            ((global::Avalonia.StyledElement)button1).Name = "btnCancel";
            value = btnCancel;
            context.AvaloniaNameScope.Register("btnCancel", value);
            ((global::Avalonia.StyledElement)button2).Classes.Add("outlineBtn");
            ((global::Avalonia.Controls.ContentControl)button2).Content = "Close";
            global::Avalonia.Controls.Button button3 = button2;
            global::Avalonia.StyledProperty<global::System.Windows.Input.ICommand> commandProp2 = global::Avalonia.Controls.Button.CommandProperty;
            // Close, Apply and Apply and Close each bind to a separate command on the data
            // context. Their effect depends on those commands, not on the names of the buttons.
            CompiledBindingExtension bindingCloseCommand = new CompiledBindingExtension(new CompiledBindingPathBuilder().Property(XamlIlHelpers.hry(), new global::System.Func<global::System.WeakReference<object>, global::Avalonia.Data.Core.IPropertyInfo, global::Avalonia.Data.Core.Plugins.IPropertyAccessor>(PropertyInfoAccessorFactory.CreateInpcPropertyAccessor)).Build());
            XamlIlContext.Context<PostProcessing> context5 = context;
            context.ProvideTargetProperty = global::Avalonia.Controls.Button.CommandProperty;
            CompiledBinding bindingCloseCommand1 = bindingCloseCommand.ProvideValue(context5);
            context.ProvideTargetProperty = null;
            ((global::Avalonia.AvaloniaObject)button3).Bind(commandProp2, bindingCloseCommand1);
            ((global::Avalonia.Interactivity.Interactive)button2).AddHandler<global::Avalonia.Interactivity.CancelRoutedEventArgs>(global::Avalonia.Controls.ToolTip.ToolTipOpeningEvent, new global::System.EventHandler<global::Avalonia.Interactivity.CancelRoutedEventArgs>(context.RootObject.OnToolTipOpening), global::Avalonia.Interactivity.RoutingStrategies.Direct | global::Avalonia.Interactivity.RoutingStrategies.Bubble);
            global::Avalonia.Controls.ToolTip.SetTip(button2, "Cancel and close the form.");
            context.PopParent();
            ((global::System.ComponentModel.ISupportInitialize)btnCancel).EndInit();
            // footerStack refers to the same panel as thirdPanel, so every footer button ends up
            // in one row.
            Controls actionButtons = ((global::Avalonia.Controls.Panel)footerStack).Children;
            global::Avalonia.Controls.Button thirdButton = new global::Avalonia.Controls.Button();
            global::Avalonia.Controls.Button fourthBtn = thirdButton;
            ((global::System.ComponentModel.ISupportInitialize)thirdButton).BeginInit();
            ((global::Avalonia.Collections.AvaloniaList<global::Avalonia.Controls.Control>)actionButtons).Add(fourthBtn);
            global::Avalonia.Controls.Button button4 = fourthBtn;
            global::Avalonia.Controls.Button btnApply = button4;
            context.PushParent(btnApply);
            global::Avalonia.Controls.Button button5 = button4;
            ((global::Avalonia.StyledElement)button4).Name = "btnPostPApply";
            value = btnApply;
            context.AvaloniaNameScope.Register("btnPostPApply", value);
            ((global::Avalonia.StyledElement)button5).Classes.Add("outlineBtn");
            ((global::Avalonia.Controls.ContentControl)button5).Content = "Apply";
            global::Avalonia.Controls.Button button6 = button5;
            global::Avalonia.StyledProperty<global::System.Windows.Input.ICommand> commandProp3 = global::Avalonia.Controls.Button.CommandProperty;
            CompiledBindingExtension bindingApplyCommand = new CompiledBindingExtension(new CompiledBindingPathBuilder().Property(XamlIlHelpers.hsa(), new global::System.Func<global::System.WeakReference<object>, global::Avalonia.Data.Core.IPropertyInfo, global::Avalonia.Data.Core.Plugins.IPropertyAccessor>(PropertyInfoAccessorFactory.CreateInpcPropertyAccessor)).Build());
            XamlIlContext.Context<PostProcessing> context6 = context;
            context.ProvideTargetProperty = global::Avalonia.Controls.Button.CommandProperty;
            CompiledBinding bindingApplyCommand1 = bindingApplyCommand.ProvideValue(context6);
            context.ProvideTargetProperty = null;
            ((global::Avalonia.AvaloniaObject)button6).Bind(commandProp3, bindingApplyCommand1);
            ((global::Avalonia.Interactivity.Interactive)button5).AddHandler<global::Avalonia.Interactivity.CancelRoutedEventArgs>(global::Avalonia.Controls.ToolTip.ToolTipOpeningEvent, new global::System.EventHandler<global::Avalonia.Interactivity.CancelRoutedEventArgs>(context.RootObject.OnToolTipOpening), global::Avalonia.Interactivity.RoutingStrategies.Direct | global::Avalonia.Interactivity.RoutingStrategies.Bubble);
            global::Avalonia.Controls.ToolTip.SetTip(button5, "Apply changes.");
            context.PopParent();
            ((global::System.ComponentModel.ISupportInitialize)btnApply).EndInit();
            Controls closeButtons = ((global::Avalonia.Controls.Panel)footerStack).Children;
            global::Avalonia.Controls.Button button7 = new global::Avalonia.Controls.Button();
            global::Avalonia.Controls.Button fifth = button7;
            ((global::System.ComponentModel.ISupportInitialize)button7).BeginInit();
            ((global::Avalonia.Collections.AvaloniaList<global::Avalonia.Controls.Control>)closeButtons).Add(fifth);
            global::Avalonia.Controls.Button button8 = fifth;
            global::Avalonia.Controls.Button btnApplyClose = button8;
            context.PushParent(btnApplyClose);
            global::Avalonia.Controls.Button button9 = button8;
            ((global::Avalonia.StyledElement)button8).Name = "btnPostPApplyClose";
            value = btnApplyClose;
            context.AvaloniaNameScope.Register("btnPostPApplyClose", value);
            ((global::Avalonia.StyledElement)button9).Classes.Add("outlineBtn");
            ((global::Avalonia.Controls.ContentControl)button9).Content = "Apply and Close";
            global::Avalonia.Controls.Button button10 = button9;
            global::Avalonia.StyledProperty<global::System.Windows.Input.ICommand> commandProp4 = global::Avalonia.Controls.Button.CommandProperty;
            CompiledBindingExtension bindingApplyCloseCommand = new CompiledBindingExtension(new CompiledBindingPathBuilder().Property(XamlIlHelpers.hsc(), new global::System.Func<global::System.WeakReference<object>, global::Avalonia.Data.Core.IPropertyInfo, global::Avalonia.Data.Core.Plugins.IPropertyAccessor>(PropertyInfoAccessorFactory.CreateInpcPropertyAccessor)).Build());
            XamlIlContext.Context<PostProcessing> context7 = context;
            context.ProvideTargetProperty = global::Avalonia.Controls.Button.CommandProperty;
            CompiledBinding bindingApplyCloseCommand1 = bindingApplyCloseCommand.ProvideValue(context7);
            context.ProvideTargetProperty = null;
            ((global::Avalonia.AvaloniaObject)button10).Bind(commandProp4, bindingApplyCloseCommand1);
            ((global::Avalonia.Interactivity.Interactive)button9).AddHandler<global::Avalonia.Interactivity.CancelRoutedEventArgs>(global::Avalonia.Controls.ToolTip.ToolTipOpeningEvent, new global::System.EventHandler<global::Avalonia.Interactivity.CancelRoutedEventArgs>(context.RootObject.OnToolTipOpening), global::Avalonia.Interactivity.RoutingStrategies.Direct | global::Avalonia.Interactivity.RoutingStrategies.Bubble);
            global::Avalonia.Controls.ToolTip.SetTip(button9, "Apply changes and close the form.");
            context.PopParent();
            ((global::System.ComponentModel.ISupportInitialize)btnApplyClose).EndInit();
            // These pops unwind in reverse order: footer panel, grid, scroll viewer, and last the
            // window. Each pop comes just before the EndInit of the element it matches.
            context.PopParent();
            ((global::System.ComponentModel.ISupportInitialize)thirdPanel).EndInit();
            context.PopParent();
            ((global::System.ComponentModel.ISupportInitialize)grid1).EndInit();
            context.PopParent();
            ((global::System.ComponentModel.ISupportInitialize)outerScroll).EndInit();
            context.PopParent();
            ((global::System.ComponentModel.ISupportInitialize)windowTransparWin).EndInit();
            global::Avalonia.StyledElement topLevel;
            // The name scope is attached to the root only after every name has been registered.
            // Lookups by name on the window then resolve against this scope.
            if ((topLevel = trait1 as global::Avalonia.StyledElement) != null) {
                global::Avalonia.Controls.NameScope.SetNameScope(topLevel, context.AvaloniaNameScope);
            }
            // Complete seals the name scope. Any registration after this point is not part of the
            // finished scope.
            context.AvaloniaNameScope.Complete();
        }
    }
}
