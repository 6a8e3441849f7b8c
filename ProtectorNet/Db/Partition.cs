/*
 * Holds a customer's partition as a record with validated name, description and update settings,
 * plus many child collections of time zones, holiday groups, access groups, notification rules and
 * styles. Both constructors create twenty of those collections and set the auto-update defaults,
 * and SetupConfigurationOptions needs them to be non-null when it fills a new partition. That
 * method works in a fixed order: user time zones and holiday groups are first created as
 * soft-deleted placeholders and then a few are activated by position, holidays are linked to the
 * activated entries, door time zones are added whole, and notification rules come from fixed
 * entries plus per-context rules that SetNotificaionRules builds by reflecting over the fields of
 * StateIds. It returns the same instance so the call can follow construction directly.
 */
namespace ProtectorNet.Db {
	using System;
	using System.Reflection;
	using System.ComponentModel.DataAnnotations;
	using System.ComponentModel.DataAnnotations.Schema;
	using ProtectorNet.Controllers.Gen1.Abstract;
	using System.Collections.Generic;
	using System.Linq;
	using System.Runtime.Serialization;
	using Newtonsoft.Json;
	using System.ComponentModel;
	using ProtectorNet.PanelChangeTracker;

	using LinqKit;
	using ModelBinder;
	using Lang;

