using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Analysis;
using Autodesk.Revit.DB.Structure;
using LUX.Models;
using LUX.Utils;

namespace LUX.Core
{
    /// <summary>
    /// Creates daylight heatmap visualizations using Revit's Analysis Results (AVF) system.
    /// 
    /// Architecture:
    /// - Uses ONE shared AnalysisDisplayStyle for all heatmaps
    /// - Reuses the view's SpatialFieldManager when one exists
    /// - Uses AnalysisResultSchema for data storage
    /// - Colors a proxy floor based on daylight factor values
    /// </summary>
    public class DaylightHeatmapVisualizer
    {
        private const string SchemaName = "LUX_Daylight_Heatmap";
        private const string StyleName = "LUX_Daylight_Heatmap_Style";
        private const double MinDfValue = 0.0;   // 0% DF (blue = dark)
        /// <summary>
        /// Values above this are capped to it before display (see the clamp near the end of
        /// ApplyAvfHeatmap), so anything over 10% shows as the last gradient colour. The
        /// GradientEntries values must rise steadily from MinDfValue to this value.
        /// </summary>
        private const double MaxDfValue = 10.0;  // 10% DF (near white = bright/capped)

        /// <summary>
        /// Heatmap gradient for daylight factor values.
        /// Blue (0) → Red → Yellow → White (max)
        /// </summary>
        private static readonly (byte R, byte G, byte B, double Value)[] GradientEntries =
        {
            // DARK (0-2.5%): blue -> red
            (0,   0,   255, 0.0),      // Blue (0%)
            (53,  0,   202, 0.5),
            (107, 0,   148, 1.0),
            (160, 0,   95,  1.5),
            (214, 0,   41,  2.0),
            (255, 12,  0,   2.5),      // Red (2.5%)

            // MEDIUM (2.5-5%): red -> orange -> yellow
            (255, 66,  0,   3.0),
            (255, 119, 0,   3.5),
            (255, 173, 0,   4.0),
            (255, 226, 0,   4.5),
            (255, 255, 0,   5.0),      // Yellow (5%)

            // BRIGHT (5-10%): yellow -> white
            (255, 255, 25,  5.5),
            (255, 255, 50,  6.0),
            (255, 255, 75,  6.5),
            (255, 255, 100, 7.0),
            (255, 255, 125, 7.5),
            (255, 255, 150, 8.0),
            (255, 255, 175, 8.5),
            (255, 255, 200, 9.0),
            (255, 255, 225, 9.5),
            (255, 255, 250, 10.0)      // Near white (10% = MAX)
        };

        /// <summary>
        /// Visualize the daylight factor result as a color-coded heatmap on the room floor.
        /// </summary>
        public void VisualizeResult(Document doc, View3D view, RoomData room, DaylightResult result)
        {
            try
            {
                SimpleLogger.Info("[DaylightHeatmapVisualizer] Starting daylight heatmap visualization...");
                
                if (room?.RoomSolid == null)
                {
                    SimpleLogger.Error("[DaylightHeatmapVisualizer] Room solid is null. Cannot create visualization.");
                    return;
                }

                // An empty pixel set exits before any transaction, so no proxy floor is created.
                if (result == null || result.ValidPixels == null || result.ValidPixelCount == 0)
                {
                    SimpleLogger.Error("[DaylightHeatmapVisualizer] No valid pixels to visualize.");
                    return;
                }

                // STEP 1: Create proxy floor
                ElementId proxyId = CreateProxyFloor(doc, room);
                // Each step commits its own transaction. A failure in a later step leaves the
                // proxy floor in the model.
                if (proxyId == ElementId.InvalidElementId)
                {
                    SimpleLogger.Error("[DaylightHeatmapVisualizer] Failed to create proxy floor.");
                    return;
                }

                // STEP 2: Get top face of the proxy floor
                Face topFace = GetTopFace(doc, proxyId);
                if (topFace == null)
                {
                    SimpleLogger.Error("[DaylightHeatmapVisualizer] Could not find top face of proxy floor.");
                    return;
                }

                // STEP 3: Apply AVF heatmap with projected UV points
                ApplyAvfHeatmap(doc, view, topFace, room, result);

                SimpleLogger.Info("[DaylightHeatmapVisualizer] Daylight heatmap visualization complete.");
            }
            catch (Exception ex)
            {
                SimpleLogger.Error($"[DaylightHeatmapVisualizer] Error during visualization: {ex.Message}");
                SimpleLogger.Debug($"[DaylightHeatmapVisualizer] Stack trace: {ex.StackTrace}");
            }
        }

