/*
 * Builds, inside Revit, a four-level tree of the active document's instance elements with counts
 * and cost sums, and turns clicks in that tree into Revit selections and external-event requests.
 * The constructor needs InitializeComponent before AddTree, which fills its menus and panel, and
 * InitializeDataCategories before FillTree, which hands the built data to the tree as roots. A
 * left click selects the clicked rows' elements in Revit and shows one element's values in the
 * lower list. A right click on an element row arms a context menu whose items send listId, the
 * handlers and a mode number to request objects. InsertFromCopy, InsertEmpty and InsertCost patch
 * nodes afterwards, while Revit_ABC_SetToStructure goes the other way, finding an element's row
 * and selecting it; listId, elementId and NodeChangeABC carry state between these steps.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;
using BrightIdeasSoftware;
using VCRevitRibbonUtil;
using MessageBox = System.Windows.Forms.MessageBox;
using UnicodeCategory = System.Globalization.UnicodeCategory;
using Category = Autodesk.Revit.DB.Category;

namespace SOLMEREN;

[Transaction(TransactionMode.Manual)]
[Regeneration(RegenerationOption.Manual)]
public class NavigatorForm : System.Windows.Forms.Form
{ 
    private const string kSharedParamsGroupABC = "ABC_Parameters"; 
    private const string kSharedParams = "АВС";
    /// <summary>
    /// Raised first in NavigatorForm_FormClosing; being static, its subscribers are shared by every
    /// instance of the form.
    /// </summary>
    public static event FormClose FormClos;
    public delegate void FormClose();
    /// <summary>
    /// Holds one root node for the document, rebuilt by InitializeDataCategories and set as the
    /// tree's Roots in FillTree.
    /// </summary>
    public List<Node> data;
    /// <summary>
    /// Element ids of the rows picked by the last highlighting pass; HighlightElements and
    /// SelectedIndexChanged fill it and give it to the Revit selection, and every menu handler
    /// passes this same list object to its request.
    /// </summary>
    public List<ElementId> listId;
    public TreeListView treeListView;

    public Autodesk.Revit.UI.ExternalCommandData commandData;
    private UIDocument uiDoc;
    private UIApplication uiapp;
    /// <summary>
    /// Each handler and ExternalEvent pair comes from the caller; the form only hands them on, so
    /// document work runs through Revit's external event mechanism while this form stays open.
    /// </summary>
    private ExternalEventMy m_Handler;
    private ExternalEvent m_ExEvent;
    /// <summary>
    /// Id parsed from the name of the last element row that was right-clicked or highlighted.
    /// </summary>
    public ElementId elementId { get; set; }
    private EventABC m_handlerABC;
    private ExternalEvent m_ExEventABC;
    public ExternalCollectParameter obj;
    private ExternalEvent m_ExEventCollect;
    private ExternalEventCollect m_HandlerCollect;
    
    /// <summary>
    /// When true, closing goes through without the confirmation dialog.
    /// </summary>
    public bool formCloseFromDoc { get; set; }
    /// <summary>
    /// Element-level node last right-clicked while the add menu was armed.
    /// </summary>
    public Node NodeChangeABC { get; set; }
    /// <summary>
    /// Static flag, true from construction until the form has closed; a cancelled close leaves it
    /// true.
    /// </summary>
    public static bool formCreate;
    /// <summary>
    /// These four items are built with the form so AddTree can place them in their strips;
    /// ABCMenuItemClear sits in the single-row menu and ABCMenuItemSClear, with the same text, in
    /// the multi-selection menu.
    /// </summary>
    private System.Windows.Forms.ToolStripMenuItem ABCMenuItem = new System.Windows.Forms.ToolStripMenuItem("Назначить сметное свойство");
    private System.Windows.Forms.ToolStripMenuItem ABCMenuItemCopy = new System.Windows.Forms.ToolStripMenuItem("Дублировать сметное свойство");
    private System.Windows.Forms.ToolStripMenuItem ABCMenuItemClear = new System.Windows.Forms.ToolStripMenuItem("Удалить сметное свойство");
    private System.Windows.Forms.ToolStripMenuItem ABCMenuItemSClear = new System.Windows.Forms.ToolStripMenuItem("Удалить сметное свойство");
    private System.Windows.Forms.Label label1;
    private System.Windows.Forms.ContextMenuStrip contextMenuStripAddABC;
    private System.Windows.Forms.ContextMenuStrip contextMenuNone;
    private System.Windows.Forms.ContextMenuStrip contextMenuForEdit;
    private System.Windows.Forms.ToolStripMenuItem Копировать;
    private System.Windows.Forms.ToolStripMenuItem Удалить;
    private System.Windows.Forms.Panel panelBottom;
    private System.Windows.Forms.Panel panelTop;
    private System.Windows.Forms.SplitContainer splitContainer2;
    public System.Windows.Forms.ListBox listBox2;
    public System.Windows.Forms.ListBox listBox1;
    private System.Windows.Forms.ContextMenuStrip contextMenuStripClear;
    private System.ComponentModel.IContainer components = null;

    [DllImport("user32.dll", EntryPoint = "SetWindowText", CharSet = CharSet.Auto, SetLastError = true)]
    private static extern int SetWindowText(nint hWnd, string lpString);

    [DllImport("user32.dll", EntryPoint = "FindWindowEx", SetLastError = true)]
    private static extern nint FindWindowEx(nint hwndParent, nint hwndChildAfter, string lpszClass, string lpszWindow);

    /// <summary>
    /// Looks for the first child window of mainWindow whose class is the common-controls status bar
    /// and sets its text; when none is found nothing happens.
    /// </summary>
    public static void SetStatusText(nint mainWindow, string text)
    {
        nint statusBar = FindWindowEx(mainWindow, IntPtr.Zero, "msctls_statusbar32", "");
        if (statusBar != IntPtr.Zero)
        {
            SetWindowText(statusBar, text);
        }
    }
 
    public NavigatorForm(
        ExternalCommandData cData,
        ExternalEvent exEvent,
        ExternalEventMy handler,
        ExternalEventCollect m_HandlerCollect,
        ExternalEvent exEventCollect,
        ExternalEvent exEventABC,
        EventABC handlerABC
    )
    {
        // formCreate is static, so setting it here marks that a form of this type exists, not just
        // this instance.
        formCloseFromDoc = false;
        formCreate = true;
        commandData = cData;
        uiapp = commandData.Application;
        uiDoc = uiapp.ActiveUIDocument;

        m_Handler = handler;
        m_ExEvent = exEvent;

        m_handlerABC = handlerABC;
        m_ExEventABC = exEventABC;
        
        this.m_HandlerCollect = m_HandlerCollect;
        this.m_ExEventCollect = exEventCollect;
        
        listId = new List<ElementId>();

        AutoScaleMode = AutoScaleMode.Font;
        // Must come before AddTree, which adds menu items to the strips and the tree to the
        // splitContainer2 that this call creates.
        InitializeComponent();
    
        AddTree(uiapp);

        // Builds data from the active document; FillTree below then sets it as the tree's roots,
        // so the order of these two calls matters.
        InitializeDataCategories(uiDoc.Document);

        FillTree();
     
        treeListView.MouseClick += TreeListView_MouseClick;

        this.FormClosing += this.NavigatorForm_FormClosing;
        // FormClosed fires only when closing was not cancelled, so the flag drops only after a
        // real close.
        this.FormClosed += (s, e) => formCreate = false;
       
    
        // One-shot hook; revitApp_Idling detaches itself on its first run.
        uiapp.Idling += this.revitApp_Idling;
        
        // Owner drawing lets lstBox_DrawItem pick the colour and font of each row of listBox1;
        // listBox2 keeps default drawing.
        listBox1.DrawMode = DrawMode.OwnerDrawVariable;
        listBox1.DrawItem += this.lstBox_DrawItem;
        this.listBox1.FontChanged += ListBox1_FontChanged;

    }

    private void ListBox1_FontChanged(object? sender, EventArgs e)
    {
    }
 
    /// <summary>
    /// Builds only the designer controls; the Revit fields, treeListView and data stay unset.
    /// </summary>
    public NavigatorForm()
    {
        this.InitializeComponent();
    }

    private void NavigatorForm_FormClosing(object sender, System.Windows.Forms.FormClosingEventArgs e)
    {
        try
        {
            // If this call throws, which includes the case of no subscriber at all, the catch
            // block repeats the same confirmation, so the dialog appears either way; answering No
            // cancels the close.
            FormClos.Invoke();
            if (!formCloseFromDoc)
            {
                DialogResult dialogResult = System.Windows.Forms.MessageBox.Show("Закрыть структуру проекта?", "Выход", MessageBoxButtons.YesNo);
                if (dialogResult == DialogResult.No)
                {
                    e.Cancel = true;
                }
            }
        }
        catch (Exception)
        {
            if (!formCloseFromDoc)
            {
                DialogResult dialogResult = System.Windows.Forms.MessageBox.Show("Закрыть структуру проекта?", "Выход", MessageBoxButtons.YesNo);
                if (dialogResult == DialogResult.No)
                {
                    e.Cancel = true;
                }
            }
        }
    }
    /// <summary>
    /// Runs on the first Idling after construction: removing before adding keeps exactly one
    /// MouseClick handler, and removing itself from Idling makes it run only once.
    /// </summary>
    private void revitApp_Idling(object sender, IdlingEventArgs e)
    {
        // The constructor attached it already: it is attached once.
        treeListView.MouseClick -= TreeListView_MouseClick;
        treeListView.MouseClick += TreeListView_MouseClick;
        uiapp.Idling -= revitApp_Idling;
    }
  
    /// <summary>
    /// Пишем лист в structTreeView 
    /// </summary>
    public void FillTree()
    {
        // Tells the tree how to walk Node children and adds four columns read by getters, then
        // shows data; any exception is swallowed, leaving whatever columns were already added.
        // Each call appends four more columns.
        try
        {
           // A row shows an expander only when its node has children, so empty categories and
           // element rows have none.
           treeListView.CanExpandGetter = x => (x as Node).Children.Count > 0;
           treeListView.ChildrenGetter = x => (x as Node).Children;

           treeListView.UseCellFormatEvents = true;
        
           // The columns read Name, Column1, ABC and CostABC; the line break in the last two
           // headers splits them over two lines.
           var column1 = new OLVColumn("Имя", "Имя")
           {
               AspectGetter = x => (x as Node).Name,
               Width = 280, IsEditable = false
           };
           var column2 = new OLVColumn("Количество", "Количество")
           {
               AspectGetter = x => (x as Node).Column1,
               Width = 80, IsEditable = false
           };
           var column3 = new OLVColumn("Сметное\n свойство", "Сметное\n свойство")
           {
               AspectGetter = x => (x as Node).ABC, Width = 120
           };
           var column4 = new OLVColumn("Сметная\n стоимость АВС", "Сметная\n стоимость АВС")
           {
               AspectGetter = x => (x as Node).CostABC,
               Width = 250
           };

           treeListView.Columns.Add(column1);
           treeListView.Columns.Add(column2);
           treeListView.Columns.Add(column3);
           treeListView.Columns.Add(column4);
           // This is the list InitializeDataCategories built; the Insert methods and
           // Revit_ABC_SetToStructure later walk it again through treeListView.Roots.
           treeListView.Roots = data;
          
        }
        catch (Exception)
        {
        }
    }
    /// <summary>
    /// Отбираем все категории в документе
    /// </summary>
    /// <param name="doc">документ для отбора категорий</param>
    public void InitializeDataCategories(Document doc)
    {
        // Walks every category from Class1.GetAllCategorySOLMERENFromDocument and builds root,
        // category, family, type and element nodes, summing counts and costs upward level by
        // level. Each call replaces data with a new list.
        data = new List<Node>();
        List<Autodesk.Revit.DB.Category> allCategory = Class1.GetAllCategorySOLMERENFromDocument(doc);
        ProjectInfo proInfo = doc.ProjectInformation;
        string fullPath = doc.PathName;
        int indStart = fullPath.LastIndexOf('\\');
        int indEnd = fullPath.LastIndexOf('.');
        // This gives the file name without folder and extension: a path ending in \Plans\House.rvt
        // gives House. Only the last '.' counts, so House.v2.rvt gives House.v2. A project never
        // saved has no path and so no name.
        string docName = indEnd > indStart ? fullPath.Substring(indStart + 1, indEnd - indStart - 1) : fullPath.Substring(indStart + 1);
       
        var nodeDoc = new Node(docName);
        // Categories are ordered by name with the culture-sensitive string.CompareTo.
        allCategory.Sort((v1, v2) => v1.Name.CompareTo(v2.Name));

        int totalCount = 0; // Инициализируем общее количество элементов

        double totalSum = 0d;

        foreach (var cat in allCategory)
        {
            var filter = new ElementCategoryFilter(cat.Id);
            var coll = new FilteredElementCollector(doc);
            // Only instance elements are collected; element types are excluded.
            IList<Element> allElements = coll.WherePasses(filter).WhereElementIsNotElementType().ToElements();
            int countCategory = 0; // Инициализируем общее количество элементов
            var nodeCategory = new Node(cat.Name);
            // A category is added even when it has no elements; its count and cost then stay 0.
            nodeDoc.Children.Add(nodeCategory);
            double sumCategory = 0d;
            // Используем словарь для группировки элементов по именам
            var groupedElementsFamily = allElements
                .Select(wt => new
                {
                    wt,
                    familyName = Class1.Show_Name_Family_Full(wt)
                })
                .GroupBy(a => a.familyName, a => a.wt)
                .Select(g => new { familyName = g.Key, types = g.ToList() });

            // Обходим сгруппированные элементы и заполняем свойства
            foreach (var family in groupedElementsFamily)
            {
                // Families are the groups of Class1.Show_Name_Family_Full; GroupBy keeps the order
                // in which each name first appears.
                var nodeFamily = new Node(family.familyName);
                nodeCategory.Children.Add(nodeFamily);
                countCategory += family.types.Count(); // Обновляем общее количество
                // Levels count down: category 3, family 2, type 1, element 0. A level is set only
                // once a child exists, so the root and an empty category keep the default 0 and
                // differ from element rows only in that their names do not parse as numbers, which
                // sends the click handlers into their FormatException paths.
                nodeCategory.ChildrenLevel = 3; // Устанавливаем уровень дочерних элементов
                
                // Within a family, elements are grouped by their Name.
                var groupedElementsType = family.types
                    .GroupBy(wt => wt.Name)
                    .Select(g => new { typeName = g.Key, types = g.ToList() });
                int countFamily = 0; // Инициализируем общее количество элементов
                double sumFamily = 0d;
                foreach (var type in groupedElementsType)
                {
                    var nodeType = new Node(type.typeName);
                    nodeFamily.Children.Add(nodeType);
                    countFamily += type.types.Count();// Обновляем общее количество
                    nodeFamily.ChildrenLevel = 2; // Устанавливаем уровень дочерних элементов
                  
                    int countType = 0;
                    double sumType = 0d;
                    foreach (var item in type.types)
                    {
                        try
                        {
                            // Counting and adding the row happen before the calls that can throw,
                            // so an element whose check fails is still counted and listed, with no
                            // "+" mark, a null CostABC and no share in the type sum.
                            countType += 1; // Обновляем общее количество
                            // The row name is the id text; the handlers parse it back with
                            // Convert.ToInt32 to rebuild the ElementId.
                            var nodeElements = new Node(item.Id.ToString());
                            nodeType.Children.Add(nodeElements);
                            nodeType.ChildrenLevel = 1; // Устанавливаем уровень дочерних элементов
                            nodeElements.ChildrenLevel = 0;
                            bool exist = Class1.ExistABC(item);
                            if (exist)
                            {
                                nodeElements.ABC = "+";
                            }

                            double parameterSmetCost = Class1.GetValueParameterCost(item); 
                            nodeElements.digitalCostABC = parameterSmetCost;
                            // The custom format groups digits with literal spaces and rounds to
                            // two decimals: 1234567.891 becomes 1 234 567.89, with the separator
                            // before the decimals following the current culture.
                            nodeElements.CostABC =parameterSmetCost.ToString("### ### ###.##");
                            sumType = sumType + parameterSmetCost;
                        }
                        catch (Exception)
                        {
                            // ignored
                        }
                    }
                    // Column1 starts at 1 in the constructor and here becomes the element count.
                    // Sums flow up: each type total adds into its family, each family into its
                    // category, each category into the root.
                    nodeType.Column1 = countType;

                    nodeType.digitalCostABC = sumType;
                    nodeType.CostABC = sumType.ToString("### ### ###.##");
                    sumFamily += sumType;
                }
                nodeFamily.Column1 = countFamily;


                nodeFamily.digitalCostABC = sumFamily;
                nodeFamily.CostABC = sumFamily.ToString("### ### ###.##");
                sumCategory = sumCategory + sumFamily;
            }
            nodeCategory.Column1 = countCategory; // Выводим общее количество элементов в категории

            nodeCategory.digitalCostABC = sumCategory;

            nodeCategory.CostABC = sumCategory.ToString("### ### ###.##");
            totalCount = totalCount + countCategory; // Обновляем общее количество
            totalSum = totalSum + sumCategory; // Обновляем общую сумму
        }

        nodeDoc.Column1 = totalCount; // Выводим общее количество элементов во всем коде
        nodeDoc.digitalCostABC = totalSum;
            nodeDoc.CostABC = totalSum.ToString("### ### ###.##");
        // data ends with exactly one root node.
        data.Add(nodeDoc);
    }
 
    /// <summary>
    /// Row model for every tree level. Column1 is the count shown, digitalCostABC the number that
    /// sums add up and CostABC its formatted text; ABC holds "+" when an element has the value and
    /// stays null or empty otherwise.
    /// </summary>
    public class Node
    {
        /// <summary>
        /// Индекс в документе 
        /// </summary>
        public int Index { get; set; }
        /// <summary>
        /// индекс в таблице ABC
        /// </summary>
        public int IndexABC { get; set; }
        public string Name { get; private set; }
        /// <summary>
        /// Количество
        /// </summary>
        public int Column1 { get; set; }
        /// <summary>
        /// Уровень детей
        /// </summary>
        public int ChildrenLevel { get; set; }
        public string ABC { get; set; }
        public string CostABC { get; set; }
        public double digitalCostABC { get; set; }
        public string Parameters { get; set; }
        public List<Node> Children { get; private set; }
        /// <summary>
        /// Only this constructor sets CostABC to "0"; the other two leave it null until a sum is
        /// written.
        /// </summary>
        public Node(string name, int col1)
        {
            Name = name;
            Column1 = col1;
            Children = new List<Node>();
            CostABC = "0";
            digitalCostABC = 0;
        }
        public Node(string name, int col1, int index)
        {
            Index = index;
            Name = name;
            Column1 = col1;
            Children = new List<Node>();
            digitalCostABC = 0;
        }
        /// <summary>
        /// Used for every node built in this class; Column1 starts at 1, which element rows keep as
        /// their count.
        /// </summary>
        public Node(string name)
        {
            Name = name;
            Column1 = 1;
            Children = new List<Node>();
            digitalCostABC = 0;
        }
    }
    /// <summary>
    /// Добавляем elementTree с необходимыми настройками и координатами
    /// </summary>
    public void AddTree(UIApplication uiapp)
    {
        // Creates the tree, fills the two right-click strips made by InitializeComponent and docks
        // the tree in the left panel of splitContainer2.
        treeListView = new TreeListView();
        contextMenuStripAddABC.Items.AddRange(new ToolStripItem[]{ABCMenuItem, ABCMenuItemCopy, ABCMenuItemClear}); 
        contextMenuStripClear.Items.AddRange(new ToolStripItem[]{ABCMenuItemSClear}); 
        treeListView.Dock = DockStyle.Fill;
        treeListView.Location = new System.Drawing.Point(0, 0); 
        splitContainer2.Panel1.Controls.Add(treeListView);

    }
    #region Обработчики событий

    /// <summary>
    /// A right click picks a menu for the current selection; any other button highlights the
    /// selection in Revit and removes the menu.
    /// </summary>
    private void TreeListView_MouseClick(object sender, System.Windows.Forms.MouseEventArgs e)
    {
        treeListView.SelectObject(sender, true);
        
        if (e.Button == MouseButtons.Right)
        {
            // Several selected rows get the strip whose only item clears, with its handler
            // attached exactly once.
            int countElement = treeListView.SelectedObjects.Count;
            if (countElement > 1)
            {
                treeListView.ContextMenuStrip = contextMenuStripClear;
                ABCMenuItemSClear.Click -= ABCMenuItemClearS_Click;
                ABCMenuItemSClear.Click += ABCMenuItemClearS_Click;
            }
            else
            {
                BrightIdeasSoftware.TreeListView.Branch branch = null;
                Node node = null;
                try
                {
                    // The menu actions send listId, which only the highlighting path fills, so
                    // they act on the rows last highlighted by a left click; elementId and
                    // NodeChangeABC here follow the row just right-clicked.
                    branch = treeListView.TreeModel.GetBranch(treeListView.SelectedObject);
                    if (branch != null)
                    {
                        node = (Node)branch.Model;
                    }
                    // A null node sets the empty menu, then the level test below throws and the
                    // outer catch sets the same menu.
                    if (node == null)
                    {
                        treeListView.ContextMenuStrip = contextMenuNone;
                    }
                    if (node.ChildrenLevel == 0)
                    {
                        try
                        {
                            NodeChangeABC = node;
                            treeListView.ContextMenuStrip = contextMenuStripAddABC;
                            // Rows whose names are not numbers, such as the document root or an
                            // empty category, end in FormatException and the empty menu; an id too
                            // large for Int32 throws OverflowException and lands in the outer
                            // catch.
                            elementId = new ElementId((long)Convert.ToInt32(node.Name));
                            // These handlers detach themselves after one click, so each
                            // right-click on a leaf attaches them again, once each.
                            ABCMenuItem.Click -= ABCMenuItem_Click;
                            ABCMenuItem.Click += ABCMenuItem_Click;

                            ABCMenuItemCopy.Click -= ABCMenuItemCopy_Click;
                            ABCMenuItemCopy.Click += ABCMenuItemCopy_Click;

                            ABCMenuItemClear.Click -= ABCMenuItemClear_Click;
                            ABCMenuItemClear.Click += ABCMenuItemClear_Click;
                            
                        }
                        catch (FormatException)
                        {
                            treeListView.ContextMenuStrip = contextMenuNone;
                        }
                    }
                    else
                    {
                        treeListView.ContextMenuStrip = contextMenuNone;
                       
                    }
                }
                catch (Exception)
                {
                    treeListView.ContextMenuStrip = contextMenuNone;
                }
            }
        }
        else
        {
      
            HighlightElements();
            treeListView.ContextMenuStrip = contextMenuNone;
        }
    }

    /// <summary>
    /// Each call starts another timer that calls SelectedIndexChanged once a second while it stays
    /// enabled.
    /// </summary>
    private void SelectedIndexChangedTimer(object? sender, EventArgs e)
    {
        
        System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
        timer.Interval = 1000;
        timer.Tick += SelectedIndexChanged;
        timer.Enabled = true;
        
    }

    /// <summary>
    /// Turns the selected rows into ids: a type row adds all its element rows, an element row adds
    /// itself, and each pass sets the Revit selection to listId. Example: selecting element rows
    /// 101 and 205 clears listId, adds 101 and shows its values because the count is 1, then adds
    /// 205 and selects both in Revit.
    /// </summary>
    private void HighlightElements()
    {
        // список для подсвеченных элементов
        List<BrightIdeasSoftware.TreeListView.Branch> list = new List<BrightIdeasSoftware.TreeListView.Branch>();
        try
        {     
                IList selected = treeListView.SelectedObjects;

                string selectCount = selected.Count.ToString();

                foreach (object select in selected)
                {
                    list.Add(treeListView.TreeModel.GetBranch(select)); 
                }

                // listId is emptied for each new selection, of one row or several.
                if (list.Count >= 1)
                {
                    // unselecting elements
                    listId.Clear();
                }
                foreach(BrightIdeasSoftware.TreeListView.Branch branch in list)
                {
                    Node node = null;
                    if(branch != null)
                        node = (Node)branch.Model;               
                    if (node == null)
                    {
                        // A null branch stops the whole pass; ids already gathered stay in listId.
                        return;
                    }                                                                                 
                    if(node.ChildrenLevel == 1)
                    {

                        foreach(Node nodeNext in node.Children)
                        {
                            var indexNode = treeListView.IndexOf(nodeNext).ToString();
                            try
                            {
                                listId.Add(elementId = new ElementId((long)Convert.ToInt32(nodeNext.Name)));
                                
                            }
                            catch (FormatException)
                            {
                                // A child name that does not parse ends the pass before the
                                // selection is set for this row.
                                return;
                            }
                        }
                        uiDoc.Selection.SetElementIds(listId);
                    }
                    else if(node.ChildrenLevel == 0)
                    {
                        try
                        {
                            // listBox1 is cleared for every element row, but values are requested
                            // only while listId holds a single id.
                            listBox1.Items.Clear();
                            listId.Add(elementId = new ElementId((long)Convert.ToInt32(node.Name)));
                            if (listId.Count == 1)
                            {
                                ParametersToListBox(elementId);
                                uiDoc.Selection.SetElementIds(listId);
                            }
                        }
                        catch (FormatException)
                        {
                            return;                                         
                        }                                            
                    }
                    else
                    {
                        // Family and category rows clear the list, set the Revit selection to the
                        // single id from Const.idInvalid and stop the pass, so later selected rows
                        // are not handled.
                        listBox1.Items.Clear();
                        uiDoc.Selection.SetElementIds(new List<ElementId>() { new ElementId(Const.idInvalid) });
                        return;
                    }
                    uiDoc.Selection.SetElementIds(listId);
                }
        }
        catch (Exception)
        {
            // Any other exception only swaps in the empty menu; listId keeps what was gathered.
            treeListView.ContextMenuStrip = contextMenuNone;
        }
    }


    /// <summary>
    /// Same walk as HighlightElements, but listId is cleared only when exactly one row is selected;
    /// with several rows it keeps the ids of earlier passes and grows. Example: rows 101 and 205
    /// selected over two ticks give 101, 205, 101, 205.
    /// </summary>
    private void SelectedIndexChanged(object? sender, EventArgs e)
    {
        
        // список для подсвеченных элементов
        List<BrightIdeasSoftware.TreeListView.Branch> list = new List<BrightIdeasSoftware.TreeListView.Branch>();
        try
        {     
                IList selected = treeListView.SelectedObjects;

                string selectCount = selected.Count.ToString();

                foreach (object select in selected)
                {
                    list.Add(treeListView.TreeModel.GetBranch(select)); 
                }

                if (list.Count == 1)
                {
                    // unselecting elements
                    listId.Clear();
                }
                foreach(BrightIdeasSoftware.TreeListView.Branch branch in list)
                {
                    Node node = null;
                    if(branch != null)
                        node = (Node)branch.Model;               
                    if (node == null)
                    {
                        return;
                    }                                                                                 
                    if(node.ChildrenLevel == 1)
                    {

                        foreach(Node nodeNext in node.Children)
                        {
                            var indexNode = treeListView.IndexOf(nodeNext).ToString();
                            try
                            {
                                listId.Add(elementId = new ElementId((long)Convert.ToInt32(nodeNext.Name)));
                                
                            }
                            catch (FormatException)
                            {
                                return;
                            }
                        }
                        uiDoc.Selection.SetElementIds(listId);
                    }
                    else if(node.ChildrenLevel == 0)
                    {
                        try
                        {
                            listBox1.Items.Clear();
                            listId.Add(elementId = new ElementId((long)Convert.ToInt32(node.Name)));
                            if (listId.Count == 1)
                            {
                                ParametersToListBox(elementId);
                                uiDoc.Selection.SetElementIds(listId);
                            }
                        }
                        catch (FormatException)
                        {
                            return;                                         
                        }                                            
                    }
                    else
                    {
                        listBox1.Items.Clear();
                        uiDoc.Selection.SetElementIds(new List<ElementId>() { new ElementId(Const.idInvalid) });
                        return;
                    }
                    uiDoc.Selection.SetElementIds(listId);
                }
        }
        catch (Exception)
        {
            treeListView.ContextMenuStrip = contextMenuNone;
        }
    }

    /// <summary>
    /// Returns false for null or empty text and for any letter or punctuation character; digits,
    /// spaces and symbols pass. Example: "12 5" and "+5" give true, while "-5" and "1.5" give
    /// false, since '-' and '.' are punctuation.
    /// </summary>
    public static bool isTextDigital(string text)
    {
        if (string.IsNullOrEmpty(text))
        {
            return false;
        }

        foreach (var c in text)
        {
            if (char.IsLetter(c) || char.IsPunctuation(c))
            {
                return false;
            }
        }
        return true;
    }
    /// <summary>
    /// Sends listId with false through ElementExternalEvent and its request object, then detaches
    /// itself so a second click does nothing until the next right-click on an element row.
    /// </summary>
    private void ABCMenuItem_Click(object sender, System.EventArgs e)
    {
        UIDocument uidoc = uiapp.ActiveUIDocument;
        Autodesk.Revit.DB.Document doc = uidoc.Document;

        Autodesk.Revit.DB.Element elem = uiDoc.Document.GetElement(elementId);
        
        ElementExternalEvent objEvent = new ElementExternalEvent(listId, m_Handler, m_ExEvent, commandData, false);

        ExternalMakeRequest me = new ExternalMakeRequest(objEvent);
        me.MakeRequest();
        ABCMenuItem.Click -= ABCMenuItem_Click;
        
    }

    /// <summary>
    /// Same request as ABCMenuItem_Click but with true, and it does not detach itself.
    /// </summary>
    private void ABCMenuItemAdd_Click(object sender, System.EventArgs e)
    {
        UIDocument uidoc = uiapp.ActiveUIDocument;
        Autodesk.Revit.DB.Document doc = uidoc.Document;

        Autodesk.Revit.DB.Element elem = uiDoc.Document.GetElement(elementId);
        
        ElementExternalEvent objEvent = new ElementExternalEvent(listId, m_Handler, m_ExEvent, commandData, true);

        ExternalMakeRequest me = new ExternalMakeRequest(objEvent);
        me.MakeRequest();
        
    }  
    /// <summary>
    /// The ABC requests differ only by their last number: 0 here, 1 for both clear handlers, 2 for
    /// delete.
    /// </summary>
    private void ABCMenuItemCopy_Click(object sender, System.EventArgs e)
    {
        UIDocument uidoc = uiapp.ActiveUIDocument;
        Autodesk.Revit.DB.Document doc = uidoc.Document;

        Autodesk.Revit.DB.Element elem = uiDoc.Document.GetElement(elementId);
        
        ElementExternalEventABC objEvent = new ElementExternalEventABC(listId, m_handlerABC, m_ExEventABC, commandData,0 );

        ExternalRequestABC me = new ExternalRequestABC(objEvent);
        me.MakeRequest();
        ABCMenuItemCopy.Click -= ABCMenuItemCopy_Click;
    }   
    /// <summary>
    /// Mode 1; detaches itself like the other single-row items.
    /// </summary>
    private void ABCMenuItemClear_Click(object sender, System.EventArgs e)
    {
        UIDocument uidoc = uiapp.ActiveUIDocument;
        Autodesk.Revit.DB.Document doc = uidoc.Document;

        Autodesk.Revit.DB.Element elem = uiDoc.Document.GetElement(elementId);
        ElementExternalEventABC objEvent = new ElementExternalEventABC(listId, m_handlerABC, m_ExEventABC,commandData, 1);

        ExternalRequestABC me = new ExternalRequestABC(objEvent);
        me.MakeRequest();
        ABCMenuItemClear.Click-= ABCMenuItemClear_Click;
    }   
    /// <summary>
    /// Same request as ABCMenuItemClear_Click, fired from the multi-selection menu.
    /// </summary>
    private void ABCMenuItemClearS_Click(object sender, System.EventArgs e)
    {
        UIDocument uidoc = uiapp.ActiveUIDocument;
        Autodesk.Revit.DB.Document doc = uidoc.Document;

        Autodesk.Revit.DB.Element elem = uiDoc.Document.GetElement(elementId);
        
        ElementExternalEventABC objEvent = new ElementExternalEventABC(listId, m_handlerABC, m_ExEventABC,commandData ,1);

        ExternalRequestABC me = new ExternalRequestABC(objEvent);
        me.MakeRequest();
        ABCMenuItemSClear.Click -= ABCMenuItemClearS_Click;
    }    
    /// <summary>
    /// Mode 2; it does not detach itself.
    /// </summary>
    private void ABCMenuItemDelete_Click(object sender, System.EventArgs e)
    {
        UIDocument uidoc = uiapp.ActiveUIDocument;
        Autodesk.Revit.DB.Document doc = uidoc.Document;

        Autodesk.Revit.DB.Element elem = uiDoc.Document.GetElement(elementId);
        ElementExternalEventABC objEvent = new ElementExternalEventABC(listId, m_handlerABC, m_ExEventABC, commandData, 2);

        ExternalRequestABC me = new ExternalRequestABC(objEvent);
        me.MakeRequest();
        
    }
  
    /// <summary>
    /// Removing a handler that is not attached leaves the event unchanged, so this call has no
    /// effect on items without those handlers.
    /// </summary>
    private void DeregisterEvent()
    {
        ABCMenuItem.Click -= ABCMenuItem_Click;
        ABCMenuItemCopy.Click -= ABCMenuItemAdd_Click;
    }

    #endregion

    /// <summary>
    /// Выводит параметры элемента в listbox
    /// </summary>
    /// <param name="elemId"></param>
    public void ParametersToListBox(ElementId elemId)
    {
        // Shows the element's stored text in listBox2, then asks through an external event for its
        // parameters; both lists are cleared first.
        listBox1.Items.Clear();
        listBox2.Items.Clear();
        Autodesk.Revit.DB.Element elem = uiDoc.Document.GetElement(elemId);
        if (Class1.GetParameterABC(elem) != null)
        {
            // When the parameter text is empty, text from ABCForDataStorage is used instead, with
            // the literal "@@@" counting as no value.
            string paramEst = Class1.GetParameterABC(elem).AsString();
            if (string.IsNullOrEmpty(paramEst))
            {
                ABCForDataStorage abcData = new ABCForDataStorage();
                string textABC = abcData.GetTextABC(elem);
                if (!string.IsNullOrEmpty(textABC) && textABC != "@@@")
                {
                    paramEst = SetABCMain.GetStringForSetElement(textABC);
                }
                
            }
            if (!string.IsNullOrEmpty(paramEst))
            {
                // '?' is tested before a line break: "a?b\nc" splits only on '?', giving two rows,
                // each starting with a line break; text with neither shows as one row.
                if (paramEst.Contains("?"))
                {
                    foreach (string s in paramEst.Split('?'))
                        listBox2.Items.Add("\n" + s);
                }
                else if (paramEst.Contains("\n"))
                {
                    foreach (string s in paramEst.Split('\n'))
                        listBox2.Items.Add("\n" + s);
                }
                else
                {
                    listBox2.Items.Add(paramEst);

                }

            }
        }  
        // The request is kept in the public field obj.
        ElementExternalEventCollect objEventParameters = new ElementExternalEventCollect(elem, m_HandlerCollect, m_ExEventCollect, commandData );
        
        obj = new ExternalCollectParameter(objEventParameters);
        obj.MakeRequest();
    }
    /// <summary>
    /// Holds the font used by the last drawn row.
    /// </summary>
    public Font font { get; set; }
        /// <summary>
        /// Draws one listBox1 row in black, or in red when the trimmed text ends with '=' or a
        /// control character; for example "Width =" is drawn red.
        /// </summary>
        public void lstBox_DrawItem(object sender, DrawItemEventArgs e)
     {
         ListBox lstBox = (ListBox)sender;
         if (lstBox.Items.Count == 0) return;
         e.DrawBackground();
         // Trim removes white space, line breaks included, so the leading line break added to rows
         // does not count and only other control characters turn a row red.
         string item = lstBox.Items[e.Index].ToString().Trim();
         var layout = lstBox.GetItemRectangle(e.Index);
   
         Brush brush = Brushes.Black;
         if (item.Length > 0 && (item.Last() == '=' || char.GetUnicodeCategory(item.Last()) == UnicodeCategory.Control))
         {
             brush = Brushes.Red;
         }
        
         font = e.Font;
         
       
         // Font size follows the primary screen height: below 1000 pixels size 11, above 1500 size
         // 6, in between the list's own font; a 1080-pixel screen keeps the list font.
         var hight = System.Windows.Forms.Screen.PrimaryScreen.Bounds;
         if (hight.Size.Height < 1000)
         {
             font = new Font(e.Font.FontFamily, 11);
         }
         if (hight.Size.Height > 1500)
         {
             font = new Font(e.Font.FontFamily, 6);
         }
        
         e.Graphics.DrawString(item, font, brush, layout);
     }

     /// <summary>
     /// Ввставляем из буфера обмена в ElementTree
     /// </summary>
     /// <param name="valueABC">свойства АВС</param>
     public void InsertFromCopy(List<ElementId> list, string valueABC, Autodesk.Revit.DB.Document doc)
     {
         // Marks element rows after a copy, "+" when valueABC has text and empty otherwise, and
         // shows valueABC in listBox2 split as in ParametersToListBox. Only the category of the
         // first id in list is searched, so ids of other categories are not found; within it each
         // id stops at its first matching row.
         IEnumerable roots = treeListView.Roots;
         foreach (Node child in roots)
         {
             foreach (Node categoryName in child.Children)
             {
                 if (categoryName.Name == doc.GetElement(list.First()).Category.Name)
                 {
                     foreach (ElementId element in list)
                     {
                         bool flagElement = false;
                         bool flagObject = false;                    
                         foreach (Node family in categoryName.Children)
                         {
                             foreach (Node type in family.Children)
                             {
                                 foreach (Node typeElement in type.Children)
                                 {
                                     try
                                     {
                                         if (typeElement.Name == element.ToString())
                                         {                                          

                                             typeElement.ABC = string.Empty;
                                             if (!string.IsNullOrEmpty(valueABC))
                                             {
                                                 typeElement.ABC = "+";
                                             }
                                             else
                                             {
                                                 typeElement.ABC = string.Empty;
                                             }
                                             listBox2.Items.Clear();
                                             if (valueABC.Contains("?"))
                                             {                                             
                                                 foreach (string s in valueABC.Split('?'))
                                                     listBox2.Items.Add("\n" + s);
                                             }
                                             else if (valueABC.Contains("\n"))
                                             {
                                                 foreach (string s in valueABC.Split('\n'))
                                                     listBox2.Items.Add("\n" + s);
                                             }
                                             else
                                             {
                                                 listBox2.Items.Add(valueABC);
                                             }

                                             flagElement = true;
                                             break;
                                         }
                                     }
                                     catch (Exception)
                                     {
                                         // ignored
                                     }
                                 }
                                 if (flagElement)
                                 {
                                     flagObject = true;
                                     break;
                                 }
                             }
                             if (flagObject)
                             {
                                 break;
                             }
                         }
                     }
                     // After the matching category, this break ends the search over the remaining
                     // categories of this root.
                     break;
                 }
             }
         }
     }
     /// <summary>
     /// Делаем записи в ElementTree пустыми для нескольких объектов 
     /// </summary>
     public void InsertEmpty(List<ElementId> list, Autodesk.Revit.DB.Document doc)
     {
         // Clears the mark of every element row whose name matches an id in list, looking in each
         // id's own category; it does not stop at the first match.
         IEnumerable roots = treeListView.Roots;
         foreach (ElementId element in list)
         {  
             foreach (Node child in roots)
             {
                 foreach (Node categoryName in child.Children)
                 {
                     if (categoryName.Name == doc.GetElement(element).Category.Name)
                     {
                         foreach (Node family in categoryName.Children)
                         {
                             foreach (Node type in family.Children)
                             {
                                 foreach (Node typeElement in type.Children)
                                 {
                                     try
                                     {
                                         if (typeElement.Name == element.ToString())
                                         {
                                             typeElement.ABC = string.Empty;
                                             listBox2.Items.Clear();
                                         }
                                     }
                                     catch (Exception)
                                     {
                                         // ignored
                                     }
                                 }
                             }
                         }
                     }
                 }
             }
         }
    }
     /// <summary>
     /// Меняем записи в ElementTree по стоимости для нескольких объектов 
     /// </summary>
     public void InsertCost(List<ElementId> list, Autodesk.Revit.DB.Document doc)
     {
         // Refreshes the cost of each listed element and rebuilds the sums on its path. For every
         // id, the root, its category, family and type are set to 0 and re-added from their
         // children's stored values, so siblings keep their old numbers. Example: a type with rows
         // 10 and 20 where 20 becomes 25 is reset to 0 and summed to 35.
         IEnumerable roots = treeListView.Roots;
         foreach (ElementId element in list)
         {

             Autodesk.Revit.DB.Element elem = doc.GetElement(element);
             string categoryNameDoc = elem.Category.Name;
             string nameFamilyDoc = Class1.Show_Name_Family_Full(elem);
             string nameTypeDoc = elem.Name;
             foreach (Node child in roots)
             {
                 child.digitalCostABC = 0;
                 foreach (Node categoryName in child.Children)
                 {
                     if (categoryName.Name == categoryNameDoc)
                     {
                         categoryName.digitalCostABC = 0;
                         foreach (Node family in categoryName.Children)
                         {
                             if (nameFamilyDoc == family.Name)
                             {
                                 family.digitalCostABC = 0;
                                 foreach (Node type in family.Children)
                                 {
                                     if (nameTypeDoc == type.Name)
                                     {
                                         type.digitalCostABC = 0;
                                         foreach (Node typeElement in type.Children)
                                         {
                                             if (typeElement.Name == element.ToString())
                                             {
                                                 typeElement.digitalCostABC = Class1.GetValueParameterCost(elem);
                                                 typeElement.CostABC = typeElement.digitalCostABC.ToString("### ### ###.##");
                                             }
                                             type.digitalCostABC =
                                                 type.digitalCostABC + typeElement.digitalCostABC;
                                             type.CostABC = type.digitalCostABC.ToString("### ### ###.##");
                                         }
                                     }

                                     // The family adds every type, matched or not, so its sum
                                     // covers all its types.
                                     family.digitalCostABC = family.digitalCostABC + type.digitalCostABC;
                                     family.CostABC = family.digitalCostABC.ToString("### ### ###.##");
                                 }
                             }
                             categoryName.digitalCostABC = categoryName.digitalCostABC + family.digitalCostABC;
                             categoryName.CostABC = categoryName.digitalCostABC.ToString("### ### ###.##");
                         }
                     }
                     // The root likewise adds every category's stored sum, whether or not this id
                     // touched it.
                     child.digitalCostABC = child.digitalCostABC + categoryName.digitalCostABC;
                     child.CostABC = child.digitalCostABC.ToString("### ### ###.##");
                 }
             }
         }
    }

     private void splitContainer1_ImeModeChanged(object sender, EventArgs e)
     {
         
     }

     /// <summary>
     /// Wired to the top panel's Paint event in InitializeComponent; it draws nothing.
     /// </summary>
     private void panelTop_Paint(object sender, PaintEventArgs e)
     {

     }

     /// <summary>
     /// Wired to listBox1 in InitializeComponent; it does nothing.
     /// </summary>
     private void listBox1_SelectedIndexChanged(object sender, EventArgs e)
     {
         
     }

     /// <summary>
       /// Поиск элемента в дереве и выделение записи в elementTree
       /// </summary>
       /// <param name="list"></param>
       public void Revit_ABC_SetToStructure(List<ElementId> list)
           {
               // Finds the row of the first id in list only: it expands each root and the matching
               // category, family and type, then focuses the tree, selects the row and scrolls it
               // into view. Rows are compared with the id's Value as text.
               Autodesk.Revit.DB.Document doc = commandData.Application.ActiveUIDocument.Document;
               IEnumerable roots = treeListView.Roots;
       
               ElementId element = list.First();
               Node nodeElement = new Node(element.Value.ToString());
               string catElement = doc.GetElement(element).Category.Name;
               List<Node> listListCategory = new List<Node>();

               foreach (Node child in roots)
               {  
                  treeListView.Expand(child);
                   foreach (Node categoryName in child.Children)
                   {
                       if (categoryName.Name == catElement)
                       {
                           // The category is queued for expansion as soon as its name matches;
                           // family and type join it only when a row matches.
                           listListCategory.Add(categoryName);
                           foreach (Node family in categoryName.Children)
                           {
                               foreach (Node type in family.Children)
                               {
                                   foreach (Node typeElement in type.Children)
                                   {
                                       try
                                       {
                                           if (typeElement.Name == element.Value.ToString())
                                           {
                                               listListCategory.Add(family);
                                               listListCategory.Add(type);

                                               foreach (Node node in listListCategory)
                                               {
                                                   treeListView.Expand(node);
                                               }
                                               treeListView.Focus();
                                               treeListView.SelectObject(typeElement, true);
                                               treeListView.EnsureModelVisible(typeElement);
                                              
                                           }
                                           
                                       }
                                       catch (Exception)
                                       {
                                           
                                       }
                                   }
                               }
                           }
                       }
                   }
               }
           }

    /// <summary>
    /// Disposes the components container, which owns the context menu strips, then the form itself.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (disposing && (components != null))
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    /// <summary>
    /// Layout: listBox2 docked at the bottom in a 119-pixel panel, the rest filled by
    /// splitContainer2, whose left panel receives the tree in AddTree and whose right panel holds
    /// listBox1. contextMenuNone stays empty, so setting it shows no items.
    /// </summary>
    private void InitializeComponent()
    {
        this.components = new System.ComponentModel.Container();
        this.label1 = new System.Windows.Forms.Label();
        this.contextMenuStripAddABC = new System.Windows.Forms.ContextMenuStrip(this.components);
        this.contextMenuNone = new System.Windows.Forms.ContextMenuStrip(this.components);
        this.contextMenuForEdit = new System.Windows.Forms.ContextMenuStrip(this.components);
        this.Копировать = new System.Windows.Forms.ToolStripMenuItem();
        this.Удалить = new System.Windows.Forms.ToolStripMenuItem();
        this.panelBottom = new System.Windows.Forms.Panel();
        this.listBox2 = new System.Windows.Forms.ListBox();
        this.panelTop = new System.Windows.Forms.Panel();
        this.splitContainer2 = new System.Windows.Forms.SplitContainer();
        this.listBox1 = new System.Windows.Forms.ListBox();
        this.contextMenuStripClear = new System.Windows.Forms.ContextMenuStrip(this.components);
        System.Windows.Forms.ToolStripMenuItem Вставить = new System.Windows.Forms.ToolStripMenuItem();
        this.contextMenuForEdit.SuspendLayout();
        this.panelBottom.SuspendLayout();
        this.panelTop.SuspendLayout();
        ((System.ComponentModel.ISupportInitialize)(this.splitContainer2)).BeginInit();
        this.splitContainer2.Panel2.SuspendLayout();
        this.splitContainer2.SuspendLayout();
        this.SuspendLayout();

        Вставить.Name = "Вставить";
        Вставить.Size = new System.Drawing.Size(139, 22);
        Вставить.Text = "Вставить";

        this.label1.Location = new System.Drawing.Point(0, 0);
        this.label1.Name = "label1";
        this.label1.Size = new System.Drawing.Size(100, 23);
        this.label1.TabIndex = 0;

        this.contextMenuStripAddABC.ImageScalingSize = new System.Drawing.Size(24, 24);
        this.contextMenuStripAddABC.Name = "contextMenuStripAddABC";
        this.contextMenuStripAddABC.Size = new System.Drawing.Size(61, 4);

        this.contextMenuNone.ImageScalingSize = new System.Drawing.Size(24, 24);
        this.contextMenuNone.Name = "contextMenuNone";
        this.contextMenuNone.Size = new System.Drawing.Size(61, 4);

        this.contextMenuForEdit.ImageScalingSize = new System.Drawing.Size(24, 24);
        this.contextMenuForEdit.Items.AddRange(new System.Windows.Forms.ToolStripItem[] { this.Копировать, Вставить, this.Удалить });
        this.contextMenuForEdit.Name = "contextMenuForEdit";
        this.contextMenuForEdit.Size = new System.Drawing.Size(140, 70);

        this.Копировать.Name = "Копировать";
        this.Копировать.Size = new System.Drawing.Size(139, 22);
        this.Копировать.Text = "Копировать";

        this.Удалить.Name = "Удалить";
        this.Удалить.Size = new System.Drawing.Size(139, 22);
        this.Удалить.Text = "Удалить";

        this.panelBottom.BackColor = System.Drawing.SystemColors.Control;
        this.panelBottom.Controls.Add(this.listBox2);
        this.panelBottom.Dock = System.Windows.Forms.DockStyle.Bottom;
        this.panelBottom.Location = new System.Drawing.Point(0, 571);
        this.panelBottom.Name = "panelBottom";
        this.panelBottom.Size = new System.Drawing.Size(1035, 119);
        this.panelBottom.TabIndex = 4;

        this.listBox2.Dock = System.Windows.Forms.DockStyle.Fill;
        this.listBox2.FormattingEnabled = true;
        this.listBox2.Location = new System.Drawing.Point(0, 0);
        this.listBox2.Name = "listBox2";
        this.listBox2.Size = new System.Drawing.Size(1035, 119);
        this.listBox2.TabIndex = 0;

        this.panelTop.BackColor = System.Drawing.SystemColors.ActiveCaption;
        this.panelTop.Controls.Add(this.splitContainer2);
        this.panelTop.Dock = System.Windows.Forms.DockStyle.Fill;
        this.panelTop.Location = new System.Drawing.Point(0, 0);
        this.panelTop.Name = "panelTop";
        this.panelTop.Size = new System.Drawing.Size(1035, 571);
        this.panelTop.TabIndex = 5;
        this.panelTop.Paint += new System.Windows.Forms.PaintEventHandler(this.panelTop_Paint);

        this.splitContainer2.BackColor = System.Drawing.SystemColors.Control;
        this.splitContainer2.Dock = System.Windows.Forms.DockStyle.Fill;
        this.splitContainer2.Location = new System.Drawing.Point(0, 0);
        this.splitContainer2.Name = "splitContainer2";
        this.splitContainer2.Panel1.AutoScroll = true;
        this.splitContainer2.Panel2.Controls.Add(this.listBox1);
        this.splitContainer2.Size = new System.Drawing.Size(1035, 571);
        this.splitContainer2.SplitterDistance = 715;
        this.splitContainer2.SplitterWidth = 1;
        this.splitContainer2.TabIndex = 0;

        this.listBox1.Dock = System.Windows.Forms.DockStyle.Fill;
        this.listBox1.FormattingEnabled = true;
        this.listBox1.Location = new System.Drawing.Point(0, 0);
        this.listBox1.Name = "listBox1";
        this.listBox1.Size = new System.Drawing.Size(319, 571);
        this.listBox1.TabIndex = 0;
        this.listBox1.SelectedIndexChanged += new System.EventHandler(this.listBox1_SelectedIndexChanged);

        this.contextMenuStripClear.ImageScalingSize = new System.Drawing.Size(24, 24);
        this.contextMenuStripClear.Name = "contextMenuStripClear";
        this.contextMenuStripClear.Size = new System.Drawing.Size(61, 4);

        this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        this.AutoScroll = true;
        this.ClientSize = new System.Drawing.Size(1035, 690);
        this.Controls.Add(this.panelTop);
        this.Controls.Add(this.panelBottom);
        this.Name = "NavigatorForm";
        this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
        this.Text = "Структура проекта";
        this.Load += new System.EventHandler(this.NavigatorForm_Load);
        this.contextMenuForEdit.ResumeLayout(false);
        this.panelBottom.ResumeLayout(false);
        this.panelTop.ResumeLayout(false);
        this.splitContainer2.Panel2.ResumeLayout(false);
        ((System.ComponentModel.ISupportInitialize)(this.splitContainer2)).EndInit();
        this.splitContainer2.ResumeLayout(false);
        this.ResumeLayout(false);
    }

    /// <summary>
    /// Wired to Load; it does nothing.
    /// </summary>
    private void NavigatorForm_Load(object sender, EventArgs e)
    {
    }
}
