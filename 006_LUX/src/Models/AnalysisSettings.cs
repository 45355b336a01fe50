namespace LUX.Models;

/// <summary>
/// Holds analysis settings that can be customized by the user.
/// Used to configure reflectances and glazing properties across all analysis methods.
/// </summary>
public class AnalysisSettings
{
    // Daylight Standards
    public const string StandardSE = "SE";
    /// <summary>
    /// DaylightStandard is set to whatever string the settings page sends, so it is not limited to
    /// these three values.
    /// </summary>
    public const string StandardNo = "NO";
    public const string StandardDkEu = "DK_EU";

    // Reflectances (0.0 - 1.0)
    public double CeilingReflectance { get; set; } = 0.80;
    public double WallReflectance { get; set; } = 0.70;
    public double FloorReflectance { get; set; } = 0.30;
    public double FrameReflectance { get; set; } = 0.50;
    public double FacadeReflectance { get; set; } = 0.30;
    public double BalconyReflectance { get; set; } = 0.70;
    public double ContextReflectance { get; set; } = 0.30;
    public double TerrainReflectance { get; set; } = 0.20;

    // Vertical Glazing
    public double GlassTransmittance { get; set; } = 0.67;
    public string DaylightStandard { get; set; } = StandardSE;

    // Automation Settings
    public bool EnableAVF { get; set; }
    public bool SaveToParameter { get; set; }
    public bool ExtendedClusterDetection { get; set; }
    public bool IncludeGenericModels { get; set; }

    /// <summary>
    /// A shallow copy is enough here because every field is a double, a bool or an immutable
    /// string.
    /// </summary>
    public AnalysisSettings Clone() => (AnalysisSettings)MemberwiseClone();
    /// <summary>
    /// The page works in percent and the model stores fractions. For example, 67 becomes 0.67 and
    /// 0.67 becomes 67.
    /// </summary>
    public static double FromPercent(double percent) => percent / 100.0;
    public static double ToPercent(double factor) => factor * 100.0;

    /// <summary>
    /// Returns a compact string representation of the current settings for logging purposes.
    /// </summary>
    public override string ToString()
    {
        // P0 multiplies by 100 and rounds to whole percent using the current culture. For example,
        // 0.67 prints as 67%, with spacing that depends on the culture.
        return $"Standard: {DaylightStandard} | " +
               $"Glass: {GlassTransmittance:P0} | " +
               $"Reflectances[W: {WallReflectance:P0}, F: {FloorReflectance:P0}, C: {CeilingReflectance:P0}, " +
               $"Fcd: {FacadeReflectance:P0}, Frm: {FrameReflectance:P0}, Bal: {BalconyReflectance:P0}, " +
               $"Ctx: {ContextReflectance:P0}, Ter: {TerrainReflectance:P0}]";
    }
}
