using Autodesk.Revit.DB;
using LUX.Utils;

namespace LUX.Core.Window
{
    /// <summary>
    /// Robust geometry scanner using recursive point-cloud analysis.
    /// Replaces legacy BoundingBox.Get() gizmo pollution approach.
    /// </summary>
    public class GeometryScanner
    {
        public OpeningGeometryData ScanDimensions(FamilyInstance fi, bool applyMinDimensionCheck = true)
        {
            try
            {
                // 1. Extract the FamilyInstance's world transform and invert it to analyze geometry strictly in local space.
                var localToGlobal = fi.GetTotalTransform();
                // The inverse maps model points into the instance's local frame.
                var globalToLocal = localToGlobal.Inverse;

                double localMinX = double.MaxValue, localMaxX = double.MinValue;
                double localMinY = double.MaxValue, localMaxY = double.MinValue;
                double localMinZ = double.MaxValue, localMaxZ = double.MinValue;
                double globalMinZ = double.MaxValue;

                bool foundPoints = false;

                // 2. Configure fast options for physical geometry extraction (DetailLevel.Fine)
                var options = new Options
                {
                    DetailLevel = ViewDetailLevel.Fine,
                    ComputeReferences = false
                };

                // The scan starts from Transform.Identity, so the transforms it compounds are
                // treated as mapping to model space.
                var geomElem = fi.get_Geometry(options);
                
                if (geomElem == null)
                {
                    SimpleLogger.Error($"[GeometryScanner] No geometry found for element {fi.Id}");
                    return OpeningGeometryData.Invalid();
                }

                // 3. Dig into symbol geometry recursively
                RecursivePointScan(geomElem, Transform.Identity, globalToLocal, 
                                  ref localMinX, ref localMaxX,
                                  ref localMinY, ref localMaxY,
                                  ref localMinZ, ref localMaxZ,
                                  ref globalMinZ, ref foundPoints);

                if (!foundPoints)
                {
                    SimpleLogger.Warn(WarningCode.W2002_InvalidGeometryScan, $"Element ID: {fi.Id} (no valid points)");
                    return OpeningGeometryData.Invalid();
                }

                // 4. Construct the local Tight Bounding Box
                var localTightBox = new BoundingBoxXYZ
                {
                    Min = new XYZ(localMinX, localMinY, localMinZ),
                    Max = new XYZ(localMaxX, localMaxY, localMaxZ)
                };

                double trueWidth = localMaxX - localMinX; // X is width
                // Y is depth and feeds only the box, not width or height.
                double trueHeight = localMaxZ - localMinZ; // Z is vertical height
                
                // 5. Safe Minimum Threshold Check (Non-destructive filter against hardware/tags)
                if (applyMinDimensionCheck)
                {
                    // 200 mm is about 0.656 ft; only width is checked, never height.
                    var minThreshold = UnitUtils.ConvertToInternalUnits(200, UnitTypeId.Millimeters);
                    if (trueWidth < minThreshold)
                    {
                        // 304.8 converts feet to millimetres for the log.
                        SimpleLogger.Warn(WarningCode.W2002_InvalidGeometryScan, $"Element ID: {fi.Id}: TrueWidth ({trueWidth * 304.8:F1} mm) below minimum " +
                                       "threshold (200 mm). Rejected.");
                        return OpeningGeometryData.Invalid();
                    }
                }

                // 6. Compute Global Center Point for UI CropBox placement
                var midLocal = (localTightBox.Min + localTightBox.Max) / 2.0;
                var globalCenterPoint = localToGlobal.OfPoint(midLocal);

                // Only this path returns IsValid true.
                return new OpeningGeometryData(localTightBox, trueWidth, trueHeight, globalCenterPoint, globalMinZ, true);
            }
            catch (System.Exception ex)
            {
                SimpleLogger.Error($"[GeometryScanner] Error scanning element {fi.Id}: {ex.Message}");
                return OpeningGeometryData.Invalid();
            }
        }

