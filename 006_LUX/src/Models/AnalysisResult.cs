/*
 * Carries the outcome of one daylight analysis: a success flag with report text, room area and
 * daylight factor figures set by the caller, and counts of warnings and errors.
 * GetSummaryPopupText turns these values into a fixed multi-line summary. The two factories build
 * the success form and the failure form, and Failure puts its message under a failure heading.
 */
using System.Text;

namespace LUX.Models;

public class AnalysisResult
{
    public string RoomName { get; set; } = "N/A";
    public bool Succeeded { get; set; }
    public string? Report { get; set; }
    public double AnalyzedArea_m2 { get; set; }
    public double CompliantArea_m2 { get; set; }
    public string DFRange { get; set; } = "N/A";
    public double CompliancePercentage { get; set; }
    public bool IsCompliant { get; set; }

    public int WarningCount { get; set; }
    public int ErrorCount { get; set; }

    public AnalysisResult(bool succeeded, string? report)
    {
        Succeeded = succeeded;
        Report = report;
    }

    public string GetSummaryPopupText()
    {
        var sb = new StringBuilder();
        sb.AppendLine("--- Daylight Statistics ---");
        sb.AppendLine($"Analyzed Room: {RoomName}");
        sb.AppendLine($"Analyzed Area: {AnalyzedArea_m2:F2} m²");
        sb.AppendLine($"DF Range: {DFRange}");
        sb.AppendLine($"Compliant Area (DF >= 1): {CompliantArea_m2:F2} m²");
        // The "Threshold: 50%" label is fixed text. IsCompliant is set by the caller and is not
        // worked out here from CompliancePercentage.
        sb.AppendLine($"Compliance: {CompliancePercentage:F1}% (Threshold: 50%)");
        sb.AppendLine();
        sb.AppendLine(IsCompliant ? ">>> VERDICT: COMPLIANT ✓ <<<" : ">>> VERDICT: NOT COMPLIANT ✗ <<<");

        if (WarningCount > 0)
        {
            sb.AppendLine();
            sb.AppendLine($"⚠ Attention! {WarningCount} warning(s) occurred during the analysis.");
        }
        if (ErrorCount > 0)
        {
            sb.AppendLine();
            sb.AppendLine($"❌ Attention! {ErrorCount} error(s) occurred during the analysis.");
        }

        // The pointer to the log is added only once, even when both counts are nonzero. For
        // example, 2 warnings and 1 error give both notices and then a single pointer.
        if (WarningCount > 0 || ErrorCount > 0)
        {
            sb.AppendLine();
            sb.AppendLine("For more details, check the log in the Analysis Settings window.");
        }

        return sb.ToString();
    }

    public static AnalysisResult Success(string report) => new(true, report);

    public static AnalysisResult Failure(string errorMessage)
    {
        var sb = new StringBuilder();
        sb.AppendLine("--- ANALYSIS FAILED ---");
        sb.AppendLine(errorMessage);
        return new AnalysisResult(false, sb.ToString());
    }
}
