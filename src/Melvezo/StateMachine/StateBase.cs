/*
 * Base state whose empty hooks derived states override; ContextBase sets Context when it first
 * creates the state.
 */
namespace Melvezo.StateMachine {
    public class StateBase<TContext> : IBasicSMInput {
        public TContext Context;

        public virtual void Entered() { }
        public virtual void Update() { }
        public virtual void Leaving() { }
    }
}
