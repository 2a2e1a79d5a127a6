using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace SOLMEREN
{
    /// <summary>
    /// Назначить виды работ (the ribbon's older layout): the estimating system's work-code report
    /// (WBSConnector) answers the work codes of the first selected element, which all the selected
    /// elements get (WBSForDataStorage).
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    public class AddWBS : IExternalCommand
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            Document doc = commandData.Application.ActiveUIDocument.Document;
            IList<ElementId> ids = commandData.Application.ActiveUIDocument.Selection.GetElementIds().ToList();
            if (ids.Count == 0) return Result.Cancelled;
            if (WBSConnector.ABCForm(doc, new WBSForDataStorage().GetTextWBS(doc.GetElement(ids[0])), out string val) != 0) return Result.Cancelled;
            return WBS.Store(doc, ids, val);
        }
    }

    /// <summary>
    /// Дублировать виды работ: the work codes of the first selected element go to the other
    /// selected elements.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    public class DuplicateWB : IExternalCommand
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            Document doc = commandData.Application.ActiveUIDocument.Document;
            IList<ElementId> ids = commandData.Application.ActiveUIDocument.Selection.GetElementIds().ToList();
            if (ids.Count < 2) return Result.Cancelled;
            return WBS.Store(doc, ids.Skip(1).ToList(), new WBSForDataStorage().GetTextWBS(doc.GetElement(ids[0])));
        }
    }

    /// <summary>
    /// Удалить виды работ: the selected elements lose their work codes.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    public class DeleteWBS : IExternalCommand
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            return WBS.Store(commandData.Application.ActiveUIDocument.Document, commandData.Application.ActiveUIDocument.Selection.GetElementIds().ToList(), string.Empty);
        }
    }

    /// <summary>
    /// Экспорт во внешний файл: the volume of each work code over the elements that carry work
    /// codes (ExportWBS), a line each, to the file the user chooses.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    public class Export : IExternalCommand
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            Document doc = commandData.Application.ActiveUIDocument.Document;
            Dictionary<string, double> volumes = new Dictionary<string, double>();
            foreach (Element el in new FilteredElementCollector(doc).WhereElementIsNotElementType())
                foreach (string part in new WBSForDataStorage().GetTextWBS(el).Split('?').Where(p => p.Length > 0))
                {
                    ExportWBS item = new ExportWBS();
                    item.GetValueParameterWBS(commandData, el, part, out string err, "be5a2704-1510-40b2-a346-8e3ddb9dc2dc");
                    if (!string.IsNullOrEmpty(item.code))
                        volumes[item.code] = (volumes.TryGetValue(item.code, out double v) ? v : 0) + item.volume;
                }
            using (SaveFileDialog dialog = new SaveFileDialog { Title = "Ведомость объемов", Filter = "Текст (*.txt)|*.txt" })
            {
                if (dialog.ShowDialog() != DialogResult.OK) return Result.Cancelled;
                File.WriteAllLines(dialog.FileName, volumes.Select(kv => kv.Key + "\t" + kv.Value));
            }
            return Result.Succeeded;
        }
    }

    internal static class WBS
    {
        public static Result Store(Document doc, IList<ElementId> ids, string codes)
        {
            if (ids.Count == 0) return Result.Cancelled;
            using (Transaction t = new Transaction(doc, "Виды работ"))
            {
                t.Start();
                new WBSForDataStorage().StoreWBSForList(doc, ids, codes);
                t.Commit();
            }
            return Result.Succeeded;
        }
    }
}
