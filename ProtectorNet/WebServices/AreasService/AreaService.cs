/*
 * Defines the request and response shapes for area endpoints. GetAreaOverviewResponse nests
 * partitions, their sites and each site's areas across three levels of classes. Each paged query
 * derives from GenericPagedRequest with the row type it returns and adds one filter field. AddArea
 * carries the only validation attributes, and APBUserPositionViewModel describes one user's area
 * and site placement together with timestamps.
 */
using LinqKit;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.CommonActors;
using ProtectorNet.Controllers.Gen1;
using CommonValidators;
using ProtectorNet.DateHelpers;
using ProtectorNet.Db;
using ProtectorNet.Lang;
using ProtectorNet.MultiTenant;
using ProtectorNet.MultiTenant.Abstract;
using ProtectorNet.StatusManager;
using ProtectorNet.TaskManager;
using ProtectorNet.WebAPI.Common.DTOs;
using ProtectorNet.RealTime;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using ProtectorNet.Controllers.Gen1.Abstract;

namespace ProtectorNet.WebServices.AreasService
{
    public class GetAreaOverviewResponse
    {
        /// <summary>
        /// Top of the tree: each partition lists Sites, each site lists Areas, and
        /// AreaOverviewDefinition is the leaf that holds an area's number.
        /// </summary>
        public List<AreaPartitionDefinition> Results { get; set; }


        public class AreaOverviewDefinition
        {
            public string Name { get; set; }

            public int Id { get; set; }

            public int AreaNumber { get; set; }
        }

        public class AreaPartitionDefinition
        {
            public string Name { get; set; }

            public int Id { get; set; }

            public List<AreaSiteDefinition> Sites { get; set; }
        }

        public class AreaSiteDefinition
        {
            public string Name { get; set; }

            public int Id { get; set; }

            public List<AreaOverviewDefinition> Areas { get; set; }
        }
    }

    public class QueryAreaByPrivilege : GenericPagedRequest<Area>
    {
        /// <summary>
        /// Nullable, so a request can leave the partition unset; QueryArea declares the same field
        /// separately.
        /// </summary>
        public int? PartitionId { get; set; }
    }

    public class QueryUsersByArea : GenericPagedRequest<APBUserPositionViewModel>
    {
        /// <summary>
        /// An omitted value binds as false.
        /// </summary>
        public bool Expired { get; set; }
    }

    public class QueryArea : GenericPagedRequest<AreaResponse>
    {
        public int? PartitionId { get; set; }
    }

    /// <summary>
    /// Carries the site both as SiteId and as the Site name string, with PartitionId alongside.
    /// </summary>
    public class AreaResponse
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public int AreaNumber { get; set; }

        public int SiteId { get; set; }

        public int PartitionId { get; set; }

        public string Site { get; set; }
    }

    public class ResetSitesAPBResponse
    {
        public ResponseStatus ResponseStatus { get; set; }
    }

    public class AddArea
    {
        /// <summary>
        /// Name must be present and 2 to 64 characters long. Unlike the administrator name fields,
        /// this list leaves out '(', ')' and ':'.
        /// </summary>
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [StringLength(64, MinimumLength = 2, ErrorMessageResourceName = "AttributeStringLength", ErrorMessageResourceType = typeof(Validation))]
        [MayNotContainValidator(new char[] { '?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '"', '~', ',' })]
        public string Name { get; set; }

        /// <summary>
        /// Optional, with no minimum length. Its character list is the Name list without ',', so
        /// the comma is the only difference between the two.
        /// </summary>
        [StringLength(255, ErrorMessageResourceName = "AttributeStringLength", ErrorMessageResourceType = typeof(Validation))]
        [MayNotContainValidator(new char[] { '?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '"', '~' })]
        public string Description { get; set; }
    }

    public class AreaDefinition
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public int SiteId { get; set; }
    }

    public class APBUserPositionViewModel
    {
        public int UserId { get; set; }

        public string UserFirstName { get; set; }

        public string UserLastName { get; set; }

        public string AreaName { get; set; }

        /// <summary>
        /// AreaId, SiteId and AreaNumber are nullable, so a row can be built without any area or
        /// site placement, while UpdatedOn always holds a value.
        /// </summary>
        public int? AreaId { get; set; }

        public string SiteName { get; set; }

        public int? SiteId { get; set; }

        public int? AreaNumber { get; set; }

        public DateTime UpdatedOn { get; set; }

        /// <summary>
        /// Nullable, so a row may carry no expiry.
        /// </summary>
        public DateTime? ExpiresOn { get; set; }
    }
}
