/*
 * Reflection shortcuts for custom attributes; inherit is passed straight to GetCustomAttributes,
 * and matches include attribute types derived from TAttribute.
 */
using System;
using System.Linq;
using System.Reflection;

namespace Melvezo
{
    public static class MemberInfoExtMethod
    {
        public static bool HasAttribute<TAttribute>(this MemberInfo info, bool inherit = false)
        {
            return info.GetCustomAttributes(typeof(TAttribute), inherit).Length > 0;
        }

        public static TAttribute GetAttribute<TAttribute>(this MemberInfo info, bool inherit = false) where TAttribute : Attribute
        {
            object[] attributes = info.GetCustomAttributes(typeof(TAttribute), inherit);

            // When several match, the first is returned; none gives null.
            return attributes.FirstOrDefault() as TAttribute;
        }
    }
}
