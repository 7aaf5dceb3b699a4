/*
 * Single-type pool: Spawn takes an instance from the list with RemoveLast, or constructs a new T
 * when the list is empty, and Desapwn puts an instance back. It is unsynchronized; SyncPool<T> is
 * the locked counterpart.
 */
using System.Collections.Generic;

namespace Melvezo
{
    /// <summary>
    /// 풀
    /// </summary>
    public class Pool<T> where T : class, new()
    {
        /// <summary>
        /// 풀
        /// </summary>
        private List<T> pool;

        /// <summary>
        /// 풀
        /// </summary>
        public Pool()
        {
            pool = new List<T>();
        }

        /// <summary>
        /// 풀
        /// </summary>
        public Pool(int size)
        {
            // size only presets the list capacity; the pool starts empty either way.
            pool = new List<T>(size);
        }

        /// <summary>
        /// 생성
        /// </summary>
        public T Spawn()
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

        /// <summary>
        /// 제거
        /// </summary>
        public void Desapwn(T value)
        {
            pool.Add(value);
        }
    }
}
