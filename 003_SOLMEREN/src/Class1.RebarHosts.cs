/*
 * Collects Revit reinforcement element ids and works out door and window opening areas. Given one
 * picked Rebar or RebarInSystem, the host-based searches read its host id and type id, and for one
 * of them its shape id. They then scan every non-type Rebar and RebarInSystem in the document with
 * class-filtered collectors, keep the matches, and merge both result sets with Union. Other
 * searches match raw integer type, category and shape values, either across a given host list or
 * across the whole document. The remaining methods restore a shared parameter per category from
 * ABCForDataStorage text, rewrite '?'-separated ABC strings, and measure openings from parameters,
 * from wall areas inside a rolled-back transaction, or from a stored text map.
 */
using System.Collections.Generic;
using System.Linq;

namespace SOLMEREN
{
    public partial class Class1
    {
        /// <summary>
        /// Получить список арматуры того же типоразмера у одного выбранного хоста
        /// </summary>
        /// <param name="elem">Выбранная арматура</param>
        /// <returns>Список элементов того же хоста и класса</returns>
        public static List<Autodesk.Revit.DB.ElementId> GetRebarListTypeElementHost(Autodesk.Revit.DB.Element elem)
        {
            Autodesk.Revit.DB.ElementId hostElementId = null;
            Autodesk.Revit.DB.Structure.Rebar rebar = null;
            Autodesk.Revit.DB.Structure.RebarInSystem rebarInSystem = null;
            // GetType() is compared exactly, so only elements whose runtime class is exactly
            // RebarInSystem or Rebar go on. Any other element, including a FabricSheet, returns
            // null rather than an empty list.
            if (elem.GetType() == typeof(Autodesk.Revit.DB.Structure.RebarInSystem))
            {
                rebarInSystem = elem as Autodesk.Revit.DB.Structure.RebarInSystem;
                hostElementId = rebarInSystem.GetHostId();
            }
            else if (elem.GetType() == typeof(Autodesk.Revit.DB.Structure.Rebar))
            {
                rebar = elem as Autodesk.Revit.DB.Structure.Rebar;
                hostElementId = rebar.GetHostId();
            }
            else return null;
            var doc = elem.Document;
            List<Autodesk.Revit.DB.ElementId> elementList = new List<Autodesk.Revit.DB.ElementId>();
            // A match must have this same type id and the same host, so the picked element always
            // appears in its own result.
            var typeElem = elem.GetTypeId();
            var XClassFilter = new Autodesk.Revit.DB.ElementClassFilter(typeof(Autodesk.Revit.DB.Structure.Rebar));
            var YClassFilter = new Autodesk.Revit.DB.ElementClassFilter(typeof(Autodesk.Revit.DB.Structure.RebarInSystem));
            var collectorX = new Autodesk.Revit.DB.FilteredElementCollector(doc);
            var collectorY = new Autodesk.Revit.DB.FilteredElementCollector(doc);
            // Each collector yields the ids of one class only, and WhereElementIsNotElementType
            // drops type elements before the LINQ filters run.
            var XSetElement = collectorX.WherePasses(XClassFilter).WhereElementIsNotElementType().ToElementIds();
            var YSetElement = collectorY.WherePasses(YClassFilter).WhereElementIsNotElementType().ToElementIds();

            // This query is deferred and runs when Union is enumerated. The `is` clause comes
            // first so that the later `as` cast never yields null, and each id is looked up with
            // doc.GetElement once per clause.
            IEnumerable<Autodesk.Revit.DB.ElementId> query = from elId in XSetElement
                                                             where doc.GetElement(elId) is Autodesk.Revit.DB.Structure.Rebar
                                                             where (doc.GetElement(elId) as Autodesk.Revit.DB.Structure.Rebar).GetHostId() == hostElementId
                                                             where doc.GetElement(elId).GetTypeId() == typeElem
                                                             select elId;
            IEnumerable<Autodesk.Revit.DB.ElementId> query2 = from elId in YSetElement
                                                              where doc.GetElement(elId) is Autodesk.Revit.DB.Structure.RebarInSystem
                                                              where (doc.GetElement(elId) as Autodesk.Revit.DB.Structure.RebarInSystem).GetHostId() == hostElementId
                                                              where doc.GetElement(elId).GetTypeId() == typeElem
                                                              select elId;
            // Union enumerates both queries here, places Rebar ids before RebarInSystem ids and
            // drops repeated ids. Once the type check has passed, the result may be empty but is
            // never null.
            elementList = query.Union(query2).ToList<Autodesk.Revit.DB.ElementId>();
            return elementList;
        }
        /// <summary>
        /// Получить список арматуры того же типоразмера у одного выбранного хоста и id хоста
        /// </summary>
        /// <param name="elem">Выбранная арматура</param>
        /// <param name="hostId">id найденного хоста</param>
        /// <returns>Список элементов того же хоста и класса</returns>
        public static List<Autodesk.Revit.DB.ElementId> GetAllRebarListElementHost(Autodesk.Revit.DB.Element elem, out Autodesk.Revit.DB.ElementId hostId)
        {
            // Runs the same host-and-type search as GetRebarListTypeElementHost and also returns
            // the host id it found through the out parameter.
            Autodesk.Revit.DB.ElementId hostElementId = null;
            Autodesk.Revit.DB.Structure.Rebar rebar = null;
            Autodesk.Revit.DB.Structure.RebarInSystem rebarInSystem = null;
            if (elem.GetType() == typeof(Autodesk.Revit.DB.Structure.RebarInSystem))
            {
                rebarInSystem = elem as Autodesk.Revit.DB.Structure.RebarInSystem;
                hostElementId = rebarInSystem.GetHostId();
            }
            else if (elem.GetType() == typeof(Autodesk.Revit.DB.Structure.Rebar))
            {
                rebar = elem as Autodesk.Revit.DB.Structure.Rebar;
                hostElementId = rebar.GetHostId();
            }
            else
            {
                // An out parameter must be set on every path, so an unsupported element yields
                // both a null host id and a null list.
                hostId = null;
                return null;
            }
            var doc = elem.Document;
            List<Autodesk.Revit.DB.ElementId> elementList = new List<Autodesk.Revit.DB.ElementId>();
            var typeElem = elem.GetTypeId();
            var XClassFilter = new Autodesk.Revit.DB.ElementClassFilter(typeof(Autodesk.Revit.DB.Structure.Rebar));
            var YClassFilter = new Autodesk.Revit.DB.ElementClassFilter(typeof(Autodesk.Revit.DB.Structure.RebarInSystem));
            var collectorX = new Autodesk.Revit.DB.FilteredElementCollector(doc);
            var collectorY = new Autodesk.Revit.DB.FilteredElementCollector(doc);
            var XSetElement = collectorX.WherePasses(XClassFilter).WhereElementIsNotElementType().ToElementIds();
            var YSetElement = collectorY.WherePasses(YClassFilter).WhereElementIsNotElementType().ToElementIds();

            IEnumerable<Autodesk.Revit.DB.ElementId> query = from elId in XSetElement
                                                             where doc.GetElement(elId) is Autodesk.Revit.DB.Structure.Rebar
                                                             where (doc.GetElement(elId) as Autodesk.Revit.DB.Structure.Rebar).GetHostId() == hostElementId
                                                             where doc.GetElement(elId).GetTypeId() == typeElem
                                                             select elId;
            IEnumerable<Autodesk.Revit.DB.ElementId> query2 = from elId in YSetElement
                                                              where doc.GetElement(elId) is Autodesk.Revit.DB.Structure.RebarInSystem
                                                              where (doc.GetElement(elId) as Autodesk.Revit.DB.Structure.RebarInSystem).GetHostId() == hostElementId
                                                              where doc.GetElement(elId).GetTypeId() == typeElem
                                                              select elId;
            elementList = query.Union(query2).ToList<Autodesk.Revit.DB.ElementId>();
            hostId = hostElementId;
            return elementList;
        }

