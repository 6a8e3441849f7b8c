/*
 * Holds one user's row in a user list report: identity, employment dates, role and feature flags,
 * card data, and collections of access groups, credentials, custom fields and partitions. Name and
 * CardNumber are computed on each read from other properties, so they always follow the stored
 * values.
 */
using ProtectorNet.CommonActors;
using System;
using System.Collections.Generic;

namespace ProtectorNet.WebServices.ReportsService
{
	public class UserListView
	{
		public int UserId { get; set; }
		/// <summary>
		/// Formats as "Last, First", e.g. LastName "Smith" and FirstName "Ann" give "Smith, Ann"; a
		/// null part becomes empty text, giving ", Ann".
		/// </summary>
		public string Name => $"{LastName}, {FirstName}";
		public string FirstName { get; set; }
		public string LastName { get; set; }
		public DateTime? StartWorkingDate { get; set; }
		public DateTime? LastWorkingDate { get; set; }
		public bool IsMaster { get; set; }
		public bool IsSupervisor { get; set; }
		public bool IsSecurity { get; set; }
		public bool AutoOpenerEnabled { get; set; }
		public bool FirstCardInEnabled { get; set; }
		public bool CanTripleSwipe { get; set; }
		public int SiteCode { get; set; }
		public int SignedCardNumber { get; set; }
		/// <summary>
		/// Reinterprets the stored signed value as unsigned; in the default unchecked context -1
		/// becomes 4294967295, while non-negative values are unchanged.
		/// </summary>
		public uint CardNumber => (uint)SignedCardNumber;
		public string PinNumber { get; set; }
		public bool CanDisengageEmergencyAlarm { get; set; }
		public bool CardDisabled { get; set; }
		public bool UserDisabled { get; set; }
		public IEnumerable<string> AccessGroups { get; set; }
		public IEnumerable<CredentialView> Credentials { get; set; }
		public IEnumerable<CustomFieldView> CustomFields { get; set; }
		public IEnumerable<int> Partitions { get; set; }
		public string CrisisLevel { get; set; }
		public ObjectSource UserSource { get; set; }

		public class CredentialView
		{
			public int Id { get; set; }
			public string CardNumber { get; set; }
			public string PinNumber { get; set; }
		}

		public class CustomFieldView
		{
			public string Name { get; set; }
			public string Value { get; set; }
		}
	}
}
