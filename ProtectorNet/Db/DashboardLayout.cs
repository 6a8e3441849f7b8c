/*
 * Describes a stored dashboard: its name, description, flags, widgets, and the administrators and
 * security groups assigned to it. Members marked DataMember are serialized, while DeletedOn, the
 * derived Deleted flag and both assignment collections are not. Name, Description, IsGlobal and
 * ShowPanelsOnlineWidget carry SupportsModelBinding.
 */
using System.Runtime.Serialization;
using System;
using System.Collections.Generic;
using ProtectorNet.CommonActors;
using CommonValidators;
using ProtectorNet.ModelBinder;
using Validation = ProtectorNet.Lang.Validation;
using System.ComponentModel.DataAnnotations;

namespace ProtectorNet.Db
{
    [DataContract]
    public class DashboardLayout : IActor, ISoftDeletable
    {
        [DataMember]
        public int Id { get; set; }

        [DataMember]
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [CommonValidators.MayNotContainValidator(new[] { '?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '"', '~', ',' })]
        [SupportsModelBinding]
        public string Name { get; set; }

        [DataMember]
        [CommonValidators.MayNotContainValidator(new[] { '?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '"', '~' })]
        [SupportsModelBinding]
        public string Description { get; set; }

        [DataMember]
        public DateTime CreatedOn { get; set; }

        [DataMember]
        [SupportsModelBinding]
        public bool IsGlobal { get; set; }

        /// <summary>
        /// Whether the dashboard shows the widget of the panels online.
        /// </summary>
        [DataMember]
        [SupportsModelBinding]
        public bool ShowPanelsOnlineWidget { get; set; }

        [IgnoreDataMember]
        public DateTime? DeletedOn { get; set; }

        /// <summary>
        /// True exactly when DeletedOn holds a value, so setting that timestamp is the only way to
        /// mark the dashboard deleted.
        /// </summary>
        [IgnoreDataMember]
        public bool Deleted => DeletedOn.HasValue;

        [DataMember]
        public ICollection<DashboardWidget> Widgets { get; set; }

        public ICollection<DashboardAdminAssignment> Administrators { get; set; }

        public ICollection<DashboardSecurityGroupAssignment> SecurityGroups { get; set; }
    }



}
