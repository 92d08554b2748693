/*
 * Runs a Windows Forms dialog for booking parts into quarantine and reviewing each part's
 * quarantine history through the base dialog's Connector. Picking a part in PartGrid fills the
 * vendor box and the per-error SummaryGrid, and picking a summary row or a date range reloads the
 * detail rows in QuarantineGrid. Saving writes a quarantine_details row and then inserts or
 * increments the matching quarantines stock row, while the summary context menu reduces that stock
 * and logs the change. PartNo, ErrorNo, SupplierNo, Quantity and Source are not stored but read
 * live from the controls. The part and error lists fill only once SetConnector receives a
 * connector.
 */
using Zentevik;
using Zentevik.Connector;
using Zentevik.Controls;
using DalreTec.Base;
using DalreTec.Module;
using DalreTec.Reports;
using DalreTec.Snapcam;
using MySqlConnector;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.Versioning;
using System.Windows.Forms;

namespace DalreTec.Parts
{
		public class PartQuarantineDialog : DalreTec.Base.BaseDialog
		{
				/// <summary>
				/// Day counts indexed by DateFilterBox.ItemIndex, in the same order as the four
				/// filter items; 0 means LoadHistory adds no date restriction.
				/// </summary>
				private readonly int[] _dateDays;

				private AcMenuItem _printDetailLabel;

				private AcMenuItem _createPhoto;

				private AcMenuItem _removePhoto;

				/// <summary>
				/// Created on first use in ErrorSearchButtonClick and reused for every later
				/// search.
				/// </summary>
				private SelectErrorDialog _errorDialog;

				/// <summary>
				/// Created on first use in CreatePhotoClick and reused for later photos.
				/// </summary>
				private SnapCamDialog _snapCamDialog;

				/// <summary>
				/// The only entry of the summary grid's context menu; WireReturnMenu gives it its
				/// click handler and final text.
				/// </summary>
				private readonly AcMenuItem _returnItem;

				private readonly AcContextMenu _summaryMenu;

				/// <summary>
				/// Icons for QuarantineGrid; OnGetImageIndex picks one per row by the detail's
				/// Action value.
				/// </summary>
				internal ImageList ImageList;

				internal ImageList ButtonImages;

				internal AcButton SaveAndPrintButton;

				internal AcButton SaveButton;

				internal DPanel ScrollBox1;

				internal AcTablePanel LayoutGrid;

				internal AcLabel PartSearchLabel;

				internal AcEdit PartSearchBox;

				internal AcLabel VendorNoLabel;

				internal AcComboBox bxVendor;

				internal AcLabel ErrorNoLabel;

				internal AcLabel QuantityLabel;

				internal AcEdit bxQuantity;

				internal AcLabel CommentBoxLabel;

				internal AcButton ErrorSearch_Button;

				internal AcEdit ErrorSearch_Box;

				internal AcLabel SourceLabel;

				internal DPanel Panel4;

				internal AcCheckBox SourceSortingBox;

				internal AcCheckBox SourceRepairBox;

				internal AcCheckBox SourceOtherBox;

				internal AcEdit CommentBox;

				internal TreeGrid ErrorGrid;

				internal TreeGrid PartGrid;

				internal AcButton ReloadPartsBtn;

				internal DPanel Panel2;

				internal AcLabel Label2;

				internal AcButton ImportButton;

				internal DPanel DetailsPanel;

				internal AcSplitter Splitter1;

				internal DPanel Panel3;

				internal AcLabel TotalQuantityBox;

				internal AcLabel TotalQuantityLabel;

				internal AcLabel Label1;

				internal AcComboBox DateFilterBox;

				internal TreeGrid SummaryGrid;

				internal TreeGrid QuarantineGrid;

				/// <summary>
				/// Raised by SaveData after a successful booking, with this dialog, the part number
				/// and the part's new total quarantine quantity.
				/// </summary>
				public event QuantityChangedHandler OnQuantityChanged;

