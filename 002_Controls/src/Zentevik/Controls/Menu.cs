/*
 * Gives menus, toolbars, status bars and context menus a flat look. AcColorTable collapses
 * gradients, borders and highlights into three colors. AcToolStripRenderer draws with that table
 * and sets text and arrow colors itself. Each strip class installs its own renderer and a
 * ForeColor in its constructor; the item classes only forward base constructors.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Zentevik.Controls;

// Professional color table and renderer with flat style colors.
// Shared by the menu strip, its drop-downs and the toolbars.

public class AcColorTable : ProfessionalColorTable
{
	public AcColorTable()
	{
		// Members not overridden here take the base table's visual-style colors rather than system
		// colors.
		UseSystemColors = false;
	}

	/// <summary>
	/// Back, Hot and Dark are computed on every read, not cached, so the table follows whatever
	/// AcStyle returns at paint time.
	/// </summary>
	private static Color Back => AcStyle.StyleColor(SystemColors.Control);

	private static Color Hot => AcStyle.GetColor(AcColorType.ctHotButton);

	private static Color Dark => AcStyle.StyleColor(SystemColors.ControlDark);

	public override Color ToolStripDropDownBackground => Back;

	public override Color ImageMarginGradientBegin => Back;
	public override Color ImageMarginGradientMiddle => Back;
	public override Color ImageMarginGradientEnd => Back;

	/// <summary>
	/// Begin and end colors are equal, so the bars paint as solid fills.
	/// </summary>
	public override Color MenuStripGradientBegin => Back;
	public override Color MenuStripGradientEnd => Back;

	public override Color ToolStripGradientBegin => Back;
	public override Color ToolStripGradientMiddle => Back;
	public override Color ToolStripGradientEnd => Back;

	public override Color ToolStripContentPanelGradientBegin => Back;
	public override Color ToolStripContentPanelGradientEnd => Back;
	public override Color ToolStripPanelGradientBegin => Back;
	public override Color ToolStripPanelGradientEnd => Back;
	public override Color StatusStripGradientBegin => Back;
	public override Color StatusStripGradientEnd => Back;

	public override Color MenuBorder => Dark;
	/// <summary>
	/// Selected and pressed items use Hot for both fill and border, so a selection is one flat
	/// block with no distinct outline.
	/// </summary>
	public override Color MenuItemBorder => Hot;
	public override Color MenuItemSelected => Hot;
	public override Color MenuItemSelectedGradientBegin => Hot;
	public override Color MenuItemSelectedGradientEnd => Hot;
	public override Color MenuItemPressedGradientBegin => Hot;
	public override Color MenuItemPressedGradientMiddle => Hot;
	public override Color MenuItemPressedGradientEnd => Hot;

	public override Color ButtonSelectedBorder => Hot;
	public override Color ButtonSelectedGradientBegin => Hot;
	public override Color ButtonSelectedGradientMiddle => Hot;
	public override Color ButtonSelectedGradientEnd => Hot;
	public override Color ButtonPressedBorder => Hot;
	public override Color ButtonPressedGradientBegin => Hot;
	public override Color ButtonPressedGradientMiddle => Hot;
	public override Color ButtonPressedGradientEnd => Hot;
	public override Color ButtonCheckedGradientBegin => Hot;
	public override Color ButtonCheckedGradientMiddle => Hot;
	public override Color ButtonCheckedGradientEnd => Hot;

	public override Color CheckBackground => Hot;

	/// <summary>
	/// Both separator lines use Dark, drawing a single-tone rule instead of an etched pair.
	/// </summary>
	public override Color SeparatorDark => Dark;
	public override Color SeparatorLight => Dark;

	/// <summary>
	/// The border matches the background and the light grip dots blend into it, leaving only the
	/// dark dots visible.
	/// </summary>
	public override Color ToolStripBorder => Back;
	public override Color GripDark => Dark;
	public override Color GripLight => Back;
}

public class AcToolStripRenderer : ToolStripProfessionalRenderer
{
	public AcToolStripRenderer() : base(new AcColorTable())
	{
		RoundedEdges = false;
	}

	protected override void OnRenderItemText(ToolStripItemTextRenderEventArgs e)
	{
		// Text color depends only on the enabled state and replaces the item's own ForeColor; for
		// example, a disabled item always draws in GrayText.
		e.TextColor = e.Item.Enabled
			? AcStyle.StyleColor(SystemColors.ControlText)
			: AcStyle.StyleColor(SystemColors.GrayText);
		base.OnRenderItemText(e);
	}

	protected override void OnRenderArrow(ToolStripArrowRenderEventArgs e)
	{
		// Arrows always use ControlText, even on disabled items.
		e.ArrowColor = AcStyle.StyleColor(SystemColors.ControlText);
		base.OnRenderArrow(e);
	}
}

public class AcMenuStrip : MenuStrip
{
	public AcMenuStrip()
	{
		Renderer = new AcToolStripRenderer();
		ForeColor = AcStyle.StyleColor(SystemColors.ControlText);
	}
}

public class AcToolStrip : ToolStrip
{
	public AcToolStrip()
	{
		Renderer = new AcToolStripRenderer();
		ForeColor = AcStyle.StyleColor(SystemColors.ControlText);
	}
}

public class AcStatusStrip : StatusStrip
{
	public AcStatusStrip()
	{
		Renderer = new AcToolStripRenderer();
		ForeColor = AcStyle.StyleColor(SystemColors.ControlText);
	}
}

public class AcContextMenu : ContextMenuStrip
{
	public AcContextMenu()
	{
		Renderer = new AcToolStripRenderer();
		ForeColor = AcStyle.StyleColor(SystemColors.ControlText);
	}

	public AcContextMenu(IContainer container) : this()
	{
		// Registers with the container so the menu is disposed with it; a null container only
		// skips registration.
		container?.Add(this);
	}
}

public class AcMenuItem : ToolStripMenuItem
{
	public AcMenuItem() {}
	public AcMenuItem(string text) : base(text) {}
	public AcMenuItem(string text, Image image) : base(text, image) {}
	public AcMenuItem(string text, Image image, System.EventHandler onClick)
		: base(text, image, onClick) {}
	public AcMenuItem(string text, Image image, params ToolStripItem[] dropDownItems)
		: base(text, image, dropDownItems) {}
}

public class AcMenuSeparator : ToolStripSeparator {}

public class AcToolButton : ToolStripButton
{
	public AcToolButton() {}
	public AcToolButton(string text) : base(text) {}
	public AcToolButton(string text, Image image, System.EventHandler onClick)
		: base(text, image, onClick) {}
}

public class AcToolLabel : ToolStripLabel
{
	public AcToolLabel() {}
	public AcToolLabel(string text) : base(text) {}
}

public class AcToolDropDown : ToolStripDropDownButton
{
	public AcToolDropDown() {}
	public AcToolDropDown(string text) : base(text) {}
}
