/*
 * Temporarily isolates, in the active view, the ABC-category elements that pass Class1.ExistABC,
 * and stores the ids of the ones that fail it. Elements collected from the view are filtered to
 * ABC categories and sorted inside one transaction. Passing elements go through
 * HideElements.SetIsHide and join the isolation list when it returns true, and assembly members
 * and qualifying model-group members are added too. The list is applied with
 * IsolateElementsTemporary, and the failing ids are written through DataLastElementsHide as
 * comma-separated text.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.Exceptions;
using Autodesk.Revit.UI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;

namespace SOLMEREN
{

    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    public class IzolABC : IExternalCommand
    {
        /// <summary>
        /// Ids passed to IsolateElementsTemporary, so only these stay visible in the temporary
        /// isolation.
        /// </summary>
        public List<ElementId> ElementsWithABC_No_Null = new List<ElementId>();
        /// <summary>
        /// Ids of ABC-category elements for which Class1.ExistABC returned false; they are joined
        /// into text and stored after isolation succeeds.
        /// </summary>
        public List<ElementId> ElementsWithOutABC = new List<ElementId>();

        //Изолирование элементов с заполненным кодом ABC
        public Autodesk.Revit.UI.Result Execute(ExternalCommandData commandData,
            ref string message, ElementSet elements)
        {
            try
            {
                //Получаем все элементы текущего вида
                Autodesk.Revit.UI.UIApplication uiApp = commandData.Application;
                Autodesk.Revit.UI.UIDocument uiDoc = commandData.Application.ActiveUIDocument;
                Autodesk.Revit.ApplicationServices.Application app = commandData.Application.Application;
                Document document = uiDoc.Document;
                StringBuilder resultContent = new StringBuilder();
                string resultCurveContent = string.Empty;
                List<Element> resultListElement = new List<Element>();

                Autodesk.Revit.DB.View vs = document.ActiveView;
                ElementId viewId = vs.Id;

                //Плагин будет работать с группами
                Guid paramGuid = Guid.Parse("be5a7083-1510-40b2-a346-8e3ddb9dc1dc");

                //Получение всех элементов из коллектора на активном виде
                FilteredElementCollector collector = new FilteredElementCollector(document, viewId);
                // Where is lazy, so this category check runs as the foreach advances, outside the
                // per-element try.
                IEnumerable<Element> elementsCollector = collector.ToElements()
                    //Проверяем, что элемент и категория существуют
                    .Where(e => CategoriesABC.IsCategoryABC(SetABCMain.GetBuiltInCategory(e.Category)));

                HiddenElements HideElements = new HiddenElements();
                List<ElementId> ElementsNoGood = new List<ElementId>();
                // All SetIsHide changes and the isolation share this transaction, so the rollback
                // below undoes them together.
                Transaction trans = new Transaction(document, "Изоляция элементов");
                trans.Start();
                foreach (Element e in elementsCollector)
                {
                    // An exception for one element, such as a null from a failed cast, is
                    // swallowed and the loop moves to the next element.
                    try
                    {
                        if (Class1.ExistABC(e))
                        {
                            // Assembly members are added without their own category, ABC or
                            // CanBeHidden checks.
                            if (SetABCMain.IsAssembly(document, e))
                            {
                                AssemblyInstance assemblyInstance = e as AssemblyInstance;
                                foreach (ElementId idElementInAssembly in assemblyInstance.GetMemberIds())
                                {
                                    ElementsWithABC_No_Null.Add(idElementInAssembly);
                                }
                            }
                            if (e.CanBeHidden(vs))
                            {
                                bool value = HideElements.SetIsHide(e, true);
                                if (value == true) ElementsWithABC_No_Null.Add(e.Id);
                            }
                            else
                            {
                                // Elements that cannot be hidden are matched against this category
                                // id; a match is cast to Group and its members are examined, while
                                // any other category goes to ElementsNoGood.
                                long id = -2000095;
                                if (e.Category.Id == (new ElementId(id)))
                                {
                                    //Группа моделей
                                    Group groupModel = e as Group;
                                    IList<ElementId> GroupElements = groupModel.GetMemberIds();
                                    foreach (ElementId eleId in GroupElements)
                                    {
                                        Element ele = document.GetElement(eleId);
                                        if (ele.Category == null) continue;
                                        if (CategoriesABC.IsCategoryABC(ele.Category))
                                        {
                                            if (ele.CanBeHidden(vs))
                                            {
                                                bool value = HideElements.SetIsHide(ele, true);
                                                if (value == true) ElementsWithABC_No_Null.Add(eleId);
                                            }
                                        }
                                        else { continue; }
                                    }
                                }
                                else { ElementsNoGood.Add(e.Id); }
                            }
                        }
                        else
                        {
                            ElementsWithOutABC.Add(e.Id);
                        }
                    }
                    catch (Exception)
                    { continue; }
                }

                // With nothing to isolate the transaction is still committed, keeping whatever the
                // loop changed, and Cancelled is returned after the message.
                if (ElementsWithABC_No_Null.Count == 0)
                {
                    trans.Commit();
                    MessageBox.Show("Нет видимых элементов с корректно заполненным параметром АВС", "ABC");
                    return Result.Cancelled;
                }
                else
                {
                    try
                    {
                        // If the isolation or the storage write throws, the whole transaction is
                        // rolled back, including the SetIsHide changes.
                        vs.IsolateElementsTemporary(ElementsWithABC_No_Null);
                        DataLastElementsHide ElementsHide = new DataLastElementsHide(document);
                        // ElementId values are joined with ", ", so ids 101 and 205 give "101,
                        // 205".
                        string TextList = String.Join(", ", ElementsWithOutABC);
                        ElementsHide.WriteListHide(TextList);
                        trans.Commit();
                        return Result.Succeeded;
                    }
                    catch (Exception)
                    {
                        trans.RollBack();
                        return Result.Cancelled;
                    }
                }
            }
            catch (Autodesk.Revit.Exceptions.OperationCanceledException)
            {
                return Result.Cancelled;
            }
        }
    }
}
