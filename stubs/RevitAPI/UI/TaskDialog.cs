// Stand-in for the Revit API (Autodesk.Revit.UI.TaskDialog), not Autodesk's code:
// Revit shows a modal dialog; this stand-in writes the dialog to the console and answers with its default result.
using System;

namespace Autodesk.Revit.UI
{
    public class TaskDialog
    {
        public TaskDialog(string title)
        {
            Title = title;
        }

        public string Title { get; }
        public string MainInstruction { get; set; }
        public string MainContent { get; set; }
        public TaskDialogCommonButtons CommonButtons { get; set; } = TaskDialogCommonButtons.None;
        public TaskDialogResult DefaultButton { get; set; } = TaskDialogResult.None;

        public static TaskDialogResult Show(string title, string mainInstruction)
        {
            Console.WriteLine($"[{title}] {mainInstruction}");
            return TaskDialogResult.Close;
        }

        public TaskDialogResult Show()
        {
            Console.WriteLine($"[{Title}] {MainInstruction}");
            if (!string.IsNullOrEmpty(MainContent))
            {
                Console.WriteLine(MainContent);
            }

            return DefaultButton;
        }
    }

    [Flags]
    public enum TaskDialogCommonButtons
    {
        None = 0,
        Yes = 2,
        No = 4,
    }

    public enum TaskDialogResult
    {
        None = 0,
        Yes = 6,
        No = 7,
        Close = 8,
    }
}