        /// <summary>
        /// Cleans up old proxy floors and AVF heatmaps.
        /// Call this before running a new analysis to avoid stacking heatmaps.
        /// </summary>
        public static void CleanupAllHeatmaps(Document doc, View3D view)
        {
            try
            {
                // The deletes and the AVF clear run in one transaction. If anything throws, the
                // transaction is disposed uncommitted and nothing is removed.
                using (Transaction trans = new Transaction(doc, "Cleanup All Heatmaps"))
                {
                    trans.Start();

                    // Delete old proxy floors (DaylightHeatmap_*)
                    var proxyFloors = new FilteredElementCollector(doc)
                        .OfClass(typeof(DirectShape))
                        .Cast<DirectShape>()
                        .Where(ds => ds.Name != null && ds.Name.StartsWith("DaylightHeatmap_"))
                        .ToList();

                    // The collector is materialised with ToList before deleting, so elements are
                    // not removed from a collection while it is being iterated.
                    foreach (var proxy in proxyFloors)
                    {
                        doc.Delete(proxy.Id);
                    }

                    if (proxyFloors.Count > 0)
                    {
                        SimpleLogger.Debug($"[DaylightHeatmapVisualizer] Deleted {proxyFloors.Count} old proxy floor(s).");
                    }

                    // Clear old AVF data
                    var sfm = SpatialFieldManager.GetSpatialFieldManager(view);
                    if (sfm != null)
                    {
                        // Clear removes every spatial field primitive in this view, including ones
                        // this class did not create.
                        sfm.Clear();
                        SimpleLogger.Debug("[DaylightHeatmapVisualizer] Cleared all AVF data.");
                    }

                    trans.Commit();
                }
            }
            catch (Exception ex)
            {
                SimpleLogger.Warn(WarningCode.W4102_VisualizationError, $"Failed to cleanup all heatmaps: { ex.Message}");
            }
        }

        /// <summary>
        /// Clears AVF debug data left behind by a failed room analysis.
        /// This is called when calculation fails to prevent leftover heatmap artifacts.
        /// The proxy floor may already have been deleted by the analysis handler.
        /// </summary>
        public static void ClearAvfDebugData(Document doc, View3D view)
        {
            try
            {
                // Only the AVF data is cleared here. Proxy floors are left for CleanupAllHeatmaps,
                // since the handler may already have deleted them.
                using (Transaction trans = new Transaction(doc, "Cleanup Failed Analysis AVF"))
                {
                    trans.Start();

                    // Clear all AVF spatial field data
                    var sfm = SpatialFieldManager.GetSpatialFieldManager(view);
                    if (sfm != null)
                    {
                        sfm.Clear();
                        SimpleLogger.Debug("[DaylightHeatmapVisualizer] Cleared AVF debug data from failed room analysis.");
                    }

                    trans.Commit();
                }
            }
            catch (Exception ex)
            {
                SimpleLogger.Warn(WarningCode.W4102_VisualizationError, $"Failed to clear AVF debug data: { ex.Message}");
            }
        }

