/*
 * Handles HTTP delete, lookup and paged listing of elevators. Each action opens a database context
 * and the admin session, then reaches elevators by walking non-soft-deleted sites, their elevator
 * panels and those panels' elevators, keeping only devices the admin holds the required permission
 * for. Delete soft-deletes the elevator's reader, records an admin activity and removes the
 * reader's group assignments, all committed in one save. Find and List return elevators with their
 * reader and reader action loaded.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.CommonActors;
using ProtectorNet.Db;
using ProtectorNet.Lang;
using ProtectorNet.WebAPI.Common;
using ProtectorNet.WebAPI.Common.DTOs;
using System.ComponentModel.DataAnnotations;

namespace ProtectorNet.WebServices.ElevatorsService;

public partial class ElevatorController : SydeRo
{
    [HttpDelete("{id}")]
    public async Task<ActionResult<GenericDeleteResponse>> Delete(int id)
    {
        using var db = await GetDb();
        var admin = await GetAdminSession();
        // Reader is included because deletion works through it; an elevator without a reader gets
        // a validation error instead of being deleted.
        var elevator = await db.Sites
         .FilterSoftDeleted()
         .SelectMany(a => a.Panels)
         .FilterSoftDeleted()
         .Where(t => t is ElevatorPanel)
         .Select(a => (ElevatorPanel)a)
         .SelectMany(a => a.Elevators)
         .FilterSoftDeleted()
         .FilterDevicesByPermission<Elevator, ElevatorPanel>(admin, Permissions.Delete)
         .Where(a => a.Id == id)
         .Include("Reader")
         .FirstOrDefaultAsync();

        if (elevator == null)
            return new NotFoundObjectResult(id);

        var reader = elevator.Reader;
        if (reader == null)
            return await ReturnValidationError(id, new ValidationResult(Validation.ReaderNotFound));

        // The elevator itself is not flagged here; only its reader is soft-deleted.
        _adminActivityFactory.Create(db, elevator, ActivityType.Deleted);
        reader.DoSoftDelete();

        // ToList takes a copy first, so removing assignments does not change the collection being
        // looped over.
        var assigns = reader.AssignedToGroups.ToList();
        foreach (var assign in assigns)
        {
            db.APGReaderAssignments.Remove(assign);
        }

        await db.SaveChangesAsync();

        return new OkObjectResult(new GenericDeleteResponse());
    }


    [HttpGet("{id}")]
    public async Task<ActionResult<GenericFindResponse<Elevator>>> Find(int id)
    {
        using var db = await GetDb();
        var admin = await GetAdminSession();
        var elevator = await db.Sites
        .Include("Panels.Elevators.Reader")
        .FilterSoftDeleted()
        .SelectMany(a => a.Panels)
        .FilterSoftDeleted()
        .Where(t => t is ElevatorPanel)
        .Select(a => (ElevatorPanel)a)
        .SelectMany(a => a.Elevators)
        .Include(a => a.Reader).ThenInclude(e => e.ReaderAction)
        .FilterSoftDeleted()
        .FilterDevicesByPermission<Elevator, ElevatorPanel>(admin, Permissions.View)
        .Where(a=>a.Id == id).FirstOrDefaultAsync();

        if (elevator == null)
            return new NotFoundObjectResult(id);

        // Floors are loaded through a filtered query so soft-deleted floors never enter the
        // collection.
        var query = db.Entry(elevator).Collection(a => a.Floors).Query();
        query.Where(u => u.DeletedOn == null).Load();

        // The include still loads a soft-deleted reader, so it is cleared here to keep it out of
        // the response.
        if (elevator.Reader?.DeletedOn != null)
            elevator.Reader = null;
        // Floors arrive unordered; for example, floor numbers 3, 1, 2 are returned as 1, 2, 3.
        elevator.Floors = elevator.Floors.OrderBy(e => e.FloorNumber).ToList();
        return new OkObjectResult(new GenericFindResponse<Elevator>(elevator));
    }


    [HttpGet("List")]
    public async Task<ActionResult<GenericPagedResponse<Elevator>>> List(QueryElevators request, Permissions? permission = null)
    {
        using var db = await GetDb();
        var admin = await GetAdminSession();

        var query = db.Sites
        .Include("Panels.Elevators.Reader")
        .FilterSoftDeleted()
        .SelectMany(a => a.Panels)
        .FilterSoftDeleted()
        .Where(t => t is ElevatorPanel)
        .Select(a => (ElevatorPanel)a)
        .SelectMany(a => a.Elevators)
        .FilterSoftDeleted()
        .FilterDevicesByPermission<Elevator, ElevatorPanel>(admin, Permissions.View)
        .Include(a => a.Reader).ThenInclude(e => e.ReaderAction);

        // The optional permission defaults to View and goes only to the paging helper; the device
        // filter above always checks View.
        var response = await query.ToGenericPagedResponseAsync(request, permission ?? Permissions.View, null);
        return new OkObjectResult(response);
    }
}
