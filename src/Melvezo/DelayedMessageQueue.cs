using System.Collections.Generic;

using UnityEngine;

namespace Melvezo
{
	/// <summary>
	/// Holds messages until their due time, ordered by that time.
	/// </summary>
	public class DelayedMessageQueue
	{
		public struct DispatchArguments
		{
			public float time;
			public MessageBase message;
			public object sender;
			public object receiver;
		}

		PriorityQueue<float, DispatchArguments> cachedQueuing = new PriorityQueue<float, DispatchArguments>();

		public void Enqueue(float delay, MessageBase message, object sender = null, object receiver = null)
		{
			var args = new DispatchArguments();
			// The due time is counted on the TimeEx.now clock that Dispatch compares against.
			args.time = TimeEx.now + delay;
			args.message = message;
			args.sender = sender;
			args.receiver = receiver;

			cachedQueuing.Enqueue(args.time, args);
		}

		public void EnqueueAt(float time, MessageBase message, object sender = null, object receiver = null)
		{
			var args = new DispatchArguments();
			args.time = time;
			args.message = message;
			args.sender = sender;
			args.receiver = receiver;

			cachedQueuing.Enqueue(args.time, args);
		}

		public void Dispatch()
		{
			var now = TimeEx.now;
			while (cachedQueuing.Count > 0)
			{
				var args = cachedQueuing.PeekValue();
				// The queue is ordered by due time, so the first entry not yet due ends the loop.
				if (now < args.time)
				{
					break;
				}

				// Dequeued before dispatching, so a message that a handler queues as already due
				// cannot take its place at the front.
				cachedQueuing.Dequeue();
				GameSystem.Dispatch(args.message, args.sender, args.receiver);
			}
		}
	}
}
