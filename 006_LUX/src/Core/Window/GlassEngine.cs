using Autodesk.Revit.DB;
using LUX.Utils;
using System;
using System.Collections.Generic;
using System.Linq;

namespace LUX.Core.Window;

/// <summary>
/// Analyzes window geometry to automatically identify glass panels based on materials or naming.
/// </summary>
public class GlassEngine
{
    private class RawSolidInfo
    {
        public Solid Solid
        {
            get;
        }

        public ElementId MaterialId
        {
            get;
        }

        public ElementId GraphicsStyleId
        {
            get;
        }

        public RawSolidInfo(Solid solid, ElementId materialId, ElementId graphicsStyleId)
        {
            // A solid is required. Either id may be InvalidElementId.
            Solid = solid ?? throw new ArgumentNullException(nameof(solid));
            MaterialId = materialId;
            GraphicsStyleId = graphicsStyleId;
        }
    }

    /// <summary>
    /// Extracts all potential glass geometry from a window instance.
    /// </summary>
    public List<GlassCandidate> GetGlassGeometry(FamilyInstance rootFi, Document doc, BoundingBoxXYZ localWindowBox)
    {
        var rawSolids = new List<RawSolidInfo>();
        // The inverse maps model coordinates back into the window's own frame, so harvested solids
        // can be measured against localWindowBox.
        Transform toLocalInverse = rootFi.GetTotalTransform().Inverse;
        // Changed Fine to Medium for better stability in nested families.
        // DetailLevel.Fine can sometimes skip glass solids in complex curtain system instances.
        var options = new Options { DetailLevel = ViewDetailLevel.Medium, ComputeReferences = false, IncludeNonVisibleObjects = false };
        GeometryElement rootGem = rootFi.get_Geometry(options);
        
        if (rootGem != null)
        {
            // REQUIREMENT: Always use toLocalInverse to normalize to the window's internal space.
            RecursiveHarvest(rootGem, toLocalInverse, rawSolids, doc);
        }

        SimpleLogger.Debug($"[GlassEngine] Harvested {rawSolids.Count} solid(s) from window {rootFi.Id}");

        // 1. PRIORITY: Explicit Glass approach
        var explicitGlass = new List<GlassCandidate>();
        foreach (var raw in rawSolids)
        {
            if (IsExplicitGlass(raw, doc))
            {
                explicitGlass.Add(new GlassCandidate
                {
                    TransformedSolid = raw.Solid,
                    IsHeuristic = false,
                    Thickness = CalculateThickness(raw.Solid),
                    SourceId = raw.MaterialId
                });
            }
        }

        // Any explicit match skips the heuristic completely. Explicit candidates are returned in
        // harvest order, unsorted.
        if (explicitGlass.Any())
        {
            SimpleLogger.Info($"[GlassEngine] Found {explicitGlass.Count} explicit glass candidate(s) for window {rootFi.Id}");
            return explicitGlass;
        }

        // 2. FALLBACK: Geometric Heuristic approach
        if (localWindowBox == null)
        {
            SimpleLogger.Debug($"[GlassEngine] Window {rootFi.Id}: No explicit glass and no LocalTightBox. Returning empty (caller may apply HostWall fallback).");
            // This returns an empty list, never null.
            return explicitGlass; 
        }

        double totalWindowArea = CalculateArea(localWindowBox);
        SimpleLogger.Debug($"[GlassEngine] Window {rootFi.Id}: No explicit glass found. " +
                          $"Applying geometric heuristic (RefArea: {totalWindowArea:F4} sq ft).");

        foreach (var raw in rawSolids)
        {
            if (IsHeuristicMatch(raw, totalWindowArea, out double thickness))
            {
                explicitGlass.Add(new GlassCandidate
                {
                    TransformedSolid = raw.Solid,
                    IsHeuristic = true,
                    Thickness = thickness,
                    SourceId = raw.MaterialId
                });
            }
        }

        return SortHeuristicCandidates(explicitGlass);
    }

    /// <summary>
    /// Recursively traverses the geometry tree, transforming solids to host space and resolving materials.
    /// </summary>
    private static void RecursiveHarvest(
        GeometryElement geomElem, 
        Transform currentTransform, 
        List<RawSolidInfo> rawSolids, 
        Document doc)
    {
        foreach (GeometryObject geomObj in geomElem)
        {
            // Zero-volume solids are skipped, so every harvested solid has positive volume.
            if (geomObj is Solid solid && solid.Volume > 0)
            {
                // Transform to host space
                Solid transformedSolid = SolidUtils.CreateTransformed(solid, currentTransform);
                // Material is read from the untransformed solid. The transformed copy is used only
                // for geometry.
                ElementId materialId = GetMaterialIdFromSolid(solid, doc);
                rawSolids.Add(new RawSolidInfo(transformedSolid, materialId, solid.GraphicsStyleId));
            }
            else if (geomObj is GeometryInstance gi)
            {
                // Recurse into nested families/groups
                var instanceTransform = currentTransform.Multiply(gi.Transform);
                // Multiply applies gi.Transform first and then the parent transform, so nested
                // instance transforms accumulate from the outside in.
                RecursiveHarvest(gi.GetSymbolGeometry(), instanceTransform, rawSolids, doc);
            }
        }
    }