				/// <summary>
				/// BuildControls must run before anything else that touches controls, because it
				/// creates every internal control field. The return menu item and summary menu are
				/// built before it because they are readonly fields assigned only here.
				/// </summary>
				public PartQuarantineDialog()
				{
						AcMenuItem v = new AcMenuItem();
						v.Text = Res.Command.ReverseBooking;
						_returnItem = v;
						_summaryMenu = new AcContextMenu();
						BuildControls();
						// Part and error lists get two columns each; GridResize later stretches
						// the second one.
						PartGrid.Options = TreeGridOptions.toCheckBox | TreeGridOptions.toRowSelect;
						PartGrid.AddColumn(Res.Term.Code, 160);
						PartGrid.AddColumn(Res.Term.Error, 360);
						ErrorGrid.Options = TreeGridOptions.toCheckBox | TreeGridOptions.toRowSelect;
						ErrorGrid.AddColumn(Res.Term.Code, 80);
						ErrorGrid.AddColumn(Res.Term.Error, 490);
						SummaryGrid.Options = TreeGridOptions.toCheckBox | TreeGridOptions.toRowSelect | TreeGridOptions.toHeader;
						SummaryGrid.AddColumn(Res.Term.Code, 96, DX_DisplayFormat.dfText);
						SummaryGrid.AddColumn(Res.Term.Error, 320);
						SummaryGrid.AddColumn(Res.Term.Quantity4, 64, DX_DisplayFormat.dfInteger);
						QuarantineGrid.Options = TreeGridOptions.toCheckBox | TreeGridOptions.toRowSelect | TreeGridOptions.toHeader;
						QuarantineGrid.AddColumn(Res.Term.Date, 180, DX_DisplayFormat.dfDate);
						QuarantineGrid.AddColumn(Res.Term.Creator, 80);
						QuarantineGrid.AddColumn(Res.Term.Quantity4, 64, DX_DisplayFormat.dfInteger);
						QuarantineGrid.AddColumn(Res.Term.Error, 240);
						QuarantineGrid.AddColumn(Res.Term.Origin, 64);
						QuarantineGrid.AddColumn(Res.Term.Comment, 160);
						QuarantineGrid.AddColumn(Res.Term.Reference, 160);
						// The summary sorts by error code ascending and the history by date
						// (column 0) descending, matching the newest-first ORDER BY in
						// LoadHistory.
						SummaryGrid.SortColumn = 0;
						SummaryGrid.SortDirection = TreeSortDirection.sdAscending;
						QuarantineGrid.SortColumn = 0;
						QuarantineGrid.SortDirection = TreeSortDirection.sdDescending;
						QuarantineGrid.Images = ImageList;
						// Only the date column shows an icon, and its index is the row's Action.
						// The ImageList order must therefore follow the action values stored in
						// quarantine_details.
						QuarantineGrid.OnGetImageIndex += delegate(TreeGrid _, TreeGridNode node, int column, ref int imageIndex)
						{
								imageIndex = ((column != 0) ? (-1) : (node.GetData() is QuarantineDetailData quarantineDetailData ? quarantineDetailData.Action : (-1)));
						};
						// Keeps the second column filling the remaining width after each resize;
						// see GridResize.
						PartGrid.Resize += delegate
						{
								GridResize(PartGrid);
						};
						ErrorGrid.Resize += delegate
						{
								GridResize(ErrorGrid);
						};
						// After each update, a grid with no focused row may focus its first row;
						// see GridStateChange.
						PartGrid.OnUpdated += GridStateChange;
						ErrorGrid.OnUpdated += GridStateChange;
						SummaryGrid.OnUpdated += GridStateChange;
						// The spinner keeps no value of its own. Each step is applied to the
						// number currently in bxQuantity.
						AcUpDown acUpDown = new AcUpDown();
						acUpDown.Orientation = AcUpDownOrientation.udVertical;
						acUpDown.Min = 0;
						acUpDown.Max = 99999;
						acUpDown.Dock = DockStyle.Right;
						acUpDown.Width = 46;
						acUpDown.Position = 500;
						// The change is cancelled, and the text is rewritten, so bxQuantity alone
						// holds the quantity. Example: text "4" with Delta -1 becomes "3". Text
						// "0" with Delta -1 becomes Math.Max(-1, 0) = 0. Unparsable text counts as
						// 0.
						acUpDown.Changing += delegate(object _, AcUpDownChangingEventArgs e)
						{
								e.Cancel = true;
								int result;
								int value = (int.TryParse(bxQuantity.Text, out result) ? result : 0);
								bxQuantity.Text = Math.Max(value + e.Delta, 0).ToString();
								Validate();
						};
						// Both controls share the text box's parent. BringToFront moves bxQuantity
						// to the front of the z-order, so the right-docked spinner docks first and
						// the filling text box takes the remaining width.
						bxQuantity.Parent.Controls.Add(acUpDown);
						bxQuantity.BringToFront();
						acUpDown.Dock = DockStyle.Right;
						// Blocks typed characters other than digits and control keys such as
						// Backspace, so signs and letters cannot be typed.
						bxQuantity.KeyPress += delegate(object _, KeyPressEventArgs e)
						{
								if (!char.IsControl(e.KeyChar) && !char.IsDigit(e.KeyChar))
								{
										e.Handled = true;
								}
						};
						AcContextMenu acContextMenu = new AcContextMenu();
						AcMenuItem v2 = new AcMenuItem();
						v2.Text = Res.Term.Print;
						_printDetailLabel = v2;
						AcMenuItem v3 = new AcMenuItem();
						v3.Text = Res.Term.TakePhoto;
						_createPhoto = v3;
						AcMenuItem v4 = new AcMenuItem();
						v4.Text = Res.Term.RemovePhoto;
						_removePhoto = v4;
						// Prints a label for the focused history row using that row's date, user
						// and error, with the part currently focused in PartGrid.
						_printDetailLabel.Click += delegate
						{
								if (DetailData != null)
								{
										PrintLabel(DetailData.DateCreated, DetailData.UserName, PartNo, DetailData.ErrorNo);
								}
						};
						_createPhoto.Click += delegate
						{
								CreatePhotoClick();
						};
						_removePhoto.Click += delegate
						{
								RemovePhotoClick();
						};
						acContextMenu.Items.AddRange(new ToolStripItem[5]
						{
				_printDetailLabel,
				new AcMenuSeparator(),
				_createPhoto,
				new AcMenuSeparator(),
				_removePhoto
						});
						// Items are enabled again each time the menu opens. Printing needs any
						// focused history row, and photo capture needs a row whose Action is 0.
						// Removal follows the same rule as capture.
						acContextMenu.Opening += delegate
						{
								_printDetailLabel.Enabled = DetailData != null;
								_createPhoto.Enabled = DetailData != null && DetailData.Action == 0;
								_removePhoto.Enabled = _createPhoto.Enabled;
						};
						QuarantineGrid.ContextMenuStrip = acContextMenu;
						// The order of these four items must match _dateDays, because LoadHistory
						// maps the selected index straight into that array.
						DateFilterBox.Items.Add(Res.Term.All);
						DateFilterBox.Items.Add(Res.Term.Last7Days);
						DateFilterBox.Items.Add(Res.Term.Last60Days);
						DateFilterBox.Items.Add(Res.Term.Last365Days);
						DateFilterBox.ItemIndex = 0;
						DateFilterBox.TextChanged += delegate
						{
								LoadHistory();
						};
						_dateDays = new int[4]
						{
				0,
				7,
				60,
				365
						};
						// Selection changes chain onward: a new part reloads vendors, summary and
						// button state; a summary row reloads the history; an error row only
						// revalidates.
						PartGrid.OnChange += delegate
						{
								PartGridChange();
						};
						ErrorGrid.OnChange += delegate
						{
								Validate();
						};
						SummaryGrid.OnChange += delegate
						{
								LoadHistory();
						};
						// Delegate.Combine appends each value provider to any handler the grid
						// already has instead of replacing it.
						QuarantineGrid.OnGetValue = (TreeGridGetValueEvent)Delegate.Combine(QuarantineGrid.OnGetValue, new TreeGridGetValueEvent(QuarantineGridGetValue));
						PartGrid.OnGetValue = (TreeGridGetValueEvent)Delegate.Combine(PartGrid.OnGetValue, new TreeGridGetValueEvent(PartGridGetValue));
						ErrorGrid.OnGetValue = (TreeGridGetValueEvent)Delegate.Combine(ErrorGrid.OnGetValue, new TreeGridGetValueEvent(ErrorGridGetValue));
						SummaryGrid.OnGetValue = (TreeGridGetValueEvent)Delegate.Combine(SummaryGrid.OnGetValue, new TreeGridGetValueEvent(SummaryGridGetValue));
						// Typing in either search box filters its grid and drops the current
						// selection; see FilterPartsList and FilterErrorList.
						PartSearchBox.TextChanged += delegate
						{
								FilterPartsList();
						};
						ErrorSearch_Box.TextChanged += delegate
						{
								FilterErrorList();
						};
						bxVendor.TextChanged += delegate
						{
								Validate();
						};
						bxQuantity.TextChanged += delegate
						{
								Validate();
						};
						CommentBox.TextChanged += delegate
						{
								Validate();
						};
						// The three source check boxes act as one choice, and SourceClick unchecks
						// the other two.
						SourceSortingBox.Click += delegate
						{
								SourceClick(SourceSortingBox);
						};
						SourceRepairBox.Click += delegate
						{
								SourceClick(SourceRepairBox);
						};
						SourceOtherBox.Click += delegate
						{
								SourceClick(SourceOtherBox);
						};
						// Stamps the booking with the current time, then resets the per-booking
						// inputs while the part and vendor stay selected.
						SaveButton.Click += delegate
						{
								SaveData(DateTime.Now);
								ClearInputs();
						};
						SaveAndPrintButton.Click += delegate
						{
								SaveAndPrintClick();
						};
						// Refills PartGrid from the database and reapplies the current search
						// text, which also clears the selection.
						ReloadPartsBtn.Click += delegate
						{
								FillPartGrid();
								FilterPartsList();
						};
						ErrorSearch_Button.Click += delegate
						{
								ErrorSearchButtonClick();
						};
						WireReturnMenu();
				}

