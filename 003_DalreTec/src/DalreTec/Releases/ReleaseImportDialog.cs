/*
 * Lets the user edit a list of part rows for one release, check them and insert them into
 * release_parts. Each grid row carries a PartHistoryEditorData object, and the grid reads and
 * writes its fields through the get and set value callbacks by column index. The grid also draws a
 * status image for each row from its StatusIndex. Execute stores the release id, clears the grid
 * and shows the dialog modally. Validate checks every top-level row against the database and
 * against earlier rows, and the Yes button saves all rows and closes the dialog with
 * DialogResult.Yes.
 */
using System;
using System.Collections.Generic;
using Zentevik.Connector;
using Zentevik.Controls;
using DalreTec.Base;
using static DalreTec.Base.Res;
using System.Data;
using System.Windows.Forms;
using Message = DalreTec.Base.Res.Message;
namespace DalreTec.Releases;
public class ReleaseImportDialog : BaseDialog
{
  /// <summary>
  /// BuildControls must run first because it creates the grid and buttons that the following lines
  /// configure and subscribe to; the column order defined here fixes the indexes 0 to 6 used by
  /// DataGridGetValue and DataGridSetValue.
  /// </summary>
  public ReleaseImportDialog()
  {
    // This call is required by the designer.
    BuildControls();

    DataGrid.Options = TreeGridOptions.toEdit | TreeGridOptions.toGridLines| TreeGridOptions.toHeader| TreeGridOptions.toCheckBox;
    DataGrid.AddColumn(Term.InternalNo,160,DX_DisplayFormat.dfText,0);
    DataGrid.AddColumn(Term.InternalRev,80,DX_DisplayFormat.dfText,0);
    // Only the name column carries the coEdit option.
    DataGrid.AddColumn(Term.Name,240,DX_DisplayFormat.dfText,AcControlOptions.coEdit);
    DataGrid.AddColumn(Term.CustomerNo2,160,DX_DisplayFormat.dfText,0);
    DataGrid.AddColumn(Term.CustomerRev,80,DX_DisplayFormat.dfText,0);
    DataGrid.AddColumn(Term.Replaces,160,DX_DisplayFormat.dfText,0);
    DataGrid.AddColumn(Term.Info,160,DX_DisplayFormat.dfText,0);
    DataGrid.OnGetValue += DataGridGetValue;
    DataGrid.OnSetValue += DataGridSetValue;
    DataGrid.OnGetImageIndex += DataGridGetImageIndex;
    ValidateButton.Click += (_, _) => Validate();
    DeleteRecordButton.Click += (_, _) => DeleteRecord();
    Button1.Click += (_, _) => AddRecord();
    YesButton.Click += (_, _) => YesButtonClick();
  }
  /// <summary>
  /// Returns true only when the dialog closed with DialogResult.Yes, which YesButtonClick sets
  /// after Save has inserted the rows. The release id stored here is used by both Validate and
  /// Save, and clearing the grid drops rows left from an earlier run.
  /// </summary>
  public bool Execute(uint releaseId,string supplierNo,string customerNo)
  {
    _releaseId = releaseId;
    _supplierNo = supplierNo;
    _customerNo = customerNo;
    ValidateButton.Enabled = true;
    Locked = true;
    DataGrid.Clear();
    return ShowDialog() == DialogResult.Yes;
  }
  public string SupplierNo => _supplierNo;
  /// <summary>
  /// Null when no row is focused or the focused row holds another data type.
  /// </summary>
  public PartHistoryEditorData? CurrentData => DataGrid.FocusedNode?.GetData() as PartHistoryEditorData;
  /// <summary>
  /// Appends a top-level row with the given values; OldPartNo, Comment and the status fields keep
  /// their defaults, and LoadedPartNo is stored but not shown in any column.
  /// </summary>
  public PartHistoryEditorData Add(string loadedPartNo,string intPartNo,string intPartRev,string name,string extPartNo,string extPartRev)
  {
    PartHistoryEditorData data = new()
    {
      LoadedPartNo = loadedPartNo,
      IntPartNo = intPartNo,
      IntPartRev = intPartRev,
      PartName = name,
      ExtPartNo = extPartNo,
      ExtPartRev = extPartRev
  };
    DataGrid.AddChild(null,data);
    return data;
  }
  private void AddRecord()
  {
    // New rows are top-level, so the sibling loops in Validate, Save and LoadPartNames visit them.
    DataGrid.AddChild(null,new PartHistoryEditorData());
    Locked = false;
  }
  private void DeleteRecord()
  {
    // Does nothing when no row is focused.
    if (DataGrid.FocusedNode != null)
      DataGrid.DeleteNode(DataGrid.FocusedNode);
  }
  private static void DataGridGetImageIndex(TreeGrid sender,TreeGridNode node,int column,ref int imageIndex)
  {
    // Only column 0 (or a negative column) gets an image; StatusIndex, set by Validate, picks the
    // entry in ImageList1, and -1 shows none.
    imageIndex = column <= 0  && node.GetData() is PartHistoryEditorData data
                   ? data.StatusIndex
                   : -1;
  }
  private static void DataGridGetValue(TreeGrid sender,int column,object? nodeData,ref object? value)
  {
    if (nodeData is not PartHistoryEditorData data)
      return;
    // Indexes follow the AddColumn order in the constructor, e.g. column 5 (Replaces) shows
    // OldPartNo.
    value = column switch
    {
        0 => data.IntPartNo,
        1 => data.IntPartRev,
        2 => data.PartName,
        3 => data.ExtPartNo,
        4 => data.ExtPartRev,
        5 => data.OldPartNo,
        6 => data.Comment,
        _ => null
    };
  }
  private static void DataGridSetValue(TreeGrid sender,int column,object? nodeData,object? value)
  {
    if (nodeData is not PartHistoryEditorData data)
      return;
    // A null value becomes an empty string, which Validate treats as a missing number or name.
    string s = Convert.ToString(value) ?? "";
    // Columns outside 0 to 6 are ignored.
    switch (column)
    {
      case 0: data.IntPartNo = s; break;
      case 1: data.IntPartRev = s; break;
      case 2: data.PartName = s; break;
      case 3: data.ExtPartNo = s; break;
      case 4: data.ExtPartRev = s; break;
      case 5: data.OldPartNo = s; break;
      case 6: data.Comment = s; break;
    }
  }
  public void LoadPartNames()
  {
    // Stops unless the user confirms overwriting.
    if (Dialogs.DX_ShowExclamation(Message.DoYouWantToOverwrite) != DialogResult.Yes)
      return;
    for (TreeGridNode? node = DataGrid.GetFirst(); node != null; node = node.NextSibling)
    {
      if (node.GetData() is PartHistoryEditorData data)
      {
	// Looks up the name in parts by the row's internal number; when null or DBNull comes back, the
	// existing PartName is kept.
	object? name = Connector.GetValue("name","parts","no = " + Zentevik.Connector.Connector.VarToSql(data.IntPartNo));
	if (name != null && name is not DBNull)
	  data.PartName = Convert.ToString(name) ?? "";
      }
    }
    // Repaint needed because names changed outside the grid's edit callbacks.
    DataGrid.Invalidate();
  }
  public void Save()
  {
    // Inserts one release_parts row per top-level row, in grid order, without calling Validate
    // itself; the column name array and the value array must stay in the same order.
    for (TreeGridNode? node = DataGrid.GetFirst(); node != null; node = node.NextSibling)
    {
      if (node.GetData() is PartHistoryEditorData data)
      {
	Connector.DoInsert("release_parts",new[] { "release_id","part_no","revision","name","ext_part_no","ext_part_rev","old_part_no","comment" },
			  new object?[] { _releaseId, data.IntPartNo, data.IntPartRev, data.PartName, data.ExtPartNo, data.ExtPartRev, data.OldPartNo,
					  data.Comment });
      }
    }
  }
  private void YesButtonClick()
  {
    // Nothing is saved unless the user confirms; setting DialogResult on the modal form closes it
    // and makes Execute return true.
    if (Dialogs.DX_ShowExclamation(Message.ApplyChangesAndClose) != DialogResult.Yes)
      return;
    Save();
    DialogResult = DialogResult.Yes;
  }
  /// <summary>
  /// Marks each top-level row with StatusIndex 1 (no message), 2 (messages but no error) or 3
  /// (error) and a StatusComment listing the problems, then returns true when no row has an error.
  /// For example, a row with a new number, a name and no old number gets 1, and the same row
  /// without a name gets 2.
  /// </summary>
  public bool Validate()
  {
    Locked = true;
    // Seeded with the numbers already stored for this release, so rows that would repeat them are
    // flagged.
    HashSet<string> usedNumbers = [];
    // load all currently used numbers
    DataTable table = Connector.OpenQuery("SELECT part_no FROM release_parts WHERE release_id = "+Zentevik.Connector.Connector.VarToSql(_releaseId)+";");
    foreach (DataRow row in table.Rows)
      usedNumbers.Add(Convert.ToString(row[0]) ?? "");
    bool hasError = false;
    for (TreeGridNode? node=DataGrid.GetFirst(); node != null; node = node.NextSibling)
    {
      if (node.GetData() is PartHistoryEditorData data)
      {
	bool isError = false;
	// Reset so that running Validate again does not accumulate messages.
	data.StatusComment = "";
	// check if no number is set
	if (data.IntPartNo == "")
	{
	  isError = true;
	  data.StatusComment += "Keine interne Nummer angegeben. ";
	}
	else if (data.IntPartNo == data.OldPartNo)
	{
	  isError = true;
	  data.StatusComment += "Interne und zu ersetzenden Nummer müssen unterschiedlich sein. ";
	}
	// A missing name adds text but does not set isError, which leads to StatusIndex 2.
	if (data.PartName == "")
	  data.StatusComment += "Keine Bezeichnung angegeben. ";
	// check if number is in current selection
	if (usedNumbers.Contains(data.IntPartNo))
	{
	  // Each row's number is added to usedNumbers after its checks, so the first occurrence passes
	  // and only later duplicates are flagged; empty numbers are added too, so a second empty row
	  // gets both the empty-number and the duplicate message.
	  isError = true;
	  data.StatusComment += "Teilenummer kommt mehrfach vor. ";
	}
	if (data.OldPartNo != "")
	{
	  // The number to replace must exist in parts; a null count is treated as zero.
	  if (Convert.ToInt64(Connector.GetCount("no","parts","no = " + Zentevik.Connector.Connector.VarToSql(data.OldPartNo)) ?? 0) == 0)
	  {
	    isError = true;
	    data.StatusComment += "Zu ersetzende Nummer existiert nicht im System.";
	  }
	}
	// An error outranks a warning: 3 if any error was found, otherwise 2 if any message was added,
	// otherwise 1.
	data.StatusIndex = isError ? 3 : data.StatusComment != "" ? 2 : 1;
	hasError |= isError;
	usedNumbers.Add(data.IntPartNo);
      }
    }
    DataGrid.Invalidate();
    // Locked stays true after a failed check and is cleared after a successful one.
    Locked = hasError;
    return !hasError;
  }

//-----------------------
// Attributes
//-----------------------
    uint _releaseId;
    /// <summary>
    /// _supplierNo and _customerNo are set by Execute; only the supplier number is exposed, through
    /// SupplierNo.
    /// </summary>
    private string _supplierNo = "";
    private string _customerNo = "";

//-----------------------
// Designer Part
//-----------------------
  internal System.Windows.Forms.ImageList? ImageList1;
  internal Zentevik.Controls.AcButton? ValidateButton;
  internal Zentevik.Controls.DPanel? HeaderPanel;
  internal Zentevik.Controls.AcLabel? StatusText;
  internal Zentevik.Controls.AcButton? DeleteRecordButton;
  internal Zentevik.Controls.AcButton? Button1;
  internal Zentevik.Controls.TreeGrid? DataGrid;
  /// <summary>
  /// Creates and lays out all controls. Each visible control is placed in a borderless DPanel named
  /// with a _Margin suffix, whose Padding provides the spacing, and the control itself is docked
  /// Fill inside that panel.
  /// </summary>
  private void BuildControls()
  {
    BuildFooter();
    YesButton.Text = Command.Import;
    // ImageList1
    ImageList1 = ImageLists.Load("dalretec.releases.importdialog.ImageList1");
    //
    // Dialog
    //
    SuspendLayout();
    ClientSize = new System.Drawing.Size(956,484);
    Text = Term.ImportPPAPItems;
    FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
    StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
    // Keeps the current minimum width and sets a minimum height of 424.
    MinimumSize = new System.Drawing.Size(MinimumSize.Width,424);
    // NoButton is hidden, leaving the Yes button, labelled Import, as the confirming action.
    NoButton.Visible = false;
    // ValidateButton
    ValidateButton = new Zentevik.Controls.AcButton
    {
        Name = "ValidateButton"
    };
    ValidateButton.SetBounds(4,4,181,40);
    ValidateButton.Dock = System.Windows.Forms.DockStyle.Fill;
    ValidateButton.Text = Command.Inspect;
    ValidateButton.TabIndex = 3;
    Zentevik.Controls.DPanel component = new Zentevik.Controls.DPanel
    {
        Name = "ValidateButton_Margin",
        Dock = System.Windows.Forms.DockStyle.Left,
        Padding = new System.Windows.Forms.Padding(4,4,4,4),
        Bordered = false
    };
    ((System.Windows.Forms.Control)component).Width = 189;
    ((System.Windows.Forms.Control)component).Height = 48;
    ValidateButton.Dock = System.Windows.Forms.DockStyle.Fill;
    ((System.Windows.Forms.Control)component).Controls.Add(ValidateButton);
    // The validate button sits at the left edge of the footer.
    FooterPanel.Controls.Add(component);
    // HeaderPanel
    HeaderPanel = new Zentevik.Controls.DPanel
    {
        Name = "HeaderPanel"
    };
    HeaderPanel.SetBounds(0,0,956,41);
    HeaderPanel.Dock = System.Windows.Forms.DockStyle.Top;
    HeaderPanel.Bordered = false;
    HeaderPanel.Text = "HeaderPanel";
    HeaderPanel.ShowCaption = false;
    HeaderPanel.TabIndex = 0;
    // StatusText
    StatusText = new Zentevik.Controls.AcLabel
    {
        Name = "StatusText"
    };
    StatusText.SetBounds(102,4,3,15);
    StatusText.AutoSize = false;
    StatusText.Dock = System.Windows.Forms.DockStyle.Fill;
    StatusText.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
    // DeleteRecordButton
    DeleteRecordButton = new Zentevik.Controls.AcButton
    {
        Name = "DeleteRecordButton"
    };
    DeleteRecordButton.SetBounds(45,4,37,33);
    DeleteRecordButton.Dock = System.Windows.Forms.DockStyle.Fill;
    DeleteRecordButton.Text = "-";
    DeleteRecordButton.TabIndex = 0;
    // Button1
    Button1 = new Zentevik.Controls.AcButton
    {
        Name = "Button1"
    };
    Button1.SetBounds(4,4,37,33);
    Button1.Dock = System.Windows.Forms.DockStyle.Fill;
    Button1.Text = "+";
    Button1.TabIndex = 1;
    Zentevik.Controls.DPanel component2 = new Zentevik.Controls.DPanel
    {
        Name = "StatusText_Margin",
        Dock = System.Windows.Forms.DockStyle.Fill,
        Padding = new System.Windows.Forms.Padding(16,4,4,4),
        Bordered = false
    };
    ((System.Windows.Forms.Control)component2).Width = 23;
    ((System.Windows.Forms.Control)component2).Height = 23;
    StatusText.Dock = System.Windows.Forms.DockStyle.Fill;
    ((System.Windows.Forms.Control)component2).Controls.Add(StatusText);
    // Header panels are added with the status text first, then the minus button, then the plus
    // button; with left docking, this add order decides their left-to-right sequence.
    HeaderPanel.Controls.Add(component2);
    Zentevik.Controls.DPanel component3 = new Zentevik.Controls.DPanel
    {
        Name = "DeleteRecordButton_Margin",
        Dock = System.Windows.Forms.DockStyle.Left,
        Padding = new System.Windows.Forms.Padding(2,4,4,4),
        Bordered = false
    };
    ((System.Windows.Forms.Control)component3).Width = 43;
    ((System.Windows.Forms.Control)component3).Height = 41;
    DeleteRecordButton.Dock = System.Windows.Forms.DockStyle.Fill;
    ((System.Windows.Forms.Control)component3).Controls.Add(DeleteRecordButton);
    HeaderPanel.Controls.Add(component3);
    Zentevik.Controls.DPanel component4 = new Zentevik.Controls.DPanel
    {
        Name = "Button1_Margin",
        Dock = System.Windows.Forms.DockStyle.Left,
        Padding = new System.Windows.Forms.Padding(4,4,2,4),
        Bordered = false
    };
    ((System.Windows.Forms.Control)component4).Width = 43;
    ((System.Windows.Forms.Control)component4).Height = 41;
    Button1.Dock = System.Windows.Forms.DockStyle.Fill;
    ((System.Windows.Forms.Control)component4).Controls.Add(Button1);
    HeaderPanel.Controls.Add(component4);
    // DataGrid
    DataGrid = new Zentevik.Controls.TreeGrid
    {
        Name = "DataGrid"
    };
    DataGrid.SetBounds(3,44,950,389);
    DataGrid.Dock = System.Windows.Forms.DockStyle.Fill;
    // The grid draws its status images from ImageList1, indexed by StatusIndex.
    DataGrid.Images = ImageList1;
    DataGrid.TabIndex = 2;
    //
    // DataGrid_Margin
    //
     var component5 = new Zentevik.Controls.DPanel
    {
        Name = "DataGrid_Margin",
        Dock = System.Windows.Forms.DockStyle.Fill,
        Padding = new System.Windows.Forms.Padding(3,3,3,3),
        Bordered = false
    };
    ((System.Windows.Forms.Control)component5).Width = 956;
    ((System.Windows.Forms.Control)component5).Height = 395;
    DataGrid.Dock = System.Windows.Forms.DockStyle.Fill;
    ((System.Windows.Forms.Control)component5).Controls.Add(DataGrid);
    Controls.Add(component5);
    // WinForms docks controls by their z-order, so this sequence of Add and SendToBack calls
    // decides how the header, the footer and the Fill-docked grid panel share the client area.
    FooterPanel.SendToBack();
    Controls.Add(HeaderPanel);
    // Passing false skips forcing an immediate layout pass.
    ResumeLayout(false);

  }
}