        /// <summary>
        /// Creates a proxy floor element for AVF visualization.
        /// Uses DirectShape to create a freestanding thin slab at desk height above the room floor.
        /// 
        /// The bottom face outline of the room solid is moved up by 2.625 ft and extruded
        /// upward by 0.016 ft, giving a thin solid whose top face hosts the AVF results.
        /// </summary>
        private ElementId CreateProxyFloor(Document doc, RoomData room)
        {
            if (room.RoomSolid == null)
            {
                SimpleLogger.Error("[DaylightHeatmapVisualizer] RoomSolid is null, cannot create proxy floor.");
                return ElementId.InvalidElementId;
            }

            // Find the bottom face of the room solid (the floor)
            Face bottomFace = FindBottomFace(room.RoomSolid);
            if (bottomFace == null)
            {
                SimpleLogger.Error("[DaylightHeatmapVisualizer] Could not find bottom face of room solid.");
                return ElementId.InvalidElementId;
            }

            using (Transaction trans = new Transaction(doc, "Create Daylight Heatmap Floor"))
            {
                trans.Start();

                try
                {
                    // Get the curve loops from the bottom face
                    var edgeLoops = bottomFace.GetEdgesAsCurveLoops();

                    // Translate by desk height (30 inches = 2.5 ft) + small offset (0.125 ft)
                    Transform translationTransform = Transform.CreateTranslation(new XYZ(0, 0, 2.625));
                    IList<CurveLoop> translatedLoops = new List<CurveLoop>();
                    foreach (var loop in edgeLoops)
                    {
                        var newLoop = CurveLoop.CreateViaTransform(loop, translationTransform);
                        translatedLoops.Add(newLoop);
                    }

                    // Extrude a thin solid from the desk height straight up (0.016 ft)
                    Solid proxySolid = GeometryCreationUtilities.CreateExtrusionGeometry(
                        translatedLoops,
                        XYZ.BasisZ,
                        0.016);

                    // Create DirectShape to hold the proxy geometry (Generic Models category)
                    ElementId genericModelCategoryId = new ElementId(BuiltInCategory.OST_GenericModel);
                    // A DirectShape needs a category. Generic Models is used here.
                    DirectShape proxyShape = DirectShape.CreateElement(doc, genericModelCategoryId);
                    IList<GeometryObject> geometryObjects = new List<GeometryObject>(new GeometryObject[] { proxySolid });
                    proxyShape.SetShape(geometryObjects);
                    // CleanupAllHeatmaps finds proxies by this "DaylightHeatmap_" prefix, so
                    // change both together. Rooms with the same number get the same name.
                    proxyShape.Name = $"DaylightHeatmap_{room.RoomNumber}";

                    SimpleLogger.Debug($"[DaylightHeatmapVisualizer] Created proxy floor (ID: {proxyShape.Id}).");

                    trans.Commit();
                    return proxyShape.Id;
                }
                catch (Exception ex)
                {
                    SimpleLogger.Error($"[DaylightHeatmapVisualizer] Failed to create proxy floor: {ex.Message}");
                    // The transaction is rolled back explicitly so a partly created DirectShape is
                    // not left behind. The caller gets InvalidElementId.
                    trans.RollBack();
                    return ElementId.InvalidElementId;
                }
            }
        }

        /// <summary>
        /// Find the bottom face (floor face) of a solid by checking face normals.
        /// </summary>
        private static Face FindBottomFace(Solid solid)
        {
            Face bottomFace = null;
            double minElevation = double.MaxValue;

            foreach (Face face in solid.Faces)
            {
                // Check if this is a horizontal face (normal points down or up); keep the lowest one
                BoundingBoxUV bbox = face.GetBoundingBox();
                // The normal is sampled at the centre of the UV box. This represents the whole
                // face only when the face is planar.
                UV centerUV = (bbox.Min + bbox.Max) / 2;
                XYZ normal = face.ComputeNormal(centerUV);

                // Both up and down normals are accepted. The lowest horizontal face wins, so a
                // downward room floor is still found. With no horizontal face this returns null.
                if (normal.IsAlmostEqualTo(-XYZ.BasisZ) || normal.IsAlmostEqualTo(XYZ.BasisZ))
                {
                    XYZ point = face.Evaluate(centerUV);
                    if (point.Z < minElevation)
                    {
                        minElevation = point.Z;
                        bottomFace = face;
                    }
                }
            }

            return bottomFace;
        }

