/*
 * Builds predicate pieces that callers chain through a LinqKit ExpressionStarter to filter
 * HardwarePanel rows by partition id, site id or live connection state. Each builder appends an Or
 * or And clause chosen by the FilterCondition and throws ArgumentException for any other
 * condition. The status builder reads the tenant's tracked entities when it runs, so session must
 * already be set. The last two methods return in-memory delegates that match one not-deleted
 * Elevator or DoorBase by id.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using LinqKit;
using ProtectorNet.Db;
using ProtectorNet.StatusManager.Abstract;
using ProtectorNet.StatusManager.Abstract.Enums;
using ProtectorNet.WebAPI.Common;


namespace ProtectorNet.WebServices.PanelsService
{
    public partial class PanelsController : SydeRo
    {
        #region Gets

        #region Partitions
        
        #region Expressions

        private Expression<Func<HardwarePanel, bool>> HardwarePartitionInnerExp(ExpressionStarter<HardwarePanel> e, FilterCondition condition, FilterOperator op, string val)
        {
            // val is a pipe-separated list of integers, so "3|7" yields 3 and 7; because Select is
            // lazy, a non-numeric piece throws FormatException only when vals is enumerated.
            var vals = val.Split('|').Select(int.Parse);
            switch(condition)
            {
                case FilterCondition.Or:
                    // A panel matches when its PartitionId equals any listed value.
                    return e.Or(l => vals.Contains(l.PartitionId));
                case FilterCondition.And:
                    return e.And(l => vals.Contains(l.PartitionId));
            }
            throw new ArgumentException("Unsupported FilterCondition for Partition filter");
        }
        private Expression<Func<HardwarePanel, bool>> HardwareSitePanelInnerExp(ExpressionStarter<HardwarePanel> e, FilterCondition condition, FilterOperator op, string val)
        {
            var vals = val.Split('|').Select(int.Parse);
            switch(condition)
            {
                case FilterCondition.Or:
                    // Same list rule as partitions, applied to SiteId.
                    return e.Or(l => vals.Contains(l.SiteId));
                case FilterCondition.And:
                    return e.And(l => vals.Contains(l.SiteId));
                }
            throw new ArgumentException("Unsupported FilterCondition for Site filter");
        }
        #endregion
        
        #endregion

        #region Panel

        #region Expressions

        private Expression<Func<HardwarePanel, bool>> HardwareStatusInnerExp(ExpressionStarter<HardwarePanel> e, FilterCondition condition, FilterOperator op, string val)
        {
            // A panel counts as online only if it has a "Connection" state whose value is the
            // Online name; a panel with no such state is treated as offline.
            var session = GetAdminSession().Result;
            var panelsOnline = _statusTracker.GetEntitiesByCategory(session.TenantId, StatusEntityCategory.Panel).Where(b => b.States.TryGetValue("Connection", out var s) && s.Value == nameof(ConnectionStatus.Online)).Select(h => h.EntityId);
            switch (condition)
            {
                case FilterCondition.Or:
                    // bool.Parse accepts "true" or "false" in any case and throws on anything
                    // else; true keeps online panels and false keeps the rest.
                    return bool.Parse(val)
                       ? e.Or(l => panelsOnline.Contains(l.Id))
                       : e.Or(l => !panelsOnline.Contains(l.Id));
                case FilterCondition.And:
                    return bool.Parse(val)
                       ? e.And(l => panelsOnline.Contains(l.Id))
                       : e.And(l => !panelsOnline.Contains(l.Id));
            }
            throw new ArgumentException("Unsupported FilterCondition for Site filter");
        }
        #endregion
        #endregion

        #endregion

        #region Patches

        #region Elevator Panel

        #region Expressions
        
        
        private Func<Elevator, bool> ElevatorIdExp(int panelId, int? elevatorId)
        {
            // Comparing against int? means a null elevatorId matches nothing, and any row with
            // DeletedOn set never matches.
            return a => a.Id == elevatorId
                    && !a.DeletedOn.HasValue;
        }
        #endregion

        #endregion

        #region Door Panel
        #region Expressions

        private Func<DoorBase, bool> DoorPanelDoorIdExp(int panelId, int? doorId)
        {
            // A null doorId matches no door, and soft-deleted doors are excluded.
            return a => a.Id == doorId
                    && !a.DeletedOn.HasValue;
        }

        #endregion
        #endregion

        #endregion
    }
}
