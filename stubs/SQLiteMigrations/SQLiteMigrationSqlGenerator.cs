// Stand-in for the missing SQLite migration SQL generator: System.Data.SQLite.EF6 ships no
// MigrationSqlGenerator, so Entity Framework 6 cannot build the SQLite database that replaces the
// SQL Server Compact (.sdf) one. Written for the schema the contexts of LorveTix and JaltaRia make
// from their entities by automatic migration: it turns only the operations that schema needs into
// SQLite SQL (create table with its primary key and foreign keys, add column, create index, the
// rows of the migration history table and plain SQL); any other operation is refused.
using System;
using System.Collections.Generic;
using System.Data.Entity.Core.Common.CommandTrees;
using System.Data.Entity.Core.Metadata.Edm;
using System.Data.Entity.Migrations.Model;
using System.Data.Entity.Migrations.Sql;
using System.Globalization;
using System.Linq;
using System.Text;

namespace SQLiteMigrations
{
    public class SQLiteMigrationSqlGenerator : MigrationSqlGenerator
    {
        public override IEnumerable<MigrationStatement> Generate(IEnumerable<MigrationOperation> migrationOperations, string providerManifestToken)
        {
            var operations = migrationOperations.ToList();
            var statements = new List<MigrationStatement>();
            foreach (var operation in operations)
            {
                switch (operation)
                {
                    case CreateTableOperation createTable:
                        statements.Add(Statement(CreateTable(createTable,
                            operations.OfType<AddForeignKeyOperation>().Where(f => f.DependentTable == createTable.Name))));
                        break;
                    case AddForeignKeyOperation _:
                        // Folded into CREATE TABLE above when the table is made in the same
                        // migration; SQLite cannot add a constraint to an existing table.
                        break;
                    case AddColumnOperation addColumn:
                        statements.Add(Statement("ALTER TABLE " + Quote(TableName(addColumn.Table)) + " ADD COLUMN " + Column(addColumn.Column, false, true)));
                        break;
                    case CreateIndexOperation createIndex:
                        // Index names are unique per database in SQLite, but EF names them per table.
                        statements.Add(Statement("CREATE " + (createIndex.IsUnique ? "UNIQUE " : "") + "INDEX " +
                            Quote(TableName(createIndex.Table) + "_" + createIndex.Name) + " ON " + Quote(TableName(createIndex.Table)) +
                            " (" + string.Join(", ", createIndex.Columns.Select(Quote)) + ")"));
                        break;
                    case HistoryOperation history:
                        statements.AddRange(history.CommandTrees.Select(t => Statement(Modification(t))));
                        break;
                    case SqlOperation sql:
                        statements.Add(new MigrationStatement { Sql = sql.Sql, SuppressTransaction = sql.SuppressTransaction });
                        break;
                    default:
                        throw new NotSupportedException("The SQLite migration SQL generator does not handle " + operation.GetType().Name + ".");
                }
            }
            return statements;
        }

        private static MigrationStatement Statement(string sql)
        {
            return new MigrationStatement { Sql = sql };
        }

        private static string CreateTable(CreateTableOperation createTable, IEnumerable<AddForeignKeyOperation> foreignKeys)
        {
            var keyColumns = createTable.PrimaryKey?.Columns ?? new List<string>();
            // SQLite numbers rows itself only for a single INTEGER PRIMARY KEY column.
            var identityKey = keyColumns.Count == 1 && createTable.Columns.Any(c => c.IsIdentity && c.Name == keyColumns[0]);
            var parts = createTable.Columns.Select(c => Column(c, identityKey && c.Name == keyColumns[0], false)).ToList();
            if (keyColumns.Any() && !identityKey)
            {
                parts.Add("PRIMARY KEY (" + string.Join(", ", keyColumns.Select(Quote)) + ")");
            }
            parts.AddRange(foreignKeys.Select(f => "FOREIGN KEY (" + string.Join(", ", f.DependentColumns.Select(Quote)) + ") REFERENCES " +
                Quote(TableName(f.PrincipalTable)) + " (" + string.Join(", ", f.PrincipalColumns.Select(Quote)) + ")" +
                (f.CascadeDelete ? " ON DELETE CASCADE" : "")));
            return "CREATE TABLE " + Quote(TableName(createTable.Name)) + " (" + string.Join(", ", parts) + ")";
        }

