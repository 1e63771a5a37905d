/*
 * Describes the Format 7.0 connector to the host through IJallelixConnector: a fixed version
 * string and the features it offers. Features builds a new object on each read. It lists export of
 * PRO, STO, SAL and CUS files with price settings applied to all of them, customer export settings
 * and warehouse choice by symbol. The StoreSymbolAlternativeMode and FillKsefIdsMode settings are
 * hidden, while the anonimized-customer setting is shown. Order import is on and mobile order
 * import off.
 */
#region System
using System;
using System.Collections.Generic;
#endregion

#region JALLELIX
using JALLELIX.Common.Types;
using JALLELIX.Connectors.Format_7_0.FileStruct;
using JALLELIX.Connectors.Format_7_0.Helpers;
#endregion

namespace JALLELIX.Connectors.Format_7_0
{
    #region JallelixConnector
    public class JallelixConnector : Common.Interfaces.IJallelixConnector
    {
        #region IJallelixConnector

        public string Version { get { return "Format 7.0"; } }

        public Common.Types.ConnectorFeatures Features
        {
            get
            {
                return new ConnectorFeatures
                {
                    ExportFeatures = new ExportFeatures
                    {
                        IsExportFileService = true,
                        ApplyPriceSettingsToAllExportFiles = true,
                        ExportFileKinds = new List<string> { "PRO", "STO", "SAL", "CUS" },
                        IsCustomerExportSettings = true,
                        WarehouseSelectionMode = WarehouseSelectionMode.WarehouseSymbol,
                        StoreSymbolAlternativeMode = ConnectorSettingMode.Hidden,
                        AnonimizedCustomerMode = ConnectorSettingMode.Visible,
                        FillKsefIdsMode = ConnectorSettingMode.Hidden
                    },
                    ImportFeatures = new ImportFeatures
                    {
                        IsImportOrderService = true,
                        IsImportMobileOrderService = false,
                    }
                };
            }
        }

        #endregion
    }
    #endregion
}
