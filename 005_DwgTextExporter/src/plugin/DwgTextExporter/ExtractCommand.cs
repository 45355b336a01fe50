/*
 * Exports every non-empty text string in the active drawing's model space to a JSON file whose
 * path comes from the MODEL_DWG_REVIEW_OUTPUT environment variable. Export opens model space
 * inside a document lock and a read-only open-close transaction, then hands it to VisitRecord.
 * VisitRecord walks entities and recurses into block references, composing each reference's
 * transform. AddText cleans each string and maps its position and angle into model-space
 * coordinates before appending a CadTextRecord. After the walk, the collected records are
 * serialized with drawing units and a feet scale.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using AcApp = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace DwgTextExtractor;

public sealed class ExtractCommand
{
    [CommandMethod("DWGTEXTEXPORT", CommandFlags.Session)]
    public void Export()
    {
        // Fails before any work if there is no active drawing or the output path is blank, so no
        // partial file is written.
        Document doc = AcApp.DocumentManager.MdiActiveDocument;
        string? outputEnv = Environment.GetEnvironmentVariable("MODEL_DWG_REVIEW_OUTPUT");
        if (doc is null || string.IsNullOrWhiteSpace(outputEnv))
        {
            throw new InvalidOperationException("MODEL_DWG_REVIEW_OUTPUT 환경 변수가 필요합니다.");
        }
        var output = new CadTextExport
        {
            DrawingPath = doc.Name,
            DrawingUnits = doc.Database.Insunits.ToString(),
            UnitScaleToFeet = UnitScaleToFeet(doc.Database.Insunits),
        };

        using (doc.LockDocument())
        {
            using Transaction transaction = doc.Database.TransactionManager.StartOpenCloseTransaction();
            var blockTable = (BlockTable)transaction.GetObject(doc.Database.BlockTableId, OpenMode.ForRead);
            var modelSpace = (BlockTableRecord)transaction.GetObject(blockTable[BlockTableRecord.ModelSpace], OpenMode.ForRead);
            // The empty HashSet holds the chain of block records currently being visited, shared
            // by the whole recursion.
            VisitRecord(modelSpace, Matrix3d.Identity, null, 0, transaction, output.Texts, new HashSet<ObjectId>());
            transaction.Commit();
        }

        // The directory is created first because File.WriteAllText does not create missing
        // folders.
        Directory.CreateDirectory(Path.GetDirectoryName(outputEnv)!);
        File.WriteAllText(outputEnv, JsonSerializer.Serialize(output, new JsonSerializerOptions { WriteIndented = true }));
        doc.Editor.WriteMessage($"\nMODEL_DWG_REVIEW_EXPORTED:{output.Texts.Count}");
    }

    private static void VisitRecord(
        BlockTableRecord record,
        Matrix3d transform,
        string? inheritedLayer,
        int depth,
        Transaction transaction,
        List<CadTextRecord> output,
        HashSet<ObjectId> stack)
    {
        // A record already on the current chain means a block contains itself; returning here
        // stops infinite recursion.
        if (!stack.Add(record.ObjectId))
        {
            return;
        }

        foreach (ObjectId objectId in record)
        {
            if (transaction.GetObject(objectId, OpenMode.ForRead, false) is not Entity entity)
            {
                continue;
            }
            // Entities on layer "0" inside a block take the layer of the reference that inserts
            // them, passed down as inheritedLayer.
            string layer = entity.Layer == "0" && !string.IsNullOrWhiteSpace(inheritedLayer) ? inheritedLayer : entity.Layer;
            switch (entity)
            {
                // This case must come before DBText because an attribute definition is also a
                // DBText; constant definitions fall through and are exported as ordinary text.
                case AttributeDefinition definition when !definition.Constant:
                    break; // its value is exported from each reference's AttributeCollection
                case DBText text:
                    AddText(text.TextString, layer, depth == 0 ? "Text" : "BlockText", depth, text.Position, text.Rotation, transform, output);
                    break;
                case MText multiline:
                    AddText(multiline.Text, layer, depth == 0 ? "MText" : "BlockMText", depth, multiline.Location, multiline.Rotation, transform, output);
                    break;
                case BlockReference reference:
                    foreach (ObjectId attributeId in reference.AttributeCollection)
                    {
                        if (transaction.GetObject(attributeId, OpenMode.ForRead, false) is AttributeReference attribute)
                        {
                            // Attribute positions already lie in the reference's own space, so
                            // they use the parent transform rather than BlockTransform.
                            AddText(attribute.TextString, layer, "Attribute", depth + 1, attribute.Position, attribute.Rotation, transform, output);
                        }
                    }
                    if (transaction.GetObject(reference.BlockTableRecord, OpenMode.ForRead, false) is BlockTableRecord nested)
                    {
                        // Composing the matrices maps nested coordinates to model space: a point
                        // (1,0) in a block inserted at (10,0), itself inside a block inserted at
                        // (100,0), ends up at (111,0).
                        VisitRecord(nested, transform * reference.BlockTransform, layer, depth + 1, transaction, output, stack);
                    }
                    break;
            }
        }
        // Removing the record after its visit lets the same block be exported again through
        // another, non-nested reference.
        stack.Remove(record.ObjectId);
    }

    private static void AddText(
        string value,
        string layer,
        string source,
        int blockDepth,
        Point3d point,
        double rotation,
        Matrix3d transform,
        List<CadTextRecord> output)
    {
        string cleaned = Clean(value);
        if (string.IsNullOrWhiteSpace(cleaned))
        {
            return;
        }
        Point3d transformed = point.TransformBy(transform);
        // Transforming a unit direction vector carries block rotation and mirroring into the
        // angle; translation does not affect vectors. Text at 0 rad inside a block rotated 90°
        // yields 90.
        Vector3d direction = new Vector3d(Math.Cos(rotation), Math.Sin(rotation), 0).TransformBy(transform);
        double angle = Math.Atan2(direction.Y, direction.X) * 180.0 / Math.PI;
        output.Add(new CadTextRecord
        {
            Text = cleaned,
            Layer = layer,
            Source = source,
            BlockDepth = blockDepth,
            X = transformed.X,
            Y = transformed.Y,
            Z = transformed.Z,
            RotationDegrees = angle,
        });
    }

    /// <summary>
    /// Null becomes empty; paragraph breaks turn into spaces and braces are dropped, so "A\PB"
    /// becomes "A B".
    /// </summary>
    private static string Clean(string value)
        => (value ?? "").Replace("\\P", " ").Replace("{", "").Replace("}", "").Trim();

    /// <summary>
    /// Returns feet per drawing unit, e.g. Meters gives about 3.2808; any unlisted unit falls back
    /// to 1.0.
    /// </summary>
    private static double UnitScaleToFeet(UnitsValue units)
        => units switch
        {
            UnitsValue.Inches => 1.0 / 12.0,
            UnitsValue.Feet => 1.0,
            UnitsValue.Millimeters => 1.0 / 304.8,
            UnitsValue.Centimeters => 1.0 / 30.48,
            UnitsValue.Meters => 1.0 / 0.3048,
            UnitsValue.Kilometers => 1.0 / 0.0003048,
            UnitsValue.Yards => 3.0,
            _ => 1.0,
        };

    private sealed class CadTextExport
    {
        public string DrawingPath { get; set; } = "";
        public string DrawingUnits { get; set; } = "";
        public double UnitScaleToFeet { get; set; }
        public List<CadTextRecord> Texts { get; set; } = new();
    }

    private sealed class CadTextRecord
    {
        public string Text { get; set; } = "";
        public string Layer { get; set; } = "";
        public string Source { get; set; } = "";
        public int BlockDepth { get; set; }
        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }
        public double RotationDegrees { get; set; }
    }
}
