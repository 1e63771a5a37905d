/*
 * Defines the customer record of the version 7 customer file: CUS holds one customer row with
 * identifiers, names, address, tax number, activity, coordinates and four region fields, and
 * CUS_MESSAGE wraps a list of such rows with a version number that starts at 7. Each field carries
 * Field metadata giving its maximum length, whether it is required and, for decimals, precision
 * and scale.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using JALLELIX.Common.Types;

namespace JALLELIX.Connectors.Format_7_0.FileStruct
{
	public class CUS
	{
		/// <summary>
		/// branch_id, payer_id and customer_id are the only required fields here, each limited to
		/// 50 characters.
		/// </summary>
		[Field(Length = 50, Required = true)]
		public string branch_id;

		[Field(Length = 50, Required = true)]
		public string payer_id;
		[Field(Length = 50, Required = true)]
		public string customer_id;

		[Field(Required=false)]
		public string customer_name;
		[Field(Required=false)]
		public string alternative_customer_name;
		[Field(Required=false)]
		public string customer_type;
		/// <summary>
		/// Two characters, the length of codes such as the "PL" that
		/// Format70MappingRules.NormalizeCountryId returns for a missing country.
		/// </summary>
		[Field(Length = 2, Required=false)]
		public string country_id;
		[Field(Required=false)]
		public string full_address;
		[Field(Required=false)]
		public string city;
		[Field(Required=false)]
		public string street;
		[Field(Required=false)]
		public string apt_number;
		[Field(Required=false)]
		public string postal_code;
		[Field(Length = 50, Required=false)]
		public string tin;
		[Field(Required=false)]
		public int activity;

		/// <summary>
		/// Precision 10 with scale 7 leaves three integer digits and seven decimal places, so a
		/// value such as 52.2296756 fits.
		/// </summary>
		[Field(Prec=10, Scale=7, Required = false, ReplaceZeroToEmptyString = true)] 
		public decimal latitude;
		[Field(Prec=10, Scale=7,  Required = false, ReplaceZeroToEmptyString = true)] 
		public decimal longitude;
		[Field(Required=false)]
		public string region_1;
		[Field(Required=false)]
		public string region_2;
		[Field(Required=false)]
		public string region_3;
		[Field(Required=false)]
		public string region_4;
	}

	public class CUS_MESSAGE
	{
		[Field(Required=true)]
		public int version = 7;
		/// <summary>
		/// ItemElementName names each list entry "customer".
		/// </summary>
		[Field(Required = true, ItemElementName = "customer")]
		public List<CUS> customers = new List<CUS>();
	}
}
