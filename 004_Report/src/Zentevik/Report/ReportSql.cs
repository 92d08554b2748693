/*
 * Static helpers for data sources: mapping a stored type name to its class, linking masters by
 * name after loading, running a parameterised statement into a DataTable, reading column names and
 * types without rows, and checking that a statement only reads. Fetch and Columns open the
 * connection when needed and convert inline parameters to named ones through the Connector class.
 * The read-only check scans the text twice, first with MySQL comment and escape rules and then
 * with the general rules. It returns an empty string only when both scans pass.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Text.RegularExpressions;
using Zentevik.Connector;

namespace Zentevik.Report
{
  /***** SQL FÜR DIE DATENQUELLEN *****/

  /* Hier werden die Anweisungen mit benannten Parametern ausgeführt, die
  Spaltenangaben von Abfragen gelesen und geprüft, ob eine Anweisung nur
  lesend auf die Datenbank zugreift. */

  public static class ReportSql
  {
    /// <summary>
    /// Names are compared with ReportUtils.SameText; any other name throws EReportFile.
    /// </summary>
    public static Type DataSetClassOf(String ABaseName)
      => ReportUtils.SameText(ABaseName, "Query") ? typeof(ReportQuery) :
      ReportUtils.SameText(ABaseName, "Memory") ? typeof(ReportMemory) :
      throw new EReportFile($@"Unbekannte Datenquelle ""{ABaseName}""");

    /// <summary>
    /// Needs the complete list, because a master may come later in the list than the data set that
    /// names it.
    /// </summary>
    public static void ResolveMasters(List<ReportDataSet> AItems)
    {
      for (int I = 0; I < AItems.Count; I++)
      {
        if (AItems[I] is ReportMemory Memory && Memory.FMasterName != "")
        {
          // Den Master nach seinem Namen zuordnen:
          ReportDataSet? Master = AItems.Find(D => ReportUtils.SameText(D.Name, Memory.FMasterName));
          // Walks up from the found master, so a chain that leads back to this memory source is
          // rejected before it is linked.
          for (ReportDataSet? C = Master; C != null; C = C.MasterSource)
            if (C == Memory)
              throw new EReportFile($@"Master von {Memory.Name} ergibt eine Schleife");
          // A name with no match throws through the throw expression before SetMasterDirect is
          // called.
          Memory.SetMasterDirect(Master ??
            throw new EReportFile($@"Master ""{Memory.FMasterName}"" von {Memory.Name} fehlt"));
          Memory.FMasterName = "";
        }
        // A query accepts only another query as master; when several names match, the last one in
        // the list stays set.
        if (AItems[I] is ReportQuery Query && Query.FMasterName != "")
        {
          // Den Master nach seinem Namen zuordnen:
          for (int J = 0; J < AItems.Count; J++)
            if (AItems[J] is ReportQuery Q &&
              ReportUtils.SameText(AItems[J].Name, Query.FMasterName))
              Query.SetMasterDirect(Q);
          if (Query.Master == null)
            throw new EReportFile(
              $@"Master ""{Query.FMasterName}"" von {Query.Name} fehlt");
          Query.FMasterName = "";
        }
      }
    }

    public static string[] SqlParams(string ASQL)
      => Connector.Connector.SqlParams(ASQL);

    // #DEIXDWNXZC.1 Anweisung mit Inline-Parametern in eine Anweisung mit benannten Parametern wandeln
    private static string ToNamedParams(string ASQL)
      => Connector.Connector.ToNamedParams(ASQL);

    // #DEIXDWNXZC.1 Datensätze nach einer Anweisung zurückgeben
    public static DataTable Fetch(DbConnection AConnection, String ASQL, int AMaxRows,
      Func<string, object?> AValue)
    {
      // AValue is asked once for each name that SqlParams returns from the original text.
      string[] A = SqlParams(ASQL);
      if (AConnection.State != ConnectionState.Open)
        AConnection.Open();
      using DbCommand Command = AConnection.CreateCommand();
      Command.CommandText = ToNamedParams(ASQL);
      foreach (String Name in A)
      {
        object? X = AValue(Name);
        // A string array stands for a list. For example, "@ids" with values a and b becomes
        // "@ids_0, @ids_1" with one parameter each, and an empty array becomes NULL. The lookahead
        // stops "@id" from matching the start of "@idx".
        if (X is String[] P)
        {
          // Für eine oder mehrere Listenvariablen muss die Anweisung angepasst werden:
          String[] Names = (P.Select((_, i) => "@" + Name + "_" +
            i.ToString(System.Globalization.CultureInfo.InvariantCulture))).ToArray();
          Command.CommandText = Regex.Replace(Command.CommandText,
            "@" + Regex.Escape(Name) + @"(?![\p{L}\p{Nd}_])",
            P.Length == 0 ? "NULL" : string.Join(", ", Names), RegexOptions.IgnoreCase);
          for (int I = 0; I < P.Length; I++)
          {
            DbParameter Item = Command.CreateParameter();
            Item.ParameterName = Names[I];
            Item.Value = P[I];
            Command.Parameters.Add(Item);
          }
        }
        else
        {
          // Any value that is not a string array is bound as a single parameter "@name".
          DbParameter P0 = Command.CreateParameter();
          P0.ParameterName = "@" + Name;
          P0.Value = X;
          Command.Parameters.Add(P0);
        }
      }
      DataTable T = new();
      using DbDataReader Reader = Command.ExecuteReader();
      for (int I = 0; I < Reader.FieldCount; I++)
      {
        Type F = Reader.GetFieldType(I)!;
        T.Columns.Add(Reader.GetName(I), F);
      }
      object?[] Values = new object?[Reader.FieldCount];
      // AMaxRows of zero or less means no limit; 100 stops after the hundredth row without reading
      // any further.
      while ((AMaxRows <= 0 || T.Rows.Count < AMaxRows) && Reader.Read())
      {
        // The values buffer is reused, because Rows.Add copies the values into a new row.
        Reader.GetValues(Values);
        T.Rows.Add(Values);
      }
      return T;
    }

    // #DEIXDWNXZC.1 Spaltenangaben der Satzanweisung lesen
    public static (string Name, Type Type)[] Columns(DbConnection AConnection, string ASQL)
    {
      if (AConnection.State != ConnectionState.Open)
        AConnection.Open();
      using DbCommand Command = AConnection.CreateCommand();
      Command.CommandText = ToNamedParams(ASQL);
      // Limits the schema query to five seconds.
      Command.CommandTimeout = 5;
      foreach (string Name in SqlParams(ASQL))
      {
        DbParameter P = Command.CreateParameter();
        P.ParameterName = "@" + Name;
        // List parameters are not expanded here; each name gets a single DBNull, which is enough
        // for SchemaOnly to return the column layout.
        P.Value = DBNull.Value;
        Command.Parameters.Add(P);
      }
      using DbDataReader Data = Command.ExecuteReader(CommandBehavior.SchemaOnly);
      (string, Type)[] C = new (string, Type)[Data.FieldCount];
      for (int I = 0; I < C.Length; I++)
        C[I] = (Data.GetName(I), Data.GetFieldType(I) ?? typeof(String));
      return C;
    }

    /// <summary>
    /// Only the statement's first word is compared with this list.
    /// </summary>
    private static readonly string[] FIRST_WORDS = ["SELECT", "WITH", "SHOW", "DESCRIBE", "DESC", "EXPLAIN"];

    /// <summary>
    /// Matched as whole upper-case words outside strings and comments, so "updated_at" passes, but
    /// INTO anywhere in the statement fails.
    /// </summary>
    private static readonly string[] FORBIDDEN = ["INSERT", "UPDATE", "DELETE", "MERGE", "UPSERT", "DROP", "CREATE",
      "ALTER", "TRUNCATE", "RENAME", "GRANT", "REVOKE", "CALL", "EXEC", "EXECUTE", "HANDLER", "INTO", "OUTFILE",
      "DUMPFILE", "LOCK", "REMOVE"];

    private static string ScanReadOnly(string ASQL, Boolean AMySql)
    {
      char At(int AIndex)
        => ASQL[AIndex - 1];
      int Last = ASQL.Length;
      Boolean More = false, First = false;
      int I = 1;
      while (I <= Last)
      {
        // Kommentare
        if (At(I) == '-' && I < Last && At(I + 1) == '-' &&
          (!AMySql || I + 1 == Last || At(I + 2) <= ' '))
          while (I <= Last && At(I) != '\n' && At(I) != '\r')
            I++;
        else if (AMySql && At(I) == '#')
          while (I <= Last && At(I) != '\n' && At(I) != '\r')
            I++;
        else if (At(I) == '/' && I < Last && At(I + 1) == '*')
        {
          if (I + 1 < Last && At(I + 2) == '!')
            return "/*! ... */ führt MySQL aus, das ist nicht erlaubt";
          int E = ASQL.IndexOf("*/", I + 2 - 1, StringComparison.Ordinal) + 1;
          if (E == 0)
            return "Ein Kommentar ist nicht abgeschlossen";
          I = E + 2;
        }
        // Leerraum
        else if (At(I) <= ' ')
          I++;
        // Codeabschnitt nach erster Anweisung
        else if (More)
          return "Erlaubt ist nur eine Anweisung";
        // Anweisungsende
        else if (At(I) == ';')
        {
          // After a semicolon only whitespace and comments may follow; any other character ends
          // the scan with an error.
          More = true;
          I++;
        }
        // Zeichenketten, auch Werte und unter MySQL abweichende Bezeichner
        else if (At(I) == '\'' || At(I) == '"' || At(I) == '`')
        {
          // Quoted text is skipped so that keywords inside it do not count. A doubled quote stays
          // inside the text, and under MySQL a backslash skips the next character except inside
          // backtick names.
          char Quote = At(I);
          I++;
          Boolean Closed = false;
          while (I <= Last)
          {
            if (AMySql && Quote != '`' && At(I) == '\\')
              I += 2;
            else if (At(I) != Quote)
              I++;
            else
            if (I < Last && At(I + 1) == Quote)
              I += 2;
            else
            {
              Closed = true;
              break;
            }
          }
          if (!Closed)
            return "Eine Zeichenkette ist nicht abgeschlossen";
          I++;
        }
        // Wörter
        else if (IsWordChar(At(I)))
        {
          int Begin = I;
          while (I <= Last && IsWordChar(At(I)))
            I++;
          string W = ASQL.Substring(Begin - 1, I - Begin).ToUpperInvariant();
          // The first word is checked once against FIRST_WORDS; every word, the first one
          // included, is then checked against FORBIDDEN.
          if (!First)
          {
            bool Ok = false;
            for (int K = 0; K < FIRST_WORDS.Length; K++)
              Ok = Ok || W == FIRST_WORDS[K];
            if (!Ok)
              return $@"{W} ist nicht erlaubt. {NOT_READING}";
            First = true;
          }
          for (int K = 0; K < FORBIDDEN.Length; K++)
            if (W == FORBIDDEN[K])
              return $@"{FORBIDDEN[K]} ist nicht erlaubt, Abfragen dürfen nur lesen";
        }
        // Sonstiger Code, vor allem abgeklammerte Ausdrücke
        else
        {
          // Before the first word only opening parentheses may appear, as in "(SELECT 1)"; after
          // it, operators and punctuation are stepped over one at a time.
          if (!First && At(I) != '(')
            return NOT_READING;
          I++;
        }
      }
      // Text made only of whitespace, comments or semicolons has no first word and fails.
      if (!First)
        return "Es fehlt die SQL-Abfrage";
      return "";
    }

    /// <summary>
    /// Letters, digits, '_', '$' and all non-ASCII characters form words, so "UPDATE1" is one word
    /// and does not match UPDATE.
    /// </summary>
    private static bool IsWordChar(char C)
      => C >= 'A' && C <= 'Z' || C >= 'a' && C <= 'z' || C >= '0' && C <= '9' ||
      C == '_' || C == '$' || C >= 128;

    public static string? SqlReadOnlyError(string ASQL)
    {
      // Erst nach den Regeln von MySQL, dann nach den allgemeinen Regeln prüfen
      string R = ScanReadOnly(ASQL, true);
      // The two scans read strings differently. "'a\' ; DELETE'" is a single string under MySQL
      // rules, but the general rules end the string early and find "; DELETE", so both readings
      // must pass.
      if (R == "")
        R = ScanReadOnly(ASQL, false);
      return R;
    }

    private const string NOT_READING = "Erlaubt sind nur lesende Abfragen (SELECT, WITH, SHOW, DESCRIBE, EXPLAIN)";
  }
}
