/*
 * Tests the shared Jallelix settings and the resolvers that read them. Settings.Reset deletes the
 * settings file and reloads, and it returns the live configuration object. The tests then change
 * that object and call static resolvers such as WarehouseSelectionResolver, which see the change
 * at once. The resolvers turn price ranges, exception producers and warehouse choices into export
 * modes and SQL fragments.
 */
using System;
using System.IO;
using JALLELIX.Common;
using JALLELIX.Common.Helpers;
using JALLELIX.Common.Types;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Jallelix.Tests
{
    public static class Settings
    {
        /// <summary>Fresh default settings, as the service sees them with no settings file.</summary>
        public static JallelixConfiguration Reset()
        {
            // With no file present, the load that follows produces default values, which gives
            // each test the same starting point.
            File.Delete(JallelixConfiguration.FilePath);
            JallelixConf.LoadFromFile();
            return JallelixConf.Configuration;
        }
    }

    public class CommonTests
    {
        [Fact]
        public void SettingsAreSavedAndLoadedBackIntoBothViews()
        {
            var configuration = Settings.Reset();
            configuration.ConnectorVersion = "Format 7.0";
            configuration.ClientExportRangeType = ClientExportRangeTypes.PowiazaniZeSprzedaza;
            configuration.ExportDays.Add(DayOfWeek.Friday);
            configuration.SelectedWarehouses.Add(new WarehouseSetting { Symbol = "MAG1", AlternativeSymbol = "B1" });
            configuration.SaveToFile();
            // Changed after saving. The reload below must replace it with the saved value, which
            // proves the values come from the file.
            configuration.ConnectorVersion = "changed";

            JallelixConf.LoadFromFile();

            Assert.Equal("Format 7.0", JALLELIX.Common.JallelixConf.Configuration.ConnectorVersion);
            Assert.Equal(ClientExportRangeTypes.Current, JALLELIX.Common.JallelixConf.Configuration.ClientExportRangeType);
            Assert.Contains(DayOfWeek.Friday, JallelixConf.Configuration.ExportDays);
            Assert.True(JallelixConf.Configuration.GlobalReportShowResults);
            // A lowercase symbol still resolves to the alternative symbol "B1" stored for "MAG1",
            // so the lookup ignores case.
            Assert.Equal("B1", WarehouseSelectionResolver.ResolveUnifiedExportStoreSymbol("mag1"));
            // Resets again so the file written by this test does not reach the next test.
            Settings.Reset();
        }

        [Fact]
        public void PriceModeOfExceptionProducersComesFromPriceRange2()
        {
            var configuration = Settings.Reset();
            configuration.PriceRange = "Ceny zakupu";
            configuration.PriceRange2 = "Bez cen";
            // A comma-separated list of producers; the lookups below show that matching ignores
            // case ("big foods" against "Big Foods").
            configuration.ExceptionManufacturer = "ACME, Big Foods";
            var resolver = new PriceSettingsResolver();

            Assert.Equal(PriceExportMode.NotExport, resolver.ResolveMode("Other"));
            Assert.Equal(PriceExportMode.ZeroNetPrice, resolver.ResolveMode("Other"));
            Assert.Equal(PriceExportMode.ExportWithoutPrice, resolver.ResolveMode("big foods"));
            Assert.Equal(PriceExportMode.ZeroPurchasePrice, resolver.ResolveMode("ACME"));

            configuration.PriceRange = "Ceny zakupu w cenie sprzedaży";
            Assert.Equal(7m, resolver.ResolveValue("Other", 10m, 7m));
            Assert.Equal(PriceExportMode.ReplaceNetPriceWithPurchasePrice, resolver.ResolveMode("Other"));
            // With an empty price range, ResolveValue returns the sale value 10 instead of the
            // purchase value 7.
            configuration.PriceRange = "";
            Assert.Equal(10m, resolver.ResolveValue("Other", 10m, 7m));
            Assert.True(resolver.ShouldExportPrices("Other"));
            Assert.False(resolver.ShouldExportPrices("ACME"));
        }

        [Fact]
        public void WarehousePrefixCoversNoneOneOrSeveralWarehouses()
        {
            var configuration = Settings.Reset();
            configuration.UseUnifiedWarehouseSelection = true;
            configuration.WarehouseScope = WarehouseSelectionScope.All;
            // Unified selection with scope All adds no filter at all, so the prefix is the empty
            // string.
            Assert.Equal("", WarehouseSelectionResolver.BuildStoreSqlPrefix("m.symbol"));

            configuration.WarehouseScope = WarehouseSelectionScope.Selected;
            configuration.SelectedWarehouses.Add(new WarehouseSetting { Symbol = "MAG'1" });
            // The single quote in the symbol is doubled for SQL, so "MAG'1" becomes 'MAG''1'
            // inside the in-list.
            Assert.Equal("m.symbol in ('MAG''1') and ", WarehouseSelectionResolver.BuildStoreSqlPrefix("m.symbol"));

            configuration.SelectedWarehouses.Add(new WarehouseSetting { Symbol = "MAG2" });
            // The column expression passed in is used as given, so a caller can target any alias.
            Assert.Equal("mag.Symbol in ('MAG''1','MAG2') and ", WarehouseSelectionResolver.BuildStoreSqlPrefix("mag.Symbol"));

            configuration.StoreSymbol = "MAG1";
            // When unified selection is on, the existing equality test on the store column is
            // replaced by the in-list of selected warehouses, and the rest of the clause is kept.
            Assert.Equal("m.symbol in ('MAG''1','MAG2') and f.nazwa='C'",
                WarehouseSelectionResolver.ApplyStoreSelectionToWhereClause("m.symbol='MAG1' and f.nazwa='C'", "m.symbol"));
        }

        [Fact]
        public void LegacyModeRestrictsToTheStoreSymbolUnlessAllStores()
        {
            var configuration = Settings.Reset();
            configuration.StoreSymbol = "MAG1";
            // Without unified selection, the configured StoreSymbol alone forms the in-list.
            Assert.Equal("m.symbol in ('MAG1') and ", WarehouseSelectionResolver.BuildStoreSqlPrefix("m.symbol"));
            // In legacy mode the where clause is returned unchanged.
            Assert.Equal("m.symbol='MAG1' and x", WarehouseSelectionResolver.ApplyStoreSelectionToWhereClause("m.symbol='MAG1' and x", "m.symbol"));
            configuration.StoreSymbolAlternative = "ALT";
            // With no symbols passed in, the configured alternative symbol is returned instead of
            // StoreSymbol.
            Assert.Equal(new[] { "ALT" }, WarehouseSelectionResolver.GetExportStoreSymbols(new string[0]));
            configuration.AllStoreExport = true;
            // AllStoreExport removes the store filter entirely.
            Assert.Equal("", WarehouseSelectionResolver.BuildStoreSqlPrefix("m.symbol"));
        }
    }
}