        private static string Column(ColumnModel column, bool identityKey, bool addedToExistingTable)
        {
            if (identityKey)
            {
                return Quote(column.Name) + " INTEGER PRIMARY KEY AUTOINCREMENT";
            }
            var sql = new StringBuilder(Quote(column.Name) + " " + StoreType(column));
            var notNull = column.IsNullable == false;
            if (notNull)
            {
                sql.Append(" NOT NULL");
            }
            if (column.DefaultValueSql != null)
            {
                sql.Append(" DEFAULT (" + column.DefaultValueSql + ")");
            }
            else if (column.DefaultValue != null)
            {
                sql.Append(" DEFAULT " + Literal(column.DefaultValue));
            }
            else if (notNull && addedToExistingTable)
            {
                // Rows already in the table need a value for the new NOT NULL column.
                sql.Append(" DEFAULT " + Literal(column.ClrDefaultValue ?? ""));
            }
            return sql.ToString();
        }

        private static string StoreType(ColumnModel column)
        {
            if (!string.IsNullOrEmpty(column.StoreType))
            {
                return column.StoreType;
            }
            // Declared types System.Data.SQLite reads back as the model's CLR types.
            switch (column.Type)
            {
                case PrimitiveTypeKind.Binary: return "blob";
                case PrimitiveTypeKind.Boolean: return "bit";
                case PrimitiveTypeKind.Byte: return "tinyint";
                case PrimitiveTypeKind.DateTime: return "datetime";
                case PrimitiveTypeKind.Decimal: return "decimal";
                case PrimitiveTypeKind.Double: return "float";
                case PrimitiveTypeKind.Guid: return "uniqueidentifier";
                case PrimitiveTypeKind.Single: return "real";
                case PrimitiveTypeKind.Int16: return "smallint";
                case PrimitiveTypeKind.Int32: return "int";
                case PrimitiveTypeKind.Int64: return "bigint";
                case PrimitiveTypeKind.String: return column.MaxLength < int.MaxValue ? "nvarchar(" + column.MaxLength.Value + ")" : "nvarchar";
                default: throw new NotSupportedException("The SQLite migration SQL generator has no column type for " + column.Type + ".");
            }
        }

        /// <summary>
        /// The inserts and deletes of the migration history table, with their values written as
        /// literals (a migration statement carries no parameters).
        /// </summary>
        private static string Modification(DbModificationCommandTree commandTree)
        {
            var table = Quote(TableName(((DbScanExpression)commandTree.Target.Expression).Target));
            switch (commandTree)
            {
                case DbInsertCommandTree insert:
                    var clauses = insert.SetClauses.Cast<DbSetClause>().ToList();
                    return "INSERT INTO " + table + " (" + string.Join(", ", clauses.Select(c => Expression(c.Property))) + ") VALUES (" +
                        string.Join(", ", clauses.Select(c => Expression(c.Value))) + ")";
                case DbDeleteCommandTree delete:
                    return "DELETE FROM " + table + " WHERE " + Expression(delete.Predicate);
                default:
                    throw new NotSupportedException("The SQLite migration SQL generator does not handle " + commandTree.GetType().Name + ".");
            }
        }

        private static string Expression(DbExpression expression)
        {
            switch (expression)
            {
                case DbPropertyExpression property:
                    return Quote(property.Property.Name);
                case DbConstantExpression constant:
                    return Literal(constant.Value);
                case DbNullExpression _:
                    return "NULL";
                case DbAndExpression and:
                    return "(" + Expression(and.Left) + " AND " + Expression(and.Right) + ")";
                case DbComparisonExpression comparison when comparison.ExpressionKind == DbExpressionKind.Equals:
                    return Expression(comparison.Left) + " = " + Expression(comparison.Right);
                default:
                    throw new NotSupportedException("The SQLite migration SQL generator does not handle the expression " + expression.ExpressionKind + ".");
            }
        }

        private static string Literal(object value)
        {
            switch (value)
            {
                case null: return "NULL";
                case string s: return "'" + s.Replace("'", "''") + "'";
                case byte[] bytes: return "X'" + string.Concat(bytes.Select(b => b.ToString("X2"))) + "'";
                case bool b: return b ? "1" : "0";
                case DateTime d: return "'" + d.ToString("yyyy-MM-dd HH:mm:ss.FFFFFFF", CultureInfo.InvariantCulture) + "'";
                case Guid g: return "'" + g.ToString("D") + "'";
                case Enum e: return Convert.ToInt64(e, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture);
                case IFormattable f: return f.ToString(null, CultureInfo.InvariantCulture);
                default: return "'" + value.ToString().Replace("'", "''") + "'";
            }
        }

        /// <summary>
        /// SQLite has no schemas: "dbo.MailBoxes" becomes "MailBoxes".
        /// </summary>
        private static string TableName(string name)
        {
            var dot = name.IndexOf('.');
            return dot < 0 ? name : name.Substring(dot + 1);
        }

        private static string TableName(EntitySetBase entitySet)
        {
            return (entitySet as EntitySet)?.Table ?? entitySet.Name;
        }

        private static string Quote(string name)
        {
            return "\"" + name.Replace("\"", "\"\"") + "\"";
        }
    }
}
