// Stand-in for SQL Server: Entity Framework runs on SQLite through the served System.Data.SQLite.EF6
// provider. That provider creates no schema, so this configuration (found by EF in the context's
// assembly) wraps it and answers DatabaseExists and CreateDatabase itself, one table per entity set.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.Entity;
using System.Data.Entity.Core.Common;
using System.Data.Entity.Core.Common.CommandTrees;
using System.Data.Entity.Core.Metadata.Edm;
using System.Data.SQLite;
using System.Data.SQLite.EF6;
using System.Linq;

namespace LunchCommand.Stubs {

    public class SQLiteSchemaConfiguration : DbConfiguration {
        public SQLiteSchemaConfiguration() {
            var services = new SQLiteSchemaServices((DbProviderServices)SQLiteProviderFactory.Instance.GetService(typeof(DbProviderServices)));
            SetProviderFactory("System.Data.SQLite", SQLiteFactory.Instance);
            SetProviderFactory("System.Data.SQLite.EF6", SQLiteProviderFactory.Instance);
            SetProviderServices("System.Data.SQLite", services);
            SetProviderServices("System.Data.SQLite.EF6", services);
        }
    }

    public class SQLiteSchemaServices : DbProviderServices {

        private readonly DbProviderServices provider;

        public SQLiteSchemaServices(DbProviderServices provider) {
            this.provider = provider;
        }

        protected override DbCommandDefinition CreateDbCommandDefinition(DbProviderManifest manifest, DbCommandTree commandTree) {
            return provider.CreateCommandDefinition(manifest, commandTree);
        }

        protected override string GetDbProviderManifestToken(DbConnection connection) {
            return provider.GetProviderManifestToken(connection);
        }

        protected override DbProviderManifest GetDbProviderManifest(string manifestToken) {
            return provider.GetProviderManifest(manifestToken);
        }

        /// <summary>
        /// Reports the database as existing once the file holds any table, so an empty file counts
        /// as missing; commandTimeout and storeItemCollection are ignored here.
        /// </summary>
        protected override bool DbDatabaseExists(DbConnection connection, int? commandTimeout, StoreItemCollection storeItemCollection) {
            return Execute(connection, "SELECT count(*) FROM sqlite_master WHERE type = 'table'", c => Convert.ToInt64(c.ExecuteScalar())) > 0;
        }

        /// <summary>
        /// The whole script runs as one command, and commandTimeout is not applied to it.
        /// </summary>
        protected override void DbCreateDatabase(DbConnection connection, int? commandTimeout, StoreItemCollection storeItemCollection) {
            Execute(connection, DbCreateDatabaseScript(null, storeItemCollection), c => c.ExecuteNonQuery());
        }

        /// <summary>
        /// providerManifestToken is ignored; the script comes only from the entity sets.
        /// </summary>
        protected override string DbCreateDatabaseScript(string providerManifestToken, StoreItemCollection storeItemCollection) {
            var container = storeItemCollection.GetItems<EntityContainer>().Single();
            return string.Join("\n", container.BaseEntitySets.OfType<EntitySet>().Select(set => CreateTable(set, container)));
        }

        private static string CreateTable(EntitySet set, EntityContainer container) {
            var keys = set.ElementType.KeyMembers;
            var identity = keys.Count == 1 && keys[0].IsStoreGeneratedIdentity;
            var lines = set.ElementType.Properties.Select(p => identity && keys[0] == p
                ? Quote(p.Name) + " INTEGER PRIMARY KEY AUTOINCREMENT"
                : Quote(p.Name) + " " + p.TypeName + (p.Nullable ? "" : " NOT NULL")).ToList();
            if (!identity)
                lines.Add("PRIMARY KEY (" + Columns(keys) + ")");
            foreach (var association in container.BaseEntitySets.OfType<AssociationSet>()) {
                foreach (var constraint in association.ElementType.ReferentialConstraints) {
                    if (association.AssociationSetEnds[constraint.ToRole.Name].EntitySet == set)
                        lines.Add(string.Format("FOREIGN KEY ({0}) REFERENCES {1} ({2})", Columns(constraint.ToProperties),
                            Quote(association.AssociationSetEnds[constraint.FromRole.Name].EntitySet.Table), Columns(constraint.FromProperties)));
                }
            }
            return string.Format("CREATE TABLE {0} (\n  {1}\n);", Quote(set.Table), string.Join(",\n  ", lines));
        }

        private static string Columns(IEnumerable<EdmMember> members) {
            return string.Join(", ", members.Select(m => Quote(m.Name)));
        }

        private static string Quote(string name) {
            return "\"" + name + "\"";
        }

        private static T Execute<T>(DbConnection connection, string sql, Func<DbCommand, T> run) {
            var wasClosed = connection.State == ConnectionState.Closed;
            if (wasClosed)
                connection.Open();
            try {
                using (var command = connection.CreateCommand()) {
                    command.CommandText = sql;
                    return run(command);
                }
            }
            finally {
                if (wasClosed)
                    connection.Close();
            }
        }
    }
}
