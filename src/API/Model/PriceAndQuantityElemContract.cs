/*
 * One priced item in a price and quantity reply, with stock per location and an optional
 * replacement.
 */
using System.Collections.Generic;

namespace SelroTro.MotoDB.API.Model
{
	public class PriceAndQuantityElemContract
	{
		/// <summary>
		/// Availability starts empty so items can be added without a null check; Data is not set
		/// here.
		/// </summary>
		public PriceAndQuantityElemContract()
		{
			this.Availability = new List<StockQuantity>();
		}

		public decimal Price { get; set; }

		public decimal RetailPrice { get; set; }

		public decimal VatRate { get; set; }

		public string NrCyvedor { get; set; }

		public List<StockQuantity> Availability { get; set; }

		public PriceAndQuantityElemReplacement Replacement { get; set; }

		public string Error { get; set; }

		public List<AdditionalParameter> Data { get; set; }		
	}
}
