/*
 * Copies an element's ABC string, a '?'-separated list of entries, onto other Revit elements. For
 * each target it keeps only the entries whose referenced parameters exist there, and it rewrites
 * the element id carried in each entry. The constructors either read the source string from an
 * element or take it as given, then split it into ParametersExample objects, each holding one
 * entry and the parameter names found after "RVT" in it. The duplication methods walk the targets
 * and compare those names with the "Name=value" text that Class1 collects for each target. They
 * then build a string per target, write it through SetABCMain, and return the ids written plus a
 * text report of failures. Two static methods run the same checks for stacked walls and store the
 * result with ABCForDataStorage.
 */
using Autodesk.Revit.UI;
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using Autodesk.Revit.DB.Architecture;

namespace SOLMEREN
{
    /// <summary>
    /// Holds one source element and its parsed ABC entries; which fields are filled depends on the
    /// constructor used. For example, parametersExample stays null after the (Element, bool) and
    /// Stairs constructors, and abcElementExample is null after the (Element, int) one, so each
    /// duplication method depends on the constructor it is paired with.
    /// </summary>
    public class DuplicateABC
    {
        /// <summary>
        /// Элемент, с которого необходимо считать параметры.
        /// </summary>
        public Element elem;
        /// <summary>
        /// Формат ввода примерый элемента:
        /// Арма-тура=BetonFeature#390502373#@390502374#@390502377#@390502379#@?Армейка=3.41' шт*RV0#390502373#@Диаметр-арматуры=20' кг*RV0#390502374#.RV1.RV2.RV3.RV4#@?Длина-мм=500' мм*RV0#390502374#.RV1.RV2.RV3#@?Мп-кг=2,46' кг*RV0#390502373#.RV1.RV2.RV3.RV4#@?Объем-бетона=3,41' м3*RV0#390502373#.RV1.RV2.RV3.RV4#@?Объем-одного=0,001' м3*RV0#390502373#.RV1.RV2.RV3.RV4#
        /// </summary>
        public List<ParametersExample> parametersExample { get; set; }
        /// <summary>
        /// Строка, для выбираемых строк в таблице.
        /// </summary>
        public List<string> abcElement { get; set; }
        /// <summary>
        /// Строка аннотации для каждого конкрентого элемента. Т.е. как выглядит уже аннотация у текущего элемента
        /// </summary>
        public string abcElementExample { get; set; }
        /// <summary>
        /// Список лестниц
        /// </summary>
        public List<string> listStairs { get; set; }
        /// <summary>
        /// Read by CheckElement and CheckElementWithoutTransaction when a target's category first
        /// needs the parameter bound; it is assigned by the string and Stairs constructors or
        /// through this setter, and is separate from the cD argument those methods receive.
        /// </summary>
        public ExternalCommandData cData { get; set; }
        /// <summary>
        /// Value of ABC parameter
        /// </summary>
        public string val { get; set; }
        /// <summary>
        /// Definition of the GUID-identified parameter; only the (Element) and (Element, bool)
        /// constructors assign it.
        /// </summary>
        private Definition defABC { get; set; }
        /// <summary>
        /// Конструктор для колонн и балок
        /// </summary>
        /// <param name="elem"></param>
        public DuplicateABC(Element elem)
        {
            // The parameter is looked up by its shared-parameter GUID; get_Parameter returns null
            // when the element lacks it, and the next line then throws on .Definition.
            Guid abc = Guid.Parse("be5a7083-1510-40b2-a346-8e3ddb9dc1dc");
            this.defABC = elem.get_Parameter(abc).Definition;
            abcElementExample = elem.get_Parameter(abc).AsString();
            this.parametersExample = new List<ParametersExample>();
            this.elem = elem;
            char[] delimChars = "?".ToCharArray();
            // The entries are parsed from val, which Class1.GetStringParameterABC supplies, not
            // from abcElementExample read above.
            val = Class1.GetStringParameterABC(this.elem);
            string[] nameForSelect = val.Split(delimChars);
            // i counts only non-empty pieces, so for "?A?B" the leading empty piece is skipped, A
            // gets index 0 and B gets index 1.
            int i = 0;
            foreach (string parametr in nameForSelect)
            {
                if (string.IsNullOrEmpty(parametr)) continue;
                var examp = new ParametersExample(parametr, i);
                this.parametersExample.Add(examp);
                i++;
            }
        }
        //Конструктор Дубликата для всех основных элементов.
        public DuplicateABC(Element elem,int a)
        {
            // Parses exactly like the (Element) constructor, but defABC and abcElementExample are
            // left unset and the int argument is not read.
            parametersExample = new List<ParametersExample>();
            this.elem = elem;
            char[] delimChars = "?".ToCharArray();
            val = Class1.GetStringParameterABC(this.elem);
            string[] nameForSelect = val.Split(delimChars);
            int i = 0;
            foreach (string parametr in nameForSelect)
            {
                if (string.IsNullOrEmpty(parametr)) continue;
                var examp = new ParametersExample(parametr, i);
                this.parametersExample.Add(examp);
                i++;
            }

        }
        /// <summary>
        /// Конструктор для дубликатов по категориям.
        /// </summary>
        /// <param name="elem"></param>
        public DuplicateABC(Element elem, BuiltInCategory bc)
        {
            // abcElementExample is set to an empty string instead of being read from the element,
            // and the category argument is not read; parsing otherwise matches the (Element)
            // constructor.
            abcElementExample = string.Empty;
            this.parametersExample = new List<ParametersExample>();
            this.elem = elem;
            char[] delimChars = "?".ToCharArray();
            val = Class1.GetStringParameterABC(this.elem);
            string[] nameForSelect = val.Split(delimChars);
            int i = 0;
            foreach (string parametr in nameForSelect)
            {
                if (string.IsNullOrEmpty(parametr)) continue;
                var examp = new ParametersExample(parametr, i);
                this.parametersExample.Add(examp);
                i++;
            }
        }

