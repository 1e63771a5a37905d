/*
 * Implements IOrderMapper by returning a new, default ZamowienieType; the orderData list is never
 * read.
 */
using System.Collections.Generic;
using JALLELIX.Common.Interfaces;
using JALLELIX.Common.Types.Orders;

namespace JALLELIX.Connectors.Format_2_0_Spec.FieldMappers
{
    public class OrderMapper : IOrderMapper
    {
        public ZamowienieType MapOrderFields(List<object> orderData)
        {
            return new ZamowienieType();
        }
    }
}
