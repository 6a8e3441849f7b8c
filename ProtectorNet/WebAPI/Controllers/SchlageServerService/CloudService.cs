using LinqKit;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using ProtectorNet.Auth;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.Cache;
using ProtectorNet.CommonActors;
using ProtectorNet.Controllers;
using ProtectorNet.Db;
using ProtectorNet.ACE.Server;
using ProtectorNet.AdminActivity;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.WebAPI.Common.DTOs;
using ProtectorNet.WebAPI.Common.Filters;
using ProtectorNet.WebAPI.Common.Json;
using ProtectorNet.WebAPI.Common.ModelBinders;
using ProtectorNet.WebAPI.Common.Validators;
using ProtectorNet.WebServices;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading;
using System.Threading.Tasks;
using ProtectorNet.APG;
using ProtectorNet.ByteTable;
using ProtectorNet.Lang;
using ProtectorNet.Locksets.Schlage.Common;
using ProtectorNet.Lockset.Schlage.Common;
using ProtectorNet.WebAPI.Common.Services;
using System.Security.Cryptography;
using ProtectorNet.Lockset.Schlage.Common.DTO.EngageCloudDataStructures;
using System.Text;
using System.IO;
using Microsoft.FeatureManagement;
using ProtectorNet.Lockset.Schlage.Common.DTO;
using ProtectorNet.Licensing.Abstract;
using System.Text.Json.Nodes;

namespace ProtectorNet.WebAPI.Controllers.SchlageServerService {
	/// <summary>
	/// This controller exposes actions related to schlage locksets.
	/// </summary>
	[Authorize(AuthenticationSchemes = "Cookies,apikey")]
	public class CloudService : SydeRo {

		private readonly IEngageCloudService _engageCloudService;
		private readonly IByteTableDirector _byteTableDirector;
		private readonly IUnknownPanelTracker                   _unknownPanelTracker;
		private readonly IEngageLink _engageLink;
		private readonly IRealtimeNotificationReporter          _realtimeNotificationReporter;
		private readonly ICredentialConverter _encryptor;
		public CloudService(  ICredentialConverter encryptor , IRealtimeNotificationReporter realtimeNotificationReporter, IUnknownPanelTracker unknownPanelTracker ,IMultiTenantConfigurationManager multiTenantConfigurationManager, ITenantDatabaseLocator dbLocator,
			ILinkingManager linkingManager, IAdminActivityFactory adminActivityFactory,  IEngageLink engageLink, IEngageCloudService engageCloudService, IByteTableDirector byteTableDirector, IPrivilegeCache privilegeCache) : base(multiTenantConfigurationManager, dbLocator, linkingManager, adminActivityFactory, privilegeCache) {

			_engageCloudService = engageCloudService;
			_byteTableDirector = byteTableDirector; 
			_unknownPanelTracker = unknownPanelTracker;
			_engageLink = engageLink;
			_realtimeNotificationReporter = realtimeNotificationReporter;
			_encryptor = encryptor;
		}

		/// <summary>
		/// This method returns the firmware info of a device matched by device type or serial number
		/// </summary>
		/// <param name="filter"></param>
		/// <param name="ct"></param>
		/// <response code="200">Returned when the request was successfully processed.</response>
		/// <response code="400">Returned when there are validation errors or invalid property values.</response>
		/// <response code="401">Returned when the user is not authenticated. Either do a POST /session to authenticate.</response>
		/// <response code="403">Returned when the user doesn't have the required privileges.</response>
		/// <response code="404">Returned when some requested resources by id were not found.</response>
		/// <response code="405">Returned when unsupported method is sent.</response>
		/// <response code="415">Returned when unsupported 'Content-Type' is selected.</response>
		/// <response code="423">Returned when some sent properties are in read-only mode.</response>
		/// <response code="429">Returned when too many requests have been sent.</response>
		/// <response code="500">Returned when unexpected exception has occured.</response>
		[HttpGet("/api/EngageCloudService/FirmwareInfo/{filter}")]
		public async Task<IActionResult> GetFirmwareInfo([FromRoute] string filter, CancellationToken ct = default) {

			var db = await GetDb();
			var session = await GetAdminSession();

			var devRecord = await db.SchlageDevices.FilterSoftDeleted().Where(e => e.DeviceType == filter || e.DeviceType.Contains(filter) || e.SerialNumberLong == filter || e.SerialNumberShort == filter).FirstOrDefaultAsync();
			if (devRecord == null)
				return ReturnNotFoundError(nameof(filter), filter);

			var deviceType = devRecord.DeviceType;
			var siteReference = devRecord.SiteReference;

			var siteRecord = await db.SchlageEngageSites
				.FilterActorByPermission(session, Permissions.View_EngageSites)
				.FilterSoftDeleted()
				.Where(e => e.SerialNumber == siteReference)
				.FirstOrDefaultAsync();
			if (siteRecord == null)
				return ReturnNotFoundError(nameof(siteReference), siteReference);

			var password = _encryptor.DecryptPassword(siteRecord.Password, siteRecord.SiteKey);
			var buf = siteRecord.Email + ":" + password;
			string auth = Convert.ToBase64String(Encoding.UTF8.GetBytes(buf));

			var result = await _engageCloudService.GetEngageFirmwareInfo(auth, deviceType);
			if (result == null || !result.Any())
				return ReturnNotFoundError(nameof(deviceType), deviceType);
			return Ok(result[0]);

		}

