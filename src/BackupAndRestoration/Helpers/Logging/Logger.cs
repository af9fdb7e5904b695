/*
 * Writes the component's log as tab-separated text lines appended to a single file, through one
 * shared Logger instance. CreateInstance replaces that instance with one bound to a given path.
 * Instance creates a default under the common application data folder only when no instance exists
 * yet. Every public write method funnels into Write, which formats the message, picks out any
 * exception argument and appends the line under a per-instance lock, swallowing any failure.
 */
using BackupAndRestoration.Globals;
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Diagnostics.CodeAnalysis;
using System.IO.Compression;

namespace BackupAndRestoration.Helpers.Logging
{
    public enum LogLevel { All = 0, Debug = 1, Info = 2, Warn = 3, Error = 4, Crit = 5 }
    public enum LogDestination { None = 0, LocalFile = 1, Console = 2 }

    internal static class LogConstants
    {
        internal const double LogFileSizeLimitInMB = 10;
        internal const string EndpointLogsDirectory = @"WeldeVel\Logs";
        internal const int DefaultTimeout = 5000;
        internal const string LogFileName = "BackupAndRestoration.log";
        internal const string ZipExtention = ".zip";
        internal static readonly string ProgramData = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
        internal static readonly string LogWorkingDirectory = Path.Combine(ProgramData, EndpointLogsDirectory);
        /// <summary>
        /// Computed once, when LogConstants is first initialized, so every use within one run
        /// shares the same timestamp. The format contains no : or /, neither of which a file name
        /// may hold.
        /// </summary>
        internal static string LogZipName = "BackupAndRestoration log " + DateTime.Now.ToString("dd-MM-yy HH-mm-ss");
    }

    #region Logger
    /// <summary>
    /// The component's log: each call appends one line (time, level, thread, source type, message, exception)
    /// to the file the instance was created with
    /// </summary>
    public class Logger
    {
        /// <summary>
        /// Marked volatile so the unlocked null check in Instance sees a fully constructed object
        /// published by another thread.
        /// </summary>
        private static volatile Logger _self;
        private static object _sync = new object();
        private readonly object _syncWrite = new object();

        private Logger(string logFilePath)
        {
            LogFilePath = logFilePath;
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(LogFilePath)));
            }
            catch (Exception)
            {
                //Logging never stops the component
            }
        }

        public string LogFilePath { get; private set; }

        /// <summary>
        /// Replaces the shared instance on every call; callers still holding the previous Logger
        /// keep writing to its file.
        /// </summary>
        public static Logger CreateInstance(string logFilePath)
        {
            lock (_sync)
            {
                _self = new Logger(logFilePath);
            }
            return _self;
        }

        public static Logger Instance
        {
            get
            {
                if (_self == null)
                {
                    lock (_sync)
                    {
                        if (_self == null)
                        {
                            _self = new Logger(Path.Combine(LogConstants.LogWorkingDirectory, LogConstants.LogFileName));
                        }
                    }
                }
                return _self;
            }
        }

        public void WriteLog(Type source, EPNetUtils.Core.LogLevel level, string format, params object[] args)
        {
            Write(level.ToString(), source, format, args);
        }

        public void ErrorFormat(Type source, string format, params object[] args)
        {
            Write(LogLevel.Error.ToString(), source, format, args);
        }

        public void DebugFormat(Type source, string format, params object[] args)
        {
            Write(LogLevel.Debug.ToString(), source, format, args);
        }

        /// <summary>
        /// ex is passed as the only format argument, so message can use {0} to show it. When ex is
        /// null, args still has one element, and no exception text is appended.
        /// </summary>
        public void Log(LogLevel level, Type source, string message, Exception ex)
        {
            Write(level.ToString(), source, message, new object[] { ex });
        }

        private void Write(string level, Type source, string format, object[] args)
        {
            string message = format;
            Exception exception = null;
            if (args != null && args.Length > 0)
            {
                exception = args.OfType<Exception>().FirstOrDefault();
                try
                {
                    // For example, "Copied {0} bytes" with 42 gives "Copied 42 bytes". Format
                    // "{1}" with only 42 throws, so the fallback line reads "{1} 42".
                    message = string.Format(format, args);
                }
                catch (FormatException)
                {
                    message = format + " " + string.Join(", ", args);
                }
            }

            var line = new StringBuilder();
            line.AppendFormat("{0:yyyy-MM-dd HH:mm:ss.fff}\t{1}\t[{2}]\t{3}\t{4}", DateTime.Now, level, Thread.CurrentThread.ManagedThreadId, source == null ? string.Empty : source.FullName, message);
            if (exception != null)
            {
                line.Append("\tException: ").Append(exception);
            }

            try
            {
                // The lock belongs to the instance, so after CreateInstance an old and a new
                // Logger writing to the same file are not serialized against each other.
                lock (_syncWrite)
                {
                    File.AppendAllText(LogFilePath, line.ToString() + Environment.NewLine);
                }
            }
            catch (Exception)
            {
                //Logging never stops the component
            }
        }
    }
    #endregion

}
