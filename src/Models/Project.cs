/*
 * Holds one project's descriptive data in settable properties, with defaults set when an instance
 * is created: a new Guid, the local current time, the logged-in user name, and the executing
 * assembly's name and version.
 */
using System;
using System.Reflection;

namespace AldeZa.Models
{
    public class Project
    {
        public Guid Id { get; set; } = Guid.NewGuid();
        public bool IsSaved { get; set; }
        public string Name { get; set; } = string.Empty;
        public DateTime CreatedAt { get; set; } = DateTime.Now;
        public string Author { get; set; } = Environment.UserName;
        public string CreatedWith { get; set; } = Assembly.GetExecutingAssembly().GetName().Name!;
        /// <summary>
        /// If the assembly carries no version, the text Unknown is stored instead.
        /// </summary>
        public string ApplicationVersion { get; set; } = Assembly.GetExecutingAssembly().GetName().Version?.ToString() ?? "Unknown";
        public string FullPath { get; set; } = string.Empty;
        public string ProjectFolders { get; set; } = string.Empty;
        public string SourceFolders { get; set; } = string.Empty;
        public string SourceFiles { get; set; } = string.Empty;
        public string MyStream { get; set; } = string.Empty;
        public string SavedProjectFilePath { get; set; } = string.Empty;
    }
}
