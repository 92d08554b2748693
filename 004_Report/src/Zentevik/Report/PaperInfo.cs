namespace Zentevik.Report;

// Eines der Standard-Papiere: Name, Breite und Höhe in mm
public struct PaperInfo(string AName, double AWidth, double AHeight)
{
	/// <summary>
	/// Width and Height are the portrait size; ReportPage swaps them for landscape.
	/// </summary>
	public string Name = AName;
	public double Width = AWidth;
	public double Height = AHeight;
}
