/*
 * Drives the parts, companies, releases and quarantine modules end to end through the logged-in
 * main window and its database. Each test builds a Session and inserts its own rows under freshly
 * generated numbers. It then opens a module by its id, focuses a grid row with Select and fires
 * context-menu commands with Menu, while a Modal scope answers the dialogs those commands open.
 * Results are read back with Column as pipe-joined rows and compared with expected strings.
 * Disposing the Session runs every recorded DELETE and then closes the window, so the rows go away
 * even when an assertion fails.
 */
using System.Reflection;
using DalreTec.Base;
using DalreTec.Companies;
using DalreTec.Main;
using DalreTec.Parts;
using DalreTec.Releases;
using UglyToad.PdfPig;
using Zentevik.Connector;
using Zentevik.Controls;
using Zentevik.Report;

namespace DalreTec.Tests;

/// <summary>Artikel und Firmen, geöffnet wie im Programm: Hauptfenster, angemeldet als Administrator, Modul aus dem Menü.</summary>
[Collection("WinForms")]
public class PartsCompaniesTests
{
	/// <summary>Das angemeldete Hauptfenster (LoggedIn) mit Testzeilen, die am Ende wieder gelöscht werden.</summary>
	private sealed class Session : IDisposable
	{
		/// <summary>
		/// Created together with the Session, so the window and its settings already exist when the
		/// constructor sets the printer.
		/// </summary>
		private readonly LoggedIn _app = new();
		/// <summary>
		/// DELETE statements collected by Add and Cleanup, run in the order they were added when
		/// the Session is disposed.
		/// </summary>
		private readonly List<string> _cleanup = new();

		public Session(string labelPrinter = "")
		{
			// The label printer is written into the window's settings before any module opens.
			// Tests that print pass a printer name, and all others leave the empty default.
			_app.Window.SettingsFile!.LabelPrinter = labelPrinter;
		}

		public Connector Db => _app.C;
		public MainFrm Window => _app.Window;
		public string User => _app.User;

		/// <summary>
		/// Format N gives 32 hex digits without hyphens, and the first eight follow the prefix.
		/// Id("A") therefore yields a nine-character value, new on every call, which keeps rows of
		/// different runs apart.
		/// </summary>
		public string Id(string prefix) => prefix + Guid.NewGuid().ToString("N").Substring(0, 8);

		/// <summary>Eine Zeile, die am Ende wieder gelöscht wird (nach key = value).</summary>
		public void Add(string table, string key, params (string column, object value)[] columns)
		{
			Db.DoInsert(table, columns.Select(c => c.column).ToList(), columns.Select(c => c.value).ToList());
			// The cleanup statement is built from the value passed for the key column and
			// formatted by VarToSql. key must name one of the given columns, otherwise First
			// throws. A key value shared by other rows deletes those rows too.
			_cleanup.Add($"DELETE FROM {table} WHERE {key} = {Connector.VarToSql(columns.First(c => c.column == key).value)}");
		}

		public void Cleanup(string sql) => _cleanup.Add(sql);

		public T Open<T>(ModuleId id) where T : BaseModule => _app.Open<T>(id);

		public void Dispose()
		{
			// The statements run through Db, which belongs to _app, so they come before _app is
			// disposed.
			foreach (string sql in _cleanup)
				Db.DoSql(sql);
			_app.Dispose();
		}
	}

	/// <summary>
	/// Finds the context-menu entry by its visible text and clicks it. The first match wins, and
	/// First throws when no entry has that text.
	/// </summary>
	private static void Menu(Control owner, string text) => owner.ContextMenuStrip!.Items.OfType<ToolStripItem>().First(i => i.Text == text).PerformClick();

	private static void Select(TreeGrid grid, Func<object?, bool> match)
	{
		TreeGridNode? node = grid.GetFirst();
		// Only top-level nodes are walked, through NextSibling. If none matches, node becomes null
		// and GetData throws, failing the test.
		while (!match(node!.GetData()))
			node = node.NextSibling;
		grid.FocusedNode = node;
		// Pumping messages lets the focus-change handlers run before the caller fires a command on
		// the focused row.
		Application.DoEvents();
	}

