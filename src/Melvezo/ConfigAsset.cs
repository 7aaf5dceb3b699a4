/*
 * Stores string key-value settings in a Unity asset and keeps the entries in a list in ascending
 * key order. Add and Rename insert entries through AddSorted, which depends on that order. Lookups
 * scan the list for an exact key match. Changes mark the asset dirty through EditorUtilityEx.
 */
using System.Collections.Generic;
using UnityEngine;


namespace Melvezo
{
    public class ConfigAsset : ScriptableObject
    {
        /// <summary>
        /// Serializable, so Unity stores each entry inside the asset. The overload flag is only
        /// read and written through GetOverload and SetOverload.
        /// </summary>
        [System.Serializable]
        public class KeyValue
        {
            public string key;
            public string value;
            public bool overload;

            public KeyValue(string _key, string _value)
            {
                key = _key;
                value = _value;
            }
        }

        /// <summary>
        /// The list stays in ascending key order with at most one entry per key, as long as entries
        /// are added only through Add or Rename.
        /// </summary>
        public List<KeyValue> valueList = new List<KeyValue>();


        /// <summary>
        /// The asset is marked dirty before the key check, so a replace also counts as a change. An
        /// existing key is overwritten in place, and its position stays valid because the key is
        /// the same; this case returns false, while true means a new key was inserted.
        /// </summary>
        public bool Add(KeyValue kv)
        {
            EditorUtilityEx.SetDirty(this);

            int idx = valueList.FindIndex(obj => obj.key == kv.key);
            if (idx != -1)
            {
                valueList[idx] = kv;

                return false;
            }

            AddSorted(kv);

            return true;
        }


        public bool Add(string key, string value) {
            return Add(new KeyValue(key, value));
        }

        public bool Contain(string key)
        {
            return (valueList.FindIndex(obj => obj.key == key) == -1) ? false : true;
        }

        public bool Rename(string key, string newKey)
        {
            int idx = valueList.FindIndex(obj => obj.key == key);
            if (idx == -1)
            {
                return false;
            }

            // A rename onto a key that already exists is rejected, and so is renaming a key to
            // itself.
            int newidx = valueList.FindIndex(obj => obj.key == newKey);
            if (newidx != -1)
            {
                return false;
            }
            KeyValue temp = valueList[idx];
            temp.key = newKey;

            // The entry is removed and reinserted because its new key may sort to a different
            // position.
            valueList.RemoveAt(idx);

            AddSorted(temp);

            EditorUtilityEx.SetDirty(this);

            return true;
        }


        public string Get(string key)
        {
            KeyValue kv = valueList.Find(obj => obj.key == key);
            
            if (kv == null)
            {               
               return null;
            }
            return kv.value;
        }

        /// <summary>
        /// Only existing keys are updated; a missing key returns false and the asset is not marked
        /// dirty.
        /// </summary>
        public bool Set(string key, string value)
        {
            KeyValue kv = valueList.Find(obj => obj.key == key);

            if (kv == null)
            {
                return false;

            }
            kv.value = value;
            EditorUtilityEx.SetDirty(this);

            return true;

        }


        public bool GetOverload(string key)
        {
            KeyValue kv = valueList.Find(obj => obj.key == key);

            if (kv == null)
            {
                return false;
            }

            return kv.overload;
        }


        public bool SetOverload(string key, bool overload)
        {
            KeyValue kv = valueList.Find(obj => obj.key == key);

            if (kv == null)
            {
                return false;
            }

            kv.overload = overload;
            EditorUtilityEx.SetDirty(this);

            return true;
        }


        public bool Remove(string key)
        {
            int idx = valueList.FindIndex(obj => obj.key == key);
            if (idx != -1)
            {
                valueList.RemoveAt(idx);              
                EditorUtilityEx.SetDirty(this);

                return true;
            }

            return false;
        }

        // sorting
        void AddSorted (KeyValue kv)
        {
            // The entry goes before the first greater key. For example, inserting b into keys a, c
            // gives index 1, so the list becomes a, b, c; inserting d finds no greater key (-1)
            // and is appended.
            int idx = valueList.FindIndex(obj => (obj.key.CompareTo(kv.key) > 0));
            if (idx == -1)
            {
                valueList.Add(kv);
                return;
            }

            valueList.Insert(idx, kv);
        }
    }
}
