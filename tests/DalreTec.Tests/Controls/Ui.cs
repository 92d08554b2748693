// libgdiplus (Mono's GDI+) is not thread-safe: tests that draw or measure text must not run side by side.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DalreTec.Tests;

/// <summary>WinForms-Tests laufen nacheinander: ein Steuerelement gehört dem Thread, der es angelegt hat.</summary>
[CollectionDefinition("WinForms", DisableParallelization = true)]
public class WinFormsCollection { }

public static class Ui
{
	/// <summary>Zeigt das Steuerelement in einem Formular (unter Xvfb) und arbeitet die Nachrichten ab.</summary>
	public static Form Host(Control control, bool fill = true)
	{
		var form = new Form { Width = 640, Height = 480, StartPosition = FormStartPosition.Manual };
		if (fill) control.Dock = DockStyle.Fill;
		form.Controls.Add(control);
		form.Show();
		Application.DoEvents();
		return form;
	}

	/// <summary>Das eine Unterelement des Typs T (z. B. der Zelleditor).</summary>
	public static T Child<T>(Control parent) where T : Control
	{
		T? found = null;
		foreach (Control child in parent.Controls)
			if (child is T match)
			{
				Assert.Null(found);
				found = match;
			}
		Assert.NotNull(found);
		return found!;
	}
}
