/*
 * Turns script source into a tree of ScriptNode objects. The constructor lexes the whole text into
 * tokens once; ParseModule (a script) or ParseSingle (one expression) then walks them with a
 * recursive-descent parser whose cursor FPos only ever moves forward. Statement methods hand off
 * to block, compound, match and simple parsers, and expression methods descend by precedence from
 * conditional expressions down to atoms. Along the way FDef, FLoops and FGlobals track the
 * enclosing function, the open loops and declared globals, so def, return, break and global can be
 * checked and each function's locals collected. MAX_DEPTH limits both parser nesting (FDepth) and
 * tree height (node Depth).
 */
namespace Zentevik.Report;

using NodeList = System.Collections.Generic.List<ScriptNode>;

/// <summary>Baut aus den Wörtern den Baum - den Bau des Quelltextes - hinein.</summary>

internal class ScriptParser
{
	/// <summary>
	/// Name refuses these, so they can never be variable, function or parameter names; "match",
	/// "case", "range", "Exception" and "_" are not listed and are recognised only by their
	/// position.
	/// </summary>
	private static readonly HashSet<string> KEYWORDS = new ("if elif else def return global pass and or not True False None for while in break continue try except".Split(' '));
	private static readonly HashSet<string> UNSUPPORTED = new HashSet<string>("class import from finally with lambda raise del yield assert nonlocal async await is".Split(' '));
	// Die Wörter, die als Name weder verwendet noch gemeint werden können: die Wörter, die Python kennt (oder Ansätze davon) und unser Skript nicht:
	private const int MAX_DEPTH = 100;

	private readonly List<ScriptToken> FTokens;
	/// <summary>
	/// Keyed by function node and name, so a global declaration only affects the function it
	/// appears in, and assignments to that name there are not added to its Locals.
	/// </summary>
	private readonly HashSet<(ScriptNode AFunction, string AName)> FGlobals = new HashSet<(ScriptNode AFunction, string AName)>();
	private int FPos, FDepth;
	/// <summary>
	/// Counts the for and while bodies being parsed right now: break and continue need it above
	/// zero, and def needs it at zero.
	/// </summary>
	private int FLoops;
	/// <summary>
	/// The def being parsed, or null at module level; return and global need it, and assigned
	/// names, for variables and match subjects go into its Locals.
	/// </summary>
	private ScriptNode FDef;
	/// <summary>
	/// Numbers the match statements, so each one gets its own hidden subject variable: _match1,
	/// _match2 and so on.
	/// </summary>
	private int FMatches;
	

	public ScriptParser(string AText)
	{
		FTokens = ScriptLexer.Read(AText);
	}


	private ScriptToken Current => FTokens[FPos];


	private static EReportScript Error(string AMessage, ScriptToken AToken)
	{
		return new EReportScript(AMessage, AToken.Line, AToken.Column);
	}


	private bool Is(string AText)
	{
		// Only name and operator tokens count, so a number or text literal is never taken for a
		// keyword or symbol.
		return (Current.Text == AText) && (Current.Kind is ScriptTokenKind.tkName or ScriptTokenKind.tkOperator);
	}

	private bool Accept(string AText)
	{
		if (!Is(AText)) 
		{
			return false;
		}
		FPos++; 
		return true;
	}

	// Kann die Stelle nicht so behandelt werden, wird darauf hingewiesen.
	private void Expect(string AText)
	{
		if (!Accept(AText))
		{
			throw Error($"\"{AText}\" erwartet", Current);
		}
	}



	private ScriptNode New(ScriptNodeKind AKind, ScriptToken AToken, params ScriptNode[] AItems)
	{
		ScriptNode Result = new ScriptNode() { Kind = AKind, Line = AToken.Line, Column = AToken.Column };
		Result.Items.AddRange(AItems);
		Deepen(Result, AToken);
		return Result;
	}

