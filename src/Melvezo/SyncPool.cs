/*
 * Locked counterpart of Pool, with lists keyed by the generic argument of each call. Every lookup,
 * insertion and removal happens while holding a lock on the private dictionary, so Spawn and
 * Desapwn can be called from different threads.
 */
using System;
using System.Collections.Generic;

namespace Melvezo
{
    /// <summary>
    /// 풀
    /// </summary>
    public class SyncPool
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
            // The lock covers the whole call, including new T(), so a slow constructor holds up
            // other callers.
            lock (pool)
            {
                List<object> list = pool.GetOrDefault(typeof(T));
                if (list == null)
                {
                    list = new List<object>(DefaultSize);
                    pool.Add(typeof(T), list);
                }

                if (list.Count == 0)
                {
                    return new T();
                }

                var newValue = list.RemoveLast();
                return newValue as T;
            }
        }

        /// <summary>
        /// 제거
        /// </summary>
        public void Desapwn<T>(T value)
        {
            lock (pool)
            {
                // The key is the call's static T, as in Spawn, so objects must be returned under
                // the same type argument they were requested with.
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
}