		/// <summary>
		/// This method returns the operators of a site
		/// </summary>
		/// <param name="siteReference"></param>
		/// <param name="ct"></param>
		/// <response code="200">Returned when the request was successfully processed.</response>
		/// <response code="400">Returned when there are validation errors or invalid property values.</response>
		/// <response code="401">Returned when the user is not authenticated. Either do a POST /session to authenticate.</response>
		/// <response code="403">Returned when the user doesn't have the required privileges.</response>
		/// <response code="404">Returned when some requested resources by id were not found.</response>
		/// <response code="405">Returned when unsupported method is sent.</response>
		/// <response code="415">Returned when unsupported 'Content-Type' is selected.</response>
		/// <response code="423">Returned when some sent properties are in read-only mode.</response>
		/// <response code="429">Returned when too many requests have been sent.</response>
		/// <response code="500">Returned when unexpected exception has occured.</response>
		[HttpGet("/api/EngageCloudService/GetSiteOperators/{siteReference}")]
		public async Task<IActionResult> GetSiteOperators([FromRoute] string siteReference, CancellationToken ct = default) {

			var db = await GetDb();
			var session = await GetAdminSession();

			var record = await db.SchlageEngageSites
				.FilterActorByPermission(session, Permissions.View_EngageSites)
				.Include(e => e.Devices)
				.FilterSoftDeleted()
				.Where(e => e.SerialNumber == siteReference)
				.FirstOrDefaultAsync();

			if (record == null)
			{
				return Ok("Site Doesnt Currently Exist");
			}

				var password = _encryptor.DecryptPassword(record.Password, record.SiteKey);
			var buf = record.Email + ":" + password;
			string auth = Convert.ToBase64String(Encoding.UTF8.GetBytes(buf));

			var result = await _engageCloudService.GetSiteOperators(auth, siteReference);

			return Ok(result);

		}

