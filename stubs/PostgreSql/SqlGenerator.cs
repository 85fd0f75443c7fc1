// Stands in for SQL Server and its EF6 provider: writes PostgreSQL for EF's command trees. Each
// relational node adds its clause to the SELECT below it, which is wrapped as a subquery only when
// that clause is already taken. Values go as parameters, or as literals in migration statements.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity.Core.Common.CommandTrees;
using System.Data.Entity.Core.Metadata.Edm;
using System.Globalization;
using System.Linq;
using Npgsql;

namespace PostgreSql
{
    /// <summary>
    /// Stands in for EF's SQL Server provider, whose generator writes every kind of command tree
    /// and relational expression that EF produces; this one throws for anything its switches do not
    /// list.
    /// </summary>
    internal class SqlGenerator
    {
        private readonly bool _inline;

        // What a variable stands for: a table alias, or the variables of a join's row.
        private readonly Dictionary<string, object> _rows = new Dictionary<string, object>();

        public readonly List<NpgsqlParameter> Parameters = new List<NpgsqlParameter>();

        public SqlGenerator(bool inline)
        {
            _inline = inline;
        }

        private class Select
        {
            public string Columns, From, Where, GroupBy, OrderBy, Limit;
            public object Row;

            public override string ToString() => "SELECT " + (Columns ?? "*") + " FROM " + From
                + (Where == null ? "" : " WHERE " + Where) + (GroupBy == null ? "" : " GROUP BY " + GroupBy)
                + (OrderBy == null ? "" : " ORDER BY " + OrderBy) + (Limit == null ? "" : " LIMIT " + Limit);
        }

        public string Generate(DbCommandTree tree)
        {
            switch (tree)
            {
                case DbQueryCommandTree query:
                    return Relation(query.Query, "Query").ToString();
                case DbInsertCommandTree insert:
                    var table = Target(insert.Target);
                    var sets = insert.SetClauses.Cast<DbSetClause>().ToList();
                    return "INSERT INTO " + table + (sets.Count == 0 ? " DEFAULT VALUES" :
                        " (" + string.Join(", ", sets.Select(s => Quote(((DbPropertyExpression)s.Property).Property.Name)))
                        + ") VALUES (" + string.Join(", ", sets.Select(s => Scalar(s.Value))) + ")") + Returning(insert.Returning);
                case DbUpdateCommandTree update:
                    return "UPDATE " + Target(update.Target) + " SET " + string.Join(", ", update.SetClauses.Cast<DbSetClause>()
                        .Select(s => Quote(((DbPropertyExpression)s.Property).Property.Name) + " = " + Scalar(s.Value)))
                        + " WHERE " + Scalar(update.Predicate) + Returning(update.Returning);
                case DbDeleteCommandTree delete:
                    return "DELETE FROM " + Target(delete.Target) + " WHERE " + Scalar(delete.Predicate);
            }
            // A function command tree (a stored procedure call) throws here, while EF's SQL Server
            // provider writes it.
            throw new NotSupportedException(tree.CommandTreeKind.ToString());
        }

        private string Target(DbExpressionBinding target)
        {
            _rows[target.VariableName] = target.VariableName;
            return Table(((DbScanExpression)target.Expression).Target) + " AS " + Quote(target.VariableName);
        }

        private string Returning(DbExpression returning)
            => returning == null ? "" : " RETURNING " + string.Join(", ", ((DbNewInstanceExpression)returning).Arguments.Select(Scalar));

