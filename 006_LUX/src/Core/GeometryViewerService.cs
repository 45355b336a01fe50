using System.Text.Json;
using System.Windows;
using System.Windows.Threading;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using LUX.Models;
using LUX.UI;
using LUX.Utils;
using Sentry;

namespace LUX.Core;

/// <summary>
/// Service responsible for updating the 3D geometry viewer with obstruction visualization.
/// Uses cached API mesh to avoid redundant coordinate transformations.
/// 
/// Architecture:
/// - Uses cachedApiMesh (API format, already transformed) passed from caller
/// - Only builds viewer-specific data (windows, elevated slabs) here
/// </summary>
public class GeometryViewerService
{
    /// <summary>
    /// Builds a GeometryPayload for the Three.js viewer.
    /// Accepts cached API mesh instead of re-converting from Revit solids.
    /// </summary>
    internal GeometryPayload BuildGeometryPayload(
        RoomData room,
        List<WindowData> windows,
        List<DoorData> doors,
        List<Solid> contextSolids,
        List<double[]> cachedApiMesh,
        double groundLevelZ_m)
    {
        // 1. Extract mesh from cached API format (NO TRANSFORMATION - mesh is already in API format)
        var allVertices = new List<double>();

        // Only the first three values of each entry are appended, in order, to one flat x,y,z
        // list. An entry with fewer than three values throws and aborts the whole payload.
        foreach (var tri in cachedApiMesh)
        {
            allVertices.Add(tri[0]);
            allVertices.Add(tri[1]);
            allVertices.Add(tri[2]);
        }

        // 2. Calculate cut plane height (floor level + margin)
        var floorLevel_m = (room.FloorElevation * Constants.FEET_TO_METERS);
        // All payload heights are relative to groundLevelZ_m, which is why GroundLevel is sent as
        // 0.0. The cut plane sits 2 m above the room floor: a floor at 32.8084 ft (10.0 m) with
        // the ground at 1.0 m gives 9.0 + 2.0 = 11.0 m.
        var cutPlaneHeight = floorLevel_m - groundLevelZ_m + 2.0;

        // 3. Calculate max height for camera setup
        var maxHeight_m = CalculateMaxHeight(contextSolids, cutPlaneHeight, groundLevelZ_m);

        // 4. Build window payloads
        var windowPayloads = BuildWindowPayloads(windows, room, groundLevelZ_m);

        // 5. Build door payloads
        var doorPayloads = BuildDoorPayloads(doors, room, groundLevelZ_m);

        // 6. Build floor polygon
        var floorPolygon = BuildFloorPolygon(room, groundLevelZ_m);

        // 7. Create the GeometryPayload
        return new GeometryPayload
        {
            Mesh = allVertices,
            ElementId = "Analysis Context",
            GroundLevel = 0.0,
            CutPlaneHeight = cutPlaneHeight,
            MaxHeight = maxHeight_m,
            RoomInfo = new RoomPayload
            {
                Name = room.RoomName,
                Number = room.RoomNumber,
                HeightOverTerrain = room.HeightFloorOverTerrain * Constants.FEET_TO_METERS,
                ClusterRoomNumbers = room.ClusterRoomNumbers
            },
            Windows = windowPayloads,
            Doors = doorPayloads,
            FloorPolygon = floorPolygon
        };
    }

