/*
 * Builds a combo box on AcDropEdit: the dropdown is an owner-drawn AcComboList inside FPopup, the
 * selection lives only in that list's SelectedIndex, and the edit text mirrors the selected item.
 * Key handlers post UM_INPUTEVENT through BeginInvoke, so the handler runs after the current key
 * has been processed, and then either completes the text to the first prefix match or resolves it
 * to an exact match. Item changes in the list call ItemsChanged, which merges them through
 * FItemsDirty into one posted UM_ITEMSCHANGED that ends in the ItemsUpdated hook. SetItemIndex is
 * the path that commits a selection and raises TextChanged and SelectedIndexChanged only when
 * something actually changed.
 */
using System.Runtime.InteropServices;

namespace Zentevik.Controls;

/// <summary>
/// List box for the dropdown that reports each add, insert, delete or reset of its items to Owner.
/// </summary>
internal class AcComboList : ListBox {

  private const int LB_ADDSTRING = 0x0180;
  private const int LB_INSERTSTRING = 0x0181;
  private const int LB_DELETESTRING = 0x0182;
  private const int LB_RESETCONTENT = 0x0184;

  internal AcComboBox? Owner { get; set; }

  // Mono's list box sends no LB_* messages: clearing the items reports the change itself
  // (the refill follows before the posted notice runs).
  protected override ObjectCollection CreateItemCollection() { return new ComboItems(this); }

  private class ComboItems : ObjectCollection {
    private readonly AcComboList FList;
    public ComboItems(AcComboList list) : base(list) { FList = list; }
    public override void Clear() { base.Clear(); FList.Owner?.ItemsChanged(); }
  }

  protected override void WndProc(ref Message m) {
    // The base runs first, so the owner is told only after the list already holds the change.
    base.WndProc(ref m);
    switch (m.Msg) {
      case LB_ADDSTRING:
      case LB_INSERTSTRING:
      case LB_DELETESTRING:
      case LB_RESETCONTENT:
        Owner?.ItemsChanged();
        break;
    }
  }

}

public class AcComboBox : AcDropEdit {

  private const int UM_INPUTEVENT = 32869;
  private const int UM_ITEMSCHANGED = 32870;

  /// <summary>
  /// List index when the popup opened; ApplyPopup compares against it and CancelPopup restores it.
  /// </summary>
  private int FDropIndex;
  private bool FInputEnabled;
  private ItemKind FItemKind;
  /// <summary>
  /// Set from the first item change until the posted UM_ITEMSCHANGED is handled; further changes in
  /// between post nothing.
  /// </summary>
  private bool FItemsDirty;
  private readonly AcComboList FList;

  public Func<int, Image?>? ItemImage { get; set; }

  /// <summary>
  /// Paints a row: an optional image from ItemImage, scaled to fit, then the display text, both
  /// centred vertically.
  /// </summary>
  private void DrawComboItem(object? sender, DrawItemEventArgs e) {
    e.DrawBackground();
    if (e.Index < 0) { 
      return;
    }
    Rectangle bounds = e.Bounds;
    int textH = TextRenderer.MeasureText(e.Graphics, "Ag", e.Font).Height;
    int x = bounds.Left + 7;
    Image? image = ItemImage?.Invoke(e.Index);
    if (image is not null) {
      // The image is scaled to the row height minus 4, keeping its aspect: a 32x16 image in a
      // 12-pixel row is drawn 16x8, and in a 24-pixel row it keeps 32x16.
      int h = Math.Min(image.Height, bounds.Height - 4);
      int w = image.Width * h / image.Height;
      e.Graphics.DrawImage(image, new Rectangle(x, bounds.Top + ((bounds.Height - h) / 2), w, h));
      x += w + 8;
    }
    TextRenderer.DrawText(e.Graphics, DisplayText(e.Index), e.Font, new Point(x, bounds.Top + ((bounds.Height - textH) / 2)), e.ForeColor, TextFormatFlags.NoPadding);
  }

