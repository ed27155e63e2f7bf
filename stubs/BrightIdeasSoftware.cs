// Stand-in for the ObjectListView library (namespace BrightIdeasSoftware), which no package registry
// serves. Only the members Monitor calls, on top of the WinForms ListView in details view: rows built
// from model objects by aspect name or getter, filters, sorting and groups by column, row check boxes,
// the header check box, hyperlink and button cells, cell tool tips, and a simple tree for TreeListView.
// Images show in the first column only; renderers carry their settings and draw nothing of their own.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;

namespace BrightIdeasSoftware
{
    public delegate object AspectGetterDelegate(object rowObject);
    public delegate object ImageGetterDelegate(object rowObject);
    public delegate bool CanExpandGetterDelegate(object model);
    public delegate IEnumerable ChildrenGetterDelegate(object model);

    public interface IModelFilter
    {
        bool Filter(object modelObject);
    }

    public interface IRenderer { }

    public class BaseRenderer : IRenderer { }

    public class HighlightTextRenderer : BaseRenderer
    {
        public HighlightTextRenderer(TextMatchFilter filter) { Filter = filter; }
        public TextMatchFilter Filter { get; set; }
    }

    public class ImageRenderer : BaseRenderer { }

    public class ColumnButtonRenderer : BaseRenderer
    {
        public Size? ButtonPadding { get; set; }
    }

    public class ModelFilter : IModelFilter
    {
        private readonly Predicate<object> _Predicate;
        public ModelFilter(Predicate<object> predicate) { _Predicate = predicate; }
        public virtual bool Filter(object modelObject) => _Predicate == null || _Predicate(modelObject);
    }

    public class CompositeAllFilter : IModelFilter
    {
        private readonly List<IModelFilter> _Filters;
        public CompositeAllFilter(List<IModelFilter> filters) { _Filters = filters ?? new List<IModelFilter>(); }
        public bool Filter(object modelObject) => _Filters.All(f => f == null || f.Filter(modelObject));
    }

    /// <summary>Keeps the rows where any searchable visible column shows one of the texts, ignoring case.</summary>
    public class TextMatchFilter : IModelFilter
    {
        private readonly ObjectListView _ListView;
        private readonly string[] _Texts;

        private TextMatchFilter(ObjectListView olv, string[] texts)
        {
            _ListView = olv;
            _Texts = (texts ?? new string[0]).Where(t => !string.IsNullOrEmpty(t)).ToArray();
        }

        public static TextMatchFilter Contains(ObjectListView olv, params string[] texts) => new TextMatchFilter(olv, texts);

        public bool Filter(object modelObject)
        {
            if (_Texts.Length == 0) return true;
            return _ListView.Columns.OfType<OLVColumn>().Where(c => c.Searchable)
                .Select(c => c.GetStringValue(modelObject))
                .Any(v => _Texts.Any(t => v.IndexOf(t, StringComparison.CurrentCultureIgnoreCase) >= 0));
        }
    }

    public class ComboBoxItem
    {
        public ComboBoxItem(object key, string description) { Key = key; Description = description; }
        public object Key { get; }
        public string Description { get; }
        public override string ToString() => Description;
    }

    public class OLVColumn : ColumnHeader
    {
        public enum ButtonSizingMode { TextBounds, CellBounds, FixedBounds }

        private bool _IsVisible = true;

        public string AspectName { get; set; }
        public AspectGetterDelegate AspectGetter { get; set; }
        public ImageGetterDelegate ImageGetter { get; set; }
        public string AspectToStringFormat { get; set; }
        public IRenderer Renderer { get; set; }
        public bool Hyperlink { get; set; }
        public bool IsButton { get; set; }
        public ButtonSizingMode ButtonSizing { get; set; }
        public Size ButtonSize { get; set; }
        public bool HeaderCheckBox { get; set; }
        public bool HeaderCheckBoxUpdatesRowCheckBoxes { get; set; } = true;
        public CheckState HeaderCheckState { get; set; }
        public Font HeaderFont { get; set; }
        public HorizontalAlignment? HeaderTextAlign { get; set; }
        public StringAlignment? CellVerticalAlignment { get; set; }
        public string ToolTipText { get; set; }
        public bool Groupable { get; set; } = true;
        public bool Searchable { get; set; } = true;
        public bool Sortable { get; set; } = true;
        public bool UseFiltering { get; set; } = true;
        public bool IsEditable { get; set; } = true;
        public bool FillsFreeSpace { get; set; }
        public int MinimumWidth { get; set; } = -1;
        public int MaximumWidth { get; set; } = -1;