	/// <summary>Ein Mausklick (links) an x, y, wie ihn das Fenstersystem dem Steuerelement schickt.</summary>
	private static void Click(Control control, int x, int y)
	{
		// Calling the protected WndProc through reflection makes the control's own mouse handling
		// run, the same way as for a message from the window system, unlike a plain Focus call.
		MethodInfo wndProc = typeof(Control).GetMethod("WndProc", BindingFlags.NonPublic | BindingFlags.Instance)!;
		// Button down, then button up. wParam 1 marks the left button as held, and lParam packs x
		// into the low 16 bits and y into the high ones, so (10, 10) becomes 10 | 655360 = 655370.
		foreach (int msg in new[] { 0x0201, 0x0202 })
			wndProc.Invoke(control, new object[] { Message.Create(control.Handle, msg, (IntPtr)1, (IntPtr)(x | y << 16)) });
	}

	/// <summary>
	/// Each result row becomes its values joined by |, so a row (B1, 0) reads "B1|0". DBNull turns
	/// into an empty field.
	/// </summary>
	private static List<string> Column(Connector c, string sql) => c.OpenQuery(sql).Rows.Cast<System.Data.DataRow>().Select(r => string.Join("|", r.ItemArray)).ToList();

	[Fact]
	public void Anlegen_in_Firmen_has_clickable_buttons_and_logs_the_new_company_under_its_own_number()
	{
		using var s = new Session();
		// focused holds the grid focus while the dialog creates the company created. Both, along
		// with their log entries, are registered for deletion.
		string focused = s.Id("A"), created = s.Id("B");
		s.Add("companies", "no", ("no", focused), ("name", "Firma " + focused), ("status", 1), ("relation", 1));
		s.Cleanup($"DELETE FROM companies WHERE no = {Connector.VarToSql(created)}");
		s.Cleanup($"DELETE FROM updates WHERE parent_id IN ({Connector.VarToSql(focused)}, {Connector.VarToSql(created)})");
		var module = s.Open<CompanyModule>(ModuleId.miCompanies);
		Select(module.NiceGrid, d => d is CompanyData c && c.Id == focused);
		(int, int) button = default;
		using (new Modal(form =>
		{
			// The first two edit boxes, in their Controls order, take the number and the name.
			AcEdit[] boxes = form.Controls.OfType<AcEdit>().ToArray();
			boxes[0].Text = created;
			boxes[1].Text = "Firma " + created;
			form.Controls.OfType<RadioButton>().First().Checked = true;
			AcButton ok = form.Controls.Find("FooterPanel", false).Single().Controls.Cast<Control>()
				.SelectMany(p => p.Controls.OfType<AcButton>()).Single(x => x.Text == Res.Term.Create);
			// Stores the Create button's width next to the width its panel leaves inside its
			// padding. Both are read before the click closes the dialog.
			button = (ok.Width, ok.Parent.ClientSize.Width - ok.Parent.Padding.Horizontal);
			ok.PerformClick();
		}))
			Menu(module.NiceGrid, Res.Term.Create);

		// The button has to span the whole inner width of its panel.
		Assert.Equal(button.Item2, button.Item1);
		// Angelegt, während eine andere Firma den Fokus hat: der Eintrag "Angelegt" gehört der neuen
		Assert.Equal(new[] { created + "|0" }, Column(s.Db, "SELECT parent_id, action FROM updates WHERE parent_type = 5 " +
			$"AND parent_id IN ({Connector.VarToSql(focused)}, {Connector.VarToSql(created)})"));
	}

