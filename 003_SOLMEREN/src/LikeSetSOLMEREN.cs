using System;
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
            Guid guidABC = Guid.Parse("be5a7083-1510-40b2-a346-8e3ddb9dc1dc");
            using (Transaction t = new Transaction(doc, "Отметить как назначенные"))
            {
                t.Start();
                foreach (Element el in elements)
                {
                    Wall wall = el as Wall;
                    if (el.get_Parameter(guidABC) == null && (wall == null || !wall.IsStackedWall))
                    {
                        Definition definition = setABC.InsertPropertyABC(el, commandData, out InstanceBinding binding);
                        setABC.InsertParametrABCforTrans(definition, binding, doc);
                    }
                    setABC.setABCWithoutTransaction(el, "@@@", "@@@");
                }
                t.Commit();
            }
        }
    }
}
