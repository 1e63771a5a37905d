/*
 * Holds shared metadata and settings types. FieldAttribute steers how the serializer formats or
 * skips each field, and the feature classes describe what a connector offers for export and
 * import. Several enums give alternative names to the same numeric values, so labels used by
 * different connectors resolve to the same member.
 */
using System;
using System.Collections.Generic;

namespace JALLELIX.Common.Types
{
    /// <summary>Describes how a field of a file structure is written and read.</summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class FieldAttribute : Attribute
    {
        /// <summary>
        /// A positive Length truncates string output; zero means no limit.
        /// </summary>
        public int Length { get; set; }
        public int Prec { get; set; }
        /// <summary>
        /// Scale fixes the decimal places of decimal output, rounding midpoints away from zero;
        /// zero leaves the value unrounded.
        /// </summary>
        public int Scale { get; set; }
        public bool Required { get; set; }
        /// <summary>
        /// IsNonExported drops the field from both text lines and XML elements.
        /// </summary>
        public bool IsNonExported { get; set; }
        /// <summary>
        /// Writes an empty field for a zero decimal, or for any value whose invariant text is "0".
        /// </summary>
        public bool ReplaceZeroToEmptyString { get; set; }
        /// <summary>
        /// A non-null value marks the record as a message written as XML, and names the child
        /// elements of a list field.
        /// </summary>
        public string ItemElementName { get; set; }
    }

    public class ExportSettingsType
    {
        public DateTime DateFrom { get; set; }
        public DateTime DateTo { get; set; }
    }

    public class ConnectorFeatures
    {
        public ExportFeatures ExportFeatures { get; set; }
        public ImportFeatures ImportFeatures { get; set; }
    }

    public class ExportFeatures
    {
        public bool IsExportFileService { get; set; }
        public bool ApplyPriceSettingsToAllExportFiles { get; set; }
        public List<string> ExportFileKinds { get; set; }
        public List<string> ExportOnDemandFileKinds { get; set; }
        public bool IsCustomerExportSettings { get; set; }
        public bool IsExportCompetitionProducts { get; set; }
        public bool IsDocumentRPSSumLine { get; set; }
        public WarehouseSelectionMode WarehouseSelectionMode { get; set; }
        public ConnectorSettingMode StoreSymbolAlternativeMode { get; set; }
        public ConnectorSettingMode ProductMappingMode { get; set; }
        public ConnectorSettingMode StoreIsAShopMode { get; set; }
        public ConnectorSettingMode AnonimizedCustomerMode { get; set; }
        public ConnectorSettingMode FillKsefIdsMode { get; set; }
    }

    public class ImportFeatures
    {
        public bool IsImportOrderService { get; set; }
        public bool IsImportMobileOrderService { get; set; }
    }

    public enum WarehouseSelectionMode { WarehouseSymbol, SelectWarehouses, MultiChoice }

    public enum ConnectorSettingMode { Hidden, Visible, WarehouseMode }

    public enum WarehouseSelectionScope { All, Selected }

    // The connectors name the same customer ranges differently: the members of one meaning share one value.
    public enum ClientExportRangeTypes
    {
        All = 0, WybranaFirma = All,
        Current = 1, PowiazaniZeSprzedaza = Current,
        Custom = 2, WszyscyPracownicy = Custom
    }

    public enum MethodsIdentField
    {
        /// <summary>
        /// For product filtering, Exactly gives '=', Like gives a 'like' pattern and AllProducts an
        /// 'in(...)' list. Client filtering uses '=' only for Exactly and 'like' for the other two.
        /// </summary>
        Exactly = 0, rówsię = Exactly,
        Like = 1,
        AllProducts = 2, listaWartosci = AllProducts
    }

    public enum PriceExportMode
    {
        /// <summary>
        /// Aliases share numbers, so ZeroNetPrice is stored and compared as NotExport (1); the
        /// other pairs work the same way.
        /// </summary>
        Export = 0,
        NotExport = 1, ZeroNetPrice = NotExport,
        WholesalePrice = 2, ReplaceNetPriceWithPurchasePrice = WholesalePrice,
        ExportWithoutPrice = 3, ZeroPurchasePrice = ExportWithoutPrice
    }
}