	[Fact]
	public void A_click_focuses_the_company_Info_box_also_while_another_window_holds_the_focus()
	{
		using var s = new Session();
		string a = s.Id("I");
		s.Add("companies", "no", ("no", a), ("name", "Info " + a), ("status", 1), ("relation", 1));
		var module = s.Open<CompanyModule>(ModuleId.miCompanies);
		Select(module.NiceGrid, d => d is CompanyData c && c.Id == a);
		Menu(module.NiceGrid, Res.Command.Edit2);
		// Switches the editor to its comment sheet so the rich edit box sits on the visible page.
		Modal.Find<DCategoryGroup>(module, "EditorPage").SelectedPanel = Modal.Find<DCategoryPanel>(module, "CommentSheet");
		var box = Modal.Find<AcDBRichEdit>(module, "RichBox");
		// A second visible form with a focused text box takes the focus away from the main window
		// before the click.
		using var other = new Form();
		var edit = new TextBox();
		other.Controls.Add(edit);
		other.Show();
		edit.Focus();
		Application.DoEvents();

		// The click lands at (10, 10) inside the box and goes through WndProc as a real mouse
		// click would.
		Click(box, 10, 10);
		Application.DoEvents();

		Assert.True(box.Focused);
	}

	[Fact]
	public void The_new_part_dialog_opens_with_Erstellen_disabled_until_number_revision_name_and_group_are_given()
	{
		using var s = new Session();
		var module = s.Open<PartModule>(ModuleId.miParts);
		var enabled = new List<bool>();
		using (new Modal(form =>
		{
			var yes = Modal.Find<AcButton>(form, "YesButton");
			// Enabled is recorded once on the untouched dialog and once after all four fields are
			// filled.
			enabled.Add(yes.Enabled);
			Modal.Find<AcEdit>(form, "PartNoBox").Text = "P-NEU";
			Modal.Find<AcEdit>(form, "PartRevisionBox").Text = "A";
			Modal.Find<AcEdit>(form, "PartNameBox").Text = "Neuer Artikel";
			Modal.Find<AcComboBox>(form, "PartGroupBox").ItemIndex = 0;
			enabled.Add(yes.Enabled);
			// Cancel closes the dialog without creating the part.
			form.DialogResult = DialogResult.Cancel;
		}))
			Menu(module.NiceGrid, Res.Term.Create);

		Assert.Equal(new[] { false, true }, enabled);
	}

	[Fact]
	public void Removing_a_parts_second_company_while_its_grid_cell_is_edited_reloads_the_grid()
	{
		using var s = new Session();
		string part = s.Id("P"), first = s.Id("C"), second = s.Id("D");
		s.Add("parts", "no", ("no", part), ("name", "Teil " + part), ("status", 1));
		s.Add("companies", "no", ("no", first), ("name", "Erste " + first), ("status", 1));
		s.Add("companies", "no", ("no", second), ("name", "Zweite " + second), ("status", 1));
		s.Cleanup($"DELETE FROM part_companies WHERE part_no = {Connector.VarToSql(part)}");
		// Both companies are linked to the part directly in the database, with identical relation
		// and active values.
		foreach (string company in new[] { first, second })
			s.Db.DoInsert("part_companies", new[] { "part_no", "company_no", "relation", "active" }, new object[] { part, company, 0, 255 });
		var module = s.Open<PartModule>(ModuleId.miParts);
		Select(module.NiceGrid, d => d is PartData p && p.Id == part);
		Menu(module.NiceGrid, Res.Command.Edit2);
		Modal.Find<DCategoryGroup>(module, "EditorPage").SelectedPanel = Modal.Find<DCategoryPanel>(module, "CompanySheet");
		var grid = Modal.Find<AcDBGrid>(module, "CompanyGrid");
		// The second row's first cell becomes current and enters edit mode, so the delete runs
		// while an editor is open in that row.
		grid.CurrentCell = grid.Rows[1].Cells[0];
		Assert.True(grid.BeginEdit(true));

		// Modal.Yes answers the delete confirmation.
		using (new Modal(Modal.Yes))
			Menu(grid, Res.Command.Delete);

		Assert.Equal(new[] { first }, Column(s.Db, $"SELECT company_no FROM part_companies WHERE part_no = {Connector.VarToSql(part)}"));
		// Afterwards the grid holds only the first company, shows its name in the first cell and
		// is no longer editing.
		Assert.Equal((1, "Erste " + first, false), (grid.Rows.Count, grid.Rows[0].Cells[0].Value, grid.IsCurrentCellInEditMode));
	}

