/*
 * Mutable record for one window instance, carrying its filter status, geometry, area figures and
 * obstruction results. It serves as both an obstruction target and an opening instance by mapping
 * the interface members onto its own properties. The constructor marks the window as a valid
 * candidate with Pending confidence, so it stays accepted until a later step sets IsValidCandidate
 * to false with a reason.
 */
using Autodesk.Revit.DB;
using System.Collections.Generic;

namespace LUX.Models;

public class WindowData : IObstructionTarget, IOpeningInstanceData
{
    // IObstructionTarget / IOpeningInstanceData — expose existing members
    ElementId IObstructionTarget.ElementId => WindowId;
    /// <summary>
    /// These members are explicit implementations, visible only through IObstructionTarget. The
    /// fixed prefix "window" sets this type apart from other obstruction targets.
    /// </summary>
    string IObstructionTarget.ApiKeyPrefix => "window";
    /// <summary>
    /// OpeningHeight is not stored separately; it always returns the current WindowHeight.
    /// </summary>
    double IObstructionTarget.OpeningHeight => WindowHeight;

    public ElementId WindowId { get; set; }
    public bool IsValidCandidate { get; set; }
    public string FilterRejectReason { get; set; }
    public AnalysisConfidenceLevel AnalysisConfidence { get; set; }
    public double TrueWidth { get; set; }
    public double WindowHeight { get; set; }
    public double GlobalSillZ { get; set; }
    public XYZ? CenterPoint { get; set; }
    public XYZ? OutwardVector { get; set; }
    public double TotalSillDepth { get; set; }
    public double SillHeight { get; set; }
    public List<XYZ>? OuterProjectedPoints { get; set; }
    public List<XYZ>? InnerProjectedPoints { get; set; }
    public XYZ? SillExtendedCorner1 { get; set; }
    public XYZ? SillExtendedCorner2 { get; set; }
    public double NetGlassArea { get; set; }
    public double CorrectedReferenceArea { get; set; }
    public double GlazingRatio { get; set; }
    public List<CurveLoop>? VisualizationLoops { get; set; }
    public string? AreaCalculationLog { get; set; }
    public List<double>? HorizonAngles { get; set; }
    public List<double>? ZenithAngles { get; set; }
    public double? DirectionAngle { get; set; }
    public double[]? ObstructionReferencePoint { get; set; }
    public double[]? ExternalObstructionReferencePoint { get; set; }
    public WindowData(ElementId windowId)
    {
        WindowId = windowId;
        IsValidCandidate = true;
        FilterRejectReason = string.Empty;
        AnalysisConfidence = AnalysisConfidenceLevel.Pending;
        NetGlassArea = 0.0;
        CorrectedReferenceArea = 0.0;
        TotalSillDepth = 0.0;
        TrueWidth = 0.0;
        GlobalSillZ = 0.0;
        // The point lists and loops start empty, and the log starts as an empty string.
        // HorizonAngles, ZenithAngles, DirectionAngle and both reference points get no value here
        // and stay null until assigned.
        OuterProjectedPoints = new List<XYZ>();
        InnerProjectedPoints = new List<XYZ>();
        VisualizationLoops = new List<CurveLoop>();
        AreaCalculationLog = string.Empty;
    }
}
