using AldeZa.Helpers;
using AldeZa.Models;
using WooCommerceNET;
using WooCommerceNET.WooCommerce.v3;

namespace AldeZa.Services;

public interface IProductExportService
{
    Task<(List<Product> Products, List<ProductCategory> Categories, List<ProductAttribute> Attributes, List<ProductTag> Tags)> ConnectAndPopulate();
    void CancelConnect();
    Task<List<ProductAttribute>?> RemoveSelectedAttribute(ulong? attrId);
    Task<List<ProductAttributeTerm>?> RemoveSelectedTerm(ulong? termId, ulong? attrId);
    Task<List<ProductAttributeTerm>?> LoadAttributeTermsAsync(ulong? attrId);
    Task RemoveUploadedAttributes();
    Task<List<ProductAttribute>> GetAllAttributesFromSite();
    Task RemoveUploadedThings();
    Task ExportToWC();
    Task<List<WooProductVariation>> GenerateAllVariations();
}

/// <summary>
/// Talks to the WooCommerce shop of CurrentWooConfig.RestData (WPUrl, consumer key in
/// WCSecretKey, consumer secret in WCSecret). ExportToWC throws on a shop error (its caller shows
/// the message); the other calls show the error themselves and return empty or null.
/// </summary>
public class ProductExportService : IProductExportService
{
    private readonly AppState _appState;
    private readonly IProgressService _progress;
    private WCObject? _wc;
    private (string, string, string) _wcFor;

    // What ExportToWC created, so the Remove* calls delete only that. The config models have no
    // id fields, so these live as long as this service (register it as a singleton).
    private readonly List<ulong> _uploadedProducts = [];
    private readonly List<ulong> _createdAttributes = [];
    private readonly List<(ulong Attr, ulong Term)> _createdTerms = [];

    // Combo box orders of WooProduct.PostStatus and WooProductVariation.StockStatus.
    private static readonly string[] PostStatuses = ["draft", "pending", "private", "publish"];
    private static readonly string[] StockStatuses = ["instock", "outofstock", "onbackorder"];

    private MyWooConfig Config => _appState.CurrentWooConfig;

    public ProductExportService(AppState appState, IProgressService progress)
    {
        _appState = appState;
        _progress = progress;
    }

    /// <summary>One client per shop address and keys; CancelConnect cancels its running requests.</summary>
    private WCObject Shop()
    {
        var r = Config.RestData;
        var key = (r.WPUrl, r.WCSecretKey, r.WCSecret);
        if (_wc == null || _wcFor != key)
        {
            _wc = new WCObject(new RestAPI(r.WPUrl, r.WCSecretKey, r.WCSecret));
            _wcFor = key;
        }
        return _wc;
    }

    /// <summary>Runs a shop call; on an error tells the user and returns default (nothing on a cancel).</summary>
    private async Task<T?> Try<T>(Func<WCObject, Task<T>> call, string failText)
    {
        try
        {
            return await call(Shop());
        }
        catch (OperationCanceledException)
        {
            return default;
        }
        catch (Exception ex)
        {
            await DialogHelper.ShowMessage($"{failText}\n{ex.Message}", "WooCommerce");
            return default;
        }
    }

    public async Task<(List<Product> Products, List<ProductCategory> Categories, List<ProductAttribute> Attributes, List<ProductTag> Tags)> ConnectAndPopulate()
    {
        var all = await Try(async wc => (Products: await wc.Product.GetAll(), await wc.Category.GetAll(),
            await wc.Attribute.GetAll(), await wc.Tag.GetAll()), "Could not connect to the shop.");
        return all.Products == null ? ([], [], [], []) : all;
    }

    public void CancelConnect() => _wc?.API.CancelPendingRequests();

    public async Task<List<ProductAttribute>> GetAllAttributesFromSite()
        => await Try(wc => wc.Attribute.GetAll(), "Could not read the shop's attributes.") ?? [];

    public Task<List<ProductAttributeTerm>?> LoadAttributeTermsAsync(ulong? attrId)
        => attrId == null ? Task.FromResult<List<ProductAttributeTerm>?>([])
            : Try(wc => wc.Attribute.Terms.GetAll(attrId), "Could not read the attribute's terms.");

    public Task<List<ProductAttribute>?> RemoveSelectedAttribute(ulong? attrId)
        => Try(async wc =>
        {
            await wc.Attribute.Delete(attrId);
            _createdAttributes.Remove(attrId!.Value);
            return await wc.Attribute.GetAll();
        }, "Could not remove the attribute.");

