/*
 * Reads product rows from the database into the product export message, one entry per row, and
 * stores it under PRO if that key is free. Each row's net price is passed through the price
 * settings together with the purchase price. Its VAT is zeroed for producers whose prices are not
 * exported. Other mappers read this message later: sales for volume multipliers, stock for
 * quantities and prices, and customers for branch ids.
 */
using System.Collections.Generic;
using System.Data.SqlClient;
using JALLELIX.Common.Helpers;
using JALLELIX.Common.Interfaces;
using JALLELIX.Common.Types;
using JALLELIX.Connectors.Format_7_0.FileStruct;
using JALLELIX.Connectors.Format_7_0.Helpers;

namespace JALLELIX.Connectors.Format_7_0.FieldMappers
{
    public class MapperPRO : IFieldMapper
    {
        private ExportSettingsType _exportSettings;

        public void MapJallelixFields(ref Dictionary<string, List<object>> exportedData)
        {
            var result = new PRO_MESSAGE();
            var priceSettings = new PriceSettingsResolver();
            var sqlQueryGenerator = new SqlQueryGenerator("PRO");

            using (var sqlConnection = new SqlConnection(Common.JallelixConf.Configuration.ConnectionString))
            {
                var sqlSelect = new SqlCommand(sqlQueryGenerator.Generate(), sqlConnection);
                sqlSelect.CommandTimeout = Common.JallelixConf.Configuration.ServerTimeout;

                sqlConnection.Open();
                SqlDataReader sqlReader = sqlSelect.ExecuteReader();

                while (sqlReader.Read())
                {
                    // A blank currency defaults to PLN, and a blank producer becomes the
                    // configured default manufacturer for both id and name. As a result, the price
                    // settings below are looked up under that default.
                    var product = new PRO()
                    {
                        branch_id = ResolveBranchId(sqlReader["SymbolMagazynu"].ToString()),
                        product_id = sqlReader["IdArtykulu"].ToString(),
                        producer_product_id = sqlReader["IndeksKatalogowy"].ToString(),
                        ean = sqlReader["KodKreskowy"].ToString(),
                        product_name = sqlReader["NazwaArtykulu"].ToString(),
                        alternative_product_name = sqlReader["NazwaArtykulu2"].ToString(),
                        currency_id = string.IsNullOrWhiteSpace(sqlReader["SymbolWaluty"].ToString())
                            ? "PLN"
                            : sqlReader["SymbolWaluty"].ToString(),
                        net_price = ReadDecimal(sqlReader, "CenaNetto"),
                        vat = ReadDecimal(sqlReader, "VAT"),
                        measure_unit_id = sqlReader["IdJednostki"].ToString(),
                        measure_unit_name = sqlReader["NazwaJednostki"].ToString(),
                        producer_id = string.IsNullOrWhiteSpace(sqlReader["Producent"].ToString())
                            ? Common.JallelixConf.Configuration.DefaultManufacturer
                            : sqlReader["Producent"].ToString(),
                        producer_name = string.IsNullOrWhiteSpace(sqlReader["Producent"].ToString())
                            ? Common.JallelixConf.Configuration.DefaultManufacturer
                            : sqlReader["Producent"].ToString(),
                        activity = ReadInt(sqlReader, "Aktywny"),
                        multiplier = ReadDecimal(sqlReader, "PrzelicznikJednostkiProducenta"),
                        multiplier_vol = ReadDecimal(sqlReader, "PrzelicznikWLitrach"),
                        field_1 = sqlReader["Pole1"].ToString(),
                        field_2 = sqlReader["Pole2"].ToString(),
                        field_3 = sqlReader["Pole3"].ToString(),
                        stock_on_hand = ReadDecimal(sqlReader, "Stan")
                    };

                    // The resolver receives the producer, the list net price and the purchase net
                    // price, and returns the price to export. It runs after the initializer, so
                    // the producer fallback is already applied.
                    product.net_price = priceSettings.ResolveValue(
                        product.producer_id,
                        product.net_price,
                        ReadDecimal(sqlReader, "CenaZakupuNetto"));

                    // Only VAT is cleared here; the net price is whatever the resolver returned.
                    if (!priceSettings.ShouldExportPrices(product.producer_id))
                        product.vat = 0m;

                    result.products.Add(product);
                }

                sqlReader.Close();
            }

            // An existing PRO entry is kept and this result is dropped.
            if (!exportedData.ContainsKey("PRO"))
                exportedData.Add("PRO", new List<object>() { result });
        }

        /// <summary>
        /// Missing, DBNull or non-numeric values give 0, so a NULL price, multiplier or stock
        /// exports as zero.
        /// </summary>
        private static decimal ReadDecimal(SqlDataReader reader, string fieldName)
        {
            return decimal.TryParse(reader[fieldName].ToString(), out decimal result) ? result : 0m;
        }

        /// <summary>
        /// The same fallback to 0 applies to integers, including values beyond int range.
        /// </summary>
        private static int ReadInt(SqlDataReader reader, string fieldName)
        {
            return int.TryParse(reader[fieldName].ToString(), out int result) ? result : 0;
        }

        /// <summary>
        /// Uses the same resolver as the sales mapper, so products and sales documents with the
        /// same store symbol get the same branch id.
        /// </summary>
        private static string ResolveBranchId(string storeSymbolFromRow)
        {
            return StoreSymbolResolver.ResolveExportStoreSymbol(storeSymbolFromRow);
        }

        public ExportSettingsType ExportSettings
        {
            set { _exportSettings = value; }
        }
    }
}
