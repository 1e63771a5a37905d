/*
 * Converts an incoming order document into the mobile order type. After deserializing the header
 * and items, it fills the mobile header from the header fields plus fixed values. It then writes
 * one PozycjaTypeMobile per item, repeating the header's number and date on each and numbering
 * items from 1 in input order.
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
    public class OrderMapperMobile : IOrderMapperMobile
    {
        #region IOrderMapperMobile Members

        public ZamowienieTypeMobile MapOrderFieldsMobile(List<Object> orderDataMobile)
        {
            FileStruct.ZAM order = JallelixDeserializer<FileStruct.ZAM>.ConvertDataToDocument<FileStruct.ZAM_NAG, FileStruct.ZAM_POZ>(orderDataMobile);
            ZamowienieTypeMobile order_inner = new ZamowienieTypeMobile();
            order_inner.NaglowekMobile.WarId = 1;
            order_inner.NaglowekMobile.DateMod = order.Header.DATA_ZAM;
            order_inner.NaglowekMobile.DelInd = 0;
            // WarId, DelInd and DocumentId are fixed constants, and the same values are repeated
            // on every item below.
            order_inner.NaglowekMobile.DocumentId = "112233";
            order_inner.NaglowekMobile.Number = order.Header.NR_ZAM;
            order_inner.NaglowekMobile.IssueDate = order.Header.DATA_ZAM;
            // Both worth fields are set to 0 rather than computed from the items.
            order_inner.NaglowekMobile.WorthNet = 0;
            order_inner.NaglowekMobile.WorthGross = 0;
            order_inner.NaglowekMobile.Remarks = order.Header.UWAGI;
            long employeeId = EmployeeIdHelper.ParseEmployeeId(order.Header.ID_PRAC);
            // The employee id is parsed by the helper, then written back as invariant-culture
            // text, because UserId is a string.
            order_inner.NaglowekMobile.UserId = employeeId.ToString(CultureInfo.InvariantCulture);
            order_inner.NaglowekMobile.CustomerId = Int64.Parse(order.Header.ID_KLT, CultureInfo.InvariantCulture);

            int _ordinal = 0;
            foreach (FileStruct.ZAM_POZ _pozycja in order.Items)
            {
                PozycjaTypeMobile _pozycjaTypeMobile = new PozycjaTypeMobile();
                _pozycjaTypeMobile.WarId = 1;
                _pozycjaTypeMobile.DateMod = order.Header.DATA_ZAM;
                _pozycjaTypeMobile.DelInd = 0;
                _pozycjaTypeMobile.DocumentId = "112233";
                _pozycjaTypeMobile.Number = order.Header.NR_ZAM;
                _pozycjaTypeMobile.ProductUniqueId = _pozycja.ID_ASO;
                // Pre-increment makes the ordinals 1-based: with three items, they are 1, 2 and 3
                // in input order.
                _pozycjaTypeMobile.Ordinal = ++_ordinal;
                _pozycjaTypeMobile.Quantity = _pozycja.ILOSC;
                _pozycjaTypeMobile.UnitId = _pozycja.ID_JED;
                order_inner.PozycjeMobile.Add(_pozycjaTypeMobile);
            }
            return order_inner;
        }

        #endregion
    }
}
