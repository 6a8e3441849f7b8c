/*
 * Handles a POST that creates a partition for the caller's customer. The request passes through
 * model validation, a case-insensitive duplicate-name check among the customer's undeleted
 * partitions, a customer lookup and a license cap check, and any failure returns a validation
 * error without adding anything. On success the record is added to the context and logged as admin
 * activity. Rules and styles are then loaded for the new record's id, its notification styles are
 * pushed to the realtime reporter, and the session gets inclusive permission to it. The response
 * carries the new id.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using CommonValidators;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.ACE.Abstract;
using ProtectorNet.AdminActivity;
using ProtectorNet.Auth;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.CacheTools;
using ProtectorNet.CommonActors;
using ProtectorNet.Db;
using ProtectorNet.Lang;
using ProtectorNet.NCE;
using ProtectorNet.NCE.Expressions;
using ProtectorNet.Notifications.Abstract;
using ProtectorNet.WebAPI.Common.DTOs;
using static ProtectorNet.ServiceExtensionHelpers;

namespace ProtectorNet.WebServices.PartitionsService
{
    public partial class PartitionsController : SydeRo
    {

        /// <summary>
        /// Add a new partition
        /// </summary>
        [RequiresAccessToAnyPartition(Permissions.Add_Partitions)]
        [HttpPost("/api/Partitions")]
        [Description("Add a new partition. Validation failed when the partition name exists. Make sure your current license can permit a new partition to persist")]
        public async Task<ActionResult<GenericAddResponse>> Post([FromBody] AddPartition request)
        {
            if (!ValidateModelState(out var validationResult))
            {
                // Model-state failures return before any database access.
                return validationResult;
            }
            var db = await GetDb();
            // query the admin session, where your TenantId information is
            var session = await GetAdminSession();
            // partition creation request
            // reject if partition name exists
            if (await db.Partitions.AnyAsync(a => a.CustomerId == session.CustomerId && a.DeletedOn == default && a.Name.ToLower() == request.Name.ToLower()))
            {
                // The error is tied to the Name member. Because the filter keeps only rows with a
                // default DeletedOn, a deleted partition's name can be reused, and this check runs
                // before the license check.
                return await ReturnValidationError(request, new ValidationResult(Validation.NameInUse, new[] { nameof(request.Name) }));
            }
            var customer = await db.Customers.FirstOrDefaultAsync(a => a.Id == session.CustomerId);
            // if unable to locate customer due to internal error
            if (customer == null)
            {
                // No member name is given, so this error is not attached to any field.
                return await ReturnValidationError(request, new ValidationResult(Validation.CustomerNotFound));
            }
            // zone the tenant id, must provide to LicenseDirector to generate license issuer
            // get the client license
            // reject if tenant license hit the max cap
            var license = await _licenseDirector.GetLicense(session.TenantId, customer, false);
            // Counts the customer's partitions that are not soft-deleted, synchronously.
            var count = db.Partitions.BindCustomer(customer.Id).FilterSoftDeleted().Count();
            // With a cap of 5, a count of 5 is rejected while a count of 4 is allowed, leaving 5
            // partitions afterwards.
            if (count >= license.NumberOfPartitions)
            {
                // The message is formatted with the license's partition cap.
                return await ReturnValidationError(request, new ValidationResult(string.Format(Validation.LicenseMaxPartitions, license.NumberOfPartitions)));
            }
            var record = new Partition()
            {
                CustomerId = session.CustomerId,
                Description = request.Description,
                Name = request.Name,
                EnableAutoUpdate = request.EnableAutoUpdate
            }.SetupConfigurationOptions(customer);
            // execute db context operation
            db.Partitions.Add(record);
            // send message to logs
            await _adminActivityFactory.SaveLinked(db, record, ActivityType.Added);
            // Rule and style loading use record.Id, so they run after the record is added and its
            // activity saved.
            await _ruleLoader.LoadRules(session.TenantId, _ruleManager, record.Id);
            await _ruleLoader.LoadStyles(session.TenantId, _ruleMetadataManager, record.Id);
            // Each style is sent under the tenant id and customer id.
            foreach (var style in record.NotificationStyles)
            {
                await _realtimeNotificationReporter.AddOrUpdateNotificationStyle(session.TenantId, customer.Id, style);
            }
            // give current session role inclusive permission to the added partition
            await db.InclusiveAdd(session, _privilegeCache, Permissions.Add_Partitions, record);
            // return result
            return new OkObjectResult(new GenericAddResponse()
            {
                Id = record.Id
            });
        }
    }
}
