/*
 * Serves the reader, access group, reader action code and door tag endpoints of the doors service
 * from the main database context. Each endpoint opens its own context, gets the administrator
 * session, and uses that session to narrow every device query to what the administrator may see or
 * change. Reads walk sites, panels and readers or doors, and drop soft-deleted rows at each level,
 * so a reader under a deleted panel or site is not found. Only AddTag writes; the other endpoints
 * only read and return either a single record, a list, or a paged and filtered set.
 */
using System.ComponentModel.DataAnnotations;
using System.Globalization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Db;
using ProtectorNet.Lang;
using ProtectorNet.WebAPI;
using ProtectorNet.WebAPI.Common;
using ProtectorNet.WebAPI.Common.DTOs;

namespace ProtectorNet.WebServices.DoorsService;

public partial class DoorsController : SydeRo
{
    #region Doors

    /// <summary>
    /// Works in two steps. It first reads only the reader's parent panel model, without any
    /// permission filter, to choose the query path. It then loads the reader with ReaderAction and
    /// the five ReaderTSAction navigations through a permission-filtered query that fits that panel
    /// type.
    /// </summary>
    [HttpGet("/api/Readers/{id}")]
    public async Task<ActionResult<GenericFindResponse<Reader>>> GetReader([FromRoute] int id)
    {
        using MainDatabaseContext db = await GetDb();

        HCCustomSession session = await GetAdminSession();
        // getting panel model
        string? panelModel = await db.Readers.FilterSoftDeleted().Where(e => e.Id == id).Select(e => e.ParentPanel.PanelModel).FirstOrDefaultAsync();
        // Null means no non-deleted reader has this id, or its panel model is null; either way
        // this returns the named not-found error before any permission check.
        if (panelModel is null)
            return ReturnNotFoundError(nameof(id), id);
        // As Reader action can be now from reader, elevator could be permitted separately
        Reader? record;
        // Elevator panels reach the reader through its elevator, so the elevator's device
        // permission decides access instead of the door reader permission.
        if (PanelModelHelpers.ELEVATOR_TYPES.Contains(panelModel))
        {
            // Only elevators that have a ReaderId are used, and the session must hold EDIT or
            // VIEW_CONFIG as combined in this flag value before the elevator's reader is selected.
            record = await db.Elevators.FilterSoftDeleted().Where(e => e.ReaderId.HasValue).FilterDevicesByPermission<Elevator, ElevatorPanel>(session, Permissions.View_Elevators).Select(e => e.Reader)
            .Where(e => e.Id == id)
            .Include(e => e.ReaderAction)
            .Include(e => e.ReaderTSAction0)
            .Include(e => e.ReaderTSAction1)
            .Include(e => e.ReaderTSAction2)
            .Include(e => e.ReaderTSAction3)
            .Include(e => e.ReaderTSAction4)
            .FirstOrDefaultAsync();
        }
        else
        {
            // Each level, from site to panel to reader, is filtered for soft deletion, so a reader
            // whose panel or site is deleted drops out here even though the first lookup found it.
            record = await db.Sites.FilterSoftDeleted().SelectMany(a => a.Panels).FilterSoftDeleted().SelectMany(a => a.Readers).FilterSoftDeleted()
            .FilterDoorReaderByPermission(session, Permissions.View_Doors).Where(a => a.Id == id)
            .Include(e => e.ReaderAction)
            .Include(e => e.ReaderTSAction0)
            .Include(e => e.ReaderTSAction1)
            .Include(e => e.ReaderTSAction2)
            .Include(e => e.ReaderTSAction3)
            .Include(e => e.ReaderTSAction4)
            .FirstOrDefaultAsync();
        }
        // Reaching this point with null means the reader exists but is out of the session's
        // permitted devices or under a deleted parent; this path returns a plain NotFound with the
        // id.
        if (record is null)
            return NotFound(id);
        return Ok(new GenericFindResponse<Reader>(record));
    }

    const string QUERY_ASSIGNED_GROUPS = "/api/Readers/AssignedGroups/{id}";

