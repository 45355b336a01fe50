/*
 * Computes a window or door's net glass area and a reference area from candidate glass solids and
 * the family's bounding box. Calculate first picks a dominant face normal, flips it to agree with
 * the outward vector, and builds a rotation that maps it onto +Z. It then flattens the
 * front-facing glass faces to Z=0, extrudes each face thinly, unions the slabs and divides the
 * volume by the extrusion depth. The reference area is the rotated box's planar extent, optionally
 * trimmed on each side where it reaches more than 150 mm past the glass bounds.
 */
using LUX.Utils;
using Autodesk.Revit.DB;
using System.Collections.Generic;
using System.Linq;

namespace LUX.Core.Window
{
    /// <summary>
    /// Area calculation engine for windows and doors
    /// </summary>
    public class AreaCalculator
    {
        /// <summary>
        /// Calculate net glass area and reference area for openings
        /// </summary>
        public CalculationResult Calculate(
            List<GlassCandidate> candidates,
            BoundingBoxXYZ familyTotalBox,
            XYZ outwardVector,
            Transform globalToLocal,
            bool skipReferenceCorrection = false)
        {
            // Missing input yields a default result: zero areas, an empty loop list, an empty log
            // message and a null solid.
            if (candidates == null || !candidates.Any() || familyTotalBox == null)
            {
                return new CalculationResult();
            }

            // === STEP 1: DOMINANT NORMAL & ORIENTATION ===
            var (dominantNormal, alignmentTransform) = DetermineOrientation(candidates, outwardVector, globalToLocal);

            // === STEP 2: FLATTEN GEOMETRY ===
            var faceLoops = FlattenGlassFaces(candidates, dominantNormal, alignmentTransform);
            // faceLoops keeps one list per face so a face's inner loops stay with its outer loop
            // as holes during extrusion; the flat list is used only for bounds and visualization.
            var flatLoops = faceLoops.SelectMany(loops => loops).ToList();
            SimpleLogger.Info($"[AreaCalculator] Created {flatLoops.Count} flat loops.");

            if (!flatLoops.Any())
            {
                SimpleLogger.Warn(WarningCode.W2103_InvalidProfileLoop, "AreaCalculator: No flat loops created (geometry filtering failed).");
                
                // Adım 5 performance iyileştirmesi
                double fallbackRef;
                bool fallbackFlag;
                
                if (skipReferenceCorrection)
                {
                    fallbackRef = GetRawBoundingBoxArea(familyTotalBox, alignmentTransform);
                    fallbackFlag = false;
                }
                else
                {
                    // flatLoops is empty here, so glass bounds are absent and this returns the
                    // uncorrected projected box area with fallbackFlag false, the same value as
                    // the skip branch plus a warning log.
                    fallbackRef = CalculateCorrectedReference(familyTotalBox, flatLoops, alignmentTransform, out fallbackFlag);
                }
                
                return new CalculationResult
                {
                    LogMessage = "No flat loops created (geometry filtering failed).",
                    CorrectedRefArea = fallbackRef,
                    IsReferenceCorrected = fallbackFlag
                };
            }

            // === STEP 3: VISUALIZATION LOOPS ===
            var backToLocal = alignmentTransform.Inverse;
            // The inverse rotation places the Z=0 loops back in the family's local frame, on the
            // plane through the origin perpendicular to the dominant normal.
            var visualizationLoops = flatLoops.Select(loop => CurveLoop.CreateViaTransform(loop, backToLocal)).ToList();

            // === STEP 4: SOLID EXTRUSION & UNION ===
            var unionResult = CalculateUnionArea(faceLoops, backToLocal);

            // === STEP 5: REFERENCE AREA CALCULATION ===
            double correctedRefArea;
            bool correctionApplied;
            
            // Skipping uses the projected box as is, so frame or blind-panel margins beyond 150 mm
            // are not trimmed.
            if (skipReferenceCorrection)
            {
                // Adım 5: Ham bounding box alanını hesapla
                correctedRefArea = GetRawBoundingBoxArea(familyTotalBox, alignmentTransform);
                correctionApplied = false;
                SimpleLogger.Info($"[AreaCalculator] Reference correction skipped. Raw bounding box area: {correctedRefArea:F4} sq ft");
            }
            else
            {
                correctedRefArea = CalculateCorrectedReference(familyTotalBox, flatLoops, alignmentTransform, out correctionApplied);
            }

            // When the union pipeline fails, NetGlassArea is zero and LogMessage carries the
            // failure text while the reference area is still filled.
            return new CalculationResult
            {
                NetGlassArea = unionResult.netArea,
                CorrectedRefArea = correctedRefArea,
                VisualizationLoops = visualizationLoops,
                VisualizationSolid = unionResult.visualizationSolid,
                LogMessage = unionResult.logMessage,
                IsReferenceCorrected = correctionApplied
            };
        }

