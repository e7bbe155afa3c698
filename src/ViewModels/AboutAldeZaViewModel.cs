/*
 * Gathers read-only application details for an about view, read once in the constructor from the
 * entry assembly's attributes.
 */
using System.Reflection;

namespace AldeZa.ViewModels
{
    public class AboutAldeZaViewModel : ViewModelBase
    {
        public string AppName { get; }
        public string Version { get; }
        public string Company { get; }
        public string Description { get; }

        public AboutAldeZaViewModel()
        {
            // GetEntryAssembly can return null, so every lookup below is null-conditional and each
            // property falls through to a literal default instead.
            var assembly = Assembly.GetEntryAssembly();
            AppName = assembly?.GetCustomAttribute<AssemblyTitleAttribute>()?.Title
                      ?? assembly?.GetName().Name
                      ?? "AldeZa";
            // The informational version is tried before the numeric assembly version.
            Version = assembly?.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion
                      ?? assembly?.GetName().Version?.ToString()
                      ?? "2.0.0.0";
            Company = assembly?.GetCustomAttribute<AssemblyCompanyAttribute>()?.Company
                      ?? "Ixteria Art";
            Description = assembly?.GetCustomAttribute<AssemblyDescriptionAttribute>()?.Description
                      ?? "";
        }
    }
}
