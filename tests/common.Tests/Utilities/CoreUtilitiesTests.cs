using System.Collections.Generic;
using System.Collections.Specialized;
using common.Utilities;
using Xunit;

namespace common.Tests.Utilities
{
    public class CoreUtilitiesTests
    {
        [Fact]
        public void ObservableDictionaryReportsEveryChangeAndKeepsInsertionOrder()
        {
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
    }
}