	/// <summary>
	/// Sets Depth to one more than the deepest child, so it must run again whenever children are
	/// added after New. A loop such as ParseSum builds a left-leaning chain without recursion, so
	/// FDepth stays low; this limit still stops a+a+…+a once there are about a hundred plus signs.
	/// </summary>
	private static void Deepen(ScriptNode ANode, ScriptToken AToken)
	{
		foreach (ScriptNode Item in ANode.Items)
		{
			ANode.Depth = Math.Max(ANode.Depth, Item.Depth + 1);
		}
		if (ANode.Depth > MAX_DEPTH)
		{
			throw Error("Der Ausdruck ist zu lang", AToken);
		}
	}


	/// <summary>
	/// Each normal exit lowers FDepth again, so it measures the current nesting, not a running
	/// total.
	/// </summary>
	private void Enter()
	{
		if (++FDepth > MAX_DEPTH)
		{
			throw Error("Zu tief verschachtelt", Current);
		}
	}


	private string Name(string AWhat)
	{
		ScriptToken item = Current;
		if (item.Kind != ScriptTokenKind.tkName || KEYWORDS.Contains(item.Text))
		{
			throw Error(AWhat + " erwartet", item);
		}
		if (UNSUPPORTED.Contains(item.Text))
		{
			throw Error($"\"{item.Text}\" gibt es hier nicht", item);
		}
		FPos++;
		return item.Text;
	}

	/// <summary>
	/// A tkIndent at the start of a statement here has no block it could belong to.
	/// </summary>
	public List<ScriptNode> ParseModule()
	{
		NodeList Result = new NodeList();
		while (Current.Kind != ScriptTokenKind.tkEnd)
		{
			if (Current.Kind == ScriptTokenKind.tkIndent)
			{
				throw Error("Unerwartete Einrückung", Current);
			}
			Result.Add(ParseStatement());
		}
		return Result;
	}

	/// <summary>
	/// The lexer ends the tokens with a newline, which is skipped; anything else left over, such as
	/// a second statement, is an error.
	/// </summary>
	public ScriptNode ParseSingle()
	{
		ScriptNode Result = ParseExpression();
		if (Current.Kind == ScriptTokenKind.tkNewLine)
		{
			FPos++;
		}
		if (Current.Kind != ScriptTokenKind.tkEnd)
		{
			throw Error("Unerwartet nach dem Ausdruck", Current);
		}
		return Result;
	}



	/// <summary>
	/// Code on the same line as the colon gives exactly one simple statement, e.g. "if x: pass".
	/// Otherwise a newline and an indent must follow, and statements are read up to the matching
	/// dedent, which is consumed.
	/// </summary>
	private NodeList ParseBlock()
	{
		Expect(":");
		NodeList Result = new NodeList();
		if (Current.Kind != ScriptTokenKind.tkNewLine)
		{
			Result.Add(ParseSimple());
			return Result;
		}
		FPos++;
		if (Current.Kind != ScriptTokenKind.tkIndent)
		{
			throw Error("Eingerückte Anweisung erwartet (notfalls pass)", Current);
		}
		FPos++;
		Enter();
		while (Current.Kind != ScriptTokenKind.tkDedent)
		{
			if (Current.Kind == ScriptTokenKind.tkIndent)
			{
				throw Error("Unerwartete Einrückung", Current);
			}
			Result.Add(ParseStatement());
		}
		FDepth--; FPos++;
		return Result;
	}


