/*
 * Copies the ABC property of one chosen Revit element onto matching elements, and optionally onto
 * their reinforcement, as a Revit external command with a WinForms options dialog. Execute takes
 * the source element and fills a checkable tree with its non-empty instance and type parameters,
 * grouped by parameter group. It shows the dialog, gathers candidates by category, family, type,
 * part source or stacked-wall layout, and keeps those that pass the checked parameters.
 * button1_Click and ObxodDereva turn the checked tree nodes, plus any range typed into
 * textBox3/textBox4, into ListCheckTree, which filters the candidates before DuplicateABC,
 * LikeSetSOLMEREN or DuplicateForStackedWall write the property inside transactions. Dialog state
 * lives in instance fields shared by Execute and the event handlers, and the eight option
 * checkboxes are restored from and saved to StorageForCopyCheckBox as a string of ones and zeros.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.Exceptions;
using System.Linq;
using Autodesk.Revit.DB.Architecture;
using System.Runtime.InteropServices;
using Application = Autodesk.Revit.ApplicationServices.Application;
using TaskDialog = Autodesk.Revit.UI.TaskDialog;

using System.ComponentModel;
using System.Collections;
using System.Security.Cryptography;
using System.Diagnostics;
using Autodesk.Revit.UI.Events;
using Autodesk.Revit.DB.ExtensibleStorage;
using System.Drawing.Drawing2D;


#region Namespaces
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;

using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System;
using System.Linq;
using System.Xml.Linq;
using System.Windows.Forms;
using SOLMEREN;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB.Architecture;
using System.Text;
using Color = System.Drawing.Color;
using System.Diagnostics;
using Autodesk.Revit.DB.ExtensibleStorage;
using System.Security.Cryptography;
using Autodesk.Revit.Exceptions;
using SOLMEREN;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.DB.ExtensibleStorage;
using System.Drawing;
using Autodesk.Revit.DB.Structure;
using SOLMEREN;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.Exceptions;
using System.Diagnostics;
using Autodesk.Revit.DB.Structure;


using System.Runtime.InteropServices;

using System.Runtime.InteropServices;
using System.Diagnostics;
using System.Windows;
#endregion

namespace SOLMEREN
{
    /// <summary>
    /// Manual mode means Revit opens no transaction around Execute. The command opens its own: one
    /// for reinforcement copying, one for saving options and one for the final zeroing pass, each
    /// committed separately.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]



    [LocalizabilityAttribute(LocalizationCategory.None, Readability = Readability.Unreadable)]
    public class CopyProperty : IExternalCommand
    {
        /// <summary>
        /// The leaf of the Зависимости or Размеры group whose range is being edited.
        /// Tree_AfterSelect and tree_AfterCheck set it, and both TextBox handlers rewrite its
        /// label, so a range box must not change while it is null.
        /// </summary>
        private TreeNode nodeSelected;
        /// <summary>
        /// The source element, set once in Execute before the dialog opens; ObxodDereva reads it to
        /// apply the room-name rule while the tree is walked.
        /// </summary>
        private Element elem;
        /// <summary>
        /// Static event raised near the end of Execute, only when NavigatorForm.formCreate is true,
        /// with the ids that were changed and the source element's ABC text.
        /// </summary>
        public static event MethodContainer onCount;
        /// <summary>
        /// Raised right after onCount with the same id list; being static, both events reach
        /// handlers that outlive this command instance.
        /// </summary>
        public static event MethodContainerCost onCountCost;
        /// <summary>
        /// Returns Succeeded when the user cancels, declines the confirmation or finishes copying.
        /// It returns Failed when the source has no usable ABC, no candidates qualify, part data is
        /// incomplete or any exception escapes.
        /// </summary>
        public Result Execute(ExternalCommandData commandData,
          ref string message, ElementSet elements)
        {
            // Every exception inside, including Esc during PickObject, ends in one of the two
            // catches at the bottom and yields Result.Failed without setting message.
            try
            {
                UIApplication uiApp = commandData.Application;
                UIDocument uiDoc = commandData.Application.ActiveUIDocument;
                Application app = commandData.Application.Application;
                Document doc = uiDoc.Document;
                Selection sel = uiApp.ActiveUIDocument.Selection;
                Reference pickedObj = null;

                // Identifies the shared parameter whose definition is switched to vary between
                // groups while grouped reinforcement is written.
                Guid paramGuid = Guid.Parse("be5a7083-1510-40b2-a346-8e3ddb9dc1dc");
                Autodesk.Revit.DB.View activeView = doc.ActiveView;
                ElementId activeViewId = activeView.Id;

                // These collectors stay null unless the source's reinforcement carries ABC; only
                // then are they filled with every instance of the three reinforcement classes in
                // the document.
                FilteredElementCollector rebars = null;
                FilteredElementCollector rebarSystems = null;
                FilteredElementCollector fabricSheets = null;
                List<ElementId> idList = new List<ElementId>();
                List<Element> list = new List<Element>();

                List<ElementId> rebarOut = new List<ElementId>();
                List<ElementId> rebarFind = new List<ElementId>();


                // Groups returned by RebarParts for the source. Each group's firstId is tested for
                // ABC, its first listId supplies the type and shape to match, and all of its
                // listId values join the final selection.
                List<RebarJSON> rebarLists = new List<RebarJSON>();
                List<ElementId> fabricSheetList = new List<ElementId>();

                // Wrappers around every reinforcement element, handed to
                // Class1.GetAllRebarAndRebarSystemForCopy to find which reinforcement belongs to a
                // given host id.
                List<RebarHost> rebarHost = new List<RebarHost>();
                List<RebarSystemHost> rebarSystemHost = new List<RebarSystemHost>();
                List<FabricSheetHost> fabricSheetHost = new List<FabricSheetHost>();

                // Ids written during the reinforcement pass. When it is non-empty, the final
                // message mentions reinforcement, and the ids are selected and zeroed with the
                // rest.
                List<ElementId> rebarAndSystem = new List<ElementId>();
                List<Element> rebarAndSystem2 = new List<Element>();

                List<string> allConstractionActual = new List<string>();
                List<string> allWorkActual = new List<string>();
                // Persists the eight option states for this document between runs; Read happens
                // here and Write only after a confirmed copy.
                StorageForCopyCheckBox storage = new StorageForCopyCheckBox(doc);

                Label acp = new Label();
                Label label1 = new Label();
                TreeNode treeNode1 = new TreeNode();
                TreeNode treeNode2 = new TreeNode();
                TreeNode treeNode3 = new TreeNode();
                TreeNode treeNode4 = new TreeNode();
                TreeNode treeNode5 = new TreeNode();




                Stopwatch stopwatch = new Stopwatch();
                stopwatch.Start();


                // Set when any reinforcement of the source already has ABC; it lets the command
                // continue even if the source itself lacks the property.
                bool ABC_Is_Value = false;
                bool Flag_Wall = false;
                int flag_pro = 1;

                int flag_ishod_otchet = (-1);






                // The index order here is the character order of the stored option string, so
                // checkBox1 is position 0 and checkBox8 position 7; slot 8 of the array is never
                // filled.
                listCheckBox[0] = checkBox1;
                listCheckBox[1] = checkBox2;
                listCheckBox[2] = checkBox3;
                listCheckBox[3] = checkBox4;
                listCheckBox[4] = checkBox5;
                listCheckBox[5] = checkBox6;
                listCheckBox[6] = checkBox7;
                listCheckBox[7] = checkBox8;
                var str = storage.Read();
                if (!string.IsNullOrEmpty(str))
                {

                    // Position i set to '1' checks listCheckBox[i] and any other character leaves
                    // it as is. For example, "10000001" restores checkBox1 and checkBox8. A
                    // non-empty string shorter than eight characters throws here and the command
                    // returns Failed.
                    for (int i = 0; i < 8; i++)
                    {
                        if (str[i] == '1') listCheckBox[i].CheckState = CheckState.Checked;
                    }
                }


                // Only a selection of exactly one element is used as is. Zero or several selected
                // elements lead to a message and an interactive pick, whose cancellation throws
                // OperationCanceledException.
                ICollection<ElementId> ids = uiApp.ActiveUIDocument.Selection.GetElementIds();
                if (ids.Count == 1)
                {
                    ElementId elemId = ids.First();
                    elem = doc.GetElement(elemId);
                }
                else if ((ids.Count == 0))
                {
                    TaskDialog.Show("ABC", "Для дублирования сметного свойства необходимо выделить один элемент");
                    pickedObj = sel.PickObject(ObjectType.Element, "Выберите элемент.");
                    elem = doc.GetElement(pickedObj);
                }
                else if ((ids.Count > 1))
                {
                    TaskDialog.Show("ABC", "Для дублирования сметного свойства необходимо выделить один элемент");
                    pickedObj = sel.PickObject(ObjectType.Element, "Выберите элемент.");
                    elem = doc.GetElement(pickedObj);
                }

                // GetCatID selects the category-specific branches later on: doors, parts, stacked
                // walls, categories that can host fabric, and mechanical equipment sets.
                BuiltInCategory GetCatID = SetABCMain.GetBuiltInCategory(elem.Category);
                ElementId GetTypeID = elem.GetTypeId();

                ParameterSet param = new ParameterSet();
                ParameterSet paramType = new ParameterSet();
                ParameterSet paramSystem = new ParameterSet();

                paramSystem = elem.Parameters;

                ElementId idType = elem.GetTypeId();


                // The type id is compared through its string form; "-1" is the invalid id, so an
                // element without a type offers only its instance parameters.
                if (idType.ToString() != "-1")
                {
                    Element elemType = doc.GetElement(idType);
                    paramType = elemType.Parameters;
                }

                // A parameter is offered only when Class1.GetValParam gives a non-empty value
                // other than "0"; a parameter reading "0" never appears in the tree and can never
                // be required.
                foreach (Parameter par1 in paramSystem)
                {

                    var s = Class1.GetValParam(par1);

                    if (string.IsNullOrEmpty(s) || s == "0") { continue; }
                    else param.Insert(par1);

                }

                // Type parameters pass the same value filter and are added after the instance
                // ones, and only if the set does not already contain them.
                foreach (Parameter par2 in paramType)
                {

                    string s = Class1.GetValParam(par2);
                    if (string.IsNullOrEmpty(s) || s == "0") { continue; }
                    else if (!param.Contains(par2)) param.Insert(par2);

                }
                List<FullParameterElement> LFPE = new List<FullParameterElement>();

                // ArrayParameterList keeps the insertion order; IndexArray below is a position in
                // this list, not in the sorted LFPE.
                foreach (Parameter p in param)
                {
                    try
                    {
                        ArrayParameterList.Add(p);
                    }
                    catch (Exception ex)
                    {
                        continue;

                    }
                }
                int ii = 0;
                tree.CheckBoxes = true;
                // Each FullParameterElement couples a parameter with its group type id and the
                // group's display label, which is the sort and grouping key.
                foreach (Parameter p in ArrayParameterList)
                {
                    FullParameterElement t = new FullParameterElement();
                    t.p = p;
                    t.IndexArray = ArrayParameterList.IndexOf(p);
                    t.GroupParameter = p.Definition.GetGroupTypeId();
                    t.GroupParameterS = LabelUtils.GetLabelForGroup(t.GroupParameter);
                    LFPE.Insert(ii, t);
                    ii++;
                }
                // List.Sort is not stable, so the order within a group is not guaranteed. Each
                // leaf's image index is its position in LFPE after this sort, and ListCheckTree
                // entries refer to those positions, so LFPE must not be reordered once the tree is
                // built.
                LFPE.Sort((FullParameterElement us1, FullParameterElement us2) =>
                       us1.GroupParameterS.CompareTo(us2.GroupParameterS));

                // An element with no offered parameters makes LFPE[0] throw, which ends the
                // command as Failed. The first leaf shows only the parameter name, has image index
                // 0 and carries no Tag.
                treeNode3 = tree.Nodes.Add(LFPE[0].GroupParameterS);
                tree.HideSelection = false;
                treeNode3.Nodes.Add("0", LFPE[0].p.Definition.Name, 0);
                // Because LFPE is sorted by group label, comparing with the previous entry is
                // enough to start one root per group. For example, labels A,A,B give root A with
                // leaves 0 and 1, then root B with leaf 2. Each leaf is labelled name=value.
                for (int f = 1; f < LFPE.Count; f++)
                {
                    string v = Class1.GetValParam(LFPE[f].p);
                    string s = LFPE[f].p.Definition.Name + "=" + v;
                    string gr = LFPE[f].GroupParameterS;
                    if (gr == LFPE[f - 1].GroupParameterS)
                    {
                        // Only these two groups get a Tag. A value of 1 marks a numeric leaf that
                        // may take a range, and both tree handlers open the range boxes only for
                        // Tag 1.
                        if (gr == "Зависимости" || gr == "Размеры")
                        {
                            Parameter par = LFPE[f].p;
                            // Here the yes/no texts returned by AsValueString exclude a numeric
                            // parameter from ranges. The branch that opens a new group tests the
                            // storage type alone.
                            if ((par.StorageType == StorageType.Double || par.StorageType == StorageType.Integer) && (par.AsValueString() != "Да" && par.AsValueString() != "Нет"))
                            {
                                // The key and the image index are both f, the LFPE position that
                                // ObxodDereva later stores in ListCheckTree.
                                treeNode5 = treeNode3.Nodes.Add(f.ToString(), s, f);
                                treeNode5.Tag = 1;
                            }
                            else
                            {
                                treeNode5 = treeNode3.Nodes.Add(f.ToString(), s, f);
                                treeNode5.Tag = 0;
                            }
                        }
                        else
                        {
                            treeNode5 = treeNode3.Nodes.Add(f.ToString(), s, f);
                        }
                    }
                    else
                    {
                        treeNode3 = tree.Nodes.Add(LFPE[f].GroupParameterS);
                        flag_pro++;
                        if (gr == "Зависимости" || gr == "Размеры")
                        {
                            if (LFPE[f].p.StorageType == StorageType.Double || LFPE[f].p.StorageType == StorageType.Integer)
                            {
                                treeNode5 = treeNode3.Nodes.Add(f.ToString(), s, f);
                                treeNode5.Tag = 1;
                            }
                            else
                            {
                                treeNode5 = treeNode3.Nodes.Add(f.ToString(), s, f);
                                treeNode5.Tag = 0;
                            }
                        }
                        else
                        {
                            treeNode5 = treeNode3.Nodes.Add(f.ToString(), s, f);
                        }
                    }
                }


                int countOpenings = 0;
                // For walls, an extra root carries a single "Количество проемов" leaf. When it is
                // checked, a target is kept only if PropSOLMEREN.CountOpenings gives the same
                // count as for the source.
                if (elem.GetType() == typeof(Wall) | elem.GetType() == typeof(FaceWall))
                {
                    treeNode1.Text = "Проемы";
                    treeNode2.Text = "Количество проемов";
                    tree.Nodes.Add(treeNode1);
                    flag_ishod_otchet = treeNode1.Nodes.Add(treeNode2);

                    countOpenings = PropSOLMEREN.CountOpenings(elem);
                }
                // The handlers are attached after the tree is filled, so building it raises no
                // AfterCheck or AfterSelect work.
                tree.AfterCheck += new TreeViewEventHandler(tree_AfterCheck);
                TextBox tB = new TextBox();
                tree.AfterSelect += new TreeViewEventHandler(Tree_AfterSelect);

                #region Оформление окна выбора сметных свойств элемента
                // The layout stacks three panels in a 450-pixel-wide form: options at y 0–350, the
                // parameter tree at 350–650, and the buttons plus range group from y 640.
                panel1.Location = new System.Drawing.Point(0, 0);
                panel1.Size = new System.Drawing.Size(450, 350);
                panel1.Name = "panel1";
                panel1.TabIndex = 2;
                panel1.Anchor = (AnchorStyles)(AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right);


                panel1.ResumeLayout(false);
                panel1.PerformLayout();



                panel2.Anchor = (AnchorStyles)(AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
                panel2.Location = new System.Drawing.Point(0, 350);
                panel2.Name = "panel2";
                panel2.Size = new System.Drawing.Size(450, 300);
                panel2.TabIndex = 5;
                panel2.ResumeLayout(false);
                panel2.PerformLayout();

                panel2.Controls.Add(tree);



                panel3.Anchor = (AnchorStyles)(AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Bottom);

                panel3.Location = new System.Drawing.Point(0, 640);
                panel3.Name = "panel3";
                panel3.Size = new System.Drawing.Size(450, 79);
                panel3.TabIndex = 5;

                panel1.SuspendLayout();
                panel2.SuspendLayout();
            


                //where to start
                int tY = 120;
                // When checked at OK, button1_Click sets Flag_Hide, and every collection below
                // then scans the whole document instead of only the active view.
                checkBox1.Text = "Включая скрытые элементы";
                checkBox1.AutoSize = false;
                checkBox1.Height = 30;
                checkBox1.Width = 320;
                checkBox1.Location = new System.Drawing.Point(10, tY);
                checkBox1.Visible = true;
                //increment next height
                tY +=   checkBox1.Height + 5;

                

                // tY advances by height plus 5, so checkBox1, checkBox2 and checkBox3 start at y
                // 120, 155 and 190.
                checkBox2.AutoSize = false;
                checkBox2.Text = "Дублировать по всей категории";
                checkBox2.Height = 30;
                checkBox2.Width = 320;
                checkBox2.Location = new System.Drawing.Point(checkBox1.Location.X, tY);
                checkBox2.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
                tY +=   checkBox2.Height + 5;
                

                checkBox3.AutoSize = false;
                checkBox3.Height = 30;
                checkBox3.Width = 320;
                checkBox3.Text = "Дублировать по всему семейству";
                checkBox3.Location = new System.Drawing.Point(checkBox1.Location.X, tY);
                checkBox3.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
                tY +=   checkBox3.Height + 5;




                checkBox8.AutoSize = false;
                checkBox8.Text = "С отнесением к сметной структуре";
                checkBox8.Height = 40;
                checkBox8.Width = 320;
                // The slot formula uses checkBox1.Height, which is still 30 at this point: 120 +
                // 6*(30+3) + 3 = 321. ColorCheckBox changes heights later, but this location is
                // already fixed.
                checkBox8.Location = new System.Drawing.Point(checkBox1.Location.X, checkBox1.Location.Y + 6 * (checkBox1.Height + 3) + 3);
                checkBox8.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;

                

                // textBox3 holds the lower bound and textBox4 the upper. Both stay hidden until a
                // Tag-1 leaf is selected or checked, and their TextChanged handlers rewrite that
                // leaf's label.
                textBox3.Location = new System.Drawing.Point(10, 30);
                textBox3.BorderStyle = BorderStyle.FixedSingle;
                textBox3.Name = "textBox1";
                textBox3.Size = new System.Drawing.Size(50, 20);
                textBox3.TabIndex = 4;
                textBox3.Multiline = true;
                textBox3.Visible = false;


                textBox4.Location = new System.Drawing.Point(90, 30);
                textBox4.BorderStyle = BorderStyle.FixedSingle;
                textBox4.Name = "textBox1";
                textBox4.Size = new System.Drawing.Size(50, 20);
                textBox4.TabIndex = 4;
                textBox4.Multiline = true;
                textBox4.Visible = false;


                // The group box only frames the two bound boxes and is shown and hidden together
                // with them.
                groupBox.Location = new System.Drawing.Point(25, 10);
                groupBox.Size = new System.Drawing.Size(170, 60);
                groupBox.Text = "Укажите диапазон";
                groupBox.Controls.Add(textBox3);
                groupBox.Controls.Add(textBox4);
                groupBox.Visible = false;

                panel1.Controls.Add(checkBox1);
                panel1.Controls.Add(checkBox2);
                panel1.Controls.Add(checkBox3);



                panel1.Controls.Add(checkBox4);
                panel1.Controls.Add(checkBox5);
                panel1.Controls.Add(checkBox6);
                panel1.Controls.Add(checkBox7);

                panel1.Controls.Add(checkBox8);




                // button1 records the choices and closes the form; button2 disposes it, which
                // leaves Flag_Form_Close false so Execute stops after candidate collection.
                button1.Text = "Да";
                button1.Location = new System.Drawing.Point(220, 45);
                button1.Anchor = (AnchorStyles.Bottom | AnchorStyles.Right);

                button2.Text = "Отмена";
                button2.Location = new System.Drawing.Point(320, 45);
                button2.Anchor = (AnchorStyles.Bottom | AnchorStyles.Right);


                // tB is a borderless multiline box used as a heading that names the source
                // element's family and name.
                tB.BorderStyle = BorderStyle.None;
                tB.Location = new System.Drawing.Point(10, 10);
                tB.Name = "textBox1";
                tB.Size = new System.Drawing.Size(400, 110);
                tB.TabIndex = 4;
                tB.Multiline = true;
                
                tB.Text += $"Параметры элемента{Environment.NewLine}" +
                                $"\"{Class1.Show_Name_Family_Full(elem)} " +
                                $"{elem.Name}\" обязательные для сравнения. ";

                tB.BackColor = System.Drawing.SystemColors.Control;


                panel1.Controls.Add(tB);
                acp.Text = $"Параметры элемента{Environment.NewLine}" +
                                $"\"{Class1.Show_Name_Family_Full(elem)} " +
                                $"{elem.Name}\"{Environment.NewLine} обязательные для сравнения. ";

                acp.Location = new System.Drawing.Point(10, 5);
                acp.Size = new System.Drawing.Size(360, 13);
                acp.TabIndex = 4;

                panel3.Controls.Add(button1);
                panel3.Controls.Add(button2);
                panel3.Controls.Add(groupBox);


                // ColorCheckBox runs after the sizes above and forces every option to height 24.
                // The later slot formulas therefore see checkBox1.Height as 24, so slot n sits at
                // 120 + n*27 + 3.
                ColorCheckBox(checkBox1);
                ColorCheckBox(checkBox2);
                ColorCheckBox(checkBox3);
                ColorCheckBox(checkBox4);
                ColorCheckBox(checkBox5);
                ColorCheckBox(checkBox6);
                ColorCheckBox(checkBox7);
                ColorCheckBox(checkBox8);

                // All eight options share one painter, which draws a toggle switch over the
                // button-style checkbox.
                checkBox1.Paint += new System.Windows.Forms.PaintEventHandler(this.CheckBox_Paint);
                checkBox2.Paint += new System.Windows.Forms.PaintEventHandler(this.CheckBox_Paint);
                checkBox3.Paint += new System.Windows.Forms.PaintEventHandler(this.CheckBox_Paint);
                checkBox4.Paint += new System.Windows.Forms.PaintEventHandler(this.CheckBox_Paint);
                checkBox5.Paint += new System.Windows.Forms.PaintEventHandler(this.CheckBox_Paint);
                checkBox6.Paint += new System.Windows.Forms.PaintEventHandler(this.CheckBox_Paint);
                checkBox7.Paint += new System.Windows.Forms.PaintEventHandler(this.CheckBox_Paint);
                checkBox8.Paint += new System.Windows.Forms.PaintEventHandler(this.CheckBox_Paint);
                tree.Location = new System.Drawing.Point(10, 0);

                tree.BackColor = System.Drawing.SystemColors.Control;
                tree.BorderStyle = BorderStyle.None;
                tree.Dock = DockStyle.Fill;
                tree.Size = new System.Drawing.Size(380, 300);


                tree.TabIndex = 5;


                // Width is pinned at 450 by equal minimum and maximum widths, while height may
                // grow from 729 to 1200. TopMost keeps the dialog above the Revit window.
                form1.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
                form1.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
                form1.ClientSize = new System.Drawing.Size(450, 729);
                form1.MinimumSize = new System.Drawing.Size(450, 729);
                form1.MaximumSize = new System.Drawing.Size(450, 1200);
                form1.Name = "ABC";
                form1.Text = "ABC";
                form1.Visible = false;
                form1.TopMost = true;
                form1.Controls.Add(panel2);
                form1.Controls.Add(panel3);
                form1.Controls.Add(panel1);

                panel3.ResumeLayout(false);

                form1.ResumeLayout(false);
                form1.PerformLayout();
                #endregion

                // The four optional checkboxes start hidden. Each is shown, and its flag raised,
                // only by the element tests below, so a restored check on a hidden box is ignored
                // wherever the code pairs the box with its flag.
                bool Flag_Rebar = false;
                checkBox4.Visible = false;


                bool Flag_FabricSheet = false;
                checkBox5.Visible = false;

                checkBox6.Visible = false;
                bool Flag_Host = false;


                bool Flag_Paint = false;
                checkBox7.Visible = false;

                // Flag_Multy allows the category-wide scope (checkBox2) and Flag_Type the
                // family-wide scope (checkBox3). Both start true and are cleared for rooms,
                // multi-layer elements and stacked walls.
                bool Flag_Multy = true;//множественные элементы

                checkBox2.Visible = true;

                bool Flag_Type = true;
                checkBox3.Visible = true;
                button1.Click += new EventHandler(button1_Click);
                button2.Click += new EventHandler(Button2_Click);

                #region выбор вариантов свойств;НАЗНАЧЕНИЕ
                // Rooms have no family, so the family-wide option is removed.
                if (elem.GetType() == typeof(Autodesk.Revit.DB.Architecture.Room))
                {
                    checkBox3.Visible = false;
                    Flag_Type = false;
                }
                if (elem.GetType() == typeof(Rebar) || elem.GetType() == typeof(RebarInSystem) || elem.GetType() == typeof(FabricSheet))
                {
                    checkBox5.Text = "Дублировать по категории элемента-родителя";
                    checkBox5.Height = 25;
                    checkBox5.Width = 320;
                    // With checkBox1.Height at 24, slot 4 lands at 120 + 4*27 + 3 = 231.
                    checkBox5.Location = new System.Drawing.Point(checkBox1.Location.X, checkBox1.Location.Y + 4 * (checkBox1.Height + 3) + 3);
                    checkBox5.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
                    Flag_FabricSheet = true;
                    checkBox5.Visible = true;

                    tree.Enabled = true;
                    tree.CheckBoxes = true;
                }


                List<ElementId> list3 = new List<ElementId>();
                // A non-zero result from Paint.IsPainted offers checkBox7, which is later passed
                // on so the copy can include painted faces.
                int level1 = Paint.IsPainted(elem, out list3);


                if (level1 != 0)

                {
                    checkBox7.Text = "Дублировать свойство АВС для краски";
                    checkBox7.Height = 25;
                    checkBox7.Width = 320;
                    checkBox7.Location = new System.Drawing.Point(checkBox1.Location.X, checkBox1.Location.Y + 5 * (checkBox1.Height + 3) + 3);
                    checkBox7.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
                    Flag_Paint = true;
                    checkBox7.Visible = true;
                }

                // Doors get the host-family option at slot 5 (y 258), the same slot used by the
                // paint option.
                if (GetCatID == BuiltInCategory.OST_Doors)
                {
                    checkBox6.Text = "Дублировать по семейству элемента-родителя";
                    checkBox6.Height = 25;
                    checkBox6.Width = 320;
                    checkBox6.Location = new System.Drawing.Point(checkBox1.Location.X, checkBox1.Location.Y + 5 * (checkBox1.Height + 3) + 3);
                    checkBox6.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
                    Flag_Host = true;
                    checkBox6.Visible = true;
                }
                else if (CategoriesABC.IsCategoryContainFabric(GetCatID))
                {
                    // The source counts as carrying ABC through its reinforcement if the first
                    // element of any rebar group has ABC. Fabric sheets are checked only when no
                    // rebar group matched, and both loops stop at the first hit.
                    RebarParts rebarParts2 = new RebarParts(elem);
                    List<ElementId> n4 = new List<ElementId>();
                    rebarLists = rebarParts2.GetListRebar(out n4);
                    foreach (RebarJSON rr in rebarLists)
                    {
                        ElementId r = rr.firstId;
                        if (Class1.ExistABC(doc.GetElement(r)))
                        {
                            ABC_Is_Value = true;
                            break;
                        }
                    }
                    fabricSheetList = rebarParts2.GetAllFabricScheet();
                    if (!ABC_Is_Value)
                    {
                        foreach (ElementId fabricSheetId in fabricSheetList)
                        {
                            var fab = doc.GetElement(fabricSheetId);

                            if (Class1.ExistABC(fab))
                            {
                                ABC_Is_Value = true;
                                break;
                            }
                        }
                    }
                    // The rebar option sits at slot 3: 120 + 3*27 + 3 = 204.
                    if (ABC_Is_Value)
                    {
                        checkBox4.Text = $"Дублировать на арматуру";
                        checkBox4.Height = 25;
                        checkBox4.Width = 320;
                        checkBox4.Location = new System.Drawing.Point(checkBox1.Location.X, checkBox1.Location.Y + 3 * (checkBox1.Height + 3) + 3);
                        checkBox4.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
                        checkBox4.Visible = true;
                        Flag_Rebar = true;

                        // These collectors ignore Flag_Hide and the active view and take every
                        // reinforcement instance in the document, because any candidate host may
                        // own some of it.
                        ElementClassFilter ecf3 = new ElementClassFilter(typeof(Rebar));

                        ElementClassFilter ecf2 = new ElementClassFilter(typeof(RebarInSystem));
                        ElementClassFilter ecf = new ElementClassFilter(typeof(FabricSheet));
                        FilteredElementCollector collector1 = new FilteredElementCollector(doc);
                        FilteredElementCollector collector2 = new FilteredElementCollector(doc);
                        FilteredElementCollector collector3 = new FilteredElementCollector(doc);

                        rebars = collector1.WherePasses(ecf3).
                        WhereElementIsNotElementType();
                        rebarSystems = collector2.WherePasses(ecf2).
                        WhereElementIsNotElementType();
                        fabricSheets = collector3.WherePasses(ecf).
                        WhereElementIsNotElementType();

                        foreach (var v in rebars)
                        {
                            rebarHost.Add(new RebarHost(v));
                        }
                        foreach (var v in rebarSystems)
                        {
                            rebarSystemHost.Add(new RebarSystemHost(v));
                        }
                        foreach (var v in fabricSheets)
                        {
                            fabricSheetHost.Add(new FabricSheetHost(v));
                        }

                    }
                }
                #endregion
                //Назначить свойство только,если элемент имеет параметр
                if (!Class1.ExistABC(elem) && !ABC_Is_Value)
                {
                    // With ABC neither on the source nor on its reinforcement there is nothing to
                    // copy, so the command fails before the dialog is ever shown.
                    TaskDialog taskDialog1 = new TaskDialog("АВС");
                    taskDialog1.TitleAutoPrefix = false;
                    taskDialog1.Title = "АВС";
                    taskDialog1.AllowCancellation = true;
                    taskDialog1.MainContent = $"У элемента отсутствует корректно заполненный{Environment.NewLine}параметр АВС";


                    taskDialog1.Show();

                    return Result.Failed;
                }
                //Назначить арматурам
                if (!Class1.ExistABC(elem) & ABC_Is_Value)
                {

                    // The source lacks ABC but some reinforcement has it. Answering Yes continues
                    // toward the reinforcement-only path, and later checks still require checkBox4
                    // to be ticked.
                    TaskDialog taskDialog10 = new TaskDialog("АВС");
                    taskDialog10.TitleAutoPrefix = false;
                    taskDialog10.Title = "АВС";



                    taskDialog10.AllowCancellation = true;

                    taskDialog10.MainContent = "У элемента-родителя отсутствует корректно заполненный параметр АВС. Продолжить назначение по арматурам?";

                    taskDialog10.CommonButtons = TaskDialogCommonButtons.Yes | TaskDialogCommonButtons.No;




                    TaskDialogResult tResult10 = taskDialog10.Show();

                    // Only No returns here; closing the dialog any other way, such as cancelling,
                    // also continues.
                    if (tResult10 == TaskDialogResult.No) { return Result.Failed; }
                    else taskDialog10.Dispose();
                }

                // Multi-layer elements and stacked walls lose both scope options, so only the
                // same-type or same-layout search below applies.
                if (Class1.MayBeMulty(elem) || GetCatID == BuiltInCategory.OST_StackedWalls)
                {
                    Flag_Multy = false;
                    checkBox2.Visible = false;
                    checkBox3.Visible = false;
                    Flag_Type = false;
                }

                // These mutual-exclusion handlers are attached after the saved options were
                // restored, so both scope boxes can start checked. The family scope then wins
                // because it is tested first.
                checkBox2.CheckedChanged += new EventHandler(CheckBox2_CheckedChanged);
                checkBox3.CheckedChanged += new EventHandler(CheckBox3_CheckedChanged);


                // ShowDialog blocks until button1 closes the form or button2 disposes it. Every
                // later step reads what the handlers stored in Flag_Hide, Flag_Form_Close and
                // ListCheckTree.
                form1.ShowDialog();
                // prog is the next progress value at which the status text updates, and progress
                // counts the elements seen; both are reset before each later loop that reports
                // progress.
                double prog = 0;

                double progress = 0;

                // Status messages go to the Revit main window via its process handle, so progress
                // stays visible while the loops run on the UI thread.
                nint mWindow = Process.GetCurrentProcess().MainWindowHandle;
                PropSOLMEREN.SetStatusText(mWindow, $"Выбор элементов для дублирования. Дождитесь окончания процесса.");
                IEnumerable<Element> elemCol = null;
                FilteredElementCollector collector10 = null;






                List<Element> allEl = new List<Element>();






                // For parts, candidates are all parts in scope that come from the same source
                // element and have the same single material as the selected part.
                if (GetCatID == BuiltInCategory.OST_Parts)
                {
                    // AllElemCount here is the size of the whole part collection and becomes the
                    // "of N" figure in the messages.
                    var collectorAll = Flag_Hide ? new FilteredElementCollector(doc).OfCategory(GetCatID).ToElements() :
                    new FilteredElementCollector(doc, activeViewId).OfCategory(GetCatID).ToElements();
                    AllElemCount = collectorAll.Count();
                    ElementId sourse = null;
                    // The invalid id serves as "no single material", so a candidate without
                    // exactly one material never equals the source's material.
                    ElementId materialEl1 = new ElementId(Const.idInvalid);
                    sourse = Class1.GetPartSource(elem);
                    Part partSourse = elem as Part;
                    var catsource = partSourse.GetSourceElementOriginalCategoryIds();
                    // A part whose source cannot be determined ends the command as Failed before
                    // any change.
                    if (sourse == null)
                    {
                        TaskDialog.Show("ABC", "Не определена категория родительского элемента");

                        return Result.Failed;
                    }
                    var materialSource = elem.GetMaterialIds(false);
                    // The source part must have exactly one material; zero or several end the
                    // command as Failed.
                    if (materialSource.Count != 1)
                    {
                        TaskDialog.Show("ABC", "Не определен материал элемента");
                        return Result.Failed;
                    }
                    else
                    {
                        materialEl1 = materialSource.First();
                    }
                    // The collection is not filtered by id, so the selected part itself passes
                    // both tests and is among the targets whenever it is in scope.
                    foreach (var el in collectorAll)
                    {

                        if (Class1.GetPartSource(el) != null)
                        {
                            if (Class1.GetPartSource(el) == sourse)
                            {
                                ElementId materialEl2 = new ElementId(Const.idInvalid);

                                if (el.GetMaterialIds(false).Count == 1)
                                {
                                    materialEl2 = el.GetMaterialIds(false).First();

                                }
                                if (materialEl2 == materialEl1)
                                {
                                    allEl.Add(el);
                                }
                            }
                        }
                    }


                }

                else if (GetCatID == BuiltInCategory.OST_StackedWalls)
                {
                    // For stacked walls, a candidate must share the source's type and also have
                    // the same sequence of member wall types.
                    Wall wallSourse = elem as Wall;
                    IList<ElementId> idMembers = wallSourse.GetStackedWallMemberIds();
                    int levelWall = idMembers.Count();
                    List<ElementId> list4 = new List<ElementId>();

                    IList<Element> idsElem2 = new List<Element>();
                    // Both scope variants keep only elements whose type id equals the source
                    // wall's.
                    idsElem2 = Flag_Hide ? new FilteredElementCollector(doc).OfCategory(GetCatID).
                        Where(e => e.GetTypeId() == wallSourse.GetTypeId()).ToList() :
                        new FilteredElementCollector(doc, activeViewId).OfCategory(GetCatID).
                        Where(e => e.GetTypeId() == wallSourse.GetTypeId()).ToList();


                    List<Element> ElementsCollector_one = new List<Element>(idsElem2);
                    AllElemCount = ElementsCollector_one.Count();

                    // list4 records the source's member type ids in the order
                    // GetStackedWallMemberIds returns them.
                    foreach (ElementId idSubWall in idMembers)
                    { Element StackedWall = doc.GetElement(idSubWall);

                        list4.Add(doc.GetElement(StackedWall.GetTypeId()).Id);
                    }
                    List<ElementId> list5 = new List<ElementId>();
                    // The source itself is skipped, and elements that are not Wall objects are
                    // ignored.
                    foreach (Element elem2 in ElementsCollector_one)
                    {
                        if (elem2.Id == elem.Id) { continue; }

                        Wall w = elem2 as Wall;
                        if (w == null) continue;
                        else
                        {
                            foreach (ElementId idSubWall in w.GetStackedWallMemberIds())
                            {
                                Element StackedWall = doc.GetElement(idSubWall);
                                list5.Add(doc.GetElement(StackedWall.GetTypeId()).Id);
                            }

                            // SequenceEqual is order-sensitive: members typed [A,B] match only
                            // [A,B], not [B,A] or [A,B,B]. list5 is cleared after each wall so
                            // comparisons do not accumulate.
                            if (list5.SequenceEqual(list4))
                            {
                                allEl.Add(elem2);


                            }
                            list5.Clear();

                        }

                    }
                }
                else
                {
                    // The general case takes every instance of the source's category in scope,
                    // except the source; AllElemCount adds 1 so the source is counted in the "of
                    // N" figure.
                    ElementCategoryFilter ecf = new ElementCategoryFilter(elem.Category.Id); //моя категория

                    if (Flag_Hide == true) { elemCol = new FilteredElementCollector(doc).WherePasses(ecf).WhereElementIsNotElementType().Where(e => e.Id != elem.Id); }
                    else


                    { elemCol = new FilteredElementCollector(doc, activeViewId).WherePasses(ecf).WhereElementIsNotElementType().Where(e => e.Id != elem.Id); }
                    AllElemCount = elemCol.Count() + 1;
                    // The door branch finds the type of the wall hosting the source door.
                    // hostTypeId stays invalid when the source is not a FamilyInstance or has no
                    // host.
                    if (GetCatID == BuiltInCategory.OST_Doors)
                    {
                        ElementId hostTypeId = new ElementId(Const.idInvalid);
                        if (elem is FamilyInstance)
                        {
                            Element hostSWall = (elem as FamilyInstance).Host;
                            if (hostSWall != null)
                            {
                                ElementId hostId = hostSWall.Id;
                                hostTypeId = doc.GetElement(hostId).GetTypeId();
                            }

                        }


                        // With the host-family option chosen and a valid host type, only doors
                        // whose host has that same type remain candidates.
                        if (Flag_Host == true && checkBox6.CheckState == CheckState.Checked)
                        {
                            if (hostTypeId.Value != Const.idInvalid)
                            elemCol = elemCol.Cast<Element>().Where(ee => (ee as FamilyInstance).Host.GetTypeId() == hostTypeId);
                        }
                    }

                    // Family scope compares the full family names from
                    // Class1.Show_Name_Family_Full, so doors already narrowed by host type are
                    // narrowed further here.
                    if (Flag_Type == true && checkBox3.Checked)
                    {
                        string FN = Class1.Show_Name_Family_Full(elem);
                        foreach (Element w in elemCol)
                        {
                            if (Object.Equals(Class1.Show_Name_Family_Full(w), FN))
                            {
                                allEl.Add(w);
                            }
                        }
                        AllElemCount = allEl.Count() + 1;


                    }
                    else if (Flag_Multy == true && checkBox2.Checked)
                    { allEl = elemCol.ToList(); }
                    else if (Flag_Multy == false || (Flag_Multy == true && Flag_Type == true && !checkBox2.Checked && !checkBox3.Checked))
                    {
                        // Reached when scope options are disallowed or neither is checked, and
                        // keeps candidates of exactly the source's type. For a room, Flag_Type is
                        // false, so with checkBox2 unchecked none of the three branches runs and
                        // allEl stays empty.
                        if (Class1.MayBeMulty(elem))
                        {
                            if (!Flag_Wall)
                            {
                                ElementCategoryFilter ecf2 = new ElementCategoryFilter(BuiltInCategory.OST_Parts);
                                collector10 = new FilteredElementCollector(doc);



                                collector10 = collector10.WherePasses(ecf2).
                                WhereElementIsNotElementType();

                                Flag_Wall = true;
                            }
                            StringBuilder stB = new StringBuilder();
                            foreach (Element elem1 in elemCol)
                            {
                                try
                                {
                                    // An element whose type lookup throws is skipped, and the
                                    // continue also skips the progress counter for that element.
                                    if (elem1.GetTypeId() != null)
                                    {
                                        if (elem1.GetTypeId() == GetTypeID)
                                        {
                                            allEl.Add(elem1);
                                        }
                                    }

                                }
                                catch (Exception ex)
                                {
                                    continue;
                                }
                                // AllElemCount / 10 is integer division before conversion. For 57
                                // elements x is 5, so the status text updates at elements 0, 5, 10
                                // and so on and shows 0%, 9%, 18%. Below 10 elements x is 0 and
                                // only the first update happens.
                                double x = AllElemCount / 10;
                                if (progress == prog)
                                {
                                    System.Windows.Forms.Application.DoEvents();

                                    PropSOLMEREN.SetStatusText(mWindow, $"Подготовлено к дублированию {Math.Round(prog / AllElemCount * 100).ToString()} % стен.");
                                    prog += Math.Round(x);


                                }
                                progress++;

                            }

                        }
                        else

                        {
                            // Same type match as the branch above, without the parts collector
                            // setup.
                            foreach (Element elem1 in elemCol)
                            {
                                try
                                {
                                    if (elem1.GetTypeId() != null)
                                    {
                                        if (elem1.GetTypeId() == GetTypeID)
                                        {
                                            allEl.Add(elem1);
                                        }
                                    }

                                }
                                catch (Exception ex)
                                {
                                    continue;
                                }
                                double x = AllElemCount / 10;
                                if (progress == prog)
                                {
                                    System.Windows.Forms.Application.DoEvents();

                                    PropSOLMEREN.SetStatusText(mWindow, $"Подготовлено к дублированию {Math.Round(prog / AllElemCount * 100).ToString()} % стен.");
                                    prog += Math.Round(x);


                                }
                                progress++;

                            }

                        }
                        // AllElemCount becomes the number of same-type matches plus the source.
                        AllElemCount = allEl.Count() + 1;
                    }





                }

                // Cancel, or closing the window, leaves Flag_Form_Close false, so the command ends
                // here as Succeeded; no transaction has been opened yet.
                if (Flag_Form_Close != true) { return Result.Succeeded; }

                // eg collects reinforcement entries, each with its type, shape and group id, to be
                // matched against the source's rebar groups later.
                List<ElementGroup> eg = new List<ElementGroup>();
                Type fClass = elem.GetType();
                if (fClass == typeof(Rebar) || fClass == typeof(RebarInSystem) || fClass == typeof(FabricSheet))
                {

                    // For reinforcement, the candidates come from rebarListElement. If only the
                    // source remains, nothing qualifies.
                    elemCol = Class1.rebarListElement(elem, (Flag_FabricSheet && checkBox5.CheckState == CheckState.Checked), elemCol);
                    if (elemCol.Count() == 1)
                    {
                        if (elemCol.First().Id == elem.Id)
                        {
                            TaskDialog.Show("ABC", "Нет элементов, удовлетворяющих выбранным условиям.");
                            return Result.Succeeded;
                        }
                    }
                    // For reinforcement sources the earlier category, family and type collection
                    // is replaced by what rebarListElement returns.
                    allEl = elemCol.ToList();


                }
                // EC is first the candidate count, used for progress below; it is reassigned later
                // to the number of candidates that passed.
                EC = allEl.Count();

                // r_is requires both that the rebar option was offered and that the user ticked
                // it, so a restored tick on a hidden checkBox4 is ignored here.
                bool r_is = (Flag_Rebar && checkBox4.CheckState == CheckState.Checked);

                prog = 0;

                progress = 0;
                StringBuilder testElem = new StringBuilder();



                // This loop turns allEl into ElCheck, the final target list, applying the
                // opening-count and parameter filters in that order.
                foreach (Element el in allEl)
                {


                    // This applies only when the openings leaf was checked; the source's count was
                    // taken before the dialog.
                    if (treeNode2.Checked && countOpenings != PropSOLMEREN.CountOpenings(el)) { continue; }

                    // A candidate is kept when Class1.CheckExistParametersForDuplicate returns
                    // false for ListCheckTree and LFPE. The index values in ListCheckTree are LFPE
                    // positions recorded from the tree leaves.
                    if (!Class1.CheckExistParametersForDuplicate(ListCheckTree, LFPE, el))
                    {
                        ElCheck.Add(el);

                        // A kept element's reinforcement is gathered only when it will be copied
                        // (r_is) or assigned to the estimate structure (checkBox8).
                        if (r_is || checkBox8.Checked)
                        {
                            eg.AddRange(Class1.GetAllRebarAndRebarSystemForCopy(el.Id, rebarHost, rebarSystemHost, fabricSheetHost));

                        }

                    }
                    // Same integer-division stepping as above, based on EC; for example, 23
                    // candidates update the status at 0, 2, 4 and so on.
                    double x = EC / 10;
                    if (progress == prog)
                    {
                        System.Windows.Forms.Application.DoEvents();

                        PropSOLMEREN.SetStatusText(mWindow, $"Подготовлено к дублированию {Math.Round(prog / EC * 100).ToString()} % элементов");
                        prog += Math.Round(x);
                    }
                    progress++;

                }








                // The source's own reinforcement is always added to eg, whatever the options, so
                // its rebar groups can find matching targets.
                var dd = Class1.GetAllRebarAndRebarSystemForCopy(elem.Id, rebarHost, rebarSystemHost, fabricSheetHost);
                eg.AddRange(dd);
                // checkBox8 hands the source id text, the kept elements and all gathered
                // reinforcement to GetSmetXML.SetIdContainsWithArm before any ABC value is
                // written.
                if (checkBox8.Checked)
                {
                    System.Windows.Forms.Application.DoEvents();
                    PropSOLMEREN.SetStatusText(mWindow, "Отнесение элементов к сметной структуре ");
                    GetSmetXML.SetIdContainsWithArm(doc, elem.Id.ToString(), ElCheck, eg);
                }
                StringBuilder strB = new StringBuilder();
                string name = String.Empty;
                // Rooms are named by their number in later messages; other elements by Name.
                if (elem.GetType() == typeof(Room))
                {
                    name = elem.get_Parameter(BuiltInParameter.ROOM_NUMBER).AsString();
                }
                else name = elem.Name;
                TaskDialog taskDialog = new TaskDialog("Диалог");
                DuplicateABC dd2 = null;
                // dd2 carries the source's ABC to other elements. It stays null only when the
                // source is neither a mechanical equipment set nor a stacked wall and lacks ABC;
                // that null selects the reinforcement-only path below.
                if (SetABCMain.GetBuiltInCategory(elem.Category) == BuiltInCategory.OST_MechanicalEquipmentSet)
                    dd2 = new DuplicateABC(elem, BuiltInCategory.OST_MechanicalEquipmentSet);
                else if (GetCatID == BuiltInCategory.OST_StackedWalls)
                    dd2 = new DuplicateABC(elem, 1);
                else
                {
                    if (Class1.ExistABC(elem))
                        dd2 = new DuplicateABC(elem);

                }
                List<ElementId> list1 = new List<ElementId>();
                List<ElementId> list2 = new List<ElementId>();
                // From here EC is the number of targets that passed every filter.
                EC = ElCheck.Count();
                // Without the rebar option, a source lacking ABC has nothing to give. This also
                // stops a user who answered Yes to the reinforcement question but did not tick
                // checkBox4.
                if (checkBox4.CheckState != CheckState.Checked && !Class1.ExistABC(elem))
                {
                    TaskDialog taskDialog1 = new TaskDialog("АВС");
                    taskDialog1.TitleAutoPrefix = false;
                    taskDialog1.Title = "АВС";
                    taskDialog1.AllowCancellation = true;
                    taskDialog1.MainContent = $"У элемента отсутствует корректно заполненный{Environment.NewLine}параметр АВС";


                    taskDialog1.Show();

                    return Result.Failed;
                }
                taskDialog.TitleAutoPrefix = false;
                taskDialog.Title = "АВС";
                taskDialog.AllowCancellation = true;

                // The prompt reads as EC targets out of AllElemCount, where AllElemCount includes
                // the source in most branches.
                if (dd2 != null && EC != 0)//если элемент - элемент сметной структуры, и он может копироваться
                {
                    string s1 = dd2.elem.Name;
                    taskDialog.MainContent = "Установить значение АВС для  " + EC + " элементов \" " + Class1.Show_Name_Family_Full(elem) + " " + name + "\"  из " + AllElemCount + ".";
                }



                else if (eg.Count != 0)
                {
                    // The source has no copier but reinforcement entries exist, so only
                    // reinforcement would be written.
                    taskDialog.MainContent = "Установить значение АВС только для арматур?";
                }
                else
                {
                    // Neither element targets nor reinforcement entries: the command fails without
                    // changing the document.
                    System.Windows.Forms.MessageBox.Show("Элементы, подходящие для дублирования не найдены", "ABC");
                    return Result.Failed;
                }

                taskDialog.CommonButtons = TaskDialogCommonButtons.Yes | TaskDialogCommonButtons.No;
                TaskDialogResult tResult = taskDialog.Show();
                // Only Yes continues; No or closing the dialog returns Succeeded with no changes.
                if (tResult == TaskDialogResult.Yes)
                {
                    prog = 0;

                    progress = 0;
                    PropSOLMEREN.SetStatusText(mWindow, $"Будет обработано {EC.ToString()} элементов. Дождитесь окончания процесса.");
                    // All reinforcement writes share one "Дублирование" transaction, committed
                    // after both loops.
                    if (r_is)
                    {
                        Transaction transactionSetParameter = new Transaction(doc, "Дублирование");

                        transactionSetParameter.Start();
                        // Remembers the last fabric-sheet type handled so that consecutive sheets
                        // of one type are copied once.
                        ElementId itemLastElementId = new ElementId(Const.idInvalid);

                        // Each rebar group copies its first element's ABC to every eg entry of the
                        // same type and shape.
                        foreach (var v in rebarLists)
                        {
                            List<ElementId> elemId3 = new List<ElementId>();

                            string paramName = v.name;
                            // An empty listId makes First throw; the catch below then skips this
                            // group.
                            ElementId id33 = v.listId.First();
                            try
                            {
                                Element selectedElementInstance2 = uiDoc.Document.GetElement(id33);
                                ElementId rebarShapeId3 = new ElementId(Const.idInvalid);
                                ElementId itemTypeId2 = selectedElementInstance2.GetTypeId();
                                // The shape comes from Rebar.GetShapeId or
                                // RebarInSystem.RebarShapeId; anything else keeps the invalid id
                                // and matches only entries whose shapeId is also invalid.
                                Rebar itemAsRebar = selectedElementInstance2 as Rebar;
                                if (itemAsRebar != null)
                                {
                                    rebarShapeId3 = itemAsRebar.GetShapeId();
                                }
                                else
                                {
                                    RebarInSystem itemAsAreaRebar = selectedElementInstance2 as RebarInSystem;
                                    if (itemAsAreaRebar != null)
                                    {
                                        rebarShapeId3 = itemAsAreaRebar.RebarShapeId;
                                    }
                                }

                                List<ElementGroup> ungroupedTargets = new List<ElementGroup>();
                                List<ElementGroup> groupedTargets = new List<ElementGroup>();

                                foreach (ElementGroup ei in eg)
                                {
                                    if (ei.typeId == itemTypeId2 && rebarShapeId3 == ei.shapeId)
                                    {
                                        // An entry whose isGrope id is valid lies inside a group
                                        // and must be written while the parameter may vary between
                                        // groups.
                                        if (ei.isGrope != new ElementId(Const.idInvalid))
                                        {
                                            groupedTargets.Add(ei);
                                        }
                                        else
                                            ungroupedTargets.Add(ei);
                                    }
                                }

                                // If the source has no parameter with paramGuid, get_Parameter
                                // returns null, the Definition access throws and this group is
                                // skipped by the catch.
                                Definition definition = elem.get_Parameter(paramGuid).Definition;
                                InternalDefinition definition1 = definition as InternalDefinition;

                                // The boolean argument selects a DuplicateABC constructor
                                // overload; DuplicateWithoutCheckArm returns the ids it wrote
                                // through its out list.
                                DuplicateABC dupRebar = new DuplicateABC(selectedElementInstance2, true);
                                dupRebar.DuplicateWithoutCheckArm(commandData, ungroupedTargets, out elemId3);
                                rebarAndSystem.AddRange(elemId3);

                                // InternalDefinition.SetAllowVaryBetweenGroups(true) lets grouped
                                // instances hold different values of this parameter. It is
                                // switched back to false right after the grouped write.
                                definition1.SetAllowVaryBetweenGroups(doc, true);

                                dupRebar.DuplicateWithoutCheckArm(commandData, groupedTargets, out elemId3);
                                definition1.SetAllowVaryBetweenGroups(doc, false);
                                rebarAndSystem.AddRange(elemId3);

                                // The group's own ids join rebarAndSystem so they are selected and
                                // zeroed with the copies.
                                rebarAndSystem.AddRange(v.listId);

                            }
                            catch (Exception ex)
                            {
                                // Any failure for one group abandons that group, including adding
                                // its ids, and the loop moves on to the next group.
                                continue;
                            }


                        }

                        // Fabric sheets are matched by type only. The check below skips a sheet
                        // only when its type equals the immediately preceding one, so types
                        // A,A,B,A are handled as A, B, A.
                        foreach (var rr in fabricSheetList)
                        {
                            var fab = doc.GetElement(rr);
                            ElementId id33 = fab.GetTypeId();
                            if (id33 == itemLastElementId)
                            {
                                continue;
                            }
                            else
                            {
                                itemLastElementId = id33;
                                List<ElementGroup> ungroupedTargets = new List<ElementGroup>();
                                List<ElementGroup> groupedTargets = new List<ElementGroup>();
                                // Targets are split into grouped and ungrouped lists exactly as in
                                // the rebar loop, but without a shape test.
                                foreach (ElementGroup ei in eg)
                                {
                                    if (ei.typeId == id33)
                                    {
                                        if (ei.isGrope != new ElementId(Const.idInvalid))
                                        {
                                            groupedTargets.Add(ei);
                                        }
                                        else ungroupedTargets.Add(ei);

                                    }
                                }
                                List<ElementId> rebarOut1 = new List<ElementId>();
                                Definition definition = elem.get_Parameter(paramGuid).Definition;
                                InternalDefinition definition1 = definition as InternalDefinition;

                                DuplicateABC rS = new DuplicateABC(fab, true);
                                rS.DuplicateWithoutCheckArm(commandData, ungroupedTargets, out rebarOut1);
                                rebarAndSystem.AddRange(rebarOut1);

                                // The same vary-between-groups switch brackets the grouped fabric
                                // write. This loop has no try block, so an exception here reaches
                                // the outer catch.
                                definition1.SetAllowVaryBetweenGroups(doc, true);
                                rS.DuplicateWithoutCheckArm(commandData, groupedTargets, out rebarOut1);
                                definition1.SetAllowVaryBetweenGroups(doc, false);

                                rebarAndSystem.AddRange(rebarOut1);
                            }

                        }

                        // Both reinforcement loops commit together; a skipped rebar group does not
                        // prevent the commit.
                        transactionSetParameter.Commit();

                    }

                    // Element copying happens only when the source has a copier. The scope choice
                    // decides between the checking path and the direct path.
                    if (dd2 != null)
                    {
                        bool bb;
                        // bb is true when the category scope, the family scope or the paint option
                        // was actually offered and chosen.
                        if ((checkBox2.CheckState == CheckState.Checked && Flag_Multy) || (checkBox3.CheckState == CheckState.Checked && Flag_Type) || (Flag_Paint && checkBox7.Checked))
                        {
                            bb = true;
                        }
                        else bb = false;


                        if (bb)
                        {
                            // dd2.val "@@@" sends the source together with the targets through
                            // LikeSetSOLMEREN and returns at once, skipping selection, option saving
                            // and cost reset.
                            if (dd2.val == "@@@")
                            {
                                ElCheck.Add(elem);
                                LikeSetSOLMEREN ww = new LikeSetSOLMEREN();

                                ww.SetForCopy(commandData, ElCheck);
                                return Result.Succeeded;
                            }
                            else strB.Append(dd2.CheckElement(commandData, ElCheck, out list2, (Flag_Paint && checkBox7.Checked)));
                        }


                        else
                        {
                            // For a stacked wall with no scope option, member ids inside the
                            // stored ABC text must be remapped per target, which
                            // DuplicateForStackedWall does.
                            if (SetABCMain.GetBuiltInCategory(elem.Category) == BuiltInCategory.OST_StackedWalls)
                            {

                                string block = string.Empty;
                             // The returned error lines go into the report; an empty string means
                             // every target was stored or skipped without exception.
                             block=  DuplicateForStackedWall(elem as Wall, commandData, ElCheck, out list2);
                                 if (!string.IsNullOrEmpty(block))
                                {
                                    strB.Append("\n" + block);


                                }
                            }
                            else
                            {
                                // Same-type targets go through DuplicateWithoutCheck; any text it
                                // returns is collected for the report.
                                strB.Append(dd2.DuplicateWithoutCheck(commandData,ElCheck, out list2, (Flag_Paint && checkBox7.Checked)));
                            }
                        }

                        // Any collected text means some targets could not be given the property.
                        // Yes saves it through Class1.SaveTextToFile, and either answer continues.
                        if (strB.Length != 0)
                        {

                            TaskDialog taskDialog2 = new TaskDialog("АВС");
                            taskDialog2.TitleAutoPrefix = false;
                            taskDialog2.Title = "АВС";
                            taskDialog2.AllowCancellation = true;
                            taskDialog2.MainContent = $"У некоторых элементов отсутствуют параметры для назначения свойства АВС.{Environment.NewLine}{Environment.NewLine}Cохранить информацию в файл?";





                            taskDialog2.CommonButtons = TaskDialogCommonButtons.Yes | TaskDialogCommonButtons.No;


                            TaskDialogResult tResult1 = taskDialog2.Show();
                            if (tResult1 == TaskDialogResult.Yes)
                            {
                                Class1.SaveTextToFile(strB.ToString());

                            }
                            if (tResult1 == TaskDialogResult.No)
                            {
                                taskDialog2.Dispose();
                            }
                        }
                        // list2 is null only if the chosen copier left it so; the command then
                        // reports nothing found and fails after the reinforcement writes have
                        // committed.
                        if (list2 == null)
                        {
                            System.Windows.Forms.MessageBox.Show("Элементы, подходящие для дублирования не найдены", "ABC");
                            return Result.Failed;
                        }

                        // The count reported is how many ids the copier returned, against
                        // AllElemCount; the second wording is used when any reinforcement was
                        // written.
                        int e = list2.Count();
                        if (rebarOut.Count() == 0 && rebarAndSystem.Count == 0) System.Windows.Forms.MessageBox.Show("Установлено значение АВС для  " + e + " элементов \" " + Class1.Show_Name_Family_Full(elem) + " " + elem.Name + "\"  из " + AllElemCount + ".");
                        else System.Windows.Forms.MessageBox.Show("Установлено значение АВС для  " + e + " элементов \" " + Class1.Show_Name_Family_Full(elem) + " " + elem.Name + "\"  из " + AllElemCount + ".Дублирование произведено с учетом армирования элементов.");
                    }
                    else
                    {
                        // Reinforcement-only path: the count is the sum of reinforcement ids; with
                        // none, no message is shown.
                        if (rebarOut.Count() != 0 || rebarAndSystem.Count != 0)
                        {
                            System.Windows.Forms.MessageBox.Show("Установлено значение АВС для  " + (rebarOut.Count + rebarAndSystem.Count) + " арматур");
                        }


                    }

                    // The final selection holds the source, every written target and all
                    // reinforcement ids, so the user sees what changed.
                    list2.Add(elem.Id);
                    list2.AddRange(rebarOut);
                    list2.AddRange(rebarAndSystem);



                    uiApp.ActiveUIDocument.Selection.SetElementIds(list2);




                    string s11 = String.Empty;

                    // The option string is built in listCheckBox order, one '1' or '0' per box,
                    // hidden boxes included; Execute reads it back at the next run.
                    for (int q = 0; q < 8; q++)
                    {
                        if (listCheckBox[q].CheckState == CheckState.Checked) { s11 += 1.ToString(); }
                        else { s11 += 0.ToString(); }

                    }

                    // Writing the stored options is wrapped in its own transaction, separate from
                    // the copy transactions.
                    using (Transaction t = new Transaction(doc, "Сохранение настроек"))
                    {
                        t.Start();
                       
                        storage.Write(s11);
                        t.Commit();
                    }

                }

                else return Result.Succeeded;
                // The parameter identified by paramGuid1 is set to 0 on each element in list2 that
                // has it. Elements without it are left alone.
                Transaction transaction1 = new Transaction(doc, "Удаление стоимости");
                transaction1.Start();
                Guid paramGuid1 = Guid.Parse("be5a7083-0811-40b2-a346-8e3ddb9aa2aa");
                foreach (ElementId id in list2)
                {
                    var vv = doc.GetElement(id);
                    var gg = vv.get_Parameter(paramGuid1);
                    if (gg != null)
                        gg.Set(0);
                }
                transaction1.Commit();

                // The events are raised only while NavigatorForm.formCreate is set, and they are
                // invoked directly, so a subscriber is expected whenever that form exists.
                if (NavigatorForm.formCreate)
                {
                    //если форма отчетов запущена, то после назначения уточняем свойство и перестраиваем форму отчетов
                    string valueABC = Class1.GetParameterABC(elem).AsString();
                    // The value passed on is the source's ABC text as read after the copy.
                    onCount(list2, valueABC, doc);
                    onCountCost(list2, doc);
                }




                return Result.Succeeded;

            }
            catch (Autodesk.Revit.Exceptions.OperationCanceledException) { return Result.Failed; }
            catch (Exception) { return Result.Failed; }
        }

        /// <summary>
        /// Keeps the two scope options exclusive: checking the family scope unticks the category
        /// scope.
        /// </summary>
        private void CheckBox3_CheckedChanged(object sender, EventArgs e)
        {
            if (checkBox2.CheckState == CheckState.Checked && checkBox3.CheckState == CheckState.Checked)
            {
                checkBox2.CheckState = CheckState.Unchecked;
            }
        }

        /// <summary>
        /// Mirror of CheckBox3_CheckedChanged: checking the category scope unticks the family
        /// scope.
        /// </summary>
        private void CheckBox2_CheckedChanged(object sender, EventArgs e)
        {
            if (checkBox2.CheckState == CheckState.Checked && checkBox3.CheckState == CheckState.Checked)
            {
                checkBox3.CheckState = CheckState.Unchecked;
            }
        }

        /// <summary>
        /// Checks whether a parameter's leading number lies within [begin, end], both ends
        /// inclusive. For example, a value of 200 with begin 100 and end 200 gives true.
        /// </summary>
        public static bool InRange(Parameter parameter, double begin, double end, int code)
        {
            string value = string.Empty;
            // code picks the text source: 0 the formatted value, 1 the raw string, 2 the result of
            // Class1.FootToMetresMM; any other code leaves the text empty.
            if (code == 0) value = parameter.AsValueString();
            else if (code == 1) value = parameter.AsString();
            else if (code == 2)
            {
                value = Class1.FootToMetresMM(parameter, true).ToString();
            }
            string digits = Class1.GetFirstDigital(value);
            double number = Convert.ToDouble(digits);
            if (begin <= number && number <= end)
            {
                return true;
            }
            else return false;
        }

        /// <summary>
        /// Opens the range boxes when a numeric (Tag 1) leaf of the Зависимости or Размеры group is
        /// selected, pre-filled from the range already written in its label; any other leaf hides
        /// them.
        /// </summary>
        private void Tree_AfterSelect(object sender, TreeViewEventArgs e)
        {
            if (e.Node.GetNodeCount(false) == 0)
            {
                if (e.Node.Parent.Text == "Зависимости" || e.Node.Parent.Text == "Размеры")
                {
                    // The group's first leaf carries no Tag.
                    if (e.Node.Tag is int tag && tag == 1)
                    {
                        nodeSelected = e.Node;
                        string text = nodeSelected.Text;
                        string begin = string.Empty;
                        string end = string.Empty;
                        // The label forms are "name=value Диапазон= lo-hi" and "name=value
                        // Диапазон=*-hi". Skipping 11 characters from the space gives "lo" in the
                        // first; in the second the skip lands on the dash, so begin is empty. For
                        // " Диапазон= 10-*", begin is "10" and end is "*".
                        if (text.Contains("Диапазон"))
                        {
                            int index = text.IndexOf(" Диапазон");
                            int dash = text.IndexOf("-", index);
                            begin = text.Substring(index + 11, dash - index - 11);
                            end = text.Substring(dash + 1, text.Length - dash - 1);
                        }
                        // A "*" bound means unbounded and shows as an empty box.
                        if (begin == "*") begin = string.Empty;
                        if (end == "*") end = string.Empty;
                        textBox3.Text = begin;
                        textBox4.Text = end;
                        textBox3.Visible = true;
                        textBox4.Visible = true;
                        groupBox.Visible = true;
                    }
                    else
                    {
                        textBox3.Visible = false;
                        textBox4.Visible = false;
                        groupBox.Visible = false;
                    }
                    // Removing before adding keeps exactly one TextChanged subscription per box,
                    // however many leaves are selected.
                    textBox3.TextChanged -= new EventHandler(TextBox3_TextChanged);
                    textBox4.TextChanged -= new EventHandler(TextBox4_TextChanged);
                    textBox3.TextChanged += new EventHandler(TextBox3_TextChanged);
                    textBox4.TextChanged += new EventHandler(TextBox4_TextChanged);
                }
                else
                {
                    textBox3.Visible = false;
                    textBox4.Visible = false;
                    groupBox.Visible = false;
                }
            }
        }

        /// <summary>
        /// Disposing closes the dialog without setting Flag_Form_Close, which Execute reads as a
        /// cancel.
        /// </summary>
        private void Button2_Click(object sender, EventArgs e)
        {
            form1.Dispose();
        }

        private void tree_AfterCheck(object sender, TreeViewEventArgs e)
        {
            // Owner-drawn text lets Tree_DrawNode keep the selected leaf highlighted after focus
            // moves to the range boxes.
            tree.DrawMode = TreeViewDrawMode.OwnerDrawText;
            tree.HideSelection = false;
            tree.DrawNode += new DrawTreeNodeEventHandler(Tree_DrawNode);
            // Checking any node other than these two group headers sets its children to the same
            // state. Setting Checked raises AfterCheck again, so the change spreads through all
            // descendants. The two numeric groups must be checked leaf by leaf.
            if (e.Node.Text != "Зависимости" && e.Node.Text != "Размеры")
            {
                SelectAllSubnodes(e.Node);
            }
            if (e.Node.GetNodeCount(false) == 0)
            {
                if (e.Node.Parent.Text == "Зависимости" || e.Node.Parent.Text == "Размеры")
                {
                    // Checking a numeric leaf also selects it, which raises Tree_AfterSelect to
                    // fill the range boxes from its label.
                    if (e.Node.Tag is int tag && tag == 1)
                    {
                        nodeSelected = e.Node;
                        tree.SelectedNode = nodeSelected;
                        textBox3.Visible = true;
                        textBox4.Visible = true;
                        groupBox.Visible = true;
                    }
                    else
                    {
                        textBox3.Visible = false;
                        textBox4.Visible = false;
                        groupBox.Visible = false;
                    }
                }
            }
        }

        /// <summary>
        /// Paints the selected node with the highlight colours only while the tree lacks focus;
        /// otherwise Windows draws it normally.
        /// </summary>
        private void Tree_DrawNode(object sender, DrawTreeNodeEventArgs e)
        {
            if (e.Node == null) return;
            bool selected = (e.State & TreeNodeStates.Selected) == TreeNodeStates.Selected;
            bool unfocused = !e.Node.TreeView.Focused;
            if (selected & unfocused)
            {
                Font font = e.Node.NodeFont ?? e.Node.TreeView.Font;
                e.Graphics.FillRectangle(System.Drawing.SystemBrushes.Highlight, e.Bounds);
                TextRenderer.DrawText(e.Graphics, e.Node.Text, font, e.Bounds, System.Drawing.SystemColors.HighlightText, TextFormatFlags.Default);
            }
            else
            {
                e.DrawDefault = true;
            }
        }

        /// <summary>
        /// Validates the lower bound and rewrites the selected leaf's label. The old range suffix
        /// is cut off first, then one of four forms is appended. For example, base "W=3000" with
        /// 100 and an empty upper bound becomes "W=3000 Диапазон= 100-*".
        /// </summary>
        private void TextBox3_TextChanged(object sender, EventArgs e)
        {
            string text = nodeSelected.Text;
            if (text.Contains("Диапазон"))
            {
                int index = text.IndexOf(" Диапазон");
                text = text.Substring(0, index);
            }
            // Non-numeric input is rejected and the box cleared. Clearing raises this handler
            // again, and the empty text then rewrites the label.
            if (!Class1.Has_Only_Digital(textBox3.Text))
            {
                System.Windows.Forms.MessageBox.Show("В качестве граничных значений диапазона необходимо задавать число.");
                textBox3.Text = string.Empty;
            }
            else if (string.IsNullOrEmpty(textBox3.Text) && !string.IsNullOrEmpty(textBox4.Text)) nodeSelected.Text = text + " Диапазон=*-" + textBox4.Text;
            else if (!string.IsNullOrEmpty(textBox3.Text) && !string.IsNullOrEmpty(textBox4.Text)) nodeSelected.Text = text + " Диапазон= " + textBox3.Text + "-" + textBox4.Text;
            else if (string.IsNullOrEmpty(textBox3.Text) && string.IsNullOrEmpty(textBox4.Text)) nodeSelected.Text = text;
            else if (!string.IsNullOrEmpty(textBox3.Text) && string.IsNullOrEmpty(textBox4.Text)) nodeSelected.Text = text + " Диапазон= " + textBox3.Text + "-*";
        }

        /// <summary>
        /// Same rewrite for the upper bound. Here an invalid entry is cleared and the label is
        /// still recomposed in the same call, so an empty upper bound yields a "-*" or bare label.
        /// </summary>
        private void TextBox4_TextChanged(object sender, EventArgs e)
        {
            if (!Class1.Has_Only_Digital(textBox4.Text))
            {
                System.Windows.Forms.MessageBox.Show("В качестве граничных значений диапазона необходимо задавать число.");
                textBox4.Text = string.Empty;
            }
            string text = nodeSelected.Text;
            if (text.Contains("Диапазон"))
            {
                int index = text.IndexOf(" Диапазон");
                text = text.Substring(0, index);
            }
            if (string.IsNullOrEmpty(textBox3.Text) && !string.IsNullOrEmpty(textBox4.Text)) nodeSelected.Text = text + " Диапазон=*-" + textBox4.Text;
            else if (!string.IsNullOrEmpty(textBox3.Text) && !string.IsNullOrEmpty(textBox4.Text)) nodeSelected.Text = text + " Диапазон= " + textBox3.Text + "-" + textBox4.Text;
            else if (string.IsNullOrEmpty(textBox3.Text) && string.IsNullOrEmpty(textBox4.Text)) nodeSelected.Text = text;
            else if (!string.IsNullOrEmpty(textBox3.Text) && string.IsNullOrEmpty(textBox4.Text)) nodeSelected.Text = text + " Диапазон= " + textBox3.Text + "-*";
        }

        /// <summary>
        /// Copies the parent's check state to direct children only; deeper levels follow through
        /// the AfterCheck events this raises.
        /// </summary>
        private void SelectAllSubnodes(TreeNode treeNode)
        {
            foreach (TreeNode subNode in treeNode.Nodes)
            {
                subNode.Checked = treeNode.Checked;
            }
        }

        /// <summary>
        /// Turns a checkbox into a flat, button-style control with no border and a top-left
        /// caption. Height is fixed at 24, which overrides sizes set earlier in Execute.
        /// </summary>
        public void ColorCheckBox(CheckBox ch)
        {
            ch.Appearance = Appearance.Button;
            ch.BackColor = System.Drawing.SystemColors.Control;
            ch.FlatAppearance.BorderColor = Color.LightGray;
            ch.FlatAppearance.BorderSize = 0;
            ch.FlatAppearance.CheckedBackColor = Color.Transparent;
            ch.FlatAppearance.MouseDownBackColor = Color.FromArgb(224, 224, 224);
            ch.FlatAppearance.MouseOverBackColor = Color.FromArgb(224, 224, 224);
            ch.FlatStyle = FlatStyle.Flat;
            ch.ForeColor = System.Drawing.SystemColors.ControlText;
            ch.UseVisualStyleBackColor = false;
            ch.TextAlign = ContentAlignment.TopLeft;
            ch.AutoSize = false;
            ch.Height = 24;
        }

        private void CheckBox_Paint(object sender, PaintEventArgs e)
        {
            CheckBox checkBox = (CheckBox)sender;
            // The switch is positioned relative to the clip rectangle: 280 pixels right of its
            // left edge and 4 down from its top.
            System.Drawing.Point point = new System.Drawing.Point(e.ClipRectangle.Left + 280, e.ClipRectangle.Top + 4);
            Graphics graphics = e.Graphics;
            Pen bluePen = new Pen(Color.Blue);
            Pen whitePen = new Pen(Color.White);
            Pen grayPen = new Pen(Color.Gray);
            // Checked draws a blue 30–35 pixel pill with an 18-pixel white knob shifted 20 pixels
            // right; unchecked draws a grey outline with a grey knob at the left end.
            if (checkBox.Checked)
            {
                using (new Font("Wingdings", 14f))
                {
                    graphics.DrawEllipse(bluePen, point.X, point.Y, 35, 15);
                    graphics.FillEllipse(System.Drawing.Brushes.Blue, point.X, point.Y, 30, 15);
                    graphics.DrawEllipse(whitePen, point.X + 20, point.Y - 2, 18, 18);
                    graphics.FillEllipse(System.Drawing.Brushes.White, point.X + 20, point.Y - 2, 18, 18);
                }
            }
            else
            {
                graphics.DrawEllipse(grayPen, point.X, point.Y, 35, 15);
                graphics.DrawEllipse(grayPen, point.X, point.Y - 2, 18, 18);
                graphics.FillEllipse(System.Drawing.Brushes.Gray, point.X, point.Y - 2, 18, 18);
            }
        }

        /// <summary>
        /// Confirms the dialog: it records the hidden-elements choice, marks the form as accepted
        /// and walks every root node into ListCheckTree before closing.
        /// </summary>
        private void button1_Click(object sender, EventArgs e)
        {
            // Flag_Hide is only ever set to true here, never back to false.
            if (checkBox1.Checked)
            {
                Flag_Hide = true;
            }
            Flag_Form_Close = true;
            // Each root is a group header, so ObxodDereva starts by examining its leaves.
            foreach (TreeNode node in tree.Nodes)
            {
                ObxodDereva(node);
            }
            form1.Close();
        }

        /// <summary>
        /// Walks the children of treeNode and, for each checked child with an image index, adds an
        /// IndexText holding that index (its LFPE position) and any parsed range, then descends
        /// into it. Nodes with image index -1, such as the openings leaf, are not recorded.
        /// </summary>
        private void ObxodDereva(TreeNode treeNode)
        {
            if (treeNode.Nodes != null)
            {
                foreach (TreeNode node in treeNode.Nodes)
                {
                    // For a room without category scope, the "Имя" node ("Имя" or "Имя=value") is
                    // always added to the match list, whether checked or not.
                    if (elem.GetType() == typeof(Autodesk.Revit.DB.Architecture.Room))
                    {
                        if (checkBox2.Visible && checkBox2.CheckState != CheckState.Checked)
                        {
                            if (node.Text.Split('=')[0] == "Имя")
                            {
                                IndexText nameIndex = new IndexText();
                                nameIndex.index = node.ImageIndex;
                                ListCheckTree.Add(nameIndex);
                                continue;
                            }
                        }
                    }
                    // Unchecked nodes are neither recorded nor descended into, so a checked leaf
                    // under an unchecked parent is never reached at a deeper level.
                    if (node.Checked && node.ImageIndex != -1)
                    {
                        IndexText indexText = new IndexText();
                        indexText.index = node.ImageIndex;
                        // Only labels written by the TextBox handlers contain this marker; a plain
                        // "name=value" leaf gets no range.
                        if (node.Text.Contains(" Диапазон="))
                        {
                            indexText.HasRange = true;
                            string text = node.Text;
                            int index = text.IndexOf(" Диапазон");
                            int dash = text.IndexOf("-", index);
                            double begin = 0;
                            double end = 0;
                            string beginText = text.Substring(index + 10, dash - index - 10).Replace('.', ',');
                            string endText = text.Substring(dash + 1, text.Length - dash - 1).Replace('.', ',');
                            // A "*" bound becomes the fixed value -27041978 or +27041978, so
                            // one-sided ranges can be compared like two-sided ones.
                            if (beginText == "*")
                            {
                                begin = -27041978d;
                            }
                            else begin = Convert.ToDouble(beginText);
                            if (endText == "*")
                            {
                                end = 27041978d;
                            }
                            else end = Convert.ToDouble(endText);
                            indexText.begin = begin;
                            indexText.end = end;
                        }
                        ListCheckTree.Add(indexText);
                        // Recursion lets checked nodes below a leaf be recorded as well; for
                        // ordinary leaves it finds no children.
                        ObxodDereva(node);
                    }
                }
            }
        }

        /// <summary>
        /// Copies a stacked wall's stored ABC text to each target wall, rewriting element ids
        /// inside it, all in one "Дублирование" transaction. It returns accumulated error lines, or
        /// an empty string, and reports stored walls through elemCopy.
        /// </summary>
        public static string DuplicateForStackedWall(Wall wall, ExternalCommandData cData, List<Element> walls, out List<ElementId> elemCopy)
        {
            elemCopy = new List<ElementId>();
            Document doc = wall.Document;
            ABCForDataStorage dataStorage = new ABCForDataStorage();
            string textABC = dataStorage.GetTextABC(wall);
            char separator = '?';
            // The text is a '?'-separated list of items. Empty items are skipped, and each kept
            // item is re-prefixed with '?' when the result is rebuilt.
            string[] parts = textABC.Split(new[] { separator }, StringSplitOptions.None);
            string errors = string.Empty;
            // One transaction spans all targets, and a failure on one wall is caught per wall, so
            // the others are still stored and committed.
            Transaction transaction = new Transaction(doc, "Дублирование");
            transaction.Start();
            foreach (Element el in walls)
            {
                try
                {
                    string result = string.Empty;
                    foreach (string part in parts)
                    {
                        if (string.IsNullOrEmpty(part))
                        {
                            continue;
                        }
                        string item = part;
                        string replaced = string.Empty;
                        // An item refers to an element by the text between "*#" and the next '#'.
                        // Items without such a pair take the final else branch.
                        int start = item.IndexOf("*#");
                        int end = item.IndexOf('#', start + 2);
                        if (start != -1 && end != -1)
                        {
                            string idText = item.Substring(start + 2, end - start - 2);
                            string digits = Class1.Only_Digital(idText);
                            // The digits are parsed with Convert.ToInt32, so an id beyond the int
                            // range throws and that wall gets an error line.
                            long idValue = Convert.ToInt32(digits);
                            ElementId typeId = doc.GetElement(new ElementId(idValue)).GetTypeId();
                            // Ids of more than three digits, without '.' or '!', are remapped;
                            // shorter or marked ids are copied unchanged.
                            if (digits.Length > 3 && !idText.Contains('.') && !idText.Contains('!'))
                            {
                                // If the referenced element's type equals the target wall's type,
                                // the id becomes the target's id. For example, "A*#1234#B" becomes
                                // "A*#<target id>#B".
                                if (typeId == el.GetTypeId())
                                {
                                    replaced = item.Replace(idText, el.Id.ToString());
                                }
                                else
                                {
                                    // Otherwise the id becomes the target member whose type
                                    // matches; with several matches the last one wins. With no
                                    // match replaced stays empty and the item is dropped from the
                                    // result.
                                    foreach (ElementId memberId in (el as Wall).GetStackedWallMemberIds())
                                    {
                                        ElementId memberTypeId = doc.GetElement(memberId).GetTypeId();
                                        if (memberTypeId == typeId)
                                        {
                                            replaced = item.Replace(idText, memberId.ToString());
                                        }
                                    }
                                }
                            }
                            else
                            {
                                replaced = item;
                            }
                        }
                        else
                        {
                            // Items without an id reference get the target wall's id.
                            replaced = item.Replace("*@", "*#" + el.Id.ToString() + "#@");
                        }
                        // Each kept item is prefixed with '?', so a non-empty result always starts
                        // with the separator.
                        if (!string.IsNullOrEmpty(replaced)) result = result + "?" + replaced;
                    }
                    // Only walls for which StoreABC reports success are returned through elemCopy.
                    if (dataStorage.StoreABC(el, result))
                    {
                        elemCopy.Add(el.Id);
                    }
                }
                catch (Exception ex)
                {
                    // The message names the wall id and the exception text, and processing
                    // continues with the next wall.
                    errors = errors + "\nНе установлено свойство для элемента= " + el.Id.ToString() + ex.Message;
                }
            }
            // Commit runs even when some walls failed, so the successful ones persist.
            transaction.Commit();
            return errors;
        }

        /// <summary>
        /// Filled at the start of Execute with checkBox1..checkBox8 in the order of the stored
        /// option string.
        /// </summary>
        private CheckBox[] listCheckBox = new CheckBox[9];
        /// <summary>
        /// The form and controls below are created with the command object and laid out inside
        /// Execute, so the layout depends on the order of steps there.
        /// </summary>
        private Form form1 = new Form();
        private Button button1 = new Button();
        private Button button2 = new Button();
        private Button button3 = new Button();
        private Button button4 = new Button();
        /// <summary>
        /// The parameter tree; each leaf's image index links it to an LFPE entry.
        /// </summary>
        private TreeView tree = new TreeView();
        private CheckBox checkBox1 = new CheckBox();
        private CheckBox checkBox2 = new CheckBox();
        private CheckBox checkBox3 = new CheckBox();
        private CheckBox checkBox4 = new CheckBox();
        private CheckBox checkBox5 = new CheckBox();
        private CheckBox checkBox6 = new CheckBox();
        private CheckBox checkBox7 = new CheckBox();
        private CheckBox checkBox8 = new CheckBox();
        private Panel panel1 = new Panel();
        private Panel panel2 = new Panel();
        private Panel panel3 = new Panel();
        /// <summary>
        /// Lower and upper range bounds for the selected numeric leaf, read back through its label
        /// rather than directly.
        /// </summary>
        private TextBox textBox3 = new TextBox();
        private TextBox textBox4 = new TextBox();
        private Label labelRange = new Label();
        private GroupBox groupBox = new GroupBox();
        /// <summary>
        /// Candidate count shown as "of N" in prompts and results; its meaning varies by branch,
        /// with or without the source counted.
        /// </summary>
        private int AllElemCount = 0;
        /// <summary>
        /// First the candidate count for progress, then the number of targets that passed the
        /// filters.
        /// </summary>
        private int EC = 0;
        /// <summary>
        /// True after OK with checkBox1 checked, which widens every collection from the active view
        /// to the whole document.
        /// </summary>
        private bool Flag_Hide = false;
        /// <summary>
        /// Set only by button1_Click; Execute treats false as a cancelled dialog.
        /// </summary>
        private bool Flag_Form_Close = false;
        /// <summary>
        /// Filled by ObxodDereva at OK and consumed by Class1.CheckExistParametersForDuplicate for
        /// every candidate.
        /// </summary>
        private List<IndexText> ListCheckTree = new List<IndexText>();
        /// <summary>
        /// Source parameters in the order they passed the value filter, instance parameters first.
        /// </summary>
        private List<Parameter> ArrayParameterList = new List<Parameter>();
        private List<Element> ElemTip = new List<Element>();
        private List<Element> ElemTipId = new List<Element>();
        /// <summary>
        /// Targets that passed the opening and parameter filters; the copy methods receive this
        /// list.
        /// </summary>
        private List<Element> ElCheck = new List<Element>();

        /// <summary>
        /// Signature of onCount: changed ids, the source's ABC text and the document.
        /// </summary>
        public delegate void MethodContainer(List<ElementId> list, string valueABC, Document doc);
        /// <summary>
        /// Signature of onCountCost: changed ids and the document.
        /// </summary>
        public delegate void MethodContainerCost(List<ElementId> list, Document doc);
    }
}
