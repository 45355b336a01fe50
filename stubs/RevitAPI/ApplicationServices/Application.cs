// Stand-in for the Revit API (Autodesk.Revit.ApplicationServices), not Autodesk's code:
// plain objects that hold what the host program sets on them.
using System.IO;
using Autodesk.Revit.DB;

namespace Autodesk.Revit.ApplicationServices
{
    public class Application
    {
        private DefinitionFile _sharedParameterFile;

        public string VersionNumber { get; set; }
        public string SharedParametersFilename { get; set; } = string.Empty;
        public Autodesk.Revit.Creation.Application Create { get; } = new Autodesk.Revit.Creation.Application();

        // The definitions are kept in memory per file; the file must exist, as in Revit.
        public DefinitionFile OpenSharedParameterFile()
        {
            if (string.IsNullOrEmpty(SharedParametersFilename) || !File.Exists(SharedParametersFilename))
            {
                return null;
            }

            if (_sharedParameterFile == null || _sharedParameterFile.Filename != SharedParametersFilename)
            {
                _sharedParameterFile = new DefinitionFile(SharedParametersFilename);
            }

            return _sharedParameterFile;
        }
    }

    public class ControlledApplication
    {
        public string VersionNumber { get; set; }
        public LanguageType Language { get; set; } = LanguageType.English_USA;
    }

    public enum LanguageType
    {
        English_USA = 0,
    }
}
