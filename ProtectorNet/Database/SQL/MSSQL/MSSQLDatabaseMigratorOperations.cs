/*
 * Prepares the SQL Server database behind the main context: it checks whether the database exists
 * and whether it uses the old or new migration layout, creates it, converts old layouts and
 * applies EF Core migrations. The create and old-to-new paths follow the same sequence. Each runs
 * a server script through SMO, polls until EF reports the database exists, stubs the
 * migration-history table, runs MigrateAsync and then RunFinalTasks. RunFinalTasks runs a fixed
 * series of view scripts and grants permissions to the configured system-manager user. Database
 * names are bracket-escaped before they are put into SQL text.
 */
using Dapper;
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Storage;
using Microsoft.Extensions.Logging;
using Microsoft.SqlServer.Management.Common;
using Microsoft.SqlServer.Management.Smo;
using ProtectorNet.Config.Abstract;
using ProtectorNet.Db;
using System;
using System.Data;
using System.Threading.Tasks;

namespace ProtectorNet.Database.SQL.MSSQL
{
	public class MSSQLDatabaseMigratorOperations : IDatabaseMigratorOperations
	{
		private readonly IDatabaseOperations _dbOperations;
		private readonly SystemManagerOptions _sysManagerOptions;
		private readonly ILogger<MSSQLDatabaseMigratorOperations> _logger;


		/// <summary>
		/// With 20 checks 500 ms apart, polling waits about 10 seconds at most, and the loop then
		/// continues without throwing.
		/// </summary>
		const int NUMBER_OF_TIMES_TO_POLL_DB_EXISTS = 20;
		const int DELAY_BETWEEN_ATTEMPTS = 500;
        public MSSQLDatabaseMigratorOperations(IDatabaseOperations dbOperations, SystemManagerOptions sysManagerOptions, ILogger<MSSQLDatabaseMigratorOperations> logger)
        {
            _dbOperations = dbOperations;
            _sysManagerOptions = sysManagerOptions;
            _logger = logger;
        }

        /// <summary>
        /// Returns true only when EF reports the database exists and the count of tables named
        /// Customers, read as a bool, is true.
        /// </summary>
        public async Task<bool> DatabaseExists(MainDatabaseContext db)
		{
			var exists = db.Database.GetService<IRelationalDatabaseCreator>().Exists();

            if (!exists) return false;

			return await db.Database.GetDbConnection().QueryFirstOrDefaultAsync<bool>("SELECT COUNT(*) FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME = 'Customers'");
        }

		/// <summary>
		/// A database that has Customers but no new migration-history table counts as old format. A
		/// missing database gives false.
		/// </summary>
		public async Task<bool> DatabaseIsOldFormat(MainDatabaseContext db)
		{
			var dbExists = await DatabaseExists(db);

			if (!dbExists) return false;

			var newMigrationTableExists = await NewMigrationTableExists(db);

            if (newMigrationTableExists) return false;
			//if there is no one_ migration history table, and customer table exists then we can assume we need to do a migration-migration
			//i.e. from Encoder to One_
            return true;
		}

		public async Task<bool> NewMigrationTableExists(MainDatabaseContext db)
		{
            return await db.Database.GetDbConnection().QueryFirstOrDefaultAsync<bool>(SQL.migrate_hasnewmigrationtable);
        }

