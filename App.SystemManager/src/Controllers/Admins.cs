/*
 * Defines the request and response shapes for managing administrator accounts: validated add and
 * update payloads, a lookup by id, and the Admin view returned in single and list responses. The
 * validation attributes on the request types are what enforce username and password length and
 * forbidden characters. Admin is filled by copying fields from an Administrator.
 */
using CommonValidators;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using ProtectorNet.Controllers.Gen1;
using ProtectorNet.Controllers.Gen1.Abstract;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;

namespace App.SystemManager.Controllers
{
    /// <summary>
    /// Adding an account requires both Username and Password; the username must be 2–32 characters
    /// and contain none of the listed punctuation, and the password 6–24 characters.
    /// </summary>
    [DataContract()]
    public class AddAdministrator
	{
        [DataMember()]
        [Required()]
        [StringLength(32, MinimumLength = 2)]
        [MayNotContainValidator(new char[] { '?', '#', '$', '%', '^', '&', '*', '(', ')', '@', '!', '<', '>', '+', '=', '\\', '/', ':', ';', '\"', '~', ',' })]
        public string Username { get; set; }

        [DataMember()]
        [Required()]
        [StringLength(24, MinimumLength = 6)]
        public string Password { get; set; }

        [DataMember()]
        public bool SystemAdmin { get; set; }

        [DataMember()]
        public bool Enabled { get; set; }
        [DataMember()]
        public string Language { get; set; }
    }

    [DataContract()]
    public class UpdateAdministrator
    {
        [DataMember()]
        [Required()]
        [StringLength(32, MinimumLength = 2)]
        [MayNotContainValidator(new char[] { '?', '#', '$', '%', '^', '&', '*', '(', ')', '@', '!', '<', '>', '+', '=', '\\', '/', ':', ';', '\"', '~', ',' })]
        public string Username { get; set; }

        /// <summary>
        /// Without [Required], a null or missing password passes validation, and StringLength
        /// checks the 6–24 range only when a value is supplied.
        /// </summary>
        [DataMember()]
        [StringLength(24, MinimumLength = 6)]
        public string Password { get; set; }

        [DataMember()]
        public bool SystemAdmin { get; set; }

        [DataMember()]
        public bool Enabled { get; set; }
        [DataMember()]
        public string Language { get; set; }
    }

    public class GetAdminsResponse
    {
        public IList<Admin> Administrators { get; set; }
    }

    [DataContract()]
    public class GetAdmin
    {
        /// <summary>
        /// The id arrives as a string, unlike Admin.Id, which is a Guid.
        /// </summary>
        [DataMember()]
        public string Id { get; set; }
    }

    public class GetAdminResponse
    {
        public Admin Administrator { get; set; }
    }

    [DataContract()]
    public class Admin
    {
        [DataMember()]
        public Guid Id { get; set; }
        [DataMember()]
        public string Username { get; set; }
        [DataMember()]
        public bool Enabled { get; set; }
        [DataMember()]
        public bool SystemAdmin { get; set; }
        [DataMember()]
        public string Language { get; set; }

        /// <summary>
        /// Copies the five shown fields one by one; no password is carried, so responses built from
        /// Admin expose none. A null argument throws at the first assignment.
        /// </summary>
        public Admin(Administrator admin)
        {
            Id = admin.Id;
            Username = admin.Username;
            SystemAdmin = admin.SystemAdmin;
            Enabled = admin.Enabled;
            Language = admin.Language;
        }
        /// <summary>
        /// Leaves every property at its default, so an instance can be created empty and filled
        /// afterwards.
        /// </summary>
        public Admin()
        {
        }
    }
}