	/// <summary>
	/// Database table, to contain the site's partitions
	/// MUST include dbset in sqlcontext
	/// Should not inherit anything, so that it only includes the data necessary, and to allow the json converter to include necessary references
	/// </summary>
	[DataContract]
	public sealed class Partition : IBelongToACustomer, CommonActors.IActor, CommonActors.ISoftDeletable, IAffectPanelChanges, CommonActors.ITrackablePartition {
		/// <summary>
		/// Creates the default time zones, holidays, notification rules and notification styles of the partition
		/// </summary>
		/// <param name="customer">the customer to which the partition belongs to</param>
		/// <returns>the partition</returns>
		public Partition SetupConfigurationOptions(Customer customer) {
			// idx is declared outside the loops because the three counting loops below reuse it;
			// each loop resets it to zero.
			int idx;
			// Creates one placeholder user time zone per slot, MaxTimeZones (255) in all, with
			// CustomerIdentifier 0 to 254, and each one starts with DeletedOn set, so it is
			// soft-deleted until activated. A second call of this method appends another 255
			// entries that repeat identifiers 0 to 254.
			for (idx = 0; idx < MaxTimeZones; idx++) {
				// The name is the UnusedTZ text with the index appended by string concatenation,
				// so slot 7 gets that text followed by 7.
				UserTimeZones.Add(new UserTimeZone(Lang.Generic.UnusedTZ + idx, null) {
					Partition = this,
					CustomerIdentifier = idx,
					Description = Lang.Generic.DefaultEntry,
					DeletedOn = DateTime.UtcNow
				});
			}
			// Picks the placeholder with the lowest CustomerIdentifier that still has DeletedOn
			// set, which on a fresh partition is identifier 0. It is activated under the no-access
			// name, and seven DENY_ACCESS spans are appended, one per weekday from Sunday to
			// Saturday, each from 00:00 to 23:59. Every span uses the same fixed calendar day, and
			// only the hour and minute differ between spans. Activate's return value supplies the
			// TimeSpans collection that UTZExtensions.AddRange fills.
			UTZExtensions.AddRange(UserTimeZones.OrderBy(a => a.CustomerIdentifier).First(a => a.DeletedOn.HasValue).Activate(Lang.DefaultNames.User_TimeZone_NoAccess, Lang.DefaultNames.User_TimeZone_NoAccess).TimeSpans, new UserTimeSpan[] {
				new UserTimeSpan(DayOfWeek.Sunday, new DateTime(2012, 1, 1, 0, 0, 0), new DateTime(2012, 1, 1, 23, 59, 0), UserTimeZoneMode.DENY_ACCESS),
				new UserTimeSpan(DayOfWeek.Monday, new DateTime(2012, 1, 1, 0, 0, 0), new DateTime(2012, 1, 1, 23, 59, 0), UserTimeZoneMode.DENY_ACCESS),
				new UserTimeSpan(DayOfWeek.Tuesday, new DateTime(2012, 1, 1, 0, 0, 0), new DateTime(2012, 1, 1, 23, 59, 0), UserTimeZoneMode.DENY_ACCESS),
				new UserTimeSpan(DayOfWeek.Wednesday, new DateTime(2012, 1, 1, 0, 0, 0), new DateTime(2012, 1, 1, 23, 59, 0), UserTimeZoneMode.DENY_ACCESS),
				new UserTimeSpan(DayOfWeek.Thursday, new DateTime(2012, 1, 1, 0, 0, 0), new DateTime(2012, 1, 1, 23, 59, 0), UserTimeZoneMode.DENY_ACCESS),
				new UserTimeSpan(DayOfWeek.Friday, new DateTime(2012, 1, 1, 0, 0, 0), new DateTime(2012, 1, 1, 23, 59, 0), UserTimeZoneMode.DENY_ACCESS),
				new UserTimeSpan(DayOfWeek.Saturday, new DateTime(2012, 1, 1, 0, 0, 0), new DateTime(2012, 1, 1, 23, 59, 0), UserTimeZoneMode.DENY_ACCESS),
			});
			// Skip(1) drops the lowest entry before the search, so identifier 1 is chosen whether
			// or not Activate above cleared DeletedOn on identifier 0. It becomes the
			// always-access zone, with seven ALLOW_ACCESS spans covering 00:00 to 23:59 each day.
			UTZExtensions.AddRange(UserTimeZones.OrderBy(a => a.CustomerIdentifier).Skip(1).First(a => a.DeletedOn.HasValue).Activate(Lang.DefaultNames.User_TimeZone_AlwaysAccess, Lang.DefaultNames.User_TimeZone_AlwaysAccess).TimeSpans, new UserTimeSpan[] {
				new UserTimeSpan(DayOfWeek.Sunday, new DateTime(2012, 1, 1, 0, 0, 0), new DateTime(2012, 1, 1, 23, 59, 0), UserTimeZoneMode.ALLOW_ACCESS),
				new UserTimeSpan(DayOfWeek.Monday, new DateTime(2012, 1, 1, 0, 0, 0), new DateTime(2012, 1, 1, 23, 59, 0), UserTimeZoneMode.ALLOW_ACCESS),
				new UserTimeSpan(DayOfWeek.Tuesday, new DateTime(2012, 1, 1, 0, 0, 0), new DateTime(2012, 1, 1, 23, 59, 0), UserTimeZoneMode.ALLOW_ACCESS),
				new UserTimeSpan(DayOfWeek.Wednesday, new DateTime(2012, 1, 1, 0, 0, 0), new DateTime(2012, 1, 1, 23, 59, 0), UserTimeZoneMode.ALLOW_ACCESS),
				new UserTimeSpan(DayOfWeek.Thursday, new DateTime(2012, 1, 1, 0, 0, 0), new DateTime(2012, 1, 1, 23, 59, 0), UserTimeZoneMode.ALLOW_ACCESS),
				new UserTimeSpan(DayOfWeek.Friday, new DateTime(2012, 1, 1, 0, 0, 0), new DateTime(2012, 1, 1, 23, 59, 0), UserTimeZoneMode.ALLOW_ACCESS),
				new UserTimeSpan(DayOfWeek.Saturday, new DateTime(2012, 1, 1, 0, 0, 0), new DateTime(2012, 1, 1, 23, 59, 0), UserTimeZoneMode.ALLOW_ACCESS),
			});
			// Skip(2) selects identifier 2 in the same way. Each day is split into three spans
			// that meet without gaps: DENY_ACCESS from 00:00 to 08:59, ALLOW_ACCESS from 09:00 to
			// 16:59 and DENY_ACCESS from 17:00 to 23:59, giving 21 spans. Its description comes
			// from a separate resource, while the two zones above reuse their name as the
			// description.
			UTZExtensions.AddRange(UserTimeZones.OrderBy(a => a.CustomerIdentifier).Skip(2).First(a => a.DeletedOn.HasValue).Activate(Lang.DefaultNames.User_TimeZone_Access9to5, Lang.DefaultNames.User_TimeZone_Access9to5_Description).TimeSpans, new UserTimeSpan[] {
				new UserTimeSpan(DayOfWeek.Sunday, new DateTime(2012, 1, 1, 0, 0, 0), new DateTime(2012, 1, 1, 8, 59, 0), UserTimeZoneMode.DENY_ACCESS),
				new UserTimeSpan(DayOfWeek.Sunday, new DateTime(2012, 1, 1, 9, 0, 0), new DateTime(2012, 1, 1, 16, 59, 0), UserTimeZoneMode.ALLOW_ACCESS),
				new UserTimeSpan(DayOfWeek.Sunday, new DateTime(2012, 1, 1, 17, 0, 0), new DateTime(2012, 1, 1, 23, 59, 0), UserTimeZoneMode.DENY_ACCESS),
				new UserTimeSpan(DayOfWeek.Monday, new DateTime(2012, 1, 1, 0, 0, 0), new DateTime(2012, 1, 1, 8, 59, 0), UserTimeZoneMode.DENY_ACCESS),
				new UserTimeSpan(DayOfWeek.Monday, new DateTime(2012, 1, 1, 9, 0, 0), new DateTime(2012, 1, 1, 16, 59, 0), UserTimeZoneMode.ALLOW_ACCESS),
				new UserTimeSpan(DayOfWeek.Monday, new DateTime(2012, 1, 1, 17, 0, 0), new DateTime(2012, 1, 1, 23, 59, 0), UserTimeZoneMode.DENY_ACCESS),
				new UserTimeSpan(DayOfWeek.Tuesday, new DateTime(2012, 1, 1, 0, 0, 0), new DateTime(2012, 1, 1, 8, 59, 0), UserTimeZoneMode.DENY_ACCESS),
				new UserTimeSpan(DayOfWeek.Tuesday, new DateTime(2012, 1, 1, 9, 0, 0), new DateTime(2012, 1, 1, 16, 59, 0), UserTimeZoneMode.ALLOW_ACCESS),
				new UserTimeSpan(DayOfWeek.Tuesday, new DateTime(2012, 1, 1, 17, 0, 0), new DateTime(2012, 1, 1, 23, 59, 0), UserTimeZoneMode.DENY_ACCESS),
				new UserTimeSpan(DayOfWeek.Wednesday, new DateTime(2012, 1, 1, 0, 0, 0), new DateTime(2012, 1, 1, 8, 59, 0), UserTimeZoneMode.DENY_ACCESS),
				new UserTimeSpan(DayOfWeek.Wednesday, new DateTime(2012, 1, 1, 9, 0, 0), new DateTime(2012, 1, 1, 16, 59, 0), UserTimeZoneMode.ALLOW_ACCESS),
				new UserTimeSpan(DayOfWeek.Wednesday, new DateTime(2012, 1, 1, 17, 0, 0), new DateTime(2012, 1, 1, 23, 59, 0), UserTimeZoneMode.DENY_ACCESS),
				new UserTimeSpan(DayOfWeek.Thursday, new DateTime(2012, 1, 1, 0, 0, 0), new DateTime(2012, 1, 1, 8, 59, 0), UserTimeZoneMode.DENY_ACCESS),
				new UserTimeSpan(DayOfWeek.Thursday, new DateTime(2012, 1, 1, 9, 0, 0), new DateTime(2012, 1, 1, 16, 59, 0), UserTimeZoneMode.ALLOW_ACCESS),
				new UserTimeSpan(DayOfWeek.Thursday, new DateTime(2012, 1, 1, 17, 0, 0), new DateTime(2012, 1, 1, 23, 59, 0), UserTimeZoneMode.DENY_ACCESS),
				new UserTimeSpan(DayOfWeek.Friday, new DateTime(2012, 1, 1, 0, 0, 0), new DateTime(2012, 1, 1, 8, 59, 0), UserTimeZoneMode.DENY_ACCESS),
				new UserTimeSpan(DayOfWeek.Friday, new DateTime(2012, 1, 1, 9, 0, 0), new DateTime(2012, 1, 1, 16, 59, 0), UserTimeZoneMode.ALLOW_ACCESS),
				new UserTimeSpan(DayOfWeek.Friday, new DateTime(2012, 1, 1, 17, 0, 0), new DateTime(2012, 1, 1, 23, 59, 0), UserTimeZoneMode.DENY_ACCESS),
				new UserTimeSpan(DayOfWeek.Saturday, new DateTime(2012, 1, 1, 0, 0, 0), new DateTime(2012, 1, 1, 8, 59, 0), UserTimeZoneMode.DENY_ACCESS),
				new UserTimeSpan(DayOfWeek.Saturday, new DateTime(2012, 1, 1, 9, 0, 0), new DateTime(2012, 1, 1, 16, 59, 0), UserTimeZoneMode.ALLOW_ACCESS),
				new UserTimeSpan(DayOfWeek.Saturday, new DateTime(2012, 1, 1, 17, 0, 0), new DateTime(2012, 1, 1, 23, 59, 0), UserTimeZoneMode.DENY_ACCESS)
			});
			// Both holidays are kept in local variables because the assignments further down link
			// them to the user and door holiday time zones.
			var christmas = new Holiday(Lang.DefaultNames.Holiday_Christmas, new DateTime(2000, 12, 25), true, 0, null) { Partition = this };
			Holidays.Add(christmas);
			var newyears = new Holiday(Lang.DefaultNames.Holiday_NewYears, new DateTime(2000, 01, 01), true, 1, null) { Partition = this };
			Holidays.Add(newyears);
			// Creates MaxHolidayGroups (50) user holiday groups, numbered 0 to 49 through the
			// first constructor argument, all soft-deleted through DeletedOn. The same format
			// string with the index formatted into it supplies both the name and the description.
			for (idx = 0; idx < MaxHolidayGroups; idx++) {
				UserHolidayGroups.Add(new HolidayUserGroup(idx, string.Format(Lang.DefaultNames.User_HolidayGroup, idx), string.Format(Lang.DefaultNames.User_HolidayGroup, idx)) { Partition = this, DeletedOn = DateTime.UtcNow });
			}
			// These two picks use the collection's own enumeration order rather than an OrderBy.
			// For the List created by the constructors that is insertion order, so groups 0 and 1
			// are activated as no-holidays and standard-holidays. Skip(0).Take(1).First() yields
			// the same element as First().
			var noHoliday = UserHolidayGroups.Skip(0).Take(1).First().Activate(Lang.DefaultNames.HolidayGroup_NoHolidays, Lang.DefaultNames.HolidayGroup_NoHolidays_Description);
			var standardHoliday = UserHolidayGroups.Skip(1).Take(1).First().Activate(Lang.DefaultNames.HolidayGroup_StandardHolidays, Lang.DefaultNames.HolidayGroup_StandardHolidays_Description);
			// Creates 50 placeholder holiday time zones for users, with CustomerIdentifier 0 to
			// 49, each soft-deleted and holding a single DENY_ACCESS span from 00:00 to 23:59.
			for (idx = 0; idx < MaxHolidayGroups; idx++) {
				HolidayUserGroupTimeZones.Add(new HolidayUserGroupTimeZone(string.Format(Lang.DefaultNames.User_HolidayGroupTimeZone, idx), string.Format(Lang.DefaultNames.User_HolidayGroupTimeZone, idx)) {
					Partition = this,
					CustomerIdentifier = idx,
					DeletedOn = DateTime.UtcNow,
					TimeSpans = new List<HolidayUserGroupTimeSpan> {
						new HolidayUserGroupTimeSpan(new DateTime(2012, 1, 1, 0, 0, 0), new DateTime(2012, 1, 1, 23, 59, 0), UserTimeZoneMode.DENY_ACCESS)
					}
				});
			}
			//by default, create timezones
			var noaccess = HolidayUserGroupTimeZones.OrderBy(a => a.Id).Skip(0).First().Activate(Lang.DefaultNames.User_HolidayGroupTimeZone_NoAccess, Lang.DefaultNames.User_HolidayGroupTimeZone_NoAccess_Description);
			// noaccess was chosen above by ordering on Id. LINQ's OrderBy is a stable sort, so
			// entries whose Id values tie keep the order in which they were added. Its placeholder
			// span is removed and ReplaceWith then supplies the final list, which for this zone is
			// again a single DENY_ACCESS span for the whole day.
			noaccess.TimeSpans.Remove(noaccess.TimeSpans.First());
			noaccess.TimeSpans.ReplaceWith(new HolidayUserGroupTimeSpan[] {
				new HolidayUserGroupTimeSpan(new DateTime(2012, 1, 1, 0, 0, 0), new DateTime(2012, 1, 1, 23, 59, 0), UserTimeZoneMode.DENY_ACCESS)
			});
			// The second entry by Id becomes the holiday 9-to-5 zone. Its boundaries differ from
			// those of the weekly user 9-to-5 zone: access is allowed from 09:00 to 17:00 and
			// denial resumes at 17:01, while the weekly zone allows access until 16:59 and denies
			// it from 17:00.
			var n95Am = HolidayUserGroupTimeZones.OrderBy(a => a.Id).Skip(1).First().Activate(Lang.DefaultNames.User_HolidayGroupTimeZone_Access9to5, Lang.DefaultNames.User_HolidayGroupTimeZone_Access9to5_Description);
			n95Am.TimeSpans.Remove(n95Am.TimeSpans.First());
			n95Am.TimeSpans.ReplaceWith(new HolidayUserGroupTimeSpan[] {
				new HolidayUserGroupTimeSpan(new DateTime(2012, 1, 1, 0, 0, 0), new DateTime(2012, 1, 1, 8, 59, 0), UserTimeZoneMode.DENY_ACCESS),
				new HolidayUserGroupTimeSpan(new DateTime(2012, 1, 1, 9, 0, 0), new DateTime(2012, 1, 1, 17, 0, 0), UserTimeZoneMode.ALLOW_ACCESS),
				new HolidayUserGroupTimeSpan(new DateTime(2012, 1, 1, 17, 1, 0), new DateTime(2012, 1, 1, 23, 59, 0), UserTimeZoneMode.DENY_ACCESS)
			});
			// Both holidays are linked to the holiday no-access time zone through the
			// standard-holidays group. The no-holidays group receives no assignment in this
			// method.
			christmas.HolidayUserGroups.Add(new HolidayUserGroupAssignment(christmas, noaccess, standardHoliday));
			newyears.HolidayUserGroups.Add(new HolidayUserGroupAssignment(newyears, noaccess, standardHoliday));
			// The two door holiday groups are added active, unlike the user holiday groups, with
			// no DeletedOn and no numbered placeholders. They go in the order no-holidays, then
			// standard-holidays, and that order matters because the assignments below pick the
			// standard group with Last().
			DoorHolidayGroups.Add(new HolidayDoorGroup(Lang.DefaultNames.HolidayGroup_NoHolidays, Lang.DefaultNames.HolidayGroup_NoHolidays_Description) { Partition = this });
			DoorHolidayGroups.Add(new HolidayDoorGroup(Lang.DefaultNames.HolidayGroup_StandardHolidays, Lang.DefaultNames.HolidayGroup_StandardHolidays_Description) { Partition = this });
			// This holiday door zone requires a card from 00:00 to 23:59 on the holiday.
			var cardDuringHoliday = new HolidayDoorGroupTimeZone(Lang.DefaultNames.Door_HolidayDoorGroupTimeZone_CardDuringHoliday, Lang.DefaultNames.Door_HolidayDoorGroupTimeZone_CardDuringHoliday_Description) { Partition = this };
			cardDuringHoliday.TimeSpans.AddRange(new HolidayDoorGroupTimeSpan[] {
				new HolidayDoorGroupTimeSpan(new DateTime(2011, 1, 1, 0, 0, 0), new DateTime(2011, 1, 1, 23, 59, 0), DoorTimeZoneMode.Card)
			});
			// Lockdown for the whole holiday. This span ends at 23:59:59, while the card span
			// above ends at 23:59.
			var closedInHoliday = new HolidayDoorGroupTimeZone(Lang.DefaultNames.Door_HolidayDoorGroupTimeZone_ClosedDuringHoliday, Lang.DefaultNames.Door_HolidayDoorGroupTimeZone_ClosedDuringHoliday_Description) { Partition = this };
			closedInHoliday.TimeSpans.AddRange(new HolidayDoorGroupTimeSpan[] {
				new HolidayDoorGroupTimeSpan(new DateTime(2011, 1, 1, 0, 0, 0), new DateTime(2011, 1, 1, 23, 59, 59), DoorTimeZoneMode.Lockdown)
			});
			// Both holiday door zones join the partition, but only cardDuringHoliday is assigned
			// to a holiday below. closedInHoliday is stored without any holiday assignment.
			HolidayDoorGroupTimeZones.Add(cardDuringHoliday);
			HolidayDoorGroupTimeZones.Add(closedInHoliday);
			// DoorHolidayGroups.Last() is the standard-holidays group only because it was added
			// second above. Adding another door holiday group before these lines would change
			// which group the two holidays are assigned to.
			christmas.HolidayDoorGroups.Add(new HolidayDoorGroupAssignment(christmas, cardDuringHoliday, DoorHolidayGroups.Last()));
			newyears.HolidayDoorGroups.Add(new HolidayDoorGroupAssignment(newyears, cardDuringHoliday, DoorHolidayGroups.Last()));

			// Four weekly door time zones follow. Each is added to DoorTimeZones before its spans
			// are filled, which works because the collection holds the same object that the spans
			// are then added to. lockedDown holds seven Lockdown spans covering 00:00 to 23:59
			// every day.
			var lockedDown = new DoorTimeZone(Lang.DefaultNames.Door_TimeZone_LockedDown, Lang.DefaultNames.Door_TimeZone_LockedDown_Description) { Partition = this };
			DoorTimeZones.Add(lockedDown);
			lockedDown.TimeSpans.AddRange(new DoorTimeSpan[] {
				new DoorTimeSpan() { DayOfWeek = DayOfWeek.Sunday, StartTime = new DateTime(2012, 1, 1, 0, 0, 0), StopTime = new DateTime(2012, 1, 1, 23, 59, 0), TimeSpanState = DoorTimeZoneMode.Lockdown },
				new DoorTimeSpan() { DayOfWeek = DayOfWeek.Monday, StartTime = new DateTime(2012, 1, 1, 0, 0, 0), StopTime = new DateTime(2012, 1, 1, 23, 59, 0), TimeSpanState = DoorTimeZoneMode.Lockdown },
				new DoorTimeSpan() { DayOfWeek = DayOfWeek.Tuesday, StartTime = new DateTime(2012, 1, 1, 0, 0, 0), StopTime = new DateTime(2012, 1, 1, 23, 59, 0), TimeSpanState = DoorTimeZoneMode.Lockdown },
				new DoorTimeSpan() { DayOfWeek = DayOfWeek.Wednesday, StartTime = new DateTime(2012, 1, 1, 0, 0, 0), StopTime = new DateTime(2012, 1, 1, 23, 59, 0), TimeSpanState = DoorTimeZoneMode.Lockdown },
				new DoorTimeSpan() { DayOfWeek = DayOfWeek.Thursday, StartTime = new DateTime(2012, 1, 1, 0, 0, 0), StopTime = new DateTime(2012, 1, 1, 23, 59, 0), TimeSpanState = DoorTimeZoneMode.Lockdown },
				new DoorTimeSpan() { DayOfWeek = DayOfWeek.Friday, StartTime = new DateTime(2012, 1, 1, 0, 0, 0), StopTime = new DateTime(2012, 1, 1, 23, 59, 0), TimeSpanState = DoorTimeZoneMode.Lockdown },
				new DoorTimeSpan() { DayOfWeek = DayOfWeek.Saturday, StartTime = new DateTime(2012, 1, 1, 0, 0, 0), StopTime = new DateTime(2012, 1, 1, 23, 59, 0), TimeSpanState = DoorTimeZoneMode.Lockdown }
			});
			// alwaysUnlocked uses the Unlock mode for the full day on all seven days.
			var alwaysUnlocked = new DoorTimeZone(Lang.DefaultNames.Door_TimeZone_AlwaysUnlocked, Lang.DefaultNames.Door_TimeZone_AlwaysUnlocked_Description) { Partition = this };
			DoorTimeZones.Add(alwaysUnlocked);
			alwaysUnlocked.TimeSpans.AddRange(new DoorTimeSpan[] {
				new DoorTimeSpan() { DayOfWeek = DayOfWeek.Sunday, StartTime = new DateTime(2012, 1, 1, 0, 0, 0), StopTime = new DateTime(2012, 1, 1, 23, 59, 0), TimeSpanState = DoorTimeZoneMode.Unlock },
				new DoorTimeSpan() { DayOfWeek = DayOfWeek.Monday, StartTime = new DateTime(2012, 1, 1, 0, 0, 0), StopTime = new DateTime(2012, 1, 1, 23, 59, 0), TimeSpanState = DoorTimeZoneMode.Unlock },
				new DoorTimeSpan() { DayOfWeek = DayOfWeek.Tuesday, StartTime = new DateTime(2012, 1, 1, 0, 0, 0), StopTime = new DateTime(2012, 1, 1, 23, 59, 0), TimeSpanState = DoorTimeZoneMode.Unlock },
				new DoorTimeSpan() { DayOfWeek = DayOfWeek.Wednesday, StartTime = new DateTime(2012, 1, 1, 0, 0, 0), StopTime = new DateTime(2012, 1, 1, 23, 59, 0), TimeSpanState = DoorTimeZoneMode.Unlock },
				new DoorTimeSpan() { DayOfWeek = DayOfWeek.Thursday, StartTime = new DateTime(2012, 1, 1, 0, 0, 0), StopTime = new DateTime(2012, 1, 1, 23, 59, 0), TimeSpanState = DoorTimeZoneMode.Unlock },
				new DoorTimeSpan() { DayOfWeek = DayOfWeek.Friday, StartTime = new DateTime(2012, 1, 1, 0, 0, 0), StopTime = new DateTime(2012, 1, 1, 23, 59, 0), TimeSpanState = DoorTimeZoneMode.Unlock },
				new DoorTimeSpan() { DayOfWeek = DayOfWeek.Saturday, StartTime = new DateTime(2012, 1, 1, 0, 0, 0), StopTime = new DateTime(2012, 1, 1, 23, 59, 0), TimeSpanState = DoorTimeZoneMode.Unlock }
			});
			// Sunday uses Card while Monday to Saturday use CardOrPin.
			var alwaysCard = new DoorTimeZone(Lang.DefaultNames.Door_TimeZone_AlwaysCard, Lang.DefaultNames.Door_TimeZone_AlwaysCard_Description) { Partition = this };
			DoorTimeZones.Add(alwaysCard);
			alwaysCard.TimeSpans.AddRange(new DoorTimeSpan[] {
				new DoorTimeSpan() { DayOfWeek = DayOfWeek.Sunday, StartTime = new DateTime(2012, 1, 1, 0, 0, 0), StopTime = new DateTime(2012, 1, 1, 23, 59, 0), TimeSpanState = DoorTimeZoneMode.Card },
				new DoorTimeSpan() { DayOfWeek = DayOfWeek.Monday, StartTime = new DateTime(2012, 1, 1, 0, 0, 0), StopTime = new DateTime(2012, 1, 1, 23, 59, 0), TimeSpanState = DoorTimeZoneMode.CardOrPin},
				new DoorTimeSpan() { DayOfWeek = DayOfWeek.Tuesday, StartTime = new DateTime(2012, 1, 1, 0, 0, 0), StopTime = new DateTime(2012, 1, 1, 23, 59, 0), TimeSpanState = DoorTimeZoneMode.CardOrPin },
				new DoorTimeSpan() { DayOfWeek = DayOfWeek.Wednesday, StartTime = new DateTime(2012, 1, 1, 0, 0, 0), StopTime = new DateTime(2012, 1, 1, 23, 59, 0), TimeSpanState = DoorTimeZoneMode.CardOrPin },
				new DoorTimeSpan() { DayOfWeek = DayOfWeek.Thursday, StartTime = new DateTime(2012, 1, 1, 0, 0, 0), StopTime = new DateTime(2012, 1, 1, 23, 59, 0), TimeSpanState = DoorTimeZoneMode.CardOrPin },
				new DoorTimeSpan() { DayOfWeek = DayOfWeek.Friday, StartTime = new DateTime(2012, 1, 1, 0, 0, 0), StopTime = new DateTime(2012, 1, 1, 23, 59, 0), TimeSpanState = DoorTimeZoneMode.CardOrPin },
				new DoorTimeSpan() { DayOfWeek = DayOfWeek.Saturday, StartTime = new DateTime(2012, 1, 1, 0, 0, 0), StopTime = new DateTime(2012, 1, 1, 23, 59, 0), TimeSpanState = DoorTimeZoneMode.CardOrPin }
			});
			// n95Card uses the same boundaries as the weekly user 9-to-5 zone, with three spans
			// per day and 21 in all: Lockdown from 00:00 to 08:59, Card from 09:00 to 16:59 and
			// Lockdown from 17:00 to 23:59.
			var n95Card = new DoorTimeZone(Lang.DefaultNames.Door_TimeZone_Card9to5, Lang.DefaultNames.Door_TimeZone_Card9to5_Description) { Partition = this };
			DoorTimeZones.Add(n95Card);
			n95Card.TimeSpans.AddRange(new DoorTimeSpan[] {
				new DoorTimeSpan() { DayOfWeek = DayOfWeek.Sunday, StartTime = new DateTime(2012, 1, 1, 0, 0, 0), StopTime = new DateTime(2012, 1, 1, 8, 59, 0), TimeSpanState = DoorTimeZoneMode.Lockdown },
				new DoorTimeSpan() { DayOfWeek = DayOfWeek.Sunday, StartTime = new DateTime(2012, 1, 1, 9, 0, 0), StopTime = new DateTime(2012, 1, 1, 16, 59, 0), TimeSpanState = DoorTimeZoneMode.Card },
				new DoorTimeSpan() { DayOfWeek = DayOfWeek.Sunday, StartTime = new DateTime(2012, 1, 1, 17, 0, 0), StopTime = new DateTime(2012, 1, 1, 23, 59, 0), TimeSpanState = DoorTimeZoneMode.Lockdown },

				new DoorTimeSpan() { DayOfWeek = DayOfWeek.Monday, StartTime = new DateTime(2012, 1, 1, 0, 0, 0), StopTime = new DateTime(2012, 1, 1, 8, 59, 0), TimeSpanState = DoorTimeZoneMode.Lockdown },
				new DoorTimeSpan() { DayOfWeek = DayOfWeek.Monday, StartTime = new DateTime(2012, 1, 1, 9, 0, 0), StopTime = new DateTime(2012, 1, 1, 16, 59, 0), TimeSpanState = DoorTimeZoneMode.Card },
				new DoorTimeSpan() { DayOfWeek = DayOfWeek.Monday, StartTime = new DateTime(2012, 1, 1, 17, 0, 0), StopTime = new DateTime(2012, 1, 1, 23, 59, 0), TimeSpanState = DoorTimeZoneMode.Lockdown },

				new DoorTimeSpan() { DayOfWeek = DayOfWeek.Tuesday, StartTime = new DateTime(2012, 1, 1, 0, 0, 0), StopTime = new DateTime(2012, 1, 1, 8, 59, 0), TimeSpanState = DoorTimeZoneMode.Lockdown },
				new DoorTimeSpan() { DayOfWeek = DayOfWeek.Tuesday, StartTime = new DateTime(2012, 1, 1, 9, 0, 0), StopTime = new DateTime(2012, 1, 1, 16, 59, 0), TimeSpanState = DoorTimeZoneMode.Card },
				new DoorTimeSpan() { DayOfWeek = DayOfWeek.Tuesday, StartTime = new DateTime(2012, 1, 1, 17, 0, 0), StopTime = new DateTime(2012, 1, 1, 23, 59, 0), TimeSpanState = DoorTimeZoneMode.Lockdown },

				new DoorTimeSpan() { DayOfWeek = DayOfWeek.Wednesday, StartTime = new DateTime(2012, 1, 1, 0, 0, 0), StopTime = new DateTime(2012, 1, 1, 8, 59, 0), TimeSpanState = DoorTimeZoneMode.Lockdown },
				new DoorTimeSpan() { DayOfWeek = DayOfWeek.Wednesday, StartTime = new DateTime(2012, 1, 1, 9, 0, 0), StopTime = new DateTime(2012, 1, 1, 16, 59, 0), TimeSpanState = DoorTimeZoneMode.Card },
				new DoorTimeSpan() { DayOfWeek = DayOfWeek.Wednesday, StartTime = new DateTime(2012, 1, 1, 17, 0, 0), StopTime = new DateTime(2012, 1, 1, 23, 59, 0), TimeSpanState = DoorTimeZoneMode.Lockdown },

				new DoorTimeSpan() { DayOfWeek = DayOfWeek.Thursday, StartTime = new DateTime(2012, 1, 1, 0, 0, 0), StopTime = new DateTime(2012, 1, 1, 8, 59, 0), TimeSpanState = DoorTimeZoneMode.Lockdown },
				new DoorTimeSpan() { DayOfWeek = DayOfWeek.Thursday, StartTime = new DateTime(2012, 1, 1, 9, 0, 0), StopTime = new DateTime(2012, 1, 1, 16, 59, 0), TimeSpanState = DoorTimeZoneMode.Card },
				new DoorTimeSpan() { DayOfWeek = DayOfWeek.Thursday, StartTime = new DateTime(2012, 1, 1, 17, 0, 0), StopTime = new DateTime(2012, 1, 1, 23, 59, 0), TimeSpanState = DoorTimeZoneMode.Lockdown },

				new DoorTimeSpan() { DayOfWeek = DayOfWeek.Friday, StartTime = new DateTime(2012, 1, 1, 0, 0, 0), StopTime = new DateTime(2012, 1, 1, 8, 59, 0), TimeSpanState = DoorTimeZoneMode.Lockdown },
				new DoorTimeSpan() { DayOfWeek = DayOfWeek.Friday, StartTime = new DateTime(2012, 1, 1, 9, 0, 0), StopTime = new DateTime(2012, 1, 1, 16, 59, 0), TimeSpanState = DoorTimeZoneMode.Card },
				new DoorTimeSpan() { DayOfWeek = DayOfWeek.Friday, StartTime = new DateTime(2012, 1, 1, 17, 0, 0), StopTime = new DateTime(2012, 1, 1, 23, 59, 0), TimeSpanState = DoorTimeZoneMode.Lockdown },

				new DoorTimeSpan() { DayOfWeek = DayOfWeek.Saturday, StartTime = new DateTime(2012, 1, 1, 0, 0, 0), StopTime = new DateTime(2012, 1, 1, 8, 59, 0), TimeSpanState = DoorTimeZoneMode.Lockdown },
				new DoorTimeSpan() { DayOfWeek = DayOfWeek.Saturday, StartTime = new DateTime(2012, 1, 1, 9, 0, 0), StopTime = new DateTime(2012, 1, 1, 16, 59, 0), TimeSpanState = DoorTimeZoneMode.Card },
				new DoorTimeSpan() { DayOfWeek = DayOfWeek.Saturday, StartTime = new DateTime(2012, 1, 1, 17, 0, 0), StopTime = new DateTime(2012, 1, 1, 23, 59, 0), TimeSpanState = DoorTimeZoneMode.Lockdown }
			});

			// Three fixed rules with DayOfWeek 0. For the Database sink, one accepts every type
			// through the * wildcard at priority int.MaxValue and one rejects
			// READER_CREDENTIAL_ERROR at priority 1. For the signalr sink, one accepts every type
			// at int.MaxValue. The customer argument is copied onto each rule here and below, and
			// this method never assigns it to the partition's own Customer or CustomerId.
			NotificationRules.AddRange(new List<NotificationRule> {
				new NotificationRule() { DayOfWeek=0, DestinationSinkId="Database", Accept=true, Priority=int.MaxValue, NotificationTypesCSV="*", Customer = customer },
				new NotificationRule() { DayOfWeek=0, DestinationSinkId="Database", Accept=false, Priority=1, NotificationTypesCSV="READER_CREDENTIAL_ERROR", Customer = customer },
				new NotificationRule() { DayOfWeek=0, DestinationSinkId="signalr", Accept=true, Priority=int.MaxValue, NotificationTypesCSV="*", Customer = customer }
			});

			// Appends per-context signalr rules for six contexts. After lowercasing, each string
			// must equal one of the values SetNotificaionRules compares against, or nothing is
			// added. A READER field falls into the Reader, Door & Reader and Elevator & Reader
			// sets, so it gets three rules with different Context labels.
			NotificationRules.AddRange(SetNotificaionRules("Door", customer).AsEnumerable());
			NotificationRules.AddRange(SetNotificaionRules("Floor", customer).AsEnumerable());
			NotificationRules.AddRange(SetNotificaionRules("Reader", customer).AsEnumerable());
			NotificationRules.AddRange(SetNotificaionRules("Door & Reader", customer).AsEnumerable());
			NotificationRules.AddRange(SetNotificaionRules("Elevator & Reader", customer).AsEnumerable());
			NotificationRules.AddRange(SetNotificaionRules("IO", customer).AsEnumerable());

			// Fifteen display styles keyed by notification type, some narrowed by an Expression
			// listing STATE values separated by commas. Only READER_ACCESS_GRANTED and the
			// successful ACTIONPLAN_MESSAGE use the NotificationValid color, with no sound, and
			// every other entry uses NotificationAlert with beep.mp3. ACTIONPLAN_MESSAGE appears
			// twice, told apart only by its Expression.
			NotificationStyles.AddRange(new List<NotificationStyle> {
				new NotificationStyle { NotificationTypesCSV="READER_ACCESS_GRANTED", Customer = customer, Color = Vendor.NotificationValid},
				new NotificationStyle { NotificationTypesCSV="ACTIONPLAN_MESSAGE", Expression = "STATE=SUCCESS", Customer = customer, Color = Vendor.NotificationValid},
				new NotificationStyle { NotificationTypesCSV="ACTIONPLAN_MESSAGE", Expression="STATE=ERROR", Customer = customer, Color = Vendor.NotificationAlert, Sound="beep.mp3"},
				new NotificationStyle { NotificationTypesCSV="DOOR_CONTACT_STATE", Expression = "STATE=FORCED_OPEN,HELD_OPEN", Customer = customer, Color = Vendor.NotificationAlert, Sound="beep.mp3"},
				new NotificationStyle { NotificationTypesCSV="PANEL_STATUS", Expression="STATE=OFFLINE,FIRMWARE_UPDATE_FAILED", Customer = customer, Color = Vendor.NotificationAlert, Sound="beep.mp3"},
				new NotificationStyle { NotificationTypesCSV="SCHLAGE_LOCK_STATE", Expression = "STATE=SCHLAGE_LOCK_UNLINKED,SCHLAGE_LOCK_MAGNETIC_TAMPER,SCHLAGE_LOCK_BLUEETOOTH_TAMPER,SCHLAGE_LOCK_CORRUPTED_DATABASE,SCHLAGE_LOCK_LOST_CONNECTION", Customer = customer, Color = Vendor.NotificationAlert, Sound="beep.mp3"},
				new NotificationStyle { NotificationTypesCSV="SCHLAGE_LOCK_BATTERY_STATUS", Expression = "STATE=SCHLAGE_LOCK_LOW_BATTERY,SCHLAGE_LOCK_CRIT_BATTERY", Customer = customer, Color = Vendor.NotificationAlert, Sound="beep.mp3"},
				new NotificationStyle { NotificationTypesCSV="SCHLAGE_BUFFER_OVERRUN", Expression = "STATE=SCHLAGE_GATEWAY_BUFFER_OVERUN,SCHLAGE_LOCK_BUFFER_OVERUN", Customer = customer, Color = Vendor.NotificationAlert, Sound="beep.mp3"},
				new NotificationStyle { NotificationTypesCSV="READER_APB_STATUS", Customer = customer, Color = Vendor.NotificationAlert, Sound="beep.mp3"},
				new NotificationStyle { NotificationTypesCSV="READER_ACCESS_DENIED", Customer = customer, Color = Vendor.NotificationAlert, Sound="beep.mp3"},
				new NotificationStyle { NotificationTypesCSV="READER_CREDENTIAL_ERROR", Customer = customer, Color = Vendor.NotificationAlert, Sound="beep.mp3"},
				new NotificationStyle { NotificationTypesCSV="DOOR_OVERRIDE_STATE", Customer = customer, Color = Vendor.NotificationAlert, Sound="beep.mp3"},
				new NotificationStyle { NotificationTypesCSV="FLOOR_OVERRIDE_STATE", Customer = customer, Color = Vendor.NotificationAlert, Sound="beep.mp3"},
				new NotificationStyle { NotificationTypesCSV="PANEL_ERROR", Customer = customer, Color = Vendor.NotificationAlert, Sound="beep.mp3"},
				new NotificationStyle { NotificationTypesCSV="DOOR_SECURITY_LEVEL", Customer = customer, Color = Vendor.NotificationAlert, Sound="beep.mp3"}
			});
			// Returns the same instance. All additions are made to the in-memory collections, and
			// nothing here saves them.
			return this;
		}

