/*
 * Lazily creates one shared instance per state type T; each closed generic type has its own static
 * field.
 */
namespace Melvezo.StateMachine_p1 {
    public class SampleState<T> : SampleState where T : class, new() {
        private static T instance = null;
        public static T Instance {
            get {
                T a = instance;
                if (a == null) {
                    a = new T();
                    instance = a;
                }
                return a;
            }
        }
    }
}
