// Stand-in for the AutoCAD .NET API (Autodesk.AutoCAD.Runtime), not Autodesk's code:
// the attribute that names a command, read by the host that runs it.
using System;

namespace Autodesk.AutoCAD.Runtime
{
    [Flags]
    public enum CommandFlags
    {
        Session = 0x200000,
    }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class CommandMethodAttribute : Attribute
    {
        public CommandMethodAttribute(string globalName, CommandFlags flags)
        {
            GlobalName = globalName;
        }

        public string GlobalName { get; }
    }
}