        /// <summary>
        /// Determine dominant normal and alignment transform
        /// </summary>
        private (XYZ dominantNormal, Transform alignmentTransform) DetermineOrientation(
            List<GlassCandidate> candidates,
            XYZ outwardVector,
            Transform globalToLocal)
        {
            // STEP 1: DOMINANT NORMAL (Tüm enrichment sonrası)
            var dominantNormal = GeometryUtils.GetDominantFaceNormal(
                candidates.Where(c => c.TransformedSolid != null).Select(c => c.TransformedSolid));

            // STEP 2: ORIENTATION RESOLUTION (Outward-Looking Normal)
            var normalLocal = globalToLocal.OfVector(outwardVector).Normalize();

            // If the structural dominant normal mostly opposes the outward direction, flip it
            if (dominantNormal.DotProduct(normalLocal) < -0.001)
            {
                // Only a clearly opposing normal is flipped; a perpendicular one (dot near 0) is
                // kept. Example: dominant (0,-1,0) against outward (0,1,0) gives dot -1, so it
                // becomes (0,1,0).
                dominantNormal = -dominantNormal;
            }

            // STEP 3: ALIGNMENT TRANSFORM (Z-axis normalization)
            var alignmentTransform = CreateAlignmentTransform(dominantNormal);

            return (dominantNormal, alignmentTransform);
        }

        /// <summary>
        /// Create transformation to align dominant normal with Z-axis
        /// </summary>
        private Transform CreateAlignmentTransform(XYZ normal)
        {
            // Parallel and antiparallel normals are handled separately because their cross product
            // with Z is a zero vector and cannot serve as a rotation axis.
            if (normal.IsAlmostEqualTo(XYZ.BasisZ))
                return Transform.Identity;
            
            // A half-turn about X maps -Z onto +Z.
            if (normal.IsAlmostEqualTo(-XYZ.BasisZ))
                return Transform.CreateRotation(XYZ.BasisX, System.Math.PI);
            
            // Rotating by the angle about normal × Z carries the normal onto Z. Example: normal
            // (0,1,0) gives axis (1,0,0) and angle 90°, which turns (0,1,0) into (0,0,1).
            var rotationAxis = normal.CrossProduct(XYZ.BasisZ);
            var angle = normal.AngleTo(XYZ.BasisZ);
            
            return Transform.CreateRotation(rotationAxis, angle);
        }

        /// <summary>
        /// Strip Z coordinate from curve loops for 2D projection, one list per face (its inner loops are holes)
        /// </summary>
        private List<List<CurveLoop>> FlattenGlassFaces(
            List<GlassCandidate> candidates,
            XYZ dominantNormal,
            Transform alignToLab)
        {
            var faceLoops = new List<List<CurveLoop>>();

            // Candidates without a solid are skipped, matching the filter used for the dominant
            // normal.
            foreach (var candidate in candidates.Where(c => c.TransformedSolid != null))
            {
                // Faces are matched against the flipped dominant normal before rotation, so only
                // the side facing that way is taken and back faces are excluded.
                var facesFacingFront = GetFacesFacing(candidate.TransformedSolid, dominantNormal);

                foreach (var face in facesFacingFront)
                {
                    var flatLoops = new List<CurveLoop>();
                    // GetEdgesAsCurveLoops returns the outer loop and any inner loops; all of them
                    // are kept in one list so inner loops cut holes in the extrusion.
                    foreach (var loop in face.GetEdgesAsCurveLoops())
                    {
                        // After alignment a front face lies parallel to the XY plane, so dropping
                        // Z only removes its offset and keeps its shape.
                        var alignedLoop = CurveLoop.CreateViaTransform(loop, alignToLab);
                        flatLoops.Add(FlattenLoop(alignedLoop));
                    }
                    faceLoops.Add(flatLoops);
                }
            }

            return faceLoops;
        }

