namespace Zentevik.Report;

/// <summary>Zerschneidet den Quelltext in die einzelnen Wörter.</summary>

internal static class ScriptLexer
{
	/// <summary>
	/// Longer operators must stay ahead of their prefixes, because the first match wins. If "/"
	/// came before "//=", the text "//=" would be cut into three tokens.
	/// </summary>
	private static readonly string[] OPERATORS = { "//=", "**", "==", "!=", "<=", ">=", "//", "+=", "-=", "*=",
		"/=", "%=", "+", "-", "*", "/", "%", "(", ")", ",", ".", ":", "=", "<", ">", "|" };

	/// <summary>Zerschneidet den Text in die einzelnen Wörter und rückt in diese Wörter Zeile, Spalte und Stand zein.</summary>

	public static List<ScriptToken> Read(string AText)
	{

		// Der Text wird auf die Zeilengrenzen eines UNIX-Betriebssystems gebracht.

		string Text = AText.Replace("\r\n", "\n").Replace('\r', '\n');
		// Damit gibt es auch in Texten keinen misslichen Wagenrücklauf mehr.

		List<ScriptToken> Result = new List<ScriptToken>();
		// Das ist das Ergebnis des Zerschneidens, das einzelne ScriptToken-Wörter bzw. deren Liste.

		Stack<int> Indents = new Stack<int>();
		// Die Anzahl der aktuellen Leerzeichen steht als 0 im Stapel der Leerzeichen-Anzahlen.

		Indents.Push(0);

		// Columns are 1-based and counted from Start, the index of the first character of the
		// current line.
		int p = 0, Line = 1, Start = 0, Depth = 0;
		// Dieses p ist die Position im Text, die rechnerisch die Anzahl der bisher zerschnittenen Zeichen bildet; Line ist die Zeile und Start ist der Null-Punkt der Spaltenanzahl.

		bool Leading = true;


		while (p < Text.Length)
		{

			// Am Anfang einer Zeile ist diese Variable auf True gesetzt, dann wird die Einrückung gezählt.

			if (Leading)
			{

				int Indent = 0;
				// Für jeden Tabulator reihen sich acht Leerzeichen hintereinander, sozusagen.
				while ((p < Text.Length) && ((Text[p] == '\t') || (Text[p] == ' ')))
				{
					// A tab moves to the next multiple of eight: indent 3 becomes 8, and indent 8
					// becomes 16.
					Indent = Text[p] == '\t' ? Indent / 8 * 8 + 8 : Indent + 1;
					p++;
				}

				// Falls die Zeile weder leer noch ein Kommentar ist:

				if ((p < Text.Length) && (Text[p] != '\n') && (Text[p] != '#'))
				{

					// dann muss man das in Hinsicht auf den bisherigen Einrückraum (Ebene des Leerzeichenstapels) beachten.

					if (Indent > Indents.Peek())
					{
						Indents.Push(Indent);
						AddToken(ScriptTokenKind.tkIndent, "");
					}

					else while (Indent < Indents.Peek())
					{
						Indents.Pop();
						AddToken(ScriptTokenKind.tkDedent, "");
					}

					// After popping, the indent must equal an earlier level. With levels 0, 4 and
					// 8, an indent of 6 pops 8 and then fails against 4.
					if (Indent != Indents.Peek())
					{
						throw new EReportScript("Die Einrückung passt zu keiner Zeile darüber", Line, p - Start + 1);
					}
				}
				// Blank and comment lines leave the indent stack untouched.
				Leading = false;
			}

			// So, und nun das Zerschneiden:

			else
			{
				char ch = Text[p];

				if (ch == '\n')
				{

					// zum Ende der Zeile gibt es auch ein Wort, hiernach:

					if (Depth == 0 && Result.Count > 0 && Result[^1].Kind != ScriptTokenKind.tkIndent && Result[^1].Kind != ScriptTokenKind.tkDedent && Result[^1].Kind != ScriptTokenKind.tkNewLine)
					{
						AddToken(ScriptTokenKind.tkNewLine, "");
					}

					// Inside parentheses the next line's indentation is not measured.
					p++; Line++; Start = p;

					// Und der Leerzeichenstapel kann neu anstehen - bzw. noch die Räume auswerten:

					Leading = Depth == 0;
				}

				// Leerzeichen und Tabulatoren sind egal:

				else if ((ch == '\t') || (ch == ' '))
				{
					p++;
				}

				// Kommentare überlesen wir:

				else if (ch == '#')
				{

					// jedes Zeichen überlesen wir bis zum Zeilenende:

					while ((p < Text.Length) && (Text[p] != '\n')) p++;
				}

				// Buchstaben und Unterstrich sind für Namen, also Variablen, Funktionen oder Schlüsselwörter gedacht.

				else if (char.IsLetter(ch) || ch == '_')
				{

					int s = p;

					while ((p < Text.Length) && (char.IsLetterOrDigit(Text[p]) || (Text[p] == '_'))) p++;
					// Nummern sind da erlaubt, deswegen dieses "OrDigit".

					AddToken(ScriptTokenKind.tkName, Text[s..p]).Column = s - Start + 1;
				}


				// Nummern (bzw. Zahlen) werden zerschnitten:

				else if (char.IsAsciiDigit(ch) || ((ch == '.') && (p + 1 < Text.Length) && char.IsAsciiDigit(Text[p + 1])))
				{

					int s = p;
					while ((p < Text.Length) && char.IsAsciiDigit(Text[p])) p++;
					if ((p < Text.Length) && (Text[p] == '.'))
					{
						p++;
						while ((p < Text.Length) && char.IsAsciiDigit(Text[p])) p++;
					}
					// A letter right after the digits is rejected, e.g. "12abc".
					if ((p < Text.Length) && char.IsLetter(Text[p]))
					{
						throw new EReportScript("Ungültige Zahl", Line, s - Start + 1);
					}
					ScriptToken Item = AddToken(ScriptTokenKind.tkNumber, Text[s..p]);
					Item.Column = s - Start + 1;
					// Only digits and at most one point reach here, so a failure means the value
					// is outside decimal's range.
					if (!decimal.TryParse(Item.Text, System.Globalization.NumberStyles.AllowDecimalPoint, System.Globalization.CultureInfo.InvariantCulture, out decimal Value))
					{
						throw new EReportScript("Die Zahl ist zu groß", Line, Item.Column);
					}
					Item.Value = Value;
				}


				// Texte sind mit Anführungszeichen oder Hochkommas umfasst:

				else if ((ch == '"') || (ch == '\''))
				{

					p++;
					int s = p - 1;
					// Der Anfang des Textes samt Anführungszeichen

					System.Text.StringBuilder Sb = new System.Text.StringBuilder();
					while (true)
					{

						// Falls nun das Zeichen einen Abbruch bedeutet,

						if ((p >= Text.Length) || (Text[p] == '\n'))
						{
							throw new EReportScript("Der Text ist nicht abgeschlossen", Line, s - Start + 1);
						}

						if (Text[p] == ch)
						{
							p++;
							break;
						}

						// A backslash before a line end or at the end of the text is kept as is.
						// Unknown escapes keep their backslash, so "\q" stays "\q".
						if ((Text[p] == '\\') && (p + 1 < Text.Length) && (Text[p + 1] != '\n'))
						{
							p++;

							switch (Text[p])
							{
								case 'n': Sb.Append('\n'); break;
								case 't': Sb.Append('\t'); break;
								case '"': case '\'': case '\\': Sb.Append(Text[p]); break;
								default: Sb.Append('\\').Append(Text[p]); break;
							}
							p++;
						}

						else Sb.Append(Text[p++]);
					}
					// Text stays empty and the decoded string goes into Value.
					ScriptToken Item = AddToken(ScriptTokenKind.tkText, "");
					Item.Column = s - Start + 1;
					Item.Value = Sb.ToString();
				}

				else
				{
					string Str = OPERATORS.FirstOrDefault(O => string.CompareOrdinal(Text, p, O, 0, O.Length) == 0);

					if (Str == null)
					{
						throw new EReportScript($"Unerwartetes Zeichen \"{ch}\"", Line, p - Start + 1);
					}

					AddToken(ScriptTokenKind.tkOperator, Str);

					if (Str == "(")
					{
						Depth++;
					}

					// An unmatched ")" never drives Depth below zero.
					if ((Str == ")") && (Depth > 0))
					{
						Depth--;
					}
					p += Str.Length;
				}
			}
		}

		if (Result.Count > 0 && Result[^1].Kind != ScriptTokenKind.tkNewLine)
		{
			AddToken(ScriptTokenKind.tkNewLine, "");
		}

		// Each open level is closed with one dedent. The bottom 0 is popped by the test itself.
		while (Indents.Pop() > 0)
		{
			AddToken(ScriptTokenKind.tkDedent, "");
		}
		
		AddToken(ScriptTokenKind.tkEnd, "");
		return Result;

		ScriptToken AddToken(ScriptTokenKind AKind, string AValue)
		{
			// Column defaults to the current position. Names, numbers and texts overwrite it
			// afterwards, because p already points past them.
			ScriptToken Token = new ScriptToken() { Kind = AKind, Text = AValue, Line = Line, Column = p - Start + 1 };
			Result.Add(Token);
			return Token;
		}
	}
}
