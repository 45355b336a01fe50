using System;
using System.Collections.Generic;
using System.Linq;
using LUX.Models;
using LUX.Utils;

namespace LUX.Core.Reports
{
    /// <summary>
    /// Aggregate daylight statistics across a set of analyzed rooms.
    /// </summary>
    public sealed class ReportStats
    {
        public double MinDF { get; }
        public double MaxDF { get; }
        public double AverageDF { get; }
        public double CompliancePercentage { get; }
        public double AnalyzedArea_m2 { get; }
        public double CompliantArea_m2 { get; }
        public int CompliantRooms { get; }
        public int RoomCount { get; }

        public ReportStats(double minDF, double maxDF, double averageDF,
            double compliancePercentage, double analyzedArea_m2, double compliantArea_m2,
            int compliantRooms, int roomCount)
        {
            MinDF = minDF;
            MaxDF = maxDF;
            AverageDF = averageDF;
            CompliancePercentage = compliancePercentage;
            AnalyzedArea_m2 = analyzedArea_m2;
            CompliantArea_m2 = compliantArea_m2;
            CompliantRooms = compliantRooms;
            RoomCount = roomCount;
        }
    }

    /// <summary>
    /// Every returned stat except the room counts is derived from samples, not from room averages.
    /// </summary>
    public static class ReportStatsBuilder
    {
        /// <summary>
        /// Build statistics from a list of room analysis results.
        /// Every valid sample covers a fixed 0.1 m × 0.1 m cell, so
        /// total area = valid sample count * 0.01 m².
        /// </summary>
        public static ReportStats Build(IReadOnlyList<RoomAnalysisResult> rooms, string standard = "SE")
        {
            // Rooms with no result or no ValidPixels contribute no samples but still count toward
            // roomCount.
            var pixels = rooms
                .Where(r => r.DaylightResult?.ValidPixels != null)
                .SelectMany(r => r.DaylightResult.ValidPixels)
                .ToList();

            int roomCount = rooms.Count;
            // Room compliance uses the standard's own rule, separate from the fixed per-sample
            // threshold below.
            int compliantRooms = rooms.Count(r => r.DaylightResult?.IsCompliantFor(standard) == true);

            // Min, Max and Average throw on an empty sequence, so an empty sample set returns
            // zeros instead.
            if (pixels.Count == 0)
                return new ReportStats(0, 0, 0, 0, 0, 0, compliantRooms, roomCount);

            // A sample at exactly 1.0 counts as compliant. This threshold does not change with
            // standard.
            int compliantCount = pixels.Count(p => p.DaylightFactor >= 1.0);

            // Area per sample in m²: one 0.1 m × 0.1 m grid cell.
            double sampleArea_m2 = 0.1 * 0.1;
            // For example, 2,500 samples give 25 m² analyzed.
            double analyzedArea_m2 = pixels.Count * sampleArea_m2;
            double compliantArea_m2 = compliantCount * sampleArea_m2;

            return new ReportStats(
                minDF: pixels.Min(p => p.DaylightFactor),
                maxDF: pixels.Max(p => p.DaylightFactor),
                averageDF: pixels.Average(p => p.DaylightFactor),
                compliancePercentage: (double)compliantCount / pixels.Count * 100.0,
                analyzedArea_m2: analyzedArea_m2,
                compliantArea_m2: compliantArea_m2,
                compliantRooms: compliantRooms,
                roomCount: roomCount);
        }

        /// <summary>
        /// Filter log entries to only Warning and Error levels.
        /// Info entries are excluded from the report's "Warnings and Errors" section.
        /// </summary>
        public static List<LogEntry> FilterWarningsAndErrors(IEnumerable<LogEntry> entries)
        {
            // FATAL counts as an error here. Every other level is left out.
            return entries.Where(e =>
                e.Level == LogLevel.WARN ||
                e.Level == LogLevel.ERROR ||
                e.Level == LogLevel.FATAL).ToList();
        }
    }
}