    /// <summary>
    /// Calculates the maximum height of the analysis context.
    /// </summary>
    private double CalculateMaxHeight(List<Solid> contextSolids, double fallbackHeight, double groundLevelZ_m)
    {
        if (contextSolids.Count == 0)
        {
            // With no context solids, the camera height falls back to 5 m above the cut plane, so
            // a cut plane at 11.0 m gives 16.0 m.
            return fallbackHeight + 5.0;
        }

        BoundingBoxXYZ? combinedBbox = null;

        foreach (var solid in contextSolids)
        {
            var bbox = GeometryUtils.GetModelBoundingBox(solid);
            if (bbox == null) continue;

            if (combinedBbox == null)
            {
                combinedBbox = bbox;
            }
            else
            {
                combinedBbox.Min = new XYZ(
                    Math.Min(combinedBbox.Min.X, bbox.Min.X),
                    Math.Min(combinedBbox.Min.Y, bbox.Min.Y),
                    Math.Min(combinedBbox.Min.Z, bbox.Min.Z)
                );
                combinedBbox.Max = new XYZ(
                    Math.Max(combinedBbox.Max.X, bbox.Max.X),
                    Math.Max(combinedBbox.Max.Y, bbox.Max.Y),
                    Math.Max(combinedBbox.Max.Z, bbox.Max.Z)
                );
            }
        }

        if (combinedBbox == null)
        {
            // Reached when every solid lacked a bounding box, and uses the same 5 m fallback.
            return fallbackHeight + 5.0;
        }

        var maxZ_ft = combinedBbox.Max.Z;
        var maxZ_m = maxZ_ft * Constants.FEET_TO_METERS;

        // Only the top of the combined box is used, relative to ground, and it is not compared
        // with the cut plane. For example, 98.4252 ft (30.0 m) with the ground at 1.0 m gives 29.0
        // m.
        return maxZ_m - groundLevelZ_m;
    }

    /// <summary>
    /// Builds window visualization payloads.
    /// Calculates direction vectors and height ranges for the 3D viewer.
    /// </summary>
    private List<WindowPayload> BuildWindowPayloads(List<WindowData> windows, RoomData room, double groundLevelZ_m)
    {
        var windowPayloads = new List<WindowPayload>();

        foreach (var hostWin in windows)
        {
            if (hostWin.SillExtendedCorner1 == null || hostWin.SillExtendedCorner2 == null) continue;

            // Project 2D points to Z=0 to get horizontal direction
            var p1_2d = GeometryUtils.ConvertRevitPointToApi(hostWin.SillExtendedCorner1, 0);
            // Both sill corners are converted at Z 0 and only X and Y are kept. Their Z is
            // replaced by the opening's bottom and top, so P1 to P2 spans the opening vertically
            // as well as across the sill.
            var p2_2d = GeometryUtils.ConvertRevitPointToApi(hostWin.SillExtendedCorner2, 0);

            // Calculate heights relative to absolute Z=0
            // We use GlobalSillZ (the actual physical height of the opening in the building)
            // minus the ground level.
            // This ensures that a window at 5.0m global sill height appears 5.0m above the terrain.
            var windowBottom_m = hostWin.GlobalSillZ * Constants.FEET_TO_METERS - groundLevelZ_m;
            // A sill of 16.4042 ft (5.0 m) with the ground at 1.0 m gives a bottom of 4.0 m, and a
            // 6.5617 ft (2.0 m) opening puts the top at 6.0 m.
            var windowTop_m = windowBottom_m + hostWin.WindowHeight * Constants.FEET_TO_METERS;

            // AngleLow and AngleHigh are fixed at 0 and 45 for every opening. Normal defaults to
            // +X when no outward vector was found.
            var windowPayload = new WindowPayload
            {
                Id = hostWin.WindowId.ToString(),
                // Use absolute Z for the line segment endpoints
                P1 = new[] { p1_2d[0], p1_2d[1], windowBottom_m },
                P2 = new[] { p2_2d[0], p2_2d[1], windowTop_m },
                Width = hostWin.TrueWidth * Constants.FEET_TO_METERS,
                Height = hostWin.WindowHeight * Constants.FEET_TO_METERS,
                SillHeight = hostWin.SillHeight * Constants.FEET_TO_METERS, // Interior floor level
                Normal = hostWin.OutwardVector != null
                    ? new[] { hostWin.OutwardVector.X, hostWin.OutwardVector.Y, hostWin.OutwardVector.Z }
                    : new[] { 1.0, 0.0, 0.0 },
                AngleLow = 0.0,
                AngleHigh = 45.0,
                Confidence = hostWin.AnalysisConfidence.ToString(),
                GlassLoops = GetTransformedGlassLoops(
                    hostWin.VisualizationLoops,
                    hostWin.WindowId,
                    room.OriginalRoom.Document,
                    groundLevelZ_m),
                ObbCorners = BuildObbCorners(hostWin.OuterProjectedPoints, hostWin.InnerProjectedPoints, groundLevelZ_m),

                // Angular data for 3D color visualization (obstruction type per direction)
                HorizonAngles = hostWin.HorizonAngles,
                ZenithAngles = hostWin.ZenithAngles,
                DirectionAngle = hostWin.DirectionAngle,

                // Reference points for debugging
                ReferencePoint = hostWin.ObstructionReferencePoint,
                ExternalReferencePoint = hostWin.ExternalObstructionReferencePoint,
                
                // Glazing ratio: Fraction of window opening that is glass (0.0-1.0)
                // Used for transmittance calculations in Daylight Factor analysis
                GlazingRatio = Math.Round(hostWin.GlazingRatio, 3)
            };

            windowPayloads.Add(windowPayload);
        }

        return windowPayloads;
    }

