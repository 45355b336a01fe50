using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace LUX.Models.Api.Obstruction;

/// <summary>
/// API payload for batched obstruction calculation.
/// Calculates horizon angles, zenith angles, and reference points for all windows in a room at once.
/// </summary>
public class ApiPayloadObstructionV2
{
    /// <summary>
    /// Room outline as coordinate arrays; the length of each array is not checked here.
    /// </summary>
    [JsonPropertyName("room_polygon")]
    public List<double[]> RoomPolygon { get; set; } = new();

    [JsonPropertyName("mesh")]
    public List<double[]> Mesh { get; set; } = new();

    /// <summary>
    /// Windows keyed by string; the response doc comments describe their dictionaries as keyed by
    /// window key.
    /// </summary>
    [JsonPropertyName("windows")]
    public Dictionary<string, ApiWindowObstruction> Windows { get; set; } = new();
}

/// <summary>
/// API response for v2 obstruction calculation endpoint.
/// Supports both success and error responses.
/// </summary>
public class ApiResponseObstructionV2
{
    [JsonPropertyName("status")]
    public string? Status { get; set; }

    [JsonPropertyName("error")]
    public string? Error { get; set; }

    [JsonPropertyName("error_type")]
    public string? ErrorType { get; set; }

    /// <summary>
    /// For success: Dictionary of window_key -> horizon angles array.
    /// Null/empty for error responses.
    /// </summary>
    [JsonPropertyName("horizon")]
    public Dictionary<string, List<double>>? Horizon { get; set; }

    /// <summary>
    /// For success: Dictionary of window_key -> zenith angles array.
    /// Null/empty for error responses.
    /// </summary>
    [JsonPropertyName("zenith")]
    public Dictionary<string, List<double>>? Zenith { get; set; }

    /// <summary>
    /// For success: Dictionary of window_key -> reference point [x, y].
    /// Null/empty for error responses.
    /// </summary>
    [JsonPropertyName("reference_point")]
    public Dictionary<string, ReferencePoint>? ReferencePoint { get; set; }

    /// <summary>
    /// For success: Dictionary of window_key -> external reference point [x, y].
    /// Null/empty for error responses.
    /// </summary>
    [JsonPropertyName("external_reference_point")]
    public Dictionary<string, ReferencePoint>? ExternalReferencePoint { get; set; }

    /// <summary>
    /// For success: Dictionary of window_key -> direction angle.
    /// Null/empty for error responses.
    /// </summary>
    [JsonPropertyName("direction_angle")]
    public Dictionary<string, double>? DirectionAngle { get; set; }

    /// <summary>
    /// Lower-cases before comparing, so "Success" also counts; a null Status gives false, so a
    /// reply without "status" is a failure.
    /// </summary>
    [JsonIgnore]
    public bool IsSuccess => Status?.ToLowerInvariant() == "success";
    
    [JsonIgnore]
    public string? FormattedError
    {
        get
        {
            // ErrorType on its own is never reported: with no Error text the result is null.
            if (Error == null)
                return null;
            
            if (ErrorType == null)
                return Error;

            // Error "timeout" with ErrorType "io" gives "timeout (Type: io)".
            return $"{Error} (Type: {ErrorType})";
        }
    }
}