  // Posted to the control's own message loop: BeginInvoke works where user32 PostMessage is missing (Mono).
  private void PostMessage(nint hWnd, int msg, nint wParam, nint lParam) {
    BeginInvoke(new Action(() => { var m = Message.Create(hWnd, msg, wParam, lParam); WndProc(ref m); }));
  }
  public AcComboBox() {
    FInputEnabled = false;
    FDropIndex = -1;

    FList = new AcComboList {Owner = this, Dock = DockStyle.Fill, BorderStyle = BorderStyle.None, DrawMode = DrawMode.OwnerDrawFixed, IntegralHeight = false};
    FList.DrawItem += DrawComboItem;
    FList.MouseMove += ListMouseMove;
    FList.MouseUp += ListMouseUp;
    FPopup.Controls.Add(FList);
    // Font, item height and scroll position are set again whenever the popup becomes visible, as
    // well as when it is shown.
    FPopup.VisibleChanged += (_, _) => { if (FPopup.Visible) { RestoreListFont(); ScrollToSelection(); } };
    FPopup.Shown += (_, _) => { RestoreListFont(); ScrollToSelection(); };

    ReadOnly = !InputEnabled;
    BackColor = AcStyle.StyleColor(SystemColors.Window);
  }

  /// <summary>
  /// The list is first set back to FDropIndex so that SetItemIndex sees the opening index as the
  /// old one and raises its change events for the row picked in the popup.
  /// </summary>
  protected override void ApplyPopup() {
    int current = FList.SelectedIndex;
    SetListIndex(FDropIndex);
    if (current != FDropIndex) { 
      SetItemIndex(current);
      SelectionChangeCommitted?.Invoke(this, EventArgs.Empty);
    }
  }

  /// <summary>
  /// Hovering moves the list selection (ListMouseMove), so cancelling puts it back without raising
  /// any event.
  /// </summary>
  protected override void CancelPopup() { SetListIndex(FDropIndex); }

  protected override void OnMouseDown(MouseEventArgs e) {
    base.OnMouseDown(e);
    // Without text input, a left press anywhere opens the dropdown.
    if (!InputEnabled && e.Button == MouseButtons.Left) { 
      DropDown();
    }
  }

  protected override void OnLeave(EventArgs e) {
    ResolveText();
    base.OnLeave(e);
  }

  /// <summary>
  /// Item changes made before the handle existed only set FItemsDirty; the notice is posted here
  /// instead.
  /// </summary>
  protected override void OnHandleCreated(EventArgs e) {
    base.OnHandleCreated(e);
    if (FItemsDirty) {
      PostMessage(Handle, UM_ITEMSCHANGED, 0, 0);
    }
  }

  private string DisplayText(int index) {
    // For ikDefault the row shows the item's ToString; otherwise it shows NameFromIndex, while
    // ComboText returns ValueFromIndex.
    return ItemKind == ItemKind.ikDefault ? FList.Items[index]?.ToString() ?? "" : StringListHelper.NameFromIndex(FList.Items, index);
  }

  private int FindExact(string text) {
    for (int i = 0; i < FList.Items.Count; i++) {
      // Exact match ignores case in the current culture; the first matching row wins.
      if (string.Equals(DisplayText(i), text, StringComparison.CurrentCultureIgnoreCase)) { 
        return i;
      }
    }
    return -1;
  }

  private int FindFirst(string text) {
    for (int i = 0; i < FList.Items.Count; i++) {
      string itemText = DisplayText(i);
      // Case-insensitive prefix test: "ber" matches "Berlin", and an empty text matches row 0.
      if (itemText.Length >= text.Length && itemText[..text.Length].ToLower() == text.ToLower()) { 
        return i;
      }
    }
    return -1;
  }

  public string ComboText {
    get {
      int index = ItemIndex;
      return index < 0 ? "" : ItemKind == ItemKind.ikDefault ? Items[index]?.ToString() ?? "" : StringListHelper.ValueFromIndex(Items, index);
    }
    set { SetComboText(value); }
  }

  public int ItemIndex {
    // Reads -1 until the list has a handle; SetListIndex creates the handle first so a selection
    // made there holds.
    get { return FList.IsHandleCreated ? FList.SelectedIndex : -1; }
    set { SetItemIndex(value); }
  }

  public ListBox.ObjectCollection Items { get { return FList.Items; } }

  public int SelectedIndex {
    get { return ItemIndex; }
    set { ItemIndex = value; }
  }

  public object? SelectedItem {
    get {
      int index = ItemIndex;
      return index < 0 || index >= Items.Count ? null : Items[index];
    }
    // An object not in Items gives IndexOf -1 and clears the selection.
    set { ItemIndex = value == null ? -1 : Items.IndexOf(value); }
  }

  public ComboBoxStyle DropDownStyle {
    // DropDown means typing is allowed; any other assigned style turns typing off.
    get { return InputEnabled ? ComboBoxStyle.DropDown : ComboBoxStyle.DropDownList; }
    set { InputEnabled = value == ComboBoxStyle.DropDown; }
  }


