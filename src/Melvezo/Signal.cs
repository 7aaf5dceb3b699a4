/*
 * Provides coroutine yield objects. The generic WaitForMessages classes register one handler per
 * message type and name with GameSystem. The first message to arrive is stored, marks the wait
 * received, and unregisters the handlers for the other types. The non-generic WaitForMessages
 * gathers any number of types through Kind and ends on the first message or when an optional
 * expiry passes. WaitForAsyncOperation waits for a Unity AsyncOperation, and WaitForTweening waits
 * for an NGUI tween's finish callback.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace Melvezo{

// Wait until one of the messages is dispatched
public class WaitForMessages<T1,T2> : WaitForEnumerator{
	public T1 Msg1;
	public T2 Msg2;
	object name1;
	object name2;
	
	public WaitForMessages() : this( null, null ){
	}
	
	public WaitForMessages(object a, object b){
		name1 = a;
		name2 = b;
		GameSystem.s_instance.RegisterHandler( new Action<T1>(Handler1), name1,
		                                     HandlerPriority.Default, DispatchDirection.Both, true );
		GameSystem.s_instance.RegisterHandler( new Action<T2>(Handler2), name2,
		                                     HandlerPriority.Default, DispatchDirection.Both, true );	
	}
	
	void Handler1(T1 a){
		Msg1 = a;
		isMsgReceived = true;
		// A new delegate over the same method and instance equals the registered one, which lets
		// it name the handler to remove.
		GameSystem.s_instance.UnregisterHandler<T2>( new Action<T2>(Handler2), name2,
		                                     HandlerPriority.Default, DispatchDirection.Both );
	}
	
	void Handler2(T2 a){
		Msg2 = a;
		isMsgReceived = true;
		GameSystem.s_instance.UnregisterHandler<T1>( new Action<T1>(Handler1), name1,
		                                     HandlerPriority.Default, DispatchDirection.Both );
	}
}

public class WaitForMessages<T1,T2,T3> : WaitForEnumerator{
	public T1 Msg1;
	public T2 Msg2;
	public T3 Msg3;
	object name1;
	object name2;
	object name3;
	
	public WaitForMessages() : this( null, null, null ){
	}
	
	public WaitForMessages(object a, object b, object c){
		name1 = a;
		name2 = b;
		name3 = c;		
		GameSystem.s_instance.RegisterHandler( new Action<T1>(Handler1), name1,
		                                     HandlerPriority.Default, DispatchDirection.Both, true );
		GameSystem.s_instance.RegisterHandler( new Action<T2>(Handler2), name2,
		                                     HandlerPriority.Default, DispatchDirection.Both, true );
		GameSystem.s_instance.RegisterHandler( new Action<T3>(Handler3), name3,
		                                     HandlerPriority.Default, DispatchDirection.Both, true );
	}
	
	void Handler1(T1 a){
		Msg1 = a;
		isMsgReceived = true;
		
		GameSystem.s_instance.UnregisterHandler<T2>( new Action<T2>(Handler2), name2,
		                                     HandlerPriority.Default, DispatchDirection.Both );
		GameSystem.s_instance.UnregisterHandler<T3>( new Action<T3>(Handler3), name3,
		                                     HandlerPriority.Default, DispatchDirection.Both );
	}
	
	void Handler2(T2 a){
		Msg2 = a;
		isMsgReceived = true;
		
		GameSystem.s_instance.UnregisterHandler<T1>( new Action<T1>(Handler1), name1,
		                                     HandlerPriority.Default, DispatchDirection.Both );
		GameSystem.s_instance.UnregisterHandler<T3>( new Action<T3>(Handler3), name3,
		                                     HandlerPriority.Default, DispatchDirection.Both );
	}
	
	void Handler3(T3 a){
		Msg3 = a;
		isMsgReceived = true;
		
		GameSystem.s_instance.UnregisterHandler<T1>( new Action<T1>(Handler1), name1,
		                                     HandlerPriority.Default, DispatchDirection.Both );
		GameSystem.s_instance.UnregisterHandler<T2>( new Action<T2>(Handler2), name2,
		                                     HandlerPriority.Default, DispatchDirection.Both );
	}
}

public class WaitForMessages : IEnumerator {
	struct Entry{
		public Type Type;
		public object Name;
		public int Priority;
	}
	
	public MessageBase Msg;
	bool mIsCompleted;
	float mExpireTime;
	bool mIsExpired;
	List<Entry> mTypeInfo = new List<Entry>();
	
	public WaitForMessages(){
	}
	
	public bool IsExpired{
		get{ return mIsExpired; }
		private set{ mIsExpired = value; }
	}
	
	/// <summary>
	/// Converts the enum priority to int and delegates.
	/// </summary>
	public void Kind<T>( object name = null, HandlerPriority priority = HandlerPriority.Default ){
		this.Kind<T>( name, (int)priority );
	}
	
	public void Kind<T>( object name, int priority ){
		Entry entry = new Entry();
		entry.Type = typeof(T);
		entry.Name = name;
		entry.Priority = priority;
		mTypeInfo.Add( entry );
		
		// Every kind registers the same Handler method, so whichever kind arrives first completes
		// the wait.
		GameSystem.s_instance.Register( entry.Type, new Action<MessageBase>(Handler), name, priority,
		                                ChoreScheme.Multiple, DispatchDirection.Both, true );
	}
	
	/// <summary>
	/// If now is 10, Expire(2) ends the wait at 12. Expire(0) clears any expiry, so the wait lasts
	/// until a message arrives.
	/// </summary>
	public void Expire( float time ){
		mExpireTime = TimeEx.now + time;
		if( time == 0f )
			mExpireTime = 0f;
	}
	
	/// <summary>
	/// The coroutine keeps waiting while this returns true. On expiry, passing null matches no
	/// entry's type, so every kind is unregistered.
	/// </summary>
	public bool MoveNext(){
		if( mExpireTime > 0f ){
			if( TimeEx.now >= mExpireTime ){
				mIsCompleted = true;
				IsExpired = true;
				UnregisterAll(null);
			}
		}
		
		return !mIsCompleted;
	}
	public void Reset() {}
	public object Current { get { return null; } }
	
	void Handler( MessageBase msg ){
		this.Msg = msg;
		mIsCompleted = true;
		// Entries whose type equals the arrived message's runtime type are skipped. All other
		// kinds are unregistered.
		UnregisterAll( msg.GetType() );
	}
	
	void UnregisterAll( Type type ){			
		for( int i = 0 ; i < mTypeInfo.Count ; ++i ){
			Entry entry = mTypeInfo[i];
			if( entry.Type == type ) continue;
			
			GameSystem.s_instance.Unregister( entry.Type, new Action<MessageBase>(Handler), entry.Name, entry.Priority,
			                                  ChoreScheme.Multiple, DispatchDirection.Both );
		}
		// The list is cleared afterwards, so a later call unregisters nothing.
		mTypeInfo.Clear();
	}
}

public class WaitForAsyncOperation : IEnumerator {
	AsyncOperation Operation;
	public WaitForAsyncOperation( AsyncOperation asyncOp ){
		Operation = asyncOp;
	}
	
	/// <summary>
	/// The coroutine keeps yielding until the operation reports done.
	/// </summary>
	public bool MoveNext() { return !Operation.isDone; }
	public void Reset() { }
	public object Current { get { return null; } }
}

public class WaitForTweening : WaitForEnumerator{
	public WaitForTweening( UITweener tween ){
		EventDelegate.Add( tween.onFinished, new EventDelegate.Callback(OnFinished), true );
	}
	
	void OnFinished(){
		isMsgReceived = true;
	}
}

}