        public event EventHandler<EventArgs> VisibilityChanged;

        /// <summary>
        /// Setting this rebuilds the columns and rows at once, whereas in ObjectListView a change
        /// of IsVisible shows only after RebuildColumns is called.
        /// </summary>
        public bool IsVisible
        {
            get => _IsVisible;
            set
            {
                if (_IsVisible == value) return;
                _IsVisible = value;
                VisibilityChanged?.Invoke(this, EventArgs.Empty);
                (ListView as ObjectListView ?? _Owner)?.RebuildColumns();
            }
        }

        internal ObjectListView _Owner;

        public object GetValue(object rowObject)
        {
            if (rowObject == null) return null;
            if (AspectGetter != null) return AspectGetter(rowObject);
            if (string.IsNullOrEmpty(AspectName)) return null;
            object value = rowObject;
            foreach (var part in AspectName.Split('.'))
            {
                if (value == null) return null;
                var type = value.GetType();
                var property = type.GetProperty(part);
                if (property != null) { value = property.GetValue(value, null); continue; }
                var field = type.GetField(part);
                if (field != null) { value = field.GetValue(value); continue; }
                var method = type.GetMethod(part, Type.EmptyTypes);
                if (method == null) return null;
                value = method.Invoke(value, null);
            }
            return value;
        }

        public string GetStringValue(object rowObject)
        {
            var value = GetValue(rowObject);
            if (value == null) return string.Empty;
            if (!string.IsNullOrEmpty(AspectToStringFormat)) return string.Format(CultureInfo.CurrentCulture, AspectToStringFormat, value);
            return Convert.ToString(value, CultureInfo.CurrentCulture);
        }

        public object GetImage(object rowObject) => ImageGetter?.Invoke(rowObject);
    }

    public class OLVListItem : ListViewItem
    {
        public OLVListItem(object rowObject) { RowObject = rowObject; UseItemStyleForSubItems = false; }
        public object RowObject { get; set; }
        public int Depth { get; set; }
    }

    public class ItemsChangedEventArgs : EventArgs
    {
        public int OldObjectCount { get; set; }
        public int NewObjectCount { get; set; }
    }

    public class CellEventArgs : EventArgs
    {
        public ObjectListView ListView { get; set; }
        public object Model { get; set; }
        public OLVListItem Item { get; set; }
        public OLVColumn Column { get; set; }
        public int ColumnIndex { get; set; } = -1;
        public ListViewItem.ListViewSubItem SubItem { get; set; }
    }

    public class CellClickEventArgs : CellEventArgs { }

    public class HyperlinkClickedEventArgs : CellEventArgs
    {
        public string Url { get; set; }
        public bool Handled { get; set; }
    }

    public class ToolTipShowingEventArgs : CellEventArgs
    {
        public string Text { get; set; }
    }

    public class FormatRowEventArgs : CellEventArgs
    {
        public int RowIndex { get; set; }
    }

    public class FormatCellEventArgs : FormatRowEventArgs { }

    public class HeaderCheckBoxChangingEventArgs : CancelEventArgs
    {
        public OLVColumn Column { get; set; }
        public CheckState NewCheckState { get; set; }
    }

    public class ObjectListView : ListView, ISupportInitialize
    {
        public enum ColumnSelectBehaviour { None, InlineMenu, Submenu, ModelDialog }

        private List<object> _Objects = new List<object>();
        private IModelFilter _ModelFilter;
        private IModelFilter _AdditionalFilter;
        private OLVColumn _SortColumn;
        private SortOrder _SortOrder = SortOrder.None;
        private readonly ToolTip _CellToolTip = new ToolTip();
        private string _ToolTipCell;