        /// <summary>
        /// Only planar faces count; IsAlmostEqualTo uses Revit's default tolerance, so slightly
        /// tilted or curved glass faces are not collected.
        /// </summary>
        private List<PlanarFace> GetFacesFacing(Solid solid, XYZ direction)
        {
            var result = new List<PlanarFace>();
            foreach (Face f in solid.Faces)
                if (f is PlanarFace pf && pf.FaceNormal.IsAlmostEqualTo(direction))
                    result.Add(pf);
            return result;
        }

        /// <summary>
        /// Each curve is rebuilt from its endpoints with Z set to 0. Because consecutive curves
        /// share endpoints, the rebuilt curves stay contiguous for CurveLoop.Create.
        /// </summary>
        private CurveLoop FlattenLoop(CurveLoop loop)
        {
            var flatCurves = new List<Curve>();
            foreach (Curve curve in loop)
            {
                // Direct endpoint Z-strip (validated simple approach)
                XYZ p1 = curve.GetEndPoint(0);
                XYZ p2 = curve.GetEndPoint(1);
                var flatP1 = new XYZ(p1.X, p1.Y, 0);
                var flatP2 = new XYZ(p2.X, p2.Y, 0);

                if (curve is Line)
                {
                    flatCurves.Add(Line.CreateBound(flatP1, flatP2));
                }
                else if (curve is Arc arc)
                {
                    // Preserve arc midpoint through flattening
                    XYZ midPt = arc.Evaluate(0.5, true);
                    var flatMid = new XYZ(midPt.X, midPt.Y, 0);
                    try
                    {
                        flatCurves.Add(Arc.Create(flatP1, flatP2, flatMid));
                    }
                    catch (System.Exception arcEx)
                    {
                        // If Arc.Create throws, the chord replaces the arc so the loop stays
                        // closed, at the cost of the arc's segment area.
                        SimpleLogger.Debug($"[AreaCalculator] Arc flattening failed, using line fallback: {arcEx.Message}");
                        flatCurves.Add(Line.CreateBound(flatP1, flatP2));
                    }
                }
                else
                {
                    // Fallback for other curve types: endpoint strip
                    flatCurves.Add(Line.CreateBound(flatP1, flatP2));
                }
            }
            return CurveLoop.Create(flatCurves);
        }

        /// <summary>
        /// Boolean union operations and solid creation
        /// </summary>
        private (double netArea, Solid visualizationSolid, string logMessage) CalculateUnionArea(
            List<List<CurveLoop>> faceLoops,
            Transform backToLocal)
        {
            try
            {
                // Every slab is extruded from Z=0 in the aligned frame, so overlapping faces
                // overlap in volume and the union counts shared area once.
                var thinSolids = CreateThinSolids(faceLoops);
                
                // Reaching this point with no slabs means every face failed to extrude or had
                // near-zero volume.
                if (thinSolids.Count == 0)
                {
                    SimpleLogger.Warn(WarningCode.W2004_GeometryUnionFailed, "AreaCalculator: No thin solids were created successfully.");
                    return (0, null, "Failed to create solids from loops.");
                }

                var unionSolid = UnionSolids(thinSolids);
                // The divisor must equal the extrusion depth in CreateThinSolids. Example: 2 sq ft
                // of glass gives 0.006096 cu ft, and 0.006096 / 0.003048 = 2 sq ft.
                var netArea = unionSolid.Volume / 0.003048; // cu ft to sq ft
                SimpleLogger.Info($"[AreaCalculator] Union Volume: {unionSolid.Volume:F6} cu ft, Net Glass Area: {netArea:F4} sq ft");

                // The visualization solid is only for display; a null result here does not change
                // netArea.
                var visualizationSolid = CreateVisualizationSolid(unionSolid, backToLocal);

                return (netArea, visualizationSolid, string.Empty);
            }
            catch (System.Exception ex)
            {
                // Any exception from the union pipeline ends in zero area and a null solid; the
                // message is returned to Calculate as LogMessage.
                SimpleLogger.Error($"[AreaCalculator] Boolean union pipeline failed: {ex.Message}");
                SimpleLogger.Debug($"[AreaCalculator] Stack trace: {ex.StackTrace}");
                return (0, null, $"Union solid failed: {ex.Message}");
            }
        }

