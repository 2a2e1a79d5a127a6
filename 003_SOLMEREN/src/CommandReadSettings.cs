using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace SOLMEREN
{
    /// <summary>
    /// Показать структуру: the structure tree shows the stored structure (a new one when none is
    /// stored), and what the user changes there is kept.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    public class CommandReadSettings : StructureCommand, IExternalCommand
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            Document doc = commandData.Application.ActiveUIDocument.Document;
            string structure = Tree(string.Empty, new SettingsDataStorage(doc).Read());
            if (structure == null) return Result.Cancelled;
            Store(doc, structure, "Сметная структура");
            return Result.Succeeded;
        }
    }
}
