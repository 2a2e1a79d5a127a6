/*
 * Collects Revit reinforcement elements of three classes: Rebar, RebarInSystem and FabricSheet.
 * The three list methods start from a reference element and read its host and its type. They
 * gather the chosen reinforcement of those classes with document-wide collectors and, when asked,
 * keep only items with the same type id and a host of the same category. GetRebarList goes the
 * other way, from a host element to every reinforcement element whose host id matches it. The
 * remaining helpers each read one property of a single reinforcement element: host id, host
 * category id, shape id, or type id with shape and host category.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;

namespace SOLMEREN
{
    public partial class Class1
    {
        /// <summary>
        /// Retorna lista dos elementos selecionados par seleção
        /// </summary>
        /// <param name="elem">Elemento armadura</param>
        /// <param name="onlyCategoryHost">Se "true" aceita os elementos seleciondaos da mesma categoria "Host", sejam fundações, lajes, vigas, pilares etc</param>
        /// <param name="coll">Lista de elementos selecionados </param>
        public static List<ElementId> rebarList(Element elem, bool onlyCategoryHost, IEnumerable<Element> coll)
        {
            // Host of the reference element. It is set only when elem is exactly a RebarInSystem,
            // Rebar or FabricSheet, so callers are expected to pass one of those; the host
            // category lookup below depends on it.
            ElementId id_HostElement = null;

            Rebar rebar = null;

            RebarInSystem rebarSys = null;

            FabricSheet fabricSheet = null;

            // Ids of the selection are gathered here so the collector queries below can test
            // membership by id.
            List<ElementId> ids = new List<ElementId>();

            //Lista de Ids selecionados no projeto do revit
            foreach (Element el in coll)
            {
                ids.Add(el.Id);
            }

            // GetType() == typeof(...) matches the exact runtime class, not subclasses. The three
            // checks therefore exclude one another, and at most one assigns the host. FabricSheet
            // exposes its host through the HostId property instead of GetHostId().
            if (elem.GetType() == typeof(RebarInSystem))
            {
                rebarSys = elem as RebarInSystem;

                id_HostElement = rebarSys.GetHostId();
            }
            if (elem.GetType() == typeof(Rebar))
            {
                rebar = elem as Rebar;

                id_HostElement = rebar.GetHostId();
            }

            if (elem.GetType() == typeof(FabricSheet))
            {
                fabricSheet = elem as FabricSheet;

                id_HostElement = fabricSheet.HostId;
            }


            // The host category is the value each candidate is compared with when onlyCategoryHost
            // is true. It is looked up even when the flag is false.
            Document doc = elem.Document;

            //Categoria de armadura do tipo de elemento Host
            Autodesk.Revit.DB.Category category = doc.GetElement(id_HostElement).Category;

            List<ElementId> id_Rebars = null;

            //Tipo da armadura selecionada
            ElementId typeRebar = elem.GetTypeId();

            // Each reinforcement class gets its own class filter and its own collector, and each
            // collector feeds only its own query chain.
            ElementClassFilter elemRebar = new ElementClassFilter(typeof(Rebar));

            ElementClassFilter elemRebarInSystem = new ElementClassFilter(typeof(RebarInSystem));

            ElementClassFilter elemFabricSheet = new ElementClassFilter(typeof(FabricSheet));

            FilteredElementCollector rebarCollector = new FilteredElementCollector(doc);

            FilteredElementCollector rebarInSystemCollector = new FilteredElementCollector(doc);

            FilteredElementCollector fabricSheetCollector = new FilteredElementCollector(doc);

            // Deferred query: when enumerated, it walks every non-type element of this class in
            // the document and keeps those whose id is in the selection. It runs only when the
            // loops or the union below enumerate it.
            IEnumerable<Element> rebars = rebarCollector
            .WherePasses(elemRebar)
            .WhereElementIsNotElementType()
            .Where(e => ids.Contains(e.Id));

            IEnumerable<Element> rebarsInSystem = rebarInSystemCollector
            .WherePasses(elemRebarInSystem)
            .WhereElementIsNotElementType()
            .Where(e => ids.Contains(e.Id));

            IEnumerable<Element> fabSheet = fabricSheetCollector
            .WherePasses(elemFabricSheet)
            .WhereElementIsNotElementType()
            .Where(e => ids.Contains(e.Id));



            // One result list per class, merged once all three loops have run.
            List<ElementId> idsRebar_1 = new List<ElementId>();

            List<ElementId> idsRebar_2 = new List<ElementId>();

            List<ElementId> idsRebar_3 = new List<ElementId>();

            // Example: the selection holds three beam Rebar of type T, one column Rebar of type T,
            // one FabricSheet and a wall, and elem is one of the beam bars. With the flag true,
            // the three beam bars pass. The column bar fails the category test and the sheet fails
            // the type test, so three ids come back. With the flag false, five ids come back. The
            // wall is dropped in both branches because it matches no class filter.
            if (onlyCategoryHost)
            {

                foreach (var el in rebars)
                {
                    ElementId id = el.Id;

                    // The element is fetched again by id and cast. The collector already filtered
                    // on this class, so the cast yields a Rebar.
                    Rebar rebar_1 = doc.GetElement(id) as Rebar;

                    ElementId idHost = rebar_1.GetHostId();

                    // The host is looked up per candidate. A candidate is kept only if its type id
                    // equals elem's type id and its host category equals the host category of
                    // elem.
                    Autodesk.Revit.DB.Category category2 = doc.GetElement(idHost).Category;

                    if (rebar_1.GetTypeId() == typeRebar && category2.Id == category.Id)
                    {
                        idsRebar_1.Add(id);
                    }
                }

                foreach (var el in rebarsInSystem)
                {
                    ElementId id = el.Id;

                    RebarInSystem rebar_1 = doc.GetElement(id) as RebarInSystem;

                    ElementId idHost = rebar_1.GetHostId();

                    Autodesk.Revit.DB.Category category2 = doc.GetElement(idHost).Category;

                    if (rebar_1.GetTypeId() == typeRebar && category2.Id == category.Id)
                    {
                        idsRebar_2.Add(id);
                    }
                }

                foreach (var el in fabSheet)
                {
                    ElementId id = el.Id;

                    FabricSheet rebar_1 = doc.GetElement(id) as FabricSheet;

                    ElementId idHost = rebar_1.HostId;

                    Autodesk.Revit.DB.Category category2 = doc.GetElement(idHost).Category;

                    if (rebar_1.GetTypeId() == typeRebar && category2.Id == category.Id)
                    {
                        idsRebar_3.Add(id);
                    }
                }

                // Each element has a single runtime class, so the three lists hold distinct ids.
                // The union keeps them in Rebar, RebarInSystem, FabricSheet order.
                id_Rebars = idsRebar_1.Union(idsRebar_2).Union(idsRebar_3).ToList();
            }
            else
            {
                List<ElementId> id_Rebars_All = new List<ElementId>();
                // Without the host filter, every selected element of the three classes is
                // returned, whatever its type or host.
                foreach (var el in rebars.Union(rebarsInSystem).Union(fabSheet))
                {
                    id_Rebars_All.Add(el.Id);
                }

                id_Rebars = id_Rebars_All;
            }

            return id_Rebars;
        }
        /// <summary>
        /// Retorna lista dos elementos selecionados par seleção
        /// </summary>
        /// <param name="elem">Elemento armadura</param>
        /// <param name="onlyCategoryHost">Se "true" aceita os elementos seleciondaos da mesma categoria "Host", sejam fundações, lajes, vigas, pilares etc</param>
        /// <param name="coll">Lista de elementos selecionados </param>
        public static List<Element> rebarListElement(Element elem, bool onlyCategoryHost, IEnumerable<Element> coll)
        {
            // Same flow as rebarList, but the matching Element objects are returned instead of
            // their ids.
            ElementId id_HostElement = null;

            Rebar rebar = null;

            RebarInSystem rebarSys = null;

            FabricSheet fabricSheet = null;

            List<ElementId> ids = new List<ElementId>();

            //Lista de Ids selecionados no projeto do revit
            foreach (Element el in coll)
            {
                ids.Add(el.Id);
            }

            if (elem.GetType() == typeof(RebarInSystem))
            {
                rebarSys = elem as RebarInSystem;

                id_HostElement = rebarSys.GetHostId();
            }
            if (elem.GetType() == typeof(Rebar))
            {
                rebar = elem as Rebar;

                id_HostElement = rebar.GetHostId();
            }

            if (elem.GetType() == typeof(FabricSheet))
            {
                fabricSheet = elem as FabricSheet;

                id_HostElement = fabricSheet.HostId;
            }


            // The document of the reference element is used both for the host lookups and for the
            // collectors, so the candidates are searched in that same document.
            Document doc = elem.Document;

            //Categoria de armadura do tipo de elemento Host
            Autodesk.Revit.DB.Category category = doc.GetElement(id_HostElement).Category;

            List<Element> id_Rebars = null;

            //Tipo da armadura selecionada
            ElementId typeRebar = elem.GetTypeId();

            ElementClassFilter elemRebar = new ElementClassFilter(typeof(Rebar));

            ElementClassFilter elemRebarInSystem = new ElementClassFilter(typeof(RebarInSystem));

            ElementClassFilter elemFabricSheet = new ElementClassFilter(typeof(FabricSheet));

            FilteredElementCollector rebarCollector = new FilteredElementCollector(doc);

            FilteredElementCollector rebarInSystemCollector = new FilteredElementCollector(doc);

            FilteredElementCollector fabricSheetCollector = new FilteredElementCollector(doc);

            // Same deferred collector queries as in rebarList, filtered by the ids taken from
            // coll.
            IEnumerable<Element> rebars = rebarCollector
            .WherePasses(elemRebar)
            .WhereElementIsNotElementType()
            .Where(e => ids.Contains(e.Id));

            IEnumerable<Element> rebarsInSystem = rebarInSystemCollector
            .WherePasses(elemRebarInSystem)
            .WhereElementIsNotElementType()
            .Where(e => ids.Contains(e.Id));

            IEnumerable<Element> fabSheet = fabricSheetCollector
            .WherePasses(elemFabricSheet)
            .WhereElementIsNotElementType()
            .Where(e => ids.Contains(e.Id));



            List<Element> idsRebar_1 = new List<Element>();

            List<Element> idsRebar_2 = new List<Element>();

            List<Element> idsRebar_3 = new List<Element>();

            if (onlyCategoryHost)
            {

                foreach (var el in rebars)
                {
                    // The collector's element is cast directly, without the extra GetElement
                    // lookup used in rebarList.
                    Rebar rebar_1 = el as Rebar;

                    ElementId idHost = rebar_1.GetHostId();

                    Autodesk.Revit.DB.Category category2 = doc.GetElement(idHost).Category;

                    if (rebar_1.GetTypeId() == typeRebar && category2.Id == category.Id)
                    {
                        idsRebar_1.Add(el);
                    }
                }

                foreach (var el in rebarsInSystem)
                {
                    RebarInSystem rebar_1 = el as RebarInSystem;

                    ElementId idHost = rebar_1.GetHostId();

                    Autodesk.Revit.DB.Category category2 = doc.GetElement(idHost).Category;

                    if (rebar_1.GetTypeId() == typeRebar && category2.Id == category.Id)
                    {
                        idsRebar_2.Add(el);
                    }
                }

                foreach (var el in fabSheet)
                {
                    FabricSheet rebar_1 = el as FabricSheet;

                    ElementId idHost = rebar_1.HostId;

                    Autodesk.Revit.DB.Category category2 = doc.GetElement(idHost).Category;

                    if (rebar_1.GetTypeId() == typeRebar && category2.Id == category.Id)
                    {
                        idsRebar_3.Add(el);
                    }
                }

                // Here Union compares Element objects. The three lists come from different classes
                // and each element is enumerated once, so the merge keeps all of them in class
                // order.
                id_Rebars = idsRebar_1.Union(idsRebar_2).Union(idsRebar_3).ToList();
            }
            else
            {
                List<Element> id_Rebars_All = new List<Element>();
                // Every selected element of the three classes is added as is, with no type or host
                // check.
                foreach (var el in rebars.Union(rebarsInSystem).Union(fabSheet))
                {
                    id_Rebars_All.Add(el);
                }

                id_Rebars = id_Rebars_All;
            }


            return id_Rebars;
        }
        /// <summary>
        /// Retorna lista dos elementos selecionados par seleção
        /// </summary>
        /// <param name="elem">Elemento armadura</param>
        /// <param name="onlyCategoryHost">Se "true" aceita os elementos seleciondaos da mesma categoria "Host", sejam fundações, lajes, vigas, pilares etc</param>
        /// <param name="listId">Lista Ids</param>
        public static List<ElementId> rebarListElement(Element elem, bool onlyCategoryHost, IEnumerable<ElementId> listId)
        {
            // This overload takes the ids directly instead of a selection of elements and returns
            // ids like rebarList. The host and type rules are the same.
            ElementId id_HostElement = null;

            Rebar rebar = null;

            RebarInSystem rebarSys = null;

            FabricSheet fabricSheet = null;

            if (elem.GetType() == typeof(RebarInSystem))
            {
                rebarSys = elem as RebarInSystem;

                id_HostElement = rebarSys.GetHostId();
            }
            if (elem.GetType() == typeof(Rebar))
            {
                rebar = elem as Rebar;

                id_HostElement = rebar.GetHostId();
            }

            if (elem.GetType() == typeof(FabricSheet))
            {
                fabricSheet = elem as FabricSheet;

                id_HostElement = fabricSheet.HostId;
            }


            Document doc = elem.Document;

            //Categoria de armadura do tipo de elemento Host
            Autodesk.Revit.DB.Category category = doc.GetElement(id_HostElement).Category;

            List<ElementId> id_Rebars = null;

            //Tipo da armadura selecionada
            ElementId typeRebar = elem.GetTypeId();

            ElementClassFilter elemRebar = new ElementClassFilter(typeof(Rebar));

            ElementClassFilter elemRebarInSystem = new ElementClassFilter(typeof(RebarInSystem));

            ElementClassFilter elemFabricSheet = new ElementClassFilter(typeof(FabricSheet));

            FilteredElementCollector rebarCollector = new FilteredElementCollector(doc);

            FilteredElementCollector rebarInSystemCollector = new FilteredElementCollector(doc);

            FilteredElementCollector fabricSheetCollector = new FilteredElementCollector(doc);

            // listId.Contains is called for every element of the class in the document, and a lazy
            // sequence passed as listId is enumerated again on each call.
            IEnumerable<Element> rebars = rebarCollector
            .WherePasses(elemRebar)
            .WhereElementIsNotElementType()
            .Where(e => listId.Contains(e.Id));

            IEnumerable<Element> rebarsInSystem = rebarInSystemCollector
            .WherePasses(elemRebarInSystem)
            .WhereElementIsNotElementType()
            .Where(e => listId.Contains(e.Id));

            IEnumerable<Element> fabSheet = fabricSheetCollector
            .WherePasses(elemFabricSheet)
            .WhereElementIsNotElementType()
            .Where(e => listId.Contains(e.Id));



            List<ElementId> idsRebar_1 = new List<ElementId>();

            List<ElementId> idsRebar_2 = new List<ElementId>();

            List<ElementId> idsRebar_3 = new List<ElementId>();

            // The host category and type tests match those of the other two list methods. Only the
            // source of the allowed ids differs.
            if (onlyCategoryHost)
            {

                foreach (var el in rebars)
                {
                    Rebar rebar_1 = el as Rebar;

                    ElementId idHost = rebar_1.GetHostId();

                    Autodesk.Revit.DB.Category category2 = doc.GetElement(idHost).Category;

                    if (rebar_1.GetTypeId() == typeRebar && category2.Id == category.Id)
                    {
                        idsRebar_1.Add(el.Id);
                    }
                }

                foreach (var el in rebarsInSystem)
                {
                    RebarInSystem rebar_1 = el as RebarInSystem;

                    ElementId idHost = rebar_1.GetHostId();

                    Autodesk.Revit.DB.Category category2 = doc.GetElement(idHost).Category;

                    if (rebar_1.GetTypeId() == typeRebar && category2.Id == category.Id)
                    {
                        idsRebar_2.Add(el.Id);
                    }
                }

                foreach (var el in fabSheet)
                {
                    FabricSheet rebar_1 = el as FabricSheet;

                    ElementId idHost = rebar_1.HostId;

                    Autodesk.Revit.DB.Category category2 = doc.GetElement(idHost).Category;

                    if (rebar_1.GetTypeId() == typeRebar && category2.Id == category.Id)
                    {
                        idsRebar_3.Add(el.Id);
                    }
                }

                // The three id lists come from distinct classes, so the union equals their
                // concatenation.
                id_Rebars = idsRebar_1.Union(idsRebar_2).Union(idsRebar_3).ToList();
            }
            else
            {
                List<ElementId> id_Rebars_All = new List<ElementId>();
                // Without the host filter, every id in listId that names a Rebar, RebarInSystem or
                // FabricSheet in the document is returned.
                foreach (var el in rebars.Union(rebarsInSystem).Union(fabSheet))
                {
                    id_Rebars_All.Add(el.Id);
                }

                id_Rebars = id_Rebars_All;
            }

            
            return id_Rebars;
        }
        
        /// <summary>
        /// Todos os elementos que contem na uma central de alocação/agregação
        /// </summary>
        public static IEnumerable<ElementId> GetRebarList(Element elem)
        {
            // elem itself is treated as the host. Every reinforcement element in the document
            // whose host id equals elem's id is returned.
            Document doc = elem.Document;
            ElementId id_Host = elem.Id;

            ElementClassFilter elemRebar = new ElementClassFilter(typeof(Rebar));

            ElementClassFilter elemRebarInSystem = new ElementClassFilter(typeof(RebarInSystem));

            ElementClassFilter elemFabricSheet = new ElementClassFilter(typeof(FabricSheet));

            FilteredElementCollector rebarCollector = new FilteredElementCollector(doc);

            FilteredElementCollector rebarInSystemCollector = new FilteredElementCollector(doc);

            FilteredElementCollector fabricSheetCollector = new FilteredElementCollector(doc);

            // ToElements materializes the full document-wide list of each class before the three
            // lists are united and scanned.
            IList<Element> rebars = rebarCollector.WherePasses(elemRebar).WhereElementIsNotElementType().ToElements();
            IList<Element> rebarsInSystem = rebarInSystemCollector.WherePasses(elemRebarInSystem).WhereElementIsNotElementType().ToElements();
            IList<Element> fabSheet = fabricSheetCollector.WherePasses(elemFabricSheet).WhereElementIsNotElementType().ToElements();

            List<ElementId> id_Rebars = new List<ElementId>();

            //==========================================================================
            //Consulta a seleção dos elementos
            foreach (Element ele in rebars.Union(rebarsInSystem).Union(fabSheet))
            {
                // An exception raised while reading one element is caught and ignored. That
                // element is left out and the scan goes on with the next one.
                try
                {
                    // Each is-check compares that class's host id with id_Host. FabricSheet uses
                    // the HostId property, while the other two classes call GetHostId().
                    if (ele is FabricSheet)
                    {
                        if (((FabricSheet)ele).HostId == id_Host)
                        {
                            id_Rebars.Add(ele.Id);
                        }
                    }
                    if (ele is RebarInSystem)
                    {
                        if (((RebarInSystem)ele).GetHostId() == id_Host)
                        {
                            id_Rebars.Add(ele.Id);
                        }
                    }
                    if (ele is Rebar)
                    {
                        if (((Rebar)ele).GetHostId() == id_Host)
                        {
                            id_Rebars.Add(ele.Id);
                        }
                    }
                }
                catch (Exception) { }
            }//Fim foreach
             //============================================================================

            return id_Rebars;
        }
        /// <summary>
        /// Obtém Id da categoria do elemento Host, seja fundação, pilares, vigas, lajes....
        /// </summary>
        public static ElementId GetHostTypeId(Element elem)
        {
            // Returns the category id of the host, not a type id: the host element is loaded and
            // its Category read. For example, a Rebar hosted in a beam yields the beam's category
            // id. Any other class of elem yields null.
            Rebar rebar = null;
            RebarInSystem rebarSys = null;
            FabricSheet fabricSheet = null;
            Document doc = elem.Document;

            if (elem.GetType() == typeof(RebarInSystem))
            {
                rebarSys = elem as RebarInSystem;

                return doc.GetElement(rebarSys.GetHostId()).Category.Id;
            }
            else
            if (elem.GetType() == typeof(Rebar))
            {
                rebar = elem as Rebar;
                
                return doc.GetElement(rebar.GetHostId()).Category.Id;
            }
            else
            if (elem.GetType() == typeof(FabricSheet))
            {
                fabricSheet = elem as FabricSheet;

                return doc.GetElement(fabricSheet.HostId).Category.Id;
            }

            return null;
        }
        /// <summary>
        /// IdHost da armadura, pode ser viga, pilar, fundação.....
        /// </summary>
        public static ElementId GetHostId(Element elem)
        {
            // Only Rebar and RebarInSystem are handled. A FabricSheet, or any other element,
            // yields null.
            Rebar rebar = null;
            RebarInSystem rebarSys = null;
            Document doc = elem.Document;

            // The exact class is matched here, as in the list methods, so a subclass of either
            // type falls through to null.
            if (elem.GetType() == typeof(RebarInSystem))
            {
                rebarSys = elem as RebarInSystem;

                return rebarSys.GetHostId();
            }
            else
            if (elem.GetType() == typeof(Rebar))
            {
                rebar = elem as Rebar;

                return rebar.GetHostId();
            }


            return null;
        }
        /// <summary>
        /// Id do tipo de shape das armaduras (Type Image)
        /// </summary>
        public static ElementId GetShapeRebars(Element elem)
        {
            // RebarInSystem exposes its shape through the RebarShapeId property, and Rebar through
            // GetShapeId(). Other classes, FabricSheet included, yield null.
            Rebar rebar = null;
            RebarInSystem rebarSys = null;
            Document doc = elem.Document;

            if (elem.GetType() == typeof(RebarInSystem))
            {
                rebarSys = elem as RebarInSystem;

                return rebarSys.RebarShapeId;
            }
            else
            if (elem.GetType() == typeof(Rebar))
            {
                rebar = elem as Rebar;

                return rebar.GetShapeId();
            }


            return null;
        }
        /// <summary>
        /// Id do tipo da armadura, Id da image type, Id da categoria do elemento Host da armadura
        /// </summary>
        public static ElementId GetTypeIdShapeCategoryHostRebars(Element el, out ElementId shapeId, out ElementId categoryHostId)
        {
            // Returns the element's type id and sets two out values: the shape id and the category
            // id of the host.
            Document doc = el.Document;

            // Both out values start from Const.idInvalid so they are assigned on every path. A
            // FabricSheet has no shape read and keeps that value in shapeId, and an element of any
            // other class keeps it in both.
            shapeId = new ElementId(Const.idInvalid);

            categoryHostId = new ElementId(Const.idInvalid);

            if (el.GetType() == typeof(RebarInSystem))
            {
                RebarInSystem e = el as RebarInSystem;
                
                shapeId = e.RebarShapeId;

                // The host category is read the same way as in GetHostTypeId, by loading the host
                // element and taking its Category.
                categoryHostId = doc.GetElement(e.GetHostId()).Category.Id;
            }
            else
            if (el.GetType() == typeof(Rebar))
            {
                shapeId = (el as Rebar).GetShapeId();

                categoryHostId = doc.GetElement((el as Rebar).GetHostId()).Category.Id;
            }
            else
            if (el.GetType() == typeof(FabricSheet))
            {
                categoryHostId = doc.GetElement((el as FabricSheet).HostId).Category.Id;
            }

            // The type id is read for every class, including classes that none of the branches
            // above match.
            return el.GetTypeId();
        }
    }
}
