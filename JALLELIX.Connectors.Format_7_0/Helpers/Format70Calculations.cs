/*
 * Derives numbers for the version 7 structures: a volume quantity from a quantity and a volume
 * multiplier, and totals that match the checksum_quantity and checksum_value fields of the stock
 * and sales messages. Each checksum method walks its list once, skips null entries and returns 0
 * for a null or empty list. Stock totals add stock or net_value per STO row, while sales totals
 * add the difference between the current and original quantity or value per SAL_POZ line. The
 * methods share no state and can be called in any order.
 */
using System.Collections.Generic;
using JALLELIX.Connectors.Format_7_0.FileStruct;

namespace JALLELIX.Connectors.Format_7_0.Helpers
{
    /// <summary>
    /// Format 7.0 header reconciliation formulas.
    /// </summary>
    public static class Format70Calculations
    {
        /// <summary>
        /// Returns quantity times multiplierVol, e.g. 12 and 0.5 give 6.
        /// </summary>
        public static decimal CalculateQuantityVol(decimal quantity, decimal multiplierVol)
        {
            // A zero factor makes the product 0 anyway, so this early return does not change the
            // result.
            if (quantity == 0 || multiplierVol == 0)
            {
                return 0;
            }

            return quantity * multiplierVol;
        }

        public static decimal CalculateStockChecksumQuantity(IEnumerable<STO> items)
        {
            decimal checksum = 0;
            if (items == null)
            {
                return checksum;
            }

            foreach (var item in items)
            {
                if (item != null)
                {
                    // Decimal addition throws OverflowException if the running total leaves the
                    // decimal range; the same applies to every sum here.
                    checksum += item.stock;
                }
            }

            return checksum;
        }

        public static decimal CalculateStockChecksumValue(IEnumerable<STO> items)
        {
            decimal checksum = 0;
            if (items == null)
            {
                return checksum;
            }

            foreach (var item in items)
            {
                if (item != null)
                {
                    checksum += item.net_value;
                }
            }

            return checksum;
        }

        public static decimal CalculateSalesChecksumQuantity(IEnumerable<SAL_POZ> items)
        {
            decimal checksum = 0;
            if (items == null)
            {
                return checksum;
            }

            foreach (var item in items)
            {
                if (item != null)
                {
                    // A line with quantity 10 and quantity_original 4 adds 6; one with
                    // quantity_original 0 adds its full quantity.
                    checksum += item.quantity - item.quantity_original;
                }
            }

            return checksum;
        }

        public static decimal CalculateSalesChecksumValue(IEnumerable<SAL_POZ> items)
        {
            decimal checksum = 0;
            if (items == null)
            {
                return checksum;
            }

            foreach (var item in items)
            {
                if (item != null)
                {
                    // E.g. net_value 150.00 with net_value_original 100.00 adds 50.00.
                    checksum += item.net_value - item.net_value_original;
                }
            }

            return checksum;
        }
    }
}
