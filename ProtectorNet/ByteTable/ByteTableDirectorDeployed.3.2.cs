/*
 * Builds the byte tables for one hardware panel and reports progress and errors to the realtime
 * notification reporter. CreateTables raises or lowers the current thread's priority from the
 * panel's UpdatePriority, then branches on the panel's runtime type to fetch panel data through
 * GetPRSPanelData or GetPanelData. Any validation results in the returned TableInfo make it return
 * false. An exception is logged, reported with its message and followed by
 * updateContext.SetComplete, and the thread priority is set back to Normal in every outcome.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.FeatureManagement.AspNetCore;
using ProtectorNet.Cameras.Abstract;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Db;
using ProtectorNet.Lang;
using ProtectorNet.Lockset.Schlage.Common;
using ProtectorNet.StatusManager.Abstract;
using System;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using static ProtectorNet.Lang.ByteTables;

namespace ProtectorNet.ByteTable
{
    public partial class ByteTableDirectorDeployed : IByteTableDirector
    {
        /// <summary>
        /// Returns true only when a door, elevator or IO panel yields table data with no validation
        /// results; other panel types, validation failures and exceptions all return false.
        /// </summary>
        public async Task<bool> CreateTables(int tenantId, IUpdateContextManager updateContext, HardwarePanel panel, string panelModel, byte versionNumber)
        {
            // The thread is captured before the first await, so the finally block resets priority
            // on this thread object.
            var priorityThread = Thread.CurrentThread;
            try
            {
				// Example: UpdatePriority 3 gives AboveNormal, -1 gives BelowNormal, and 0 leaves
				// the current priority unchanged.
				if (panel.UpdatePriority > 0)
					System.Threading.Thread.CurrentThread.Priority = System.Threading.ThreadPriority.AboveNormal;
				else if(panel.UpdatePriority < 0)
					System.Threading.Thread.CurrentThread.Priority = System.Threading.ThreadPriority.BelowNormal;

                // Sends the start status before any table data is read.
                await _realtimeNotificationReporter.TableUpdateStatus(tenantId, panel.CustomerId, panel.PartitionId, panel.PanelMacAddress, TableUpdateProcess_Start);

                // ElevatorPanel is tested before IOPanel, so an elevator panel that is also an
                // IOPanel takes the elevator branch and not the generic one.
                if (panel is DoorPanel)
                {
                    // The PRS helper's result on the panel selects which of the two data builders
                    // runs; both receive the same arguments.
                    var panelData = PanelModelHelpers.PRS<HardwarePanel>(PanelModelHelpers.Is<HardwarePanel>(panel)) ? await GetPRSPanelData(tenantId, updateContext, (DoorPanel)panel, panelModel, versionNumber)
                                               : await GetPanelData(tenantId, updateContext, (DoorPanel)panel, panelModel, versionNumber);

                    // A single validation result in any table entry is enough to fail the whole
                    // panel.
                    if (panelData.TableInfo.Any(fromDB => fromDB.Value.ValidationResults.Count > 0))
                    {
                        // The first member name of each result is treated as the door number and
                        // appended to its message, so each result needs at least one member name.
                        var validationResults = panelData.TableInfo.SelectMany(fromDB => fromDB.Value.ValidationResults)
                                                               .Select(r => new ValidationResult(ByteTables.TableAppendDoorNumber(r.ErrorMessage, r.MemberNames.ElementAt(0)))).ToList();

                        // Only the first flattened message is sent, flagged with true.
                        await _realtimeNotificationReporter.TableUpdateStatus(tenantId, panel.CustomerId, panel.PartitionId, panel.PanelMacAddress, validationResults.First().ErrorMessage, true);
                        return false;
                    }
                    else
                        return true;
                }

                else if (panel is ElevatorPanel)
                {
                    // Uses the same builder choice as the door branch, with the panel cast to
                    // ElevatorPanel.
                    var panelData = PanelModelHelpers.PRS<HardwarePanel>(PanelModelHelpers.Is<HardwarePanel>(panel)) ? await GetPRSPanelData(tenantId, updateContext, (ElevatorPanel)panel, panelModel, versionNumber)
                                               : await GetPanelData(tenantId, updateContext, (ElevatorPanel)panel, panelModel, versionNumber);

                    if (panelData.TableInfo.Any(fromDB => fromDB.Value.ValidationResults.Count > 0))
                    {
                        // Elevator messages take two member names, read here as floor-related
                        // values together with the panel's customer, partition, access point and
                        // location number, so each result needs at least two member names.
                        var validationResults = panelData.TableInfo.SelectMany(fromDB => fromDB.Value.ValidationResults).Select(r => new ValidationResult(ByteTables.TableAppendElevatorFloorNumber(r.ErrorMessage,
                                                                                                     ((IOPanel)panel).CustomerId,
                                                                                                     panel.PartitionId,
                                                                                                     ((IOPanel)panel).AccessPointId,
                                                                                                     ((IOPanel)panel).LocationNumber,
                                                                                                     r.MemberNames.ElementAt(0),
                                                                                                     r.MemberNames.ElementAt(1)))).ToList();

                        return false;
                    }
                    else
                        return true;
                }

                else if (panel is IOPanel)
                {
                    // Reached for IO panels that are neither door nor elevator panels.
                    var panelData = PanelModelHelpers.PRS<HardwarePanel>(PanelModelHelpers.Is<HardwarePanel>(panel)) ? await GetPRSPanelData(tenantId, updateContext, (IOPanel)panel, panelModel, versionNumber)
                                               : await GetPanelData(tenantId, updateContext, (IOPanel)panel, panelModel, versionNumber);

                    if (panelData.TableInfo.Any(fromDB => fromDB.Value.ValidationResults.Count > 0))
                    {
                        var validationResults = panelData.TableInfo.SelectMany(fromDB => fromDB.Value.ValidationResults)
                                                               .Select(r => new ValidationResult(ByteTables.TableAppendIONumber(r.ErrorMessage, r.MemberNames.ElementAt(0)))).ToList();

                        // Reports only the first message, as in the door branch.
                        await _realtimeNotificationReporter.TableUpdateStatus(tenantId, panel.CustomerId, panel.PartitionId, panel.PanelMacAddress, validationResults.First().ErrorMessage, true);
                        return false;
                    }
                    else
                        return true;
                }
                else
                    return false;
            }

            catch (Exception e)
            {
                // The exception is caught and not rethrown, so the caller sees false.
                _log.LogError(e, "Table Error");
                await _realtimeNotificationReporter.TableUpdateStatus(tenantId, panel.CustomerId, panel.PartitionId, panel.PanelMacAddress, string.Format(TableUpdateProcess_TableCreationError, e.Message));
				// The update context is marked complete only on the exception path here.
				await updateContext.SetComplete();
			}
            finally
            {
                // Resets to Normal rather than to the priority the thread had before this call.
                priorityThread.Priority = ThreadPriority.Normal;
            }

            // Reached only after an exception.
            return false;
        }
    }
}
