/*
 * Routes log entries to a list of listeners. Logger drops entries below MinimumLevel or on a
 * silenced channel, and passes the rest to each listener in the order the listeners were added.
 * The Log, LogWarning, LogError and LogCritical overloads fix the source as DebugSystem and set
 * the level. Exceptions take a separate path that skips the level filter. Initialize hooks the
 * engine log callback, so engine output comes back in as LogSource.Unity entries. The listeners in
 * this file echo entries to the engine console, keep them in memory, write formatted lines to a
 * file, or dispatch message objects, and each Register helper attaches a new listener to
 * DebugSystem.logger.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;

using UnityEngine;

using Debug = UnityEngine.Debug;

namespace Melvezo
{
    public class Logger
    {
        //--------
        // Public Variables
        //--------
        public LogLevel MinimumLevel;
        /// <summary>
        /// Maps a channel object to whether it is silenced; ConfigureChannel fills it and stores a
        /// null channel under Null.Value.
        /// </summary>
        public Dictionary<object, bool>  Silences = new Dictionary<object, bool>();
        /// <summary>
        /// Whether UnityLogger echoes entries to the engine console.
        /// </summary>
        public bool EnableUnityLogToConsole = true;
        /// <summary>
        /// Whether engine log output is taken in through UnityLogCallback.
        /// </summary>
        public bool EnableLogCapture = true;

        //--------
        // Private Variables
        //--------
        private List<IListener> listeners = new List<IListener>();


        //--------
        // Constructor / Destructor
        //--------
        public Logger()
        {

        }


        //--------
        // Public Methods
        //--------
        public void Initialize()
        {
            // After this call every engine log message passes through UnityLogCallback, so
            // EnableLogCapture decides whether it reaches the listeners.
            Application.RegisterLogCallback(UnityLogCallback);
        }

        /// <summary>
        /// Lets each listener release its resources and then empties the list, so listeners must be
        /// added again before later entries can reach them.
        /// </summary>
        public void Cleanup()
        {
            int listenerCount = listeners.Count;
            for (int i = 0; i < listenerCount; ++i)
            listeners[i].Cleanup();
            listeners.Clear();
        }

        /// <summary>
        /// Entries with no channel use Null.Value as their channel, which is the same key
        /// ConfigureChannel uses for null.
        /// </summary>
        public void Log(string message)
        {
            Log(LogSource.DebugSystem, LogLevel.Info, Null.Value, message);
        }

        /// <summary>
        /// string.Format runs before the level check in the core Log, so the formatting cost is
        /// paid even for dropped entries, and a format string that does not match args throws
        /// FormatException here.
        /// </summary>
        public void Log(string format, params object[] args)
        {
            Log(LogSource.DebugSystem, LogLevel.Info, Null.Value, string.Format(format, args));
        }

        public void Log(object channel, string message)
        {
            Log(LogSource.DebugSystem, LogLevel.Info, channel, message);
        }

        public void Log(object channel, string format, params object[] args)
        {
            Log(LogSource.DebugSystem, LogLevel.Info, channel, string.Format(format, args));
        }

        public void LogWarning(string message)
        {
            Log(LogSource.DebugSystem, LogLevel.Warning, Null.Value, message);
        }

        public void LogWarning(string format, params object[] args)
        {
            Log(LogSource.DebugSystem, LogLevel.Warning, Null.Value, string.Format(format, args));
        }

        public void LogWarning(object channel, string message)
        {
            Log(LogSource.DebugSystem, LogLevel.Warning, channel, message);
        }

        public void LogWarning(object channel, string format, params object[] args)
        {
            Log(LogSource.DebugSystem, LogLevel.Warning, channel, string.Format(format, args));
        }

        public void LogError(string message)
        {
            Log(LogSource.DebugSystem, LogLevel.Error, Null.Value, message);
        }

        public void LogError(string format, params object[] args)
        {
            Log(LogSource.DebugSystem, LogLevel.Error, Null.Value, string.Format(format, args));
        }

        public void LogError(object channel, string message)
        {
            Log(LogSource.DebugSystem, LogLevel.Error, channel, message);
        }

        public void LogError(object channel, string format, params object[] args)
        {
            Log(LogSource.DebugSystem, LogLevel.Error, channel, string.Format(format, args));
        }

        public void LogCritical(string message)
        {
            Log(LogSource.DebugSystem, LogLevel.Critical, Null.Value, message);
        }

        public void LogCritical(string format, params object[] args)
        {
            Log(LogSource.DebugSystem, LogLevel.Critical, Null.Value, string.Format(format, args));
        }

        public void LogCritical(object channel, string message)
        {
            Log(LogSource.DebugSystem, LogLevel.Critical, channel, message);
        }

        public void LogCritical(object channel, string format, params object[] args)
        {
            Log(LogSource.DebugSystem, LogLevel.Critical, channel, string.Format(format, args));
        }

        /// <summary>
        /// Logs under Null.Value, like the other overloads that take no channel.
        /// </summary>
        public void LogException(Exception e)
        {
            Log(LogSource.DebugSystem, Null.Value, e);
        }

        public void LogException(object channel, Exception e)
        {
            Log(LogSource.DebugSystem, channel, e);
        }

        /// <summary>
        /// Every text overload ends here. A level that compares below MinimumLevel returns first,
        /// then a channel whose Silences lookup gives true; otherwise every listener gets the
        /// entry.
        /// </summary>
        public void Log(LogSource source, LogLevel level, object channel, string message)
        {
            if (level < MinimumLevel)
            return;

            if (Silences.GetOrDefault(channel))
            return;

            // The count is read once, so a listener added during this loop is not called for the
            // current entry.
            int listenerCount = listeners.Count;
            for (int i = 0; i < listenerCount; ++i)
            listeners[i].Log(source, level, channel, message);
        }

        /// <summary>
        /// Path for exceptions: MinimumLevel is not consulted and only the channel silence check
        /// applies before each listener's LogException runs.
        /// </summary>
        public void Log(LogSource source, object channel, Exception e)
        {
            if (Silences.GetOrDefault(channel))
            return;

            int listenerCount = listeners.Count;
            for (int i = 0; i < listenerCount; ++i)
            listeners[i].LogException(source, channel, e);
        }

        /// <summary>
        /// There is no duplicate check, so adding the same listener twice makes it receive every
        /// entry twice.
        /// </summary>
        public void AddListener(IListener listener)
        {
            listeners.Add(listener);
        }

        /// <summary>
        /// Removes the first matching entry, and returns false when the listener was never added.
        /// </summary>
        public bool RemoveListener(IListener listener)
        {
            return listeners.Remove(listener);
        }

        /// <summary>
        /// Returns the first listener that is a T, in the order added, or null when there is none;
        /// for example FindLogger&lt;FileLogger&gt;() gives the earliest registered FileLogger.
        /// </summary>
        public T FindLogger<T>() where T : class
        {
            int count = listeners.Count;
            for (int i = 0; i < count; ++i)
            {
                T logger = listeners[i] as T;
                if (logger != null)
                return logger;
            }

            return null;
        }

        /// <summary>
        /// Null is stored as Null.Value, the channel the no-channel overloads log under, so
        /// ConfigureChannel(null, true) silences all of those entries. Calling again for the same
        /// channel overwrites its flag.
        /// </summary>
        public void ConfigureChannel(object channel, bool silence)
        {
            Silences.AddOrUpdate(channel ?? Null.Value, silence);
        }

        /// <summary>
        /// Info gives L, Warning W, Error E and Critical C, and any value not listed also falls
        /// back to C.
        /// </summary>
        public static char LevelToChar(LogLevel level)
        {
            switch (level)
            {
                case LogLevel.Info: return 'L';
                case LogLevel.Warning: return 'W';
                case LogLevel.Error: return 'E';
                case LogLevel.Critical: return 'C';
            }

            return 'C';
        }

        /// <summary>
        /// Engine entries always get the Null.Value channel, so silencing that channel also hides
        /// engine output.
        /// </summary>
        public void UnityLogCallback(string message, string stackTrace, LogType type)
        {
            if (!EnableLogCapture)
                return;
            switch (type)
            {
                // Asserts are treated as errors.
                case LogType.Error:
                case LogType.Assert:
                Log(LogSource.Unity, LogLevel.Error, Null.Value, message);
                break;

                case LogType.Warning:
                Log(LogSource.Unity, LogLevel.Warning, Null.Value, message);
                break;

                case LogType.Log:
                Log(LogSource.Unity, LogLevel.Info, Null.Value, message);
                break;

                // Exceptions and any type not listed become Critical, and only this case keeps the
                // engine stack trace, joined to the message by CRLF.
                case LogType.Exception:
                default:
                Log(LogSource.Unity, LogLevel.Critical, Null.Value, message + "\r\n" + stackTrace);
                break;
            }
        }

        /// <summary>
        /// Log receives entries that passed Logger's filters, and LogException receives exceptions
        /// that passed the silence check. Cleanup is called from Logger.Cleanup just before the
        /// listener is dropped.
        /// </summary>
        public interface IListener
        {
            void Log(LogSource source, LogLevel level, object channel, string message);
            void LogException(LogSource source, object channel, Exception e);
            void Cleanup();
        }
    }


    /// <summary>
    /// Echoes entries that did not come from the engine to the engine console, using the matching
    /// Debug call for each level.
    /// </summary>
    public class UnityLogger : Logger.IListener
    {
        //--------
        // Constructor / Destructor
        //--------
        public UnityLogger()
        {

        }


        //--------
        // Public Methods
        //--------
        public static UnityLogger Register()
        {
            var logger = new UnityLogger();
            // Attaches the new listener to the shared DebugSystem.logger and returns it, so the
            // caller can remove it later.
            DebugSystem.logger.AddListener(logger);
            return logger;
        }

        public void Log(LogSource source, LogLevel level, object channel, string message)
        {
            // Entries from the engine are already in its console, so writing them back would print
            // them twice.
            if (source == LogSource.Unity)
            return;
            if (!DebugSystem.logger.EnableUnityLogToConsole)
                return;

            // Capture is off while writing, so the engine callback does not hand this message to
            // the other listeners a second time.
            bool capture = DebugSystem.logger.EnableLogCapture;
            DebugSystem.logger.EnableLogCapture = false;
            switch (level)
            {
                case LogLevel.Info: Debug.Log(message);               break;
                case LogLevel.Warning: Debug.LogWarning(message);     break;
                case LogLevel.Error: Debug.LogError(message);         break;
                // Critical has no console call of its own and is shown as an error.
                case LogLevel.Critical: Debug.LogError(message);      break;
            }
            // Restores the earlier value rather than setting true, so capture stays off if it was
            // off before.
            DebugSystem.logger.EnableLogCapture = capture;
        }

        /// <summary>
        /// Unlike Log, this does not check EnableUnityLogToConsole, so exceptions reach the console
        /// whenever they did not come from the engine.
        /// </summary>
        public void LogException(LogSource source, object channel, Exception e)
        {
            if (source == LogSource.Unity)
            return;

            bool capture = DebugSystem.logger.EnableLogCapture;
            DebugSystem.logger.EnableLogCapture = false;
            Debug.LogException(e);
            DebugSystem.logger.EnableLogCapture = capture;
        }

        public void Cleanup()
        {

        }

        public void BuildError(string message, string file, int line, int column)
        {

        }
    }

    /// <summary>
    /// Keeps the text of each entry in Logs and discards the source, level and channel.
    /// </summary>
    public class StorageLogger : Logger.IListener
    {
        //--------
        // Public Variables
        //--------
        public readonly int LoggingSize;
        public Lines<string> Logs;

        //--------
        // Constructor / Destructor
        //--------
        public StorageLogger(int loggingSize)
        {
            LoggingSize = loggingSize;
            // Logs is constructed with the same size that was passed in.
            Logs = new Lines<string>(loggingSize);
        }


        //--------
        // Public Methods
        //--------
        public static StorageLogger Register(int size = 200)
        {
            // Uses a size of 200 when no size is given.
            var logger = new StorageLogger(size);
            DebugSystem.logger.AddListener(logger);
            return logger;
        }
        public void Log(LogSource source, LogLevel level, object channel, string message)
        {
            Logs.Append(message);
        }

        public void LogException(LogSource source, object channel, Exception e)
        {
            // An exception adds two entries: its message and then its stack trace.
            Logs.Append(e.Message);
            Logs.Append(e.StackTrace);
        }

        public void Cleanup()
        {
            Logs.Clear();
        }
    }

    /// <summary>
    /// Writes each entry as one line to a file, optionally prefixed by the time, a level letter and
    /// a fixed-width channel column.
    /// </summary>
    public class FileLogger : Logger.IListener
    {
        //--------
        // Public Variables
        //--------
        public readonly bool AutoFlush;
        public readonly string Path;
        public bool AppendTime = false;
        public bool AppendLevel = false;
        public bool AppendSilenceChannel = false;
        /// <summary>
        /// A second filter applied after Logger.MinimumLevel; because Logger filters first, this
        /// one can only drop more entries.
        /// </summary>
        public LogLevel MinimumLevel;

        /// <summary>
        /// Setting the width rebuilds the channel cache, so strings padded for the old width are
        /// not reused.
        /// </summary>
        public int SilenceChannelWidth
        {
            get { return silenceChannelWidth; }
            set { silenceChannelWidth = value; ResetChannelString(); }
        }

        //--------
        // Private Variables
        //--------
        private StreamWriter fileWriter;
        private int silenceChannelWidth = 12;
        /// <summary>
        /// Caches the padded channel column for each channel; Null.Value always maps to blanks of
        /// the current width.
        /// </summary>
        private Dictionary<object, string> silenceChannels = new Dictionary<object, string>();

        // For reducing alloction
        private StringBuilder stringBuilder = new StringBuilder();


        //--------
        // Constructor / Destructor
        //--------
        public FileLogger(string path, bool autoFlush=false)
        {
            AutoFlush = autoFlush;
            Path = path;

            // Seeds the cache before any entry can be written.
            ResetChannelString();

            // The directory is ensured first because StreamWriter throws when the folder does not
            // exist; an existing file at the path is overwritten.
            PathEx.AssureDirectory(path);
            fileWriter = new StreamWriter(path);
            fileWriter.AutoFlush = AutoFlush;
        }


        //--------
        // Public Methods
        //--------
        public static FileLogger Register(string path, bool autoFlush=false, bool useDateName=false)
        {
            // Inserts a timestamp between the name and the extension. A path ending in game.log
            // becomes game, then a two-digit year, month and day, an underscore, the hour, minute
            // and second, and then .log, so each run gets its own file.
            if (useDateName)
            {
                var datetime = DateTime.Now;
                // Year % 100 keeps two digits of the year.
                string date = string.Format("{0:00}{1:00}{2:00}_{3:00}{4:00}{5:00}",
                    datetime.Year % 100, datetime.Month, datetime.Day, 
                    datetime.Hour, datetime.Minute, datetime.Second);

                string dir = System.IO.Path.GetDirectoryName(path);
                string name = System.IO.Path.GetFileNameWithoutExtension(path);
                string extension = System.IO.Path.GetExtension(path);

                path = System.IO.Path.Combine(dir, name + date + extension);
            }

            var logger = new FileLogger(path, autoFlush);
            DebugSystem.logger.AddListener(logger);
            return logger;
        }

        public void Log(LogSource source, LogLevel level, object channel, string message)
        {
            // Check level
            if (level < MinimumLevel)
            return;

            // Builds the whole line, including its newline, before writing it.
            message = ConstructLog(level, channel, message);
            fileWriter.Write(message);
        }

        public void LogException(LogSource source, object channel, Exception e)
        {
            // Writes the full exception text with no prefix and ignores both level settings.
            fileWriter.Write(e.ToString());
        }

        /// <summary>
        /// Closing the writer also flushes any text still buffered.
        /// </summary>
        public void Cleanup()
        {
            fileWriter.Close();
        }

        /// <summary>
        /// Needed when AutoFlush is false, because written text may stay buffered until Flush or
        /// Cleanup is called.
        /// </summary>
        public void Flush()
        {
            fileWriter.Flush();
        }

        private void ResetChannelString()
        {
            silenceChannels.Clear();
            silenceChannels.Add(Null.Value, string.Empty.PadRight(silenceChannelWidth, ' '));
        }

        private string ConstructLog(LogLevel level, object channel, string message)
        {
            // Resets the shared builder so that no text from an earlier line carries into this
            // one.
            stringBuilder.Length = 0;

            // Append time
            if (AppendTime)
            {
                // Formats the time of day as hours, minutes, seconds and milliseconds joined by
                // colons, for example 09:05:03:042, followed by a space.
                TimeSpan time = DateTime.Now.TimeOfDay;
                stringBuilder.Append(time.Hours.ToString("00"));
                stringBuilder.Append(':');
                stringBuilder.Append(time.Minutes.ToString("00"));
                stringBuilder.Append(':');
                stringBuilder.Append(time.Seconds.ToString("00"));
                stringBuilder.Append(':');
                stringBuilder.Append(time.Milliseconds.ToString("000"));
                stringBuilder.Append(' ');
            }

            // Append log level
            if (AppendLevel)
            {
                stringBuilder.Append(Logger.LevelToChar(level));
                stringBuilder.Append(' ');
            }

            // Append silence channel
            if (AppendSilenceChannel)
            {
                // A channel not yet cached is converted once with ToString, cut or padded to
                // exactly silenceChannelWidth characters, and stored. With width 12, Network
                // becomes Network plus five spaces, and VeryLongChannelName becomes VeryLongChan.
                string silenceChanelString = silenceChannels.GetOrDefault(channel);
                if (silenceChanelString == null)
                {
                    silenceChanelString = channel.ToString();

                    if (silenceChanelString.Length > silenceChannelWidth)
                    silenceChanelString = silenceChanelString.Substring(0, silenceChannelWidth);

                    if (silenceChanelString.Length < silenceChannelWidth)
                    silenceChanelString = silenceChanelString.PadRight(silenceChannelWidth);

                    silenceChannels.Add(channel, silenceChanelString);
                }

                stringBuilder.Append(silenceChanelString);
                stringBuilder.Append(' ');
            }

            // Append message
            stringBuilder.Append(message);
            // AppendLine ends every entry with the platform newline.
            stringBuilder.AppendLine();
            return stringBuilder.ToString();
        }
    }


    /// <summary>
    /// Turns each entry into a reused message object and hands it to GameSystem.Dispatch, adding a
    /// stack trace trimmed to start at the caller.
    /// </summary>
    public class MessageLogger : Logger.IListener
    {
        //--------
        // Public Types
        //--------
        [Serializable]
        public class Log : MessageBase
        {
            public LogSource Source;
            public LogLevel Level;
            /// <summary>
            /// Holds the channel text produced by ToChannelString.
            /// </summary>
            public string Silence;
            public string Message;
            public string StackTrace;
        }

        /// <summary>
        /// Because this type is named Exception, inside MessageLogger that name means this message
        /// type, so the real exception parameter is written as System.Exception.
        /// </summary>
        [Serializable]
        public class Exception : MessageBase
        {
            public LogSource Source;
            public string Silence;
            public string Message;
            public string StackTrace;
        }    


        //--------
        // Private Variables
        //--------
        Dictionary<object, string> channelStrings = new Dictionary<object, string>();

        /// <summary>
        /// One instance is reused for every entry, so its fields are overwritten on the next call,
        /// and a receiver that keeps the object sees the later values.
        /// </summary>
        Log logMessage = new Log();

        Exception exceptionMessage = new Exception();


        //--------
        // Constructor / Destructor
        //--------
        public MessageLogger()
        {
            // Entries without a channel get an empty channel string.
            channelStrings.Add(Null.Value, string.Empty);
        }


        //--------
        // Public Methods
        //--------
        public static MessageLogger Register()
        {
            var logger = new MessageLogger();
            DebugSystem.logger.AddListener(logger);
            return logger;
        }

        /// <summary>
        /// Implemented explicitly because the nested class Log stops this class from also declaring
        /// a plain method named Log.
        /// </summary>
        void Logger.IListener.Log(LogSource source, LogLevel level, object channel, string message)
        {
            logMessage.Source = source;
            logMessage.Level = level;
            logMessage.Silence = ToChannelString(channel);
            logMessage.Message = message;
            // The trace is captured here, while the logging call is still on the stack.
            logMessage.StackTrace = GetStackTrace();

            GameSystem.Dispatch(logMessage);
        }

        public void LogException(LogSource source, object channel, System.Exception e)
        {
            exceptionMessage.Source = source;
            exceptionMessage.Silence = ToChannelString(channel);
            exceptionMessage.Message = e.Message;
            exceptionMessage.StackTrace = e.StackTrace;

            GameSystem.Dispatch(exceptionMessage);
        }

        public void Cleanup()
        {

        }


        //--------
        // Private Methods
        //--------
        private string ToChannelString(object channel)
        {
            // Each channel's ToString runs only once; later calls reuse the cached text.
            string str = channelStrings.GetOrDefault(channel);

            if (str == null)
            {
                str = channel.ToString();
                channelStrings.Add(channel, str);
            }

            return str;
        }

        /// <summary>
        /// Returns the current call stack with every frame up to and including the first line
        /// containing the engine Debug.Log call removed, or failing that, the first DebugSystem
        /// method line. The trace then begins at the code that logged. If neither is found, or
        /// nothing follows that line, the whole trace is returned.
        /// </summary>
        private string GetStackTrace()
        {
            var trace = new StackTrace().ToString();
            int callIdx = trace.IndexOf("at UnityEngine.Debug.Log");

            if (callIdx == -1)
            callIdx = trace.IndexOf("at Melvezo.DebugSystem.");

            if (callIdx != -1)
            {
                int nextIdx = trace.IndexOf('\n', callIdx);

                if (nextIdx != -1 && nextIdx+1 < trace.Length)
                trace = trace.Substring(nextIdx+1);
            }

            return trace;
        }
    }
}
