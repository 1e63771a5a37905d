/*
 * Defines the sales structures of the version 7 sales file. SAL_MESSAGE carries the reporting
 * period, date type, quantity and value checksums, a version that starts at 7 and a list of
 * SAL_DOCUMENT entries, each of which holds document header fields plus its own SAL_POZ lines. SAL
 * groups the same data differently, as one SAL_NAG header, a list of SAL_POZ lines and one SAL_SUM
 * summary. The checksum helpers in Format70Calculations accept SAL_POZ lists, and the scales of
 * the checksum fields match those of the line fields they add up.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using JALLELIX.Common.Types;

namespace JALLELIX.Connectors.Format_7_0.FileStruct
{
    public class SAL
    {
        /// <summary>
        /// All three members start as new empty objects, so a fresh SAL never has a null header,
        /// line list or summary.
        /// </summary>
        public SAL_NAG Header = new SAL_NAG();
        public List<SAL_POZ> Items = new List<SAL_POZ>();
        public SAL_SUM Sum = new SAL_SUM();
    }

    public class SAL_MESSAGE
    {
        /// <summary>
        /// from_date and to_date are the only required members besides version and documents;
        /// DateTime is a value type, so an unset date is DateTime.MinValue rather than null.
        /// </summary>
        [Field(Required=true)]
        public DateTime from_date;
        [Field(Required=true)]
        public DateTime to_date;
        [Field(Length = 20, Required = false)]
        public string type_date;
        /// <summary>
        /// Scale 4 matches SAL_POZ.quantity and scale 2 matches SAL_POZ.net_value, the values that
        /// CalculateSalesChecksumQuantity and CalculateSalesChecksumValue sum.
        /// </summary>
        [Field(Prec=19, Scale = 4, Required=false)]
        public decimal checksum_quantity;
        [Field(Prec=19, Scale = 2, Required=false)]
        public decimal checksum_value;

        [Field(Required = true)]
        public int version = 7;
        /// <summary>
        /// ItemElementName names each document entry "document".
        /// </summary>
        [Field(Required = true, ItemElementName = "document")]
        public List<SAL_DOCUMENT> documents = new List<SAL_DOCUMENT>();
    }

	/// <summary>
	/// Has the same fields, order and Field attributes as SAL_NAG, plus the items list, so a
	/// document can be built from a header and its lines.
	/// </summary>
	public class SAL_DOCUMENT
	{
		[Field(Length = 3, Required = false)]
		public string type_id;
		[Field(Length = 50, Required = true)]
		public string branch_id;
		[Field(Length = 50, Required = true)]
		public string doc_id;
		[Field(Required = false)]
		public string national_einvoice_id;
		[Field(Length=3, Required=false)]
		public string currency_id;
		[Field(Required=false)]
		public DateTime issue_date;
		[Field(Required=false)] 
		public DateTime sale_date;
		[Field(Length=50, Required=true)]
		public string customer_id;
		/// <summary>
		/// Length 3 fits every code Format70MappingRules.ResolveSaleTypeId can return, the longest
		/// being "CLC"; it returns an empty string for any other code.
		/// </summary>
		[Field(Length = 3, Required = false)]
		public string type_sale_id;
		[Field(Length = 50, Required = false)]
		public string cor_doc_id;
		[Field(Required=false)]
		public string cor_national_einvoice_id;
		[Field(Required = false)]
		public DateTime cor_doc_date;
		[Field(Required=false)]
		public string field_1;
		[Field(Required=false)]
		public string field_2;
		[Field(Required=false)]
		public string field_3;
		/// <summary>
		/// Required, and each line is named "item".
		/// </summary>
		[Field(Required = true, ItemElementName = "item")]
		public List<SAL_POZ> items = new List<SAL_POZ>();
	}

	public class SAL_NAG
	{
		[Field(Length=3, Required=false)]
		public string type_id;
		[Field(Length = 50, Required = true)]
		public string branch_id;
		[Field(Length=50, Required=true)]
		public string doc_id;
		[Field(Required = false)]
		public string national_einvoice_id;
		[Field(Length=3, Required=false)]
		public string currency_id;
		[Field(Required=false)]
		public DateTime issue_date;
		[Field(Required=false)] 
		public DateTime sale_date;
		[Field(Length = 50, Required = true)]
		public string customer_id;
		[Field(Length=3, Required=false)]
		public string type_sale_id;
		[Field(Length=50, Required=false)]
		public string cor_doc_id;
		[Field(Required=false)]
		public string cor_national_einvoice_id;
		[Field(Required = false)]
		public DateTime cor_doc_date;
		[Field(Required = false)]
		public string field_1;
		[Field(Required = false)]
		public string field_2;
		[Field(Required = false)]
		public string field_3;
	}

	/// <summary>
	/// One sales line; quantities use four decimal places and monetary values two.
	/// </summary>
	public class SAL_POZ
	{
		[Field(Required = true)]
		public int item;
		[Field(Length=50, Required=true)]
		public string product_id;
		[Field(Length=50, Required=true)]
		public string measure_unit_id;
		[Field(Length=50, Required=false)]
		public string producer_id;
		[Field(Prec=19, Scale=4, Required=false)]
		public decimal quantity;
		/// <summary>
		/// quantity_vol and the four *_original fields are the SAL_POZ members flagged
		/// ReplaceZeroToEmptyString.
		/// </summary>
		[Field(Prec = 19, Scale = 4, Required = false, ReplaceZeroToEmptyString = true)]
		public decimal quantity_vol;
		[Field(Prec=19, Scale=2, Required=false)]
		public decimal net_price;
		[Field(Prec=19, Scale=2, Required=false)]
		public decimal net_value;
		[Field(Prec=19, Scale=2, Required=false)]
		public decimal purchase_price;
		[Field(Prec=19, Scale=2, Required=false)]
		public decimal vat_value;
		[Field(Required=false)]
		public int promotion_type;
		/// <summary>
		/// The sales checksum helpers subtract quantity_original from quantity and
		/// net_value_original from net_value, so a line with quantity 10 and quantity_original 4
		/// adds 6 to the quantity checksum.
		/// </summary>
		[Field(Prec=19, Scale=4, Required=false, ReplaceZeroToEmptyString = true)]
		public decimal quantity_original;
		[Field(Prec=19, Scale=2, Required=false, ReplaceZeroToEmptyString = true)]
		public decimal net_value_original;
		[Field(Prec = 19, Scale = 4, Required = false, ReplaceZeroToEmptyString = true)]
		public decimal quantity_vol_original;
		[Field(Prec = 19, Scale = 2, Required = false, ReplaceZeroToEmptyString = true)]
		public decimal vat_value_original;
		[Field(Length = 50, Required = false)]
		public string doc_customer;
		[Field(Length = 50, Required = false)]
		public string purchase_order;
		[Field(Required=false)]
		public string field_1;
		[Field(Required=false)]
		public string field_2;
		[Field(Required=false)]
		public string field_3;
	}

	/// <summary>
	/// Mirrors the first five members of SAL_MESSAGE, the period and checksum fields, with the same
	/// attributes.
	/// </summary>
	public class SAL_SUM
	{
		[Field(Required=true)]
		public DateTime from_date;
		[Field(Required=true)]
		public DateTime to_date;
		[Field(Length = 20, Required = false)]
		public string type_date;
		[Field(Prec=19, Scale = 4, Required=false)]
		public decimal checksum_quantity;
		[Field(Prec=19, Scale = 2, Required=false)]
		public decimal checksum_value;
	}
}
