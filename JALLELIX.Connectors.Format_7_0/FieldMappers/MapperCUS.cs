/*
 * Builds the customer export message from a database query, writing one record per customer and
 * branch and adding a synthetic retail customer for each report branch. Branch sets come from the
 * product and sales messages already held in exportedData, so this mapper expects those mappers to
 * have run first; without them it falls back to configured store symbols. Query rows with the
 * retail id or retail name are dropped and replaced by the synthetic records. A case-insensitive
 * key set keeps each branch and customer pair to one entry, and the message is stored under CUS
 * only when that key is absent.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using JALLELIX.Common.Interfaces;
using JALLELIX.Common.Types;
using JALLELIX.Connectors.Format_7_0.FileStruct;
using JALLELIX.Connectors.Format_7_0.Helpers;

namespace JALLELIX.Connectors.Format_7_0.FieldMappers
{
    public class MapperCUS : IFieldMapper
    {
        private ExportSettingsType _exportSettings;

        public void MapJallelixFields(ref Dictionary<string, List<object>> exportedData)
        {
            var result = new CUS_MESSAGE();
            // Keys join branch and customer id with a control character, so A1 with 23 and A12
            // with 3 give different keys; comparison ignores case.
            var emittedKeys = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            var customerBranches = BuildCustomerBranches(exportedData);
            var reportBranches = BuildReportBranches(exportedData);
            var sqlQueryGenerator = new SqlQueryGenerator(ref exportedData, "CUS");

            using (var sqlConnection = new SqlConnection(Common.JallelixConf.Configuration.ConnectionString))
            {
                var sqlSelect = new SqlCommand(sqlQueryGenerator.Generate(), sqlConnection);
                sqlSelect.CommandTimeout = Common.JallelixConf.Configuration.ServerTimeout;

                sqlConnection.Open();
                SqlDataReader sqlReader = sqlSelect.ExecuteReader();

                while (sqlReader.Read())
                {
                    // A missing or unparsable flag reads as 0, so such customers count as retail.
                    bool isRetailCustomer = ReadInt(sqlReader, "PlatnikVat") == 0;
                    string tin = Format70MappingRules.NormalizeTin(sqlReader["NIP"].ToString());
                    // An empty id becomes 1, the retail id, which the filter below then drops.
                    string customerId = DefaultIfEmpty(sqlReader["IdKontrahenta"].ToString(), "1");

                    foreach (var branch in ResolveBranchesForCustomer(customerId, customerBranches, reportBranches))
                    {
                        var customer = CreateCustomer(sqlReader, branch, customerId, tin, isRetailCustomer);
                        string key = branch + "\u001F" + customerId;
                        // The Add call runs last, so rejected rows never claim a key; for
                        // duplicate rows of the same customer and branch only the first is kept.
                        if (customer.customer_id != "1" &&
                            customer.customer_name != "Sprzedaż detaliczna" && emittedKeys.Add(key))
                        {
                            result.customers.Add(customer);
                        }
                    }
                }

                sqlReader.Close();
            }

            // The loop above never adds a key ending in 1, so every report branch receives exactly
            // one retail record here.
            foreach (var branch in reportBranches)
            {
                string retailKey = branch + "\u001F" + "1";
                if (!emittedKeys.Add(retailKey))
                    continue;

                result.customers.Add(new CUS()
                {
                    branch_id = branch,
                    customer_id = "1",
                    payer_id = "1",
                    customer_name = "Sprzedaż detaliczna",
                    alternative_customer_name = "Sprzedaż detaliczna",
                    customer_type = "PRV",
                    country_id = "PL",
                    city = "BRAK",
                    street = "BRAK",
                    apt_number = string.Empty,
                    postal_code = "00000",
                    tin = string.Empty,
                    activity = 1
                });
            }

            // If CUS is already present, this result is discarded rather than merged.
            if (!exportedData.ContainsKey("CUS"))
                exportedData.Add("CUS", new List<object>() { result });
        }

        /// <summary>
        /// Null, DBNull (whose text is empty) and non-numeric values all yield 0.
        /// </summary>
        private static int ReadInt(SqlDataReader reader, string fieldName)
        {
            return int.TryParse(reader[fieldName].ToString(), out int result) ? result : 0;
        }

        /// <summary>
        /// Full and short names each fall back to the other when blank; if both are blank, the name
        /// stays blank. Payer defaults to 1, the apartment number and the third and fourth regions
        /// are empty, and coordinates are fixed at zero.
        /// </summary>
        private static CUS CreateCustomer(SqlDataReader reader, string branch, string customerId, string tin, bool isRetailCustomer)
        {
            var customer = new CUS()
            {
                branch_id = branch,
                customer_id = customerId,
                payer_id = DefaultIfEmpty(reader["IdPlatnika"].ToString(), "1"),
                customer_name = DefaultIfEmpty(reader["NazwaPelna"].ToString(), reader["NazwaSkrot"].ToString()),
                alternative_customer_name = DefaultIfEmpty(reader["NazwaSkrot"].ToString(), reader["NazwaPelna"].ToString()),
                customer_type = Format70MappingRules.DetermineCustomerType(tin, isRetailCustomer),
                country_id = Format70MappingRules.NormalizeCountryId(reader["IdKraj"].ToString()),
                city = reader["Miejscowosc"].ToString(),
                street = reader["UlicaLokal"].ToString(),
                apt_number = string.Empty,
                postal_code = reader["KodPocztowy"].ToString(),
                tin = tin,
                activity = ReadInt(reader, "Aktywny")
            };

            customer.latitude = 0m;
            customer.longitude = 0m;
            customer.region_1 = reader["Wojewodztwo"].ToString();
            customer.region_2 = reader["PowiatPropozycja"].ToString();
            customer.region_3 = string.Empty;
            customer.region_4 = string.Empty;

            return customer;
        }

        /// <summary>
        /// In unified selection mode, maps each customer id to the branches of its sales documents,
        /// ignoring case on both; documents with a blank customer or branch are skipped. Outside
        /// that mode, or without SAL data, the map is empty and every customer falls back to the
        /// report branches.
        /// </summary>
        private static Dictionary<string, HashSet<string>> BuildCustomerBranches(Dictionary<string, List<object>> exportedData)
        {
            var result = new Dictionary<string, HashSet<string>>(StringComparer.OrdinalIgnoreCase);
            if (!Common.JallelixConf.Configuration.UseUnifiedWarehouseSelection || exportedData == null || !exportedData.ContainsKey("SAL"))
                return result;

            foreach (var messageObject in exportedData["SAL"].OfType<SAL_MESSAGE>())
            {
                foreach (var document in messageObject.documents)
                {
                    if (document == null || string.IsNullOrWhiteSpace(document.customer_id) || string.IsNullOrWhiteSpace(document.branch_id))
                        continue;

                    if (!result.TryGetValue(document.customer_id, out HashSet<string> branches))
                    {
                        branches = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                        result.Add(document.customer_id, branches);
                    }

                    branches.Add(document.branch_id);
                }
            }

            return result;
        }

        /// <summary>
        /// Outside unified mode the set holds only the legacy branch. Otherwise it collects the
        /// resolved selected store symbols (when scope is Selected), every product branch and every
        /// sales document branch. If nothing was found, it holds the resolved configured store
        /// symbol, so the set is never empty.
        /// </summary>
        private static HashSet<string> BuildReportBranches(Dictionary<string, List<object>> exportedData)
        {
            var result = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            if (!Common.JallelixConf.Configuration.UseUnifiedWarehouseSelection)
            {
                result.Add(GetLegacyBranchId());
                return result;
            }

            if (Common.JallelixConf.Configuration.WarehouseScope == WarehouseSelectionScope.Selected)
            {
                foreach (string storeSymbol in Common.Helpers.WarehouseSelectionResolver.GetSelectedStoreSymbols())
                {
                    result.Add(Common.Helpers.WarehouseSelectionResolver.ResolveUnifiedExportStoreSymbol(storeSymbol));
                }
            }

            if (exportedData != null && exportedData.ContainsKey("PRO"))
            {
                foreach (var messageObject in exportedData["PRO"].OfType<PRO_MESSAGE>())
                {
                    foreach (var product in messageObject.products)
                    {
                        if (product != null && !string.IsNullOrWhiteSpace(product.branch_id))
                            result.Add(product.branch_id);
                    }
                }
            }

            if (exportedData != null && exportedData.ContainsKey("SAL"))
            {
                foreach (var messageObject in exportedData["SAL"].OfType<SAL_MESSAGE>())
                {
                    foreach (var document in messageObject.documents)
                    {
                        if (document != null && !string.IsNullOrWhiteSpace(document.branch_id))
                            result.Add(document.branch_id);
                    }
                }
            }

            if (result.Count == 0)
                result.Add(Common.Helpers.WarehouseSelectionResolver.ResolveUnifiedExportStoreSymbol(Common.JallelixConf.Configuration.StoreSymbol));

            return result;
        }

        /// <summary>
        /// A customer with sales branches is emitted in exactly those. In unified mode, a customer
        /// without sales falls back to every report branch; in legacy mode, every customer gets the
        /// single legacy branch. Example: customer 42 with invoices only in B1 yields one record in
        /// B1, even if B2 also appears in products.
        /// </summary>
        private static IEnumerable<string> ResolveBranchesForCustomer(string customerId, Dictionary<string, HashSet<string>> customerBranches, HashSet<string> reportBranches)
        {
            if (Common.JallelixConf.Configuration.UseUnifiedWarehouseSelection
                && customerBranches.TryGetValue(customerId, out HashSet<string> mappedBranches)
                && mappedBranches.Count > 0)
            {
                return mappedBranches;
            }

            if (Common.JallelixConf.Configuration.UseUnifiedWarehouseSelection)
                return reportBranches;

            return new[] { GetLegacyBranchId() };
        }

        private static string DefaultIfEmpty(string value, string fallback)
        {
            return string.IsNullOrWhiteSpace(value) ? fallback : value;
        }

        /// <summary>
        /// The alternative store symbol wins whenever it is non-blank.
        /// </summary>
        private static string GetLegacyBranchId()
        {
            return string.IsNullOrWhiteSpace(Common.JallelixConf.Configuration.StoreSymbolAlternative)
                ? Common.JallelixConf.Configuration.StoreSymbol
                : Common.JallelixConf.Configuration.StoreSymbolAlternative;
        }

        public ExportSettingsType ExportSettings
        {
            set { _exportSettings = value; }
        }
    }
}
