/*
 * Keeps the handlers registered for one message type T in a general list and in per-filter lists
 * keyed by the message Subject, each sorted by ascending priority. Handle runs the filter-matched
 * handlers first and then the general ones, skipping handlers whose direction flags miss the
 * dispatch direction, and stops once a chain handler returns true. Register takes handler records
 * and filter lists from pools, and Unregister and UnregisterAllByFilter reset them and return
 * them. A handler is identified by its delegate plus priority, scheme and direction, so
 * unregistering needs the same four values.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Melvezo
{

/// <summary>
/// グループ化されたハンドラーた
/// </summary>
public class HandlerGroup <T>
	: IHandlerGroup
	where T : MessageBase
{

// Privates.______________________________________________________

	private class HandlerInfo
	{

	// Constants.__________________________________________________

	// Members.____________________________________________________

		public int				Priority;
		/// <summary>
		/// Direction is a flag set tested with &amp; against the dispatch direction; Scheme affects
		/// only coroutine handlers in Handle.
		/// </summary>
		public ChoreScheme		Scheme;
		public DispatchDirection	Direction;
		public bool				Once;

		/// <summary>
		/// Construct fills every field the handler converts to and Handle uses the first non-null
		/// one in this order; because Action is contravariant, an Action&lt;MessageBase&gt; also
		/// converts to Action&lt;T&gt; and runs through the first branch.
		/// </summary>
		private Action < T >				handler;
		private Func  < T, bool >			chainHandler;
		private Action < MessageBase >		generalHandler;
		private Func  < MessageBase, bool >	generalChainHandler;
		private Func  < T, IEnumerator >	choreHandler;

		/// <summary>
		/// Last coroutine started under Single or SingleReboot; Multiple starts chores without
		/// keeping them.
		/// </summary>
		private Chore						chore;

	// Accessors.__________________________________________________

	// Methods.____________________________________________________
		public HandlerInfo()
		{
		}

		/// <summary>
		/// Only these five delegate shapes can be stored, and Register, IsRegistered and Unregister
		/// return false for anything else.
		/// </summary>
		public static bool IsValidHandler ( object _handler )
		{
			if ( _handler is Action < T > ) return true;
			if ( _handler is Func < T, bool > ) return true;
			if ( _handler is Action < MessageBase > ) return true;
			if ( _handler is Func < MessageBase, bool > ) return true;
			if ( _handler is Func < T, IEnumerator > ) return true;

			return false;
		}

		public void	Construct( object		_handler,
							   int			_priority,
							   ChoreScheme	_scheme,
							   DispatchDirection	_direction )
		{
			handler				= _handler as Action < T >;
			chainHandler		= _handler as Func < T, bool >;
			generalHandler		= _handler as Action < MessageBase >;
			generalChainHandler	= _handler as Func < MessageBase, bool >;
			choreHandler		= _handler as Func < T, IEnumerator >;;

			Priority			= _priority;
			Scheme				= _scheme;
			Direction			= _direction;
		}

		/// <summary>
		/// Clears the delegates and the chore and restores priority 3000, Multiple and Both before
		/// the record goes back to the pool, so a reused record holds no old handler.
		/// </summary>
		public void Reset()
		{
			handler					= null;
			chainHandler			= null;
			generalHandler			= null;
			generalChainHandler		= null;
			choreHandler			= null;
			chore					= null;

			Priority		= 3000;
			Scheme			= ChoreScheme.Multiple;
			Direction		= DispatchDirection.Both;
			// Once has no default.
		}

		/// <summary>
		/// Returns true only when a chain handler asks to stop further handlers; plain and
		/// coroutine handlers always return false.
		/// </summary>
		public bool Handle ( T _message )
		{
			if ( handler != null )
			{
				handler( _message );
				return false;
			}

			if ( chainHandler != null )
			{
				return chainHandler( _message );
			}

			if ( generalHandler != null )
			{
				generalHandler( _message );
				return false;
			}

			if ( generalChainHandler != null )
			{
				return generalChainHandler( _message );
			}

			// Reached when none of the four plain delegates is set. Single ignores the message
			// while the previous chore is still running, SingleReboot cancels that chore and
			// starts over, and Multiple starts an independent chore each time.
			switch( Scheme )
			{
			case ChoreScheme.Single:
				if ( chore == null || chore.isDone )
					chore = Chore.Execute( choreHandler, _message );
				break;
			case ChoreScheme.SingleReboot:
				if ( chore != null && chore.isDone == false )
					chore.Cancel();
				chore = Chore.Execute( choreHandler, _message );
				break;
			case ChoreScheme.Multiple:
				Chore.Execute( choreHandler, _message );
				break;
			default:
				Debug.LogError("HandlerInfo.Handle(): Can't reach here: " + typeof( T ).FullName );
				break;
			}

			return false;
		}

		/// <summary>
		/// Delegate == compares target and method, so a new delegate made from the same method on
		/// the same object equals the stored one; Once is not compared.
		/// </summary>
		public bool Equals (	HandlerInfo _original )
		{
			return ( handler				== _original.handler				)
				&& ( chainHandler			== _original.chainHandler			)
				&& ( generalHandler			== _original.generalHandler			)
				&& ( generalChainHandler	== _original.generalChainHandler	)
				&& ( choreHandler			== _original.choreHandler			)
				&& ( Priority				== _original.Priority				)
				&& ( Scheme					== _original.Scheme					)
				&& ( Direction				== _original.Direction				)
				;
		}

		/// <summary>
		/// Converts the raw handler with the same casts Construct uses, so it matches a record
		/// built from an equal delegate with equal priority, scheme and direction.
		/// </summary>
		public bool Equals (	object			_handler,
								int				_priority,
								ChoreScheme		_scheme,
								DispatchDirection		_direction )
		{
			return ( handler				== _handler as Action < T >				)
				&& ( chainHandler			== _handler as Func < T, bool >			)
				&& ( generalHandler			== _handler as Action < MessageBase >	)
				&& ( generalChainHandler	== _handler as Func < MessageBase, bool > )
				&& ( choreHandler			== _handler as Func < T, IEnumerator >	)
				&& ( Priority				== _priority							)
				&& ( Scheme					== _scheme								)
				&& ( Direction				== _direction							)
				;
		}

		public string DumpString ()
		{
			if ( handler != null )
				return DumpString( handler ) + " / " + Priority ;

			if ( chainHandler != null )
				return DumpString( chainHandler ) + " / " + Priority ;

			if ( generalHandler != null )
				return DumpString( generalHandler ) + " / " + Priority ;

			if ( generalChainHandler != null )
				return DumpString( generalChainHandler ) + " / " + Priority ;

			if ( choreHandler != null )
				return DumpString( choreHandler ) + " / " + Priority + " / " + Scheme;

			return string.Empty;
		}

		private string DumpString ( Delegate _handler )
		{
			return _handler.Method.DeclaringType.Name + "." + _handler.Method.Name;
		}
	}

	// Members.____________________________________________________

	private List< HandlerInfo >	generalHandlerInfoes		= new List< HandlerInfo >();
	/// <summary>
	/// Handle looks these lists up by the message Subject, so a filtered handler sees only messages
	/// whose Subject equals its filter key.
	/// </summary>
	private Dictionary< object, List< HandlerInfo > > filterToHandlerInfoes	= new Dictionary< object, List<HandlerInfo> >();

	private Pool< HandlerInfo > handlerInfoPool = new Pool<HandlerInfo>();
	private Pool< List< HandlerInfo > > handlerInfoListPool = new Pool<List<HandlerInfo> >();

// Accessors.__________________________________________________

	public Type	MessageType
	{
		get { return typeof( T ); }
	}

	public int	HandlersCount
	{
		get
		{
			int count = 0;

			foreach ( var kPair in filterToHandlerInfoes )
			{
				count += kPair.Value.Count;
			}

			return count + generalHandlerInfoes.Count;
		}
	}

// Methods.____________________________________________________

	public bool	Handle (	MessageBase		_message,
							DispatchDirection			_direction )
	{
		// If _message is not a T this is null, and the handlers receive null.
		var message = _message as T;

		bool mightCalled = false;
		bool	aborted = false;

		// fileter 일치루틴.
		if ( _message.Subject != null )
		{
			List< HandlerInfo > handlers =
				filterToHandlerInfoes.GetOrDefault( _message.Subject );

			if ( handlers != null )
			for ( int i = 0; i < handlers.Count; ++i )
			{
				var handler = handlers[i];

				// A handler runs only when its direction flags share a bit with the dispatch
				// direction.
				if ( (handler.Direction & _direction) == 0 )
					continue;

				mightCalled = true;

				// A once-only handler is removed before it runs, and i steps back so the entry
				// that shifts into this slot is not skipped.
				if ( handler.Once )
				{ handlers.RemoveAt( i ); --i; }

				aborted = handler.Handle( message );

				// A chain handler returning true ends this list and, through the check before the
				// general loop, skips the general handlers as well.
				if ( aborted )
					break;
			}
		}

		// 일반 루틴
		if ( aborted == false )
		{
			for ( int i = 0; i < generalHandlerInfoes.Count; ++i )
			{
				var handler = generalHandlerInfoes[i];

				if ( ( handler.Direction & _direction ) == 0 )
					continue;

				mightCalled = true;

				if ( handler.Once )
				{ generalHandlerInfoes.RemoveAt( i ); --i; }

				aborted = handler.Handle( message );

				if ( aborted )
					break;
			}
		}

		// True if at least one handler passed the direction test, even if that handler then did
		// nothing.
		return mightCalled;
	}

	/// <summary>
	/// 핸들러를 등록한다.
	/// 1회용 핸들러는 누수가 있더라도, 다음 dispatching때 정리된다.
	/// </summary>
	public bool Register (	object			_filter,
							object			_handler,
							int				_priority,
							ChoreScheme		_scheme,
							DispatchDirection		_direction,
							bool			_once
							)
	{
		if ( ! HandlerInfo.IsValidHandler( _handler ) )
			return false;

		// Once is set separately because Construct does not take it; Register looks for no equal
		// existing record, so registering the same handler twice adds two entries.
		var originalInfo	= Spawn_HandlerInfo( _handler, _priority, _scheme, _direction );
		originalInfo.Once	= _once;

		// A null filter makes a general handler that sees every message of type T; otherwise the
		// filter's list is taken from the pool on first use.
		List< HandlerInfo > handlers = generalHandlerInfoes;
		if ( _filter != null )
		{
			handlers = filterToHandlerInfoes.GetOrDefault( _filter );
			if ( handlers == null )
			{
				handlers = Spawn_HandlerInfoList();
				filterToHandlerInfoes.Add( _filter, handlers );
			}
		}

		bool inserted = false;
		// Inserts before the first entry with a strictly larger priority number, so lower numbers
		// run first and equal priorities keep registration order: adding 3000 to [1000, 3000,
		// 3000] puts it last.
		for ( int i = 0; i < handlers.Count; ++i )
		{
			HandlerInfo info = handlers[i];
			if ( originalInfo.Priority < info.Priority )
			{
				handlers.Insert( i, originalInfo );
				inserted = true;
				break;
			}
		}

		if ( inserted == false )
			handlers.Add( originalInfo );

		return true;
	}

	/// <summary>
	/// 핸들러가 등록되어 있는지 확인한다.
	/// </summary>
	public bool IsRegistered (	object			_filter,
								object			_handler,
								int				_priority,
								ChoreScheme		_scheme,
								DispatchDirection		_direction
								)
	{
		if ( ! HandlerInfo.IsValidHandler( _handler ) )
			return false;

		var handlers = generalHandlerInfoes;
		if ( _filter != null )
		{
			handlers = filterToHandlerInfoes.GetOrDefault( _filter );
			if ( handlers == null )
				return false;
		}

		for ( int i = 0; i < handlers.Count; ++i )
		{
			if ( handlers[i].Equals(_handler, _priority, _scheme, _direction ) )
				return true;
		}

		return false;
	}

	/// <summary>
	/// 핸들러 등록을 취소한다.
	/// </summary>
	public bool Unregister (	object			_filter,
								object			_handler,
								int				_priority,
								ChoreScheme		_scheme,
								DispatchDirection		_direction
								)
	{
		if ( ! HandlerInfo.IsValidHandler( _handler ) )
			return false;

		var handlers = generalHandlerInfoes;
		if ( _filter != null )
		{
			handlers = filterToHandlerInfoes.GetOrDefault( _filter );
			if ( handlers == null )
				return false;
		}

		HandlerInfo original = null;
		// Only the first matching record is removed, so a handler registered twice needs two
		// calls.
		for ( int i = 0; i < handlers.Count; ++i )
		{
			if ( handlers[i].Equals(_handler, _priority, _scheme, _direction ) )
			{
				original = handlers[i];
				Despawn_HandlerInfo( original );
				handlers.RemoveAt( i );
				break;
			}
		}

		// An emptied filter list is cleared and returned to the pool; the general list is never
		// removed.
		if ( handlers.Count == 0 && _filter != null )
		{
			filterToHandlerInfoes.Remove( _filter );
			Despawn_HandlerInfoList( handlers );
		}

		return original != null;
	}

	/// <summary>
	/// 핸들러 등록을 지정된 필터에 대해 모두 취소한다.
	/// </summary>
	public bool UnregisterAllByFilter ( object	_filter )
	{
		// Touches only filtered lists; a null filter makes the dictionary lookup throw
		// ArgumentNullException.
		var handlers = filterToHandlerInfoes.GetOrDefault( _filter );
		if ( handlers == null )
			return false;

		filterToHandlerInfoes.Remove( _filter );

		for ( int i = 0; i < handlers.Count; ++i )
		{
			Despawn_HandlerInfo( handlers[i] );
		}

		Despawn_HandlerInfoList( handlers );

		return true;

	}

	/// <summary>
	/// Logs the general handlers first, then each filter's handlers prefixed with that filter.
	/// </summary>
	public void Dump ()
	{
		Debug.Log( "  HandlerGroup.Dump(): GeneralHandler:"
					+ generalHandlerInfoes.Count + " NameCount: " + filterToHandlerInfoes.Count );

		foreach ( var info in generalHandlerInfoes )
		{
			Debug.Log( "    General:  " + info.DumpString() );
		}

		foreach ( var kPair in filterToHandlerInfoes )
		{
			for ( int i = 0; i < kPair.Value.Count; ++i )
			{
				var info = kPair.Value[i];

				Debug.Log( "    " + kPair.Key + ": " + info.DumpString() );
			}
		}
	}

	public void Dump ( object _filter )
	{
		// With a null filter every filtered list is logged; the general list is logged in both
		// cases.
		if ( _filter != null )
		{
			var list = filterToHandlerInfoes.GetOrDefault( _filter );
			if ( list != null )
			{
				Debug.Log( "HandlerGroup.Dump(): Filter: " + _filter + " FilterHandler: " + list.Count );
				for ( int i = 0; i < list.Count; ++i )
				{
					Debug.Log( "  " + list[i].DumpString() );
				}
			}
			else
			{
				Debug.Log( "HandlerGroup.Dump(): No such Filter: " + _filter );
			}
		}
		else
		{
			Debug.Log( "HandlerGroup.Dump(): FilterCount: " + filterToHandlerInfoes.Count );
			foreach ( var kPair in filterToHandlerInfoes )
			{
				for ( int i = 0; i < kPair.Value.Count; ++i )
				{
					var info = kPair.Value[i];

					Debug.Log( "  " + kPair.Key + ": " + info.DumpString() );
				}
			}
		}

		Debug.Log( "HandlerGroup.Dump(): GeneralHandler:" + generalHandlerInfoes.Count );
		for ( int i = 0; i < generalHandlerInfoes.Count; ++i )
		{
			var info = generalHandlerInfoes[i];
			Debug.Log( "  General:  " + info.DumpString() );
		}
	}

	private HandlerInfo	Spawn_HandlerInfo (	object			_handler,
											int				_priority,
											ChoreScheme		_scheme,
											DispatchDirection		_direction )
	{
		var spawned = handlerInfoPool.Spawn();
		spawned.Construct( _handler, _priority, _scheme, _direction );
		return spawned;
	}

	private void Despawn_HandlerInfo( HandlerInfo _original )
	{
		// Reset runs before pooling so a pooled record keeps no delegate or chore reference.
		_original.Reset();
		handlerInfoPool.Desapwn( _original );
	}

	private List<HandlerInfo>	Spawn_HandlerInfoList()
	{
		return handlerInfoListPool.Spawn();
	}

	private void Despawn_HandlerInfoList( List<HandlerInfo> _list )
	{
		// Cleared before pooling so a reused list starts empty.
		_list.Clear();
		handlerInfoListPool.Desapwn( _list );
	}
}
}
