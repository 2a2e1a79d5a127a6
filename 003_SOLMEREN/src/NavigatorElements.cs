using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace SOLMEREN
{
    /// <summary>
    /// Cтруктура проекта: opens the project navigator, a window beside the program, with the
    /// external events its actions run through. While it is open it follows the other commands'
    /// changes (duplicated, removed, costs) and the selection.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    public class NavigatorElements : IExternalCommand
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            if (NavigatorForm.formCreate) return Result.Succeeded;
            ExternalEventMy handler = new ExternalEventMy();
            ExternalEventCollect handlerCollect = new ExternalEventCollect();
            EventABC handlerABC = new EventABC();
            NavigatorForm form = new NavigatorForm(commandData, ExternalEvent.Create(handler), handler, handlerCollect,
                ExternalEvent.Create(handlerCollect), ExternalEvent.Create(handlerABC), handlerABC);
            handler.form = form;
            handlerCollect.form = form;
            CopyProperty.onCount += form.InsertFromCopy;
            CopyProperty.onCountCost += form.InsertCost;
            CleaningProperty.SetToStructure += form.InsertEmpty;
            CleaningProperty.onCountCost += form.InsertCost;
            Revit_SOLMEREN.onCountSelect += form.Revit_ABC_SetToStructure;
            form.FormClosed += (s, e) =>
            {
                CopyProperty.onCount -= form.InsertFromCopy;
                CopyProperty.onCountCost -= form.InsertCost;
                CleaningProperty.SetToStructure -= form.InsertEmpty;
                CleaningProperty.onCountCost -= form.InsertCost;
                Revit_SOLMEREN.onCountSelect -= form.Revit_ABC_SetToStructure;
            };
            WindowHandle.ShowOwned(form);
            return Result.Succeeded;
        }
    }
}
