// Stand-in for SQL Server, for this project's tests and runs: the T-SQL side.
// Splits a batch into statements, rewrites the few T-SQL forms that the project's SQL uses and SQLite
// lacks, and runs each statement on SQLite (Microsoft.Data.Sqlite).
using System.Globalization;
using System.Text;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn;

/// <summary>One statement's outcome: a result set (Names != null) or an affected-row count.</summary>
sealed record Result(string[]? Names, string?[]? Types, List<object?[]> Rows, int Affected, string Verb);

sealed class TSql(SqliteConnection db)
{
    enum K { Ws, Word, Num, Str, Var, Quoted, Punct }
    readonly record struct Tok(K Kind, string Text)
    {
        public bool Is(string s) => string.Equals(Text, s, StringComparison.OrdinalIgnoreCase);
    }

    static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

    public static SqliteConnection Open(string file)
    {
        var c = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = file }.ToString());
        // try_convert_datetime returns the date as text and gives null for any input that is not a
        // string, whereas SQL Server's TRY_CONVERT returns a datetime and also converts numbers.
        c.Open();
        // TRY_CONVERT(DATETIME, x) and DATEDIFF(DAY, a, b) are rewritten to these functions.
        c.CreateFunction("try_convert_datetime", (object? v) => v is string s && ParseDate(s) is DateTime d ? DateText(d) : null);
        c.CreateFunction("datediff_day", (object? a, object? b) => a is string x && b is string y && ParseDate(x) is DateTime from
            && ParseDate(y) is DateTime to ? (long?)(to.Date - from.Date).Days : null);
        return c;
    }

    /// <summary>The text form of a date kept in SQLite: 'yyyy-MM-dd' at midnight, else with the time.
    /// 'yyyyMMdd' literals and date parameters take the same form, so text comparisons order them.</summary>
    public static string DateText(DateTime d) =>
        d.TimeOfDay == TimeSpan.Zero ? d.ToString("yyyy-MM-dd", Inv)
        : d.ToString(d.Millisecond == 0 ? "yyyy-MM-dd HH:mm:ss" : "yyyy-MM-dd HH:mm:ss.fff", Inv);

    public static DateTime? ParseDate(string s) =>
        DateTime.TryParseExact(s.Trim(), "yyyyMMdd", Inv, DateTimeStyles.None, out var d)
        || DateTime.TryParse(s, Inv, DateTimeStyles.None, out d) ? d : null;

    /// <summary>Runs a batch; variables are the parameters (lower-case names with '@') that it sees.</summary>
    public IEnumerable<Result> Batch(string sql, Dictionary<string, object?> vars)
    {
        // Statements split only at top-level semicolons, so two statements without a semicolon
        // between them run as one, unlike SQL Server, where the semicolon is mostly optional.
        foreach (var st in Split(Lex(sql)))
        {
            var words = st.Where(t => t.Kind != K.Ws).ToList();
            if (words.Count == 0) continue;
            if (words[0].Is("DECLARE")) Declare(st.SkipWhile(t => !t.Is("DECLARE")).Skip(1).ToList(), vars);
            else if ((words[0].Is("EXEC") || words[0].Is("EXECUTE")) && words.Count > 1 && words[1].Is("sp_executesql"))
                foreach (var r in ExecuteSql(words.Skip(2).ToList(), vars)) yield return r;
            else if (words[0].Is("IF")) foreach (var r in Batch(IfObjectIdIsNull(st), vars)) yield return r;
            else yield return Run(Rewrite(st), vars, words[0].Text.ToUpperInvariant());
        }
    }

    /// <summary>IF OBJECT_ID('name'[, 'type']) IS NULL statement: the statement, or nothing when that table or view exists.</summary>
    string IfObjectIdIsNull(List<Tok> st)
    {
        var words = st.Where(t => t.Kind != K.Ws).ToList();
        int close = words.FindIndex(t => t.Is(")"));
        // Only IF OBJECT_ID('name'...) IS NULL is accepted here and any other IF throws, unlike
        // SQL Server. The type argument is ignored, so any table or view of that name counts,
        // while OBJECT_ID with a type matches only objects of that type.
        if (words.Count < 6 || !words[1].Is("OBJECT_ID") || words[3].Kind != K.Str || close < 0 || close + 3 > words.Count
            || !words[close + 1].Is("IS") || !words[close + 2].Is("NULL"))
            throw new InvalidOperationException("Unsupported IF");
        using var cmd = db.CreateCommand();
        cmd.CommandText = "SELECT count(*) FROM sqlite_master WHERE type IN ('table', 'view') AND name = $name COLLATE NOCASE";
        cmd.Parameters.AddWithValue("$name", words[3].Text.Trim('\''));
        if (Convert.ToInt64(cmd.ExecuteScalar(), Inv) > 0) return "";
        int seen = 0, at = st.FindIndex(t => t.Kind != K.Ws && seen++ == close + 2);
        return string.Concat(st.Skip(at + 1).Select(t => t.Text));
    }

    /// <summary>sp_executesql: the statement, the parameter declaration, then the parameters.</summary>
    public IEnumerable<Result> ExecuteSql(string stmt, string? decl, IEnumerable<(string? Name, object? Value)> args)
    {
        var names = decl == null ? new List<string>() : Lex(decl).Where(t => t.Kind == K.Var).Select(t => t.Text.ToLowerInvariant()).ToList();
        var inner = new Dictionary<string, object?>();
        int i = 0;
        foreach (var (name, value) in args)
        {
            var key = name?.ToLowerInvariant() ?? (i < names.Count ? names[i] : "@p" + i);
            inner[key.StartsWith('@') ? key : "@" + key] = value;
            i++;
        }
        return Batch(stmt, inner);
    }

    IEnumerable<Result> ExecuteSql(List<Tok> argTokens, Dictionary<string, object?> vars)
    {
        var args = SplitTop(argTokens, ",");
        if (args.Count == 0) throw new InvalidOperationException("sp_executesql needs a statement");
        var stmt = Convert.ToString(Eval(args[0], vars), Inv) ?? "";
        var decl = args.Count > 1 ? Convert.ToString(Eval(args[1], vars), Inv) : null;
        var rest = args.Skip(2).Select(a =>
        {
            // OUTPUT and OUT are dropped, and the value is never written back to the caller's
            // variable, whereas SQL Server assigns output parameters back after sp_executesql.
            if (a.Count > 0 && a[^1].Is("OUTPUT") || a.Count > 0 && a[^1].Is("OUT")) a = a[..^1];
            return a.Count > 2 && a[0].Kind == K.Var && a[1].Is("=") ? ((string?)a[0].Text, Eval(a.Skip(2).ToList(), vars)) : ((string?)null, Eval(a, vars));
        }).ToList();
        return ExecuteSql(stmt, decl, rest);
    }

    /// <summary>DECLARE @v TYPE [= value][, ...]: the variable becomes a parameter for the rest of the batch.
    /// The value is an expression, a subquery among them.</summary>
    void Declare(List<Tok> toks, Dictionary<string, object?> vars)
    {
        foreach (var all in SplitTop(toks, ","))
        {
            var part = all.Where(t => t.Kind != K.Ws).ToList();
            if (part.Count < 2 || part[0].Kind != K.Var) throw new InvalidOperationException("Unsupported DECLARE");
            int eq = part.FindIndex(t => t.Is("="));
            // The declared type only picks a conversion. A length such as VARCHAR(10) is not
            // enforced and longer strings are kept whole, whereas SQL Server truncates them on
            // assignment.
            var type = string.Concat(part.Skip(1).Take((eq < 0 ? part.Count : eq) - 1).Select(t => t.Text)).ToUpperInvariant();
            var value = eq < 0 ? null : Eval(all.SkipWhile(t => !t.Is("=")).Skip(1).ToList(), vars);
            vars[part[0].Text.ToLowerInvariant()] = value == null ? null
                : type.Contains("INT") || type == "BIT" ? Convert.ToInt64(value, Inv)
                : type.StartsWith("DEC") || type.StartsWith("NUMERIC") || type.Contains("MONEY") || type.StartsWith("FLOAT") || type == "REAL" ? Convert.ToDouble(value, Inv)
                : type.Contains("DATE") && value is string s && ParseDate(s) is DateTime d ? DateText(d)
                : Convert.ToString(value, Inv);
        }
    }

    object? Eval(List<Tok> expr, Dictionary<string, object?> vars)
    {
        var r = Run("SELECT " + Rewrite(expr), vars, "SELECT");
        return r.Rows.Count > 0 ? r.Rows[0][0] : null;
    }

    Result Run(string sql, Dictionary<string, object?> vars, string verb)
    {
        using var cmd = db.CreateCommand();
        cmd.CommandText = sql;
        foreach (var (k, v) in vars) cmd.Parameters.AddWithValue(k, v ?? DBNull.Value);
        using var r = cmd.ExecuteReader();
        var rows = new List<object?[]>();
        if (r.FieldCount == 0) return new Result(null, null, rows, r.RecordsAffected, verb);
        var names = Enumerable.Range(0, r.FieldCount).Select(r.GetName).ToArray();
        // These are SQLite's declared type names, not SQL Server's.
        var types = Enumerable.Range(0, r.FieldCount).Select(i => (string?)r.GetDataTypeName(i)).ToArray();
        while (r.Read())
        {
            var row = new object?[r.FieldCount];
            for (int i = 0; i < row.Length; i++) row[i] = r.IsDBNull(i) ? null : r.GetValue(i);
            rows.Add(row);
        }
        return new Result(names, types, rows, r.RecordsAffected, verb);
    }

    /// <summary>The rewriting rules: isnull → ifnull, SCOPE_IDENTITY → last_insert_rowid,
    /// TRY_CONVERT(DATETIME, x) → try_convert_datetime(x), DATEDIFF(DAY, a, b) → datediff_day(a, b),
    /// 'yyyyMMdd' beside &lt; &gt; &lt;= &gt;= → 'yyyy-MM-dd',
    /// SELECT [DISTINCT] TOP n … → SELECT … LIMIT n, N'..' → '..' (done by the lexer), @Var → @var.</summary>
    static string Rewrite(List<Tok> t)
    {
        var sb = new StringBuilder();
        var limits = new Stack<(int Depth, string N)>();
        int depth = 0;
        int Next(int i) { do i++; while (i < t.Count && t[i].Kind == K.Ws); return i; }
        int Prev(int i) { do i--; while (i >= 0 && t[i].Kind == K.Ws); return i; }
        bool At(int i, string s) => i >= 0 && i < t.Count && t[i].Is(s);
        bool Range(int i) => i >= 0 && i < t.Count && t[i].Kind == K.Punct && t[i].Text is "<" or ">" or "<=" or ">=";
        for (int i = 0; i < t.Count; i++)
        {
            var tok = t[i];
            if (tok.Is("(")) depth++;
            if (tok.Is(")"))
            {
                while (limits.Count > 0 && limits.Peek().Depth == depth) sb.Append(" LIMIT ").Append(limits.Pop().N).Append(' ');
                depth--;
            }
            if (tok.Kind == K.Word && tok.Is("isnull") && At(Next(i), "(")) sb.Append("ifnull");
            else if (tok.Kind == K.Word && tok.Is("SCOPE_IDENTITY") && At(Next(i), "(")) sb.Append("last_insert_rowid");
            else if (tok.Kind == K.Word && tok.Is("TRY_CONVERT") && At(Next(i), "(") && At(Next(Next(i)), "DATETIME") && At(Next(Next(Next(i))), ","))
            {
                sb.Append("try_convert_datetime(");
                i = Next(Next(Next(i)));
            }
            else if (tok.Kind == K.Word && tok.Is("DATEDIFF") && At(Next(i), "(") && At(Next(Next(i)), "DAY") && At(Next(Next(Next(i))), ","))
            {
                sb.Append("datediff_day(");
                i = Next(Next(Next(i)));
            }
            else if (tok.Kind == K.Word && tok.Is("TOP") && (At(Prev(i), "SELECT") || At(Prev(i), "DISTINCT") && At(Prev(Prev(i)), "SELECT")))
            {
                int n = Next(i);
                bool paren = At(n, "(");
                if (paren) n = Next(n);
                // Only a numeric literal is accepted, so TOP (@n) or PERCENT throws here, whereas
                // SQL Server allows variables and expressions.
                if (n >= t.Count || t[n].Kind != K.Num) throw new InvalidOperationException("Unsupported TOP");
                limits.Push((depth, t[n].Text));
                i = paren ? Next(n) : n;
            }
            else if (tok.Kind == K.Str && tok.Text.Length == 10 && (Range(Prev(i)) || Range(Next(i)))
                     && DateTime.TryParseExact(tok.Text[1..9], "yyyyMMdd", Inv, DateTimeStyles.None, out var d))
                sb.Append('\'').Append(DateText(d)).Append('\'');
            else if (tok.Kind == K.Var) sb.Append(tok.Text.ToLowerInvariant());
            else sb.Append(tok.Text);
        }
        while (limits.Count > 0) sb.Append(" LIMIT ").Append(limits.Pop().N);
        return sb.ToString();
    }

    static List<List<Tok>> Split(List<Tok> toks) => SplitTop(toks, ";");

    static List<List<Tok>> SplitTop(List<Tok> toks, string sep)
    {
        var parts = new List<List<Tok>> { new() };
        int depth = 0;
        foreach (var t in toks)
        {
            if (t.Is("(")) depth++;
            else if (t.Is(")")) depth--;
            if (depth == 0 && t.Kind == K.Punct && t.Text == sep) parts.Add(new());
            else parts[^1].Add(t);
        }
        return parts.Where(p => p.Any(t => t.Kind != K.Ws)).ToList();
    }

    static List<Tok> Lex(string s)
    {
        var list = new List<Tok>();
        int i = 0;
        char At(int j) => j < s.Length ? s[j] : '\0';
        while (i < s.Length)
        {
            char c = s[i];
            int start = i;
            K kind;
            if (char.IsWhiteSpace(c)) { while (char.IsWhiteSpace(At(i))) i++; kind = K.Ws; }
            else if (c == '-' && At(i + 1) == '-') { while (i < s.Length && s[i] != '\n') i++; kind = K.Ws; }
            else if (c == '/' && At(i + 1) == '*') { int e = s.IndexOf("*/", i + 2, StringComparison.Ordinal); i = e < 0 ? s.Length : e + 2; kind = K.Ws; }
            else if (c == '\'' || (c is 'N' or 'n' && At(i + 1) == '\''))
            {
                if (c != '\'') start = ++i;   // N'..' → '..'
                i++;
                while (i < s.Length) { if (s[i] == '\'') { if (At(i + 1) == '\'') i++; else { i++; break; } } i++; }
                kind = K.Str;
            }
            else if (c is '[' or '"')
            {
                char close = c == '[' ? ']' : '"';
                i++;
                while (i < s.Length) { if (s[i] == close) { if (At(i + 1) == close) i++; else { i++; break; } } i++; }
                kind = K.Quoted;
            }
            else if (c == '@') { i++; while (char.IsLetterOrDigit(At(i)) || At(i) is '_' or '@' or '#' or '$') i++; kind = K.Var; }
            else if (char.IsLetter(c) || c is '_' or '#') { while (char.IsLetterOrDigit(At(i)) || At(i) is '_' or '#' or '$') i++; kind = K.Word; }
            else if (char.IsDigit(c) || c == '.' && char.IsDigit(At(i + 1))) { while (char.IsDigit(At(i)) || At(i) == '.') i++; kind = K.Num; }
            else
            {
                var two = s.Substring(i, Math.Min(2, s.Length - i));
                i += two is "<=" or ">=" or "<>" or "!=" or "||" ? 2 : 1;
                kind = K.Punct;
            }
            list.Add(new Tok(kind, s[start..i]));
        }
        return list;
    }
}