		/// <summary>
		/// This method returns a list of Engage Sites (Schlage Assa Abloys Cloud Technology)
		/// </summary>
		/// <param name="request"></param>
		/// <response code="200">Returned when the request was successfully processed.</response>
		/// <response code="400">Returned when there are validation errors or invalid property values.</response>
		/// <response code="401">Returned when the user is not authenticated. Either do a POST /session to authenticate.</response>
		/// <response code="403">Returned when the user doesn't have the required privileges.</response>
		/// <response code="404">Returned when some requested resources by id were not found.</response>
		/// <response code="405">Returned when unsupported method is sent.</response>
		/// <response code="415">Returned when unsupported 'Content-Type' is selected.</response>
		/// <response code="423">Returned when some sent properties are in read-only mode.</response>
		/// <response code="429">Returned when too many requests have been sent.</response>
		/// <response code="500">Returned when unexpected exception has occured.</response>
		[HttpPost("/api/EngageCloudService/GetEngageSites")]
		public async Task<IActionResult> GetEngageSites([FromBody] ClientEngageCloudRequest request, CancellationToken ct = default) {

			var db = await GetDb();
			var session = await GetAdminSession();

			string buf = request.Email + ":" + request.Password;
			string auth = Convert.ToBase64String(Encoding.UTF8.GetBytes(buf));

			var result = await _engageCloudService.GetEngageSites(auth);

			return Ok(result);

		}
		/// <summary>
		/// This method will make a request to Schlage Assa Abloys Cloud Servers to create a Engage Site 
		/// and also create a siteRecord in the database
		/// </summary>
		/// <param name="request"></param>
		/// <response code="200">Returned when the request was successfully processed.</response>
		/// <response code="400">Returned when there are validation errors or invalid property values.</response>
		/// <response code="401">Returned when the user is not authenticated. Either do a POST /session to authenticate.</response>
		/// <response code="403">Returned when the user doesn't have the required privileges.</response>
		/// <response code="404">Returned when some requested resources by id were not found.</response>
		/// <response code="405">Returned when unsupported method is sent.</response>
		/// <response code="415">Returned when unsupported 'Content-Type' is selected.</response>
		/// <response code="423">Returned when some sent properties are in read-only mode.</response>
		/// <response code="429">Returned when too many requests have been sent.</response>
		/// <response code="500">Returned when unexpected exception has occured.</response>
		[HttpPost("/api/EngageCloudService/AddEngageSite")]
		public async Task<IActionResult> AddEngageSiteRequest([FromBody] ClientEngageCloudRequest request,  CancellationToken ct = default) {

			var db = await GetDb();
			var session = await GetAdminSession();
			string result = "";

			var partition = await db.Partitions
				.BindCustomer(session.CustomerId)
				.FilterSoftDeleted()
				.FilterPartitionByPermission(session, Permissions.Add_EngageSites)
				.Where(e => e.Id == request.PartitionId)
				.FirstOrDefaultAsync();

			if (partition == null) {
				return ReturnNotFoundError(nameof(request.PartitionId), request.PartitionId);
			}

			string buf = request.Email + ":" + request.Password;
			string auth = Convert.ToBase64String(Encoding.UTF8.GetBytes(buf));

			byte[] data = new byte[32];
			new RNGCryptoServiceProvider().GetBytes(data);

			System.Text.StringBuilder hex = new StringBuilder(data.Length * 2);
			foreach (byte b in data)
				hex.AppendFormat("{0:x2}", b);
			string newSK = hex.ToString();
			string base64EncodedSK = Convert.ToBase64String(data);

			result = await _engageCloudService.RegisterSite(request.Name, auth, base64EncodedSK);

			var newEngageSite = new SchlageEngageSite() {
				Name = request.Name,
				PartitionId = request.PartitionId,
				PartitionName = request.PartitionName,
				Email = request.Email,
				Password = _encryptor.EncryptPassword(request.Password, newSK),
				SiteKey = newSK,
				Base64SiteKey = base64EncodedSK,
				SerialNumber = result,
				SiteId = request.SiteId,
			};

			db.SchlageEngageSites.Add(newEngageSite);

			_adminActivityFactory.Create(db, newEngageSite, ActivityType.Added);
			await db.SaveChangesAsync();

			return Ok(new ResponseStatus() {
				Message = result
			}) ;
		}

		/// <summary>
		/// This method will invite an operator to schlage assa abloy cloud and create a engage site record
		/// </summary>
		/// <param name="request"></param>
		/// <response code="200">Returned when the request was successfully processed.</response>
		/// <response code="400">Returned when there are validation errors or invalid property values.</response>
		/// <response code="401">Returned when the user is not authenticated. Either do a POST /session to authenticate.</response>
		/// <response code="403">Returned when the user doesn't have the required privileges.</response>
		/// <response code="404">Returned when some requested resources by id were not found.</response>
		/// <response code="405">Returned when unsupported method is sent.</response>
		/// <response code="415">Returned when unsupported 'Content-Type' is selected.</response>
		/// <response code="423">Returned when some sent properties are in read-only mode.</response>
		/// <response code="429">Returned when too many requests have been sent.</response>
		/// <response code="500">Returned when unexpected exception has occured.</response>
		[HttpPost("/api/EngageCloudService/InviteToEngageSite")]
		public async Task<IActionResult> InviteToEngageSite([FromBody] ClientEngageInviteRequest request, CancellationToken ct = default) {

			var db = await GetDb();
			var session = await GetAdminSession();
			string result = "";

			var record = await db.SchlageEngageSites
				.FilterActorByPermission(session, Permissions.Edit_EngageSites)
				.FilterSoftDeleted()
				.Where(e => e.SerialNumber == request.SiteReference)
				.FirstOrDefaultAsync();

			if (record == null)
				return ReturnNotFoundError(nameof(request.SiteReference), request.SiteReference);

			string buf = request.Email + ":" + request.Password;
			string auth = Convert.ToBase64String(Encoding.UTF8.GetBytes(buf));

			result = await _engageCloudService.InviteToSite(auth, request.OperatorEmail, request.OperatorRole, request.SiteReference);

			return Ok(new ResponseStatus() {
				Message = result
			});
		}

