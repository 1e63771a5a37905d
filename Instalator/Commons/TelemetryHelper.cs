/*
 * Returns the path of "Telemetria.rtf" in the folder of the first license with a local path, taken
 * from the first component that has any licenses.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Instalator.Commons
{
    public static class TelemetryHelper
    {
        public static string GetTelemetryLocalPath(IEnumerable<ComponentVersionExtended> components)
        {
            try
            {
                var componentWithLicense = components
                    .FirstOrDefault(component => component.ComponentVersion?.License?.Count > 0);
                if (componentWithLicense == null)
                    return string.Empty;
                return Path.GetDirectoryName(componentWithLicense.ComponentVersion.License
                    .FirstOrDefault(license => !string.IsNullOrEmpty(license.LocalPath))
                    .LocalPath) + "\\Telemetria.rtf";
            }
            catch (Exception)
            {
                // Also covers that component having no license with a local path: the null license
                // throws when its LocalPath is read, and the method returns an empty string.
                return string.Empty;
            }
        }
    }
}