  public event EventHandler? SelectedIndexChanged;

  public event EventHandler? SelectionChangeCommitted;

  /// <summary>
  /// Subscribers are forwarded to the CloseUpEvent of AcDropEdit.
  /// </summary>
  public event EventHandler? DropDownClosed { add { CloseUpEvent += value; } remove { CloseUpEvent -= value; } }

  public bool Sorted {
    get { return FList.Sorted; }
    set { FList.Sorted = value; }
  }

  public bool InputEnabled {
    get { return FInputEnabled; }
    set {
      if (value == FInputEnabled) { 
        return;
      }
      FInputEnabled = value;
      ReadOnly = !InputEnabled;
      BackColor = AcStyle.StyleColor(SystemColors.Window);
    }
  }

  public ItemKind ItemKind {
    get { return FItemKind; }
    set {
      FItemKind = value;
      // Changing the kind rewrites the edit text from the current row.
      UpdateText();
    }
  }

  internal void ItemsChanged() {
    // Ignored while a notice is already pending or the control is being disposed.
    if (FItemsDirty || IsDisposed || Disposing) { 
      return;
    }
    FItemsDirty = true;
    if (IsHandleCreated) { 
      PostMessage(Handle, UM_ITEMSCHANGED, 0, 0);
    }
  }

  protected virtual void ItemsUpdated() { }


  protected override void OnKeyDown(KeyEventArgs e) {
    base.OnKeyDown(e);
    if (e.Handled) { 
      return;
    }
    switch (e.KeyCode) {
      case Keys.Up:
      case Keys.Down:
        if (FList.Items.Count > 0) {
          ResolveText();
          // Up at row 0 stays at 0 and Down at the last row stays there; with nothing selected
          // (-1) both keys go to row 0.
          int newIndex = e.KeyCode == Keys.Up ? Math.Max(0, ItemIndex - 1) : Math.Min(FList.Items.Count - 1, ItemIndex + 1);
          e.Handled = true;
          e.SuppressKeyPress = true;
          if (newIndex != ItemIndex) { 
            SetItemIndex(newIndex);
            // AfterPick runs only when the row actually moved; the text is selected either way.
            AfterPick();
          }
          SelectAll();
        }
        break;
      case Keys.Delete:
        // Delete only resolves the text against the list and does not complete it.
        PostMessage(Handle, UM_INPUTEVENT, 0, 0);
        break;
    }
  }

  protected override void OnKeyPress(KeyPressEventArgs e) {
    base.OnKeyPress(e);
    // Printable characters post wParam 1 to complete the text; Backspace, Ctrl+V and Ctrl+X post
    // 0, so removed text is not filled in again.
    if (e.KeyChar >= 32) { 
      PostMessage(Handle, UM_INPUTEVENT, 1, 0);
    } else if (e.KeyChar is (char)8 or (char)22 or (char)24) {
      PostMessage(Handle, UM_INPUTEVENT, 0, 0);
    }
  }

  private void ListMouseMove(object? sender, MouseEventArgs e) {
    // The highlight follows the mouse over the rows.
    int index = FList.IndexFromPoint(e.Location);
    if (index >= 0 && index != FList.SelectedIndex) { 
      FList.SelectedIndex = index;
    }
  }

  private void ListMouseUp(object? sender, MouseEventArgs e) {
    // Only a left release over a row commits the popup.
    if (e.Button == MouseButtons.Left && FList.IndexFromPoint(e.Location) >= 0) {
      CloseUp(true);
    }
  }

  protected override void PreparePopup(out int width, out int height) {
    // Creating the list handle here makes the SelectedIndex set below stick.
    _ = FList.Handle;
    FPopup.Font = Font;
    FList.Font = Font;
    int index = ItemIndex;
    FList.ItemHeight = TextRenderer.MeasureText("Ag", Font).Height + 4;
    SetListIndex(index);
    FDropIndex = index;
    width = Width;
    // Between 1 and 8 rows high plus 2: 3 items of height 20 give 62, an empty list gives 22, and
    // 20 items give 162.
    height = (Math.Min(Math.Max(FList.Items.Count, 1), 8) * FList.ItemHeight) + 2;
    FPopup.ActiveControl = FList;
    ScrollToSelection();
  }

  private void RestoreListFont() {
    if (FList.IsDisposed || FList.Disposing || FPopup.IsDisposed) { 
      return;
    }
    if (!Font.Equals(FList.Font)) { 
      FPopup.Font = Font;
      FList.Font = Font;
    }
    int itemHeight = TextRenderer.MeasureText("Ag", Font).Height + 4;
    if (FList.ItemHeight != itemHeight) { 
      FList.ItemHeight = itemHeight;
    }
  }