		/// <summary>
		/// Change Engage Password
		/// </summary>
		/// <param name="request"></param>
		/// <response code="200">Returned when the request was successfully processed.</response>
		/// <response code="400">Returned when there are validation errors or invalid property values.</response>
		/// <response code="401">Returned when the user is not authenticated. Either do a POST /session to authenticate.</response>
		/// <response code="403">Returned when the user doesn't have the required privileges.</response>
		/// <response code="404">Returned when some requested resources by id were not found.</response>
		/// <response code="405">Returned when unsupported method is sent.</response>
		/// <response code="415">Returned when unsupported 'Content-Type' is selected.</response>
		/// <response code="423">Returned when some sent properties are in read-only mode.</response>
		/// <response code="429">Returned when too many requests have been sent.</response>
		/// <response code="500">Returned when unexpected exception has occured.</response>
		[HttpPut("/api/EngageCloudService/ChangeEngagePassword")]
		public async Task<IActionResult> ChangeEngagePassword([FromBody] ChangeEngagePassword request) {

			var db = await GetDb();
			var session = await GetAdminSession();
			var record = await db.SchlageEngageSites
				.FilterActorByPermission(session, Permissions.Edit_EngageSites)
				.FilterSoftDeleted()
				.Where(e => e.SerialNumber == request.SiteReference)
				.FirstOrDefaultAsync();

			if (record == null)
				return ReturnNotFoundError(nameof(request.SiteReference), request.SiteReference);

			string buf = record.Email + ":" + request.Password;
			string auth = Convert.ToBase64String(Encoding.UTF8.GetBytes(buf));

			var result = await _engageCloudService.GetEngageSites(auth);

			record.Password = _encryptor.EncryptPassword(request.Password, record.SiteKey);
			await db.SaveChangesAsync();

			return Ok(new ResponseStatus() {
				Message = ""
			});

		}
		/// <summary>
		/// This method will Sync the List of Devices linked to a given Engage Site, 
		/// Create a new device if a new reference number is detected 
		/// remove a device if it exixts in the database but not on the cloud server
		/// </summary>
		/// <param name="siteReference"></param>
		/// <response code="200">Returned when the request was successfully processed.</response>
		/// <response code="400">Returned when there are validation errors or invalid property values.</response>
		/// <response code="401">Returned when the user is not authenticated. Either do a POST /session to authenticate.</response>
		/// <response code="403">Returned when the user doesn't have the required privileges.</response>
		/// <response code="404">Returned when some requested resources by id were not found.</response>
		/// <response code="405">Returned when unsupported method is sent.</response>
		/// <response code="415">Returned when unsupported 'Content-Type' is selected.</response>
		/// <response code="423">Returned when some sent properties are in read-only mode.</response>
		/// <response code="429">Returned when too many requests have been sent.</response>
		/// <response code="500">Returned when unexpected exception has occured.</response>
		[HttpPut("/api/EngageCloudService/SyncEngageDevices/{siteReference}")]
		public async Task<IActionResult> SyncEngageDevices([FromRoute] string siteReference, CancellationToken ct = default) {
			var db = await GetDb();
			var session = await GetAdminSession();

			List<DeviceListResponse> result;

			//Check if we are Syncing a specific site or all sites.
			var records = await db.SchlageEngageSites
				.FilterActorByPermission(session, Permissions.Edit_EngageSites)
				.Include(e => e.Devices)
				.FilterSoftDeleted()
				.ToListAsync();

			if (siteReference != "all")
				records = await db.SchlageEngageSites
					.FilterActorByPermission(session, Permissions.Edit_EngageSites)
					.Include(e => e.Devices)
					.FilterSoftDeleted()
					.Where(e => e.SerialNumber == siteReference)
					.ToListAsync();


			var defaultHolidayGroup = await db.HolidayDoorGroups
				.FilterSoftDeleted()
				.FirstOrDefaultAsync();

			if (records == null || (siteReference != "all" && records.Count == 0))
				return ReturnNotFoundError(nameof(siteReference), siteReference);

			foreach (var record in records) {
				//Get Credentials and SerialNumberString
				var password = _encryptor.DecryptPassword(record.Password, record.SiteKey);
				var buf = record.Email + ":" + password;
				string auth = Convert.ToBase64String(Encoding.UTF8.GetBytes(buf));
				result = await _engageCloudService.GetEngageDevices(record.SerialNumber, auth);

				//Makes a clone of old device List then clears the Linked List of devices
				var oldList = record.Devices.GetRange(0, record.Devices.Count);
				record.Devices.Clear();

				//Add new devices to the database list and create a Devices Record in the database if doesnt exisit
				foreach (var item in result) {
					var devRecord = oldList.Where(e => e.DeviceReference == item.DeviceReference).FirstOrDefault();
					if (devRecord == null) {
						SchlageDevice temp = new SchlageDevice() {
							Name = item.FriendlyName,
							DeviceReference = item.DeviceReference,
							DeviceType = item.DeviceType,
							SerialNumberShort = item.SerialNumberShort,
							SerialNumberLong = item.SerialNumberLong,
							SiteReference = record.SerialNumber,
							GatewaySerialNumber = "",
							GatewayName = "",
							Timestamp = item.TimeStamp,
							LinkId = "",
							DoorTimeZoneId = 3,
							HolidayGroupId = defaultHolidayGroup.Id
						};
						record.Devices.Add(temp);


						//If Devices is a Gateway Create a record for it
						if (temp.DeviceType == "gwe") {

							var customer = await db.Customers
								.Where(a => a.Id == session.CustomerId)
								.FirstOrDefaultAsync();

							var partition = await db.Partitions
								.FilterSoftDeleted()
								.Where(a => a.Id == record.PartitionId)
								.FirstOrDefaultAsync();

							var site = await db.Sites
								.Include("Partition")
								.FilterSoftDeleted()
								.FilterActorByPermission(session, Permissions.View_Sites, Permissions.Edit_EngageSites)
								.Where(a => a.Id == record.SiteId)
								.FirstOrDefaultAsync();

							SchlageGateway newGateway = new SchlageGateway {
								Name = item.FriendlyName,
								DeviceReference = item.DeviceReference,
								SerialNumberShort = item.SerialNumberShort,
								SerialNumberLong = item.SerialNumberLong,
								SiteReference = record.SerialNumber,
								EngageTimestamp = item.TimeStamp,
								PanelMacAddress = item.SerialNumberShort,
								CustomerId = customer.Id,
								Customer = customer,
								PanelModel = "Engage-Gateway",
								Partition = partition,
								Site = site,
								TamperSensorEnabled = false,
							};

							db.Panels.Add(newGateway);
							await _adminActivityFactory.SaveLinked<HardwarePanel>(db, newGateway, ActivityType.Added);
							await _byteTableDirector.ClearStoredTables(session.TenantId, new[] { (uint)newGateway.Id });
							//Remove From unknown panel tracker
							var unknownPanel = _unknownPanelTracker.GetPanels(session.TenantId).Where(e => e.MacAddress == newGateway.SerialNumberShort.ToUpper()).FirstOrDefault();
							if (unknownPanel != null) {
								_unknownPanelTracker.Remove(newGateway.SerialNumberShort.ToUpper());
								var newCount = _unknownPanelTracker.GetPanels(session.TenantId).Count;

								await _realtimeNotificationReporter.UnknownPanelConnected(session.TenantId, newCount);
							}
						}



					} else {
						//Update attributes that may have changed.
						devRecord.Timestamp = item.TimeStamp;
						record.Devices.Add(devRecord);
					}
				}
				//Remove Devices thats not in the cloud network anymore
				foreach (var item in record.Devices) {
					var device = result.Where(e => e.DeviceReference == item.DeviceReference).FirstOrDefault();
					if (device == null) {
						record.Devices.Remove(item);
					}
				}
				_adminActivityFactory.Create(db, record, ActivityType.Updated);
				var changeCount = await db.SaveChangesAsync();
			}



			return new OkObjectResult(new ResponseStatus() {
				Message = "Successfully Updated Devices Database"
			});

		}

