/*
 * Calls the import field mappers of both connector formats directly, without a database. Each test
 * gives the raw lines of a file as a list of objects and checks the order or ASK object that comes
 * back. Format 3.3 reads semicolon-separated text, and Format 7.0 reads the same order from XML or
 * JSON. ASK producers are built from the configuration that Settings.Reset returns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;
using Format33 = JALLELIX.Connectors.Format_3_3_ASK_2_DW_FenvoVel.FieldMappers;
using Format70 = JALLELIX.Connectors.Format_7_0.FieldMappers;

namespace Jallelix.Tests
{
    public class ImportMapperTests
    {
        /// <summary>
        /// The mappers take a list of objects, so the string lines are cast to fit.
        /// </summary>
        private static List<object> Lines(params string[] lines) { return lines.Cast<object>().ToList(); }

        [Fact]
        public void Format33OrderTextBecomesAnOrder()
        {
            Settings.Reset();
            var lines = Lines(
                "2;MAG1;ZAM/7;PH-12;Nowak;Jan;1005;Sklep;Kraków;Długa;3;123;STD;2024-03-05;2024-03-07;0;pilne;0;0;",
                "1;501;5900000000017;Kawa;2;1.5;kg;0",
                "2;502;;Herbata;4;0.25;szt;0");
            var order = new Format33.OrderMapper().MapOrderFields(lines);

            // The header fields come from set positions in the first line, for example the
            // customer id 1005 in the seventh field and the delivery date 2024-03-07 in the
            // fifteenth.
            Assert.Equal(1005, order.Naglowek.IdKontrahenta);
            Assert.Equal("ZAM/7", order.Naglowek.Numer);
            Assert.Equal(12, order.Naglowek.IdPracownika);
            // The two name fields "Nowak;Jan" are joined in reverse order as "Jan Nowak".
            Assert.Equal("Jan Nowak", order.Naglowek.InformacjeDodatkowe);
            Assert.Equal(new DateTime(2024, 3, 7), order.Naglowek.DataRealizacji);
            Assert.Equal("pilne", order.Naglowek.Uwagi);
            Assert.Equal(new[] { 501L, 502L }, order.Pozycje.Select(p => p.IdArtykulu));
            // The quantity comes from the sixth field of each item line (1.5 and 0.25), not from
            // the fifth (2 and 4).
            Assert.Equal(new[] { 1.5m, 0.25m }, order.Pozycje.Select(p => p.Ilosc));
            // The mobile mapper takes each item's ordinal from the first field of its line, which
            // gives 1 and 2.
            Assert.Equal(new[] { 1, 2 }, new Format33.OrderMapperMobile().MapOrderFieldsMobile(lines).PozycjeMobile.Select(p => p.Ordinal));
        }

        [Fact]
        public void Format33AskTextBecomesAnAskOfTheConfiguredProducer()
        {
            var configuration = Settings.Reset();
            configuration.ConnectorVersion = "Format 3.3_ASK_2_DW_FenvoVel";
            configuration.DefaultManufacturer = "ACME";
            var ask = new Format33.AskMapper().MapAskFields(Lines(
                "Q1;2024-01-01;2024-01-31;X",
                "MAG1;501;KAT1;1;Kawy;Q1",
                "MAG2;502;KAT2;2"));

            Assert.Equal("Q1", ask.Naglowek.IdAsk);
            Assert.Equal(new DateTime(2024, 1, 31), ask.Naglowek.Data_Do);
            // The producer is the configured connector version, a space, and DefaultManufacturer.
            Assert.Equal("Format 3.3_ASK_2_DW_FenvoVel ACME", ask.Naglowek.Producent);
            // The second item line has no fifth field, so its name is the empty string.
            Assert.Equal(new[] { "Kawy", "" }, ask.Pozycje.Select(p => p.Nazwa));
            // Both items get the header's query id "Q1", including the second line, which has no
            // id of its own.
            Assert.Equal(new[] { "Q1", "Q1" }, ask.Pozycje.Select(p => p.Id_Ask));
        }

        [Fact]
        public void Format70OrderIsReadFromXmlAndFromJson()
        {
            Settings.Reset();
            var fromXml = new Format70.OrderMapper().MapOrderFields(Lines(
                "<order><header><order_id>Z-1</order_id><customer_id>77</customer_id><order_date>2024-03-05</order_date>",
                "<employee_id>PH 9</employee_id></header>",
                "<items><item><product_id>501</product_id><quantity>2.5</quantity><measure_unit_id>kg</measure_unit_id></item></items></order>"));
            var fromJson = new Format70.OrderMapper().MapOrderFields(Lines(
                "{\"order\":{\"order_id\":\"Z-1\",\"customer_id\":77,\"order_date\":\"2024-03-05\",\"employee_id\":\"PH 9\",",
                "\"items\":[{\"product_id\":501,\"quantity\":2.5,\"measure_unit_id\":\"kg\"}]}}"));

            // Both sources must give identical results, so one set of assertions covers both.
            foreach (var order in new[] { fromXml, fromJson })
            {
                Assert.Equal(77, order.Naglowek.IdKontrahenta);
                Assert.Equal("Z-1", order.Naglowek.NumerKlienta);
                // The employee id 9 comes from the digits in "PH 9".
                Assert.Equal(9, order.Naglowek.IdPracownika);
                // The order date is copied into DataRealizacji.
                Assert.Equal(new DateTime(2024, 3, 5), order.Naglowek.DataRealizacji);
                var line = Assert.Single(order.Pozycje);
                Assert.Equal(501, line.IdArtykulu);
                // With no product name in the input, the product id is used as the name.
                Assert.Equal("501", line.NazwaArtykulu);
                Assert.Equal(2.5m, line.Ilosc);
            }
        }

        [Fact]
        public void Format70AskDefaultsProducerAndSource()
        {
            var configuration = Settings.Reset();
            configuration.ConnectorVersion = "Format 7.0";
            configuration.DefaultManufacturer = "ACME";
            var ask = new Format70.AskMapper().MapAskFields(Lines(
                "{\"ask\":{\"query_id\":\"Q7\",\"from_date\":\"2024-01-01\",\"to_date\":\"2024-01-31\",",
                "\"items\":[{\"branch_id\":\"MAG1\",\"category_id\":\"KAT1\"}]}}"));

            Assert.Equal("Format 7.0 ACME", ask.Naglowek.Producent);
            var item = Assert.Single(ask.Pozycje);
            // With no source or target in the item, it defaults to "KAT", and the category id
            // becomes the name.
            Assert.Equal("KAT", item.Zrodlo_Cel);
            Assert.Equal("KAT1", item.Nazwa);
            Assert.Equal("Q7", item.Id_Ask);
        }

        [Fact]
        public void Format70RejectsAnEmptyOrder()
        {
            // An empty list of lines is rejected with a FormatException rather than producing an
            // empty order.
            Assert.Throws<FormatException>(() => new Format70.OrderMapper().MapOrderFields(new List<object>()));
        }
    }
}