	private ScriptNode ParseStatement()
	{

		ScriptToken item = Current;

		// An elif is not a sibling: it becomes the only entry in the previous if's Else list, so
		// "if a … elif b … else …" nests as if a / else (if b / else …).
		if (Is("if"))
		{
			FPos++;
			ScriptNode Result = New(ScriptNodeKind.nkIf, item, ParseExpression());
			Result.Body = ParseBlock();
			ScriptNode LastIf = Result;
			while (Is("elif"))
			{
				ScriptToken Item = Current;
				FPos++;
				ScriptNode NextIf = New(ScriptNodeKind.nkIf, Item, ParseExpression());
				NextIf.Body = ParseBlock();
				LastIf.Else.Add(NextIf);
				LastIf = NextIf;
				// Deepen never looks at Else lists, so the chain's length is counted on the outer
				// node; about a hundred elif branches exceed MAX_DEPTH.
				if (++Result.Depth > MAX_DEPTH)
				{
					throw Error("Zu viele elif", Item);
				}
			}
			if (Accept("else"))
			{
				LastIf.Else = ParseBlock();
			}
			return Result;
		}

		if (Is("for") || Is("while") || Is("try"))
		{
			return ParseCompound();
		}

		if (IsMatchStatement())
		{
			return ParseMatch();
		}

		if (Is("def"))
		{
			// def is allowed only at module level: not inside another def, any indented block or a
			// loop.
			if (FDef != null || FDepth > 0 || FLoops > 0)
			{
				throw Error("def steht nur ganz links", item);
			}
			FPos++;
			ScriptNode Result = New(ScriptNodeKind.nkDef, item);
			Result.Text = Name("Name der Funktion");

			Expect("(");
			while (!Is(")"))
			{
				Result.Names.Add(Name("Parameter"));
				if (!Accept(","))
				{
					break;
				}
			}
			Expect(")");
			// Parameters count as locals from the start, so a later "global" for one of them is
			// rejected.
			FDef = Result;

			foreach (string Argument in Result.Names)
			{
				Result.Locals.Add(Argument);
			}
			Result.Body = ParseBlock();
			FDef = null;

			return Result;
		}

		return ParseSimple();
	}


	/// <summary>
	/// match is not a keyword, so the statement is recognised by looking ahead without moving FPos:
	/// the line must end with a ":" operator and the next line must be indented and start with
	/// case. Otherwise, as in "match = 3", the line is parsed as ordinary code.
	/// </summary>
	private bool IsMatchStatement()
	{
		if ((Current.Kind != ScriptTokenKind.tkName) || (Current.Text != "match"))
		{
			return false;
		}

		int Index = FPos + 1;
		while ((Index < FTokens.Count) && (FTokens[Index].Kind != ScriptTokenKind.tkNewLine)
				&& (FTokens[Index].Kind != ScriptTokenKind.tkEnd))
		{
			Index++;
		}

		// Index is now at the line's end, so Index-1 is its last token and Index+1 and Index+2 are
		// the first two tokens of the next line.
		return (Index + 2 < FTokens.Count) && (FTokens[Index - 1].Text == ":") && (FTokens[Index - 1].Kind == ScriptTokenKind.tkOperator)
			&& (FTokens[Index + 1].Kind == ScriptTokenKind.tkIndent) && (FTokens[Index + 2].Kind == ScriptTokenKind.tkName)
			&& (FTokens[Index + 2].Text == "case");
	}

