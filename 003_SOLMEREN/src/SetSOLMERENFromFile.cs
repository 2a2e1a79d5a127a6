/*
 * Reads a JSON list of type records that the user chooses and writes each record's estimate
 * property to every placed element whose category name and Show_Name_Family_Full text match it.
 * The file is parsed and checked before any change. All writes then run in one transaction, and
 * the command reports how many elements were written.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Newtonsoft.Json;

namespace SOLMEREN
{
    /// <summary>
    /// Импорт сметных свойств: every element of a type listed in the file the user chooses (as
    /// WriteTypesFile writes it) gets that type's estimate property, as the assign job writes it.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    public class SetSOLMERENFromFile : IExternalCommand
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            Document doc = commandData.Application.ActiveUIDocument.Document;
            string path;
            using (OpenFileDialog dialog = new OpenFileDialog { Title = "Импорт сметных свойств", Filter = "Сметные свойства (*.json)|*.json" })
            {
                if (dialog.ShowDialog() != DialogResult.OK) return Result.Cancelled;
                path = dialog.FileName;
            }
            List<TypeProperty> types = null;
            try
            {
                // Malformed JSON leaves types null, so it falls into the rejection below instead
                // of ending the command with an exception.
                types = JsonConvert.DeserializeObject<List<TypeProperty>>(File.ReadAllText(path));
            }
            catch (JsonException)
            {
            }
            // A single null record, or one with an empty Property, rejects the whole file, so
            // nothing is written from a partly valid list.
            if (types == null || types.Any(t => t == null || string.IsNullOrEmpty(t.Property)))
            {
                MessageBox.Show("Файл не содержит сметных свойств: " + Path.GetFileName(path));
                return Result.Failed;
            }
            SetABCMain setABC = new SetABCMain();
            int count = 0;
            using (Transaction t = new Transaction(doc, "Импорт сметных свойств"))
            {
                t.Start();
                foreach (Element el in new FilteredElementCollector(doc).WhereElementIsNotElementType().ToElements().Where(e => e.Category != null))
                {
                    // When several records match, the first one in file order wins.
                    TypeProperty type = types.FirstOrDefault(p => p.Category == el.Category.Name && p.Type == Class1.Show_Name_Family_Full(el));
                    // Only the writes that setABCWithBinding reports as done are counted.
                    if (type != null && setABC.setABCWithBinding(commandData, el, SetABCMain.GetStringForSetElement(type.Property), type.Property)) count++;
                }
                t.Commit();
            }
            MessageBox.Show("Сметное свойство назначено " + count + " элементам");
            return Result.Succeeded;
        }
    }
}
