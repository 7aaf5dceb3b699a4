/*
 * Routes message objects to handlers by the message's exact runtime type. Each Dispatcher keeps
 * one handler group per type, created when the first handler for that type is registered. Every
 * dispatch looks up the group for msg.GetType() and lets it run the handlers for the chosen
 * direction. Handlers are Action, bool-returning Func or IEnumerator-returning Func delegates,
 * registered directly or built by reflection from methods marked with HandlerAttribute, whose
 * filter, priority, chore scheme and direction feed the same DoRegister path. Group factories live
 * in a static table shared by all dispatchers, while handler groups and the dispatch stack belong
 * to one instance.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

using UnityEngine;

namespace Melvezo {
	public class Dispatcher {
		/// <summary>
		/// Zero-length signature given to GetConstructor, so that only a public parameterless
		/// constructor of a handler group type is found.
		/// </summary>
		private static readonly Type[] EmptyTypeArray = new Type[0];

		/// <summary>
		/// Per-message-type factories for handler groups, shared by every Dispatcher because the
		/// field is static; filled by PrepareType or lazily by CreateHandlerGroup, and entries are
		/// only ever added.
		/// </summary>
		private static Dictionary<Type, Func<IHandlerGroup>>
			groupCreators = new Dictionary<Type, Func<IHandlerGroup>>();

		/// <summary>
		/// This dispatcher's groups, keyed by exact message type; a group is added on first
		/// registration for its type and is kept even after its handlers are unregistered.
		/// </summary>
		private readonly Dictionary<Type, IHandlerGroup>
			handlerGroups = new Dictionary<Type, IHandlerGroup>();

		/// <summary>
		/// Messages being handled right now, pushed and popped around each group's Handle call so
		/// that dispatches made from inside handlers nest; read only by DumpDispatchStack.
		/// </summary>
		private readonly Stack<MessageBase> dispatchStack = new Stack<MessageBase>();
		
		public Dispatcher() {}

		/// <summary>
		/// Runs handlers for both directions; returns false when no group exists for the message's
		/// type, otherwise the group's result. requestObject and dispatchId overwrite the message's
		/// Subject and Property.
		/// </summary>
		public bool Dispatch(MessageBase msg, object requestObject = null, object dispatchId = null) {
			return DoDispatch(msg, requestObject, dispatchId, DispatchDirection.Both);
		}

		/// <summary>
		/// The dispatch result is discarded: the answer is the Success value the handlers left on
		/// the message, so with no group the value set before the call comes back unchanged.
		/// </summary>
		public bool Query(QueryBase dataMessage, object requestObject = null, object dispatchId = null) {
			DoDispatch(dataMessage, requestObject, dispatchId, DispatchDirection.Both);
			return dataMessage.Success;
		}

		/// <summary>
		/// The callback becomes a once-only Reply handler whose filter is this very request object,
		/// and the request is dispatched with itself as Subject; a later Reply(request) then
		/// dispatches with that same object as Subject.
		/// </summary>
		public bool Request<T>(T request, Action<T> reply) where T : RequestBase {
			if(reply != null) {
				RegisterHandler(reply, request,
					HandlerPriority.Default, DispatchDirection.Reply, true);
			}
			
			var handled = DoDispatch(request, request, null, DispatchDirection.Request);
			// Nobody took the request, so the temporary reply handler is removed here; otherwise
			// it would stay registered. Removal names the Reply direction it was registered with.
			if(!handled && reply != null) {
				UnregisterHandler(reply, request, HandlerPriority.Default, DispatchDirection.Reply);
			}
			return handled;
		}

		/// <summary>
		/// Request direction only, with a caller-chosen Subject; nothing is registered here to
		/// receive the reply.
		/// </summary>
		public bool Request<T>(T request, object requestObject) where T : RequestBase {
			return DoDispatch(request, requestObject, null, DispatchDirection.Request);
		}

		/// <summary>
		/// Passes the message's current Subject back into DoDispatch, which rewrites Subject, so
		/// the value survives; for a request sent through Request&lt;T&gt;(request, reply) that
		/// Subject is the request, the filter its callback was registered with. Property is reset
		/// to null.
		/// </summary>
		public bool Reply<T>(T reply) where T : RequestBase {
			return DoDispatch(reply, reply.Subject, null, DispatchDirection.Reply);
		}

		/// <summary>
		/// Uses the same filter role, default priority and Reply direction that
		/// Request&lt;T&gt;(request, reply) registers its callback with.
		/// </summary>
		public bool CancelReplyHandler<T>(T filter, Action<T> action) where T : RequestBase {
			return UnregisterHandler(action, filter,
				HandlerPriority.Default, DispatchDirection.Reply);
		}

		/// <summary>
		/// The group is found by the static type T, not by the filter's runtime type; returns false
		/// when T has no group.
		/// </summary>
		public bool CancelReplyHandler<T>(T filter) where T : RequestBase {
			IHandlerGroup handlerGroup = handlerGroups.GetOrDefault(typeof(T));
			return handlerGroup != null ? handlerGroup.UnregisterAllByFilter(filter) : false;
		}

		/// <summary>
		/// Takes handler before filter, while DoRegister takes filter before handler; this overload
		/// casts the enum priority to int and otherwise matches the int overload below.
		/// </summary>
		public bool Register(Type type, object handler, object filter,
				HandlerPriority priority = HandlerPriority.Default,
				ChoreScheme chore = ChoreScheme.Multiple, DispatchDirection direction = DispatchDirection.Both,
				bool once = false) {

			return DoRegister(type, filter, handler, (int)priority, chore, direction, once);
		}

		public bool Register(Type type, object handler, object filter, int priority,
				ChoreScheme chore = ChoreScheme.Multiple, DispatchDirection direction = DispatchDirection.Both,
				bool once = false) {

			return DoRegister(type, filter, handler, priority, chore, direction, once);
		}

		/// <summary>
		/// Plain Action handlers are always registered with ChoreScheme.Multiple; the two overloads
		/// differ only in enum versus raw int priority.
		/// </summary>
		public bool RegisterHandler<T>(Action<T> action,
					object filter = null, HandlerPriority priority = HandlerPriority.Default,
					DispatchDirection direction = DispatchDirection.Both, bool once = false) {

			return DoRegister(typeof(T), filter, action, (int)priority, ChoreScheme.Multiple, direction, once);
		}

		public bool RegisterHandler<T>(Action<T> action, object filter, int priority, DispatchDirection direction, bool once) {

			return DoRegister(typeof(T), filter, action, priority, ChoreScheme.Multiple, direction, once);
		}

		/// <summary>
		/// Chain handlers return bool; like Action handlers, their chore scheme is fixed to
		/// Multiple.
		/// </summary>
		public bool RegisterChainHandler<T>(Func<T, bool> action,
					object filter = null, HandlerPriority priority = HandlerPriority.Default,
					DispatchDirection direction = DispatchDirection.Both, bool once = false) {

			return DoRegister(typeof(T), filter, action, (int)priority, ChoreScheme.Multiple, direction, once);
		}

		public bool RegisterChainHandler<T>(Func<T, bool> action, object filter, int priority, DispatchDirection direction, bool once) {

			return DoRegister(typeof(T), filter, action, priority, ChoreScheme.Multiple, direction, once);
		}

		/// <summary>
		/// Only IEnumerator-returning handlers let the caller choose the chore scheme.
		/// </summary>
		public bool RegisterChoreHandler<T>(Func<T, IEnumerator> action,
					object filter = null, HandlerPriority priority = HandlerPriority.Default,
					ChoreScheme chore = ChoreScheme.Multiple, DispatchDirection direction = DispatchDirection.Both,
					bool once = false) {
						
			return DoRegister(typeof(T), filter, action, (int)priority, chore, direction, once);
		}

		public bool RegisterChoreHandler<T>(Func<T, IEnumerator> action, object filter, int priority, ChoreScheme chore, DispatchDirection direction, bool once) {

			return DoRegister(typeof(T), filter, action, priority, chore, direction, once);
		}
		
		/// <summary>
		/// Scans public and non-public instance methods of owner's runtime type and binds each
		/// marked method to owner. A bad parameter or an unbindable signature is logged and
		/// skipped, so the remaining methods still register. Unlike RegisterMethods&lt;T&gt;, no
		/// IsRegistered check is made first.
		/// </summary>
		public void RegisterMethods(object owner, object advertisedFilter = null) {
			var ownerType = owner.GetType();
			foreach (var method in ownerType.GetMethods(BindingFlags.Instance
			 | BindingFlags.Public | BindingFlags.NonPublic)) {

				var a = method.GetAttribute<HandlerAttribute>(false);
				if(a == null) {
					continue;
				}

				var parameterType = ParseMessageType(method, a);
				if(parameterType == null) {
					continue;
				}
				
				// The delegate kind follows the return type: bool gives Func<T, bool>, IEnumerator
				// gives Func<T, IEnumerator>, anything else is tried as Action<T> and yields null
				// when the method is not void.
				var handler = CreateHandler(owner, method, parameterType);
				if(handler == null) {
					Debug.LogError("Dispatcher.RegisterMethods(): Signature Invalid: " + ownerType.Name + "." + method.Name);
					continue;
				}
				
				bool isReplyDispatching = a.Direction == DispatchDirection.Reply;
				bool isBothDispatching = a.Direction == DispatchDirection.Both;
				
				// Filter resolution: a Reply method with no attribute filter is filtered by owner
				// itself; a Both method takes advertisedFilter whenever one is given, replacing
				// even an attribute filter. E.g. [Handler("a")] on a Both method with
				// advertisedFilter x registers under x; Request methods keep the attribute filter.
				var filter = a.Filter;
				if(isReplyDispatching && filter == null) {
					filter = owner;
				}

				if(isBothDispatching && advertisedFilter != null) {
					filter = advertisedFilter;
				}

				// Registrations made from attributes always pass once as false.
				if(!DoRegister(parameterType, filter, handler, a.Priority, a.Chore, a.Direction, false)) {
					Debug.LogError("Dispatcher.RegisterMethods(): Register Failed: " + ownerType.Name + "." + method.Name);
				}

				if(a.Dump) {
					Debug.Log("Dispatcher.RegisterMethods(): Registered: " + ownerType.Name + "." + method.Name + " / " + a.Priority);
				}
			}
		}

		/// <summary>
		/// The same scan for static methods of T, bound with no target. There is no owner fallback
		/// or advertised filter, so the attribute filter is used as is. A method is skipped when
		/// IsRegistered already reports the same type, filter, delegate, priority, chore and
		/// direction.
		/// </summary>
		public void RegisterMethods<T>() {
			var ownerType = typeof(T);
			foreach (var method in ownerType.GetMethods(
				BindingFlags.Static
				| BindingFlags.Public | BindingFlags.NonPublic)) {

				var a = method.GetAttribute<HandlerAttribute>(false);
				if(a == null) {
					continue;
				}
			
				var parameterType = ParseMessageType(method, a);
				if(parameterType == null) {
					continue;
				}
				
				// A freshly built delegate over the same static method equals the earlier one
				// under Delegate.Equals, which lets the IsRegistered check above see a repeat call
				// for T.
				var handler = CreateStaticHandler(method, parameterType);
				if(handler == null) {
					Debug.LogError("Dispatcher.RegisterMethods(): Signature Invalid: " + ownerType.Name + "." + method.Name);
					continue;
				}

				if(IsRegistered(parameterType, a.Filter, handler, a.Priority, a.Chore, a.Direction)) {
					continue;
				}
				
				if(!DoRegister(parameterType, a.Filter, handler, a.Priority, a.Chore, a.Direction, false)) {
					Debug.LogError("Dispatcher.RegisterMethods(): Register Failed: " + ownerType.Name + "." + method.Name);
				}

				if(a.Dump) {
					Debug.Log("Dispatcher.RegisterMethods(): Registered: " + ownerType.Name + "." + method.Name + " / " + a.Priority);
				}
			}
		}

		/// <summary>
		/// Returns false at once when the type never had a group; otherwise the group's Unregister
		/// gives the result.
		/// </summary>
		public bool Unregister(Type type, object handler, object filter,
				HandlerPriority priority = HandlerPriority.Default,
				ChoreScheme chore = ChoreScheme.Multiple, DispatchDirection direction = DispatchDirection.Both) {

			return DoUnregister(type, filter, handler, (int)priority, chore, direction);
		}

		public bool Unregister(Type type, object handler, object filter, int priority,
				ChoreScheme chore = ChoreScheme.Multiple, DispatchDirection direction = DispatchDirection.Both) {

			return DoUnregister(type, filter, handler, priority, chore, direction);
		}

		/// <summary>
		/// ChoreScheme.Multiple is fixed here, matching what RegisterHandler passes.
		/// </summary>
		public bool UnregisterHandler<T>(Action<T> action,
					object filter = null, HandlerPriority priority = HandlerPriority.Default,
					DispatchDirection direction = DispatchDirection.Both) {

			return DoUnregister(typeof(T), filter, action, (int)priority, ChoreScheme.Multiple, direction);
		}

		public bool UnregisterHandler<T>(Action<T> action,
					object filter, int priority, DispatchDirection direction) {

			return DoUnregister(typeof(T), filter, action, priority, ChoreScheme.Multiple, direction);
		}

		public bool UnregisterChainHandler<T>(Func<T, bool> action,
					object filter = null, HandlerPriority priority = HandlerPriority.Default,
					DispatchDirection direction = DispatchDirection.Both) {

			return DoUnregister(typeof(T), filter, action, (int)priority, ChoreScheme.Multiple, direction);
		}

		public bool UnregisterChainHandler<T>(Func<T, bool> action, object filter, int priority, DispatchDirection direction) {
			return DoUnregister(typeof(T), filter, action, priority, ChoreScheme.Multiple, direction);
		}

		public bool UnregisterChoreHandler<T>(Func<T, IEnumerator> action, object filter = null,
						HandlerPriority priority = HandlerPriority.Default,
						ChoreScheme chore = ChoreScheme.Multiple,
						DispatchDirection direction = DispatchDirection.Both) {

			return DoUnregister(typeof(T), filter, action, (int)priority, chore, direction);
		}

		public bool UnregisterChoreHandler<T>(Func<T, IEnumerator> action, object filter, int priority, ChoreScheme chore, DispatchDirection direction) {

			return DoUnregister(typeof(T), filter, action, priority, chore, direction);
		}

		/// <summary>
		/// Delegates are rebuilt from owner and method rather than stored; a new delegate over the
		/// same target and method is equal under Delegate.Equals. The filter is resolved by the
		/// same rules as RegisterMethods, so pass the advertisedFilter used at registration to
		/// compute the same filter.
		/// </summary>
		public void UnregisterMethods(object owner, object advertisedFilter = null) {
			var ownerType = owner.GetType();
			foreach (var method in ownerType.GetMethods(BindingFlags.Instance
			 | BindingFlags.Public | BindingFlags.NonPublic)) {

				var attr = method.GetAttribute<HandlerAttribute>(false);
				if(attr == null) {
					continue;
				}
			
				var parameterType = ParseMessageType(method, attr);
				if(parameterType == null) {
					continue;
				}
				
				var handler = CreateHandler(owner, method, parameterType);
				// Unbindable methods are skipped without a log here; RegisterMethods already
				// logged them as invalid.
				if(handler == null) {
					continue;
				}
				
				bool isReplyDispatching = attr.Direction == DispatchDirection.Reply;
				bool isBothDispatching = attr.Direction == DispatchDirection.Both;
				
				var filter = attr.Filter;
				if(isReplyDispatching && filter == null) {
					filter = owner;
				}

				if(isBothDispatching && advertisedFilter != null) {
					filter = advertisedFilter;
				}
				
				if(!DoUnregister(parameterType, filter, handler, attr.Priority, attr.Chore, attr.Direction)) {
					Debug.LogError("Dispatcher.UnregisterMethods(): Unregister Failed: " + ownerType.Name + "." + method.Name);
				}
			}
		}

		/// <summary>
		/// Uses the attribute filter unchanged, exactly as RegisterMethods&lt;T&gt; registered it.
		/// </summary>
		public void UnregisterMethods<T>() {
			var ownerType = typeof(T);
			foreach (var method in ownerType.GetMethods(BindingFlags.Static
			 | BindingFlags.Public | BindingFlags.NonPublic)) {

				var attr = method.GetAttribute<HandlerAttribute>(false);
				if(attr == null) {
					continue;
				}
			
				var parameterType = ParseMessageType(method, attr);
				if(parameterType == null) {
					continue;
				}
				
				var handler = CreateStaticHandler(method, parameterType);
				if(handler == null) {
					continue;
				}

				if(!DoUnregister(parameterType, attr.Filter, handler, attr.Priority, attr.Chore, attr.Direction)) {
					Debug.LogError("Dispatcher.UnregisterMethods(): Unregister Failed: " + ownerType.Name + "." + method.Name);
				}
			}
		}

		/// <summary>
		/// Installs a creator that constructs HandlerGroup&lt;T&gt; directly, which
		/// CreateHandlerGroup then uses instead of building the generic type by reflection. A
		/// second call for the same type keeps the first creator. Because the table is static, this
		/// affects every Dispatcher, but only for groups created afterwards.
		/// </summary>
		public void PrepareType<T>() where T : MessageBase {
			var parameterType = typeof(T);
			var groupCreator = groupCreators.GetOrDefault(parameterType);
			if(groupCreator == null) {
				groupCreator = () => new HandlerGroup<T>();
				groupCreators.Add(parameterType, groupCreator);
			}

			HandlerTypeStorage.Prepare<T>();
		}

		/// <summary>
		/// Stack enumeration starts at the top, so the innermost message being handled is printed
		/// first.
		/// </summary>
		public void DumpDispatchStack() {
			Debug.Log("Dispatcher.DumpDispatchStack(): " + dispatchStack.Count);
			foreach (var msg in dispatchStack) {
				Debug.Log("  " + msg.GetType().Name + " / " + msg.Subject + " / " + msg.Property);
			}
		}

		public void DumpAllHandlers() {
			Debug.Log("Dispatcher.DumpAllHandlers(): TypeCount: " + handlerGroups.Count);
			foreach (var pair in handlerGroups) {
				Debug.Log("  Type: " + pair.Key.Name);
				pair.Value.Dump();
			}
		}

		/// <summary>
		/// Only the header is logged when the type has no group.
		/// </summary>
		public void DumpHandler(Type type, object filter = null) {
			Debug.Log("Dispatcher.DumpHandler(): " + type.Name);
			var handlerGroup = handlerGroups.GetOrDefault(type);
			if(handlerGroup != null) {
				handlerGroup.Dump(filter);
			}
		}

		/// <summary>
		/// The group is looked up by the exact runtime type, so a group registered for a base type
		/// is not the one found for a derived message. Subject and Property are written only once a
		/// group exists; with no group, the message keeps its old values and false is returned. Any
		/// exception from handling is logged and reported as true.
		/// </summary>
		bool DoDispatch(MessageBase msg, object requestObject, object dispatchId, DispatchDirection direction) {
			try {
				var handlerGroup = handlerGroups.GetOrDefault(msg.GetType());
				if(handlerGroup == null) {
					return false;
				}

				msg.Subject = requestObject;
				msg.Property = dispatchId;
				dispatchStack.Push(msg);
				var result = handlerGroup.Handle(msg, direction);
				dispatchStack.Pop();
				return result;
			} catch (Exception ex) {
				Debug.LogException(ex);
				return true;
			}
		}

		/// <summary>
		/// The group is created and stored on the first registration for a type, so DoDispatch
		/// finds a group only for types that were registered at least once; the group's Register
		/// decides success.
		/// </summary>
		bool DoRegister(Type parameterType, object filter, object handler, int priority, ChoreScheme chore, DispatchDirection direction, bool once) {
			
			var handlerGroup = handlerGroups.GetOrDefault(parameterType);
			if(handlerGroup == null) {
				handlerGroup = CreateHandlerGroup(parameterType);
				handlerGroups.Add(parameterType, handlerGroup);
			}
			return handlerGroup.Register(filter, handler, priority, chore, direction, once);
		}

		/// <summary>
		/// False when the type has no group yet, without creating one.
		/// </summary>
		bool IsRegistered(Type parameterType, object filter, object handler, int priority, ChoreScheme chore, DispatchDirection direction) {
			var handlerGroup = handlerGroups.GetOrDefault(parameterType);
			return handlerGroup == null ? false : handlerGroup.IsRegistered(filter, handler, priority, chore, direction);
		}

		/// <summary>
		/// Requires exactly one parameter whose type fits the direction. Request and Reply need a
		/// RequestBase subclass; Both needs a MessageBase subclass that is not a RequestBase
		/// subclass. IsSubclassOf excludes the type itself, so a parameter typed exactly
		/// MessageBase or RequestBase is rejected. Failures are logged and return null; other
		/// direction values are not checked.
		/// </summary>
		Type ParseMessageType(MethodInfo method, HandlerAttribute attr) {
			var parameters = method.GetParameters();
			if(parameters.Length != 1) {
				Debug.LogError("Dispatcher.ParseMessageType(): Only 1 Parameter Required: " + method.DeclaringType.Name + "/" + method);
				return null;
			}

			var parameterType = parameters[0].ParameterType;
			if(attr.Direction == DispatchDirection.Request || attr.Direction == DispatchDirection.Reply) {
				if(!parameterType.IsSubclassOf(typeof(RequestBase))) {
					Debug.LogError("Dispatcher.ParseMessageType(): Request/Reply requires RequestBase type: " + method.DeclaringType.Name + "/" + method);
					return null;
				}
			} else if(attr.Direction == DispatchDirection.Both) {
				if(!parameterType.IsSubclassOf(typeof(MessageBase)) || parameterType.IsSubclassOf(typeof(RequestBase))) {
					Debug.LogError("Dispatcher.ParseMessageType(): [Handler] requires MessageBase type: " + method.DeclaringType.Name + "/" + method);
					return null;
				}
			}

			return parameterType;
		}

		/// <summary>
		/// Fallback when PrepareType was not called for the type: builds
		/// HandlerGroup&lt;parameterType&gt;, finds its public parameterless constructor and caches
		/// a creator that invokes it, so later groups and other dispatchers reuse that lookup.
		/// </summary>
		IHandlerGroup CreateHandlerGroup(Type parameterType) {
			var groupCreator = groupCreators.GetOrDefault(parameterType);
			if(groupCreator == null) {
				var groupType = typeof(HandlerGroup<>).MakeGenericType(parameterType);
				var constructor = groupType.GetConstructor(EmptyTypeArray);
				
				groupCreator = () => constructor.Invoke(null) as IHandlerGroup;
				groupCreators.Add(parameterType, groupCreator);
			}
			return groupCreator();
		}

		/// <summary>
		/// Passing false for throwOnBindFailure makes CreateDelegate return null instead of
		/// throwing when the method does not fit the chosen delegate type. E.g. a method returning
		/// int is neither bool nor IEnumerator, so Action&lt;T&gt; is tried, binding fails, and
		/// callers treat the null as an invalid signature.
		/// </summary>
		object CreateHandler(object owner, MethodInfo method, Type paramType) {
			if(method.ReturnType == typeof(bool)) {
				var boolFuncType = typeof(Func<,>).MakeGenericType(paramType, typeof(bool));
				return Delegate.CreateDelegate(boolFuncType, owner, method, false);
			}

			if(method.ReturnType == typeof(IEnumerator)) {
				var enumFuncType = typeof(Func<,>).MakeGenericType(paramType, typeof(IEnumerator));
				return Delegate.CreateDelegate(enumFuncType, owner, method, false);
			}

			var actionType = typeof(Action<>).MakeGenericType(paramType);
			return Delegate.CreateDelegate(actionType, owner, method, false);
		}

		/// <summary>
		/// Same selection by return type for static methods, using the CreateDelegate overload
		/// without a target object.
		/// </summary>
		object CreateStaticHandler(MethodInfo method, Type paramType) {
			if(method.ReturnType == typeof(bool)) {
				var boolFuncType = typeof(Func<,>).MakeGenericType(paramType, typeof(bool));
				return Delegate.CreateDelegate(boolFuncType, method, false);
			}

			if(method.ReturnType == typeof(IEnumerator)) {
				var enumFuncType = typeof(Func<,>).MakeGenericType(paramType, typeof(IEnumerator));
				return Delegate.CreateDelegate(enumFuncType, method, false);
			}

			var actionType = typeof(Action<>).MakeGenericType(paramType);
			return Delegate.CreateDelegate(actionType, method, false);
		}

		/// <summary>
		/// Returns false when no group exists for the type, and never creates one.
		/// </summary>
		bool DoUnregister(Type type, object filter, object handler, int priority, ChoreScheme chore, DispatchDirection direction) {
			var handlerGroup = handlerGroups.GetOrDefault(type);
			if(handlerGroup == null) {
				return false;
			}

			return handlerGroup.Unregister(filter, handler, priority, chore, direction);
		}
	}
	
	// Handler attribute
	[AttributeUsage(AttributeTargets.Method)]
	public class HandlerAttribute : Attribute {
		/// <summary>
		/// Constructors that omit a priority use 3000, and those that omit a chore use
		/// ChoreScheme.Multiple. Every public constructor ends in the four-argument one, which sets
		/// Direction to Both and Dump to false unless Dump is given.
		/// </summary>
		public HandlerAttribute()
		: this(null, 3000, ChoreScheme.Multiple) {}

		public HandlerAttribute(object Filter)
		: this(Filter, 3000, ChoreScheme.Multiple) {}

		public HandlerAttribute(HandlerPriority Priority)
		: this(null, Priority, ChoreScheme.Multiple) {}

		public HandlerAttribute(int Priority)
		: this(null, Priority, ChoreScheme.Multiple) {}

		public HandlerAttribute(ChoreScheme Chore)
		: this(null, 3000, Chore) {}				

		public HandlerAttribute(object Filter, HandlerPriority Priority)
		: this(Filter, Priority, ChoreScheme.Multiple) {}

		public HandlerAttribute(object Filter, int Priority)
		: this(Filter, Priority, ChoreScheme.Multiple) {}

		public HandlerAttribute(object Filter, ChoreScheme Chore)
		: this(Filter, 3000, Chore) {}

		public HandlerAttribute(HandlerPriority Priority, ChoreScheme Chore)
		: this(null, Priority, Chore) {}

		public HandlerAttribute(int Priority, ChoreScheme Chore)
		: this(null, Priority, Chore) {}

		/// <summary>
		/// The HandlerPriority value is cast to int here, so the attribute keeps only the numeric
		/// priority.
		/// </summary>
		public HandlerAttribute(object Filter, HandlerPriority Priority, ChoreScheme Chore)
		: this(Filter, (int)Priority, Chore, false) {}

		public HandlerAttribute(object Filter, int Priority, ChoreScheme Chore)
		: this(Filter, Priority, Chore, false) {}

		public HandlerAttribute(object Filter, int Priority, ChoreScheme Chore, bool Dump) {
			this.Filter = Filter;
			this.Priority = Priority;
			this.Chore = Chore;
			
			Direction = DispatchDirection.Both;
			this.Dump = Dump;
		}

		/// <summary>
		/// Only derived attributes reach this constructor, and it is the only one that sets a
		/// Direction other than Both, such as Request or Reply, which ParseMessageType then checks
		/// against RequestBase.
		/// </summary>
		protected HandlerAttribute(object Filter, DispatchDirection Direction, int Priority, ChoreScheme Chore, bool Dump) {
			this.Filter = Filter;
			this.Priority = Priority;
			this.Chore = Chore;
			
			this.Direction = Direction;
			this.Dump = Dump;
		}

		public object Filter {get; private set;}
		public int Priority {get; private set;}
		public ChoreScheme Chore {get; private set;}

		public DispatchDirection Direction {get; private set;}
		public bool Dump {get; private set;}
	}
}
