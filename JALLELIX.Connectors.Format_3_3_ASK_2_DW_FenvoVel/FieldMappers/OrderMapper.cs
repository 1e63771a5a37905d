/*
 * Converts an incoming order document into the internal ZamowienieType. The raw object list is
 * first deserialized into a FileStruct.ZAM with a header and items. The header fields are then
 * copied with fixed net-based calculation and warehouse order type, and each item becomes a
 * PozycjaType.
 */
using System;
using System.Collections.Generic;
using JALLELIX.Common.Interfaces;
using JALLELIX.Common.Types.Orders;
using JALLELIX.Common.JallelixConf;
using JALLELIX.Common.Serialization;
using JALLELIX.Common.Helpers;
using System.Globalization;

namespace JALLELIX.Connectors.Format_3_3_ASK_2_DW_FenvoVel.FieldMappers
{
    public class OrderMapper : IOrderMapper
    {
        #region IOrderMapper Members

        public ZamowienieType MapOrderFields(List<Object> orderData)
        {
            FileStruct.ZAM order = JallelixDeserializer<FileStruct.ZAM>.ConvertDataToDocument<FileStruct.ZAM_NAG, FileStruct.ZAM_POZ>(orderData);
            ZamowienieType order_inner = new ZamowienieType();
            // ID_KLT must be an integer in invariant culture form, or Int64.Parse throws and the
            // order is rejected.
            order_inner.Naglowek.IdKontrahenta = Int64.Parse(order.Header.ID_KLT, CultureInfo.InvariantCulture);
            order_inner.Naglowek.ObliczanieOd = ObliczanieType.OdNetto;
            order_inner.Naglowek.TypZamowienia = TypZamowieniaType.Magazyn;
            order_inner.Naglowek.Data = order.Header.DATA_ZAM;

            order_inner.Naglowek.DataRealizacji = order.Header.DATA_DOST;
            order_inner.Naglowek.Numer = order.Header.NR_ZAM;
            // NR_ZAM fills both Numer and NumerKlienta.
            order_inner.Naglowek.NumerKlienta = order.Header.NR_ZAM;
            // The first and last names are joined with a space, so two empty names give a single
            // space.
            order_inner.Naglowek.InformacjeDodatkowe = order.Header.IMIE + " " + order.Header.NAZWISKO;
            order_inner.Naglowek.IdPracownika = EmployeeIdHelper.ParseEmployeeId(order.Header.ID_PRAC);
            order_inner.Naglowek.Uwagi = order.Header.UWAGI;

            foreach (FileStruct.ZAM_POZ _pozycja in order.Items)
            {
                PozycjaType _pozycjaType = new PozycjaType();
                // ID_ASO is parsed as an invariant-culture Int64 and throws on non-numeric text,
                // while ID_JED and ILOSC are copied unchanged.
                _pozycjaType.IdArtykulu = Int64.Parse(_pozycja.ID_ASO, CultureInfo.InvariantCulture);
                _pozycjaType.NazwaArtykulu = _pozycja.NAZWA;
                _pozycjaType.IdJednostki = _pozycja.ID_JED;
                _pozycjaType.Ilosc = _pozycja.ILOSC;
                order_inner.Pozycje.Add(_pozycjaType);
            }
            return order_inner;
        }

        #endregion
    }
}
