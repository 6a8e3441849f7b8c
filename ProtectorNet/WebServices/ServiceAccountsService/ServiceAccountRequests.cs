using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Newtonsoft.Json;
using ProtectorNet.Db;
using ProtectorNet.Lang;

namespace ProtectorNet.WebServices.ServiceAccountsService;

public class QueryServiceAccountRequests : WebAPI.Common.DTOs.GenericPagedRequest<Db.ServiceAccountRequest>
{
	public ProtectorNet.Auth.Abstract.ServiceAccountRequestStatus? Status { get; set; }
}


/// <summary>
/// Asks for a service account; the name may not contain any of the listed symbol characters.
/// </summary>
public class RequestServiceAccount : IValidatableObject
{
	[Required(ErrorMessageResourceName = nameof(Validation.AttributeRequired), ErrorMessageResourceType = typeof(Lang.Validation))]
	[ProtectorNet.CommonValidators.MayNotContainValidator(new [] { '?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '\"', '~' })]
	public string Name { get; set; }
	public string Language { get; set; }
	[Required(ErrorMessageResourceName = nameof(Validation.AttributeRequired), ErrorMessageResourceType = typeof(Lang.Validation))]
	public string CallbackURL { get; set; }
	public bool RequestedSysAdmin { get; set; }
	public string RequestedPermissionsCSV { get; set; }

	public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
	{
		var r = new List<ValidationResult>();

		// A lone "*" requests every permission and skips the per-name check below; it has to be
		// tested before the split, since "*" is not a Permissions name and would be rejected.
		// An omitted list (null) requests nothing and passes as well. Entries are not
		// trimmed, so "A, B" checks " B" with its leading space.
		if(RequestedPermissionsCSV == null || RequestedPermissionsCSV == "*") return r;
		var permissions = RequestedPermissionsCSV.Split(',');
		foreach(var p in permissions)
		{
			// Each name that does not parse gives its own error, so every bad name is reported at
			// once. An empty entry, as from a trailing comma, counts as invalid.
			if(!Enum.TryParse<Permissions>(p, out var eP)) r.Add(new ValidationResult($"Invalid permission {p}"));
		}
		return r;
	}
}

public class ApproveServiceAccount
{
	public int Id { get; set; }
	[EmailAddress]
	public string EmailAddress { get; set; }
	public bool SystemAdmin { get; set; }
	/// <summary>
	/// Getter only, so a deserializer fills the existing list and the list is never null.
	/// </summary>
	public List<ServicePrivileges> Privileges { get; } = new List<ServicePrivileges>();
}

public class ServicePrivileges
{
	/// <summary>
	/// On a non-nullable int this never fails, because a missing value arrives as 0.
	/// </summary>
	[Required(ErrorMessageResourceName = nameof(Validation.AttributeRequired), ErrorMessageResourceType = typeof(Lang.Validation))]
	public int PartitionId { get; set; }
	public List<string> Permissions { get; } = new List<string>();
}

public class RejectServiceAccount
{
	public int Id { get; set; }
}