        public ObjectListView()
        {
            View = View.Details;
            FullRowSelect = true;
            HideSelection = false;
        }

        public List<OLVColumn> AllColumns { get; } = new List<OLVColumn>();

        /// <summary>
        /// Asked for by the designer of the fast lists; this stand-in adds its rows as items, so the
        /// list itself never runs virtual.
        /// </summary>
        public new bool VirtualMode { get; set; }

        /// <summary>The designer's setting up draws nothing until it ends.</summary>
        public void BeginInit() => BeginUpdate();
        public void EndInit() => EndUpdate();

        public event EventHandler<FormatRowEventArgs> FormatRow;
        public event EventHandler<FormatCellEventArgs> FormatCell;
        public event EventHandler<HyperlinkClickedEventArgs> HyperlinkClicked;
        public event EventHandler<ToolTipShowingEventArgs> CellToolTipShowing;
        public event EventHandler<ItemsChangedEventArgs> ItemsChanged;
        public event EventHandler<HeaderCheckBoxChangingEventArgs> HeaderCheckBoxChanging;
        public event EventHandler<CellClickEventArgs> ButtonClick;

        // Settings the designers write; kept as given
        public bool CellEditUseWholeCell { get; set; }
        public bool CopySelectionOnControlC { get; set; } = true;
        public bool CopySelectionOnControlCUsesDragSource { get; set; } = true;
        public bool IncludeColumnHeadersInCopy { get; set; }
        public string EmptyListMsg { get; set; }
        public Font EmptyListMsgFont { get; set; }
        public string MenuLabelColumns { get; set; }
        public string MenuLabelGroupBy { get; set; }
        public string MenuLabelLockGroupingOn { get; set; }
        public string MenuLabelSelectColumns { get; set; }
        public string MenuLabelSortAscending { get; set; }
        public string MenuLabelSortDescending { get; set; }
        public string MenuLabelTurnOffGroups { get; set; }
        public string MenuLabelUnlockGroupingOn { get; set; }
        public string MenuLabelUnsort { get; set; }
        public ColumnSelectBehaviour SelectColumnsOnRightClickBehaviour { get; set; }
        public Color SelectedBackColor { get; set; }
        public Color SelectedForeColor { get; set; }
        public bool ShowCommandMenuOnRightClick { get; set; }
        public bool ShowImagesOnSubItems { get; set; }
        public bool ShowItemCountOnGroups { get; set; }
        public bool SortGroupItemsByPrimaryColumn { get; set; } = true;
        public int SpaceBetweenGroups { get; set; }
        public bool TintSortColumn { get; set; }
        public bool UseCellFormatEvents { get; set; }
        public bool UseFilterIndicator { get; set; }
        public bool UseHotControls { get; set; }
        public bool UseHyperlinks { get; set; }
        public int RowHeight { get; set; } = -1;
        public IRenderer DefaultRenderer { get; set; }

        public bool UseFiltering { get; set; }

        public IModelFilter ModelFilter
        {
            get => _ModelFilter;
            set { _ModelFilter = value; BuildList(); }
        }

        public IModelFilter AdditionalFilter
        {
            get => _AdditionalFilter;
            set { _AdditionalFilter = value; BuildList(); }
        }

        public IEnumerable Objects
        {
            get => _Objects;
            set => SetObjects(value);
        }

        public IEnumerable FilteredObjects => _Objects.Where(IsShown).ToList();

        public virtual void SetObjects(IEnumerable collection)
        {
            int old = _Objects.Count;
            _Objects = collection == null ? new List<object>() : collection.Cast<object>().ToList();
            BuildList();
            ItemsChanged?.Invoke(this, new ItemsChangedEventArgs { OldObjectCount = old, NewObjectCount = _Objects.Count });
        }

        public void ClearObjects() => SetObjects(null);

        public virtual void RemoveObject(object modelObject)
        {
            int old = _Objects.Count;
            if (!_Objects.Remove(modelObject)) return;
            BuildList();
            ItemsChanged?.Invoke(this, new ItemsChangedEventArgs { OldObjectCount = old, NewObjectCount = _Objects.Count });
        }

