// Stand-in for SQL Server: runs the T-SQL that the project sends on one in-memory SQLite database.
// ScriptDom parses the T-SQL; statements are run one by one, and each query is translated token by
// token into SQLite's dialect, read as SQL Server reads it. Only what the project uses is covered.
using System.Globalization;
using System.Text;
using Microsoft.Data.Sqlite;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace SqlServerStandIn;

public sealed record ResultSet(List<(string Name, string Type)> Columns, List<object?[]> Rows);

public sealed record ReturnValue(int Ordinal, string Name, string Type, object? Value);

public sealed class TSqlEngine
{
    /// <summary>
    /// SCOPE_IDENTITY becomes SQLite's last_insert_rowid, which gives a rowid even after an insert
    /// into a table with no IDENTITY column, where SQL Server's value comes from identity columns
    /// only.
    /// </summary>
    static readonly Dictionary<string, string> Renamed = new(StringComparer.OrdinalIgnoreCase)
    {
        ["ISNULL"] = "IFNULL",
        ["SCOPE_IDENTITY"] = "last_insert_rowid",
    };

    /// <summary>
    /// One connection serves every caller, so a transaction that one client leaves open also takes
    /// in other clients' statements, unlike SQL Server's per-session transactions.
    /// </summary>
    readonly SqliteConnection db = new("Data Source=:memory:;Foreign Keys=True");
    readonly Dictionary<string, CreateProcedureStatement> procedures = new(StringComparer.OrdinalIgnoreCase);
    readonly Dictionary<string, List<(string Name, string Type)>> tables = new(StringComparer.OrdinalIgnoreCase);

    public TSqlEngine()
    {
        db.Open();
        db.CreateFunction("GETDATE", () => DateTime.Now, isDeterministic: false);
        db.CreateFunction("QUOTENAME", (string name) => "[" + name.Replace("]", "]]") + "]");
    }

    /// <summary>Runs a T-SQL text, batches separated by GO; gives result sets and row counts.</summary>
    public List<object> RunBatch(string sql)
    {
        var script = new TSql160Parser(true).Parse(new StringReader(sql), out var errors);
        if (errors.Count > 0)
            throw new InvalidOperationException($"Incorrect syntax near line {errors[0].Line}: {errors[0].Message}");
        var results = new List<object>();
        try
        {
            foreach (var batch in ((TSqlScript)script).Batches)
                Run(batch.Statements, new Dictionary<string, object?>(StringComparer.OrdinalIgnoreCase), results);
        }
        catch when (SQLitePCL.raw.sqlite3_get_autocommit(db.Handle) == 0)
        {
            // An error ends the batch and rolls back its open transaction, as with SET XACT_ABORT ON.
            Scalar("ROLLBACK", []);
            throw;
        }
        return results;
    }

    /// <summary>Runs a stored procedure with named arguments; output arguments come back as ReturnValues.</summary>
    public List<object> RunProcedure(string name, List<(string Name, bool Output, object? Value)> args)
    {
        if (!procedures.TryGetValue(name, out var procedure))
            throw new InvalidOperationException($"Could not find stored procedure '{name}'.");
        var declared = procedure.Parameters.ToDictionary(p => p.VariableName.Value, p => TypeText(p.DataType), StringComparer.OrdinalIgnoreCase);
        var vars = new Dictionary<string, object?>(StringComparer.OrdinalIgnoreCase);
        foreach (var arg in args)
        {
            if (!declared.TryGetValue(arg.Name, out var type))
                throw new InvalidOperationException($"{arg.Name} is not a parameter for procedure {name}.");
            vars[arg.Name] = Coerce(arg.Value, type);
        }
        // Every declared parameter must be supplied and a default given in CREATE PROCEDURE is not
        // used, unlike SQL Server, which lets such a parameter be left out.
        var missing = declared.Keys.FirstOrDefault(p => !vars.ContainsKey(p));
        if (missing != null)
            throw new InvalidOperationException($"Procedure or function '{name}' expects parameter '{missing}', which was not supplied.");

        var results = new List<object>();
        Run(procedure.StatementList.Statements, vars, results);
        for (int i = 0; i < args.Count; i++)
            if (args[i].Output)
                results.Add(new ReturnValue(i, args[i].Name, declared[args[i].Name], Coerce(vars[args[i].Name], declared[args[i].Name])));
        return results;
    }

