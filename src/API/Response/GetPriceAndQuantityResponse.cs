/*
 * A price and quantity reply serialised to XML under the root GetPriceAndQuantityResponse, holding
 * a currency, the item list, AdditionalDataKeys and the inherited Error.
 */
using SelroTro.MotoDB.API.Model;
using System;
using System.Collections.Generic;
using System.Web;
using System.Xml.Serialization;

namespace SelroTro.MotoDB.API.Response
{
	[Serializable]
	[XmlRoot("GetPriceAndQuantityResponse")]
	public class GetPriceAndQuantityResponse : APIResponse
	{
		public List<string> AdditionalDataKeys { get; set; }

		public string Currency { get; set; }

		public List<PriceAndQuantityElemContract> Items { get; set; }		
	}
}