        /// <summary>
        /// Получить список арматуры того же типоразмера и формы у одного выбранного хоста
        /// </summary>
        /// <param name="elem">Выбранная арматура</param>
        /// <returns>Список арматуры того же типоразмера и формы у одного выбранного хоста</returns>
        public static List<Autodesk.Revit.DB.ElementId> GetRebarListTypeShapeElementHost(Autodesk.Revit.DB.Element elem)
        {
            Autodesk.Revit.DB.ElementId hostElementId = null;
            Autodesk.Revit.DB.ElementId hostShapeId = null;
            Autodesk.Revit.DB.Structure.Rebar rebar = null;
            Autodesk.Revit.DB.Structure.RebarInSystem rebarInSystem = null;
            if (elem.GetType() == typeof(Autodesk.Revit.DB.Structure.RebarInSystem))
            {
                rebarInSystem = elem as Autodesk.Revit.DB.Structure.RebarInSystem;
                hostElementId = rebarInSystem.GetHostId();
                // RebarInSystem exposes its shape through the RebarShapeId property, while Rebar
                // uses GetShapeId(). Both end up in hostShapeId, which the queries compare
                // against.
                hostShapeId = rebarInSystem.RebarShapeId;
            }
            else if (elem.GetType() == typeof(Autodesk.Revit.DB.Structure.Rebar))
            {
                rebar = elem as Autodesk.Revit.DB.Structure.Rebar;
                hostElementId = rebar.GetHostId();
                hostShapeId = rebar.GetShapeId();
            }
            else return null;
            var doc = elem.Document;
            var catEl = doc.GetElement(hostElementId).Category;
            List<Autodesk.Revit.DB.ElementId> elementList=null;
            var typeElem = elem.GetTypeId();
            var XClassFilter = new Autodesk.Revit.DB.ElementClassFilter(typeof(Autodesk.Revit.DB.Structure.Rebar));
            var YClassFilter = new Autodesk.Revit.DB.ElementClassFilter(typeof(Autodesk.Revit.DB.Structure.RebarInSystem));
            var collectorX = new Autodesk.Revit.DB.FilteredElementCollector(doc);
            var collectorY = new Autodesk.Revit.DB.FilteredElementCollector(doc);
            var XSetElement = collectorX.WherePasses(XClassFilter).WhereElementIsNotElementType().ToElementIds();
            var YSetElement = collectorY.WherePasses(YClassFilter).WhereElementIsNotElementType().ToElementIds();

            // Adds a fourth condition to the host and type filters: the shape id must equal the
            // picked element's shape. Rebar and RebarInSystem each read the shape in their own
            // way.
            IEnumerable<Autodesk.Revit.DB.ElementId> query = from elId in XSetElement
                                          where doc.GetElement(elId) is Autodesk.Revit.DB.Structure.Rebar
                                          where (doc.GetElement(elId) as Autodesk.Revit.DB.Structure.Rebar).GetHostId() == hostElementId
                                          where doc.GetElement(elId).GetTypeId() == typeElem
                                          where (doc.GetElement(elId) as Autodesk.Revit.DB.Structure.Rebar).GetShapeId() == hostShapeId
                                          select elId;
            IEnumerable<Autodesk.Revit.DB.ElementId> query2 = from elId in YSetElement
                                              where doc.GetElement(elId) is Autodesk.Revit.DB.Structure.RebarInSystem
                                              where (doc.GetElement(elId) as Autodesk.Revit.DB.Structure.RebarInSystem).GetHostId() == hostElementId
                                              where doc.GetElement(elId).GetTypeId() == typeElem
                                              where (doc.GetElement(elId) as Autodesk.Revit.DB.Structure.RebarInSystem).RebarShapeId==hostShapeId
                                              select elId;
            elementList = query.Union(query2).ToList<Autodesk.Revit.DB.ElementId>();
            return elementList;
        }

