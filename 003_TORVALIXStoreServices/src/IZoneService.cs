/*
 * Declares a service that loads zones for given category and book zone arrays through
 * GetZonesCompleted.
 */
using System;
using TORVALIX.Data;

namespace TORVALIX.Store.Services
{
    public interface IZoneService
    {
        event EventHandler<GetZonesCompletedEventArgs> GetZonesCompleted;
        int Timeout { get; set; }        
        void GetZonesAsync( string[] categoryZones, string[] bookZones);
    }
}