        public IList CheckedObjects
        {
            get => Items.Cast<OLVListItem>().Where(i => i.Checked).Select(i => i.RowObject).ToList();
            set
            {
                var models = value?.Cast<object>().ToList() ?? new List<object>();
                foreach (OLVListItem item in Items) item.Checked = models.Contains(item.RowObject);
            }
        }

        public IEnumerable CheckedObjectsEnumerable => CheckedObjects;

        public object SelectedObject
        {
            get => SelectedItems.Count == 1 ? ((OLVListItem)SelectedItems[0]).RowObject : null;
            set { foreach (OLVListItem item in Items) item.Selected = Equals(item.RowObject, value); }
        }

        public IList SelectedObjects => SelectedItems.Cast<OLVListItem>().Select(i => i.RowObject).ToList();

        public object FocusedObject => (FocusedItem as OLVListItem)?.RowObject;

        public OLVListItem GetItem(int index) => index >= 0 && index < Items.Count ? (OLVListItem)Items[index] : null;

        public void CheckAll() { foreach (ListViewItem item in Items) item.Checked = true; }

        public void UncheckAll() { foreach (ListViewItem item in Items) item.Checked = false; }

        public void RefreshSelectedObjects()
        {
            foreach (OLVListItem item in SelectedItems) FillItem(item);
        }

        /// <summary>Shows again the columns of AllColumns that are visible, in their order.</summary>
        public void RebuildColumns()
        {
            BeginUpdate();
            Columns.Clear();
            foreach (var column in AllColumns)
            {
                column._Owner = this;
                if (column.IsVisible) Columns.Add(column);
            }
            EndUpdate();
            BuildList();
        }

        protected virtual IEnumerable<(object Model, int Depth)> GetRows() => _Objects.Select(o => (o, 0));

        protected bool IsShown(object model)
        {
            if (!UseFiltering) return true;
            return (_ModelFilter == null || _ModelFilter.Filter(model)) && (_AdditionalFilter == null || _AdditionalFilter.Filter(model));
        }

        /// <summary>Builds the rows again from the model objects, the filters and the sort column.</summary>
        public void BuildList()
        {
            var checkedModels = new HashSet<object>(Items.Cast<OLVListItem>().Where(i => i.Checked).Select(i => i.RowObject));
            var rows = GetRows().Where(r => IsShown(r.Model)).ToList();
            // A TreeListView is never sorted in this stub, so roots and children keep the order
            // they were given in, whereas TreeListView in ObjectListView sorts the children of
            // each parent by the sort column.
            if (_SortColumn != null && _SortOrder != SortOrder.None && !(this is TreeListView))
            {
                var comparer = Comparer<object>.Create(CompareValues);
                rows = (_SortOrder == SortOrder.Ascending ? rows.OrderBy(r => _SortColumn.GetValue(r.Model), comparer)
                    : rows.OrderByDescending(r => _SortColumn.GetValue(r.Model), comparer)).ToList();
            }

            BeginUpdate();
            Items.Clear();
            foreach (var row in rows)
            {
                var item = new OLVListItem(row.Model) { Depth = row.Depth, IndentCount = row.Depth };
                item.Checked = checkedModels.Contains(row.Model);
                FillItem(item);
                Items.Add(item);
            }
            EndUpdate();
            if (ShowGroups) BuildGroups();
        }

        private static int CompareValues(object a, object b)
        {
            if (a == null || b == null) return a == null ? (b == null ? 0 : -1) : 1;
            if (a is IComparable comparable && a.GetType() == b.GetType()) return comparable.CompareTo(b);
            return string.Compare(Convert.ToString(a), Convert.ToString(b), StringComparison.CurrentCulture);
        }

        protected virtual string GetFirstCellPrefix(OLVListItem item) => string.Empty;