        /// <summary>
        /// Получить список арматуры того же типоразмера и id формы, поиск у заданного списка хостов
        /// </summary>
        /// <param name="doc">Открытый документ</param>
        /// <param name="typeElem">Тип хоста</param>
        /// <param name="categoryId">Категория хоста</param>
        /// <param name="shapeId">Форма хоста</param>
        /// <param name="listHostId">Заранее созданный список хостов</param>
        /// <returns>Список арматуры с введенными параметрами</returns>
        public static List<Autodesk.Revit.DB.ElementId> GetRebarListTypeShapeCategoryHost(Autodesk.Revit.DB.Document doc,int typeElem, int categoryId, int shapeId, IEnumerable<Autodesk.Revit.DB.ElementId> listHostId)
        {
            // typeElem, categoryId and shapeId are raw integers compared with ElementId.Value. Ids
            // are kept in input order, and a duplicated id in listHostId is added once for each
            // time it appears.
            var result = new List<Autodesk.Revit.DB.ElementId>();
            // These starting values are overwritten on every pass by the out call below, and the
            // same two variables are reused across iterations.
            var hostShapeId = new Autodesk.Revit.DB.ElementId(Const.idInvalid);
            var catEl = new Autodesk.Revit.DB.ElementId(Const.idInvalid);
            foreach (var id in listHostId)
            {
                var host = doc.GetElement(id);
                // The type test runs first, so GetTypeIdShapeCategoryHostRebars is only called for
                // elements whose type id Value equals typeElem.
                if (typeElem != host.GetTypeId().Value) continue;
                else
                {
                    // GetTypeIdShapeCategoryHostRebars fills the shape id and category id through
                    // out parameters. An id is kept only when both values equal the requested
                    // integers.
                    GetTypeIdShapeCategoryHostRebars(host, out hostShapeId, out catEl);
                    if (catEl.Value != categoryId) continue;
                    if (hostShapeId.Value != shapeId) continue;
                    else result.Add(id);
                }
            }
            return result;
        }

