using System.Collections.Generic;
using System.Linq;

namespace LUX.Models
{
    /// <summary>
    /// Represents a single pixel in the daylight analysis grid with its daylight factor
    /// </summary>
    public struct DaylightPixel
    {
        /// <summary>
        /// X coordinate in meters
        /// </summary>
        public double X_m { get; set; }

        /// <summary>
        /// Y coordinate in meters
        /// </summary>
        public double Y_m { get; set; }

        /// <summary>
        /// Daylight factor as percentage (e.g., 1.5 = 1.5%)
        /// </summary>
        public double DaylightFactor { get; set; }

        public DaylightPixel(double x, double y, double daylightFactor)
        {
            X_m = x;
            Y_m = y;
            DaylightFactor = daylightFactor;
        }

        /// <summary>
        /// Fixed formatting: coordinates to 2 decimals, daylight factor to 3.
        /// </summary>
        public override string ToString() => $"({X_m:F2}m, {Y_m:F2}m) = {DaylightFactor:F3}";
    }

    /// <summary>
    /// Contains the complete daylight factor analysis results for a room.
    /// </summary>
    public class DaylightResult
    {
        /// <summary>
        /// Fixed area compliance threshold as percentage.
        /// </summary>
        public const double ComplianceThreshold = 50.0;

        // ── Grid data ────────────────────────────────────────────────────────────

        public List<DaylightPixel> ValidPixels { get; set; }
        /// <summary>
        /// Counts every grid cell. All statistics below use only ValidPixels, so cells left out of
        /// that list never affect compliance.
        /// </summary>
        public int TotalPixelCount => GridWidth * GridHeight;
        public int ValidPixelCount => ValidPixels?.Count ?? 0;
        public int GridWidth { get; set; }
        public int GridHeight { get; set; }
        public double PixelSize_m { get; set; }
        public double MinX_m { get; set; }
        public double MinY_m { get; set; }
        public double MaxX_m { get; set; }
        public double MaxY_m { get; set; }

        // ── Computed statistics ──────────────────────────────────────────────────

        public double MinDF => ValidPixels?.Count > 0 ? ValidPixels.Min(p => p.DaylightFactor) : 0;
        /// <summary>
        /// An empty list gives 0 instead of the exception Min, Max and Average throw on an empty
        /// sequence. A null list also gives 0.
        /// </summary>
        public double MaxDF => ValidPixels?.Count > 0 ? ValidPixels.Max(p => p.DaylightFactor) : 0;
        public double AverageDF => ValidPixels?.Count > 0 ? ValidPixels.Average(p => p.DaylightFactor) : 0;

        /// <summary>
        /// Pixels reaching DF ≥ 1.0%.
        /// </summary>
        public int CompliantPixelCount => ValidPixels?.Count(p => p.DaylightFactor >= 1.0) ?? 0;

        /// <summary>
        /// Percentage of analyzed pixels with DF ≥ 1.0%.
        /// </summary>
        public double CompliancePercentage => ValidPixelCount > 0
            ? (double)CompliantPixelCount / ValidPixelCount * 100.0 : 0;

        /// <summary>
        /// Each valid pixel covers PixelSize_m squared. For example, 250 pixels at 0.1 m give 250 ×
        /// 0.01 = 2.5 m².
        /// </summary>
        public double AnalyzedArea_m2 => ValidPixelCount * PixelSize_m * PixelSize_m;
        public double CompliantArea_m2 => CompliantPixelCount * PixelSize_m * PixelSize_m;

        /// <summary>
        /// True when CompliancePercentage ≥ ComplianceThreshold (50%).
        /// </summary>
        public bool IsCompliant => CompliancePercentage >= ComplianceThreshold;

        /// <summary>
        /// Compliance verdict for the named standard.
        /// "NO" — average daylight factor across the analyzed area must be
        ///        2.0 % or higher (no minimum coverage percentage).
        /// Anything else — falls through to <see cref="IsCompliant"/> (50 % area).
        /// </summary>
        public bool IsCompliantFor(string standard)
            => standard == "NO" ? AverageDF >= 2.0 : IsCompliant;

        public DaylightResult()
        {
            ValidPixels = new List<DaylightPixel>();
            // The default cell is 0.1 m. Both area figures scale with its square, so it must match
            // the grid the pixels were sampled on.
            PixelSize_m = 0.1;
        }
    }
}
