using System.Linq;

using LUX.Models;
using LUX.Models.Api.Run;
using LUX.Utils;
using LUX.UI;

namespace LUX.Core
{
    /// <summary>
    /// Processes simulation result responses, converting them to daylight pixel data
    /// </summary>
    public class SimulationResultProcessor
    {
        /// <summary>
        /// Processes a simulation response with mask and converts to daylight pixels
        /// </summary>
        /// <param name="response">The simulation response containing result matrix and mask</param>
        /// <param name="room">The room containing polygon coordinates</param>
        /// <returns>DaylightResult containing only valid (non-masked) pixels</returns>
        public DaylightResult ProcessResponse(ApiResponseRun response, RoomData room)
        {
            if (response == null)
            {
                SimpleLogger.Error("[SimulationResultProcessor] Response is null.");
                return null;
            }

            if (response.Result == null || response.Result.Length == 0)
            {
                SimpleLogger.Error("[SimulationResultProcessor] Response.Result is null or empty.");
                return null;
            }

            if (response.Mask == null || response.Mask.Length == 0)
            {
                SimpleLogger.Error("[SimulationResultProcessor] Response.Mask is null or empty.");
                return null;
            }

            if (room?.RoomPolygon == null || room.RoomPolygon.Count == 0)
            {
                SimpleLogger.Error("[SimulationResultProcessor] Room or RoomPolygon is null/empty.");
                return null;
            }

            int gridHeight = response.Result.Length;
            // Width is taken from row 0. Every Result row and Mask row used below must have at
            // least gridWidth entries, and Mask needs at least gridHeight rows, or indexing
            // throws.
            int gridWidth = response.Result[0].Length;
            SimpleLogger.Debug($"[SimulationResultProcessor] Grid size: {gridWidth}x{gridHeight}");

            // Calculate grid origin from room polygon
            double minPolygonX_ft = room.RoomPolygon.Min(p => p[0]);  // feet
            double maxPolygonX_ft = room.RoomPolygon.Max(p => p[0]);
            double minPolygonY_ft = room.RoomPolygon.Min(p => p[1]);
            double maxPolygonY_ft = room.RoomPolygon.Max(p => p[1]);
            double polygonOriginX_m = minPolygonX_ft * Constants.FEET_TO_METERS;
            double polygonOriginY_m = minPolygonY_ft * Constants.FEET_TO_METERS;
            double polygonMaxX_m = maxPolygonX_ft * Constants.FEET_TO_METERS;
            // Row 0 is the top of the grid, so pixel Y is measured downward from the polygon's
            // maximum Y.
            double yFlipBase_m = maxPolygonY_ft * Constants.FEET_TO_METERS;

            SimpleLogger.Debug($"[SimulationResultProcessor] Polygon AABB (meters): ({polygonOriginX_m:F2}, {polygonOriginY_m:F2}) to ({polygonMaxX_m:F2}, {yFlipBase_m:F2})");

            // PixelSize_m must match the 0.1 m step used for pixel centers below.
            var result = new DaylightResult
            {
                GridWidth = gridWidth,
                GridHeight = gridHeight,
                PixelSize_m = 0.1,
                MinX_m = polygonOriginX_m,
                MinY_m = polygonOriginY_m,
                MaxX_m = polygonMaxX_m,
                MaxY_m = yFlipBase_m
            };

            // Read glass LT from current settings; 0.67 is the reference, factor applied in processor
            const double reference = 0.67;
            // With no settings available the reference value is used, giving a factor of exactly
            // 1.
            double glassTransmittance = AnalysisSettingsView.Instance?.CurrentSettings?.GlassTransmittance ?? reference;
            // A transmittance of 0.5 gives a factor of 0.5 / 0.67 ≈ 0.746.
            double glassFactor = glassTransmittance / reference;

            SimpleLogger.Debug($"[SimulationResultProcessor] Glass LT: selected={glassTransmittance:P0}, " +
                $"reference={reference:P0}, factor={glassFactor:F3}");

            int validCount = 0;
            int maskedCount = 0;

            for (int i = 0; i < gridHeight; i++)
            {
                // A null row is skipped entirely and counts toward neither validCount nor
                // maskedCount.
                if (response.Result[i] == null || response.Mask[i] == null)
                {
                    SimpleLogger.Warn(WarningCode.W3001_JsonSerializationError, $"Simulation result row {i} is null (skipped)");
                    continue;
                }

                for (int j = 0; j < gridWidth; j++)
                {
                    // Only include pixels where mask[i,j] == 1 (valid floor points)
                    // mask == 0 means masked-out (outside room, on boundary, etc.)
                    if (response.Mask[i][j] != 1)
                    {
                        // Any mask value other than 1, not just 0, is counted as masked.
                        maskedCount++;
                        continue;
                    }

                    // Pixel center on Y-flipped grid.
                    // i,j are axis indices: X uses j (column), Y uses i (row, flipped).
                    double pixelCenterX_m = polygonOriginX_m + ((j + 0.5) * 0.1);
                    // For i = 0 and j = 0 the center lies at (minX + 0.05, maxY − 0.05) in meters.
                    double pixelCenterY_m = yFlipBase_m - ((i + 0.5) * 0.1);

                    // The raw value is multiplied by 10 and then by the glass factor. With factor
                    // 1, a raw 0.3 becomes 3.0.
                    var pixel = new DaylightPixel(
                        pixelCenterX_m,
                        pixelCenterY_m,
                        response.Result[i][j] * 10 * glassFactor
                    );
                    result.ValidPixels.Add(pixel);
                    validCount++;
                }
            }

            SimpleLogger.Info($"[SimulationResultProcessor] Processed {result.TotalPixelCount} pixels: {validCount} valid, {maskedCount} masked out.");
            return result;
        }
    }
}
