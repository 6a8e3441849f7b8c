/*
 * Defines request and response shapes for map objects and map images. These are a paged query
 * whose item type is ObjectResult, the body for adding an object at a map position, the returned
 * object with its link to a parent actor and its state, and the base64 PNG pair returned for a
 * map.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using ProtectorNet.Db;
using Microsoft.AspNetCore.Mvc;
using ProtectorNet.Lang;
using ProtectorNet.WebAPI.Common.DTOs;

namespace ProtectorNet.WebServices.MapsService
{
    #pragma warning disable 1591
    #region ControllerRequestClasses
    /// <summary>
    /// Adds nothing to the inherited paging fields, and the type argument names ObjectResult as the
    /// item type.
    /// </summary>
    public class QueryMapObjects : GenericPagedRequest<ObjectResult>
    {
    }
    #endregion ControllerRequestClasses

    #region ControllerResponseClasses
	//create a new class for returns objects so it's not an ActorData (ControllerResultActorData would be another derived)
    public class AddMapObject
    {
        /// <summary>
        /// Type, X and Y carry Required, while Z has no attribute and defaults to 0 when omitted.
        /// </summary>
        [Required(ErrorMessageResourceName = nameof(Validation.AttributeRequired),
        ErrorMessageResourceType = typeof(Validation))]
        public CommonActors.MapObjectType Type { get; set; }
        [Required(ErrorMessageResourceName = nameof(Validation.AttributeRequired),
        ErrorMessageResourceType = typeof(Validation))]
        public int X { get; set; }
        [Required(ErrorMessageResourceName = nameof(Validation.AttributeRequired),
        ErrorMessageResourceType = typeof(Validation))]
        public int Y { get; set; }
        public int Z { get; set; }
        public string Data { get; set; }//base64 encoded png of just the object
        /// <summary>
        /// Each nullable id is an optional link to one actor, and none of them is required by the
        /// attributes here.
        /// </summary>
        public int? DoorId { get; set; }
        public int? MonitoredDoorId { get; set; }
        public int? UnmanagedDoorId { get; set; }
        public int? SchlageLocksetId { get; set; }
        public int? EvoSaffireLocksetId { get; set; }
        public int? LocksetIntegrationDoorId { get; set; }
        public int? FloorId { get; set; }
        public int? CameraId { get; set; }
        public int? InputId { get; set; }
        public int? OutputId { get; set; }
        public int? AreaId { get; set; }
        public int? IntercomId { get; set; }
    }
    public class ObjectResult
    {
        /// <summary>
        /// Record id, distinct from ObjectId below.
        /// </summary>
        public int Id { get; set; }
        public CommonActors.MapObjectType Type { get; set; }
        public string Name { get; set; }
        public string Data { get; set; }//extra json data for the object stored on the map
        public int ParentId { get; set; }//specifies the actor this object is linked too, we need this in order to set the status
        public string ParentName { get; set; }//dehydrate the name as well while the parent is loaded
        public string Description { get; set; }
        public int ObjectId { get; set; }//object id on the map, this is used for mapping objects with IDs on the client as well as for add ons tracking ids
        public int MapId { get; set; }
        /// <summary>
        /// StatusId is a string, not an int like the other ids.
        /// </summary>
        public string StatusId { get; set; }
        public int X { get; set; }
        public int Y { get; set; }
        public int Z { get; set; }
        public int? InsideReaderId { get; set; }
        public int? OutsideReaderId { get; set; }
        /// <summary>
        /// Maps string keys to string values, and it is null unless set, since nothing here
        /// initializes it.
        /// </summary>
        public Dictionary<string, string> State { get; set; }
    }
    /// <summary>
    /// Both strings carry base64 PNG text rather than raw bytes, so they serialize as JSON strings.
    /// </summary>
    public class MapsPhotos
    {
        /// <summary>
        /// Full resolution map base64-encoded PNG image
        /// </summary>
        public string Photo { get; set; } //base64 encoded png
        /// <summary>
        /// Thumbnail byte64 encoded PNG
        /// </summary>
        public string PhotoThumb { get; set; } //base64 encoded png
    }
    /// <summary>
    /// Map photo response
    /// </summary>
    public class MapPhotoResponse
    {
        /// <summary>
        /// The only constructor, so every response is built with both the photo pair and the map id
        /// set.
        /// </summary>
        public MapPhotoResponse(MapsPhotos result, int id)
        {
            Id = id;
            MapPhoto = result;
        }

        /// <summary>
        /// Map id
        /// </summary>
        public int Id { get; set; }
        /// <summary>
        /// Map images
        /// </summary>
        public MapsPhotos MapPhoto { get; set; }

    }
    #endregion ControllerResponseClasses
    #pragma warning restore 1591
}
