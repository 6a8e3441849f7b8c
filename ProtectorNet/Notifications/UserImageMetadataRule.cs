/*
 * A metadata rule that matches notifications whose user has a "<userId>.png" file in the tenant's
 * profile-picture upload folder, which it finds through the injected path locator. On each match
 * Eval rewrites MetaData with the file's last write time. The value read after Eval therefore
 * belongs to the latest matching notification.
 */
using ProtectorNet.CommonActors;
using ProtectorNet.Config.Abstract;
using ProtectorNet.Db;
using ProtectorNet.NCE;
using System;
using System.Collections.Generic;
using System.IO;

namespace ProtectorNet.Notifications
{
    public class UserImageMetadataRule : INotificationMetadataRule
    {
        private readonly IPathLocator _pathLocator;

        public UserImageMetadataRule(IPathLocator pathLocator, Guid tenantId, string ruleId)
        {
            _pathLocator = pathLocator;
            
            TenantId = tenantId;
            NotificationTypes = new HashSet<string>(new[] { "*" });
            RuleId = ruleId;
            MetaData = "UIMG";
        }

        public bool Eval<T>(T notification) where T:class, IProcessableNotification
        {
            var storedNotification = notification as StoredNotification;
            // Non-stored notifications and ones without a UserNotification return false before any
            // file system access.
            if (storedNotification?.UserNotification == null)
                return false;
            string filePath = Path.Combine(_pathLocator.GetUploadPath(TenantId, UploadType.UserProfilePicture), storedNotification.UserNotification.UserId.ToString() + ".png");
            if (File.Exists(filePath) == false)
                return false;

            // Using ticks changes the tag whenever the file is rewritten, for example
            // "UIMG-638000000000000000". A false result leaves the previous value in place.
            MetaData = $"{"UIMG"}-{File.GetLastWriteTimeUtc(filePath).Ticks}";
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

		public string MetaData
		{
			get;
			set;
		}

		public string OwnerId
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
