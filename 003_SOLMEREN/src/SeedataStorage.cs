/*
 * Shows, in a message box, the ABC text for the single selected element. An empty selection or
 * more than one id produces a warning and returns Cancelled, and the document is never modified.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace SOLMEREN
{
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    public class SeedataStorage : IExternalCommand
    {
        //ПРОВЕРКА СОДЕРЖИМОГО ПАРАМЕТРА В ВЫБРАННОМ ЭЛЕМЕНТЕ
        public Autodesk.Revit.UI.Result Execute(
          ExternalCommandData commandData,
          ref string message,
          ElementSet elements)
        {
            Autodesk.Revit.UI.UIApplication uiApp = commandData.Application;
            Autodesk.Revit.UI.UIDocument uiDoc = commandData.Application.ActiveUIDocument;
            Autodesk.Revit.ApplicationServices.Application app = commandData.Application.Application;
            Document document = uiDoc.Document;

            Autodesk.Revit.UI.Selection.Selection oSel = uiApp.ActiveUIDocument.Selection;
            ICollection<ElementId> collection = oSel.GetElementIds();
            if (collection.Count == 0)
            {
                MessageBox.Show("Элемент не выбран");
                return Result.Cancelled;
            }
            else if (collection.Count != 1)
            {
                MessageBox.Show("Необходимо выбрать один элемент");
                return Result.Cancelled;
            }
            else
            {
                string text = string.Empty;
                ABCForDataStorage ABC = new ABCForDataStorage();
                // GetTextABC reads the text from the one selected element; First is used because
                // the count is already known to be one.
                string SeeDataCode = ABC.GetTextABC(document.GetElement(collection.First<ElementId>()));
                // Each "?" starts a new line, so "A?B" displays as "A" and then "?B"; an empty
                // result stays empty and gets the fallback text below.
                text = SeeDataCode.Replace("?", "\n?");
                if (string.IsNullOrEmpty(text)) text = "Отсутствует заполненное сметное свойство АВС";
                MessageBox.Show(text, "АВС");
                return Autodesk.Revit.UI.Result.Succeeded;
            }

        }// end Execute
    }
}
