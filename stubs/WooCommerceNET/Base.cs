// Stand-in for the WooCommerceNET package (not served here): the endpoint helpers WCObject exposes.
namespace WooCommerceNET.WooCommerce.v3.Base;

/// <summary>A top-level collection such as "products" or "products/categories".</summary>
public class WCItem<T>(RestAPI api, string endpoint) where T : class
{
    public Task<List<T>> GetAll(Dictionary<string, string>? parms = null) => api.GetAllAsync<T>(endpoint, parms);
    public Task<T> Add(T item) => api.SendAsync<T>(HttpMethod.Post, endpoint, item);
    /// <summary>force = true deletes for good (categories, tags, attributes and terms need it).</summary>
    public Task<T> Delete(ulong? id, bool force = true) =>
        api.SendAsync<T>(HttpMethod.Delete, $"{endpoint}/{Id(id)}", null, Force(force));

    internal static ulong Id(ulong? id) => id ?? throw new ArgumentNullException(nameof(id), "The item has no id.");
    internal static Dictionary<string, string> Force(bool force) => new() { ["force"] = force ? "true" : "false" };
}

/// <summary>A collection under a parent item, such as "products/{id}/variations".</summary>
public class WCSubItem<T>(RestAPI api, string parentEndpoint, string child) where T : class
{
    private string Path(ulong? parentId) => $"{parentEndpoint}/{WCItem<T>.Id(parentId)}/{child}";

    public Task<List<T>> GetAll(ulong? parentId, Dictionary<string, string>? parms = null) => api.GetAllAsync<T>(Path(parentId), parms);
    public Task<T> Add(T item, ulong? parentId) => api.SendAsync<T>(HttpMethod.Post, Path(parentId), item);
    public Task<T> Delete(ulong? id, ulong? parentId, bool force = true) =>
        api.SendAsync<T>(HttpMethod.Delete, $"{Path(parentId)}/{WCItem<T>.Id(id)}", null, WCItem<T>.Force(force));
    /// <summary>POST {parent}/{id}/{child}/batch: creates, updates and deletes in one call (100 items at most).</summary>
    public Task<BatchResult<T>> UpdateRange(ulong? parentId, BatchObject<T> batch) =>
        api.SendAsync<BatchResult<T>>(HttpMethod.Post, $"{Path(parentId)}/batch", batch);
}

public class ProductEndpoint(RestAPI api) : WCItem<Product>(api, "products")
{
    public WCSubItem<Variation> Variations { get; } = new(api, "products", "variations");
}

public class AttributeEndpoint(RestAPI api) : WCItem<ProductAttribute>(api, "products/attributes")
{
    public WCSubItem<ProductAttributeTerm> Terms { get; } = new(api, "products/attributes", "terms");
}
