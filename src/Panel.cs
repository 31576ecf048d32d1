/*
 * Two user controls drawn over the main form's background. SelfPainted turns on double-buffered
 * user painting and hands its background to MainForm.PaintBack. Registered is a panel for one
 * group of file extensions, keyed by the letter in its Tag. It holds a text box of typed
 * extensions, a checked list built from it, and buttons that refill, check or clear the list,
 * restore the stored state, or save it to AppSettings and associate the checked entries. Its
 * members find children by their position in Controls.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;

class SelfPainted : UserControl {

    public SelfPainted() {
        SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer, true);
    }
    protected override void OnPaintBackground(PaintEventArgs ea) {
        MainForm.PaintBack(ClientRectangle, ea.Graphics);
    }
}

class Registered : UserControl {
    /// <summary>
    /// Modes for the kind argument of SetTypes. AllOrNone has no branch of its own and just applies
    /// the mask passed in.
    /// </summary>
    private const int Store = 0;
    private const int AllOrNone = 1;
    private const int Typed = 2;
    private const int Previous = 3;
    private const int Associations = 4;

    public Registered(string letter) {
        Button forAll = new Button();       MainForm.SetControl(forAll, "ForAll");
        Button setAll = new Button();       MainForm.SetControl(setAll, "SetAll");
        TextBox boxAll = new TextBox();     MainForm.SetControl(boxAll, "BoxAll");
        Button toPrev = new Button();       MainForm.SetControl(toPrev, "ToPrev");
        Button makeIt = new Button();       MainForm.SetControl(makeIt, "MakeIt");
        EventHandler action = new EventHandler(Button_Clicked);
        forAll.Click += action;
        setAll.Click += action;
        toPrev.Click += action;
        makeIt.Click += action;
        CheckedListBox listBox = new CheckedListBox();  listBox.IntegralHeight = false;

        forAll.Parent = this;
        // Assignment runs right to left, so Controls becomes forAll 0, boxAll 1, setAll 2, listBox
        // 3, toPrev 4, makeIt 5; these are the indices every member uses.
        makeIt.Parent = toPrev.Parent = listBox.Parent = setAll.Parent = boxAll.Parent = this;
        setAll.Anchor = AnchorStyles.Top | AnchorStyles.Right;
        toPrev.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
        makeIt.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
        boxAll.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
        listBox.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
        BackColor = Color.Transparent;
        Tag = letter;
    }
    public string Exts {
        get {
            CheckedListBox.ObjectCollection list = ((CheckedListBox)Controls[3]).Items;
            string exts = null;
            for (int i = 0; i < list.Count; i++) {
                exts = Common.AddNext(exts, (string)list[i], ",");
            }
            return exts;
        }
    }
    /// <summary>
    /// One bit per checked row, so rows 0 and 2 give 5. C# masks shift counts to five bits, so row
    /// 32 would set bit 0 again.
    /// </summary>
    public int Bits {
        get {
            CheckedListBox.CheckedIndexCollection bits = ((CheckedListBox)Controls[3]).CheckedIndices;
            int mask = 0;
            for (int i = 0; i < bits.Count; i++) {
                mask |= 1 << bits[i];
            }
            return mask;
        }
    }
    /// <summary>
    /// Store saves types and data in the Tags, and Previous reads them back, so Previous needs an
    /// earlier Store. Typed reads the text box and keeps the checks on rows still typed.
    /// Associations checks each extension that MainForm.Registered reports.
    /// </summary>
    public void SetTypes(string types, int data, int kind) {
        Control.ControlCollection list = Controls;
        CheckedListBox listBox = (CheckedListBox)list[3];
        CheckedListBox.ObjectCollection items = listBox.Items;
        ArrayList checkIt = new ArrayList();
        Control typeBox = list[1];
        bool useTags = (kind == Associations);
        bool useText = (kind == Typed);
        if (kind == Store) {
            listBox.Tag = data;
            typeBox.Tag = types;
        }
        if (kind == Previous) {
            types = (string)typeBox.Tag;
            data = (int)listBox.Tag;
        }
        if (useText) {
            types = typeBox.Text;
            checkIt.AddRange(listBox.CheckedItems);
        }
        items.Clear();

        if (Common.IsEmpty(types)) {
            return;
        }
        // Dots become commas, so ".mp4.avi" becomes ",mp4,avi"; the blank entries this leaves are
        // skipped below.
        types = types.Replace('.', ',').Replace(",,", ",");
        string[] exts = types.Split(",".ToCharArray());
        for (int i = 0; i < exts.Length; i++) {
            string ext = exts[i];
            if (Common.IsEmpty(ext) || items.Contains(ext) || (MainForm.GetPath(ext) == null)) {
                continue;
            }
            // The bit follows the position in the split string: "avi,mkv" with data 2 checks mkv
            // only, and data -1 checks every entry.
            int bit = 1 << i;
            if ((useText && checkIt.Contains(ext))
                || (useTags && MainForm.Registered(ext, false))) {
                data |= bit;
            }
            items.Add(ext, ((data & bit) != 0));
        }
        typeBox.Text = types;
    }
    /// <summary>
    /// Each button's Name must match one of these cases.
    /// </summary>
    private void Button_Clicked(object sender, EventArgs ea) {
        switch (((Control)sender).Name) {
            case "SetAll":
                SetTypes(null, 0, Typed);
                break;
            case "ForAll":
                SetTypes(Exts, Common.HasShift ? 0 : -1, AllOrNone);
                break;
            case "ToPrev":
                SetTypes(Common.HasShift ? Exts : null, 0, Common.HasShift ? Associations : Previous);
                break;
            case "MakeIt":
                string letter = (string)Tag;
                string exts = Exts;
                int data = Bits;
                // An empty list is stored as "-" and no association is made.
                bool remove = Common.IsEmpty(exts);
                string saved = (remove ? "-" : exts);
                string key = letter + "Extensions";
                string prev = AppSettings.GetString(key);
                AppSettings.SetString(letter + "Associated", data.ToString());
                AppSettings.SetString(key, saved);
                // String != compares contents, so only a changed list drops MainForm.fileDialog.
                if (prev != saved) {
                    MainForm.fileDialog = null;
                }
                if (!remove && !Common.HasShift) {
                    MessageBox.Show(
                        MainForm.Associate(exts, data) ? string.Format(MainForm.Associated, exts) : MainForm.CannotMake,
                        MainForm.Caption);
                }
                break;
        }
    }
    /// <summary>
    /// Lays out the children from the font height. For example, line 16 gives air 8 and places the
    /// list 16 + rowHeight + 8 from the top.
    /// </summary>
    protected override void OnParentChanged(EventArgs e) {
        Control.ControlCollection items = Controls;
        Control forAll = items[0];
        Control boxAll = items[1];
        Control setAll = items[2];
        Control toPrev = items[4];
        Control makeIt = items[5];
        Control listBox = items[3];
        // Runs only when the parent changes; later resizes rely on the anchors set in the
        // constructor.
        Size size = ClientSize;
        int height = size.Height;
        int width = size.Width;
        int line = FontHeight;
        int air = line / 2;
        int rowHeight = Math.Max(forAll.Height, boxAll.Height);
        setAll.Top = forAll.Top = boxAll.Top = toPrev.Left = listBox.Left = forAll.Left = line;
        forAll.Width = setAll.Width = boxAll.Height = rowHeight;
        forAll.Height = setAll.Height = rowHeight + (DefaultFont.Height > 13 ? 1 : -1);
        makeIt.Height = toPrev.Height = line + 10;
        toPrev.Top = makeIt.Top = height - line - line - 10;
        listBox.Top = line + rowHeight + air;
        listBox.Width = width - (line * 2);
        toPrev.Width = makeIt.Width = (listBox.Width - air) / 2;
        listBox.Height = toPrev.Top - listBox.Top - air;
        setAll.Left = width - line - rowHeight;
        makeIt.Left = toPrev.Right + air;
        boxAll.Left = line + rowHeight + (air / 2);
        boxAll.Width = width - ((rowHeight + line) * 2) - air;
    }
}
