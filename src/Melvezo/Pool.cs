/*
 * Keeps reusable instances in lists keyed by the generic argument of each call. Spawn hands back a
 * stored instance or builds a fresh one, and Desapwn stores an instance for later reuse. Nothing
 * here takes a lock; SyncPool is the locked counterpart.
 */
using System;
using System.Collections.Generic;

namespace Melvezo
{
    /// <summary>
    /// 풀
    /// </summary>
    public class Pool
    {
        /// <summary>
        /// 풀 기본 사이즈
        /// </summary>
        private const int DefaultSize = 8;

        /// <summary>
        /// 풀
        /// </summary>
        private Dictionary<Type, List<object>> pool = new Dictionary<Type, List<object>>();

        /// <summary>
        /// 생성
        /// </summary>
        public T Spawn<T>() where T : class, new()
        {
            List<object> list = pool.GetOrDefault(typeof(T));
            if (list == null)
            {
                list = new List<object>(DefaultSize);
                pool.Add(typeof(T), list);
            }

            // An empty list means nothing of this type is waiting for reuse, so a new instance is
            // constructed instead.
            if (list.Count == 0)
            {
                return new T();
            }

            var newValue = list.RemoveLast();
            return newValue as T;
        }

        /// <summary>
        /// 제거
        /// </summary>
        public void Desapwn<T>(T value)
        {
            // The key is the static T of the call, not the runtime type of value, so
            // Desapwn<object>(x) files x where Spawn<Foo>() never looks.
            List<object> list = pool.GetOrDefault(typeof(T));
            if (list == null)
            {
                list = new List<object>(DefaultSize);
                pool.Add(typeof(T), list);
            }

            list.Add(value);
        }
    }
}
