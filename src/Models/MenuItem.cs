/*
 * Renders one menu entry as an HTML fragment wrapped in START/END marker comments built from its
 * key. Left, Right or empty positions produce accordion markup, Top or Bottom produce tab markup,
 * and a non-empty ConnectorKey adds flyout attributes resolved through ConnectionHelper.
 */
using System;
using System.Runtime.CompilerServices;
using System.Text;

namespace AldeZa.Models
{
    public class MenuItem
    {
        public MenuItem(string label, bool visible = true, string category = "Default")
        {
            // Only spaces are stripped after lowercasing, so "Camera Settings" becomes
            // "camerasettings" and is used as the element id; a null label throws here.
            this.Key = label.ToLowerInvariant().Replace(" ", "");
            this.Label = label;
            this.Visible = visible;
            this.ConnectorKey = string.Empty;
            this.FlyoutName = string.Empty;
            this.InnerContent = string.Empty;
            Category = category;
        }

        public string Key { get; }
        public string Label { get; }
        public bool Visible { get; set; }
        public string ConnectorKey { get; set; }
        public string FlyoutName { get; set; }
        public string InnerContent { get; set; }
        public string Category { get; set; }

        public string RenderMenuItem(string menuPos, CamPointConfig config)
        {
            var sb = new StringBuilder();
            string display = Visible ? "" : "style=\"display: none;\"";
            // The flyoutCheck class is added only when a connector key is set, matching the
            // attributes resolved below.
            string flyoutCheck = string.IsNullOrEmpty(ConnectorKey) ? "" : "flyoutCheck";
            string connectionAttributes = "";

            if (!string.IsNullOrEmpty(ConnectorKey))
            {
                connectionAttributes = ConnectionHelper.ResolveAccordion(ConnectorKey, config);
            }

            // The upper-cased key gives markers such as START_CAMERASETTINGS, paired with the END
            // marker written last.
            sb.AppendLine($"<!--START_{Key.ToUpper()}-->");
            // A menuPos matching neither branch writes no opening tags, so only the inner content
            // and closing tags follow.
            if (menuPos == "Right" || menuPos == "Left"  || string.IsNullOrEmpty(menuPos))
            {
                sb.AppendLine($"<h3 class=\"accordion\" {display} {connectionAttributes}>{Label}</h3>");
                sb.AppendLine($"<div {display} class=\"accPanel\" id=\"{Key}\">");
                sb.AppendLine($"    <div {display} class=\"accPanelInner {flyoutCheck}\" id=\"{Key}Panel\" data-valueText=\"{FlyoutName}\">");
            } else if (menuPos == "Top" || menuPos == "Bottom")
            {
                sb.AppendLine($"<div id=\"{Key}\" class=\"tabContent\" {display}>");
                sb.AppendLine($"<div {display} class=\"tabContentInner {flyoutCheck}\" id=\"{Key}Panel\" data-valueText=\"{FlyoutName}\">");
            }

            if (!string.IsNullOrEmpty(InnerContent))
            {
                sb.AppendLine(InnerContent);
            }


            // Both branches open exactly two divs, and these close them; the accordion heading is
            // already closed.
            sb.AppendLine($"</div></div>");
            sb.AppendLine($"<!--END_{Key.ToUpper()}-->");

            return sb.ToString();
        }
    }
}