        public DuplicateABC(Element elem,bool isArm)
        {
            // Reads the source string and definition without parsing entries, so parametersExample
            // stays null; the DuplicateWithoutCheck methods do not read that list and work from
            // val and abcElementExample only.
            Guid abc = Guid.Parse("be5a7083-1510-40b2-a346-8e3ddb9dc1dc");
            this.abcElementExample = elem.get_Parameter(abc).AsString();
            this.defABC = elem.get_Parameter(abc).Definition;
            this.elem = elem;
            val = Class1.GetStringParameterABC(this.elem);
        }
        /// <summary>
        /// Конструктор для окна проверки правильности вводимого формата
        /// </summary>
        /// <param name="abcElementExample"></param>
        public DuplicateABC(string abcElementExample,ExternalCommandData cData)
        {
            // The string comes from the caller instead of an element, so elem and val stay null
            // and any method that starts from val receives a null string.
            this.abcElementExample = abcElementExample;
            this.parametersExample = new List<ParametersExample>();
            char[] delimChars = "?".ToCharArray();
            string whole = abcElementExample;
            this.cData = cData;
            string[] nameForSelect = whole.Split(delimChars);
            int i = 0;
            foreach (string parametr in nameForSelect)
            {
                if (string.IsNullOrEmpty(parametr)) continue;
                var examp = new ParametersExample(parametr, i);
                this.parametersExample.Add(examp);
                i++;
            }
        }
        /// <summary>
        /// Конструктор для дубликатов на лестницы
        /// </summary>
        public DuplicateABC(Stairs stair,ExternalCommandData cData)
        {
            // Stair entries are kept as raw strings in listStairs, including empty pieces from a
            // leading or doubled '?', and no ParametersExample objects are built.
            Guid abc = Guid.Parse("be5a7083-1510-40b2-a346-8e3ddb9dc1dc");
            this.abcElementExample = stair.get_Parameter(abc).AsString();
            char[] delimChars = "?".ToCharArray();
            string whole = this.abcElementExample;
            this.cData = cData;
            this.listStairs = whole.Split(delimChars).ToList();
        }
        #region Функции дублирования
        /// <summary>
        /// Функция проверки
        /// </summary>
        /// <param name="listEl">Список элементов для дублирования</param>
        /// <param name="list">Аутпут, который возвращает элементы, которым надо записать параметры</param>
        /// <returns></returns>
        public StringBuilder CheckElement(ExternalCommandData cD, List<Element> listEl, out List<ElementId> list,bool paint)
        {
            // The whole batch runs in one transaction. Failures of a single element are caught
            // inside the loop so the remaining elements are still processed, and the transaction
            // is committed once after the loop.
            Document doc=cD.Application.ActiveUIDocument.Document;
            Transaction trans = new Transaction(doc, "Дублировать");
            StringBuilder stringBuilder = new StringBuilder();
            List<ElementId> listElId = new List<ElementId>();
            trans.Start();
            // The main window handle is passed to PropSOLMEREN.SetStatusText so progress text can
            // be shown while the loop runs.
            IntPtr pt = Process.GetCurrentProcess().MainWindowHandle;
            // current is the processed count at which the next progress update fires and toosmall
            // counts processed elements; both are doubles so they compare directly with the
            // rounded step count/10.
            double current = 0;
            double toosmall = 0;
            double count = listEl.Count();

            try
            {
                foreach (Element el in listEl)
                {
                    try
                    {
                        // elemRequest receives the target's parameters as "Name=value" lines; an
                        // entry is kept only if each of its names appears there with a non-empty
                        // value.
                        string elemRequest = string.Empty;

                        string abcElemExam = this.abcElementExample;
                        StringBuilder sb = new StringBuilder();
                        //Проверка на наличие параметров в конкретном элементе. Если таких параметров не ОБНАРУЖЕНО - пропустить
                        elemRequest = CollectParam(cD, el,Class1.Action.copy);
                        if (String.IsNullOrEmpty(elemRequest))
                        {
                            // The element is reported and skipped; the others are still checked.
                            stringBuilder.Append(el.Id?.ToString() + ": нет параметров");
                            continue;
                        }
                        // Entries are handled in parsed order, so the string built for the target
                        // keeps the source order.
                        foreach (ParametersExample par in this.parametersExample)
                        {
                            var valEach = par.valEach;
                            
                            // Entries containing '!' are hidden paint entries; with paint off they
                            // are left out of the target's string entirely.
                            if (valEach.Contains('!') && !paint) continue;
                            if (paint)
                            {
                                // allmatsPainted receives the materials painted on this element;
                                // with paint on, it is fetched again for every entry.
                                Paint.IsPainted(el, out List <ElementId> allmatsPainted);
                                

                                if (valEach.Contains('!'))//скрытый параметр окраски
                                {
                                    // The material id is the text between '!' and the next '#':
                                    // for "X!77#y" start is 1, end is 4 and strMat is "77". Text
                                    // that Convert.ToInt32 cannot parse throws, and the
                                    // per-element catch then reports only the element id.
                                    int start = valEach.IndexOf("!");
                                    int end = valEach.IndexOf("#", start+1);
                                    // If '!' has no '#' after it, the entry is not handled as a
                                    // paint entry and falls through to the ordinary name check
                                    // below.
                                    if (start !=-1 && end != -1)
                                    {
                                        string strMat = valEach.Substring(start+1, end-start-1);
                                        long intMat = Convert.ToInt32(strMat);
                                        ElementId MatEleId = new ElementId(intMat);
                                        // An entry whose material is not painted on the element is
                                        // reported with the material's name and left out; a
                                        // painted one is copied unchanged and its parameter names
                                        // are not checked.
                                        if (!allmatsPainted.Contains(MatEleId))
                                        {
                                           string namemat=doc.GetElement(MatEleId).Name;                                          
                                            stringBuilder.Append(System.Environment.NewLine);
                                            stringBuilder.Append(el.Id?.ToString() + ":");
                                            stringBuilder.Append("У элемента отсутствует материал "+ namemat+" в инструменте 'Краска'");
                                            
                                            continue;
                                        }
                                        sb.Append('?'+par.valEach);
                                        continue;
                                    }
                                }
                            }
                            if (string.IsNullOrEmpty(valEach)) continue;
                            // BB stays true only if every name in par.Params is found; an entry
                            // whose Params list is empty passes unchecked.
                            bool BB = true;
                            // Если в строке из кобобокса нет параметра, то отбрасываем данную строку                                   

                            foreach (var p in par.Params)
                            {
                                try
                                {
                                    // Prefixing "\n" lets a name on the first line match like the
                                    // others, and the second test rejects a name that is present
                                    // but has nothing after '='. For elemRequest "A=1\nB=\nC=2", A
                                    // and C pass while B fails.
                                    if (!("\n"+elemRequest).Contains("\n" + p + "=") || ("\n" + elemRequest).Contains("\n" + p + "=\n"))
                                    {
                                        stringBuilder.Append(System.Environment.NewLine);
                                        stringBuilder.Append(el.Id?.ToString() + ":");
                                        stringBuilder.Append(System.Environment.NewLine);
                                        stringBuilder.Append(valEach);
                                        stringBuilder.Append(":");
                                        stringBuilder.Append(System.Environment.NewLine);
                                        stringBuilder.Append(p);
                                        BB = false;
                                        string[] words=new string[1000];
                                        if (abcElementExample.Contains('\n'))
                                        {
                                            char[] delimChars = "\n".ToCharArray();
                                            words = abcElementExample.Split(delimChars);
                                        } else if (abcElementExample.Contains('?'))
                                        {
                                            char[] delimChars = "?".ToCharArray();
                                            words = abcElementExample.Split(delimChars);
                                        }
                                        
                                        var pr = words[par.index];
                                        if (!string.IsNullOrEmpty(pr))
                                        {
                                            int indsubstrl = pr.Trim().Length;
                                            if (indsubstrl == abcElemExam.Trim().Length)
                                            {
                                                abcElemExam = string.Empty;
                                                break;
                                            }
                                            int indsubstr = abcElemExam.IndexOf(pr);
                                            abcElemExam = abcElemExam.Remove(indsubstr, indsubstrl);
                                        }
                                    }
                                }
                                catch (Exception)
                                {
                                    // An exception while checking one name is reported for that
                                    // name only, and the loop goes on with the entry's remaining
                                    // names.
                                    stringBuilder.Append("\n" + el.Id?.ToString() + " нет параметра: " + p);
                                }
                            }
                            if (BB)
                            {
                                // Entries without '#' carry no id yet. Unless they end in '*' or
                                // '@', they get the tail "*#<id>#@", or "*#arm_<id>#@" for rebar
                                // and path reinforcement, so "A' шт" on element 512 becomes "?A'
                                // шт*#512#@". Entries ending in '*' or '@' are dropped, and
                                // entries with '#' are copied as they are and have their id
                                // rewritten below.
                                if (!valEach.Contains('#'))//скрытый параметр окраски
                                {
                                    if (valEach.Last() != '*'&& valEach.Last() != '@')
                                    {
                                        sb.Append('?');
                                        sb.Append(valEach);
                                        // GetHashCode of an int-based enum returns its numeric
                                        // value, so both sides compare category numbers.
                                        if ((long)SetABCMain.GetBuiltInCategory(el.Category) == Autodesk.Revit.DB.BuiltInCategory.OST_Rebar.GetHashCode()
                                            || (long)SetABCMain.GetBuiltInCategory(el.Category) == Autodesk.Revit.DB.BuiltInCategory.OST_PathRein.GetHashCode())
                                        {
                                            sb.Append("*#");
                                            sb.Append("arm_");
                                            sb.Append(el.Id);
                                            sb.Append("#@");
                                        }
                                        else
                                        {
                                            sb.Append("*#");
                                            sb.Append(el.Id);
                                            sb.Append("#@");
                                        }
                                    }
                                }
                                else sb.Append('?' + par.valEach);
                            }
                        }
                        // A target with no surviving entries gets nothing written and is not added
                        // to the returned list.
                        if (sb.Length == 0) continue;
                        string abcStr = sb.ToString();
                        // Removes the '?' placed in front of entries that start with a line break,
                        // so those entries are separated by the line break alone.
                        if (abcStr.Contains("?\n"))
                        {
                            abcStr = abcStr.Replace("?\n", "\n");
                        }
                        // The first "*#...#" token is taken as the id to replace. If it is longer
                        // than two characters and has no '.' or '!', every occurrence of it
                        // becomes this element's id, with "arm_" in front when the string contains
                        // "arm_", so "?A*#12345#@" on element 678 becomes "?A*#678#@". Other
                        // tokens holding a different id keep it. Strings without any such token
                        // get "*#<id>#@" in place of "*@".
                        int indel = abcStr.IndexOf("*#");
                        int indeh = abcStr.IndexOf("#", indel + "*#".Length);
                        if (indel != -1 && indeh != -1)
                        {
                            string abcLenth=string.Empty;
                            string str1 = abcStr.Substring(indel + "*#".Length, indeh - indel - "*#".Length);
                            if (str1.Length > 2 && !str1.Contains('.')&&!str1.Contains('!'))

                            {
                                if (abcStr.Contains("arm_")) abcStr = abcStr.Replace(str1, "arm_" + el.Id.ToString());
                                else abcStr = abcStr.Replace(str1, el.Id.ToString());
                            }
                        }
                        else
                        {
                            abcStr = abcStr.Replace("*@", "*#" + el.Id.ToString() + "#@");
                        }
                        SetABCMain setABC = new SetABCMain();
                        // GetStringForSetElement derives from abcStr the second argument of
                        // setABCWithoutTransaction; abcStr itself is passed as the third.
                        string str = SetABCMain.GetStringForSetElement(abcStr);
                        // When the element's category lacks the parameter, it is bound first, in
                        // this method's transaction; a failure throws and only this element is
                        // reported.
                        bool F = Class1.HasParameter(el);
                        // Если не смогли назначить параметр - собщаем об этом пользователю, и прерываем операцию
                        if (!F)
                        {
                            SetABCMain set = new SetABCMain();
                            // Binding uses the cData property, not the cD argument; when the
                            // instance has no cData, this line throws.
                            UIApplication ap = cData.Application;
                            Definition def = null;
                            InstanceBinding inst = null;
                            string err = string.Empty;
                            def = set.InsertPropertyABC(el, cData,out inst);
                            if (def == null)
                            {
                                throw new System.Exception("Невозможно назначить свойство категории" + el.Category.Name);
                            }
                            if (!set.InsertParametrABCforTrans(def, inst, el.Document))
                            {
                                throw new System.Exception("Свойсто АВС не может быть назначено категории " + el.Category.Name);
                            }
                        }

                        bool result = false;
                        // Structural column location marks get the string through data storage
                        // only.
                        if ((long)SetABCMain.GetBuiltInCategory(el.Category) == BuiltInCategory.OST_StructuralColumnLocationMark.GetHashCode())
                        {
                            result = setABC.setABCOnlyDataStorageWithoutTranz(el, abcStr);
                        }
                        else result = setABC.setABCWithoutTransaction(el, str, abcStr);

                        // Only elements for which the setter returns true are returned in list; a
                        // false result adds nothing to the report text.
                        if (result)
                        {
                            listElId.Add(el.Id);
                        }
                    }
                    catch (Exception)
                    {
                        stringBuilder.Append("\n" + el.Id?.ToString());
                    }
                    // With count 25, percent is 2.5 and Math.Round gives 2 (ties go to even), so
                    // the status updates at elements 0, 2, 4 and so on, showing 0 %, 8 %, 16 %.
                    // With fewer than five elements the step rounds to 0, and the status is set
                    // only once, at the first element.
                    double percent = count / 10;//Десятая часть от количества элементов
                    if (toosmall == current)
                    {
                        // DoEvents lets the window process pending messages so the new status text
                        // appears during the loop.
                        System.Windows.Forms.Application.DoEvents();
                        PropSOLMEREN.SetStatusText(pt, "Дублирование на основные элементы " + (Math.Round(current / count * 100)).ToString()+" %.");
                        current = current + Math.Round(percent);
                    }
                    toosmall++;
                }
                trans.Commit();
            }
            catch (Exception)
            {
                // An exception outside the per-element catch returns null and rolls the
                // transaction back.
                trans.RollBack();
                list = null;
                return stringBuilder;
            }
            // Reached only after a successful commit; the returned text may still list per-element
            // failures.
            list = listElId;
            return stringBuilder;
        }
        /// <summary>
        /// Writes val onto every element with only its id token rewritten, without checking
        /// parameter names or paint entries. Revit needs an open transaction for these writes, and
        /// none is started here.
        /// </summary>
        public StringBuilder DuplicateWithoutCheck(ExternalCommandData cD, List<Element> listEl, out List<ElementId> list)
        {

            Document doc = cD.Application.ActiveUIDocument.Document;
            InternalDefinition def = defABC as InternalDefinition;
            IntPtr pt = Process.GetCurrentProcess().MainWindowHandle;
            StringBuilder stringBuilder = new StringBuilder();
            List<ElementId> listElId = new List<ElementId>();
            SetABCMain setABC = new SetABCMain();
            string abcLenth = string.Empty;
            bool isRebar = false;
            try
            {
                 PropSOLMEREN.SetStatusText(pt,"Дублирование на арматуру");
                // The id token is located once in val before the loop; a token longer than two
                // characters without '.' switches on id replacement, and unlike CheckElement there
                // is no '!' test.
                string s = val;
                if (s.Contains("?\n"))
                {
                    s = s.Replace("?\n", "\n");
                }
                int indel = s.IndexOf("*#");
                int indeh = s.IndexOf("#", indel + "*#".Length);
                if (indel != -1 && indeh != -1)
                {
                    abcLenth = s.Substring(indel + "*#".Length, indeh - indel - "*#".Length);
                    if (abcLenth.Length > 2 && !abcLenth.Contains('.')) isRebar = true;
                }
                for (int i = 0; i < listEl.Count(); i++)
                {
                    Element el = listEl[i];
                    try
                    {
                        // Every element starts from the same prepared string s, so the replacement
                        // made for one element does not carry into the next.
                        string abcForEl = s;
                        if (isRebar)
                        {
                            if(abcForEl.Contains("arm_"))
                            abcForEl = abcForEl.Replace(abcLenth, "arm_" + el.Id.ToString());
                            else abcForEl = abcForEl.Replace(abcLenth, el.Id.ToString());
                        }
                        else
                        {
                            abcForEl = abcForEl.Replace("*@", "*#" + el.Id.ToString() + "#@");
                        }
                        bool result = false;
                        if ((long)SetABCMain.GetBuiltInCategory(el.Category) == BuiltInCategory.OST_StructuralColumnLocationMark.GetHashCode())
                        {
                            result = setABC.setABCOnlyDataStorageWithoutTranz(el, abcForEl);
                        }
                        else
                        {
                            // abcElementExample, the source's own parameter text, is passed as the
                            // second argument for every target instead of a string derived per
                            // element.
                            result = setABC.setABCWithoutTransaction(el, abcElementExample, abcForEl);
                        }

                        if (result)
                        {
                            listElId.Add(el.Id);
                        }
                    }
                    catch (Exception)
                    {
                        // Appends el itself, so the report shows the element's ToString text
                        // rather than the Id used in the other reports.
                        stringBuilder.Append("\n" + el);
                    }
                }
            }
            catch (Exception)
            {
                // Only an exception outside the per-element try reaches here; list is then null
                // rather than partial.
                list = null;
                return stringBuilder;
            }

            list = listElId;
            return stringBuilder;
        }
        /// <summary>
        /// Same writing as DuplicateWithoutCheck but for ElementGroup items, passing the document
        /// to the setter overload that takes a group.
        /// </summary>
        public StringBuilder DuplicateWithoutCheckArm(ExternalCommandData cD, List<ElementGroup> listElId, out List<ElementId> list)
        {

            Document doc = cD.Application.ActiveUIDocument.Document;
            IntPtr pt = Process.GetCurrentProcess().MainWindowHandle;
            StringBuilder stringBuilder = new StringBuilder();
            List<ElementId> listElemId = new List<ElementId>();
            SetABCMain setABC = new SetABCMain();
            string abcLenth = string.Empty;
            bool isRebar = false;
            try
            {
                PropSOLMEREN.SetStatusText(pt, "Дублирование на арматуру");
                string s = val;
                if (s.Contains("?\n"))
                {
                    s = s.Replace("?\n", "\n");
                }
                foreach (ElementGroup el in listElId)
                {
                    try
                    {
                        // Unlike DuplicateWithoutCheck, s itself is rewritten on each pass and the
                        // token is found again from it, so each group replaces the previous
                        // group's id. Trace with "?X*@" and ids 1001 then 1002: the first pass
                        // finds no token and gives "?X*#1001#@"; the second finds "1001", sets
                        // isRebar, and turns it into "1002".
                        int indel = s.IndexOf("*#");
                        int indeh = s.IndexOf("#", indel + "*#".Length);
                        if (indel != -1 && indeh != -1)
                        {
                            abcLenth = s.Substring(indel + "*#".Length, indeh - indel - "*#".Length);
                            if (abcLenth.Length > 2 && !abcLenth.Contains('.')) isRebar = true;
                        }
                        if (isRebar)
                        {
                            if (s.Contains("arm_"))
                                s = s.Replace(abcLenth, "arm_" + el.id.ToString());
                            else s = s.Replace(abcLenth, el.id.ToString());
                        }
                        else
                        {
                            s = s.Replace("*@", "*#" + el.id.ToString() + "#@");
                        }
                        bool result = false;
                        result = setABC.setABCWithoutTransaction(el, abcElementExample, s, doc);
                        if (result) listElemId.Add(el.id);
                    }
                    catch (Exception)
                    {
                        stringBuilder.Append("\n" + el.ToString());
                    }
                }
            }
            catch (Exception)
            {
                list = null;
                return stringBuilder;
            }

            list = listElemId;
            return stringBuilder;
        }
        /// <summary>
        /// All writes run in one transaction, committed after the loop even when some elements
        /// failed and were only reported.
        /// </summary>
        public StringBuilder DuplicateWithoutCheck(ExternalCommandData cD, IEnumerable<Element> listElId, out List<ElementId> list, bool paint)
        {
            InternalDefinition def = this.defABC as InternalDefinition;
            StringBuilder stringBuilder = new StringBuilder();
            List<ElementId> listElementId = new List<ElementId>();
            Document doc = cD.Application.ActiveUIDocument.Document;
            SetABCMain setABC = new SetABCMain();
            try
            {
                Transaction trans = new Transaction(doc, "Дублирование");
                trans.Start();
                foreach (Element el in listElId)
                {
                    try
                    {
                        string abcs = val;
                        // When val holds hidden paint entries, GetCheckedABCPaint filters them for
                        // this element. abcElementExample is then replaced with the form derived
                        // from the result and passed to the setter below, so the field keeps the
                        // value of the last element processed.
                        if (abcs.Contains('!'))//скрытый параметр окраски
                        {
                            string err = string.Empty;
                            // err is appended as returned; it is empty when every hidden entry
                            // matched a painted material.
                            abcs = GetCheckedABCPaint(el, abcs,out err, paint);
                            this.abcElementExample = SetABCMain.GetStringForSetElement(abcs);
                            stringBuilder.Append(err);
                        }
                        
                        // Same token rewrite as in CheckElement, including the '!' test that
                        // leaves tokens with '!' alone.
                        int indel = abcs.IndexOf("*#");
                        int indeh = abcs.IndexOf("#", indel + "*#".Length);
                        if (indel != -1 && indeh != -1)
                        {
                            string str1 = abcs.Substring(indel + "*#".Length, indeh - indel - "*#".Length);
                            string abcLenth = string.Empty;
                            if (str1.Length > 2 && !str1.Contains('.')&& !str1.Contains('!'))
                            {
                                if (abcs.Contains("arm_")) abcs = abcs.Replace(str1, "arm_" + el.Id.ToString());
                                else
                                {
                                    abcs = abcs.Replace(str1, el.Id.ToString());
                                }
                            }
                        }
                        else
                        {
                            abcs = abcs.Replace("*@", "*#" + el.Id.ToString() + "#@");
                        }
                        bool result = false;
                        if ((long)SetABCMain.GetBuiltInCategory(el.Category) == BuiltInCategory.OST_StructuralColumnLocationMark.GetHashCode())
                        {
                            result = setABC.setABCOnlyDataStorageWithoutTranz(el, abcs);
                        }
                        else result = setABC.setABCWithoutTransaction(el, abcElementExample, abcs);
                        

                        if (result)
                        {
                            listElementId.Add(el.Id);
                        }
                    }
                    catch (Exception)
                    {
                        stringBuilder.Append("\n" + el.Id?.ToString());
                    }
                }
                //На случай возможных ошибок записи - это не прописывает в список с готовыми, а просто выполняет все что можно.
                trans.Commit();
            }
            catch (Exception)
            {
                // list is null when anything outside the per-element try fails, including starting
                // or committing the transaction.
                list = null;
                return stringBuilder;
            }
            list = listElementId;
            return stringBuilder;
        }
        /// <summary>
        /// Runs the same checks as CheckElement for elements given by id, without opening a
        /// transaction and without the inline paint handling; hidden paint entries are instead
        /// filtered afterwards by GetCheckedABCPaint. strABC is returned null in every case.
        /// </summary>
        public StringBuilder CheckElementWithoutTransaction(ExternalCommandData cD, List<ElementId> listElId, out List<ElementId> list, out StringBuilder strABC,bool paint)
        {
            strABC = null;
            StringBuilder stringBuilder = new StringBuilder();
            List<ElementId> listElementId = new List<ElementId>();
            Document doc = cD.Application.ActiveUIDocument.Document;
            try
            {
                foreach (ElementId elementId in listElId)
                {
                    try
                    {
                        Element el = doc.GetElement(elementId);
                        string elemRequest = string.Empty;
                        string abcElemExam = this.abcElementExample;
                        StringBuilder sb = new StringBuilder();
                        elemRequest = CollectParam(cD, el, Class1.Action.copy);
                        if (String.IsNullOrEmpty(elemRequest))
                        {
                            // Unlike CheckElement, one element with no collected parameters ends
                            // the whole call: list is null and elements already written are not
                            // returned.
                            list = null;
                            return stringBuilder.Append(el.Id?.ToString() + ": нет параметров");
                        }
                        foreach (ParametersExample par in this.parametersExample)
                        {
                            var valEach = par.valEach;
                            // Hidden paint entries are not skipped here; they pass through the
                            // same name check and are filtered after the loop.
                            if (string.IsNullOrEmpty(valEach)) continue;
                            bool BB = true;
                            foreach (var p in par.Params)
                            {

                                try
                                {
                                    string request = "\n" + elemRequest;
                                    // As in CheckElement, the name must start a line.
                                    bool cont = request.Contains("\n" + p.Trim() + "=");
                                    // The empty-value test uses the untrimmed name, while the
                                    // presence test above trims it.
                                    bool isemp = request.Contains("\n" + p + "=\n");
                                    if (!cont || isemp)
                                    {
                                        stringBuilder.Append(System.Environment.NewLine);
                                        stringBuilder.Append(el.Id?.ToString() + ":");
                                        stringBuilder.Append(System.Environment.NewLine);
                                        stringBuilder.Append(valEach);
                                        stringBuilder.Append(":");
                                        stringBuilder.Append(System.Environment.NewLine);
                                        stringBuilder.Append(p);
                                        BB = false;

                                        string[] words = new string[1000];
                                        if (abcElementExample.Contains('\n'))
                                        {
                                            char[] delimChars = "\n".ToCharArray();
                                            words = abcElementExample.Split(delimChars);
                                        }
                                        else if (abcElementExample.Contains('?'))
                                        {
                                            char[] delimChars = "?".ToCharArray();
                                            words = abcElementExample.Split(delimChars);
                                        }
                                        var st = words[par.index];
                                        if (!string.IsNullOrEmpty(st))
                                        {
                                            int indsubstrl = st.Trim().Length;
                                            if (indsubstrl == abcElemExam.Trim().Length)
                                            {
                                                abcElemExam = string.Empty;
                                                break;
                                            }
                                            int indsubstr = abcElemExam.IndexOf(st);
                                            abcElemExam = abcElemExam.Remove(indsubstr, indsubstrl);
                                        }
                                    }
                                }
                                catch (Exception)
                                {
                                    stringBuilder.Append("\n" + el.Id?.ToString() + " нет параметра: " + p);
                                }
                            }
                            // Same tail rule as in CheckElement: entries without '#' get
                            // "*#<id>#@" or "*#arm_<id>#@", entries ending in '*' or '@' are
                            // dropped, and entries with '#' are copied.
                            if (BB)
                            {
                                string s = par.valEach;
                                if (!s.Contains('#'))//скрытый параметр окраски
                                {

                                    if (s.Last() != '*' && s.Last() != '@')
                                    {
                                        sb.Append("?");
                                        sb.Append(s);
                                        if ((long)SetABCMain.GetBuiltInCategory(el.Category) == Autodesk.Revit.DB.BuiltInCategory.OST_Rebar.GetHashCode()
                                            || (long)SetABCMain.GetBuiltInCategory(el.Category) == Autodesk.Revit.DB.BuiltInCategory.OST_PathRein.GetHashCode())
                                        {
                                            sb.Append("*#");
                                            sb.Append("arm_");
                                            sb.Append(el.Id);
                                            sb.Append("#@");
                                        }
                                        else
                                        {
                                            sb.Append("*#");
                                            sb.Append(el.Id);
                                            sb.Append("#@");
                                        }
                                    }
                                }
                                else sb.Append("?" + par.valEach);
                            }
                        }
                        string abcStr = sb.ToString();
                        string err = string.Empty;
                        // GetCheckedABCPaint drops hidden entries whose material is not painted,
                        // or all hidden entries when paint is false. It also appends the target's
                        // own hidden entries, so abcStr can be non-empty even when sb was empty.
                        abcStr = GetCheckedABCPaint(el, abcStr, out err,paint);
                        stringBuilder.Append(err);
                        if (!string.IsNullOrEmpty(abcStr))
                        {
                            // The id token is rewritten as in CheckElement, but the "?\n" clean-up
                            // is not applied first.
                            int indel = abcStr.IndexOf("*#");
                            int indeh = abcStr.IndexOf("#", indel + "*#".Length);
                            if (indel != -1 && indeh != -1)
                            {
                                string str1 = abcStr.Substring(indel + "*#".Length, indeh - indel - "*#".Length);
                                string abcLenth = string.Empty;
                                if (str1.Length > 2 && !str1.Contains('.') && !str1.Contains('!'))

                                {
                                    if (abcStr.Contains("arm_")) abcStr = abcStr.Replace(str1, "arm_" + el.Id.ToString());
                                    else abcStr = abcStr.Replace(str1, el.Id.ToString());
                                }
                            }
                            else
                            {
                                abcStr = abcStr.Replace("*@", "*#" + el.Id.ToString() + "#@");
                            }
                            SetABCMain setABC = new SetABCMain();
                            string str = SetABCMain.GetStringForSetElement(abcStr);
                            bool F = Class1.HasParameter(el);
                            // Если не смогли назначить параметр - собщаем об этом пользователю, и прерываем операцию
                            if (!F)
                            {
                                SetABCMain set = new SetABCMain();
                                // As in CheckElement, binding depends on the cData property;
                                // without it this line throws and only the element id is reported.
                                UIApplication ap = cData.Application;
                                Definition def = null;
                                InstanceBinding inst = null;
                                string err1 = string.Empty;
                                def = set.InsertPropertyABC(el, cData, out inst);
                                if (def == null)
                                {
                                    throw new System.Exception("Невозможно назначить свойство категории" + el.Category.Name);
                                }
                                bool result = set.InsertParametrABCforTrans(def, inst,el.Document);
                                if (!result)
                                {
                                    throw new System.Exception("Свойсто АВС не может быть назначено категории " + el.Category.Name);
                                }
                            }

                            // There is no structural-column-location-mark branch here; every
                            // target goes through setABCWithoutTransaction.
                            bool tt = setABC.setABCWithoutTransaction(el, str, abcStr);
                            if (tt) listElementId.Add(elementId);
                        }
                    }
                    catch (Exception)
                    {
                        stringBuilder.Append("\n" + elementId.ToString());
                    }
                }
            }
            catch (Exception)
            {
                list = null;
                return stringBuilder;
            }

            list = listElementId;
            return stringBuilder;
        }
        #endregion Функции дублирования
        #region Функции обработки
        /// <summary>
        /// Builds the "Name=value" text that the checks search. Elements that
        /// SetABCMain.IsMultiLayers reports as layered use the first compound-structure layer, and
        /// all others use the general collector. act is passed through unchanged, and every '*' is
        /// stripped from the result.
        /// </summary>
        private string CollectParam(ExternalCommandData cD, Element el,Class1.Action act)
        {
            string ToParametr = "высота";
            string Elemrequest = string.Empty;
            if (SetABCMain.IsMultiLayers(el.Document, el, out IList<CompoundStructureLayer> layers))
            {
                Elemrequest = Class1.CollectParametersForSOLMEREN_multy(cD, el, layers.First(), "20", ToParametr, act).Replace("*", "");
                Elemrequest = Elemrequest.Replace("*", "");
                return Elemrequest;
            }
            else
            {
                Elemrequest = Class1.CollectParametersForABC(cD, el, false, ToParametr,act);
                Elemrequest = Elemrequest.Replace("*", "");
                return Elemrequest;
            }
        }
        /// <summary>
        /// Удаление из строки с АВС скрытых параметров, если они не соответствуют параметрам краски
        /// </summary>
        /// <param name="elem"></param>
        /// <param name="val"></param>
        /// <param name="Err"></param>
        /// <returns></returns>
        public static string GetCheckedABCPaint(Element elem, string val, out string Err,bool selectpPaint)
        {
            StringBuilder append = new StringBuilder();
            Err = string.Empty;
            // val is split on '?', and each entry containing '!' is either kept or removed from
            // val. It is removed when paint is off, or when its material is not painted or not all
            // digits. The removal finds the entry as "?"+entry in the current val, so a first
            // entry not preceded by '?' gives -1 and stays.
            string[] abcPars = val.Split('?');
            List<ElementId> allmatsPainted = new List<ElementId>();
            // The painted materials are read once for the element and reused for every entry.
            Paint.IsPainted(elem, out allmatsPainted);
            foreach (string abcPar in abcPars)
            {
                if (string.IsNullOrEmpty(abcPar)) continue;
                if (abcPar.Contains('!'))//скрытый параметр окраски
                {
                    int ind = val.IndexOf("?" + abcPar);
                    if (!selectpPaint)
                    {
                        if (ind != -1) val = val.Remove(ind, abcPar.Length + "?".Length);
                        continue;
                    }

                    append.Append("  " + abcPar);
                    //отрезаем вторую часть строки
                    int start = abcPar.IndexOf("!");
                    int end = abcPar.IndexOf("#", start + 1);
                    if (start != -1 && end != -1)
                    {
                        ElementId MatEleId = new ElementId(Const.idInvalid);
                        string strMat = abcPar.Substring(start + 1, end - start - 1);
                        // strMat is used only when Class1.Has_Only_Digital accepts it; otherwise
                        // the id stays Const.idInvalid and the entry is rejected under the
                        // fallback name "Материал не определен".
                        if (Class1.Has_Only_Digital(strMat)) MatEleId = new ElementId(Convert.ToInt32(strMat));
                        if (MatEleId != new ElementId(Const.idInvalid) && allmatsPainted.Contains(MatEleId)) continue;
                        else
                        {
                            string namemat = "Материал не определен"; ;
                            if (MatEleId != new ElementId(Const.idInvalid)) namemat = elem.Document.GetElement(MatEleId).Name;
                            StringBuilder strB = new StringBuilder();
                            strB.Append(System.Environment.NewLine);
                            strB.Append(elem.Id?.ToString() + ":");
                            strB.Append("У элемента отсутствует материал " + namemat + " в инструменте 'Краска'");
                            if (ind != -1) val = val.Remove(ind, abcPar.Length + "?".Length);
                            // Err is assigned rather than appended, so after the loop it holds
                            // only the message for the last rejected entry.
                            Err = strB.ToString();
                        }
                    }
                }
            }
            // The second pass adds back, from the element's own current string, each hidden entry
            // whose material id text occurs nowhere in the filtered val, whatever selectpPaint is.
            // The test is a plain substring search, so an entry for material "42" is skipped if
            // "42" appears anywhere in a remaining entry.
            string valstr = val;
            string abc = Class1.GetStringParameterABC(elem);
            //+Добавляем параметры из общего ABC которые есть у несделанного элемента
            if (!string.IsNullOrEmpty(abc))
            {
                var abcPars2 = abc.Split('?');
                foreach (string par in abcPars2)
                {
                    if (string.IsNullOrEmpty(par)) continue;
                    if (par.Contains('!'))//скрытый параметр окраски
                    {
                        int start = par.IndexOf("!");
                        int end = par.IndexOf("#", start + 1);
                        if (start != -1 && end != -1)
                        {
                            string strMat = par.Substring(start + 1, end - start - 1);
                            if (!val.Contains(strMat))
                            {
                                valstr = valstr + "?" + par;
                            }
                        }
                    }
                }
            }
            return valstr;
        }
        /// <summary>
        /// Алгоритм проверки наличия параметров вводимых в айди для таблиц
        /// </summary>
        /// <param name="cD"></param>
        /// <param name="el"></param>
        /// <param name="val"></param>
        /// <returns></returns>
        public static bool ChekParameterForStackedWallForImportById(ExternalCommandData cD, Wall wallSt, string val, out string error)
        {
            // Checks each '?' entry of val against the stacked-wall part it names and stores the
            // entries that pass on the wall itself through ABCForDataStorage. It returns true only
            // if something passed and StoreABC succeeded, with the collected messages in error.
            StringBuilder append = new StringBuilder();
            Element elem = null;
            var doc = wallSt.Document;
            string abcLenth = string.Empty;
            string correctval = string.Empty;
            string[] abcs = val.Split(new char[] { '?' });
            IList<ElementId> ids = wallSt.GetStackedWallMemberIds();
            int i = 0;
            foreach (string s in abcs)
            {
                // i advances for empty pieces too, unlike in the constructors; the index is not
                // read in this method.
                var parametr = new DuplicateABC.ParametersExample(s, i);
                i++;
                string elemRequest = string.Empty;
                if (s.Equals(string.Empty)) continue;
                // The token runs from the first "*#" to the last '#' of the entry, so "A*#3#"
                // yields "3".
                int indel = s.IndexOf("*#");
                int indeh = s.LastIndexOf("#");
                if (indel != -1 && indeh != -1)
                {
                    abcLenth = s.Substring(indel + 2, indeh - indel - 2);
                }
                else
                {
                    // An entry with no "*#...#" tail is reported as malformed and skipped, as in
                    // the import by type.
                    append.Append(System.Environment.NewLine);
                    append.Append(wallSt.Id?.ToString() + ":");
                    append.Append("Неправильный формат строки:\n");
                    append.Append(s);
                    continue;
                }
                // The string Class1.Only_Digital returns for the token chooses the target. More
                // than three characters are read as an element id; otherwise its first character
                // is a 1-based member number, so "2" selects the second id from
                // GetStackedWallMemberIds. A number past the member count, or an id beyond the
                // Int32 range, throws out of the method.
                string good = Class1.Only_Digital(abcLenth);
                if (good.Length > 3)//id
                {
                    long id = Convert.ToInt32(good);
                    elem = doc.GetElement(new ElementId(id));
                    elemRequest = Class1.CollectParametersForABC(cD, elem, false, "высота", Class1.Action.copy).Replace("*", "");
                }
                else
                {
                    char buf = good.First();
                    int layernumber = Convert.ToInt32(good.First().ToString());
                    var elemdwa = ids.ElementAt(layernumber - 1);
                    elem = doc.GetElement(elemdwa);
                    elemRequest = Class1.CollectParametersForSOLMEREN_multy(cD, elem, null, "100", "высота", Class1.Action.copy).Replace("*", "");
                }
                bool BB = true;
                // Если в строке из кобобокса нет параметра, то отбрасываем данную строку                                   
                foreach (var p in parametr.Params)
                {
                    // Unlike CheckElement, no "\n" is prefixed, so a name on the first line of
                    // elemRequest is not found; the first missing name ends the check of that
                    // entry.
                    if (!elemRequest.Contains("\n" + p + "=") || elemRequest.Contains("\n" + p + "=\n"))
                    {

                        append.Append(System.Environment.NewLine);
                        append.Append(elem.Id?.ToString() + ":");
                        append.Append(System.Environment.NewLine);
                        append.Append(parametr.valEach);
                        append.Append(":");
                        append.Append(System.Environment.NewLine);
                        append.Append(p);
                        BB = false;
                        break;
                    }
                }
                if (BB)
                {
                    // Passing entries are kept as given, including their original token.
                    correctval = correctval + "?" + s;
                }
            }
            error = append.ToString();
            ABCForDataStorage abCForDataStorage = new ABCForDataStorage();
            if (!string.IsNullOrEmpty(correctval))
            {
                if (abCForDataStorage.StoreABC(wallSt, correctval)) return true;
            }
            return false;
        }
        /// <summary>
        /// Алгоритм проверки наличия параметров вводимых в айди стен с типом для таблиц
        /// </summary>
        /// <param name="cD"></param>
        /// <param name="el"></param>
        /// <param name="val"></param>
        /// <returns></returns>
        public static List<ElementId> ChekParameterForStackedWallForImportByType(ExternalCommandData cD, string val, List<ElementId> listElements, out string error)
        {
            // Applies val to each stacked wall in listElements. The entries are parsed once; then,
            // for every wall, each entry is checked against the wall or member it names. The
            // passing entries, with type ids turned into element ids, are stored on that wall, and
            // the returned list holds the walls whose StoreABC succeeded.
            StringBuilder append = new StringBuilder();
            Element elem = null;
            Document doc = cD.Application.ActiveUIDocument.Document;
            List<ElementId> list = new List<ElementId>();
            string abcLenth = string.Empty;
            string[] abcs = val.Split(new char[] { '?' });
            int i = 0;
            List<DuplicateABC.ParametersExample> parametersExamples = new List<DuplicateABC.ParametersExample>();
            // Empty pieces are parsed too, so index follows the raw split; the loop below skips
            // them.
            foreach (string s in abcs)
            {
                var parametr = new DuplicateABC.ParametersExample(s, i);
                parametersExamples.Add(parametr);
                i++;
            }
            foreach (ElementId elId in listElements)
            {

                string correctval = string.Empty;
                // An id that is not a wall gives null here, and the next call throws out of the
                // method.
                Wall wall = doc.GetElement(elId) as Wall;
                IList<ElementId> ids = wall.GetStackedWallMemberIds();
                foreach (var parametr in parametersExamples)
                {
                    string s = parametr.valEach;
                    string elemRequest = string.Empty;
                    if (s.Equals(string.Empty)) continue;
                    int indel = s.IndexOf("*#");
                    int indeh = s.LastIndexOf("#");
                    if (indel != -1 && indeh != -1)
                    {
                        abcLenth = s.Substring(indel + "*#".Length, indeh - indel - "*#".Length);
                    }
                    else
                    {
                        append.Append(System.Environment.NewLine);
                        append.Append(elId?.ToString() + ":");
                        append.Append("Неправильный формат строки:\n");
                        append.Append(s);
                        continue;
                    }
                    string good = Class1.Only_Digital(abcLenth);
                    string val2 = string.Empty;
                    string correctstr = string.Empty;
                    // Here a long token is a type id: the wall is chosen if its own type matches,
                    // otherwise the first member with that type.
                    if (good.Length > 3)//id
                    {
                        var typeId = new ElementId((long)Convert.ToInt32(good));
                        ElementId reallyNeed = new ElementId(Const.idInvalid);
                        if (wall.GetTypeId() == typeId)
                        {
                            elem = wall;
                            reallyNeed = elId;
                        }
                        else
                        {
                            // If no member has the type, the loop ends with elem and reallyNeed on
                            // the last member; with no members, reallyNeed stays invalid and elem
                            // keeps its earlier value.
                            foreach (ElementId id in ids)
                            {
                                reallyNeed = id;
                                elem = doc.GetElement(id);
                                var T = doc.GetElement(id).GetTypeId();
                                if (T == typeId)
                                {
                                    break;
                                }
                            }

                        }
                        val2 = Class1.CollectParametersForABC(cD, elem, false, "высота", Class1.Action.copy).Replace("*", "");
                        // The type id in the entry is swapped for the chosen element id, so
                        // "*#5001#" matched by member 7002 becomes "*#7002#".
                        correctstr = s.Replace("#" + good + "#", "#" + reallyNeed + "#");
                    }
                    else
                    {
                        char buf = good.First();
                        int layernumber = Convert.ToInt32(good.First().ToString());
                        var elemdwa = ids.ElementAt(layernumber - 1);
                        elem = doc.GetElement(elemdwa);
                        val2 = Class1.CollectParametersForSOLMEREN_multy(cD, elem, null, "100", "высота", Class1.Action.copy).Replace("*", "");
                        // Entries that name a member by number are stored unchanged.
                        correctstr = s;
                    }
                    bool check = true;
                    // Если в строке из кобобокса нет параметра, то отбрасываем данную строку                                   
                    foreach (var p in parametr.Params)
                    {
                        // Same name test as the import by id: no "\n" prefix, and the first
                        // missing name rejects the entry.
                        if (!val2.Contains("\n" + p + "=") || val2.Contains("\n" + p + "=\n"))
                        {

                            append.Append(System.Environment.NewLine);
                            append.Append(elem.Id?.ToString() + ":");
                            append.Append(System.Environment.NewLine);
                            append.Append(parametr.valEach);
                            append.Append(":");
                            append.Append(System.Environment.NewLine);
                            append.Append(p);
                            check = false;
                            break;
                        }
                    }
                    if (check)
                    {
                        correctval = correctval + "?" + correctstr;
                    }
                }
                // correctval is rebuilt for each wall, so each wall stores only its own passing
                // entries, while error gathers messages for all walls.
                ABCForDataStorage abCForDataStorage = new ABCForDataStorage();
                if (!string.IsNullOrEmpty(correctval))
                {
                    if (abCForDataStorage.StoreABC(wall, correctval)) list.Add(wall.Id);
                }
            }
            error = append.ToString();
            return list;
        }
        #endregion Функции обработки
        #region Вложенные классы
        /// <summary>
        /// Класс для парсинга строки на параметры.
        /// </summary>
        public class ParametersExample
        {
            /// <summary>
            /// Строка, которая ищется из комбобокса.
            /// </summary>
            public string valEach;
            /// <summary>
            /// Position among the parsed entries; the constructors count only non-empty pieces,
            /// while the stacked-wall methods count every piece.
            /// </summary>
            public int index;
            /// <summary>
            /// Список параметров из строки
            /// </summary>
            public List<string> Params { get; private set; }
            /// <summary>
            /// Extracts parameter names from one entry. The entry is split at apostrophes and each
            /// piece is cut before its first '*'. A piece holding "RVT" contributes the text after
            /// "RVT" plus one more character, with trailing ".&lt;digit&gt;", ".-" or ".[" suffixes
            /// removed; pieces without "RVT" add nothing.
            /// </summary>
            public ParametersExample(string valEach, int i)
            {
                this.index = i;
                this.Params = new List<string>();
                this.valEach = valEach;
                char[] delimChars = "'".ToCharArray();
                string[] Key = valEach.Split(delimChars);
                foreach (var k in Key)
                {
                    string next = k;
                    int idx = k.IndexOf('*');
                    if (idx != -1)
                    {
                        next = k.Substring(0, idx);
                    }
                    // For the piece "RVT:Width.2", the four characters "RVT:" are removed, giving
                    // "Width.2"; the last '.' is followed by a digit, so the result is "Width".
                    // "RVT:a.b" stays "a.b" because 'b' ends the loop.
                    int RVTind = next.IndexOf("RVT");
                    if (RVTind != -1)
                    {
                        string str = next.Remove(0, RVTind + "RVT".Length + 1);
                        while (str.Contains("."))
                        {
                            int ind = str.LastIndexOf(".");
                            if (ind != -1)
                            {
                                // A '.' at the very end of the text has no next character, so
                                // ElementAt throws and the entry cannot be built.
                                char ch = str.ElementAt(ind + 1);
                                if (char.IsDigit(ch) || ch == '-' || ch == '[')
                                {
                                    // Suffixes are removed from the right, so "x.1.2" loses ".2"
                                    // and then ".1", leaving "x".
                                    str = str.Remove(ind, str.Length - ind);
                                }
                                else break;
                            }
                        }
                        int ind4 = str.LastIndexOf("*");
                        if (ind4 != -1) str = str.Remove(ind4);
                        // Each piece containing "RVT" adds one name, and duplicate names are kept.
                        this.Params.Add(str);
                    }
                }
            }
        }
        #endregion Вложенные классы
    }
}
