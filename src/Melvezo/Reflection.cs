/*
 * Reads, writes and calls members by name through reflection. Methods that take a T instance work
 * on that object's runtime type, and the static forms work on typeof(T) itself. Lookups include
 * public and non-public members, and reads try a field before a property of the same name. A
 * missing member gives a default value, false, or no change, except in Invoke, which throws when
 * no method matches. InheritFrom answers type-relation questions without touching instances.
 */
using System;
using System.Reflection;
using UnityEngine;

namespace Melvezo
{
    /// <summary>
    /// Non-generic shorthand with T as object, so the instance methods accept any object and the
    /// static-member forms look on System.Object itself.
    /// </summary>
    public class Reflection : Reflection<object>
    {
    }

    /// <summary>
    /// 리플렉션 도우미
    /// </summary>
    public class Reflection<T>
    {
        /// <summary>
        /// 전체 조회용 속성
        /// </summary>
        private const BindingFlags ALL_FLAGS = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static;

        /// <summary>
        /// 정적 조회용 속성
        /// </summary>
        private const BindingFlags STATIC_FLAGS = BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;

        /// <summary>
        /// 상속받았는지 확인
        /// </summary>
        public static bool InheritFrom<Base>(Type derived)
        {
            // A type counts as inheriting from itself. IsSubclassOf is false for interfaces, so
            // InheritFrom<IFoo>(typeof(Foo)) stays false even when Foo implements IFoo.
            var baseType = typeof(Base);
            if (derived == baseType)
            {
                return true;
            }

            return derived.IsSubclassOf(baseType);
        }

        /// <summary>
        /// 상속받았는지 확인
        /// </summary>
        public static bool InheritFrom<Base, Derived>()
        {
            // Compile-time form: InheritFrom<object, string>() is true because string derives from
            // object.
            return InheritFrom<Base>(typeof(Derived));
        }

        /// <summary>
        /// 메소드 정보 가져오기
        /// </summary>
        public static MethodInfo[] GetMethods(T t)
        {
            // Works on t's runtime type, so a T of object still lists the methods of the actual
            // class, including private and static ones.
            return t.GetType().GetMethods(ALL_FLAGS);
        }

        /// <summary>
        /// 메소드 정보 가져오기
        /// </summary>
        public static MethodInfo GetMethod(T t, string name)
        {
            // GetMethod by name alone throws AmbiguousMatchException when the name is overloaded;
            // Invoke instead picks the overload by argument types.
            var type = t.GetType();
            return type.GetMethod(name, ALL_FLAGS);
        }

        /// <summary>
        /// 변수의 값을 가져온다.
        /// </summary>
        public static U Get<U>(T t, string name)
        {
            var type = t.GetType();

            // A field wins over a property of the same name. When neither exists the result is
            // default(U), for example 0 for int, which a caller cannot tell apart from a stored
            // zero.
            var field = type.GetField(name, ALL_FLAGS);
            if (field != null)
            {
                // The cast unboxes exactly, so Get<long> on an int field throws
                // InvalidCastException instead of widening.
                return (U)field.GetValue(t);
            }

            var prop = type.GetProperty(name, ALL_FLAGS);
            if (prop != null)
            {
                return (U)prop.GetValue(t, null);
            }

            return default(U);
        }

        /// <summary>
        /// 변수의 값을 가져온다.
        /// </summary>
        public static object Get(T t, string name)
        {
            var type = t.GetType();

            // Same lookup as Get<U>, but returns the boxed value, or null when no field or
            // property matches.
            var field = type.GetField(name, ALL_FLAGS);
            if (field != null)
            {
                return field.GetValue(t);
            }

            var prop = type.GetProperty(name, ALL_FLAGS);
            if (prop != null)
            {
                return prop.GetValue(t, null);
            }

            return null;
        }

        /// <summary>
        /// 정적 변수의 값을 가져온다.
        /// </summary>
        public static U Get<U>(string name)
        {
            // Static form: looks on typeof(T), not on any instance. STATIC_FLAGS excludes instance
            // members, so an instance field of that name is not found and default(U) comes back.
            var type = typeof(T);

            var field = type.GetField(name, STATIC_FLAGS);
            if (field != null)
            {
                // The type object is passed as the target; for a static field the target is
                // ignored.
                return (U)field.GetValue(type);
            }

            var prop = type.GetProperty(name, STATIC_FLAGS);
            if (prop != null)
            {
                return (U)prop.GetValue(type, null);
            }

            return default(U);
        }

