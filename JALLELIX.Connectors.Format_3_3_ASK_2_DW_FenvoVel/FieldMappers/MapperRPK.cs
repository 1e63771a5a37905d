/*
 * Reads the rows of the generated "RPK" query and turns each row into an RPK record made of a
 * header (ASK detail id and its date range) and exactly one RPK_POZ position. The finished list
 * goes to ExportRowAggregationHelper.MergeSingleItemRows along with the quantity and value field
 * names, and the result is stored under the "RPK" key of the shared export dictionary. Each
 * position's net value is passed through PriceSettingsResolver, and running totals are logged.
 * ExportSettings must be assigned before MapJallelixFields runs, because the query is generated
 * from it. The private helpers run their own scalar queries through SqlHelper and fall back to
 * fixed values when anything fails.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using JALLELIX.Common;
using JALLELIX.Common.JallelixConf;
using JALLELIX.Common.Helpers;
using JALLELIX.Common.Interfaces;
using JALLELIX.Common.Types;
using JALLELIX.Connectors.Format_3_3_ASK_2_DW_FenvoVel.FileStruct;

namespace JALLELIX.Connectors.Format_3_3_ASK_2_DW_FenvoVel.FieldMappers
{
    public class MapperRPK : IFieldMapper
    {
        /// <summary>
        /// Filled only through the write-only ExportSettings setter and passed to
        /// SqlQueryGenerator, so the caller must set it before MapJallelixFields.
        /// </summary>
        private ExportSettingsType _exportSettings;
        #region IFieldMapper Members

        public void MapJallelixFields(ref Dictionary<string, List<object>> exportedData)
        {
            // Each row produces one record with one position, so il_Dok and il_Poz both end up
            // equal to the number of rows read; these counters feed only the summary log line.
            int il_Dok = 0, il_Poz = 0;
            decimal il_Szt = 0, il_Wart = 0;

            var exportData = new List<object>();

            var priceResolver = new PriceSettingsResolver();
            string sqlQuery = new SqlQueryGenerator(_exportSettings, "RPK").Generate();

            using (var sqlConn = new SqlConnection(Configuration.ConnectionString))
            {
                var sqlCmd = new SqlCommand(sqlQuery, sqlConn) { CommandTimeout = Configuration.ServerTimeout };

                sqlConn.Open();
                var sqlReader = sqlCmd.ExecuteReader();
                JallelixLogger.Trace("RPK - has rows: " + sqlReader.HasRows);

                RPK rpk = new RPK();

                while (sqlReader.Read())
                {

                        // A new record is built for every row with no grouping by document, so a
                        // document with three lines yields three single-item records until the
                        // merge after the loop.
                        rpk = new RPK();
                        rpk.Header = new RPK_NAG();
                        rpk.Items = new List<RPK_POZ>();

                        rpk.Header.ID_ASK = sqlReader["IdAskDetail"].ToString();
                        rpk.Header.DATA_OD = Convert.ToDateTime(sqlReader["Data_Od"]);
                        rpk.Header.DATA_DO = Convert.ToDateTime(sqlReader["Data_Do"]);

                        // The record is added to the list before its position is filled; the
                        // position is attached by reference at the end of this iteration.
                        exportData.Add(rpk);

                        RPK_POZ rpkPoz = new RPK_POZ();

                        if (!Configuration.AllStoreExport)
                        {
                            rpkPoz.ID_MAG = StoreSymbolResolver.ResolveExportStoreSymbol(sqlReader["SymbolMagazynu"].ToString());

                        }
                        else
                        {
                            rpkPoz.ID_MAG = StoreSymbolResolver.ResolveExportStoreSymbol(sqlReader["SymbolMagazynu"].ToString());
                        }

                        rpkPoz.ID_KAT_ASO = sqlReader["IdKatAso"].ToString();

            

                        // Maps the source signature to the export type code: FV to FK, FVk to KFA,
                        // PR to PA, PRk to KPA, and any other value to FK. For PR and PRk the
                        // client id ends up as the fixed "1".
                        switch (sqlReader["SygnaturaDokumentu"].ToString())
                        {

                            case "FV":
                                rpkPoz.ID_TYP = "FK";
                                rpkPoz.DATA_DOK = Convert.ToDateTime(sqlReader["DataWystawienia"].ToString());
                                rpkPoz.ID_KLT = sqlReader["IdKontrahenta"].ToString();
                                break;
                            case "FVk":
                                rpkPoz.ID_TYP = "KFA";
                                rpkPoz.DATA_DOK = Convert.ToDateTime( sqlReader["DataWystawienia"].ToString());
                                rpkPoz.ID_KLT = sqlReader["IdKontrahenta"].ToString();
                                break;
                            case "PR":
                                rpkPoz.ID_TYP = "PA";
                                rpkPoz.DATA_DOK = Convert.ToDateTime(sqlReader["DataWystawienia"].ToString());
                                rpkPoz.ID_KLT = sqlReader["IdKontrahenta"].ToString();
                                rpkPoz.ID_KLT = "1";
                                break;
                            case "PRk":
                                rpkPoz.ID_TYP = "KPA";
                                rpkPoz.DATA_DOK = Convert.ToDateTime( sqlReader["DataWystawienia"].ToString());
                                rpkPoz.ID_KLT = sqlReader["IdKontrahenta"].ToString();
                                rpkPoz.ID_KLT = "1";
                                break;
                            default:
                                rpkPoz.ID_TYP = "FK";
                                rpkPoz.DATA_DOK = Convert.ToDateTime( sqlReader["DataWystawienia"].ToString());
                                rpkPoz.ID_KLT = sqlReader["IdKontrahenta"].ToString();
                                break;

                        }

                        rpkPoz.ZRODLO_CEL = sqlReader["ZrodloCel"].ToString();
                        // A NULL column reads as an empty string through DBNull.ToString, so both
                        // an empty and a missing currency become "PLN".
                        rpkPoz.ID_WALUTA = sqlReader["Waluta"].ToString() == string.Empty ? "PLN" : sqlReader["Waluta"].ToString();
                        // decimal.Parse uses the current culture. An empty or NULL column throws
                        // FormatException, which ends the whole mapping before anything is stored
                        // in exportedData.
                        rpkPoz.ILOSC = decimal.Parse(sqlReader["Ilosc"].ToString());
                        rpkPoz.WART_NETTO = decimal.Parse(sqlReader["WartoscNettoPozycji"].ToString());
                        // The resolver gets the configured default manufacturer when the row has
                        // no producer.
                        string producer = sqlReader["Producent"].ToString() == string.Empty
                                                                    ? Configuration.DefaultManufacturer
                                                                    : sqlReader["Producent"].ToString();
                        // The raw net value read two lines above serves only as input here. The
                        // stored WART_NETTO is whatever the resolver picks from the producer, the
                        // sales net value and the purchase net value.
                        rpkPoz.WART_NETTO = priceResolver.ResolveValue(producer, rpkPoz.WART_NETTO, decimal.Parse(sqlReader["WartoscZakupuNetto"].ToString()));

                        il_Dok++;


                        il_Poz++;
                        // These totals are accumulated after price resolution, so il_Wart sums the
                        // resolved values, not the raw column.
                        il_Szt += rpkPoz.ILOSC;
                        il_Wart += rpkPoz.WART_NETTO;
                        rpk.Items.Add(rpkPoz);
            

                }

                // The reader is closed before merging, so the merge works only on the in-memory
                // list.
                sqlReader.Close();

                // === ZSUMOWANIE POZYCJI O TYCH SAMYCH KLUCZACH (format) ===
                exportData = ExportRowAggregationHelper.MergeSingleItemRows(
                    exportData,
                    new[] { "ILOSC", "ILOSC_KAT", "WART_NETTO" });
                // The counters describe the rows as read before the merge, while the trace below
                // counts the records left after it, so the two numbers can differ.
                JallelixLogger.Info(string.Format("Suma RPK: {0}-il.dok., {1}-il.poz., {2}-il.szt., {3}-wart.poz.", il_Dok, il_Poz, il_Szt, il_Wart));
                
                JallelixLogger.Trace("RPK - rows number: " + exportData.Count);

                // When the key already exists, the earlier list is kept and this run's data is
                // dropped.
                if (!exportedData.ContainsKey("RPK"))
                {
                    exportedData.Add("RPK", exportData);
                }
            }
        }
        #endregion

        #region ExportSettings
        /// <summary>
        /// Write-only; there is no getter, so the stored settings can be read only inside this
        /// class.
        /// </summary>
        public ExportSettingsType ExportSettings
        {
            set { _exportSettings = value; }
        } 

        #endregion ExportSettings

        /// <summary>
        /// Looks up the PLATNIK_VAT value for a client id. Text that does not parse as a long
        /// returns 0 without touching the database.
        /// </summary>
        private decimal IdPlatnika(string ids)
        {
            long idKontrahenta;
            if (!long.TryParse(ids, out idKontrahenta))
            {
                return 0;
            }
            // The id is formatted from the parsed long, so only its digits and an optional sign
            // reach the query text.
            string sql = string.Format("select PLATNIK_VAT from KONTRAHENT where ID_KONTRAHENTA = {0}", idKontrahenta);
            decimal ret = 0;
            // Any exception yields 0. This includes a NULL scalar, where ToString fails, and a
            // value that does not parse as decimal.
            try {
               ret=decimal.Parse(SqlHelper.Instance.GetScalar(sql).ToString());
            }   catch (Exception) {
               ret=0;
            }
            return ret;
        }

        /// <summary>
        /// Returns Data_Od of the newest JALLELIX_ASK_Header row, by RecordCreateDate, whose
        /// Producent starts with the connector name and contains the connector version followed by
        /// the default manufacturer.
        /// </summary>
        private DateTime DataExOd()
        {
            string askProducerCode = Configuration.ConnectorVersion.ToString() + " " + Configuration.DefaultManufacturer.ToString();
            // Single quotes in the version and manufacturer text are doubled so that they stay
            // inside the LIKE string literal.
            string sql = string.Format("select TOP 1 Data_Od from JALLELIX_ASK_Header where Producent like 'Format_3_3_ASK_2_DW_FenvoVel%' and Producent like '%{0}%' order by RecordCreateDate desc ", askProducerCode.Replace("'", "''"));
            // The same fixed date is used as the initial value and in the catch block, so a failed
            // or empty lookup returns that date.
            DateTime ret = DateTime.Parse("2010-01-01T00:00:01-0:01");
            try {
               ret = DateTime.Parse(SqlHelper.Instance.GetScalar(sql).ToString());
            }   catch (Exception) {
               ret = DateTime.Parse("2010-01-01T00:00:01-0:01");
            }
            return ret;
        }

        /// <summary>
        /// Same lookup as DataExOd, but it returns Data_Do of the newest matching header and uses
        /// the same fixed fallback date.
        /// </summary>
        private DateTime DataExDo()
        {
            string askProducerCode = Configuration.ConnectorVersion.ToString() + " " + Configuration.DefaultManufacturer.ToString(); 
            string sql = string.Format("select TOP 1 Data_Do from JALLELIX_ASK_Header where Producent like 'Format_3_3_ASK_2_DW_FenvoVel%' and Producent like '%{0}%' order by RecordCreateDate desc ", askProducerCode.Replace("'", "''"));
            DateTime ret =  DateTime.Parse("2010-01-01T00:00:01-0:01");
            try {
               ret=DateTime.Parse(SqlHelper.Instance.GetScalar(sql).ToString());
            }   catch (Exception) {
               ret =  DateTime.Parse("2010-01-01T00:00:01-0:01");
            }
            return ret;
        }
    }
}
