/*
 * Builds the client (KLT) list by running the client query and repeating each VAT-payer row once
 * per export store symbol. Those symbols come from the ID_MAG values of the already built "ASO"
 * list, so ASO should be mapped first; otherwise an empty sequence is passed to the resolver.
 * Records are deduplicated per store and client id. A fixed "Sprzedaż detaliczna" retail client
 * with id "1" is appended for every store.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using JALLELIX.Common.JallelixConf;
using JALLELIX.Common.Interfaces;
using JALLELIX.Common.Types;
using JALLELIX.Common.Helpers;
using System.Linq;

namespace JALLELIX.Connectors.Format_3_3_ASK_2_DW_FenvoVel.FieldMappers
{
    public class MapperKLT : IFieldMapper
    {
        ExportSettingsType _exportSettings;
        #region IFieldMapper Members

        public void MapJallelixFields(ref Dictionary<String, List<Object>> exportedData)
        {
            List<Object> _dataList = new List<object>();
            JallelixLogger.Trace("Client export range type: " + Configuration.ClientExportRangeType.ToString());
            String query = new SqlQueryGenerator(ref exportedData, "KLT").Generate();
            // When no "ASO" key exists, the resolver receives an empty sequence. Which symbols it
            // returns in that case is decided by WarehouseSelectionResolver.
            var storeSymbols = WarehouseSelectionResolver.GetExportStoreSymbols(
                exportedData.ContainsKey("ASO")
                    ? exportedData["ASO"]
                        .OfType<FileStruct.ASO>()
                        .Select(aso => aso.ID_MAG)
                    : Enumerable.Empty<string>());
            using (SqlConnection conn = new SqlConnection(Configuration.ConnectionString))
            {
                SqlCommand command = new SqlCommand(query, conn);
                command.CommandTimeout = Configuration.ServerTimeout;
                conn.Open();

                using (SqlDataReader reader = command.ExecuteReader())
                {
                    JallelixLogger.Trace("KLT - has rows: " + reader.HasRows.ToString());
                    while (reader.Read())
                    {
                        // Only rows whose PlatnikVat parses to 1 are exported. A non-numeric value
                        // throws and aborts the mapping.
                        if (Int32.Parse(reader["PlatnikVat"].ToString()) == 1)
                        {
                            FileStruct.KLT klt;
                            foreach (var storeSymbol in storeSymbols)
                            {
                                // Empty names fall back to each other, and empty ids become "1".
                                // The NIP test removes dashes only for the emptiness check, so "-"
                                // becomes "0000000000", while "123-456" is stored with its dashes.
                                klt = new FileStruct.KLT
                                {
                                    ID_MAG = storeSymbol,
                                    ID_KLT = (reader["IdKontrahenta"].ToString() == String.Empty) ? "1" : reader["IdKontrahenta"].ToString(),
                                    ID_PLT = (reader["IdPlatnika"].ToString() == String.Empty) ? "1" : reader["IdPlatnika"].ToString(),
                                    NAZWA = (reader["NazwaPelna"].ToString() == String.Empty) ? reader["NazwaSkrot"].ToString() : reader["NazwaPelna"].ToString(),
                                    SKROT = (reader["NazwaSkrot"].ToString() == String.Empty) ? reader["NazwaPelna"].ToString() : reader["NazwaSkrot"].ToString(),
                                    ID_KRAJ = (reader["IdKraj"].ToString() == String.Empty) ? "PL" : reader["IdKraj"].ToString(),
                                    MIASTO = (reader["Miejscowosc"].ToString() == String.Empty) ? "BRAK" : reader["Miejscowosc"].ToString(),
                                    KOD = (reader["KodPocztowy"].ToString() == String.Empty) ? "00000" : reader["KodPocztowy"].ToString(),
                                    ULICA = (reader["UlicaLokal"].ToString() == String.Empty) ? "BRAK" : reader["UlicaLokal"].ToString(),
                                    NR_LOK = "",
                                    NIP = (reader["NIP"].ToString().Replace("-", "") == String.Empty) ? "0000000000" : reader["NIP"].ToString(),
                                    ST_MOB = Int32.Parse(reader["Zablokowany"].ToString())
                                };
                                // This is a linear scan of everything added so far, so a client
                                // appearing on several rows is kept once per store, using its
                                // first row.
                                if (!_dataList.OfType<FileStruct.KLT>().Any(k => k.ID_MAG == klt.ID_MAG && k.ID_KLT == klt.ID_KLT))
                                {
                                    // Rows that resolve to id "1" or to the retail name are
                                    // skipped, including rows whose IdKontrahenta was empty. This
                                    // leaves the single retail record added below as the only id
                                    // "1" entry per store.
                                    if (klt.ID_KLT != "1" && klt.NAZWA != "Sprzedaż detaliczna")
                                    {
                                        _dataList.Add(klt);
                                    }
                                }
                            }
                        }
                    }
                    // The retail client is added after the reader loop, once per store symbol,
                    // with ST_MOB set to 1.
                    foreach (var storeSymbol in storeSymbols)
                    {
                        FileStruct.KLT retailKlt = new FileStruct.KLT
                        {
                            ID_MAG = storeSymbol,
                            ID_KLT = "1",
                            ID_PLT = "1",
                            NAZWA = "Sprzedaż detaliczna",
                            SKROT = "Sprzedaż detaliczna",
                            ID_KRAJ = "PL",
                            MIASTO = "BRAK",
                            KOD = "00000",
                            ULICA = "BRAK",
                            NR_LOK = "",
                            NIP = "0000000000",
                            ST_MOB = 1
                        };
                        _dataList.Add(retailKlt);
                    }
                }
                JallelixLogger.Trace("KLT - rows number: " + _dataList.Count.ToString());
                // An existing "KLT" entry is kept, and the list built here is dropped.
                if (!exportedData.ContainsKey("KLT"))
                {
                    exportedData.Add("KLT", _dataList);
                }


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