        /// <summary>
        /// 변수의 실존여부 확인
        /// </summary>
        public static bool Contains(T t, string name)
        {
            var type = t.GetType();

            // Checks fields, then properties, then any method with that name, so a single overload
            // is enough to return true.
            var field = type.GetField(name, ALL_FLAGS);
            if (field != null)
            {
                return true;
            }

            var prop = type.GetProperty(name, ALL_FLAGS);
            if (prop != null)
            {
                return true;
            }

            // GetMethod by name would throw on overloads, so the full method list is scanned with
            // Array.Find instead.
            var method = Array.Find(type.GetMethods(ALL_FLAGS), m => m.Name == name);
            if (method != null)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// 변수의 실존여부 확인
        /// </summary>
        public static bool Contains(string name)
        {
            var type = typeof(T);

            // Static counterpart on typeof(T) that counts only static members; for example,
            // Contains("Empty") on Reflection<string> finds the static String.Empty field.
            var field = type.GetField(name, STATIC_FLAGS);
            if (field != null)
            {
                return true;
            }

            var prop = type.GetProperty(name, STATIC_FLAGS);
            if (prop != null)
            {
                return true;
            }

            var method = Array.Find(type.GetMethods(STATIC_FLAGS), m => m.Name == name);
            if (method != null)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// 변수의 값을 설정한다.
        /// </summary>
        public static void Set(T t, string name, object value, bool isSafe)
        {
            var type = t.GetType();
            // GetMember on a derived type does not return private members declared in its base
            // classes. The loop therefore climbs BaseType until some type declares a field or
            // property with this name.
            var infos = type.GetMember(name, MemberTypes.Field | MemberTypes.Property, ALL_FLAGS);

            while (type != null)
            {
                if (0 < infos.Length)
                {
                    break;
                }

                type = type.BaseType;
                // Passing System.Object with no match leaves everything untouched and returns
                // without error.
                if (type == null)
                {
                    return;
                }

                infos = type.GetMember(name, MemberTypes.Field | MemberTypes.Property, ALL_FLAGS);
            }

            // infos[0] comes from the most derived type that declares the name.
            switch (infos[0].MemberType)
            {
                case MemberTypes.Property:
                    {
                        var prop = (PropertyInfo)(infos[0]);
                        if (isSafe == false)
                        {
                            // Without isSafe the value goes straight to SetValue, which throws
                            // ArgumentException when the value cannot be converted to the property
                            // type.
                            prop.SetValue(t, value, null);
                        }
                        else
                        {
                            // With isSafe set, value must not be null. Only int or double into a
                            // float member, float into a double member, and float or double into a
                            // member that accepts an int or long, are converted. Any other mismatch
                            // is silently ignored.
                            var valueType = value.GetType();
                            var propType = prop.PropertyType;
                            if (valueType == propType)
                            {
                                prop.SetValue(t, value, null);
                            }
                            else if (propType == typeof(float))
                            {
                                if (value is int)
                                {
                                    // Example: an int 3 becomes 3f, while a long 3L matches
                                    // neither test and leaves the property as it was.
                                    prop.SetValue(t, (float)(int)value, null);
                                }
                                else if (value is double)
                                {
                                    prop.SetValue(t, (float)(double)value, null);
                                }
                            }
                            else if (propType == typeof(double))
                            {
                                if (value is float)
                                {
                                    prop.SetValue(t, (double)(float)value, null);
                                }
                            }
                            else if (propType == typeof(long) || propType.IsAssignableFrom(typeof(int)))
                            {
                                // This branch also matches object and interfaces that int
                                // implements, such as IComparable, because
                                // IsAssignableFrom(typeof(int)) is true for them.
                                if (value is float)
                                {
                                    // The cast truncates toward zero: 2.7f is stored as 2, and
                                    // -2.7f as -2.
                                    prop.SetValue(t, (int)(float)value, null);
                                }
                                else if (value is double)
                                {
                                    prop.SetValue(t, (int)(double)value, null);
                                }
                            }
                        }

                        break;
                    }

                case MemberTypes.Field:
                    {
                        var field = (FieldInfo)(infos[0]);
                        if (isSafe == false)
                        {
                            field.SetValue(t, value);
                        }
                        else
                        {
                            // Fields follow the same rules as properties above; a null value makes
                            // GetType throw NullReferenceException here.
                            var valueType = value.GetType();
                            var fieldType = field.FieldType;
                            if (valueType == fieldType)
                            {
                                field.SetValue(t, value);
                            }
                            else if (fieldType == typeof(float))
                            {
                                if (value is int)
                                {
                                    field.SetValue(t, (float)(int)value);
                                }
                                else if (value is double)
                                {
                                    field.SetValue(t, (float)(double)value);
                                }
                            }
                            else if (fieldType == typeof(double))
                            {
                                if (value is float)
                                {
                                    field.SetValue(t, (double)(float)value);
                                }
                            }
                            else if (fieldType == typeof(long) || fieldType.IsAssignableFrom(typeof(int)))
                            {
                                if (value is float)
                                {
                                    field.SetValue(t, (int)(float)value);
                                }
                                else if (value is double)
                                {
                                    // Example: 9.99 as a double in an int field becomes 9.
                                    field.SetValue(t, (int)(double)value);
                                }
                            }
                        }

                        break;
                    }
            }
        }

        /// <summary>
        /// 변수의 값을 설정한다.
        /// </summary>
        public static void Set(T t, string name, object value)
        {
            Set(t, name, value, false);
        }

        /// <summary>
        /// 정적 변수의 값을 설정한다.
        /// </summary>
        public static void Set(string name, object value)
        {
            var type = typeof(T);

            // Static Set looks up with ALL_FLAGS, unlike static Get. A field is tried before a
            // property, and if neither matches nothing is assigned.
            var field = type.GetField(name, ALL_FLAGS);
            if (field != null)
            {
                field.SetValue(type, value);
                return;
            }

            var prop = type.GetProperty(name, ALL_FLAGS);
            if (prop != null)
            {
                prop.SetValue(type, value, null);
                return;
            }
        }

        /// <summary>
        /// 함수를 실행시킨다.
        /// </summary>
        public static object Invoke(T t, string name, params object[] parameters)
        {
            var type = t.GetType();

            // Argument types choose the overload, so every argument must be non-null;
            // parameters[i].GetType() throws on null.
            var classes = new Type[parameters.Length];
            for (int i = 0; i < classes.Length; ++i)
            {
                classes[i] = parameters[i].GetType();
            }

            // When no method matches, method is null and the next line throws
            // NullReferenceException.
            var method = type.GetMethod(name, ALL_FLAGS, Type.DefaultBinder, classes, null);
            return method.Invoke(t, parameters);
        }

        /// <summary>
        /// 함수를 실행시킨다.
        /// </summary>
        public static U Invoke<U>(T t, string name, params object[] parameters)
        {
            // Casts the boxed result. A void method returns null from Invoke, which becomes null
            // for a reference-type U but throws for a value-type U.
            return (U)Invoke(t, name, parameters);
        }

        /// <summary>
        /// 함수를 실행시킨다.
        /// </summary>
        public static object Invoke(string name, params object[] parameters)
        {
            var type = typeof(T);

            var classes = new Type[parameters.Length];
            for (int i = 0; i < classes.Length; ++i)
            {
                classes[i] = parameters[i].GetType();
            }

            // Static form: searches typeof(T) with ALL_FLAGS and passes the type object as the
            // target, which is ignored for a static method.
            var method = type.GetMethod(name, ALL_FLAGS, Type.DefaultBinder, classes, null);
            return method.Invoke(type, parameters);
        }

        /// <summary>
        /// 함수를 실행시킨다.
        /// </summary>
        public static U Invoke<U>(string name, params object[] parameters)
        {
            return (U)Invoke(name, parameters);
        }

        /// <summary>
        /// 생성자를 실행시킨다.
        /// </summary>
        public static T New(params object[] param)
        {
            var type = typeof(T);
            // The constructor is matched on the runtime types of param; for example, New(5, "a")
            // looks for an (int, string) constructor. A null entry throws at GetType.
            var types = new Type[param.Length];
            for (int i = 0; i < param.Length; ++i)
            {
                types[i] = param[i].GetType();
            }

            // This GetConstructor overload sees only public instance constructors, so a private
            // constructor gives default(T) just like a missing one.
            var info = type.GetConstructor(types);
            if (info == null)
            {
                return default(T);
            }

            return (T)info.Invoke(param);
        }
    }
}
