/*
 * Turns an administrator session's grants into either a yes/no answer or a narrowed IQueryable, so
 * rows the session may not see are removed before the query reaches the database. Every method
 * builds a PermissionResult from the session and the requested permissions, then reads its
 * GlobalAllow flag, its four id lists and its combined Result flags. When GlobalAllow is set only
 * the deny lists remove rows; otherwise each combination of allow and deny flags maps to one
 * predicate, and a combination that is not listed throws. Most filters first intersect the query
 * with session.PartitionScope when that scope is non-empty, so the permission predicate is ANDed
 * onto it. The generic filters pass member paths as text to System.Linq.Dynamic.Core, while the
 * reader, floor and status filters build expression trees directly.
 */
using System.Linq.Expressions;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.CommonActors;
using ProtectorNet.StatusManager.Abstract;
using LinqKit;
using System.Linq.Dynamic.Core;

namespace ProtectorNet.Db
{
    /// <summary>
    /// Holds only static extension methods and keeps no state, so each call computes a new
    /// PermissionResult from the session it is given.
    /// </summary>
    public static class  PermissionQueryableHelpers
    {


        /// <summary>
        /// Verifica se o usuário possui as permissões necessárias.
        /// Em caso de falha na permissão primária, a permissão subsititua será considerada se estiver configurada
        /// Retorna verdadeiro se o usuário possuir ao menos um escopo de acesso 
        /// </summary>
        public static bool HasPermission(this IAdminSession session, Permissions primaryPermission, Permissions? subsititePermission = null)
        {
            // Any allow scope is enough here: GlobalAllow, or a non-empty PartitionAllow or
            // ActorAllow list. Deny lists are never read, so this answers whether the session can
            // reach anything under the permission, not whether a given item is reachable; the
            // overload taking partitionId and actorId is the one that weighs denials.
            var privileges = new PermissionResult(session, primaryPermission, subsititePermission);
            
            
            if (privileges.GlobalAllow || privileges.PartitionAllow.Count>0 || privileges.ActorAllow.Count>0)
                return true;
            
            return false;
        }

        public static bool HasPermission(this IAdminSession session, int partitionId, Permissions permission)
        {
            // Partition-level check: it passes on GlobalAllow or when partitionId is in
            // PartitionAllow, unless partitionId is in PartitionDeny. Actor grants are ignored, so
            // a session whose only grants are on actors inside partition 4 gets false for partition 4.
            var privileges = new PermissionResult(session, permission);
            
            
            if (!privileges.PartitionDeny.Contains(partitionId) && (privileges.GlobalAllow || privileges.PartitionAllow.Contains(partitionId)))
                return true;
            
            return false;
        }
        
        public static bool HasPermission(this IAdminSession session, int partitionId, int actorId, Permissions permission, Permissions? subsititePermission = null)
        {
            // Denials are tested before any allow, so they win even over GlobalAllow. Example:
            // GlobalAllow true and ActorDeny {7} gives false for actorId 7; actorId 8 in partition
            // 3 with PartitionDeny {3} also gives false; actorId 8 in partition 5 gives true.
            var privileges = new PermissionResult(session, permission, subsititePermission);
            
            if (privileges.ActorDeny.Contains(actorId) || privileges.PartitionDeny.Contains(partitionId) )
                return false;
            
            // With no denial hit, one allow at any level is enough: the whole system, the item's
            // partition, or the item itself.
            if (privileges.GlobalAllow || privileges.PartitionAllow.Contains(partitionId) || privileges.ActorAllow.Contains(actorId))
                return true;
            
            return false;
        }


        public static IQueryable<Partition> FilterPartitionByPermission(this IQueryable<Partition> query,
            IAdminSession session, Permissions primaryPermission, Permissions? subsititePermission = null)
        {
            var privileges = new PermissionResult(session, primaryPermission, subsititePermission, true);
            
            
            // An empty PartitionScope applies no session scope. A non-empty one is applied first,
            // so the permission predicate below can only narrow it further.
            if(session.PartitionScope.Count()>0)
                query = query.Where(e=>session.PartitionScope.Contains(e.Id));

            // Partitions are matched on their own Id, so actor grants never widen this result.
            // Under GlobalAllow only PartitionDeny removes rows. Otherwise any Result containing
            // PartitionAllow keeps exactly the PartitionAllow ids, even when ActorAllow is also
            // set, and Results without PartitionAllow give an empty query through Where(false).
            // Example: PartitionAllow {1,2} and ActorAllow {9} keep partitions 1 and 2 only.
            return privileges.GlobalAllow
                ? privileges.PartitionDeny.Count > 0 ? query.Where(e => !privileges.PartitionDeny.Contains(e.Id)) : query
                : privileges.Result switch
                {
                    PermissionResults.PartitionAllow or
                        PermissionResults.ActorDeny | PermissionResults.PartitionAllow or
                        PermissionResults.ActorAllow | PermissionResults.PartitionAllow or
                        PermissionResults.ActorDeny | PermissionResults.ActorAllow | PermissionResults.PartitionAllow
                        or PermissionResults.PartitionDeny | PermissionResults.PartitionAllow
                        or PermissionResults.ActorDeny | PermissionResults.PartitionDeny | PermissionResults.PartitionAllow
                        or PermissionResults.ActorAllow | PermissionResults.PartitionDeny | PermissionResults.PartitionAllow
                        or PermissionResults.ActorDeny | PermissionResults.ActorAllow | PermissionResults.PartitionDeny | PermissionResults.PartitionAllow => query.Where(e =>
                        privileges.PartitionAllow.Contains(e.Id)),
                    PermissionResults.None
                        or PermissionResults.ActorDeny
                        or PermissionResults.PartitionDeny
                        or PermissionResults.ActorDeny | PermissionResults.PartitionDeny
                        or PermissionResults.ActorAllow
                        or PermissionResults.ActorDeny | PermissionResults.ActorAllow
                        or PermissionResults.ActorAllow | PermissionResults.PartitionDeny
                        or PermissionResults.ActorDeny | PermissionResults.ActorAllow | PermissionResults.PartitionDeny => query.Where(e =>
                        false),
                    _ => throw new InvalidOperationException($"Unknown permission result: {privileges.Result}")

                };
        }

