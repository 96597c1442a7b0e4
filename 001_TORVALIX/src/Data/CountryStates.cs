/*
 * Builds CountryState entries from a States/State XML document and tags each state with a country
 * code supplied by the caller; ToString returns the state name for display.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;

namespace TORVALIX.Data
{
    public class CountryState
    {
        public string CountryCode { get; set; }
        public string StateName { get; set; }
        public string StateCode { get; set; }

        public CountryState(string countryCode, string name, string code)
        {
            CountryCode = countryCode;
            StateName = name;
            StateCode = code;
        }

        public override string ToString()
        {
            return StateName;
        }
    }

    //key by countryCode
    public class CountryStates
    {
        /// <summary>
        /// A null document returns null, and a document without State elements returns an empty
        /// list. Every State under any States element gets the passed countryCode, whatever country
        /// it sits under, and a State that lacks a code attribute throws NullReferenceException.
        /// </summary>
        public static List<CountryState> FromXElements(XDocument xDoc, string countryCode)
        {
            if (xDoc == null || xDoc.Descendants("States") == null)
            {
                return null;
            }

            List<CountryState> items = new List<CountryState>();
            CountryState item;


            //format: <States><State type="province" code="ON">Ontario</State>
            foreach (var el in xDoc.Descendants("States").Descendants("State"))
            {
                item = new CountryState(countryCode, el.Value, el.Attribute("code").Value);
                items.Add(item);
            }

            return items;
        }
    }
}
