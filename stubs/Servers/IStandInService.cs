// Stand-in: one service of the servers the program talks to. Each service of the stand-in
// server implements this; the server finds them all by reflection.
using System.Net;

namespace StandIns.Servers
{
    /// <summary>
    /// A service of the stand-in server: answers the requests whose path it knows.
    /// </summary>
    public interface IStandInService
    {
        /// <summary>
        /// Answers the request and returns true, or returns false when the path is not this service's.
        /// </summary>
        bool TryHandle(HttpListenerContext context, StandInData data);
    }
}
