/*
 * Turns a menu connector key into client-side script that moves the camera to the connector's
 * chosen camera point and can also start an animation. Both public methods apply the same feature
 * gates and lookup. They differ only in output: one returns an HTML attribute string and the other
 * returns the bare script.
 */
namespace AldeZa.Models;

public static class ConnectionHelper
{
    public static string ResolveAccordion(string connKey, CamPointConfig config)
    {
        if (!config.AdvConnectionData.UseAdvConn ||
            !config.AdvConnectionData.UseConnInMenu ||
            string.IsNullOrEmpty(connKey))
            return "";

        // The first connector whose selected texture name equals the key wins, and later
        // duplicates are ignored.
        var connector = config.AllConnectors.FirstOrDefault
            (
                c => c.AdvConnection.SelectedTexture.Name == connKey
            );
        if (connector is not null)
            return "data-moveCamera=\"true\" " + "onClick=\"" + BuildConnectionPoint(connector, config) + "\"";
        return "";
    }

    public static string ResolveTabs(string connKey, CamPointConfig config)
    {
        if (!config.AdvConnectionData.UseAdvConn ||
            !config.AdvConnectionData.UseConnInMenu ||
            string.IsNullOrEmpty(connKey))
            return "";

        var connector = config.AllConnectors.FirstOrDefault
            (
                c => c.AdvConnection.SelectedTexture.Name == connKey
            );
        if (connector is not null)
            return BuildConnectionPoint(connector, config);
        return "";
    }
    
    private static string BuildConnectionPoint(Connector connector, CamPointConfig config)
    {
        // When no tween matches, the script is empty, so the attribute form still carries an empty
        // onClick.
        var camerapoint = config.AllTweens.FirstOrDefault
            (
                t => t.Name == connector.AdvConnection.SelectedCameraPoint?.Name
            );

        if (camerapoint is not null)
        {
            // Leading label characters are trimmed so only the value text goes between the
            // script's array brackets.
            var cameraPosition = camerapoint.TweenIoData.Position.AsSpan().TrimStart("Pos:");
            var cameraTarget = camerapoint.TweenIoData.Target.AsSpan().TrimStart("Targ:");

            var script = $"app.moveCamera([{cameraPosition}],[{cameraTarget}]);";

            // The delay is inserted as is after the animation name, for example
            // "app.setAnimation('Open', 500)".
            if (!string.IsNullOrEmpty(connector.AdvConnection.SelectedAnimation))
                script += $" app.setAnimation('{connector.AdvConnection.SelectedAnimation}', {config.AdvConnectionData.ObjAnimDelay})";

            return script;
        }

        return "";
    }

}
