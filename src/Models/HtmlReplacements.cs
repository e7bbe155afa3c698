using Avalonia;
using Avalonia.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using System.Xml.Serialization;


namespace AldeZa.Models
{
    /// <summary>
    /// Represents user-defined code and embedded content that can be included in HTML documents or scripts.
    /// </summary>
    /// <remarks>The HtmlReplacements class provides properties for storing custom code and arbitrary HTML, CSS or
    /// JavaScript to be inserted into the head or footer of a document, as well as loader settings. Changes to any
    /// property are automatically raised via the PropertyChanged event, supporting data binding scenarios.</remarks>
    public partial class HtmlReplacements : ObservableObject
    {
        /// <summary>
        /// Every string starts empty rather than null, so reading the defaults never yields null
        /// and needs no null check.
        /// </summary>
        [ObservableProperty]
        private string _userHeaderCode = string.Empty;
        [ObservableProperty]
        private string _headUserImports = string.Empty;
        [ObservableProperty]
        private string _userFooterCode = string.Empty;
        [ObservableProperty]
        private string _projCopyrightText = string.Empty;
        [ObservableProperty]
        private string _userCssCode = string.Empty;
        /// <summary>
        /// Setting this flag does not clear the loader HTML or CSS below; each value is kept on its
        /// own.
        /// </summary>
        [ObservableProperty]
        private bool _loaderDisableCb;
        [ObservableProperty]
        private string _loaderHtmlText = string.Empty;
        [ObservableProperty]
        private string _loaderCustomCss = string.Empty;
        [ObservableProperty]
        private string _userJsCode = string.Empty;
    }
}
