/*
 * Turns an admin session's grants and denials into yes/no answers and into query filters. Each
 * method builds a PermissionResult from the session and one or more permissions, then reads its
 * GlobalAllow flag, its four id sets (PartitionAllow, PartitionDeny, ActorAllow, ActorDeny) and
 * its combined Result flags. Most filters first narrow rows to the session's PartitionScope. When
 * global access is granted, they remove only denied ids; otherwise they choose a predicate by the
 * exact Result flag combination and throw on any combination not listed. Generic filters build
 * Dynamic LINQ strings from a selector's member path, while the typed ones use lambdas or a
 * LinqKit OR chain.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Dynamic.Core;
using System.Linq.Expressions;
using LinqKit;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.CommonActors;

namespace ProtectorNet.Db {
	/// <summary>
	/// Extension methods over IAdminSession and IQueryable that apply the session's permission
	/// outcome to single checks or to whole queries.
	/// </summary>
	public static class PermissionQueryableHelpers {
		#region HasPermission
		/// <summary>
		/// Answers whether the session holds the permission anywhere at all, without reference to a
		/// specific partition or actor.
		/// </summary>
		public static bool HasPermission(this IAdminSession session, Permissions primaryPermission, Permissions? subsititePermission = null) {
			var result = new PermissionResult(session, primaryPermission, subsititePermission);
			// Deny sets are not consulted here. A single allowed partition or actor is enough, so
			// a session allowed only on actor 7 still gets true.
			return ((result.GlobalAllow || result.PartitionAllow.Count > 0) || (result.ActorAllow.Count > 0));
		}

		/// <summary>
		/// Checks one partition. Actor-level grants play no part, and no substitute permission is
		/// passed.
		/// </summary>
		public static bool HasPermission(this IAdminSession session, int partitionId, Permissions permission) {
			var result = new PermissionResult(session, permission);
			// A partition deny wins over a global allow. For example, GlobalAllow with
			// PartitionDeny {3} gives false for partition 3 and true for partition 4.
			return (!result.PartitionDeny.Contains(partitionId) && (result.GlobalAllow || result.PartitionAllow.Contains(partitionId)));
		}

		/// <summary>
		/// Checks one actor that lives in one partition, with actor and partition denies both
		/// overriding any allow.
		/// </summary>
		public static bool HasPermission(this IAdminSession session, int partitionId, int actorId, Permissions permission, Permissions? subsititePermission = null) {
			var result = new PermissionResult(session, permission, subsititePermission);

			// Deny is tested before allow, so an actor in ActorDeny is rejected even when
			// GlobalAllow is set or its partition is in PartitionAllow.
			if(result.ActorDeny.Contains(actorId) || result.PartitionDeny.Contains(partitionId))
				return false;

			// After the deny check, the actor passes if any one of three grants applies: global
			// access, an allow on its partition, or an allow on the actor itself.
			return ((result.GlobalAllow || result.PartitionAllow.Contains(partitionId)) || (result.ActorAllow.Contains(actorId)));
		}

		#endregion

		#region  FilterPartitionByPermission
		/// <summary>
		/// Filters partitions themselves, so only partition-level grants can make a row visible and
		/// actor grants alone yield nothing.
		/// </summary>
		public static IQueryable<Partition> FilterPartitionByPermission(this IQueryable<Partition> query, IAdminSession session, Permissions primaryPermission, Permissions? subsititePermission = null) {
			var privileges = new PermissionResult(session, primaryPermission, subsititePermission);

			// A non-empty PartitionScope confines the session, so rows outside it are dropped
			// before any permission rule is applied. An empty scope leaves the query as is.
			if(session.PartitionScope.Count() > 0)
				query = query.Where(e => session.PartitionScope.Contains(e.Id));

			// With global access, every partition except the explicitly denied ones stays visible.
			if(privileges.GlobalAllow) {
				if(privileges.PartitionDeny.Count > 0)
					return query.Where(e => !privileges.PartitionDeny.Contains(e.Id));
				else
					return query;
			}
			else {
				// Result is a flag combination of PermissionResults. Every case listed below
				// contains PartitionAllow, and PartitionAllow alone decides the outcome for those
				// cases.
				switch(privileges.Result) {
				case PermissionResults.PartitionAllow:
				case PermissionResults.PartitionAllow | PermissionResults.PartitionDeny:
				case PermissionResults.PartitionAllow | PermissionResults.ActorDeny:
				case PermissionResults.PartitionAllow | PermissionResults.PartitionDeny | PermissionResults.ActorDeny:
				case PermissionResults.PartitionAllow | PermissionResults.ActorAllow:
				case PermissionResults.PartitionAllow | PermissionResults.ActorAllow | PermissionResults.ActorDeny:
				case PermissionResults.PartitionAllow | PermissionResults.PartitionDeny | PermissionResults.ActorAllow:
				case PermissionResults.PartitionAllow | PermissionResults.PartitionDeny | PermissionResults.ActorAllow | PermissionResults.ActorDeny:
					// Only allowed partitions remain. Any partition deny or actor flags present in
					// the same result do not change which rows are kept.
					return query.Where(e => privileges.PartitionAllow.Contains(e.Id));

				// Combinations without PartitionAllow give no access to any partition, including
				// those where only actors are allowed.
				case PermissionResults.None:
				case PermissionResults.ActorDeny:
				case PermissionResults.PartitionDeny:
				case PermissionResults.PartitionDeny | PermissionResults.ActorDeny:
				case PermissionResults.ActorAllow:
				case PermissionResults.ActorAllow | PermissionResults.ActorDeny:
				case PermissionResults.ActorAllow | PermissionResults.PartitionDeny:
				case PermissionResults.ActorAllow | PermissionResults.PartitionDeny | PermissionResults.ActorDeny:
					// An always-false predicate keeps the result an IQueryable that returns no
					// rows, rather than returning null.
					return query.Where(e => false);

				// Any flag combination that is not listed above raises an error instead of
				// silently returning rows.
				default:
					throw new InvalidOperationException(string.Format("Unknown permission result: {0}", privileges.Result));
				}
			}
		}
		#endregion

		#region FIlterGlobalByPermission
		/// <summary>
		/// Filters on the actor id alone and ignores partitions: a partition-level allow opens
		/// every row except the denied actors. PartitionScope is not applied here.
		/// </summary>
		public static IQueryable<T> FilterGlobalByPermission<T>(this IQueryable<T> query, IAdminSession session, Expression<Func<T, int>> actorSelector, Permissions primaryPermission, Permissions? subsititePermission = null) {
			var privileges = new PermissionResult(session, primaryPermission, subsititePermission);
			// Turns the selector into a property path for Dynamic LINQ by dropping the first two
			// characters of the body text. For example, e => e.Id gives "e.Id", which becomes
			// "Id". This relies on the lambda parameter having a one-letter name.
			string id = actorSelector.Body.ToString().Substring(2);

			// @0 in the string is bound to the ActorDeny list, so the predicate reads
			// "!ActorDeny.Contains(Id)".
			if(privileges.GlobalAllow) {
				if(privileges.ActorDeny.Count > 0)
					return query.Where("!@0.Contains(" + id + ")", privileges.ActorDeny);
				else
					return query;
			}

			// Reached only without global access. The cases are grouped by whether ActorAllow or
			// PartitionAllow is present.
			switch(privileges.Result) {
			// When actors are allowed but no partition is, only the allowed actors are kept. Actor
			// and partition denies in these combinations do not narrow the list further.
			case PermissionResults.ActorAllow:
			case PermissionResults.ActorDeny | PermissionResults.ActorAllow:
			case PermissionResults.ActorAllow | PermissionResults.PartitionDeny:
			case PermissionResults.ActorDeny | PermissionResults.ActorAllow | PermissionResults.PartitionDeny:
				return query.Where("@0.Contains(" + id + ")", privileges.ActorAllow);

			// Any PartitionAllow here is treated as broad access, so every row is kept except the
			// denied actors.
			case PermissionResults.PartitionAllow:
			case PermissionResults.PartitionDeny | PermissionResults.PartitionAllow:
			case PermissionResults.ActorDeny | PermissionResults.PartitionAllow:
			case PermissionResults.ActorDeny | PermissionResults.PartitionDeny | PermissionResults.PartitionAllow:
			case PermissionResults.ActorAllow | PermissionResults.PartitionAllow:
			case PermissionResults.ActorAllow | PermissionResults.PartitionDeny | PermissionResults.PartitionAllow:
			case PermissionResults.ActorDeny | PermissionResults.ActorAllow | PermissionResults.PartitionAllow:
			case PermissionResults.ActorDeny | PermissionResults.ActorAllow | PermissionResults.PartitionDeny | PermissionResults.PartitionAllow:
				if(privileges.ActorDeny.Count > 0)
					return query.Where("!@0.Contains(" + id + ")", privileges.ActorDeny);
				else
					return query;

			// With no allow flag at all, no row is visible.
			case PermissionResults.None:
			case PermissionResults.ActorDeny:
			case PermissionResults.PartitionDeny:
			case PermissionResults.ActorDeny | PermissionResults.PartitionDeny:
				return query.Where(e => false);

			default:
				throw new InvalidOperationException(string.Format("Unknown permission result: {0}", privileges.Result));
			}
		}
		#endregion

		#region FilterActorByPermissionWithFailover
		/// <summary>
		/// Same filtering as FilterActorByPermission. The difference is that the outcome comes from
		/// PermissionResult built over the whole permissions array instead of a primary/substitute
		/// pair.
		/// </summary>
		public static IQueryable<T> FilterActorByPermissionWithFailover<T>(this IQueryable<T> query, IAdminSession session, Expression<Func<T, int>> partitionSelector, Expression<Func<T, int>> actorSelector, params Permissions[] permissions) where T : class {
			var privileges = new PermissionResult(session, permissions);
			// Both selectors are reduced to member paths in the same way. For example, e =>
			// e.ParentPanel.PartitionId becomes "ParentPanel.PartitionId".
			string id = actorSelector.Body.ToString().Substring(2);
			string pid = partitionSelector.Body.ToString().Substring(2);

			// The partition scope is applied as a Dynamic LINQ string, with @0 bound to
			// session.PartitionScope.
			if(session.PartitionScope.Count() > 0)
				query = query.Where(string.Format("@0.Contains({0})", pid), session.PartitionScope);

			// With global access, a row is dropped if its partition is denied or its actor is
			// denied. The branches only leave out the Contains tests for deny lists that are
			// empty.
			if(privileges.GlobalAllow) {
				if(privileges.PartitionDeny.Count > 0 && privileges.ActorDeny.Count > 0)
					return query.Where(string.Format("!@0.Contains({0}) && !@1.Contains({1})", pid, id), privileges.PartitionDeny, privileges.ActorDeny);
				else if(privileges.ActorDeny.Count > 0)
					return query.Where("!@0.Contains(" + id + ")", privileges.ActorDeny);
				else if(privileges.PartitionDeny.Count > 0)
					return query.Where("!@0.Contains(" + pid + ")", privileges.PartitionDeny);
				else
					return query;
			}

			// Each case below builds the predicate for one exact combination of flags. {0} is the
			// partition path, {1} is the actor path, and @n refers to the lists passed after the
			// string.
			switch(privileges.Result) {
			// A row is kept if it sits in an allowed partition and its actor is not denied, or if
			// its actor is allowed and its partition is not denied.
			case PermissionResults.ActorDeny | PermissionResults.ActorAllow | PermissionResults.PartitionDeny | PermissionResults.PartitionAllow:
				return query.Where(string.Format("(@0.Contains({0}) && !@1.Contains({1})) || (!@2.Contains({0}) && @3.Contains({1}))", pid, id), privileges.PartitionAllow, privileges.ActorDeny, privileges.PartitionDeny, privileges.ActorAllow);

			// Worked example: PartitionAllow {1}, PartitionDeny {2} and ActorAllow {7}. Row
			// (partition 3, actor 7) is kept. Row (2, 7) is dropped. Row (1, 9) is kept.
			case PermissionResults.ActorAllow | PermissionResults.PartitionDeny | PermissionResults.PartitionAllow:
				return query.Where(string.Format("@0.Contains({0}) || (!@1.Contains({0}) && @2.Contains({1}))", pid, id), privileges.PartitionAllow, privileges.PartitionDeny, privileges.ActorAllow);

			// Only allowed partitions are kept, minus the denied actors in them; a partition deny
			// adds nothing because those partitions are not in the allow list.
			case PermissionResults.ActorDeny | PermissionResults.PartitionAllow:
			case PermissionResults.ActorDeny | PermissionResults.PartitionDeny | PermissionResults.PartitionAllow:
				return query.Where(string.Format("@0.Contains({0}) && !@1.Contains({1})", pid, id), privileges.PartitionAllow, privileges.ActorDeny);

			// The actor allow is a separate path that ignores partition grants, so an allowed
			// actor shows even in a partition that is not allowed.
			case PermissionResults.ActorDeny | PermissionResults.ActorAllow | PermissionResults.PartitionAllow:
				return query.Where(string.Format("(@0.Contains({0}) && !@1.Contains({1})) || @2.Contains({1})", pid, id), privileges.PartitionAllow, privileges.ActorDeny, privileges.ActorAllow);

			// Here the actor deny is not tested, so an actor that is both allowed and denied still
			// shows.
			case PermissionResults.ActorDeny | PermissionResults.ActorAllow | PermissionResults.PartitionDeny:
				return query.Where(string.Format("!@0.Contains({0}) && @1.Contains({1})", pid, id), privileges.PartitionDeny, privileges.ActorAllow);

			case PermissionResults.ActorAllow | PermissionResults.PartitionAllow:
				return query.Where(string.Format("@0.Contains({0}) || @1.Contains({1})", pid, id), privileges.PartitionAllow, privileges.ActorAllow);

			case PermissionResults.ActorAllow | PermissionResults.PartitionDeny:
				return query.Where(string.Format("!@0.Contains({0}) && @1.Contains({1})", pid, id), privileges.PartitionDeny, privileges.ActorAllow);

			// Partition allow alone decides; a partition deny in the same result does not remove
			// anything further here.
			case PermissionResults.PartitionAllow:
			case PermissionResults.PartitionDeny | PermissionResults.PartitionAllow:
				return query.Where("@0.Contains(" + pid + ")", privileges.PartitionAllow);

			// Only allowed actors are kept, wherever they sit. The actor deny in the second
			// combination is not applied.
			case PermissionResults.ActorAllow:
			case PermissionResults.ActorDeny | PermissionResults.ActorAllow:
				return query.Where("@0.Contains(" + id + ")", privileges.ActorAllow);

			// No allow flag means an empty result.
			case PermissionResults.None:
			case PermissionResults.ActorDeny:
			case PermissionResults.PartitionDeny:
			case PermissionResults.ActorDeny | PermissionResults.PartitionDeny:
				return query.Where(e => false);

			default:
				throw new InvalidOperationException(string.Format("Unknown permission result: {0}", privileges.Result));
			}
		}
		#endregion

		#region FilterActorByPermission
		/// <summary>
		/// Filters actors by both their partition and their own id, using one primary permission
		/// and an optional substitute.
		/// </summary>
		public static IQueryable<T> FilterActorByPermission<T>(this IQueryable<T> query, IAdminSession session, Expression<Func<T, int>> partitionSelector, Expression<Func<T, int>> actorSelector, Permissions primaryPermission, Permissions? subsititePermission = null) where T : class {
			var privileges = new PermissionResult(session, primaryPermission, subsititePermission);
			// Same member-path trimming as above, so the selectors must use a one-letter parameter
			// name.
			string id = actorSelector.Body.ToString().Substring(2);
			string pid = partitionSelector.Body.ToString().Substring(2);

			// Narrowing to PartitionScope comes before the permission predicate, so even a global
			// allow cannot reach partitions outside the scope.
			if(session.PartitionScope.Count() > 0)
				query = query.Where(string.Format("@0.Contains({0})", pid), session.PartitionScope);

			// Under global access, denies are the only restriction, and the branches skip the test
			// for any deny list that is empty.
			if(privileges.GlobalAllow) {
				if(privileges.PartitionDeny.Count > 0 && privileges.ActorDeny.Count > 0)
					return query.Where(string.Format("!@0.Contains({0}) && !@1.Contains({1})", pid, id), privileges.PartitionDeny, privileges.ActorDeny);
				else if(privileges.ActorDeny.Count > 0)
					return query.Where("!@0.Contains(" + id + ")", privileges.ActorDeny);
				else if(privileges.PartitionDeny.Count > 0)
					return query.Where("!@0.Contains(" + pid + ")", privileges.PartitionDeny);
				else
					return query;
			}

			// Same case table as FilterActorByPermissionWithFailover: partition grants apply
			// unless the actor is denied, and actor grants apply unless the partition is denied.
			switch(privileges.Result) {
			case PermissionResults.ActorDeny | PermissionResults.ActorAllow | PermissionResults.PartitionDeny | PermissionResults.PartitionAllow:
				return query.Where(string.Format("(@0.Contains({0}) && !@1.Contains({1})) || (!@2.Contains({0}) && @3.Contains({1}))", pid, id), privileges.PartitionAllow, privileges.ActorDeny, privileges.PartitionDeny, privileges.ActorAllow);

			case PermissionResults.ActorAllow | PermissionResults.PartitionDeny | PermissionResults.PartitionAllow:
				return query.Where(string.Format("@0.Contains({0}) || (!@1.Contains({0}) && @2.Contains({1}))", pid, id), privileges.PartitionAllow, privileges.PartitionDeny, privileges.ActorAllow);

			case PermissionResults.ActorDeny | PermissionResults.PartitionAllow:
			case PermissionResults.ActorDeny | PermissionResults.PartitionDeny | PermissionResults.PartitionAllow:
				return query.Where(string.Format("@0.Contains({0}) && !@1.Contains({1})", pid, id), privileges.PartitionAllow, privileges.ActorDeny);

			case PermissionResults.ActorDeny | PermissionResults.ActorAllow | PermissionResults.PartitionAllow:
				return query.Where(string.Format("(@0.Contains({0}) && !@1.Contains({1})) || @2.Contains({1})", pid, id), privileges.PartitionAllow, privileges.ActorDeny, privileges.ActorAllow);

			case PermissionResults.ActorDeny | PermissionResults.ActorAllow | PermissionResults.PartitionDeny:
				return query.Where(string.Format("!@0.Contains({0}) && @1.Contains({1})", pid, id), privileges.PartitionDeny, privileges.ActorAllow);

			case PermissionResults.ActorAllow | PermissionResults.PartitionAllow:
				return query.Where(string.Format("@0.Contains({0}) || @1.Contains({1})", pid, id), privileges.PartitionAllow, privileges.ActorAllow);

			case PermissionResults.ActorAllow | PermissionResults.PartitionDeny:
				return query.Where(string.Format("!@0.Contains({0}) && @1.Contains({1})", pid, id), privileges.PartitionDeny, privileges.ActorAllow);

			case PermissionResults.PartitionAllow:
			case PermissionResults.PartitionDeny | PermissionResults.PartitionAllow:
				return query.Where("@0.Contains(" + pid + ")", privileges.PartitionAllow);

			case PermissionResults.ActorAllow:
			case PermissionResults.ActorDeny | PermissionResults.ActorAllow:
				return query.Where("@0.Contains(" + id + ")", privileges.ActorAllow);

			case PermissionResults.None:
			case PermissionResults.ActorDeny:
			case PermissionResults.PartitionDeny:
			case PermissionResults.ActorDeny | PermissionResults.PartitionDeny:
				return query.Where(e => false);

			default:
				throw new InvalidOperationException(string.Format("Unknown permission result: {0}", privileges.Result));
			}
		}
		#endregion

		#region Filter StatusList by Permission
		/// <summary>
		/// Filters status devices by category. Controllers are checked against Panel_CRUD and
		/// access points against AccessPoints, and a device is kept if its own category's rule
		/// admits it.
		/// </summary>
		public static IQueryable<StatusDevice> FilterStatusDevicesByPermission(this IQueryable<StatusDevice> query, IAdminSession session, Permissions? subsititePermission = null)
		{
			// Each entry pairs a device category with the permission that governs it. Devices in
			// any other category never match unless the session is a sys admin.
			var categoryAndPerm = new Dictionary<StatusManager.Abstract.StatusEntityCategory, Permissions> {
				{ StatusManager.Abstract.StatusEntityCategory.Controller, Permissions.Panel_CRUD },
				{ StatusManager.Abstract.StatusEntityCategory.AccessPoint, Permissions.AccessPoints }
			};

			// The builder starts as false, so each category's clause is ORed in and a device is
			// kept only if some clause admits it.
			var expression = LinqKit.PredicateBuilder.New<StatusDevice>(false);


			if (session.PartitionScope.Count() > 0)
				query = query.Where(e => session.PartitionScope.Contains(e.PartitionId));

			// A sys admin sees every device in the partition scope. The scope filter above still
			// applies because it runs first.
			if (session.IsSysAdmin)
				return query;
			

			// One PermissionResult is built per category, so each category can have a different
			// outcome for the same session.
			foreach (var catPerm in categoryAndPerm) {

				var privileges = new PermissionResult(session, catPerm.Value, subsititePermission);
				// A local copy per iteration, so each lambda added to the OR chain captures its
				// own category and its own privileges.
				var category = catPerm.Key;

				// Under global access the category clause excludes only denied partitions and
				// denied devices, with deny tests left out when their lists are empty.
				if(privileges.GlobalAllow) {					
					if (privileges.PartitionDeny.Count > 0 && privileges.ActorDeny.Count > 0)
					{
						expression = expression.Or(e => 
														e.Category == category &&
														!privileges.PartitionDeny.Contains(e.PartitionId) &&
														!privileges.ActorDeny.Contains(e.Id)
                          								);
					}

					else
						if (privileges.ActorDeny.Count > 0)
						expression = expression.Or(e =>
															e.Category == category &&							   
															!privileges.ActorDeny.Contains(e.Id)														
														  );
					else
				
					if(privileges.PartitionDeny.Count > 0)
						expression = expression.Or(e =>
                                                            e.Category == category &&							   
                                                            !privileges.PartitionDeny.Contains(e.PartitionId) 
                                                      );
					else
						expression = expression.Or(e => e.Category == category);
				}
				else {
					// Same case table as FilterActorByPermission. Each clause is also tied to its
					// category, so grants for one category never admit devices of the other.
					switch(privileges.Result) {
						case PermissionResults.ActorDeny | PermissionResults.ActorAllow | PermissionResults.PartitionDeny | PermissionResults.PartitionAllow:
							// Keeps devices of this category that are in allowed partitions and
							// not denied, plus allowed devices whose partition is not denied.
							expression =  expression.Or(e => e.Category == category && 
														((privileges.PartitionAllow.Contains(e.PartitionId) && !privileges.ActorDeny.Contains(e.Id)) || 
														   (!privileges.PartitionDeny.Contains(e.PartitionId) && privileges.ActorAllow.Contains(e.Id))
														)
													);
							break;

						case PermissionResults.ActorAllow | PermissionResults.PartitionDeny | PermissionResults.PartitionAllow:
							expression = expression.Or(e => e.Category == category &&
														   (privileges.PartitionAllow.Contains(e.PartitionId)
														   || (!privileges.PartitionDeny.Contains(e.PartitionId) &&
															 privileges.ActorAllow.Contains(e.Id))
                                                         )
                                                     );
							break;

						case PermissionResults.ActorDeny | PermissionResults.PartitionAllow:
						case PermissionResults.ActorDeny | PermissionResults.PartitionDeny | PermissionResults.PartitionAllow:

							// Only devices in allowed partitions are kept, minus the denied
							// devices.
							expression = expression.Or(e => e.Category == category && privileges.PartitionAllow.Contains(e.PartitionId) && !privileges.ActorDeny.Contains(e.Id));
							break;

						case PermissionResults.ActorDeny | PermissionResults.ActorAllow | PermissionResults.PartitionAllow:
							// An allowed device is kept even if its partition is not allowed.
							expression = expression.Or(e => e.Category == category 
														&& ((privileges.PartitionAllow.Contains(e.PartitionId) 
														&& !privileges.ActorDeny.Contains(e.Id)
														)
														|| privileges.ActorAllow.Contains(e.Id)));
							break;

						case PermissionResults.ActorDeny | PermissionResults.ActorAllow | PermissionResults.PartitionDeny:
							// Only allowed devices outside denied partitions; the device deny in
							// this combination is not tested.
							expression = expression.Or(e => e.Category == category && !privileges.PartitionDeny.Contains(e.PartitionId) && privileges.ActorAllow.Contains(e.Id));							
							break;

						case PermissionResults.ActorAllow | PermissionResults.PartitionAllow:
							expression = expression.Or(e => e.Category == category &&
												 (privileges.PartitionAllow.Contains(e.PartitionId) 
												 || privileges.ActorAllow.Contains(e.Id)
                                             ));
							break;

						case PermissionResults.ActorAllow | PermissionResults.PartitionDeny:
							expression = expression.Or(e => e.Category == category && !privileges.PartitionDeny.Contains(e.PartitionId) && privileges.ActorAllow.Contains(e.Id));
							break;
						// Partition allow alone decides for this category.
						case PermissionResults.PartitionAllow:
						case PermissionResults.PartitionDeny | PermissionResults.PartitionAllow:
							expression = expression.Or(e => e.Category == category && privileges.PartitionAllow.Contains(e.PartitionId));
							break;

						// Only allowed devices of this category are kept.
						case PermissionResults.ActorAllow:
						case PermissionResults.ActorDeny | PermissionResults.ActorAllow:
							expression = expression.Or(e => e.Category == category && privileges.ActorAllow.Contains(e.Id));
							break;

						case PermissionResults.None:
						case PermissionResults.ActorDeny:
						case PermissionResults.PartitionDeny:
						case PermissionResults.ActorDeny | PermissionResults.PartitionDeny:
							// Adds a clause that is always false, so this category contributes no
							// devices while the other category's clause can still admit rows.
							expression = expression.Or(e => e.Category == category && false);
							break;

						default:
							throw new InvalidOperationException(string.Format("Unknown permission result: {0}", privileges.Result));
					}
				}
			}

			// Applies the accumulated OR of per-category clauses; a device is kept only if the
			// clause for its own category admits it.
			return query.Where(expression);
		}
		#endregion

		#region Filter Reader by Permission
        /// <summary>
        /// Filters door readers. The partition comes from the reader's parent panel, and the actor
        /// ids come from the doors on either side of the reader.
        /// </summary>
        public static IQueryable<Reader> FilterDoorReaderByPermission(this IQueryable<Reader> query, IAdminSession session, Permissions primaryPermission, Permissions? subsititePermission = null) {

			var privileges = new PermissionResult(session, primaryPermission, subsititePermission);

			// Scope is checked on the parent panel's partition, not on the reader itself.
			if(session.PartitionScope.Count() > 0)
				query = query.Where(e => session.PartitionScope.Contains(e.ParentPanel.PartitionId));

			// Under global access, a reader is hidden if its panel's partition is denied, or if
			// either of its doors is denied.
			if(privileges.GlobalAllow) {
				// The null checks let a reader with only one door, or none, pass the actor test on
				// the door it lacks.
				if(privileges.PartitionDeny.Count > 0 && privileges.ActorDeny.Count > 0)
					return query.Where(e => !privileges.PartitionDeny.Contains(e.ParentPanel.PartitionId) && !((e.OutsideDoor != null && privileges.ActorDeny.Contains(e.OutsideDoor.Id)) || (e.InsideDoor != null && privileges.ActorDeny.Contains(e.InsideDoor.Id))));
				else if(privileges.ActorDeny.Count > 0)
					return query.Where(e => !((e.OutsideDoor != null && privileges.ActorDeny.Contains(e.OutsideDoor.Id)) || (e.InsideDoor != null && privileges.ActorDeny.Contains(e.InsideDoor.Id))));
				else if(privileges.PartitionDeny.Count > 0)
					return query.Where(e => !privileges.PartitionDeny.Contains(e.ParentPanel.PartitionId));
				else
					return query;
			}
			else {
				// Actor grants and denies match a reader through either door. One allowed door
				// admits the reader; one denied door blocks its partition-based access.
				switch(privileges.Result) {
					case PermissionResults.ActorDeny | PermissionResults.ActorAllow | PermissionResults.PartitionDeny | PermissionResults.PartitionAllow:
						// && binds tighter than ||, so this reads: (allowed partition and neither
						// door denied) or (partition not denied and either door allowed).
						return query.Where(e =>
							privileges.PartitionAllow.Contains(e.ParentPanel.PartitionId) &&
								!((e.OutsideDoor != null && privileges.ActorDeny.Contains(e.OutsideDoor.Id)) ||
								(e.InsideDoor != null && privileges.ActorDeny.Contains(e.InsideDoor.Id)))
							|| !privileges.PartitionDeny.Contains(e.ParentPanel.PartitionId) && (
								(e.OutsideDoor != null && privileges.ActorAllow.Contains(e.OutsideDoor.Id)) ||
								(e.InsideDoor != null && privileges.ActorAllow.Contains(e.InsideDoor.Id)))
						);

					// An allowed partition admits every reader in it; otherwise an allowed door
					// admits the reader unless its partition is denied.
					case PermissionResults.ActorAllow | PermissionResults.PartitionDeny | PermissionResults.PartitionAllow:
						return query.Where(e => 
							privileges.PartitionAllow.Contains(e.ParentPanel.PartitionId) 
							||  !privileges.PartitionDeny.Contains(e.ParentPanel.PartitionId) && (
								(e.OutsideDoor != null && privileges.ActorAllow.Contains(e.OutsideDoor.Id)) ||
								(e.InsideDoor != null && privileges.ActorAllow.Contains(e.InsideDoor.Id)))
							);

					// Readers in allowed partitions, except those with a denied door on either
					// side.
					case PermissionResults.ActorDeny | PermissionResults.PartitionAllow:
					case PermissionResults.ActorDeny | PermissionResults.PartitionDeny | PermissionResults.PartitionAllow:
						return query.Where(e => 
							privileges.PartitionAllow.Contains(e.ParentPanel.PartitionId) && 
								!((e.OutsideDoor != null && privileges.ActorDeny.Contains(e.OutsideDoor.Id)) || 
								 (e.InsideDoor != null && privileges.ActorDeny.Contains(e.InsideDoor.Id)))
						);	

					// Readers in allowed partitions without a denied door, plus any reader with an
					// allowed door regardless of partition.
					case PermissionResults.ActorDeny | PermissionResults.ActorAllow | PermissionResults.PartitionAllow:
						return query.Where(e =>
							privileges.PartitionAllow.Contains(e.ParentPanel.PartitionId) &&
								!((e.OutsideDoor != null && privileges.ActorDeny.Contains(e.OutsideDoor.Id)) ||
								(e.InsideDoor != null && privileges.ActorDeny.Contains(e.InsideDoor.Id))) ||
								((e.OutsideDoor != null && privileges.ActorAllow.Contains(e.OutsideDoor.Id)) ||
								(e.InsideDoor != null && privileges.ActorAllow.Contains(e.InsideDoor.Id)))
							);

					// Only readers with an allowed door, outside denied partitions; door denies
					// are not tested in this combination.
					case PermissionResults.ActorDeny | PermissionResults.ActorAllow | PermissionResults.PartitionDeny:
						return query.Where( e => !privileges.PartitionDeny.Contains(e.ParentPanel.PartitionId) &&
							((e.OutsideDoor != null && privileges.ActorAllow.Contains(e.OutsideDoor.Id)) || 
							(e.InsideDoor != null && privileges.ActorAllow.Contains(e.InsideDoor.Id)))
                                                      );

					// Either an allowed partition or an allowed door is enough.
					case PermissionResults.ActorAllow | PermissionResults.PartitionAllow:
						return query.Where(e => privileges.PartitionAllow.Contains(e.ParentPanel.PartitionId) || 
							(e.OutsideDoor != null && privileges.ActorAllow.Contains(e.OutsideDoor.Id)) ||
							(e.InsideDoor != null && privileges.ActorAllow.Contains(e.InsideDoor.Id))
						 );

					// An allowed door admits the reader only when its panel's partition is not
					// denied.
					case PermissionResults.ActorAllow | PermissionResults.PartitionDeny:
						return query.Where(e => !privileges.PartitionDeny.Contains(e.ParentPanel.PartitionId) &&
							((e.OutsideDoor != null && privileges.ActorAllow.Contains(e.OutsideDoor.Id)) ||
							(e.InsideDoor != null && privileges.ActorAllow.Contains(e.InsideDoor.Id))
						 ));

					// Partition allow alone decides.
					case PermissionResults.PartitionAllow:
					case PermissionResults.PartitionDeny | PermissionResults.PartitionAllow:
						return query.Where(e => privileges.PartitionAllow.Contains(e.ParentPanel.PartitionId));

					// Only readers with at least one allowed door, in any partition.
					case PermissionResults.ActorAllow:
					case PermissionResults.ActorDeny | PermissionResults.ActorAllow:
						return query.Where(e => (e.OutsideDoor != null && privileges.ActorAllow.Contains(e.OutsideDoor.Id)) || (e.InsideDoor != null && privileges.ActorAllow.Contains(e.InsideDoor.Id)));

					// With no allow flag, no reader is visible.
					case PermissionResults.None:
					case PermissionResults.ActorDeny:
					case PermissionResults.PartitionDeny:
					case PermissionResults.ActorDeny | PermissionResults.PartitionDeny:
						return query.Where(e => false);

					default:
						throw new InvalidOperationException(string.Format("Unknown permission result: {0}", privileges.Result));
				}
			}
		}
		#endregion

		#region Filter Elevator Reader by Permission
		/// <summary>
		/// Filters elevator readers. The partition comes from the parent panel and the actor id is
		/// the reader's elevator. Unlike the door variant, there is no null check on Elevator.
		/// </summary>
		public static IQueryable<Reader> FilterElevatorReaderByPermission(this IQueryable<Reader> query, IAdminSession session, Permissions primaryPermission, Permissions? subsititePermission = null) {
			var privileges = new PermissionResult(session, primaryPermission, subsititePermission);

			// Readers are confined to the session scope through their panel's partition.
			if(session.PartitionScope.Count() > 0)
				query = query.Where(e => session.PartitionScope.Contains(e.ParentPanel.PartitionId));

			// Under global access, only denied partitions and denied elevators are removed, and a
			// deny test is skipped when its list is empty.
			if(privileges.GlobalAllow) {
				if(privileges.PartitionDeny.Count > 0 && privileges.ActorDeny.Count > 0)
					return query.Where(e => !privileges.PartitionDeny.Contains(e.ParentPanel.PartitionId) && !privileges.ActorDeny.Contains(e.Elevator.Id));
				else if(privileges.ActorDeny.Count > 0)
					return query.Where(e => !privileges.ActorDeny.Contains(e.Elevator.Id));
				else if(privileges.PartitionDeny.Count > 0)
					return query.Where(e => !privileges.PartitionDeny.Contains(e.ParentPanel.PartitionId));
				else
					return query;
			}
			else {
				// Same case table as the other actor filters, with the elevator id as the actor.
				switch(privileges.Result) {
				// Reads as (allowed partition and elevator not denied) or (partition not denied
				// and elevator allowed), since && binds tighter than ||.
				case PermissionResults.ActorDeny | PermissionResults.ActorAllow | PermissionResults.PartitionDeny | PermissionResults.PartitionAllow:
					return query.Where(e =>
						privileges.PartitionAllow.Contains(e.ParentPanel.PartitionId) && !privileges.ActorDeny.Contains(e.Elevator.Id)
						|| !privileges.PartitionDeny.Contains(e.ParentPanel.PartitionId) && privileges.ActorAllow.Contains(e.Elevator.Id));

				case PermissionResults.ActorAllow | PermissionResults.PartitionDeny | PermissionResults.PartitionAllow:
					return query.Where(e =>
						privileges.PartitionAllow.Contains(e.ParentPanel.PartitionId)
						|| !privileges.PartitionDeny.Contains(e.ParentPanel.PartitionId) && privileges.ActorAllow.Contains(e.Elevator.Id)
						);

				// Readers in allowed partitions, minus the denied elevators.
				case PermissionResults.ActorDeny | PermissionResults.PartitionAllow:
				case PermissionResults.ActorDeny | PermissionResults.PartitionDeny | PermissionResults.PartitionAllow:
					return query.Where(e => privileges.PartitionAllow.Contains(e.ParentPanel.PartitionId) &&
						!privileges.ActorDeny.Contains(e.Elevator.Id));

				// An allowed elevator admits its readers even outside allowed partitions.
				case PermissionResults.ActorDeny | PermissionResults.ActorAllow | PermissionResults.PartitionAllow:
					return query.Where(e => privileges.PartitionAllow.Contains(e.ParentPanel.PartitionId) && !privileges.ActorDeny.Contains(e.Elevator.Id)
						|| privileges.ActorAllow.Contains(e.Elevator.Id)
						);

				// Only allowed elevators outside denied partitions; the elevator deny is not
				// tested here.
				case PermissionResults.ActorDeny | PermissionResults.ActorAllow | PermissionResults.PartitionDeny:
					return query.Where(e => !privileges.PartitionDeny.Contains(e.ParentPanel.PartitionId) && privileges.ActorAllow.Contains(e.Elevator.Id));

				case PermissionResults.ActorAllow | PermissionResults.PartitionAllow:
					return query.Where(e => privileges.PartitionAllow.Contains(e.ParentPanel.PartitionId) || privileges.ActorAllow.Contains(e.Elevator.Id));

				case PermissionResults.ActorAllow | PermissionResults.PartitionDeny:
					return query.Where(e => !privileges.PartitionDeny.Contains(e.ParentPanel.PartitionId) && privileges.ActorAllow.Contains(e.Elevator.Id));

				case PermissionResults.PartitionAllow:
				case PermissionResults.PartitionDeny | PermissionResults.PartitionAllow:
					return query.Where(e => privileges.PartitionAllow.Contains(e.ParentPanel.PartitionId));

				// Only readers of allowed elevators, in any partition.
				case PermissionResults.ActorAllow:
				case PermissionResults.ActorDeny | PermissionResults.ActorAllow:
					return query.Where(e => privileges.ActorAllow.Contains(e.Elevator.Id));

				// No allow flag means no reader.
				case PermissionResults.None:
				case PermissionResults.ActorDeny:
				case PermissionResults.PartitionDeny:
				case PermissionResults.ActorDeny | PermissionResults.PartitionDeny:
					return query.Where(e => false);

				default:
					throw new InvalidOperationException(string.Format("Unknown permission result: {0}", privileges.Result));
				}
			}
		}
		#endregion

		#region Administrators
		public static IQueryable<Administrator> FilterAdministratorsByPermission(this IQueryable<Administrator> query, IAdminSession session, Permissions primaryPermission, Permissions? subsitituePermission = null) {
			return query;
		}
		#endregion

		#region More Advanced Helpers
		/// <summary>
		/// Shortcut for actors: passes e =&gt; e.Id as the selector, whose one-letter parameter
		/// fits the member-path trimming in the selector overload.
		/// </summary>
		public static IQueryable<T> FilterGlobalByPermission<T>(this IQueryable<T> query, IAdminSession session, Permissions primaryPermission, Permissions? subsititePermission = null) where T : class, IActor {
			return query.FilterGlobalByPermission(session, e => e.Id, primaryPermission, subsititePermission);
		}

		/// <summary>
		/// Shortcut for partition-owned actors that supplies PartitionId and Id as the two
		/// selectors and passes the permission array through.
		/// </summary>
		public static IQueryable<T> FilterActorByPermissionWithFailover<T>(this IQueryable<T> query, IAdminSession session, params Permissions[] permissions) where T : class, IActor, IBelongToAPartition {
			return query.FilterActorByPermissionWithFailover(session, e => e.PartitionId, e => e.Id, permissions);
		}

		/// <summary>
		/// Shortcut for partition-owned actors that supplies PartitionId and Id as the two
		/// selectors for the primary/substitute overload.
		/// </summary>
		public static IQueryable<T> FilterActorByPermission<T>(this IQueryable<T> query, IAdminSession session, Permissions primaryPermission, Permissions? subsititePermission = null) where T : class, IActor, IBelongToAPartition {
			return query.FilterActorByPermission(session, e => e.PartitionId, e => e.Id, primaryPermission, subsititePermission);
		}

		/// <summary>
		/// For devices attached to a panel: the partition comes from the device's ParentPanel, and
		/// the actor is the device itself.
		/// </summary>
		public static IQueryable<T> FilterDevicesByPermission<T, P>(this IQueryable<T> query, IAdminSession session, Permissions primaryPermission, Permissions? subsititePermission = null) where T : class, IActor, IBelongToPanel<P> where P : class, IBelongToAPartition {
			// The partition path becomes "ParentPanel.PartitionId" after trimming, which Dynamic
			// LINQ resolves through the navigation property.
			return query.FilterActorByPermission(session, e => e.ParentPanel.PartitionId, e => e.Id, primaryPermission, subsititePermission);
		}
		#endregion
	}
}
