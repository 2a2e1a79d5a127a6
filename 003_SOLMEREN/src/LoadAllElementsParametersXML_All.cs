using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace SOLMEREN
{
    /// <summary>
    /// Расчёт LOD (the ribbon's older layout): the elements with their parameters (ELOD.CreateXML)
    /// to the file the connector's save dialog answers.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    public class LoadAllElementsParametersXML : IExternalCommand
    {
        protected virtual bool IsAll => false;

        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            if (!ExportAlias.ABC_SHOW_SAVE_DIALOG("rcfr", out IntPtr output)) return Result.Cancelled;
            string path = Marshal.PtrToStringAuto(output);
            if (string.IsNullOrWhiteSpace(path)) return Result.Succeeded;
            int count = new ELOD().CreateXML(commandData, path, IsAll);
            MessageBox.Show("Выгружено " + count + " элементов", "ABC");
            return Result.Succeeded;
        }
    }

    /// <summary>
    /// Экспорт без сметного свойства: every element of the estimate categories, with all its
    /// parameters and its estimate property.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    public class LoadAllElementsParametersXML_All : LoadAllElementsParametersXML
    {
        protected override bool IsAll => true;
    }
}