    /// <summary>
    /// Resolves the material ElementId from a Revit Solid by inspecting faces and graphics styles.
    /// </summary>
    private static ElementId GetMaterialIdFromSolid(Solid solid, Document doc)
    {
        if (solid == null) return ElementId.InvalidElementId;

        // 1. Check faces for material assignment (often works even if Solid.MaterialElementId fails)
        foreach (Face face in solid.Faces)
        {
            ElementId matId = face.MaterialElementId;
            if (matId != ElementId.InvalidElementId)
            {
                // The first face that carries a material wins, and materials on later faces are
                // ignored.
                return matId;
            }
        }

        // 2. Check graphics style (visual subcategory) as last resort
        if (solid.GraphicsStyleId != ElementId.InvalidElementId)
        {
            if (doc.GetElement(solid.GraphicsStyleId) is GraphicsStyle style)
            {
                if (style.GraphicsStyleCategory?.Material != null)
                {
                    return style.GraphicsStyleCategory.Material.Id;
                }
            }
        }

        return ElementId.InvalidElementId;
    }

    /// <summary>
    /// Determines if a solid is explicitly defined as glass via material properties or naming.
    /// </summary>
    private static bool IsExplicitGlass(RawSolidInfo raw, Document doc)
    {
        // 1. Check Material Reference
        if (raw.MaterialId != ElementId.InvalidElementId)
        {
            if (doc.GetElement(raw.MaterialId) is Material mat)
            {
                // Check if Revit identifies it as transparent or as a glass class
                if (mat.Transparency > 3 || mat.MaterialClass == "Glass" || CheckName(mat.Name))
                {
                    return true;
                }
            }
        }

        // 2. Check Graphics Style Name (often used for nested family categories)
        if (raw.GraphicsStyleId != ElementId.InvalidElementId)
        {
            if (doc.GetElement(raw.GraphicsStyleId) is GraphicsStyle style && CheckName(style.Name))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Checks an object name against known glass markers and exclusion lists.
    /// </summary>
    private static bool CheckName(string nameRaw)
    {
        if (string.IsNullOrEmpty(nameRaw))
        {
            return false;
        }

        string name = nameRaw.ToLowerInvariant();

        // 1. Check Blacklist (Frames, Gaskets, Hardware)
        if (Constants.MaterialBlacklist.Any(b => name.Contains(b)))
        {
            return false;
        }

        // 2. Check Whitelist (Glass, IGU, Panes)
        if (Constants.MaterialWhitelist.Any(w => name.Contains(w)))
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Determines if a geometric solid likely represents a glass panel based on its properties.
    /// </summary>
    private static bool IsHeuristicMatch(RawSolidInfo raw, double totalWindowArea, out double thickness)
    {
        thickness = CalculateThickness(raw.Solid);
        
        // A degenerate window box makes every solid fail the heuristic.
        if (totalWindowArea < 0.001)
        {
            return false;
        }

        // a. Thin Dimension check (< 50mm is typical for glass vs frame)
        double maxThickness = UnitUtils.ConvertToInternalUnits(50, UnitTypeId.Millimeters);
        // 50 mm converts to about 0.164 ft in internal units. Solids thinner than 0.001 ft are
        // rejected too, which also avoids dividing by zero in the next step.
        if (thickness > maxThickness || thickness < 0.001)
        {
            return false;
        }

        // b. Planar Dominance (Area / Thickness check)
        double effectiveArea = raw.Solid.Volume / thickness;
        return effectiveArea > (totalWindowArea * 0.2);
    }

    /// <summary>
    /// Sorts heuristic candidates specifically by thickness to identify the primary glass pane.
    /// </summary>
    private static List<GlassCandidate> SortHeuristicCandidates(List<GlassCandidate> candidates)
    {
        if (!candidates.Any())
        {
            return candidates;
        }

        // Sort only heuristic matches by thickness because that's how we find the main panes
        var sorted = candidates.OrderBy(c => c.Thickness).ToList();
        SimpleLogger.Info($"[GlassEngine] Found {sorted.Count} heuristic glass candidate(s), sorted by thickness.");
        return sorted;
    }

    /// <summary>
    /// Calculates the thickness of a solid based on its bounding box.
    /// </summary>
    private static double CalculateThickness(Solid solid)
    {
        BoundingBoxXYZ bbox = solid.GetBoundingBox();
        if (bbox == null)
        {
            return 0;
        }

        double dx = bbox.Max.X - bbox.Min.X;
        double dy = bbox.Max.Y - bbox.Min.Y;
        double dz = bbox.Max.Z - bbox.Min.Z;

        // Panes are usually thinner than they are wide/high
        return Math.Min(dx, Math.Min(dy, dz));
    }

    /// <summary>
    /// Calculates the 2D frontal area of a bounding box.
    /// </summary>
    private static double CalculateArea(BoundingBoxXYZ box)
    {
        // The wider horizontal extent is used because the window may run along X or Y. For
        // example, a 3 × 0.5 × 4 ft box gives 3 × 4 = 12 sq ft.
        double width = Math.Max(box.Max.X - box.Min.X, box.Max.Y - box.Min.Y);
        double height = box.Max.Z - box.Min.Z;
        return width * height;
    }
}
