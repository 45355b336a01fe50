using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using LUX.Utils;

namespace LUX.Core
{
    /// <summary>
    /// Turns context elements (masses, roofs, floors, walls, generic models) into the obstruction
    /// solids sent to the API as context mesh.
    /// </summary>
    public class ContextAnalyzer
    {
        /// <summary>
        /// External context from linked models: element solids moved into host coordinates by their
        /// link transform. Solids lying entirely at or below the ground level are dropped.
        /// </summary>
        public List<Solid> AnalyzeContext(
            List<Tuple<Element, Transform>> masses,
            List<Tuple<Element, Transform>> roofs,
            List<Tuple<Element, Transform>> floors,
            Level? groundLevel)
        {
            // Without a ground level, double.MinValue keeps every solid that has any extent in Z.
            double lowerBoundZ = groundLevel?.Elevation ?? double.MinValue;
            var solids = new List<Solid>();

            // The output keeps the order masses, roofs, floors.
            foreach (var item in masses.Concat(roofs).Concat(floors))
            {
                var solid = GetSolidAbove(item.Item1, item.Item2, lowerBoundZ);
                if (solid != null)
                    solids.Add(solid);
            }

            // The element count includes elements whose solids were dropped.
            SimpleLogger.Debug($"[ContextAnalyzer] Linked context: {solids.Count} solids from {masses.Count + roofs.Count + floors.Count} elements.");
            return solids;
        }

        /// <summary>
        /// Internal context of the host model: masses, roofs, floors and generic models become context
        /// solids; exterior walls become (solid, wall) pairs for the per-room visibility filter.
        /// Solids lying entirely at or below <paramref name="lowerBoundZ"/> (lowest analysed floor) are dropped.
        /// </summary>
        public (List<Solid>, List<(Solid solid, Wall wall)>) AnalyzeInternalContext(
            List<Element> masses,
            List<Element> roofs,
            List<Element> floors,
            List<Element> externalWalls,
            List<Element> genericModels,
            double lowerBoundZ)
        {
            var contextSolids = new List<Solid>();
            foreach (var element in masses.Concat(roofs).Concat(floors).Concat(genericModels))
            {
                var solid = GetSolidAbove(element, null, lowerBoundZ);
                if (solid != null)
                    contextSolids.Add(solid);
            }

            var wallSolids = new List<(Solid solid, Wall wall)>();
            foreach (var element in externalWalls)
            {
                // Elements that are not Wall instances are dropped without a log entry.
                if (element is Wall wall && GetSolidAbove(wall, null, lowerBoundZ) is Solid solid)
                    wallSolids.Add((solid, wall));
            }

            SimpleLogger.Info($"[ContextAnalyzer] Internal context: {contextSolids.Count} solids, {wallSolids.Count} exterior wall solids.");
            return (contextSolids, wallSolids);
        }

        private static Solid? GetSolidAbove(Element element, Transform? transform, double lowerBoundZ)
        {
            try
            {
                var solid = GeometryUtils.GetElementSolid(element);
                // Null and zero-volume solids are rejected before any transform work is done.
                if (solid == null || solid.Volume <= 0)
                    return null;

                // The transform is applied before the Z test, so the bound is compared in host
                // coordinates.
                if (transform != null)
                    solid = SolidUtils.CreateTransformed(solid, transform);

                // The test is strict. A solid whose top is exactly at lowerBoundZ is dropped. A
                // solid crossing the bound is kept whole, not clipped.
                return GeometryUtils.GetTrueZBounds(solid).maxZ > lowerBoundZ ? solid : null;
            }
            catch (Exception ex)
            {
                // Any geometry failure drops only this element and is logged at debug level.
                SimpleLogger.Debug($"[ContextAnalyzer] Element {element.Id} skipped: {ex.Message}");
                return null;
            }
        }
    }
}
