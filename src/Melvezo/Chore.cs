/*
 * Wraps a coroutine factory as a task that GameSystem.Scheduler steps. Execute builds a new
 * enumerator, pushes it on an internal stack and registers the task, and registering runs its
 * first step at once. Each StepExecute advances the innermost enumerator until it yields a wait.
 * It then returns a YieldType naming the queue the scheduler should file the task in. Nested
 * enumerators run inline, and a yielded task becomes a child that is polled each Update. Cancel
 * removes the task from the scheduler and cancels its child too.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Melvezo
{
    public class Chore
    {
        /// <summary>
        /// StepExecute()後の戻り値。
        /// ChoreSchedulerのキューの振り分けに用いられる。
        /// </summary>
        public enum YieldType
        {
            /// <summary>
            /// 最後まで実行された。
            /// </summary>
            Done,
            /// <summary>
            /// 次のUpdateまで待機。
            /// </summary>
            Update,
            /// <summary>
            /// 次のFixedUpdateまで待機。
            /// </summary>
            FixedUpdate,
            /// <summary>
            /// 次のOnDisplayingまで待機。
            /// </summary>
            OnDisplaying,
            /// <summary>
            /// 指定した時間を待機。
            /// </summary>
            Time,
            /// <summary>
            /// イベントを待機。
            /// </summary>
            Event,
            /// <summary>
            /// 非同期処理を待機。
            /// </summary>
            AsyncResult,
        }

        public enum StateType
        {
            Ready,
            Executing,
            Done,
            Canceled,
        }
        public string funcName;
        private Func<IEnumerator> chore;
        /// <summary>
        /// Enumerators in nesting order: the root is first and the innermost is last, which is the
        /// one StepExecute advances.
        /// </summary>
        private List<IEnumerator> stack = new List<IEnumerator>();
        /// <summary>
        /// A task yielded by this one that has not finished; while it is executing, this task only
        /// re-queues for the next Update.
        /// </summary>
        private Chore childChore;
        private Chore.StateType _state = Chore.StateType.Ready;
        private bool _isMoveNext = false;
        /// <summary>
        /// Absolute wake time on the TimeEx.now clock, set when the task yields
        /// WaitForInternal.time.
        /// </summary>
        private float _awakeTime = 0.0f;
        /// <summary>
        /// The signal the task is waiting on; the scheduler reads it to pick a waiting list and to
        /// find the task again on Unregister.
        /// </summary>
        private ChoreSignal _signal = null;

        public Chore.StateType state
        {
            get { return _state; }
            private set { _state = value; }
        }
        public bool isExecuting
        {
            get { return state == Chore.StateType.Executing; }
        }
        public bool isDone
        {
            get { return state == Chore.StateType.Done; }
        }
        public bool isCanceled
        {
            get { return state == Chore.StateType.Canceled; }
        }
        public bool isMoveNext
        {
            get { return _isMoveNext; }
            private set { _isMoveNext = value; }
        }
        public float awakeTime
        {
            get { return _awakeTime; }
            private set { _awakeTime = value; }
        }
        public ChoreSignal signal
        {
            get { return _signal; }
            private set { _signal = value; }
        }

        public Chore(Func<IEnumerator> chore)
        {
            this.chore = chore;
        }

        public static Chore Create(Func<IEnumerator> chore)
        {
            return new Chore(chore);
        }

        public static Chore Create<T>(Func<T, IEnumerator> chore, T arg1)
        {
            return new Chore(() => chore(arg1));
        }

        public static Chore Create<T1, T2>(Func<T1, T2, IEnumerator> chore, T1 arg1, T2 arg2)
        {
            return new Chore(() => chore(arg1, arg2));
        }

        public static Chore Create<T1, T2, T3>(Func<T1, T2, T3, IEnumerator> chore, T1 arg1, T2 arg2, T3 arg3)
        {
            return new Chore(() => chore(arg1, arg2, arg3));
        }

        public static Chore Execute(Func<IEnumerator> chore)
        {
            var c = Create(chore);
            c.Execute();
            return c;
        }

        public static Chore Execute<T>(Func<T, IEnumerator> chore, T arg1)
        {
            var c = Create(chore, arg1);
            c.Execute();
            return c;
        }

        public static Chore Execute<T1, T2>(Func<T1, T2, IEnumerator> chore, T1 arg1, T2 arg2)
        {
            var c = Create(chore, arg1, arg2);
            c.Execute();
            return c;
        }

        public static Chore Execute<T1, T2, T3>(Func<T1, T2, T3, IEnumerator> chore, T1 arg1, T2 arg2, T3 arg3)
        {
            var c = Create(chore, arg1, arg2, arg3);
            c.Execute();
            return c;
        }

        /// <summary>
        /// Refused while already executing or when there is no factory; from Ready, Done or
        /// Canceled it starts over with a new enumerator.
        /// </summary>
        public bool Execute()
        {
            if(this.isExecuting == true)
            {
                return false;
            }

            if(this.chore == null)
            {
                return false;
            }

            this.state = Chore.StateType.Executing;
            this.stack.Clear();

            var e = this.chore();
            this.stack.Add(e);
            this.funcName = e.GetType().FullName;

            // Cleared before Register, because Register runs the first step at once and
            // StepExecute reads both.
            this.childChore = null;
            this.signal = null;
            GameSystem.Scheduler.Register(this);
            return true;
        }

        public bool Cancel()
        {
            // A task cannot cancel itself while StepExecute is running it; this is logged and
            // refused.
            if(this.isMoveNext)
            {
                UnityEngine.Debug.LogError("Chore.Cancel(): Self-Canceled: " + this.funcName);
                return false;
            }

            if(this.isExecuting == false)
            {
                return false;
            }

            if(this.childChore != null)
            {
                this.childChore.Cancel();
                this.childChore = null;
            }

            // Unregister runs before signal is cleared because the scheduler finds the task in its
            // signal waiting lists through chore.signal.
            GameSystem.Scheduler.Unregister(this);
            this.signal = null;
            this.stack.Clear();
            this.state = Chore.StateType.Canceled;
            return true;
        }

        /// <summary>
        /// Cancel's result is ignored, so a task that is already Done or Canceled is also put back
        /// to Ready.
        /// </summary>
        public void Reset()
        {
            this.Cancel();
            this.state = StateType.Ready;
        }

        /// <summary>
        /// Ends a time wait early by setting awakeTime to 0, so the due check in
        /// ChoreScheduler.AwakeSleepings passes once the task is examined. The task stays in the
        /// sleep queue under the key it was enqueued with.
        /// </summary>
        public bool Awake()
        {
            if(this.isExecuting == false)
            {
                return false;
            }

            this.awakeTime = 0.0f;
            return true;
        }

        /// <summary>
        /// Runs the coroutine as far as it can without waiting: finished enumerators are popped and
        /// their parent resumes in the same call. It stops at the first yield that means waiting;
        /// an empty stack marks the task Done.
        /// </summary>
        internal YieldType StepExecute()
        {
            this.isMoveNext = true;

            while(this.stack.Count > 0)
            {
                // A signal left from the previous step must have fired before the task is stepped
                // again; otherwise the step is logged and refused, and the task is sent back to
                // wait on it.
                if(this.signal != null)
                {
                    if(this.signal.IsDone == false)
                    {
                        UnityEngine.Debug.LogError("Chore.StepExecute(): Executed while Signal is not triggered: " + this.signal.GetType().Name);
                        this.isMoveNext = false;
                        return YieldType.Event;
                    }
                    this.signal = null;
                }

                // A child that is still running makes the parent poll once per Update until the
                // child leaves the Executing state, whether Done or Canceled.
                if(this.childChore != null)
                {
                    if(this.childChore.isExecuting)
                    {
                        this.isMoveNext = false;
                        return Chore.YieldType.Update;
                    }
                    else
                    {
                        this.childChore = null;
                    }
                }

                var e = this.stack.LastElement();
                // A finished enumerator is popped and the loop resumes its parent in this same
                // step, without waiting a frame.
                if(e.MoveNext() == false)
                {
                    this.stack.RemoveLast();
                    continue;
                }

                var current = e.Current;

                var nestedCoroutine = current as IEnumerator;
                if(nestedCoroutine != null)
                {
                    this.stack.Add(nestedCoroutine);
                    continue;
                }

                // Matched by reference against the shared WaitForInternal.time, whose Value is the
                // wait length. Example: TimeEx.now 10.0 and Value 0.5 give awakeTime 10.5, and the
                // task wakes in the first Update where now is at least 10.5.
                if(current == WaitForInternal.time)
                {
                    this.awakeTime = TimeEx.now + WaitForInternal.time.Value;
                    this.isMoveNext = false;
                    return Chore.YieldType.Time;
                }

                this.signal = current as ChoreSignal;
                if(this.signal != null)
                {
                    if(this.signal.IsDone == false)
                    {
                        this.isMoveNext = false;
                        return Chore.YieldType.Event;
                    }
                    else
                    {
                        this.signal = null;
                        continue;
                    }
                }

                if(current == WaitFor.AwakeFrame)
                {
                    this.isMoveNext = false;
                    return YieldType.FixedUpdate;
                }

                if(current == WaitFor.LateUpdateFrame)
                {
                    this.isMoveNext = false;
                    return YieldType.OnDisplaying;
                }

                var chore = current as Chore;
                if(chore != null)
                {
                    // イベントを待たないなら無視
                    if(chore.isDone == true)
                    {
                        continue;
                    }

                    // 実行して、不要なら無視
                    chore.Execute();
                    // Execute runs the child's first step at once through the scheduler, so a
                    // short child can already be Done here. If the child is already executing,
                    // Execute returns false and the child is simply awaited.
                    if(chore.isDone == true)
                    {
                        continue;
                    }

                    // UpdateにChoreを依存
                    this.childChore = chore;
                    this.isMoveNext = false;
                    return YieldType.Update;
                }

                // Any other value, null included, waits one Update; a Unity yield instruction gets
                // the same treatment after the error is logged.
                if(current is UnityEngine.YieldInstruction)
                {
                    UnityEngine.Debug.LogError("Chore.StepExecute(): DO NOT Use Chore with UnityEngine.Coroutine/YieldInstruction together");
                }
                this.isMoveNext = false;
                return YieldType.Update;
            }

            this.state = StateType.Done;
            this.isMoveNext = false;
            return YieldType.Done;
        }

        /// <summary>
        /// Lets a subclass install its factory after the base constructor has run, since a
        /// constructor initializer cannot refer to an instance method.
        /// </summary>
        protected void SetFactory(Func<IEnumerator> chore)
        {
            this.chore = chore;
        }
    }
}
