using Zentevik.Controls;

namespace DalreTec.Tests;

public class ScancodeTests
{
	[Fact]
	public void Codes_have_their_standard_sizes_and_modules()
	{
		// Code 128 (Zeichensatz C): Start, 5 Ziffernpaare, Prüfzeichen je 11 Module, Stopp 13
		using var bar = new Scancode(ScancodeKind.scBar, "1234567890");
		Assert.True(bar.Valid);
		// The width is 11 + 5 × 11 + 11 + 13 = 90 modules, with a quiet zone of 10.
		Assert.Equal((90, 1, 10), (bar.ModuleCols, bar.ModuleRows, bar.QuietZone));
		Assert.Equal((true, true, false, true, false), (bar[0, 0], bar[1, 0], bar[2, 0], bar[3, 0], bar[4, 0]));
		Assert.True(bar[89, 0]);

		// QR Version 1: 21 x 21, Suchmuster in den Ecken (Ring, heller Ring, Kern, Trennlinie)
		using var qr = new Scancode(ScancodeKind.scQR, "HELLO");
		Assert.Equal((21, 21, 4), (qr.ModuleCols, qr.ModuleRows, qr.QuietZone));
		// Top-left finder: dark ring at 0,0, light ring at 1,1, dark core at 3,3 and light
		// separator at 7,7. The top-right finder starts at 20,0.
		Assert.Equal((true, false, true, false, true), (qr[0, 0], qr[1, 1], qr[3, 3], qr[7, 7], qr[20, 0]));

		// DataMatrix: quadratisch, durchgehende L-Kante links und unten, Taktmuster oben
		using var matrix = new Scancode(ScancodeKind.scMatrix, "1234567890");
		int n = matrix.ModuleCols;
		Assert.Equal((12, 12, 1), (n, matrix.ModuleRows, matrix.QuietZone));
		for (int i = 0; i < n; i++)
			Assert.True(matrix[0, i] && matrix[i, n - 1]);
		Assert.Equal((true, false, true), (matrix[0, 0], matrix[1, 0], matrix[2, 0]));
	}

	[Fact]
	public void Text_that_cannot_be_encoded_is_not_valid()
	{
		using var umlaut = new Scancode(ScancodeKind.scBar, "Öl");
		using var empty = new Scancode(ScancodeKind.scQR, "");
		// An invalid symbol has no modules at all.
		Assert.Equal((false, 0, 0), (umlaut.Valid, umlaut.ModuleCols, umlaut.ModuleRows));
		Assert.False(empty.Valid);
	}
}
