// Stand-in of the CAD program's API (not the real program): the application, the UI shell, the
// selection with the host's scripted picks, task dialogs with scripted answers, events and
// external events. The host drives them through the members marked "host".
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Events;
using Autodesk.Revit.UI.Selection;

namespace Autodesk.Revit.ApplicationServices
{
    public class ControlledApplication
    {
        /// <summary>
        /// This is settable in this stub, while in Revit the version properties are read-only and
        /// come from the running program.
        /// </summary>
        public string VersionName { get; set; } = "2025";
        public string VersionBuild { get; set; } = "25.0.0.0";
    }

    public class Application : ControlledApplication
    {
        public Creation.Application Create { get; } = new Creation.Application();
        public string SharedParametersFilename { get; set; } = "";

        /// <summary>The shared-parameter file named by SharedParametersFilename (kept in memory); null when it names no file.</summary>
        public DefinitionFile OpenSharedParameterFile()
        {
            // The file's contents are never read here: a file that exists maps to an in-memory
            // DefinitionFile kept per path, whereas Revit parses the shared-parameter file and
            // writes new definitions into it.
            if (string.IsNullOrEmpty(SharedParametersFilename) || !System.IO.File.Exists(SharedParametersFilename)) return null;
            if (!DefinitionFile.Files.TryGetValue(SharedParametersFilename, out var f)) DefinitionFile.Files[SharedParametersFilename] = f = new DefinitionFile();
            return f;
        }
    }
}

namespace Autodesk.Revit.Creation
{
    public class Application
    {
        public Options NewGeometryOptions() => new Options();
        public InstanceBinding NewInstanceBinding(CategorySet categories) => new InstanceBinding(categories);
        public CategorySet NewCategorySet() => new CategorySet();
    }
}

namespace Autodesk.Revit.UI
{
    public enum Result { Failed = -1, Succeeded = 0, Cancelled = 1 }

