/*
 * Drives registered tasks through the frame. ExecuteChore files each task by the YieldType its
 * step returns: into double-buffered FixedUpdate, Update or OnDisplaying queues, a sleep queue
 * keyed by wake time, or per-signal waiting lists. A task that yields during a pass lands in a
 * next list, which EndFrame or OnDisplaying swaps in so it resumes later. Update first moves tasks
 * released by synchronised signals and due sleepers into the current update queue, so they run in
 * that same Update. PreUpdate sets phase to Update; EndFrame and the end of OnDisplaying set it
 * back to FixedUpdate.
 */
using System;
using System.Linq;
using System.Collections.Generic;

namespace Melvezo
{
    public class ChoreScheduler
    {
        /// <summary>
        /// The current list is being run while the next list collects tasks that yield during that
        /// run, so a task re-yielding the same wait is not picked up again in the same pass.
        /// </summary>
        private class FrameQueue
        {
            public List<Chore> currentQueue = new List<Chore>();
            public List<Chore> nextQueue = new List<Chore>();

            public int queueCount
            {
                get { return currentQueue.Count + nextQueue.Count; }
            }

            public bool Remove(Chore chore)
            {
                // Stops at the first list that held the chore; List.Remove removes only its first
                // occurrence.
                return currentQueue.Remove(chore) || nextQueue.Remove(chore);
            }

            public void Swap()
            {
                var temp = currentQueue;
                currentQueue = nextQueue;
                nextQueue = temp;
            }
        }

        public enum Phase
        {
            FixedUpdate,
            Update,
            OnDisplaying,
        }

        private FrameQueue fixedQueue = new FrameQueue();
        private FrameQueue updateQueue = new FrameQueue();
        private FrameQueue displayingQueue = new FrameQueue();
        private PriorityQueue<float, Chore> sleepQueue = new PriorityQueue<float, Chore>();
        /// <summary>
        /// Time waits started in the FixedUpdate phase, held here until the next Update's wake scan
        /// has finished.
        /// </summary>
        private List<Chore> findSleepChoreTemp = new List<Chore>();
        /// <summary>
        /// Waiters on ordinary signals, resumed inline by Trigger.
        /// </summary>
        private Dictionary<ChoreSignal, List<Chore>> signalChoreMap = new Dictionary<ChoreSignal, List<Chore>>();
        private object syncSignalChoreMapLock = new object();
        /// <summary>
        /// Waiters on IsGoodTill signals; every access to this map is made under
        /// syncSignalChoreMapLock.
        /// </summary>
        private Dictionary<ChoreSignal, List<Chore>> syncSignalChoreMap = new Dictionary<ChoreSignal, List<Chore>>();
        private List<Chore> syncSignaledChoreTemp = new List<Chore>();
        public Phase phase;

        private float _now;
        public float now
        {
            get { return _now; }
            private set { _now = value; }
        }

        /// <summary>
        /// Sums the sizes of all containers, so a task is counted once per entry it has.
        /// </summary>
        public int chorePoolCount
        {
            get
            {
                return
                    this.fixedQueue.queueCount +
                    this.updateQueue.queueCount +
                    this.displayingQueue.queueCount +
                    this.sleepQueue.Count +
                    this.findSleepChoreTemp.Count +
                    this.GetSignalMapChoreCount() +
                    this.GetSyncSignalMapChoreCount() +
                    this.syncSignaledChoreTemp.Count;
            }
        }

        public void Initialize()
        {
            this.now = TimeEx.now;
        }

        /// <summary>
        /// Runs only what the last EndFrame swapped in; the pass empties the list, so further
        /// FixedUpdate calls before the next EndFrame find nothing to run.
        /// </summary>
        public void FixedUpdate()
        {
            this.now = TimeEx.now;

            this.ExecuteQueue(this.fixedQueue.currentQueue);
        }

        public void PreUpdate()
        {
            this.phase = Phase.Update;
        }

        public void Update()
        {
            this.now = TimeEx.now;
            // Released tasks are appended to the current update queue before it runs, so they
            // resume in this Update.
            this.AwakeSynced();
            this.AwakeSleepings();

            this.ExecuteQueue(this.updateQueue.currentQueue);
        }

        /// <summary>
        /// Tasks that yielded this frame move into the current lists and run next frame; the
        /// displaying queue is swapped by OnDisplaying instead.
        /// </summary>
        public void EndFrame()
        {
            this.fixedQueue.Swap();
            this.updateQueue.Swap();
            this.phase = Phase.FixedUpdate;
        }

