using System;
using System.Collections.Generic;
using System.Xml.Linq;

namespace TORVALIX.Data
{
    //<Country code="US" name="United States"><States><State type="state" code="AL">Alabama</State><State type="state" code="AK">Alaska</State><State type="state" code="AS">American Samoa</State><State type="state" code="AZ">Arizona</State><State type="state" code="AR">Arkansas</State><State type="state" code="AA">Armed Forces Americas</State><State type="state" code="AE">Armed Forces Europe</State><State type="state" code="AP">Armed Forces Pacific</State><State type="state" code="AS">Australian States</State><State type="state" code="CA">California</State><State type="state" code="CO">Colorado</State><State type="state" code="CT">Connecticut</State><State type="state" code="DE">Delaware</State><State type="state" code="DC">District of Columbia</State><State type="state" code="FM">Federated States of Micronesia</State><State type="state" code="FL">Florida</State><State type="state" code="GA">Georgia</State><State type="state" code="GU">Guam</State><State type="state" code="HI">Hawaii</State><State type="state" code="ID">Idaho</State><State type="state" code="IL">Illinois</State><State type="state" code="IN">Indiana</State><State type="state" code="IA">Iowa</State><State type="state" code="KS">Kansas</State><State type="state" code="KY">Kentucky</State><State type="state" code="LA">Louisiana</State><State type="state" code="ME">Maine</State><State type="state" code="MH">Marshall Islands</State><State type="state" code="MD">Maryland</State><State type="state" code="MA">Massachusetts</State><State type="state" code="MI">Michigan</State><State type="state" code="MN">Minnesota</State><State type="state" code="MS">Mississippi</State><State type="state" code="MO">Missouri</State><State type="state" code="MT">Montana</State><State type="state" code="NE">Nebraska</State><State type="state" code="NV">Nevada</State><State type="state" code="NH">New Hampshire</State><State type="state" code="NJ">New Jersey</State><State type="state" code="NM">New Mexico</State><State type="state" code="NY">New York</State><State type="state" code="NC">North Carolina</State><State type="state" code="ND">North Dakota</State><State type="state" code="MP">Northern Mariana Islands</State><State type="state" code="OH">Ohio</State><State type="state" code="OK">Oklahoma</State><State type="state" code="OR">Oregon</State><State type="state" code="PW">Palau</State><State type="state" code="PA">Pennsylvania</State><State type="state" code="PR">Puerto Rico</State><State type="state" code="RI">Rhode Island</State><State type="state" code="SC">South Carolina</State><State type="state" code="SD">South Dakota</State><State type="state" code="TN">Tennessee</State><State type="state" code="TX">Texas</State><State type="state" code="UT">Utah</State><State type="state" code="VT">Vermont</State><State type="state" code="VI">Virgin Islands</State><State type="state" code="VA">Virginia</State><State type="state" code="WA">Washington</State><State type="state" code="WV">West Virginia</State><State type="state" code="WI">Wisconsin</State><State type="state" code="WY">Wyoming</State></States></Country>
    public class Country
    {
        public string CountryCode { get; set; }
        public string CountryName { get; set; }

        public Country(string countryCode, string name)
        {
            CountryCode = countryCode;
            CountryName = name;
        }

        /// <summary>
        /// WPF item controls with no DisplayMemberPath show this country name.
        /// </summary>
        public override string ToString()
        {
            return CountryName;
        }
    }

    /// <summary>
    /// Parses the country list; each country's states are loaded separately through CountryStates.
    /// </summary>
    public class Countries
    {
        /// <summary>
        /// Builds one Country per Country element at any depth, in document order. A null document
        /// throws here, whereas CountryStates.FromXElements returns null.
        /// </summary>
        public static List<Country> FromXElements(XDocument xDoc)
        {
            List<Country> items = new List<Country>();
            Country item;

            //format: <Countries><Country code="AR" name="Argentina"/>
            foreach (var el in xDoc.Descendants("Country"))
            {
                // Both the code and name attributes are required; if either is missing, this
                // throws NullReferenceException. Child States elements are ignored here.
                item = new Country(el.Attribute("code").Value, el.Attribute("name").Value);

                items.Add(item);
            }

            return items;
        }
    }
}
