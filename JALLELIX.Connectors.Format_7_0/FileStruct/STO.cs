/*
 * Defines the stock structures of the version 7 stock file: STO is one stock row per branch,
 * product and date with quantity, unit, value, type, batch and expiry, STO_MESSAGE carries the
 * checksums, a version that starts at 7 and the list of rows, and STO_DOCUMENT pairs an STO_SUM
 * summary with the rows. Format70Calculations supplies the matching totals by adding stock and
 * net_value over STO rows.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using JALLELIX.Common.Types;

namespace JALLELIX.Connectors.Format_7_0.FileStruct
{
	public class STO
	{
		[Field(Length = 50, Required = true)]
		public string branch_id;
		[Field(Length = 50, Required = true)]
		public string product_id;
		/// <summary>
		/// Required; as a DateTime it defaults to DateTime.MinValue when never set.
		/// </summary>
		[Field(Required = true)]
		public DateTime stock_date;
		/// <summary>
		/// Summed by CalculateStockChecksumQuantity, which is why checksum_quantity also uses scale
		/// 4.
		/// </summary>
		[Field(Prec=19, Scale=4, Required=false)]
		public decimal stock;
		[Field(Length = 50, Required = true)]
		public string measure_unit_id;
		[Field(Length=50, Required=false)]
		public string producer_id;
		[Field(Prec=19, Scale=2, Required=false)]
		public decimal net_value;
		[Field(Length=3, Required=false)]
		public string currency_id;
		/// <summary>
		/// stock_type is the only int in these structures flagged ReplaceZeroToEmptyString.
		/// </summary>
		[Field(Required=false, ReplaceZeroToEmptyString = true)]
		public int stock_type;
		[Field(Length=50, Required=false)]
		public string batch_no;
		[Field(Required=false)]
		public DateTime expiration_date;
	}

    public class STO_MESSAGE
    {
        [Field(Prec=19, Scale=4, Required=false)]
        public decimal checksum_quantity;
        [Field(Prec=19, Scale=2, Required=false)]
        public decimal checksum_value;

        [Field(Required=true)]
        public int version = 7;
        /// <summary>
        /// ItemElementName names each stock row "item".
        /// </summary>
        [Field(Required = true, ItemElementName = "item")]
        public List<STO> items = new List<STO>();
    }

    /// <summary>
    /// Both members start as new empty objects, so neither is null on a fresh instance.
    /// </summary>
    public class STO_DOCUMENT
    {
        public STO_SUM Summary = new STO_SUM();
        public List<STO> Items = new List<STO>();
    }

	public class STO_SUM
	{
		[Field(Prec=19, Scale=4, Required=false)]
		public decimal checksum_quantity;
		[Field(Prec=19, Scale=2, Required=false)]
		public decimal checksum_value;
	}
}
