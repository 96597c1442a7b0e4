/*
 * Declares a service that requests ads for a named section, reporting through GetAdsCompleted.
 */
using System;
using TORVALIX.Data;

namespace TORVALIX.Store.Services
{
    public interface IAdService
    {
        event EventHandler<GetAdsCompletedEventArgs> GetAdsCompleted;
        int Timeout { get; set; }
        void GetAdsAsync(string section);
    }
}
