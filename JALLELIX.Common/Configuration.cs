/*
 * Holds the settings of the service and its connectors and loads or saves them as XML in one fixed
 * file beside the program. JallelixConfiguration is the serialized object. JallelixConf keeps the
 * single current instance, which starts as all defaults until LoadFromFile replaces it with the
 * file's contents. The static Configuration class reads that same instance on every access. Code
 * elsewhere reads JallelixConf.Configuration at each use, so after a reload it sees the new values
 * without being told.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using JALLELIX.Common.Types;

namespace JALLELIX.Common
{
    /// <summary>Settings of the service and its connectors, kept as XML beside the program.</summary>
    public class JallelixConfiguration
    {
        /// <summary>
        /// The path is built again on every access from the application's base directory, not from
        /// the working directory.
        /// </summary>
        public static string FilePath
        {
            get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "JallelixConf.xml"); }
        }

        /// <summary>
        /// XmlSerializer builds the object with this constructor first and then sets only the
        /// elements found in the file, so any setting missing from an older file keeps the default
        /// given here.
        /// </summary>
        public string ConnectorVersion { get; set; } = "";
        public string ConnectionString { get; set; } = "";
        /// <summary>
        /// Used as SqlCommand.CommandTimeout, so it counts seconds; 30 matches the library's own
        /// default.
        /// </summary>
        public int ServerTimeout { get; set; } = 30;
        public string ExportFolder { get; set; } = "Export";
        public string ImportFolder { get; set; } = "Import";
        public string LicenceServerUrl { get; set; } = "";

        public string DefaultManufacturer { get; set; } = "";
        public string CompanyName { get; set; } = "";
        public string CompanyNIP { get; set; } = "";
        public string StoreSymbol { get; set; } = "";
        public string StoreSymbolAlternative { get; set; } = "";
        public string StorePostCode { get; set; } = "";
        public string StorePlace { get; set; } = "";
        public string StoreStreet { get; set; } = "";
        public string StoreNo { get; set; } = "";
        public string Tel { get; set; } = "";
        public string Fax { get; set; } = "";
        public string Email { get; set; } = "";
        public string DistributorCode { get; set; } = "";
        public string JM_PROD_NAME { get; set; } = "";

        public ClientExportRangeTypes ClientExportRangeType { get; set; }
        public MethodsIdentField MethodIdentClient { get; set; }
        public string ValueIdentClients { get; set; } = "";
        public string ClientFieldIdent { get; set; } = "";
        public MethodsIdentField MethodIdentProducts { get; set; }
        public string ValueIdentProducts { get; set; } = "";
        public string ProductFieldIdent { get; set; } = "";
        public string CompetitionProductsFieldIdent { get; set; } = "";
        public bool CanExportCompetitionProducts { get; set; }
        public bool UseProducerForCompetition { get; set; }
        public bool AllStoreExport { get; set; }
        public bool AllProducentsExport { get; set; }
        public string PriceRange { get; set; } = "";
        public string PriceRange2 { get; set; } = "";
        public string ExceptionManufacturer { get; set; } = "";
        public bool FillKsefIds { get; set; }
        public bool UseUnifiedWarehouseSelection { get; set; }
        public WarehouseSelectionScope WarehouseScope { get; set; }
        /// <summary>
        /// Each entry pairs a warehouse symbol of the database with an optional id that replaces it
        /// in exported files. It starts as an empty list, so a file without this element still
        /// gives an empty list, not null.
        /// </summary>
        public List<WarehouseSetting> SelectedWarehouses { get; set; } = new List<WarehouseSetting>();

        public string GlobalReportMode { get; set; } = "AGREGAT";
        public string GlobalReportDatabaseType { get; set; } = "Mag";
        public bool GlobalReportShowControlReports { get; set; }
        public bool GlobalReportShowResults { get; set; } = true;
        public bool GlobalReportShowTechnicalLog { get; set; }
        public bool GlobalReportDebugSql { get; set; }
        /// <summary>
        /// Has no initializer, so it stays null unless the file sets it.
        /// </summary>
        public string GlobalReportTestOnlyDatabase { get; set; }

        public bool IsAutomatOrdersImport { get; set; }
        public int AutomatImportInterval { get; set; } = 5;
        public bool IsAutomatReportsExport { get; set; }
        public List<DayOfWeek> ExportDays { get; set; } = new List<DayOfWeek>();
        public int ReportExportHour { get; set; }
        public int ReportExportMinute { get; set; }
        /// <summary>
        /// DateTime.MinValue (the default) is read by ExportRangeHelper as "no export yet", which
        /// makes the scheduled range start today.
        /// </summary>
        public DateTime LastExportDate { get; set; }

        /// <summary>
        /// Writes every public read-write property, including the lists, and replaces the whole
        /// file.
        /// </summary>
        public void SaveToFile()
        {
            // File.Create truncates an existing file, so a failure during Serialize can leave it
            // partly written.
            using (var stream = File.Create(FilePath))
                new XmlSerializer(typeof(JallelixConfiguration)).Serialize(stream, this);
        }

        /// <summary>
        /// A missing file gives a fresh object with the defaults above; nothing is written back to
        /// disk here. A malformed file makes Deserialize throw to the caller.
        /// </summary>
        internal static JallelixConfiguration Read()
        {
            if (!File.Exists(FilePath))
                return new JallelixConfiguration();
            using (var stream = File.OpenRead(FilePath))
                return (JallelixConfiguration)new XmlSerializer(typeof(JallelixConfiguration)).Deserialize(stream);
        }
    }

    /// <summary>A warehouse chosen for the export, with the branch id written for it instead of its symbol.</summary>
    public class WarehouseSetting
    {
        /// <summary>
        /// Stored as attributes, so each selected warehouse is one element with Symbol and
        /// AlternativeSymbol on it.
        /// </summary>
        [XmlAttribute] public string Symbol { get; set; }
        [XmlAttribute] public string AlternativeSymbol { get; set; }
    }
}

namespace JALLELIX.Common.Helpers
{
    public static class JallelixConf
    {
        /// <summary>
        /// Starts as defaults so readers never get null before LoadFromFile runs. The setter is
        /// private, so LoadFromFile is the only way to replace it.
        /// </summary>
        public static JallelixConfiguration Configuration { get; private set; } = new JallelixConfiguration();

        /// <summary>
        /// Replaces the whole object rather than copying values into it. Code that kept a reference
        /// to the old object goes on seeing the old settings.
        /// </summary>
        public static void LoadFromFile()
        {
            Configuration = JallelixConfiguration.Read();
        }
    }
}

namespace JALLELIX.Common.JallelixConf
{
    /// <summary>Static view of the current settings (the same state as Helpers.JallelixConf.Configuration).</summary>
    public static class Configuration
    {
        /// <summary>
        /// Looked up on every call, so each property below reflects the instance loaded most
        /// recently. The view is read-only and leaves out the folder, report and schedule settings.
        /// </summary>
        private static JallelixConfiguration Current { get { return Helpers.JallelixConf.Configuration; } }

        public static string ConnectorVersion { get { return Current.ConnectorVersion; } }
        public static string ConnectionString { get { return Current.ConnectionString; } }
        public static int ServerTimeout { get { return Current.ServerTimeout; } }
        public static string DefaultManufacturer { get { return Current.DefaultManufacturer; } }
        public static string CompanyName { get { return Current.CompanyName; } }
        public static string CompanyNIP { get { return Current.CompanyNIP; } }
        public static string StoreSymbol { get { return Current.StoreSymbol; } }
        public static string StoreSymbolAlternative { get { return Current.StoreSymbolAlternative; } }
        public static string StorePostCode { get { return Current.StorePostCode; } }
        public static string StorePlace { get { return Current.StorePlace; } }
        public static string StoreStreet { get { return Current.StoreStreet; } }
        public static string StoreNo { get { return Current.StoreNo; } }
        public static string Tel { get { return Current.Tel; } }
        public static string Fax { get { return Current.Fax; } }
        public static string Email { get { return Current.Email; } }
        public static string DistributorCode { get { return Current.DistributorCode; } }
        public static string JM_PROD_NAME { get { return Current.JM_PROD_NAME; } }
        public static ClientExportRangeTypes ClientExportRangeType { get { return Current.ClientExportRangeType; } }
        public static MethodsIdentField MethodIdentClient { get { return Current.MethodIdentClient; } }
        public static string ValueIdentClients { get { return Current.ValueIdentClients; } }
        public static string ClientFieldIdent { get { return Current.ClientFieldIdent; } }
        public static MethodsIdentField MethodIdentProducts { get { return Current.MethodIdentProducts; } }
        public static string ValueIdentProducts { get { return Current.ValueIdentProducts; } }
        public static string ProductFieldIdent { get { return Current.ProductFieldIdent; } }
        public static string CompetitionProductsFieldIdent { get { return Current.CompetitionProductsFieldIdent; } }
        public static bool CanExportCompetitionProducts { get { return Current.CanExportCompetitionProducts; } }
        public static bool UseProducerForCompetition { get { return Current.UseProducerForCompetition; } }
        public static bool AllStoreExport { get { return Current.AllStoreExport; } }
        public static bool AllProducentsExport { get { return Current.AllProducentsExport; } }
        public static string PriceRange { get { return Current.PriceRange; } }
        public static string PriceRange2 { get { return Current.PriceRange2; } }
        public static string ExceptionManufacturer { get { return Current.ExceptionManufacturer; } }
        public static bool FillKsefIds { get { return Current.FillKsefIds; } }
        public static bool UseUnifiedWarehouseSelection { get { return Current.UseUnifiedWarehouseSelection; } }
        public static WarehouseSelectionScope WarehouseScope { get { return Current.WarehouseScope; } }
    }
}
