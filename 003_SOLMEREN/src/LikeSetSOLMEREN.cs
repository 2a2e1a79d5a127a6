using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace SOLMEREN
{
    /// <summary>
    /// Marks the selected elements as assigned: they get the placeholder property "@@@", which the
    /// other jobs read as no value.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    public class LikeSetSOLMEREN : IExternalCommand
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            UIDocument uiDoc = commandData.Application.ActiveUIDocument;
            Document doc = uiDoc.Document;
            List<Element> selected = uiDoc.Selection.GetElementIds().Select(id => doc.GetElement(id)).ToList();
            if (selected.Count == 0)
            {
                MessageBox.Show("Необходимо выбрать элементы");
                return Result.Cancelled;
            }
            SetForCopy(commandData, selected);
            return Result.Succeeded;
        }

        /// <summary>
        /// Writes "@@@" as the assign job writes a property (binding the parameter where it is
        /// missing), in one transaction.
        /// </summary>
        public void SetForCopy(ExternalCommandData commandData, List<Element> elements)
        {
            Document doc = commandData.Application.ActiveUIDocument.Document;
            SetABCMain setABC = new SetABCMain();
            using (Transaction t = new Transaction(doc, "Отметить как назначенные"))
            {
                t.Start();
                foreach (Element el in elements)
                    setABC.setABCWithBinding(commandData, el, "@@@", "@@@");
                t.Commit();
            }
        }
    }
}