    public Task<List<ProductAttributeTerm>?> RemoveSelectedTerm(ulong? termId, ulong? attrId)
        => Try(async wc =>
        {
            await wc.Attribute.Terms.Delete(termId, attrId);
            return await wc.Attribute.Terms.GetAll(attrId);
        }, "Could not remove the term.");

    public Task RemoveUploadedAttributes()
        => Try(async wc =>
        {
            foreach (var (attr, term) in _createdTerms.Where(t => !_createdAttributes.Contains(t.Attr)).ToList())
            {
                await IgnoreGone(() => wc.Attribute.Terms.Delete(term, attr));
                _createdTerms.Remove((attr, term));
            }
            foreach (var id in _createdAttributes.ToList())
            {
                // Deleting an attribute deletes its terms too.
                await IgnoreGone(() => wc.Attribute.Delete(id));
                _createdAttributes.Remove(id);
                _createdTerms.RemoveAll(t => t.Attr == id);
            }
            return true;
        }, "Could not remove the uploaded attributes.");

    public async Task RemoveUploadedThings()
    {
        await Try(async wc =>
        {
            foreach (var id in _uploadedProducts.ToList())
            {
                // A forced delete of a variable product deletes its variations too.
                await IgnoreGone(() => wc.Product.Delete(id));
                _uploadedProducts.Remove(id);
            }
            return true;
        }, "Could not remove the uploaded product.");
        await RemoveUploadedAttributes();
    }

    /// <summary>A delete of something already gone from the shop counts as done.</summary>
    private static async Task IgnoreGone<T>(Func<Task<T>> delete)
    {
        try { await delete(); }
        catch (WooCommerceException ex) when (ex.StatusCode == 404) { }
    }

    public async Task ExportToWC()
    {
        var wc = Shop();
        var product = Config.Product;
        _progress.Report(0);

        // Global attributes with their terms: the ones already on the shop (same name) are reused.
        var siteAttributes = await wc.Attribute.GetAll();
        var attributeIds = new Dictionary<WooProductAttribute, ulong>();
        foreach (var attr in product.Attributes)
        {
            var site = siteAttributes.FirstOrDefault(a => string.Equals(a.name, attr.Name, StringComparison.OrdinalIgnoreCase));
            if (site == null)
            {
                site = await wc.Attribute.Add(new ProductAttribute { name = attr.Name, type = attr.Type, has_archives = attr.AsArchive });
                siteAttributes.Add(site);
                _createdAttributes.Add(site.id!.Value);
            }
            attributeIds[attr] = site.id!.Value;

            // WooCommerce terms hold no image, so the terms' images are not sent.
            var siteTerms = await wc.Attribute.Terms.GetAll(site.id);
            foreach (var term in attr.Terms.Where(t => !siteTerms.Any(s => string.Equals(s.name, t.Name, StringComparison.OrdinalIgnoreCase))))
            {
                var added = await wc.Attribute.Terms.Add(new ProductAttributeTerm { name = term.Name }, site.id);
                _createdTerms.Add((site.id.Value, added.id!.Value));
            }
        }
        _progress.Report(40);

        bool variable = product.Variations.Count > 0;
        var created = await wc.Product.Add(new Product
        {
            name = product.Name,
            type = variable ? "variable" : "simple",
            status = PostStatuses.ElementAtOrDefault(product.PostStatus) ?? "draft",
            description = $"{product.IFrameHtmlProduct}\n{product.Description}".Trim(),
            sku = NullIfEmpty(product.SkuCode),
            regular_price = variable ? null : (decimal)product.RegPrice,
            weight = Positive(product.Weight),
            dimensions = new ProductDimension { length = Positive(product.Length), width = Positive(product.Width), height = Positive(product.Height) },
            categories = product.ProductCategory > 0 ? [new ProductCategoryLine { id = (ulong)product.ProductCategory }] : null,
            images = WebImage(product.ImageLink) is { } image ? [image] : null,
            attributes = product.Attributes.Select((a, i) => new ProductAttributeLine
            {
                id = attributeIds[a],
                position = i,
                visible = a.IsVisible,
                variation = a.UsedForVariations,
                options = a.Terms.Select(t => t.Name).ToList()
            }).ToList()
        });
        _uploadedProducts.Add(created.id!.Value);
        _progress.Report(50);

        var variations = product.Variations.Select((v, i) => ToVariation(v, i, attributeIds)).ToList();
        for (int done = 0; done < variations.Count; done += 100)
        {
            var result = await wc.Product.Variations.UpdateRange(created.id, new BatchObject<Variation> { create = variations.Skip(done).Take(100).ToList() });
            int failed = result.create?.Count(v => v.id is null or 0) ?? 0;
            if (failed > 0)
                throw new Exception($"The shop refused {failed} of the variations (a SKU used twice?).");
            _progress.Report(50 + 50.0 * Math.Min(done + 100, variations.Count) / variations.Count);
        }
        _progress.Report(0);
    }

