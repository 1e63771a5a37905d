/*
 * Derives the stock export message from the product message already in exportedData, one stock
 * line per product, then sets quantity and value checksums over all lines. It runs no query, so
 * the product mapper must run first; otherwise the message has no lines.
 */
using System;
using System.Collections.Generic;
using JALLELIX.Common.Interfaces;
using JALLELIX.Common.Types;
using JALLELIX.Connectors.Format_7_0.FileStruct;
using JALLELIX.Connectors.Format_7_0.Helpers;

namespace JALLELIX.Connectors.Format_7_0.FieldMappers
{
    public class MapperSTO : IFieldMapper
    {
        private ExportSettingsType _exportSettings;

        public void MapJallelixFields(ref Dictionary<string, List<object>> exportedData)
        {
            var result = new STO_MESSAGE();

            foreach (var product in GetProducts(exportedData))
            {
                // Every line is dated today and has no batch, with stock type 1 and a fixed
                // far-future expiry. Value is stock times the exported net price: 10 units at 2.50
                // give 25.00.
                result.items.Add(new STO()
                {
                    branch_id = product.branch_id,
                    product_id = product.product_id,
                    stock_date = DateTime.Now.Date,
                    stock = product.stock_on_hand,
                    measure_unit_id = product.measure_unit_id,
                    producer_id = product.producer_id,
                    net_value = product.stock_on_hand * product.net_price,
                    currency_id = product.currency_id,
                    stock_type = 1,
                    batch_no = "NO_BATCH",
                    expiration_date = new DateTime(9999, 12, 31)
                });
            }

            result.checksum_quantity = Format70Calculations.CalculateStockChecksumQuantity(result.items);
            result.checksum_value = Format70Calculations.CalculateStockChecksumValue(result.items);
            if (!exportedData.ContainsKey("STO"))
                exportedData.Add("STO", new List<object>() { result });
        }

        /// <summary>
        /// Yields nothing when PRO is missing or empty, or when its first entry is not a product
        /// message; only that first entry is read.
        /// </summary>
        private static IEnumerable<PRO> GetProducts(Dictionary<string, List<object>> exportedData)
        {
            if (!exportedData.ContainsKey("PRO"))
                yield break;

            if (exportedData["PRO"].Count == 0)
                yield break;

            if (!(exportedData["PRO"][0] is PRO_MESSAGE proMessage))
                yield break;

            foreach (var product in proMessage.products)
            {
                yield return product;
            }
        }

        public ExportSettingsType ExportSettings
        {
            set { _exportSettings = value; }
        }
    }
}
