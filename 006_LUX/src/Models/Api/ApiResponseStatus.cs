using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace LUX.Models.Api;

/// <summary>
/// Minimal response model for basic status checks.
/// Contains only essential status and error information.
/// </summary>
public class ApiResponseStatus
{
    /// <summary>
    /// Empty default makes IsRunning false when the reply has no "status" field.
    /// </summary>
    [JsonPropertyName("status")]
    public string Status { get; set; } = string.Empty;

    [JsonPropertyName("error")]
    public string? Error { get; set; }

    [JsonPropertyName("error_type")]
    public string? ErrorType { get; set; }

    [JsonPropertyName("services")]
    public Dictionary<string, string>? Services { get; set; }

    /// <summary>
    /// True when the service reports a healthy / operational state.
    /// Accepts both v1 ("running") and v2 ("ok") status strings.
    /// </summary>
    public bool IsRunning =>
        string.Equals(Status, "running", StringComparison.OrdinalIgnoreCase) ||
        string.Equals(Status, "ok", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Formatted error message for logging.
    /// </summary>
    [JsonIgnore]
    public string? FormattedError
    {
        get
        {
            // Same rule as the other response models: ErrorType without Error yields null.
            if (Error == null)
                return null;

            if (ErrorType == null)
                return Error;

            // Error "down" with ErrorType "net" gives "down (Type: net)".
            return $"{Error} (Type: {ErrorType})";
        }
    }
}
