using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;

namespace AldeZa.Views
{
    public partial class PostProcessing : Window
    {
        /// <summary>
        /// Builds a ContentControl whose content follows the path on the inherited DataContext and
        /// is drawn by contentTemplate.
        /// </summary>
        private static Control BuildContentHost(string contentPath, IDataTemplate contentTemplate)
        {
            var host = new ContentControl();
            // Binding without a source resolves against the host's DataContext, so content updates
            // when it changes.
            host.Bind(ContentControl.ContentProperty, new Binding(contentPath));
            host.ContentTemplate = contentTemplate;
            return host;
        }
    }
}
