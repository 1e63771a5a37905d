using NLog;
using System;
using System.IO;
using System.Linq;
using System.Reflection;

namespace InstalatorCore.Windows
{
    /// <summary>
    /// Writes a resource embedded in the program beside it, and deletes it; neither throws.
    /// </summary>
    public static class EmbeddedResourceExtractor
    {
        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// The resource is taken from whichever loaded assembly holds it under that name, the program
        /// first; the file goes to the program's folder, as a task after a restart may start the
        /// program in another working folder.
        /// </summary>
        public static void ExtractAndSaveResource(string manifestResourceName, string fileName)
        {
            try
            {
                var assembly = new[] { Assembly.GetEntryAssembly() }.Concat(AppDomain.CurrentDomain.GetAssemblies())
                    .Where(p => p != null && !p.IsDynamic)
                    .FirstOrDefault(p => p.GetManifestResourceNames().Contains(manifestResourceName));
                if (assembly == null)
                {
                    _logger.Warn($"Brak zasobu {manifestResourceName}");
                    return;
                }

                using (var resource = assembly.GetManifestResourceStream(manifestResourceName))
                using (var file = File.Create(GetPath(fileName)))
                {
                    resource.CopyTo(file);
                }
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                _logger.Error(ex, $"Nie udało się zapisać {fileName}");
            }
        }

        public static void DeleteResource(string fileName)
        {
            try
            {
                File.Delete(GetPath(fileName));
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                _logger.Error(ex, $"Nie udało się usunąć {fileName}");
            }
        }

        private static string GetPath(string fileName) => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, fileName);
    }
}