        /// <summary>
        /// Retrieves the top face directly from the DirectShape proxy floor,
        /// with valid references so it can host the AVF results.
        /// </summary>
        private Face GetTopFace(Document doc, ElementId proxyId)
        {
            Element proxyElement = doc.GetElement(proxyId);
            if (proxyElement == null) return null;

            // Get geometry with ComputeReferences = true so that the face references are valid hosts
            Options options = new Options { ComputeReferences = true };
            // ComputeReferences is needed so topFace.Reference, used later for
            // AddSpatialFieldPrimitive, is a valid host reference.
            GeometryElement geoElement = proxyElement.get_Geometry(options);

            if (geoElement == null) return null;

            Face topFace = null;
            double maxElevation = double.MinValue;

            foreach (GeometryObject geoObj in geoElement)
            {
                if (geoObj is Solid solid)
                {
                    foreach (Face face in solid.Faces)
                    {
                        BoundingBoxUV bbox = face.GetBoundingBox();
                        UV centerUV = (bbox.Min + bbox.Max) / 2;
                        XYZ normal = face.ComputeNormal(centerUV);

                        // Keep the highest upward-facing (Z > 0) face
                        if (normal.IsAlmostEqualTo(XYZ.BasisZ))
                        {
                            XYZ point = face.Evaluate(centerUV);
                            if (point.Z > maxElevation)
                            {
                                maxElevation = point.Z;
                                topFace = face;
                            }
                        }
                    }
                }
            }

            return topFace;
        }

        /// <summary>
        /// Apply AVF heatmap
        /// </summary>
        private void ApplyAvfHeatmap(Document doc, View3D view, Face topFace, RoomData room, DaylightResult result)
        {
            using (Transaction trans = new Transaction(doc, "Apply Daylight Heatmap"))
            {
                trans.Start();

                // Get or create spatial field manager for this view
                SpatialFieldManager sfm = SpatialFieldManager.GetSpatialFieldManager(view) 
                    ?? SpatialFieldManager.CreateSpatialFieldManager(view, 1);

                // Get or create the daylight heatmap style
                AnalysisDisplayStyle analysisStyle = GetOrCreateHeatmapStyle(doc);

                // Register the result schema
                ElementId styleId = analysisStyle?.Id ?? ElementId.InvalidElementId;
                int resultSchemaIndex = GetOrCreateSchemaIndex(sfm, styleId);

                // Project pixels onto the top face
                List<UV> projectedUvPoints = new List<UV>();
                List<ValueAtPoint> values = new List<ValueAtPoint>();

                // Floor elevation + desk height (2.5 ft) + small offset (0.125 ft)
                double deskElevation = room.FloorElevation + 2.625;
                int successCount = 0;
                int failCount = 0;

                foreach (var pixel in result.ValidPixels)
                {
                    // Pixel X,Y are in meters. Revit internal units are feet.
                    double xFt = pixel.X_m / Constants.FEET_TO_METERS;
                    double yFt = pixel.Y_m / Constants.FEET_TO_METERS;

                    // Point at the proxy floor's height (its top face sits just above deskElevation)
                    XYZ targetPoint = new XYZ(xFt, yFt, deskElevation);

                    // Project point onto the face
                    IntersectionResult projection = topFace.Project(targetPoint);

                    // Pixels that don't project are skipped for both lists together. This keeps
                    // projectedUvPoints and values index-aligned, which FieldDomainPointsByUV and
                    // FieldValues rely on.
                    if (projection != null)
                    {
                        // Add the UV point
                        projectedUvPoints.Add(projection.UVPoint);

                        // Normalize and cap df between 0-10
                        double cappedDf = Math.Max(MinDfValue, Math.Min(MaxDfValue, pixel.DaylightFactor));
                        // There is one value per point, matching the measurement count of 1 given
                        // when the manager is created.
                        values.Add(new ValueAtPoint(new List<double> { cappedDf }));
                        successCount++;
                    }
                    else
                    {
                        failCount++;
                    }
                }

                SimpleLogger.Info($"[DaylightHeatmapVisualizer] Projected {successCount} points onto floor, {failCount} failed.");

                // The rollback here discards the schema and manager changes. The proxy floor was
                // committed in its own transaction, so it remains until CleanupAllHeatmaps deletes
                // it.
                if (projectedUvPoints.Count == 0)
                {
                    SimpleLogger.Error("[DaylightHeatmapVisualizer] No points could be projected onto the floor surface.");
                    trans.RollBack();
                    return;
                }

                // Add the spatial field primitive to our floor face
                int primitiveId = sfm.AddSpatialFieldPrimitive(topFace.Reference);

                // Create field domain points by UV
                FieldDomainPointsByUV fieldPoints = new FieldDomainPointsByUV(projectedUvPoints);

                // Create field values
                FieldValues fieldValues = new FieldValues(values);

                // Update the spatial field primitive
                sfm.UpdateSpatialFieldPrimitive(primitiveId, fieldPoints, fieldValues, resultSchemaIndex);

                trans.Commit();
            }
        }

