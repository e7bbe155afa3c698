/*
 * Keeps menu items keyed by label and renders them as one HTML block between start and end
 * markers. Keys are labels lowercased with spaces removed, so adding the same label again replaces
 * the entry. A fixed set of default keys survives ClearExceptDefaults, gets its visibility from
 * project settings at render time, and renders before all other items.
 */
using System.Text;

namespace AldeZa.Models;

public class MenuItemManager
{
    private readonly Dictionary<string, MenuItem> _items = new();
    public IReadOnlyDictionary<string, MenuItem> Items => _items;

    private static readonly HashSet<string> DefaultKeys = new()
    {
        "lights",
        "tmexposure",
        "textures",
        "materials",
        "cameraviews",
        "animations",
        "cameras",
        "extras"
    };

    public void AddOrUpdate(string label, bool visible = true, string connKey = "",
        string flyoutName = "", string innerContent = "", string category = "Default")
    {
        // For example, "Camera Views" becomes "cameraviews", which is a default key.
        var key = label.ToLowerInvariant().Replace(" ", "");
        var item = new MenuItem(label, visible, category)
        {
            ConnectorKey = connKey,
            FlyoutName = flyoutName,
            InnerContent = innerContent
        };
        _items[key] = item;
    }

    public void Remove(string label)
    {
        var key = label.ToLowerInvariant().Replace(" ", "");
        _items.Remove(key);
    }

    public void ClearExceptDefaults()
    {
        // Default entries are set aside and put back, so every other entry is dropped while the
        // default items keep their instances.
        var keep = new Dictionary<string, MenuItem>();

        foreach (var kvp in _items)
        {
            if (DefaultKeys.Contains(kvp.Key))
                keep.Add(kvp.Key, kvp.Value);
        }

        _items.Clear();

        foreach (var kvp in keep)
        {
            _items[kvp.Key] = kvp.Value;
        }
    }

    public void ClearCategory(string category)
    {
        // The keys are collected into a list first, because removing from the dictionary while
        // enumerating it would throw. Category matching ignores case.
        var remove = _items
                        .Where
                        (
                            kvp => kvp.Value.Category.Equals
                                (
                                    category, StringComparison.OrdinalIgnoreCase
                                )
                        )
                        .Select
                        (
                            kvp => kvp.Key
                        )
                        .ToList();

        foreach (var key in remove)
            _items.Remove(key);
    }
    
    public string RenderAllMenuItems(string menuPos, ProjectConfig config, CamPointConfig camPointConfig)
    {
        var sb = new StringBuilder();
        sb.AppendLine("<!--START_MENU-->");


        foreach (var key in DefaultKeys)
        {
            if (!_items.TryGetValue(key, out var item)) continue;
        
            // For the keys listed here, visibility is overwritten from project settings on every
            // render, replacing any value given to AddOrUpdate. The extras item shows when either
            // help or scene export is enabled, and any other key keeps its current value.
            item.Visible = item.Key switch
            {
                "tmexposure" => config.IncExposureSlider,
                "lights" => config.IncLightSliders,
                "textures" => config.IncMappingSetup,
                "materials" => config.IncMatSetup,
                "animations" => config.AddAnimations,
                "cameraviews" => config.IncCameraPoints,
                "cameras" => config.IncSceneCameras,
                "extras" => config.IncHelp || config.IncSceneExport,
                _ => item.Visible
            };

            sb.AppendLine(item.RenderMenuItem(menuPos, camPointConfig));
        }
        

        // Filtering here uses the item's own Key rather than the dictionary key.
        foreach (var item in _items.Values.Where(i => !DefaultKeys.Contains(i.Key)))
        {
            sb.AppendLine(item.RenderMenuItem(menuPos, camPointConfig));
        }
        
        sb.AppendLine("<!--END_MENU-->");
        return sb.ToString();
    }
    
}
