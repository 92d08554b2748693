using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace Zentevik.Report;

/// <summary>
/// Die Zeichenfläche des Designers: im Entwurf eine Seite mit ihren Bändern (Titelstreifen je Bandart) und Elementen,
/// die sich wählen, verschieben und in der Größe ändern lassen; in der Vorschau eine vorbereitete Seite.
/// Alle Maße des Berichts sind mm, die Fläche rechnet sie mit dem Zoom in Pixel um.
/// </summary>
public class ReportWorkspace : ScrollableControl
{
	/// <summary>Die wählbaren Zoomstufen in Prozent.</summary>
	public static readonly int[] ZOOM_STEPS = { 25, 50, 75, 100, 125, 150, 200, 300, 400 };

	/// <summary>Farbe aus einem Wert in der Windows-Reihenfolge $00BBGGRR.</summary>
	public static Color Bgr(int AValue) => Color.FromArgb(AValue & 0xFF, (AValue >> 8) & 0xFF, (AValue >> 16) & 0xFF);

	//Die Farben der Bandarten und Elemente; der Designer nimmt sie auch für die Symbole im Baum.
	public static readonly Color COLOR_HEADER = Bgr(0x80D0FF);
	public static readonly Color COLOR_MASTER = Bgr(0xF0C080);
	public static readonly Color COLOR_CHILD = Bgr(0xB0E0B0);
	public static readonly Color COLOR_TEXT = Bgr(0x808080);
	public static readonly Color COLOR_CODE = Bgr(0x404040);
	public static readonly Color COLOR_IMAGE = Bgr(0x40A060);
	public static readonly Color COLOR_PARAMETER = Bgr(0x0080FF);
	public static readonly Color COLOR_CHART = Bgr(0xC06020);

	//Abstand der Seite zum Rand, Höhe der Titelstreifen und Fangbereich der Griffe in Pixeln bei 96 Dpi.
	private const int GAP = 20;
	private const int CAPTION = 18;
	private const int GRIP = 4;

	private ReportPage? FPage;
	private ReportElement? FSelected;
	private int FZoom = 100;
	private bool FPreview;
	private PreparedPage? FPrepared;

	//Zustand beim Ziehen mit der Maus: Art, betroffenes Element bzw. Band, Startpunkt und Ausgangsmaße.
	private WorkspaceDrag FDrag = WorkspaceDrag.wdNone;
	private ReportItem? FDragItem;
	private ReportBand? FDragBand;
	private Point FDragStart;
	private Point FGrab;
	private double FStartWidth, FStartHeight;

	/// <summary>Ein Element oder Band wurde mit der Maus gewählt; die Auswahl steht in <see cref="Selected"/>.</summary>
	public event EventHandler? OnSelect;

	/// <summary>Der Zoom wurde geändert (auch mit Strg+Mausrad).</summary>
	public event EventHandler? OnZoom;

	/// <summary>Entf wurde gedrückt.</summary>
	public event EventHandler? OnDelete;

