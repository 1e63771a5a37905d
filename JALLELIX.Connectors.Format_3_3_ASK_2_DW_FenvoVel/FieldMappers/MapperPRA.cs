/*
 * Loads employee (PRA) records from a SQL template read by name from the XML query store. A filter
 * on the configured company name is injected into the template. Each row becomes a record carrying
 * the configured store symbol, and the list is stored under "PRA".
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
    public class MapperPRA : IFieldMapper
    {
        ExportSettingsType _exportSettings;
        #region IFieldMapper Members

        public void MapJallelixFields(ref Dictionary<String, List<Object>> exportedData)
        {
            List<Object> _dataList = new List<object>();
            String query = new XmlQueryReader("Nestle_1_8_0").GetSqlStmt("PRA");
            // Single quotes in the company name are doubled to keep the SQL literal intact. A null
            // name gives f.nazwa='' instead of throwing.
            string wherePart = String.Format("f.nazwa='{0}'", (Configuration.CompanyName ?? String.Empty).Replace("'", "''"));
            // The template's {0} placeholder receives the WHERE fragment. Any literal braces in
            // the template must be doubled, or String.Format throws a FormatException.
            query = String.Format(query, wherePart);
            JallelixLogger.Trace("SQL Query:\r\n" + query);

            using (SqlConnection conn = new SqlConnection(Configuration.ConnectionString))
            {
                SqlCommand command = new SqlCommand(query, conn);
                command.CommandTimeout = Configuration.ServerTimeout;
                conn.Open();

                using (SqlDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        FileStruct.PRA pra = new FileStruct.PRA
                        {
                            ID_PRAC = reader["IdPracownika"].ToString(),
                            ID_MAG = Configuration.StoreSymbol,
                            IMIE = reader["Imie"].ToString(),
                            NAZWISKO = reader["Nazwisko"].ToString()
                        };
                        _dataList.Add(pra);
                    }
                }

                // An existing "PRA" entry is kept, and these rows are dropped.
                if (!exportedData.ContainsKey("PRA"))
                {
                    exportedData.Add("PRA", _dataList);
                }
            }
        }

        #endregion
        #region IFieldMapper Members

        public ExportSettingsType ExportSettings
        {
            set { _exportSettings = value; }
        }

        #endregion
    }
}