        /// <summary>
        /// Gets or creates the daylight heatmap analysis display style.
        /// An existing style with the same name is reused.
        /// </summary>
        private AnalysisDisplayStyle GetOrCreateHeatmapStyle(Document doc)
        {
            // Check if we already have a daylight heatmap style
            AnalysisDisplayStyle existingStyle = new FilteredElementCollector(doc)
                .OfClass(typeof(AnalysisDisplayStyle))
                .Cast<AnalysisDisplayStyle>()
                .FirstOrDefault(s => s.Name == StyleName);

            // An existing style is returned unchanged. Edits to GradientEntries or legend settings
            // won't reach documents that already contain a style with this name.
            if (existingStyle != null)
            {
                return existingStyle;
            }

            // Create new heatmap style
            try
            {
                // Create colored surface settings
                AnalysisDisplayColoredSurfaceSettings coloredSurfaceSettings = new AnalysisDisplayColoredSurfaceSettings();
                coloredSurfaceSettings.ShowGridLines = false;

                // Create color settings with gradient
                AnalysisDisplayColorSettings colorSettings = new AnalysisDisplayColorSettings();
                colorSettings.ColorSettingsType = AnalysisDisplayStyleColorSettingsType.GradientColor;
                
                // Build color entries from gradient
                List<AnalysisDisplayColorEntry> colorEntries = new List<AnalysisDisplayColorEntry>();
                foreach (var entry in GradientEntries)
                {
                    colorEntries.Add(new AnalysisDisplayColorEntry(
                        new Autodesk.Revit.DB.Color(entry.R, entry.G, entry.B),
                        entry.Value));
                }
                colorSettings.SetIntermediateColors(colorEntries);

                // Create legend settings
                AnalysisDisplayLegendSettings legendSettings = new AnalysisDisplayLegendSettings();
                legendSettings.ShowLegend = true;
                legendSettings.ShowUnits = true;

                // Create the style
                AnalysisDisplayStyle newStyle = AnalysisDisplayStyle.CreateAnalysisDisplayStyle(
                    doc,
                    StyleName,
                    coloredSurfaceSettings,
                    colorSettings,
                    legendSettings);

                SimpleLogger.Debug($"[DaylightHeatmapVisualizer] Created new heatmap style: {StyleName}");
                return newStyle;
            }
            catch (Exception ex)
            {
                SimpleLogger.Error($"[DaylightHeatmapVisualizer] Failed to create heatmap style: {ex.Message}");
                // Returning null makes the caller fall back to InvalidElementId instead of
                // aborting the heatmap.
                return null;
            }
        }

        /// <summary>
        /// Gets or creates the result schema index for daylight heatmaps.
        /// </summary>
        private int GetOrCreateSchemaIndex(SpatialFieldManager sfm, ElementId styleId)
        {
            // Check for existing schema - use indices to iterate
            IList<int> registeredIndices = sfm.GetRegisteredResults();
            foreach (int index in registeredIndices)
            {
                AnalysisResultSchema existingSchema = sfm.GetResultSchema(index);
                // The schema name is the lookup key, so renaming SchemaName creates a second
                // schema instead of reusing the first.
                if (existingSchema != null && existingSchema.Name == SchemaName)
                {
                    // Update the schema with our style if needed
                    if (styleId != ElementId.InvalidElementId && existingSchema.AnalysisDisplayStyleId != styleId)
                    {
                        existingSchema.AnalysisDisplayStyleId = styleId;
                        sfm.SetResultSchema(index, existingSchema);
                    }
                    return index;
                }
            }

            // Create new schema
            AnalysisResultSchema newSchema = new AnalysisResultSchema(SchemaName, "Daylight Factor Heatmap");
            
            if (styleId != ElementId.InvalidElementId)
            {
                newSchema.AnalysisDisplayStyleId = styleId;
            }

            // The newly registered schema's index is what UpdateSpatialFieldPrimitive uses for
            // these results.
            return sfm.RegisterResult(newSchema);
        }
    }
}
