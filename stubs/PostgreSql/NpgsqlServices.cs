// Stands in for SQL Server and its EF6 provider: EF's provider services for PostgreSQL through
// Npgsql. The model keeps SQL Server's store types (EF's own SQL Server manifest); SqlGenerator
// maps them to PostgreSQL's where SQL is written.
using System.Data.Common;
using System.Data.Entity.Core.Common;
using System.Data.Entity.Core.Common.CommandTrees;
using System.Data.Entity.Core.Metadata.Edm;
using System.Data.Entity.SqlServer;
using Npgsql;

namespace PostgreSql
{
    public class NpgsqlServices : DbProviderServices
    {
        public static readonly NpgsqlServices Instance = new NpgsqlServices();

        protected override DbCommandDefinition CreateDbCommandDefinition(DbProviderManifest providerManifest, DbCommandTree commandTree)
        {
            var generator = new SqlGenerator(inline: false);
            var command = new NpgsqlCommand(generator.Generate(commandTree));
            foreach (var parameter in commandTree.Parameters)
            {
                command.Parameters.Add(new NpgsqlParameter { ParameterName = parameter.Key, DbType = SqlGenerator.DbTypeOf(parameter.Value) });
            }
            command.Parameters.AddRange(generator.Parameters.ToArray());
            return CreateCommandDefinition(command);
        }

        protected override string GetDbProviderManifestToken(DbConnection connection) => "2008";

        protected override DbProviderManifest GetDbProviderManifest(string manifestToken)
            => SqlProviderServices.Instance.GetProviderManifest(manifestToken);

        protected override bool DbDatabaseExists(DbConnection connection, int? commandTimeout, StoreItemCollection storeItemCollection)
            => (long)OnServer(connection, "SELECT COUNT(*) FROM pg_database WHERE datname = @name") > 0;

        /// <summary>
        /// Creates the empty database; the migrator then creates its tables.
        /// </summary>
        protected override void DbCreateDatabase(DbConnection connection, int? commandTimeout, StoreItemCollection storeItemCollection)
            => OnServer(connection, "CREATE DATABASE " + SqlGenerator.Quote(new NpgsqlConnectionStringBuilder(connection.ConnectionString).Database));

        /// <summary>
        /// Runs the statement through the server's postgres database, with the connection's
        /// database name as the parameter @name.
        /// </summary>
        private static object OnServer(DbConnection connection, string sql)
        {
            var builder = new NpgsqlConnectionStringBuilder(connection.ConnectionString);
            var name = builder.Database;
            builder.Database = "postgres";
            builder.Pooling = false;
            using (var server = new NpgsqlConnection(builder.ConnectionString))
            using (var command = new NpgsqlCommand(sql, server))
            {
                command.Parameters.AddWithValue("name", name);
                server.Open();
                return command.ExecuteScalar();
            }
        }
    }
}
