/*
 * Permanently hides, in the active view, the ABC-category elements for which Class1.ExistABC
 * returns true, and stores their ids so that ViewElements can restore them. The loop follows
 * IzolABC: passing elements are flagged through HideElements.SetIsHide and collected when it
 * returns true, and assembly members and qualifying model-group members are collected too.
 * Elements that fail ExistABC are skipped without being recorded. The collected ids are hidden
 * with View.HideElements and stored through DataLastElementsHide in one transaction, which is
 * rolled back if either step throws.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.Exceptions;
using Autodesk.Revit.UI;
using System;
using System.Collections.Generic;
using System.Text;
using System.Linq;
using System.Windows.Forms;
using Autodesk.Revit.Attributes;

namespace SOLMEREN
{
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]

    public class WithoutABC : IExternalCommand
    {
        /// <summary>
        /// Ids that are hidden at the end and then saved as comma-separated text.
        /// </summary>
        public List<ElementId> ElementsWithABC_No_Null = new List<ElementId>();

        // СКРЫТИЕ ЭЛЕМЕНТОВ БЕЗ КОРРЕКТНО ЗАПОЛНЕННОГО ПАРАМЕТРА АВС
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
                // Where is lazy, so this category filter runs as the foreach advances, outside the
                // per-element try.
                IEnumerable<Element> elementsCollector = collector.ToElements()
                    //Проверяем, что элемент и категория существуют
                    .Where(e => CategoriesABC.IsCategoryABC(SetABCMain.GetBuiltInCategory(e.Category)));

                HiddenElements HideElements = new HiddenElements();
                List<ElementId> ElementsNoGood = new List<ElementId>();
                // SetIsHide changes, the hide and the stored list all share this transaction.
                Transaction trans = new Transaction(document, "Скрытие элементов");
                trans.Start();
                foreach (Element e in elementsCollector)
                {
                    // A failure for one element, such as a null from a failed cast, is swallowed
                    // and the loop continues.
                    try
                    {
                        if (Class1.ExistABC(e))
                        {
                            // Assembly members are collected without their own checks and are
                            // hidden along with the assembly.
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
                            else if (e.Category.Id.Value == (int)BuiltInCategory.OST_IOSModelGroups)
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
                            else
                            {
                                // Any other element that cannot be hidden is set aside in
                                // ElementsNoGood and skipped.
                                ElementsNoGood.Add(e.Id);
                                continue;
                            }
                        }
                    }
                    catch (Exception)
                    {
                        continue;
                    }
                }

                // With nothing collected, the transaction still commits, keeping whatever the loop
                // changed, and Cancelled is returned after the message.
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
                        // HideElements sets permanent hiding, unlike the temporary isolation in
                        // IzolABC, so it lasts until the elements are unhidden, for example by
                        // ViewElements.
                        vs.HideElements(ElementsWithABC_No_Null);
                        DataLastElementsHide ElementsHide = new DataLastElementsHide(document);
                        // The same ids are stored as text such as "101, 205", which ViewElements
                        // splits to reverse this hide.
                        string TextList = String.Join(", ", ElementsWithABC_No_Null);
                        ElementsHide.WriteListHide(TextList);
                        trans.Commit();
                        return Result.Succeeded;
                    }
                    catch (Exception)
                    {
                        // Rollback also undoes the SetIsHide changes made in the loop.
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
