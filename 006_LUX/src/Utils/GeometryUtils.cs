using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace LUX.Utils
{
    /// <summary>
    /// Geometry utilities for Layer Manager.
    /// Provides bounding box extraction for opening detection and thickness analysis.
    /// </summary>
    public static class GeometryUtils
    {
        #region Bounding Box Extraction
        
        /// <summary>
        /// Gets the true geometric bounding box for an element.
        /// This replaces the inaccurate element.get_BoundingBox(view) which often returns projected/model bounds.
        /// </summary>
        public static BoundingBoxXYZ? GetGeometricBoundingBox(Element element)
        {
            // A null element is logged and answered with null instead of throwing.
            if (element == null)
            {
                SimpleLogger.Warn(WarningCode.W2101_ElementMissing, "GetGeometricBoundingBox: Element was null.");
                return null;
            }
            
            // Geometry is read as seen in the first non-template 3D view, so that view's settings
            // decide which geometry is returned.
            var options = new Options { View = Get3dView(element.Document) };
            var geomElem = element.get_Geometry(options);
            
            if (geomElem == null)
            {
                SimpleLogger.Warn(WarningCode.W2101_ElementMissing, $"GetGeometricBoundingBox: Could not get GeometryElement for {element.Id}.");
                return null;
            }
            
            return GetGeometricBoundingBox(geomElem);
        }

        /// <summary>
        /// Calculates the combined bounding box from a GeometryElement.
        /// </summary>
        public static BoundingBoxXYZ? GetGeometricBoundingBox(GeometryElement geomElem)
        {
            if (geomElem == null) return null;
            
            // Includes solids nested in instances, already moved into model coordinates.
            var allSolids = GetAllSolids(geomElem);
            // Null when the element has no solid with positive volume, for example one made only
            // of curves.
            if (!allSolids.Any()) return null;
            
            // Combine all solids into one bounding box, in model coordinates
            BoundingBoxXYZ finalBbox = GetModelBoundingBox(allSolids.First())!;
            // Grows the first box component-wise to enclose every other solid's box. The result
            // keeps the identity transform, so Min and Max are model coordinates.
            foreach (var solid in allSolids.Skip(1))
            {
                var bbox = GetModelBoundingBox(solid)!;
                finalBbox.Min = new XYZ(
                    Math.Min(finalBbox.Min.X, bbox.Min.X),
                    Math.Min(finalBbox.Min.Y, bbox.Min.Y),
                    Math.Min(finalBbox.Min.Z, bbox.Min.Z)
                );
                finalBbox.Max = new XYZ(
                    Math.Max(finalBbox.Max.X, bbox.Max.X),
                    Math.Max(finalBbox.Max.Y, bbox.Max.Y),
                    Math.Max(finalBbox.Max.Z, bbox.Max.Z)
                );
            }
            
            return finalBbox;
        }

        /// <summary>
        /// The solid's bounding box with Min and Max in model coordinates.
        /// Solid.GetBoundingBox gives them in the box's own frame (its Transform).
        /// </summary>
        public static BoundingBoxXYZ? GetModelBoundingBox(Solid solid)
        {
            var bbox = solid.GetBoundingBox();
            // Both corners go through the box's transform; the new box has the identity transform.
            return bbox == null ? null : new BoundingBoxXYZ { Min = bbox.Transform.OfPoint(bbox.Min), Max = bbox.Transform.OfPoint(bbox.Max) };
        }

        private static List<Solid> GetAllSolids(IEnumerable<GeometryObject> geoObjects, Transform transform)
        {
            var solids = new List<Solid>();
            
            foreach (var geoObj in geoObjects)
            {
                // Solids with zero volume are skipped.
                if (geoObj is Solid solid && solid.Volume > 0)
                {
                    // Each solid is copied into the accumulated transform of all enclosing
                    // instances.
                    solids.Add(SolidUtils.CreateTransformed(solid, transform));
                }
                else if (geoObj is GeometryInstance instance)
                {
                    var symbolGeo = instance.GetSymbolGeometry();
                    // Symbol geometry is in the symbol's own coordinates;
                    // transform.Multiply(instance.Transform) applies the inner instance first and
                    // then the outer ones, so nested instances land in model space.
                    solids.AddRange(GetAllSolids(symbolGeo, transform.Multiply(instance.Transform)));
                }
            }
            
            return solids;
        }

        private static List<Solid> GetAllSolids(GeometryElement geomElem)
        {
            // Top-level geometry needs no transform, so recursion starts from identity.
            return GetAllSolids(geomElem, Transform.Identity);
        }

        /// <summary>
        /// The first match in collector order; null when the document has no non-template 3D view.
        /// </summary>
        private static View3D? Get3dView(Document doc)
        {
            // Try to find a default 3D view for geometry options
            return new FilteredElementCollector(doc)
                .OfClass(typeof(View3D))
                .Cast<View3D>()
                .FirstOrDefault(v => !v.IsTemplate && v.ViewType == ViewType.ThreeD);
        }

        /// <summary>
        /// Calculates the actual physical thickness of a floor by summing its compound structure layers.
        /// Use this for reliable glass thickness detection (replaces BoundingBox).
        /// </summary>
        public static double GetFloorThickness(Floor floor)
        {
            // Zero is returned for a null floor, a missing type, a missing thickness and a failure
            // alike, so callers cannot tell "unknown" from "no thickness".
            if (floor == null) return 0.0;

            var floorType = floor.Document.GetElement(floor.GetTypeId()) as FloorType;
            if (floorType == null) return 0.0;

            try
            {
                var compoundStructure = floorType.GetCompoundStructure();
                if (compoundStructure != null)
                {
                    // Sum of the layer widths in feet, e.g. layers of 0.1 and 0.5 ft give 0.6 ft.
                    double totalThickness = 0;
                    var layers = compoundStructure.GetLayers();
                    foreach (var layer in layers)
                    {
                        totalThickness += layer.Width;
                    }
                    return totalThickness;
                }
                else
                {
                    // Fallback to parameter if no compound structure
                    var thicknessParam = floorType.get_Parameter(BuiltInParameter.FLOOR_ATTR_THICKNESS_PARAM);
                    // The type parameter is read only when the type has no compound structure.
                    if (thicknessParam != null && thicknessParam.HasValue)
                    {
                        return thicknessParam.AsDouble();
                    }
                }
            }
            catch (Exception ex)
            {
                SimpleLogger.Warn(WarningCode.W2102_ThicknessNotDetermined, $"FloorType: {floorType.Name}, Error: {ex.Message}");
            }

            return 0.0;
        }
        
        /// <summary>
        /// Single-pass solid extraction using full detail geometry.
        /// </summary>
        public static Solid? GetElementSolid(Element element)
        {
            // Use Fine detail for accurate mesh analysis
            var options = new Options 
            { 
                DetailLevel = ViewDetailLevel.Fine,
                ComputeReferences = false 
            };
            
            // No view is set, so geometry is view-independent at Fine detail.
            var geom = element.get_Geometry(options);
            if (geom == null)
                return null;
            
            var solids = GetAllSolids(geom);
            if (!solids.Any())
                return null;
            
            // A single solid is returned as is
            if (solids.Count == 1)
                return solids[0];
            
            // Merge multiple solids: iterative union starting with largest
            var combinedSolid = solids.OrderByDescending(s => s.Volume).First();
            
            foreach (var solid in solids.Where(s => s != combinedSolid))
            {
                try
                {
                    combinedSolid = BooleanOperationsUtils.ExecuteBooleanOperation(
                        combinedSolid, solid, BooleanOperationsType.Union);
                }
                catch (Autodesk.Revit.Exceptions.InvalidOperationException)
                {
                    // Skip solids that cannot be merged due to non-manifold geometry
                    SimpleLogger.Debug($"[GeometryUtils] Skipping unmergeable solid for element {element.Id} (volume: {solid.Volume:F4})");
                }
            }
            
            return combinedSolid;
        }

        /// <summary>
        /// Calculates the absolute Z-Min and Z-Max coordinates of a solid.
        /// Uses mesh vertex analysis for accurate bounds regardless of element hierarchy.
        /// This is critical for accurate ZUnten/ZOben calculation in LNO/Lüww checks.
        /// </summary>
        /// <param name="solid">The Revit solid to analyze.</param>
        /// <returns>A tuple with (minZ, maxZ) in feet (Revit internal units).</returns>
        public static (double minZ, double maxZ) GetTrueZBounds(Solid solid)
        {
            // A null or faceless solid yields (0, 0), which cannot be told apart from a real range
            // at elevation 0.
            if (solid == null || solid.Faces.Size == 0)
            {
                SimpleLogger.Debug("[GeometryUtils] GetTrueZBounds called with null or empty solid - returning (0, 0)");
                return (0.0, 0.0);
            }
            
            // Sentinels that the first vertex replaces; they survive only when no vertex is found,
            // which the count check below handles.
            double minZ = double.MaxValue;
            double maxZ = double.MinValue;
            int totalVertices = 0;

            try
            {
                foreach (Face face in solid.Faces)
                {
                    // Bounds come from triangulated points on the faces rather than from the
                    // solid's bounding box.
                    Mesh mesh = face.Triangulate();
                    if (mesh == null) continue;

                    foreach (XYZ vertex in mesh.Vertices)
                    {
                        totalVertices++;
                        if (vertex.Z < minZ) minZ = vertex.Z;
                        if (vertex.Z > maxZ) maxZ = vertex.Z;
                    }
                }

                // Faces that triangulate to no vertices fall back to the bounding box in model
                // coordinates.
                if (totalVertices == 0)
                {
                    SimpleLogger.Warn("[GeometryUtils] GetTrueZBounds: No mesh vertices found, falling back to BoundingBox");
                    BoundingBoxXYZ bbox = GetModelBoundingBox(solid)!;
                    return (bbox.Min.Z, bbox.Max.Z);
                }

                SimpleLogger.Debug($"[GeometryUtils] GetTrueZBounds: Analyzed {totalVertices} vertices - MinZ={minZ:F4} ft, MaxZ={maxZ:F4} ft");
                return (minZ, maxZ);
            }
            catch (Exception ex)
            {
                SimpleLogger.Error($"[GeometryUtils] GetTrueZBounds failed: {ex.Message} - falling back to BoundingBox");
                BoundingBoxXYZ bbox = GetModelBoundingBox(solid)!;
                return (bbox.Min.Z, bbox.Max.Z);
            }
        }

        #endregion

        #region Unit Conversions

        /// <summary>
        /// Revit internal unit to meter conversion factor.
        /// Revit uses feet internally: 1 ft = 0.3048 m
        /// </summary>
        public const double FEET_TO_METERS = 0.3048;

        /// <summary>
        /// Converts a value from feet (Revit internal) to meters.
        /// </summary>
        /// <param name="feet">Value in feet.</param>
        /// <param name="decimals">Number of decimal places (default 3 = mm precision).</param>
        public static double FeetToMeters(double feet, int decimals = 3)
        {
            // Math.Round rounds midpoints to even. 10 ft gives 3.048 m; 1 ft gives 0.3048, which
            // becomes 0.305 at three decimals.
            return Math.Round(feet * FEET_TO_METERS, decimals);
        }

        #endregion

        #region Geometry Math

        /// <summary>
        /// Calculates the 3D corner coordinates of a projected window/door.
        /// Returns a rectangle in global space based on center, normal, and dimensions.
        /// </summary>
        public static List<XYZ> CalculateProjectedCorners(
            XYZ center, XYZ normal, double distance, 
            double width, double height)
        {
            // Projection along normal
            XYZ targetCenter = center + normal * distance;
            
            // Determine orthogonal vectors for plane alignment
            XYZ worldUp = Math.Abs(normal.DotProduct(XYZ.BasisZ)) > 0.9 
                ? XYZ.BasisY 
                : XYZ.BasisZ;
                
            // When the normal is within about 26° of vertical (|dot| > 0.9), BasisY replaces
            // BasisZ so the cross product cannot approach zero. For other normals localX is
            // horizontal and localY points upward.
            XYZ localX = normal.CrossProduct(worldUp).Normalize();
            XYZ localY = localX.CrossProduct(normal).Normalize();
            
            // Corners run bottom-left, bottom-right, top-right, top-left in the localX/localY
            // frame; since localX × localY = -normal, the winding normal points opposite the
            // facing normal. Distance is scaled by the normal's length, so it is in feet only for
            // a unit normal.
            double halfWidth = width / 2.0;
            double halfHeight = height / 2.0;
            
            // 4 corners relative to target center
            return new List<XYZ>
            {
                targetCenter - localX * halfWidth - localY * halfHeight,
                targetCenter + localX * halfWidth - localY * halfHeight,
                targetCenter + localX * halfWidth + localY * halfHeight,
                targetCenter - localX * halfWidth + localY * halfHeight
            };
        }

        #endregion

        #region Mesh Generation (for Local API calls)

        /// <summary>
        /// Converts a list of Revit Solids to a triangle mesh for API visualization.
        /// Coordinates are converted from Revit feet to meters and offset by -zOffset_m.
        /// Returns a flat list of vertices ([x, y, z] arrays), three consecutive entries per triangle.
        /// </summary>
        public static List<double[]> ConvertSolidsToApiMesh(
            List<Solid> solids,
            double zOffset_m = 0)
        {
            var meshPoints = new List<double[]>();
            int degenerateSkipped = 0;
            int totalTriangles = 0;

            // Tessellate with LOD 0.5 for API efficiency
            var controls = new SolidOrShellTessellationControls
            {
                LevelOfDetail = 0.5
            };

            foreach (var solid in solids)
            {
                // Null and faceless solids are skipped without counting toward the triangle
                // totals.
                if (solid == null || solid.Faces.Size == 0) continue;
                
                try 
                {
                    // If tessellation throws, the whole solid is left out and no partial triangles
                    // are added.
                    var tessellated = SolidUtils.TessellateSolidOrShell(solid, controls);
                    
                    // Tessellated solid contains shell components
                    for (int i = 0; i < tessellated.ShellComponentCount; i++)
                    {
                        var shellComponent = tessellated.GetShellComponent(i);
                        for (int t = 0; t < shellComponent.TriangleCount; t++)
                        {
                            totalTriangles++;
                            
                            var tri = shellComponent.GetTriangle(t);
                            
                            XYZ p1 = shellComponent.GetVertex(tri.VertexIndex0);
                            XYZ p2 = shellComponent.GetVertex(tri.VertexIndex1);
                            XYZ p3 = shellComponent.GetVertex(tri.VertexIndex2);

                            // Check for degenerate triangles
                            double area = CalculateTriangleArea(p1, p2, p3);
                            // The area is tested in feet before conversion; 0.001 ft² is about
                            // 0.93 cm².
                            if (area < 0.001) // 0.001 ft² threshold
                            {
                                degenerateSkipped++;
                                continue;
                            }

                            // Convert to API format: [x, y, z] in meters, offset by -zOffset
                            meshPoints.Add(ConvertRevitPointToApi(p1, zOffset_m));
                            // All three vertices are added together, so the list length stays a
                            // multiple of three.
                            meshPoints.Add(ConvertRevitPointToApi(p2, zOffset_m));
                            meshPoints.Add(ConvertRevitPointToApi(p3, zOffset_m));
                        }
                    }
                }
                catch 
                { 
                    // Skip solids that fail tessellation
                 }
            }

            // Logged only when something was skipped; triangles lost with failed solids are not
            // counted.
            if (degenerateSkipped > 0)
            {
                SimpleLogger.Debug($"[GeometryUtils] Mesh generation: Skipped {degenerateSkipped} degenerate triangles out of {totalTriangles} total.");
            }

            return meshPoints;
        }
        
        /// <summary>
        /// Calculates the area of a triangle from its 3 vertices using cross product.
        /// </summary>
        private static double CalculateTriangleArea(XYZ p1, XYZ p2, XYZ p3)
        {
            XYZ v1 = p2 - p1;
            XYZ v2 = p3 - p1;
            XYZ cross = v1.CrossProduct(v2);
            // Half the cross product's length, in ft².
            return cross.GetLength() / 2.0;
        }



        /// <summary>
        /// Converts a Revit XYZ point to API format [x, y, z] in meters.
        /// Applies feet→meters conversion and subtracts the elevation offset.
        /// </summary>
        public static double[] ConvertRevitPointToApi(XYZ point, double zOffset_m = 0)
        {
            // Coordinates are rounded to millimetres. The offset is subtracted after conversion,
            // so it is in metres: Z = 10 ft with an offset of 1.0 m gives 3.048 - 1.0 = 2.048.
            return new double[]
            {
                Math.Round(point.X * FEET_TO_METERS, 3),
                Math.Round(point.Y * FEET_TO_METERS, 3),
                Math.Round(point.Z * FEET_TO_METERS - zOffset_m, 3)
            };
        }

        /// <summary>
        /// Converts room boundary polygon from feet to meters.
        /// </summary>
        public static List<double[]> ConvertRoomPolygonToApi(List<double[]> roomPolygon)
        {
            // Only pt[0] and pt[1] are read; each point must have at least two entries, and any
            // others are dropped.
            var converted = new List<double[]>(roomPolygon.Count);
            foreach (var pt in roomPolygon)
            {
                converted.Add(new double[] 
                { 
                    Math.Round(pt[0] * FEET_TO_METERS, 3), 
                    Math.Round(pt[1] * FEET_TO_METERS, 3) 
                });
            }
            return converted;
        }

        #endregion

        #region Category Helpers

        /// <summary>
        /// Returns true if the element belongs to the specified Revit category.
        /// </summary>
        public static bool IsCategory(Element? element, BuiltInCategory category)
        {
            if (element?.Category == null) return false;
            // Built-in category ids equal the enum's value, so the cast compares them directly.
            return element.Category.Id.Value == (long)category;
        }

        /// <summary>
        /// Gets the numeric value of an ElementId.
        /// </summary>
        public static long GetElementIdNumericValue(ElementId id)
        {
            return id.Value;
        }

        #endregion

        #region Face Analysis

        /// <summary>
        /// Calculates the dominant face normal of a collection of solids for Z-Lock plane alignment.
        /// Aggregates planar faces by normal vector, sorting by summed area to find the true facade orientation.
        /// Falls back to BasisY if no valid planar faces are found.
        /// </summary>
        public static XYZ GetDominantFaceNormal(IEnumerable<Solid?> solids)
        {
            // The constant hash puts every key in one bucket, so each lookup compares against all
            // stored normals. Matching uses tolerance, and the first normal stored in a group
            // stays as the key.
            var normalAreas = new Dictionary<XYZ, double>(new XyzApproximateComparer());

            foreach (var s in solids)
            {
                if (s == null) continue;
                foreach (Face f in s.Faces)
                {
                    if (f is PlanarFace pf)
                    {
                        var normal = pf.FaceNormal.Normalize();
                        // Opposite normals are folded into one direction so both sides of a panel
                        // add to the same entry, e.g. (0, -1, 0) becomes (0, 1, 0).
                        if (IsNegativeVector(normal)) normal = -normal;
                        
                        if (!normalAreas.ContainsKey(normal)) normalAreas[normal] = 0;
                        normalAreas[normal] += f.Area;
                    }
                }
            }

            if (normalAreas.Count == 0)
            {
                SimpleLogger.Warn(WarningCode.W2003_NoGlassFound, "GetDominantFaceNormal: No planar faces found (returning BasisY).");
                return XYZ.BasisY; // Ultimate fallback
            }

            // OrderByDescending is stable, so among equal summed areas the normal stored first
            // wins.
            var dominant = normalAreas.OrderByDescending(x => x.Value).First();
            return dominant.Key;
        }

        /// <summary>
        /// Returns true if the vector is in the "negative" direction.
        /// Priority: X > Y > Z (to ensure XYZ(0.98, -0.98, 0) is not negative).
        /// </summary>
        private static bool IsNegativeVector(XYZ vec)
        {
            // The 1e-9 tolerance treats a near-zero component as zero so the next axis decides;
            // (1e-12, -1, 0) is judged by Y and counts as negative.
            if (vec.X < -1e-9) return true;
            if (vec.X > 1e-9) return false;
            if (vec.Y < -1e-9) return true;
            if (vec.Y > 1e-9) return false;
            if (vec.Z < -1e-9) return true;
            return false;
        }

        private class XyzApproximateComparer : IEqualityComparer<XYZ>
        {
            public bool Equals(XYZ? a, XYZ? b)
            {
                if (a == null && b == null) return true;
                if (a == null || b == null) return false;
                return a.IsAlmostEqualTo(b);
            }

            /// <summary>
            /// Equality is tolerance-based, so no hash derived from the coordinates could keep
            /// nearly equal vectors in the same bucket.
            /// </summary>
            public int GetHashCode(XYZ obj)
            {
                // Constant hash so that nearly identical normals are compared via Equals
                return 0;
            }
        }

        #endregion
    }
}
