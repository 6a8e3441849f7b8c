/*
 * Builds LinqKit predicate pieces for filtering doors, and sorts the property names of a partial
 * update into groups. Each filter method takes a pipe-separated id list from the request, turns it
 * into a membership test on one door field, and joins that test onto the caller's
 * ExpressionStarter with Or or And. The name checks tell apart the name, area, camera link, reader
 * actions and other settings.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Linq.Expressions;
using LinqKit;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.CommonActors;
using ProtectorNet.Config;
using ProtectorNet.Db;
using ProtectorNet.Licensing;
using ProtectorNet.ModelBinder;
using ProtectorNet.MultiTenant.Abstract;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.NCE.Expressions;
using ProtectorNet.WebAPI.Common;
using ProtectorNet.WebAPI.Controllers;

namespace ProtectorNet.WebServices.DoorsService
{
	public partial class DoorsController : SydeRo
	{
		private sealed partial class DoorFilterLambdas
		{
			internal Expression<Func<DoorBase, bool>> FilterByDoorTimeZone(ExpressionStarter<DoorBase> e, FilterCondition condition, FilterOperator op, string val)
			{
				// Splitting "3|7" gives the ints 3 and 7. The sequence is lazy, so int.Parse runs
				// only when the expression is enumerated, and a non-numeric piece then throws
				// FormatException.
				var vals = val.Split('|').Select(int.Parse);
				// Only Or and And are accepted; any other condition throws ArgumentException.
				switch (condition)
				{
					case FilterCondition.Or:
						return e.Or(e => vals.Contains((e as Door).DoorTimeZoneId));
					case FilterCondition.And:
						return e.And(e => vals.Contains((e as Door).DoorTimeZoneId));
					default:
						throw new ArgumentException("Unsupported FilterCondition for AccessGroup filter");
				}
			}

			internal Expression<Func<DoorBase, bool>> FilterByHolidayGroup(ExpressionStarter<DoorBase> e, FilterCondition condition,
				FilterOperator op, string val)
			{
				var vals = val.Split('|').Select(int.Parse);
				switch (condition)
				{
					case FilterCondition.Or:
						return e.Or(e => vals.Contains((e as Door).HolidayTimeZoneGroupId));
					case FilterCondition.And:
						return e.And(e => vals.Contains((e as Door).HolidayTimeZoneGroupId));
					default:
						throw new ArgumentException("Unsupported FilterCondition for AccessGroup filter");
				}
			}

			internal Expression<Func<DoorBase, bool>> FilterByPanel(ExpressionStarter<DoorBase> e, FilterCondition condition,
				FilterOperator op, string val)
			{
				var vals = val.Split('|').Select(int.Parse);
				switch (condition)
				{
					case FilterCondition.Or:
						// Matches on the Id of the door's parent panel, so "2|5" keeps doors on
						// panel 2 or panel 5.
						return e.Or(e => vals.Contains(e.ParentPanel.Id));
					case FilterCondition.And:
						return e.And(e => vals.Contains(e.ParentPanel.Id));
					default:
						throw new ArgumentException("Unsupported FilterCondition for AccessGroup filter");
				}
			}

			internal Expression<Func<DoorBase, bool>> FilterByTag(ExpressionStarter<DoorBase> e, FilterCondition condition,
				FilterOperator op, string val)
			{
				// Here the raw val string goes to DynamicAny, which builds the predicate on
				// Tag.Id; a door passes if any one of its tags matches.
				var exp = FilterExtensions.DynamicAny<Tag, int>("Id", val);
				switch (condition)
				{
					case FilterCondition.Or:
						return e.Or(e => e.Tags.AsQueryable().Any(exp));
					case FilterCondition.And:
						return e.And(e => e.Tags.AsQueryable().Any(exp));
					default:
						throw new ArgumentException("Unsupported FilterCondition for Tag filter");
				}
			}

			/// <summary>
			/// Lowercasing means "CameraIntegratorID" also matches here, while IsCameraIntegratorId
			/// below needs the exact case.
			/// </summary>
			internal bool IsCameraIntegratorIdIgnoreCase(PatchPropertyUpdate a) => a.Name.ToLower() == "cameraintegratorid";

			internal bool IsCameraIntegratorId(PatchPropertyUpdate a) => a.Name == "CameraIntegratorId";

			internal bool IsName(PatchPropertyUpdate a) => a.Name == "Name";

			internal bool IsArea(PatchPropertyUpdate a) => a.Name == "Area";

			/// <summary>
			/// Reader-action names match by case-insensitive prefix, but ReaderAction matches by
			/// exact comparison. For example, "readertsaction2" is a reader action, while
			/// "readeraction" falls through to other settings. Name also counts as an other
			/// setting.
			/// </summary>
			internal bool IsOtherSetting(PatchPropertyUpdate a) =>
				a.Name != "Area" && !a.Name.StartsWith("ReaderTSAction", StringComparison.CurrentCultureIgnoreCase) &&
				a.Name != "ReaderAction";

			internal bool IsReaderActionSetting(PatchPropertyUpdate a) =>
				a.Name.StartsWith("ReaderTSAction", StringComparison.CurrentCultureIgnoreCase) || a.Name == "ReaderAction";
		}
	}
}
