/*
 * Draws debug markers in a Revit view through the Analysis Visualization Framework, either for
 * given points or for lines sampled into points. Each call takes the same steps in order: it
 * reuses or creates the view's SpatialFieldManager, finds or creates a named display style in the
 * document, and finds or registers a named result schema linked to that style. It then adds one
 * single-point primitive per point, all with the same value. Points and lines use separate style
 * and schema names. Only style creation opens its own transaction, and only when the document is
 * not already modifiable.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Analysis;

namespace LUX.Utils
{
    /// <summary>
    /// Helper class for visualizing geometry points and lines in Revit using Analysis Visualization Framework (AVF).
    /// </summary>
    public static class AvfDebugHelper
    {
        /// <summary>
        /// Styles and schemas are looked up by these exact names, so changing a name creates new
        /// ones instead of reusing those already in the document or view.
        /// </summary>
        private const string SchemaNamePoints = "LUX_Debug_Points";
        private const string SchemaNameLines = "LUX_Debug_Lines";
        private const string StyleNamePoints = "LUX_Auto_Style_Points";
        private const string StyleNameLines = "LUX_Auto_Style_Lines";

        /// <summary>
        /// Visualizes a single XYZ point at 1:1 scale using AVF.
        /// </summary>
        public static void VisualizePoint(View view, XYZ point, double value = 1.0)
        {
            if (view == null || point == null) return;
            VisualizePoints(view, new List<XYZ> { point }, value);
        }

        /// <summary>
        /// Visualizes a list of XYZ points at 1:1 scale using AVF (SpatialFieldManager).
        /// </summary>
        public static void VisualizePoints(View view, List<XYZ> points, double value = 1.0)
        {
            // Returning here on empty input means no manager, style or schema is created for
            // nothing.
            if (view == null || points == null || points.Count == 0) return;
            
            SimpleLogger.Debug($"[AvfDebugHelper] Visualizing {points.Count} points in view '{view.Name}'.");
            
            var sfm = GetOrCreateSpatialFieldManager(view);
            // The style is null if its creation threw; the schema is then registered or reused
            // without a display style.
            var style = GetOrCreateStyle(view.Document, StyleNamePoints, true); // Points style
            int schemaIndex = GetOrCreateSchemaIndex(sfm, SchemaNamePoints, "LUX Debug Points", style?.Id);
            
            // Nothing here removes earlier primitives, so repeated calls add to the markers
            // already shown in the view.
            RegisterXyzPrimitives(sfm, points, value, schemaIndex);
            
            SimpleLogger.Debug("[AvfDebugHelper] Point visualization complete.");
        }

        /// <summary>
        /// Visualizes a list of lines as point sequences using AVF.
        /// </summary>
        public static void VisualizeLines(View view, List<Line> lines, double value = 1.0)
        {
            if (view == null || lines == null || lines.Count == 0) return;
            
            SimpleLogger.Debug($"[AvfDebugHelper] Visualizing {lines.Count} lines as point sequences in view '{view.Name}'.");

            // Each line becomes at least three points, and the points from all lines are merged
            // into one list.
            var points = ConvertLinesToPoints(lines);
            if (points.Count == 0) return;
            SimpleLogger.Debug($"[AvfDebugHelper] Generated {points.Count} points from {lines.Count} lines.");
            
            var sfm = GetOrCreateSpatialFieldManager(view);
            // The line style uses smaller markers and a gradient color setting.
            var style = GetOrCreateStyle(view.Document, StyleNameLines, false); // Lines style
            int schemaIndex = GetOrCreateSchemaIndex(sfm, SchemaNameLines, "LUX Debug Lines", style?.Id);
            
            RegisterXyzPrimitives(sfm, points, value, schemaIndex);
            
            SimpleLogger.Debug("[AvfDebugHelper] Line visualization complete.");
        }

        /// <summary>
        /// Converts a list of lines to a list of XYZ points by sampling at 0.05 (internal units) intervals.
        /// </summary>
        private static List<XYZ> ConvertLinesToPoints(List<Line> lines)
        {
            var points = new List<XYZ>();
            // Spacing in Revit internal units (feet).
            double sampleInterval = 0.05;
            
            foreach (var line in lines)
            {
                double length = line.Length;
                // The count is floored and clamped to at least 2, so short lines still get both
                // ends and a midpoint. For example, a 0.07 ft line gives (int)1.4 = 1, raised to 2
                // segments and 3 points, while a 0.33 ft line gives 6 segments and 7 points.
                int segmentCount = Math.Max(2, (int)(length / sampleInterval));
                
                for (int j = 0; j <= segmentCount; j++)
                {
                    // With normalized evaluation, j = 0 and j = segmentCount give the start and
                    // end points, so both endpoints are included.
                    double param = (double)j / segmentCount;
                    points.Add(line.Evaluate(param, true));
                }
            }
            
            return points;
        }

        /// <summary>
        /// Registers a list of XYZ points as spatial field primitives with uniform values.
        /// </summary>
        private static void RegisterXyzPrimitives(SpatialFieldManager sfm, List<XYZ> points, double value, int schemaIndex)
        {
            foreach (XYZ point in points)
            {
                // Every point gets its own primitive holding one domain point and one value, so
                // the primitive count equals the point count.
                int primitiveId = sfm.AddSpatialFieldPrimitive();
                var domainPoints = new FieldDomainPointsByXYZ(new List<XYZ> { point });
                // Each point carries a one-element value list, which matches the single
                // measurement the manager is created with.
                var fieldValues = new FieldValues(new List<ValueAtPoint> 
                { 
                    new ValueAtPoint(new List<double> { value }) 
                });
                sfm.UpdateSpatialFieldPrimitive(primitiveId, domainPoints, fieldValues, schemaIndex);
            }
        }

        /// <summary>
        /// Gets or creates a SpatialFieldManager for the specified view.
        /// </summary>
        private static SpatialFieldManager GetOrCreateSpatialFieldManager(View view)
        {
            var sfm = SpatialFieldManager.GetSpatialFieldManager(view);
            if (sfm == null)
            {
                SimpleLogger.Debug("[AvfDebugHelper] Creating new SpatialFieldManager.");
                // The second argument is the number of measurements per point. It must agree with
                // the one-value lists built in RegisterXyzPrimitives.
                sfm = SpatialFieldManager.CreateSpatialFieldManager(view, 1);
            }
            return sfm;
        }

        /// <summary>
        /// Gets or creates a schema index for the specified SpatialFieldManager.
        /// </summary>
        private static int GetOrCreateSchemaIndex(SpatialFieldManager sfm, string schemaName, string description, ElementId? styleId)
        {
            // A missing style becomes InvalidElementId, which below means leave or register the
            // schema without a style.
            var sid = styleId ?? ElementId.InvalidElementId;
            
            // The first registered schema whose name matches is reused, so repeated calls share
            // one index instead of registering duplicates.
            foreach (int id in sfm.GetRegisteredResults())
            {
                var schema = sfm.GetResultSchema(id);
                if (schema != null && schema.Name == schemaName)
                {
                    // An invalid style id leaves the existing schema's style as it is. A valid but
                    // different id is written back with SetResultSchema, because changing the
                    // schema object alone is not applied to the manager.
                    if (sid != ElementId.InvalidElementId)
                    {
                        if (schema.AnalysisDisplayStyleId != sid)
                        {
                            schema.AnalysisDisplayStyleId = sid;
                            sfm.SetResultSchema(id, schema);
                        }
                    }
                    return id;
                }
            }
            
            // No schema with this name exists yet, so a new one is registered and the index
            // RegisterResult returns is used.
            var schemaObj = new AnalysisResultSchema(schemaName, description);
            if (sid != ElementId.InvalidElementId)
            {
                schemaObj.AnalysisDisplayStyleId = sid;
            }
            return sfm.RegisterResult(schemaObj);
        }

        /// <summary>
        /// Gets or creates an AnalysisDisplayStyle with the specified name.
        /// </summary>
        private static AnalysisDisplayStyle? GetOrCreateStyle(Document doc, string styleName, bool isPointsStyle)
        {
            var styles = new FilteredElementCollector(doc)
                .OfClass(typeof(AnalysisDisplayStyle))
                .Cast<AnalysisDisplayStyle>();
                
            // The name match is exact and case-sensitive; if several styles share the name, the
            // first one the collector returns is used.
            var existing = styles.FirstOrDefault(x => x.Name.Equals(styleName));
            if (existing != null) return existing;

            Transaction? t = null;
            try 
            {
                // If the caller already has a transaction open, the style is created inside it and
                // left for the caller to commit. Otherwise a transaction is opened, committed and
                // disposed here.
                bool ownTransaction = !doc.IsModifiable;
                if (ownTransaction)
                {
                    t = new Transaction(doc, "Create AVF Debug Style");
                    t.Start();
                }
                
                SimpleLogger.Debug($"[AvfDebugHelper] Creating new style '{styleName}'.");
                // Any exception from creation or commit goes to the catch, which logs it and
                // returns null instead of rethrowing.
                var newStyle = CreateStyle(doc, styleName, isPointsStyle);
                
                if (ownTransaction && t != null)
                {
                    t.Commit();
                    t.Dispose();
                }
                
                return newStyle;
            }
            catch (Exception ex)
            {
                SimpleLogger.Error($"[AvfDebugHelper] Error creating style '{styleName}': {ex.Message}");
                t?.Dispose(); // rolls back our own transaction if it is still open
                return null;
            }
        }

        /// <summary>
        /// Creates a new AnalysisDisplayStyle with appropriate marker and color settings.
        /// </summary>
        private static AnalysisDisplayStyle CreateStyle(Document doc, string styleName, bool isPointsStyle)
        {
            var markerAndTextSettings = new AnalysisDisplayMarkersAndTextSettings
            {
                MarkerType = AnalysisDisplayStyleMarkerType.Square,
                MarkerSize = isPointsStyle ? 0.003 : 0.001,
                TextLabelType = AnalysisDisplayStyleMarkerTextLabelType.ShowAll
            };

            var colorSettings = new AnalysisDisplayColorSettings
            {
                MaxColor = new Color(255, 128, 0), // Orange (Accent) for max
                MinColor = new Color(0, 0, 255)    // Blue (Base) for min
            };

            // Only the line style sets a color settings type; the point style keeps the default
            // one.
            if (!isPointsStyle)
            {
                colorSettings.ColorSettingsType = AnalysisDisplayStyleColorSettingsType.GradientColor;
            }

            var legendSettings = new AnalysisDisplayLegendSettings
            {
                ShowLegend = true
            };

            return AnalysisDisplayStyle.CreateAnalysisDisplayStyle(
                doc, 
                styleName, 
                markerAndTextSettings, 
                colorSettings, 
                legendSettings);
        }
    }
}
