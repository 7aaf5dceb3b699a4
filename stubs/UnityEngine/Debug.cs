// Stand-in for UnityEngine.Debug: log lines go to the registered log callback and to stdout ([Log] ...); WATERTOSS_QUIET_LOG=1 silences stdout.
using System;

namespace UnityEngine
{
    public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }

    public static partial class Debug
    {
        static bool inCallback;

        public static void Log(object message) { Write(LogType.Log, message); }
        public static void LogWarning(object message) { Write(LogType.Warning, message); }
        public static void LogError(object message) { Write(LogType.Error, message); }
        public static void LogException(Exception exception)
        {
            string trace = exception.StackTrace ?? "";
            string top = trace.Split('\n')[0].Trim();
            Emit(LogType.Exception, exception.GetType().Name + ": " + exception.Message, trace, top.Length > 0 ? " (" + top + ")" : "");
        }

        static void Write(LogType type, object message)
        {
            string text = message == null ? "Null" : message.ToString();
            bool wanted = (Application.logCallback != null || EngineLoop.Logged != null) && !inCallback;
            Emit(type, text, wanted ? new System.Diagnostics.StackTrace(2, false).ToString() : "", "");
        }

        static void Emit(LogType type, string text, string stackTrace, string where)
        {
            if (Environment.GetEnvironmentVariable("WATERTOSS_QUIET_LOG") != "1")
                Console.WriteLine("[" + type + "] " + text + where);
            if (inCallback) return;
            inCallback = true;
            try
            {
                var observer = EngineLoop.Logged;
                if (observer != null) observer(text, stackTrace, type);
                var cb = Application.logCallback;
                if (cb != null) cb(text, stackTrace, type);
            }
            catch (Exception e) { Console.WriteLine("[Exception] in log callback: " + e); }
            finally { inCallback = false; }
        }
    }
}