        /// <summary>
        /// Filter for entities that belong to no partition: the only key read from each row is the
        /// one picked by actorSelector, and it is tested against the deny or allow lists.
        /// </summary>
        public static IQueryable<T> FilterGlobalByPermission<T>(this IQueryable<T> query, IAdminSession session,
            Expression<Func<T, int>> actorSelector, Permissions primaryPermission, Permissions? subsititePermission = null)
        {
            
            var privileges = new PermissionResult(session, primaryPermission, subsititePermission, true);
            // The selector is turned into text for Dynamic LINQ: the body of e => e.Id prints as
            // "e.Id", and Substring(2) removes "e.", leaving "Id". This needs a one-letter lambda
            // parameter; with item => item.Id the text would become "em.Id".
            var actorSelectorStr = actorSelector.Body.ToString().Substring(2);

                // @0 in the string refers to the first argument after it, so the id list is passed
                // as a value and not written into the text. Under GlobalAllow only ActorDeny
                // removes rows. Without it, Results holding ActorAllow but not PartitionAllow keep
                // the ActorAllow ids, Results holding PartitionAllow keep every row but the
                // ActorDeny ids, and Results with neither allow flag return nothing.
                return privileges.GlobalAllow
                    ? privileges.ActorDeny.Count > 0 ? query.Where($"!@0.Contains({actorSelectorStr})", privileges.ActorDeny) : query
                    : privileges.Result switch
                    {
                        PermissionResults.ActorAllow or
                            PermissionResults.ActorDeny | PermissionResults.ActorAllow or
                            PermissionResults.ActorAllow | PermissionResults.PartitionDeny or
                            PermissionResults.ActorDeny | PermissionResults.ActorAllow | PermissionResults.PartitionDeny => query.Where(
                            $"@0.Contains({actorSelectorStr})", privileges.ActorAllow),
                        PermissionResults.PartitionAllow or
                            PermissionResults.ActorDeny | PermissionResults.PartitionAllow or
                            PermissionResults.ActorAllow | PermissionResults.PartitionAllow or
                            PermissionResults.ActorDeny | PermissionResults.ActorAllow | PermissionResults.PartitionAllow or
                            PermissionResults.PartitionDeny | PermissionResults.PartitionAllow or
                            PermissionResults.ActorDeny | PermissionResults.PartitionDeny | PermissionResults.PartitionAllow or
                            PermissionResults.ActorAllow | PermissionResults.PartitionDeny | PermissionResults.PartitionAllow or
                            PermissionResults.ActorDeny | PermissionResults.ActorAllow | PermissionResults.PartitionDeny | PermissionResults.PartitionAllow =>
                            privileges.ActorDeny.Count > 0 ? query.Where($"!@0.Contains({actorSelectorStr})", privileges.ActorDeny) : query,
                        PermissionResults.None
                            or PermissionResults.ActorDeny
                            or PermissionResults.PartitionDeny
                            or PermissionResults.ActorDeny | PermissionResults.PartitionDeny => query.Where(e =>
                            false),
                        _ => throw new InvalidOperationException($"Unknown permission result: {privileges.Result}")
                    };
            
        }

        /// <summary>
        /// Takes a whole list of permissions instead of a primary and a substitute; apart from how
        /// PermissionResult is built, its scope step and predicate table match
        /// FilterActorByPermission.
        /// </summary>
        public static IQueryable<T> FilterActorByPermissionWithFailover<T>(this IQueryable<T> query, IAdminSession session,
            Expression<Func<T, int>> partitionSelector, Expression<Func<T, int>> actorSelector,
            params Permissions[] permissions)
            where T : class
        {
            
            // How the permissions in the array are combined is decided inside PermissionResult;
            // the rest of the method reads only its flags and lists.
            var privileges = new PermissionResult(session, permissions);
            // Both selectors lose their first two characters, so they must use a one-letter
            // parameter, as in e => e.Id.
            var actorSelectorStr = actorSelector.Body.ToString().Substring(2);
            var partitionSelectorStr = partitionSelector.Body.ToString().Substring(2);

            // The scope list is bound to @0 and tested against the partition path, so rows outside
            // the session's partitions are dropped before any permission test.
            if(session.PartitionScope.Count()>0)
                query = query.Where("@0.Contains("+partitionSelectorStr + ")", session.PartitionScope);
            
            // Under GlobalAllow the deny lists are subtracted according to which of them are
            // non-empty; with both, a row must avoid both. Example: PartitionDeny {2} and
            // ActorDeny {5} remove (partition 1, id 5) and (2, 6) but keep (1, 6). Without
            // GlobalAllow the switch repeats the table of FilterActorByPermission.
            return privileges.GlobalAllow
                ? privileges.PartitionDeny.Count > 0 && privileges.ActorDeny.Count > 0
                    ? query.Where($"!@0.Contains({partitionSelectorStr}) && !@1.Contains({actorSelectorStr})",
                        privileges
                            .PartitionDeny, privileges.ActorDeny)
                    : privileges.ActorDeny.Count > 0
                        ? query.Where($"!@0.Contains({actorSelectorStr})", privileges.ActorDeny)
                        : privileges.PartitionDeny.Count > 0
                            ? query.Where(
                                $"!@0.Contains({partitionSelectorStr})", privileges.PartitionDeny)
                            : query
                : privileges.Result switch
                {
                    PermissionResults.ActorDeny | PermissionResults.ActorAllow | PermissionResults.PartitionDeny |
                        PermissionResults.PartitionAllow => query.Where(
                            $"(@0.Contains({partitionSelectorStr}) && !@1.Contains({actorSelectorStr})) || (!@2.Contains({partitionSelectorStr}) && @3.Contains({actorSelectorStr}))",
                            privileges.PartitionAllow, privileges.ActorDeny, privileges.PartitionDeny,
                            privileges.ActorAllow),
                    PermissionResults.ActorAllow | PermissionResults.PartitionDeny | PermissionResults.PartitionAllow =>
                        query.Where(
                            $"@0.Contains({partitionSelectorStr}) || (!@1.Contains({partitionSelectorStr}) && @2.Contains({actorSelectorStr}))",
                            privileges.PartitionAllow, privileges.PartitionDeny, privileges.ActorAllow),
                    PermissionResults.ActorDeny | PermissionResults.PartitionAllow or
                        PermissionResults.ActorDeny | PermissionResults.PartitionDeny | PermissionResults.PartitionAllow =>
                        query.Where(
                            $"@0.Contains({partitionSelectorStr}) && !@1.Contains({actorSelectorStr})",
                            privileges
                                .PartitionAllow, privileges.ActorDeny),
                    PermissionResults.ActorDeny | PermissionResults.ActorAllow | PermissionResults.PartitionAllow =>
                        query.Where(
                            $"(@0.Contains({partitionSelectorStr}) && !@1.Contains({actorSelectorStr})) || @2.Contains({actorSelectorStr})",
                            privileges.PartitionAllow, privileges.ActorDeny, privileges.ActorAllow),
                    PermissionResults.ActorDeny | PermissionResults.ActorAllow | PermissionResults.PartitionDeny =>
                        query.Where(
                            $"!@0.Contains({partitionSelectorStr}) && @1.Contains({actorSelectorStr})",
                            privileges
                                .PartitionDeny, privileges.ActorAllow),
                    PermissionResults.ActorAllow | PermissionResults.PartitionAllow => query.Where(
                        $"@0.Contains({partitionSelectorStr}) || @1.Contains({actorSelectorStr})",
                        privileges.PartitionAllow, privileges.ActorAllow),
                    PermissionResults.ActorAllow | PermissionResults.PartitionDeny => query.Where(
                        $"!@0.Contains({partitionSelectorStr}) && @1.Contains({actorSelectorStr})",
                        privileges
                            .PartitionDeny, privileges.ActorAllow),
                    PermissionResults.PartitionAllow or
                        PermissionResults.PartitionDeny | PermissionResults.PartitionAllow => query.Where(
                            $"@0.Contains({partitionSelectorStr})",
                            privileges.PartitionAllow),
                    PermissionResults.ActorAllow or
                        PermissionResults.ActorDeny | PermissionResults.ActorAllow =>
                        query.Where($"@0.Contains({actorSelectorStr})", privileges.ActorAllow),
                    PermissionResults.None
                        or PermissionResults.ActorDeny
                        or PermissionResults.PartitionDeny
                        or PermissionResults.ActorDeny | PermissionResults.PartitionDeny => query.Where(e =>
                        false),
                    _ => throw new InvalidOperationException($"Unknown permission result: {privileges.Result}")
                };
            
        }
        