    private Variation ToVariation(WooProductVariation v, int index, Dictionary<WooProductAttribute, ulong> attributeIds)
    {
        var chosen = v.WooVarAttribute
            .Select(va => (va, attr: Config.Product.Attributes.FirstOrDefault(a => a.Name == va.Name)))
            .Where(x => x.attr != null && attributeIds.ContainsKey(x.attr))
            .ToList();
        foreach (var (va, attr) in chosen)
            va.Id = (int)attributeIds[attr!];
        // The variation's image is the first of its chosen terms' images that is a web address.
        var image = chosen.Select(x => WebImage(x.attr!.Terms.FirstOrDefault(t => t.Name == x.va.Option)?.ImageLink)).FirstOrDefault(i => i != null);
        return new Variation
        {
            description = NullIfEmpty(v.Description),
            sku = NullIfEmpty(v.SkuCode),
            global_unique_id = NullIfEmpty(v.GlobalUniqueId),
            regular_price = (decimal)v.RegularPrice,
            sale_price = v.SalePrice > 0 ? (decimal)v.SalePrice : null,
            date_on_sale_from = v.SaleStart?.UtcDateTime,
            date_on_sale_to = v.SaleEnd?.UtcDateTime,
            status = v.IsEnabled ? "publish" : "private",
            @virtual = v.IsVirtual,
            downloadable = v.IsDownloadable,
            // Like images, a download is sent only when its file is a web address.
            downloads = v.IsDownloadable && IsWebAddress(v.DownloadFilePath)
                ? [new VariationDownload { name = Path.GetFileName(new Uri(v.DownloadFilePath).LocalPath), file = v.DownloadFilePath }]
                : null,
            stock_status = StockStatuses.ElementAtOrDefault(v.StockStatus) ?? "instock",
            weight = Positive(v.Weight),
            dimensions = new ProductDimension { length = Positive(v.Length), width = Positive(v.Width), height = Positive(v.Height) },
            image = image,
            attributes = chosen.Select(x => new VariationAttribute { id = (ulong)x.va.Id, name = x.va.Name, option = x.va.Option }).ToList(),
            menu_order = index
        };
    }

    /// <summary>
    /// The shop API takes images by address (src) and fetches them itself; local image files can't
    /// be uploaded through the v3 API, so an image is sent only when the configured value is an
    /// http(s) address and is left out otherwise.
    /// </summary>
    private static ProductImage? WebImage(string? link)
        => IsWebAddress(link) ? new ProductImage { src = link } : null;

    private static bool IsWebAddress(string? link)
        => Uri.TryCreate(link, UriKind.Absolute, out var uri) && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps);

    private static string? NullIfEmpty(string s) => string.IsNullOrWhiteSpace(s) ? null : s;

    private static decimal? Positive(double d) => d > 0 ? (decimal)d : null;

    /// <summary>
    /// One variation per combination of the terms of the attributes used for variations (the
    /// cartesian product), priced and sized like the product.
    /// </summary>
    public Task<List<WooProductVariation>> GenerateAllVariations()
    {
        var product = Config.Product;
        var attributes = product.Attributes.Where(a => a.UsedForVariations && a.Terms.Count > 0).ToList();
        if (attributes.Count == 0)
            return Task.FromResult(new List<WooProductVariation>());

        IEnumerable<List<(WooProductAttribute Attr, WooTerms Term)>> combinations = [[]];
        foreach (var attr in attributes)
            combinations = combinations.SelectMany(c => attr.Terms.Select(t => new List<(WooProductAttribute, WooTerms)>(c) { (attr, t) })).ToList();

        return Task.FromResult(combinations.Select(c =>
        {
            string name = string.Join(" / ", c.Select(x => x.Term.Name));
            return new WooProductVariation
            {
                Name = name,
                NiceName = name,
                RegularPrice = product.RegPrice,
                Weight = product.Weight,
                Length = product.Length,
                Width = product.Width,
                Height = product.Height,
                WooVarAttribute = new(c.Select(x => new WooVariatinAttributte { Name = x.Attr.Name, Option = x.Term.Name }))
            };
        }).ToList());
    }
}
