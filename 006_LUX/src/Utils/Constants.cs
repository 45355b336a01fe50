using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace LUX.Utils
{
    /// <summary>
    /// Shared settings of the daylight analysis: API endpoints, unit factors and the
    /// name lists used to filter levels, windows, doors and materials.
    /// Name lists are lower case (callers compare against lower-cased names).
    /// </summary>
    public static class Constants
    {
        /// <summary>Revit internal unit (feet) to meters.</summary>
        public const double FEET_TO_METERS = GeometryUtils.FEET_TO_METERS;

        /// <summary>
        /// Developer switch: writes API requests/responses and /encode results to Desktop\LUX_API_Requests.
        /// </summary>
        public static readonly bool EnableEncodeDebug = false;

        /// <summary>LUX inference API base URL (no trailing slash): LUX_API_URL environment variable, else the local server.</summary>
        public static readonly string ApiBaseUrl =
            (Environment.GetEnvironmentVariable("LUX_API_URL") is { Length: > 0 } url ? url : "http://localhost:5080").TrimEnd('/');

        /// <summary>Update manifest address, read at each check: LUX_UPDATE_URL environment variable, else the maker's manifest host.</summary>
        public static string UpdateManifestUrl =>
            Environment.GetEnvironmentVariable("LUX_UPDATE_URL") is { Length: > 0 } url ? url : "https://updates.example/version.json";

        /// <summary>Public health endpoint (no authentication).</summary>
        public static readonly string ApiHealthCheckUrl = ApiBaseUrl + "/health";

        /// <summary>
        /// Minimal valid mesh (one tiny triangle far below ground) sent to /run when every opening
        /// already has complete obstruction angles, so the server skips its own obstruction pass.
        /// </summary>
        public static readonly List<double[]> ObstructionBypassDummyMesh = new List<double[]>
        {
            new[] { 0.0, 0.0, -1000.0 },
            new[] { 0.01, 0.0, -1000.0 },
            new[] { 0.0, 0.01, -1000.0 }
        };

        /// <summary>Level-name patterns for ground level detection, tried in order.</summary>
        public static class GroundLevelDetection
        {
            /// <summary>Explicit ground-floor names.</summary>
            public static readonly IReadOnlyList<(string, Regex)> Tier1Patterns = Compile(
                @"\bground[\s_-]*(floor|level)\b",
                @"\bgf\b",
                @"\b(entr[ée]|inngangs?)[\s_-]*plan",
                @"\bbotten(v[åa]ning|plan)\b",
                @"\bstue(etage|plan)?\b",
                @"\b(erdgeschoss|eg)\b");

            /// <summary>Numbered levels: level 0 first, then level 1 / first storey.</summary>
            public static readonly IReadOnlyList<(string, Regex)> Tier2Patterns = Compile(
                @"^(level|lvl|plan|niv[åa]|etasje|etage|floor|l)[\s_.-]*0+$",
                @"^(level|lvl|plan|niv[åa]|etasje|floor|l)[\s_.-]*0*1$",
                @"^0*1\.?[\s_-]*(etasje|etg|plan|v[åa]ning)\b");

            /// <summary>
            /// Each entry pairs the pattern text with its compiled regex, in argument order, which
            /// is also the order they are tried in. CultureInvariant keeps case-insensitive
            /// matching independent of the current culture. An invalid pattern throws while the
            /// class is initialized, so it surfaces as a TypeInitializationException on first use
            /// of GroundLevelDetection.
            /// </summary>
            private static IReadOnlyList<(string, Regex)> Compile(params string[] patterns) =>
                patterns.Select(p => (p, new Regex(p, RegexOptions.IgnoreCase | RegexOptions.CultureInvariant | RegexOptions.Compiled))).ToList();
        }

        /// <summary>Family/type name terms of non-daylight window families (ventilation, grilles, placeholders).</summary>
        public static readonly string[] BlacklistedNames =
        {
            "dummy", "placeholder", "louver", "louvre", "ventil", "grille", "galler", "access panel"
        };

        /// <summary>Corner window names (EN, SE, NO/DK, DE).</summary>
        public static readonly Regex[] CornerKeywordPatterns =
        {
            new Regex(@"\bcorner", RegexOptions.IgnoreCase | RegexOptions.Compiled),
            new Regex(@"\bh[öo]rn", RegexOptions.IgnoreCase | RegexOptions.Compiled),
            new Regex(@"\bhj[øo]rne", RegexOptions.IgnoreCase | RegexOptions.Compiled),
            new Regex(@"\beck", RegexOptions.IgnoreCase | RegexOptions.Compiled)
        };

        /// <summary>Material/style name terms of frames, gaskets and hardware (never glass).</summary>
        public static readonly string[] MaterialBlacklist =
        {
            "frame", "sash", "mullion", "transom", "gasket", "sealant", "handle", "hardware", "hinge",
            "sill", "trim", "alumin", "steel", "metal", "wood", "timber", "pvc", "rubber",
            "karm", "båge", "ramme", "beslag", "tätning", "pakning"
        };

        /// <summary>Material/style name terms of glass, glazing and insulated glazing units.</summary>
        public static readonly string[] MaterialWhitelist =
        {
            "glas", "glaz", "igu"
        };

        /// <summary>Room names for which glazed doors count even without an exterior host wall.</summary>
        public static readonly string[] DoorTargetRoomWhitelist =
        {
            "balcon", "balkon", "terrac", "terras", "patio", "loggia", "veranda", "altan",
            "uteplats", "udestue", "conservatory", "vinterhave", "vinterträdgård"
        };

        /// <summary>
        /// Categories hidden in LUX_3D-VIEW so ray-casts only hit building geometry
        /// (Generic Models stay visible: the heatmap is a Generic Model DirectShape).
        /// </summary>
        public static readonly BuiltInCategory[] HiddenCategoriesForAnalysis =
        {
            BuiltInCategory.OST_Furniture,
            BuiltInCategory.OST_Casework,
            BuiltInCategory.OST_PlumbingFixtures,
            BuiltInCategory.OST_LightingFixtures,
            BuiltInCategory.OST_SpecialityEquipment,
            BuiltInCategory.OST_MechanicalEquipment,
            BuiltInCategory.OST_Entourage,
            BuiltInCategory.OST_Planting
        };
    }
}