    void Run(IEnumerable<TSqlStatement> statements, Dictionary<string, object?> vars, List<object> results)
    {
        foreach (var statement in statements)
            Run(statement, vars, results);
    }

    void Run(TSqlStatement statement, Dictionary<string, object?> vars, List<object> results)
    {
        switch (statement)
        {
            case BeginEndBlockStatement block:
                Run(block.StatementList.Statements, vars, results);
                break;
            case IfStatement test:
                if (Convert.ToInt64(Scalar("SELECT CASE WHEN " + Translate(test.Predicate) + " THEN 1 ELSE 0 END", vars)) == 1)
                    Run(test.ThenStatement, vars, results);
                else if (test.ElseStatement != null)
                    Run(test.ElseStatement, vars, results);
                break;
            case DeclareVariableStatement declare:
                foreach (var variable in declare.Declarations)
                    vars[variable.VariableName.Value] = variable.Value == null ? null : Scalar("SELECT " + Translate(variable.Value), vars);
                break;
            case SetVariableStatement set:
                vars[set.Variable.Name] = Scalar("SELECT " + Translate(set.Expression), vars);
                break;
            case ExecuteStatement { ExecuteSpecification.ExecutableEntity: ExecutableStringList text }:
                results.AddRange(RunBatch(string.Concat(text.Strings.Select(s => Scalar("SELECT " + Translate(s), vars)))));
                break;
            // Only SET XACT_ABORT ON is accepted, and it changes nothing; SET XACT_ABORT OFF
            // reaches the default branch and throws, where SQL Server would run it.
            case PredicateSetStatement { Options: SetOptions.XactAbort, IsOn: true }:
                break;
            case BeginTransactionStatement or CommitTransactionStatement:
                Scalar(statement is BeginTransactionStatement ? "BEGIN" : "COMMIT", vars);
                break;
            case CreateProcedureStatement procedure:
                procedures[procedure.ProcedureReference.Name.BaseIdentifier.Value] = procedure;
                break;
            case CreateTableStatement table:
                tables[table.SchemaObjectName.BaseIdentifier.Value] = table.Definition.ColumnDefinitions
                    .Select(c => (c.ColumnIdentifier.Value, TypeText(c.DataType))).ToList();
                Query(table, vars, results);
                break;
            case SelectStatement or InsertStatement or UpdateStatement or DeleteStatement:
                Query(statement, vars, results);
                break;
            default:
                throw new NotSupportedException($"{statement.GetType().Name} is not supported by the SQL Server stand-in.");
        }
    }

    void Query(TSqlStatement statement, Dictionary<string, object?> vars, List<object> results)
    {
        using var command = Command(Translate(statement), vars);
        using var reader = command.ExecuteReader();
        if (reader.FieldCount == 0)
        {
            if (statement is not CreateTableStatement)
                results.Add((long)reader.RecordsAffected);
            return;
        }
        var rows = new List<object?[]>();
        while (reader.Read())
        {
            var row = new object?[reader.FieldCount];
            for (int i = 0; i < row.Length; i++)
                row[i] = reader.IsDBNull(i) ? null : reader.GetValue(i);
            rows.Add(row);
        }
        var declared = DeclaredTypes(statement);
        var columns = Enumerable.Range(0, reader.FieldCount)
            .Select(i => (reader.GetName(i), i < declared.Length && declared[i] != null ? declared[i]! : TypeOfValues(rows, i)))
            .ToList();
        foreach (var row in rows)
            for (int i = 0; i < row.Length; i++)
                row[i] = Coerce(row[i], columns[i].Item2);
        results.Add(new ResultSet(columns, rows));
    }

    // The declared type of each select item, as SQL Server types the result column; null where
    // only the values tell.
    string?[] DeclaredTypes(TSqlStatement statement)
    {
        if (statement is not SelectStatement { QueryExpression: QuerySpecification query })
            return [];
        return query.SelectElements.SelectMany(element =>
            element is SelectStarExpression && query.FromClause?.TableReferences[0] is NamedTableReference table
                && tables.TryGetValue(table.SchemaObject.BaseIdentifier.Value, out var columns)
                ? columns.Select(c => (string?)c.Type)
                : [element is SelectScalarExpression scalar ? TypeOf(scalar.Expression) : null]).ToArray();
    }

