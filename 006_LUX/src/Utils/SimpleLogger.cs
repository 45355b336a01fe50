using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace LUX.Utils
{
    /// <summary>
    /// Represents a single log entry with timestamp, severity level, and message.
    /// </summary>
    public class LogEntry
    {
        public string Timestamp { get; set; }
        public LogLevel Level { get; set; }
        public string Message { get; set; }

        public LogEntry(string timestamp, LogLevel level, string message)
        {
            Timestamp = timestamp;
            Level = level;
            Message = message;
        }

        public override string ToString()
        {
            // Uses the same line format as the file output, e.g. "[timestamp] [WARN] message".
            return $"[{Timestamp}] [{Level}] {Message}";
        }
    }

    /// <summary>
    /// Static logging utility for the Revit plugin.
    /// Provides application-level logging with severity levels and event notifications.
    /// </summary>
    public static class SimpleLogger
    {
        private static readonly Queue<LogEntry> _logEntries = new Queue<LogEntry>();
        private static readonly object _lock = new object();
        private static string _logFilePath;
        private static StreamWriter _logWriter;
        private static bool _isDisposed = false;

        /// <summary>Maximum number of entries kept in the in-memory buffer.</summary>
        private const int MaxLogEntries = 10000;

        /// <summary>Maximum occurrences per warning code before suppression.</summary>
        private const int MaxWarningsPerCode = 3;

        /// <summary>Counts how many times each warning code has been emitted.</summary>
        private static readonly Dictionary<WarningCode, int> _warningSuppressCount = new Dictionary<WarningCode, int>();
        private static readonly object _suppressLock = new object();

        /// <summary>
        /// Event raised when a new log entry is added.
        /// Subscribers can listen to this event to received log updates in real-time.
        /// </summary>
        public static event Action<LogEntry> OnLogEntryAdded;

        /// <summary>
        /// Static constructor that initializes the file writer.
        /// </summary>
        static SimpleLogger()
        {
            // Initialize log file in Temp directory
            _logFilePath = Path.Combine(Path.GetTempPath(), "LuxRevitAddin.log");
            // The static constructor runs on first use of any member. InitializeFileWriter catches
            // its own failures, so a log file that cannot be opened leaves the logger buffer-only
            // instead of breaking type initialisation.
            InitializeFileWriter();
        }

        /// <summary>
        /// Initializes the file writer for logging.
        /// </summary>
        private static void InitializeFileWriter()
        {
            try
            {
                // append keeps earlier sessions' lines. AutoFlush pushes each line out at once, so
                // the file is complete even if Dispose never runs.
                _logWriter = new StreamWriter(_logFilePath, append: true, Encoding.UTF8)
                {
                    AutoFlush = true
                };

                // Write startup header
                string headerMessage = $"[{DateTime.Now:yyyy-MM-dd HH:mm:ss}] [INFO] [SimpleLogger] Log file initialized: {_logFilePath}";
                // The header is written directly, so it never enters the in-memory buffer or
                // raises OnLogEntryAdded.
                _logWriter.WriteLine(headerMessage);
            }
            catch (Exception)
            {
                // Don't throw - allow logging to continue without file persistence
                _logWriter = null;
            }
        }

        /// <summary>
        /// Logs a message with specified log level.
        /// </summary>
        /// <param name="level">The severity level of the log entry.</param>
        /// <param name="message">The message to log.</param>
        public static void Log(LogLevel level, string message)
        {
            // After Dispose, calls return silently: nothing is buffered, written or raised.
            if (_isDisposed)
                return;

            LogEntry entry;
            lock (_lock)
            {
                // The timestamp is taken inside the lock, so buffer order matches timestamp order.
                entry = new LogEntry(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), level, message);

                // Keep only the last MaxLogEntries entries to prevent memory issues
                if (_logEntries.Count >= MaxLogEntries)
                {
                    // The buffer holds at most 10000 entries, and the oldest is dropped first. The
                    // file is not trimmed.
                    _logEntries.Dequeue();
                }

                _logEntries.Enqueue(entry);

                // Write to file with error recovery
                try
                {
                    // Writing under the same lock keeps file lines in the same order as the
                    // buffer.
                    _logWriter?.WriteLine(entry.ToString());
                }
                catch (Exception)
                {
                    // File write failed - attempt recovery
                    if (_logWriter != null)
                    {
                        try
                        {
                            _logWriter.Dispose();
                        }
                        catch
                        {
                            // Ignore disposal errors
                        }
                        _logWriter = null;
                    }

                    // Attempt to reinitialize writer
                    try
                    {
                        // The failed entry is not rewritten; a reopened writer only receives later
                        // entries. If reopening fails, _logWriter stays null, and because a null
                        // writer never throws, no later call retries.
                        InitializeFileWriter();
                    }
                    catch
                    {
                        // Reinitialization failed - logging will be buffer-only
                    }
                }
            }

            // Raise event outside the lock to prevent deadlocks
            try
            {
                // Handlers run on the logging thread after the lock is released, so a handler may
                // call Log or GetLogEntries itself without deadlocking.
                OnLogEntryAdded?.Invoke(entry);
            }
            catch (Exception)
            {
                // If subscriber throws, swallow exception to prevent breaking logging
            }
        }

        /// <summary>
        /// Logs an informational message.
        /// </summary>
        public static void Info(string message)
        {
            Log(LogLevel.INFO, message);
        }

        /// <summary>
        /// Logs a warning message.
        /// </summary>
        public static void Warn(string message)
        {
            Log(LogLevel.WARN, message);
        }

        // -------------------------------------------------------------------
        // Structured warning codes
        // -------------------------------------------------------------------

        /// <summary>
        /// Logs a structured warning identified by its code.
        /// Appends the human-readable description and optional extra details.
        /// After MaxWarningsPerCode occurrences a one-time suppression notice is logged
        /// and further occurrences of the code are dropped.
        /// </summary>
        public static void Warn(WarningCode code, string details = "")
        {
            int count;
            // The suppression counter has its own lock and is released before Log takes _lock, so
            // the two locks are never held together.
            lock (_suppressLock)
            {
                // A code seen for the first time reads as 0, so its first occurrence counts as 1.
                _warningSuppressCount.TryGetValue(code, out count);
                count++;
                _warningSuppressCount[code] = count;
            }

            // With a limit of 3, occurrences 1 to 3 are logged in full, the 4th logs only the
            // suppression notice, and the 5th onwards are dropped.
            if (count > MaxWarningsPerCode + 1)
                return; // silently drop after limit

            if (count == MaxWarningsPerCode + 1)
            {
                // One-time suppression notice
                Log(LogLevel.WARN, $"[{code}] Further occurrences suppressed (>{MaxWarningsPerCode} total).");
                return;
            }

            string msg = $"[{code}] {code.GetDescription()}";
            if (!string.IsNullOrEmpty(details))
                msg += $" - Details: {details}";

            Log(LogLevel.WARN, msg);
        }

        /// <summary>
        /// Logs an error message.
        /// </summary>
        public static void Error(string message)
        {
            Log(LogLevel.ERROR, message);
        }

        /// <summary>
        /// Logs a fatal message.
        /// </summary>
        public static void Fatal(string message)
        {
            Log(LogLevel.FATAL, message);
        }

        /// <summary>
        /// Logs a debug message.
        /// </summary>
        public static void Debug(string message)
        {
            Log(LogLevel.DEBUG, message);
        }

        /// <summary>
        /// Gets all log entries as a list.
        /// </summary>
        public static List<LogEntry> GetLogEntries()
        {
            lock (_lock)
            {
                // Returns a copy, so callers can enumerate it without holding the lock.
                return _logEntries.ToList();
            }
        }

        /// <summary>
        /// Gets the count of log entries by level.
        /// </summary>
        public static int GetCountByLevel(LogLevel level)
        {
            lock (_lock)
            {
                return _logEntries.Count(e => e.Level == level);
            }
        }

        /// <summary>
        /// Clears all log entries.
        /// </summary>
        public static void Clear()
        {
            lock (_lock)
            {
                _logEntries.Clear();
            }
            lock (_suppressLock)
            {
                // Resetting the counters lets previously suppressed codes be logged again.
                _warningSuppressCount.Clear();
            }
        }

        /// <summary>
        /// Gets the path to the log file.
        /// </summary>
        public static string GetLogFilePath()
        {
            // The path is fixed at static construction. The file may not exist if the writer never
            // opened.
            return _logFilePath;
        }

        /// <summary>
        /// Gets the current log entry count.
        /// </summary>
        public static int GetEntryCount()
        {
            lock (_lock)
            {
                return _logEntries.Count;
            }
        }

        /// <summary>
        /// Gets the maximum number of log entries allowed.
        /// </summary>
        public static int GetMaxCapacity()
        {
            return MaxLogEntries;
        }

        /// <summary>
        /// Gets all log entries as a formatted string.
        /// </summary>
        public static string GetLogAsString()
        {
            lock (_lock)
            {
                StringBuilder sb = new StringBuilder();
                foreach (var entry in _logEntries)
                {
                    sb.AppendLine(entry.ToString());
                }
                return sb.ToString();
            }
        }

        /// <summary>
        /// Disposes the logger and flushes remaining buffered entries.
        /// </summary>
        public static void Dispose()
        {
            lock (_lock)
            {
                if (_isDisposed)
                    return;

                // There is no way to re-enable the logger after this; Log ignores all later calls.
                _isDisposed = true;

                try
                {
                    // Write shutdown footer
                    if (_logWriter != null)
                    {
                        // The count is the buffer size, capped at 10000, not the number of entries
                        // logged this session.
                        string footerMessage = $"[{DateTime.Now:yyyy-MM-dd HH:mm:ss}] [INFO] [SimpleLogger] Logger shutting down. Total entries in buffer: {_logEntries.Count}";
                        _logWriter.WriteLine(footerMessage);
                        _logWriter.Flush();
                        _logWriter.Dispose();
                        _logWriter = null;
                    }
                }
                catch (Exception)
                {
                    // Don't throw on shutdown
                }
            }
        }
    }
}
