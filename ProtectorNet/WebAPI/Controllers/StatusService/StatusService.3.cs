/*
 * Serves three read-only GET endpoints that combine device rows from the main database with live
 * status held in memory. Each endpoint narrows rows by optional site, partition and panel ids.
 * Unless the caller's role is SysAdmin, it also applies the user's partition filter before
 * loading. Each loaded row is looked up in _statusTracker under its site and a category-specific
 * index, and _panelStateManager reports whether the row's panel is logged in. The per-row records
 * are built concurrently and then counted into online/offline totals and health counts with
 * percentages of all rows.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging.Abstractions;
using ProtectorNet.Controllers.Gen1;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Controllers.Gen1.Status;
using ProtectorNet.Db;
using ProtectorNet.Health.Abstract;

using ProtectorNet.StatusManager.Abstract;
using ProtectorNet.WebServices;
using System;
using System.Linq;
using System.Security.Claims;
using System.Collections.Generic;
using System.Runtime;
using System.Threading.Tasks;
using static ProtectorNet.Controllers.Gen1.Abstract.PanelModelHelpers;

namespace ProtectorNet.WebAPI.Controllers.StatusService
{
    [Authorize(AuthenticationSchemes = "Cookies,apikey,odysseykey")]
    public partial class StatusService : SydeRo
    {
        /// <summary>
        /// Returns every matching elevator with its floors. Each elevator and floor carries live
        /// state, health, an online flag and a StatusId built from the panel identifier, a category
        /// and an index. Omitted query parameters do not narrow the result, and supplied ones are
        /// combined with AND.
        /// </summary>
        [HttpGet]
        [Route("/hcweb-api/status/states/elevators")]
        public async Task<ElevatorStatusPanelStatesResponse> GetElevatorStatesAsync(
            [FromQuery] int? siteId = null,
            [FromQuery] int? partitionId = null,
            [FromQuery] int? panelId = null
        )
        {
            // The session supplies the role, user id and tenant id that the partition filter and
            // the status lookups below depend on, so it is read before any query is built.
            var session = GetSessionOrThrow();
            // The request filters and the partition filter are composed onto one query against
            // this context, and nothing is sent to the database until ToListAsync.
            var db = GetMainDb();
            // A null parameter makes its clause true, so siteId=4 alone returns every elevator
            // whose ParentId is 4. Note that panelId is compared with the elevator's own Id, and
            // siteId with ParentId.
            var query = db.ElevatorStatusDevices
                .Where(f => (!siteId.HasValue || f.ParentId == siteId) &&
                            (!partitionId.HasValue || f.PartitionId == partitionId) &&
                            (!panelId.HasValue || f.Id == panelId)).AsQueryable<ElevatorStatusDevice>();

            // Only the exact, case-sensitive role string SysAdmin skips partition filtering. Any
            // other role, including a differently cased one, is limited to its authorized
            // partitions.
            if (session.UserRole != "SysAdmin")
            {
                // The authorized partitions are fetched only on this branch, so SysAdmin requests
                // never pay for that lookup.
                var authorizedPartitions = await GetAuthorizedPartitionsAsync(session);
                // PartitionFilter is composed onto the already filtered query, so the user sees
                // the intersection of the requested filters and their partitions.
                query = query.PartitionFilter<ElevatorStatusDevice, MainDatabaseContext>(session.UserId, authorizedPartitions);
            }

            // Rows are materialized here, and everything after this runs in memory on the list,
            // including the reads of the Floors collection below.
            var elevators = await query.ToListAsync();

            // Each elevator becomes its own task because IsLoggedIn is awaited per row. The
            // lambdas start only when Task.WhenAll enumerates this lazy Select.
            var statusTasks = elevators.Select(async e =>
            {
                // Live status is keyed by tenant, then by the site (the elevator's ParentId), then
                // by the elevator Id. A null result is tolerated: State then stays null and Health
                // falls back to Unhealthy.
                var status = _statusTracker.GetChild(session.TenantId, StatusEntityCategory.Site, e.ParentId,
                    StatusEntityCategory.Elevator, e.Id);
                // State keeps only the entries whose Feature is unset or which the status entity
                // reports through HasFeature, and maps each key to its current Value. StatusId
                // joins the panel identifier and the elevator Id, so identifier P1 and Id 12 give
                // P1::Elevator::12.
                var elevatorRecord = new ElevatorStatusRecord
                {
                    Id = e.Id,
                    Name = e.Name,
                    Description = e.Description,
                    Category = e.Category,
                    Type = e.Type,
                    ParentId = e.ParentId,
                    PanelMacAddress = e.Identifier,
                    Cameras = e.Cameras,
                    Online = await _panelStateManager.IsLoggedIn(e.Identifier),
                    State = status?.States.Where(e => !e.Value.Feature.HasValue || status.HasFeature((long)e.Value.Feature.Value)).ToDictionary(e => e.Key, e => e.Value.Value),
                    Health = status?.GetHealthSummary() ?? HealthStatus.Critical,
                    StatusId = $"{e.Identifier}::Elevator::{e.Id}",
                    Floors = new List<FloorStatusRecord>(),
                    PartitionId = e.PartitionId
                };

                // Floors are emitted in the order of the elevator's Floors collection. A floor
                // without live status still appears, with null State and Unhealthy Health.
                foreach (var f in e.Floors)
                {
                    // Converts the floor's 1-based expander and relay numbers into one zero-based
                    // relay index, at eight relays per expander. Expander 2, relay 3 gives (1*8)+2
                    // = 10, and expander 1, relay 1 gives 0.
                    var expanderId = (((f.ExpanderIndex - 1) * 8) + (f.RelayIndex - 1));

                    // Floor status is obtained beneath the elevator's status entity through
                    // GetOrAddChild, using the relay index and the floor Type. If the elevator has
                    // no status, or the child is not a FloorStatusEntity, subObject is null.
                    var subObject = status?.GetOrAddChild(_statusTracker,
                        StatusEntityCategory.Floor,
                        expanderId,
                        f.Type) as FloorStatusEntity;

                    // IndexOnPanel repeats the expanderId formula and StatusId embeds the same
                    // value, so all three stay in step with the tracker key. Online and
                    // PanelMacAddress are copied from the elevator, since the floor is reported
                    // through the same panel identifier.
                    elevatorRecord.Floors.Add(new FloorStatusRecord
                    {
                        Id = f.Id,
                        Name = f.Name,
                        Category = f.Category,
                        Type = f.Type,
                        ParentId = f.ParentId,
                        FloorNumber = f.FloorNumber,
                        IndexOnPanel = (((f.ExpanderIndex - 1) * 8) + (f.RelayIndex - 1)),
                        PanelMacAddress = e.Identifier,
                        Online = elevatorRecord.Online,
                        State = subObject?.States.Where(e => !e.Value.Feature.HasValue || subObject.HasFeature((long)e.Value.Feature.Value)).ToDictionary(e => e.Key, e => e.Value.Value),
                        Health = subObject?.GetHealthSummary() ?? HealthStatus.Critical,
                        StatusId = $"{e.Identifier}::Floor::{expanderId}",
                        PartitionId = e.PartitionId
                    });
                }

                return elevatorRecord;
            });

            // Task.WhenAll returns its results in input order, so elevatorRecords[i] describes
            // elevators[i].
            var elevatorRecords = (await Task.WhenAll(statusTasks)).ToList();
            // Health values are captured once as ints, so the summary counts below compare enum
            // values without walking the records again.
            IEnumerable<int> elevatorHealth = elevatorRecords.Select(x => (int)x.Health).ToList();
            // Holds the identifiers of rows whose panel reports logged in. A panel serving several
            // elevators appears once for each of them.
            IEnumerable<string> panelsOnline = elevators.Where(p => _panelStateManager.IsLoggedIn(p.Identifier).Result).Select(p => p.Identifier).ToList();

            // Online and Offline count elevator rows, not distinct panels. They add up to
            // elevators.Count when IsLoggedIn answers the same on both passes. Each health
            // Percentage is its count times 100 divided by the total as a double, so 1 healthy
            // elevator out of 3 gives 33.33…
            return new ElevatorStatusPanelStatesResponse
            {
                Elevators = elevatorRecords,
                Summary = new ElevatorStatusSummary
                {
                    Online = elevators.Count(p => _panelStateManager.IsLoggedIn(p.Identifier).Result),
                    Offline = elevators.Count(p => !_panelStateManager.IsLoggedIn(p.Identifier).Result),
                    Health = new ElevatorHealthSummary
                    {
                        Healthy = new ElevatorHealthDetail
                        {
                            Count = elevatorHealth.Count(x => x == (int)HealthStatus.Healthy),
                            Percentage = (double)(elevatorHealth.Count(x => x == (int)HealthStatus.Healthy) * 100) / elevatorHealth.Count()
                        },
                        Degraded = new ElevatorHealthDetail
                        {
                            Count = elevatorHealth.Count(x => x == (int)HealthStatus.Warning),
                            Percentage = (double)(elevatorHealth.Count(x => x == (int)HealthStatus.Warning) * 100) / elevatorHealth.Count()
                        },
                        Unhealthy = new ElevatorHealthDetail
                        {
                            Count = elevatorHealth.Count(x => x == (int)HealthStatus.Critical),
                            Percentage = (double)(elevatorHealth.Count(x => x == (int)HealthStatus.Critical) * 100) / elevatorHealth.Count()
                        }
                    },
                    Online_Health = new ElevatorOnlineHealthSummary
                    {
                        Online_Healthy = new ElevatorHealthDetail
                        {
                            Count = elevators.Where((p, i) => panelsOnline.Contains(p.Identifier) && elevatorHealth.ElementAt(i) == (int)HealthStatus.Healthy).Count(),
                            Percentage = (elevators.Any(p => panelsOnline.Contains(p.Identifier))) ? (double)(elevators.Where((p, i) => panelsOnline.Contains(p.Identifier) && elevatorHealth.ElementAt(i) == (int)HealthStatus.Healthy).Count() * 100) / elevatorHealth.Count() : 0.0

                        },
                        Online_Degraded = new ElevatorHealthDetail
                        {
                            Count = elevators.Where((p, i) => panelsOnline.Contains(p.Identifier) && elevatorHealth.ElementAt(i) == (int)HealthStatus.Warning).Count(),
                            Percentage = (elevators.Any(p => panelsOnline.Contains(p.Identifier))) ? (double)(elevators.Where((p, i) => panelsOnline.Contains(p.Identifier) && elevatorHealth.ElementAt(i) == (int)HealthStatus.Warning).Count() * 100) / elevatorHealth.Count() : 0.0
                        },
                        Online_Unhealthy = new ElevatorHealthDetail
                        {
                            Count = elevators.Where((p, i) => panelsOnline.Contains(p.Identifier) && elevatorHealth.ElementAt(i) == (int)HealthStatus.Critical).Count(),
                            Percentage = (elevators.Any(p => panelsOnline.Contains(p.Identifier))) ? (double)(elevators.Where((p, i) => panelsOnline.Contains(p.Identifier) && elevatorHealth.ElementAt(i) == (int)HealthStatus.Critical).Count() * 100) / elevatorHealth.Count() : 0.0
                        }
                    },
                    Offline_Health = new ElevatorOfflineHealthSummary
                    {
                        Offline_Healthy = new ElevatorHealthDetail
                        {
                            Count = elevators.Where((p, i) => !panelsOnline.Contains(p.Identifier) && elevatorHealth.ElementAt(i) == (int)HealthStatus.Healthy).Count(),
                            Percentage = (elevators.Any(p => !panelsOnline.Contains(p.Identifier))) ? (double)(elevators.Where((p, i) => !panelsOnline.Contains(p.Identifier) && elevatorHealth.ElementAt(i) == (int)HealthStatus.Healthy).Count() * 100) / elevatorHealth.Count() : 0.0
                        },
                        Offline_Degraded = new ElevatorHealthDetail
                        {
                            Count = elevators.Where((p, i) => !panelsOnline.Contains(p.Identifier) && elevatorHealth.ElementAt(i) == (int)HealthStatus.Warning).Count(),
                            Percentage = (elevators.Any(p => !panelsOnline.Contains(p.Identifier))) ? (double)(elevators.Where((p, i) => !panelsOnline.Contains(p.Identifier) && elevatorHealth.ElementAt(i) == (int)HealthStatus.Warning).Count() * 100) / elevatorHealth.Count() : 0.0
                        },
                        Offline_Unhealthy = new ElevatorHealthDetail
                        {
                            Count = elevators.Where((p, i) => !panelsOnline.Contains(p.Identifier) && elevatorHealth.ElementAt(i) == (int)HealthStatus.Critical).Count(),
                            Percentage = (elevators.Any(p => !panelsOnline.Contains(p.Identifier))) ? (double)(elevators.Where((p, i) => !panelsOnline.Contains(p.Identifier) && elevatorHealth.ElementAt(i) == (int)HealthStatus.Critical).Count() * 100) / elevatorHealth.Count() : 0.0
                        }
                    }
                }
            };
        }
        /// <summary>
        /// Returns input points for matching devices, limited to rows whose Type is in IO_TYPES,
        /// PRS_DOOR_TYPES or PRS_TYPES, each with live state, health and an online flag. The
        /// response type is shared with the outputs endpoint.
        /// </summary>
        [HttpGet]
        [Route("/hcweb-api/status/states/inputs")]
        public async Task<IOStatusPanelStatesResponse> GetInputStatesAsync(
            [FromQuery] int? siteId = null,
            [FromQuery] int? partitionId = null,
            [FromQuery] int? panelId = null
        )
        {
            // Read first, as for elevators. TenantId selects whose status tree the lookups below
            // read.
            var session = GetSessionOrThrow();
            var db = GetMainDb();
            // Unlike elevators, rows are also restricted to the three type lists. The site,
            // partition and panel filters behave the same, with panelId compared against the row's
            // Id.
            var query = db.IOStatusDevices
                .Where(d => (!siteId.HasValue || d.ParentId == siteId) &&
                            (!partitionId.HasValue || d.PartitionId == partitionId) &&
                            (!panelId.HasValue || d.Id == panelId) &&
                            (IO_TYPES.Contains(d.Type) || PRS_DOOR_TYPES.Contains(d.Type) || PRS_TYPES.Contains(d.Type)))
                .AsQueryable<IOStatusDevice>();

            // As for elevators, only the literal SysAdmin role bypasses partition rights.
            if (session.UserRole != "SysAdmin")
            {
                var authorizedPartitions = await GetAuthorizedPartitionsAsync(session);
                // The partition restriction is applied before rows are loaded, so unauthorized
                // inputs never reach the status lookups.
                query = query.PartitionFilter<IOStatusDevice, MainDatabaseContext>(session.UserId, authorizedPartitions);
            }

            // The loaded rows are reused for the records, the online list and the summary counts.
            var inputDevices = await query.ToListAsync();

            var statusTasks = inputDevices.Select(async row =>
            {
                // The tracker key starts from IndexOnPanel and is adjusted by type. A
                // PRS_DOOR_TYPES row adds 64, so IndexOnPanel 3 becomes 67. A type in none of the
                // three lists is decremented. PRS_TYPES and IO_TYPES rows keep the stored value.
                var index = row.IndexOnPanel;
                // The door check runs first, so a type found in both PRS_DOOR_TYPES and another
                // list still gets the 64 offset.
                if (PRS_DOOR_TYPES.Contains(row.Type))
                    index += 64;
                else if (!PRS_TYPES.Contains(row.Type) && !IO_TYPES.Contains(row.Type))
                    index--;

                // Inputs sit directly under the site, keyed by the adjusted index. The as-cast
                // gives null for a missing entry or a non-input entity, and the record then gets
                // null State and Unhealthy Health.
                var statusEntity = _statusTracker.GetChild(session.TenantId,
                    StatusEntityCategory.Site, row.ParentId,
                    StatusEntityCategory.Input, index) as InputStatusEntity;

                // Type is reported as the name of the model returned by MapPanelModel, not as the
                // raw stored type. StatusId embeds the adjusted index while IndexOnPanel keeps the
                // stored one, so for a door-type row at 3 they read 67 and 3.
                var res = new IOStatusRecord
                {
                    Id = row.Id,
                    Name = row.Name,
                    Category = row.Category,
                    Type = PanelStatusEntity.MapPanelModel(row.Type).ToString(),
                    Online = await _panelStateManager.IsLoggedIn(row.Identifier),
                    Health = statusEntity?.GetHealthSummary() ?? HealthStatus.Critical,
                    State = statusEntity?.States.Where(e => !e.Value.Feature.HasValue || statusEntity.HasFeature((long)e.Value.Feature.Value)).ToDictionary(e => e.Key, e => e.Value.Value),
                    StatusId = $"{row.Identifier}::Input::{index}",
                    DoorIndex = row.DoorIndex,
                    AssociatedDoor = row.AssociatedDoor,
                    IndexOnPanel = row.IndexOnPanel,
                    PartitionId = row.PartitionId,
                    ParentId = row.ParentId,
                    SoftwareInput = row.SoftwareInput
                };
                // Function is set only when the stored text parses as an IOInputUsage name or
                // number, and a null or unrecognized value leaves it unset. Enum.TryParse also
                // accepts any numeric string, including values with no named member, which then
                // print as digits.
                if (Enum.TryParse<IOInputUsage>(row.Function, out var usage))
                    res.Function = usage.ToString();
                return res;
            });

            // The records come back in the same order as inputDevices.
            var inputRecords = (await Task.WhenAll(statusTasks)).ToList();
            // Inputs keep health as enum names. The summary compares these against
            // HealthStatus.X.ToString(), so both sides rely on the same naming.
            IEnumerable<string> inputHealth = inputRecords.Select(x => x.Health.ToString()).ToList();
            // Holds one identifier per input row whose panel reports logged in, so a panel with
            // many inputs repeats.
            IEnumerable<string> panelsOnline = inputDevices.Where(p => _panelStateManager.IsLoggedIn(p.Identifier).Result).Select(p => p.Identifier).ToList();

            // The summary follows the elevator layout. Online and Offline count input rows by
            // panel login. Health gives each status's count and its share of all rows as a double,
            // so 2 degraded inputs out of 8 give 25.0.
            return new IOStatusPanelStatesResponse
            {
                States = inputRecords,
                Summary = new IOStatusSummary
                {
                    Online = inputDevices.Count(p => _panelStateManager.IsLoggedIn(p.Identifier).Result),
                    Offline = inputDevices.Count(p => !_panelStateManager.IsLoggedIn(p.Identifier).Result),
                    Health = new IOHealthSummary
                    {
                        Healthy = new IOHealthDetail
                        {
                            Count = inputHealth.Count(x => x == HealthStatus.Healthy.ToString()),
                            Percentage = (double)(inputHealth.Count(x => x == HealthStatus.Healthy.ToString()) * 100) / inputHealth.Count()
                        },
                        Degraded = new IOHealthDetail
                        {
                            Count = inputHealth.Count(x => x == HealthStatus.Warning.ToString()),
                            Percentage = (double)(inputHealth.Count(x => x == HealthStatus.Warning.ToString()) * 100) / inputHealth.Count()
                        },
                        Unhealthy = new IOHealthDetail
                        {
                            Count = inputHealth.Count(x => x == HealthStatus.Critical.ToString()),
                            Percentage = (double)(inputHealth.Count(x => x == HealthStatus.Critical.ToString()) * 100) / inputHealth.Count()
                        }
                    },
                    Online_Health = new IOOnlineHealthSummary
                    {
                        Online_Healthy = new IOHealthDetail
                        {
                            Count = inputDevices.Where((p, i) => panelsOnline.Contains(p.Identifier) && inputHealth.ElementAt(i) == HealthStatus.Healthy.ToString()).Count(),
                            Percentage = (inputDevices.Any(p => panelsOnline.Contains(p.Identifier))) ? (double)(inputDevices.Where((p, i) => panelsOnline.Contains(p.Identifier) && inputHealth.ElementAt(i) == HealthStatus.Healthy.ToString()).Count() * 100) / inputHealth.Count() : 0.0
                        },
                        Online_Degraded = new IOHealthDetail
                        {
                            Count = inputDevices.Where((p, i) => panelsOnline.Contains(p.Identifier) && inputHealth.ElementAt(i) == HealthStatus.Warning.ToString()).Count(),
                            Percentage = (inputDevices.Any(p => panelsOnline.Contains(p.Identifier))) ? (double)(inputDevices.Where((p, i) => panelsOnline.Contains(p.Identifier) && inputHealth.ElementAt(i) == HealthStatus.Warning.ToString()).Count() * 100) / inputHealth.Count() : 0.0
                        },
                        Online_Unhealthy = new IOHealthDetail
                        {
                            Count = inputDevices.Where((p, i) => panelsOnline.Contains(p.Identifier) && inputHealth.ElementAt(i) == HealthStatus.Critical.ToString()).Count(),
                            Percentage = (inputDevices.Any(p => panelsOnline.Contains(p.Identifier))) ? (double)(inputDevices.Where((p, i) => panelsOnline.Contains(p.Identifier) && inputHealth.ElementAt(i) == HealthStatus.Critical.ToString()).Count() * 100) / inputHealth.Count() : 0.0
                        }
                    },
                    Offline_Health = new IOOfflineHealthSummary
                    {
                        Offline_Healthy = new IOHealthDetail
                        {
                            Count = inputDevices.Where((p, i) => !panelsOnline.Contains(p.Identifier) && inputHealth.ElementAt(i) == HealthStatus.Healthy.ToString()).Count(),
                            Percentage = (inputDevices.Any(p => !panelsOnline.Contains(p.Identifier))) ? (double)(inputDevices.Where((p, i) => !panelsOnline.Contains(p.Identifier) && inputHealth.ElementAt(i) == HealthStatus.Healthy.ToString()).Count() * 100) / inputHealth.Count() : 0.0
                        },
                        Offline_Degraded = new IOHealthDetail
                        {
                            Count = inputDevices.Where((p, i) => !panelsOnline.Contains(p.Identifier) && inputHealth.ElementAt(i) == HealthStatus.Warning.ToString()).Count(),
                            Percentage = (inputDevices.Any(p => !panelsOnline.Contains(p.Identifier))) ? (double)(inputDevices.Where((p, i) => !panelsOnline.Contains(p.Identifier) && inputHealth.ElementAt(i) == HealthStatus.Warning.ToString()).Count() * 100) / inputHealth.Count() : 0.0
                        },
                        Offline_Unhealthy = new IOHealthDetail
                        {
                            Count = inputDevices.Where((p, i) => !panelsOnline.Contains(p.Identifier) && inputHealth.ElementAt(i) == HealthStatus.Critical.ToString()).Count(),
                            Percentage = (inputDevices.Any(p => !panelsOnline.Contains(p.Identifier))) ? (double)(inputDevices.Where((p, i) => !panelsOnline.Contains(p.Identifier) && inputHealth.ElementAt(i) == HealthStatus.Critical.ToString()).Count() * 100) / inputHealth.Count() : 0.0
                        }
                    }
                }
            };
        }

        /// <summary>
        /// Returns relay outputs, using the same filters, type restriction and partition rules as
        /// the inputs endpoint and the same response type.
        /// </summary>
        [HttpGet]
        [Route("/hcweb-api/status/states/outputs")]
        public async Task<IOStatusPanelStatesResponse> GetOutputStatesAsync(
            [FromQuery] int? siteId = null,
            [FromQuery] int? partitionId = null,
            [FromQuery] int? panelId = null
        )
        {
            var session = GetSessionOrThrow();
            var db = GetMainDb();
            // The device query is identical to the inputs endpoint. Inputs and outputs come from
            // the same IOStatusDevices rows and differ only in how status is looked up and how
            // Function is parsed.
            var query = db.IOStatusDevices
                .Where(d => (!siteId.HasValue || d.ParentId == siteId) &&
                            (!partitionId.HasValue || d.PartitionId == partitionId) &&
                            (!panelId.HasValue || d.Id == panelId) &&
                            (IO_TYPES.Contains(d.Type) || PRS_DOOR_TYPES.Contains(d.Type) || PRS_TYPES.Contains(d.Type)))
                .AsQueryable<IOStatusDevice>();

            // Only the exact SysAdmin role skips the partition restriction.
            if (session.UserRole != "SysAdmin")
            {
                var authorizedPartitions = await GetAuthorizedPartitionsAsync(session);
                query = query.PartitionFilter<IOStatusDevice, MainDatabaseContext>(session.UserId, authorizedPartitions);
            }

            // Rows are loaded once and shared by the records, the online list and the summary.
            var outputDevices = await query.ToListAsync();

            var statusTasks = outputDevices.Select(async row =>
            {
                // Output keys add 64 only for PRS_DOOR_TYPES, and unlike inputs no other type is
                // adjusted. IndexOnPanel 5 stays 5 for an IO type and becomes 69 for a door type,
                // and the lookup is made under the Output category.
                var statusEntity = _statusTracker.GetChild(session.TenantId,
                    StatusEntityCategory.Site, row.ParentId,
                    StatusEntityCategory.Output,
                    row.IndexOnPanel + (PRS_DOOR_TYPES.Contains(row.Type) ? 64 : 0)) as OutputStatusEntity;

                // StatusId recomputes the same offset expression as the lookup above, so the two
                // must change together or the id will no longer match the tracker key. Unlike the
                // input record, no SoftwareInput is copied.
                var res = new IOStatusRecord
                {
                    Id = row.Id,
                    Name = row.Name,
                    Category = row.Category,
                    Type = PanelStatusEntity.MapPanelModel(row.Type).ToString(),
                    Online = await _panelStateManager.IsLoggedIn(row.Identifier),
                    Health = statusEntity?.GetHealthSummary() ?? HealthStatus.Critical,
                    State = statusEntity?.States.Where(e => !e.Value.Feature.HasValue || statusEntity.HasFeature((long)e.Value.Feature.Value)).ToDictionary(e => e.Key, e => e.Value.Value),
                    StatusId = $"{row.Identifier}::Output::{row.IndexOnPanel + (PRS_DOOR_TYPES.Contains(row.Type) ? 64 : 0)}",
                    DoorIndex = row.DoorIndex,
                    AssociatedDoor = row.AssociatedDoor,
                    IndexOnPanel = row.IndexOnPanel,
                    PartitionId = row.PartitionId,
                    ParentId = row.ParentId
                };
                // Function is parsed against IORelayUsage here, where inputs use IOInputUsage. A
                // null or unparsable value leaves it unset.
                if (Enum.TryParse<IORelayUsage>(row.Function, out var usage))
                    res.Function = usage.ToString();
                return res;
            });

            // The results keep the same order as outputDevices.
            var outputRecords = (await Task.WhenAll(statusTasks)).ToList();
            // Health is kept as enum names to match the string comparisons in the summary.
            IEnumerable<string> outputHealth = outputRecords.Select(x => x.Health.ToString()).ToList();
            // Holds one identifier per output row whose panel reports logged in.
            IEnumerable<string> panelsOnline = outputDevices.Where(p => _panelStateManager.IsLoggedIn(p.Identifier).Result).Select(p => p.Identifier).ToList();

            // Uses the same summary layout as inputs. Every count is per output row, so a panel
            // with many outputs is counted once per output in Online and Offline, and each health
            // percentage divides by the number of output records.
            return new IOStatusPanelStatesResponse
            {
                States = outputRecords,
                Summary = new IOStatusSummary
                {
                    Online = outputDevices.Count(p => _panelStateManager.IsLoggedIn(p.Identifier).Result),
                    Offline = outputDevices.Count(p => !_panelStateManager.IsLoggedIn(p.Identifier).Result),
                    Health = new IOHealthSummary
                    {
                        Healthy = new IOHealthDetail
                        {
                            Count = outputHealth.Count(x => x == HealthStatus.Healthy.ToString()),
                            Percentage = (double)(outputHealth.Count(x => x == HealthStatus.Healthy.ToString()) * 100) / outputHealth.Count()
                        },
                        Degraded = new IOHealthDetail
                        {
                            Count = outputHealth.Count(x => x == HealthStatus.Warning.ToString()),
                            Percentage = (double)(outputHealth.Count(x => x == HealthStatus.Warning.ToString()) * 100) / outputHealth.Count()
                        },
                        Unhealthy = new IOHealthDetail
                        {
                            Count = outputHealth.Count(x => x == HealthStatus.Critical.ToString()),
                            Percentage = (double)(outputHealth.Count(x => x == HealthStatus.Critical.ToString()) * 100) / outputHealth.Count()
                        }
                    },
                    Online_Health = new IOOnlineHealthSummary
                    {
                        Online_Healthy = new IOHealthDetail
                        {
                            Count = outputDevices.Where((p, i) => panelsOnline.Contains(p.Identifier) && outputHealth.ElementAt(i) == HealthStatus.Healthy.ToString()).Count(),
                            Percentage = (outputDevices.Any(p => panelsOnline.Contains(p.Identifier))) ? (double)(outputDevices.Where((p, i) => panelsOnline.Contains(p.Identifier) && outputHealth.ElementAt(i) == HealthStatus.Healthy.ToString()).Count() * 100) / outputHealth.Count() : 0.0
                        },
                        Online_Degraded = new IOHealthDetail
                        {
                            Count = outputDevices.Where((p, i) => panelsOnline.Contains(p.Identifier) && outputHealth.ElementAt(i) == HealthStatus.Warning.ToString()).Count(),
                            Percentage = (outputDevices.Any(p => panelsOnline.Contains(p.Identifier))) ? (double)(outputDevices.Where((p, i) => panelsOnline.Contains(p.Identifier) && outputHealth.ElementAt(i) == HealthStatus.Warning.ToString()).Count() * 100) / outputHealth.Count() : 0.0

                        },
                        Online_Unhealthy = new IOHealthDetail
                        {
                            Count = outputDevices.Where((p, i) => panelsOnline.Contains(p.Identifier) && outputHealth.ElementAt(i) == HealthStatus.Critical.ToString()).Count(),
                            Percentage = (outputDevices.Any(p => panelsOnline.Contains(p.Identifier))) ? (double)(outputDevices.Where((p, i) => panelsOnline.Contains(p.Identifier) && outputHealth.ElementAt(i) == HealthStatus.Critical.ToString()).Count() * 100) / outputHealth.Count() : 0.0
                        }
                    },
                    Offline_Health = new IOOfflineHealthSummary
                    {
                        Offline_Healthy = new IOHealthDetail
                        {
                            Count = outputDevices.Where((p, i) => !panelsOnline.Contains(p.Identifier) && outputHealth.ElementAt(i) == HealthStatus.Healthy.ToString()).Count(),
                            Percentage = (outputDevices.Any(p => !panelsOnline.Contains(p.Identifier))) ? (double)(outputDevices.Where((p, i) => !panelsOnline.Contains(p.Identifier) && outputHealth.ElementAt(i) == HealthStatus.Healthy.ToString()).Count() * 100) / outputHealth.Count() : 0.0
                        },
                        Offline_Degraded = new IOHealthDetail
                        {
                            Count = outputDevices.Where((p, i) => !panelsOnline.Contains(p.Identifier) && outputHealth.ElementAt(i) == HealthStatus.Warning.ToString()).Count(),
                            Percentage = (outputDevices.Any(p => !panelsOnline.Contains(p.Identifier))) ? (double)(outputDevices.Where((p, i) => !panelsOnline.Contains(p.Identifier) && outputHealth.ElementAt(i) == HealthStatus.Warning.ToString()).Count() * 100) / outputHealth.Count() : 0.0
                        },
                        Offline_Unhealthy = new IOHealthDetail
                        {
                            Count = outputDevices.Where((p, i) => !panelsOnline.Contains(p.Identifier) && outputHealth.ElementAt(i) == HealthStatus.Critical.ToString()).Count(),
                            Percentage = (outputDevices.Any(p => !panelsOnline.Contains(p.Identifier))) ? (double)(outputDevices.Where((p, i) => !panelsOnline.Contains(p.Identifier) && outputHealth.ElementAt(i) == HealthStatus.Critical.ToString()).Count() * 100) / outputHealth.Count() : 0.0
                        }
                    }
                }
            };
        }
    }
}
