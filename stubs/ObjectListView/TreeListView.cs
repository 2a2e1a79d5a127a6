// Small replacement of the tree list control library (not the real library): a Windows Forms
// ListView in details mode that shows a tree of model objects, one row per visible object, the
// first column indented by depth. Columns read their cells through AspectGetter.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace BrightIdeasSoftware
{
    public delegate object AspectGetterDelegate(object rowObject);

    public class OLVColumn : ColumnHeader
    {
        public OLVColumn(string title, string aspectName) { Text = title; AspectName = aspectName; }
        public string AspectName { get; set; }
        public AspectGetterDelegate AspectGetter { get; set; }
        public bool IsEditable { get; set; } = true;
        /// <summary>
        /// With no AspectGetter this stub gives an empty string, while the library's OLVColumn
        /// reads the AspectName property from the row instead.
        /// </summary>
        public string GetStringValue(object row) => Convert.ToString(AspectGetter?.Invoke(row));
    }

    public class TreeListView : ListView
    {
        private readonly HashSet<object> _expanded = new HashSet<object>();
        private readonly Dictionary<object, object> _parents = new Dictionary<object, object>();
        private IEnumerable _roots = new ArrayList();

        public TreeListView()
        {
            View = System.Windows.Forms.View.Details;
            FullRowSelect = true;
            HideSelection = false;
            TreeModel = new Tree();
            DoubleClick += (s, e) => { if (SelectedObject != null) Toggle(SelectedObject); };
        }

        public Func<object, bool> CanExpandGetter { get; set; } = x => false;
        public Func<object, IEnumerable> ChildrenGetter { get; set; } = x => new ArrayList();
        /// <summary>
        /// This setting is only stored: no cell formatting events are raised here, unlike the
        /// library.
        /// </summary>
        public bool UseCellFormatEvents { get; set; }
        public Tree TreeModel { get; }

        public IEnumerable Roots
        {
            get => _roots;
            set { _roots = value ?? new ArrayList(); _expanded.Clear(); Rebuild(); }
        }

        public IList SelectedObjects => SelectedItems.Cast<ListViewItem>().Select(i => i.Tag).ToList();
        public object SelectedObject => SelectedItems.Count > 0 ? SelectedItems[0].Tag : null;

        public void Expand(object model) { if (model != null && CanExpandGetter(model)) { _expanded.Add(model); Rebuild(); } }
        public void Collapse(object model) { _expanded.Remove(model); Rebuild(); }
        private void Toggle(object model) { if (_expanded.Contains(model)) Collapse(model); else Expand(model); }

        public int IndexOf(object model) => Items.Cast<ListViewItem>().ToList().FindIndex(i => Equals(i.Tag, model));

        public void SelectObject(object model, bool setFocus)
        {
            int index = IndexOf(model);
            if (index < 0) return;
            SelectedItems.Clear();
            Items[index].Selected = true;
            if (setFocus) Items[index].Focused = true;
        }

        public void EnsureModelVisible(object model)
        {
            var chain = new List<object>();
            for (var p = ParentOf(model); p != null; p = ParentOf(p)) chain.Add(p);
            foreach (var p in chain) _expanded.Add(p);
            Rebuild();
            int index = IndexOf(model);
            if (index >= 0) EnsureVisible(index);
        }

        private object ParentOf(object model) => _parents.TryGetValue(model, out var p) ? p : null;

        private void Rebuild()
        {
            var selected = SelectedObjects;
            BeginUpdate();
            Items.Clear();
            _parents.Clear();
            foreach (var root in _roots) Add(root, null, 0);
            foreach (var m in selected) { int i = IndexOf(m); if (i >= 0) Items[i].Selected = true; }
            EndUpdate();
        }

        private void Add(object model, object parent, int depth, bool visible = true)
        {
            if (parent != null) _parents[model] = parent;
            bool canExpand = CanExpandGetter(model);
            bool expanded = visible && canExpand && _expanded.Contains(model);
            if (visible)
            {
                var cells = Columns.Cast<ColumnHeader>().Select(c => (c as OLVColumn)?.GetStringValue(model) ?? "").ToArray();
                string mark = canExpand ? (expanded ? "▾ " : "▸ ") : "  ";
                // The indent and the expand mark are written into the first cell's text here; the
                // library draws them beside the text.
                var item = new ListViewItem(cells.Length > 0 ? new string(' ', depth * 3) + mark + cells[0] : model.ToString()) { Tag = model };
                foreach (var c in cells.Skip(1)) item.SubItems.Add(c);
                Items.Add(item);
            }
            if (canExpand)
                foreach (var child in ChildrenGetter(model)) Add(child, model, depth + 1, expanded);
        }

        public class Tree
        {
            internal Tree() { }
            /// <summary>
            /// This gives a new Branch for any non-null model, whether the tree holds it or not;
            /// the library returns its own branch, or null for an unknown model.
            /// </summary>
            public Branch GetBranch(object model) => model == null ? null : new Branch(model);
        }

        public class Branch
        {
            internal Branch(object model) { Model = model; }
            public object Model { get; }
        }
    }
}
