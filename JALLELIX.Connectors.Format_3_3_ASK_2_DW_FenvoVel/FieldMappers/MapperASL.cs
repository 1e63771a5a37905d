/*
 * Turns the rows of a generated query into FileStruct.ASL records and stores them under the "ASL"
 * key of the shared export dictionary. Every record is stamped with the configured store symbol
 * rather than a value from the row. The query generator receives that same dictionary by reference
 * before any ASL data is added to it.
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
    public class MapperASL : IFieldMapper
    {
        ExportSettingsType _exportSettings;
        #region IFieldMapper Members

        public void MapJallelixFields(ref Dictionary<String, List<Object>> exportedData)
        {
            List<Object> _dataList = new List<object>();
            String query = new SqlQueryGenerator(ref exportedData, "ASL").Generate();
            // No CommandTimeout is set here, so the SqlCommand default of 30 seconds applies,
            // unlike the ASO and KLT mappers, which use Configuration.ServerTimeout.
            using (SqlConnection conn = new SqlConnection(Configuration.ConnectionString))
            {
                SqlCommand command = new SqlCommand(query, conn);
                conn.Open();

                using (SqlDataReader reader = command.ExecuteReader())
                {
                    JallelixLogger.Trace("ASL - has rows: " + reader.HasRows.ToString());
                    while (reader.Read())
                    {
                        // An empty KodKreskowy becomes fourteen zeros. Unlike ASO, no length check
                        // is made, so a non-empty code of any length passes through unchanged.
                        // Przelicznik is parsed with the current culture, and a non-numeric or
                        // null value throws, which ends the whole mapping.
                        FileStruct.ASL asl = new FileStruct.ASL
                        {
                            ID_MAG = Configuration.StoreSymbol,
                            ID_ASO = reader["IdArtykulu"].ToString(),
                            ID_JED = reader["IdJednostki"].ToString(),
                            EAN = (reader["KodKreskowy"].ToString() == String.Empty) ? "00000000000000" : reader["KodKreskowy"].ToString(),
                            MNOZNIK = decimal.Parse(reader["Przelicznik"].ToString())
                        };

                        _dataList.Add(asl);
                    }
                }
            }
            JallelixLogger.Trace("ASL - rows number: " + _dataList.Count.ToString());
            // If an "ASL" entry already exists, it is kept and the rows just read are dropped.
            if (!exportedData.ContainsKey("ASL"))
            {
                exportedData.Add("ASL", _dataList);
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
