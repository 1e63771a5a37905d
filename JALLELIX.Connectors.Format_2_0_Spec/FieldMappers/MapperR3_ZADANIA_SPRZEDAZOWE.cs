/*
 * Fills the R3_ZADANIA_SPRZEDAZOWE entry of the export dictionary with the rows the global report
 * script returns for that kind. It replaces any earlier entry and applies no price adjustment.
 */
using System.Collections.Generic;
using JALLELIX.Common.Interfaces;
using JALLELIX.Common.Types;
using JALLELIX.Connectors.Format_2_0_Spec.Helpers;

namespace JALLELIX.Connectors.Format_2_0_Spec.FieldMappers
{
    public class MapperR3_ZADANIA_SPRZEDAZOWE : IFieldMapper
    {
        private ExportSettingsType exportSettings;
        public ExportSettingsType ExportSettings { set { exportSettings = value; } }

        public void MapJallelixFields(ref Dictionary<string, List<object>> exportedData)
        {
            exportedData["R3_ZADANIA_SPRZEDAZOWE"] = GlobalReportScriptExecutor.Execute("R3_ZADANIA_SPRZEDAZOWE", exportSettings);
        }
    }
}
