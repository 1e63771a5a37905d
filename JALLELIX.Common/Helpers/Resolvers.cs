/*
 * Turns settings into per-row decisions for exports: how a producer's prices are written, which
 * warehouses a query covers and what branch id is written for them, and which producer id is
 * written for a product. Every resolver reads JallelixConf.Configuration at call time. The
 * warehouse logic has two exclusive modes chosen by UseUnifiedWarehouseSelection: unified mode
 * with a Selected scope uses SelectedWarehouses, and legacy mode uses the single StoreSymbol with
 * StoreSymbolAlternative.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JALLELIX.Common.Types;

namespace JALLELIX.Common.Helpers
{
    /// <summary>Price mode of a producer: PriceRange2 for the producers listed in ExceptionManufacturer, else PriceRange.</summary>
    public class PriceSettingsResolver
    {
        public PriceExportMode ResolveMode(string producer)
        {
            var configuration = JallelixConf.Configuration;
            // Commas split the list, while case and spaces are ignored on both sides: "Abc Co,
            // XYZ" gives ABCCO and XYZ, so producer "abc co" is an exception and uses PriceRange2.
            var exceptions = (configuration.ExceptionManufacturer ?? "").ToUpper().Replace(" ", "")
                .Split(new[] { "," }, StringSplitOptions.RemoveEmptyEntries);
            var isException = exceptions.Contains((producer ?? "").ToUpper().Replace(" ", ""));
            // The texts must match exactly. Any other value, including an empty one, means Export.
            switch (isException ? configuration.PriceRange2 : configuration.PriceRange)
            {
                case "Ceny zakupu": return PriceExportMode.NotExport;
                case "Ceny zakupu w cenie sprzedaży": return PriceExportMode.WholesalePrice;
                case "Bez cen": return PriceExportMode.ExportWithoutPrice;
                default: return PriceExportMode.Export;
            }
        }

        /// <summary>
        /// NotExport and ExportWithoutPrice both give 0; only Export and WholesalePrice pass a
        /// value through.
        /// </summary>
        public decimal ResolveValue(string producer, decimal salesValue, decimal purchaseValue)
        {
            switch (ResolveMode(producer))
            {
                case PriceExportMode.Export: return salesValue;
                case PriceExportMode.WholesalePrice: return purchaseValue;
                default: return 0;
            }
        }

        /// <summary>
        /// True for Export only, so WholesalePrice gives false here even though ResolveValue
        /// returns a price for it.
        /// </summary>
        public bool ShouldExportPrices(string producer)
        {
            return ResolveMode(producer) == PriceExportMode.Export;
        }
    }

    /// <summary>The warehouses an export covers: the selected ones (unified mode) or the one StoreSymbol (legacy mode).</summary>
    public static class WarehouseSelectionResolver
    {
        private static bool IsSelection
        {
            get
            {
                var configuration = JallelixConf.Configuration;
                // Unified mode with any scope other than Selected means no selection, so no
                // warehouse filter is built.
                return configuration.UseUnifiedWarehouseSelection && configuration.WarehouseScope == WarehouseSelectionScope.Selected;
            }
        }

        public static IEnumerable<string> GetSelectedStoreSymbols()
        {
            // Blank symbols are dropped, and the list is built fresh on each call.
            return JallelixConf.Configuration.SelectedWarehouses
                .Select(w => w.Symbol).Where(s => !string.IsNullOrWhiteSpace(s)).ToList();
        }

        public static string ResolveUnifiedExportStoreSymbol(string storeSymbol)
        {
            // The match on Symbol ignores case and needs a non-blank AlternativeSymbol. With
            // Symbol MAG1 and AlternativeSymbol 01, "mag1" gives "01", and any unmatched symbol
            // comes back unchanged.
            var warehouse = JallelixConf.Configuration.SelectedWarehouses.FirstOrDefault(w =>
                string.Equals(w.Symbol, storeSymbol, StringComparison.OrdinalIgnoreCase) && !string.IsNullOrWhiteSpace(w.AlternativeSymbol));
            return warehouse == null ? storeSymbol : warehouse.AlternativeSymbol;
        }

        public static string BuildStoreSqlPrefix(string column)
        {
            var configuration = JallelixConf.Configuration;
            var symbols = IsSelection ? GetSelectedStoreSymbols().ToList() : new List<string>();
            // This condition and IsSelection cannot both hold, so the symbols come from only one
            // of the two modes.
            if (!configuration.UseUnifiedWarehouseSelection && !configuration.AllStoreExport && !string.IsNullOrWhiteSpace(configuration.StoreSymbol))
                symbols.Add(configuration.StoreSymbol);
            // An empty string means no warehouse condition at all.
            if (symbols.Count == 0)
                return "";
            // Quotes are doubled inside each literal. Column m.Symbol with MAG1 and O'K gives
            // "m.Symbol in ('MAG1','O''K') and ", ready to go in front of the rest of a WHERE
            // clause.
            return column + " in (" + string.Join(",", symbols.Select(s => "'" + s.Replace("'", "''") + "'")) + ") and ";
        }

        public static string ApplyStoreSelectionToWhereClause(string where, string column)
        {
            var prefix = BuildStoreSqlPrefix(column);
            if (!IsSelection || prefix == "")
                return where;
            // A where clause that begins with the legacy single-store condition has it removed, so
            // the IN list takes its place: "m.Symbol='MAG1' and x=1" with MAG1 and MAG2 selected
            // becomes "m.Symbol in ('MAG1','MAG2') and x=1".
            var single = column + "='" + JallelixConf.Configuration.StoreSymbol.Replace("'", "''") + "' and ";
            return prefix + (where.StartsWith(single, StringComparison.OrdinalIgnoreCase) ? where.Substring(single.Length) : where);
        }

        public static IEnumerable<string> GetExportStoreSymbols(IEnumerable<string> symbolsFromAsoRows)
        {
            // Symbols found in the rows win and are returned as they are, distinct and
            // case-sensitive. The selection and StoreSymbol are fallbacks for when the rows carry
            // none.
            var symbols = symbolsFromAsoRows.Where(s => !string.IsNullOrWhiteSpace(s)).Distinct().ToList();
            if (symbols.Count > 0)
                return symbols;
            if (IsSelection && GetSelectedStoreSymbols().Any())
                return GetSelectedStoreSymbols().Select(ResolveUnifiedExportStoreSymbol).Distinct().ToList();
            return new List<string> { StoreSymbolResolver.ResolveExportStoreSymbol(JallelixConf.Configuration.StoreSymbol) };
        }
    }

    /// <summary>Branch id written to the files for a warehouse symbol of the database.</summary>
    public static class StoreSymbolResolver
    {
        public static string ResolveExportStoreSymbol(string storeSymbolFromRow)
        {
            // In legacy mode a non-blank StoreSymbolAlternative replaces every row's symbol. Only
            // when it is blank is the row's own symbol used, with StoreSymbol for a blank row.
            var configuration = JallelixConf.Configuration;
            if (configuration.UseUnifiedWarehouseSelection)
                return WarehouseSelectionResolver.ResolveUnifiedExportStoreSymbol(storeSymbolFromRow);
            if (!string.IsNullOrWhiteSpace(configuration.StoreSymbolAlternative))
                return configuration.StoreSymbolAlternative;
            return string.IsNullOrWhiteSpace(storeSymbolFromRow) ? configuration.StoreSymbol : storeSymbolFromRow;
        }
    }

    /// <summary>Producer id written for a product: the configured producer for mapped products, the category for competitors (unless their own producer is wanted).</summary>
    public static class ProducerResolver
    {
        public static string ResolveProducer(string producer, string categoryName, bool isCompetitorProduct, bool isMappedProducerProduct)
        {
            var configuration = JallelixConf.Configuration;
            // A mapped product always gets DefaultManufacturer, whatever its own producer or
            // category.
            if (isMappedProducerProduct)
                return configuration.DefaultManufacturer;
            // A competitor with producer X and category Kawa gives Kawa. When
            // UseProducerForCompetition is set it gives X instead, and a blank category falls
            // through to the rule below.
            if (isCompetitorProduct && !(configuration.UseProducerForCompetition && !string.IsNullOrWhiteSpace(producer)) && !string.IsNullOrWhiteSpace(categoryName))
                return categoryName;
            return string.IsNullOrWhiteSpace(producer) ? configuration.DefaultManufacturer : producer;
        }
    }
}
