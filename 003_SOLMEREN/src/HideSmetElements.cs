/*
 * Hides, in the active view, the model elements that the estimate settings stored in the document
 * link to items, and records their ids. The command reads the settings XML through
 * SettingsDataStorage, walks EstimateInformation, then each Item's Links children, and turns each
 * Value attribute into an ElementId. It collects elements that can be hidden, are not already
 * hidden and are accepted by HiddenElements.SetIsHide, together with assembly members. All of them
 * are hidden in one call inside a single manual transaction, and their ids are written as a
 * comma-separated list through DataLastElementsHide.
 */
using System;
using Autodesk.Revit.UI;
using Autodesk.Revit.DB;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.ApplicationServices;
using System.IO;
using System.Text;
using System.Xml;
using System.Collections.Generic;
using Autodesk.Revit.DB.ExtensibleStorage;
using System.Reflection;
using System.Linq;

namespace SOLMEREN
{
    [Autodesk.Revit.Attributes.Transaction(Autodesk.Revit.Attributes.TransactionMode.Manual)]
    public class HideSmetElements : IExternalCommand
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            
            UIApplication uiapp = commandData.Application;
            UIDocument uidoc = commandData.Application.ActiveUIDocument;
            Autodesk.Revit.ApplicationServices.Application application = commandData.Application.Application;
            Document doc = uidoc.Document;
            string path = null;
            string dir = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().GetName().CodeBase).Substring(6);
            path = dir + "/tempABC.rcfr";
            // The temporary file is created empty if missing, then overwritten with a fresh XML
            // document, and deleted in the finally block whether the command succeeds or fails.
            if (!File.Exists(path))
            {
                FileStream fs = File.Create(path);
                fs.Close();
            }
            View view = doc.ActiveView;
            SmetHideDataStorage ds = new SmetHideDataStorage(doc);
            StringBuilder lost_information = new StringBuilder();
            // One transaction covers both the hiding and the storage write. Every exit path
            // commits it rather than rolling back, including the error path.
            Transaction trAns = new Transaction(doc, "Скрыть элементы");
            trAns.Start();
            try
            {
                string work_file_path = path;
                XmlTextWriter xmlTextWriter = new XmlTextWriter(work_file_path, null);
                xmlTextWriter.WriteStartDocument();
                xmlTextWriter.WriteStartElement("ABC_Recomposer_Document");
                xmlTextWriter.WriteEndElement();
                xmlTextWriter.Close();
                xmlTextWriter.Dispose();

                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.Load(work_file_path);
                XmlAttribute xProjectName = xmlDoc.CreateAttribute("ProjectName");
                XmlAttribute xVersion = xmlDoc.CreateAttribute("version");
                xProjectName.Value = "Autodesk Revit";
                xVersion.Value = "2.00.14";
                XmlNode xmlData = xmlDoc.CreateElement("ABC_Recomposer");
                xmlDoc.DocumentElement.AppendChild(xmlData);
                xmlData.Attributes.Append(xProjectName);
                xmlData.Attributes.Append(xVersion);
                XmlNode root = xmlDoc.CreateElement("SourceInformation");
                xmlDoc.DocumentElement.AppendChild(root);

                List<ElementId> idSmetElements = new List<ElementId>();
                SettingsDataStorage adnSettings =
                                                new SettingsDataStorage(doc);
                string data = string.Empty;
                // Read returns the settings as an XML string. When it is null or empty, no ids are
                // collected and the command ends with the not-found message.
                data = adnSettings.Read();
                
                if (!string.IsNullOrEmpty(data))
                {
                    XmlDocument document = new XmlDocument();
                    document.LoadXml(data);
                    XmlNodeList ItemNode = document.DocumentElement.ChildNodes;
                    var equipSpecification =
                                ItemNode.Cast<XmlNode>().Where(node => node.Name.Equals("EstimateInformation"));

                    HiddenElements hiddenElements = new HiddenElements();

                    if (equipSpecification.Count() != 0)
                    {
                       // An XmlNode enumerates its own child nodes, so this cast walks the
                       // children of the first EstimateInformation element only; any later ones
                       // are ignored.
                       var currentElNode = equipSpecification.First().Cast<XmlNode>().
                           Where(node => node.Name.Equals("Item"));

                        foreach (XmlNode childNode in currentElNode)
                        {
                            var nodesModels = childNode.ChildNodes.Cast<XmlNode>().
                                Where(node => node.Name.Equals("Links"));
                            // Items without a Links child are skipped, and when an item has
                            // several Links children only the first is read.
                            if (nodesModels.Count() == 0)
                            {
                                continue;
                            }
                            foreach (XmlNode xmlNode in nodesModels.First().ChildNodes)
                            {
                                // A failure for one link is swallowed so the remaining links are
                                // still processed. Examples are a missing Value attribute, an
                                // unparsable id, or an id that matches no element
                                // (element.Category then throws).
                                try
                                {
                                    string idRevitElementStr =
                                                xmlNode.Attributes.GetNamedItem("Value").Value;
                                    bool flagErrorSave = false;
                                    // Ids may carry a suffix after a plus sign; only the part
                                    // before the first plus is kept, so 12345+2 becomes 12345.
                                    // Text that fails the check and has no plus makes Substring(0,
                                    // -1) throw, and that link is skipped.
                                    if (!Class1.Has_Only_Digital(idRevitElementStr))
                                    {
                                        int m = idRevitElementStr.IndexOf("+");
                                        idRevitElementStr = idRevitElementStr.Substring(0, m);
                                    }
                                    // Convert.ToInt32 throws on values that do not fit in 32 bits,
                                    // and the catch below absorbs that too.
                                    ElementId idEl = new ElementId
                                                (Convert.ToInt32(idRevitElementStr));
                                    Element element = doc.GetElement(idEl);

                                    BuiltInCategory builtInCategory =
                                                SetABCMain.GetBuiltInCategory(element.Category);
                                    if (element != null && flagErrorSave)
                                    {
                                        if (CategoriesABC.IsCategoryABC(builtInCategory) &&
                                            (builtInCategory != BuiltInCategory.OST_FabricReinforcement &&
                                            builtInCategory != BuiltInCategory.OST_Rebar))
                                        {
                                            if (!lost_information.ToString().Contains(idRevitElementStr))
                                            {
                                                lost_information.Append("\n" + idRevitElementStr);
                                            }
                                        }
                                    }
                                    // Elements that cannot be hidden in this view are left out
                                    // entirely, assemblies included.
                                    if (element.CanBeHidden(view))
                                    {
                                        // For an assembly, every member id is collected as well.
                                        // This happens independently of the check that decides
                                        // whether the assembly itself is added.
                                        if (SetABCMain.IsAssembly(doc, element))
                                        {
                                            Autodesk.Revit.DB.
                                                AssemblyInstance assembly =
                                                element as Autodesk.Revit.DB.AssemblyInstance;
                                            foreach (ElementId memberId in 
                                                                        assembly.GetMemberIds())
                                            {
                                                idSmetElements.Add(memberId);
                                            }
                                        }
                                        bool hide = hiddenElements.SetIsHide(element, true);
                                        // The element's own id is collected only when it is not
                                        // already hidden in the view and SetIsHide reported true.
                                        if (!element.IsHidden(view) && hide)
                                        {
                                            idSmetElements.Add(idEl);
                                            
                                        }
                                    }
                                }
                                catch (Exception exception)
                                {
                                    continue;
                                }
                            }
                        }
                    }
                }

                // When nothing was collected, the user is told no estimate elements were found,
                // the transaction is still committed, and Failed is returned. The finally block
                // still deletes the temporary file.
                if (idSmetElements.Count() == 0)
                {
                    System.Windows.Forms.MessageBox.Show("Элементы, отнесенные к сметной структуре, не найдены.", "ABC");
                    trAns.Commit();
                    return Result.Failed;
                }

                view.HideElements(idSmetElements);

                DataLastElementsHide dataLastElementHide =
                                                new DataLastElementsHide(doc);
                // ElementId prints as its integer value, so ids 101 and 205 are stored as "101,
                // 205". This replaces any list stored before.
                string listElementHideId = string.Join(", ", idSmetElements);
                
                dataLastElementHide.WriteListHide(listElementHideId);

                // The prompt offers to save the collected ids to a file. Yes calls
                // Class1.SaveTextToFile and reports a failed write without aborting the command;
                // No clears the buffer.
                if (!string.IsNullOrEmpty(lost_information.ToString()))
                {
                    System.Windows.Forms.DialogResult dialogResult =
                        System.Windows.Forms.MessageBox.Show("Элементы, у которых возможно были отнесены к сметной структуре не все слои, тоже скрыты.\nСохранить в файл их Id?", "АВС", 
                        System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Warning);
                    if (dialogResult == System.Windows.Forms.DialogResult.Yes)
                    {
                        try
                        {
                            Class1.SaveTextToFile(lost_information.ToString());
                        }
                        catch (Exception)
                        {
                            System.Windows.Forms.MessageBox.Show("Файл с невыгруженными элементами не записан", "ABC");
                        }
                    }
                    if (dialogResult == System.Windows.Forms.DialogResult.No)
                    {
                        lost_information.Clear();
                    }
                }                
                trAns.Commit();
            }
            catch (Exception)
            {
                // Any other error still commits the work done so far, so hidden elements stay
                // hidden, and the command reports Failed.
                trAns.Commit();
                return Result.Failed;
            }
            finally
            {
                if (File.Exists(path))
                {
                    File.Delete(path);
                }
            }
            return Result.Succeeded;
        }
    }
}
