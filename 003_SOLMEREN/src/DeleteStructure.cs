/*
 * Removes every element link from the stored estimate structure through
 * EstimateStructure.ClearStructure and writes the result back, after checking that a structure
 * exists and asking for confirmation.
 */
using System.Windows.Forms;
using System.Xml;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using DormeVio;

namespace SOLMEREN
{
    /// <summary>
    /// Очистить структуру: after a confirmation every element leaves the structure; its sections
    /// stay.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    public class DeleteStructure : StructureCommand, IExternalCommand
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            Document doc = commandData.Application.ActiveUIDocument.Document;
            // Stored shows its own message when nothing is stored, so the command only cancels.
            XmlDocument document = Stored(doc);
            if (document == null) return Result.Cancelled;
            if (MessageBox.Show("Удалить все элементы из сметной структуры?", "АВС", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) != DialogResult.Yes)
                return Result.Cancelled;
            EstimateStructure.ClearStructure(document, out XmlDocument output);
            // The cleared XML replaces the stored one inside a transaction named after the
            // command.
            Store(doc, output.OuterXml, "Очистить структуру");
            return Result.Succeeded;
        }
    }
}
