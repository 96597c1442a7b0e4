/*
 * Fixes Expiration at one day for the file cache.
 */
using System;

namespace TORVALIX.Data
{
    public class DataExpirationSingleDayAccessor : DataExpirationAccessor
    {
        public DataExpirationSingleDayAccessor()
            : base(TimeSpan.FromDays(1))
        { }
    }
}
