/*
 * Flags store search queries that contain any blocked term, checked against a fixed English list
 * plus localized equivalents.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TORVALIX.Globalization;
using TORVALIX.Store.Services.DTO;

namespace TORVALIX.Mirevex.Windows.Views.Store
{
    public static class StoreSearchUtilities
    {       
        private static List<string> _naughtyWordsList = null;
        public static List<string> NaughtyWordsList
        {
            get
            {
                if (_naughtyWordsList == null)
                {
                    // The list is built once and cached, so the localized terms come from the
                    // language in effect on first use.
                    _naughtyWordsList = new List<string>()
                    {
                        "sex", "erotic", "porn", "nud", "seduc", "sensual", "xxx", "pleasure",
                        LocalStringExtension.Lookup("parental_control_sex"),
                        LocalStringExtension.Lookup("parental_control_erotic"),
                        LocalStringExtension.Lookup("parental_control_porn"),
                        LocalStringExtension.Lookup("parental_control_nude"),
                        LocalStringExtension.Lookup("parental_control_seduction"),
                        LocalStringExtension.Lookup("parental_control_sensual"),
                        LocalStringExtension.Lookup("parental_control_xxx"),
                        LocalStringExtension.Lookup("parental_control_pleasure"),
                    };
                }
                return _naughtyWordsList;
            }
        }

        public static bool IsQueryExplicit(string query)
        {
            // The query is lowercased and each term is matched as a substring. "Nude Art" becomes
            // "nude art", contains "nud" and is flagged. A null query throws here.
            query = query.ToLower();
            return NaughtyWordsList.Any(word => query.Contains(word));
        }
    }
}