        /// <summary>
        /// Aplica filtro na query de acordo com as permissões do usuário.
        /// </summary>
        /// <param name="session">Sessão do usuário que fará a requisição</param>
        /// <param name="partitionSelector">Seletor da partição - ex: f=>f.PartitionId</param>
        /// <param name="actorSelector">Seletor do ator - ex: f=>f.Id</param>
        /// <param name="primaryPermission">Permissão necessária para a operação</param>
        /// <param name="subsititePermission">Permissão de backup necessária para a operação</param>
        /// <typeparam name="T">Tipo do ator gerenciado pelo usuário</typeparam>

        public static IQueryable<T> FilterActorByPermission<T>(this IQueryable<T> query, IAdminSession session,
            Expression<Func<T, int>> partitionSelector, Expression<Func<T, int>> actorSelector, Permissions primaryPermission, Permissions? subsititePermission = null) where T : class
        {
            // In the switch below an actor grant reaches past the partition grants but not past a
            // partition denial, and an actor denial only removes rows that came in through a
            // partition grant. Every case follows (PartitionAllow and not ActorDeny) or (not
            // PartitionDeny and ActorAllow), with the terms of absent lists dropped. Example with
            // all four lists: PartitionAllow {1}, ActorDeny {5}, PartitionDeny {2}, ActorAllow {9}
            // hide (partition 1, id 5) and (2, 9) and show (1, 6) and (3, 9).
            var privileges = new PermissionResult(session, primaryPermission, subsititePermission);
            // Turns e => e.Id into "Id"; a longer parameter name would leave part of itself in the
            // text.
            var actorSelectorStr = actorSelector.Body.ToString().Substring(2);
            // e => e.PartitionId gives "PartitionId"; e => e.ParentPanel.PartitionId gives
            // "ParentPanel.PartitionId".
            var partitionSelectorStr = partitionSelector.Body.ToString().Substring(2);

            // The scope filter uses the partition path as it stands here, before the Elevator
            // replacement below.
            if(session.PartitionScope.Count()>0)
                query = query.Where("@0.Contains("+partitionSelectorStr + ")", session.PartitionScope);

            // Only when T is Elevator and the path text is exactly this string is the text
            // replaced. The new path is used by every permission predicate that follows, while the
            // scope filter above has already used the original path.
            if ((partitionSelectorStr == "ParentPanel.Parent.PartitionId") && typeof (T) == typeof(Elevator))
            {
                partitionSelectorStr = "ParentPanel.Parentl.PartitionId";
            }
            
            // Under GlobalAllow only the deny lists remove rows, tested in the order both, actor
            // only, partition only; checking a single list first would let rows of a denied
            // partition through whenever ActorDeny is also non-empty.
            return privileges.GlobalAllow
                ? privileges.PartitionDeny.Count > 0 && privileges.ActorDeny.Count > 0
                    ? query.Where($"!@0.Contains({partitionSelectorStr}) && !@1.Contains({actorSelectorStr})",
                        privileges
                            .PartitionDeny, privileges.ActorDeny)
                    : privileges.ActorDeny.Count > 0
                        ? query.Where($"!@0.Contains({actorSelectorStr})", privileges.ActorDeny)
                        : privileges.PartitionDeny.Count > 0
                            ? query.Where(
                                $"!@0.Contains({partitionSelectorStr})", privileges.PartitionDeny)
                            : query
                : privileges.Result switch
                {
                    PermissionResults.ActorDeny | PermissionResults.ActorAllow | PermissionResults.PartitionDeny |
                        PermissionResults.PartitionAllow => query.Where(
                            $"(@0.Contains({partitionSelectorStr}) && !@1.Contains({actorSelectorStr})) || (!@2.Contains({partitionSelectorStr}) && @3.Contains({actorSelectorStr}))",
                            privileges.PartitionAllow, privileges.ActorDeny, privileges.PartitionDeny,
                            privileges.ActorAllow),
                    PermissionResults.ActorAllow | PermissionResults.PartitionDeny | PermissionResults.PartitionAllow =>
                        query.Where(
                            $"@0.Contains({partitionSelectorStr}) || (!@1.Contains({partitionSelectorStr}) && @2.Contains({actorSelectorStr}))",
                            privileges.PartitionAllow, privileges.PartitionDeny, privileges.ActorAllow),
                    PermissionResults.ActorDeny | PermissionResults.PartitionAllow or
                        PermissionResults.ActorDeny | PermissionResults.PartitionDeny | PermissionResults.PartitionAllow =>
                        query.Where(
                            $"@0.Contains({partitionSelectorStr}) && !@1.Contains({actorSelectorStr})",
                            privileges
                                .PartitionAllow, privileges.ActorDeny),
                    PermissionResults.ActorDeny | PermissionResults.ActorAllow | PermissionResults.PartitionAllow =>
                        query.Where(
                            $"(@0.Contains({partitionSelectorStr}) && !@1.Contains({actorSelectorStr})) || @2.Contains({actorSelectorStr})",
                            privileges.PartitionAllow, privileges.ActorDeny, privileges.ActorAllow),
                    PermissionResults.ActorDeny | PermissionResults.ActorAllow | PermissionResults.PartitionDeny =>
                        query.Where(
                            $"!@0.Contains({partitionSelectorStr}) && @1.Contains({actorSelectorStr})",
                            privileges
                                .PartitionDeny, privileges.ActorAllow),
                    PermissionResults.ActorAllow | PermissionResults.PartitionAllow => query.Where(
                        $"@0.Contains({partitionSelectorStr}) || @1.Contains({actorSelectorStr})",
                        privileges.PartitionAllow, privileges.ActorAllow),
                    PermissionResults.ActorAllow | PermissionResults.PartitionDeny => query.Where(
                        $"!@0.Contains({partitionSelectorStr}) && @1.Contains({actorSelectorStr})",
                        privileges
                            .PartitionDeny, privileges.ActorAllow),
                    PermissionResults.PartitionAllow or
                        PermissionResults.PartitionDeny | PermissionResults.PartitionAllow => query.Where(
                            $"@0.Contains({partitionSelectorStr})",
                            privileges.PartitionAllow),
                    PermissionResults.ActorAllow or
                        PermissionResults.ActorDeny | PermissionResults.ActorAllow =>
                        query.Where($"@0.Contains({actorSelectorStr})", privileges.ActorAllow),
                    PermissionResults.None
                        or PermissionResults.ActorDeny
                        or PermissionResults.PartitionDeny
                        or PermissionResults.ActorDeny | PermissionResults.PartitionDeny => query.Where(e =>
                        false),
                    _ => throw new InvalidOperationException($"Unknown permission result: {privileges.Result}")
                };
        }

        
        /// <summary>
        /// For rows that may or may not belong to a partition: a partition value of 0 is treated as
        /// owned by none and passes both the scope test and the partition-allow test.
        /// </summary>
        public static IQueryable<T> FilterGlobalWithPartitionByPermission<T>(this IQueryable<T> query, IAdminSession session,
            Expression<Func<T, int>> partitionSelector, Expression<Func<T, int>> actorSelector, Permissions primaryPermission, Permissions? subsititePermission = null)
        {
            var privileges = new PermissionResult(session, primaryPermission, subsititePermission, true);
            var actorSelectorStr = actorSelector.Body.ToString().Substring(2);
            string partitionSelectorStr = null;
            // A null partitionSelector leaves the text null; the partition-allow case below then
            // returns the query without a partition filter.
            if(partitionSelector!=null)
                partitionSelectorStr = partitionSelector.Body.ToString().Substring(2);

            // Rows whose partition key is 0 skip the scope test. Example: scope {4} keeps rows
            // with partition 0 or 4 and drops partition 3.
            if(session.PartitionScope.Count()>0)
                query = query.Where(partitionSelectorStr+" == 0 || @0.Contains("+partitionSelectorStr + ")", session.PartitionScope);
            // Under GlobalAllow only ActorDeny removes rows. Without it, ActorAllow-only Results
            // keep the allowed ids, Results with PartitionAllow keep partition 0 plus the
            // PartitionAllow ids, and Results with neither allow flag return nothing.
            return privileges.GlobalAllow
                ? privileges.ActorDeny.Count > 0 ? query.Where($"!@0.Contains({actorSelectorStr})", privileges.ActorDeny) : query
                : privileges.Result switch
                {
                    PermissionResults.ActorAllow or
                        PermissionResults.ActorDeny | PermissionResults.ActorAllow => query.Where(
                        $"@0.Contains({actorSelectorStr})", privileges.ActorAllow),
                    PermissionResults.PartitionAllow or
                        PermissionResults.ActorDeny | PermissionResults.PartitionAllow or
                        PermissionResults.ActorAllow | PermissionResults.PartitionAllow or
                        PermissionResults.PartitionDeny | PermissionResults.PartitionAllow => partitionSelectorStr!=null ? query.Where(
                        $"{partitionSelectorStr} == 0 || @0.Contains({partitionSelectorStr})", privileges.PartitionAllow) : query,
                    PermissionResults.None
                        or PermissionResults.ActorDeny
                        or PermissionResults.PartitionDeny => query.Where(e =>
                        false),
                    _ => throw new InvalidOperationException($"Unknown permission result: {privileges.Result}")
                };
        }
        
        
        public static IQueryable<StatusDevice> FilterStatusDevicesByPermission(this IQueryable<StatusDevice> query,
            IAdminSession session, Permissions? substitutePermission = null)
        {
            // Each status category is checked against its own combined permission flags, and the
            // clauses built per category are ORed. The same substitutePermission is paired with
            // both categories.
            var scopes = new Dictionary<StatusEntityCategory, Permissions>
                { { StatusEntityCategory.Camera, Permissions.View_Cameras | Permissions.View_Cameras } , { StatusEntityCategory.Panel, Permissions.View_Status }};
            
            
            // Starts as false so that each Or can only add rows; if no category adds a clause, the
            // final Where returns nothing.
            var queryStatements = PredicateBuilder.New<StatusDevice>(false);
            
            // The scope filter comes before the IsSysAdmin return, so system administrators are
            // limited by PartitionScope too.
            if(session.PartitionScope.Count()>0)
                query = query.Where(e=>session.PartitionScope.Contains(e.PartitionId));
            
            // System administrators skip every permission check and see all rows left by the scope
            // filter.
            if (session.IsSysAdmin) return query;

            foreach (var scope in scopes)
            {
                // A new PermissionResult is built for each category from that category's flags and
                // the shared substitute.
                var privileges = new PermissionResult(session, scope.Value, substitutePermission);
                var category = scope.Key;
                // A switch on the bool with when guards: the guarded true cases are tried in
                // order, so the case with both deny lists must come before the single-list cases,
                // or a row in a denied partition would pass whenever ActorDeny is also non-empty.
                switch (privileges.GlobalAllow)
                {
                    case true when privileges.PartitionDeny.Count>0 && privileges.ActorDeny.Count>0 :
                        // Example for the Devices category with PartitionDeny {2} and ActorDeny
                        // {5}: a device row in partition 1 with id 5 is excluded, one in partition
                        // 1 with id 6 is kept.
                        queryStatements = queryStatements.Or(e => e.Category == category && !privileges.PartitionDeny.Contains(e.PartitionId) && !privileges.ActorDeny.Contains(e.Id));
                        break;
                    case true when privileges.ActorDeny.Count>0 :
                        queryStatements = queryStatements.Or(e =>e.Category == category && !privileges.ActorDeny.Contains(e.Id));
                        break;
                    case true when privileges.PartitionDeny.Count>0:
                        queryStatements = queryStatements.Or(e =>e.Category == category &&  !privileges.PartitionDeny.Contains(e.PartitionId));
                        break;
                    case true :
                        queryStatements = queryStatements.Or(e => e.Category == category);
                        break;
                    default:
                        // Same predicate table as FilterActorByPermission, with each clause also
                        // requiring the row's category; e.PartitionId is the partition key and
                        // e.Id the actor key.
                        switch (privileges.Result)
                        {
                            case PermissionResults.ActorDeny | PermissionResults.ActorAllow | PermissionResults.PartitionDeny |
                                PermissionResults.PartitionAllow:
                                queryStatements = queryStatements.Or(e => e.Category == category && ( ( privileges.PartitionAllow.Contains(e.PartitionId) && !privileges.ActorDeny.Contains(e.Id) ) || ( !privileges.PartitionDeny.Contains(e.PartitionId) && privileges.ActorAllow.Contains(e.Id) ) ));
                                break;
                            case PermissionResults.ActorAllow | PermissionResults.PartitionDeny | PermissionResults.PartitionAllow:
                                queryStatements = queryStatements.Or(e => e.Category == category && ( privileges.PartitionAllow.Contains(e.PartitionId) || ( !privileges.PartitionDeny.Contains(e.PartitionId) && privileges.ActorAllow.Contains(e.Id) ) ));
                                break;
                            case PermissionResults.ActorDeny | PermissionResults.PartitionAllow:
                            case PermissionResults.ActorDeny | PermissionResults.PartitionDeny | PermissionResults.PartitionAllow:
                                queryStatements = queryStatements.Or(e => e.Category == category && ( privileges.PartitionAllow.Contains(e.PartitionId) && !privileges.ActorDeny.Contains(e.Id) ));
                                break;
                            case PermissionResults.ActorDeny | PermissionResults.ActorAllow | PermissionResults.PartitionAllow:
                                queryStatements = queryStatements.Or(e => e.Category == category && ( ( privileges.PartitionAllow.Contains(e.PartitionId) && !privileges.ActorDeny.Contains(e.Id) ) || privileges.ActorAllow.Contains(e.Id) ));
                                break;
                            case PermissionResults.ActorDeny | PermissionResults.ActorAllow | PermissionResults.PartitionDeny:
                                queryStatements = queryStatements.Or(e => e.Category == category && ( !privileges.PartitionDeny.Contains(e.PartitionId) && privileges.ActorAllow.Contains(e.Id) ));
                                break;
                            case PermissionResults.ActorAllow | PermissionResults.PartitionAllow:
                                queryStatements = queryStatements.Or(e => e.Category == category && ( privileges.PartitionAllow.Contains(e.PartitionId) || privileges.ActorAllow.Contains(e.Id) ));
                                break;
                            case PermissionResults.ActorAllow | PermissionResults.PartitionDeny:
                                queryStatements = queryStatements.Or(e => e.Category == category && ( !privileges.PartitionDeny.Contains(e.PartitionId) && privileges.ActorAllow.Contains(e.Id) ));
                                break;
                            case PermissionResults.PartitionAllow or
                                PermissionResults.PartitionDeny | PermissionResults.PartitionAllow:
                                queryStatements = queryStatements.Or(e => e.Category == category && ( privileges.PartitionAllow.Contains(e.PartitionId) ));
                                break;
                            case PermissionResults.ActorAllow or
                                PermissionResults.ActorDeny | PermissionResults.ActorAllow:
                                queryStatements = queryStatements.Or(e => e.Category == category && ( privileges.ActorAllow.Contains(e.Id) ));
                                break;
                            // The clause is always false, so ORing it leaves the predicate built
                            // so far unchanged and this category adds no rows.
                            case PermissionResults.None
                                or PermissionResults.ActorDeny
                                or PermissionResults.PartitionDeny or PermissionResults.ActorDeny | PermissionResults.PartitionDeny:
                                queryStatements = queryStatements.Or(e => e.Category == category && ( false ));
                                break;
                            default:
                                // Any flag combination not listed above stops the query instead of
                                // returning an unchecked set.
                                throw new InvalidOperationException($"Unknown permission result: {privileges.Result}");
                        }
                        break;
                }
            }
            // All category clauses reach the database as one predicate in a single Where.
            return query.Where(queryStatements);
        }
        
