namespace ProtectorNet.WebServices.MapsService
{
    /// <summary>
    /// Query request for GET /api/maps
    /// </summary>
    public class QueryMaps : WebAPI.Common.DTOs.GenericPagedRequest<Db.Map>
    {
        /// <summary>
        /// Optional partition id to filter by
        /// </summary>
        public int? PartitionId { get; set; }
    }

    /// <summary>
    /// Request for POST /api/maps
    /// </summary>
    public class AddMap: System.ComponentModel.DataAnnotations.IValidatableObject
    {
        /// <summary>
        /// Name of the map.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Lang.Validation))]
        [System.ComponentModel.DataAnnotations.StringLength(100, MinimumLength= 2, ErrorMessageResourceName = "AttributeStringLength", ErrorMessageResourceType = typeof(Lang.Validation))]
        [CommonActors.FieldDescription(typeof(Lang.InputInfo), "Map_Name_Description")]
        [CommonActors.PlaceHolderAttribute(typeof(Lang.InputInfo), "Map_Name_PlaceHolder")]
        [System.ComponentModel.DataAnnotations.Display(ResourceType = typeof(Lang.InputInfo), Name = "Map_Name_Label")]
        public string Name { get; set; }

        /// <summary>
        /// Description of the map.
        /// </summary>
        [System.ComponentModel.DataAnnotations.StringLength(255, ErrorMessageResourceName = "AttributeStringLength", ErrorMessageResourceType = typeof(Lang.Validation))]
        [System.ComponentModel.DataAnnotations.Display(ResourceType = typeof(Lang.InputInfo), Name = "Map_Description_Label")]
        public string Description { get; set; }
        /// <summary>
        /// Image file contents in Base-64 encoding.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Lang.Validation))]
        public string ImageData { get; set; }

        /// <summary>
        /// Partition id the map is part of.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Lang.Validation))]
        [CommonActors.FieldDescription(typeof(Lang.InputInfo), "Map_PartitionId_Description")]
        [System.ComponentModel.DataAnnotations.Display(ResourceType = typeof(Lang.InputInfo), Name = "Map_PartitionId_Label")]
        public int PartitionId { get; set; }
        /// <summary>
        /// Optional site id map is part of.
        /// </summary>
        [CommonActors.FieldDescription(typeof(Lang.InputInfo), "Map_SiteId_Description")]
        [System.ComponentModel.DataAnnotations.Display(ResourceType = typeof(Lang.InputInfo), Name = "Map_SiteId_Label")]
        public int? SiteId { get; set; }

        /// <summary>
        /// Adds no object-level checks. The result list is always empty, so this request is
        /// validated only by the attributes above: Name of 2 to 100 characters, Description of at
        /// most 255, and ImageData present. This method does not compare PartitionId or SiteId
        /// against stored records.
        /// </summary>
        public System.Collections.Generic.IEnumerable<System.ComponentModel.DataAnnotations.ValidationResult> Validate(System.ComponentModel.DataAnnotations.ValidationContext context)
        {
            var res = new System.Collections.Generic.List<System.ComponentModel.DataAnnotations.ValidationResult>();
            return res;
        }
    }

    /// <summary>
    /// Query request for GET /api/maps/{id}/objects
    /// </summary>
    public class QueryMapObjects : WebAPI.Common.DTOs.GenericPagedRequest<ObjectResult>
    {

    }
    /// <summary>
    /// Request for POST /api/maps/{id}/objects
    /// </summary>
    public class AddMapObject
    {
        /// <summary>
        /// Type of the Map object added.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Lang.Validation))]
        public CommonActors.MapObjectType Type { get; set; }
        /// <summary>
        /// X coordinate of the map.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Lang.Validation))]
        public int X { get; set; }
        /// <summary>
        /// Y coordinate of the map.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Lang.Validation))]
        public int Y { get; set; }

        /// <summary>
        /// Z carries no attributes. Like X and Y it is a non-nullable int, so a value missing from
        /// the request body binds as 0. The Required attribute on X, Y and Type cannot reject an
        /// omitted value, because a value type is never null.
        /// </summary>
        public int Z { get; set; }
        /// <summary>
        /// Encoded data (whatever the server set as the parent map Data field). If this is a state provider, it should have the proper state structure.
        /// </summary>
        public string Data { get; set; }
        /// <summary>
        /// Optional Door id when object is of type Door.
        /// </summary>
        public int? DoorId { get; set; }
        /// <summary>
        /// Optional monitored Door id when object is of type MonitoredDoor.
        /// </summary>
        public int? MonitoredDoorId { get; set; }
        /// <summary>
        /// Optional unmanaged door id when object is of an unmanaged door type.
        /// </summary>
        public int? UnmanagedDoorId { get; set; }

        /// <summary>
        /// Optional schlage lockset id when object is of a schlage lockset type.
        /// </summary>

        public int? SchlageLocksetId { get; set; }
        /// <summary>
        /// Optional Floor id when object is of type Floor.
        /// </summary>
        public int? FloorId { get; set; }
        /// <summary>
        /// Optional Camera id when object is of type Camera.
        /// </summary>
        public int? CameraId { get; set; }
        /// <summary>
        /// Optional Input id when object is of type Input.
        /// </summary>
        public int? InputId { get; set; }
        /// <summary>
        /// Optional Output id when object is of type Output.
        /// </summary>
        public int? OutputId { get; set; }
        /// <summary>
        /// Optional Area id when object is of type Area.
        /// </summary>
        public int? AreaId { get; set; }
    }

    /// <summary>
    /// One object placed on a map, and the item type paged by QueryMapObjects. It carries the same
    /// X, Y, Z and Data fields that AddMapObject accepts, plus names and ids for the map and
    /// parent.
    /// </summary>
    public class ObjectResult
    {
        public int Id { get; set; }
        public CommonActors.MapObjectType Type { get; set; }
        public string Name { get; set; }
        public string Data { get; set; }
        public int ParentId { get; set; }
        public string ParentName { get; set; }
        public string Description { get; set; }
        public int ObjectId { get; set; }
        public int MapId { get; set; }
        public string StatusId { get; set; }
        public int X { get; set; }
        public int Y { get; set; }
        public int Z { get; set; }

        /// <summary>
        /// Holds state as string keys and string values, next to the raw Data string. Any typed
        /// meaning has to be converted by whoever fills or reads it.
        /// </summary>
        public System.Collections.Generic.Dictionary<string, string> State { get; set; }

    }
}
