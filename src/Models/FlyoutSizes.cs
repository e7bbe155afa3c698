/*
 * Holds width settings for flyouts and tabs in four size classes as observable properties, so that
 * setting one raises a change notification for bindings.
 */
using Avalonia;
using Avalonia.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using System.Xml.Serialization;


namespace AldeZa.Models
{
    public partial class FlyoutSizes : ObservableObject
    {
        /// <summary>
        /// Flyout width defaults fall from 50 at Small to 15 at XLarge, and tab width defaults
        /// below fall from 50 to 20.
        /// </summary>
        [ObservableProperty]
        private int _flyoutWidthSmall = 50;
        [ObservableProperty]
        private int _flyoutWidthMedium = 25;
        [ObservableProperty]
        private int _flyoutWidthLarge = 20;
        [ObservableProperty]
        private int _flyoutWidthXLarge = 15;
        [ObservableProperty]
        private int _tabsWidthSmall = 50;
        [ObservableProperty]
        private int _tabsWidthMedium = 40;
        [ObservableProperty]
        private int _tabsWidthLarge = 30;
        [ObservableProperty]
        private int _tabsWidthXLarge = 20;

    }
}
