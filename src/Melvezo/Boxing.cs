/*
 * Wraps one value of type T in a reference object that converts back to T implicitly.
 */
using UnityEngine;

namespace Melvezo
{
    public class Boxing<T>
    {
        public T Value;

        public Boxing()
        { Value = default(T); }

        public Boxing(T value)
        { Value = value; }

        static public implicit operator T(Boxing<T> box)
        { return box.Value; }
    }
}