        private List<Solid> CreateThinSolids(List<List<CurveLoop>> faceLoops)
        {
            var thinSolids = new List<Solid>();
            
            foreach (var loops in faceLoops)
            {
                try
                {
                    // Thickness 0.003048 ft; extruding along +Z from the flattened Z=0 loops keeps
                    // every slab in the same layer.
                    var solids = GeometryCreationUtilities.CreateExtrusionGeometry(
                        loops,
                        XYZ.BasisZ,
                        0.003048); // ~0.9mm thin extrusion

                    // Null or near-empty solids are dropped. A failing face is logged and skipped,
                    // so one bad face does not stop the others.
                    if (solids != null && solids.Volume > 1e-9)
                        thinSolids.Add(solids);
                }
                catch (System.Exception ex)
                {
                    SimpleLogger.Warn(WarningCode.W2004_GeometryUnionFailed, $"AreaCalculator: Failed to create solid from face loops: {ex.Message}");
                }
            }

            SimpleLogger.Info($"[AreaCalculator] Created {thinSolids.Count} thin solids from {faceLoops.Count} faces.");
            return thinSolids;
        }

        private Solid UnionSolids(List<Solid> solids)
        {
            // Needs at least one solid; CalculateUnionArea checks for an empty list before
            // calling.
            var unionSolid = solids[0];
            
            for (int i = 1; i < solids.Count; i++)
            {
                try
                {
                    var result = BooleanOperationsUtils.ExecuteBooleanOperation(
                        unionSolid, solids[i], BooleanOperationsType.Union);
                    
                    // A null or near-zero result keeps the running union, so solid i drops out of
                    // the total, as it also does when the operation throws.
                    if (result != null && result.Volume > 1e-9)
                        unionSolid = result;
                }
                catch (System.Exception ex)
                {
                    SimpleLogger.Warn(WarningCode.W2004_GeometryUnionFailed, $"AreaCalculator: Boolean union failed for solid {i}: {ex.Message}");
                }
            }

            return unionSolid;
        }

        private Solid CreateVisualizationSolid(Solid unionedSolid, Transform backToLocal)
        {
            try
            {
                // Maps the aligned-frame union back to the family's local frame with the inverse
                // rotation; null is returned on failure.
                var visualizationSolid = SolidUtils.CreateTransformed(unionedSolid, backToLocal);
                
                if (visualizationSolid != null && visualizationSolid.Volume > 1e-9)
                {
                    SimpleLogger.Info("[AreaCalculator] Visualization solid created successfully.");
                    return visualizationSolid;
                }
                
                SimpleLogger.Warn(WarningCode.W4102_VisualizationError, "AreaCalculator: Transformed solid is null or zero volume.");
                return null;
            }
            catch (System.Exception ex)
            {
                SimpleLogger.Error($"[AreaCalculator] Failed to transform solid: {ex.Message}");
                return null;
            }
        }

        private double GetRawBoundingBoxArea(BoundingBoxXYZ box, Transform alignToLab)
        {
            // Planar extent of the rotated box in the aligned XY plane; the box's depth along the
            // glass normal is ignored.
            var bounds = ProjectBox(box, alignToLab);
            return bounds.Width * bounds.Height;
        }

