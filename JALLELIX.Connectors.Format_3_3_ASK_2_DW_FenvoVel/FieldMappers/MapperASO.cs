/*
 * Reads the article query and turns each row into a FileStruct.ASO record. For each row it first
 * works out the producer field from the competition and mapping flags. It then normalises the EAN,
 * names, currency, unit factor and type, and applies price rules in two stages. The first stage is
 * a PriceRange switch, with PriceRange2 used for producers on the configured exception list. The
 * second stage is the PriceSettingsResolver, whose result replaces the net price. The list is
 * stored under "ASO", where the KLT and SLO mappers later read it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using JALLELIX.Common.JallelixConf;
using JALLELIX.Common.Interfaces;
using JALLELIX.Common.Types;
using JALLELIX.Common.Helpers;

namespace JALLELIX.Connectors.Format_3_3_ASK_2_DW_FenvoVel.FieldMappers
{
    public class MapperASO : IFieldMapper
    {
        ExportSettingsType _exportSettings;

        public void MapJallelixFields(ref Dictionary<String, List<Object>> exportedData)
        {
            List<Object> _dataList = new List<object>();
            // A single resolver serves every row, so any state it holds is shared across the whole
            // read.
            PriceSettingsResolver priceSettings = new PriceSettingsResolver();
            var useProducerForCompetition = Configuration.UseProducerForCompetition;
            String query = new SqlQueryGenerator("ASO").Generate();
            using (SqlConnection conn = new SqlConnection(Configuration.ConnectionString))
            {
                SqlCommand command = new SqlCommand(query, conn);
                command.CommandTimeout = Configuration.ServerTimeout;
                conn.Open();

                using (SqlDataReader reader = command.ExecuteReader())
                {
                    JallelixLogger.Trace("ASO - has rows: " + reader.HasRows.ToString());
                    while (reader.Read())
                    {
                        bool isCompetitorProduct = false;
                        // A row counts as a competitor product only when competition export is on
                        // and a field name is configured. The named column must then hold a
                        // non-empty value. If that column is missing from the result set, the
                        // indexer throws.
                        if (Configuration.CanExportCompetitionProducts && !String.IsNullOrEmpty(Configuration.CompetitionProductsFieldIdent))
                        {
                            var competFieldIdent = Configuration.CompetitionProductsFieldIdent;
                            isCompetitorProduct = reader[competFieldIdent].ToString() != String.Empty;
                        }
                        // The HasColumn guard lets the query omit CzyMapowany. When the column is
                        // absent, the row is treated as not mapped rather than failing. Only the
                        // exact text "1" sets the flag.
                        bool isMappedProducerProduct = HasColumn(reader, "CzyMapowany") && reader["CzyMapowany"].ToString() == "1";
                        String producentPole = ProducerResolver.ResolveProducer(
                            reader["Producent"].ToString(),
                            reader["NazwaKategorii"].ToString(),
                            isCompetitorProduct,
                            isMappedProducerProduct);

                        // Only EANs of 8, 13 or 14 characters are kept, and any other length
                        // becomes fourteen zeros. For example, a 12-character code is replaced.
                        // SKROT falls back to NazwaArtykulu when NazwaArtykulu2 is empty, and the
                        // currency defaults to "PLN". ID_TYP is "OPAK" only for "Opakowanie",
                        // otherwise "STAN". An empty producer unit factor parses as 1. All decimal
                        // and int parses use the current culture and throw on bad input.
                        FileStruct.ASO aso = new FileStruct.ASO
                        {
                            ID_MAG = StoreSymbolResolver.ResolveExportStoreSymbol(reader["SymbolMagazynu"].ToString()),
                            ID_ASO = reader["IdArtykulu"].ToString(),
                            EAN = reader["KodKreskowy"].ToString().Length == 8 ||
                                  reader["KodKreskowy"].ToString().Length == 13 ||
                                  reader["KodKreskowy"].ToString().Length == 14
                                    ? reader["KodKreskowy"].ToString()
                                    : "00000000000000",
                            NAZWA = reader["NazwaArtykulu"].ToString(),
                            SKROT = reader["NazwaArtykulu2"].ToString() == String.Empty
                                        ? reader["NazwaArtykulu"].ToString()
                                        : reader["NazwaArtykulu2"].ToString(),
                            ID_WALUTA = (reader["SymbolWaluty"].ToString() == String.Empty) ? "PLN" : reader["SymbolWaluty"].ToString(),
                            CENA_NETTO = decimal.Parse(reader["CenaNetto"].ToString()),
                            VAT = decimal.Parse(reader["VAT"].ToString()),
                            ID_JED = reader["IdJednostki"].ToString(),
                            NAZWA_JED = reader["NazwaJednostki"].ToString(),
                            ID_PROD = producentPole,
                            NAZWA_PROD = producentPole,
                            ST_MOB = Int32.Parse(reader["Zablokowany"].ToString()),
                            STAN_PP = decimal.Parse(reader["Stan"].ToString()),
                            ID_TYP = (reader["RodzajArtykulu"].ToString() == "Opakowanie") ? "OPAK" : "STAN",
                            PRZELICZNIK = decimal.Parse((reader["PrzelicznikJednostkiProducenta"].ToString() == String.Empty) ? "1" : reader["PrzelicznikJednostkiProducenta"].ToString())
                        };

                        bool isExceptionProd = false;
                        // Matching ignores case and spaces on both sides. For example, a
                        // configured list "Abc Foods, xyz" becomes ABCFOODS and XYZ, and an
                        // ID_PROD of "abc foods" normalises to ABCFOODS and matches. The list is
                        // rebuilt from configuration for every row.
                        foreach (var manufacturer in SprWyjatkuProducentow())
                        {
                            if (manufacturer == aso.ID_PROD.ToUpper().Replace(" ", ""))
                            {
                                isExceptionProd = true;
                            }
                        }
                        // In both switches only "Bez cen" changes anything, setting price and VAT
                        // to 0. The two purchase-price cases and any unlisted value leave the
                        // row's prices as read.
                        if (!isExceptionProd)
                        {
                            switch (Configuration.PriceRange.ToString())
                            {
                                case "Ceny zakupu":
                                    break;
                                case "Ceny zakupu w cenie sprzedaży":
                                    break;
                                case "Bez cen":
                                    aso.CENA_NETTO = 0;
                                    aso.VAT = 0;
                                    break;

                            }
                        }
                        else
                        {
                            switch (Configuration.PriceRange2.ToString())
                            {
                                case "Ceny zakupu":
                                    break;
                                case "Ceny zakupu w cenie sprzedaży":
                                    break;
                                case "Bez cen":
                                    aso.CENA_NETTO = 0;
                                    aso.VAT = 0;
                                    break;

                            }
                        }
                        // The resolver gets the producer, the net price after the switch (possibly
                        // already 0) and the row's CenaZakupuNetto. Its return value replaces
                        // CENA_NETTO, so it can override the switch result.
                        aso.CENA_NETTO = priceSettings.ResolveValue(aso.ID_PROD, aso.CENA_NETTO, decimal.Parse(reader["CenaZakupuNetto"].ToString()));
                        // VAT is cleared separately when the resolver says prices are not exported
                        // for this producer, so both price and VAT are handled per producer.
                        if (!priceSettings.ShouldExportPrices(aso.ID_PROD))
                        {
                            aso.VAT = 0;
                        }
                        _dataList.Add(aso);
                    }
                }
                JallelixLogger.Trace("ASO - rows number: " + _dataList.Count.ToString());
                // An existing "ASO" entry is kept, and this run's list is dropped.
                if (!exportedData.ContainsKey("ASO"))
                {
                    exportedData.Add("ASO", _dataList);
                }
            }
        }

        private decimal PrzelicznikProd(String idArtykulu)
        {
            decimal przelicznikProd = decimal.One;

            try
            {
                String query = String.Format("select TOP 1 PRZELICZNIK from JEDNOSTKA where ID_ARTYKULU={0} and NAZWA='{1}'", Int64.Parse(idArtykulu, CultureInfo.InvariantCulture), Configuration.JM_PROD_NAME.Replace("'", "''"));
                przelicznikProd = decimal.Parse(SqlHelper.Instance.GetScalar(query).ToString());
            }
            catch (Exception)
            {
                przelicznikProd = decimal.One;
            }
            return przelicznikProd;
        }

        /// <summary>
        /// The column name is compared case-insensitively by a linear scan over the reader's
        /// fields. A match on any field returns true; otherwise the result is false.
        /// </summary>
        private static Boolean HasColumn(IDataRecord reader, String columnName)
        {
            for (int i = 0; i < reader.FieldCount; i++)
            {
                if (String.Equals(reader.GetName(i), columnName, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }
        #region IFieldMapper Members

        public ExportSettingsType ExportSettings
        {
            set { _exportSettings = value; }
        }

        /// <summary>
        /// The exception list is uppercased with all spaces removed and split on commas, so "A, B"
        /// and "a,b" give the same entries. Empty pieces, such as those from a trailing comma, are
        /// discarded.
        /// </summary>
        public String[] SprWyjatkuProducentow()
        {
            return Configuration.ExceptionManufacturer.ToUpper().Replace(" ", "").Split((new String[] { "," }), StringSplitOptions.RemoveEmptyEntries);
        }
        #endregion


    }
}