    static string TypeOfValues(List<object?[]> rows, int column) =>
        rows.Select(r => r[column]).FirstOrDefault(v => v != null) switch
        {
            long => "BIGINT",
            double => "FLOAT",
            _ => "NVARCHAR",
        };

    string? TypeOf(ScalarExpression expression) => expression switch
    {
        ColumnReferenceExpression { MultiPartIdentifier: { } name } =>
            tables.Values.SelectMany(c => c).FirstOrDefault(c => c.Name.Equals(name.Identifiers[^1].Value, StringComparison.OrdinalIgnoreCase)).Type,
        FunctionCall call when call.FunctionName.Value.Equals("ISNULL", StringComparison.OrdinalIgnoreCase) => TypeOf(call.Parameters[0]),
        FunctionCall call when call.FunctionName.Value.Equals("QUOTENAME", StringComparison.OrdinalIgnoreCase) => "NVARCHAR",
        ParenthesisExpression inner => TypeOf(inner.Expression),
        StringLiteral => "VARCHAR",
        BinaryExpression { BinaryExpressionType: BinaryExpressionType.Add } add when IsText(add.FirstExpression) || IsText(add.SecondExpression) => "VARCHAR",
        _ => null,
    };

    bool IsText(ScalarExpression expression) => TypeOf(expression) is { } type && Kind(type) == 'S';

    static string TypeText(DataTypeReference type) =>
        string.Concat(Enumerable.Range(type.FirstTokenIndex, type.LastTokenIndex - type.FirstTokenIndex + 1)
            .Select(i => type.ScriptTokenStream[i].Text)).ToUpperInvariant();

    /// <summary>L bigint, I int, B bit, D decimal, F float, T datetime, S text.</summary>
    public static char Kind(string type) => type switch
    {
        _ when type.StartsWith("BIGINT") || type.StartsWith("INTEGER") => 'L',
        _ when type.Contains("INT") => 'I',
        "BIT" => 'B',
        _ when type.StartsWith("DEC") || type.StartsWith("NUMERIC") || type.Contains("MONEY") => 'D',
        _ when type.StartsWith("FLOAT") || type.StartsWith("REAL") => 'F',
        _ when type.StartsWith("DATE") => 'T',
        _ => 'S',
    };

    /// <summary>Converts a value to the CLR type of a SQL type, as SQL Server converts on assignment.</summary>
    public static object? Coerce(object? value, string type) => value == null ? null : Kind(type) switch
    {
        'L' => Convert.ToInt64(value, CultureInfo.InvariantCulture),
        'I' => Convert.ToInt32(value, CultureInfo.InvariantCulture),
        'B' => Convert.ToInt64(value, CultureInfo.InvariantCulture) != 0,
        'D' => Convert.ToDecimal(value, CultureInfo.InvariantCulture),
        'F' => Convert.ToDouble(value, CultureInfo.InvariantCulture),
        'T' => Convert.ToDateTime(value, CultureInfo.InvariantCulture),
        _ => Convert.ToString(value, CultureInfo.InvariantCulture),
    };

    SqliteCommand Command(string sql, Dictionary<string, object?> vars)
    {
        var command = db.CreateCommand();
        command.CommandText = sql;
        foreach (var (name, value) in vars)
            command.Parameters.AddWithValue(name, value is decimal d ? (double)d : value ?? DBNull.Value);
        return command;
    }

    object? Scalar(string sql, Dictionary<string, object?> vars)
    {
        using var command = Command(sql, vars);
        var value = command.ExecuteScalar();
        return value is DBNull ? null : value;
    }

