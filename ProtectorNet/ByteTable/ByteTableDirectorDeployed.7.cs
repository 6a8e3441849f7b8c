/*
 * Builds, checks and writes the byte tables for one IO panel, reporting progress to the realtime
 * reporter as it goes. It opens a DI scope and finds the tenant's database. It then reads eight
 * result sets for the panel from one multi-result query and loads the panel entity with its input
 * and relay configuration. These are merged into a combined device config table. Each table is
 * then formatted and written in the order given by GetIOPanelTablesToUpdateInOrder, and each
 * result is recorded in the returned version info under its table number. The loop stops at the
 * first invalid table and clears the panel's stored tables; any exception is logged and rethrown.
 */
using Dapper;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using ProtectorNet.Db;
using ProtectorNet.Lang;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.Controllers.Gen1.Abstract;
using System;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Threading.Tasks;
using ProtectorNet.Controllers.Gen1;

namespace ProtectorNet.ByteTable
{
	/// <summary>
	/// Byte table director, implementation of byte table director.
	/// </summary>
	public partial class ByteTableDirectorDeployed : IByteTableDirector
	{
		/// <summary>
		/// Called when [update io panel table asynchronous].
		/// </summary>
		/// <param name="tenantId">tenant Id.</param>
		/// <param name="panel">The panel.</param>
		/// <param name="versionNumber">The version number.</param>
		/// <param name="updateContext">The update context.</param>
		/// <returns>Panel table version info.</returns>
		public async Task<PanelTableVersionInfo> OnUpdateIOPanelTableAsync(int tenantId, HardwarePanel panel, int versionNumber, IPanelTableUpdateContext updateContext)
		{
			// The start status is sent before the try block, so a failure in this call is not
			// logged by the catch below.
			await _realtimeNotificationReporter.TableUpdateStatus(tenantId, panel.CustomerId, panel.PartitionId, panel.PanelMacAddress, Lang.ByteTables.TableUpdateProcess_Start).ConfigureAwait(false);

			try
			{
				using (var scope = _serviceScopeFactory.CreateScope())
				{
					/// Fetching Database context of tenant.
					/// 
					ITenantDatabaseLocator databaseLocator = scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();
					// The database context comes from a locator resolved in this scope and is used
					// only inside the scope block.
					MainDatabaseContext dbContext = await databaseLocator.LocateDatabase(tenantId).ConfigureAwait(false);

					/// Announcing start of data gathering.
					/// 
					await _realtimeNotificationReporter.TableUpdateStatus(tenantId, panel.CustomerId, panel.PartitionId, panel.PanelMacAddress, Lang.ByteTables.TableUpdateProcess_GatheringDataStarted).ConfigureAwait(false);

					// Dapper's GridReader returns result sets strictly in sequence, so the order
					// of the ReadAsync calls below must match the order of the result sets the
					// query returns. Swapping two lines would map rows onto the wrong table type.
					using (SqlMapper.GridReader ioPanelReader = await _dbOperations.QueryODMIOPanelTables(dbContext.Database.GetDbConnection(), panel.Id).ConfigureAwait(false))
					{
						// Each collection is tagged with the panel Id cast to uint, the same value
						// used as PanelId in the version info.
						var inputHolidayTimeZoneTable = new IO64InputHolidayTimeZoneTableCollection((uint)panel.Id, await ioPanelReader.ReadAsync<IO64InputHolidayTimeZoneTable>().ConfigureAwait(false));
						var outputHolidayTimeZoneTable = new IO64OutputHolidayTimeZoneTableCollection((uint)panel.Id, await ioPanelReader.ReadAsync<IO64OutputHolidayTimeZoneTable>().ConfigureAwait(false));

						// The input and output config tables are not written on their own by the
						// loop below; they reach the panel only through the combined config table.
						var inputConfigTable = new IO64InputConfigTableCollection((uint)panel.Id, await ioPanelReader.ReadAsync<IO64InputConfigTable>().ConfigureAwait(false));
						var outputConfigTable = new IO64OutputConfigTableCollection((uint)panel.Id, await ioPanelReader.ReadAsync<IO64OutputConfigTable>().ConfigureAwait(false));
						var inputTimeZoneTable = new IO64InputTimeZoneTableCollection((uint)panel.Id, await ioPanelReader.ReadAsync<IO64InputTimeZoneTable>().ConfigureAwait(false));
						var outputTimeZoneTable = new IO64OutputTimeZoneTableCollection((uint)panel.Id, await ioPanelReader.ReadAsync<IO64OutputTimeZoneTable>().ConfigureAwait(false));
						var deviceHolidayGroupTable = new IO64DeviceHolidayGroupTableCollection((uint)panel.Id, await ioPanelReader.ReadAsync<IO64DeviceHolidayGroupTable>().ConfigureAwait(false));
						var panelConfigTable = new IO64PanelConfigTableCollection((uint)panel.Id, await ioPanelReader.ReadAsync<IO64PanelConfigTable>().ConfigureAwait(false));

						// Only a panel that is an IOPanel matches, so for any other panel type
						// ioPanel is null when passed to FromIOPanel. The input and relay items
						// are included because the combined table is built from them.
						var ioPanel = await dbContext.Panels
									 .Include(nameof(IOPanel.InputConfigurationItems))
									 .Include(nameof(IOPanel.RelayConfigurationItems))
									 .Where(a => a.Id == panel.Id)
									 .Where(t => t is IOPanel)
									 .Select(a => (IOPanel)a)
									 .FirstOrDefaultAsync().ConfigureAwait(false);

						// The combined table joins the entity's configuration with the config,
						// time zone and holiday group tables that were read above.
						var combinedConfigTable = IO64CombinedConfigTable.FromIOPanel(ioPanel, inputConfigTable, outputConfigTable, inputTimeZoneTable, outputTimeZoneTable, deviceHolidayGroupTable);

						// Customer is null when no customer matches, and it is passed that way to
						// every FormatAndWriteTable call.
						var customer = await dbContext.Customers.Where(a => a.Id == panel.CustomerId).FirstOrDefaultAsync().ConfigureAwait(false);

						PanelTableVersionInfo tablesInfo = new PanelTableVersionInfo
						{
							PanelId = (uint)panel.Id,
							VersionNumber = versionNumber
						};

						// The update context is marked as processing before any table is formatted
						// or written.
						await updateContext.SetProcessing().ConfigureAwait(false);

						// The order list decides both the write sequence and which tables are
						// skipped after a failure, since the loop breaks at the first invalid
						// table.
						foreach (var tableType in GetIOPanelTablesToUpdateInOrder())
						{
							PanelSpecificTableInfo result;

							if (tableType == IOPanelTables.DeviceConfigTable)
							{
								// The single combined table is wrapped in a one-item collection
								// because the formatter takes a collection.
								var collection = new IO64CombinedConfigTableCollection { combinedConfigTable };
								tablesInfo.TableInfo.Add((int)tableType, result = await FormatAndWriteTable<IO64DeviceConfigTableFormatter, IO64CombinedConfigTableCollection, IO64CombinedConfigTable>(tenantId, customer, panel, versionNumber, collection, (int)tableType).ConfigureAwait(false));
							}
							else if (tableType == IOPanelTables.DeviceHolidayGroupTable)
							{
								tablesInfo.TableInfo.Add((int)tableType, result = await FormatAndWriteTable<IO64DeviceHolidayGroupTableFormatter, IO64DeviceHolidayGroupTableCollection, IO64DeviceHolidayGroupTable>(tenantId, customer, panel, versionNumber, deviceHolidayGroupTable, (int)tableType).ConfigureAwait(false));
							}
							else if (tableType == IOPanelTables.InputHolidayTimeZoneTable)
							{
								tablesInfo.TableInfo.Add((int)tableType, result = await FormatAndWriteTable<IO64InputHolidayTimeZoneTableFormatter, IO64InputHolidayTimeZoneTableCollection, IO64InputHolidayTimeZoneTable>(tenantId, customer, panel, versionNumber, inputHolidayTimeZoneTable, (int)tableType).ConfigureAwait(false));
							}
							else if (tableType == IOPanelTables.OutputHolidayTimeZoneTable)
							{
								tablesInfo.TableInfo.Add((int)tableType, result = await FormatAndWriteTable<IO64OutputHolidayTimeZoneTableFormatter, IO64OutputHolidayTimeZoneTableCollection, IO64OutputHolidayTimeZoneTable>(tenantId, customer, panel, versionNumber, outputHolidayTimeZoneTable, (int)tableType).ConfigureAwait(false));
							}
							else if (tableType == IOPanelTables.InputTimeZoneTable)
							{
								tablesInfo.TableInfo.Add((int)tableType, result = await FormatAndWriteTable<IO64InputTimeZoneTableFormatter, IO64InputTimeZoneTableCollection, IO64InputTimeZoneTable>(tenantId, customer, panel, versionNumber, inputTimeZoneTable, (int)tableType).ConfigureAwait(false));
							}
							else if (tableType == IOPanelTables.OutputTimeZoneTable)
							{
								tablesInfo.TableInfo.Add((int)tableType, result = await FormatAndWriteTable<IO64OutputTimeZoneTableFormatter, IO64OutputTimeZoneTableCollection, IO64OutputTimeZoneTable>(tenantId, customer, panel, versionNumber, outputTimeZoneTable, (int)tableType).ConfigureAwait(false));
							}
							else if (tableType == IOPanelTables.PanelConfigTable)
							{
								tablesInfo.TableInfo.Add((int)tableType, result = await FormatAndWriteTable<IO64PanelConfigTableFormatter, IO64PanelConfigTableCollection, IO64PanelConfigTable>(tenantId, customer, panel, versionNumber, panelConfigTable, (int)tableType).ConfigureAwait(false));
							}
							else
							{
								// Table types without a branch here are skipped, so they get no
								// TableInfo entry and no validity check.
								continue;
							}

							/// Abort here, because we detected a table that isnt valid, we need to abandon this.
							/// 
							if (result != null && !result.IsValid)
							{
								// The message is built from the table type and the error text of
								// the first validation result that is not Success.
								string ErrorMessage = string.Format(Lang.ByteTables.TableUpdateProcess_TableValidateFailed, tableType, result.ValidationResults.Where(a => a != ValidationResult.Success).First().ErrorMessage);

								await _realtimeNotificationReporter.TableUpdateStatus(tenantId, panel.CustomerId, panel.PartitionId, panel.PanelMacAddress, ErrorMessage, true, false).ConfigureAwait(false);
								// Stored tables for this panel are cleared after an invalid table.
								// The loop then breaks, and the version info is still returned,
								// holding entries up to and including the failed table.
								await ClearStoredTables(tenantId, new uint[] { (uint)panel.Id }).ConfigureAwait(false);
								break;
							}
						}

						// The same version info is returned whether every table was written or the
						// loop stopped early.
						return tablesInfo;
					}
				}
			}
			catch (Exception ex)
			{
				// The exception is logged and then rethrown with a bare throw, which keeps its
				// original stack trace for the caller. No failure status is sent to the realtime
				// reporter from this path.
				this._log.LogError(ex, "Table Error");
				throw;
			}
		}


	}
}
