/*
 * Checks whether a Type is built from List<> or Dictionary<,> exactly; subclasses and interface
 * types return false.
 */
using System;
using System.Collections.Generic;

namespace Melvezo
{
    public static class TypeExtMethod
    {
        public static bool IsList(this Type type)
        {
            if (!type.IsGenericType) return false;
            Type generic_type = type.GetGenericTypeDefinition();
            // List<int> and the open typeof(List<>) both return true, since the open type is its
            // own definition.
            return generic_type == typeof(List<>);
        }

        public static bool IsDictionary(this Type type)
        {
            if (!type.IsGenericType) return false;
            Type generic_type = type.GetGenericTypeDefinition();
            return generic_type == typeof(Dictionary<,>);
        }
    }
} // namespace Melvezo