        private void FillItem(OLVListItem item)
        {
            var model = item.RowObject;
            item.SubItems.Clear();
            for (int i = 0; i < Columns.Count; i++)
            {
                var column = Columns[i] as OLVColumn;
                string text = column == null ? string.Empty : column.GetStringValue(model);
                var subItem = i == 0 ? item.SubItems[0] : item.SubItems.Add(string.Empty);
                subItem.Text = i == 0 ? GetFirstCellPrefix(item) + text : text;
                subItem.Font = Font;
                if (column != null && column.Hyperlink && UseHyperlinks && text.Length > 0)
                {
                    subItem.ForeColor = Color.Blue;
                    subItem.Font = new Font(Font, FontStyle.Underline);
                }
                if (i == 0 && column?.ImageGetter != null)
                {
                    var image = column.GetImage(model);
                    if (image is int index) item.ImageIndex = index;
                    else if (image is string key) item.ImageKey = key;
                }
            }

            FormatRow?.Invoke(this, new FormatRowEventArgs { ListView = this, Model = model, Item = item, RowIndex = item.Index });
            for (int i = 0; i < Columns.Count; i++)
            {
                // The row's colours hold for each cell that is no hyperlink, then each cell may be formatted on its own
                if (!(Columns[i] is OLVColumn column && column.Hyperlink && UseHyperlinks)) item.SubItems[i].ForeColor = item.ForeColor;
                item.SubItems[i].BackColor = item.BackColor;
                if (UseCellFormatEvents)
                {
                    FormatCell?.Invoke(this, new FormatCellEventArgs { ListView = this, Model = model, Item = item, RowIndex = item.Index, Column = Columns[i] as OLVColumn, ColumnIndex = i, SubItem = item.SubItems[i] });
                }
            }
        }

        /// <summary>Groups the rows by the sort column, or else by the first groupable column.</summary>
        public void BuildGroups()
        {
            var column = _SortColumn != null && _SortColumn.Groupable && Columns.Contains(_SortColumn) ? _SortColumn : Columns.OfType<OLVColumn>().FirstOrDefault(c => c.Groupable);
            BeginUpdate();
            Groups.Clear();
            if (ShowGroups && column != null)
            {
                foreach (OLVListItem item in Items)
                {
                    string key = column.GetStringValue(item.RowObject);
                    var group = Groups[key] ?? Groups.Add(key, key);
                    item.Group = group;
                }
                if (ShowItemCountOnGroups)
                {
                    foreach (ListViewGroup group in Groups) group.Header = group.Name + " [" + group.Items.Count + "]";
                }
            }
            EndUpdate();
        }

        /// <summary>Sorts the rows by the column in the order given (None keeps them as set) and builds the list again.</summary>
        public void Sort(OLVColumn columnToSort, SortOrder order)
        {
            _SortColumn = columnToSort;
            _SortOrder = order;
            BuildList();
        }

        protected override void OnColumnClick(ColumnClickEventArgs e)
        {
            base.OnColumnClick(e);
            if (!(Columns[e.Column] is OLVColumn column)) return;
            if (column.HeaderCheckBox)
            {
                var newState = column.HeaderCheckState == CheckState.Checked ? CheckState.Unchecked : CheckState.Checked;
                var args = new HeaderCheckBoxChangingEventArgs { Column = column, NewCheckState = newState };
                HeaderCheckBoxChanging?.Invoke(this, args);
                if (args.Cancel) return;
                column.HeaderCheckState = newState;
                if (column.HeaderCheckBoxUpdatesRowCheckBoxes)
                {
                    if (newState == CheckState.Checked) CheckAll(); else UncheckAll();
                }
                return;
            }
            if (!column.Sortable) return;
            _SortOrder = _SortColumn == column && _SortOrder == SortOrder.Ascending ? SortOrder.Descending : SortOrder.Ascending;
            _SortColumn = column;
            BuildList();
        }

        private CellEventArgs HitCell<T>(Point point) where T : CellEventArgs, new()
        {
            var hit = HitTest(point);
            if (!(hit.Item is OLVListItem item) || hit.SubItem == null) return null;
            int index = item.SubItems.IndexOf(hit.SubItem);
            return new T { ListView = this, Model = item.RowObject, Item = item, SubItem = hit.SubItem, ColumnIndex = index, Column = index >= 0 && index < Columns.Count ? Columns[index] as OLVColumn : null };
        }

        protected virtual void OnCellClick(CellEventArgs cell) { }

