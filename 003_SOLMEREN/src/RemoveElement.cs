/*
 * Takes the selected elements out of the estimate structure kept as XML in the document. The
 * structure is loaded, the selected ids are unlinked from it, and the whole XML text is stored
 * back with the name "Удалить элемент".
 */
using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace SOLMEREN
{
    /// <summary>
    /// Удалить элемент: the selected elements leave the structure.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    public class RemoveElement : StructureCommand, IExternalCommand
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            Document doc = commandData.Application.ActiveUIDocument.Document;
            XmlDocument document = Stored(doc);
            // Without a stored structure there is nothing to remove from, so the command stops
            // before it looks at the selection.
            if (document == null) return Result.Cancelled;
            List<ElementId> ids = Selected(commandData);
            if (ids.Count == 0)
            {
                MessageBox.Show("Необходимо выбрать элементы");
                return Result.Cancelled;
            }
            int count = Unlink(document, ids);
            Store(doc, document.OuterXml, "Удалить элемент");
            MessageBox.Show("Из сметной структуры удалено " + count + " элементов");
            return Result.Succeeded;
        }
    }
}