	[Fact]
	public void The_part_import_checks_and_inserts_updates_and_deactivates_pasted_spreadsheet_rows()
	{
		using var s = new Session();
		// The parts a and b are created by the import itself, so only their DELETEs are
		// registered.
		string program = s.Id("G"), a = s.Id("PA"), b = s.Id("PB"), vendor = s.Id("L");
		s.Add("programs", "no", ("no", program), ("name", program));
		s.Add("companies", "no", ("no", vendor), ("name", vendor));
		s.Cleanup($"DELETE FROM part_companies WHERE company_no = {Connector.VarToSql(vendor)}");
		foreach (string part in new[] { a, b })
			s.Cleanup($"DELETE FROM parts WHERE no = {Connector.VarToSql(part)}");
		s.Cleanup($"DELETE FROM part_programs WHERE program_no = {Connector.VarToSql(program)}");
		s.Cleanup($"DELETE FROM updates WHERE parent_id IN ({Connector.VarToSql(a)}, {Connector.VarToSql(b)})");
		var module = s.Open<PartModule>(ModuleId.miParts);

		// Zeilen, wie sie eine Tabellenkalkulation in die Zwischenablage legt: Tabulatoren, CR LF
		void Import(Form form, string boxes, params string[] rows)
		{
			// boxes lists control names separated by spaces. An empty string clicks nothing.
			foreach (string mode in boxes.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
			{
				// Das Kästchen der Aktion (und der Option) liegt frei und wird angeklickt
				var box = Modal.Find<AcCheckBox>(form, mode);
				// GetChildAtPoint five pixels inside the box must return the box itself, so no
				// other control covers it.
				Assert.Same(box, box.Parent.GetChildAtPoint(box.Location + new Size(5, 5)));
				Click(box, 5, 5);
			}
			// Every row, the last included, ends in CR LF, and cells are split by tabs.
			Clipboard.SetText(string.Join("", rows.Select(r => r + "\r\n")));
			// Paste from the data grid's menu, then check, then execute, in that order.
			Menu(Modal.Find<TreeGrid>(form, "DataGrid"), Res.Command.Paste);
			Modal.Click(form, "CheckButton");
			Modal.Click(form, "ExecuteButton");
		}
		using (var modal = new Modal(form =>
		{
			// The first import runs with no box clicked. a brings weight 1,5, a group, the vendor
			// and the program, while b brings only the program.
			Import(form, "", $"{a}\tDeckel oben\tA\t1,5\tKunststoffteile\t{vendor}\t\t\t{program}\t", $"{b}\tDeckel unten\tA\t\t\t\t\t\t{program}\t");
			// Aktualisieren mit "Vorhandene Lieferanten deaktivieren": der genannte Lieferant bleibt aktiv
			Import(form, "ActionUpdateButton DeactiveVendorsBox", $"{a}\tDeckel oben lackiert\tB\t\t\t{vendor}\tL-4711\t\t\t");
			// The third import names only b and leaves every other cell empty.
			Import(form, "ActionDeactivateButton", $"{b}\t\t\t\t\t\t\t\t\t");
			Modal.Click(form, "CloseButton");
		}, Modal.Yes, Modal.Yes, Modal.Yes, Modal.Yes, Modal.Yes))
		{
			Menu(module.NiceGrid, Res.Command.ImportItems);
			Assert.DoesNotContain(modal.Seen, seen => seen.StartsWith("Fehler"));
		}

		// a ends with the updated name and revision B. b keeps the name and revision A of the
		// first import.
		Assert.Equal(new[] { $"{a}|Deckel oben lackiert|B|1|2", $"{b}|Deckel unten|A|2|0" },
			Column(s.Db, $"SELECT no, name, revision, status, group_no FROM parts WHERE no IN ({Connector.VarToSql(a)}, {Connector.VarToSql(b)}) ORDER BY no"));
		// The comma in the pasted 1,5 is stored as 1.5.
		Assert.Equal(1.5m, Convert.ToDecimal(s.Db.GetValue("weight", "parts", "no = " + Connector.VarToSql(a))));
		// The vendor link of a stays active although existing vendors were to be deactivated, and
		// it picks up L-4711 as external part number. b has no link because no pasted row named a
		// vendor for it.
		Assert.Equal(new[] { $"{a}|255|L-4711" }, Column(s.Db, $"SELECT part_no, active, ext_part_no FROM part_companies WHERE company_no = {Connector.VarToSql(vendor)}"));
	}

	[Fact]
	public void Changing_a_parts_number_takes_its_stock_along()
	{
		using var s = new Session();
		string part = s.Id("N"), renamed = s.Id("M");
		s.Add("parts", "no", ("no", part), ("name", "Teil " + part), ("revision", "A"), ("status", 1), ("type", 1));
		s.Cleanup($"DELETE FROM parts WHERE no = {Connector.VarToSql(renamed)}");
		s.Cleanup($"DELETE FROM updates WHERE parent_id = {Connector.VarToSql(renamed)}");
		// The stock row is registered for deletion under the old number, and the next Cleanup
		// covers it after the number change.
		s.Add("stock", "part_no", ("part_no", part), ("location", "ST"), ("quantity", 5));
		s.Cleanup($"DELETE FROM stock WHERE part_no = {Connector.VarToSql(renamed)}");
		var module = s.Open<PartModule>(ModuleId.miParts);
		Select(module.NiceGrid, d => d is PartData p && p.Id == part);

		// The change-number dialog has exactly one TextBox, which gets the new number before OK
		// confirms.
		using (new Modal(form => { form.Controls.OfType<TextBox>().Single().Text = renamed; form.DialogResult = DialogResult.OK; }))
			Menu(module.NiceGrid, Res.Command.ChangeNumber);

		// Only one stock row may remain across both numbers, carrying the new number and the old
		// location.
		Assert.Equal(new[] { $"{renamed}|ST" }, Column(s.Db, $"SELECT part_no, location FROM stock WHERE part_no IN ({Connector.VarToSql(part)}, {Connector.VarToSql(renamed)})"));
	}

	[Fact]
	public void Creating_a_releases_parts_in_the_item_master_keeps_its_supplier_as_supplier_and_its_customer_as_customer()
	{
		using var s = new Session();
		string supplier = s.Id("S"), customer = s.Id("K"), part = s.Id("R");
		s.Add("companies", "no", ("no", supplier), ("name", supplier), ("status", 1));
		s.Add("companies", "no", ("no", customer), ("name", customer), ("status", 1));
		s.Add("releases", "supplier_no", ("supplier_no", supplier), ("customer_no", customer), ("status", 1), ("relation", 1), ("date", DateTime.Today),
			("description", "Bemusterung " + part));
		// The release id is read back through the supplier number, which is unique because it was
		// just generated.
		uint release = Convert.ToUInt32(s.Db.GetValue("id", "releases", "supplier_no = " + Connector.VarToSql(supplier)));
		// No parts row exists for this number yet. The command under test creates it, and its
		// DELETE is registered next.
		s.Add("release_parts", "part_no", ("release_id", release), ("part_no", part), ("name", "Teil " + part), ("revision", "A"), ("ext_part_no", "KD-" + part));
		s.Cleanup($"DELETE FROM parts WHERE no = {Connector.VarToSql(part)}");
		s.Cleanup($"DELETE FROM part_companies WHERE part_no = {Connector.VarToSql(part)}");
		var module = s.Open<ReleaseModule>(ModuleId.miReleases);
		Select(module.NiceGrid, d => d is ReleaseData r && r.Id == release);

		// Two Yes answers cover the confirmations the command asks for.
		using (new Modal(Modal.Yes, Modal.Yes))
			Menu(module.NiceGrid, Res.Term.CreateItemInMasterData);

		// part_companies.relation ist CompanyRelation: 0 Lieferant, 1 Kunde
		Assert.Equal(new[] { $"{customer}|1", $"{supplier}|0" },
			Column(s.Db, $"SELECT company_no, relation FROM part_companies WHERE part_no = {Connector.VarToSql(part)} ORDER BY company_no"));
	}

	[Fact]
	public void The_quarantine_label_is_printed_with_date_user_part_and_error()
	{
		var printers = new List<string>();
		// GetPrinters fills the list, and its last entry becomes the session's label printer.
		ReportPrinter.GetPrinters(printers);
		using var s = new Session(printers.Last());
		string part = s.Id("Q"), supplier = s.Id("S"), error = s.Id("F"), pdf = Path.Combine(Path.GetTempPath(), part + ".pdf");
		s.Add("parts", "no", ("no", part), ("name", "Teil " + part), ("status", 1));
		s.Add("companies", "no", ("no", supplier), ("name", supplier), ("status", 1));
		s.Add("part_companies", "part_no", ("part_no", part), ("company_no", supplier), ("relation", 0), ("active", 255));
		s.Add("errors", "no", ("no", error), ("name", "Kratzer"), ("active", 255));
		s.Cleanup($"DELETE FROM quarantines WHERE part_no = {Connector.VarToSql(part)}");
		s.Cleanup($"DELETE FROM quarantine_details WHERE part_no = {Connector.VarToSql(part)}");
		var module = s.Open<PartModule>(ModuleId.miParts);
		Select(module.NiceGrid, d => d is PartData p && p.Id == part);

		using (var modal = new Modal(form =>
		{
			// Picks the error, quantity 3 and source sorting, after which Save and print must be
			// enabled.
			Select(Modal.Find<TreeGrid>(form, "ErrorGrid"), d => d is QuarantineErrorData e && e.ErrorNo == error);
			Modal.Find<AcEdit>(form, "bxQuantity").Text = "3";
			Click(Modal.Find<AcCheckBox>(form, "SourceSortingBox"), 5, 5);
			Assert.True(Modal.Find<AcButton>(form, "SaveAndPrintButton").Enabled);
			Modal.Find<AcEdit>(form, "CommentBox").Text = "Sichtprüfung";
			Modal.Click(form, "SaveAndPrintButton");
			// After saving and printing, Cancel closes the quarantine dialog.
			form.DialogResult = DialogResult.Cancel;
		}, form =>
		{
			// Der PDF-Pseudodrucker fragt nach der Datei
			form.Controls.OfType<ComboBox>().Single(c => c.TabIndex == 1).Text = pdf;
			((Button)form.AcceptButton).PerformClick();
		}, Modal.Yes))
			Menu(module.NiceGrid, Res.Term.ManageQuarantine);

		string text;
		using (PdfDocument document = PdfDocument.Open(pdf))
			text = string.Join(" ", document.GetPages().Single().GetWords().Select(w => w.Text));
		File.Delete(pdf);
		// Replaces a timestamp of the form two digits, dot, two digits, dot, four digits, space
		// and three colon-separated pairs, so the comparison does not depend on when the test ran.
		Assert.Equal($"Quarantäne Datum: <Zeit> Anwender: {s.User} Artikel: {part} Fehler: {error}",
			System.Text.RegularExpressions.Regex.Replace(text, @"\d\d\.\d\d\.\d{4} \d\d:\d\d:\d\d", "<Zeit>"));
		// Ein zweites Mal geöffnet (wie mit Strg+Q) erscheint der Dialog wieder
		using (var modal = new Modal(form => form.DialogResult = DialogResult.Cancel))
		{
			Menu(module.NiceGrid, Res.Term.ManageQuarantine);
			Assert.Equal(new[] { nameof(PartQuarantineDialog) }, modal.Seen);
		}
	}
}
