/*
 * Carries the key and value of one dictionary element as event data; both are set once in the
 * constructor and are read-only afterwards.
 */
using System;

namespace Common.Core.Tools
{
    public class DictionaryElementChangedEventArgs<TKey, TValue> : EventArgs
    {
        public TKey Key { get; }

        public TValue Value { get; }

        public DictionaryElementChangedEventArgs(TKey key, TValue value)
        {
            Key = key;
            Value = value;
        }
    }
}