	/// <summary>
	/// The subject is evaluated once into a hidden variable, and the cases become an if/elif chain
	/// with case _ as the final else. "match x:" with "case 1 | 2: A" and "case _: B" becomes: if
	/// True: _match1 = x; if _match1 == 1 or _match1 == 2: A else: B.
	/// </summary>
	private ScriptNode ParseMatch()
	{
		ScriptToken start = Current;
		FPos++;
		ScriptNode ausdruck = ParseExpression();
		ScriptNode Result;
		string Inhalt = $"_match{++FMatches}";
		Result = New(ScriptNodeKind.nkName, start);
		Result.Text = Inhalt;
		ScriptNode AstItem = New(ScriptNodeKind.nkAssign, start, Result, ausdruck);

		if ((FDef != null) && (!FGlobals.Contains((FDef, Inhalt))))
		{
			FDef.Locals.Add(Inhalt);
		}
		Expect(":");
		if (Current.Kind != ScriptTokenKind.tkNewLine)
		{
			throw Error("Nach match: folgt eine neue Zeile mit case", Current);
		}
		// Skips the newline and the indent that IsMatchStatement has already confirmed.
		FPos++;
		FPos++;
		Enter();
		ScriptNode AstNode = null, AstElse = null; NodeList LastElse = null;

		while (Current.Kind != ScriptTokenKind.tkDedent)
		{
			ScriptToken CaseToken = Current;
			if (!Accept("case"))
			{
				throw Error("case erwartet", CaseToken);
			}
			if (LastElse != null)
			{
				throw Error("Nach case _ darf kein weiteres case stehen", CaseToken);
			}
			ScriptNode Expression = null;
			bool HasElse = false;

			do
			{

				ScriptToken token = Current;

				if ((token.Kind == ScriptTokenKind.tkName) && (token.Text == "_"))
				{
					FPos++;
					HasElse = true;
				}

				else
				{
					ScriptNode Name = New(ScriptNodeKind.nkName, token);
					Name.Text = Inhalt;

					ScriptNode Compare = New(ScriptNodeKind.nkCompare, token, Name);
					Compare.Names.Add("==");

					// Read with ParseSum, so "|" and comparison operators end a pattern; it must
					// be a constant, and names as capture patterns are refused.
					ScriptNode Item = ParseSum();

					if (!Item.IsConstant)
					{
						throw Error("Ein Muster muss ein fester Wert sein (Zahl, Text, True, False oder None)", token);
					}

					Compare.Items.Add(Item);
					Deepen(Compare, token);

					Expression = Expression == null ? Compare : New(ScriptNodeKind.nkOr, token, Expression, Compare);
				}

			} while (Accept("|"));

			if (Is("if"))
			{

				ScriptToken token = Current;
				FPos++;
				ScriptNode Confirm = ParseOr();
				// A guard on a wildcard, as in "case _ if n > 0:", becomes the whole condition,
				// and HasElse is cleared so the case is an ordinary branch. With patterns, the
				// condition is patterns and guard.
				Expression = (HasElse || (Expression == null)) ? Confirm : New(ScriptNodeKind.nkAnd, token,
					Expression, Confirm);
				HasElse = false;
			}

			NodeList InBlock = ParseBlock();

			// With a wildcard among the alternatives, e.g. "case 1 | _:", the comparisons are
			// dropped and the block becomes the else.
			if (HasElse)
			{
				LastElse = InBlock;
			}

			else
			{
				ScriptNode FItem = New(ScriptNodeKind.nkIf, CaseToken, Expression);
				FItem.Body = InBlock;
				if (AstNode == null)
				{
					AstNode = FItem;
				}
				else
				{
					AstElse.Else.Add(FItem);
				}
				AstElse = FItem;
			}
		}

		FDepth--;
		FPos++;
		if (AstNode == null)
		{
			ScriptNode AstTrue = New(ScriptNodeKind.nkIf, start, New(ScriptNodeKind.nkValue, start));
			AstTrue.Items[0].Value = true;
			AstTrue.Body = LastElse ?? new NodeList();
			AstNode = AstTrue;
		}
		else if (LastElse != null)
		{
			AstElse.Else = LastElse;
		}
		// A statement parser returns one node, but the rewrite needs two statements, the
		// assignment and the chain, so they share an always-true if.
		ScriptNode Result2 = New(ScriptNodeKind.nkIf, start, New(ScriptNodeKind.nkValue, start));
		Result2.Items[0].Value = true;
		Result2.Body.Add(AstItem);
		Result2.Body.Add(AstNode);
		return Result2;
	}

