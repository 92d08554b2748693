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
		// DoEvents lets handle creation, layout and the first paint finish before the caller
		// inspects the control.
		Application.DoEvents();
		return form;
	}

	[System.Runtime.InteropServices.DllImport("libX11")]
	private static extern int XQueryTree(IntPtr display, IntPtr window, out IntPtr root, out IntPtr parent, out IntPtr children, out int count);

	/// <summary>Das äußere X-Fenster eines Formulars (Mono legt das Formular als Kind hinein) und das Wurzelfenster.</summary>
	private static (IntPtr Window, IntPtr Root) TopWindow(IntPtr display, Form form)
	{
		// The form's handle is a child window, so its parent is the window that the X server
		// stacks among the root's children.
		XQueryTree(display, form.Handle, out IntPtr root, out IntPtr parent, out _, out _);
		return (parent, root);
	}

	/// <summary>Ob das Formular auf dem Bildschirm über dem anderen liegt (Reihenfolge der Fenster des X-Servers).</summary>
	public static bool IsAbove(Form upper, Form lower)
	{
		// The X display connection is private to Mono's X11 driver, so it is read by reflection.
		// The call throws if that driver type is not loaded.
		var display = (IntPtr)typeof(Form).Assembly.GetType("System.Windows.Forms.XplatUIX11")!
			.GetField("DisplayHandle", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static)!.GetValue(null)!;
		var (top, root) = TopWindow(display, upper);
		// XQueryTree lists the root's children bottom first, so a larger index means the window is
		// higher in the stack.
		XQueryTree(display, root, out _, out _, out IntPtr children, out int count);
		var stack = Enumerable.Range(0, count).Select(i => System.Runtime.InteropServices.Marshal.ReadIntPtr(children, i * IntPtr.Size)).ToList();
		return stack.IndexOf(top) > stack.IndexOf(TopWindow(display, lower).Window);
	}

	/// <summary>Stellt eine Nachricht (z. B. WM_LBUTTONDOWN) in Monos Warteschlange, wie sie das X-Ereignis einstellt.</summary>
	public static void Post(Control control, int msg, int lParam)
	{
		var xplat = typeof(Form).Assembly.GetType("System.Windows.Forms.XplatUI")!;
		// The overload is chosen by its parameter count. Single throws if there is no such
		// overload, or more than one.
		var post = xplat.GetMethods(System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).Single(m => m.Name == "PostMessage" && m.GetParameters().Length == 4);
		// The internal signature takes the message as an enum, so the int is converted to that
		// parameter's enum type.
		post.Invoke(null, new object[] { control.Handle, Enum.ToObject(post.GetParameters()[1].ParameterType, msg), IntPtr.Zero, (IntPtr)lParam });
	}

	/// <summary>Das eine Unterelement des Typs T (z. B. der Zelleditor).</summary>
	public static T Child<T>(Control parent) where T : Control
	{
		T? found = null;
		foreach (Control child in parent.Controls)
			if (child is T match)
			{
				// A second match fails the test, so the returned child is unambiguous.
				Assert.Null(found);
				found = match;
			}
		Assert.NotNull(found);
		return found!;
	}
}
