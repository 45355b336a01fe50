using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace LUX.Models.Api.Run
{
    /// <summary>
    /// API payload for run endpoint (le->rf calculation).
    /// Contains only essential data needed for server calculation.
    /// </summary>
    public class ApiPayloadRun
    {
        [JsonPropertyName("model_type")]
        public string ModelType { get; set; }

        [JsonPropertyName("parameters")]
        public ApiParametersRun Parameters { get; set; }

        [JsonPropertyName("mesh")]
        public List<double[]> Mesh { get; set; }

        /// <summary>
        /// Defaults mean a payload built without setting anything still serializes a model type,
        /// empty parameters and an empty mesh rather than nulls.
        /// </summary>
        public ApiPayloadRun()
        {
            // Model identifier sent whenever the caller does not overwrite ModelType.
            ModelType = "df_default_2.0.2";
            Parameters = new ApiParametersRun();
            Mesh = new List<double[]>();
        }
    }

    /// <summary>
    /// API response for run endpoint.
    /// Supports both success and error responses.
    /// </summary>
    public class ApiResponseRun
    {
        /// <summary>
        /// Defaults to empty, but an explicit JSON null can still set it, which the
        /// null-conditional in IsSuccess handles.
        /// </summary>
        [JsonPropertyName("status")]
        public string Status { get; set; } = string.Empty;

        [JsonPropertyName("error")]
        public string? Error { get; set; }

        [JsonPropertyName("error_type")]
        public string? ErrorType { get; set; }

        /// <summary>
        /// For success: 2D array result on mesh points (le->rf values, 0-1).
        /// Null/empty for error responses.
        /// </summary>
        [JsonPropertyName("result")]
        public double[][]? Result { get; set; }

        /// <summary>
        /// For success: 2D mask array indicating which points were calculated.
        /// Null/empty for error responses.
        /// </summary>
        [JsonPropertyName("mask")]
        public int[][]? Mask { get; set; }

        /// <summary>
        /// Case-insensitive via lower-casing; an empty or null Status is a failure.
        /// </summary>
        [JsonIgnore]
        public bool IsSuccess => Status?.ToLowerInvariant() == "success";
        
        [JsonIgnore]
        public string? FormattedError
        {
            get
            {
                // ErrorType alone is dropped: no Error text means null.
                if (Error == null)
                    return null;
                
                if (ErrorType == null)
                    return Error;
                
                return $"{Error} (Type: {ErrorType})";
            }
        }
    }
}