		/// <summary>
		/// Builds one accept rule for each qualifying field of StateIds within a single context.
		/// GetFields() returns the type's public fields, and only fields with at least one custom
		/// attribute, inherited ones included, are considered. The context is lowercased and
		/// compared with door, floor, reader, io, door &amp; reader and elevator &amp; reader, and
		/// field names are matched by uppercase prefix. For example, an attributed field DOOR_X
		/// yields one rule under the door context and another under door &amp; reader, each with
		/// NotificationTypesCSV DOOR_X.
		/// </summary>
		private List<NotificationRule> SetNotificaionRules(string context, Customer customer) {
			// Each call creates a fresh list, so a field that qualifies for several contexts gets
			// a separate rule object in each one.
			List<NotificationRule> notificationRules = new List<NotificationRule>();

			// Create a FieldInfo for each public field in the enum
			FieldInfo[] allKeys = typeof(ProtectorNet.Notifications.StateIds).GetFields();

			// Fields are visited in the order reflection returns them, and that order becomes the
			// order of the rules in the result.
			foreach (var field in allKeys) {
				// Get all custom attributes of the field        
				object[] attrs = field.GetCustomAttributes(true);

				// A field without any custom attribute is skipped whatever its name.
				if (attrs.Length > 0) {
					// The single-context branches test the context and the name prefix in one
					// condition. A door context with a non-DOOR field therefore falls through the
					// remaining branches, none of which match, and adds nothing. StartsWith is
					// case-sensitive, so only uppercase prefixes match.
					if (context.ToLower().Equals("door") && field.Name.StartsWith("DOOR")) {
						notificationRules.Add(
							new NotificationRule() {
								DayOfWeek = 0,
								Context = Lang.DefaultNames.Door_Notifications,
								DestinationSinkId = "signalr",
								Accept = true,
								Priority = 1,
								NotificationTypesCSV = field.Name,
								Customer = customer
							}
						);
					} else if (context.ToLower().Equals("floor") && field.Name.StartsWith("FLOOR")) {
						// The floor context is given the elevator notifications label.
						notificationRules.Add(
							new NotificationRule() {
								DayOfWeek = 0,
								Context = Lang.DefaultNames.Elevator_Notifications,
								DestinationSinkId = "signalr",
								Accept = true,
								Priority = 1,
								NotificationTypesCSV = field.Name,
								Customer = customer
							}
						);
					} else if (context.ToLower().Equals("reader") && field.Name.StartsWith("READER")) {
						notificationRules.Add(
							new NotificationRule() {
								DayOfWeek = 0,
								Context = Lang.DefaultNames.Reader_Notifications,
								DestinationSinkId = "signalr",
								Accept = true,
								Priority = 1,
								NotificationTypesCSV = field.Name,
								Customer = customer
							}
						);
					} else if (context.ToLower().Equals("io")) {
						// The io, door & reader and elevator & reader branches match on the
						// context first and test the prefixes inside, so once the context matches,
						// a field with the wrong prefix ends the chain without a rule. Here either
						// INPUT or OUTPUT qualifies.
						if (field.Name.StartsWith("INPUT") || field.Name.StartsWith("OUTPUT")) {
							notificationRules.Add(
								new NotificationRule() {
									DayOfWeek = 0,
									Context = Lang.DefaultNames.IO_Notifications,
									DestinationSinkId = "signalr",
									Accept = true,
									Priority = 1,
									NotificationTypesCSV = field.Name,
									Customer = customer
								}
							);
						}
					} else if (context.ToLower().Equals("door & reader")) {
						// Either prefix qualifies, so this set is the union of the door and reader
						// sets, under its own Context label.
						if (field.Name.StartsWith("DOOR") || field.Name.StartsWith("READER")) {
							notificationRules.Add(
								new NotificationRule() {
									DayOfWeek = 0,
									Context = Lang.DefaultNames.Door_Reader_Notifications,
									DestinationSinkId = "signalr",
									Accept = true,
									Priority = 1,
									NotificationTypesCSV = field.Name,
									Customer = customer
								}
							);
						}
					} else if (context.ToLower().Equals("elevator & reader")) {
						// FLOOR or READER fields qualify, making this the union of the floor and
						// reader sets.
						if (field.Name.StartsWith("FLOOR") || field.Name.StartsWith("READER")) {
							notificationRules.Add(
								new NotificationRule() {
									DayOfWeek = 0,
									Context = Lang.DefaultNames.Elevator_Reader_Notifications,
									DestinationSinkId = "signalr",
									Accept = true,
									Priority = 1,
									NotificationTypesCSV = field.Name,
									Customer = customer
								}
							);
						}
					}
				}
			}

			// The list is empty when the context is not recognised or no field qualifies, and the
			// caller appends it as it is.
			return notificationRules;
		}
		/// <summary>
		/// Denotes if this object can be edited directly by the panel livegen
		/// </summary>
		[IgnoreDataMember, JsonIgnore, NotMapped]
		public PanelChangeAffectsMethod AffectsChanges {
			// Every partition returns the same three combined flags, whatever its state, and the
			// attributes above keep this value out of the database and the serializers.
			get => PanelChangeAffectsMethod.PANEL | PanelChangeAffectsMethod.PACKET | PanelChangeAffectsMethod.RUNLIVE;
		}
		/// <summary>
		/// Primary key
		/// </summary>
		[Key, DataMember]
		public int Id { get; set; }
		/// <summary>
		/// Unique name for a partition
		/// </summary>
		[Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Lang.Validation)), StringLength(60, ErrorMessageResourceName = "AttributeStringLength", ErrorMessageResourceType = typeof(Lang.Validation)), DataMember, CommonValidators.MayNotContainValidator('?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '"', '~', ','), SupportsModelBinding, IgnorePanelChange]
		public string Name { get; set; }
		/// <summary>
		/// Optional description for a partition
		/// </summary>
		[StringLength(255, ErrorMessageResourceName = "AttributeStringLength", ErrorMessageResourceType = typeof(Lang.Validation)), DataMember, CommonValidators.MayNotContainValidator('?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '"', '~'), SupportsModelBinding, IgnorePanelChange]
		public string Description { get; set; }
		/// <summary>
		/// the customer which owns this
		/// </summary>
		[Bindable(false)]
		public Customer Customer { get; set; }
		/// <summary>
		/// Points to customer Id
		/// </summary>
		[Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Lang.Validation)), DisplayName("Customer"), ForeignKey("Customer"), DataMember, Bindable(false)]
		public int CustomerId { get; set; }
		/// <summary>
		///gets if the partition is deleted
		/// </summary>
		[NotMapped, IgnoreDataMember, JsonIgnore, Bindable(BindableSupport.No)]
		public bool Deleted { get { if (!DeletedOn.HasValue) return false; return true; } }
		/// <summary>
		/// Used for soft deleting records 
		/// </summary>
		[Bindable(BindableSupport.No), IgnoreDataMember, JsonIgnore]
		public DateTime? DeletedOn { get; set; }
		/// <summary>
		/// denotes whether master external authentication update will work for this customer or not
		/// </summary>
		[Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Lang.Validation)), DataMember, SupportsModelBinding,DefaultValue(true)]
		public bool EnableAutoUpdate {get;set;}
		/// <summary>
		/// enables an external authentication update to occur for a tenant user based on this timer
		/// </summary>
		[Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Lang.Validation)), DataMember, SupportsModelBinding,DefaultValue(15), Range(5,1440, ErrorMessageResourceName = "AttributeRange", ErrorMessageResourceType = typeof(Lang.Validation)), Utilities.UnitType(Utilities.UnitTypes.MINUTES)]
		public int AutoUpdateTimer { get; set; }
		/// <summary>Hours without a card read after which the daily card purge disables a card; none when unset.</summary>
		[DataMember, SupportsModelBinding]
		public int? CardExpiryTime { get; set; }
		/// <summary>
		/// It is private and has no serialization attributes, and neither constructor initializes
		/// it, so it is null until something assigns it.
		/// </summary>
		private ICollection<AdministratorPartitionPrivilege> AdministratorPrivileges { get; set; }
		/// <summary>
		/// Every navigation collection from here on is excluded from DataContract and Json.NET
		/// output, so a serialized partition carries only its scalar members.
		/// </summary>
		[IgnoreDataMember, JsonIgnore]
		public ICollection<HolidayUserGroupTimeZone> HolidayUserGroupTimeZones { get; set; }
		[IgnoreDataMember, JsonIgnore]
		public ICollection<UserTimeZone> UserTimeZones { get; set; }
		[IgnoreDataMember, JsonIgnore]
		public ICollection<HolidayUserGroup> UserHolidayGroups { get; set; }
		[IgnoreDataMember, JsonIgnore]
		public ICollection<InputTimeZone> InputTimeZones { get; set; }
		[IgnoreDataMember, JsonIgnore]
		public ICollection<OutputTimeZone> OutputTimeZones { get; set; }
		[IgnoreDataMember, JsonIgnore]
		public ICollection<HolidayIOGroup> DeviceHolidayGroups { get; set; }
		[IgnoreDataMember, JsonIgnore]
		public ICollection<HolidayInputGroupTimeZone> HolidayInputTimeZones { get; set; }
		[IgnoreDataMember, JsonIgnore]
		public ICollection<HolidayOutputGroupTimeZone> HolidayOutputTimeZones { get; set; }
		[IgnoreDataMember, JsonIgnore]
		public ICollection<DoorTimeZone> DoorTimeZones { get; set; }
		[IgnoreDataMember, JsonIgnore]
		public ICollection<ActionPlan> ActionPlans { get; set; }
		[IgnoreDataMember, JsonIgnore]
		public ICollection<HolidayDoorGroup> DoorHolidayGroups { get; set; }
		/// <summary>
		/// FloorHolidayGroups is set by neither constructor, and neither are
		/// HolidayFloorGroupTimeZones, FloorTimeZones, Sites, CameraIntegrators, Maps, AlertRules,
		/// RuleGroups, AceVariables or Privileges. They are null on a newly built partition, so
		/// code that adds to them must assign a collection first.
		/// </summary>
		[IgnoreDataMember, JsonIgnore]
		public ICollection<HolidayFloorGroup> FloorHolidayGroups { get; set; }
		[IgnoreDataMember, JsonIgnore]
		public ICollection<AccessPrivilegeGroup> AccessGroups { get; set; }
		[IgnoreDataMember, JsonIgnore]
		public ICollection<Holiday> Holidays { get; set; }
		[IgnoreDataMember, JsonIgnore]
		public ICollection<HolidayDoorGroupTimeZone> HolidayDoorGroupTimeZones { get; set; }
		[IgnoreDataMember, JsonIgnore]
		public ICollection<HolidayFloorGroupTimeZone> HolidayFloorGroupTimeZones { get; set; }
		[IgnoreDataMember, JsonIgnore]
		public ICollection<DoorOneTimeRunTimeZone> DoorOneTimeRunTimeZones { get; set; }
		[IgnoreDataMember, JsonIgnore]
		public ICollection<FloorTimeZone> FloorTimeZones { get; set; }
		[IgnoreDataMember, JsonIgnore]
		public ICollection<FloorOneTimeRunTimeZone> FloorOneTimeRunTimeZones { get; set; }
		[IgnoreDataMember, JsonIgnore]
		public ICollection<UserPartitions> Users { get; set; }
		[IgnoreDataMember, JsonIgnore]
		public ICollection<Site> Sites { get; set; }
		[IgnoreDataMember, JsonIgnore]
		public ICollection<CameraIntegrator> CameraIntegrators { get; set; }
		[IgnoreDataMember, JsonIgnore]
		public ICollection<Map> Maps { get; set; }
		/// <summary>
		/// NotificationRules and NotificationStyles are Lists, which provide the AddRange calls
		/// that SetupConfigurationOptions makes. Retyping them as ICollection would break those
		/// calls.
		/// </summary>
		[IgnoreDataMember, JsonIgnore]
		public List<NotificationRule> NotificationRules { get; set; }
		[IgnoreDataMember, JsonIgnore]
		public List<NotificationStyle> NotificationStyles { get; set; }
		[IgnoreDataMember, JsonIgnore]
		public List<LiveCameraRule> LiveCameraRules { get; set; }
		[IgnoreDataMember, JsonIgnore]
		public List<AlertRule> AlertRules { get; set; }
		[IgnoreDataMember, JsonIgnore]
		public List<RuleGroup> RuleGroups { get; set; }
		[IgnoreDataMember, JsonIgnore]
		public List<AceVariable> AceVariables { get; set; }
		/// <summary>
		/// Privileges has no DataMember. Because the class is marked DataContract,
		/// DataContractSerializer and Json.NET serialize only DataMember members, so it is left out
		/// of serialized output too.
		/// </summary>
		public List<Privilege> Privileges { get; set; }
		/// <summary>
		/// Backing constant for MaxTimeZones, and so the number of user time zone placeholders that
		/// SetupConfigurationOptions creates.
		/// </summary>
		internal const int maxTimeZones = 255;
		/// <summary>
		/// The getter always returns 255 and the setter discards its value, so a deserialized or
		/// bound value can never change the limit.
		/// </summary>
		[DataMember, Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Lang.Validation))]
		public int MaxTimeZones { get => maxTimeZones; set { } }
        /// <summary>
        /// Backing constant for MaxHolidayGroups. It sets both the number of user holiday groups
        /// and the number of user holiday time zones that SetupConfigurationOptions creates.
        /// </summary>
        internal const int maxHolidayGroups = 50;
		/// <summary>
		/// Same fixed getter and empty setter as MaxTimeZones, so the value is always 50 whatever
		/// is assigned.
		/// </summary>
		[Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Lang.Validation)), DataMember, DefaultValue(maxHolidayGroups)]
		public int MaxHolidayGroups { get => maxHolidayGroups; set { } }
		/// <summary>
		/// If this partition has some data that is pending changes to send
		/// </summary>
		[DataMember, DefaultValue(false)]
		public bool PendingChanges { get; set; }
		/// <summary>
		/// Access privilege groups of this partition that share readers or floors are merged rather than refused
		/// </summary>
		[DataMember, DefaultValue(false)]
		public bool MergeAPGConflicts { get; set; }

		/// <summary>
		/// Used when no name is supplied. It creates twenty collections so that the setup method
		/// can call Add and AddRange on them at once. DefaultValue attributes only describe
		/// defaults, so the explicit assignments at the end are what give AutoUpdateTimer 15 and
		/// EnableAutoUpdate true. 15 lies inside the 5 to 1440 range that its validator accepts.
		/// </summary>
		public Partition() {
			HolidayUserGroupTimeZones = new List<HolidayUserGroupTimeZone>();
			UserTimeZones = new List<UserTimeZone>();
			UserHolidayGroups = new List<HolidayUserGroup>();
			DoorTimeZones = new List<DoorTimeZone>();
			DoorHolidayGroups = new List<HolidayDoorGroup>();
			Holidays = new List<Holiday>();
			HolidayDoorGroupTimeZones = new List<HolidayDoorGroupTimeZone>();
			AccessGroups = new List<AccessPrivilegeGroup>();
			DoorOneTimeRunTimeZones = new List<DoorOneTimeRunTimeZone>();
			FloorOneTimeRunTimeZones = new List<FloorOneTimeRunTimeZone>();
			Users = new List<UserPartitions>();
			HolidayInputTimeZones = new List<HolidayInputGroupTimeZone>();
			HolidayOutputTimeZones = new List<HolidayOutputGroupTimeZone>();
			InputTimeZones = new List<InputTimeZone>();
			OutputTimeZones = new List<OutputTimeZone>();
			DeviceHolidayGroups = new List<HolidayIOGroup>();
			ActionPlans = new List<ActionPlan>();
			NotificationRules = new List<NotificationRule>();
			NotificationStyles = new List<NotificationStyle>();
			LiveCameraRules = new List<LiveCameraRule>();
			AutoUpdateTimer = 15;
			EnableAutoUpdate = true;
		}

		/// <summary>
		/// Sets Name and Description without checking them; the Required, StringLength and
		/// excluded-character attributes apply only when validation runs. The rest repeats the
		/// parameterless constructor line for line, so a collection initialized in one constructor
		/// is initialized by the other only if it is added there too.
		/// </summary>
		public Partition(string name, string description = null) {
			Name = name;
			Description = description;
			HolidayUserGroupTimeZones = new List<HolidayUserGroupTimeZone>();
			UserTimeZones = new List<UserTimeZone>();
			UserHolidayGroups = new List<HolidayUserGroup>();
			DoorTimeZones = new List<DoorTimeZone>();
			DoorHolidayGroups = new List<HolidayDoorGroup>();
			Holidays = new List<Holiday>();
			HolidayDoorGroupTimeZones = new List<HolidayDoorGroupTimeZone>();
			AccessGroups = new List<AccessPrivilegeGroup>();
			DoorOneTimeRunTimeZones = new List<DoorOneTimeRunTimeZone>();
			FloorOneTimeRunTimeZones = new List<FloorOneTimeRunTimeZone>();
			Users = new List<UserPartitions>();
			HolidayInputTimeZones = new List<HolidayInputGroupTimeZone>();
			HolidayOutputTimeZones = new List<HolidayOutputGroupTimeZone>();
			InputTimeZones = new List<InputTimeZone>();
			OutputTimeZones = new List<OutputTimeZone>();
			DeviceHolidayGroups = new List<HolidayIOGroup>();
			ActionPlans = new List<ActionPlan>();
			NotificationRules = new List<NotificationRule>();
			NotificationStyles = new List<NotificationStyle>();
			LiveCameraRules = new List<LiveCameraRule>();
			AutoUpdateTimer = 15;
			EnableAutoUpdate = true;
		}
	}
}
