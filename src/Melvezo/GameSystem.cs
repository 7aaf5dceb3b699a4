/*
 * Provides the waitable objects that chore coroutines yield, and the static hub they report to.
 * WaitFor's factories build ChoreSignal subclasses that hook into the GameSystem dispatcher, a
 * request reply, a UITweener finish event or an async callback as soon as they are constructed.
 * When the awaited event arrives, the subclass stores the payload, drops any other hooks it still
 * holds and calls Trigger, which marks it done and hands it to GameSystem.Scheduler. Cancel takes
 * the same path but also sets IsCancelled, and each override first removes its own hooks.
 * WaitForEnumerator, WaitForTime and WaitForMessage are plain IEnumerators that stay pending while
 * MoveNext returns true. GameSystem builds the dispatcher, scheduler, queues and module manager in
 * Initialize, which must run before any signal is built, and its Update delivers queued messages
 * before it updates chores and modules.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;





namespace Melvezo {
/// <summary>
/// 작업 아이템 사용자 인터페이스
/// </summary>
public class WaitFor {
    //-------------------------------------------------------------------------
    public static object    AwakeFrame                  = new object();
    /// <summary>
    /// AwakeFrame and LateUpdateFrame are two separate object instances, so only reference identity
    /// tells them apart. IdleFrame is null, the same value a coroutine yields with a bare yield
    /// return null.
    /// </summary>
    public static object    IdleFrame                   = null;
    public static object    LateUpdateFrame             = new object();

    //-------------------------------------------------------------------------
    /// <summary>
    /// n초 후에 Resume()
    /// </summary>
    public static object Seconds(float seconds) {
        // Every call writes into the single shared box in WaitForInternal.time and returns that
        // same instance, so nothing is allocated. For example, Seconds(1.5f) leaves Value at 1.5
        // until the next call overwrites it.
        WaitForInternal.time.Value = seconds;
        return WaitForInternal.time;
    }

    //-------------------------------------------------------------------------
    /// <summary>
    /// 특정 작업의 종료 신호를 기다림
    /// </summary>
    public static ChoreSignalMessage<T> Message<T>(object name = null) {
        // Constructing the signal registers its handler at once, so the wait starts here rather
        // than at the yield. A message dispatched between this call and the yield still completes
        // it.
        return new ChoreSignalMessage<T>(name);
    }
    /// <summary>
    /// The priority overloads only change how the priority is passed; the signal casts it to int
    /// and back, so both reach the same registration.
    /// </summary>
    public static ChoreSignalMessage<T> Message<T>(  object name
        , HandlerPriority priority)
    {
        return new ChoreSignalMessage<T>(name, priority);
    }
    public static ChoreSignalMessage<T> Message<T>( object name
        , int priority)
    {
        return new ChoreSignalMessage<T>(name, priority);
    }

    //-------------------------------------------------------------------------
    public static ChoreSignalMessages<T1,T2> Messages<T1,T2>()
    {
        return new ChoreSignalMessages<T1,T2>();
    }
    /// <summary>
    /// name1 pairs with T1 and name2 with T2, and the parameterless overload passes null for both.
    /// The first of the two messages to arrive ends the wait.
    /// </summary>
    public static ChoreSignalMessages<T1,T2> Messages<T1,T2>( object name1, object name2 )
    {
        return new ChoreSignalMessages<T1,T2>( name1, name2);
    }

    public static ChoreSignalMessages<T1,T2,T3> Messages<T1,T2,T3>()
    {
        return new ChoreSignalMessages<T1,T2,T3>();
    }
    public static ChoreSignalMessages<T1,T2,T3> Messages<T1,T2,T3>( object name1, object name2, object name3 )
    {
        return new ChoreSignalMessages<T1,T2,T3>( name1, name2, name3 );
    }

    /// <summary>
    /// Returns an empty listener-style signal; nothing is registered until Kind&lt;T&gt;() or
    /// Expire() adds an entry to it.
    /// </summary>
    public static ChoreSignalMessages Messages() {
        return new ChoreSignalMessages();
    }

    //-------------------------------------------------------------------------
    /// <summary>
    /// 특정 리퀘스트의 응답을 기다림
    /// </summary>
    public static ChoreSignalReply<T> Reply<T>(T reqMsg) where T : RequestBase {
        // The signal's constructor sends the request, so this call already issues it before the
        // coroutine yields.
        return new ChoreSignalReply<T>(reqMsg);
    }

    //-------------------------------------------------------------------------
    /// <summary>
    /// 비동기 작업을 기다림
    /// </summary>
	public static WaitForAsyncOperation Async(UnityEngine.AsyncOperation asyncOperation)	{
		return new WaitForAsyncOperation (asyncOperation);
	}

	//-------------------------------------------------------------------------
	/// <summary>
	/// 에니메이션을 기다림
	/// </summary>
	public static ChoreSignalTweening Tweenning(UITweener tween)	{
		// The finish callback is attached when the signal is built, so the tween passed in should
		// be the one just started.
		return new ChoreSignalTweening (tween);
	}


    //-------------------------------------------------------------------------
    /// <summary>
    /// 비동기 콜백 작업을 기다림
    /// </summary>
    public static ChoreSignalAsyncCallback AsyncCallback() {
        // Pass the result where an AsyncCallback is expected; the implicit conversion supplies the
        // callback that completes it.
        return new ChoreSignalAsyncCallback();
    }
}

//-----------------------------------------------------------------------------
public class WaitForInternal {
    /// <summary>
    /// One box shared by every Seconds() call; it holds the duration from the most recent call.
    /// </summary>
    public static Boxing<float> time = new Boxing<float>();
}

//-----------------------------------------------------------------------------
/// <summary>
/// 작업 대기 도우미 클래스
/// </summary>
public abstract class ChoreSignal {

    /// <summary>
    /// IsDone and IsCancelled can only be set inside ChoreSignal, through Trigger and Cancel.
    /// IsGoodTill can be set by subclasses, and in this code only ChoreSignalAsyncCallback turns it
    /// on.
    /// </summary>
    public bool                 IsDone { get { return m_isDone; } private set { m_isDone = value; } }                  // done
    public bool                 IsCancelled { get { return m_isCancelled; } private set { m_isCancelled = value; } }   // cancelled
    public bool                 IsGoodTill { get { return m_isGoodTill; } protected set { m_isGoodTill = value; } }    // goodtill

    private bool                m_isDone;
    private bool                m_isCancelled;
    private bool                m_isGoodTill;



    //-------------------------------------------------------------------------
    /// <summary>
    /// 작업 취소
    /// </summary>
    public virtual void Cancel() {
        // Both flags are set before the scheduler is told, so it already sees IsCancelled true.
        // Overrides remove their own hooks first and then call this.
        this.IsDone = true;
        this.IsCancelled = true;
        GameSystem.Scheduler.Trigger( this );
    }

    //-------------------------------------------------------------------------
    /// <summary>
    /// 작업 완료
    /// </summary>
    protected void Trigger() {
        // Marks completion without touching IsCancelled, so a finished wait reads IsDone true and
        // IsCancelled false. Each subclass reaches this from its handler or callback.
        this.IsDone = true;
        GameSystem.Scheduler.Trigger( this );
    }
}

//-----------------------------------------------------------------------------
/// <summary>
/// 작업 대기 도우미 클래스 정의 [특정 메시지]
/// </summary>
public class ChoreSignalMessage<T> : ChoreSignal {
    //--------------------------------------------------------------------------
    public T                    Message;

    /// <summary>
    /// name and priority are kept so that Cancel can unregister with the same values that were used
    /// to register.
    /// </summary>
    private object              name;
    private int                 priority;

    //--------------------------------------------------------------------------
    public ChoreSignalMessage() : this(null, HandlerPriority.Default) {
    }
    public ChoreSignalMessage(object name) : this(name, HandlerPriority.Default) {
    }
    public ChoreSignalMessage(object name, HandlerPriority priority) : this(name, (int)priority) {
    }
    public ChoreSignalMessage(object name, int priority) {
        this.name       = name;
        this.priority   = priority;
        // The handler is registered with the stored name and priority the moment the object is
        // created.
        GameSystem.s_instance.RegisterHandler<T>( this.Handler, this.name, (HandlerPriority)this.priority, DispatchDirection.Both, true );
    }

    //--------------------------------------------------------------------------
    public override void Cancel() {
        // The handler is removed before base.Cancel notifies the scheduler, so a message arriving
        // after cancellation cannot reach Trigger.
        GameSystem.s_instance.UnregisterHandler<T>( this.Handler, this.name, (HandlerPriority)this.priority );
        base.Cancel();
    }

    //--------------------------------------------------------------------------
    private void Handler(T msg) {
        // Message is assigned before Trigger, so code that resumes after the yield already sees
        // it.
        this.Message = msg;
        Trigger();
    }
}

//-----------------------------------------------------------------------------
/// <summary>
/// 작업 대기 도우미 클래스 정의 [타입 1, 2 중 하나]
/// </summary>
public class ChoreSignalMessages<T1, T2> : ChoreSignal {
    //--------------------------------------------------------------------------
    public T1                   Message1;
    /// <summary>
    /// Only the field for the type that arrived is filled; the other keeps its default value, which
    /// is null for reference types. That is how the caller tells which message came.
    /// </summary>
    public T2                   Message2;

    private object              name1;
    private object              name2;

    //--------------------------------------------------------------------------
    public ChoreSignalMessages() : this(null, null) {
    }
    public ChoreSignalMessages(object name1, object name2) {
        this.name1 = name1;
        this.name2 = name2;
        // Both handlers are registered at construction with the default priority, T1 under name1
        // and T2 under name2.
        GameSystem.s_instance.RegisterHandler<T1>( this.Handler1, this.name1, HandlerPriority.Default, DispatchDirection.Both, true );
        GameSystem.s_instance.RegisterHandler<T2>( this.Handler2, this.name2, HandlerPriority.Default, DispatchDirection.Both, true );
    }

    //--------------------------------------------------------------------------
    public override void Cancel() {
        // Both handlers are removed before the scheduler is notified of the cancellation.
        GameSystem.s_instance.UnregisterHandler<T1>( this.Handler1, this.name1 );
        GameSystem.s_instance.UnregisterHandler<T2>( this.Handler2, this.name2 );
        base.Cancel();
    }

    //--------------------------------------------------------------------------
    private void Handler1(T1 msg1) {
        // The first arrival removes the other type's handler, so a later T2 message cannot trigger
        // this signal again. Example: if T1 arrives first, Message1 is set and Message2 stays at
        // its default.
        GameSystem.s_instance.UnregisterHandler<T2>( this.Handler2, this.name2 );
        this.Message1 = msg1;
        Trigger();
    }

    //--------------------------------------------------------------------------
    private void Handler2(T2 msg2) {
        // Mirrors Handler1: removes the T1 handler, then stores the message and triggers.
        GameSystem.s_instance.UnregisterHandler<T1>( this.Handler1, this.name1 );
        this.Message2 = msg2;
        Trigger();
    }
}

//-----------------------------------------------------------------------------
/// <summary>
/// 작업 대기 도우미 클래스 정의 [타입 1, 2, 3 중 하나]
/// </summary>
public class ChoreSignalMessages<T1, T2, T3> : ChoreSignal {
    //--------------------------------------------------------------------------
    public T1                   Message1;
    /// <summary>
    /// As in the two-type form, only the field for the type that arrived is set.
    /// </summary>
    public T2                   Message2;
    public T3                   Message3;

    private object              name1;
    private object              name2;
    private object              name3;

    //--------------------------------------------------------------------------
    public ChoreSignalMessages() : this(null, null, null) {
    }
    public ChoreSignalMessages(object name1, object name2, object name3) {
        this.name1 = name1;
        this.name2 = name2;
        this.name3 = name3;
        // All three handlers are registered at construction with the default priority, each under
        // its own name.
        GameSystem.s_instance.RegisterHandler<T1>( this.Handler1, this.name1, HandlerPriority.Default, DispatchDirection.Both, true );
        GameSystem.s_instance.RegisterHandler<T2>( this.Handler2, this.name2, HandlerPriority.Default, DispatchDirection.Both, true );
        GameSystem.s_instance.RegisterHandler<T3>( this.Handler3, this.name3, HandlerPriority.Default, DispatchDirection.Both, true );
    }

    //--------------------------------------------------------------------------
    public override void Cancel() {
        // All three registrations are removed before base.Cancel notifies the scheduler.
        GameSystem.s_instance.UnregisterHandler<T1>( this.Handler1, this.name1 );
        GameSystem.s_instance.UnregisterHandler<T2>( this.Handler2, this.name2 );
        GameSystem.s_instance.UnregisterHandler<T3>( this.Handler3, this.name3 );
        base.Cancel();
    }

    //--------------------------------------------------------------------------
    private void Handler1(T1 msg1) {
        // Whichever handler runs first removes the other two before it stores its message and
        // triggers. Handler2 and Handler3 follow the same pattern.
        GameSystem.s_instance.UnregisterHandler<T2>( this.Handler2, this.name2 );
        GameSystem.s_instance.UnregisterHandler<T3>( this.Handler3, this.name3 );
        this.Message1 = msg1;
        Trigger();
    }

    //--------------------------------------------------------------------------
    private void Handler2(T2 msg2) {
        GameSystem.s_instance.UnregisterHandler<T1>( this.Handler1, this.name1 );
        GameSystem.s_instance.UnregisterHandler<T3>( this.Handler3, this.name3 );
        this.Message2 = msg2;
        Trigger();
    }

    //--------------------------------------------------------------------------
    private void Handler3(T3 msg3) {
        GameSystem.s_instance.UnregisterHandler<T1>( this.Handler1, this.name1 );
        GameSystem.s_instance.UnregisterHandler<T2>( this.Handler2, this.name2 );
        this.Message3 = msg3;
        Trigger();
    }
}

//-----------------------------------------------------------------------------
/// <summary>
/// 작업 대기 도우미 클래스 정의 [종류는 예측 불허, 리스너 패턴]
/// </summary>
public class ChoreSignalMessages : ChoreSignal {
    //--------------------------------------------------------------------------
    private struct Entry {
        /// <summary>
        /// Each Entry records what Kind passed to Register, so UnregisterAll can call Unregister
        /// with the matching type, name and priority.
        /// </summary>
        public System.Type      type;
        public object           name;
        public int              priority;
    }


    //--------------------------------------------------------------------------
    public class Expired : MessageBase {
    }


    //--------------------------------------------------------------------------
    public MessageBase          Message;
    /// <summary>
    /// True only when Message is an Expired; any other message, or no message yet, gives false.
    /// </summary>
    public bool                 IsExpired { get { return this.Message as Expired != null; } }

    //--------------------------------------------------------------------------
    private List<Entry>         entries = new List<Entry>();

    //--------------------------------------------------------------------------
    public ChoreSignalMessages() {
    }

    //--------------------------------------------------------------------------
    /// <summary>
    /// 메시지 대기 상태에 등록합니다.
    /// </summary>
    public void Kind<T>(object name = null, HandlerPriority priority = HandlerPriority.Default) {        // 리스너 스타일 인터페이스
        this.Kind<T>(name, (int)priority);
    }

    //--------------------------------------------------------------------------
    /// <summary>
    /// 메시지 대기 상태에 등록합니다.
    /// </summary>
    public void Kind<T>(object name, int priority) {        // 리스너 스타일 인터페이스
        // Every Kind call adds one Entry and registers the shared Handler for typeof(T) as
        // ChoreScheme.Multiple. One signal can therefore listen for several types, and the first
        // arrival ends the wait.
        Entry entry = new Entry();
        entry.type      = typeof(T);
        entry.name      = name;
        entry.priority  = priority;
        this.entries.Add( entry );
        // A fresh delegate is built here and again in UnregisterAll. In .NET, delegates made from
        // the same instance method and target compare equal.
        GameSystem.s_instance.Register( entry.type, new Action<MessageBase>( this.Handler ), name, priority, ChoreScheme.Multiple, DispatchDirection.Both, true );
    }

    //--------------------------------------------------------------------------
    /// <summary>
    /// timeout 초 후에 Expired 메시지를 보내 대기를 끝냄
    /// </summary>
    public void Expire(float timeout) {
        // Looks for an existing Expired entry; if one is found, a second Expire() call logs an
        // error and returns without adding another timer.
        for( int i = 0; i < this.entries.Count; ++i ) {
            if (this.entries[i].type == typeof(Expired)) {
                UnityEngine.Debug.LogError("ChoreSignalMessages.Expire(): DO NOT Call Expire() twice");
                return;
            }
        }
        // The signal itself serves as the Expired registration name and as the filter of the
        // reserved message. For example, with Message01 and Message02 kinds, Expire(2.0f) ends the
        // wait with an Expired after 2 seconds if neither message arrives first.
        this.Kind<Expired>(this, HandlerPriority.Default);
        GameSystem.ReserveDispatch( timeout, new Expired(), this );
    }

    //--------------------------------------------------------------------------
    public override void Cancel() {
        // No entry type is null, so passing null matches nothing and every registration is
        // removed, including a pending Expired one.
        this.UnregisterAll(null);
        base.Cancel();
    }

    //--------------------------------------------------------------------------
    private void Handler(MessageBase msg) {
        // Every entry except those of the arrived type is unregistered, then the message is stored
        // and Trigger is called. Example: with entries Message01, Message02 and Expired, a
        // Message02 arrival unregisters Message01 and Expired, skips Message02, and leaves the
        // Message02 in Message.
        this.UnregisterAll( msg.GetType() );
        this.Message = msg;
        Trigger();
    }

    //--------------------------------------------------------------------------
    private void UnregisterAll(Type msgType) {
        // Entries whose type equals msgType are skipped. A failed Unregister is logged and the
        // loop continues. The list is cleared at the end in every case, so a later call has
        // nothing left to remove.
        for( int i = 0; i < this.entries.Count; ++i ) {
            Entry entry = this.entries[i];
            if( entry.type == msgType ) {
                continue;
            }

            bool isok = GameSystem.s_instance.Unregister( entry.type, new Action<MessageBase>( this.Handler ), entry.name, entry.priority, ChoreScheme.Multiple );
            if( isok == false ) {
                UnityEngine.Debug.LogError( "ChoreSignalMessages.UnregisterAll(): Fail to unregister: " + entry.type.Name );
            }
        }
        this.entries.Clear();
    }
}

//-----------------------------------------------------------------------------
/// <summary>
/// 작업 대기 도우미 클래스 정의
/// </summary>
public class ChoreSignalReply<T> : ChoreSignal where T : RequestBase {
    //--------------------------------------------------------------------------
    private T                   req;

    //--------------------------------------------------------------------------
    public ChoreSignalReply(T reqMsg) {
        // The request is kept so that Cancel can remove the reply handler for this same request.
        this.req  = reqMsg;
        GameSystem.Request( this.req, this.ReplyHandler );
    }

    //--------------------------------------------------------------------------
    public override void Cancel() {
        GameSystem.s_instance.CancelReplyHandler( this.req, this.ReplyHandler );
        base.Cancel();
    }

    //--------------------------------------------------------------------------
    private void ReplyHandler(T args) {
        // The reply argument is not stored; this signal reports only completion.
        Trigger();
    }
}



//-----------------------------------------------------------------------------
/// <summary>
/// 작업 대기 도우미 클래스 정의 [ 트위닝 ]
/// </summary>

public class ChoreSignalTweening : ChoreSignal {
	//--------------------------------------------------------------------------
	private UITweener           tween;

	//--------------------------------------------------------------------------
	public ChoreSignalTweening(UITweener tw) {
		this.tween  = tw;
		// EventDelegate.Add with true attaches Trigger as a one-shot delegate on onFinished, so it
		// runs once when the tween ends.
		EventDelegate.Add( this.tween.onFinished, Trigger, true );
	}

	//--------------------------------------------------------------------------
	public override void Cancel() {
		// Removes Trigger, so a tween that finishes after cancellation no longer completes this
		// signal.
		EventDelegate.Remove( this.tween.onFinished, Trigger );
		base.Cancel ();
	}
}

//-----------------------------------------------------------------------------
/// <summary>
/// 작업 대기 도우미 클래스 정의 [ 비동기 콜백 ]
/// </summary>

public class ChoreSignalAsyncCallback : ChoreSignal {
    //--------------------------------------------------------------------------
    public IAsyncResult         IAsyncResult   { get { return this.m_result; } private set { this.m_result = value; } }

    private IAsyncResult        m_result;

    //--------------------------------------------------------------------------
    public ChoreSignalAsyncCallback() {
        // The only signal here that sets IsGoodTill.
        this.IsGoodTill = true;
    }

    //--------------------------------------------------------------------------
    private void Callback(System.IAsyncResult result) {
        // The IAsyncResult is stored before Trigger, so it is readable once the wait is over.
        this.IAsyncResult   = result;
        Trigger();
    }

    //--------------------------------------------------------------------------
    public static implicit operator AsyncCallback(ChoreSignalAsyncCallback chore ) {
        // Returns a delegate bound to this instance's Callback, so passing the signal where an
        // AsyncCallback is expected completes this same signal.
        return chore.Callback;
    }
}

//-----------------------------------------------------------------------------
/// <summary>
/// 사용자 정의 기다리기 객체의 기반 클래스. IEnumerator 를 구현합니다.
/// </summary>
public class WaitForEnumerator : System.Collections.IEnumerator {
    //--------------------------------------------------------------------------
    protected bool              isMsgReceived;

    //--------------------------------------------------------------------------
    public bool MoveNext() {
        // Returns true while no message has arrived, so a coroutine yielding this object keeps
        // waiting until a subclass sets isMsgReceived.
        return !this.isMsgReceived;
    }

    //--------------------------------------------------------------------------
    public void Reset() {
    }

    //--------------------------------------------------------------------------
    public object Current {
        // Always null; the waiter yields no value of its own.
        get { return null; }
    }
}

//-----------------------------------------------------------------------------
/// <summary>
/// 작업 대기 도우미 클래스 정의 [시간]
/// </summary>
public class WaitForTime : System.Collections.IEnumerator {
    /// <summary>
    /// Holds an absolute deadline, not a duration. For example, 1.5 seconds requested at a clock
    /// reading of 10.0 stores 11.5.
    /// </summary>
    private float   expiredTime;

    public WaitForTime( float seconds ) {
        // The deadline comes from TimeEx.currentTime but MoveNext compares against
        // realtimeSinceStartup, so both must use the same time base for the delay to be exact.
        this.expiredTime = TimeEx.currentTime + seconds;
    }

    /// <summary>
    /// True until realtimeSinceStartup reaches expiredTime. With the 11.5 deadline, it returns true
    /// at 11.4 and false at 11.5.
    /// </summary>
    public bool MoveNext() {
        return UnityEngine.Time.realtimeSinceStartup < this.expiredTime;
    }

    public void Reset() {
    }

    public object Current {
        get { return null; }
    }
}

//-----------------------------------------------------------------------------
/// <summary>
/// 작업 대기 도우미 클래스 정의 [메시지]
/// </summary>
public class WaitForMessage<T> : WaitForEnumerator {
    /// <summary>
    /// Stays at its default until the message arrives.
    /// </summary>
    public T                    Msg;

    /// <summary>
    /// Every constructor chains to the (name, int) form, with a null name and the default priority
    /// where they are left out.
    /// </summary>
    public WaitForMessage() : this(null, HandlerPriority.Default) {
    }
    public WaitForMessage(object name) : this(name, HandlerPriority.Default) {
    }
    public WaitForMessage(object name, HandlerPriority priority) : this(name, (int)priority) {
    }
    public WaitForMessage(object name, int priority) {
        // This handler is registered once, so it is removed when the message arrives.
        GameSystem.s_instance.Register(typeof(T), new Action<T>( this.Handler ), name, priority, ChoreScheme.Multiple, DispatchDirection.Both, true );
    }

    /// <summary>
    /// Msg is assigned before the flag, so by the time MoveNext returns false the message is
    /// already in place.
    /// </summary>
    private void Handler(T msg) {
        this.Msg = msg;
        this.isMsgReceived = true;
    }
}



}

namespace Melvezo {
//-----------------------------------------------------------------------------
/// <summary>
/// The framework's hub: the module registry, the message dispatcher with its delayed and
/// cross-thread queues, the chore scheduler and the configuration. InitialExecution drives its
/// frame phases.
/// </summary>
public static class GameSystem {
    /// <summary>
    /// s_instance is the Dispatcher that every ChoreSignal and WaitForMessage registers with. All
    /// these statics stay null until Initialize runs, so building a signal earlier throws a
    /// NullReferenceException.
    /// </summary>
    public static Dispatcher            s_instance;
    public static ChoreScheduler        Scheduler;
    public static Config                Config;
    public static SyncMessageQueue      MessageQueue;
    public static MessageSerializer     Serializer;
    public static Pool                  ChoreListPool;
    public static SyncPool              PooledChoreListInstance;

    /// <summary>
    /// These hold the host that supplies coroutine processors, the registered modules and the
    /// delayed-message queue.
    /// </summary>
    static InitialExecution             s_execution;
    static ModuleManager                s_modules;
    static DelayedMessageQueue          s_delayed;

    //-------------------------------------------------------------------------
    public static void Initialize(InitialExecution execution) {
        // Every static gets a fresh instance, so calling Initialize again drops the handlers,
        // modules and queued messages held by the old objects.
        s_execution             = execution;
        s_instance              = new Dispatcher();
        Scheduler               = new ChoreScheduler();
        Config                  = new Config();
        MessageQueue            = new SyncMessageQueue();
        Serializer              = new MessageSerializer();
        ChoreListPool           = new Pool();
        PooledChoreListInstance = new SyncPool();
        s_modules               = new ModuleManager();
        s_delayed               = new DelayedMessageQueue();
        // Runs only after every other static has been assigned.
        Scheduler.Initialize();
    }

    /// <summary>
    /// Unregisters every module, latest first.
    /// </summary>
    public static void Cleanup() {
        // A null module manager means Initialize never ran, so there is nothing to clean up.
        if( s_modules == null ) {
            return;
        }
        // Walks updateList from the end and skips entries already marked removeCheck.
        for( int i = s_modules.updateList.Count - 1; i >= 0; --i ) {
            var info = s_modules.updateList[i];
            if( !info.removeCheck ) {
                UnregisterModule( info.module );
            }
        }
    }

    public static MonoBehaviour AllocateCoroutineProcessor() {
        // Delegates to the InitialExecution that was passed to Initialize.
        return s_execution.AllocateCoroutineProcessor();
    }

    //-------------------------------------------------------------------------
    // Modules
    //-------------------------------------------------------------------------
    /// <summary>
    /// Fills the module's [Injection] and [SceneInjection] fields, adds it to the update list,
    /// registers its [Handler] and [DevCommand] methods, then calls OnRegistered.
    /// </summary>
    public static void RegisterModule(IModule module, ModulePriority priority = ModulePriority.Default) {
        // Injection runs before the module is added and its handlers are registered, so its fields
        // are filled by the time OnRegistered runs. InjectModule receives the modules already in
        // updateList.
        SceneInjector.Inject( module );
        SceneInjector.InjectModule( module, s_modules.updateList );
        s_modules.Add( module, (int)priority );
        s_instance.RegisterMethods( module );
        DebugSystem.devCommandManager.RegisterMethods( module );
        module.OnRegistered();
    }

    public static void UnregisterModule(IModule module) {
        // OnUnregistering runs first, while the module's handlers and dev commands are still
        // registered; the module leaves the list last.
        module.OnUnregistering();
        s_instance.UnregisterMethods( module );
        DebugSystem.devCommandManager.UnregisterMethods( module );
        s_modules.Remove( module );
    }

    public static T FindModule<T>() where T : class, IModule {
        return s_modules.Find<T>();
    }

    /// <summary>
    /// A view's [Handler] methods receive only the messages sent with its model as filter.
    /// </summary>
    public static void RegisterObject(object view, object model) {
        s_instance.RegisterMethods( view, model );
    }

    public static void UnregisterObject(object view, object model) {
        s_instance.UnregisterMethods( view, model );
    }

    //-------------------------------------------------------------------------
    // Messages
    //-------------------------------------------------------------------------
    /// <summary>
    /// Sends the message now to the handlers of its type; those registered with this filter run
    /// before the unfiltered ones.
    /// </summary>
    public static bool Dispatch(MessageBase message, object filter = null, object sender = null) {
        // Returns the dispatcher's result unchanged; the generic overload below makes the same
        // call.
        return s_instance.Dispatch( message, filter, sender );
    }

    public static bool Dispatch<T>(T message, object filter = null, object sender = null) where T : MessageBase {
        return s_instance.Dispatch( message, filter, sender );
    }

    /// <summary>
    /// Sends the message once the given seconds of game time have passed.
    /// </summary>
    public static void ReserveDispatch(float delay, MessageBase message, object filter = null, object sender = null) {
        // The message is held in s_delayed and sent from Update by s_delayed.Dispatch once it is
        // due, never during this call.
        s_delayed.Enqueue( delay, message, filter, sender );
    }

    /// <summary>
    /// Safe from any thread: the message is sent on the main thread at the next Update.
    /// </summary>
    public static void ReserveSyncDispatch(MessageBase message, object filter = null, object sender = null) {
        // Delivered by MessageQueue.DispatchAll, which is the first step of Update.
        MessageQueue.Enqueue( message, filter, sender );
    }

    public static bool Request<T>(T request, Action<T> reply) where T : RequestBase {
        // The reply callback goes to the dispatcher together with the request; ChoreSignalReply
        // uses this overload.
        return s_instance.Request( request, reply );
    }

    public static bool Request<T>(T request, object requestObject) where T : RequestBase {
        // This form passes an object instead of a callback to receive the reply.
        return s_instance.Request( request, requestObject );
    }

    public static bool Reply<T>(T reply) where T : RequestBase {
        return s_instance.Reply( reply );
    }

    //-------------------------------------------------------------------------
    // Frame phases, called by InitialExecution and LastExecution
    //-------------------------------------------------------------------------
    public static void BeginFixedUpdate() {
        // As in Update, the scheduler runs before the modules in the fixed step.
        Scheduler.FixedUpdate();
        s_modules.FixedUpdate();
    }

    public static void EndFixedUpdate() {
    }

    public static void Update() {
        // Cross-thread messages go first, then due delayed messages. Any signal they trigger is
        // therefore already marked done before Scheduler.PreUpdate and Scheduler.Update run in the
        // same frame. Modules update last.
        MessageQueue.DispatchAll();
        s_delayed.Dispatch();
        Scheduler.PreUpdate();
        Scheduler.Update();
        s_modules.Update();
    }

    public static void LastUpdate() {
        s_modules.LastUpdate();
    }

    public static void LateUpdate() {
        s_modules.LateUpdate();
    }

    public static void EndFrame() {
        // EndFrame and OnDisplaying forward only to the scheduler; modules get no call in these
        // phases.
        Scheduler.EndFrame();
    }

    public static void OnDisplaying() {
        Scheduler.OnDisplaying();
    }
}
}
