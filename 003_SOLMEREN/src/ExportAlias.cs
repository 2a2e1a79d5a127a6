/*
 * Exports model elements that carry ABC text to an XML file from a Revit external command, and can
 * hide the exported elements in the active view afterwards. Execute takes elements from the
 * selection, or from the active view or from printable plans and sheet views, then asks for a path
 * through a native save dialog. It turns each '?'-separated code in an element's ABC text into an
 * Item through Class1 helpers. Walls whose text mentions "брутто" or "опалубки" are set aside and
 * measured by GetBruttoWall, which deletes their inserts inside a transaction it then rolls back.
 * The fields Items, Elm_ID, Err and elemensIDSetted are filled during the pass and read by
 * WriteXmlFile, the hiding step and the final error report.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System.Linq;
using System.Windows;
using System.Xml;
using Autodesk.Revit.UI.Selection;
using System.Data;
using Autodesk.Revit.UI.Events;
using System.Windows.Forms;
using System.Windows.Documents;
using Autodesk.Revit.ApplicationServices;
using Document = Autodesk.Revit.DB.Document;
using Application = Autodesk.Revit.ApplicationServices.Application;
using GroupBox = System.Windows.Controls.GroupBox;
using System.Runtime.InteropServices;
using MessageBox = System.Windows.Forms.MessageBox;
using View = Autodesk.Revit.DB.View;
using TaskDialog = Autodesk.Revit.UI.TaskDialog;
using System.Diagnostics;

namespace SOLMEREN
{
    /// <summary>
    /// Manual transaction mode means Revit opens no transaction for Execute; the command starts its
    /// own, the temporary one in GetBruttoWall and the hiding one, one after the other and never
    /// nested.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    public class ExportAlias : IExternalCommand
    {
        /// <summary>
        /// Kept so that GetItemWalls, which runs outside Execute's locals, can pass the same
        /// command data to the Class1 export helpers.
        /// </summary>
        private Autodesk.Revit.UI.ExternalCommandData commandData;
        /// <summary>
        /// Set in Execute before any other method runs; GetItemWalls and GetBruttoWall read the
        /// document only through this field.
        /// </summary>
        private Document doc;
        /// <summary>
        /// Filled from Class1.GetListUresParams before the element loop; an entry may carry the
        /// markers "{сумма}" or "{примечание}", which the loop strips and uses to decide where the
        /// parameter's text goes.
        /// </summary>
        private string[] parameters;
        /// <summary>
        /// Filled only as a side effect of ExistABCForRecompositor, with ids whose ABC text is
        /// exactly "@@@"; Execute appends them to the ids to hide when hiding is requested.
        /// </summary>
        private List<ElementId> elemensIDSetted = new List<ElementId>();
        /// <summary>
        /// Each failure appends a newline and the element id, sometimes followed by the helper's
        /// message; any non-empty content makes the finally block offer to save the report.
        /// </summary>
        private StringBuilder Err = new StringBuilder();
        /// <summary>
        /// Every exported row, in the order produced: rows of ordinary elements first, then the
        /// gross-wall rows that GetBruttoWall returns.
        /// </summary>
        private List<Item> Items = new List<Item>();
        /// <summary>
        /// Ids of elements that yielded at least one Item, plus every wall GetBruttoWall measured;
        /// it decides the "nothing exported" message, which gross walls are reported as failed, and
        /// what gets hidden.
        /// </summary>
        private List<ElementId> Elm_ID = new List<ElementId>();

        /// <summary>
        /// Native function that shows a save dialog and reports success as a bool, passing the
        /// chosen path back as a pointer to a Unicode string that Execute reads with
        /// Marshal.PtrToStringAuto.
        /// </summary>
        [DllImport("abc_kb_connector.dll", CharSet = CharSet.Unicode)]
        public static extern bool ABC_SHOW_SAVE_DIALOG([MarshalAs(UnmanagedType.LPWStr)] string a, [MarshalAs(UnmanagedType.SysUInt)] out IntPtr OutputP);

        /// <summary>
        /// Returns Cancelled on dialog cancellation, on a failed element search or on any exception
        /// that escapes the export, and Succeeded otherwise, including when the user declines or
        /// nothing qualifies.
        /// </summary>
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            try
            {
                this.commandData = commandData;
                UIApplication uiApp = commandData.Application;
                UIDocument uidoc = uiApp.ActiveUIDocument;
                Document doc = uiApp.ActiveUIDocument.Document;
                this.doc = doc;
                var activeView = doc.ActiveView;

                List<Element> collection1 = new List<Element>();
                List<Level> levels = new List<Level>();
                int AllLevel = Class1.Getinfo_Level(doc, out levels);

                Autodesk.Revit.UI.Selection.Selection selection = uiApp.ActiveUIDocument.Selection;


                ICollection<ElementId> selectedIds = selection.GetElementIds();
                // Если ничего не выбрано, то  элемент под мышкой тоже не считаем. 
                // Даже если курсор с пиктограммой выбора
                StringBuilder HeshCod = new StringBuilder();
                List<Element> selection_1 = new List<Element>();

                List<ElementId> selection_0 = new List<ElementId>();
                List<BruttoWall> walls = new List<BruttoWall>();
                // With a selection, only selected elements whose ABC text passes
                // ExistABCForRecompositor are kept; with an empty selection this loop does nothing
                // and the dialog below chooses the source.
                foreach (ElementId element_Id in selectedIds)
                {
                    Element element = doc.GetElement(element_Id);
                    if (ExistABCForRecompositor(element))
                    {
                        selection_0.Add(element.Id);
                    }
                }

                if (selectedIds.Count == 0)
                {
                    TaskDialog winFormsDialog2 = new TaskDialog("Диалог");
                    winFormsDialog2.TitleAutoPrefix = false;
                    winFormsDialog2.Title = "АВС";
                    winFormsDialog2.AllowCancellation = true;
                    winFormsDialog2.VerificationText =
                        "Выгрузить все элементы, включая видимые не только на 3d виде";
                    winFormsDialog2.MainContent = "Экспорт в АВС-Рекомпозитор всех элементов проекта";
                    winFormsDialog2.CommonButtons = TaskDialogCommonButtons.Yes | TaskDialogCommonButtons.No;
                    TaskDialogResult tResult2 = winFormsDialog2.Show();
                    bool confirmSettings2 = winFormsDialog2.WasVerificationChecked();
                    // AllowCancellation lets the dialog be closed with Cancel, which ends the
                    // command as Cancelled before anything is collected.
                    if (tResult2 == TaskDialogResult.Cancel)
                    {
                        return Result.Cancelled;
                    }

                    if (tResult2 == TaskDialogResult.Yes)
                    {
                        try
                        {
                            // The verification box chooses the source: checked gathers ids from
                            // sheet views and printable plans, unchecked takes only elements of
                            // the active view.
                            if (confirmSettings2)
                            {
                                selection_0 = GetElementsIDFromAllPlansForRecompos(doc).ToList();
                            }
                            else
                            {
                                selection_0 = GetAllElementsActiveViewWithABC(doc).ToList();
                            }
                        }
                        catch (Exception ex)
                        {
                            return Result.Cancelled;
                        }
                    }
                    else if (tResult2 == TaskDialogResult.No)
                    {
                        return Result.Succeeded;
                    }
                    winFormsDialog2.Dispose();
                }

                // Distinct removes repeats, for example an assembly instance added to the
                // active-view list both by the view collector and by the assembly pass.
                List<ElementId> elements1 = selection_0.Distinct().ToList();
                // An empty list after filtering means no element has usable ABC text, so the
                // command stops here and writes no file.
                if (elements1.Count == 0)
                {
                    MessageBox.Show("Нет видимых элементов с корректно заполненным параметром АВС", "АВС");
                    return Result.Succeeded;
                }


                string outPath = string.Empty;
                string cellEnd = string.Empty;
                cellEnd = elements1.Count.ToString();
                // The count is shown twice, first as a plain message and then in the confirmation
                // dialog; the word ending comes from Class1.GetStringEnd.
                MessageBox.Show("Будет выгружено: " + cellEnd +
                    " элемент" + Class1.GetStringEnd(cellEnd), "Сметная система АВС");
                TaskDialog winFormsDialog = new TaskDialog("Диалог");
                winFormsDialog.TitleAutoPrefix = false;
                winFormsDialog.Title = "АВС";
                winFormsDialog.AllowCancellation = true;
                // The checkbox result is kept in confirmSettings and read only after the XML is
                // written, to decide whether to hide the exported elements.
                winFormsDialog.VerificationText = "Скрыть элементы после выгрузки";
                winFormsDialog.MainContent = "Будет выгружено: " + cellEnd + " элемент" + Class1.GetStringEnd(cellEnd);
                winFormsDialog.CommonButtons = TaskDialogCommonButtons.Yes | TaskDialogCommonButtons.No;
                TaskDialogResult tResult = winFormsDialog.Show();
                bool confirmSettings = winFormsDialog.WasVerificationChecked();
                // Choosing No ends the command as Succeeded with no file written.
                if (tResult == TaskDialogResult.No)
                {
                    return Result.Succeeded;
                }
                winFormsDialog.Dispose();



                // A false return from the native dialog is treated as the user cancelling.
                bool succesDialog = ABC_SHOW_SAVE_DIALOG("rcfr", out IntPtr OutputP);
                if (!succesDialog)
                {
                    return Result.Cancelled;
                }
                outPath = Marshal.PtrToStringAuto(OutputP);
                // An empty or blank path ends the command as Succeeded with no file written.
                if (string.IsNullOrEmpty(outPath) | string.IsNullOrWhiteSpace(outPath))
                {
                    return Result.Succeeded;
                }


                Stopwatch stopwatch = new Stopwatch();
                stopwatch = Stopwatch.StartNew();

                double CountElements = 0;
                double tenpercent = 0;


                // The Revit main window handle lets PropSOLMEREN.SetStatusText write progress into
                // the status bar while the loop runs.
                IntPtr main_wnd = Process.GetCurrentProcess().MainWindowHandle;
                PropSOLMEREN.SetStatusText(main_wnd, "Будет обработано:" + cellEnd +
                    " элемент" + Class1.GetStringEnd(cellEnd) + ". Дождитесь окончания процесса.");


                // Used only in the hiding step, where SetIsHide must return true for an element
                // before its id is passed to HideElements.
                HiddenElements hiddentElements = new HiddenElements();
                Guid id = Guid.Parse("be5a7083-1510-40b2-a346-8e3ddb9dc1dc");
                // Read once before the loop because the same parameter list is matched against
                // every element's ABC text.
                parameters = Class1.GetListUresParams(doc);
                try
                {
                    // Each pass either defers a gross wall, skips the element, or turns every
                    // '?'-separated code into an Item; an exception anywhere in one element's pass
                    // only adds its id to Err and moves on.
                    foreach (ElementId selectedId in elements1)
                    {
                        string err = string.Empty;
                        string cost = string.Empty;
                        // Default work level handed to CollectParametersForABC; it becomes "1"
                        // only for the category and keyword cases tested below.
                        string lvlWork = "высота";
                        Element _el = null;

                        try
                        {

                            _el = doc.GetElement(selectedId);
                            Element el = doc.GetElement(selectedId);
                            IList<CompoundStructureLayer> layers;

                            bool isCompound = SetABCMain.IsMultiLayers(doc, el, out layers);
                            var value = Class1.GetStringParameterABC(el);
                            BuiltInCategory builtParams = SetABCMain.GetBuiltInCategory(el.Category);

                            // Walls whose ABC text mentions "брутто" or "опалубки" are not
                            // exported here; they are stored with their text and measured later by
                            // GetBruttoWall, and continue also skips the progress count for them.
                            if (builtParams == BuiltInCategory.OST_Walls)
                            {
                                if (value.Contains("брутто") || value.Contains("опалубки"))
                                {
                                    BruttoWall bruttoWalls = new BruttoWall();
                                    bruttoWalls.estimate = value;
                                    bruttoWalls.el = el;

                                    walls.Add(bruttoWalls);
                                    continue;
                                }
                            }
                            // For walls and floors, text mentioning "опалубки" or "арматуры"
                            // switches the work level to "1"; for doors and windows, text
                            // mentioning "площадь проема" in any letter case does.
                            if (builtParams == BuiltInCategory.OST_Walls ||
                                builtParams == BuiltInCategory.OST_Floors)
                            {
                                if (value.Contains("опалубки") || value.Contains("арматуры"))
                                    lvlWork = "1";
                            }
                            else if (builtParams == BuiltInCategory.OST_Doors ||
                                    builtParams == BuiltInCategory.OST_Windows)
                            {
                                if (value.ToLower().Contains("площадь проема"))
                                    lvlWork = "1";
                            }
                            // The negated test is true for walls or structural foundations, and
                            // the second test adds structural columns, so for those three
                            // categories text mentioning "арматуры" sets the work level to "1".
                            if (!(builtParams != BuiltInCategory.OST_Walls && builtParams != BuiltInCategory.OST_StructuralFoundation)
                                || builtParams == BuiltInCategory.OST_StructuralColumns)
                            {
                                if (value.Contains("арматуры")) lvlWork = "1";
                            }

                            try
                            {
                                // If collecting the element's parameters throws, the element is
                                // skipped without an entry in Err.
                                cost = Class1.CollectParametersForABC(commandData, el, false, lvlWork, Class1.Action.export);
                            }
                            catch (Exception ex)
                            {
                                continue;

                            }

                            string userParams = string.Empty;
                            string userParamsDescription = string.Empty;
                            // Builds two strings per element: userParamsDescription collects the
                            // text of every configured parameter named in the ABC text and is
                            // appended to cost, while userParams collects the
                            // "{примечание}"-marked parameters joined by "||" for the UserParams
                            // attribute.
                            foreach (string param in parameters)
                            {
                                string str = string.Empty;
                                string p = param;

                                // The "{сумма}" marker is removed before matching, so an entry
                                // "Вес {сумма}" is looked up as "Вес".
                                if (p.Contains("{сумма}"))
                                {
                                    p = p.Replace("{сумма}", "").Trim();
                                }
                                // Matching is case-insensitive on both sides; str stays empty when
                                // the parameter is not named in the ABC text.
                                if (value.ToLower().Contains(p.ToLower().Trim()))
                                {
                                    str = Class1.GetUserParameterForExport(el, p, cost);
                                    userParamsDescription += str;
                                }
                                // For a note parameter, a value already found above is reused;
                                // otherwise it is fetched anyway, and an empty result is written
                                // as the parameter name followed by "=нет значения".
                                if (param.ToLower().Contains("{примечание}"))
                                {
                                    p = p.Replace("{примечание}", "").Trim();
                                    p = p.Replace("{Примечание}", "").Trim();
                                    if (!string.IsNullOrEmpty(str))
                                    {
                                        userParams += str + "||";
                                    }
                                    else
                                    {
                                        string valueUserParameter = Class1.GetUserParameterForExport(el, p, cost).Trim();
                                        if (!string.IsNullOrEmpty(valueUserParameter)) userParams = userParams.Trim() + valueUserParameter + "||";
                                        else userParams = userParams.Trim() + p + "=нет значения" + "||";
                                    }
                                }


                            }
                            // Drops the trailing separator, so "A=1||B=2||" becomes "A=1||B=2".
                            if (!string.IsNullOrEmpty(userParams)) userParams = userParams.Substring(0, userParams.Length - 2);
                            // The matched parameter texts are appended to cost, which
                            // GetValueParameterFromRevitAlias receives for every code of this
                            // element.
                            cost += userParamsDescription;

                            // An element with empty ABC text produces no items, although its
                            // parameters have already been collected.
                            if (String.IsNullOrEmpty(value))
                            {
                                continue;
                            }
                            string shortname = el.Name;
                            string sourceElementId = el.Id + "";
                            string uniqueIdNative = el.UniqueId + "";
                            string sourceIDNative = string.Empty;
                            // The IFC GUID comes from the built-in parameter when the element has
                            // it, otherwise from a parameter named "IfcGuid"; with neither, the
                            // attribute is written empty.
                            var sourceIDNative_ = el.get_Parameter(BuiltInParameter.IFC_GUID);
                            if (sourceIDNative_ == null) sourceIDNative_ = el.LookupParameter("IfcGuid");
                            if (sourceIDNative_ != null)
                                sourceIDNative = sourceIDNative_.AsString();

                            string layerWork = string.Empty;
                            string addressVal = string.Empty;



                            char ch = '?';

                            // Codes follow each '?', and the loop starts at index 1 so text before
                            // the first '?' is ignored; for "x?A*1?B*2" the pieces are "x", "A*1"
                            // and "B*2", giving up to two items.
                            string[] mass = value.Split(ch);
                            int itemsBefore = Items.Count;
                            for (int i = 1; i < mass.Count(); i++)
                            {
                                Item item = new Item();
                                string matherial = string.Empty;
                                string Norms = mass[i];
                                // "#ПОПРАВКА" and "#)" are replaced by placeholders so the '#'
                                // they contain is absent while the result is parsed for the "#@"
                                // layer marker; Code and Aliases below put the originals back.
                                string normaCode = Norms.Replace("#ПОПРАВКА", "ППОПРАВКА").
                                    Replace("#)", "UU");
                                string mainValue = Class1.GetValueParameterFromRevitAlias(commandData, el, normaCode, out err, cost);

                                // A code that yields no value is logged with the element id and
                                // the helper's message, and only that code is skipped.
                                if (string.IsNullOrEmpty(mainValue))
                                {
                                    Err.Append("\n" + (selectedId) + "  " + err);
                                    continue;
                                }
                                // Text after the first '$' in the result is the material; without
                                // '$', the material is read from the element through
                                // Class1.Get_material_Elem.
                                int i_ = mainValue.IndexOf('$');
                                if (i_ != -1)
                                    matherial = mainValue.Substring(i_ + 1);
                                else
                                    matherial = Class1.Get_material_Elem(doc, el);
                                if (string.IsNullOrEmpty(matherial))
                                    item.Matherial = string.Empty;
                                else
                                {
                                    item.Matherial = matherial;
                                }

                                string numberLayer = string.Empty;

                                // A layer number sits between the last '#' before "#@" and the
                                // "#@" itself; for "КОД#2#@..." it is "2" and mainValue is cut to
                                // "КОД", which also drops any '$' part after it.
                                int lvl = mainValue.IndexOf("#@");
                                if (lvl != -1)
                                {
                                    int p = mainValue.LastIndexOf("#", lvl - 1);
                                    if (p != -1)
                                    {
                                        numberLayer = mainValue.Substring(p + 1, lvl - p - 1);
                                        mainValue = mainValue.Remove(p);
                                        // A layer value is kept if it is shorter than four
                                        // characters or contains '!'; anything else, and the
                                        // no-marker case, becomes "-1".
                                        if (numberLayer.Length < 4 || numberLayer.Contains("!"))
                                            item.NumberLayer = numberLayer;
                                        else
                                            item.NumberLayer = "-1";
                                    }
                                }
                                else
                                {
                                    item.NumberLayer = "-1";
                                }


                                // When no layer marker removed it, the '$' material part is cut
                                // off together with the character just before '$'.
                                if (mainValue.Contains('$'))
                                {
                                    i_ = mainValue.IndexOf('$');
                                    mainValue = mainValue.Substring(0, i_ - 1);
                                }

                                item.Code = mainValue.Replace("UU", "#)").
                                    Replace("ППОПРАВКА", "#ПОПРАВКА").Trim();

                                // Aliases is the code text up to and including its first '*'; with
                                // no '*', IndexOf gives -1, the length becomes 0 and Aliases is
                                // empty.
                                item.Aliases = normaCode.Substring(0, normaCode.IndexOf('*') + 1).
                                    Replace("UU", "#)").
                                    Replace("ППОПРАВКА", "#ПОПРАВКА").Trim();

                                item.Id = sourceElementId;
                                item.ShortName = shortname;
                                // Every item is written with LevelType "5"; GetItemWalls uses the
                                // same value.
                                item.LevelType = "5";


                                // Address and LayerName come from the element's level, or from its
                                // host for reinforcement, so every item of one element gets the
                                // same pair.
                                GetAdressLayerName(el, out layerWork, out addressVal);
                                item.Address = addressVal;
                                item.LayerName = layerWork;
                                item.FullName = GetNameFull(el);
                                item.BIM_UID = uniqueIdNative;
                                item.IFC_Guid = sourceIDNative;
                                item.UserParams = userParams;
                                Items.Add(item);
                            }
                            // Integer division sets the status step: 25 elements give a step of 2,
                            // so progress is shown when the counter reaches 0, 2, 4 and so on;
                            // under 10 elements the step is 0 and only the first counted element
                            // updates the status.
                            double s = elements1.Count / 10;
                            if (CountElements == tenpercent)
                            {
                                // DoEvents lets the status bar repaint during this long
                                // synchronous loop.
                                System.Windows.Forms.Application.DoEvents();
                                PropSOLMEREN.SetStatusText(main_wnd, "Обработано " + Math.Round(((double)tenpercent / elements1.Count) * 100).ToString() + " %.");
                                tenpercent += Math.Round(s);
                            }




                            // Only elements that reach this point are counted, so skipped elements
                            // and deferred gross walls shift when the progress text appears.
                            CountElements += 1;


                            // An element none of whose codes gave an item is not exported.
                            if (Items.Count > itemsBefore) Elm_ID.Add(selectedId);


                        }
                        catch (Exception ex)
                        {
                            // The id is recorded without a message, unlike the per-code failures
                            // above.
                            Err.Append("\n" + (selectedId));
                        }
                    }
                    List<Item> itemsBruttoWalls = new List<Item>();
                    // Runs after the loop so every deferred wall is measured in one temporary
                    // transaction; on failure the items already made are still kept.
                    bool IsGetBruttoWords = GetBruttoWall(walls, out itemsBruttoWalls);
                    Items.AddRange(itemsBruttoWalls);
                    // The gross walls the pass did not reach go into the report.
                    if (!IsGetBruttoWords)
                        foreach (var wall in walls.Where(w => !Elm_ID.Contains(w.el.Id))) Err.Append("\n" + wall.el.Id);
                    


                    // DataListCount is the number of candidate ids, not the number of items or of
                    // elements actually exported.
                    Data data = new Data();


                    data.Items = Items;
                    data.Source = doc.PathName;
                    data.Name = "Здание";
                    data.DataListCount = elements1.Count.ToString();
                    data.InputType = "2";
                    data.SyncName = string.Empty;



                    SourceInformation sourceInformation = new SourceInformation();
                    sourceInformation.data = data;

                    // The project name is the text after the last backslash of the document path,
                    // so "dir\\model.rvt" gives "model.rvt", and an unsaved document with an empty
                    // path gives an empty name.
                    string uuu = doc.PathName;
                    int position = uuu.LastIndexOf("\\");
                    string valueRes = uuu.Substring(position + 1);

                    ABC_Recomposer abC_Recomposer = new ABC_Recomposer();
                    abC_Recomposer.ProjectName = valueRes;
                    string version = VersionRevit.GetVersion();
                    abC_Recomposer.version = version;

                    ABC_Recomposer_Document abC_Recomposer_Document = new ABC_Recomposer_Document();
                    abC_Recomposer_Document.abc_Recomposer = abC_Recomposer;
                    abC_Recomposer_Document.sourceInformation = sourceInformation;



                    // The file is written before any hiding, so an exception while writing skips
                    // the hiding step and lands in the catch blocks below.
                    WriteXmlFile(outPath, abC_Recomposer_Document, doc);




                    // Hiding runs only when at least one element was exported and the user ticked
                    // the box in the confirmation dialog.
                    if (Elm_ID.Count == 0)
                    {
                        MessageBox.Show("Не удалось выгрузить ни один объект", "ABC");
                    }
                    else if (confirmSettings && Elm_ID.Count != 0)
                    {
                        // Elements whose ABC text is "@@@" are added to the candidates, so they
                        // are hidden too when they can be.
                        Elm_ID.AddRange(elemensIDSetted);
                        TransactionStatus tss;
                        Transaction hideElementsTransaction = new Transaction(doc, "Скрыть");

                        hideElementsTransaction.Start();
                        List<ElementId> elementsIdForStorageHided = new List<ElementId>();
                        List<ElementId> elementsIdNotHide = new List<ElementId>();
                        try
                        {
                            // Each id is hidden directly when the active view allows it; a model
                            // group that cannot be hidden as a whole has each of its members with
                            // an ABC category hidden instead.
                            foreach (var id1 in Elm_ID)
                            {
                                Element el4 = doc.GetElement(id1);
                                if (el4.CanBeHidden(activeView))
                                {
                                    if (hiddentElements.SetIsHide(doc.GetElement(id1), true))
                                    {
                                        elementsIdForStorageHided.Add(id1);
                                    }
                                }
                                else
                                {
                                    // Category ids are compared through their integer value
                                    // against the built-in model-group category.
                                    if (el4.Category.Id.Value  == (int)BuiltInCategory.OST_IOSModelGroups)
                                    {
                                        Group group = el4 as Group;
                                        IList<ElementId> groupElementsIds = group.GetMemberIds();
                                        foreach (ElementId groupElementsId in groupElementsIds)
                                        {
                                            Element groupElement = doc.GetElement(groupElementsId);
                                            if (groupElement.Category != null)
                                                if (CategoriesABC.IsCategoryABC(groupElement.Category))
                                                    if (groupElement.CanBeHidden(activeView))
                                                    {
                                                        if (hiddentElements.SetIsHide(groupElement, true))
                                                        {
                                                            elementsIdForStorageHided.Add(groupElementsId);
                                                        }
                                                    }
                                        }

                                    }
                                }

                            }
                            // HideElements is called once with all collected ids, and the same ids
                            // are stored in the document as a comma-separated string through
                            // DataLastElementsHide.
                            if (elementsIdForStorageHided.Count() != 0)
                            {
                                activeView.HideElements(elementsIdForStorageHided);
                                DataLastElementsHide dataLastElementsHide = new DataLastElementsHide(doc);
                                string hideElementStr = string.Join(", ", elementsIdForStorageHided);
                                dataLastElementsHide.WriteListHide(hideElementStr);
                            }
                            else
                            {
                                MessageBox.Show("Нет элементов для скрытия после выгрузки", "ABC");
                            }

                        }
                        catch (Exception ex)
                        {
                            // The error status set here is replaced by Commit's result below, so
                            // changes made before the exception are still committed.
                            MessageBox.Show("Не удалось скрыть обработанные элементы " + ex.Message, "ABC");
                            tss = TransactionStatus.Error;
                        }

                        tss = hideElementsTransaction.Commit();
                        // A commit that does not report Committed is followed by a rollback and a
                        // message.
                        if (tss != TransactionStatus.Committed)
                        {
                            MessageBox.Show("Не удалось скрыть обработанные элементы", "ABC");
                            hideElementsTransaction.RollBack();
                        }
                    }
                }
                catch (Autodesk.Revit.Exceptions.InvalidObjectException ex)
                {
                    MessageBox.Show("Выгрузка не выполнена: " + ex.Message, "ABC");
                    return Result.Cancelled;
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Выгрузка не выполнена: " + ex.Message, "ABC");
                    return Result.Cancelled;
                }
                finally
                {
                    // Runs on success and on the caught failures above, so failed ids collected
                    // before an exception are still offered for saving.
                    string er_str = Err.ToString();
                    if (er_str != string.Empty)
                    {
                        System.Windows.Forms.DialogResult result = MessageBox.Show(
                            "Не удалось выгрузить некоторые элементы.\nСохранить информацию о невыгруженных элементах в текстовом файле?",
                            "АВС Экспорт",
                            MessageBoxButtons.YesNo,
                            MessageBoxIcon.Warning);

                        if (result == System.Windows.Forms.DialogResult.Yes)
                        {
                            try
                            {
                                // Class1.SaveTextToFile receives the full report, with one failed
                                // id per line.
                                Class1.SaveTextToFile(er_str);
                            }
                            catch (System.Exception ex)
                            {
                                MessageBox.Show("Файл с невыгруженными элементами не записан", "ABC");
                            }
                        }
                        if (result == System.Windows.Forms.DialogResult.No) { er_str = string.Empty; }
                    }
                }
                // Elapsed time is shown in whole seconds by integer division, so 2500 ms shows as
                // 2.
                stopwatch.Stop();

                // The count shown is the number of candidate elements, including those that failed
                // or were skipped.
                MessageBox.Show(string.Format(
                    "Обработано {0} элементов модели за {1} секунд",
                    elements1.Count.ToString(),
                    (stopwatch.ElapsedMilliseconds / 1000).ToString()), "ABC");

                elements1.Clear();

                return Result.Succeeded;
                
            }
            catch (Autodesk.Revit.Exceptions.OperationCanceledException)
            {
                return Result.Cancelled;
            }
            catch (System.Exception ex)
            {
                return Result.Cancelled;
            }

        }









        /// <summary>
        /// Альтернативный способ получения id из всех видов и шкетчей.
        /// </summary>
        /// <param name="doc"> Текущий документ</param>
        public IEnumerable<ElementId> GetElementsIdsFromAllSheetsPlan(Document doc)
        {
            // The start list is Class1's own active-view search, not the instance method of the
            // same name, and it is extended in place so ids stay unique.
            List<ElementId> first = Class1.GetAllElementsActiveViewWithABC(doc).ToList();
            // Collects, for each sheet, the views placed on it, then keeps every non-type element
            // in those views whose category passes CategoriesABC.IsCategoryABC.
            List<ViewSheet> sheets = new FilteredElementCollector(doc).OfClass(typeof(ViewSheet)).Cast<ViewSheet>().ToList();
            foreach (ViewSheet viewSheet in sheets)
            {
                ISet<ElementId> idsViewPlan = viewSheet.GetAllPlacedViews();
                foreach (ElementId pl in idsViewPlan)
                {
                    try
                    {
                        // A view that cannot be collected throws inside this try, and its catch
                        // skips just that view.
                        IEnumerable<Element> elementsInView = new FilteredElementCollector(doc, pl).WhereElementIsNotElementType().Where(v => CategoriesABC.IsCategoryABC(SetABCMain.GetBuiltInCategory(v.Category)));
                        foreach (Element element in elementsInView)
                        {
                            ElementId id = element.Id;
                            // List.Contains keeps the result free of repeats at the cost of a
                            // linear search for each added id.
                            if (first.Contains(id)) continue;
                            else
                                first.Add(id);
                        }
                    }
                    catch (Exception ex) { }
                }
            }

            // A second pass covers plan views that are not on sheets, taking every plan view whose
            // CanBePrinted is true.
            var viewsPlan = new List<Type>()
            {
                typeof(ViewPlan)
            };


            ElementMulticlassFilter views = new ElementMulticlassFilter(viewsPlan);
            IEnumerable<View> views1 =
                new FilteredElementCollector(doc).
                WherePasses(views).
                Cast<View>().
                Where(v => v.CanBePrinted);
            foreach (View view in views1)
            {
                string nameView = doc.GetElement(view.Id).Name;
                try
                {
                    // Ids come from a view-scoped collector, so only elements the plan view shows
                    // are considered.
                    var ids = new FilteredElementCollector(doc, view.Id).
                    WhereElementIsNotElementType().
                    ToElementIds();
                    foreach (ElementId id in ids)
                    {
                        Element ele = doc.GetElement(id);
                        if (!CategoriesABC.IsCategoryABC(ele.Category)) continue;
                        else
                        {
                            if (first.Contains(id)) continue;

                            first.Add(id);
                        }
                    }
                }
                catch (Exception ex) { }
            }

            IEnumerable<ElementId> listIdsResult = first;


            return listIdsResult;
        }


        /// <summary>
        /// Альтернативный способ получения id из всех видов и шкетчей.
        /// Только с ABC
        /// </summary>
        /// <param name="doc"> Текущий документ</param>
        public IEnumerable<ElementId> GetElementsIDFromAllPlansForRecompos(Document doc)
        {
            // Same search as GetElementsIdsFromAllSheetsPlan, except that ids found in sheet and
            // plan views are added only when ExistABCForRecompositor accepts them; the starting
            // active-view list is taken as returned.
            List<ElementId> first = Class1.GetAllElementsActiveViewWithABC(doc).ToList();
            List<ViewSheet> sheets = new FilteredElementCollector(doc).OfClass(typeof(ViewSheet)).Cast<ViewSheet>().ToList();
            foreach (ViewSheet viewSheet in sheets)
            {
                ISet<ElementId> idsViewPlan = viewSheet.GetAllPlacedViews();
                foreach (ElementId pl in idsViewPlan)
                {
                    try
                    {
                        IEnumerable<Element> elementsInView = new FilteredElementCollector(doc, pl).WhereElementIsNotElementType().Where(v => CategoriesABC.IsCategoryABC(SetABCMain.GetBuiltInCategory(v.Category)));
                        foreach (Element element in elementsInView)
                        {
                            ElementId id = element.Id;
                            if (first.Contains(id)) continue;
                            else
                            {
                                // Calling ExistABCForRecompositor also records "@@@" elements in
                                // elemensIDSetted, so this search affects the later hiding step.
                                if (!ExistABCForRecompositor(element)) continue;
                                first.Add(id);
                            }
                        }
                    }
                    catch (Exception ex) { }
                }
            }

            var viewsPlan = new List<Type>()
            {
                typeof(ViewPlan)
            };


            ElementMulticlassFilter views = new ElementMulticlassFilter(viewsPlan);
            IEnumerable<View> views1 =
                new FilteredElementCollector(doc).
                WherePasses(views).
                Cast<View>().
                Where(v => v.CanBePrinted);
            foreach (View view in views1)
            {
                string nameView = doc.GetElement(view.Id).Name;
                try
                {
                    // Plan views come from the same printable-plan filter as in the sheet-only
                    // method above.
                    var ids = new FilteredElementCollector(doc, view.Id).
                    WhereElementIsNotElementType().
                    ToElementIds();
                    foreach (ElementId id in ids)
                    {
                        Element ele = doc.GetElement(id);
                        if (!CategoriesABC.IsCategoryABC(ele.Category)) continue;
                        else
                        {
                            if (first.Contains(id)) continue;
                            // Elements without usable ABC text are skipped after the category
                            // check, so the "@@@" side effect applies only to elements of ABC
                            // categories here.
                            if (!ExistABCForRecompositor(ele)) continue;
                            first.Add(id);
                        }
                    }
                }
                catch (Exception ex) { }
            }

            IEnumerable<ElementId> listIdsResult = first;


            return listIdsResult;
        }



        public IEnumerable<ElementId> GetAllElementsActiveViewWithABC(Document doc)
        {
            View view = doc.ActiveView;
            // The Where runs when ToList is called and keeps elements of the active view that have
            // usable ABC text, a category, and a category accepted by CategoriesABC.IsCategoryABC;
            // the ABC check comes first, so "@@@" elements are recorded even if they have no
            // category.
            IEnumerable<ElementId> first = new FilteredElementCollector(doc, view.Id).ToElementIds()
               .Where(e => ExistABCForRecompositor(doc.GetElement(e)) &&
               doc.GetElement(e).Category != null &&
               CategoriesABC.IsCategoryABC(SetABCMain.GetBuiltInCategory(doc.GetElement(e).Category)));
            var list = first.ToList();
            // Assembly instances are then taken from the whole document and added when the active
            // view's temporary hide/isolate mode shows them and Class1.ExistABC accepts them; one
            // may already be in the list, and Execute's Distinct removes such repeats.
            ElementClassFilter filter = new ElementClassFilter(typeof(AssemblyInstance));
            FilteredElementCollector collector = new FilteredElementCollector(doc);
            ICollection<Element> collection = collector.WherePasses(filter).ToElements();

            foreach (Element elem in collection)
            {
                if (view.IsElementVisibleInTemporaryViewMode(TemporaryViewMode.TemporaryHideIsolate, elem.Id))
                    if (Class1.ExistABC(elem)) list.Add(elem.Id);
            }

            return list;
        }






        /// <summary>
        /// Метод проверят существует ли в экземпляре параметр ABC
        /// </summary>
        /// <param name="el"> Элемент для проверки</param>
        public bool ExistABCForRecompositor(Element el)
        {
            string abcvalue = string.Empty;
            ABCForDataStorage aBCForDataStorage = new ABCForDataStorage();
            // The ABC text is read through ABCForDataStorage rather than directly from a
            // parameter.
            abcvalue = aBCForDataStorage.GetTextABC(el);
            // Empty or whitespace-only text rejects the element.
            if (string.IsNullOrEmpty(abcvalue) || string.IsNullOrWhiteSpace(abcvalue)) { return false; }
            else if (abcvalue == "@@@") // не скрывать! Это только для видов для указания что не заполнен
            {
                // "@@@" also rejects the element, and its id is remembered in elemensIDSetted;
                // repeated checks of the same element add it again.
                elemensIDSetted.Add(el.Id);
                return false;
            }
            else
                return true;
        }


        private static void WriteXmlFile(string filename, ABC_Recomposer_Document abc_Recomposer_document, Document doc)
        {
            // Builds the whole file in memory: an XML 1.0 declaration, then a root
            // ABC_Recomposer_Document holding ABC_Recomposer with ProjectName and version, then
            // SourceInformation wrapping Data and its Item elements.
            XmlDocument doc1 = new XmlDocument();
            XmlDeclaration xmldecl;
            xmldecl = doc1.CreateXmlDeclaration("1.0", null, null);
            doc1.AppendChild(xmldecl);

            // Elements are created first and attached in order, so ABC_Recomposer comes before
            // SourceInformation in the output and any imported EstimateInformation nodes come
            // last.
            XmlElement ABC_Recomposer_Document = doc1.CreateElement("ABC_Recomposer_Document");

            XmlElement Abc_Recomposer = doc1.CreateElement("ABC_Recomposer");

            XmlAttribute ProjectName = doc1.CreateAttribute("ProjectName");
            ProjectName.InnerText = abc_Recomposer_document.abc_Recomposer.ProjectName;
            Abc_Recomposer.Attributes.Append(ProjectName);

            XmlAttribute version = doc1.CreateAttribute("version");
            version.InnerText = abc_Recomposer_document.abc_Recomposer.version;
            Abc_Recomposer.Attributes.Append(version);

            ABC_Recomposer_Document.AppendChild(Abc_Recomposer);

            XmlElement Data = doc1.CreateElement("Data");

            XmlAttribute source = doc1.CreateAttribute("Source");
            source.InnerText = abc_Recomposer_document.sourceInformation.data.Source;
            Data.Attributes.Append(source);

            XmlAttribute dataListCount = doc1.CreateAttribute("DataListCount");
            dataListCount.InnerText = abc_Recomposer_document.sourceInformation.data.DataListCount;
            Data.Attributes.Append(dataListCount);

            XmlAttribute name = doc1.CreateAttribute("Name");
            name.InnerText = abc_Recomposer_document.sourceInformation.data.Name;
            Data.Attributes.Append(name);

            XmlAttribute inputType = doc1.CreateAttribute("InputType");
            inputType.InnerText = abc_Recomposer_document.sourceInformation.data.InputType;
            Data.Attributes.Append(inputType);

            XmlAttribute syncName = doc1.CreateAttribute("SyncName");
            syncName.InnerText = abc_Recomposer_document.sourceInformation.data.SyncName;
            Data.Attributes.Append(syncName);

            // Each Item becomes one element with 13 attributes taken from its properties, in the
            // fixed order below; Id is written under the name "ID" and IFC_Guid under "IFC_GUID".
            foreach (Item item in abc_Recomposer_document.sourceInformation.data.Items)
            {
                XmlElement Item = doc1.CreateElement("Item");

                XmlAttribute Aliases = doc1.CreateAttribute("Aliases");
                Aliases.InnerText = item.Aliases;
                Item.Attributes.Append(Aliases);

                XmlAttribute code = doc1.CreateAttribute("Code");
                code.InnerText = item.Code;
                Item.Attributes.Append(code);

                XmlAttribute fullName = doc1.CreateAttribute("FullName");
                fullName.InnerText = item.FullName;
                Item.Attributes.Append(fullName);

                XmlAttribute shortName = doc1.CreateAttribute("ShortName");
                shortName.InnerText = item.ShortName;
                Item.Attributes.Append(shortName);

                XmlAttribute levelType = doc1.CreateAttribute("LevelType");
                levelType.InnerText = item.LevelType;
                Item.Attributes.Append(levelType);

                XmlAttribute layerName = doc1.CreateAttribute("LayerName");
                layerName.InnerText = item.LayerName;
                Item.Attributes.Append(layerName);

                XmlAttribute address = doc1.CreateAttribute("Address");
                address.InnerText = item.Address;
                Item.Attributes.Append(address);

                XmlAttribute matherial = doc1.CreateAttribute("Matherial");
                matherial.InnerText = item.Matherial;
                Item.Attributes.Append(matherial);

                XmlAttribute sourceElementId = doc1.CreateAttribute("ID");
                sourceElementId.InnerText = item.Id;
                Item.Attributes.Append(sourceElementId);

                XmlAttribute bim_UID = doc1.CreateAttribute("BIM_UID");
                bim_UID.InnerText = item.BIM_UID;
                Item.Attributes.Append(bim_UID);

                XmlAttribute numberLayer = doc1.CreateAttribute("NumberLayer");
                numberLayer.InnerText = item.NumberLayer;
                Item.Attributes.Append(numberLayer);

                XmlAttribute ifc_Guid = doc1.CreateAttribute("IFC_GUID");
                ifc_Guid.InnerText = item.IFC_Guid;
                Item.Attributes.Append(ifc_Guid);

                XmlAttribute userParams = doc1.CreateAttribute("UserParams");
                userParams.InnerText = item.UserParams;
                Item.Attributes.Append(userParams);


                Data.AppendChild(Item);
            }


            // Data is wrapped in SourceInformation only after all items are attached.
            XmlElement SourceInformation = doc1.CreateElement("SourceInformation");
            SourceInformation.AppendChild(Data);

            ABC_Recomposer_Document.AppendChild(SourceInformation);


            doc1.AppendChild(ABC_Recomposer_Document);


            // Settings stored in the document are read as XML text; an empty result skips the
            // import.
            SettingsDataStorage adnSettingsDataStorageHelper = new SettingsDataStorage(doc);
            string settings = string.Empty;
            settings = adnSettingsDataStorageHelper.Read();
            if (!string.IsNullOrEmpty(settings))
            {
                XmlDocument xmlDocument1 = new XmlDocument();
                // Settings that are not valid XML make LoadXml throw, which Execute reports as a
                // failed export.
                xmlDocument1.LoadXml(settings);
                XmlNodeList currentOptions = xmlDocument1.DocumentElement.ChildNodes;
                foreach (XmlNode node in currentOptions)
                {
                    // Only top-level children named exactly "EstimateInformation" are copied.
                    if (node.Name.Equals("EstimateInformation"))
                    {
                        // ImportNode with deep set copies the node and its subtree into doc1,
                        // since a node from another XmlDocument cannot be appended directly.
                        XmlNode root = doc1.ImportNode(node, true);
                        doc1.DocumentElement.AppendChild(root);
                    }
                }
            }

            // Save writes the finished document to the path chosen in the native dialog.
            doc1.Save(filename);


        }



        private static void GetAdressLayerName(Element elm, out string layerName, out string addressVal)
        {
            StringBuilder builder = new StringBuilder();
            // The category, family and name part is built from the original element, before a
            // rebar element is replaced by its host below.
            string result = "\\" + elm.Category.Name + "\\" + Class1.Show_Name_Family_Full(elm) + "\\" + elm.Name;

            Document doc = elm.Document;

            BuiltInCategory builtInParam = SetABCMain.GetBuiltInCategory(elm.Category);

            // For rebar and fabric reinforcement, the host element supplies the level.
            if (builtInParam == BuiltInCategory.OST_FabricReinforcement || builtInParam == BuiltInCategory.OST_Rebar)
            {
                Element hostRebar = Class1.GetHostRebar(elm);
                if (hostRebar != null) elm = hostRebar;
            }






            // The level is looked for in order: the element's level, its "базовый уровень"
            // parameter, the host's level, the host's "базовый уровень" parameter.
            Level level = Class1.GetLevelInformation(elm);
            string lvl = string.Empty;
            if (level == null)
            {
                Parameter parameter = Class1.Select_Parameter(elm, "базовый уровень");
                if (parameter != null)
                {
                    lvl = parameter.AsValueString();
                }
                else
                {
                    // A hosted instance whose host gives neither a level nor a base-level value
                    // leaves the layer name empty.
                    FamilyInstance familyInstance = elm as FamilyInstance;
                    if (familyInstance != null && familyInstance.Host != null)
                    {
                        Level hostLevel = Class1.GetLevelInformation(familyInstance.Host);
                        if (hostLevel != null)
                        {
                            lvl = hostLevel.Name;
                        }
                        else
                        {
                            Parameter hostParameter = Class1.Select_Parameter(familyInstance.Host, "базовый уровень");
                            if (hostParameter != null)
                            {
                                lvl = hostParameter.AsValueString();
                            }
                        }
                    }
                    else
                    {
                        // Only an element that is not a hosted family instance gets the text "нет
                        // уровня".
                        lvl = "нет уровня";
                    }
                }
                layerName = lvl;
            }
            else
            {
                layerName = level.Name;
            }

            // Address is the layer name followed by the path, for example "Уровень
            // 1\\Стены\\<family text>\\Стена 200".
            builder.Append(layerName);
            builder.Append(result);
            addressVal = builder.ToString();

        }

        private static string GetNameFull(Element elm)
        {
            // Joins the category name and Class1.Show_Name_Family_Full's text with no separator,
            // then a space and the element name.
            StringBuilder builder = new StringBuilder();
            builder.Append(elm.Category.Name);
            builder.Append(string.Empty + Class1.Show_Name_Family_Full(elm));
            builder.Append(" " + elm.Name);
            return builder.ToString();
        }



        /// <summary>
        /// функция для получения количества эл. если стадия многослой. конструкции или нескольких атрибутов
        /// </summary>
        /// <param name="elem">Наш элемент</param>
        /// <param name="LayerWidth"> Ширина слоя</param>
        /// <param name="inf">Итоговый параметр правил</param>
        public static string GetParameterJustMulty(Element elem, string LayerWidth, string inf)
        {


            // Rewrites the text of "Key=value" lines in inf for one layer of width LayerWidth;
            // every key looked up must be followed later by a newline, since the value ends at the
            // next "\n".
            var builtInParams = SetABCMain.GetBuiltInCategory(elem.Category);
            // For floors and roofs, Толщина, Площадь and Объем must all be present; the thickness
            // becomes LayerWidth and the volume becomes area times width over 1000, so area 12.5
            // and width "200" give 2.5.
            if (builtInParams == BuiltInCategory.OST_Floors || builtInParams == BuiltInCategory.OST_Roofs)
            {
                //Блок поиска всех нужных нам данных
                double d = 0;
                // The value starts right after the key, offset 8 being the length of "Толщина=",
                // and runs to the next newline.
                int s = inf.IndexOf("Толщина=");
                int s1 = inf.IndexOf("\n", s);
                var s3 = inf.Substring(s + 8, s1 - s - 8);
                // Replace swaps every occurrence of the old "Толщина=value" text, not only the
                // first.
                inf = inf.Replace("Толщина=" + s3, "Толщина=" + LayerWidth); //замена
                s = inf.IndexOf("Площадь=");
                s1 = inf.IndexOf("\n", s);
                s3 = inf.Substring(s + 8, s1 - s - 8);
                if (!String.IsNullOrEmpty(s3) && Class1.Has_Only_Digital(s3)) d = Convert.ToDouble(s3);
                //Рассчет площади по слою.
                double longth1 = Math.Round(d * Convert.ToDouble(LayerWidth) / 1000, 6);
                //Блок поиска всех нужных нам данных
                s = inf.IndexOf("Объем=");
                // A zero volume, such as from an area that is not all digits, leaves the key with
                // an empty value.
                s1 = inf.IndexOf("\n", s);
                s3 = inf.Substring(s + 6, s1 - s - 6);
                //запись
                if (longth1 != 0)
                {
                    inf = inf.Replace("Объем=" + s3, "Объем=" + longth1.ToString());
                }
                else inf = inf.Replace("Объем=" + s3, "Объем=");
            }





            // Ceilings keep their thickness and only get a volume computed the same way, area
            // times LayerWidth over 1000.
            if (builtInParams == BuiltInCategory.OST_Ceilings)
            {
                double d = 0;
                //Блок поиска всех нужных нам данных
                int s = inf.IndexOf("Площадь=");
                int s1 = inf.IndexOf("\n", s);
                var s3 = inf.Substring(s + 8, s1 - s - 8);
                if (!String.IsNullOrEmpty(s3) && Class1.Has_Only_Digital(s3)) d = Convert.ToDouble(s3);
                double longth1 = Math.Round(d * Convert.ToDouble(LayerWidth) / 1000, 6);
                s = inf.IndexOf("Объем=");
                s1 = inf.IndexOf("\n", s);
                s3 = inf.Substring(s + 6, s1 - s - 6);
                // Volume 0 writes "Объем=" with no number.
                if (longth1 != 0)
                {
                    inf = inf.Replace("Объем=" + s3, "Объем=" + longth1.ToString());
                }
                else inf = inf.Replace("Объем=" + s3, "Объем=");
            }


            // For walls each key is optional; gross area, net area and length are read only when
            // present and all digits, and thickness is replaced by LayerWidth when present.
            if (builtInParams == BuiltInCategory.OST_Walls)
            {
                double d = 0;
                double dd = 0;
                double length = 0;

                string s3 = string.Empty;
                // Offset 15 is the length of "Площадь брутто="; the key "Площадь=" cannot match
                // inside it because of the space.
                int s = inf.IndexOf("Площадь брутто=");
                if (s != -1)
                {
                    int s1 = inf.IndexOf("\n", s);
                    s3 = inf.Substring(s + 15, s1 - s - 15);
                    if (!String.IsNullOrEmpty(s3) && Class1.Has_Only_Digital(s3)) d = Convert.ToDouble(s3);
                }
                s = inf.IndexOf("Площадь=");
                if (s != -1)
                {
                    int s1 = inf.IndexOf("\n", s);
                    s3 = inf.Substring(s + 8, s1 - s - 8);
                    if (!String.IsNullOrEmpty(s3) && Class1.Has_Only_Digital(s3)) dd = Convert.ToDouble(s3);
                }
                s = inf.IndexOf("Длина=");
                if (s != -1)
                {
                    int s1 = inf.IndexOf("\n", s);
                    s3 = inf.Substring(s + 6, s1 - s - 6);
                    if (!String.IsNullOrEmpty(s3) && Class1.Has_Only_Digital(s3)) length = Convert.ToDouble(s3);
                }
                s = inf.IndexOf("Толщина=");
                if (s != -1)
                {
                    int s1 = inf.IndexOf("\n", s);
                    s3 = inf.Substring(s + 8, s1 - s - 8);
                    inf = inf.Replace("Толщина=" + s3, "Толщина=" + LayerWidth);
                }

                double width = 0; //ширина экземпляра
                double totalArea = 0; // общая площадь основания
                // A width that is not all digits stays 0, which empties every derived value below.
                if (Class1.Has_Only_Digital(LayerWidth))
                {
                    width = Convert.ToDouble(LayerWidth);
                }
                // Base area is width times length over 1,000,000, so width 200 and length 5000
                // give 1.
                if (length != 0 && width != 0)
                {
                    totalArea = Math.Round(width * length / 1000000, 6);
                }
                // Offset 18 is the length of "Площадь основания="; a zero base area writes the key
                // with an empty value.
                s = inf.IndexOf("Площадь основания=");
                if (s != -1)
                {
                    int s1 = inf.IndexOf("\n", s);
                    s3 = inf.Substring(s + 18, s1 - s - 18);
                    if (totalArea != 0) inf = inf.Replace("Площадь основания=" + s3, "Площадь основания=" + totalArea.ToString());
                    else inf = inf.Replace("Площадь основания=" + s3, "Площадь основания=");
                }

                double gross = 0; //объем брутто
                double temp = 0; //площадь нетто

                // Gross volume is gross area times width over 1000, so 20 and 200 give 4.
                if (d != 0)
                {
                    if (width != 0)
                    {
                        gross = Math.Round(d * width / 1000, 6);
                    }
                }
                // Offset 13 is the length of "Объем брутто="; the key stays, with an empty value,
                // when no gross volume was derived.
                s = inf.IndexOf("Объем брутто=");
                if (s != -1)
                {
                    int s1 = inf.IndexOf("\n", s);
                    s3 = inf.Substring(s + 13, s1 - s - 13);
                    if (gross != 0) inf = inf.Replace("Объем брутто=" + s3, "Объем брутто=" + gross.ToString());
                    else inf = inf.Replace("Объем брутто=" + s3, "Объем брутто=");
                }
                temp = 0;
                // Net volume uses the net area the same way as gross volume uses the gross area.
                if (width != 0)
                {
                    temp = Math.Round(dd * width / 1000, 6);
                }
                // "Объем=" does not match inside "Объем брутто=", so the two volumes are replaced
                // independently.
                s = inf.IndexOf("Объем=");
                if (s != -1)
                {
                    int s1 = inf.IndexOf("\n", s);
                    s3 = inf.Substring(s + 6, s1 - s - 6);
                    if (temp != 0)
                    {
                        inf = inf.Replace("Объем=" + s3, "Объем=" + temp.ToString());
                    }
                    else inf = inf.Replace("Объем=" + s3, "Объем=");
                }
            }


            return inf;
        }

        public void GetItemWalls(BruttoWall wall, out List<Item> itemOut)
        {
            // 0.09290304 is 0.3048 squared and turns the wall's computed area, read in Revit's
            // internal square feet, into square metres.
            double MQuad = 0.09290304;
            // This value is 0.3048 cubed to many digits, turning computed volumes in cubic feet
            // into cubic metres.
            double MCube = 0.0283168465920000042624748419620269177411206225702976848190482930601984508633258245210837333100057602190399006937622422413634228394531250000000000;
            string Err1 = string.Empty;
            string userParams = string.Empty;
            string cost = string.Empty;
            string layerWork = string.Empty;
            string addressVal = string.Empty;
            string sourceIDNative = string.Empty;
            string matherial = string.Empty;

            var el = wall.el;
            IList<CompoundStructureLayer> layers;
            bool isCompound = SetABCMain.IsMultiLayers(doc, el, out layers);
            var value = wall.estimate;
            // The opening area is gross minus net area in square metres, so 215.28 ft² gross and
            // 193.75 ft² net give about 2.0.
            double brutto = Math.Round((wall.areaGross - wall.areaNet) * MQuad, 6);


            // Parameters are collected with work level "1", and the gross figures are then placed
            // in front of them.
            cost = Class1.CollectParametersForABC(commandData, el, false, "1", Class1.Action.export);
            // Each assignment puts its line in front, so the final text starts with Наличие
            // проемов, then Площадь проемов, Количество проемов, Площадь конструкций опалубки,
            // Объем брутто and Площадь брутто, followed by the collected parameters.
            cost = "Площадь брутто=" + Math.Round(wall.areaGross * MQuad, 6) + "\n" + cost;
            cost = "Объем брутто=" + Math.Round(wall.volumeGross * MCube, 6) + "\n" + cost;
            // Formwork covers both faces of the gross area.
            cost = "Площадь конструкций опалубки=" + Math.Round(wall.areaGross * MQuad * 2, 6) + "\n" + cost;
            // The opening count is the number of inserts FindInserts returned for this wall.
            cost = "Количество проемов=" + wall.countOpening + "\n" + cost;
            cost = "Площадь проемов=" + brutto + "\n" + cost;
            // Openings are counted as present only when their area exceeds 0.000001 square metres,
            // which keeps rounding noise from reading as an opening.
            if (brutto > 0.000001) cost = "Наличие проемов=Да" + "\n" + cost;
            else cost = "Наличие проемов=Нет" + "\n" + cost;
            char ch = '?';
            // Codes are parsed exactly as in Execute's loop, with the same placeholders, '$'
            // material and "#@" layer rules, but with the gross figures in cost.
            string[] mass = value.Split(ch);
            List<Item> items = new List<Item>();
            for (int i = 1; i < mass.Count(); i++)
            {
                Item item = new Item();
                string Norms = mass[i];
                string normaCode = Norms.Replace("#ПОПРАВКА", "ППОПРАВКА").Replace("#)", "UU");
                // A code that yields nothing is logged in the shared Err with the wall id and
                // skipped.
                string mainValue = Class1.GetValueParameterFromRevitAlias(commandData, el, normaCode, out Err1, cost);

                if (string.IsNullOrEmpty(mainValue))
                {
                    Err.Append("\n" + (el.Id) + "  " + Err1);
                    continue;
                }
                int i_ = mainValue.IndexOf('$');
                if (i_ != -1)
                    matherial = mainValue.Substring(i_ + 1);
                else
                    matherial = Class1.Get_material_Elem(doc, el);
                if (string.IsNullOrEmpty(matherial))
                    item.Matherial = string.Empty;
                else
                {
                    item.Matherial = matherial;
                }
                string numberLayer = string.Empty;

                int lvl = mainValue.IndexOf("#@");
                if (lvl != -1)
                {
                    int p = mainValue.LastIndexOf("#", lvl - 1);
                    if (p != -1)
                    {
                        numberLayer = mainValue.Substring(p + 1, lvl - p - 1);
                        mainValue = mainValue.Remove(p);
                        if (numberLayer.Length < 4 || numberLayer.Contains("!"))
                            item.NumberLayer = numberLayer;
                        else
                            item.NumberLayer = "-1";
                    }
                }
                else
                {
                    item.NumberLayer = "-1";
                }
                if (mainValue.Contains('$'))
                {
                    i_ = mainValue.IndexOf('$');
                    mainValue = mainValue.Substring(0, i_ - 1);
                }
                item.Code = mainValue.Replace("UU", "#)").
                    Replace("ППОПРАВКА", "#ПОПРАВКА").Trim();

                item.Aliases = normaCode.Substring(0, normaCode.IndexOf('*') + 1).
                    Replace("UU", "#)").
                    Replace("ППОПРАВКА", "#ПОПРАВКА").Trim();
                var shortname = el.Name;
                string sourceElementId = el.Id + "";
                string uniqueIdNative = el.UniqueId + "";

                var sourceIDNative_ = el.get_Parameter(BuiltInParameter.IFC_GUID);
                if (sourceIDNative_ == null) sourceIDNative_ = el.LookupParameter("IfcGuid");
                if (sourceIDNative_ != null)
                    sourceIDNative = sourceIDNative_.AsString();

                // Gross-wall items are written with empty UserParams, since the configured
                // parameter list is not applied here.
                string userParamsEmpty = string.Empty;
                item.Id = sourceElementId;
                item.ShortName = shortname;
                item.LevelType = "5";

                GetAdressLayerName(el, out layerWork, out addressVal);
                item.Address = addressVal;
                item.LayerName = layerWork;
                item.FullName = GetNameFull(el);
                item.BIM_UID = uniqueIdNative;
                item.IFC_Guid = sourceIDNative;
                item.UserParams = userParamsEmpty;
                items.Add(item);

            }
            // The list may be empty when no code produced a value; the caller adds the wall id to
            // Elm_ID regardless.
            itemOut = items;
        }

        private bool GetBruttoWall(List<BruttoWall> walls, out List<Item> itemsBruttoWalls)
        {
            // Works in two passes: net area and volume and the insert ids are read as the model
            // stands, then all inserts are deleted in a temporary transaction so the same computed
            // parameters give gross values, and the deletion is rolled back.
            List<ElementId> idsDoorsOpenings = new List<ElementId>();
            List<BruttoWall> wWallGross = new List<BruttoWall>();
            List<Item> ItemOut = new List<Item>();
            foreach (var v in walls)
            {
                // These readings are in Revit's internal units; GetItemWalls converts them to
                // metric.
                double areaNetWall = v.el.get_Parameter(BuiltInParameter.HOST_AREA_COMPUTED).AsDouble(); //HOST_AREA_COMPUTED IfcArea
                double volumeNetWall = v.el.get_Parameter(BuiltInParameter.HOST_VOLUME_COMPUTED).AsDouble(); //HOST_VOLUME_COMPUTED IfcVolume

                // An in-place family of the wall category is no Wall and hosts no inserts.
                Wall wall = v.el as Wall;
                // Every inclusion flag is set, and all inserts of all walls are gathered into one
                // list so they can be deleted in a single call.
                IList<ElementId> idsInserts = wall != null ? wall.FindInserts(true, true, true, true) : new List<ElementId>();
                //includeShadows includeDoors includeWindows includeCurtainPanels
                idsDoorsOpenings.AddRange(idsInserts.ToList());
                v.volumeNet = volumeNetWall;
                v.areaNet = areaNetWall;
                v.countOpening = idsInserts.Count;
                wWallGross.Add(v);
            }
            // Started without another transaction open, since Execute calls this only after the
            // element loop and before the hiding transaction.
            Transaction transaction = new Transaction(doc);

            try
            {
                transaction.Start("Temp");
                // Deleting the inserts and regenerating makes HOST_AREA_COMPUTED and
                // HOST_VOLUME_COMPUTED report the walls without openings.
                doc.Delete(idsDoorsOpenings);
                doc.Regenerate();
                StringBuilder str = new StringBuilder();

                // Items are built while the inserts are deleted, so address and level lookups in
                // GetItemWalls also see the changed model.
                foreach (var v in wWallGross)
                {
                    List<Item> item = new List<Item>();
                    double areaGrossWall = v.el.get_Parameter(BuiltInParameter.HOST_AREA_COMPUTED).AsDouble(); //HOST_AREA_COMPUTED IfcArea
                    double volumeGrossWall = v.el.get_Parameter(BuiltInParameter.HOST_VOLUME_COMPUTED).AsDouble(); //HOST_VOLUME_COMPUTED IfcVolume
                    v.volumeGross = volumeGrossWall;
                    v.areaGross = areaGrossWall;
                    GetItemWalls(v, out item);
                    ItemOut.AddRange(item);
                    // A wall is marked exported once it has been measured, even if none of its
                    // codes produced an item.
                    Elm_ID.Add(v.el.Id);

                }
                // SetClearAfterRollback makes failures posted during the temporary deletion be
                // cleared with the rollback instead of reaching the user.
                FailureHandlingOptions options = transaction.GetFailureHandlingOptions();
                transaction.SetFailureHandlingOptions(options.SetClearAfterRollback(true));

                // The rollback restores every deleted insert, so the model ends as it was before
                // the measurement.
                transaction.RollBack();
                itemsBruttoWalls = ItemOut;
                return true;
            }
            catch (Exception)
            {
                // On any exception the deletion is rolled back, items made for earlier walls are
                // still returned, and false makes Execute report the walls missing from Elm_ID.
                transaction.RollBack();
                itemsBruttoWalls = ItemOut;
                return false;
            }
        }


        /// <summary>
        /// One exported row; each property is written as one attribute of an Item element, and a
        /// null property is written as an empty attribute.
        /// </summary>
        public class Item
        {
            public string Aliases { get; set; }
            public string Code { get; set; }
            public string FullName { get; set; }
            public string ShortName { get; set; }
            public string LevelType { get; set; }
            public string LayerName { get; set; }
            public string Address { get; set; }

            public string Matherial { get; set; }
            public string NumberLayer { get; set; }

            public string Id { get; set; }
            public string BIM_UID { get; set; }
            public string IFC_Guid { get; set; }
            public string UserParams { get; set; }
        }

        /// <summary>
        /// Header of the exported data; WriteXmlFile writes the five string properties as
        /// attributes of Data and each entry of Items as a child element.
        /// </summary>
        public class Data
        {
            public string Source { get; set; }
            public string DataListCount { get; set; }
            public string Name { get; set; }
            public string InputType { get; set; }
            public string SyncName { get; set; }
            public List<Item> Items { get; set; } = new List<Item>();
        }


        /// <summary>
        /// Wrapper that WriteXmlFile reaches through to Data.
        /// </summary>
        public class SourceInformation
        {
            public Data data { get; set; }
        }

        public class EstimateInformation
        {
            public List<Item> Items { get; set; } = new List<Item>();
        }

        /// <summary>
        /// Becomes the ABC_Recomposer element, whose two properties are written as attributes of
        /// the same names.
        /// </summary>
        public class ABC_Recomposer
        {
            public string ProjectName { get; set; }
            public string version { get; set; }
        }


        /// <summary>
        /// Root model handed to WriteXmlFile, which reads its abc_Recomposer and sourceInformation
        /// properties.
        /// </summary>
        public class ABC_Recomposer_Document
        {
            public ABC_Recomposer abc_Recomposer { get; set; }

            public EstimateInformation estimateInformation { get; set; }
            public SourceInformation sourceInformation { get; set; }
        }
    }

}
