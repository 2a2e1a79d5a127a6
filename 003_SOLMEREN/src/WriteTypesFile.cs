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
    /// The estimate property of one element type, as the exchange file keeps it.
    /// </summary>
    public class TypeProperty
    {
        public string Category { get; set; }
        public string Type { get; set; }
        public string Property { get; set; }
    }

    /// <summary>
    /// Экспорт сметных свойств: the estimate property of each element type that has one (taken
    /// from its first element with a property) goes to the file the user chooses, a JSON list of
    /// category, family and type name, and property.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    public class WriteTypesFile : IExternalCommand
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            Document doc = commandData.Application.ActiveUIDocument.Document;
            List<TypeProperty> types = new FilteredElementCollector(doc).WhereElementIsNotElementType().ToElements()
                .Where(e => e.Category != null)
                .Select(e => new TypeProperty { Category = e.Category.Name, Type = Class1.Show_Name_Family_Full(e), Property = Class1.GetStringParameterABC(e) })
                .Where(t => !string.IsNullOrEmpty(t.Property) && t.Property != "@@@" && !string.IsNullOrEmpty(t.Type))
                .GroupBy(t => t.Category + "\n" + t.Type).Select(g => g.First()).ToList();
            if (types.Count == 0)
            {
                MessageBox.Show("Нет элементов со сметным свойством");
                return Result.Cancelled;
            }
            using (SaveFileDialog dialog = new SaveFileDialog { Title = "Экспорт сметных свойств", Filter = "Сметные свойства (*.json)|*.json" })
            {
                if (dialog.ShowDialog() != DialogResult.OK) return Result.Cancelled;
                File.WriteAllText(dialog.FileName, JsonConvert.SerializeObject(types, Formatting.Indented));
            }
            MessageBox.Show("Выгружены сметные свойства " + types.Count + " типов");
            return Result.Succeeded;
        }
    }
}
