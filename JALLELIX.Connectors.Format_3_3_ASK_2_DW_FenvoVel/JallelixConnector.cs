/*
 * Describes this connector to the host through IJallelixConnector: a fixed version label and a
 * feature set. The features turn on the export file service for five file kinds and order import,
 * while mobile order import stays off.
 */
using System;
using System.Collections.Generic;
using JALLELIX.Common.Interfaces;
using JALLELIX.Common.Types;

namespace JALLELIX.Connectors.Format_3_3_ASK_2_DW_FenvoVel
{
    public class JallelixConnector : IJallelixConnector
    {
        public string Version
        {
            get { return @"Format 3.3_ASK_2_DW_FenvoVel"; }
        }

        public ConnectorFeatures Features
        {
            get
            {
                // A new ConnectorFeatures object is built on every read, so changes a caller makes
                // to one are not seen by the next. RPK appears in the regular export list and is
                // also the only on-demand kind. Several settings are chosen per warehouse, and
                // more than one warehouse can be selected.
                return new ConnectorFeatures()
                {
                    ExportFeatures = new ExportFeatures()
                    {
                        IsExportFileService = true,
                        ApplyPriceSettingsToAllExportFiles = true,       
                        
                        ExportFileKinds = new List<string>() { "ASO", "SMG", "RPS", "RPK", "KLT" },
                        ExportOnDemandFileKinds = new List<string> { "RPK" },
                        IsExportCompetitionProducts = true,
                        IsCustomerExportSettings = true,
                        IsDocumentRPSSumLine = true,

                        WarehouseSelectionMode = WarehouseSelectionMode.MultiChoice,
                        StoreSymbolAlternativeMode = ConnectorSettingMode.WarehouseMode,
                        ProductMappingMode = ConnectorSettingMode.WarehouseMode,
                        StoreIsAShopMode = ConnectorSettingMode.WarehouseMode
                    },
                    ImportFeatures = new ImportFeatures()
                    {
                        IsImportOrderService = true,
                        IsImportMobileOrderService = false,
                    }
                };
            }
        }
    }
}
