/*
 * Creates the single store (MAG) record entirely from configuration values, with encoding fixed to
 * "UTF-8" and the company name used for both NAZWA and SKROT. It stores that record in a one-item
 * list under "MAG" unless the key is already present. No database access takes place.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using JALLELIX.Common.JallelixConf;
using JALLELIX.Common.Interfaces;
using JALLELIX.Common.Types;
using JALLELIX.Common.Helpers;

namespace JALLELIX.Connectors.Format_3_3_ASK_2_DW_FenvoVel.FieldMappers
{
    public class MapperMAG : IFieldMapper
    {
        ExportSettingsType _exportSettings;
        #region IFieldMapper Members

        public void MapJallelixFields(ref Dictionary<String, List<Object>> exportedData)
        {
            // Configuration values are copied as they are, with no defaults, so an unset setting
            // reaches the record unchanged.
            FileStruct.MAG mag = new FileStruct.MAG
            {
                EMAIL = Configuration.Email,
                FAX = Configuration.Fax,
                ID_DYST = Configuration.DistributorCode,
                ID_MAG = Configuration.StoreSymbol,
                KOD = Configuration.StorePostCode,
                KODOWANIE = "UTF-8",
                MIASTO = Configuration.StorePlace,
                NAZWA = Configuration.CompanyName,
                NIP = Configuration.CompanyNIP,
                NR_LOK = Configuration.StoreNo,
                SKROT = Configuration.CompanyName,
                TEL = Configuration.Tel,
                ULICA = Configuration.StoreStreet
            };
            List<Object> magList = new List<Object>();
            magList.Add(mag);
            JallelixLogger.Trace("MAG - rows number: " + magList.Count.ToString());
            if (!exportedData.ContainsKey("MAG"))
            {
                exportedData.Add("MAG", magList);
            }
        }
        #region IFieldMapper Members

        public ExportSettingsType ExportSettings
        {
            set { _exportSettings = value; }
        }

        #endregion
        #endregion
    }
}
