/*
 * Makes everything in the active view visible again. It deactivates all temporary view modes,
 * which ends a temporary isolation such as the one IzolABC makes, and then unhides every id from
 * Class1.GET_ALL_ELEMENTsID_ViewPlan. Both steps share one transaction; any exception rolls it
 * back and the command returns Cancelled.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.Exceptions;
using Autodesk.Revit.UI;
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace SOLMEREN
{
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    public class ViewAllElements : IExternalCommand
    {
        //Показ всех элементов текущего вида
        public Autodesk.Revit.UI.Result Execute(ExternalCommandData commandData,
            ref string message, ElementSet elements)
        {
            try
            {
                //Получаем все элементы текущего вида
                Autodesk.Revit.UI.UIApplication uiApp = commandData.Application;
                Autodesk.Revit.UI.UIDocument uiDoc = commandData.Application.ActiveUIDocument;
                Autodesk.Revit.ApplicationServices.Application app = commandData.Application.Application;
                Document document = uiDoc.Document;
                List<ElementId> ElementsViewPlan = new List<ElementId>();
                List<ElementId> ElementsChanged = new List<ElementId>();

                Autodesk.Revit.DB.View vs = document.ActiveView;
                ElementId viewId = vs.Id;
                ElementsViewPlan = Class1.GET_ALL_ELEMENTsID_ViewPlan(document);

                Transaction trans = new Transaction(document, "Отображение скрытых элеметов");
                trans.Start();
                try
                {
                    // Temporary modes are cleared separately because UnhideElements acts on
                    // permanent hiding and leaves a temporary isolation in place.
                    TemporaryViewModes unhide = vs.TemporaryViewModes;
                    unhide.DeactivateAllModes();
                    vs.UnhideElements(ElementsViewPlan);
                }
                catch (Exception)
                {
                    // Rollback also drops the mode change, leaving the view as it was before the
                    // command.
                    trans.RollBack();
                    return Result.Cancelled;
                }

                TransactionStatus status = trans.Commit();
                return Result.Succeeded;
            }
            catch (Autodesk.Revit.Exceptions.OperationCanceledException)
            {
                return Result.Cancelled;
            }
        }
    }
}
