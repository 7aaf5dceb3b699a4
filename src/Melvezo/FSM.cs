/*
 * Attribute-driven finite state machine whose handlers are grouped per state. FSMInput attributes
 * on the subclass subscribe DispatchOutterMessage with GameSystem for each listed message type.
 * FSMHandler attributes on methods register those methods into the Dispatcher of their state.
 * ConstructFSM must run before StartFSM, and EndFSM before DeconstructFSM; FSMModule keeps that
 * order in OnRegistered and OnUnregistering. A transition sends Leaving to the old state's
 * dispatcher, then Entered to the new one, while FSMModule sends Updating to the current state on
 * each Update while isOn is true.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace Melvezo
{
  [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
  public class FSMInputAttribute : Attribute
  {
    /// <summary>
    /// With no priority given, input subscriptions use priority 3000.
    /// </summary>
    public FSMInputAttribute(Type type)
      : this(type, null, 3000)
    { }

    public FSMInputAttribute(Type type, object filter)
      : this(type, filter, 3000)
    { }

    public FSMInputAttribute(Type type, HandlerPriority priority)
      : this(type, null, (int)priority)
    { }

    public FSMInputAttribute(Type type, int priority)
      : this(type, null, priority)
    { }

    public FSMInputAttribute(Type type, object filter, HandlerPriority priority)
      : this(type, filter, (int)priority)
    { }

    public FSMInputAttribute(Type type, object filter, int priority)
    {
      this.MessageType = type;
      this.Filter = filter;
      this.Priority = priority;
    }

    public Type MessageType { get; private set; }
    /// <summary>
    /// Only strict subclasses pass, so MessageBase itself or a null type is rejected, and the
    /// attribute is skipped with a logged error.
    /// </summary>
    public bool MessageType_IsValid { get { return MessageType != null && MessageType.IsSubclassOf(typeof(MessageBase)); } }

    public object Filter { get; private set; }
    public int Priority { get; private set; }
  }

  [AttributeUsage(AttributeTargets.Method)]
  public class FSMHandlerAttribute : Attribute
  {
    public FSMHandlerAttribute(object state)
      : this(state, null)
    { }

    public FSMHandlerAttribute(object state, object filter)
    {
      // A state that is not an Enum becomes null, which files the handler under State.Null, the
      // bucket used while no state is current.
      this.State = state as Enum;
      this.Filter = filter;
    }

    public Enum State { get; private set; }
    public object Filter { get; private set; }
  }



  public abstract class FSM
  {
    public abstract Enum initialState { get; }

    protected FSM()
    { }



    /// <summary>
    /// Maps each state to its Dispatcher; handlers declared without a state live under the private
    /// State.Null key.
    /// </summary>
    Dictionary<Enum, Dispatcher> dispatcherDictionary = new Dictionary<Enum, Dispatcher>();

    Enum currentState;
    /// <summary>
    /// Set for the duration of a start, end or switch so that nested transitions can be reported;
    /// the checks only log and never block.
    /// </summary>
    bool isLocked;
    
    public Enum state
    {
      get { return currentState; }
      protected set
      {
        SwitchTo(value);
      }
    }

    Enum previousState;

    public Enum prevState
    {
      get { return previousState; }
      protected set { previousState = value; }
    }

    /// <summary>
    /// Inputs are registered first, then per-state handlers, and DeconstructFSM undoes them in
    /// reverse order.
    /// </summary>
    public void ConstructFSM()
    {
      RegisterFSMInput();
      RegisterFSMHandler();
    }

    public void DeconstructFSM()
    {
      UnregisterFSMHandler();
      UnregisterFSMInput();
    }

    public void StartFSM()
    {
      if (isLocked)
      {
        Debug.LogError("FSM.StartFSM(): Something WRONG");
      }

      // Initialized is dispatched while currentState is still null, so only State.Null handlers
      // see it; Entered then goes to initialState's dispatcher.
      isLocked = true;
      Dispatch(new Initialized());
      currentState = initialState;
      Dispatch(new Entered());
      isLocked = false;
    }

    public void EndFSM()
    {
      if (isLocked)
      {
        Debug.LogError("FSM.EndFSM(): PROHIBITED while State Switching");
      }

      isLocked = true;
      // currentState is cleared before CleaningUp, so that message also reaches only State.Null
      // handlers.
      previousState = currentState;   //상태 이전
      currentState = null;
      Dispatch(new CleaningUp());
      isLocked = false;
    }

    public void PrepareState(Enum state)
    {
      // Dictionary.Add throws if the state was already prepared, including when RegisterFSMHandler
      // already created a dispatcher for it.
      dispatcherDictionary.Add(state, new Dispatcher());  //상태명 -> dispatcher 찾기
    }

    public void PrepareType<T>()
      where T : MessageBase
    {
      // Affects only states already in the dictionary, so states added later do not get the type
      // prepared.
      foreach (KeyValuePair<Enum, Dispatcher> kv in dispatcherDictionary)
      {
        Dispatcher dispatcher = kv.Value;
        dispatcher.PrepareType<T>();
      }
    }

    protected void Dispatch(MessageBase msg)
    {
      // A null current state falls back to State.Null, so stateless handlers receive messages sent
      // outside any state.
      Dispatcher dispatcher = dispatcherDictionary.GetOrDefault(currentState ?? State.Null);
      if (dispatcher != null)
      {
        dispatcher.Dispatch(msg);
      }
    }

    protected void SwitchTo(Enum nextState)
    {
      // A nested switch logs an error but still proceeds.
      if (isLocked) // 다른 상태 전이 도중 상태 전이 불가
      {
        Debug.LogError("FSM.SwitchTo(): PROHIBITED while State Switching");
      }

      // Returns before locking, so a null target leaves both states and the lock unchanged.
      if (nextState == null)
      {
        Debug.LogError("FSM.SwitchTo(): nextState == null");
        return;
      }

      isLocked = true;
      // Leaving must go out before currentState changes so that it reaches the old state's
      // handlers, and Entered after, so that it reaches the new state's.
      Dispatch(new Leaving());

      previousState = currentState;
      currentState = nextState;

      Dispatch(new Entered());
      isLocked = false;
    }

    /// <summary>
    /// Entry point for messages from GameSystem; forwards to the current state's dispatcher with
    /// the message's Subject and Property and returns false.
    /// </summary>
    bool DispatchOutterMessage(MessageBase msg)
    {
      Dispatcher dispatcher = dispatcherDictionary.GetOrDefault(currentState);
      if (dispatcher != null)
      {
        dispatcher.Dispatch(msg, msg.Subject, msg.Property);
      }

      return false;
    }


    void RegisterFSMInput()
    {
      FSM fsm = this;
      Type type = fsm.GetType();

      // Binds this instance's private DispatchOutterMessage by name as a Func<MessageBase, bool>.
      var fsmInputDelegate = Delegate.CreateDelegate(typeof(Func<MessageBase, bool>), this, "DispatchOutterMessage");//Func<Message, bool> == return type is boolean


      // inherit is false, so FSMInput attributes placed only on a base class are not picked up.
      FSMInputAttribute[] attrs = type.GetCustomAttributes(typeof(FSMInputAttribute), false) as FSMInputAttribute[];
      foreach (FSMInputAttribute attr in attrs)
      {
        if (attr.MessageType_IsValid == false)
        {
          Debug.LogError("FSM.RegisterFSMInput(): FSMInputAttribute.MessageType is invalid: " + type.Name);
          continue;
        }

        if (GameSystem.s_instance.Register(attr.MessageType, fsmInputDelegate, attr.Filter, attr.Priority) == false)
        {
          Debug.LogError("FSM.RegisterFSMInput(): Failed To Register: " + type.Name);
        }
      }
    }

    void UnregisterFSMInput()
    {
      FSM fsm = this;
      Type type = fsm.GetType();

      // A freshly created delegate with the same target and method compares equal to the one
      // registered earlier.
      var fsmInputDelegate = Delegate.CreateDelegate(typeof(Func<MessageBase, bool>), this, "DispatchOutterMessage");
      
      FSMInputAttribute[] attrs = type.GetCustomAttributes(typeof(FSMInputAttribute), false) as FSMInputAttribute[];
      foreach (FSMInputAttribute attr in attrs)
      {
        if (attr.MessageType_IsValid == false)
          continue;

        GameSystem.s_instance.Unregister(attr.MessageType, fsmInputDelegate, attr.Filter, attr.Priority);
      }
    }

    void RegisterFSMHandler()
    {
      FSM fsm = this;
      Type type = fsm.GetType();      
      // Private methods declared in a base class are not returned, so their FSMHandler attributes
      // are never seen.
      MethodInfo[] methodInfos = type.GetMethods(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);

      foreach (MethodInfo methodInfo in methodInfos)
      {
        FSMHandlerAttribute attribute = methodInfo.GetAttribute<FSMHandlerAttribute>();
        if (attribute == null)
          continue;

        ParameterInfo[] pInfos = methodInfo.GetParameters();
        if (pInfos.Length != 1)
        {
          Debug.LogError("FSM.RegisterFSMHandler(): Signature Invalid: " + type.Name + "." + methodInfo.Name);  //시그니쳐 잘못
          continue;
        }

        Type messageType = pInfos[0].ParameterType;
        
        // A null result means the method's return type or parameter could not bind to the Func or
        // Action shape.
        Delegate handler = CreateHandler(fsm, methodInfo, messageType);
        if (handler == null)
        {
          Debug.LogError("FSM.RegisterFSMHandler(): Signature Invalid: " + type.Name + "." + methodInfo.Name);  //시그니쳐 잘못
          continue;
        }

        // Dispatchers for unprepared states are created here on demand, keyed by State.Null when
        // the attribute gives no state.
        Dispatcher dispatcher = dispatcherDictionary.GetOrDefault(attribute.State ?? State.Null);
        if (dispatcher == null)
        {
          dispatcher = new Dispatcher();
          dispatcherDictionary.Add(attribute.State ?? State.Null, dispatcher);
        }

        // Every state handler uses the default priority; only FSM inputs carry an attribute
        // priority.
        if (dispatcher.Register(messageType, handler, attribute.Filter, HandlerPriority.Default) == false)
        {
          Debug.LogError("FSM.RegisterFSMHandler(): Register Fail: " + type.Name + "." + methodInfo.Name);  //등록 실패
          continue;
        }
      }

    }

    Delegate CreateHandler(object obj, MethodInfo memberAction, Type messageType)
    {
      Delegate result = null;
      // A bool return binds as Func<T, bool>, and anything else is tried as Action<T>, so a method
      // returning int fits neither and yields null.
      if (memberAction.ReturnType == typeof(bool))    //리턴값 있는 mothodinfo
      {
        Type handlerType = typeof(Func<,>).MakeGenericType(new Type[2] { messageType, memberAction.ReturnType });
        result = Delegate.CreateDelegate(handlerType, obj, memberAction, false);
      }
      else
      {
        Type handlerType = typeof(Action<>).MakeGenericType(new Type[1] { messageType });
        result = Delegate.CreateDelegate(handlerType, obj, memberAction, false);        //리턴값 없는 Action. throwOnBindFailure = false.
      }

      return result;
    }

    void UnregisterFSMHandler()
    {
      FSM fsm = this;
      Type type = fsm.GetType();
      MethodInfo[] methodInfos = type.GetMethods(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);

      foreach(MethodInfo methodInfo in methodInfos)
      {
        FSMHandlerAttribute attribute = methodInfo.GetAttribute<FSMHandlerAttribute>();
        if (attribute == null)
          continue;

        ParameterInfo[] pInfos = methodInfo.GetParameters();
        if (pInfos.Length != 1)
          continue;

        Type messageType = pInfos[0].ParameterType;

        Delegate handler = CreateHandler(fsm, methodInfo, messageType);
        if (handler == null)
          continue;

        // A state with no dispatcher could not have had this handler registered, so it is skipped.
        Dispatcher dispatcher = dispatcherDictionary.GetOrDefault(attribute.State ?? State.Null);
        if(dispatcher == null)
          continue;

        dispatcher.Unregister(messageType, handler, attribute.Filter, HandlerPriority.Default);
      }
    }


    
    /// <summary>
    /// Lifecycle messages sent by the FSM itself and by FSMModule: Initialized on start, Entered
    /// and Leaving around switches, Updating per frame, and CleaningUp on end.
    /// </summary>
    public class Initialized : MessageBase { }
    public class Entered : MessageBase { }
    public class Updating : MessageBase { }
    public class Leaving : MessageBase { }
    public class CleaningUp : MessageBase { }

    /// <summary>
    /// Sentinel key for stateless handlers, used because the dictionary is looked up with a
    /// non-null key.
    /// </summary>
    enum State
    {
      Null,
    }
  }



  public abstract class FSMModule : FSM, IModule
  {
    bool isUpdate = true;

    /// <summary>
    /// One Updating instance is reused for every frame's dispatch.
    /// </summary>
    Updating updateMessage = new Updating();

    protected bool isOn
    {
      get { return isUpdate; }
      // Setting this to false stops Updating dispatches while the state stays unchanged.
      set { isUpdate = value; }     //false면 idle
    }

    void IModule.Update()
    {
      if (isOn)
      {
        Dispatch(updateMessage);
      }
    }

    void IModule.FixedUpdate() { }
    void IModule.LastUpdate() { }

    public virtual void OnRegistered()
    {
      ConstructFSM();
      StartFSM();
    }

    public virtual void OnUnregistering()
    {
      EndFSM();
      DeconstructFSM();
    }
  }
}