        /// <summary>
        /// While phase is OnDisplaying, re-yielding tasks go to the next list, and the swap then
        /// makes it current for the following display.
        /// </summary>
        public void OnDisplaying()
        {
            this.phase = Phase.OnDisplaying;
            this.now = TimeEx.now;

            this.ExecuteQueue(this.displayingQueue.currentQueue);
            this.displayingQueue.Swap();
            this.phase = Phase.FixedUpdate;
        }

        public void Register(Chore chore)
        {
            this.now = TimeEx.now;
            this.ExecuteChore(chore);
        }

        /// <summary>
        /// The signal lists are searched through chore.signal, so it must still be set when this is
        /// called.
        /// </summary>
        public bool Unregister(Chore chore)
        {
            return
                this.fixedQueue.Remove(chore) ||
                this.updateQueue.Remove(chore) ||
                this.displayingQueue.Remove(chore) ||
                this.findSleepChoreTemp.Remove(chore) ||
                this.sleepQueue.Remove(chore) ||
                this.RemoveFromSignalMap(chore) ||
                this.RemoveFromSyncSignalMap(chore);
        }

        /// <summary>
        /// Ordinary signals resume their waiters right here on the caller's path; IsGoodTill
        /// signals only release them for the next Update.
        /// </summary>
        public void Trigger(ChoreSignal signal)
        {
            if(signal.IsGoodTill == true)
            {
                this.TriggerSync(signal);
                return;
            }

            var choreList = this.signalChoreMap.GetOrDefault(signal);
            if(choreList != null)
            {
                // The list is detached before the waiters run, so a waiter that waits on this same
                // signal again is filed in a new list, not in the one being iterated.
                this.signalChoreMap.Remove(signal);
                for(int i = 0; i < choreList.Count; ++i)
                {
                    this.ExecuteChore(choreList[i]);
                }
                choreList.Clear();
                GameSystem.ChoreListPool.Desapwn(choreList);
            }
        }

        /// <summary>
        /// Each slot is nulled before stepping, so a FrameQueue.Remove for that chore made while it
        /// runs cannot match the slot already taken. Count is re-read on each iteration, so a task
        /// appended to this list during the pass also runs before the list is cleared.
        /// </summary>
        void ExecuteQueue(List<Chore> queue)
        {
            for(int i = 0; i < queue.Count; ++i)
            {
                var chore = queue[i];
                queue[i] = null;
                this.ExecuteChore(chore);
            }
            queue.Clear();
        }

        void ExecuteChore(Chore chore)
        {
            Chore.YieldType yieldType = Chore.YieldType.Done;
            try
            {
                yieldType = chore.StepExecute();
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogError("ChoreScheduler.ExecuteChore(): Exception Thrown: " + chore.funcName);
                UnityEngine.Debug.LogException(e);
            }
            // After an exception yieldType stays Done, so the task is logged and not re-filed
            // anywhere.
            switch (yieldType)
            {
                case Chore.YieldType.Done:
                    break;
                case Chore.YieldType.FixedUpdate:
                    this.fixedQueue.nextQueue.Add(chore);
                    break;
                case Chore.YieldType.Update:
                    this.updateQueue.nextQueue.Add(chore);
                    break;
                case Chore.YieldType.OnDisplaying:
                    // Outside the OnDisplaying phase the task joins the current list and runs in
                    // this frame's OnDisplaying; during that phase it waits for the next one.
                    if(this.phase == Phase.OnDisplaying)
                    {
                        this.displayingQueue.nextQueue.Add(chore);
                    }
                    else
                    {
                        this.displayingQueue.currentQueue.Add(chore);
                    }
                    break;
                case Chore.YieldType.Time:
                    // AwakeSleepings adds parked tasks to sleepQueue only after its wake scan, so
                    // a wait begun in this phase is first checked in the following Update.
                    if(this.phase == Phase.FixedUpdate)
                    {
                        this.findSleepChoreTemp.Add(chore);
                    }
                    else
                    {
                        this.sleepQueue.Enqueue(chore.awakeTime, chore);
                    }
                    break;
                case Chore.YieldType.Event:
                    if(chore.signal.IsGoodTill == true)
                    {
                        this.WaitSignalSync(chore);
                    }
                    else
                    {
                        this.WaitSignal(chore);
                    }
                    break;
                default:
                    UnityEngine.Debug.LogError("ChoreScheduler.ExecuteChore(): Invalid YieldType: " + yieldType);
                    break;
            }
        }

