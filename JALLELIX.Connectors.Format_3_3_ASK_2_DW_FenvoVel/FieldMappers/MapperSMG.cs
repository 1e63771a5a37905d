/*
 * Produces one SMG stock record per row of the "SMG" query: store, article, current quantity,
 * unit, resolved producer and currency, each stamped with the current time. The stock value is
 * quantity times a unit price chosen by PriceSettingsResolver from the net and purchase prices.
 * The list is stored under "SMG" only if that key is absent. The helpers cover a unit conversion
 * lookup and an optional-column check.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using JALLELIX.Common;
using JALLELIX.Common.JallelixConf;
using JALLELIX.Common.Helpers;
using JALLELIX.Common.Interfaces;
using JALLELIX.Common.Types;
using JALLELIX.Connectors.Format_3_3_ASK_2_DW_FenvoVel.FileStruct;

namespace JALLELIX.Connectors.Format_3_3_ASK_2_DW_FenvoVel.FieldMappers
{
    public class MapperSMG : IFieldMapper
    {
        private ExportSettingsType _exportSettings;

        #region IFieldMapper Members
        public void MapJallelixFields(ref Dictionary<string, List<object>> exportedData)
        {
            var exportData = new List<object>();
            var priceResolver = new PriceSettingsResolver();
            // Unlike the other mappers, this query is generated from the record code alone,
            // without the export settings.
            string sqlQuery = new SqlQueryGenerator("SMG").Generate();

            using (var sqlConn = new SqlConnection(Configuration.ConnectionString))
            {
                var sqlCmd = new SqlCommand(sqlQuery, sqlConn) { CommandTimeout = Configuration.ServerTimeout };

                sqlConn.Open();
                var sqlReader = sqlCmd.ExecuteReader();
                JallelixLogger.Trace("SMG - has rows: " + sqlReader.HasRows.ToString());

                while (sqlReader.Read())
                {

                    // ProducerResolver runs in resolver mode only when the optional CzyMapowany
                    // column exists and equals "1".
                    bool useResolver = HasColumn(sqlReader, "CzyMapowany")
                        && sqlReader["CzyMapowany"]?.ToString() == "1";

                    string resolvedProducer = ProducerResolver.ResolveProducer(
                            sqlReader["Producent"].ToString(),
                            sqlReader["NazwaKategorii"].ToString(), false, useResolver);

                    // DATA_STANU is read from the clock for each row, so rows of one run can carry
                    // slightly different times. A NULL or empty SymbolWaluty becomes "PLN".
                    var smg = new SMG
                    {
                        ID_MAG = StoreSymbolResolver.ResolveExportStoreSymbol(sqlReader["SymbolMagazynu"].ToString()),
                        ID_ASO = sqlReader["IdArtykulu"].ToString(),
                        DATA_STANU = DateTime.Now,
                        STAN = decimal.Parse(sqlReader["Stan"].ToString()),
                        ID_PROD = resolvedProducer,
                        ID_JED = sqlReader["IdJednostki"].ToString(),
                        WART_NETTO = decimal.Parse(sqlReader["Stan"].ToString()) * decimal.Parse(sqlReader["CenaNetto"].ToString()),
                        ID_WALUTA = sqlReader["SymbolWaluty"].ToString() == string.Empty ?"PLN":sqlReader["SymbolWaluty"].ToString()
              
                    };
                    // The price resolver receives the raw Producent, or the default manufacturer
                    // when it is empty, not the resolved ID_PROD.
                    string producer = sqlReader["Producent"].ToString() == string.Empty
                                            ? Configuration.DefaultManufacturer
                                            : sqlReader["Producent"].ToString();

                    decimal resolvedValue = priceResolver.ResolveValue(
                        producer,
                        decimal.Parse(sqlReader["CenaNetto"].ToString()),
                        decimal.Parse(sqlReader["CenaZakupuNetto"].ToString())
                    );

                    // Replaces the initial quantity × net price. For example, Stan 10 with a
                    // resolved unit price of 3.20 gives 32.00.
                    smg.WART_NETTO = decimal.Parse(sqlReader["Stan"].ToString()) * resolvedValue;

                    exportData.Add(smg);


                }

                sqlReader.Close();

                JallelixLogger.Trace("SMG - rows number: " + exportData.Count);

                // An existing "SMG" entry wins, and this run's list is discarded.
                if (!exportedData.ContainsKey("SMG"))
                {
                    exportedData.Add("SMG", exportData);
                }
            }
        }
        #endregion

        #region ExportSettings
        /// <summary>
        /// Looks up the PRZELICZNIK factor of the article's unit whose name equals the JM_PROD_NAME
        /// setting. A non-numeric id, a missing row or any failure returns 1, so multiplying by the
        /// result leaves quantities unchanged.
        /// </summary>
        private decimal PrzelicznikProd(string idArtykulu)
        {
            long idArt;
            if (!long.TryParse(idArtykulu, out idArt))
            {
                return 1;
            }
            string jmProdName = string.Format("{0}", Configuration.JM_PROD_NAME).Replace("'", "''");
            // The article id comes from the parsed long, and quotes in the unit name are doubled
            // to keep it inside the literal; TOP 1 takes a single unit if several match.
            string sql = string.Format("select TOP 1 PRZELICZNIK from JEDNOSTKA where ID_ARTYKULU={0} and NAZWA='{1}'", idArt, jmProdName);
            decimal ret = 1;
            try
            {
                ret = decimal.Parse(SqlHelper.Instance.GetScalar(sql).ToString());
            }
            catch (Exception)
            {
                ret = 1;
            }
            return ret;
        }
        /// <summary>
        /// Compares column names without regard to case, so optional columns can be detected before
        /// indexing.
        /// </summary>
        private static bool HasColumn(IDataRecord reader, string columnName)
        {
            for (int i = 0; i < reader.FieldCount; i++)
                if (string.Equals(reader.GetName(i), columnName,
                                  StringComparison.OrdinalIgnoreCase))
                    return true;
            return false;
        }
        public ExportSettingsType ExportSettings
        {
            set { _exportSettings = value; }
        }

        #endregion ExportSettings
    }
}
