/*
 * Two commands move the estimate structure between the document and an XML file through the
 * StructureCommand base. Export reads the structure with Stored and saves it to the path the user
 * picks. Import loads the picked file, checks that it is an estimate structure and hands its
 * markup to Store.
 */
using System.IO;
using System.Windows.Forms;
using System.Xml;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace SOLMEREN
{
    /// <summary>
    /// Экспорт сметной структуры: the stored structure is written to the XML file the user
    /// chooses.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    public class ExportSmetStructure : StructureCommand, IExternalCommand
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            XmlDocument document = Stored(commandData.Application.ActiveUIDocument.Document);
            // A null from Stored ends the command before any dialog opens, reported as Cancelled.
            if (document == null) return Result.Cancelled;
            using (SaveFileDialog dialog = new SaveFileDialog { Title = "Экспорт сметной структуры", Filter = "Сметная структура (*.xml)|*.xml" })
            {
                // Closing the dialog without OK leaves everything as it was and reports Cancelled,
                // not Failed.
                if (dialog.ShowDialog() != DialogResult.OK) return Result.Cancelled;
                document.Save(dialog.FileName);
            }
            return Result.Succeeded;
        }
    }

    /// <summary>
    /// Импорт сметной структуры: the structure in the XML file the user chooses replaces the
    /// stored one.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    public class ImportSmetStructure : StructureCommand, IExternalCommand
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            string path;
            using (OpenFileDialog dialog = new OpenFileDialog { Title = "Импорт сметной структуры", Filter = "Сметная структура (*.xml)|*.xml" })
            {
                if (dialog.ShowDialog() != DialogResult.OK) return Result.Cancelled;
                path = dialog.FileName;
            }
            XmlDocument document = new XmlDocument();
            try
            {
                document.Load(path);
            }
            catch (XmlException)
            {
                // A malformed file becomes null here, so it gets the same rejection message as
                // well-formed XML of another kind.
                document = null;
            }
            // SelectSingleNode with a bare name looks only at the root's direct children, so a
            // file whose root lacks an EstimateInformation child is refused and nothing is stored.
            if (document?.DocumentElement?.SelectSingleNode("EstimateInformation") == null)
            {
                MessageBox.Show("Файл не является сметной структурой: " + Path.GetFileName(path));
                return Result.Failed;
            }
            // The file's whole markup goes to Store; its path is not kept.
            Store(commandData.Application.ActiveUIDocument.Document, document.OuterXml, "Импорт сметной структуры");
            return Result.Succeeded;
        }
    }
}
