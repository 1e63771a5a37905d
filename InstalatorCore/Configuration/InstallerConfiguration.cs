using InstalatorCore.Components;
using InstalatorCore.Components.DatabaseEntities;
using InstalatorCore.Components.DatabaseEntities.Types;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace InstalatorCore.Configuration
{
    /// <summary>
    /// The product catalogue, one XML document: the newest installer version and its address, the telemetry licence,
    /// the screen texts, the SQL Server requirement, the table of Windows builds and the products.
    /// </summary>
    public class InstallerConfiguration
    {
        public string ClientVersion { get; set; }
        public string ClientUrlPath { get; set; }
        public string TelemetryPath { get; set; }

        [XmlElement]
        public List<GlobalMessage> GlobalMessage { get; set; } = new List<GlobalMessage>();

        [XmlElement("SqlRequirement")]
        public List<SqlRequirement> SqlRequirements { get; set; } = new List<SqlRequirement>();

        [XmlElement]
        public List<WindowsType> WindowsType { get; set; } = new List<WindowsType>();

        [XmlElement]
        public List<Component> Component { get; set; } = new List<Component>();

        public IEnumerable<ComponentVersion> GetComponentVersionTable()
        {
            return Component.SelectMany(p => p.ComponentVersion);
        }
    }
}
