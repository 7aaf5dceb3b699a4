/*
 * Locked single-type pool: Spawn takes an instance from the list with RemoveLast or constructs a
 * new T when the list is empty, and Desapwn adds one back. Both do this while holding a lock on
 * the list.
 */
using System.Collections.Generic;

namespace Melvezo
{
    /// <summary>
    /// 풀
    /// </summary>
    public class SyncPool<T> where T : class, new()
    {
        /// <summary>
        /// 풀
        /// </summary>
        private List<T> pool;

        /// <summary>
        /// 풀
        /// </summary>
        public SyncPool()
        {
            pool = new List<T>();
        }

        /// <summary>
        /// 풀
        /// </summary>
        public SyncPool(int size)
        {
            pool = new List<T>(size);
        }

        /// <summary>
        /// 생성
        /// </summary>
        public T Spawn()
        {
            lock (pool)
            {
                T newValue;
                if (pool.Count == 0)
                {
                    newValue = new T();
                }
                else
                {
                    newValue = pool.RemoveLast();
                }

                return newValue;
            }
        }

        /// <summary>
        /// 제거
        /// </summary>
        public void Desapwn(T value)
        {
            // Locking on the same list as Spawn keeps an Add from interleaving with a RemoveLast
            // on another thread.
            lock (pool)
            {
                pool.Add(value);
            }
        }
    }
}
