using TORVALIX;
using Xunit;

namespace Midezo.Tests.ViewFramework
{
    /// <summary>
    /// Buttons bound to a command are enabled by CanExecute: always without a predicate,
    /// otherwise as the predicate answers for the parameter.
    /// </summary>
    public class RelayCommandTests
    {
        [Fact]
        public void CanExecuteFollowsThePredicate()
        {
            object ran = null;
            var always = new RelayCommand(p => ran = p);
            var guarded = new RelayCommand(p => { }, p => "ok".Equals(p));

            always.Execute("x");

            Assert.Equal("x", ran);
            Assert.True(always.CanExecute(null));
            Assert.True(guarded.CanExecute("ok"));
            Assert.False(guarded.CanExecute("no"));
        }
    }
}
