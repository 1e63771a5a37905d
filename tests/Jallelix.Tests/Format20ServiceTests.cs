/*
 * Runs the Format 2.0 export against a SQL Server fixture filled by a script and compares the
 * exported report files line by line. The connector service reads the fixture's configuration,
 * writes one file per report kind, and the Lines helper reads it back. The tests vary the report
 * mode, the selected warehouses and the price range, and check how the rows change.
 */
using System;
using System.Linq;
using JALLELIX.Common;
using JALLELIX.Common.Types;
using JALLELIX.Connector;
using Xunit;

namespace Jallelix.Tests
{
    public class Format20ServiceTests
    {
        private const string Version = "Format 2.0 Spec";

        private static string[] Lines(SqlServerFixture server, string kind)
        {
            // Splitting on the platform newline and dropping empty entries keeps a trailing line
            // break from adding an empty row.
            return server.ExportedFile(kind).Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
        }

        [Fact]
        public void ExportWritesSalesActiveShopsAndSalesTasksSummedOverTheDatabases()
        {
            using (var server = new SqlServerFixture(Version, "format20.sql"))
            {
                new JallelixConnectorService(Version).Export();

                // In every expected sales row the fourth amount equals the second minus the third,
                // for example 60.00 - 42.00 = 18.00 and -10.00 - (-7.00) = -3.00.
                Assert.Equal(new[]
                {
                    "AGREGAT;;0;1;R1;SPRZEDAZ;Sprzedaż ACME;;;0;;;F20;PRODUCENT;ACME;Acme S.A.;2024-03-05;ACME;Kawa;K-501;5900000000017;Sklep Jan;1;ERP;6.0000;60.00;42.00;18.00",
                    "AGREGAT;;0;1;R1;SPRZEDAZ;Sprzedaż ACME;;;0;;;F20;PRODUCENT;ACME;Acme S.A.;2024-03-05;ACME;Kawa;K-501;5900000000017;Sklep Ola;1;ERP;2.0000;20.00;0.00;20.00",
                    "AGREGAT;;0;1;R1;SPRZEDAZ;Sprzedaż ACME;;;0;;;F20;PRODUCENT;ACME;Acme S.A.;2024-03-10;ACME;Kawa;K-501;5900000000017;Sklep Jan;1;ERP;-1.0000;-10.00;-7.00;-3.00"
                }, Lines(server, "R1_SPRZEDAZ"));
                Assert.Equal(new[]
                {
                    "AGREGAT;;0;2;R2;AKTYWNI;Aktywne sklepy;;;0;;;F20;PRODUCENT;ACME;Acme S.A.;2024-03-01;2024-03-31;31;25.00;Sklep Jan;1;ERP;50.00;5.0000;1",
                    "AGREGAT;;0;2;R2;AKTYWNI;Aktywne sklepy;;;0;;;F20;PRODUCENT;ACME;Acme S.A.;2024-03-01;2024-03-31;31;25.00;Sklep Ola;1;ERP;20.00;2.0000;0"
                }, Lines(server, "R2_AKTYWNE_SKLEPY"));
                Assert.Equal(new[]
                {
                    "AGREGAT;;0;3;R3;ZADANIA;Zadania;;;0;;;F20;PRODUCENT;ACME;Acme S.A.;7;Kawa 5 opakowań;2024-03-10;Sklep Jan;1;ERP;1;5.0000;7.0000;5.0000;1",
                    "AGREGAT;;0;3;R3;ZADANIA;Zadania;;;0;;;F20;PRODUCENT;ACME;Acme S.A.;7;Kawa 5 opakowań;2024-03-05;Sklep Ola;1;ERP;1;2.0000;7.0000;5.0000;0"
                }, Lines(server, "R3_ZADANIA_SPRZEDAZOWE"));
            }
        }

        [Fact]
        public void PerDatabaseModeWritesEachDatabasesRows()
        {
            using (var server = new SqlServerFixture(Version, "format20.sql"))
            {
                // Switches from aggregated rows to per-database rows, which carry the database
                // name "ERP" and identifiers in their leading fields.
                server.Configuration.GlobalReportMode = "PER_BAZA";
                new JallelixConnectorService(Version).Export();

                Assert.Equal("PER_BAZA;ERP;1;1;R1;SPRZEDAZ;Sprzedaż ACME;ERP;Mag;1;1234563218;Firma;F20;PRODUCENT;ACME;Acme S.A.;2024-03-05;ACME;Kawa;K-501;5900000000017;Sklep Jan;0;;6.0000;60.00;42.00;18.00",
                    Lines(server, "R1_SPRZEDAZ")[0]);
                // The per-database mode yields the same three sales rows as the aggregated mode in
                // the first test.
                Assert.Equal(3, Lines(server, "R1_SPRZEDAZ").Length);
                Assert.All(Lines(server, "R2_AKTYWNE_SKLEPY").Concat(Lines(server, "R3_ZADANIA_SPRZEDAZOWE")),
                    line => Assert.StartsWith("PER_BAZA;ERP;1;", line));
                Assert.Equal(2, Lines(server, "R3_ZADANIA_SPRZEDAZOWE").Length);
            }
        }

        [Fact]
        public void SelectedWarehousesNarrowTheSales()
        {
            using (var server = new SqlServerFixture(Version, "format20.sql"))
            {
                server.Configuration.UseUnifiedWarehouseSelection = true;
                server.Configuration.WarehouseScope = WarehouseSelectionScope.Selected;
                server.Configuration.SelectedWarehouses.Add(new WarehouseSetting { Symbol = "MAG2" });
                new JallelixConnectorService(Version).Export();

                // Cutting each line at "Sklep" compares only the shop and amount fields. Only the
                // row for "Sklep Ola" remains after selecting MAG2.
                Assert.Equal(new[] { "Sklep Ola;1;ERP;2.0000;20.00;0.00;20.00" },
                    Lines(server, "R1_SPRZEDAZ").Select(line => line.Substring(line.IndexOf("Sklep", StringComparison.Ordinal))));
            }
        }

        [Fact]
        public void WithoutPricesTheSalesValuesAreZero()
        {
            using (var server = new SqlServerFixture(Version, "format20.sql"))
            {
                server.Configuration.PriceRange = "Bez cen";
                new JallelixConnectorService(Version).Export();

                // Skip(24) keeps fields 24 onwards, which are the four amounts. The quantities
                // stay, and every amount becomes 0.00 under "Bez cen".
                Assert.Equal(new[] { "6.0000;0.00;0.00;0.00", "2.0000;0.00;0.00;0.00", "-1.0000;0.00;0.00;0.00" },
                    Lines(server, "R1_SPRZEDAZ").Select(line => string.Join(";", line.Split(';').Skip(24))));
            }
        }
    }
}
