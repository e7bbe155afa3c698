/*
 * Holds the editable state for one product job as a tree under MyWooConfig: REST connection
 * fields, a single product with its attributes, terms and variations, and a preset group. Every
 * class derives from CommunityToolkit's ObservableObject, but only fields marked
 * [ObservableProperty] raise PropertyChanged when reassigned. Plain auto-properties change
 * silently, and the nested ObservableCollections report their own item adds and removes. WooTerms
 * is the only class with logic: it loads its image from disk when asked.
 */
using System;
using System.ComponentModel;
using System.Text.Json.Serialization;
using Avalonia.Controls;
using Avalonia.Media.Imaging;
using CommunityToolkit.Mvvm.ComponentModel;
using System.Collections.ObjectModel;
using System.IO;
namespace AldeZa.Models
{
    public partial class MyWooConfig : ObservableObject { 

        /// <summary>
        /// The toolkit generates public RestData, Product and RestPreset properties from these
        /// underscore fields. Assigning a new object through them raises PropertyChanged; edits
        /// made inside the existing object do not.
        /// </summary>
        [ObservableProperty]
        private RestData _restData = new RestData();
        [ObservableProperty]
        private WooProduct _product = new WooProduct();
        [ObservableProperty]
        private RestPresetGroup _restPreset = new RestPresetGroup();
        /// <summary>
        /// This plain auto-property raises no notification when it changes. Its default text is an
        /// ordinary value, so any test for "nothing selected" has to compare against this exact
        /// string.
        /// </summary>
        public string SelectedSavedPreset { get; set; } = "Select Saved Preset";
        public MyWooConfig()
        {
        }



    }

    /// <summary>
    /// Derives from ObservableObject but declares no observable fields, so none of these properties
    /// notify when set.
    /// </summary>
    public class RestData : ObservableObject {

        public string WPUrl { get; set; } = string.Empty;
        public string WPUserName { get; set; } = string.Empty;
        public string WCSecretKey { get; set; } = string.Empty;
        public string WPPassword { get; set; } = string.Empty;
        public string WCSecret { get; set; } = string.Empty;
    }
    public partial class WooProduct : ObservableObject {

        public string Name{ get; set; } = string.Empty;
        public int PostStatus { get; set; } = 0;
        public double RegPrice { get; set; } = 0;
        public string SkuCode { get; set; } = string.Empty;
        public int ProductCategory { get; set; } = 0;
        public double Weight { get; set; } = 0;
        public double Height { get; set; } = 0;
        public double Length { get; set; } = 0;
        public double Width { get; set; } = 0;
        [ObservableProperty]
        private ObservableCollection<WooProductAttribute> _attributes = new ObservableCollection<WooProductAttribute>();
        [ObservableProperty]
        private ObservableCollection<WooProductVariation> _variations = new ObservableCollection<WooProductVariation>();
        public string ImageLink  {get; set; } = string.Empty;
        public string IFrameHtmlProduct { get; set; } = string.Empty;
        public string Description { get; set; } = string.Empty;
    }
    public partial class WooProductAttribute : ObservableObject
    {
        /// <summary>
        /// Stays Guid.Empty until it is assigned.
        /// </summary>
        public Guid SourceTextureId { get; set; }
        [ObservableProperty]
        private string _name = string.Empty;
        public string Type { get; set; } = "image";
        public bool AsArchive { get; set; } = true;
        public bool IsVisible { get; set; } = true;
        public bool UsedForVariations { get; set; } = true;
        [ObservableProperty]
        private ObservableCollection<WooTerms> _terms = new ObservableCollection<WooTerms>();
    }
    public class WooTerms : ObservableObject
    {

        public Guid SourceItemId { get; set; }
        public int ImageId { get; set; }
        /// <summary>
        /// Computed on every read. An empty path, or a path with no file behind it, gives null;
        /// otherwise a new Bitmap is built from the file each time. Repeated reads therefore reopen
        /// the file, and each Bitmap returned is separate from the last and held by the caller.
        /// ImageLink raises no notification, so a binding to this property does not refresh when
        /// the path changes.
        /// </summary>
        public Bitmap? ImageBitmap
        {
            get
            {
                if (string.IsNullOrEmpty(ImageLink) || !File.Exists(ImageLink))
                    return null;
                return new Bitmap(ImageLink);
            }
        }
        public string Name { get; set; } = string.Empty;
        public string ImageLink { get; set; } = string.Empty;
    }

    public partial class WooProductVariation : ObservableObject
    { 
    
        /// <summary>
        /// Among the scalar members, only Name and DownloadFilePath notify when they change.
        /// </summary>
        [ObservableProperty]
        private string _name = string.Empty; 
        public string NiceName { get; set; } = string.Empty;
        public string SkuCode { get; set; } = string.Empty;
        public string GlobalUniqueId { get; set; } = string.Empty;
        public int StockStatus { get; set; } = 0;
        public bool IsDownloadable { get; set; } = false;
        public bool IsVirtual { get; set; } = false;
        public bool IsEnabled { get; set; } = true;
        public string Description { get; set; } = string.Empty;
        public double RegularPrice { get; set; } = 0;
        public double SalePrice { get; set; } = 0;
        /// <summary>
        /// Null means no sale start is set; SaleEnd follows the same rule.
        /// </summary>
        public DateTimeOffset? SaleStart { get; set; } = null;
        public DateTimeOffset? SaleEnd { get; set; } = null;
        public int ShippingClass { get; set; } = 0;
        public double Weight { get; set; } = 0;
        public double Length { get; set; } = 0;
        public double Width { get; set; } = 0;
        public double Height { get; set; } = 0;
        [ObservableProperty]
        private string _downloadFilePath = string.Empty;
        /// <summary>
        /// Generated as WooVarAttribute. The collection reports item changes itself; the property
        /// notifies only when the whole collection object is replaced.
        /// </summary>
        [ObservableProperty]
        private ObservableCollection<WooVariatinAttributte> _wooVarAttribute = new ObservableCollection<WooVariatinAttributte>();

    }
    public class WooVariatinAttributte: ObservableObject
    {
        public int Id { get; set; }
        public string Name { get; set; } = string.Empty;
        public string Option { get; set; } = string.Empty;
    }
}