        /// <summary>
        /// A reader is filtered by the doors it serves: its partition comes from its panel, and its
        /// actor identity from the door on either side. It counts as denied when either door's Id
        /// is in ActorDeny and as allowed when either door's Id is in ActorAllow.
        /// </summary>
        public static IQueryable<Reader> FilterDoorReaderByPermission(this IQueryable<Reader> query,
            IAdminSession session, Permissions primaryPermission, Permissions? substitutePermission = null)
        {
            // A null door gives false to both the deny test and the allow test, so a reader with
            // no doors is never actor-denied and is shown only through a partition grant or
            // GlobalAllow.
            var privileges = new PermissionResult(session, primaryPermission, substitutePermission);
            
            // The scope is checked against the panel's partition, not against the doors'
            // partitions.
            if(session.PartitionScope.Count()>0)
                query = query.Where(e=>session.PartitionScope.Contains(e.ParentPanel.PartitionId));

            // Example under GlobalAllow with ActorDeny {10}: a reader with OutsideDoor 10 and
            // InsideDoor 11 is hidden, because one denied side is enough. Without GlobalAllow the
            // switch follows the table of FilterActorByPermission, with the door test in place of
            // the actor id.
            return privileges.GlobalAllow
                ? // pode tudo
                privileges.PartitionDeny.Count > 0 && privileges.ActorDeny.Count > 0 ?
                    // tem partições negadas e atores negados
                    query.Where(e => !privileges.PartitionDeny.Contains(e.ParentPanel.PartitionId) &&
                                     !(  (e.OutsideDoor != null && privileges.ActorDeny.Contains(e.OutsideDoor.Id)) ||
                                         (e.InsideDoor != null && privileges.ActorDeny.Contains(e.InsideDoor.Id))) ) :
                    // nao tem particoes mas tem atores negados
                    privileges.ActorDeny.Count > 0 ?
                        // tem atores negados
                        query.Where(e =>
                            !((e.OutsideDoor != null && privileges.ActorDeny.Contains(e.OutsideDoor.Id)) ||
                              (e.InsideDoor != null && privileges.ActorDeny.Contains(e.InsideDoor.Id)))):
                        // nao tem atores negados
                        privileges.PartitionDeny.Count>0 ?
                            // tem partições negadas
                            query.Where(e => !privileges.PartitionDeny.Contains(e.ParentPanel.PartitionId)) 
                            // nao tem parições negadas
                            : query
                : // nao pode tudo
                privileges.Result switch
                {   // com acesso a parição e ator + nega partição+ nega ator
                    PermissionResults.ActorDeny | PermissionResults.ActorAllow | PermissionResults.PartitionDeny |
                        PermissionResults.PartitionAllow => query.Where(e =>
                        ( privileges.PartitionAllow.Contains(e.ParentPanel.PartitionId) &&
                        !((e.OutsideDoor != null && privileges.ActorDeny.Contains(e.OutsideDoor.Id)) ||
                          (e.InsideDoor != null && privileges.ActorDeny.Contains(e.InsideDoor.Id))))
                                         || ( !privileges.PartitionDeny.Contains(e.ParentPanel.PartitionId) &&
                        ( (e.OutsideDoor != null && privileges.ActorAllow.Contains(e.OutsideDoor.Id)) ||
                          (e.InsideDoor != null && privileges.ActorAllow.Contains(e.InsideDoor.Id))) )),
                    // com acesso a partição e ator + nega partição
                    PermissionResults.ActorAllow | PermissionResults.PartitionDeny | PermissionResults.PartitionAllow =>
                        query.Where(e =>
                        (privileges.PartitionAllow.Contains(e.ParentPanel.PartitionId) ||
                         (!privileges.PartitionDeny.Contains(e.ParentPanel.PartitionId) &&
                         ((e.OutsideDoor != null && privileges.ActorAllow.Contains(e.OutsideDoor.Id)) ||
                           (e.InsideDoor != null && privileges.ActorAllow.Contains(e.InsideDoor.Id)))))),
                    // nega ator
                    PermissionResults.ActorDeny | PermissionResults.PartitionAllow or
                        PermissionResults.ActorDeny | PermissionResults.PartitionDeny | PermissionResults.PartitionAllow =>
                        query.Where(e =>
                        ( privileges.PartitionAllow.Contains(e.ParentPanel.PartitionId) &&
                        !((e.OutsideDoor != null && privileges.ActorDeny.Contains(e.OutsideDoor.Id)) ||
                          (e.InsideDoor != null && privileges.ActorDeny.Contains(e.InsideDoor.Id))))),
                    PermissionResults.ActorDeny | PermissionResults.ActorAllow | PermissionResults.PartitionAllow =>
                        query.Where(e =>
                        ( privileges.PartitionAllow.Contains(e.ParentPanel.PartitionId) &&
                        !((e.OutsideDoor != null && privileges.ActorDeny.Contains(e.OutsideDoor.Id)) ||
                          (e.InsideDoor != null && privileges.ActorDeny.Contains(e.InsideDoor.Id))) )
                                         || ( (e.OutsideDoor != null && privileges.ActorAllow.Contains(e.OutsideDoor.Id)) ||
                                              (e.InsideDoor != null && privileges.ActorAllow.Contains(e.InsideDoor.Id))) ),
                    PermissionResults.ActorDeny | PermissionResults.ActorAllow | PermissionResults.PartitionDeny =>
                        query.Where(e =>
                        ( !privileges.PartitionDeny.Contains(e.ParentPanel.PartitionId) &&
                        ( (e.OutsideDoor != null && privileges.ActorAllow.Contains(e.OutsideDoor.Id)) ||
                          (e.InsideDoor != null && privileges.ActorAllow.Contains(e.InsideDoor.Id))) )),
                    PermissionResults.ActorAllow | PermissionResults.PartitionAllow => query.Where(e =>
                        (privileges.PartitionAllow.Contains(e.ParentPanel.PartitionId) ||
                         ((e.OutsideDoor != null && privileges.ActorAllow.Contains(e.OutsideDoor.Id)) ||
                           (e.InsideDoor != null && privileges.ActorAllow.Contains(e.InsideDoor.Id))))),
                    PermissionResults.ActorAllow | PermissionResults.PartitionDeny => query.Where(e =>
                        (!privileges.PartitionDeny.Contains(e.ParentPanel.PartitionId) &&
                         ((e.OutsideDoor != null && privileges.ActorAllow.Contains(e.OutsideDoor.Id)) ||
                           (e.InsideDoor != null && privileges.ActorAllow.Contains(e.InsideDoor.Id))))),
                    PermissionResults.PartitionAllow or
                        PermissionResults.PartitionDeny | PermissionResults.PartitionAllow => query.Where(e =>
                        privileges.PartitionAllow.Contains(e.ParentPanel.PartitionId)),
                    PermissionResults.ActorAllow or
                        PermissionResults.ActorDeny | PermissionResults.ActorAllow =>
                        query.Where(e => ( (e.OutsideDoor != null && privileges.ActorAllow.Contains(e.OutsideDoor.Id)) ||
                                           (e.InsideDoor != null && privileges.ActorAllow.Contains(e.InsideDoor.Id)))),
                    // nao tem escopo
                    PermissionResults.None
                        or PermissionResults.ActorDeny
                        or PermissionResults.PartitionDeny
                        or PermissionResults.ActorDeny | PermissionResults.PartitionDeny => query.Where(e => false),
                    _ => throw new InvalidOperationException($"Unknown permission result: {privileges.Result}")
                };
        }
        
        
        /// <summary>
        /// Same table as the door reader filter, but the reader's actor identity is the Id of its
        /// Elevator, with one key per reader instead of two doors.
        /// </summary>
        public static IQueryable<Reader> FilterElevatorReaderByPermission(this IQueryable<Reader> query,
            IAdminSession session, Permissions primaryPermission, Permissions? substitutePermission = null)
        {
            var privileges = new PermissionResult(session, primaryPermission, substitutePermission);
            
            // As for door readers, the scope is checked against the partition of the reader's
            // panel.
            if(session.PartitionScope.Count()>0)
                query = query.Where(e=>session.PartitionScope.Contains(e.ParentPanel.PartitionId));

            // Example with PartitionAllow {1} and ActorDeny {8} and no GlobalAllow: a reader on a
            // panel in partition 1 is shown unless its elevator's Id is 8; a reader on a panel in
            // partition 2 is hidden.
            return privileges.GlobalAllow
                ? // pode tudo
                privileges.PartitionDeny.Count > 0 && privileges.ActorDeny.Count > 0 ?
                    // tem partições negadas e atores negados
                    query.Where(e =>
                        !privileges.PartitionDeny.Contains(e.ParentPanel.PartitionId) && !privileges.ActorDeny.Contains(e.Elevator.Id)) :
                    // nao tem particoes mas tem atores negados
                    privileges.ActorDeny.Count > 0 ?
                        // tem atores negados
                        query.Where(e => !privileges.ActorDeny.Contains(e.Elevator.Id)):
                        // nao tem atores negados
                        privileges.PartitionDeny.Count>0 ?
                            // tem partições negadas
                            query.Where(e => !privileges.PartitionDeny.Contains(e.ParentPanel.PartitionId)) 
                            // nao tem parições negadas
                            : query
                :// nao pode tudo
                privileges.Result switch
                {   // com acesso a parição e ator + nega partição+ nega ator
                    PermissionResults.ActorDeny | PermissionResults.ActorAllow | PermissionResults.PartitionDeny |
                        PermissionResults.PartitionAllow => query.Where(e =>
                        ( privileges.PartitionAllow.Contains(e.ParentPanel.PartitionId) && !privileges.ActorDeny.Contains(e.Elevator.Id))
                                         || ( !privileges.PartitionDeny.Contains(e.ParentPanel.PartitionId) &&
                                              privileges.ActorAllow.Contains(e.Elevator.Id)) ),
                    // com acesso a partição e ator + nega partição
                    PermissionResults.ActorAllow | PermissionResults.PartitionDeny | PermissionResults.PartitionAllow =>
                        query.Where(e =>
                        (privileges.PartitionAllow.Contains(e.ParentPanel.PartitionId) ||
                         (!privileges.PartitionDeny.Contains(e.ParentPanel.PartitionId) &&
                          privileges.ActorAllow.Contains(e.Elevator.Id)))),
                    // nega ator
                    PermissionResults.ActorDeny | PermissionResults.PartitionAllow or
                        PermissionResults.ActorDeny | PermissionResults.PartitionDeny | PermissionResults.PartitionAllow =>
                        query.Where(e =>
                        ( privileges.PartitionAllow.Contains(e.ParentPanel.PartitionId) &&
                        !privileges.ActorDeny.Contains(e.Elevator.Id))),
                    PermissionResults.ActorDeny | PermissionResults.ActorAllow | PermissionResults.PartitionAllow =>
                        query.Where(e =>
                        ( privileges.PartitionAllow.Contains(e.ParentPanel.PartitionId) &&
                        !privileges.ActorDeny.Contains(e.Elevator.Id))
                                         ||  privileges.ActorAllow.Contains(e.Elevator.Id) ),
                    PermissionResults.ActorDeny | PermissionResults.ActorAllow | PermissionResults.PartitionDeny =>
                        query.Where(e =>
                        ( !privileges.PartitionDeny.Contains(e.ParentPanel.PartitionId) &&
                          privileges.ActorAllow.Contains(e.Elevator.Id) )),
                    PermissionResults.ActorAllow | PermissionResults.PartitionAllow => query.Where(e =>
                        (privileges.PartitionAllow.Contains(e.ParentPanel.PartitionId) ||
                          privileges.ActorAllow.Contains(e.Elevator.Id))),
                    PermissionResults.ActorAllow | PermissionResults.PartitionDeny => query.Where(e =>
                        (!privileges.PartitionDeny.Contains(e.ParentPanel.PartitionId) &&
                          privileges.ActorAllow.Contains(e.Elevator.Id))),
                    PermissionResults.PartitionAllow or
                        PermissionResults.PartitionDeny | PermissionResults.PartitionAllow => query.Where(e =>
                        privileges.PartitionAllow.Contains(e.ParentPanel.PartitionId)),
                    PermissionResults.ActorAllow or
                        PermissionResults.ActorDeny | PermissionResults.ActorAllow =>
                        query.Where(e => privileges.ActorAllow.Contains(e.Elevator.Id) ),
                    // nao tem escopo
                    PermissionResults.None
                        or PermissionResults.ActorDeny
                        or PermissionResults.PartitionDeny
                        or PermissionResults.ActorDeny | PermissionResults.PartitionDeny => query.Where(e => false),
                    _ => throw new InvalidOperationException($"Unknown permission result: {privileges.Result}")
                };
        }
        /// <summary>
        /// A floor is filtered through its Parent: the partition is Parent.ParentPanel.PartitionId
        /// and the actor tested in the switch is Parent.Id, so a grant or denial on the parent
        /// covers all of its floors.
        /// </summary>
        public static IQueryable<Floor> FilterFloorByPermission(this IQueryable<Floor> query,
            IAdminSession session, Permissions primaryPermission, Permissions? substitutePermission = null)
        {
            var privileges = new PermissionResult(session, primaryPermission, substitutePermission);
            
            // The scope follows the same path through the parent's panel, so floors whose parent's
            // panel lies outside the scope are dropped.
            if(session.PartitionScope.Count()>0)
                query = query.Where(e=>session.PartitionScope.Contains(e.Parent.ParentPanel.PartitionId));

            // Example under GlobalAllow with ActorDeny {3}: every floor whose parent key is 3 is
            // hidden, and with PartitionDeny {2} also every floor whose parent's panel is in
            // partition 2.
            return privileges.GlobalAllow
                ? // pode tudo
                privileges.PartitionDeny.Count > 0 && privileges.ActorDeny.Count > 0 ?
                    // tem partições negadas e atores negados
                    query.Where(e =>
                        !privileges.PartitionDeny.Contains(e.Parent.ParentPanel.PartitionId) && !privileges.ActorDeny.Contains(e.ParentlId)) :
                    // nao tem particoes mas tem atores negados
                    privileges.ActorDeny.Count > 0 ?
                        // tem atores negados
                        query.Where(e => !privileges.ActorDeny.Contains(e.ParentlId)):
                        // nao tem atores negados
                        privileges.PartitionDeny.Count>0 ?
                            // tem partições negadas
                            query.Where(e => !privileges.PartitionDeny.Contains(e.Parent.ParentPanel.PartitionId)) 
                            // nao tem parições negadas
                            : query
                : // nao pode tudo
                privileges.Result switch
                {   // com acesso a parição e ator + nega partição+ nega ator
                    PermissionResults.ActorDeny | PermissionResults.ActorAllow | PermissionResults.PartitionDeny |
                        PermissionResults.PartitionAllow => query.Where(e =>
                        ( privileges.PartitionAllow.Contains(e.Parent.ParentPanel.PartitionId) &&!privileges.ActorDeny.Contains(e.Parent.Id))
                                         || ( !privileges.PartitionDeny.Contains(e.Parent.ParentPanel.PartitionId) &&privileges.ActorAllow.Contains(e.Parent.Id))),
                    // com acesso a partição e ator + nega partição
                    PermissionResults.ActorAllow | PermissionResults.PartitionDeny | PermissionResults.PartitionAllow =>
                        query.Where(e =>
                        (privileges.PartitionAllow.Contains(e.Parent.ParentPanel.PartitionId) ||  (!privileges.PartitionDeny.Contains(e.Parent.ParentPanel.PartitionId) && privileges.ActorAllow.Contains(e.Parent.Id)))),
                    // nega ator
                    PermissionResults.ActorDeny | PermissionResults.PartitionAllow or
                        PermissionResults.ActorDeny | PermissionResults.PartitionDeny | PermissionResults.PartitionAllow =>
                        query.Where(e =>
                        ( privileges.PartitionAllow.Contains(e.Parent.ParentPanel.PartitionId) && !(e.Parent != null && privileges.ActorDeny.Contains(e.Parent.Id)))),
                    PermissionResults.ActorDeny | PermissionResults.ActorAllow | PermissionResults.PartitionAllow =>
                        query.Where(e =>
                        ( privileges.PartitionAllow.Contains(e.Parent.ParentPanel.PartitionId) && !privileges.ActorDeny.Contains(e.Parent.Id))
                                         ||  privileges.ActorAllow.Contains(e.Parent.Id) ),
                    PermissionResults.ActorDeny | PermissionResults.ActorAllow | PermissionResults.PartitionDeny =>
                        query.Where(e =>
                        ( !privileges.PartitionDeny.Contains(e.Parent.ParentPanel.PartitionId) && privileges.ActorAllow.Contains(e.Parent.Id) )),
                    PermissionResults.ActorAllow | PermissionResults.PartitionAllow => query.Where(e =>
                        (privileges.PartitionAllow.Contains(e.Parent.ParentPanel.PartitionId) || privileges.ActorAllow.Contains(e.Parent.Id))),
                    PermissionResults.ActorAllow | PermissionResults.PartitionDeny => query.Where(e =>
                        (!privileges.PartitionDeny.Contains(e.Parent.ParentPanel.PartitionId) && privileges.ActorAllow.Contains(e.Parent.Id))),
                    PermissionResults.PartitionAllow or
                        PermissionResults.PartitionDeny | PermissionResults.PartitionAllow => query.Where(e =>
                        privileges.PartitionAllow.Contains(e.Parent.ParentPanel.PartitionId)),
                    PermissionResults.ActorAllow or
                        PermissionResults.ActorDeny | PermissionResults.ActorAllow =>
                        query.Where(e => privileges.ActorAllow.Contains(e.Parent.Id) ),
                    // nao tem escopo
                    PermissionResults.None
                        or PermissionResults.ActorDeny
                        or PermissionResults.PartitionDeny
                        or PermissionResults.ActorDeny | PermissionResults.PartitionDeny => query.Where(e => false),
                    _ => throw new InvalidOperationException($"Unknown permission result: {privileges.Result}")
                };
        }

