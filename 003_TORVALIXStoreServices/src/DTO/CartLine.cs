/*
 * Holds one shopping-cart line with no behaviour of its own: product identifiers and descriptive
 * text, quantity, and tax, postage and price amounts.
 */
using System;

namespace TORVALIX.Store.Services.DTO
{
    public class CartLine
    {
        public Int64 ProductTSN { get; set;}
        public String ISBN {get; set;}
        public String ProductBTKey { get;set;}
        public String ProductName {get;set;}
        public String ProductContributor {get;set;}
        public String ProductAvailability {get;set;}
        public int Quantity {get;set;}
        /// <summary>
        /// The yes/no flags are stored as strings, not booleans.
        /// </summary>
        public String TaxableYN {get;set;}
        public String TaxPostageYN {get;set;}
        public Decimal TaxPercent {get;set;}
        public Decimal TaxAmount {get;set;}
        public Decimal PostageAmount {get;set;}
        public Decimal ProductAmount {get;set;}
        public String PromoMessage {get; set;}
    }
}
