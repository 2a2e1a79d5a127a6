using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace SOLMEREN
{
    /// <summary>
    /// Экспорт без сметного свойства: every element of the estimate categories, with all its
    /// parameters, to the file the connector's save dialog answers (ELOD.CreateXML).
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    public class LoadAllElementsParametersXML_All : IExternalCommand
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            if (!ExportAlias.ABC_SHOW_SAVE_DIALOG("rcfr", out IntPtr output)) return Result.Cancelled;
            string path = Marshal.PtrToStringAuto(output);
            if (string.IsNullOrWhiteSpace(path)) return Result.Succeeded;
            int count = new ELOD().CreateXML(commandData, path, true);
            MessageBox.Show("Выгружено " + count + " элементов", "ABC");
            return Result.Succeeded;
        }
    }
}
