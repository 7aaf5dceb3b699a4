/*
 * Holds one shared static instance each of the logger, packet pool, watcher, dev command manager
 * and debug server channel, and routes logging through the logger. Initialize starts the logger
 * and then registers the command manager and watcher with the game system. Cleanup undoes the
 * registrations in reverse order and then cleans up the logger. LateUpdate forwards to the
 * watcher. Every Log overload passes LogSource.DebugSystem, a level and a scope to one logger
 * call, formatting the message first when arguments are given.
 */
using System;
using UnityEngine;
using System.Xml;

namespace Melvezo
{
    public class DebugSystem
    {
        /// <summary>
        /// Static initializers build these objects the first time the class is touched, so they
        /// already exist before Initialize; Initialize and Cleanup only wire them to the game
        /// system and tear that down.
        /// </summary>
        public    static Logger               logger = new Logger();
        public    static PacketPool           packetPool = new PacketPool();
        public    static Watcher              watcher = new Watcher();
        public    static DevCommandManager    devCommandManager = new DevCommandManager();
        public    static DebugServerChannel   debugServerChannel = new DebugServerChannel();
        

        //===== Control ====================================================
        public static void Initialize()
        {
            logger.Initialize();
            

            // Passes the objects themselves to the game system's RegisterMethods; the command
            // manager is the one carrying the [Handler] methods for command-line and refresh
            // messages.
            GameSystem.s_instance.RegisterMethods(devCommandManager);
            GameSystem.s_instance.RegisterMethods(watcher);
        }
        

        public static void Cleanup()
        {
            // Unregistration runs in the reverse of the registration order, and the logger is
            // cleaned up last.
            GameSystem.s_instance.UnregisterMethods(watcher);
            GameSystem.s_instance.UnregisterMethods(devCommandManager);
            logger   .Cleanup();
        }

        public static void LateUpdate()
        {
            watcher.LateUpdate();
        }

        //===== Log ========================================================
        public static void Log(string message)
        {
            // Overloads without a scope argument pass Null.Value as the scope.
            logger.Log(LogSource.DebugSystem, LogLevel.Info, Null.Value, message);
        }

        public static void Log(string message, params object[] args)
        {
            // string.Format runs here, before the logger sees anything, so a bad format string
            // throws from this call; for example "{1}" with a single argument raises
            // FormatException.
            logger.Log(LogSource.DebugSystem, LogLevel.Info, Null.Value, string.Format(message, args));
        }

        public static void Log(object scope, string message)
        {
            logger.Log(LogSource.DebugSystem, LogLevel.Info, scope, message);
        }

        public static void Log(object scope, string message, params object[] args)
        {
            logger.Log(LogSource.DebugSystem, LogLevel.Info, scope, string.Format(message, args));
        }

        public static void LogWarning(string message)
        {
            logger.Log(LogSource.DebugSystem, LogLevel.Warning, Null.Value, message);
        }

        public static void LogWarning(string message, params object[] args)
        {
            logger.Log(LogSource.DebugSystem, LogLevel.Warning, Null.Value, string.Format(message, args));
        }

        public static void LogWarning(object scope, string message)
        {
            logger.Log(LogSource.DebugSystem, LogLevel.Warning, scope, message);
        }

        public static void LogWarning(object scope, string message, params object[] args)
        {
            logger.Log(LogSource.DebugSystem, LogLevel.Warning, scope, string.Format(message, args));
        }

        public static void LogError(string message)
        {
            logger.Log(LogSource.DebugSystem, LogLevel.Error, Null.Value, message);
        }

        public static void LogError(string message, params object[] args)
        {
            logger.Log(LogSource.DebugSystem, LogLevel.Error, Null.Value, string.Format(message, args));
        }

        public static void LogError(object scope, string message)
        {
            logger.Log(LogSource.DebugSystem, LogLevel.Error, scope, message);
        }

        public static void LogError(object scope, string message, params object[] args)
        {
            logger.Log(LogSource.DebugSystem, LogLevel.Error, scope, string.Format(message, args));
        }

        public static void LogCritical(string message)
        {
            logger.Log(LogSource.DebugSystem, LogLevel.Critical, Null.Value, message);
        }

        public static void LogCritical(string message, params object[] args)
        {
            logger.Log(LogSource.DebugSystem, LogLevel.Critical, Null.Value, string.Format(message, args));
        }

        public static void LogCritical(object scope, string message)
        {
            logger.Log(LogSource.DebugSystem, LogLevel.Critical, scope, message);
        }

        public static void LogCritical(object scope, string message, params object[] args)
        {
            logger.Log(LogSource.DebugSystem, LogLevel.Critical, scope, string.Format(message, args));
        }

        public static void LogException(Exception e)
        {
            // No level is passed for exceptions; the logger's exception overload takes only the
            // source, the scope and the exception.
            logger.Log(LogSource.DebugSystem, Null.Value, e);
        }

        public static void LogException(object scope, Exception e)
        {
            logger.Log(LogSource.DebugSystem, scope, e);
        }

        public static void CrashScreenText(string text)
        {
            // Sends text to the crash screen directly and does not go through the logger.
            CrashScreen.Print(text);
        }
    }
}
