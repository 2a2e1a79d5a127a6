using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.UI;

namespace SOLMEREN
{
    /// <summary>
    /// The assign command of the estimate property, with what the other commands share: the
    /// version flag set at start-up, the status-bar text and the count of an element's openings.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    public partial class PropSOLMEREN : IExternalCommand
    {
        /// <summary>
        /// The knowledge-base picker of the estimating system: for the element's JSON and the
        /// estimate structure it answers the estimate property, the new structure and whether the
        /// structure changed.
        /// </summary>
        [DllImport("abc_kb_connector.dll", CharSet = CharSet.Unicode)]
        public static extern int ABC_GET_BIM_PARAM_N([MarshalAs(UnmanagedType.LPWStr)] string path, [MarshalAs(UnmanagedType.LPWStr)] string InputParam, [MarshalAs(UnmanagedType.LPWStr)] string smetSection, int InputeType, [MarshalAs(UnmanagedType.LPWStr)] string listArm, [MarshalAs(UnmanagedType.SysUInt)] out IntPtr OutputP, [MarshalAs(UnmanagedType.SysUInt)] out IntPtr outSmetStr, out bool s);

        /// <summary>
        /// Assigns the estimate property to the selected elements: the first one's data goes to
        /// the knowledge-base picker, and its answer is written to all of them, with the estimate
        /// structure when the picker changed it.
        /// </summary>
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            UIDocument uiDoc = commandData.Application.ActiveUIDocument;
            Document doc = uiDoc.Document;
            List<Element> selected = uiDoc.Selection.GetElementIds().Select(id => doc.GetElement(id))
                .Where(e => e != null && e.Category != null).ToList();
            if (selected.Count == 0)
            {
                MessageBox.Show("Необходимо выбрать элементы");
                return Result.Cancelled;
            }
            Element elem = selected.First();
            string current = Class1.GetStringParameterABC(elem);
            if (current == "@@@") current = string.Empty;
            Json json = new Json();
            string input;
            Wall wall = elem as Wall;
            if (wall != null && wall.IsStackedWall)
                input = json.GetJsonStackedWall(elem, commandData, current);
            else if (SetABCMain.IsMultiLayers(doc, elem, out IList<CompoundStructureLayer> layers))
                input = json.GetJsonMulty(elem, layers, commandData, true, current);
            else if (elem is Stairs)
                input = json.GetJsonStairs(elem, commandData, current);
            else
                input = json.GetJson(elem, Class1.GetDictionaryParameters(Class1.CollectParametersForABC(commandData, elem, true, "1", Class1.Action.set)), true, current);
            if (string.IsNullOrEmpty(input))
            {
                MessageBox.Show("Не удалось собрать данные элемента " + Class1.Show_Name_Family_Full(elem));
                return Result.Failed;
            }

            SettingsDataStorage settings = new SettingsDataStorage(doc);
            // The estimating system's folder that Settings keeps; else the add-in's folder.
            string abcDirectory = new DormeVio.PathToDllConnector().GetAbcDirectoryFromIni();
            string path = string.IsNullOrEmpty(abcDirectory)
                ? System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().GetName().CodeBase).Substring(6) + "\\"
                : abcDirectory.Trim() + "\\Abc_win\\Exec";
            int error = ABC_GET_BIM_PARAM_N(path, input, settings.Read(), 2, string.Empty, out IntPtr outParam, out IntPtr outSmet, out bool changed);
            string val = Marshal.PtrToStringAuto(outParam);
            string smet = Marshal.PtrToStringAuto(outSmet);
            if (error != 0 || string.IsNullOrEmpty(val)) return Result.Cancelled;

            SetABCMain setABC = new SetABCMain();
            using (Transaction t = new Transaction(doc, "Назначение сметного свойства"))
            {
                t.Start();
                foreach (Element el in selected)
                    setABC.setABCWithBinding(commandData, el, SetABCMain.GetStringForSetElement(val), val);
                if (changed && !string.IsNullOrEmpty(smet)) settings.Write(smet);
                t.Commit();
            }
            uiDoc.Selection.SetElementIds(selected.Select(e => e.Id).ToList());
            return Result.Succeeded;
        }

        /// <summary>
        /// True for version 2021 and later, where parameter groups are ForgeTypeIds.
        /// </summary>
        public static bool is21;

        public static void SetStatusText(IntPtr mainWindow, string text)
        {
            NavigatorForm.SetStatusText(mainWindow, text);
        }

        /// <summary>
        /// The number of inserts (doors, windows, openings) an element hosts; 0 for an element that
        /// hosts none.
        /// </summary>
        public static int CountOpenings(Element elem)
        {
            HostObject host = elem as HostObject;
            if (host == null) return 0;
            return host.FindInserts(true, false, false, false).Count;
        }
    }
}
