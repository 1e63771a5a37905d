/*
 * Small helpers for connectors: pulling a sales rep id out of text, merging duplicate single-item
 * export documents by reflection, reading one value from the ERP database named by the settings,
 * and creating the product mapping table. The SQL helpers open a new connection for each call,
 * using the connection string and timeout current at that moment.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Reflection;

namespace JALLELIX.Common.Helpers
{
    public static class EmployeeIdHelper
    {
        /// <summary>Sales rep id from an import file: its digits, or 0 when it has none.</summary>
        public static long ParseEmployeeId(string value)
        {
            // Only digits are kept, so "PH-12a3" gives "123" and then 123. Null, text with no
            // digits, or more digits than a long holds makes TryParse fail, and the result is 0.
            long id;
            var digits = new string((value ?? "").Where(char.IsDigit).ToArray());
            return long.TryParse(digits, out id) ? id : 0;
        }
    }

    public static class ExportRowAggregationHelper
    {
        /// <summary>Merges documents of one item whose header and other item fields are equal, summing the named item fields.</summary>
        public static List<object> MergeSingleItemRows(List<object> docs, string[] sumFieldNames)
        {
            // The result keeps each document's first position. A later duplicate is folded into
            // the first document with its key and then dropped.
            var result = new List<object>();
            var byKey = new Dictionary<string, object>();
            foreach (var doc in docs)
            {
                // Documents are read by reflection through public fields named Items and Header.
                // Any document whose Items list is missing or does not hold exactly one item
                // passes through unchanged.
                var items = doc.GetType().GetField("Items").GetValue(doc) as System.Collections.IList;
                if (items == null || items.Count != 1)
                {
                    result.Add(doc);
                    continue;
                }
                var header = doc.GetType().GetField("Header").GetValue(doc);
                var item = items[0];
                var itemFields = item.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance);
                // The key is every header field plus every item field not named in sumFieldNames,
                // joined with one separator between fields and another between the header part and
                // the item part. Two documents equal in all of these except Ilosc 2 and 3 (when
                // Ilosc is summed) become one document with 5.
                var key = string.Join("\u001f", header.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance).Select(f => Convert.ToString(f.GetValue(header))))
                    + "\u001e" + string.Join("\u001f", itemFields.Where(f => !sumFieldNames.Contains(f.Name)).Select(f => Convert.ToString(f.GetValue(item))));
                object first;
                if (!byKey.TryGetValue(key, out first))
                {
                    byKey.Add(key, doc);
                    result.Add(doc);
                    continue;
                }
                var firstItem = ((System.Collections.IList)first.GetType().GetField("Items").GetValue(first))[0];
                // Only decimal fields are summed, and they are changed in place on the first
                // document's item. A named field of another type is left out of the key and keeps
                // the first document's value.
                foreach (var field in itemFields.Where(f => sumFieldNames.Contains(f.Name) && f.FieldType == typeof(decimal)))
                    field.SetValue(firstItem, (decimal)field.GetValue(firstItem) + (decimal)field.GetValue(item));
            }
            return result;
        }
    }

    /// <summary>Single values read from the ERP database of the settings.</summary>
    public class SqlHelper
    {
        public static SqlHelper Instance { get; } = new SqlHelper();

        /// <summary>
        /// DBNull is turned into null, so a query with no row and a NULL result look the same to
        /// the caller.
        /// </summary>
        public object GetScalar(string sql)
        {
            using (var connection = new SqlConnection(JallelixConf.Configuration.ConnectionString))
            using (var command = new SqlCommand(sql, connection) { CommandTimeout = JallelixConf.Configuration.ServerTimeout })
            {
                connection.Open();
                var value = command.ExecuteScalar();
                return value == DBNull.Value ? null : value;
            }
        }
    }

    /// <summary>The table of products mapped to the configured producer (queried as pm).</summary>
    public static class ProductMappingHelper
    {
        public static void EnsureSchema()
        {
            // Issued through GetScalar only for its side effect. The IF guard makes repeated calls
            // harmless, and the composite key allows each product–producer code pair once.
            SqlHelper.Instance.GetScalar(
                "IF OBJECT_ID(N'JALLELIX_ProductMapping', N'U') IS NULL " +
                "CREATE TABLE JALLELIX_ProductMapping (Id_Artykulu INT NOT NULL, KodProducenta NVARCHAR(50) NOT NULL, PRIMARY KEY (Id_Artykulu, KodProducenta))");
        }
    }
}
