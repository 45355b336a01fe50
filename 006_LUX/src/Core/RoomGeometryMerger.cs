/*
 * Builds a RoomCluster from a list of Revit rooms by taking one positive-volume solid per room,
 * unioning those solids into a single solid, and then deriving a bounding box, a 2D floor outline
 * and a floor elevation from the result. CreateCluster drives the steps in order.
 * ExtractSolidsFromRooms calls GetRoomSolid for each room, and MergeRoomSolids folds the solids
 * together with pairwise Boolean unions. ExtractFloorPolygon tries the lowest horizontal face of
 * the merged solid first and then the primary room's first boundary loop. GetFloorElevation reads
 * the primary room's bounding box before falling back to the merged one. Each step logs its
 * problems through SimpleLogger and signals failure with null, so CreateCluster returns null
 * instead of a cluster with missing solid or polygon.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using LUX.Models;
using LUX.Utils;
using System;
using System.Collections.Generic;
using System.Linq;

namespace LUX.Core
{
    /// <summary>
    /// Merges Revit room geometries using Boolean union operations
    /// Handles solid extraction, Boolean union, and fallback polygon extraction
    /// </summary>
    public class RoomGeometryMerger
    {
        /// <summary>
        /// Shared read-only geometry options, used only by GetRoomSolid: Fine detail level with
        /// references computed.
        /// </summary>
        private readonly Options _geometryOptions = new Options
        {
            DetailLevel = ViewDetailLevel.Fine,
            ComputeReferences = true
        };

        /// <summary>
        /// Create merged cluster from multiple rooms using Boolean union
        /// </summary>
        /// <param name="clusterRooms">List of rooms to merge</param>
        /// <param name="primaryRoom">Primary room for floor elevation reference</param>
        /// <returns>RoomCluster with merged geometry or null on failure</returns>
        public RoomCluster CreateCluster(List<Room> clusterRooms, Room primaryRoom)
        {
            // The cluster object is created before the input is validated, so on every failure
            // path below it is simply discarded and null is returned.
            var cluster = new RoomCluster(clusterRooms, primaryRoom);

            try
            {
                if (clusterRooms == null || !clusterRooms.Any())
                {
                    SimpleLogger.Error("[RoomGeometryMerger] CreateCluster: No rooms provided");
                    return null;
                }

                SimpleLogger.Debug($"[RoomGeometryMerger] Merging {clusterRooms.Count} rooms into cluster");

                // Rooms whose solid cannot be read are dropped with a warning. The merged geometry
                // can therefore cover fewer rooms than clusterRooms.Count, and only a result of
                // zero solids aborts here.
                var solids = ExtractSolidsFromRooms(clusterRooms);
                if (solids.Count == 0)
                {
                    SimpleLogger.Error("[RoomGeometryMerger] No valid solids found in any cluster room");
                    return null;
                }

                // No fallback exists for the union: a single failed pairwise union makes
                // MergeRoomSolids return null, and the whole cluster is rejected.
                cluster.MergedSolid = MergeRoomSolids(solids);
                if (cluster.MergedSolid == null)
                {
                    SimpleLogger.Error($"[RoomGeometryMerger] Boolean union failed for cluster with {clusterRooms.Count} rooms. " +
                                     $"Cannot proceed with partial geometry");
                    return null;
                }

                // The box is computed before the polygon and elevation because GetFloorElevation
                // uses it as its second choice.
                cluster.MergedBoundingBox = GeometryUtils.GetModelBoundingBox(cluster.MergedSolid);
                SimpleLogger.Debug($"[RoomGeometryMerger] Merged solid created with volume {cluster.MergedSolid.Volume:F2} ft³");

                // primaryRoom is passed so that a boundary-segment outline can be tried if the
                // merged solid yields no usable bottom face.
                cluster.MergedPolygon = ExtractFloorPolygon(cluster.MergedSolid, primaryRoom);
                if (cluster.MergedPolygon == null || !cluster.MergedPolygon.Any())
                {
                    SimpleLogger.Warn(WarningCode.W1203_RoomClusterError, "[RoomGeometryMerger] Polygon extraction failed for merged solid");
                    return null;
                }

                // The elevation prefers the primary room's own box. If the primary room's box has
                // Min.Z 10.0 ft, the result is 10.0 even when another clustered room extends lower
                // in the merged solid.
                cluster.PrimaryFloorElevation = GetFloorElevation(primaryRoom, cluster.MergedBoundingBox);
                SimpleLogger.Debug($"[RoomGeometryMerger] Floor elevation set to {cluster.PrimaryFloorElevation:F2} ft");

                SimpleLogger.Info($"[RoomGeometryMerger] Successfully created cluster '{cluster.CompositeRoomNumber}' with {clusterRooms.Count} rooms");
                return cluster;
            }
            catch (Exception ex)
            {
                // Catches exceptions that escape the individual steps. Only the message is logged,
                // and the caller receives null as with every other failure.
                SimpleLogger.Error($"[RoomGeometryMerger] Unexpected error during cluster creation: {ex.Message}");
                return null;
            }
        }

        /// <summary>
        /// Extract all valid solids from rooms
        /// </summary>
        /// <param name="rooms">List of rooms</param>
        /// <returns>List of solids</returns>
        private List<Solid> ExtractSolidsFromRooms(List<Room> rooms)
        {
            var solids = new List<Solid>();

            foreach (var room in rooms)
            {
                // GetRoomSolid already swallows Revit exceptions and returns null, so one bad room
                // cannot stop the rest of the list from being read.
                var solid = GetRoomSolid(room);
                if (solid != null)
                {
                    solids.Add(solid);
                }
                else
                {
                    SimpleLogger.Warn(WarningCode.W1202_RoomBoundaryError, $"[RoomGeometryMerger] Solid extraction failed for room '{room.Number}' " +
                                     $"(ID: {room.Id})");
                }
            }

            // Logs the ratio of valid solids, e.g. "2/3" when one of three rooms had no readable
            // solid.
            SimpleLogger.Debug($"[RoomGeometryMerger] Extracted {solids.Count}/{rooms.Count} valid solids");
            return solids;
        }

        /// <summary>
        /// Merge multiple solids using Boolean union
        /// </summary>
        /// <param name="solids">List of solids to merge</param>
        /// <returns>Merged solid or null on failure</returns>
        private Solid MergeRoomSolids(List<Solid> solids)
        {
            if (solids == null || !solids.Any())
            {
                return null;
            }

            // Single solid, no merging needed
            if (solids.Count == 1)
            {
                SimpleLogger.Debug("[RoomGeometryMerger] Single solid, no merging needed");
                // With one solid, the list element itself is returned unchanged and no Boolean
                // operation is run.
                return solids.First();
            }

            try
            {
                // Performs a left fold in list order: for solids A, B and C the result is (A ∪ B)
                // ∪ C. Each union takes the accumulated solid as its first operand.
                Solid mergedSolid = solids[0];
                int successfulUnions = 0;

                for (int i = 1; i < solids.Count; i++)
                {
                    try
                    {
                        var unionResult = BooleanOperationsUtils.ExecuteBooleanOperation(
                            mergedSolid, solids[i], BooleanOperationsType.Union);

                        // A null or zero-volume union result is treated as failure, and the method
                        // returns null instead of skipping that solid and continuing.
                        if (unionResult != null && unionResult.Volume > 0)
                        {
                            mergedSolid = unionResult;
                            successfulUnions++;
                        }
                        else
                        {
                            SimpleLogger.Error($"[RoomGeometryMerger] Boolean union produced invalid solid at index {i}");
                            return null;
                        }
                    }
                    catch (Autodesk.Revit.Exceptions.InvalidOperationException boolEx)
                    {
                        SimpleLogger.Error($"[RoomGeometryMerger] Boolean union failed at index {i}: {boolEx.Message}");
                        return null;
                    }
                }

                // successfulUnions + 1 adds the seed solid. Because any failed step returns early,
                // this count always equals solids.Count when this line is reached.
                SimpleLogger.Debug($"[RoomGeometryMerger] Successfully merged {successfulUnions + 1} solids into one (volume: {mergedSolid.Volume:F2} ft³)");
                return mergedSolid;
            }
            catch (Exception ex)
            {
                SimpleLogger.Error($"[RoomGeometryMerger] Fatal error during Boolean union: {ex.Message}");
                return null;
            }
        }

        /// <summary>
        /// Extract floor polygon from merged solid
        /// Falls back to primary room boundary if solid extraction fails
        /// </summary>
        /// <param name="mergedSolid">Merged solid geometry</param>
        /// <param name="primaryRoom">Primary room for fallback</param>
        /// <returns>List of 2D polygon coordinates</returns>
        private List<double[]> ExtractFloorPolygon(Solid mergedSolid, Room primaryRoom)
        {
            // Strategy 1: Extract from merged solid (preferred)
            var polygon = ExtractPolygonFromSolid(mergedSolid);
            if (polygon != null && polygon.Any())
            {
                SimpleLogger.Debug($"[RoomGeometryMerger] Polygon extracted from merged solid ({polygon.Count} vertices)");
                return polygon;
            }

            // Strategy 2: Fallback to primary room (acceptable degradation)
            SimpleLogger.Warn(WarningCode.W1203_RoomClusterError, "[RoomGeometryMerger] Solid-based extraction failed, using fallback strategy");
            // The fallback outline comes only from the primary room. For a three-room cluster, the
            // polygon then covers just that one room rather than the union.
            polygon = ExtractPolygonFromRoom(primaryRoom);

            if (polygon != null && polygon.Any())
            {
                SimpleLogger.Debug($"[RoomGeometryMerger] Polygon extracted from primary room boundary ({polygon.Count} vertices)");
                return polygon;
            }

            SimpleLogger.Error("[RoomGeometryMerger] All polygon extraction strategies failed");
            // Null here makes CreateCluster reject the cluster.
            return null;
        }

        /// <summary>
        /// Get floor elevation from bounding box
        /// </summary>
        /// <param name="primaryRoom">Primary room</param>
        /// <param name="fallbackBBox">Fallback bounding box</param>
        /// <returns>Floor elevation in feet</returns>
        private double GetFloorElevation(Room primaryRoom, BoundingBoxXYZ fallbackBBox)
        {
            // Try primary room first
            var roomBBox = primaryRoom.get_BoundingBox(null);
            // Passing null as the view asks Revit for the room's model bounding box.
            if (roomBBox != null)
            {
                return roomBBox.Min.Z;
            }

            // Fallback to merged solid bounding box
            if (fallbackBBox != null)
            {
                SimpleLogger.Warn(WarningCode.W1203_RoomClusterError, "[RoomGeometryMerger] Primary room BBox unavailable, using merged BBox for elevation");
                return fallbackBBox.Min.Z;
            }

            SimpleLogger.Error("[RoomGeometryMerger] No bounding box available for floor elevation, defaulting to 0.0 ft");
            // 0.0 is returned only when both the primary room's box and the merged box are null.
            return 0.0;
        }

        /// <summary>
        /// Extract 2D polygon from solid by analyzing bottom horizontal face
        /// Uses EdgeArrayArray approach to handle rooms with multiple EdgeArrays (outer + holes)
        /// </summary>
        /// <param name="solid">Revit solid geometry</param>
        /// <returns>List of polygon coordinates ([x, y] in feet)</returns>
        private List<double[]> ExtractPolygonFromSolid(Solid solid)
        {
            if (solid == null || solid.Faces.Size == 0)
            {
                return null;
            }

            try
            {
                // Find bottom horizontal face (normal Z ≈ 1 or -1, lowest Z)
                PlanarFace bottomFace = null;
                // Starting at double.MaxValue lets the first horizontal face win. Later faces
                // replace it only when strictly lower, so ties keep the earlier face.
                double lowestZ = double.MaxValue;

                foreach (Face face in solid.Faces)
                {
                    if (face is PlanarFace planarFace)
                    {
                        // Check if horizontal (normal Z component ≈ ±1)
                        if (Math.Abs(planarFace.FaceNormal.Z) > 0.9)
                        {
                            var origin = planarFace.Origin;
                            // The face's Origin Z serves as its height. For an exactly horizontal
                            // face, every point has that Z.
                            if (origin.Z < lowestZ)
                            {
                                lowestZ = origin.Z;
                                bottomFace = planarFace;
                            }
                        }
                    }
                }

                if (bottomFace == null)
                {
                    SimpleLogger.Warn(WarningCode.W1203_RoomClusterError, "[RoomGeometryMerger] No horizontal face found in solid");
                    return null;
                }

                // Get ALL edge loops (outer boundary + holes)
                var edgeLoops = bottomFace.EdgeLoops;
                // Returning null here sends ExtractFloorPolygon to the primary-room fallback.
                if (edgeLoops.Size == 0)
                {
                    return null;
                }

                // Identify outer boundary loop by largest enclosed area (Shoelace formula)
                EdgeArray outerEdgeLoop = null;
                // Starting at -1 lets even a zero-area loop be chosen, so some loop is always
                // selected whenever at least one exists.
                double maxArea = -1;

                for (int i = 0; i < edgeLoops.Size; i++)
                {
                    EdgeArray loop = edgeLoops[i];
                    var loopPoints = new List<XYZ>();

                    foreach (Edge edge in loop)
                    {
                        // Each edge contributes only its start point along the face's orientation,
                        // so a curved edge is reduced to a single vertex for the area estimate.
                        loopPoints.Add(edge.AsCurveFollowingFace(bottomFace).GetEndPoint(0));
                    }

                    // The loop with the largest area is taken as the outer boundary and holes are
                    // dropped. For example, a 20×10 ft outline (200 ft²) beats a 2×2 ft hole (4
                    // ft²).
                    double area = CalculatePolygonArea(loopPoints);
                    if (area > maxArea)
                    {
                        maxArea = area;
                        outerEdgeLoop = loop;
                    }
                }

                if (outerEdgeLoop == null)
                {
                    SimpleLogger.Error("[RoomGeometryMerger] Failed to identify outer edge loop (all areas invalid)");
                    return null;
                }

                // Extract polygon from outer boundary
                var polygon = new List<double[]>();
                // The vertices are taken again from the chosen loop the same way. Z is dropped,
                // and the first vertex is not repeated at the end, so the polygon is implicitly
                // closed.
                foreach (Edge edge in outerEdgeLoop)
                {
                    var point = edge.AsCurveFollowingFace(bottomFace).GetEndPoint(0);
                    polygon.Add(new double[] { point.X, point.Y });
                }

                SimpleLogger.Debug($"[RoomGeometryMerger] Extracted polygon with {polygon.Count} vertices " +
                                 $"(area: {maxArea:F2} ft², selected from {edgeLoops.Size} edge loops)");
                return polygon;
            }
            catch (Exception ex)
            {
                SimpleLogger.Error($"[RoomGeometryMerger] Error extracting polygon from solid: {ex.Message}");
                return null;
            }
        }

        /// <summary>
        /// Extract 2D polygon from single room using Revit boundary segments
        /// </summary>
        /// <param name="room">Revit room</param>
        /// <returns>List of polygon coordinates ([x, y] in feet)</returns>
        private List<double[]> ExtractPolygonFromRoom(Room room)
        {
            if (room == null)
            {
                return null;
            }

            try
            {
                // Default SpatialElementBoundaryOptions are used here.
                var boundaryOptions = new SpatialElementBoundaryOptions();
                var boundaries = room.GetBoundarySegments(boundaryOptions);

                if (boundaries == null || boundaries.Count == 0)
                {
                    return null;
                }

                // Only the first loop returned by Revit is used, and any further loops are
                // ignored.
                var firstLoop = boundaries[0];
                var polygon = new List<double[]>();

                foreach (var segment in firstLoop)
                {
                    // One vertex per segment, taken from its curve's start point, so arcs become
                    // single vertices as in the solid path.
                    var point = segment.GetCurve().GetEndPoint(0);
                    polygon.Add(new double[] { point.X, point.Y });
                }

                SimpleLogger.Debug($"[RoomGeometryMerger] Extracted {polygon.Count} vertices from room boundary segments");
                return polygon;
            }
            catch (Exception ex)
            {
                SimpleLogger.Warn(WarningCode.W1203_RoomClusterError, $"[RoomGeometryMerger] ExtractPolygonFromRoom error: {ex.Message}");
                return null;
            }
        }

        /// <summary>
        /// Get Revit solid geometry from room
        /// </summary>
        /// <param name="room">Revit room</param>
        /// <returns>Solid geometry or null</returns>
        private Solid GetRoomSolid(Room room)
        {
            if (room == null)
            {
                return null;
            }

            try
            {
                // get_Geometry uses the shared Fine-detail options.
                var geometry = room.get_Geometry(_geometryOptions);
                if (geometry == null)
                {
                    return null;
                }

                foreach (GeometryObject obj in geometry)
                {
                    // The first solid with positive volume is returned. Later solids and non-solid
                    // geometry objects are ignored.
                    if (obj is Solid solid && solid.Volume > 0)
                    {
                        return solid;
                    }
                }

                return null;
            }
            catch (Exception ex)
            {
                // Failures become a warning plus null, which ExtractSolidsFromRooms counts as a
                // skipped room.
                SimpleLogger.Warn(WarningCode.W1202_RoomBoundaryError, $"[RoomGeometryMerger] GetRoomSolid error for room {room.Id}: {ex.Message}");
                return null;
            }
        }

        /// <summary>
        /// Calculate polygon area using Shoelace formula
        /// </summary>
        /// <param name="points">Polygon vertices</param>
        /// <returns>Absolute area in square feet</returns>
        private double CalculatePolygonArea(List<XYZ> points)
        {
            // Fewer than three points enclose no area, so the result is 0.
            if (points == null || points.Count < 3)
                return 0;

            double area = 0;
            int n = points.Count;

            for (int i = 0; i < n; i++)
            {
                // j wraps to 0 on the last vertex, closing the polygon. For the square
                // (0,0),(1,0),(1,1),(0,1) the terms are 0, 1, 1 and 0, giving a sum of 2.
                int j = (i + 1) % n;
                area += points[i].X * points[j].Y;
                area -= points[j].X * points[i].Y;
            }

            // Taking the absolute value makes the result independent of winding direction, so the
            // square above yields 2 / 2 = 1.
            return Math.Abs(area) / 2.0;
        }
    }
}
