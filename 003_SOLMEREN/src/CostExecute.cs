/*
 * Two commands on the estimate cost parameter, found by SetABCMain.guidCost. The import reads the
 * whole file into an id-to-cost map before touching the model. In one transaction it then binds
 * the parameter where it is missing and sets each value, and finally selects the elements it set.
 * The clear command gathers the nonzero cost parameters of the selection, or of every non-type
 * element, and sets them to 0 in one transaction.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace SOLMEREN
{
    /// <summary>
    /// Импорт сметной стоимости элементов: the file the user chooses gives, a line each, an
    /// element id and its estimate cost separated by a tab or ';' (decimal point or comma); each
    /// element gets that cost in its cost parameter, bound where it lacks one.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    public class CostExecute : IExternalCommand
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            Document doc = commandData.Application.ActiveUIDocument.Document;
            string path;
            using (OpenFileDialog dialog = new OpenFileDialog { Title = "Импорт сметной стоимости", Filter = "Сметная стоимость (*.txt;*.csv)|*.txt;*.csv" })
            {
                if (dialog.ShowDialog() != DialogResult.OK) return Result.Cancelled;
                path = dialog.FileName;
            }
            Dictionary<long, double> costs = new Dictionary<long, double>();
            // Blank lines are skipped. Any other line that is not exactly two fields, an integer
            // id and a number, aborts the import before any change. "123;4,5" gives id 123 and
            // cost 4.5, because the comma becomes a point parsed with the invariant culture.
            foreach (string line in File.ReadAllLines(path).Where(l => !string.IsNullOrWhiteSpace(l)))
            {
                string[] parts = line.Split('\t', ';');
                if (parts.Length != 2 || !long.TryParse(parts[0].Trim(), out long id)
                    || !double.TryParse(parts[1].Trim().Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out double cost))
                {
                    MessageBox.Show("Файл не является файлом сметной стоимости: " + Path.GetFileName(path));
                    return Result.Failed;
                }
                // A repeated id keeps its last cost, so costs.Count counts distinct ids.
                costs[id] = cost;
            }
            SetABCMain setABC = new SetABCMain();
            List<ElementId> set = new List<ElementId>();
            using (Transaction t = new Transaction(doc, "Импорт сметной стоимости"))
            {
                t.Start();
                foreach (KeyValuePair<long, double> cost in costs)
                {
                    Element el = doc.GetElement(new ElementId(cost.Key));
                    // Ids with no element, and elements without a category, are skipped and not
                    // counted.
                    if (el == null || el.Category == null) continue;
                    // An element lacking the parameter has it bound first, within this
                    // transaction, and is then read again.
                    if (el.get_Parameter(SetABCMain.guidCost) == null)
                        setABC.InsertParametrABCforTrans(setABC.InsertPropertyCost(el, commandData, out InstanceBinding binding), binding, doc);
                    Parameter parameter = el.get_Parameter(SetABCMain.guidCost);
                    // Only elements whose Set call returns true are counted and later selected.
                    if (parameter != null && parameter.Set(cost.Value)) set.Add(el.Id);
                }
                t.Commit();
            }
            MessageBox.Show("Сметная стоимость установлена у " + set.Count + " элементов из " + costs.Count);
            commandData.Application.ActiveUIDocument.Selection.SetElementIds(set);
            return Result.Succeeded;
        }
    }

    /// <summary>
    /// Очистка сметной стоимости: the selected elements' estimate cost, or with none selected
    /// (after a question) every element's, is set to 0.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    public class CostClearExecute : IExternalCommand
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            UIDocument uiDoc = commandData.Application.ActiveUIDocument;
            Document doc = uiDoc.Document;
            IEnumerable<Element> scope = uiDoc.Selection.GetElementIds().Select(id => doc.GetElement(id));
            if (!scope.Any())
            {
                TaskDialog dialog = new TaskDialog("АВС");
                dialog.MainContent = "Очистить сметную стоимость у всех элементов проекта?";
                dialog.CommonButtons = TaskDialogCommonButtons.Yes | TaskDialogCommonButtons.Cancel;
                if (dialog.Show() != TaskDialogResult.Yes) return Result.Cancelled;
                // With nothing selected and the question confirmed, every non-type element in the
                // project is in scope.
                scope = new FilteredElementCollector(doc).WhereElementIsNotElementType().ToElements();
            }
            // Only existing parameters holding a nonzero value are gathered, so the reported count
            // is of elements actually changed; the list is built before the transaction starts.
            List<Parameter> costs = scope.Select(e => e.get_Parameter(SetABCMain.guidCost)).Where(p => p != null && p.AsDouble() != 0).ToList();
            using (Transaction t = new Transaction(doc, "Очистка сметной стоимости"))
            {
                t.Start();
                foreach (Parameter cost in costs) cost.Set(0.0);
                t.Commit();
            }
            MessageBox.Show("Сметная стоимость очищена у " + costs.Count + " элементов");
            return Result.Succeeded;
        }
    }
}
