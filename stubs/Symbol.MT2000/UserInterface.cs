// Stand-in for the user interface of the device SDK (Symbol.MT2000.UserInterface), written for
// running the program on a PC with WinForms: not the device's library. Only the members the
// program calls. A ListForm shows a title line, a list and two soft keys (F1 left, F2 right) and
// keeps a stack of screens; each message box prints "MsgBox <title>: <text>" to standard error.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Symbol.MT2000.UserInterface
{
    public static class Config
    {
        public const int LineSpaceWidth = 4;
    }

    public class ListScreen
    {
        protected ListForm listForm;

        public ListScreen(ListForm listForm)
        {
            this.listForm = listForm;
        }

        public virtual void Show()
        {
        }

        public virtual void Done()
        {
        }

        public virtual ListScreen ExecuteListItem(ScrollableListItem item)
        {
            return this;
        }

        public virtual ListScreen LeftSoftKeyPressed()
        {
            return null;
        }

        public virtual ListScreen RightSoftKeyPressed()
        {
            return this;
        }
    }

    public class AboutScreen : ListScreen
    {
        public AboutScreen(ListForm listForm) : base(listForm)
        {
        }
    }

    /// <summary>
    /// The screen form. A handler's result steers: the same screen stays, another one is pushed
    /// and shown, null pops the current one (Done) and shows the one below, or closes the form
    /// when none is left.
    /// </summary>
    public class ListForm : Form
    {
        private Label title = new Label();
        private Button leftKey = new Button();
        private Button rightKey = new Button();
        private ScrollableList list = new ScrollableList();
        private Stack<ListScreen> stack = new Stack<ListScreen>();
        private Dictionary<string, ListScreen> screens = new Dictionary<string, ListScreen>();

        public ListForm()
        {
            ClientSize = new Size(320, 240);
            title.Dock = DockStyle.Top;
            title.Height = 22;
            title.TextAlign = ContentAlignment.MiddleCenter;
            title.BackColor = Color.Navy;
            title.ForeColor = Color.White;
            Panel keys = new Panel();
            keys.Dock = DockStyle.Bottom;
            keys.Height = 26;
            leftKey.Dock = DockStyle.Left;
            rightKey.Dock = DockStyle.Right;
            leftKey.Width = rightKey.Width = 160;
            leftKey.TabStop = rightKey.TabStop = false;
            leftKey.Click += delegate { Steer(Current.LeftSoftKeyPressed()); };
            rightKey.Click += delegate { Steer(Current.RightSoftKeyPressed()); };
            keys.Controls.Add(leftKey);
            keys.Controls.Add(rightKey);
            list.Dock = DockStyle.Fill;
            Controls.Add(list);
            Controls.Add(keys);
            Controls.Add(title);
        }

        public Dictionary<string, ListScreen> Screens
        {
            get { return screens; }
        }

        public ScrollableList List
        {
            get { return list; }
        }

        public string TitleText
        {
            get { return title.Text; }
            set { title.Text = value; }
        }

        public string LeftSoftKeyText
        {
            get { return leftKey.Text; }
            set { leftKey.Text = value; }
        }

        public string RightSoftKeyText
        {
            get { return rightKey.Text; }
            set { rightKey.Text = value; }
        }

        public bool ShowSpinner
        {
            get { return Cursor == Cursors.WaitCursor; }
            set { Cursor = value ? Cursors.WaitCursor : Cursors.Default; }
        }

        public bool HighlightLeftSoftKey
        {
            get { return leftKey.BackColor == SystemColors.Highlight; }
            set { leftKey.BackColor = value ? SystemColors.Highlight : SystemColors.Control; }
        }

        private ListScreen Current
        {
            get { return stack.Peek(); }
        }

        public void PushScreen(ListScreen screen)
        {
            stack.Push(screen);
            screen.Show();
        }

        private void Steer(ListScreen next)
        {
            if (next == Current) return;
            if (next != null)
            {
                PushScreen(next);
                return;
            }
            stack.Pop().Done();
            if (stack.Count == 0) Close();
            else Current.Show();
        }

        /// <summary>
        /// The device's keys: soft keys, selection, Enter, shortcuts and choosers.
        /// </summary>
        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            if (stack.Count == 0) return base.ProcessCmdKey(ref msg, keyData);
            ScrollableListItem item = list.SelectedItem;
            Control edit = item == null ? null : item.EditControl;
            switch (keyData)
            {
                case Keys.F1:
                    Steer(Current.LeftSoftKeyPressed());
                    return true;
                case Keys.F2:
                    Steer(Current.RightSoftKeyPressed());
                    return true;
                case Keys.Up:
                case Keys.Down:
                    list.MoveSelection(keyData == Keys.Down ? 1 : -1);
                    return true;
                case Keys.Enter:
                    Steer(Current.ExecuteListItem(item));
                    return true;
                case Keys.Left:
                case Keys.Right:
                    LineChooser chooser = edit as LineChooser;
                    if (chooser == null) break;
                    chooser.Step(keyData == Keys.Right);
                    return true;
            }
            if (list.ShowShortcuts && edit == null && keyData >= Keys.D0 && keyData <= Keys.D9)
            {
                string shortcut = ((char)('0' + (keyData - Keys.D0))).ToString();
                foreach (ScrollableListItem candidate in list.Items)
                {
                    if (candidate.Shortcut != shortcut) continue;
                    list.SelectedItem = candidate;
                    Steer(Current.ExecuteListItem(candidate));
                    return true;
                }
            }
            return base.ProcessCmdKey(ref msg, keyData);
        }
    }

    /// <summary>
    /// Rows of text split at tabs into the columns; a row's edit control stands in its second
    /// column.
    /// </summary>
    public class ScrollableList : Control
    {
        private const int RowHeight = 20;
        private ScrollableListItems items = new ScrollableListItems();
        private ScrollableListItem selectedItem;
        private int top;

        public ScrollableList()
        {
            SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.Selectable, true);
            BackColor = Color.White;
        }

        public ScrollableListItems Items
        {
            get { return items; }
            set
            {
                Controls.Clear();
                items = value;
                foreach (ScrollableListItem item in items)
                {
                    item.Owner = this;
                    if (item.EditControl == null) continue;
                    string[] parts = item.Text.Split('\t');
                    if (parts.Length > 1 && parts[1].Length > 0) item.EditControl.Text = parts[1];
                    Controls.Add(item.EditControl);
                }
                SelectedItem = items.IndexOf(selectedItem) >= 0 || items.Count == 0 ? selectedItem : items[0];
            }
        }

        /// <summary>
        /// Kept with the items, so it goes with them to the list they are shown in.
        /// </summary>
        public bool ShowShortcuts
        {
            get { return items.ShowShortcuts; }
            set { items.ShowShortcuts = value; Invalidate(); }
        }

        /// <summary>
        /// Selects the row and focuses its edit control; an item of another list is kept until
        /// that list is shown.
        /// </summary>
        public ScrollableListItem SelectedItem
        {
            get { return selectedItem; }
            set
            {
                selectedItem = value;
                int index = items.IndexOf(value);
                if (index < 0) return;
                if (index < top) top = index;
                if ((index + 1 - top) * RowHeight > ClientSize.Height && ClientSize.Height > 0)
                    top = index + 1 - ClientSize.Height / RowHeight;
                LayoutRows();
                if (value.EditControl != null) value.EditControl.Focus();
                else Focus();
            }
        }

        internal void MoveSelection(int step)
        {
            int index = items.IndexOf(selectedItem) + step;
            if (index >= 0 && index < items.Count) SelectedItem = items[index];
        }

        private int FirstColumnWidth
        {
            get { return items.Columns == null || items.Columns.Count < 2 ? ClientSize.Width : items.Columns[0].Width; }
        }

        private void LayoutRows()
        {
            for (int i = 0; i < items.Count; i++)
            {
                Control edit = items[i].EditControl;
                if (edit == null) continue;
                edit.Bounds = new Rectangle(FirstColumnWidth, (i - top) * RowHeight + 1, ClientSize.Width - FirstColumnWidth - 2, RowHeight - 2);
                edit.Visible = i >= top;
            }
            Invalidate();
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            LayoutRows();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            for (int i = top; i < items.Count; i++)
            {
                ScrollableListItem item = items[i];
                Rectangle row = new Rectangle(0, (i - top) * RowHeight, ClientSize.Width, RowHeight);
                bool selected = item == selectedItem;
                if (selected) e.Graphics.FillRectangle(SystemBrushes.Highlight, row);
                Brush brush = selected ? SystemBrushes.HighlightText : SystemBrushes.ControlText;
                string[] parts = item.Text.Split('\t');
                string first = items.ShowShortcuts && item.Shortcut != null ? item.Shortcut + "  " + parts[0] : parts[0];
                e.Graphics.DrawString(first, Font, brush, new RectangleF(Config.LineSpaceWidth, row.Y + 2, FirstColumnWidth, RowHeight));
                if (parts.Length > 1 && item.EditControl == null)
                    e.Graphics.DrawString(parts[1], Font, brush, new RectangleF(FirstColumnWidth, row.Y + 2, ClientSize.Width - FirstColumnWidth, RowHeight));
            }
        }
    }

    public class ScrollableListItems : IEnumerable
    {
        private List<ScrollableListItem> items = new List<ScrollableListItem>();
        private ScrollableListColumns columns;
        internal bool ShowShortcuts;

        public ScrollableListColumns Columns
        {
            get { return columns; }
            set { columns = value; }
        }

        public int Count
        {
            get { return items.Count; }
        }

        public ScrollableListItem this[int index]
        {
            get { return items[index]; }
        }

        public void Add(ScrollableListItem item)
        {
            items.Add(item);
        }

        public void Clear()
        {
            items.Clear();
        }

        public int IndexOf(ScrollableListItem item)
        {
            return items.IndexOf(item);
        }

        public IEnumerator GetEnumerator()
        {
            return items.GetEnumerator();
        }
    }

    public class ScrollableListItem
    {
        private string text;
        internal ScrollableList Owner;

        public ScrollableListItem(string text) : this(text, null, null, null)
        {
        }

        public ScrollableListItem(string text, Image image, Image selectedImage, object tag)
        {
            this.text = text;
            Tag = tag;
        }

        public string Text
        {
            get { return text; }
            set
            {
                text = value;
                if (Owner != null) Owner.Invalidate();
            }
        }

        public string Shortcut;
        public object Tag;
        public Control EditControl;
        public InputValidator Validator;
    }

    public class ScrollableListColumns : List<ScrollableListColumn>
    {
    }

    public class ScrollableListColumn
    {
        public string Header;
        public int Width;
        public StringAlignment Alignment;

        public ScrollableListColumn(string header, int width, StringAlignment alignment)
        {
            Header = header;
            Width = width;
            Alignment = alignment;
        }
    }

    public class LineTextBox : TextBox
    {
        public LineTextBox()
        {
            BorderStyle = BorderStyle.None;
        }
    }

    /// <summary>
    /// Shows its Text between arrows; Left and Right on its row raise DecValue and IncValue.
    /// </summary>
    public class LineChooser : Control
    {
        public event EventHandler IncValue;
        public event EventHandler DecValue;

        public LineChooser()
        {
            SetStyle(ControlStyles.UserPaint | ControlStyles.Selectable, true);
        }

        internal void Step(bool increment)
        {
            EventHandler handler = increment ? IncValue : DecValue;
            if (handler != null) handler(this, EventArgs.Empty);
        }

        protected override void OnTextChanged(EventArgs e)
        {
            base.OnTextChanged(e);
            Invalidate();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            e.Graphics.DrawString("< " + Text + " >", Font, SystemBrushes.ControlText, 0, 1);
        }
    }

    public class MenuDataItem
    {
        public string Text;
        public string Command;
        public Image Image;

        public MenuDataItem(string text, string command, object data, Image image)
        {
            Text = text;
            Command = command;
            Image = image;
        }

        public override string ToString()
        {
            return Text;
        }
    }

    public class MenuDataList : List<MenuDataItem>
    {
        public bool ShowIcons;
        public int SelectedItemIndex;
    }

    public enum LocationCorner
    {
        Top_Left,
        Top_Right,
        Bottom_Left,
        Bottom_Right
    }

    public static class PopupMenu
    {
        /// <summary>
        /// Shows the items modally; returns the one chosen with Enter (or a double click), or
        /// null on Escape.
        /// </summary>
        public static MenuDataItem Show(Control owner, MenuDataList menu, Point location, LocationCorner corner)
        {
            using (Form popup = new Form())
            {
                ListBox box = new ListBox();
                box.Dock = DockStyle.Fill;
                box.IntegralHeight = false;
                box.Items.AddRange(menu.ToArray());
                if (menu.Count > 0) box.SelectedIndex = Math.Min(Math.Max(menu.SelectedItemIndex, 0), menu.Count - 1);
                box.KeyDown += delegate(object sender, KeyEventArgs e)
                {
                    if (e.KeyCode == Keys.Enter) popup.DialogResult = DialogResult.OK;
                    if (e.KeyCode == Keys.Escape) popup.DialogResult = DialogResult.Cancel;
                };
                box.DoubleClick += delegate { popup.DialogResult = DialogResult.OK; };
                popup.Controls.Add(box);
                popup.FormBorderStyle = FormBorderStyle.FixedSingle;
                popup.ControlBox = false;
                popup.ShowInTaskbar = false;
                popup.StartPosition = FormStartPosition.Manual;
                popup.ClientSize = new Size(180, menu.Count * box.ItemHeight + 4);
                Point screen = owner.PointToScreen(location);
                if (corner == LocationCorner.Bottom_Left || corner == LocationCorner.Bottom_Right) screen.Y -= popup.Height;
                if (corner == LocationCorner.Top_Right || corner == LocationCorner.Bottom_Right) screen.X -= popup.Width;
                popup.Location = screen;
                if (popup.ShowDialog(owner) != DialogResult.OK || box.SelectedIndex < 0) return null;
                return menu[box.SelectedIndex];
            }
        }
    }

    public static class MsgBox
    {
        /// <summary>
        /// A modal message, closed by Enter, Escape or its button.
        /// </summary>
        public static void Show(Control owner, string title, string text)
        {
            Console.Error.WriteLine("MsgBox " + title + ": " + text);
            using (Form box = new Form())
            {
                Label label = new Label();
                label.Dock = DockStyle.Fill;
                label.TextAlign = ContentAlignment.MiddleCenter;
                label.Text = text;
                Button ok = new Button();
                ok.Text = "OK";
                ok.Dock = DockStyle.Bottom;
                ok.DialogResult = DialogResult.OK;
                box.Controls.Add(label);
                box.Controls.Add(ok);
                box.Text = title;
                box.AcceptButton = ok;
                box.CancelButton = ok;
                box.ClientSize = new Size(300, 120);
                box.ShowInTaskbar = false;
                box.StartPosition = owner == null ? FormStartPosition.CenterScreen : FormStartPosition.CenterParent;
                if (owner == null) box.ShowDialog();
                else box.ShowDialog(owner);
            }
        }
    }

    /// <summary>
    /// Checks an entry; Validate says whether it is acceptable and leaves the message to the
    /// caller.
    /// </summary>
    public class InputValidator
    {
        protected int maxLength;
        protected string errorMessage;
        protected bool ok;

        public InputValidator(int MaxLength, string Error)
        {
            maxLength = MaxLength;
            errorMessage = Error;
        }

        public virtual bool Validate(string value)
        {
            ok = value == null || value.Length <= maxLength;
            return ok;
        }
    }

    /// <summary>
    /// Accepts digits only, with a value from min to max.
    /// </summary>
    public class UnsignedIntegerValidator : InputValidator
    {
        private int min;
        private int max;

        public UnsignedIntegerValidator(int min, int max, string error) : base(max.ToString().Length, error)
        {
            this.min = min;
            this.max = max;
        }

        public override bool Validate(string value)
        {
            long number;
            ok = value != null && value.Length > 0 && value.Length <= maxLength
                && long.TryParse(value, System.Globalization.NumberStyles.None, null, out number)
                && number >= min && number <= max;
            return ok;
        }
    }
}
