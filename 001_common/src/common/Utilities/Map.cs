/*
 * Two dictionaries are filled together by Add, so each pair can be found from either side. Forward
 * and Reverse are read-only indexers over the live dictionaries, so they see every later Add.
 */
using System;
using System.Collections.Generic;

namespace common.Utilities
{
    /// <summary>
    /// A one-to-one map that is looked up both ways: Forward[t1] gives t2, Reverse[t2] gives t1.
    /// </summary>
    public class Map<T1, T2>
    {
        private readonly Dictionary<T1, T2> _forward = new Dictionary<T1, T2>();
        private readonly Dictionary<T2, T1> _reverse = new Dictionary<T2, T1>();

        public Map()
        {
            Forward = new Indexer<T1, T2>(_forward);
            Reverse = new Indexer<T2, T1>(_reverse);
        }

        public Indexer<T1, T2> Forward { get; }
        public Indexer<T2, T1> Reverse { get; }

        public void Add(T1 t1, T2 t2)
        {
            // The check runs before either dictionary changes, and a duplicate t1 makes
            // _forward.Add throw before _reverse is touched, so a failed Add leaves both sides
            // unchanged.
            if (_reverse.ContainsKey(t2))
            {
                throw new ArgumentException($"{t2} is already mapped", nameof(t2));
            }
            _forward.Add(t1, t2);
            _reverse.Add(t2, t1);
        }

        public class Indexer<T3, T4>
        {
            private readonly Dictionary<T3, T4> _dictionary;

            public Indexer(Dictionary<T3, T4> dictionary)
            {
                _dictionary = dictionary;
            }

            /// <summary>
            /// A key that was never added throws KeyNotFoundException from the dictionary's
            /// indexer.
            /// </summary>
            public T4 this[T3 index] => _dictionary[index];
        }
    }
}
