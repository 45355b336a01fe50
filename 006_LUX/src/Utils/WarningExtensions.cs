using System.ComponentModel;
using System.Reflection;

namespace LUX.Utils
{
    /// <summary>
    /// Static extension helpers for WarningCode.
    /// </summary>
    public static class WarningExtensions
    {
        /// <summary>
        /// Returns the <see cref="DescriptionAttribute"/> value for the given <see cref="WarningCode"/>.
        /// Falls back to the enum name when no description is present.
        /// </summary>
        public static string GetDescription(this WarningCode code)
        {
            // A value not defined in the enum has no matching field, so its ToString text, a
            // number, is returned.
            FieldInfo field = code.GetType().GetField(code.ToString());
            if (field == null) return code.ToString();

            DescriptionAttribute[] attrs = (DescriptionAttribute[])field.GetCustomAttributes(
                typeof(DescriptionAttribute), inherit: false);

            // Only the first DescriptionAttribute is used.
            return attrs.Length > 0 ? attrs[0].Description : code.ToString();
        }
    }
}
