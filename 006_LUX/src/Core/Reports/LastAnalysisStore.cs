/*
 * Holds one latest batch result with its metadata, log entries and settings behind a single lock,
 * so Save replaces all four together and readers never see a mix of two saves.
 */
using System.Collections.Generic;
using System.Threading;
using LUX.Models;
using LUX.Utils;

namespace LUX.Core.Reports
{
    /// <summary>
    /// In-memory store for the most recent completed analysis batch.
    /// Thread-safe; not persisted between Revit sessions.
    /// </summary>
    public static class LastAnalysisStore
    {
        private static readonly object _lock = new object();

        private static BatchAnalysisResult _result;
        private static ReportMetadata      _metadata;
        private static List<LogEntry>      _logEntries = new List<LogEntry>();
        private static AnalysisSettings    _settings;

        public static bool HasReportableResult
        {
            get { lock (_lock) { return _result != null && _result.SuccessfulRooms > 0; } }
        }

        public static void Save(BatchAnalysisResult result, ReportMetadata metadata,
                                IEnumerable<LogEntry> logEntries, AnalysisSettings settings)
        {
            lock (_lock)
            {
                _result     = result;
                _metadata   = metadata;
                // Takes a new list of the log entries and stores settings.Clone(), with null
                // staying null; the result and metadata are kept exactly as passed.
                _logEntries = new List<LogEntry>(logEntries);
                _settings   = settings?.Clone();
            }
        }

        public static (BatchAnalysisResult, ReportMetadata, IReadOnlyList<LogEntry>, AnalysisSettings)?
            Get()
        {
            lock (_lock)
            {
                // Returns null unless both a result with successful rooms and metadata are
                // present; the settings in the tuple may still be null.
                if (_result == null || _metadata == null || _result.SuccessfulRooms == 0)
                    return null;
                return (_result, _metadata, _logEntries, _settings);
            }
        }
    }
}
