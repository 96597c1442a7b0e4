using System.Collections.Generic;
using TORVALIX.Models;
using Xunit;

namespace Midezo.Tests.ViewFramework
{
    /// <summary>
    /// Views and models compare PropertyChangedEventArgs.PropertyName with the member named in a
    /// lambda, so the expression form must raise that member's name.
    /// </summary>
    public class ViewModelTests
    {
        private class Sample : ViewModel
        {
            public int Count { get; set; }

            public void Touch()
            {
                NotifyPropertyChanged(() => Count);
                NotifyPropertyChanged("Other");
            }
        }

        [Fact]
        public void NotifyPropertyChangedRaisesTheMemberName()
        {
            var model = new Sample();
            var names = new List<string>();
            model.PropertyChanged += (s, e) => names.Add(e.PropertyName);

            model.Touch();

            Assert.Equal(new[] { "Count", "Other" }, names);
        }
    }
}
