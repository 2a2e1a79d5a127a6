using System.Windows.Forms;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using DormeVio;

namespace SOLMEREN
{
    /// <summary>
    /// Изменить путь к сметной системе: the folder the user chooses is kept in [Paths] of
    /// configABC_Project.ini beside the add-in, as the other host's plug-in keeps it; the assign
    /// job hands it to the connector.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    public class Settings : IExternalCommand
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            new PathToDllConnector().SetPathSolmerenInI();
            return Result.Succeeded;
        }
    }

    /// <summary>
    /// Изменить путь к файлу с пользовательскими параметрами: the file the user chooses is kept in
    /// the document (UserParamsStorage), where the export reads it.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    public class UserParams : IExternalCommand
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            Document doc = commandData.Application.ActiveUIDocument.Document;
            using (OpenFileDialog dialog = new OpenFileDialog { Title = "Файл пользовательских параметров", Filter = "Текст (*.txt)|*.txt|Все файлы (*.*)|*.*" })
            {
                if (dialog.ShowDialog() != DialogResult.OK) return Result.Cancelled;
                using (Transaction t = new Transaction(doc, "Файл пользовательских параметров"))
                {
                    t.Start();
                    new UserParamsStorage(doc).Write(dialog.FileName);
                    t.Commit();
                }
            }
            return Result.Succeeded;
        }
    }
}
