/*
 * Turns a parsed inbound category query into an AskType with one header and a list of positions.
 * The reader helpers accept several alternative key names for each node and field, so the same
 * mapping serves differently named inputs. The payload is found first, then the header inside it.
 * Each position copies the header's query id, so the header must be read before the positions.
 */
using System.Collections.Generic;
using JALLELIX.Common.Interfaces;
using JALLELIX.Common.Types.Ask;
using JALLELIX.Connectors.Format_7_0.Helpers;

namespace JALLELIX.Connectors.Format_7_0.FieldMappers
{
    public class AskMapper : IAskMapper
    {
        public AskType MapAskFields(List<object> askData)
        {
            var root = StructuredInboundReader.ReadRoot(askData, "ASK");
            // When no wrapper node matches, the root itself is treated as the payload.
            var payload = StructuredInboundReader.UnwrapSingleItemContainer(
                StructuredInboundReader.SelectNode(
                    root,
                    new[] { "ask", "asks", "category_query", "category_queries", "categoryquery", "queries" })) ?? root;

            // A missing header node falls back to the payload, so header fields may sit directly
            // at payload level.
            var headerNode = StructuredInboundReader.SelectNode(payload, new[] { "header", "naglowek" }) ?? payload;

            AskType askType = new AskType();

            askType.Naglowek.IdAsk = StructuredInboundReader.ReadString(
                headerNode,
                new[] { "query_id", "id_ask", "ask_id", "pdc_id" });
            askType.Naglowek.Data_Od = StructuredInboundReader.ReadDate(
                headerNode,
                new[] { "from_date", "date_from", "data_od" });
            askType.Naglowek.Data_Do = StructuredInboundReader.ReadDate(
                headerNode,
                new[] { "to_date", "date_to", "data_do" });
            askType.Naglowek.Producent = StructuredInboundReader.ReadString(
                headerNode,
                new[] { "producer", "producent", "manufacturer" });
            // A blank producer becomes the configured connector version and default manufacturer,
            // joined by one space.
            if (string.IsNullOrWhiteSpace(askType.Naglowek.Producent))
                askType.Naglowek.Producent = Common.JallelixConf.Configuration.ConnectorVersion + " " + Common.JallelixConf.Configuration.DefaultManufacturer;

            var positionNodes = StructuredInboundReader.SelectCollection(
                payload,
                new[] { "items", "positions", "pozycje", "products", "categories" });
            foreach (var position in positionNodes)
            {
                PozycjaType pozycjaType = new PozycjaType();
                // Every position takes the query id read for the header above. It is never read
                // from the position node itself.
                pozycjaType.Id_Ask = askType.Naglowek.IdAsk;
                pozycjaType.SymbolMagazynu = StructuredInboundReader.ReadString(
                    position,
                    new[] { "branch_id", "id_mag", "store_symbol", "symbol_magazynu" });
                pozycjaType.Id_Aso = StructuredInboundReader.ReadString(
                    position,
                    new[] { "product_id", "id_aso", "article_id" });
                pozycjaType.Id_Kat_Aso = StructuredInboundReader.ReadString(
                    position,
                    new[] { "category_id", "id_kat_aso", "product_category_id" });
                pozycjaType.Zrodlo_Cel = StructuredInboundReader.ReadString(
                    position,
                    new[] { "source", "zrodlo_cel", "source_target" });
                // A blank source falls back to the literal KAT.
                if (string.IsNullOrWhiteSpace(pozycjaType.Zrodlo_Cel))
                    pozycjaType.Zrodlo_Cel = "KAT";
                pozycjaType.Nazwa = StructuredInboundReader.ReadString(
                    position,
                    new[] { "name", "nazwa", "category_name", "product_name" });
                // A blank name falls back to the category id, which may itself be blank.
                if (string.IsNullOrWhiteSpace(pozycjaType.Nazwa))
                    pozycjaType.Nazwa = pozycjaType.Id_Kat_Aso;
                askType.Pozycje.Add(pozycjaType);
            }

            return askType;
        }
    }
}
