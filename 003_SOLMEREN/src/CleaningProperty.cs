/*
 * Clears the ABC parameter value from a set of Revit elements and reports the result. Execute
 * first builds refList, either from the current selection or, when nothing is selected, from a
 * dialog that offers picking one element or taking ids from ExportAlias for the whole project.
 * Stacked walls add their members that hold a value, and a selected rebar expands to every rebar
 * of the same type on the same host. After a confirmation, one transaction clears each element,
 * stacked walls through ABCStackedWall and the rest through their ABC parameter, and passes the
 * cleared ids to ABCForDataStorage. It then raises the two static events when the navigator form
 * exists, and finally offers to save the names it could not clear, or selects refList.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.Exceptions;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;

using System.Linq;



namespace SOLMEREN
{
    /// <summary>
    /// Manual transaction mode means Revit opens no transaction for the command, so Execute must
    /// start and commit its own around the clearing loop.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    public class CleaningProperty : IExternalCommand
    {
        public delegate void ForStructure(List<ElementId> list, Document doc);
        /// <summary>
        /// Raised after the commit with the ids whose ABC parameter was set to empty, and only when
        /// NavigatorForm.formCreate is true.
        /// </summary>
        public static event ForStructure SetToStructure;
        public delegate void MethodContainer(List<ElementId> list, Document doc);
        /// <summary>
        /// Raised immediately after SetToStructure, with the same list and document.
        /// </summary>
        public static event MethodContainer onCountCost;

        [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern int SetWindowText(IntPtr hWnd, string lpString);
        [DllImport("user32.dll", SetLastError = true)]
        private static extern IntPtr FindWindowEx(IntPtr hwndParent, IntPtr hwndChildAfter, string lpszClass, string lpszWindow);
        /// <summary>
        /// Returns Succeeded when nothing qualifies or the user cancels the confirmation. Returns
        /// Cancelled on Cancel in the first dialog, on Esc during PickObject, on any other
        /// exception, or when an event handler throws.
        /// </summary>
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            try
            {
                #region Объявление переменных и исходный набор данных
                UIApplication uiapp = commandData.Application;
                UIDocument uidoc = commandData.Application.ActiveUIDocument;
                Autodesk.Revit.ApplicationServices.Application app = commandData.Application.Application;
                Document doc = uidoc.Document;
                Reference reference = null;
                Selection sel = uiapp.ActiveUIDocument.Selection;
                // The size of the starting selection chooses the mode: any selected ids are
                // filtered directly; an empty selection leads to the dialog below.
                ICollection<ElementId> selectedIds = sel.GetElementIds();
                // refList is counted in the confirmation, walked in the transaction and, on full
                // success, becomes the new selection.
                List<ElementId> refList = new List<ElementId>(); //список элементов для заполнения
                List<ElementId> listWallInGroup = new List<ElementId>(); //список стен в группе
                // Receives only ids whose ABC parameter Set call returned true; stacked walls and
                // stacked members are never added, so storage and the events do not see them.
                List<ElementId> listBuildingComplexs = new List<ElementId>();
                // The parameter with this GUID is looked up on each element in the write loop and
                // set to 0 whenever its ABC value is cleared.
                Guid SGUIDPARAMETEROBRECT = Guid.Parse("be5a7083-0811-40b2-a346-8e3ddb9aa2aa"); //гуид параметров ОМП
                #endregion
                //выбор den,cthдного для опрделения исходного списка
                if (selectedIds.Count != 0)
                {
                    foreach (ElementId el in selectedIds) ///сбор исходного пула
                    {
                        Element elem = doc.GetElement(el);

                        // The parent stacked wall is added only if it holds a value itself, but
                        // each member is tested on its own. A parent with an empty value and two
                        // filled members adds two ids. Members are routed by the parent's GroupId,
                        // not their own.
                        if (SetABCMain.GetBuiltInCategory(elem.Category) == BuiltInCategory.OST_StackedWalls)
                        {
                            Wall wall = elem as Wall;
                            if (wall != null && !string.IsNullOrEmpty(Class1.GetStringParameterABC(wall))) //стена
                            {

                                if (wall.GroupId == new ElementId(Const.idInvalid)) refList.Add(wall.Id);
                                else listWallInGroup.Add(wall.Id);
                            }
                            foreach (ElementId el1 in wall.GetStackedWallMemberIds())
                            {
                                if (!string.IsNullOrEmpty(Class1.GetStringParameterABC(doc.GetElement(el1))))
                                    if (wall.GroupId == new ElementId(Const.idInvalid)) refList.Add(el1);
                                    else listWallInGroup.Add(el1);
                            }

                        }
                        else
                        {
                            if (SetABCMain.GetBuiltInCategory(elem.Category) == BuiltInCategory.OST_Walls)
                            {
                                Wall wall = elem as Wall;
                                // A stacked-wall member reads its text through
                                // ABCStackedWall.GetTextABC. If that text is empty, the member is
                                // not skipped and falls through to the generic check below.
                                if (wall != null && wall.IsStackedWallMember) //супер-стена
                                {
                                    ABCStackedWall ass = new ABCStackedWall();
                                    string abctext = ass.GetTextABC(wall);
                                    if (!string.IsNullOrEmpty(abctext))
                                    {

                                        if (wall.GroupId == new ElementId(Const.idInvalid)) refList.Add(wall.Id);
                                        else listWallInGroup.Add(wall.Id);
                                        // continue keeps the member from also reaching the generic
                                        // branch, where it could be added a second time.
                                        continue;
                                    }
                                }
                            }
                            BuiltInCategory state = SetABCMain.GetBuiltInCategory(elem.Category);
                            if (!string.IsNullOrEmpty(Class1.GetStringParameterABC(elem))) //остальное
                            {
                                // A rebar adds every element returned by GetRebarTypeHost instead
                                // of only itself. That result includes the selected rebar, because
                                // it matches its own type and host, so the check below finds it
                                // already present. Selecting rebars A and B, both of the same type
                                // on host H, yields A and B once from A; B's own pass is skipped
                                // by the Contains test.
                                if (state == BuiltInCategory.OST_Rebar)
                                {
                                    if (!refList.Contains(el))
                                    {
                                        List<ElementId> v = GetRebarTypeHost(elem);
                                        refList.AddRange(v);
                                    }
                                }

                                if (SetABCMain.GetBuiltInCategory(elem.Category) == BuiltInCategory.OST_Topography)
                                {
                                    if (!refList.Contains(el))
                                    {
                                        refList.Add(el);
                                        // continue skips the generic add below; its only effect is
                                        // to end this element's pass early.
                                        continue;
                                    }

                                }

                                if (!refList.Contains(el)) refList.Add(el);
                            }
                        }
                    }
                }
                else if (selectedIds.Count == 0)//во всем файле
                {
                    TaskDialog dialogvrem = new TaskDialog("Диалог");
                    dialogvrem.TitleAutoPrefix = false;
                    dialogvrem.Title = "АВС";
                    dialogvrem.AllowCancellation = true;
                    dialogvrem.MainContent = "Очистить значение параметра АВС у всех элементов проекта?";
                    dialogvrem.CommonButtons = TaskDialogCommonButtons.Yes | TaskDialogCommonButtons.No | TaskDialogCommonButtons.Cancel;
                    TaskDialogResult tResultvrem = dialogvrem.Show();

                    // No switches to picking a single element. Pressing Esc in PickObject throws
                    // OperationCanceledException, which the outer catch turns into Cancelled.
                    if (tResultvrem == TaskDialogResult.No)
                    {
                        reference = sel.PickObject(ObjectType.Element, "Выберите элемент");
                        Element elem = doc.GetElement(reference);

                        // In pick mode every qualifying id goes to refList whatever its group
                        // membership.
                        if (SetABCMain.GetBuiltInCategory(elem.Category) == BuiltInCategory.OST_StackedWalls)
                        {
                            Wall wall = elem as Wall;
                            if (!string.IsNullOrEmpty(Class1.GetStringParameterABC(wall)))
                            {
                                refList.Add(wall.Id);
                            }

                            foreach (ElementId element in wall.GetStackedWallMemberIds())
                            {
                                if (!string.IsNullOrEmpty(Class1.GetStringParameterABC(doc.GetElement(element))))
                                    refList.Add(element);
                            }
                        }
                        else
                        if (SetABCMain.GetBuiltInCategory(elem.Category) == BuiltInCategory.OST_Walls && (elem as Wall) != null && (elem as Wall).IsStackedWallMember)
                        {
                            Wall wall = elem as Wall;
                            ABCStackedWall ass = new ABCStackedWall();
                            string abctext = ass.GetTextABC(wall);
                            if (!string.IsNullOrEmpty(abctext))
                            {
                                refList.Add(wall.Id);
                            }
                            refList.Add(wall.Id);
                        }
                        else if (!string.IsNullOrEmpty(Class1.GetStringParameterABC(elem)))
                            refList.Add(elem.Id);
                        // This returns before the general empty check further down, with a message
                        // about the picked element instead.
                        if (refList.Count == 0)
                        {
                            TaskDialog.Show("ABC", "У выбранных элементов отсутствует заполненный параметр АВС");
                            return Result.Succeeded;
                        }
                    }
                    else if (tResultvrem == TaskDialogResult.Yes)
                    {
                        // Yes takes every id ExportAlias returns. Distinct removes repeats so the
                        // count in the confirmation matches the ids processed. These ids are not
                        // filtered by a non-empty ABC value here.
                        ExportAlias iterateTroughAllDocuments = new ExportAlias();
                        var variableList = iterateTroughAllDocuments.GetElementsIDFromAllPlansForRecompos(doc);
                        refList = (variableList).Distinct().ToList<ElementId>();

                    }
                    else if (tResultvrem == TaskDialogResult.Cancel) return Result.Cancelled;
                }
                List<Element> elements1 = new List<Element>();
                // Collects names of elements whose ABC parameter is read-only, each prefixed by a
                // newline and a tab. A non-empty string at the end selects the report path instead
                // of the selection update.
                string infoForWindow = string.Empty; //лист ошибок
                TaskDialog dialog = new TaskDialog("Диалог");
                dialog.TitleAutoPrefix = false;
                dialog.Title = "АВС";
                dialog.AllowCancellation = true;
                if (refList.Count == 0)
                {
                    MessageBox.Show("Отсутствуют элементы с заполненным свойством АВС", "ABC");
                    return Result.Succeeded;
                }
                dialog.MainContent = "Будет очищенно значение параметра АВС у " + refList.Count.ToString() + " элементов";
                dialog.CommonButtons = TaskDialogCommonButtons.Yes | TaskDialogCommonButtons.Cancel;
                TaskDialogResult tResult = dialog.Show();
                if (tResult == TaskDialogResult.Cancel)
                {
                    return Result.Succeeded;
                }
                else if (tResult == TaskDialogResult.Yes)
                {
                    // One transaction covers all elements. The per-element catch swallows each
                    // failure so the loop continues and the commit still happens for the others.
                    Transaction tr = new Transaction(doc);
                    tr.SetName("Очистить значение параметра АВС"); // добавляем это дело для Ревит 2020
                    tr.Start();
                    foreach (ElementId el in refList)//запись
                    {
                        try
                        {

                            Element elem = doc.GetElement(el);
                            ABCStackedWall ass = new ABCStackedWall();

                            // Stacked walls are cleared by storing an empty string through
                            // ABCStackedWall on the parent and on each member that holds a value.
                            // continue bypasses the parameter path.
                            if (SetABCMain.GetBuiltInCategory(elem.Category) == BuiltInCategory.OST_StackedWalls)
                            {
                                Wall wall = elem as Wall;
                                if(wall != null && !string.IsNullOrEmpty(Class1.GetStringParameterABC(wall)))
                                {
                                    ass.StoreDataInWall(wall, string.Empty);
                                }
                                
                                foreach (ElementId element in wall.GetStackedWallMemberIds())
                                {
                                    if (!string.IsNullOrEmpty(Class1.GetStringParameterABC(doc.GetElement(element))))
                                        ass.StoreDataInWall(doc.GetElement(element) as Wall, string.Empty);
                                }
                                continue;
                            }

                            // Read before the wall check so that ungrouped, non-stacked elements
                            // can use it below.
                            Parameter par = Class1.GetParameterABC(elem);
                            Parameter obrectpar = elem.get_Parameter(SGUIDPARAMETEROBRECT);

                            if (SetABCMain.GetBuiltInCategory(elem.Category) == BuiltInCategory.OST_Walls)
                            {
                                Wall wall = elem as Wall;
                                // A stacked member is cleared through StoreDataInWall whatever its
                                // current value, and continue keeps it out of
                                // listBuildingComplexs.
                                if (wall != null && wall.IsStackedWallMember) //супер-стена
                                {
                                    ass.StoreDataInWall(wall, string.Empty);
                                    continue;
                                }
                            } 
                            // Read-only parameters are left untouched; the element is only
                            // recorded for the final report.
                            if (par.IsReadOnly)
                            {
                                elements1.Add(elem);
                                infoForWindow = infoForWindow + "\n\t" + elem.Name; ;
                                continue;
                            }
                            else if (!par.IsReadOnly)
                            {
                                Definition definition = par.Definition;

                                InternalDefinition iDefinition = definition as InternalDefinition;
                                // Grouped elements need the parameter to vary between groups. The
                                // definition is shared by all elements, so it is not switched back
                                // off for ungrouped ones.
                                if ((elem.GroupId != new ElementId(Const.idInvalid)) && !iDefinition.VariesAcrossGroups)
                                {
                                    if (iDefinition != null)
                                    {
                                        iDefinition.SetAllowVaryBetweenGroups(doc, true); //т.к. работаем только с id не обязательно сюда вставлять именно тот элемент 
                                    }
                                }

                                // Set returns true only when the value was written. Only then is
                                // the GUID parameter reset to 0 and the id recorded. A false
                                // result changes neither and reports nothing.
                                if (par.Set(string.Empty))
                                {
                                    if (obrectpar != null)
                                        obrectpar.Set(0);

                                    listBuildingComplexs.Add(el);
                                }

                            }
                        }
                        catch (Exception ex)
                        { }

                    }
                    // Runs inside the open transaction, so the stored data is committed together
                    // with the parameter changes.
                    ABCForDataStorage storage = new ABCForDataStorage();


                    IList<ElementId> list = listBuildingComplexs;
                    storage.StoreABCForList(doc, list, string.Empty);

                    tr.Commit();
                    try
                    {
                        // The events fire only after the commit, so an exception from a handler
                        // returns Cancelled while the cleared values stay in the model.
                        if (NavigatorForm.formCreate == true)
                        {
                            SetToStructure(listBuildingComplexs, doc);
                            onCountCost(listBuildingComplexs, doc);
                        }


                    }
                    catch (Exception)
                    {
                        return Result.Cancelled;
                    }
                }
                // If any element could not be cleared, the command ends without changing the
                // selection; the other elements stay cleared, as Succeeded keeps them.
                if (!string.IsNullOrEmpty(infoForWindow))
                {
                    TaskDialog dialogInfoForWindow = new TaskDialog("АВС");
                    dialogInfoForWindow.Title = "АВС";
                    dialogInfoForWindow.TitleAutoPrefix = false;
                    dialogInfoForWindow.AllowCancellation = true;

                    dialogInfoForWindow.MainContent = "У некоторых элементов не был очищен параметр АВС. Сохранить сведения об этих элементах?";
                    dialogInfoForWindow.CommonButtons = TaskDialogCommonButtons.Yes | TaskDialogCommonButtons.No;
                    TaskDialogResult tInfoForWindow = dialogInfoForWindow.Show();
                    // On Yes, the tab-indented list of names is passed to Class1.SaveTextToFile.
                    // Either answer then returns without changing the selection.
                    if (tInfoForWindow == TaskDialogResult.Yes)
                    {
                        Class1.SaveTextToFile(infoForWindow);
                    }
                    return Result.Succeeded;
                }
                else TaskDialog.Show("ABC", "Параметр АВС очищен у " + refList.Count().ToString() + " элементов");

                // The selection becomes every processed id, including ids that were not changed,
                // such as whole-project ids whose value was already empty.
                Selection selection = uiapp.ActiveUIDocument.Selection;
                selection.SetElementIds(refList);
                return Result.Succeeded;
            }
            catch (Autodesk.Revit.Exceptions.OperationCanceledException)
            {
                return Result.Cancelled;
            }
            catch (Exception)
            {
                return Result.Cancelled;
            }


        }
        /// <summary>
        /// Collects non-type elements of exactly the same runtime class as elem (Rebar,
        /// RebarInSystem or FabricSheet) that share its type id and host id. For example, rebar R1
        /// of type T on host H returns every rebar of type T on H, R1 included. The GetType
        /// comparisons are exact, so a subclass matches none of the branches.
        /// </summary>
        private List<ElementId> GetRebarTypeHost(Element elem)
        {
            Document doc = elem.Document;
            ElementClassFilter filter = null;
            FilteredElementCollector collector = new FilteredElementCollector(doc);
            IEnumerable<ElementId> CollectionOfRebar = null;
            if (elem.GetType() == typeof(Rebar))
            {
                filter = new ElementClassFilter(typeof(Rebar));
                CollectionOfRebar = collector.WherePasses(filter).WhereElementIsNotElementType().ToElementIds().Where(c => isHostTypeRebar(doc.
                    GetElement(c), elem));

            }
            else if (elem.GetType() == typeof(RebarInSystem))
            {
                filter = new ElementClassFilter(typeof(RebarInSystem));
                CollectionOfRebar = collector.WherePasses(filter).WhereElementIsNotElementType().ToElementIds().Where(c => isHostTypeRebarInSystem
                    (doc.GetElement(c), elem));
            }
            else if (elem.GetType() == typeof(FabricSheet))
            {
                filter = new ElementClassFilter(typeof(FabricSheet));
                CollectionOfRebar = collector.WherePasses(filter).WhereElementIsNotElementType().ToElementIds().Where(c => isHostTypeFabricSheet
                    (doc.GetElement(c), elem));
            }

            return CollectionOfRebar.ToList();
        }
        /// <summary>
        /// Both casts succeed for collector results, since the filter admits only Rebar. The match
        /// requires both the same type id and the same GetHostId.
        /// </summary>
        private bool isHostTypeRebar(Element c, Element elementExample)
        {
            Rebar _element = c as Rebar;
            Rebar _elementExample = elementExample as Rebar;
            if (c.GetTypeId() == elementExample.GetTypeId() && _elementExample.GetHostId() == _element.GetHostId())
            {
                return true;
            }
            else return false;
        }
        /// <summary>
        /// Same rule as isHostTypeRebar, applied to rebar placed in an area or path system.
        /// </summary>
        private bool isHostTypeRebarInSystem(Element c, Element elementExample)
        {
            RebarInSystem _element = c as RebarInSystem;
            RebarInSystem _elementExample = elementExample as RebarInSystem;
            if (c.GetTypeId() == elementExample.GetTypeId() && _elementExample.GetHostId() == _element.GetHostId())
            {
                return true;
            }
            else return false;
        }
        /// <summary>
        /// Same rule for fabric sheets, but the host comes from the HostId property instead of
        /// GetHostId.
        /// </summary>
        private bool isHostTypeFabricSheet(Element c, Element elementExample)
        {
            FabricSheet _element = c as FabricSheet;
            FabricSheet _elementExample = elementExample as FabricSheet;
            if (c.GetTypeId() == elementExample.GetTypeId() && _elementExample.HostId == _element.HostId)
            {
                return true;
            }
            else return false;
        }
    }
    public class revitVersion
    {
        //свойство.. если ревит 2021 и больше... то будут применяться другие методы.. а если нет.. то тут другое
        public bool versionIs21;
    }
}