        public static IQueryable<Administrator> FilterAdministratorsByPermission(this IQueryable<Administrator> query,
            IAdminSession session, Permissions primaryPermission, Permissions? substitutePermission = null)
        {
            //Administrators sao sempre acessiveis porque nao pertencem hierarquicamente a um sistema
            return query;
        }
     
        
        /// <summary>
        /// Custom fields with no partition get 0 from GetValueOrDefault, and
        /// FilterGlobalWithPartitionByPermission lets partition 0 through its scope and
        /// partition-allow tests, so such fields stay visible while ActorDeny still applies to
        /// their Id.
        /// </summary>
        public static IQueryable<UserDescriptionField> FilterCustomFieldsByPartition(this IQueryable<UserDescriptionField> query,
            IAdminSession session, Permissions primaryPermission, Permissions? substitutePermission = null)
        {
            return query.FilterGlobalWithPartitionByPermission(session,
                a => a.PartitionId.GetValueOrDefault(), a => a.Id, primaryPermission, substitutePermission);
        }
        
        /// <summary>
        /// Overload for IActor types, where the actor key is always Id; the one-letter parameter e
        /// fits the Substring(2) used by the text form.
        /// </summary>
        public static IQueryable<T> FilterGlobalByPermission<T>(this IQueryable<T> query, IAdminSession session,
            Permissions primaryPermission, Permissions? substitutePermission = null) where T : class, IActor
        {
            return query.FilterGlobalByPermission(session,
                e => e.Id, primaryPermission, substitutePermission);
        }

