// Stand-in for Microsoft SQL Server, for running the PelroZa library on machines that have none:
// the T-SQL that arrives is rewritten by general rules into SQLite's dialect and run on one SQLite
// database. It leaves out collations, column lengths and SQL Server's types (a column keeps what
// SQLite's affinity keeps, so an int column keeps a fraction), transactions, and every T-SQL form
// that the library does not send; a log trigger fires once for each row, not once a statement.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace SqlServer
{
    /// <summary>
    /// What one statement gave: a result set (Columns and Rows), or a row count (-1 for none).
    /// </summary>
    public sealed class Outcome
    {
        public string[] Columns;
        public List<object[]> Rows;
        public int Count = -1;
    }

    /// <summary>
    /// An error answered with SQL Server's number for it.
    /// </summary>
    public sealed class SqlError : Exception
    {
        public int Number { get; }

        public SqlError(int number, string message) : base(message)
        {
            Number = number;
        }
    }

    /// <summary>
    /// One token of T-SQL. Kind is w (word or @variable), q ([quoted] name), s ('string'),
    /// n (number) or p (anything else); Spaced tells that white space stood before it.
    /// </summary>
    internal sealed record Tok(char Kind, string Text, bool Spaced)
    {
        public string Name => Kind == 'q' ? Text.Substring(1, Text.Length - 2) : Text;

        public bool Is(params string[] words)
        {
            return Kind == 'w' && words.Any(w => w.Equals(Text, StringComparison.OrdinalIgnoreCase));
        }
    }

    /// <summary>
    /// The one SQLite database, and the rewriting of T-SQL batches into its statements.
    /// </summary>
    public sealed class Database : IDisposable
    {
        private static readonly Regex Lexer = new Regex(@"(\s*)('(?:[^']|'')*'|\[[^\]]*\]|\d+(?:\.\d+)?|@?[\p{L}_]\w*|<>|\S)");
        private static readonly string[] StatementStarts = { "CREATE", "ALTER", "DROP", "INSERT", "UPDATE", "DELETE", "IF" };
        private readonly SqliteConnection connection;

        public Database(string file)
        {
            connection = new SqliteConnection("Data Source=" + (file ?? ":memory:"));
            connection.Open();
            // OBJECT_ID('[dbo].[name]') gives the bare name, which is what the stand-in's
            // sys.triggers holds as object_id.
            connection.CreateFunction("OBJECT_ID", (string name) => name?.Substring(name.LastIndexOf('.') + 1).Trim('[', ']'));
            // One counter for the whole database feeds every [timestamp] column.
            Command("PRAGMA foreign_keys = ON; CREATE TABLE IF NOT EXISTS stand_in_rowversion (value INTEGER); " +
                "INSERT INTO stand_in_rowversion SELECT 0 WHERE NOT EXISTS (SELECT 1 FROM stand_in_rowversion)", new Dictionary<string, object>()).ExecuteNonQuery();
        }

        public void Dispose()
        {
            connection.Dispose();
        }

        /// <summary>
        /// Runs a T-SQL batch with the call's parameters, adding what each statement gives to
        /// results; the first failing statement throws and ends the batch.
        /// </summary>
        public void Run(string batch, Dictionary<string, object> parameters, List<Outcome> results)
        {
            lock (connection)
            {
                RunStatements(Clean(Tokenize(batch)), parameters, results);
            }
        }

        private static List<Tok> Tokenize(string sql)
        {
            var tokens = new List<Tok>();
            foreach (Match m in Lexer.Matches(sql))
            {
                char c = m.Groups[2].Value[0];
                char kind = c == '\'' ? 's' : c == '[' ? 'q' : char.IsDigit(c) ? 'n' : char.IsLetter(c) || c == '_' || c == '@' ? 'w' : 'p';
                tokens.Add(new Tok(kind, m.Groups[2].Value, m.Groups[1].Length > 0));
            }
            return tokens;
        }

        private static string Join(IEnumerable<Tok> tokens)
        {
            return string.Join(" ", tokens.Select(t => t.Text));
        }

        /// <summary>
        /// Drops what SQLite has no use for (SET options, ON [PRIMARY], CLUSTERED, the dbo schema,
        /// N before strings) and puts the triggers of SQLite's catalogue in place of sys.triggers.
        /// </summary>
        private static List<Tok> Clean(List<Tok> t)
        {
            var kept = new List<Tok>();
            for (int i = 0; i < t.Count; i++)
            {
                Tok next = i + 1 < t.Count ? t[i + 1] : new Tok('p', "", true);
                Tok third = i + 2 < t.Count ? t[i + 2] : next;
                if (t[i].Is("SET") && next.Is("ANSI_NULLS", "QUOTED_IDENTIFIER", "ANSI_PADDING") && third.Is("ON", "OFF"))
                    i += 2;
                else if (t[i].Is("ON") && next.Kind == 'q' && next.Name.Equals("PRIMARY", StringComparison.OrdinalIgnoreCase))
                    i++;
                else if ((t[i].Kind == 'w' || t[i].Kind == 'q') && t[i].Name.Equals("dbo", StringComparison.OrdinalIgnoreCase) && next.Text == ".")
                    i++;
                else if (t[i].Is("sys") && next.Text == "." && third.Is("triggers"))
                {
                    kept.Add(new Tok('w', "(SELECT name AS object_id, name FROM sqlite_master WHERE type = 'trigger')", true));
                    i += 2;
                }
                else if (!t[i].Is("CLUSTERED") && !(t[i].Is("N") && next.Kind == 's' && !next.Spaced))
                    kept.Add(t[i]);
            }
            return kept;
        }

        /// <summary>
        /// Splits a batch at semicolons and before each statement's first keyword; an IF, a CREATE
        /// TRIGGER or a CREATE VIEW takes the rest of the batch.
        /// </summary>
        private static List<List<Tok>> Split(List<Tok> tokens)
        {
            var statements = new List<List<Tok>>();
            var current = new List<Tok>();
            int depth = 0;
            foreach (Tok t in tokens)
            {
                bool rest = current.Count > 1 && (current[0].Is("IF") || current[0].Is("CREATE") && current[1].Is("TRIGGER", "VIEW"));
                if (!rest && depth == 0 && (t.Text == ";" || t.Is(StatementStarts)) && current.Count > 0)
                {
                    statements.Add(current);
                    current = new List<Tok>();
                }
                depth += Depth(t);
                if (rest || t.Text != ";")
                    current.Add(t);
            }
            if (current.Count > 0)
                statements.Add(current);
            return statements;
        }

        private static int Depth(Tok t)
        {
            return t.Text == "(" ? 1 : t.Text == ")" ? -1 : 0;
        }

        private static int Close(List<Tok> t, int open)
        {
            for (int i = open, depth = 0; i < t.Count; i++)
            {
                depth += Depth(t[i]);
                if (depth == 0)
                    return i;
            }
            throw new SqlError(102, "Incorrect syntax: a parenthesis is not closed.");
        }

        private void RunStatements(List<Tok> tokens, Dictionary<string, object> parameters, List<Outcome> results)
        {
            List<List<Tok>> statements = Split(tokens);
            for (int i = 0; i < statements.Count; i++)
            {
                List<Tok> s = statements[i];
                if (s.Count == 0 || s[0].Is("ALTER") && s.Count > 4 && s[3].Is("CHECK") && s[4].Is("CONSTRAINT"))
                    continue;
                if (s[0].Is("IF"))
                    RunIf(s, parameters, results);
                else if (s.Count > 3 && s[0].Is("CREATE") && s[1].Is("TABLE"))
                    results.AddRange(CreateTable(s, statements.Skip(i + 1)).Select(sql => Execute(sql, parameters)));
                else if (s.Count > 1 && s[0].Is("CREATE") && s[1].Is("TRIGGER"))
                    results.Add(Execute(Trigger(s), parameters));
                else
                    results.Add(Execute(Join(IntoTableOfView(s)), parameters));
            }
        }

        /// <summary>
        /// IF [NOT] EXISTS (subquery) statement [ELSE statement]: the subquery decides which runs.
        /// </summary>
        private void RunIf(List<Tok> s, Dictionary<string, object> parameters, List<Outcome> results)
        {
            int exists = s[1].Is("NOT") ? 2 : 1;
            if (!s[exists].Is("EXISTS") || exists + 1 >= s.Count || s[exists + 1].Text != "(")
                throw new SqlError(50000, "The stand-in runs only IF [NOT] EXISTS (subquery).");
            int close = Close(s, exists + 1);
            bool found;
            using (SqliteCommand command = Command(Join(s.GetRange(exists + 2, close - exists - 2)), parameters))
            using (SqliteDataReader reader = command.ExecuteReader())
                found = reader.Read();
            int otherwise = close + 1;
            for (int depth = 0; otherwise < s.Count && !(depth == 0 && s[otherwise].Is("ELSE")); otherwise++)
                depth += Depth(s[otherwise]);
            if (found != (exists == 2))
                RunStatements(s.GetRange(close + 1, otherwise - close - 1), parameters, results);
            else
                RunStatements(s.Skip(otherwise + 1).ToList(), parameters, results);
        }

        /// <summary>
        /// CREATE TABLE with the batch's later ALTER TABLE … ADD CONSTRAINT for it folded in,
        /// IDENTITY columns numbering themselves and [timestamp] columns fed by the counter.
        /// </summary>
        private static List<string> CreateTable(List<Tok> s, IEnumerable<List<Tok>> later)
        {
            string table = s[2].Name;
            var parts = new List<List<Tok>>();
            int close = Close(s, 3);
            for (int i = 4, start = 4, depth = 0; i <= close; i++)
            {
                if (i == close || depth == 0 && s[i].Text == ",")
                {
                    parts.Add(s.GetRange(start, i - start));
                    start = i + 1;
                }
                depth += Depth(s[i]);
            }
            foreach (List<Tok> alter in later.Where(a => a.Count > 3 && a[0].Is("ALTER") && a[2].Name.Equals(table, StringComparison.OrdinalIgnoreCase)))
            {
                int add = alter.FindIndex(a => a.Is("ADD"));
                if (add < 0)
                    continue;
                List<Tok> constraint = alter.Skip(add + 1).ToList();
                int column = constraint.FindIndex(a => a.Is("FOR"));
                if (column < 0)
                    parts.Add(constraint);
                else
                    parts.First(p => p[0].Name.Equals(constraint[column + 1].Name, StringComparison.OrdinalIgnoreCase)).AddRange(constraint.Take(column));
                alter.Clear();
            }
            string key = null;
            foreach (List<Tok> p in parts.Where(p => p[0].Is("CONSTRAINT", "PRIMARY") && p.Exists(a => a.Is("PRIMARY"))))
            {
                List<Tok> columns = p.SkipWhile(a => !a.Is("KEY")).Skip(2).TakeWhile(a => a.Text != ")").Where(a => !a.Is("ASC", "DESC")).ToList();
                key = columns.Count == 1 ? columns[0].Name : null;
            }
            var sql = new List<string>();
            foreach (List<Tok> p in parts.Where(p => !p[0].Is("CONSTRAINT", "PRIMARY", "FOREIGN", "UNIQUE", "CHECK")))
            {
                string column = "[" + p[0].Name + "]";
                int identity = p.FindIndex(a => a.Is("IDENTITY"));
                if (identity >= 0)
                {
                    // A one-column int key becomes SQLite's rowid; another identity column takes
                    // the rowid of its row.
                    p.RemoveRange(identity, Close(p, identity + 1) - identity + 1);
                    p[1] = new Tok('w', "INTEGER", true);
                    int notNull = p.FindIndex(a => a.Is("NOT"));
                    if (!p[0].Name.Equals(key, StringComparison.OrdinalIgnoreCase) && notNull >= 0)
                    {
                        p.RemoveRange(notNull, 2);
                        sql.Add($"CREATE TRIGGER [{table}_{p[0].Name}_identity] AFTER INSERT ON [{table}] WHEN NEW.{column} IS NULL " +
                            $"BEGIN UPDATE [{table}] SET {column} = NEW.rowid WHERE rowid = NEW.rowid; END");
                    }
                }
                if (p.Count > 1 && p[1].Name.Equals("timestamp", StringComparison.OrdinalIgnoreCase))
                {
                    p[1] = new Tok('w', "INTEGER DEFAULT 0", true);
                    string stamp = "BEGIN UPDATE stand_in_rowversion SET value = value + 1; " +
                        $"UPDATE [{table}] SET {column} = (SELECT value FROM stand_in_rowversion) WHERE rowid = NEW.rowid; END";
                    sql.Add($"CREATE TRIGGER [{table}_{p[0].Name}_insert] AFTER INSERT ON [{table}] {stamp}");
                    sql.Add($"CREATE TRIGGER [{table}_{p[0].Name}_update] AFTER UPDATE ON [{table}] WHEN NEW.{column} IS OLD.{column} {stamp}");
                }
            }
            sql.Insert(0, $"CREATE TABLE [{table}] ({string.Join(", ", parts.Select(Join))})");
            return sql;
        }

        /// <summary>
        /// CREATE TRIGGER name ON table AFTER INSERT AS a body of declare, select @v=Col from
        /// inserted, set @v=expr and [if cond] insert … values(…), as a SQLite row trigger whose
        /// INSERT … SELECT takes each variable's expression in its place.
        /// </summary>
        private static string Trigger(List<Tok> s)
        {
            if (!(s.Count > 8 && s[3].Is("ON") && s[5].Is("AFTER") && s[6].Is("INSERT") && s[7].Is("AS")))
                throw new SqlError(50000, "The stand-in runs only CREATE TRIGGER name ON table AFTER INSERT AS.");
            var values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            var inserts = new List<string>();
            var t = new List<Tok>();
            for (int i = 8; i <= s.Count; i++)
            {
                if (i < s.Count && s[i].Text != ";" && !(s[i].Is("DECLARE", "SELECT", "SET", "IF", "INSERT") && !s[i].Spaced && s[i - 1].Kind == 'n'))
                {
                    t.Add(s[i]);
                    continue;
                }
                int insert = t.FindIndex(a => a.Is("INSERT"));
                int list = t.FindIndex(a => a.Is("VALUES"));
                if (t.Count == 6 && t[0].Is("SELECT") && t[1].Text.StartsWith("@") && t[2].Text == "=" && t[4].Is("FROM") && t[5].Is("inserted"))
                    values[t[1].Text] = "NEW.[" + t[3].Name + "]";
                else if (t.Count > 3 && t[0].Is("SET") && t[1].Text.StartsWith("@") && t[2].Text == "=")
                    values[t[1].Text] = "(" + Substitute(t.Skip(3), values) + ")";
                else if ((insert == 0 || insert > 1 && t[0].Is("IF")) && list > insert && t[list + 1].Text == "(" && Close(t, list + 1) == t.Count - 1)
                    inserts.Add(Join(t.GetRange(insert, list - insert)) + " SELECT " + Substitute(t.GetRange(list + 2, t.Count - list - 3), values)
                        + (insert == 0 ? "" : " WHERE " + Substitute(t.GetRange(1, insert - 1), values)));
                else if (t.Count > 0 && !t[0].Is("DECLARE"))
                    throw new SqlError(50000, "The stand-in cannot run this in a trigger: " + Join(t));
                t = new List<Tok>();
                if (i < s.Count && s[i].Text != ";")
                    t.Add(s[i]);
            }
            if (inserts.Count == 0)
                throw new SqlError(50000, "The stand-in needs an insert in a trigger.");
            return $"CREATE TRIGGER {s[2].Text} AFTER INSERT ON {s[4].Text} FOR EACH ROW BEGIN {string.Join("; ", inserts)}; END";
        }

        private static string Substitute(IEnumerable<Tok> tokens, Dictionary<string, string> values)
        {
            return string.Join(" ", tokens.Select(a => !a.Text.StartsWith("@") ? a.Text : values.TryGetValue(a.Text, out string v) ? v : "NULL"));
        }

        /// <summary>
        /// An INSERT or UPDATE aimed at a view that reads one table goes into that table.
        /// </summary>
        private List<Tok> IntoTableOfView(List<Tok> s)
        {
            int target = s.Count > 2 && s[0].Is("INSERT") && s[1].Is("INTO") ? 2 : s.Count > 1 && s[0].Is("UPDATE") ? 1 : -1;
            if (target < 0)
                return s;
            var name = new Dictionary<string, object> { ["@name"] = s[target].Name };
            using (SqliteCommand command = Command("SELECT sql FROM sqlite_master WHERE type = 'view' AND name = @name COLLATE NOCASE", name))
            {
                List<Tok> view = Tokenize(command.ExecuteScalar() as string ?? "");
                int from = view.FindLastIndex(a => a.Is("FROM"));
                if (from >= 0 && from == view.Count - 2)
                    s[target] = view[from + 1];
            }
            return s;
        }

        private SqliteCommand Command(string sql, Dictionary<string, object> parameters)
        {
            SqliteCommand command = connection.CreateCommand();
            command.CommandText = sql;
            foreach (KeyValuePair<string, object> p in parameters)
                command.Parameters.AddWithValue(p.Key, p.Value);
            return command;
        }

        private Outcome Execute(string sql, Dictionary<string, object> parameters)
        {
            using (SqliteCommand command = Command(sql, parameters))
            using (SqliteDataReader reader = command.ExecuteReader())
            {
                var outcome = new Outcome();
                if (reader.FieldCount > 0)
                {
                    outcome.Columns = Enumerable.Range(0, reader.FieldCount).Select(reader.GetName).ToArray();
                    outcome.Rows = new List<object[]>();
                    while (reader.Read())
                    {
                        var row = new object[reader.FieldCount];
                        reader.GetValues(row);
                        outcome.Rows.Add(row);
                    }
                }
                else if (Regex.IsMatch(sql, @"^(INSERT|UPDATE|DELETE)\b", RegexOptions.IgnoreCase))
                    outcome.Count = reader.RecordsAffected;
                return outcome;
            }
        }
    }
}
