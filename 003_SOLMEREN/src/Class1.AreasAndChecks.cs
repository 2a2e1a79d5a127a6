/*
 * Computes gross areas of floors and walls by deleting the openings or inserts they host,
 * regenerating, reading the recomputed area, and then rolling back so the model is left as it was.
 * Each area method has two variants: one opens its own Transaction and so needs no transaction to
 * be open, and one uses a SubTransaction, which needs a transaction the caller has already opened.
 * The rest of the file holds static checks. They test whether a door or window belongs to a room
 * and sum such widths, and whether an element carries ABC, WBS or cost values in shared parameters
 * or storage helpers. Lookups choose one parameter among same-named instance and type parameters.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.Exceptions;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB.Structure;
using System.Security.Cryptography;
using Autodesk.Revit.UI.Events;

namespace SOLMEREN
{
    public partial class Class1
    {
        /// <summary>
        /// Returns the floor's area in square metres with all its hosted Opening elements removed,
        /// or -1 when the area parameter is missing or zero, when the floor hosts no Opening, or
        /// when the deletion fails.
        /// </summary>
        private static double AreaBruttoForFloorCopy(Element floor)
        {
            Document doc = floor.Document;
            Autodesk.Revit.DB.Parameter par = floor.get_Parameter(BuiltInParameter.HOST_AREA_COMPUTED);

            if (par != null)
            {
                if (par.AsDouble() != 0)
                {

                    double grossArea = floor.get_Parameter(BuiltInParameter.HOST_AREA_COMPUTED).AsDouble();

                    // Collects every Opening in the document; the host test below keeps only those
                    // cut into this floor.
                    FilteredElementCollector collector2 = new FilteredElementCollector(doc);
                    var openings = collector2.WhereElementIsNotElementType().OfClass(typeof(Opening)).ToElements();

                    // Starts a full Transaction, so this works only when no other transaction is
                    // open on the document.
                    Transaction ts = new Transaction(doc);
                    ts.Start("FloorArea");
                    List<ElementId> ids = new List<ElementId>();


                    try
                    {
                        if (openings.Count != 0)
                        {
                            foreach (var open in openings)
                            {
                                var fi = open as Opening;
                                if (fi != null)
                                {
                                    if (fi.Host != null)
                                    {
                                        // Compares host ids, not references, so any Opening whose
                                        // host is this floor is picked regardless of how its Host
                                        // object was obtained.
                                        if (fi.Host.Id == floor.Id)
                                        {
                                            ids.Add(fi.Id);
                                        }
                                    }
                                }
                            }
                        }
                        if (ids.Count != 0)
                        {
                            doc.Delete(ids);
                            // Regeneration is needed so that HOST_AREA_COMPUTED is recalculated
                            // without the deleted openings; read before it, the value would still
                            // be the net area.
                            doc.Regenerate();
                        }
                        else
                        {
                            // With no hosted openings the empty transaction is committed and -1 is
                            // returned, so a caller cannot tell "no openings" from "no area" here.
                            ts.Commit();
                            return -1;
                        }


                    }
                    catch (Exception ex)
                    {
                        // The openings may be deleted already: nothing of this is kept.
                        ts.RollBack();
                        return -1;
                    }

                    double grosse = floor.get_Parameter(BuiltInParameter.HOST_AREA_COMPUTED).AsDouble();
                    FailureHandlingOptions failOpt = ts.GetFailureHandlingOptions();
                    // Failures raised by the deletion are cleared when the transaction rolls back,
                    // so no warnings about the removed openings are left behind.
                    ts.SetFailureHandlingOptions(failOpt.SetClearAfterRollback(true));
                    // The rollback restores the deleted openings; only the area read before it
                    // survives.
                    ts.RollBack();
                    // Converts square feet to square metres and rounds to three places, e.g. 100
                    // ft² × 0.092903 = 9.2903 → 9.29.
                    return Math.Round(grosse * 0.092903, 3);


                }
                else
                    return -1;
            }
            else
                return -1;
        }

        /// <summary>
        /// Same gross-area reading as the method above, but it works both inside and outside a
        /// caller's transaction, and it returns the area even when the floor hosts no openings. It
        /// returns -1 only when the area parameter is missing or zero, or when an exception is
        /// thrown.
        /// </summary>
        private static double AreaBruttoForFloor(Element floor)
        {
            Document doc = floor.Document;

            Autodesk.Revit.DB.Parameter par = floor.get_Parameter(BuiltInParameter.HOST_AREA_COMPUTED);
            if (par != null)
            {
                if (par.AsDouble() != 0)
                {
                    List<Element> openings = null;

                    double grossArea = floor.get_Parameter(BuiltInParameter.HOST_AREA_COMPUTED).AsDouble();

                    FilteredElementCollector collector2 = new FilteredElementCollector(doc);
                    openings = collector2.WhereElementIsNotElementType().OfClass(typeof(Opening)).ToElements().ToList();

                    // IsModifiable is true when a transaction is already open; a new Transaction
                    // could not start then, so a SubTransaction nested in it is used instead.
                    if (doc.IsModifiable)
                    {
                        // Rolling back the SubTransaction undoes only the deletions made here and
                        // leaves the caller's own pending changes in the outer transaction.
                        Autodesk.Revit.DB.SubTransaction ts = new Autodesk.Revit.DB.SubTransaction(doc);
                        ts.Start();

                        List<ElementId> ids_delete = new List<ElementId>();
                        try
                        {
                            if (openings != null && openings.Count != 0)
                            {
                                foreach (var open in openings)
                                {
                                    var fi = open as Opening;
                                    if (fi != null)
                                    {
                                        if (fi.Host != null)
                                        {

                                            if (fi.Host.Id == floor.Id)
                                            {
                                                ids_delete.Add(fi.Id);
                                            }
                                        }
                                    }
                                }
                            }

                            //временно удаление
                            if (ids_delete.Count != 0)
                            {
                                // When the list is empty nothing is deleted and the area read
                                // below is simply the current area.
                                doc.Delete(ids_delete);
                                doc.Regenerate();
                            }

                            //area gross
                            double grosse = floor.get_Parameter(BuiltInParameter.HOST_AREA_COMPUTED).AsDouble();

                            //обратно добавление удаленных элементов
                            ts.RollBack();

                            // Same conversion as above: for a 250 ft² floor, 250 × 0.092903 =
                            // 23.22575 → 23.226 m².
                            return Math.Round(grosse * 0.092903, 3);
                        }
                        catch (Exception ex)
                        {
                            ts.RollBack();
                            return -1;
                        }
                    }
                    else
                    {
                        // With no transaction open, a full Transaction is started and rolled back
                        // in the same way.
                        Transaction ts = new Transaction(doc, "Временное удаление проемов");
                        ts.Start();
                        List<ElementId> ids_delete = new List<ElementId>();
                        try
                        {
                            if (openings != null && openings.Count != 0)
                            {
                                foreach (var open in openings)
                                {
                                    var fi = open as Opening;
                                    if (fi != null)
                                    {
                                        if (fi.Host != null)
                                        {

                                            if (fi.Host.Id == floor.Id)
                                            {
                                                ids_delete.Add(fi.Id);
                                            }
                                        }
                                    }
                                }
                            }

                            //временно удаление
                            if (ids_delete.Count != 0)
                            {
                                doc.Delete(ids_delete);
                                doc.Regenerate();
                            }

                            //area gross
                            double grosse = floor.get_Parameter(BuiltInParameter.HOST_AREA_COMPUTED).AsDouble();

                            //обратно добавление удаленных элементов
                            ts.RollBack();

                            // The value is read before the rollback, so it still reflects the
                            // floor without its openings.
                            return Math.Round(grosse * 0.092903, 3);
                        }
                        catch (Exception ex)
                        {
                            ts.RollBack();
                            return -1;
                        }
                    }
                }
                else
                    return -1;
            }
            else
                return -1;
        }
        /// <summary>
        /// Returns the area taken up by the wall's inserts, in the document's internal square feet,
        /// by deleting all inserts in its own Transaction. The out values receive the gross area
        /// and volume, and i receives the insert count.
        /// </summary>
        private static double OpeningAreaFor_Multy_WallCopy(Wall wall, out double wallAreaGross, out double wallVolumeGross, out int i)
        {
            Document doc = wall.Document;
            double wallArea = wall.get_Parameter(BuiltInParameter.HOST_AREA_COMPUTED).AsDouble();
            wallAreaGross = wallArea;
            wallVolumeGross = wall.get_Parameter(BuiltInParameter.HOST_VOLUME_COMPUTED).AsDouble();
            i = 0;
            // All four include flags are set, so the count and the deletion cover every insert
            // kind the call can return.
            IList<ElementId> hostindIds = wall.FindInserts(true, true, true, true);
            i = hostindIds.Count();
            if (i == 0)
            {
                // With no inserts the out values keep the current area and volume, which are then
                // already gross, and the difference is zero.
                return 0.0;
            }
            else
            {
                // A full Transaction is used, so this variant must be called when no transaction
                // is open.
                Transaction ts = new Transaction(doc);
                try
                {

                    ts.Start("Temp");
                    foreach (ElementId id in hostindIds)
                    {
                        Element elem = doc.GetElement(id);
                        doc.Delete(id);
                    }
                    // Regeneration recomputes HOST_AREA_COMPUTED and HOST_VOLUME_COMPUTED without
                    // the inserts before they are read.
                    doc.Regenerate();

                    wallAreaGross = wall.get_Parameter(BuiltInParameter.HOST_AREA_COMPUTED).AsDouble();
                    wallVolumeGross = wall.get_Parameter(BuiltInParameter.HOST_VOLUME_COMPUTED).AsDouble();
                    FailureHandlingOptions failOpt = ts.GetFailureHandlingOptions();
                    ts.SetFailureHandlingOptions(failOpt.SetClearAfterRollback(true));
                    ts.RollBack();
                    // Gross minus net: for a wall of 120 ft² gross and 100 ft² net, the result is
                    // 20 ft², not converted to square metres.
                    return wallAreaGross - wallArea;
                }
                catch (Exception ex)
                {
                    // On failure the method returns zero; the out values keep whatever was last
                    // assigned, the net values or the gross ones if they were already read.
                    ts.RollBack();
                    return 0.0f;
                }
            }
        }
        /// <summary>
        /// SubTransaction variant for use inside an open transaction: it deletes only
        /// FamilyInstance inserts, reads the gross area and returns gross minus net in internal
        /// square feet. Exceptions are not caught here.
        /// </summary>
        private static double OpeningAreaFor_Multy_Wall(Wall wall, out double wallAreaGross, out int i, ElementId MatId)
        {
            Document doc = wall.Document;
            double wallArea = wall.get_Parameter(BuiltInParameter.HOST_AREA_COMPUTED).AsDouble();

            SubTransaction ts = new SubTransaction(doc);
            ts.Start();

            // The count covers every insert the call returns, while the loop below deletes only
            // family instances, so the count can be larger than the number of elements removed.
            i = wall.FindInserts(true, true, true, true).Count();

            foreach (ElementId id in wall.FindInserts(true, true, true, true))
            {
                Element elem = doc.GetElement(id);
                // Other insert kinds are left in place, so their area is still subtracted in the
                // gross value read below.
                if (elem is FamilyInstance)
                {
                    doc.Delete(id);
                }
            }
            //временно удаление
            doc.Regenerate();

            //area gross
            wallAreaGross = wall.get_Parameter(BuiltInParameter.HOST_AREA_COMPUTED).AsDouble();

            //обратно добавление удаленных элементов
            ts.RollBack();
            // The rollback has already restored the deleted instances; the difference keeps
            // internal units.
            return wallAreaGross - wallArea;
        }
        
        /// <summary>
        /// Проверка на вхождение семейства в помещение
        /// </summary>
        /// <param name="room">Помещение</param>
        /// <param name="f">Семейство</param>
        /// <returns></returns>
        public static bool IsInRoom(Room room, FamilyInstance f)
        {
            ElementId roomId = room.Id;
            // A door or window belongs to a room if the room is its own room or the one it opens
            // to or from; null-checking each property avoids a failure on elements outside any
            // room.
            return (f.Room != null && f.Room.Id == roomId) || (f.ToRoom != null && f.ToRoom.Id == roomId) || (f.FromRoom != null && f.FromRoom.Id == roomId);
        }

        /// <summary>
        /// Сумма ширин дверей помещения
        /// </summary>
        /// <param name="room">Помещение</param>
        /// <returns>Суммарная ширина двери</returns>
        public static double GetLengthInstanceRoom(Room room)
        {
            Document doc = room.Document;
            ElementId roomId = room.Id;

            // Sums, in millimetres, the widths of doors and windows linked to the room through
            // Room, ToRoom or FromRoom and accepted by isToFloor; all family instances in the
            // document are scanned.
            FilteredElementCollector collector = new FilteredElementCollector(doc);
            var instances = collector.WhereElementIsNotElementType()
                                                    .OfClass(typeof(FamilyInstance))
                                                    .Where(x => SetABCMain.GetBuiltInCategory(x.Category) == BuiltInCategory.OST_Doors ||
                                                    SetABCMain.GetBuiltInCategory(x.Category) == BuiltInCategory.OST_Windows);

            double width = 0;
            foreach (var f in instances)
            {
                // Any exception on one element is swallowed, so that element adds nothing and the
                // sum goes on with the rest.
                try
                {
                    if (f is FamilyInstance fi && (fi.Room?.Id == roomId || fi.ToRoom?.Id == roomId || fi.FromRoom?.Id == roomId))
                    {
                        if (isToFloor(fi))
                        {
                            // Each width is converted from feet to millimetres and rounded before
                            // summing, e.g. 3 ft → 914.4 mm, 2.95 ft → 899.16 mm, total 1813.56.
                            width += Math.Round((GetWidthDoorMinMax(fi)) * 304.8, 2);
                        }
                    }
                }
                catch (Exception ex)
                {
                }
            }
            return width;
        }


        /// <summary>
        /// Проверяем на "юзверские" параметры
        /// </summary>
        /// <param name="parameter"></param>
        /// <returns></returns>
        public static bool uslovie(Autodesk.Revit.DB.Parameter parameter)
        {
            // A missing parameter counts as not filled in.
            if (parameter == null) return false;
            var value = parameter.AsValueString();
            var value2 = parameter.AsString();
            // Treats a nonzero numeric reading as a filled value, whatever the storage type.
            bool ifYesNo = parameter.AsDouble() != 0 || parameter.AsInteger() != 0;
            // For Double and Integer storage a zero value is treated as unset, even if its display
            // text is non-empty.
            if ((parameter.StorageType == Autodesk.Revit.DB.StorageType.Double || parameter.StorageType == Autodesk.Revit.DB.StorageType.Integer) && !ifYesNo)
                return false;
            // Text counts as filled when the display string, or the raw string if there is no
            // display string, is non-empty and not the literal "0".
            bool ifString = !string.IsNullOrEmpty(value ?? value2) && (value ?? value2) != "0";
            return ifYesNo || ifString;
        }

        // "Уборка оборудования"
        public static bool ExistABCForCleaning(Element el)
        {
            // True when the shared parameter with this GUID holds non-empty text; otherwise
            // ABCForDataStorage is asked for the element's ABC text.
            var newGuid = Guid.Parse("be5a7083-1510-40b2-a346-8e3ddb9dc1dc");
            var param1 = el.get_Parameter(newGuid);
            if (param1 != null && !string.IsNullOrEmpty(param1.AsString()))
            {
                return true;
            }
            else
            {
                // Used only when the parameter is missing or empty, so a value in the parameter
                // takes precedence over stored data.
                ABCForDataStorage cl = new ABCForDataStorage();
                string value = cl.GetTextABC(el);
                if (!string.IsNullOrEmpty(value)) { return true; }
                else return false;
            }
        }

        // "Уборка оборудования Цена"
        public static bool ExistCOSTForCleaning(Element el, Guid newGuid)
        {
            // True when the parameter with the given GUID has non-empty display text or a nonzero
            // double value; a missing parameter gives false.
            var param1 = el.get_Parameter(newGuid);
            if (param1 != null && (!string.IsNullOrEmpty(param1.AsValueString()) || param1.AsDouble() != 0))
            {
                return true;
            }
            else
                return false;
        }

        // "Уборка оборудования WBS"
        public static bool ExistWBSForCleaning(Element el)
        {
            // Same pattern as the ABC check: a non-empty parameter with this GUID wins, otherwise
            // WBSForDataStorage decides.
            var newGuid = Guid.Parse("be5a2704-1510-40b2-a346-8e3ddb9dc2dc");
            var param1 = el.get_Parameter(newGuid);
            if (param1 != null && !string.IsNullOrEmpty(param1.AsString()))
            {
                return true;
            }
            else
            {
                WBSForDataStorage cl = new WBSForDataStorage();
                string value = cl.GetTextWBS(el);
                if (!string.IsNullOrEmpty(value)) { return true; }
                else return false;
            }
        }

        /// <summary>
        /// Получить значение параметра "Цена за очистку ед"
        /// </summary>
        /// <param name="el"></param>
        /// <returns></returns>
        public static double GetValueParameterCost(Element el)
        {
            // Reads the cost parameter by GUID. Its text is passed through Only_Digital, commas
            // become dots, and the result is parsed with the invariant culture: filtered text
            // "12,5" becomes "12.5" and gives 12.5.
            var parameter = el.get_Parameter(Guid.Parse("be5a7083-0811-40b2-a346-8e3ddb9aa2aa"));
            if (parameter != null)
            {
                var value = parameter.AsValueString() ?? parameter.AsString();
                // Empty or whitespace-only text, and a missing parameter, give 0 rather than a
                // parse error; text that still cannot be parsed makes Convert throw to the caller.
                if (string.IsNullOrEmpty(value) || string.IsNullOrWhiteSpace(value))
                    return 0;

                // The shown value has the decimal mark of the user's settings; either mark is read.
                double dbl = Convert.ToDouble(Only_Digital(value).Replace(',', '.'), System.Globalization.CultureInfo.InvariantCulture);
                return dbl;
            }
            else
                return 0;
        }

        /// <summary>
        /// True only when ABCForDataStorage returns text with at least one non-whitespace
        /// character.
        /// </summary>
        public static bool ExistABC(Element el)
        {
            string str = string.Empty;
            ABCForDataStorage cl = new ABCForDataStorage();
            str = cl.GetTextABC(el);
            if (string.IsNullOrEmpty(str))
                return false;
            else if (string.IsNullOrWhiteSpace(str))
                return false;
            else
                return true;
        }

        public static bool ExistWBS(Element el)
        {
            string str = string.Empty;
            bool flag = false;
            // For a stacked wall the ABC text is looked up first on the wall itself, then on each
            // member wall, and the first non-empty value found ends the search.
            if (SetABCMain.GetBuiltInCategory(el.Category) == BuiltInCategory.OST_StackedWalls_Obsolete_IdInWrongRange)
            {
                ABCStackedWall cl = new ABCStackedWall();
                var stackedWall = el as Wall;
                str = cl.GetTextABC(stackedWall); //сначала у стены проверяем существует ли (та с которой работаем)
                if (!string.IsNullOrEmpty(str))
                {
                    flag = true;
                }
                else
                {
                    // Member ids that do not resolve to a Wall are skipped.
                    foreach (var item in stackedWall.GetStackedWallMemberIds()) //если у нее нет этого параметра 
                                                                                //то далее проверяем для стен составных 
                    {
                        var wall = el.Document.GetElement(item) as Wall;       //если стена составная то
                        if (wall != null)                               //опять же проверяем и если нет вообще флаг - фолз
                        {
                            str = cl.GetTextABC(wall);
                            if (!string.IsNullOrEmpty(str)) //если у составной есть - то тут тру - и выход
                            {
                                flag = true;
                                break;
                            }
                        }
                    }
                }
            }
            //чтение основного АВС и если его нет - то дооп раздела. 
            else if (SetABCMain.GetBuiltInCategory(el.Category) == BuiltInCategory.OST_Walls)
            {
                var floor = el as Wall;
                if (floor != null)
                {
                    // A plain wall counts only when it is a member of a stacked wall; ordinary
                    // walls fall through to the WBS lookup below.
                    if (floor.IsStackedWallMember)
                    {
                        ABCStackedWall cm = new ABCStackedWall();
                        str = cm.GetTextABC(floor);
                        if (string.IsNullOrEmpty(str))
                        {
                            // For a stacked-wall member with no ABC text the method returns false
                            // at once, without trying the WBS storage.
                            return false;
                        }
                        else
                        {
                            flag = true;

                        }
                    }
                }
            }
            // When no ABC text was found on a stacked wall, or the element is any other kind,
            // WBSForDataStorage supplies the text checked below.
            if (!flag)
            {
                WBSForDataStorage cl = new WBSForDataStorage();
                str = cl.GetTextWBS(el);
            }

            if (string.IsNullOrEmpty(str))
                return false;
            else if (string.IsNullOrWhiteSpace(str))
                return false;
            else
                return true;
        }

        /// <summary>
        /// Получить только цифры из строки
        /// </summary>
        /// <param name="massa"></param>
        /// <returns></returns>
        public static string GetValueMassa(Autodesk.Revit.DB.Parameter massa)
        {
            // The reverse of the cost parsing: after Only_Digital, dots become commas, so "12.5"
            // becomes "12,5". The parameter must not be null.
            return Only_Digital(massa.AsValueString() ?? massa.AsString()).Replace(".", ",");
        }
        /// <summary>
        /// Выбор подходящих параметров экземпляра
        /// </summary>
        /// <param name="elem"></param>
        /// <param name="NameParameter"></param>
        /// <returns></returns>
        public static Autodesk.Revit.DB.Parameter Select_ParameterForDoorsWindow(Element elem, string NameParameter)
        {

            Document doc = elem.Document;
            var param = elem.Parameters;
            // The name is compared after lowercasing only the definition name, so NameParameter
            // must already be lowercase to match.
            var Select_ParameterList = param.Cast<Autodesk.Revit.DB.Parameter>().Where(p => p.Definition.Name.ToLower().Equals(NameParameter)); //выборка из всего списка самого экземпляра 
            if (Select_ParameterList.Count() == 1) //только 1 найдено
            {
                var parameter = Select_ParameterList.First();
                // A single instance match is accepted only if its Id resolves to a
                // ParameterElement; otherwise the search moves on to the type.
                if (parameter != null && doc.GetElement(parameter.Id) is ParameterElement parameter1)
                {
                    return parameter;
                }
            }
            else if (Select_ParameterList.Count() > 1)       //больше 1 найдено
            {
                foreach (var item in Select_ParameterList)
                {
                    if (doc.GetElement(item.Id) is ParameterElement parameter1)
                    {
                        return item;
                    }
                }
                // With several matches and none backed by a ParameterElement, the first one with a
                // value is returned; First throws if none has a value.
                return Select_ParameterList.Where(p => p.HasValue).First();
            }
            // Type parameters are searched only when the element has a type id other than the one
            // built from Const.idInvalid.
            if (elem.GetTypeId() != new ElementId(Const.idInvalid))
            {
                var type = doc.GetElement(elem.GetTypeId());
                var param1 = type.Parameters;
                var Select_ParameterList1 = param1.Cast<Autodesk.Revit.DB.Parameter>().Where(p => p.Definition.Name.ToLower() == NameParameter);
                if (Select_ParameterList1.Count() == 1) //только 1 найдено
                {
                    var parameter = Select_ParameterList1.First();
                    if (parameter != null && doc.GetElement(parameter.Id) is ParameterElement parameter1)
                    {
                        return parameter;
                    }

                }
                else if (Select_ParameterList1.Count() > 1)
                { //больше 1 найдено
                    // At type level with several matches the first one is returned without
                    // checking for a ParameterElement or a value.
                    foreach (var itemp in Select_ParameterList1)
                    {
                        if (itemp != null)
                        {
                            return itemp;
                        }
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// Выбор подходящих параметров экземпляра
        /// </summary>
        /// <param name="elem"></param>
        /// <param name="NameParameter"></param>
        /// <returns></returns>
        public static Autodesk.Revit.DB.Parameter Select_Parameter1(Element elem, string NameParameter)
        {
            // Any exception in the lookup makes the method return null instead of throwing.
            try
            {
                Document doc = elem.Document;
                var param = elem.Parameters;
                var Select_ParameterList = param.Cast<Autodesk.Revit.DB.Parameter>().Where(p => p.Definition.Name.ToLower().Equals(NameParameter)); //выборка из всего списка самого экземпляра 
                var typeId = elem.GetTypeId();
                var cnt = Select_ParameterList.Count();
                if (cnt == 1) //только 1 найдено
                {
                    var parameter = Select_ParameterList.First();
                    if (parameter != null)
                    {
                        return parameter;
                    }
                }
                else if (cnt > 1)       //больше 1 найдено
                {
                    foreach (var item in Select_ParameterList)
                    {
                        try
                        {
                            // With several instance matches, the first one holding any value is
                            // preferred: non-blank text or display text, a nonzero number, or an
                            // element id other than the invalid one; exceptions while reading one
                            // candidate just skip it.
                            if ((!string.IsNullOrEmpty(item.AsString()) && !string.IsNullOrWhiteSpace(item.AsString()))
                                || (!string.IsNullOrEmpty(item.AsValueString()) && !string.IsNullOrWhiteSpace(item.AsValueString()))
                                || item.AsDouble() != 0 || item.AsInteger() != 0
                                || (item.AsElementId() != new ElementId(Const.idInvalid) && item.AsElementId() != null))
                            {
                                return item;
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }
                    var param1 = Select_ParameterList.Where(p => p.GUID != null);
                    foreach (var item in param1)
                    {
                        if (item != null)
                        {
                            return item;
                        }
                    }
                    // Last fallbacks after the value test: a candidate backed by a
                    // ParameterElement, then simply the first match.
                    foreach (Autodesk.Revit.DB.Parameter selectParameter in Select_ParameterList) //если больше 1 параметра найдено - то обрабатываем в цикле
                    {
                        if (doc.GetElement(selectParameter.Id) is ParameterElement parameter1)
                        {
                            return selectParameter;
                        }
                    }
                    return Select_ParameterList.First();
                }
                // Reached only when no instance parameter matched; a single type match is returned
                // as is, and with several, the first one that has a value.
                if (typeId != new ElementId(Const.idInvalid))
                {
                    var type = doc.GetElement(typeId);
                    var param1 = type.Parameters;
                    var Select_ParameterList1 = param1.Cast<Autodesk.Revit.DB.Parameter>().Where(p => p.Definition.Name.ToLower() == NameParameter);
                    var cnt1 = Select_ParameterList1.Count();
                    if (cnt1 == 1) //только 1 найдено
                    {
                        return Select_ParameterList1.First();
                    }
                    else if (cnt1 > 1)
                    { //больше 1 найдено
                        foreach (var item in Select_ParameterList1)
                        {
                            if (item != null && item.HasValue)
                            {
                                return item;
                            }
                        }
                    }
                }
                return null;
            }
            catch (Exception ex)
            {
                return null;
            }
        }
/// <summary>
/// Like the lookups above, but it prefers parameters that hold a meaningful value and returns null
/// when the matches are empty, so a null result can also mean "found but blank".
/// </summary>
public static Autodesk.Revit.DB.Parameter Select_Parameter(Element elem, string NameParameter)
{
    {
        Document doc = elem.Document;
        var typeId = elem.GetTypeId();
        var param = elem.Parameters;
        var Select_ParameterList = param.Cast<Autodesk.Revit.DB.Parameter>().Where(p => p.Definition.Name.ToLower().Equals(NameParameter)); //выборка из всего списка самого экземпляра 
        if (Select_ParameterList.Count() == 1) //только 1 найдено
        {
            var parameter = Select_ParameterList.First();
            string str = parameter.AsValueString();
            string str1 = parameter.AsString();
            // The && binds tighter than ||: the parameter is accepted if its text is non-empty and
            // not "0", or if its double or integer reading is nonzero.
            if ((!string.IsNullOrEmpty(str ?? str1)) && ((str ?? str1) != "0") || parameter.AsDouble() != 0 || parameter.AsInteger() != 0)
            {
                return parameter;
            }

        }
        else if (Select_ParameterList.Count() > 1)       //больше 1 найдено
        {
            foreach (var item in Select_ParameterList)
            {
                // With several instance matches, a ParameterElement-backed one with a value is
                // preferred, then any one with a value; if none has a value the search goes on to
                // the type.
                if (doc.GetElement(item.Id) is ParameterElement parameter1)
                {
                    if (item.HasValue && (item.AsDouble() != 0 || !string.IsNullOrEmpty(item.AsValueString())))
                    {
                        return item;
                    }
                }
            }
            foreach (var item in Select_ParameterList.Where(p => p.HasValue))
            {
                if (item != null)
                {
                    return item;
                }
            }
        }


        // A type id value of zero or more means the element has a type; negative ids skip the type
        // search.
        if (typeId.Value > -1)
        {
            var type = doc.GetElement(typeId);
            if (type == null)
            {
                return null;
            }
            var param1 = type.Parameters;
            List<Autodesk.Revit.DB.Parameter> select_Parameter = new List<Autodesk.Revit.DB.Parameter>();
            int i = 0;
            // Parameters whose definition cannot be read are skipped by the empty catch, so one
            // faulty parameter does not stop the scan.
            foreach (Autodesk.Revit.DB.Parameter parameter1 in param1)
            {
                try
                {
                    i++;
                    if (parameter1.Definition.Name.ToLower() == NameParameter)
                    {
                        select_Parameter.Add(parameter1);
                    }
                }
                catch (Exception)
                {
                }
            }
            if (select_Parameter.Count() == 1) //только 1 найдено
            {
                var parameter = select_Parameter.First();
                string str = parameter.AsValueString();
                string str1 = parameter.AsString();
                // A single type match is judged by its text only: a numeric parameter whose
                // display string is "0" is rejected, and null is returned.
                if (!string.IsNullOrEmpty(str ?? str1) && ((str ?? str1) != "0"))
                {
                    return parameter;
                }

            }
            else if (select_Parameter.Count() > 1)
            { //больше 1 найдено
                foreach (var parameter in select_Parameter) //если больше 1 параметра найдено - то обрабатываем в цикле
                {
                    if (parameter != null && parameter.HasValue && (parameter.AsDouble() != 0 || !string.IsNullOrEmpty(parameter.AsValueString())))
                    {
                        return parameter;
                    }
                }
            }
            else
            {
                // No type parameter with this name gives null, the same as a blank match.
                return null;
            }
        }
        return null;

        }

    }
}
}