	private ScriptNode ParseSimple()
	{

		ScriptToken item = Current;
		if ((item.Kind == ScriptTokenKind.tkName) && UNSUPPORTED.Contains(item.Text))
		{
			throw Error($"\"{item.Text}\" gibt es hier nicht", item);
		}

		ScriptNode Result;
		if (Accept("pass"))
		{
			Result = New(ScriptNodeKind.nkPass, item);
		}
		else if (Is("break") || Is("continue"))
		{

			if (FLoops == 0)
			{
				throw Error(Current.Text + " gibt es nur in einer Schleife", item);
			}
			FPos++;

			Result = New(item.Text == "break" ? ScriptNodeKind.nkBreak : ScriptNodeKind.nkContinue, item);
		}
		else if (Accept("return"))
		{
			if (FDef == null)
			{
				throw Error("return gibt es nur in einer Funktion", item);
			}
			Result = New(ScriptNodeKind.nkReturn, item);
			if (Current.Kind != ScriptTokenKind.tkNewLine)
			{
				Result.Items.Add(ParseExpression());
			}
		}
		else if (Accept("global"))
		{
			if (FDef == null)
			{
				throw Error("global gibt es nur in einer Funktion", item);
			}
			Result = New(ScriptNodeKind.nkGlobal, item);
			do
			{
				string GlobalName = Name("Name");
				// A name that was already assigned in this function, or is a parameter or for
				// variable, can no longer be declared global there.
				if (FDef.Locals.Contains(GlobalName))
				{
					throw Error($"\"{GlobalName}\" wurde vor global schon verwendet", item);
				}
				Result.Names.Add(GlobalName);
				FGlobals.Add((FDef, GlobalName));
			} while (Accept(","));
		}
		else
		{
			// The left side is parsed as a whole expression first and only then checked for an
			// assignment operator, so "a.b = 1" and "f(x)" share one path.
			ScriptNode Expression = ParseExpression();
			string OPERATION = Current.Text;
			if ((Current.Kind == ScriptTokenKind.tkOperator) && (OPERATION is "=" or "+=" or "-=" or "*=" or "/=" or "%=" or "//="))
			{
				ScriptToken token = Current;
				if (Expression.Kind is not ScriptNodeKind.nkName and not ScriptNodeKind.nkMember)
				{
					throw Error("Links steht nichts, dem man etwas zuweisen kann", item);
				}
				FPos++;
				ScriptNode By = ParseExpression();
				if (OPERATION != "=")
				{
					ScriptNode Binary = New(ScriptNodeKind.nkBinary, token, Expression, By);
					// Drops the trailing "=": "+=" gives "+" and "//=" gives "//". "n += 1"
					// becomes n = n + 1, with the same target node as left operand.
					Binary.Text = OPERATION[..^1];

					By = Binary;
				}
				Result = New(ScriptNodeKind.nkAssign, item, Expression, By);
				if ((Expression.Kind == ScriptNodeKind.nkName) && (FDef != null) && !FGlobals.Contains((FDef, Expression.Text)))
				{
					FDef.Locals.Add(Expression.Text);
				}
				// "a = b = 1" lands here because the right side stops before the second "=".
				if (Is("="))
				{
					throw Error("Mehrere Zuweisungen in einer Zeile gibt es nicht", Current);
				}
			}
			else
			{
				Result = New(ScriptNodeKind.nkExpression, item, Expression);
			}
		}
		// Every simple statement, including the one-line form after a colon, consumes its own
		// newline.
		if (Current.Kind != ScriptTokenKind.tkNewLine)
		{
			throw Error("Zeilenende erwartet", Current);
		}
		FPos++;
		return Result;
	}


