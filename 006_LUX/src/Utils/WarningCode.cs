using System.ComponentModel;

namespace LUX.Utils;

/// <summary>
/// Centralized warning codes for the LUX daylight analysis pipeline.
/// Codes use 4 digits (max 9999) and are grouped in thousands by topic area.
/// Every code has a [Description] attribute for description lookup.
/// </summary>
public enum WarningCode
{
    // ──────────────────────────────────────────────────────────────
    // 0000–0999 — General / GENERIC
    // ──────────────────────────────────────────────────────────────

    /// <summary>Untyped catch-all for legacy or not-yet-classified warnings.</summary>
    [Description("Unknown or generic warning")]
    W0000_Generic = 0,

    /// <summary>No floor levels in the document; ground level cannot be identified.</summary>
    [Description("No floor levels found in the project. Ground Level cannot be identified.")]
    W1001_GroundLevelNotFound = 1001,

    /// <summary>Multiple candidate levels found for the ground floor; heuristics applied.</summary>
    [Description("Multiple levels found for ground floor rules. Heuristics applied.")]
    W1002_MultipleGroundLevels = 1002,

    /// <summary>Ground floor level not found by name; fell back to elevation-closest level.</summary>
    [Description("Ground floor not recognized by name. Selected level by elevation closest to 0.")]
    W1003_GroundLevelHeuristicFallback = 1003,

    /// <summary>A linked Revit model is not loaded; its elements are skipped.</summary>
    [Description("Revit-Link is not loaded or not found. Skipping elements from this link.")]
    W1004_LinkedFileMissing = 1004,

    /// <summary>Room has no valid BoundingBox; spatial filter may miss elements near this room.</summary>
    [Description("Room has no valid BoundingBox. Spatial filter may miss elements near this room.")]
    W1005_NoBoundingBox = 1005,

    /// <summary>No rooms provided to room analysis.</summary>
    [Description("No rooms provided for analysis.")]
    W1201_NoRoomsProvided = 1201,

    /// <summary>Room boundaries could not be retrieved.</summary>
    [Description("Failed to get boundaries for room.")]
    W1202_RoomBoundaryError = 1202,

    /// <summary>Room cluster analysis failed.</summary>
    [Description("Room cluster analysis failed.")]
    W1203_RoomClusterError = 1203,

    /// <summary>Room has no LocationPoint; BoundingBox center used as fallback reference point.</summary>
    [Description("Room has no LocationPoint. Using BoundingBox center.")]
    W1204_RoomNoLocationPoint = 1204,

    /// <summary>No opening elements found (or all found were filtered out); room skipped.</summary>
    [Description("No opening elements found or all filtered out. Skipping room.")]
    W1205_NoOpeningsFound = 1205,

    // ──────────────────────────────────────────────────────────────
    // 2000–2999 — Windows / Doors / Skylights (Element level)
    // ──────────────────────────────────────────────────────────────

    /// <summary>Element has no center point; analysis skipped.</summary>
    [Description("Window/Door has no CenterPoint. Skipping analysis.")]
    W2001_ElementNoCenterPoint = 2001,

    /// <summary>Window/Door geometry scan returned an invalid result.</summary>
    [Description("Window/Door geometry scan returned invalid result.")]
    W2002_InvalidGeometryScan = 2002,

    /// <summary>No glass geometry found in the element.</summary>
    [Description("No glass geometry found for the element.")]
    W2003_NoGlassFound = 2003,

    /// <summary>Boolean union of geometry solids failed.</summary>
    [Description("Boolean union of geometry solids failed.")]
    W2004_GeometryUnionFailed = 2004,

    /// <summary>Roof footprint transformation failed.</summary>
    [Description("Roof footprint transformation failed.")]
    W2005_RoofTransformationFailed = 2005,

    /// <summary>Element is null or could not be retrieved from the document.</summary>
    [Description("Element is null or could not be retrieved.")]
    W2101_ElementMissing = 2101,

    /// <summary>Element thickness or height could not be determined.</summary>
    [Description("Could not determine thickness or height for element.")]
    W2102_ThicknessNotDetermined = 2102,

    /// <summary>Profile loop is empty or contains no curves.</summary>
    [Description("Profile loop is empty or contains no curves.")]
    W2103_InvalidProfileLoop = 2103,

    /// <summary>Element type is not supported for this analysis.</summary>
    [Description("Unsupported or invalid element type for this analysis.")]
    W2104_UnsupportedElementType = 2104,

    /// <summary>Curve sorting failed: gap found or loop not closed.</summary>
    [Description("Curve sorter error: Gap found or loop not closed.")]
    W2105_InvalidCurveLoop = 2105,

    /// <summary>Multiple solids of an element could not be merged.</summary>
    [Description("Could not merge solids for element.")]
    W2106_SolidMergeFailed = 2106,