		/// <summary>
		/// The connection is built against master because the target catalog may not exist yet. The
		/// original name is kept for the SMO lookup, and an escaped copy is used in SQL text.
		/// </summary>
		public async Task RunCreateNewDatabase(MainDatabaseContext db)
		{
			var conn = db.Database.GetDbConnection();
			var connBuilder = new SqlConnectionStringBuilder(conn.ConnectionString);

			var origDb = connBuilder.InitialCatalog;
			var quotedDb = EscapeIdentifier(origDb);

            connBuilder.InitialCatalog = "master";

			using (var masterConn = new SqlConnection(connBuilder.ToString()))
			{
				var server = new Server(new ServerConnection(masterConn));

				// Creation is skipped if SMO already lists the database. A failed CREATE is only
				// logged, and the initial script still runs afterwards.
				if (!server.Databases.Contains(origDb))
				{
					
					try
					{
						_logger.LogDebug("Creating new SQL database {0}", origDb);
                        server.ConnectionContext.ExecuteNonQuery($"CREATE DATABASE [{quotedDb}];");
					}
					catch (Exception ex)
					{
						_logger.LogError("Failed to create new database: {0}", ex.Message);
						_logger.LogError(ex.StackTrace);
					}
				}

				_logger.LogDebug("Performing initial migrations for {0}", origDb);
                // The script's [$(DatabaseName)] placeholder is replaced with the escaped name, so
                // a catalog named My]Db becomes [My]]Db].
                server.ConnectionContext.ExecuteNonQuery(SQL.migrate_initial.Replace("[$(DatabaseName)]", $"[{quotedDb}]"));

				try
				{
					_logger.LogDebug("Alter {0} to allow read and write", origDb);
					server.ConnectionContext.ExecuteNonQuery($"ALTER DATABASE [{quotedDb}] SET READ_WRITE;");
				}
				catch (Exception ex)
				{
					_logger.LogError("Failed to alter database: {0}", ex.Message);
					_logger.LogError(ex.StackTrace);
				}
            }
            
            // Waits until EF's creator reports the database exists, or the poll limit runs out,
            // before using the context's own connection.
            for (int i = 0; i < NUMBER_OF_TIMES_TO_POLL_DB_EXISTS; i++)
			{
                if (!(db.GetService<IDatabaseCreator>() as RelationalDatabaseCreator).Exists())
                {
                    await Task.Delay(DELAY_BETWEEN_ATTEMPTS);
                }
				else
				{
					break;
				}
			}

            // The stub script runs before MigrateAsync, so the history table is already in place
            // when EF reads it.
            await StubMigrationTable(db.Database.GetDbConnection());

            await db.Database.MigrateAsync();

			await RunFinalTasks(db);
        }

        /// <summary>
        /// Applies pending EF migrations directly, with no server script, polling or stubbing, and
        /// then runs the final tasks.
        /// </summary>
        public async Task RunIncrimentalMigrations(MainDatabaseContext db)
        {
            await db.Database.MigrateAsync();

            await RunFinalTasks(db);
        }

		public async Task RunMigrateOldToNew(MainDatabaseContext db)
		{
            var conn = db.Database.GetDbConnection();
            var connBuilder = new SqlConnectionStringBuilder(conn.ConnectionString);

            // Unlike the create path, this uses the context's own connection and catalog rather
            // than master.
            var server = new Server(new ServerConnection(db.Database.GetDbConnection() as SqlConnection));
            server.ConnectionContext.ExecuteNonQuery(SQL.migrate_oldtonew.Replace("[$(DatabaseName)]", $"[{EscapeIdentifier(connBuilder.InitialCatalog)}]"));

            for (int i = 0; i < NUMBER_OF_TIMES_TO_POLL_DB_EXISTS; i++)
            {
                if (!(db.GetService<IDatabaseCreator>() as RelationalDatabaseCreator).Exists())
                {
                    await Task.Delay(DELAY_BETWEEN_ATTEMPTS);
                }
                else
                {
                    break;
                }
            }

            await StubMigrationTable(db.Database.GetDbConnection());

            await db.Database.MigrateAsync();

			await RunFinalTasks(db);
        }

        private async Task RunFinalTasks(MainDatabaseContext db)
        {
			//Drops the view columns that were specific to MSSQL, when Devart.
			//This was the only way to make this MSSQL happy.
            await db.Database.ExecuteSqlRawAsync(SQL.drop_vwapgobjectview);
            await db.Database.ExecuteSqlRawAsync(SQL.drop_vwphotobadging);
            await db.Database.ExecuteSqlRawAsync(SQL.drop_vwstatusdevices);
            // These five scripts run in order, and an exception in any of them ends the method
            // before the permission grant.
            await db.Database.ExecuteSqlRawAsync(SQL.vwapgobjects);
            await db.Database.ExecuteSqlRawAsync(SQL.vwstatusdevices);

            try
            {
                // Any exception from the grant is discarded, so the photo-badging view is still
                // attempted.
                await _dbOperations.GrantSMUserDatabasePermissions(db.Database.GetDbConnection(), _sysManagerOptions.Username, db.Database.GetDbConnection().ConnectionString);
            }
            catch (Exception)
            {
            }

            try
            {
                // Runs last, and a failure here is discarded, so the method completes either way.
                await db.Database.ExecuteSqlRawAsync(SQL.vwphotobadging);
            }
            catch (Exception)
            {
            }
        }

		private async Task StubMigrationTable(IDbConnection connection)
		{
            await connection.ExecuteAsync(SQL.migrate_stubnewmigrationtable);
        }

		/// <summary>
		/// Doubles each closing bracket so the name stays one bracketed identifier, and null input
		/// returns null.
		/// </summary>
		private static string EscapeIdentifier(string name)
		{
			return name?.Replace("]", "]]");
		}
    }
}
