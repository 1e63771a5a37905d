/*
 * Turns a loosely structured inbound order, given as a list of objects, into a ZamowienieType with
 * a header and item lines. The reader first finds the order node under any of several alias names
 * and unwraps it when it is a single-item container. If nothing is found it falls back to the
 * root, and the header likewise falls back to the document node. Each field is read by trying a
 * list of alias keys.
 */
using JALLELIX.Common.Helpers;
using JALLELIX.Common.Interfaces;
using JALLELIX.Common.Types.Orders;
using JALLELIX.Connectors.Format_7_0.Helpers;
using System;
using System.Collections.Generic;
using System.Globalization;

namespace JALLELIX.Connectors.Format_7_0.FieldMappers
{
    public class OrderMapper : IOrderMapper
    {
        public ZamowienieType MapOrderFields(List<object> orderData)
        {
            var root = StructuredInboundReader.ReadRoot(orderData, "ZAM");
            // When no order node is found, or unwrapping gives null, the root itself is treated as
            // the document.
            var document = StructuredInboundReader.UnwrapSingleItemContainer(
                StructuredInboundReader.SelectNode(root, "order", "orders", "zam", "zamowienie", "document")) ?? root;
            var header = StructuredInboundReader.SelectNode(document, "header", "naglowek") ?? document;
            var order = new ZamowienieType();

            order.Naglowek.IdKontrahenta = StructuredInboundReader.ReadLong(header, "customer_id", "id_klt", "idkontrahenta");
            // Calculation basis and order type are fixed whatever the input says.
            order.Naglowek.ObliczanieOd = ObliczanieType.Netto;
            order.Naglowek.TypZamowienia = TypZamowieniaType.Standardowe;
            order.Naglowek.Data = ReadRequiredDate(header, "order_date", "data_zam", "issue_date", "date");
            order.Naglowek.DataRealizacji = StructuredInboundReader.ReadDate(header, "delivery_date", "data_dost", "deliverydate", "realization_date");
            // A delivery date at or below DateTime.MinValue is replaced by the order date.
            if (order.Naglowek.DataRealizacji <= DateTime.MinValue)
            {
                order.Naglowek.DataRealizacji = order.Naglowek.Data;
            }

            var orderNumber = StructuredInboundReader.ReadString(header, "order_id", "nr_zam", "number", "doc_id", "document_id");
            // A blank order number keeps the defaults already on the new header. A non-blank one
            // fills both Numer and NumerKlienta.
            order.Naglowek.Numer = string.IsNullOrWhiteSpace(orderNumber) ? order.Naglowek.Numer : orderNumber;
            order.Naglowek.NumerKlienta = string.IsNullOrWhiteSpace(orderNumber) ? order.Naglowek.NumerKlienta : orderNumber;
            var personFirstName = StructuredInboundReader.ReadString(header, "first_name", "imie");
            var personLastName = StructuredInboundReader.ReadString(header, "last_name", "nazwisko");
            // Trim removes the stray space when either name part is missing. With both missing the
            // result is an empty string.
            var personName = (personFirstName + " " + personLastName).Trim();
            order.Naglowek.InformacjeDodatkowe = personName;
            order.Naglowek.IdPracownika = EmployeeIdHelper.ParseEmployeeId(StructuredInboundReader.ReadString(header, "employee_id", "id_prac", "user_id"));
            order.Naglowek.Uwagi = StructuredInboundReader.ReadString(header, "remarks", "uwagi", "notes");

            foreach (var item in StructuredInboundReader.SelectCollection(document, "items", "positions", "pozycje", "lines"))
            {
                var line = new PozycjaType();
                line.IdArtykulu = StructuredInboundReader.ReadLong(item, "product_id", "id_aso", "idaso");
                line.NazwaArtykulu = StructuredInboundReader.ReadString(item, "product_name", "nazwa", "name");
                if (string.IsNullOrWhiteSpace(line.NazwaArtykulu))
                {
                    // A line with no name uses its id as the name, so id 123 becomes "123" in
                    // invariant format.
                    line.NazwaArtykulu = line.IdArtykulu.ToString(CultureInfo.InvariantCulture);
                }

                line.IdJednostki = StructuredInboundReader.ReadString(item, "measure_unit_id", "id_jed", "unit_id");
                line.Ilosc = StructuredInboundReader.ReadDecimal(item, "quantity", "ilosc", "qty");
                order.Pozycje.Add(line);
            }

            return order;
        }

        /// <summary>
        /// Returns today's local date unless the parsed date is later than DateTime.MinValue.
        /// </summary>
        private static DateTime ReadRequiredDate(StructuredInboundNode node, params string[] aliases)
        {
            var value = StructuredInboundReader.ReadDate(node, aliases);
            return value > DateTime.MinValue ? value : DateTime.Today;
        }
    }
}
