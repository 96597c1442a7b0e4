using System.Collections.Specialized;
using TORVALIX.Collections;
using Xunit;

namespace Midezo.Tests.Library
{
    /// <summary>
    /// The library view refills its book list with AddRange after filtering and sorting.
    /// </summary>
    public class OptimizedObservableCollectionTests
    {
        [Fact]
        public void AddRangeRaisesOneReset()
        {
            var list = new OptimizedObservableCollection<string> { "a" };
            int changes = 0;
            list.CollectionChanged += (s, e) =>
            {
                changes++;
                Assert.Equal(NotifyCollectionChangedAction.Reset, e.Action);
            };

            list.AddRange(new[] { "b", "c", "d" });

            Assert.Equal(1, changes);
            Assert.Equal(new[] { "a", "b", "c", "d" }, list);
        }
    }
}
