/*
 * Defines the product record of the version 7 product file: PRO holds one product row with
 * producer, identifiers, EAN, names, price, VAT, unit, activity, multipliers and three free
 * fields, and PRO_MESSAGE wraps a list of rows with a version number that starts at 7. Field
 * metadata on each member gives length, required flag, precision and scale.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using JALLELIX.Common.Types;

namespace JALLELIX.Connectors.Format_7_0.FileStruct
{
	public class PRO
	{
		[Field(Length = 50, Required = true)]
		public string branch_id;
		[Field(Length = 50, Required = false)]
		public string producer_id;
		[Field(Required = false)]
		public string producer_name;
		[Field(Length = 50, Required = true)]
		public string product_id;
		[Field(Length = 50, Required = false)]
		public string producer_product_id;

		/// <summary>
		/// Required and capped at 15 characters.
		/// </summary>
		[Field(Length = 15, Required = true)]
		public string ean;
		[Field(Required = true)]
		public string product_name;
		[Field(Required = false)]
		public string alternative_product_name;
		[Field(Length = 3, Required = false)]
		public string currency_id;
		/// <summary>
		/// net_price and vat both use precision 19 and scale 2, two decimal places.
		/// </summary>
		[Field(Prec = 19, Scale = 2, Required = false)]
		public decimal net_price;
		[Field(Prec = 19, Scale = 2, Required = false)]
		public decimal vat;
		[Field(Length = 50, Required = true)]
		public string measure_unit_id;
		[Field(Required = false)]
		public string measure_unit_name;

		[Field(Required = false)]
		public int activity;

		/// <summary>
		/// multiplier and multiplier_vol keep eight decimal places, more than any price or quantity
		/// field in these structures.
		/// </summary>
		[Field(Prec = 19, Scale = 8, Required = false)]
		public decimal multiplier;
		[Field(Prec = 19, Scale = 8, Required = false)]
		public decimal multiplier_vol;

		[Field(Required=false)]
		public string field_1;
		[Field(Required=false)]
		public string field_2;
		[Field(Required=false)]
		public string field_3;

		/// <summary>
		/// The only PRO member marked IsNonExported, and the only one without a Required flag.
		/// </summary>
		[Field(IsNonExported = true)]
		public decimal stock_on_hand;
	}

	public class PRO_MESSAGE
	{
		[Field(Required=true)]
		public int version = 7;
		/// <summary>
		/// ItemElementName names each list entry "product".
		/// </summary>
		[Field(Required = true, ItemElementName = "product")]
		public List<PRO> products = new List<PRO>();
	}
}
