/*
 * Event data for an asynchronous ads request: the Ads list plus the standard error, cancellation
 * and user-state values. The parameterless and list-only constructors report no error, no
 * cancellation and no user state. Ads stays null unless a constructor or a caller sets it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.Serialization.Json;
using System.Xml.Serialization;
using TORVALIX.Data;
using TORVALIX.Configuration;
using TORVALIX.Store.Data;
using TORVALIX.Store.Services.DTO;
using System.ServiceModel;

namespace TORVALIX.Store.Services
{
    public class GetAdsCompletedEventArgs : AsyncCompletedEventArgs
    {
        public GetAdsCompletedEventArgs(Exception error, bool cancelled, object userState) :
            base(error, cancelled, userState)
        {
        }

        public GetAdsCompletedEventArgs(List<Ad> ads, Exception error,
                                          bool cancelled, object userState) : base(error, cancelled, userState)
        {
            Ads = ads;
        }

        public GetAdsCompletedEventArgs() : base(null, false, null)
        {
        }

        public GetAdsCompletedEventArgs(List<Ad> ads)
            : base(null, false, null)
        {
            Ads = ads;
        }

        public List<Ad> Ads { get; set; }
    }
}
