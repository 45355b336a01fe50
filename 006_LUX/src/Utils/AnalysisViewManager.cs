using System.Linq;
using Autodesk.Revit.DB;

namespace LUX.Utils;

/// <summary>
/// Creates and reconfigures the dedicated 3D view used for daylight analysis
/// ("LUX_3D-VIEW"): hidden categories, detail level, temporary view mode
/// cleanup.
/// </summary>
public static class AnalysisViewManager
{
    /// <summary>
    /// Gets the analysis 3D view, creating it on first use. On an existing
    /// view it resets any temporary hide/isolate state and re-applies the
    /// category hiding rules from <see cref="Constants.HiddenCategoriesForAnalysis"/>.
    /// Returns null if view creation failed.
    /// </summary>
    public static View3D? GetOrCreateAnalysisView(Document doc)
    {
        // Callers must have an open transaction, since view creation and the settings below modify
        // the document.
        if (doc == null) throw new System.ArgumentNullException(nameof(doc));

        // Lookup is by this exact name, so a view renamed with the fallback suffix is never found
        // again and later calls create another view.
        string viewName = "LUX_3D-VIEW";
        View3D? existingView = FindExistingView(doc, viewName);

        if (existingView == null)
        {
            existingView = CreateIsometricView(doc, viewName);
            if (existingView == null) return null;
        }

        SanitizeView(existingView);
        return existingView;
    }

    private static View3D? FindExistingView(Document doc, string viewName)
    {
        var view = new FilteredElementCollector(doc)
            .OfClass(typeof(View3D))
            .Cast<View3D?>()
            .FirstOrDefault(v => v!.Name.Equals(viewName) && !v.IsTemplate);

        if (view != null)
            SimpleLogger.Debug("[AnalysisViewManager] Found existing 3D view: " + viewName);

        return view;
    }

    private static View3D? CreateIsometricView(Document doc, string viewName)
    {
        SimpleLogger.Info("[AnalysisViewManager] Creating new 3D view: " + viewName);

        var vft = new FilteredElementCollector(doc)
            .OfClass(typeof(ViewFamilyType))
            .Cast<ViewFamilyType?>()
            .FirstOrDefault(x => x!.ViewFamily == ViewFamily.ThreeDimensional);

        if (vft == null)
        {
            SimpleLogger.Error("[AnalysisViewManager] No 3D ViewFamilyType found in document.");
            return null;
        }

        View3D view = View3D.CreateIsometric(doc, vft.Id);

        try
        {
            view.Name = viewName;
        }
        catch (System.Exception ex)
        {
            // Ticks make the fallback name differ on each call.
            string fallbackName = viewName + "_" + System.DateTime.Now.Ticks;
            SimpleLogger.Warn(WarningCode.W4001_ViewNameConflict,
                $"Could not set view name '{viewName}': {ex.Message}. Using fallback: {fallbackName}");
            view.Name = fallbackName;
        }

        return view;
    }

    private static void SanitizeView(View3D view)
    {
        // Temporary hide/isolate would keep elements out of the view regardless of the category
        // settings applied below.
        if (view.IsTemporaryHideIsolateActive())
        {
            view.DisableTemporaryViewMode(TemporaryViewMode.TemporaryHideIsolate);
        }

        // A section box would crop geometry out of the analysis view.
        if (view.IsSectionBoxActive)
        {
            view.IsSectionBoxActive = false;
        }

        // Use coarse detail level.
        view.DetailLevel = ViewDetailLevel.Coarse;

        // Walls and floors always stay visible.
        SetCategoryHidden(view, BuiltInCategory.OST_Walls, false);
        SetCategoryHidden(view, BuiltInCategory.OST_Floors, false);

        // Runs after walls and floors are forced visible, so if either is in this list, it ends up
        // hidden.
        foreach (BuiltInCategory cat in Constants.HiddenCategoriesForAnalysis)
        {
            SetCategoryHidden(view, cat, true);
        }

        HideAllAnnotationCategories(view);
    }

    private static void SetCategoryHidden(View view, BuiltInCategory category, bool hidden)
    {
        var cat = view.Document.Settings.Categories.get_Item(category);
        // Categories missing from the document or not hideable in this view are skipped without
        // error.
        if (cat != null && view.CanCategoryBeHidden(cat.Id))
        {
            // Writes only when the state differs.
            if (view.GetCategoryHidden(cat.Id) != hidden)
            {
                view.SetCategoryHidden(cat.Id, hidden);
            }
        }
    }

    private static void HideAllAnnotationCategories(View view)
    {
        foreach (Category cat in view.Document.Settings.Categories)
        {
            if (cat.CategoryType != CategoryType.Annotation)
            {
                continue;
            }

            if (!view.CanCategoryBeHidden(cat.Id))
            {
                continue;
            }

            if (!view.GetCategoryHidden(cat.Id))
            {
                view.SetCategoryHidden(cat.Id, true);
            }
        }
    }
}
