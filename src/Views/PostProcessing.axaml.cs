using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;

using AldeZa.Helpers;

namespace AldeZa.Views;

public partial class PostProcessing : Window
{
    [GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "12.1.0.0")]
    internal CheckBox enablePostProcessing;
    [GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "12.1.0.0")]
    internal ListBox MyListBox;
    [GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "12.1.0.0")]
    internal Button btnCancel;
    [GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "12.1.0.0")]
    internal Button btnPostPApply;
    [GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "12.1.0.0")]
    internal Button btnPostPApplyClose;
    public PostProcessing()
    {
        InitializeComponent();
        NumericUpDownPatcher.PatchNumericUpDownWheel(this);
    }

    private void OnToolTipOpening(object? sender, CancelRoutedEventArgs e)
    {
        if (!SettingsManager.Instance.Current.UserSettings.AreTooltipsEnabled)
        {
            e.Cancel = true;
            return;
        }
    }
    [GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "12.1.0.0"),ExcludeFromCodeCoverage]public void InitializeComponent(bool loadXaml = true)
    {
        if (loadXaml) 
        {
            AvaloniaXamlLoader.Load(this);
        }
        var scope = this.FindNameScope();
        enablePostProcessing = scope?.Find<global::Avalonia.Controls.CheckBox>("enablePostProcessing");
        MyListBox = scope?.Find<global::Avalonia.Controls.ListBox>("MyListBox");
        btnCancel = scope?.Find<global::Avalonia.Controls.Button>("btnCancel");
        btnPostPApply = scope?.Find<global::Avalonia.Controls.Button>("btnPostPApply");
        btnPostPApplyClose = scope?.Find<global::Avalonia.Controls.Button>("btnPostPApplyClose");
    }
}
