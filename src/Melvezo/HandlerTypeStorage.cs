/*
 * Maps each message type registered through Prepare<T> to three delegate types: a plain handler
 * (Action<T>), a chain handler returning bool, and a chore returning IEnumerator. Callers holding
 * only a runtime Type can then look these up.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Melvezo
{
	public class HandlerTypeStorage
	{
		static Dictionary<Type, Type> handlerTypes = new Dictionary<Type, Type>();
		static Dictionary<Type, Type> chainTypes = new Dictionary<Type, Type>();
		static Dictionary<Type, Type> choreTypes = new Dictionary<Type, Type>();

		/// <summary>
		/// Calling this again for the same T just overwrites the three entries with identical
		/// values.
		/// </summary>
		public static void Prepare<T>()
		{
			handlerTypes[typeof(T)] = typeof(Action<T>);
			chainTypes[typeof(T)] = typeof(Func<T, bool>);
			choreTypes[typeof(T)] = typeof(Func<T, IEnumerator>);
		}

		public static Type GetHandlerType(Type messageType)
		{
			return handlerTypes.GetOrDefault<Type, Type>(messageType);
		}

		public static Type GetChainHandlerType(Type messageType)
		{
			return chainTypes.GetOrDefault<Type, Type>(messageType);
		}

		public static Type GetChoreHandlerType(Type messageType)
		{
			return choreTypes.GetOrDefault<Type, Type>(messageType);
		}
	}
}