        /// <summary>
        /// Получить список арматуры того же типоразмера и формы, поиск по всему документу
        /// </summary>
        /// <param name="doc">Открытый документ</param>
        /// <param name="typeElem">Тип хоста</param>
        /// <param name="categoryId">Категория хоста</param>
        /// <param name="shapeId">Форма хоста</param>
        public static List<Autodesk.Revit.DB.ElementId> GetRebarListTypeShapeCategoryHost(Autodesk.Revit.DB.Document doc, int typeElem, int categoryId, int shapeId)
        {
            // Unlike the list overload, the candidates here are every non-type Rebar,
            // RebarInSystem and FabricSheet element in the document.
            var XClassFilter = new Autodesk.Revit.DB.ElementClassFilter(typeof(Autodesk.Revit.DB.Structure.Rebar));
            var YClassFilter = new Autodesk.Revit.DB.ElementClassFilter(typeof(Autodesk.Revit.DB.Structure.RebarInSystem));
            var ZClassFilter = new Autodesk.Revit.DB.ElementClassFilter(typeof(Autodesk.Revit.DB.Structure.FabricSheet));
            var collectorX = new Autodesk.Revit.DB.FilteredElementCollector(doc);
            var collectorY = new Autodesk.Revit.DB.FilteredElementCollector(doc);
            var collectorZ = new Autodesk.Revit.DB.FilteredElementCollector(doc);
            var XSetElement = collectorX.WherePasses(XClassFilter).WhereElementIsNotElementType();
            var YSetElement = collectorY.WherePasses(YClassFilter).WhereElementIsNotElementType();
            var ZSetElement = collectorZ.WherePasses(ZClassFilter).WhereElementIsNotElementType();
            // LINQ Union joins the three collectors lazily, and the foreach below is what actually
            // runs them.
            var setAll = XSetElement.Union(YSetElement).Union(ZSetElement);
            var result = new List<Autodesk.Revit.DB.ElementId>();
            var hostShapeId = new Autodesk.Revit.DB.ElementId(Const.idInvalid);
            var catEl = new Autodesk.Revit.DB.ElementId(Const.idInvalid);
            foreach (var host in setAll)
            {
                // Example: with typeElem 5, an element is added only if its type id Value is 5 and
                // the category and shape values from GetTypeIdShapeCategoryHostRebars also equal
                // categoryId and shapeId. A mismatch in any one of the three skips it.
                if (typeElem != host.GetTypeId().Value) continue;
                else
                {
                    GetTypeIdShapeCategoryHostRebars(host, out hostShapeId, out catEl);
                    if (catEl.Value != categoryId) continue;
                    if (hostShapeId.Value != shapeId) continue;
                    else result.Add(host.Id);
                }
            }

            return result;
        }

        /// <summary>
        /// Finds every Rebar and RebarInSystem in the whole document, with no host filter, that
        /// matches the type and shape numbers encoded in id as "type/shape".
        /// </summary>
        public static List<Autodesk.Revit.DB.ElementId> GetRebarListTypeShapeElementProject(Autodesk.Revit.DB.Document doc, string id)
        {
            int typeI=0;
            int shapeI=0;
            // When id contains no '/', IndexOf returns -1 and Substring(0, -1) throws
            // ArgumentOutOfRangeException.
            int ind=id.IndexOf('/');
            string typeId=id.Substring(0, ind);
            // If a part fails Has_Only_Digital, its number stays 0 and is still used as a filter
            // value.
            if (Has_Only_Digital(typeId))
            {
                typeI=System.Convert.ToInt32(typeId);
            }
            // Example: for "123/45", ind is 3, so typeId is "123" and the shape part is
            // Substring(4, 6 - 3 - 1 = 2), which is "45".
            string shapeId = id.Substring(ind+1, id.Length-ind-1);
            if (Has_Only_Digital(shapeId))
            {
                shapeI = System.Convert.ToInt32(shapeId);
            }
            var XClassFilter = new Autodesk.Revit.DB.ElementClassFilter(typeof(Autodesk.Revit.DB.Structure.Rebar));
            var YClassFilter = new Autodesk.Revit.DB.ElementClassFilter(typeof(Autodesk.Revit.DB.Structure.RebarInSystem));
            var collectorX = new Autodesk.Revit.DB.FilteredElementCollector(doc);
            var collectorY = new Autodesk.Revit.DB.FilteredElementCollector(doc);
            var XSetElement = collectorX.WherePasses(XClassFilter).WhereElementIsNotElementType().ToElementIds();
            var YSetElement = collectorY.WherePasses(YClassFilter).WhereElementIsNotElementType().ToElementIds();
            // The type and shape are compared with ElementId.Value against the parsed integers, so
            // for "123/45" only elements with type Value 123 and shape Value 45 pass.
            IEnumerable<Autodesk.Revit.DB.ElementId> query = from elId in XSetElement
                                                             where doc.GetElement(elId) is Autodesk.Revit.DB.Structure.Rebar
                                                             where doc.GetElement(elId).GetTypeId().Value == typeI
                                                             where (doc.GetElement(elId) as Autodesk.Revit.DB.Structure.Rebar).GetShapeId().Value == shapeI
                                                             select elId;
            IEnumerable<Autodesk.Revit.DB.ElementId> query2 = from elId in YSetElement
                                                              where doc.GetElement(elId) is Autodesk.Revit.DB.Structure.RebarInSystem
                                                              where doc.GetElement(elId).GetTypeId().Value == typeI
                                                              where (doc.GetElement(elId) as Autodesk.Revit.DB.Structure.RebarInSystem).RebarShapeId.Value == shapeI
                                                              select elId;
            var elementList = query.Union(query2).ToList<Autodesk.Revit.DB.ElementId>();
            return elementList;
        }