	public ReportWorkspace()
	{
		// Double buffering with all painting in WM_PAINT avoids flicker. Selectable lets the
		// control take focus for the Delete key.
		SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.UserPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw | ControlStyles.Selectable, true);
		BackColor = SystemColors.AppWorkspace;
		AutoScroll = true;
		TabStop = true;
	}

	/// <summary>Die Seite des Entwurfs.</summary>
	public ReportPage? Page
	{
		get => FPage;
		set
		{
			if (value == FPage) return;
			FPage = value;
			// Any drag still in progress referred to the old page, so it is dropped.
			FDrag = WorkspaceDrag.wdNone;
			LayoutChanged();
		}
	}

	/// <summary>Das gewählte Element (Seite, Band, Element oder etwas außerhalb der Seite).</summary>
	public ReportElement? Selected
	{
		get => FSelected;
		set
		{
			if (value == FSelected) return;
			FSelected = value;
			Invalidate();
		}
	}

	/// <summary>Zoom in Prozent; eine Änderung meldet <see cref="OnZoom"/>.</summary>
	public int Zoom
	{
		get => FZoom;
		set
		{
			// Only clamped to 25..400, not snapped to a step.
			value = ReportUtils.EnsureRange(value, ZOOM_STEPS[0], ZOOM_STEPS[ZOOM_STEPS.Length - 1]);
			if (value == FZoom) return;
			FZoom = value;
			LayoutChanged();
			OnZoom?.Invoke(this, EventArgs.Empty);
		}
	}

	/// <summary>Vorschau: zeigt <see cref="Prepared"/> statt des Entwurfs und lässt nichts bearbeiten.</summary>
	public bool Preview
	{
		get => FPreview;
		set
		{
			if (value == FPreview) return;
			FPreview = value;
			// Editing is off in preview, so an unfinished drag is dropped.
			FDrag = WorkspaceDrag.wdNone;
			LayoutChanged();
		}
	}

	/// <summary>Die in der Vorschau gezeigte vorbereitete Seite (null = leer).</summary>
	public PreparedPage? Prepared
	{
		get => FPrepared;
		set
		{
			FPrepared = value;
			LayoutChanged();
		}
	}

	/// <summary>Pixel je mm beim aktuellen Zoom.</summary>
	private double PxPerMm => this.DeviceDpi / 25.4 * FZoom / 100;

	private int S(int AValue) => ReportUi.S(this, AValue);

	private int Px(double AMm) => ReportUtils.Round(AMm * PxPerMm);

	/// <summary>Ein Band im Entwurf: Titelstreifen und darunter die Fläche in Seitenbreite.</summary>
	private readonly record struct BandBox(ReportBand Band, Rectangle Caption, Rectangle Body);

	/// <summary>Größe des Papiers in Pixeln: in der Vorschau die vorbereitete Seite, im Entwurf mit den Titelstreifen.</summary>
	private Size PaperPixels()
	{
		if (FPreview)
			return FPrepared == null ? Size.Empty : new Size(Px(FPrepared.Width), Px(FPrepared.Height));
		if (FPage == null) return Size.Empty;
		// Height is the larger of the page height and margins plus all band heights, so bands
		// taller than the page grow the paper instead of being cut off. Each band also adds one
		// caption strip.
		var Height = Math.Max(Px(FPage.PageHeight), Px(FPage.MarginTop + FPage.BandsHeight + FPage.MarginBottom));
		return new Size(Px(FPage.PaperWidth), Height + FPage.BandCount * S(CAPTION));
	}

	/// <summary>Das Papier in Inhaltskoordinaten (ohne Bildlauf); schmale Seiten stehen in der Mitte.</summary>
	private Rectangle PaperRect()
	{
		var Paper = PaperPixels();
		// Centres the paper when the client area is wide enough, otherwise keeps it GAP from the
		// left. Example: client 800, paper 600 gives left 100. Client 500 gives (500 - 600) / 2 =
		// -50, so GAP is used.
		return new Rectangle(Math.Max(S(GAP), (ClientSize.Width - Paper.Width) / 2), S(GAP), Paper.Width, Paper.Height);
	}

	/// <summary>Die Bänder der Seite mit ihren Flächen in Inhaltskoordinaten.</summary>
	private List<BandBox> BandBoxes()
	{
		var Result = new List<BandBox>();
		if (FPage == null) return Result;
		var Paper = PaperRect();
		var Left = Paper.Left + Px(FPage.MarginLeft);
		var Width = Px(FPage.PrintWidth);
		var Top = Paper.Top + Px(FPage.MarginTop);
		for (int I = 0; I < FPage.BandCount; I++)
		{
			var Band = FPage[I];
			var Caption = new Rectangle(Left, Top, Width, S(CAPTION));
			var Body = new Rectangle(Left, Caption.Bottom, Width, Px(Band.Height));
			Result.Add(new BandBox(Band, Caption, Body));
			Top = Body.Bottom;
		}
		return Result;
	}

	/// <summary>Fläche eines Elements im Band.</summary>
	private Rectangle ItemRect(Rectangle ABody, ReportItem AItem) =>
		Rectangle.FromLTRB(ABody.Left + Px(AItem.Left), ABody.Top + Px(AItem.Top),
			ABody.Left + Px(AItem.Left + AItem.Width), ABody.Top + Px(AItem.Top + AItem.Height));

	/// <summary>
	/// Nach Änderungen an Seite, Zoom oder Vorschau: Bildlaufbereich anpassen und neu zeichnen.
	/// </summary>
	public void LayoutChanged()
	{
		var Paper = PaperPixels();
		// The scroll area is the paper plus GAP on every side.
		AutoScrollMinSize = new Size(Paper.Width + 2 * S(GAP), Paper.Height + 2 * S(GAP));
		Invalidate();
	}

	/// <summary>Rollt das Band mit seinem Titelstreifen in den sichtbaren Bereich.</summary>
	public void MakeVisible(ReportBand ABand)
	{
		if (FPreview || ABand.Page != FPage) return;
		// The scroll range is refreshed first, so the position set below is not clamped to an
		// outdated range.
		LayoutChanged();
		foreach (var Box in BandBoxes())
		{
			if (Box.Band != ABand) continue;
			// AutoScrollPosition is negative when scrolled, so negating it gives the visible part
			// in content coordinates.
			var View = new Rectangle(-AutoScrollPosition.X, -AutoScrollPosition.Y, ClientSize.Width, ClientSize.Height);
			var Y = View.Y;
			if (Box.Body.Bottom > View.Bottom) Y = Box.Body.Bottom - View.Height + S(GAP);
			// Tested after the lower edge, so for a band taller than the view the caption stays
			// visible.
			if (Box.Caption.Top < Y) Y = Box.Caption.Top - S(GAP);
			AutoScrollPosition = new Point(View.X, Math.Max(0, Y));
			Invalidate();
			return;
		}
	}

	//-- Zeichnen ----------------------------------------------------------------

	protected override void OnPaint(PaintEventArgs e)
	{
		var Graph = e.Graphics;
		Graph.Clear(BackColor);
		// From here on, drawing uses content coordinates; Content() does the inverse for mouse
		// points.
		Graph.TranslateTransform(AutoScrollPosition.X, AutoScrollPosition.Y);
		if (FPreview) PaintPreview(Graph);
		else PaintDesign(Graph);
	}

	private void PaintPaper(Graphics AGraph, Rectangle APaper, bool ASelected)
	{
		// The shadow is drawn before the paper, so only its offset strip at the right and bottom
		// stays visible.
		using (var Shadow = new SolidBrush(Color.FromArgb(90, Color.Black)))
			AGraph.FillRectangle(Shadow, new Rectangle(APaper.Left + S(4), APaper.Top + S(4), APaper.Width, APaper.Height));
		AGraph.FillRectangle(Brushes.White, APaper);
		using var Border = new Pen(ASelected ? SystemColors.Highlight : Color.DimGray, ASelected ? 2 : 1);
		AGraph.DrawRectangle(Border, APaper);
	}

	private void PaintPreview(Graphics AGraph)
	{
		if (FPrepared == null) return;
		var Paper = PaperRect();
		PaintPaper(AGraph, Paper, false);
		// The saved state restores the clip after drawing.
		var State = AGraph.Save();
		try
		{
			AGraph.SetClip(Paper, CombineMode.Intersect);
			ReportPrinter.DrawPreparedPage(AGraph, FPrepared, Paper.Location, PxPerMm, PxPerMm);
		}
		finally
		{
			AGraph.Restore(State);
		}
	}

	/// <summary>Ein Element der Vorlage wie ein vorbereitetes zeichnen: mit seinem Text statt der Werte.</summary>
	private static PreparedItem DesignItem(ReportItem AItem) => new PreparedItem
	{
		Item = AItem,
		Text = AItem switch
		{
			ReportText Text => Text.Text,
			ReportScancode Code => Code.Value,
			ReportChart Chart => Chart.Values,
			_ => ""
		},
		Title = AItem is ReportChart Titled ? Titled.Title : ""
	};

	private static Color ItemColor(ReportItem AItem) => AItem switch
	{
		ReportScancode => COLOR_CODE,
		ReportImage => COLOR_IMAGE,
		ReportChart => COLOR_CHART,
		_ => COLOR_TEXT
	};

	private static Color BandColor(ReportBand ABand) => ABand.Type switch
	{
		BandType.btData => COLOR_MASTER,
		BandType.btChild => COLOR_CHILD,
		_ => COLOR_HEADER
	};

	private void PaintDesign(Graphics AGraph)
	{
		if (FPage == null) return;
		var Paper = PaperRect();
		PaintPaper(AGraph, Paper, FSelected == FPage);
		var Ppm = PxPerMm;

		//Seitenränder als Hilfslinien
		using (var Margin = new Pen(Color.LightGray) { DashStyle = DashStyle.Dash })
			AGraph.DrawRectangle(Margin, Rectangle.FromLTRB(Paper.Left + Px(FPage.MarginLeft), Paper.Top + Px(FPage.MarginTop),
				Paper.Right - Px(FPage.MarginRight), Paper.Bottom - Px(FPage.MarginBottom)));

		using var Outline = new Pen(Color.Gray) { DashStyle = DashStyle.Dot };
		using var Edge = new Pen(Color.Silver) { DashStyle = DashStyle.Dash };
		foreach (var Box in BandBoxes())
		{
			var Band = Box.Band;

			//Titelstreifen: Name, Art und Datenquelle des Bandes
			using (var Fill = new SolidBrush(BandColor(Band)))
				AGraph.FillRectangle(Fill, Box.Caption);
			var Title = Band.Name + ": " + Band.TypeName() + (Band.DataSet != null ? " – " + Band.DataSet.Name : "");
			using (var CaptionFont = new Font(Font, FSelected == Band ? FontStyle.Bold : FontStyle.Regular))
				TextRenderer.DrawText(AGraph, Title, CaptionFont, Rectangle.Inflate(Box.Caption, -S(4), 0), Color.Black,
					TextFormatFlags.Left | TextFormatFlags.VerticalCenter | TextFormatFlags.SingleLine | TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix);
			if (FSelected == Band)
				using (var Mark = new Pen(SystemColors.Highlight, 2))
					AGraph.DrawRectangle(Mark, Rectangle.Inflate(Box.Caption, -1, -1));

			var State = AGraph.Save();
			try
			{
				AGraph.SetClip(Box.Body, CombineMode.Intersect);
				var Frame = Band.FrameItem();
				if (Frame != null)
					ReportPrinter.DrawPreparedItem(AGraph, new PreparedItem { Item = Frame }, Box.Body, Ppm, Ppm);
				for (int I = 0; I < Band.ItemCount; I++)
				{
					var Item = Band.Items(I);
					var Rect = ItemRect(Box.Body, Item);
					ReportPrinter.DrawPreparedItem(AGraph, DesignItem(Item), Rect, Ppm, Ppm);
					// An empty image would draw nothing, so its name marks where it is.
					if (Item is ReportImage Image && Image.Empty)
						TextRenderer.DrawText(AGraph, Image.Name, Font, Rect, COLOR_IMAGE,
							TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.NoPrefix);
					Outline.Color = ItemColor(Item);
					// DrawRectangle covers width + 1 pixels, so one is taken off to stay inside
					// Rect. Zero-size items still get a 0-wide frame.
					AGraph.DrawRectangle(Outline, Rect.Left, Rect.Top, Math.Max(0, Rect.Width - 1), Math.Max(0, Rect.Height - 1));
				}
			}
			finally
			{
				AGraph.Restore(State);
			}
			AGraph.DrawLine(Edge, Box.Body.Left, Box.Body.Bottom - 1, Box.Body.Right, Box.Body.Bottom - 1);
		}

		//Auswahl mit den Griffen rechts, unten und in der Ecke
		if (FSelected is ReportItem Selected && SelectedRect() is Rectangle Chosen)
		{
			using (var Mark = new Pen(SystemColors.Highlight) { DashStyle = DashStyle.Dash })
				AGraph.DrawRectangle(Mark, Chosen.Left, Chosen.Top, Math.Max(0, Chosen.Width - 1), Math.Max(0, Chosen.Height - 1));
			foreach (var Grip in new[] { new Point(Chosen.Right, Chosen.Top + Chosen.Height / 2), new Point(Chosen.Left + Chosen.Width / 2, Chosen.Bottom), new Point(Chosen.Right, Chosen.Bottom) })
			{
				// A square of 2 * S(GRIP) - 1 centred on the grip point. At 96 dpi that is 7 px,
				// from X - 3 to X + 3.
				var Handle = new Rectangle(Grip.X - S(GRIP) + 1, Grip.Y - S(GRIP) + 1, 2 * S(GRIP) - 1, 2 * S(GRIP) - 1);
				AGraph.FillRectangle(SystemBrushes.Highlight, Handle);
			}
		}
	}

	/// <summary>Fläche des gewählten Elements, wenn es auf dieser Seite liegt.</summary>
	private Rectangle? SelectedRect()
	{
		if (FSelected is not ReportItem Item) return null;
		foreach (var Box in BandBoxes())
			if (Box.Band == Item.Parent) return ItemRect(Box.Body, Item);
		return null;
	}

	//-- Maus und Tastatur --------------------------------------------------------

	/// <summary>Mauspunkt in Inhaltskoordinaten (ohne Bildlauf).</summary>
	private Point Content(Point APoint) => new Point(APoint.X - AutoScrollPosition.X, APoint.Y - AutoScrollPosition.Y);

	/// <summary>
	/// Was unter dem Punkt liegt: ein Griff des gewählten Elements (wdSize, wdWidth, wdHeight), die Unterkante eines
	/// Bandes (wdHeight ohne Element), ein Element (wdPending) oder nur ein Band bzw. nichts (wdNone).
	/// </summary>
	private WorkspaceDrag Hit(Point APoint, out ReportBand? ABand, out ReportItem? AItem)
	{
		ABand = null;
		AItem = null;
		var Grip = S(GRIP);
		var Boxes = BandBoxes();
		// Grips are tested first and only for the selected item. If none is hit, band and item are
		// cleared so the later tests start empty.
		if (FSelected is ReportItem Selected && SelectedRect() is Rectangle Chosen)
		{
			// SelectedRect is non-null only when the item's Parent is one of the page's bands, so
			// this cast holds.
			ABand = (ReportBand)Selected.Parent;
			AItem = Selected;
			var NearRight = Math.Abs(APoint.X - Chosen.Right) <= Grip;
			var NearBottom = Math.Abs(APoint.Y - Chosen.Bottom) <= Grip;
			if (NearRight && NearBottom) return WorkspaceDrag.wdSize;
			if (NearRight && Math.Abs(APoint.Y - (Chosen.Top + Chosen.Height / 2)) <= Grip) return WorkspaceDrag.wdWidth;
			if (NearBottom && Math.Abs(APoint.X - (Chosen.Left + Chosen.Width / 2)) <= Grip) return WorkspaceDrag.wdHeight;
			ABand = null;
			AItem = null;
		}
		foreach (var Box in Boxes)
		{
			// The band's lower edge is tested before any item, so dragging there resizes the band
			// even where an item touches it. At 96 dpi the tolerance is 4 / 2 + 1 = 3 px above or
			// below the edge.
			if (APoint.X >= Box.Body.Left && APoint.X < Box.Body.Right && Math.Abs(APoint.Y - Box.Body.Bottom) <= Grip / 2 + 1)
			{
				ABand = Box.Band;
				return WorkspaceDrag.wdHeight;
			}
		}
		foreach (var Box in Boxes)
		{
			if (Box.Caption.Contains(APoint))
			{
				ABand = Box.Band;
				return WorkspaceDrag.wdNone;
			}
			if (!Box.Body.Contains(APoint)) continue;
			ABand = Box.Band;
			// Walks the items back to front, so the item drawn last (on top) wins.
			for (int I = Box.Band.ItemCount - 1; I >= 0; I--)
			{
				var Rect = ItemRect(Box.Body, Box.Band.Items(I));
				// Items flatter than the grip range, such as lines, can also be picked within Grip
				// of their top edge.
				if (Rect.Contains(APoint) || (Rect.Height < Grip && Rect.Left <= APoint.X && APoint.X <= Rect.Right && Math.Abs(APoint.Y - Rect.Top) <= Grip))
				{
					AItem = Box.Band.Items(I);
					return WorkspaceDrag.wdPending;
				}
			}
			// Bodies do not overlap, so the first body hit decides: it is a band without an item.
			return WorkspaceDrag.wdNone;
		}
		return WorkspaceDrag.wdNone;
	}

	protected override void OnMouseDown(MouseEventArgs e)
	{
		base.OnMouseDown(e);
		// Focus is needed so Delete reaches OnKeyDown.
		if (CanFocus) Focus();
		if (FPreview || FPage == null) return;
		var Point = Content(e.Location);
		var Kind = Hit(Point, out var Band, out var Item);
		// Priority is item, then band, then page. A click outside the paper leaves the selection
		// unchanged.
		ReportElement? Target = Item != null ? Item : Band != null ? Band : PaperRect().Contains(Point) ? FPage : null;
		if (Target != null && Target != FSelected)
		{
			FSelected = Target;
			Invalidate();
			OnSelect?.Invoke(this, EventArgs.Empty);
		}
		// Any button selects, but only the left button starts a drag.
		if (e.Button != MouseButtons.Left || Kind == WorkspaceDrag.wdNone) return;
		FDrag = Kind;
		FDragItem = Item;
		FDragBand = Band;
		FDragStart = Point;
		if (Item != null)
		{
			// Called after the selection above has been updated, so this is the rectangle of the
			// clicked item. FGrab keeps the grab point under the mouse while moving.
			var Rect = SelectedRect() ?? Rectangle.Empty;
			FGrab = new Point(Point.X - Rect.Left, Point.Y - Rect.Top);
			FStartWidth = Item.Width;
			FStartHeight = Item.Height;
		}
		else if (Band != null)
			FStartHeight = Band.Height;
	}

	/// <summary>Auf das Raster von 0,5 mm.</summary>
	private static double Snap(double AMm) => Math.Round(AMm * 2) / 2;

	protected override void OnMouseMove(MouseEventArgs e)
	{
		base.OnMouseMove(e);
		if (FPreview || FPage == null) return;
		var Point = Content(e.Location);
		// A drag is dropped when the left button is no longer down, even if no mouse-up arrived.
		if (FDrag == WorkspaceDrag.wdNone || (e.Button & MouseButtons.Left) == 0)
		{
			FDrag = WorkspaceDrag.wdNone;
			Cursor = Hit(Point, out _, out _) switch
			{
				WorkspaceDrag.wdSize => Cursors.SizeNWSE,
				WorkspaceDrag.wdWidth => Cursors.SizeWE,
				WorkspaceDrag.wdHeight => Cursors.SizeNS,
				WorkspaceDrag.wdPending => Cursors.SizeAll,
				_ => Cursors.Default
			};
			return;
		}

		var Ppm = PxPerMm;
		var DeltaX = (Point.X - FDragStart.X) / Ppm;
		var DeltaY = (Point.Y - FDragStart.Y) / Ppm;
		if (FDrag == WorkspaceDrag.wdPending)
		{
			// A pending drag becomes a move only after the pointer leaves the system drag
			// rectangle, so a plain click never shifts an item by snapping.
			if (Math.Abs(Point.X - FDragStart.X) < SystemInformation.DragSize.Width && Math.Abs(Point.Y - FDragStart.Y) < SystemInformation.DragSize.Height) return;
			FDrag = WorkspaceDrag.wdMove;
		}

		var Item = FDragItem;
		switch (FDrag)
		{
			case WorkspaceDrag.wdMove when Item != null:
				{
					var Body = BandBoxes().Find(B => B.Band == Item.Parent).Body;
					// The new position is the mouse point minus the grab offset, relative to the
					// band body, then snapped. It is computed from scratch each time, so rounding
					// does not accumulate.
					Item.SetBounds(Snap((Point.X - FGrab.X - Body.Left) / Ppm), Snap((Point.Y - FGrab.Y - Body.Top) / Ppm), Item.Width, Item.Height);
					break;
				}
			case WorkspaceDrag.wdSize when Item != null:
				// Resizing adds the total delta since mouse down to the start size, rather than
				// stepping from the current size.
				Item.SetBounds(Item.Left, Item.Top, Snap(FStartWidth + DeltaX), Snap(FStartHeight + DeltaY));
				break;
			case WorkspaceDrag.wdWidth when Item != null:
				Item.SetBounds(Item.Left, Item.Top, Snap(FStartWidth + DeltaX), Item.Height);
				break;
			// Order matters: wdHeight with an item resizes the item, and wdHeight without one (a
			// band's lower edge) resizes the band.
			case WorkspaceDrag.wdHeight when Item != null:
				Item.SetBounds(Item.Left, Item.Top, Item.Width, Snap(FStartHeight + DeltaY));
				break;
			case WorkspaceDrag.wdHeight when FDragBand != null:
				FDragBand.Height = Snap(FStartHeight + DeltaY);
				break;
		}
		// Band and item changes can change the paper height, so the scroll range is recomputed.
		LayoutChanged();
	}

	protected override void OnMouseUp(MouseEventArgs e)
	{
		base.OnMouseUp(e);
		//Wird ein Element über einem anderen Band losgelassen, wechselt es dorthin.
		if (FDrag == WorkspaceDrag.wdMove && FDragItem != null && !FPreview)
		{
			var Point = Content(e.Location);
			foreach (var Box in BandBoxes())
				if (Box.Band != FDragItem.Parent && Box.Body.Top <= Point.Y && Point.Y < Box.Body.Bottom)
				{
					var Item = FDragItem;
					// The item changes band first, then its position is recomputed relative to the
					// new band's body.
					Box.Band.AdoptItem(Item);
					Item.SetBounds(Snap((Point.X - FGrab.X - Box.Body.Left) / PxPerMm), Snap((Point.Y - FGrab.Y - Box.Body.Top) / PxPerMm), Item.Width, Item.Height);
					LayoutChanged();
					break;
				}
		}
		FDrag = WorkspaceDrag.wdNone;
		FDragItem = null;
		FDragBand = null;
	}

	protected override void OnKeyDown(KeyEventArgs e)
	{
		base.OnKeyDown(e);
		if (e.Handled || FPreview) return;
		if (e.KeyCode == Keys.Delete && e.Modifiers == Keys.None)
		{
			OnDelete?.Invoke(this, EventArgs.Empty);
			e.Handled = true;
		}
	}

	protected override void OnMouseWheel(MouseEventArgs e)
	{
		if ((ModifierKeys & Keys.Control) == 0)
		{
			base.OnMouseWheel(e);
			return;
		}
		//Strg+Mausrad: eine Zoomstufe weiter oder zurück
		var Index = 0;
		while (Index < ZOOM_STEPS.Length - 1 && ZOOM_STEPS[Index] < FZoom) Index++;
		Zoom = ZOOM_STEPS[ReportUtils.EnsureRange(Index + Math.Sign(e.Delta), 0, ZOOM_STEPS.Length - 1)];
		// Marks the wheel event handled so it does not also scroll.
		if (e is HandledMouseEventArgs Handled) Handled.Handled = true;
	}
}
