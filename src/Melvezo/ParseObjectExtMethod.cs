/*
 * Returns the value at key as T, ignoring whether TryGetValue found it, so a miss yields whatever
 * the out parameter holds.
 */
using Parse;

namespace Melvezo
{
    public static class ParseObjectExtMethod
    {
        public static T GetOrDefault<T>(this ParseObject obj, string key)
        {
            T value;
            obj.TryGetValue<T>(key, out value);

            return value;
        }
    }
}
