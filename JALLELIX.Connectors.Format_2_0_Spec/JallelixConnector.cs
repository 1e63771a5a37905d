/*
 * Describes the connector to the host: a fixed version label and a feature set. The features
 * enable the export file service for the three report kinds that the field mappers and
 * GlobalReportScriptExecutor use. Price settings apply to every export file, warehouses are chosen
 * by selection, and both import services are off.
 */
using System.Collections.Generic;
using JALLELIX.Common.Interfaces;
using JALLELIX.Common.Types;
using JALLELIX.Connectors.Format_2_0_Spec.FieldMappers;
using JALLELIX.Connectors.Format_2_0_Spec.FileStruct;

namespace JALLELIX.Connectors.Format_2_0_Spec
{
    public class JallelixConnector : IJallelixConnector
    {
        public string Version => "Format 2.0 Spec";

        /// <summary>
        /// Each read builds a new ConnectorFeatures, so changes made to a returned instance are not
        /// kept.
        /// </summary>
        public ConnectorFeatures Features => new ConnectorFeatures()
        {
            ExportFeatures = new ExportFeatures()
            {
                IsExportFileService = true,
                ApplyPriceSettingsToAllExportFiles = true,
                ExportFileKinds = new List<string>()
                {
                    "R1_SPRZEDAZ",
                    "R2_AKTYWNE_SKLEPY",
                    "R3_ZADANIA_SPRZEDAZOWE"
                },
                IsCustomerExportSettings = false,
                IsExportCompetitionProducts = false,
                WarehouseSelectionMode = WarehouseSelectionMode.SelectWarehouses
            },
            ImportFeatures = new ImportFeatures()
            {
                IsImportOrderService = false,
                IsImportMobileOrderService = false
            }
        };
    }
}