				/// <summary>
				/// The focused history row's data, or null when nothing is focused or the node
				/// holds another data type.
				/// </summary>
				private QuarantineDetailData DetailData
				{
						get
						{
								return QuarantineGrid.FocusedNode?.GetData() as QuarantineDetailData;
						}
				}

				/// <summary>
				/// Stretches the second column over the width the first one leaves. Example: a
				/// client width of 500 with column 0 at 160 gives 340. A width of 150 would give
				/// -10, so Math.Max keeps 20. Grids with a single column are left as they are.
				/// </summary>
				private static void GridResize(TreeGrid grid)
				{
						if (grid.Columns.Count > 1)
						{
								grid.Columns[1].Width = Math.Max(20, grid.ClientSize.Width - grid.Columns[0].Width);
						}
				}

				/// <summary>
				/// When nothing is focused, this focuses and selects the first visible row.
				/// SummaryGrid does this always; other grids do it only when exactly one row is
				/// visible, so a search narrowed to one part or error selects it without a click.
				/// </summary>
				private void GridStateChange(TreeGrid sender)
				{
						if (sender.FocusedNode == null && (sender == SummaryGrid || sender.VisibleCount == 1))
						{
								TreeGridNode treeGridNode = sender.GetFirstVisible();
								if (treeGridNode != null)
								{
										sender.FocusedNode = treeGridNode;
										sender.SetSelected(treeGridNode, true);
								}
						}
				}

				/// <summary>
				/// The chosen error number goes into the search box, whose TextChanged handler then
				/// filters ErrorGrid. Cancelling the dialog leaves the box unchanged.
				/// </summary>
				private void ErrorSearchButtonClick()
				{
						if (_errorDialog == null)
						{
								_errorDialog = new SelectErrorDialog
								{
										Connector = base.Connector,
										SettingsFile = base.SettingsFile
								};
						}
						if (_errorDialog.Execute())
						{
								ErrorSearch_Box.Text = _errorDialog.ErrorNo;
						}
				}

				/// <summary>
				/// Photo folder under the settings' network path, created on every access if it is
				/// missing. With no settings or a null path, Path.Combine yields a folder relative
				/// to the current working directory.
				/// </summary>
				private string SnapDir
				{
						get
						{
								string text = Path.Combine(base.SettingsFile?.NetworkPath ?? "", "snaps", "quarantine");
								Directory.CreateDirectory(text);
								return text;
						}
				}

				/// <summary>
				/// Builds the photo file name from the booking time to the second plus the user
				/// name. This pairing is the only link between a history row and its photo, so
				/// CreatePhotoClick and RemovePhotoClick must build it the same way.
				/// </summary>
				private string SnapName(QuarantineDetailData d)
				{
						return d.DateCreated.ToString("yyyy-MM-dd_HH-mm-ss") + "_" + d.UserName;
				}

				/// <summary>
				/// Works on the row focused when the menu was used. Only a Yes or OK result from
				/// the camera dialog saves the snapshot, as JPEG under SnapDir.
				/// </summary>
				private void CreatePhotoClick()
				{
						QuarantineDetailData quarantineDetailData = DetailData;
						if (quarantineDetailData == null)
						{
								return;
						}
						if (_snapCamDialog == null)
						{
								_snapCamDialog = new SnapCamDialog();
						}
						DialogResult dialogResult = _snapCamDialog.ShowDialog(this);
						if (dialogResult != DialogResult.Yes && dialogResult != DialogResult.OK)
						{
								return;
						}
						_snapCamDialog.SnapShot.Save(Path.Combine(SnapDir, SnapName(quarantineDetailData) + ".jpg"), System.Drawing.Imaging.ImageFormat.Jpeg);
				}