  private void ScrollToSelection() {
    if (FList.IsDisposed || FList.Disposing || FPopup.IsDisposed) { 
      return;
    }
    int index = FList.SelectedIndex;
    if (index < 0 || FList.ItemHeight <= 0) { 
      return;
    }
    int visibleRows = Math.Max(1, Math.Min(FList.Items.Count, 8));
    // Puts the selection near the middle: with 20 items and 8 rows, index 10 gives top 6 and index
    // 18 is capped at top 12.
    FList.TopIndex = Math.Max(0, Math.Min(index - (visibleRows / 2), FList.Items.Count - visibleRows));
  }

  /// <summary>
  /// Matches the edit text to a row without raising events: empty text clears it, a row whose text
  /// still matches is kept, otherwise the first exact match or -1 is used.
  /// </summary>
  protected override void ResolveText() {
    if (FList.IsDisposed) { 
      return;
    }
    string text = Text;
    if (text == "") {
      SetListIndex(-1);
    } else if (ItemIndex < 0 || !string.Equals(DisplayText(ItemIndex), text, StringComparison.CurrentCultureIgnoreCase)) {
      SetListIndex(FindExact(text));
    }
  }

  /// <summary>
  /// For ikNameValue the text is looked up as a value; if nothing matches, the index becomes -1 and
  /// the given text is written into the edit anyway.
  /// </summary>
  protected void SetComboText(string text) {
    if (text == "") {
      ItemIndex = -1;
      return;
    }
    switch (ItemKind) {
      case ItemKind.ikDefault:
        ItemIndex = Items.IndexOf(text);
        break;
      case ItemKind.ikNameValue:
        ItemIndex = StringListHelper.IndexofValue(Items, text);
        break;
    }
    if (ItemIndex < 0 && Text != text) { 
      Text = text;
    }
  }

  /// <summary>
  /// The old index and text are taken before the change, and the events are raised only after
  /// FChangeLock is lowered again.
  /// </summary>
  private void SetItemIndex(int index) {
    if (!CanChangeValue()) { 
      return;
    }
    int oldIndex = ItemIndex;
    string oldText = Text;
    ++FChangeLock;
    try {
      SetListIndex(index);
      UpdateText();
    } finally {
      --FChangeLock;
    }

    if (ItemIndex != oldIndex || Text != oldText) { 
      OnTextChanged(EventArgs.Empty);
    }

    if (ItemIndex != oldIndex) { 
      SelectedIndexChanged?.Invoke(this, EventArgs.Empty);
    }
  }

  public virtual void SetItems(IEnumerable<string> items) {
    FList.Items.Clear();
    foreach (string s in items) { 
      FList.Items.Add(s);
    }
  }

  private void SetListIndex(int index) {
    if (FList.IsDisposed) { 
      return;
    }
    _ = FList.Handle;
    // Indexes past the end become -1, meaning no selection.
    if (index >= FList.Items.Count) { 
      index = -1;
    }
    FList.SelectedIndex = index;
  }

  /// <summary>
  /// Completion: after typing "Be" with the caret at 2, a match on "Berlin" sets the text to
  /// "Berlin" and selects "rlin", so the next keystroke overwrites the suggestion.
  /// </summary>
  private void UMInputEvent(nint wParam) {
    if (EditReadOnly) {
      return;
    }
    if (wParam == 0 || Text == "") {
      ResolveText();
    } else {
      int index = FindFirst(Text);
      if (index >= 0) {
        int selStart = SelectionStart;
        SetItemIndex(index);
        SelectionStart = selStart;
        SelectionLength = Text.Length - SelectionStart;
      } else {
        // Without a prefix match only the list selection is cleared; the typed text stays.
        SetListIndex(-1);
      }
    }
  }

  private void UMItemsChanged() {
    FItemsDirty = false;
    ItemsUpdated();
  }

  private void UpdateText() {
    if (ItemIndex < 0) { 
      Text = "";
    } else {
      Text = DisplayText(ItemIndex);
    }
  }

  protected override void WndProc(ref Message m) {
    // The two private messages are handled here and not passed on to the base.
    if (m.Msg == UM_INPUTEVENT) {
      UMInputEvent(m.WParam);
    } else if (m.Msg == UM_ITEMSCHANGED) {
      UMItemsChanged();
    } else {
      base.WndProc(ref m);
    }
  }
}
