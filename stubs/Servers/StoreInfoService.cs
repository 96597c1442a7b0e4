// Stand-in: StoreInfo.svc/Currency/{storeId}: the store's currency code.
using System;
using System.Net;
using System.Xml.Linq;

namespace StandIns.Servers
{
    /// <summary>
    /// Store information of the stand-in store.
    /// </summary>
    public class StoreInfoService : IStandInService
    {
        public bool TryHandle(HttpListenerContext context, StandInData data)
        {
            if (context.Request.Url.AbsolutePath.IndexOf("/StoreInfo.svc/Currency", StringComparison.OrdinalIgnoreCase) < 0)
            {
                return false;
            }
            StandInServer.Reply(context, 200, "text/xml; charset=utf-8", new XElement("string", data.StoreCurrency).ToString());
            return true;
        }
    }
}