        /// <summary>
        /// Получить id формы арматуры у одного выбранного элемента арматуры
        /// </summary>
        /// <param name="elem">Выбранный элемент арматуры</param>
        public static Autodesk.Revit.DB.ElementId GetShapeRebarAndSystaemRebar(Autodesk.Revit.DB.Element elem)
        {
            Autodesk.Revit.DB.ElementId hostShapeId = null;
            Autodesk.Revit.DB.Structure.Rebar rebar = null;
            Autodesk.Revit.DB.Structure.RebarInSystem rebarInSystem = null;
            // Uses the same exact-type test as the searches above; an element of any other class
            // returns the initial null.
            if (elem.GetType() == typeof(Autodesk.Revit.DB.Structure.RebarInSystem))
            {
                rebarInSystem = elem as Autodesk.Revit.DB.Structure.RebarInSystem;
                hostShapeId = rebarInSystem.RebarShapeId;
            }
            else if (elem.GetType() == typeof(Autodesk.Revit.DB.Structure.Rebar))
            {
                rebar = elem as Autodesk.Revit.DB.Structure.Rebar;
                hostShapeId = rebar.GetShapeId();
            }
            return hostShapeId;
        }
        /// <summary>
        /// Получить хост для выделенного элемента арматуры
        /// </summary>
        /// <param name="elemPick">Выделенный элемент арматуры класса Element, приведенный к классу Rebar, RebarInSystem или FabricSheet</param>
        public static Autodesk.Revit.DB.Element GetHostRebar(Autodesk.Revit.DB.Element elemPick)
        {
            // FabricSheet exposes its host through the HostId property, while Rebar and
            // RebarInSystem use GetHostId(). When the host lookup returns null, or the class is
            // none of these three, control falls through to the final null.
            var doc = elemPick.Document;
            if (elemPick.GetType() == typeof(Autodesk.Revit.DB.Structure.Rebar))
            {
                var result = doc.GetElement((elemPick as Autodesk.Revit.DB.Structure.Rebar).GetHostId());
                if (result != null) return result;
            }
            else if (elemPick.GetType() == typeof(Autodesk.Revit.DB.Structure.FabricSheet))
            {
                var result = doc.GetElement((elemPick as Autodesk.Revit.DB.Structure.FabricSheet).HostId);
                if (result != null) return result;
            }
            else if (elemPick.GetType() == typeof(Autodesk.Revit.DB.Structure.RebarInSystem))
            {
                var result = doc.GetElement((elemPick as Autodesk.Revit.DB.Structure.RebarInSystem).GetHostId());
                if (result != null) return result;
            }
            return null;
        }

