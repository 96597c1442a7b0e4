// Stand-in: Currency.svc/exchange?source=&target=&original=: the amount converted through a small
// table of rates to the US dollar.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net;
using System.Xml.Linq;

namespace StandIns.Servers
{
    /// <summary>
    /// Currency exchange of the stand-in store.
    /// </summary>
    public class StoreCurrencyService : IStandInService
    {
        private static readonly Dictionary<string, decimal> PerDollar = new Dictionary<string, decimal>(StringComparer.OrdinalIgnoreCase)
        {
            { "USD", 1m }, { "CAD", 1.35m }, { "MXN", 17m }, { "EUR", 0.92m }, { "GBP", 0.79m }
        };

        public bool TryHandle(HttpListenerContext context, StandInData data)
        {
            if (context.Request.Url.AbsolutePath.IndexOf("/Currency.svc/exchange", StringComparison.OrdinalIgnoreCase) < 0)
            {
                return false;
            }
            var q = context.Request.QueryString;
            decimal from, to, original;
            if (!PerDollar.TryGetValue(q["source"] ?? "", out from) || !PerDollar.TryGetValue(q["target"] ?? "", out to)
                || !decimal.TryParse(q["original"], NumberStyles.Any, CultureInfo.InvariantCulture, out original))
            {
                StandInServer.Reply(context, 400, "text/plain", "Unknown currency or amount");
                return true;
            }
            var value = Math.Round(original * to / from, 4);
            StandInServer.Reply(context, 200, "text/xml; charset=utf-8", new XElement("decimal", value.ToString(CultureInfo.InvariantCulture)).ToString());
            return true;
        }
    }
}
