/*
 * Reads and edits a tenant's enrollment flows, the nodes each flow starts from, the flag-labelled
 * branches between nodes, and the fields placed on nodes, and sets which flow a visit uses. Every
 * public method opens its own service scope, resolves ITenantDatabaseLocator there, opens that
 * tenant's database context, does one query or change, saves and disposes it. No tracked entities
 * carry over between calls, and returned objects hold only the navigations that were explicitly
 * included. Fields start with no node and are attached through NodeId, while nodes are joined by
 * branches and by a flow's HeadId. Branch flags go through OrderFlags before they are stored, and
 * a missing row raises KeyNotFoundException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.ACE;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.AdminActivity;
using ProtectorNet.CommonActors;
using ProtectorNet.Db;
using ProtectorNet.Db.Visitor;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.WebServices;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using ProtectorNet.Email.Template;

namespace ProtectorNet.VisitManagement;

public class FlowManager
{
    /// <summary>
    /// Caller session built once per instance from the current HTTP user.
    /// </summary>
    private readonly ProtectorNet.WebServices.HCCustomSession _session;
    /// <summary>
    /// Each method makes a short-lived scope from this factory, so every call gets its own locator
    /// and database context.
    /// </summary>
    private readonly IServiceScopeFactory _serviceScopeFactory;

    public FlowManager(IHttpContextAccessor httpContextAccessor,
        IPrivilegeCache privilegeCache, ITenantDatabaseLocator dbLocator, IServiceScopeFactory serviceScopeFactory)
    {
        _serviceScopeFactory = serviceScopeFactory;

        var context = httpContextAccessor.HttpContext;
        // A session is built from claims only for an authenticated identity of the "Cookies" or
        // "apikey" authentication type. Any other user, including an authenticated one of another
        // type, gets the not-authenticated session.
        if (context.User?.Identity != null && context.User.Identity.IsAuthenticated 
                                           && (context.User.Identity.AuthenticationType == "Cookies"
                                               || context.User.Identity.AuthenticationType == "apikey"))
        {
            _session = ProtectorNet.WebServices.HCCustomSession.FromClaims(
                context.User, context.Request, privilegeCache);
        }
        else
            _session = ProtectorNet.WebServices.HCCustomSession.NotAuthenticated();
    }


     /// <summary>
    /// Select a flow id for the given visit
    /// </summary>
    /// <param name="visitId"></param>
    public async Task SelectFlow(Guid tenantId, int visitId, int flowId)
    {
        using var scope = _serviceScopeFactory.CreateScope();
        var dbLocator = scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();

        using var db = await dbLocator.LocateDatabase(tenantId);
        // FindAsync looks the visit up by primary key in this fresh context.
        var visit = await db.Visits.FindAsync(visitId);
        if (visit == null) throw new KeyNotFoundException();

        // The flow id is handed to the visit as given; no flow lookup happens here.
        visit.SetNewFlowId(flowId);

        await db.SaveChangesAsync();
    }

    /// <summary>
    /// Gets a certain flow from its id
    /// </summary>
    /// <param name="flowId"></param>
    /// <returns></returns>
    public async Task<VisitEnrollmentFlow> GetFlow(Guid tenantId, int flowId)
    {
        using var scope = _serviceScopeFactory.CreateScope();
        var dbLocator = scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();

        using var db = await dbLocator.LocateDatabase(tenantId);
        // Head and Partition are included because the context is disposed on return, so
        // navigations not loaded here stay empty. Returns null rather than throwing when no flow
        // has the id.
        return await db.VisitEnrollmentFlows
            .Include(x => x.Head)
            .Include(x => x.Partition)
            .SingleOrDefaultAsync(x => x.Id == flowId);
    }

    /// <summary>
    /// Gets all flows available for select
    /// </summary>
    /// <returns></returns>
    public async Task<List<VisitEnrollmentFlow>> GetFlows(Guid tenantId)
    {
        using var scope = _serviceScopeFactory.CreateScope();
        var dbLocator = scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();

        using var db = await dbLocator.LocateDatabase(tenantId);
        return await db.VisitEnrollmentFlows
            .Include(x => x.Head)
            .Include(x => x.Partition)
            .ToListAsync();
    }

    /// <summary>
    /// Create a flow for partition with the given head(head is optional)
    /// </summary>
    /// <param name="tenantId"></param>
    /// <param name="partitionId"></param>
    /// <param name="title"></param>
    /// <param name="headId"></param>
    public async Task CreateFlow(Guid tenantId, int partitionId, string title, int? headId)
    {
        using var scope = _serviceScopeFactory.CreateScope();
        var dbLocator = scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();

        using var db = await dbLocator.LocateDatabase(tenantId);
        // HeadId may be null, giving a flow with no starting node until UpdateFlowHead sets one.
        db.VisitEnrollmentFlows.Add(new VisitEnrollmentFlow
        {
            PartitionId = partitionId,
            Title = title,
            HeadId = headId
        });

        await db.SaveChangesAsync();
    }


    /// <summary>
    /// Update the head for the a flow
    /// </summary>
    /// <param name="flowId"></param>
    /// <param name="nodeId"></param>
    public async Task UpdateFlowHead(Guid tenantId, int flowId, int nodeId)
    {
        using var scope = _serviceScopeFactory.CreateScope();
        var dbLocator = scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();

        using var db = await dbLocator.LocateDatabase(tenantId);
        var flow = await db.VisitEnrollmentFlows.FindAsync(flowId);
        if (flow == null)
            throw new KeyNotFoundException();

        // Only the foreign key is set; this method does not check that a node with nodeId exists.
        flow.HeadId = nodeId;

        await db.SaveChangesAsync();
    }

    /// <summary>
    /// Remove a flow by its id
    /// </summary>
    /// <param name="flowId"></param>
    public async Task RemoveFlow(Guid tenantId, int flowId)
    {
        using var scope = _serviceScopeFactory.CreateScope();
        var dbLocator = scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();

        using var db = await dbLocator.LocateDatabase(tenantId);
        var flow = await db.VisitEnrollmentFlows.FindAsync(flowId);
        if (flow == null)
            throw new KeyNotFoundException();

        db.VisitEnrollmentFlows.Remove(flow);

        await db.SaveChangesAsync();
    }

    /// <summary>
    /// Connect to a node(with its next node) flag is a Connection flags
    /// </summary>
    /// <param name="nodeId"></param>
    /// <param name="nextNodeId"></param>
    /// <param name="flags"></param>
    public async Task ConnectNodes(Guid tenantId, int nodeId, int nextNodeId, string flags)
    {
        // The flags are normalised before any database work, so a malformed string throws without
        // opening the tenant context.
        var orderedFlag = await OrderFlags(tenantId, flags);
        using var scope = _serviceScopeFactory.CreateScope();
        var dbLocator = scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();

        using var db = await dbLocator.LocateDatabase(tenantId);
        // Stores the normalised string, so "3:b,1:a" is saved as "1:a,3:b".
        db.VisitEnrollmentFlowBranches.Add(new VisitEnrollmentFlowBranch
        {
            NodeId = nodeId,
            NextNodeId = nextNodeId,
            Flags = orderedFlag
        });

        await db.SaveChangesAsync();
    }

    /// <summary>
    /// Updates the flag of a node and its next node
    /// </summary>
    /// <param name="nodeId"></param>
    /// <param name="oldNextNodeId"></param>
    /// <param name="newNextNodeId"></param>
    /// <param name="flags"></param>
    public async Task UpdateConnectionFlag(Guid tenantId, int nodeId, int oldNextNodeId,
        int newNextNodeId, string flags)
    {
        // Normalising first means a bad flags string fails before the branch is looked up.
        var orderedFlag = await OrderFlags(tenantId, flags);
        using var scope = _serviceScopeFactory.CreateScope();
        var dbLocator = scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();

        using var db = await dbLocator.LocateDatabase(tenantId);
        // The branch is identified by its (node, old next node) pair. SingleOrDefaultAsync throws
        // InvalidOperationException if more than one branch has that pair.
        var branch = await db.VisitEnrollmentFlowBranches
            .Where(x => x.NodeId == nodeId && x.NextNodeId == oldNextNodeId)
            .SingleOrDefaultAsync();

        // Compares the normalised flags against every other branch in the tenant, not only this
        // node's. Because this check comes before the null check, a matching flag raises
        // DbUpdateException even when the branch does not exist.
        if (await db.VisitEnrollmentFlowBranches.Where(x => x.Flags == orderedFlag
                && !(x.NodeId == nodeId && x.NextNodeId == oldNextNodeId)).AnyAsync())
        {
            throw new DbUpdateException("This flag is already exists in the database");
        }

        if (branch == null)
        {
            throw new KeyNotFoundException();
        }

        // Both the target node and the flags are replaced, so a branch can be moved to another
        // next node and relabelled in one save.
        branch.NextNodeId = newNextNodeId;
        branch.Flags = orderedFlag;

        await db.SaveChangesAsync();
    }


    private async Task<bool> IsFlagExist(Guid tenantId, string flags)
    {
        using var scope = _serviceScopeFactory.CreateScope();
        var dbLocator = scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();

        using var db = await dbLocator.LocateDatabase(tenantId);
        return await db.VisitEnrollmentFlowBranches
            .Where(x => x.Flags == flags)
            .AnyAsync();
    }


    private async Task<string> OrderFlags(Guid tenantId, string flags)
    {
        using var scope = _serviceScopeFactory.CreateScope();
        var dbLocator = scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();

        using var x = await dbLocator.LocateDatabase(tenantId);

        // Splits one "key:value" item on ':' and parses the part before it as an int. A missing
        // colon throws IndexOutOfRangeException, and a non-numeric key, including an empty input
        // string, throws FormatException.
        Func<string, KeyValuePair<int, string>> pair = e =>
        {
            var key = e.Split(":");
            return new KeyValuePair<int, string>(int.Parse(key[0]), key[1]);
        };
        // Items are split on ',', sorted by their integer key and put into a dictionary. A
        // repeated key throws ArgumentException, so each key may appear only once per flags
        // string.
        var dic = flags.Split(",")
            .Select(e => pair(e))
            .OrderBy(e => e.Key)
            .ToDictionary(e => e.Key, e => e.Value);

        // The sorted pairs are joined back as "key:value" with commas. For example, "10:x,2:y"
        // becomes "2:y,10:x", because the sort is numeric rather than by text.
        return dic.Select(e => e.Key + ":" + e.Value)
            .Aggregate((x, y) => x + "," + y);
    }

    /// <summary>
    /// Breaks a connection between a node and its next node
    /// </summary>
    /// <param name="nodeId"></param>
    /// <param name="nextNodeId"></param>
    public async Task BreakConnection(Guid tenantId, int nodeId, int nextNodeId)
    {
        using var scope = _serviceScopeFactory.CreateScope();
        var dbLocator = scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();

        using var db = await dbLocator.LocateDatabase(tenantId);
        // Matches on the exact (node, next node) pair. More than one match makes
        // SingleOrDefaultAsync throw InvalidOperationException.
        var branch = await db.VisitEnrollmentFlowBranches
            .Where(x => x.NodeId == nodeId && x.NextNodeId == nextNodeId)
            .SingleOrDefaultAsync();
        if (branch == null)
        {
            throw new KeyNotFoundException();
        }

        // Only the branch row is removed; both nodes stay.
        db.VisitEnrollmentFlowBranches.Remove(branch);

        await db.SaveChangesAsync();
    }

    /// <summary>
    /// Gets a node by its id
    /// </summary>
    /// <param name="id"></param>
    /// <returns></returns>
    public async Task<VisitEnrollmentNode> GetNode(Guid tenantId, int id)
    {
        using var scope = _serviceScopeFactory.CreateScope();
        var dbLocator = scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();

        using var db = await dbLocator.LocateDatabase(tenantId);
        // Loads every node of the tenant with its fields and its branches' next nodes, then picks
        // the wanted one in memory.
        var nodes = await db.VisitEnrollmentNodes
            .Include(x => x.Fields)
            .Include(x => x.Branches)
            .ThenInclude(x => x.NextNode)
            .ToListAsync();

        // SingleOrDefault returns null when no node has the id, and that null becomes
        // KeyNotFoundException below.
        var node = nodes
            .SingleOrDefault(e => e.Id == id);

        if (node == null)
            throw new KeyNotFoundException();

        return node;
    }


    /// <summary>
    /// Gets a list of nodes that are head of a flow
    /// </summary>
    /// <returns></returns>
    public async Task<List<VisitEnrollmentNode>> GetHeadNodes(Guid tenantId)
    {
        using var scope = _serviceScopeFactory.CreateScope();
        var dbLocator = scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();

        using var db = await dbLocator.LocateDatabase(tenantId);
        // A node counts as a head when some flow's HeadId equals its id. The subquery is part of
        // the same database query.
        var response = await db.VisitEnrollmentNodes
            .Include(x => x.Fields)
            .Include(x => x.Branches)
            .ThenInclude(x => x.NextNode)
            .Include(x => x.Branches)
            .Where(x => db.VisitEnrollmentFlows.Select(y => y.HeadId).Contains(x.Id))
            .ToListAsync();

        return response;
    }

    /// <summary>
    /// Gets all the nodes that not connected to any, any flow or any other node
    /// </summary>
    /// <returns></returns>
    public async Task<List<VisitEnrollmentNode>> GetOrphanNodes(Guid tenantId)
    {
        using var scope = _serviceScopeFactory.CreateScope();
        var dbLocator = scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();

        using var db = await dbLocator.LocateDatabase(tenantId);
        // A node is kept only when no branch points to it and no flow uses it as head. Its own
        // outgoing branches do not matter, so a node that starts a chain but is unreachable still
        // appears.
        var response = await db.VisitEnrollmentNodes
            .Include(x => x.Fields)
            .Include(x => x.Branches)
            .ThenInclude(x => x.NextNode)
            .Include(x => x.Branches)
            .Where(x => !db.VisitEnrollmentFlowBranches
                .Select(y => y.NextNodeId).Contains(x.Id))
            .Where(x => !db.VisitEnrollmentFlows
                .Select(y => y.HeadId).Contains(x.Id))
            .ToListAsync();

        return response;
    }


    /// <summary>
    /// Create a bare minimum node, requires a type and fields, message and title is optional
    /// </summary>
    /// <param name="title"></param>
    /// <param name="message"></param>
    /// <param name="type"></param>
    /// <param name="fieldIds"></param>
    /// <returns></returns>
    public async Task<VisitEnrollmentNode> CreateNode(Guid tenantId, string title, string message, VisitType type,
        List<int> fieldIds)
    {
        using var scope = _serviceScopeFactory.CreateScope();
        var dbLocator = scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();

        using var db = await dbLocator.LocateDatabase(tenantId);
        var node = new VisitEnrollmentNode
        {
            Title = title,
            Message = message,
            Type = type,
            Fields = new List<VisitEnrollmentNodeField>()
        };
        // Ids with no matching field are ignored, so an empty list gives a node with no fields.
        // The query runs when the loop enumerates it, using the same context.
        var fields = db.VisitEnrollmentNodeFields.Where(x => fieldIds.Contains(x.Id));
        foreach (var field in fields)
        {
            // Adding the tracked fields to the node's collection links them to the new node when
            // SaveChanges writes it.
            node.Fields.Add(field);
        }

        db.VisitEnrollmentNodes.Add(node);

        await db.SaveChangesAsync();
        // After SaveChanges the returned node carries the key the database assigned.
        return node;
    }

    /// <summary>
    /// Remove a node from the flow by its id
    /// </summary>
    /// <param name="nodeId"></param>
    public async Task RemoveNode(Guid tenantId, int nodeId)
    {
        using var scope = _serviceScopeFactory.CreateScope();
        var dbLocator = scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();

        using var db = await dbLocator.LocateDatabase(tenantId);
        var node = await db.VisitEnrollmentNodes.FindAsync(nodeId);
        if (node == null)
            throw new KeyNotFoundException();

        db.VisitEnrollmentNodes.Remove(node);

        await db.SaveChangesAsync();
    }

    /// <summary>
    /// Updates a node that already exists with its id
    /// </summary>
    /// <param name="nodeId"></param>
    /// <param name="title"></param>
    /// <param name="msg"></param>
    /// <param name="type"></param>
    public async Task<VisitEnrollmentNode> UpdateNode(Guid tenantId, int nodeId, string title, string msg,
        VisitType type, List<int> fieldIds)
    {
        using var scope = _serviceScopeFactory.CreateScope();
        var dbLocator = scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();

        using var db = await dbLocator.LocateDatabase(tenantId);
        // Fields are loaded with the node, so the current fields can be cleared below.
        var node = await db.VisitEnrollmentNodes
            .Include(x => x.Fields)
            .SingleOrDefaultAsync(x => x.Id == nodeId);
        if (node == null)
            throw new KeyNotFoundException();

        node.Title = title;
        node.Message = msg;
        node.Type = type;

        // An empty id list leaves the node's fields as they are; a non-empty list replaces them.
        if (fieldIds.Any())
        {
            node.Fields.Clear();
            // Only fields with no node or on this node are picked up, so ids of fields attached
            // to another node are dropped from the new set.
            var fields = await db.VisitEnrollmentNodeFields
                .Where(e => fieldIds.Contains(e.Id) && (e.NodeId == null || e.NodeId == nodeId))
                .ToListAsync();
            node.Fields = fields;
        }


        await db.SaveChangesAsync();
        return node;
    }


    /// <summary>
    /// Gets all the fields that a node has
    /// </summary>
    /// <param name="nodeId"></param>
    /// <returns></returns>
    public async Task<List<VisitEnrollmentNodeField>> GetFields(Guid tenantId, int nodeId)
    {
        using var scope = _serviceScopeFactory.CreateScope();
        var dbLocator = scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();

        using var db = await dbLocator.LocateDatabase(tenantId);
        // Filters on the foreign key directly, so an unknown node id gives an empty list rather
        // than an exception.
        return await
            db.VisitEnrollmentNodeFields
                .Where(e => e.NodeId == nodeId)
                .ToListAsync();
    }

    /// <summary>
    /// Gets all fields that doesn't assigned to any node
    /// </summary>
    public async Task<List<VisitEnrollmentNodeField>> GetUnassignedFields(Guid tenantId)
    {
        using var scope = _serviceScopeFactory.CreateScope();
        var dbLocator = scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();

        using var db = await dbLocator.LocateDatabase(tenantId);
        // Fields made by CreateField or detached by RemoveFieldFromNode appear here until they are
        // attached to a node.
        return await
            db.VisitEnrollmentNodeFields
                .Where(e => e.NodeId == null)
                .ToListAsync();
    }


    /// <summary>
    /// Create a field(NOT ASSIGNED TO ANY NODE) requires title, options, and type.(options is depending on the type)
    /// </summary>
    /// <param name="title"></param>
    /// <param name="type"></param>
    /// <returns></returns>
    public async Task<VisitEnrollmentNodeField> CreateField(Guid tenantId, string title, VisitEnrollmentFlowFieldType type,
        bool required, string options)
    {
        using var scope = _serviceScopeFactory.CreateScope();
        var dbLocator = scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();

        using var db = await dbLocator.LocateDatabase(tenantId);
        // The field is created with no node and can later be attached through AddFieldToNode,
        // CreateNode or UpdateNode. A null options value is replaced by a fixed default string.
        var field = db.VisitEnrollmentNodeFields.Add(new VisitEnrollmentNodeField
        {
            Title = title,
            Type = type,
            Required = required,
            Options = options ?? "true,fasle"
        });
        await db.SaveChangesAsync();
        // Add returns an entry whose Entity has its key filled in once SaveChanges completes.
        return field.Entity;
    }

    /// <summary>
    /// Assign a field to a node
    /// </summary>
    /// <param name="nodeId"></param>
    /// <param name="fieldId"></param>
    public async Task AddFieldToNode(Guid tenantId, int nodeId, int fieldId)
    {
        using var scope = _serviceScopeFactory.CreateScope();
        var dbLocator = scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();

        using var db = await dbLocator.LocateDatabase(tenantId);
        var field = await db.VisitEnrollmentNodeFields.FindAsync(fieldId);
        if (field == null)
            throw new KeyNotFoundException();

        // Setting NodeId moves the field even if it already belongs to another node. Whether
        // nodeId exists is not checked here.
        field.NodeId = nodeId;

        await db.SaveChangesAsync();
    }

    /// <summary>
    /// Updates a field
    /// </summary>
    /// <param name="id"></param>
    /// <param name="title"></param>
    /// <param name="type"></param>
    /// <param name="options"></param>
    /// <returns></returns>
    public async Task<VisitEnrollmentNodeField> UpdateField(Guid tenantId, int id, string title, VisitEnrollmentFlowFieldType type,
        bool required, string options)
    {
        using var scope = _serviceScopeFactory.CreateScope();
        var dbLocator = scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();

        using var db = await dbLocator.LocateDatabase(tenantId);
        var field = await db.VisitEnrollmentNodeFields.FindAsync(id);
        if (field == null)
            throw new KeyNotFoundException();

        field.Required = required;
        field.Title = title;
        field.Type = type;
        // Unlike CreateField, a null options value is stored as null here, with no default.
        field.Options = options;

        await db.SaveChangesAsync();
        return field;
    }


    /// <summary>
    /// Removes a field from the node
    /// </summary>
    /// <param name="fieldId"></param>
    public async Task RemoveFieldFromNode(Guid tenantId, int fieldId)
    {
        using var scope = _serviceScopeFactory.CreateScope();
        var dbLocator = scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();

        using var db = await dbLocator.LocateDatabase(tenantId);
        var field = await db.VisitEnrollmentNodeFields.FindAsync(fieldId);
        if (field == null)
            throw new KeyNotFoundException();

        // The field row is kept and only its node link is cleared, so it becomes unassigned and
        // can be reused.
        field.NodeId = null;

        await db.SaveChangesAsync();
    }
}
