/*
 * Generic state-machine context that keeps the current and previous state and creates each state
 * type at most once, caching it by its Type. The constructor enters InitialState immediately.
 * After that, SwitchTo calls Leaving on the old state before calling Entered on the new one.
 */
using System;
using System.Collections.Generic;

namespace Melvezo.StateMachine {
    public abstract class ContextBase<TState, TContext> where TState : StateBase<TContext> where TContext : class {
        protected abstract TState InitialState { get; }

        protected TState CurrentState;
        protected TState PrevState;
        Dictionary<Type, TState> stateMap = new Dictionary<Type, TState>();

        protected ContextBase() {
            CurrentState = InitialState;
            CurrentState.Entered();
        }

        public void SwitchTo<T>() where T : TState, new() {
            CurrentState.Leaving();
            PrevState = CurrentState;
            CurrentState = GetState<T>();
            CurrentState.Entered();
        }

        protected TState GetState<T>() where T : TState, new() {
            var state = stateMap.GetOrDefault(typeof(T));
            if (state == null) {
                state = new T();
                // The as cast yields null when the concrete context does not derive from TContext,
                // and in that case the state sees a null Context.
                state.Context = this as TContext;
                stateMap.Add(typeof(T), state);
            }
            return state;
        }
    }
}