    /// <summary>
    /// Builds door visualization payloads.
    /// Similar to windows but with door-specific height calculations.
    /// </summary>
    private List<DoorPayload> BuildDoorPayloads(List<DoorData> doors, RoomData room, double groundLevelZ_m)
    {
        var doorPayloads = new List<DoorPayload>();

        foreach (var hostDoor in doors)
        {
            // An opening without both sill corners is left out of the payload entirely, not sent
            // with partial data.
            if (hostDoor.SillExtendedCorner1 == null || hostDoor.SillExtendedCorner2 == null) continue;

            // Project 2D points to Z=0 to get horizontal direction
            var p1_2d = GeometryUtils.ConvertRevitPointToApi(hostDoor.SillExtendedCorner1, 0);
            var p2_2d = GeometryUtils.ConvertRevitPointToApi(hostDoor.SillExtendedCorner2, 0);

            // Calculate heights relative to absolute Z=0
            var doorBottom_m = hostDoor.GlobalSillZ * Constants.FEET_TO_METERS - groundLevelZ_m;
            var doorTop_m = doorBottom_m + hostDoor.DoorHeight * Constants.FEET_TO_METERS;

            var doorPayload = new DoorPayload
            {
                Id = hostDoor.DoorId.ToString(),
                P1 = new[] { p1_2d[0], p1_2d[1], doorBottom_m },
                P2 = new[] { p2_2d[0], p2_2d[1], doorTop_m },
                Width = hostDoor.TrueWidth * Constants.FEET_TO_METERS,
                Height = hostDoor.DoorHeight * Constants.FEET_TO_METERS,
                SillHeight = hostDoor.SillHeight * Constants.FEET_TO_METERS,
                Normal = hostDoor.OutwardVector != null
                    ? new[] { hostDoor.OutwardVector.X, hostDoor.OutwardVector.Y, hostDoor.OutwardVector.Z }
                    : new[] { 1.0, 0.0, 0.0 },
                AngleLow = 0.0,
                AngleHigh = 45.0,
                Confidence = hostDoor.AnalysisConfidence.ToString(),
                GlassLoops = GetTransformedGlassLoops(
                    hostDoor.VisualizationLoops,
                    hostDoor.DoorId,
                    room.OriginalRoom.Document,
                    groundLevelZ_m),
                ObbCorners = BuildObbCorners(hostDoor.OuterProjectedPoints, hostDoor.InnerProjectedPoints, groundLevelZ_m),

                // Angular data for 3D color visualization (obstruction type per direction)
                HorizonAngles = hostDoor.HorizonAngles,
                ZenithAngles = hostDoor.ZenithAngles,
                DirectionAngle = hostDoor.DirectionAngle,

                // Reference points for debugging
                ReferencePoint = hostDoor.ObstructionReferencePoint,
                ExternalReferencePoint = hostDoor.ExternalObstructionReferencePoint,
                
                // Glazing ratio: Fraction of door opening that is glass (0.0-1.0)
                // Used for transmittance calculations in Daylight Factor analysis
                GlazingRatio = Math.Round(hostDoor.GlazingRatio, 3)
            };

            doorPayloads.Add(doorPayload);
        }

        return doorPayloads;
    }

    /// <summary>
    /// Builds floor polygon for the room.
    /// </summary>
    private List<double[]> BuildFloorPolygon(RoomData room, double groundLevelZ_m)
    {
        var polygon = new List<double[]>();

        if (room.RoomPolygon != null)
        {
            // Every polygon point shares the floor height relative to ground, and a null polygon
            // yields an empty list.
            var floorZ = room.FloorElevation * Constants.FEET_TO_METERS - groundLevelZ_m;
            foreach (var pt in room.RoomPolygon)
            {
                polygon.Add(new[] { pt[0] * Constants.FEET_TO_METERS, pt[1] * Constants.FEET_TO_METERS, floorZ });
            }
        }

        return polygon;
    }

