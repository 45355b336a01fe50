using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace LUX.Models
{
    /// <summary>
    /// Geometry snapshot of a room exchanged as JSON.
    /// </summary>
    public class GeometryPayload
    {
        /// <summary>
        /// Flat array of triangle vertex coordinates.
        /// Each triple (x, y, z) = one vertex. Three consecutive triples = one triangle.
        /// </summary>
        [JsonPropertyName("mesh")]
        public List<double> Mesh { get; set; } = new List<double>();

        /// <summary>
        /// BoundingBox, RoomInfo and the nullable heights have no default and serialize as null
        /// when unset. The lists start empty and always serialize as arrays.
        /// </summary>
        [JsonPropertyName("boundingBox")]
        public BboxPayload BoundingBox { get; set; }

        /// <summary>
        /// The element id travels as a string, not as a Revit ElementId.
        /// </summary>
        [JsonPropertyName("elementId")]
        public string ElementId { get; set; }

        /// <summary>Floor level.</summary>
        [JsonPropertyName("groundLevel")]
        public double? GroundLevel { get; set; }

        /// <summary>Cut plane height.</summary>
        [JsonPropertyName("cutDateHeight")]
        public double? CutPlaneHeight { get; set; }

        [JsonPropertyName("maxHeight")]
        public double? MaxHeight { get; set; }

        [JsonPropertyName("roomInfo")]
        public RoomPayload RoomInfo { get; set; }

        [JsonPropertyName("windows")]
        public List<WindowPayload> Windows { get; set; } = new List<WindowPayload>();

        /// <summary>
        /// Door openings of the room.
        /// </summary>
        [JsonPropertyName("doors")]
        public List<DoorPayload> Doors { get; set; } = new List<DoorPayload>();

        /// <summary>
        /// Room boundary footprint as XY pairs.
        /// </summary>
        [JsonPropertyName("floorPolygon")]
        public List<double[]> FloorPolygon { get; set; } = new List<double[]>();
    }

    /// <summary>
    /// Per-room metadata sent alongside the geometry.
    /// </summary>
    public class RoomPayload
    {
        [JsonPropertyName("name")]
        public string Name { get; set; }

        [JsonPropertyName("number")]
        public string Number { get; set; }

        /// <summary>
        /// Not nullable, so an unset value serializes as 0 rather than null.
        /// </summary>
        [JsonPropertyName("heightOverTerrain")]
        public double HeightOverTerrain { get; set; }

        /// <summary>
        /// Concatenated Number values of the rooms in the same cluster.
        /// Null when no cluster context is available.
        /// </summary>
        [JsonPropertyName("clusterRoomNumbers")]
        public string ClusterRoomNumbers { get; set; }
    }

    /// <summary>
    /// Uses the same JSON keys as DoorPayload so a reader can handle both alike. Keep the two
    /// classes in step when adding fields.
    /// </summary>
    public class WindowPayload
    {
        [JsonPropertyName("id")]
        public string Id { get; set; }

        [JsonPropertyName("p1")]
        public double[] P1 { get; set; }

        [JsonPropertyName("p2")]
        public double[] P2 { get; set; }

        /// <summary>Wall normal direction [dx, dy, dz].</summary>
        [JsonPropertyName("normal")]
        public double[] Normal { get; set; }

        [JsonPropertyName("width")]
        public double Width { get; set; }

        [JsonPropertyName("height")]
        public double Height { get; set; }

        [JsonPropertyName("sillHeight")]
        public double SillHeight { get; set; }

        /// <summary>
        /// Angles are nullable so a value that was never set is sent as null instead of a
        /// misleading 0.
        /// </summary>
        [JsonPropertyName("angleLow")]
        public double? AngleLow { get; set; }

        [JsonPropertyName("angleHigh")]
        public double? AngleHigh { get; set; }

        /// <summary>"high" | "medium" | "low".</summary>
        [JsonPropertyName("confidence")]
        public string Confidence { get; set; }

        /// <summary>
        /// Each loop is a list of points, and each point is a coordinate array. The property has no
        /// default and is null when unset.
        /// </summary>
        [JsonPropertyName("glassLoops")]
        public List<List<double[]>> GlassLoops { get; set; }

        [JsonPropertyName("obbCorners")]
        public List<double[]> ObbCorners { get; set; }

        [JsonPropertyName("horizonAngles")]
        public List<double> HorizonAngles { get; set; }

        [JsonPropertyName("zenithAngles")]
        public List<double> ZenithAngles { get; set; }

        [JsonPropertyName("directionAngle")]
        public double? DirectionAngle { get; set; }

        [JsonPropertyName("referencePoint")]
        public double[] ReferencePoint { get; set; }

        [JsonPropertyName("externalReferencePoint")]
        public double[] ExternalReferencePoint { get; set; }

        /// <summary>
        /// Not nullable, so it always serializes, as 0 when unset.
        /// </summary>
        [JsonPropertyName("glazingRatio")]
        public double GlazingRatio { get; set; }
    }

    /// <summary>
    /// Min and Max are coordinate arrays with no default, so they are null until assigned.
    /// </summary>
    public class BboxPayload
    {
        [JsonPropertyName("min")]
        public double[] Min { get; set; }

        [JsonPropertyName("max")]
        public double[] Max { get; set; }
    }

    /// <summary>
    /// Door opening geometry entry.
    /// Parallel to WindowPayload.
    /// </summary>
    public class DoorPayload
    {
        /// <summary>
        /// Same keys as WindowPayload. Property order does not matter to the JSON reader.
        /// </summary>
        [JsonPropertyName("id")]
        public string Id { get; set; }

        [JsonPropertyName("p1")]
        public double[] P1 { get; set; }

        [JsonPropertyName("p2")]
        public double[] P2 { get; set; }

        [JsonPropertyName("width")]
        public double Width { get; set; }

        [JsonPropertyName("height")]
        public double Height { get; set; }

        [JsonPropertyName("sillHeight")]
        public double SillHeight { get; set; }

        [JsonPropertyName("normal")]
        public double[] Normal { get; set; }

        [JsonPropertyName("angleLow")]
        public double? AngleLow { get; set; }

        [JsonPropertyName("angleHigh")]
        public double? AngleHigh { get; set; }

        [JsonPropertyName("confidence")]
        public string Confidence { get; set; }

        [JsonPropertyName("glassLoops")]
        public List<List<double[]>> GlassLoops { get; set; }

        [JsonPropertyName("obbCorners")]
        public List<double[]> ObbCorners { get; set; }

        [JsonPropertyName("horizonAngles")]
        public List<double> HorizonAngles { get; set; }

        [JsonPropertyName("zenithAngles")]
        public List<double> ZenithAngles { get; set; }

        [JsonPropertyName("directionAngle")]
        public double? DirectionAngle { get; set; }

        [JsonPropertyName("referencePoint")]
        public double[] ReferencePoint { get; set; }

        [JsonPropertyName("externalReferencePoint")]
        public double[] ExternalReferencePoint { get; set; }

        [JsonPropertyName("glazingRatio")]
        public double GlazingRatio { get; set; }
    }

    /// <summary>
    /// Top-level wrapper for multi-room analysis.
    /// Each entry in Rooms carries its own Geometry payload and optional Analysis result.
    /// </summary>
    public class MultiRoomPayload
    {
        /// <summary>
        /// Starts empty, so a batch with no rooms serializes as an empty array.
        /// </summary>
        [JsonPropertyName("rooms")]
        public List<RoomEntry> Rooms { get; set; } = new List<RoomEntry>();

        /// <summary>
        /// Regulatory standard the batch was analysed against ("SE" or "NO").
        /// Defaults to "SE".
        /// </summary>
        [JsonPropertyName("standard")]
        public string Standard { get; set; } = "SE";
    }

    /// <summary>
    /// One room entry in a multi-room analysis payload.
    /// </summary>
    public class RoomEntry
    {
        /// <summary>
        /// Geometry is always present. Analysis stays null for an entry that carries only geometry.
        /// </summary>
        [JsonPropertyName("geometry")]
        public GeometryPayload Geometry { get; set; } = new GeometryPayload();

        [JsonPropertyName("analysis")]
        public AnalysisResultPayload Analysis { get; set; }
    }

    /// <summary>
    /// Compact analysis result.
    /// Heatmap pixels are flattened as [x, y, df, x, y, df, ...] to minimise payload size.
    /// </summary>
    public class AnalysisResultPayload
    {
        [JsonPropertyName("success")]
        public bool Success { get; set; }

        /// <summary>
        /// The statistics are nullable so a failed or skipped entry can leave them out instead of
        /// reporting zeros.
        /// </summary>
        [JsonPropertyName("isCompliant")]
        public bool? IsCompliant { get; set; }

        [JsonPropertyName("minDF")]
        public double? MinDF { get; set; }

        [JsonPropertyName("maxDF")]
        public double? MaxDF { get; set; }

        [JsonPropertyName("averageDF")]
        public double? AverageDF { get; set; }

        [JsonPropertyName("compliancePercentage")]
        public double? CompliancePercentage { get; set; }

        [JsonPropertyName("analyzedArea")]
        public double? AnalyzedArea { get; set; }

        [JsonPropertyName("errorMessage")]
        public string ErrorMessage { get; set; }

        /// <summary>Flat [x, y, df, x, y, df, ...] triplets for all valid pixels.</summary>
        [JsonPropertyName("heatmapPixels")]
        public List<double> HeatmapPixels { get; set; }

        /// <summary>
        /// When both are filled, HeatmapPixels holds 3 × ValidPixelCount values. For example, 250
        /// pixels give 750 doubles.
        /// </summary>
        [JsonPropertyName("validPixelCount")]
        public int? ValidPixelCount { get; set; }

        [JsonPropertyName("compliantPixelCount")]
        public int? CompliantPixelCount { get; set; }

        [JsonPropertyName("compliantArea")]
        public double? CompliantArea { get; set; }

        /// <summary>
        /// Skipped is separate from Success, so a skipped room is not the same as a failed one.
        /// SkipReason says why it was skipped.
        /// </summary>
        [JsonPropertyName("skipped")]
        public bool Skipped { get; set; }

        [JsonPropertyName("skipReason")]
        public string SkipReason { get; set; }
    }
}