        public static IQueryable<T> FilterActorByPermissionWithFailover<T>(this IQueryable<T> query,
            IAdminSession session,
            params Permissions[] permissions)
            where T : class, IActor, IBelongToAPartition
        {
            // PartitionId and Id come from the IBelongToAPartition and IActor constraints, so any
            // type meeting both can use the failover filter without writing selectors.
            return query.FilterActorByPermissionWithFailover(session, e => e.PartitionId, e => e.Id,
                permissions);
        }

        public static IQueryable<T> FilterActorByPermission<T>(this IQueryable<T> query,
            IAdminSession session, Permissions primaryPermission, Permissions? substitutePermission = null) where T : class, IActor, IBelongToAPartition
        {
            // Same shortcut for the primary and substitute form; the paths become "PartitionId"
            // and "Id" in the Dynamic LINQ text.
            return query.FilterActorByPermission(session, e => e.PartitionId, e => e.Id, primaryPermission,
                substitutePermission);
        }
        
        public static IQueryable<T> FilterDevicesByPermission<T, P>(this IQueryable<T> query,
            IAdminSession session, Permissions primaryPermission, Permissions? substitutePermission = null)
            where T : class, IActor, IBelongToPanel<P> where P : class, IBelongToAPartition
        {
            // Devices take their partition from the parent panel, giving the text
            // "ParentPanel.PartitionId" for both the scope filter and the permission predicates.
            return query.FilterActorByPermission(session, e => e.ParentPanel.PartitionId, e => e.Id, primaryPermission,
                substitutePermission);
        }
    }
    

}
