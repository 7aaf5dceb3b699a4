/*
 * Holds a list of Unity objects that can be pruned of null or destroyed entries, deduplicated and
 * sorted. Sort and Unique prune first, and pruning marks the asset dirty.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;


namespace Melvezo
{
    public class ObjectList : ScriptableObject
    {
        public List<Object> objList = new List<Object>();

        public void Sort()
        {
            RemoveEmptyEntry();
            // Sorts by type name followed by object name, compared ordinally, so a Material named
            // b comes before a Texture2D named a.
            objList.Sort((a, b) => string.CompareOrdinal(
                a.GetType().Name + a.name, b.GetType().Name + b.name));
        }

        public void Unique()
        {
            RemoveEmptyEntry();
            objList = objList.Distinct().ToList<Object>();
        }

        public void RemoveEmptyEntry()
        {
            objList.RemoveAll(obj => obj == null);
            EditorUtilityEx.SetDirty(this);
        }
    }
}
