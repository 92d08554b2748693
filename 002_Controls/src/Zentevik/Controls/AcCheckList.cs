/*
 * Shows a scrollable, bordered list of AcCheckBox rows, one per item, stacked at RowHeight
 * intervals. SetItems disposes every existing box and builds new ones, and each box's Change is
 * passed on as this list's Change with the list as sender. Arrange lays the boxes out by position
 * and runs again on RowHeight changes and client-size changes.
 */
namespace Zentevik.Controls;

public class AcCheckList : AcPanel {
    
  public event EventHandler? Change;

  private readonly List<AcCheckBox> FBoxes = [];
  private int FRowHeight = 20;

  public AcCheckList() {
    AutoScroll = true;
    BorderStyle = BorderStyle.FixedSingle;
    BackColor = AcStyle.GetColor(AcColorType.ctWindow);
    ForeColor = AcStyle.GetColor(AcColorType.ctText);
  }

  public int Count { get { return FBoxes.Count; } }

  public string Item(int AIndex) { return FBoxes[AIndex].Text; }

  public bool Checked(int AIndex) { return FBoxes[AIndex].Checked; }

  public void Check(int AIndex, bool AValue) { FBoxes[AIndex].Checked = AValue; }

  public int RowHeight {
    get { return FRowHeight; }
    set {
      // Heights below 12 are raised to 12, and the rows are laid out again at once.
      FRowHeight = Math.Max(12, value);
      Arrange();
    }
  }

  /// <summary>
  /// Height for a given row count: 5 rows at 20 give 104; zero or negative counts are treated as
  /// one row.
  /// </summary>
  public int HeightFor(int ARows) { return (Math.Max(1, ARows) * FRowHeight) + 4; }

  public void SetItems(IEnumerable<(string Caption, bool Checked)> AItems) {
    SuspendLayout();
    try {
      foreach (AcCheckBox box in FBoxes) {
        box.Dispose();
      }
      FBoxes.Clear();
      // New boxes take the list's current colours; later colour changes on the list are not passed
      // to them.
      foreach ((string caption, bool isChecked) in AItems) {
        AcCheckBox box = new() {
          Parent = this,
          Text = caption,
          Checked = isChecked,
          BackColor = BackColor,
          ForeColor = ForeColor};
        box.Change += (s, e) => { Change?.Invoke(this, EventArgs.Empty); };
        FBoxes.Add(box);
      }
      Arrange();
    } finally {
      ResumeLayout(true);
    }
  }

  private void Arrange() {
    // Starting at AutoScrollPosition.Y, which is zero or negative, keeps the rows in their
    // scrolled place when laid out again.
    int top = AutoScrollPosition.Y;
    int width = ClientSize.Width - 2;
    foreach (AcCheckBox box in FBoxes) {
      // Each row is inset 2 pixels left and 1 top, is 2 pixels shorter than the row pitch, and is
      // at least 10 wide.
      box.SetBounds(2, top + 1, Math.Max(10, width), FRowHeight - 2);
      top += FRowHeight;
    }
  }

  protected override void OnClientSizeChanged(EventArgs e) {
    base.OnClientSizeChanged(e);
    Arrange();
  }
}