    /// <summary>The fragment's tokens in SQLite's dialect, with the Translator's edits.</summary>
    string Translate(TSqlFragment fragment)
    {
        var edits = new Translator(this, fragment.ScriptTokenStream);
        fragment.Accept(edits);
        var sql = new StringBuilder();
        for (int i = fragment.FirstTokenIndex; i <= fragment.LastTokenIndex; i++)
        {
            var token = fragment.ScriptTokenStream[i];
            sql.Append(' ').Append(edits.Replace.TryGetValue(i, out var text) ? text : token.TokenType switch
            {
                TSqlTokenType.WhiteSpace or TSqlTokenType.SingleLineComment or TSqlTokenType.MultilineComment => "",
                TSqlTokenType.QuotedIdentifier when token.Text[0] == '[' => Quote(token.Text[1..^1].Replace("]]", "]")),
                _ => Renamed.GetValueOrDefault(token.Text, token.Text),
            });
            if (edits.After.TryGetValue(i, out var after))
                sql.Append(after);
        }
        return sql.ToString();
    }

    static string Quote(string name) => "\"" + name.Replace("\"", "\"\"") + "\"";

    // Collects the edits that make SQLite read a fragment as SQL Server does.
    sealed class Translator(TSqlEngine engine, IList<TSqlParserToken> tokens) : TSqlFragmentVisitor
    {
        public readonly Dictionary<int, string> Replace = [];
        public readonly Dictionary<int, string> After = [];

        void Drop(int from, int to)
        {
            for (int i = from; i <= to; i++)
                Replace[i] = "";
        }

        void Append(int index, string text) => After[index] = After.GetValueOrDefault(index) + " " + text;

        // TOP n -> LIMIT n
        public override void Visit(QuerySpecification node)
        {
            if (node.TopRowFilter is not { } top)
                return;
            // The whole TOP clause is replaced, so TOP 10 PERCENT or TOP 10 WITH TIES still gives
            // LIMIT 10, not SQL Server's percentage or ties.
            Drop(top.FirstTokenIndex, top.LastTokenIndex);
            Append(node.LastTokenIndex, "LIMIT " + engine.Translate(top.Expression));
        }

        // Alias = expr -> expr AS Alias
        public override void Visit(SelectScalarExpression node)
        {
            if (node.ColumnName is not { } alias || alias.LastTokenIndex > node.Expression.FirstTokenIndex)
                return;
            Drop(alias.FirstTokenIndex, node.Expression.FirstTokenIndex - 1);
            Append(node.Expression.LastTokenIndex, "AS " + Quote(alias.Value));
        }

        // string + string -> ||
        public override void Visit(BinaryExpression node)
        {
            if (node.BinaryExpressionType != BinaryExpressionType.Add || !engine.IsText(node))
                return;
            int plus = node.FirstExpression.LastTokenIndex + 1;
            while (tokens[plus].TokenType != TSqlTokenType.Plus)
                plus++;
            Replace[plus] = "||";
        }

        // 'true' and 'false' compared with or assigned to a BIT column -> 1 and 0
        public override void Visit(BooleanComparisonExpression node)
        {
            BitLiterals(node.FirstExpression, node.SecondExpression);
            BitLiterals(node.SecondExpression, node.FirstExpression);
        }

        public override void Visit(AssignmentSetClause node)
        {
            if (node.Column != null)
                BitLiterals(node.Column, node.NewValue);
        }

        void BitLiterals(ScalarExpression column, TSqlFragment value)
        {
            if (engine.TypeOf(column) != "BIT")
                return;
            for (int i = value.FirstTokenIndex; i <= value.LastTokenIndex; i++)
                if (tokens[i].TokenType == TSqlTokenType.AsciiStringLiteral && tokens[i].Text.ToLowerInvariant() is "'true'" or "'false'")
                    Replace[i] = tokens[i].Text.Length == 6 ? "1" : "0";
        }

        // BIGINT IDENTITY(1,1) -> INTEGER (SQLite's row key); DEFAULT expr -> DEFAULT (expr)
        public override void Visit(ColumnDefinition node)
        {
            if (node.IdentityOptions is { } identity)
            {
                Drop(node.DataType.FirstTokenIndex, node.DataType.LastTokenIndex);
                Replace[node.DataType.FirstTokenIndex] = "INTEGER";
                Drop(identity.FirstTokenIndex, identity.LastTokenIndex);
            }
            if (node.DefaultConstraint?.Expression is { } value)
            {
                Append(value.FirstTokenIndex - 1, "(");
                Append(value.LastTokenIndex, ")");
            }
        }
    }
}