    // ──────────────────────────────────────────────────────────────
    // 2500–2999 — Analysis phase (daylight & orientation)
    // ──────────────────────────────────────────────────────────────

    /// <summary>No daylight result available; heatmap and visualization skipped.</summary>
    [Description("No daylight result available for visualization/heatmap.")]
    W2501_NoDaylightResult = 2501,

    /// <summary>Every element in the analysis failed or was invalid.</summary>
    [Description("All elements in the analysis failed or were invalid.")]
    W2502_AllElementsFailed = 2502,

    /// <summary>Wall depth or host information could not be determined.</summary>
    [Description("Wall depth or host information could not be determined.")]
    W2503_HostInfoMissing = 2503,

    /// <summary>Geometry correction applied due to large gaps.</summary>
    [Description("Geometry correction applied due to large gaps.")]
    W2504_GeometryCorrectionApplied = 2504,

    /// <summary>No glass bounding box found; fallback area used.</summary>
    [Description("No glass bounding box found. Using fallback area.")]
    W2505_NoGlassBBoxFound = 2505,

    /// <summary>Both sides of the opening lie inside selected rooms; FacingOrientation fallback used.</summary>
    [Description("Room-side test: both sides of opening lie inside selected rooms. Interior opening suspected — FacingOrientation fallback used.")]
    W2506_InteriorOpening = 2506,

    /// <summary>Neither side of the opening lies inside selected rooms; FacingOrientation fallback used.</summary>
    [Description("Room-side test: neither side of opening detected inside selected rooms (thick wall or no adjacent selected room) — FacingOrientation fallback used.")]
    W2507_RoomSideAmbiguous = 2507,

    /// <summary>Host wall is not exterior; window filtered as interior element.</summary>
    [Description("Host wall of window is not Exterior. Window filtered as interior element.")]
    W2508_NonExteriorHostWall = 2508,

    /// <summary>Outward direction of the opening required correction.</summary>
    [Description("Outward direction of opening required correction. Likely cause: mirrored or incorrectly modeled family.")]
    W2509_OutwardVectorCorrected = 2509,

    /// <summary>Wall depth could not be determined via raycasting; face geometry or width split used instead.</summary>
    [Description("Wall depth could not be determined via raycasting. Fallback used face geometry (HostObjectUtils.GetSideFaces) to derive asymmetric depths from the opening center; if that also failed, a symmetric 50/50 split from CompoundStructure.GetWidth() was used. Separate adjacent walls (e.g. a Dämmwand modelled as a distinct wall) are not included.")]
    W2510_WallDepthEstimated = 2510,

    /// <summary>Host wall is curved; host-wall metadata fallback used instead of lateral raycasting.</summary>
    [Description("Host wall has curved geometry (Arc or similar). Lateral probe raycasting is not supported for curved walls; host-wall metadata fallback is used instead.")]
    W2511_CurvedHostWall = 2511,

    // ──────────────────────────────────────────────────────────────
    // 3000–3999 — LuxAPI (parameter shaping & calculation)
    // ──────────────────────────────────────────────────────────────

    /// <summary>JSON serialization or payload read/write failure on the LUX API boundary.</summary>
    [Description("Could not save or read JSON request/response payload.")]
    W3001_JsonSerializationError = 3001,

    /// <summary>API simulation did not succeed.</summary>
    [Description("API simulation did not succeed.")]
    W3002_ApiSimulationFailed = 3002,

    /// <summary>Obstruction analysis failed or returned no success.</summary>
    [Description("Obstruction analysis failed or returned no success.")]
    W3003_ObstructionAnalysisFailed = 3003,

    /// <summary>One or more openings have missing/incomplete horizon/zenith angles; server computes fallback obstruction.</summary>
    [Description("One or more openings have missing or incomplete horizon/zenith angles in the /run payload. Server will compute fallback obstruction for those openings.")]
    W3004_ObstructionAnglesIncomplete = 3004,

    // ──────────────────────────────────────────────────────────────
    // 4000–4999 — Visualization / 3D Viewer / UI
    // ──────────────────────────────────────────────────────────────

    /// <summary>View name was already taken; fell back to another name.</summary>
    [Description("View name was already taken. Using fallback name.")]
    W4001_ViewNameConflict = 4001,

    /// <summary>View or UI component was not initialized; defaults used.</summary>
    [Description("View or UI component not initialized. Using defaults.")]
    W4002_ViewNotInitialized = 4002,

    /// <summary>Material or asset for visualization could not be found.</summary>
    [Description("Could not find material or asset for visualization.")]
    W4101_MaterialNotFound = 4101,

    /// <summary>Visualization edges or solid could not be generated.</summary>
    [Description("Visualization edges or solid could not be generated.")]
    W4102_VisualizationError = 4102,

    /// <summary>3D Viewer component could not be updated.</summary>
    [Description("Failed to update 3D Viewer component.")]
    W4103_ViewerUpdateFailed = 4103,
}
