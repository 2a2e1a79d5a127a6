using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Xml;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using DormeVio;

namespace SOLMEREN
{
    /// <summary>
    /// What the estimate-structure commands share: the structure XML kept in the document's
    /// settings storage, and the estimating system's structure tree.
    /// </summary>
    public abstract class StructureCommand
    {
        /// <summary>
        /// The structure tree: for the ';'-terminated element ids and the current structure (or
        /// none) the user chooses a section; true with the new structure.
        /// </summary>
        [DllImport("abc_kb_connector.dll", CharSet = CharSet.Unicode)]
        public static extern bool ABC_GET_ESTIMATE_STRUCTURE_N([MarshalAs(UnmanagedType.LPWStr)] string InputIDs, [MarshalAs(UnmanagedType.LPWStr)] string xml, [MarshalAs(UnmanagedType.SysUInt)] out IntPtr OutputXML);

        protected static string Tree(string ids, string xml)
        {
            return ABC_GET_ESTIMATE_STRUCTURE_N(ids, xml, out IntPtr output) ? Marshal.PtrToStringAuto(output) : null;
        }

        protected static List<ElementId> Selected(ExternalCommandData commandData)
        {
            return commandData.Application.ActiveUIDocument.Selection.GetElementIds().ToList();
        }

        /// <summary>
        /// The stored structure, or null (with a message) when none is stored.
        /// </summary>
        protected static XmlDocument Stored(Document doc)
        {
            string xml = new SettingsDataStorage(doc).Read();
            if (string.IsNullOrEmpty(xml))
            {
                MessageBox.Show("Сметная структура отсутствует");
                return null;
            }
            XmlDocument document = new XmlDocument();
            document.LoadXml(xml);
            return document;
        }

        protected static void Store(Document doc, string xml, string name)
        {
            using (Transaction t = new Transaction(doc, name))
            {
                t.Start();
                new SettingsDataStorage(doc).Write(xml);
                t.Commit();
            }
        }

        /// <summary>
        /// The document's structure without the given elements' links.
        /// </summary>
        protected static int Unlink(XmlDocument document, IEnumerable<ElementId> ids)
        {
            int count = 0;
            foreach (ElementId id in ids)
            {
                int before = document.SelectNodes("//Links/Item").Count;
                EstimateStructure.RemoveElement(document, id.ToString(), out XmlDocument output);
                if (output.SelectNodes("//Links/Item").Count < before) count++;
            }
            return count;
        }
    }

    /// <summary>
    /// Назначить раздел: the selected elements go into the section the user chooses in the
    /// structure tree; an element already in the structure moves there.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    public class CommandWriteSettings : StructureCommand, IExternalCommand
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            Document doc = commandData.Application.ActiveUIDocument.Document;
            List<ElementId> ids = Selected(commandData);
            if (ids.Count == 0)
            {
                MessageBox.Show("Необходимо выбрать элементы");
                return Result.Cancelled;
            }
            string xml = new SettingsDataStorage(doc).Read();
            if (!string.IsNullOrEmpty(xml))
            {
                XmlDocument document = new XmlDocument();
                document.LoadXml(xml);
                Unlink(document, ids);
                xml = document.OuterXml;
            }
            string structure = Tree(string.Concat(ids.Select(id => id + ";")), xml ?? string.Empty);
            if (structure == null) return Result.Cancelled;
            Store(doc, structure, "Назначить раздел");
            MessageBox.Show("Структура сохранена");
            return Result.Succeeded;
        }
    }
}
