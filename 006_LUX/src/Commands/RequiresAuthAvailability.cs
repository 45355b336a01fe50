using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using LUX.Core.Auth;

namespace LUX.Commands
{
    /// <summary>
    /// Enables a ribbon button only while the user is signed in. Revit asks again whenever
    /// the ribbon is refreshed (AuthService.StateChanged → RibbonRefresh.Invalidate).
    /// </summary>
    public class RequiresAuthAvailability : IExternalCommandAvailability
    {
        private readonly AuthService _auth;

        public RequiresAuthAvailability()
        {
            _auth = AuthService.Instance;
        }

        public bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories)
        {
            return _auth.IsSignedIn;
        }
    }
}
