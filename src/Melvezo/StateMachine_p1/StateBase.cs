/*
 * Context is static, so every state built on the same TContext shares one value, and the last
 * SetContext call wins for all of them.
 */
namespace Melvezo.StateMachine_p1 {
    public class StateBase<TContext> : IBasicSMInput {
        public static TContext Context;
        public void SetContext(TContext context) {
            Context = context;
        }
        public virtual void Entered() { }
        public virtual void Update() { }
        public virtual void Leaving() { }

    }
}