				/// <summary>
				/// Deletes the focused row's photo after a Yes confirmation, while No and Cancel
				/// both abort. The success message appears only when a file was found and deleted.
				/// </summary>
				private void RemovePhotoClick()
				{
						QuarantineDetailData quarantineDetailData = DetailData;
						if (quarantineDetailData != null && MessageBox.Show(Res.Message.DoYouReallyWantTo, "", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Warning) == DialogResult.Yes)
						{
								string text = Path.Combine(SnapDir, SnapName(quarantineDetailData) + ".jpg");
								if (File.Exists(text))
								{
										File.Delete(text);
										MessageBox.Show(Res.Term.PhotoWasRemoved, "", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
								}
						}
				}

				/// <summary>
				/// A failed print is only reported in a message box, so callers carry on either
				/// way.
				/// </summary>
				private void PrintLabel(DateTime dateStamp, string userName, string partNo, string errorNo)
				{
						if (!DalretecReports.PrintLabel(base.Connector, base.SettingsFile, 386u, dateStamp, userName, partNo, errorNo))
						{
								MessageBox.Show(Res.Message.TheLabelCouldNotBe, "Fehlermeldung", MessageBoxButtons.OK, MessageBoxIcon.Hand);
						}
				}

				/// <summary>
				/// A non-empty part number that differs from the search text is written into the
				/// search box, which filters PartGrid before the dialog shows. The result is true
				/// for Yes or OK and false for anything else.
				/// </summary>
				public bool Execute(string partNo)
				{
						if (partNo != "" && partNo != PartSearchBox.Text)
						{
								PartSearchBox.Text = partNo;
						}
						DialogResult dialogResult = ShowDialog();
						Close();
						if (dialogResult != DialogResult.Yes)
						{
								return dialogResult == DialogResult.OK;
						}
						return true;
				}

				/// <summary>
				/// PartNo and ErrorNo are empty strings when the matching grid has no focused row.
				/// </summary>
				public string PartNo => GetPartNo();

				public string ErrorNo => GetErrorNo();

				/// <summary>
				/// Empty or non-numeric text reads as 0, which Validate treats as not savable.
				/// </summary>
				public int Quantity
				{
						get
						{
								int result;
								if (!int.TryParse(bxQuantity.Text, out result))
								{
										return 0;
								}
								return result;
						}
				}

				/// <summary>
				/// Returns 0, 1 or 2 for the checked source box, tested in that order, and -1 when
				/// none is checked.
				/// </summary>
				public int Source
				{
						get
						{
								if (SourceSortingBox.Checked)
								{
										return 0;
								}
								if (SourceRepairBox.Checked)
								{
										return 1;
								}
								if (!SourceOtherBox.Checked)
								{
										return -1;
								}
								return 2;
						}
				}

				/// <summary>
				/// FillVendorBox builds each item as number, space, name, so the text before the
				/// first space is the supplier number. Example: "V17 Northside" gives "V17". Text
				/// without a space gives "", which keeps saving disabled.
				/// </summary>
				public string SupplierNo
				{
						get
						{
								string text = bxVendor.Text;
								int num = text.IndexOf(' ');
								if (num >= 0)
								{
										return text.Substring(0, num);
								}
								return "";
						}
				}

				/// <summary>
				/// Parts and errors load only once a non-null connector arrives, because both fill
				/// methods query through it.
				/// </summary>
				protected override void SetConnector(Connector connector)
				{
						base.SetConnector(connector);
						if (connector != null)
						{
								FillPartGrid();
								FillErrorGrid();
						}
				}

				/// <summary>
				/// Resets only the per-booking fields. Part, vendor and filters stay, so the next
				/// booking for the same part needs only a new error, quantity and source.
				/// </summary>
				private void ClearInputs()
				{
						SourceSortingBox.Checked = (SourceRepairBox.Checked = (SourceOtherBox.Checked = false));
						ErrorGrid.FocusedNode = null;
						bxQuantity.Text = "0";
						CommentBox.Text = "";
						Validate();
				}

				/// <summary>
				/// Checking one box clears the other two. Unchecking simply leaves none checked,
				/// which makes Source -1 and disables saving.
				/// </summary>
				private void SourceClick(AcCheckBox clicked)
				{
						if (clicked.Checked)
						{
								if (clicked != SourceSortingBox)
								{
										SourceSortingBox.Checked = false;
								}
								if (clicked != SourceRepairBox)
								{
										SourceRepairBox.Checked = false;
								}
								if (clicked != SourceOtherBox)
								{
										SourceOtherBox.Checked = false;
								}
						}
						Validate();
				}

				private TreeGridNode AddQuarantine(QuarantineDetailData data)
				{
						return QuarantineGrid.AddChild(null, data);
				}

				private TreeGridNode AddSummary(string errorNo, string description, int quantity)
				{
						return SummaryGrid.AddChild(null, new QuarantineSummaryData
						{
								ErrorNo = errorNo,
								ErrorText = description,
								Quantity = quantity
						});
				}

				/// <summary>
				/// Loads active error catalogue entries of one node type, ordered by number, as the
				/// rows of ErrorGrid.
				/// </summary>
				private void FillErrorGrid()
				{
						ErrorGrid.Clear();
						foreach (DataRow row in base.Connector.OpenQuery("SELECT errors.no, errors.name FROM errors WHERE (errors.active <> 0) AND (errors.node_type = " + Connector.VarToSql(1) + ") ORDER BY errors.no;").Rows)
						{
								ErrorGrid.AddChild(null, new QuarantineErrorData
								{
										ErrorNo = (Convert.ToString(row[0]) ?? ""),
										ErrorName = (Convert.ToString(row[1]) ?? "")
								});
						}
				}

				/// <summary>
				/// GROUP BY parts.no collapses a part linked to several companies into a single
				/// row.
				/// </summary>
				private void FillPartGrid()
				{
						PartGrid.Clear();
						foreach (DataRow row in base.Connector.OpenQuery("SELECT parts.no, parts.name FROM parts INNER JOIN part_companies ON parts.no = part_companies.part_no WHERE (parts.status = " + Connector.VarToSql(1) + ") AND (part_companies.relation <> " + Connector.VarToSql(1) + ") AND (part_companies.active <> 0) GROUP BY parts.no ORDER BY parts.no;").Rows)
						{
								PartGrid.AddChild(null, new QuarantinePartData
								{
										PartNo = (Convert.ToString(row[0]) ?? ""),
										PartName = (Convert.ToString(row[1]) ?? "")
								});
						}
				}

				/// <summary>
				/// The box is always emptied first. With no part selected or no connector,
				/// SupplierNo becomes "" and saving stays disabled; when vendors are found, the
				/// first one is preselected.
				/// </summary>
				private void FillVendorBox()
				{
						bxVendor.Items.Clear();
						if (!(PartNo == "") && base.Connector != null)
						{
								foreach (DataRow row in base.Connector.OpenQuery("SELECT companies.no, companies.name FROM companies INNER JOIN part_companies ON companies.no = part_companies.company_no WHERE (part_companies.part_no = " + Connector.VarToSql(PartNo) + ") AND (part_companies.relation <> " + Connector.VarToSql(1) + ") AND (part_companies.active > 0);").Rows)
								{
										bxVendor.Items.Add(Convert.ToString(row[0]) + " " + Convert.ToString(row[1]));
								}
								if (bxVendor.Items.Count > 0)
								{
										bxVendor.ItemIndex = 0;
								}
						}
				}

				/// <summary>
				/// Order matters here. The vendor box must hold the new part's vendors before
				/// Validate reads SupplierNo, and LoadSummary reads PartNo from the newly focused
				/// row.
				/// </summary>
				private void PartGridChange()
				{
						FillVendorBox();
						LoadSummary();
						Validate();
				}

				/// <summary>
				/// Both buttons are disabled and the focus is dropped before filtering, so no
				/// booking is made against a part the new filter may hide. SummaryGrid loses focus
				/// too, since its rows belong to the previous part.
				/// </summary>
				private void FilterPartsList()
				{
						SaveButton.Enabled = false;
						SaveAndPrintButton.Enabled = false;
						PartGrid.FocusedNode = null;
						PartGrid.ClearSelection();
						SummaryGrid.FocusedNode = null;
						PartGrid.Filter = PartSearchBox.Text;
				}

				/// <summary>
				/// Same as FilterPartsList for the error list: the buttons stay off until a new
				/// error is chosen and Validate runs.
				/// </summary>
				private void FilterErrorList()
				{
						SaveButton.Enabled = false;
						SaveAndPrintButton.Enabled = false;
						ErrorGrid.FocusedNode = null;
						ErrorGrid.ClearSelection();
						ErrorGrid.Filter = ErrorSearch_Box.Text;
				}

				private string GetPartNo()
				{
						QuarantinePartData quarantinePartData = PartGrid.FocusedNode?.GetData() as QuarantinePartData;
						if (quarantinePartData == null)
						{
								return "";
						}
						return quarantinePartData.PartNo;
				}

				private string GetErrorNo()
				{
						QuarantineErrorData quarantineErrorData = ErrorGrid.FocusedNode?.GetData() as QuarantineErrorData;
						if (quarantineErrorData == null)
						{
								return "";
						}
						return quarantineErrorData.ErrorNo;
				}

				/// <summary>
				/// Rebuilds SummaryGrid with an "Alle" row first, then one row per quarantines
				/// record with a positive quantity, and sums those quantities into
				/// TotalQuantityBox. Example: records of 4 and 6 give a total of 10, and the "Alle"
				/// row adds 0.
				/// </summary>
				private void LoadSummary()
				{
						int num = 0;
						TotalQuantityBox.Text = "0";
						using (DataTable dataTable = base.Connector.OpenQuery("SELECT quarantines.error_no, errors.name, quarantines.quantity FROM quarantines RIGHT JOIN errors ON quarantines.error_no = errors.no WHERE quarantines.part_no = " + Connector.VarToSql(PartNo) + " AND quarantines.quantity > 0;"))
						{
								SummaryGrid.Clear();
								// This row's empty ErrorNo makes LoadHistory skip the error
								// filter. Its ErrorText is what WireReturnMenu checks to disable
								// the write-off entry.
								AddSummary("", "Alle", 0);
								foreach (DataRow dataRow in dataTable.Rows)
								{
										int num2 = ((dataRow[2] is DBNull) ? 0 : Convert.ToInt32(dataRow[2]));
										AddSummary(Convert.ToString(dataRow[0]) ?? "", Convert.ToString(dataRow[1]) ?? "", num2);
										num += num2;
								}
						}
						// The label is the only place the total is kept; SaveData parses it back
						// to report the new total.
						TotalQuantityBox.Text = num.ToString();
				}

				/// <summary>
				/// The history is cleared first, so it stays empty when there is no connector or no
				/// focused part.
				/// </summary>
				private void LoadHistory()
				{
						QuarantineGrid.Clear();
						if (base.Connector == null || PartNo == "")
						{
								return;
						}
						string text = "";
						QuarantineSummaryData quarantineSummaryData = SummaryGrid.FocusedNode?.GetData() as QuarantineSummaryData;
						// Extra conditions are appended to the WHERE clause. An error filter is
						// added unless nothing or the "Alle" row (empty ErrorNo) is focused in the
						// summary.
						if (quarantineSummaryData != null && quarantineSummaryData.ErrorNo != "")
						{
								text += " AND (quarantine_details.error_no LIKE " + Connector.VarToSql(quarantineSummaryData.ErrorNo) + ") ";
						}
						// Math.Max maps ItemIndex -1 to the "All" entry. Example: index 2 gives
						// 60, so only rows dated on or after today minus 60 days appear. Index 0
						// gives 0 and adds no date condition.
						int num = _dateDays[Math.Max(0, DateFilterBox.ItemIndex)];
						if (num > 0)
						{
								text = text + " AND (quarantine_details.date >= " + Connector.VarToSql(DateTime.Today.AddDays(-num)) + ") ";
						}
						// error_text joins the error number and its catalogue name with " - " for
						// display in the history.
						DataTable dataTable = base.Connector.OpenQuery("SELECT quarantine_details.*, CONCAT_WS(\" - \", error_no, (SELECT errors.name FROM errors WHERE (errors.no = quarantine_details.error_no))) AS error_text, companies.name FROM quarantine_details RIGHT JOIN companies ON quarantine_details.supplier_no = companies.no WHERE (quarantine_details.part_no = " + Connector.VarToSql(PartNo) + ") " + text + "ORDER BY quarantine_details.date DESC;");
						try
						{
								foreach (DataRow dataRow in dataTable.Rows)
								{
										// Null columns turn into defaults: MinValue for the date,
										// 0 for quantity, action and type, -1 for source and empty
										// strings for text.
										AddQuarantine(new QuarantineDetailData
										{
												DateCreated = ((dataRow["date"] is DBNull) ? DateTime.MinValue : Convert.ToDateTime(dataRow["date"])),
												UserName = (Convert.ToString(dataRow["user_name"]) ?? ""),
												Quantity = ((dataRow["quantity"] is DBNull) ? 0 : Convert.ToInt32(dataRow["quantity"])),
												Action = ((dataRow["action"] is DBNull) ? 0 : Convert.ToInt32(dataRow["action"])),
												Category = ((dataRow["type"] is DBNull) ? 0 : Convert.ToInt32(dataRow["type"])),
												ErrorNo = (Convert.ToString(dataRow["error_no"]) ?? ""),
												ErrorText = (Convert.ToString(dataRow["error_text"]) ?? ""),
												Source = ((dataRow["source"] is DBNull) ? (-1) : Convert.ToInt32(dataRow["source"])),
												Comment = (Convert.ToString(dataRow["comment"]) ?? ""),
												ReferenceNo = (Convert.ToString(dataRow["reference_no"]) ?? "")
										});
								}
						}
						finally
						{
								dataTable.Dispose();
						}
				}

				/// <summary>
				/// Both save buttons need a supplier, a focused error, a positive quantity and a
				/// checked source. The part is not tested directly, but SupplierNo is empty without
				/// one.
				/// </summary>
				private void Validate()
				{
						SaveButton.Enabled = SupplierNo != "" && ErrorNo != "" && Quantity > 0 && Source > -1;
						SaveAndPrintButton.Enabled = SaveButton.Enabled;
				}

				/// <summary>
				/// Inserts the booking into quarantine_details, then adds its quantity to the
				/// quarantines row for the same part, error and supplier, creating that row when
				/// none exists. Example: a stock of 5 plus a booking of 3 gives 8. Without a part
				/// or connector it returns false and writes nothing; a failed detail insert shows
				/// an error and also returns false.
				/// </summary>
				public bool SaveData(DateTime dateStamp)
				{
						if (PartNo == "" || base.Connector == null)
						{
								return false;
						}
						if (!base.Connector.DoInsert("quarantine_details", new string[8]
						{
				"date",
				"part_no",
				"supplier_no",
				"error_no",
				"quantity",
				"user_name",
				"source",
				"comment"
						}, new object[8]
						{
				dateStamp,
				PartNo,
				SupplierNo,
				ErrorNo,
				Quantity,
				base.Connector.UserName,
				Source,
				CommentBox.Text
						}))
						{
								Dialogs.DX_ShowError(Res.Message.TheBookingCouldNotBe);
								return false;
						}
						string text = "(part_no = " + Connector.VarToSql(PartNo) + ") AND (error_no = " + Connector.VarToSql(ErrorNo) + ") AND (supplier_no = " + Connector.VarToSql(SupplierNo) + ")";
						// A null count from GetCount is treated as no existing row.
						if (Convert.ToInt64(base.Connector.GetCount("*", "quarantines", text) ?? 0L) == 0L)
						{
								base.Connector.DoInsert("quarantines", new string[4]
								{
					"part_no",
					"supplier_no",
					"error_no",
					"quantity"
								}, new object[4]
								{
					PartNo,
					SupplierNo,
					ErrorNo,
					Quantity
								});
						}
						else
						{
								base.Connector.DoSql("UPDATE quarantines SET quantity = quantity + " + Connector.VarToSql(Quantity) + " WHERE " + text + ";");
						}
						// The totals are refreshed first, so OnQuantityChanged reports a total
						// that includes this booking.
						LoadSummary();
						this.OnQuantityChanged?.Invoke(this, PartNo, (!int.TryParse(TotalQuantityBox.Text, out var result)) ? 0 : result);
						return true;
				}

				/// <summary>
				/// One timestamp is both saved and printed, so the label carries the exact date of
				/// the stored row. Printing and clearing happen only after SaveData returns true.
				/// </summary>
				private void SaveAndPrintClick()
				{
						DateTime now = DateTime.Now;
						if (SaveData(now))
						{
								PrintLabel(now, base.Connector.UserName, PartNo, ErrorNo);
								ClearInputs();
						}
				}

				/// <summary>
				/// Column indexes follow the AddColumn order in the constructor. Data of another
				/// type leaves value untouched, and unknown columns get null.
				/// </summary>
				private static void ErrorGridGetValue(TreeGrid sender, int column, object nodeData, ref object value)
				{
						if (!(nodeData is QuarantineErrorData quarantineErrorData))
						{
								return;
						}
						switch (column)
						{
								case 0:
										value = quarantineErrorData.ErrorNo;
										break;
								case 1:
										value = quarantineErrorData.ErrorName;
										break;
								default:
										value = null;
										break;
						}
				}

				/// <summary>
				/// Same column mapping as ErrorGridGetValue, for part number and name.
				/// </summary>
				private static void PartGridGetValue(TreeGrid sender, int column, object nodeData, ref object value)
				{
						if (!(nodeData is QuarantinePartData quarantinePartData))
						{
								return;
						}
						switch (column)
						{
								case 0:
										value = quarantinePartData.PartNo;
										break;
								case 1:
										value = quarantinePartData.PartName;
										break;
								default:
										value = null;
										break;
						}
				}

				/// <summary>
				/// Column 2 returns the integer quantity, which the grid formats with its integer
				/// display format.
				/// </summary>
				private static void SummaryGridGetValue(TreeGrid sender, int column, object nodeData, ref object value)
				{
						if (!(nodeData is QuarantineSummaryData quarantineSummaryData))
						{
								return;
						}
						switch (column)
						{
								case 0:
										value = quarantineSummaryData.ErrorNo;
										break;
								case 1:
										value = quarantineSummaryData.ErrorText;
										break;
								case 2:
										value = quarantineSummaryData.Quantity;
										break;
								default:
										value = null;
										break;
						}
				}

				/// <summary>
				/// Column 4 shows the detail's SourceText rather than the numeric Source stored in
				/// the database.
				/// </summary>
				private static void QuarantineGridGetValue(TreeGrid sender, int column, object nodeData, ref object value)
				{
						if (!(nodeData is QuarantineDetailData quarantineDetailData))
						{
								return;
						}
						switch (column)
						{
								case 0:
										value = quarantineDetailData.DateCreated;
										break;
								case 1:
										value = quarantineDetailData.UserName;
										break;
								case 2:
										value = quarantineDetailData.Quantity;
										break;
								case 3:
										value = quarantineDetailData.ErrorText;
										break;
								case 4:
										value = quarantineDetailData.SourceText;
										break;
								case 5:
										value = quarantineDetailData.Comment;
										break;
								case 6:
										value = quarantineDetailData.ReferenceNo;
										break;
								default:
										value = null;
										break;
						}
				}

				/// <summary>
				/// The write-off entry is enabled only for a real error row, recognised by an
				/// ErrorText other than "Alle". The text set here replaces the one given at
				/// construction.
				/// </summary>
				private void WireReturnMenu()
				{
						_returnItem.Click += delegate
						{
								QuarantineReturnItemClick();
						};
						_returnItem.Text = Res.Term.WriteOffOrCorrect;
						_summaryMenu.Items.Add(_returnItem);
						_summaryMenu.Opening += delegate
						{
								_returnItem.Enabled = SummaryGrid.FocusedNode?.GetData() is QuarantineSummaryData { ErrorText: not "Alle" };
						};
						SummaryGrid.ContextMenuStrip = _summaryMenu;
				}

				/// <summary>
				/// Reads the current stock for the focused part, the summary row's error and the
				/// vendor box's supplier, or 0 when no row exists. It then lets PartClearDialog
				/// take a quantity, subtracts it from quarantines and logs a detail row. The
				/// supplier comes from the vendor box, not from the summary row.
				/// </summary>
				private void QuarantineReturnItemClick()
				{
						QuarantineSummaryData quarantineSummaryData = SummaryGrid.FocusedNode?.GetData() as QuarantineSummaryData;
						if (quarantineSummaryData == null || base.Connector == null)
						{
								return;
						}
						int totalQuantityByErrorNo = 0;
						using (DataTable stockTable = base.Connector.OpenQuery("SELECT quantity FROM quarantines WHERE part_no = " + Connector.VarToSql(PartNo) + " AND error_no = " + Connector.VarToSql(quarantineSummaryData.ErrorNo) + " AND supplier_no = " + Connector.VarToSql(SupplierNo) + ";"))
						{
								if (stockTable.Rows.Count > 0 && !(stockTable.Rows[0][0] is DBNull))
								{
										totalQuantityByErrorNo = Convert.ToInt32(stockTable.Rows[0][0]);
								}
						}
						PartClearDialog partClearDialog = new PartClearDialog();
						if (!partClearDialog.Execute(totalQuantityByErrorNo))
						{
								return;
						}
						DateTime now = DateTime.Now;
						// The subtraction is done in SQL, against the stored value at the time of
						// the update.
						string arg = "quantity = quantity - " + Connector.VarToSql(partClearDialog.Quantity);
						base.Connector.DoSql("UPDATE quarantines SET " + arg + " WHERE part_no = " + Connector.VarToSql(PartNo) + " AND error_no = " + Connector.VarToSql(quarantineSummaryData.ErrorNo) + " AND supplier_no = " + Connector.VarToSql(SupplierNo) + ";");
						// The dialog's Action is stored shifted up by one, with type 0. History
						// rows with action 0 are the ones the detail menu allows photos for.
						base.Connector.DoInsert("quarantine_details", new string[10]
						{
				"date",
				"user_name",
				"action",
				"type",
				"part_no",
				"error_no",
				"supplier_no",
				"quantity",
				"comment",
				"reference_no"
						}, new object[10]
						{
				now,
				base.Connector.UserName,
				(int)(partClearDialog.Action + 1),
				0,
				PartNo,
				quarantineSummaryData.ErrorNo,
				SupplierNo,
				partClearDialog.Quantity,
				partClearDialog.Comment,
				partClearDialog.ReferenceNo
						});
						// Both views reload because the stock and the log have changed.
						LoadSummary();
						LoadHistory();
				}

				/// <summary>
				/// Wraps a control in a borderless, filling panel whose padding acts as the
				/// control's margin in its cell. The panel is named after the control with
				/// "_Margin" appended.
				/// </summary>
				private static DPanel Cell(Control control, Padding padding)
				{
						DPanel dPanel = new DPanel
						{
								Name = control.Name + "_Margin",
								Dock = DockStyle.Fill,
								Padding = padding,
								Bordered = false
						};
						control.Dock = DockStyle.Fill;
						dPanel.Controls.Add(control);
						return dPanel;
				}

				/// <summary>
				/// Builds a fixed-size, left-aligned caption label for the input table.
				/// </summary>
				private static AcLabel CaptionLabel(string name, string text)
				{
						return new AcLabel
						{
								Name = name,
								AutoSize = false,
								Text = text,
								TextAlign = ContentAlignment.MiddleLeft
						};
				}

				/// <summary>
				/// Builds the whole layout in code. Docking is resolved from the back of the
				/// z-order to the front, so the control added last to a container docks first.
				/// Panel2 therefore takes the top of ScrollBox1, the input column takes the left,
				/// and the details fill the rest.
				/// </summary>
				private void BuildControls()
				{
						BuildFooter();
						SetButtons(Res.Command.Close, "", "");
						SuspendLayout();
						base.ClientSize = new Size(999, 536);
						Text = Res.Term.DalreTecAutomotiveQuarantine;
						base.FormBorderStyle = FormBorderStyle.Sizable;
						base.StartPosition = FormStartPosition.CenterParent;
						MinimumSize = new Size(960, 480);
						ImageList = ImageLists.Load("dalretec.parts.quarantineinput.ImageList");
						ButtonImages = ImageLists.Load("dalretec.parts.quarantineinput.ButtonImages");
						SaveAndPrintButton = new AcButton
						{
								Name = "SaveAndPrintButton",
								Text = "Speichern u. Drucken",
								Enabled = false,
								ImageIndex = 0,
								Images = ButtonImages,
								TabIndex = 3
						};
						SaveButton = new AcButton
						{
								Name = "SaveButton",
								Text = "Speichern",
								Enabled = false,
								ImageIndex = 1,
								Images = ButtonImages,
								TabIndex = 4
						};
						DPanel dPanel = new DPanel
						{
								Name = "SaveButton_Margin",
								Dock = DockStyle.Left,
								Padding = new Padding(3),
								Bordered = false,
								Width = 144,
								Height = 47
						};
						SaveButton.Dock = DockStyle.Fill;
						dPanel.Controls.Add(SaveButton);
						DPanel dPanel2 = new DPanel
						{
								Name = "SaveAndPrintButton_Margin",
								Dock = DockStyle.Left,
								Padding = new Padding(3),
								Bordered = false,
								Width = 204,
								Height = 47
						};
						SaveAndPrintButton.Dock = DockStyle.Fill;
						dPanel2.Controls.Add(SaveAndPrintButton);
						// The save-and-print panel is added later, so it docks first and sits to
						// the left of the save panel.
						FooterPanel.Controls.Add(dPanel);
						FooterPanel.Controls.Add(dPanel2);
						Panel2 = new DPanel
						{
								Name = "Panel2",
								Dock = DockStyle.Top,
								Height = 40,
								ShowCaption = false,
								TabIndex = 1
						};
						Label2 = new AcLabel
						{
								Name = "Label2",
								AutoSize = false,
								Text = "Quarantäne eingeben",
								TextAlign = ContentAlignment.MiddleLeft
						};
						ImportButton = new AcButton
						{
								Name = "ImportButton",
								Text = "Importieren",
								TabIndex = 0
						};
						DPanel dPanel3 = Cell(ImportButton, new Padding(3));
						dPanel3.Dock = DockStyle.Right;
						dPanel3.Width = 142;
						Panel2.Controls.Add(Cell(Label2, new Padding(7)));
						Panel2.Controls.Add(dPanel3);
						// Rows are part search, part list, vendor, error search, error list,
						// quantity, source and comment. The two list rows share the leftover
						// height 50/50. Columns are a 128-pixel caption, a filling input and a
						// 32-pixel button column.
						AcTablePanel acTablePanel = (LayoutGrid = new AcTablePanel
						{
								Name = "LayoutGrid",
								Dock = DockStyle.Fill,
								ColumnCount = 3,
								RowCount = 8,
								TabIndex = 0
						});
						LayoutGrid.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 128f));
						LayoutGrid.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f));
						LayoutGrid.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 32f));
						LayoutGrid.RowStyles.Add(new RowStyle(SizeType.Absolute, 32f));
						LayoutGrid.RowStyles.Add(new RowStyle(SizeType.Percent, 50f));
						LayoutGrid.RowStyles.Add(new RowStyle(SizeType.Absolute, 32f));
						LayoutGrid.RowStyles.Add(new RowStyle(SizeType.Absolute, 32f));
						LayoutGrid.RowStyles.Add(new RowStyle(SizeType.Percent, 50f));
						LayoutGrid.RowStyles.Add(new RowStyle(SizeType.Absolute, 32f));
						LayoutGrid.RowStyles.Add(new RowStyle(SizeType.Absolute, 32f));
						LayoutGrid.RowStyles.Add(new RowStyle(SizeType.Absolute, 32f));
						PartSearchLabel = CaptionLabel("PartSearchLabel", "Artikel");
						PartSearchBox = new AcEdit
						{
								Name = "PartSearchBox",
								TabIndex = 0
						};
						ReloadPartsBtn = new AcButton
						{
								Name = "ReloadPartsBtn",
								TabIndex = 10,
								Glyph = ImageLists.LoadGlyph("dalretec.parts.quarantineinput.ReloadPartsBtn", 2),
								GlyphFrames = 2
						};
						PartGrid = new TreeGrid
						{
								Name = "PartGrid",
								TabIndex = 9
						};
						VendorNoLabel = CaptionLabel("VendorNoLabel", "Lieferant");
						bxVendor = new AcComboBox
						{
								Name = "bxVendor",
								TabIndex = 1
						};
						ErrorNoLabel = CaptionLabel("ErrorNoLabel", "Fehler");
						ErrorSearch_Box = new AcEdit
						{
								Name = "ErrorSearch_Box",
								TabIndex = 5
						};
						ErrorSearch_Button = new AcButton
						{
								Name = "ErrorSearch_Button",
								Text = "...",
								TabIndex = 3
						};
						ErrorGrid = new TreeGrid
						{
								Name = "ErrorGrid",
								TabIndex = 8
						};
						QuantityLabel = CaptionLabel("QuantityLabel", "Menge");
						bxQuantity = new AcEdit
						{
								Name = "bxQuantity",
								Text = "0",
								TextAlign = HorizontalAlignment.Right,
								TabIndex = 2
						};
						SourceLabel = CaptionLabel("SourceLabel", "Herkunft");
						Panel4 = new DPanel
						{
								Name = "Panel4",
								Bordered = false,
								ShowCaption = false,
								TabIndex = 6
						};
						// Fixed positions inside Panel4 keep the three source boxes on one line.
						SourceSortingBox = new AcCheckBox
						{
								Name = "SourceSortingBox",
								Text = "Sortierung",
								Location = new Point(3, 5),
								Size = new Size(110, 23),
								TabIndex = 0
						};
						SourceRepairBox = new AcCheckBox
						{
								Name = "SourceRepairBox",
								Text = "Reparatur",
								Location = new Point(116, 5),
								Size = new Size(100, 23),
								TabIndex = 1
						};
						SourceOtherBox = new AcCheckBox
						{
								Name = "SourceOtherBox",
								Text = "Sonstige",
								Location = new Point(219, 5),
								Size = new Size(100, 23),
								TabIndex = 2
						};
						Panel4.Controls.Add(SourceSortingBox);
						Panel4.Controls.Add(SourceRepairBox);
						Panel4.Controls.Add(SourceOtherBox);
						CommentBoxLabel = CaptionLabel("CommentBoxLabel", "Kommentar");
						// Comments are limited to 60 characters at input.
						CommentBox = new AcEdit
						{
								Name = "CommentBox",
								MaxLength = 60,
								TabIndex = 7
						};
						Padding padding = new Padding(3);
						LayoutGrid.Controls.Add(Cell(PartSearchLabel, padding), 0, 0);
						LayoutGrid.Controls.Add(Cell(PartSearchBox, padding), 1, 0);
						// Button cells drop the left padding so the button sits close to the field
						// beside it.
						LayoutGrid.Controls.Add(Cell(ReloadPartsBtn, new Padding(0, 3, 3, 3)), 2, 0);
						PartGrid.Dock = DockStyle.Fill;
						PartGrid.Margin = new Padding(3);
						LayoutGrid.Controls.Add(PartGrid, 0, 1);
						acTablePanel.SetColumnSpan(PartGrid, 3);
						LayoutGrid.Controls.Add(Cell(VendorNoLabel, padding), 0, 2);
						DPanel dPanel4 = Cell(bxVendor, padding);
						LayoutGrid.Controls.Add(dPanel4, 1, 2);
						acTablePanel.SetColumnSpan(dPanel4, 2);
						LayoutGrid.Controls.Add(Cell(ErrorNoLabel, padding), 0, 3);
						LayoutGrid.Controls.Add(Cell(ErrorSearch_Box, padding), 1, 3);
						LayoutGrid.Controls.Add(Cell(ErrorSearch_Button, new Padding(0, 3, 3, 3)), 2, 3);
						ErrorGrid.Dock = DockStyle.Fill;
						ErrorGrid.Margin = new Padding(3);
						LayoutGrid.Controls.Add(ErrorGrid, 0, 4);
						acTablePanel.SetColumnSpan(ErrorGrid, 3);
						LayoutGrid.Controls.Add(Cell(QuantityLabel, padding), 0, 5);
						DPanel dPanel5 = Cell(bxQuantity, padding);
						LayoutGrid.Controls.Add(dPanel5, 1, 5);
						acTablePanel.SetColumnSpan(dPanel5, 2);
						LayoutGrid.Controls.Add(Cell(SourceLabel, padding), 0, 6);
						Panel4.Dock = DockStyle.Fill;
						Panel4.Margin = new Padding(3);
						LayoutGrid.Controls.Add(Panel4, 1, 6);
						acTablePanel.SetColumnSpan(Panel4, 2);
						LayoutGrid.Controls.Add(Cell(CommentBoxLabel, padding), 0, 7);
						DPanel dPanel6 = Cell(CommentBox, padding);
						LayoutGrid.Controls.Add(dPanel6, 1, 7);
						acTablePanel.SetColumnSpan(dPanel6, 2);
						DetailsPanel = new DPanel
						{
								Name = "DetailsPanel",
								Dock = DockStyle.Fill,
								Bordered = false,
								ShowCaption = false,
								TabIndex = 2
						};
						SummaryGrid = new TreeGrid
						{
								Name = "SummaryGrid",
								Dock = DockStyle.Top,
								Height = 144,
								TabIndex = 1
						};
						Splitter1 = new AcSplitter
						{
								Name = "Splitter1",
								Dock = DockStyle.Top,
								Height = 6
						};
						QuarantineGrid = new TreeGrid
						{
								Name = "QuarantineGrid",
								Dock = DockStyle.Fill,
								TabIndex = 2,
								Images = ImageList
						};
						Panel3 = new DPanel
						{
								Name = "Panel3",
								Dock = DockStyle.Bottom,
								Height = 35,
								ShowCaption = false,
								TabIndex = 0
						};
						TotalQuantityLabel = new AcLabel
						{
								Name = "TotalQuantityLabel",
								AutoSize = false,
								Text = "Gesamt Stückzahl:",
								TextAlign = ContentAlignment.MiddleLeft
						};
						TotalQuantityBox = new AcLabel
						{
								Name = "TotalQuantityBox",
								AutoSize = false,
								Text = "0",
								TextAlign = ContentAlignment.MiddleLeft
						};
						Label1 = new AcLabel
						{
								Name = "Label1",
								AutoSize = false,
								Text = "Anzahl Tage",
								TextAlign = ContentAlignment.MiddleRight
						};
						DateFilterBox = new AcComboBox
						{
								Name = "DateFilterBox",
								TabIndex = 0
						};
						DPanel dPanel7 = Cell(DateFilterBox, padding);
						dPanel7.Dock = DockStyle.Left;
						dPanel7.Width = 199;
						DPanel dPanel8 = Cell(Label1, padding);
						dPanel8.Dock = DockStyle.Left;
						dPanel8.Width = 104;
						DPanel dPanel9 = Cell(TotalQuantityBox, padding);
						dPanel9.Dock = DockStyle.Left;
						dPanel9.Width = 87;
						DPanel dPanel10 = Cell(TotalQuantityLabel, padding);
						dPanel10.Dock = DockStyle.Left;
						dPanel10.Width = 124;
						// These panels are left-docked in reverse order of addition. They read
						// left to right as total caption, total, day caption, day filter.
						Panel3.Controls.Add(dPanel7);
						Panel3.Controls.Add(dPanel8);
						Panel3.Controls.Add(dPanel9);
						Panel3.Controls.Add(dPanel10);
						// SummaryGrid, added last, docks at the top first, with the splitter below
						// it. Panel3 takes the bottom, and QuarantineGrid fills the middle.
						DetailsPanel.Controls.Add(QuarantineGrid);
						DetailsPanel.Controls.Add(Panel3);
						DetailsPanel.Controls.Add(Splitter1);
						DetailsPanel.Controls.Add(SummaryGrid);
						ScrollBox1 = new DPanel
						{
								Name = "ScrollBox1",
								Dock = DockStyle.Fill,
								TabIndex = 0
						};
						DPanel dPanel11 = new DPanel
						{
								Name = "DetailsPanel_Margin",
								Dock = DockStyle.Fill,
								Padding = new Padding(7),
								Bordered = false
						};
						dPanel11.Controls.Add(DetailsPanel);
						DPanel dPanel12 = new DPanel
						{
								Name = "LayoutGrid_Margin",
								Dock = DockStyle.Left,
								Padding = new Padding(7, 7, 3, 7),
								Bordered = false,
								Width = 452
						};
						dPanel12.Controls.Add(LayoutGrid);
						ScrollBox1.Controls.Add(dPanel11);
						ScrollBox1.Controls.Add(dPanel12);
						ScrollBox1.Controls.Add(Panel2);
						base.Controls.Add(ScrollBox1);
						// Sending the footer to the back lets it dock before ScrollBox1, so it
						// keeps its edge and the scroll box fills the remaining space.
						FooterPanel.SendToBack();
						ResumeLayout(false);
				}
		}
}
