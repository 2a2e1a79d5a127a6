/*
 * Four pairs of search window and command, for element id (kind 1), rebar shape id (3), host id
 * (4) and IFC GUID (5). Each window class keeps a static flag, set when a window is built and
 * cleared when it closes. Each command passes FindForm.Open a factory, that flag and an action
 * that closes the other windows. Three of these commands do so by raising their own static event,
 * to which every open FindForm has subscribed its Close.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace SOLMEREN
{
    /// <summary>
    /// The search window of «Код элемента».
    /// </summary>
    public class FindElementForm : FindForm
    {
        /// <summary>
        /// Shared by all windows of this class and true from construction until close; Open refuses
        /// a second window of this kind while it is set.
        /// </summary>
        private static bool create;
        public static bool isCreate { get { return create; } }

        /// <summary>
        /// Kind 1 makes EventFind.ValueOf compare element ids as strings.
        /// </summary>
        public FindElementForm(ExternalCommandData cD, EventFind handler, ExternalEvent exEventFind)
            : base(cD, handler, exEventFind, 1, "Код элемента", "Отображение уникального идентификатора элемента и поиск элементов на текущем виде.")
        {
            create = true;
            // Clearing the flag on FormClosed lets the command open a fresh window after this one
            // is closed.
            FormClosed += (s, e) => create = false;
        }
    }

    /// <summary>
    /// «Поиск» → Код элемента: opens its search window.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    public class FindElementExecute : IExternalCommand
    {
        public delegate void ShowNewForm();
        /// <summary>
        /// Each open FindForm subscribes its Close to this event, so raising it closes the search
        /// windows already open.
        /// </summary>
        public static event ShowNewForm shownewFormEvent;

        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            // The flag is read before anything is built; if this kind is already open nothing
            // happens, otherwise the other windows close and a new one gets its own handler and
            // event.
            FindForm.Open(commandData, (handler, exEvent) => new FindElementForm(commandData, handler, exEvent), FindElementForm.isCreate, () => shownewFormEvent?.Invoke());
            return Result.Succeeded;
        }
    }

    /// <summary>
    /// The search window of «Код формы».
    /// </summary>
    public class FindShapeForm : FindForm
    {
        private static bool create;
        public static bool isCreate { get { return create; } }

        /// <summary>
        /// Kind 3 reads the rebar shape id, which is null for elements other than Rebar and
        /// RebarInSystem, so those never match a search.
        /// </summary>
        public FindShapeForm(ExternalCommandData cD, EventFind handler, ExternalEvent exEventFind)
            : base(cD, handler, exEventFind, 3, "Код формы", "Отображение кода формы арматуры и поиск элементов на текущем виде.")
        {
            create = true;
            FormClosed += (s, e) => create = false;
        }
    }

    /// <summary>
    /// «Поиск» → Код формы: opens its search window.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    public class FindShapeExecute : IExternalCommand
    {
        public delegate void ShowNewForm();
        public static event ShowNewForm shownewFormEvent;

        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            FindForm.Open(commandData, (handler, exEvent) => new FindShapeForm(commandData, handler, exEvent), FindShapeForm.isCreate, () => shownewFormEvent?.Invoke());
            return Result.Succeeded;
        }
    }

    /// <summary>
    /// The search window of «Код родительского элемента».
    /// </summary>
    public class FindHostForm : FindForm
    {
        private static bool create;
        public static bool isCreate { get { return create; } }

        /// <summary>
        /// Kind 4 takes the host id from family instances, openings, rebar, rebar in system and
        /// fabric sheets; any other element yields null.
        /// </summary>
        public FindHostForm(ExternalCommandData cD, EventFind handler, ExternalEvent exEventFind)
            : base(cD, handler, exEventFind, 4, "Код родительского элемента", "Отображение кода родительского элемента (основы) и поиск элементов на текущем виде.")
        {
            create = true;
            FormClosed += (s, e) => create = false;
        }
    }

    /// <summary>
    /// «Поиск» → Код родительского элемента: opens its search window.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    public class FindHostExecute : IExternalCommand
    {
        public delegate void ShowNewForm();
        public static event ShowNewForm shownewFormEvent;

        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            FindForm.Open(commandData, (handler, exEvent) => new FindHostForm(commandData, handler, exEvent), FindHostForm.isCreate, () => shownewFormEvent?.Invoke());
            return Result.Succeeded;
        }
    }

    /// <summary>
    /// The search window of «IFC GUID».
    /// </summary>
    public class FindIFCGuidForm : FindForm
    {
        private static bool create;
        public static bool isCreate { get { return create; } }

        /// <summary>
        /// Kind 5 falls to the default branch of ValueOf, which reads the IFC GUID parameter or
        /// else a parameter named IfcGuid.
        /// </summary>
        public FindIFCGuidForm(ExternalCommandData cD, EventFind handler, ExternalEvent exEventFind)
            : base(cD, handler, exEventFind, 5, "IFC GUID", "Отображение IFC GUID элемента и поиск элементов на текущем виде.")
        {
            create = true;
            FormClosed += (s, e) => create = false;
        }
    }

    /// <summary>
    /// «Поиск» → IFC GUID: opens its search window.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    public class FindIFCGuidExecute : IExternalCommand
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            // With no event of its own, this command leaves other search windows open, yet an IFC
            // window still closes when one of the other four search commands opens a window.
            FindForm.Open(commandData, (handler, exEvent) => new FindIFCGuidForm(commandData, handler, exEvent), FindIFCGuidForm.isCreate, () => { });
            return Result.Succeeded;
        }
    }

}
