/*
 * Turns the catalogue's XML text into an InstallerConfiguration, then points each version's
 * installer and licence files under the given folder. For example, folder C:\cat and path
 * pkg\a.exe give C:\cat\pkg\a.exe. A path that is already rooted comes back unchanged, because
 * Path.Combine returns a rooted second argument as it is.
 */
using InstalatorCore.Configuration;
using System.IO;
using System.Xml.Serialization;

namespace InstalatorCore.Catalogue.Abstract
{
    /// <summary>
    /// Maps the catalogue's XML onto its classes and roots each relative local file path (installers
    /// and licences) at the given folder.
    /// </summary>
    internal static class CatalogueDocument
    {
        /// <summary>
        /// Built once and reused, because constructing an XmlSerializer generates its mapping code.
        /// </summary>
        private static readonly XmlSerializer _serializer = new XmlSerializer(typeof(InstallerConfiguration));

        public static InstallerConfiguration Read(string text, string folder)
        {
            InstallerConfiguration configuration;
            using (var reader = new StringReader(text))
            {
                configuration = (InstallerConfiguration)_serializer.Deserialize(reader);
            }

            foreach (var version in configuration.GetComponentVersionTable())
            {
                // A version without an Installation element has no installer file, so only its
                // licences are rooted.
                if (version.Installation != null)
                {
                    version.Installation.LocalPath = Root(folder, version.Installation.LocalPath);
                }

                version.License.ForEach(p => p.LocalPath = Root(folder, p.LocalPath));
            }

            return configuration;
        }

        private static string Root(string folder, string path)
        {
            // Null or empty paths stay as they are, so a missing file never turns into the folder
            // path.
            return string.IsNullOrEmpty(path) ? path : Path.Combine(folder, path);
        }
    }
}
