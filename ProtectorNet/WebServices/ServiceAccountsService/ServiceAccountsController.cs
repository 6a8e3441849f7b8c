/*
 * Defines the request shapes for the service account workflow: querying account requests by page
 * with an optional status, a client's request for an account, and an administrator's approval or
 * rejection by id. RequestServiceAccount combines attribute checks on its fields with Validate,
 * which checks the requested permission list. An approval carries an email, a system-admin flag
 * and a list of permissions for each partition.
 */
using ProtectorNet.Db;
using ProtectorNet.WebAPI.Common;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.HttpResults;
using System.Runtime.CompilerServices;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.Lang;
using ProtectorNet.AdminActivity;
using ProtectorNet.WebAPI.Common.DTOs;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.CommonActors;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.ModelBinder;
using ProtectorNet.Health.Abstract;
using System.Linq.Expressions;

namespace ProtectorNet.WebServices.ServiceAccountsService;

/// <summary>
/// A paged query whose only extra field is Status, which is nullable so a request may leave it
/// unset.
/// </summary>
public class QueryServiceAccountRequests : GenericPagedRequest<ServiceAccountRequest>
{
    //Custom properties
    public ServiceAccountRequestStatus? Status{ get; set; }
}

public class RequestServiceAccount : IValidatableObject
{
    [CommonValidators.MayNotContainValidatorAttribute('?','#','$','%','^','&','*','@','!','<','>','+','=','\\','/',';','"','~')]
    [System.ComponentModel.DataAnnotations.Required(ErrorMessageResourceName="AttributeRequired", ErrorMessageResourceType=typeof(ProtectorNet.Lang.Validation))]
    public string Name { get; set; }
    public string Language { get; set; }
    [System.ComponentModel.DataAnnotations.Required(ErrorMessageResourceName="AttributeRequired", ErrorMessageResourceType=typeof(ProtectorNet.Lang.Validation))]
    public string CallbackURL { get; set; }
    public bool RequestedSysAdmin { get; set; }
    public string RequestedPermissionsCSV { get; set; }

    public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
    {
        var validationResults = new List<ValidationResult>();
        // A missing list or the single value "*" skips the check entirely, so both pass with no
        // results.
        if (this.RequestedPermissionsCSV == null || this.RequestedPermissionsCSV == "*") return validationResults;
        // Each comma-separated token must parse as a Permissions name; for "A,Bogus" with A valid,
        // one result "Invalid permission Bogus" is added, and an empty string gives one error for
        // its single empty token.
        string[] klRequestedPermissions = this.RequestedPermissionsCSV.Split(',');
        foreach (var strPermission in klRequestedPermissions)
        {
            Permissions Value;
            if (!System.Enum.TryParse(strPermission, out Value))
                validationResults.Add(new ValidationResult("Invalid permission "+strPermission));
        }
        return validationResults;
    }
}

public class ApproveServiceAccount
{
	public int Id { get; set;}
	[EmailAddress]
	public string EmailAddress { get; set; }
    public bool SystemAdmin { get; set; }
	/// <summary>
	/// Privileges and Permissions are get-only lists created empty, so they are never null and are
	/// filled in place rather than replaced.
	/// </summary>
	public List<ServicePrivileges> Privileges { get; } = new List<ServicePrivileges>();
}

public class ServicePrivileges
{
    [System.ComponentModel.DataAnnotations.Required(ErrorMessageResourceName="AttributeRequired", ErrorMessageResourceType=typeof(ProtectorNet.Lang.Validation))]
    public int PartitionId { get; set; }
    public List<string> Permissions { get; } = new List<string>();
}

public class RejectServiceAccount
{
    public int Id { get; set; }
}
