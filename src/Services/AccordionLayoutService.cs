/*
 * Builds pieces of panel HTML as strings and returns them in a dictionary keyed by role: "Toggle",
 * "MainMenu" and "Content", plus "TabsMenu" in the nested tab service. Both services implement the
 * same layout interface and follow one pattern: a toggle button whose two arrow spans swap
 * visibility by position, an opening wrapper div named after the position, and a content wrapper.
 * The wrapper divs are left open and end in comment markers, so these chunks only form complete
 * markup once combined with other markup.
 */
using System.Collections.Generic;

namespace AldeZa.Services
{
    public class AccordionLayoutService : IMenuLayoutService
    {
        public Dictionary<string, string> RenderMainMenu(string position, IEnumerable<Models.MenuItem> items, Models.CamPointConfig config)
        {
            var templateChunks = new Dictionary<string, string>();
            // Arrow handle
            var toggle = new System.Text.StringBuilder();
            toggle.AppendLine("<!--START_PANEL_TOGGLE-->");
            toggle.AppendLine($"<div id=\"{position}Toggle\">");
            toggle.AppendLine("    <button class=\"button\" id=\"toggleButton\" onclick=\"panelToggle(this)\">");
            // Note: visibility hiding arrow
            if (position == "left")
            {
                toggle.AppendLine("        <span class=\"arrow left panelTogglers hidden\"></span>");
                toggle.AppendLine("        <span class=\"arrow right panelTogglers\"></span>");
            }
            else
            {
                toggle.AppendLine("        <span class=\"arrow left panelTogglers\"></span>");
                toggle.AppendLine("        <span class=\"arrow right panelTogglers hidden\"></span>");
            }
            toggle.AppendLine("    </button>");
            toggle.AppendLine("</div>");
            toggle.AppendLine("<!--END_PANEL_TOGGLE-->");
            templateChunks["Toggle"] = toggle.ToString();
            // Panel Container Header
            var mainMenu = new System.Text.StringBuilder();
            mainMenu.AppendLine("<!--START_MAINMENU-->");
            // The position becomes this div's id and, with "Toggle" appended, the toggle div's id,
            // so it must work as an HTML id; the chunk ends in a marker with no trailing newline.
            mainMenu.AppendLine($"<div id=\"{position}\">");
            mainMenu.Append("<!--START_PANEL_TOGGLE-->");
            templateChunks["MainMenu"] = mainMenu.ToString();
            // Content Accordion Wrapper
            var content = new System.Text.StringBuilder();
            content.AppendLine("<!--START_PANEL_CONTENT-->");
            content.AppendLine("<div id=\"accordionSetup\">");
            content.Append("<!--MID_PANEL_CONTENT-->");
            templateChunks["Content"] = content.ToString();
            return templateChunks;
        }

        /// <summary>
        /// Nested inside the accordion service but a separate implementation of the same interface
        /// that adds a tab bar built from the items.
        /// </summary>
        public class TabLayoutService : IMenuLayoutService
        {
            public Dictionary<string, string> RenderMainMenu(string position, IEnumerable<Models.MenuItem> items, Models.CamPointConfig config)
            {
                var templateChunks = new Dictionary<string, string>();

                // Arrow handle
                var toggle = new System.Text.StringBuilder();
                toggle.AppendLine("<!--START_PANEL_TOGGLE-->");
                toggle.AppendLine($"<div id=\"{position}Toggle\">");
                toggle.AppendLine("    <button class=\"button\" id=\"toggleButton\" onclick=\"panelToggle(this)\">");
                // Only "top" starts with the down arrow visible and the up arrow hidden; every
                // other position starts the other way round.
                if (position == "top")
                {
                    toggle.AppendLine("        <span class=\"arrow down panelTogglers\"></span>");
                    toggle.AppendLine("        <span class=\"arrow up panelTogglers hidden\"></span>");
                }
                else
                {
                    toggle.AppendLine("        <span class=\"arrow up panelTogglers\"></span>");
                    toggle.AppendLine("        <span class=\"arrow down panelTogglers hidden\"></span>");
                }
                toggle.AppendLine("    </button>");
                toggle.AppendLine("</div>");
                toggle.AppendLine("<!--END_PANEL_TOGGLE-->");
                templateChunks["Toggle"] = toggle.ToString();

                // Tabs bar
                var tabsMenu = new System.Text.StringBuilder();
                tabsMenu.AppendLine("<!--START_TABS_MENU-->");
                tabsMenu.AppendLine("<div id=\"tabs\">");
                // One button per item in enumeration order; a null sequence throws here, while an
                // empty one leaves only the close button.
                foreach (var item in items)
                {
                    // Invisible items are still emitted, only hidden by an inline style, so their
                    // keys stay in the markup.
                    var hidden = item.Visible ? "" : "style=\"display: none;\"";
                    // Script text returned for the item's connector key is placed in onclick right
                    // after the openTab call, so both run on the same click.
                    var extraScripts = Models.ConnectionHelper.ResolveTabs(item.ConnectorKey, config);

                    tabsMenu.AppendLine($"<button class=\"tablink\" onclick=\"openTab('{item.Key}', this, '{position}');{extraScripts}\"{hidden}>{item.Label}</button>");
                }
                // The close button is always added after the items and passes the position to
                // closeAllTabs.
                tabsMenu.AppendLine($"<button class=\"tablink\" id=\"closeButt\" onclick=\"closeAllTabs('{position}')\"><span>+</span></button>");
                tabsMenu.AppendLine("</div>");
                tabsMenu.AppendLine("<!--END_TABS_MENU-->");
                templateChunks["TabsMenu"] = tabsMenu.ToString();

                // Main wrapper
                var mainMenu = new System.Text.StringBuilder();
                mainMenu.AppendLine("<!--START_MAINMENU-->");
                mainMenu.AppendLine($"<div id=\"{position}\">");
                mainMenu.Append("<!--START_PANEL_TOGGLE-->");
                templateChunks["MainMenu"] = mainMenu.ToString();

                // Content wrapper
                var content = new System.Text.StringBuilder();
                content.AppendLine("<!--START_PANEL_CONTENT-->");
                content.AppendLine("<div id=\"tabSetup\">");
                content.Append("<!--MID_PANEL_CONTENT-->");
                templateChunks["Content"] = content.ToString();

                return templateChunks;
            }
        }
    }
}