    /// <summary>
    /// Descriptive text for the assigned groups endpoint and its response model.
    /// </summary>
    const string QUERY_ASSIGNED_GROUPS_ATTRIBUTION = """
        Returns all assigned access groups of given reader. Also returns acccess groups assigned to all the readers within the elevator if the id parent panel
        corresponds to an elevator. SortByDate, SortByName parameters are added to this request for sorting.
        Data of records are available at the FilteredCount, TotalCount, Data parameters when the request is successful.
        A record at Data parameter is described by the object model given below: 
        ############################################################
        An APGReaderAssignment object has the following properties:
        - Id: Primary key..
        - ReaderId: The reader whose timezones are controlled by the Access Privilege Group..
        - AccessPrivilegeGroupId: The Access Privilege Group that controls timezones for the reader..
        - StatusManagerStamp: This is used when Access Privilege and a Reader are sent to destination panel..

        All the properties of Group are visible in the object model given below: 

        Access privilege group class is a collection of several timeszone assignments or reader assignments. an access group
        is assigned to user and after it is synchronized with the commander, the user can use doors and elevators
        defined within the group timezones.

        An object of type Reader has the following properties:
        - Id -> Reader Id.
        - Guid -> Global unique identifier of this object. This field is used when the record has synchorinized between client app and server app.
        - HardwareIndex -> Hardware index of relay within the panel.
        - Name -> Name of door's relay This is the name of device that user defines. The name is shown within
        commander programs.
        - TimeDelay -> It is the delay time of this reader..
        - ReaderType -> Description not provided.
        - ReaderAction -> It is the semantic assignment to the reader. It could be Door, Gate, Magnetic, Special.
        - ReaderActionTimezone0 -> Actions of reader  gets restricted if timezone is set. As these are defined as timezones, this property is used to edit Timezone..
        - ReaderActionTimezone1 -> Actions of reader  gets restricted if timezone is set. As these are defined as timezones, this property is used to edit Timezone..
        - ReaderActionTimezone2 -> Actions of reader  gets restricted if timezone is set. As these are defined as timezones, this property is used to edit Timezone..
        - ReaderActionTimezone3 -> Actions of reader  gets restricted if timezone is set. As these are defined as timezones, this property is used to edit Timezone..
        - ReaderActionTimezone4 -> Actions of reader  gets restricted if timezone is set. As these are defined as timezones, this property is used to edit Timezone..
        - DateCreated -> Date created. in UTC timezone.
        - DateModified -> Record last modified date. in UTC timezone.
        - ReaderAction -> Description not provided.
        - ReaderTSAction0 -> Description not provided.
        - ReaderTSAction1 -> Description not provided.
        - ReaderTSAction2 -> Description not provided.
        - ReaderTSAction3 -> Description not provided.
        - ReaderTSAction4 -> Description not provided.
        ############################################################
        """;
    /// <summary>
    /// Returns the group assignments of one reader whose time zone is not deleted, with each
    /// assignment's group and reader loaded. A missing, deleted or non-permitted reader is not
    /// reported as not found; it yields an empty list.
    /// </summary>
    [HttpGet(QUERY_ASSIGNED_GROUPS)]
    public async Task<ActionResult<GenericFindResponse<APGReaderAssignment>>> GetAssignedGroups([FromRoute] int id)
    {
        using MainDatabaseContext db = await GetDb();

        HCCustomSession session = await GetAdminSession();
        // The whole chain runs as one query; the reader filter uses VIEW_CONFIG and NONE as passed
        // here before the assignments are expanded.
        var query = await db.Sites.FilterSoftDeleted().SelectMany(a => a.Panels).FilterSoftDeleted().SelectMany(a => a.Readers).FilterSoftDeleted()
            .FilterDoorReaderByPermission(session, Permissions.View_Doors, Permissions.None)
            .Where(e => e.Id == id).SelectMany(e => e.AssignedToGroups).Where(e => e.UserTimeZone.DeletedOn == null).Include(e => e.AccessPrivilegeGroup).Include(e => e.Reader).ToListAsync();
        return Ok(new GenericFindResponse<ICollection<APGReaderAssignment>>(query.ToList()));
    }
    #endregion

    #region Doors Actions

    const string QUERY_READER_SPECIAL_ACTION_CODES_ATTRIBUTION = """
        *Available from 2023.03.01*
        Description:
        -------------

        Returns all the enum values of Reader Action (data.id) and their names in the parameter data.name. As of v2023.03, enum values are:
        - R_UNASSIGNED = 0,
        - R_ACCESS_DENY = 1,
        - R_ACCESS_ALLOW = 2,
        - R_MOMENTARY_OFF = 3,
        - R_MOMENTARY_ON = 4,
        - R_LATCHED_ON = 5,
        - R_INTERLOCKED_IN = 6,
        - R_INTERLOCKED_OUT = 7,
        - R_TOGGLE_ON = 8,
        - R_OUT_ON_ACCESS = 9,
        - R_DOOR_MODE_ACTIVE = 10,
        - R_ELEVATOR_TIMED = 11,
        - R_ELEVATOR_TIMED_THEN_LATCH_ON = 12,
        - R_ELEVATOR_STEPPER = 13,
        - R_PASSBACK_LOCAL = 14,
        - R_PASSBACK_GLOBAL = 15,
        - R_KEYPAD_LOCK = 16,
        - R_KEYPAD_UNLOCK = 17,
        - R_UNIVERSAL_PIN = 18,
        - R_UNIVERSAL_PIN_CARD = 19,
        - R_TOGGLE_CARD = 20,
        - R_ACCESS_ALLOW_EXTENDED = 21,
        - R_INTERLOCKED = 22,
        - R_OFF_HOOK = 23,
        - R_EMERG_ACCESS_ALLOW = 24,
        - R_DEFAULT = 25
        """; 
        /// <summary>
        /// Lists the ReaderSpecialActionCode values with names localized for the session's
        /// language; nothing is read from the database.
        /// </summary>
        [ServiceReturnType(typeof(EnumResponse<ReaderSpecialActionCode>))]
    [HttpGet("/api/Doors/SpecialActionCodes")]
    [SwaggerNotDocumented]
    public async Task<ActionResult<EnumResponse<ReaderSpecialActionCode>>> QueryReaderSpecialActionCodes()
    {
        HCCustomSession session = await GetAdminSession();
        // CultureInfo throws if session.Language is not a culture name that .NET recognizes, so a
        // bad language value fails this request.
        return Ok(new EnumResponse<ReaderSpecialActionCode>(new CultureInfo(session.Language)));
    }
    #endregion