        /// <summary>
        /// Reference area correction algorithm
        /// </summary>
        private double CalculateCorrectedReference(
            BoundingBoxXYZ totalLocalBox,
            List<CurveLoop> flatGlassLoops,
            Transform alignToLab,
            out bool correctionApplied)
        {
            SimpleLogger.Info("[AreaCalculator] Starting reference area correction (blind panel detection)...");

            // Both bounds are in the aligned frame: the box through its rotated corners, the glass
            // from the already rotated and flattened loops.
            var totalBounds = ProjectBox(totalLocalBox, alignToLab);
            var glassBounds = GetCurveLoopsBounds(flatGlassLoops);

            var currentWidth = totalBounds.Width;
            var currentHeight = totalBounds.Height;
            var originalArea = currentWidth * currentHeight;

            // With no glass points the full projected area is returned and no correction is
            // reported.
            if (!glassBounds.HasValue)
            {
                SimpleLogger.Warn(WarningCode.W2505_NoGlassBBoxFound, $"AreaCalculator: Using full TightBox area: {originalArea:F4} sq ft");
                correctionApplied = false;
                return originalArea;
            }

            var glass = glassBounds.Value;

            // Each gap is the distance from the glass edge to the box edge on that side; it is
            // negative when glass reaches past the box, and a negative gap never triggers
            // correction.
            var gapLeft = glass.MinU - totalBounds.MinU;
            var gapRight = totalBounds.MaxU - glass.MaxU;
            var gapBottom = glass.MinV - totalBounds.MinV;
            var gapTop = totalBounds.MaxV - glass.MaxV;

            // 150 mm is about 0.4921 ft in Revit's internal feet.
            var maxFrameGapFeet = UnitUtils.ConvertToInternalUnits(150, UnitTypeId.Millimeters);

            SimpleLogger.Info($"[AreaCalculator] Original TightBox: Width={currentWidth:F4} ft, Height={currentHeight:F4} ft, Area={originalArea:F4} sq ft");
            SimpleLogger.Info($"[AreaCalculator] Gaps: Left={gapLeft:F4} ft, Right={gapRight:F4} ft, Bottom={gapBottom:F4} ft, Top={gapTop:F4} ft");
            SimpleLogger.Info($"[AreaCalculator] Max allowed frame gap: {maxFrameGapFeet:F4} ft (150 mm)");

            var correctedWidth = currentWidth;
            var correctedHeight = currentHeight;
            correctionApplied = false;

            // Sides are handled independently. Example: width 4 ft with a 1.0 ft left gap loses
            // 1.0 - 0.4921 = 0.5079 ft, leaving 3.4921 ft; a 0.3 ft right gap changes nothing.
            ApplyGapCorrection(ref correctedWidth, gapLeft, maxFrameGapFeet, "LEFT", ref correctionApplied);
            ApplyGapCorrection(ref correctedWidth, gapRight, maxFrameGapFeet, "RIGHT", ref correctionApplied);
            ApplyGapCorrection(ref correctedHeight, gapBottom, maxFrameGapFeet, "BOTTOM", ref correctionApplied);
            ApplyGapCorrection(ref correctedHeight, gapTop, maxFrameGapFeet, "TOP", ref correctionApplied);

            // The clamp keeps the area from going negative when trimming exceeds a dimension.
            double referenceArea = System.Math.Max(0, correctedWidth * correctedHeight);

            if (correctionApplied)
            {
                SimpleLogger.Info($"[AreaCalculator] Area reduction: {originalArea:F4} -> {referenceArea:F4} sq ft " +
                               $"(delta={originalArea - referenceArea:F4} sq ft, {(1 - referenceArea / originalArea) * 100:F1}%)");
            }
            else
            {
                SimpleLogger.Info($"[AreaCalculator] No correction needed. Final Reference Area: {referenceArea:F4} sq ft");
            }

            return referenceArea;
        }

        /// <summary>
        /// Apply gap correction to dimension
        /// </summary>
        private void ApplyGapCorrection(ref double dimension, double gap, double maxGap, string side, ref bool correctionApplied)
        {
            // Only the part beyond maxGap is removed, so a frame margin up to 150 mm stays in the
            // reference. The flag is only ever set, never cleared, so one trimmed side marks the
            // whole result corrected.
            if (gap > maxGap)
            {
                dimension -= (gap - maxGap);
                SimpleLogger.Warn(WarningCode.W2504_GeometryCorrectionApplied, $"AreaCalculator: {side} side gap: {gap:F4} ft");
                correctionApplied = true;
            }
        }

