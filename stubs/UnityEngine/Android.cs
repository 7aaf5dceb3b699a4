// Stand-in for UnityEngine's Android bridge (AndroidJavaClass/Object, AndroidJNI, AndroidJNIHelper, jvalue): no Java VM here; calls are recorded, printed and answer default values.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public partial class AndroidJavaException : Exception
    {
    }

    public partial struct jvalue
    {
        public bool z;
        public IntPtr l;
    }

    public partial class AndroidJavaObject : IDisposable
    {
        /// <summary>Every call taken, as "class.method(args)", in order.</summary>
        public static readonly List<string> Calls = new List<string>();
        internal readonly string className;
        internal AndroidJavaObject(string className) { this.className = className; }

        internal static void Record(string what) { Calls.Add(what); Console.WriteLine("Android: " + what); }
        protected void Record(string method, object[] args)
        {
            Record(className + "." + method + "(" + string.Join(", ", (args ?? new object[0]).Select(a => a == null ? "null" : a.ToString())) + ")");
        }
        public void CallStatic(string methodName, params object[] args) { Record(methodName, args); }
        /// <summary>
        /// No Java runs here, so every result is default(ReturnType); Unity's version calls the
        /// static Java method and converts what it returns.
        /// </summary>
        public ReturnType CallStatic<ReturnType>(string methodName, params object[] args) { Record(methodName, args); return default(ReturnType); }
        /// <summary>
        /// Always IntPtr.Zero here, where Unity returns the Java class reference.
        /// </summary>
        public IntPtr GetRawClass() { return IntPtr.Zero; }
        public void Dispose() { }
    }

    public partial class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className) { }
    }

    public static partial class AndroidJNI
    {
        public static IntPtr GetStaticMethodID(IntPtr clazz, string name, string sig) { AndroidJavaObject.Record("JNI.GetStaticMethodID(" + name + ", " + sig + ")"); return IntPtr.Zero; }
        public static void CallStaticVoidMethod(IntPtr clazz, IntPtr methodID, jvalue[] args) { AndroidJavaObject.Record("JNI.CallStaticVoidMethod(" + (args == null ? 0 : args.Length) + " args)"); }
        public static IntPtr NewStringUTF(string bytes) { return IntPtr.Zero; }
    }

    public static partial class AndroidJNIHelper
    {
        public static IntPtr ConvertToJNIArray(Array array) { return IntPtr.Zero; }
    }
}
