/*
 * Serves read-only cardholder endpoints: a user's notes, the reader actions assigned to a user, a
 * user's profile with image locations, and a flag saying whether credential types apply. Each
 * endpoint opens its own tenant database context, gets the admin session, and disposes the context
 * in a finally block whatever the outcome. The cardholder lookups share one query shape. They
 * start from the session customer's partitions and drop soft-deleted ones, then flatten to
 * partition-user links and keep only links the session may reach at the given permission levels,
 * then pick the non-deleted user by id. A miss returns not found or a validation error instead of
 * throwing.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.FeatureManagement;
using Newtonsoft.Json;
using ProtectorNet.ACE.Server;
using ProtectorNet.AdminActivity;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.CacheTools;
using ProtectorNet.CommonActors;
using ProtectorNet.Config.Abstract;
using ProtectorNet.Database.SQL;
using ProtectorNet.DateHelpers;
using ProtectorNet.Db;
using ProtectorNet.EmailConfig;
using ProtectorNet.Lang;
using ProtectorNet.Licensing;
using ProtectorNet.Locksets.Schlage.Common;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.Notifications;
using ProtectorNet.Notifications.Abstract;
using ProtectorNet.Obsidian.Kaba;
using ProtectorNet.Storage;
using ProtectorNet.STID.Server;
using ProtectorNet.WebAPI.Common;
using ProtectorNet.WebAPI.Common.DTOs;
using ProtectorNet.WebServices;
using ProtectorNet.Controllers;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Biometrics.Abstract.Factories;
using ProtectorNet.Assa.Session.Abstract;

namespace ProtectorNet.WebAPI.Controllers.UsersService
{
    /// <summary>
    /// A request authenticated by any one of the three listed schemes is admitted here; the actions
    /// then narrow what it can see by partition permissions.
    /// </summary>
    [Authorize(AuthenticationSchemes = "Cookies,apikey,odysseykey")]
    [ServiceDescription("Users service", "Manage users")]
    public partial class UsersController : SydeRo
    {
        private readonly ITenantCacheClient _cacheClient;
        private readonly IDatabaseOperations _databaseOperations;
        private readonly IPathLocator _pathLocator;
        private readonly IPanelDataManager _panelDataManager; 
        private readonly ILicenseDirector _licenseDirector;
        private readonly MessageGenerator _messageGenerator;
        private readonly ITimeProvider _timeProvider;
        private readonly AuthOptions _authenticationOptions;
        private readonly IMobileCredentialHelper _mobileCredentialHelper;
        private readonly IEmailConfigManager _emailConfigManager;
        private readonly UIOptions _uiOptions;
        private readonly IEngageLink _engageLink;
        private readonly TenantSTidServer _stidServer;
        private readonly IFeatureManager _featureManager;
        private readonly IOdysseyDSRLink _odysseyDSRLink;
        private readonly IKabaServer _kabaServer;
        private readonly IKabaHandler _kabaHandler;
        private readonly ITempUserManager _tempUserManager;
        private readonly PanelActionValidator _panelActionValidator;
        private readonly IFileStorage _fileStorage;
        private readonly IBiometricFactory _biometricFactory;
        /// <summary>
        /// Dependency injection supplies every argument; five go to SydeRo and the rest are
        /// kept in readonly fields.
        /// </summary>
        public UsersController(
            TenantSTidServer stidServer,
            IEngageLink engageLink,
            IMultiTenantConfigurationManager multiTenantConfigurationManager,
            ITimeProvider timeProvider,
            IPathLocator pathLocator,
            MessageGenerator messageGenerator,
            IDatabaseOperations databaseOperations,
            IPanelDataManager panelDataManager,
            ITenantDatabaseLocator dbLocator,
            ILinkingManager linkingManager,
            ILicenseDirector licenseDirector,
            ITenantCacheClient cacheClient,
            AuthOptions authenticationOptions,
            IAdminActivityFactory adminActivityFactory,
            IMobileCredentialHelper mobileCredentialHelper,
            IEmailConfigManager emailConfigManager,
            UIOptions uiOptions,
            IFeatureManager featureManager,
            IPrivilegeCache privilege,
            IOdysseyDSRLink odysseyDSRLink,
            IKabaServer kabaServer,
            IKabaHandler kabaHandler,
            ITempUserManager tempUserManager,
            PanelActionValidator panelActionValidator,
            IFileStorage fileStorage,
            IBiometricFactory biometricFactory) : base(multiTenantConfigurationManager, dbLocator, linkingManager, adminActivityFactory, privilege)
        {
            _pathLocator = pathLocator;
            _licenseDirector = licenseDirector;
            _cacheClient = cacheClient;
            _panelDataManager = panelDataManager;
            _messageGenerator = messageGenerator;
            _databaseOperations = databaseOperations;
            _timeProvider = timeProvider;
            _authenticationOptions = authenticationOptions;
            _mobileCredentialHelper = mobileCredentialHelper;
            _emailConfigManager = emailConfigManager;
            _uiOptions = uiOptions;
            _engageLink = engageLink;
            _stidServer = stidServer;
            _featureManager = featureManager;
            _odysseyDSRLink = odysseyDSRLink;
            _kabaServer = kabaServer;
            _kabaHandler = kabaHandler;
            _tempUserManager = tempUserManager;
            _fileStorage = fileStorage;
            _biometricFactory = biometricFactory;
            _panelActionValidator = panelActionValidator;
        }


        [HttpGet("api/Users/{userId}/Notes")]
        public async  Task<ActionResult<GenericFindResponse<List<Note>>>> GetUserNotes([FromRoute] int userId)
        {
            // The context is created before the try, so a failure inside GetDb leaves nothing to
            // dispose; once it exists, the finally disposes it even when the session lookup or the
            // query throws.
            var db = await GetDb();
            HCCustomSession session;
            User user;
            List<Note> notesDTO;
            try
            {
                session = await GetAdminSession();
                // A user can belong to several permitted partitions, so the flattened links may
                // hold the same user more than once; FirstOrDefaultAsync keeps the first match,
                // which is enough because only the user entity is used.
                user = await db.Partitions
                    .BindCustomer(session.CustomerId)
                    .FilterSoftDeleted()
                    .Include(a => a.Users).ThenInclude(a => a.User).ThenInclude(a => a.PanelActions).ThenInclude(a => a.PanelAction)
                    .SelectMany(a => a.Users)
                    .FilterActorByPermission(session, e => e.PartitionId, e => e.UserId, Permissions.View_Users)
                    .Select(a => a.User)
                    .FilterSoftDeleted()
                    .Where(a => a.Id == userId)
                    .FirstOrDefaultAsync();

                // The same not-found result covers an unknown id, a soft-deleted user, and a user
                // outside every partition the session may access, so the caller cannot tell these
                // cases apart.
                if (user == null) return new NotFoundObjectResult(userId);
                // A null Notes column gives an empty list instead of null, so a client gets a list
                // for any existing user.
                if (user.Notes == null) return new OkObjectResult(new GenericFindResponse<List<Note>>(new List<Note>()));

                // Notes are stored as a JSON array string on the user row and Newtonsoft turns
                // that string into Note objects; malformed JSON throws out of the action, and the
                // finally still disposes the context.
                notesDTO = JsonConvert.DeserializeObject<List<Note>>(user.Notes);
                
                return new OkObjectResult(new GenericFindResponse<List<Note>>(notesDTO));

            }
            finally
            {
                db?.Dispose();
            }
        }


        [HttpGet("api/User/ShowCredentialTypes")]
        public async Task<ActionResult<bool>> ShowCredentialType()
        {
            var db = await GetDb();
            HCCustomSession session;
            try
            {
                session = await GetAdminSession();

                // A non-null gateway on the engage link counts as that lock integration running.
                var schlageRunning = _engageLink.Gateway != null;
                // Only DSR rows that are not soft-deleted are counted.
                var dsrCount = await db.AssaDSR.FilterSoftDeleted().CountAsync();

                // Either source is enough: a running gateway with zero DSR rows gives true, no
                // gateway with two rows gives true, and neither gives false.
                return Ok(schlageRunning || dsrCount != 0);
            }
            finally
            {
                db?.Dispose();
            }
        }

        [HttpGet("/api/Users/{userId}/PanelActions")]
        [RequiresAccessToAnyPartition(Permissions.View_Users)]
        public async Task<ActionResult<GenericFindResponse<List<UserReaderPanelAction>>>> FindUserPanelActions([FromRoute] int userId, [FromQuery] QueryUserPanelActions request)
        {
            var db = await GetDb();
            HCCustomSession session;
            User user;
            try
            {
                session = await GetAdminSession();

                // Two Include chains load each assignment's PanelAction and its Reader together
                // with the reader's ParentPanel, because the loop below reads all of them without
                // further queries. The permission mask here adds Delete, matching the attribute on
                // this action.
                user = await db.Partitions
                    .BindCustomer(session.CustomerId)
                    .FilterSoftDeleted()
                    .Include(a => a.Users).ThenInclude(a => a.User).ThenInclude(a => a.PanelActions).ThenInclude(a => a.PanelAction)
                    .Include(a => a.Users).ThenInclude(a => a.User).ThenInclude(a => a.PanelActions).ThenInclude(a => a.Reader).ThenInclude(e => e.ParentPanel)
                    .SelectMany(a => a.Users)
                    .FilterActorByPermission(session, e => e.PartitionId, e => e.UserId, Permissions.View_Users)
                    .Select(a => a.User)
                    .FilterSoftDeleted()
                    .Where(a => a.Id == userId)
                    .FirstOrDefaultAsync();

                if (user == null)
                {
                    // Unlike the other lookups, a missing user here is reported as a validation
                    // error tied to the request's Id member, not as a 404.
                    return await ReturnValidationError(request, new[] { new ValidationResult(Validation.UserNotFound, new[] { nameof(Db.User.Id) }) });
                }
                
                var results = new List<UserPanelActionDTO>();

                // Each user-reader assignment becomes one DTO carrying the reader, its parent
                // panel, the POE action and the ordered chain of panel actions.
                foreach (var action in user.PanelActions)
                {
                    // An entry is skipped only when it has no panel action and its POEAction is
                    // Do_nothing; an entry with either part set is kept.
                    if (action.PanelAction == null && action.POEAction == ReaderSpecialActionCode.Do_nothing)
                    {
                        continue;
                    }

                    var panel = action.Reader.ParentPanel;

                    var result = new UserPanelActionDTO
                    {
                        ReaderId = action.Reader.Id,
                        Reader = action.Reader.Name,

                        ParentPanelId = panel.Id,
                        ParentPanel = panel.Name,
                        ParentPanelModel = panel.PanelModel,

                        Actions = new List<PanelAction>(),

                        POEAction = action.POEAction
                    };


                    // The assigned action goes first, then each action reached through
                    // LinkedActionIndex, with one database query per link. For example, assigned
                    // action 7 linking to 12, which links to 20 with no further link, gives
                    // Actions [7, 12, 20].
                    if (action.PanelAction != null)
                    {
                        result.Actions.Add(action.PanelAction);

                        var parent = action.PanelAction;

                        while (parent.LinkedActionIndex.HasValue)
                        {
                            parent = await db.PanelActions.Where(e => e.Id == parent.LinkedActionIndex.Value).FirstOrDefaultAsync();

                            // A link to an id with no matching row ends the chain and keeps what
                            // has been collected so far.
                            if (parent == null)
                            {
                                break;
                            }

                            result.Actions.Add(parent);
                        }
                    }

                    // An entry with only a POE action still gets added, with an empty Actions
                    // list.
                    results.Add(result);
                }

                return new OkObjectResult(new GenericFindResponse<List<UserPanelActionDTO>>(results));
            }
            finally
            {
                db?.Dispose();
            }
        }

        [HttpGet("/api/Users/{id}")]
        [ServiceReturnType(typeof(GenericFindResponse<User>))]
        [RequiresAccessToAnyPartition(Permissions.View_Users)]
        public async Task<ActionResult<GenericFindResponse<User>>> FindUser([FromRoute] int id)
        {
            var db = await GetDb();
            HCCustomSession session;
            User user;

            try
            {
                session = await GetAdminSession();
                // Here the permission filter runs before the Include calls, which load the admins
                // who created and last updated the user so that the returned entity carries them.
                user = await db.Partitions
                    .BindCustomer(session.CustomerId)
                    .FilterSoftDeleted()
                    .SelectMany(a => a.Users)
                    .FilterActorByPermission(session, e => e.PartitionId, e => e.UserId, Permissions.View_Users)
                    .Include(a => a.User.CreatedByAdmin)
                    .Include(a => a.User.UpdatedByAdmin)
                    .Select(a => a.User)
                    .FilterSoftDeleted()
                    .Where(a => a.Id == id)
                    .FirstOrDefaultAsync();

                if (user == null)
                {
                    return new NotFoundObjectResult(id);
                }
               
                // Each image is looked up in file storage under the UserProfilePicture upload type, keyed by
                // the user id string. User 42, for example, is checked for 42.png, 42-1.png and
                // 42-2.png.
                var cardHolderImagePath = await _fileStorage.GetFilePathAsync(session, user.Id.ToString(), UploadType.UserProfilePicture, user.Id + ".png");
                // An empty or null path leaves the existing property value unchanged, so a missing
                // file does not blank a value already on the user.
                if (!string.IsNullOrEmpty(cardHolderImagePath))
                    user.CardHolderImage = cardHolderImagePath;

                var accessoryImage1Path = await _fileStorage.GetFilePathAsync(session, user.Id.ToString(), UploadType.UserProfilePicture, user.Id + "-1.png");
                if (!string.IsNullOrEmpty(accessoryImage1Path))
                    user.AccessoryImage1 = accessoryImage1Path;

                var accessoryImage2Path = await _fileStorage.GetFilePathAsync(session, user.Id.ToString(), UploadType.UserProfilePicture, user.Id + "-2.png");
                if (!string.IsNullOrEmpty(accessoryImage2Path))
                    user.AccessoryImage2 = accessoryImage2Path;

                // The tracked entity is returned with the image paths set only in memory;
                // SaveChanges is never called and the context is disposed, so the stored row does
                // not change.
                return new OkObjectResult(new GenericFindResponse<User>(user));
            }
            finally
            {
                db?.Dispose();
            }
        }
    }
}
