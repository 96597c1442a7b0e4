using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using TORVALIX.Data;
using Xunit;

namespace Midezo.Tests.ViewFramework
{
    /// <summary>
    /// Books are deep-copied with BinaryFormatter while views listen to them: the copy must not
    /// try to serialize the listeners, and it starts without them.
    /// </summary>
    public class BindableObjectTests
    {
        [Serializable]
        private class Item : BindableObject
        {
            public int Value;

            public void Change()
            {
                Value++;
                RaisePropertyChanged(() => Value);
            }
        }

        private class Listener
        {
            public string Last;
        }

        [Fact]
        public void CopyWithListenersKeepsDataAndDropsListeners()
        {
            var item = new Item { Value = 3 };
            var listener = new Listener();
            item.PropertyChanged += (s, e) => listener.Last = e.PropertyName;
            item.Change();
            Assert.Equal("Value", listener.Last);

            Item copy;
            using (var stream = new MemoryStream())
            {
                var formatter = new BinaryFormatter();
                formatter.Serialize(stream, item);
                stream.Position = 0;
                copy = (Item)formatter.Deserialize(stream);
            }
            listener.Last = null;
            copy.Change();

            Assert.Equal(5, copy.Value);
            Assert.Null(listener.Last);
        }
    }
}