        /// <summary>
        /// Восстановление свойства АВС в документе: проверка по одному элементу в категории заполнены ли данные, если да, то категория пропускается, если не заполнено, то заполняется данными из DataStorage
        /// </summary>
        /// <param name="doc">открытый документ</param>
        public static void CheckAndSetPropertyABC(Autodesk.Revit.DB.Document doc)
        {
            // id_profil identifies the shared parameter that is read and written through
            // get_Parameter(Guid) in both the check and the restore loop.
            var id_profil = System.Guid.Parse("be5a7083-1510-40b2-a346-8e3ddb9dc1dc");
            var setCategory = GetAllCategorySOLMERENFromDocument(doc);
            // Sorting by name makes the categories run in a fixed order, whatever order
            // GetAllCategorySOLMERENFromDocument returns them in.
            setCategory.Sort(delegate (Autodesk.Revit.DB.Category c1, Autodesk.Revit.DB.Category c2) { return c1.Name.CompareTo(c2.Name); });
            var strBuild = new System.Text.StringBuilder();
            // A single ABCForDataStorage instance serves every category. GetTextABC returns the
            // stored text for an element, and null or empty means nothing is stored for it.
            ABCForDataStorage abcDataStorage = new ABCForDataStorage();
            foreach (var cat in setCategory)
            {
                var filterCategory = new Autodesk.Revit.DB.ElementCategoryFilter(cat.Id);
                var collector = new Autodesk.Revit.DB.FilteredElementCollector(doc);
                // Every instance element of the category is fetched, and then only those with
                // stored ABC text are kept.
                var setEl = collector.WherePasses(filterCategory).WhereElementIsNotElementType().ToElements();
                var setWithABC = from el in setEl
                                 where !string.IsNullOrEmpty(abcDataStorage.GetTextABC(el))
                                 select el;
                // setWithABC is a deferred query, so Count(), First() and the foreach below each
                // run GetTextABC over the category again.
                if (setWithABC.Count() == 0) continue;
                var firstEl = setWithABC.First();
                string targetStrTmp = abcDataStorage.GetTextABC(firstEl);
                if (string.IsNullOrEmpty(targetStrTmp)) continue;
                // Only the first element with stored text is sampled. If its parameter already
                // holds a non-empty string, the whole category counts as filled and is skipped. If
                // the parameter is missing or empty, the whole category is restored.
                Autodesk.Revit.DB.Parameter elemStrEl = firstEl.get_Parameter(id_profil);
                if (elemStrEl != null)
                {
                    string tmp = elemStrEl.AsString();
                    if (!string.IsNullOrEmpty(tmp)) continue;
                }
                foreach (var el in setWithABC)
                {
                    string abc = abcDataStorage.GetTextABC(el);
                    // SetABCMain.GetStringForSetElement turns the stored text into the string that
                    // gets written to the parameter.
                    string resStr = SetABCMain.GetStringForSetElement(abc);
                    Autodesk.Revit.DB.Parameter paramABC = el.get_Parameter(id_profil);
                    // Each element is written and committed in its own transaction, so a category
                    // of N restored elements produces N separate commits.
                    var tr = new Autodesk.Revit.DB.Transaction(doc, "Восстановление свойста АВС");
                    tr.Start();
                    // An element of a category without the parameter has nothing to restore.
                    paramABC?.Set(resStr);
                    var status = tr.Commit();
                }
                strBuild.Append("\n" + cat.Name);
                strBuild.Append("  " + firstEl.Id);
            }
        }

        /// <summary>
        /// Проверка и запись неправильного формата "C35$02BG" правильного формата строки "*BG35*$02*#@"
        /// </summary>
        /// <param name="data">Проверяемая строка</param>
        /// <returns>Строка с корректным форматом строки</returns>
        public static string CheckStringABCCorrectFormat(string data)
        {
            System.Text.StringBuilder strBuild = new System.Text.StringBuilder();
            // Splitting on '?' yields blocks, and empty ones, such as the one before a leading
            // '?', are dropped. Each remaining block is re-emitted with a '?' prefix, so "a?b"
            // comes back as "?a?b", and empty input gives an empty string.
            string[] strABC = data.Split('?');
            foreach (string curentStr in strABC)
            {
                if (string.IsNullOrEmpty(curentStr)) continue;
                string strResult = string.Empty;
                if (!curentStr.Contains("#"))
                {
                    // A block without '#' gets the tail "#0000000#@", with '*' placed before it
                    // unless the block already ends in '*'. For example, "C35$02BG" becomes
                    // "C35$02BG*#0000000#@". Last() is safe here because empty blocks were already
                    // skipped.
                    if (curentStr.Last() != '*') strResult = curentStr + "*#0000000#@";
                    else strResult = curentStr + "#0000000#@";
                }
                else
                {
                    // A block that already has "*#digit#@" or "*#arm_digit#@" is left as it is.
                    // Only blocks with '#' but neither pattern are rewritten.
                    if (!Issymbols(curentStr))
                    {
                        try
                        {
                            // The pattern is '#', one digit, then "#@". Every match is replaced by
                            // '*' followed by the text of the first match. For example, "X#5#@"
                            // becomes "X*#5#@", which Issymbols then accepts; a block with no
                            // match is returned unchanged.
                            string regString = System.Text.RegularExpressions.Regex.Escape("#") + "[0-9]" + System.Text.RegularExpressions.Regex.Escape("#@");
                            System.Text.RegularExpressions.Regex digBracket = new System.Text.RegularExpressions.Regex(regString);
                            System.Text.RegularExpressions.Match matchBracket = digBracket.Match(curentStr);
                            strResult = System.Text.RegularExpressions.Regex.Replace(curentStr, regString, "*" + matchBracket);
                        }
                        catch (System.Exception)
                        {
                            // If the regex work throws anything, the block is kept unchanged
                            // instead of stopping the whole string.
                            strResult = curentStr;
                        }
                    }

                    else strResult = curentStr;
                }
                strBuild.Append("?");
                strBuild.Append(strResult);
            }
            return strBuild.ToString();
        }
        /// <summary>
        /// Проверка наличия в строке блока вида "*#цифра#@" или "*#arm_цифра#@"
        /// </summary>
        /// <param name="data">Проверяемая строка</param>
        private static bool Issymbols(string data)
        {
            try
            {
                // Both patterns allow exactly one digit, so "*#7#@" and "*#arm_7#@" match, but
                // "*#12#@" matches neither. Any exception is rethrown as a plain Exception with a
                // fixed message.
                string regString = System.Text.RegularExpressions.Regex.Escape("*#") + "[0-9]" + System.Text.RegularExpressions.Regex.Escape("#@");
                string regStringLink = System.Text.RegularExpressions.Regex.Escape("*#") + "arm_[0-9]" + System.Text.RegularExpressions.Regex.Escape("#@");
                System.Text.RegularExpressions.Regex globalSymbols = new System.Text.RegularExpressions.Regex(regString);
                System.Text.RegularExpressions.Regex globalSymbolsLink = new System.Text.RegularExpressions.Regex(regStringLink);
                System.Text.RegularExpressions.Match match = globalSymbols.Match(data);
                System.Text.RegularExpressions.Match matchLink = globalSymbolsLink.Match(data);
                return match.Success || matchLink.Success;
            }
            catch (System.Exception)
            {
                throw new System.Exception("Ошибка определения формата строки");
            }
        }

