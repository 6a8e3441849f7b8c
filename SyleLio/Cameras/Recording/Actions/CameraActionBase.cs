/*
 * Base for automation steps that act on one camera: it resolves the tenant database locator and
 * linking data manager from the service provider and creates the bindable CameraId parameter.
 * Subclasses create their own parameter variables and then call ParseParameters themselves,
 * because this constructor only creates CameraId and does not parse. FindCamera is the shared way
 * to turn the bound id into a Camera.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Threading.Tasks;
using ProtectorNet.ACE.Abstract;
using ProtectorNet.ACE.ActionVariables;
using ProtectorNet.ACE.Server;
using ProtectorNet.Db;
using ProtectorNet.Lang;
using ProtectorNet.MultiTenant.Database;
using Microsoft.Extensions.DependencyInjection;

namespace ProtectorNet.Cameras.Recording.Actions
{
    [ActionCategory("Category_Camera")]
    public abstract class CameraActionBase : ActionBase
    {
        private readonly ITenantDatabaseLocator _dbLocator;
        private readonly ILinkingDataManager _linkingDataManager;

        public CameraActionBase(IServiceProvider serviceProvider, int customerId, int partitionId, Dictionary<string, object> parameters)
            : base(serviceProvider, customerId, partitionId, parameters)
        {
            _dbLocator = _serviceProvider.GetRequiredService<ITenantDatabaseLocator>();
            _linkingDataManager = _serviceProvider.GetRequiredService<ILinkingDataManager>();

            // Created empty here; it receives its value only when a subclass calls
            // ParseParameters.
            CameraId = ActivatorUtilities.CreateInstance<PrimitiveActionVariable<int>>(serviceProvider);
            
        }

        [SupportsBinding]
        [Required(ErrorMessageResourceName = nameof(Validation.AttributeRequired), ErrorMessageResourceType = typeof(Validation))]
        [ParameterPriority(1, true)]
        [UIHints("foreignkey")]
        [ActionDescription("CameraActionBase_CameraId_Name", "CameraActionBase_CameraId_Description")]
        public PrimitiveActionVariable<int> CameraId { get; set; }       

        /// <summary>
        /// Virtual so a subclass can change how a camera is resolved; it may return null, which
        /// every shown subclass checks.
        /// </summary>
        protected virtual async Task<Camera> FindCamera(IActionContext context, int cameraId)
        {
            return await _linkingDataManager.FindCamera(context, cameraId, true);
        }
    }
}
