namespace InstalatorCore.Components.DatabaseEntities
{
    /// <summary>
    /// A licence document of a version: downloaded from UrlPath to LocalPath, chosen by Variant.
    /// </summary>
    public class License
    {
        public string UrlPath { get; set; }
        public string LocalPath { get; set; }
        public string Variant { get; set; }
    }

    /// <summary>
    /// A note shown when a version is ticked; the one with key 0 is the default.
    /// </summary>
    public class Message
    {
        public int MessageKey { get; set; }
        public string Content { get; set; }
    }

    /// <summary>
    /// A dependency of a version on the version whose Id is DependencyId.
    /// </summary>
    public class Depends
    {
        public int DependencyId { get; set; }
        public bool AutoSelection { get; set; }
        public bool PromptSelection { get; set; }
    }

    /// <summary>
    /// A screen text in one language, addressed by its key.
    /// </summary>
    public class GlobalMessage
    {
        public int LanguageId { get; set; }
        public int MessageKey { get; set; }
        public string Content { get; set; }
    }

    /// <summary>
    /// The SQL Server that the products need: the lowest version and the editions (comma-separated).
    /// </summary>
    public class SqlRequirement
    {
        public string Editions { get; set; }
        public string MinVersion { get; set; }
    }
}
