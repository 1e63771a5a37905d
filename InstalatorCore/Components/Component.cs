using InstalatorCore.Components.DatabaseEntities;
using InstalatorCore.Components.DatabaseEntities.Types;
using InstalatorCore.Instal;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace InstalatorCore.Components
{
    /// <summary>
    /// A product of the catalogue with its versions.
    /// </summary>
    public class Component
    {
        public string Symbol { get; set; }
        public int DisplayOrder { get; set; }
        public string Description { get; set; }
        public bool SuggestSql { get; set; }
        public bool SuggestDemo { get; set; }
        public bool OwnProduct { get; set; }

        /// <summary>
        /// Names of the product's processes, without ".exe" and separated by ';'.
        /// </summary>
        public string ProcessNames { get; set; }

        [XmlElement]
        public List<ComponentVersion> ComponentVersion { get; set; } = new List<ComponentVersion>();
    }

    /// <summary>
    /// One installable version of a product.
    /// </summary>
    public class ComponentVersion
    {
        public int Id { get; set; }
        public string Symbol { get; set; }
        public string VersionName { get; set; }
        public string VersionNumber { get; set; }
        public bool IsBlocked { get; set; }

        /// <summary>
        /// How the installed product starts its DisplayName in the Windows uninstall list.
        /// </summary>
        public string RegistryDisplayName { get; set; }

        public Installation Installation { get; set; }
        public Requirement Requirement { get; set; }

        [XmlElement]
        public List<License> License { get; set; } = new List<License>();

        [XmlElement]
        public List<Message> Message { get; set; } = new List<Message>();

        [XmlElement]
        public List<Depends> Depends { get; set; } = new List<Depends>();
    }

    /// <summary>
    /// A product found installed on this machine.
    /// </summary>
    public class ProductDetails
    {
        public Version Version { get; set; }
        public string DisplayVersion { get; set; }
        public bool IsInstalled { get; set; }
    }
}