        /// <summary>
        /// Площадь проема двери или окна: наибольшая по максимальным из высоты/ширины и примерных высоты/ширины, наименьшая — по минимальным
        /// </summary>
        /// <param name="elem">Выбранный элемент</param>
        /// <param name="square">Наименьшая площадь проема</param>
        /// <returns>Наибольшая площадь проема</returns>
        private static double GetAreaWindowDoorMinMax(Autodesk.Revit.DB.FamilyInstance elem, out double square)
        {
            // Each value is read only when uslovie accepts its parameter; otherwise it stays 0.
            var parameterExampleHeigt = Select_Parameter(elem, "примерная высота");
            var parameterExampleWidth = Select_Parameter(elem, "примерная ширина");
            var parameterHeight = Select_Parameter(elem, "высота");
            var parameterWidth = Select_Parameter(elem, "ширина");
            square = 0;
            double eHeight = 0;
            double eWidth = 0;
            double height = 0;
            double width = 0;
            if (uslovie(parameterExampleHeigt)) eHeight = parameterExampleHeigt.AsDouble();
            if (uslovie(parameterExampleWidth)) eWidth = parameterExampleWidth.AsDouble();
            if (uslovie(parameterWidth)) width = parameterWidth.AsDouble();
            if (uslovie(parameterHeight)) height = parameterHeight.AsDouble();
            // AsDouble returns Revit internal units, so both areas are in square feet. Example:
            // approximate height 7 and height 6.9, approximate width 3 and width 3.1 give a
            // largest area of 7 × 3.1 = 21.7 and a smallest of 6.9 × 3 = 20.7. If one dimension is
            // missing, the smallest area becomes 0.
            var result = System.Math.Round(System.Math.Max(eHeight, height) * System.Math.Max(eWidth, width), 6);
            square = System.Math.Round(System.Math.Min(eHeight, height) * System.Math.Min(eWidth, width), 6);
            return result;
        }
        /// <summary>
        /// Ширина проема двери или окна в мм: наибольшая из ширины и примерной ширины
        /// </summary>
        /// <param name="elem">Выбранный элемент</param>
        private static double GetLengthWindowMinMax(Autodesk.Revit.DB.FamilyInstance elem)
        {
            var parameterExampleHeigt = Select_Parameter(elem, "примерная высота");
            var parameterExampleWidth = Select_Parameter(elem, "примерная ширина");
            var parameterHeight = Select_Parameter(elem, "высота");
            var parameterWidth = Select_Parameter(elem, "ширина");
            double eHeight = 0;
            double eWidth = 0;
            double height = 0;
            double width = 0;
            if (uslovie(parameterExampleHeigt)) eHeight = parameterExampleHeigt.AsDouble();
            if (uslovie(parameterExampleWidth)) eWidth = parameterExampleWidth.AsDouble();
            if (uslovie(parameterWidth)) width = parameterWidth.AsDouble();
            if (uslovie(parameterHeight)) height = parameterHeight.AsDouble();
            // 304.8 converts internal feet to millimetres, rounded to 2 places. Example: widths of
            // 3 and 2.9 feet give 3 × 304.8 = 914.4 mm.
            return System.Math.Round(System.Math.Max(eWidth, width) * 304.8, 2);
        }

