/*
 * A dictionary wrapper whose indexer returns a fixed default for missing keys and keeps a separate
 * key list in insertion order. remove deletes only from the dictionary. Stale list entries are
 * dropped when keys is next read, and the setter never appends a key that is still in the list.
 */
using System;
using System.Collections.Generic;

namespace EditorTools
{
    /// <summary>
    /// 带默认值的字典：读取不存在的键返回默认值，不报错也不添加
    /// </summary>
    [Serializable]
    public class dicts<K, V>
    {
        private readonly Dictionary<K, V> dict = new Dictionary<K, V>();
        private readonly List<K> _keys = new List<K>();
        /// <summary>
        /// Every missing-key read returns this same value; with a reference type it is the same
        /// instance each time.
        /// </summary>
        private readonly V Default;

        public dicts(V Default)
        {
            this.Default = Default;
        }

        public V this[K key]
        {
            get
            {
                return dict.TryGetValue(key, out V value) ? value : Default;
            }
            set
            {
                // 已remove但列表里还留着的键不重复加入
                if (!dict.ContainsKey(key) && !_keys.Contains(key))
                {
                    _keys.Add(key);
                }
                dict[key] = value;
            }
        }

        /// <summary>
        /// 键的列表，按加入顺序；同一个列表实例，新加的键会出现在里面。
        /// remove只删字典里的值，列表中的那一行由持有列表的一方删（如tables.remove），
        /// 否则在下次读取keys时清掉
        /// </summary>
        public List<K> keys
        {
            get
            {
                // Example: set a, b and c, then remove b, and keys returns [a, c]. Setting b again
                // before that read keeps b's old slot; setting it after the read appends b at the
                // end.
                _keys.RemoveAll(k => !dict.ContainsKey(k));
                return _keys;
            }
        }

        /// <summary>
        /// 移除键值
        /// </summary>
        public void remove(K key)
        {
            dict.Remove(key);
        }
    }
}
