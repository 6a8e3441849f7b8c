/*
 * Rule that sends a tenant's notifications to a destination and sink within an optional time
 * window, days of week and set of notification types; Eval tests one notification.
 */
using System;
using System.Collections.Generic;
using ProtectorNet.CommonActors;

namespace ProtectorNet.NCE
{
    public interface INotificationRule
	{
        string RuleId { get;  }
        Guid TenantId { get;  }
        string OwnerId { get; }
        string DestinationId { get; }
        string DestinationSinkId { get; }
        string Context { get;  }
        DateTime? StartTime { get;  }
        DateTime? EndTime { get;  }
        /// <summary>
        /// RetensionPeriod and SetRequiresAck are the only settable members; every other member is
        /// read-only.
        /// </summary>
        int? RetensionPeriod { get; set; }
        DayOfWeekMultiSelection DayOfWeek { get;  }
        bool SetRequiresAck { get; set; }
		bool Accept { get; }
		int Priority { get; }
		int WeightedPriority { get; }
		HashSet<string> NotificationTypes { get; }		
		bool Eval<T>(T rule) where T : class, IProcessableNotification;
	}
}
