/*
 * Turns raw ASK query rows into the common AskType. The deserializer first builds an ASK_A with
 * one header and a list of items. The query id and dates are then copied to Naglowek, and each
 * item becomes one PozycjaType in Pozycje, in source order.
 */
using System.Collections.Generic;
using JALLELIX.Common.JallelixConf;
using JALLELIX.Common.Interfaces;
using JALLELIX.Common.Serialization;
using JALLELIX.Common.Types.Ask;
using JALLELIX.Connectors.Format_3_3_ASK_2_DW_FenvoVel.FileStruct;

namespace JALLELIX.Connectors.Format_3_3_ASK_2_DW_FenvoVel.FieldMappers
{
    public class AskMapper : IAskMapper
    {
        public AskType MapAskFields(List<object> askData)
        {
            var fromDocument = JallelixDeserializer<ASK_A>.ConvertDataToDocument<ASK_NAG, ASK_POZ>(askData);
            
            var toDocument = new AskType();
            toDocument.Naglowek.IdAsk = fromDocument.Header.ID_ASK;
            toDocument.Naglowek.Data_Od = fromDocument.Header.DATA_OD;
            toDocument.Naglowek.Data_Do = fromDocument.Header.DATA_DO;
            // The producer text comes from configuration: the connector version, a space, then the
            // default manufacturer. The header's PRODUCENT field is never read.
            toDocument.Naglowek.Producent = 
                Configuration.ConnectorVersion + " " + Configuration.DefaultManufacturer;

            foreach (var pozycja in fromDocument.Items)
            {
                var dpozycja = new PozycjaType();
                // Every item gets the header's query id, not its own ID_ASK.
                dpozycja.Id_Ask = fromDocument.Header.ID_ASK;
                dpozycja.SymbolMagazynu = pozycja.ID_MAG;
                dpozycja.Id_Aso = pozycja.ID_ASO;
                dpozycja.Id_Kat_Aso = pozycja.ID_KAT_ASO;
                dpozycja.Zrodlo_Cel = pozycja.ZRODLO_CEL;
                // A null name becomes an empty string, and that value is written back to the
                // source item too.
                pozycja.NAZWA = (pozycja.NAZWA ?? "");
                dpozycja.Nazwa = pozycja.NAZWA;
                toDocument.Pozycje.Add(dpozycja);
            }
            return toDocument;
        }
    }
}
