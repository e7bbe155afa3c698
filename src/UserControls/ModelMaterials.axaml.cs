/*
 * Sets up a control listing assigned textures, object swaps and material names, giving each list
 * an item template built in code, and blocks its tooltips when the user's settings turn them off.
 */
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Input;
using Avalonia.Interactivity;
using AldeZa.Helpers;
using System.Text.Json;
//CommunityToolkit
using CommunityToolkit.Mvvm;
using CommunityToolkit.Mvvm.DependencyInjection;
using AldeZa.ViewModels;
using AldeZa.Models;

namespace AldeZa.UserControls;

public partial class ModelMaterials : UserControl
{
    public ModelMaterials()
    {
        InitializeComponent();
        // Named lists exist only after InitializeComponent loads the markup; each item template
        // gets a display path plus the names of its edit and remove commands.
        TexturesList.ItemTemplate = new FuncDataTemplate<AssignedTexture>((_, _) => MaterialTemplates.BuildMaterialItem("Features.NiceName", "EditTextureCommand", "RemoveTextureCommand"));
        SwapsList.ItemTemplate = new FuncDataTemplate<SwapObject>((_, _) => MaterialTemplates.BuildMaterialItem("Options.NiceName", "EditObjectSwapCommand", "RemoveObjectSwapCommand"));
        MaterialsItem.ItemTemplate = new FuncDataTemplate<string>((_, _) => MaterialTemplates.BuildMaterialLabel());
        NumericUpDownPatcher.PatchNumericUpDownWheel(this);
    }

    private void OnToolTipOpening(object? sender, CancelRoutedEventArgs e)
    {
        if (!SettingsManager.Instance.Current.UserSettings.AreTooltipsEnabled)
        {
            // The setting is read on every opening, so toggling it affects the next tooltip
            // without reloading the control.
            e.Cancel = true;
            return;
        }
    }
}
