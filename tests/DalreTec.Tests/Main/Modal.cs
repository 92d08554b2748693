using System.Diagnostics;
using System.Reflection;

namespace DalreTec.Tests;

/// <summary>
/// Spielt den Benutzer vor modalen Fenstern (Dialoge, Meldungen): ein Timer gibt jedem neu obenauf liegenden modalen
/// Fenster den nächsten Schritt. Seen hält fest, was erschien (Text der Meldung bzw. Typ des Dialogs). Unerwartete
/// Fenster, scheiternde Schritte und alles nach 20 s werden abgebrochen (und in Seen vermerkt), damit ein Test nicht hängen bleibt.
/// </summary>
public sealed class Modal : IDisposable
{
	/// <summary>
	/// Reads the text of a MessageBox through a private field. If the type or the field is not
	/// found, MessageText is null and Seen gets the type name instead.
	/// </summary>
	private static readonly FieldInfo? MessageText = typeof(MessageBox).GetNestedType("MessageBoxForm", BindingFlags.NonPublic)
		?.GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic);

	private readonly Queue<Action<Form>> _steps;
	private readonly System.Windows.Forms.Timer _timer = new() { Interval = 20 };
	private readonly Stopwatch _watch = Stopwatch.StartNew();
	private Form? _last;
	public readonly List<string> Seen = new();

	public Modal(params Action<Form>[] steps)
	{
		_steps = new Queue<Action<Form>>(steps);
		_timer.Tick += (_, _) => Tick();
		_timer.Start();
	}

	private void Tick()
	{
		// Mono setzt das DialogResult eines wieder gezeigten Dialogs nicht zurück: nur der zuletzt bediente schließt gerade
		Form? top = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Modal && f.Visible && (f.DialogResult == DialogResult.None || f != _last));
		// A window already handled is skipped while it stays on top. After 20 s it gets a step
		// that throws, which cancels it.
		if (top == null || (top == _last && _watch.Elapsed.TotalSeconds < 20))
			return;
		_last = top;
		Seen.Add(top.GetType() == MessageText?.DeclaringType ? (string)MessageText.GetValue(top) : top.GetType().Name);
		// When the steps run out or time is up, the throwing step puts "Fehler: unerwartet" into
		// Seen.
		Action<Form> step = _steps.Count > 0 && _watch.Elapsed.TotalSeconds < 20 ? _steps.Dequeue() : _ => throw new InvalidOperationException("unerwartet");
		// Erst nach dem Tick ausführen: Monos Timer tickt nicht, solange sein Tick läuft (auch nicht in einer Meldung des Schritts)
		top.BeginInvoke(new Action(() =>
		{
			try
			{
				step(top);
			}
			catch (Exception e)
			{
				Seen.Add("Fehler: " + e.Message);
				// Cancel closes the modal window, so the waiting ShowDialog returns.
				top.DialogResult = DialogResult.Cancel;
			}
		}));
	}

	public void Dispose()
	{
		// Steps left over when the timer stops are dropped without an error.
		_timer.Dispose();
	}

	/// <summary>Antwortet auf eine Meldung mit Ja (OK-Meldungen schließen damit ebenso).</summary>
	public static void Yes(Form form) => form.DialogResult = DialogResult.Yes;

	/// <summary>
	/// Single throws when the name is missing or found more than once.
	/// </summary>
	public static T Find<T>(Control parent, string name) where T : Control => (T)parent.Controls.Find(name, true).Single();

	public static void Click(Form form, string button) => Find<Zentevik.Controls.AcButton>(form, button).PerformClick();
}