        void AwakeSynced()
        {
            lock(this.syncSignalChoreMapLock)
            {
                // 一旦何かしらのコルーチンがSignaledしたコルーチンを起動する実行順の都合上、Update相当のキューに入れないとダメなぽ！
                this.updateQueue.currentQueue.AddRange(this.syncSignaledChoreTemp);
                this.syncSignaledChoreTemp.Clear();
            }
        }

        void AwakeSleepings()
        {
            var now = this.now;

            while(this.sleepQueue.Count > 0)
            {
                // The scan stops at the first head that is not yet due. Example: with now 5.0 and
                // heads at awakeTime 4.8, 5.0 and then 5.2, the first two move to the update queue
                // and 5.2 stays.
                var chore = this.sleepQueue.PeekValue();

                if(now >= chore.awakeTime)
                {
                    this.updateQueue.currentQueue.Add(chore);
                    this.sleepQueue.Dequeue();
                }
                else
                {
                    break;
                }
            }

            for(int i = 0; i < this.findSleepChoreTemp.Count; ++i)
            {
                var chore = this.findSleepChoreTemp[i];
                this.sleepQueue.Enqueue(chore.awakeTime, chore);
            }
            this.findSleepChoreTemp.Clear();
        }

        int GetSignalMapChoreCount()
        {
            return this.signalChoreMap.Sum((elem) => elem.Value.Count);
        }

        int GetSyncSignalMapChoreCount()
        {
            lock(this.syncSignalChoreMapLock)
            {
                return this.syncSignalChoreMap.Sum((elem) => elem.Value.Count);
            }
        }

        void WaitSignal(Chore chore)
        {
            // Each signal gets one pooled list, created for its first waiter and returned to the
            // pool by Trigger.
            var choreList = this.signalChoreMap.GetOrDefault(chore.signal);
            if(choreList == null)
            {
                choreList = GameSystem.ChoreListPool.Spawn<List<Chore>>();
                this.signalChoreMap.Add(chore.signal, choreList);
            }
            choreList.Add(chore);
        }

        void WaitSignalSync(Chore chore)
        {
            lock(this.syncSignalChoreMapLock)
            {
                // 待ってる間にトリガーしてたらすりぬける
                if(chore.signal.IsDone == true)
                {
                    // It then resumes in the next Update through AwakeSynced.
                    this.syncSignaledChoreTemp.Add(chore);
                }
                else
                {
                    var currentSyncSignalChoreMap = this.syncSignalChoreMap;
                    var choreList = currentSyncSignalChoreMap.GetOrDefault(chore.signal);
                    if(choreList == null)
                    {
                        // This map draws from PooledChoreListInstance, not ChoreListPool, and
                        // TriggerSync returns the list there.
                        choreList = GameSystem.PooledChoreListInstance.Spawn<List<Chore>>();
                        currentSyncSignalChoreMap.Add(chore.signal, choreList);
                    }
                    choreList.Add(chore);
                }
            }
        }

        bool RemoveFromSignalMap(Chore chore)
        {
            if(chore.signal != null)
            {
                var choreList = this.signalChoreMap.GetOrDefault(chore.signal);
                if(choreList != null)
                {
                    return choreList.Remove(chore);
                }
            }
            return false;
        }

        bool RemoveFromSyncSignalMap(Chore chore)
        {
            lock(this.syncSignalChoreMapLock)
            {
                if(chore.signal != null)
                {
                    var currentSyncSignalChoreMap = this.syncSignalChoreMap;
                    var choreList = currentSyncSignalChoreMap.GetOrDefault(chore.signal);
                    if(choreList != null)
                    {
                        return choreList.Remove(chore);
                    }
                }
                // Reached when no waiting list exists for the signal; a task whose signal already
                // fired is held in syncSignaledChoreTemp instead.
                return this.syncSignaledChoreTemp.Remove(chore);
            }
        }

        /// <summary>
        /// Waiters are moved to syncSignaledChoreTemp under the lock rather than run, and
        /// AwakeSynced starts them in the next Update.
        /// </summary>
        void TriggerSync(ChoreSignal signal)
        {
            lock(this.syncSignalChoreMapLock)
            {
                var currentSyncSignalChoreMap = this.syncSignalChoreMap;
                var choreList = currentSyncSignalChoreMap.GetOrDefault(signal);
                if(choreList != null)
                {
                    this.syncSignalChoreMap.Remove(signal);
                    this.syncSignaledChoreTemp.AddRange(choreList);
                    choreList.Clear();
                    GameSystem.PooledChoreListInstance.Desapwn(choreList);
                }
            }
        }
    }
}