        private Select Relation(DbExpression e, string name)
        {
            Select s;
            switch (e)
            {
                case DbScanExpression scan:
                    return new Select { From = Table(scan.Target) + " AS " + Quote(name), Row = name };
                case DbNewInstanceExpression single:
                    return new Select { From = "(SELECT " + Scalar(single.Arguments.Single()) + " AS \"X\") AS " + Quote(name), Row = name };
                case DbFilterExpression filter:
                    s = Input(filter.Input, x => x.Columns != null || x.Limit != null);
                    var where = Scalar(filter.Predicate);
                    s.Where = s.Where == null ? where : "(" + s.Where + ") AND " + where;
                    return s;
                case DbProjectExpression project:
                    s = Input(project.Input, x => x.Columns != null);
                    s.Columns = Columns(project.Projection);
                    return s;
                case DbSortExpression sort:
                    s = Input(sort.Input, x => x.Columns != null || x.Limit != null);
                    s.OrderBy = string.Join(", ", sort.SortOrder.Select(k => Scalar(k.Expression) + (k.Ascending ? "" : " DESC")));
                    return s;
                case DbLimitExpression limit:
                    s = Relation(limit.Argument, name);
                    if (s.Limit != null) s = Wrap(s, name);
                    s.Limit = Scalar(limit.Limit);
                    return s;
                case DbJoinExpression join:
                    var left = FromItem(join.Left);
                    var right = FromItem(join.Right);
                    var kind = join.ExpressionKind == DbExpressionKind.LeftOuterJoin ? " LEFT OUTER JOIN " : " INNER JOIN ";
                    return new Select
                    {
                        From = left + kind + right + " ON " + Scalar(join.JoinCondition),
                        Row = new Dictionary<string, object> { [join.Left.VariableName] = _rows[join.Left.VariableName], [join.Right.VariableName] = _rows[join.Right.VariableName] }
                    };
                case DbGroupByExpression group:
                    s = Relation(group.Input.Expression, group.Input.VariableName);
                    if (s.Columns != null || s.Limit != null) s = Wrap(s, group.Input.VariableName);
                    _rows[group.Input.VariableName] = _rows[group.Input.GroupVariableName] = s.Row;
                    var names = ((RowType)((CollectionType)group.ResultType.EdmType).TypeUsage.EdmType).Properties;
                    var keys = group.Keys.Select(Scalar).ToList();
                    s.Columns = string.Join(", ", keys.Concat(group.Aggregates.Select(Aggregate)).Select((c, i) => c + " AS " + Quote(names[i].Name)));
                    if (keys.Count > 0) s.GroupBy = string.Join(", ", keys);
                    return s;
            }
            // Skip, distinct, union all, cross join and the other relational nodes not listed
            // above throw here; EF's SQL Server provider translates them.
            throw new NotSupportedException(e.ExpressionKind.ToString());
        }

        private Select Input(DbExpressionBinding input, Func<Select, bool> mustWrap)
        {
            var s = Relation(input.Expression, input.VariableName);
            if (mustWrap(s)) s = Wrap(s, input.VariableName);
            _rows[input.VariableName] = s.Row;
            return s;
        }

        private string FromItem(DbExpressionBinding input)
        {
            var s = Input(input, x => x.Columns != null || x.Where != null || x.Limit != null || x.OrderBy != null);
            return input.Expression is DbJoinExpression ? "(" + s.From + ")" : s.From;
        }

        private static Select Wrap(Select s, string name)
        {
            if (s.Columns == null && !(s.Row is string)) throw new NotSupportedException("A join's rows without a projection");
            return new Select { From = "(" + s + ") AS " + Quote(name), Row = name };
        }

        private string Columns(DbExpression projection)
        {
            var instance = (DbNewInstanceExpression)projection;
            var properties = ((RowType)instance.ResultType.EdmType).Properties;
            return string.Join(", ", instance.Arguments.Select((a, i) => Scalar(a) + " AS " + Quote(properties[i].Name)));
        }

        private string Aggregate(DbAggregate aggregate) => "CAST(" + ((DbFunctionAggregate)aggregate).Function.Name
            + "(" + Scalar(aggregate.Arguments[0]) + ") AS " + TypeName(aggregate.ResultType) + ")";

        private object Row(DbExpression e)
        {
            if (e is DbVariableReferenceExpression variable) return _rows[variable.VariableName];
            var property = (DbPropertyExpression)e;
            return ((Dictionary<string, object>)Row(property.Instance))[property.Property.Name];
        }

