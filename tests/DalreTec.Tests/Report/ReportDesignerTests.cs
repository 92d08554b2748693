/*
 * Builds a report in the designer through its toolbar. A band is added first, then a text, which
 * lands in that band and is selected in the designer, the workspace and the inspector. Inspect
 * changes one property per call: it opens the inspector's cell editor, sets the value and ends the
 * edit, which commits it. A round trip through SaveToText and LoadFromText then shows that the
 * changes are stored in the report itself.
 */
using Zentevik.Controls;
using Zentevik.Report;

namespace DalreTec.Tests;

public class ReportDesignerTests
{
	/// <summary>Öffnet im Inspektor den Editor des Werts und übernimmt ihn wie beim Verlassen der Zelle.</summary>
	private static void Inspect(ReportProperties AInspector, ReportProp AProp, Action<Control> AInput)
	{
		Assert.True(AInspector.EditNode(AInspector.FindProp(AProp)!, 1));
		// Exactly one TextBox or AcComboBox must be among the inspector's controls while a cell is
		// being edited; Single throws otherwise.
		AInput(AInspector.Controls.Cast<Control>().Single(C => C is TextBox or AcComboBox));
		// Ending the edit is the step that writes the value into the element.
		AInspector.EndEditNode();
	}

	[Fact]
	public void ReportDesigner_adds_a_band_and_a_text_and_the_inspector_changes_it()
	{
		using var form = new Form { Width = 1200, Height = 800 };
		var designer = new ReportDesigner { Dock = DockStyle.Fill };
		form.Controls.Add(designer);
		bool dirty = false;
		designer.Report.OnChange += (_, _) => dirty = true;   // wie ReportEditorForm
		form.Show();
		Application.DoEvents();
		AcButton Tool(string ACaption) => designer.Toolbar.Controls.OfType<AcButton>().Single(B => B.Text == ACaption);

		// The text is added after the band and becomes the band's child, as the asserts below
		// require.
		Tool("Band").PerformClick();
		Tool("Text").PerformClick();

		ReportBand band = Assert.Single(Enumerable.Range(0, designer.ActivePage.BandCount).Select(I => designer.ActivePage[I]));
		Assert.Equal(BandType.btData, band.Type);
		var text = Assert.IsType<ReportText>(designer.Selected);
		Assert.Same(band, text.Parent);
		Assert.Same(text, designer.Properties.Element);
		Assert.Same(text, designer.Workspace.Selected);
		Inspect(designer.Properties, ReportProp.rpText, E => E.Text = "Menge: [Menge]");
		Inspect(designer.Properties, ReportProp.rpFontBold, E => ((AcComboBox)E).ItemIndex = 0);   // Ja
		Inspect(designer.Properties, ReportProp.rpName, E => E.Text = "MengeText");
		Assert.True(dirty);

		var saved = new Report();
		saved.LoadFromText(designer.Report.SaveToText());
		var savedText = Assert.IsType<ReportText>(saved[0][0].Items(0));
		Assert.Equal(("MengeText", "Menge: [Menge]", FontStyle.Bold), (savedText.Name, savedText.Text, savedText.Font.Style));
		Assert.Equal(BandType.btData, saved[0][0].Type);
	}
}
