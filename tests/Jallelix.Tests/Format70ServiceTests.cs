/*
 * Runs the Format 7.0 connector against a SQL Server fixture. Exports are read back as XML, and
 * order and ASK imports come from XML and JSON files. Start sets the product filter to producer
 * "ACME" and customers to those linked to sales. Export fixes the date range to March 2024. The
 * tests then change single settings and export again, deleting the export folder in between so the
 * files read back are always the new ones.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using JALLELIX.Common.Types;
using JALLELIX.Connector;
using Xunit;

namespace Jallelix.Tests
{
    public class Format70ServiceTests
    {
        private static SqlServerFixture Start()
        {
            var server = new SqlServerFixture("Format 7.0", "format70.sql");
            var configuration = server.Configuration;
            configuration.CompanyName = "Firma";
            configuration.StoreSymbol = "MAG1";
            configuration.DefaultManufacturer = "ACME";
            configuration.ProductFieldIdent = "Producent";
            configuration.MethodIdentProducts = MethodsIdentField.rówsię;
            configuration.ValueIdentProducts = "ACME";
            configuration.ClientExportRangeType = ClientExportRangeTypes.PowiazaniZeSprzedaza;
            return server;
        }

        private static JallelixConnectorService Export()
        {
            var service = new JallelixConnectorService("Format 7.0");
            service.ExportSettings.DateFrom = new DateTime(2024, 3, 1);
            service.ExportSettings.DateTo = new DateTime(2024, 3, 31);
            service.Export();
            return service;
        }

        /// <summary>
        /// Parses with the invariant culture so a decimal point in the XML reads the same on any
        /// system locale.
        /// </summary>
        private static decimal Value(XElement element, string name)
        {
            return decimal.Parse(element.Element(name).Value, System.Globalization.CultureInfo.InvariantCulture);
        }

        [Fact]
        public void ExportWritesProductsStockSalesAndCustomers()
        {
            using (var server = Start())
            {
                Export();

                var product = XDocument.Parse(server.ExportedFile("PRO")).Root.Element("products").Elements("product").Single();
                Assert.Equal("501", product.Element("product_id").Value);
                Assert.Equal("MAG1", product.Element("branch_id").Value);
                Assert.Equal(10m, Value(product, "net_price"));

                var stock = XDocument.Parse(server.ExportedFile("STO")).Root;
                Assert.Equal(4m, Value(stock, "checksum_quantity"));
                Assert.Equal(40m, Value(stock, "checksum_value"));

                var sales = XDocument.Parse(server.ExportedFile("SAL")).Root;
                var documents = sales.Element("documents").Elements("document").ToList();
                // The invoice comes before its correction, and the correction's cor_doc_id "1"
                // refers back to the invoice.
                Assert.Equal(new[] { "INV", "INC" }, documents.Select(d => d.Element("type_id").Value));
                Assert.Equal("1", documents[1].Element("cor_doc_id").Value);
                // The checksums cover the whole sales file: 2 units and 20.00, not just the first
                // document.
                Assert.Equal(2m, Value(sales, "checksum_quantity"));
                Assert.Equal(20m, Value(sales, "checksum_value"));
                Assert.Equal(1.5m, Value(documents[0].Element("items").Element("item"), "quantity_vol"));

                var customers = XDocument.Parse(server.ExportedFile("CUS")).Root.Element("customers").Elements("customer");
                // The linked customer 1005 is listed first, followed by a customer with id 1,
                // which also appears in the customer-field selection below.
                Assert.Equal(new[] { "1005", "1" }, customers.Select(c => c.Element("customer_id").Value));

                Directory.Delete(server.Configuration.ExportFolder, true);
                server.Configuration.ClientExportRangeType = ClientExportRangeTypes.WszyscyPracownicy;
                server.Configuration.ClientFieldIdent = "Kategoria Pole1";
                server.Configuration.ValueIdentClients = "Sieć";
                // Selecting customers by the category field value "Sieć" swaps 1005 for 1006. The
                // sales checksum stays at 20.00, so sales are not filtered by the customer
                // selection.
                Export();
                customers = XDocument.Parse(server.ExportedFile("CUS")).Root.Element("customers").Elements("customer");
                Assert.Equal(new[] { "1006", "1" }, customers.Select(c => c.Element("customer_id").Value));
                Assert.Equal(20m, Value(XDocument.Parse(server.ExportedFile("SAL")).Root, "checksum_value"));
            }
        }

        [Fact]
        public void CompetitorProductsAreMarkedByTheTradeIndexAndAValueListKeepsToItsProducts()
        {
            using (var server = Start())
            {
                server.Configuration.CanExportCompetitionProducts = true;
                server.Configuration.CompetitionProductsFieldIdent = "Indeks_handlowy";
                Export();
                var products = XDocument.Parse(server.ExportedFile("PRO")).Root.Element("products").Elements("product");
                // Marking competitor products by the trade-index field adds 502 next to the
                // producer's own 501.
                Assert.Equal(new[] { "501", "502" }, products.Select(p => p.Element("product_id").Value));

                Directory.Delete(server.Configuration.ExportFolder, true);
                server.Configuration.MethodIdentProducts = MethodsIdentField.listaWartosci;
                // With the value-list method the value is given as a quoted list, and only the
                // listed producer's product 501 is exported.
                server.Configuration.ValueIdentProducts = "'ACME'";
                Export();
                products = XDocument.Parse(server.ExportedFile("PRO")).Root.Element("products").Elements("product");
                Assert.Equal(new[] { "501" }, products.Select(p => p.Element("product_id").Value));
            }
        }

        [Fact]
        public void PurchasePriceModeReplacesSalesValues()
        {
            using (var server = Start())
            {
                server.Configuration.PriceRange = "Ceny zakupu w cenie sprzedaży";
                Export();

                var item = XDocument.Parse(server.ExportedFile("SAL")).Root.Element("documents").Elements("document").First()
                    .Element("items").Element("item");
                // The purchase price 7 replaces the net price, giving 3 × 7 = 21 for the net value
                // and a VAT value of 0.
                Assert.Equal(7m, Value(item, "net_price"));
                Assert.Equal(21m, Value(item, "net_value"));
                Assert.Equal(0m, Value(item, "vat_value"));
            }
        }

        [Fact]
        public void OrderAndAskFilesAreStoredAndMovedAside()
        {
            using (var server = Start())
            {
                var import = server.Configuration.ImportFolder;
                // The quantity uses a decimal comma ("1,5"), and it is stored as 1.5, as the
                // assertion below shows.
                File.WriteAllText(Path.Combine(import, "ZAM_1.xml"),
                    "<order><header><order_id>Z-1</order_id><customer_id>1005</customer_id><order_date>2024-03-05</order_date></header>" +
                    "<items><item><product_id>501</product_id><quantity>1,5</quantity><measure_unit_id>szt</measure_unit_id></item></items></order>");
                File.WriteAllText(Path.Combine(import, "ASK_1.json"),
                    "{\"ask\":{\"query_id\":\"Q7\",\"from_date\":\"2024-03-01\",\"to_date\":\"2024-03-31\",\"items\":[{\"branch_id\":\"MAG1\",\"category_id\":\"Kawy\"}]}}");
                var service = new JallelixConnectorService("Format 7.0");

                service.ImportOrders();
                service.ImportASKs();

                Assert.Equal("1005", server.Scalar("select IdKontrahenta from ZAMOWIENIE where Numer = 'Z-1'").ToString());
                Assert.Equal(1.5m, Convert.ToDecimal(server.Scalar("select Ilosc from POZYCJA_ZAMOWIENIA where IdArtykulu = 501")));
                // The stored producer is the connector version, a space, and the default
                // manufacturer.
                Assert.Equal("Format 7.0 ACME", server.Scalar("select Producent from JALLELIX_ASK_Header where IdAsk = 'Q7'"));
                Assert.Equal("Kawy", server.Scalar("select d.Id_Kat_Aso from JALLELIX_ASK_Detail d join JALLELIX_ASK_Header h on h.IdAskHeader = d.IdAskHeader"));
                // After both imports the import folder holds no files, because both files were
                // moved into Zaimportowane.
                Assert.Empty(Directory.GetFiles(import));
                Assert.Equal(2, Directory.GetFiles(Path.Combine(import, "Zaimportowane")).Length);
            }
        }

        [Fact]
        public void UnknownConnectorVersionIsNamed()
        {
            // The exception message must contain the unknown version string so that the failing
            // setting can be found.
            var error = Assert.Throws<ArgumentException>(() => new JallelixConnectorService("Format 9.9"));
            Assert.Contains("Format 9.9", error.Message);
        }
    }
}