        protected override void OnMouseClick(MouseEventArgs e)
        {
            base.OnMouseClick(e);
            if (e.Button != MouseButtons.Left) return;
            var cell = HitCell<CellClickEventArgs>(e.Location);
            if (cell?.Column == null) return;
            OnCellClick(cell);
            if (cell.Column.IsButton)
            {
                ButtonClick?.Invoke(this, (CellClickEventArgs)cell);
            }
            else if (cell.Column.Hyperlink && UseHyperlinks && cell.SubItem.Text.Length > 0)
            {
                HyperlinkClicked?.Invoke(this, new HyperlinkClickedEventArgs { ListView = this, Model = cell.Model, Item = cell.Item, SubItem = cell.SubItem, Column = cell.Column, ColumnIndex = cell.ColumnIndex, Url = cell.SubItem.Text });
            }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            var cell = (ToolTipShowingEventArgs)HitCell<ToolTipShowingEventArgs>(e.Location);
            string key = cell == null ? null : cell.Item.Index + ":" + cell.ColumnIndex;
            if (key == _ToolTipCell) return;
            _ToolTipCell = key;
            _CellToolTip.Hide(this);
            if (cell == null || CellToolTipShowing == null) return;
            CellToolTipShowing(this, cell);
            if (!string.IsNullOrEmpty(cell.Text)) _CellToolTip.Show(cell.Text, this, e.X + 12, e.Y + 18, 5000);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing) _CellToolTip.Dispose();
            base.Dispose(disposing);
        }
    }

    public class FastObjectListView : ObjectListView { }

    /// <summary>Rows of a tree: roots, and the children of the expanded rows beneath them, indented.</summary>
    public class TreeListView : ObjectListView
    {
        private readonly HashSet<object> _Expanded = new HashSet<object>();

        public CanExpandGetterDelegate CanExpandGetter { get; set; }
        public ChildrenGetterDelegate ChildrenGetter { get; set; }

        public IEnumerable Roots
        {
            get => Objects;
            set => SetObjects(value);
        }

        private bool CanExpand(object model) => CanExpandGetter != null && ChildrenGetter != null && CanExpandGetter(model);

        protected override IEnumerable<(object Model, int Depth)> GetRows()
        {
            var rows = new List<(object, int)>();
            void Add(object model, int depth)
            {
                rows.Add((model, depth));
                if (!CanExpand(model) || !_Expanded.Contains(model)) return;
                foreach (var child in ChildrenGetter(model) ?? new object[0]) Add(child, depth + 1);
            }
            foreach (var root in Objects) Add(root, 0);
            return rows;
        }

        /// <summary>
        /// The expand state shows as a "+ " or "- " put before the text of the first cell, whereas
        /// TreeListView draws expand glyphs and leaves the text alone. Here the prefix becomes part
        /// of SubItem.Text, so a hyperlink in the first column of an expandable row would carry it
        /// into the Url of HyperlinkClicked.
        /// </summary>
        protected override string GetFirstCellPrefix(OLVListItem item)
        {
            if (!CanExpand(item.RowObject)) return string.Empty;
            return _Expanded.Contains(item.RowObject) ? "- " : "+ ";
        }

        public void Expand(object model) { _Expanded.Add(model); BuildList(); }

        public void Collapse(object model) { _Expanded.Remove(model); BuildList(); }

        public void ExpandAll()
        {
            void Add(object model)
            {
                if (!CanExpand(model) || !_Expanded.Add(model)) return;
                foreach (var child in ChildrenGetter(model) ?? new object[0]) Add(child);
            }
            foreach (var root in Objects) Add(root);
            BuildList();
        }

        public void CollapseAll() { _Expanded.Clear(); BuildList(); }
        public bool IsExpanded(object model) => _Expanded.Contains(model);

        /// <summary>
        /// A left click anywhere in the first cell of an expandable row toggles it, whereas
        /// TreeListView toggles a row only when its expand glyph is clicked.
        /// </summary>
        protected override void OnCellClick(CellEventArgs cell)
        {
            if (cell.ColumnIndex != 0 || !CanExpand(cell.Model)) return;
            if (_Expanded.Contains(cell.Model)) Collapse(cell.Model); else Expand(cell.Model);
        }
    }
}