	/// <summary>
	/// try keeps the except block in Else and does not count as a loop. for accepts only range with
	/// one to three arguments, kept in Items in the order written, and its variable becomes a
	/// function local.
	/// </summary>
	private ScriptNode ParseCompound()
	{
		ScriptToken item = Current;
		FPos++;
		ScriptNode Result;
		if (item.Text == "try")
		{
			Result = New(ScriptNodeKind.nkTry, item);
			Result.Body = ParseBlock();
			if (!Accept("except"))
			{
				throw Error("except erwartet", Current);
			}
			if ((Current.Kind == ScriptTokenKind.tkName) && (Current.Text == "Exception"))
			{
				FPos++;
			}
			Result.Else = ParseBlock();
			return Result;
		}
		else if (item.Text == "while")
		{
			Result = New(ScriptNodeKind.nkWhile, item, ParseExpression());
		}
		else
		{
			Result = New(ScriptNodeKind.nkFor, item);
			Result.Text = Name("Name der Zählvariablen");
			if ((FDef != null) && (!FGlobals.Contains((FDef, Result.Text))))
			{
				FDef.Locals.Add(Result.Text);
			}
			Expect("in");
			if ((Current.Kind != ScriptTokenKind.tkName) || (Current.Text != "range"))
			{
				throw Error("for geht nur über range(..)", Current);
			}
			FPos++;
			Expect("(");
			while (!Is(")"))
			{
				Result.Items.Add(ParseExpression());
				if (!Accept(","))
				{
					break;
				}
			}
			Expect(")");

			int RangeCount = Result.Items.Count;
			if ((RangeCount < 1) || (RangeCount > 3))
			{
				throw Error("range erwartet 1 bis 3 Werte", item);
			}
		}
		FLoops++;
		try
		{
			Result.Body = ParseBlock();
		}
		finally
		{
			FLoops--;
		}
		return Result;
	}



	/// <summary>
	/// Lowest precedence: "a if c else b" gives nkChoose with condition, then value and else value
	/// in that order. The else part recurses, so "a if c else b if d else e" nests to the right.
	/// </summary>
	private ScriptNode ParseExpression()
	{
		Enter();

		ScriptNode Result = ParseOr();
		if (Is("if"))
		{
			ScriptToken item = Current;
			FPos++;
			ScriptNode Cond = ParseOr();
			Expect("else");
			Result = New(ScriptNodeKind.nkChoose, item, Cond, Result, ParseExpression());
		}

		FDepth--;
		return Result;

	}


	private ScriptNode ParseOr()
	{
		ScriptNode Left = ParseAnd();
		while (Is("or"))
		{
			ScriptToken item = Current;
			FPos++;
			Left = New(ScriptNodeKind.nkOr, item, Left, ParseAnd());
		}
		return Left;
	}


	private ScriptNode ParseAnd()
	{
		ScriptNode Left = ParseNot();
		while (Is("and"))
		{
			ScriptToken item = Current;
			FPos++;
			Left = New(ScriptNodeKind.nkAnd, item, Left, ParseNot());
		}
		return Left;
	}


	private ScriptNode ParseNot()
	{
		if (!Is("not"))
		{
			return ParseCompare();
		}

		ScriptToken item = Current;
		FPos++;
		Enter();
		ScriptNode Result = New(ScriptNodeKind.nkNot, item, ParseNot());
		FDepth--;
		return Result;
	}


	/// <summary>
	/// Comparisons chain: "a &lt; b &lt;= c" gives one nkCompare with Items a, b, c and Names
	/// "&lt;", "&lt;=". Deepen runs again because New only saw the first operand.
	/// </summary>
	private ScriptNode ParseCompare()
	{

		ScriptNode item = ParseSum();
		ScriptNode compare = null;


		while (Current.Kind == ScriptTokenKind.tkOperator && Current.Text is "==" or "!=" or "<" or ">" or "<=" or ">=")
		{
			ScriptToken token = Current;
			FPos++;
			if (compare == null)
			{
				compare = New(ScriptNodeKind.nkCompare, token, item);
			}
			compare.Names.Add(token.Text);
			compare.Items.Add(ParseSum());
			Deepen(compare, token);
		}
		return compare ?? item;
	}


	/// <summary>
	/// Left-associative: "a - b - c" builds (a - b) - c, with the operator kept in Text.
	/// </summary>
	private ScriptNode ParseSum()
	{
		ScriptNode key = ParseProduct();
		while (Current.Kind == ScriptTokenKind.tkOperator && Current.Text is "+" or "-")
		{
			ScriptToken item = Current;
			FPos++;
			key = New(ScriptNodeKind.nkBinary, item, key, ParseProduct());
			key.Text = item.Text;
		}
		return key;
	}

