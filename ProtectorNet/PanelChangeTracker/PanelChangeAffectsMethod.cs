/*
 * Bit flags that combine with OR; for example, Add | Modify is 5.
 */
using System;

namespace ProtectorNet.PanelChangeTracker
{
    /// <summary>
    /// Each member is a distinct power of two, so any OR of them decodes back into the single
    /// changes it holds.
    /// </summary>
    [Flags]
    public enum PanelChangeAffectsMethod
    {
        /// <summary>
        /// Zero sets no bit, so a test such as (value &amp; None) != 0 is never true; compare the
        /// whole value with None instead.
        /// </summary>
        None = 0,
        Add = 1,
        Delete = 2,
        Modify = 4,
        // The names the entities use: one of the changes above, none, or all three.
        AffectsNothing = None, ViaParentOrSibling = None,
        /// <summary>
        /// An alias carries the same bits as the member it names, so Creation == Add.
        /// </summary>
        Creation = Add, NewAdded = Add, Post = Add,
        Deletion = Delete, NewDeleted = Delete,
        Modification = Modify, NewProperties = Modify, Update = Modify, Put = Modify, Patch = Modify,
        /// <summary>
        /// Always is 1 | 2 | 4 = 7, and every alias here equals it, so ToString on 7 may return any
        /// of these names.
        /// </summary>
        Always = Add | Delete | Modify, AlwaysInclude = Always, All = Always, AllChanges = Always, OnAnyChanges = Always, Both = Always,
        Panel = Always, PANEL = Always, Site = Always, Readers = Always, HardwareReaders = Always, Relays = Always, Users = Always, UsersAndGlobal = Always,
        AccessPoint = Always, ImmediateAccessPoint = Always, Controllers = Always, EntireController = Always, Database = Always, Basic = Always, Related = Always,
        HolidayIOGroup = Always, HolidayIOGroupAssignment = Always, BothFloors = Always, BothPanels = Always, BothDoorsTimeZones = Always,
        AllFloorsInPartition = Always, AllFloorsOnPanel = Always, AffectChangesAndMaster = Always, AffectChangesAndSlaves = Always,
        AffectAlarmFeatureAndConfig = Always, TraverseUp = Always, RUNLIVE = Always, PanelIdSet = Always, PACKET = Always, NetSync = Always
    }
}
