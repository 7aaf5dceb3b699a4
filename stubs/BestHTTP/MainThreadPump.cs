// Stand-in helper for BestHTTP's update delegator: a hidden MonoBehaviour that runs queued work on the
// main thread in a later frame (used for HTTP callbacks and for Parse's cloud answers).
using System;
using System.Collections.Concurrent;
using UnityEngine;

namespace BestHTTP.Extensions
{
    internal sealed class MainThreadPump : MonoBehaviour
    {
        static readonly ConcurrentQueue<(int frame, Action work)> queue = new ConcurrentQueue<(int, Action)>();
        static MainThreadPump instance;

        /// <summary>
        /// Called on the main thread: makes sure a pump object is alive. A new one means the world was
        /// cleared, and the work queued for the old world is dropped with it.
        /// </summary>
        public static void Ensure()
        {
            if (instance != null) return;
            queue.Clear();
            var go = new GameObject("MainThreadPump");
            DontDestroyOnLoad(go);
            instance = go.AddComponent<MainThreadPump>();
        }

        /// <summary>Any thread: runs work on the main thread, in a frame after the current one.</summary>
        public static void Post(Action work)
        {
            queue.Enqueue((Time.frameCount, work));
        }

        void Update()
        {
            while (queue.TryPeek(out var item) && item.frame != Time.frameCount && queue.TryDequeue(out item))
            {
                try { item.work(); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }
    }
}
