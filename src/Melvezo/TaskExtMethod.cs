/*
 * Adds ContinueWith overloads that run the continuation inside try/catch and log any exception
 * through Debug.LogError. The continuation runs whether the antecedent succeeded, faulted or was
 * canceled. Action overloads swallow the exception, so their returned task completes normally.
 * Func overloads rethrow it, so their returned task faults.
 */
using System;
using System.Threading.Tasks;
using System.Threading;

using UnityEngine;

namespace Melvezo
{
	public static class TaskExtMethod
	{
		public static Task ContinueWithCatch<T>(
			this Task<T> task, Action<Task<T>> continuation)
		{
			return task.ContinueWith(t =>
				{
					try
					{
						// Reading t.Result on a faulted antecedent throws inside this try, so that
						// failure is logged here too.
						continuation(t);
					}
					catch (System.Exception e)
					{
						Debug.LogError(e.ToString());
					}
				});
		}

		public static Task<TResult> ContinueWithCatch<TResult, T>(
			this Task<T> task, Func<Task<T>, TResult> continuation)
		{
			return task.ContinueWith(t =>
				{
					try
					{
						return continuation(t);
					}
					catch (System.Exception e)
					{
						Debug.LogError(e.ToString());
						// throw; keeps the original stack trace and faults the returned task.
						throw;
					}
				});
		}

		public static Task<T> ContinueWithCatch<T>(
			this Task task, Func<Task, T> continuation)
		{
			return task.ContinueWith(t =>
				{
					try
					{
						return continuation(t);
					}
					catch (System.Exception e)
					{
						Debug.LogError(e.ToString());
						throw;
					}
				});
		}

		public static Task<T> ContinueWithCatch<T>(
			this Task task, Func<Task, T> continuation, CancellationToken ct)
		{
			// If ct is canceled before the antecedent finishes, the returned task is canceled and
			// the continuation never runs.
			return task.ContinueWith(t =>
				{
					try
					{
						return continuation(t);
					}
					catch (System.Exception e)
					{
						Debug.LogError(e.ToString());
						throw;
					}
				},
				ct);
		}

		public static Task ContinueWithCatch(
			this Task task, Action<Task> continuation)
		{
			return task.ContinueWith(t =>
				{
					try
					{
						continuation(t);
					}
					catch (System.Exception e)
					{
						Debug.LogError(e.ToString());
					}
				});
		}

		public static Task ContinueWithCatch(
			this Task task, Action<Task> continuation, CancellationToken ct)
		{
			return task.ContinueWith(t =>
				{
					try
					{
						continuation(t);
					}
					catch (System.Exception e)
					{
						Debug.LogError(e.ToString());
					}
				},
				ct);
		}
	}
}
