using System;
using System.Reflection;
using System.Windows.Threading;
using LUX.Utils;

namespace LUX.UI;

public static class RibbonRefresh
{
    /// <summary>
    /// Forces the ribbon to redraw by flipping IsEnabled. Any missing type or property returns
    /// quietly, and exceptions are only logged at debug level.
    /// </summary>
    public static void Invalidate()
    {
        try
        {
            // Locate the ComponentManager via reflection so we don't need a
            // compile-time reference to AdWindows.dll.
            var cmType = Assembly.Load("AdWindows")
                             .GetType("Autodesk.Windows.ComponentManager");
            if (cmType == null) return;

            var ribbon = cmType
                .GetProperty("Ribbon", BindingFlags.Public | BindingFlags.Static)
                ?.GetValue(null);
            if (ribbon == null) return;

            var prop = ribbon.GetType().GetProperty("IsEnabled");
            if (prop == null) return;

            // Toggle twice to guarantee the PropertyChanged fires regardless of current state.
            var current = (bool)(prop.GetValue(ribbon) ?? true);
            prop.SetValue(ribbon, !current);
            prop.SetValue(ribbon, current);
        }
        catch (Exception ex)
        {
            SimpleLogger.Debug($"[RibbonRefresh] Could not force invalidate: {ex.Message}");
        }
    }
}
