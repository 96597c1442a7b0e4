/*
 * Carries one cart as shown to the user: its shipping address, shipping method, coupon, card
 * digits, money totals and cart lines. Every amount, including the tax percent, is kept as a
 * string, so this class does no parsing, arithmetic or formatting on them.
 */
using TORVALIX.Store.Services.DTO;

namespace TORVALIX.Store.Services
{
	public class CartDisplayOutput
	{
		public string CartId { get; set; }
		public string ShipName { get; set; }
		public string ShipAddress1 { get; set; }
		public string ShipAddress2 { get; set; }
		public string ShipCity { get; set; }
		public string ShipState { get; set; }
		public string ShipZip { get; set; }
		public string ShipCountryCode { get; set; }
		public string ShipTelephone { get; set; }
		public string ShipMethodCode { get; set; }
		public string CouponCode { get; set; }
		public string CreditCardLast4 { get; set; }
		public string CartTotal { get; set; }
		public string CartSubtotal { get; set; }
		public string CartTax { get; set; }
		public string CartTaxPercent { get; set; }
		public string CartPostage { get; set; }
		public string CartSavings { get; set; }
		public CartLine[] CartLines { get; set; }
	}
}
