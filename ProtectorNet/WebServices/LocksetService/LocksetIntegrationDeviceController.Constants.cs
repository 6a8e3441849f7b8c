/*
 * Groups the names used to label lock-integration records: string constants for integration entity
 * kinds, local entity kinds, gateway states, entity states and suggested actions, plus one enum
 * for lockset states. They are nested inside a partial controller class, so other parts of that
 * class can refer to them by short names. No logic or state lives here; callers compare stored or
 * received values against these constants.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.FeatureManagement.Mvc;
using ProtectorNet.CommonActors;
using ProtectorNet.DateHelpers;
using ProtectorNet.Db;
using ProtectorNet.ModelBinder;
using ProtectorNet.MultiTenant.Database;

namespace ProtectorNet.WebServices.LocksetService;

public partial class LocksetIntegrationDeviceController : SydeRo
{
    /// <summary>
    /// These are plain string constants, so comparing them with == is ordinal and case-sensitive;
    /// "gateway" would not match Gateway.
    /// </summary>
    public static class IntegrationEntityTypes
    {
        public const string Gateway = "Gateway";
        public const string Lockset = "Lockset";
    }

    public static class LocalEntityTypes
    {
        public const string Panel = "Panel";
        public const string Door = "Door";
    }

    /// <summary>
    /// Gateway states are kept as strings, while lockset states below are an enum, so the two kinds
    /// of status are compared in different ways.
    /// </summary>
    public static class GatewayStatuses
    {
        public const string Active = "Active";
        public const string New = "New";
        public const string Missing = "Missing";
    }

    /// <summary>
    /// Unlike the string sets, this enum's members carry integers 0 to 3 in declaration order
    /// (Active = 0, Missing = 3); inserting a member in the middle renumbers every member after it.
    /// </summary>
    public enum LocksetStatuses
    {
        Active,
        Discovered,
        Unlinked,
        Missing
    }

    /// <summary>
    /// MissingCandidate and VendorDeleted are separate values, so code that tests for one state
    /// does not match the other.
    /// </summary>
    public static class IntegrationEntityStatuses
    {
        public const string Active = "Active";
        public const string MissingCandidate = "MissingCandidate";
        public const string Unlinked = "Unlinked";
        public const string VendorDeleted = "VendorDeleted";
    }

    /// <summary>
    /// None is a real value, so "no action" is stored as the string "None" rather than as null.
    /// </summary>
    public static class SuggestedActions
    {
        public const string None = "None";
        public const string AddAsPanel = "AddAsPanel";
        public const string ReviewMissing = "ReviewMissing";
        public const string AddAsDoor = "AddAsDoor";
    }
}
