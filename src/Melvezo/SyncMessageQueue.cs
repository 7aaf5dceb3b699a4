/*
 * Queue of messages with their filter and argument, shared under one lock by Enqueue and the
 * dequeuing methods. Dispatch and DispatchAll pass each entry to GameSystem.Dispatch after
 * releasing the lock, so other threads can enqueue while a message is handled.
 */
using System.Collections.Generic;

namespace Melvezo
{
/// <summary>
/// クラスメソッド呼け出しメッセージを伝達するキュー。
/// </summary>
public class SyncMessageQueue
{
// Privates.______________________________________________________

	public class DispatchArguments
	{
		public MessageBase	message;
		public object		filter;
		public object		argument;
	}

// Constants.__________________________________________________

// Members.____________________________________________________

	object				syncLock	= new object();
	Queue< DispatchArguments >	dispatchQueue = new Queue< DispatchArguments >();

// Accessors.__________________________________________________

// Methods.____________________________________________________

	/// <summary>
	/// キューにメッセージを積む。
	/// </summary>
	public void Enqueue ( MessageBase _request,
							  object		_filter = null,
							  object		_argument = null )
	{
		var args		= new DispatchArguments();
		args.message	= _request;
		args.filter		= _filter;
		args.argument	= _argument;

		lock ( syncLock )
		{
			dispatchQueue.Enqueue( args );
		}
	}

	/// <summary>
	/// キューの最上位メッセージを抽出する。
	/// </summary>
	public DispatchArguments Dequeue ()
	{
		// Removes the oldest entry without dispatching it.
		DispatchArguments dequeued;

		lock ( syncLock )
		{
			if ( dispatchQueue.Count > 0 )
			{
				dequeued = dispatchQueue.Dequeue();
			}
			else
			{
				// Null signals an empty queue, so a caller can loop until null.
				dequeued = null;
			}
		}

		return dequeued;
	}

	/// <summary>
	/// キューの最上位メッセージを処理する。
	/// </summary>
	public DispatchArguments Dispatch()
	{
		DispatchArguments dequeued;

		lock ( syncLock )
		{
			if ( dispatchQueue.Count > 0 )
			{
				dequeued = dispatchQueue.Dequeue();
			}
			else
			{
				dequeued = null;
			}
		}

		if ( dequeued != null )
		{
			GameSystem.Dispatch( dequeued.message, dequeued.filter, dequeued.argument );
		}

		return dequeued;
	}

	/// <summary>
	/// キューに積まれたメッセージを全て処理する。
	/// </summary>
	public void DispatchAll()
	{
		DispatchArguments dequeued = null ;

		// Each pass checks the queue again, so messages enqueued by handlers during this loop are
		// dispatched before it returns.
		do
		{
			lock ( syncLock )
			{
				if ( dispatchQueue.Count > 0 )
				{
					dequeued = dispatchQueue.Dequeue();
				}
				else
				{
					dequeued = null;
				}
			}

			if ( dequeued != null )
			{
				GameSystem.Dispatch( dequeued.message, dequeued.filter, dequeued.argument );
			}
		}
		while( dequeued != null );
	}
}
}