    /// <summary>
    /// Safely gets the glass loops in WORLD COORDINATES for visualization.
    /// Retrieves the transform from the FamilyInstance using its ElementId.
    /// </summary>
    private List<List<double[]>>? GetTransformedGlassLoops(
        List<CurveLoop>? visualizationLoops,
        ElementId elementId,
        Document doc,
        double groundLevelZ_m)
    {
        // Returns null for no loops, for an id that no longer resolves to a FamilyInstance, and
        // when the transform throws.
        if (visualizationLoops == null || !visualizationLoops.Any()) return null;

        try
        {
            // Re-acquire the instance and its transform
            if (doc.GetElement(elementId) is FamilyInstance fi)
            {
                // Door loops come from type data shared by all instances of a type, so this
                // element's current transform supplies the placement. Each element is re-acquired
                // from the document by id for that purpose.
                var transform = fi.GetTotalTransform();
                return visualizationLoops.Select(loop =>
                    loop.Select(curve =>
                    {
                        // Only the start point of each curve is taken, so a closed loop lists
                        // every vertex once and arcs are reduced to their endpoints.
                        var p = curve.GetEndPoint(0);
                        var pt = transform.OfPoint(p);
                        return new[] { pt.X * Constants.FEET_TO_METERS, pt.Y * Constants.FEET_TO_METERS, (pt.Z * Constants.FEET_TO_METERS) - groundLevelZ_m };
                    }).ToList()
                ).ToList();
            }
        }
        catch (Exception ex)
        {
            SimpleLogger.Warn(WarningCode.W4103_ViewerUpdateFailed, $"Failed to transform glass loops for element {elementId}: {ex.Message}");
        }

        return null;
    }

    /// <summary>
    /// Builds OBB corners for frame visualization.
    /// </summary>
    private List<double[]>? BuildObbCorners(List<XYZ>? outerPoints, List<XYZ>? innerPoints, double groundLevelZ_m)
    {
        // The result is eight corners, outer four then inner four. Fewer than four on either side
        // returns null rather than a partial frame.
        if (outerPoints == null || innerPoints == null || outerPoints.Count < 4 || innerPoints.Count < 4)
            return null;

        var corners = new List<double[]>();

        // Outer corners
        foreach (var p in outerPoints.Take(4))
        {
            corners.Add(new[] { p.X * Constants.FEET_TO_METERS, p.Y * Constants.FEET_TO_METERS, (p.Z * Constants.FEET_TO_METERS) - groundLevelZ_m });
        }

        // Inner corners
        foreach (var p in innerPoints.Take(4))
        {
            corners.Add(new[] { p.X * Constants.FEET_TO_METERS, p.Y * Constants.FEET_TO_METERS, (p.Z * Constants.FEET_TO_METERS) - groundLevelZ_m });
        }

        return corners;
    }

    /// <summary>
    /// Fallback method for footprint-only payload when context creation fails.
    /// </summary>
    internal GeometryPayload BuildFootprintOnlyPayload(RoomData room)
    {
        // Ground is taken at the room's own ground level with empty inputs. The result has no mesh
        // or openings, and its height falls back to the cut plane plus 5 m.
        var footprintZ_m = (room.GroundLevelElevation * Constants.FEET_TO_METERS);
        return BuildGeometryPayload(room, new List<WindowData>(), new List<DoorData>(), new List<Solid>(), new List<double[]>(), footprintZ_m);
    }

    // ===================== Multi-Room Methods =====================

