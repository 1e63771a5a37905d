/*
 * Runs the Format 3.3 connector end to end against a SQL Server fixture. Start fills in a shared
 * configuration. The import methods read text files from the import folder into the database, and
 * Export writes product, stock, sales, category-sales and customer files for March 2024. The tests
 * compare these files field by field and check where imported files are moved.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using JALLELIX.Common.Types;
using JALLELIX.Connector;
using Xunit;

namespace Jallelix.Tests
{
    public class Format33ServiceTests
    {
        private const string Version = "Format 3.3_ASK_2_DW_FenvoVel";

        /// <summary>
        /// Products are picked by an exact match of the category name "Kawy", and competitor
        /// products are picked by the trade-index field. The expected product files depend on both
        /// settings.
        /// </summary>
        private static SqlServerFixture Start()
        {
            var server = new SqlServerFixture(Version, "format33.sql");
            var configuration = server.Configuration;
            configuration.CompanyName = "Firma";
            configuration.StoreSymbol = "MAG1";
            configuration.DefaultManufacturer = "Acme";
            configuration.ProductFieldIdent = "Nazwa kategorii";
            configuration.MethodIdentProducts = MethodsIdentField.Exactly;
            configuration.ValueIdentProducts = "Kawy";
            configuration.CanExportCompetitionProducts = true;
            configuration.CompetitionProductsFieldIdent = "Indeks_handlowy";
            configuration.ClientExportRangeType = ClientExportRangeTypes.Current;
            return server;
        }

        private static void Export(SqlServerFixture server)
        {
            // Clearing the export folder first means the file read back comes from this run only,
            // which matters when one test exports twice.
            if (Directory.Exists(server.Configuration.ExportFolder))
                Directory.Delete(server.Configuration.ExportFolder, true);
            var service = new JallelixConnectorService(Version);
            service.ExportSettings.DateFrom = new DateTime(2024, 3, 1);
            service.ExportSettings.DateTo = new DateTime(2024, 3, 31);
            service.Export();
        }

        private static string[] Lines(SqlServerFixture server, string kind)
        {
            // Splits on both CRLF and LF, so the comparison does not depend on which line ending
            // the writer used.
            return server.ExportedFile(kind).Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries);
        }

        private static void Write(SqlServerFixture server, string name, params string[] lines)
        {
            File.WriteAllLines(Path.Combine(server.Configuration.ImportFolder, name), lines);
        }

        [Fact]
        public void AskImportThenExportWritesProductsStockSalesCategorySalesAndCustomers()
        {
            using (var server = Start())
            {
                // The ASK file has a header line with the query id and date range, then a detail
                // line for warehouse MAG1 and category KAT1. This imported query is what produces
                // the Q1 blocks in the RPK file below.
                Write(server, "ASK_1.txt", "Q1;2024-03-01;2024-03-31;", "MAG1;501;KAT1;1;Kawy");
                new JallelixConnectorService(Version).ImportASKs();
                Export(server);

                Assert.Equal(new[]
                {
                    "MAG1;501;;5900000000017;Kawa;Kawa;PLN;10.00;23.00;szt;szt;Acme;Acme;0;6.000000",
                    "MAG1;502;;00000000000000;Kawa zielona;Kawa zielona;PLN;8.00;5.00;kg;kg;Bio Farm;Bio Farm;0;1.000000",
                    "MAG1;504;;00000000000000;Cola;Cola;PLN;3.00;23.00;szt;szt;Napoje;Napoje;0;1.000000"
                }, Lines(server, "ASO"));
                // The stock lines carry the export day, so the expectation is built from today's
                // date rather than a fixed one.
                var today = DateTime.Today.ToString("yyyy-MM-dd");
                // Stock value is quantity times net price from the product file: 4 × 10.00 = 40.00
                // and 2 × 8.00 = 16.00.
                Assert.Equal(new[] { "MAG1;501;" + today + ";4.0000;szt;Acme;40.00;PLN", "MAG1;502;" + today + ";2.0000;kg;Bio Farm;16.00;PLN" },
                    Lines(server, "SMG"));
                // Each document is a header line, one line per item, then a date-range line. For
                // the invoice, 3 × 10.00 = 30.00 with 6.90 = 23% of 30.00. The correction shows 2
                // after and 3 before, so 20.00 against 30.00 and 4.60 against 6.90.
                Assert.Equal(new[]
                {
                    "FK;MAG1;FV/1/2024;PLN;2024-03-05;2024-03-04;1005;;1900-01-01;;12;Jan Kowalski;",
                    "11;501;szt;Acme;3.0000;0.0000;10.00;30.00;0.00;6.90;0.00;7.00;;12.00;;;12;Wiosna;",
                    "12;502;kg;Bio Farm;1.0000;0.0000;8.00;8.00;0.00;0.40;0.00;5.00;;8.00;;;12;;",
                    "2024-03-01;2024-03-31;DATA_WYST",
                    "KFA;MAG1;FVk/1/2024;PLN;2024-03-10;2024-03-10;1005;FV/1/2024;2024-03-05;;;;",
                    "11;501;szt;Acme;2.0000;3.0000;10.00;20.00;30.00;4.60;6.90;7.00;;12.00;;;;;",
                    "2024-03-01;2024-03-31;DATA_WYST"
                }, Lines(server, "RPS"));
                // The correction's category sale is the difference: 2 - 3 = -1 unit and -10.00.
                Assert.Equal(new[]
                {
                    "Q1;2024-03-01;2024-03-31", "MAG1;1005;KAT1;FK;1;2024-03-05;PLN;3.0000;30.00",
                    "Q1;2024-03-01;2024-03-31", "MAG1;1005;KAT1;KFA;1;2024-03-10;PLN;-1.0000;-10.00"
                }, Lines(server, "RPK"));
                // The third row is a customer with id 1 and placeholder address and tax number,
                // listed after the two real customers.
                Assert.Equal(new[]
                {
                    "MAG1;1005;1006;Sklep Jan Nowak;Sklep Jan;PL;Kraków;30-001;BRAK;;123-456-32-18;0",
                    "MAG1;1006;1006;Hurtownia;Hurtownia;PL;Kraków;30-002;BRAK;;987-654-32-10;0",
                    "MAG1;1;1;Sprzedaż detaliczna;Sprzedaż detaliczna;PL;BRAK;00000;BRAK;;0000000000;1"
                }, Lines(server, "KLT"));
            }
        }

        [Fact]
        public void PriceModesApplyToProductsAndSalesExceptForExceptionProducers()
        {
            using (var server = Start())
            {
                server.Configuration.PriceRange = "Bez cen";
                // Written in lowercase to show that the producer "Bio Farm" is matched regardless
                // of case. Its product and sale lines keep their prices while the others become
                // zero.
                server.Configuration.ExceptionManufacturer = "bio farm";
                Export(server);

                Assert.Equal(new[] { "0.00;0.00", "8.00;5.00", "0.00;0.00" },
                    Lines(server, "ASO").Select(l => string.Join(";", l.Split(';').Skip(7).Take(2))));
                var rps = Lines(server, "RPS");
                Assert.Equal("11;501;szt;Acme;3.0000;0.0000;0.00;0.00;0.00;0.00;0.00;0.00;;0.00;;;12;Wiosna;", rps[1]);
                Assert.Equal("12;502;kg;Bio Farm;1.0000;0.0000;8.00;8.00;0.00;0.40;0.00;5.00;;8.00;;;12;;", rps[2]);
                Assert.Equal("11;501;szt;Acme;2.0000;3.0000;0.00;0.00;0.00;0.00;0.00;0.00;;0.00;;;;;", rps[5]);

                server.Configuration.PriceRange = "Ceny zakupu w cenie sprzedaży";
                Export(server);

                rps = Lines(server, "RPS");
                // The purchase price 7.00 replaces the sale price 10.00, so 3 × 7 = 21.00, and for
                // the correction 2 × 7 = 14.00 against 21.00. The VAT fields keep 6.90 and 4.60.
                Assert.Equal("11;501;szt;Acme;3.0000;0.0000;7.00;21.00;0.00;6.90;0.00;7.00;;0.00;;;12;Wiosna;", rps[1]);
                Assert.Equal("11;501;szt;Acme;2.0000;3.0000;7.00;14.00;21.00;4.60;6.90;7.00;;0.00;;;;;", rps[5]);
            }
        }

        [Fact]
        public void OrderFileIsStoredAndOneWithANonNumericCustomerIsReportedAndSetAside()
        {
            using (var server = Start())
            {
                var import = server.Configuration.ImportFolder;
                // The customer field of ZAM_1 is the number 1005. ZAM_2 has "SKLEP-JAN" there,
                // which must be rejected.
                Write(server, "ZAM_1.txt", "2;MAG1;ZAM/7;PH-12;Kowalski;Jan;1005;Sklep;Kraków;Długa;3;123;STD;2024-03-05;2024-03-07;0;pilne;0;0;",
                    "1;501;5900000000017;Kawa;2;1.5;kg;0");
                Write(server, "ZAM_2.txt", "2;MAG1;ZAM/8;PH-12;Kowalski;Jan;SKLEP-JAN;Sklep;Kraków;Długa;3;123;STD;2024-03-05;2024-03-07;0;;0;0;",
                    "1;502;;Kawa zielona;1;1;kg;0");

                new JallelixConnectorService(Version).ImportOrders();

                // Only the valid order is stored, so one failing file does not stop the others
                // from being imported.
                Assert.Equal("1", server.Scalar("select count(*) from ZAMOWIENIE").ToString());
                // The employee id 12 comes from the trailing digits of "PH-12".
                Assert.Equal("1005;12;pilne", server.Scalar("select concat_ws(';', IdKontrahenta, IdPracownika, Uwagi) from ZAMOWIENIE where Numer = 'ZAM/7'"));
                Assert.Equal("501;1.5", server.Scalar("select concat_ws(';', IdArtykulu, Ilosc) from POZYCJA_ZAMOWIENIA"));
                Assert.True(File.Exists(Path.Combine(import, "Zaimportowane", "ZAM_1.txt")));
                Assert.True(File.Exists(Path.Combine(import, "Bledne", "ZAM_2.txt")));
                var log = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Logs", "Jallelix.log");
                // FileShare.ReadWrite lets the log be read even if it is still open for writing.
                using (var reader = new StreamReader(new FileStream(log, FileMode.Open, FileAccess.Read, FileShare.ReadWrite), Encoding.UTF8))
                    Assert.Contains("Błąd importu pliku " + Path.Combine(import, "ZAM_2.txt"), reader.ReadToEnd());
            }
        }
    }
}
