using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Text;
using common.Utilities;
using Xunit;

namespace common.Tests.Utilities {
    public class CoreUtilitiesTests {
        private class Keyed { }
        private interface IUnregistered { }

        [Fact]
        public void ObservableDictionaryReportsEveryChangeAndKeepsInsertionOrder() {
            var dict = new ObservableDictionary<string, object> { { "b", 1 }, { "a", 2 } };
            var changes = new List<NotifyCollectionChangedAction>();
            var properties = new List<string>();
            dict.CollectionChanged += (s, e) => changes.Add(e.Action);
            dict.PropertyChanged += (s, e) => properties.Add(e.PropertyName);

            dict["c"] = 3;
            dict["a"] = 4;
            Assert.True(dict.Remove("b"));
            Assert.False(dict.Remove("b"));

            Assert.Equal(new List<NotifyCollectionChangedAction> { NotifyCollectionChangedAction.Add, NotifyCollectionChangedAction.Replace, NotifyCollectionChangedAction.Remove }, changes);
            Assert.Contains("Count", properties);
            Assert.Equal(new[] { "a", "c" }, dict.Keys);
            Assert.Equal(4, dict["a"]);
            Assert.Throws<KeyNotFoundException>(() => dict["b"]);
            Assert.Throws<System.ArgumentException>(() => dict.Add("a", 5));
        }

        [Fact]
        public void MapLooksUpBothWays() {
            var map = new Map<string, uint>();
            map.Add("one", 1);
            map.Add("two", 2);
            Assert.Equal(2u, map.Forward["two"]);
            Assert.Equal("one", map.Reverse[1]);
            Assert.Throws<KeyNotFoundException>(() => map.Reverse[3]);
        }

        [Fact]
        public void IoCGivesOneInstancePerKeyAndANewOneWithoutCaching() {
            IoC.Register(() => new Keyed());

            Assert.Same(IoC.Get<Keyed>(), IoC.Get<Keyed>());
            Assert.Same(IoC.Get<Keyed>("COM1"), IoC.Get<Keyed>("COM1"));
            Assert.NotSame(IoC.Get<Keyed>("COM1"), IoC.Get<Keyed>("COM2"));
            Assert.NotSame(IoC.Get<Keyed>(), IoC.Get<Keyed>("COM1"));
            Assert.NotSame(IoC.GetInstanceWithoutCaching<Keyed>("COM1"), IoC.GetInstanceWithoutCaching<Keyed>("COM1"));
            Assert.False(IoC.IsRegistered<IUnregistered>());
            Assert.Throws<System.InvalidOperationException>(() => IoC.Get<IUnregistered>());
        }

        [Fact]
        public void GsbinCrcIsTheIeeeCrc32() {
            Assert.Equal(0xCBF43926u, common.GsProg.Crc32.Calculate(Encoding.ASCII.GetBytes("123456789")));
        }
    }
}
