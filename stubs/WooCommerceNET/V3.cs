// Stand-in for the WooCommerceNET package (not served here): the v3 types and endpoints AldeZa uses.
// Property names are the WooCommerce REST API's JSON field names; unset (null) fields are not sent.
using Newtonsoft.Json;
using WooCommerceNET.WooCommerce.v3.Base;

namespace WooCommerceNET.WooCommerce.v3;

public class WCObject(RestAPI api)
{
    public RestAPI API { get; } = api;
    public ProductEndpoint Product { get; } = new(api);
    public WCItem<ProductCategory> Category { get; } = new(api, "products/categories");
    public WCItem<ProductTag> Tag { get; } = new(api, "products/tags");
    public AttributeEndpoint Attribute { get; } = new(api);
}

public class Product
{
    public ulong? id { get; set; }
    public string? name { get; set; }
    /// <summary>"simple" or "variable".</summary>
    public string? type { get; set; }
    /// <summary>"draft", "pending", "private" or "publish".</summary>
    public string? status { get; set; }
    public string? description { get; set; }
    public string? sku { get; set; }
    public decimal? regular_price { get; set; }
    public decimal? weight { get; set; }
    public ProductDimension? dimensions { get; set; }
    public List<ProductCategoryLine>? categories { get; set; }
    public List<ProductImage>? images { get; set; }
    public List<ProductAttributeLine>? attributes { get; set; }
}

public class ProductDimension
{
    public decimal? length { get; set; }
    public decimal? width { get; set; }
    public decimal? height { get; set; }
}

public class ProductCategoryLine
{
    public ulong? id { get; set; }
}

public class ProductImage
{
    public string? src { get; set; }
}

/// <summary>An attribute as set on a product: a global one by id.</summary>
public class ProductAttributeLine
{
    public ulong? id { get; set; }
    public int? position { get; set; }
    public bool? visible { get; set; }
    /// <summary>Used for variations.</summary>
    public bool? variation { get; set; }
    public List<string>? options { get; set; }
}

public class ProductCategory
{
    public ulong? id { get; set; }
    public string? name { get; set; }
}

public class ProductTag
{
    public string? name { get; set; }
}

public class ProductAttribute
{
    public ulong? id { get; set; }
    public string? name { get; set; }
    public string? type { get; set; }
    public bool? has_archives { get; set; }
}

public class ProductAttributeTerm
{
    public ulong? id { get; set; }
    public string? name { get; set; }
}

public class Variation
{
    public ulong? id { get; set; }
    public string? description { get; set; }
    public string? sku { get; set; }
    public string? global_unique_id { get; set; }
    public decimal? regular_price { get; set; }
    public decimal? sale_price { get; set; }
    public DateTime? date_on_sale_from { get; set; }
    public DateTime? date_on_sale_to { get; set; }
    /// <summary>"publish" (enabled) or "private" (disabled).</summary>
    public string? status { get; set; }
    [JsonProperty("virtual")] public bool? @virtual { get; set; }
    public bool? downloadable { get; set; }
    public List<VariationDownload>? downloads { get; set; }
    /// <summary>"instock", "outofstock" or "onbackorder".</summary>
    public string? stock_status { get; set; }
    public decimal? weight { get; set; }
    public ProductDimension? dimensions { get; set; }
    public ProductImage? image { get; set; }
    public List<VariationAttribute>? attributes { get; set; }
    public int? menu_order { get; set; }
}

public class VariationAttribute
{
    public ulong? id { get; set; }
    public string? name { get; set; }
    public string? option { get; set; }
}

public class VariationDownload
{
    public string? name { get; set; }
    public string? file { get; set; }
}

/// <summary>Body of a batch call: items to create.</summary>
public class BatchObject<T>
{
    public List<T>? create { get; set; }
}

/// <summary>Answer of a batch call: the created items.</summary>
public class BatchResult<T>
{
    public List<T>? create { get; set; }
}
