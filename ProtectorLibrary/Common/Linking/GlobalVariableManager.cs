/*
 * Reads and writes string-valued global variables scoped by tenant and partition. Each call first
 * resolves the tenant's database context through the locator, then passes its DbConnection, the
 * partition and the key to the database operations; values are stored as their ToString() text.
 * SetGlobalVariable reads the current value first, then chooses delete, update or add from that
 * read and the new value.
 */
using System;
using System.Data.Common;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.ACE.ActionVariables;
using ProtectorNet.Database.SQL;
using ProtectorNet.Db;
using ProtectorNet.MultiTenant.Database;

namespace ProtectorLibrary.Common.Linking {
	public class GlobalVariableManager : IGlobalVariableManager {
		private readonly IDatabaseOperations _databaseOperations;
		private readonly ITenantDatabaseLocator _dbLocator;

		public GlobalVariableManager(ITenantDatabaseLocator dbLocator, IDatabaseOperations databaseOperations) {
			_dbLocator = dbLocator;
			_databaseOperations = databaseOperations;
		}

		/// <summary>
		/// The value comes back as a string typed as object. SetGlobalVariable relies on this same
		/// read returning null for an absent key.
		/// </summary>
		public virtual async Task<object> GetGlobalVariable(Guid tenantId, int partitionId, string key) {
			var db = await _dbLocator.LocateDatabase(tenantId);
			return await _databaseOperations.ACE_GetGlobalVariable<string>(db.Database.GetDbConnection(), partitionId,
				key);
		}

		/// <summary>
		/// Setting null deletes an existing key, and setting null on a missing key does nothing. A
		/// stored empty string counts as present, so writing again updates it.
		/// </summary>
		public virtual async Task SetGlobalVariable(Guid tenantId, int partitionId, string key, object obj) {
			var db = await _dbLocator.LocateDatabase(tenantId);
			var connection = db.Database.GetDbConnection();
			var keyInDb = await _databaseOperations.ACE_GetGlobalVariable<string>(connection, partitionId, key);
			if (keyInDb != null) {
				if (obj == null) await _databaseOperations.ACE_DeleteGlobalVariable(connection, partitionId, key);
				else await _databaseOperations.ACE_UpdateGlobalVariable(connection, partitionId, key, obj.ToString());
			}
			else if (obj != null) {
				await _databaseOperations.ACE_AddGlobalVariable(connection, partitionId, key, obj.ToString());
			}
		}
	}
}