		/// <summary>
		/// This method will change the name of a given Engage Site
		/// </summary>
		/// <param name="request"></param>
		///	<response code="200">Returned when the request was successfully processed.</response>
		/// <response code="400">Returned when there are validation errors or invalid property values.</response>
		/// <response code="401">Returned when the user is not authenticated. Either do a POST /session to authenticate.</response>
		/// <response code="403">Returned when the user doesn't have the required privileges.</response>
		/// <response code="404">Returned when some requested resources by id were not found.</response>
		/// <response code="405">Returned when unsupported method is sent.</response>
		/// <response code="415">Returned when unsupported 'Content-Type' is selected.</response>
		/// <response code="423">Returned when some sent properties are in read-only mode.</response>
		/// <response code="429">Returned when too many requests have been sent.</response>
		/// <response code="500">Returned when unexpected exception has occured.</response>
		[HttpPut("/api/EngageCloudService/EditEngageSiteName")]
		public async Task<IActionResult> EditEngageSiteName([FromBody] ClientEngageEditDeleteRequest request, CancellationToken ct = default) {

			var db = await GetDb();
			var session = await GetAdminSession();

			var record = await db.SchlageEngageSites
				.FilterActorByPermission(session, Permissions.Edit_EngageSites)
				.FilterSoftDeleted()
				.Where(e => e.SerialNumber == request.SiteReference)
				.FirstOrDefaultAsync();

			if (record == null)
				return ReturnNotFoundError(nameof(request.SiteReference), request.SiteReference);

			var password = _encryptor.DecryptPassword(record.Password, record.SiteKey);
			var buf = record.Email + ":" + password;
			string auth = Convert.ToBase64String(Encoding.UTF8.GetBytes(buf));



			record.Name = request.NewName;

			if (!this.Validate(record))
				return await ReturnValidationError(request, LastValidationResults.ToArray());

			var result = await _engageCloudService.EditEngageSiteName(auth, request.SiteReference, request.NewName);

			_adminActivityFactory.Create(db, record, ActivityType.Updated);
			var changeCount = await db.SaveChangesAsync();

			return Ok(new ResponseStatus() {
				Message = result
			});


		}
		/// <summary>
		/// This method will Edit the name of a given device linked to a given Engage Site
		/// If device is also a gateway then it will also update the gateway name in all record
		/// that references the old name
		/// </summary>
		/// <param name="request"></param>
		///	<response code="200">Returned when the request was successfully processed.</response>
		/// <response code="400">Returned when there are validation errors or invalid property values.</response>
		/// <response code="401">Returned when the user is not authenticated. Either do a POST /session to authenticate.</response>
		/// <response code="403">Returned when the user doesn't have the required privileges.</response>
		/// <response code="404">Returned when some requested resources by id were not found.</response>
		/// <response code="405">Returned when unsupported method is sent.</response>
		/// <response code="415">Returned when unsupported 'Content-Type' is selected.</response>
		/// <response code="423">Returned when some sent properties are in read-only mode.</response>
		/// <response code="429">Returned when too many requests have been sent.</response>
		/// <response code="500">Returned when unexpected exception has occured.</response>
		[HttpPut("/api/EngageCloudService/EditEngageDeviceName")]
		public async Task<IActionResult> EditEngageDeviceName([FromBody] ClientEngageEditDeleteRequest request, CancellationToken ct = default) {

			var db = await GetDb();
			var session = await GetAdminSession();

			var siteRecord = await db.SchlageEngageSites
				.FilterActorByPermission(session, Permissions.Edit_EngageSites)
				.FilterSoftDeleted()
				.Where(e => e.SerialNumber == request.SiteReference)
				.FirstOrDefaultAsync();

			var devRecord = await db.SchlageDevices
				.FilterSoftDeleted()
				.Where(e => e.DeviceReference == request.DeviceReference)
				.FirstOrDefaultAsync();

			if (siteRecord == null)
				return ReturnNotFoundError(nameof(request.SiteReference), request.SiteReference);
			if (devRecord == null)
				return ReturnNotFoundError(nameof(request.DeviceReference), request.DeviceReference);


			var password = _encryptor.DecryptPassword(siteRecord.Password, siteRecord.SiteKey);
			var buf = siteRecord.Email + ":" + password;
			string auth = Convert.ToBase64String(Encoding.UTF8.GetBytes(buf));

			var result = new EngageDeviceEditNameResponse();
			result.FriendlyName = request.NewName;
				
			devRecord.Name = result.FriendlyName;

			if (devRecord.DeviceType == "gwe") {
				var gateway = await db.SchlageGateways
				.FilterActorByPermission(session, Permissions.View_EngageSites)
				.FilterSoftDeleted()
				.Where(e => e.SerialNumberLong == devRecord.SerialNumberLong)
				.FirstOrDefaultAsync();

				if (gateway == null)
					return ReturnNotFoundError(nameof(request.DeviceReference), request.DeviceReference);

				if (gateway != null) {
					gateway.Description = request.Description;
					var locksRecord = await db.SchlageLocks.FilterSoftDeleted().Where(e => e.GatewaySerialNumber == gateway.SerialNumberLong).ToListAsync();
					foreach (var item in locksRecord) {
						item.GatewayName = result.FriendlyName;
					}

					var devicesRecord = await db.SchlageDevices.FilterSoftDeleted().Where(e => e.GatewaySerialNumber == gateway.SerialNumberLong).ToListAsync();
					foreach (var item in devicesRecord) {
						item.GatewayName = result.FriendlyName;
					}


					gateway.Name = result.FriendlyName;
				}
			} else {
				var sch = await db.SchlageLocks
				.FilterSoftDeleted()
				.FilterDevicesByPermission(session, Permissions.Edit_Doors)
				.Where(e => e.SerialNumberLong == devRecord.SerialNumberLong)
				.Select(e => e as SchlageLock)
				.FirstOrDefaultAsync();


				if (sch == null)
					return ReturnNotFoundError(nameof(request.DeviceReference), request.DeviceReference);

				if (sch != null)
					sch.Name = result.FriendlyName;
			}


			var changeCount = await db.SaveChangesAsync();

			return Ok(result);


		}
		/// <summary>
		/// This method will delete an engage site from the database and assa cloud server
		/// All devices for given site will automatically be deleted
		/// </summary>
		/// <param name="siteReference"></param>
		///	<response code="200">Returned when the request was successfully processed.</response>
		/// <response code="400">Returned when there are validation errors or invalid property values.</response>
		/// <response code="401">Returned when the user is not authenticated. Either do a POST /session to authenticate.</response>
		/// <response code="403">Returned when the user doesn't have the required privileges.</response>
		/// <response code="404">Returned when some requested resources by id were not found.</response>
		/// <response code="405">Returned when unsupported method is sent.</response>
		/// <response code="415">Returned when unsupported 'Content-Type' is selected.</response>
		/// <response code="423">Returned when some sent properties are in read-only mode.</response>
		/// <response code="429">Returned when too many requests have been sent.</response>
		/// <response code="500">Returned when unexpected exception has occured.</response>
		[HttpDelete("/api/EngageCloudService/DeleteEngageSite/{SiteReference}")]
		public async Task<IActionResult> DeleteEngageSite([FromRoute] string siteReference, CancellationToken ct = default) {
			var db = await GetDb();
			var session = await GetAdminSession();
			//Get Credentials and SerialNumberString
			var siteRecord = await db.SchlageEngageSites
				.FilterActorByPermission(session, Permissions.Delete_EngageSites)
				.Include(e => e.Devices)
				.FilterSoftDeleted()
				.Where(e => e.SerialNumber == siteReference)
				.FirstOrDefaultAsync();
			if (siteRecord == null)
				return ReturnNotFoundError(nameof(siteReference), siteReference);

			var password = _encryptor.DecryptPassword(siteRecord.Password, siteRecord.SiteKey);
			var buf = siteRecord.Email + ":" + password;
			string auth = Convert.ToBase64String(Encoding.UTF8.GetBytes(buf));

			await _engageLink.DeleteAllDevicesFromSite(siteRecord, session.TenantId, session);
			var result = await _engageCloudService.DeleteEngageSite(auth, siteReference);


			siteRecord.DoSoftDelete();

			_adminActivityFactory.Create(db, siteRecord, ActivityType.Deleted);

			await db.SaveChangesAsync();

			return Ok(new ResponseStatus() {
				Message = result
			});

		}

