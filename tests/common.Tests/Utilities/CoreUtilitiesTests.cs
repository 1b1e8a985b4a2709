/*
 * Tests the library's utilities in turn. ObservableDictionary must report each change and keep
 * insertion order. EnvironmentHelper must report a missing variable. Utility.ExecuteProgram is run
 * with a program that ends at once and with a file that cannot run. GsFolder falls back to a
 * default folder, and an async wait must time out. The two UI collections come last and need
 * Registrations first. Each test is independent.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using common.Tests.Support;
using common.Utilities;
using Nito.AsyncEx;
using Xunit;

namespace common.Tests.Utilities
{
    public class CoreUtilitiesTests
    {
        [Fact]
        public void ObservableDictionaryReportsEveryChangeAndKeepsInsertionOrder()
        {
            // The first two entries go in the order b, then a.
            var dict = new ObservableDictionary<string, object> { { "b", 1 }, { "a", 2 } };
            var changes = new List<NotifyCollectionChangedAction>();
            var properties = new List<string>();
            dict.CollectionChanged += (s, e) => changes.Add(e.Action);
            dict.PropertyChanged += (s, e) => properties.Add(e.PropertyName);

            dict["c"] = 3;
            dict["a"] = 4;
            Assert.True(dict.Remove("b"));
            // A second remove of b returns false and raises no event. So exactly three actions are
            // recorded: the add of c, the replace of a and the remove of b.
            Assert.False(dict.Remove("b"));

            Assert.Equal(new List<NotifyCollectionChangedAction> { NotifyCollectionChangedAction.Add, NotifyCollectionChangedAction.Replace, NotifyCollectionChangedAction.Remove }, changes);
            Assert.Contains("Count", properties);
            // a keeps its place after being replaced, and c stays after it.
            Assert.Equal(new[] { "a", "c" }, dict.Keys);
            Assert.Equal(4, dict["a"]);
            Assert.Throws<KeyNotFoundException>(() => dict["b"]);
            Assert.Throws<System.ArgumentException>(() => dict.Add("a", 5));
        }

        [Fact]
        public void AMissingEnvironmentVariableIsReportedWithoutTheOtherVariablesValues()
        {
            // This variable exists while the missing one is looked up. The message may list its
            // name but must not contain its value.
            Environment.SetEnvironmentVariable("GS01_TEST_TOKEN", "token-value-7f3a");
            try
            {
                var ex = Assert.Throws<EnvironmentHelper.EnvironmentException>(() => EnvironmentHelper.GetEnvironmentVariable("GS01_TEST_MISSING"));
                Assert.Contains("GS01_TEST_TOKEN", ex.Message);
                Assert.DoesNotContain("token-value-7f3a", ex.Message);
            }
            finally
            {
                // Setting null deletes the variable again.
                Environment.SetEnvironmentVariable("GS01_TEST_TOKEN", null);
            }
        }

        [Fact]
        public void AProgramThatEndsAtOnceGivesItsOutput()
        {
            // it often ends before it is logged as started: run it many times
            for (var i = 0; i < 50; i++)
            {
                // echo prints done and a newline, and the whole output must come back on every
                // run.
                Assert.Equal("done" + Environment.NewLine, Utility.ExecuteProgram("/bin/echo", "done", TimeSpan.FromSeconds(10)));
            }
        }

        [Fact]
        public void AProgramThatCannotStartIsReportedAsSuch()
        {
            // GetTempFileName creates an empty file that is not executable, so starting it fails.
            var file = Path.GetTempFileName(); // exists, but may not be run
            try
            {
                var ex = Assert.Throws<Utility.ExecuteProgramException>(() => Utility.ExecuteProgram(file, "", TimeSpan.FromSeconds(10)));
                Assert.Contains(file, ex.Message);
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void AFolderNameThatIsNoPathGivesTheDefaultFolder()
        {
            // A name made only of spaces gives the Personal folder. The ?. makes a null result
            // fail the assertion instead of throwing.
            Assert.Equal(Environment.GetFolderPath(Environment.SpecialFolder.Personal), GsFolder.CreateWithDefault("   ")?.Name);
        }

        [Fact]
        public async Task AWaitWithATimeoutAndATokenEndsAtTheTimeout()
        {
            // The event is never set and the token is never cancelled, so only the 100 ms timeout
            // can end the wait.
            var wait = new AsyncAutoResetEvent().WaitWithTimeoutAsync(TimeSpan.FromMilliseconds(100), new CancellationTokenSource().Token);
            // The 5 s delay keeps the test from hanging. Assert.Same shows that the wait ended
            // first.
            Assert.Same(wait, await Task.WhenAny(wait, Task.Delay(5000)));
            await Assert.ThrowsAsync<TimeoutException>(() => wait);
        }

        private class Item : INotifyPropertyChanged
        {
            /// <summary>
            /// This event is raised on demand, to see whether a collection still listens to an
            /// item.
            /// </summary>
            public event PropertyChangedEventHandler PropertyChanged;

            public void Change()
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Value"));
            }
        }

        [Fact]
        public void AnObservableUICollectionWithSeveralSubscribersIsReplaced()
        {
            // The UI collections need the registered dispatcher, which runs each action at once,
            // so their events arrive before the next line.
            Registrations.EnsureRegistered();
            var collection = new ObservableUICollection<int> { 1, 2 };
            var changes = 0;
            collection.CollectionChanged += (s, e) => changes++;
            // A second, empty subscriber makes more than one handler be attached during Replace.
            collection.CollectionChanged += (s, e) => { };

            collection.Replace(new[] { 3, 4, 5 });

            Assert.Equal(new[] { 3, 4, 5 }, collection);
            // The counting subscriber sees four events for the three new items, and the contents
            // are exactly those items.
            Assert.Equal(4, changes);
        }

        [Fact]
        public void ItemsClearedFromATrulyObservableCollectionAreNoLongerFollowed()
        {
            Registrations.EnsureRegistered();
            var removed = new Item();
            var collection = new TrulyObservableUICollection<Item>(new[] { removed });
            var changes = new List<NotifyCollectionChangedAction>();
            collection.CollectionChanged += (s, e) => changes.Add(e.Action);

            collection.SafeUIClear();
            // If the cleared item were still followed, this change would add a second entry after
            // the Reset.
            removed.Change();

            Assert.Equal(NotifyCollectionChangedAction.Reset, Assert.Single(changes));
        }
    }
}
