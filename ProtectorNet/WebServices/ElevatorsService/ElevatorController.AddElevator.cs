/*
 * Handles a POST that adds an elevator cab and its floors to an elevator panel, after a fixed
 * chain of checks: model state, the session's customer, the licensed elevator count, the panel's
 * existence and permissions, a site-wide name clash and the per-panel cab limit. Each failed check
 * returns a validation error at once, and no step on those paths saves the context. Once the
 * checks pass, the method reuses or creates the partition's default holiday group, floor time
 * zones and holiday time zone. It then creates one floor per requested number, each on a free
 * expander relay, logs the new elevator, grants the caller access through the panel's partition
 * and returns the new Id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.Db;
using ProtectorNet.WebAPI.Common.DTOs;
using ProtectorNet.WebAPI.Common;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.Cameras.Abstract;
using Microsoft.AspNetCore.Authorization;
using ProtectorNet.Auth;
using ProtectorNet.Lang;
using Microsoft.AspNetCore.Http.Features;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.Licensing.Abstract;
using System.Net.Http;
using Microsoft.Extensions.Logging;
using System.ComponentModel.DataAnnotations;
using Microsoft.Extensions.Options;
using Microsoft.AspNetCore.Http.Extensions;
using ProtectorNet.Controllers.Gen1.Abstract;
#nullable disable
namespace ProtectorNet.WebServices.ElevatorsService
{
    public partial class ElevatorController : SydeRo
    {
        #region Elevator Controller

        #region Modify Elevator Controller

        /// <summary>
        /// The caller must hold at least one of these permission flags in some partition; the panel
        /// lookup below filters with the same flags, so holding them elsewhere still leads to
        /// PanelNotFound for this panel.
        /// </summary>
        [RequiresAccessToAnyPartitionAttribute(Permissions.Add_Elevators)]
        [HttpPost("/api/Elevators")]
        public async Task<ActionResult<GenericAddResponse>> AddElevator([FromBody]AddElevator request)
        {
            ActionResult actionResult;
            // ValidateModelState returns true when the bound model is valid; otherwise it fills
            // actionResult, which is returned unchanged from the else branch.
            if (ValidateModelState(out actionResult))
            {
                // The context is disposed on every return inside this block, so entities added but
                // not saved before an early return are dropped with it.
                using (MainDatabaseContext db = await GetDb())
                {
                    var session = await GetAdminSession();
                    // The customer is looked up from the admin session, never from the request
                    // body, so a client cannot add an elevator under another customer.
                    var customer = await db.Customers.FirstOrDefaultAsync(x => x.Id == session.CustomerId);
                    if (customer == null)
                    {
                        return await BaseController.ReturnValidationError(request, new ValidationResult(Validation.CustomerNotFound));
                    }

                    // The licence is resolved per tenant and customer; its NumberOfElevators is
                    // the ceiling checked next.
                    var licenseInfo = await _licenseDirector.GetLicense(session.TenantId, customer);
                    // Counts every elevator the context returns that is not soft-deleted; the new
                    // one is not added yet, so the test is >=. For example, a limit of 10 with 10
                    // existing rejects the request, while 9 existing lets it through.
                    var numberOfCurrentElevators = await db.Elevators.FilterSoftDeleted().CountAsync();
                    if (numberOfCurrentElevators >= licenseInfo.NumberOfElevators)
                    {
                        return await BaseController.ReturnValidationError(request, new ValidationResult(string.Format(Validation.LicenseMaxElevators, licenseInfo.NumberOfElevators)));
                    }

                    // The includes load the panel's customer, elevators and their floors, which
                    // the Elevator constructor and the relay map below use. The query then narrows
                    // to elevator panels the session may act on, drops soft-deleted ones, binds to
                    // the session's customer and matches the requested Id.
                    var parentPanel = await db.Panels
                        .Include("Customer")
                        .Include("Elevators")
                        .Include("Elevators.Floors")
                        .FilterActorByPermission(session, Permissions.Add_Elevators)
                        .Where(x => x is ElevatorPanel)
                        .Select(x => (ElevatorPanel)x)
                        .FilterSoftDeleted()
                        .BindCustomer(session.CustomerId)
                        .Where(a => a.Id == request.ParentPanelId)
                        .FirstOrDefaultAsync();
                    if (parentPanel == null)
                    {
                        // The error is tied to the ParentPanelId field, so a missing panel and one
                        // the caller has no permission for give the same answer.
                        return await BaseController.ReturnValidationError(request, new ValidationResult(Validation.PanelNotFound, new string[] { "ParentPanelId" }));
                    }

                    //check for unique elevator name
                    bool nameExists = await db.Elevators.Where(a => a.CustomerId == session.CustomerId && a.ParentPanel.SiteId == parentPanel.SiteId && a.DeletedOn == null && a.Name.ToLower() == request.Name.ToLower()).AnyAsync();
                    if (nameExists)
                    {
                        return await BaseController.ReturnValidationError(request, new ValidationResult(Validation.NameInUse, new string[] { "Name" }));
                    }

                    // Counts the non-deleted elevators already on the requested panel, read fresh
                    // from the database rather than from the loaded parentPanel.
                    var elevatorCount = await db.Panels.FilterSoftDeleted().Where(a => a.Id == request.ParentPanelId)
                        .Where(t => t is ElevatorPanel)
                        .Select(t => (ElevatorPanel)t).SelectMany(a => a.Elevators)
                       .FilterSoftDeleted().CountAsync();


                    // A panel holds at most four cabs: with four already present the request is
                    // rejected, and the error is attached to IndexOnPanel.
                    if (elevatorCount >= 4)
                    {
                        return await BaseController.ReturnValidationError(request, new ValidationResult(string.Format(Validation.ElevatorMaxCabs, 4), new string[] { "IndexOnPanel" }));
                    }


                    Elevator elevator;
                    HolidayFloorGroup holidayGroup;
                    FloorTimeZone alwaysTimeZone;
                    FloorTimeZone lockTimeZone;
                    FloorTimeZone freeTimeZone;
                    HolidayFloorGroupTimeZone holidayTimeZone;

                    // The new elevator takes its customer and parent from the loaded panel; it is
                    // only tracked by the context here, not yet saved.
                    elevator = new Elevator(parentPanel.Customer, parentPanel, request.Name, request.Description);
                    elevator.ButtonSensing = request.ButtonSensing;
                    db.Elevators.Add(elevator);

                    //make the default holiday group
                    holidayGroup = await db.HolidayFloorGroups.Where(a => a.PartitionId == parentPanel.PartitionId && a.DeletedOn == null).OrderBy(a => a.Id).FirstOrDefaultAsync();
                    if (holidayGroup == null)
                    {
                        holidayGroup = new HolidayFloorGroup(DefaultNames.Floor_HolidayGroup_Name, string.Format(DefaultNames.Floor_HolidayGroup_Description, Vendor.ProductName)) { PartitionId = parentPanel.PartitionId };
                        db.HolidayFloorGroups.Add(holidayGroup);
                    }

                    //make the default floor time zones
                    alwaysTimeZone = await db.FloorTimeZones.Where(a => a.PartitionId == parentPanel.PartitionId && a.DeletedOn == null).OrderBy(a => a.Id).FirstOrDefaultAsync();
                    if (alwaysTimeZone == null)
                    {
                        alwaysTimeZone = new FloorTimeZone(DefaultNames.Floor_TimeZone_CardAlways_Name, DefaultNames.Floor_TimeZone_CardAlways_Description) { PartitionId = parentPanel.PartitionId };
                        db.FloorTimeZones.Add(alwaysTimeZone);
                        // Card-open from midnight to 23:59 on each day of the week; this zone is
                        // the one the new floors are assigned below.
                        alwaysTimeZone.TimeSpans.AddRange(new FloorTimeSpan[] {
                            new FloorTimeSpan {
                                DayOfWeek = DayOfWeek.Sunday,
                                StartTime = new DateTime(2012, 1, 1),
                                StopTime = new DateTime(2012, 1, 1, 23, 59, 0),
                                TimeSpanState = FloorTimeZoneMode.Card
                            },
                            new FloorTimeSpan {
                                DayOfWeek = DayOfWeek.Monday,
                                StartTime = new DateTime(2012, 1, 1),
                                StopTime = new DateTime(2012, 1, 1, 23, 59, 0),
                                TimeSpanState = FloorTimeZoneMode.Card
                            },
                            new FloorTimeSpan {
                                DayOfWeek = DayOfWeek.Tuesday,
                                StartTime = new DateTime(2012, 1, 1),
                                StopTime = new DateTime(2012, 1, 1, 23, 59, 0),
                                TimeSpanState = FloorTimeZoneMode.Card
                            },
                            new FloorTimeSpan {
                                DayOfWeek = DayOfWeek.Wednesday,
                                StartTime = new DateTime(2012, 1, 1),
                                StopTime = new DateTime(2012, 1, 1, 23, 59, 0),
                                TimeSpanState = FloorTimeZoneMode.Card
                            },
                            new FloorTimeSpan {
                                DayOfWeek = DayOfWeek.Thursday,
                                StartTime = new DateTime(2012, 1, 1),
                                StopTime = new DateTime(2012, 1, 1, 23, 59, 0),
                                TimeSpanState = FloorTimeZoneMode.Card
                            },
                            new FloorTimeSpan {
                                DayOfWeek = DayOfWeek.Friday,
                                StartTime = new DateTime(2012, 1, 1),
                                StopTime = new DateTime(2012, 1, 1, 23, 59, 0),
                                TimeSpanState = FloorTimeZoneMode.Card
                            },
                            new FloorTimeSpan {
                                DayOfWeek = DayOfWeek.Saturday,
                                StartTime = new DateTime(2012, 1, 1),
                                StopTime = new DateTime(2012, 1, 1, 23, 59, 0),
                                TimeSpanState = FloorTimeZoneMode.Card
                            }
                        });
                        // Same seven daily spans as the card-open zone, but in the Closed state,
                        // giving a locked-all-day schedule.
                        lockTimeZone = new FloorTimeZone(DefaultNames.Floor_TimeZone_LockedAlways_Name, DefaultNames.Floor_TimeZone_LockedAlways_Description) { PartitionId = parentPanel.PartitionId };
                        db.FloorTimeZones.Add(lockTimeZone);
                        lockTimeZone.TimeSpans.AddRange(new FloorTimeSpan[] {
                            new FloorTimeSpan {
                                DayOfWeek = DayOfWeek.Sunday,
                                StartTime = new DateTime(2012, 1, 1),
                                StopTime = new DateTime(2012, 1, 1, 23, 59, 0),
                                TimeSpanState = FloorTimeZoneMode.Lockdown
                            },
                            new FloorTimeSpan {
                                DayOfWeek = DayOfWeek.Monday,
                                StartTime = new DateTime(2012, 1, 1),
                                StopTime = new DateTime(2012, 1, 1, 23, 59, 0),
                                TimeSpanState = FloorTimeZoneMode.Lockdown
                            },
                            new FloorTimeSpan {
                                DayOfWeek = DayOfWeek.Tuesday,
                                StartTime = new DateTime(2012, 1, 1),
                                StopTime = new DateTime(2012, 1, 1, 23, 59, 0),
                                TimeSpanState = FloorTimeZoneMode.Lockdown
                            },
                            new FloorTimeSpan {
                                DayOfWeek = DayOfWeek.Wednesday,
                                StartTime = new DateTime(2012, 1, 1),
                                StopTime = new DateTime(2012, 1, 1, 23, 59, 0),
                                TimeSpanState = FloorTimeZoneMode.Lockdown
                            },
                            new FloorTimeSpan {
                                DayOfWeek = DayOfWeek.Thursday,
                                StartTime = new DateTime(2012, 1, 1),
                                StopTime = new DateTime(2012, 1, 1, 23, 59, 0),
                                TimeSpanState = FloorTimeZoneMode.Lockdown
                            },
                            new FloorTimeSpan {
                                DayOfWeek = DayOfWeek.Friday,
                                StartTime = new DateTime(2012, 1, 1),
                                StopTime = new DateTime(2012, 1, 1, 23, 59, 0),
                                TimeSpanState = FloorTimeZoneMode.Lockdown
                            },
                            new FloorTimeSpan {
                                DayOfWeek = DayOfWeek.Saturday,
                                StartTime = new DateTime(2012, 1, 1),
                                StopTime = new DateTime(2012, 1, 1, 23, 59, 0),
                                TimeSpanState = FloorTimeZoneMode.Lockdown
                            }
                        });
                        // Same seven daily spans again, in the Open state, giving an
                        // unlocked-all-day schedule.
                        freeTimeZone = new FloorTimeZone(DefaultNames.Floor_TimeZone_UnlockedAlways_Name, DefaultNames.Floor_TimeZone_UnlockedAlways_Description) { PartitionId = parentPanel.PartitionId };
                        db.FloorTimeZones.Add(freeTimeZone);
                        freeTimeZone.TimeSpans.AddRange(new FloorTimeSpan[] {
                            new FloorTimeSpan {
                                DayOfWeek = DayOfWeek.Sunday,
                                StartTime = new DateTime(2012, 1, 1),
                                StopTime = new DateTime(2012, 1, 1, 23, 59, 0),
                                TimeSpanState = FloorTimeZoneMode.Unlock
                            },
                            new FloorTimeSpan {
                                DayOfWeek = DayOfWeek.Monday,
                                StartTime = new DateTime(2012, 1, 1),
                                StopTime = new DateTime(2012, 1, 1, 23, 59, 0),
                                TimeSpanState = FloorTimeZoneMode.Unlock
                            },
                            new FloorTimeSpan {
                                DayOfWeek = DayOfWeek.Tuesday,
                                StartTime = new DateTime(2012, 1, 1),
                                StopTime = new DateTime(2012, 1, 1, 23, 59, 0),
                                TimeSpanState = FloorTimeZoneMode.Unlock
                            },
                            new FloorTimeSpan {
                                DayOfWeek = DayOfWeek.Wednesday,
                                StartTime = new DateTime(2012, 1, 1),
                                StopTime = new DateTime(2012, 1, 1, 23, 59, 0),
                                TimeSpanState = FloorTimeZoneMode.Unlock
                            },
                            new FloorTimeSpan {
                                DayOfWeek = DayOfWeek.Thursday,
                                StartTime = new DateTime(2012, 1, 1),
                                StopTime = new DateTime(2012, 1, 1, 23, 59, 0),
                                TimeSpanState = FloorTimeZoneMode.Unlock
                            },
                            new FloorTimeSpan {
                                DayOfWeek = DayOfWeek.Friday,
                                StartTime = new DateTime(2012, 1, 1),
                                StopTime = new DateTime(2012, 1, 1, 23, 59, 0),
                                TimeSpanState = FloorTimeZoneMode.Unlock
                            },
                            new FloorTimeSpan {
                                DayOfWeek = DayOfWeek.Saturday,
                                StartTime = new DateTime(2012, 1, 1),
                                StopTime = new DateTime(2012, 1, 1, 23, 59, 0),
                                TimeSpanState = FloorTimeZoneMode.Unlock
                            }
                        });
                    }

                    //make the default holiday floor group time zone
                    holidayTimeZone = await db.HolidayFloorGroupTimeZones.Where(a => a.PartitionId == parentPanel.PartitionId && a.DeletedOn == null).OrderBy(a => a.Id).FirstOrDefaultAsync();
                    if (holidayTimeZone == null)
                    {
                        holidayTimeZone = new HolidayFloorGroupTimeZone(DefaultNames.Floor_HolidayTimeZone_ClosedDuringHoliday_Name, DefaultNames.Floor_HolidayTimeZone_ClosedDuringHoliday_Description) { PartitionId = parentPanel.PartitionId };
                        db.HolidayFloorGroupTimeZones.Add(holidayTimeZone);
                        // A single span with no day of week, Closed from midnight to 23:59.
                        holidayTimeZone.TimeSpans.AddRange(new HolidayFloorGroupTimeSpan[] {
                            new HolidayFloorGroupTimeSpan {
                                StartTime = new DateTime(2012, 1, 1),
                                StopTime = new DateTime(2012, 1, 1, 23, 59, 0),
                                TimeSpanState = FloorTimeZoneMode.Lockdown
                            }
                        });
                    }

                    // A negative starting floor switches to numbering that skips zero. With
                    // StartingFloorNumber -2 and NumberOfFloors 4, i runs -2, -1, 0, 1 and the
                    // displayed numbers become -2, -1, 1, 2. A start of 0 or above keeps i as is,
                    // so a start of 0 yields floors 0 to 3.
                    bool autoCreateFloors = request.StartingFloorNumber < 0;
                    // NumberOfFloors of zero or less creates no floors, and the elevator is still
                    // added.
                    for (int i = request.StartingFloorNumber; i < request.StartingFloorNumber + request.NumberOfFloors; i++)
                    {
                        int displayFloorNumber = i;
                        if (autoCreateFloors)
                        {
                            // Only floors at or above zero shift up by one, which leaves the
                            // basement numbers unchanged and closes the gap where zero would be.
                            if (displayFloorNumber >= 0)
                            {
                                displayFloorNumber++;
                            }
                        }

                        // The relay map is built from the panel on every pass, not once before the
                        // loop. FindNextAvailableFloorForElevator returns an expander and relay
                        // index pair, or null when no relay output is free.
                        var map = parentPanel.CreateRelayMap();
                        var result = map.FindNextAvailableFloorForElevator(elevator.Id);
                        if (result == null)
                        {
                            // Running out of relays partway through returns an error with the
                            // earlier floors of this request still unsaved, so they are dropped
                            // with the context.
                            return await BaseController.ReturnValidationError(request, new ValidationResult(string.Format(Validation.FloorNoPort)));
                        }

                        Floor floor;
                        // Every new floor gets the panel's customer, the reused or new card-open
                        // time zone and holiday group, and the expander and relay indexes found
                        // just above.
                        floor = new Floor()
                        {
                            CustomerId = parentPanel.CustomerId,
                            Parent = elevator,
                            Name = string.Format(DefaultNames.Floor_Name, displayFloorNumber),
                            FloorNumber = displayFloorNumber,
                            FloorTimeZone = alwaysTimeZone,
                            HolidayTimeZoneGroup = holidayGroup,
                            ExpanderIndex = result.Item1,
                            RelayIndex = result.Item2
                        };
                        // The floor is added both to the elevator's collection and to the Floors
                        // set, so it is tracked through the elevator and directly.
                        elevator.Floors.Add(floor);
                        db.Floors.Add(floor);
                    }

                    // SaveLinked runs on this same context with the new elevator, recording the
                    // change before partition access is granted.
                    await this._adminActivityFactory.SaveLinked(db, elevator, CommonActors.ActivityType.Added);

                    // Grants the session access to the new elevator through the panel's partition,
                    // using the same permission flags as the endpoint attribute.
                    await db.InclusivePartitionAdd(session, this._privilegeCache, Permissions.Add_Elevators, parentPanel.PartitionId, elevator);

                    // The returned Id is read from elevator only after SaveLinked and
                    // InclusivePartitionAdd have both run on this context.
                    return new OkObjectResult(new GenericAddResponse() { Id = elevator.Id });
                }
            }
            else
            {
                return actionResult;
            }
        }
        #endregion

        #endregion


    }
}