        private string Scalar(DbExpression e)
        {
            switch (e)
            {
                case DbPropertyExpression property:
                    return Quote((string)Row(property.Instance)) + "." + Quote(property.Property.Name);
                case DbParameterReferenceExpression parameter:
                    return "@" + parameter.ParameterName;
                case DbConstantExpression constant:
                    return Value(constant.Value, constant.ResultType);
                case DbNullExpression _:
                    return "CAST(NULL AS " + TypeName(e.ResultType) + ")";
                case DbCastExpression cast:
                    return "CAST(" + Scalar(cast.Argument) + " AS " + TypeName(cast.ResultType) + ")";
                case DbIsNullExpression isNull:
                    return "(" + Scalar(isNull.Argument) + " IS NULL)";
                case DbNotExpression not:
                    return "(NOT " + Scalar(not.Argument) + ")";
                case DbAndExpression and:
                    return "(" + Scalar(and.Left) + " AND " + Scalar(and.Right) + ")";
                case DbOrExpression or:
                    return "(" + Scalar(or.Left) + " OR " + Scalar(or.Right) + ")";
                case DbComparisonExpression comparison:
                    return "(" + Scalar(comparison.Left) + Comparison(comparison.ExpressionKind) + Scalar(comparison.Right) + ")";
                case DbCaseExpression @case:
                    return "CASE" + string.Concat(@case.When.Select((w, i) => " WHEN " + Scalar(w) + " THEN " + Scalar(@case.Then[i])))
                        + " ELSE " + Scalar(@case.Else) + " END";
                case DbIsEmptyExpression isEmpty:
                    return "(NOT EXISTS (" + Relation(isEmpty.Argument, "Exists") + "))";
                // Multiplication, division, modulo and negation throw here, while the SQL Server
                // provider translates them.
                case DbArithmeticExpression arithmetic when e.ExpressionKind == DbExpressionKind.Plus || e.ExpressionKind == DbExpressionKind.Minus:
                    return "(" + Scalar(arithmetic.Arguments[0]) + (e.ExpressionKind == DbExpressionKind.Plus ? " + " : " - ") + Scalar(arithmetic.Arguments[1]) + ")";
                // Canonical functions other than Substring and Length, such as ToUpper or Trim,
                // throw here; the SQL Server provider translates them.
                case DbFunctionExpression function when function.Function.FullName == "Edm.Substring" || function.Function.FullName == "Edm.Length":
                    return function.Function.Name.ToUpperInvariant() + "(" + string.Join(", ", function.Arguments.Select(Scalar)) + ")";
            }
            throw new NotSupportedException(e.ExpressionKind.ToString());
        }

        private static string Comparison(DbExpressionKind kind)
        {
            switch (kind)
            {
                case DbExpressionKind.Equals: return " = ";
                case DbExpressionKind.NotEquals: return " <> ";
                case DbExpressionKind.LessThan: return " < ";
                case DbExpressionKind.LessThanOrEquals: return " <= ";
                case DbExpressionKind.GreaterThan: return " > ";
                default: return " >= ";
            }
        }

        private string Value(object value, TypeUsage type)
        {
            if (_inline) return Literal(value);
            var parameter = new NpgsqlParameter { ParameterName = "c" + Parameters.Count, DbType = DbTypeOf(type), Value = value ?? DBNull.Value };
            Parameters.Add(parameter);
            return "@" + parameter.ParameterName;
        }

        /// <summary>
        /// A value written into the SQL itself, for migration statements, which carry no parameters.
        /// </summary>
        internal static string Literal(object value)
        {
            switch (value)
            {
                case null: return "NULL";
                case string s: return "'" + s.Replace("'", "''") + "'";
                case byte[] b: return "'\\x" + Convert.ToHexString(b) + "'::bytea";
                case bool b: return b ? "TRUE" : "FALSE";
                case DateTime d: return "'" + d.ToString("yyyy-MM-dd HH:mm:ss.FFFFFFF", CultureInfo.InvariantCulture) + "'";
                default: return Convert.ToString(value, CultureInfo.InvariantCulture);
            }
        }

        internal static DbType DbTypeOf(TypeUsage type)
        {
            var kind = ((PrimitiveType)type.EdmType).PrimitiveTypeKind;
            return kind == PrimitiveTypeKind.DateTime ? DbType.DateTime2 : (DbType)Enum.Parse(typeof(DbType), kind.ToString());
        }

        private static string TypeName(TypeUsage type) => TypeName(((PrimitiveType)type.EdmType).PrimitiveTypeKind);

        internal static string TypeName(PrimitiveTypeKind kind)
        {
            switch (kind)
            {
                case PrimitiveTypeKind.Int32: return "integer";
                case PrimitiveTypeKind.Int64: return "bigint";
                case PrimitiveTypeKind.Boolean: return "boolean";
                case PrimitiveTypeKind.String: return "text";
                case PrimitiveTypeKind.DateTime: return "timestamp";
                case PrimitiveTypeKind.Decimal: return "numeric";
                case PrimitiveTypeKind.Binary: return "bytea";
            }
            // Types such as Guid, Double, Byte or Int16 have no name here and throw, while the SQL
            // Server provider maps them.
            throw new NotSupportedException(kind.ToString());
        }

        internal static string Table(EntitySetBase set) => Quote(set.Schema) + "." + Quote(set.Table);

        internal static string Quote(string name) => "\"" + name.Replace("\"", "\"\"") + "\"";
    }
}