        /// <summary>
        /// Нахождение площади проема стены, в которой найдено окно или дверь
        /// </summary>
        /// <param name="elem">Выбранное окно или дверь</param>
        private static double GetAreaWindowDoorFromWall(Autodesk.Revit.DB.FamilyInstance elem)
        {
            var doc = elem.Document;
            // Ordinary walls and face walls are searched separately, and a wall is kept when
            // FindWindowDoorInWall finds elem among its inserts.
            var wallsI = (from m in new Autodesk.Revit.DB.FilteredElementCollector(doc).OfClass(
                typeof(Autodesk.Revit.DB.Wall)) where FindWindowDoorInWall(m, elem) select m);
            var wallsII = (from m in new Autodesk.Revit.DB.FilteredElementCollector(doc).OfClass(
                typeof(Autodesk.Revit.DB.FaceWall)) where FindWindowDoorInWall(m, elem) select m);

            System.Text.StringBuilder strBuild = new System.Text.StringBuilder();
            double a = 0.0;
            double b = 0.0;
            // The walls are listed before the insert is deleted, since afterwards it is in none of
            // them.
            var setWall = wallsI.Union(wallsII).ToList();
            foreach (var m in setWall)
            {
                // a is the combined computed host area of those walls while the opening still cuts
                // them.
                a = a + m.get_Parameter(Autodesk.Revit.DB.BuiltInParameter.HOST_AREA_COMPUTED).AsDouble();
            }
            // Transaction.Start needs a context where a new transaction may be opened. The
            // RollBack in finally undoes the delete whether or not it succeeded, so the document
            // ends unchanged.
            var tr = new Autodesk.Revit.DB.Transaction(doc, "Площадь проема");
            tr.Start();
            try
            {
                doc.Delete(elem.Id);
                // Regenerate updates HOST_AREA_COMPUTED so the sums below reflect the walls
                // without the opening.
                doc.Regenerate();
                foreach (var m in setWall)
                {
                    b = b + m.get_Parameter(Autodesk.Revit.DB.BuiltInParameter.HOST_AREA_COMPUTED).AsDouble();
                }
            }
            finally
            {
                tr.RollBack();
            }
            // The opening's area is the growth in wall area once its cut is gone. Example: a = 100
            // and b = 121.5 give 21.5 square feet; an insert found in no wall gives 0.
            double result = b - a;
            return result;
        }

        /// <summary>
        /// Returns true when wallElement is a Wall or FaceWall whose FindInserts list contains
        /// elem's id. All four flags are true, so rectangular openings, shadows, embedded walls and
        /// shared embedded inserts are all included; any other element class gives false.
        /// </summary>
        private static bool FindWindowDoorInWall(Autodesk.Revit.DB.Element wallElement, Autodesk.Revit.DB.FamilyInstance elem)
        {
            var wall_1 = wallElement as Autodesk.Revit.DB.Wall;
            if (wall_1 != null) return wall_1.FindInserts(true, true, true, true).Contains(elem.Id);
            var wall_2 = wallElement as Autodesk.Revit.DB.FaceWall;
            if (wall_2 != null) return wall_2.FindInserts(true, true, true, true).Contains(elem.Id);
            return false;
        }

        /// <summary>
        /// Получение площади проема заполнения
        /// </summary>
        /// <param name="elem">Выбранный элемент</param>
        private static double GetAreaOpeningFromDataStorage(Autodesk.Revit.DB.Element elem)
        {
            try
            {
                // The stored settings text is a series of "typeId*area" records separated by '>'.
                // Example: "123*1.5>456*2>" gives 2 for an element whose type id is 456.
                SettingsDataStorage dataStorage = new SettingsDataStorage(elem.Document);
                // ElementId.ToString gives the numeric id as text, which is then compared after
                // trimming with the part before '*'.
                string TypeID = elem.GetTypeId().ToString();
                string entityString = dataStorage.Read();
                if (string.IsNullOrEmpty(entityString)) return -1;
                string[] str = entityString.Split('>');
                foreach (var el in str)
                {
                    if (string.IsNullOrEmpty(el)) continue;
                    // A record without '*' makes IndexOf return -1 so that Substring throws. That
                    // exception, like a failing number conversion, is caught below and gives -1,
                    // the value also returned when nothing is stored or no type matches.
                    int ind = el.IndexOf('*');
                    string id = el.Substring(0, ind);
                    if (id.Trim() == TypeID.Trim())
                    {
                        string s = el.Substring(ind + 1);
                        return System.Convert.ToDouble(s);
                    }
                }
                return -1;
            }
            catch (System.Exception )
            {
                return -1;
            }
        }
    }
}
