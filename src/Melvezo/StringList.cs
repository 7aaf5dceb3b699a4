/*
 * ScriptableObject holding a string list. Sort and Unique both first drop entries for which
 * IsNullOrEmpty holds, and every removal passes the object to EditorUtilityEx.SetDirty.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Melvezo {
    public class StringList : ScriptableObject {
        public List< string > Items = new List< string >();

        public void Sort() {
            RemoveEmptyEntry();
            Items.Sort();
        }

        public void Unique() {
            RemoveEmptyEntry();
            Items = Items.Distinct().ToList();
        }

        public void RemoveEmptyEntry() {
            Items.RemoveAll(item => item.IsNullOrEmpty());
            EditorUtilityEx.SetDirty(this);
        }
    }
}
