using System.Collections.Generic;
using ZXing;
using ZXing.Common;
using ZXing.Datamatrix;
using ZXing.Datamatrix.Encoder;
using ZXing.OneD;
using ZXing.QrCode;

namespace Zentevik.Controls;

/// <summary>
/// Modul-Matrix eines Strichcodes (Code 128, eine Zeile), QR-Codes oder DataMatrix-Codes.
/// Die Kodierung übernimmt ZXing.Net; die Matrix enthält keine Ruhezone, deren Breite in Modulen steht in QuietZone.
/// </summary>
public class Scancode : IDisposable
{
	private readonly ScancodeKind FKind;
	private bool[] FBar;
	private BitMatrix FMatrix;

	/// <summary>Code der Art AKind für den Text AText kodieren; misslingt es, ist Valid falsch</summary>
	public Scancode(ScancodeKind AKind, string AText)
	{
		FKind = AKind;
		if (string.IsNullOrEmpty(AText))
			return;
		try
		{
			var Hints = new Dictionary<EncodeHintType, object> { [EncodeHintType.MARGIN] = 0 };
			switch (AKind)
			{
				case ScancodeKind.scBar:
					FBar = new Code128Writer().encode(AText);
					break;
				case ScancodeKind.scQR:
					Hints[EncodeHintType.CHARACTER_SET] = "UTF-8";
					FMatrix = new QRCodeWriter().encode(AText, BarcodeFormat.QR_CODE, 0, 0, Hints);
					break;
				case ScancodeKind.scMatrix:
					Hints[EncodeHintType.DATA_MATRIX_SHAPE] = SymbolShapeHint.FORCE_SQUARE;
					FMatrix = new DataMatrixWriter().encode(AText, BarcodeFormat.DATA_MATRIX, 0, 0, Hints);
					break;
			}
		}
		catch (Exception)
		{
			/* Nicht kodierbarer Inhalt (z. B. Umlaute im Code 128) */
			FBar = null;
			FMatrix = null;
		}
	}

	/// <summary>Art des Codes</summary>
	public ScancodeKind Kind => FKind;

	/// <summary>Der Text ließ sich kodieren</summary>
	public bool Valid => FBar != null || FMatrix != null;

	/// <summary>Anzahl der Modulspalten (ohne Ruhezone)</summary>
	public int ModuleCols => FBar != null ? FBar.Length : FMatrix != null ? FMatrix.Width : 0;

	/// <summary>Anzahl der Modulzeilen (Strichcode: 1)</summary>
	public int ModuleRows => FBar != null ? 1 : FMatrix != null ? FMatrix.Height : 0;

	/// <summary>Vorgeschriebene Ruhezone je Seite in Modulen</summary>
	public int QuietZone => FKind switch
	{
		ScancodeKind.scBar => 10,
		ScancodeKind.scQR => 4,
		_ => 1
	};

	/// <summary>Modul gesetzt (dunkel)?</summary>
	public bool this[int ACol, int ARow] => FBar != null ? FBar[ACol] : FMatrix[ACol, ARow];

	/// <summary>Matrix freigeben</summary>
	public void Dispose()
	{
		FBar = null;
		FMatrix = null;
		GC.SuppressFinalize(this);
	}
}