	private ScriptNode ParseProduct()
	{
		ScriptNode key = ParseUnary();
		while (Current.Kind == ScriptTokenKind.tkOperator && Current.Text is "*" or "/" or "//" or "%")
		{
			ScriptToken item = Current;
			FPos++;
			key = New(ScriptNodeKind.nkBinary, item, key, ParseUnary());
			key.Text = item.Text;
		}
		return key;
	}


	/// <summary>
	/// A sign binds tighter than * and / but looser than calls and members, so "-f(x)" negates the
	/// call's result.
	/// </summary>
	private ScriptNode ParseUnary()
	{
		if (!(Current.Kind == ScriptTokenKind.tkOperator && Current.Text is "+" or "-"))
		{
			return ParsePostfix();
		}

		ScriptToken item = Current;
		FPos++;
		Enter();
		ScriptNode Result = New(ScriptNodeKind.nkUnary, item, ParseUnary());
		Result.Text = item.Text;
		FDepth--;
		return Result;
	}


	/// <summary>
	/// A member access becomes nkMember with its object in Items[0]. A call on a name gives nkCall,
	/// with the arguments in Items; a call on a member gives nkMethod, with the object first and
	/// then the arguments, and the member node is dropped. "f()()" is refused.
	/// </summary>
	private ScriptNode ParsePostfix()
	{

		ScriptNode key = ParseAtom();

		while (true)
		{

			ScriptToken item = Current;
			if (Accept("."))
			{

				key = New(ScriptNodeKind.nkMember, item, key);
				key.Text = Name("Name nach dem Punkt");
			}

			else if (Is("("))
			{

				if (key.Kind is not ScriptNodeKind.nkName and not ScriptNodeKind.nkMember)
				{
					throw Error("Aufrufen lassen sich nur Funktionen", item);
				}

				FPos++;
				ScriptNode part = New(key.Kind == ScriptNodeKind.nkName ? ScriptNodeKind.nkCall : ScriptNodeKind.nkMethod, item);

				if (key.Kind == ScriptNodeKind.nkMember)
				{
					part.Items.Add(key.Items[0]);
				}
				part.Text = key.Text;
				// Keeps the position of the name rather than of the "(", so errors point at the
				// function.
				part.Line = key.Line;
				part.Column = key.Column;

				while (!Is(")"))
				{
					part.Items.Add(ParseExpression());
					if (!Accept(","))
					{
						break;
					}
				}
				Expect(")");
				Deepen(part, item);

				key = part;
			}
			else
			{
				break;
			}
		}
		return key;
	}


	/// <summary>
	/// Number and text tokens bring their parsed value, a decimal or a string, in Value. Any other
	/// name except True, False and None goes through Name, so a keyword where a value belongs is
	/// reported as a missing value.
	/// </summary>
	private ScriptNode ParseAtom()
	{
		ScriptToken item = Current;

		ScriptTokenKind k = item.Kind;
		if ((k == ScriptTokenKind.tkNumber) || (k == ScriptTokenKind.tkText))
		{
			FPos++;
			ScriptNode Result1 = New(ScriptNodeKind.nkValue, item);
			Result1.Value = item.Value;
			return Result1;
		}

		if (Accept("("))
		{
			ScriptNode Result1 = ParseExpression();
			Expect(")");
			return Result1;
		}


		if (item.Kind == ScriptTokenKind.tkName)
		{

			string s = item.Text;
			if (s is "True" or "False" or "None")
			{
				FPos++;
				ScriptNode Result1 = New(ScriptNodeKind.nkValue, item);
				Result1.Value = item.Text == "None" ? null : (object)(item.Text == "True");
				return Result1;
			}


			ScriptNode Result = New(ScriptNodeKind.nkName, item);
			Result.Text = Name("Wert");
			return Result;
		}
		throw Error(item.Kind == ScriptTokenKind.tkNewLine || item.Kind == ScriptTokenKind.tkEnd ? "Hier fehlt ein Wert" : $"Unerwartet: \"{item.Text}\"", item);
	}
}