        /// <summary>
        /// Internal method to strip-mine the Geometry tree, handling nested SharedFamilies and Instances recursively.
        /// </summary>
        private static void RecursivePointScan(GeometryElement geomElem, Transform currentWorldTransform, Transform rootInverse,
                                             ref double minX, ref double maxX,
                                             ref double minY, ref double maxY,
                                             ref double minZ, ref double maxZ,
                                             ref double globalMinZ, ref bool foundPoints)
        {
            foreach (var obj in geomElem)
            {
                // Check for physical Solids
                if (obj is Solid solid && solid.Volume > 0)
                {
                    // Iterate edges and tessellate instead of Solid.Faces:
                    // Edges give pure physical extent (X, Y, Z) without normal/centroid masking.
                    foreach (Edge edge in solid.Edges)
                    {
                        // Edges are tessellated so curved edges contribute intermediate points,
                        // not only their endpoints.
                        var pts = edge.Tessellate();
                        foreach (var pt in pts)
                        {
                            // Transform point to absolute global space first (crucial for outer host Z-Sill tracking)
                            var globalPt = currentWorldTransform.OfPoint(pt);
                            // Sill Z is tracked in model coordinates before the local mapping, so
                            // GlobalSillZ is an absolute elevation of the lowest solid edge point.
                            if (globalPt.Z < globalMinZ) globalMinZ = globalPt.Z;

                            // Transform globally strip-mined point back into strict family local space using the root inverse
                            var localPt = rootInverse.OfPoint(globalPt);
                            
                            if (localPt.X < minX) minX = localPt.X;
                            if (localPt.X > maxX) maxX = localPt.X;
                            if (localPt.Y < minY) minY = localPt.Y;
                            if (localPt.Y > maxY) maxY = localPt.Y;
                            if (localPt.Z < minZ) minZ = localPt.Z;
                            if (localPt.Z > maxZ) maxZ = localPt.Z;

                            foundPoints = true;
                        }
                    }
                }
                // Check for nested instances (SharedFamilies or Step/Glass sub-symbols)
                else if (obj is GeometryInstance geomInstance)
                {
                    // Retrieve instance relative geometry symbol
                    var symbolGeom = geomInstance.GetSymbolGeometry();
                    var instanceTransform = geomInstance.Transform;

                    // Compound local transform (nested relative instances support)
                    var compoundWorldTransform = currentWorldTransform.Multiply(instanceTransform);

                    // Descend into the nested symbol geometry
                    RecursivePointScan(symbolGeom, compoundWorldTransform, rootInverse,
                                     ref minX, ref maxX,
                                     ref minY, ref maxY,
                                     ref minZ, ref maxZ,
                                     ref globalMinZ, ref foundPoints);
                }
            }
        }

        public readonly struct OpeningGeometryData
        {
            /// <summary>The robust tight bounding box local to the FamilyInstance (Does not include annotation primitives, lines, or text)</summary>
            public BoundingBoxXYZ LocalTightBox { get; }
            
            /// <summary>X axis distance between the actual outer glass/frame panels</summary>
            public double TrueWidth { get; }
            
            /// <summary>Z axis height between the actual outer glass/frame panels</summary>
            public double TrueHeight { get; }
            
            /// <summary>Global center coordinate of the physical opening, used as the clean pivot point for CropBox alignment</summary>
            public XYZ GlobalCenterPoint { get; }
            
            /// <summary>Absolute Z height of the wall bottom edge / structural opening sill</summary>
            public double GlobalSillZ { get; }
            
            public bool IsValid { get; }

            public OpeningGeometryData(BoundingBoxXYZ localTightBox, double trueWidth, double trueHeight, 
                                       XYZ globalCenterPoint, double globalSillZ, bool isValid)
            {
                LocalTightBox = localTightBox;
                TrueWidth = trueWidth;
                TrueHeight = trueHeight;
                GlobalCenterPoint = globalCenterPoint;
                GlobalSillZ = globalSillZ;
                IsValid = isValid;
            }

            public static OpeningGeometryData Invalid()
            {
                // Fields hold placeholders; callers must check IsValid before use.
                return new OpeningGeometryData(new BoundingBoxXYZ(), 0, 0, XYZ.Zero, 0, false);
            }
        }
    }
}
