/*
 * Code-behind for a window that loads its XAML layout, applies a numeric up-down wheel patch to
 * itself, closes from a click handler and cancels tooltips whenever user settings turn them off.
 */
using System.Reflection.Metadata;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Threading;
using MsBox.Avalonia;
using Avalonia.Media;
using Avalonia.Markup.Xaml;
using Avalonia.Media.Imaging;
using Avalonia.Input;
using AldeZa.Services;
using AldeZa.Models;
using System.Text.Json;
using WooCommerceNET;
using WooCommerceNET.WooCommerce.v3;
using Avalonia.Platform.Storage;
using AldeZa.Helpers;
using Avalonia.Markup.Xaml.Converters;
using AldeZa.ViewModels;
using System.Security.Cryptography;
using WooCommerceNET.WooCommerce.v3.Base;
using System.Linq.Expressions;
using System.Net.Http;
using System.Net.NetworkInformation;
using static System.Net.Mime.MediaTypeNames;

namespace AldeZa.Views
{
    public partial class ProductExport : Window
    {
        public ProductExport()
        {
            InitializeComponent();
            // Called after InitializeComponent so the patch is applied to the window once its XAML
            // content has been loaded.
            AldeZa.Helpers.NumericUpDownPatcher.PatchNumericUpDownWheel(this);
        }

        public void OnCloseClick(object sender, Avalonia.Interactivity.RoutedEventArgs e)
        {
            // Any exception thrown by Close is swallowed, so this click handler never throws.
            try
            {
                this.Close();
            }
            catch
            { }
        }

        private void OnToolTipOpening(object sender, Avalonia.Interactivity.CancelRoutedEventArgs e)
        {
            // The setting is read each time a tooltip opens, so toggling it takes effect without
            // reopening the window.
            if (!Helpers.SettingsManager.Instance.Current.UserSettings.AreTooltipsEnabled)
            {
                // Cancelling stops this tooltip from showing; when tooltips are enabled the event
                // is left untouched.
                e.Cancel = true;
                return;
            }
        }
    }
}