    public interface IExternalCommand
    {
        Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements);
    }

    public interface IExternalApplication
    {
        Result OnStartup(UIControlledApplication application);
        Result OnShutdown(UIControlledApplication application);
    }

    public interface IExternalEventHandler
    {
        void Execute(UIApplication app);
        string GetName();
    }

    public enum ExternalEventRequest { Accepted, Pending, Denied, TimedOut }

    /// <summary>A request the host runs when it next idles (host: UIApplication.DoIdle).</summary>
    public class ExternalEvent : IDisposable
    {
        internal static readonly List<ExternalEvent> Raised = new List<ExternalEvent>();
        private readonly IExternalEventHandler _handler;
        private ExternalEvent(IExternalEventHandler h) { _handler = h; }
        public static ExternalEvent Create(IExternalEventHandler h) => new ExternalEvent(h);
        private bool IsPending => Raised.Contains(this);
        public ExternalEventRequest Raise()
        {
            if (IsPending) return ExternalEventRequest.Pending;
            Raised.Add(this);
            return ExternalEventRequest.Accepted;
        }
        internal void Run(UIApplication app) => _handler.Execute(app);
        public void Dispose() { Raised.Remove(this); }
    }

    public class ExternalCommandData
    {
        public ExternalCommandData(UIApplication app) { Application = app; }
        public UIApplication Application { get; }
    }

    public class UIApplication
    {
        public UIApplication(ApplicationServices.Application app) { Application = app; }
        public ApplicationServices.Application Application { get; }
        public UIDocument ActiveUIDocument { get; set; }
        public event EventHandler<IdlingEventArgs> Idling;

        /// <summary>host: what the program does when it idles: the Idling handlers, then the raised external events.</summary>
        public void DoIdle(UIControlledApplication controlled = null)
        {
            Idling?.Invoke(this, new IdlingEventArgs());
            controlled?.RaiseIdling(this);
            var raised = ExternalEvent.Raised.ToList();
            ExternalEvent.Raised.Clear();
            foreach (var e in raised) e.Run(this);
        }
    }

    public class UIDocument
    {
        public UIDocument(Document doc) { Document = doc; Selection = new Selection.Selection(doc); }
        public Document Document { get; }
        public Selection.Selection Selection { get; }
    }

    public class UIControlledApplication
    {
        public UIControlledApplication(ApplicationServices.ControlledApplication app) { ControlledApplication = app; }
        public ApplicationServices.ControlledApplication ControlledApplication { get; }
        /// <summary>
        /// Nothing in this stub raises DialogBoxShowing, whereas Revit raises it before it shows
        /// one of its own dialogs.
        /// </summary>
        public event EventHandler<DialogBoxShowingEventArgs> DialogBoxShowing;
        public event EventHandler<IdlingEventArgs> Idling;
        public event EventHandler<SelectionChangedEventArgs> SelectionChanged;
        internal void RaiseIdling(UIApplication sender) => Idling?.Invoke(sender, new IdlingEventArgs());
        /// <summary>host: tells the add-in that the selection changed.</summary>
        public void RaiseSelectionChanged(UIApplication sender, ICollection<ElementId> ids) => SelectionChanged?.Invoke(sender, new SelectionChangedEventArgs(ids));
    }

    public enum ContextualHelpType { None, Url, ChmFile, ContextId }

    public class ContextualHelp
    {
        /// <summary>
        /// The help type and path are dropped in this stub, whereas Revit keeps them as the help
        /// shown for the item.
        /// </summary>
        public ContextualHelp(ContextualHelpType t, string path) { }
    }

    [Flags]
    public enum TaskDialogCommonButtons { None = 0, Ok = 1, Yes = 2, No = 4, Cancel = 8, Retry = 16, Close = 32 }

    public enum TaskDialogResult { None = 0, Ok = 1, Cancel = 2, Retry = 4, Yes = 6, No = 7, Close = 8 }

    /// <summary>
    /// A task dialog. host: Answers holds the answers to give, in order ("Yes", "No", "Cancel", "Ok";
    /// a trailing "+" ticks the verification box); with none left the dialog is closed (Cancel when
    /// it may be cancelled, else its first button). Shown records every dialog's text.
    /// </summary>
    public class TaskDialog : IDisposable
    {
        public static readonly Queue<string> Answers = new Queue<string>();
        public static readonly List<string> Shown = new List<string>();
        private bool _verified;

        public TaskDialog(string title) { Title = title; }
        public string Title { get; set; }
        public bool TitleAutoPrefix { get; set; } = true;
        public bool AllowCancellation { get; set; } = true;
        public string MainInstruction { get; set; }
        public string MainContent { get; set; }
        public string VerificationText { get; set; }
        public TaskDialogCommonButtons CommonButtons { get; set; } = TaskDialogCommonButtons.Close;
        public bool WasVerificationChecked() => _verified;

        public static TaskDialogResult Show(string title, string mainInstruction)
            => new TaskDialog(title) { MainInstruction = mainInstruction }.Show();

        public TaskDialogResult Show()
        {
            Shown.Add(string.Join(" | ", new[] { Title, MainInstruction, MainContent, VerificationText }.Where(s => !string.IsNullOrEmpty(s))));
            // A dialog that has only the default Close button takes no answer from Answers and
            // returns Close at once, whereas Revit waits for the user to close it.
            if (CommonButtons == TaskDialogCommonButtons.Close) return TaskDialogResult.Close;
            if (Answers.Count > 0)
            {
                string a = Answers.Dequeue();
                _verified = a.EndsWith("+");
                return (TaskDialogResult)Enum.Parse(typeof(TaskDialogResult), a.TrimEnd('+'), true);
            }
            if (AllowCancellation || CommonButtons.HasFlag(TaskDialogCommonButtons.Cancel)) return TaskDialogResult.Cancel;
            return (TaskDialogResult)Enum.Parse(typeof(TaskDialogResult), Enum.GetValues(typeof(TaskDialogCommonButtons))
                .Cast<TaskDialogCommonButtons>().First(b => b != 0 && CommonButtons.HasFlag(b)).ToString());
        }

        public void Dispose() { }
    }
}

namespace Autodesk.Revit.UI.Selection
{
    public enum ObjectType { Nothing, Element, PointOnElement, Edge, Face }

    /// <summary>The selection. host: Picks holds the ids the user picks, in order; with none left a pick is cancelled (Esc).</summary>
    public class Selection
    {
        public readonly Queue<ElementId> Picks = new Queue<ElementId>();
        private readonly Document _doc;
        private List<ElementId> _ids = new List<ElementId>();
        internal Selection(Document doc) { _doc = doc; }
        public ICollection<ElementId> GetElementIds() => _ids.ToList();
        public void SetElementIds(ICollection<ElementId> ids) { _ids = ids.ToList(); }

        /// <summary>
        /// The object type and prompt are ignored in this stub, whereas Revit shows the prompt and
        /// lets only that kind of object be picked.
        /// </summary>
        public Reference PickObject(ObjectType t, string prompt)
        {
            if (Picks.Count == 0) throw new Exceptions.OperationCanceledException("The user aborted the pick operation.");
            return new Reference(Picks.Dequeue());
        }
    }
}

namespace Autodesk.Revit.UI.Events
{
    public class IdlingEventArgs : EventArgs { }

    public class SelectionChangedEventArgs : EventArgs
    {
        private readonly ICollection<ElementId> _ids;
        public SelectionChangedEventArgs(ICollection<ElementId> ids) { _ids = ids; }
        public ICollection<ElementId> GetSelectedElements() => _ids.ToList();
    }

    public class DialogBoxShowingEventArgs : EventArgs
    {
        public int Result { get; private set; }
        public bool OverrideResult(int resultCode) { Result = resultCode; return true; }
    }
}
