/*
 * Carries the project and document fields for a report; text fields default to a dash or empty,
 * and GeneratedAt to the local time when the object is created.
 */
using System;

namespace LUX.Core.Reports
{
    public sealed class ReportMetadata
    {
        public string ProjectName    { get; set; } = "—";
        public string ProjectNumber  { get; set; } = "—";
        public string Address        { get; set; } = string.Empty;
        public string ClientName     { get; set; } = string.Empty;
        public string DocumentTitle  { get; set; } = "—";
        public DateTime GeneratedAt  { get; set; } = DateTime.Now;
    }
}
