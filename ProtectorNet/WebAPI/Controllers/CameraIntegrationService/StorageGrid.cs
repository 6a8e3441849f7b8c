/*
 * Request and response shapes for recording storage: the fields needed to add a storage location,
 * and a delete response that adds a disabled flag to the common camera configuration response.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using ProtectorNet.ACE.Server;
using ProtectorNet.AdminActivity;
using ProtectorNet.Auth;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.CacheTools;
using ProtectorNet.Cameras.Abstract;
using ProtectorNet.Cameras.Common;
using ProtectorNet.Cameras.Recording;
using ProtectorNet.CommonActors;
using ProtectorNet.Db.VMS;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.NCE;
using ProtectorNet.WebServices;
using System.ComponentModel.DataAnnotations;

namespace ProtectorNet.WebAPI.Controllers.CameraIntegrationService
{
	public class AddRecordingStorage
	{
		[Required] public string Name { get; set; } = null!;
		[Required] public string Path { get; set; } = null!;
		[Required] public RecordingStorageType Type { get; set; }
		/// <summary>
		/// Not marked Required, so it stays 0 when omitted; MaxAge below behaves the same way.
		/// </summary>
		public long ReservedSpace { get; set; }
		public uint MaxAge { get; set; }
	}

	public class DeleteStorageResponse : CameraConfigResponse
	{
		public bool Disabled { get; set; }
	}
}
