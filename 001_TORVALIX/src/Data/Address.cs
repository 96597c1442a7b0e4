/*
 * Holds a billing address as plain serializable strings: up to three street lines, city, state,
 * postal code and a country code.
 */
using System;

namespace TORVALIX.Data
{
    [Serializable]
    public class Address
    {
        public string BillAddress1 { get; set; }
        public string BillAddress2 { get; set; }
        public string BillAddress3 { get; set; }
        public string BillCity { get; set; }
        public string BillState { get; set; }
        public string BillZip { get; set; }

        public string BillCountryCode { get; set; }
    }
}
