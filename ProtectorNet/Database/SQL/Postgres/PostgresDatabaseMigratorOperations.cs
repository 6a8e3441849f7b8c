/*
 * Creates or migrates the PostgreSQL database behind a MainDatabaseContext. A new database is
 * created from the "postgres" maintenance database with a script that has the target name and
 * owner filled in, and then EF Core migrations are applied; an incremental run only applies
 * migrations. Both paths end in RunFinalTasks, which rebuilds the views, grants permissions to the
 * configured user through the injected IDatabaseOperations and adds the tablefunc extension.
 */
using System;
using System.Diagnostics.Contracts;
using System.Linq;
using System.Threading.Tasks;
using ProtectorNet.Database.SQL;
using ProtectorNet.Db;
using ProtectorNet.Config.Abstract;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Storage;
using Npgsql;
using Dapper;

namespace ProtectorNet.Database.SQL.Postgres
{
	public class PostgresDatabaseMigratorOperations : IDatabaseMigratorOperations
	{
		private readonly IDatabaseOperations _dbOperations;
		/// <summary>
		/// Supplies the Username that RunFinalTasks grants database permissions to.
		/// </summary>
		private readonly SystemManagerOptions _sysManagerOptions;

		public PostgresDatabaseMigratorOperations(IDatabaseOperations dbOperations, SystemManagerOptions sysManagerOptions) 
		{
			_dbOperations = dbOperations;
			_sysManagerOptions = sysManagerOptions;
		}

		public async Task<bool> DatabaseExists(MainDatabaseContext db)
		{
			return await db.Database.GetService<IRelationalDatabaseCreator>().ExistsAsync();
		}

		public async Task<bool> DatabaseIsOldFormat(MainDatabaseContext db)
		{
			// Old format means the database exists but has no new migration table; a missing
			// database counts as not old.
			Boolean dbExists = await this.DatabaseExists(db);
			if (!dbExists)
				return false;

				Boolean newMigrationTableExists = await this.NewMigrationTableExists(db);
			if (newMigrationTableExists)
				return false;

			return true;
		}

		public Task<bool> NewMigrationTableExists(MainDatabaseContext db)
		{
			return Task.FromResult(true);
		}

		public async Task RunCreateNewDatabase(MainDatabaseContext db)
		{
			var conn = db.Database.GetDbConnection();

			var connBuilder = new NpgsqlConnectionStringBuilder(conn.ConnectionString);
			var origDb = connBuilder.Database;
			// The target database may not exist yet, so the create script runs against "postgres"
			// while origDb keeps the name to create.
			connBuilder.Database = "postgres";
			//Must Override the Default Database from connection for user and full name, Otherwise Queries Fail.
			var user = String.IsNullOrEmpty(connBuilder.Username) ? Environment.UserName : connBuilder.Username;

			using (var masterConn = new NpgsqlConnection(connBuilder.ToString()))
			{
				// The placeholders are replaced as plain text, not bound as parameters.
				var final = SQL.create_database.Replace("@DatabaseName", origDb).Replace("@Owner", user);
				await masterConn.ExecuteAsync(final);
			}
			// The target database now exists, so migrations run on the context's own connection.
			await db.Database.MigrateAsync();
			await this.RunFinalTasks(db);
		}

		public async Task RunIncrimentalMigrations(MainDatabaseContext db)
		{
			await db.Database.MigrateAsync();
			await this.RunFinalTasks(db);
		}

		public Task RunMigrateOldToNew(MainDatabaseContext db)
		{
			return Task.CompletedTask;
		}

		private async Task RunFinalTasks(MainDatabaseContext db)
		{
			// most of these scripts drop views they create.
						
			await db.Database.ExecuteSqlRawAsync(SQL.drop_vwapgobjectview);
			await db.Database.ExecuteSqlRawAsync(SQL.drop_vwphotobadging);

			// The views are recreated only after migrations, so the tables they read are already
			// in place.
			await db.Database.ExecuteSqlRawAsync(SQL.vwapgobjects);
			await db.Database.ExecuteSqlRawAsync(SQL.vwphotobadging);

			// This will fail until we have devices but we suppress the exceptions for later.
			try
			{
			await db.Database.ExecuteSqlRawAsync(SQL.vwstatusdevices);
			} catch (Exception){}

			try
			{
				// Errors are swallowed here, so a failed grant does not stop AddExtensions from
				// running.
				await _dbOperations.GrantSMUserDatabasePermissions(db.Database.GetDbConnection(), _sysManagerOptions.Username, db.Database.GetDbConnection().ConnectionString);
			}
			catch (Exception) { }

			await this.AddExtensions(db);

		}


		private async Task AddExtensions(MainDatabaseContext db)
		{
			try
			{
				// IF NOT EXISTS lets repeated runs pass without error.
				await db.Database.ExecuteSqlRawAsync("CREATE EXTENSION IF NOT EXISTS tablefunc;");
			}
			catch (Exception) { }

		}


	}
}