    #region Tags

    /// <summary>
    /// Route template shared by the three tag endpoints, which add "/Unassigned" or "/{tagId}" to
    /// it.
    /// </summary>
    const string QUERY_DOOR_TAGS = "/api/Doors/{id}/Tags";

    /// <summary>
    /// Pages through the tags of one door the session may view at VIEW_CONFIG level, sorted by
    /// Tag.Name ascending unless the request asks for another order. A door that is missing,
    /// deleted, under a deleted panel or not permitted gives an empty page, not an error.
    /// </summary>
    [HttpGet(QUERY_DOOR_TAGS)]
    public async Task<IActionResult> QueryDoorTag([FromRoute] int id, [FromQuery] GenericPagedRequest<Tag> request, CancellationToken ct = default)
    {
        using MainDatabaseContext db = await GetDb();

        HCCustomSession session = await GetAdminSession();
        var query = db.AllDoors.FilterSoftDeleted().FilterDevicesByPermission<DoorBase, HardwarePanel>(session, Permissions.View_Doors)
            .Where(a => a.ParentPanel.DeletedOn == null).Include(a => a.Tags)
            .Where(a => a.Id == id).SelectMany(a => a.Tags)
            .OptionalFilter(request.Filter);
        return Ok(await DefaultPagedResponse(query, request, ct, new OrderByDefinition(OrderByDirection.ASC, nameof(Tag.Name))));
    }

    /// <summary>
    /// Pages through door-category tags not yet on the given door, with the same default Name
    /// ordering and optional filter as QueryDoorTag.
    /// </summary>
    [HttpGet(QUERY_DOOR_TAGS + "/Unassigned")]
    public async Task<IActionResult> QueryUnassignedDoorTag([FromRoute] int id, [FromQuery] GenericPagedRequest<Tag> request, CancellationToken ct = default)
    {
        using MainDatabaseContext db = await GetDb();

        HCCustomSession session = await GetAdminSession();
        // Not executed on its own; it is combined into the Except below as a subquery. It passes
        // no explicit permission to FilterDevicesByPermission, unlike QueryDoorTag.
        var assignedTags = db.AllDoors.FilterSoftDeleted().FilterDevicesByPermission<DoorBase, HardwarePanel>(session, Permissions.View_Doors)
            .Where(a => a.ParentPanel.DeletedOn == null).Include(a => a.Tags)
            .Where(a => a.Id == id).SelectMany(a => a.Tags);
        // Except is a set difference. If the door is not visible, assignedTags is empty, so every
        // door-category tag is returned; for example, with door tags 1, 2 and 3 and tag 2 on the
        // door, tags 1 and 3 come back.
        var query = db.Tags.Where(t => t.Category == TagCategory.Door).Except(assignedTags)
            .OptionalFilter(request.Filter);
        return Ok(await DefaultPagedResponse(query, request, ct, new OrderByDefinition(OrderByDirection.ASC, nameof(Tag.Name))));
    }

    /// <summary>
    /// Attaches an existing tag to a door the session may EDIT and returns the tag id. The door is
    /// checked before the tag, so a bad door id is reported even when the tag id is also bad.
    /// </summary>
    [HttpPut(QUERY_DOOR_TAGS + "/{tagId}")]
    public async Task<IActionResult> AddTag([FromRoute] int id, [FromRoute] int tagId)
    {
        using MainDatabaseContext db = await GetDb();

        HCCustomSession session = await GetAdminSession();
        var door = await db.AllDoors.FilterSoftDeleted().FilterDevicesByPermission<DoorBase, HardwarePanel>(session, Permissions.Edit_Doors)
            .Include(a => a.Tags)
            .Where(a => a.ParentPanel.DeletedOn == null)
            .FirstOrDefaultAsync(a => a.Id == id);
        // Any failure to find the door, whether it is missing, deleted, under a deleted panel or
        // not editable, gives the same validation error keyed on the door's Id.
        if (door == null)
            return await ReturnValidationError(id, new[] { new ValidationResult(Validation.UserNotFound, new[] { nameof(DoorBase.Id) }) });
        // This lookup runs synchronously and does not check the tag's category, so any tag with
        // this id can be attached. SingleOrDefault throws if more than one row matches.
        var tag = db.Tags.Where(t => t.Id == tagId).SingleOrDefault();
        if (tag == null)
            return await ReturnValidationError(tagId, new[] { new ValidationResult(Validation.NotFound, new[] { nameof(Tag.Id) }) });

        // Tags was loaded by the Include in the door query, so the change tracker sees this
        // addition and SaveChangesAsync stores the link.
        door.Tags.Add(tag);
        await db.SaveChangesAsync();

        return Ok(new GenericUpdateResponse() { Id = tagId });
    }
    #endregion
}
