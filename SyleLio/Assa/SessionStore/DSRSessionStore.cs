/*
 * Holds DSR sessions in a thread-safe dictionary with string keys and lets callers add or remove
 * server connections per tenant. Adding and removing both use the bare tenant id as the key, so
 * each tenant has one session carrying all of its servers, while TryGetSession looks up a
 * tenant::username key instead. Tenant lookups match any key beginning with the tenant id, and
 * partition lookups further filter those sessions by the partitions each one reports. A session
 * leaves the dictionary once its last connection is removed.
 */
using Microsoft.Extensions.Logging;
using ProtectorNet.Assa.Session.Abstract;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.MultiTenant.Database;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace ProtectorNet.Assa.SessionStore
{
	/*---------------------------------------------------------------------------------------------------*/
	public class DSRSessionStore : IDSRSessionStore
	{
		/// <summary>
		/// ConcurrentDictionary lets adds, lookups and removes from several threads proceed without
		/// an external lock.
		/// </summary>
		private readonly ConcurrentDictionary<string, IDSRSession> _sessions;
		private readonly ILogger<DSRSessionStore> _logger;
		private readonly ITenantDatabaseLocator _dbLocator;
		/*---------------------------------------------------------------------------------------------------*/
		public DSRSessionStore(ILogger<DSRSessionStore> logger, ITenantDatabaseLocator dbLocater)
		{
			_sessions = new ConcurrentDictionary<string, IDSRSession>();
			_logger = logger;
			_dbLocator = dbLocater;
		}
		/*---------------------------------------------------------------------------------------------------*/
		public async Task<IEnumerable<IDSRSession>> GetSessionsByPartition(Guid tenantId, int partitionId)
		{
			var sessions = this.GetSessionsByTenant(tenantId);

			var results = new List<IDSRSession>();
			foreach (var session in sessions)
			{
				// Partitions are awaited one session at a time, and a session is kept when any of
				// its partitions equals partitionId.
				var partitions = await session.GetPartitions();
				if (partitions.Contains(partitionId))
					results.Add(session);
			}

			return results;
		}
		/*---------------------------------------------------------------------------------------------------*/
		public IEnumerable<IDSRSession> GetSessionsByTenant(Guid tenantId)
		{
			// Case-insensitive prefix match on the key, so both the bare tenant key and
			// tenant::username keys are returned; the sequence is lazy and reads the live
			// dictionary each time it is enumerated.
			return _sessions.Where(e => e.Key.StartsWith(tenantId.ToString(), StringComparison.OrdinalIgnoreCase)).Select(e => e.Value);
		}
		/*---------------------------------------------------------------------------------------------------*/
		public bool TryGetSession(Guid tenantId, string username, out IDSRSession session)
		{
			return _sessions.TryGetValue($"{tenantId}::{username}", out session);
		}
		/*---------------------------------------------------------------------------------------------------*/
		public async Task<bool> TryAddConnection(Guid tenantId, string serverAddress, int port, int paritionId, int siteId, bool IsHttp = false)
		{
			// An empty address or a port of 0 throws ArgumentNullException instead of returning
			// false.
			if (string.IsNullOrEmpty(serverAddress))
				throw new ArgumentNullException("serverAddress", "Server Address must not be null");
			if (port == 0)
				throw new ArgumentNullException("port", "port must not be null");

			var key = $"{tenantId}";

			IDSRSession dsrSession;
			_sessions.TryGetValue(key, out dsrSession);

			// When the tenant has no session yet, one is created; if another thread inserts the
			// key first, TryAdd fails and this call returns false.
			if (dsrSession == null)
			{
				dsrSession = new DSRSession(tenantId);
				bool added = _sessions.TryAdd(key, dsrSession);
				if (!added)
				{
					_logger.LogWarning("Failed to add new DSR session {0} to store", key);
					return false;
				}
			}
			else
			{
				_sessions.TryGetValue(key, out IDSRSession dSRSession);
				dsrSession = dSRSession;
			}

			// The session itself decides whether to accept the new connection, and its refusal is
			// logged and returned as false.
			var connectionAdded = dsrSession.TryAddConnection(new DSRConnection(dsrSession, serverAddress, port, paritionId, siteId, IsHttp));
			if (!connectionAdded)
			{
				_logger.LogWarning("Failed to add new DSR connection {0} to session {1}", serverAddress, key);
				return false;
			}

			_logger.LogDebug("Added new DSR connection {0} to {1}. Currently {2} Administrators with {3} connections.", key, serverAddress, _sessions.Count, _sessions.Select(e => e.Value.Connections).Count());
			return true;
		}
		/*---------------------------------------------------------------------------------------------------*/
		public bool TryRemoveConnection(IAdminSession session, string dsrAddress)
		{
			// A null session or an empty address throws instead of returning false.
			if (session == null)
				throw new ArgumentNullException("session", "session must not be null");
			if (string.IsNullOrEmpty(dsrAddress))
				throw new ArgumentNullException("dsrAddress", "DSR Address must not be null");

			var key = $"{session.TenantId}";

			IDSRSession dsrSession;
			// Returns false without logging when the tenant has no session.
			if (!_sessions.TryGetValue(key, out dsrSession))
				return false;

			// Also returns false when the address matches none of the session's connections.
			if (!dsrSession.TryRemoveConnectionByServerAddress(dsrAddress))
				return false;

			// Removing the last connection drops the whole session, so the next TryAddConnection
			// for the tenant starts a fresh one.
			if (dsrSession.Connections.Count() == 0)
				_sessions.TryRemove(key, out dsrSession);

			_logger.LogDebug("Removed DSR connection {0} from {1}. Currently {2} Administrators with {3} connections.", key, dsrAddress, _sessions.Count, _sessions.Select(e => e.Value.Connections).Count());
			return true;
		}
		/*---------------------------------------------------------------------------------------------------*/ /*---------------------------------------------------------------------------------------------------*/
	}
}
