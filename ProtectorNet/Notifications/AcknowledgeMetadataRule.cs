/*
 * A metadata rule that tags notifications needing acknowledgement with the fixed metadata "ACK".
 * The constructor sets only the tenant, the rule id, a NotificationTypes set holding just "*", and
 * the metadata. The other properties stay at their defaults until a caller sets them.
 */
using ProtectorNet.CommonActors;
using ProtectorNet.Db;
using ProtectorNet.NCE;
using System;
using System.Collections.Generic;

namespace ProtectorNet.Notifications
{
    public class AcknowledgeMetadataRule : INotificationMetadataRule
    {
        public AcknowledgeMetadataRule(Guid tenantId, string ruleId)
        {
            TenantId = tenantId;
            NotificationTypes = new HashSet<string>(new[] { "*" });
            RuleId = ruleId;
            MetaData = "ACK";
        }

        public bool Eval<T>(T notification) where T:class, IProcessableNotification
        {
            var storedNotification = notification as StoredNotification;
            // Null input, non-StoredNotification input and stored notifications with RequiresAck
            // false all yield false. Only a stored notification with RequiresAck true matches.
            if (storedNotification == null || storedNotification.RequiresAck == false)
                return false;
			return true;
        }

		public string RuleId
		{
			get;
			set;
		}

		public Guid TenantId
		{
			get;
			set;
		}

		public string OwnerId
		{
			get;
			set;
		}

		public string MetaData
		{
			get;
			set;
		}

		public string DestinationId
		{
			get;
			set;
		}

		public HashSet<string> NotificationTypes 
		{
			get;
			set;
		}

		public DateTime? StartTime
		{
			get;
			set;
		}

		public DateTime? EndTime
		{
			get;
			set;
		}

		public DayOfWeekMultiSelection DayOfWeek
		{
			get;
			set;
		}

		public Dictionary<string, string> Options
		{
			get;
			set;
		}
    }
}
