/*
 * Produces the R1_SPRZEDAZ export rows. It runs the global report script for that kind, adjusts
 * each row's money columns by the price export mode resolved from the row's Producent, and then
 * stores the list in the export dictionary.
 */
using System.Collections.Generic;
using JALLELIX.Common.Helpers;
using JALLELIX.Common.Interfaces;
using JALLELIX.Common.Types;
using JALLELIX.Connectors.Format_2_0_Spec.Helpers;
using JALLELIX.Connectors.Format_2_0_Spec.FileStruct;

namespace JALLELIX.Connectors.Format_2_0_Spec.FieldMappers
{
    public class MapperR1_SPRZEDAZ : IFieldMapper
    {
        private ExportSettingsType exportSettings;
        public ExportSettingsType ExportSettings { set { exportSettings = value; } }

        public void MapJallelixFields(ref Dictionary<string, List<object>> exportedData)
        {
            var rows = GlobalReportScriptExecutor.Execute("R1_SPRZEDAZ", exportSettings);
            var priceSettingsResolver = new PriceSettingsResolver();
            // Each element is cast to R1_SPRZEDAZ, which is the only type the executor builds for
            // this kind. Rows are changed in place inside the same list that gets stored.
            foreach (R1_SPRZEDAZ item in rows)
            {
                // Modes without a case leave the values as read. Example for WholesalePrice:
                // WartoscNetto 120, WartoscZakupuNetto 100 and ZyskNetto 20 become 100, 100 and 0.
                switch (priceSettingsResolver.ResolveMode(item.Producent))
                {
                    case PriceExportMode.NotExport:
                        item.WartoscNetto = 0;
                        item.ZyskNetto = 0;
                        break;
                    case PriceExportMode.WholesalePrice:
                        item.WartoscNetto = item.WartoscZakupuNetto;
                        item.ZyskNetto = 0;
                        break;
                    case PriceExportMode.ExportWithoutPrice:
                        item.WartoscNetto = 0;
                        item.WartoscZakupuNetto = 0;
                        item.ZyskNetto = 0;
                        break;
                }
            }
            // Overwrites any list already stored under this key.
            exportedData["R1_SPRZEDAZ"] = rows;
        }
    }
}