        private ProjectedBounds ProjectBox(BoundingBoxXYZ box, Transform t)
        {
            var minU = double.MaxValue;
            var maxU = double.MinValue;
            var minV = double.MaxValue;
            var maxV = double.MinValue;

            // All eight corners are needed because rotation moves extremes off the original faces;
            // with an identity transform the result equals the box's X and Y extents.
            var corners = new[] {
                new XYZ(box.Min.X, box.Min.Y, box.Min.Z), new XYZ(box.Max.X, box.Min.Y, box.Min.Z),
                new XYZ(box.Max.X, box.Max.Y, box.Min.Z), new XYZ(box.Min.X, box.Max.Y, box.Min.Z),
                new XYZ(box.Min.X, box.Min.Y, box.Max.Z), new XYZ(box.Max.X, box.Min.Y, box.Max.Z),
                new XYZ(box.Max.X, box.Max.Y, box.Max.Z), new XYZ(box.Min.X, box.Max.Y, box.Max.Z)
            };

            foreach (var c in corners)
            {
                var tc = t.OfPoint(c);
                if (tc.X < minU) minU = tc.X;
                if (tc.X > maxU) maxU = tc.X;
                if (tc.Y < minV) minV = tc.Y;
                if (tc.Y > maxV) maxV = tc.Y;
            }

            return new ProjectedBounds(minU, minV, maxU, maxV);
        }

        private ProjectedBounds? GetCurveLoopsBounds(List<CurveLoop> loops)
        {
            var minU = double.MaxValue;
            var maxU = double.MinValue;
            var minV = double.MaxValue;
            var maxV = double.MinValue;
            bool found = false;

            foreach (var loop in loops)
            {
                foreach (var curve in loop)
                {
                    // Tessellated points include arc bulges, so the bounds cover curved edges and
                    // not just endpoints.
                    foreach (var p in curve.Tessellate())
                    {
                        if (p.X < minU) minU = p.X;
                        if (p.X > maxU) maxU = p.X;
                        if (p.Y < minV) minV = p.Y;
                        if (p.Y > maxV) maxV = p.Y;
                        found = true;
                    }
                }
            }

            // With no loops or curves found stays false, and null tells the caller there are no
            // glass bounds.
            return found ? new ProjectedBounds(minU, minV, maxU, maxV) : (ProjectedBounds?)null;
        }

        /// <summary>
        /// Result structure for area calculation operations
        /// </summary>
        public class CalculationResult
        {
            /// <summary>
            /// In square feet, from the union volume divided by the slab depth; zero when no loops
            /// or slabs were produced or the union failed.
            /// </summary>
            public double NetGlassArea { get; init; }
            /// <summary>
            /// The projected box area, trimmed on sides whose gap exceeds 150 mm unless correction
            /// was skipped.
            /// </summary>
            public double CorrectedRefArea { get; init; }
            public Solid VisualizationSolid { get; init; }
            /// <summary>
            /// Defaults to an empty list, so empty results have no null loops.
            /// </summary>
            public List<CurveLoop> VisualizationLoops { get; init; } = new();
            public string LogMessage { get; init; } = string.Empty;
            public bool IsReferenceCorrected { get; init; }
        }

        /// <summary>
        /// Internal 2D projected bounds
        /// </summary>
        private readonly struct ProjectedBounds
        {
            /// <summary>
            /// U and V are the aligned frame's X and Y; Width and Height are MaxU - MinU and MaxV -
            /// MinV.
            /// </summary>
            public readonly double MinU, MinV, MaxU, MaxV;
            public ProjectedBounds(double minU, double minV, double maxU, double maxV)
            {
                MinU = minU; MinV = minV; MaxU = maxU; MaxV = maxV;
            }
            public double Width => MaxU - MinU;
            public double Height => MaxV - MinV;
        }
    }
}