    /// <summary>
    /// Updates the 3D viewer with multiple rooms and their analysis results.
    /// Uses the MultiRoomPayload format.
    /// </summary>
    /// <param name="roomResults">List of completed RoomAnalysisResults</param>
    public void UpdateViewerMultiRoom(List<RoomAnalysisResult> roomResults)
    {
        // With no viewer open, nothing is built or serialized.
        if (GeometryView.Instance == null)
        {
            return;
        }

        try
        {
            // Get the selected standard from settings
            string? selectedStandard = AnalysisSettingsView.Instance?.CurrentSettings?.DaylightStandard;
            // "SE" is used when the settings view or its standard is unavailable, and the same
            // value drives compliance below.
            string standard = selectedStandard ?? "SE";

            var multiRoomPayload = new MultiRoomPayload { Standard = standard };

            foreach (var result in roomResults)
            {
                // A room without a viewer payload is left out even when it has analysis results.
                if (result.ViewerPayload != null)
                {
                    // Build analysis result payload (with optional heatmap)
                    var analysisPayload = BuildAnalysisPayload(result, standard);

                    multiRoomPayload.Rooms.Add(new RoomEntry
                    {
                        Geometry = result.ViewerPayload,
                        Analysis = analysisPayload
                    });
                }
            }

            // If no room has a payload, nothing is sent, so the viewer keeps its previous scene.
            if (multiRoomPayload.Rooms.Count == 0)
            {
                SimpleLogger.Warn(WarningCode.W4103_ViewerUpdateFailed, "No viewer payloads available for multi-room update.");
                return;
            }

            // Serialize and send
            string json = JsonSerializer.Serialize(multiRoomPayload);

            SimpleLogger.Info($"[GeometryViewerService] Updating 3D Viewer with {multiRoomPayload.Rooms.Count} room(s)...");

            // Update GeometryView on UI thread
            System.Windows.Application.Current.Dispatcher.InvokeAsync(() =>
            {
                // Serialization runs on the calling thread, and only the scene update is queued to
                // the UI thread. InvokeAsync is not awaited, so this method returns before the
                // scene changes, and exceptions thrown inside the callback are not caught by the
                // catch below. Instance is checked again because the view may be gone by the time
                // the callback runs.
                GeometryView.Instance?.UpdateMultiRoomScene(json);
            });
        }
        catch (Exception ex)
        {
            SimpleLogger.Warn(WarningCode.W4103_ViewerUpdateFailed, "Multi-room viewer update failed: " + ex.Message);
        }
    }

    /// <summary>
    /// Builds an AnalysisResultPayload from a RoomAnalysisResult.
    /// Includes heatmap pixel data when DaylightResult is available.
    /// </summary>
    private static AnalysisResultPayload BuildAnalysisPayload(RoomAnalysisResult result, string standard)
    {
        // Skipped is checked first, so a skipped result never reports daylight values.
        if (result.Skipped)
        {
            return new AnalysisResultPayload
            {
                Success = false,
                Skipped = true,
                SkipReason = result.SkipReason
            };
        }

        if (result.DaylightResult != null)
        {
            var dl = result.DaylightResult;

            // Build heatmap pixels array: [x, y, df, x, y, df, ...]
            List<double>? heatmapPixels = null;
            if (dl.ValidPixels != null && dl.ValidPixels.Count > 0)
            {
                // Three values are stored per pixel, rounded to four decimals to keep the JSON
                // compact.
                heatmapPixels = new List<double>(dl.ValidPixels.Count * 3);
                foreach (var pixel in dl.ValidPixels)
                {
                    heatmapPixels.Add(Math.Round(pixel.X_m, 4));
                    heatmapPixels.Add(Math.Round(pixel.Y_m, 4));
                    heatmapPixels.Add(Math.Round(pixel.DaylightFactor, 4));
                }
            }

            return new AnalysisResultPayload
            {
                Success = true,
                IsCompliant = dl.IsCompliantFor(standard),
                MinDF = Math.Round(dl.MinDF, 2),
                MaxDF = Math.Round(dl.MaxDF, 2),
                AverageDF = Math.Round(dl.AverageDF, 2),
                CompliancePercentage = Math.Round(dl.CompliancePercentage, 1),
                AnalyzedArea = Math.Round(dl.AnalyzedArea_m2, 2),
                HeatmapPixels = heatmapPixels,
                ValidPixelCount = dl.ValidPixelCount,
                CompliantPixelCount = dl.CompliantPixelCount,
                CompliantArea = Math.Round(dl.CompliantArea_m2, 2)
            };
        }

        // Reached when a result is neither skipped nor carries daylight data, and falls back to a
        // generic message.
        return new AnalysisResultPayload
        {
            Success = false,
            ErrorMessage = result.ErrorMessage ?? "Analysis failed"
        };
    }
}
