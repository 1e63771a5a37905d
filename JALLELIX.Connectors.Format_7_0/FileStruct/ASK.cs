using System;
using System.Collections.Generic;

namespace JALLELIX.Connectors.Format_7_0.FileStruct
{
	public class ASK_MESSAGE
	{
		/// <summary>
		/// ID zapytania.
		/// </summary>
		public string query_id;
		/// <summary>
		/// Data od (nieopcjonalne).
		/// </summary>
		public DateTime from_date;
		/// <summary>
		/// Data do (nieopcjonalne).
		/// </summary>
		public DateTime to_date;
		/// <summary>
		/// Producent (opcjonalne).
		/// </summary>
		public string producer;
		/// <summary>
		/// Pozycje.
		/// </summary>
		public List<ASK_ITEM> items = new List<ASK_ITEM>();
	}

	public class ASK_ITEM
	{
		/// <summary>
		/// Identyfikator oddziału (nieopcjonalny).
		/// </summary>
		public string branch_id;
		/// <summary>
		/// Symbol produktu (opcjonalny).
		/// </summary>
		public string product_id;
		/// <summary>
		/// Symbol kategorii (opcjonalny).
		/// </summary>
		public string category_id;
		/// <summary>
		/// Kod źródła (nieopcjonalny).
		/// </summary>
		public string source;
		/// <summary>
		/// Nazwa dokumentu (nieopcjonalna).
		/// </summary>
		public string name;
	}
}
