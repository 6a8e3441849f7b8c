/*
 * Handles the phone's Wavelynx BLE setup for callers holding a user access token. GetBLEDeviceID
 * creates a new device id and stores it on the caller's mobile credential. GetBLECredential takes
 * that id from the route and checks it against the stored one. It then asks the mobile credential
 * helper for a 56-bit encrypted credential and a diversified key, and stores the payload. Finally
 * it switches the card to the WaveLynx credential type and returns both values with the card's
 * numbers and user. The remaining classes hold the bit stream, the payload parts and the response.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.ACE.Server;
using ProtectorNet.BiDirectionalLink;
using ProtectorNet.CommonActors;
using ProtectorNet.Config.Abstract;
using ProtectorNet.Controllers;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Db;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.NCE;
using ProtectorNet.VisitManagement;
using ProtectorNet.WebServices;
using System;
using System.Linq;
using System.Threading.Tasks;
using ProtectorNet.Lang;
using ProtectorNet.Notifications;
using ProtectorNet.Cameras.Abstract.Recording;
using ProtectorNet.Cameras.Common.Recording;
using ProtectorNet.Controllers.Gen1;
using ProtectorNet.Cameras;
using ProtectorNet.Cameras.Recording;
using ProtectorNet.Cameras.Common;
using ProtectorNet.Health;
using ProtectorNet.Health.Abstract;
using ProtectorNet.Licensing.Abstract;
using ProtectorNet.AdminActivity;
using ProtectorNet.Cameras.Abstract;
using System.Security.Cryptography;
using System.Runtime.InteropServices.JavaScript;
using System.Reflection.PortableExecutable;


namespace ProtectorNet.WebAPI.UserControllers.BLEService
{
    /// <summary>
    /// Every action requires the user-access scheme. The actions declare absolute routes under
    /// /api/Mobile/BLE, so the controller route prefix does not apply to them.
    /// </summary>
    [Route("[controller]")]
    [Authorize(AuthenticationSchemes = "user-access")]
    public class WavelynxBLEService : UserServiceBase
    {
        private readonly WebServerOptions webServerOptions;
        private readonly IMobileCredentialHelper _mobileCredentialHelper;

        public WavelynxBLEService(IMultiTenantConfigurationManager multiTenantConfigurationManager,
            ITenantDatabaseLocator dbLocator,
            IVisitManager visitManager,
            ILinkingManager linkingManager,
            IWebServerLink webServerLink,
            IAdminActivityFactory adminActivityFactory,
            INotificationProcessor notificationProcessor,
            IPanelDataManager panelDataManager,
            IMobileCredentialHelper mobileCredentialHelper) :
            base(multiTenantConfigurationManager, dbLocator, linkingManager, adminActivityFactory)
        {
            _mobileCredentialHelper = mobileCredentialHelper;
        }


        #region Wavelynx Rest Calls
        /// <summary>
        /// Get Returns 16 Char Hex BLE Device Id
        /// </summary>
        /// <returns></returns>
        [HttpGet("/api/Mobile/BLE/DeviceId")]
        public async Task<ActionResult> GetBLEDeviceID()
        {
            using MainDatabaseContext db = await GetDb();

            // With no card for the caller, the request gets 401 before anything is generated.
            Card? card = await GetUserCard(db);
            if (card == null)
                return Unauthorized();

            // Generate returns 16 character long hex 
            string deviceId = BLEHelpers.GenerateBLEDeviceId();

            if (deviceId != null)
            {
                // Each call replaces the stored id, so a credential request that still carries an
                // earlier id fails the match check with 400.
                card.MobileCredential.WaveBLEDeviceId = deviceId;
                await db.SaveChangesAsync(); //save the new hex 

                return Ok(deviceId);  // Return string to Wavelink
            }

            return BadRequest("");
        }


        /// <summary>
        /// Get Byte stream for Device Id that stored in mobile user
        /// </summary>
        /// <param name="DeviceId"></param>
        /// <returns></returns>
        [HttpGet("/api/Mobile/BLE/Credentials/{DeviceId}")]
        public async Task<ActionResult> GetBLECredential([FromRoute] string DeviceId)
        {
            using MainDatabaseContext db = await GetDb();

            Card? card = await GetUserCard(db);
            if (card == null)
                return Unauthorized();

            // A caller who has never fetched a device id has an empty stored value and gets 404
            // here.
            if (string.IsNullOrEmpty(DeviceId) || string.IsNullOrEmpty(card.MobileCredential.WaveBLEDeviceId))
                return NotFound("Device Id or WaveBLEDeviceId is null or empty");

            // The match is ordinal and case-sensitive. The stored id is uppercase hex, so the
            // route value must use the same case.
            if (DeviceId != card.MobileCredential.WaveBLEDeviceId)
                return BadRequest("Device Id does not match with Card Device Id");


            // In Wavelynx, we need to pack three elements for credential numbers.First is BitStream which represent the real card format
            //  I.E Site Code, Card Number, BYTE Array Stream we have to store on Credential. Total Bits Values in byte  
            // Total bit amount you need to send also includes the 4 bit, I.E Total 56 bit will be packaged in 60 bits. 
            // Wavelynx Side it will remove the 4 bit from left side 

            //Generate the credential and diversified key (dataKey) & Return the credential and diversified key
            WaveCredentialResponse genAccessPayload = await _mobileCredentialHelper.GenerateWLMobileCredential(db, card.User, card, card.MobileCredential.WaveBLEDeviceId, "w-56");

            // Empty hex in either part counts as failure, and nothing is saved.
            if (genAccessPayload.CredentialPayloadHEX.Length == 0 || genAccessPayload.DiversifiedKeyHEX.Length == 0)
            {
                return BadRequest("Failed to generate Credential Payload");
            }
            else
            {
                card.MobileCredential.WaveBLECredentialPayLoad = genAccessPayload.CredentialPayloadHEX;
                // Switching the type away from Mobile also removes the card from the Mobile-only
                // lookup that RegisterDevice uses for registration keys.
                card.CredentialType = CredentialType.WLMobileCredential;
                await db.SaveChangesAsync(); //save the new credential payload
                // UserId.Value throws if the card has no user id. Message is left unset on
                // success.
                return Ok(new WaveCredentialResponse
                {
                    CardNumber = card.CardNumber.ToString(),
                    SiteCode = card.SiteCode.ToString(),
                    CredentialPayloadHEX = genAccessPayload.CredentialPayloadHEX,
                    DiversifiedKeyHEX = genAccessPayload.DiversifiedKeyHEX,
                    DeviceIdHEX = card.MobileCredential.WaveBLEDeviceId,
                    UserId = card.UserId.Value,
                    Email = card.User.Email,
                });
            }
        }
        #endregion Wavelynx Rest Calls

    }

    #region Model And Helper Classes
    /// <summary>
    /// The empty constructor gives Bits 0 and an empty Data array, which the generators return for
    /// out-of-range input. In the payload, that yields a single 0x00 content byte.
    /// </summary>
    public class BitStream
    {
        public int Bits { get; set; }
        public byte[] Data { get; set; }
        public long CardNumber { get; set; }
        public long SiteCode { get; set; }

        public BitStream()
        {
            Data = new byte[0];
        }
        public BitStream(long _siteCode, long _cardNumber, byte[] _data, int _bits)
        {
            Bits = _bits;
            SiteCode = _siteCode;
            CardNumber = _cardNumber;
            Data = _data;
        }
    }

    public class WaveCredentialResponse
    {
        public int UserId { get; set; }
        public string Email { get; set; }
        public string CredentialPayloadHEX { get; set; }
        public string DiversifiedKeyHEX { get; set; }
        public string DeviceIdHEX { get; set; }
        public string SiteCode { get; set; }
        public string CardNumber { get; set; }
        public string Message { get; set; }

    }

    /// <summary>
    /// Message is filled only on the diversification failure path.
    /// </summary>
    public class AccessPayload
    {
        public byte[] CredentialPayload { get; set; }
        public byte[] DiversifiedKey { get; set; }

        public string Message { get; set; }
    }

    /// <summary>
    /// PackBytes writes these fields after its 3-byte header in this order: AccessId, DeviceId,
    /// Token, Contents.
    /// </summary>
    public class CredentialPayload
    {
        public byte[] AccessId { get; set; }
        public byte[] DeviceId { get; set; }
        public byte[] Token { get; set; }
        public byte[] Contents { get; set; }
    }

    #endregion
}
