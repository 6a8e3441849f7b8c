using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;
using App.SystemManager.Authorization;
using CommonValidators;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.CommonActors;
using ProtectorNet.Db;

namespace App.SystemManager.Controllers
{
    /// <summary>
    /// Thrown to API when adding a new administrator
    /// </summary>
    [DataContract]
    public class AddAdministrator
    {
        /// <summary>
        /// Username of the new administrator
        /// </summary>
        [DataMember, Required, StringLength(32, MinimumLength = 2)]
        [MayNotContainValidator(new[] { '?', '#', '$', '%', '^', '&', '*', '(', ')', '@', '!', '<', '>', '+', '=', '\\', '/', ':', ';', '"', '~', ',' })]   
        public string Username { get; set; }

        /// <summary>
        /// Password of the new administrator
        /// </summary>
        [DataMember, Required, StringLength(24, MinimumLength = 6)]
        public string Password { get; set; }

        /// <summary>
        /// True if this administrator will be considered a system administrator
        /// </summary>
        [DataMember]
        public bool SystemAdmin { get; set; }
        
        /// <summary>
        /// True if administrator is enabled
        /// </summary>
        [DataMember]
        public bool Enabled { get; set; }

        /// <summary>
        /// The Language type of the administrator
        /// </summary>
        [DataMember]
        public string Language { get; set; }

        public AddAdministrator()
        {
            
        }
    }

    /// <summary>
    /// Thrown to API when updating administrator
    /// </summary>
    [DataContract]
    public class UpdateAdministrator
    {
        /// <summary>
        /// Username of the administrator
        /// </summary>
        [DataMember, Required, StringLength(32, MinimumLength = 2)]
        [MayNotContainValidator(new[] { '?', '#', '$', '%', '^', '&', '*', '(', ')', '@', '!', '<', '>', '+', '=', '\\', '/', ':', ';', '"', '~', ',' })]
        public string Username { get; set; }

        /// <summary>
        /// Password of the administrator
        /// </summary>
        [DataMember, StringLength(24, MinimumLength = 6)]
        public string Password { get; set; }

        /// <summary>
        /// True if this administrator will be considered a system administrator
        /// </summary>
        [DataMember]
        public bool SystemAdmin { get; set; }
        
        /// <summary>
        /// True if admin is enabled
        /// </summary>
        [DataMember]
        public bool Enabled { get; set; }

        /// <summary>
        /// The Language type of the admin
        /// </summary>
        [DataMember]
        public string Language { get; set; }

        public UpdateAdministrator()
        {
            
        }
    }

    public class GetAdminsResponse
    {
        /// <summary>
        /// A list of all the administrators in the store
        /// </summary>
        public IList<Admin> Administrators { get; set; }
    }

    [DataContract]
    public class GetAdmin
    {
        /// <summary>
        /// The requested id
        /// </summary>
        [DataMember]
        public string Id { get; set; }
    }

    public class GetAdminResponse
    {
        public Admin Administrator { get; set; }
    }

    [DataContract]
    public class Admin
    {
        [DataMember]
        public Guid Id { get; set; }
        
        [DataMember]
        public string Username { get; set; }
        
        [DataMember]
        public bool Enabled { get; set; }
        
        [DataMember]
        public bool SystemAdmin { get; set; }
        
        [DataMember]
        public string Language { get; set; }

        public Admin(Administrator admin)
        {
            Id = admin.Id;
            Username = admin.Username;
            SystemAdmin = admin.SystemAdmin;
            Enabled = admin.Enabled;
            Language = admin.Language;
        }

        public Admin()
        {
        }
    }
}
