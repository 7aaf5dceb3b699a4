/*
 * Contains reports false for every object without inspecting it.
 */
using UnityEngine;

namespace Melvezo
{
    public static class SelectionEx
    {
        static public bool Contains(UnityEngine.Object o)
        {
            return false;
            
        }
    }

}
