/*
 * Builds the sales export message from a database query that returns one row per document line.
 * Consecutive rows are grouped into documents, and quantity and value checksums are added up over
 * every line. Export settings must be assigned before mapping, since the date range and the query
 * come from them. Volume quantities use multipliers from the PRO message already in exportedData,
 * so the product mapper should run first; without it the multiplier passed in is 0. Each line's
 * money fields are then rewritten according to its producer's price export mode.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using JALLELIX.Common.Helpers;
using JALLELIX.Common.Interfaces;
using JALLELIX.Common.Types;
using JALLELIX.Connectors.Format_7_0.FileStruct;
using JALLELIX.Connectors.Format_7_0.Helpers;

namespace JALLELIX.Connectors.Format_7_0.FieldMappers
{
    public class MapperSAL : IFieldMapper
    {
        private ExportSettingsType _exportSettings;

        public void MapJallelixFields(ref Dictionary<string, List<object>> exportedData)
        {
            var result = new SAL_MESSAGE
            {
                from_date = _exportSettings.DateFrom,
                to_date = _exportSettings.DateTo,
                type_date = "issue_date"
            };

            var products = BuildProductLookup(exportedData);
            var priceSettings = new PriceSettingsResolver();
            var sqlQueryGenerator = new SqlQueryGenerator(_exportSettings, "SAL");

            using (var sqlConnection = new SqlConnection(Common.JallelixConf.Configuration.ConnectionString))
            {
                var sqlSelect = new SqlCommand(sqlQueryGenerator.Generate(), sqlConnection);
                sqlSelect.CommandTimeout = Common.JallelixConf.Configuration.ServerTimeout;

                sqlConnection.Open();
                SqlDataReader sqlReader = sqlSelect.ExecuteReader();
                // Grouping relies on the rows of one document arriving next to each other. A
                // change of the header id starts a new document, so interleaved rows would split
                // one document into several.
                string currentDocumentId = string.Empty;
                SAL_DOCUMENT document = null;

                while (sqlReader.Read())
                {
                    string documentId = sqlReader["IdDokumentuHandlowego"].ToString();
                    if (!string.Equals(currentDocumentId, documentId, StringComparison.Ordinal))
                    {
                        // Header fields are taken from the first row of each group.
                        document = CreateDocument(sqlReader);
                        result.documents.Add(document);
                        currentDocumentId = documentId;
                    }

                    document.items.Add(CreateItem(sqlReader, products, priceSettings));
                }

                sqlReader.Close();
            }

            // Checksums are summed per document after all rows are read, so they cover exactly the
            // documents in the message.
            foreach (var document in result.documents)
            {
                result.checksum_quantity += Format70Calculations.CalculateSalesChecksumQuantity(document.items);
                result.checksum_value += Format70Calculations.CalculateSalesChecksumValue(document.items);
            }

            if (!exportedData.ContainsKey("SAL"))
                exportedData.Add("SAL", new List<object>() { result });
        }

        /// <summary>
        /// Only the first PRO message is used. Products with blank ids are skipped, and for a
        /// repeated id the first product wins; keys compare case-sensitively.
        /// </summary>
        private static Dictionary<string, PRO> BuildProductLookup(Dictionary<string, List<object>> exportedData)
        {
            var result = new Dictionary<string, PRO>();
            if (!exportedData.ContainsKey("PRO") || exportedData["PRO"].Count == 0)
                return result;

            if (!(exportedData["PRO"][0] is PRO_MESSAGE proMessage))
                return result;

            foreach (var product in proMessage.products)
            {
                if (string.IsNullOrWhiteSpace(product.product_id))
                    continue;

                if (!result.ContainsKey(product.product_id))
                    result.Add(product.product_id, product);
            }

            return result;
        }

        /// <summary>
        /// Original and corrected document ids count only when they parse as a positive int; 0,
        /// blank or non-numeric ids leave them empty. Correction fields are filled only when the
        /// correction flag is 1, and Ksef ids only when configured; otherwise they are empty
        /// strings and DateTime.MinValue.
        /// </summary>
        private static SAL_DOCUMENT CreateDocument(SqlDataReader reader)
        {
            bool fillKsefIds = Common.JallelixConf.Configuration.FillKsefIds;
            bool isCorrection = ReadInt(reader, "DokumentKorekty") == 1;
            string docId = reader["IdDokumentu"].ToString();
            string originalDocId = ReadInt(reader, "IdDokumentuOryginalnego") > 0
                ? reader["IdDokumentuOryginalnego"].ToString()
                : string.Empty;
            string correctedDocId = ReadInt(reader, "IdDokumentuKorygowanego") > 0
                ? reader["IdDokumentuKorygowanego"].ToString()
                : string.Empty;

            var document = new SAL_DOCUMENT()
            {
                type_id = ResolveDocumentType(reader["SygnaturaDokumentu"].ToString()),
                branch_id = ResolveBranchId(reader["SymbolMagazynu"].ToString()),
                doc_id = docId,
                national_einvoice_id = fillKsefIds ? reader["KsefId"].ToString() : string.Empty,
                currency_id = reader["Waluta"].ToString(),
                issue_date = ReadDate(reader, "DataWystawienia"),
                sale_date = ReadDate(reader, "DataSprzedazy"),
                customer_id = NormalizeCustomerId(reader["IdKontrahenta"].ToString()),
                type_sale_id = "ST",
                cor_doc_id = isCorrection ? originalDocId : string.Empty,
                cor_national_einvoice_id = isCorrection && fillKsefIds ? reader["KsefIdDokumentuOryginalnego"].ToString() : string.Empty,
                cor_doc_date = isCorrection ? ReadDate(reader, "DataWystawieniaDokumentuOryginalnego") : DateTime.MinValue
            };

            // When the directly corrected document differs from the original, its id and number
            // are kept in the free fields. Example: original 100 and corrected 150 give field_1 =
            // corrected_direct_doc_id=150, while corrected 100 equals the original and sets
            // nothing.
            if (isCorrection && !string.IsNullOrWhiteSpace(correctedDocId) && !string.Equals(correctedDocId, originalDocId, StringComparison.Ordinal))
            {
                document.field_1 = "corrected_direct_doc_id=" + correctedDocId;
                document.field_2 = "corrected_direct_doc_number=" + reader["NumerDokumentuKorygowanego"].ToString();
            }

            return document;
        }

        private static SAL_POZ CreateItem(SqlDataReader reader, Dictionary<string, PRO> products, PriceSettingsResolver priceSettings)
        {
            decimal quantity = ReadDecimal(reader, "Ilosc");
            // Original quantity, net value and VAT are read only for lines flagged as corrections
            // (flag 1); otherwise they are 0.
            decimal quantityOriginal = ReadInt(reader, "CzyPozycjaKorekty") == 1
                ? ReadDecimal(reader, "IloscBylo")
                : 0m;
            // Products missing from the lookup give a multiplier of 0.
            decimal multiplierVol = ResolveMultiplierVol(reader["IdArtykulu"].ToString(), products);

            var item = new SAL_POZ()
            {
                item = ReadInt(reader, "IdPozycji"),
                product_id = reader["IdArtykulu"].ToString(),
                measure_unit_id = reader["IdJednostki"].ToString(),
                producer_id = reader["Producent"].ToString(),
                quantity = quantity,
                quantity_vol = Format70Calculations.CalculateQuantityVol(quantity, multiplierVol),
                net_price = ReadDecimal(reader, "CenaNettoPoRabacie"),
                net_value = ReadDecimal(reader, "WartoscNettoPozycji"),
                purchase_price = ReadDecimal(reader, "CenaZakupuNetto"),
                vat_value = ReadDecimal(reader, "WartoscVATPozycji"),
                promotion_type = 0,
                quantity_original = quantityOriginal,
                net_value_original = ReadInt(reader, "CzyPozycjaKorekty") == 1
                    ? ReadDecimal(reader, "WartoscNettoPozycjiBylo")
                    : 0m,
                quantity_vol_original = Format70Calculations.CalculateQuantityVol(quantityOriginal, multiplierVol),
                vat_value_original = ReadInt(reader, "CzyPozycjaKorekty") == 1
                    ? ReadDecimal(reader, "WartoscVATPozycjiBylo")
                    : 0m,
                doc_customer = NormalizeCustomerId(reader["IdKontrahenta"].ToString()),
                purchase_order = reader["NumerZamowieniaKlienta"].ToString()
            };

            // A blank producer is looked up under the default manufacturer, but the item keeps its
            // blank producer_id.
            string producer = string.IsNullOrWhiteSpace(item.producer_id) ? Common.JallelixConf.Configuration.DefaultManufacturer : item.producer_id;
            // Modes without a case here leave the row values unchanged.
            switch (priceSettings.ResolveMode(producer))
            {
                // Clears every sale amount while keeping the purchase price.
                case PriceExportMode.ZeroNetPrice:
                    item.net_price = 0m;
                    item.net_value = 0m;
                    item.vat_value = 0m;
                    item.net_value_original = 0m;
                    item.vat_value_original = 0m;
                    break;
                // Sells at the purchase price: quantity 3 at purchase 4.50 gives net_value 13.50.
                // VAT and the original amounts are cleared.
                case PriceExportMode.ReplaceNetPriceWithPurchasePrice:
                    item.net_price = item.purchase_price;
                    item.net_value = item.quantity * item.purchase_price;
                    item.vat_value = 0m;
                    item.net_value_original = 0m;
                    item.vat_value_original = 0m;
                    break;
                // Clears the purchase price as well as every sale amount.
                case PriceExportMode.ZeroPurchasePrice:
                    item.net_price = 0m;
                    item.net_value = 0m;
                    item.purchase_price = 0m;
                    item.vat_value = 0m;
                    item.net_value_original = 0m;
                    item.vat_value_original = 0m;
                    break;
            }

            return item;
        }

        private static decimal ResolveMultiplierVol(string productId, Dictionary<string, PRO> products)
        {
            return products.TryGetValue(productId, out PRO product)
                ? product.multiplier_vol
                : 0m;
        }

        /// <summary>
        /// Matching is exact and case-sensitive, so any other signature, such as fvk or an empty
        /// one, maps to INV.
        /// </summary>
        private static string ResolveDocumentType(string signature)
        {
            switch (signature)
            {
                case "FV":
                    return "INV";
                case "FVk":
                    return "INC";
                case "PR":
                    return "REC";
                case "PRk":
                    return "RCC";
                default:
                    return "INV";
            }
        }

        /// <summary>
        /// Blank customer ids become 1, the same retail id the customer mapper substitutes.
        /// </summary>
        private static string NormalizeCustomerId(string customerId)
        {
            return string.IsNullOrWhiteSpace(customerId) ? "1" : customerId;
        }

        private static string ResolveBranchId(string storeSymbolFromRow)
        {
            return StoreSymbolResolver.ResolveExportStoreSymbol(storeSymbolFromRow);
        }

        /// <summary>
        /// Missing or non-numeric amounts read as 0.
        /// </summary>
        private static decimal ReadDecimal(SqlDataReader reader, string fieldName)
        {
            return decimal.TryParse(reader[fieldName].ToString(), out decimal result) ? result : 0m;
        }

        /// <summary>
        /// An id beyond int range also reads as 0, which makes CreateDocument treat it as absent.
        /// </summary>
        private static int ReadInt(SqlDataReader reader, string fieldName)
        {
            return int.TryParse(reader[fieldName].ToString(), out int result) ? result : 0;
        }

        /// <summary>
        /// Unparsable or null dates give DateTime.MinValue, the same marker used for absent
        /// correction dates.
        /// </summary>
        private static DateTime ReadDate(SqlDataReader reader, string fieldName)
        {
            return DateTime.TryParse(reader[fieldName].ToString(), out DateTime result) ? result : DateTime.MinValue;
        }

        public ExportSettingsType ExportSettings
        {
            set { _exportSettings = value; }
        }
    }
}
