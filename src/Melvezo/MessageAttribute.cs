/*
 * Attributes that mark methods as request or reply handlers and mark members as requests or
 * replies. Each handler attribute only forwards to the HandlerAttribute base with a fixed
 * direction and fills in omitted values with priority 3000, ChoreScheme.Multiple, once false and a
 * null filter. Only the reply form takes a filter, so every RequestHandlerAttribute passes null.
 */
using System;
using UnityEngine;

namespace Melvezo
{
	[AttributeUsage(AttributeTargets.Method)]
	public class RequestHandlerAttribute : HandlerAttribute
	{
		/// <summary>
		/// Priority 3000 and Multiple match the defaults HandlerInfo.Reset restores.
		/// </summary>
		public RequestHandlerAttribute() : base( null, DispatchDirection.Request, 3000, ChoreScheme.Multiple, false ) {}
		/// <summary>
		/// HandlerPriority is cast to int, so named priorities and raw numbers share one scale
		/// where lower numbers sort first.
		/// </summary>
		public RequestHandlerAttribute( HandlerPriority _priority ) : base( null, DispatchDirection.Request, (int)_priority, ChoreScheme.Multiple, false ) {}
		public RequestHandlerAttribute( int _priority ) : base( null, DispatchDirection.Request, _priority, ChoreScheme.Multiple, false ) {}
		public RequestHandlerAttribute( ChoreScheme _scheme ) : base( null, DispatchDirection.Request, 3000, _scheme, false ) {}
		public RequestHandlerAttribute( HandlerPriority _priority, ChoreScheme _scheme ) : base( null, DispatchDirection.Request, (int)_priority, _scheme, false ) {}
		public RequestHandlerAttribute( int _priority, ChoreScheme _scheme ) : base( null, DispatchDirection.Request, _priority, _scheme, false ) {}
		/// <summary>
		/// Only this overload can mark a request handler as once-only.
		/// </summary>
		public RequestHandlerAttribute( int _priority, ChoreScheme _scheme, bool _once ) : base( null, DispatchDirection.Request, _priority, _scheme, _once ) {}
	}

	[AttributeUsage(AttributeTargets.Method)]
	public class ReplyHandlerAttribute : HandlerAttribute
	{
		public ReplyHandlerAttribute() : base( null, DispatchDirection.Reply, 3000, ChoreScheme.Multiple, false ) {}
		/// <summary>
		/// The filter object is passed to the base unchanged; the overloads without one pass null.
		/// </summary>
		public ReplyHandlerAttribute( object _filter ) : base( _filter, DispatchDirection.Reply, 3000, ChoreScheme.Multiple, false ) {}
		public ReplyHandlerAttribute( HandlerPriority _priority ) : base( null, DispatchDirection.Reply, (int)_priority, ChoreScheme.Multiple, false ) {}
		public ReplyHandlerAttribute( int _priority ) : base( null, DispatchDirection.Reply, _priority, ChoreScheme.Multiple, false ) {}
		public ReplyHandlerAttribute( ChoreScheme _scheme ) : base( null, DispatchDirection.Reply, 3000, _scheme, false ) {}
		public ReplyHandlerAttribute( object _filter, HandlerPriority _priority ) : base( _filter, DispatchDirection.Reply, (int)_priority, ChoreScheme.Multiple, false ) {}
		public ReplyHandlerAttribute( object _filter, int _priority ) : base( _filter, DispatchDirection.Reply, _priority, ChoreScheme.Multiple, false ) {}
		public ReplyHandlerAttribute( object _filter, ChoreScheme _scheme ) : base( _filter, DispatchDirection.Reply, 3000, _scheme, false ) {}
		public ReplyHandlerAttribute( HandlerPriority _priority, ChoreScheme _scheme ) : base( null, DispatchDirection.Reply, (int)_priority, _scheme, false ) {}
		public ReplyHandlerAttribute( int _priority, ChoreScheme _scheme ) : base( null, DispatchDirection.Reply, _priority, _scheme, false ) {}
		public ReplyHandlerAttribute( object _filter, HandlerPriority _priority, ChoreScheme _scheme ) : base( _filter, DispatchDirection.Reply, (int)_priority, _scheme, false ) {}
		public ReplyHandlerAttribute( object _filter, int _priority, ChoreScheme _scheme ) : base( _filter, DispatchDirection.Reply, _priority, _scheme, false ) {}
		/// <summary>
		/// Only this overload can mark a reply handler as once-only.
		/// </summary>
		public ReplyHandlerAttribute( object _filter, int _priority, ChoreScheme _scheme, bool _once ) : base( _filter, DispatchDirection.Reply, _priority, _scheme, _once ) {}
	}

	/// <summary>
	/// Applies to properties only and carries no data of its own.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property)]
	public class RequestAttribute : Attribute
	{
		public RequestAttribute()
		{
		}
	}

	/// <summary>
	/// May be placed on a property or a field, at most once per member.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple=false)]
	public class ReplyAttribute : Attribute
	{
		public ReplyAttribute()
		{
		}
	}

}
