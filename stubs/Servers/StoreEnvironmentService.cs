// Stand-in: MirevexServicesEnvironment.svc/get: the services environment, whose base address is
// this server.
using System;
using System.Globalization;
using System.Net;
using System.Xml.Linq;

namespace StandIns.Servers
{
    /// <summary>
    /// The services environment of the stand-in server.
    /// </summary>
    public class StoreEnvironmentService : IStandInService
    {
        private static readonly XNamespace Ns = "http://schemas.datacontract.org/2011/11/MirevexServices";

        public bool TryHandle(HttpListenerContext context, StandInData data)
        {
            if (context.Request.Url.AbsolutePath.IndexOf("/MirevexServicesEnvironment.svc/get", StringComparison.OrdinalIgnoreCase) < 0)
            {
                return false;
            }
            var reply = new XElement(Ns + "MirevexServicesEnvironmentInfo",
                new XElement(Ns + "BaseUri", data.BaseUrl),
                new XElement(Ns + "LastUpdatedAtUtc", DateTime.UtcNow.ToString("o", CultureInfo.InvariantCulture)));
            StandInServer.Reply(context, 200, "text/xml; charset=utf-8", reply.ToString());
            return true;
        }
    }
}
