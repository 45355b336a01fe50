namespace LUX.Models
{
    /// <summary>
    /// Confidence of the geometric analysis of a window or door.
    /// </summary>
    public enum AnalysisConfidenceLevel
    {
        /// <summary>Not analysed yet.</summary>
        Pending,

        /// <summary>Wall depth measured by ray-cast.</summary>
        Verified,

        /// <summary>Wall depth estimated from host wall metadata.</summary>
        Estimated,

        /// <summary>Analysis failed.</summary>
        Failed,

        /// <summary>Element was filtered out and not analysed.</summary>
        NotApplicable
    }
}
