/*
 * Plain order structure: ZAM_MESSAGE holds an order header and a list of ZAM_ITEM lines with
 * product, unit and quantity, and unlike CUS, PRO, SAL and STO no member carries Field metadata.
 */
using System;
using System.Collections.Generic;

namespace JALLELIX.Connectors.Format_7_0.FileStruct
{
    public class ZAM_MESSAGE
    {
        public string order_id;
        public string customer_id;
        public string branch_id;
        public DateTime order_date;
        public DateTime delivery_date;
        public string remarks;
        public List<ZAM_ITEM> items = new List<ZAM_ITEM>();
    }

    public class ZAM_ITEM
    {
        public string product_id;
        public string product_name;
        public string measure_unit_id;
        public decimal quantity;
    }
}