		/// <summary>
		/// This method will delete a device from a site and remove it from the database
		/// </summary>
		/// <param name="serialNumber"></param>
		///	<response code="200">Returned when the request was successfully processed.</response>
		/// <response code="400">Returned when there are validation errors or invalid property values.</response>
		/// <response code="401">Returned when the user is not authenticated. Either do a POST /session to authenticate.</response>
		/// <response code="403">Returned when the user doesn't have the required privileges.</response>
		/// <response code="404">Returned when some requested resources by id were not found.</response>
		/// <response code="405">Returned when unsupported method is sent.</response>
		/// <response code="415">Returned when unsupported 'Content-Type' is selected.</response>
		/// <response code="423">Returned when some sent properties are in read-only mode.</response>
		/// <response code="429">Returned when too many requests have been sent.</response>
		/// <response code="500">Returned when unexpected exception has occured.</response>
		[HttpDelete("/api/EngageCloudService/DeleteEngageDevice/{serialNumber}")]
		public async Task<IActionResult> DeleteEngageDevice([FromRoute] string serialNumber, CancellationToken ct = default) {
			var db = await GetDb();
			var session = await GetAdminSession();
			var devRecord = await db.SchlageDevices

				.FilterSoftDeleted()
				.Where(e => e.SerialNumberLong == serialNumber || e.SerialNumberShort == serialNumber)
				.FirstOrDefaultAsync();

			if (devRecord == null)
				return ReturnNotFoundError(nameof(serialNumber), serialNumber);

			if (devRecord.GatewaySerialNumber != "")
				return Ok(new ResponseStatus() {
					Message = "Unlink Lock From Gateway '" + devRecord.GatewayName + "' First"
				});


			var siteRecord = await db.SchlageEngageSites
				.FilterActorByPermission(session, Permissions.Edit_EngageSites)
				.Include(e => e.Devices)
				.FilterSoftDeleted()
				.Where(e => e.SerialNumber == devRecord.SiteReference)
				.FirstOrDefaultAsync();
			if (siteRecord == null)
				return ReturnNotFoundError(nameof(devRecord.SiteReference), devRecord.SiteReference);

			//Get Credentials and SerialNumberString
			var password = _encryptor.DecryptPassword(siteRecord.Password, siteRecord.SiteKey);
			var buf = siteRecord.Email + ":" + password;
			string auth = Convert.ToBase64String(Encoding.UTF8.GetBytes(buf));

			string result = "";
			if (devRecord.DeviceType == "gwe") {
				var panel = await db.SchlageGateways
				.FilterActorByPermission(session, Permissions.View_EngageSites)
				.Include(e => e.LinkedLocks)
				.FilterSoftDeleted()
				.Where(e => e.SerialNumberLong == devRecord.SerialNumberLong)
				.FirstOrDefaultAsync();
				if (panel == null)
					return ReturnNotFoundError(nameof(serialNumber), serialNumber);

				result = await _engageCloudService.DeleteEngageDevice(auth, devRecord.SiteReference, devRecord.DeviceReference);

				var locksRecord = await db.SchlageDevices.FilterSoftDeleted().Where(e => e.GatewaySerialNumber == devRecord.SerialNumberLong).ToListAsync();
				foreach (var item in locksRecord) {
					item.GatewaySerialNumber = "";
					item.GatewayName = "";
					item.LinkId = "";

					var SchlageLock = await db.SchlageLocks.FilterSoftDeleted().Where(e => e.SerialNumberShort == item.SerialNumberShort).FirstOrDefaultAsync();
					SchlageLock?.DoSoftDelete();
					if (SchlageLock?.InsideReaderId != null) {
						var insideReader = db.Readers.Where(a=> a.Id == SchlageLock.InsideReaderId).First();
						insideReader.DoSoftDelete();
					}

					var engageLockAssignments = await db.APGEngageLockAssignments.Where(a => a.EngageLockSerialNumberShort == item.SerialNumberShort).ToListAsync();
					foreach(var assignment in engageLockAssignments) db.APGEngageLockAssignments.Remove(assignment);

				}
				panel.LinkedLocks.Clear();

				if (_engageLink.Gateway != null)
					await _engageLink.Gateway.DisconnectGateway( panel.SerialNumberLong);


				panel.DoSoftDelete();
			}else {
				result = await _engageCloudService.DeleteEngageDevice(auth, devRecord.SiteReference, devRecord.DeviceReference);

				var assignments = await db.APGEngageLockAssignments.Where(e => e.EngageLockSerialNumberShort == devRecord.SerialNumberShort).ToListAsync();
				foreach(var assignment in assignments) {
					db.APGEngageLockAssignments.Remove(assignment);
				}


			}


			siteRecord.Devices.Remove(devRecord);

			devRecord.DoSoftDelete();
			
			await db.SaveChangesAsync();

			return Ok(new ResponseStatus() {
				Message = result
			});
		}


	}
}
