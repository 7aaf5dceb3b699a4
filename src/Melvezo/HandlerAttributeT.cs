using System;

namespace Melvezo
{
	/// <summary>
	/// [Handler&lt;T&gt;("Panel/Object")] names the message type in the attribute as well; the
	/// dispatcher still takes the type from the method's parameter, so it works as [Handler(filter)].
	/// </summary>
	[AttributeUsage(AttributeTargets.Method)]
	public class HandlerAttribute<T> : HandlerAttribute where T : MessageBase
	{
		public HandlerAttribute(object Filter)
		: base(Filter) {}
	}
}
